/*
 * Wraps the game server's HTTP API in a Unity MonoBehaviour that other code reaches through static
 * methods. Each public method builds a WWWForm or a raw XML byte body, then starts a coroutine on
 * the shared instance that posts it to Options.WebServer plus an endpoint path. The common Request
 * coroutine sends the session cookie, retries once on a transport error and parses the root
 * "result" element. It reports through an XmlNode callback first and a bool success callback
 * second. Reply handlers write into this object's lists and clock offset, into CharacterData and
 * into other singletons. Awake must have run before any call that goes through the static
 * instance, and Login supplies the session that later requests send.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

internal class WebClient : MonoBehaviour
{
	/// <summary>
	/// Sent as the "sessionid" cookie on every Request; it stays empty until a Login reply carries
	/// a "session" element, and CheckNickname and Register never send it.
	/// </summary>
	public static string session = string.Empty;
	
	/// <summary>
	/// Assigned in Awake, so if several components wake, the last one is the target of all static
	/// calls.
	/// </summary>
	private static WebClient instance;
	/// <summary>
	/// Local DateTime.Now of the last SendStatistics attempt, blocked ones included; it drives the
	/// 30-second throttle there.
	/// </summary>
	private static DateTime? prevGameDataSend;

	/// <summary>
	/// A single flag rather than a count: each Request sets it when it starts and clears it when it
	/// finishes, whichever request that is.
	/// </summary>
	public bool RequestInProgress;

	/// <summary>
	/// Ping target for each Client.PhotonRegionEnum, by index.
	/// </summary>
	public string[] Hosts { get { return Constants.serverHostsName; } }

	public static WebClient Instance { get { return instance; } }
	/// <summary>
	/// Created by RequestData on the first successful reply if still null; later replies reload the
	/// same object.
	/// </summary>
	public CharacterData CharacterData { get; set; }
	/// <summary>
	/// Estimated server clock minus local UTC clock, set by RequestData; it is zero until that
	/// reply arrives.
	/// </summary>
	public TimeSpan ServerDeltaTime { get; private set; }
	/// <summary>
	/// With a delta of +5 s and a local UTC time of 12:00:00, this returns 12:00:05.
	/// </summary>
	public DateTime ServerTime { get { return DateTime.UtcNow + ServerDeltaTime; } }
	public List<AccountInfo> LadderSolo { get; private set; }
	public List<AccountInfo> TopPlayers { get; private set; }
	public List<TeamInfo> LadderTeam { get; private set; }
	public List<TeamInfo> RecommendetTeams { get; set; }
	public List<TeamInfo> TopTeams { get; set; }
	public List<TeamInfo> SearchTeams { get; set; }
	/// <summary>
	/// Filled from the Login reply's "action_hash" element.
	/// </summary>
	public string Hash { get; set; }

	/// <summary>
	/// Maps an endpoint path to a base error code for GUIManager.ErrorMessage. Request adds the
	/// server status to it on a non-Ok reply, so "/api/buy_item" with status 3 shows 403. Paths not
	/// listed, such as "/api/get_teams", fall back to 12.
	/// </summary>
	static int GetErrorCode(string ulr)
	{
		switch(ulr)
		{
			case "/api/get_stuff":			return 100;
			case "/api/ladder":				return 200;
			case "/api/quest_done":			return 300;
			case "/api/buy_item":			return 400;
			case "/api/use_gear":			return 500;
			case "/api/tutor_stage_complete": return 600;
			case "/api/buy_sale":			return 700;
			case "/api/iap":				return 800;
			case "/api/login":				return 900;
			case "/api/get_user_data":		return 1000;
			case "/api/post_data":			return 1100;
			case "/api/get_locale":			return 1200;
			case "/api/abuse":				return 1300;
			case "/api/post_log":			return 1400;
			case "/api/attach_facebook":	return 1500;
			case "/api/get_team_info":		return 1600;
			default:						return 12;
		}
	}

	/// <summary>
	/// The lists start empty so UI code can read them before any ladder or team reply arrives.
	/// </summary>
	void Awake()
	{
		instance = this;
		LadderSolo = new List<AccountInfo>();
		TopPlayers = new List<AccountInfo>();
		LadderTeam = new List<TeamInfo>();
		TopTeams = new List<TeamInfo>();
		RecommendetTeams = new List<TeamInfo>();
		SearchTeams = new List<TeamInfo>();
	}
	#region stuff

	/// <summary>
	/// Returns a coroutine so the caller can yield until the reply is handled. StuffManager.Init
	/// receives the parsed node, or null on failure.
	/// </summary>
	public static IEnumerator RequestStuff(Action<bool> callback)
	{
		yield return instance.StartCoroutine(Request(false, "/api/get_stuff", null, callback, StuffManager.Init));
	}

	#endregion

	#region ladder
	/// <summary>
	/// Not marked important, so a failure is only logged and the ladder lists keep their previous
	/// contents.
	/// </summary>
	public static void RequestLadder()
	{
		instance.StartCoroutine(Request(false, "/api/ladder", null, null, instance.LoadLadder));
	}

	/// <summary>
	/// Returns without changes if the reply or any link of CharacterData.ProfileInfo.Rating is
	/// missing. Otherwise it loads the top list, then the team ladder, then the player's own
	/// rating, then ranks the personal neighbourhood together with the player.
	/// </summary>
	void LoadLadder(XmlNode node)
	{
		if(node == null)
			return;

		if(CharacterData == null)
		{
			Debug.LogError("[LoadLadder] CharacterData is null");
			return;
		}

		if(CharacterData.ProfileInfo == null)
		{
			Debug.LogError("[LoadLadder] CharacterData.ProfileInfo is null");
			return;
		}

		if(CharacterData.ProfileInfo.Rating == null)
		{
			Debug.LogError("[LoadLadder] CharacterData.ProfileInfo.Rating is null");
			return;
		}

		if(node["top"] != null)
		{
			LoadTop(node["top"]);
		}
		if(node["team"] != null)
		{
			// A new list replaces the old one, so references handed out earlier keep the previous
			// contents.
			LadderTeam = new List<TeamInfo>();
			foreach(XmlNode item in ((XmlNode)node["team"]).ChildNodes)
			{
				TeamInfo team = new TeamInfo();
				team.Id = Helper.GetAttrInt(item, "id", 0);
				team.Badge = Helper.GetAttrInt(item, "badge", 0);
				team.Rating.Elo = Helper.GetAttrFloat(item, "elo");
				team.Name = Helper.GetAttrStr(item, "name", string.Empty);
				LadderTeam.Add(team);
			}
			LadderTeam = TeamInfo.PlaceOrder(LadderTeam);
		}

		// Missing attributes give 0 for league, division and Elo.
		CharacterData.ProfileInfo.Rating.League = Helper.GetAttrInt(node, "league", 0);
		CharacterData.ProfileInfo.Rating.Division = Helper.GetAttrInt(node, "division", 0);
		CharacterData.ProfileInfo.Rating.Elo = Helper.GetAttrInt(node, "elo", 0);

		List<AccountInfo> accounts = new List<AccountInfo>();

		if(node["personal"] != null)
		{
			accounts = GetPlayers(node["personal"]);
		}

		// The player's own ProfileInfo object is added, so the Place written below lands on
		// CharacterData.ProfileInfo itself.
		accounts.Add(CharacterData.ProfileInfo);

		// The league entry is found by exact League and Division. NextLeague, the entry with the
		// following Index, is only updated when a match exists; otherwise its old value stays.
		CharacterData.CurrentLeague = StuffManager.Instance.LadderScores.FirstOrDefault(o => o.League == CharacterData.ProfileInfo.Rating.League && o.Division == CharacterData.ProfileInfo.Rating.Division);
		if(CharacterData.CurrentLeague != null)
		{
			CharacterData.NextLeague = StuffManager.Instance.LadderScores.FirstOrDefault(o => o.Index == CharacterData.CurrentLeague.Index + 1);
		}

		int place = 1;
		// OrderByDescending is stable and places are consecutive, so Elo values 1500, 1600, 1500
		// get places 2, 1 and 3; ties share no place.
		accounts = accounts.OrderByDescending(o => o.Rating.Elo).ToList();
		foreach (var item in accounts)
		{
			item.Place = place++;
		}

		LadderSolo = accounts;
	}

	void LoadTop(XmlNode node)
	{
		List<AccountInfo> accounts = GetPlayers(node);
		int place = 1;
		accounts = accounts.OrderByDescending(o => o.Rating.Elo).ToList();
		foreach (var item in accounts)
		{
			item.Place = place++;
		}
		TopPlayers = accounts;
	}

	/// <summary>
	/// Builds one AccountInfo for each child node, whatever its element name. A missing league
	/// defaults to 1, a missing division to 3, and other missing values default to 0 or empty.
	/// </summary>
	static List<AccountInfo> GetPlayers(XmlNode node)
	{
		List<AccountInfo> accounts = new List<AccountInfo>();
		foreach (XmlNode item in node.ChildNodes)
		{
			AccountInfo acc = new AccountInfo();
			acc.Id = Helper.GetAttrInt(item, "id", 0);
			acc.FacebookId = Helper.GetAttrStr(item, "fb_id", string.Empty);
			acc.Level = Helper.GetAttrInt(item, "level", 0);
			acc.Name = Helper.GetAttrStr(item, "nickname", string.Empty);
			acc.Rating.Elo = Helper.GetAttrFloat(item, "elo");
			acc.Rating.League = Helper.GetAttrInt(item, "league", 1);
			acc.Rating.Division = Helper.GetAttrInt(item, "division", 3);

			acc.Team = new TeamInfo();
			// The fresh TeamInfo's own values serve as defaults, so a missing team attribute keeps
			// what the constructor set.
			acc.Team.Id = Helper.GetAttrInt(item, "team_id", acc.Team.Id);
			acc.Team.Name = Helper.GetAttrStr(item, "team_name", acc.Team.Name);
			acc.Team.Badge = Helper.GetAttrInt(item, "team_badge", acc.Team.Badge);

			accounts.Add(acc);
		}
		return accounts;
	}

	/// <summary>
	/// The raw reply node goes straight to the caller, who gets null if the request fails.
	/// </summary>
	public static void GetTeamInfo(int id, Action<XmlNode> successCallback)
	{
		WWWForm form = new WWWForm();
		form.AddField("id", id);
		instance.StartCoroutine(Request(false, "/api/get_team_info", form, null, successCallback));
	}

	/// <summary>
	/// No id is sent here, unlike GetTeamInfo. LoadSelfTeam applies the reply.
	/// </summary>
	public static void GetSelfTeam()
	{
		instance.StartCoroutine(Request(false, "/api/get_team_info", null, null, LoadSelfTeam));
	}

	/// <summary>
	/// The team chat subscription follows only a reply with status 0, and a missing status also
	/// counts as 0.
	/// </summary>
	static void LoadSelfTeam(XmlNode node)
	{
		if(Helper.GetAttrInt(node, "status", 0) == 0)
		{
			instance.CharacterData.ProfileInfo.Team.Load(node);
			TeamChatListener.Instance.Subscribe();
		}
	}

	#endregion

	#region team

	/// <summary>
	/// Both team searches post to the same endpoint; the "flags" field selects which sections the
	/// reply carries, and LoadTeamList fills whichever ones arrive.
	/// </summary>
	public static void SearchTeam(string searchName)
	{
		WWWForm form = new WWWForm();
		form.AddField("search", searchName);
		form.AddField("flags", "search");
		instance.StartCoroutine(Request(false, "/api/get_teams", form, null, LoadTeamList));
	}

	public static void GetTopTeams()
	{
		WWWForm form = new WWWForm();
		form.AddField("flags", "recommended,top");
		instance.StartCoroutine(Request(false, "/api/get_teams", form, null, LoadTeamList));
	}

	/// <summary>
	/// Only the sections present in the reply are replaced, so a search reply leaves
	/// RecommendetTeams and TopTeams as they were.
	/// </summary>
	static void LoadTeamList(XmlNode node)
	{
		if(Helper.GetAttrInt(node, "status", 0) == 0)
		{
			if(node["recommended"] != null)
			{
				instance.RecommendetTeams = new List<TeamInfo>();
				foreach (XmlNode item in node["recommended"])
				{
					TeamInfo team = new TeamInfo();
					team.Load(item);
					instance.RecommendetTeams.Add(team);
				}
				instance.RecommendetTeams = TeamInfo.PlaceOrder(instance.RecommendetTeams);
			}

			if(node["top"] != null)
			{
				instance.TopTeams = new List<TeamInfo>();
				foreach (XmlNode item in node["top"])
				{
					TeamInfo team = new TeamInfo();
					team.Load(item);
					instance.TopTeams.Add(team);
				}
				instance.TopTeams = TeamInfo.PlaceOrder(instance.TopTeams);
			}

			if(node["search"] != null)
			{
				instance.SearchTeams = new List<TeamInfo>();
				foreach (XmlNode item in node["search"])
				{
					TeamInfo team = new TeamInfo();
					team.Load(item);
					instance.SearchTeams.Add(team);
				}
				instance.SearchTeams = TeamInfo.PlaceOrder(instance.SearchTeams);
			}
		}
	}

	/// <summary>
	/// The lambda pairs the reply with the same TeamInfo the caller passed in, so the handler can
	/// apply it. The handler is called even when the request fails, with a null node.
	/// </summary>
	public static void CreateTeam(TeamInfo info, Action<XmlNode, TeamInfo> success)
	{
		WWWForm form = new WWWForm();
		form.AddField("name", info.Name);
		form.AddField("description", info.Description);
		form.AddField("join_type", (int)info.JoinType);
		form.AddField("minimum_rank", info.MinimumRating.Index);
		form.AddField("badge", info.Badge);
		instance.StartCoroutine(Request(false, "/api/create_team", form, null, result => success(result, info)));
	}

	public static void EditTeam(TeamInfo info, Action<XmlNode, TeamInfo> success)
	{
		WWWForm form = new WWWForm();
		form.AddField("name", info.Name);
		form.AddField("description", info.Description);
		form.AddField("join_type", (int)info.JoinType);
		form.AddField("minimum_rank", info.MinimumRating.MinValue);
		form.AddField("badge", info.Badge);
		instance.StartCoroutine(Request(false, "/api/edit_team", form, null, result => success(result, info)));
	}

	/// <summary>
	/// The mode is 0 for a free refresh and 1 otherwise. Because Request runs the node callback
	/// first, Missions is already updated when successCallback fires.
	/// </summary>
	public static void RefreshMissions(bool isFree, Action<bool> successCallback)
	{
		WWWForm form = new WWWForm();
		form.AddField("mode", isFree ? 0 : 1);
		instance.StartCoroutine(Request(true, "/api/more_quests", form, successCallback, OnGetNewMissions));
	}

	/// <summary>
	/// Missions is replaced with a new list built from the "quests" children; int.Parse requires
	/// each child's text to be an integer.
	/// </summary>
	static void OnGetNewMissions(XmlNode node)
	{
		if(Helper.GetAttrInt(node, "status", 0) == 0)
		{
			instance.CharacterData.Missions = new List<int>();

			if(node["quests"] != null)
			{
				foreach (XmlNode item in node["quests"])
				{
					instance.CharacterData.Missions.AddNewOnly(int.Parse(item.InnerText));
				}
			}
			instance.CharacterData.QuestUpdateTime = Helper.ParseUTCDate(Helper.GetAttrStr(node, "quests_update_time", string.Empty));
			// The update time is stored with DateTime.ToString, so its text format follows the
			// device's current culture.
			PlayerPrefs.SetString("quest_update_time", Instance.CharacterData.QuestUpdateTime.ToString());
			PlayerPrefs.Save();
		}
	}

	public static void LeaveTeam(Action<bool> callback)
	{
		instance.StartCoroutine(Request(true, "/api/leave_team", null, callback, null));
	}

	public static void JoinTeam(TeamInfo info, Action<bool, TeamInfo> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("id", info.Id);
		// The lambda adds the TeamInfo the caller asked to join to the bool result.
		instance.StartCoroutine(Request(true, "/api/join_team", form, s => callback(s, info), null));
	}

	public static void KickFromTeam(LadderRow player, Action<LadderRow> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("id", player.Id);
		// The callback runs only on success; a failure shows only the error dialog, because the
		// request is important.
		instance.StartCoroutine(Request(true, "/api/kick_member", form, s => { if(s) { callback(player); } }, null));
	}

	#endregion

	#region profile

	public static void DeleteAccount(Action callback)
	{
		// The bool is ignored, so the callback runs after both success and failure.
		instance.StartCoroutine(Request(false, "/api/delete_account", null, s => callback(), null));
	}

	#endregion

	#region shop

	/// <summary>
	/// The callback is optional. On success the bundle contents are added to the local inventory
	/// and logged for analytics before the caller hears the result.
	/// </summary>
	public static void BuyItem(InventoryItem item, Action<bool> callback = null)
	{
		WWWForm form = new WWWForm();
		form.AddField("item_type", (int)item.ItemType);
		form.AddField("item_id", item.Id);
		// The extra "sale" field is sent only for trial-discounted items.
		if(item.IsTrialDiscounted)
			form.AddField("sale", "ifeelfree");

		instance.StartCoroutine(Request(true, "/api/buy_item", form, success =>
			{
				if(success)
				{
					instance.CharacterData.AddBundleContentItem(item, true);

					Shop.Instance.AnalitycsLog(item);
				}
				if (callback != null) callback(success);
			}, null));
	}

	public static void UseItem(int id, string room_name, Action<bool> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("id", id);
		form.AddField("room", room_name);
		// Not important, so a failure shows no dialog and only reaches the callback as false.
		instance.StartCoroutine(Request(false, "/api/use_gear", form, callback, null));
	}

	public static void TutorialStage(int state)
	{
		WWWForm form = new WWWForm();
		form.AddField("stage", state);
		// Fire-and-forget: there are no callbacks, but as an important request a failure still
		// shows an error dialog.
		instance.StartCoroutine(Request(true, "/api/tutor_stage_complete", form, null, null));
	}

	public static void BuySell(SaleInfo item, Action<bool> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sale_id", item.Id);
		instance.StartCoroutine(Request(true, "/api/buy_sale", form, callback, null));
	}

	/// <summary>
	/// This overload posts the sale id of the item's SaleItem. It also applies the bundle contents
	/// locally on success, which the SaleInfo overload leaves to its caller.
	/// </summary>
	public static void BuySell(InventoryItem item, Action<bool> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sale_id", item.SaleItem.Id);
		instance.StartCoroutine(Request(true, "/api/buy_sale", form, success =>
			{
				if(success)
				{
					instance.CharacterData.AddBundleContentItem(item, true);

					Shop.Instance.AnalitycsLog(item);
				}
				if (callback != null) callback(success);
			}, null));
	}

	#endregion

	/// <summary>
	/// Sends store purchase data and its signature for server-side checking; the platform goes as
	/// the integer value of RuntimePlatform. On success, successAction runs first, then three
	/// analytics reports, each in its own try/catch so one failing report stops neither the others
	/// nor the grant.
	/// </summary>
	public static void CheckPurchasing(string errorOrPurchaseData, string signature, IapInfo item, Action successAction)
	{
		WWWForm form = new WWWForm();
		form.AddField("data", errorOrPurchaseData);
		form.AddField("sign", signature);
		form.AddField("platform", (int)Application.platform);
		instance.StartCoroutine(Request(true, "/api/iap", form, success =>
			{
				if(success) 
				{
					successAction();
					try 
					{
						AppsFlyer.trackEvent("purchase", item.DollarPrice.ToString());
					}
					catch(System.Exception ex)
					{
						Debug.LogError("error in AppsFlyer: " + ex.Message + "\r\n" + ex.StackTrace);
					}

					try
					{
						FacebookPlugin.Instance.LogEvent("fb_mobile_purchase", item.DollarPrice,
							new Dictionary<string, object> { { "id", item.Id }, { "key", item.Key } });
					}
					catch(System.Exception ex)
					{
						Debug.LogError("error in FacebookPlugin: " + ex.Message + "\r\n" + ex.StackTrace);
					}

					try
					{
						string itemType = string.Empty;
						double amount = 0;
						// Currency packs report the currency name and pack amount; any other item
						// reports its Key with an amount of 1.
						if(item is IapCurrency)
						{
							var currency = item as IapCurrency;
							itemType = currency.Currency.ToString();
							amount = currency.Amount;
						}
						else
						{
							itemType = item.Key;
							amount = 1;
						}

						PelraRel.Funzay.SavePayment(item.Product.productId, item.Product.currencyCode, item.LocalCurrencyPrice, itemType, amount);
						
						// The format places the price ({2}) before the currency code ({1}).
						Debug.Log(string.Format("Success payment: [{0}]: {2} {1}, `{3}` : {4}", item.Product.productId, item.Product.currencyCode, item.LocalCurrencyPrice, itemType, amount));
					}
					catch(System.Exception ex)
					{
						Debug.LogError("error in Funzay: " + ex.Message + "\r\n" + ex.StackTrace);
					}
				}
			}, null));
	}

	/// <summary>
	/// The callback runs only for a status-0 reply; failures are not reported to the caller. Each
	/// element is read without a null check, so the reply must contain all of them.
	/// </summary>
	public static void RequestPlayerProfile(int id, Action<ProfileInfo> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("id", id);
		instance.StartCoroutine(Request(false, "/api/get_full_info", form, null, resultNode =>
		{
			if(Helper.GetAttrInt(resultNode, "status", 0) == 0)
			{
				ProfileInfo data = new ProfileInfo();

				data.Name = resultNode["nickname"].InnerText;
				data.Level = int.Parse(resultNode["level"].InnerText);
				data.Wins = int.Parse(resultNode["lifetime_wins"].InnerText);
				data.Games = int.Parse(resultNode["lifetime_games"].InnerText);
				// With 30 wins in 120 games this gives 0.25, a fraction rather than a percentage.
				// With 0 games the float division yields NaN, which the next lines replace with 0.
				data.WinPercent = (float)data.Wins / (float)data.Games;
				if(data.Games == 0)
				{
					data.WinPercent = 0;
				}

				data.Kills = int.Parse(resultNode["lifetime_kills"].InnerText);
				data.Deaths = int.Parse(resultNode["lifetime_deaths"].InnerText);
				data.Assists = int.Parse(resultNode["lifetime_assists"].InnerText);
				data.Headshots = int.Parse(resultNode["lifetime_headshots"].InnerText);
				data.KillStreak = int.Parse(resultNode["lifetime_max_killstreak"].InnerText);

				// The profile counts as premium while "premium_until" lies after the current UTC
				// time.
				data.IsPremium = DateTime.UtcNow < Helper.ParseUTCDate(resultNode["premium_until"].InnerText);

				// Elo is parsed with the invariant culture so "1520.5" reads the same on any
				// device locale, while the int fields use the current culture.
				data.Rating.Elo = float.Parse(resultNode["elo"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
				data.Rating.League = int.Parse(resultNode["league"].InnerText);
				data.Rating.Division = int.Parse(resultNode["division"].InnerText);

				if(resultNode["team"] != null)
				{
					data.Team.Badge = Helper.GetAttrInt(resultNode["team"], "badge", 0);
					data.Team.Id = Helper.GetAttrInt(resultNode["team"], "id", 0);
					data.Team.Name = resultNode["team"].InnerText;
				}

				data.Weapons = new List<Gun>();
				if(resultNode["weapons"] != null)
				{
					foreach(XmlNode item in ((XmlNode)resultNode["weapons"]).ChildNodes)
					{
						// Each weapon id is looked up among the loaded guns; FirstOrDefault yields
						// null for an id that is not there.
						data.Weapons.AddNewOnly(StuffManager.Instance.Guns.FirstOrDefault(o => o.Id == int.Parse(item.InnerText)));
					}
				}

				data.Armors = new List<ArmorItem>();
				if(resultNode["armors"] != null)
				{
					foreach(XmlNode item in ((XmlNode)resultNode["armors"]).ChildNodes)
					{
						data.Armors.AddNewOnly(StuffManager.Instance.Armors.FirstOrDefault(o => o.Id == int.Parse(item.InnerText)));
					}
				}

				callback(data);
			}
		}));
	}

	public static void GetAccountInfo(string[] keys, Action<XmlNode> successData)
	{
		WWWForm form = new WWWForm();
		// Keys are joined with tabs into one field, so {"a","b"} is sent as "a\tb".
		form.AddField("login", string.Join("\t", keys));
		instance.StartCoroutine(Request(false, "/api/get_short_info", form, null, successData));
	}

	public static void ChangeDevice(string storedKey, Action<bool> successAction)
	{
		WWWForm form = new WWWForm();
		form.AddField("from", storedKey);
		// Moves the account from the stored key to this device's GetUID value.
		form.AddField("to", GetUID());
		instance.StartCoroutine(Request(false, "/api/transfer", form, successAction, null));
	}

	/// <summary>
	/// Uses WWW directly instead of Request, so there is no session cookie, no retry and no error
	/// dialog. ReadResult's status goes to the callback as an int.
	/// </summary>
	public static IEnumerator CheckNickname(string name, Action<int> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("nickname", name);
		using (WWW www = new WWW(Options.WebServer + "/api/check_nickname", form))
		{
			yield return www;
			callback((int)ReadResult(www));
		}
	}

	#region account

	/// <summary>
	/// Same direct WWW path as CheckNickname; the login is this device's GetUID hash.
	/// </summary>
	public static IEnumerator Register(string nickname, Action<RequestStatusEnum> callback)
	{
		Debug.Log("register: " + nickname);
		WWWForm form = new WWWForm();
		form.AddField("nickname", nickname);
		form.AddField("login", GetUID());

		using (WWW www = new WWW(Options.WebServer + "/api/register", form))
		{
			yield return www;

			RequestStatusEnum result = ReadResult(www);
			callback(result);
		}
	}

	public static IEnumerator Login(Action<int> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("login", GetUID());
		form.AddField("version", 55.ToString());
		form.AddField("version_str", "2.2.1");
		form.AddField("platform", Application.platform.ToString());
		form.AddField("deviceModel", SystemInfo.deviceModel.ToString());
		// Only the part of the operating system string before the first '/' is sent.
		form.AddField("deviceOs", SystemInfo.operatingSystem.Split('/')[0]);
		form.AddField("advertisingId", PluginManager.Instance.GetAdvertisingIDAndroid());
		string email = PlayerPrefs.GetString("fz_email", string.Empty);
		string fbEmail = PlayerPrefs.GetString("fz_fbEmail", string.Empty);
		// Both stored emails go joined with ';' when both exist, for example "a@x;b@y"; otherwise
		// whichever one is set, or an empty field.
		if (email == string.Empty && fbEmail == string.Empty)
		{
			form.AddField("email", string.Empty);
		}
		else if (email == string.Empty)
		{
			form.AddField("email", fbEmail);
		}
		else if (fbEmail == string.Empty)
		{
			form.AddField("email", email);
		}
		else
		{
			form.AddField("email", email + ";" + fbEmail);
		}

		// The caller's callback gets the reply status, or -1 when Request produced no result node,
		// whether from a transport failure or a reply without a root "result" element.
		yield return instance.StartCoroutine(Request(false, "/api/login", form, null, resultNode =>
			{
				if(resultNode != null)
				{
					if (resultNode["session"] != null)
					{
						WebClient.session = resultNode["session"].InnerText;
					}
					if (resultNode["action_hash"] != null)
					{
						instance.Hash = resultNode["action_hash"].InnerText;
					}
					if (resultNode["settings"] != null)
					{
						// Each setting is a name/value attribute pair applied to static game
						// settings. Unknown names are ignored, and int.Parse requires integer text
						// for the known ones.
						foreach (XmlNode item in resultNode["settings"])
						{
							string val = Helper.GetAttrStr(item, "value", string.Empty);
							string param = Helper.GetAttrStr(item, "name", string.Empty);
							switch (param)
							{
								case "lock_room_time":
									Constants.LockRoomTime = int.Parse(val);
									break;
								case "sale_offer_weapons":
									Constants.Discount = int.Parse(val);
									break;
								case "social_attach_reward":
									Constants.SocialAttachReward = int.Parse(val);
									break;
								case "hash1":
									Constants.hash1 = val;
									break;
								case "lose_reward_exp":
									RewardInfo.LoseRewardExp = int.Parse(val);
									break;
								case "lose_reward_soft":
									RewardInfo.LoseRewardSoft = int.Parse(val);
									break;
								case "win_reward_exp":
									RewardInfo.WinRewardExp = int.Parse(val);
									break;
								case "win_reward_soft":
									RewardInfo.WinRewardSoft = int.Parse(val);
									break;
								case "collect_interval":
									// Clamped to 1..300, so 0 becomes 1 and 900 becomes 300.
									Constants.CollectInterval = Mathf.Clamp(int.Parse(val), 1, 300);
									break;

								case "ranked_avg_delta": Constants.RankedAvgDelta = int.Parse(val); break;
								case "time_find_ranked_team": Constants.TimeFindRankedTeam = int.Parse(val); break;
								case "ranked_bot_difficulty": NpcManager.Instance.NpcSettings[param] = int.Parse(val); break;
							}
							// Independently of the switch, any setting whose name contains "npc"
							// or "zombie" is stored as a float parsed with the invariant culture.
							if(param.Contains("npc") || param.Contains("zombie"))
								NpcManager.Instance.NpcSettings[param] = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
						}
					}

					// A new random key is drawn after each parsed login reply; the int overload of
					// Random.Range excludes its upper bound.
					Constants.secretKey = UnityEngine.Random.Range(0, 268435455);

					callback(Helper.GetAttrInt(resultNode, "status", 0));
				}
				else
					callback(-1);
			}));
	}

	#endregion

	#region requests

	/// <summary>
	/// A stopwatch started before sending lets the reply handler estimate the server clock from the
	/// request's round-trip time.
	/// </summary>
	public static void RequestData(Action<bool> callback = null)
	{
		var swatch = new System.Diagnostics.Stopwatch();
		swatch.Start();
		instance.StartCoroutine(Request(false, "/api/get_user_data", null, null, resultNode =>
		{
			if (resultNode != null && Helper.GetAttrInt(resultNode, "status", 0) == 0)
			{
				LocalAccount.Instance.Init();
				if (instance.CharacterData == null)
				{
					instance.CharacterData = new CharacterData();
				}
				instance.CharacterData.Load(resultNode);
				PluginManager.Instance.InitFunzay();

				// Half the round trip is added as the one-way delay. For example, a server time of
				// 12:00:00 with a 400 ms round trip becomes 12:00:00.2; against a local 12:00:03
				// that gives a delta of -2.8 s.
				DateTime serverTime = DateTime.Parse(resultNode["time"].InnerText) + new TimeSpan((long)(swatch.Elapsed.Ticks * 0.5));
				Instance.ServerDeltaTime = serverTime - DateTime.UtcNow;

				LocalAccount.Instance.Name = instance.CharacterData.Name;
				LocalAccount.Instance.Level = instance.CharacterData.Level;

				if (callback != null)
				{
					callback(true);
				}
			}
			else if (callback != null)
			{
				callback(false);
			}
		}));
	}

	/// <summary>
	/// Posts the match result as raw XML and applies the rewards and rating change from the reply.
	/// </summary>
	public static void SendStatistics(string roomName, bool isWinner, bool isMaster, bool isMissionComplete, int missionId, SendInfoData data, IEnumerable<SendInfoData> foes, IEnumerable<SendInfoData> allies)
	{
		// A call within 30 s of the previous attempt shows error 14, stops the current room and
		// resets the timestamp. Sends at 0 s, 20 s and 45 s are therefore all blocked after the
		// first, and one at 80 s goes through.
		if(prevGameDataSend.HasValue)
		{
			if((DateTime.Now - prevGameDataSend.Value).TotalSeconds < 30)
			{
				GUIManager.Instance.ErrorMessage(14, "SendStatistics overflow");
				Client.Instance.CurrentRoom.GameStatus = GameRoom.GameStatusEnum.Stopped;
				prevGameDataSend = DateTime.Now;
				return;
			}
		}
		prevGameDataSend = DateTime.Now;

		XElement xml = new XElement("result");

		xml.Add(new XAttribute("room", roomName));
		xml.Add(new XAttribute("is_winner", isWinner ? 1 : 0));
		xml.Add(new XAttribute("is_mission_complete", isMissionComplete ? 1 : 0));
		xml.Add(new XAttribute("mission_id", missionId));
		xml.Add(new XAttribute("my_team", data.myTeam));
		xml.Add(new XAttribute("enemy_team", data.enemyTeam));
		xml.Add(new XAttribute("master", isMaster ? 1 : 0));
		xml.Add(new XAttribute("kills", data.kills));
		xml.Add(new XAttribute("deaths", data.deaths));
		xml.Add(new XAttribute("assists", data.assists));
		xml.Add(new XAttribute("max_streak", data.killStreak));
		xml.Add(new XAttribute("headshots", data.headshots));

		XElement allies_node = new XElement("allies");

		foreach (var ally in allies)
		{
			// The player value becomes the element text; the is_bot attribute is added only for
			// bots.
			XElement ally_node = new XElement("ally", ally.player);

			if (ally.isBot)
			{
				ally_node.Add(new XAttribute("is_bot", 1));
			}
			allies_node.Add(ally_node);
		}
		xml.Add(allies_node);

		XElement foes_node = new XElement("foes");

		foreach (var foe in foes)
		{
			XElement foe_node = new XElement("foe", foe.player);

			if (foe.isBot)
			{
				foe_node.Add(new XAttribute("is_bot", 1));
			}
			foes_node.Add(foe_node);
		}
		xml.Add(foes_node);

		XElement reports_node = new XElement("abuses");

		foreach (var report in data.reports)
		{
			reports_node.Add(new XElement("abuse", report.ToString()));
		}
		xml.Add(reports_node);

		// Gun and armor usage times are sent only outside the tutorial.
		if(GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.None)
		{
			XElement guns_node = new XElement("guns");

			foreach (var item in LocalAccount.Instance.CurrentGame.Guns)
			{
				XElement gun_node = new XElement("gun", item.Key.Id);
				// Times are clamped to 0..LevelDuration, so with a duration of 600 a value of 700
				// is sent as 600.
				gun_node.Add(new XAttribute("time", Mathf.Clamp(item.Value, 0, Constants.LevelDuration).ToString()));
				guns_node.Add(gun_node);
			}
			xml.Add(guns_node);

			XElement armors_node = new XElement("armors");

			foreach (var item in LocalAccount.Instance.CurrentGame.Armors)
			{
				XElement armor_node = new XElement("armor", item.Key.Id);
				armor_node.Add(new XAttribute("time", Mathf.Clamp(item.Value, 0, Constants.LevelDuration).ToString()));
				armors_node.Add(armor_node);
			}
			xml.Add(armors_node);
		}


		
		XDocument xDocument = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), xml);
		Debug.Log(xDocument.ToString());

		byte[] data_str;

		using (MemoryStream ms = new MemoryStream())
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = Encoding.UTF8;
			// The declaration is left out, so the posted bytes begin with the root "result"
			// element.
			settings.OmitXmlDeclaration = true;

			using (XmlWriter writer = XmlWriter.Create(ms, settings))
			{
				xDocument.Save(writer);
			}
			data_str = ms.ToArray();
		}
		// Uses the byte overload because the body is an XML document, not form fields.
		instance.StartCoroutine(Request(true, data_str, "/api/post_data", null, resultNode =>
			{
				if (resultNode != null && Helper.GetAttrInt(resultNode, "status", 0) == 0)
				{
					// Current values act as defaults for reply elements that are absent. An
					// element that is present but not a number sets its value to 0, because
					// TryParse writes 0 when it fails.
					int lvl = Instance.CharacterData.Level;
					int exp = Instance.CharacterData.Exp;
					int soft = instance.CharacterData.Currency[CurrencyEnum.Soft];
					int hard = instance.CharacterData.Currency[CurrencyEnum.Hard];
					int combatId = 0;
					float eloChange = 0;

					if (resultNode["level"] != null)
					{
						int.TryParse(resultNode["level"].InnerText, out lvl);
					}

					if (resultNode["new_exp"] != null)
					{
						int.TryParse(resultNode["new_exp"].InnerText, out exp);
					}
					if (resultNode["new_soft_currency"] != null)
					{
						int.TryParse(resultNode["new_soft_currency"].InnerText, out soft);
					}
					if (resultNode["new_hard_currency"] != null)
					{
						int.TryParse(resultNode["new_hard_currency"].InnerText, out hard);
					}
					if (resultNode["combat_id"] != null)
					{
						int.TryParse(resultNode["combat_id"].InnerText, out combatId);
					}
					if (resultNode["elo_change"] != null)
					{
						float.TryParse(resultNode["elo_change"].InnerText, out eloChange);
					}

					// In team play the rating change is computed locally from the team's Elo and
					// replaces any "elo_change" from the server. An enemy team id of 0 uses the
					// player's own team Elo minus 100 as the opponent.
					if(TeamInviteManager.Instance.State != TeamInviteManager.ManagerStateEnum.None)
					{
						float enemyElo = TeamInviteManager.Instance.EnemyTeamElo;
						if(TeamInviteManager.Instance.EnemyTeamId == 0)
						{
							enemyElo = Instance.CharacterData.ProfileInfo.Team.Rating.Elo - 100;
						}

						eloChange = instance.CharacterData.ProfileInfo.Team.Rating.GetEloDelta(enemyElo, isWinner);
						instance.CharacterData.ProfileInfo.Team.Rating.Elo += eloChange;
					}
					else
					{
						// In solo play, a ladder bracket for Elo plus the change with a higher
						// Index than MaxElo's bracket flags a promotion. For example, MaxElo 1450
						// in Index 3 and a new 1520 in Index 4 sets NewLeague; the solo Elo itself
						// is not updated here.
						var curScore = StuffManager.Instance.LadderScores.FirstOrDefault(o => o.IsInInterval((int)instance.CharacterData.ProfileInfo.MaxElo));
						var newScore = StuffManager.Instance.LadderScores.FirstOrDefault(o => o.IsInInterval((int)(instance.CharacterData.ProfileInfo.Rating.Elo+eloChange)));

						if(curScore != null && newScore != null && curScore.Index < newScore.Index)
						{
							GUIManager.Instance.NewLeague = newScore;
						}
					}

					Client.Instance.Player.reward.EloChange = eloChange;
					instance.CharacterData.ProfileInfo.Level = lvl;
					instance.CharacterData.Exp = exp;

					instance.CharacterData.Currency[CurrencyEnum.Soft] = soft;
					instance.CharacterData.Currency[CurrencyEnum.Hard] = hard;

					if (FunzayManager.Instance != null)
					{
						FunzayManager.Instance.SetPlayerLevel(lvl);
					}
					StuffManager.Instance.UpdateOnReciveAllData();
					// The combat id is 0 when the reply omits it.
					LocalAccount.Instance.SharingImageUrl = string.Format("{0}/api/get_combat_banner?combat_id={1}&language={2}", Options.WebServer, combatId, L.Localization.CurrentLanguage);

					if (GUIManager.Instance.Tutorial.State == TutorialMain.StateEnum.Practice1End)
					{
						GUIManager.Instance.Tutorial.SetStage(TutorialMain.StateEnum.EndTutorial1);
					}
				}
			}));
	}

	/// <summary>
	/// Both callbacks run even on failure, in which case the dictionary is empty. A repeated key
	/// keeps its last text, and the two-character sequence \n in texts becomes CRLF.
	/// </summary>
	public static void GetLocalization(string localName, Action successAction, Action<Dictionary<string, string>> action)
	{
		WWWForm form = new WWWForm();
		form.AddField("language", localName);
		instance.StartCoroutine(Request(false, form.data, "/api/get_locale", null, resultNode =>
				{
					Debug.Log(localName + " " + (resultNode != null ? resultNode.ChildNodes.Count : 0));
					var db = new Dictionary<string, string>();
					if (resultNode != null && Helper.GetAttrInt(resultNode, "status", 0) == 0)
					{
						foreach (XmlNode item in resultNode.ChildNodes)
						{
							db[Helper.GetAttrStr(item, "key", string.Empty)] = item.InnerText.Replace("\\n", "\r\n");
						}
					}

					successAction();
					action(db);
				}));
	}

	public static IEnumerator SendReport(string nickname, string room, Action<bool> callback = null)
	{
		WWWForm form = new WWWForm();
		form.AddField("nickname", nickname);
		form.AddField("room", room);

		// Not important, so a failure only reaches the callback as false.
		yield return instance.StartCoroutine(Request(false, "/api/abuse", form, callback, null));
	}

	public static void SendLogError(int id, string log, Action<bool> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("session_id", id);
		form.AddField("data", log);
		instance.StartCoroutine(Request(false, "/api/post_log", form, callback, null));
	}

	public static void AttachFacebook(string id)
	{
		WWWForm form = new WWWForm();
		form.AddField("id", id);
		instance.StartCoroutine(Request(true, "/api/attach_facebook", form, null, null));
	}

	public static void GetFriends(string friends, Action<List<AccountInfo>> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("id", friends);
		// The friend ids go as a single "id" field. GetPlayers turns every child of the reply into
		// an AccountInfo.
		instance.StartCoroutine(Request(false, form.data, "/api/get_friends", null, result => 
		{
			callback(GetPlayers(result));
		}));
	}

	#endregion

	#region wheel
	public static void WheelGetPrizes(Action<XmlNode> callback)
	{
		WWWForm form = new WWWForm();
		// A mode of -1 asks for the prize list; SendSpinWheel sends 1 or 0 on the same endpoint.
		form.AddField("mode", -1);
		instance.StartCoroutine(Request(true, "/api/wheel", form, null, callback));
	}

	public static void SendSpinWheel(bool force, Action<XmlNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("mode", force ? 1 : 0);
		instance.StartCoroutine(Request(true, "/api/wheel", form, null, callback));
	}
	#endregion

	#region post\get

	public static IEnumerator Request(bool important, string url, WWWForm form, Action<bool> successCallback, Action<XmlNode> resultCallback)
	{
		// With no form, a one-byte body keeps the data non-null, so WWW still sends the request as
		// a POST.
		byte[] data = (form != null) ? form.data : new byte[1];
		yield return instance.StartCoroutine(Request(important, data, url, successCallback, resultCallback));
	}

	/// <summary>
	/// Core request coroutine. Every exit path clears RequestInProgress at the end, and the
	/// callbacks run before it is cleared.
	/// </summary>
	public static IEnumerator Request(bool important, byte[] data, string url, Action<bool> successCallback, Action<XmlNode> resultCallback)
	{
		instance.RequestInProgress = true;
		XmlNode resultNode = null;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Cookie", string.Format("sessionid={0};", session));
		WWW www = new WWW(Options.WebServer + url, data, headers);
		yield return www;

		// A transport error gets exactly one retry with the same body and headers; only a second
		// failure counts.
		if(!string.IsNullOrEmpty(www.error))
		{
			Debug.LogWarning(Options.WebServer + url + " fail. next try.");
			www = new WWW(Options.WebServer + url, data, headers);
			yield return www;
		}
		if (!string.IsNullOrEmpty(www.error))
		{
			// After two transport failures the node callback is not called; successCallback gets
			// false, and important requests show the endpoint's base error code.
			Debug.LogError(string.Format("{0} => {1}\n{2}", www.url, RequestStatusEnum.ErrorInRequest, www.error));
			string toSend = url + "\r\n" + www.error;
			if (important)
			{
				GUIManager.Instance.ErrorMessage(GetErrorCode(url), toSend);
			}
			if (successCallback != null)
			{
				successCallback(false);
			}
		}
		else
		{
			XmlDocument xml = new XmlDocument();
			xml.XmlResolver = null;
			// LoadXml throws on a non-XML body. Such a body is handled like a missing root.
			try
			{
				xml.LoadXml(www.text);
				resultNode = xml["result"];
			}
			catch (XmlException ex)
			{
				Debug.LogError(string.Format("{0} => {1}", www.url, ex.Message));
			}
			// The node callback runs before successCallback and receives null for a body that is
			// not XML or has no root "result" element.
			if (resultCallback != null)
			{
				resultCallback(resultNode);
			}
			if (resultNode != null)
			{
				// A missing status attribute reads as 0. A non-Ok status shows base code plus
				// status, for example 900 + 2 = 902 for login.
				RequestStatusEnum result = (RequestStatusEnum)Helper.GetAttrInt(resultNode, "status", 0);
				Debug.Log(string.Format("{0} => {1} (`{2}`)", www.url, result, Helper.GetAttrStr(resultNode, "message", string.Empty)));

				if (successCallback != null)
				{
					successCallback(result == RequestStatusEnum.Ok);
				}
				if (result != RequestStatusEnum.Ok)
				{
					if (important)
					{
						Debug.LogError(string.Format("{0} => {1}", www.url, result));
						GUIManager.Instance.ErrorMessage(GetErrorCode(url) + Helper.GetAttrInt(resultNode, "status", 0), url + ": " + Helper.GetAttrStr(resultNode, "message", string.Empty));
					}
				}
			}
			else
			{
				// A reply with no result element counts as a failure even though the transport
				// succeeded.
				if (successCallback != null)
				{
					successCallback(false);
				}
				if (important)
				{
					GUIManager.Instance.ErrorMessage(GetErrorCode(url), url + ": `RESULT` not found!");
				}
				Debug.LogError(string.Format("{0} => {1}", www.url, "RESULT not found!"));
			}
		}
		instance.RequestInProgress = false;
	}

	#endregion

	/// <summary>
	/// Hashes the device identifier with a fixed suffix using SHA-256 and returns 64 lowercase hex
	/// characters, so the same device always yields the same login.
	/// </summary>
	public static string GetUID()
	{
		SHA256 sha256 = SHA256.Create();
		byte[] bytes = Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier + ":underworld");
		var hash = sha256.ComputeHash(bytes);
		StringBuilder builder = new StringBuilder();
		for (int i = 0; i < hash.Length; i++)
		{
			builder.Append(hash[i].ToString("x2").ToLower());
		}
		return builder.ToString();
	}

	/// <summary>
	/// Turns a finished WWW into a status: a transport error gives ErrorInRequest, a missing root
	/// "result" gives BadRequest, and otherwise its status attribute is cast, with 0 when absent.
	/// </summary>
	public static RequestStatusEnum ReadResult(WWW www)
	{
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log(string.Format("{0} => {1}", www.url, RequestStatusEnum.ErrorInRequest));
			return RequestStatusEnum.ErrorInRequest;
		}

		XmlDocument xml = new XmlDocument();
		xml.XmlResolver = null;
		xml.LoadXml(www.text);

		if (xml["result"] != null)
		{
			int statusCode = Helper.GetAttrInt(xml["result"], "status", 0);
			Debug.Log(string.Format("{0} => {1} {2}", www.url, (RequestStatusEnum)statusCode, xml["result"].Attributes["message"] != null ? "(`" + xml["result"].Attributes["message"].Value.ToString() + "`)" : string.Empty));
			return (RequestStatusEnum)statusCode;
		}
		
		Debug.Log(string.Format("{0} => {1}", www.url, RequestStatusEnum.BadRequest));
		return RequestStatusEnum.BadRequest;
	}
}
