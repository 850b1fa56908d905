/*
 * Plays sound effects through a persistent pool of twelve AudioSources, reached by the static
 * helpers through manager; calls made before Start has run are dropped. Each play takes the next
 * source in round-robin order and randomises its pitch within the helper's range. It then plays
 * the matching clip at a per-sample scale multiplied by a volume modifier taken from the sfxvol
 * preference.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundEffectManager : MonoBehaviour
{
	public const float basevol = 1f;

	public enum Sample
	{
		cantmove,
		overblip,
		confirm,
		freeze,
		whaledie,
		push,
		hit,
		fall,
		syncpickup,
		syncsmall,
		syncbig,
		helpon,
		helpoff,
		hurt,
		whalemove,
		playermove,
		editorbuttonpress,
	}

	/// <summary>
	/// Assigned only in Start and null before that, which every static entry point checks.
	/// </summary>
	public static SoundEffectManager manager;
	AudioClip mouseover;
	/// <summary>
	/// Index of the next source to use; it wraps at channelcount, so the thirteenth play reuses the
	/// first source.
	/// </summary>
	int index;
	List<AudioSource> audiosources;
	/// <summary>
	/// Sets the pool size in Start and the wrap point in DoPlay; the two must stay equal or index
	/// runs past the list.
	/// </summary>
	int channelcount=12;

	public AudioClip sound_cantmove;
	public AudioClip overblip;
	public AudioClip sound_confirm;
	public AudioClip sound_whaledie;
	public AudioClip sound_freeze;

	public AudioClip sound_push;
	public AudioClip sound_hit;
	public AudioClip sound_fall;
	
	public AudioClip sound_syncsmall;
	public AudioClip sound_syncbig;
	public AudioClip sound_syncpickup;
	public AudioClip sound_helpon;
	public AudioClip sound_helpoff;

	public AudioClip sound_hurt;
	public AudioClip sound_whalemove;
	public AudioClip sound_playermove;

	public AudioClip sound_editorbuttonpress;
	public float lastplayed = 0;

	// Use this for initialization
	void Start ()
	{
		// Keeps the pool and the manager reference alive across scene loads.
		DontDestroyOnLoad (gameObject);
		audiosources = new List<AudioSource> ();
		
		for (int i=0; i < channelcount; i++) {
			AudioSource source = gameObject.AddComponent<AudioSource>();
			audiosources.Add (source);
		}
		
		manager = this;
		
		// Must come after manager is set, because UpdateVolume returns early while manager is
		// null.
		UpdateVolume ();
	}
	
	public static void PlayLow (Sample s)
	{
		if (manager == null) {
			return;
		}
		manager.DoPlay (s, 0.5f, 1f);
	}
	
	public static void PlayExact (Sample s)
	{
		if (manager == null) {
			return;
		}
		manager.DoPlay (s, 1f, 1f);
	}

	public static void PlayHigh (Sample s)
	{
		if (manager == null) {
			return;
		}
		manager.DoPlay (s, 1f, 2f);
	}
	
	public static void Play (Sample s)
	{
		if (manager == null) {
			return;
		}
		manager.DoPlay (s, 0.75f, 1.5f);
	}
	
	
	/// <summary>
	/// Multiplies every clip volume in DoPlay; 0 mutes all effects.
	/// </summary>
	public float volumemodifier = 0.5f;
	public static void UpdateVolume ()
	{
		if (manager == null) {
			return;
		}
		// A setting of 0 mutes. Otherwise x = n/5 and the modifier is 3^(2x-1): the default 5
		// gives 3, 10 gives 27, and 1 gives about 0.52.
		int n = PlayerPrefs.GetInt("sfxvol", 5);
		if (n == 0) {
			manager.volumemodifier = 0;
		}
		else 
		{
			float x = 2*n/10f;
			manager.volumemodifier = basevol * Mathf.Pow(3,2*(x)-1);
		}
	}
	
	public void DoPlay (Sample s, float low, float high)
	{
		lastplayed = Time.time;
		AudioSource source = audiosources [index];
		// The index advances before playing, so consecutive sounds land on different sources and
		// up to twelve can overlap.
		index = (index + 1) % channelcount;
		// Pitch is drawn between low and high; for example, Play draws from 0.75 to 1.5.
		source.pitch = Random.Range (low, high);
		switch (s) {
		case Sample.overblip:
			// Stopping cuts off whatever this source still played from twelve calls earlier;
			// freeze skips the stop and layers on top.
			source.Stop();
			source.PlayOneShot(overblip, 0.01f*volumemodifier);
			break;
		case Sample.cantmove:
			source.Stop();
			source.PlayOneShot (sound_cantmove, 0.025f*volumemodifier);
			break;
		case Sample.confirm:
			source.Stop();
			source.PlayOneShot (sound_confirm, 0.02f*volumemodifier);
			break;
		case Sample.freeze:
			source.PlayOneShot (sound_freeze, 0.1f*volumemodifier);
			break;
		case Sample.whaledie:
			source.Stop();
			source.PlayOneShot (sound_whaledie, 0.025f*volumemodifier);
			break;
		case Sample.push:
			source.Stop();
			source.PlayOneShot (sound_push, 0.1f*volumemodifier);
			break;
		case Sample.hit:
			source.Stop();
			source.PlayOneShot (sound_hit, 0.1f*volumemodifier);
			break;
		case Sample.fall:
			source.Stop();
			source.PlayOneShot (sound_fall, 0.025f*volumemodifier);
			break;
		case Sample.syncsmall:
			source.Stop();
			source.PlayOneShot (sound_syncsmall, 0.1f*volumemodifier);
			break;
		case Sample.syncbig:
			source.Stop();
			source.PlayOneShot (sound_syncbig, 0.1f*volumemodifier);
			break;
		case Sample.syncpickup:
			source.Stop();
			source.PlayOneShot (sound_syncpickup, 0.2f*volumemodifier);
			break;
		case Sample.helpon:
			source.Stop();
			source.PlayOneShot (sound_helpon, 0.025f*volumemodifier);
			break;
		case Sample.helpoff:
			source.Stop();
			source.PlayOneShot (sound_helpoff, 0.025f*volumemodifier);
			break;
		case Sample.hurt:
			source.Stop();
			source.PlayOneShot (sound_hurt, 0.1f*volumemodifier);
			break;
		case Sample.whalemove:
			source.Stop();
			source.PlayOneShot (sound_whalemove, 0.025f*volumemodifier);
			break;
		case Sample.playermove:
			source.Stop();
			source.PlayOneShot (sound_playermove, 0.1f*volumemodifier);
			break;
		case Sample.editorbuttonpress:
			source.Stop();
			source.PlayOneShot (sound_editorbuttonpress, 0.1f*volumemodifier);
			break;
		default:
			Debug.LogError ("command not found"+s);
			break;
		}
	}
	
	
	// Update is called once per frame
	void Update ()
	{

		
	}
}
