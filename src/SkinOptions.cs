/*
 * Plays a character skin's sounds: one death clip is picked at random on Awake and reused by every
 * PlayDead, while PlayHit picks a fresh hit clip on each call.
 */
using UnityEngine;

public class SkinOptions : MonoBehaviour 
{
	public Rigidbody head;

	public AudioClip[] deathSounds;
	public AudioClip[] hitSounds;

	AudioClip current;

	void Awake()
	{
		if(deathSounds != null && deathSounds.Length > 0) {
			current = deathSounds[Random.Range(0, deathSounds.Length)];
		}
	}

	void Update () 
	{
	
	}

	public void PlayDead()
	{
		if(current != null) {
			EffectManager.PlaySound(gameObject, current, 0f, 0.5f);
		}
	}

	public void PlayHit()
	{
		if(hitSounds != null && hitSounds.Length > 0) {
			EffectManager.PlaySound(gameObject, hitSounds[Random.Range(0, hitSounds.Length)]);
		}
	}
}
