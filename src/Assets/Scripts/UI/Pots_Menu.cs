/*
 * Slides its panel in to x = 0 and back to its starting x, and shows one picture at a time as a
 * sprite with a page number. Tapping the book stores that picture's name in SaveManager and loads
 * the Connect scene. The next time Awake runs, the book opens on the stored picture. Handlers are
 * hooked in OnEnable and unhooked in OnDisable, so a disabled menu ignores taps.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;

// Mrs Potts' book of connect-the-dots pictures: forward / back turn its pages,
// tapping the book opens that page's picture in the Connect scene.
public class Pots_Menu : MonoBehaviour {
	public delegate void DoneAnimating();

	/// <summary>
	/// Each name is a sprite in the book icon's collection and the saved drawing name; the order
	/// here is the page order.
	/// </summary>
	public static string[] pageNames = new string[] { "chip", "book", "cogsworth", "dress", "horse", "lumiere", "mirror", "rose", "snowflake", "babette" };

	private tk2dUIItem book;
	private tk2dSprite bookIcon;
	private Text pageNumber;
	private tk2dUIItem forward;
	private tk2dUIItem back;
	private float initPos;
	/// <summary>
	/// Index into pageNames; an unknown or unset saved drawing gives IndexOf -1, which Mathf.Max
	/// turns into page 0.
	/// </summary>
	private int page;

	void Awake () {
		// Taken before any move, so AnimateOut can slide the panel back to where the scene placed
		// it.
		initPos = transform.position.x;
		GameObject pottsBook = gameObject.FindInChildren("potts_book");
		book = pottsBook.GetComponent<tk2dUIItem>();
		bookIcon = pottsBook.transform.Find("book_icon").GetComponent<tk2dSprite>();
		pageNumber = pottsBook.transform.Find("page").GetComponent<Text>();
		forward = gameObject.FindInChildren("forward").GetComponent<tk2dUIItem>();
		back = gameObject.FindInChildren("back").GetComponent<tk2dUIItem>();

		// Open on the picture played last.
		page = Mathf.Max(0, Array.IndexOf(pageNames, SaveManager.LoadedConnectDrawing));
		ShowPage();
	}

	void OnEnable () {
		book.OnClick += OpenPage;
		forward.OnClick += NextPage;
		back.OnClick += PreviousPage;
	}

	void OnDisable () {
		book.OnClick -= OpenPage;
		forward.OnClick -= NextPage;
		back.OnClick -= PreviousPage;
	}

	/// <summary>
	/// The callback runs once the one-second move completes.
	/// </summary>
	public void AnimateIn (DoneAnimating doneAnimating = null) {
		transform.DOMove(new Vector3(0, transform.position.y, transform.position.z), 1.0f)
			.OnComplete(() => { if (doneAnimating != null) doneAnimating(); })
			.SetEase(Ease.OutExpo);
	}

	public void AnimateInInstant () {
		transform.position = new Vector3(0, transform.position.y, transform.position.z);
	}

	public void AnimateOut (DoneAnimating doneAnimating = null) {
		transform.DOMove(new Vector3(initPos, transform.position.y, transform.position.z), 1.0f)
			.OnComplete(() => { if (doneAnimating != null) doneAnimating(); })
			.SetEase(Ease.OutExpo);
	}

	void NextPage () {
		TurnTo(page + 1);
	}

	void PreviousPage () {
		TurnTo(page - 1);
	}

	// The book stops at its first and last pages.
	void TurnTo (int newPage) {
		// Forward on the last page (index 9) asks for 10 and changes nothing.
		if (newPage < 0 || newPage >= pageNames.Length) return;
		page = newPage;
		ShowPage();
	}

	void ShowPage () {
		bookIcon.SetSprite(pageNames[page]);
		// Pages are shown counting from 1: index 0 shows "1".
		pageNumber.text = (page + 1).ToString();
	}

	void OpenPage () {
		// Stored before the scene loads, so this page is the one Awake opens on next time.
		SaveManager.LoadedConnectDrawing = pageNames[page];
		CuriousSound.instance.PlaySound("BackButton");
		AnalyticsManager.TagEvent("Selection Menu - Connect the Dots Selected", new Dictionary<string, string> { { "Drawing", pageNames[page] } });
		LoaderManager.instance.LoadScene("Connect");
	}
}
