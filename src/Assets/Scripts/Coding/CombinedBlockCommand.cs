using UnityEngine;

//a block holding an arm move (type) and a wheel move (secondaryType)
public class CombinedBlockCommand : BlockCommand {
    public CommandType secondaryType;
    public tk2dSprite primaryIcon;
    public tk2dSprite secondaryIcon;

    //in CommandType's order
    static readonly string[] iconNames = {"block-forward", "block-backward", "block-spin-360cw", "block-spin-360cc", "block-spin-180cw", "block-spin-180cc",
        "block-dance-0", "block-dance-4", "block-dance-24", "block-dance-8", "block-dance-12", "block-dance-20", "block-dance-16"};

    /// <summary>
    /// Both fields index iconNames by their enum value, so iconNames must keep CommandType's order
    /// and count, or the wrong icon shows or the lookup throws.
    /// </summary>
    public void UpdateIcons() {
        primaryIcon.SetSprite(iconNames[(int)type]);
        secondaryIcon.SetSprite(iconNames[(int)secondaryType]);
    }
}
