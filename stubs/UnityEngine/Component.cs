// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour, the parts attached to a GameObject.
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken, started;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go == null ? null : go.transform; } }
		public override string name { get { return go == null ? base.name : go.name; } set { if (go == null) base.name = value; else go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public Component GetComponent(string type) { return go.GetComponent(type); }
		public Component GetComponentInChildren(Type type) { return go.GetComponentInChildren(type); }
		public Component[] GetComponentsInChildren(Type type) { return go.GetComponentsInChildren(type); }

		public Renderer renderer { get { return GetComponent(typeof(Renderer)) as Renderer; } }
		public Rigidbody rigidbody { get { return GetComponent(typeof(Rigidbody)) as Rigidbody; } }
		public Collider collider { get { return GetComponent(typeof(Collider)) as Collider; } }
		public Camera camera { get { return GetComponent(typeof(Camera)) as Camera; } }
		public Light light { get { return GetComponent(typeof(Light)) as Light; } }

		public void SendMessage(string methodName) { go.SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { go.BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { go.BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { go.BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { go.BroadcastMessage(methodName, parameter, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { go.SendMessageUpwards(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (value == enabledFlag) return;
				enabledFlag = value;
				if (go != null && go.activeFlag && awoken && !destroyed) Engine.Call(this, value ? "OnEnable" : "OnDisable", null, false);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			object r = Engine.Invoke(this, methodName, value);
			return r is IEnumerator ? Coroutines.Start(this, (IEnumerator) r, methodName) : null;
		}
		public void StopCoroutine(string methodName) { Coroutines.Stop(this, methodName); }

		public void Invoke(string methodName, float time) { Coroutines.Invoke(this, methodName, time); }

	}
}
