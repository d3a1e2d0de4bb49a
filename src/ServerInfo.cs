/*
 * Records a server's address, region and latency, plus an optional Ping that Dispose destroys when
 * set.
 */
using UnityEngine;

public class ServerInfo : System.IDisposable
{
	public Client.PhotonRegionEnum region;
	/// <summary>
	/// Stays zero until assigned elsewhere; the constructor sets only ip and region.
	/// </summary>
	public int latency;
	public string ip;
	public Ping ping;
	
	public ServerInfo (string ip, Client.PhotonRegionEnum region)
	{
		this.ip = ip;
		this.region = region;
	}
	
	public override string ToString ()
	{
		return string.Format ("ServerInfo[region={0}, latency={1}, ip=`{2}`]", 
			this.region, this.latency, this.ip);
	}
	
	public void Dispose ()
	{
		if(this.ping != null)
			this.ping.DestroyPing();	
	}
}
