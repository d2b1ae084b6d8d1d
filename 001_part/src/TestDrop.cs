using UnityEngine;
using funkot;



/// <summary>
/// Empty behaviour with no members.
/// </summary>
public class TestDrop : MonoBehaviour {

}
