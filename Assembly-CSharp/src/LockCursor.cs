using UnityEngine;
using System.Collections;

/// <summary>
/// Keeps the mouse cursor locked to the game while playing. Esc frees it, and a free cursor pauses
/// the game: every object gets DidPause(true) (the pause window opens, the guns stop firing, the
/// mouse look stops) until the cursor is locked again (a click in IcarusGameWindows, a dismissed
/// PopupHelp tip), which sends DidPause(false).
/// </summary>
public class LockCursor : MonoBehaviour
{
	/// <summary>
	/// Lock the cursor at the start and pause when it comes free. Off (the end of a mission), the
	/// cursor is left alone and never pauses.
	/// </summary>
	public bool enableLock = true;
	/// <summary>
	/// Stop game time while paused. Off (network games, the end of a mission), the pause messages
	/// still go out but time runs on.
	/// </summary>
	public bool enablePause = true;

	bool paused;
	bool stoppedTime;

	void Start()
	{
		if(enableLock)
			Screen.lockCursor = true;
	}

	void Update()
	{
		if(!enableLock)
		{
			if(paused)
				SetPaused(false);
			return;
		}

		if(Input.GetKeyDown(KeyCode.Escape))
			Screen.lockCursor = false;
		// Paused exactly while the cursor is free, whoever freed or locked it.
		if(Screen.lockCursor == paused)
			SetPaused(!Screen.lockCursor);
	}

	void SetPaused(bool pause)
	{
		paused = pause;
		if(pause && enablePause)
		{
			Time.timeScale = 0f;
			stoppedTime = true;
		}
		else if(!pause && stoppedTime)
		{
			// Time is restarted only if this pause stopped it.
			Time.timeScale = 1f;
			stoppedTime = false;
		}

		foreach(Transform t in FindObjectsOfType(typeof(Transform)))
		{
			if(t.parent == null)
				t.BroadcastMessage("DidPause", pause, SendMessageOptions.DontRequireReceiver);
		}
	}
}
