using System.Collections.Generic;

/// <summary>
/// Collects named timing samples (milliseconds) while a measuring session is on; Instance is null
/// otherwise.
/// </summary>
public class Meter
{
    public static Meter Instance { get; private set; }

    private readonly Dictionary<string, List<int>> values = new Dictionary<string, List<int>>();

    public void AddValue(string key, int value)
    {
        if (!values.ContainsKey(key))
        {
            values[key] = new List<int>();
        }
        values[key].Add(value);
    }
}
