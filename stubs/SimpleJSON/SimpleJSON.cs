// Stand-in for SimpleJSON (Bunny83's JSON library): parse, look up, build in place, write as JSON text, save and load files.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text) { int i = 0; return JSONNode.Read(text, ref i); }
    }

    public class JSONNode
    {
        public virtual JSONNode this[string key] { get { return null; } set { } }
        /// <summary>
        /// An index on an object gives null in this stub; SimpleJSON's JSONClass returns the value
        /// at that position.
        /// </summary>
        public virtual JSONNode this[int index] { get { return null; } }
        public virtual string Value { get { return ""; } set { } }
        public virtual IEnumerable<JSONNode> Childs { get { yield break; } }
        public virtual JSONNode Remove(string key) { return null; }

        public int AsInt { get { return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0; } set { Value = value.ToString(CultureInfo.InvariantCulture); } }
        /// <summary>
        /// Text other than true or false reads as false here, whereas SimpleJSON reads any such
        /// non-empty value, such as "1", as true.
        /// </summary>
        public bool AsBool { get { return bool.TryParse(Value, out bool v) && v; } set { Value = value ? "true" : "false"; } }
        public JSONArray AsArray { get { return this as JSONArray; } }

        // A missing key's node equals null until something is assigned to it.
        public static bool operator ==(JSONNode a, object b) { return b is null && a is JSONLazyCreator || ReferenceEquals(a, b); }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }

        /// <summary>
        /// This stub writes and reads JSON text, whereas SimpleJSON's SaveToFile and LoadFromFile
        /// use its binary format.
        /// </summary>
        public void SaveToFile(string path) { File.WriteAllText(path, ToString()); }
        public static JSONNode LoadFromFile(string path) { return JSON.Parse(File.ReadAllText(path)); }

        internal static string Quote(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s)
                sb.Append(c == '"' ? "\\\"" : c == '\\' ? "\\\\" : c == '\n' ? "\\n" : c == '\r' ? "\\r" : c == '\t' ? "\\t" : c < ' ' ? "\\u" + ((int)c).ToString("x4") : c.ToString());
            return sb.Append('"').ToString();
        }

        internal static JSONNode Read(string s, ref int i)
        {
            Skip(s, ref i);
            if (s[i] == '{' || s[i] == '[')
            {
                bool obj = s[i++] == '{';
                JSONNode node = obj ? new JSONClass() : new JSONArray();
                for (Skip(s, ref i); s[i] != (obj ? '}' : ']'); Skip(s, ref i))
                {
                    if (s[i] == ',') { i++; continue; }
                    if (!obj) { ((JSONArray)node).list.Add(Read(s, ref i)); continue; }
                    string key = ReadString(s, ref i);
                    Skip(s, ref i); i++; // ':'
                    node[key] = Read(s, ref i);
                }
                i++;
                return node;
            }
            if (s[i] == '"') return new JSONData(ReadString(s, ref i));
            int start = i; // number, true, false, null: kept as their text
            while (i < s.Length && ",]} \t\r\n".IndexOf(s[i]) < 0) i++;
            return new JSONData(s.Substring(start, i - start));
        }

        static void Skip(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static string ReadString(string s, ref int i)
        {
            var sb = new StringBuilder();
            i++;
            for (char c; (c = s[i++]) != '"';)
            {
                if (c != '\\') { sb.Append(c); continue; }
                c = s[i++];
                if (c == 'u') { sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; }
                else sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c == 'r' ? '\r' : c == 'b' ? '\b' : c == 'f' ? '\f' : c);
            }
            return sb.ToString();
        }
    }

    public class JSONClass : JSONNode
    {
        readonly Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();
        public override JSONNode this[string key]
        {
            get { return dict.TryGetValue(key, out JSONNode n) ? n : new JSONLazyCreator(this, key); }
            set { dict[key] = value; }
        }
        public override IEnumerable<JSONNode> Childs { get { return dict.Values; } }
        public override JSONNode Remove(string key) { dict.Remove(key, out JSONNode n); return n; }
        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var kv in dict) parts.Add(Quote(kv.Key) + ":" + kv.Value);
            return "{" + string.Join(",", parts) + "}";
        }
    }

    public class JSONArray : JSONNode
    {
        internal readonly List<JSONNode> list = new List<JSONNode>();
        public override JSONNode this[int index] { get { return index >= 0 && index < list.Count ? list[index] : null; } }
        public override IEnumerable<JSONNode> Childs { get { return list; } }
        public void Add(JSONNode item) { list.Add(item); }
        public IEnumerator<JSONNode> GetEnumerator() { return list.GetEnumerator(); }
        public override string ToString() { return "[" + string.Join(",", list) + "]"; }
    }

    public class JSONData : JSONNode
    {
        string value;
        public JSONData(string v) { value = v; }
        public override string Value { get { return value; } set { this.value = value; } }
        public override string ToString() { return Quote(value); }
    }

    // The node a missing key gives: assigning to it puts it (and any missing parents) into the tree.
    class JSONLazyCreator : JSONNode
    {
        readonly JSONNode parent;
        readonly string key;
        public JSONLazyCreator(JSONNode parent, string key) { this.parent = parent; this.key = key; }
        public override JSONNode this[string k]
        {
            get { return new JSONLazyCreator(this, k); }
            set { var c = new JSONClass(); c[k] = value; parent[key] = c; }
        }
        public override string Value { get { return ""; } set { parent[key] = new JSONData(value); } }
        public override string ToString() { return ""; }
    }
}
