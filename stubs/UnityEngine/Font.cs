// Stand-in for UnityEngine.Font and CharacterInfo: no glyphs are drawn here, so the one font is fixed pitch:
// every character advances 0.6 of the font size (whole pixels), as a plain sans-serif roughly does.
// As with Unity's dynamic fonts, a character's info is there only once it has been requested at that size.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CharacterInfo { public int advance; }

    public class Font : Object
    {
        readonly HashSet<(char, int)> requested = new HashSet<(char, int)>();

        public void RequestCharactersInTexture(string characters, int size)
        {
            foreach (char ch in characters) requested.Add((ch, size));
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            bool known = requested.Contains((ch, size));
            info = known ? new CharacterInfo { advance = Mathf.RoundToInt(size * 0.6f) } : default;
            return known;
        }
    }
}
