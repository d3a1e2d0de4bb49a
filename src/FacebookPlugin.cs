using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Facebook.MiniJSON;

/// <summary>
/// The game's wrapper around the Facebook SDK: login state, friends, invites, sharing and app events.
/// </summary>
public class FacebookPlugin
{
    private const string permissions = "public_profile,email,user_friends";

    private static FacebookPlugin instance;

    /// <summary>
    /// Created on first use, so PluginManager.Init can call Init without creating it.
    /// </summary>
    public static FacebookPlugin Instance
    {
        get
        {
            if (instance == null)
                instance = new FacebookPlugin();
            return instance;
        }
    }

    private FacebookPlugin()
    {
        Friends = new List<FBPlayerInfo>();
    }

    public List<FBPlayerInfo> Friends { get; private set; }

    /// <summary>
    /// Run once after the next successful login, then cleared.
    /// </summary>
    public Action OnLoginAction { get; set; }

    public bool isLogined
    {
        get { return FB.IsLoggedIn; }
    }

    public void Init()
    {
        FB.Init(OnInitComplete);
    }

    private void OnInitComplete()
    {
        Debug.Log("FB init, logged in: " + FB.IsLoggedIn);
    }

    public void Login()
    {
        FB.Login(permissions, OnLoginComplete);
    }

    private void OnLoginComplete(FBResult result)
    {
        if (!FB.IsLoggedIn)
        {
            Debug.Log("FB login cancelled");
            return;
        }
        Attach(FB.UserId);
        FB.API("/me/friends", OnFriendsLoaded);
        if (OnLoginAction != null)
            OnLoginAction();
        OnLoginAction = null;
    }

    /// <summary>
    /// The server pays social_attach_reward when it attaches the account's first id; the client
    /// shows the same reward at once and drops the connect mission.
    /// </summary>
    private void Attach(string id)
    {
        CharacterData data = WebClient.Instance.CharacterData;
        if (string.IsNullOrEmpty(data.ProfileInfo.FacebookId))
        {
            data.Currency[CurrencyEnum.Hard] += Constants.SocialAttachReward;
            MissionManager.Instance.rewardHardToShow = Constants.SocialAttachReward;
            MissionManager.Instance.RemoveFBMission();
        }
        data.ProfileInfo.FacebookId = id;
        WebClient.AttachFacebook(id);
    }

    private void OnFriendsLoaded(FBResult result)
    {
        Friends.Clear();
        foreach (Dictionary<string, object> friend in (List<object>)((Dictionary<string, object>)Json.Deserialize(result.Text))["data"])
            Friends.Add(new FBPlayerInfo { Id = (string)friend["id"] });
        LocalAccount.Instance.Friends.Clear();
        LocalAccount.Instance.GetFreiendsFromFB();
    }

    public void Logout()
    {
        FB.Logout();
        Friends.Clear();
    }

    /// <summary>
    /// Never null: an unknown id gives an empty record, since the profile draws its picture.
    /// </summary>
    public FBPlayerInfo GetFriend(string facebookId)
    {
        return Friends.FirstOrDefault(o => o.Id == facebookId) ?? new FBPlayerInfo { Id = facebookId };
    }

    public void InviteFriends(string message, string title)
    {
        FB.AppRequest(message, title);
    }

    public void Share(string imageUrl)
    {
        FB.Feed(imageUrl);
    }

    public void LogEvent(string name, float valueToSum, Dictionary<string, object> parameters = null)
    {
        FB.LogAppEvent(name, valueToSum, parameters);
    }
}
