/*
 * Describes one loadout entry as a type, the gun it concerns and a count. Static presets are built
 * once, when the class is first used: an initial set of Gatling guns, a standard loadout of super
 * guns plus one armor, and a test loadout that adds the regular guns. Armor entries carry
 * Guns.Type.None.
 */
using UnityEngine;
using System;

[Serializable]
public class Upgrade {
	public string name = "";
	public UpgradeType type;
	public Guns.Type gun;
	public int count;
	
	/// <summary>
	/// In campaign play ShipManager adds this preset under the name "initial".
	/// </summary>
	public static Upgrade InitialGuns = new Upgrade(UpgradeType.Gun, Guns.Type.Gatling, 4);

	/// <summary>
	/// These arrays and their entries are shared, so any change to an entry is seen by every user.
	/// </summary>
	public static Upgrade[] StandardLoadout = MakeStandardLoadout();
	public static Upgrade[] TestLoadout = MakeTestLoadout();
	
	static Upgrade[] MakeStandardLoadout() { 
		Upgrade[] upgrades = new Upgrade[5];
		
		upgrades[0] = new Upgrade(UpgradeType.Gun, Guns.Type.SuperGatling, 2);
		upgrades[1] = new Upgrade(UpgradeType.Gun, Guns.Type.SuperCannon, 2);
		upgrades[2] = new Upgrade(UpgradeType.Gun, Guns.Type.SuperLightning, 1);
		upgrades[3] = new Upgrade(UpgradeType.Gun, Guns.Type.SuperRocket, 1);
		upgrades[4] = new Upgrade(UpgradeType.Armor, Guns.Type.None, 1);

		return upgrades;
	}        		

	static Upgrade[] MakeTestLoadout() { 
		Upgrade[] upgrades = new Upgrade[9];
		
		upgrades[0] = new Upgrade(UpgradeType.Gun, Guns.Type.SuperGatling, 2);
		upgrades[1] = new Upgrade(UpgradeType.Gun, Guns.Type.SuperCannon, 2);
		upgrades[2] = new Upgrade(UpgradeType.Gun, Guns.Type.SuperLightning, 1);
		upgrades[3] = new Upgrade(UpgradeType.Gun, Guns.Type.SuperRocket, 1);
		upgrades[4] = new Upgrade(UpgradeType.Gun, Guns.Type.Gatling, 4);
		upgrades[5] = new Upgrade(UpgradeType.Gun, Guns.Type.Cannon, 2);
		upgrades[6] = new Upgrade(UpgradeType.Gun, Guns.Type.Lightning, 2);
		upgrades[7] = new Upgrade(UpgradeType.Gun, Guns.Type.Rocket, 2);
		upgrades[8] = new Upgrade(UpgradeType.Armor, Guns.Type.None, 1);

		return upgrades;
	}
		
	/// <summary>
	/// Sets every field to an empty default, with type and gun set to None.
	/// </summary>
	public Upgrade() { 
		this.name = "";
		this.type = UpgradeType.None;
		this.gun = Guns.Type.None;
		this.count = 0;
	}
	
	/// <summary>
	/// name keeps its field initializer, the empty string.
	/// </summary>
	public Upgrade(UpgradeType type, Guns.Type gun, int count) { 
		this.type = type;
		this.gun = gun;
		this.count = count;
	}
}
