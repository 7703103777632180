/*
 * Builds single tk2d UI objects in an empty Harness world and checks how they respond to touches
 * and frames. It covers button press scaling and click events, send-message clicks, ink draining
 * into a mask, sprite auto-scaling and command slots. Button places a sprite with a 200 by 100
 * collider at the world origin beside a camera named MainCamera. Centre is the screen point the
 * touches use to hit it. Harness.Frames runs the per-frame updates before state is read.
 */
using UnityEngine;
using Xunit;

public class Tk2dTests
{
    /// <summary>
    /// Screen point the touch tests press; a Button at the origin is expected to lie under it.
    /// </summary>
    static readonly Vector2 Centre = new Vector2(1024, 768);

    // A UI item under the main camera's screen centre: sprite, box collider, tk2dUIItem.
    static tk2dUIItem Button(string name, float z)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(0, 0, z);
        go.AddComponent<tk2dSprite>().SetSprite(name);
        go.AddComponent<BoxCollider2D>().size = new Vector2(200, 100);
        return go.AddComponent<tk2dUIItem>();
    }

    static void World()
    {
        Harness.Empty();
        new GameObject("MainCamera").AddComponent<Camera>();
    }

    [Fact]
    public void AClickPushesAStandardButtonDownAndBack()
    {
        World();
        var item = Button("play-button", 0);
        var anim = item.gameObject.AddComponent<standardButtonAnimation>();
        int clicks = 0;
        item.OnClick += () => clicks++;
        Harness.Touch(Centre, true);
        // Pressing scales the button to 0.9; release fires one click, and 20 frames bring the
        // scale back to 1.
        Assert.Equal(new Vector3(0.9f, 0.9f, 0.9f), anim.transform.localScale);
        Harness.Touch(Centre, false);
        Assert.Equal(1, clicks);
        Harness.Frames(20);
        Assert.Equal(Vector3.one, anim.transform.localScale);
        Assert.Contains("play-button  sprite play-button alpha 1  @ (0, 0, 0)", Engine.Dump());
    }

    [Fact]
    public void AClickCanSendItsMessageToTheFloorDesign()
    {
        World();
        var floor = new GameObject("Floor");
        floor.AddComponent<tk2dSprite>().SetSprite("floor-castle");
        floor.AddComponent<FloorDesign>();
        var item = Button("next", 0);
        item.sendMessageTarget = floor;
        item.SendMessageOnClickMethodName = "ScrollRight";
        // The click calls ScrollRight on the floor, which moves its sprite from floor-castle to
        // floor-crown.
        Harness.Click(Centre);
        Assert.Equal("floor-crown", floor.GetComponent<tk2dSprite>().sprite);
    }

    [Fact]
    public void DrainingInkGrowsTheMaskAndStopsWhenEmpty()
    {
        Harness.Empty();
        var ink = new GameObject("Ink").AddComponent<InkManager>();
        ink.inkMask = new GameObject("Mask").AddComponent<tk2dUIMask>();
        ink.inkMask.size = new Vector2(50, 300);
        Harness.Frames(1);
        // After one frame the mask height is 0, whatever size it was given.
        Assert.Equal(0f, ink.inkMask.size.y);
        // Drain returns the amount taken: 0.25 here, and only the 0.75 left when 1 is asked for
        // below.
        Assert.Equal(0.25f, ink.Drain(0.25f));
        Harness.Frames(20);
        Assert.Equal(0.75f, ink.ink);
        // The mask grows 783 per unit drained: 0.25 gives 195.75, which Describe shows rounded as
        // 196.
        Assert.Equal(0.25f * 783, ink.inkMask.size.y, 3);
        Assert.Equal("mask 50x196", ink.inkMask.Describe());
        Assert.Equal(0.75f, ink.Drain(1f));
        Harness.Frames(20);
        Assert.Equal(0f, ink.ink);
        Assert.Equal(783f, ink.inkMask.size.y, 3);
    }

    [Fact]
    public void AutoScaleTextureScalesTheSpriteToTheGivenSize()
    {
        Harness.Empty();
        var go = new GameObject("floor");
        var sprite = go.AddComponent<tk2dSprite>();
        sprite.size = new Vector2(200, 50);
        var auto = go.AddComponent<AutoScaleTexture>();
        auto.originalWidth = 1000;
        auto.originalHeight = 100;
        Harness.Frames(1);
        // Scale is original size over sprite size: 1000/200 = 5 and 100/50 = 2, so the bounds come
        // out at 1000 by 100.
        Assert.Equal(new Vector3(5, 2, 1), sprite.scale);
        Assert.Equal(new Vector3(1000, 100, 0), sprite.GetBounds().size);
    }

    [Fact]
    public void ASlotTakesOnlyCommandsOfItsShapeAndShowsTheirIcon()
    {
        Harness.Empty();
        var slot = new GameObject("Slot").AddComponent<ConnectionSlot>();
        slot.shape = CommandShape.round;
        var icon = new GameObject("icon");
        icon.AddComponent<tk2dSprite>();
        icon.transform.SetParent(slot.transform);
        icon.SetActive(false);
        slot.glow = new GameObject("glow").transform;
        slot.glow.gameObject.AddComponent<tk2dSprite>();
        Harness.Frames(1);
        // A round slot refuses a hex command and stays unassigned; a round command is taken, sets
        // the type and shows its icon.
        Assert.False(slot.assignCommand(CommandShape.hex, CommandType.ArmsUp));
        Assert.False(slot.assigned);
        Assert.True(slot.assignCommand(CommandShape.round, CommandType.ArmsUp));
        Assert.Equal(CommandType.ArmsUp, slot.type);
        Assert.Equal("block-dance-20", icon.GetComponent<tk2dSprite>().sprite);
        Assert.True(icon.activeSelf);
    }
}
