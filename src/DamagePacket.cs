using UnityEngine;

/// <summary>
/// A damage event received by a bot; queued in BotBase.RecivedDamagePackets. A class, so a zombie
/// boss can scale Damage while walking the queue.
/// </summary>
public class DamagePacket
{
    public DamagePacket(int idVictim, int idDamager, float damage, int mode, bool isHeadshot, Vector3 direction)
    {
        IdVictim = idVictim;
        IdDamager = idDamager;
        Damage = damage;
        Mode = mode;
        IsHeadshot = isHeadshot;
        Direction = direction;
    }

    public int IdVictim { get; set; }

    public int IdDamager { get; set; }

    public float Damage { get; set; }

    public int Mode { get; set; }

    public bool IsHeadshot { get; set; }

    public Vector2 Direction { get; set; }
}
