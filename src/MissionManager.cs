/*
 * Builds the set of missions shown on a world-map screen, keeps per-mission progress and the
 * player's picks in PlayerPrefs, and draws that screen with Unity IMGUI. Init creates the shared
 * instance. Start then reads the server character data and the StuffManager catalogs, resets
 * stored state when the server's quest update time has changed, and fills the mission list. It
 * also places the pins with a stored seed and pushes apart pins that sit too close. Draw runs on
 * every GUI event: its play buttons set ActiveMission, MissionEvent counts progress on it, and
 * CompleteActiveMission removes it. A reroll asks the server for new missions, and on success
 * OnMissionRefresh clears stored state and runs Start again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class MissionManager
{
	/// <summary>
	/// Set only by Init and null until Init runs.
	/// </summary>
	public static MissionManager Instance { get; private set; }

	/// <summary>
	/// Missions drawn as pins on the map. Start rebuilds the list from scratch, so calling Start
	/// again never duplicates entries.
	/// </summary>
	List<MissionProgress> missions;
	/// <summary>
	/// The mission being played. The play and ranked buttons or SetupRankedMission set it,
	/// MissionEvent adds progress to it, and CompleteActiveMission clears it.
	/// </summary>
	public MissionProgress ActiveMission { get; set; }
	/// <summary>
	/// The mission selected on the map and described in the left panel. It can differ from
	/// ActiveMission.
	/// </summary>
	MissionProgress currentMission;
	/// <summary>
	/// Kept outside the missions list, so it never appears as a pin. Its Mission is null if the
	/// catalog has no RankedTDM mission.
	/// </summary>
	MissionProgress teamRankedMission;

	/// <summary>
	/// Holds the hard-currency reward of the last completed mission. Nothing in this class resets
	/// it.
	/// </summary>
	public int rewardHardToShow = 0;
	
	public MissionManager()
	{
	}
	
	/// <summary>
	/// Replaces any earlier instance. Start must follow before Draw, because Draw iterates the
	/// missions list, which is null until then.
	/// </summary>
	public static void Init ()
	{
		Instance = new MissionManager ();
	}
	
	public void Start ()
	{
		missions = new List<MissionProgress> ();
		// This is also true on the first run, because an absent key reads as an empty string and a
		// DateTime string is never empty.
		if (IsMissionsExpired) {
			AnalyticsManager.Instance.LogEvent ("mission", "monetization", "free");
			
			//New missions
			//обновляем зерно для генерации позиций
			PlayerPrefs.SetInt ("mis_pos_seed", UnityEngine.Random.Range (0, Int32.MaxValue));
			// Dropping the saved progress and the trial gun makes every mission of the new batch
			// start at zero.
			PlayerPrefs.DeleteKey ("mis");
			PlayerPrefs.DeleteKey ("trial_gun");
			// Storing the server time makes IsMissionsExpired false until the server sends a
			// different time, so this block runs once per batch.
			PlayerPrefs.SetString ("quest_update_time", WebClient.Instance.CharacterData.QuestUpdateTime.ToString ());
			
			// Logs one "get" event per server mission id found in the catalog. Ids not in the
			// catalog are skipped.
			foreach (int id in WebClient.Instance.CharacterData.Missions) {
				Mission m = StuffManager.Instance.Missions.FirstOrDefault (o => o.Id == id);
				if (m != null) {
					AnalyticsManager.Instance.LogEvent ("mission", "get", m.Key);
				}
			}

			if (LocalAccount.Instance.CanGetTrial ()) {
				// "trials" holds colon-separated ids of guns already offered. Int32.Parse throws
				// if an entry is not a number.
				String[] shGuns = PlayerPrefs.GetString ("trials", String.Empty).Split (new[]{ ":" }, System.StringSplitOptions.RemoveEmptyEntries);
				List<int> showedGuns = new List<int> (shGuns.Select (o => Int32.Parse (o)));
				int level = WebClient.Instance.CharacterData.Level;
				// Candidates must never have been offered, cost hard currency, not be purchased,
				// and sit at most three levels below the player. For example, at level 10 guns of
				// levels 7 to 10 qualify. The first one in catalog order wins.
				IEnumerable<Gun> trl = from o in StuffManager.Instance.Guns
					where
					!showedGuns.Contains (o.Id) &&
					o.CurrencyType == CurrencyEnum.Hard &&
					!WebClient.Instance.CharacterData.PurchasedGuns.Contains (o.Key)
					where o.Level <= level && (level - o.Level <= 3)
					select o;


				Gun tg = trl.FirstOrDefault ();
				if (tg != null) {
					// The id is appended and "trials" is never cleared here, so each gun is
					// offered at most once.
					showedGuns.Add (tg.Id);
					PlayerPrefs.SetString ("trials", String.Join (":", showedGuns.Select (o => o.ToString ()).ToArray ()));
					PlayerPrefs.SetInt ("trial_gun", tg.Id);
					AnalyticsManager.Instance.LogEvent ("trial", "show", tg.Key);
				}
			}
			PlayerPrefs.Save ();
		}

		//Adding standard missions
		Dictionary<int, int> saved = GetSaved ();
		// Standard missions follow the server's id order. Each one picks its map, and its saved
		// progress is restored by mission id.
		foreach (int id in WebClient.Instance.CharacterData.Missions) {
			Mission m = StuffManager.Instance.Missions.FirstOrDefault (o => o.Id == id);
			if (m != null) {
				m.SelectMap ();
				MissionProgress mp = new MissionProgress ();
				mp.Mission = m;
				missions.Add (mp);
				if (saved.ContainsKey (m.Id))
					mp.Progress = saved [m.Id];
			}
		}

		{
			//Team Missions
			var teamMission = StuffManager.Instance.Missions.FirstOrDefault (o => o.Type == MissionEnum.RankedTDM);
			teamRankedMission = new MissionProgress ();
			teamRankedMission.Mission = teamMission;
		}

		//Adding gun missions
		Gun trialGun = StuffManager.Instance.Guns.FirstOrDefault (o => o.Id == PlayerPrefs.GetInt ("trial_gun", -1));
		if (trialGun != null && !WebClient.Instance.CharacterData.PurchasedGuns.Contains (trialGun.Key)) {
			AddTrialMission (trialGun);
		} else {
			PlayerPrefs.DeleteKey ("trial_gun");
		}

		AddRepeatableMission ();

		// The social mission is offered only while the profile has no Facebook id.
		if (String.IsNullOrEmpty (WebClient.Instance.CharacterData.ProfileInfo.FacebookId)) {
			SocialMission mission = new SocialMission ("facebook");
			mission.RewardHard = Constants.SocialAttachReward;
			MissionProgress smp = new MissionProgress ();
			smp.Mission = mission;
			missions.Add (smp);
		}


		//Random pos
		
		System.Random rnd = new System.Random (PlayerPrefs.GetInt("mis_pos_seed"));

		foreach (var mis in missions) {
			mis.Mission.RandomPosition (rnd);
		}

		// GetInt returns 0 when no mission has been chosen yet. This also replaces the selection
		// that AddTrialMission made earlier in Start.
		currentMission = missions.FirstOrDefault (o => o.Mission.Id == PlayerPrefs.GetInt ("selected_mission"));
		if (currentMission == null) {
			currentMission = missions.FirstOrDefault ();
		}
		FixQuestPositions ();
	}

	/// <summary>
	/// Makes the team ranked mission active without it ever being listed on the map.
	/// </summary>
	public void SetupRankedMission ()
	{
		ActiveMission = teamRankedMission;
	}

	/// <summary>
	/// Does nothing when no mission is active. Otherwise it logs the mission, keeps its hard reward
	/// for display, and removes it from the map list. For the team ranked mission the Remove finds
	/// nothing, because that mission is never in the list.
	/// </summary>
	public void CompleteActiveMission ()
	{
		if (ActiveMission == null)
			return;

		UnityEngine.Debug.Log ("CompleteActiveMission");

		AnalyticsManager.Instance.LogEvent ("daily", "complete_key", ActiveMission.Mission.Key);
		AnalyticsManager.Instance.LogEvent ("daily", "complete_slot", ActiveMission.Mission.Slot.ToString ());

		if (ActiveMission.Mission.RewardHard > 0) {
			rewardHardToShow = ActiveMission.Mission.RewardHard;
		}

		missions.Remove (ActiveMission);
		ActiveMission = null;
	}

	public void CheckTrialMission (InventoryItem g)
	{
		// Only the first trial mission is checked. It is removed, along with its stored gun id,
		// when the given item's key matches the trial gun.
		MissionProgress mp = missions.FirstOrDefault (o => o.Mission as TrialMission != null);
		if (mp != null && (mp.Mission as TrialMission).TrialGun.Key == g.Key) {
			missions.Remove (mp);
			PlayerPrefs.DeleteKey ("trial_gun");
		}
	}

	/// <summary>
	/// Adds one step only when the event type matches the active mission. The clamp caps progress
	/// at ActionCount, so with ActionCount 5 a sixth event leaves it at 5. Nothing is persisted
	/// here.
	/// </summary>
	public void MissionEvent (MissionEnum type)
	{
		if (ActiveMission != null && ActiveMission.Mission != null && ActiveMission.Mission.Type == type) {
			ActiveMission.Progress = Mathf.Clamp (ActiveMission.Progress + 1, 0, ActiveMission.Mission.ActionCount);
		}
	}

	/// <summary>
	/// Parses the "mis" key, stored as tab-separated "id:value" pairs. For example, "12:3\t15:1"
	/// gives {12:3, 15:1}. Malformed pairs are skipped, and for a duplicate id the later pair wins.
	/// </summary>
	Dictionary<int, int> GetSaved ()
	{
		Dictionary<int, int> lst = new Dictionary<int, int> ();
		string txt = PlayerPrefs.GetString ("mis", string.Empty);
		foreach (string t in txt.Split(new [] {"\t"}, System.StringSplitOptions.RemoveEmptyEntries)) {
			string[] ts = t.Split(new [] {":"}, System.StringSplitOptions.RemoveEmptyEntries);
			int id = 0, val = 0;
			if (ts.Length == 2 && Int32.TryParse(ts[0], out id) && Int32.TryParse(ts[1], out val)) {
				lst[id] = val;
			}
		}
		return lst;
	}
	
	/// <summary>
	/// Requires ActiveMission to be set. Only slot-3 missions persist their progress, the same slot
	/// for which DrawInfo shows a bar.
	/// </summary>
	public void SaveCurrentProgress ()
	{
		if (ActiveMission.Mission.Slot == 3) {
			SaveProgress (ActiveMission.Mission.Id, ActiveMission.Progress);
		}
	}
	
	void SaveProgress (int id, int progress)
	{
		// Reads, changes and rewrites the whole map, so the progress of other missions survives.
		var saved = GetSaved ();
		saved [id] = progress;
		PlayerPrefs.SetString ("mis", String.Join ("\t", saved.Select (o => o.Key + ":" + o.Value).ToArray ()));
		PlayerPrefs.Save ();
	}
	
	public bool IsMissionsExpired {
		get {
			return WebClient.Instance.CharacterData.QuestUpdateTime.ToString () != PlayerPrefs.GetString ("quest_update_time");
		}
	}
	
	/// <summary>
	/// Time left until the server's next quest update, formatted by Helper.ToStringCustom.
	/// </summary>
	private String QuestElapsed {
		get {
			return Helper.ToStringCustom (WebClient.Instance.CharacterData.QuestUpdateTime - WebClient.Instance.ServerTime);
		}
	}
	
	/// <summary>
	/// True once the server time has passed the update time. From then on a reroll is free.
	/// </summary>
	private bool IsMissionsCanReroll {
		get {
			return (WebClient.Instance.CharacterData.QuestUpdateTime - WebClient.Instance.ServerTime).TotalSeconds < 0;
		}
	}
	
	public void Draw ()
	{
		GUIManager.Instance.LockRotate = true;
		// Layout: the info panel takes the left 40% of the width, the map takes the rest, and a
		// bottom bar takes 15% of the height. The bar holds the buy button on its left and the
		// play button on its right, each 23% of the width wide. At 1920x1080 that gives a 768 px
		// info panel, a 162 px bar and 441.6 px buttons.
		float bottomPanelSize = Screen.height * 0.15f;
		float rightPanelSize = Screen.width * 0.4f;
		float btnPanelSize = Screen.width * 0.23f;
		float padding = Screen.height * 0.02f;
		float missionBtnSize = Mathf.Ceil (Screen.height * 0.1f);
		
		Rect leftPanel = new Rect (0, GUIManager.Instance.TopPanelSize, rightPanelSize, Screen.height - GUIManager.Instance.TopPanelSize);
		Rect worldPanel = new Rect (rightPanelSize, GUIManager.Instance.TopPanelSize, Screen.width - rightPanelSize, Screen.height - GUIManager.Instance.TopPanelSize - bottomPanelSize);
		Rect bottomPanel = new Rect (worldPanel.x, Screen.height - bottomPanelSize, worldPanel.width, bottomPanelSize);
		Rect savePanel = Helper.Padd (new Rect (bottomPanel.xMax - btnPanelSize, bottomPanel.y, btnPanelSize, bottomPanel.height), padding);
		Rect buyPanel = Helper.Padd (new Rect (worldPanel.x, bottomPanel.y, btnPanelSize, bottomPanel.height), padding);
		
		GUI.DrawTexture (worldPanel, Loader.GetTexture ("missions/world_map"), ScaleMode.ScaleAndCrop);
		
		// Graphics.DrawTexture draws at once instead of through GUI event handling, so it is
		// limited to Repaint events.
		if (Event.current.type == EventType.Repaint) {
			Graphics.DrawTexture (leftPanel, Loader.GetTexture ("0"), GUIManager.Instance.BackgroundMaterial);
			Graphics.DrawTexture (bottomPanel, Loader.GetTexture ("0"), GUIManager.Instance.BackgroundMaterial);
		}
		
		GUI.Box (bottomPanel, string.Empty, "dark");
		
		float lineThickness = Screen.height * 0.005f;
		GUI.DrawTexture (new Rect (leftPanel.xMax, leftPanel.y, lineThickness, leftPanel.height), Loader.GetTexture ("Shop/blue_line"), ScaleMode.StretchToFill);		
		
		GUI.DrawTexture (new Rect (bottomPanel.x + lineThickness, bottomPanel.y, bottomPanel.width - lineThickness, lineThickness), Loader.GetTexture ("Shop/blue_line"), ScaleMode.StretchToFill);		
		
		foreach (var missionButton in missions) {
			// Position is a fraction of the map panel. The pin is centred horizontally and its
			// bottom edge sits on the point. For example, with the map at x 768, width 1152,
			// Position.x 0.5 and a 108 px button, posx is 1290.
			float posx = Mathf.Ceil (worldPanel.x + (worldPanel.width * missionButton.Mission.Position.x) - (missionBtnSize / 2f));
			float posy = Mathf.Ceil (worldPanel.y + (worldPanel.height * missionButton.Mission.Position.y) - missionBtnSize);

			if (GUI.Button (new Rect (posx, posy, missionBtnSize, missionBtnSize), string.Empty, GUIStyle.none)) {
				currentMission = missionButton;
			}
			Color c = Color.white;
			if (missionButton.Mission.Type == MissionEnum.TrialGun)
				c = Color.yellow;
			if (currentMission == missionButton) {
				// Time.time % 1 runs from 0 to 1, so the factor falls from 1.25 to 0.75 each
				// second, which makes the selected pin pulse.
				c *= 1.5f - (Time.time % 1.0f + 0.5f) * 0.5f;
			}
			GUI.color = c;
			Rect iPos = Helper.Padd (new Rect (posx, posy, missionBtnSize, missionBtnSize), missionBtnSize * 0.2f);
			// The pin is about 1.2 times taller than the icon, so its tip reaches below the icon.
			Rect m = new Rect (posx, posy, missionBtnSize, missionBtnSize / 0.83f);
			GUI.DrawTexture (iPos, missionButton.Mission.Icon);
			if (currentMission == missionButton)
				GUI.DrawTexture (m, Loader.GetTexture ("missions/pin_"));
			else 
				GUI.DrawTexture (m, Loader.GetTexture ("missions/pin"));
			GUI.color = Color.white;
		}

		// The countdown shows only while a reroll still costs money.
		if(!IsMissionsCanReroll)
		{
			float elapsedHeight = Screen.height * 0.1f;
			Rect elapsedPos = Helper.Padd(new Rect(worldPanel.x, worldPanel.yMax - elapsedHeight, worldPanel.width, elapsedHeight), Screen.height * 0.02f);
			GUI.Label(elapsedPos, L._("mission_timer") + "\r\n" + QuestElapsed, "center");
		}

		#region Buy Button

		GUIStyle sBuy = GUIPlus.SmallStyle ("green_button");
		sBuy.padding = GUIPlus.GetOffset (padding);
		sBuy.padding.bottom /= 2;
		if (IsMissionsCanReroll) {
			if (GUI.Button (buyPanel, L._ ("update_mission_free"), sBuy)) {
				WebClient.RefreshMissions (IsMissionsCanReroll, OnMissionRefresh);
				AnalyticsManager.Instance.LogEvent ("mission", "monetization", "free");
			}
		} else {
			// Compares ActualPrice against the player's balance. On a shortfall, the shop suggests
			// the currency item that covers the difference, so a price of 10 against a balance of
			// 4 looks for an item worth 6.
			if (GUI.Button (buyPanel, L._ ("update_mission", StuffManager.Instance.UpdateMissionsItem.DisplayPrice), sBuy)) {
				InventoryItem rerollItem = StuffManager.Instance.UpdateMissionsItem;

				if (rerollItem.ActualPrice > WebClient.Instance.CharacterData.Currency [rerollItem.CurrencyType]) {
					var itemToSelect = Shop.GetOptimalCurrencyItem (rerollItem.CurrencyType, rerollItem.ActualPrice - WebClient.Instance.CharacterData.Currency [rerollItem.CurrencyType]);
					GUIManager.Instance.message.AddShopMessage (L._ ("not_enought_" + rerollItem.CurrencyType.ToString ().ToLower ()), itemToSelect.Icon, L._ ("enter_shop"), () => {
						Shop.Instance.SelectItemTab (itemToSelect);
						// After the purchase, the shop sends the player back to the missions
						// window.
						Shop.Instance.ActionAfterPurchase = () => GUIManager.Instance.window = GUIManager.WindowEnum.Missions;
					});
				} else {
					// The local balance drops before the server request. OnMissionRefresh rebuilds
					// the list only if the request succeeds.
					WebClient.Instance.CharacterData.Currency [rerollItem.CurrencyType] -= rerollItem.Price;
					WebClient.RefreshMissions (IsMissionsCanReroll, OnMissionRefresh);
					AnalyticsManager.Instance.LogEvent ("mission", "monetization", "buy");
				}
			}
		}

		#endregion

		// With an empty mission list nothing is selected, so the info panel and the action button
		// are not drawn.
		if (currentMission == null)
			return;

		DrawInfo (leftPanel, currentMission);

		#region Facebook button / TDM Play Button

		// The action button depends on the mission: Facebook connect for a social mission, the
		// ranked button for RankedTDM, and the play button otherwise. The #endregion between the
		// branches is a preprocessor directive and does not break the if-else chain.
		if (currentMission.Mission as SocialMission != null) {
			GUIStyle s = GUIPlus.Normalize ("normalized");
			if (s.CalcSize (new GUIContent (L._ ("options_connect"))).x > savePanel.width)
				s = GUIPlus.SmallStyle ("center");
			
			s.normal.background = Loader.GetTexture ("Share/facebook_bg");
			
			if (GUI.Button (savePanel, L._ ("options_connect"), s)) {
				FacebookPlugin.Instance.Login ();
				// The callback removes whichever mission is current when login finishes and
				// selects the first one left.
				FacebookPlugin.Instance.OnLoginAction = () => {
					missions.Remove (currentMission);
					currentMission = missions.FirstOrDefault ();
				};
			}
		}
		else if (currentMission.Mission.Type == MissionEnum.RankedTDM) {
			DrawRankedButton (savePanel);
		}

		#endregion
		else {
			DrawPlayButton (savePanel);
		}

	}

	/// <summary>
	/// Removes the first social mission. If there is none, Remove gets null and changes nothing.
	/// </summary>
	public void RemoveFBMission ()
	{
		missions.Remove (missions.FirstOrDefault (o => o.Mission as SocialMission != null));
	}

	private void DrawRankedButton (Rect playBtnPos)
	{
		GUIStyle s = GUIPlus.BigStyle ("menu_play");
		// Falls back to the plain "menu_play" style with small padding when the big style's text
		// is wider than 90% of the button.
		if (s.CalcSize (new GUIContent (L._ ("ranked_start"))).x > playBtnPos.width * 0.9f) {
			s = new GUIStyle ("menu_play");
			s.padding = new RectOffset ();
			s.padding.top = s.fontSize / 5;
		}
		s.wordWrap = true;
		s.clipping = TextClipping.Clip;
		if (GUI.Button (playBtnPos, L._ ("ranked_start"), s)) {
			// Starts a new invite session, makes the selected mission active and opens the squad
			// window.
			TeamInviteManager.Instance.NewSession ();
			ActiveMission = currentMission;
			SquadWindow sw = new SquadWindow ();
			sw.OpenWindow ();
		}
	}
	
	private void DrawPlayButton (Rect playBtnPos)
	{
		// During the tutorial, the GUI is briefly enabled so that a full-screen invisible button
		// catches any click. This moves Lesson1 to Lesson2 and Lesson2 to FirstPlay. The GUI is
		// then disabled, leaving the play button inactive in other stages.
		if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.None) {
			GUI.enabled = true;
			if (TutorialMain.Instance.State == TutorialMain.StateEnum.Lesson1 && GUI.Button (GUIPlus.ScreenRect, string.Empty, GUIStyle.none)) {
				TutorialMain.Instance.SetStage (TutorialMain.StateEnum.Lesson2);
				TutorialAssistant.instance.Draw (TutorialAssistant.PositionEnum.Left, 30, TutorialAssistant.PositionTextEnum.Top);
			}
			if (TutorialMain.Instance.State == TutorialMain.StateEnum.Lesson2 && GUI.Button (GUIPlus.ScreenRect, string.Empty, GUIStyle.none)) {
				TutorialMain.Instance.SetStage (TutorialMain.StateEnum.FirstPlay);
				TutorialAssistant.instance.Draw (TutorialAssistant.PositionEnum.Left, 40, TutorialAssistant.PositionTextEnum.Top);
			}
			GUI.enabled = false;
		}

		// Only the FirstPlay and OpenTrialGun stages turn the play button back on.
		if (TutorialMain.Instance.State == TutorialMain.StateEnum.FirstPlay || TutorialMain.Instance.State == TutorialMain.StateEnum.OpenTrialGun) {
			GUI.enabled = true;
		}

		// This runs after the tutorial checks, so the button stays off outside a joined Photon
		// lobby or while a message is open.
		if (Client.Instance == null || Client.Instance.State != ExitGames.Client.Photon.LoadBalancing.ClientState.JoinedLobby || GUIManager.Instance.message.IsOpened) {
			GUI.enabled = false;
		}
		GUIStyle s = GUIPlus.BigStyle ("menu_play");
		if (s.CalcSize (new GUIContent (L._ ("mission_start"))).x > playBtnPos.width * 0.9f) {
			s = new GUIStyle ("menu_play");
			s.fontSize = GUIPlus.FontSizeNormal;
			s.padding = new RectOffset ();
			s.padding.top = s.fontSize / 5;
		}

		if (s.CalcSize (new GUIContent (L._ ("mission_start"))).x > playBtnPos.width * 0.9f) {
			s = new GUIStyle ("menu_play");
			s.fontSize = GUIPlus.FontSizeNormal;
			s.padding = new RectOffset ();
			s.padding.top = s.fontSize / 5;
		}

		if (GUI.Button (playBtnPos, L._ ("mission_start"), s)) {
			ActiveMission = currentMission;
			// Storing the pick lets Start select the same mission after a restart.
			PlayerPrefs.SetInt ("selected_mission", currentMission.Mission.Id);
			PlayerPrefs.Save ();

			// The first play shows a warning dialog. Either answer sets the flag, so the dialog
			// never returns. "No" turns ChildMode off and "yes" turns it on, and both then start
			// the game.
			if (!PlayerPrefs.HasKey ("blood_warning")) {
				TutorialAssistant.instance.NeedDraw = false;
				GUIManager.Instance.message.AddMessageNoCancel (new Message (L._ ("blood_warning")
					, new Message.Button (L._ ("no"), () => {
						PlayerPrefs.SetInt ("blood_warning", 1);
						PlayerPrefs.Save ();
						Options.ChildMode = Options.OnOffEnum.Off;
						CharGui.Instance.StartGame (currentMission);
						GUIManager.Instance.message.Hide (true);
					}, false)
					, new Message.Button (L._ ("yes"), () => {
						PlayerPrefs.SetInt ("blood_warning", 1);
						PlayerPrefs.Save ();
						Options.ChildMode = Options.OnOffEnum.On;
						CharGui.Instance.StartGame (currentMission);
						GUIManager.Instance.message.Hide (true);
					}, false)
					));
				
			} else {
				CharGui.Instance.StartGame (currentMission);
			}
		}

		// In the FirstPlay stage, a blinking overlay highlights the play button on Repaint.
		if (TutorialMain.Instance.State == TutorialMain.StateEnum.FirstPlay) {
			if (Event.current.type == EventType.Repaint) {
				Graphics.DrawTexture (playBtnPos, Loader.GetTexture ("PlayerInterface/gun_bg_"), GUIManager.Instance.BlinkMaterial);
			}
		}

	}
	
	/// <summary>
	/// On failure, the missions and stored keys stay as they are. On success, it clears the same
	/// keys as the expiry branch and runs Start again. Whether that branch also runs depends on
	/// whether the server's update time changed.
	/// </summary>
	void OnMissionRefresh (bool success)
	{
		if (success) {
			PlayerPrefs.SetInt ("mis_pos_seed", UnityEngine.Random.Range (0, Int32.MaxValue));
			PlayerPrefs.DeleteKey ("mis");
			PlayerPrefs.DeleteKey ("trial_gun");
			PlayerPrefs.Save ();
			Start ();
		}
	}
	
	void DrawInfo (Rect pos, MissionProgress mis)
	{
		// The map image takes the bottom 40% of the panel. Name, description, rewards, progress
		// and league boxes are laid out in the area above it.
		float iconSize = pos.height * 0.4f;
		float tagHeight = Screen.height * 0.05f;
		float padding = Screen.height * 0.02f;
		
		GUIStyle s = new GUIStyle ("label");
		s.wordWrap = true;
		s.clipping = TextClipping.Clip;
		s.fontSize = GUIPlus.FontSizeBig;
		s.alignment = TextAnchor.LowerLeft;
		GUIStyle left = new GUIStyle ("left");
		left.wordWrap = true;
		Rect iconPos = Helper.Padd (new Rect (pos.x, pos.yMax - iconSize, pos.width, iconSize), padding);
		
		GUILayout.BeginArea (new Rect (pos.x + padding, pos.y, pos.width - padding * 2, pos.height - iconSize));
		GUILayout.Space (padding);
		GUILayout.Label (mis.Mission.Name, s);
		GUILayout.FlexibleSpace ();
		GUILayout.Label (mis.Mission.Description, left);
		GUILayout.FlexibleSpace ();
		
		if (mis.Mission.RewardHard > 0) {
			GUILayout.Label (L._ ("miss_desc_hard") + " " + mis.Mission.RewardHard, "left", GUILayout.Height (tagHeight));
		}

		GUIStyle sPremium = GUIPlus.SmallStyle("left");

		if(WebClient.Instance.CharacterData.IsPremiumPlayer)
		{
			if (mis.Mission.RewardSoft > 0) {
				// Premium players see an extra half reward computed by integer division, so a
				// RewardSoft of 101 shows "+50".
				GUILayout.Label(String.Format("{0} {1} <color=#fe8> (+{2} <b>{3}</b>)</color>", L._ ("miss_desc_soft"), mis.Mission.RewardSoft, mis.Mission.RewardSoft / 2, L._("reward_premium")), sPremium, GUILayout.Height (tagHeight));
			}
			if (mis.Mission.RewardExp > 0) {
				GUILayout.Label(String.Format("{0} {1} <color=#fe8> (+{2} <b>{3}</b>)</color>", L._ ("miss_desc_exp"), mis.Mission.RewardExp, mis.Mission.RewardExp / 2, L._("reward_premium")), sPremium, GUILayout.Height (tagHeight));
			}
		}
		else
		{
			if (mis.Mission.RewardSoft > 0) {
				GUILayout.Label (L._ ("miss_desc_soft") + " " + mis.Mission.RewardSoft, sPremium, GUILayout.Height (tagHeight));
			}
			if (mis.Mission.RewardExp > 0) {
				GUILayout.Label (L._ ("miss_desc_exp") + " " + mis.Mission.RewardExp, sPremium, GUILayout.Height (tagHeight));
			}
		}

		// The bar shows only for slot-3 missions with more than one step, the same missions whose
		// progress is saved.
		if (mis.Mission.Slot == 3 && mis.Mission.ActionCount > 1) {
			GUILayout.Space (padding / 2f);
			string progressName = mis.Progress.ToString () + " / " + mis.Mission.ActionCount;
			DrawProgress (GUILayoutUtility.GetRect (pos.width, tagHeight), tagHeight, progressName, mis.ProgressPercent);
		}

		// The league box needs a current league. The team version also needs the profile to have a
		// team.
		if (mis.Mission.Type == MissionEnum.RankedSolo && WebClient.Instance.CharacterData.CurrentLeague != null) {
			LadderScore sc = WebClient.Instance.CharacterData.CurrentLeague;
			string elo = WebClient.Instance.CharacterData.ProfileInfo.Rating.EloFormated;
			
			Rect rp = GUILayoutUtility.GetRect (pos.width, Screen.height * 0.15f);
			GUI.Box (rp, String.Empty);
			GUI.DrawTexture (new Rect (rp.x, rp.y + rp.height * 0.02f, rp.height * 0.9f, rp.height * 0.7f), sc.Icon, ScaleMode.ScaleToFit);
			GUI.Label (new Rect (rp.x, rp.y + rp.height * 0.7f, rp.height * 0.9f, rp.height * 0.3f), elo, "center");
			GUI.Label (new Rect (rp.x + rp.height, rp.y, rp.width - rp.height, rp.height * 0.7f), sc.RankName, "center");
			GUI.Label (new Rect (rp.x + rp.height, rp.center.y, rp.width - rp.height, rp.height * 0.4f), sc.MinValue + " - " + sc.MaxValue, "center");
		}		
		
		if (mis.Mission.Type == MissionEnum.RankedTDM && WebClient.Instance.CharacterData.ProfileInfo.Team.Exist && WebClient.Instance.CharacterData.ProfileInfo.Team.CurrentLeague != null) {
			LadderScore sc = WebClient.Instance.CharacterData.ProfileInfo.Team.CurrentLeague;
			string elo = WebClient.Instance.CharacterData.ProfileInfo.Team.Rating.EloFormated;
			
			Rect rp = GUILayoutUtility.GetRect (pos.width, Screen.height * 0.15f);
			GUI.Box (rp, String.Empty);
			GUI.DrawTexture (new Rect (rp.x, rp.y + rp.height * 0.02f, rp.height * 0.9f, rp.height * 0.7f), sc.Icon, ScaleMode.ScaleToFit);
			GUI.Label (new Rect (rp.x, rp.y + rp.height * 0.7f, rp.height * 0.9f, rp.height * 0.3f), elo, "center");
			GUI.Label (new Rect (rp.x + rp.height, rp.y, rp.width - rp.height, rp.height * 0.4f), WebClient.Instance.CharacterData.ProfileInfo.Team.Name, "center");
			GUI.Label (new Rect (rp.x + rp.height, rp.y + rp.height * 0.4f, rp.width - rp.height, rp.height * 0.3f), sc.RankName, "center");
			GUI.Label (new Rect (rp.x + rp.height, rp.y + rp.height * 0.7f, rp.width - rp.height, rp.height * 0.3f), sc.MinValue + " - " + sc.MaxValue, "center");
		}		

		GUILayout.EndArea ();
		
		GUI.Label (iconPos, string.Empty, "round_box");
		iconPos = Helper.Padd (iconPos, padding / 2f);
		// When no map was selected, the "maps/random" placeholder image is shown instead.
		if (mis.Mission.CurrentMap != null)
			GUI.DrawTexture (iconPos, mis.Mission.CurrentMap.Image, ScaleMode.ScaleAndCrop);
		else
			GUI.DrawTexture (iconPos, Loader.GetTexture ("maps/random"), ScaleMode.ScaleAndCrop);
	}
	
	/// <summary>
	/// The bar fills the left half, and the text starts at 55% of the width. The fill is clipped by
	/// a group bar.width * value wide, so value should be between 0 and 1. For example, a 200 px
	/// bar at 0.4 fills 80 px and puts a 2 px marker at x + 78. The marker is drawn only for
	/// partial progress.
	/// </summary>
	public static void DrawProgress (Rect pos, float h, string name, float value)
	{
		Rect bar = Helper.Round (new Rect (pos.x, pos.center.y - h * 0.5f, pos.width * 0.5f, h));
		GUI.Label (new Rect (pos.x + pos.width * 0.55f, pos.y, pos.width * 0.45f, pos.height), name, "left");
		GUI.Label (bar, string.Empty, "item_stat_bg");
		GUI.BeginGroup (new Rect (bar.x, bar.y, bar.width * value, bar.height));
		GUI.Label (new Rect (0, 0, bar.width, bar.height), string.Empty, "item_stat_val");
		GUI.EndGroup ();
		if (value > 0 && value < 1.0f) {
			GUI.DrawTexture (new Rect (bar.x + (bar.width * value) - 2, bar.y + 2, 2, bar.height - 4), Loader.GetTexture ("Shop/stats_progressbar_treshold"), ScaleMode.StretchToFill);
		}
	}
	
	public void Update ()
	{
	}
	
	/// <summary>
	/// Runs three repulsion passes. Each pin moves away from every pin closer than 0.14, by half of
	/// that gap's shortfall. All shifts are computed into Mass before any pin moves, so list order
	/// does not matter. For example, two pins 0.04 apart each move 0.05 apart and end up 0.14
	/// apart. Coincident pins get no push, because Unity normalizes a zero vector to zero, and
	/// positions are not clamped.
	/// </summary>
	void FixQuestPositions ()
	{
		for (int i = 0; i < 3; i++) {
			foreach (var mis in missions) {
				Vector2 mass;
				 mass = new Vector2();
				foreach (var other in missions) {
					if (mis == other)
						continue;
					Vector2 diff = mis.Mission.Position - other.Mission.Position;
					float M = 0.14f;
					float m = M - Mathf.Clamp (diff.magnitude, 0, M);
					mass += diff.normalized * m * 0.5f;
				}
				mis.Mission.Mass = mass;
			}

			foreach (var mis in missions) {
				mis.Mission.Position = mis.Mission.Mass + mis.Mission.Position;
			}

		}
	}

	/// <summary>
	/// Adds every RepeatableMission in the catalog on each call, with no saved progress restored.
	/// </summary>
	public void AddRepeatableMission ()
	{
		var rm = StuffManager.Instance.Missions.Where (o => o as RepeatableMission != null).Select (o => o as RepeatableMission);
		foreach (var mission in rm) {
			missions.Add (new MissionProgress () { Mission = mission });
		}
	}

	public void AddTrialMission (Gun trialGun)
	{
		TrialMission newMission = (TrialMission)StuffManager.Instance.Missions.FirstOrDefault (o => o as TrialMission != null);		
		newMission.TrialGun = trialGun;
		newMission.RandomPosition (2);
		MissionProgress mp = new MissionProgress ();
		mp.Mission = newMission;
		missions.Add (mp);
		currentMission = mp;
	}

	public void AddTutorialMission ()
	{
		// First throws if the catalog has no Tutorial mission or no "tutorial_level" map. The
		// mission is not kept across Start, which rebuilds the list without it.
		Mission mission = StuffManager.Instance.Missions.First (o => o.Type == MissionEnum.Tutorial);
		mission.CurrentMap = StuffManager.Instance.Maps.First(o => o.Key == "tutorial_level");
		MissionProgress mp = new MissionProgress ();
		mp.Mission = mission;
		mp.Mission.RandomPosition (1);
		missions.Add (mp);
		FixQuestPositions ();

		currentMission = mp;
	}

}
