/*
 * Lets the player choose at login between two accounts read from an XML node. Load parses each
 * child into an AccountInfo, finds the most recently used login and reads this device's login.
 * Draw then lays out two cards side by side. Picking the device's own account sets cloud data at
 * once. Picking the other first moves it to this device, and on success sets cloud data and
 * reloads the login scene. Either path sets IsReady, and Update turns that into closing the
 * window.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Linq;

public class RestoreDataWindow : Window
{
    /// <summary>
    /// Starts true, so Update closes the window on its first frame unless a caller sets it to false
    /// after creating it.
    /// </summary>
    public bool IsReady = true;

    public int AccountCount 
    { 
        get
        {
            return accounts.Count;
        } 
    }

    struct AccountInfo
    {
        public string accountName;
        public string accountLogin;
        public int accountLevel;
        public int accountSoft;
        public int accountHard;
        public DateTime accountLoginDate;
    }

    /// <summary>
    /// Load replaces this list. Drawing reads indices 0 and 1, so it needs at least two entries.
    /// </summary>
    List<AccountInfo> accounts = new List<AccountInfo>();
    /// <summary>
    /// Login of the account with the latest login date; its card is drawn in green.
    /// </summary>
    string lastDateLogin;
    string localLogin;

    Texture2D underLine;

    public void Load(XmlNode node)
    {
        accounts = new List<AccountInfo>();
        foreach (XmlNode acc in node.ChildNodes)
        {
            var info = new AccountInfo();
            info.accountName = acc.InnerText;
            info.accountLevel = Helper.GetAttrInt(acc, "level", 0);
            info.accountSoft = Helper.GetAttrInt(acc, "soft_currency", 0);
            info.accountHard = Helper.GetAttrInt(acc, "hard_currency", 0);
            var date = Helper.ParseUTCDate(Helper.GetAttrStr(acc, "last_login", string.Empty));
            info.accountLoginDate = date.ToLocalTime();
            info.accountLogin = Helper.GetAttrStr(acc, "login", string.Empty);
            accounts.Add(info);
            Debug.Log(info.accountName + " " + info.accountLogin);
        }
        // Load needs at least one account node, or First has nothing to return. On equal dates the
        // earlier node wins, because OrderByDescending keeps the original order of ties.
        lastDateLogin = accounts.OrderByDescending(o => o.accountLoginDate).First().accountLogin;
        localLogin = WebClient.GetUID();
        underLine = Loader.GetTexture("cs_underline");
    }

    public override void Draw()
    {
        base.Draw();
        DrawInLoginScene(pos);
    }

    public override void Update()
    {
        base.Update();
        if (IsReady)
        {
            CloseWindow();
        }
    }

    public void DrawInLoginScene(Rect pos)
    {
        // Example with Screen.height 1000: the cards are 500 square with a 70 gap and the bottom
        // band is 200 tall. The left card starts at half the window width minus 535 and the right
        // one at half plus 35. Both are centred vertically above the band.
        var cardWidth = Screen.height * 0.5f;
        var cardHeight = Screen.height * 0.5f;
        var cardOffset = Screen.height * 0.07f;

        var buttonHeight = Screen.height * 0.2f;

        var labelRect = new Rect(pos.x, pos.yMax - buttonHeight, pos.width, buttonHeight);
        var windowRect = new Rect(pos.x, pos.y, pos.width, pos.height - buttonHeight);

        // The header fills the space above the cards, which is half of what the card height leaves
        // of the window area.
        var headerRect = new Rect(pos.x, pos.y, pos.width, (windowRect.height - cardHeight)/2);

        GUI.Box(labelRect, string.Empty, "dark");
        GUI.DrawTexture(new Rect(pos.x, labelRect.y, pos.width, Screen.height*0.005f), Loader.GetTexture("Shop/blue_line"));
        GUI.Label(labelRect, L._("cs_description"), "center");
        GUI.Label(headerRect, L._("cs_title"), "center");
        var cardAccRect = new Rect(windowRect.width*0.5f - cardWidth - cardOffset*0.5f, windowRect.center.y - cardHeight*0.5f, cardWidth, cardHeight);
        var cardRestoreRect = new Rect(windowRect.width * 0.5f + cardOffset * 0.5f, windowRect.center.y - cardHeight * 0.5f, cardWidth, cardHeight);

        DrawCard(cardAccRect, accounts[0], accounts[0].accountLogin == localLogin, accounts[0].accountLogin == lastDateLogin);
        DrawCard(cardRestoreRect, accounts[1], accounts[1].accountLogin == localLogin, accounts[1].accountLogin == lastDateLogin);
    }

    private void DrawCard(Rect pos, AccountInfo info, bool isLocal, bool isNew)
    {
        var bg = new GUIStyle(isNew ? "green_box" : "round_box");
        bg.padding = GUIPlus.GetOffset(pos.height*0.1f);
        GUILayout.BeginArea(pos, string.Empty, bg);

        DrawLine(L._("cs_name"), info.accountName, pos.width);
        DrawLine(L._("cs_date"), info.accountLoginDate.ToString("dd.MM.yyyy"), pos.width);
        DrawLine(L._("cs_level"), info.accountLevel.ToString(), pos.width);
        DrawLine(L._("cs_hard"), info.accountHard.ToString(), pos.width);
        DrawLine(L._("cs_soft"), info.accountSoft.ToString(), pos.width);

        GUILayout.Space(pos.height*0.1f);

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        if (GUILayout.Button(L._(isLocal ? "cs_local" : "cs_online"), isNew ? "green_button" : "blue_button", GUILayout.Width(pos.width*0.5f)))
        {
            // An account from another device is first bound to this one. If the server reports
            // failure, nothing changes and the window stays open.
            if (!isLocal)
            {
                WebClient.ChangeDevice(info.accountLogin, (success) =>
                {
                    if (success)
                    {
                        PluginManager.Instance.SetCloudData();
                        IsReady = true;
                        if (Application.loadedLevelName != "login")
                        {
                            Application.LoadLevel("login");
                        }
                    }
                });
            }
            else
            {
                PluginManager.Instance.SetCloudData();
                IsReady = true;
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }

    private void DrawLine(string name, string value, float width)
    {
        GUILayout.BeginHorizontal();
            // The name column takes 40% of the card width, and the value fills the rest,
            // right-aligned.
            GUILayout.Label(name, "left", GUILayout.Width(width*0.4f));
            GUILayout.Label(value, "right");
        GUILayout.EndHorizontal();
        var lastRect = GUILayoutUtility.GetLastRect();
        // Lays a 3-pixel underline along the bottom edge of the row just drawn.
        GUI.DrawTexture(new Rect(lastRect.x, lastRect.yMax - 3, lastRect.width, 3), underLine);
    }
}
