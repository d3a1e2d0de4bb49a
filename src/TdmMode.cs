/*
 * Keeps the two team frag counts. On the master client, Service sends its ally and enemy frags
 * each tick under keys 1 and 2. On receiving them, a client whose team differs from the master's
 * swaps the two values.
 */
using UniLinq;

public class TdmMode : IMode
{
    public int EnemyTeamFrags { get; set; }

    public int AllyTeamFrags { get; set; }

    public void Init()
    {
        this.EnemyTeamFrags = 0;
        this.AllyTeamFrags = 0;
    }

    public void Service()
    {
        if (Client.Instance.LocalPlayer.IsMasterClient)
        {
            this.SyncSettings();
        }
    }

    public void SyncSettings()
    {
        ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable();
        hash[(byte)1] = (int)this.AllyTeamFrags;
        hash[(byte)2] = (int)this.EnemyTeamFrags;
        PhotonProxy.Instance.SyncNPC(hash);
    }

    public void UpdateSettings(ExitGames.Client.Photon.Hashtable data)
    {
        int score1 = (int)data[(byte)1];
        int score2 = (int)data[(byte)2];

        // The scores are written from the master's team's point of view. For example, 10 and 4
        // become ally 4 and enemy 10 on the other team.
        BasePlayer.TeamEnum leaderTeam = Client.Instance.GamePlayers.FirstOrDefault(p => p.IsMasterClient).PlayerTeam;
        if (Client.Instance.LocalPlayer.PlayerTeam == leaderTeam)
        {
            this.AllyTeamFrags = score1;
            this.EnemyTeamFrags = score2;
        }
        else
        {
            this.AllyTeamFrags = score2;
            this.EnemyTeamFrags = score1;
        }
    }
}
