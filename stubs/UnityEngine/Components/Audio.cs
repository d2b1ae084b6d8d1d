// Stand-in for the Unity engine: audio. No sound is played: sources hold the values set on them and
// count play time in game time (Time.time).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Seconds; 0 when unknown.
		public float length;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public float rolloffFactor = 1f;
		public float minVolume;
		public float maxVolume = 1f;
		public bool ignoreListenerVolume;

		bool playing, paused;
		float startedAt;
		float position;

		// Playing from Play until Stop or Pause, or until the clip's length has passed when it is not
		// looping and its length is known.
		public bool isPlaying
		{
			get
			{
				if (!playing) return false;
				if (loop || clip == null || clip.length <= 0f) return true;
				return Elapsed() < clip.length;
			}
		}

		float Elapsed() { return position + (Time.time - startedAt) * Mathf.Abs(pitch); }

		// Starts from the beginning, or goes on from where Pause left off.
		public void Play()
		{
			if (!paused) position = 0f;
			playing = true;
			paused = false;
			startedAt = Time.time;
		}

		public void Pause()
		{
			if (isPlaying) { position = Elapsed(); paused = true; }
			playing = false;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			position = 0f;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public static class AudioListener
	{
		public static float volume = 1f;
	}
}
