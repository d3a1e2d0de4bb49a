using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The menu jobs as a user drives them, on an account past the tutorial (set in the server stand-in's data).
public class MenuTests
{
	static GUIScreen.Control Find(string text, string kind = null)
	{
		return GUIScreen.Controls.FirstOrDefault(c => c.Text == text && (kind == null || c.Kind == kind));
	}

	static void Click(string what)
	{
		Assert.True(TestWorld.RunUntil(() => GUIScreen.Controls.Any(c => c.Enabled && (c.Text == what || c.Texture == what || c.Style == what))), what);
		Assert.True(GUIScreen.Click(what), what);
		TestWorld.Frames(3);
	}

	// The control's own button under a text another control shares (tabs and buttons of the same name).
	static void Press(string text)
	{
		GUIScreen.Touch(Find(text, "Button").Rect.center);
		TestWorld.Frames(3);
	}

	// The top panel's balance: the number drawn over the currency's name (it counts up to a new value).
	static string Shown(string currency)
	{
		var list = GUIScreen.Controls;
		return list[list.IndexOf(Find(currency, "Label")) - 1].Text;
	}

	static GameServer.Account Start(Action<GameServer.Account> setup = null)
	{
		TestWorld.Reset();
		var a = new GameServer.Account { Uid = WebClient.GetUID(), Nickname = Session.NewName(), Soft = 500, Hard = 50, Elo = 1000, TutorStage = 303,
			PremiumUntil = DateTime.UtcNow, QuestsUpdate = DateTime.UtcNow.AddDays(1), WheelNext = DateTime.UtcNow.AddDays(1) };
		a.Weapons.UnionWith(new[] { "rifle1", "melee1" });
		a.Armors.UnionWith(new[] { "head1", "body1", "legs1" });
		if (setup != null) setup(a);
		lock (TestWorld.Server.Accounts)
		{
			a.Id = 1000 + TestWorld.Server.Accounts.Count;
			TestWorld.Server.Accounts[a.Uid] = a;
		}
		Login();
		return a;
	}

	static void Login()
	{
		Scenes.Register();
		Application.LoadLevel("login");
		TestWorld.Frames(1);
		Assert.True(TestWorld.RunUntil(() => Find("Play") != null && Find("Play").Enabled || Find("Spin") != null, 20f));
	}

	[Fact]
	public void AWeaponEquippedInTheArmoryStaysEquippedAfterARestart()
	{
		Start(a => a.Weapons.Add("rifle_premium_1"));
		Click("Armory");
		Click("rifle_premium_1");
		Click("Equip");
		Assert.True(TestWorld.RunUntil(() => Find("Equipped") != null));

		TestWorld.Restart();
		Login();
		Click("Armory");
		Assert.NotNull(Find("Elite Rifle"));
		Assert.NotNull(Find("Equipped"));
	}

	[Fact]
	public void BuyingInTheArmoryChargesTheShownBalanceOrLeadsToTheCashShop()
	{
		GameServer.Account account = Start(a => a.Hard = 40);
		Click("Armory");
		Click("rifle_premium_1");
		Click("Buy");
		Assert.True(TestWorld.RunUntil(() => Find("Equipped") != null && Shown("Gold") == "10"));
		Assert.Equal(10, account.Hard);

		Click("Armour");
		Click("body1");
		Click("body_premium_1");
		Click("Buy");
		Assert.NotNull(Find("Not enough gold"));
		Click("Shop");
		Assert.True(Find("Gold", "Toggle").On);
		Assert.NotNull(Find("Handful of gold"));
		Assert.Equal("10", Shown("Gold"));
		Assert.DoesNotContain("body_premium_1", account.Armors);
	}

	[Fact]
	public void APaidMissionRerollTakesItsPrice()
	{
		GameServer.Account account = Start();
		Click("Play");
		Click("New missions for 5");
		Assert.True(TestWorld.RunUntil(() => account.Quests.Count == 3 && Shown("Gold") == "45"));
		Assert.Equal(45, account.Hard);
	}

	[Fact]
	public void ATakenTeamNameIsRefusedAndAFreeOneMakesTheTeam()
	{
		GameServer.Account account = Start();
		string taken = Session.NewName(), free = Session.NewName();
		lock (TestWorld.Server.Accounts)
			TestWorld.Server.Teams.Add(new GameServer.Team { Id = 1000 + TestWorld.Server.Teams.Count, Name = taken });
		Click("burger");
		Click("Team");
		Click("Create team");
		Click("Team name");
		GUIScreen.Type(taken);
		TestWorld.Frames(2);
		Press("Create team");
		Click("burger");
		Click("Team");
		Click("Create team");
		Assert.True(TestWorld.RunUntil(() => Find("This team name is already used") != null));
		Assert.Null(account.Team);

		Click(taken);
		GUIScreen.Type(free);
		TestWorld.Frames(2);
		Press("Create team");
		Assert.True(TestWorld.RunUntil(() => account.Team != null));
		Assert.Equal(free, account.Team.Name);

		Click("burger");
		Click("Team");
		Assert.True(TestWorld.RunUntil(() => Find(free) != null && Find("My team") != null));
	}

	[Fact]
	public void TheFreeWheelSpinGivesThePrizeTheServerChose()
	{
		GameServer.Account account = Start(a => a.WheelNext = DateTime.UtcNow);
		Assert.True(TestWorld.RunUntil(() => Find("Spin") != null));
		Click("Spin");
		Assert.True(TestWorld.RunUntil(() => Find("Take the reward") != null));
		Click("Take the reward");
		Click("Take");
		Assert.True(account.WheelNext > DateTime.UtcNow.AddHours(23));
		Assert.True(TestWorld.RunUntil(() => Find("Spin") == null && GUIScreen.Controls.Any(c => c.Text != null && c.Text.StartsWith("Free spin in:"))));
		CharacterData data = WebClient.Instance.CharacterData;
		Assert.Equal(account.Soft, data.Currency[CurrencyEnum.Soft]);
		Assert.Equal(account.Hard, data.Currency[CurrencyEnum.Hard]);
	}

	[Fact]
	public void AChatMessageAppearsInTheGlobalChat()
	{
		Start();
		Click("burger");
		Click("Chat");
		GUIScreen.Type("Hello there");
		TestWorld.Frames(2);
		Click("Send");
		Assert.True(TestWorld.RunUntil(() => Find("Hello there", "Label") != null));
	}
}
