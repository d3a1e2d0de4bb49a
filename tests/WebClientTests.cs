using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Drives the login's web calls as LoginGui does: PluginManager.Init makes the persistent objects
// (WebClient among them), then the catalogue, the login, the registration and the player's data.
static class Session
{
	public static void Start()
	{
		TestWorld.Reset();
		PluginManager.Init();
		L.Init(Options.Language.ToString());
		bool? stuff = null;
		WebClient.Instance.StartCoroutine(WebClient.RequestStuff(ok => stuff = ok));
		Assert.True(TestWorld.RunUntil(() => stuff.HasValue) && stuff.Value);
	}

	public static string NewName()
	{
		return "P" + Guid.NewGuid().ToString("N").Substring(0, 8);
	}

	public static int CheckName(string name)
	{
		int? result = null;
		WebClient.Instance.StartCoroutine(WebClient.CheckNickname(name, r => result = r));
		Assert.True(TestWorld.RunUntil(() => result.HasValue));
		return result.Value;
	}

	public static RequestStatusEnum Register(string name)
	{
		RequestStatusEnum? result = null;
		WebClient.Instance.StartCoroutine(WebClient.Register(name, r => result = r));
		Assert.True(TestWorld.RunUntil(() => result.HasValue));
		return result.Value;
	}

	public static int Login()
	{
		int? result = null;
		WebClient.Instance.StartCoroutine(WebClient.Login(r => result = r));
		Assert.True(TestWorld.RunUntil(() => result.HasValue));
		return result.Value;
	}

	public static bool RequestData()
	{
		bool? result = null;
		WebClient.RequestData(ok => result = ok);
		Assert.True(TestWorld.RunUntil(() => result.HasValue));
		return result.Value;
	}

	// The main menu's managers, as the char scene starts them (its own objects are not built here).
	public static CharacterData EnterChar()
	{
		CharacterData data = NewPlayer();
		GUIPlus.InitFonts();
		GUIManager.Init();
		MissionManager.Instance.Start();
		return data;
	}

	// A new device registers under a fresh name and logs in with its data loaded.
	public static CharacterData NewPlayer()
	{
		Start();
		Assert.Equal(RequestStatusEnum.Ok, Register(NewName()));
		Assert.Equal(0, Login());
		Assert.True(RequestData());
		return WebClient.Instance.CharacterData;
	}
}

// Issue 8: the client's own WebClient calls against the in-process game server stand-in.
public class WebClientTests
{
	[Fact]
	public void RegistrationRefusesATakenNameAndTakesAFreeOne()
	{
		string taken = Session.NewPlayer().Name;
		Session.Start(); // another device

		Assert.Equal(2, Session.CheckName(taken));
		Assert.NotEqual(RequestStatusEnum.Ok, Session.Register(taken));
		string free = Session.NewName();
		Assert.Equal(0, Session.CheckName(free));
		Assert.Equal(RequestStatusEnum.Ok, Session.Register(free));
	}

	[Fact]
	public void AnUnknownDeviceIsSentToRegistrationAndAKnownOneGetsItsAccount()
	{
		Session.Start();
		Assert.Equal(1, Session.Login());
		string name = Session.NewName();
		Session.Register(name);

		Assert.Equal(0, Session.Login());
		Assert.NotEqual(string.Empty, WebClient.session);
		Assert.True(Session.RequestData());
		Assert.Equal(name, WebClient.Instance.CharacterData.Name);
	}
}

public class WebClientBuyTests
{
	static bool? Buy(InventoryItem item)
	{
		bool? result = null;
		WebClient.BuyItem(item, ok => result = ok);
		Assert.True(TestWorld.RunUntil(() => result.HasValue));
		return result;
	}

	[Fact]
	public void BuyingChargesTheBalanceOnlyWhenItCovers()
	{
		CharacterData data = Session.EnterChar();
		int hard = data.Currency[CurrencyEnum.Hard];
		Gun gun = StuffManager.Instance.GetGun("rifle_premium_1");
		PremiumItem premium = StuffManager.Instance.Premiums.First(p => p.Key == "premium_3");

		Assert.True(Buy(gun));
		Assert.Equal(hard - gun.ActualPrice, data.Currency[CurrencyEnum.Hard]);
		Assert.True(data.IsItemPurhcased(gun));
		Assert.False(Buy(premium));
		Assert.Equal(hard - gun.ActualPrice, data.Currency[CurrencyEnum.Hard]);

		Assert.True(Session.RequestData());
		Assert.Equal(hard - gun.ActualPrice, WebClient.Instance.CharacterData.Currency[CurrencyEnum.Hard]);
	}
}

public class WebClientMatchTests
{
	[Fact]
	public void AWonMatchsResultsAddTheWinRewardOnClientAndServer()
	{
		CharacterData data = Session.EnterChar();
		Client.Init(Client.PhotonRegionEnum.Europe, "app", "18");
		int soft = data.Currency[CurrencyEnum.Soft], exp = data.Exp;
		Mission solo = StuffManager.Instance.Missions.First(m => m.Type == MissionEnum.Solo);
		SendInfoData me = new SendInfoData { player = data.Name, kills = 3, reports = new System.Collections.Generic.List<int>() };
		SendInfoData bot = new SendInfoData { player = "bot", isBot = true, reports = new System.Collections.Generic.List<int>() };

		WebClient.SendStatistics("room1", true, true, false, solo.Id, me, new[] { bot }, new SendInfoData[0]);
		Assert.True(TestWorld.RunUntil(() => data.Currency[CurrencyEnum.Soft] != soft));

		Assert.Equal(soft + 100, data.Currency[CurrencyEnum.Soft]); // win_reward_soft of the server's settings
		Assert.Equal(exp + 100, data.Exp);
		Assert.True(Session.RequestData());
		Assert.Equal(soft + 100, WebClient.Instance.CharacterData.Currency[CurrencyEnum.Soft]);
	}
}
