/// <summary>
/// A squad member's state in the team-invite flow; None until the invite is answered.
/// </summary>
public enum SquadMemberStatus
{
    None,
    Accepted,
    Cancel,
    Ingame,
    Leave,
    Offline
}
