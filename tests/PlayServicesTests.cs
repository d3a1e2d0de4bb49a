using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Play Games as the start signs in at login: a second device signed in as the same player gets the
// account back from the cloud save; a gold weapon bought in the Armory unlocks its achievement at the sign-in stand-in.
public class PlayServicesTests
{
	static bool Shown(string text)
	{
		return GUIScreen.Controls.Any(c => c.Text == text);
	}

	// A new device (its own preferences), signed in at login as that player with the cloud in that file.
	static void NewDevice(string player, string cloud)
	{
		TestWorld.Reset();
		PlayerPrefs.SetString("PlayGamesPlayer", player);
		PlayerPrefs.SetString("PlayGamesCloud", cloud);
	}

	[Fact]
	public void ASecondDeviceSignedInAsTheSamePlayerGetsTheAccountBack()
	{
		string cloud = Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N") + ".json"), name = Session.NewName();
		NewDevice("restorer", cloud);
		TestWorld.StartGame();
		TestWorld.Type(name);
		TestWorld.Click("Register");
		Assert.True(TestWorld.RunUntil(() => Shown("Play"), 20f));
		string first = WebClient.GetUID();

		NewDevice("restorer", cloud);
		TestWorld.StartGame();
		Assert.True(TestWorld.RunUntil(() => Shown("Play") || Shown("Register"), 20f));
		Assert.True(Shown(name));
		Assert.NotEqual(first, WebClient.GetUID());
		lock (TestWorld.Server.Accounts)
			Assert.Equal(name, TestWorld.Server.Accounts[WebClient.GetUID()].Nickname);
	}

	[Fact]
	public void AGoldWeaponBoughtInTheArmoryUnlocksItsAchievementAtPlayGames()
	{
		NewDevice("buyer", Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N") + ".json"));
		TestWorld.Veteran();
		TestWorld.StartGame();
		TestWorld.Click("Armory");
		TestWorld.Click("rifle_premium_1");
		TestWorld.Click("Buy");
		Assert.True(TestWorld.RunUntil(() => Shown("Equipped")));

		// The hangar unlocks the gold weapon's achievement when it opens: at the next start.
		TestWorld.Restart();
		TestWorld.StartGame();
		Assert.True(TestWorld.RunUntil(() => Shown("Play"), 20f));
		var got = PlayGameServices.getAllAchievementMetadata().ToDictionary(m => m.achievementId);
		Assert.Equal(0, got["CgkI6crzy40BEAIQFw"].state);
		Assert.Equal(1, got["<achievement-id-buyweapon-1>"].completedSteps); // one weapon of five: not yet
		Assert.Equal(1, got["<achievement-id-buyweapon-1>"].state);
	}
}
