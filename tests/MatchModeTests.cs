using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Matches of each mode as a user starts them (a mission chosen through the server's quests), then
// the mode's own job: the player's kill, capture's results, a zombie wave.
public class MatchModeTests
{
	static GameServer.Account StartMatch(int quest, MissionEnum type)
	{
		TestWorld.Reset();
		var account = TestWorld.Veteran(a => a.Quests = new List<int> { quest });
		TestWorld.StartGame();
		TestWorld.Click("Play");
		TestWorld.Click("icon_" + (int)type);
		TestWorld.Click("Start");
		TestWorld.Click("No");
		Assert.True(TestWorld.RunUntil(() => Client.Instance.CurrentRoom != null && Client.Instance.CurrentRoom.GameStatus == GameRoom.GameStatusEnum.Started
			&& Client.Instance.Player.AttachedAvatar != null, 20f));
		return account;
	}

	static void EndRound(GameServer.Account account)
	{
		typeof(GameRoom).GetProperty("EndTime").SetValue(Client.Instance.CurrentRoom, DateTime.UtcNow);
		Assert.True(TestWorld.RunUntil(() => GUIScreen.Controls.Any(c => c.Text == "Leave") && account.Games == 1, 15f));
	}

	[Fact]
	public void ThePlayersHitKillsABotAndTheResultCountsIt()
	{
		var account = StartMatch(1, MissionEnum.Solo);
		Assert.True(TestWorld.RunUntil(() => Client.Instance.GamePlayers.Any(p => p.IsBot && p.Alive)));
		// What a bullet of the player's does on hitting a bot.
		Client.Instance.GamePlayers.First(p => p.IsBot && p.Alive).TakeDamage(Client.Instance.Player, 10000, BattleTextTypeEnum.Rifle, false, Vector3.right);
		Assert.True(TestWorld.RunUntil(() => Client.Instance.Player.GetCustomProperty<int>("Frags") == 1));
		// A hand-grenade gun's shot flies on its fuse instead of going off at the muzzle.
		var info = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Weapons/launcher1/prefab"))).GetComponent<GunPrefabInfo>();
		info.BulletId = 100;
		StuffManager.Instance.Grenade.Shoot(Client.Instance.Player.Position + Vector2.up * 20, Vector2.up, Client.Instance.Player, info);
		TestWorld.Frames(5);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<GrenadeChage>(), g => g.Visible && g.timeElapsed > 2);
		EndRound(account);
		Assert.Equal(1, account.Kills);
	}

	[Fact]
	public void CaptureEndsWithItsTeamRows()
	{
		var errors = new StringWriter();
		TextWriter stderr = Console.Error;
		var account = StartMatch(3, MissionEnum.Capture);
		Console.SetError(errors);
		try { EndRound(account); }
		finally { Console.SetError(stderr); }
		Assert.Contains(GUIScreen.Controls, c => c.Text == L._("team_blue"));
		Assert.DoesNotContain("Exception", errors.ToString());
	}

	[Fact]
	public void AZombieWaveSpawnsAndHits()
	{
		var errors = new StringWriter();
		TextWriter stderr = Console.Error;
		Console.SetError(errors);
		try
		{
			var account = StartMatch(5, MissionEnum.Zombie);
			Assert.True(TestWorld.RunUntil(() => Client.Instance.Players.OfType<ZombiePlayer>().Any(z => z.AttachedAvatar != null), 20f));
			var mode = (ZombieMode)NpcManager.Instance.NpcMode;
			// A zombie reaches the player and hits: armour goes down. The player's shots fell it where it stands.
			Assert.True(TestWorld.RunUntil(() => Client.Instance.Player.CurrentArmor.Value < 100, 60f));
			Assert.True(ShootDown(Client.Instance.Players.OfType<ZombiePlayer>().Where(z => z.Alive).OrderBy(z => Vector2.Distance(z.Position, Client.Instance.Player.Position)).First()));

			// The round's last minute, as if that time had passed: the zombies left come at once (each felled as a hit
			// of the player's does it), then the boss, shot down: no zombie is left and the mission is complete.
			typeof(GameRoom).GetProperty("EndTime").SetValue(Client.Instance.CurrentRoom, DateTime.UtcNow.AddSeconds(59));
			Assert.True(TestWorld.RunUntil(() =>
			{
				if (mode.Boss == null)
					foreach (var z in Client.Instance.Players.OfType<ZombiePlayer>().Where(z => z.Alive).ToList())
						z.TakeDamage(Client.Instance.Player, 10000, BattleTextTypeEnum.Rifle, false, Vector3.right);
				return mode.Boss != null && mode.Boss.LocalPlayer.Alive;
			}, 30f));
			Assert.True(ShootDown((ZombiePlayer)mode.Boss.LocalPlayer));
			Assert.True(TestWorld.RunUntil(() => GUIScreen.Controls.Any(c => c.Text == L._("mission_complete")) && account.Games == 1, 15f));
			Assert.Equal(0, mode.LeftZombies);
			// The won match counts once in the profile's games and once in its wins.
			Assert.Equal(1, WebClient.Instance.CharacterData.ProfileInfo.Games);
			Assert.Equal(1, WebClient.Instance.CharacterData.ProfileInfo.Wins);
			Assert.DoesNotContain(5, account.Quests);
		}
		finally { Console.SetError(stderr); }
		Assert.DoesNotContain("Exception", errors.ToString());
	}

	// Holds the aim stick (it fires) toward the zombie's side until it falls.
	static bool ShootDown(ZombiePlayer zombie)
	{
		return TestWorld.RunUntil(() =>
		{
			if (Input.touchCount == 0)
				GUIScreen.Touch(new Vector2(960, 504), new Vector2(zombie.AttachedAvatar.transform.position.x < Soul.Instance.transform.position.x ? 888 : 1032, 504), 1f);
			return !zombie.Alive;
		}, 30f);
	}
}
