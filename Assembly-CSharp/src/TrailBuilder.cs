using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Turns this object's sampled positions into a trail drawn by a shared MultiTrailRenderer looked
/// up by rendererId; samples are ordered oldest first.
/// </summary>
public class TrailBuilder : MonoBehaviour {
    public string rendererId = "mtr";
    MultiTrailRenderer trailRenderer;

    public List<TrailSample> samples = new List<TrailSample>();
    List<TrailSample> keep = new List<TrailSample>();

    public float time = 4; // The time in seconds for one tail
    float invTime = 1;

    public float maxWidth = 1.0f; // The max width for the first vertex of the tail (leading edge)
    public float minWidth = 1.0f; // The min width for the first vertex of the tail (leading edge)

    public bool selfSampling = true; // Does this object apply its own position to the trail automatically?
    public float sampleRate = 0.25f; // Time in seconds between adding samples if we are self-managing the samples
    public bool autodestruct; // Use this if you want the trail builder to destroy itself after the trail has finished
    public bool sampleByDistance; // Changes sampling from using a fixed time to using a fixed distance interval

    Transform tr;
    Vector3 lastSample = Vector3.zero; // The last position of the transform we sampled.

    TrailSample[] debugSamples; // Used to inspect samples in the inspector

    public void Awake () {
        tr = transform;
        // If no renderer is registered under rendererId yet, nothing is added here and SetRenderer
        // must be called later.
        if (trailRenderer == null && MultiTrailRenderer.Renderers.ContainsKey(rendererId)) {
            trailRenderer = MultiTrailRenderer.Renderers[rendererId];
        }

        if (trailRenderer != null) {
            trailRenderer.AddTrail(this);
            if (selfSampling)
                Sample(); // get self samples in for trail in same frame
        }
    }

    /// <summary>
    /// Registers with the given renderer even if Awake already did; calling this after a successful
    /// Awake adds the trail a second time.
    /// </summary>
    public void SetRenderer(MultiTrailRenderer r) {
        trailRenderer = r;
        trailRenderer.AddTrail(this);
        if (selfSampling)
            Sample(); // get self samples in for trail in same frame
    }

    int lastSampleCount = 0;
    float lastSampleTime;
    float uvScale = 0.5f;

    public bool meshOutOfDate = true; // Tells the system to update the mesh

    public void Update () {
        if (selfSampling) {
            // Sample if moved since last sample (also prevents multiple samples in same frame).
            // Or if greater than time since last sample.
            if (sampleByDistance) {
                // Compares squared lengths so no square root is needed; with sampleRate 0.25 a
                // move of more than 0.25 units triggers a sample.
                if ((tr.position-lastSample).sqrMagnitude > sampleRate*sampleRate) {
                    Sample();
                }
            } else if (Time.time-lastSampleTime > sampleRate) {
                Sample();
            }
            
            // Strip off old samples
            keep.Clear();
            // Each sample's remaining time counts down by the frame time; a sample is dropped on
            // the first frame that starts with its time below zero, so it lives about 'time'
            // seconds plus one frame.
            for (int i = 0; i < samples.Count; i++) {
                TrailSample sample = samples[i];
                if (sample.time >= 0) {
                    sample.time = sample.time - Time.deltaTime;
                    samples[i] = sample;
                    keep.Add(sample);
                }
            }
            samples.Clear();
            samples.AddRange(keep);
            
            // Set every frame while self sampling, because widths and UVs depend on the ageing
            // times even without new samples.
            meshOutOfDate = true;
            if (Application.isEditor) {
                debugSamples = samples.ToArray();
            }
            
            UpdateUVs();
        } else {
            // Just update positions based on velocity during each frame, since new samples will not be
            // added to update simulation.
            for (int i = 0; i < samples.Count; i++) {
                TrailSample sample = samples[i];
                sample.position += sample.velocity*Time.deltaTime;
                samples[i] = sample;
            }
        }
    }

    // Adds a new trail sample to the current trail
    public void Sample () {
        // Resetting the timer even when the position did not change stops a stationary object from
        // calling Sample every frame.
        lastSampleTime = Time.time; // Important that this is outside of 'if'
        
        if (tr == null)
            tr = transform;
        if (tr.position != lastSample) {
            samples.Add(new TrailSample(tr, time));
            lastSample = tr.position;
            meshOutOfDate = true;
        }
        
        // Only an empty list destroys the object; a trail that still has live samples keeps it
        // alive.
        if (autodestruct && samples.Count == 0) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Spreads U from 1 at the first sample to 0 at the last; with 5 samples uvScale is 0.2 and U
    /// runs 1, 0.8, 0.6, 0.4, 0.
    /// </summary>
    public void UpdateUVs () {
        // Only update UVs if trail length changed
        if (samples.Count != lastSampleCount && samples.Count > 0)
            uvScale = 1.0f/samples.Count;
        lastSampleCount = samples.Count;

        for (int i=0; i < samples.Count; i++) {
            TrailSample sample = samples[i];
            if (i == 0) {
                sample.uvX = 1;
            } else if (i == samples.Count-1) {
                sample.uvX = 0;
            } else {
                sample.uvX = 1-i*uvScale;
            }
            samples[i] = sample;
        }
    }
}
