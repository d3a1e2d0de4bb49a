/*
 * Starts or stops the attached audio source every frame so playback follows Options.Music.
 */
using UnityEngine;

public class MusicController : MonoBehaviour
{
	void Awake()
	{
		if(Options.Music)
		{
			this.audio.Play();
		}
	}
	
	void Update()
	{
		if(Options.Music && !this.audio.isPlaying)
		{
			this.audio.Play();	
		}
		if(!Options.Music && this.audio.isPlaying)
		{
			this.audio.Stop();
		}
	}
}
