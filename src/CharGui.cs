/*
 * Draws the main menu screen. The screen has a leaderboard on the left, a special-offers banner,
 * and a vertical panel on the right with the wheel, Play Games, Armory and Play buttons. StartGame
 * turns a chosen mission into room settings and loads the Map scene. The leaderboard switches
 * between solo and team ladders. It scrolls by touch in Update, using the list rectangle stored in
 * scollPos during the last drawn frame. LeaderboardRow reads the same rectangle to skip rows that
 * are off-screen. When the player's own row is not visible, it is pinned below the list.
 */
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;
using HttpData;
using UnityEngine;
using System;

public class CharGui : MonoBehaviour
{
    /// <summary>
    /// Singleton reference, assigned in Awake.
    /// </summary>
    public static CharGui Instance { get; private set; }
    /// <summary>
    /// Starts at -1. StartGame sets it when a trial gun mission starts: to 0 in the OpenTrialGun
    /// tutorial stage, otherwise to the index of the slot the gun was equipped into.
    /// </summary>
    public int needSelectWeapon = -1;
    public static string p1 = "YOUR_PUBLIC_KEY_PART_1";

    /// <summary>
    /// The scroll offset is shared by the solo and team ladders, so switching tabs keeps the
    /// current offset.
    /// </summary>
    Vector2 lbScroll;
    /// <summary>
    /// The screen rectangle of the scrolling list, written while the ladder is drawn.
    /// </summary>
    Rect scollPos;
    bool isPlayerVisibleInLadder;
    Texture2D horizontalLine;
    GUIStyle smallLabel;
    bool isTeamLadder;
    /// <summary>
    /// The row font is 2.7% of the screen height, with top padding of a fifth of that. At 1080
    /// pixels high, the font is 29 and the padding is 5.
    /// </summary>
    void Awake()
    {
        Instance = this;
        Application.targetFrameRate = 60;

        horizontalLine = Loader.GetTexture("Leaderboard/horizontal");

        smallLabel = new GUIStyle();
        smallLabel.normal.textColor = Color.white;
        smallLabel.alignment = TextAnchor.MiddleCenter;
        smallLabel.fontSize = (int)(Screen.height * 0.027f);
        smallLabel.padding.top = smallLabel.fontSize / 5;
        smallLabel.wordWrap = false;
        smallLabel.richText = false;
        smallLabel.clipping = TextClipping.Clip;
    }

    void Update()
    {
        // Touch scrolling applies only when the slide started inside the list rectangle from the
        // last draw.
        if (TouchHelper.Instance.IsSliding && scollPos.Contains(TouchHelper.Instance.StartPos))
            lbScroll += TouchHelper.Instance.scroll;

        // Sizes are recomputed every frame so that they follow changes in screen resolution.
        smallLabel.fontSize = (int)(Screen.height * 0.027f);
        smallLabel.padding.top = smallLabel.fontSize / 5;
    }

	public void Draw(Rect pos)
    {
        { // Black panel on background when tutorial is first opened
            if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Init)
                GUI.DrawTexture(GUIPlus.ScreenRect, Loader.GetTexture("black"), ScaleMode.StretchToFill);
        }

        // All sizes scale with screen height. At 1080 pixels, pad is 21.6, the leaderboard is 378
        // wide, the vertical panel is 216 wide and the banner is 259.2 high.
        float pad = Screen.height * 0.02f;
        pos = new Rect(pos.x + pad, pos.y, pos.width - pad, pos.height - pad);
        float lbWidth = Screen.height * 0.35f;
        float vertWidth = Screen.height * 0.2f;
        float bannerHeight = Screen.height * 0.24f;
        float lbHeight = pos.height - bannerHeight - pad * 2;
        float bannerWidth = pos.width - vertWidth - pad * 2;
        float bannerPosX = pos.x;

        // On screens wider than 1.7:1 (for example, 16:9 is 1.78), the leaderboard takes the full
        // height. The banner then moves to the right of it and loses that width. On narrower
        // screens, the banner runs under the leaderboard.
        if ((float)Screen.width / Screen.height > 1.7f)
        {
            lbHeight += bannerHeight + pad;
            bannerWidth -= lbWidth + pad;
            bannerPosX += lbWidth + pad;
        }
        Rect lbPos = new Rect(pos.x, pos.y + pad, lbWidth, lbHeight);

        GUI.Box(lbPos, string.Empty);
        DrawLeaderboard(lbPos);

        // Special offers banner 
        Rect bannerPos = new Rect(bannerPosX, pos.yMax - bannerHeight, bannerWidth, bannerHeight);
        SpecialOffers.Instance.DrawBanner(bannerPos);

        // Vertical panel
        Rect verticalPanelPos = new Rect(pos.xMax - vertWidth - pad, pos.y, vertWidth, pos.height);

        // Play Games icon and wheel icon
        float iconSize = GUIManager.Instance.TopPanelSize - Screen.height * 0.02f;
        float wheelWidth = iconSize * 1.2f;
        // The wheel button sits in the top-right corner of the vertical panel and is 1.2 icons
        // wide. The Play Games button is placed directly to its left, and only when a connection
        // is needed.
        Rect wheelPos = new Rect(verticalPanelPos.xMax - wheelWidth + Screen.height * 0.01f, verticalPanelPos.y + Screen.height * 0.01f, wheelWidth, iconSize);
        if (GUI.Button(wheelPos, string.Empty, "wheel_button"))
            GUIManager.Instance.window = GUIManager.WindowEnum.Wheel;

        if (PluginManager.Instance.IsNeedConnect())
        {
            Rect gpsPos = new Rect(wheelPos.x - wheelWidth, wheelPos.y, wheelWidth, iconSize);
            GUI.DrawTexture(Helper.Padd(gpsPos, Screen.height * 0.02f), Loader.GetTexture("DropMenu/gpg"), ScaleMode.ScaleAndCrop);
            if (GUI.Button(Helper.Padd(gpsPos, Screen.height * 0.02f), string.Empty, GUIStyle.none))
                PlayGameServices.authenticate();
        }

        // Marks the area between the leaderboard and the right edge, above the banner, as the
        // region for GUIManager.
        GUIManager.Instance.RotateRect = new Rect(pos.x + lbWidth, pos.y + pad, pos.width - lbWidth - pad, pos.height - bannerHeight - pad * 2);
        GUILayout.BeginArea(verticalPanelPos);
        GUILayout.FlexibleSpace();

        // Armory button
        var armoryStyle = GUIPlus.Normalize("menu_mission");
        // If the localized label is wider than the panel, the smaller variant of the same style is
        // used.
        if (armoryStyle.CalcSize(new GUIContent(L._("button_armory"))).x > vertWidth) // If text is too long
            armoryStyle = GUIPlus.SmallStyle("menu_mission");
        if (GUISound.Button(L._("button_armory"), armoryStyle, GUILayout.Height(Screen.height * 0.09f)))
        {
            Shop.Instance.SelectBestItems();
            Shop.Instance.SelectItemTab(GUIManager.Instance.Inventory.Weapon[Inventory.SlotEnum.First]);
        }
        // Graphics.DrawTexture draws immediately, so the highlight is drawn only on Repaint
        // events. Drawing it on layout events too would draw it more than once.
        if (Shop.Instance.ArmoryBlink && GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Init && Event.current.type == EventType.Repaint)
        {
            Rect buttonRect = GUILayoutUtility.GetLastRect();
            Graphics.DrawTexture(buttonRect, Loader.GetTexture("highlightbox"), GUIManager.Instance.LightMaterial);
        }
        GUILayout.Space(Screen.height * 0.02f);

        { // Play button
            if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Init)
                GUI.enabled = true;
            if (GUISound.Button(L._("button_play"), GUIPlus.BigStyle("menu_play"), GUILayout.Height(Screen.height * 0.13f)))
            {
                TutorialAssistant.instance.NeedDraw = false;

                GUIManager.Instance.window = GUIManager.WindowEnum.Missions;
                // The first press of Play during Init moves the tutorial to Lesson1 and shows the
                // assistant.
                if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Init)
                {
                    TutorialMain.Instance.SetStage(TutorialMain.StateEnum.Lesson1);

                    TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 20, TutorialAssistant.PositionTextEnum.Top);
                }
            }
            // This takes the rectangle of the Play button just laid out, so the border and blink
            // textures can be drawn over it.
            Rect buttonRectPlay = GUILayoutUtility.GetLastRect();

            if (Event.current.type == EventType.Repaint)
                Graphics.DrawTexture(buttonRectPlay, Loader.GetTexture("play_borders"), GUIManager.Instance.LightBorderMaterial);
            if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Init || GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.GoToBattle)
            {
                if (Event.current.type == EventType.Repaint)
                    Graphics.DrawTexture(buttonRectPlay, Loader.GetTexture("PlayerInterface/gun_bg_"), GUIManager.Instance.BlinkMaterial);
                GUI.enabled = false;
            }
        }

        // Restores the global enabled state after the tutorial changes above, before the area is
        // closed.
        GUI.enabled = GUIManager.Instance.GuiEnabled;
        GUILayout.EndArea();
    }
    enum PanelEnum
    {
        Main, Options, Shop
    }

    /// <summary>
    /// Draws a slot background with an icon centered at 80% of its size. For size 100, the icon is
    /// 80 wide and inset by 10. An invisible button over the same rectangle makes it clickable and
    /// reports the click.
    /// </summary>
    bool ArmoryButton(float size, Texture2D icon)
    {
        GUILayout.Label(string.Empty, "armory_slot", GUILayout.Height(size), GUILayout.Width(size));
        var rect = GUILayoutUtility.GetLastRect();
        float imageSize = size * 0.8f;
        GUI.DrawTexture(new Rect(rect.center.x - imageSize * 0.5f, rect.center.y - imageSize * 0.5f, imageSize, imageSize), icon);
        return GUI.Button(rect, string.Empty, GUIStyle.none);
    }

    public void StartGame(MissionProgress misProgress)
    {
        // The room starts as Deathmatch, and its type is then set from the mission type.
        RoomSettings settings = new RoomSettings(GameTypeEnum.Deathmatch);
        settings.Mission = misProgress.Mission;
        switch (misProgress.Mission.Type) {
            case MissionEnum.Zombie:
                settings.Type = GameTypeEnum.Zombie;
                break;
            case MissionEnum.Teamdeatmatch:
            case MissionEnum.Capture:
                settings.Type = GameTypeEnum.Team;
                break;
            case MissionEnum.TrialGun:
                TrialMission tmis = (TrialMission)misProgress.Mission;
                Inventory.SlotEnum slot = Inventory.SlotEnum.Third;
                // The trial gun goes into the first empty weapon slot. If every slot is filled, it
                // replaces the weapon with the lowest level.
                if (GUIManager.Instance.Inventory.Weapon.Any(o => o.Value == null))
                    slot = GUIManager.Instance.Inventory.Weapon.First(o => o.Value == null).Key;
                else
                    slot = GUIManager.Instance.Inventory.Weapon.Where(o => o.Value != null).OrderBy(o => o.Value.Level).FirstOrDefault().Key;
                // The OpenTrialGun tutorial stage forces the Third slot and weapon index 0, and
                // does not record TrialWeapon.
                if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.OpenTrialGun)
                {
                    slot = Inventory.SlotEnum.Third;
                    needSelectWeapon = 0;
                }
                else
                {
                    needSelectWeapon = (int)slot;
                    GUIManager.Instance.TrialWeapon = tmis.TrialGun;
                }
                GUIManager.Instance.Inventory.EquipWeapon(tmis.TrialGun, slot, true);
                // Deleting the "trial_gun" preference and saving it straight away keeps it from
                // persisting once the trial mission starts.
                PlayerPrefs.DeleteKey("trial_gun");
                PlayerPrefs.Save();
                settings.Type = GameTypeEnum.Deathmatch;
                break;
            default:
                settings.Type = GameTypeEnum.Deathmatch;
                break;
        }
        // Characters below level 4 always get a hidden single-player room, whatever the game type.
        // Otherwise the room size depends on the type: 5 for Deathmatch, 3 for Zombie and 6 for
        // Team.
        if (WebClient.Instance.CharacterData.Level < 4)
        {
            settings.MaxPlayers = 1;
            settings.Hidden = true;
        }
        else
            switch (settings.Type)
            {
                case GameTypeEnum.Deathmatch:
                    settings.MaxPlayers = 5;
                    break;
                case GameTypeEnum.Zombie:
                    settings.MaxPlayers = 3;
                    break;
                case GameTypeEnum.Team:
                    settings.MaxPlayers = 6;
                    // While a team invite is in progress, the team room drops its lobby name and
                    // uses the default lobby type.
                    if (TeamInviteManager.Instance.State != TeamInviteManager.ManagerStateEnum.None)
                    {
                        settings.LobbyName = null;
                        settings.LobbyType = LobbyType.Default;
                    }
                    break;
            }
        // The settings and the InGame window state are set before the Map scene loads.
        GUIManager.Instance.GameSettings = settings;
        GUIManager.Instance.window = GUIManager.WindowEnum.InGame;
        Application.LoadLevel("Map");
    }

    void DrawLeaderboard(Rect pos)
    {
        pos = Helper.Round(pos);
        float yPos = pos.y;
        // The row height equals the font size, which is 5.5% of the screen height rounded down (59
        // at 1080 pixels). The header is 1.5 rows high, or 3 rows when the player has a team and
        // the tabs are shown.
        float fontSize = Mathf.Floor(Screen.height * 0.055f);

        GUIStyle smallToggles = GUIPlus.SmallStyle("tabs");

        GUI.Box(pos, string.Empty, "box2");

        float headerSize = fontSize * 1.5f;
        if (WebClient.Instance.CharacterData.ProfileInfo.Team.Exist)
        {
            headerSize += fontSize * 1.5f;
        }

        // Header
        GUI.Label(new Rect(pos.x, yPos, pos.width, headerSize), string.Empty, "lb_header");

        //Team toggle tabs
        if (WebClient.Instance.CharacterData.ProfileInfo.Team.Exist)
        {
            // Both toggles are drawn every frame. Each one sets isTeamLadder when clicked, so
            // together they act as a pair of tabs.
            if (GUI.Toggle(new Rect(pos.x, yPos, pos.width / 2, fontSize * 1.5f), !isTeamLadder, L._("lb_solo"), smallToggles))
                isTeamLadder = false;
            if (GUI.Toggle(new Rect(pos.x + pos.width / 2, yPos, pos.width / 2, fontSize * 1.5f), isTeamLadder, L._("lb_team"), smallToggles))
                isTeamLadder = true;
            yPos += fontSize * 1.5f;
        }

        //Solo player rank info
        string rankName = WebClient.Instance.CharacterData.ProfileInfo.Rating.RankName;
        Texture2D icon = WebClient.Instance.CharacterData.ProfileInfo.Rating.Icon;
        string nickname = L._("lb_nickname");

        //Team player rank info
        if (isTeamLadder && WebClient.Instance.CharacterData.ProfileInfo.Team.Exist)
        {
            rankName = WebClient.Instance.CharacterData.ProfileInfo.Team.Rating.RankName;
            icon = WebClient.Instance.CharacterData.ProfileInfo.Team.Rating.Icon;
            nickname = L._("lb_teamname");
        }

        float rankWidth = GUI.skin.label.CalcSize(new GUIContent(rankName)).x;
        float middleMargin = (pos.width - (rankWidth + fontSize)) / 2;
        GUI.DrawTexture(new Rect(pos.x + middleMargin, yPos + fontSize * 0.3f, fontSize, fontSize), icon, ScaleMode.ScaleToFit);
        GUI.Label(new Rect(pos.x + fontSize + middleMargin, yPos, pos.width - middleMargin * 2 - fontSize, fontSize * 1.5f), rankName, "normalized");
        yPos += fontSize * 1.5f;
        // The column-header row is given left = pos.x, which is not 0, so LeaderboardRow never
        // skips it as off-screen.
        LeaderboardRow(yPos, pos.width, fontSize, nickname, false, string.Empty, L._("lb_place"), pos.x);
        float eloWidth = Mathf.Ceil(fontSize * 1.5f);
        GUI.DrawTexture(new Rect(pos.xMax - eloWidth, yPos, eloWidth, fontSize * 0.9f), Loader.GetTexture("Char/elo_icon"), ScaleMode.ScaleToFit);
        // The list height passed on below is the header plus this column-header row.
        yPos += fontSize;

        // Rows
        if (isTeamLadder && WebClient.Instance.CharacterData.ProfileInfo.Team.Exist)
            DrawTeamLeaderboard(pos, yPos, fontSize, headerSize + fontSize);
        else
            DrawSoloLeaderboard(pos, yPos, fontSize, headerSize + fontSize);

        // The vertical lines sit one row height from the left and 1.5 row heights from the right.
        // They match LeaderboardRow's place and elo columns.
        GUI.DrawTexture(new Rect(pos.x + fontSize, pos.y + headerSize, 1, pos.height - headerSize), Loader.GetTexture("Leaderboard/vertical"));
        GUI.DrawTexture(new Rect(pos.xMax - fontSize * 1.5f, pos.y + headerSize, 1, pos.height - headerSize), Loader.GetTexture("Leaderboard/vertical"));
        GUI.DrawTexture(new Rect(pos.x, pos.y, 1, pos.height), Loader.GetTexture("Leaderboard/blue"));
        GUI.DrawTexture(new Rect(pos.xMax - 1, pos.y, 1, pos.height), Loader.GetTexture("Leaderboard/blue"));
    }

    /// <summary>
    /// Lays out the team ladder in a scroll view whose content height is the team count times the
    /// row height.
    /// </summary>
    void DrawTeamLeaderboard(Rect pos, float top, float h, float headerSize)
    {
        scollPos = new Rect(pos.x, top, pos.width, pos.height - headerSize);
        lbScroll = GUI.BeginScrollView(scollPos, lbScroll, new Rect(0, 0, pos.width, WebClient.Instance.LadderTeam.Count * h), GUIStyle.none, GUIStyle.none);
        top = 0;
        isPlayerVisibleInLadder = false;
        foreach (TeamInfo playerElo in WebClient.Instance.LadderTeam)
        {
            var rowRect = LeaderboardRow(top, pos.width, h, playerElo.Name, playerElo.Id == WebClient.Instance.CharacterData.ProfileInfo.Team.Id, playerElo.Rating.EloFormated, playerElo.Place.ToString(), 0);
            if (playerElo.Id == WebClient.Instance.CharacterData.ProfileInfo.Team.Id)
            {
                var rowCenterTop = new Vector2(rowRect.center.x, rowRect.y);
                var rowCenterBottom = new Vector2(rowRect.center.x, rowRect.yMax);
                // The visible area excludes one row at the bottom, which the pinned row covers. A
                // row counts as shown if the center of its top or bottom edge falls inside that
                // area.
                Rect visibleLbArea = new Rect(scollPos.x, scollPos.y, scollPos.width, scollPos.height - rowRect.height);
                isPlayerVisibleInLadder = visibleLbArea.Contains(GUIUtility.GUIToScreenPoint(rowCenterTop))
                                          || visibleLbArea.Contains(GUIUtility.GUIToScreenPoint(rowCenterBottom));
            }
            top += h;
        }
        GUI.EndScrollView();
        // If the own team row is not visible (or not in the ladder), it is pinned over the bottom of the list.
        if (!isPlayerVisibleInLadder)
            LeaderboardRow(pos.yMax - h, pos.width, h + 1, WebClient.Instance.CharacterData.ProfileInfo.Team.Name, true,
                WebClient.Instance.CharacterData.ProfileInfo.Team.Rating.EloFormated, WebClient.Instance.CharacterData.ProfileInfo.Team.Place.ToString(), pos.x);
    }

    /// <summary>
    /// Works like the team ladder, but for players. The row highlight compares Ids, while the
    /// visibility check requires the profile to be the same object.
    /// </summary>
    void DrawSoloLeaderboard(Rect pos, float top, float h, float headerSize)
    {
        scollPos = new Rect(pos.x, top, pos.width, pos.height - headerSize);
        lbScroll = GUI.BeginScrollView(scollPos, lbScroll, new Rect(0, 0, pos.width, WebClient.Instance.LadderSolo.Count * h), GUIStyle.none, GUIStyle.none);
        top = 0;
        foreach (AccountInfo playerElo in WebClient.Instance.LadderSolo)
        {
            var rowRect = LeaderboardRow(top, pos.width, h, playerElo.Name, playerElo.Id == WebClient.Instance.CharacterData.ProfileInfo.Id, playerElo.Rating.EloFormated, playerElo.Place.ToString(), 0);
            if (playerElo == WebClient.Instance.CharacterData.ProfileInfo)
            {
                var rowCenterTop = new Vector2(rowRect.center.x, rowRect.y);
                var rowCenterBottom = new Vector2(rowRect.center.x, rowRect.yMax);
                Rect visibleLbArea = new Rect(scollPos.x, scollPos.y, scollPos.width, scollPos.height - rowRect.height);
                isPlayerVisibleInLadder = visibleLbArea.Contains(GUIUtility.GUIToScreenPoint(rowCenterTop))
                                          || visibleLbArea.Contains(GUIUtility.GUIToScreenPoint(rowCenterBottom));
            }
            top += h;
        }
        GUI.EndScrollView();
        // As with teams, the player's own row is pinned over the bottom of the list when it was
        // not found visible.
        if (!isPlayerVisibleInLadder)
            LeaderboardRow(pos.yMax - h, pos.width, h + 1, WebClient.Instance.CharacterData.ProfileInfo.Name, true,
                WebClient.Instance.CharacterData.ProfileInfo.Rating.EloFormated, WebClient.Instance.CharacterData.ProfileInfo.Place.ToString(), pos.x);
    }

    string TimeToRefresh()
    {
        // The days come first in the output because of {3}. For example, 2 days, 5:07:09 left
        // shows as (2d 5h 07m 09s).
        var refreshTime = GetEndOfWeek(DateTime.UtcNow) - DateTime.UtcNow;
        return string.Format("({3}d {0:0}h {1:00}m {2:00}s)", refreshTime.Hours, refreshTime.Minutes, refreshTime.Seconds, (int)refreshTime.TotalDays);
    }

    public static DateTime GetEndOfWeek(DateTime date)
    {
        // The offset counts days since Monday, with Sunday wrapping from -1 to 6. For Wednesday,
        // the offset is 2. Midnight plus 5 days is the next Monday at 00:00, and one tick less is
        // Sunday 23:59:59.9999999. A Monday date gives the Sunday six days later.
        int offset = (int)date.DayOfWeek - (int)DayOfWeek.Monday;
        if (offset < 0)
            offset += 7;
        return new DateTime(new DateTime(date.Year, date.Month, date.Day).AddDays(7 - offset).Ticks - 1);
    }

    Rect LeaderboardRow(float top, float width, float height, string name, bool isSelf, string elo, string place, float left = 0)
    {
        Rect pos = new Rect(left, top, width, height);
        var pointTop = new Vector2(pos.center.x, top);
        var pointBottom = new Vector2(pos.center.x, top + height);
        // Rows inside the scroll view (left == 0) are not drawn when the centers of both their top
        // and bottom edges lie outside the list on screen. The rectangle is still returned, so
        // callers can still check the row's position.
        if (left == 0 && !scollPos.Contains(GUIUtility.GUIToScreenPoint(pointTop)) && !scollPos.Contains(GUIUtility.GUIToScreenPoint(pointBottom)))
            return pos;
        string placeStr = place;
        // Place 0 is shown as a dash.
        if (placeStr == "0")
            placeStr = "-";

        if (isSelf)
            GUI.Label(pos, string.Empty, "self_row");
        float eloWidth = Mathf.Ceil(pos.height * 1.5f);
        // Columns: the place column is one row height wide, the elo column is 1.5 row heights
        // wide, and the name fills the rest. A 1-pixel line is drawn under each row.
        float placeWidth = pos.height;
        GUI.Label(new Rect(pos.x, pos.y, placeWidth, pos.height), placeStr, smallLabel);
        GUI.Label(new Rect(pos.x + placeWidth, pos.y, pos.width - eloWidth - placeWidth, pos.height), name, smallLabel);
        GUI.Label(new Rect(pos.xMax - eloWidth, pos.y, eloWidth, pos.height), elo, smallLabel);
        GUI.DrawTexture(new Rect(pos.x, pos.yMax - 1, pos.width, 1), horizontalLine);
        return pos;
    }

    /// <summary>
    /// Lays out a big-font price label, with right padding of 1% of the screen height and top
    /// padding of a third of the font. The currency icon follows in a slot half the font size wide.
    /// </summary>
    public void DrawPrice(string price, Texture2D currency)
    {
        var style = new GUIStyle("center");
        style.fontSize = GUIPlus.FontSizeBig;
        style.padding = new RectOffset(0, (int)(Screen.height * 0.01f), style.fontSize / 3, 0);
        style.stretchWidth = false;
        style.wordWrap = false;
        GUILayout.BeginHorizontal();
        GUILayout.Label(price, style);
        GUI.Label(GUILayoutUtility.GetRect(new GUIContent(" "), "center", GUILayout.Width(style.fontSize * 0.5f)), currency, "center");
        GUILayout.EndHorizontal();
    }
}
