/*
 * Runs a song-picking overlay. Awake fills parallel song and title tables and selects entry 0.
 * Start records each button's resting position and parks the button 1400 units below it. The open
 * button slides the buttons back in and fades the backdrop. Tapping a song moves the pulsing glow
 * onto that button, sends the choice to playSequence, the title text and the page icon, and asks
 * BLEToyAPI to preview it. Confirming fades the music, saves and animates everything out. Index i
 * in songs, names and song_buttons refers to the same entry.
 */
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.UI;


public class SongSelectionMenu : MonoBehaviour
{
	public GameObject menuObject;
	public int selectedSongIndex;
	public tk2dUIItem openMenuButton;
	public tk2dUIItem[] song_buttons;
	/// <summary>
	/// Resting local positions recorded in Start; both the in and out tweens are aimed relative to
	/// these, so they must be read before the buttons are moved away.
	/// </summary>
	Vector3[] buttonPositions;
	public tk2dUIItem confirmSelectionButton;
	public tk2dSprite bg;
	public tk2dSprite glow;
	/// <summary>
	/// Kept so AnimateOut can kill the endless pulse; OpenMenu assigns a new one on every open.
	/// </summary>
	Tween glowAlphaTween;
	BLEToyAudioPhraseSong[] songs;
	public PlaySequence playSequence;
	public tk2dSprite pageIcon;
	public Text songNameText;
	string[] names;

	void Awake ()
	{
		// Sized from song_buttons but written at indices 0 to 9, so at least ten buttons must be
		// assigned in the inspector.
		songs = new BLEToyAudioPhraseSong[song_buttons.Length];
		songs [0] = BLEToyAudioPhraseSong.SomethingThereA;
		songs [1] = BLEToyAudioPhraseSong.BeOurGuestA;
		songs [2] = BLEToyAudioPhraseSong.SomethingThereB;
		songs [3] = BLEToyAudioPhraseSong.OriginalSong1;
		songs [4] = BLEToyAudioPhraseSong.TaleAsOldAsTimeA;
		songs [5] = BLEToyAudioPhraseSong.OriginalSong7;
		songs [6] = BLEToyAudioPhraseSong.BeOurGuestB;
		songs [7] = BLEToyAudioPhraseSong.OriginalSong6;
		songs [8] = BLEToyAudioPhraseSong.OriginalSong2;
		songs [9] = BLEToyAudioPhraseSong.TaleAsOldAsTimeB;
		
		names = new string[10];
		names [0] = "Something There A";
		names [1] = "Be Our Guest A";
		names [2] = "Something There B";
		names [3] = "The Rose Waltz";
		names [4] = "Tale As Old As Time A";
		names [5] = "The Fleur-de-lis";
		names [6] = "Be Our Guest B";
		names [7] = "The Beastly Bourrée";
		names [8] = "Fairytale Allegro";
		names [9] = "Tale As Old As Time B";
		
		// Must follow the table setup, since changeSelectionTo reads songs[i] and names[i].
		changeSelectionTo (0);
	}

	void OnEnable ()
	{
		openMenuButton.OnClick += OpenMenu;
		openMenuButton.OnDown += menuButtonOnDown;
		openMenuButton.OnUp += menuButtonOnUp;
		confirmSelectionButton.OnClick += ConfirmSelection;
	}

	void OnDisable ()
	{
		openMenuButton.OnClick -= OpenMenu;
		openMenuButton.OnDown -= menuButtonOnDown;
		openMenuButton.OnUp -= menuButtonOnUp;
		confirmSelectionButton.OnClick -= ConfirmSelection;
	}

	void Start ()
	{
		buttonPositions = new Vector3[song_buttons.Length];
		for (int i = 0; i < song_buttons.Length; i++) {
			// OnClickUIItem passes the clicked item, so this one handler serves every button and
			// SelectSong tells them apart by GameObject name.
			song_buttons [i].OnClickUIItem += SelectSong;
			
			Transform trans = song_buttons [i].transform;
			buttonPositions [i] = trans.localPosition;
			// Parks the button 1400 units below its resting spot; OpenMenu's tween returns it to
			// buttonPositions[i].
			trans.localPosition = buttonPositions [i] + new Vector3 (0f, -1400f, 0f);
		}
		// Backdrop starts transparent so OpenMenu's fade runs from 0 to 1.
		bg.SetAlpha (0f);
	}

	void menuButtonOnDown ()
	{
		// Enlarges the button on press for feedback; menuButtonOnUp tweens it back to normal size.
		openMenuButton.transform.localScale = Vector3.one * 1.1f;

	}

	void menuButtonOnUp ()
	{
		openMenuButton.transform.DOScale (Vector3.one, 0.25f);
	}

	void OpenMenu ()
	{
		CuriousSound.instance.PlaySound ("block-code-music-up", CuriousSoundSFX.Coding, 1f, 1f);
		menuObject.SetActive (true);
		// Fade length tracks the stagger. With 10 buttons it is 10 × 0.05 + 0.75 = 1.25 s, just
		// past the last button's 0.45 s delay plus 0.75 s slide.
		float fadeBgTime = song_buttons.Length * 0.05f + 0.75f;
		DOTween.To (() => {return bg.color.a; }, x => {bg.color = new Color(bg.color.r, bg.color.g, bg.color.b, x); }, 1f, fadeBgTime);
		for (int i = 0; i < song_buttons.Length; i++) {
			song_buttons [i].transform.DOLocalMove (buttonPositions [i], 0.75f).SetDelay (i * 0.05f).SetEase (Ease.OutBack);
		}
		confirmSelectionButton.transform.DOLocalMove (new Vector3 (0f, 0f, confirmSelectionButton.transform.localPosition.z), 0.5f);
		glow.gameObject.SetActive (true);
		glow.color = new Color (glow.color.r, glow.color.g, glow.color.b, 1f);
		// Glow is reset to full alpha first, then yo-yos between 1 and 0.25 each second with no
		// end until AnimateOut kills it.
		glowAlphaTween = DOTween.To (() => {return glow.color.a; }, x => {glow.color = new Color(glow.color.r, glow.color.g, glow.color.b,x); }, 0.25f, 1)
			.SetLoops (-1, LoopType.Yoyo);
	}

	void AnimateOut ()
	{
		CuriousSound.instance.PlaySound ("block-code-music-down", CuriousSoundSFX.Coding, 1f, 1f);
		// With 10 buttons this is 10 × 0.03 + 0.35 = 0.65 s. menuObject is deactivated only when
		// the fade completes, so the buttons stay visible while dropping.
		float fadeBgAlphaTime = song_buttons.Length * 0.03f + 0.35f;
		DOTween.To (() => {return bg.color.a; }, x => {bg.color = new Color(bg.color.r, bg.color.g, bg.color.b, x); }, 0f, fadeBgAlphaTime).SetEase (Ease.InCubic).OnComplete (() => {
			menuObject.SetActive (false);
		});
		for (int i = 0; i < song_buttons.Length; i++) {
			// Captured per iteration so each rotation callback resets its own button.
			Transform button = song_buttons [i].transform;
			
			// Reverse stagger: the last button leaves first with delay 0, and button 0 leaves last
			// with delay (n − 1) × 0.03.
			song_buttons [i].transform.DOLocalMove (buttonPositions [i] + new Vector3 (0f, -1400f, 0f), 0.35f).SetDelay ((song_buttons.Length - i - 1) * 0.03f).SetEase (Ease.InCubic);
			// Integer Random.Range excludes the max, so the tilt is −25 to 24 degrees. OnComplete
			// zeroes it so the next open slides the buttons in upright.
			song_buttons [i].transform.DOLocalRotate (new Vector3 (0f, 0f, UnityEngine.Random.Range (-25, 25)), 0.25f).SetDelay ((song_buttons.Length - i - 1) * 0.02f).SetEase (Ease.InCubic).OnComplete (() => {
				button.localEulerAngles = Vector3.zero;
			});
		}
		confirmSelectionButton.transform.DOLocalMove (new Vector3 (450f, 0f, confirmSelectionButton.transform.localPosition.z), 0.5f);
		glowAlphaTween.Kill ();
		glow.gameObject.SetActive (false);

	}

	void SelectSong (tk2dUIItem item)
	{
		CuriousSound.instance.PlaySound ("block-code-music-select", CuriousSoundSFX.Coding, 1f, 1f);
		// Names Song1 to Song10 map to indices 0 to 9. Any other name leaves the selection
		// unchanged, but the preview below still plays the current selectedSongIndex.
		switch (item.name) {
		case "Song1":
			changeSelectionTo (0);
			break;
		case "Song2":
			changeSelectionTo (1);
			break;
		case "Song3":
			changeSelectionTo (2);
			break;
		case "Song4":
			changeSelectionTo (3);
			break;
		case "Song5":
			changeSelectionTo (4);
			break;
		case "Song6":
			changeSelectionTo (5);
			break;
		case "Song7":
			changeSelectionTo (6);
			break;
		case "Song8":
			changeSelectionTo (7);
			break;
		case "Song9":
			changeSelectionTo (8);
			break;
		case "Song10":
			changeSelectionTo (9);
			break;

		}

		BLEToyAPI.instance.PlayAudioSequence ((BLEToyAudioPhrase)songs [selectedSongIndex]);
	}

	void ConfirmSelection ()
	{
		BLEToyAPI.instance.FadeOutMusic (2f);
		// The music fade and the save both start before the out animation.
		BlockCodingSequenceLoader.instance.Save (null);
		AnimateOut ();
	}

	public void changeSelectionTo (int i)
	{
		selectedSongIndex = i;

		// Reparenting makes the glow ride along with the chosen button's tweens; the local
		// position centres it on the button with only a z offset.
		glow.transform.parent = song_buttons [selectedSongIndex].transform;
		glow.transform.localPosition = new Vector3 (0f, 0f, 5f);
		glow.transform.localScale = Vector3.one;
		playSequence.selectedSong = songs [i];
		songNameText.text = names [i];
		// Sprites are shared in pairs: 0 and 2, 1 and 6, 3 and 8, 4 and 9, 5 and 7.
		switch (i) {
		case 0:
			pageIcon.SetSprite ("icon-couple");
			break;
		case 1:
			pageIcon.SetSprite ("icon-pots");
			break;
		case 2:
			pageIcon.SetSprite ("icon-couple");
			break;
		case 3:
			pageIcon.SetSprite ("icon-fluerdelis");
			break;
		case 4:
			pageIcon.SetSprite ("icon-rose");
			break;
		case 5:
			pageIcon.SetSprite ("icon-note");
			break;
		case 6:
			pageIcon.SetSprite ("icon-pots");
			break;
		case 7:
			pageIcon.SetSprite ("icon-note");
			break;
		case 8:
			pageIcon.SetSprite ("icon-fluerdelis");
			break;
		case 9:
			pageIcon.SetSprite ("icon-rose");
			break;
		}
	}
}
