/*
 * Plays one looping AudioSource, added in Awake, through static calls that reach it via the
 * last-awoken instance: Play selects a clip by name, RandomMusic names a random clip, and the
 * other calls set volume or pitch. While no instance exists, each call returns at once, and
 * RandomMusic returns an empty string.
 */
using UnityEngine;

// the music player, kept across scenes like SoundEffectManager; plays a level's track at the volume from musicvol
public class RandomTrack : MonoBehaviour
{
	public AudioClip[] tracks;

	static RandomTrack instance;
	AudioSource source;

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		instance = this;
		source = gameObject.AddComponent<AudioSource>();
		source.loop = true;
		UpdateVolume();
	}

	public static void Play(string name)
	{
		if (instance == null)
			return;
		// There is no break, so if several clips share the name, each is started in turn and the
		// last one stays.
		foreach (AudioClip clip in instance.tracks) {
			if (clip.name == name) {
				instance.source.clip = clip;
				UpdateVolume();
				instance.source.Play();
			}
		}
	}

	public static string RandomMusic()
	{
		if (instance == null || instance.tracks.Length == 0)
			return string.Empty;
		return instance.tracks[Random.Range(0, instance.tracks.Length)].name;
	}

	public static void UpdateVolume()
	{
		if (instance == null)
			return;
		// A stored 9 gives full volume, and the default 5 gives 5/9, about 0.56.
		instance.source.volume = PlayerPrefs.GetInt("musicvol", 5) / 9f;
	}

	public static void Mute()
	{
		if (instance == null)
			return;
		instance.source.volume = 0;
	}

	public static void OnFreeze()
	{
		if (instance == null)
			return;
		instance.source.pitch = 0.5f;
	}

	public static void OnThaw()
	{
		if (instance == null)
			return;
		instance.source.pitch = 1f;
	}
}
