using UnityEngine;
using System.Collections;

/// <summary>
/// Scene object of the menu and the lobby that plays the button sounds. The clips are set in the
/// scene; a clip left empty plays nothing.
/// </summary>
public class MenuSounds : MonoBehaviour
{
	/// <summary>
	/// The last MenuSounds to wake; it compares equal to null once its scene is unloaded.
	/// </summary>
	public static MenuSounds Instance;

	public AudioClip click;
	public AudioClip smallClick;

	AudioSource source;

	void Awake()
	{
		Instance = this;
		source = GetComponent(typeof(AudioSource)) as AudioSource;
		if(source == null)
			source = gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
	}

	/// <summary>
	/// The sound of a main button (a menu choice that moves on).
	/// </summary>
	public void PlayClick()
	{
		Play(click);
	}

	/// <summary>
	/// The sound of a small button (a toggle, a list entry, a window button).
	/// </summary>
	public void PlaySmallClick()
	{
		Play(smallClick);
	}

	void Play(AudioClip clip)
	{
		if(clip != null)
		{
			// One source serves both sounds, so a new click cuts off the one still playing.
			source.clip = clip;
			source.Play();
		}
	}
}
