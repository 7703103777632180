/*
 * Checks a curve component built from child point objects, and two things that use it. Positions
 * along the curve go by distance travelled, not by a per-segment parameter, and a curved segment
 * follows its cubic handles. Particles on the curve move backwards along it at a fixed speed. A
 * link item opens its page only on a short tap. Each fixture starts from Harness.Empty and builds
 * its objects in code; the curve needs BuildArray and then CalculateSegments after its points are
 * placed, and CalculateSegments again after any handle moves.
 */
using UnityEngine;
using Xunit;

public class BezierTests
{
    // A curve of straight segments through the points, handles on their points (so the curve runs unevenly in t).
    static BezierCurve Curve(params Vector3[] pts)
    {
        Harness.Empty();
        var curve = new GameObject("Curve").AddComponent<BezierCurve>();
        for (int i = 0; i < pts.Length; i++)
        {
            var p = new GameObject("Point" + i).AddComponent<BezierPoint>();
            p.transform.SetParent(curve.transform);
            p.transform.position = pts[i];
            p.handle1 = Handle(p, pts[i]);
            p.handle2 = Handle(p, pts[i]);
        }
        // BuildArray gathers the child points before CalculateSegments measures them; pointArray,
        // segmentLength and totalLength are read only after both have run.
        curve.BuildArray();
        curve.CalculateSegments();
        return curve;
    }

    static Transform Handle(BezierPoint p, Vector3 at)
    {
        var h = new GameObject("Handle").transform;
        h.SetParent(p.transform);
        h.position = at;
        return h;
    }

    static void Near(Vector3 want, Vector3 got, float tol = 1f) =>
        Assert.True(Vector3.Distance(want, got) < tol, $"want {want}, got {got}");

    [Fact]
    public void SegmentsMeasureTheirLengthAndPositionsGoByLength()
    {
        var curve = Curve(new Vector3(0, 0, 0), new Vector3(300, 0, 0), new Vector3(300, 400, 0));
        Assert.Equal(300f, curve.segmentLength[0], 2);
        Assert.Equal(400f, curve.segmentLength[1], 2);
        Assert.Equal(700f, curve.totalLength, 2);
        // The legs are 300 then 400, 700 in all. t 0.25 is 175 along, still on the first leg. t
        // 0.5 is 350 along, 50 past the corner, so the point is (300,50) and not the corner that
        // an even split per segment would give.
        Near(new Vector3(175, 0, 0), curve.GetBezierPosition(0.25f));
        Near(new Vector3(300, 50, 0), curve.GetBezierPosition(0.5f));
        Near(new Vector3(300, 400, 0), curve.GetBezierPosition(1f));
    }

    [Fact]
    public void ACurvedSegmentLeavesAlongItsStartHandle()
    {
        // An arch from (0,0) to (300,0): start handle straight up, end handle above the end.
        var curve = Curve(new Vector3(0, 0, 0), new Vector3(300, 0, 0));
        // With P0 (0,0), P1 (0,300), P2 (300,300) and P3 (300,0), the cubic at u 0.5 is 0.125·P0 +
        // 0.375·P1 + 0.375·P2 + 0.125·P3 = (150,225); the arch is symmetric, so half its length
        // falls there too.
        curve.pointArray[0].handle2.position = new Vector3(0, 300, 0);
        curve.pointArray[1].handle1.position = new Vector3(300, 300, 0);
        // The handles moved after the first measurement, so lengths must be computed again or
        // positions would still follow the straight line.
        curve.CalculateSegments();
        Assert.InRange(curve.totalLength, 500f, 600f);
        Near(new Vector3(150, 225, 0), curve.GetBezierPosition(0.5f), 1f);
        var early = curve.GetBezierPosition(0.02f);
        // At the start the tangent is P1 − P0, straight up, so x grows more slowly than y; x may
        // be up to a quarter of y.
        Assert.True(early.y > 5 && Mathf.Abs(early.x) < early.y / 4, "leaves upward, got " + early);
    }

    [Fact]
    public void ParticlesRideTheCurveBackwardsAt150UnitsASecond()
    {
        var curve = Curve(new Vector3(0, 0, 0), new Vector3(300, 0, 0), new Vector3(300, 400, 0));
        var anim = curve.gameObject.AddComponent<ParticleAnimator>();
        anim.particles = new[] { new GameObject("a"), new GameObject("b"), new GameObject("c") };
        Harness.Frames(60);
        // 1 s at 150/s from the end: a is 150 back from (300,400); b and c a third of the loop (233.3) further each.
        Near(new Vector3(300, 250, 0), anim.particles[0].transform.position);
        Near(new Vector3(300, 16.67f, 0), anim.particles[1].transform.position);
        Near(new Vector3(83.33f, 0, 0), anim.particles[2].transform.position);
        Harness.Frames(60);
        // One more second takes particle a another 150 back: 400 along the 700 loop, which is 100
        // up the second leg.
        Near(new Vector3(300, 100, 0), anim.particles[0].transform.position);
    }
}

public class LinkItemTests
{
    static LinkItem Link()
    {
        Harness.Empty();
        new GameObject("MainCamera").AddComponent<Camera>();
        var go = new GameObject("PrivacyLink");
        go.AddComponent<BoxCollider2D>().size = new Vector2(400, 400);
        go.AddComponent<tk2dUIItem>();
        var link = go.AddComponent<LinkItem>();
        link.linkURL = "https://example.com/privacy";
        return link;
    }

    [Fact]
    public void AShortTapOpensThePage()
    {
        Link();
        Harness.Touch(new Vector2(1024, 768), true);
        // A 10-pixel move between press and release still counts as a tap; the opened page is seen
        // only as its address in the log.
        Harness.Touch(new Vector2(1034, 768), false);
        Assert.True(Harness.Logged("https://example.com/privacy"));
    }

    [Fact]
    public void ALongDragDoesNot()
    {
        Link();
        Harness.Touch(new Vector2(1024, 768), true);
        // A 100-pixel move while held turns the touch into a drag, so the release opens nothing.
        Harness.Touch(new Vector2(1024, 868), true);
        Harness.Touch(new Vector2(1024, 868), false);
        Assert.False(Harness.Logged("https://example.com/privacy"));
    }
}
