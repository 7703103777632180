// Stand-in for UnityEngine.UI (uGUI): Text shows its text in the screen dump; ScrollRect keeps its scroll position (1 = top).
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; }
        public Font font { get; set; } = new Font(); public int fontSize { get; set; } = 14;
        public override string Describe() { return string.IsNullOrEmpty(text) ? null : "\"" + text.Replace("\n", "\\n") + "\""; }
    }

    public class ScrollRect : Behaviour
    {
        public float verticalNormalizedPosition { get; set; } = 1;
    }
}
