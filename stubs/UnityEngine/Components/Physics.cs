// Stand-in for the Unity engine: physics components and queries. Nothing is simulated: bodies and
// colliders hold the values set on them, casts and overlaps find nothing, collisions never happen.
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
			if (c == null) return position;
			Bounds b = c.bounds;
			Vector3 min = b.min, max = b.max;
			return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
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

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask) { hitInfo = new RaycastHit(); return false; }
		public static Collider[] OverlapSphere(Vector3 position, float radius) { return new Collider[0]; }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) { return new Collider[0]; }
		public static void IgnoreCollision(Collider a, Collider b, bool ignore) { }
	}
}
