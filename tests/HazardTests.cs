using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A map's hazard as a user meets it: a solo match on the train map (the server's quest for that map),
// and the train passes at the next 30 s step of the round; then the orbital laser map's shot.
public class HazardTests
{
	// The first match asks about blood once.
	static void PlaySolo(bool first)
	{
		TestWorld.StartGame();
		TestWorld.Click("Play");
		TestWorld.Click("icon_1");
		TestWorld.Click("Start");
		if (first) TestWorld.Click("No");
		Assert.True(TestWorld.RunUntil(() => Application.loadedLevelName == "map" && Client.Instance.CurrentRoom != null
			&& Client.Instance.CurrentRoom.GameStatus == GameRoom.GameStatusEnum.Started && Level.Instance != null && Client.Instance.Players.Any(p => p.IsBot && p.Alive && p.AttachedAvatar != null), 20f));
	}

	[Fact]
	public void TheTrainPassesOnTheTrainMap()
	{
		TestWorld.Reset();
		var account = TestWorld.Veteran(a => a.Quests = new List<int> { 23 }); // solo on the train map
		PlaySolo(true);
		Animation train = ((TrainLevel)Level.Instance).trainAnima;
		Assert.False(train.IsPlaying("train_action"));

		// The round's clock runs on real time: the test moves its end 30 s nearer, as if that time had passed.
		typeof(GameRoom).GetProperty("EndTime").SetValue(Client.Instance.CurrentRoom, Client.Instance.CurrentRoom.EndTime.AddSeconds(-30));
		Assert.True(TestWorld.RunUntil(() => train.IsPlaying("train_action"), 5f));

		// Next day's quest, the orbital laser map: its shot (the event the master sends once the console has charged)
		// takes 70% of the durability of a player 6.3 from the middle (all within 3, none from 14) and kills the bots
		// there in one frame, as their spawn protection ends (no fight kills them all at once).
		lock (TestWorld.Server.Accounts) { account.Quests = new List<int> { 24 }; account.QuestsUpdate = DateTime.UtcNow.AddDays(2); }
		TestWorld.Restart();
		PlaySolo(false);
		Assert.IsType<OrbitalLaserLevel>(Level.Instance);
		LocalPlayer me = Client.Instance.Player;
		List<BasePlayer> bots = Client.Instance.Players.Where(p => p.IsBot && p.Alive && p.AttachedAvatar != null).ToList();
		Action place = () =>
		{
			me.AttachedAvatar.transform.position = new Vector3(-6.3f, 0, 0);
			foreach (BasePlayer bot in bots) bot.AttachedAvatar.transform.position = Vector3.zero;
		};
		Client.Instance.SendSpecialEvent(1);
		Assert.True(TestWorld.RunUntil(() => { place(); return me.CurrentArmor.Value < 100; }));
		float left = me.CurrentArmor.Value * me.MaxArmor.Value / 100f + me.CurrentHealth.Value * me.MaxHealth.Value / 100f;
		Assert.InRange(left / me.TotalDurability, 0.25f, 0.35f);
		Assert.True(TestWorld.RunUntil(() => { place(); return bots.All(b => !b.Alive); }));
		Assert.Single(bots.Select(b => ((GamePlayer)b).DieTime).Distinct());
	}
}
