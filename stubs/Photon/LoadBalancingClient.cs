// Stands in for the customised Photon LoadBalancingClient and LoadBalancingPeer: every operation goes
// to the LoopbackServer (in-process, or another start's through Relay.cs) and every answer is dispatched from Service().
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.Lite;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public class LoadBalancingPeer
	{
		private readonly LoadBalancingClient client;

		internal LoadBalancingPeer(LoadBalancingClient client)
		{
			this.client = client;
		}

		/// <summary>
		/// The reliability flag, channel and caching arguments are ignored, and the event goes
		/// straight to the loopback server. Photon's peer instead queues the operation until
		/// SendOutgoingCommands sends it.
		/// </summary>
		public bool OpRaiseEvent(byte eventCode, Hashtable evData, bool sendReliable, byte channelId, EventCaching cache, ReceiverGroup receivers)
		{
			return LoopbackServer.RaiseEvent(client, eventCode, evData, receivers);
		}
	}

	public class LoadBalancingClient
	{
		public LoadBalancingPeer loadBalancingPeer;
		protected BasePlayer localPlayer;

		internal LoopbackServer.ServerRoom JoiningRoom;    // room of the join/create answer not yet dispatched
		internal List<FriendInfo> FoundFriends;          // FindFriends answer not yet dispatched
		internal RelayLink Remote;                       // to the serving start, when this start relays
		private List<object> inbox = new List<object>(); // OperationResponse or EventData, for Service()
		private int session;

		public LoadBalancingClient()
		{
			loadBalancingPeer = new LoadBalancingPeer(this);
			localPlayer = CreatePlayer();
			FriendList = new List<FriendInfo>();
			State = ClientState.Uninitialized;
		}

		/// <summary>
		/// The app id and game version are dropped here. Photon's client keeps them and sends them
		/// when it connects.
		/// </summary>
		public LoadBalancingClient(string masterAddress, string appId, string gameVersion)
			: this()
		{
			MasterServerAddress = masterAddress;
		}

		public BasePlayer LocalPlayer
		{
			get { return localPlayer; }
			set { localPlayer = value; }
		}

		public GameRoom CurrentRoom { get; private set; }

		public ClientState State { get; private set; }

		public DisconnectCause DisconnectedCause { get; private set; }

		public bool AutoJoinLobby { get; set; }

		public string MasterServerAddress { get; private set; }

		public string PlayerName
		{
			get { return localPlayer.Name; }
			set { localPlayer.Name = value; }
		}

		public AuthenticationValues CustomAuthenticationValues { get; set; }

		/// <summary>Milliseconds; nothing travels a wire in-process.</summary>
		public int RoundTripTime
		{
			get { return 0; }
		}

		public List<FriendInfo> FriendList { get; private set; }

		internal bool InLobby
		{
			get { return State == ClientState.JoinedLobby || State == ClientState.ConnectedToMaster; }
		}

		internal virtual void Post(object message)
		{
			lock (LoopbackServer.Sync)
				inbox.Add(message);
		}

		private void ClearInbox()
		{
			lock (LoopbackServer.Sync)
			{
				inbox.Clear();
				session++;
			}
		}

		/// <summary>Leaves Uninitialized at once; authentication and the lobby follow in Service().</summary>
		public virtual bool Connect()
		{
			ClearInbox();
			DisconnectedCause = DisconnectCause.None;
			State = ClientState.ConnectingToMasterserver;
			// The client is registered as online before any answer is posted. MasterServerAddress
			// is never used to connect, whereas Photon opens a connection to that address.
			LoopbackServer.GoOnline(this);
			OperationResponse auth = new OperationResponse();
			auth.OperationCode = OperationCode.Authenticate;
			Post(auth);
			return true;
		}

		/// <summary>Disconnected at once: leaves the room (the others get Leave) and the online list.</summary>
		public virtual void Disconnect()
		{
			LoopbackServer.GoOffline(this);
			ClearInbox();
			if (localPlayer != null)
				localPlayer.RoomReference = null;
			CurrentRoom = null;
			State = ClientState.Disconnected;
		}

		/// <summary>Dispatches what arrived before this call, then services the current room.</summary>
		public void Service()
		{
			List<object> batch;
			int s;
			lock (LoopbackServer.Sync)
			{
				batch = inbox;
				inbox = new List<object>();
				s = session;
			}
			for (int i = 0; i < batch.Count && s == session; i++)
			{
				OperationResponse response = batch[i] as OperationResponse;
				GameRoom before = CurrentRoom;
				if (response != null)
					OnOperationResponse(response);
				else
					OnEvent((EventData)batch[i]);
				if (before == null && CurrentRoom != null)
				{
					// What came after the join waits for the own Join, as Photon sends that first.
					lock (LoopbackServer.Sync)
						inbox.InsertRange(Math.Min(1, inbox.Count), batch.Skip(i + 1));
					break;
				}
			}
			if (CurrentRoom != null)
				CurrentRoom.Service();
		}

		/// <summary>Everything is handed over when it is sent; safe on any thread.</summary>
		public void SendOutgoingCommands() { }

		public virtual void DebugReturn(DebugLevel level, string message) { }

		public virtual void OnOperationResponse(OperationResponse operationResponse)
		{
			switch (operationResponse.OperationCode)
			{
				case OperationCode.Authenticate:
					if (State != ClientState.ConnectingToMasterserver)
						break;
					State = ClientState.ConnectedToMaster;
					if (AutoJoinLobby)
					{
						OperationResponse lobby = new OperationResponse();
						lobby.OperationCode = OperationCode.JoinLobby;
						Post(lobby);
					}
					break;
				case OperationCode.JoinLobby:
					if (State == ClientState.ConnectedToMaster)
						State = ClientState.JoinedLobby;
					break;
				case OperationCode.FindFriends:
					if (FoundFriends != null)
						FriendList = FoundFriends;
					FoundFriends = null;
					break;
				case OperationCode.JoinRandomGame:
				case OperationCode.JoinGame:
				case OperationCode.CreateGame:
					// Only an answer to this client's own join; Npc.Init's synthetic answer changes nothing.
					if (State != ClientState.Joining)
						break;
					if (operationResponse.ReturnCode != ErrorCode.Ok || JoiningRoom == null)
					{
						JoiningRoom = null;
						State = ClientState.JoinedLobby;
						break;
					}
					EnterRoom((int)operationResponse.Parameters[ParameterCode.ActorNr]);
					GameEnteredOnGameServer(operationResponse, CurrentRoom);
					break;
			}
		}

		private void EnterRoom(int actorNr)
		{
			LoopbackServer.ServerRoom sr = JoiningRoom;
			JoiningRoom = null;
			GameRoom room = new GameRoom(sr.Name, LoopbackServer.Copy(sr.Props), sr.Visible, sr.Open, sr.MaxPlayers, sr.Lobby);
			room.Owner = this;
			room.LoopbackRoom = sr;
			foreach (KeyValuePair<int, Hashtable> actor in LoopbackServer.OtherActors(sr, this))
			{
				Hashtable props = actor.Value;
				string name = (string)props[(byte)255];
				props.Remove((byte)255);
				room.AddPlayer(CreatePlayer(name, actor.Key, false, props));
			}
			room.MasterClientId = sr.MasterActor;
			localPlayer.ID = actorNr;
			room.AddPlayer(localPlayer);
			CurrentRoom = room;
			State = ClientState.Joined;
			// The own Join comes on a later Service(), after the room was serviced once, before anything else.
			lock (LoopbackServer.Sync)
				inbox.Insert(0, LoopbackServer.JoinEvent(sr, this, actorNr));
		}

		public virtual void OnEvent(EventData photonEvent)
		{
			GameRoom room = CurrentRoom;
			if (room == null)
				return;
			int actorNr = photonEvent[ParameterCode.ActorNr] is int ? (int)photonEvent[ParameterCode.ActorNr] : 0;
			switch (photonEvent.Code)
			{
				case EventCode.Join:
					Hashtable props = photonEvent[249] as Hashtable; // actor properties, name under 255
					if (!room.Players.ContainsKey(actorNr) && props != null)
					{
						string name = (string)props[(byte)255];
						props.Remove((byte)255);
						room.AddPlayer(CreatePlayer(name, actorNr, false, props));
					}
					break;
				case EventCode.Leave:
					room.Players.Remove(actorNr);
					if (photonEvent[203] is int) // master client id
						room.MasterClientId = (int)photonEvent[203];
					break;
				case 253: // properties changed: [253] target actor (0 = the room), [251] the properties
					Hashtable changed = (Hashtable)photonEvent[251];
					int target = (int)photonEvent[253];
					BasePlayer player;
					if (target == 0)
						LoopbackServer.Merge(room.CustomProperties, changed);
					else if (room.Players.TryGetValue(target, out player))
						LoopbackServer.Merge(player.CustomProperties, changed);
					break;
			}
		}

		protected virtual void GameEnteredOnGameServer(OperationResponse operationResponse, GameRoom room = null) { }

		protected BasePlayer CreatePlayer()
		{
			return new LocalPlayer();
		}

		protected internal virtual BasePlayer CreatePlayer(string actorName, int actorNumber, bool isLocal, Hashtable actorProperties)
		{
			return new GamePlayer(actorName, actorNumber, isLocal, actorProperties);
		}

		public bool OpJoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, string lobbyName, LobbyType lobbyType, string sqlLobbyFilter)
		{
			if (!InLobby)
				return false;
			State = ClientState.Joining;
			LoopbackServer.JoinRandom(this, expectedCustomRoomProperties, expectedMaxPlayers, lobbyName, lobbyType, sqlLobbyFilter);
			return true;
		}

		public bool OpCreateRoom(string roomName, bool isVisible, bool isOpen, byte maxPlayers, Hashtable customGameProperties, string[] propsToListInLobby, string lobbyName, LobbyType lobbyType)
		{
			if (!InLobby)
				return false;
			State = ClientState.Joining;
			// A null name gets a new GUID here at once. In Photon a null name goes to the server,
			// which picks a unique name and returns it in the join answer.
			LoopbackServer.Create(this, roomName ?? Guid.NewGuid().ToString(), isVisible, isOpen, maxPlayers, customGameProperties, propsToListInLobby, lobbyName, lobbyType);
			return true;
		}

		public bool OpCreateRoom(string roomName, bool isVisible, bool isOpen, byte maxPlayers, Hashtable customGameProperties, string[] propsToListInLobby)
		{
			return OpCreateRoom(roomName, isVisible, isOpen, maxPlayers, customGameProperties, propsToListInLobby, null, LobbyType.Default);
		}

		public bool OpJoinRoom(string roomName)
		{
			if (!InLobby)
				return false;
			State = ClientState.Joining;
			LoopbackServer.Join(this, roomName);
			return true;
		}

		public bool OpFindFriends(string[] friendsToFind)
		{
			if (!InLobby)
				return false;
			LoopbackServer.FindFriends(this, friendsToFind);
			return true;
		}
	}
}
