using System;
using System.Linq;
using UnityEngine;
using Xunit;

// A map's hazard as a user meets it: a solo match on the train map (the server's quest for that map),
// and the train passes at the next 30 s step of the round.
public class HazardTests
{
	[Fact]
	public void TheTrainPassesOnTheTrainMap()
	{
		TestWorld.Reset();
		TestWorld.Veteran(a => a.Quests = new System.Collections.Generic.List<int> { 23 }); // solo on the train map
		TestWorld.StartGame();
		TestWorld.Click("Play");
		TestWorld.Click("icon_1");
		TestWorld.Click("Start");
		TestWorld.Click("No");
		Assert.True(TestWorld.RunUntil(() => Application.loadedLevelName == "map" && Client.Instance.CurrentRoom != null
			&& Client.Instance.CurrentRoom.GameStatus == GameRoom.GameStatusEnum.Started && Level.Instance is TrainLevel, 20f));
		Animation train = ((TrainLevel)Level.Instance).trainAnima;
		Assert.False(train.IsPlaying("train_action"));

		// The round's clock runs on real time: the test moves its end 30 s nearer, as if that time had passed.
		typeof(GameRoom).GetProperty("EndTime").SetValue(Client.Instance.CurrentRoom, Client.Instance.CurrentRoom.EndTime.AddSeconds(-30));
		Assert.True(TestWorld.RunUntil(() => train.IsPlaying("train_action"), 5f));
	}
}
