/*
 * Smooths values that arrive as separate samples. Each AddDataPoint starts a new blend from the
 * value now shown toward the new sample, and each per-frame Update moves that blend forward by
 * Time.deltaTime scaled by correctionSpeed. The vector and float versions can also push their
 * target forward at a set rate, so the shown value keeps moving between samples.
 * InterpolatedTransform pairs a vector and a quaternion interpolator and writes their results to a
 * Transform's local position and rotation, so its Update must run once per frame.
 */
using UnityEngine;

[System.Serializable]
public class InterpolatedVector
{
	float correctionSpeed;
	Vector3 lastValue;
	Vector3 nextValue;
	Vector3 rateOfChange;
	float timeSinceData;	
	bool extrapolate; 
	Vector3 val;
	
	public InterpolatedVector(Vector3 initial, float correctionSpeed)
	{
		val =  lastValue = nextValue = initial;
		rateOfChange = Vector3.zero;
		this.correctionSpeed = correctionSpeed;
		timeSinceData = 0;
	}
	
	public InterpolatedVector(float correctionSpeed) : this(Vector3.zero, correctionSpeed)
	{
		
	}
	
	public InterpolatedVector() : this(Vector3.zero, 10)
	{
		
	}
	
	public Vector3 LastValue
	{
		get { return lastValue; }
		set { lastValue = value; }
	}
	
	public Vector3 Value
	{
		get
		{
			return val;
		}
	}
	
	/// <summary>
	/// With the default speed of 10, the weight reaches 1 after 0.1 s of updates; Lerp clamps
	/// weights above 1, so from then on the value sits on the target.
	/// </summary>
	public float LerpWeight
	{
		get { return timeSinceData * correctionSpeed; }
	}
	
	public float TimeSinceData
	{
		get { return timeSinceData; }
	}
	
	public void Update()
	{
		// The target keeps moving after the weight passes 1, so the shown value then follows
		// nextValue exactly.
		if(extrapolate)
			nextValue += rateOfChange * Time.deltaTime;
		// The blend uses the elapsed time from before this frame's increment, so the first Update
		// after a new sample still shows the old value (weight 0).
		val = Vector3.Lerp(lastValue, nextValue, LerpWeight);
		timeSinceData += Time.deltaTime;
	}
	
	public void AddDataPoint(Vector3 pt)
	{
		// Starting from the displayed value, not the old target, keeps the output from jumping
		// when a sample arrives mid-blend.
		lastValue = Value;
		nextValue = pt;
		timeSinceData = 0;
	}
	
	public void SetExtrapolationSpeed(Vector3 rate)
	{
		// A zero rate switches extrapolation off and leaves the target fixed.
		extrapolate = rate != Vector3.zero;
		rateOfChange = rate;
	} 
}

[System.Serializable]
public class InterpolatedQuaternion
{
	float correctionSpeed;
	Quaternion lastValue;
	Quaternion nextValue;
	float timeSinceData;
	Quaternion val;
	
	public InterpolatedQuaternion(Quaternion initial, float correctionSpeed)
	{
		val = lastValue = nextValue = initial;
		this.correctionSpeed = correctionSpeed;
		timeSinceData = 0;
	}
	
	public InterpolatedQuaternion(float correctionSpeed) : this(Quaternion.identity, correctionSpeed)
	{
		
	}
	
	public InterpolatedQuaternion() : this(Quaternion.identity, 10)
	{
		
	}
	
	public Quaternion LastValue
	{
		get { return lastValue; }
		set { lastValue = value; }
	}
	
	public Quaternion Value
	{
		get
		{
			return val;
		}
	}
	
	public float LerpWeight
	{
		get { return timeSinceData * correctionSpeed; }
	}
	
	public void Update()
	{
		// Rotation has no extrapolation, so it stops at the last sample.
		val = Quaternion.Lerp(lastValue, nextValue, timeSinceData * correctionSpeed);
		timeSinceData += Time.deltaTime;
	}
	
	public void AddDataPoint(Quaternion pt)
	{
		lastValue = Value;
		nextValue = pt;
		timeSinceData = 0;
	}
}

[System.Serializable]
public class InterpolatedTransform
{
	Transform transform;
	InterpolatedVector positionInterpolator;
	InterpolatedQuaternion rotationInterpolator;
	
	/// <summary>
	/// Both interpolators start from the local position and rotation, the ones Update writes.
	/// </summary>
	public InterpolatedTransform(Transform t, float correction)
	{
		transform = t;
		positionInterpolator = new InterpolatedVector(t.localPosition, correction);	    
		rotationInterpolator = new InterpolatedQuaternion(t.localRotation, correction);
	}
	
	public void Update()
	{
		positionInterpolator.Update();
		rotationInterpolator.Update();
		
		transform.localPosition = positionInterpolator.Value;
		transform.localRotation = rotationInterpolator.Value;
	}
	
	public void AddDataPoint(Quaternion r, Vector3 p)
	{
		// Both interpolators restart their blend together, so position and rotation stay in step.
		positionInterpolator.AddDataPoint(p);
		rotationInterpolator.AddDataPoint(r);
	}
	
	public void SetVelocity(Vector3 v)
	{
		// Only position is extrapolated; rotation holds its last sample.
		positionInterpolator.SetExtrapolationSpeed(v);
	}
}

[System.Serializable]
public class InterpolatedFloat
{
	float correctionSpeed;
	float lastValue;
	float nextValue;
	float rateOfChange; 
	float timeSinceData;
	
	bool extrapolate;
	
	float val;
	
	public InterpolatedFloat(float initial, float correctionSpeed)
	{
		val = lastValue = nextValue = initial;
		rateOfChange = 0.0f;
		this.correctionSpeed = correctionSpeed;
		timeSinceData = 0;
	}
	
	public InterpolatedFloat(float correctionSpeed) : this(0, correctionSpeed)
	{
		
	}
	
	public InterpolatedFloat() : this(0, 10)
	{
		
	}
	
	public float Value
	{
		get
		{
			return val;
		}
	}
	
	public void Update()
	{
		if(extrapolate)
			nextValue += rateOfChange * Time.deltaTime;
		val = Mathf.Lerp(lastValue, nextValue, timeSinceData * correctionSpeed);
		timeSinceData += Time.deltaTime;
	}
	
	public void AddDataPoint(float pt)
	{
		lastValue = Value;
		nextValue = pt;
		timeSinceData = 0;
	}
	
	public void SetExtrapolationSpeed(float rate)
	{
		extrapolate = !(rate == 0.0f);
		rateOfChange = rate;
	} 
}
