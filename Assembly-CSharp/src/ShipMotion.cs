/*
 * In FixedUpdate, bobs the object up and down 25 units around its starting position with a period
 * of about 25 seconds. It also rocks its rotation by sway degrees per axis, scaled by the sine of
 * time.
 */
using UnityEngine;

public class ShipMotion : MonoBehaviour
{
    Vector3 initialP;
    public Vector3 sway = Vector3.zero;

    Transform me;

    Quaternion originalRotation;
	Transform attachedPlayer;

    void Awake()
    {
        me = transform;
        initialP = me.position;
        originalRotation = me.rotation;
    }

    void FixedUpdate()
    {
        float idleWalk = Random.value;

        me.localRotation = originalRotation * Quaternion.Euler(sway * Mathf.Sin(Time.time));
        me.position = initialP + new Vector3(0, 25 * Mathf.Sin(Time.time * 0.25f), 0);
    }
}
