/*
 * Spins each listed prop every frame by its spin vector in degrees, times 3 per second. While the
 * Target on this object is enabled, the spin is also scaled by its WobblyLife.
 */
using UnityEngine;

[System.Serializable]
public class Prop
{
    public Transform prop;
    public Vector3 spin;
}

public class Propellors : MonoBehaviour
{
    public Prop[] props;

    private Target engine;

    private void Awake()
    {
        engine = GetComponent( typeof( Target ) ) as Target;
    }

    private void Update()
    {
        if ( engine.enabled )
        {
            foreach ( Prop prop in props )
            {
                // Multiplying on the right applies the spin around the prop's own local axes.
                prop.prop.localRotation *= Quaternion.Euler( ( prop.spin * engine.WobblyLife ) * Time.deltaTime * 3f );
            }
        }
        else
        {
            foreach ( Prop prop in props )
            {
                prop.prop.localRotation *= Quaternion.Euler( prop.spin * Time.deltaTime * 3f );
            }
        }
    }
}
