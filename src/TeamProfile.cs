/*
 * Draws the team screen as an immediate-mode Unity GUI window with four tabs, whose labels and
 * content depend on whether the player's own team exists in the WebClient profile. Init creates
 * the single instance and starts a coroutine that asks Photon for the online status of team
 * members; PhotonFriendCallback copies the answers onto the members, and DrawTeam turns them into
 * status icons. Draw runs on every GUI event and renders the selected tab, while Update recomputes
 * the tab and content rects each frame and applies touch-slide deltas to the scroll view hit by
 * the slide. Server actions (create, join, leave, kick, search, view team) go through WebClient
 * with callbacks here that patch the cached profile team and switch tab or window. selectedPlayer
 * and selectedTeam hold popup selections and are cleared on every tab change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using UniLinq;
using System.Xml;

public class TeamProfile : Window
{
    /// <summary>
    /// Set when team creation returns status 6 and cleared by editing the name, unless the edit
    /// restores the rejected sendedName; drives the blinking "taken" label and disables the create
    /// button.
    /// </summary>
    public bool isNameError;

    /// <summary>
    /// Both rects are rebuilt in Update every frame from pos and infoPos: tabsPos is the toolbar
    /// strip, basePos the content area below it.
    /// </summary>
    private Rect tabsPos;
    private Rect basePos;
    /// <summary>
    /// Tab index 0..3; tabs 0 and 1 mean different screens depending on selfTeam.Exist (my
    /// team/league versus create/join).
    /// </summary>
    private int selectedTab;

    private GUIStyle smallLeft;
    private GUIStyle nameStyle;

    /// <summary>
    /// Draft team edited by the create tab; it lives across frames, so a rejected name stays in the
    /// field for correction.
    /// </summary>
    private TeamInfo createTeamOpts;
    private string searchTeamText = string.Empty;

    /// <summary>
    /// Set through ref by Profile.DrawPlayerLine when a member row is clicked; non-null shows the
    /// member popup in DrawTeam.
    /// </summary>
    private LadderRow selectedPlayer;
    /// <summary>
    /// Set through ref by DrawTeamRow clicks; non-null makes DrawTeamPopup show the team popup.
    /// </summary>
    private TeamInfo selectedTeam;

    private Vector2 scroll;
    private Vector2 descScroll;

    /// <summary>
    /// Absolute screen rects of the last drawn main list and description scroll views; Update tests
    /// the touch start point against them to route slide scrolling.
    /// </summary>
    private Rect scrollingPositions;
    private Rect descTeamPos;

    /// <summary>
    /// Name last submitted for creation, kept so the error can be shown again if the user types the
    /// rejected name back.
    /// </summary>
    private String sendedName;
    /// <summary>
    /// Distinguishes "no results" from "nothing searched yet" when the search list is empty.
    /// </summary>
    private bool searched;

    public TeamProfile()
    {
    }

    /// <summary>
    /// Assigned only by Init, so Init has to run before anything reads Instance.
    /// </summary>
    public static TeamProfile Instance { get; private set; }

    /// <summary>
    /// Read fresh on each access, so replacing ProfileInfo.Team (join, leave) takes effect at once
    /// everywhere this is used.
    /// </summary>
    private TeamInfo selfTeam
    {
        get { return WebClient.Instance.CharacterData.ProfileInfo.Team; }
    }

    /// <summary>
    /// The draft team is created here rather than in the constructor, and the status-polling
    /// coroutine is hosted on GUIManager through its StartCoroutine.
    /// </summary>
    public static void Init()
    {
        Instance = new TeamProfile();
        Instance.createTeamOpts = new TeamInfo();
        GUIManager.Instance.StartCoroutine(Instance.UpdateStatus());
    }

    /// <summary>
    /// Polls for as long as the application runs: in the JoinedLobby state it requests friend
    /// status for all member names every 1.5 s, otherwise it rechecks the state every 1 s. Answers
    /// arrive later through PhotonFriendCallback.
    /// </summary>
    private IEnumerator UpdateStatus()
    {
        while (Application.isPlaying)
        {
            if (Client.Instance.State == ClientState.JoinedLobby)
            {
                // Select is lazy; ToArray materialises the member names at the moment of the
                // request.
                var members = selfTeam.Members.Select(o => o.Name);
                Client.Instance.OpFindFriends(members.ToArray());
                yield return new WaitForSeconds(1.5f);
            }
            else
            {
                yield return new WaitForSeconds(1);
            }
        }
    }

    public void PhotonFriendCallback()
    {
        // Each friend entry is matched to a team member by case-insensitive name; members with no
        // entry in FriendList keep their previous flags.
        FriendInfo friend;
        foreach (var f in Client.Instance.FriendList)
        {
            friend = f;
            var member = selfTeam.Members.FirstOrDefault(f1 => f1.Name.ToLower() == friend.Name.ToLower());
            if (member != null)
            {
                member.IsOnline = friend.IsOnline;
                // Photon's IsInRoom is what this screen shows as "in battle".
                member.IsInBattle = friend.IsInRoom;
            }
        }
    }

    /// <summary>
    /// Without a team, the screen opens on the join tab instead of the create tab.
    /// </summary>
    public void Start()
    {
        if (!selfTeam.Exist)
        {
            selectedTab = 1;
        }
    }

    /// <summary>
    /// Toolbar first, then the tab content, then the team popup, so the popup is drawn over the
    /// list.
    /// </summary>
    public override void Draw()
    {
        base.Draw();

        GUIManager.Instance.LockRotate = true;

        // nameStyle is rebuilt on every call; DrawTeam also rebuilds it, with rich text turned
        // off.
        nameStyle = GUIPlus.BigStyle("left");
        nameStyle.fontStyle = FontStyle.Bold;

        int newTab;
        if (selfTeam.Exist)
        {
            string[] selStrings = {L._("team_my_team"), L._("team_team_league"), L._("team_search_teams"), L._("team_top_teams")};
            newTab = GUI.Toolbar(tabsPos, selectedTab, selStrings, "tabs");
        }
        else
        {
            string[] selStrings = {L._("team_create_team"), L._("team_join_team"), L._("team_search_teams"), L._("team_top_teams")};
            newTab = GUI.Toolbar(tabsPos, selectedTab, selStrings, "tabs");
        }
        // The scroll offset is shared by all tabs, so it is reset together with both selections
        // whenever the tab changes.
        if (newTab != selectedTab)
        {
            selectedPlayer = null;
            selectedTeam = null;
            this.scroll = Vector2.zero;
        }

        selectedTab = newTab;

        switch (selectedTab)
        {
            case 0:
                if (selfTeam.Exist)
                {
                    DrawTeam(selfTeam, this.basePos);
                }
                else
                {
                    // The generic CreateTeam form is given the server request and OnTeamCreated as
                    // its completion callback.
                    CreateTeam(createTeamOpts, L._("team_create_team"), WebClient.CreateTeam, OnTeamCreated);
                }
                break;
            case 1:
                if (selfTeam.Exist)
                {
                    TeamLeague();
                }
                else
                {
                    JoinTeam();
                }
                break;
            case 2:
                SearchTeams();
                break;
            case 3:
                TopTeams();
                break;
            default:
                break;
        }
        // Does nothing unless a team row was clicked on one of the list tabs.
        DrawTeamPopup();
    }

    /// <summary>
    /// Status 0 copies the draft settings into the existing profile Team object, makes the player
    /// its owner and first member, and then requests fresh team and ladder data. Status 6 marks the
    /// name as taken for the create form. Any other status shows a server error whose OK button
    /// returns to the main menu.
    /// </summary>
    private void OnTeamCreated(XmlNode node, TeamInfo teamInfo)
    {
        int resultCode = Helper.GetAttrInt(node, "status");
        if (resultCode == 0)
        {
            this.selectedTab = 0;
            WebClient.Instance.CharacterData.ProfileInfo.Team.OwnerId = WebClient.Instance.CharacterData.ProfileInfo.Id;
            WebClient.Instance.CharacterData.ProfileInfo.Team.JoinType = teamInfo.JoinType;
            WebClient.Instance.CharacterData.ProfileInfo.Team.MinimumRating = teamInfo.MinimumRating;
            WebClient.Instance.CharacterData.ProfileInfo.Team.Name = teamInfo.Name;
            WebClient.Instance.CharacterData.ProfileInfo.Team.Description = teamInfo.Description;
            WebClient.Instance.CharacterData.ProfileInfo.Team.Badge = teamInfo.Badge;
            WebClient.Instance.CharacterData.ProfileInfo.Team.Members.Add(WebClient.Instance.CharacterData.ProfileInfo);
            WebClient.Instance.CharacterData.ProfileInfo.Team.Rating = teamInfo.Rating;
            WebClient.GetSelfTeam();
            WebClient.RequestLadder();
        }
        else if (resultCode == 6)
        {
            isNameError = true;
        }
        else
        {
            GUIManager.Instance.message.AddMessageNoCancel(new Message((L._("server_error", 5981)),
                new[] {new Message.Button(L._("ok"), () =>
                {
                    GUIManager.Instance.window = GUIManager.WindowEnum.MainMenu;
                    GUIManager.Instance.WindowMessage = null;
                }, false)}));
        }
    }

    /// <summary>
    /// Lays out a team card inside pos: a badge, info rows and a scrollable description, then the
    /// member list. It then draws, outside the layout area, the team rating, the Elo box and one
    /// action button: Edit for the owner of the player's own team, Leave for other members, and
    /// Join for a foreign team when the player has no team and passes the rating and invite checks
    /// (or owns it).
    /// </summary>
    public void DrawTeam(TeamInfo teamInfo, Rect pos)
    {
        // smallLeft is rebuilt here on every call and read by Row, so Row must only be called
        // after this point.
        smallLeft = new GUIStyle("left");
        smallLeft.padding = new RectOffset();
        smallLeft.margin = new RectOffset();
        smallLeft.fontSize = GUIPlus.FontSizeSmall;
        smallLeft.clipping = TextClipping.Clip;

        nameStyle = GUIPlus.BigStyle("left");
        nameStyle.fontStyle = FontStyle.Bold;
        nameStyle.richText = false;

        // Badge square is 20% of screen height, for example 216 px on a 1080 px screen.
        var size = Screen.height*0.2f;

        GUILayout.BeginArea(pos);

        scroll = GUILayout.BeginScrollView(scroll, GUIStyle.none, "scroll");
        GUILayout.BeginHorizontal();
        var badge = GUILayoutUtility.GetRect(size, size);
        GUI.DrawTexture(badge, teamInfo.BadgeIcon);
        GUILayout.BeginVertical();
        GUILayout.Space(Screen.height*0.01f);
        GUILayout.Label(teamInfo.Name, nameStyle);
        Row(L._("team_wins"), teamInfo.Wins.ToString());
        // The member count is shown against a fixed cap of 50.
        Row(L._("team_members"), teamInfo.Members.Count+"/50");
        Row(L._("team_min_rank"), teamInfo.MinimumRating.RankName);
        Row(L._("team_type"), L._("team_type_" + teamInfo.JoinType));
        GUILayout.EndVertical();

        var desc = new GUIStyle("box");
        desc.alignment = TextAnchor.MiddleLeft;
        desc.fontSize = GUIPlus.FontSizeSmall;
        desc.padding = GUIPlus.GetOffset(4);
        desc.richText = false;

        // Description box is 25% of screen height tall and its label 40% of screen width wide; its
        // rect is recorded right after EndScrollView for touch scrolling.
        descScroll = GUILayout.BeginScrollView(descScroll, GUIStyle.none, "scroll", GUILayout.Height(Screen.height * 0.25f));
        GUILayout.Label(teamInfo.Description, desc, GUILayout.Width(Screen.width * 0.4f));
        GUILayout.EndScrollView();
        descTeamPos = GUIPlus.GetLastRectAbsolute();

        GUILayout.EndHorizontal();

        foreach (var account in teamInfo.Members)
        {
            // Status icons appear only for the player's own team, the only team whose members get
            // friend status updates from the coroutine.
            if (teamInfo.Id == this.selfTeam.Id)
            {
                Texture2D state = Loader.GetTexture("ConfigBattle/offline");
                if (account.IsOnline)
                {
                    if (account.IsInBattle)
                    {
                        state = Loader.GetTexture("ConfigBattle/ingame");
                    }
                    else
                    {
                        state = Loader.GetTexture("ConfigBattle/online");
                    }
                }
                // The icon array puts the online/offline/in-game state before the rank icon; the
                // ref lets a row click set selectedPlayer.
                Profile.Instance.DrawPlayerLine(account.Place, account, false, ref selectedPlayer, new[]{state,account.Rating.Icon});
            }
            else
            {
                Profile.Instance.DrawPlayerLine(account.Place, account, false, ref selectedPlayer, new[] {account.Rating.Icon});
            }
            GUILayout.Space(Screen.height*0.005f);
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndScrollView();
        // Layout rects are only valid during Repaint, so the list rect is captured only then.
        if (Event.current.type == EventType.Repaint)
        {
            scrollingPositions = GUIPlus.GetLastRectAbsolute();
        }

        GUILayout.EndArea();

        var eloSize = Screen.height * 0.1f;

        GUI.DrawTexture(new Rect(this.infoPos.x + padd, this.infoPos.center.y - eloSize / 2, eloSize, eloSize), teamInfo.Rating.Icon, ScaleMode.ScaleToFit);
        GUI.Label(new Rect(this.infoPos.x + padd + eloSize, this.infoPos.center.y - eloSize / 2, this.infoPos.width * 0.5f, eloSize), teamInfo.Rating.RankName, "left");
        // Elo box sits left of the action button: x = button.x - 0.22h with width 0.2h, leaving a
        // 0.02h gap; at h=1000 it is 200 px wide with a 20 px gap.
        var rect = new Rect(this.actualButtonPos.x - Screen.height * 0.22f, this.infoPos.center.y - Screen.height * 0.05f, Screen.height * 0.2f, Screen.height * 0.1f);
        if (teamInfo.Id == this.selfTeam.Id)
        {
            if (teamInfo.OwnerId == WebClient.Instance.CharacterData.ProfileInfo.Id)
            {
                if (GUI.Button(actualButtonPos, L._("team_button_edit"), GUIPlus.SmallStyle("green_button")))
                {
                    var teamEdit = new TeamEditWindow();
                    teamEdit.Load(teamInfo);
                    teamEdit.OpenWindow();
                }
            }
            else
            {
                if (GUI.Button(actualButtonPos, L._("team_button_leave"), "green_button"))
                {
                    GUIManager.Instance.message.AddMessage(L._("team_leave_confirmation"), () => WebClient.LeaveTeam(OnLeaveTeam));
                }
            }
        }
        else
        {
            // Rank indices compare directly: a minimum index of 3 passes for a player at index 5
            // and fails for one at index 2.
            var ratingPassed = teamInfo.MinimumRating.Index <= WebClient.Instance.CharacterData.ProfileInfo.Rating.Index;
            // Joining is allowed for open teams or for teams with a pending invite carrying the
            // same Id.
            var allowedToJoin = (teamInfo.JoinType == TeamInfo.JoinTypeEnum.any || TeamChatListener.Instance.TeamInvites.Any(o => o.Id == teamInfo.Id));
            var ownedByMe = teamInfo.OwnerId == WebClient.Instance.CharacterData.ProfileInfo.Id;
            // Join is offered only to players without a team; owning the team bypasses the rating
            // and invite checks.
            if (!this.selfTeam.Exist && ((ratingPassed && allowedToJoin) || ownedByMe))
            {
                if (GUI.Button(actualButtonPos, L._("team_button_join"), GUIPlus.SmallStyle("green_button")))
                {
                    GUIManager.Instance.message.AddMessage(L._("team_join_confirmation"), () => WebClient.JoinTeam(teamInfo, OnJoinTeam));
                }
            }
            else
            {
                // With no button drawn, the Elo box is moved right so its right edge ends 0.05h
                // before the button area's right edge.
                rect.x = actualButtonPos.xMax - Screen.height * 0.25f;
            }
        }
        Profile.Instance.DrawEloBox(rect, teamInfo.Rating.EloFormated);

        // Member popup: an owner viewing the own team gets Leave on their own row and Kick on
        // others; everyone else gets the popup with no extra buttons.
        if (selectedPlayer != null)
        {
            var buttons = new List<KeyValuePair<string, Action>>();
            if (teamInfo.Id == selfTeam.Id && teamInfo.OwnerId == WebClient.Instance.CharacterData.ProfileInfo.Id)
            {
                if (selectedPlayer.Id == WebClient.Instance.CharacterData.ProfileInfo.Id)
                {
                    buttons.Add(PopupWindow.CreateButton(L._("team_button_leave"), () => WebClient.LeaveTeam(OnLeaveTeam)));
                }
                else
                {
                    // The lambda reads the selectedPlayer field at click time, not when the button
                    // is created.
                    buttons.Add(PopupWindow.CreateButton(L._("chat_button_kick"), () => WebClient.KickFromTeam(selectedPlayer, OnKickPlayer))); 
                }
            }

            Profile.Instance.DrawSelectedRecord(selectedPlayer, () => selectedPlayer = null, false, buttons.ToArray());
        }
    }

    /// <summary>
    /// Removes the local member with the kicked player's Id and notifies the team chat by name.
    /// </summary>
    public void OnKickPlayer(LadderRow player)
    {
        selfTeam.Members.Remove(selfTeam.Members.FirstOrDefault(o => o.Id == player.Id));
        TeamChatListener.Instance.SendKickMessage(player.Name);
    }

    /// <summary>
    /// Team and ladder refreshes are requested even when joining fails; only success replaces the
    /// profile team, opens the my-team tab and announces the new member.
    /// </summary>
    public void OnJoinTeam(bool success, TeamInfo info)
    {
        WebClient.GetSelfTeam();
        WebClient.RequestLadder();

        if (!success)
        {
            return;
        }
        WebClient.Instance.CharacterData.ProfileInfo.Team = info;
        this.selectedTab = 0;
        TeamChatListener.Instance.SendInfoMessage(TeamChatListener.EventEnum.MemberNew, WebClient.Instance.CharacterData.ProfileInfo.Name);
    }

    /// <summary>
    /// Always closes any message window and returns to the main menu; only on success does it
    /// announce the leave, unsubscribe from team chat and replace the profile team with an empty
    /// TeamInfo.
    /// </summary>
    public void OnLeaveTeam(bool success)
    {
        if (GUIManager.Instance.WindowMessage != null)
        {
            GUIManager.Instance.WindowMessage.CloseWindow();
        }
        GUIManager.Instance.window = GUIManager.WindowEnum.MainMenu;
        if (!success)
        {
            return;
        }
        TeamChatListener.Instance.SendInfoMessage(TeamChatListener.EventEnum.MemberLeave,
            WebClient.Instance.CharacterData.ProfileInfo.Id, WebClient.Instance.CharacterData.ProfileInfo.Name);
        TeamChatListener.Instance.UnSubscribe();
        WebClient.Instance.CharacterData.ProfileInfo.Team = new TeamInfo();
    }

    /// <summary>
    /// Popup titled with the selected team's name: closing clears the selection, and the view
    /// button requests the full team by Id.
    /// </summary>
    private void DrawTeamPopup()
    {
        if (selectedTeam == null)
        {
            return;
        }

        PopupWindow.DrawWindow(selectedTeam.Name, () => this.selectedTeam = null,
            PopupWindow.CreateButton(L._("chat_button_view_team"), () => WebClient.GetTeamInfo(selectedTeam.Id, OnTeamInfoRecived)));
    }

    /// <summary>
    /// Builds the team from the server XML and shows it as the current message window; Update looks
    /// for this TeamWindow type when deciding whether to keep infoPos.
    /// </summary>
    public void OnTeamInfoRecived(XmlNode node)
    {
        var teamInfo = new TeamInfo();
        teamInfo.Load(node);
        var teamWindow = new TeamWindow();
        teamWindow.Load(teamInfo);
        GUIManager.Instance.WindowMessage = teamWindow;
    }

    /// <summary>
    /// Name column is 25% of screen width; a 3 px underline texture is drawn along the bottom of
    /// the row rect taken from the finished horizontal group.
    /// </summary>
    private void Row(string name, string value)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(name, this.smallLeft, GUILayout.Width(Screen.width * 0.25f));
        GUILayout.Label(value, this.smallLeft);
        GUILayout.EndHorizontal();
        var lastRect = GUILayoutUtility.GetLastRect();
        GUI.DrawTexture(new Rect(lastRect.x, lastRect.yMax - 3, lastRect.width, 3), Loader.GetTexture("cs_underline"));
    }

    /// <summary>
    /// Join team tab draw.
    /// </summary>
    private void JoinTeam()
    {
        GUILayout.BeginArea(basePos);

        scroll = GUILayout.BeginScrollView(scroll, GUIStyle.none, "scroll");
        foreach (var teamInfo in WebClient.Instance.RecommendetTeams)
        {
            // Place 0 makes DrawTeamRow skip the place number box for recommended teams.
            DrawTeamRow(0, teamInfo, true, ref this.selectedTeam);
        }

        GUILayout.EndScrollView();
        if (Event.current.type == EventType.Repaint)
        {
            scrollingPositions = GUIPlus.GetLastRectAbsolute();
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndArea();
    }

    /// <summary>
    /// Create team tab draw.
    /// </summary>
    /// <param name="configurableTeam">team which configure and send</param>
    /// <param name="buttonName">name create or save</param>
    /// <param name="buttonAction">request on server to save or update</param>
    /// <param name="successAction">after responde from server as ok</param>
    public void CreateTeam(TeamInfo configurableTeam, string buttonName, Action<TeamInfo, Action<XmlNode, TeamInfo>> buttonAction,
        Action<XmlNode, TeamInfo> successAction)
    {
        // Three columns centred on basePos across totalSize = min(1.3h, width). Example h=1000,
        // w=1600: total 1300, badge column 350, others (1300-350)/2 = 475 each, starting 650 left
        // of centre.
        float size = Screen.height*0.35f;
        float totalSize = Mathf.Min(Screen.height*1.3f, Screen.width);
        float innerSize = (totalSize - size) / 2;
        float height = Screen.height*0.25f;

        var start = basePos.center.x - totalSize/2;
        float p = Screen.height*0.01f;
        Rect row1Pos = new Rect(start, basePos.y, innerSize, height);
        Rect row2Pos = new Rect(start + innerSize, basePos.y, innerSize, height);
        Rect row3Pos = new Rect(start + innerSize*2, basePos.y, size, height);
        GUIStyle center = new GUIStyle("center");
        center.normal.textColor = Color.gray;
        GUI.Label(new Rect(row1Pos.x, row1Pos.y, row1Pos.width, row1Pos.height * 0.5f), L._("team_type"), "center");
        // The enum is passed to ValueSelector as an int and cast back, matching the boxed ints
        // that EnumToSelectorValues produces.
        configurableTeam.JoinType = (TeamInfo.JoinTypeEnum)((int)ValueSelector(Helper.Padd(new Rect(row1Pos.x, row1Pos.y + row1Pos.height * 0.5f, row1Pos.width, row1Pos.height * 0.5f), p),
            (int)configurableTeam.JoinType, EnumToSelectorValues<TeamInfo.JoinTypeEnum>("team_type_")));

        GUI.Label(new Rect(row2Pos.x, row2Pos.y, row2Pos.width, row2Pos.height * 0.5f), L._("team_min_rank"), "center");
        configurableTeam.MinimumRating =
            (LadderScore)
                ValueSelector(Helper.Padd(new Rect(row2Pos.x, row2Pos.y + row2Pos.height * 0.5f, row2Pos.width, row2Pos.height * 0.5f), p),
                    configurableTeam.MinimumRating, GetRatings());

        GUI.Label(new Rect(row3Pos.x, row3Pos.y, row3Pos.width, row3Pos.height * 0.5f), L._("team_badge"), "center");
        // Badge index stepped from 0 to 23 inclusive.
        configurableTeam.Badge = IntSelector(Helper.Padd(new Rect(row3Pos.x, row3Pos.y + row3Pos.height * 0.5f, row3Pos.width, row3Pos.height * 0.5f), p), configurableTeam.Badge, 23);
        
        // size is reused for the badge preview, 0.3h square, drawn under the third column.
        size = Screen.height*0.3f;
        GUI.DrawTexture(new Rect(row3Pos.x + Screen.height * 0.03f, row3Pos.yMax, size, size), configurableTeam.BadgeIcon, ScaleMode.ScaleToFit);

        Rect textPos = Helper.Padd(new Rect(start, basePos.y + height, innerSize*2, basePos.height*0.5f), p);
        Rect namePos = Helper.Padd(new Rect(infoPos.x, infoPos.y + infoPos.height*0.2f, infoPos.width - actualButtonPos.width - p*3, infoPos.height*0.6f), p);
        Rect takenPos = new Rect(namePos.x, infoPos.y - infoPos.height * 0.3f, namePos.width, infoPos.height * 0.3f);

        // Description is limited to 200 characters and passed through NameValidation on every
        // frame; a grey placeholder is drawn while it is empty.
        configurableTeam.Description = GUI.TextArea(textPos, LoginGui.NameValidation(configurableTeam.Description), 200);
        if (configurableTeam.Description == string.Empty)
        {
            GUI.Label(textPos, L._("team_create_description"), center);
        }
        // Name is limited to 16 characters and also filtered through NameValidation.
        string temp = GUI.TextField(namePos, LoginGui.NameValidation(configurableTeam.Name), 16);
        // Any edit clears the error, except an edit that restores the name the server already
        // rejected.
        if (temp != configurableTeam.Name)
        {
            isNameError = false;
            if (temp == sendedName)
            {
                isNameError = true;
            }
        }

        configurableTeam.Name = temp;
        if (configurableTeam.Name == string.Empty)
        {
            GUI.Label(namePos, L._("team_create_name"), center);
        }

        if (isNameError)
        {
            // Green and blue run as a sawtooth from 0.5 up to 1 every 0.5 s, so the warning pulses
            // from red toward white; the colour is reset right after.
            GUI.color = new Color(1, 0.5f + Time.time%0.5f, 0.5f + Time.time%0.5f, 1);
            GUI.Label(takenPos, L._("team_create_name_taken"), "center");
            GUI.color = Color.white;
        }

        bool prewEnabled = GUI.enabled;

        // Button is disabled for names shorter than 4 characters or for resubmitting a rejected
        // name; the previous GUI.enabled is restored after the button.
        if (configurableTeam.Name.Length < 4 || (configurableTeam.Name == sendedName && isNameError))
        {
            GUI.enabled = false;
        }

        // On click the name is remembered and the error cleared before the request is sent, and
        // the window switches to the main menu right away.
        if (GUI.Button(actualButtonPos, buttonName, "green_button"))
        {
            this.sendedName = configurableTeam.Name;
            this.isNameError = false;
            buttonAction(configurableTeam, successAction);
            GUIManager.Instance.window = GUIManager.WindowEnum.MainMenu;
        }
        GUI.enabled = prewEnabled;
    }

    /// <summary>
    /// Each enum value becomes a pair of its localised label (prefix + enum name) and its value
    /// boxed as int, so Equals works against an int current value.
    /// </summary>
    private List<KeyValuePair<string, object>> EnumToSelectorValues<T>(string name)
    {
        IEnumerable<T> values = GUIPlus.GetEnumValues<T>();
        var pairs = values.Select(o => new KeyValuePair<string, object>(L._(name + o), (int)(object)o));
        return new List<KeyValuePair<string, object>>(pairs);
    }

    /// <summary>
    /// Pairs each ladder score's rank name with the score object itself; ValueSelector finds the
    /// current one with Equals.
    /// </summary>
    private List<KeyValuePair<string, object>> GetRatings()
    {
        var pairs = StuffManager.Instance.LadderScores.Select(o => new KeyValuePair<string, object>(o.RankName, o));
        return new List<KeyValuePair<string, object>>(pairs);
    }

    /// <summary>
    /// Shows the label of the entry whose value equals currentValue, with arrows to step one entry;
    /// the arrows are disabled at the ends. If no entry matches, IndexOf gives -1 and the clamp
    /// returns the first value. Expects a non-empty list.
    /// </summary>
    private object ValueSelector(Rect position, object currentValue, List<KeyValuePair<string, object>> values)
    {
        float p = Screen.height*0.01f;
        Rect textPos = new Rect(position.x, position.y, position.width, position.height);
        GUI.Label(textPos, string.Empty, "round_box");
        var currentPair = values.FirstOrDefault(o => o.Value.Equals(currentValue));
        int index = values.IndexOf(currentPair);
        GUI.Label(new Rect(position.x + position.height, position.y, position.width - position.height * 2, position.height), currentPair.Key, "normalized");
        bool prevEnabled = GUI.enabled;
        if (index == 0)
        {
            GUI.enabled = false;
        }
        if (GUI.Button(Helper.Padd(new Rect(position.x, position.y, position.height, position.height), p), Loader.GetTexture("arrow_left"), "square_button"))
        {
            index--;
        }
        GUI.enabled = prevEnabled;
        if (index == values.Count-1)
        {
            GUI.enabled = false;
        }
        if (GUI.Button(Helper.Padd(new Rect(position.xMax - position.height, position.y, position.height, position.height), p), Loader.GetTexture("arrow_right"), "square_button"))
        {
            index++;
        }
        GUI.enabled = prevEnabled;
        index = Mathf.Clamp(index, 0, values.Count - 1);
        return values[index].Value;
    }

    /// <summary>
    /// Steps an integer within 0..max inclusive, showing "current/max"; there is no clamp, since
    /// the buttons are disabled at 0 and at max and each click moves by one.
    /// </summary>
    private int IntSelector(Rect position, int currentValue, int max)
    {
        float p = Screen.height*0.01f;
        Rect textPos = new Rect(position.x, position.y, position.width, position.height);
        GUI.Label(textPos, string.Empty, "round_box");
        GUI.Label(new Rect(position.x + position.height, position.y, position.width - position.height * 2, position.height), string.Format("{0}/{1}", currentValue, max), "normalized");
        int index = currentValue;
        bool prevEnabled = GUI.enabled;
        if (index == 0)
        {
            GUI.enabled = false;
        }
        if (GUI.Button(Helper.Padd(new Rect(position.x, position.y, position.height, position.height), p), Loader.GetTexture("arrow_left"), "square_button"))
        {
            index--;
        }
        GUI.enabled = prevEnabled;
        if (index == max)
        {
            GUI.enabled = false;
        }
        if (GUI.Button(Helper.Padd(new Rect(position.xMax - position.height, position.y, position.height, position.height), p), Loader.GetTexture("arrow_right"), "square_button"))
        {
            index++;
        }
        GUI.enabled = prevEnabled;
        return index;
    }

    /// <summary>
    /// Team league draw.
    /// </summary>
    private void TeamLeague()
    {
        // League tab: a header with the current league on the left and the next league box on the
        // right, then the team ladder with place numbers and no rating icons.
        GUILayout.BeginArea(basePos);

        this.scroll = GUILayout.BeginScrollView(this.scroll, GUIStyle.none, "scroll");

        GUILayout.BeginHorizontal(new GUIStyle{padding = GUIPlus.GetOffset(padd)});

        if (WebClient.Instance.CharacterData.ProfileInfo.Team.CurrentLeague != null)
        {
            var select = WebClient.Instance.CharacterData.ProfileInfo.Team.CurrentLeague;
            GUILayout.BeginHorizontal();
            GUIPlus.DrawTexture(select.Icon, Screen.height*0.15f);
            GUILayout.BeginVertical(GUILayout.Height(Screen.height*0.15f));
            GUILayout.Label(select.RankName, GUIPlus.BigStyle("left"));
            GUILayout.Label(select.EloInterval, "left");
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }
        
        GUILayout.FlexibleSpace();

        if (WebClient.Instance.CharacterData.ProfileInfo.Team.NextLeague != null)
        {
            var select = WebClient.Instance.CharacterData.ProfileInfo.Team.NextLeague;
            // Next league box is at least 0.3h wide; a thin strip texture, 8% of the box height
            // wide, is drawn over its left edge after layout.
            GUILayout.BeginHorizontal("box", GUILayout.MinWidth(Screen.height*0.3f));
            GUILayout.Space(Screen.height*0.03f);
            GUIPlus.DrawTexture(select.Icon, Screen.height*0.1f);
            GUILayout.Space(Screen.height*0.025f);
            GUILayout.BeginVertical();
            GUILayout.Label(L._("profile_league_next"), "left");
            GUILayout.Label(select.RankName, "left");
            GUILayout.Label(select.EloInterval, "left");
            GUILayout.EndVertical();
            GUILayout.Space(padd);
            GUILayout.EndHorizontal();
            var rect = GUILayoutUtility.GetLastRect();
            GUI.DrawTexture(new Rect(rect.x, rect.y, rect.height*0.08f, rect.height), Loader.GetTexture("Char/next_league"));
        }
		GUILayout.EndHorizontal();
        foreach (TeamInfo teamInfo in WebClient.Instance.LadderTeam)
        {
            DrawTeamRow(teamInfo.Place, teamInfo, false, ref this.selectedTeam);
        }

        GUILayout.EndScrollView();
        if (Event.current.type == EventType.Repaint)
        {
            scrollingPositions = GUIPlus.GetLastRectAbsolute();
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndArea();
    }

    /// <summary>
    /// Team search draw.
    /// </summary>
    private void SearchTeams()
    {
        GUILayout.BeginArea(basePos);
        scroll = GUILayout.BeginScrollView(scroll, GUIStyle.none, "scroll");
        // While there are no results, one label fills the whole area, with a different text before
        // and after the first search.
        if (WebClient.Instance.SearchTeams.Count == 0)
        {
            if (searched)
            {
                GUILayout.Label(L._("team_search_empty"), "center", GUILayout.Height(basePos.height));
            }
            else
            {
                GUILayout.Label(L._("team_search_text"), "center", GUILayout.Height(basePos.height));
            }
        }
        foreach (TeamInfo teamInfo in WebClient.Instance.SearchTeams)
        {
            DrawTeamRow(teamInfo.Place, teamInfo, true, ref this.selectedTeam);
        }
        GUILayout.EndScrollView();
        if (Event.current.type == EventType.Repaint)
        {
            scrollingPositions = GUIPlus.GetLastRectAbsolute();
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndArea();

        // Search field sits in descriptionPos, padded by 3×padd, and is limited to 16 characters.
        searchTeamText = GUI.TextField(Helper.Padd(this.descriptionPos, padd*3), searchTeamText, 16);

        // Results are not read here; they appear in WebClient.Instance.SearchTeams on later
        // frames.
        if (GUI.Button(actualButtonPos, L._("team_button_search"), "green_button"))
        {
            searched = true;
            WebClient.SearchTeam(searchTeamText);
        }
    }

    /// <summary>
    /// Top teams draw.
    /// </summary>
    private void TopTeams()
    {
        GUILayout.BeginArea(this.basePos);
        scroll = GUILayout.BeginScrollView(scroll, GUIStyle.none, "scroll");

        // Top teams are drawn with place numbers and rating icons.
        foreach (TeamInfo teamInfo in WebClient.Instance.TopTeams)
        {
            DrawTeamRow(teamInfo.Place, teamInfo, true, ref this.selectedTeam);
        }

        GUILayout.EndScrollView();
        if (Event.current.type == EventType.Repaint)
        {
            scrollingPositions = GUIPlus.GetLastRectAbsolute();
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndArea();
    }

    /// <summary>
    /// Reserves a row with an empty styled horizontal group, then draws the place, icons, name and
    /// Elo box with absolute GUI calls over that rect. Rows whose top centre is off screen return
    /// after the reservation, so layout stays stable. The own team's row background is tinted
    /// green. A click selects the team only while not sliding and while nothing is already
    /// selected.
    /// </summary>
    private void DrawTeamRow(int place, TeamInfo info, bool showRatingIcon, ref TeamInfo selected)
    {
        GUIStyle labelStyle = new GUIStyle("center");
        labelStyle.normal.background = Loader.GetTexture("char/league_ladder_row");
        labelStyle.margin = GUIPlus.GetOffset(Screen.height*0.01f);
        labelStyle.padding = GUIPlus.GetOffset(2);
        labelStyle.border = GUIPlus.GetOffset(5);

        var isMe = info.Id == WebClient.Instance.CharacterData.ProfileInfo.Team.Id;

        // Row height is ceil(0.08h) and icon size ceil(0.85×row): at h=1000 that gives 80 and 68.
        float rowSize = Mathf.CeilToInt(Screen.height * 0.08f);
        float iconSize = Mathf.CeilToInt(rowSize*0.85f);

        if (isMe)
        {
            // Tint is set before BeginHorizontal and reset just after, so only the row background
            // is green.
            GUI.color = Color.green;
        }

        GUILayout.BeginHorizontal(labelStyle, GUILayout.Height(rowSize));
        GUI.color = Color.white;
        // label maximize row
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        Rect lastRect = GUILayoutUtility.GetLastRect();

        // rect for next elements (icon)
        Rect iconPos = new Rect(lastRect.x + labelStyle.padding.left, lastRect.center.y - iconSize / 2, iconSize, iconSize);

        // Despite its name, prevY holds an x coordinate: the left edge where the icons start.
        float prevY = lastRect.x;

        Vector2 guiPoint = GUIUtility.GUIToScreenPoint(new Vector2(lastRect.center.x, lastRect.y));
        if (!GUIPlus.ScreenRect.Contains(guiPoint))
        {
            return;
        }
        
        GUIStyle leftLabelStyle = new GUIStyle("elo_box");
        leftLabelStyle.wordWrap = false;
        
        var textStyle = new GUIStyle("label");
        textStyle.wordWrap = false;
        textStyle.richText = false;
        textStyle.clipping = TextClipping.Overflow;
        textStyle.alignment = TextAnchor.MiddleLeft;

        // With a place, its square box (row height) is drawn first and the icons start at x +
        // height + padd/4; otherwise they start at x + padd. Each later element moves by iconSize
        // + padd/4, so with a rating icon the badge is in slot 1 and the name in slot 2; without
        // it, the badge is in slot 0 and the name in slot 1.
        int row = 0;
        if (place > 0)
        {
            row++;
            GUI.Label(Helper.Padd(new Rect(lastRect.x, lastRect.y, lastRect.height, lastRect.height), 2),
                      place + ".", "elo_box");
            iconPos.x = prevY + (lastRect.height + padd/4)*row;
            prevY = iconPos.x;
            row--;
        }
        else
        {
            prevY = lastRect.x + padd;
        }

        if (showRatingIcon)
        {
            row++;
            iconPos.x = prevY;
            GUI.DrawTexture(iconPos, info.Rating.Icon, ScaleMode.ScaleToFit);
            iconPos.x = prevY + (iconSize + padd / 4) * row;
        }

        row++;
        // team icon
        GUI.DrawTexture(iconPos, info.BadgeIcon, ScaleMode.ScaleToFit);
        
        iconPos.x = prevY + (iconSize + padd / 4) * row + Screen.height*0.003f;
        
        // team name
        GUI.Label(new Rect(iconPos.x, iconPos.y, lastRect.width, iconPos.height), info.Name, textStyle);
        Profile.Instance.DrawEloBox(Helper.Padd(new Rect(lastRect.xMax - Screen.height*0.2f, lastRect.y, Screen.height*0.2f, lastRect.height), 2), 
            info.Rating.EloFormated);
        if (!TouchHelper.Instance.IsSliding && selected == null)
        {
            // Absolute GUI calls add no layout entries, so GetLastRect still returns the reserved
            // row rect, and the invisible button covers the whole row.
            if (GUI.Button(GUILayoutUtility.GetLastRect(), string.Empty, GUIStyle.none))
            {
                selected = info;
            }
        }
    }

    /// <summary>
    /// Draws a team invite card with a rating icon, a 1 px vertical divider and the invite text
    /// with the team name; clicking sets the ref selection (typed object) to the team, under the
    /// same slide and already-selected rules as DrawTeamRow.
    /// </summary>
    public void DrawTeamInvite(TeamInfo info, ref object selected)
    {
        GUIStyle labelStyle = new GUIStyle("center");
        labelStyle.normal.background = Loader.GetTexture("char/league_ladder_row");
        labelStyle.margin = GUIPlus.GetOffset(Screen.height * 0.01f);
        labelStyle.padding = GUIPlus.GetOffset(Screen.height * 0.01f);
        labelStyle.border = GUIPlus.GetOffset(5);
        var left = new GUIStyle("left");
        left.wordWrap = false;
        var center = new GUIStyle("center");
        center.wordWrap = false;

        // Icon is 0.09h while the inner column is 0.08h tall; the divider line spans innerSize,
        // centred on the empty label's rect.
        float iconSize = Screen.height*0.09f;

        GUILayout.BeginHorizontal(labelStyle);
        GUI.color = Color.white;

        float innerSize = Screen.height*0.08f;
        GUILayout.BeginVertical(GUILayout.Height(innerSize));
        GUILayout.Space(padd/4);
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();
        GUILayout.Space(padd/3);
        GUIPlus.DrawTexture(info.Rating.Icon, iconSize);
        GUILayout.Space(padd/2);
        GUILayout.Label(string.Empty, "center");
        Rect rect = GUILayoutUtility.GetLastRect();
        GUI.DrawTexture(new Rect(rect.center.x, rect.center.y - innerSize / 2, 1, innerSize), Loader.GetTexture("Leaderboard/vertical"));
        GUILayout.Space(padd/2);
        GUILayout.BeginVertical();
        GUILayout.Label(L._("chat_team_invite"), left);
        GUILayout.Label(info.Name, left);
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();

        if (!TouchHelper.Instance.IsSliding && selected == null)
        {
            if (GUI.Button(GUILayoutUtility.GetLastRect(), string.Empty, GUIStyle.none))
            {
                selected = info;
            }
        }
    }

    public override void Update()
    {
        base.Update();
        // On the join/league tab and the top tab, infoPos collapses to zero unless a TeamWindow
        // message is open, so basePos below gets the full height.
        if (selectedTab == 1 || selectedTab == 3)
        {
            if (GUIManager.Instance.WindowMessage == null || !(GUIManager.Instance.WindowMessage is TeamWindow))
            {
                this.infoPos = new Rect();
            }
        }

        // Tabs take 10% of screen height and basePos the rest minus infoPos: at h=1000 with pos
        // height 900, basePos is 800 - infoPos.height tall.
        float whSize = Screen.height*0.1f;
        tabsPos = new Rect(pos.x, pos.y, pos.width, whSize);
        basePos = new Rect(pos.x, pos.y + whSize, pos.width, pos.height - whSize - infoPos.height);

        // A touch slide scrolls whichever recorded scroll rect contains the slide's start point;
        // the description and the list are checked separately.
        if (TouchHelper.Instance.IsSliding)
        {
            if (scrollingPositions.Contains(TouchHelper.Instance.StartPos))
            {
                scroll += TouchHelper.Instance.scroll;
            }
            if (descTeamPos.Contains(TouchHelper.Instance.StartPos))
            {
                descScroll += TouchHelper.Instance.scroll;
            }
        }
    }
}
