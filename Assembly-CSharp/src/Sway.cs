/*
 * Rocks the object back and forth about its starting local rotation, following a sine of time.
 */
using UnityEngine;

public class Sway : MonoBehaviour {

    private Transform me;
    private Quaternion originalRotation;
    public Vector3 sway = Vector3.zero;
    public float speed = 1;
    public float verticalDelta = 1.5f;
    
    void Awake()
    {
        me = transform;
        originalRotation = me.localRotation;
    }
    
    void Update () {
        // The sine runs from -1 to 1, so each axis swings up to plus or minus sway degrees.
        me.localRotation = originalRotation * Quaternion.Euler(sway * Mathf.Sin(Time.time * speed));
    }
}
