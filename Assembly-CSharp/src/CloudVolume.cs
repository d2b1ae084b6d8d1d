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
	
	/// <summary>
	/// Scatters cloudletCount cloudlets of random size between minSize and maxSize at random points
	/// inside the ellipsoid (its semi-axes, in local space), fits cloudBounds around their quads and
	/// hands the volume to the CloudRenderer on this object.
	/// </summary>
	private void InitializeCloud() {
		this.cloudlets = new Cloudlet[this.cloudletCount];
		this.cloudBounds = new Bounds(Vector3.zero, Vector3.zero);
		for(int i = 0; i < this.cloudlets.Length; i++) {
			Cloudlet c = new Cloudlet(Vector3.Scale(Random.insideUnitSphere, this.ellipsoid), Random.Range(this.minSize, this.maxSize));
			this.cloudBounds.Encapsulate(c.position + Vector3.one * (c.size * 0.5f));
			this.cloudBounds.Encapsulate(c.position - Vector3.one * (c.size * 0.5f));
			this.cloudlets[i] = c;
		}
		this.SendMessage("OnCloudInitialized", this, SendMessageOptions.DontRequireReceiver);
	}
}
