// Stand-in for RageSpline (a vector spline renderer): keeps the points the game sets; draws nothing (no renderer here).
using System.Collections.Generic;
using UnityEngine;

public class RageSpline : MonoBehaviour
{
    public Color outlineColor1 = Color.black;
    readonly List<(Vector3 position, Vector3 inCtrl, Vector3 outCtrl, float width)> points = new List<(Vector3, Vector3, Vector3, float)>();

    public void SetPoint(int index, Vector3 position, Vector3 inCtrl, Vector3 outCtrl, float width) { points[index] = (position, inCtrl, outCtrl, width); }
    public void AddPoint(int index, Vector3 position, Vector3 inCtrl, Vector3 outCtrl, float width) { points.Insert(index, (position, inCtrl, outCtrl, width)); }
    public void AddPoint(int index, Vector3 position, Vector3 outCtrl) { AddPoint(index, position, -outCtrl, outCtrl, 1f); }
    public int GetPointCount() { return points.Count; }
    public void ClearPoints() { points.Clear(); }
    public void RefreshMesh() { }
}
