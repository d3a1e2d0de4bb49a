/*
 * Shows a team score panel attached to the main camera. Awake builds the panel from a resource
 * prefab, and Update keeps it sized to the camera view or moves it out of sight while the
 * interface is hidden. FixedUpdate writes ally and enemy frag totals for team deathmatch and
 * ranked team deathmatch missions.
 */
using UnityEngine;
using UniLinq;

public class TeamScoreManager : MonoBehaviour
{
    private TeamScore panel;

    private void Awake()
    {
        var gameObj = Instantiate(Resources.Load("missions/teamscore/plane_panel")) as GameObject;
        this.panel = gameObj.GetComponent<TeamScore>();
        this.panel.BlueText.text = "0";
        this.panel.RedText.text = "0";
        this.panel.BlueText.fontSize = 65;
        this.panel.RedText.fontSize = 65;

        this.panel.transform.parent = Camera.main.transform;
        // Starts 100 units up, out of view, until Update positions it.
        this.panel.transform.position = Vector3.up * 100.0f;
    }

    private void Update()
    {
        if (GUIManager.Instance.HideInterface)
        {
            panel.transform.localPosition = new Vector3(0, 100, 0);
        }
        else
        {
            // Scale and offset follow orthographicSize so the panel keeps its screen size: at size
            // 5 the scale is 1 and the panel sits 4.6 units below the camera center, near the
            // bottom edge.
            panel.transform.localScale = Vector3.one * Camera.main.orthographicSize * 0.2f;
            panel.transform.localPosition = new Vector3(0, -Camera.main.orthographicSize * 0.92f, 5);
        }
    }

    private void FixedUpdate()
    {
        if (MissionManager.Instance == null || 
            MissionManager.Instance.ActiveMission == null ||
            MissionManager.Instance.ActiveMission.Mission == null)
            return;

        if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.Teamdeatmatch)
        {
            // Team deathmatch scores come from the NPC mode, which must be a TdmMode here or the
            // cast throws.
            TdmMode mode = (TdmMode)NpcManager.Instance.NpcMode;
            panel.BlueText.text = mode.AllyTeamFrags.ToString();
            panel.RedText.text = mode.EnemyTeamFrags.ToString();
        }
        if (MissionManager.Instance.ActiveMission.Mission.Type == MissionEnum.RankedTDM)
        {
            // Ranked scores are summed over GamePlayer entries, split on whether their team equals
            // the local player's; a side with no players shows 0.
            var allyPlayers = Client.Instance.Players.Where(o => (o is GamePlayer) && o.PlayerTeam == Client.Instance.Player.PlayerTeam).Cast<GamePlayer>();
            var enemyPlayers = Client.Instance.Players.Where(o => (o is GamePlayer) && o.PlayerTeam != Client.Instance.Player.PlayerTeam).Cast<GamePlayer>();


            if (allyPlayers.Count() > 0)
            {
                int allyFrags = allyPlayers.Sum(o => o.Frags.Value);
                panel.BlueText.text = allyFrags.ToString();
            }
            else
            {
                panel.BlueText.text = "0";
            }

            if (enemyPlayers.Count() > 0)
            {
                int enemyFrags = enemyPlayers.Sum(o => o.Frags.Value);
                panel.RedText.text = enemyFrags.ToString();
            }
            else
            {
                panel.RedText.text = "0";
            }
        }
    }
}
