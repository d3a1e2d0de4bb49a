/*
 * Draws a pointer arrow for each remote player in the current room. Each frame, Update registers
 * newly seen players and instantiates an arrow prefab for each one. For every alive remote player
 * it then takes the screen-space offset from a point one unit above the local avatar to one unit
 * above that player. The offset is clamped to 30% of screen height, and the arrow is placed at
 * that point, sized to 10% of screen height and turned to face along it. Arrows of players who
 * have left the room are destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using UniLinq;
using System;

public class ArrowManager : MonoBehaviour
{
	/// <summary>
	/// One entry per remote player. Entries are added before the Alive check, so dead players still
	/// own an arrow; their data keeps the last computed values.
	/// </summary>
	Dictionary<BasePlayer, PlayerInfo> players = new Dictionary<BasePlayer, PlayerInfo>();

	class PlayerInfo
	{
		public float Distance { get; set; }
		public Vector2 ScreenPos { get; set; }
		public Vector2 Direction { get; set; }
		public bool InScreen { get; set; }
		public GameObject Arrow { get; set; }
	}
	
	void Awake ()
	{
	}
	
	void Update()
	{
		if (Client.Instance == null || Client.Instance.CurrentRoom == null)
			return;
		

		foreach (var player in Client.Instance.CurrentRoom.Players.Values)
		{	
			if (player.IsLocal)
				continue;
			
			if (!players.ContainsKey(player))
			{
				var info = new PlayerInfo ();
				
				AddNewPlayer(info);
				
				players.Add(player, info);
			}
			
			if (!player.Alive)
				continue;
			
			var screenPos = (Vector2)Camera.main.WorldToScreenPoint(player.AttachedAvatar.transform.position + Vector3.up);
			var screenPosBottom = (Vector2)Camera.main.WorldToScreenPoint(Client.Instance.LocalPlayer.AttachedAvatar.transform.position + Vector3.up);
			// With a 1000-pixel screen the radius is 300, so a player 800 pixels away gets an
			// arrow 300 pixels out from the local avatar, while Distance stays 800.
			var direction = Vector2.ClampMagnitude( screenPos - screenPosBottom, Screen.height * 0.3f );
			
			players[player].Distance = (screenPos - screenPosBottom).magnitude;
			players[player].Direction = direction.normalized;
			players[player].ScreenPos = screenPosBottom + direction;
			players[player].InScreen = GUIPlus.ScreenRect.Contains( screenPos );
		}
		
		float arrow_size = Screen.height * 0.1f;
		
		// Visibility is all-or-nothing: if any tracked player's InScreen flag is true, every arrow
		// is hidden; otherwise every arrow is shown.
		bool show_arrows = players.Any( o => o.Value.InScreen );
		
		// Iterates over a copy so that entries can be removed inside the loop.
		foreach (var player in players.ToArray())
		{
			if (show_arrows)
			{
				Helper.UpdateEnabled(player.Value.Arrow.renderer, false);
			}
			else
			{
				Helper.UpdateEnabled(player.Value.Arrow.renderer, true);
				var arrowRect = new Rect(player.Value.ScreenPos.x, player.Value.ScreenPos.y, arrow_size, arrow_size);
				Helper.ScreenToWorld(player.Value.Arrow.transform, arrowRect, -0.99f);
				player.Value.Arrow.transform.up = player.Value.Direction;
			}
			
			if (!Client.Instance.CurrentRoom.Players.Values.Contains(player.Key))
			{
				players.Remove(player.Key);
				RemovePlayer(player.Value);
			}
		}
	}
	
	void RemovePlayer(PlayerInfo info)
	{
		Destroy(info.Arrow);
	}
	
	void AddNewPlayer(PlayerInfo info)
	{
		info.Arrow = Instantiate( Resources.Load("PlaneButtons/arrow_prefab") ) as GameObject;
	}
}
