// Stand-in for the Unity engine: Transform, the hierarchy and the local/world placement of a GameObject.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		internal Transform() { }

		// ---- hierarchy ----

		internal void SetParentRaw(Transform p)
		{
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Add(this);
		}

		// Setting the parent keeps the world placement, as Unity does.
		public Transform parent
		{
			get { return parentT; }
			set
			{
				Vector3 pos = position;
				Quaternion rot = rotation;
				// Only position and rotation are carried over; localScale stays as it was, unlike
				// Unity, which also changes the local scale to keep the world scale under a scaled
				// parent.
				SetParentRaw(value);
				position = pos;
				rotation = rot;
			}
		}

		/// <summary>
		/// Internal in this stub, while Unity's Transform.root is public.
		/// </summary>
		internal Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public int childCount { get { return children.Count; } }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		// ---- world placement ----

		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
			set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parentT == null ? m : parentT.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parentT == null ? v : parentT.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = parentT == null ? p : parentT.InverseTransformPoint(p);
			v = Quaternion.Inverse(localRotation) * (v - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		// ---- moving ----

		public void Rotate(Vector3 eulerAngles) { localRotation = localRotation * Quaternion.Euler(eulerAngles); }
		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle)); }

		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 worldPosition)
		{
			Vector3 d = worldPosition - position;
			if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, Vector3.up);
		}
	}
}
