using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

// Issue 5: the program's Photon classes on the in-process loopback.
public class PhotonTests
{
	// The game's Client, keeping the events it gets instead of playing them on avatars.
	class Recorder : Client
	{
		public readonly List<byte> Events = new List<byte>();

		public Recorder()
		{
			AutoJoinLobby = true;
		}

		public override void OnEvent(EventData photonEvent)
		{
			if (photonEvent.Code != EventCode.Join)
				Events.Add(photonEvent.Code);
		}

		// No match is played in these rooms.
		protected override void GameEnteredOnGameServer(OperationResponse operationResponse, GameRoom room = null)
		{
			CurrentRoom.GameStatus = GameRoom.GameStatusEnum.Stopped;
		}
	}

	static bool Pump(LoadBalancingClient client, Func<bool> done)
	{
		return TestWorld.RunUntil(() => { client.Service(); return done(); }, 5f);
	}

	// As MapGui.Update services the client: a throw is logged and the frames go on. (A match's
	// avatars need the map scene, which these tests do not build.)
	static bool PumpAsMapGui(Func<bool> done)
	{
		return TestWorld.RunUntil(() =>
		{
			try { Client.Instance.Service(); }
			catch (Exception e) { Debug.LogException(e); }
			return done();
		}, 5f);
	}

	[Fact]
	public void ClientConnectsToTheLobbyAndDisconnects()
	{
		TestWorld.Reset();
		PluginManager.Init();
		Client.Init(Client.PhotonRegionEnum.Europe, "app", "18");
		try
		{
			Client.Instance.Connect("Lobby Tester");
			Assert.NotEqual(ClientState.Uninitialized, Client.Instance.State);
			Assert.True(Pump(Client.Instance, () => Client.Instance.State == ClientState.JoinedLobby));
			Assert.Equal("Lobby Tester", Client.Instance.PlayerName);
		}
		finally
		{
			Client.Instance.Disconnect();
		}
		Assert.Equal(ClientState.Disconnected, Client.Instance.State);
		Assert.Null(Client.Instance.CurrentRoom);
	}

	[Fact]
	public void ASoloMissionsRoomIsCreatedWithThePlayerAsMaster()
	{
		CharacterData data = Session.NewPlayer();
		TutorialMain.Instance = new TutorialMain();
		Mission solo = StuffManager.Instance.Missions.First(m => m.Type == MissionEnum.Solo);
		// As CharGui builds it below level 4: one player, hidden.
		RoomSettings settings = new RoomSettings(GameTypeEnum.Deathmatch) { Mission = solo, MaxPlayers = 1, Hidden = true };
		Client.Init(Client.PhotonRegionEnum.Europe, "app", Constants.protocolVersion.ToString());
		try
		{
			Client.Instance.Connect(data.Name);
			Assert.True(Pump(Client.Instance, () => Client.Instance.State == ClientState.JoinedLobby));
			// What LocalPlayer.Init sets from the Armory's inventory (the new player's own items).
			Hashtable props = new Hashtable();
			props["Frags"] = 0;
			props["Head"] = "head1";
			props["Body"] = "body1";
			props["Legs"] = "legs1";
			props["Gun"] = "rifle1";
			Client.Instance.Player.SetCustomProperties(props);
			Client.Instance.Player.LoadGunSlot(Inventory.SlotEnum.First, StuffManager.Instance.GetGun("rifle1"));

			Client.Instance.CreateCustomRoom(settings);
			Assert.True(PumpAsMapGui(() => Client.Instance.CurrentRoom != null));

			GameRoom room = Client.Instance.CurrentRoom;
			Assert.True(Client.Instance.Player.IsMasterClient);
			Assert.Same(Client.Instance.Player, room.Players[Client.Instance.Player.ID]);
			Assert.Equal((int)GameTypeEnum.Deathmatch, room.GetCustomProperty<int>("C3"));
			Assert.Equal(1, room.GetCustomProperty<int>("C4"));
			Assert.True(room.GetCustomProperty<int>("C0") <= data.Level && data.Level <= room.GetCustomProperty<int>("C1"));
			Assert.Equal("rifle1", Client.Instance.Player.GetCustomProperty<string>("Gun"));
			Assert.Equal("head1", Client.Instance.Player.GetCustomProperty<string>("Head"));
			Assert.Equal(GameRoom.GameStatusEnum.Started, room.GameStatus);
		}
		finally
		{
			Client.Instance.Disconnect();
		}
	}

	[Fact]
	public void AnEventToAllComesBackToTheSenderAndOneToOthersDoesNot()
	{
		TestWorld.Reset();
		PluginManager.Init();
		Recorder a = new Recorder(), b = new Recorder();
		a.Connect();
		b.Connect();
		Assert.True(Pump(a, () => { b.Service(); return a.State == ClientState.JoinedLobby && b.State == ClientState.JoinedLobby; }));
		a.OpCreateRoom("events", true, true, 4, new Hashtable(), null);
		Assert.True(Pump(a, () => a.CurrentRoom != null));
		b.OpJoinRoom("events");
		Assert.True(Pump(b, () => b.CurrentRoom != null));
		a.Events.Clear();
		b.Events.Clear();

		a.SendGrenade(Vector2.zero, Vector2.right, 0);  // to All
		a.SyncNPC(100, new Hashtable());               // to Others
		Pump(a, () => { b.Service(); return b.Events.Count == 2; });

		Assert.Equal(new byte[] { 9 }, a.Events.ToArray());
		Assert.Equal(new byte[] { 9, 100 }, b.Events.ToArray());
		a.Disconnect();
		b.Disconnect();
	}

	[Fact]
	public void ChatUsersSeeChannelMessagesAndAPrivateOneReachesOnlyItsAddressee()
	{
		TestWorld.Reset();
		PluginManager.Init();
		WebClient.Instance.CharacterData = new CharacterData();
		PhotonChat ann = new GameObject("ann").AddComponent<PhotonChat>();
		PhotonChat bob = new GameObject("bob").AddComponent<PhotonChat>();
		PhotonChat cid = new GameObject("cid").AddComponent<PhotonChat>();
		var got = new List<string>();
		ann.PublishMessageEvent += (ch, senders, msgs) => got.Add("ann<" + senders[0]);
		bob.PublishMessageEvent += (ch, senders, msgs) => got.Add("bob<" + senders[0]);
		bob.PrivateMessageEvent += (ch, sender, msg) => got.Add("bob private<" + sender);
		cid.PrivateMessageEvent += (ch, sender, msg) => got.Add("cid private<" + sender);
		ann.Connect("app", "1", "Ann");
		bob.Connect("app", "1", "Bob");
		cid.Connect("app", "1", "Cid");

		// Published before the subscription is confirmed: PhotonChat holds it until then.
		Hashtable message = new Hashtable();
		message[(byte)PhotonChat.FieldIdEnum.Type] = (int)PhotonChat.MessageTypeEnum.ChatMessage;
		ann.PublishMessage("chat_public", message);
		Assert.True(TestWorld.RunUntil(() => got.Count == 2, 2f));
		bob.PublishMessage("chat_public", message);
		Assert.True(TestWorld.RunUntil(() => got.Count == 4, 2f));
		ann.SendPrivateMessage("Bob", message);
		TestWorld.Frames(3);

		Assert.Equal(new[] { "ann<Ann", "ann<Bob", "bob private<Ann", "bob<Ann", "bob<Bob" }, got.OrderBy(s => s, StringComparer.Ordinal).ToArray());
	}
}
