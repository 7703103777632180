/*
 * Plots CalibrateDoll's measured wheel speeds as two rows of marker objects, one marker per power
 * step. Start creates the markers, and Update moves them each frame.
 */
using LunchBox;
using UnityEngine;

public class CalibrationVisualizer : MonoBehaviour {
    //using CalibrateDoll to get values.
    public CalibrateDoll dollCal;
    public GameObject leftPointPrefab;
    public GameObject rightPointPrefab;
    private Transform[] leftPoints;
    private Transform[] rightPoints;

    public float scale = 1;

    void Start () {
        // Sized from the arrays that CalibrateDoll allocates in Awake, which runs before this
        // Start when both are in the loaded scene.
        leftPoints = new Transform[dollCal.leftWheelSpeed.Length];
        rightPoints = new Transform[dollCal.rightWheelSpeed.Length];
        for(int i = 0; i < dollCal.rightWheelSpeed.Length; i++) {
            leftPoints[i] = Instantiate(leftPointPrefab, transform.position, leftPointPrefab.transform.rotation, transform).transform;
            rightPoints[i] = Instantiate(rightPointPrefab, transform.position, rightPointPrefab.transform.rotation, transform).transform;
        }
	}
	
	void Update () {
        if (dollCal == null || leftPoints == null) return;
                
        // The loop is bounded by both speed arrays, because CalibrateDoll.OnClick can replace them
        // with shorter ones after the markers exist.
        for(int i = 0; i < leftPoints.Length && i < dollCal.leftWheelSpeed.Length && i < dollCal.rightWheelSpeed.Length; i++) {
            // x is the step index and y is half the speed, both scaled by scale × 0.05. For
            // example, step 3 at 48.68 with scale 1 sits at (0.15, about 1.22).
            leftPoints[i].position = transform.position + new Vector3(i, dollCal.leftWheelSpeed[i] * 0.5f, 0) * scale * 0.05f;
            rightPoints[i].position = transform.position + new Vector3(i, dollCal.rightWheelSpeed[i] * 0.5f, 0) * scale * 0.05f;
        }
	}
}
