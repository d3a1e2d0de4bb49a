/*
 * Base for locally driven client objects acting as players. Init sets the actor number, runs the
 * client's own response handler on a response built in code, then registers the object with
 * PhotonProxy. Stop unregisters it, Sync sends events through the proxy, and subclasses supply
 * Service.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using Photon;

internal abstract class Npc : LoadBalancingClient
{
	public enum StatusEnum
	{
		None,
		Joined,
		Game
	}

	protected StatusEnum Status = StatusEnum.None;

	public Npc(bool local = true)
	{
		isLocal = local;
	}

	public bool isLocal = true;

	protected GameRoom CurrentRoom
	{
		get
		{
			return PhotonProxy.Instance.Room;
		}
	}

	protected List<BasePlayer> Players
	{
		get
		{
			return Client.Instance.Players;
		}
	}

	public virtual void Init(int id)
	{
		LocalPlayer.ID = id;
		// The response is built here and never comes from a server; return code 0 makes the
		// handler treat it as successful for this actor number.
		OperationResponse lobbyRespose = new OperationResponse();
		lobbyRespose.Parameters = new Dictionary<byte, object>();
		lobbyRespose.Parameters[(byte)230] = "local";
		lobbyRespose.Parameters[(byte)ParameterCode.ActorNr] = LocalPlayer.ID;
		lobbyRespose.OperationCode = 225;
		lobbyRespose.ReturnCode = 0;
		this.OnOperationResponse(lobbyRespose);

		PhotonProxy.Instance.AddClientRoom(this);
	}

	public virtual void Stop()
	{
		PhotonProxy.Instance.RemovePlayerRoom(this);
	}

	public void Sync(byte eventCode, params object[] param)
	{
		PhotonProxy.Instance.Sync(this, eventCode, param);
	}

	public abstract void Service();
}
