/*
 * Computes end-of-match experience and soft-currency rewards from static base amounts, the
 * mission's rewards and the player's premium status. Callers set IsMatchWinner and
 * isMissionComplete before Calc. Calc copies those flags into two DataRow instances, and each row
 * derives its total through chained properties. Calc also predicts a level-up by comparing current
 * experience plus the gain with ExpToNextLevel, and when that happens it logs a Facebook
 * achieved-level event. EloFormated formats the rating change separately.
 */
using Facebook;
using UnityEngine;

public class RewardInfo
{
    private int oldExp = 0;
    private int newExp = 0;
    private int expToLevel = 0;

    /// <summary>
    /// Static base rewards shared by every instance and read in Calc.
    /// </summary>
    public static int WinRewardExp { get; set; }

    public static int WinRewardSoft { get; set; }

    public static int LoseRewardExp { get; set; }

    public static int LoseRewardSoft { get; set; }

    public GameTypeEnum GameType { get; set; }

    public string MapKey { get; set; }

    public bool IsMatchWinner { get; set; }

    public bool isMissionComplete { get; set; }

    public bool IsNewLevel { get; set; }

    public DataRow Exp { get; set; }

    public DataRow Money { get; set; }

    public float EloChange { get; set; }

    public string EloFormated 
    { get
        {
            string result = string.Empty;
            // Gains get a leading plus sign. A change of exactly zero yields an empty string.
            if (EloChange > 0) result = string.Format("+{0}", RoundedElo);
            if (EloChange < 0) result = string.Format("{0}", RoundedElo);
            return result;
        }
    }

    private string RoundedElo
    {
        get
        {
            // Changes smaller than 1 keep two decimals so they do not round to 0. 0.456 gives
            // "0.46", -0.3 gives "-0.30" and 12.6 gives "13".
            if (Mathf.Abs(EloChange) < 1f) return EloChange.ToString("0.00");
            else return Mathf.RoundToInt(EloChange).ToString();
        }
    }

    public void Calc(Mission miss)
    {
        Exp = new DataRow(miss.RewardExp, WinRewardExp, LoseRewardExp) { Misssion = miss };
        Money = new DataRow(miss.RewardSoft, WinRewardSoft, LoseRewardSoft) { Misssion = miss };
        // The flags are copied at call time, so changing them after Calc does not reach the rows.
        Money.IsMatchWinner = Exp.IsMatchWinner = IsMatchWinner;
        Money.isMissionComplete = Exp.isMissionComplete = isMissionComplete;
        Money.IsPremium = WebClient.Instance.CharacterData.IsPremiumPlayer;
        Exp.IsPremium = WebClient.Instance.CharacterData.IsPremiumPlayer;

        expToLevel = WebClient.Instance.CharacterData.ExpToNextLevel;
        oldExp = WebClient.Instance.CharacterData.Exp;
        newExp = oldExp + Exp.TotalValue;

        // Treats ExpToNextLevel as an absolute experience threshold. Only one level is reported,
        // however large the gain.
        IsNewLevel = newExp >= expToLevel;
        
        if (IsNewLevel)
        {
            int newLevel = WebClient.Instance.CharacterData.Level + 1;           

            FacebookPlugin.Instance.LogEvent(FB.AppEventNames.AchievedLevel, newLevel);
        }
    }

    public class DataRow
    {
        public DataRow(int missionReward, int baseWin, int baseLoose)
        {
            this.RewardMission = missionReward;
            this.RewardBaseWin = baseWin;
            this.RewardBaseLoose = baseLoose;
        }

        public bool IsPremium { get; set; }

        public bool IsMatchWinner { get; set; }

        public bool isMissionComplete { get; set; }

        public int RewardMission { get; set; }

        public int RewardBaseLoose { get; set; }

        public int RewardBaseWin { get; set; }

        public Mission Misssion { get; set; }

        public int MissionRewardValue { get { return isMissionComplete ? RewardMission : 0; } }

        public int BaseRewardValue { get { return IsMatchWinner ? RewardBaseWin : RewardBaseLoose; } }

        /// <summary>
        /// Premium adds half of base plus mission, and integer division rounds down. A win base of
        /// 100 with a mission reward of 50 gives a premium of 75 and a total of 225. A base of 25
        /// alone gives 12 and a total of 37.
        /// </summary>
        public int PremiumValue { get { return (BaseRewardValue + MissionRewardValue) / 2; } }

        public int TotalValue { get { return MissionRewardValue + BaseRewardValue + (IsPremium ? PremiumValue : 0); } }
    }
}
