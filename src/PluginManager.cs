/*
 * Builds one persistent object that holds the game's service components, and wraps Play Games
 * sign-in, cloud data, achievements, leaderboards and Android device identifiers. Init creates it
 * once; Awake prepares CloudData as soon as the component is added, Start subscribes to the
 * plugin's events and OnDestroy unsubscribes them. Account actions that need sign-in store a retry
 * in onAuthAction and start authentication, and OnAuthSuccess runs that retry once before
 * requesting cloud keys 0 and 1. GpgReady turns true on the first cloud load result or on a failed
 * sign-in.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;


/// <summary>
/// Объединяет в себе модули: GPGManager, Chartboost
/// </summary>
public class PluginManager : MonoBehaviour
{
    public static void Init()
    {
        // A second call does nothing, so the components below are added only once.
        if (Instance != null) return;
        
        var go = new GameObject("PluginManager");
        // DontDestroyOnLoad keeps this object and every component added below across scene loads.
        DontDestroyOnLoad(go);

        go.AddComponent<Logger>();
        // Adding the component runs its Awake at once, so CloudData exists before the later calls
        // here.
        Instance = go.AddComponent<PluginManager>();
        IAPManager.Init();
        go.AddComponent<TouchHelper>();
        MissionManager.Init();
        go.AddComponent<Fps>();
        go.AddComponent<WebClient>();
        go.AddComponent<Flurry>();
        go.AddComponent<AnalyticsManager>();
        go.AddComponent<ChartboostSDK.Chartboost>();
        go.AddComponent<TutorialAssistant>();
        go.AddComponent<TimeManager>();
        go.AddComponent<PhotonProxy>();
        go.AddComponent<NpcManager>();
        go.AddComponent<PhotonChat>();
        go.AddComponent<TeamInviteManager>();

        FacebookPlugin.Instance.Init();
    }

    private void Update()
    {
        // Mutes all audio whenever the sound option is off, checked each frame.
        AudioListener.pause = !Options.Sound;
    }

    public void InitFunzay()
    {
        if (funzay == null)
            funzay = gameObject.AddComponent<FunzayManager>();
    }

    public static PluginManager Instance = null;

    /// <summary>
    /// Only one pending action is kept; a later call that needs sign-in replaces it.
    /// </summary>
    private System.Action onAuthAction;
    private FunzayManager funzay;

    public Dictionary<int, string> CloudData;

    public bool GpgReady;

            #region Здесь будут происходить события

    private void OnLoadCloudDataFail(string data)
    {
        print("LoadCloudDataFail: " + data);
        // A failed load still sets the flag, so GpgReady turns true whether loading succeeds or
        // not.
        GpgReady = true;
    }

    private void OnLoadCloudDataSuccess(int key, string data)
    {
        print("LoadCloudDataSuccess: " + key + " : " + data);

        // The indexer adds or overwrites the key; both keys are requested after sign-in, and the
        // first answer already sets GpgReady.
        CloudData[key] = data;
        GpgReady = true;
    }

    private void OnAuthSuccess(string data)
    {
        Debug.Log("OnGPGManagerAuth success");
        // The stored action runs once and is cleared; ShowAchievements and ShowLeaderboards use it
        // to resume after sign-in.
        if (onAuthAction != null)
            onAuthAction();

        onAuthAction = null;
        Achievements.Init();

        PlayGameServices.loadCloudDataForKey(0, true);
        PlayGameServices.loadCloudDataForKey(1, true);
    }

    public void SetCloudData()
    {
        Debug.Log("Set cloud data");
        // Clears the local copy and both remote slots first, then writes the UID to slot 0 and the
        // device model to slot 1; CloudData is not refilled here.
        ClearCloudData();        
        PlayGameServices.setStateData(WebClient.GetUID(), 0);
        PlayGameServices.setStateData(SystemInfo.deviceModel.ToString(), 1);
    }

    public void ClearCloudData()
    {
        Debug.Log("Clear cloud data");
        CloudData.Clear();
        PlayGameServices.deleteCloudDataForKey(0, false);
        PlayGameServices.deleteCloudDataForKey(1, false);
    }

    private void OnAuthFail (string data)
    {
        Debug.Log("OnGPGManagerAuth fail \r\n" + data);
        GpgReady = true;
    }

    #endregion

            #region Регистрация обработчиков событий

    void Awake()
    {
        GpgReady = false;
        CloudData = new Dictionary<int, string>();	
    }

    /// <summary>
    /// Это сообщение вызывается один раз для всех активных скриптов при первом запуске.
    /// </summary>
    private void Start ()
    {
        // Subscribed in Start and removed in OnDestroy, so the static events keep no handler for a
        // destroyed manager.
        GPGManager.loadCloudDataForKeyFailedEvent += OnLoadCloudDataFail;
        GPGManager.loadCloudDataForKeySucceededEvent += OnLoadCloudDataSuccess;
        GPGManager.authenticationSucceededEvent += OnAuthSuccess;
        GPGManager.authenticationFailedEvent += OnAuthFail;
        PlayGameServices.enableDebugLog(true);
    }

    #endregion

            #region Отключение событий

    void OnDestroy()
    {
        GPGManager.loadCloudDataForKeyFailedEvent -= OnLoadCloudDataFail;
        GPGManager.loadCloudDataForKeySucceededEvent -= OnLoadCloudDataSuccess;
        GPGManager.authenticationSucceededEvent -= OnAuthSuccess;
        GPGManager.authenticationFailedEvent -= OnAuthFail;
    }

    #endregion

        #region GETTERS

    public string GetAdvertisingIDAndroid()
    {
        // Stays empty when the user limits ad tracking or when any Java call throws, in which case
        // the error is logged.
        string result = string.Empty;

        try
        {
            AndroidJavaClass Unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = Unity.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaClass AdvertisingIdClient = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
            AndroidJavaObject adInfo = AdvertisingIdClient.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);

            bool isLimitAdTrackingEnabled = adInfo.Call<bool>("isLimitAdTrackingEnabled"); // limit tracking to true, or false

            if (!isLimitAdTrackingEnabled)
                result = adInfo.Call<String>("getId").ToString(); // Id of Advertising	
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message);
        }

        return result;
    }

    private string GetMacAddress()
    {
        string macAddr = string.Empty;

        AndroidJavaObject wifiManager;
        using (AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"))
        {
            wifiManager = activity.Call<AndroidJavaObject>("getSystemService", "wifi");
        }

        // There is no exception handling here, so a failed Java call propagates to the caller.
        macAddr = wifiManager.Call<AndroidJavaObject>("getConnectionInfo").Call<string>("getMacAddress");

        return macAddr;
    }

    public string GetAndroidDeviceID()
    {
        AndroidJavaClass Unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = Unity.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
        AndroidJavaClass settingsSecure = new AndroidJavaClass("android.provider.Settings$Secure");
        // Reads the secure setting android_id through the content resolver of the current Unity
        // activity.
        return settingsSecure.CallStatic<string>("getString", contentResolver, "android_id");
    }

    public string GetOdin ()
    {
        // Returns the device ID as its SHA-1 hex digest rather than raw.
        return Sha1Sum(GetAndroidDeviceID());
    }

    private string Sha1Sum(string strToEncrypt)
    {
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        SHA1 sha1 = new SHA1CryptoServiceProvider();
        byte[] hashBytes = sha1.ComputeHash(bytes);

        // Convert the hash bytes to a string (base 16)
        string hashString = "";

        for (int i = 0; i < hashBytes.Length; i++)
        {
            // Each byte becomes two lowercase hex digits, 0x0a giving "0a", so the 20-byte digest
            // yields 40 characters.
            hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }
#endregion


#region Управления аккаунтом

    public bool IsNeedConnect()
    {
        return !PlayGameServices.isSignedIn();
    }

    public void ShowAchievements()
    {
        if (IsNeedConnect())
        {
            // When not signed in, this call stores itself as the retry and starts sign-in instead
            // of showing the list.
            onAuthAction = () =>
            {
                this.ShowAchievements();
            };

            PlayGameServices.authenticate();
        }
        else
        {
            PlayGameServices.showAchievements();
        }
    }

    public void AuthPlayGameServices()
    {
        if (IsNeedConnect())
        {
            PlayGameServices.authenticate();
        }
    }

    public void ShowLeaderboards(string key = "")
    {
        if (IsNeedConnect())
        {
            // The retry calls back with an empty key.
            onAuthAction = () =>
            {
                this.ShowLeaderboards(string.Empty);
            };

            PlayGameServices.authenticate();
        }
        else
        {
            PlayGameServices.showLeaderboards();
        }
    }

#endregion

    public void ReportScore(string key, int value)
    {
        // Scores and achievements are dropped, not queued, while the player is not signed in.
        if (PlayGameServices.isSignedIn())
        {
            PlayGameServices.submitScore(key, value);
        }
    }

    public void UnlockAchievement(string key)
    {
        if (PlayGameServices.isSignedIn())
        {
            PlayGameServices.unlockAchievement(key, true);
        }
    }

    public void IncrementAchievement(string key, int count, int max)
    {
        if (PlayGameServices.isSignedIn())
        {
            PlayGameServices.incrementAchievement(key, count);
        }
    }
    public string GetPlayerId()
    {
        // Empty string when not signed in.
        if (IsNeedConnect())
        {
            return string.Empty;
        }
        else
        {
            GPGPlayerInfo player = PlayGameServices.getLocalPlayerInfo();
            return player.playerId;
        }
    }
}
