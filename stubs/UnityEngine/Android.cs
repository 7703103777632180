// Stand-in for Unity's Android bridge (AndroidJavaObject/AndroidJavaClass, UnitySendMessage): Java classes are
// small C# stand-ins registered by class name; a plug-in answers the game through UnitySendMessage on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public interface IAndroidPlugin
    {
        object Call(string method, object[] args);
        object GetStatic(string field);
    }

    public static class AndroidPlugins
    {
        static readonly Dictionary<string, Func<object[], IAndroidPlugin>> factories = new Dictionary<string, Func<object[], IAndroidPlugin>>();
        static readonly List<(string go, string method, string text)> messages = new List<(string, string, string)>();

        static AndroidPlugins() => AndroidSystem.Register();
        public static void Register(string javaClass, Func<object[], IAndroidPlugin> factory) => factories[javaClass] = factory;
        /// <summary>
        /// An unregistered class name throws a plain Exception here, whereas Unity raises an
        /// AndroidJavaException carrying the Java ClassNotFoundException.
        /// </summary>
        internal static IAndroidPlugin Create(string javaClass, object[] args) =>
            factories.TryGetValue(javaClass, out var f) ? f(args) : throw new Exception("java.lang.ClassNotFoundException: " + javaClass);

        public static void UnitySendMessage(string gameObject, string method, string text) => messages.Add((gameObject, method, text));
        internal static void Deliver()
        {
            var now = messages.ToArray();
            messages.Clear();
            foreach (var m in now) GameObject.Find(m.go)?.SendMessage(m.method, m.text, SendMessageOptions.DontRequireReceiver);
        }
    }

    public class AndroidJavaObject
    {
        internal IAndroidPlugin plugin;
        internal AndroidJavaObject(IAndroidPlugin p) { plugin = p; }
        public AndroidJavaObject(string className, params object[] args) { plugin = AndroidPlugins.Create(className, args); }
        public T Call<T>(string method, params object[] args) => Wrap<T>(plugin.Call(method, args));
        public void Call(string method, params object[] args) => plugin.Call(method, args);
        public T GetStatic<T>(string field) => Wrap<T>(plugin.GetStatic(field));
        static T Wrap<T>(object v) => v is IAndroidPlugin p && typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(p) : (T)v;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(AndroidPlugins.Create(className, new object[0])) { }
    }
}
