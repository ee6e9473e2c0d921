// Stand-in for the Unity engine (UnityEngine): audio. No sound is made; an AudioSource "plays" its clip for the clip's
// length on the unscaled clock (audio does not follow Time.timeScale), looping if asked, and reports its position.
namespace UnityEngine
{
	public class AudioBehaviour : Behaviour
	{
	}

	public sealed class AudioClip : Object
	{
		private int mSamples;
		internal int mFrequency;

		private AudioClip()
		{
		}

		public float length { get { return (float)mSamples / mFrequency; } }
		public int samples { get { return mSamples; } }

		////-- Unity's way to make a clip in code; the host uses it for the game's sounds (lengthSamples / frequency = seconds)
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.mSamples = lengthSamples;
			clip.mFrequency = frequency;
			return clip;
		}
	}

	public sealed class AudioSource : AudioBehaviour
	{
		private bool mIsPlaying;
		private float mStartTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool ignoreListenerVolume { get; set; }
		public bool loop { get; set; }

		private float Elapsed
		{
			get { return Time.unscaledTime - mStartTime; }
		}

		public bool isPlaying
		{
			get { return mIsPlaying && clip != null && (loop || Elapsed < clip.length); }
		}

		public int timeSamples
		{
			get
			{
				if (!isPlaying) { return 0; }
				float seconds = loop ? Elapsed % clip.length : Elapsed;
				return (int)(seconds * clip.mFrequency);
			}
		}

		public void Play()
		{
			mIsPlaying = true;
			mStartTime = Time.unscaledTime;
		}

		public void Stop()
		{
			mIsPlaying = false;
		}
	}

	public sealed class AudioListener : AudioBehaviour
	{
		public static float volume { get; set; } = 1f;
	}
}
