// Stands in for Photon's LoadBalancing and Lite enums and constant classes (real Photon numbers),
// AuthenticationValues and FriendInfo.
namespace ExitGames.Client.Photon.Lite
{
	public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

	public enum EventCaching : byte { DoNotCache = 0 }
}

namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum ClientState { Uninitialized, ConnectingToMasterserver, ConnectedToMaster, Joining, Joined, JoinedLobby, Disconnecting, Disconnected }

	public enum DisconnectCause { None, CustomAuthenticationFailed }

	public enum MatchmakingMode : byte { FillRoom = 0 }

	public enum LobbyType : byte { Default = 0, SqlLobby = 2 }

	public class ErrorCode
	{
		public const int Ok = 0;
		public const int GameIdAlreadyExists = 32766;
		public const int GameFull = 32765;
		public const int GameClosed = 32764;
		public const int NoRandomMatchFound = 32760;
		public const int GameDoesNotExist = 32758;
	}

	public class OperationCode
	{
		public const byte Authenticate = 230;
		public const byte JoinLobby = 229;
		public const byte CreateGame = 227;
		public const byte JoinGame = 226;
		public const byte JoinRandomGame = 225;
		public const byte FindFriends = 222;
	}

	public class ParameterCode
	{
		public const byte ActorNr = 254;
		public const byte Data = 245;
	}

	public class EventCode
	{
		public const byte Join = 255;
		public const byte Leave = 254;
	}

	/// <summary>
	/// The class keeps only this method, and its body is empty. Photon's SetAuthParameters stores
	/// the user and token as query parameters for custom authentication.
	/// </summary>
	public class AuthenticationValues
	{
		/// <summary>The loopback server accepts every user, so the values are not kept.</summary>
		public void SetAuthParameters(string user, string token) { }
	}

	public class FriendInfo
	{
		public string Name { get; internal set; }
		public bool IsOnline { get; internal set; }
		public bool IsInRoom { get; internal set; }
	}
}
