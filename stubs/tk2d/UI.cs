// Stand-in for 2D Toolkit's UI (tk2dUIItem, tk2dUITouch, tk2dUIManager, tk2dUIScrollableArea): touch hit testing
// against 2-D colliders, each frame before Update, as tk2d's UI manager does.
using System;
using UnityEngine;

public struct tk2dUITouch { public Vector2 position; }

public class tk2dUIItem : MonoBehaviour
{
    public event Action OnDown, OnUp, OnClick, OnRelease;
    public event Action<tk2dUIItem> OnDownUIItem, OnUpUIItem, OnClickUIItem, OnReleaseUIItem;
    public GameObject sendMessageTarget;          // gets SendMessageOnClickMethodName on a click
    public string SendMessageOnClickMethodName = "";
    public tk2dUITouch Touch;

    internal void Down() { OnDown?.Invoke(); OnDownUIItem?.Invoke(this); }
    internal void Lift(bool click)
    {
        OnUp?.Invoke(); OnUpUIItem?.Invoke(this);
        if (click)
        {
            OnClick?.Invoke(); OnClickUIItem?.Invoke(this);
            if (sendMessageTarget != null && SendMessageOnClickMethodName != "") sendMessageTarget.SendMessage(SendMessageOnClickMethodName);
        }
        OnRelease?.Invoke(); OnReleaseUIItem?.Invoke(this);
    }
}

// Scrolls its content container vertically while a touch drags that pressed on its collider (anywhere if it has none).
public class tk2dUIScrollableArea : MonoBehaviour
{
    public GameObject contentContainer;
    public float ContentLength, VisibleAreaLength;
    float grabY, grabContentY;

    internal void Grab(float worldY) { grabY = Local(worldY); grabContentY = contentContainer.transform.localPosition.y; }
    internal void Drag(float worldY)
    {
        var t = contentContainer.transform;
        float y = Mathf.Clamp(grabContentY + Local(worldY) - grabY, 0, Mathf.Max(0, ContentLength - VisibleAreaLength));
        t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z);
    }
    float Local(float worldY)
    {
        var p = contentContainer.transform.parent;
        return p == null ? worldY : p.InverseTransformPoint(new Vector3(0, worldY, 0)).y;
    }
}

public class tk2dUIManager
{
    static tk2dUIManager instance;
    public static tk2dUIManager Instance => instance ??= new tk2dUIManager();
    public bool InputEnabled = true;

    tk2dUIItem pressed;
    tk2dUIScrollableArea dragged;

#pragma warning disable CA2255 // hooks into the engine's frame when the stand-in assembly loads
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Hook()
    {
        Engine.EarlyUpdate += () => Instance.Update();
        Engine.OnReset += () => instance = null;
    }

    // One frame of touch input: press goes to the nearest item under the touch, lift tells it, drags scroll.
    void Update()
    {
        if (!InputEnabled) return;
        Vector2 screen = Input.mousePosition;
        if (Input.GetMouseButtonDown(0))
        {
            pressed = HitTest(screen);
            dragged = null;
            foreach (var area in UnityEngine.Object.FindObjectsOfType<tk2dUIScrollableArea>())
                if (area.enabled && (area.GetComponent<Collider2D>() == null || Holds(area, screen))) { dragged = area; area.Grab(WorldPoint(area.transform, screen).y); break; }
            if (pressed != null) { pressed.Touch.position = screen; pressed.Down(); }
        }
        else if (Input.GetMouseButton(0))
        {
            if (pressed != null) pressed.Touch.position = screen;
            if (dragged != null && dragged.enabled) dragged.Drag(WorldPoint(dragged.transform, screen).y);
        }
        else if (pressed != null || dragged != null)
        {
            var item = pressed;
            pressed = null; dragged = null;
            if (item == null) return;
            item.Touch.position = screen;
            item.Lift(HitTest(screen) == item);
        }
    }

    static tk2dUIItem HitTest(Vector2 screen)
    {
        tk2dUIItem best = null;
        foreach (var item in UnityEngine.Object.FindObjectsOfType<tk2dUIItem>())
            if (item.enabled && Holds(item, screen) && (best == null || item.transform.position.z < best.transform.position.z)) best = item;
        return best;
    }

    static bool Holds(Component c, Vector2 screen)
    {
        var col = c.GetComponent<Collider2D>();
        return col != null && col.OverlapPoint(WorldPoint(c.transform, screen));
    }

    // The touch in the world of the camera that shows the object (the managers' UI lives under their own cameras).
    static Vector3 WorldPoint(Transform t, Vector2 screen) => Engine.CameraFor(t).ScreenToWorldPoint(screen);
}
