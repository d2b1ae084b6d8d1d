/*
 * Draws several jittering lightning arcs from start to end as trail samples drawn by a shared
 * MultiTrailRenderer, plus short-lived side branches. Start finds the renderer whose identifier
 * matches trailType, builds the arcs and launches ArcPulse. ArcPulse periodically re-randomises
 * sample velocities, spawns branches and refreshes arcLength. Every frame, Update pins each arc's
 * end samples to start and end, eases the inner samples toward a sine-wobbled path and flags the
 * mesh for rebuild. The object follows end and destroys itself once end is gone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LightningArc : MonoBehaviour {
	
	//Trail modifier variables
	public string trailType 		= "lit";
	
	
	public int arcs					= 3;
	public Transform start;
	public Transform end;
	
	private float arcLength;
	
	public int pointsPerArc 		= 10;
	/// <summary>
	/// Fraction of the arc between neighbouring samples. With 10 points it becomes 1/9.
	/// </summary>
	private float invArcPoints 		= 1f;
	
	
	public float startWidth 		= 0.25f;
	public float endWidth 			= 0.25f;
	
	
	
	public float minArcTime			= 0.1f;
	public float maxArcTime			= 0.1f;
	
	public float exponent			= 2f;
	
	public float spawnArcChance		= 0.15f;
	public float chaos				= 0.5f;
	public int subArcSize			= 5;
	public int subArcPoints			= 8;
	
	public Vector3 sinAmplitude = Vector3.up * 10;
	public float sinSpeed = 10.0f;
	
	
	private Transform me;
	
	private List<TrailBuilder> arcTrails = new List<TrailBuilder>();
	
	private MultiTrailRenderer trailRenderer;
	
	private void Start() {
		this.me = transform;
		
		MultiTrailRenderer[] trails = FindObjectsOfType(typeof(MultiTrailRenderer)) as MultiTrailRenderer[];
		foreach(MultiTrailRenderer check in trails) {
			if(check.identifier == trailType) {
				// When several renderers share the identifier, the last one found is kept. With no
				// match, trailRenderer stays null and is still handed to every arc.
				this.trailRenderer = check;
			}
		}
		
		//Calculate point modifier
		invArcPoints = 1f/(pointsPerArc-1);
		
		//Build trails
		for(int i = 0; i < arcs; i++) {
			// This runs after the renderer search, because BuildArc passes trailRenderer to each
			// new arc.
			TrailBuilder arc = BuildArc(startWidth, endWidth, start.position, end.position, pointsPerArc);
			arcTrails.Add(arc);	
		}
		
		
		
		StartCoroutine(ArcPulse());
	} //end Start
	
	//Sets the transform the trails arc towards
	public void SetSpawnTarget(Transform t) {
		this.end = t;	
	}
	
	public void SetSpawnSource(Transform t) {
		this.start = t;	
	}
	
	
	//Build a single arc trail between two points
	private TrailBuilder BuildArc(float minWidth, float maxWidth, Vector3 startPosition, Vector3 endPosition, int arcPoints) {
		
		//Create object
		GameObject arcObject = new GameObject(name + "(arc)");
		//Add some components
		TrailBuilder arc = arcObject.AddComponent(typeof(TrailBuilder)) as TrailBuilder;
		arc.selfSampling = false;
		
		//Width
		arc.minWidth 	= minWidth;
		arc.maxWidth 	= maxWidth;
		
		//Sprite
		arc.SetRenderer(trailRenderer);
		
		//Parent
		arcObject.transform.parent = transform;
		
		//Control points
		if(start != null && end != null) {
			for(int p = 0; p < arcPoints; p++) {
				// Points are spaced evenly. With 10 points, p/9 runs from 0 to 1, so the first and
				// last samples sit exactly on the endpoints.
				Vector3 point = MathLib.Lerp3(startPosition, endPosition, p / (arcPoints - 1f));
				TrailSample t = new TrailSample(start, float.PositiveInfinity);
				t.position = point;
				arc.samples.Add(t);
			}
		}
		
		//Update arc
		arc.UpdateUVs();
		
		return arc;
	} //end BuildArc
	
	//Controls the length and existance of the plasma arcing/crackling
	IEnumerator ArcPulse() {
		// The pulse loop ends once end is cleared, which is also when Update destroys the object.
		while(end != null) {
			
			//Update movement of current arcs
			foreach(TrailBuilder arc in arcTrails) {
				
				float time = 0f;
				
				//Update velocities
				for(int j = 0; j < arc.samples.Count; j++) {
					TrailSample t = arc.samples[j];
					// PingPong makes step rise from 0 to 1 at mid-arc and fall back to 0. The
					// square root widens the peak, so time 0.25 gives 0.707 instead of 0.5.
					// Sideways jitter is therefore largest in the middle and zero at the ends.
					float step = Mathf.PingPong(time*2,1);
					step = Mathf.Pow(step, 0.5f);
					t.velocity = start.right * (0.5f - Random.value) * chaos * step * 2.0f;
					t.velocity += start.up * (0.5f - Random.value) * chaos * step * 2.0f;
					
					
					// On the first pulse arcLength is still 0, because it is first measured after
					// the loop.
					Vector3 point = MathLib.Lerp3(start.position + start.forward * arcLength * time, end.position, time);
					
					// The pull back toward the guide path grows with time to the fourth power. At
					// mid-arc it is 1/16 of chaos, and at the end it is the full chaos.
					t.velocity -= (t.position - point).normalized * chaos * time * time * time * time;
					
					time += invArcPoints;
					
					arc.samples[j] = t;
				}
				
				SpawnArcs(arc);
				
			}
			
			arcLength = Vector3.Distance(start.position, end.position);
			
			yield return new WaitForSeconds(Random.Range(minArcTime, maxArcTime));
		}
	} //end ArcPulse
	
	private void SpawnArcs(TrailBuilder arc)
	{
		//Add subtrails randomly
		for(int j = 0; j < arc.samples.Count; j++) {
			// Each sample has spawnArcChance odds of sprouting a branch. The branch reach,
			// subArcSize + j, grows toward the far end of the arc.
			if(Random.value < spawnArcChance) {
				Vector3 start = arc.samples[j].position;
				Vector3 end = arc.samples[j].position + Random.insideUnitSphere * chaos * (subArcSize + j);
				//Grab an object around this point
				Collider[] colliders = Physics.OverlapSphere(start, (subArcSize + j));
				if(colliders.Length > 0) {
					// If any collider lies within reach, the branch snaps to a random one.
					// Otherwise it keeps the random offset.
					Collider target = colliders[Random.Range(0, colliders.Length)];
					end = target.transform.position;
				}
				//Create a new trail
				TrailBuilder newTrail = BuildArc(startWidth, 0.0f, start, end, subArcPoints);
				
				//Randomize positions
				float tInv = 1f/subArcPoints;
				float t = 0f;
				for(int k = 0; k < newTrail.samples.Count; k++) {
					float step = Mathf.PingPong(t*2,1);
					TrailSample sample = newTrail.samples[k];
					// this.start is the field transform here, because the local start shadows it.
					sample.velocity = this.start.right * (0.5f - Random.value) * chaos * step * 4.0f;
					sample.velocity += this.start.up * (0.5f - Random.value) * chaos * step * 4.0f;
					sample.velocity += this.start.forward * Random.value * chaos * step * 4.0f;
					
					Vector3 point = MathLib.Lerp3(start, end, t);
					
					t += tInv;
					
					newTrail.samples[k] = sample;
				}
				
				//Schedule for deletion
				Destroy(newTrail.gameObject, Random.Range(minArcTime, maxArcTime));
				
			}
			
		}
	}
	
	private void Update() {
		if(end == null) {
			Destroy(gameObject);
			return;	
		}
		
		me.position = end.position;
		
		foreach (TrailBuilder arc in arcTrails) {
			//Head and base trail points
			TrailSample t0 = arc.samples[0];
			t0.position = start.position;
			arc.samples[0] = t0;
			
			TrailSample tEnd = arc.samples[arc.samples.Count - 1];
			tEnd.position = end.position;
			arc.samples[arc.samples.Count - 1] = tEnd;
			
			//Move trails
			for(int j = 1; j < arc.samples.Count; j++) {
				TrailSample t = arc.samples[j];
				
				// Samples sit one step ahead of their index, so j = 1 with 10 points gives time
				// 2/9.
				float time = j * invArcPoints + invArcPoints;
				float s = 0.25f + time * 0.75f;
				
				Vector3 point = MathLib.Lerp3(start.position + start.forward * arcLength * time, end.position, time);
				
				// The wobble amplitude grows from sinAmplitude at the base to twice that at time
				// 1.
				point += Mathf.Sin(time * sinSpeed + Time.time * sinSpeed) * (sinAmplitude + time * sinAmplitude);
				
				// The easing rate, (0.25 + 0.75·time)² · exponent · deltaTime, grows along the
				// arc. At time 1 it is exponent · deltaTime, while near the base it is about 1/16
				// of that.
				t.position += (point - t.position) * (s * s) * exponent * Time.deltaTime;
				
				
				arc.samples[j] = t;
			}
			// This marks the arc so its mesh is rebuilt after the samples move.
			arc.meshOutOfDate = true;
		}
		
		
		
		
	}
	
	private void OnDisable() {
		// Staggered random delays keep the main arcs from all vanishing on the same frame.
		foreach (TrailBuilder arc in arcTrails) {
			if(arc!=null)
				Destroy(arc.gameObject, Random.Range(minArcTime, maxArcTime));
		}
	}
}
