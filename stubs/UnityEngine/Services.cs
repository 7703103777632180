// Stand-in for Unity's services the game calls: Input, Screen, Camera, 2-D colliders, Application and scene loading,
// Resources (layout files, text, settings, blank textures), PlayerPrefs, LayerMask, attributes and small engine types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Input
    {
        static Vector2 pendingPos; static bool pendingPressed, pressed, down, up;
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 is tracked here, so any other button index gives false, unlike Unity,
        /// which also reports the other mouse buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int b) => b == 0 && down;
        public static bool GetMouseButtonUp(int b) => b == 0 && up;
        public static bool GetMouseButton(int b) => b == 0 && pressed;
        /// <summary>
        /// Gives one touch while the button is held, whereas Unity counts the actual touches.
        /// </summary>
        public static int touchCount => pressed ? 1 : 0;
        internal static void Set(Vector2 pos, bool p) { pendingPos = pos; pendingPressed = p; }
        internal static void Reset() { pendingPressed = pressed = down = up = false; mousePosition = Vector3.zero; }
        internal static void BeginFrame()
        {
            down = pendingPressed && !pressed; up = !pendingPressed && pressed;
            pressed = pendingPressed; mousePosition = pendingPos;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 2048 by 1536 in this stub, while Unity gives the real screen or window size.
        /// </summary>
        public static int width => 2048;
        public static int height => 1536;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// This stub also accepts a camera named MainCamera, whereas Unity's Camera.main goes by
        /// the MainCamera tag only.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && (c.tag == "MainCamera" || c.name == "MainCamera"));
        // One screen pixel is one world unit; the screen centre sits on the camera's x/y.
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var p = transform.position;
            return new Vector3(s.x - Screen.width / 2f + p.x, s.y - Screen.height / 2f + p.y, p.z + s.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var p = transform.position;
            return new Vector3(w.x - p.x + Screen.width / 2f, w.y - p.y + Screen.height / 2f, w.z - p.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z));
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool OverlapPoint(Vector2 point) => enabled && gameObject.activeInHierarchy && transform.lossyScale.x != 0 && transform.lossyScale.y != 0 &&
            Contains((Vector2)transform.InverseTransformPoint(point) - offset);
        protected abstract bool Contains(Vector2 local);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        protected override bool Contains(Vector2 l) => Math.Abs(l.x) <= size.x / 2 && Math.Abs(l.y) <= size.y / 2;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        protected override bool Contains(Vector2 l) => l.magnitude <= radius;
    }

    public enum RuntimePlatform { OSXEditor, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }

    public static class Application
    {
        public static string persistentDataPath => Engine.DataDir;
        public static string streamingAssetsPath => Path.Combine(Engine.Root, "StreamingAssets");
        /// <summary>
        /// Always Android here, unlike Unity, which reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static int targetFrameRate { get; set; } = 60;
        public static string loadedLevelName => Engine.sceneName;
        public static void LoadLevel(string name) => Engine.QueueScene(name);
        public static AsyncOperation LoadLevelAsync(string name) => Engine.QueueScene(name);
    }

    namespace SceneManagement
    {
        public struct Scene { public string name; }
        public static class SceneManager
        {
            public static Scene GetActiveScene() => new Scene { name = Engine.sceneName };
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
        public byte[] bytes { get; internal set; }
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; bytes = System.Text.Encoding.UTF8.GetBytes(text); }
    }

    public class ScriptableObject : Object
    {
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int w, int h) { width = w; height = h; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        internal static void Clear() => cache.Clear();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, null);
        public static Object Load(string path, Type type)
        {
            string key = path + "|" + type;
            if (cache.TryGetValue(key, out var hit)) return hit;
            string dir = Path.Combine(Engine.Root, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            if (file == null) return null;
            Object result;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".png" || ext == ".jpg")
            {
                var b = File.ReadAllBytes(file);
                int w = b.Length > 24 ? b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19] : 1;
                int h = b.Length > 24 ? b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23] : 1;
                result = new Texture2D(w, h);
            }
            else if (ext == ".json" && type != typeof(TextAsset))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(file));
                var root = doc.RootElement;
                if (type == typeof(GameObject) || type == null && (root.TryGetProperty("components", out _) || root.TryGetProperty("children", out _)))
                    result = Layout.BuildPrefab(root, path);
                else
                {
                    var t = type ?? Layout.FindType(root.GetProperty("type").GetString());
                    result = (Object)Activator.CreateInstance(t, true);
                    Layout.Fill(result, root, null);
                }
            }
            else
            {
                var text = File.ReadAllText(file);
                result = new TextAsset(text) { bytes = File.ReadAllBytes(file) };
            }
            result.name = Path.GetFileName(path);
            return cache[key] = result;
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
        /// <summary>
        /// Does nothing in this stub, whereas Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object asset) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();
        static string FilePath => Path.Combine(Engine.DataDir, "PlayerPrefs.json");
        internal static void Reload() =>
            values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        public static void Save() { Directory.CreateDirectory(Engine.DataDir); File.WriteAllText(FilePath, JsonSerializer.Serialize(values)); }
        /// <summary>
        /// Writes the file on every set, while Unity keeps changes in memory until Save or quit.
        /// </summary>
        static void Set(string k, string v) { values[k] = v; Save(); }
        public static void SetString(string k, string v) => Set(k, v);
        public static void SetInt(string k, int v) => Set(k, v.ToString());
        public static void SetFloat(string k, float v) => Set(k, v.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static string GetString(string k, string d = "") => values.TryGetValue(k, out var v) ? v : d;
        public static int GetInt(string k, int d = 0) => values.TryGetValue(k, out var v) ? int.Parse(v) : d;
        public static float GetFloat(string k, float d = 0) => values.TryGetValue(k, out var v) ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : d;
        public static bool HasKey(string k) => values.ContainsKey(k);
        public static void DeleteAll() { values.Clear(); if (File.Exists(FilePath)) File.Delete(FilePath); }
    }

    public static class LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Toy", "Pause", "Loader", "Tutorial" };
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType;
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType t) { loadType = t; }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    /// <summary>
    /// The bounds are dropped here, unlike Unity, which keeps them as min and max.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float a, float b) { } }
}
