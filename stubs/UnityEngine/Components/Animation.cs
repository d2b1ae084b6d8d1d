// Stand-in for the Unity engine: legacy animation. Nothing moves: states hold the values set on them
// and count play time in game time (Time.time); clip events are kept, not sent.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationEvent
	{
		public string functionName;
		public float time;
		public SendMessageOptions messageOptions;
	}

	public class AnimationClip : Object
	{
		// Seconds; 0 when unknown.
		public float length;
		internal readonly List<AnimationEvent> events = new List<AnimationEvent>();

		public void AddEvent(AnimationEvent evt) { events.Add(evt); }
	}

	public class AnimationState
	{
		public AnimationClip clip;
		public string name;
		public float speed = 1f;
		public int layer;
		public WrapMode wrapMode;
		internal float weight;
		internal bool enabled;
		internal Animation owner;
		float startedAt;

		internal AnimationState CopyFor(Animation a)
		{
			AnimationState c = (AnimationState)MemberwiseClone();
			c.owner = a;
			return c;
		}

		internal void Start(float toWeight)
		{
			enabled = true;
			weight = toWeight;
			startedAt = Time.time;
		}

		// A state plays until stopped, or until its clip's length has passed when it plays once and
		// that length is known.
		internal bool Playing(WrapMode fallback)
		{
			if (!enabled) return false;
			WrapMode w = wrapMode != WrapMode.Default ? wrapMode : fallback;
			if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) return true;
			if (clip == null || clip.length <= 0f) return true;
			return (Time.time - startedAt) * Mathf.Abs(speed) < clip.length;
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		public WrapMode wrapMode;
		List<AnimationState> list = new List<AnimationState>();

		// The states of this component: a copy made by Instantiate gets states of its own.
		List<AnimationState> states
		{
			get
			{
				if (list.Count > 0 && list[0].owner != this) list = list.ConvertAll(s => s.CopyFor(this));
				return list;
			}
		}

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in states) if (s.name == name) return s;
				return null;
			}
		}

		public IEnumerator GetEnumerator() { return states.GetEnumerator(); }

		// A clip added under a name already in use replaces that state.
		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			AnimationState state = new AnimationState();
			state.clip = clip;
			state.name = newName;
			state.owner = this;
			states.Add(state);
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.Playing(wrapMode);
		}

		// Plays the state and stops the others on its layer.
		public bool Play(string name)
		{
			AnimationState target = this[name];
			if (target == null) return false;
			foreach (AnimationState s in states) if (s != target && s.layer == target.layer) s.enabled = false;
			target.Start(1f);
			return true;
		}

		// No time passes in a fade: the outcome is that of Play.
		public void CrossFade(string name, float fadeLength) { Play(name); }

		// Sets the state's weight without touching the others; a weight of 0 stops it.
		public void Blend(string name, float targetWeight) { Blend(name, targetWeight, 0.3f); }

		public void Blend(string name, float targetWeight, float fadeLength)
		{
			AnimationState s = this[name];
			if (s == null) return;
			if (targetWeight <= 0f) { s.enabled = false; s.weight = 0f; }
			else if (s.Playing(wrapMode)) s.weight = targetWeight;
			else s.Start(targetWeight);
		}

		public void Stop() { foreach (AnimationState s in states) s.enabled = false; }

		public void Stop(string name)
		{
			AnimationState s = this[name];
			if (s != null) s.enabled = false;
		}
	}
}
