/*
 * Draws the in-game HUD as world-space objects placed from screen rectangles: health and armor
 * bars, the out-of-ammo message, the two virtual sticks, status timers and a queue of banner
 * announcements. Awake builds lookup tables and creates the grenade, timer and home buttons. Each
 * button gets closures that it calls to decide whether it shows and where it goes. Awake then
 * registers the buttons with InputControls and starts a coroutine that shows the player cards in
 * full for five seconds. Update moves everything out of view while the interface is hidden and
 * takes queued banners one at a time; LateUpdate positions the active banner and refreshes the
 * bars, sticks and managers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerInterface : MonoBehaviour
{

    /// <summary>
    /// LateUpdate samples this curve at three times the banner's age in seconds, and multiplies the
    /// result by bannerSizeCurve sampled at the banner's size, to get the banner's uniform scale.
    /// </summary>
    public AnimationCurve bannersCurve;
    public AnimationCurve bannerSizeCurve;
    public AnimationCurve winnerCurve;
	public bool showDebug;


	/// <summary>
	/// Each Awake overwrites this static reference, so it points at the most recent instance.
	/// </summary>
	public static PlayerInterface inst;

	public GameObject healthBar;
    public TextMesh healthValue;
	public GameObject armorBar;
    public TextMesh armorValue;

    public GameObject stickBaseMove;
    public GameObject stickBaseShoot;

	public GameObject stickMove;
	public GameObject stickShoot;


    public GrenadeStick GrenadeStickButton;

    public TextMesh messageNoBullets;

	public GameObject bonusPrefab;
	public GameObject battleTextPrefab;
	
	public GameObject TimerGo;

	/// <summary>
	/// Only time and duration change at runtime; LateUpdate refreshes them every frame from the
	/// local player's statusesTime entry for this status.
	/// </summary>
	[Serializable]
	public class BonusMaterial
	{
		public UsableItem.TypeEnum status;
		public GameObject obj;
		[HideInInspector]
		public float time = 0;
		[HideInInspector]
		public float duration = 0;
	}
	/// <summary>
	/// Each status may appear once here, because Awake adds every entry to a Dictionary and
	/// Dictionary.Add throws ArgumentException on a duplicate key.
	/// </summary>
	public BonusMaterial[] bonusMaterials;
	
	[Serializable]
	public class BattleStatus
	{
		public BattleDamageTypeEnum type;
		public Material material;
	}
	/// <summary>
	/// Each damage type may appear once here, for the same Dictionary.Add reason as bonusMaterials.
	/// </summary>
	public BattleStatus[] battleStatusMaterials;
	
	public ButtonPlane homeButton;
 
    public PlayerCardsManager PlayerCardManager;
    public GearButtonsManager GearButtonManager;
    public WeaponSelectManager WeaponManager;

    public GameObject FonLeftTop;

    TextMesh timerText;
	
	/// <summary>
	/// Time in seconds a banner stays up; its opacity fades out over the last of these seconds.
	/// </summary>
	float bannerDuration = 3;
    /// <summary>
    /// Padding given as a fraction of screen height, so 0.005 is 5 pixels on a 1000-pixel-high
    /// screen.
    /// </summary>
    float topPadding = 5.0f / 1000;

    public BattleBannerBehaviour bannerSpree;

	ArrowManager arrows;

	Dictionary<UsableItem.TypeEnum, BonusMaterial> bonusList;
	Dictionary<BattleDamageTypeEnum, Material> battleTextMaterials;
	
	/// <summary>
	/// True only while the player is alive, no in-game window is open, the GUI is on its in-game
	/// window and the match has not ended. It gates both the sticks and the no-ammo message.
	/// </summary>
	bool NeedShowSticks
	{
		get
		{
			return
				Client.Instance.Player.CurrentHealth.Value > 0 &&
				MapGui.Instance.currentWindow == MapGui.WindowInGame.None &&
				GUIManager.Instance.window == GUIManager.WindowEnum.InGame &&
				!MapGui.Instance.EndGame;
		}
	}

	void Awake() 
	{
		inst = this;

		
		bonusList = new Dictionary<UsableItem.TypeEnum, BonusMaterial>();
		foreach(var s in bonusMaterials)
			bonusList.Add(s.status, s);
		
		battleTextMaterials = new Dictionary<BattleDamageTypeEnum, Material>();
		foreach(var s in battleStatusMaterials)
			battleTextMaterials.Add(s.type, s.material);
		
		// Banners has to exist before ShowKillingSpree can add to it.
		Banners = new List<BattleBanner>();
		
        // The button list is replaced rather than appended to, so after this Awake it holds only
        // the buttons registered below.
        InputControls.buttons = new List<ButtonPlane>();

		// The grenade and home buttons are parented here, so Update can move them together with
		// the interface.
		buttonsParent = new GameObject("buttons").transform;
		
        // The grenade button is a square whose side is 12% of screen height, for example 129.6
        // pixels on a 1080-pixel-high screen.
        float controlsScale = 120.0f/1000;

        GrenadeStickButton = GrenadeStick.InitButton();
        GrenadeStickButton.transform.parent = buttonsParent;
        // Adds three conditions to those in NeedShowSticks: the control type is not Advanced, the
        // player has grenades, and the tutorial is either off or in Practice2.
        GrenadeStickButton.NeedShow = () =>
        {
			return
				Client.Instance.Player.CurrentHealth.Value > 0 &&
				MapGui.Instance.currentWindow == MapGui.WindowInGame.None &&
				GUIManager.Instance.window == GUIManager.WindowEnum.InGame &&
				Options.ControlType != Options.ControlTypeEnum.Advanced &&
                Client.Instance.Player.Grenades > 0 && 
				!MapGui.Instance.EndGame &&
				(GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.None || GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Practice2);
        };
		// ButtonGrenadePos holds fractions of screen width and height, with y measured from the
		// bottom. Half the side is subtracted on both axes so that this point becomes the square's
		// center.
		GrenadeStickButton.Position = () => new Rect(Screen.width * InputControls.ButtonGrenadePos.x - (Screen.height * controlsScale) * 0.5f, 
		                                             Screen.height - Screen.height * InputControls.ButtonGrenadePos.y - (Screen.height * controlsScale) * 0.5f,
		                                             Screen.height * controlsScale, Screen.height * controlsScale);
        GrenadeStickButton.Value = () => Client.Instance.Player.Grenades.ToString();
        InputControls.buttons.Add(GrenadeStickButton);
		
		// The timer is neither parented nor added to InputControls.buttons; its own LateUpdate
		// calls these closures each frame.
		TimerBehaviour TimerButton = TimerBehaviour.Init();
        TimerButton.NeedShow = () =>
        {
			return
				GUIManager.Instance.window == GUIManager.WindowEnum.InGame &&
				!MapGui.Instance.EndGame &&
				(GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.None || GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Practice2);
        };
		TimerButton.Position = () => new Rect(Screen.width * 0.5f, Screen.height * 0.95f, Screen.height * 0.1f, Screen.height * 0.1f);
		// Shows 0 elapsed seconds while there is no current room.
		TimerButton.Text = () => GUIPlus.TimeToString((int)(Client.Instance.CurrentRoom != null ? Client.Instance.CurrentRoom.ElapsedTime : 0));



        // The home button's size is given in fractions of screen height, and the button is inset
        // from the corner by topPadding on both axes.
        float homeButtonH = 0.09f;
        float homeButtonW = 0.107f;
        homeButton = SimpleButton.InitButton(Loader.GetTexture("playerinterface/home"), Loader.GetTexture("playerinterface/home_"));
        homeButton.transform.parent = buttonsParent;
        homeButton.actionEvent = () => MapGui.Instance.ButtonLeave(true);
		homeButton.NeedShow = () => GUIManager.Instance.window == GUIManager.WindowEnum.InGame && MapGui.Instance.currentWindow == MapGui.WindowInGame.None;
        homeButton.Position = () => new Rect(Screen.height * topPadding, Screen.height - (Screen.height * homeButtonH) - Screen.height * topPadding, Screen.height * homeButtonW, Screen.height * homeButtonH);
        homeButton.Release(-1);
        InputControls.buttons.Add(homeButton);


        // Each of these children must exist under this object; if one is missing, FindChild
        // returns null and the GetComponent call throws NullReferenceException.
        PlayerCardManager = transform.FindChild("ListPlayers").GetComponent<PlayerCardsManager>();
        InputControls.PlayerCardManager = PlayerCardManager;
        GearButtonManager = transform.FindChild("GearButtons").GetComponent<GearButtonsManager>();
        InputControls.GearButtonManager = GearButtonManager;
		WeaponManager = transform.FindChild("WeaponSelect").GetComponent<WeaponSelectManager>();
        InputControls.WeaponManager = WeaponManager;


        inst.NewGame();
	}

	public void NewGame()
	{
		StartCoroutine(StartGame());
	}

    /// <summary>
    /// Puts the gear buttons in short state at once and shows every player card in full, then
    /// switches the cards to short after five seconds. NewGame restarts this sequence.
    /// </summary>
    System.Collections.IEnumerator StartGame()
    {
        GearButtonManager.State = GearButtonsManager.StateEnum.Short;
        PlayerCardManager.ShowAllCards(PlayerCardsManager.StateCard.Full);
        yield return new WaitForSeconds(5);
        PlayerCardManager.State = PlayerCardsManager.StateCard.Short;
        yield return null;
    }

	void LateUpdate() 
	{
        PlayerCardManager.UpdateCards(Client.Instance.GamePlayers);
        GearButtonManager.UpdatePositions();

		if (currentBanner != null)
		{
			// The banner is anchored at the horizontal center, 80% of the way up the screen, at z
			// -1 rather than the -0.99 used by the other HUD elements.
			Vector3 bannerWorldPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.8f));
			
			Helper.UpdateLocalPosition(currentBanner.inst.transform, new Vector3(bannerWorldPos.x, bannerWorldPos.y, -1f));
			// The age comes from realtimeSinceStartup, so the animation ignores Time.timeScale. At
			// an age of 0.2 s, bannersCurve is sampled at 0.6.
			Helper.UpdateLocalScale(currentBanner.inst.transform, Vector3.one * bannersCurve.Evaluate((Time.realtimeSinceStartup - currentBanner.initTime) * 3f) * bannerSizeCurve.Evaluate(currentBanner.size));
		}

		// Only fields of the stored objects are changed, so the dictionary itself is not altered
		// while it is enumerated. An active status copies its start time and duration from slots 0
		// and 1; an inactive one gets time 0 and a shader _fade of 0.
		foreach(KeyValuePair<UsableItem.TypeEnum, BonusMaterial> s in bonusList)
		if (Client.Instance.LocalPlayer.statusesTime.ContainsKey(s.Key))
		{
			bonusList[s.Key].time = Client.Instance.LocalPlayer.statusesTime[s.Key][0];
			bonusList[s.Key].duration = Client.Instance.LocalPlayer.statusesTime[s.Key][1];
		}
		else
		{
			bonusList[s.Key].time = 0;
			s.Value.obj.renderer.material.SetFloat("_fade", 0);
		}

        Helper.ScreenToLocal(FonLeftTop.transform, new Rect(0, Screen.height, Screen.height * 1.16f, Screen.height * 0.20f), -0.99f);

		// The HUD is visible only on the in-game window before the match ends. When the HUD comes
		// back, cards and gear buttons return to short state, not full. A manager's State is
		// assigned only when it differs from the target.
		if (GUIManager.Instance.window == GUIManager.WindowEnum.InGame && !MapGui.Instance.EndGame)
		{
			Helper.UpdateEnabled(armorBar.renderer, true);
			Helper.UpdateEnabled(healthBar.renderer, true);
            Helper.UpdateEnabled(FonLeftTop.renderer, true);
			Helper.UpdateEnabled(healthValue.renderer, true);
			Helper.UpdateEnabled(armorValue.renderer, true);
			Helper.UpdateEnabled(homeButton.renderer, true);
			WeaponManager.UpdateRender(true);
            if (PlayerCardManager.State == PlayerCardsManager.StateCard.Hide) PlayerCardManager.State = PlayerCardsManager.StateCard.Short;
		    if (GearButtonManager.State == GearButtonsManager.StateEnum.Hide) GearButtonManager.State = GearButtonsManager.StateEnum.Short;
		}
		else
		{
			Helper.UpdateEnabled(armorBar.renderer, false);
			Helper.UpdateEnabled(healthBar.renderer, false);
            Helper.UpdateEnabled(FonLeftTop.renderer, false);
			Helper.UpdateEnabled(healthValue.renderer, false);
			Helper.UpdateEnabled(armorValue.renderer, false);
			Helper.UpdateEnabled(homeButton.renderer, false);
			WeaponManager.UpdateRender(false);
            if (PlayerCardManager.State != PlayerCardsManager.StateCard.Hide) PlayerCardManager.State = PlayerCardsManager.StateCard.Hide;
		    if (GearButtonManager.State != GearButtonsManager.StateEnum.Hide) GearButtonManager.State = GearButtonsManager.StateEnum.Hide;
		}

		float hbHeight = Screen.height * 0.115f;
		// The bar length comes from the top panel size. For example, with TopPanelSize 200 on a
		// 1000-pixel-high screen, the padding is 5 px and hbDefWidth = (90 - 5) * 2 = 170.
		float hbDefWidth = (GUIManager.Instance.TopPanelSize * 0.45f - topPadding * Screen.height) * 2;

		// CurrentHealth is treated as a 0 to 100 percentage. The shader gets 1 - percent, so full
		// health gives 0. The number shown is MaxHealth times the percentage, truncated, so 75
		// with MaxHealth 200 shows 150.
		int health = Mathf.Clamp(Client.Instance.Player.CurrentHealth.Value, 0, 100);
		Helper.ScreenToLocal(healthBar.transform, new Rect(Screen.height * 0.12f, Screen.height * (1 - topPadding),
		                                                   hbHeight, hbDefWidth), -0.99f);
		float healthPercent = Mathf.Clamp01(health / 100f);
		healthBar.renderer.material.SetFloat("_progress", 1 - healthPercent);
		healthValue.text = ((int)((Client.Instance.LocalPlayer as GamePlayer).MaxHealth.Value * healthPercent)).ToString();
		Helper.UpdateLocalScale(healthValue.transform, new Vector3(hbDefWidth / hbHeight, 1, 1));

		int armor = Mathf.Clamp(Client.Instance.Player.CurrentArmor.Value, 0, 100);
		// Same size as the health bar, placed 40% of the top panel's size below the top of the
		// screen.
		Helper.ScreenToLocal(armorBar.transform, new Rect(Screen.height * 0.12f, Screen.height - GUIManager.Instance.TopPanelSize * 0.4f,
		                                                  hbHeight, hbDefWidth), -0.99f);
		float armorPercent = Mathf.Clamp01(armor / 100f);
		armorBar.renderer.material.SetFloat("_progress", 1 - armorPercent);
		armorValue.text = ((int)((Client.Instance.LocalPlayer as GamePlayer).MaxArmor.Value * armorPercent)).ToString();
		Helper.UpdateLocalScale(armorValue.transform, new Vector3(hbDefWidth / hbHeight, 1, 1));



        // The message appears only when a Soul exists, the sticks would show, the current gun is
        // not melee and that weapon is empty. Otherwise it is given zero size at y -30.
        if ((Soul.Instance != null) && NeedShowSticks && (Soul.Instance.Player.CurrentGun.MeshType != Gun.MechEnum.Melee) && Soul.Instance.Player.IsEmptyCurrentWeapon())
        {
            Helper.ScreenToLocal(messageNoBullets.transform, new Rect(Screen.width * 0.5f, Screen.height * 0.5f, Screen.height * 0.2f, Screen.height * 0.2f), -0.99f);
		    messageNoBullets.text = L._("no_bullets");
        }
        else
        {
            Helper.ScreenToLocal(messageNoBullets.transform, new Rect(0, -30, 0, 0), -0.99f);
        }

		// The sticks are hidden while the tutorial hides the interface globally, except during the
		// Instruction2 stage. They also need an InputControls instance.
		if ((!GUIManager.Instance.Tutorial.GlobalHide || GUIManager.Instance.Tutorial.MovieFullGoStage == TutorialMain.FullGoStateEnum.Instruction2) && InputControls.Instance != null)
            DrawStiks();
        else
        {
            Helper.UpdateEnabled(stickBaseMove.renderer, false);
            Helper.UpdateEnabled(stickMove.renderer, false);
            Helper.UpdateEnabled(stickBaseShoot.renderer, false);
            Helper.UpdateEnabled(stickShoot.renderer, false);
        }
	}

    /// <summary>
    /// A zero current point means no touch. Bases stay visible in Advanced control mode; otherwise
    /// bases and knobs show only during a touch. The shoot stick never shows in Targeting mode.
    /// Bases are 20% of screen height and knobs 15%.
    /// </summary>
    void DrawStiks()
    {
		bool IsDrawStick = NeedShowSticks;

		Helper.UpdateEnabled(stickBaseMove.renderer, IsDrawStick && (Options.ControlType == Options.ControlTypeEnum.Advanced || InputControls.Instance.moveCurrentPoint != Vector2.zero));
		Helper.UpdateEnabled(stickMove.renderer, IsDrawStick && InputControls.Instance.moveCurrentPoint != Vector2.zero);
		
		Helper.UpdateEnabled(stickBaseShoot.renderer, IsDrawStick && (Options.ControlType == Options.ControlTypeEnum.Advanced || InputControls.Instance.shootCurrentPoint != Vector2.zero) && Options.ControlType != Options.ControlTypeEnum.Targeting);
        Helper.UpdateEnabled(stickShoot.renderer, IsDrawStick && InputControls.Instance.shootCurrentPoint != Vector2.zero && Options.ControlType != Options.ControlTypeEnum.Targeting);

		if (IsDrawStick)
		{
            float r1 = Screen.height * 0.2f;
            float r2 = Screen.height * 0.15f;
			Helper.ScreenToLocal(stickBaseMove.transform, InputControls.Instance.moveStartPoint, r1, -0.99f);
			Helper.ScreenToLocal(stickBaseShoot.transform, InputControls.Instance.shootStartPoint, r1, -0.99f);
			Helper.ScreenToLocal(stickShoot.transform, InputControls.Instance.shootCurrentPoint, r2, -0.99f);
			Helper.ScreenToLocal(stickMove.transform, InputControls.Instance.moveCurrentPoint, r2, -0.99f);
		}
    }

    void Update()
	{
		// Hiding moves the objects 100 units up instead of disabling them, so their scripts keep
		// running.
		if (GUIManager.Instance.HideInterface)
		{
			buttonsParent.localPosition = Vector3.up * 100;
			transform.localPosition = Vector3.up * 100;
		}
		else
		{
			buttonsParent.localPosition = Vector3.zero;
			transform.localPosition = Vector3.zero;
		}
		
		// Banners play first-in first-out, one at a time. Every banner reuses the single
		// bannerSpree object, so a banner with no text or image keeps the one shown before it.
		if (currentBanner == null && Banners.Count > 0)
		{
			currentBanner = Banners[0];
			Banners.RemoveAt(0);
			
			currentBanner.initTime = Time.realtimeSinceStartup;

			if (currentBanner.clip != null)
			{
				EffectManager.PlaySoundNormal(gameObject, currentBanner.clip, 1f);
			}
			
			currentBanner.inst = bannerSpree;
			
			if (currentBanner.inst.text != null)
			{
				currentBanner.inst.text.renderer.enabled = true;
				
				if (currentBanner.text != null)
				{
					currentBanner.inst.text.text = currentBanner.text;
				}
			}
			
			if (currentBanner.inst.image != null)
			{
				currentBanner.inst.image.renderer.enabled = true;
				
				if (currentBanner.image != null)
				{
					currentBanner.inst.image.material.mainTexture = currentBanner.image;
				}
			}

			if (currentBanner.inst.background != null)
			{
				currentBanner.inst.background.renderer.enabled = true;
			}
		}
      
        if (currentBanner != null && currentBanner.inst != null && currentBanner.inst != null)
		{
			// The banner fades in over the first 0.5 s and out over the last second. At 0.25 s its
			// opacity is 0.5 × 1 = 0.5; at 2.8 s it is 1 × 0.2 = 0.2.
			float appear = Mathf.Clamp01((Time.realtimeSinceStartup - currentBanner.initTime) * 2f);
			float disappear = Mathf.Clamp01(bannerDuration - (Time.realtimeSinceStartup - currentBanner.initTime));
			float totalOpacity = appear * disappear;
			if (currentBanner.inst.image != null)
				currentBanner.inst.image.material.color = new Color(1f, 1f, 1f, totalOpacity);
			if (currentBanner.inst.background != null)
				currentBanner.inst.background.material.color = new Color(1f, 1f, 1f, totalOpacity);
			if (currentBanner.inst.text != null)
				currentBanner.inst.text.color = new Color(1f, 1f, 1f, totalOpacity);

			// End of the banner's time or the end of the game hides its parts and frees the slot,
			// so the next queued banner starts on a following Update.
			if (Time.realtimeSinceStartup - currentBanner.initTime > bannerDuration || MapGui.Instance.EndGame)
			{
				if (currentBanner.inst.text != null)
					currentBanner.inst.text.renderer.enabled = false;
				if (currentBanner.inst.image != null)
					currentBanner.inst.image.renderer.enabled = false;
				if (currentBanner.inst.background != null)
					currentBanner.inst.background.renderer.enabled = false;
				currentBanner = null;
			}
		}

	}
	
	Transform buttonsParent;
	
	BattleBanner currentBanner;
	
	/// <summary>
	/// Pending banners; index 0 is shown next.
	/// </summary>
	public List<BattleBanner> Banners;
	
	/// <summary>
	/// A streak banner first removes every queued non-streak banner. The banner already on screen
	/// is not in the list and keeps playing.
	/// </summary>
	public void ShowKillingSpree(float size, Texture2D image, bool isStreak, AudioClip clip = null)
	{
		BattleBanner newBanner = new BattleBanner();
		newBanner.clip = clip;
		newBanner.image = image;
		newBanner.size = size;
		newBanner.isStreak = isStreak;
		
		if (isStreak)
		{
			Banners.RemoveAll((bn) => !bn.isStreak);
		}
		
		Banners.Add(newBanner);
	}
}
