// ReSharper disable once CheckNamespace
public class EquipItem : InventoryItem
{
    public enum SlotEnum
    {
        Weapon,
        Headgear,
        Body,
        Legs
    }

    /// <summary>
    /// Lowercased by Customizator to name the child mesh, so these enum names must match those
    /// objects.
    /// </summary>
    public SlotEnum Slot { get; set; }

    public int Level { get; set; }
}
