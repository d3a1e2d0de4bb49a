/*
 * Handles trigger contacts for a stone: it restarts the Enabler of any Interactive-layer object it
 * touches, and deals int.MaxValue damage to any Player-layer avatar, pushing it away from the
 * stone's centre.
 */
using UnityEngine;

public class BigStoneBehaviour : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        var go = other.gameObject;

        // Активация взрывного блока
        if (Helper.IsOnLayer(go, LayerEnum.Interactive))
        {
            var enabler = go.GetComponent<Enabler>();
            if (enabler != null)
            {
                // Switching off and then on re-triggers the enabler even if it was already on.
                enabler.Switch(false);
                enabler.Switch(true);
            }
        }

        // Убийство игрока камнем
        if (Helper.IsOnLayer(go, LayerEnum.Player))
        {
            Vector3 direction = (other.bounds.center - transform.position).normalized;
            var avatar = go.GetComponent<AvatarBase>();
            if (avatar != null)
            {
                avatar.Player.TakeDamage(avatar.Player, int.MaxValue, BattleDamageTypeEnum.Suicide, false, direction * 3);
            }
        }
    }
}
