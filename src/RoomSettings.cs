/*
 * Builds the settings and first custom properties for a new game room. The constructor fixes the
 * lobby defaults and lists keys C0 to C4 as visible in the lobby. GetNewGameProps fills in a
 * random hash, the game type (C3), the hidden flag (C4), the level tier bounds (C0 and C1), an end
 * time and a map ID (C2). These values come from the player's level, the tutorial state, the team
 * invite state and Mission, which must be set before the call.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using System.Collections;
using System.Linq;
using System;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class RoomSettings
{
    public RoomSettings( GameTypeEnum type )
    {
        Type = type;
        PropsVisibleInLobby = new string[] { "C0", "C1", "C2", "C3", "C4" };
        LobbyName = "main";
        LobbyType = LobbyType.SqlLobby;
    }

    public GameTypeEnum Type { get; set; }

    public bool Hidden { get; set; }

    public int Difficulty { get; set; }

    public Mission Mission { get; set; }

    /// <summary>
    /// Read live from the character data on every access, not stored.
    /// </summary>
    public int PlayerLevel
    {
        get { return WebClient.Instance.CharacterData.Level; }

    }

    public string[] PropsVisibleInLobby { get; set; }

    public string LobbyName { get; set; }

    public LobbyType LobbyType { get; set; }

    public byte MaxPlayers { get; set; }

    public Hashtable GetNewGameProps()
    {
        int mapId = 0;
        Hashtable props = new Hashtable();
        // The end time adds the server clock offset and Constants.LevelDuration seconds to the
        // current UTC time.
        DateTime end = DateTime.UtcNow + WebClient.Instance.ServerDeltaTime + new System.TimeSpan( 0, 0, Constants.LevelDuration );
        // Random.Range's integer maximum is exclusive, so the hash falls in 100000 to 999998.
        props.Add( "Hash", UnityEngine.Random.Range( 100000, 999999 ) );
        props.Add( "C3", (int)Type );
        props.Add( "FirstBlood", false );
        props.Add( "C4", Hidden ? 1 : 0 );

        // On a first tutorial play the end is six days out, no server offset is added, and the
        // tier keys C0 and C1 are left out.
        if ( TutorialMain.Instance.State == TutorialMain.StateEnum.FirstPlay )
        {
            DateTime tutorEnd = DateTime.UtcNow.AddDays( 6 );
            props[( "EndTime" )] = tutorEnd.Ticks;
        }
        else
        {
            // Picks the first tier whose inclusive range holds the level, for example a level 7
            // fits a tier from 5 to 10. If none matches, the default element is used.
            var level = Constants.Tiers.FirstOrDefault( t => t.Key <= this.PlayerLevel && this.PlayerLevel <= t.Value );
            props.Add( "C0", level.Key );
            props.Add( "C1", level.Value );
            props.Add( "EndTime", end.Ticks );
        }
        // A mission's fixed map is always used (the join filter asks for it); a team leader without
        // one draws from the mission's maps, others from all maps matching their level.
        if ( TeamInviteManager.Instance.State == TeamInviteManager.ManagerStateEnum.Create || Mission.CurrentMap != null )
        {
            if ( Mission.CurrentMap != null )
            {
                mapId = Mission.CurrentMap.Id;
            }
            else
            {
                mapId = Mission.Maps.GetRandomValue( m => m.MinLevel <= WebClient.Instance.CharacterData.Level && WebClient.Instance.CharacterData.Level <= m.MaxLevel ).Id;
            }
        }
        else
        {
            mapId = StuffManager.Instance.Maps.GetRandomValue( m => m.MinLevel <= WebClient.Instance.CharacterData.Level && WebClient.Instance.CharacterData.Level <= m.MaxLevel ).Id;
        }

        props.Add( "C2", mapId );
        return props;
    }
}
