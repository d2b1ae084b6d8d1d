/*
 * Drives a legacy Animation component from a configured list of clip entries. Awake registers each
 * entry's clip under the entry's name with its wrap mode and layer, attaches its timed events, and
 * remembers the entry flagged idle (the last flagged one wins). Each frame, while input response
 * is on, Update checks each entry's axes or buttons and cross-fades to a triggered entry when its
 * priority allows. If no entry fired, Update falls back to idle. CrossFadeAnimation lets other
 * code start a clip by name, and it shares lastTriggered with Update.
 */
using UnityEngine;
using System;

public class AnimationManager : MonoBehaviour {

	public Animation managed;
	public AnimationParameters[] animations;
	
	/// <summary>
	/// Entry most recently started, by Update or CrossFadeAnimation; it is the reference for
	/// priority checks and stops the same entry from being started twice in a row.
	/// </summary>
	private AnimationParameters lastTriggered;
	private AnimationParameters idle;
	
	/// <summary>
	/// Inspector value copied into _respondToInput in Awake; later changes go through
	/// respondToInput instead.
	/// </summary>
	public bool RespondToInput;

	public bool respondToInput
	{
		get { return _respondToInput; }
		set { _respondToInput = value; }
	}
	
	public string LastPlayed
	{
		get
		{
			if (lastTriggered == null)
				return "";
			return lastTriggered.name;
		}
	}
	
	private Vector3 lastRotation;
	private Vector3 lastPosition;

	private bool _respondToInput = true;
	private bool allowIdle = true;

	private void Awake() {
		_respondToInput = RespondToInput;
		// With no Animation assigned, the first one found on this object or its children is used.
		if (!managed)
		{
			managed = GetComponentInChildren(typeof(Animation)) as Animation;
		}
		
		foreach (AnimationParameters param in animations)
		{
			if (param.isIdle)
				idle = param;
			if (param.events != null && param.events.Length > 0)
			{
				// Each configured event becomes a Unity AnimationEvent with DontRequireReceiver,
				// so a missing handler method is not an error; the events are added to the clip
				// asset itself.
				param.realEvents = new AnimationEvent[param.events.Length];	
				for (int i = 0; i < param.events.Length; i++)
				{
					param.realEvents[i] = new AnimationEvent();
					param.realEvents[i].functionName = param.events[i].functionName;
					param.realEvents[i].messageOptions = SendMessageOptions.DontRequireReceiver;
					param.realEvents[i].time = param.events[i].time;
					param.animation.AddEvent(param.realEvents[i]);	
				}
				
			}
			if (param.animation)
			{
				// The clip is registered under the entry's name, which is the key for every later
				// Play, CrossFade and lookup in this class.
				managed.AddClip(param.animation, param.name);
				AnimationState state = managed[param.name];
				state.wrapMode = param.wrapMode;
				state.layer = param.layer;
			}
		}
	}

	public void StopAll()
	{
		if (!managed)
		{
			managed = GetComponentInChildren(typeof(Animation)) as Animation;
		}
		managed. Stop();
	}
	
	void Start () {
		managed.Play("idle");
	}

	public void AllowIdle(bool b) 
	{
		allowIdle = b;
	}

	public void CrossFadeAnimation(string animationName)
	{
		AnimationParameters playing = null;
		foreach (AnimationParameters ap in animations) {
			if (ap.name == animationName)
				playing = ap;
		}
		// The last entry with a matching name wins; an unknown name or the entry already last
		// triggered does nothing, and a clip already playing is not restarted.
		if (playing != null && lastTriggered != playing) {
			lastTriggered = playing;
			if (managed[playing.name] != null && !managed.IsPlaying(playing.name))
				managed.CrossFade(playing.name, playing.blendInTime);
		}
		
	}
	
	/// <summary>
	/// Same as the one-argument overload but blends over blendTime instead of the entry's
	/// blendInTime.
	/// </summary>
	public void CrossFadeAnimation(string animationName, float blendTime)
	{
		AnimationParameters playing = null;
		foreach (AnimationParameters ap in animations) {
			if (ap.name == animationName)
				playing = ap;
		}
		if (playing != null && lastTriggered != playing) {
			lastTriggered = playing;
			if (managed[playing.name] != null && !managed.IsPlaying(playing.name))
				managed.CrossFade(playing.name, blendTime);
		}
	}
	
	public void FadeOut(string animationName)
	{
		// Blending to weight 0 fades the clip out over Unity's default fade length rather than
		// cutting it off at once.
		if (managed[animationName] != null && managed.IsPlaying(animationName))
			managed.Blend(animationName, 0f);
	}
	
	public void Stop(string animationName)
	{
		if (managed[animationName] != null)
			managed.Stop(animationName);
	}
	
	void Update () {
		if (respondToInput && managed) {
			string playing = null;
			foreach (AnimationParameters param in animations)
			{
				// ignore inactive animations, or idle, as this will be triggered later.
				if (param.trigger.HasAxis)
				{
					bool trigger = false;
					// Any one axis meeting the condition is enough; e.g. with axes Horizontal and
					// Vertical and OnAxisPositive, Horizontal at 0 and Vertical at 0.4 sets
					// trigger.
					foreach (string axis in param.trigger.axes)
					{
						if (param.trigger.triggerType == AnimationTrigger.OnAxis)
							trigger |= Input.GetAxis(axis) != 0;
						else if (param.trigger.triggerType == AnimationTrigger.OnAxisNegative)
							trigger |= Input.GetAxis(axis) < 0;
						else if (param.trigger.triggerType == AnimationTrigger.OnAxisPositive)
							trigger |= Input.GetAxis(axis) > 0;
						else if (param.trigger.triggerType == AnimationTrigger.OnAxisDown)
							trigger |= Input.GetButtonDown(axis);
					}
				
					if (trigger && param.trigger != null)
					{
						// With something already triggered, a lower-priority entry never takes
						// over, and an equal or higher one starts only when its own clip is not
						// already playing.
						if (lastTriggered == null || (
							// otherwise, if the current animation has finished or has a higher priority, change to this.
							(!this.managed.IsPlaying(param.name) && param.trigger.priority >= lastTriggered.trigger.priority)))
						{
							lastTriggered = param;
							managed.CrossFade (param.name, param.blendInTime);
						}
						// keep track of whether this pressed button has succeeded - or whether we can start idle, or other
						// priority actions.
						playing = param.name;
					}
				}				
			}
			//if we haven't played any non-idle clips, then start playing idle.
			if (playing == null && idle != null && allowIdle) {
				// AllowIdle(false) disables this fallback, leaving the last started clip in place.
				lastTriggered = idle;
				managed.CrossFade(idle.name, idle.blendInTime);
			}	
		}
	}	
	
}

[Serializable]
public class AnimationParameters
{	
	public AnimationClip animation;
	public string name;
	public int layer = 1;
	public WrapMode wrapMode;
	public float blendInTime = 0.5f;
	public bool isIdle;
	/// <summary>
	/// Constructed with an empty axes array, so HasAxis is false until axes are set.
	/// </summary>
	public AnimationAxis trigger = new AnimationAxis();
	public AnimationEvt[] events;
	public AnimationEvent[] realEvents;
}

[Serializable]
public class AnimationAxis
{
	public AnimationTrigger triggerType;
	public string[] axes;
	public int priority = 1;
	
	public AnimationAxis()
	{
		axes = new string[0];
	}
	
	public bool HasAxis
	{
		get { return axes.Length > 0;}
	}
}

[Serializable]
public class AnimationEvt
{
	public string functionName;
	public float time;
}
