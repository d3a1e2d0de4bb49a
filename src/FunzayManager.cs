using System.Collections.Generic;
using UnityEngine;
using PelraRel;

/// <summary>
/// The game's wrapper around the Funzay overlay: player level, offers, support, and whether the
/// overlay is on screen.
/// </summary>
public class FunzayManager : MonoBehaviour, IFzObserver, IFzProvider
{
    public static FunzayManager Instance;

    /// <summary>
    /// True while the overlay or one of its offers is open; GUIManager takes no input meanwhile.
    /// </summary>
    public bool isFunzayShown;

    void Awake()
    {
        Instance = this;
        Funzay.AddObserver(this);
    }

    public void SetPlayerLevel(int level)
    {
        Funzay.SetPlayerInfo(level, LocalAccount.Instance.Name, 0);
    }

    public void SetOffersAllowed(bool allowed)
    {
        Funzay.SetNotificationsAllowed(allowed);
    }

    public void ShowSupport()
    {
        Funzay.ShowFunzay();
    }

    #region IFzObserver

    public void onHide()
    {
        isFunzayShown = false;
    }

    public void onShow()
    {
        isFunzayShown = true;
    }

    public void onOfferHide()
    {
        isFunzayShown = false;
    }

    public void onOfferShow()
    {
        isFunzayShown = true;
    }

    public void onUserReward(string currency, int amount)
    {
        Debug.Log("Funzay reward " + amount + " " + currency);
    }

    public void newsCountChange(int newsCount)
    {
    }

    public void executeCommand(string command, List<object> args)
    {
        Debug.Log("Funzay command " + command);
    }

    #endregion

    #region IFzProvider

    public int getPlayerLevel()
    {
        return WebClient.Instance.CharacterData.Level;
    }

    public string getVersion()
    {
        return Constants.buildVersion.ToString();
    }

    public string getSupportId()
    {
        return WebClient.Instance.CharacterData.SupportId;
    }

    public string getSupportExtra()
    {
        return null;
    }

    #endregion
}
