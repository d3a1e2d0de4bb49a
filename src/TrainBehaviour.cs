using UnityEngine;

public class TrainBehaviour : MonoBehaviour
{

	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	void OnTriggerEnter(Collider other)
	{

		GameObject go = other.gameObject;

		// Only player-layer colliders are affected; anything else passing through is ignored.
		if (Helper.IsOnLayer(go, LayerEnum.Player))
		{
			AvatarBase ab = go.GetComponent<AvatarBase>();
			if (ab != null)
			{
				// Damage of about 2.147e9 is meant to exceed any health, killing at once; counted
				// as suicide, pushed along negative x.
				ab.Player.TakeDamage(ab.Player, 2.1474836e+09f, BattleDamageTypeEnum.Suicide, false, new Vector3(-1, 0, 0));
			}
		}
	}
}
