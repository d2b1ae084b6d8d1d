/*
 * Draws this object's emitter particles as one mesh of camera-facing quads, four vertices and two
 * triangles each, tinted by the height bands in colors. Start reads the particle array once,
 * builds the mesh and then refreshes it. After that, OnWillRenderObject re-aims every quad at the
 * rendering camera, but only once that camera has turned far enough. The rotation and view
 * direction saved there (rot, face) set both the quad corners and the height shift used for
 * colouring.
 */
using System.Collections;
using UnityEngine;

public class CloudParticleRenderer : MonoBehaviour
{
	public CloudTransition[] colors;
	
	private Vector3 face = Vector3.up;
	private Quaternion rot;
	private ParticleEmitter volume;
	private Mesh cloudMesh;
	private Particle[] _cloudlets;
	private Transform me;
	private Vector3[] theVertices;
	private Vector3[] theNormals;
	private Color[] theColors;
	public float distanceFactor = 0.125f;
	public bool update = true;
	public bool renderSorted = true;
	
	private float invSize = 1.0f;

	private void Awake()
	{
		me = transform;
	}

	public void Start()
	{
		this.volume = this.GetComponent (typeof(ParticleEmitter)) as ParticleEmitter;
		this._cloudlets = this.volume.particles;
		this.InitializeMesh();
		this.UpdateMesh();
	}
	
	public void Reset() {
		this.colors = new CloudTransition[3];
		this.colors[0] = new CloudTransition(-30.0f, Color.black);
		this.colors[1] = new CloudTransition(25.0f, Color.red);
		this.colors[2] = new CloudTransition(60.0f, Color.yellow);
	}
	
	void OnWillRenderObject()
	{
		Camera cam = Camera.current;
		Transform camTrans = cam.transform;
		
		if(update && cloudMesh != null) {
			float dFace = 1.0f - Vector3.Dot(this.face, camTrans.forward);
			float dPos = (camTrans.position - me.position).sqrMagnitude;
			// invSize stays 1 in this class, so with distanceFactor 0.125 a camera 1 unit away
			// subtracts 0.125, and from about 1.41 units on it subtracts the full 0.25. The dot
			// product of old and new view directions must then fall below 0.75 (about 41° of turn)
			// before the quads are rebuilt.
			dFace -= MathLib.Clamp(dPos * invSize * distanceFactor, 0.0f, 0.25f);
			
			if(dFace > 0.0f) {
				this.rot = camTrans.rotation;
				this.face = camTrans.forward;
				if(this.renderSorted) {
					this.DepthSort(cam);
				}
	         	this.UpdateMesh();
			}
        }
	}
	
	public void DepthSort(Camera cam) {
	}
	
	private void InitializeMesh()
	{
		this.theVertices = new Vector3[this._cloudlets.Length * 4];
		this.theNormals = new Vector3[this._cloudlets.Length * 4];
		this.theColors = new Color[this._cloudlets.Length * 4];
		
		ArrayList triangles = new ArrayList();
		ArrayList uv = new ArrayList();
		
		for (int i = 0; i < this._cloudlets.Length; i++)
		{
			AddParticleVertices(this._cloudlets[i], this.theVertices, this.theNormals, this.theColors, i);

			Vector2 uv1;
			Vector2 uv2;
			Vector2 uv3;
			Vector2 uv4;
			
			uv1 = Vector2.zero;
			uv2 = Vector2.right;
			uv3 = Vector2.up;
			uv4 = Vector2.right+Vector2.up;
			
			uv.Add(uv3);
			uv.Add(uv4);
			uv.Add(uv1);
			uv.Add(uv2);
			
			triangles.Add((i * 4) + 0);
			triangles.Add((i * 4) + 1);
			triangles.Add((i * 4) + 2);
			
			triangles.Add((i * 4) + 2);
			triangles.Add((i * 4) + 1);
			triangles.Add((i * 4) + 3);
		}
		
		if(!this.cloudMesh) {
			this.cloudMesh = new Mesh();
		}
		this.cloudMesh.Clear();
		this.cloudMesh.vertices = this.theVertices;
		this.cloudMesh.uv = uv.ToArray(typeof(Vector2)) as Vector2[];
		this.cloudMesh.triangles = triangles.ToArray(typeof(int)) as int[];
		this.cloudMesh.normals = this.theNormals;
		this.cloudMesh.colors = this.theColors;
		
		MeshFilter mf = this.GetComponent(typeof(MeshFilter)) as MeshFilter;
		mf.mesh = this.cloudMesh;
		
		// Each particle widens the box by its full size on every axis, which holds its quad
		// however rot turns it, since the corners lie only about 0.71 × size from the centre.
		Bounds mBounds = new Bounds(Vector3.zero, Vector3.one);
		foreach(Particle p in this._cloudlets) {
			mBounds.Encapsulate(p.position + new Vector3(p.size, p.size, p.size));
			mBounds.Encapsulate(p.position - new Vector3(p.size, p.size, p.size));
		}
		
		for(int i = 1; i < this.colors.Length; i++) {
			CloudTransition c2 = this.colors[i];
			CloudTransition c1 = this.colors[i - 1];
			c2.diffRatio = 1.0f / (c2.height - c1.height);
		}

		this.cloudMesh.bounds = mBounds;
	}
	
	private void UpdateMesh()
	{
		for (int i = 0; i < this._cloudlets.Length; i++)
		{
			AddParticleVertices(this._cloudlets[i], this.theVertices, this.theNormals, this.theColors, i * 4);
		}
		
		this.cloudMesh.vertices = this.theVertices; 
		this.cloudMesh.normals = this.theNormals;
		this.cloudMesh.colors = this.theColors;
	}
	
	private void AddParticleVertices(Particle cloud, Vector3[] vertices, Vector3[] normals, Color[] colors, int i) 
	{
		Vector3 topLeft;
		Vector3 topRight;
		Vector3 bottomLeft;
		Vector3 bottomRight;
		
		topLeft = this.rot * (new Vector3(-0.5f, 0.5f, 0.0f) * cloud.size) + cloud.position;
		topRight = this.rot * (new Vector3(0.5f, 0.5f, 0.0f) * cloud.size) + cloud.position;
		
		bottomLeft = this.rot * (new Vector3(-0.5f, -0.5f, 0.0f) * cloud.size) + cloud.position;			
		bottomRight = this.rot * (new Vector3(0.5f, -0.5f, 0.0f) * cloud.size) + cloud.position;
		
		vertices[i+0] = topLeft;
		vertices[i+1] = topRight;
		vertices[i+2] = bottomLeft;
		vertices[i+3] = bottomRight;
		
		float fade = 1f;
		colors[i+0] = this.VertexColor(cloud, topLeft, fade);
		colors[i+1] = this.VertexColor(cloud, topRight, fade);
		colors[i+2] = this.VertexColor(cloud, bottomLeft, fade);
		colors[i+3] = this.VertexColor(cloud, bottomRight, fade);
	}
	
	private Color VertexColor(Particle cloud, Vector3 vertex, float fade) {
		Color ret = Color.white;
		// Looking straight down (face.y = −1) with maxSize 10 shifts every sampled height up by 5;
		// looking level shifts nothing.
		float h = -face.y * (this.volume.maxSize / 2.0f);
		float b = vertex.y + h;
		float d = 0.0f;
		if(this.colors != null && this.colors.Length >= 2) {
			CloudTransition c1 = this.colors[0];
			CloudTransition c2 = this.colors[1];
			// c1 becomes the last band after index 0 that lies below b, and c2 the band after it;
			// with ascending heights that pair brackets b. With Reset's bands, b = 0 keeps
			// black→red, b = 40 gives red→yellow and b = 70 gives yellow→yellow.
			for(int i = 1; i < this.colors.Length; i++) {
				if(this.colors[i].height < b) {
					c1 = this.colors[i];
					if(i + 1 < this.colors.Length) {
						c2 = this.colors[i + 1];
					}
				}
			}
			// Blending happens only when the band gap exceeds 1 unit (diffRatio < 1); otherwise d
			// stays 0 and c1's colour is used. Worked: b = 40, between red at 25 and yellow at 60,
			// gives d = 15/35 ≈ 0.43.
			if(c2.diffRatio < 1.0f) {
				d = (b - c1.height) * c2.diffRatio;
			}
			ret = MathLib.LerpColor(c1.color, c2.color, d);
		}
		return ret;
	}
}
