using UnityEngine;

public partial class CloudVolume : MonoBehaviour
{
	//Public members
	public int cloudletCount;
	public float minSize;
	public float maxSize;
	public Vector3 ellipsoid;
	
	public Bounds cloudBounds;
	
	//Private members
	private int _cloudletCount;
	private float _minSize;
	private float _maxSize;
	private Vector3 _ellipsoid;
	
	//Internal data
	public Cloudlet[] cloudlets;
	
	/// <summary>
	/// Builds the cloud on Awake and again whenever a size or shape setting changes.
	/// </summary>
	private void Awake() {
		InitializeCloud();
	}
	
	private void Update()
	{
        // Compares against cached copies, so the rebuild runs only once per change.
        if(this._cloudletCount != cloudletCount || this._ellipsoid != ellipsoid || this._minSize != minSize || this._maxSize != maxSize) {
			this._cloudletCount = this.cloudletCount;
			this._minSize = this.minSize;
			this._maxSize = this.maxSize;
			this._ellipsoid = this.ellipsoid;
			this.InitializeCloud();
		}
	}
}
