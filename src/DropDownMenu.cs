/*
 * Draws a side menu that slides in from the left. Show and Close set a target of 1 or 0, Update
 * eases the drawn progress toward it, and OnGUI draws only once that progress reaches 0.1. Each
 * button opens a GUI window or an external screen, logs an analytics event and closes the menu.
 * While enabled, it listens for cloud data and may offer to restore a different account. A long
 * vertical slide while the menu is open offers to switch between the test and public server.
 */
using UnityEngine;

public class DropDownMenu : MonoBehaviour {
	/// <summary>
	/// Target state: only ever 0 (closed) or 1 (open).
	/// </summary>
	private float actualProgress;
	private float currentProgress;
	public bool IsOpen {
		get {
			return currentProgress > 0;
		}
	}
	
	void Update () {
		// Eases toward the target at a rate scaled by frame time, so the slide takes the same time
		// whatever the frame rate.
		currentProgress = GUIPlus.Lerp(currentProgress, actualProgress, Time.deltaTime * 5);
		if(IsOpen && TouchHelper.Instance.IsSliding){
			// Adds up vertical slide distance while the menu is open; the threshold is ten screen
			// heights (10800 px at 1080 high). Any frame without both conditions resets it.
			slideLen += Mathf.Abs(TouchHelper.Instance.scroll.y);
			if(slideLen > Screen.height * 10) {
				TestServerMessage();
			}
		} else {
			slideLen = 0;
		}
	}
	
	void OnEnable()
	{
	    GPGManager.loadCloudDataForKeySucceededEvent += OnLoadCloudDataSuccess;
	}

	void OnDisable()
	{
	    GPGManager.loadCloudDataForKeySucceededEvent -= OnLoadCloudDataSuccess;
	}
	
	public void OnGUI() {
		if(currentProgress < 0.1f)
			return;
		GUI.depth = -1;
		GUIPlus.CheckFonts();
		float areaHeight = Screen.height - GUIManager.Instance.TopPanelSize;
		float areaWidth = Screen.height * 0.38f;
		// X runs from −width at progress 0 to 0 at progress 1, so at 0.5 the panel is half on
		// screen.
		Rect areaPos = new Rect(-areaWidth + areaWidth * currentProgress, GUIManager.Instance.TopPanelSize, areaWidth, areaHeight);
		// Nine rows: profile, team, chat, achievements, leaderboard, options, policy, terms and
		// feedback. When a connection is needed, one gpg row replaces the two play-services rows,
		// leaving eight.
		int buttonsCount = 9;
		if (PluginManager.Instance.IsNeedConnect())
			buttonsCount -= 1;
		float buttonsH = areaHeight / buttonsCount;
		GUILayout.BeginArea(areaPos);
		GUILayout.BeginVertical("drop_menu");
		if(Button(buttonsH, "profile")) {
			GUIManager.Instance.window = GUIManager.WindowEnum.Profile;
			AnalyticsManager.Instance.LogEvent("screens", "menu", "profile");
		}
		if(Button(buttonsH, "team")) {
			TeamProfile.Instance.Start();
			GUIManager.Instance.window = GUIManager.WindowEnum.TeamProfile;
			AnalyticsManager.Instance.LogEvent("screens", "menu", "team");
		}
		if(Button(buttonsH, "chat")) {
			GUIManager.Instance.window = GUIManager.WindowEnum.Chat;
			if(ChatGUI.Instance.IsShowNotification) {
				ChatGUI.Instance.CurrentTab = ChatGUI.TabName.Inbox;
			} else {
				ChatGUI.Instance.CurrentTab = ChatGUI.TabName.Global;
			}
			AnalyticsManager.Instance.LogEvent("screens", "menu", "chat");
		}
		// GetLastRect is the chat button here, so the notification is drawn over it.
		if(ChatGUI.Instance.IsShowNotification) {
			ChatGUI.Instance.DrawNotification(GUILayoutUtility.GetLastRect());
		}
		if (PluginManager.Instance.IsNeedConnect()) {
			if (Button(buttonsH, "gpg")) {
				AuthPlayGameServices();
			}
		} else {
			if (Button(buttonsH, "achievements")) {
				AnalyticsManager.Instance.LogEvent("screens", "screens", "achievements");
				PluginManager.Instance.ShowAchievements();
			}
			if (Button(buttonsH, "leaderboard")) {
				AnalyticsManager.Instance.LogEvent("screens", "screens", "leaderboard");
				PluginManager.Instance.ShowLeaderboards(string.Empty);
			}
		}
		if(Button(buttonsH, "options")) {
			GUIManager.Instance.window = GUIManager.WindowEnum.Options;
			AnalyticsManager.Instance.LogEvent("screens", "screens", "settings");
		}
		if(Button(buttonsH, "policy")) {
			LawRules.ShowPrivacy();
		}
		if(Button(buttonsH, "terms_of_use")) {
			LawRules.ShowTermsOfUse();
		}
		if(Button(buttonsH, "feedback", WebClient.Instance.CharacterData.SupportId)) {
			FunzayManager.Instance.ShowSupport();
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}
	public void AuthPlayGameServices()
	{
	    PluginManager.Instance.AuthPlayGameServices();
	}

    void OnLoadCloudDataSuccess(int key, string data)
	{
	    // Only key 0 is handled; when the stored value differs from the current UID, account info
	    // is requested for both IDs.
	    if (key == 0)
	    {
	        if (data != WebClient.GetUID())
	        {
	            string[] uids = new[] {data, WebClient.GetUID()};
	            WebClient.GetAccountInfo(uids, OnGetAccountInfo);
	        }
	    }
	}

    void OnGetAccountInfo(System.Xml.XmlNode node)
    {
        RestoreDataWindow restoreDataWindow = new RestoreDataWindow();

        if (node != null)
        {
            restoreDataWindow.Load(node);
            // The restore window is shown only when both accounts came back.
            if (restoreDataWindow.AccountCount == 2)
            {
                restoreDataWindow.IsReady = false;
                GUIManager.Instance.WindowMessage = restoreDataWindow;
            }
        }
    }
	/// <summary>
	/// Draws an empty button, then lays the label and icon over the same rect. The text key is
	/// "button_" plus the name, and the texture is "DropMenu/" plus the name. Text longer than 25
	/// characters shrinks to 80%. A press also closes the menu.
	/// </summary>
	private bool Button(float buttonsH, string buttonName, params string[] opts) {
		bool result = false;
		float imageBorder = Mathf.Ceil(Screen.height * 0.007f);
		float iconSize = Mathf.Ceil(Screen.height * 0.09f);
		string buttonText = L._("button_" + buttonName, opts);
		if(GUISound.Button(string.Empty, "menu_button", GUILayout.Height(buttonsH))) {
			result = true;
			Close();
		}
		Rect lastRect = GUILayoutUtility.GetLastRect();
		GUIStyle style = new GUIStyle("label");
		style.fontSize = GUIPlus.FontSizeSmall;
		style.alignment = TextAnchor.MiddleLeft;
		style.padding = new RectOffset();
		style.padding.left = (int)(iconSize + imageBorder * 2);
		if(buttonText.Length > 25)
			style.fontSize = Mathf.CeilToInt(GUIPlus.FontSizeSmall * 0.8f);
		style.padding.top = style.fontSize / 5;
		GUI.Label(lastRect, buttonText, style);
		GUI.DrawTexture(Helper.Round(new Rect(lastRect.x + imageBorder, lastRect.center.y - iconSize * 0.5f, iconSize, iconSize)), 
			Loader.GetTexture("DropMenu/" + buttonName));
		
		return result;
	}

	private float slideLen;
	
	public void Show() {
		// The sound plays only when the state actually changes, not on repeated calls.
		if(actualProgress == 0)
			EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("char_scene/panel_open"), 0.3f);
		actualProgress = 1;
	}

	public void Close() {
		if(actualProgress == 1)
			EffectManager.PlaySoundNormal(Camera.main.gameObject, Loader.GetSound("char_scene/panel_close"), 0.3f);
		actualProgress = 0;
	}
	
	public void TestServerMessage() {
		// The guard stops duplicate prompts, since the slide check fires every frame past the
		// threshold. Confirming flips the option and quits.
		if(!GUIManager.Instance.message.IsOpened) {
			GUIManager.Instance.message.AddMessage("Do you want to select " + (Options.IsServerTest ? "Public server?" : "Beta Server?"), delegate {
				Options.IsServerTest = !Options.IsServerTest;
				Application.Quit();
			});
		}
	}
}
