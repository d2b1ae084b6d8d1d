/*
 * Each frame copies the followed transform's world position onto this object, adopting the main
 * camera's transform whenever none is set.
 */
using UnityEngine;

public class MatchPosition : MonoBehaviour {

    public Transform followed;
    private Transform me;

    void Awake()
    {
        me = transform;
    }

    void Update()
    {
        if (followed != null)
        {
            me.position = followed.position;
        }
        else if (Camera.main != null)
        {
            followed = Camera.main.transform;
        }
    }
}
