/*
 * Holds game-wide constants and network event codes, plus a few settings derived from Options,
 * WebClient and Client state. The derived properties are recomputed on every read, so they follow
 * later changes to those options.
 */
using System.Collections.Generic;
using UnityEngine;
public class Constants
{
	public static class DoubleKillReportCodes
	{
		public const byte SpeedHack = 1;
	}

	/// <summary>
	/// Event codes are sent as bytes; codes from 100 mark bot events and 200 marks the NPC mode
	/// sync.
	/// </summary>
	public static class UltraKillEventCodes
	{
		public const byte Move = 1;

		public const byte Shoot = 2;

		public const byte DieStat = 3;

		public const byte Respawn = 5;

		public const byte DamageInflicted = 6;

		public const byte DropItem = 7;

		public const byte SpecialEvent = 8;

		public const byte Grenade = 9;

		public const byte BotSpawn = 100;

		public const byte BotPosShoot = 101;

		public const byte BotDie = 102;

		public const byte BotLeave = 103;

		public const byte BotGrenade = 104;

		public const byte SyncNpcMode = 200;
	}

	public static readonly KeyValuePair<int, int>[] Tiers = new KeyValuePair<int, int>[]
	{
		new KeyValuePair<int, int>(1, 3),
		new KeyValuePair<int, int>(4, 6),
		new KeyValuePair<int, int>(7, 12),
		new KeyValuePair<int, int>(13, 18),
		new KeyValuePair<int, int>(19, 24),
		new KeyValuePair<int, int>(24, 30)
	};

	public const string WebServerPublic = "https://ultrakill.game-server.example";

	public const string WebServerTest = "http://ultrakilltest.game-server.example/";

	/// <summary>
	/// Host pinged for each Client.PhotonRegionEnum, by index: the host of the web server setting.
	/// </summary>
	public static string[] serverHostsName
	{
		get
		{
			// new Uri throws UriFormatException when Options.WebServer is not an absolute URI.
			string host = new System.Uri(Options.WebServer).Host;
			string[] hosts = new string[Client.PhotonRegions.Length];
			for (int i = 0; i < hosts.Length; i++)
			{
				hosts[i] = host;
			}
			return hosts;
		}
	}

	public const string photonAppId = "YOUR_PHOTON_APP_ID";

	public const string photonChatAppId = "YOUR_PHOTON_CHAT_APP_ID";

	public const float tickInterval = 0.1f;

	public const float maxPlayerSpeed = 4.8f;

	public const float defaultFuel = 0.36f;

	public const int respawnCooldown = 5;

	public const int respawnCooldownNewLevel = 16;

	public const int maxFreinds = 20;

	public const float berserkPower = 1.5f;

	public const int maxPlayersInRoom = 5;

	public const int maxPlayersInTeamDeathmatch = 6;

	public const int maxPlayersInZombieRoom = 3;

	public const string versionCode = "2.2.1";

	public const int buildVersion = 55;

	/// <summary>
	/// 180 normally, and 30 only when both the test server and short round options are on.
	/// </summary>
	public static int LevelDuration
	{
		get
		{
			if (Options.IsServerTest && Options.IsShortRound)
			{
				return 30;
			}
			return 180;
		}
	}

	public static int Discount
	{
		get;
		set;
	}

	public static int OpenRoomTime
	{
		get
		{
			// With the defaults this is 180 - 30 = 150; in a short test round it is 30 - 30 = 0.
			return Constants.LevelDuration - Constants.LockRoomTime;
		}
	}

	public static int SocialAttachReward
	{
		get;
		set;
	}

	public static float DiscountMultiplier
	{
		get
		{
			// Discount is a percent clamped to 0..100: 25 gives 0.75, 150 gives 0, and a negative
			// discount gives 1.
			return 1f - Mathf.Clamp01((float)Constants.Discount / 100f);
		}
	}

	public static int protocolVersion
	{
		get
		{
			// Base 18, plus 1000 when the character data is flagged as a cheater and 10000 on the
			// test server; both together give 11018.
			int num = 18;
			if (WebClient.Instance.CharacterData.IsCheater)
			{
				num += 1000;
			}
			if (Options.IsServerTest)
			{
				num += 10000;
			}
			return num;
		}
	}

	public static string PacketName
	{
		get
		{
			return "com.talritec.ultrakillgp";
		}
	}

	/// <summary>
	/// Mutable statics, unlike the consts above, so they can be changed at run time.
	/// </summary>
	public static int LockRoomTime = 30;

	public static int CollectInterval = 10;

	public static int RankedAvgDelta = 3;

	public static int TimeFindRankedTeam = 20;

	public static int secretKey = 0;

	public static string hash1 = string.Empty;

	public static string hash4 = string.Empty;
}
