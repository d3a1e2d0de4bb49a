/*
 * A persistent Unity singleton that runs the menu interface outside a match. Init builds it once
 * with its materials, effect camera and sibling GUI components; Update advances timers, eased
 * values and window changes each frame; OnGUI draws the top panel and then the screen picked by
 * the window field. A non-null WindowMessage takes precedence over that field, and Update detects
 * a screen change by comparing window with prewWindow. CheckStartEvents resets services and, by
 * tutorial stage, shows a level-up window or schedules notifications and calls CheckEventQueue,
 * which opens at most one pending popup per call. Modal messages, web requests and tutorial stages
 * switch interaction off through GuiEnabled.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UniLinq;

public class GUIManager : MonoBehaviour
{
	/// <summary>
	/// Target rectangle set through RotateRect; Update eases actualRotate toward it each frame.
	/// </summary>
	private Rect toLerpRotate;
	private Rect actualRotate;

	[HideInInspector]
	public Rect windowRect;

	[HideInInspector]
	public WindowEnum window;

	public DropDownMenu dropMenu;

	GameObject spawnEffectInstance;

	public static GUIManager Instance { get; private set; }
	public Window WindowMessage { get; set; }
	public bool HideInterface { get; set; }
	/// <summary>
	/// Thirteen percent of screen height: 140.4 pixels on a 1080-pixel-high screen. It also sets
	/// windowPos.y in Update.
	/// </summary>
	public float TopPanelSize
	{
		get { return Screen.height * 0.13f; }
	}
	public bool IsWideScreen
	{
		get {
			// For example, 16:9 gives about 1.78 and counts as wide, while 3:2 is exactly 1.5 and
			// does not.
			return Camera.main.aspect > 1.5f;
		}
	}
	public bool GuiEnabled
	{
		get
		{
			// False while the message box is open, a web request runs, the FunzayManager overlay
			// shows, a tutorial stage other than None or Practice2 is active, the wheel has left
			// Init, or a team search runs. OnGUI copies it into GUI.enabled.
			return !(message.IsOpened ||
				WebClient.Instance.RequestInProgress ||
				FunzayManager.Instance.isFunzayShown ||
				(Tutorial.State != TutorialMain.StateEnum.None && Tutorial.State != TutorialMain.StateEnum.Practice2) ||
				WheelWindow.Instance.status != WheelWindow.StateEnum.Init ||
				TeamInviteManager.Instance.FindTeamInProgress);
		}
	}

	public event Action OnUpdate; 

	public RoomSettings GameSettings { get; set; }
	public MessageBox message = new MessageBox();

	public Rect WindowPos { get { return windowPos; } }
	public Rect RotateRect
	{
		get { return actualRotate; }
		// The setter only stores the target, so readers see a value that catches up over several
		// frames instead of jumping.
		set { toLerpRotate = value; }
	}
	public bool LockRotate { get; set; }


	public Inventory Inventory { get; private set; }
	public Gun TrialWeapon { get; set; }
	public bool IsAfterGameSession { get; set; }
	public TutorialMain Tutorial { get; set; }
	public Material BlinkMaterial { get; set; }
	public Material LightMaterial { get; set; }
	public Material LightBorderMaterial { get; set; }
	public Material BackgroundMaterial { get; set; }
	public Material EffectMaterial { get; set; }
	public RenderTexture SpawnEffectTexture { get; set; }

	public Dictionary<CurrencyEnum, float> CurrencyLerp { get; set; }
	public Queue<Window> StartEvents  { get; set; }
	public LadderScore NewLeague { get; set; }

	float spawnCardEffectTimer;

	Rect windowPos;
	/// <summary>
	/// Window seen in the previous Update; a mismatch with window marks a screen change.
	/// </summary>
	WindowEnum prewWindow;
	/// <summary>
	/// Seconds left of the slide-in animation, from slideMax down to 0.
	/// </summary>
	float slideWindow;
	float slideMax = 0.2f;

	/// <summary>
	/// Set from the wheel's free-spin state in CheckStartEvents and consumed by CheckEventQueue,
	/// which switches to the wheel screen once.
	/// </summary>
	bool needShowWheel;

	public static void Init()
	{
		// Repeat calls do nothing, so the manager and its components are built once per live
		// instance.
		if (Instance != null)
			return;
		GameObject gui = new GameObject("GUI Manager");
		DontDestroyOnLoad(gui);
		Instance = gui.AddComponent<GUIManager>();
		Instance.IsAfterGameSession = false;
		Instance.BlinkMaterial = Resources.Load("AnimatedMaterials/gui_icon_blink") as Material;
		Instance.LightMaterial = Resources.Load("AnimatedMaterials/gui_button_light") as Material;
		Instance.LightBorderMaterial = Resources.Load("AnimatedMaterials/gui_button_borders") as Material;
		Instance.BackgroundMaterial = Resources.Load("AnimatedMaterials/gui_background") as Material;
		Instance.SpawnEffectTexture = Resources.Load("Effects/spawn_card/effect_texture") as RenderTexture;
		Instance.EffectMaterial = Resources.Load("Effects/spawn_card/effect_render_mat") as Material;
		Instance.spawnEffectInstance = Instantiate(Resources.Load("Effects/spawn_card/Camera")) as GameObject;
		Instance.spawnEffectInstance.SetActive(false);
		Instance.CurrencyLerp = new Dictionary<CurrencyEnum, float>();
		// Seeded so DrawTopPanel can index Soft and Hard before Update has copied any currency
		// from the character data.
		Instance.CurrencyLerp[CurrencyEnum.Hard] = 0f;
		Instance.CurrencyLerp[CurrencyEnum.Soft] = 0f;
		Instance.StartEvents = new Queue<Window>();
		DontDestroyOnLoad(Instance.spawnEffectInstance);
		Instance.Tutorial = new TutorialMain();
		gui.AddComponent<Shop>();
		gui.AddComponent<CharGui>();
		gui.AddComponent<OptionsGUI>();
		gui.AddComponent<MapGui>();
		gui.AddComponent<SpecialOffers>();
		gui.AddComponent<ChatGUI>();
		gui.AddComponent<TeamChatListener>();
		Instance.dropMenu = gui.AddComponent<DropDownMenu>();
		// profile singletone must be created last so that it could access inventory
		Instance.Inventory = new Inventory();
		Instance.Inventory.Init();
		Profile.Init();
		TeamProfile.Init();
		// Offers stay off until CheckStartEvents reaches the no-tutorial branch and turns them
		// back on.
		FunzayManager.Instance.SetOffersAllowed(false);
	}

	public void StartSpawnEffect()
	{
		// Update counts this down. At 60 frames per second, the effect camera stays on for about
		// 300 frames.
		spawnCardEffectTimer = 5;
		// Deactivating first restarts the effect even when it is already running.
		spawnEffectInstance.SetActive(false);
		spawnEffectInstance.SetActive(true);
	}

	void OnDestroy()
	{
		// Instance is not cleared here. A destroyed component compares equal to null in Unity, so
		// a later Init builds a fresh manager.
		Client.Instance.Disconnect();
	}

	public void PingError()
	{
		Debug.LogError("PingError\r\n" + StackTraceUtility.ExtractStackTrace());
		// The dialog can't be cancelled. Its only button returns to the login scene and destroys
		// this manager.
		message.AddMessageNoCancel(new Message(L._("ping_problem"), new[] { new Message.Button(L._("ok"), delegate()
		{
			Instance.message.Hide(true);
			Application.LoadLevel("login");
			// Destroy is deferred to the end of the frame, so the next line disconnects first and
			// OnDestroy disconnects again afterwards.
			Destroy(gameObject);
			Client.Instance.Disconnect();
		}, false) }));
	}

	public void ErrorMessage(int errorCode, string info)
	{
		Debug.LogError(info + "\r\n" + StackTraceUtility.ExtractStackTrace());
		message.AddMessageNoCancel(new Message(L._("server_error", errorCode), new[] { new Message.Button(
			L._("ok"), 
			delegate()
		{
			Instance.message.Hide(true);
			Application.LoadLevel("login");
			Destroy(gameObject);
			Client.Instance.Disconnect();
		}, false) }));
	}
    
	void Update()
	{
		// While that overlay shows, nothing below runs, including the effect timer and
		// window-change handling.
		if (FunzayManager.Instance.isFunzayShown) return;

		if (spawnCardEffectTimer > 0f)
			spawnCardEffectTimer -= Time.deltaTime;
		else if (spawnCardEffectTimer < 0f)
		{
			spawnCardEffectTimer = 0f;
			spawnEffectInstance.SetActive(false);
		}

		if (Input.GetKeyDown(KeyCode.F12))
			HideInterface = !HideInterface;

		if (WindowMessage != null) WindowMessage.Update();
		MissionManager.Instance.Update();
		Profile.Instance.Update();
		TeamProfile.Instance.Update();

		// Clamping keeps the value in [0, slideMax], and DrawFullPanel turns it into a 0-to-1
		// offset fraction.
		slideWindow = Mathf.Clamp(slideWindow - Time.deltaTime, 0f, slideMax);

		windowPos = new Rect(0, TopPanelSize, Screen.width, Screen.height - TopPanelSize);

		foreach (var currency in WebClient.Instance.CharacterData.Currency)
		{
			// Currencies not seen before start at 0 and count up from there.
			if (!this.CurrencyLerp.ContainsKey(currency.Key))
				CurrencyLerp[currency.Key] = 0f;

			CurrencyLerp[currency.Key] = GUIPlus.LerpLargeNumbers(CurrencyLerp[currency.Key], currency.Value);
		}

	    // A zero width is treated as unset, so the first target is taken at once instead of easing
	    // out of an empty rectangle.
	    if (actualRotate.width == 0)
	        actualRotate = toLerpRotate;

		// The factor deltaTime*10 moves about a sixth of the remaining gap per frame at 60 fps, so
		// the value nears the target in a fraction of a second.
		actualRotate = new Rect(
			Mathf.Lerp(actualRotate.x, toLerpRotate.x, Time.deltaTime * 10),
			Mathf.Lerp(actualRotate.y, toLerpRotate.y, Time.deltaTime * 10),
			Mathf.Lerp(actualRotate.width, toLerpRotate.width, Time.deltaTime * 10),
			Mathf.Lerp(actualRotate.height, toLerpRotate.height, Time.deltaTime * 10));

		message.Update();
		GUIPlus.CheckFontSize();

		if (OnUpdate != null)
			OnUpdate();

		// Escape counts only in the char scene, with no tutorial running and interaction on, and
		// then acts like the home button.
		if (Input.GetKeyDown(KeyCode.Escape) && Application.loadedLevelName == "char" && Tutorial.State == TutorialMain.StateEnum.None && GuiEnabled)
		{
			Back();
		}

		if (prewWindow != window)
		{
			// Every screen except InGame restarts the slide-in.
			if (window != WindowEnum.InGame)
				slideWindow = slideMax;
			// An open WindowMessage is closed on any screen change, except when leaving the cash
			// shop.
			if (prewWindow != WindowEnum.CashShop && WindowMessage != null)
				WindowMessage.CloseWindow();

			if (window == WindowEnum.MainMenu)
			{
				Shop.Instance.ActionAfterPurchase = null;
				SpecialOffers.Instance.ItemFromBanner = null;
				// Coming back to the main menu shows the next pending popup, which drains
				// CheckEventQueue one window per visit.
				CheckEventQueue();
			}
			if (window == WindowEnum.Wheel)
				WheelWindow.Instance.ShowWheel();
			if (prewWindow == WindowEnum.Wheel)
				WheelWindow.Instance.CloseWindow();
			if (prewWindow == WindowEnum.Chat)
				ChatGUI.Instance.Reset();

			// Recording the new window makes this block run once per change. The drop-down menu is
			// closed on every change.
			prewWindow = window;
			dropMenu.Close();
		}
	}

	public void CheckStartEvents()
	{
		if (!PhotonChat.Instance.isConnect)
		{
			// The character name is passed as the third argument of Connect.
			PhotonChat.Instance.Connect("YOUR_PHOTON_CHAT_APP_ID", Constants.protocolVersion.ToString(), WebClient.Instance.CharacterData.Name);
		}
		if (PhotonProxy.Instance != null)
			PhotonProxy.Instance.StopServer();
		NpcManager.Instance.StopBots();
		NpcManager.Instance.NpcMode = null;
		TeamInviteManager.Instance.RestoreSession();
		MissionManager.Instance.Start();
		Inventory.RestoreEquippedItems();
		Tutorial.Init();

		if (Tutorial.State == TutorialMain.StateEnum.Init)
		{
			// do nothing
		}
		else if (Tutorial.State == TutorialMain.StateEnum.EndTutorial1)
		{
			// Deferred work checks the stage and scene again, because the player may have moved on
			// before it runs.
			Worker.Instance.AddWork(3, delegate()
			{
				if (Tutorial.State == TutorialMain.StateEnum.EndTutorial1 && Application.loadedLevelName == "char")
				{
					Tutorial.SetStage(TutorialMain.StateEnum.NewLevelOpenShop);
					TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 180, Screen.height * 0.2f);
				}
			});

			// Clearing these keys keeps CheckEventQueue from showing another unlock window for the
			// same level-up.
			PlayerPrefs.DeleteKey("unlocked_armors");
			PlayerPrefs.DeleteKey("unlocked_weapons");
			ISliderItem[] items = {
				StuffManager.Instance.Guns.FirstOrDefault(o => o.Key == "sniperrifle1")
			};

			new NewLevelWindow(items).OpenWindow();
			EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("levelup"), 1);

			foreach(var item in items)
				Shop.Instance.HighlightItemGroup(item);
		}
		else if (Tutorial.State == TutorialMain.StateEnum.None)
		{
			// The notification stored under this key is cancelled before a new one is scheduled.
			LocalNotificationPlugin.CancelNotification(PlayerPrefs.GetInt("notif_quests_update", 0));

			DateTime time = WebClient.Instance.CharacterData.QuestUpdateTime;
			// If the quest update time has already passed today, the next one is a day later.
			if(time.ToLocalTime().Subtract(DateTime.Now).TotalMinutes < 0)
				time = time.AddDays(1);

			// Sound, vibration and light are on only when the hour of the stored time is between
			// 10 and 22.
			bool soundOnnotification = time.Hour > 9 && time.Hour < 23;
			

			int key = UnityEngine.Random.Range(1, int.MaxValue);
			// The first alert comes after the seconds left until that time, then repeats every
			// 86400 seconds, which is once a day.
			LocalNotificationPlugin.SendRepeatingNotification(key, (long)time.Subtract(DateTime.UtcNow).TotalSeconds, 86400, L._("notification_title"), L._("notification_daily_quests"), 
				new Color32(204, 0, 0, 255), soundOnnotification, soundOnnotification, soundOnnotification, string.Empty);
			// A random key in [1, int.MaxValue) is saved so the next call can cancel this
			// notification.
			PlayerPrefs.SetInt("notif_quests_update", key);
			PlayerPrefs.Save();

			needShowWheel = WheelWindow.Instance.FreeSpinAvailable;
			CheckEventQueue();
            FunzayManager.Instance.SetOffersAllowed(true);
		}
	}

	public void CheckEventQueue()
	{
		if (WindowMessage != null)
			return;
		// During any tutorial stage, popups wait until it ends.
		if(Tutorial.State != TutorialMain.StateEnum.None)
			return;

		// The reward and league windows each return at once; the rest waits for their closing.
		if (MissionManager.Instance.rewardHardToShow > 0)
		{
			CurrencyItem item = new CurrencyItem();
			item.Currency = CurrencyEnum.Hard;
			item.Amount = MissionManager.Instance.rewardHardToShow;
			// The server paid it with the match result; the window's Take credits it on screen.
			WebClient.Instance.CharacterData.Currency[CurrencyEnum.Hard] -= item.Amount;
			OpenRewardWindow(new[] { item }, L._("you_got_items"), null);
			MissionManager.Instance.rewardHardToShow = 0;
			return;
		}
		else if (NewLeague != null)
		{
			var win = new NewLeagueWindow();
			win.Load(NewLeague);
			win.OpenWindow();
			NewLeague = null;
			return;
		}

        // After the first two branches, one window at most opens per call: trial, unlocks,
        // present, wheel, rating or warnings, in that order.
        if (TrialWeapon != null)
        {
            var win = new TrialWindow(new[] { TrialWeapon });
            TrialWeapon.SetDiscountForItem();
            Shop.Instance.AddSaleItem(TrialWeapon.SaleItem);
            win.OpenWindow();
            TrialWeapon = null;
        }
        else
        {
            // new items
            List<InventoryItem> newItems = new List<InventoryItem>();

            // armors
            string[] armorKeys = PlayerPrefs.GetString("unlocked_armors", string.Empty).Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var armorKey in armorKeys)
            {
                var armor = StuffManager.Instance.Armors.FirstOrDefault(o => o.Key == armorKey);
                // An item qualifies only if it exists, can be bought, isn't owned yet and is no
                // higher than the character's level. AddNewOnly takes no item twice.
                if (armor != null && armor.CanBuy && !WebClient.Instance.CharacterData.PurchasedArmors.Contains(armor.Key) && armor.Level <= WebClient.Instance.CharacterData.Level)
                    newItems.AddNewOnly(armor);
                
            }

            // weapon
            string[] weaponKeys = PlayerPrefs.GetString("unlocked_weapons", string.Empty).Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var weaponKey in weaponKeys)
            {
                var weapon = StuffManager.Instance.Guns.FirstOrDefault(o => o.Key == weaponKey);
                if (weapon != null && weapon.CanBuy && !WebClient.Instance.CharacterData.PurchasedGuns.Contains(weapon.Key) && weapon.Level <= WebClient.Instance.CharacterData.Level)
                    newItems.AddNewOnly(weapon);
            }

            // clean playerpref
            PlayerPrefs.DeleteKey("unlocked_armors");
            PlayerPrefs.DeleteKey("unlocked_weapons");
            PlayerPrefs.Save();

            // show
            var itemsToUnlock = newItems.OrderByDescending(o => o.Price).OrderByDescending(o => (int)o.CurrencyType).OrderBy(o=>(int)o.ItemType).Select(o => (ISliderItem)o);
            if (itemsToUnlock.Count() > 0)
            {
                NewLevelWindow window = new NewLevelWindow(itemsToUnlock);
                EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("levelup"), 1);
                foreach (var item in itemsToUnlock)
                    Shop.Instance.HighlightItemGroup(item);
                window.OpenWindow();
            }
            else
            {
				// The first buyable offer without a present_ key is chosen. If that match isn't an
				// IapBundle, the cast gives null and this branch shows nothing.
				var presentBundle = (StuffManager.Instance.Iaps.FirstOrDefault(o => o.CanBuy && o.Offer && !PlayerPrefs.HasKey("present_" + o.Key))) as IapBundle;
                if (presentBundle != null)
                {
                    presentBundle.TimePressing = DateTime.UtcNow.Add(presentBundle.PressingTime);
                    var bundleWindow = Shop.Instance.BuildBundleWindow(presentBundle);
                    bundleWindow.OpenWindow();

                    // Storing the deadline as a binary long marks the bundle as shown, so it is
                    // skipped on later calls.
                    PlayerPrefs.SetString("present_" + presentBundle.Key, presentBundle.TimePressing.Value.ToBinary().ToString());
                    PlayerPrefs.Save();
                }
                else if (needShowWheel)
                {
                    needShowWheel = false;
                    // Setting window makes the next Update see a change and open the wheel.
                    window = WindowEnum.Wheel;
                }
                else if (WebClient.Instance.CharacterData.Level > 2 && LocalAccount.Instance.isWinner && PlayerPrefs.GetInt("rategame", 0) == 0 && PlayerPrefs.GetInt("rategame_later", -1) != System.DateTime.Now.Day)
                {
                    new VoteWindow().OpenWindow();
                }
                else if (WebClient.Instance.CharacterData.Warnings > PlayerPrefs.GetInt("warnings", 0))
                {
                    // It shows when the server's warning count is above the last count
                    // acknowledged. Pressing OK stores the new count, so the same count is not
                    // shown again.
                    Instance.message.AddTextWindow(delegate()
                    {
                        GUIStyle style = new GUIStyle("shadow");
                        style.padding = GUIPlus.GetOffset(Screen.height * 0.02f);

                        GUIStyle centerStyle = new GUIStyle("center");
                        centerStyle.wordWrap = true;

                        GUILayout.BeginVertical();
                        GUILayout.FlexibleSpace();
                        GUILayout.BeginVertical(style);

                        GUILayout.BeginVertical();
                        GUILayout.Label(L._("warning"), centerStyle);
                        GUILayout.EndVertical();

                        GUILayout.Space(Screen.height * 0.02f);
                        GUILayout.BeginHorizontal();
                        GUILayout.FlexibleSpace();
                        if (GUISound.Button(L._("ok"), GUILayout.Height(Screen.height * 0.07f), GUILayout.Width(Screen.height * 0.3f)))
                        {
                            message.Hide();
                            PlayerPrefs.SetInt("warnings", WebClient.Instance.CharacterData.Warnings);
                            PlayerPrefs.Save();
                        }
                        GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();

                        GUILayout.EndVertical();
                        GUILayout.FlexibleSpace();
                        GUILayout.EndVertical();
                    }, new Vector2(Screen.height*0.9f, Screen.height));
                }
            }
        }

	}

	void OnGUI()
	{
		if (HideInterface)
			return;
		if (FunzayManager.Instance.isFunzayShown) return;

		// Reset on every GUI pass, so the flag holds only when something sets it again during this
		// pass.
		LockRotate = false;

		if (Application.loadedLevelName == "login")
			return;

		GUIPlus.CheckFonts();

		if (Tutorial.State == TutorialMain.StateEnum.ShowPremInfo)
		{
			// An invisible full-screen button advances the premium tutorial on any click.
			if (GUI.Button(GUIPlus.ScreenRect, string.Empty, GUIStyle.none))
			{
				Instance.Tutorial.SetStage(TutorialMain.StateEnum.OpenPremium);
				TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 290, TutorialAssistant.PositionTextEnum.Center);
				Shop.Instance.HighlightItemGroup(Instance.Tutorial.PremItemToBuy);
			}
		}

		// Panels and screens are drawn with interaction switched by GuiEnabled.
		GUI.enabled = GuiEnabled;

		if (Application.loadedLevelName == "char" || window == WindowEnum.CashShop)
		{
			DrawTopPanel();
		}

		if (WindowMessage != null)
			WindowMessage.Draw();
		else
		{
			// Invites and Control have no case and fall back to the main menu, as any other value
			// does.
			switch (window)
			{
				case WindowEnum.MainMenu:
					CharGui.Instance.Draw(windowPos);
					break;
				case WindowEnum.CashShop:
					Shop.Instance.DrawCash();
					break;
				case WindowEnum.Armory:
					Shop.Instance.DrawArmory();
					break;
				case WindowEnum.Profile:
					Profile.Instance.Draw();
					break;
				case WindowEnum.TeamProfile:
					TeamProfile.Instance.Draw();
					break;
				case WindowEnum.Options:
					OptionsGUI.inst.Draw();
					break;
				case WindowEnum.InGame:
					MapGui.Instance.Draw();
					break;
				case WindowEnum.Missions:
					MissionManager.Instance.Draw();
					break;
				case WindowEnum.Wheel:
					WheelWindow.Instance.Draw();
					break;
				case WindowEnum.Chat:
					ChatGUI.Instance.Draw();
					break;
				default:
					CharGui.Instance.Draw(windowPos);
					break;
			}
		}

		// Interaction is switched back on before the message box draws, because GuiEnabled is
		// false while that box is open.
		GUI.enabled = true;
		message.Draw();

		if (Options.IsServerTest && Application.loadedLevelName == "char")
		{
			GUI.Box(new Rect(Screen.width/2 - Screen.height*0.1f, Screen.height*0.96f, Screen.height*0.2f, Screen.height*0.04f), Client.Instance.Region.ToString(), "box2");
		}
	}

	public void DrawTopPanel()
	{
		Rect topPanelRect = new Rect(0, 0, Screen.width, TopPanelSize);
		GUI.DrawTexture(topPanelRect, Loader.GetTexture("TopPanel/bg"), ScaleMode.StretchToFill);

		float normalizedUnit = Screen.height * 0.01f;
		float burgerHomeSize = TopPanelSize*1.2f;
		// At 1080 pixels: the unit is 10.8, and the button is 146.88 wide by 118.8 high, inset by
		// one unit.
		Rect burgerHomeRect = new Rect(topPanelRect.x + normalizedUnit, topPanelRect.y + normalizedUnit,
			burgerHomeSize - normalizedUnit*2,
			TopPanelSize - normalizedUnit*2);

		var prewGUIEnabled = GUI.enabled;

		if (Application.loadedLevelName == "map")
		{
			// In these two tutorial stages the map button stays clickable even with interaction
			// off. The previous state is restored afterwards.
			if (Instance.Tutorial.State == TutorialMain.StateEnum.EndTutorial1 ||
			    Instance.Tutorial.State == TutorialMain.StateEnum.CompleteTutorial)
			{
				GUI.enabled = true;
			}

			if (window == WindowEnum.InGame)
			{
				if (GUI.Button(burgerHomeRect, string.Empty, "burger_home"))
				{
					MapGui.Instance.ButtonLeave(false);
				}
			}
			else
			{
				if (GUI.Button(burgerHomeRect, string.Empty, "burger_back"))
				{
					window = WindowEnum.InGame;
				}
			}

			GUI.enabled = prewGUIEnabled;
		}
		else
		{
			// The left button does one thing, tried in this order: close the open drop-down menu,
			// close WindowMessage, open the menu on the main screen, or go Back.
			if (dropMenu.IsOpen)
			{
				if (GUI.Button(burgerHomeRect, string.Empty, "burger_home"))
				{
					dropMenu.Close();
				}
			}
			else if (WindowMessage != null)
			{
				if (GUI.Button(burgerHomeRect, string.Empty, window == WindowEnum.MainMenu ? "burger_home" : "burger_back"))
				{
					CloseWindowMessage();
				}
			}
			else if (window == WindowEnum.MainMenu)
			{
				if (GUI.Button(burgerHomeRect, string.Empty, "burger"))
				{
					dropMenu.Show();
				}

				if (ChatGUI.Instance.IsInboxNotifed)
				{
					ChatGUI.Instance.DrawNotification(burgerHomeRect);
				}
			}
			else
			{
				if (GUI.Button(burgerHomeRect, string.Empty, "burger_home"))
				{
					Back();
				}
			}
		}

		float levelSize = topPanelRect.height * 0.8f;
		float levelX = topPanelRect.x + burgerHomeSize + normalizedUnit;
		Rect levelRect = new Rect(levelX, topPanelRect.center.y - levelSize*0.5f, levelSize, levelSize);

		// When the inbox is flagged, a letter replaces the level circle and opens the chat inbox.
		// It is then drawn again with the blink material.
		if (ChatGUI.Instance.IsInboxNotifed)
		{
			GUI.DrawTexture(levelRect, Loader.GetTexture("letter"), ScaleMode.ScaleToFit);

			if (GUI.Button(levelRect, string.Empty, GUIStyle.none))
			{
                window = WindowEnum.Chat;
                ChatGUI.Instance.CurrentTab = ChatGUI.TabName.Inbox;
			}
			
			Graphics.DrawTexture(levelRect, Loader.GetTexture("letter"), Instance.BlinkMaterial);
		}
		else
		{
			GUI.DrawTexture(levelRect, Loader.GetTexture("TopPanel/circle"), ScaleMode.StretchToFill);
			GUI.Label(levelRect, WebClient.Instance.CharacterData.Level.ToString(), GUIPlus.BigStyle("normalized"));
		}

		GUIStyle expStyle = new GUIStyle("label");
		expStyle.fontSize = GUIPlus.FontSizeExtraSmall;
		expStyle.fontStyle = FontStyle.Bold;
		expStyle.padding.top = expStyle.fontSize/5;
		expStyle.padding.left = (int)(topPanelRect.height*0.1f);
		expStyle.alignment = TextAnchor.MiddleLeft;

		GUIStyle nameStyle = new GUIStyle("label");
		nameStyle.alignment = TextAnchor.MiddleLeft;
		nameStyle.fontStyle = FontStyle.Bold;
		nameStyle.fontSize = GUIPlus.FontSizeSmall;
		nameStyle.wordWrap = false;
		nameStyle.clipping = TextClipping.Clip;
		nameStyle.padding.top = nameStyle.fontSize/5;

		GUIStyle subText = new GUIStyle("label");
		subText.fontSize = GUIPlus.FontSizeExtraSmall;
		subText.normal.textColor = new Color32(152, 183, 196, 255);
		subText.alignment = TextAnchor.MiddleLeft;

		GUIStyle expBarStyle = new GUIStyle();
		expBarStyle.normal.background = Loader.GetTexture("TopPanel/exp_frame");
		expBarStyle.border = GUIPlus.GetOffset(3);

		float width = Screen.height * 0.27f;

		Rect nameRect = new Rect(levelX + levelSize + normalizedUnit*2, topPanelRect.y + topPanelRect.height*0.03f, width, topPanelRect.height*0.35f);
		Rect premInfoRect = new Rect(levelX + levelSize + normalizedUnit*2, topPanelRect.y + topPanelRect.height*0.32f, width, topPanelRect.height*0.35f);
		Rect expRect = new Rect(levelX + levelSize + normalizedUnit*2, topPanelRect.y + topPanelRect.height*0.63f, width, topPanelRect.height*0.30f);
		string expText = string.Format("{0}/{1}", WebClient.Instance.CharacterData.Exp, WebClient.Instance.CharacterData.ExpToNextLevel);
		if (WebClient.Instance.CharacterData.IsMaxLevel)
			expText = L._("max_level");

		GUI.Label(nameRect, WebClient.Instance.CharacterData.Name, nameStyle);

		if (WebClient.Instance.CharacterData.PremiumUnlimited)
			GUI.Label(premInfoRect, L._("account_premium_unlim"), subText);
		else if (WebClient.Instance.CharacterData.PremiumDays > 0)
			GUI.Label(premInfoRect, L._("account_premium", WebClient.Instance.CharacterData.PremiumDays), subText);
		else
			GUI.Label(premInfoRect, L._("account_standard"), subText);

		GUI.Label(expRect, string.Empty, expBarStyle);
		// The fill is inset 3 pixels. At 1080 pixels the frame is 291.6 wide, so an ExpProgress of
		// 0.5 gives (291.6-6)*0.5 = 142.8.
		Rect barRect = new Rect(expRect.x + 3, expRect.y + 3, (expRect.width - 6) * WebClient.Instance.CharacterData.ExpProgress, expRect.height - 6);
		GUI.DrawTexture(barRect, Loader.GetTexture("TopPanel/exp"), ScaleMode.StretchToFill);
		GUI.Label(expRect, expText, expStyle);

		float premiumUnit = TopPanelSize - normalizedUnit*2;
		float premiumSize = premiumUnit*1.2f;
		Rect premiumRect = new Rect(topPanelRect.xMax - premiumSize - normalizedUnit, topPanelRect.y + normalizedUnit, premiumSize, premiumUnit);

		// During the OpenPremium stage the cash button stays clickable and takes the tutorial on
		// to buying the premium item.
		if (Tutorial.State == TutorialMain.StateEnum.OpenPremium)
		{
			GUI.enabled = true;
			if (GUI.Button(premiumRect, string.Empty, "cash_button"))
			{
				if (WindowMessage != null)
					WindowMessage.CloseWindow();

				Shop.Instance.SelectItemTab(Tutorial.PremItemToBuy);
				Tutorial.SetStage(TutorialMain.StateEnum.BuyPremium);
				TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right, 300, Screen.height * 0.2f);
			}
			GUI.enabled = prewGUIEnabled;
		}
		else
		{
			if (GUI.Button(premiumRect, string.Empty, "cash_button"))
			{
				if (WindowMessage != null)
					WindowMessage.CloseWindow();

				window = WindowEnum.CashShop;
			}
		}

		// Graphics.DrawTexture inside OnGUI belongs to the Repaint event, so the highlight is
		// drawn only then.
		if (Shop.Instance.CashBlink && window == WindowEnum.MainMenu && Event.current.type == EventType.Repaint)
			Graphics.DrawTexture(premiumRect, Loader.GetTexture("highlightbox"), Instance.LightMaterial);

		float currencyWidth = Screen.height*0.3f;
		// Soft and hard boxes sit side by side to the left of the premium button, each 0.3 of
		// screen height wide.
		Rect softRect = new Rect(topPanelRect.xMax - currencyWidth*2 - premiumSize - normalizedUnit*2, topPanelRect.y, currencyWidth, topPanelRect.height);
		Rect hardRect = new Rect(topPanelRect.xMax - currencyWidth*1 - premiumSize - normalizedUnit*2, topPanelRect.y, currencyWidth, topPanelRect.height);

		// The displayed amount is the eased value, rounded, so it counts up toward the real
		// balance.
		if(CurrencyBox(softRect, Mathf.RoundToInt(CurrencyLerp[CurrencyEnum.Soft]), Loader.GetTexture("Shop/soft"), L._("soft_name")))
		{
			if(WindowMessage != null)
				WindowMessage.CloseWindow();
			
			Shop.Instance.SelectItemTab(Shop.GetOptimalCurrencyItem(CurrencyEnum.Soft));
		}

		if(CurrencyBox(hardRect, Mathf.RoundToInt(CurrencyLerp[CurrencyEnum.Hard]), Loader.GetTexture("Shop/hard"), L._("hard_name")))
		{
			if(WindowMessage != null)
				WindowMessage.CloseWindow();
			Shop.Instance.SelectItemTab(Shop.GetOptimalCurrencyItem(CurrencyEnum.Hard));
		}

		// dividing line
		GUI.DrawTexture(new Rect(softRect.x, softRect.y, 1, softRect.height), Loader.GetTexture("TopPanel/dividing"));
		GUI.DrawTexture(new Rect(hardRect.x, hardRect.y, 1, hardRect.height), Loader.GetTexture("TopPanel/dividing"));
		GUI.DrawTexture(new Rect(hardRect.xMax, hardRect.y, 1, hardRect.height), Loader.GetTexture("TopPanel/dividing"));
	}

	/// <summary>
	/// Draws the amount in the upper band and the caption in the lower band, with the icon at the
	/// right, and returns true when the invisible button over the top 75% is clicked.
	/// </summary>
	bool CurrencyBox(Rect pos, int value, Texture2D icon, string text)
	{
		GUIStyle style = new GUIStyle("center");
		style.alignment = TextAnchor.MiddleRight;


		float iconSize = pos.height*0.9f;
		// At a height of 140.4, the icon is 126.36 high and about 42.1 wide.
		float iconWidth = iconSize*0.333F;
		float padding = pos.width*0.07f;

		GUI.Label(new Rect(pos.x, pos.y + pos.height*0.15f, pos.width - padding*2 - iconWidth, pos.height*0.4f), value.ToString(), style);
		GUI.Label(new Rect(pos.x, pos.y + pos.height*0.55f, pos.width - padding*2 - iconWidth, pos.height*0.4f), text, style);
		GUI.DrawTexture(new Rect(pos.xMax - iconWidth - padding, pos.y + pos.height*0.03f, iconWidth, iconSize), icon);


		return GUI.Button(new Rect(pos.x, pos.y, pos.width, pos.height*0.75f), string.Empty, GUIStyle.none);
	}

	void DrawPanel(Rect pos, Action action)
	{
		if (Application.loadedLevelName == "char")
		{
			DrawFullPanel(pos, action, Screen.width * 0.6f);
		}
		else if (Application.loadedLevelName == "map")
		{
			DrawFullPanel(pos, action, Screen.width * 0.6f);
		}
	}

	/// <summary>
	/// At the start of the slide aperc is 1, so the panel sits one full width left of windowPos.x;
	/// it reaches its place as slideWindow falls to 0.
	/// </summary>
	void DrawFullPanel(Rect windowPos, Action panel, float width)
	{
		float aperc = slideWindow / slideMax;
	
		GUIStyle style = new GUIStyle("box");
		style.padding = GUIPlus.GetOffset(Screen.height*0.02f);

		GUILayout.BeginArea(new Rect(windowPos.x - width * aperc, windowPos.y, width, windowPos.height), string.Empty, style);
		panel();
		GUILayout.EndArea();

		// The area right of the panel becomes the new ease target for RotateRect.
		Instance.RotateRect = new Rect(windowPos.x + width, windowPos.y, windowPos.width - width, windowPos.height);
	}
	
	// The home and back buttons and Escape put a rate window off for the day, as its "later" does.
	void CloseWindowMessage()
	{
		if (WindowMessage is VoteWindow)
		{
			PlayerPrefs.SetInt("rategame_later", System.DateTime.Now.Day);
			PlayerPrefs.Save();
		}
		WindowMessage.CloseWindow();
	}

	/// <summary>
	/// Each call does one thing, in priority order: hide the message box, close the drop-down menu,
	/// close WindowMessage, then ask to quit from the main menu or return to it.
	/// </summary>
	void Back()
	{
		GUISound.PlayClick();
		if (message.IsOpened)
		{
			message.Hide();
			return;
		}

		if (Application.loadedLevelName == "char")
		{
			if (dropMenu.IsOpen)
			{
				dropMenu.Close();
				return;
			}
			if (WindowMessage != null)
			{
				CloseWindowMessage();
				return;
			}
			// Skin items are updated before the screen changes or the quit prompt opens.
			CharScene.Instance.UpdateSkinItems();
			if (window == WindowEnum.MainMenu)
			{
				message.AddMessage(L._("quit_game"), delegate
				{
					Application.Quit();
				});
			}
			else
			{
				window = WindowEnum.MainMenu;
			}
		}
		else if (Application.loadedLevelName == "map")
		{
			// On the map, Back always returns to the in-game screen.
			window = WindowEnum.InGame;
		}
	}

	public enum WindowEnum
	{
		MainMenu,
		CashShop,
		Armory,
		Profile,
		Options,
		InGame,
		Missions,
		Invites,
		Wheel,
		Chat,
		TeamProfile,
		Control
	}

	public void OpenRewardWindow(IEnumerable<ISliderItem> items, string title, string desc, Action onClose = null)
	{
		
		// The reward window and the spawn card effect always start together.
		new RewardWindow(items, title, desc) {OnCloseAction = onClose}.OpenWindow();
		StartSpawnEffect();
	}
}
