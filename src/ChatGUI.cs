/*
 * Renders a full-screen chat view with global, team and inbox tabs through Unity's immediate-mode
 * GUI, and bridges it to Photon chat channels. Incoming batches arrive through the
 * PublishMessageEvent handler subscribed in Awake. They are decoded from byte-keyed hashtables
 * into ChatRecord objects kept in lists capped at 100. The two Send methods encode the local
 * profile with the same key layout. Update recomputes the layout rectangles and touch scrolling
 * each frame, and Draw, which uses GUI calls and so must run during a GUI event after those rects
 * exist, builds styles, draws the tabs and hands off to DrawChat or DrawInbox. Unread state is the
 * IsShowed flag on records and invites, set by Draw while a tab is open and read by the
 * notification properties.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// View chat.
/// </summary>
public class ChatGUI : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Tab identifiers compared against CurrentTab; the same strings are passed to L._ as
    /// localization keys for the tab captions.
    /// </summary>
    public struct TabName
    {
        public static string Global = "chat_global";
        public static string Team = "chat_team";
        public static string Inbox = "chat_inbox";
    }
    public static ChatGUI Instance { get; set; }
    public string CurrentTab { get; set; }
    /// <summary>
    /// Holds only decoded ChatRecord entries; DrawChat needs a List&lt;IChatRecord&gt;, so Draw
    /// copies it through Cast each time.
    /// </summary>
    private List<ChatRecord> publicChat;
    /// <summary>
    /// Typed as IChatRecord so it can mix player messages with ChatNotification entries added by
    /// AddTeamChatRecord; both count toward the 100-entry cap.
    /// </summary>
    private List<IChatRecord> teamChat;
    /// <summary>
    /// Draft text of the input box: at most 120 characters and single-line; cleared after sending
    /// and on tab change.
    /// </summary>
    private string toSendText = string.Empty;
    private Rect pos;
    private Rect infoPos;
    private Rect contentPos;
    private Rect tabsPos;
    private float tabsHeight;
    private string[] tabs;
    /// <summary>
    /// One scroll position shared by the chat and inbox scroll views and not reset when the tab
    /// changes; Update also adds touch drag or inertia to it.
    /// </summary>
    private Vector2 scroll;

    private GUIStyle messageStyle;
    private GUIStyle nameStyle;
    private GUIStyle teamStyle;
    private GUIStyle timeStyle;
    private GUIStyle recordStyle;
    /// <summary>
    /// Content height measured on the previous repaint; together with chatHeightAbsolute it lets
    /// DrawChat keep the view pinned to the newest message.
    /// </summary>
    private float chatHeight;
    private float chatHeightAbsolute;
    /// <summary>
    /// Record whose profile popup is open; while non-null, clicks on other records are ignored.
    /// </summary>
    private object selectedRecord;

    /// <summary>
    /// Sender names whose messages are dropped on receipt; persisted in PlayerPrefs and capped at
    /// 300 by IgnorePlayer.
    /// </summary>
    private List<string> ignorePlayers;
    /// <summary>
    /// Inbox entry (a TeamInfo or SquadInfo) whose popup is open; null when no popup is shown.
    /// </summary>
    private object selectedObject;
    #endregion

    #region Init
    /// <summary>
    /// Inits this instance.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        publicChat = new List<ChatRecord>();
        teamChat = new List<IChatRecord>();
        PhotonChat.Instance.PublishMessageEvent += OnMessageRecive;
        ignorePlayers = new List<string>();
        // The blacklist is stored as names joined by tab characters; RemoveEmptyEntries means a
        // missing key, whose default is an empty string, yields no names.
        ignorePlayers.AddValues(PlayerPrefs.GetString("blacklist", string.Empty).Split(new string[] { "\t" }, System.StringSplitOptions.RemoveEmptyEntries));
        CurrentTab = TabName.Global;
    }

    /// <summary>
    /// Called when [message recive].
    /// </summary>
    /// <param name="channelName">Name of the channel.</param>
    /// <param name="senders">The senders.</param>
    /// <param name="messages">The messages.</param>
    private void OnMessageRecive(string channelName, string[] senders, object[] messages)
    {
        // Public messages use byte keys 1 to 10: format flag, name, id, league, division, team id,
        // team name, badge, UTC time string, text, matching SendPublicMessage. The index is a byte
        // because the keys were written as bytes, and a boxed int key would not match them.
        if (channelName == "chat_public")
            foreach (Hashtable message in messages)
            {
                ChatRecord chatRecord = new ChatRecord();
                byte byteIndex = 1;
                // Only entries whose first value is 1 are accepted; any other value skips the
                // entry before anything else is read.
                if ((int)message[byteIndex++] != 1) continue;
                chatRecord.Name = (string)message[byteIndex++];
                // Ignored senders are dropped before the rest of the fields are read.
                if (ignorePlayers.Contains(chatRecord.Name))
                    continue;
                chatRecord.Id = (int)message[byteIndex++];
                chatRecord.Rating.League = (int)message[byteIndex++];
                chatRecord.Rating.Division = (int)message[byteIndex++];
                chatRecord.Team.Id = (int)message[byteIndex++];
                chatRecord.Team.Name = (string)message[byteIndex++];
                chatRecord.Team.Badge = (int)message[byteIndex++];
                // The string was written from UtcNow with the invariant culture; Parse returns an
                // unspecified-kind DateTime, which ToLocalTime treats as UTC and converts to local
                // time.
                chatRecord.Timestamp = System.DateTime.Parse((string)message[byteIndex++], CultureInfo.InvariantCulture).ToLocalTime();
                chatRecord.Message = (string)message[byteIndex++];
                publicChat.Add(chatRecord);
                // Keeps at most 100 entries: adding the 101st drops the oldest at index 0.
                if (publicChat.Count > 100)
                    publicChat.RemoveAt(0);
            }
        else if (WebClient.Instance.CharacterData.ProfileInfo.Team.Exist && channelName == TeamChatListener.Instance.TeamChannelName)
            foreach (Hashtable message in messages)
            {
                // Team messages are read only while the player has a team and the channel equals
                // the current team channel; they use keys 1 to 7 with no team fields, matching
                // SendTeamMessage. Messages on any other channel are ignored.
                byte byteIndex = 1;
                if ((int)message[byteIndex++] != 1) continue;
                ChatRecord chatRecord = new ChatRecord();
                chatRecord.Name = (string)message[byteIndex++];
                if (ignorePlayers.Contains(chatRecord.Name))
                    continue;
                chatRecord.Id = (int)message[byteIndex++];
                chatRecord.Rating.League = (int)message[byteIndex++];
                chatRecord.Rating.Division = (int)message[byteIndex++];
                chatRecord.Timestamp = System.DateTime.Parse((string)message[byteIndex++], CultureInfo.InvariantCulture).ToLocalTime();
                chatRecord.Message = (string)message[byteIndex++];
                teamChat.Add(chatRecord);
                if (teamChat.Count > 100)
                    teamChat.RemoveAt(0);
            }
    }

    /// <summary>
    /// Adds the team chat record.
    /// </summary>
    /// <param name="messageKey">The message key.</param>
    /// <param name="opts">The message options.</param>
    public void AddTeamChatRecord(string messageKey, params string[] opts)
    {
        // Notifications go into the team list, so they share its 100-entry cap and make
        // IsTeamNotifed true until the team tab is shown.
        teamChat.Add(new ChatNotification(messageKey, opts));
        if (teamChat.Count > 100)
            teamChat.RemoveAt(0);
    }

    /// <summary>
    /// Sends the public message.
    /// </summary>
    /// <param name="message">The message.</param>
    public void SendPublicMessage(string message)
    {
        // Keys start at 1 and the order must stay in step with the public branch of
        // OnMessageRecive, which reads them back positionally.
        byte byteIndex = 1;
        Hashtable hashtable = new Hashtable();
        hashtable[byteIndex++] = 1;
        hashtable[byteIndex++] = WebClient.Instance.CharacterData.ProfileInfo.Name;
        hashtable[byteIndex++] = WebClient.Instance.CharacterData.ProfileInfo.Id;
        hashtable[byteIndex++] = WebClient.Instance.CharacterData.ProfileInfo.Rating.League;
        hashtable[byteIndex++] = WebClient.Instance.CharacterData.ProfileInfo.Rating.Division;
        hashtable[byteIndex++] = WebClient.Instance.CharacterData.ProfileInfo.Team.Id;
        hashtable[byteIndex++] = WebClient.Instance.CharacterData.ProfileInfo.Team.Name;
        hashtable[byteIndex++] = WebClient.Instance.CharacterData.ProfileInfo.Team.Badge;
        // The send time is written as a UTC string in invariant culture so receivers in any locale
        // can parse it and convert it to their own time.
        hashtable[byteIndex++] = System.DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
        hashtable[byteIndex++] = message;
        PhotonChat.Instance.PublishMessage("chat_public", hashtable);
    }

    /// <summary>
    /// Sends the team message.
    /// </summary>
    /// <param name="message">The message.</param>
    public void SendTeamMessage(string message)
    {
        // Same layout as the public message minus the three team fields: keys 1 to 7, which the
        // team branch of OnMessageRecive expects.
        byte byteIndex = 1;
        Hashtable hashtable = new Hashtable();
        hashtable[byteIndex++] = 1;
        hashtable[byteIndex++] = WebClient.Instance.CharacterData.ProfileInfo.Name;
        hashtable[byteIndex++] = WebClient.Instance.CharacterData.ProfileInfo.Id;
        hashtable[byteIndex++] = WebClient.Instance.CharacterData.ProfileInfo.Rating.League;
        hashtable[byteIndex++] = WebClient.Instance.CharacterData.ProfileInfo.Rating.Division;
        hashtable[byteIndex++] = System.DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
        hashtable[byteIndex++] = message;
        PhotonChat.Instance.PublishMessage(TeamChatListener.Instance.TeamChannelName, hashtable);
    }
    #endregion

    #region Wrapper
    /// <summary>
    /// Gets a value indicating whether this instance is show notification.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is show notification; otherwise, <c>false</c>.
    /// </value>
    public bool IsShowNotification
    {
        // True when either the team or the inbox tab has unseen entries; DrawNotification uses the
        // same per-tab checks.
        get { return IsTeamNotifed || IsInboxNotifed; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is team notifed.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is team notifed; otherwise, <c>false</c>.
    /// </value>
    public bool IsTeamNotifed
    {
        get
        {
            // Team unread entries count only while the player belongs to a team, since the team
            // tab is hidden otherwise.
            return WebClient.Instance.CharacterData.ProfileInfo.Team.Exist && 
                teamChat.Where(o => !o.IsShowed).Count() > 0;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is inbox notifed.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is inbox notifed; otherwise, <c>false</c>.
    /// </value>
    public bool IsInboxNotifed
    {
        get
        {
            // Any unseen game invite lights the inbox. Team invites count only when the player has
            // no team, which matches DrawInbox listing them only in that case.
            if (TeamInviteManager.Instance.ReceivedInvites.Where(o => !o.IsShowed).Count() > 0)
                return true;
            if (!WebClient.Instance.CharacterData.ProfileInfo.Team.Exist)
            {
                if (TeamChatListener.Instance.TeamInvites.Where(o => !o.IsShowed).Count() > 0)
                    return true;
            }
            return false;
        }
    }
    #endregion

    #region Draw
    /// <summary>
    /// Updates this instance.
    /// </summary>
    private void Update()
    {
        // Layout from screen height: tabs take the top 10%, the input panel the bottom 20%,
        // content the rest. For a 1000 px screen with a 100 px top panel: pos y=100 h=900, tabs
        // 100–200, info 800–1000, content y=200 h=600.
        float infoHeigth = Screen.height * 0.2f;
        tabsHeight = Screen.height * 0.1f;
        pos = new Rect(
            0,
            GUIManager.Instance.TopPanelSize,
            Screen.width,
            Screen.height - GUIManager.Instance.TopPanelSize);
        infoPos = new Rect(
            0,
            pos.yMax - infoHeigth,
            pos.width,
            infoHeigth);
        contentPos = new Rect(
            0,
            pos.y + tabsHeight,
            pos.width,
            pos.height - infoPos.height - tabsHeight);
        tabsPos = new Rect(
            0,
            pos.y,
            pos.width,
            tabsHeight);
        // Touch scrolling applies only while the chat window is open and the touch began inside
        // the content area: the live drag delta while sliding, otherwise inertia.
        if (GUIManager.Instance.window == GUIManager.WindowEnum.Chat &&
            contentPos.Contains(TouchHelper.Instance.StartPos))
        {
            if (TouchHelper.Instance.IsSliding)
                scroll += TouchHelper.Instance.scroll;
            else
                scroll += TouchHelper.Instance.Inertia;
        }
    }

    /// <summary>
    /// Draws this instance.
    /// </summary>
    public void Draw()
    {
        // Styles are rebuilt on every call because their padding and margins scale with the
        // current Screen.height.
        messageStyle = new GUIStyle("label");
        messageStyle.alignment = TextAnchor.MiddleLeft;
        messageStyle.normal.background = Loader.GetTexture("Chat/message_box");
        messageStyle.border = GUIPlus.GetOffset(3f);
        messageStyle.wordWrap = true;
        messageStyle.richText = false;
        messageStyle.padding = GUIPlus.GetOffset(Screen.height * 0.01f);

        nameStyle = new GUIStyle("left");
        nameStyle.wordWrap = false;
        nameStyle.stretchWidth = false;
        nameStyle.fontStyle = FontStyle.Bold;

        timeStyle = new GUIStyle("right");
        timeStyle.normal.textColor = Color.grey;
        timeStyle.fontSize = GUIPlus.FontSizeSmall;
        timeStyle.wordWrap = false;
        timeStyle.padding = GUIPlus.GetOffset(Screen.height * 0.01f);

        teamStyle = new GUIStyle("left");
        teamStyle.fontSize = GUIPlus.FontSizeSmall;
        teamStyle.wordWrap = false;
        teamStyle.richText = false;

        recordStyle = new GUIStyle();
        recordStyle.normal.background = Loader.GetTexture("Chat/message_box");
        recordStyle.border = GUIPlus.GetOffset(3f);
        recordStyle.margin = GUIPlus.GetOffset(Screen.height * 0.01f);

        // Background and panels are drawn before the loading check, so the frame is visible even
        // while only the spinner shows.
        Graphics.DrawTexture(pos, Loader.GetTexture("0"), GUIManager.Instance.BackgroundMaterial);
        GUI.Box(pos, string.Empty, "box");
        GUI.Box(infoPos, string.Empty, "dark");
        GUI.DrawTexture(new Rect(pos.x, infoPos.y, pos.width, Screen.height * 0.005f),
            Loader.GetTexture("Shop/blue_line"), ScaleMode.StretchToFill);
        GUIManager.Instance.LockRotate = true;

        // While the invite manager waits, only the spinner is drawn; tabs and content are skipped
        // for that frame.
        if (TeamInviteManager.Instance.State == TeamInviteManager.ManagerStateEnum.Wait)
        {
            Loading();
            return;
        }

        GUILayout.BeginArea(tabsPos);
        GUILayout.BeginHorizontal();
        // The team tab exists only while the player belongs to a team.
        if (WebClient.Instance.CharacterData.ProfileInfo.Team.Exist)
        {
            tabs = new string[] { TabName.Global, TabName.Team, TabName.Inbox };
        }
        else
            tabs = new string[] { TabName.Global, TabName.Inbox };
        foreach (string tab in tabs)
        {
            // The active tab's toggle returns true every frame, but SetCurrentTab ignores the
            // unchanged tab, so only a click on another tab switches and resets state.
            if (GUILayout.Toggle(tab == CurrentTab, L._(tab), "tabs", GUILayout.Height(tabsHeight)))
                SetCurrentTab(tab);
            // The badge is drawn over the rect the toggle just took.
            if ((tab == TabName.Team && IsTeamNotifed) || (tab == TabName.Inbox && IsInboxNotifed))
                DrawNotification(GUILayoutUtility.GetLastRect());
        }
        GUILayout.EndHorizontal();
        GUILayout.EndArea();

        if (CurrentTab == TabName.Inbox)
            DrawInbox();
        else if (CurrentTab == TabName.Global)
        {
            // Cast plus ToList builds a new list each frame, so DrawChat never changes publicChat
            // itself.
            DrawChat(publicChat.Cast<IChatRecord>().ToList(), SendPublicMessage);
        }
        else if (CurrentTab == TabName.Team)
        {
            DrawChat(teamChat, SendTeamMessage);
        }

        // Seen flags are set only on Repaint, after the content has been drawn for that frame, so
        // anything visible on the open tab stops counting as unread.
        if (Event.current.type == EventType.Repaint)
        {
            if (CurrentTab == TabName.Team)
                teamChat.ForEach(o => o.IsShowed = true);
            if (CurrentTab == TabName.Inbox)
            {
                TeamInviteManager.Instance.ReceivedInvites.ForEach(o => o.IsShowed = true);
                TeamChatListener.Instance.TeamInvites.ForEach(o => o.IsShowed = true);
            }
        }
    }

    /// <summary>
    /// Loadings this instance.
    /// </summary>
    private void Loading()
    {
        // Spinner sized at 10% of screen height, centered in pos, turning 300 degrees per second
        // since level load.
        float size = Mathf.RoundToInt(Screen.height * 0.1f);
        Rect iconPos = Helper.Round(new Rect(
            pos.center.x - size / 2,
            pos.center.y - size / 2,
            size,
            size));
        float angle = Time.timeSinceLevelLoad * 300;
        // The GUI matrix is saved and restored so the rotation affects only the spinner texture.
        Matrix4x4 savedMatrix = GUI.matrix;
        GUIUtility.RotateAroundPivot(angle, iconPos.center);
        
        GUI.DrawTexture(iconPos, Loader.GetTexture("loading_circle"), ScaleMode.ScaleToFit);
        GUI.matrix = savedMatrix;
    }

    /// <summary>
    /// Draws the notification.
    /// </summary>
    /// <param name="position">The position.</param>
    public void DrawNotification(Rect position)
    {
        // Square badge of 7% of screen height pinned to the top-right corner of the given rect.
        float size = Screen.height * 0.07f;
        GUI.DrawTexture(new Rect(
            position.xMax - size,
            position.y,
            size,
            size), Loader.GetTexture("notification"));
    }

    /// <summary>
    /// Draws the bottom panel.
    /// </summary>
    /// <param name="sendAction">The send action.</param>
    private void DrawBottomPanel(System.Action<string> sendAction)
    {
        // Input is offered only while the chat client is connected; otherwise an offline label
        // fills the panel.
        if (PhotonChat.Instance.isConnect)
        {
            float space = infoPos.height * 0.2f;
            float buttonWidth = Screen.height * 0.3f;
            float buttonHeight = Screen.height * 0.1f;
            Rect buttonPos = new Rect(
                infoPos.xMax - buttonWidth,
                infoPos.center.y - buttonHeight / 2,
                buttonWidth - space,
                buttonHeight);
            Rect inputPos = Helper.Padd(new Rect(
                infoPos.x,
                infoPos.y,
                infoPos.width - buttonWidth,
                infoPos.height),
                space);
            // TextField caps input at 120 characters; carriage returns and line feeds are stripped
            // so a message stays on one line.
            toSendText = GUI.TextField(inputPos, toSendText, 120).Replace("\r", string.Empty).Replace("\n", string.Empty);
            if (GUI.Button(buttonPos, L._("chat_button_send"), GUIPlus.Normalize("menu_mission")))
            {
                // Trimming first means a whitespace-only draft is neither sent nor cleared.
                toSendText = toSendText.Trim();
                if (toSendText != string.Empty)
                {
                    sendAction(toSendText);
                    toSendText = string.Empty;
                    // Sets scroll far past the end so the view jumps to the newest message after
                    // sending.
                    scroll.y = int.MaxValue;
                }
            }
        }
        else
        {
            GUI.Label(infoPos, L._("match_player_offline"), "center");
        }
    }

    /// <summary>
    /// Opens the profile popup for a record; closing it clears selectedRecord, and the third
    /// argument is true only on the global tab.
    /// </summary>
    private void DrawSelectedRecord(ChatRecord rec)
    {
        // No mute button for the player's own messages or on the team tab.
        if (rec.Name == WebClient.Instance.CharacterData.ProfileInfo.Name || CurrentTab == TabName.Team)
        {
            Profile.Instance.DrawSelectedRecord(rec, () => selectedRecord = null, CurrentTab == TabName.Global);
        }
        else
        {
            Profile.Instance.DrawSelectedRecord(rec, () => selectedRecord = null, CurrentTab == TabName.Global,
                PopupWindow.CreateButton(L._("chat_button_mute"), () => { IgnorePlayer(rec.Name); }));
        }
    }

    /// <summary>
    /// The player's own name is never added. Beyond 300 entries the oldest is removed, existing
    /// public records from that sender are purged, and the list is saved right away. Team chat
    /// records are left as they are.
    /// </summary>
    private void IgnorePlayer(string playerName)
    {
        if (playerName == WebClient.Instance.CharacterData.ProfileInfo.Name)
            return;
        ignorePlayers.AddNewOnly(playerName);
        if (ignorePlayers.Count > 300)
            ignorePlayers.RemoveAt(0);
        publicChat.RemoveValues(publicChat.Where(o => o.Name == playerName).ToArray());
        PlayerPrefs.SetString("blacklist", string.Join("\t", ignorePlayers.ToArray()));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Switching tabs drops any open popup selection and the unsent draft.
    /// </summary>
    private void SetCurrentTab(string tabName)
    {
        if (CurrentTab == tabName)
            return;
        CurrentTab = tabName;
        Reset();
    }

    public void Reset()
    {
        selectedRecord = null;
        selectedObject = null;
        toSendText = string.Empty;
    }

    /// <summary>
    /// Draws the chat.
    /// </summary>
    /// <param name="records">The records.</param>
    /// <param name="sendAction">The send action.</param>
    private void DrawChat(List<IChatRecord> records, System.Action<string> sendAction)
    {
        GUILayout.BeginArea(Helper.Padd(contentPos, Screen.height * 0.01f));
        scroll = GUILayout.BeginScrollView(scroll, GUIStyle.none, "scroll");
        // The flexible space before the records pushes a short history down against the input
        // panel.
        GUILayout.FlexibleSpace();
        float newChatHeight = 0;
        foreach (IChatRecord record in records)
        {
            DrawRecord(record, ref selectedRecord);
        }
        // After the loop the last rect is the final record (or the flexible space when empty), so
        // its yMax gives the content height; layout rects hold real values only on Repaint.
        if (Event.current.type == EventType.Repaint)
            newChatHeight = GUILayoutUtility.GetLastRect().yMax;
        GUILayout.EndScrollView();
        if (Event.current.type == EventType.Repaint)
        {
            // Stick-to-bottom: if the view was within 1% of screen height of the old bottom, it
            // follows the growth. Example: old height 1200, view 600, scroll 600; new height 1300
            // gives scroll 700.
            if (Mathf.Abs(scroll.y - (chatHeight - chatHeightAbsolute)) < Screen.height * 0.01f)
                scroll.y += newChatHeight - chatHeight;
            chatHeight = newChatHeight;
            // Read right after EndScrollView and used as the visible height in the bottom check
            // above.
            chatHeightAbsolute = GUIPlus.GetLastRectAbsolute().height;
        }
        GUILayout.EndArea();
        // The popup is drawn after the area closes so it is not clipped or offset by the scroll
        // view.
        if (selectedRecord != null && selectedRecord is ChatRecord)
            DrawSelectedRecord((ChatRecord)selectedRecord);
        DrawBottomPanel(sendAction);
    }

    /// <summary>
    /// Draws the record.
    /// </summary>
    /// <param name="recordObj">The record.</param>
    /// <param name="selected">The selected record.</param>
    private void DrawRecord(IChatRecord recordObj, ref object selected)
    {
        // Each player message reserves a row of icon plus text height through an empty horizontal
        // group, then draws with plain GUI calls into that row's rect.
        if (recordObj is ChatRecord)
        {
            float iconSize = Screen.height * 0.05f;
            float textHeight = Screen.height * 0.09f;

            GUILayout.BeginHorizontal(recordStyle, GUILayout.Height(iconSize + textHeight));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            Rect pos = GUILayoutUtility.GetLastRect();
            // Rows whose top center is off-screen keep their reserved height but skip drawing, so
            // scrolling stays correct while work is saved.
            Vector2 mustPos = GUIUtility.GUIToScreenPoint(new Vector2(pos.center.x, pos.y));
            if (!GUIPlus.ScreenRect.Contains(mustPos))
                return;

            ChatRecord record = (ChatRecord)recordObj;
            GUI.DrawTexture(new Rect(
                pos.x + iconSize * 0.1f,
                pos.y,
                iconSize * 0.9f,
                iconSize), record.Rating.Icon, ScaleMode.ScaleToFit);

            float nameWidth = nameStyle.CalcSize(new GUIContent(record.Name)).x;
            float teamWidth = nameStyle.CalcSize(new GUIContent(record.Team.Name)).x;
            GUI.Label(new Rect(
                pos.x + iconSize * 1.2f,
                pos.y,
                nameWidth,
                iconSize), record.Name, nameStyle);
            // Team badge and name appear only on the global tab, where senders may belong to
            // different teams.
            if (record.Team.Exist && CurrentTab == TabName.Global)
            {
                GUI.DrawTexture(new Rect(
                    pos.x + iconSize * 1.3f + nameWidth + Screen.height * 0.02f,
                    pos.y,
                    iconSize,
                    iconSize), record.Team.BadgeIcon, ScaleMode.ScaleToFit);
                GUI.Label(new Rect(
                    pos.x + iconSize * 2.4f + nameWidth + Screen.height * 0.02f,
                    pos.y,
                    teamWidth,
                    iconSize), record.Team.Name, teamStyle);
            }

            // Local time shown as hours:minutes followed by day.month.two-digit year.
            string timeText = record.Timestamp.ToString("HH:mm dd.MM.yy");
            float timeWidth = timeStyle.CalcSize(new GUIContent(timeText)).x;
            GUI.Label(new Rect(
                pos.xMax - timeWidth,
                pos.y,
                timeWidth,
                iconSize), timeText, timeStyle);
            GUI.Label(new Rect(
                pos.x,
                pos.y + iconSize,
                pos.width,
                textHeight), record.Message, messageStyle);
            // An invisible button over the row selects it. It is disabled while sliding so a drag
            // does not select, and while another popup is open. selected refers to selectedRecord.
            if (!TouchHelper.Instance.IsSliding && selectedRecord == null && GUI.Button(pos, string.Empty, GUIStyle.none))
                selected = record;
        }
        // System notifications get a fixed 7%-height row with green text, and the time on the
        // right.
        if (recordObj is ChatNotification)
        {
            ChatNotification record = (ChatNotification)recordObj;
            GUILayout.BeginHorizontal(recordStyle, GUILayout.Height(Screen.height * 0.07f));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            Rect pos = GUILayoutUtility.GetLastRect();
            GUI.color = new Color(0, 0.7f, 0.2f, 1);
            GUI.Label(pos, record.Message, messageStyle);
            // GUI.color is global state, so it is reset to white before the next label.
            GUI.color = Color.white;
            GUI.Label(pos, record.Timestamp.ToString("HH:mm dd.MM.yy"), timeStyle);
        }
    }

    /// <summary>
    /// Draws the inbox.
    /// </summary>
    private void DrawInbox()
    {
        GUIStyle oneInvite = new GUIStyle("rb");
        oneInvite.normal.background = Loader.GetTexture("ConfigBattle/player_invite");

        // Uses the same scroll field as the chat tabs.
        GUILayout.BeginArea(contentPos);
        scroll = GUILayout.BeginScrollView(scroll, GUIStyle.none, "scroll");
        foreach (var information in TeamInviteManager.Instance.ReceivedInvites)
        {
            GUILayout.BeginHorizontal(oneInvite, GUILayout.Height(Screen.height * 0.1f));
            float iconSize = Screen.height * 0.08f;
            float margin = Screen.height * 0.01f;
            GUILayout.Space(margin);
            GUILayout.BeginVertical(GUILayout.Height(Screen.height * 0.1f));
            GUILayout.FlexibleSpace();
            GUILayout.Label(Loader.GetTexture("Chat/invite_online"), "center",
                    GUILayout.Width(iconSize), GUILayout.Height(iconSize));
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            GUILayout.Space(margin);
            GUILayout.BeginVertical();
            GUILayout.Space(margin);
            GUILayout.Label(L._("chat_game_invite"), nameStyle);
            GUILayout.Label(L._("chat_game_invite_desc", information.Master), teamStyle);
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            // The row's last rect becomes a transparent button that selects this game invite,
            // under the same sliding and popup guards as chat records.
            if (!TouchHelper.Instance.IsSliding && selectedObject == null && GUI.Button(GUILayoutUtility.GetLastRect(), string.Empty, GUIStyle.none))
                selectedObject = information;
            GUILayout.Space(Screen.height * 0.005f);
        }

        // Team invites are listed only for players without a team; once the player has a team, a
        // selected TeamInfo is dropped so its popup closes.
        if (!WebClient.Instance.CharacterData.ProfileInfo.Team.Exist)
        {
            foreach (var information in TeamChatListener.Instance.TeamInvites)
                TeamProfile.Instance.DrawTeamInvite(information, ref selectedObject);
        }
        else if (selectedObject is TeamInfo)
            selectedObject = null;

        GUILayout.FlexibleSpace();
        GUILayout.EndScrollView();
        GUILayout.EndArea();

        // Clear button sized from the info panel: 1.5 times its height wide, inset by 20% of its
        // height.
        float clearSpace = infoPos.height * 0.2f;
        float clearWidth = infoPos.height * 1.5f;
        Rect clearPos = new Rect(
            infoPos.xMax - clearWidth - clearSpace,
            infoPos.y + clearSpace,
            clearWidth,
            infoPos.height - clearSpace * 2);
        if (GUI.Button(clearPos, L._("chat_button_clear_all"), GUIPlus.Normalize("blue_button")))
        {
            // Iterates over a copy, so the loop does not depend on whether CancelInvite changes
            // ReceivedInvites; both lists are then cleared.
            foreach (SquadInfo information in TeamInviteManager.Instance.ReceivedInvites.ToList())
                TeamInviteManager.Instance.CancelInvite(information);
            TeamInviteManager.Instance.ReceivedInvites.Clear();
            TeamChatListener.Instance.TeamInvites.Clear();
        }

        // The popup is drawn outside the scroll area so it overlays the whole view.
        if (selectedObject != null)
            DrawSelectedItem();
    }

    /// <summary>
    /// Draws the selected item.
    /// </summary>
    private void DrawSelectedItem()
    {
        // A team invite offers view, accept and decline; decline only removes it from the local
        // list.
        if (selectedObject is TeamInfo)
        {
            TeamInfo info = selectedObject as TeamInfo;
            PopupWindow.DrawWindow(info.Name, () => selectedObject = null,
                PopupWindow.CreateButton(L._("chat_button_view_team"), () =>
                {
                    WebClient.GetTeamInfo(info.Id, TeamProfile.Instance.OnTeamInfoRecived);
                }),
                PopupWindow.CreateButton(L._("chat_button_accept"), () =>
                {
                    // Joining is offered only to players without a team, after a confirmation
                    // message.
                    if (!WebClient.Instance.CharacterData.ProfileInfo.Team.Exist)
                        GUIManager.Instance.message.AddMessage(L._("team_join_confirmation"),
                            () => WebClient.JoinTeam(info, TeamProfile.Instance.OnJoinTeam));
                }),
                PopupWindow.CreateButton(L._("chat_button_decline"), () => TeamChatListener.Instance.TeamInvites.Remove(info)));

        }
        else if (selectedObject is SquadInfo)
        {
            // A game invite offers accept or decline through the invite manager; this code does
            // not clear selectedObject afterwards.
            SquadInfo info = selectedObject as SquadInfo;
            PopupWindow.DrawWindow(L._("chat_game_invite"),
                () => selectedObject = null,
                PopupWindow.CreateButton(L._("chat_button_accept"), () => TeamInviteManager.Instance.AcceptInvite(info)),
                PopupWindow.CreateButton(L._("chat_button_decline"), () => TeamInviteManager.Instance.CancelInvite(info)));
        }
    }
    #endregion
}
