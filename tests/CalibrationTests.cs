/*
 * Runs the doll calibration scene end to end against the simulated doll and reads the motor
 * commands sent to it from the log. Scene pairs the doll once, then boots again on the same data
 * folder so the pairing persists. It enters the calibration scene through the title's hidden
 * button and reconnects there; both tests start from it. Timings come from RunUntil, which steps
 * frames until a log line appears, so Engine.Lines must be cleared before a wait whose line may
 * already be logged.
 */
using System.Collections.Generic;
using System.Linq;
using CuriousToyCore;
using UnityEngine;
using Xunit;

// The doll calibration tools: scene BLEToyAPI, reached by Title's hidden button.
public class CalibrationTests
{
    /// <summary>
    /// The log line that ends each motor run in these tests.
    /// </summary>
    const string Brake = "doll: 0x7E00 MOTOR_STOP brake";

    // A doll paired once in LevelSelect; after an app restart, Title's hidden button opens BLEToyAPI, whose popup reconnects it.
    static CalibrateDoll Scene()
    {
        string data = Harness.NewDataDir();
        // The flag is static, so an earlier test in the same process could have left it off and
        // hidden the popup this setup taps.
        SaveManager.ShowConnectionPopup = true; // as a fresh process has it
        Doll.Install();
        Harness.Boot(data);
        Engine.Run(3);
        Harness.Tap("Title/PlayButton");
        Engine.Run(4);
        Harness.Tap("Toy Manager/ToyCamera/Anchor (MiddleCenter)/Connection Popup/OnlineButton");
        Doll.Command("toy on");
        Engine.Run(2);
        Doll.Command("toy necklace");
        Engine.Run(2);
        // The same data folder as the first boot, so the pairing made above is what the popup
        // reconnects to.
        Harness.Boot(data);
        Engine.Run(3);
        Harness.Tap("Title/HiddenAPIButton");
        Engine.Run(3);
        Assert.Equal("BLEToyAPI", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Harness.Tap("ConnectionPopup/OnlineButton");
        Engine.Run(2);
        Doll.Command("toy necklace");
        Engine.Run(1);
        Assert.True(BLEToyAPI.instance.ToyIsConnected());
        return GameObject.Find("CalibrateButton").GetComponent<CalibrateDoll>();
    }

    static float RunUntil(string line)
    {
        // Steps frames until the line is logged or 30 s of game time pass; a timeout returns about
        // 30, which fails the caller's range.
        float start = Time.time;
        while (!Harness.Logged(line) && Time.time - start < 30) Engine.Step();
        return Time.time - start;
    }

    [Fact]
    public void Calibrate_MeasuresBothWheelsPerPowerStep_ThenBrakes_VisualizerPlots_PresetMotionRunsTheMeasuredTime()
    {
        CalibrateDoll cal = Scene();
        Harness.Tap("CalibrateButton");
        Assert.True(Harness.Logged("doll: 0x98FF MOTOR_RUN Forward duty 255 RightWheel") && Harness.Logged("doll: 0x9501 MOTOR_RUN Reverse duty 255 LeftWheel"));
        // The wheels run at full power in opposite directions, one way and then the other, and the
        // brake must come 15 to 25 s after the tap.
        Assert.InRange(RunUntil(Brake), 15f, 25f);
        Assert.True(Harness.Logged("doll: 0x9901 MOTOR_RUN Reverse duty 255 RightWheel") && Harness.Logged("doll: 0x94FF MOTOR_RUN Forward duty 255 LeftWheel"));
        Assert.False(cal.calibrating);
        foreach (float s in cal.leftWheelSpeed.Concat(cal.rightWheelSpeed)) Assert.InRange(s, 35f, 37f); // the doll's 36 mm/s at full power
        Assert.All(cal.sampleText, t => Assert.InRange(float.Parse(t.text), 35f, 37f));

        Transform vis = GameObject.Find("Visualizer").transform;
        Engine.Step();
        for (int i = 0; i < 2; i++)
        {
            // Child 2i plots left sample i and child 2i+1 plots right sample i at (i, speed/2)
            // scaled by 20: a 36 mm/s sample sits 360 up and 20·i across.
            Assert.Equal(vis.position + new Vector3(i, cal.leftWheelSpeed[i] * 0.5f, 0) * 20f, vis.GetChild(2 * i).position);
            Assert.Equal(vis.position + new Vector3(i, cal.rightWheelSpeed[i] * 0.5f, 0) * 20f, vis.GetChild(2 * i + 1).position);
        }

        // Clearing the log keeps the calibration's brake line from ending the next wait at once.
        Engine.Lines.Clear();
        Harness.Tap("LeftWheelButton");
        Assert.True(Harness.Logged("doll: 0x940D MOTOR_RUN Forward duty 13 LeftWheel"));
        // The preset runs for 148.365 divided by the second left-wheel sample: at 36 that is about
        // 4.12 s, and 0.05 s either side is allowed.
        Assert.InRange(RunUntil(Brake), 148.365f / cal.leftWheelSpeed[1] - 0.05f, 148.365f / cal.leftWheelSpeed[1] + 0.05f);
    }

    [Fact]
    public void Swipers_StopEachWheelAtItsFirstStep_AndCalibrationStopsAfter10sWithoutReports()
    {
        Scene();
        var steps = new Dictionary<BLEToyMotor, int> { [BLEToyMotor.LeftWheel] = 0, [BLEToyMotor.RightWheel] = 0 };
        float last = 0;
        // Counts reported wheel steps per motor and keeps the time of the last report.
        BLEToyAPI.instance.toyInput.OnWheelMoved += (m, d, n) => { steps[m] += n; last = Time.time; };
        Harness.Tap("CenterSwipersButton");
        Engine.Run(3);
        Assert.True(Harness.Logged("doll: 0x9400 MOTOR_RUN coast LeftWheel") && Harness.Logged("doll: 0x9800 MOTOR_RUN coast RightWheel"));
        Assert.Equal(new[] { 1, 1 }, steps.Values);

        CalibrateDoll cal = GameObject.Find("CalibrateButton").GetComponent<CalibrateDoll>();
        Harness.Tap("CalibrateButton");
        Engine.Run(3);
        // With the doll off no more reports arrive, so calibration must end on its own 10 to 10.05
        // s after the last one; the loop stops at 11 s, so a hang fails instead of spinning.
        Doll.Command("toy off");
        while (cal.calibrating && Time.time < last + 11) Engine.Step();
        Assert.False(cal.calibrating);
        Assert.InRange(Time.time - last, 10f, 10.05f);
    }
}
