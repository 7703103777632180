// Stand-in for 2D Toolkit's sprites (tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite, tk2dSpriteFromTexture, tk2dUIMask):
// nothing is drawn; each keeps what it shows (sprite name, colour, size) for the engine's text dump.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor { MiddleCenter }

    public string sprite;
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;
    public Vector2 size = new Vector2(100, 100); // the sprite's size in world units at scale 1

    void Awake() { if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>(); } // tk2d requires one
    public void SetSprite(string name) => sprite = name;
    public bool FlipY { get => scale.y < 0; set => scale.y = (value ? -1 : 1) * Mathf.Abs(scale.y); }
    public Bounds GetBounds() => new Bounds(Vector3.zero, new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0));
    public override string Describe() => $"sprite {sprite} alpha {color.a:0.##}";
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
    public Vector2 dimensions { get => size; set => size = value; }
}

public class tk2dSpriteCollectionSize { public float pixelsPerMeter = 100; }

// Makes the sprite on its object show the texture, sized by the texture's pixels.
public class tk2dSpriteFromTexture : MonoBehaviour
{
    public Texture texture;
    public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;
    public tk2dSpriteCollectionSize spriteCollectionSize = new tk2dSpriteCollectionSize();

    public void ForceBuild()
    {
        var s = GetComponent<tk2dBaseSprite>();
        if (s == null) s = gameObject.AddComponent<tk2dSprite>();
        s.SetSprite(texture.name);
        s.size = new Vector2(texture.width, texture.height) / spriteCollectionSize.pixelsPerMeter;
    }
}

// A depth mask of the given size; Build makes it take the size it has now.
public class tk2dUIMask : MonoBehaviour
{
    public Vector2 size = new Vector2(1, 1);
    Vector2 built;

    public void Build() => built = size;
    public override string Describe() => $"mask {built.x:0}x{built.y:0}";
}
