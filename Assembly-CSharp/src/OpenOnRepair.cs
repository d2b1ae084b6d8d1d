/*
 * Swings the opened transform from its starting local rotation toward that rotation plus the Euler
 * offset while a repair runs, and back when it ends. OnStartRepair and OnEndRepair only set the
 * goal, and Update eases toward it.
 */
using UnityEngine;

public class OpenOnRepair : MonoBehaviour
{
    public Transform opened;
    public Vector3 rotation;
    private Quaternion targetRotation;
    private Quaternion original;
    // Use this for initialization
    public void Awake()
    {
        original = opened.localRotation;
    }

    public void Update()
    {
        if ( targetRotation != opened.localRotation )
        {
            // Lerping by deltaTime covers a fraction of the remaining angle each frame, so the
            // motion slows as it nears the goal.
            opened.localRotation = Quaternion.Lerp( opened.localRotation, targetRotation, Time.deltaTime );
        }
    }

    public void OnStartRepair()
    {
        targetRotation = original * Quaternion.Euler( rotation );
    }

    public void OnEndRepair()
    {
        targetRotation = original;
    }
}
