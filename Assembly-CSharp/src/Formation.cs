using UnityEngine;

public class Formation : MonoBehaviour 
{
	public Vector3[] points = new Vector3[0];
	public GameObject[] members;
	
	Transform _tform;
	public Transform Tform 
	{
		get { 
			if(!_tform) {
				_tform = transform;
			}
			return _tform;
		}
	}

	/// <summary>
	/// Lays out count empty slots in a V behind the formation's origin, alternating right and left,
	/// each rank distance further back and further out than the one before.
	/// </summary>
	public void Init(int count, float distance)
	{
		points = new Vector3[count];
		members = new GameObject[count];
		for(int i=0;i<count;i++) {
			int rank = i/2+1;
			float side = (i%2==0) ? 1 : -1;
			points[i] = new Vector3(side*rank*distance, 0, -rank*distance);
		}
	}

	/// <summary>
	/// Returns the first slot with no member, or -1 when full; members must be at least as long as
	/// points.
	/// </summary>
	public int GetEmptySlot()
	{
		for(int i=0;i<points.Length;i++) {
			// A destroyed member compares equal to null in Unity, so its slot becomes free again.
			if(members[i]==null) {
				return i;
			}
		}
		return -1;
	}
	
	public void AssignSlot(int slot, GameObject member)
	{
		members[slot] = member;
	}
	
	public void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.green;
		foreach(Vector3 p in points) {
			Gizmos.DrawSphere(transform.TransformPoint(p),1);
		}
	}
}
