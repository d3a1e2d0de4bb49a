/*
 * Mission tied to a trial gun: name and description are localization keys built from the numeric
 * mission type, and the description receives the gun's name as its argument, or an empty string
 * when TrialGun is null.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public class TrialMission : Mission
{
    public Gun TrialGun { get; set; }

    public TrialMission()
    {
    }

    public override string Name
    {
        get
        {
            return L._("mission_name_" + (int)Type);
        }
    }

    public override string Description
    {
        get
        {
            return L._("mission_desc_" + (int)Type, TrialGun == null ? string.Empty : TrialGun.Name);
        }
    }
}
