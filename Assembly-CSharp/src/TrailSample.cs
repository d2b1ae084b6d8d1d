using UnityEngine;

[System.Serializable]
public struct TrailSample {
     public Vector3 position; // Position of sample
     public Vector3 forward; // Needed if trail always faces camera
     public Vector3 velocity; // Magnitude/direction at which this sample is moving
     public float time; // How long in seconds until this sample should disappear
     public float uvX; // The U component of the uv, remains constant during the lifetime of the sample
     
     /// <summary>
     /// Shared across all samples so every constructed sample gets a distinct id.
     /// </summary>
     static uint nextSampleId = 1;
     private uint id;
     
     public TrailSample (Transform t, float timeLeft) {
         position = t.position;
         forward = t.forward;
         velocity = Vector3.zero;
         time = timeLeft;
         uvX = 0;
         id = nextSampleId++;
     }
     
	/// <summary>
	/// Equality is by id only, so two samples at the same position are still different; a
	/// default-constructed sample has id 0.
	/// </summary>
	public override bool Equals(object other) {
		if (other is TrailSample)
			return id == ((TrailSample)other).id;
		return false;
	}
}
