// Stand-in for Dreamteck Splines: keeps the spline points the game sets; a SplineFollower moves its transform to a fraction
// of its computer's path, measured by length along the points (straight pieces between them).
using UnityEngine;

namespace Dreamteck.Splines
{
    public struct SplinePoint
    {
        public Vector3 position;
        public Vector3 normal;
        public float size;
        public SplinePoint(Vector3 position) { this.position = position; normal = Vector3.up; size = 1f; }
        public void SetPosition(Vector3 position) { this.position = position; }
    }

    public class Spline
    {
        public enum Type { BSpline }
        public SplinePoint[] points = new SplinePoint[0];
        /// <summary>
        /// Type and precision are ignored and no curve is computed, unlike Dreamteck, whose
        /// B-spline bends through its points.
        /// </summary>
        public Spline(Type type, double precision) { }
    }

    public class SplineComputer : MonoBehaviour
    {
        public enum Space { World }
        SplinePoint[] points = new SplinePoint[0];

        public void SetPoints(SplinePoint[] points, Space space) { this.points = (SplinePoint[])points.Clone(); }
        public void SetPoint(int index, SplinePoint point, Space space) { points[index] = point; }

        public Vector3 EvaluatePosition(double percent)
        {
            float total = 0;
            for (int i = 1; i < points.Length; i++) total += Vector3.Distance(points[i - 1].position, points[i].position);
            float target = Mathf.Clamp01((float)percent) * total;
            for (int i = 1; i < points.Length; i++)
            {
                float d = Vector3.Distance(points[i - 1].position, points[i].position);
                if (target <= d && d > 0) return Vector3.Lerp(points[i - 1].position, points[i].position, target / d);
                target -= d;
            }
            return points[points.Length - 1].position;
        }
    }

    public class SplineFollower : MonoBehaviour
    {
        public SplineComputer computer;
        public void SetPercent(double percent) { transform.position = computer.EvaluatePosition(percent); }
    }
}
