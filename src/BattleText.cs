/*
 * Data record for one battle message: damage type, player and killer names, the spawned object
 * with its behaviour, and its creation time.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class BattleText
{
	public BattleText ()
	{
		
		initTime = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Chains to the parameterless constructor, so initTime is always set from unscaled real time.
	/// </summary>
	public BattleText (BattleDamageTypeEnum messageType, string playerName, string killerName = "") : this()
	{
		type = messageType;
		player = playerName;
		killer = killerName;
	}
	
	public BattleDamageTypeEnum type;
	public string player;
	public string killer;
	public GameObject inst;
	public BattleTextBehaviour behaviour;
	public float initTime;
}
