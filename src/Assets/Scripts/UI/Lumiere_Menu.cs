/*
 * Shows a scrollable library of coding books on shelves and opens one in the Coding scene. On
 * Start the loader's books become prefab instances, favorites first, laid out across shelf
 * containers; unused shelves are hidden and the scroll length shrinks to match. Update slides the
 * side panel in or out depending on scroll depth. AnimateIn and AnimateOut zoom the content
 * between its starting scale and position and full size, and a click, or the create button after a
 * new book is saved, runs the book's open animation before the scene change.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class Lumiere_Menu : MonoBehaviour {
	public delegate void DoneAnimating();

	struct LibraryBook{
		public BookData data;
		public Transform transform;
		public tk2dUIItem uiItem;
	};

	private bool lumiereVisible;
	public Transform lumiereSide;
	public tk2dSlicedSprite lumiereFade;
	private Tween fadeTween;

	private Vector3 startPosition;
	private float startScale;

	public Transform scrollableContent;
	private tk2dUIScrollableArea scrollArea;


	public Transform[] bookContainers;
	public tk2dUIItem createNewBook;

	List<LibraryBook> books;
	public GameObject bookPrefab;

	/// <summary>
	/// Indexed by BookData.song; AddBook picks songs from 0 to 9, matching the ten entries.
	/// </summary>
	private string[] iconNames = 
		new string[]{"icon_dancing", "icon_teapot", "icon_dancing", "icon_spear", "icon_rose" , "icon_music" , "icon_teapot", "icon_music", "icon_spear", "icon_rose"};

    private BlockCodingSequenceLoader loader;

    public Transform[] shelves;
    public Transform bottomShelf;

	void OnEnable () {
		createNewBook.OnClick += AddBook;
	}

	void OnDisable(){
		createNewBook.OnClick -= AddBook;
	}
    private Vector3 initMousePos;
    private Camera mainCam;
	void Start () {
        mainCam = GameObject.Find("MainCamera").GetComponent<Camera>();
        startPosition = scrollableContent.localPosition;
		startScale = scrollableContent.localScale.x;
		scrollArea = GetComponent<tk2dUIScrollableArea>();
        loader = GetComponent<BlockCodingSequenceLoader>();
        books = new List<LibraryBook>();
        loadAndParse();
    }

	void Update () {
        if (Input.GetMouseButtonDown(0))
        {
            // Records where a press starts so selectAndOpenBook can tell a tap from a scroll drag.
            initMousePos =  mainCam.ScreenToWorldPoint(Input.mousePosition);
        }
		// The threshold scales with content scale: at scale 1 the panel hides once content y
		// exceeds ContentLength - 1000. At exactly the threshold neither branch runs, so the panel
		// stays as it was.
		float bottom = 1000.0f * scrollableContent.localScale.y;

        if(scrollableContent.localPosition.y > scrollArea.ContentLength - bottom && lumiereVisible){
			lumiereVisible = false;
			lumiereSide.DOLocalMove(new Vector3(-1200, 0, lumiereSide.position.z), 0.5f);

		}
		else if(scrollableContent.localPosition.y < scrollArea.ContentLength - bottom && !lumiereVisible){
			lumiereVisible = true;
			lumiereSide.DOLocalMove(new Vector3(-169, 0, lumiereSide.position.z), 0.5f);
		}
	}

	/// <summary>
	/// Scrolling stays disabled until the move finishes, so input cannot fight the tween.
	/// </summary>
	public void AnimateIn(DoneAnimating doneAnimating = null){
		scrollableContent.DOScale(Vector3.one, 1.0f).SetEase(Ease.OutExpo);
		scrollableContent.DOLocalMove(new Vector3(0, 0, -1) , 1.0f)
			.OnComplete(()=> {
				             scrollArea.enabled = true;
				             if(doneAnimating != null) doneAnimating();
				             })
				.SetEase(Ease.OutExpo);

		fadeTween.Kill();
		fadeTween = DOTween.ToAlpha(() => {return lumiereFade.color;}, (x)=>{lumiereFade.color = x;}, 0.0f, 1.0f).SetEase(Ease.InOutQuad);
	}

	public void AnimateInInstant(){
		scrollableContent.localScale = Vector3.one;
		scrollableContent.localPosition = new Vector3(0, 0, -1);
		scrollArea.enabled = true;
		lumiereFade.SetAlpha(0.0f);
	}

    public void AnimateOut(DoneAnimating doneAnimating = null){
        // Scrolling is disabled before the tweens so the area does not reposition content while it
        // returns to its starting state.
        scrollArea.enabled = false;
		scrollableContent.DOScale(new Vector3(startScale, startScale, 1.0f), 1.0f).SetEase(Ease.OutExpo);
		scrollableContent.DOLocalMove(startPosition, 1.0f)
			.OnComplete(()=> {
				if(doneAnimating != null) doneAnimating();})
				.SetEase(Ease.OutExpo);

		fadeTween.Kill();
		fadeTween = DOTween.ToAlpha(() => {return lumiereFade.color;}, (x)=>{lumiereFade.color = x;}, 0.4f, 1.0f).SetEase(Ease.InOutQuad);
    }

    /// <summary>
    /// Favorites are inserted at a growing index j, so they come first in load order and every
    /// other book follows in its own load order.
    /// </summary>
    void loadAndParse()
    {
        var favorites = loader.GetFavorites();
        var loadedBooks = loader.LoadBooks(true);
        int j = 0;
        for (int i = 0; i < loadedBooks.Count; i++)
        {
            var lb = makeBook(loadedBooks[i]);
            if (favorites.Contains(lb.data.name))
            {
                books.Insert(j, lb);
                j++;
            } else
            {
                books.Add(lb);
            }
        }
        arrangeBooksOnShelves();
    }

    LibraryBook makeBook(BookData bd)
    {
        var lib = new LibraryBook();
        lib.transform = Instantiate(bookPrefab).transform;
        lib.transform.name = bd.name;
        lib.uiItem = lib.transform.GetComponent<tk2dUIItem>();
        lib.uiItem.OnClickUIItem += selectAndOpenBook;
        tk2dSprite bookImage = lib.transform.GetComponent<tk2dSprite>();
        tk2dSprite iconImage = lib.transform.Find("icon").GetComponent<tk2dSprite>();
        iconImage.SetSprite(iconNames[bd.song]);
        // Colour 0 is treated as 1, so the sprite name always ends in a number from 1 upward.
        if(bd.color == 0)
        {
            bd.color = 1;
        }
        bookImage.SetSprite("book_"+bd.color);
        if (loader.CheckFavorite(bd.name))
        {
            lib.transform.Find("heart").gameObject.SetActive(true);
        }
        lib.data = bd;
        var text = lib.transform.Find("text").GetComponent<UnityEngine.UI.Text>();
        // The label number is the suffix after the first underscore plus one, so "book_3" shows
        // "#4"; a name without a numeric part there makes int.Parse throw.
        text.text = "Dance\n<size=80>#" + (int.Parse(bd.name.Split('_')[1])+1) + "</size>";
        return lib;
    }
    void arrangeBooksOnShelves()
    {
        // Counting from 1 leaves slot 0 of container 0 empty: book 0 goes to container 0 slot 1,
        // book 4 to slot 5, and book 5 to container 1 slot 0. Each slot is 265 units apart, with a
        // small z step so later slots draw in front (slot 2 gives x 530, z -0.5625).
        for (int i = 1; i < books.Count + 1; i++)
        {
            books[i-1].transform.parent = bookContainers[i / 6];
            books[i - 1].transform.localScale = Vector3.one;
            int number = i - (i / 6)*6;
            books[i - 1].transform.localPosition = new Vector3(number * 265, 0, (number + 0.25f) * -0.25f);
        }
        bool enableBottom = false;
        for (int i = 0; i < shelves.Length; i++)
        {
            // Shelves 0 and 1 are always shown. With 4 shelves and 7 books, 7 / 6 = 1, so shelf 2
            // is the first hidden one: the bottom shelf moves to y -1820, ContentLength drops by
            // 1820, and the start position shifts down by 1820 times startScale.
            if (i == 0 || i == 1|| i <= books.Count / 6)
            {
                shelves[i].gameObject.SetActive(true);
            } else
            {
                if (!enableBottom)
                {
                    enableBottom = true;
                    bottomShelf.localPosition = new Vector3(bottomShelf.localPosition.x, -910 * i, bottomShelf.localPosition.z);
                    scrollArea.ContentLength += (shelves.Length - i) * -910;
                    startPosition += new Vector3(0, (shelves.Length - i) * -910 * startScale, 0);
                    scrollableContent.transform.localPosition = startPosition;
                }
                shelves[i].gameObject.SetActive(false);
            }
        }
    }
    public void AddBook()
    {
        // The oldest book is deleted before the free-name search, so the list read next already
        // excludes it.
        loader.DeleteOldestBook();
        BookData bd = new BookData();
        int number;
        List<string> books = loader.GetBooks();
        // Finds the lowest n such that "book_n" is not in use; with book_0 and book_2 it stops at
        // 1, and if every number below the count is taken it uses the count.
        for ( number = 0; number < books.Count; number++)
        {
            bool taken = false;
            for (int j = 0; j < books.Count; j++)
            {
                if(books[j] == "book_" + number)
                {
                    taken = true;
                }
            }
            if (!taken) {
                break;
            }
        }
        bd.name = "book_" + number;
        bd.time = CuriousUtilities.ToUnixTimestamp();
        bd.song = Random.Range(0, 10);
        bd.color= Random.Range(1, 6);
        var mostRecent = loader.GetMostRecentBook();
        var oldColor = loader.getBookColor(mostRecent);
        // Random.Range(1, 6) yields 1 to 5; a repeat of the most recent colour moves one step on,
        // wrapping 5 back to 1.
        if(oldColor == bd.color)
        {
            bd.color++;
            if(bd.color > 5)
            {
                bd.color = 1;
            }
        }
        loader.SaveNewBook(bd);
        openBook(createNewBook.transform, bd.name, true);
    }
    public void selectAndOpenBook(tk2dUIItem item)
    {
        var mousePos = mainCam.ScreenToWorldPoint(Input.mousePosition);
        // Presses that moved more than 10 world units since the button went down count as
        // scrolling and open nothing.
        if(Vector3.Distance(initMousePos, mousePos) > 10)
        {
            return;
        }
        for (int i = 0; i < books.Count; i++)
        {
            if(books[i].uiItem == item)
            {
                openBook(books[i].transform, books[i].data.name, false);
            }
        }
    }
    public void openBook(Transform book, string name, bool newBook)
    {
        SaveManager.LoadedCodingBook = name;
        CuriousSound.instance.PlaySound("BackButton");

		string eventName = "Selection Menu - Dance Coding Selected";
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add ("New Book", newBook.ToString ());
		AnalyticsManager.TagEvent (eventName, dictionary);

        // Input stays off until openBookComplete, so no second book or button can be triggered
        // during the half-second animation.
        tk2dUIManager.Instance.InputEnabled = false;
        Vector3 moveDir = Quaternion.Euler(0, 0, -40) * Vector2.down;
        moveDir.Normalize();
        book.DOLocalMove(moveDir * 100,0.5f).SetEase(Ease.InQuad).SetRelative(true).OnComplete(openBookComplete);
        // This reduces to checking the book's world y: above 400 or below -100 scrolls. The target
        // y of content y minus book y plus 200 brings the book to y 200, capped at ContentLength +
        // 150.
        if (scrollableContent.position.y > scrollableContent.position.y - book.position.y + 400 || scrollableContent.position.y < scrollableContent.position.y - book.position.y - 100)
        {
            scrollableContent.DOMove(new Vector3(scrollableContent.position.x, Mathf.Min(scrollableContent.position.y - book.position.y + 200,scrollArea.ContentLength+150), scrollableContent.position.z), 0.5f).SetEase(Ease.InOutQuad);
        }
    }

    void openBookComplete()
    {
        tk2dUIManager.Instance.InputEnabled = true;
        TutorialManager.instance.HideTutorial();
        LoaderManager.instance.LoadScene("Coding");
    }
}
