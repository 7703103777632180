/*
 * Checks that a cloudBehaviour keeps its z and moves its local x and y only within swayScale
 * either side of where it started, and that it moves at all.
 */
using UnityEngine;
using Xunit;

public class DecorationTests
{
    [Fact]
    public void CloudSwaysAroundItsStartWithinItsScale()
    {
        Harness.Empty();
        var cloud = new GameObject("cloud").AddComponent<cloudBehaviour>();
        cloud.transform.localPosition = new Vector3(100, 50, 3);
        cloud.swayScale = new Vector2(20, 10);
        Harness.Frames(1);
        var seen = cloud.transform.localPosition;
        for (int i = 0; i < 120; i++)
        {
            Engine.Step();
            var p = cloud.transform.localPosition;
            // With a start of (100, 50) and swayScale (20, 10), the allowed band is 80 to 120 on x
            // and 40 to 60 on y, on every one of the 120 steps.
            Assert.InRange(p.x, 80f, 120f);
            Assert.InRange(p.y, 40f, 60f);
            Assert.Equal(3f, p.z);
        }
        Assert.NotEqual(seen, cloud.transform.localPosition);
    }
}
