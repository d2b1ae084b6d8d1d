using UnityEngine;

/// <summary>
/// Every sprite is static, so all instances and callers share one set. None is assigned here, so
/// each stays null until something sets it.
/// </summary>
public class HUDSprites : MonoBehaviour
{
  public static Sprite Empty;
  public static Sprite Radar;
  public static Sprite RadarBlip;
  public static Sprite TinyBoat;
  public static Sprite TinyPlane;
  public static Sprite Labels;
  public static Sprite RepairMeter;
  public static Sprite RepairPointer;
  public static Sprite Dial;
  public static Sprite BlankDial;
  public static Sprite Zeppelin;
  public static Sprite LEngine;
  public static Sprite REngine;
  public static Sprite Rigging;
  public static Sprite CargoBay;
  public static Sprite RedBar;
  public static Sprite GreenBar;
  public static Sprite RepairedBar;
  public static Sprite Cargo;
  public static Sprite ReticleCircle;
  public static Sprite ReticleCross;
  public static Sprite ReticleCrossFlash;
  public static Sprite ReticleReloading;
  public static Sprite Critical;
  public static Sprite RedArrow;
  public static Sprite YellowCircle;
  /// <summary>
  /// The digit arrays also start null and must be allocated and filled before anything indexes
  /// them.
  /// </summary>
  public static Sprite[] Digits;
  public static Sprite[] SmallDigits;
  public static Sprite Reloading;
  public static Sprite Repairing;
  public static Sprite UseGunL;
  public static Sprite UseGunR;
  public static Sprite UseRepairL;
  public static Sprite UseRepairR;
  public static Sprite UseRepairT;
  public static Sprite UseRepairB;
  public static Sprite UseGunT;
  public static Sprite UseGunB;
  public static Sprite ClickToRepair;
  public static Sprite ClickToMountGun;
  public static Sprite Welcome;
  public static Sprite Pirates;
  public static Sprite HostileLands;
  public static Sprite Unforgiving;
  public static Sprite YouMust;
  public static Sprite ManGuns;
  public static Sprite WatchDamage;
  public static Sprite ProtectCargo;
  public static Sprite CountMeters;
}
