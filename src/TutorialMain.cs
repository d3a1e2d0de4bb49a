/*
 * Tutorial state machine that locks battle controls, restores the player's saved tutorial step and
 * drives shop highlights and assistant phrases for the shop and premium lessons. The constructor
 * reads the saved progress. Init must then be called to publish Instance, look up the items the
 * lessons use, normalise the saved step and resume it by highlighting an item, drawing a phrase or
 * queuing delayed work. SetStage also reports the step number to WebClient, while direct State
 * assignments change it only locally.
 */
using System.Linq;
using UnityEngine;
using UnityEngineInternal;

public class TutorialMain
{
    public Gun WeaponToBuy { get; private set; }
    public ArmorItem PantsToBuy { get; private set; }
    public GearItem PremAmmo{ get; private set; }
    public GearItem PremHeal{ get; private set; }
    public GearItem PremGranade{ get; private set; }
    
    //premium item
    public PremiumItem PremItemToBuy { get; private set; }
    public Gun TrialGun { get; private set; }

    /// <summary>
    /// The numbers are stored as the saved tutorial progress, so they must stay stable; unnumbered
    /// members count on from the previous one, e.g. GoodShot 26, BuyGrenade 51, CompleteTutorial
    /// 303.
    /// </summary>
    public enum StateEnum
    {
        None = 0,

        Init = 1,
	   
        Lesson1 = 2,
        Lesson2 = 3,
 
        FirstPlay = 4,
        
        MoveToWaypoint1 = 22,
        MoveToWaypoint2 = 23,
        MoveToWaypoint3 = 24,
	    
        Shoot1 = 25,
        GoodShot,
	    
        Reload,
        ReloadStarted,
		
        OpenGears = 50,
        BuyGrenade,
        GrenadeThrow,
        GrenadeFly,
        NeedHeal,
        Practice1,
        Practice1End,
	 
        EndTutorial1 = 100,
        NewLevelOpenShop,
        BuySniper,
        SniperInfo,
        SwitchToArmor,
        BuyArmor,
        ArmorInfo,
        SwitchToGears,
	    BuyCluster,
        BuyAmmoBox,
        BuyHealBox,

	    CloseArmory = 200,
	    ShowPremInfo,
	    OpenPremium,
	    BuyPremium,
	    
	    OpenTrialGun = 300,
	    GoToBattle,
	    Practice2,
	    CompleteTutorial,

	    BuyAmmo = 1000,
	    ShowFirstMissions=31
    }

    private StateEnum state;
    public StateEnum State
    {
        get { return state; }
        private set
        {
            state = value;
        }
    }

    

    /// <summary>
    /// Movement and shooting are locked in every state except None, Practice1 and Practice2.
    /// </summary>
    public bool LockMoveShoot
    {
        get
        {
            return State != StateEnum.None &&
                   State != StateEnum.Practice1&&
                   State!= StateEnum.Practice2;
        }
    }

    public bool LockButtons
    {
        get { return State == StateEnum.Practice1; }
    }

    public enum FullGoStateEnum
    {
        None,
        Instruction2
    }

    /// <summary>
    /// Hides the battle sticks during a scripted tutorial scene (except at Instruction2); no step
    /// of this tutorial sets it.
    /// </summary>
    public bool GlobalHide { get; set; }

    public FullGoStateEnum MovieFullGoStage { get; set; }


    public static TutorialMain Instance { get; set; }


    public TutorialMain()
    {
        // Provisional value from the save; Init recomputes it.
        State = (StateEnum)WebClient.Instance.CharacterData.TutorialProgress;
    }

    public void Init()
    {
        Instance = this;
        
        WeaponToBuy = StuffManager.Instance.GetGun("sniperrifle1");
        // First throws if no item has the key, so each of these keys must exist in StuffManager.
        PantsToBuy = StuffManager.Instance.Armors.First(o=>o.Key == "legs3");

        //premium 
        PremAmmo = StuffManager.Instance.Gears.First(o=>o.Key == "premium_ammo");
        PremHeal = StuffManager.Instance.Gears.First(o=>o.Key == "premium_health");
        PremGranade = StuffManager.Instance.Gears.First(o=>o.Key == "premium_grenade");
        PremItemToBuy = StuffManager.Instance.Premiums.First(o=>o.Key == "premium_2");
        TrialGun = StuffManager.Instance.GetGun("rifle_premium_1");
       
        
        // Saved steps below 100 restart from None, which the final block turns into Init; 299,
        // which is not a member, resumes at OpenTrialGun.
        if (WebClient.Instance.CharacterData.TutorialProgress < 100)
        {
            State = StateEnum.None;
        }
        else if (WebClient.Instance.CharacterData.TutorialProgress == 299)
        {
            State = StateEnum.OpenTrialGun;
        }
        else
        {
            State = (StateEnum)WebClient.Instance.CharacterData.TutorialProgress;
        }

        // A positive TutorStageFix overrides the step and is reported through SetStage, then is
        // set to -1 so it applies only once.
        if (LoginGui.TutorStageFix > 0)
        {
            Debug.Log("fix tutor stage");
            SetStage((StateEnum)LoginGui.TutorStageFix);
        }

        LoginGui.TutorStageFix = -1;
        
        // A saved Practice2 is reported as CompleteTutorial, and a completed tutorial ends here at
        // None with nothing shown.
        if (State == StateEnum.Practice2)
        {
            SetStage(StateEnum.CompleteTutorial);
        }
        
        if (State == StateEnum.CompleteTutorial)
        {
            State = StateEnum.None;
            return;
        }
        
        // The sniper purchase steps fall back to EndTutorial1, which no branch below resumes.
        if (State == StateEnum.NewLevelOpenShop||State == StateEnum.BuySniper)
        {
            State = StateEnum.EndTutorial1;
        }

        if(State == StateEnum.SniperInfo||State == StateEnum.SwitchToArmor||State == StateEnum.BuyArmor)
        {
            // From the sniper info and armor steps, the weapon tab is selected and the armor
            // lesson restarts at SwitchToArmor.
            Shop.Instance.SelectItemTab(WeaponToBuy);
            BuyPants();
        }

        else if (State == StateEnum.ArmorInfo)
        {
            Shop.Instance.SelectItemTab(PantsToBuy);
            SwitchToGears();
        }
        else if (State == StateEnum.SwitchToGears)
        {
            Shop.Instance.SelectItemTab(PremGranade);
            TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right,250, Screen.height*0.2f);
            // Set directly, so the move to BuyCluster is not reported to WebClient.
            State = StateEnum.BuyCluster;
        }
        else if(State == StateEnum.BuyCluster)
        {
            Shop.Instance.SelectItemTab(PremGranade);
            TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right,260, Screen.height*0.2f);
        }
        else if(State == StateEnum.BuyAmmoBox)
        {
            Shop.Instance.SelectItemTab(PremAmmo);
            TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right,270, Screen.height*0.2f);
        }
        
        else if (State == StateEnum.BuyHealBox||State == StateEnum.CloseArmory||State == StateEnum.ShowPremInfo||State==StateEnum.OpenPremium||State == StateEnum.BuyPremium)
        {
            // All later shop and premium steps restart at ShowPremInfo; the queued callback checks
            // GUIManager.Instance.Tutorial and moves it to OpenPremium only if it is still at
            // ShowPremInfo.
            SetStage(StateEnum.ShowPremInfo);
            TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left,280, TutorialAssistant.PositionTextEnum.Center);
                
            Worker.Instance.AddWork(8, () =>
            {
                if (GUIManager.Instance.Tutorial.State == StateEnum.ShowPremInfo)
                {
                    GUIManager.Instance.Tutorial.SetStage(StateEnum.OpenPremium);
                    TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left,290, TutorialAssistant.PositionTextEnum.Center);
                    Shop.Instance.HighlightItemGroup(GUIManager.Instance.Tutorial.PremItemToBuy);
                }
            });
            
        }
        else if (State == StateEnum.OpenTrialGun||State == StateEnum.GoToBattle)
        {
            SetStage(StateEnum.OpenTrialGun);
            WebClient.Instance.CharacterData.AddBundleContentItem(GUIManager.Instance.Tutorial.PremItemToBuy,true);
            GUIManager.Instance.window = GUIManager.WindowEnum.MainMenu;

            Worker.Instance.AddWork(3, () =>
            {
                // The trial mission is added only if the player is still on the main menu in the
                // char scene when the callback runs.
                if (GUIManager.Instance.window == GUIManager.WindowEnum.MainMenu &&
                    Application.loadedLevelName == "char")
                {
                    TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left,310, TutorialAssistant.PositionTextEnum.Center);
                    MissionManager.Instance.AddTrialMission(GUIManager.Instance.Tutorial.TrialGun);
                    GUIManager.Instance.window = GUIManager.WindowEnum.Missions;
                }
                    
                    
            });
        }
        
        if (State == StateEnum.None||State == StateEnum.Init)
        {
            // A fresh or restarted tutorial begins at Init, with phrase 10 in top placement, the
            // tutorial mission and an analytics start event.
            SetStage(StateEnum.Init);
            TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Left,10, TutorialAssistant.PositionTextEnum.Top);
            MissionManager.Instance.AddTutorialMission();
            AnalyticsManager.Instance.LogEvent("tutorial", "completion", "start");

        }
    }


  


    /// <summary>
    /// Each of these three helpers reports its step, then highlights or selects a shop item and
    /// draws a right-side phrase raised by 20% of screen height.
    /// </summary>
    public void SwitchToGears()
    {
        SetStage(StateEnum.SwitchToGears);
        Shop.Instance.HighlightItemGroup(PremGranade);
        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right,240, Screen.height*0.2f);
    }
    
    public void BuyGrenades()
    {
        SetStage(StateEnum.BuyCluster);
        Shop.Instance.SelectItemTab(PremGranade);
        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right,250, Screen.height*0.2f);
    }

    public void BuyPants()
    {
        SetStage(StateEnum.SwitchToArmor);
        TutorialAssistant.instance.Draw(TutorialAssistant.PositionEnum.Right,210, Screen.height*0.2f);
        Shop.Instance.HighlightItemGroup(PantsToBuy);
    }

    /// <summary>
    /// Stores the step and reports its number to WebClient for every step except BuyAmmo.
    /// </summary>
    public void SetStage(StateEnum state)
    {
        State = state;
        if (State != StateEnum.BuyAmmo) WebClient.TutorialStage((int)state);
    }
}
