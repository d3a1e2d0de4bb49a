/*
 * Runs the in-match screen on the "map" level. Each frame it pumps the network client, moves the
 * camera after the local player's soul, and records when the local player takes the lead. It then
 * draws either the in-game overlay or the end-of-match rewards screen. OnEndGame receives the
 * final scores, switches currentWindow to Rewards, sets EndGame and builds the sorted ally and foe
 * lists that DrawRewards shows; OnNewGame clears that window state. Draw uses immediate-mode GUI
 * calls, so it must run during Unity's GUI pass. ButtonLeave, reached from Escape or the leave
 * button, disconnects and loads the "char" level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MapGui : MonoBehaviour
{
    /// <summary>
    /// Public static string, assigned in the static constructor, which runs before any member of
    /// the class is first used.
    /// </summary>
    public static String p2;
    static MapGui()
    {
        p2 = "YOUR_P2_SECRET";
    }
    
    /// <summary>
    /// True when the winner name passed to OnEndGame equals the local player's name; quitAction in
    /// ButtonLeave sets it back to false.
    /// </summary>
    private bool isWinner;
    /// <summary>
    /// Smoothed copy of the soul's shooting vector; LateUpdate adds it to the camera target so the
    /// view leans toward where the player aims.
    /// </summary>
    private Vector3 cameraDeltaPos;
    private bool showDebug;
    /// <summary>
    /// Seconds spent not in the Joined state while no team invite is active; Update resets it after
    /// each ping error and whenever the client is joined.
    /// </summary>
    private float connectingTimer;
    /// <summary>
    /// Set in Awake, so it points at whichever MapGui woke most recently.
    /// </summary>
    public static MapGui Instance { get; private set; }

    public Dictionary<string, Rect> ElementsGUI;
    public WindowInGame currentWindow;

    /// <summary>
    /// Leader found on the previous FixedUpdate check, compared by reference so a change of leader
    /// is detected once.
    /// </summary>
    private GamePlayer currentFirstPlayer;
    /// <summary>
    /// Time.time at the moment the local player last became the leader; it stays 0 if that never
    /// happened.
    /// </summary>
    private float firstplaceTime;

    /// <summary>
    /// Both lists are built only in OnEndGame and stay null before its first call. In non-team
    /// games allyTeam holds every player and foesTeam stays empty.
    /// </summary>
    private List<SendInfoData> allyTeam;
    private List<SendInfoData> foesTeam;

    private float TablePadding
    {
        get { return Screen.height * 0.01f; }
    }

    /// <summary>
    /// Registers the singleton and creates the rect dictionary before any other callback on this
    /// component runs.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        ElementsGUI = new Dictionary<string, Rect>();
    }

    /// <summary>
    /// Switches the GUI to the rewards window, plays the end sound, and builds the score tables. In
    /// team games it splits players by team and puts a summary row at the top of each side.
    /// </summary>
    public void OnEndGame(IEnumerable<SendInfoData> endGamePlayers, string winner)
    {
        GUIManager.Instance.window = GUIManager.WindowEnum.InGame;
        Camera.main.orthographicSize = 4f;
        // The winner is matched by display name, not by player object.
        isWinner = winner == Client.Instance.Player.Name;

        // The achievement needs a win and less than 10 seconds since the local player last took
        // first place. For example, taking the lead at 95.0 s and the match ending at 103.0 s
        // gives 8 s, which unlocks it.
        if (isWinner && Time.time - firstplaceTime < 10) Achievements.Unlock("YOUR_HERO10SEC_ACHIEVEMENT_ID");
        currentWindow = WindowInGame.Rewards;

        if (MapScene.Instance != null) MapScene.Instance.StartSoundCross(true, isWinner);

        EndGame = true;

        PlayerInterface.inst.Banners.Clear();

        allyTeam = new List<SendInfoData>();
        foesTeam = new List<SendInfoData>();

        if (Client.Instance.CurrentGameType == GameTypeEnum.Team)
        {
            allyTeam.AddRange(endGamePlayers.Where(o => o.team == Client.Instance.Player.PlayerTeam));
            // Foes are every end-game player whose team differs from the local player's.
            foesTeam.AddValues(endGamePlayers.Where(o => o.team != Client.Instance.Player.PlayerTeam));

            // LINQ OrderBy is stable and each call re-sorts the whole list, so the last call is
            // the primary key. The result is kills descending, then deaths ascending, then assists
            // descending, then player name ascending. With 5/2/1 and 5/1/0 for
            // kills/deaths/assists, the second row comes first because it has fewer deaths.
            foesTeam = foesTeam.OrderBy(o => o.player).OrderByDescending(o => o.assists).OrderBy(o => o.deaths).OrderByDescending(o => o.kills).ToList();
        }
        else
        {
            // Without teams every player goes into the single ally table.
            allyTeam = new List<SendInfoData>(endGamePlayers);
        }

        // Same four-key ordering as the foe list, applied to whichever ally list was built above.
        allyTeam = allyTeam.OrderBy(o => o.player).OrderByDescending(o => o.assists).OrderBy(o => o.deaths).OrderByDescending(o => o.kills).ToList();

        if (Client.Instance.CurrentGameType == GameTypeEnum.Team)
        {
            var teamData = new SendInfoData();
            // Summary rows sum deaths and assists over the team and set dontReport, so TableRow
            // shows no report button for them. Insert at index 0 places each above its team after
            // sorting.
            teamData.player = L._("team_blue");
            // In invite-team play and capture, team kills are the sum of the listed players. Otherwise
            // they come from the TDM mode's own frag counters, which can differ from the player sum.
            if (TeamInviteManager.Instance.State != TeamInviteManager.ManagerStateEnum.None || !(NpcManager.Instance.NpcMode is TdmMode))
                teamData.kills = allyTeam.Sum(o => o.kills);
            else
                teamData.kills = ((TdmMode)NpcManager.Instance.NpcMode).AllyTeamFrags;

            teamData.deaths = allyTeam.Sum(o => o.deaths);
            teamData.assists = allyTeam.Sum(o => o.assists);
            teamData.dontReport = true;
            allyTeam.Insert(0, teamData);

            teamData = new SendInfoData();
            teamData.player = L._("team_red");
            if (TeamInviteManager.Instance.State != TeamInviteManager.ManagerStateEnum.None || !(NpcManager.Instance.NpcMode is TdmMode))
                teamData.kills = foesTeam.Sum(o => o.kills);
            else
                teamData.kills = ((TdmMode)NpcManager.Instance.NpcMode).EnemyTeamFrags;

            teamData.deaths = foesTeam.Sum(o => o.deaths);
            teamData.assists = foesTeam.Sum(o => o.assists);
            teamData.dontReport = true;

            foesTeam.Insert(0, teamData);
        }
    }

    /// <summary>
    /// Returns to the plain in-game overlay and stops the end sound. allyTeam and foesTeam are left
    /// as they are until the next OnEndGame.
    /// </summary>
    public void OnNewGame()
    {
        currentWindow = WindowInGame.None;

        if (MapScene.Instance != null) MapScene.Instance.StartSoundCross(false, false);

        EndGame = false;
    }

    /// <summary>
    /// Runs only while the achievement still needs checking and there are players. It finds the
    /// current leader and stamps firstplaceTime when the leader changes to the local player.
    /// </summary>
    private void FixedUpdate()
    {
        if (Achievements.IsNeedCheckHero10sec() && Client.Instance.Players.Count > 0)
        {
            // Stable chained sorts make Frags descending the primary key, then Assists ascending,
            // then Deaths descending, then Name. First takes the top row.
            var firstPlayer = Client.Instance.GamePlayers.OrderBy(o => o.Name).OrderByDescending(o => o.Deaths.Value).OrderBy(o => o.Assists.Value).OrderByDescending(o => o.Frags.Value).First();

            if (firstPlayer != currentFirstPlayer)
            {
                // The time is stamped only when the lead passes to the local player, not when
                // another player takes it.
                if (firstPlayer == Client.Instance.Player)
                {
                    firstplaceTime = Time.time;
                }
                currentFirstPlayer = firstPlayer;
            }
        }
    }

    /// <summary>
    /// True between OnEndGame and OnNewGame or a leave; Escape and Draw use it to choose the
    /// rewards screen over a loading view.
    /// </summary>
    public bool EndGame;

    /// <summary>
    /// Handles server-test bot keys, Escape, and the connection watchdog, then pumps the Photon
    /// client. Escape and the watchdog run only while the "map" level is loaded.
    /// </summary>
    private void Update()
    {
        // F4 removes a bot and then calls SetBotRoom; F3 adds one bot. Both work only in
        // server-test builds and before the level check.
        if (Options.IsServerTest && Input.GetKeyDown(KeyCode.F4))
        {
            NpcManager.Instance.RemoveBot();
            NpcManager.Instance.SetBotRoom();
        }

        if (Options.IsServerTest && Input.GetKeyDown(KeyCode.F3))
        {
            NpcManager.Instance.CreateBots(1);
        }

        // On other levels nothing below runs, including Client.Service, so this component then
        // handles no network traffic.
        if (Application.loadedLevelName != "map") return;

        // Escape is handled only outside the tutorial or in its Practice2 stage. If an overlay
        // window is open it closes it, unless the match has ended. On the bare in-game view it
        // asks for confirmation before leaving.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.None || GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Practice2)
            {
                if (GUIManager.Instance.window != GUIManager.WindowEnum.InGame || currentWindow != WindowInGame.None)
                {
                    if (EndGame) return;
                    GUIManager.Instance.window = GUIManager.WindowEnum.InGame;
                    currentWindow = WindowInGame.None;
                    EndGame = false;
                }
                else
                {
                    ButtonLeave(true);
                }
            }
        }

        // After more than 10 s without being joined, a ping error is shown and the timer restarts.
        // A lasting disconnect therefore shows the error about every 10 s.
        if (TeamInviteManager.Instance.State == TeamInviteManager.ManagerStateEnum.None)
        {
            if (Client.Instance == null || Client.Instance.State != ClientState.Joined)
            {
                connectingTimer += Time.deltaTime;
                if (connectingTimer > 10f)
                {
                    GUIManager.Instance.PingError();
                    connectingTimer = 0f;
                }
            }
            else connectingTimer = 0f;
        }

        if (Client.Instance == null) return;

        // Service sends queued outgoing commands and dispatches incoming events for the Photon
        // client.
        Client.Instance.Service();
    }

    /// <summary>
    /// Moves the camera after all Update calls so it follows positions already set this frame. A
    /// dead, hidden avatar snaps the view to the origin; otherwise the camera eases toward the
    /// soul.
    /// </summary>
    private void LateUpdate()
    {
        if (Application.loadedLevelName != "map") return;
        if (Client.Instance.CurrentRoom != null && Client.Instance.Player.AttachedAvatar != null)
        {
            if (!Client.Instance.Player.Alive && !Client.Instance.Player.AttachedAvatar.Visible)
            {
                Camera.main.transform.position = new Vector3(0, 0, -10);
            }
            else if (Soul.Instance != null)
            {
                // Lerp with t = deltaTime*5 closes about 5/60 of the gap to size 4 each frame at
                // 60 fps. This undoes other zoom changes smoothly.
                Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, 4f, Time.deltaTime * 5f);

                cameraDeltaPos = Vector2.Lerp(cameraDeltaPos, Soul.Instance.ShootingVector, Time.deltaTime * 3f);

                // The target sits one unit above the soul plus twice the smoothed aim offset. z is
                // forced to -10 so the camera stays in front of the 2D scene.
                var target = Soul.Instance.transform.position + Vector3.up + cameraDeltaPos * 2f;
                target.z = -10;
                Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, target, Time.deltaTime * 5f);
            }
        }
    }

    /// <summary>
    /// Draws one frame of GUI for the current window, then the server-test debug panel.
    /// </summary>
    public void Draw()
    {
        switch (currentWindow)
        {
            case WindowInGame.None:

                TutorFinger();

                // While the client is not joined, the loading screen is drawn on top (depth -10)
                // and the debug panel is skipped this frame.
                if (Client.Instance != null && Client.Instance.State != ClientState.Joined)
                {
                    GUI.depth = -10;
                    LoadingManager.Instance.DrawLoading();
                    return;
                }
                
                break;
            // Rewards window: once EndGame is set it draws the top panel and results, with input
            // disabled while a message box is open. Otherwise it shows a spinner and a disabled
            // top panel.
            case WindowInGame.Rewards:
                if (EndGame)
                {
                    GUI.enabled = GUIManager.Instance.GuiEnabled;
                    GUIManager.Instance.DrawTopPanel();
                    GUI.enabled = !GUIManager.Instance.message.IsOpened;
                    DrawRewards();
                }
                else
                {
                    DrawLoading();
                    GUI.enabled = false;
                    GUIManager.Instance.DrawTopPanel();
                }
                break;
        }

        // In server-test builds an invisible button over the bottom-left tenth of the screen opens
        // the debug panel. Nothing in this class sets showDebug back to false.
        if (Options.IsServerTest)
        {
            var optRect = new Rect(0, Screen.height * 0.9f, Screen.width * 0.1f, Screen.height * 0.1f);
            if (showDebug)
            {
                GUILayout.BeginArea(new Rect(0, 0, Screen.height * 0.3f, Screen.height));
                GUILayout.FlexibleSpace();
                GUILayout.Label("p.v. " + Constants.protocolVersion);
                GUILayout.Label(Client.Instance.MasterServerAddress.Split('.')[0]);
                GUILayout.Label("ping: " + Client.Instance.RoundTripTime.ToString("0"));
                GUILayout.Label("fps: " + Fps.fpsRate.ToString("0"));
                if (Client.Instance.LocalPlayer.IsMasterClient)
                {
                    if (GUILayout.Button("add bot"))
                    {
                        NpcManager.Instance.CreateBots(1);
                    }
                    if (GUILayout.Button("remove bot"))
                    {
                        NpcManager.Instance.RemoveBot();
                        NpcManager.Instance.SetBotRoom();
                    }
                }
                GUILayout.EndArea();
            }
            else
            {
                if (GUI.Button(optRect, string.Empty, GUIStyle.none))
                {
                    showDebug = true;
                }
            }
        }
    }

    /// <summary>
    /// Full-screen dimmed background with a loading icon spinning at 300 degrees per second below
    /// the top panel, and a text label under it.
    /// </summary>
    private void DrawLoading()
    {
        GUI.Box(GUIPlus.ScreenRect, string.Empty, "shadow");
        Graphics.DrawTexture(GUIPlus.ScreenRect, Loader.GetTexture("0"), GUIManager.Instance.BackgroundMaterial);   
        
        var bgRect = new Rect(0, GUIManager.Instance.TopPanelSize, Screen.width, Screen.height - GUIManager.Instance.TopPanelSize);
        float iconSize = Mathf.RoundToInt(Screen.height * 0.1f);
        var iconRect = new Rect(bgRect.center.x - iconSize / 2f, bgRect.center.y - iconSize / 2f, iconSize, iconSize).Round();
        var angle = Time.timeSinceLevelLoad * 300;
        
        // RotateAroundPivot changes GUI.matrix, so the saved matrix is restored at once; otherwise
        // the label and later GUI would be drawn rotated.
        var backupMat = GUI.matrix;
        GUIUtility.RotateAroundPivot(angle, iconRect.center);
        GUI.DrawTexture(iconRect, Loader.GetTexture("loading_circle"),ScaleMode.ScaleToFit);
        GUI.matrix = backupMat;

        GUI.Label(new Rect(bgRect.x, bgRect.center.y + iconSize / 2f, bgRect.width, Screen.height * 0.1f), L._("loading_text"), "center");
    }

    /// <summary>
    /// Draws a pulsing finger image over the weapon manager's left arrow while the tutorial asks
    /// for the trial gun. It also shows in Practice2 when the current gun is empty but another
    /// still has ammo.
    /// </summary>
    private void TutorFinger()
    {
        if (InputControls.WeaponManager != null)
        {
            if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.OpenTrialGun || (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Practice2 && Client.Instance.Player.IsEmptyCurrentWeapon() && !Client.Instance.Player.AllGunsIsEmpty()))
            {
                // The size swings by ±5% around 20% of screen height. At 1080 px it runs between
                // about 205 and 227 px.
                var arrSize = Screen.height * 0.2f * (1 + Mathf.Sin(Time.time * 7f) * 0.05f);
                // LArrowPosition.y is subtracted from the screen height, turning a bottom-up y
                // into GUI's top-down y, then shifted up by 5% of the height.
                var rect = new Rect(InputControls.WeaponManager.LArrowPosition.x, Screen.height - InputControls.WeaponManager.LArrowPosition.y - Screen.height * 0.05f, arrSize, arrSize);
                GUI.DrawTexture(rect, Loader.GetTexture("PlayerInterface/finger"), ScaleMode.StretchToFill);
            }
        }
    }

    /// <summary>
    /// Lays out the results screen from top to bottom: title with optional Elo change, reward
    /// column headers, money and experience rows, the score table, and a bottom panel with share
    /// toggle and leave button. All sizes come from screen height so the layout scales with
    /// resolution.
    /// </summary>
    private void DrawRewards()
    {
        var PaddingX = Screen.height * 0.02f;
        var PaddingY = Screen.height * 0.03f;
        RewardInfo inf = null;
        if (Client.Instance != null && Client.Instance.Player != null) inf = Client.Instance.Player.reward;
        var bgRect = new Rect(0, GUIManager.Instance.TopPanelSize, Screen.width, Screen.height - GUIManager.Instance.TopPanelSize);
        Graphics.DrawTexture(bgRect, Loader.GetTexture("0"), GUIManager.Instance.BackgroundMaterial);   
        
        // Team games get a shorter title band (8% of height) with no top padding; other games get
        // 10% plus PaddingY.
        var ctRect = new Rect(bgRect.x,
            bgRect.y + (Client.Instance.CurrentGameType == GameTypeEnum.Team ? 0 : PaddingY), 
            bgRect.width, 
            Client.Instance.CurrentGameType == GameTypeEnum.Team ? Screen.height * 0.08f : Screen.height * 0.1f);
        var titleStyle = GUIPlus.BigStyle("center");
        titleStyle.normal.background = Loader.GetTexture("Game/fon_win_defeat");
        var eloStyle = GUIPlus.SmallStyle("left");
        eloStyle.normal.textColor = new Color(0.8f, 0.8f, 1f);
        eloStyle.fontStyle = FontStyle.Bold;
        if (inf != null)
        {
            // Ranked missions show victory or defeat; other missions show mission complete or
            // lost. With no reward data, the lost text is shown.
            if (inf.Money.Misssion.Type == MissionEnum.RankedSolo || inf.Money.Misssion.Type == MissionEnum.RankedTDM)
            {
                if (inf.isMissionComplete)
                {
                    GUI.Label(ctRect, L._("victory"), titleStyle);
                }
                else
                {
                    GUI.Label(ctRect, L._("defeat"), titleStyle);
                }
            }
            else
            {
                if (inf.isMissionComplete)
                {
                    GUI.Label(ctRect, L._("mission_complete"), titleStyle);
                }
                else
                {
                    GUI.Label(ctRect, L._("mission_lose"), titleStyle);
                }
            }
            // The Elo text sits in a band from 3 to 1 title heights left of the right edge. The
            // icon is drawn square at the title font size, 0.8 heights from the edge.
            if (inf.EloChange != 0)
            {
                GUI.Label(new Rect(ctRect.xMax - ctRect.height * 3, ctRect.y, ctRect.height * 2, ctRect.height), inf.EloFormated,
                    GUIPlus.BigStyle("right"));
                GUI.DrawTexture(new Rect(ctRect.xMax - ctRect.height * 0.8f, ctRect.center.y - titleStyle.fontSize / 2,
                    titleStyle.fontSize, titleStyle.fontSize), Loader.GetTexture("Char/elo_icon"), ScaleMode.ScaleToFit);
            }
        }
        else
        {
            GUI.Label(ctRect, L._("mission_lose"), titleStyle);
        }

        var rowHeight = Screen.height * 0.05f;
        
        var descWidth = Screen.height * 0.4f;
        var row0Rect = new Rect(bgRect.x + PaddingX, ctRect.yMax + PaddingY * 0.3f, bgRect.width - PaddingX * 2, rowHeight).Round();

        // The space right of the description is split into quarters for the headers, placed at
        // 0.1, 1.4 and 2.7 quarters. At 1920x1080: row width 1876.8, descWidth 432, quarter 361.2,
        // so the first header starts at x = 21.6 + 432 + 36.1 ≈ 489.7.
        var smbWidth = (row0Rect.width - descWidth) / 4;

        // inf may still be null here, as in the title block above.
        GUI.Label(new Rect(row0Rect.x + descWidth + smbWidth * 0.1f, row0Rect.y, smbWidth, row0Rect.height), L._(inf != null && inf.IsMatchWinner ? "first_place" : "defeat"), "normalized");
        GUI.Label(new Rect(row0Rect.x + descWidth + smbWidth * 1.4f, row0Rect.y, smbWidth, row0Rect.height), L._("reward_mission"), "normalized");
        GUI.Label(new Rect(row0Rect.x + descWidth + smbWidth * 2.7f, row0Rect.y, smbWidth, row0Rect.height), L._("reward_premium"), "normalized");

        var row1Rect = new Rect(bgRect.x + PaddingX, row0Rect.yMax, bgRect.width - PaddingX * 2, rowHeight).Round();
     
        // The money and experience rows are drawn only with reward data; their y positions are
        // still computed, so the table below does not move.
        if (inf != null) RewardRow(row1Rect, string.Format("{0} (<b>+ {1}</b>)",L._("soft_name"), inf.Money.TotalValue), inf.Money);

        var row2Rect = new Rect(bgRect.x + PaddingX, row1Rect.yMax + PaddingY * 0.3f, bgRect.width - PaddingX * 2, rowHeight).Round();

        if (inf != null) RewardRow(row2Rect, string.Format("{0} (<b>+ {1}</b>)", L._("exp_name"), inf.Exp.TotalValue), inf.Exp);

        var tableHeigth = Screen.height * 0.05f;

        var tableRect = new Rect(bgRect.x, row2Rect.yMax + PaddingY, bgRect.width, tableHeigth).Round();

        var cellStyle = new GUIStyle("normalized");
        cellStyle.alignment = TextAnchor.MiddleLeft;
        cellStyle.padding.left = (int)(Screen.height * 0.02f);

        // The header cells each take one fifth of the width, matching the five columns that
        // TableRow draws; the header is 1.2 row heights tall.
        var cellRect = new Rect(tableRect.x, tableRect.y, 
            tableRect.width * 0.2f, tableRect.height * 1.2f);

        GUI.Label(cellRect, L._("table_player"), cellStyle);

        cellRect.x += cellRect.width;
        GUI.Label(cellRect, L._("table_kills"), "center");

        cellRect.x += cellRect.width;
        GUI.Label(cellRect, L._("table_deaths"), "center");

        cellRect.x += cellRect.width;
        GUI.Label(cellRect, L._("table_assists"), "center");

        cellRect.x += cellRect.width;
        // The report column header is drawn as a button, but its click result is not used.
        GUI.Button(cellRect, L._("table_report"), "center");

        tableRect.y += tableRect.height;

        var horLineRect = new Rect(tableRect.x, tableRect.y, tableRect.width, 1f).Round();
        GUI.DrawTexture(horLineRect, Loader.GetTexture("Leaderboard/horizontal"), ScaleMode.StretchToFill);

        // Each row moves tableRect down by one row height. In team games a separator line is drawn
        // between the ally block (blue tint) and the foe block (red tint). Only ally rows can get
        // the self highlight.
        if (Client.Instance.CurrentGameType == GameTypeEnum.Team)
        {
            foreach (var player in allyTeam)
            {
                // The local row is found by matching the character name from WebClient, not the
                // Photon player object.
                if (player.player == WebClient.Instance.CharacterData.Name)
                {
                    GUI.Box(tableRect, string.Empty, "self_row");
                }
                TableRow(tableRect, player.player, player.kills, player.deaths, player.assists, new Color(0, 0.5f, 1, 1), player.dontReport);
                tableRect.y += tableRect.height;
            }

            horLineRect = new Rect(tableRect.x, tableRect.y, tableRect.width, 1f).Round();
            GUI.DrawTexture(horLineRect, Loader.GetTexture("Leaderboard/horizontal"), ScaleMode.StretchToFill);

            foreach (var player in foesTeam)
            {
                TableRow(tableRect, player.player, player.kills, player.deaths, player.assists, new Color(1, 0, 0, 1), player.dontReport);
                tableRect.y += tableRect.height;
            }
        }
        else
        {
            foreach (var player in allyTeam)
            {
                if (player.player == WebClient.Instance.CharacterData.Name)
                {
                    GUI.Box(tableRect, string.Empty, "self_row");
                }
                TableRow(tableRect, player.player, player.kills, player.deaths, player.assists, Color.white, player.dontReport);
                tableRect.y += tableRect.height;
            }
        }

        var bottomLineH = Screen.height * 0.006f;
        // Bottom bar covering the lowest 13% of the screen, with a thin blue line along its top
        // edge.
        var bottomPanelRect = new Rect(0, Screen.height - Screen.height * 0.13f, Screen.width, Screen.height * 0.13f);
        GUI.DrawTexture(bottomPanelRect, Loader.GetTexture("TopPanel/bg"), ScaleMode.StretchToFill);
        GUI.DrawTexture(new Rect(0, bottomPanelRect.y, Screen.width, bottomLineH), Loader.GetTexture("Shop/blue_line"), ScaleMode.StretchToFill);

        var btPadding = Screen.height * 0.02f;
        var btWidth = Screen.height * 0.25f;
        var btHeight = Screen.height * 0.1f;
        
        var sharePanelRect = bottomPanelRect.Padd(btPadding);

        // The share area is the padded bar minus room for the leave button and its padding. The
        // button is right-aligned and centred on the share area's vertical middle.
        sharePanelRect.width -= btWidth + btPadding * 2;

        var btLeaveRect = new Rect(bgRect.xMax - btWidth - btPadding, sharePanelRect.center.y - btHeight / 2, btWidth, btHeight);

        // The share controls appear only outside the tutorial. The toggle writes straight into
        // LocalAccount.AutoShareFacebook each frame.
        if(TutorialMain.Instance.State == TutorialMain.StateEnum.None)
        {
            var labelStyle = new GUIStyle("normalized");
            GUI.Label(new Rect(sharePanelRect.x, sharePanelRect.y, descWidth, sharePanelRect.height), L._("viralka_connected"), labelStyle);
            GUI.DrawTexture(new Rect(sharePanelRect.x + descWidth + btPadding, sharePanelRect.y, sharePanelRect.height, sharePanelRect.height), Loader.GetTexture("Share/facebook"), ScaleMode.StretchToFill, true, 0);
            LocalAccount.Instance.AutoShareFacebook = GUI.Toggle(new Rect(sharePanelRect.x + descWidth + sharePanelRect.height + btPadding * 2, sharePanelRect.y, sharePanelRect.height, sharePanelRect.height), LocalAccount.Instance.AutoShareFacebook, string.Empty, "toggle_");
        }

        // Leaving happens before sharing. If sharing is on, the choice is saved to PlayerPrefs,
        // and then either the share is posted or a login starts with the share queued in
        // OnLoginAction.
        if (GUI.Button(btLeaveRect, L._("leave_button"), "green_button"))
        {
            ButtonLeave();
            if (TutorialMain.Instance.State == TutorialMain.StateEnum.None && LocalAccount.Instance.AutoShareFacebook)
            {
                PlayerPrefs.SetInt("AutoShareFacebook", 1);
                PlayerPrefs.Save();
                if (FacebookPlugin.Instance.isLogined)
                {
                    FacebookPlugin.Instance.Share(LocalAccount.Instance.SharingImageUrl);
                }
                else
                {
                    FacebookPlugin.Instance.Login();
                    FacebookPlugin.Instance.OnLoginAction = () => FacebookPlugin.Instance.Share(LocalAccount.Instance.SharingImageUrl);
                }
            }
        }
    }
    /// <summary>
    /// Draws one score row as five one-fifth cells: name, kills, deaths, assists, and an optional
    /// report button.
    /// </summary>
    private void TableRow(Rect rowPos, string plName, int plKills, int plDeaths, int plAssists, Color color, bool hideReport = false)
    {
        var cellStyle = new GUIStyle("normalized");
        cellStyle.alignment = TextAnchor.MiddleLeft;
        cellStyle.wordWrap = false;
        cellStyle.clipping = TextClipping.Overflow;
        cellStyle.padding.left = (int)(Screen.height * 0.02f);

        var cellRect = new Rect(rowPos.x, rowPos.y, 
            rowPos.width * 0.2f, rowPos.height).Round();

        // The team color tints only the text cells, and only in team games. GUI.color is restored
        // before the report button so the button keeps its normal color.
        var tmpColor = GUI.color;
        if (Client.Instance.CurrentGameType == GameTypeEnum.Team)
            GUI.color = color;
        
        GUI.Label(cellRect, plName, cellStyle);

        cellRect.x += cellRect.width;
        GUI.Label(cellRect, plKills.ToString(), "normalized");

        cellRect.x += cellRect.width;
        GUI.Label(cellRect, plDeaths.ToString(), "normalized");

        cellRect.x += cellRect.width;
        GUI.Label(cellRect, plAssists.ToString(), "normalized");

        cellRect.x += cellRect.width;

        GUI.color = tmpColor;

        // The report button is hidden for summary rows, for the local player, and for names
        // already in LastReports. Adding the name right after a click removes the button from the
        // next frame, so each name is reported at most once while it stays in that list.
        if (!hideReport)
        {
            if (plName != Client.Instance.LocalPlayer.Name)
            {
                if (!LocalAccount.Instance.LastReports.Contains(plName))
                {
                    if (GUI.Button(cellRect, Loader.GetTexture("Game/report"), "normalized"))
                    {
                        StartCoroutine(WebClient.SendReport(plName, Client.Instance.CurrentRoom.GetHashedName()));
                        LocalAccount.Instance.LastReports.Add(plName);
                    }
                }
            }
        }

    }
    /// <summary>
    /// Draws one reward line: a description on the left, then three cells each 32% of the remaining
    /// width, for base, mission and premium amounts.
    /// </summary>
    private void RewardRow(Rect pos, string text, RewardInfo.DataRow data)
    {
        var descWidth = Screen.height * 0.4f;
        GUI.Label(new Rect(pos.x, pos.y, descWidth, pos.height), text, "left");
        var smbWidth = pos.width - descWidth;

        var cellWidth = smbWidth * 0.32f;
        var totalRect = new Rect(pos.x + descWidth, pos.y, cellWidth, pos.height);
        var missionRect = new Rect(pos.x + descWidth + cellWidth, pos.y, cellWidth, pos.height);
        var premiumRect = new Rect(pos.x + descWidth + cellWidth * 2, pos.y, cellWidth, pos.height);

        // Each cell draws an empty "reward_pb" background first, then the value label over it.
        GUI.Label(totalRect, string.Empty, "reward_pb");
        GUI.Label(totalRect, "+" + data.BaseRewardValue, "reward_fill");

        GUI.Label(missionRect, string.Empty, "reward_pb");
        // Mission and premium amounts always appear. They use the filled style only when the
        // mission was completed or the player is premium. Premium also drops the "+" prefix when
        // not active.
        if (data.isMissionComplete)
        {
            GUI.Label(missionRect, "+" + data.MissionRewardValue, "reward_fill");
        }
        else
        {
            GUI.Label(missionRect, "+" + data.MissionRewardValue, "normalized");
        }

        GUI.Label(premiumRect, string.Empty, "reward_pb");
        if (data.IsPremium)
        {
            GUI.Label(premiumRect, "+" +  data.PremiumValue, "reward_fill");
        }
        else
        {
            GUI.Label(premiumRect, data.PremiumValue.ToString(), "normalized");
        }
    }

    /// <summary>
    /// Leaves the match. With showMessage a confirmation box (cancel or ok) is shown first; without
    /// it the exit happens at once.
    /// </summary>
    public void ButtonLeave(bool showMessage = false)
    {
        // The exit marks the room Stopped when there is one, closes the window, disconnects the
        // client, and loads the "char" level.
        Action quitAction = () =>
        {
            isWinner = false;
            if (Client.Instance.CurrentRoom != null)
                Client.Instance.CurrentRoom.GameStatus = GameRoom.GameStatusEnum.Stopped;

            currentWindow = WindowInGame.None;

            Client.Instance.Disconnect();
            Debug.Log("Return to char scene");

            Application.LoadLevel("char");
        };

        if (showMessage)
        {
            GUIManager.Instance.message.AddMessageNoCancel(new Message(L._("quit_match"), new Vector2(Screen.height * 0.9f, Screen.height * 0.4f), new Message.Button[]
                    {
                        new Message.Button(L._("cancel"), () => GUIManager.Instance.message.Hide(false), true),
                        new Message.Button(L._("ok"), () =>
                        {
                            GUIManager.Instance.message.Hide(true);
                            quitAction();
                        })
                    }));
        }
        else
        {
            quitAction();
        }
    }


    /// <summary>
    /// In-match windows drawn by Draw: None is the plain in-game overlay, Rewards is the
    /// end-of-match screen.
    /// </summary>
    public enum WindowInGame
    {
        None,
        Rewards,
    }
}
