// Small working replacement for the camera-path script the menu used (SplineController): moves its object along the child transforms of a root object and calls back at the end.
using UnityEngine;
using System.Collections;

/// <summary>
/// Moves this object through the children of splineRoot, in child order, in duration seconds, each
/// stretch between two nodes taking the same time. The position runs on a Catmull-Rom curve through
/// the nodes; the rotation turns from node to node (NODE) or faces along the path (TANGENT). ONCE
/// stops on the end and calls the callback given to FollowSpline; LOOP starts over.
/// </summary>
public class SplineController : MonoBehaviour
{
	public GameObject splineRoot;
	public float duration = 10f;
	public eOrientationMode orientationMode = eOrientationMode.NODE;
	public eWrapMode wrapMode = eWrapMode.ONCE;
	/// <summary>
	/// AUTO: from the first node to the last. AUTOCLOSED: on from the last node back to the first.
	/// EXPLICIT: the first and last nodes only bend the ends and are not reached (with four nodes
	/// or more; fewer are taken as AUTO).
	/// </summary>
	public eEndPointsMode endPointsMode = eEndPointsMode.AUTO;

	Transform[] nodes = new Transform[0];
	float elapsed;
	bool following;
	OnEndCallback onEnd;

	/// <summary>
	/// The path and its duration for the next FollowSpline.
	/// </summary>
	public void ChangeRoot(GameObject root, float duration)
	{
		splineRoot = root;
		this.duration = duration;
	}

	public void FollowSpline()
	{
		FollowSpline(null);
	}

	/// <summary>
	/// Starts along the path from its beginning, dropping a path being followed and its callback.
	/// With a duration of 0 the object reaches the end on the next frame.
	/// </summary>
	public void FollowSpline(OnEndCallback callback)
	{
		ArrayList children = new ArrayList();
		if(splineRoot != null)
		{
			foreach(Transform child in splineRoot.transform)
				children.Add(child);
		}
		nodes = (Transform[])children.ToArray(typeof(Transform));
		elapsed = 0f;
		onEnd = callback;
		following = true;
	}

	void Update()
	{
		if(!following)
			return;

		elapsed += Time.deltaTime;
		if(duration > 0f && elapsed < duration)
		{
			Place(elapsed / duration);
			return;
		}
		if(duration > 0f && wrapMode == eWrapMode.LOOP)
		{
			elapsed = Mathf.Repeat(elapsed, duration);
			Place(elapsed / duration);
			return;
		}

		Place(1f);
		following = false;
		// Cleared before the call, so the callback may start another path.
		OnEndCallback callback = onEnd;
		onEnd = null;
		if(callback != null)
			callback();
	}

	/// <summary>
	/// Puts the object at t (0 to 1) along the path.
	/// </summary>
	void Place(float t)
	{
		int count = nodes.Length;
		if(count == 0)
			return;

		bool closed = endPointsMode == eEndPointsMode.AUTOCLOSED;
		int first = 0;
		int stretches = closed ? count : count - 1;
		if(endPointsMode == eEndPointsMode.EXPLICIT && count >= 4)
		{
			first = 1;
			stretches = count - 3;
		}
		Transform me = transform;
		if(stretches <= 0)
		{
			me.position = nodes[0].position;
			me.rotation = nodes[0].rotation;
			return;
		}

		float along = t * stretches;
		int stretch = Mathf.Min((int)along, stretches - 1);
		float u = along - stretch;
		int i = first + stretch;
		Vector3 p0 = Node(i - 1, closed).position;
		Vector3 p1 = Node(i, closed).position;
		Vector3 p2 = Node(i + 1, closed).position;
		Vector3 p3 = Node(i + 2, closed).position;

		Vector3 b = p2 - p0;
		Vector3 c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
		Vector3 d = 3f * p1 - p0 - 3f * p2 + p3;
		me.position = 0.5f * (2f * p1 + b * u + c * (u * u) + d * (u * u * u));

		if(orientationMode == eOrientationMode.NODE)
		{
			me.rotation = Quaternion.Slerp(Node(i, closed).rotation, Node(i + 1, closed).rotation, u);
		}
		else
		{
			Vector3 tangent = b + c * (2f * u) + d * (3f * u * u);
			if(tangent != Vector3.zero)
				me.rotation = Quaternion.LookRotation(tangent);
		}
	}

	// On an open path the ends repeat past the first and last node; a closed one wraps around.
	Transform Node(int i, bool closed)
	{
		int count = nodes.Length;
		if(closed)
			return nodes[((i % count) + count) % count];
		return nodes[Mathf.Clamp(i, 0, count - 1)];
	}
}
