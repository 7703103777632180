/*
 * Stretches the tk2dSprite on this GameObject to a target width and height, on Start when enabled,
 * and can restore unit scale.
 */
using UnityEngine;
using System;

public class AutoScaleTexture : MonoBehaviour {

  public float originalWidth;
  public float originalHeight;
  public Boolean ScaleOnStart = true;

    // Use this for initialization
  void Start () {
    if(ScaleOnStart){
      ScaleTexture(originalWidth, originalHeight);
    }
  }
  
  public void ScaleTexture(float width, float height) {
    tk2dSprite sprite = gameObject.GetComponent<tk2dSprite>();
    // Resetting to 1 first makes GetBounds give the native size; bounds 50 wide with a target
    // width of 100 yields scale 2.
    sprite.scale = new Vector3(1,1,1);   
    float scaleWidth = width / sprite.GetBounds().size.x;
      float scaleHeight = height / sprite.GetBounds().size.y;
      sprite.scale = new Vector3(scaleWidth, scaleHeight, 1);
  }

  public void RevertTexture() {
    tk2dSprite sprite = gameObject.GetComponent<tk2dSprite>();
    sprite.scale = new Vector3(1,1,1);
  }
}
