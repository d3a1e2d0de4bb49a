/*
 * Hosts several LoadBalancingClient instances in one process, keyed by their local player ID, and
 * passes events between them directly instead of over the network. The first client added while
 * the table is empty becomes the master, and every later one is treated as a bot. Bot reports come
 * in through Sync: moves and shots are buffered per bot until SyncPosAndShoot flushes them, while
 * spawns, deaths, grenades and leaves go out at once through Client.Instance.SyncNPC. StartServer
 * has to run before any other call that touches Clients or the bot buffers, because it creates
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Lite;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using PlayerState = ExitGames.Client.Photon.LoadBalancing.Player;
using RoomInfo = ExitGames.Client.Photon.LoadBalancing.Room;
using Hashtable = ExitGames.Client.Photon.Hashtable;

class PhotonProxy : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it stays null until the component has woken.
    /// </summary>
    private static PhotonProxy instance;
    /// <summary>
    /// Keyed by each client's LocalPlayer.ID, and the master client is included.
    /// </summary>
    public Dictionary<int, LoadBalancingClient> Clients;
    /// <summary>
    /// Gets MasterClient events. It is skipped by Service, is not flagged as a bot in
    /// GetLocalPlayer, and its events carry no parameter 221.
    /// </summary>
    private LoadBalancingClient masterServer;
    /// <summary>
    /// Latest move value per bot ID. Each Move report overwrites the last one, and SyncPosAndShoot
    /// empties the buffer.
    /// </summary>
    private Dictionary<int, int> BotPos;
    /// <summary>
    /// Latest shot direction per bot ID, buffered and emptied together with BotPos.
    /// </summary>
    private Dictionary<int, Vector2> BotShoot;
    private int clientId = 100;

    private PhotonProxy()
    {
    }

    public static PhotonProxy Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Each read raises the counter before returning it, so after a reset to 100 the reads give
    /// 101, 102 and so on. Reading it only to inspect the value uses up an ID.
    /// </summary>
    public int ClientId
    {
        get
        {
            clientId++;
            return clientId;
        }
        set { clientId = value; }
    }

    public bool IsWork { get; private set; }

    public GameRoom Room { get; private set; }

    public List<BasePlayer> Players
    {
        // Builds a new list from the LocalPlayer of every hosted client, the master included.
        get { return Clients.Select( o => o.Value.LocalPlayer ).ToList(); }
    }

    public int RealPlayersCount
    {
        // Counts the players in Client.Instance's room, not the clients hosted here.
        get { return Client.Instance.CurrentRoom.PlayerCount; }
    }

    public Hashtable Properties
    {
        // Reads the master client's room, so a master must already have been added.
        get { return masterServer.CurrentRoom.CustomProperties; }
    }

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Only a call made while stopped creates fresh collections. Repeated calls keep the existing
    /// clients and buffers.
    /// </summary>
    public void StartServer()
    {
        if ( IsWork == false )
        {
            Clients = new Dictionary<int, ExitGames.Client.Photon.LoadBalancing.LoadBalancingClient>();
            BotPos = new Dictionary<int, int>();
            BotShoot = new Dictionary<int, Vector2>();
            IsWork = true;
        }
    }

    /// <summary>
    /// Bot buffers are left as they are until the next StartServer replaces them.
    /// </summary>
    public void StopServer()
    {
        if ( IsWork )
        {
            IsWork = false;
            Clients.Clear();
            masterServer = null;
            clientId = 100;
            Room = null;
        }
    }

    /// <summary>
    /// The first client fills Room and becomes master without any event. A later client with a new
    /// ID is added and announced with code 255 to every hosted client, itself included. A duplicate
    /// ID is ignored.
    /// </summary>
    public void AddClientRoom( LoadBalancingClient client )
    {
        if ( Room == null )
        {
            Room = client.CurrentRoom;
        }
        if ( Clients.Count == 0 )
        {
            masterServer = client;
            Clients.Add( client.LocalPlayer.ID, client );
        }
        else
        {
            if ( Clients.ContainsKey( client.LocalPlayer.ID ) == false )
            {
                Clients.Add( client.LocalPlayer.ID, client );
                OpRaiseEvent( client, 255, null, EventCaching.DoNotCache, ReceiverGroup.All );
            }
        }
    }

    /// <summary>
    /// Removing the master only clears Room, and the master stays in Clients. Any other known
    /// client is dropped and a BotLeave for its ID is sent on. Once the table is empty the ID
    /// counter goes back to 100.
    /// </summary>
    public void RemovePlayerRoom( LoadBalancingClient client )
    {
        if ( masterServer == client )
        {
            Room = null;
            return;
        }
        if ( Clients.ContainsKey( client.LocalPlayer.ID ) )
        {
            Clients.Remove( client.LocalPlayer.ID );
            Sync( client, Constants.UltraKillEventCodes.BotLeave, client.LocalPlayer.ID );
        }

        if ( Clients.Count == 0 )
        {
            clientId = 100;
        }
    }

    /// <summary>
    /// Does nothing while no clients are hosted. One EventData object is handed to every receiver.
    /// All reaches the sender too, Others compares clients by reference, and receiver groups not
    /// listed here deliver nothing.
    /// </summary>
    public void OpRaiseEvent( LoadBalancingClient client, byte eventCode, Hashtable evData, EventCaching cache, ReceiverGroup receivers )
    {
        if ( Clients.Count > 0 )
        {
            EventData post = AssemblyEventData( client, eventCode, evData );

            switch ( receivers )
            {
            case ReceiverGroup.All:
                foreach ( var p in Clients.Values )
                {
                    p.OnEvent( post );
                }
                break;
            case ReceiverGroup.Others:
                foreach ( var p in Clients.Where( c => c.Value != client ) )
                {
                    p.Value.OnEvent( post );
                }
                break;
            case ReceiverGroup.MasterClient:
                masterServer.OnEvent( post );
                break;
            }
        }
    }

    public void Service()
    {
        // Advances every bot's local player once per call, leaving out the master.
        foreach ( var p in Clients.Where( c => c.Value != masterServer ) )
        {
            p.Value.LocalPlayer.Service();
        }
    }

    /// <summary>
    /// The param layout depends on the code. Move takes an int, Shoot a Vector2, Respawn a
    /// waypoint, props and spawn flag, and DieStat a damager, mode, headshot flag and direction.
    /// BotLeave takes the ID to remove, and Grenade takes a position, direction and action type. A
    /// wrong type throws InvalidCastException, and unknown codes are ignored.
    /// </summary>
    public void Sync( LoadBalancingClient player, byte eventCode, params object[] param )
    {
        switch ( eventCode )
        {
        case Constants.UltraKillEventCodes.Move:
            BotPos[player.LocalPlayer.ID] = (int)param[0];
            break;

        case Constants.UltraKillEventCodes.Shoot:
            BotShoot[player.LocalPlayer.ID] = (Vector2)param[0];
            break;

        case Constants.UltraKillEventCodes.Respawn:
            SyncSpawnAndProps( player.LocalPlayer.ID, (int)param[0], (Hashtable)param[1], (bool)param[2] );
            break;

        case Constants.UltraKillEventCodes.DieStat:
            SyncDie( player.LocalPlayer.ID, (int)param[0], (int)param[1], (bool)param[2], (Vector2)param[3] );
            break;

        case Constants.UltraKillEventCodes.BotLeave:
            SyncLeave( (int)param[0] );
            break;

        case Constants.UltraKillEventCodes.Grenade:
            SyncGrenade( player.LocalPlayer.ID, (Vector2)param[0], (Vector2)param[1], (int)param[2] );
            break;
        }
    }

    public void SyncGrenade( int id, Vector2 position, Vector2 direction, int actionType )
    {
        Hashtable data = new Hashtable();
        data[(byte)1] = id;
        data[(byte)2] = position;
        data[(byte)3] = direction;
        data[(byte)4] = actionType;

        Client.Instance.SyncNPC( Constants.UltraKillEventCodes.BotGrenade, data );
    }

    /// <summary>
    /// Nothing is sent while no move is buffered, and shots buffered on their own wait for the next
    /// move. After a send both buffers are cleared.
    /// </summary>
    public void SyncPosAndShoot()
    {
        if ( BotPos.Count > 0 )
        {
            Hashtable data = new Hashtable();
            data[(byte)1] = DictionaryToString<int, int>( BotPos );
            data[(byte)2] = DictionaryToString<int, Vector2>( BotShoot );

            Client.Instance.SyncNPC( Constants.UltraKillEventCodes.BotPosShoot, data );
            BotPos.Clear();
            BotShoot.Clear();
        }
    }

    public void SyncSpawnAndProps( int id, int waypoint, Hashtable props, bool spawn )
    {
        Hashtable data = new Hashtable();
        // Changes the caller's table in place, so the caller also loses its "Effects" entry.
        props.Remove( "Effects" );
        data[(byte)1] = id;
        data[(byte)2] = waypoint;
        data[(byte)3] = props;
        data[(byte)4] = spawn;
        Client.Instance.SyncNPC( Constants.UltraKillEventCodes.BotSpawn, data );
    }

    public void SyncDie( int id, int damager, int mode, bool isHeadshot, Vector2 direction )
    {
        Hashtable data = new Hashtable();
        data[(byte)1] = id;
        data[(byte)2] = damager;
        data[(byte)3] = mode;
        // The keys do not follow the parameter order: direction goes under 4 and the headshot flag
        // under 5.
        data[(byte)4] = direction;
        data[(byte)5] = isHeadshot;
        Client.Instance.SyncNPC( Constants.UltraKillEventCodes.BotDie, data );
    }

    public void SyncLeave( int id )
    {
        Hashtable data = new Hashtable();
        data[(byte)1] = id;

        Client.Instance.SyncNPC( Constants.UltraKillEventCodes.BotLeave, data );
    }

    public void SyncNPC( Hashtable evData )
    {
        Client.Instance.SyncNPC( Constants.UltraKillEventCodes.SyncNpcMode, evData );
    }

    /// <summary>
    /// Casts the argument, so a dictionary of any other type throws. For example {5:2, 7:4} becomes
    /// "5:2;7:4;", with a separator after every entry.
    /// </summary>
    private String DictionaryToString<T, D>( object obj )
    {
        Dictionary<T, D> dict = (Dictionary<T, D>)obj;
        StringBuilder sb = new StringBuilder();
        foreach ( KeyValuePair<T, D> item in dict )
        {
            sb.AppendFormat( "{0}:{1};", item.Key, item.Value );
        }
        return sb.ToString();
    }

    /// <summary>
    /// Looking up a non-master client also marks its player as a bot. Unknown IDs return null.
    /// </summary>
    public BasePlayer GetLocalPlayer( int actorNr )
    {
        if ( Clients.ContainsKey( actorNr ) )
        {
            if ( Clients[actorNr] != masterServer )
            {
                Clients[actorNr].LocalPlayer.IsBot = true;
            }
            return Clients[actorNr].LocalPlayer;
        }
        return null;
    }

    public EventData AssemblyEventData( LoadBalancingClient player, byte eventCode, Hashtable evData )
    {
        EventData post = new EventData();
        post.Code = eventCode;
        post.Parameters = new Dictionary<byte, object>();
        // Marks the sending client's player ID as the actor, and the data may be null, as in the
        // join announcement.
        post.Parameters.Add( (byte)ParameterCode.ActorNr, player.LocalPlayer.ID );
        post.Parameters.Add( (byte)ParameterCode.Data, evData );
        if ( masterServer != player )
        {
            post.Parameters.Add( (byte)221, "local" );
        }

        return post;
    }
}
