/// <summary>
/// Zombie kinds; the int travels in the bot roster string. Zombie is a player turned in a zombie match.
/// </summary>
public enum ZombieTypeEnum
{
    Normal,
    Fat,
    Fast,
    Boss,
    Zombie
}
