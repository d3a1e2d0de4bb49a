/*
 * Draws the team squad screen with Unity's immediate-mode GUI while it sits in GUIManager's
 * WindowMessage slot. Close only acts when that slot holds a SquadWindow. CloseWindow clears the
 * slot, closes the invite manager and refreshes the character's skin items. Draw shows a no-team
 * notice when the profile has no team. While a team search runs, it skips the window and locks
 * rotation. Otherwise it draws the invite panel, a play button that only the team master can use,
 * and the team's league block.
 */
using UnityEngine;
using UniLinq;

public class SquadWindow : Window {


    public SquadWindow() {
    }

    public static void Close() {

        // The type check leaves any other open window untouched.
        if (GUIManager.Instance.WindowMessage != null &&
            GUIManager.Instance.WindowMessage is SquadWindow) {
            GUIManager.Instance.WindowMessage.CloseWindow();
        }

    }

    public override void CloseWindow() {
        GUIManager.Instance.WindowMessage = null;
        TeamInviteManager.Instance.CloseWindow();
        CharScene.Instance.UpdateSkinItems();
    }

    public override void Draw() {

        if (!WebClient.Instance.CharacterData.ProfileInfo.Team.Exist) {
            
            base.Draw();
            GUI.Label(new Rect(scrollPos.center.x - Screen.height * 0.4f,
                 scrollPos.y, Screen.height * 0.8f, scrollPos.height), L._("match_without_team"), "center");
            return;

        }

        if (TeamInviteManager.Instance.FindTeamInProgress) {
            GUIManager.Instance.LockRotate = true;

            // The rotate rect is set three screen heights down, which is below the visible area.
            GUIManager.Instance.RotateRect = new Rect(0, Screen.height * 3, 0, 0);
        } else {
            base.Draw();

            TeamInviteManager.Instance.Draw(scrollPos);
            if (TeamInviteManager.Instance.IsMaster) {
                // The button stays disabled unless the manager is in Create state and the team is
                // ready. GUI.enabled is not reset afterwards in Draw.
                if (TeamInviteManager.Instance.State != TeamInviteManager.ManagerStateEnum.Create ||
                    !TeamInviteManager.Instance.IsTeamReady) {
                    GUI.enabled = false;
                }
                if (GUI.Button(actualButtonPos,
                    L._("button_play"),
                    GUIPlus.BigStyle("menu_play"))) {

                    // The team level is the integer average of member levels. For example, levels
                    // 10, 11 and 13 give 34 / 3 = 11, and that value also selects the tier.
                    int fa = TeamInviteManager.Instance.Squad.Sum (s => s.Info.Level) /
                        TeamInviteManager.Instance.Squad.Count;
                    TeamInviteManager.Instance.StartFindTeam(new InviteTeam(
                        fa,
                        Helper.GetTier(fa),
                        System.DateTime.UtcNow,
                        WebClient.Instance.CharacterData.ProfileInfo.Team.Id,
                        WebClient.Instance.CharacterData.ProfileInfo.Team.Rating.Elo));
                
                }
            } else {
                GUI.Label(new Rect(infoPos.x, infoPos.y, infoPos.width - Screen.height * 0.05f, infoPos.height),
                L._("only_master_can_start_game"), "right");
            }



            DrawLeague();
        }
    }


    private void DrawLeague() {
        if (WebClient.Instance.CharacterData.ProfileInfo.Team.CurrentLeague != null) {
            // The league block is forced enabled because the play button may have left GUI.enabled
            // false. The old value is restored at the end.
            bool oldEnabled = GUI.enabled;
            GUI.enabled = true;

            string iconLabel = WebClient.Instance.CharacterData.ProfileInfo.Team.Rating.EloFormated ;
            LadderScore score = WebClient.Instance.CharacterData.ProfileInfo.Team.CurrentLeague;


            // The block uses the left half of the info area. The icon occupies a square of side
            // rectR.height, so the text starts at x plus that height.
            Rect rectR = new Rect(infoPos.x, infoPos.y, infoPos.width * 0.5f, infoPos.height);

            GUI.DrawTexture(new Rect(rectR.x, rectR.y + Screen.height * 0.02f, rectR.height, rectR.height * 0.7f), score.Icon, ScaleMode.ScaleToFit);
            GUI.Label(new Rect(rectR.x, rectR.y + rectR.height * 0.75f, rectR.height, rectR.height * 0.3f), iconLabel, "center");

            GUI.Label(new Rect(rectR.x + rectR.height, rectR.y, rectR.width, rectR.height * 0.7f), score.RankName, "left");

            GUI.Label(new Rect(rectR.x + rectR.height, rectR.center.y, rectR.width, rectR.height * 0.4f), score.MinValue + " - " + score.MaxValue, "left");


            GUI.enabled = oldEnabled;
        }
    }


}
