/*
 * Builds one shared catalog of shop and game content from an XML node, plus localized legal text
 * from bundled resources. Init creates the instance once and calls Load, which reads weapons,
 * armors, maps, gears and premiums first, because sales and in-app purchase bundles resolve their
 * contents by id against those lists through ParseItem on the shared Instance. After loading,
 * IsReady reports whether at least one weapon and one armor were read. UpdateOnReciveAllData later
 * links each single-item sale to the item it discounts, and GetGun looks weapons up by key.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;
using UniLinq;
using System.Collections.Generic;
using System;
using System.Text;

public class StuffManager
{
    /// <summary>
    /// Set only by Init; ParseItem reads the catalog lists through it, so contents are resolved
    /// against this instance whichever object runs Load.
    /// </summary>
    public static StuffManager Instance { get; private set; }

    /// <summary>
    /// False until Load ends with at least one armor and one gun.
    /// </summary>
    public bool IsReady { get; private set; }

    /// <summary>
    /// Only the first call with a non-null node creates and loads the instance; later calls, or
    /// calls with null, do nothing. Instance is assigned before Load runs, which ParseItem relies
    /// on while sales and IAPs are parsed.
    /// </summary>
    public static void Init(XmlNode stuffNode)
    {
        if (Instance == null && stuffNode != null)
        {
            Instance = new StuffManager();
            Instance.Load(stuffNode);
        }
    }

	/// <summary>
	/// Keyed by each weapon's key attribute; Dictionary.Add throws on a repeated key, so duplicate
	/// keys in the XML abort Load.
	/// </summary>
	private Dictionary<string, Gun> guns;
	/// <summary>
	/// Builds a new list from the dictionary on every read, so adding or removing entries does not
	/// affect the catalog, and each read repeats the copy.
	/// </summary>
	public List<Gun> Guns { get { return guns.Values.ToList(); } }

    public List<ArmorItem> Armors { get; private set; }

    public List<GearItem> Gears { get; private set; }

	/// <summary>
	/// A standalone GrenadeGun with fixed stats set in Load, not taken from the XML weapon list.
	/// </summary>
	public Gun Grenade { get; private set; }
	
	/// <summary>
	/// A second, separate GrenadeGun with half of Grenade's damage and bullet mass, and Custom 1
	/// instead of 2.
	/// </summary>
	public Gun ClasterPart { get; private set; }    

    public List<Map> Maps { get; private set; }

    public List<SaleInfo> Sales { get; private set; }

    public List<IapInfo> Iaps { get; private set; }

    public List<Mission> Missions { get; private set; }

    public List<PremiumItem> Premiums { get; private set; }

    /// <summary>
    /// Taken from the "stuff" section entry keyed "more_quests"; null if no such entry was ever
    /// loaded.
    /// </summary>
    public InventoryItem UpdateMissionsItem { get; private set; }

	/// <summary>
	/// Taken from the "stuff" section entry keyed "reroll_wheel"; null if no such entry was ever
	/// loaded.
	/// </summary>
	public InventoryItem WheelRerollItem { get; private set; }

    /// <summary>
    /// Null when the XML has no ladder section, since the list is created only inside that branch.
    /// </summary>
    public List<LadderScore> LadderScores { get; private set; }    

    /// <summary>
    /// Returns the lines for the current language key, or the "english" entry when that key is
    /// missing. Keys are lowercased asset names, so a language value containing capitals never
    /// matches and falls back.
    /// </summary>
    public string[] PrivacyPolicy
    {
        get
        {
            if (privacyPolicy.ContainsKey(L.Localization.CurrentLanguage))
            {
                return privacyPolicy[L.Localization.CurrentLanguage];
            }
            return privacyPolicy["english"];
        }
    }

    /// <summary>
    /// Same lookup and fallback as PrivacyPolicy, over the terms-of-use texts.
    /// </summary>
    public string[] TermsOfUse
    {
        get
        {
            if (termsOfUse.ContainsKey(L.Localization.CurrentLanguage))
            {
                return termsOfUse[L.Localization.CurrentLanguage];
            }
            return termsOfUse["english"];
        }
    }

    /// <summary>
    /// Language name to text lines; refilled at the start of every Load.
    /// </summary>
    private Dictionary<string, string[]> privacyPolicy;

    private Dictionary<string, string[]> termsOfUse;

    /// <summary>
    /// Rebuilds the catalog lists from scratch in a fixed order: items first, then sales and IAPs
    /// that reference them, then the shop, missions (which need Maps), the "stuff" items and the
    /// ladder. A missing section leaves its list empty, except LadderScores and the two stuff
    /// items, which keep their previous value (null on first load).
    /// </summary>
    public void Load(XmlNode stuffNode)
    {
        privacyPolicy = new Dictionary<string, string[]>();
        // Each text asset under this resource folder becomes one language entry, named by the
        // lowercased asset name; two assets with the same lowercased name make Add throw.
        foreach (var ppTa in Resources.LoadAll("Text/PrivacyPolicy").Select(o => o as TextAsset))
        {
            // Splits on CRLF only and drops empty entries, so blank lines vanish and a file with
            // bare LF line endings stays one single entry.
            privacyPolicy.Add(ppTa.name.ToLower(), ppTa.text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
        }
        
        termsOfUse = new Dictionary<string, string[]>();
        foreach (var touTa in Resources.LoadAll("Text/TermsOfUse").Select(o => o as TextAsset))
        {
            termsOfUse.Add(touTa.name.ToLower(), touTa.text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
        }
		
		Grenade = this.GetGunScript(Gun.MechEnum.HandGrenade);
		Grenade.Cooldown = 500;
		Grenade.Damage = 100;
		Grenade.BulletMass = 10;
		Grenade.BulletSpeed = 10;
		Grenade.Custom = 2;
		
		ClasterPart = this.GetGunScript(Gun.MechEnum.HandGrenade);
		ClasterPart.Cooldown = 500;
		ClasterPart.Damage = 50;
		ClasterPart.BulletMass = 5;
		ClasterPart.BulletSpeed = 10;
		ClasterPart.Custom = 1;

        guns = new Dictionary<string, Gun>();
        if (stuffNode["weapons"] != null)
        {
            foreach (XmlNode xml in stuffNode["weapons"].ChildNodes)
            {
                // The XML mech type is offset by one before the cast, so mech_type 0 maps to enum
                // value 1; the byte cast keeps only the low eight bits, so 255 + 1 = 256 wraps to
                // 0.
                Gun.MechEnum mech = (Gun.MechEnum)(byte)(Helper.GetAttrInt(xml, "mech_type") + 1);
                // GetGunScript picks the Gun subclass from the mech; any mech it does not list
                // becomes a RifleGun.
                Gun item = GetGunScript(mech);
                item.MeshType = mech;
                item.ItemType = InventoryItem.ItemTypeEnum.Weapon;
                item.Key = Helper.GetAttrStr(xml, "key");
                item.Level = Helper.GetAttrInt(xml, "level");
                item.Price = Helper.GetAttrInt(xml, "price");
                item.CurrencyType = (CurrencyEnum)Helper.GetAttrInt(xml, "currency");
                item.Accuracy = Helper.GetAttrInt(xml, "accuracy");
                item.BulletMass = Helper.GetAttrInt(xml, "bullet_mass");
                item.BulletSpeed = Helper.GetAttrInt(xml, "bullet_speed");
                item.TotalBullets = Helper.GetAttrInt(xml, "clip_size");
                item.Cooldown = Helper.GetAttrInt(xml, "cooldown");
                item.Custom = Helper.GetAttrFloat(xml, "custom");
                item.Damage = Helper.GetAttrInt(xml, "damage");
                item.CanBuy = Helper.GetAttrBool(xml, "can_buy");
                item.Id = Helper.GetAttrInt(xml, "id");
                guns.Add(item.Key, item);
            }
        }

        Armors = new List<ArmorItem>();
        if (stuffNode["armors"] != null)
        {
            foreach (XmlNode xml in stuffNode["armors"].ChildNodes)
            {
                ArmorItem item = new ArmorItem();
                // Armor type is offset by one in the same way, so armor_type 0 becomes slot value
                // 1.
                item.Slot = (EquipItem.SlotEnum)(Helper.GetAttrInt(xml, "armor_type") + 1);
                item.ItemType = InventoryItem.ItemTypeEnum.Armor;
                item.Key = Helper.GetAttrStr(xml, "key");
                item.Level = Helper.GetAttrInt(xml, "level");
                item.Price = Helper.GetAttrInt(xml, "price");
                item.CurrencyType = (CurrencyEnum)Helper.GetAttrInt(xml, "currency");
                item.Armor = Helper.GetAttrInt(xml, "armor");
                item.Health = Helper.GetAttrInt(xml, "hp");
                item.CanBuy = Helper.GetAttrBool(xml, "can_buy");
                item.Id = Helper.GetAttrInt(xml, "id");
                Armors.Add(item);
            }
        }

        Maps = new List<Map>();
        // Placeholder map added ahead of the XML maps with only a key set; missions exclude it by
        // this key when they fall back to all maps.
        Maps.Add(new Map { Key = "tutorial_level" });

        if (stuffNode["maps"] != null)
        {
            foreach (XmlNode xml in stuffNode["maps"].ChildNodes)
            {
                Map m = new Map();
                m.Key = Helper.GetAttrStr(xml, "key");
                m.Id = Helper.GetAttrInt(xml, "id");
                m.MinLevel = Helper.GetAttrInt(xml, "min_level");
                m.MaxLevel = Helper.GetAttrInt(xml, "max_level");
                Maps.Add(m);
            }
        }
        // Called once Maps holds the tutorial entry and all XML maps.
        NpcManager.Instance.LoadWaypointMaps();

        Gears = new List<GearItem>();
        if (stuffNode["gears"] != null)
        {
            foreach (XmlNode xml in stuffNode["gears"].ChildNodes)
            {
                GearItem i = new GearItem();
                i.ActionType = Helper.GetAttrInt(xml, "action_type");
                i.ItemType = InventoryItem.ItemTypeEnum.Gear;
                i.CanBuy = Helper.GetAttrBool(xml, "can_buy");
                i.Price = Helper.GetAttrInt(xml, "price");
                i.CurrencyType = (CurrencyEnum)Helper.GetAttrInt(xml, "currency");
                i.Id = Helper.GetAttrInt(xml, "id");
                i.Amount = Helper.GetAttrInt(xml, "amount");
                i.MaxCount = Helper.GetAttrInt(xml, "max_value");
                // gear_type is cast directly, without the +1 offset used for weapons and armors.
                i.Slot = (GearItem.SlotEnum)Helper.GetAttrInt(xml, "gear_type");
                i.Key = Helper.GetAttrStr(xml, "key");
                Gears.Add(i);
            }

        }

        Premiums = new List<PremiumItem>();
        if (stuffNode["premiums"] != null)
        {
            foreach (XmlNode xml in stuffNode["premiums"].ChildNodes)
            {
                PremiumItem p = new PremiumItem();
                p.ItemType = InventoryItem.ItemTypeEnum.Premium;
                p.CurrencyType = (CurrencyEnum)Helper.GetAttrInt(xml, "currency");
                p.Days = Helper.GetAttrInt(xml, "days");
                p.Key = Helper.GetAttrStr(xml, "key");
                p.Id = Helper.GetAttrInt(xml, "id");
                p.Price = Helper.GetAttrInt(xml, "price");
                // A missing can_buy means buyable for premiums, whereas weapons, armors and gears
                // read the attribute unconditionally.
                if (xml.Attributes["can_buy"] != null)
                {
                    p.CanBuy = Helper.GetAttrBool(xml, "can_buy");
                }
                else
                {
                    p.CanBuy = true;
                }
                Premiums.Add(p);
            }
        }

        Sales = new List<SaleInfo>();
        if (stuffNode["sales"] != null)
        {
            foreach (XmlNode xml in stuffNode["sales"].ChildNodes)
            {
                // Sale nodes with no child content nodes are skipped before anything is parsed.
                if (xml.ChildNodes.Count == 0)
                {
                    continue;
                }
                SaleInfo info = new SaleInfo();

                string t = Helper.GetAttrStr(xml, "sale_type", string.Empty);
                // An unrecognized or missing sale_type leaves SaleType unchanged.
                switch (t)
                {
                    case "sale":
                        info.SaleType = SaleInfo.TypeSale.Sale;
                        break;
                    case "bestseller":
                        info.SaleType = SaleInfo.TypeSale.BestSeller;
                        break;
                    case "new":
                        info.SaleType = SaleInfo.TypeSale.New;
                        break;
                    case "special offer":
                        info.SaleType = SaleInfo.TypeSale.SpecialOffer;
                        break;
                }

                info.Key = Helper.GetAttrStr(xml, "key");
                info.Price = Helper.GetAttrInt(xml, "price");
                info.Id = Helper.GetAttrInt(xml, "id");
                info.Level = Helper.GetAttrInt(xml, "level");
                info.Discount = Helper.GetAttrInt(xml, "discount");
                info.CurrencyType = (CurrencyEnum)Helper.GetAttrInt(xml, "currency");
                info.StartTime = Helper.ParseUTCDate(Helper.GetAttrStr(xml, "start_time"));
                info.DayOfWeek = Helper.GetAttrInt(xml, "weekday");
                info.EndTime = Helper.ParseUTCDate(Helper.GetAttrStr(xml, "end_time"));
                info.Enabled = Helper.GetAttrBool(xml, "enabled");
                // ParseContents resolves each child against the weapon, armor, gear and premium
                // lists loaded above.
                info.Contents = ParseContents(xml.ChildNodes);
                // Reconstructs the pre-discount price as text: price 80 with discount 20 gives 100
                // * 80 / 80 = 100, rounded to the nearest integer.
                info.OldPrice = Mathf.RoundToInt((100f * info.Price / (100f - info.Discount))).ToString();

                // A sale whose parsed contents list is empty is dropped, which lets
                // UpdateOnReciveAllData read Contents[0].
                if (info.Contents.Count == 0)
                {
                    continue;
                }

                Sales.Add(info);
            }
        }

        Iaps = new List<IapInfo>();
        if (stuffNode["iaps"] != null)
        {
            foreach (XmlNode iapNode in stuffNode["iaps"].ChildNodes)
            {
                // IAP nodes without child content nodes are skipped.
                if (iapNode.ChildNodes.Count == 0)
                {
                    continue;
                }
                IapInfo info = null;
                XmlNode bonusItem = iapNode.ChildNodes[0];

                // A single "stuff currency" child makes a plain currency pack carrying meta,
                // amount and currency; any other content, or more than one child, makes a bundle
                // of resolved catalog items.
                if (iapNode.ChildNodes.Count == 1 && Helper.GetAttrStr(bonusItem, "content_type") == "stuff currency")
                {
                    info = new IapCurrency()
                    {
                        Meta = Helper.GetAttrStr(iapNode, "meta"),
                        Amount = Helper.GetAttrInt(bonusItem, "amount"),
                        Currency = (CurrencyEnum)Helper.GetAttrInt(bonusItem, "content_id")
                    };
                }
                else
                {
                    info = new IapBundle()
                    {
                        Contents = ParseContents(iapNode.ChildNodes)
                    };
                }

                info.Level = Helper.GetAttrInt(iapNode, "level");                
                info.Key = Helper.GetAttrStr(iapNode, "product_id");
                info.DollarPrice = Helper.GetAttrFloat(iapNode, "price");
                // Formatted with the en-US culture, so the display does not depend on the device
                // locale; 4.99 becomes "$4.99".
                info.DisplayPrice = info.DollarPrice.ToString("c", new CultureInfo("en-US"));
                info.Discount = Helper.GetAttrInt(iapNode, "discount");
                // The old price divides by the remaining fraction: 4.99 with discount 50 gives
                // 4.99 / 0.5 = 9.98, shown as "$9.98".
                double d=( (info.DollarPrice / ((100f - info.Discount) / 100f)));
                info.OldPrice = d.ToString("c", new CultureInfo("en-US"));
                info.Id = Helper.GetAttrInt(iapNode, "id");                
                info.StartTime = Helper.ParseUTCDate(Helper.GetAttrStr(iapNode, "start_time"));
                info.EndTime = Helper.ParseUTCDate(Helper.GetAttrStr(iapNode, "end_time"));
                // A malformed value makes TimeSpan.Parse throw, which ends Load here.
                var timePressing = TimeSpan.Parse(Helper.GetAttrStr(iapNode, "time_pressing"));
                // A positive span marks the IAP as a timed offer; zero or negative sets
                // TimePressing to null instead.
                if (timePressing.TotalSeconds > 0)
                {
                    info.Offer = true;
                    // A stored "present_" + key value is read back as DateTime binary ticks and
                    // used in place of the configured span.
                    if (PlayerPrefs.HasKey("present_"+info.Key))
                    {
                        info.TimePressing = DateTime.FromBinary(long.Parse(PlayerPrefs.GetString("present_" + info.Key)));                        
                    }
                    else
                    {
                        info.PressingTime = timePressing;
                    }                    
                }
                else
                {
                    info.TimePressing = null;
                }

                Iaps.Add(info);

            }

            // Icons are built only after every IAP is parsed; currency packs are excluded by the
            // type filter.
            foreach (IapBundle bundle in Iaps.Where(o => o is IapBundle).Select(o => o as IapBundle))
            {
                BuildIapBundleIcon(bundle);
            }
        }

		// The shop is initialized only in non-debug builds, after Iaps is filled; an exception is
		// logged so the rest of Load still runs.
		if (!Debug.isDebugBuild)
		{
			try
			{
				IAPManager.Instance.InitShop();
			} 
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

        Missions = new List<Mission>();
        if (stuffNode["quests"] != null)
        {
            foreach (XmlNode xml in stuffNode["quests"].ChildNodes)
            {
                int type = Helper.GetAttrInt(xml, "quest_type");
                // Quest types that are not values of MissionEnum are skipped.
                if (!Enum.IsDefined(typeof(MissionEnum), type))
                {
                    continue;
                }

                MissionEnum missionType = (MissionEnum)type;
                Mission m;
                // TrialGun creates a TrialMission, both ranked types a RepeatableMission, and
                // every other type a base Mission.
                switch (missionType)
                {
                    case MissionEnum.TrialGun:
                        m = new TrialMission();
                        break;
                    case MissionEnum.RankedSolo:
                        m = new RepeatableMission();
                        break;
                    case MissionEnum.RankedTDM:
                        m = new RepeatableMission();
                        break;
                    default:
                        m = new Mission();
                        break;
                }
                m.Id = Helper.GetAttrInt(xml, "id");
                m.Key = Helper.GetAttrStr(xml, "key");
                m.ActionCount = Helper.GetAttrInt(xml, "value");
                m.Type = missionType;
                m.MapGroup = Helper.GetAttrInt(xml, "map_group");
                m.Slot = Helper.GetAttrInt(xml, "slot");
                m.Maps = new List<Map>();
                // Each child's inner text is parsed as a map id and matched against Maps; ids with
                // no map are dropped, non-numeric text makes int.Parse throw, and with several
                // maps sharing an id the first is taken.
                foreach (var map in from XmlNode child in xml.ChildNodes select Maps.FirstOrDefault(o => o.Id == int.Parse(child.InnerText)) into map where map != null select map)
                {
                    m.Maps.Add(map);
                }
                // A mission that names no known map gets every map except the tutorial
                // placeholder.
                if (m.Maps.Count == 0)
                {
                    m.Maps = new List<Map>(Maps.Where(o => o.Key != "tutorial_level"));
                }
                m.RewardSoft = Helper.GetAttrInt(xml, "reward_soft");
                m.RewardHard = Helper.GetAttrInt(xml, "reward_hard");
                m.RewardExp = Helper.GetAttrInt(xml, "reward_exp");

                Missions.Add(m);
            }
        }

        if (stuffNode["stuff"] != null)
        {
            // Every node is read as a PremiumItem, but only the two recognized keys are kept; if a
            // key repeats, the last matching node wins.
            foreach (XmlNode xml in stuffNode["stuff"].ChildNodes)
            {
                var item = new PremiumItem();
                item.CurrencyType = (CurrencyEnum)Helper.GetAttrInt(xml, "currency");
                item.Key = Helper.GetAttrStr(xml, "key");
                item.Id = Helper.GetAttrInt(xml, "id");
                item.Price = Helper.GetAttrInt(xml, "price");
                if (item.Key == "more_quests")
                {
                    UpdateMissionsItem = item;
                }
				if (item.Key == "reroll_wheel")
				{
					WheelRerollItem = item;
				}
            }
        }

        if (stuffNode["ladder"] != null)
        {
            LadderScores = new List<LadderScore>();
            foreach (XmlNode leagueNode in stuffNode["ladder"].ChildNodes)
            {
                // Each division under each league becomes one entry, carrying its parent league's
                // index.
                foreach (XmlNode divisionNode in leagueNode.ChildNodes)
                {
                    LadderScore item = new LadderScore();
                    item.League = Helper.GetAttrInt(leagueNode, "index");
                    item.Division = Helper.GetAttrInt(divisionNode, "index");
                    item.MaxValue = Helper.GetAttrInt(divisionNode, "max_elo");
                    item.MinValue = Helper.GetAttrInt(divisionNode, "min_elo");
                    // Rewards come from the division's first child only; without one they stay at
                    // their defaults.
                    if (divisionNode.FirstChild != null)
                    {
                        item.SoftReward = Helper.GetAttrInt(divisionNode.FirstChild, "reward_soft");
                        item.HardReward = Helper.GetAttrInt(divisionNode.FirstChild, "reward_hard");
                    }
                    LadderScores.Add(item);
                }
                // The whole list is re-sorted by Index after each league is added, so the final
                // order is by Index across all leagues.
                LadderScores = new List<LadderScore>(LadderScores.OrderBy(o => o.Index));
            }
        }        

        // Returns without setting IsReady when either weapons or armors are empty, after every
        // other section has loaded.
        if (Armors.Count == 0 || Guns.Count == 0)
        {
            return;
        }

        IsReady = true;

    }

    /// <summary>
    /// Copies the icon of the first premium, armor, weapon, soft-currency and hard-currency entry
    /// in the bundle onto the matching icon slot; kinds the bundle lacks leave their slot unset.
    /// </summary>
    private  void BuildIapBundleIcon(IapBundle bundle)
    {
        PremiumItem prem = bundle.Contents.FirstOrDefault(o => o is PremiumItem) as PremiumItem;
        ArmorItem armor = bundle.Contents.FirstOrDefault(o => o is ArmorItem) as ArmorItem;
        Gun gun = bundle.Contents.FirstOrDefault(o => o is Gun) as Gun;
        CurrencyItem softCurr = bundle.Contents.FirstOrDefault(o => o is CurrencyItem && ((CurrencyItem)o).Currency == CurrencyEnum.Soft) as CurrencyItem;
        CurrencyItem hardCurr = bundle.Contents.FirstOrDefault(o => o is CurrencyItem && ((CurrencyItem)o).Currency == CurrencyEnum.Hard) as CurrencyItem;
        if (prem != null)
        {
            bundle.IconPremium = prem.Icon;
        }
        if (armor != null)
        {
            bundle.IconArmor = armor.Icon;
        }
        if (gun != null)
        {
            bundle.IconWeapon = gun.Icon;
        }
        if (softCurr != null)
        {
            bundle.IconCurrencySoft = softCurr.Icon;
        }
        if (hardCurr != null)
        {
            bundle.IconCurrencyHard = hardCurr.Icon;
        }
    }

	/// <summary>
	/// Two passes over Sales: the first clears SaleItem on the single item of each non-bundle sale
	/// unless that item is trial-discounted, and the second sets it to the sale when the sale can
	/// be bought. Clearing first means an item whose sale is no longer buyable loses its link, and
	/// an item with several buyable sales ends with the last one in list order. Any exception is
	/// logged and stops the remaining work.
	/// </summary>
	public void UpdateOnReciveAllData()
	{
		try
		{
			foreach (var sale in Sales)
			{
				// Index 0 exists because Load drops sales with no contents; a null first entry
				// fails the type test and is passed over.
				if (!sale.IsBundle && sale.Contents[0] is InventoryItem)
				{
					var item = sale.Contents[0] as InventoryItem;
					if (!item.IsTrialDiscounted)
					{
						item.SaleItem = null;
					}
					else
					{
						continue;
					}
				}
			}

			foreach (var sale in Sales)
			{
				if (!sale.IsBundle && sale.Contents[0] is InventoryItem)
				{
					var item = sale.Contents[0] as InventoryItem;
					if (item.IsTrialDiscounted)
					{
						continue;
					}
					else
					if (sale.CanBuy)
					{
						item.SaleItem = sale;
					}
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

    /// <summary>
    /// Resolves each node with ParseItem and adds the result through AddNewOnly; nodes that match
    /// nothing yield null from ParseItem.
    /// </summary>
    public List<ISliderItem> ParseContents(XmlNodeList node)
    {
        List<ISliderItem> contents = new List<ISliderItem>();
        foreach (XmlNode xml in node)
        {
            var itm = ParseItem(xml);
            contents.AddNewOnly(itm);
        }
        return contents;
    }

    /// <summary>
    /// Looks the content id up in the shared Instance's catalog list for the given type; currency
    /// nodes build a new CurrencyItem instead, and unknown types or ids with no match return null.
    /// </summary>
    public ISliderItem ParseItem(XmlNode node)
    {
        int id = Helper.GetAttrInt(node, "content_id");
        switch (Helper.GetAttrStr(node, "content_type"))
        {
            case "stuff armor":
                return Instance.Armors.FirstOrDefault(a => a.Id == id);

            case "stuff weapon":
                return Instance.Guns.FirstOrDefault(g => g.Id == id);

            case "stuff gear":
                return Instance.Gears.FirstOrDefault(g => g.Id == id);

            case "stuff currency":
                return LoadCurrencyBundle(node);

            case "stuff premium":
                return Instance.Premiums.FirstOrDefault(o => o.Id == id);
        }
        return null;
    }

    /// <summary>
    /// The content_id attribute holds the currency enum value and amount holds the quantity.
    /// </summary>
    public CurrencyItem LoadCurrencyBundle(XmlNode node)
    {
        return new CurrencyItem()
        {
            Amount = Helper.GetAttrInt(node, "amount"),
            Currency = (CurrencyEnum)Helper.GetAttrInt(node, "content_id")
        };
    }

    /// <summary>
    /// Returns a new object on every call, so no two callers share a Gun instance.
    /// </summary>
    private Gun GetGunScript(Gun.MechEnum t)
    {
        switch (t)
        {
            case Gun.MechEnum.HandGrenade:
                return new GrenadeGun();
            case Gun.MechEnum.Launcher:
                return new LauncherGun();
            case Gun.MechEnum.Shotgun:
                return new ShotGun();
            case Gun.MechEnum.Melee:
                return new MeleeGun();
            default:
                return new RifleGun();
        }
    }

    /// <summary>
    /// Returns null for an unknown key; a null key makes ContainsKey throw.
    /// </summary>
    public Gun GetGun(string key)
    {
        if (guns.ContainsKey(key))
        {
            return guns[key];
        }
        return null;
    }
}
