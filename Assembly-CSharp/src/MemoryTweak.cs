/*
 * Allocates mb times 1048576 bytes once in Awake, held only by a local.
 */
using UnityEngine;

public class MemoryTweak : MonoBehaviour {
    public int mb = 10;
    void Awake()
    {

        //Use this to make it crash earlier
        byte[] bytes = new byte[1048576 * mb];
    }
}
