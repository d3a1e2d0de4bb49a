/*
 * Holds the local player's profile, currencies and owned items, filled from a server XML node by
 * Load and then changed in place as shop content is granted. Load creates the Currency dictionary
 * and the mission list, and it appends server-sent weapons and armors to the starter lists the
 * constructor seeds. AddBundleContentItem sends currency content to the Currency totals and
 * inventory content to AddInventoryItem, which adds to the owned collections and can deduct the
 * price. The CanBuy and CanEquip checks compare those collections and item levels against the
 * player's level. Premium status is worked out from a private UTC end date compared with the
 * current time.
 */
using System.Xml;
using System.Collections.Generic;
using System;
#pragma warning disable 0618
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
#pragma warning restore 0618

/// <summary>
/// Player Character Data manager. Load data here when game started
/// </summary>
class CharacterData
{
    /// <summary>
    /// Backing value for Exp, always written through its clamping setter.
    /// </summary>
    int exp;
    /// <summary>
    /// Premium end time in UTC. It stays at DateTime.MinValue until Load or a premium purchase sets
    /// it, so PremiumElapsed is negative and the player is not premium.
    /// </summary>
    DateTime endPremDate;

    public CharacterData()
    {
        // Starter items owned before any server data. Load adds to these lists and does not
        // replace them.
        PurchasedArmors = new List<string>() { "head1", "body1", "legs1" };
        PurchasedGuns = new List<string>() { "rifle1", "melee1" };

        // Item key mapped to an owned count, filled by AddInventoryItem and Load.
        PurchasedUsable = new Dictionary<string, int>();
        PurchasedGears = new Dictionary<string, int>();

        ProfileInfo = new ProfileInfo();
    }

    public ProfileInfo ProfileInfo { get; set; }

    public string Name { get { return ProfileInfo.Name; } }
    public int Level { get { return ProfileInfo.Level; } }
    public bool IsMaxLevel { get { return ProfileInfo.Level >= 30; } }
    /// <summary>
    /// Values are clamped to the range 0 to ExpToNextLevel. That bound depends on Level, which is
    /// why Load sets the level before the experience.
    /// </summary>
    public int Exp { get { return exp; } set { exp = Mathf.Clamp(value, 0, ExpToNextLevel); } }
    /// <summary>
    /// At level 30 or above the progress reads as full, whatever Exp holds.
    /// </summary>
    public float ExpProgress { get { return IsMaxLevel ? 1.0f : (float)Exp / ExpToNextLevel; } }

    public Dictionary<CurrencyEnum, int> Currency { get; set; }
    public LadderScore CurrentLeague { get; set; }
    public LadderScore NextLeague { get; set; }

    public string SupportId { get; private set; }

    public List<string> PurchasedGuns { get; set; }
    public List<string> PurchasedArmors { get; private set; }
    public Dictionary<string, int> PurchasedUsable { get; private set; }
    public Dictionary<string, int> PurchasedGears { get; private set; }

    public bool IsCheater { get; private set; }
    public int Warnings { get; private set; }

    public List<int> Missions { get; set; }
    public DateTime RegistrationDate { get; set; }

    public DateTime QuestUpdateTime { get; set; }
    public DateTime WheelFreeTime { get; set; }

    /// <summary>
    /// Because exp / 1000 is integer division, the value is truncated before CeilToInt, so the
    /// result is rounded down to whole thousands. At level 1: 1*2*85 + 2*900 = 1970, which gives
    /// 1000. At level 5: 2550 + 5400 = 7950, which gives 7000.
    /// </summary>
    public int ExpToNextLevel { get { int exp = Level * (Level + 1) * 85 + (Level + 1) * 900; exp = (int)(Mathf.CeilToInt(exp / 1000)) * 1000; return exp; } }

    public bool IsPremiumPlayer { get { return PremiumElapsed.TotalSeconds > 0; } }
    /// <summary>
    /// Remaining days are rounded up and never negative: 1.2 days left gives 2, and an expired date
    /// gives 0.
    /// </summary>
    public int PremiumDays { get { return Mathf.Clamp(Mathf.CeilToInt((float)PremiumElapsed.TotalDays), 0, int.MaxValue); } }
    /// <summary>
    /// The same 10000-day threshold marks a premium purchase as permanent in AddInventoryItem.
    /// </summary>
    public bool PremiumUnlimited { get { return PremiumDays > 10000; } }
    public TimeSpan PremiumElapsed { get { return endPremDate - DateTime.UtcNow; } }
    public int TutorialProgress {get; set;}

    /// <summary>
    /// Days in the daily-login streak (Marathon); the server sends none in this version, so it stays 0.
    /// </summary>
    public int Marathon { get; set; }

    /// <summary>
    /// A gear item is usable only if the key is present and its count is above zero.
    /// </summary>
    public bool CanUseGear(string key)
    {
        return PurchasedGears.ContainsKey(key) && PurchasedGears[key] > 0;
    }

    /// <summary>
    /// Only the armor and gun lists are checked, so usable, gear and premium items always count as
    /// not purchased here.
    /// </summary>
    public bool IsItemPurhcased(EquipItem item)
    { 
        if (PurchasedArmors.Contains(item.Key))
            return true;

        if (PurchasedGuns.Contains(item.Key))
            return true;

        return false;
    }

    /// <summary>
    /// The weapon must be owned and its required level must not exceed the player's level.
    /// </summary>
    public bool CanEquipWeapon(Gun gun)
    { 
        return PurchasedGuns.Contains(gun.Key) && gun.Level <= Level;
    }

    public bool CanEquipArmor(ArmorItem item)
    { 
        return PurchasedArmors.Contains(item.Key) && item.Level <= Level;
    }

    /// <summary>
    /// Currency, IAP and premium content is always buyable. Other content is read as an
    /// InventoryItem: armor and weapons also need the level and must not be owned yet, gear needs
    /// only CanBuy, and any other type is refused.
    /// </summary>
    public bool CanBuyCheck(ISliderItem contentItem)
    {
		if(contentItem is IapCurrency || contentItem is CurrencyItem || contentItem is PremiumItem )return true;
		
    	InventoryItem item = contentItem as InventoryItem;
    	
        switch (item.ItemType)
        {
            case InventoryItem.ItemTypeEnum.Armor: return item.CanBuy && Level >= ( item as ArmorItem).Level && !PurchasedArmors.Contains(item.Key);
            case InventoryItem.ItemTypeEnum.Weapon: return item.CanBuy && Level >= (item as Gun).Level && !PurchasedGuns.Contains(item.Key);
            case InventoryItem.ItemTypeEnum.Gear: return item.CanBuy;
        }
		return false;
    }
    
    /// <summary>
    /// Currency content is added to the matching total. spendCurrency is only used for inventory
    /// items, and other content types are ignored.
    /// </summary>
    public void AddBundleContentItem(ISliderItem content,  bool spendCurrency = false) 
    {	
    	if(content is InventoryItem)
   			AddInventoryItem(content as InventoryItem, spendCurrency);
    	else if(content is CurrencyItem)
    	{
    		CurrencyItem currency = content as CurrencyItem;
    		// The dictionary indexer needs the currency key to exist already. Load seeds Soft and
    		// Hard for this.
    		Currency[currency.Currency] += currency.Amount;
    	}
		else if(content is IapCurrency) 
		{
    		IapCurrency currency = content as IapCurrency;
    		Currency[currency.Currency] += currency.Amount;
    	}
    }
    
    /// <summary>
    /// Grants one purchased item, then, only when asked, charges its price.
    /// </summary>
    void AddInventoryItem(InventoryItem item, bool spendCurrency)
    {
        switch (item.ItemType)
        {
            case InventoryItem.ItemTypeEnum.Weapon:
                // The key is appended without checking whether it is already in the list.
                PurchasedGuns.Add(item.Key); 
            
                Achievements.Increment("<achievement-id-buyweapon-1>", 1, 5);
                Achievements.Increment("<achievement-id-buyweapon-2>", 1, 25);
                Achievements.Increment("<achievement-id-buyweapon-3>", 1, 50);
            	// The bought weapon is passed to the mission manager's trial check.
            	MissionManager.Instance.CheckTrialMission(item);
            break;

            case InventoryItem.ItemTypeEnum.Armor: 
                PurchasedArmors.Add(item.Key);
            break;

            case InventoryItem.ItemTypeEnum.Usable:
                UsableItem usable = (UsableItem)item;

                // Each new key is seeded with 0 so that the += below has an entry to add to.
                if (!PurchasedUsable.ContainsKey(usable.Key)) PurchasedUsable[usable.Key] = 0;
                PurchasedUsable[usable.Key] += usable.Amount;
            	// A MaxCount above 0 caps the total, and 0 or less means no cap. For example, 4
            	// owned plus 3 bought with MaxCount 5 leaves 5.
            	if(usable.MaxCount > 0 )PurchasedUsable[usable.Key] = Mathf.Clamp(PurchasedUsable[usable.Key], 0, usable.MaxCount);
            break;

            case InventoryItem.ItemTypeEnum.Gear:
                GearItem gear = (GearItem)item;

                if (!PurchasedGears.ContainsKey(gear.Key)) PurchasedGears[gear.Key] = 0;
                PurchasedGears[gear.Key] += gear.Amount;
                
            	if(gear.MaxCount > 0 )PurchasedGears[gear.Key] = Mathf.Clamp(PurchasedGears[gear.Key], 0, gear.MaxCount);
            break;

			case InventoryItem.ItemTypeEnum.Premium:
				PremiumItem p = item as PremiumItem;
				// If premium has already lapsed, the days count from now and not from the old
				// date. For example, expired 3 days ago plus 7 bought gives 7 days from now, not
				// 4.
				if (PremiumElapsed < TimeSpan.Zero) {
					endPremDate = DateTime.UtcNow;
				}
				
				endPremDate = endPremDate.AddDays(p.Days);
				
				// The hangar is refreshed only while the scene named "char" is loaded.
				if( Application.loadedLevelName == "char"  ) CharScene.Instance.UpdateHangar();
				
				if(p.Days > 10000)
					Shop.Instance.PurhcasePermanentPremium(p);
				break;
				
            // Unknown item types return here, so they are neither granted nor charged.
            default: return;
        }
        
        // A sale price, when present, replaces the base price. No balance check is made before
        // subtracting.
        if (spendCurrency)
        {
        	if(item.SaleItem == null) Currency[item.CurrencyType] -= item.Price;
        	else Currency[item.SaleItem.CurrencyType] -= item.SaleItem.Price;
        }
    }

	/// <summary>
	/// The nickname, level, facebook_id, exp, lifetime stats, is_cheater, warnings, weapons, armors
	/// and gears elements are read without null checks, and int.Parse throws on text that is not a
	/// number, so a missing or malformed element stops the load with an exception.
	/// </summary>
	public void Load(XmlNode node)
	{
		ProfileInfo.Name = node["nickname"].InnerText;
		// The level is set before Exp so that the Exp clamp uses this level's threshold.
		ProfileInfo.Level = int.Parse(node["level"].InnerText);
		ProfileInfo.FacebookId = node["facebook_id"].InnerText;

		Exp = int.Parse(node["exp"].InnerText);
        
        //// load tutor progress.
        if (node["tutor_stage"] != null)
			TutorialProgress = int.Parse(node["tutor_stage"].InnerText);
        
		// The dictionary is rebuilt on every load, with Soft and Hard at 0 even when the server
		// sends no currencies.
		Currency = new Dictionary<CurrencyEnum, int>();
		Currency[CurrencyEnum.Soft] = 0;
		Currency[CurrencyEnum.Hard] = 0;
		
		if (node["currencies"] != null)
		{
			foreach (XmlNode cur in node["currencies"])
			{
				// Each child's id attribute is the integer value of a CurrencyEnum, and its inner
				// text is the amount.
				Currency[(CurrencyEnum)int.Parse(cur.Attributes["id"].Value)] = int.Parse(cur.InnerText);
			}
		}



		#region PURCHASED ITEMS

		if (node["premium_until"] != null)
		{
			try
			{
				// A date that fails to parse is only logged, and the previous end date is kept.
				endPremDate = Helper.ParseUTCDate(node["premium_until"].InnerText);
			} catch(Exception e)
			{
				Debug.LogException(e);
			}
		}

		if (node["gears"] != null)
		{
			foreach (XmlNode gear in node["gears"].ChildNodes)
			{
				// The amount attribute defaults to 0 when it is absent.
				PurchasedGears[gear.InnerText] = Helper.GetAttrInt(gear, "amount", 0);
			}
		}

		// Missions are replaced on each load, unlike the owned weapon and armor lists.
		Missions = new List<int>();

		if (node["quests"] != null)
		{
			foreach (XmlNode mission in node["quests"])
			{
				Missions.AddNewOnly(int.Parse(mission.InnerText));
			}
		}

		if (node["quests_update_time"] != null)
		{
			QuestUpdateTime = Helper.ParseUTCDate(node["quests_update_time"].InnerText);
		}



		#endregion

		#region PLAYER INFO

		if (node["support_id"] != null)
		{
			SupportId = node["support_id"].InnerText;
			// The support id text must parse as an integer, because it also becomes the profile
			// Id.
			ProfileInfo.Id = int.Parse(SupportId);
		}
        
		if (node["created"] != null)
			RegistrationDate = Helper.ParseUTCDate(node["created"].InnerText);

        if (node["max_elo"] != null)
            ProfileInfo.MaxElo = float.Parse(node["max_elo"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
        
        ProfileInfo.Wins        = int.Parse(node["lifetime_wins"].InnerText);
        ProfileInfo.Games       = int.Parse(node["lifetime_games"].InnerText);
        ProfileInfo.Kills       = int.Parse(node["lifetime_kills"].InnerText);
        ProfileInfo.Deaths      = int.Parse(node["lifetime_deaths"].InnerText);
        ProfileInfo.Assists     = int.Parse(node["lifetime_assists"].InnerText);
        ProfileInfo.Headshots   = int.Parse(node["lifetime_headshots"].InnerText);
        ProfileInfo.KillStreak  = int.Parse(node["lifetime_max_killstreak"].InnerText);
        // With zero games this float division gives NaN (0/0) or infinity, which the next check
        // replaces with 0.
        ProfileInfo.WinPercent  = (float)ProfileInfo.Wins / ProfileInfo.Games;

        if (ProfileInfo.Games == 0) 
		{
            ProfileInfo.WinPercent = 0f;
        }

        // If max_elo was absent, the score reported is whatever MaxElo already held, rounded to
        // the nearest integer.
        PluginManager.Instance.ReportScore("<leaderboard-id-rating>", Mathf.RoundToInt(ProfileInfo.MaxElo));
        
        // Only the exact text "1" marks a cheater.
        IsCheater = node["is_cheater"].InnerText == "1";
        Warnings = int.Parse(node["warnings"].InnerText);

		if (node["wheel_time_left"] != null)
		{
			DateTime currentTime = DateTime.UtcNow;
			// The server sends the seconds remaining, which are turned here into an absolute UTC
			// time.
			WheelFreeTime = currentTime.AddSeconds(int.Parse(node["wheel_time_left"].InnerText));
		}

        #endregion

		#region OWNED ITEMS

		foreach (XmlNode weap in node["weapons"])
		{
			PurchasedGuns.Add(weap.InnerText);
		}

		foreach (XmlNode weap in node["armors"])
		{
			PurchasedArmors.Add(weap.InnerText);
		}

		// The same gears children already filled PurchasedGears above, so both dictionaries get
		// the same amounts.
		foreach (XmlNode gear in node["gears"])
		{
			PurchasedUsable[gear.InnerText] = Helper.GetAttrInt(gear, "amount", 0);
		}

		#endregion

		
        // The thresholds unlock at levels 5, 15 and 30.
        if (Level > 4) Achievements.Unlock("<achievement-id-civilian>");
        if (Level > 14) Achievements.Unlock("<achievement-id-small-pants>");
        if (Level > 29) Achievements.Unlock("<achievement-id-big-league>");

        if (FunzayManager.Instance != null) FunzayManager.Instance.SetPlayerLevel(Level);
    }
}
