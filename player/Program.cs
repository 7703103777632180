// The start: boots the stand-in engine with the game, feeds it the commands of a script or standard input, one a line,
// and prints every log line, scene load and screen dump.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Last point pressed, moved to or released at, so "up" releases where the pointer last was and
    /// "click" releases at the point it just pressed.
    /// </summary>
    static Vector2 pointer;

    static int Main(string[] args)
    {
        // Parsing and formatting that go by the current culture, in the game as well as here, then
        // read and write numbers with a dot on any machine.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        string data = null, script = null;
        int seed = 1;
        for (int i = 0; i < args.Length; i++)
        {
            // "--data" and "--seed" take the argument after them; any other argument is the script
            // path, and a later one replaces an earlier one.
            if (args[i] == "--data") data = args[++i];
            else if (args[i] == "--seed") seed = int.Parse(args[++i]);
            else script = args[i];
        }
        // Set before Boot, so what the engine writes while booting is printed too.
        Engine.Output = Console.WriteLine;
        Doll.Install();
        Engine.Boot(Assembly.Load("Game"), data, seed);
        // With no script, commands come from standard input until it ends or "quit".
        var input = script == null ? Console.In : new StreamReader(script);
        string line;
        while ((line = input.ReadLine()) != null)
        {
            var w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped without being echoed.
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            Console.WriteLine("> " + line.Trim());
            if (w[0] == "quit") break;
            // A failing command prints "! " and its message, and the script goes on with the next
            // line.
            try { Run(w, line.Trim()); }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
        }
        return 0;
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Each touch advances exactly one frame, so a click takes two frames.
    /// </summary>
    static void Touch(Vector2 at, bool pressed)
    {
        pointer = at;
        Engine.SetPointer(at, pressed);
        Engine.Step();
    }

    static void Run(string[] w, string line)
    {
        switch (w[0])
        {
            case "wait": Engine.Run(F(w[1])); break;
            case "down": Touch(new Vector2(F(w[1]), F(w[2])), true); break;
            case "move": Touch(new Vector2(F(w[1]), F(w[2])), true); break;
            case "up": Touch(pointer, false); break;
            case "click": Touch(new Vector2(F(w[1]), F(w[2])), true); Touch(pointer, false); break;
            case "drag":
                Vector2 a = new Vector2(F(w[1]), F(w[2])), b = new Vector2(F(w[3]), F(w[4]));
                // Duration in seconds at 60 frames a second: "drag 0 0 100 0 0.5" gives n = 30, so
                // 30 pressed moves of about 3.3 each, the last at b, then a release at b.
                int n = Math.Max(1, (int)Math.Round(F(w[5]) * 60));
                Touch(a, true);
                for (int i = 1; i <= n; i++) Touch(Vector2.Lerp(a, b, i / (float)n), true);
                Touch(b, false);
                break;
            case "tap":
                // Takes the whole rest of the line, so object names may contain spaces.
                var go = GameObject.Find(line.Substring(4).Trim()) ?? throw new Exception("no active object " + line.Substring(4).Trim());
                Vector2 s = Engine.CameraFor(go.transform).WorldToScreenPoint(go.transform.position);
                Touch(s, true); Touch(s, false);
                break;
            case "dump":
                foreach (var l in Engine.Dump()) Console.WriteLine("  | " + l);
                break;
            // Any other command goes to Doll with the whole trimmed line; false from it means the
            // command is unknown.
            default: if (!Doll.Command(line)) throw new Exception("unknown command " + w[0]); break;
        }
    }
}
