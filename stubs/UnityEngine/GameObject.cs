// Stand-in for the Unity engine: GameObject, a named holder of components with a Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeFlag = true;
		internal bool keepOnLoad;
		internal bool prefab;
		readonly Transform tr;

		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
		/// in its tag manager.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			tr = new Transform();
			Attach(tr, false);
			Engine.Register(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }

		// Unity 3: each object has its own flag; a parent's flag does not switch its children.
		public bool active
		{
			get { return activeFlag; }
			set
			{
				if (value == activeFlag || destroyed) return;
				activeFlag = value;
				if (value) Engine.Activated(this);
				else Engine.Deactivated(this);
			}
		}
		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in tr.children.ToArray()) child.gameObject.SetActiveRecursively(state);
		}

		/// <summary>
		/// An undefined tag simply compares unequal here; Unity logs an error for it.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		// ---- components ----

		internal void Attach(Component c, bool awake)
		{
			c.go = this;
			components.Add(c);
			if (awake) Engine.Added(c);
		}

		public Component AddComponent(Type type)
		{
			var c = (Component) Activator.CreateInstance(type, true);
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (need != null && GetComponent(need) == null) AddComponent(need);
			Attach(c, true);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T) AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component { return (T) GetComponent(typeof(T)); }
		public Component GetComponent(string type)
		{
			foreach (Component c in components) if (c.GetType().Name == type) return c;
			return null;
		}

		public Component GetComponentInChildren(Type type)
		{
			Component[] all = GetComponentsInChildren(type);
			return all.Length > 0 ? all[0] : null;
		}
		public T GetComponentInChildren<T>() where T : Component { return (T) GetComponentInChildren(typeof(T)); }
		// Unity 3 looks only through active objects.
		public Component[] GetComponentsInChildren(Type type)
		{
			var found = new List<Component>();
			Collect(type, found);
			return Engine.Typed(type, found);
		}
		void Collect(Type type, List<Component> found)
		{
			if (!activeFlag) return;
			found.AddRange(components.FindAll(type.IsInstanceOfType));
			foreach (Transform child in tr.children) child.gameObject.Collect(type, found);
		}

		// ---- shortcuts ----

		public Rigidbody rigidbody { get { return GetComponent(typeof(Rigidbody)) as Rigidbody; } }
		public Camera camera { get { return GetComponent(typeof(Camera)) as Camera; } }

		// ---- messages ----

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Engine.Require(Deliver(methodName, value), methodName, this, options);
		}

		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			Engine.Require(Broadcast(methodName, parameter), methodName, this, options);
		}
		bool Broadcast(string methodName, object parameter)
		{
			bool got = Deliver(methodName, parameter);
			foreach (Transform child in tr.children.ToArray()) got |= child.gameObject.Broadcast(methodName, parameter);
			return got;
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool got = false;
			for (Transform t = tr; t != null; t = t.parent) got |= t.gameObject.Deliver(methodName, value);
			Engine.Require(got, methodName, this, options);
		}

		bool Deliver(string methodName, object value)
		{
			if (!activeFlag || destroyed) return false;
			bool got = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) got |= Engine.Call(c, methodName, value, true);
			return got;
		}

		// ---- finding ----

		public static GameObject Find(string name)
		{
			if (name.IndexOf('/') >= 0)
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string first = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in Engine.Objects())
					if (go.activeFlag && go.tr.parent == null && go.name == first)
					{
						Transform t = slash < 0 ? go.tr : go.tr.Find(path.Substring(slash + 1));
						if (t != null && t.gameObject.activeFlag) return t.gameObject;
					}
				return null;
			}
			foreach (GameObject go in Engine.Objects()) if (go.activeFlag && go.name == name) return go;
			return null;
		}
		public static GameObject FindWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}
		/// <summary>
		/// A tag that is not defined gives an empty array here (and null from FindWithTag), unlike
		/// Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var found = new List<GameObject>();
			foreach (GameObject go in Engine.Objects()) if (go.activeFlag && go.tag == tag) found.Add(go);
			return found.ToArray();
		}
	}
}
