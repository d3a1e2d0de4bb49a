/// <summary>
/// Armor and health totals, summed from equipped armor by Customizator.GetCurrentDurablility.
/// </summary>
public class Durability
{
    public int Armor { get; set; }
    public int Health { get; set; }
}
