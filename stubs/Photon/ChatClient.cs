// Stands in for the Photon Chat client: channels, publishing and private messages go through the
// LoopbackServer (in-process, or another start's through Relay.cs); callbacks reach the IChatClientListener from Service().
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon.LoadBalancing;

namespace ExitGames.Client.Photon.Chat
{
	public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnected }

	public static class ChatUserStatus
	{
		public const int Online = 2;
	}

	public interface IChatClientListener
	{
		void OnDisconnected();
		void OnConnected();
		void OnChatStateChange(ChatState state);
		void OnGetMessages(string channelName, string[] senders, object[] messages);
		void OnPrivateMessage(string sender, object message, string channelName);
		void OnSubscribed(string[] channels, bool[] results);
		void OnUnsubscribed(string[] channels);
		void OnStatusUpdate(string user, int status, bool gotMessage, object message);
	}

	public class ChatClient
	{
		internal readonly IChatClientListener Listener;
		internal readonly List<string> Channels = new List<string>();
		private List<Action> inbox = new List<Action>();
		internal RelayLink Remote; // to the serving start, when this start relays (LoopbackServer.RelayPort)

		public ChatClient(IChatClientListener listener)
		{
			Listener = listener;
		}

		public ChatState State { get; private set; }

		public string UserId { get; internal set; }

		private bool Connected
		{
			get { return State == ChatState.ConnectedToFrontEnd; }
		}

		internal virtual void Post(Action callback)
		{
			lock (LoopbackServer.Sync)
				inbox.Add(callback);
		}

		/// <summary>Connecting at once; connected, with OnConnected, on the next Service().</summary>
		public bool Connect(string appId, string appVersion, string userId, AuthenticationValues authValues)
		{
			UserId = userId;
			State = ChatState.ConnectingToFrontEnd;
			Post(() =>
			{
				State = ChatState.ConnectedToFrontEnd;
				LoopbackServer.ChatOnline(this, true);
				Listener.OnChatStateChange(State);
				Listener.OnConnected();
			});
			return true;
		}

		public void Disconnect()
		{
			LoopbackServer.ChatOnline(this, false);
			lock (LoopbackServer.Sync)
			{
				inbox.Clear();
				Channels.Clear();
			}
			State = ChatState.Disconnected;
			Post(() =>
			{
				Listener.OnChatStateChange(State);
				Listener.OnDisconnected();
			});
		}

		/// <summary>Runs the callbacks that arrived before this call.</summary>
		public void Service()
		{
			List<Action> batch;
			lock (LoopbackServer.Sync)
			{
				batch = inbox;
				inbox = new List<Action>();
			}
			foreach (Action callback in batch)
				callback();
		}

		public bool Subscribe(string[] channels)
		{
			if (!Connected || channels == null)
				return false;
			string[] names = (string[])channels.Clone();
			lock (LoopbackServer.Sync)
			{
				foreach (string ch in names)
					if (!Channels.Contains(ch))
						Channels.Add(ch);
			}
			if (Remote != null)
				Remote.Send("Sub", names);
			bool[] results = new bool[names.Length];
			for (int i = 0; i < results.Length; i++)
				results[i] = true;
			Post(() => Listener.OnSubscribed(names, results));
			return true;
		}

		public bool Unsubscribe(string[] channels)
		{
			if (!Connected || channels == null)
				return false;
			string[] names = (string[])channels.Clone();
			lock (LoopbackServer.Sync)
			{
				foreach (string ch in names)
					Channels.Remove(ch);
			}
			if (Remote != null)
				Remote.Send("Unsub", names);
			Post(() => Listener.OnUnsubscribed(names));
			return true;
		}

		/// <summary>Every subscriber of the channel gets it, the sender too.</summary>
		public bool PublishMessage(string channelName, object message)
		{
			if (!Connected || !Channels.Contains(channelName))
				return false;
			LoopbackServer.Publish(this, channelName, message);
			return true;
		}

		/// <summary>Only the users with that id get it.</summary>
		public bool SendPrivateMessage(string target, object message)
		{
			if (!Connected)
				return false;
			LoopbackServer.SendPrivate(this, target, message);
			return true;
		}

		/// <summary>Nobody follows this user's status here (no friends are added), so nothing is sent.</summary>
		public bool SetOnlineStatus(int status)
		{
			return Connected;
		}
	}
}
