/*
 * Draws the team passed to Load through TeamProfile, after the base window draws.
 */
using UnityEngine;

class TeamWindow : Window
{
    private TeamInfo info;

    public TeamWindow() { }

    public void Load(TeamInfo info) { this.info = info; }

    public override void Draw()
    {
        base.Draw();

        // Info stays null until Load has run.
        TeamProfile.Instance.DrawTeam(info, scrollPos);
    }
}
