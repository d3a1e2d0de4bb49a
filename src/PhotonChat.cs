/*
 * Unity singleton wrapping a Photon Chat client that relays chat messages to listeners through
 * events. Update pumps the client each frame and, once it reports Disconnected, calls Connect
 * again, which builds a fresh ChatClient. OnConnected subscribes to two fixed channels plus a team
 * channel when the character has a team. PublishMessage queues messages for a channel until
 * OnSubscribed confirms it, then flushes that queue. subcsribedChannels holds the confirmed
 * channels and is cleared on disconnect, so later publishes queue again until the channel is
 * resubscribed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon.LoadBalancing;
using ExitGames.Client.Photon;
using System.Linq;
using ExitGames.Client.Photon.Chat;

public class PhotonChat : MonoBehaviour, IChatClientListener
{
	public enum MessageTypeEnum
	{
		ChatMessage = 1,
		CombatInvitePlayer = 2,
		CombatInviteCommand = 3,   
		CombatInviteTeam = 4,
		TeamInfo = 5,
	}

	/// <summary>
	/// Keys of a chat message Hashtable: the message type, the squad command, then its arguments.
	/// </summary>
	public enum FieldIdEnum
	{
		Type = 1,
		Command = 2,
		Field1 = 3,
		Field2 = 4,
	}

	static PhotonChat instance;

	ExitGames.Client.Photon.Chat.ChatClient chatClient;

	public int historyLengthToFetch;

	/// <summary>
	/// Messages waiting per channel until its subscription is confirmed.
	/// </summary>
	Dictionary<string, List<Hashtable>> onSubscribeActions;

	List<string> subcsribedChannels;

	#region Presentation
	PhotonChat()	{ }
	public static PhotonChat Instance 	{ get { return instance; } }

	public event Action OnDisconnectEvent;
	public	event Action<string, string[], object[]> PublishMessageEvent;
	public event Action<string, string, object>	PrivateMessageEvent;
	public bool isConnect
	{
		get
		{
			// True only in ConnectedToFrontEnd; connecting or other states count as not connected.
			return chatClient != null && chatClient.State == ChatState.ConnectedToFrontEnd;
		}
	}
	#endregion

	void Awake()
	{
		instance = this;
		subcsribedChannels = new List<string>();
		onSubscribeActions = new Dictionary<string, List<Hashtable>>();
	}
	
	void OnDestroy()
	{
		if (chatClient != null)
		{
			chatClient.Disconnect();
		}
	}

	void OnApplicationQuit()
	{
		if (chatClient != null)
		{
			chatClient.Disconnect();
		}
	}

	void Update()
	{
		// Update does nothing until chatClient exists, so the first Connect must come from another
		// caller.
		if (chatClient != null)
		{
			chatClient.Service();
			if (chatClient.State == ChatState.Disconnected)
			{
				// Runs on every frame in which the state is Disconnected, each time replacing
				// chatClient with a new client.
				Instance.Connect("YOUR_PHOTON_CHAT_APP_ID", Constants.protocolVersion.ToString(), WebClient.Instance.CharacterData.Name);
			}
		}
		
	}

	public void Connect(string appId, string version, string nickname)
	{
		chatClient = new ChatClient(this);
		chatClient.Connect(appId, version, nickname, null);
	}

	// для вызова покуда есть только два клиента: sender и имя получателя
	// сервер сам регистрирует канал для них (приватный чат)
	public void SendPrivateMessage(string nickname, Hashtable message)
	{
		chatClient.SendPrivateMessage(nickname, message);
	}

	// messages only sent to active subscribers
	public void PublishMessage(string channel, Hashtable obj)
	{
		// Unconfirmed channels buffer the message rather than publish it; nothing here subscribes
		// to the channel, so the buffer drains only after a subscription made elsewhere.
		if(!subcsribedChannels.Contains(channel))
		{
			if(!onSubscribeActions.ContainsKey(channel))
			{
				onSubscribeActions[channel] = new List<Hashtable>();
			}
			
			onSubscribeActions[channel].Add(obj);
		}
		else
		{
			chatClient.PublishMessage(channel, obj);
		}
	}

	public void OnGetMessages(string channelName, string[] senders, object[] messages)
	{
		if (this.PublishMessageEvent != null)
			PublishMessageEvent(channelName, senders, messages);
	}

	public void OnPrivateMessage(string sender, object message, string channelName)
	{
		// The event gets channelName first and sender second, unlike this callback's order.
		if (this.PrivateMessageEvent != null)
			PrivateMessageEvent(channelName, sender, message);
	}

	// called when user connected
	public void OnConnected()
	{
		chatClient.SetOnlineStatus(ChatUserStatus.Online);
		chatClient.Subscribe(new string[] { "chat_public", "team_matchmaking" });

		if (WebClient.Instance.CharacterData.ProfileInfo.Team.Exist)
			TeamChatListener.Instance.Subscribe();
	}

	public void Subscribe(string channel)
	{
		chatClient.Subscribe(new string[] { channel });
	}

	public void UnSubscribe(string channel)
	{
		chatClient.Unsubscribe(new string[] { channel });
	}

	public void OnDisconnected()
	{
		// Queued messages survive a disconnect; only the confirmed list is reset.
		subcsribedChannels.Clear();
		if (this.OnDisconnectEvent != null)
			OnDisconnectEvent();
	}

	public void OnUnsubscribed(string[] channels)
	{
		foreach (var item in channels)
		{
			Debug.Log("Unsubscribed "+item);
			subcsribedChannels.Remove(item);
		}
			
	}

	public void OnChatStateChange(ChatState state)
	{
	}

	public void OnSubscribed(string[] channels, bool[] results)
	{
		foreach (var ch in channels)
		{
			Debug.Log("Subscribed "+ch);
			// Each listed channel counts as subscribed whatever its entry in results says.
			if (!subcsribedChannels.Contains(ch))
				subcsribedChannels.Add(ch);

			if(onSubscribeActions.ContainsKey(ch))
			{
				foreach(Hashtable item in onSubscribeActions[ch])
				{
					chatClient.PublishMessage(ch, item);
				}

				// Clearing after the flush stops a later resubscription from sending the same
				// messages again.
				onSubscribeActions[ch].Clear();
			}
		}
	}

	public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
	{
	}
}
