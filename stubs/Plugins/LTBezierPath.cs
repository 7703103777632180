// Stand-in for LeanTween's LTBezierPath: cubic Bezier segments given in groups of 4 as {start, end control, start control, end},
// each sampled at 20 steps (LeanTween's precision 0.05) and walked by arc length.
using UnityEngine;

public class LTBezierPath
{
    const int Steps = 20;
    readonly Vector3[] pts;
    readonly float[][] arcs;
    public float length;

    public LTBezierPath(Vector3[] pts)
    {
        this.pts = pts;
        arcs = new float[pts.Length / 4][];
        for (int s = 0; s < arcs.Length; s++)
        {
            arcs[s] = new float[Steps + 1];
            for (int i = 1; i <= Steps; i++)
                arcs[s][i] = arcs[s][i - 1] + Vector3.Distance(Bezier(s, (i - 1f) / Steps), Bezier(s, (float)i / Steps));
            length += arcs[s][Steps];
        }
    }

    Vector3 Bezier(int s, float t)
    {
        float u = 1 - t;
        return u * u * u * pts[s * 4] + 3 * u * u * t * pts[s * 4 + 2] + 3 * u * t * t * pts[s * 4 + 1] + t * t * t * pts[s * 4 + 3];
    }

    public Vector3 point(float ratio)
    {
        float target = ratio * length;
        int s = 0;
        while (s < arcs.Length - 1 && target > arcs[s][Steps]) target -= arcs[s++][Steps];
        float[] arc = arcs[s];
        int i = 1;
        while (i < Steps && arc[i] < target) i++;
        float seg = arc[i] - arc[i - 1];
        return Bezier(s, (i - 1 + (seg > 0 ? (target - arc[i - 1]) / seg : 0)) / Steps);
    }

    // Puts the transform on the curve, facing along it: as LeanTween, LookAt (world up) a point a little further on.
    public void place(Transform transform, float ratio)
    {
        transform.position = point(ratio);
        ratio += 0.001f;
        if (ratio > 1.0f) return;
        Vector3 f = (point(ratio) - transform.position).normalized;
        transform.rotation = Quaternion.Euler(-(float)System.Math.Asin(f.y) * Mathf.Rad2Deg, Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0);
    }
}
