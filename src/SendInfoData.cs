using System.Collections.Generic;

/// <summary>
/// One player's match statistics (GamePlayer.GetStats), shown on the results screen and sent with
/// WebClient.SendStatistics.
/// </summary>
public class SendInfoData
{
    public string player;
    public int kills;
    public int deaths;
    public int assists;
    public int killStreak;
    public int headshots;
    public bool isBot;
    public List<int> reports;
    public BasePlayer.TeamEnum team;
    public bool dontReport;
    public int myTeam;
    public int enemyTeam;
}
