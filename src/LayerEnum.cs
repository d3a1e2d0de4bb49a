/// <summary>
/// Physics layers; each value equals the layer index (see Helper.GetLayerMask).
/// </summary>
public enum LayerEnum
{
    Player = 8,
    Level = 9,
    Trash = 10,
    Ragdoll = 11,
    Interactive = 12,
    Bullets = 13
}
