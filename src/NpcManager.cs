/*
 * Runs the computer-controlled players in a networked match. It creates, tracks and removes bots,
 * publishes the bot list as a room property, and applies bot events received from other clients.
 * Two coroutines started in Awake poll every 0.05 s while the room's game has started, and every
 * 0.1 s otherwise. One services each bot and, when this client drives the bots, adds or removes
 * bots to reach five players in deathmatch and three per side in team games; the other services
 * the current NpcMode. After Bots changes, SetBotRoom must run so other clients can rebuild the
 * list with GetRemoteBots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

internal class NpcManager : MonoBehaviour
{
    private NpcManager() { }
    /// <summary>
    /// Set by Awake, so Instance is null until the component has woken.
    /// </summary>
    static NpcManager instance;
    public static NpcManager Instance { get { return instance; } }

    /// <summary>
    /// Names for combat bots; CreateBot and CreateBots pick a random name from this array that no
    /// bot in Bots already uses.
    /// </summary>
    readonly string[] botNames = new[] { "Sarkeesian", "Friedan", "Faderman", "Hooker", "Nochlin", "Fairfield", "Eveleth", "Rosenberg", "Bobbitt", "Valenti" };

    /// <summary>
    /// Set true in Awake and never cleared in this class; both service loops keep running while it
    /// is true.
    /// </summary>
    public bool isWork { get; private set; }

    /// <summary>
    /// True after this client creates bots or takes them over with AllNpcToLocal, and false after
    /// GetRemoteBots copies another client's list. It decides whether ServiceBots rebalances and
    /// syncs, and whether RemoveBot republishes the list.
    /// </summary>
    bool isloc;
    public bool IsLocal
    {
        get { return isloc; }
        set { isloc = value; }
    }

    public List<WaypointMap> WaypointMaps { get; private set; }
    public IMode NpcMode { get; set; }
    /// <summary>
    /// Read by GetBotDifficulty through the indexer, so a key that is not present throws.
    /// </summary>
    public Dictionary<string, float> NpcSettings { get; set; }
    /// <summary>
    /// Holds both local and mirrored bots; lookups by id take the first match.
    /// </summary>
    List<BotBase> Bots;

    /// <summary>
    /// The collections are created before the coroutines start because StartCoroutine runs
    /// ServiceBots up to its first yield straight away, and that code can read Bots.
    /// </summary>
    void Awake()
    {
        instance = this;
        isWork = true;
        Bots = new List<BotBase>();
        NpcSettings = new Dictionary<string, float>();
        WaypointMaps = new List<WaypointMap>();
        StartCoroutine(ServiceBots());// Start service bots
        StartCoroutine(ServiceNpcMode());
    }

    /// <summary>
    /// Adds one waypoint map for each map except the tutorial level; the list is not cleared first,
    /// so a second call appends the maps again.
    /// </summary>
    public void LoadWaypointMaps()
    {
        foreach (Map map in StuffManager.Instance.Maps)         
        {
            if (map.Key != "tutorial_level")
            {
                WaypointMap WM = new WaypointMap(map.Key, map.Id);
                WM.LoadWayPoints();
                WaypointMaps.Add(WM); 
            }
        }         
    }

    /// <summary>
    /// Ranked TDM missions use a single ranked value, characters below level 4 get a fixed 50, and
    /// all other characters read a key for their tier. For example, a tier of 2 reads
    /// npc_bot_difficulty_2.
    /// </summary>
    public float GetBotDifficulty()
    {
        if (MissionManager.Instance.ActiveMission != null && MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.RankedTDM)
            return NpcSettings["ranked_bot_difficulty"];

        if (WebClient.Instance.CharacterData.Level < 4)
        {
            return 50;
        }

        return NpcSettings[string.Format(@"npc_bot_difficulty_{0}",Helper.GetTier(WebClient.Instance.CharacterData.Level))]; 
    }

    public void CreateBot(BasePlayer.TeamEnum team)
    {
        // Drops the names bots already use and sorts the rest on a random key, so FirstOrDefault
        // takes a random free name.
        var availBotNames = botNames.Except(Bots.Select(pair => pair.Name)).OrderBy(o => UnityEngine.Random.value);

        string name = availBotNames.FirstOrDefault();

        BotCombat bot = new BotCombat(name, true);
        bot.LocalPlayer.PlayerTeam = team;
        bot.Init(PhotonProxy.Instance.ClientId);

        Bots.Add(bot);
        // Republishes the list so other clients see the new bot, then marks this client as the one
        // driving the bots.
        SetBotRoom();
        IsLocal = true;
    }

    /// <summary>
    /// Unlike CreateBot, this does not set a team, and it publishes the list once after the loop
    /// rather than once for each bot.
    /// </summary>
    public void CreateBots(int count)
    {
        for (int i = 0; i < count; i++)
        {
            var availBotNames = botNames.Except(Bots.Select(pair => pair.Name)).OrderBy(o => UnityEngine.Random.value);

            string name = availBotNames.FirstOrDefault();
            BotCombat bot = new BotCombat(name, true);
            bot.Init(PhotonProxy.Instance.ClientId);

            Bots.Add(bot);
        }
        SetBotRoom();
        IsLocal = true;
    }

    public BotZombie CreateZombie(ZombieTypeEnum type, float Hp)
    {
        // The name is zombie plus the bot count before the add; for example, with three bots
        // already in the list the new one is zombie3.
        BotZombie bot = new BotZombie("zombie" + Bots.Count, true, Hp, type);
        bot.Init(PhotonProxy.Instance.ClientId);
        Bots.Add(bot);
        SetBotRoom();
        IsLocal = true;
        return bot;
    }

    /// <summary>
    /// Picks a random respawn waypoint that no bot's current node occupies. When none is free,
    /// First throws and the catch picks any random waypoint; an empty waypoint list still throws
    /// from the fallback.
    /// </summary>
    public Node GetRespawnNode(WaypointMap map)
    {
        try
        {
            return map.WayPoints.Where(w => w.IsRespawnPoint)
                .Except(Bots.Where(b => b.CurrentNode != null).Select(b => b.CurrentNode))
                .OrderBy(n => UnityEngine.Random.value).First();
        }
        catch
        {
            return map.WayPoints.OrderBy(w => UnityEngine.Random.value).First();
        }
    }

    public void RemoveBot()
    {
        // Removes the bot added most recently.
        if (Bots.Count == 0) return;
        RemoveBot(Bots.LastOrDefault().Id);
    }

    public void RemoveBot(BasePlayer.TeamEnum team)
    {
        if (Bots.Count == 0) return;
        // Takes the last bot added on the given team; if that team has no bot, nothing is removed.
        BotBase bot = Bots.LastOrDefault(b => b.LocalPlayer.PlayerTeam == team);
        if (bot != null)
            RemoveBot(bot.Id);
    }

    /// <summary>
    /// Stops the bot before dropping it from the list. The list is republished only when IsLocal is
    /// true, so a client that only mirrors bots does not overwrite the room property.
    /// </summary>
    public void RemoveBot(int id)
    {
        var bot = Bots.FirstOrDefault(o => o.Id == id);
        if (bot == null) return;
        bot.Stop();
        Bots.Remove(bot);
        if(IsLocal)
        SetBotRoom();
    }

    /// <summary>
    /// Parses the comma-separated id:name or id:name:zombieType entries that SetBotRoom writes. It
    /// adds bots only for ids not yet in Bots; it leaves known ids alone and does not remove bots
    /// that are missing from the string.
    /// </summary>
    public void GetRemoteBots(string stringBots)
    {
        if (string.IsNullOrEmpty(stringBots)) return;
        string[] arrStrBot = stringBots.Split(",".ToArray(), StringSplitOptions.RemoveEmptyEntries);
        foreach (string strBot in arrStrBot)
        {
            string[] param = strBot.Split(":".ToArray());
            var bot = Bots.FirstOrDefault(o => o.Id == int.Parse(param[0]));
            if (bot == null)
            {
                // The game type is read from room property C3, which is stored as integer text.
                GameTypeEnum curr = (GameTypeEnum)int.Parse(Client.Instance.CurrentRoom.CustomProperties["C3"].ToString());
                switch (curr)
                {
                    case GameTypeEnum.Deathmatch:
                    case GameTypeEnum.Team:
                        BotCombat botCombat = new BotCombat(param[1], false);
                        botCombat.Init(int.Parse(param[0]));
                        Bots.Add(botCombat);
                        break;
                    case GameTypeEnum.Zombie:
                        ZombieTypeEnum type = (ZombieTypeEnum)int.Parse(param[2]);
                        // Zombie HP comes from the current ZombieMode's table for the entry's
                        // type, so NpcMode must already be a ZombieMode here.
                        BotZombie zombie = new BotZombie(param[1], false, ((NpcMode as ZombieMode).HpZombie[type]), type);
                        zombie.Init(int.Parse(param[0]));
                        Bots.Add(zombie);
                        if (type == ZombieTypeEnum.Boss)
                        {
                            (NpcManager.Instance.NpcMode as ZombieMode).Boss = zombie;
                        }
                        break;
                }
            }
        }
        // Sets ClientId to the highest bot id; for example, ids 3 and 7 set it to 7.
        if (Bots.Count > 0)
            PhotonProxy.Instance.ClientId = Bots.Max(b => b.Id);
        IsLocal = false;
    }

    /// <summary>
    /// Builds the string that GetRemoteBots parses. For example, one zombie with id 4, name zombie0
    /// and type 1 gives 4:zombie0:1. The trailing comma is cut, so with no bots the property
    /// becomes an empty string.
    /// </summary>
    public void SetBotRoom()
    {
        StringBuilder str = new StringBuilder();
        GameTypeEnum curr = (GameTypeEnum)int.Parse(Client.Instance.CurrentRoom.CustomProperties["C3"].ToString());
        foreach (BotBase bot in Bots)
        {
            if (curr == GameTypeEnum.Zombie)
            {
                // In zombie games, every bot in the list must be a BotZombie.
                str.AppendFormat("{0}:{1}:{2},", bot.Id, bot.Name, (int)(bot as BotZombie).ZombieType);
            }
            else
            {
                str.AppendFormat("{0}:{1},", bot.Id, bot.Name);
            }
        }

        string strBots = str.ToString();

        if (strBots.Length > 0)
            strBots = strBots.Remove(strBots.Length - 1);

        Client.Instance.CurrentRoom.SetCustomProperty("Bots", strBots);             
    }
    /// <summary>
    /// Desable all bots
    /// </summary>
    public void StopBots()
    {
        // Stops each bot, then empties the list; the room property is not republished here.
        foreach (var item in Bots)
        {
            item.Stop();
        }

        Bots.Clear();
    }

    /// <summary>
    /// Chooses TdmMode or ZombieMode from the active mission's type; with no such mission, NpcMode
    /// keeps its previous value. Init runs for any mode except CaptureMode.
    /// </summary>
    public void GetModeRoom(GameTypeEnum gameType)
    {
        if (MissionManager.Instance.ActiveMission != null && MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Teamdeatmatch)
            NpcMode = new TdmMode();
        if (MissionManager.Instance.ActiveMission != null && MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Zombie)
            NpcMode = new ZombieMode();

        if (NpcMode != null && !(NpcMode is CaptureMode))
            NpcMode.Init();
    }

    IEnumerator ServiceBots()
    {
        while (isWork)
        {
            if (Client.Instance != null && Client.Instance.CurrentRoom != null && Client.Instance.CurrentRoom.GameStatus == GameRoom.GameStatusEnum.Started)
            {
                if (Bots.Count > 0)
                {
                    // Loops over a copy, so Bots may change during the pass without breaking the
                    // loop.
                    foreach (var bot in Bots.ToList())
                    {
                        try
                        {
                            bot.Service();
                        }
                        catch (Exception ex)
                        {
                            // A bot that fails is logged, and the remaining bots are still
                            // serviced on this tick.
                            Debug.LogError("ERROR in BotManager Coroutine: " + ex.Message + "\r\n" + ex.StackTrace);
                        }
                    }
                }


                if (IsLocal)
                {
                    bool isSync = false;
                    // Deathmatch aims for five players and changes at most one bot per tick. For
                    // example, seven players with bots drop to six on one tick and to five on the
                    // next; three players gain one bot per tick.
                    if (Client.Instance.CurrentGameType == GameTypeEnum.Deathmatch)
                    {

                        var curCount = Client.Instance.Players.Count;
                        var botCount = Client.Instance.Players.Count(p => p.IsBot);

                        if (curCount > 5 && botCount > 0)
                        {
                            RemoveBot();
                            botCount--;
                            curCount--;
                            isSync = true;
                        }

                        if (curCount < 5)
                        {
                            CreateBots(1);
                            isSync = true;
                        }
                    }
                    // Team games aim for six players and run only while no team invite is in
                    // progress; the local counters carry changes from one block into the next
                    // within the same tick.
                    if (TeamInviteManager.Instance.State == TeamInviteManager.ManagerStateEnum.None && Client.Instance.CurrentGameType == GameTypeEnum.Team)
                    {
                        var curCount = Client.Instance.Players.Count;
                        var blueCount = Client.Instance.Players.Count(p => p.PlayerTeam == BasePlayer.TeamEnum.Blue);
                        var redCount = Client.Instance.Players.Count(p => p.PlayerTeam == BasePlayer.TeamEnum.Red);

                        var botRedCount = Client.Instance.Players.Count(p => p.PlayerTeam == BasePlayer.TeamEnum.Red && p.IsBot);
                        var botBlueCount = Client.Instance.Players.Count(p => p.PlayerTeam == BasePlayer.TeamEnum.Blue && p.IsBot);


                        // Above six players, a bot is removed from the larger side.
                        if (curCount > 6)
                        {
                            if (blueCount > redCount)
                            {
                                Debug.Log("need remove bot blue");
                                RemoveBot(BasePlayer.TeamEnum.Blue);
                                botBlueCount--;
                                blueCount--;
                                curCount--;
                                isSync = true;
                            }
                            if (redCount>blueCount)
                            {
                                Debug.Log("need remove bot red");
                                RemoveBot(BasePlayer.TeamEnum.Red);
                                botRedCount--;
                                redCount--;
                                curCount--;
                                isSync = true;
                            }
                        }

                        // This branch runs when blue has more players, or when the sides are even
                        // but short. Below six players it adds a red bot, above six it removes a
                        // blue one, and at exactly six it moves a blue bot to red. For example, 4
                        // blue and 2 red gives 3 and 3.
                        if (blueCount>redCount || (blueCount == redCount && curCount < 6))
                        {
                            if (curCount < 6)
                            {
                                Debug.Log("need add new bot red");
                                CreateBot(BasePlayer.TeamEnum.Red);
                                botRedCount++;
                                redCount++;
                                curCount++;
                                isSync = true;
                            }
                            else if (curCount > 6)
                            {
                                Debug.Log("need remove bot blue");
                                RemoveBot(BasePlayer.TeamEnum.Blue);
                                botBlueCount--;
                                blueCount--;
                                curCount--;
                                isSync = true;
                            }
                            else if (Client.Instance.Players.Any(p => p.PlayerTeam == BasePlayer.TeamEnum.Blue && p.IsBot)) // Change team
                            {
                                var changePlayer = Client.Instance.Players.First(p => p.PlayerTeam == BasePlayer.TeamEnum.Blue && p.IsBot);
                                Debug.Log(changePlayer.Name + "need change team");
                                // The new team is written both to the player's custom property and
                                // to the local field, and then the list is republished.
                                changePlayer.SetCustomProperty("Team", (int)BasePlayer.TeamEnum.Red);
                                changePlayer.PlayerTeam = BasePlayer.TeamEnum.Red;
                                SetBotRoom();
                                botBlueCount--;
                                botRedCount++;
                                isSync = true;
                            }
                        }
                        // Works like the blue branch but for red, using the counts that branch
                        // updated. For example, 2 blue and 2 red first gains a red bot, then a
                        // blue one here, and ends at 3 and 3 within one tick.
                        if (redCount > blueCount)
                        {
                            if (curCount < 6)
                            {
                                Debug.Log("need add new player");
                                CreateBot(BasePlayer.TeamEnum.Blue);
                                botBlueCount++;
                                blueCount++;
                                curCount++;
                                isSync = true;
                            }
                            else if (curCount > 6)
                            {
                                Debug.Log("need remove bot red");
                                RemoveBot(BasePlayer.TeamEnum.Red);
                                botRedCount--;
                                redCount--;
                                curCount--;
                                isSync = true;
                            }
                            else if (Client.Instance.Players.Any(p => p.PlayerTeam == BasePlayer.TeamEnum.Red && p.IsBot)) // Change team
                            {
                                var changePlayer = Client.Instance.Players.First(p => p.PlayerTeam == BasePlayer.TeamEnum.Red && p.IsBot);
                                Debug.Log(changePlayer.Name + "need change team");
                                changePlayer.SetCustomProperty("Team", (int)BasePlayer.TeamEnum.Blue);
                                changePlayer.PlayerTeam = BasePlayer.TeamEnum.Blue;
                                SetBotRoom();
                                botRedCount--;
                                botBlueCount++;
                                isSync = true;
                            }
                        }
                    }
                    // When anything changed, the player cards are refreshed and every bot resends
                    // its properties.
                    if (isSync)
                    {
                        PlayerInterface.inst.PlayerCardManager.NeedUpdateCards = true;
                        SyncBotProps();
                    }
                    // Positions and shots are sent on every tick while this client drives the
                    // bots.
                    PhotonProxy.Instance.SyncPosAndShoot();
                } 

                yield return new WaitForSeconds(0.05f);
            }
            else
            {
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    IEnumerator ServiceNpcMode()
    {
        // Waits 0.2 s before the first mode service, then services NpcMode every 0.05 s during a
        // started game.
        yield return new WaitForSeconds(0.2f);
        while (isWork)
        {
            if (Client.Instance != null && Client.Instance.CurrentRoom != null && Client.Instance.CurrentRoom.GameStatus == GameRoom.GameStatusEnum.Started)
            {
                if (NpcMode != null)
                {
                    NpcMode.Service();
                }
                yield return new WaitForSeconds(0.05f);
            }
            else
            {
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    public void SyncBotProps()
    {
        foreach (var b in Bots)
        {
            b.SyncPropsAndSpawn(false);
        }
    }

    /// <summary>
    /// Takes over every bot in the list, after which ServiceBots rebalances and RemoveBot
    /// republishes from this client.
    /// </summary>
    public void AllNpcToLocal()
    {
        foreach (BotBase bot in Bots)
        {
            bot.ToLocal();
        }
        IsLocal = true;
    }

    public void AllBotsResetInfo()
    {
        foreach (BotBase bot in Bots)
        {
            bot.ResetGameInfo();
        }
    }
    /// <summary>
    /// send event to bot
    /// </summary>
    public void NpcEvent(NpcEvent npcEvent)
    {
        // Every bot receives the same event object.
        foreach (BotBase bot in Bots)
        {
            bot.AddEvent(npcEvent);
        }
    }

    /// <summary>
    /// Handles a network event about bots. obj must be a Photon Hashtable whose byte keys hold each
    /// event's fields; the fields are cast directly, so a value of the wrong type throws.
    /// </summary>
    public void CommandToBot(byte code, object obj)
    {
        if (obj == null || Bots == null || PhotonProxy.Instance == null) return;

        Hashtable ht = (Hashtable)obj;

        switch (code)
        {
            case Constants.UltraKillEventCodes.BotSpawn:
                int bot_id = (int)ht[(byte)1];
                var botToSpawn = Bots.FirstOrDefault(o => o.Id == bot_id);

                if (botToSpawn != null)
                {
                    botToSpawn.NetworkSpawn((int)ht[(byte)2], (Hashtable)ht[(byte)3]);
                }
                else
                {
                    // An unknown id means the local list is behind, so it is rebuilt from the Bots
                    // property and the lookup is tried once more; if the bot is still missing, the
                    // spawn is dropped.
                    GetRemoteBots((string)PhotonProxy.Instance.Properties["Bots"]);
                    botToSpawn = Bots.FirstOrDefault(o => o.Id == bot_id);
                    if (botToSpawn != null)
                        botToSpawn.NetworkSpawn((int)ht[(byte)2], (Hashtable)ht[(byte)3]);
                }

                break;
            case Constants.UltraKillEventCodes.BotDie:
                var bot_die = Bots.FirstOrDefault(o => o.Id == (int)ht[(byte)1]);
                if (bot_die != null)
                {
                    // Keys 2, 3, 5 and 4 are passed to NetworkDie in that order.
                    bot_die.NetworkDie((int)ht[(byte)2], (int)ht[(byte)3], (bool)ht[(byte)5], (Vector2)ht[(byte)4]);
                }
                break;
            case Constants.UltraKillEventCodes.BotLeave:
                // RemoveBot ignores ids that are not in the list.
                RemoveBot((int)ht[(byte)1]);
                break;
            case Constants.UltraKillEventCodes.BotPosShoot:
                string playersString = (string)ht[(byte)1];
                string shootString = (string)ht[(byte)2];
                if (playersString != string.Empty)
                {
                    // Moves arrive as id:value entries, each ending in a semicolon; for example,
                    // 3:12;5:7; gives 3:12 and 5:7 once the last character is cut.
                    string[] arrMove = playersString.Remove(playersString.Length - 1).Split(";".ToArray()); // last char ;
                    foreach (string playerX in arrMove)
                    {
                        string[] playerItem = playerX.Split(":".ToArray());
                        var currentBot = Bots.FirstOrDefault(o => o.Id == int.Parse(playerItem[0]));
                        if (currentBot != null)
                        {
                            currentBot.NetworkMove(int.Parse(playerItem[1]));
                        }
                    }
                }
                if (shootString != string.Empty)
                {
                    try
                    {
                        var arrShoot = shootString.Split(";".ToArray());
                        foreach (string shoots in arrShoot)
                        {
                            var shootItem = shoots.Split(":".ToArray());
                            // Shots arrive as id:(x, y) entries separated by semicolons. Spaces
                            // and brackets are trimmed before the vector is split, so 3:(1.5, 2)
                            // gives x 1.5 and y 2.
                            shootItem[1] = shootItem[1].Trim(" ()".ToArray());
                            var xy = shootItem[1].Split(",".ToArray());
                            var currentBot = Bots.FirstOrDefault(o => o.Id == int.Parse(shootItem[0]));
                            if (currentBot != null)
                            {
                                currentBot.NetworkShoot(new Vector2(float.Parse(xy[0]), float.Parse(xy[1])));
                            }
                        }
                    }
                    catch
                    {
                        // A parse failure drops the rest of the shots in this message; break
                        // leaves the switch.
                        break;
                    }

                }
                break;
            case Constants.UltraKillEventCodes.BotGrenade:
                // Keys 2, 3 and 4 are passed to NetworkGrenade as two vectors and an integer.
                var bot = Bots.FirstOrDefault(o => o.Id == (int)ht[(byte)1]);
                if (bot != null)
                {
                    bot.NetworkGrenade((Vector2)ht[(byte)2], (Vector2)ht[(byte)3], (int)ht[(byte)4]);
                }
                break;
        }
    }
}
