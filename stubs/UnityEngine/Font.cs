// Stand-in for UnityEngine.Font and CharacterInfo: no glyphs are drawn here, so the one font is fixed pitch:
// every character advances 0.6 of the font size (whole pixels), as a plain sans-serif roughly does.
namespace UnityEngine
{
    public struct CharacterInfo { public int advance; }

    public class Font : Object
    {
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            info = new CharacterInfo { advance = Mathf.RoundToInt(size * 0.6f) };
            return true;
        }
    }
}
