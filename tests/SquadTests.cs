using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using UnityEngine;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

// Squads between teammates: a teammate's invite (here from a second chat client in the same process) reaches
// the Inbox, and Accept answers it.
public class SquadTests
{
	// A teammate's chat client: keeps the private messages it gets.
	class Mate : IChatClientListener
	{
		/// <summary>
		/// Private messages in the order they arrive; the accept answer is read from index 0.
		/// </summary>
		public readonly List<Hashtable> Received = new List<Hashtable>();
		public void OnPrivateMessage(string sender, object message, string channelName) { Received.Add((Hashtable)message); }
		public void OnDisconnected() { }
		public void OnConnected() { }
		public void OnChatStateChange(ChatState state) { }
		/// <summary>
		/// Messages from subscribed channels, which arrive only after the team channel is
		/// subscribed below; the join check searches these.
		/// </summary>
		public readonly List<Hashtable> Published = new List<Hashtable>();
		public void OnGetMessages(string channelName, string[] senders, object[] messages) { foreach (object m in messages) Published.Add((Hashtable)m); }
		public void OnSubscribed(string[] channels, bool[] results) { }
		public void OnUnsubscribed(string[] channels) { }
		public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
	}

	[Fact]
	public void AnInviteFromATeammateReachesTheInboxAndAcceptAnswersIt()
	{
		TestWorld.Reset();
		var team = new GameServer.Team { Name = Session.NewName() };
		// It has this device's Uid, so the start logs in to this account; tutor stage 303 matches
		// the other past-tutorial accounts.
		var me = new GameServer.Account { Uid = WebClient.GetUID(), Nickname = Session.NewName(), Elo = 1000, TutorStage = 303, Team = team,
			PremiumUntil = DateTime.UtcNow, QuestsUpdate = DateTime.UtcNow.AddDays(1), WheelNext = DateTime.UtcNow.AddDays(1) };
		var mate = new GameServer.Account { Uid = Guid.NewGuid().ToString("N"), Nickname = Session.NewName(), Elo = 1000, TutorStage = 303, Team = team };
		foreach (var a in new[] { me, mate })
		{
			a.Weapons.UnionWith(new[] { "rifle1", "melee1" });
			a.Armors.UnionWith(new[] { "head1", "body1", "legs1" });
			team.Members.Add(a);
		}
		lock (TestWorld.Server.Accounts)
		{
			// Ids come from the collection counts and are read inside the lock, as
			// TestWorld.Veteran does; the mate is set as the team's owner.
			me.Id = 1000 + TestWorld.Server.Accounts.Count;
			mate.Id = me.Id + 1;
			team.Id = 1000 + TestWorld.Server.Teams.Count;
			team.OwnerId = mate.Id;
			TestWorld.Server.Accounts[me.Uid] = me;
			TestWorld.Server.Accounts[mate.Uid] = mate;
			TestWorld.Server.Teams.Add(team);
		}
		TestWorld.StartGame();
		// The invite travels over chat, so the wait needs the game's chat connection as well as
		// the menu.
		Assert.True(TestWorld.RunUntil(() => PhotonChat.Instance != null && PhotonChat.Instance.isConnect && GUIScreen.Controls.Any(c => c.Text == "Play"), 20f));

		var listener = new Mate();
		var chat = new ChatClient(listener);
		chat.Connect("app", "1", mate.Nickname, null);
		Assert.True(TestWorld.RunUntil(() => { chat.Service(); return chat.State == ChatState.ConnectedToFrontEnd; }));
		// 4242 is the invite's id, which is checked again in the answer.
		chat.SendPrivateMessage(me.Nickname, new SquadInfo(4242, mate.Nickname, me.Nickname, DateTime.UtcNow).GetHastable());

		TestWorld.Click("burger");
		TestWorld.Click("Chat");
		TestWorld.Click("Inbox");
		TestWorld.Touch(c => c.Text == "from " + mate.Nickname);
		TestWorld.Click("Accept");

		Assert.True(TestWorld.RunUntil(() => { chat.Service(); return listener.Received.Count > 0; }));
		Hashtable answer = listener.Received[0];
		Assert.Equal((int)TeamInviteManager.InviteCommandEnum.InviteAccept, answer[(byte)PhotonChat.FieldIdEnum.Command]);
		Assert.Equal(4242, answer[(byte)PhotonChat.FieldIdEnum.Field1]);
		Assert.Equal(TeamInviteManager.ManagerStateEnum.Wait, TeamInviteManager.Instance.State);

		// A teammate's change reloads my team (which subscribes its channel again); the owner kicks me and I join
		// again: the team hears that I joined.
		string channel = "team_" + team.Id;
		// Builds a team-info message with the message type under key 1 and the event under key 2,
		// the key that the join check reads.
		Func<TeamChatListener.EventEnum, Hashtable> info = e => new Hashtable { { (byte)1, (int)PhotonChat.MessageTypeEnum.TeamInfo }, { (byte)2, (int)e } };
		chat.Subscribe(new[] { channel });
		lock (TestWorld.Server.Accounts) team.Name = Session.NewName();
		chat.PublishMessage(channel, info(TeamChatListener.EventEnum.InfoChanged));
		// Service is called inside each wait so the teammate's client keeps sending and receiving
		// while frames run.
		Assert.True(TestWorld.RunUntil(() => { chat.Service(); return WebClient.Instance.CharacterData.ProfileInfo.Team.Name == team.Name; }));
		// The server drops me before the notice is sent, so the reload it triggers finds no team.
		lock (TestWorld.Server.Accounts) { team.Members.Remove(me); me.Team = null; }
		chat.SendPrivateMessage(me.Nickname, info(TeamChatListener.EventEnum.MemberLeave));
		Assert.True(TestWorld.RunUntil(() => { chat.Service(); return !WebClient.Instance.CharacterData.ProfileInfo.Team.Exist; }));
		// Loads the team's card as View team would, so its Join button is there to press.
		WebClient.GetTeamInfo(team.Id, TeamProfile.Instance.OnTeamInfoRecived); // the team's "View team"
		TestWorld.Click("Join");
		TestWorld.Click("OK");
		Assert.True(TestWorld.RunUntil(() => { chat.Service(); return listener.Published.Any(m => (int)m[(byte)2] == (int)TeamChatListener.EventEnum.MemberNew); }));
	}
}
