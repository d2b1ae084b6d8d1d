// Stand-in for the Unity engine's value types: Bounds (axis-aligned box).
namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		/// <summary>Grows the box to hold point.</summary>
		public void Encapsulate(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			lo = new Vector3(Mathf.Min(lo.x, point.x), Mathf.Min(lo.y, point.y), Mathf.Min(lo.z, point.z));
			hi = new Vector3(Mathf.Max(hi.x, point.x), Mathf.Max(hi.y, point.y), Mathf.Max(hi.z, point.z));
			center = (lo + hi) * 0.5f;
			extents = (hi - lo) * 0.5f;
		}

		// The point of the box nearest to point (point itself when inside).
		internal Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			return new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), Mathf.Clamp(point.z, lo.z, hi.z));
		}

		public override string ToString() { return "Center: " + center + ", Extents: " + extents; }
	}
}
