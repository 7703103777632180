/*
 * Cycles a sprite through five floor pattern names, wrapping the index so scrolling past either
 * end continues from the other.
 */
using UnityEngine;

public class FloorDesign : MonoBehaviour {
	tk2dSprite sprite;

	int currentSpriteIndex = 0;

	string[] spriteNames;

	void Awake(){
		sprite = GetComponent<tk2dSprite> ();

		spriteNames = new string[5];
		spriteNames [0] = "floor-castle";
		spriteNames [1] = "floor-crown";
		spriteNames [2] = "floor-heart";
		spriteNames [3] = "floor-rose";
		spriteNames [4] = "floor-shoe";
	}

	void Start () {
	
	}
	
	void Update () {
	
	}

	void ScrollLeft(){
		Scroll (-1);
	}

	void ScrollRight(){
		Scroll (1);
	}

	/// <summary>
	/// The wrap loops keep the index in 0..4 for any step size, e.g. index 0 scrolled by -1 becomes
	/// 4.
	/// </summary>
	void Scroll(int direction){
		currentSpriteIndex += direction;

		while (currentSpriteIndex >= spriteNames.Length) {
			currentSpriteIndex -= spriteNames.Length;
		}

		while (currentSpriteIndex < 0) {
			currentSpriteIndex += spriteNames.Length;
		}

		sprite.SetSprite (spriteNames [currentSpriteIndex]);
	}
}
