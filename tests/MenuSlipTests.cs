using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Menu slips as a user meets them on an account past the tutorial: the team ladder, the popups after a match, the rate window.
public class MenuSlipTests
{
	static GUIScreen.Control Find(string text)
	{
		return GUIScreen.Controls.FirstOrDefault(c => c.Text == text);
	}

	GameServer.Account Start(Action<GameServer.Account> setup)
	{
		TestWorld.Reset();
		var a = TestWorld.Veteran(x => { x.MaxElo = 1000; x.Quests = new List<int> { 1, 4, 7 }; setup(x); });
		TestWorld.StartGame();
		// A start may open an offer over the main menu: Escape closes it.
		Assert.True(TestWorld.RunUntil(() => Find("Play") != null && Find("Play").Enabled || Application.loadedLevelName == "char" && GUIManager.Instance.WindowMessage != null, 20f));
		for (int i = 0; i < 3 && GUIManager.Instance.WindowMessage != null; i++) Escape();
		return a;
	}

	// Plays the mission of that pin to its end (the room's end moved to now) and leaves back to the main menu.
	static void PlayMatch(string pin, Action beforeEnd = null)
	{
		TestWorld.Click("Play");
		TestWorld.Click(pin);
		TestWorld.Click("Start");
		TestWorld.Click("No");
		Assert.True(TestWorld.RunUntil(() => Application.loadedLevelName == "map" && Client.Instance.CurrentRoom != null
			&& Client.Instance.CurrentRoom.GameStatus == GameRoom.GameStatusEnum.Started && Client.Instance.GamePlayers.Count > 1, 20f));
		if (beforeEnd != null) beforeEnd();
		typeof(GameRoom).GetProperty("EndTime").SetValue(Client.Instance.CurrentRoom, DateTime.UtcNow);
		TestWorld.Click("Leave");
		Assert.True(TestWorld.RunUntil(() => Application.loadedLevelName == "char" && CharScene.Instance != null, 20f));
	}

	// The popups in the order they show, each closed with Escape; the offer bundle's countdown.
	static List<Window> Popups(out DateTime? offerEnds)
	{
		var seen = new List<Window>();
		offerEnds = null;
		while (seen.Count < 8 && TestWorld.RunUntil(() => GUIManager.Instance.WindowMessage != null, 5f))
		{
			seen.Add(GUIManager.Instance.WindowMessage);
			if (seen.Last() is BundleWindow) offerEnds = ((BundleWindow)seen.Last()).TimePressing;
			Escape();
		}
		return seen;
	}

	static void Escape()
	{
		Window open = GUIManager.Instance.WindowMessage;
		TestWorld.Key(KeyCode.Escape, () => GUIManager.Instance.WindowMessage != open);
	}

	[Fact]
	public void AnOwnTeamOutsideTheTopTenIsPinnedWithItsPlace()
	{
		string own = Session.NewName();
		Start(a =>
		{
			lock (TestWorld.Server.Accounts)
			{
				for (int i = 0; i < 11; i++)
					TestWorld.Server.Teams.Add(new GameServer.Team { Id = 5000 + TestWorld.Server.Teams.Count, Name = Session.NewName(), Elo = 9000 - i });
				a.Team = new GameServer.Team { Id = 5000 + TestWorld.Server.Teams.Count, Name = own, Elo = 8000, OwnerId = a.Id };
				a.Team.Members.Add(a);
				TestWorld.Server.Teams.Add(a.Team);
			}
		});
		TestWorld.Click("Teams");
		Assert.True(TestWorld.RunUntil(() => Find(own) != null));
		var list = GUIScreen.Controls;
		Assert.Equal("12", list[list.IndexOf(Find(own)) - 1].Text);
	}

	[Fact]
	public void AfterAMatchIntoANewLeagueEachPopupShowsOnceInTurn()
	{
		// A lost match last: the day's new missions bring a trial gun (the pin icon_16).
		Start(a => { a.Exp = 990; a.Elo = 1300; PlayerPrefs.SetString("combat_serial", "0"); });
		PlayMatch("icon_16");
		DateTime? offerEnds;
		var popups = Popups(out offerEnds);
		Assert.Equal(new[] { typeof(NewLeagueWindow), typeof(TrialWindow), typeof(NewLevelWindow), typeof(BundleWindow) }, popups.Select(w => w.GetType()));
		Assert.True(offerEnds > DateTime.UtcNow);
	}

	[Fact]
	public void AWonMatchAtLevelThreeAsksToRateTheGame()
	{
		Start(a => a.Level = 3);
		PlayMatch("icon_1", () =>
		{
			GamePlayer bot = Client.Instance.GamePlayers.First(p => p != Client.Instance.Player);
			Client.Instance.Player.CalcKillStat(bot, BattleTextTypeEnum.Rifle, false);
		});
		DateTime? offerEnds;
		// Escape and the back button close it for the day, as "later" does; Rate (a later day) closes it for good.
		Assert.Single(Popups(out offerEnds), w => w is VoteWindow);
		PlayerPrefs.DeleteKey("rategame_later");
		GUIManager.Instance.CheckEventQueue();
		TestWorld.Click("burger_back");
		Assert.Null(GUIManager.Instance.WindowMessage);
		Assert.Equal(DateTime.Now.Day, PlayerPrefs.GetInt("rategame_later"));
		PlayerPrefs.DeleteKey("rategame_later");
		GUIManager.Instance.CheckEventQueue();
		TestWorld.Click("Rate");
		Assert.Null(GUIManager.Instance.WindowMessage);
		Assert.Equal(1, PlayerPrefs.GetInt("rategame"));
	}
}
