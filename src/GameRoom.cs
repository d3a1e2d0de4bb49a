/*
 * Keeps one Photon room's match going on the client, through a status that runs AwaitingStart,
 * Started, Paused and then Stopped. OnNewGame starts a match: it sets EndTime from the room's
 * "EndTime" property, resets the local player's counters and loads the level prefab. Service is
 * polled repeatedly. It turns Started into Paused once EndTime passes or a zombie mission has been
 * complete for three seconds, then calls OnEndGame. OnEndGame ranks the players, decides win and
 * completion by mission type, reports statistics and shuts down bots and the proxy. Small helpers
 * read and write the room's custom property hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using SimpleJson;
using UniLinq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class GameRoom : ExitGames.Client.Photon.LoadBalancing.Room
{
    /// <summary>
    /// Every room starts AwaitingStart, the only status from which OnNewGame proceeds.
    /// </summary>
    protected internal GameRoom(string roomName, Hashtable roomProperties, bool isVisible, bool isOpen, byte maxPlayers, string[] propsListedInLobby)
        : base(roomName, roomProperties, isVisible, isOpen, maxPlayers, propsListedInLobby)
    {
        GameStatus = GameStatusEnum.AwaitingStart;
    }

    /// <summary>
    /// Despite the name, this is the seconds left until EndTime, read from
    /// Client.Instance.CurrentRoom rather than this instance. EndTime 30 s ahead gives 30; once it
    /// has passed the value is negative.
    /// </summary>
    public float ElapsedTime { get { return (float)(Client.Instance.CurrentRoom.EndTime - DateTime.UtcNow).TotalSeconds; } }

    /// <summary>
    /// The setter does nothing beyond the assignment, so Service and OnEndGame writing the field
    /// stat directly has the same effect.
    /// </summary>
    public GameStatusEnum GameStatus
    {
        get { return stat; }
        set
        {
            stat = value;
        }
    }

    /// <summary>
    /// Set by OnNewGame from the room property, and pushed out and back by the trial-gun tutorial
    /// coroutine.
    /// </summary>
    public DateTime EndTime
    {
        get { return endTimeProp; }
        private set { endTimeProp = value; }
    }

    public List<ProjectorController> Projectors = new List<ProjectorController>();

    private DateTime endTimeProp;
    private GameObject levelGameObject;
    private GameStatusEnum stat;
    /// <summary>
    /// Time.time at which a zombie mission was first seen complete. Zero means not seen yet.
    /// </summary>
    private float endMissionGame;

    /// <summary>
    /// Room name plus the int "Hash" property, or plus 0 when that property is missing or of
    /// another type, e.g. "Room1-0". It identifies the game in SendStatistics.
    /// </summary>
    public string GetHashedName() { return Name + "-" + this.GetCustomProperty<int>("Hash");  }

    /// <summary>
    /// The order of the checks matters: a Stopped room returns at once, which keeps OnEndGame from
    /// running twice. Paused is checked before Started, so a room that has just been paused gets at
    /// least one more call before it ends.
    /// </summary>
    public void Service()
    {
        if (stat == GameStatusEnum.Stopped)
            return;

        if (GameStatus == GameStatusEnum.Paused)
        {
            // Ends the game only when more than one second has passed since EndTime, so the
            // Rewards window chosen on pausing is up first. With EndTime at 12:00:00, the room
            // pauses at 12:00:00.2 and OnEndGame runs at about 12:00:01.1.
            if ((DateTime.UtcNow - EndTime).TotalSeconds > 1)
                OnEndGame();
        }

        if (GameStatus == GameStatusEnum.Started)
        {
            if (DateTime.UtcNow > EndTime)
            {
                stat = GameStatusEnum.Paused;
                MapGui.Instance.currentWindow = MapGui.WindowInGame.Rewards;
            }
        }

        // Records the first moment the zombie mode reports completion. Later calls leave that
        // moment unchanged.
        if (MissionManager.Instance.ActiveMission != null && MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Zombie && NpcManager.Instance.NpcMode != null)
            if (((NpcManager.Instance.NpcMode as ZombieMode)).IsCompeteMission)
		        if (endMissionGame == 0)
			        endMissionGame = Time.time;
		// Three seconds after completion the room is forced to Paused so that OnEndGame's guard
		// passes. After that the status is Stopped, and the early return at the top stops this
		// from running again.
		if (endMissionGame > 0 && Time.time > endMissionGame + 3)
        {
            
            stat = GameStatusEnum.Paused;
            MapGui.Instance.currentWindow = MapGui.WindowInGame.Rewards;
            OnEndGame();
        }

        if (GameStatus == GameStatusEnum.AwaitingStart || GameStatus == GameStatusEnum.Started)
        {
            // Iterates over an array copy, so a change to Players during a player's Service cannot
            // break the loop. Players with an empty name are skipped.
            foreach (var player in Players.Values.Where(p => p.Name != string.Empty).ToArray())
                player.Service();

            if (PhotonProxy.Instance.Room != null)
                PhotonProxy.Instance.Service();

            if (Level.Instance != null)
                Level.Instance.Service();

            // Only the master client hides the room. It does so while the room is still visible
            // and fewer than Constants.OpenRoomTime seconds, but more than zero, remain.
            if (!Client.Instance.Player.IsMasterClient ||
                !Client.Instance.CurrentRoom.IsVisible ||
                ElapsedTime >= Constants.OpenRoomTime ||
                ElapsedTime <= 0)
                return;

            Client.Instance.CurrentRoom.IsVisible = false;
        }
    }

    /// <summary>
    /// Returns the stored value as is, or def when the key is absent.
    /// </summary>
    public object GetCustomProperty(string key, object def = null)
    {
        if(CustomProperties.ContainsKey(key.ToString()))
            return CustomProperties[key.ToString()];
        else
            return def;
    }

    /// <summary>
    /// The is-check is exact for boxed values: an int stored under a key read as long fails it, is
    /// logged and gives def.
    /// </summary>
    public T GetCustomProperty<T>(string key, T def = default(T))
    {
        if (CustomProperties.ContainsKey(key.ToString()))
        {
            if (CustomProperties[key.ToString()] is T)
                return (T)CustomProperties[key.ToString()];
            else
            {
                Debug.Log("wrong cast type " + CustomProperties[key.ToString()].GetType());
                return def;
            }
        }            
        else
            return def;
    }

    /// <summary>
    /// Wraps the single pair in a Photon Hashtable so it goes through the base SetCustomProperties.
    /// </summary>
    public void SetCustomProperty(string key, object value)
    {
        Hashtable ht = new Hashtable();
        ht.Add(key.ToString(), value);
        SetCustomProperties(ht);
    }

    /// <summary>
    /// Runs only from Paused, and sets Stopped before any other work so a second call returns.
    /// </summary>
    public void OnEndGame()
    {
        if (stat != GameStatusEnum.Paused)
            return;
        stat = GameStatusEnum.Stopped;
        List<SendInfoData> players = new List<SendInfoData>();

        var players2 = Client.Instance.Players
                                  .Where(o => o is GamePlayer)
                                  .Select(o => o as GamePlayer);

        // Gathers each GamePlayer's stats and hides its avatar. An exception from one avatar is
        // logged, and the remaining players are still handled.
        foreach (var player in players2)
        {

            var info = player.GetStats();
            
            players.Add(info);
            try
            {
                if (player.AttachedAvatar != null)
                    player.AttachedAvatar.Visible = false;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + "\r\n" + e.StackTrace);
            }
        }

        // LINQ OrderBy is stable, so the last sort is the main key: kills descending, then deaths
        // ascending, assists descending, and name. With A at 5 kills and 2 deaths and B at 5 kills
        // and 1 death, B comes first.
        players = players.OrderBy(o => o.player).OrderByDescending(o => o.assists).OrderBy(o => o.deaths).OrderByDescending(o => o.kills).ToList();

        // First needs at least one player in the list. The leader's name decides winOrNot by
        // comparison with the local player's name.
        SendInfoData winner = players.First();
        string winnerName = winner.player;
        bool winOrNot = winnerName == Client.Instance.Player.Name;
        Client.Instance.Player.reward.IsMatchWinner = winOrNot;
        bool isMissionCompleted = winOrNot;
        bool isCompleted = false;
        // In solo, ranked solo and tutorial missions, topping the ranking both wins and completes
        // the mission.
        if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.RankedSolo || MissionManager.Instance.ActiveMission.Mission.Type==MissionEnum.Solo || MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Tutorial)
        {
            Client.Instance.Player.reward.IsMatchWinner = isMissionCompleted;
            if (Client.Instance.Player.reward.IsMatchWinner)
                isCompleted = true;
        }
        else if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Teamdeatmatch)
        {
            // Team deathmatch compares the mode's team frag counts. A tie counts as neither won
            // nor completed.
            int allyFrags = (NpcManager.Instance.NpcMode as TdmMode).AllyTeamFrags;
            int enemyFrags = (NpcManager.Instance.NpcMode as TdmMode).EnemyTeamFrags;
            if (allyFrags > enemyFrags)
            {
                isCompleted = true;
                isMissionCompleted = true;
            }
            else
                isMissionCompleted = false;
        }
        else if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.RankedTDM)
        {
            // Ranked TDM sums kills from the stats by the local player's team entry. At 7 against
            // 7 the mission is not won.
            var me = players.FirstOrDefault(o => o.player == Client.Instance.Player.Name);
            var allTeam = players.Where(p => p.team == me.team).Sum(p => p.kills);
            var enemyTeam = players.Where(p => p.team != me.team).Sum(p => p.kills);
            if (allTeam > enemyTeam)
            {
                isCompleted = true;
                isMissionCompleted = true;
            }
            else
                isMissionCompleted = false;
        }
        else if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.TrialGun)
        {
            // Trial gun always completes, while IsMatchWinner keeps the ranking result.
            isCompleted = true;
        }
        else if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Capture)
        {
            isCompleted = (NpcManager.Instance.NpcMode as CaptureMode).IsPlayerTeamWin;
            isMissionCompleted = (NpcManager.Instance.NpcMode as CaptureMode).IsPlayerTeamWin;
        }
        else if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Zombie)
        {
            isCompleted = (NpcManager.Instance.NpcMode as ZombieMode).IsCompeteMission;
        }
        else
        {
            // Any other mission type uses the mission's own IsCompleted flag and keeps the ranking
            // result for winning.
            if (MissionManager.Instance.ActiveMission.IsCompleted)
                isCompleted = true;
        }
        // The branch results are written back here, so the assignment at the start of the solo
        // branch is superseded.
        Client.Instance.Player.reward.IsMatchWinner = isMissionCompleted;
        Client.Instance.Player.reward.isMissionComplete = isCompleted;

        // Allies are players on the local player's team in team and zombie games (as CanHitBy has
        // it), enemies all others. The local player is left out of both lists.
        bool teams = Client.Instance.CurrentGameType != GameTypeEnum.Deathmatch;
        var allyPlayers = players.Where(o => teams && o.team == Client.Instance.Player.PlayerTeam && o.player != Client.Instance.Player.Name);
        var enemyPlayers = players.Where(o => !(teams && o.team == Client.Instance.Player.PlayerTeam) && o.player != Client.Instance.Player.Name);
        // Needs the local player among the stats, or First throws. The team ids go to
        // SendStatistics on this same object.
        var me2 = players.First(o => o.player == Client.Instance.Player.Name);
        me2.myTeam = WebClient.Instance.CharacterData.ProfileInfo.Team.Id;
        me2.enemyTeam = TeamInviteManager.Instance.EnemyTeamId;
        
        // Calc runs before LocalAccount.EndGame, which takes the reward's IsNewLevel flag.
        Client.Instance.Player.reward.Calc(MissionManager.Instance.ActiveMission.Mission);
        Client.Instance.Player.UpdateUnlockedItems();
        Client.Instance.Player.Alive = false;
        // EndGame stops the gun and armour timers that post_data reports, so it goes first.
        LocalAccount.Instance.EndGame(Client.Instance.Player.reward.IsMatchWinner, Client.Instance.Player.reward.IsNewLevel);
        WebClient.SendStatistics(GetHashedName(), Client.Instance.Player.reward.IsMatchWinner, Client.Instance.Player.IsMasterClient, isCompleted, MissionManager.Instance.ActiveMission.Mission.Id, me2, enemyPlayers, allyPlayers);

        // The GUI receives the sorted list together with the leader's name.
        MapGui.Instance.OnEndGame(players, winnerName);

        // A fresh record is created, so the next OnNewGame equips into an empty game.
        LocalAccount.Instance.CurrentGame = new LastGameInfo();

        if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Practice1End || GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.EndTutorial1)
        {
            // The delayed leave checks the scene and tutorial state again, because both may have
            // changed during the wait.
            Worker.Instance.AddWork(10, () =>
            {
                if (Application.loadedLevelName == "map")
                    if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Practice1End || GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.EndTutorial1)
                        MapGui.Instance.ButtonLeave(false);
            });
        }

        // Finishing practice 2 advances the tutorial, and draws the assistant only if the stage
        // and the "map" scene still hold after the wait.
        if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Practice2)
        {
            GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.CompleteTutorial);
            Worker.Instance.AddWork(4, () =>
            {
                if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.CompleteTutorial && Application.loadedLevelName == "map")
                    TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 330, TutorialAssistant.PositionTextEnum.Center);
            });
            AnalyticsManager.Instance.LogEvent("tutorial", "completion", "end");
        }

        // Teardown order: effects, bot info and proxy, then bots, then the saved progress, and
        // finally mission completion.
        EffectPool.Instance.DisableAll();

        NpcManager.Instance.AllBotsResetInfo();
        // The proxy stops first, as on the way back to char: the bots go without a leave to the other
        // starts, whose rounds may not have ended and whose results still count them.
        PhotonProxy.Instance.StopServer();
        NpcManager.Instance.StopBots();
        MissionManager.Instance.SaveCurrentProgress();
        if (isCompleted)
            MissionManager.Instance.CompleteActiveMission();


    }

    /// <summary>
    /// Proceeds only from AwaitingStart. The room's "EndTime" is read as ticks and shifted by
    /// ServerDeltaTime onto the local clock.
    /// </summary>
    public void OnNewGame()
    {
        if (stat != GameStatusEnum.AwaitingStart)
            return;

        GameStatus = GameStatusEnum.Started;
        EndTime = new DateTime(this.GetCustomProperty<long>("EndTime", 0)) - WebClient.Instance.ServerDeltaTime;
        
        // If EndTime is already more than ten seconds past, as with a missing property that gives
        // tick 0, C0 and C1 are set to 100.
        if (ElapsedTime < -10)
        {
            SetCustomProperty("C0", 100);
            SetCustomProperty("C1", 100);
        }

        // Records the current gun and the head, body and leg armour in the game record.
        // FirstOrDefault gives a default entry when no armour key matches.
        Client.Instance.Player.FillClips();
        LocalAccount.Instance.CurrentGame.EquipWeapon(Client.Instance.LocalPlayer.CurrentGun);
        LocalAccount.Instance.CurrentGame.EquipArmor(
            StuffManager.Instance.Armors.FirstOrDefault(i => i.Key == Client.Instance.Player.GetCustomProperty<string>("Head")));
        LocalAccount.Instance.CurrentGame.EquipArmor(
            StuffManager.Instance.Armors.FirstOrDefault(i => i.Key == Client.Instance.Player.GetCustomProperty<string>("Body")));
        LocalAccount.Instance.CurrentGame.EquipArmor(
            StuffManager.Instance.Armors.FirstOrDefault(i => i.Key == Client.Instance.Player.GetCustomProperty<string>("Legs")));

        // Zeroes the local player's per-match counters and effects before the level appears.
        var hash = new Hashtable
        {
            { "Frags", 0 },
            { "Assists", 0 },
            { "Deaths", 0 },
            { "Effects", new int[0] }
        };

        Client.Instance.Player.SetCustomProperties(hash);

        LoadLevel();
    }

    /// <summary>
    /// Looks up the map by the room's "C2" id and loads the prefab with the same Key. The previous
    /// level is destroyed before the load, so a missing prefab is logged and leaves no level.
    /// </summary>
    public void LoadLevel()
    {
        var idMap = this.GetCustomProperty<int>("C2");
        var levelName = (StuffManager.Instance.Maps.FirstOrDefault(m => m.Id == idMap)).Key;

        UnityEngine.Object.Destroy(levelGameObject);
        var lvl = Resources.Load(string.Format("Levels/_prefabs/{0}", levelName)) as GameObject;
        if (lvl == null)
        {
            Debug.LogError(string.Format("Level '{0}' not found", levelName));
            return;
        }
        // The level is created at the origin and named "Level".
        levelGameObject = UnityEngine.Object.Instantiate(lvl, Vector3.zero, Quaternion.identity) as GameObject;
        levelGameObject.name = "Level";
       
        // In the trial-gun tutorial stage, bots are paused through the room property and the
        // weapon-switch coroutine runs on Level.Instance.
        if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.OpenTrialGun)
        {
            SetCustomProperty("StopBot", true);
            AnalyticsManager.Instance.LogEvent("tutorial", "completion", "trial");
            TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left, 320, TutorialAssistant.PositionTextEnum.Center);
            Level.Instance.StartCoroutine(WaitForSwitchWeapon());
        }
    }

    /// <summary>
    /// EndTime is moved ten days out so Service cannot end the match during the wait. A blinking
    /// copy of the arrow's texture is added as a second material.
    /// </summary>
    IEnumerator WaitForSwitchWeapon()
    {
        Client.Instance.Player.SwitchWeapon(Inventory.SlotEnum.First);
        EndTime = DateTime.UtcNow.AddDays(10);
        var blinkTarget = InputControls.WeaponManager.LArrow.renderer;
        var blink = new Material(GUIManager.Instance.BlinkMaterial);
        blink.mainTexture = blinkTarget.material.mainTexture;
        blinkTarget.materials = new Material[] { blinkTarget.material, blink };
        yield return new WaitForSeconds(0.5f);
        while (Client.Instance.Player.CurrentWeaponSlot != Inventory.SlotEnum.Third) yield return new WaitForFixedUpdate();
        blinkTarget.materials = new Material[] { blinkTarget.material };
        GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.Practice2);
        TutorialAssistant.instance.NeedDraw = false;
        EndTime = DateTime.UtcNow.AddSeconds(Constants.LevelDuration);
        Client.Instance.CurrentRoom.SetCustomProperty("StopBot", false);
    }

    /// <summary>
    /// Service and OnEndGame move through these in order. Stopped is final.
    /// </summary>
    public enum GameStatusEnum
    {
        AwaitingStart,
        Started,
        Paused,
        Stopped
    }
}
