/// <summary>
/// A match mode run by the master client (NpcManager.NpcMode).
/// </summary>
public interface IMode
{
    void Init();
    void Service();
    void SyncSettings();
    void UpdateSettings(ExitGames.Client.Photon.Hashtable props);
}
