/*
 * Measures how fast each wheel of the connected toy turns. A click starts both motors, and each
 * wheel tick from BLEToyAPI becomes a speed sample. For each power step, the average of those
 * samples is stored in leftWheelSpeed and rightWheelSpeed at the step's index. Once both wheels
 * have an average, onWheelMoved moves to the next step through setNextSpeed. When the steps run
 * out, stopCalibration brakes the motors and unsubscribes. Update ends the run if no wheel tick
 * arrives within maxTimePerStep seconds, and CalibrationVisualizer reads the two public arrays.
 */
using System;
using LunchBox;
using UnityEngine;
using UnityEngine.UI;


/// Takes care of calibrating the doll with the app.
public class CalibrateDoll : MonoBehaviour {
    public bool calibrating;
	private tk2dUIItem item;

    /// <summary>
    /// Seconds without any wheel tick before Update aborts the run.
    /// </summary>
    private float maxTimePerStep = 10f;
    private float stepDistanceMM = 24.34f;
    private float currentPowerCalibration = 1f;
    /// <summary>
    /// Index into the speed arrays for the step being measured; OnClick sets it to -1 so the first
    /// increment in setNextSpeed lands on 0.
    /// </summary>
    private int currentPowerCalibrationIndex = 20;
    private float lastStepTime;
    private float rTimeStart, lTimeStart;

    public float[] rightWheelSpeed;
    public float[] leftWheelSpeed;

    private bool leftWheelSpeedSet, rightWheelSpeedSet;

    /// <summary>
    /// Time the current step's motors were started; ticks in the first second after it are ignored.
    /// </summary>
    private float stepTime;
    private float[] currentStepSpeedLeft;
    private float[] currentStepSpeedRight;
    private int currentStepIndexLeft;
    private int currentStepIndexRight;

    public Text[] sampleText;


	private void Awake()
	{
		item = GetComponent<tk2dUIItem>();
		item.OnClick += OnClick;
        
        rightWheelSpeed = new float[21];
        leftWheelSpeed = new float[rightWheelSpeed.Length];
        // Each wheel collects twelve samples per step before they are averaged.
        currentStepSpeedRight = new float[12];
        currentStepSpeedLeft = new float[12];
	}

    void Update() {
        if (calibrating) {
            if (Time.time - lastStepTime > maxTimePerStep) {
                stopCalibration();
                // On timeout, results are cleared from the current step down to index 1; index 0
                // is left as it was.
                for (int i = currentPowerCalibrationIndex; i > 0; i--) {
                    leftWheelSpeed[i] = 0;
                    rightWheelSpeed[i] = 0;
                }
            }
        }
    }

    private void OnClick() {
        // Replacing the arrays sets the run length: with two entries, setNextSpeed measures steps
        // 0 and 1 and then stops.
        rightWheelSpeed = new float[2];
        leftWheelSpeed = new float[2];

        lastStepTime = Time.time;
        calibrating = true;
        currentPowerCalibrationIndex = -1;
        // Removing the handler before adding it keeps repeated clicks from attaching it twice.
        BLEToyAPI.instance.toyInput.OnWheelMoved -= onWheelMoved;
        BLEToyAPI.instance.toyInput.OnWheelMoved += onWheelMoved;
        setNextSpeed();
    }

    private void setNextSpeed() {
        currentPowerCalibrationIndex++;
        if (currentPowerCalibrationIndex >= rightWheelSpeed.Length) {
            stopCalibration();
            return;
        }

        currentStepIndexLeft = 0;
        currentStepIndexRight = 0;

        leftWheelSpeedSet = false;
        rightWheelSpeedSet = false;

        rTimeStart = 0;
        lTimeStart = 0;

        // Step 0 drives the right wheel forward and the left in reverse, later steps swap the
        // directions, and power stays 1 in both cases.
        if (currentPowerCalibrationIndex == 0) {
            currentPowerCalibration = 1f;

            BLEToyAPI.instance.MotorRun(BLEToyMotor.RightWheel, BLEToyMotorState.Run, currentPowerCalibration, BLEToyMotorDirection.Forward);
            BLEToyAPI.instance.MotorRun(BLEToyMotor.LeftWheel, BLEToyMotorState.Run, currentPowerCalibration, BLEToyMotorDirection.Reverse);
        }
        else {
            currentPowerCalibration = 1f;

            BLEToyAPI.instance.MotorRun(BLEToyMotor.RightWheel, BLEToyMotorState.Run, currentPowerCalibration, BLEToyMotorDirection.Reverse);
            BLEToyAPI.instance.MotorRun(BLEToyMotor.LeftWheel, BLEToyMotorState.Run, currentPowerCalibration, BLEToyMotorDirection.Forward);
        }
        stepTime = Time.time;
    }

    private void onWheelMoved(BLEToyMotor motor, BLEToyMotorDirection direction, int steps) {
        // Every tick, including ignored ones, resets the timeout that Update checks.
        lastStepTime = Time.time;
        if (Time.time - stepTime < 1) {
            return;
        }

        switch(motor) {
            case BLEToyMotor.LeftWheel:
                // The first counted tick only sets the start time. Each later tick gives a sample
                // in millimetres per second: stepDistanceMM divided by the time since the previous
                // tick, times steps. For example, 24.34 / 0.5 s × 1 = 48.68.
                if (lTimeStart == 0) {
                    lTimeStart = Time.time;
                }
                else if (!leftWheelSpeedSet) {
                    // Skips a tick that arrives in the same frame as the previous one, which would
                    // divide by zero.
                    if (Time.time - lTimeStart == 0) break;

                    if(currentStepIndexLeft < currentStepSpeedLeft.Length) {
                        currentStepSpeedLeft[currentStepIndexLeft] = (stepDistanceMM / (Time.time - lTimeStart)) * steps;
                        currentStepIndexLeft++;
                        lTimeStart = Time.time;
                    } else {
                        // The tick after the twelfth sample averages them. sampleText must hold at
                        // least 12 entries, since each left sample is shown in it.
                        float tot = 0;
                        for(int i = 0; i < currentStepSpeedLeft.Length; i++) {
                            tot += currentStepSpeedLeft[i];
                            sampleText[i].text = currentStepSpeedLeft[i].ToString();
                        }
                        leftWheelSpeed[currentPowerCalibrationIndex] = tot / currentStepSpeedLeft.Length;
                        leftWheelSpeedSet = true;
                    }
                }
                break;
            case BLEToyMotor.RightWheel:
                if (rTimeStart == 0) {
                    rTimeStart = Time.time;
                }
                else if (!rightWheelSpeedSet) {
                    if (Time.time - rTimeStart == 0) break;

                    if (currentStepIndexRight < currentStepSpeedRight.Length) {
                        currentStepSpeedRight[currentStepIndexRight] = (stepDistanceMM / (Time.time - rTimeStart)) * steps;
                        currentStepIndexRight++;
                        rTimeStart = Time.time;
                    }
                    else {
                        float tot = 0;
                        for (int i = 0; i < currentStepSpeedRight.Length; i++) {
                            tot += currentStepSpeedRight[i];
                        }
                        rightWheelSpeed[currentPowerCalibrationIndex] = tot / currentStepSpeedRight.Length;
                        rightWheelSpeedSet = true;
                    }
                }
                break;
        }

        // The step advances only after both wheels have an average; a wheel that stops ticking
        // leaves the step pending until the timeout in Update.
        if(leftWheelSpeedSet && rightWheelSpeedSet) {
            leftWheelSpeedSet = false;
            rightWheelSpeedSet = false;
            setNextSpeed();
        }

    }

    private void stopCalibration() {
        calibrating = false;
        BLEToyAPI.instance.StopMotors(BLEToyMotorState.Brake);
        BLEToyAPI.instance.toyInput.OnWheelMoved -= onWheelMoved;
    }
}
