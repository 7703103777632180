using UnityEngine;

/// <summary>
/// Describes a path through child BezierPoint objects, one cubic segment between each neighbouring
/// pair. Positions along it are expressed as a fraction of its total length. CalculateSegments
/// caches each segment's length and share of the total. GetSegment and GetSegmentPercent use those
/// caches to turn a path fraction into a segment and a local fraction for LTBezierPath. The editing
/// methods rebuild pointArray from the children.
/// </summary>
public class BezierCurve: MonoBehaviour {
    public BezierPoint[] pointArray;
    [HideInInspector]
    public bool justPosition = false;

    [Range(0.0f,1.0f)]
	public float pathPosition;

	public float[] segmentLength;

	private float[] segmentPercent;
	private float[] segmentPercentTotal;

    public float dotSize = 50f;
    /// <summary>
    /// Sum of all segment lengths, set by CalculateSegments.
    /// </summary>
    public float totalLength {
        get; private set;
    }
    private void Awake() {
        CalculateSegments();
    }

    public void Clear() {
        BuildArray();
        foreach (BezierPoint p in pointArray) {
            DestroyImmediate(p.gameObject);
        }
        pointArray = null;
    }

    public void ResetHandles() {
    }


    /// <summary>
    /// With fewer than two points, returns early and leaves the previous arrays in place; they are
    /// null if never built.
    /// </summary>
    public void CalculateSegments() {
        if (pointArray == null || pointArray.Length <= 1)
            return;

        segmentLength = new float[pointArray.Length-1];
        totalLength = 0;
        for (int i = 0; i < pointArray.Length-1; i++) {
            // The segment from point i to i+1 uses point i+1's first handle in the second slot and
            // point i's second handle in the third.
            LTBezierPath p = new LTBezierPath(new Vector3[] { pointArray[i].transform.position, pointArray[i+1].GetHandle(1), pointArray[i].GetHandle(2), pointArray[i+1].transform.position});
            segmentLength[i] = p.length;
            totalLength += segmentLength[i];
        }

        segmentPercent = new float[pointArray.Length-1];
        segmentPercentTotal = new float[pointArray.Length-1];
        // Each segment gets its share of the length and a running total. For lengths 2, 3 and 5
        // (total 10), the shares are 0.2, 0.3 and 0.5, and the totals are 0.2, 0.5 and 1.0.
        for (int i = 0; i < segmentPercent.Length; i++) {
            segmentPercent[i] = segmentLength[i] / totalLength;
            segmentPercentTotal[i] = segmentPercent[i];
            if (i > 0)
                segmentPercentTotal[i] += segmentPercentTotal[i-1];
        }
    }

    /// <summary>
    /// Finds the segment whose running-total range (previous total, own total] holds percent. With
    /// totals 0.2, 0.5 and 1.0, an input of 0.6 gives segment 2.
    /// </summary>
    public int GetSegment(float percent) {
        for (int i = 1; i < segmentPercentTotal.Length; i++) {
            if (percent > segmentPercentTotal[i-1] && percent <= segmentPercentTotal[i])
                return i;
        }

        // Anything not inside a later segment's range, including values up to the first total,
        // zero or below, and above 1, maps to segment 0.
        return 0; // Else
    }

    /// <summary>
    /// Rescales a path fraction to the segment's own 0–1 range: for segment 2 with totals 0.5 and
    /// share 0.5, an input of 0.6 gives (0.6 − 0.5) / 0.5 = 0.2.
    /// </summary>
    public float GetSegmentPercent(int segment, float totalPercent) {
        if (segment >= 1)
            totalPercent -= segmentPercentTotal[segment-1];

        return totalPercent / segmentPercent[segment];
    }

    /// <summary>
    /// Requires CalculateSegments to have run on at least two points, since it reads the cached
    /// arrays.
    /// </summary>
    public Vector3 GetBezierPosition(float percent) {
        int segment = GetSegment(percent);

        LTBezierPath p = new LTBezierPath(new Vector3[] { pointArray[segment].transform.position, pointArray[segment+1].GetHandle(1), pointArray[segment].GetHandle(2), pointArray[segment+1].transform.position});

        return p.point(GetSegmentPercent(segment, percent));
    }

	public void PlotTest(float percent) {
		var go = GameObject.Find("PlotTest");
		PlotObject(go, percent);

	}
	public void PlotObject(Transform trans, float percent, bool rotate = false) {
        if (!rotate) {
            trans.transform.position = (GetBezierPosition(percent));
        }
        else {
            int segment = GetSegment(percent);

            LTBezierPath p = new LTBezierPath(new Vector3[] { pointArray[segment].transform.position, pointArray[segment+1].GetHandle(1), pointArray[segment].GetHandle(2), pointArray[segment+1].transform.position});

            // LeanTween's place sets the position and also turns the transform toward a slightly
            // later point on the path.
            p.place (trans.transform, GetSegmentPercent(segment, percent));
        }
    }
    public void PlotObject(GameObject obj, float percent, bool rotate = false) {
        PlotObject(obj.transform, percent, rotate);
    }

    /// <summary>
    /// Always works on the segment from point 1 to point 2, so at least three points are needed.
    /// The fraction is the input's distance to point 1 over the sum of both distances: for
    /// distances 3 and 1 it is 0.75, which is stored in pathPosition.
    /// </summary>
    public Vector3 PlotPoint(Vector3 input) {
        int segment = 1;
        float len1 = Vector3.Distance(pointArray[segment].transform.position, input);
        float len2 = Vector3.Distance(pointArray[segment+1].transform.position, input);
        float total = len1 + len2;



        pathPosition = len1/total;



        LTBezierPath p = new LTBezierPath(new Vector3[] { pointArray[segment].transform.position, pointArray[segment+1].GetHandle(1), pointArray[segment].GetHandle(2), pointArray[segment+1].transform.position});


        return p.point(pathPosition);
    }

    /// <summary>
    /// The new point is named by the count it brings the curve to: with three points, it becomes
    /// "Point4".
    /// </summary>
    public void AddPoint() {
        int points = 1;
        if (pointArray != null)
            points = pointArray.Length + 1;
        GameObject go = new GameObject();
        BezierPoint bp = go.AddComponent<BezierPoint>();
        go.transform.SetParent(transform);
        go.transform.localPosition = Vector3.zero;
        go.name = "Point" + points;
        if(pointArray != null && pointArray.Length > 0) {
            GameObject lastPoint = pointArray[pointArray.Length-1].gameObject;
            // Placed 20 units right and up from the last point so it does not sit on top of it.
            go.transform.localPosition = lastPoint.transform.localPosition + new Vector3(20,20,0);
        }
        BuildArray();
    }

    public void DeletePoint() {
        if (pointArray != null && pointArray.Length > 0) {
            // DestroyImmediate is used so the point is already gone when BuildArray collects the
            // children.
            DestroyImmediate(pointArray[pointArray.Length - 1].gameObject);
        }
        BuildArray();
    }

	public void BuildArray() {
        // Collects active BezierPoint components below this object in hierarchy order, which sets
        // the segment order.
        pointArray = transform.GetComponentsInChildren<BezierPoint>();
	}
}
