// Stand-in for the Unity engine: coroutines (YieldInstruction, Coroutine, WaitForSeconds) and MonoBehaviour.Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal bool done;
		internal object wait;
		internal int waitFrame;
		internal float waitUntil;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	internal static class Coroutines
	{
		static List<Coroutine> running = new List<Coroutine>();
		static List<KeyValuePair<MonoBehaviour, KeyValuePair<string, float>>> invokes = new List<KeyValuePair<MonoBehaviour, KeyValuePair<string, float>>>();

		internal static void Reset() { running.Clear(); invokes.Clear(); }

		// Runs the routine up to its first yield at once, as Unity does.
		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
		{
			var co = new Coroutine { owner = owner, routine = routine, method = method };
			if (owner.gameObject == null || !owner.gameObject.activeFlag)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				co.done = true;
				return co;
			}
			running.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				bool more;
				try { more = co.routine.MoveNext(); }
				catch (Exception e) { Engine.LogException(e); more = false; }
				if (!more || co.done) { Finish(co); return; }
				object y = co.routine.Current;
				if (y is IEnumerator) y = Start(co.owner, (IEnumerator) y, null);
				co.wait = y;
				co.waitFrame = Time.frameCount;
				if (y is WaitForSeconds) co.waitUntil = Time.time + ((WaitForSeconds) y).seconds;
				if (!(y is Coroutine) || !((Coroutine) y).done) return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			running.Remove(co);
			foreach (Coroutine w in running.ToArray())
				if (!w.done && w.wait == co) Step(w);
		}

		static bool Ready(Coroutine co)
		{
			object y = co.wait;
			if (y is Coroutine) return ((Coroutine) y).done;
			if (y is WWW) return ((WWW) y).isDone;
			if (Time.frameCount <= co.waitFrame) return false;
			if (y is WaitForSeconds) return Time.time >= co.waitUntil;
			return true;
		}

		internal static void Tick()
		{
			foreach (Coroutine co in running.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.gameObject.activeFlag) { Kill(co); continue; }
				if (Ready(co)) Step(co);
			}
			for (int i = 0; i < invokes.Count; i++)
			{
				var inv = invokes[i];
				if (inv.Value.Value > Time.time) continue;
				invokes.RemoveAt(i--);
				if (!inv.Key.destroyed) Engine.Invoke(inv.Key, inv.Value.Key, null);
			}
		}

		static void Kill(Coroutine co)
		{
			co.done = true;
			running.Remove(co);
		}

		internal static void Stop(MonoBehaviour owner, string method)
		{
			foreach (Coroutine co in running.ToArray())
				if (co.owner == (object) owner && co.method == method) Kill(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in running.ToArray())
				if (co.owner == (object) owner) Kill(co);
			invokes.RemoveAll(i => i.Key == (object) owner && owner.destroyed);
		}

		internal static void Invoke(MonoBehaviour owner, string method, float time)
		{
			invokes.Add(new KeyValuePair<MonoBehaviour, KeyValuePair<string, float>>(owner, new KeyValuePair<string, float>(method, Time.time + time)));
		}
	}
}
