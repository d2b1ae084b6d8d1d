// Stand-in for the Unity engine: Object, the base of everything the engine owns (naming, ids, Instantiate, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// DontSave and HideAndDontSave have other values here than in Unity, where DontSave is 52 and
	/// HideAndDontSave is 61, so code that tests these flags bit by bit behaves differently.
	/// </summary>
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

	public class Object
	{
		static int nextId = 1;
		int instanceId = nextId++;
		string objectName = "";
		internal bool destroyed;

		public HideFlags hideFlags;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public int GetInstanceID() { return instanceId; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
		public override int GetHashCode() { return instanceId; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		// ---- Instantiate: a deep copy whose inner references point at the copy ----

		public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }

		static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The thing you want to instantiate is null.");
			GameObject srcRoot = original as GameObject;
			if (srcRoot == null && original is Component) srcRoot = ((Component) original).gameObject;
			if (srcRoot == null)
			{
				// Objects that are neither GameObjects nor Components are copied shallowly here,
				// so reference fields such as arrays and lists stay shared with the original,
				// while Unity copies their serialized data.
				Object copy = (Object) original.MemberwiseClone();
				copy.instanceId = nextId++;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			using (Engine.DeferAwake())
			{
				GameObject root = CopyTree(srcRoot, null, map);
				root.name = srcRoot.name + "(Clone)";
				foreach (var pair in map)
					if (pair.Key is Component && !(pair.Key is Transform))
						CopyFields(pair.Key, pair.Value, map);
				root.transform.position = place ? position : srcRoot.transform.position;
				root.transform.rotation = place ? rotation : srcRoot.transform.rotation;
			}
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name);
			go.tag = src.tag; go.layer = src.layer; go.activeFlag = src.activeFlag || src.prefab;
			map[src] = go;
			Transform t = go.transform, st = src.transform;
			map[st] = t;
			t.SetParentRaw(parent);
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform) continue;
				var nc = (Component) Activator.CreateInstance(c.GetType(), true);
				map[c] = nc;
				go.Attach(nc, true);
			}
			foreach (Transform child in st.children.ToArray())
				CopyTree(child.gameObject, t, map);
			return go;
		}

		// Unity copies what it serializes: engine state in full, a script's public and [SerializeField] fields.
		static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != typeof(Component) && t != typeof(Object) && t != null; t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engine && (t == typeof(MonoBehaviour) || t == typeof(Behaviour) && f.Name != "enabledFlag")) continue;
					if (!engine && !Serialized(f)) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, engine));
				}
			}
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, bool engine)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			Object o = v as Object;
			if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Array a = v as Array;
			if (a != null)
			{
				Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, engine), i);
				return na;
			}
			Type vt = v.GetType();
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList) Activator.CreateInstance(vt);
				foreach (object e in (IList) v) nl.Add(CopyValue(e, map, engine));
				return nl;
			}
			if (vt.IsValueType || engine) return v;
			if (!vt.IsSerializable || typeof(Delegate).IsAssignableFrom(vt)) return null;
			object copy = Activator.CreateInstance(vt, true);
			for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f)) f.SetValue(copy, CopyValue(f.GetValue(v), map, false));
			return copy;
		}

		// ---- Destroy ----

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.ScheduleDestroy(obj, Time.time + t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored in this stub, whereas Unity refuses to destroy an asset
		/// unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			Engine.DestroyNow(obj);
		}
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component) target).gameObject;
			// Given a child object, this stub marks its whole root hierarchy to be kept, while
			// Unity accepts only root GameObjects or their components and logs a warning for
			// anything else.
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		// ---- Find ----

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Engine.Objects())
			{
				if (!go.active) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			Array a = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++) a.SetValue(found[i], i);
			return (Object[]) a;
		}
	}
}
