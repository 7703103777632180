using UnityEngine;

// The back button of Draw, Connect and Coding: returns to level select, which opens the menu the scene came from.
public class LevelSelectBackButton : MonoBehaviour {
	tk2dUIItem item;

	void Awake () {
		item = GetComponent<tk2dUIItem>();
	}

	void OnEnable () {
		item.OnClick += GoBack;
	}

	void OnDisable () {
		item.OnClick -= GoBack;
	}

	void GoBack () {
		CuriousSound.instance.PlaySound("BackButton");
		LoaderManager.instance.LoadScene("LevelSelect");
	}
}
