/*
 * Holds the local player's account as a lazily created singleton and ends each match. EndGame
 * stops the current game's weapon and armor timers, reports the best gun score, and updates win
 * and game counts. It also keeps a string of recent results in player prefs, which CanGetTrial
 * reads to decide whether a trial is offered. Facebook friends are loaded by sending their ids to
 * the web client and adding each account the callback returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

class LocalAccount : AccountInfo
{
    private static LocalAccount inst;
    private LocalAccount(string name) : base(name) { }
    const int countLastGame = 17;
    const int countPlacesLen = 3;

    /// <summary>
    /// Created on first access with an empty name. Init must be called before CurrentGame, Friends
    /// or LastReports are used, because only Init assigns them.
    /// </summary>
    public static LocalAccount Instance
    {
        get 
        {
            if (inst == null)
                inst = new LocalAccount(string.Empty);
            return inst;
        }
    }

    #region data

    public List<AccountInfo> GameBanList { get; private set; }
    public List<AccountInfo> Friends { get; private set; }
    public List<string> LastReports { get; set; }
    public LastGameInfo CurrentGame { get; set; }
    public bool isWinner { get; set; }

    public string SharingImageUrl { get; set; }

    public bool AutoShareFacebook { get; set; }

    public void Init()
    {
        LastReports = new List<string>();
        CurrentGame = new LastGameInfo();
        Friends = new List<AccountInfo>();

        // When no value is saved, auto-sharing is on by default, but off when Options.IsServerTest
        // is set.
        AutoShareFacebook = PlayerPrefs.GetInt("AutoShareFacebook", Options.IsServerTest ? 0 : 1) == 1;
    }

    public void GetFreiendsFromFB()
    {
        Debug.Log("FacebookPlugin.Instance.Friends.Count " + FacebookPlugin.Instance.Friends.Count);
        if (FacebookPlugin.Instance.Friends.Count > 0)
        {
            var o = new System.Text.StringBuilder();
            foreach (var item in FacebookPlugin.Instance.Friends)
            {
                o.Append(string.Format("{0},", item.Id));
            }
            // Builds a comma-separated id list and drops the trailing comma. For example, ids a
            // and b give "a,b," and then "a,b". The count check above makes sure there is at least
            // one id, so Remove always has a character to drop.
            string users = o.ToString().Remove(o.ToString().Length - 1);

            WebClient.GetFriends(users, LoadFriendsAccounts);
        }
    }

    /// <summary>
    /// Callback for WebClient.GetFriends. Each returned account is linked to its Facebook friend
    /// record by FacebookId and appended to Friends without removing any earlier entries.
    /// </summary>
    private void LoadFriendsAccounts(List<AccountInfo> list)
    {
        foreach (var item in list)
        {
            item.FacebookAccount = FacebookPlugin.Instance.GetFriend(item.FacebookId);
            Friends.Add(item);
        }
    }

    public void EndGame(bool isWinner, bool isNewLevel)
    {
        this.isWinner = isWinner;
        // Timers are stopped before the tutorial check, so usage time is banked even for tutorial
        // matches.
        CurrentGame.StopUseWeapon();
        CurrentGame.StopUseArmors();

        // During the tutorial nothing is reported or counted: no analytics, no win or game
        // increment, and no change to combat_serial.
        if (GUIManager.Instance.Tutorial.State != TutorialMain.StateEnum.None)
        {
            return;
        }

        var stat = CurrentGame.GetBestGunStat();
        if (stat.Key != string.Empty)
        {
            AnalyticsManager.Instance.LogGA("weapon_stat:" + stat.Key, stat.Value);
        }

        if (isWinner)
            WebClient.Instance.CharacterData.ProfileInfo.Wins++;

        WebClient.Instance.CharacterData.ProfileInfo.Games++;


        // combat_serial holds one character per match since the last level-up, "1" for a win and
        // "0" for a loss. Reaching a new level clears it.
        if (isNewLevel)
        {
            PlayerPrefs.DeleteKey("combat_serial");
            PlayerPrefs.Save();
        }
        else
        {
            string val = PlayerPrefs.GetString("combat_serial", string.Empty);
            val += isWinner ? "1" : "0";
            PlayerPrefs.SetString("combat_serial", val);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Returns true only when enough matches have been played since the last level-up and the
    /// latest one was a loss. The number needed is floor(level * 0.35) + 1. For example, level 10
    /// needs 4 results, so "0110" fails and "1100" passes.
    /// </summary>
    public bool CanGetTrial()
    {
        string val = PlayerPrefs.GetString("combat_serial", string.Empty);
        int requireLength = (int)(WebClient.Instance.CharacterData.Level * 0.35f) + 1;
        if (val.Length >= requireLength)
            return val.Last() == '0';
        return false;
    }

    #endregion
}
