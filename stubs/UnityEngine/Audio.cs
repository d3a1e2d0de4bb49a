// Stand-in for the engine's audio (Unity 4 API as the game calls it): sources keep their settings
// and play on the game clock for their clip's length (a looping source until stopped). No sound.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public sealed class AudioClip : Object
	{
		AudioClip() { }
		public float length { get; internal set; }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, minDistance = 1f, maxDistance = 500f;
		public bool loop;
		public AudioRolloffMode rolloffMode;
		bool playing;
		float started, until;

		public bool isPlaying { get { return playing && (loop || Time.time - started < until); } }
		public void Play() { playing = true; started = Time.time; until = clip != null ? clip.length : 0f; }
		public void Stop() { playing = false; }
		public void PlayOneShot(AudioClip clip) { }
	}

	public sealed class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}
}
