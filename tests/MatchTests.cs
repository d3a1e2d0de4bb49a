using System;
using System.Linq;
using UnityEngine;
using Xunit;

// A solo match as a user plays it: main menu, Play, a mission, Start; the map scene, the room, the
// level, the avatars and bots; the end, the results sent to the server, Leave back to char.
public class MatchTests
{
	static bool Shown(string kind, string text)
	{
		return GUIScreen.Controls.Any(c => c.Kind == kind && c.Text == text && c.Enabled);
	}

	[Fact]
	public void SoloMatchRunsToItsEndPostsTheResultAndLeavesToChar()
	{
		TestWorld.Reset();
		TestWorld.StartGame();
		TestWorld.Type("Veteran");
		Assert.True(TestWorld.RunUntil(() => Shown("Button", "Register")));
		TestWorld.Click("Register");
		Assert.True(TestWorld.RunUntil(() => GUIScreen.Controls.Any(c => c.Text == "Play"), 20f));

		// Past the tutorial: the server's account says so, and the next start reads it.
		GameServer.Account account;
		lock (TestWorld.Server.Accounts)
		{
			account = TestWorld.Server.Accounts[WebClient.GetUID()];
			account.TutorStage = (int)TutorialMain.StateEnum.CompleteTutorial;
			account.Quests[0] = 1; // today's first daily quest: the solo one (else team deathmatch)
		}
		TestWorld.Restart();
		TestWorld.StartGame();
		// The free wheel spin opens by itself once per start; the home button closes it.
		Assert.True(TestWorld.RunUntil(() => GUIScreen.Controls.Any(c => c.Style == "burger_home"), 20f));
		TestWorld.Click("burger_home");
		TestWorld.Click("Play");
		TestWorld.Click("icon_1"); // the daily solo mission's pin
		TestWorld.Click("Start");
		TestWorld.Click("No");
		int soft = WebClient.Instance.CharacterData.Currency[CurrencyEnum.Soft];

		Assert.True(TestWorld.RunUntil(() => Application.loadedLevelName == "map" && Client.Instance.CurrentRoom != null
			&& Client.Instance.CurrentRoom.GameStatus == GameRoom.GameStatusEnum.Started, 20f));
		Assert.NotNull(GameObject.Find("Level"));
		Assert.True(TestWorld.RunUntil(() => Client.Instance.Player.AttachedAvatar != null && Client.Instance.GamePlayers.Count > 1));
		TestWorld.Frames(60);

		// A round lasts three minutes (no server setting shortens it): the test moves this room's end to
		// now, as the game's own code moves it in the tutorial's trial match.
		typeof(GameRoom).GetProperty("EndTime").SetValue(Client.Instance.CurrentRoom, DateTime.UtcNow);
		Assert.True(TestWorld.RunUntil(() => Shown("Button", "Leave") && account.Games == 1, 15f));
		// The match's reward (a lost match's too) as the server counted it, on the client.
		Assert.True(TestWorld.RunUntil(() => WebClient.Instance.CharacterData.Currency[CurrencyEnum.Soft] == account.Soft && account.Soft > soft));
		Assert.Contains(GUIScreen.Controls, c => c.Text == "Veteran");

		// Back in char, connected to the lobby again.
		TestWorld.Click("Leave");
		Assert.True(TestWorld.RunUntil(() => Application.loadedLevelName == "char" && CharScene.Instance != null && Client.Instance.State == ExitGames.Client.Photon.LoadBalancing.ClientState.JoinedLobby, 20f));
	}
}
