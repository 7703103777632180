// Stand-in for the doll (a BLE device) and the Android plug-ins around it: the BLE radio plug-in
// (com.minotia.curioustoycore.BLEToyPlugin), the permission plug-in and UnityPlayer.currentActivity.
// The doll decodes the game's 16-bit command words with the game's enums, logs each, and answers by UnitySendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using CuriousToyCore;
using UnityEngine;

public static class Doll
{
	public const string Id = "C7:3B:E1:1E:00:01";
	const float StepMM = 24.34f, FullSpeedMM = 36f, CamSeconds = 0.5f;

	static string target;
	static bool on, bluetooth, grounded, denied, scanning, pairing, connected, freePlay, waitHL;
	static float[] duty = new float[3], travel = new float[3];
	static BLEToyCamPosition cam, camGoal;
	static float camLeft, hlLeft;
	static List<int> queue = new List<int>();

	// Registers the plug-ins (before Engine.Boot): a doll that is off, bluetooth on, standing, permissions granted.
	// An engine reset is an app restart: the doll keeps its state but loses the link.
	public static void Install()
	{
		on = denied = false;
		target = null;
		bluetooth = grounded = true;
		cam = BLEToyCamPosition.ArmsDown;
		Restart();
		AndroidPlugins.Register("com.minotia.curioustoycore.BLEToyPlugin", args => {
			target = (string)args[0];
			Report("OnBluetoothState", bluetooth ? "1" : "0");
			return new Plugin(Radio);
		});
		AndroidPlugins.Register("com.minotia.curiouspermissions.CuriousPermissions", args => new Plugin((m, a) => !denied));
		// In this stub any static field gives an object whose calls return a plugin with no
		// methods, unlike Unity's UnityPlayer, whose currentActivity is the running Android
		// activity.
		AndroidPlugins.Register("com.unity3d.player.UnityPlayer", args => new Plugin(null, f => new Plugin((m, a) => new Plugin(null))));
		Engine.TweenUpdate -= Tick;
		Engine.TweenUpdate += Tick;
		Engine.OnReset -= Restart;
		Engine.OnReset += Restart;
	}

	// The player's commands: toy on|off|necklace|lift|ground|freeplay, bluetooth on|off, permission deny|grant.
	public static bool Command(string line)
	{
		switch (string.Join(" ", line.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
		{
		case "toy on": on = true; Advertise(); break;
		case "toy off": Drop(); on = false; break;
		case "toy necklace": if (pairing) Connected(); break;
		case "toy lift": grounded = false; ReportLift(); break;
		case "toy ground": grounded = true; ReportLift(); break;
		case "toy freeplay":
			if (connected && !freePlay) Report("OnFreePlay", "1");
			freePlay |= connected;
			break;
		case "bluetooth on": bluetooth = true; Report("OnBluetoothState", "1"); break;
		case "bluetooth off": Drop(); bluetooth = scanning = false; Report("OnBluetoothState", "0"); break;
		case "permission deny": denied = true; break;
		case "permission grant": denied = false; break;
		default: return false;
		}
		return true;
	}

	class Plugin : IAndroidPlugin
	{
		Func<string, object[], object> call;
		Func<string, object> getStatic;
		public Plugin(Func<string, object[], object> call, Func<string, object> getStatic = null) { this.call = call; this.getStatic = getStatic; }
		public object Call(string method, object[] args) { return call(method, args); }
		public object GetStatic(string field) { return getStatic(field); }
	}

	// To the game object that opened the radio, if the game has opened it.
	static void Report(string method, string text)
	{
		if (target != null) AndroidPlugins.UnitySendMessage(target, method, text);
	}

	static object Radio(string method, object[] args)
	{
		switch (method)
		{
		case "StartScan": scanning = true; Advertise(); break;
		case "StopScan": scanning = false; break;
		case "Connect":
			if (on && bluetooth && !connected && (string)args[0] == Id)
			{
				pairing = true;
				Report("OnToyPairingStarted", Id);
			}
			break;
		case "Disconnect": Drop(); break;
		case "EndFreePlay":
			if (freePlay) Report("OnFreePlay", "0");
			freePlay = false;
			break;
		case "Write":
			if (!connected) break;
			int[] words = (int[])args[0];
			int i = 0;
			while (i < words.Length && !IsWait(words[i])) Run(words[i++]);
			queue.AddRange(words.Skip(i));
			Advance();
			break;
		}
		return null;
	}

	static void Advertise()
	{
		if (on && bluetooth && scanning && !connected && !pairing) Report("OnToyFound", Id);
	}

	static void Connected()
	{
		pairing = false;
		connected = true;
		Report("OnCam", ((int)cam).ToString());
		ReportLift();
		Report("OnToyConnectedTo", Id);
	}

	static void ReportLift()
	{
		if (connected) Report("OnInput", (int)BLEToyInputCode.LIFT_BUTTON_ID + (grounded ? ",1" : ",0"));
	}

	static void Drop()
	{
		if (!connected && !pairing) return;
		Unlink();
		Report("OnToyDisconnectedFrom", Id);
	}

	static void Restart()
	{
		scanning = false;
		Unlink();
	}

	static void Unlink()
	{
		pairing = connected = freePlay = waitHL = false;
		duty = new float[3];
		travel = new float[3];
		camLeft = hlLeft = 0;
		queue.Clear();
	}

	// Each frame: wheels turn at a speed growing with their duty and report a step per StepMM of travel; the cam reaches its goal; sequences end.
	static void Tick()
	{
		if (!connected) return;
		float dt = Time.unscaledDeltaTime;
		foreach (BLEToyMotor m in new[] { BLEToyMotor.LeftWheel, BLEToyMotor.RightWheel })
		{
			travel[(int)m] += Mathf.Abs(duty[(int)m]) / 255f * FullSpeedMM * dt;
			for (; travel[(int)m] >= StepMM; travel[(int)m] -= StepMM)
				Report("OnWheel", (int)m + "," + (duty[(int)m] < 0 ? (int)BLEToyMotorDirection.Reverse : (int)BLEToyMotorDirection.Forward) + ",1");
		}
		if (camLeft > 0 && (camLeft -= dt) <= 0)
		{
			cam = camGoal;
			Report("OnCam", ((int)cam).ToString());
		}
		if (hlLeft > 0 && (hlLeft -= dt) <= 0) Advance();
	}

	static bool IsWait(int w) { return (w & 0xF800) == (int)BLEToyHighLevelCommand.HL_WAIT_FINISH; }

	// Runs the queued words up to a wait whose sequence is still playing.
	static void Advance()
	{
		while (queue.Count > 0 && !(waitHL && hlLeft > 0))
		{
			int w = queue[0];
			queue.RemoveAt(0);
			waitHL = false;
			Run(w);
		}
	}

	static void Run(int w)
	{
		string what;
		int op = w & 0xF000;
		if (op == (int)BLEToyMotorCommand.MOTOR_RUN || op == (int)BLEToyMotorCommand.MOTOR_STOP)
		{
			int d = w & (int)BLEToyMotorCommand.MOTOR_PWM_DUTY_MASK;
			if ((d & (int)BLEToyMotorCommand.MOTOR_PWM_SIGN_BIT) != 0) d = (short)(d | (int)BLEToyMotorCommand.MOTOR_PWM_SIGN_EXTEND);
			if (op == (int)BLEToyMotorCommand.MOTOR_STOP) d = 0;
			what = op == (int)BLEToyMotorCommand.MOTOR_STOP ? "MOTOR_STOP brake" : d == 0 ? "MOTOR_RUN coast" : "MOTOR_RUN " + (d < 0 ? BLEToyMotorDirection.Reverse : BLEToyMotorDirection.Forward) + " duty " + Math.Abs(d);
			if ((w & (int)BLEToyMotorCommand.MOTOR_M1) != 0) { camLeft = 0; what += " ArmsCam"; }
			if ((w & (int)BLEToyMotorCommand.MOTOR_M2) != 0) { duty[(int)BLEToyMotor.LeftWheel] = d; what += " LeftWheel"; }
			if ((w & (int)BLEToyMotorCommand.MOTOR_M3) != 0) { duty[(int)BLEToyMotor.RightWheel] = d; what += " RightWheel"; }
		}
		else if (op == (int)BLEToyMotorCommand.MOTOR_M1_GOTO)
		{
			camGoal = (BLEToyCamPosition)(w & (int)BLEToyMotorCommand.MOTOR_MAJOR_POSITION_MASK);
			camLeft = camGoal == cam ? 0 : CamSeconds;
			what = "MOTOR_M1_GOTO " + camGoal;
		}
		else if (op == (int)BLEToyHighLevelCommand.HL_START_SEQ)
		{
			BLEToySequenceType type = (BLEToySequenceType)((w >> (int)BLEToySequenceTypeCommand.SEQ_TYPE_SHIFT) & 3);
			int n = w & ((1 << (int)BLEToySequenceTypeCommand.SEQ_TYPE_SHIFT) - 1);
			what = "HL_START_SEQ " + type + " " + n;
			if (type == BLEToySequenceType.HighLevel)
			{
				BLEToyHLSequence seq = (BLEToyHLSequence)n;
				hlLeft = BLEToyHLSequences.TimeForSequence(seq);
				what = "HL_HL_SEQ " + seq + " (" + BLEToyHLSequences.PhraseForSequence(seq) + ", " + hlLeft + " s)";
			}
		}
		else if (op == (int)BLEToyHighLevelCommand.HL_STOP_SEQ)
		{
			BLEToyStopSequenceFlag f = (BLEToyStopSequenceFlag)(w & 0xFF);
			queue.Clear();
			if (f.HasFlag(BLEToyStopSequenceFlag.HLSequence)) hlLeft = 0;
			if (f.HasFlag(BLEToyStopSequenceFlag.Motor1)) camLeft = 0;
			if (f.HasFlag(BLEToyStopSequenceFlag.Motor2)) duty[(int)BLEToyMotor.LeftWheel] = 0;
			if (f.HasFlag(BLEToyStopSequenceFlag.Motor3)) duty[(int)BLEToyMotor.RightWheel] = 0;
			what = "HL_STOP_SEQ " + (f == BLEToyStopSequenceFlag.All ? "All" : string.Join(" ", Enum.GetValues<BLEToyStopSequenceFlag>().Where(v => v != BLEToyStopSequenceFlag.All && f.HasFlag(v))));
		}
		else if (IsWait(w))
		{
			BLEToySequenceWaitCommand f = (BLEToySequenceWaitCommand)(w & 0xFF);
			waitHL = f.HasFlag(BLEToySequenceWaitCommand.WAIT_FINISH_HL_SEQUENCE);
			what = "HL_WAIT_FINISH " + f;
		}
		else what = "unknown";
		Engine.Log("doll: 0x" + w.ToString("X4") + " " + what);
	}
}
