/*
 * Runs a wave-based zombie mission. Init reads tuning values and the character's level to set
 * zombie HP and damage rates and fill the spawn pools; it must run before Service, which reads
 * that table and those pools. On the master client Service spawns zombies from the pools, creates
 * the boss once pools and map are empty, and broadcasts pool counts, deaths and boss HP.
 * UpdateSettings applies such a broadcast, so other clients track the same counts.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using System;
using System.Collections.Generic;
using Photon;
using UnityEngine;
using UniLinq;

internal class ZombieMode : IMode
{
	public enum ZombieModeState
	{
		Init,
		Wave,
		Delay,
		BossAzaza
	}

	public float ZombieDPS
	{
		get;
		private set;
	}

	public float ZombieBossDPS
	{
		get;
		private set;
	}

	public bool IsCompeteMission
	{
		get;
		private set;
	}

	public ZombieModeState State
	{
		get;
		private set;
	}


	public Dictionary<ZombieTypeEnum, float> HpZombie;
	public BotZombie Boss { get; set; }


	float movingTime;
	float bossTime;
	float zSpawnDelay;
	float deathBossTime;
	float deathTime;
	float totalZombieCount;
	float fastZombieCount;
	float fatZombieCount;
	float normalZombieCount;

	float zFastMod;
	float zFatMod;

	int additionalClips;

	int totalZombiePool;
	int fastZombiePool;
	int fatZombiePool;
	float lastSpawnTime;

	public void Init()
	{
		IsCompeteMission = false;

		// These settings are stored as percentages, e.g. 150 becomes a 1.5 multiplier.
		movingTime = NpcManager.Instance.NpcSettings["zombie_moving_time"] / 100.0f;
		zFatMod = NpcManager.Instance.NpcSettings["zombie_fat_hp_mode"] / 100.0f;
		zFastMod = NpcManager.Instance.NpcSettings["zombie_fast_hp_mode"] / 100.0f;
		fatZombieCount = NpcManager.Instance.NpcSettings["zombie_fat_count"];
		fastZombieCount = NpcManager.Instance.NpcSettings["zombie_fast_count"];
		totalZombieCount = NpcManager.Instance.NpcSettings["zombie_count"];
		normalZombieCount = totalZombieCount - fastZombieCount - fatZombieCount;
		bossTime = NpcManager.Instance.NpcSettings["zombie_boss_time"];
		deathTime = NpcManager.Instance.NpcSettings["zombie_death_time"];
		deathBossTime = NpcManager.Instance.NpcSettings["zombie_death_boss_time"];

		additionalClips = (int)NpcManager.Instance.NpcSettings["zombie_additional_clips"];

		zSpawnDelay = 1.0f;
		// Расчет сколько урона надо нанести, чтобы убить зомби
		float level = WebClient.Instance.CharacterData.Level;
		// Grows exponentially with level, e.g. level 10 gives 25 * e^1 ≈ 68.
		float levelDPS = 25f * Mathf.Exp(0.1f * level);
		float zDamage = levelDPS * 3f;
		float allDamage = levelDPS * (Constants.LevelDuration * (1 - movingTime) - bossTime);
		// Divides the damage budget over HP-weighted zombies, e.g. 30 total with 5 fat (mod 2) and
		// 5 fast (mod 0.5) gives 20 + 10 + 2.5 = 32.5 shares.
		float normalHp = allDamage / (normalZombieCount + fatZombieCount * zFatMod + fastZombieCount * zFastMod);

		// Rates that deal zDamage over deathTime or deathBossTime seconds; a zero setting yields
		// float infinity.
		ZombieDPS = zDamage / deathTime;
		ZombieBossDPS = zDamage / deathBossTime;

		HpZombie = new Dictionary<ZombieTypeEnum, float>();
		HpZombie[ZombieTypeEnum.Normal] = normalHp;
		HpZombie[ZombieTypeEnum.Fast]   = normalHp * zFastMod;
		HpZombie[ZombieTypeEnum.Fat]    = normalHp * zFatMod;
		// Boss HP equals bossTime seconds of the level's damage rate.
		HpZombie[ZombieTypeEnum.Boss]   = bossTime * levelDPS;

		for (int i = 0; i < additionalClips; i++)
			Client.Instance.Player.AddClips();

		fatZombiePool = (int)fatZombieCount;
		fastZombiePool = (int)fastZombieCount;
		totalZombiePool = (int)totalZombieCount;
	}

	float TimeLevel
	{
		get
		{
			return Constants.LevelDuration - Client.Instance.CurrentRoom.ElapsedTime;
		}
	}

	private int ZombieCountOnMap
	{
		get
		{
			return Client.Instance.Players.Count(p => p.IsBot);
		}
	}

	public int ZombieDeaths { get; set; }

	public int LeftZombies
	{
		get
		{
			// The extra one counts the boss, e.g. 30 zombies and 30 deaths leave 1; zero is
			// reached only after 31 deaths.
			return (int)totalZombieCount - ZombieDeaths + 1;
		}
	}

	public void Service()
	{
		if (Client.Instance.LocalPlayer.IsMasterClient)
		{
			// The delay shrinks as fewer zombies remain, e.g. elapsed 100, bossTime 20, movingTime
			// 0.25: (100 - 40) * 0.75 * 0.6 = 27, and with 27 left the delay is 1. It is negative
			// while elapsed time is under twice bossTime.
			float spawnTime = (Client.Instance.CurrentRoom.ElapsedTime - bossTime * 2) * (1 - movingTime) * 0.6f;
			zSpawnDelay = spawnTime / LeftZombies;
			if (totalZombiePool > 0 && TimeLevel > lastSpawnTime + zSpawnDelay)
			{
				int aliveCount = Client.Instance.Players.Count(p => !p.IsBot && p.Alive);
				// With no living non-bot player nothing spawns, and the early return also skips
				// the boss check and sync.
				if (aliveCount == 0)
				{
					lastSpawnTime = TimeLevel + zSpawnDelay;
					return;
				}

				// At 15 bots on the map no zombie spawns; control falls through to the boss check
				// and sync.
				if (ZombieCountOnMap < 15)
				{
					ZombieSpawn();
					return;
				}

			}
			// The boss appears once, only after the pools are empty and every zombie is gone.
			if (totalZombiePool == 0 && ZombieCountOnMap == 0 && Boss == null)
			{
				Boss = NpcManager.Instance.CreateZombie(ZombieTypeEnum.Boss, HpZombie[ZombieTypeEnum.Boss]);
			}

			SyncSettings();
		}
		// On other clients ZombieDeaths comes from UpdateSettings, so they reach completion too.
		if (LeftZombies == 0)
			IsCompeteMission = true;
	}

	void ZombieSpawn()
	{
		lastSpawnTime = TimeLevel;
		ZombieTypeEnum type = ZombieTypeEnum.Normal;
		// While normal zombies remain, Range(0, 10) gives 0 to 9, so fat has a 3-in-10 chance;
		// fast is rolled only if fat fails, about 21% overall. After that, fat zombies are drained
		// before fast ones.
		if (totalZombiePool > fatZombiePool + fastZombiePool)
		{
			if (fatZombiePool > 0 && UnityEngine.Random.Range(0, 10) <= 2)
			{
				type = ZombieTypeEnum.Fat;
				fatZombiePool--;
			}
			else if (fastZombiePool > 0 && UnityEngine.Random.Range(0, 10) <= 2)
			{
				type = ZombieTypeEnum.Fast;
				fastZombiePool--;
			}
		}
		else if (fatZombiePool > 0)
		{
			type = ZombieTypeEnum.Fat;
			fatZombiePool--;
		}
		else
		{
			type = ZombieTypeEnum.Fast;
			fastZombiePool--;
		}

		totalZombiePool--;
		// HP scales with the number of real players.
		NpcManager.Instance.CreateZombie(type, HpZombie[type] * Client.Instance.RealPlayerCount);
	}

	public void UpdateSettings(Hashtable props)
	{
		if (props == null)
			return;

		// Keys 1 and 2 must match the layout SyncSettings writes.
		byte i = 1;
		string s = props[i++] as string;
		object hpValue = props[i++];
		if (s == null || !(hpValue is int))
			return;
		int hp = (int)hpValue;

		string[] tokens = s.Split(";".ToArray());
		if (tokens.Length < 4)
			return;

		int total, fat, fast, deaths;
		if (!int.TryParse(tokens[0], out total) ||
			!int.TryParse(tokens[1], out fat) ||
			!int.TryParse(tokens[2], out fast) ||
			!int.TryParse(tokens[3], out deaths))
			return;

		// Overwrites local counts with the master's values.
		totalZombiePool = total;
		fatZombiePool = fat;
		fastZombiePool = fast;
		ZombieDeaths = deaths;

		// Only updates a boss this client already holds; no boss is created here.
		if (Boss != null)
			Boss.CurrentHp = hp;
	}

	public void SyncSettings()
	{
		Hashtable props = new Hashtable();
		byte i = 1;
		// Sends counts as one string, e.g. "12;3;2;18" for total, fat, fast pools and deaths.
		props[i++] = string.Format("{0};{1};{2};{3}", totalZombiePool, fatZombiePool, fastZombiePool, ZombieDeaths);
		props[i++] = (int)(Boss != null ? Boss.CurrentHp : 0);
		PhotonProxy.Instance.SyncNPC(props);
	}
}
