using System;
using System.IO;
using System.Reflection;
using CuriousToyCore;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Boots the stand-in engine for a test: a fresh data folder, the game assembly, touches through hit testing.
static class Harness
{
    public static readonly Assembly Game = Assembly.Load("Game");

    /// <summary>
    /// Each call makes a new temporary folder, so saves never carry over between tests.
    /// </summary>
    public static string NewDataDir() => Directory.CreateTempSubdirectory("doll-test-").FullName;

    // An empty world (no scene) with a fresh data folder, for tests of single objects.
    public static void Empty(string data = null)
    {
        // The engine's state is static, so tests in this assembly run one at a time.
        Engine.Game = Game;
        Engine.DataDir = data ?? NewDataDir();
        Engine.Reset();
    }

    public static void Boot(string data = null) => Engine.Boot(Game, data ?? NewDataDir());

    public static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Step(); }

    /// <summary>
    /// Each touch takes its own frame, so every position reaches a separate update.
    /// </summary>
    public static void Touch(Vector2 at, bool pressed) { Engine.SetPointer(at, pressed); Engine.Step(); }

    public static void Click(Vector2 at) { Touch(at, true); Touch(at, false); }

    public static Vector2 ScreenOf(GameObject go) => Engine.CameraFor(go.transform).WorldToScreenPoint(go.transform.position);

    /// <summary>
    /// Throws with the path, so a missing object names itself instead of causing a null
    /// dereference.
    /// </summary>
    public static void Tap(string path) => Click(ScreenOf(GameObject.Find(path) ?? throw new Exception("no object " + path)));

    // Connects the doll stand-in through the SDK: scan, the doll found, pairing, the necklace pressed.
    public static BLEToyAPI ConnectDoll()
    {
        var api = BLEToyAPI.instance;
        api.OnToyDiscovered += toy => api.ConnectToToy(toy.id);
        Doll.Command("toy on");
        api.ScanForToys(5f);
        Engine.Run(0.5f);
        Doll.Command("toy necklace");
        Engine.Run(0.5f);
        Assert.True(api.ToyIsConnected());
        return api;
    }

    public static bool Logged(string text) => Engine.Lines.Exists(l => l.Contains(text));
}
