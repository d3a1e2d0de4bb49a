/*
 * Holds a map's id, key and level range; Image fetches the texture "Maps/" plus Key through Loader
 * on every read.
 */
using UnityEngine;

public class Map
{
	public int Id { get; set; }
	public string Key { get; set; }
	public int MinLevel { get; set; }
	public int MaxLevel { get; set; }

	public Texture2D Image
	{
		get {
			return Loader.GetTexture("Maps/" + Key);
		}
	}
}
