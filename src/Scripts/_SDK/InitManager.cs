/*
 * Hides the toy display, plays a full-screen splash movie, then loads the Title scene.
 */
using UnityEngine;
using LunchBox;

public class InitManager : MonoBehaviour {

	private void Start () {
        ToyManager.instance.HideDisplay();
        Handheld.PlayFullScreenMovie("Videos/RalreliaSplash.mp4", Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
        LoaderManager.instance.LoadSceneInstant("Title");
	}
}
