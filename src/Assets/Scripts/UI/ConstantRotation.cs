/*
 * Spins the object about its local Z axis at speed degrees per second, reversed when inverse is
 * set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConstantRotation : MonoBehaviour
{
    public bool inverse;
    public float speed = 50.0f;

	// Update is called once per frame
	void Update ()
    {
        if (inverse)
            transform.Rotate(0, 0, -speed * Time.deltaTime);
        else
		    transform.Rotate(0,0, speed * Time.deltaTime);
	}
}
