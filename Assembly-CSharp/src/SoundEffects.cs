/*
 * Plays one-shot clips at world positions through a pool of AudioSources held by the last
 * SoundEffects instance to wake; PlayOneShot returns null if none has. GetSoundObject reuses a
 * pooled source whose clip is null, reactivating and renaming it, or creates and pools a new one,
 * then resets pitch, volume and looping. After the clip's length, DisableObject clears the clip
 * and deactivates the object, which makes it reusable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundEffects : MonoBehaviour
{
	static SoundEffects Instance;
	
	List<AudioSource> soundObjects = new List<AudioSource>();
	void Awake()
	{
		Instance = this;
	}

	public static AudioSource PlayOneShot (AudioClip clip, Vector3 position, float volume, float rolloff)
	{
		if(Instance)
		{
		    AudioSource tempSource = GetSoundObject(clip.name);
			tempSource.transform.position = position;
			tempSource.clip = clip;
			tempSource.volume = volume;
			tempSource.rolloffFactor = rolloff;
			tempSource.Play();
			Instance.StartCoroutine(DisableObject(tempSource, clip.length));
			return tempSource;
		}
		
		return null;
	}
	
	public static AudioSource GetSoundObject(string nm)
	{
		AudioSource source = null;
		
		foreach(AudioSource audioObject in Instance.soundObjects) {
		  // Destroyed sources compare equal to null under Unity's equality and are skipped.
		  if (audioObject == null) {
		    continue;
		  } else if (audioObject.clip == null) {
		    GameObject soundObject = audioObject.gameObject;
        soundObject.active = true;
        soundObject.name = nm;
		    source = audioObject;
		    break;
		  }
		}
		
		// No? Create one then!
		if(source == null)
		{
		  source = new GameObject(nm).AddComponent(typeof(AudioSource)) as AudioSource;
		  Instance.soundObjects.Add(source);
		  
		}
		
		source.pitch = 1;
		source.volume = 1;
		source.minVolume = 0;
		source.maxVolume = 1;
		source.loop = false;
		
		return source;
	}
	
	static IEnumerator DisableObject(AudioSource source, float time)
	{
		yield return new WaitForSeconds(time);
		GameObject gameObject = source.gameObject;
		source.clip = null;
		gameObject.name = "UnusedSound";
		gameObject.active = false;
	}
}
