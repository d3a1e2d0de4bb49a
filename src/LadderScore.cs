/// <summary>
/// A rating bracket with inclusive Elo bounds and two reward amounts: EloInterval gives a localized
/// label such as "1200 - 1400" plus a suffix, and both IsInInterval overloads include MinValue and
/// MaxValue.
/// </summary>
public class LadderScore : RatingInfo
{
	public int MinValue { get; set; }
	public int MaxValue { get; set; }
	public int SoftReward { get; set; }
	public int HardReward { get; set; }

	public string EloInterval
	{
		get {
			return string.Concat(MinValue, " - ", MaxValue, " ", L._("profile_league_rating"));
		}
	}

	public bool IsInInterval(int elo)
	{
		return elo >= MinValue && elo <= MaxValue;
	}

	public bool IsInInterval(float elo)
	{
		return elo >= MinValue && elo <= MaxValue;
	}
}
