// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener (Unity engine): playback state only, nothing is heard.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal AudioClip() { name = ""; }
	}

	// isPlaying is true from Play until Stop (no clip length runs out); PlayOneShot leaves it alone, as in Unity.
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }

		internal static void ResetAll() { volume = 1f; pause = false; }
	}
}
