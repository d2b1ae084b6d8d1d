/*
 * Fills the class's shared static sprite fields when the component wakes, using reflection so each
 * public static field is set without being named. Each single-sprite field gets its own new
 * Sprite, and each digit array field gets ten new sprites. Because the fields are static, another
 * instance's Awake replaces the whole set for all readers.
 */
using UnityEngine;
using System.Reflection;

/// <summary>
/// Every sprite is static, so all instances and callers share one set. Awake cuts them all from the
/// HUD atlas, before the HUD's Start reads them.
/// </summary>
public class HUDSprites : MonoBehaviour
{
  void Awake()
  {
    // Only public static fields are visited, so the loop picks up every sprite field declared
    // below. SetValue is given null because static fields have no instance.
    foreach (FieldInfo f in typeof(HUDSprites).GetFields(BindingFlags.Public | BindingFlags.Static)) {
      if (f.FieldType == typeof(Sprite)) {
        f.SetValue(null, new Sprite());
      } else {
        // Any public static field that is not a single Sprite is treated as a digit array. Here
        // those are Digits and SmallDigits, and each gets sprites at indexes 0 to 9.
        Sprite[] digits = new Sprite[10];
        for (int i = 0; i < digits.Length; i++) digits[i] = new Sprite();
        f.SetValue(null, digits);
      }
    }
  }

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
  /// The digit arrays hold ten sprites each, 0 to 9.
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
