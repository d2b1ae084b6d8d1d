/*
 * Holds a shared speed multiplier; FormationFlyer scales its speed by BaseSpeed in Awake.
 */
using UnityEngine;

public class EnemyConstants
{
	public static float BaseSpeed = 90;
}
