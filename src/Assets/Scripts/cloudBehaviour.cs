/*
 * Makes an object drift around its starting local position with Perlin noise. A random
 * per-instance seed keeps objects out of step, swayScale sets the largest offset on each axis, and
 * noiseScale sets how quickly it changes.
 */
using UnityEngine;

public class cloudBehaviour : MonoBehaviour {

    float randomSeed;
    Vector3 startPos;

    public Vector2 swayScale = new Vector2(1, 1);
    public Vector2 noiseScale = new Vector2(1, 1);

    void Start() {
        startPos = transform.localPosition;
        randomSeed = UnityEngine.Random.Range(0f, 500f);
    }
    
    void Update() {
        transform.localPosition = new Vector3(
            startPos.x + ((Mathf.PerlinNoise((Time.time + randomSeed) * noiseScale.x, randomSeed)*2)-1) * swayScale.x,
            startPos.y + ((Mathf.PerlinNoise(randomSeed + randomSeed, Time.time * noiseScale.y)*2)-1) * swayScale.y,
            startPos.z
        );
    }
}
