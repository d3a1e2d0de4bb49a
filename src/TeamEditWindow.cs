/*
 * Edits the player's team through the shared team form. Load stores the team and must run before
 * Draw, which renders the form with an edit button that sends WebClient.EditTeam and reports back
 * to OnEditCompleted.
 */
using System;
using System.Xml;

/// <summary>
/// Окно редактирования команды
/// </summary>
class TeamEditWindow : Window
{
    TeamInfo info;

    public void Load(TeamInfo info)
    {
        this.info = info;
    }

    /// <summary>
    /// Отрисовать
    /// </summary>
    public override void Draw()
    {
        base.Draw();
        TeamProfile.Instance.CreateTeam(info, L._("team_button_edit"), WebClient.EditTeam, this.OnEditCompleted);
    }

    /// <summary>
    /// Редактирование команды завершено
    /// </summary>
    private void OnEditCompleted(XmlNode node, TeamInfo teamInfo)
    {
        // Status 0 copies the five edited fields into the cached team, closes the window and
        // broadcasts InfoChanged so other members refetch the team. Status 6 marks the name as
        // rejected and keeps the window open. Any other status shows an error whose button returns
        // to the main menu.
        var status = Helper.GetAttrInt(node, "status", 0);
        if (status == 0)
        {
            WebClient.Instance.CharacterData.ProfileInfo.Team.JoinType = teamInfo.JoinType;
            WebClient.Instance.CharacterData.ProfileInfo.Team.MinimumRating = teamInfo.MinimumRating;
            WebClient.Instance.CharacterData.ProfileInfo.Team.Name = teamInfo.Name;
            WebClient.Instance.CharacterData.ProfileInfo.Team.Description = teamInfo.Description;
            WebClient.Instance.CharacterData.ProfileInfo.Team.Badge = teamInfo.Badge;

            this.CloseWindow();

            TeamChatListener.Instance.SendInfoMessage(TeamChatListener.EventEnum.InfoChanged);
        }
        else if (status == 6)
        {
            TeamProfile.Instance.isNameError = true;
        }
        else
        {
            Action actionButton = () =>
            {
                GUIManager.Instance.window = GUIManager.WindowEnum.MainMenu;
                GUIManager.Instance.WindowMessage = null;
            };

            GUIManager.Instance.message.AddMessageNoCancel(new Message(L._("server_error", 5981),
                new[]
                        {
                            new Message.Button(L._("ok"), actionButton, false)
                        }));
        }
    }
}
