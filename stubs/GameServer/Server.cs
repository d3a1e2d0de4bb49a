// Stands in for the game's web server: answers the client's POST /api/... calls with <result status="N"> XML,
// from catalogue.xml (shipped beside this assembly) and the accounts and teams it keeps in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;

namespace GameServer
{
	/// <summary>
	/// Status codes: 0 ok; login 1 unknown device, 2 banned, 3 version too old, 4 maintenance;
	/// check_nickname/register 2 taken, 4 length not 4..16, 5 characters not allowed (register 1: device
	/// already has an account); create/edit_team 6 name taken. Elsewhere 1 bad request or not allowed,
	/// 2 not enough currency, 3 level too low / rating too low, 4 already owned or not available now,
	/// 9 no session (sessionid cookie unknown).
	/// </summary>
	public class Server
	{
		class Rank
		{
			public int League, Division, Min, Max;
			public int Index { get { return (League - 1) * 3 + (3 - Division); } }
		}

		static readonly string[] StuffParts = { "weapons", "armors", "maps", "gears", "premiums", "sales", "iaps", "quests", "stuff", "ladder" };

		readonly HttpListener listener = new HttpListener();
		readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
		readonly Dictionary<int, string> combats = new Dictionary<int, string>();
		readonly Random random = new Random();
		readonly XElement rules;
		readonly List<Rank> ranks;
		int lastAccountId, lastTeamId, lastCombatId;

		public Server(int port = 0, string cataloguePath = null)
		{
			string dir = Path.GetDirectoryName(typeof(Server).Assembly.Location);
			Catalogue = XElement.Load(cataloguePath ?? Path.Combine(string.IsNullOrEmpty(dir) ? AppContext.BaseDirectory : dir, "catalogue.xml"));
			rules = Catalogue.Element("server");
			ranks = Catalogue.Element("ladder").Elements().SelectMany(l => l.Elements().Select(d => new Rank
				{ League = Int(l, "index"), Division = Int(d, "index"), Min = Int(d, "min_elo"), Max = Int(d, "max_elo") }))
				.OrderBy(r => r.Index).ToList();
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener.Prefixes.Add(Url + "/");
		}

		public XElement Catalogue { get; private set; }
		public int Port { get; private set; }
		public string Url { get { return "http://127.0.0.1:" + Port; } }
		/// <summary>Accounts by device UID (WebClient.GetUID()). Requests are answered under lock(Accounts).</summary>
		public Dictionary<string, Account> Accounts { get; } = new Dictionary<string, Account>();
		public List<Team> Teams { get; } = new List<Team>();
		/// <summary>The logs post_log got ("session_id: data"), with a session or without.</summary>
		public List<string> Logs { get; } = new List<string>();
		/// <summary>Players reported from the match results (/api/abuse).</summary>
		public List<Report> Reports { get; } = new List<Report>();
		/// <summary>While set, login answers 4.</summary>
		public bool Maintenance { get; set; }

		class Saved
		{
			public Dictionary<string, Account> Accounts { get; set; }
			public List<Team> Teams { get; set; }
			public List<Report> Reports { get; set; }
		}

		static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true, ReferenceHandler = ReferenceHandler.Preserve };

		/// <summary>Writes the accounts and teams to a file, so that a later run (Load) goes on with them.</summary>
		public void Save(string path)
		{
			lock (Accounts)
				File.WriteAllText(path, JsonSerializer.Serialize(new Saved { Accounts = Accounts, Teams = Teams, Reports = Reports }, JsonOptions));
		}

		/// <summary>Reads what Save wrote, if the file exists.</summary>
		public void Load(string path)
		{
			if (!File.Exists(path))
				return;
			Saved saved = JsonSerializer.Deserialize<Saved>(File.ReadAllText(path), JsonOptions);
			lock (Accounts)
			{
				foreach (var pair in saved.Accounts)
					Accounts[pair.Key] = pair.Value;
				Teams.AddRange(saved.Teams);
				Reports.AddRange(saved.Reports ?? new List<Report>());
				lastAccountId = Accounts.Values.Select(a => a.Id).DefaultIfEmpty().Max();
				lastTeamId = Teams.Select(t => t.Id).DefaultIfEmpty().Max();
			}
		}

		public void Start()
		{
			listener.Start();
			Task.Run(Loop);
		}

		public void Stop()
		{
			listener.Close();
		}

		async Task Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				Answer(context);
			}
		}

		void Answer(HttpListenerContext context)
		{
			XElement result;
			try
			{
				string body;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					body = reader.ReadToEnd();
				string path = context.Request.Url.AbsolutePath.Trim('/');
				if (path.StartsWith("api/"))
					path = path.Substring(4);
				// Form fields come in the url-encoded body (or the query); post_data posts raw XML instead.
				NameValueCollection form = HttpUtility.ParseQueryString(context.Request.Url.Query);
				if (!body.TrimStart().StartsWith("<"))
					form.Add(HttpUtility.ParseQueryString(body));
				string session = Regex.Match(context.Request.Headers["Cookie"] ?? string.Empty, "sessionid=([^;]*)").Groups[1].Value;
				lock (Accounts)
				{
					Account account;
					sessions.TryGetValue(session, out account);
					result = Dispatch(path, form, body, account);
				}
			}
			catch (Exception e)
			{
				result = Result(1, new XAttribute("message", e.Message));
			}
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(result.ToString(SaveOptions.DisableFormatting));
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception) { }
		}

		XElement Dispatch(string path, NameValueCollection f, string body, Account a)
		{
			switch (path)
			{
				case "get_stuff": return Result(0, StuffParts.Select(n => Catalogue.Element(n)));
				case "get_locale":
					return Result(0, Catalogue.Elements("locale").Where(l => string.Equals((string)l.Attribute("language"), f["language"], StringComparison.OrdinalIgnoreCase)).Elements());
				case "login": return Login(f);
				case "check_nickname": return Result(NameStatus(f["nickname"]));
				case "register": return Register(f);
				case "get_short_info":
					return Result(0, (f["login"] ?? string.Empty).Split('\t').Where(Accounts.ContainsKey).Select(uid => Accounts[uid]).Select(x => new XElement("account",
						new XAttribute("level", x.Level), new XAttribute("soft_currency", x.Soft), new XAttribute("hard_currency", x.Hard),
						new XAttribute("last_login", Date(x.LastLogin)), new XAttribute("login", x.Uid), x.Nickname)));
				case "transfer": return Transfer(f["from"], f["to"]);
				case "get_combat_banner": return Result(combats.ContainsKey(Int(f["combat_id"])) ? 0 : 1);
				case "post_log":
					Logs.Add(f["session_id"] + ": " + f["data"]);
					Console.Error.WriteLine("post_log from " + f["session_id"] + ": " + (f["data"] ?? string.Empty).Split('\n')[0]);
					return Result(0);
				case "iap": return Result(1, new XAttribute("message", "no store here: the purchase cannot be verified"));
			}
			if (a == null)
				return Result(9, new XAttribute("message", "no session"));
			switch (path)
			{
				case "get_user_data": return UserData(a);
				case "delete_account":
					Leave(a);
					Accounts.Remove(a.Uid);
					foreach (string key in sessions.Where(s => s.Value == a).Select(s => s.Key).ToList())
						sessions.Remove(key);
					return Result(0);
				case "ladder":
					Rank rank = RankOf(a.Elo);
					return Result(0, new XAttribute("league", rank.League), new XAttribute("division", rank.Division), new XAttribute("elo", a.Elo),
						new XElement("top", Accounts.Values.OrderByDescending(x => x.Elo).Take(10).Select(Player)),
						new XElement("team", Teams.OrderByDescending(t => t.Elo).Take(10).Select(t => new XElement("team",
							new XAttribute("id", t.Id), new XAttribute("badge", t.Badge), new XAttribute("elo", t.Elo), new XAttribute("name", t.Name)))),
						new XElement("personal", Accounts.Values.Where(x => x != a).OrderBy(x => Math.Abs(x.Elo - a.Elo)).Take(10).Select(Player)));
				case "get_team_info":
					Team team = f["id"] == null ? a.Team : Teams.FirstOrDefault(t => t.Id == Int(f["id"]));
					return team == null ? Result(1) : Result(0, TeamFields(team));
				case "get_teams":
					string[] flags = (f["flags"] ?? string.Empty).Split(',');
					string search = f["search"] ?? string.Empty;
					return Result(0,
						flags.Contains("search") ? TeamList("search", Teams.Where(t => t.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)) : null,
						flags.Contains("recommended") ? TeamList("recommended", Teams.Where(t => t != a.Team && t.JoinType == 0 && t.MinimumRank <= a.Elo)) : null,
						flags.Contains("top") ? TeamList("top", Teams) : null);
				case "create_team": return SaveTeam(a, f, true);
				case "edit_team": return SaveTeam(a, f, false);
				case "join_team": return Join(a, Teams.FirstOrDefault(t => t.Id == Int(f["id"])));
				case "leave_team": return Leave(a);
				case "kick_member":
					Account member = a.Team == null ? null : a.Team.Members.FirstOrDefault(x => x.Id == Int(f["id"]));
					if (member == null || member == a || a.Team.OwnerId != a.Id)
						return Result(1);
					a.Team.Members.Remove(member);
					member.Team = null;
					return Result(0);
				case "more_quests": return MoreQuests(a, Int(f["mode"]));
				case "buy_item": return BuyItem(a, f);
				case "buy_sale": return BuySale(a, Find("sales", Int(f["sale_id"])));
				case "use_gear":
					XElement gear = Find("gears", Int(f["id"]));
					int count = 0;
					if (gear == null || !a.Gears.TryGetValue((string)gear.Attribute("key"), out count) || count <= 0)
						return Result(1);
					a.Gears[(string)gear.Attribute("key")] = count - 1;
					return Result(0);
				case "tutor_stage_complete": return TutorStage(a, Int(f["stage"]));
				case "post_data": return PostData(a, XElement.Parse(body));
				case "get_full_info": return FullInfo(Accounts.Values.FirstOrDefault(x => x.Id == Int(f["id"])));
				case "get_friends":
					string[] ids = (f["id"] ?? string.Empty).Split(',');
					return Result(0, Accounts.Values.Where(x => x.FacebookId.Length > 0 && ids.Contains(x.FacebookId)).Select(Player));
				case "abuse":
					Reports.Add(new Report { Reporter = a.Nickname, Name = f["nickname"], Room = f["room"], Time = DateTime.UtcNow });
					return Result(0);
				case "wheel": return Wheel(a, Int(f["mode"]));
				case "attach_facebook":
					if (string.IsNullOrEmpty(f["id"]))
						return Result(1);
					// The connect mission's reward (setting social_attach_reward), paid for the account's first id.
					if (a.FacebookId.Length == 0)
						a.Hard += Int(Catalogue.Element("settings").Elements().FirstOrDefault(s => (string)s.Attribute("name") == "social_attach_reward"), "value");
					a.FacebookId = f["id"];
					return Result(0);
			}
			return Result(1, new XAttribute("message", "unknown path"));
		}

		#region accounts

		XElement Login(NameValueCollection f)
		{
			Account a;
			if (Maintenance)
				return Result(4);
			if (Int(f["version"]) < Int(rules, "min_version"))
				return Result(3);
			if (!Accounts.TryGetValue(f["login"] ?? string.Empty, out a))
				return Result(1);
			if (a.Banned)
				return Result(2);
			string session = Guid.NewGuid().ToString("N");
			sessions[session] = a;
			a.LastLogin = DateTime.UtcNow;
			return Result(0, new XElement("session", session), new XElement("action_hash", Guid.NewGuid().ToString("N")), Catalogue.Element("settings"));
		}

		int NameStatus(string name)
		{
			name = (name ?? string.Empty).Trim();
			if (name.Length < 4 || name.Length > 16)
				return 4;
			if (!name.All(c => char.IsLetterOrDigit(c) || c == ' ' || c == '_' || c == '-' || c == '.'))
				return 5;
			return Accounts.Values.Any(x => string.Equals(x.Nickname, name, StringComparison.OrdinalIgnoreCase)) ? 2 : 0;
		}

		XElement Register(NameValueCollection f)
		{
			string uid = f["login"] ?? string.Empty;
			if (Accounts.ContainsKey(uid))
				return Result(1);
			int status = NameStatus(f["nickname"]);
			if (status != 0)
				return Result(status);
			DateTime now = DateTime.UtcNow;
			var a = new Account { Id = ++lastAccountId, Uid = uid, Nickname = f["nickname"].Trim(), Soft = Int(rules, "start_soft"), Hard = Int(rules, "start_hard"),
				Elo = Int(rules, "start_elo"), Created = now, LastLogin = now, PremiumUntil = now, QuestsUpdate = now.AddHours(Int(rules, "quests_hours")), WheelNext = now };
			a.MaxElo = a.Elo;
			a.Weapons.UnionWith(Defaults("default_weapons"));
			a.Armors.UnionWith(Defaults("default_armors"));
			a.Quests = DailyQuests();
			Accounts[uid] = a;
			return Result(0);
		}

		XElement Transfer(string from, string to)
		{
			Account a, other;
			if (from == null || to == null || !Accounts.TryGetValue(from, out a))
				return Result(1);
			// The accounts swap devices, so the one this device had is kept under the other key.
			Accounts.Remove(from);
			if (Accounts.TryGetValue(to, out other))
			{
				other.Uid = from;
				Accounts[from] = other;
			}
			a.Uid = to;
			Accounts[to] = a;
			return Result(0);
		}

		XElement UserData(Account a)
		{
			return Result(0,
				new XElement("nickname", a.Nickname), new XElement("level", a.Level), new XElement("facebook_id", a.FacebookId), new XElement("exp", a.Exp),
				new XElement("tutor_stage", a.TutorStage),
				new XElement("currencies", new XElement("currency", new XAttribute("id", 1), a.Soft), new XElement("currency", new XAttribute("id", 2), a.Hard)),
				new XElement("premium_until", Date(a.PremiumUntil)),
				// The client owns the default items already; it lists only the rest.
				new XElement("weapons", a.Weapons.Except(Defaults("default_weapons")).Select(k => new XElement("weapon", k))),
				new XElement("armors", a.Armors.Except(Defaults("default_armors")).Select(k => new XElement("armor", k))),
				new XElement("gears", a.Gears.Select(g => new XElement("gear", new XAttribute("amount", g.Value), g.Key))),
				new XElement("quests", a.Quests.Select(q => new XElement("quest", q))),
				new XElement("quests_update_time", Date(a.QuestsUpdate)),
				new XElement("support_id", a.Id), new XElement("created", Date(a.Created)), new XElement("max_elo", a.MaxElo),
				Stats(a), new XElement("is_cheater", 0), new XElement("warnings", 0),
				new XElement("wheel_time_left", Math.Max(0, (int)Math.Ceiling((a.WheelNext - DateTime.UtcNow).TotalSeconds))),
				// Read with DateTime.Parse and compared with UtcNow, so UTC without a zone mark.
				new XElement("time", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)));
		}

		XElement FullInfo(Account x)
		{
			if (x == null)
				return Result(1);
			Rank r = RankOf(x.Elo);
			return Result(0, new XElement("nickname", x.Nickname), new XElement("level", x.Level), Stats(x), new XElement("premium_until", Date(x.PremiumUntil)),
				new XElement("elo", x.Elo), new XElement("league", r.League), new XElement("division", r.Division),
				x.Team == null ? null : new XElement("team", new XAttribute("id", x.Team.Id), new XAttribute("badge", x.Team.Badge), x.Team.Name),
				new XElement("weapons", x.Weapons.Select(k => FindKey("weapons", k)).Where(i => i != null).Select(i => new XElement("weapon", Int(i, "id")))),
				new XElement("armors", x.Armors.Select(k => FindKey("armors", k)).Where(i => i != null).Select(i => new XElement("armor", Int(i, "id")))));
		}

		static object[] Stats(Account a)
		{
			return new object[] { new XElement("lifetime_wins", a.Wins), new XElement("lifetime_games", a.Games), new XElement("lifetime_kills", a.Kills),
				new XElement("lifetime_deaths", a.Deaths), new XElement("lifetime_assists", a.Assists), new XElement("lifetime_headshots", a.Headshots),
				new XElement("lifetime_max_killstreak", a.MaxStreak) };
		}

		XElement Player(Account x)
		{
			Rank r = RankOf(x.Elo);
			return new XElement("player", new XAttribute("id", x.Id), new XAttribute("fb_id", x.FacebookId), new XAttribute("level", x.Level),
				new XAttribute("nickname", x.Nickname), new XAttribute("elo", x.Elo), new XAttribute("league", r.League), new XAttribute("division", r.Division),
				x.Team == null ? null : new object[] { new XAttribute("team_id", x.Team.Id), new XAttribute("team_name", x.Team.Name), new XAttribute("team_badge", x.Team.Badge) });
		}

		#endregion

		#region teams

		object[] TeamFields(Team t)
		{
			Rank r = RankOf(t.Elo);
			return new object[] { new XElement("id", t.Id), new XElement("owner_id", t.OwnerId), new XElement("name", t.Name), new XElement("description", t.Description),
				new XElement("lifetime_games", t.Games), new XElement("lifetime_wins", t.Wins), new XElement("minimum_rank", t.MinimumRank),
				new XElement("join_type", t.JoinType), new XElement("badge", t.Badge), new XElement("elo", t.Elo), new XElement("league", r.League),
				new XElement("division", r.Division), new XElement("created", Date(t.Created)),
				new XElement("place", 1 + Teams.Count(x => x.Elo > t.Elo || x.Elo == t.Elo && x.Id > t.Id)),
				new XElement("members", t.Members.Select(m => new XElement("member", new XAttribute("id", m.Id), new XAttribute("level", m.Level),
					new XAttribute("league", RankOf(m.Elo).League), new XAttribute("division", RankOf(m.Elo).Division), new XAttribute("elo", m.Elo), m.Nickname))) };
		}

		XElement TeamList(string name, IEnumerable<Team> teams)
		{
			return new XElement(name, teams.OrderByDescending(t => t.Elo).Take(10).Select(t => new XElement("team", TeamFields(t))));
		}

		XElement SaveTeam(Account a, NameValueCollection f, bool create)
		{
			Team t = create ? new Team() : a.Team;
			if (create ? a.Team != null : (t == null || t.OwnerId != a.Id))
				return Result(1);
			string name = (f["name"] ?? string.Empty).Trim();
			if (name.Length < 4)
				return Result(1);
			if (Teams.Any(x => x != t && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)))
				return Result(6);
			// Create sends the rank's index, edit its lowest Elo; the team keeps the Elo.
			int minimum = Int(f["minimum_rank"]);
			if (create)
			{
				Rank r = ranks.FirstOrDefault(x => x.Index == minimum);
				minimum = r == null ? 0 : r.Min;
				t.Id = ++lastTeamId;
				t.OwnerId = a.Id;
				t.Elo = Int(rules, "start_elo");
				t.Created = DateTime.UtcNow;
				t.Members.Add(a);
				a.Team = t;
				Teams.Add(t);
			}
			t.Name = name;
			t.Description = f["description"] ?? string.Empty;
			t.JoinType = Int(f["join_type"]);
			t.MinimumRank = minimum;
			t.Badge = Int(f["badge"]);
			return Result(0);
		}

		XElement Join(Account a, Team t)
		{
			if (t == null || a.Team != null)
				return Result(1);
			bool owner = t.OwnerId == a.Id;
			// Invitations travel over chat, which this server cannot see: only a closed team refuses.
			if (t.JoinType == 2 && !owner)
				return Result(2);
			if (a.Elo < t.MinimumRank && !owner)
				return Result(3);
			t.Members.Add(a);
			a.Team = t;
			return Result(0);
		}

		XElement Leave(Account a)
		{
			Team t = a.Team;
			if (t == null)
				return Result(1);
			t.Members.Remove(a);
			a.Team = null;
			if (t.Members.Count == 0)
				Teams.Remove(t);
			else if (t.OwnerId == a.Id)
				t.OwnerId = t.Members[0].Id;
			return Result(0);
		}

		#endregion

		#region shop, quests, wheel

		XElement BuyItem(Account a, NameValueCollection f)
		{
			int type = Int(f["item_type"]), id = Int(f["item_id"]);
			string group = type == 1 ? "weapons" : type == 2 ? "armors" : type == 3 ? "gears" : type == 5 ? "premiums" : null;
			XElement item = group == null ? null : Find(group, id);
			if (item == null || (string)item.Attribute("can_buy") == "false")
				return Result(1);
			if (type <= 2 && (type == 1 ? a.Weapons : a.Armors).Contains((string)item.Attribute("key")))
				return Result(4);
			if (type <= 2 && Int(item, "level") > a.Level)
				return Result(3);
			int price = Int(item, "price");
			if (f["sale"] == "ifeelfree")
			{
				// The trial discount, as the client works it out (InventoryItem.SetDiscountForItem).
				if (type != 1 || !a.TrialGuns.Contains(id))
					return Result(4);
				price = (int)Math.Round((1f - Math.Clamp(Setting("sale_offer_weapons") / 100f, 0f, 1f)) * price);
			}
			if (!Spend(a, Int(item, "currency"), price))
				return Result(2);
			Grant(a, "stuff " + group.TrimEnd('s'), id, 1);
			return Result(0);
		}

		XElement BuySale(Account a, XElement sale)
		{
			if (sale == null)
				return Result(1);
			// The gates of SaleInfo.CanBuy: weekday, else time window, else level; and enough contents still buyable.
			List<XElement> contents = sale.Elements().ToList();
			bool open = contents.Count(c => CanBuy(a, c)) >= Math.Min(2, contents.Count)
				&& !(contents.Any(c => (string)c.Attribute("content_type") == "stuff premium") && (a.PremiumUntil - DateTime.UtcNow).TotalDays > 10000);
			DateTime start = ParseDate((string)sale.Attribute("start_time")), end = ParseDate((string)sale.Attribute("end_time"));
			if (Int(sale, "weekday") > 0)
				open &= Int(sale, "weekday") == (int)DateTime.Now.DayOfWeek + 1;
			else if (start.Year > 2010)
				open &= start < DateTime.UtcNow && DateTime.UtcNow < end;
			else
				open &= Int(sale, "level") == a.Level;
			if (!open)
				return Result(4);
			if (!Spend(a, Int(sale, "currency"), Int(sale, "price")))
				return Result(2);
			foreach (XElement c in contents)
				Grant(a, (string)c.Attribute("content_type"), Int(c, "content_id"), Int(c, "amount"));
			return Result(0);
		}

		bool CanBuy(Account a, XElement content)
		{
			string type = (string)content.Attribute("content_type");
			if (type == "stuff currency" || type == "stuff premium")
				return true;
			XElement item = Find(Group(type), Int(content, "content_id"));
			if (item == null || (string)item.Attribute("can_buy") != "true")
				return false;
			return type == "stuff gear" || (Int(item, "level") <= a.Level && !(type == "stuff weapon" ? a.Weapons : a.Armors).Contains((string)item.Attribute("key")));
		}

		XElement TutorStage(Account a, int stage)
		{
			a.TutorStage = stage;
			// The tutorial's purchases happen on the client only; they are charged (as the client does, without a
			// balance check) and granted once, when their stage is reported.
			if (a.TutorialGrants.Add(stage))
			{
				foreach (XElement g in Catalogue.Element("tutorial").Elements().Where(g => Int(g, "stage") == stage))
				{
					string type = (string)g.Attribute("content_type");
					XElement item = Find(Group(type), Int(g, "content_id"));
					if (item == null)
						continue;
					Balance(a, Int(item, "currency")) -= Int(item, "price");
					Grant(a, type, Int(item, "id"), 1);
				}
			}
			return Result(0);
		}

		XElement MoreQuests(Account a, int mode)
		{
			if (mode == 0)
			{
				if (DateTime.UtcNow < a.QuestsUpdate)
					return Result(4);
				a.QuestsUpdate = DateTime.UtcNow.AddHours(Int(rules, "quests_hours"));
			}
			else if (mode == 1)
			{
				XElement item = FindKey("stuff", "more_quests");
				if (!Spend(a, Int(item, "currency"), Int(item, "price")))
					return Result(2);
			}
			else
				return Result(1);
			a.Quests = DailyQuests();
			return Result(0, new XAttribute("quests_update_time", Date(a.QuestsUpdate)), new XElement("quests", a.Quests.Select(q => new XElement("quest", q))));
		}

		/// <summary>One quest for each daily slot (1..3), picked at random.</summary>
		List<int> DailyQuests()
		{
			return Catalogue.Element("quests").Elements().Where(q => Int(q, "slot") > 0).GroupBy(q => Int(q, "slot")).OrderBy(g => g.Key)
				.Select(g => Int(g.ElementAt(random.Next(g.Count())), "id")).ToList();
		}

		XElement Wheel(Account a, int mode)
		{
			List<XElement> prizes = Catalogue.Element("wheel").Elements().ToList();
			if (mode == -1)
				return Result(0, prizes);
			if (mode == 0)
			{
				if (DateTime.UtcNow < a.WheelNext)
					return Result(4);
				a.WheelNext = DateTime.UtcNow.AddHours(Int(rules, "wheel_hours"));
			}
			else if (mode == 1)
			{
				XElement item = FindKey("stuff", "reroll_wheel");
				if (!Spend(a, Int(item, "currency"), Int(item, "price")))
					return Result(2);
			}
			else
				return Result(1);
			XElement prize = prizes[random.Next(prizes.Count)];
			Grant(a, (string)prize.Attribute("content_type"), Int(prize, "content_id"), Int(prize, "amount"));
			// The prize on the root; the client reloads the segments from the children.
			return Result(0, prize.Attributes(), prizes);
		}

		bool Spend(Account a, int currency, int price)
		{
			ref int balance = ref Balance(a, currency);
			if (balance < price)
				return false;
			balance -= price;
			return true;
		}

		static ref int Balance(Account a, int currency)
		{
			if (currency == 2)
				return ref a.Hard;
			return ref a.Soft;
		}

		void Grant(Account a, string contentType, int id, int amount)
		{
			if (contentType == "stuff currency")
			{
				Balance(a, id) += amount;
				return;
			}
			XElement item = Find(Group(contentType), id);
			if (item == null)
				return;
			string key = (string)item.Attribute("key");
			switch (contentType)
			{
				case "stuff weapon":
					a.Weapons.Add(key);
					a.TrialGuns.Remove(id);
					break;
				case "stuff armor":
					a.Armors.Add(key);
					break;
				case "stuff gear":
					// As CharacterData.AddInventoryItem: the gear's own amount, capped at max_value when that is set.
					int count;
					a.Gears.TryGetValue(key, out count);
					count += Int(item, "amount");
					a.Gears[key] = Int(item, "max_value") > 0 ? Math.Clamp(count, 0, Int(item, "max_value")) : count;
					break;
				case "stuff premium":
					a.PremiumUntil = (a.PremiumUntil > DateTime.UtcNow ? a.PremiumUntil : DateTime.UtcNow).AddDays(Int(item, "days"));
					break;
			}
		}

		#endregion

		#region match results

		XElement PostData(Account a, XElement x)
		{
			bool win = Int(x, "is_winner") == 1;
			XElement quest = Find("quests", Int(x, "mission_id"));
			int type = Int(quest, "quest_type");
			// A daily quest pays once and leaves the account's list; the others (slot 0) pay each time.
			bool rewarded = quest != null && Int(x, "is_mission_complete") == 1 && (Int(quest, "slot") == 0 || a.Quests.Remove(Int(quest, "id")));
			// As RewardInfo.Calc: base win/lose reward plus the quest's, and half of that again for premium.
			int exp = Setting(win ? "win_reward_exp" : "lose_reward_exp") + (rewarded ? Int(quest, "reward_exp") : 0);
			int soft = Setting(win ? "win_reward_soft" : "lose_reward_soft") + (rewarded ? Int(quest, "reward_soft") : 0);
			if (a.PremiumUntil > DateTime.UtcNow)
			{
				exp += exp / 2;
				soft += soft / 2;
			}
			a.Soft += soft;
			a.Hard += rewarded ? Int(quest, "reward_hard") : 0;
			a.Exp += exp;
			if (a.Level < Int(rules, "max_level") && a.Exp >= ExpToNextLevel(a.Level))
			{
				a.Exp -= ExpToNextLevel(a.Level);
				a.Level++;
			}
			a.Exp = Math.Min(a.Exp, ExpToNextLevel(a.Level));
			a.Games++;
			a.Wins += win ? 1 : 0;
			a.Kills += Int(x, "kills");
			a.Deaths += Int(x, "deaths");
			a.Assists += Int(x, "assists");
			a.Headshots += Int(x, "headshots");
			a.MaxStreak = Math.Max(a.MaxStreak, Int(x, "max_streak"));

			int eloChange = 0;
			if (type == 7)
			{
				eloChange = EloDelta(a.Elo, a.Elo, win);
				a.Elo += eloChange;
				a.MaxElo = Math.Max(a.MaxElo, a.Elo);
			}
			Team team = a.Team;
			if (type == 8 && team != null && team.Rooms.Add((string)x.Attribute("room") ?? string.Empty))
			{
				// As the client does for the squad: an unknown enemy team counts as 100 below our own.
				Team enemy = Teams.FirstOrDefault(t => t.Id == Int(x, "enemy_team"));
				team.Elo += EloDelta(team.Elo, enemy == null ? team.Elo - 100 : enemy.Elo, win);
				team.Games++;
				team.Wins += win ? 1 : 0;
			}
			if (type == 16)
			{
				foreach (XElement gun in x.Elements("guns").Elements())
				{
					XElement w = Find("weapons", Int(gun.Value));
					if (w != null && !a.Weapons.Contains((string)w.Attribute("key")))
						a.TrialGuns.Add(Int(w, "id"));
				}
			}
			combats[++lastCombatId] = (string)x.Attribute("room");
			return Result(0, new XElement("level", a.Level), new XElement("new_exp", a.Exp), new XElement("new_soft_currency", a.Soft),
				new XElement("new_hard_currency", a.Hard), new XElement("combat_id", lastCombatId), new XElement("elo_change", eloChange));
		}

		/// <summary>CharacterData.ExpToNextLevel.</summary>
		static int ExpToNextLevel(int level)
		{
			return (level * (level + 1) * 85 + (level + 1) * 900) / 1000 * 1000;
		}

		/// <summary>RatingInfo.GetEloDelta, rounded (Elo is kept whole so every culture parses it).</summary>
		int EloDelta(int elo, int enemy, bool win)
		{
			float middle = (enemy + elo) / 2f;
			Rank r = ranks.FirstOrDefault(x => middle >= x.Min && middle <= x.Max) ?? RankOf(elo);
			double bet = 6 * Math.Pow(1.2, 17 - r.Index);
			double expect = 1.0 / (1.0 + Math.Pow(10, (enemy - elo) / 400.0));
			return (int)Math.Round(bet * ((win ? 1 : 0) - expect));
		}

		#endregion

		#region helpers

		static XElement Result(int status, params object[] content)
		{
			return new XElement("result", new XAttribute("status", status), content);
		}

		static int Int(string s)
		{
			int value;
			int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			return value;
		}

		static int Int(XElement e, string attribute)
		{
			return e == null ? 0 : Int((string)e.Attribute(attribute));
		}

		static string Date(DateTime date)
		{
			return date.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
		}

		static DateTime ParseDate(string s)
		{
			return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
		}

		/// <summary>"stuff weapon" -> "weapons", and so on for armor, gear, premium.</summary>
		static string Group(string contentType)
		{
			return contentType != null && contentType.StartsWith("stuff ") ? contentType.Substring(6) + "s" : string.Empty;
		}

		XElement Find(string group, int id)
		{
			XElement list = Catalogue.Element(group);
			return list == null ? null : list.Elements().FirstOrDefault(e => Int(e, "id") == id);
		}

		XElement FindKey(string group, string key)
		{
			return Catalogue.Element(group).Elements().FirstOrDefault(e => (string)e.Attribute("key") == key);
		}

		int Setting(string name)
		{
			return Int(Catalogue.Element("settings").Elements().FirstOrDefault(s => (string)s.Attribute("name") == name), "value");
		}

		string[] Defaults(string rule)
		{
			return ((string)rules.Attribute(rule) ?? string.Empty).Split(',');
		}

		Rank RankOf(int elo)
		{
			return ranks.FirstOrDefault(r => elo >= r.Min && elo <= r.Max) ?? ranks[elo < ranks[0].Min ? 0 : ranks.Count - 1];
		}

		#endregion
	}
}
