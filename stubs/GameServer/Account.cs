// Stands in for the game web server's player store: accounts (keyed by device UID), teams and abuse reports, kept in memory.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public class Account
	{
		public int Id;
		public string Uid;
		public string Nickname;
		public string FacebookId = string.Empty;
		public int Level = 1, Exp, Soft, Hard, Elo, MaxElo, TutorStage;
		public int Games, Wins, Kills, Deaths, Assists, Headshots, MaxStreak;
		public bool Banned;
		public DateTime Created, LastLogin, PremiumUntil, QuestsUpdate, WheelNext;
		public HashSet<string> Weapons = new HashSet<string>();
		public HashSet<string> Armors = new HashSet<string>();
		public Dictionary<string, int> Gears = new Dictionary<string, int>();
		public List<int> Quests = new List<int>();
		/// <summary>Guns tried in a completed trial-gun match and not bought yet: buy_item takes the trial discount for these.</summary>
		public HashSet<int> TrialGuns = new HashSet<int>();
		/// <summary>Tutorial stages whose purchases were already charged and granted.</summary>
		public HashSet<int> TutorialGrants = new HashSet<int>();
		public Team Team;
	}

	public class Team
	{
		public int Id, OwnerId, JoinType, Badge, Elo, Games, Wins;
		/// <summary>Lowest Elo a player needs to join.</summary>
		public int MinimumRank;
		public string Name = string.Empty;
		public string Description = string.Empty;
		public DateTime Created;
		public List<Account> Members = new List<Account>();
		/// <summary>Ranked squad matches already counted (one result per room, whoever posts it first).</summary>
		public HashSet<string> Rooms = new HashSet<string>();
	}

	/// <summary>A player reported from the match results: who reported, whom, in which room.</summary>
	public class Report
	{
		public string Reporter, Name, Room;
		public DateTime Time;
	}
}
