/*
 * Wraps the Photon load-balancing client as a process-wide singleton that connects, matches
 * players into rooms and carries gameplay traffic. Init builds the instance for one region, and
 * Connect starts a background thread that pumps the peer until the client reports Disconnected.
 * The Send methods pack values into Hashtables under small byte keys, and OnEvent reads them back
 * under the same keys. Outgoing events may go through the PhotonProxy relay as well as the peer.
 * Incoming events are matched to a sender, first through the proxy and then through the room, and
 * dispatched by event code, while botMasterId tracks which actor drives the bots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using ExitGames.Client.Photon.Lite;
using System.Threading;
using System.Linq;
using PhotonEventCode = Constants.UltraKillEventCodes;

/// <summary>
/// Класс-оболочка клиента фотона
/// </summary>
public class Client : LoadBalancingClient
{
    #region Static Properties

    /// <summary>
    /// Set only by Init, so it stays null until Init has run.
    /// </summary>
    public static Client Instance { get; private set; }

    #endregion

    #region Static Functions

    /// <summary>
    /// Creates a fresh instance on every call, which replaces any earlier one. Joining the lobby is
    /// turned on before the caller connects.
    /// </summary>
    public static void Init(PhotonRegionEnum region, string appId, string gameVersion)
    {
        Instance = new Client(region, appId, gameVersion);
        Instance.AutoJoinLobby = true;
        Instance.Region = region;
    }

    /// <summary>
    /// Maps each region to its master server address. Every member of PhotonRegionEnum has a case,
    /// so the default branch is reached only by a value cast from an undefined integer, and it
    /// throws.
    /// </summary>
    public static string GetMasterServer(PhotonRegionEnum region)
    {
        switch (region)
        {
            case PhotonRegionEnum.Europe:
                return "app-eu.exitgamescloud.com:5055";
            case PhotonRegionEnum.US:
                return "app-us.exitgamescloud.com:5055";
            case PhotonRegionEnum.Asia:
                return "app-asia.exitgamescloud.com:5055";
            case PhotonRegionEnum.Japan:
                return "app-jp.exitgamescloud.com:5055";
            default:
                throw new Exception("Invalid region");
        }
    }

    #endregion

    #region Instance Properties

    /// <summary>
    /// Set by Init to the region whose master server the base client was built with.
    /// </summary>
    public PhotonRegionEnum Region { get; set; }

    /// <summary>
    /// Enum.GetValues returns a new array on each read, so callers may change it freely.
    /// </summary>
    public static PhotonRegionEnum[] PhotonRegions
    {
        get { return (PhotonRegionEnum[])Enum.GetValues(typeof(PhotonRegionEnum)); }
    }

    /// <summary>
    /// The `as` cast yields null if the base LocalPlayer is not of the LocalPlayer type.
    /// </summary>
    public LocalPlayer Player
    {
        get { return LocalPlayer as LocalPlayer; }
    }

    /// <summary>
    /// Read by ServiceThreadTick on each pass. Its default is NoCall, the first enum member, so the
    /// thread idles until this is set.
    /// </summary>
    public CallServiceTypeEnum CallServiceType { get; set; }

    /// <summary>
    /// Adds the room's count to the proxy's player count and subtracts one. For example, 2 room
    /// players and 3 proxy players give 4. Throws if CurrentRoom is null.
    /// </summary>
    public int PlayerCount
    {
        get
        {
            return CurrentRoom.PlayerCount + PhotonProxy.Instance.Players.Count - 1;
        }
    }

    /// <summary>
    /// Rebuilds the whole Players list on every read and counts the entries that are not bots.
    /// </summary>
    public int RealPlayerCount
    {
        get
        {
            return Players.Count(p => !p.IsBot);
        }
    }

    /// <summary>
    /// Puts the proxy's players first, then adds the room's players that Except, under default
    /// equality, does not find among them. The list is built anew on each read, so changing it has
    /// no effect on either source.
    /// </summary>
    public List<BasePlayer> Players
    {
        get
        {
            List<BasePlayer> temp = new List<BasePlayer>();
            if (PhotonProxy.Instance.Room != null)
                temp.AddValues(PhotonProxy.Instance.Players);
            if (Instance.CurrentRoom != null)
                temp.AddValues(CurrentRoom.Players.Values.Except(temp));
            return temp;
        }
    }

    public GameTypeEnum CurrentGameType { get; private set; }

    /// <summary>
    /// Keeps only the entries that are GamePlayer, taken from the proxy first and then from the
    /// room. CreatePlayer makes every room actor a GamePlayer, so in practice the filter drops only
    /// proxy players of other types.
    /// </summary>
    public List<GamePlayer> GamePlayers
    {
        get
        {
            List<GamePlayer> temp = new List<GamePlayer>();
            if (PhotonProxy.Instance.Room != null)
                temp.AddNewOnly(PhotonProxy.Instance.Players.Where(o => o is GamePlayer).Select(o => o as GamePlayer));
            if (Instance.CurrentRoom != null)
                temp.AddNewOnly(CurrentRoom.Players.Values.Where(o => o is GamePlayer).Select(o => o as GamePlayer));
            return temp;
        }
    }

    #endregion

    #region Instance Functions

    /// <summary>
    /// When the master client is the last game player, it hides the room before leaving. It then
    /// stops the proxy, waits for the service thread to exit and resets the local player and
    /// botMasterId. Any exception is swallowed, and the steps after it are then skipped.
    /// </summary>
    public override void Disconnect()
    {
        try
        {
            if (this.LocalPlayer.IsMasterClient && GamePlayers.Count == 1)
                Instance.CurrentRoom.IsVisible = false;
            base.Disconnect();
            PhotonProxy.Instance.StopServer();
            // The thread stops once State becomes Disconnected, so this must come after
            // base.Disconnect or the wait could go on for a long time.
            JoinServiceThread();
            localPlayer = CreatePlayer();
            // The same value the field starts with, so a later session begins as a fresh client
            // would.
            botMasterId = 0xffff;
        }
        catch { }
    }

    /// <summary>
    /// ServiceThreadTick clears serviceThread only when its loop ends, so calling this again before
    /// that point throws.
    /// </summary>
    public bool Connect(string nickname)
    {
        UnityEngine.Debug.Log("Connect to: " + MasterServerAddress);
        if (this.serviceThread != null)
        {
            throw new InvalidOperationException("Previous thread not killed yet");
        }

        PlayerName = nickname;
        this.CustomAuthenticationValues = new AuthenticationValues();
        // The custom authentication parameters carry the user ID from WebClient.
        this.CustomAuthenticationValues.SetAuthParameters("user", WebClient.GetUID());
        bool result = base.Connect();
        // The thread is started whatever base.Connect returned, and it exits at once if the state
        // is already Disconnected.
        this.serviceThread = new System.Threading.Thread(this.ServiceThreadTick);
        this.serviceThread.Start();
        return result;
    }

    /// <summary>
    /// With both a proxy room and a Photon room, the proxy is used. When more than one real player
    /// is on the proxy, it sends to Others and the method goes on to the peer send as well.
    /// Otherwise the proxy gets the requested receivers and the method returns. Without both rooms,
    /// only the peer sends.
    /// </summary>
    private void SendRaiseEvent(byte eventCode, Hashtable evData, bool sendReliable, byte channelId, EventCaching cache, ReceiverGroup receivers)
    {
        if (PhotonProxy.Instance.Room != null && CurrentRoom != null)
        {
            if (PhotonProxy.Instance.RealPlayersCount > 1)
            {
                PhotonProxy.Instance.OpRaiseEvent(this, eventCode, evData, cache, ReceiverGroup.Others);
            }
            else
            {
                PhotonProxy.Instance.OpRaiseEvent(this, eventCode, evData, cache, receivers);
                return;
            }
        }
        this.loadBalancingPeer.OpRaiseEvent(eventCode, evData, sendReliable, channelId, cache, receivers);
    }

    /// <summary>
    /// Отправляет позицию
    /// </summary>
    /// <param name="position"></param>
    /// <param name="inputVector"></param>
    /// <param name="fireVector"></param>
    /// <param name="isGrenadeInHand"></param>
    public void SendPosition(Vector2 position, Vector2 inputVector, Vector2 fireVector, bool isGrenadeInHand)
    {
        Hashtable ht = new Hashtable();
        ht[(byte)1] = position;
        ht[(byte)2] = inputVector;
        ht[(byte)3] = fireVector;
        ht[(byte)4] = isGrenadeInHand;
        // The only send here marked unreliable, since sendReliable is false. Keys 1 to 4 match
        // what the Move branch of OnEvent reads.
        SendRaiseEvent(PhotonEventCode.Move, ht, false, 0, EventCaching.DoNotCache, ReceiverGroup.Others);
    }

    /// <summary>
    /// Отправляет событие выстрела
    /// </summary>
    /// <param name="position"></param>
    /// <param name="direction"></param>
    public void SendShoot(Vector2 position, Vector2 direction)
    {
        Hashtable ht = new Hashtable();
        ht[(byte)1] = position;
        ht[(byte)2] = direction;
        SendRaiseEvent(PhotonEventCode.Shoot, ht, true, 0, EventCaching.DoNotCache, ReceiverGroup.All);
    }

    /// <summary>
    /// Goes straight to the peer and skips the proxy routing in SendRaiseEvent, as SendDieStat and
    /// SyncNPC also do.
    /// </summary>
    public void SendGrenade(Vector2 position, Vector2 direction, int actionType)
    {
        Hashtable ht = new Hashtable();
        ht[(byte)1] = position;
        ht[(byte)2] = direction;
        ht[(byte)3] = actionType;
        this.loadBalancingPeer.OpRaiseEvent(PhotonEventCode.Grenade, ht, true, 0, EventCaching.DoNotCache, ReceiverGroup.All);
    }

    public void SendDieStat(int killerId, List<int> assist, BattleDamageTypeEnum mode, bool isHeadshot, Vector3 vector)
    {
        Hashtable ht = new Hashtable();
        ht[(byte)1] = killerId;
        // The assist list becomes an int[], which the DieStat branch of OnEvent casts back. A null
        // list throws here.
        ht[(byte)2] = assist.ToArray();
        // The mode goes over the wire as an int, and the reader casts it back to
        // BattleDamageTypeEnum.
        ht[(byte)3] = (int)mode;
        ht[(byte)4] = vector;
        ht[(byte)5] = isHeadshot;
        this.loadBalancingPeer.OpRaiseEvent(PhotonEventCode.DieStat, ht, true, 0, EventCaching.DoNotCache, ReceiverGroup.All);
    }

    /// <summary>
    /// Отправляет событие респауна
    /// </summary>
    /// <param name="pos"></param>
    public void SendRespawn(Vector3 pos)
    {
        Hashtable ht = new Hashtable();
        ht[(byte)1] = pos;
        SendRaiseEvent(PhotonEventCode.Respawn, ht, true, 0, EventCaching.DoNotCache, ReceiverGroup.All);
    }

    /// <summary>
    /// Отправляет событие урона
    /// </summary>
    /// <param name="damager"></param>
    /// <param name="victim"></param>
    /// <param name="damage"></param>
    public void SendDamage(int damager, int victim, float damage, BattleDamageTypeEnum mode, bool isHeadshot, Vector3 vector)
    {
        Hashtable ht = new Hashtable();
        ht[(byte)1] = damager;
        ht[(byte)2] = victim;
        ht[(byte)3] = damage;
        ht[(byte)4] = (int)mode;
        ht[(byte)5] = vector;
        ht[(byte)6] = isHeadshot;
        // Sent only to Others. The DamageInflicted branch of OnEvent returns without acting on it.
        SendRaiseEvent(PhotonEventCode.DamageInflicted, ht, true, 0, EventCaching.DoNotCache, ReceiverGroup.Others);
    }

    public void SendSpecialEvent(int id)
    {
        Hashtable ht = new Hashtable();
        ht[(byte)1] = id;
        SendRaiseEvent(PhotonEventCode.SpecialEvent, ht, true, 0, EventCaching.DoNotCache, ReceiverGroup.All);
    }

    /// <summary>
    /// The caller picks the event code and payload. OnEvent accepts codes between BotSpawn and
    /// BotGrenade, and SyncNpcMode, in its NPC branches.
    /// </summary>
    public void SyncNPC(byte eventCode, Hashtable evData)
    {
        this.loadBalancingPeer.OpRaiseEvent(eventCode, evData, true, 0, EventCaching.DoNotCache, ReceiverGroup.Others);
    }

    public override void DebugReturn(DebugLevel level, string message)
    {
        base.DebugReturn(level, message);
    }

    /// <summary>
    /// Builds an SQL lobby filter in which the character level must lie between C0 and C1 and C3
    /// must match the game type. C2 must match the map only when a map is set, and C4 must be 0.
    /// For example, level 7, type 2 and map 3 give "C0 &lt;= 7 AND C1 &gt;= 7 AND C3 = 2 AND C2 = 3
    /// AND C4 = 0". A failed match is answered in OnOperationResponse by creating a room.
    /// </summary>
    public void JoinToCustomRoom(RoomSettings settings)
    {
        string prop;
        if (MissionManager.Instance.ActiveMission.Mission.CurrentMap != null)
        {
            prop = string.Format("C0 <= {0} AND C1 >= {0} AND C3 = {1} AND C2 = {2} AND C4 = 0", WebClient.Instance.CharacterData.Level, (int)settings.Type, MissionManager.Instance.ActiveMission.Mission.CurrentMap.Id);
        }
        else
        {
            prop = string.Format("C0 <= {0} AND C1 >= {0} AND C3 = {1} AND C4 = 0", WebClient.Instance.CharacterData.Level, (int)settings.Type);
        }
        
        OpJoinRandomRoom(null, 5, MatchmakingMode.FillRoom, "main", LobbyType.SqlLobby, prop);
    }

    public void CreateCustomRoom(RoomSettings settings)
    {
        UnityEngine.Debug.Log(string.Format("CreateCustomRoom: {0}, players: {1}", settings.Mission.Name, settings.MaxPlayers));
        OpCreateRoom(null, true, true, settings.MaxPlayers, settings.GetNewGameProps(), settings.PropsVisibleInLobby, settings.LobbyName, settings.LobbyType);
    }

    public void CreateTDMRoom(RoomSettings settings)
    {
        // A fixed cap of six players, with no lobby-visible properties.
        OpCreateRoom(null, true, true, 6, settings.GetNewGameProps(), null);
    }


    public void JoinRoom(string roomName)
    {
        OpJoinRoom(roomName);
    }

    /// <summary>
    /// Set to true only in OnOperationResponse, and nothing in this class clears it.
    /// </summary>
    public bool AuthenticationFail = false;

    public enum CallServiceTypeEnum
    {
        NoCall,
        CallService,
        CallOnlySendOutgoingPacket,
    }

    #region Network PRC

    /// <summary>
    /// Runs the base handler first, so that state such as CurrentRoom and DisconnectedCause is up
    /// to date before the checks below.
    /// </summary>
    public override void OnOperationResponse(OperationResponse operationResponse)
    {
        base.OnOperationResponse(operationResponse);

        if (operationResponse.OperationCode == 230 && this.DisconnectedCause == DisconnectCause.CustomAuthenticationFailed)
            AuthenticationFail = true;

        if (operationResponse.OperationCode == (byte)OperationCode.JoinGame)
        {
            PhotonProxy.Instance.StartServer();
        }

        if (operationResponse.OperationCode == (byte)OperationCode.JoinRandomGame)
        {
            //если в комнату подключиться не получилось- создаем новую
            if (operationResponse.ReturnCode != (int)ErrorCode.Ok)
            {
                UnityEngine.Debug.Log("Room not found. Creating...");

                try
                {
                    // Uses the GUI's current settings. An InvalidOperationException from building
                    // the room is logged as there being no map for the character's level.
                    CreateCustomRoom(GUIManager.Instance.GameSettings);
                }
                catch (InvalidOperationException)
                {
                    UnityEngine.Debug.LogError(string.Format("No maps found for level {0}, exception in Client.OnOperationResponse()", WebClient.Instance.CharacterData.Level));
                    GUIManager.Instance.message.AddMessage(L._("error_message"));
                }
            }
            else
            {
                UnityEngine.Debug.Log(string.Format("Joined to {0} (code: {1}, status: {2})", CurrentRoom.Name, operationResponse.OperationCode, operationResponse.ReturnCode));
                // Clears any pending team invite room name once a random join has worked.
                TeamInviteManager.Instance.RoomName = string.Empty;
                PhotonProxy.Instance.StartServer();
            }
        }

        if (operationResponse.OperationCode == (byte)OperationCode.CreateGame)
        {
            if (operationResponse.ReturnCode == (short)ErrorCode.Ok)
            {
                UnityEngine.Debug.Log(string.Format("Created room {0} (code: {1}, status: {2})", CurrentRoom.Name, operationResponse.OperationCode, operationResponse.ReturnCode));
                PhotonProxy.Instance.StartServer();
                // Registers this client's room with the proxy only when the proxy has none yet, as
                // the Join branch of OnEvent also does.
                if (PhotonProxy.Instance.Room == null)
                    PhotonProxy.Instance.AddClientRoom(this);
            }
        }

        if (operationResponse.OperationCode == (byte)OperationCode.FindFriends)
        {
            TeamProfile.Instance.PhotonFriendCallback();   
        }
    }

    /// <summary>
    /// Passes CurrentRoom to the base and ignores the room argument, then starts a new game on the
    /// current room.
    /// </summary>
    protected override void GameEnteredOnGameServer(OperationResponse operationResponse, GameRoom room = null)
    {
        base.GameEnteredOnGameServer(operationResponse, CurrentRoom);
        Instance.CurrentRoom.OnNewGame();
    }

    /// <summary>
    /// Drops every event while the current room is stopped.
    /// </summary>
    public override void OnEvent(EventData photonEvent)
    {
        if (CurrentRoom != null && CurrentRoom.GameStatus == GameRoom.GameStatusEnum.Stopped)
            return;

        // Stays 0 when the event carries no actor number, so the room lookup below is skipped.
        int actorNr = 0;
        if (photonEvent.Parameters.ContainsKey(ParameterCode.ActorNr))
            actorNr = (int)photonEvent[ParameterCode.ActorNr];

        BasePlayer player = null;
        if (PhotonProxy.Instance.IsWork)
            player = PhotonProxy.Instance.GetLocalPlayer(actorNr);

        // Join goes to the base before the room lookup so that the joining actor can be found in
        // Players. All other events go to the base after it. When the proxy resolves the sender,
        // the base handler is not called at all.
        if (player == null)
        {
            if (photonEvent.Code == (int)EventCode.Join)
                base.OnEvent(photonEvent);
            if (actorNr > 0)
                CurrentRoom.Players.TryGetValue(actorNr, out player);
            if (photonEvent.Code != (int)EventCode.Join)
                base.OnEvent(photonEvent);
        }
        if (player == null)
            return;

        if (photonEvent.Code == (int)EventCode.Join)
        {
            // Запуск для первого пользователя
            if (!player.IsBot && CurrentRoom.PlayerCount == 1 && this.LocalPlayer.IsMasterClient)
            {
                TutorialMain.StateEnum state = GUIManager.Instance.Tutorial.State;
                if (state == TutorialMain.StateEnum.OpenTrialGun || state == 0)
                {
                    CurrentGameType = (GameTypeEnum)(int.Parse(CurrentRoom.CustomProperties["C3"].ToString()));
                    switch (CurrentGameType)
                    {
                        case GameTypeEnum.Deathmatch:
                            NpcManager.Instance.CreateBots(5);
                            break;
                        case GameTypeEnum.Team:
                            LocalPlayer.PlayerTeam = TeamInviteManager.Instance.Team;
                            // With no team invite, five bots are created. With an invite that
                            // still needs bots, three are created.
                            if (TeamInviteManager.Instance.State == TeamInviteManager.ManagerStateEnum.None)
                                NpcManager.Instance.CreateBots(5);
                            else if (TeamInviteManager.Instance.NeedCreateBots)
                                NpcManager.Instance.CreateBots(3);
                            if (TeamInviteManager.Instance.State == TeamInviteManager.ManagerStateEnum.Create)
                                TeamInviteManager.Instance.SendStartBattle(CurrentRoom.Name);
                            break;
                        case GameTypeEnum.Zombie:
                            NpcManager.Instance.GetModeRoom(CurrentGameType);
                            LocalPlayer.PlayerTeam = BasePlayer.TeamEnum.Blue;
                            break;
                    }                   
                }
            }
            // Запуск для других пользователей
            else
                if (!player.IsBot && player.IsLocal && !this.LocalPlayer.IsMasterClient)
                {
                    if (PhotonProxy.Instance.Room == null)
                        PhotonProxy.Instance.AddClientRoom(this);
                    CurrentGameType = (GameTypeEnum)(int.Parse(CurrentRoom.CustomProperties["C3"].ToString()));
                    NpcManager.Instance.GetModeRoom(CurrentGameType);
                    if (TeamInviteManager.Instance.State == TeamInviteManager.ManagerStateEnum.None || TeamInviteManager.Instance.NeedCreateBots)
                        NpcManager.Instance.GetRemoteBots(CurrentRoom.GetCustomProperty<string>("Bots", null));

                    if (Instance.CurrentGameType == GameTypeEnum.Team)
                    {
                        if (TeamInviteManager.Instance.State == TeamInviteManager.ManagerStateEnum.None)
                        {
                            // Counts the other real players on each team and picks 0 when blue is
                            // at most red, otherwise 1. For example, blue 3 and red 2 give 1.
                            int blue = Players.Count(p => p.PlayerTeam == BasePlayer.TeamEnum.Blue && !p.IsBot && p != LocalPlayer);
                            int red = Players.Count(p => p.PlayerTeam == BasePlayer.TeamEnum.Red && !p.IsBot && p != LocalPlayer);
                            LocalPlayer.PlayerTeam = (BasePlayer.TeamEnum)(blue <= red ? 0 : 1);
                        }
                        else
                        {
                            LocalPlayer.PlayerTeam = TeamInviteManager.Instance.Team;
                        } 
                        
                        // Publishes the team as a player property so that other clients can read
                        // it.
                        LocalPlayer.SetCustomProperty("Team", (int)LocalPlayer.PlayerTeam);
                    }
                    else
                        if (Instance.CurrentGameType == GameTypeEnum.Zombie)
                        {
                            LocalPlayer.PlayerTeam = TeamInviteManager.Instance.Team;
                            LocalPlayer.SetCustomProperty("Team", (int)LocalPlayer.PlayerTeam);
                        }
                }

            player.OnPlayerJoined();
            PlayerInterface.inst.PlayerCardManager.NeedUpdateCards = true;
        }

        if (photonEvent.Code == (int)EventCode.Leave)
        {
            PlayerInterface.inst.PlayerCardManager.NeedUpdateCards = true;
            player.OnPlayerLeaved();
            // When the actor that drove the bots leaves, the master client takes over and moves
            // any remote NPCs to local control.
            if (player.ID == botMasterId && this.LocalPlayer.IsMasterClient)
            {
                botMasterId = this.LocalPlayer.ID;
                if (!NpcManager.Instance.IsLocal)
                    NpcManager.Instance.AllNpcToLocal();
            }
            return;
        }

        if (photonEvent.Code == (int)PhotonEventCode.Move)
        {
            Vector2 position = (Vector2)((Hashtable)photonEvent.Parameters[ParameterCode.Data])[(byte)1];
            Vector2 input = (Vector2)((Hashtable)photonEvent.Parameters[ParameterCode.Data])[(byte)2];
            Vector2 fire = (Vector2)((Hashtable)photonEvent.Parameters[ParameterCode.Data])[(byte)3];
            bool isGrenadeInHand = (bool)((Hashtable)photonEvent.Parameters[ParameterCode.Data])[(byte)4];

            player.SetPositionParameters(position, input, fire, isGrenadeInHand);
            return;
        }

        if (photonEvent.Code == (int)PhotonEventCode.Shoot)
        {
            Vector2 position = (Vector2)((Hashtable)photonEvent.Parameters[ParameterCode.Data])[(byte)1];
            Vector2 shootDirection = (Vector2)((Hashtable)photonEvent.Parameters[ParameterCode.Data])[(byte)2];
            player.ShootRecive(position, shootDirection);
            return;
        }

        if (photonEvent.Code == (int)PhotonEventCode.Grenade)
        {
            Vector2 position = (Vector2)((Hashtable)photonEvent.Parameters[ParameterCode.Data])[(byte)1];
            Vector2 shootDirection = (Vector2)((Hashtable)photonEvent.Parameters[ParameterCode.Data])[(byte)2];
            int actionType = (int)((Hashtable)photonEvent.Parameters[ParameterCode.Data])[(byte)3];
            player.GrenadeThrowRecive(position, shootDirection, actionType);
            return;
        }

        if (photonEvent.Code == (int)PhotonEventCode.SpecialEvent)
        {
            // This and the handlers below read their payload under key 245, while the earlier
            // handlers use ParameterCode.Data.
            int id = (int)((Hashtable)photonEvent.Parameters[(byte)245])[(byte)1];
            if (Level.Instance != null)
                Level.Instance.SpecialEvent(id);
            return;
        }

        if (photonEvent.Code == (int)PhotonEventCode.DieStat)
        {
            int killerId = (int)((Hashtable)photonEvent.Parameters[(byte)245])[(byte)1];
            int[] assist = (int[])((Hashtable)photonEvent.Parameters[(byte)245])[(byte)2];
            BattleDamageTypeEnum mode = (BattleDamageTypeEnum)((Hashtable)photonEvent.Parameters[(byte)245])[(byte)3];
            Vector3 vector = (Vector3)((Hashtable)photonEvent.Parameters[(byte)245])[(byte)4];
            bool isHeadshot = (bool)((Hashtable)photonEvent.Parameters[(byte)245])[(byte)5];
            // The killer may be null when no GamePlayer has that ID. The frag update below then
            // does nothing, and IronShellMode still receives the null.
            GamePlayer killer = GamePlayers.FirstOrDefault(g => g.ID == killerId);
            // Skipped when the dying player is the local one.
            if (!player.IsLocal)
                player.ReciveDie(killerId, mode, isHeadshot, vector, assist);
            // Only the master client counts team frags, and only in a Teamdeatmatch mission. The
            // kill goes to the ally side when the killer is on the local player's team.
            if (Player.IsMasterClient && MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Teamdeatmatch)
                if (killer != null)
                {
                    TdmMode tdm = (TdmMode)NpcManager.Instance.NpcMode;
                    if (killer.PlayerTeam == LocalPlayer.PlayerTeam)
                        tdm.AllyTeamFrags++;
                    else
                        tdm.EnemyTeamFrags++;
                }
            if (NpcManager.Instance.NpcMode is IronShellMode)
                (NpcManager.Instance.NpcMode as IronShellMode).CheckKillEvent(player, killer);

            PlayerInterface.inst.PlayerCardManager.NeedUpdateCards = true;
            return;
        }

        if (photonEvent.Code == (int)PhotonEventCode.DamageInflicted)
        {
            return;
        }

        if (photonEvent.Code == (int)PhotonEventCode.Respawn)
        {
            Vector3 position = (Vector3)((Hashtable)photonEvent.Parameters[(byte)245])[(byte)1];
            player.ReciveRespawn(position);
            return;
        }

        //NPC Cmds
        if (photonEvent.Code >= PhotonEventCode.BotSpawn && photonEvent.Code <= PhotonEventCode.BotGrenade)
        {
            // Whoever sends bot commands is taken as the bot master, which the Leave branch relies
            // on.
            if (botMasterId != player.ID) botMasterId = player.ID;
            NpcManager.Instance.CommandToBot(photonEvent.Code, photonEvent.Parameters[ParameterCode.Data]);
            return;
        }

        if (photonEvent.Code == PhotonEventCode.SyncNpcMode)
        {
            NpcManager.Instance.NpcMode.UpdateSettings(photonEvent.Parameters[ParameterCode.Data] as Hashtable);
            return;
        }

    }
    #endregion

    #region Player

    /// <summary>
    /// Every actor the base client creates becomes a GamePlayer, which lets the GamePlayers filter
    /// keep all room players.
    /// </summary>
    protected internal override BasePlayer CreatePlayer(string actorName, int actorNumber, bool isLocal, ExitGames.Client.Photon.Hashtable actorProperties)
    {
        return new GamePlayer(actorName, actorNumber, isLocal, actorProperties);
    }

    #endregion

    #region Update thread

    /// <summary>
    /// Blocks the caller until ServiceThreadTick returns. It returns at once if no thread is
    /// running.
    /// </summary>
    public void JoinServiceThread()
    {
        if (serviceThread != null)
        {
            serviceThread.Join();
        }
    }

    /// <summary>
    /// Loops while the client is not Disconnected and sleeps 50 ms per pass, which gives at most
    /// about 20 passes a second. An exception is logged and the loop goes on, skipping that pass's
    /// sleep.
    /// </summary>
    private void ServiceThreadTick()
    {
        while (this.State != ClientState.Disconnected)
        {
            try
            {
                switch (CallServiceType)
                {
                    case CallServiceTypeEnum.CallService:
                        this.Service();
                        break;
                    case CallServiceTypeEnum.CallOnlySendOutgoingPacket:
                        this.SendOutgoingCommands();
                        break;
                    default:
                        break;
                }
                Thread.Sleep(50);
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError(string.Format("Error in Service(): " + e.Message + "\n" + e.StackTrace, ""));
            }
        }
        // Clearing the field allows Connect to start a new thread.
        serviceThread = null;
    }

    #endregion

    /// <summary>
    /// GetMasterServer has a case for each of these four members.
    /// </summary>
    public enum PhotonRegionEnum
    {
        US,
        Europe,
        Asia,
        Japan,
    }
    #endregion

    public Client()
    {
    }

    /// <summary>
    /// GetMasterServer runs before the base constructor, so an undefined region throws before any
    /// client is built.
    /// </summary>
    private Client(PhotonRegionEnum region, string appId, string gameVersion)
        : base(GetMasterServer(region), appId, gameVersion)
    {
    }

    private System.Threading.Thread serviceThread;

    /// <summary>
    /// Actor ID of the client that last sent bot commands. This starting value is also what
    /// Disconnect restores.
    /// </summary>
    private int botMasterId = 0xffff;
}
