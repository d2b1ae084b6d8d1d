/*
 * Keeps static score state for one mission. InitializeScore arms saving. CalculateScore sums time,
 * kill and cargo points, read from the mission and ship managers, into the final score.
 * SaveFinalScore submits that score once per initialization through ScoreAction, passing the lobby
 * room id in network games.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MelbeTix;

public class Scoring {
	/// <summary>
	/// Base points per enemy type name; GetKillScoreFor indexes this directly, so a killed type not
	/// listed here makes that lookup throw.
	/// </summary>
	public static Dictionary<string, float> EnemyPointValues = EnemyPoints();
	
	public static float KillMultiplier = 2f;
	public static float CargoMultiplier = 0.25f;
	public static float TimeMultiplier = 8f;
	public static float SurvivalDistanceMultiplier = 0.25f;
	
	private static int finalScore = 0;
		
	private static bool initialized = false;
	public static int FinalScore { get { return finalScore; } }
	private static Dictionary<string, float> EnemyPoints() {
		Dictionary<string, float> points = new Dictionary<string, float>();
		
		points["TargetDummy"] = 10f;
		points["PirateDuster"] = 40f;
		points["PirateGunship"] = 60f;
		points["PirateAce"] = 150f;
		points["PirateFrigate"] = 200f;

		return points;
	}
	
	public static void InitializeScore() {
		finalScore = 0;
		initialized = true;
	}
	
	public static void SaveFinalScore() {
		if (initialized) {
			if (MultiplayerGame.IsNetworkGame) {
				if (MultiplayerGame.Current.Lobby != null && MultiplayerGame.Current.Lobby.roomId > 0 && MissionManager.Instance) {
					var save = ScoreAction.Save(MultiplayerGame.Current.Lobby.roomId, finalScore, MissionManager.Instance.Level.levelNumber);
					MissionManager.Instance.StartCoroutine(DebugSave(save));
				}
			} else {
				if (MissionManager.Instance) {
					ScoreAction.Save(finalScore, MissionManager.Instance.Level.levelNumber);
				}
			}
		}
		// Cleared whether or not a save happened, so calling again without InitializeScore saves
		// nothing.
		initialized = false;
	}
	
	/// <summary>
	/// Only waits for the request to finish; it runs on the mission manager because this class is
	/// not a MonoBehaviour and cannot start coroutines.
	/// </summary>
	public static IEnumerator DebugSave (WWW save) {
		yield return save;
	}
	
	public static void CalculateScore() {
		finalScore = GetTimeScore() + GetKillScore() + GetCargoScore();
	}
	
	public static int GetTimeScore () {
		int time = 0;
		// Distance mode scores only once the destination is reached, at 8 points per second left,
		// floored: 12.3 s left gives 98. Survival mode scores 0.25 per unit of distance travelled.
		if (MissionManager.Instance.DestinationReached && MissionManager.Instance.Level.scoringMode == ScoringMode.Distance) {
			time = Mathf.FloorToInt((MissionManager.Instance.MaxTime - MissionManager.Instance.missionTime) * TimeMultiplier);
		} else if (MissionManager.Instance.Level.scoringMode == ScoringMode.Survival) {
			time = Mathf.FloorToInt(MissionManager.Instance.distanceTraveled * SurvivalDistanceMultiplier);
		}
		return time;
	}

	private static int GetKillScore() {
		int killScore = 0;
		foreach(string type in MissionManager.Instance.kills.Keys) {
			killScore += GetKillScoreFor(type);
		}
		return killScore;
	}
	
	public static int GetKillScoreFor(string type) {
		// Example: 3 PirateGunship kills give floor(60 * 3 * 2) = 360.
		return Mathf.FloorToInt(EnemyPointValues[type] * MissionManager.Instance.kills[type] * KillMultiplier);
	}

	public static int GetCargoScore() {
		// Cargo scores 0.25 per unit, floored, so 10 cargo gives 2.
		return Mathf.FloorToInt(ShipManager.Instance.cargo.currentCargo * CargoMultiplier);
	}
	
}
