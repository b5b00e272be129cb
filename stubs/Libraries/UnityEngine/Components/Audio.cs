// Stand-in for UnityEngine's audio: clips and sources keep their state; nothing is heard.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		AudioClip clipValue;
		bool playing, paused;
		float startedAt, offset;	// Time.time at Play/unpause, clip position then
		public float volume = 1f;
		public bool loop;

		public AudioClip clip { get { return clipValue; } set { Stop(); clipValue = value; } }
		float Elapsed => offset + (playing && !paused ? Time.time - startedAt : 0f);
		public float time {
			get { float len = clipValue != null ? clipValue.length : 0f, t = Elapsed; return len <= 0f ? 0f : loop ? t % len : Mathf.Min(t, len); }
			set { offset = value; startedAt = Time.time; }
		}
		// A non-looping source stops by itself at the end of its clip.
		public bool isPlaying => playing && !paused && clipValue != null && (loop || Elapsed < clipValue.length);

		public void Play() { if (playing && !paused) offset = 0f; playing = true; paused = false; startedAt = Time.time; }
		public void Pause() { if (!playing || paused) return; offset = Elapsed; paused = true; }
		public void UnPause() { if (!paused) return; paused = false; startedAt = Time.time; }
		public void Stop() { playing = paused = false; offset = 0f; }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
	}
}
