using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Options -> language, as a user drives it: the texts reload in the chosen language, and a restart keeps it.
public class LanguageTests
{
	static bool Shown(string text)
	{
		return GUIScreen.Controls.Any(c => c.Text == text);
	}

	[Fact]
	public void ChoosingFrenchReloadsTheTextsAndARestartKeepsIt()
	{
		TestWorld.Reset();
		var a = new GameServer.Account { Uid = WebClient.GetUID(), Nickname = Session.NewName(), Soft = 500, Hard = 50, Elo = 1000, TutorStage = 303,
			PremiumUntil = DateTime.UtcNow, QuestsUpdate = DateTime.UtcNow.AddDays(1), WheelNext = DateTime.UtcNow.AddDays(1) };
		a.Weapons.UnionWith(new[] { "rifle1", "melee1" });
		a.Armors.UnionWith(new[] { "head1", "body1", "legs1" });
		lock (TestWorld.Server.Accounts)
		{
			a.Id = 1000 + TestWorld.Server.Accounts.Count;
			TestWorld.Server.Accounts[a.Uid] = a;
		}
		TestWorld.StartGame();
		TestWorld.Click("burger");
		TestWorld.Click("Options");
		Assert.True(Shown("English") && Shown("Coins"));
		TestWorld.Click("arrow_right");
		Assert.True(TestWorld.RunUntil(() => Shown("Français") && Shown("Langue") && Shown("Pièces")));

		TestWorld.Restart();
		TestWorld.StartGame();
		Assert.True(TestWorld.RunUntil(() => Shown("Jouer") && Shown("Armurerie"), 20f));
	}
}
