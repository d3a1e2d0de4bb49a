/*
 * Mission whose name, description and icon are all derived from the social key given to the
 * constructor, as localization keys and a texture path.
 */
using UnityEngine;

public class SocialMission : Mission
{
	public SocialMission(string name)
	{
		this.socialName = name;
	}
	
	public override string Name
	{
		get
		{
			return L._(socialName + "_mission_name");
		}
	}
	
	public override string Description
	{
		get
		{
			return L._(socialName + "_mission_desc");
		}
	}
	
	public override Texture2D Icon
	{
		get
		{
			return Loader.GetTexture("Missions/icon_" + socialName);
		}
	}
	
	private string socialName;
}
