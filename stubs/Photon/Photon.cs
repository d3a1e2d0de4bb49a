// Stands in for the Photon client library's basic types (Hashtable, EventData, OperationResponse,
// DebugLevel, CustomTypes) and the namespaces the code only imports.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	/// <summary>Photon's Hashtable: the indexer gives null for a missing key.</summary>
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get { object v; return key != null && TryGetValue(key, out v) ? v : null; }
			set { base[key] = value; }
		}
	}

	public class OperationResponse
	{
		public byte OperationCode { get; set; }
		public short ReturnCode { get; set; }
		public Dictionary<byte, object> Parameters { get; set; }

		public OperationResponse()
		{
			Parameters = new Dictionary<byte, object>();
		}
	}

	public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }
}

namespace ExitGames.Client.Photon.LitJson { }

namespace Photon { }

public class EventData
{
	public byte Code { get; set; }
	public Dictionary<byte, object> Parameters { get; set; }

	public EventData()
	{
		Parameters = new Dictionary<byte, object>();
	}

	/// <summary>Null for a missing key.</summary>
	public object this[byte key]
	{
		get { object v; return Parameters != null && Parameters.TryGetValue(key, out v) ? v : null; }
		set { Parameters[key] = value; }
	}
}

/// <summary>Registers the engine types for serialization; in-process delivery passes objects as they
/// are, so there is nothing to register.</summary>
public static class CustomTypes
{
	public static void Register() { }
}
