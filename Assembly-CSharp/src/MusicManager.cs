/*
 * Plays music clips from the inspector's tracks array through one AudioSource that Awake adds,
 * fading between them. The static Play, Stop and PlaySequence calls act on the first instance to
 * wake and do nothing if there is none. Each call sets the shared canceled flag, and the coroutine
 * it starts clears the flag after one frame, so an earlier fade loop or sequence still waiting can
 * see it and stop. Update moves the applied volume toward targetVolume and pauses the source while
 * the time scale is zero.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class MusicManager : MonoBehaviour
{
	
	static MusicManager m;
	
	void Awake()
	{
		if(m == null)
			m = this;
		
		// Hashtable.Add throws if two clips share a name, so track names must be unique.
		foreach(AudioClip curClip in tracks)
		{
			tracksByName.Add(curClip.name, curClip);
		}
		
		source = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
		source.loop = true;
		source.ignoreListenerVolume = true;
	}
	
	public static MusicManager Instance
	{
		get { return m; }
	}
	
	public float MusicVolume
	{
		get { return volume; }
		set
		{
			// When no fade is running, the target follows the new volume, so Update fades to it.
			// For example, volume 1 set to 0.5 moves the target to 0.5. During a fade-out the
			// target stays 0.
			if(targetVolume == volume) targetVolume = value;
			volume = value;
		}
	}
	
	public static void Play(string trackName)
	{
		if(m)
		{
			m.canceled = true;
			m.FadePlay(trackName);
		}
	}
	
	public static void Play(int idx)
	{
		if(m)
		{
			m.canceled = true;
			m.FadePlay(idx);
		}
	}
	
	public static void Stop()
	{
		if(m)
		{
			m.canceled = true;
			m.FadeOut();
		}
	}
	
	public static void PlaySequence(int[] indices)
	{
		if(m)
		{
			m.canceled = true;
			m.StartCoroutine(m.InnerPlaySequence(indices));
		}
	}
	
	public void FadePlay(string trackName)
	{
		if(tracksByName.Contains(trackName))
		{
			canceled = true;
			StartCoroutine("InnerPlay", tracksByName[trackName] as AudioClip);
		}
	}
	
	public void FadePlay(int idx)
	{
		if(idx >= 0 && idx < tracks.Length)
		{
			canceled = true;
			StartCoroutine("InnerPlay", tracks[idx]);
		}
	}
	
	public void FadeOut()
	{
		StartCoroutine("InnerStop");
	}
	
	/// <summary>
	/// Indices must be valid positions in tracks. InnerStop is awaited first and clears canceled,
	/// so canceled is true here only if another call came in during the fade-out.
	/// </summary>
	IEnumerator InnerPlaySequence(int[] indices)
	{
		yield return StartCoroutine(InnerStop());
		
		if(!canceled)
		{
			targetVolume = volume;
			source.loop = false;
			
			for(int i = 0; i < indices.Length; i++)
			{
				if(source.isPlaying) source.Stop();
				
				source.clip = tracks[indices[i]];
				source.Play();
				paused = false;
				
				// Waits the full length of every clip except the last one, a frame at a time, so a
				// Play or Stop meanwhile ends the sequence.
				float end = Time.time + source.clip.length;
				while(i != indices.Length - 1 && !canceled && Time.time < end) yield return 0;
				if(canceled) break;
			}
			
			// The last clip is not waited on, so it keeps playing and loops.
			source.loop = true;
		}
		else Debug.Log("Play sequence canceled");
	}
	
	IEnumerator InnerStop()
	{
		yield return 0;
		
		canceled = false;
		
		if(source.isPlaying)
		{
			// The fade starts from the full volume. At fadeSpeed 2 and volume 1, it reaches 0
			// after 0.5 s.
			fadeVolume = this.volume;
			targetVolume = 0;
			
			while(fadeVolume > 0 && !canceled)
				yield return 0;
			
			source.Stop();
		}
	}
	
	IEnumerator InnerPlay(AudioClip track)
	{
		// If the same clip is already playing it is not restarted, unless it is fading out.
		if(source.isPlaying && source.clip == track && targetVolume == volume)
		{
			yield return 0;
			canceled = false;
			yield break;
		}
		
		yield return 0;
		
		canceled = false;
		
		if(source.isPlaying)
		{
			// The fade starts from the current fadeVolume. The new clip starts only after it
			// reaches zero or a newer call sets canceled.
			targetVolume = 0;

			while(fadeVolume > 0 && !canceled)
				yield return 0;
			
			source.Stop();
		}
		
		source.clip = track;
		source.Play();
		// The new clip starts silent and Update fades it up to volume. At fadeSpeed 2 this takes
		// 0.5 s for volume 1.
		fadeVolume = source.volume = 0;
		targetVolume = volume;
		paused = false;
	}
	
	/// <summary>
	/// Largest volume change per second of unscaled fade time.
	/// </summary>
	public float fadeSpeed = 2;
	public AudioClip[] tracks;
	
	public float volume = 1;
	/// <summary>
	/// Volume that Update fades toward; it equals volume whenever no fade is in progress.
	/// </summary>
	float targetVolume = 1;
	/// <summary>
	/// Volume currently applied to the source.
	/// </summary>
	float fadeVolume;
	
	AudioSource source;
	
	Hashtable tracksByName = new Hashtable();
	
	bool canceled;
	
	/// <summary>
	/// True while Update has paused the source because the time scale is zero.
	/// </summary>
	bool paused;
	
	public void Update()
	{
		if(fadeVolume != targetVolume)
		{
			// Each frame's step is held within plus or minus deltaTime times fadeSpeed. With
			// deltaTime 0.02 and fadeSpeed 2, that is at most 0.04. Because deltaTime is scaled,
			// fades freeze while the time scale is zero.
			fadeVolume += MathLib.Clamp(targetVolume - fadeVolume, -Time.deltaTime * fadeSpeed, Time.deltaTime * fadeSpeed);
			source.volume = fadeVolume;
		}
		
		if(Time.timeScale == 0 && source.isPlaying)
		{
			source.Pause();
			paused = true;
		} else if(Time.timeScale > 0 && paused)
		{
			source.Play();
			paused = false;
		}
	}
}
