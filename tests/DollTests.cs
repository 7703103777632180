/*
 * Drives the BLEToyAPI singleton against the installed Doll and checks three things: the order of
 * its connection events, the command words it writes for audio and motors, and when its music
 * fade-out callback fires. Each test begins through Start, which installs the doll, resets the
 * world and steps one frame before handing back BLEToyAPI.instance. Commands are checked by
 * searching the engine's log lines.
 */
using System.Collections.Generic;
using System.Linq;
using CuriousToyCore;
using UnityEngine;
using Xunit;

// The doll's SDK (BLEToyAPI) driving the doll stand-in.
public class DollTests
{
	// An empty world (an engine reset is an app restart; the data folder stays) with the doll installed.
	static BLEToyAPI Start(string data = null)
	{
		Doll.Install();
		Harness.Empty(data);
		BLEToyAPI api = BLEToyAPI.instance;
		Engine.Step();
		return api;
	}

	/// <summary>
	/// True when any log line starts with the doll prefix and the word in at least four uppercase
	/// hex digits; for example, 255 is looked for as "doll: 0x00FF".
	/// </summary>
	static bool Sent(int word) { return Engine.Lines.Any(l => l.StartsWith("doll: 0x" + word.ToString("X4"))); }

	[Fact]
	public void ScanDiscoverPairConnectDisconnect_InOrder_AndLastToyKeptAcrossRestart()
	{
		string data = Harness.NewDataDir();
		BLEToyAPI api = Start(data);
		List<string> events = new List<string>();
		api.OnToyDiscovered += toy => { events.Add("found"); api.ConnectToToy(toy.id); };
		api.OnToyPairing += () => events.Add("pairing");
		api.OnToyConnected += () => events.Add("connected");
		api.OnToyDisconnected += () => events.Add("disconnected");
		Assert.True(api.bluetoothIsReady);

		// This scan lasts 1 s and the engine runs 1.5 s, so the scan has ended before "toy on" and
		// no event may fire from the doll appearing later.
		api.ScanForToys(1f);
		Engine.Run(1.5f);
		Doll.Command("toy on");
		Engine.Run(0.2f);
		Assert.Empty(events); // the scan timed out before the doll came in range

		api.ScanForToys(1f);
		Engine.Run(0.5f);
		// The discovery handler calls ConnectToToy at once, so pairing follows within the same
		// half second, but the connection still waits for the necklace.
		Assert.Equal(new[] { "found", "pairing" }, events);
		Assert.False(api.ToyIsConnected());
		Doll.Command("toy necklace");
		Engine.Run(0.2f);
		Assert.True(api.ToyIsConnected());
		Assert.Equal(Doll.Id, api.currentToy.id);
		Assert.True(api.toyInput.InputIsPressed(BLEToyInputCode.LIFT_BUTTON_ID));
		Doll.Command("toy off");
		Engine.Run(0.2f);
		Assert.Equal(new[] { "found", "pairing", "connected", "disconnected" }, events);
		Assert.False(api.ToyIsConnected());

		// A restart on the same data folder must still report the doll's id, so the last connected
		// toy is read back from that folder.
		api = Start(data);
		Assert.Equal(Doll.Id, api.LastConnectedToyID());
	}

	[Fact]
	public void Commands_AreTheWordsTheEnumsDefine()
	{
		BLEToyAPI api = Start();
		Harness.ConnectDoll();
		api.PlayAudioSequence(BLEToyAudioPhrase.eP792);
		Assert.True(Sent((int)BLEToyHighLevelCommand.HL_HL_SEQ | (int)BLEToyHLSequences.SequenceForPhrase(BLEToyAudioPhrase.eP792)));
		api.MotorRun(BLEToyMotor.RightWheel, BLEToyMotorState.Run, 1f, BLEToyMotorDirection.Forward);
		Assert.True(Sent((int)(BLEToyMotorCommand.MOTOR_RUN | BLEToyMotorCommand.MOTOR_M3 | BLEToyMotorCommand.MOTOR_CW) | 255));
		api.MotorRun(BLEToyMotor.LeftWheel, BLEToyMotorState.Run, 1f, BLEToyMotorDirection.Reverse);
		// The reverse run has no MOTOR_CW flag and masks -255 into the duty field, so the field
		// holds the low bits of its two's complement, while the forward run sets MOTOR_CW with a
		// plain 255.
		Assert.True(Sent((int)(BLEToyMotorCommand.MOTOR_RUN | BLEToyMotorCommand.MOTOR_M2) | (-255 & (int)BLEToyMotorCommand.MOTOR_PWM_DUTY_MASK)));
		api.StopMotors(BLEToyMotorState.Brake);
		// A brake stops all three motors with one word: MOTOR_STOP with M1, M2 and M3 set.
		Assert.True(Sent((int)(BLEToyMotorCommand.MOTOR_STOP | BLEToyMotorCommand.MOTOR_M1 | BLEToyMotorCommand.MOTOR_M2 | BLEToyMotorCommand.MOTOR_M3)));
	}

	[Fact]
	public void FadeOutMusic_CompletesAfterItsTime_CallsItsListenersOnce_AndClearRemovesThem()
	{
		BLEToyAPI api = Start();
		int done = 0;
		api.OnMusicFadeOutComplete += () => done++;
		api.FadeOutMusic(1.5f);
		// At 1.4 s the 1.5 s fade has not ended; 0.2 s later it has, and the listener has run
		// exactly once.
		Engine.Run(1.4f);
		Assert.Equal(0, done);
		Engine.Run(0.2f);
		Assert.Equal(1, done);

		// A later fade must not call the listener added for the first one again.
		api.FadeOutMusic(0.5f);
		Engine.Run(1f);
		Assert.Equal(1, done);
		api.OnMusicFadeOutComplete += () => done++;
		api.FadeOutMusic(0.5f);
		// Clearing right after the fade starts drops the newly added listener before it can fire.
		api.ClearMusicFadeOutComplete();
		Engine.Run(1f);
		Assert.Equal(1, done);
	}
}
