using System.Linq;
using UnityEngine;
using Xunit;

// The start as a user meets it: the login scene's registration screen, then char's main menu.
public class LoginTests
{
	static GUIScreen.Control Find(string kind, string text)
	{
		return GUIScreen.Controls.FirstOrDefault(c => c.Kind == kind && c.Text == text);
	}

	static bool RegisterEnabled()
	{
		GUIScreen.Control button = Find("Button", "Register");
		return button != null && button.Enabled;
	}

	[Fact]
	public void RegisterIsEnabledOnlyForACheckedFreeName()
	{
		TestWorld.Reset();
		lock (TestWorld.Server.Accounts)
			TestWorld.Server.Accounts["other-device"] = new GameServer.Account { Id = 1000, Uid = "other-device", Nickname = "Taken" };
		TestWorld.StartGame();

		TestWorld.Type("ab");
		TestWorld.Frames(10);
		Assert.NotNull(Find("Button", "Register"));
		Assert.False(RegisterEnabled());

		TestWorld.Type("Taken");
		Assert.True(TestWorld.RunUntil(() => Find("Label", "This name is already used") != null));
		Assert.False(RegisterEnabled());

		TestWorld.Type("Fresh One");
		Assert.True(TestWorld.RunUntil(RegisterEnabled));
		Assert.Null(Find("Label", "This name is already used"));
	}

	[Fact]
	public void NewPlayerRegistersAndReachesTheMainMenuThenLogsStraightIn()
	{
		TestWorld.Reset();
		TestWorld.StartGame();
		TestWorld.Type("Newcomer");
		Assert.True(TestWorld.RunUntil(RegisterEnabled));
		Assert.True(GUIScreen.Click("Register"));
		Assert.True(TestWorld.RunUntil(() => Find("Button", "Play") != null, 20f));
		Assert.NotNull(Find("Button", "Armory"));
		Assert.NotNull(Find("Label", "Newcomer"));
		Assert.Equal("char", Application.loadedLevelName);

		// A second start on the same preferences: no registration screen, straight to the menu.
		TestWorld.Restart();
		TestWorld.StartGame();
		Assert.True(TestWorld.RunUntil(() => Find("Button", "Play") != null || Find("Button", "Register") != null, 20f));
		Assert.Null(Find("Button", "Register"));
		Assert.NotNull(Find("Label", "Newcomer"));
	}

	// The login's debug tools (test-server mode): the round toggle shortens a match to 30 s, and
	// "delete account" removes the account from the server and goes back to registration.
	[Fact]
	public void TheDebugToolsShortenTheRoundAndDeleteTheAccount()
	{
		TestWorld.Reset();
		PlayerPrefs.SetInt("isServerTest", 1);
		string uid = WebClient.GetUID();
		lock (TestWorld.Server.Accounts)
			TestWorld.Server.Accounts[uid] = new GameServer.Account { Id = 800, Uid = uid, Nickname = "Doomed", TutorStage = 303 };
		TestWorld.StartGame();

		TestWorld.Click("normal round");
		Assert.Contains(GUIScreen.Controls, c => c.Text == "short round");
		Assert.Equal(30, Constants.LevelDuration);
		TestWorld.Click("delete account");
		Assert.True(TestWorld.RunUntil(() => Find("Button", "Register") != null, 20f));
		Assert.False(TestWorld.Server.Accounts.ContainsKey(uid));
	}
}
