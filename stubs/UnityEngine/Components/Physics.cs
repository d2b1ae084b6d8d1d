// Stand-in for the Unity engine: physics components and queries. Nothing is simulated (no forces,
// gravity or pushing apart): bodies hold the values set on them, while casts, overlaps and the contact
// messages of each fixed step are answered from the colliders' world bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int value) { LayerMask m; m.value = value; return m; }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public bool useGravity = true;
		public bool detectCollisions = true;
		public bool freezeRotation;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void AddForce(Vector3 force) { }
		public void AddForceAtPosition(Vector3 force, Vector3 position) { }

		// Nearest point to position on the bounds of the body's colliders; the position itself when
		// it has none.
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Collider c = GetComponent(typeof(Collider)) as Collider;
			return c == null ? position : c.bounds.ClosestPoint(position);
		}
	}

	public class Collider : Component
	{
		public bool isTrigger;

		// World bounds: the box around the collider's local box carried through the transform.
		public Bounds bounds
		{
			get
			{
				Vector3 c = LocalCenter(), e = LocalSize() * 0.5f;
				Bounds b = new Bounds(transform.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return b;
			}
		}

		internal virtual Vector3 LocalCenter() { return Vector3.zero; }
		internal virtual Vector3 LocalSize() { return Vector3.zero; }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		internal override Vector3 LocalCenter() { return center; }
		internal override Vector3 LocalSize()
		{
			float d = radius * 2f, h = Mathf.Max(height, d);
			return new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d);
		}
	}

	public class CharacterController : Collider
	{
		// Unity's default capsule: radius 0.5, height 2, about the object's position.
		internal override Vector3 LocalSize() { return new Vector3(1f, 2f, 1f); }

		// Nothing blocks the way: the object moves by the whole motion.
		public void Move(Vector3 motion) { transform.position = transform.position + motion; }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Collision
	{
		public Collider collider;
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		const int DefaultRaycastLayers = ~(1 << 2);
		static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
		static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

		// The colliders of active objects on the layers of the mask.
		static List<Collider> Colliders(int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (GameObject go in Engine.Objects())
				if (go.activeFlag && !go.destroyed && (layerMask & (1 << go.layer)) != 0)
					foreach (Component c in go.components)
						if (c is Collider && !c.destroyed) found.Add((Collider) c);
			return found;
		}

		static float At(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }

		// The segment crosses the nearest face of a box that it starts outside of at start + (end - start) * enter.
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) { return Linecast(start, end, out hitInfo, DefaultRaycastLayers); }
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
		{
			hitInfo = new RaycastHit();
			Vector3 d = end - start;
			float nearest = 2f;
			foreach (Collider c in Colliders(layerMask))
			{
				Bounds b = c.bounds;
				float enter = 0f, exit = 1f;
				int axis = -1;
				for (int i = 0; i < 3; i++)
				{
					float s = At(start, i), v = At(d, i), lo = At(b.min, i), hi = At(b.max, i);
					if (Mathf.Abs(v) < 1e-6f) { if (s < lo || s > hi) exit = -1f; continue; }
					float t1 = (lo - s) / v, t2 = (hi - s) / v;
					if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
					if (t1 > enter) { enter = t1; axis = i; }
					exit = Mathf.Min(exit, t2);
				}
				if (axis < 0 || enter > exit || enter >= nearest) continue;
				nearest = enter;
				hitInfo.point = start + d * enter;
				hitInfo.normal = new Vector3(axis == 0 ? (d.x > 0f ? -1f : 1f) : 0f, axis == 1 ? (d.y > 0f ? -1f : 1f) : 0f, axis == 2 ? (d.z > 0f ? -1f : 1f) : 0f);
				hitInfo.collider = c;
			}
			return hitInfo.collider != null;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, DefaultRaycastLayers); }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			return Colliders(layerMask).FindAll(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
		}

		public static void IgnoreCollision(Collider a, Collider b, bool ignore)
		{
			if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
			else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
		}

		// What makes a collider take part in contacts: its own CharacterController, or the Rigidbody
		// on its object or a parent.
		static Component Body(Collider c)
		{
			if (c is CharacterController) return c;
			for (Transform t = c.transform; t != null; t = t.parent)
			{
				Component body = t.GetComponent(typeof(Rigidbody));
				if (body != null) return body;
			}
			return null;
		}

		// A body whose detectCollisions is off takes part in no contact.
		static bool Still(Component body) { return body is Rigidbody && !((Rigidbody) body).detectCollisions; }

		static void Send(Collider a, Collider b, string message, bool trigger)
		{
			a.gameObject.SendMessage(message, trigger ? (object) b : new Collision { collider = b }, SendMessageOptions.DontRequireReceiver);
			b.gameObject.SendMessage(message, trigger ? (object) a : new Collision { collider = a }, SendMessageOptions.DontRequireReceiver);
		}

		// One fixed step's contacts, where at least one side has a body: OnTriggerEnter, Stay and Exit
		// where a trigger's bounds start, go on and stop overlapping another collider's (a destroyed
		// or deactivated collider stops), OnCollisionEnter where two solid colliders start to.
		internal static void Step()
		{
			List<Collider> all = Colliders(-1);
			Bounds[] bounds = all.ConvertAll(c => c.bounds).ToArray();
			Component[] bodies = all.ConvertAll(Body).ToArray();
			Dictionary<(Collider, Collider), bool> now = new Dictionary<(Collider, Collider), bool>();
			// Only boxes that overlap along x are compared, found by sweeping them in order of their left side.
			int[] order = new int[all.Count];
			for (int k = 0; k < order.Length; k++) order[k] = k;
			Array.Sort(order, (x, y) => bounds[x].min.x.CompareTo(bounds[y].min.x));
			for (int p = 0; p < order.Length; p++)
				for (int q = p + 1; q < order.Length && bounds[order[q]].min.x <= bounds[order[p]].max.x; q++)
				{
					int i = Math.Min(order[p], order[q]), j = Math.Max(order[p], order[q]);
					Collider a = all[i], b = all[j];
					Component bodyA = bodies[i], bodyB = bodies[j];
					if ((bodyA == null && bodyB == null) || bodyA == bodyB || Still(bodyA) || Still(bodyB) || ignored.Contains((a, b))) continue;
					// The sweep has found them overlapping along x already.
					Vector3 minA = bounds[i].min, maxA = bounds[i].max, minB = bounds[j].min, maxB = bounds[j].max;
					if (minA.y > maxB.y || minB.y > maxA.y || minA.z > maxB.z || minB.z > maxA.z) continue;
					bool trigger = a.isTrigger || b.isTrigger, was = touching.ContainsKey((a, b));
					now[(a, b)] = trigger;
					if (trigger) Send(a, b, was ? "OnTriggerStay" : "OnTriggerEnter", true);
					else if (!was) Send(a, b, "OnCollisionEnter", false);
				}
			foreach (KeyValuePair<(Collider, Collider), bool> pair in touching)
				if (pair.Value && !now.ContainsKey(pair.Key)) Send(pair.Key.Item1, pair.Key.Item2, "OnTriggerExit", true);
			touching = now;
		}
	}
}
