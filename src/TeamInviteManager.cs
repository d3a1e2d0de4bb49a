/*
 * Builds and runs a three-player squad, and does ranked team matchmaking, through chat messages. A
 * master opens a session with NewSession and invites friends with SendPrivateInvite. Invitees
 * reply with AcceptInvite or CancelInvite. Every reply is a hashtable built by AssemblyCommand and
 * arrives through PrivateInvitesCallback, which hands it to ParseCommand; that method changes
 * Squad, SentInvites and State. Update runs only in the "char" scene and handles timeouts, member
 * statuses and the FindTeam, SentTeam and WaitTeam states, where two team masters trade InviteTeam
 * broadcasts on "team_matchmaking" and then a TeamAccept/TeamOk handshake before both load "map".
 * Draw renders the squad and the friends who can be invited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using FieldIdEnum = PhotonChat.FieldIdEnum;

public class TeamInviteManager : MonoBehaviour
{
    /// <summary>
    /// Commands cross the wire as their integer position, cast to int in AssemblyCommand and back
    /// in ParseCommand, so inserting or reordering members changes which command a receiver
    /// decodes.
    /// </summary>
    public enum InviteCommandEnum
    {
        InviteAccept,
        InviteCancel,

        TeamAdd,
        TeamRemove,

        SessionStop,

        StartFindGame,
        StartBattle,
        Ok,

        TeamAccept,
        TeamCancel,
        TeamOk,
        TeamBattle
    }

    /// <summary>
    /// Create marks the squad master, and also the team that hosts after TeamOk. Joined marks a
    /// squad member after Ok, and also a team master that answered TeamAccept. Wait lasts from
    /// AcceptInvite until Ok. FindTeam, SentTeam and WaitTeam are the matchmaking steps. Battle is
    /// set by SendStartBattle.
    /// </summary>
    public enum ManagerStateEnum
    {
        None,
        Create,
        Joined,
        Wait,

        FindTeam,
        SentTeam,
        WaitTeam,

        Battle
    }

    /// <summary>
    /// Assigned in Awake, so Instance returns null until this component has woken.
    /// </summary>
    private static TeamInviteManager instance;

    /// <summary>
    /// Random per NewSession; it tags invites and SessionStop so replies can be matched to this
    /// session.
    /// </summary>
    private int sessionId;
    /// <summary>
    /// Start of the Wait state; Update expires it after 3 seconds.
    /// </summary>
    private float acceptInviteTime;
    /// <summary>
    /// Start of WaitTeam; Update falls back to FindTeam after 2 seconds without TeamOk.
    /// </summary>
    private float acceptInviteTeamTime;
    /// <summary>
    /// Start of FindTeam for a master, or of a member's wait after StartFindGame.
    /// </summary>
    private float startFindTime;
    /// <summary>
    /// Throttles the SentTeam broadcast to once per second.
    /// </summary>
    private float lastSendTime;
    /// <summary>
    /// Start of SentTeam; after Constants.TimeFindRankedTeam the master starts a bot match instead.
    /// </summary>
    private float startSendTime;
    /// <summary>
    /// Zero means the master is not known to be offline; otherwise it is the time the master was
    /// first seen offline.
    /// </summary>
    private float masterLeaveTime;

    /// <summary>
    /// Invite accepted and waiting for the master's Ok; CloseWindow cancels it.
    /// </summary>
    private SquadInfo currentInvite;
    /// <summary>
    /// Decides IsMaster, is the only sender whose SessionStop, StartBattle and TeamRemove a member
    /// obeys, and is highlighted in Draw.
    /// </summary>
    private string masterName;
    /// <summary>
    /// Master of the opposing team, set on TeamOk; SendStartBattle tells it the room name.
    /// </summary>
    private string otherTeamMaster;

    private int etid;

    /// <summary>
    /// The State property has no side effects, so writing state or State is equivalent.
    /// </summary>
    private ManagerStateEnum state;
    private Vector2 scrollPosition;
    private Rect scrollArea;
    private int indexCard;
    private float chatHeight;
    private float chatHeightAbsolute;
    /// <summary>
    /// The local player's own entry with equipment ids, built in NewSession; its GetInfo goes out
    /// with Ok.
    /// </summary>
    private SquadMember selfMember;
    private float findTeamCancelTimer;


    private TeamInviteManager() { }

    public static TeamInviteManager Instance
    {
        get { return instance; }
    }

    public InviteTeam MyTeamInvite { get; private set; }

    public List<SquadMember> Squad { get; private set; }

    /// <summary>
    /// Friends list from the profile; it serves as the whitelist for who may be invited, added or
    /// kept in Squad.
    /// </summary>
    private List<AccountInfo> Members
    {
        get { return WebClient.Instance.CharacterData.ProfileInfo.Team.Members; }
    }

    public bool IsMaster
    {
        get { return masterName == WebClient.Instance.CharacterData.ProfileInfo.Name; }
    }

    public bool IsWindowActive
    {
        get { return GUIManager.Instance.WindowMessage is SquadWindow; }
    }

    public string RoomName { get; set; }
    public float EnemyTeamElo { get; set; }

    public int EnemyTeamId {
        get { return etid; }
        set { etid = value; }
    }


    public ManagerStateEnum State
    {
        get { return state; }
        set { state = value; }
    }

    public List<SquadInfo> SentInvites { get; private set; }

    public List<SquadInfo> ReceivedInvites { get; private set; }

    public Dictionary<string, InviteTeam> ReceivedTeamInvites { get; private set; }

    public BasePlayer.TeamEnum Team { get; private set; }

    public bool NeedCreateBots { get; set; }

    /// <summary>
    /// True only when exactly three entries are Accepted.
    /// </summary>
    public bool IsTeamReady
    {
        get { return Squad.Count(o => o.Status == SquadMemberStatus.Accepted) == 3; }
    }

    public bool FindTeamInProgress { get; set; }

    /// <summary>
    /// The collections are created here and every other method assumes they are non-null. The chat
    /// subscriptions also start here, so no message is handled before Awake. A chat disconnect ends
    /// the session through StopSession.
    /// </summary>
    private void Awake()
    {
        instance = this;
        SentInvites = new List<SquadInfo>();
        ReceivedInvites = new List<SquadInfo>();
        ReceivedTeamInvites = new Dictionary<string, InviteTeam>();
        Squad = new List<SquadMember>();

        PhotonChat.Instance.PublishMessageEvent += PublicInvitesCallBack;
        PhotonChat.Instance.PrivateMessageEvent += PrivateInvitesCallback;
        PhotonChat.Instance.OnDisconnectEvent += StopSession;

        State = ManagerStateEnum.None;
    }

    /// <summary>
    /// Skipped while the InGame window is active, so that switching to a battle does not tear the
    /// squad down; otherwise any accepted but unconfirmed invite is cancelled before leaving.
    /// </summary>
    public void CloseWindow()
    {
        if(GUIManager.Instance.window != GUIManager.WindowEnum.InGame)
        {
            if(currentInvite != null) CancelInvite(currentInvite);
            Leave();
        }
    }

    /// <summary>
    /// Makes the local player master with a fresh random id from 1 upward. The self entry takes the
    /// first weapon entry; LINQ First throws if the weapon collection is empty.
    /// </summary>
    public void NewSession()
    {
        Debug.Log("Squad -> NewSession");

        masterName = WebClient.Instance.CharacterData.Name;
        sessionId = UnityEngine.Random.Range(1, int.MaxValue);

        Squad.Clear();
        selfMember = new SquadMember(WebClient.Instance.CharacterData.ProfileInfo, SquadMemberStatus.Accepted);
        selfMember.GunId = GUIManager.Instance.Inventory.Weapon.First().Value.Id;
        selfMember.Helm = GUIManager.Instance.Inventory.Armor[EquipItem.SlotEnum.Headgear].Id;
        selfMember.Body = GUIManager.Instance.Inventory.Armor[EquipItem.SlotEnum.Body].Id;
        selfMember.Legs = GUIManager.Instance.Inventory.Armor[EquipItem.SlotEnum.Legs].Id;
        Squad.Add(selfMember);

        State = ManagerStateEnum.Create;
        NeedCreateBots = false;
        FindTeamInProgress = false;

        otherTeamMaster = null;
    }

    /// <summary>
    /// Returning with an active session reopens the squad window and resets any matchmaking or
    /// Battle state to Create for the master or Joined for a member. For example, a master back
    /// from a match in Battle ends up in Create.
    /// </summary>
    public void RestoreSession()
    {
        Debug.Log("RestoreSession " + State);
        if(State != ManagerStateEnum.None)
        {
            new SquadWindow().OpenWindow();

            if (IsMaster) state = ManagerStateEnum.Create;
            else state = ManagerStateEnum.Joined;
        }
    }

    /// <summary>
    /// The None guard makes repeated calls harmless. This matters because Leave, SessionStop, a
    /// kick and a chat disconnect can all reach here. Received invites the player has not yet seen
    /// are kept.
    /// </summary>
    public void StopSession()
    {
        if(State == ManagerStateEnum.None)
        {
            return;
        }

        Debug.Log("Squad -> StopSession");

        SentInvites.Clear();
        ReceivedInvites.RemoveAll(r => r.IsShowed);
        ReceivedTeamInvites.Clear();
        masterName = string.Empty;
        State = ManagerStateEnum.None;
        Squad.Clear();
        NeedCreateBots = false;
        FindTeamInProgress = false;

        SquadWindow.Close();
    }

    /// <summary>
    /// The master sends SessionStop to every Squad entry, its own included. A Joined member
    /// notifies only the master. In both cases the local session is then stopped.
    /// </summary>
    public void Leave()
    {
        if(IsMaster)
        {
            var receivers = Squad.Select(t => t.Info.Name);
            foreach(string receiver in receivers)
            {
                PhotonChat.Instance.SendPrivateMessage(receiver, AssemblyCommand(InviteCommandEnum.SessionStop, sessionId));
            }
        }
        else if(State == ManagerStateEnum.Joined)
        {
            PhotonChat.Instance.SendPrivateMessage(masterName, AssemblyCommand(InviteCommandEnum.SessionStop, sessionId));
        }

        if(State != ManagerStateEnum.None)
        {
            StopSession();
        }
    }

    /// <summary>
    /// The Wait timeout runs even when the squad window is closed. Every later check needs
    /// SquadWindow to be the active message window.
    /// </summary>
    public void Update()
    {
        if(Application.loadedLevelName != "char")
        {
            return;
        }

        // Without an Ok within 3 seconds of AcceptInvite, the accept is treated as expired.
        if (State == ManagerStateEnum.Wait && Time.time > acceptInviteTime + 3f)
        {
            currentInvite = null;
            State = ManagerStateEnum.None;
            GUIManager.Instance.message.AddMessage(L._("chat_invitation_expired"));
            StopSession();
            return;
        }

        if(!(GUIManager.Instance.WindowMessage is SquadWindow))
        {
            return;
        }

        // A member tolerates the master being offline for 10 seconds before leaving. For example,
        // first seen offline at t=100, the member leaves on the first frame after t=110; if the
        // master comes back online first, the timer resets to 0.
        if (!IsMaster && Squad.Any(o => o.Info.Name == masterName && !o.Info.IsOnline))
        {
            if (masterLeaveTime == 0f)
            {
                masterLeaveTime = Time.time;
            }
            else if (Time.time > masterLeaveTime + 10f)
            {
                Leave();
                GUIManager.Instance.message.AddMessageNoCancel(new Message(L._("master_cancel_game")));
                masterLeaveTime = 0f;
            }
        }
        else
        {
            masterLeaveTime = 0f;
        }

        // Watchdog for members: if no StartBattle arrives within twice TimeFindRankedTeam after
        // StartFindGame, the member gives up and leaves.
        if (!IsMaster && FindTeamInProgress && Time.time - startFindTime > Constants.TimeFindRankedTeam * 2)
        {
            Leave();
            GUIManager.Instance.message.AddMessageNoCancel(new Message(L._("master_cancel_game")));
        }

        // обновить статусы
        foreach (var player in Squad)
        {
            if (player.Info.Id == WebClient.Instance.CharacterData.ProfileInfo.Id)
            {
                player.Status = SquadMemberStatus.Accepted;
                continue;
            }

            if(!player.Info.IsOnline)
            {
                if(IsMaster)
                {
                    player.Leave(SquadMemberStatus.Offline);
                    SentInvites = SentInvites.Where(i => i.Target != player.Info.Name).ToList();
                }
                else
                {
                    player.Status = SquadMemberStatus.Offline;
                }
                continue;
            }

            if(player.Info.IsInBattle)
            {
                player.Status = SquadMemberStatus.Ingame;
            }
            else if(player.Status == SquadMemberStatus.Ingame)
            {
                player.Status = SquadMemberStatus.Accepted;
            }
        }

        // Pruning runs only for the master. It iterates a ToArray copy because Squad.Remove runs
        // inside the loop.
        if (state == ManagerStateEnum.Create)
        {
            foreach (var player in Squad.ToArray())
            {
                if (player.Info.Name == WebClient.Instance.CharacterData.Name)
                {
                    continue;
                }

                // Entries that left, cancelled or went offline stay visible for 3 seconds before
                // removal.
                var expireLeave = (player.Status == SquadMemberStatus.Leave ||
                        player.Status == SquadMemberStatus.Cancel ||
                        player.Status == SquadMemberStatus.Offline) && 
                        (DateTime.UtcNow - player.Time).TotalSeconds > 3D;

                // A player who has left the friends list is removed at once, whatever their
                // status.
                var notExists = !Members.Any(o => o.Id == player.Info.Id);

                if(expireLeave || notExists)
                {
                    Squad.Remove(player);
                    // TeamRemove goes to the remaining entries only, the master included, since
                    // the removed player has already left the list.
                    foreach (var chatSquad in Squad)
                    {
                        PhotonChat.Instance.SendPrivateMessage(chatSquad.Info.Name, AssemblyCommand(InviteCommandEnum.TeamRemove, player.Info.Name));
                    }
                }

                // An invite unanswered for 30 seconds is marked Cancel, so the removal rule above
                // can remove it on a later frame.
                if (player.Status == SquadMemberStatus.None && (DateTime.UtcNow - player.Time).TotalSeconds > 30D)
                {
                    player.Leave(SquadMemberStatus.Cancel);
                    SentInvites = SentInvites.Where(i => i.Target != player.Info.Name).ToList();
                }
            }
        }

        switch (State)
        {
            case ManagerStateEnum.FindTeam:
                // Broadcasts from other teams are collected for 5 seconds after StartFindTeam and
                // then evaluated once.
                if (Time.time > startFindTime + 5f)
                {
                    if (ReceivedTeamInvites.Count > 0)
                    {
                        // The candidate closest in AvgLevel whose TeamId differs and whose gap is
                        // within RankedAvgDelta is chosen. For example, with own level 10, offers
                        // at 9 and 12 and a delta of 2, 9 sorts first (gap 1) and is chosen.
                        var element = ReceivedTeamInvites
                            .OrderBy(i => Mathf.Abs(i.Value.AvgLevel - MyTeamInvite.AvgLevel))
                            .FirstOrDefault(i => i.Value.TeamId != MyTeamInvite.TeamId && Mathf.Abs(i.Value.AvgLevel - MyTeamInvite.AvgLevel) <= Constants.RankedAvgDelta);
                        // With no qualifying offer, the default pair has a null Key and the state
                        // stays FindTeam. The list is cleared, so a later frame with no new offers
                        // moves to SentTeam.
                        if (element.Key != null)
                        {
                            PhotonChat.Instance.SendPrivateMessage(element.Key, AssemblyCommand(InviteCommandEnum.TeamAccept));
                            State = ManagerStateEnum.WaitTeam;
                            acceptInviteTeamTime = Time.time;
                        }
                    }
                    else
                    {
                        startSendTime = Time.time;
                        State = ManagerStateEnum.SentTeam;
                    }
                    ReceivedTeamInvites.Clear();
                }
                break;
            case ManagerStateEnum.WaitTeam:
                // startFindTime is not reset, so returning to FindTeam evaluates newly collected
                // offers on the next frame.
                if(Time.time > acceptInviteTeamTime + 2f)
                {
                    State = ManagerStateEnum.FindTeam;
                }
                break;
            case ManagerStateEnum.SentTeam:
                // The else-if means the bot fallback is only checked on frames that did not
                // broadcast.
                if (Time.time > lastSendTime + 1f)
                {
                    PhotonChat.Instance.PublishMessage("team_matchmaking", MyTeamInvite.GetHastable());
                    lastSendTime = Time.time;
                }
                else if (startSendTime != 0 && Time.time > startSendTime + Constants.TimeFindRankedTeam)
                {
                    // No opponent in time: this squad plays a ranked mission alone with bots and
                    // stays master in Create.
                    NeedCreateBots = true;
                    GUIManager.Instance.GameSettings = new RoomSettings(GameTypeEnum.Team);
                    GUIManager.Instance.window = GUIManager.WindowEnum.InGame;
                    Instance.State = ManagerStateEnum.Create;
                    startFindTime = 0;
                    MissionManager.Instance.SetupRankedMission();
                    GUIManager.Instance.GameSettings.Mission = MissionManager.Instance.ActiveMission.Mission;
                    Application.LoadLevel("map");
                }
                break;
        }
    }

    public void PrivateInvitesCallback(string channel, string sender, object message)
    {
        // The message must be a Hashtable holding an int under Type; otherwise the cast or the
        // index throws.
        PhotonChat.MessageTypeEnum type = (PhotonChat.MessageTypeEnum)(int)(message as Hashtable)[(byte)PhotonChat.FieldIdEnum.Type];

        switch (type)
        {
            case PhotonChat.MessageTypeEnum.CombatInvitePlayer:
                SquadInfo invite = SquadInfo.ParseHashtable((Hashtable)message);
                // Kept only if addressed to the local character name and not already held for the
                // same session and master.
                if (invite.Target == WebClient.Instance.CharacterData.Name
                    && !ReceivedInvites.Any(i => i.SessionId == invite.SessionId && i.Master == invite.Master))
                    ReceivedInvites.Add(invite);
                break;
            case PhotonChat.MessageTypeEnum.CombatInviteCommand:
                ParseCommand((Hashtable)message, sender);
                
                break;
        }
    }

    public void PublicInvitesCallBack(string channel, string[] senders, object[] messages)
    {
        // Own broadcasts are skipped. In FindTeam each sender's latest offer overwrites its
        // earlier one.
        if (channel == "team_matchmaking")
        {
            for (int i = 0; i < messages.Length; i++)
            {
                if (senders[i] == WebClient.Instance.CharacterData.Name)
                {
                    continue;
                }
                InviteTeam invite = InviteTeam.ParseHasthable(messages[i] as Hashtable);
                if (State == ManagerStateEnum.FindTeam)
                {
                    ReceivedTeamInvites[senders[i]] = invite;
                }
                else if (State == ManagerStateEnum.SentTeam
                    && invite.TeamId != MyTeamInvite.TeamId
                    && Mathf.Abs(invite.AvgLevel - MyTeamInvite.AvgLevel) <= Constants.RankedAvgDelta)
                {
                    PhotonChat.Instance.SendPrivateMessage(senders[i], AssemblyCommand(InviteCommandEnum.TeamAccept));
                    State = ManagerStateEnum.WaitTeam;
                    acceptInviteTeamTime = Time.time;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Removes the first invite for that session and target; when none matches, Remove(null)
    /// removes a null entry if the list has one.
    /// </summary>
    private void RemoveInvite(int session, string sender)
    {
        SentInvites.Remove(SentInvites.FirstOrDefault(i => i.SessionId == session && i.Target == sender));
    }

    /// <summary>
    /// The reply carries the session id in Field1 and the weapon, helm, body and legs ids in Field2
    /// to Field5, the layout ParseCommand reads for InviteAccept. Squad is emptied because the
    /// master's Ok and the TeamAdd messages rebuild it.
    /// </summary>
    public void AcceptInvite(SquadInfo invite)
    {
        int weaponId = GUIManager.Instance.Inventory.Weapon.First().Value.Id;
        int helmId = GUIManager.Instance.Inventory.Armor[EquipItem.SlotEnum.Headgear].Id;
        int bodyId = GUIManager.Instance.Inventory.Armor[EquipItem.SlotEnum.Body].Id;
        int legsId = GUIManager.Instance.Inventory.Armor[EquipItem.SlotEnum.Legs].Id;

        Squad.Clear();
        PhotonChat.Instance.SendPrivateMessage(invite.Master, AssemblyCommand(InviteCommandEnum.InviteAccept, invite.SessionId,
            weaponId, helmId, bodyId, legsId));
        currentInvite = invite;
        State = ManagerStateEnum.Wait;
        acceptInviteTime = Time.time;
        ReceivedInvites.Remove(invite);
    }

    /// <summary>
    /// Tells the master the invite is declined; the master marks the entry Cancel.
    /// </summary>
    public void CancelInvite(SquadInfo invite)
    {
        PhotonChat.Instance.SendPrivateMessage(invite.Master, AssemblyCommand(InviteCommandEnum.InviteCancel, invite.SessionId));
        ReceivedInvites.Remove(invite);
    }

    private void ParseCommand(Hashtable commandObject, string sender)
    {
        // Messages whose sender equals PhotonChat.Instance.name are ignored.
        if (sender == PhotonChat.Instance.name)
        {
            return;
        }

        var commandInt = commandObject[(byte)PhotonChat.FieldIdEnum.Command];
        InviteCommandEnum command = (InviteCommandEnum)(int)commandInt;
        // Removes one null entry so the invite lambdas below do not dereference null.
        SentInvites.Remove(null);

        switch (command)
        {
            case InviteCommandEnum.InviteAccept:

                // Field1 is the session id; the equipment ids follow in consecutive keys.
                byte byteField = (byte)FieldIdEnum.Field1;

                var invObj = commandObject[byteField++];
                int sessionId = (int)invObj;

                var invite = SentInvites.FirstOrDefault(i => i.SessionId == sessionId && i.Target == sender);
                if (invite != null)
                {
                    SentInvites.Remove(invite);

                    var newMember = Squad.FirstOrDefault(f => f.Info.Name == sender);

                    // The entry must have been added as a pending invite by DrawMembersList, still
                    // be in None, and still be a friend. An accept without such an entry changes
                    // nothing but the invite list.
                    if (newMember != null
                        && newMember.Status == SquadMemberStatus.None
                        && Members.Any(o => o.Id == newMember.Info.Id))
                    {
                        // A reply without equipment makes an unboxing cast throw. That is only
                        // logged, and the member is still accepted.
                        try
                        {
                            newMember.GunId = (int) commandObject[byteField++];
                            newMember.Helm = (int) commandObject[byteField++];
                            newMember.Body = (int) commandObject[byteField++];
                            newMember.Legs = (int) commandObject[byteField++];
                        }
                        catch
                        {
                            Debug.LogError(newMember.Info.Name + " dont have equipments");   
                        }
                        newMember.Status = SquadMemberStatus.Accepted;

                        PhotonChat.Instance.SendPrivateMessage(sender, AssemblyCommand(InviteCommandEnum.Ok, selfMember.GetInfo()));
                        // Accepted entries include the master and the newcomer just marked
                        // Accepted. Each one learns of the newcomer and the newcomer learns of
                        // each one; TeamAdd receivers ignore names they already hold.
                        foreach (var chatSquad in Squad)
                        {
                            if (chatSquad.Status != SquadMemberStatus.Accepted)
                                continue;

                            PhotonChat.Instance.SendPrivateMessage(chatSquad.Info.Name, AssemblyCommand(InviteCommandEnum.TeamAdd, newMember.GetInfo()));
                            PhotonChat.Instance.SendPrivateMessage(newMember.Info.Name, AssemblyCommand(InviteCommandEnum.TeamAdd, chatSquad.GetInfo()));
                        }
                    }
                }
                // Any other invites to this sender are dropped too, whether or not the accept was
                // valid.
                SentInvites = SentInvites.Where(i => i.Target != sender).ToList();

                break;

            case InviteCommandEnum.InviteCancel:
                var id = (int)commandObject[(byte)FieldIdEnum.Field1];
                SentInvites.Remove(SentInvites.FirstOrDefault(i => i.SessionId == id && i.Target == sender));

                // Marked Cancel rather than removed, so Update removes it after 3 seconds.
                var squadMember = Squad.FirstOrDefault(o => o.Info.Name == sender);
                if (squadMember != null)
                {
                    squadMember.Leave(SquadMemberStatus.Cancel);
                }
                break;

            case InviteCommandEnum.TeamAdd:
                // Пользователь получает команду с именем нового участника отряда:
                // поиск аккаунта и создание элемента SquadMember в списке Squad

                byteField = (byte)FieldIdEnum.Field1;
                string name = (string)commandObject[byteField++];
                // Only players in the local friends list can be added; others are silently
                // ignored.
                AccountInfo acc = Members.FirstOrDefault(f => f.Name == name);

                if (acc != null)
                {
                    if (!Squad.Any(o => o.Info.Name == name))
                    {
                        var member = new SquadMember(acc, SquadMemberStatus.Accepted);
                        try
                        {
                            member.GunId = (int) commandObject[byteField++];
                            member.Helm = (int) commandObject[byteField++];
                            member.Body = (int) commandObject[byteField++];
                            member.Legs = (int) commandObject[byteField++];
                        }
                        catch
                        {
                            Debug.LogError(member.Info.Name + " dont have equipments");
                        }
                        Squad.Add(member);
                    }
                }
                
                break;

            case InviteCommandEnum.SessionStop:

                // A member obeys SessionStop only from its master. A master treats it as that
                // sender leaving and tells the remaining squad. Other states ignore it.
                switch (State)
                {
                    case ManagerStateEnum.Joined:
                        if (sender != masterName)
                        {
                            break;
                        }
                        StopSession();
                        GUIManager.Instance.message.AddMessageNoCancel(new Message(L._("master_cancel_game")));
                        State = ManagerStateEnum.None;
                        break;
                    case ManagerStateEnum.Create:
                        Squad.Remove(Squad.FirstOrDefault(f => f.Info.Name == sender));
                        // send to all squad
                        foreach (var chatSquad in Squad)
                        {
                            PhotonChat.Instance.SendPrivateMessage(chatSquad.Info.Name,
                                AssemblyCommand(InviteCommandEnum.TeamRemove, sender));
                        }
                        break;
                }
                break;

            case InviteCommandEnum.StartBattle:
                // Payload order is room name, enemy Elo, enemy team id, team as int, matching
                // SendStartBattleToTeam.
                if (State == ManagerStateEnum.Joined && sender == masterName && Application.loadedLevelName != "map")
                {
                    byteField = (byte)FieldIdEnum.Field1;
                    FindTeamInProgress = false;
                    RoomName = (string)commandObject[byteField++];
                    EnemyTeamElo = (float)commandObject[byteField++];
                    EnemyTeamId = (int)commandObject[byteField++];
                    Debug.Log(string.Format("StartBattle --> ID: {0}, Elo: {1}", EnemyTeamId, EnemyTeamElo));
                    Team = (BasePlayer.TeamEnum)(int)commandObject[byteField++];
                    Client.Instance.LocalPlayer.PlayerTeam = Team;
                    Client.Instance.LocalPlayer.SetCustomProperty("Team", (int)Team);
                    GUIManager.Instance.window = GUIManager.WindowEnum.InGame;
                    MissionManager.Instance.SetupRankedMission();
                    Application.LoadLevel("map");
                }
                break;
            case InviteCommandEnum.StartFindGame:
                // Squad setup and disabled offers apply in any state; only a Joined member starts
                // the watchdog timer.
                CharScene.Instance.SetupTeam(Squad);
                FunzayManager.Instance.SetOffersAllowed(false);
                if (State == ManagerStateEnum.Joined && Application.loadedLevelName != "map")
                {
                    FindTeamInProgress = true;
                    startFindTime = Time.time;
                }
                break;
            case InviteCommandEnum.Ok:
                // Accepted only while waiting after AcceptInvite; the sender becomes the master.
                if (State == ManagerStateEnum.Wait)
                {
                    // Ответ от мастера.  Sender = masterName 
                    masterName = sender;
                    AccountInfo master = Members.FirstOrDefault(f => f.Name == masterName);
                    if (master != null)
                    {
                        var member = new SquadMember(master, SquadMemberStatus.Accepted);

                        try
                        {

                            // Equipment is read from Field2 onward, past the value in Field1.
                            byteField = (byte) FieldIdEnum.Field2;
                            member.GunId = (int) commandObject[byteField++];
                            member.Helm = (int) commandObject[byteField++];
                            member.Body = (int) commandObject[byteField++];
                            member.Legs = (int) commandObject[byteField++];
                        }
                        catch
                        {
                            Debug.LogError(member.Info.Name + " dont have equipments");
                        }

                        Squad.Add(member);

                        State = ManagerStateEnum.Joined;
                        new SquadWindow().OpenWindow();
                    }
                }
                break;
            case InviteCommandEnum.TeamRemove:
                // Пользователь удаляется из отряда Squad сообщением от Master-а (только от него)
                byteField = (byte)FieldIdEnum.Field1;
                string nickname = (string)commandObject[byteField++];

                // Obeyed only by a member with the squad window open, and only from its master.
                // Naming the local player means this player was kicked.
                if (!IsMaster && IsWindowActive && sender == masterName)
                {
                    if (nickname == WebClient.Instance.CharacterData.Name)
                    {
                        GUIManager.Instance.message.AddMessageNoCancel(new Message(L._("master_kick_you")));
                        StopSession();
                    }
                    else
                    {
                        Squad.Remove(Squad.FirstOrDefault(o => o.Info.Name == nickname));
                    }
                }
                break;

            case InviteCommandEnum.TeamAccept:
                // This team becomes Red and waits as Joined for the other master's TeamBattle. The
                // reply carries this team's Elo and id in Field1 and Field2.
                if (State == ManagerStateEnum.SentTeam)
                {
                    PhotonChat.Instance.SendPrivateMessage(sender, AssemblyCommand(InviteCommandEnum.TeamOk, WebClient.Instance.CharacterData.ProfileInfo.Team.Rating.Elo, WebClient.Instance.CharacterData.ProfileInfo.Team.Id));
                    State = ManagerStateEnum.Joined;
                    Team = BasePlayer.TeamEnum.Red;
                    acceptInviteTeamTime = Time.time + 5f;
                }
                break;
            case InviteCommandEnum.TeamBattle:
                // The other master relays the room name to its own squad through StartBattle
                // before loading the map itself.
                if (State == ManagerStateEnum.Joined)
                {
                    byteField = (byte)FieldIdEnum.Field1;
                    RoomName = (string)commandObject[byteField++];
                    EnemyTeamElo = (float)commandObject[byteField++];
                    EnemyTeamId = (int)commandObject[byteField++];
                    Debug.Log(string.Format("TeamBattle --> ID: {0}, Elo: {1}", EnemyTeamId, EnemyTeamElo));
                    SendStartBattleToTeam(RoomName);
                    FindTeamInProgress = false;
                    GUIManager.Instance.window = GUIManager.WindowEnum.InGame;
                    MissionManager.Instance.SetupRankedMission();
                    Application.LoadLevel("map");
                }
                break;
            case InviteCommandEnum.TeamOk:
                // This side hosts: it is Blue, returns to Create and later tells otherTeamMaster
                // the room via SendStartBattle.
                if (State == ManagerStateEnum.WaitTeam)
                {
                    byteField = (byte)FieldIdEnum.Field1;
                    EnemyTeamElo = (float)commandObject[byteField++];
                    EnemyTeamId = (int)commandObject[byteField++];
                    otherTeamMaster = sender;
                    GUIManager.Instance.GameSettings = new RoomSettings(GameTypeEnum.Team);
                    GUIManager.Instance.window = GUIManager.WindowEnum.InGame;
                    Team = BasePlayer.TeamEnum.Blue;
                    State = ManagerStateEnum.Create;
                    MissionManager.Instance.SetupRankedMission();
                    GUIManager.Instance.GameSettings.Mission = MissionManager.Instance.ActiveMission.Mission;
                    Application.LoadLevel("map");
                }
                break;
        }
    }

    /// <summary>
    /// Master's entry point for ranked search: FindTeam starts the 5-second collection window in
    /// Update, and members are told to start their watchdogs.
    /// </summary>
    public void StartFindTeam(InviteTeam inviteTeam)
    {
        FindTeamInProgress = true;
        MyTeamInvite = inviteTeam;
        State = ManagerStateEnum.FindTeam;
        startFindTime = Time.time;
        SendFindGameToTeam();
    }

    public void SendFindGameToTeam()
    {
        foreach (var chatSquad in Squad)
        {
            PhotonChat.Instance.SendPrivateMessage(chatSquad.Info.Name, AssemblyCommand(InviteCommandEnum.StartFindGame));
        }
    }

    /// <summary>
    /// Every entry, self included, is marked Ingame locally before the message is sent.
    /// </summary>
    public void SendStartBattleToTeam(string roomName)
    {
        foreach (var chatSquad in Squad)
        {
            chatSquad.Status = SquadMemberStatus.Ingame;
            chatSquad.Info.IsInBattle = true;
            PhotonChat.Instance.SendPrivateMessage(chatSquad.Info.Name, AssemblyCommand
                (InviteCommandEnum.StartBattle, roomName, EnemyTeamElo, EnemyTeamId, (int)Team));
        }
    }

    /// <summary>
    /// Called by the hosting master once the room exists; the opposing master receives TeamBattle.
    /// </summary>
    public void SendStartBattle(string roomName)
    {
        SendStartBattleToTeam(roomName);
        if (otherTeamMaster != null)
        {
            PhotonChat.Instance.SendPrivateMessage(otherTeamMaster, AssemblyCommand
                (InviteCommandEnum.TeamBattle, roomName, WebClient.Instance.CharacterData.ProfileInfo.Team.Rating.Elo, WebClient.Instance.CharacterData.ProfileInfo.Team.Id));
        }
        State = ManagerStateEnum.Battle;
        FindTeamInProgress = false;
    }

    /// <summary>
    /// Uses the current sessionId, which InviteAccept later compares against; NewSession must have
    /// run first.
    /// </summary>
    public void SendPrivateInvite(string target)
    {
        var invite = new SquadInfo(sessionId, WebClient.Instance.CharacterData.Name, target, DateTime.UtcNow);
        PhotonChat.Instance.SendPrivateMessage(target, invite.GetHastable());
        SentInvites.Add(invite);
    }

    /// <summary>
    /// Arguments go into consecutive byte keys from Field1. For example,
    /// AssemblyCommand(StartBattle, "r", 1500f, 7, 1) puts "r" at Field1, 1500f at Field1+1, 7 at
    /// Field1+2 and 1 at Field1+3.
    /// </summary>
    public Hashtable AssemblyCommand(InviteCommandEnum command, params object[] objects)
    {
        var hashtable = new Hashtable();
        hashtable[(byte)PhotonChat.FieldIdEnum.Type] = (int)PhotonChat.MessageTypeEnum.CombatInviteCommand;
        hashtable[(byte)PhotonChat.FieldIdEnum.Command] = (int)command;

        // Первые три строки заняты фигней !
        var byteField = (byte)FieldIdEnum.Field1;
        for (int i = 0; i < objects.Length; i++)
        {
            hashtable[byteField] = objects[i];
            byteField++;
        }

        return hashtable;
    }

    public void Draw(Rect pos)
    {
        // The left panel is 0.7 of the height wide, and the right panel takes the remaining width.
        Rect leftRect = new Rect(pos.x, pos.y, pos.height * .7f, pos.height);
        Rect rightRect = new Rect(leftRect.xMax, pos.y, pos.width - leftRect.width, pos.height);

        GUIStyle labelTitleStyle = new GUIStyle("label");
        labelTitleStyle.wordWrap = true;
        labelTitleStyle.clipping = TextClipping.Clip;
        labelTitleStyle.fontSize = GUIPlus.FontSizeBig;
        labelTitleStyle.alignment = TextAnchor.LowerCenter;

        GUIStyle styleMemberPlate = new GUIStyle("center");
        styleMemberPlate.normal.background = Loader.GetTexture("char/league_ladder_row");
        styleMemberPlate.margin = GUIPlus.GetOffset(Screen.height * .01f);
        styleMemberPlate.padding = GUIPlus.GetOffset(Screen.height * .02f);
        styleMemberPlate.border = GUIPlus.GetOffset(5f);

        DrawMembersList(rightRect);

        GUILayout.BeginArea(leftRect, string.Empty, "box");
        GUILayout.BeginVertical();
        GUILayout.Space(Screen.height * .01f);
        GUILayout.Label(L._("match_your_team"), labelTitleStyle);
        GUILayout.Space(Screen.height * .01f);

        foreach (var member in Squad)
        {
            GUILayout.BeginHorizontal(styleMemberPlate);
            if (member.Info.Name == masterName)
            {
                GUI.color = Color.green;
            }
            GUILayout.Label(member.Info.Name, GUIPlus.SmallStyle("left"), GUILayout.Width(leftRect.width - Screen.height * .14f));
            GUI.color = Color.white;
            GUILayout.FlexibleSpace();

            if (member.Status == SquadMemberStatus.Accepted)
            {
                GUIPlus.DrawTexture(Loader.GetTexture("ConfigBattle/accept"), Screen.height * .07f);
            }
            else if (member.Status == SquadMemberStatus.None)
            {
                GUIPlus.DrawTextureRotation(Loader.GetTexture("ConfigBattle/wait"), Screen.height * .07f);
            }
            else if (member.Status == SquadMemberStatus.Ingame)
            {
                GUIPlus.DrawTexture(Loader.GetTexture("ConfigBattle/ingame"), Screen.height * .07f);
            }
            else
            {
                GUIPlus.DrawTexture(Loader.GetTexture("ConfigBattle/cross"), Screen.height * .07f);
            }
            GUILayout.EndHorizontal();

            // Кнопка удаления игрока из отряда подтверждение
            if(State == ManagerStateEnum.Create && member.Info.Name != masterName
                && GUI.Button(GUILayoutUtility.GetLastRect(), string.Empty, GUIStyle.none))
            {
                // A copy of the member is captured so the callback acts on this iteration's entry.
                var memberToExpel = member;
                GUIManager.Instance.message.AddMessage(L._("remove_player_question"), () =>
                {
                    ExpelPlayerFromSquad(memberToExpel);
                });
            }
        }

        // Pads the list to three plates; a full or larger squad draws none.
        for (int i = 0; i < 3 - Squad.Count; i++)
        {
            GUILayout.BeginHorizontal(styleMemberPlate);
            GUILayout.Label(L._("empty"), "center");
            GUILayout.EndHorizontal();
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    /// <summary>
    /// The message goes out before removal, so the expelled player also receives TeamRemove and
    /// stops its session.
    /// </summary>
    private void ExpelPlayerFromSquad(SquadMember member)
    {
        foreach(var chatSquad in Squad)
        {
            PhotonChat.Instance.SendPrivateMessage(chatSquad.Info.Name, AssemblyCommand(InviteCommandEnum.TeamRemove, member.Info.Name));
        }
        Squad.Remove(member);
    }

    /// <summary>
    /// Strict bound: at level 10, levels 8 to 12 count as near.
    /// </summary>
    private bool IsLevelNear(int level)
    {
        return Mathf.Abs(WebClient.Instance.CharacterData.Level - level) < 3;
    }

    private void DrawMembersList(Rect pos)
    {
        float px5 = Screen.height * .01f;
        pos.x += px5;
        pos.y += px5;
        pos.width -= px5 * 2;
        pos.height -= px5 * 2;

        GUILayout.BeginArea(pos);

        // An empty result shows a notice instead of the scroll list.
        var filteredMembers = Members.Where(member => !Squad.Any(o => o.Info.Name == member.Name)).ToArray();
        if (filteredMembers.Length == 0)
        {
            GUILayout.Label(L._("nobody_invite_team"), "center");
        }
        else
        {
            scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUIStyle.none, GUIStyle.none);

            // Each OrderBy re-sorts the whole sequence, but LINQ sorts are stable. The result is
            // near-level friends first, then online ones, then ascending Id.
            foreach (var member in Members.OrderBy(o => o.Id).OrderByDescending(f => f.IsOnline).OrderByDescending(o => IsLevelNear(o.Level)))
            {
                // Не показываем тех, кто уже приглашен (в том числе и сам отряд)
                if (Squad.Any(o => o.Info.Name == member.Name))
                    continue;

                var guiState = GUI.enabled;

                // Rows are disabled when the squad is full or the local player is not master; the
                // previous GUI.enabled is restored after each row.
                int squadSize = 3;
                if (Squad.Count >= squadSize)
                {
                    GUI.enabled = false;
                }

                if(WebClient.Instance.CharacterData.ProfileInfo.Name != masterName)
                {
                    GUI.enabled = false;
                }

                if (!member.IsOnline)
                {
                    Profile.Instance.DrawPlayerLine(0, member, false, Loader.GetTexture("ConfigBattle/offline"), member.Rating.Icon);
                } 
                else if (member.IsInBattle)
                {
                    Profile.Instance.DrawPlayerLine(0, member, false, Loader.GetTexture("ConfigBattle/ingame"), member.Rating.Icon);
                }
                else if (Squad.Any(o => o.Info.Name == member.Name))
                {
                    Profile.Instance.DrawPlayerLine(0, member, false, Loader.GetTexture("ConfigBattle/accept"), member.Rating.Icon);
                }
                else if (!IsLevelNear(member.Level))
                {
                    Rect buttonMovePosition = Profile.Instance.DrawPlayerLine(0, member, false, Loader.GetTexture("ConfigBattle/cross"), member.Rating.Icon);
                    if (GUI.Button(buttonMovePosition, string.Empty, GUIStyle.none))
                    {
                        GUIManager.Instance.message.AddMessageNoCancel(new Message(L._("team_level_not_match")));
                    }
                }
                else
                {
                    Rect buttonMovePosition = Profile.Instance.DrawPlayerLine(0, member, false, Loader.GetTexture("ConfigBattle/accept"), member.Rating.Icon);
                    
                    if (GUI.Button(buttonMovePosition, string.Empty, GUIStyle.none))
                    {
                        // This pending entry is what InviteAccept looks up by sender name when the
                        // friend accepts.
                        var sm = new SquadMember();
                        sm.Info = member;
                        Squad.Add(sm);
                        SendPrivateInvite(member.Name);
                    }
                }
                GUI.enabled = guiState;
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndScrollView();
        }

        GUILayout.EndArea();
    }
}
