// Stands in for the customised Photon LoadBalancing Player and Room (players are the game's
// BasePlayer, rooms its GameRoom); property changes go to the in-process LoopbackServer.
using System.Collections.Generic;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public class Player
	{
		/// <summary>The room this player was listed in by its client; null outside a room.</summary>
		internal Room RoomReference;

		protected internal Player(string name, int actorID, bool isLocal, Hashtable actorProperties)
		{
			Name = name;
			ID = actorID;
			IsLocal = isLocal;
			CustomProperties = new Hashtable();
			if (actorProperties != null)
				LoopbackServer.Merge(CustomProperties, actorProperties);
		}

		public string Name { get; set; }

		public int ID { get; set; }

		public bool IsLocal { get; private set; }

		public bool IsMasterClient
		{
			get { return RoomReference != null && RoomReference.MasterClientId == ID; }
		}

		public Hashtable CustomProperties { get; private set; }

		/// <summary>Merges at once (a null value removes the key); in a room the others get the change.</summary>
		public void SetCustomProperties(Hashtable propertiesToSet)
		{
			LoopbackServer.Merge(CustomProperties, propertiesToSet);
			if (RoomReference != null)
				LoopbackServer.SetProperties(RoomReference.Owner, ID, propertiesToSet);
		}

		public void SetCustomProperty(string key, object value)
		{
			Hashtable ht = new Hashtable();
			ht[key] = value;
			SetCustomProperties(ht);
		}

		public void SetCustomProperty(PropertyEnum key, object value)
		{
			SetCustomProperty(key.ToString(), value);
		}

		public T GetCustomProperty<T>(string key, T def = default(T))
		{
			object v = CustomProperties[key];
			return v is T ? (T)v : def;
		}

		/// <summary>Changes are sent when they are set, so there is nothing left to flush.</summary>
		public void SyncCustomProperties() { }
	}

	public class Room
	{
		internal LoadBalancingClient Owner;
		internal LoopbackServer.ServerRoom LoopbackRoom;
		internal int MasterClientId;
		private bool isVisible;

		protected internal Room(string roomName, Hashtable roomProperties, bool isVisible, bool isOpen, byte maxPlayers, string[] propsListedInLobby)
		{
			Name = roomName;
			this.isVisible = isVisible;
			CustomProperties = new Hashtable();
			if (roomProperties != null)
				LoopbackServer.Merge(CustomProperties, roomProperties);
			Players = new Dictionary<int, BasePlayer>();
		}

		public string Name { get; private set; }

		public Hashtable CustomProperties { get; private set; }

		public Dictionary<int, BasePlayer> Players { get; private set; }

		public int PlayerCount
		{
			get { return Players.Count; }
		}

		public bool IsVisible
		{
			get { return isVisible; }
			set
			{
				isVisible = value;
				if (Owner != null && Owner.Remote != null)
					LoopbackServer.SetVisible(Owner, value);
				else if (LoopbackRoom != null)
					LoopbackRoom.Visible = value;
			}
		}

		public void SetCustomProperties(Hashtable propertiesToSet)
		{
			LoopbackServer.Merge(CustomProperties, propertiesToSet);
			if (Owner != null)
				LoopbackServer.SetProperties(Owner, 0, propertiesToSet);
		}

		internal void AddPlayer(BasePlayer player)
		{
			Players[player.ID] = player;
			player.RoomReference = this;
		}
	}
}
