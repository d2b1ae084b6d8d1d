using UnityEngine;
using System.Collections;

/// <summary>
/// The game's music cues, played through MusicManager: the scene's own track when the scene starts,
/// and at the end of a mission the sequence for a ship that survived or was lost. Tracks are named
/// or numbered as in MusicManager.tracks; the last track of a sequence loops.
/// </summary>
public class IcarusMusic : MonoBehaviour
{
	static IcarusMusic instance;

	/// <summary>
	/// Played when the scene starts; empty leaves the music as it is.
	/// </summary>
	public string sceneTrack = "";
	public int[] survivedSequence = new int[0];
	public int[] lostSequence = new int[0];

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		if(sceneTrack != "")
			MusicManager.Play(sceneTrack);
	}

	/// <summary>
	/// Called by the ship when the mission ends (ShipManager.OnMissionEnd). With no sequence for the
	/// outcome, or no IcarusMusic in the scene, the music fades out.
	/// </summary>
	public static void EndMission(bool survived)
	{
		int[] sequence = null;
		if(instance)
			sequence = survived ? instance.survivedSequence : instance.lostSequence;

		if(sequence != null && sequence.Length > 0)
			MusicManager.PlaySequence(sequence);
		else
			MusicManager.Stop();
	}
}
