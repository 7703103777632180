/*
 * Moves every object in particles along this object's BezierCurve, evenly spaced and looping.
 * speed is seconds per full loop; the sentinel -1 makes it the curve length divided by 150.
 */
using UnityEngine;

public class ParticleAnimator : MonoBehaviour {

	public GameObject[] particles;

	BezierCurve curve;
	float percent;
	public float speed = -1;

	void Start()
	{
		curve = GetComponent<BezierCurve>();

		if( speed == -1 )
			speed = curve.totalLength/150;
	}

	// Update is called once per frame
	void Update () 
	{
		percent += (Time.deltaTime/speed);
		
		if(percent < 0.0f)
			percent = 1.0f;
		
		if(percent >= 1.0f)
			percent = 0.0f;

		// With 4 objects the offsets are 0, 0.25, 0.5 and 0.75, each wrapped into [0,1). Plotting
		// at 1 - p makes them travel from the curve's end toward its start.
		float div = 1.0f/particles.Length;
		float amount = 0.0f;
		foreach(GameObject go in particles)
		{
			float p = percent + amount;
			while(p < 0.0f) p+=1.0f;
			while(p >= 1.0f) p-=1.0f;

			curve.PlotObject(go, 1.0f - p, false);

			amount+=div;
		}
	}
}
