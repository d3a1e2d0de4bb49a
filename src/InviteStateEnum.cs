/// <summary>
/// State of a sent squad or team invite.
/// </summary>
public enum InviteStateEnum
{
    Wait
}
