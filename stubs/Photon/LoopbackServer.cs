// Stands in for the Photon servers (master, game and chat): one in-process object that every
// LoadBalancingClient and ChatClient of the process talks to. LoopbackServer.Reset() starts over.
// Several starts share one: the first Serve()s it on a local port, the others set RelayPort to it
// and their clients' operations travel there (Relay.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon.Chat;
using ExitGames.Client.Photon.Lite;
using ExitGames.Client.Photon.LoadBalancing;

namespace ExitGames.Client.Photon
{
	public static class LoopbackServer
	{
		internal class ServerRoom
		{
			public string Name;
			public Hashtable Props;
			public string[] Lobby;
			public string LobbyKey;
			public bool Visible, Open;
			public byte MaxPlayers;
			public int NextActor = 1, MasterActor;
			public Dictionary<int, LoadBalancingClient> Actors = new Dictionary<int, LoadBalancingClient>();
		}

		internal static readonly object Sync = new object();
		private static readonly List<ServerRoom> rooms = new List<ServerRoom>();
		private static readonly List<LoadBalancingClient> online = new List<LoadBalancingClient>();
		private static readonly List<ChatClient> chatOnline = new List<ChatClient>();

		/// <summary>The port where another start serves the loopback server; 0 while this process serves its own.</summary>
		public static int RelayPort;

		/// <summary>Lets the clients of other starts in on this process's server, on a port of 127.0.0.1.</summary>
		public static void Serve(int port)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					RelayLink link = new RelayLink(listener.AcceptTcpClient());
					RelayClient client = null;
					RelayChat chat = null;
					link.Listen(m =>
					{
						if (client != null) client.Receive(m);
						else if (chat != null) chat.Receive(m);
						else if ((string)m[0] == "chat") chat = new RelayChat(link);
						else client = new RelayClient(link);
					}, () =>
					{
						if (client != null) GoOffline(client);
						if (chat != null) ChatOnline(chat, false);
					});
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>Forgets every room, online player and chat user (for tests starting over in-process).</summary>
		public static void Reset()
		{
			lock (Sync)
			{
				rooms.Clear();
				online.Clear();
				chatOnline.Clear();
			}
		}

		#region Values

		/// <summary>Copies a Hashtable (nested ones and arrays too), as a trip through the wire would.</summary>
		internal static Hashtable Copy(Hashtable source)
		{
			return (Hashtable)CopyValue(source);
		}

		internal static object CopyValue(object value)
		{
			Hashtable ht = value as Hashtable;
			if (ht != null)
			{
				Hashtable copy = new Hashtable();
				foreach (KeyValuePair<object, object> kv in ht)
					copy[kv.Key] = CopyValue(kv.Value);
				return copy;
			}
			Array array = value as Array;
			return array != null ? array.Clone() : value;
		}

		/// <summary>Sets each key of source in target (as the values are); a null value removes the key.</summary>
		internal static void Merge(Hashtable target, Hashtable source)
		{
			if (source == null)
				return;
			lock (Sync) // another start's operations read the properties on their own threads
			{
				foreach (KeyValuePair<object, object> kv in source.ToList())
				{
					if (kv.Value == null)
						target.Remove(kv.Key);
					else
						target[kv.Key] = kv.Value;
				}
			}
		}

		#endregion

		#region LoadBalancing

		internal static void GoOnline(LoadBalancingClient client)
		{
			if (RelayPort != 0)
			{
				if (client.Remote != null)
					client.Remote.Close();
				client.Remote = RelayLink.Open("lb", m => RelayClient.Deliver(client, m));
				client.Remote.Send("On", client.LocalPlayer.Name);
				return;
			}
			lock (Sync)
			{
				if (!online.Contains(client))
					online.Add(client);
			}
		}

		internal static void GoOffline(LoadBalancingClient client)
		{
			if (client.Remote != null)
			{
				client.Remote.Close();
				client.Remote = null;
				client.JoiningRoom = null;
				return;
			}
			lock (Sync)
			{
				online.Remove(client);
				client.JoiningRoom = null;
				ServerRoom room = RoomOf(client);
				if (room == null)
					return;
				int actorNr = ActorOf(room, client);
				room.Actors.Remove(actorNr);
				if (room.Actors.Count == 0)
				{
					rooms.Remove(room);
					return;
				}
				if (room.MasterActor == actorNr)
					room.MasterActor = room.Actors.Keys.Min();
				foreach (LoadBalancingClient other in room.Actors.Values)
				{
					EventData leave = new EventData();
					leave.Code = EventCode.Leave;
					leave[ParameterCode.ActorNr] = actorNr;
					leave[203] = room.MasterActor; // master client id
					other.Post(leave);
				}
			}
		}

		private static ServerRoom RoomOf(LoadBalancingClient client)
		{
			return rooms.FirstOrDefault(r => r.Actors.ContainsValue(client));
		}

		private static int ActorOf(ServerRoom room, LoadBalancingClient client)
		{
			return room.Actors.First(a => a.Value == client).Key;
		}

		/// <summary>The actor properties a client shows the others, its name under key 255.</summary>
		internal static Hashtable ActorProperties(LoadBalancingClient client)
		{
			Hashtable props = Copy(client.LocalPlayer.CustomProperties);
			props[(byte)255] = client.LocalPlayer.Name ?? string.Empty;
			return props;
		}

		internal static EventData JoinEvent(ServerRoom room, LoadBalancingClient client, int actorNr)
		{
			lock (Sync)
			{
				EventData join = new EventData();
				join.Code = EventCode.Join;
				join[ParameterCode.ActorNr] = actorNr;
				join[252] = room.Actors.Keys.ToArray(); // actor list
				join[249] = ActorProperties(client);    // actor properties
				return join;
			}
		}

		/// <summary>The other actors of a room with a copy of their properties (name under 255).</summary>
		internal static List<KeyValuePair<int, Hashtable>> OtherActors(ServerRoom room, LoadBalancingClient client)
		{
			lock (Sync)
			{
				return room.Actors.Where(a => a.Value != client)
					.Select(a => new KeyValuePair<int, Hashtable>(a.Key, ActorProperties(a.Value))).ToList();
			}
		}

		private static void Answer(LoadBalancingClient client, byte operationCode, int returnCode)
		{
			OperationResponse response = new OperationResponse();
			response.OperationCode = operationCode;
			response.ReturnCode = (short)returnCode;
			client.Post(response);
		}

		/// <summary>Puts the client into the room as a new actor, tells the others, answers the join.</summary>
		private static void Enter(LoadBalancingClient client, byte operationCode, ServerRoom room)
		{
			int actorNr = room.NextActor++;
			room.Actors[actorNr] = client;
			if (room.MasterActor == 0)
				room.MasterActor = actorNr;
			client.JoiningRoom = room;
			foreach (KeyValuePair<int, LoadBalancingClient> other in room.Actors.Where(a => a.Value != client))
				other.Value.Post(JoinEvent(room, client, actorNr));
			OperationResponse response = new OperationResponse();
			response.OperationCode = operationCode;
			response.Parameters[ParameterCode.ActorNr] = actorNr;
			response.Parameters[255] = room.Name; // room name
			client.Post(response);
		}

		private static bool HasSpace(ServerRoom room)
		{
			return room.MaxPlayers == 0 || room.Actors.Count < room.MaxPlayers;
		}

		internal static void Create(LoadBalancingClient client, string name, bool isVisible, bool isOpen, byte maxPlayers, Hashtable props, string[] lobbyProps, string lobbyName, LobbyType lobbyType)
		{
			if (client.Remote != null)
			{
				client.Remote.Send("Create", ActorProperties(client), name, isVisible, isOpen, maxPlayers, props, lobbyProps, lobbyName, (byte)lobbyType);
				return;
			}
			lock (Sync)
			{
				if (rooms.Any(r => r.Name == name))
				{
					Answer(client, OperationCode.CreateGame, ErrorCode.GameIdAlreadyExists);
					return;
				}
				ServerRoom room = new ServerRoom();
				room.Name = name;
				room.Props = props != null ? Copy(props) : new Hashtable();
				room.Lobby = lobbyProps;
				room.LobbyKey = (lobbyName ?? string.Empty) + "/" + lobbyType;
				room.Visible = isVisible;
				room.Open = isOpen;
				room.MaxPlayers = maxPlayers;
				rooms.Add(room);
				Enter(client, OperationCode.CreateGame, room);
			}
		}

		internal static void Join(LoadBalancingClient client, string name)
		{
			if (client.Remote != null)
			{
				client.Remote.Send("Join", ActorProperties(client), name);
				return;
			}
			lock (Sync)
			{
				ServerRoom room = rooms.FirstOrDefault(r => r.Name == name);
				if (room == null)
					Answer(client, OperationCode.JoinGame, ErrorCode.GameDoesNotExist);
				else if (!room.Open)
					Answer(client, OperationCode.JoinGame, ErrorCode.GameClosed);
				else if (!HasSpace(room))
					Answer(client, OperationCode.JoinGame, ErrorCode.GameFull);
				else
					Enter(client, OperationCode.JoinGame, room);
			}
		}

		internal static void JoinRandom(LoadBalancingClient client, Hashtable expectedProps, byte expectedMaxPlayers, string lobbyName, LobbyType lobbyType, string sqlFilter)
		{
			if (client.Remote != null)
			{
				client.Remote.Send("Random", ActorProperties(client), expectedProps, expectedMaxPlayers, lobbyName, (byte)lobbyType, sqlFilter);
				return;
			}
			lock (Sync)
			{
				string lobbyKey = (lobbyName ?? string.Empty) + "/" + lobbyType;
				ServerRoom room = rooms.FirstOrDefault(r => r.Visible && r.Open && HasSpace(r) && r.LobbyKey == lobbyKey
					&& (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
					&& (expectedProps == null || expectedProps.All(kv => Equals(r.Props[kv.Key], kv.Value)))
					&& MatchesFilter(r, sqlFilter));
				if (room == null)
					Answer(client, OperationCode.JoinRandomGame, ErrorCode.NoRandomMatchFound);
				else
					Enter(client, OperationCode.JoinRandomGame, room);
			}
		}

		/// <summary>The SQL lobby filter: terms like "C0 &lt;= 5" joined by AND, on the lobby-listed properties.</summary>
		private static bool MatchesFilter(ServerRoom room, string filter)
		{
			if (string.IsNullOrEmpty(filter))
				return true;
			// Only terms joined by AND are understood here, each a single comparison against a
			// property listed in the lobby; any term the pattern cannot read makes the room fail
			// to match. Photon's own SQL lobby filters are SQLite WHERE clauses, which also allow
			// OR and parentheses.
			foreach (string term in Regex.Split(filter, @"\s+AND\s+", RegexOptions.IgnoreCase))
			{
				Match m = Regex.Match(term, @"^\s*(\w+)\s*(<=|>=|<>|!=|=|<|>)\s*'?(.*?)'?\s*$");
				if (!m.Success)
					return false;
				string key = m.Groups[1].Value;
				object value = room.Lobby != null && room.Lobby.Contains(key) ? room.Props[key] : null;
				if (value == null)
					return false;
				string op = m.Groups[2].Value;
				double a, b;
				int cmp;
				if (double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out a)
					&& double.TryParse(m.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out b))
					cmp = a.CompareTo(b);
				else
					cmp = string.CompareOrdinal(value.ToString(), m.Groups[3].Value);
				bool ok = op == "=" ? cmp == 0 : op == "<>" || op == "!=" ? cmp != 0 : op == "<" ? cmp < 0
					: op == ">" ? cmp > 0 : op == "<=" ? cmp <= 0 : cmp >= 0;
				if (!ok)
					return false;
			}
			return true;
		}

		internal static bool RaiseEvent(LoadBalancingClient client, byte eventCode, Hashtable data, ReceiverGroup receivers)
		{
			if (client.Remote != null)
			{
				client.Remote.Send("Raise", eventCode, data, (byte)receivers);
				return client.CurrentRoom != null;
			}
			lock (Sync)
			{
				ServerRoom room = RoomOf(client);
				if (room == null)
					return false;
				int sender = ActorOf(room, client);
				foreach (KeyValuePair<int, LoadBalancingClient> actor in room.Actors)
				{
					if (receivers == ReceiverGroup.Others && actor.Key == sender
						|| receivers == ReceiverGroup.MasterClient && actor.Key != room.MasterActor)
						continue;
					EventData ev = new EventData();
					ev.Code = eventCode;
					ev[ParameterCode.ActorNr] = sender;
					ev[ParameterCode.Data] = Copy(data);
					actor.Value.Post(ev);
				}
				return true;
			}
		}

		/// <summary>Stores room properties (target 0) and sends the change to the other actors.</summary>
		internal static void SetProperties(LoadBalancingClient client, int target, Hashtable props)
		{
			if (client.Remote != null)
			{
				client.Remote.Send("Props", target, props, target == client.LocalPlayer.ID);
				return;
			}
			lock (Sync)
			{
				ServerRoom room = RoomOf(client);
				if (room == null || props == null)
					return;
				if (target == 0)
					Merge(room.Props, Copy(props));
				int sender = ActorOf(room, client);
				foreach (KeyValuePair<int, LoadBalancingClient> actor in room.Actors.Where(a => a.Key != sender))
				{
					EventData ev = new EventData();
					ev.Code = 253; // properties changed
					ev[ParameterCode.ActorNr] = sender;
					ev[253] = target;
					ev[251] = Copy(props);
					actor.Value.Post(ev);
				}
			}
		}

		/// <summary>Shows or hides the client's room in the lobby.</summary>
		internal static void SetVisible(LoadBalancingClient client, bool visible)
		{
			if (client.Remote != null)
			{
				client.Remote.Send("Visible", visible);
				return;
			}
			lock (Sync)
			{
				ServerRoom room = RoomOf(client);
				if (room != null)
					room.Visible = visible;
			}
		}

		internal static void FindFriends(LoadBalancingClient client, string[] names)
		{
			if (client.Remote != null)
			{
				client.Remote.Send("Friends", names);
				return;
			}
			lock (Sync)
			{
				List<FriendInfo> found = new List<FriendInfo>();
				foreach (string name in names ?? new string[0])
				{
					LoadBalancingClient friend = online.FirstOrDefault(c => string.Equals(c.LocalPlayer.Name, name, StringComparison.OrdinalIgnoreCase));
					FriendInfo info = new FriendInfo();
					info.Name = name;
					info.IsOnline = friend != null;
					info.IsInRoom = friend != null && RoomOf(friend) != null;
					found.Add(info);
				}
				client.FoundFriends = found;
				Answer(client, OperationCode.FindFriends, ErrorCode.Ok);
			}
		}

		#endregion

		#region Chat

		internal static void ChatOnline(ChatClient client, bool isOnline)
		{
			if (client.Remote != null || RelayPort != 0)
			{
				if (client.Remote != null)
					client.Remote.Close();
				client.Remote = isOnline ? RelayLink.Open("chat", m => RelayChat.Deliver(client, m)) : null;
				if (isOnline)
					client.Remote.Send("On", client.UserId);
				return;
			}
			lock (Sync)
			{
				chatOnline.Remove(client);
				if (isOnline)
					chatOnline.Add(client);
			}
		}

		internal static void Publish(ChatClient sender, string channel, object message)
		{
			if (sender.Remote != null)
			{
				sender.Remote.Send("Pub", channel, message);
				return;
			}
			lock (Sync)
			{
				foreach (ChatClient c in chatOnline.Where(c => c.Channels.Contains(channel)))
				{
					ChatClient to = c;
					object copy = CopyValue(message);
					to.Post(() => to.Listener.OnGetMessages(channel, new string[] { sender.UserId }, new object[] { copy }));
				}
			}
		}

		internal static void SendPrivate(ChatClient sender, string target, object message)
		{
			if (sender.Remote != null)
			{
				sender.Remote.Send("Priv", target, message);
				return;
			}
			lock (Sync)
			{
				// Only the target's clients get the message here, so the sender does not see its
				// own private message unless it sends to itself. Photon Chat also sends a private
				// message back to its sender.
				foreach (ChatClient c in chatOnline.Where(c => c.UserId == target))
				{
					ChatClient to = c;
					object copy = CopyValue(message);
					to.Post(() => to.Listener.OnPrivateMessage(sender.UserId, copy, sender.UserId + ":" + target));
				}
			}
		}

		#endregion
	}
}
