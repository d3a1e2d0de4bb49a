/*
 * Runs a mode with one shell object that a player carries. The master client decides the carrier
 * in masterShellHolder. The first alive player within 1 unit picks the shell up, a killer takes it
 * from a killed carrier, and it drops when the carrier dies otherwise or leaves. Each tick the
 * master sends the carrier's name and the shell's position. Every client, the master included,
 * applies that data in UpdateSettings, which keeps actualShellHolder, attaches the shell and adds
 * or removes the IronShell effect on the local player.
 */
using UniLinq;

public class IronShellMode : IMode
{

    public BasePlayer ShellHolder
    {
        get
        {
            return this.actualShellHolder;
        }
    }

    /// <summary>
    /// masterShellHolder is only kept on the master. actualShellHolder is the carrier every client
    /// shows.
    /// </summary>
    BasePlayer masterShellHolder;
    BasePlayer actualShellHolder;
    IronShellBody shell;
    bool isPositionSet;

    public void Init()
    {
        // The prefab is instantiated only once, and later calls to Init reuse it.
        if (this.shell == null)
        {
            var obj = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("IronShell/prefab")) as UnityEngine.GameObject;
            this.shell = obj.GetComponent<IronShellBody>();
        }
    }

    public void CheckKillEvent(BasePlayer victim, BasePlayer killer)
    {
        if (this.masterShellHolder != victim) return;
        if (!Client.Instance.Player.IsMasterClient) return;
        // An alive killer other than the victim takes the shell. Otherwise it drops where the
        // carrier was.
        if (killer != null && killer != victim && killer.Alive)
        {
            this.masterShellHolder = killer;
        }
        else
        {
            this.shell.DetachAvatar(this.masterShellHolder.Position);
            this.masterShellHolder = null;
        }
    }

    public bool CanHit(BasePlayer target, BasePlayer damager)
    {
        // A hit counts only when the carrier is the target or the damager.
        return target == this.actualShellHolder || damager == this.actualShellHolder;
    }

    public void Service()
    {
        if (Client.Instance.Player.IsMasterClient)
        {
            if (this.masterShellHolder == null)
            {
                foreach (BasePlayer player in Client.Instance.Players)
                {
                    // Players are checked in list order, so the first alive one within 1 unit gets
                    // the shell.
                    if (player.Alive && UnityEngine.Vector3.Distance(this.shell.transform.position, player.Position) < 1)
                    {
                        this.masterShellHolder = player;
                        break;
                    }
                }
            }
            else if (!Client.Instance.Players.Contains(this.masterShellHolder))
            {
                this.shell.DetachAvatar(this.masterShellHolder.Position);
                this.masterShellHolder = null;
            }

            this.SyncSettings();
        }
    }

    public void SyncSettings()
    {
        byte i = 1;
        var hash = new ExitGames.Client.Photon.Hashtable();
        // Keys 1 and 2 are assigned through i++. An empty name stands for no carrier.
        hash[i++] = this.masterShellHolder != null ? this.masterShellHolder.Name : string.Empty;
        hash[i++] = this.shell.transform.position;
        PhotonProxy.Instance.SyncNPC(hash);
        // The master applies its own data through the same path as every other client.
        this.UpdateSettings(hash);
    }

    public void UpdateSettings(ExitGames.Client.Photon.Hashtable props)
    {
        byte i = 1;
        string holderName = (string)props[i++];
        UnityEngine.Vector3 shellPosition = (UnityEngine.Vector3)props[i++];

        BasePlayer newHolder = Client.Instance.Players.FirstOrDefault(o => o.Name == holderName);
        // Carrier lost: the shell drops at the synced position and the local IronShell effect is removed.
        if (newHolder == null && (this.shell.IsAttached || this.actualShellHolder != null))
        {
            this.shell.DetachAvatar(shellPosition);
            if (this.actualShellHolder != null && this.actualShellHolder.IsLocal)
            {
                this.actualShellHolder.RemoveEffectProperty((int)UsableItem.TypeEnum.IronShell);
            }
            this.actualShellHolder = null;
        }
        else if (newHolder != null && newHolder.Alive && newHolder != this.actualShellHolder)
        {
            if (this.actualShellHolder != null && this.actualShellHolder.IsLocal)
            {
                this.actualShellHolder.RemoveEffectProperty((int)UsableItem.TypeEnum.IronShell);
            }
            this.actualShellHolder = newHolder;
            this.shell.DetachAvatar(shellPosition);
            this.shell.AttachAvatar(newHolder.AttachedAvatar);
            if (newHolder.IsLocal)
            {
                newHolder.AddEffectProperty((int)UsableItem.TypeEnum.IronShell);
            }
        }
        else if (this.shell.transform.position != shellPosition)
        {
            this.shell.DetachAvatar(shellPosition);
        }
    }
}
