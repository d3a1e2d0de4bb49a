/// <summary>
/// Room game type, stored as an int in the room property "C3".
/// </summary>
public enum GameTypeEnum
{
    Deathmatch = 0,
    Team = 1,
    Zombie = 2
}
