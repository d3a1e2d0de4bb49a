/*
 * Empty abstract base; only subclasses can construct it.
 */
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using Photon;

internal abstract class NpcLevel 
{
	protected NpcLevel()
	{
	}
}
