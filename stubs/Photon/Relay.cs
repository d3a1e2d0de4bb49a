// Stands in for the network between Photon clients and the Photon servers when several starts on
// this machine share one LoopbackServer: the first start serves it on a local TCP port
// (LoopbackServer.Serve), and each client of a later start (LoopbackServer.RelayPort) opens its own
// connection there. On the serving side a proxy client stands for each remote one. Messages are
// object arrays in a small binary form that keeps the types Photon carries (Hashtable, arrays, ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon.Chat;
using ExitGames.Client.Photon.Lite;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

namespace ExitGames.Client.Photon
{
	internal class RelayLink
	{
		/// <summary>
		/// Dictionary&lt;byte, object&gt; is the only dictionary type with a tag here, so any other
		/// typed dictionary makes Write throw NotSupportedException. Photon's own protocol also
		/// carries other typed dictionaries.
		/// </summary>
		private static readonly Type[] types = { null, typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float),
			typeof(double), typeof(string), typeof(Hashtable), typeof(Dictionary<byte, object>), typeof(object), typeof(Vector2),
			typeof(Vector3), typeof(Quaternion), typeof(Array), typeof(Enum) };
		private readonly TcpClient tcp;
		private BinaryWriter writer;
		private readonly BinaryReader reader;

		internal RelayLink(TcpClient tcp)
		{
			this.tcp = tcp;
			tcp.NoDelay = true;
			reader = new BinaryReader(tcp.GetStream());
		}

		/// <summary>Connects to the serving start; the first message says what kind of client this is.</summary>
		internal static RelayLink Open(string kind, Action<object[]> receive)
		{
			RelayLink link = new RelayLink(new TcpClient("127.0.0.1", LoopbackServer.RelayPort));
			link.Send(kind);
			link.Listen(receive, () => { });
			return link;
		}

		/// <summary>A value that cannot travel throws before anything is sent.</summary>
		internal void Send(params object[] message)
		{
			try
			{
				lock (tcp)
				{
					MemoryStream buffer = new MemoryStream();
					writer = new BinaryWriter(buffer);
					Write(message);
					tcp.GetStream().Write(buffer.GetBuffer(), 0, (int)buffer.Length);
				}
			}
			catch (Exception e)
			{
				if (!(e is IOException || e is ObjectDisposedException || e is InvalidOperationException))
					throw;
			}
		}

		internal void Close()
		{
			tcp.Close();
		}

		/// <summary>Reads messages on a thread of their own until the other side closes.</summary>
		internal void Listen(Action<object[]> receive, Action closed)
		{
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						object[] message = (object[])Read();
						try { receive(message); }
						catch (Exception e) { Debug.LogException(e); }
					}
				}
				catch (Exception e)
				{
					if (!(e is IOException || e is ObjectDisposedException))
						Debug.LogException(e);
				}
				closed();
			}) { IsBackground = true }.Start();
		}

		private void Write(object value)
		{
			Type type = value == null ? null : value is Array ? typeof(Array) : value is Enum ? typeof(Enum) : value.GetType();
			int tag = Array.IndexOf(types, type);
			if (tag < 0)
				throw new NotSupportedException("Photon cannot send a " + type);
			writer.Write((byte)tag);
			switch (tag)
			{
				case 1: writer.Write((bool)value); break;
				case 2: writer.Write((byte)value); break;
				case 3: writer.Write((short)value); break;
				case 4: writer.Write((int)value); break;
				case 5: writer.Write((long)value); break;
				case 6: writer.Write((float)value); break;
				case 7: writer.Write((double)value); break;
				case 8: writer.Write((string)value); break;
				case 9:
				case 10:
					System.Collections.IDictionary dict = (System.Collections.IDictionary)value;
					writer.Write(dict.Count);
					foreach (System.Collections.DictionaryEntry kv in dict)
					{
						Write(kv.Key);
						Write(kv.Value);
					}
					break;
				case 12: Vector2 v2 = (Vector2)value; writer.Write(v2.x); writer.Write(v2.y); break;
				case 13: Vector3 v3 = (Vector3)value; writer.Write(v3.x); writer.Write(v3.y); writer.Write(v3.z); break;
				case 14: Quaternion q = (Quaternion)value; writer.Write(q.x); writer.Write(q.y); writer.Write(q.z); writer.Write(q.w); break;
				case 15:
					Array array = (Array)value;
					int element = Array.IndexOf(types, array.GetType().GetElementType());
					if (element < 0)
						throw new NotSupportedException("Photon cannot send a " + array.GetType());
					writer.Write((byte)element);
					writer.Write(array.Length);
					foreach (object item in array)
						Write(item);
					break;
				case 16: writer.Write(value.GetType().AssemblyQualifiedName); writer.Write(Convert.ToInt64(value)); break;
			}
		}

		private object Read()
		{
			switch (reader.ReadByte())
			{
				case 0: return null;
				case 1: return reader.ReadBoolean();
				case 2: return reader.ReadByte();
				case 3: return reader.ReadInt16();
				case 4: return reader.ReadInt32();
				case 5: return reader.ReadInt64();
				case 6: return reader.ReadSingle();
				case 7: return reader.ReadDouble();
				case 8: return reader.ReadString();
				case 9:
					Hashtable ht = new Hashtable();
					for (int n = reader.ReadInt32(); n > 0; n--)
						ht[Read()] = Read();
					return ht;
				case 10:
					Dictionary<byte, object> parameters = new Dictionary<byte, object>();
					for (int n = reader.ReadInt32(); n > 0; n--)
						parameters[(byte)Read()] = Read();
					return parameters;
				case 12: return new Vector2(reader.ReadSingle(), reader.ReadSingle());
				case 13: return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				case 14: return new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				case 15:
					Type element = types[reader.ReadByte()];
					Array array = Array.CreateInstance(element, reader.ReadInt32());
					for (int i = 0; i < array.Length; i++)
						array.SetValue(Read(), i);
					return array;
				case 16: return Enum.ToObject(Type.GetType(reader.ReadString()), reader.ReadInt64());
			}
			throw new InvalidDataException("unknown value");
		}
	}

	/// <summary>On the serving start: stands for a LoadBalancingClient of another start.</summary>
	internal class RelayClient : LoadBalancingClient
	{
		private readonly RelayLink link;
		private int actorNr;

		internal RelayClient(RelayLink link)
		{
			this.link = link;
		}

		/// <summary>What the server gives this client goes to its start; a join answer carries the room as it is now.</summary>
		internal override void Post(object message)
		{
			OperationResponse response = message as OperationResponse;
			EventData ev = message as EventData;
			if (response == null)
			{
				if (ev.Code == 253 && Equals(ev[253], actorNr)) // properties of this actor
					LoopbackServer.Merge(LocalPlayer.CustomProperties, (Hashtable)ev[251]);
				link.Send("E", ev.Code, ev.Parameters);
				return;
			}
			object extra = null;
			LoopbackServer.ServerRoom room = JoiningRoom;
			if (response.ReturnCode == ErrorCode.Ok && room != null && response.Parameters.ContainsKey(ParameterCode.ActorNr))
			{
				actorNr = (int)response.Parameters[ParameterCode.ActorNr];
				Hashtable actors = new Hashtable();
				foreach (KeyValuePair<int, LoadBalancingClient> a in room.Actors)
					actors[a.Key] = LoopbackServer.ActorProperties(a.Value);
				extra = new object[] { room.Name, room.Props, room.Visible, room.Open, room.MaxPlayers, room.Lobby, room.MasterActor, actors };
			}
			else if (response.OperationCode == OperationCode.FindFriends && FoundFriends != null)
				extra = new object[] { FoundFriends.Select(f => f.Name).ToArray(), FoundFriends.Select(f => f.IsOnline).ToArray(), FoundFriends.Select(f => f.IsInRoom).ToArray() };
			link.Send("R", response.OperationCode, response.ReturnCode, response.Parameters, extra);
		}

		/// <summary>The start's own copy of the player that operations carry: its name and properties.</summary>
		private void Me(object props)
		{
			lock (LoopbackServer.Sync)
			{
				Hashtable me = (Hashtable)props;
				LocalPlayer.Name = (string)me[(byte)255];
				me.Remove((byte)255);
				LocalPlayer.CustomProperties.Clear();
				LoopbackServer.Merge(LocalPlayer.CustomProperties, me);
			}
		}

		internal void Receive(object[] m)
		{
			switch ((string)m[0])
			{
				case "On": LocalPlayer.Name = (string)m[1]; LoopbackServer.GoOnline(this); break;
				case "Create": Me(m[1]); LoopbackServer.Create(this, (string)m[2], (bool)m[3], (bool)m[4], (byte)m[5], (Hashtable)m[6], (string[])m[7], (string)m[8], (LobbyType)(byte)m[9]); break;
				case "Join": Me(m[1]); LoopbackServer.Join(this, (string)m[2]); break;
				case "Random": Me(m[1]); LoopbackServer.JoinRandom(this, (Hashtable)m[2], (byte)m[3], (string)m[4], (LobbyType)(byte)m[5], (string)m[6]); break;
				case "Raise": LoopbackServer.RaiseEvent(this, (byte)m[1], (Hashtable)m[2], (ReceiverGroup)(byte)m[3]); break;
				case "Props":
					if ((bool)m[3])
						lock (LoopbackServer.Sync)
							LoopbackServer.Merge(LocalPlayer.CustomProperties, (Hashtable)m[2]);
					LoopbackServer.SetProperties(this, (int)m[1], (Hashtable)m[2]);
					break;
				case "Friends": LoopbackServer.FindFriends(this, (string[])m[1]); break;
				case "Visible": LoopbackServer.SetVisible(this, (bool)m[1]); break;
			}
		}

		/// <summary>On a later start: what the serving start sent this client, into its inbox.</summary>
		internal static void Deliver(LoadBalancingClient client, object[] m)
		{
			if ((string)m[0] == "E")
			{
				EventData ev = new EventData();
				ev.Code = (byte)m[1];
				ev.Parameters = (Dictionary<byte, object>)m[2];
				client.Post(ev);
				return;
			}
			OperationResponse response = new OperationResponse();
			response.OperationCode = (byte)m[1];
			response.ReturnCode = (short)m[2];
			response.Parameters = (Dictionary<byte, object>)m[3];
			object[] extra = (object[])m[4];
			lock (LoopbackServer.Sync)
			{
				if (extra != null && extra.Length == 3)
				{
					string[] names = (string[])extra[0];
					client.FoundFriends = names.Select((n, i) => new FriendInfo { Name = n, IsOnline = ((bool[])extra[1])[i], IsInRoom = ((bool[])extra[2])[i] }).ToList();
				}
				else if (extra != null)
				{
					// The room as the server had it: the others stand as plain clients with their name and properties.
					LoopbackServer.ServerRoom room = new LoopbackServer.ServerRoom();
					room.Name = (string)extra[0];
					room.Props = (Hashtable)extra[1];
					room.Visible = (bool)extra[2];
					room.Open = (bool)extra[3];
					room.MaxPlayers = (byte)extra[4];
					room.Lobby = (string[])extra[5];
					room.MasterActor = (int)extra[6];
					int own = (int)response.Parameters[ParameterCode.ActorNr];
					foreach (KeyValuePair<object, object> a in (Hashtable)extra[7])
					{
						LoadBalancingClient other = client;
						if ((int)a.Key != own)
						{
							Hashtable props = (Hashtable)a.Value;
							other = new LoadBalancingClient();
							other.LocalPlayer.Name = (string)props[(byte)255];
							props.Remove((byte)255);
							LoopbackServer.Merge(other.LocalPlayer.CustomProperties, props);
						}
						room.Actors[(int)a.Key] = other;
					}
					client.JoiningRoom = room;
				}
			}
			client.Post(response);
		}
	}

	/// <summary>On the serving start: stands for a ChatClient of another start.</summary>
	internal class RelayChat : ChatClient
	{
		private class Forward : IChatClientListener
		{
			internal RelayLink Link;
			public void OnGetMessages(string channelName, string[] senders, object[] messages) { Link.Send("Msgs", channelName, senders, messages); }
			public void OnPrivateMessage(string sender, object message, string channelName) { Link.Send("Priv", sender, message, channelName); }
			public void OnDisconnected() { }
			public void OnConnected() { }
			public void OnChatStateChange(ChatState state) { }
			public void OnSubscribed(string[] channels, bool[] results) { }
			public void OnUnsubscribed(string[] channels) { }
			public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
		}

		internal RelayChat(RelayLink link)
			: base(new Forward { Link = link })
		{
		}

		/// <summary>Messages for this client go to its start at once.</summary>
		internal override void Post(Action callback)
		{
			callback();
		}

		internal void Receive(object[] m)
		{
			switch ((string)m[0])
			{
				case "On": UserId = (string)m[1]; LoopbackServer.ChatOnline(this, true); break;
				case "Sub": lock (LoopbackServer.Sync) Channels.AddRange(((string[])m[1]).Except(Channels).ToList()); break;
				case "Unsub": lock (LoopbackServer.Sync) Channels.RemoveAll(c => ((string[])m[1]).Contains(c)); break;
				case "Pub": LoopbackServer.Publish(this, (string)m[1], m[2]); break;
				case "Priv": LoopbackServer.SendPrivate(this, (string)m[1], m[2]); break;
			}
		}

		/// <summary>On a later start: a message the serving start sent this chat client, into its inbox.</summary>
		internal static void Deliver(ChatClient client, object[] m)
		{
			if ((string)m[0] == "Msgs")
				client.Post(() => client.Listener.OnGetMessages((string)m[1], (string[])m[2], (object[])m[3]));
			else
				client.Post(() => client.Listener.OnPrivateMessage((string)m[1], m[2], (string)m[3]));
		}
	}
}
