/*
 * Holds scene settings for the ship: gun pairs, repair points to disable by name, and starting
 * damage per location. Instance finds and caches the first ShipConfig in the scene.
 */
using UnityEngine;

[System.Serializable]
public class DamagedStart
{
    public string location;
    public float damage;
}

public class ShipConfig : MonoBehaviour
{
    public Guns.Pair[] guns;
    public string[] disabledRepairPoints;

    public DamagedStart[] initialDamage;


    private static ShipConfig instance;

    public static ShipConfig Instance
    {
        get
        {
            // Unity's bool check is false for a destroyed object too, so the lookup runs again
            // after destruction.
            if ( !instance )
            {
                instance = FindObjectOfType( typeof( ShipConfig ) ) as ShipConfig;
            }
            return instance;
        }
    }
}
