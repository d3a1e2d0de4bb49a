using System;
using System.IO;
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

	// The control's own button under a text another control shares (tabs and buttons of the same name).
	static void Press(string text)
	{
		TestWorld.Touch(c => c.Text == text && c.Kind == "Button");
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
		var a = TestWorld.Veteran(setup);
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
		// Level 3 for the sale banner's shotgun, its welcome offer shown on an earlier start.
		Start(a =>
		{
			a.Level = 3;
			a.Weapons.Add("rifle_premium_1");
			a.Gears["premium_grenade"] = 3;
			PlayerPrefs.SetString("equiped_gear_0", "premium_grenade");
			PlayerPrefs.SetString("present_offer_1", "0");
		});
		// In by the sale banner, the Gear tab keeps the equipped gear.
		TestWorld.Click("Shotgun sale");
		TestWorld.Click("Gear");
		Assert.True(TestWorld.RunUntil(() => GUIScreen.Controls.Any(c => c.Texture == "active_slot")));
		Assert.Equal("premium_grenade", GUIManager.Instance.Inventory.Gears[GearItem.SlotEnum.Grenades].Key);
		TestWorld.Key(KeyCode.Escape, () => GUIManager.Instance.window == GUIManager.WindowEnum.MainMenu);
		TestWorld.Click("Armory");
		TestWorld.Click("rifle_premium_1");
		TestWorld.Click("Equip");
		Assert.True(TestWorld.RunUntil(() => Find("Equipped") != null));

		TestWorld.Restart();
		Login();
		TestWorld.Click("Armory");
		Assert.NotNull(Find("Elite Rifle"));
		Assert.NotNull(Find("Equipped"));
	}

	// A new level's armour piece: its window's shop button opens the Armory on the Armour tab, and the Weapons tab
	// then shows its weapon types and lists without an error.
	[Fact]
	public void TheArmoryOpenedOnANewLevelsArmourShowsTheWeaponsTab()
	{
		TestWorld.Reset();
		TestWorld.Veteran(a =>
		{
			a.Level = 3;
			PlayerPrefs.SetString("unlocked_armors", "body2");
			PlayerPrefs.SetString("present_offer_1", "0");
		});
		TestWorld.StartGame();
		TestWorld.Click("Go to the shop");
		Assert.True(TestWorld.RunUntil(() => Find("Vest") != null));
		var errors = new StringWriter();
		TextWriter stderr = Console.Error;
		Console.SetError(errors);
		try
		{
			TestWorld.Click("Weapons");
			Assert.True(TestWorld.RunUntil(() => GUIScreen.Controls.Any(c => c.Texture == "launcher")));
		}
		finally { Console.SetError(stderr); }
		Assert.DoesNotContain("Exception", errors.ToString());
	}

	[Fact]
	public void BuyingInTheArmoryChargesTheShownBalanceOrLeadsToTheCashShop()
	{
		GameServer.Account account = Start(a => a.Hard = 40);
		TestWorld.Click("Armory");
		TestWorld.Click("rifle_premium_1");
		TestWorld.Click("Buy");
		Assert.True(TestWorld.RunUntil(() => Find("Equipped") != null && Shown("Gold") == "10"));
		Assert.Equal(10, account.Hard);

		TestWorld.Click("Armour");
		TestWorld.Click("body1");
		TestWorld.Click("body_premium_1");
		TestWorld.Click("Buy");
		Assert.NotNull(Find("Not enough gold"));
		TestWorld.Click("Shop");
		Assert.True(Find("Gold", "Toggle").On);
		Assert.NotNull(Find("Handful of gold"));
		Assert.Equal("10", Shown("Gold"));
		Assert.DoesNotContain("body_premium_1", account.Armors);
	}

	[Fact]
	public void APaidMissionRerollTakesItsPrice()
	{
		GameServer.Account account = Start();
		TestWorld.Click("Play");
		TestWorld.Click("New missions for 5");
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
		TestWorld.Click("burger");
		TestWorld.Click("Team");
		TestWorld.Click("Create team");
		TestWorld.Click("Team name");
		TestWorld.Type(taken);
		Press("Create team");
		TestWorld.Click("burger");
		TestWorld.Click("Team");
		TestWorld.Touch(c => c.Text == "Create team" && c.Kind == "Toolbar"); // the tab, not the form's button
		Assert.True(TestWorld.RunUntil(() => Find("This team name is already used") != null));
		Assert.Null(account.Team);

		TestWorld.Click(taken);
		TestWorld.Type(free);
		Press("Create team");
		Assert.True(TestWorld.RunUntil(() => account.Team != null));
		Assert.Equal(free, account.Team.Name);

		// Reopened before the team has loaded, the screen opens on the league tab, as for a user: open My team.
		TestWorld.Click("burger");
		TestWorld.Click("Team");
		TestWorld.Touch(c => c.Text == "My team" && c.Kind == "Toolbar");
		Assert.True(TestWorld.RunUntil(() => Find(free) != null));
	}

	[Fact]
	public void TheFreeWheelSpinGivesThePrizeTheServerChose()
	{
		GameServer.Account account = Start(a => a.WheelNext = DateTime.UtcNow);
		Assert.True(TestWorld.RunUntil(() => Find("Spin") != null));
		TestWorld.Click("Spin");
		Assert.True(TestWorld.RunUntil(() => Find("Take the reward") != null));
		TestWorld.Click("Take the reward");
		TestWorld.Click("Take");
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
		TestWorld.Click("burger");
		TestWorld.Click("Chat");
		TestWorld.Type("Hello there");
		TestWorld.Click("Send");
		Assert.True(TestWorld.RunUntil(() => Find("Hello there", "Label") != null));
	}

	[Fact]
	public void ACashShopSaleChargesItsGoldAndGivesItsContents()
	{
		GameServer.Account account = Start();
		TestWorld.Click("cash_button");
		Assert.True(Find("Sales", "Toggle").On);
		TestWorld.Click("Buy"); // the starter pack: 40 gold for a vest, ammo and 500 coins
		Assert.True(TestWorld.RunUntil(() => Shown("Gold") == "10" && Shown("Coins") == "1000"));
		Assert.Equal(10, account.Hard);
		Assert.Contains("body_premium_1", account.Armors);
		Assert.Equal(3, account.Gears["premium_ammo"]);
	}

	[Fact]
	public void PremiumDaysFromTheCashShopMakeAPremiumAccount()
	{
		GameServer.Account account = Start();
		TestWorld.Click("cash_button");
		TestWorld.Click("Premium");
		TestWorld.Click("Buy"); // the first: one day for 10 gold
		Assert.True(TestWorld.RunUntil(() => Find("Premium: 1 days") != null && Shown("Gold") == "40"));
		Assert.Equal(40, account.Hard);
		Assert.True(account.PremiumUntil > DateTime.UtcNow.AddHours(23));
	}

	// The store answers unpaid; even a receipt it called paid grants nothing unless the game server verifies it.
	[Fact]
	public void AnInAppPurchaseEndsUnpaidWithNothingGranted()
	{
		CharacterData data = Session.NewPlayer();
		int hard = data.Currency[CurrencyEnum.Hard];
		IapInfo pack = StuffManager.Instance.Iaps.First(i => i is IapCurrency);
		bool granted = false;

		IAPManager.Instance.PurchaseItem(pack, true, () => granted = true);
		TestWorld.Frames(5);
		Assert.False(IAPManager.Instance.isWaitResult);
		IAP.PayNextPurchaseForTest("receipt", "signature");
		IAPManager.Instance.PurchaseItem(pack, true, () => granted = true);
		TestWorld.RunUntil(() => false, 1f); // the server's refusal (its error box needs the char scene's GUIManager)

		Assert.False(granted);
		Assert.True(Session.RequestData());
		Assert.Equal(hard, WebClient.Instance.CharacterData.Currency[CurrencyEnum.Hard]);
	}

	[Fact]
	public void TheProfileShowsOwnStatsAndALadderRowOpensAnotherPlayersCard()
	{
		Start(a =>
		{
			a.Games = 3;
			a.Kills = 9;
			a.Elo = 1234; // the league's rows are the nearest in Elo, past the other tests' accounts
			lock (TestWorld.Server.Accounts)
				TestWorld.Server.Accounts["rival"] = new GameServer.Account { Id = 900, Uid = "rival", Nickname = "Rival", Level = 5, Elo = 1234, Games = 7, Wins = 4, Kills = 33 };
		});
		TestWorld.Click("burger");
		TestWorld.Click("Profile");
		Assert.True(TestWorld.RunUntil(() => Find("Games") != null));
		Assert.NotNull(Find("9")); // kills

		TestWorld.Click("My league");
		Assert.True(TestWorld.RunUntil(() => Find("[5] Rival") != null));
		TestWorld.Touch(c => c.Text == "[5] Rival");
		TestWorld.Click("Profile");
		Assert.True(TestWorld.RunUntil(() => Find("Level 5") != null && Find("57.1%") != null && Find("33") != null));
	}

	[Fact]
	public void ThePrivacyPolicyAndTheTermsOpenFromTheSideMenu()
	{
		Start();
		TestWorld.Click("burger");
		TestWorld.Click("Privacy policy");
		Assert.True(TestWorld.RunUntil(() => Find("Privacy policy", "Label") != null && Find("No other personal data is collected.") != null));
		Assert.True(TestWorld.RunUntil(() => !GUIManager.Instance.dropMenu.IsOpen)); // else Escape would close it
		TestWorld.Key(KeyCode.Escape, () => Find("Privacy policy", "Label") == null);
		TestWorld.Click("burger");
		TestWorld.Click("Terms of use");
		Assert.True(TestWorld.RunUntil(() => Find("Terms of use", "Label") != null && Find("Accounts that break these terms may be banned.") != null));
	}

	[Fact]
	public void EscapeOnTheMainMenuAsksAndOkQuits()
	{
		Start();
		TestWorld.Key(KeyCode.Escape, () => Find("Quit the game?") != null);
		TestWorld.Click("OK");
		Assert.True(PlayerLoop.QuitRequested);
	}
}
