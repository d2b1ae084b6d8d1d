/*
 * Enumerations for gun kinds, gun mounting positions, upgrade categories and allegiance; all have
 * a None value except GunLocation.
 */
using UnityEngine;

/// <summary>
/// Aoe gun type.
/// </summary>
public enum GunType
{
	None,
	Gatling,
	Cannon,
	Lightning,
	Rocket,
	SuperGatling,
	SuperCannon,
	SuperLightning,
	SuperRocket
}

public enum GunLocation
{
	Fore,
	Mid,
	Aft,
	ForeLeft,
	ForeRight,
	MidLeft,
	MidRight,
	AftLeft,
	AftRight
}

public enum UpgradeType
{
	None,
	Armor,
	Gun
}

public enum Allegiance
{
	None,
	Icarus,
	Pirate
}
