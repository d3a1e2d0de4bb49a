using UnityEngine;

/// <summary>
/// A Facebook user as the game shows it: id, name and picture.
/// </summary>
public class FBPlayerInfo
{
    public string Id { get; set; }

    public string Name { get; set; }

    public Texture2D Texture { get; set; }
}
