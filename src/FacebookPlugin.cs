using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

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
        if (OnLoginAction != null)
            OnLoginAction();
        OnLoginAction = null;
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
