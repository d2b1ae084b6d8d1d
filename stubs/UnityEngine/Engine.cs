// Stand-in for the Unity engine: the inner loop that holds every object and sends the engine's messages in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		static List<GameObject> objects = new List<GameObject>();
		static List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
		static Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static int deferDepth;
		static List<Component> deferred = new List<Component>();

		internal static readonly List<string> sceneNames = new List<string>();
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static string pendingLevel;
		internal static bool pendingAdditive, quitPending, quitDone;

		// Everything left over counts as destroyed, so that old references compare equal to null.
		internal static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects = new List<GameObject>();
			doomed.Clear();
			deferDepth = 0;
			deferred.Clear();
			sceneNames.Clear();
			scenes.Clear();
			pendingLevel = null;
			pendingAdditive = quitPending = quitDone = false;
		}

		internal static void Register(GameObject go) { objects.Add(go); }
		internal static GameObject[] Objects() { return objects.ToArray(); }

		internal static Component[] Typed(Type type, List<Component> list)
		{
			Array a = Array.CreateInstance(type, list.Count);
			for (int i = 0; i < list.Count; i++) a.SetValue(list[i], i);
			return (Component[]) a;
		}

		// ---- Awake / OnEnable / OnDisable ----

		sealed class Undefer : IDisposable
		{
			public void Dispose()
			{
				if (--deferDepth > 0) return;
				Component[] list = deferred.ToArray();
				deferred.Clear();
				foreach (Component c in list)
					if (!c.destroyed && !c.awoken && c.go.activeFlag) Wake(c);
			}
		}
		// Within a scene build or an Instantiate, Awake waits until every object and value is in place.
		internal static IDisposable DeferAwake() { deferDepth++; return new Undefer(); }

		internal static void Added(Component c)
		{
			if (deferDepth > 0) deferred.Add(c);
			else if (c.go.activeFlag) Wake(c);
		}

		static void Wake(Component c)
		{
			c.awoken = true;
			Call(c, "Awake", null, false);
			if (c is Behaviour && ((Behaviour) c).enabledFlag && !c.destroyed && c.go.activeFlag) Call(c, "OnEnable", null, false);
		}

		internal static void Activated(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!go.activeFlag) return;
				if (!c.awoken) { if (deferDepth > 0) deferred.Add(c); else Wake(c); }
				else if (c is Behaviour && ((Behaviour) c).enabledFlag) Call(c, "OnEnable", null, false);
			}
		}

		internal static void Deactivated(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c.awoken && c is Behaviour && ((Behaviour) c).enabledFlag) Call(c, "OnDisable", null, false);
				if (c is MonoBehaviour) Coroutines.StopAll((MonoBehaviour) c);
			}
		}

		// ---- messages by reflection ----

		static MethodInfo Method(Type type, string name, bool withArg)
		{
			var key = (type, name, withArg);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n > 1) continue;
					if (found == null || (n == 1) == withArg) found = m;
				}
			methods[key] = found;
			return found;
		}

		// Calls the method if the script has one; an IEnumerator it returns runs as a coroutine.
		internal static bool Call(Component c, string name, object arg, bool withArg)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return false;
			MethodInfo m = Method(c.GetType(), name, withArg);
			if (m == null) return false;
			object r = Run(mb, m, arg);
			if (r is IEnumerator) Coroutines.Start(mb, (IEnumerator) r, null);
			return true;
		}

		// Calls a method by name and hands back what it returns (StartCoroutine by name, Invoke).
		internal static object Invoke(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = Method(mb.GetType(), name, arg != null);
			if (m != null) return Run(mb, m, arg);
			Debug.LogError("Method " + name + " not found in " + mb.GetType().Name);
			return null;
		}

		static object Run(MonoBehaviour mb, MethodInfo m, object arg)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				if (arg == null) arg = pt.IsValueType ? Activator.CreateInstance(pt) : null;
				else if (!pt.IsInstanceOfType(arg) && arg is IConvertible && pt.IsPrimitive) arg = Convert.ChangeType(arg, pt);
				args = new[] { arg };
			}
			try { return m.Invoke(mb, args); }
			catch (TargetInvocationException e) { LogException(e.InnerException); }
			catch (ArgumentException e) { LogException(e); }
			return null;
		}

		/// <summary>
		/// Script exceptions caught while calling a message are only written to the console here,
		/// while Unity reports them through Debug.LogException to its log.
		/// </summary>
		internal static void LogException(Exception e) { Console.WriteLine(e.ToString()); }

		internal static void Require(bool received, string methodName, GameObject go, SendMessageOptions options)
		{
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver! (" + go.name + ")");
		}

		// Sends the message to every enabled script on an active object that has started.
		static void Each(string name, object arg, bool withArg, bool startedOnly, Action before = null)
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.activeFlag || go.destroyed) continue;
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || !mb.enabledFlag || !mb.awoken || mb.destroyed || !go.activeFlag || (startedOnly && !mb.started)) continue;
					if (before != null) before();
					Call(mb, name, arg, withArg);
				}
			}
		}

		static void RunStarts()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.activeFlag || go.destroyed) continue;
				foreach (Component c in go.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.started || !mb.enabledFlag || !mb.awoken || mb.destroyed || !go.activeFlag) continue;
					mb.started = true;
					Call(mb, "Start", null, false);
				}
			}
		}

		// ---- destroying ----

		internal static void ScheduleDestroy(Object obj, float at) { doomed.Add(new KeyValuePair<Object, float>(obj, at)); }

		static void ProcessDestroys()
		{
			for (int i = 0; i < doomed.Count; i++)
			{
				if (doomed[i].Value > Time.time) continue;
				Object o = doomed[i].Key;
				doomed.RemoveAt(i--);
				if (!o.destroyed) DestroyNow(o);
			}
		}

		/// <summary>
		/// A Transform passed here is neither destroyed nor reported, unlike Unity, which logs an
		/// error that a Transform cannot be destroyed and leaves it in place.
		/// </summary>
		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if (go != null)
			{
				Transform p = go.transform.parent;
				DestroyTree(go);
				if (p != null) p.children.Remove(go.transform);
			}
			else if (c != null && !(c is Transform))
			{
				if (c.awoken && c.go.activeFlag && c is Behaviour && ((Behaviour) c).enabledFlag) Call(c, "OnDisable", null, false);
				if (c.awoken) Call(c, "OnDestroy", null, false);
				c.destroyed = true;
				c.go.components.Remove(c);
				if (c is MonoBehaviour) Coroutines.StopAll((MonoBehaviour) c);
			}
			else if (c == null) obj.destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			if (go.destroyed) return;
			Component[] cs = go.components.ToArray();
			if (go.activeFlag)
				foreach (Component c in cs)
					if (c.awoken && c is Behaviour && ((Behaviour) c).enabledFlag) Call(c, "OnDisable", null, false);
			foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
			foreach (Component c in cs)
				if (c.awoken) Call(c, "OnDestroy", null, false);
			go.destroyed = true;
			foreach (Component c in cs)
			{
				c.destroyed = true;
				if (c is MonoBehaviour) Coroutines.StopAll((MonoBehaviour) c);
			}
			objects.Remove(go);
		}

		// ---- the frame ----

		internal static void Frame()
		{
			if (quitDone) return;
			Time.BeginFrame();
			Input.BeginFrame();
			RunStarts();
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				Time.inFixedStep = true;
				Each("FixedUpdate", null, false, true);
				Physics.Step();
				Time.inFixedStep = false;
			}
			Each("Update", null, false, true);
			Coroutines.Tick();
			ProcessDestroys();
			Each("LateUpdate", null, false, true);
			ProcessDestroys();
			GUI.RunPasses(() => Each("OnGUI", null, false, true, GUI.BeginScript));
			ProcessDestroys();
			Input.EndFrame();
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadLevel(level, pendingAdditive);
			}
			if (quitPending && !quitDone)
			{
				Each("OnApplicationQuit", null, false, false);
				PlayerPrefs.Save();
				quitDone = true;
			}
		}

		internal static void LoadLevel(string name, bool additive, bool first = false)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (!additive)
				foreach (GameObject go in objects.ToArray())
					if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) DestroyTree(go);
			// As in Unity, an additive load leaves loadedLevelName at the level it joins.
			if (!additive)
			{
				Application.loadedLevelName = name;
				Application.loadedLevel = sceneNames.IndexOf(name);
			}
			Console.WriteLine("scene: " + name);
			using (DeferAwake())
			{
				try { build(); }
				catch (Exception e) { LogException(e); }
			}
			if (!first) Each("OnLevelWasLoaded", Application.loadedLevel, true, false);
		}
	}
}
