using System;

/// <summary>
/// A timed or level-gated offer shown in the bundle window.
/// </summary>
public interface IBundleWindow
{
    int Level { get; set; }
    DateTime? TimePressing { get; set; }
    DateTime StartTime { get; }
    DateTime EndTime { get; }
    string DisplayPrice { set; }
    string OldPrice { get; set; }
    int Discount { get; set; }
}
