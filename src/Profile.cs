/*
 * Draws a tabbed player-profile screen with Unity's immediate-mode GUI: own statistics, own league
 * with the solo ladder, the top-players list, and Facebook friends. Update rebuilds every layout
 * rectangle from the screen size and the current tab, and Draw reads them, so Update must run
 * before Draw. Draw routes to one tab method per frame. The list tabs share one scroll offset, one
 * selected row and one recorded scroll-view rectangle. Tapping a row opens a popup of actions, and
 * asking for a full profile swaps in a window once the response arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Profile {
    /// <summary>
    /// Base spacing in pixels, set by Update to 2% of screen height, so 20 px on a 1000 px-tall
    /// screen.
    /// </summary>
    private float padd;
    /// <summary>
    /// Background area. Update sets it to the left half of the screen on tab 0, to the full width
    /// minus the bottom strip on tab 3, and to the full width otherwise.
    /// </summary>
    private Rect mainPos;
    /// <summary>
    /// Bottom strip used only by the friends tab. Update resets it to a zero rect each frame, so
    /// Draw's width and height check paints it only on tab 3.
    /// </summary>
    private Rect infoPos;
    /// <summary>
    /// Whole screen below the top panel, the base that every other rect is derived from.
    /// </summary>
    private Rect pos;
    /// <summary>
    /// Area below the tab bar where the active tab lays out its content.
    /// </summary>
    private Rect contentPos;
    private Rect tabsPos;
    /// <summary>
    /// Absolute rect of the last scroll view drawn. Update checks it to decide whether a touch
    /// slide scrolls the list.
    /// </summary>
    private Rect teamScrollPos;
    /// <summary>
    /// Index into the four tab labels in Draw: 0 profile, 1 league, 2 top players, 3 friends.
    /// </summary>
    private int selectedTab;
    /// <summary>
    /// Scroll offset shared by all list tabs. It is reset on a tab change so one list's offset does
    /// not carry over to another.
    /// </summary>
    private Vector2 scroll;
    /// <summary>
    /// Rebuilt on every DrawPlayerLine call and read again inside that call for the icon's left
    /// padding.
    /// </summary>
    private GUIStyle rowStyle;

    public static Profile Instance { get; private set; }
    public static string p3 = "YOUR_PUBLIC_KEY_PART_3";
    /// <summary>
    /// Read through WebClient on every access, so it always reflects the character data loaded at
    /// that moment.
    /// </summary>
    private ProfileInfo info { get { return WebClient.Instance.CharacterData.ProfileInfo; } }

    public Profile() {

    }

    /// <summary>
    /// Replaces the shared instance with a fresh one, so the tab, scroll and selection all start
    /// from their defaults.
    /// </summary>
    public static void Init() {
        Instance = new Profile();
    }

    public void Draw() {
        // Background is drawn with the GUI manager's material before any widget, so everything
        // else sits on top of it.
        Graphics.DrawTexture(mainPos, Loader.GetTexture("0"), GUIManager.Instance.BackgroundMaterial);

        if (infoPos.width > 0 && infoPos.height > 0) {
            Graphics.DrawTexture(infoPos, Loader.GetTexture("0"), GUIManager.Instance.BackgroundMaterial);
            GUI.Box(infoPos, string.Empty, "dark");
            // Thin blue separator along the top edge of the friends strip, 0.5% of screen height
            // tall.
            GUI.DrawTexture(new Rect(pos.x, infoPos.y, pos.width, Screen.height * 0.005f), Loader.GetTexture("Shop/blue_line"), ScaleMode.StretchToFill);
        }

        string[] tabs = new string[] { L._("profile_my_profile"), L._("profile_my_league"), L._("profile_top_players"), L._("profile_friends") };
        int tab = GUI.Toolbar(tabsPos, selectedTab, tabs, "tabs");
        // A change of tab closes any open player popup and rewinds the scroll. Update still uses
        // the old tab's layout until its next run.
        if (tab != selectedTab) {
            selectedPlayer = null;
            scroll = Vector2.zero;
        }
        selectedTab = tab;

        switch (selectedTab) {
            case 0:
                DrawInfo();
                break;
            case 1:
                DrawSelfLeague();
                break;
            case 2:
                DrawTopPlayers();
                break;
            case 3:
                DrawFriends();
                break;
        }

        // Only the profile tab leaves the right part of the screen free. Its rect is handed over
        // as the rotate area and rotation is unlocked there; every other tab locks it.
        if (selectedTab == 0) {
            GUIManager.Instance.RotateRect = new Rect(mainPos.xMax, mainPos.y + tabsPos.height, Screen.width - mainPos.width, mainPos.height - tabsPos.height);
            GUIManager.Instance.LockRotate = false;
        }
        else {
            GUIManager.Instance.LockRotate = true;
        }
    }

    private void DrawInfo() {
        GUIStyle style = new GUIStyle();
        style.padding = GUIPlus.GetOffset(padd);
        GUILayout.BeginArea(contentPos, style);
        // The "0.0%" format multiplies by 100, so a WinPercent of 0.537 shows as "53.7%".
        DrawProfileRow(L._("profiler_percent"), info.WinPercent.ToString("0.0%"));
        DrawProfileRow(L._("profiler_games"), info.Games);
        DrawProfileRow(L._("profiler_wins"), info.Wins);
        DrawProfileRow(L._("profiler_kills"), info.Kills);
        DrawProfileRow(L._("profiler_deaths"), info.Deaths);
        DrawProfileRow(L._("profiler_assists"), info.Assists);
        DrawProfileRow(L._("profile_headshot"), info.Headshots);
        // The current ProfileInfo is passed as the LadderRow that DrawProfileLague expects.
        DrawProfileLague(info);
        GUILayout.EndArea();
    }

    private void DrawTopPlayers() {
        GUILayout.BeginArea(contentPos);
        scroll = GUILayout.BeginScrollView(scroll, false, false, GUIStyle.none, "scroll");
        foreach (var item in WebClient.Instance.TopPlayers) {
            // Top players show their ladder place and rating icon. The ref overload lets a tap set
            // selectedPlayer.
            DrawPlayerLine(item.Place, item, true, ref selectedPlayer, item.Rating.Icon);
            GUILayout.Space(Screen.height * 0.005f);
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndScrollView();
        // Layout rectangles are only final during Repaint, so the scroll view's rect is recorded
        // only then for Update's touch test.
        if (Event.current.type == EventType.Repaint) {
            teamScrollPos = GUIPlus.GetLastRectAbsolute();
        }
        GUILayout.EndArea();

        // The popup is drawn after EndArea, outside the content area. Closing it clears the
        // selection through the callback.
        if (selectedPlayer != null) {
            DrawSelectedRecord(selectedPlayer, () => selectedPlayer = null, true);
        }
    }

    private void DrawFriends() {
        // Invite/connect button rect, traced for a 1000 px screen: the strip is 200 px tall, so
        // height is 400 and the button is 100 px tall. It starts 380 px from the strip's right
        // edge, is 360 px wide and is vertically centred on the strip.
        float height = infoPos.height * 2;
        float buttonHeight = infoPos.height * 0.5f;
        float x = infoPos.xMax - height + padd;
        Vector2 p = infoPos.center;
        Rect r = new Rect(x, p.y - buttonHeight * 0.5f, height - padd * 2, buttonHeight);
        if (FacebookPlugin.Instance.isLogined) {
            GUILayout.BeginArea(contentPos);
            scroll = GUILayout.BeginScrollView(scroll, false, false, GUIStyle.none, "scroll");
            // The player's own row comes first with place 0, so no place number is drawn. The
            // Facebook picture and the rating icon are both passed as icons.
            DrawPlayerLine(0, info, true, ref selectedPlayer, info.FacebookAccount.Texture, info.Rating.Icon);
            // Friends follow, highest Elo first. Nulls among the icons are filtered out inside
            // DrawPlayerLine.
            foreach (var player in LocalAccount.Instance.Friends.OrderByDescending(o => o.Rating.Elo)) {
                DrawPlayerLine(0, player, true, ref selectedPlayer, player.FacebookAccount.Texture, player.Rating.Icon);
                GUILayout.Space(Screen.height * 0.005f);
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndScrollView();
            if (Event.current.type == EventType.Repaint) {
                teamScrollPos = GUIPlus.GetLastRectAbsolute();
            }
            GUILayout.EndArea();

            if (selectedPlayer != null) {
                DrawSelectedRecord(selectedPlayer, () => selectedPlayer = null, true);
            }

            GUIStyle style = new GUIStyle("center");
            style.padding = new RectOffset();
            // Top padding is a fifth of the style's font size. Left padding is 80% of the button
            // height, which pushes the label right inside the background texture.
            style.padding.top = style.fontSize / 5;
            style.padding.left = (int)(r.height * 0.8f);
            style.normal.background = Loader.GetTexture("Share/connect_f");
            style.active.background = Loader.GetTexture("Share/connect_f_");
            if (GUI.Button(r, L._("profile_invite_friends"), style)) {
                // The same localized string is passed for both arguments.
                FacebookPlugin.Instance.InviteFriends(L._("fb_invite_title"), L._("fb_invite_title"));
            }
        }
        else {
            GUIStyle style = new GUIStyle("center");
            style.wordWrap = true;
            style.normal.textColor = Color.black;
            style.padding = GUIPlus.GetOffset(Screen.height * 0.02f);
            style.normal.background = Loader.GetTexture("assistant_text_bg");
            style.border = new RectOffset(3, 3, 3, 3);

            float arrowSize = Screen.height * 0.05f;
            // When not logged in, an assistant picture sits left of centre, a wrapped message is
            // centred on screen, and an arrow is drawn just left of the message pointing at it.
            Rect assistRect = new Rect(Screen.width * 0.5f - Screen.height * 0.6f, Screen.height * 0.4f - infoPos.height, Screen.height * 0.3f, Screen.height * 0.6f);
            Rect labelRect = GUIPlus.GetCenterRect(Screen.height * 0.6f, Screen.height * 0.15f);
            Rect arrowRect = new Rect(labelRect.x - arrowSize + 2, labelRect.center.y - arrowSize * 0.5f, arrowSize, arrowSize);
            GUI.DrawTexture(assistRect, Loader.GetTexture("assistant"));
            GUI.Label(labelRect, L._("profile_sad_baba"), style);
            GUI.DrawTexture(arrowRect, Loader.GetTexture("arr"));

            style = new GUIStyle("center");
            style.padding = new RectOffset();
            style.padding.top = style.fontSize / 5;
            style.padding.left = (int)(r.height * 0.8f);
            style.normal.background = Loader.GetTexture("Share/not_connected_f");
            style.active.background = Loader.GetTexture("Share/not_connected_f_");
            if (GUI.Button(r, L._("profile_connect_to_fb"), style)) {
                FacebookPlugin.Instance.Login();
            }
        }
    }

    /// <summary>
    /// Two-column block 15% of screen height tall. The left column holds the rank icon and name,
    /// plus the team badge and name when a team exists. The right column is a fixed-width stack of
    /// the Elo icon and formatted Elo.
    /// </summary>
    public void DrawProfileLague(LadderRow pInfo) {
        float iconSize = Screen.height * 0.07f;
        GUIStyle leftStyle = new GUIStyle("left");
        leftStyle.wordWrap = false;
        leftStyle.richText = false;

        GUILayout.BeginHorizontal(GUILayout.Height(Screen.height * 0.15f));
        GUILayout.BeginVertical();
        GUILayout.BeginHorizontal();
        GUIPlus.DrawTexture(pInfo.Rating.Icon, iconSize);
        GUILayout.Label(pInfo.Rating.RankName, leftStyle);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        if (pInfo.Team.Exist) {
            GUILayout.BeginHorizontal();
            GUIPlus.DrawTexture(pInfo.Team.BadgeIcon, iconSize);
            GUILayout.Label(pInfo.Team.Name, leftStyle);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        GUILayout.EndVertical();
        GUILayout.BeginVertical(GUILayout.Width(Screen.height * 0.15f));
        GUIPlus.DrawTexture2(Loader.GetTexture("Char/elo_icon"), iconSize);
        GUILayout.Label(pInfo.Rating.EloFormated, "normalized");
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Any value is shown through ToString, so ints are boxed and printed as-is.
    /// </summary>
    private void DrawProfileRow(string name, object text) {
        GUILayout.BeginHorizontal();
        GUILayout.Label(name, "left");
        GUILayout.Label(text.ToString(), "right");
        GUILayout.EndHorizontal();
    }

    private void DrawSelfLeague() {
        GUIStyle leftStyle = new GUIStyle("left");
        leftStyle.wordWrap = false;
        GUIStyle rightStyle = new GUIStyle("right");
        rightStyle.wordWrap = false;
        GUIStyle hStyle = new GUIStyle();
        hStyle.padding = GUIPlus.GetOffset(padd);
        GUIStyle box = new GUIStyle("box");
        box.padding = GUIPlus.GetOffset(padd / 2);
        GUILayout.BeginArea(contentPos);
        scroll = GUILayout.BeginScrollView(scroll, false, false, GUIStyle.none, "scroll");
        // Header row with the current league on the left and, pushed right by the flexible space,
        // the next league box. Either part is skipped when its league is null.
        GUILayout.BeginHorizontal(hStyle);
        if (WebClient.Instance.CharacterData.CurrentLeague != null) {
            var item = WebClient.Instance.CharacterData.CurrentLeague;
            GUILayout.BeginHorizontal();
            GUIPlus.DrawTexture(item.Icon, Screen.height * 0.2f);
            GUILayout.BeginVertical(GUILayout.Height(Screen.height * 0.2f));
            GUILayout.Label(item.RankName, GUIPlus.BigStyle("left"));
            GUILayout.Label(item.EloInterval, leftStyle);
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }
        GUILayout.FlexibleSpace();
        if (WebClient.Instance.CharacterData.NextLeague != null) {
            var item = WebClient.Instance.CharacterData.NextLeague;
            GUILayout.BeginHorizontal("box", GUILayout.MinWidth(Screen.height * 0.3f));
            GUILayout.Space(Screen.height * 0.03f);
            GUIPlus.DrawTexture(item.Icon, Screen.height * 0.1f);
            GUILayout.Space(Screen.height * 0.025f);
            GUILayout.BeginVertical();
            GUILayout.Label(L._("profile_league_next"), leftStyle);
            GUILayout.Label(item.RankName, leftStyle);
            GUILayout.Label(item.EloInterval, leftStyle);
            // Rewards line appears only if a reward is positive. For example, HardReward 5 and
            // SoftReward 0 give the rewards label, then " 5 " and the hard-currency word.
            if (item.HardReward > 0 || item.SoftReward > 0) {
                string rewards = L._("profile_league_rewards");
                if (item.HardReward > 0) rewards += " " + item.HardReward + " " + L._("miss_desc_hard");
                if (item.SoftReward > 0) rewards += " " + item.SoftReward + " " + L._("miss_desc_soft");
                GUILayout.Label(rewards, leftStyle);
            }
            GUILayout.EndVertical();
            GUILayout.Space(padd);
            GUILayout.EndHorizontal();
            // After the box closes, its rect is taken to paint a vertical stripe on its left edge,
            // 8% of the box height wide and full height.
            Rect lastRect = GUILayoutUtility.GetLastRect();
            GUI.DrawTexture(new Rect(lastRect.x, lastRect.y, lastRect.height * 0.08f, lastRect.height), Loader.GetTexture("Char/next_league"));
        }
        GUILayout.EndHorizontal();
        // Solo ladder rows show place only, with no icons.
        foreach (var item in WebClient.Instance.LadderSolo) {
            DrawPlayerLine(item.Place, item, true, ref selectedPlayer);
            GUILayout.Space(Screen.height * 0.005f);
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndScrollView();
        if (Event.current.type == EventType.Repaint) {
            teamScrollPos = GUIPlus.GetLastRectAbsolute();
        }
        GUILayout.EndArea();

        if (selectedPlayer != null) {
            DrawSelectedRecord(selectedPlayer, () => selectedPlayer = null, true);
        }
    }

    /// <summary>
    /// Draws one ladder row and returns its rect. The row background always draws. The text, icons
    /// and Elo are skipped when the row's top-centre point is outside GUIPlus.ScreenRect, but the
    /// rect is still returned so the caller can place a button on it.
    /// </summary>
    public Rect DrawPlayerLine(int place, AccountInfo info, bool isShowTeam, params Texture2D[] icons) {
        // Sizes are rounded up. On a 1000 px screen the row is 100 px tall and each icon is 85 px.
        float size = Mathf.CeilToInt(Screen.height * 0.1f);
        float iconSize = Mathf.CeilToInt(size * 0.85f);
        rowStyle = new GUIStyle("center");
        rowStyle.normal.background = Loader.GetTexture("char/league_ladder_row");
        rowStyle.margin = GUIPlus.GetOffset(Screen.height * 0.01f);
        rowStyle.padding = GUIPlus.GetOffset(2);
        rowStyle.border = GUIPlus.GetOffset(5);
        bool isSelfLine = info.Id == WebClient.Instance.CharacterData.ProfileInfo.Id;
        // GUI.color is green only while BeginHorizontal paints the row background, then reset to
        // white. So only the player's own row background is tinted.
        if (isSelfLine) GUI.color = Color.green;
        GUILayout.BeginHorizontal(rowStyle, GUILayout.Height(size));
        GUI.color = Color.white;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        Rect position = GUILayoutUtility.GetLastRect();
        Rect iconRect = new Rect(position.x + rowStyle.padding.left, position.center.y - iconSize / 2, iconSize, iconSize);
        Vector2 screenPos = GUIUtility.GUIToScreenPoint(new Vector2(position.center.x, position.y));
        if (!GUIPlus.ScreenRect.Contains(screenPos)) {
            return position;
        }
        GUIStyle nameStyle = new GUIStyle("label");
        nameStyle.wordWrap = false;
        nameStyle.richText = false;
        nameStyle.clipping = TextClipping.Overflow;
        nameStyle.alignment = TextAnchor.MiddleLeft;
        GUIStyle teamStyle = new GUIStyle("label");
        teamStyle.wordWrap = false;
        teamStyle.richText = false;
        teamStyle.clipping = TextClipping.Overflow;
        teamStyle.fontSize = GUIPlus.FontSizeSmall;
        teamStyle.alignment = TextAnchor.MiddleLeft;
        GUIStyle eloStyle = new GUIStyle("elo_box");
        eloStyle.wordWrap = false;
        if (place > 0) {
            // A square place label fills the row's left end. Icons then start after it, offset by
            // a quarter of padd.
            GUI.Label(Helper.Padd(new Rect(position.x, position.y, position.height, position.height), 2), place + ".", "elo_box");
            iconRect.x = position.x + position.height + padd / 4;
        }

        // Null textures are dropped, so missing pictures leave no gap.
        var _icons = icons.Where(o => o != null).ToArray();
        float prefX = iconRect.x;
        for (int i = 0; i < _icons.Length; i++) {
            GUI.DrawTexture(iconRect, _icons[i], ScaleMode.ScaleToFit);
            // Icons step by iconSize plus padd/4. With iconSize 85 and padd 20 that is 90 px, so
            // icons sit at prefX, prefX+90, and so on.
            iconRect.x = (prefX + ((i + 1) * (iconSize + padd / 4)));
        }

        string namePrefix = string.Format("[{0}] {1}", info.Level, info.Name);
        if (info.FacebookAccount != null && !string.IsNullOrEmpty(info.FacebookAccount.Name)) {
            namePrefix = string.Format("{0} ({1})", namePrefix, info.FacebookAccount.Name);
        }
        // With a team, the badge takes the next icon slot (nudged 0.2% of screen height left). The
        // name and team name then share the following slot, in the upper and lower halves.
        if (isShowTeam && info.Team.Exist) {
            float teamIconSize = iconSize * 0.9f;
            GUI.DrawTexture(new Rect(iconRect.x - Screen.height * 0.002f, iconRect.center.y - teamIconSize / 2, teamIconSize, teamIconSize), info.Team.BadgeIcon, ScaleMode.ScaleToFit);
            iconRect.x = (prefX + ((_icons.Length + 1) * (iconSize + padd / 4)));
            GUI.Label(new Rect(iconRect.x, iconRect.y, position.width, iconRect.height * 0.6f), namePrefix, nameStyle);
            GUI.Label(new Rect(iconRect.x, iconRect.center.y, position.width, iconRect.height * 0.6f), info.Team.Name, teamStyle);
        }
        else {
            GUI.Label(new Rect(iconRect.x, iconRect.y, position.width, iconRect.height), namePrefix, nameStyle);
        }

        // The Elo box is a fixed 20% of screen height wide, flush with the row's right edge and
        // inset by 2.
        DrawEloBox(Helper.Padd(new Rect(position.xMax - Screen.height * 0.2f, position.y, Screen.height * 0.2f, position.height), 2), info.Rating.EloFormated);

        return position;
    }

    /// <summary>
    /// The text area is the rect minus a square the height of the rect on the right. That square
    /// holds the Elo icon, inset by 1% of screen height.
    /// </summary>
    public void DrawEloBox(Rect position, string score) {
        GUIStyle style = GUIPlus.BigStyle("elo_box");
        style.normal.textColor = Color.white;
        style.margin = GUIPlus.GetOffset(Screen.height * 0.01f);
        style.padding = GUIPlus.GetOffset(Screen.height * 0.01f);
        style.padding.left = 0;

        GUIStyle scoreStyle = new GUIStyle("normalized");
        scoreStyle.wordWrap = false;
        scoreStyle.normal.textColor = Color.white;
        GUI.Label(position, string.Empty, style);
        GUI.Label(new Rect(position.x, position.y, position.width - position.height, position.height), score, scoreStyle);
        GUI.DrawTexture(Helper.Padd(new Rect(position.xMax - position.height, position.y, position.height, position.height), Screen.height * 0.01f), Loader.GetTexture("char/elo_icon"));
    }

    LadderRow selectedPlayer = null;
    /// <summary>
    /// A tap selects the row only when no touch slide is in progress and nothing is already
    /// selected. Drags do not open popups, and a second tap cannot replace an open one.
    /// </summary>
    public void DrawPlayerLine(int place, AccountInfo info, bool isShowTeam, ref LadderRow selected, params Texture2D[] icons) {
        Rect position = DrawPlayerLine(place, info, isShowTeam, icons);

        if (!TouchHelper.Instance.IsSliding && selected == null && GUI.Button(position, string.Empty, GUIStyle.none)) {
            selected = info;
        }
    }

    /// <summary>
    /// The profile button is always present. Team buttons depend on showTeamButton and on comparing
    /// the row with the current player's own profile. Any custom buttons are appended last, in the
    /// order given.
    /// </summary>
    public void DrawSelectedRecord(LadderRow playerInfo, Action onClose, bool showTeamButton, params KeyValuePair<string, Action>[] customButtons) {
        var buttons = new List<KeyValuePair<string, Action>>();
        buttons.Add(new KeyValuePair<string, Action>(L._("chat_button_profile"), () => {
            WebClient.RequestPlayerProfile(playerInfo.Id, OnProfileRecived);
        }));
        if (showTeamButton) {
            if (playerInfo.Id != info.Id) {
                // The invite is offered only for another player, and only when the current player
                // has a team and that player has none.
                if (info.Team.Exist && !playerInfo.Team.Exist) {
                    buttons.Add(PopupWindow.CreateButton(L._("chat_button_invite"), () => {
                        TeamChatListener.Instance.SendInviteRequest(playerInfo.Name, info.Team);
                    }));
                }
            }
            else {
                // On the player's own row, a view-team button appears when they belong to a team.
                if (playerInfo.Team.Exist) {
                    buttons.Add(PopupWindow.CreateButton(L._("chat_button_view_team"), () => {
                        WebClient.GetTeamInfo(playerInfo.Team.Id, TeamProfile.Instance.OnTeamInfoRecived);
                    }));
                }
            }
        }
        buttons.AddRange(customButtons);
        PopupWindow.DrawWindow(playerInfo.Name, onClose, buttons);
    }

    /// <summary>
    /// The parameter hides the info property. The received profile is loaded into a new window set
    /// as the GUI manager's window message.
    /// </summary>
    private void OnProfileRecived(ProfileInfo info) {
        var accountInfo = new ProfileWindow();
        accountInfo.Load(info);
        GUIManager.Instance.WindowMessage = accountInfo;
    }

    /// <summary>
    /// Recomputes every rect for the current screen size and tab, and applies touch-slide
    /// scrolling.
    /// </summary>
    public void Update() {
        float tabsHeight = Screen.height * 0.2f;
        padd = Screen.height * 0.02f;
        float tabHeight = Screen.height * 0.1f;
        pos = new Rect(0, GUIManager.Instance.TopPanelSize, Screen.width, Screen.height - GUIManager.Instance.TopPanelSize);
        tabsPos = new Rect(pos.x, pos.y, pos.width, tabHeight);
        infoPos = default(Rect);
        if (selectedTab == 0) {
            mainPos = new Rect(0, pos.y, pos.width * 0.5f, pos.height);
            contentPos = new Rect(mainPos.x, mainPos.y + tabsPos.height, mainPos.width, mainPos.height - tabsPos.height);
        }
        else if (selectedTab == 3) {
            infoPos = new Rect(0, pos.yMax - tabsHeight, pos.width, tabsHeight);
            mainPos = new Rect(0, pos.y, pos.width, pos.height - infoPos.height);
            // The friends content is shifted down by an extra 1% of screen height below the tab
            // bar.
            contentPos = new Rect(mainPos.x, mainPos.y + tabsPos.height + Screen.height * 0.01f, mainPos.width, mainPos.height - tabsPos.height);
        }
        else {
            mainPos = new Rect(0, pos.y, pos.width, pos.height);
            contentPos = new Rect(mainPos.x, mainPos.y + tabsPos.height, mainPos.width, mainPos.height - tabsPos.height);
        }
        // Slide scrolling applies only when the touch started inside the scroll view recorded
        // during the last Repaint.
        if (teamScrollPos.Contains(TouchHelper.Instance.StartPos) && TouchHelper.Instance.IsSliding) {
            scroll += TouchHelper.Instance.scroll;
        }
    }
}
