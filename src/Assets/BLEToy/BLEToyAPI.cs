/*
 * A single MonoBehaviour wraps an Android BLE plug-in. Calls go out through plugin.Call, and the
 * plug-in's reports come back as messages addressed to this object's name, where they are parsed
 * into state and C# events. Motor and sequence commands are packed into int words, with an opcode
 * OR'ed with motor, position or sequence bits, and are sent through Send only while a toy is
 * connected. BLEToyInput keeps the pressed codes and the cam position reported by the doll, and
 * BLEToySequenceQueue sends its stop word back through Send. Update counts down the scan timeout
 * and the music fade in unscaled time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CuriousToyCore;

// A doll seen by the radio.
public class BLEToy
{
	public string id;
	public BLEToy(string id) { this.id = id; }
}

// What the doll reports: its buttons, wheel steps and arm cam position.
public class BLEToyInput
{
	public event Action<BLEToyInputCode> OnInputPressed, OnInputReleased;
	public event Action<BLEToyMotor, BLEToyMotorDirection, int> OnWheelMoved;
	public event Action<BLEToyCamPosition> OnCamPositionChanged;
	public BLEToyCamPosition camPosition { get; private set; }
	/// <summary>
	/// Keeps events to real changes: a code fires pressed once, until it is released.
	/// </summary>
	HashSet<BLEToyInputCode> pressed = new HashSet<BLEToyInputCode>();

	public bool InputIsPressed(BLEToyInputCode code) { return pressed.Contains(code); }

	internal void SetInput(BLEToyInputCode code, bool down)
	{
		// Add gives false when the code is already held, and Remove gives false when it is not
		// held. A repeated "down" or a stray release therefore returns here without raising an
		// event.
		if (down ? !pressed.Add(code) : !pressed.Remove(code)) return;
		if (down) OnInputPressed?.Invoke(code); else OnInputReleased?.Invoke(code);
	}

	internal void WheelMoved(BLEToyMotor motor, BLEToyMotorDirection direction, int steps) { OnWheelMoved?.Invoke(motor, direction, steps); }

	internal void CamReached(BLEToyCamPosition position)
	{
		// Set before the event, so listeners that read camPosition see the new value.
		camPosition = position;
		OnCamPositionChanged?.Invoke(position);
	}
}

// The doll's sequence players and its queue of waiting commands.
public class BLEToySequenceQueue
{
	BLEToyAPI api;
	public BLEToySequenceQueue(BLEToyAPI api) { this.api = api; }

	/// <summary>
	/// The flags are OR'ed into the same word as the HL_STOP_SEQ opcode, so one word stops
	/// everything they name.
	/// </summary>
	public void StopAndClear(BLEToyStopSequenceFlag flags) { api.Send((int)BLEToyHighLevelCommand.HL_STOP_SEQ | (int)flags); }
}

// The doll's SDK: connection and commands, sent as 16-bit words through the BLE plug-in, whose reports come back by UnitySendMessage.
public class BLEToyAPI : MonoBehaviour
{
	const string PluginClass = "com.minotia.curioustoycore.BLEToyPlugin";
	const string LastToyKey = "BLEToyAPI.LastConnectedToyID";

	static BLEToyAPI _instance = null;

	public static BLEToyAPI instance {
		get {
			// Created on first use as a persistent object named "BLE Toy API". Its Awake builds
			// the plug-in with that name as the report target.
			if (_instance == null)
			{
				GameObject g = new GameObject("BLE Toy API");
				DontDestroyOnLoad(g);
				_instance = g.AddComponent<BLEToyAPI>();
			}
			return _instance;
		}
	}

	public event Action OnBluetoothReady, OnBluetoothNotReady, OnToyPairing, OnToyConnected, OnToyDisconnected;
	public event Action OnToyFreePlayStarted, OnToyFreePlayEnded, OnMusicFadeOutComplete;
	public event Action<BLEToy> OnToyDiscovered;

	public bool bluetoothIsReady { get; private set; }
	public BLEToy currentToy { get; private set; }
	public BLEToyInput toyInput = new BLEToyInput();
	public BLEToySequenceQueue sequenceQueue;

	AndroidJavaObject plugin;
	float scanTimeLeft, fadeTimeLeft;
	bool freePlay;

	void Awake()
	{
		sequenceQueue = new BLEToySequenceQueue(this);
		// The object's name is what the plug-in's UnitySendMessage addresses. The On... handlers
		// below only receive reports while the object keeps this name.
		plugin = new AndroidJavaObject(PluginClass, gameObject.name);
	}

	void Update()
	{
		// Counts down only while positive, so StopScanningForToys runs once when the time crosses
		// zero. For example, ScanForToys(10) stops about 10 seconds later. A timeout of 0 or less
		// never stops by itself.
		if (scanTimeLeft > 0 && (scanTimeLeft -= Time.unscaledDeltaTime) <= 0) StopScanningForToys();
		if (fadeTimeLeft > 0 && (fadeTimeLeft -= Time.unscaledDeltaTime) <= 0)
		{
			// When the fade ends, the high-level sequence and the audio playlist stop together.
			sequenceQueue.StopAndClear(BLEToyStopSequenceFlag.HLSequence | BLEToyStopSequenceFlag.AudioPlayList);
			var listeners = OnMusicFadeOutComplete;
			// The listeners are copied and cleared before the call, so each one fires once per
			// fade. A handler that subscribes again while running is kept for the next fade.
			OnMusicFadeOutComplete = null;
			listeners?.Invoke();
		}
	}

	// MARK: connection
	public void ScanForToys(float timeout)
	{
		scanTimeLeft = timeout;
		plugin.Call("StartScan");
	}

	public void StopScanningForToys()
	{
		scanTimeLeft = 0;
		plugin.Call("StopScan");
	}

	public void ConnectToToy(string id) { plugin.Call("Connect", id); }
	public void DisconnectFromToy(string id) { plugin.Call("Disconnect", id); }
	/// <summary>
	/// True from a connected report until a disconnected report.
	/// </summary>
	public bool ToyIsConnected() { return currentToy != null; }
	/// <summary>
	/// Gives an empty string until a toy has connected once; the value survives restarts through
	/// PlayerPrefs.
	/// </summary>
	public string LastConnectedToyID() { return PlayerPrefs.GetString(LastToyKey, string.Empty); }

	public void EndConnectedFreePlay()
	{
		// Sent only while free play was last reported on.
		if (freePlay) plugin.Call("EndFreePlay");
	}

	// MARK: commands
	internal void Send(params int[] words)
	{
		// With no toy connected, the words are dropped without a call.
		if (ToyIsConnected()) plugin.Call("Write", words);
	}

	static int MotorBits(BLEToyMotor motor)
	{
		switch (motor)
		{
		case BLEToyMotor.ArmsCam: return (int)BLEToyMotorCommand.MOTOR_M1;
		case BLEToyMotor.LeftWheel: return (int)BLEToyMotorCommand.MOTOR_M2;
		case BLEToyMotor.RightWheel: return (int)BLEToyMotorCommand.MOTOR_M3;
		// BothWheels, and any other value, drives M2 and M3 together.
		default: return (int)(BLEToyMotorCommand.MOTOR_M2 | BLEToyMotorCommand.MOTOR_M3);
		}
	}

	// Brake shorts the motors (MOTOR_STOP); coast is a run at duty 0; a run's duty is 9-bit signed, negative in reverse.
	void Motor(int motors, BLEToyMotorState state, float power, BLEToyMotorDirection direction)
	{
		// Brake ignores power and direction.
		if (state == BLEToyMotorState.Brake) { Send((int)BLEToyMotorCommand.MOTOR_STOP | motors); return; }
		// Run scales the clamped power to 0..255, and every other state gives 0. For example,
		// power 0.5 gives RoundToInt(127.5) = 128, and Reverse makes it -128. The mask keeps that
		// value's two's-complement low bits in the duty field.
		int duty = state == BLEToyMotorState.Run ? Mathf.RoundToInt(Mathf.Clamp01(power) * 255) : 0;
		if (direction == BLEToyMotorDirection.Reverse) duty = -duty;
		Send((int)BLEToyMotorCommand.MOTOR_RUN | motors | (duty & (int)BLEToyMotorCommand.MOTOR_PWM_DUTY_MASK));
	}

	public void MotorRun(BLEToyMotor motor, BLEToyMotorState state, float power, BLEToyMotorDirection direction) { Motor(MotorBits(motor), state, power, direction); }

	public void StopMotors(BLEToyMotorState state)
	{
		// All three motors go in one word. With power 0, a Run state gives duty 0, the same as
		// coast.
		Motor(MotorBits(BLEToyMotor.ArmsCam) | MotorBits(BLEToyMotor.BothWheels), state, 0, BLEToyMotorDirection.Forward);
	}

	// The doll turns the cam the closest way.
	public void CamGotoPosition(BLEToyCamPosition position, BLEToyCamDirection direction)
	{
		// The enum's value (ArmsDown 0 through LeftArmDown 6) is masked straight into the word's
		// low bits.
		Send((int)BLEToyMotorCommand.MOTOR_M1_GOTO | ((int)position & (int)BLEToyMotorCommand.MOTOR_MAJOR_POSITION_MASK));
	}

	/// <summary>
	/// The start word is the HL_HL_SEQ opcode OR'ed with the sequence number the table gives for
	/// the phrase.
	/// </summary>
	static int StartHL(BLEToyAudioPhrase phrase) { return (int)BLEToyHighLevelCommand.HL_HL_SEQ | (int)BLEToyHLSequences.SequenceForPhrase(phrase); }

	public void PlayAudioSequence(BLEToyAudioPhrase phrase) { Send(StartHL(phrase)); }

	// The song's sequence, each time waiting for the last to finish.
	public void PlayLoopingSong(BLEToyAudioPhraseSong song, int loops)
	{
		List<int> words = new List<int>();
		for (int i = 0; i < loops; i++)
		{
			// The song's value is used as a phrase. Every pair is sent in one Send, so the doll
			// receives the whole list at once. A loops value of 0 or less sends no words.
			words.Add(StartHL((BLEToyAudioPhrase)song));
			words.Add((int)BLEToyHighLevelCommand.HL_WAIT_FINISH | (int)BLEToySequenceWaitCommand.WAIT_FINISH_HL_SEQUENCE);
		}
		Send(words.ToArray());
	}

	/// <summary>
	/// Only starts a timer; Update does the stopping and raises the event. The floor keeps a zero
	/// or negative time above zero, so the fade ends on the next frame.
	/// </summary>
	public void FadeOutMusic(float time) { fadeTimeLeft = Mathf.Max(time, 0.0001f); }
	public void ClearMusicFadeOutComplete() { OnMusicFadeOutComplete = null; }

	// MARK: plug-in reports (UnitySendMessage)
	void OnBluetoothState(string on)
	{
		// Only "1" means ready; any other text counts as not ready.
		bluetoothIsReady = on == "1";
		if (bluetoothIsReady) OnBluetoothReady?.Invoke(); else OnBluetoothNotReady?.Invoke();
	}

	void OnToyFound(string id) { OnToyDiscovered?.Invoke(new BLEToy(id)); }
	void OnToyPairingStarted(string id) { OnToyPairing?.Invoke(); }

	void OnToyConnectedTo(string id)
	{
		currentToy = new BLEToy(id);
		// Saved at once, so LastConnectedToyID still has it after a restart.
		PlayerPrefs.SetString(LastToyKey, id);
		PlayerPrefs.Save();
		OnToyConnected?.Invoke();
	}

	void OnToyDisconnectedFrom(string id)
	{
		currentToy = null;
		// A disconnect during free play first reports free play ended, so OnToyFreePlayEnded fires
		// before OnToyDisconnected.
		if (freePlay) OnFreePlay("0");
		OnToyDisconnected?.Invoke();
	}

	void OnFreePlay(string on)
	{
		freePlay = on == "1";
		if (freePlay) OnToyFreePlayStarted?.Invoke(); else OnToyFreePlayEnded?.Invoke();
	}

	// "code,1" pressed, "code,0" released.
	void OnInput(string report)
	{
		string[] p = report.Split(',');
		// For example, "3,1" presses code 3 and "3,0" releases it. Any second field other than "1"
		// is a release, and a non-numeric code makes int.Parse throw.
		toyInput.SetInput((BLEToyInputCode)int.Parse(p[0]), p[1] == "1");
	}

	// "motor,direction,steps"
	void OnWheel(string report)
	{
		string[] p = report.Split(',');
		// The numbers are cast straight to the enums, so the plug-in's numbering must match their
		// values.
		toyInput.WheelMoved((BLEToyMotor)int.Parse(p[0]), (BLEToyMotorDirection)int.Parse(p[1]), int.Parse(p[2]));
	}

	void OnCam(string position) { toyInput.CamReached((BLEToyCamPosition)int.Parse(position)); }
}
