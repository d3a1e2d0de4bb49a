/// <summary>
/// Timed bot event, active while Time + Duration is later than now, as CheckEvents tests;
/// UpdateTime restarts it by moving Time.
/// </summary>
class NpcEvent
{
    public string Key { get; private set; }

    public float Time { get; private set; }

    public float Duration { get; private set; }

    public NpcEvent(string key, float time, float duration)
    {
        Key = key;
        Time = time;
        Duration = duration;
    }

    public void UpdateTime(float time)
    {
        Time = time;
    }
}
