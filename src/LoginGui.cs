/*
 * Drives the login scene by running three coroutines at once: one logs in after waiting for the
 * cloud plugin and settling a cloud/local account mismatch, one pings every Photon region to pick
 * bestServer, and one requests stuff data. Their callbacks write shared fields (loginStatus,
 * errorMessage, bestServer, cloudSavesLoading) that Update polls every frame. Once data, stuff,
 * cloud localization and bestServer are all ready, Update starts Connector and loads the "char"
 * scene when the client reaches the lobby. OnGUI picks one screen from the same fields: error,
 * account chooser, logo, registration, wrong-version or maintenance message.
 */
using System.Diagnostics;
using System.Xml;
using UnityEngine;
using UnityEngine;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using SolarGames.Crypt;
using SolarGames.Logic;
using Debug = UnityEngine.Debug;

public class LoginGui : MonoBehaviour
{
	public Transform Plane;
	
	private string errorMessage = string.Empty;
	/// <summary>
	/// Login stage. Update and OnGUI branch on it; the login and register callbacks and
	/// OnRequestDataSuccess advance it.
	/// </summary>
	private enum LoginStatusEnum
	{
		None,
		Logging,
		Registering,
		CheckingName,
		GettingData,
		Error,
		Done,
		WrongVersion,
		ServerStopped,
		ChangeDevice,
		SelectAccount,
	}
	/// <summary>
	/// Name-check state. CheckNameCoroutine casts the server's integer result straight to this
	/// enum, so ok=0, loading=1 and taken=2 must match those codes. init=200 is the local "not
	/// checked" value.
	/// </summary>
	private enum StatusEnum
	{
		ok,
		loading,
		taken,
		init = 200,
		wrong_len = 4,
		wrong_name = 5,
	}
	private string playerName;
	/// <summary>
	/// Last name sent for checking. Registration is allowed only while playerName still equals it.
	/// </summary>
	private string checkedName = string.Empty;
	private string CheckedNameTrimmed { get { return checkedName.Trim(); } }
	private StatusEnum statusName = StatusEnum.init;
	private int lastCursorPos;
	private int lastSelectCursorPos;
	private bool agreement;
	private bool loading;
	private bool stuffUpdated;
	private bool needDeleteAccount;
	private LoginStatusEnum loginStatus;
	private ServerInfo bestServer;
	private List<ServerInfo> infos;
	private bool isConnectingPhoton;
	private RestoreDataWindow restoreWindow;
	private bool cloudSavesLoading;
	/// <summary>
	/// Makes UpdateOnReciveAllData run once per scene load, on the first frame all readiness
	/// conditions hold.
	/// </summary>
	private bool needUpdateData = true;
	/// <summary>
	/// Seconds spent waiting in a non-final state. After 10 it raises the generic error.
	/// </summary>
	private float waitTime;

	/// <summary>
	/// Set by the debug tutorial buttons. Stays -1 unless one of them is pressed.
	/// </summary>
	public static int TutorStageFix = -1;
	
	private void Awake()
	{
		Helper.SetCamera(Camera.main);
		Options.LoadSettings();

		restoreWindow = new RestoreDataWindow();
		CustomTypes.Register();

		Crypt.Init("YOUR_PHOTON_APP_ID");
		
		AudioListener.pause = !Options.Sound;
		
		PluginManager.Init();
		LoadingManager.Init();
		
	    infos = new List<ServerInfo>();

	    L.Init(Options.Language.ToString());
	    
			playerName = string.Empty;
		
		CharScene.afterBattle = false;
		// These three coroutines run at the same time. Update and OnGUI tolerate them finishing in
		// any order, because each readiness check is polled every frame.
		StartCoroutine(LoginCoroutine());
		StartCoroutine(PingAllServers());
		StartCoroutine(WebClient.RequestStuff(OnRequestStuffSuccess));
		isConnectingPhoton = false;
		
		// Disconnects any existing client instance, so Connector later starts from a disconnected
		// state.
		if(Client.Instance != null)
		{
			Client.Instance.Disconnect();
		}
		
		Constants.hash4 = "MIIB" + CharGui.p1 + "+" + MapGui.p2 + "+" + Profile.p3;
		waitTime = 0f;
	}

	// Use this for initialization
	void Start () 
	{
		GUIPlus.InitFonts();

		if(PluginManager.Instance.IsNeedConnect())
		{
			PlayGameServices.authenticate();
		}
	}

	/// <summary>
	/// The loading guard stops repeated LoadLevel calls, since Update calls this every frame while
	/// the client is in the lobby.
	/// </summary>
	private void LoadCharScene()
	{
		if (loading)
		{
			return;
		}

		loading = true;

		if (GUIManager.Instance != null && GUIManager.Instance.message != null)
		{
			GUIManager.Instance.message.Hide(instant: true);
		}

		Application.LoadLevel("char");
	}

	void LateUpdate ()
	{
		float width = 1280f / 720f;
		float y = Screen.height / 2;
		// Places Plane at the screen point where a 16:9 screen's centre would be, measured from
		// the left edge. At height 720: y=360, x=640, the exact centre of 1280x720. On wider
		// screens it sits left of centre.
		float x = y * width;

		Vector3 target = Camera.main.ScreenToWorldPoint(new Vector3(x, y));
		Helper.UpdateLocalPosition(Plane, new Vector3(target.x, target.y, 10f));
	}
	
	// Update is called once per frame
	private void Update () 
	{
		GUIPlus.CheckFontSize();

		// Starts a server check only for names longer than 3 characters that differ from the last
		// checked one. "Bob" starts none, "Bobby" starts one and shows the spinner.
		if (loginStatus == LoginStatusEnum.Registering)
		{
			if (playerName.Length > 3)
			{
				if (playerName != checkedName)
				{
					checkedName = playerName;
					statusName = StatusEnum.loading;
					StartCoroutine(CheckNameCoroutine());
				}
			}
		}
		
		// Runs every frame, so a stale check result for an older name is overwritten with init.
		// The register button stays disabled until a check for the current name returns ok.
		if (playerName.Length < 4 || playerName != checkedName)
		{
			statusName = StatusEnum.init;
		}

		if (Input.GetKey(KeyCode.Escape))
		{
			Application.Quit();
		}

		if (restoreWindow.IsReady)
		{
			// All of these must hold before connecting. Any one failing falls through to the
			// wait-timer branch below.
			if (loginStatus == LoginStatusEnum.Done && StuffManager.Instance != null && StuffManager.Instance.IsReady && bestServer != null && L.Localization.CloudDataRecived)
			{
				if (needUpdateData)
				{
					needUpdateData = false;

					StuffManager.Instance.UpdateOnReciveAllData();
				}

				// A new Connector starts only when none is running. Connector keeps
				// isConnectingPhoton set for 10 seconds after its attempts, which spaces out
				// retries.
				if (Client.Instance == null || (Client.Instance.State != ClientState.JoinedLobby && !Client.Instance.AuthenticationFail))
				{
					if (!isConnectingPhoton)
					{
						StartCoroutine(Connector());
					}
				}
				
				if (Client.Instance != null && Client.Instance.State == ClientState.JoinedLobby)
				{
					LoadCharScene();
				}
			}
			else if (loginStatus != LoginStatusEnum.Registering && loginStatus != LoginStatusEnum.SelectAccount && loginStatus != LoginStatusEnum.ServerStopped && loginStatus != LoginStatusEnum.WrongVersion)
			{
				waitTime += Time.deltaTime;
				if (waitTime > 10f && errorMessage == string.Empty)
				{
					errorMessage = L._("error_message");
				}
			}
			else
			{
				waitTime = 0f;
			}
		}
		
		// Pumps the client's network service from this scene every frame while it is initialized
		// and not disconnecting.
		if (Client.Instance != null && Client.Instance.State != ClientState.Uninitialized && Client.Instance.State != ClientState.Disconnecting)
		{
			Client.Instance.Service();
		}
	}

	private IEnumerator Connector()
	{
		Debug.Log("Login Connector start");
		isConnectingPhoton = true;
		int count = 0;
		
		if (Client.Instance == null)
		{
			Client.Init(bestServer.region,
			            "YOUR_PHOTON_APP_ID", Constants.protocolVersion.ToString());
		}
		
		Client.Instance.CallServiceType = Client.CallServiceTypeEnum.NoCall;
		// Tries to connect up to 5 times, one second apart, while the client is in a
		// disconnected-like state. If the state changes after attempt 2, count is 2 and success is
		// logged. A count of 4 or 5 sets the error message.
		while ((Client.Instance.State == ClientState.Disconnecting || Client.Instance.State == ClientState.Disconnected || Client.Instance.State == ClientState.Uninitialized) && count < 5)
		{
			count ++;
			Client.Instance.Connect(WebClient.Instance.CharacterData.Name);
			yield return new WaitForSeconds(1f);
		}
		Debug.Log(Client.Instance.State);
		if (count > 3)
		{
			Debug.Log("Login Connector fail");
			errorMessage = L._("error_message");
		}
		else
		{
			Debug.Log("Login Connector success");
		}
		yield return new WaitForSeconds(10f);
		isConnectingPhoton = false;
	}
	
	/// <summary>
	/// Normalizes typed names. Trim runs first, so later removals can expose edge spaces: "&lt;
	/// Bob" becomes " Bob". Replace makes one non-overlapping pass, so three spaces shrink to two,
	/// not one.
	/// </summary>
	public static string NameValidation(string text)
	{
		if (text == null)
		{
			return string.Empty;
		}

		return text.Trim().Replace("  ", " ").Replace("\r", string.Empty).Replace("\n\n", "\n")
			.Replace("<", string.Empty).Replace(">", string.Empty);
	}
	
	/// <summary>
	/// Capitalizes the first character and every character that follows a space: "dark knight"
	/// becomes "Dark Knight". An empty string is returned unchanged.
	/// </summary>
	private static string UppercaseWords(string value)
	{
		char[] array = value.ToCharArray();
		if (array.Length >= 1)
		{
			array[0] = char.ToUpper(array[0]);
		}
		for (int i = 1; i < array.Length; i++)
		{
			if (array[i-1] == ' ')
			{
				array[i] = char.ToUpper(array[i]);
			}
		}
		return new string(array);
	}

	private void DrawLoadingCircle()
	{
		// Spinner is 10% of screen height, inset 1.2 sizes from the bottom-right corner (at height
		// 720: 72px square, at y 633.6). It turns 300 degrees per second since the level loaded.
		float size = Screen.height * 0.1f;

		Rect rect = Helper.Round(new Rect(Screen.width - size * 1.2f, Screen.height - size * 1.2f, size, size));

		float angle = Time.timeSinceLevelLoad * 300;
		
		Matrix4x4 guiMatrix = GUI.matrix;

		GUIUtility.RotateAroundPivot(angle, rect.center);
		
		GUI.DrawTexture(rect, Loader.GetTexture("loading_circle"), ScaleMode.ScaleToFit);
		
		// Restores the saved matrix so the rotation does not affect controls drawn later.
		GUI.matrix = guiMatrix;
	}

	private void OnGUI()
	{
		GUIPlus.CheckFonts();

		// An error is shown unless the client has fully reached the lobby. Tapping anywhere on the
		// invisible full-screen button reloads the login scene to retry.
		if (errorMessage != string.Empty
			&& (!restoreWindow.IsReady || loginStatus == LoginStatusEnum.Error
				|| StuffManager.Instance == null || !StuffManager.Instance.IsReady
				|| bestServer == null || Client.Instance == null || Client.Instance.State != ClientState.JoinedLobby))
		{
			GUI.Label(GUIPlus.GetCenterRect(Screen.width * 0.8f, Screen.height * 0.3f), errorMessage, "center");
			if (GUI.Button(GUIPlus.ScreenRect, string.Empty, GUIStyle.none))
			{
				Application.LoadLevel("login");
			}
		}
		else if (!restoreWindow.IsReady && restoreWindow.AccountCount == 2)
		{
			restoreWindow.DrawInLoginScene(GUIPlus.ScreenRect);
		}
		else if (!L.Localization.CloudDataRecived)
		{
			LoadingManager.Instance.DrawLoginLogo();
			DrawDebugButtons();
		}
		else
		{
			if (loginStatus == LoginStatusEnum.Registering)
			{
				DrawRegistration();
				if (statusName == StatusEnum.loading)
				{
					DrawLoadingCircle();
				}
			}
			else if (loginStatus == LoginStatusEnum.WrongVersion)
			{
				DrawWrongVersionMessage();
			}
			else if (loginStatus == LoginStatusEnum.ServerStopped)
			{
				DrawServerStoppedMessage();
			}
			else
			{
				LoadingManager.Instance.DrawLoginLogo();
				DrawDebugButtons();
			}
		}
	}

	private void DrawDebugButtons()
	{
		// Shown only in debug builds or while the test-server option is on.
		if (Debug.isDebugBuild || Options.IsServerTest)
		{
			GUILayout.BeginArea(GUIPlus.ScreenRect);
			if (GUISound.Button("Switch server to: " + ((Options.IsServerTest) ? "Public" : "Beta"), GUILayout.Height(Screen.height * 0.07f), GUILayout.Width(Screen.height * 0.4f)))
			{
				Options.IsServerTest = !Options.IsServerTest;
				// Quits after flipping the server option, so the new choice applies on the next
				// launch.
				Application.Quit();
			}

			GUILayout.Space(Screen.height * 0.05f);

			Options.IsShortRound = GUILayout.Toggle(Options.IsShortRound, (Options.IsShortRound ? "short round" : "normal round"), "button", GUILayout.Height(Screen.height * 0.07f), GUILayout.Width(Screen.height * 0.4f));

			GUILayout.Space(Screen.height * 0.05f);

			// Toggle returns true while on. Pressed during GettingData, it wipes PlayerPrefs
			// (keeping the language), deletes the account and reloads. Pressed earlier, it only
			// sets needDeleteAccount, and LoginCoroutine deletes the account after the next
			// successful login.
			if (GUILayout.Toggle(needDeleteAccount, "delete account", "button", GUILayout.Height(Screen.height * 0.07f), GUILayout.Width(Screen.height * 0.4f)))
			{
				if (!needDeleteAccount && loginStatus == LoginStatusEnum.GettingData)
				{
					Options.LanguageEnum curLangEnum = Options.Language;

					PlayerPrefs.DeleteAll();
					PlayerPrefs.Save();

					Options.IsServerTest = true;
					Options.Language = curLangEnum;

					WebClient.DeleteAccount(() => Application.LoadLevel("login"));
					PlayGameServices.signOut();
				}

				needDeleteAccount = true;
			}
			GUILayout.FlexibleSpace();
			GUILayout.Label("2.2.1(" + 55 + ")");
			GUILayout.EndArea();

			float w = Screen.height * 0.3f;
			float h = Screen.height * 0.1f;
			if (GUI.Button(new Rect(Screen.width - w, 0, w, h), "Tutorial reset"))
			{
				TutorStageFix = 1;
			}
			if (GUI.Button(new Rect(Screen.width - w, h, w, h), "Tutorial step 2"))
			{
				TutorStageFix = 101;
			}
			if (GUI.Button(new Rect(Screen.width - w, h * 2, w, h), "Tutorial step 3"))
			{
				TutorStageFix = 300;
			}
			if (GUI.Button(new Rect(Screen.width - w, h * 3, w, h), "Tutorial complete"))
			{
				TutorStageFix = 303;
			}
		}
	}

	private void DrawWrongVersionMessage()
	{
		GUIStyle wrongVersionMessage = new GUIStyle("center") { wordWrap = true };
		wrongVersionMessage.normal.textColor = Color.black;
		wrongVersionMessage.padding = GUIPlus.GetOffset(Screen.height * 0.02f);
		wrongVersionMessage.normal.background = Loader.GetTexture("assistant_text_bg");
		wrongVersionMessage.border = new RectOffset(3, 3, 3, 3);

		float arrWidth = Screen.height * 0.05f;

		// The negative width makes the assistant rectangle extend leftward from its x position.
		Rect assistantRect = new Rect(Screen.width * 0.5f + Screen.height * 0.6f, Screen.height * 0.4f, -Screen.height * 0.3f, Screen.height * 0.6f);
		Rect messageRect = GUIPlus.GetCenterRect(Screen.height * 0.6f, Screen.height * 0.15f);
		Rect arrRect = new Rect(messageRect.xMax - 2, messageRect.center.y - arrWidth * 0.5f, arrWidth, arrWidth);

		float buttonWidth = Screen.height * 0.1f;
		float buttonHeight = Screen.height * 0.4f;
		// The button is 0.4 of screen height wide and 0.1 tall, centred horizontally at 70% of
		// screen height.
		Rect buttonRect = new Rect(Screen.width * 0.5f - buttonHeight * 0.5f, Screen.height * 0.7f, buttonHeight, buttonWidth);
		
		GUI.DrawTexture(assistantRect, Loader.GetTexture("assistant"), ScaleMode.StretchToFill);
		GUI.Label(messageRect, L._("need_update_game"), wrongVersionMessage);
		GUI.DrawTexture(arrRect, Loader.GetTexture("arr_"), ScaleMode.StretchToFill);

		if (GUI.Button(buttonRect, L._("open_market"), new GUIStyle("green_button") { padding = new RectOffset(0, 0, GUIPlus.FontSizeNormal / 5, 0) }))
		{
			Application.OpenURL("market://details?id=" + Constants.PacketName);
			Application.Quit();
		}
	}

	private void DrawServerStoppedMessage()
	{
		GUIStyle serverStoppedMessage = new GUIStyle("center") { wordWrap = true };
		serverStoppedMessage.normal.textColor = Color.black;
		serverStoppedMessage.padding = GUIPlus.GetOffset(Screen.height * 0.02f);
		serverStoppedMessage.normal.background = Loader.GetTexture("assistant_text_bg");
		serverStoppedMessage.border = new RectOffset(3, 3, 3, 3);

		float arrWidth = Screen.height * 0.05f;

		Rect assistantRect = new Rect(Screen.width * 0.5f + Screen.height * 0.3f, Screen.height * 0.4f, Screen.height * 0.3f, Screen.height * 0.6f);
		Rect messageRect = GUIPlus.GetCenterRect(Screen.height * 0.6f, Screen.height * 0.2f);
		Rect arrRect = new Rect(messageRect.xMax - 2, messageRect.center.y - arrWidth * 0.5f, arrWidth, arrWidth);

		GUI.DrawTexture(assistantRect, Loader.GetTexture("assistant_"), ScaleMode.ScaleToFit);

		GUI.Label(messageRect, L._("server_in_maintenance"), serverStoppedMessage);
		GUI.DrawTexture(arrRect, Loader.GetTexture("arr_"), ScaleMode.StretchToFill);
	}

	private void OnDisable()
	{
		if (Client.Instance != null)
		{
			Client.Instance.Disconnect();
		}
	}

	/// <summary>
	/// Only ServerInfos whose Ping was created were added to infos, so only those are disposed.
	/// </summary>
	private void OnDestroy()
	{
		foreach (ServerInfo info in infos)
		{
			info.Dispose();
		}
	}

	private void DrawRegistration()
	{
		float boxHeight = Screen.height * 0.7f;
		float distanceFromLine = Screen.height * 0.05f;
		
		GUILayout.BeginArea(GUIPlus.GetCenterRect(boxHeight, Screen.height));
		GUILayout.FlexibleSpace();

		GUIStyle registrationBackgroundBox = new GUIStyle("tabs") { padding = GUIPlus.GetOffset(distanceFromLine) };
		registrationBackgroundBox.padding.top = 0;
		registrationBackgroundBox.padding.bottom = 0;
		GUILayout.BeginVertical(registrationBackgroundBox);

		if (statusName == StatusEnum.ok || statusName == StatusEnum.loading || statusName == StatusEnum.init)
		{
			GUILayout.Label(string.Empty, "small", GUILayout.Height(distanceFromLine));
		}
		else
		{
			GUILayout.Label(L._("name_is_already_used"), "small", GUILayout.Height(distanceFromLine));
		}

		GUI.SetNextControlName("input_name");
		// Caps input at 16 characters. Validation runs only when the text changed, so the stored
		// name always holds the normalized form.
		string text = GUILayout.TextField(playerName, 16, GUILayout.Height(distanceFromLine * 2));
		if (playerName != text)
		{
			playerName = NameValidation(text);
		}

		if (playerName == string.Empty)
		{
			// Placeholder text is drawn over the text field's rectangle while the name is empty.
			GUI.Label(GUILayoutUtility.GetLastRect(), "<color=#aaa>" + L._("choose_name") + "</color>", "center");
		}

		GUILayout.Space(distanceFromLine * 0.7f);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();

		GUI.enabled = (statusName == StatusEnum.ok && playerName == checkedName);
		if (GUISound.Button(L._("register"), "green_button", GUILayout.Height(distanceFromLine * 1.5f), GUILayout.Width(distanceFromLine * 5)))
		{
			// Setting loading shows the spinner and disables this button until a new status
			// arrives.
			statusName = StatusEnum.loading;
			StartCoroutine(RegisterCoroutine());
		}
		GUI.enabled = true;

		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Space(distanceFromLine * 0.7f);

		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
		GUILayout.EndArea();
	}
	
	private IEnumerator CheckNameCoroutine()
	{
		yield return StartCoroutine(WebClient.CheckNickname(checkedName.Trim(), delegate(int result)
		{
			statusName = (StatusEnum)result;
		}));
	}
	
	private IEnumerator RegisterCoroutine()
	{
		yield return StartCoroutine(WebClient.Register(CheckedNameTrimmed, delegate(RequestStatusEnum result)
		{
			// Both status_ok and status_error rerun LoginCoroutine, which resets loginStatus to
			// Logging and logs in with the new account. Any other result shows the error.
			if (result == RequestStatusEnum.status_ok || result == RequestStatusEnum.status_error)
			{
				StartCoroutine(LoginCoroutine());
				AnalyticsManager.Instance.LogEvent("firstlaunch", "launchapp", "register");
			}
			else
			{
				errorMessage = L._("error_message");
			}
		}));
	}

	private void OnGetAccountInfo(XmlNode node)
	{
		if (node != null)
		{
			Debug.Log("OnGetAccountInfo recived");
			restoreWindow.Load(node);
			// One account: the device is rebound to the cloud UID, and cloudSavesLoading is
			// cleared in OnChangeDevice. Two accounts: the chooser in OnGUI opens. Any other count
			// just ends the wait.
			if (restoreWindow.AccountCount == 1)
			{
				WebClient.ChangeDevice(PluginManager.Instance.CloudData[0], OnChangeDevice);
			}
			else if (restoreWindow.AccountCount == 2)
			{
				restoreWindow.IsReady = false;
				cloudSavesLoading = false;
			}
			else
			{
				cloudSavesLoading = false;
			}
		}
		else
		{
			errorMessage = L._("error_message");
			cloudSavesLoading = false;
		}
	}

	private void OnChangeDevice(bool success)
	{
		cloudSavesLoading = false;
	}

	private IEnumerator LoginCoroutine()
	{
		loginStatus = LoginStatusEnum.Logging;

		float time = 0;
		// Polls every 0.5s. After the 7th poll (3.5s > 3) it forces GpgReady so login never waits
		// on the plugin for longer than that.
		while (!PluginManager.Instance.GpgReady)
		{
			yield return new WaitForSeconds(0.5f);
			time += 0.5f;

			if (time > 3f)
			{
				PluginManager.Instance.GpgReady = true;
				cloudSavesLoading = false;
			}
		}

		// Cloud key 0 holds a UID. If it differs from the local one, account info for both UIDs is
		// fetched, and the wait below holds login until OnGetAccountInfo resolves it.
		if (PluginManager.Instance.CloudData.ContainsKey(0))
		{
			if (PluginManager.Instance.CloudData[0] != WebClient.GetUID())
			{
				Debug.Log("Cloud UID not mach!");
				cloudSavesLoading = true;

				string[] keys = new string[2] { PluginManager.Instance.CloudData[0], WebClient.GetUID() };
				WebClient.GetAccountInfo(keys, OnGetAccountInfo);
			}
			else
			{
				Debug.Log("Cloud UID is equal");
			}
		}

		while(!restoreWindow.IsReady || cloudSavesLoading)
		{
			yield return new WaitForSeconds(0.5f);
		}

		// Result codes: 0 logged in, 1 unknown account, 2 banned, 3 wrong version, 4 server
		// stopped. Any other code is a generic error.
		yield return StartCoroutine(WebClient.Login(delegate(int result)
		{
			if (result == 0)
			{
				if (needDeleteAccount)
				{
					WebClient.DeleteAccount(() => Application.LoadLevel("login"));
				}

				if (!PluginManager.Instance.IsNeedConnect())
				{
					PluginManager.Instance.SetCloudData();
				}

				loginStatus = LoginStatusEnum.GettingData;
				
				WebClient.RequestData(OnRequestDataSuccess);
				
				// The developer payload is the lowercase hex MD5 (32 characters) of the account
				// hash joined with a decrypted constant.
				string info = WebClient.Instance.Hash + Crypt.Decrypt(Constants.hash1);
				MD5 md5Hasher = MD5.Create();
				byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(info));
				
				StringBuilder sBuilder = new StringBuilder();
				for (int i = 0; i < data.Length; i++)
				{
					sBuilder.Append(data[i].ToString("x2"));
				}
				IAP.developerPayload = sBuilder.ToString();
			}
			else if (result == 1)
			{
				// An unknown account that has a cloud UID is rebound to that UID and the scene
				// reloads. On failure the cloud data is cleared, so the reload goes to
				// registration instead.
				if (PluginManager.Instance.CloudData.ContainsKey(0))
				{
					WebClient.ChangeDevice(PluginManager.Instance.CloudData[0], delegate(bool successs)
					{
						if (!successs)
						{
							PluginManager.Instance.ClearCloudData();
							errorMessage = string.Empty;
						}
						Application.LoadLevel("login");
					});
				}
				else
				{
					loginStatus = LoginStatusEnum.Registering;

					// Stores the first-launch time once, so the "start" analytics event fires only
					// on the first launch.
					if (!PlayerPrefs.HasKey("first_launch"))
					{
						PlayerPrefs.SetString("first_launch", DateTime.Now.ToString());
						PlayerPrefs.Save();

						AnalyticsManager.Instance.LogEvent("firstlaunch", "launchapp", "start");
					}
				}
			}
			else if (result == 2)
			{
				loginStatus = LoginStatusEnum.Error;
				errorMessage = L._("ban");
			}
			else if (result == 3)
			{
				loginStatus = LoginStatusEnum.WrongVersion;
			}
			else if (result == 4)
			{
				loginStatus = LoginStatusEnum.ServerStopped;
			}
			else
			{
				loginStatus = LoginStatusEnum.Error;
				errorMessage = L._("error_message");
			}
		}));
	}

	private void OnRequestDataSuccess(bool success)
	{
		if (success)
		{
			// Done is what lets Update begin connecting. Failure only sets the error message and
			// leaves the stage at GettingData.
			loginStatus = LoginStatusEnum.Done;
		}
		else
		{
			errorMessage = L._("error_message");
		}
	}

	private void OnRequestStuffSuccess(bool success)
	{
		if (!success)
		{
			errorMessage = L._("error_message");
		}
	}
	
	private IEnumerator PingAllServers()
	{
		Stopwatch pingWatch = new Stopwatch();
		// One ServerInfo per Photon region. If creating its Ping throws, the region is logged and
		// skipped, so infos can hold fewer entries than there are regions.
		foreach (Client.PhotonRegionEnum region in Client.PhotonRegions)
		{
			ServerInfo info = new ServerInfo(Constants.serverHostsName[(int)region], region);
			pingWatch.Reset();
			pingWatch.Start();
			
			try
			{
				Ping ping = new Ping(WebClient.Instance.Hosts[(int)region]);
				info.ping = ping;
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
				continue;
			}
			
			infos.Add(info);
		}
		
		// Waits frame by frame until every ping has finished.
		while (infos.Any(info => info.ping == null || !info.ping.isDone))
		{
			yield return new WaitForEndOfFrame();
		}
		
		foreach (ServerInfo info in infos)
		{
			info.latency = info.ping.time;
			info.ping = null;
		}
		
		// Keeps servers with positive latency, sorted fastest first, then takes the Europe entry.
		// bestServer is the Europe server if its ping returned a positive time, otherwise null,
		// and Update will not connect while it is null.
		bestServer = infos.Where(o => o.latency > 0).OrderBy(o => o.latency).FirstOrDefault(o => o.region == Client.PhotonRegionEnum.Europe);
	}
}
