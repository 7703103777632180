// Stand-in for Unity's rendering-side components (Renderer, Material, ParticleSystem, Handheld movies, Gizmos):
// there is no renderer here; these keep the state the game sets and reads.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.white;
        public void SetColor(string name, Color c) => colors[name] = c;
    }

    public class Renderer : Component
    {
        Material materialField;
        public int sortingOrder;
        public Material material { get => materialField ??= new Material(); set => materialField = value; }
    }

    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component { }
    public class ParticleSystemRenderer : Renderer { }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; } = true;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Stop(bool withChildren, ParticleSystemStopBehavior behavior) => isPlaying = false;
        /// <summary>
        /// Each read builds a new EmissionModule, so setting rateOverTime on it changes nothing
        /// this ParticleSystem keeps. In Unity the module is a handle, and that setter writes
        /// through to the particle system.
        /// </summary>
        public EmissionModule emission => new EmissionModule();
        public MainModule main => new MainModule();
        public ShapeModule shape => new ShapeModule();
        public struct EmissionModule { public float rateOverTime { get; set; } }
        public struct MainModule { }
        public struct ShapeModule { public MeshRenderer meshRenderer { get; set; } }
        public override string Describe() => isPlaying ? "particles" : null;
    }

    public enum FullScreenMovieControlMode { Hidden }
    public enum FullScreenMovieScalingMode { AspectFill }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bg, FullScreenMovieControlMode control, FullScreenMovieScalingMode scaling)
        {
            bool found = File.Exists(Path.Combine(Application.streamingAssetsPath, path));
            Engine.Log("[movie] " + path + (found ? "" : " (missing)"));
            return found;
        }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawSphere(Vector3 c, float r) { }
    }
}
