/*
 * Runs a single persistent manager that connects the app to a Bluetooth toy and shows the
 * connection on screen. The instance is created lazily and kept across scene loads. After the
 * first scene loads, Setup builds the toy camera, a status badge and a fade overlay. BLEToyAPI
 * events and the timers in Update move the status between Disconnected, AttemptingConnection and
 * Connected. Discovery leads to ConnectToToy, and pairing shows a necklace prompt. Connecting or
 * disconnecting updates save data, the badge and the connection popup. Toys are only discovered
 * and paired while AddCallbacks has subscribed those two events.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


/// <summary>
/// Lives on the "Toy Manager" object that the instance getter creates, so every caller shares one
/// set of fields and timers.
/// </summary>
public class ToyManager : MonoBehaviour
{

	//MARK: STATUS
	public enum ConnectionStatus
	{
	    Disconnected,
	    AttemptingConnection,
	    Connected
	}
	/// <summary>
	/// Update reads this every frame to choose the badge sprite and which timer branch runs.
	/// </summary>
	public ConnectionStatus status;

	//MARK: LOADING
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	static void Load()
	{
		// This runs once, after the first scene has loaded. In the scenes named below it returns
		// before touching instance, so this method neither creates the manager nor calls Setup.
		if (SceneManager.GetActiveScene().name == string.Empty)
		{
			return;
		}
		if (SceneManager.GetActiveScene().name == "Test")
		{
			return;
		}
		if (SceneManager.GetActiveScene().name == "MovementTests")
		{
			return;
		}
		if (SceneManager.GetActiveScene().name == "BLEToyAPI")
		{
			return;
		}
		instance.Setup();
	}

	public void Setup()
	{
		print("Toy Manager Setup!");

		//load all sfx and vo
		CuriousSound.instance.LoadSFXSet(CuriousSoundSFX.All);
		CuriousSound.instance.LoadVOSet(CuriousSoundVO.All);

		// Both prefabs must be loaded before ShowConnectionPopup, ShowConnectionOnly or
		// OnToyPairing instantiates them.
		ConnectionPopupPrefab = Resources.Load<GameObject>("Prefabs/ConnectionPopupPrefab");
		necklaceTutorial = Resources.Load<GameObject>("Prefabs/PushNecklaceTutorial");

		//setup toy camera
		GameObject cam = Instantiate(Resources.Load<GameObject>("Prefabs/ToyCamera"));
		// ShowConnectionPopup and ShowConnectionOnly find the popup parent by the path
		// "ToyCamera/Anchor (MiddleCenter)", so this name must not change.
		cam.name = "ToyCamera";
		cam.transform.SetParent(this.transform);
		cam.transform.localPosition = Vector3.zero;

		//get fade object
		fade = cam.transform.Find("Anchor (MiddleCenter)/Fade").GetComponent<tk2dSlicedSprite>();
		//fade shows up usually for toys list screen
		//set fade to completely offscreen
		fade.color = CuriousUtilities.SetAlpha(fade.color, 0);
		//turn off fade obj
		fade.gameObject.SetActive(false);

		//find connection display
		connectionStatusDisplay = cam.transform.Find("Anchor (UpperRight)/ConnectionStatus");

		//setup the references and button
		connectionStatusSprite = connectionStatusDisplay.Find("status").GetComponent<tk2dSprite>();
		connectionStatusText = connectionStatusDisplay.Find("text").GetComponent<Text>();
		connectionIconSprite = connectionStatusDisplay.Find("icon").GetComponent<tk2dSprite>();
		tk2dUIItem connectionStatusUIItem = connectionStatusDisplay.GetComponent<tk2dUIItem>();
		// Tapping the badge goes to HandleConnectionDown, which may open the connection popup.
		connectionStatusUIItem.OnDownUIItem += HandleConnectionDown;

		//set the display to be offscreen
		CuriousUtilities.SetLocalPosX(connectionStatusDisplay, connectionClosedPosX, false);
		//hide the display completely
		SetConnectionSprite(false);
		// An empty text makes ShowConnectionStatus use zero padding, so the badge stays at its
		// closed X.
		SetConnectionText(string.Empty);

		//are we ready to connect to toys???
		if (BLEToyAPI.instance.bluetoothIsReady)
		{
			// If Bluetooth became ready before Setup ran, the OnBluetoothReady event has already
			// passed, so the handler is called here directly.
			OnBluetoothReady();
		}
	}

	//MARK: SETUP
	public static ToyManager instance
	{
		get
		{
			// The first access builds the object, puts it on the "Toy" layer and keeps it across
			// scene loads; later accesses return the same component.
			if (_instance == null)
			{
				GameObject persistentBLEContainer = new GameObject ("Toy Manager");
				persistentBLEContainer.layer = LayerMask.NameToLayer("Toy");
				DontDestroyOnLoad(persistentBLEContainer);
				// AddComponent on an active object runs OnEnable at once, so the BLEToyAPI
				// subscriptions exist before Setup runs.
				_instance = persistentBLEContainer.AddComponent<ToyManager>();
			}
			return _instance;
		}
	}
	static ToyManager _instance = null;

	/// <summary>
	/// These are balanced by the removals in OnDisable, so disabling and re-enabling the component
	/// never leaves a handler subscribed twice.
	/// </summary>
	private void OnEnable()
	{
		BLEToyAPI.instance.OnBluetoothReady += OnBluetoothReady;
		BLEToyAPI.instance.OnBluetoothNotReady += OnBluetoothNotReady;
		BLEToyAPI.instance.OnToyConnected += OnConnected;
		BLEToyAPI.instance.OnToyDisconnected += OnDisconnected;
		BLEToyAPI.instance.toyInput.OnInputPressed += toggleGrounded;
		BLEToyAPI.instance.toyInput.OnInputReleased += toggleUngrounded;
	}

	private void OnDisable()
	{
		BLEToyAPI.instance.OnBluetoothReady -= OnBluetoothReady;
		BLEToyAPI.instance.OnBluetoothNotReady -= OnBluetoothNotReady;
		BLEToyAPI.instance.OnToyConnected -= OnConnected;
		BLEToyAPI.instance.OnToyDisconnected -= OnDisconnected;
		BLEToyAPI.instance.toyInput.OnInputPressed -= toggleGrounded;
		BLEToyAPI.instance.toyInput.OnInputReleased -= toggleUngrounded;
	}

	/// <summary>
	/// ConnectionPopupPrefab is the template, and connectionPopup is the latest instance made from
	/// it. connectionPopupOpen is set only by ShowConnectionPopup. HideConnectionPopup returns
	/// early when that flag is false, so a popup made by ShowConnectionOnly has to be closed with
	/// HideConnectionOnly.
	/// </summary>
	GameObject ConnectionPopupPrefab;
	GameObject connectionPopup;
	bool connectionPopupOpen;

	// MARK: BLUETOOTH care
	public void AddCallbacks()
	{
		// In offline mode discovery and pairing are never subscribed, so OnToyDiscovered cannot
		// start a connection.
		if (SaveManager.DollOfflineMode)
		{
			return;
		}
		// Without this guard a second call would subscribe the handlers again, and each discovery
		// would try to connect twice.
		if (callbacksAdded)
		{
			return;
		}
		callbacksAdded = true;
		BLEToyAPI.instance.OnToyDiscovered += OnToyDiscovered;
		BLEToyAPI.instance.OnToyPairing += OnToyPairing;

		//add callbacks
		//reset timer and toy connection time
		if (isBluetoothReady)
		{
			// Primes the auto-scan timer, so the next eligible Update frame starts a scan.
			ResetAndStartScan();
		}
	}

	public void RemoveCallbacks()
	{
		// Calling this with nothing subscribed does nothing, including the disconnect below.
		if (!callbacksAdded)
		{
			return;
		}
		callbacksAdded = false;
		BLEToyAPI.instance.OnToyDiscovered -= OnToyDiscovered;
		BLEToyAPI.instance.OnToyPairing -= OnToyPairing;

		//stop connect operation
		if (BLEToyAPI.instance.ToyIsConnected() && BLEToyAPI.instance.currentToy != null)
		{
			// Leaving the connection flow also drops a toy that is already connected.
			BLEToyAPI.instance.DisconnectFromToy(BLEToyAPI.instance.currentToy.id);
		}
	}

	/// <summary>
	/// Lift button pressed means the doll is on a surface. Update redraws the sprite every frame,
	/// so these calls only make the change show at once.
	/// </summary>
	private void toggleGrounded(BLEToyInputCode code)
	{
		if (code == BLEToyInputCode.LIFT_BUTTON_ID)
		{
			dollGrounded = true;
			if (status == ToyManager.ConnectionStatus.Connected)
			{
				SetConnectionSprite(true);
			}
			else
			{
				SetConnectionSprite(false);
			}
		}
	}

	private void toggleUngrounded(BLEToyInputCode code)
	{
		if (code == BLEToyInputCode.LIFT_BUTTON_ID)
		{
			dollGrounded = false;
			if (status == ToyManager.ConnectionStatus.Connected)
			{
				SetConnectionSprite(true);
			}
			else
			{
				SetConnectionSprite(false);
			}
		}
	}

	//MARK: CONNECTION DISPLAY
	float autoScanTime = 5f;
	/// <summary>
	/// Auto-scan alternates between waiting autoScanDelay and scanning for autoScanTime, both
	/// measured in seconds by autoScanTimer.
	/// </summary>
	float autoScanDelay = 5f;
	/// <summary>
	/// connectionTime limits AttemptingConnection before pairing starts, and pairingTime limits the
	/// pairing step. Each has its own timer.
	/// </summary>
	float connectionTime = 10f;
	float pairingTime = 10f;
	/// <summary>
	/// Limits a search started by StartSearching before "Toy not found" is shown.
	/// </summary>
	float searchingTime = 5f;
	bool isBluetoothReady;
	bool isAutoScanning;
	float autoScanTimer;
	float connectionTimer;

	bool isPairing;
	float pairingTimer;

	bool isSearching;
	float searchingTimer;

	/// <summary>
	/// Starts as grounded, so a fresh connection shows "connection-on" until OnConnected reads the
	/// real button state.
	/// </summary>
	bool dollGrounded = true;
	/// <summary>
	/// The badge's resting local X. Showing it slides it left by the text width plus 60.
	/// </summary>
	float connectionClosedPosX = 970f;
	Transform connectionStatusDisplay;
	tk2dSprite connectionStatusSprite;
	Text connectionStatusText;
	tk2dSprite connectionIconSprite;

	void Update()
	{
		// Refreshed each frame, so the connected, lifted and disconnected looks always follow
		// status and dollGrounded.
		SetConnectionSprite(status == ToyManager.ConnectionStatus.Connected);
		//doll searching time
		if (status == ToyManager.ConnectionStatus.Disconnected && isSearching)
		{
			// The permission is checked every frame while a search runs. If it fails, the search
			// ends with a "Check Permissions" message and the popup closes without tutorials.
			if (!CheckBluetoothPermissions())
	  		{
				SetConnectionText("Check Permissions");
				isSearching = false;
				searchingTimer = 0f;

				//heads up display
				ShowConnectionStatus();
				HideConnectionStatus(1.5f);

				RemoveCallbacks();
				HideConnectionPopup(false, false);
			}
			else
			{
				// With searchingTime 5, roughly five seconds of frames end the search as a
				// timeout. Then callbacks are removed and a popup scales in after 1.75 s.
				searchingTimer += Time.deltaTime;
				if (searchingTimer >= searchingTime)
				{
					StopSearching(true);

					RemoveCallbacks();
					ShowConnectionOnly(1.75f);
				}
			}
		}

		//if bluetooth isn't ready, bail out now
		if (!isBluetoothReady)
		{
			// Without Bluetooth, none of the auto-scan or timeout logic below runs, though the
			// search timer above still does.
			return;
		}

		//kick off auto scan if app is in top state
		//autoscan if the connection popup is opened or if a toy was connected before
		if (connectionPopupOpen || SaveManager.CheckToyConnected())
		{
			//if we're connected to a toy, bail out now
			if(status == ToyManager.ConnectionStatus.Disconnected)
			{
				//auto scan for 5s every 5s
				if (!isAutoScanning)
				{
					// After ResetAndStartScan the timer already equals autoScanDelay (5), so the
					// first frame here starts a scan. The 30 s requested is cut to 5 s by the
					// branch below, then another 5 s wait follows.
					autoScanTimer += Time.deltaTime;
					if (autoScanTimer >= autoScanDelay)
					{
						autoScanTimer = 0f;
						isAutoScanning = true;

						//stop current search, reset timer
						BLEToyAPI.instance.StopScanningForToys();
						// Stopping first restarts the scan from a clean state instead of stacking
						// a second scan.
						BLEToyAPI.instance.ScanForToys(30f);
					}
				}
				else
				{
					autoScanTimer += Time.deltaTime;
					if (autoScanTimer >= autoScanTime)
					{
						autoScanTimer = 0f;
						isAutoScanning = false;

						//stop current search, reset timer
						BLEToyAPI.instance.StopScanningForToys();
					}
				}
			}
			//attempting a connection
			//no toys discovered yet
			else if (status == ToyManager.ConnectionStatus.AttemptingConnection && !isPairing)
			{
				// These timeouts only advance while the outer condition holds. For example, 10 s
				// spent connecting without a pairing event ends as a timeout disconnect and closes
				// the popup with timeout tutorials.
				connectionTimer += Time.deltaTime;
				if (connectionTimer >= connectionTime)
				{
					//disconnect
					if (BLEToyAPI.instance.ToyIsConnected() && BLEToyAPI.instance.currentToy != null)
					{
						BLEToyAPI.instance.DisconnectFromToy(BLEToyAPI.instance.currentToy.id);
					}
					OnDisconnected();
					RemoveCallbacks();
					HideConnectionPopup(true, true);
				}
			}
			//waiting for pair sequence
			else if (status == ToyManager.ConnectionStatus.AttemptingConnection && isPairing)
			{
				// Once pairing has started, the separate 10 s pairing limit applies instead of the
				// connection limit.
				pairingTimer += Time.deltaTime;
				if (pairingTimer >= pairingTime)
				{
					//disconnect
					if (BLEToyAPI.instance.ToyIsConnected() && BLEToyAPI.instance.currentToy != null)
					{
						BLEToyAPI.instance.DisconnectFromToy(BLEToyAPI.instance.currentToy.id);
					}
					OnDisconnected();
					RemoveCallbacks();
					HideConnectionPopup(true, true);
				}
			}
		}
	}

	//MARK: PRIVATE HELPERS
	void OnBluetoothReady()
	{
		// Only records readiness and primes the scan. Discovery handlers are still added only by
		// AddCallbacks.
		isBluetoothReady = true;
		//no call backs to add here
		//callbacks are for when we are ready to connect to a toy
		//this is just a starting point for the bluetoothAPI
		ResetAndStartScan();
	}

	public void ResetAndStartScan()
	{
		print("reset scan");
		//stop current search, reset timer
		BLEToyAPI.instance.StopScanningForToys();
		isAutoScanning = false;
		// Setting the timer to the full delay, not 0, skips the 5 s wait before the first scan.
		autoScanTimer = autoScanDelay;
	}

	/// <summary>
	/// Discovery is ignored unless the status is Disconnected, so a second toy found mid-connection
	/// is not used.
	/// </summary>
	void OnToyDiscovered(BLEToy toy)
	{
		//if connected, do nothing
		if (status == ToyManager.ConnectionStatus.Disconnected)
		{
			//we aren't trying to open popup
			//and toy id isn't the last connected toy
			//then bail out
			if (!connectionPopupOpen && BLEToyAPI.instance.LastConnectedToyID() != toy.id)
			{
				// With the popup closed, only the last connected toy reconnects automatically.
				// With the popup open, any discovered toy is accepted.
				return;
			}
			//popup open, or toy == last connected toy, then continue

			//stop searching
			StopSearching(false);

			//reset timer
			connectionTimer = 0f;

			//try connecting to this new found toy
			status = ToyManager.ConnectionStatus.AttemptingConnection;
			SetConnectionText("Connecting...");

			//heads up display
			ShowConnectionStatus();

			// connectionTimer was reset above, so the 10 s connection timeout counts from this
			// request.
			BLEToyAPI.instance.ConnectToToy(toy.id);
		}
	}

	/// <summary>
	/// The toy asks for pairing. Setting isPairing moves Update from the connection timeout to the
	/// pairing timeout.
	/// </summary>
	void OnToyPairing()
	{
		pairingTimer = 0f;
		isPairing = true;

		SetConnectionText("Press Necklace...");

		//heads up display
		ShowConnectionStatus();

		// The necklace prompt scales up from zero. OnConnected or OnDisconnected shrinks and
		// destroys it.
		neckTutorialTransform = Instantiate(necklaceTutorial).transform;
		neckTutorialTransform.localScale = new Vector3(0,0,0);
		neckTutorialTransform.DOScale(new Vector3(1, 1, 1), 0.5f).SetEase(Ease.OutBack);

		// While the first intro tutorial is still showing, the second is queued instead of
		// interrupting it.
		if (TutorialManager.instance.GetCurrentTutorial() == "tut-intro-1")
		{
			TutorialManager.instance.tut2Queued = true;
		} else
		{
			TutorialData data = new TutorialData("tut-intro-2");
			data.useSharedVO = true;
			data.showFade = false;
			data.useGeneralClicker = false;
			data.disableItems = false;
			data.showCharacter = false;
			TutorialManager.instance.ShowTutorial(data);
		}
	}

	/// <summary>
	/// Clearing isBluetoothReady stops auto-scan and the connection timeouts in Update until
	/// Bluetooth is ready again.
	/// </summary>
	void OnBluetoothNotReady()
	{
		isBluetoothReady = false;

		//set connection status to disconnected
		status = ToyManager.ConnectionStatus.Disconnected;
		SetConnectionText("Disconnected");

		//heads up display
		ShowConnectionStatus();
		HideConnectionStatus(1.5f);
	}

	void OnConnected()
	{
		//keep track
		//there were players who upgraded and we didn't save the value
		//so they didn't get the tutorial on LS
		if (SaveManager.CheckNoToDoll() && !SaveManager.CheckYesToDoll())
		{
			// Tagged only for users who had declined the doll and never accepted before this
			// connection.
			AnalyticsManager.TagEvent("Doll Connection - Upgraded User");
		}
		SaveManager.AddYesToDoll();
		AnalyticsManager.TagEvent("Doll Connection - Connected");


		isPairing = false;
		if (neckTutorialTransform != null)
		{
			// The closure keeps its own reference, so it destroys this prompt. The field is
			// cleared only if no newer prompt replaced it during the 0.5 s shrink.
			Transform neckTutorial = neckTutorialTransform;
			neckTutorialTransform.DOScale(new Vector3(0, 0, 0), 0.5f).SetEase(Ease.InBack).OnComplete(() => {
				Destroy(neckTutorial.gameObject);
				if (neckTutorialTransform == neckTutorial) neckTutorialTransform = null;
			});
		}

		// During the intro tutorials the third tutorial follows and the popup stays open.
		// Otherwise the popup closes without timeout tutorials.
		if (TutorialManager.instance.GetCurrentTutorial() == "tut-intro-1" || TutorialManager.instance.GetCurrentTutorial() == "tut-intro-2")
		{
			TutorialData data = new TutorialData("tut-intro-3");
			data.useSharedVO = true;
			data.showFade = false;
			data.useGeneralClicker = true;
			data.disableItems = false;
			data.showCharacter = false;
			data.autoDismiss = true;
			data.autoDismissTime = 0f;
			TutorialManager.instance.ShowTutorial(data);
		}else
		{
			//hide connection popup
			instance.HideConnectionPopup(false, true);
		}

		SaveManager.AddToyConnected();


		status = ToyManager.ConnectionStatus.Connected;
		SetConnectionText("Connected");

		//heads up display
		ShowConnectionStatus();
		HideConnectionStatus(1.5f);

		BLEToyAPI.instance.CamGotoPosition(BLEToyCamPosition.ArmsDown, BLEToyCamDirection.Closest);

		// Read directly, because lift presses before the connection produced no usable event.
		dollGrounded = BLEToyAPI.instance.toyInput.InputIsPressed(BLEToyInputCode.LIFT_BUTTON_ID);

	}

	void OnDisconnected()
	{

		// Clearing isPairing here means a later connection attempt starts under the connection
		// timeout again.
		isPairing = false;
		status = ToyManager.ConnectionStatus.Disconnected;
		SetConnectionText("Disconnected");

		//heads up display
		ShowConnectionStatus();
		HideConnectionStatus(1.5f);

		StopSearching();
		// Primes auto-scan, so scanning resumes on the next eligible frame.
		ResetAndStartScan();

		if (neckTutorialTransform != null)
		{
			Transform neckTutorial = neckTutorialTransform;
			neckTutorialTransform.DOScale(new Vector3(0, 0, 0), 0.5f).SetEase(Ease.InBack).OnComplete(() => {
				Destroy(neckTutorial.gameObject);
				if (neckTutorialTransform == neckTutorial) neckTutorialTransform = null;
			});
		}
		//hide connection popup
		HideConnectionPopup(true, true);

	}

	/// <summary>
	/// The badge only opens the popup when no tutorial is showing or an intro tutorial is.
	/// </summary>
	private void HandleConnectionDown(tk2dUIItem item)
	{
		//if tutorial no currently playing
		string tut = TutorialManager.instance.GetCurrentTutorial();
		if (string.IsNullOrEmpty(tut) || tut.Contains("intro"))
		{
			// Any drawn-line driving of the doll stops before the popup opens.
			CancelPlay();
			//show connection popup
			ShowConnectionPopup();
		}
	}

	//MARK: CONNECTION POPUP
	Tween fadeTween;
	/// <summary>
	/// A shared overlay dimmed behind the popup. The tween field lets each show or hide kill the
	/// last alpha tween, so two tweens never fight over the color.
	/// </summary>
	tk2dSlicedSprite fade;

	public void ShowConnectionPopup()
	{
		// Returns early if the popup is already open or popups are turned off.
		if (connectionPopupOpen || !enableOpenPopup)
		{
			return;
		}

		//turn off tutorial
		connectionPopupOpen = true;

		// When no toy is connected, discovery and pairing are unsubscribed and callbacksAdded is
		// reset, so a later AddCallbacks subscribes them afresh.
		if (!BLEToyAPI.instance.ToyIsConnected())
		{
			RemoveCallbacks();
		}
		TutorialManager.instance.HideTutorial();

		connectionPopup = Instantiate(ConnectionPopupPrefab);
		connectionPopup.name = "Connection Popup";
		connectionPopup.transform.SetParent(this.transform.Find("ToyCamera/Anchor (MiddleCenter)"));
		connectionPopup.transform.localPosition = new Vector3(0, 0, -10);
		connectionPopup.transform.localScale = Vector3.zero;
		// Clears any leftover tween on the new transform before it scales up from zero over 0.5 s.
		connectionPopup.transform.DOKill();
		connectionPopup.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);

		// The fade goes to Z -5 while the popup sits at -10. HideConnectionOnly moves the fade
		// back to 1.
		CuriousUtilities.SetLocalPosZ(fade.transform, -5);
		fadeTween.Kill();
		// Dims to alpha 0.85 over 0.25 s.
		fadeTween = DOTween.ToAlpha(()=> fade.color, x=> fade.color = x, 0.85f, 0.25f).SetEase(Ease.InSine);
		fade.gameObject.SetActive(true);
	}

	public void HideConnectionPopup(bool timeout, bool playTutorials)
	{
		// Only a popup opened by ShowConnectionPopup passes this check.
		if (!connectionPopupOpen)
		{
			return;
		}

		//close connection popup
		connectionPopupOpen = false;

		TutorialManager.instance.HideTutorial();

		if (playTutorials)
		{
			//if timeout and the player passed the tutorial,
			//remind level select
			//else if, we're connected then open to the section
			//or
			//connection helper for offline mode
			if (SaveManager.CheckSectionComplete("levelselect") && timeout)
			{
				// After a timeout, a player who finished level select gets the help tutorial.
				// Otherwise a finished offline intro or a live connection triggers the level
				// tutorial. Anything else gets the offline tutorial, which highlights the badge.
				TutorialData data = new TutorialData("tut-intro-help-1");
				data.useSharedVO = true;
				data.showFade = false;
				data.useGeneralClicker = true;
				data.disableItems = false;
				data.showCharacter = false;
				data.autoDismiss = true;
				data.autoDismissTime = 0f;
				TutorialManager.instance.ShowTutorial(data);
			}else if (SaveManager.CheckSectionComplete("intro-offline") || status == ToyManager.ConnectionStatus.Connected)
			{
				//play level selects tutorial
				if (MainMenuManager.instance != null){
					MainMenuManager.instance.TriggerLevelTutorial();
				}
			}else
			{
				// Finds the badge object by name so the offline tutorial can target it and sparkle
				// its mesh.
				GameObject connectionStatusObj = GameObject.Find("ConnectionStatus");
				TutorialData data = new TutorialData("tut-intro-offline-1");
				data.useSharedVO = true;
				data.showFade = true;
				data.showTargets = new GameObject[]{connectionStatusObj};
				data.showSparkle = true;
				data.sparkleMesh = connectionStatusObj.GetComponent<MeshRenderer>();
				data.useGeneralClicker = true;
				data.disableItems = true;
				data.showCharacter = false;
				data.autoDismiss = true;
				TutorialManager.instance.ShowTutorial(data);
			}
		}

		if (connectionPopup != null)
		{
			// The closure destroys this exact popup even if connectionPopup is replaced before the
			// 0.25 s shrink ends.
			GameObject popup = connectionPopup;
			connectionPopup.transform.DOKill();
			connectionPopup.transform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InSine).OnComplete(()=>{
				DestroyObject(popup);
			});
		}

		fadeTween.Kill();
		// The fade goes to alpha 0, and only then is it deactivated, so it disappears after the
		// fade-out.
		fadeTween = DOTween.ToAlpha(()=> fade.color, x=> fade.color = x, 0f, 0.25f).SetEase(Ease.InSine).
		OnComplete(() => {
			ResetFade();
		});
	}

	/// <summary>
	/// Leaves connectionPopupOpen and the fade's alpha unchanged. It only removes the popup and
	/// moves the fade back to Z 1.
	/// </summary>
	public void HideConnectionOnly()
	{
		if (connectionPopup != null)
		{
			GameObject popup = connectionPopup;
			connectionPopup.transform.DOKill();
			connectionPopup.transform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InSine).OnComplete(()=>{
				DestroyObject(popup);
			});
		}
		CuriousUtilities.SetLocalPosZ(fade.transform, 1);
	}

	/// <summary>
	/// Unlike ShowConnectionPopup, this never sets connectionPopupOpen, so it does not start
	/// auto-scan and HideConnectionPopup will not close it.
	/// </summary>
	public void ShowConnectionOnly(float delay = 0)
	{
		if (!BLEToyAPI.instance.ToyIsConnected())
		{
			RemoveCallbacks();
		}
		connectionPopup = Instantiate(ConnectionPopupPrefab);
		connectionPopup.name = "Connection Popup";
		connectionPopup.transform.SetParent(this.transform.Find("ToyCamera/Anchor (MiddleCenter)"));
		connectionPopup.transform.localPosition = new Vector3(0, 0, -10);
		connectionPopup.transform.localScale = Vector3.zero;
		connectionPopup.transform.DOKill();
		// The fade starts with the scale tween, after the delay. For example, Update's 1.75 s
		// delays both the popup and the dimming.
		connectionPopup.transform.DOScale(Vector3.one, 0.5f).SetDelay(delay).SetEase(Ease.OutBack).OnStart(()=>{
			CuriousUtilities.SetLocalPosZ(fade.transform, -5);
			fadeTween.Kill();
			fadeTween = DOTween.ToAlpha(()=> fade.color, x=> fade.color = x, 0.85f, 0.25f).SetEase(Ease.InSine);
			fade.gameObject.SetActive(true);
		});
	}

	//MARK: CONNECTION STATUS DISPLAY
	public void ShowDisplay()
	{
		connectionStatusDisplay.gameObject.SetActive(true);
	}
	public void HideDisplay()
	{
		connectionStatusDisplay.gameObject.SetActive(false);
	}
	void ShowConnectionStatus(float delay = 0f)
	{
		float messagePadding = 0;
		if (!string.IsNullOrEmpty(connectionStatusText.text))
		{
			// For example, a text 140 wide gives padding 200, so the badge moves to 970 - 200 =
			// 770.
			messagePadding = CuriousUtilities.CalculateLengthOfMessage(connectionStatusText, connectionStatusText.text) + 60f;
		}
		// Killing pending moves cancels any delayed hide, so a new message is not pulled offscreen
		// early.
		DOTween.Kill(connectionStatusDisplay, false);
		connectionStatusDisplay.DOLocalMoveX(connectionClosedPosX - messagePadding, 0.5f).SetEase(Ease.OutBack).SetDelay(delay);
	}

	void HideConnectionStatus(float delay = 0f)
	{
		// A delayed hide keeps the show tween running. With a 1.5 s delay, the 0.5 s slide-in has
		// finished before the slide-out begins.
		if (delay <= 0)
		{
			DOTween.Kill(connectionStatusDisplay, false);
		}
		connectionStatusDisplay.DOLocalMoveX(connectionClosedPosX, 0.5f).SetEase(Ease.OutBack).SetDelay(delay);
	}

	//MARK: HELPERS
	void SetConnectionSprite(bool connected)
	{

		// Connected and grounded shows "on". Connected and lifted shows a warning with the
		// flat-surface icon. Disconnected always shows "off" with the doll icon.
		if (connected)
		{
			if (dollGrounded)
			{
				connectionStatusSprite.SetSprite("connection-on");
				connectionIconSprite.SetSprite("ui-connection-doll-icon");
			}else
			{
				connectionStatusSprite.SetSprite("connection-warn");
				connectionIconSprite.SetSprite("flat_surface_icon");
			}
		}
		else
		{
			connectionStatusSprite.SetSprite("connection-off");
			connectionIconSprite.SetSprite("ui-connection-doll-icon");
		}
	}

	void SetConnectionText(string value)
	{
		connectionStatusText.text = value;
	}

	//MARK: MAIN MENU

	bool callbacksAdded;

	//tutorial
	GameObject necklaceTutorial;
	Transform neckTutorialTransform;

	void ResetFade()
	{
		fade.gameObject.SetActive(false);
	}

	/// <summary>
	/// Wraps Destroy, so the tween callbacks can pass the popup they captured.
	/// </summary>
	void DestroyObject(GameObject obj)
	{
		Destroy(obj);
	}

	//say start search after some time
	public void StartSearching()
	{
		// Update counts this search against searchingTime only while the status is Disconnected.
		isSearching = true;
		searchingTimer = 0f;

		//update text
		SetConnectionText("Searching...");
		ShowConnectionStatus();
	}

	public void StopSearching(bool timeout = false)
	{
		isSearching = false;
		searchingTimer = 0f;
		// A timeout shows "Toy not found" for 1.5 s. Otherwise the badge hides at once and cancels
		// any pending badge tween.
		if (timeout)
		{
			//update text
			SetConnectionText("Toy not found");
			//heads up display
			ShowConnectionStatus();
			HideConnectionStatus(1.5f);
		}else
		{
			HideConnectionStatus();
		}
	}

	void CancelPlay()
	{
		// The drawn-line player may not exist in the current scene, so it is checked first.
		if (PlayDrawnLine.instance != null)
		{
			PlayDrawnLine.instance.stopDrivingDoll();
		}
	}

	/// <summary>
	/// True only when the plugin reports that the coarse location permission is granted.
	/// </summary>
	bool CheckBluetoothPermissions() {
		if(Android_GetPermissionAllowed("android.permission.ACCESS_COARSE_LOCATION"))
		{
			return true;
		}
		return false;
	}

	static bool Android_GetPermissionAllowed(string permission) {
		// Reaches the current Android activity through UnityPlayer and passes its application
		// context to the plugin's GetPermissionAllowed.
		AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext");
		AndroidJavaObject plugin = new AndroidJavaObject("com.minotia.curiouspermissions.CuriousPermissions"); // Our Java plugin
		return plugin.Call<bool>("GetPermissionAllowed", context, permission);
	}

	//forcefully disconnect this toy
	void DisconnectToy()
	{
		// The same guarded disconnect as the timeouts, followed by the full Disconnected reset.
		if (BLEToyAPI.instance.ToyIsConnected() && BLEToyAPI.instance.currentToy != null)
		{
			BLEToyAPI.instance.DisconnectFromToy(BLEToyAPI.instance.currentToy.id);
		}
		OnDisconnected();
	}

	//MARK: INTERFACE
	public tk2dUIItem getConnectionStatusDisplayUIItem()
	{
		// Returns the same UI item whose press event opens the popup through HandleConnectionDown.
		return connectionStatusDisplay.GetComponent<tk2dUIItem>();
	}

	//allow for testing without a doll
	public bool enableOpenPopup = true;

}
