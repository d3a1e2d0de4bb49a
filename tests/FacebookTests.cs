using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The Facebook jobs from the start, with the Facebook stand-in's settings (fb_user_id, fb_friends) set.
public class FacebookTests
{
	static GUIScreen.Control Find(string text)
	{
		return GUIScreen.Controls.FirstOrDefault(c => c.Text == text);
	}

	// An account past the tutorial, logged in to the main menu, whose Facebook user has these friends.
	static GameServer.Account Start(string friends)
	{
		TestWorld.Reset();
		var a = TestWorld.Veteran();
		PlayerPrefs.SetString("fb_user_id", "fb" + a.Id);
		PlayerPrefs.SetString("fb_friends", friends);
		TestWorld.StartGame();
		Assert.True(TestWorld.RunUntil(() => Find("Play") != null && Find("Play").Enabled, 20f));
		return a;
	}

	[Fact]
	public void TheConnectMissionPaysItsRewardOnClientAndServer()
	{
		GameServer.Account account = Start(string.Empty);
		TestWorld.Click("Play");
		TestWorld.Click("icon_facebook");
		TestWorld.Click("Connect");
		Assert.True(TestWorld.RunUntil(() => account.FacebookId == "fb" + account.Id && Find("Connect Facebook") == null));
		Assert.Equal(60, account.Hard);
		Assert.Equal(60, WebClient.Instance.CharacterData.Currency[CurrencyEnum.Hard]);
	}

	[Fact]
	public void TheFriendsTabListsAccountsOfTheFacebookFriends()
	{
		string friend = Session.NewName();
		TestWorld.Reset(); // the server stand-in
		lock (TestWorld.Server.Accounts)
			TestWorld.Server.Accounts[friend] = new GameServer.Account { Id = 5000 + TestWorld.Server.Accounts.Count, Uid = friend, Nickname = friend, FacebookId = "fb" + friend, Level = 5 };
		Start("fb" + friend + ",fb-nobody");
		TestWorld.Click("burger");
		TestWorld.Click("Profile");
		TestWorld.Click("Friends");
		TestWorld.Click("Connect Facebook");
		Assert.True(TestWorld.RunUntil(() => Find("[5] " + friend) != null && Find("Invite friends") != null));
	}
}
