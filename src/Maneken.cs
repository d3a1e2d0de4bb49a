/*
 * A BodyRagdoll whose joint breaks spawn no blood decal.
 */
using UnityEngine;


public class Maneken : BodyRagdoll
{	
	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void SpawnProjector (GameObject parent)
	{
		// do nothing
	}
}
