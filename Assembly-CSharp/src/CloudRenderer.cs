/*
 * Draws a CloudVolume's cloudlets as one mesh of camera-facing quads coloured by height bands. The
 * volume's OnCloudInitialized message hands over the cloudlets, and this class builds the mesh and
 * then fills it with UpdateMesh. Before each render, a large enough camera turn re-aims all quads
 * at that camera. With renderSorted set, the quads are first reordered back to front, since
 * UpdateMesh writes them in array order.
 */
using UnityEngine;
using System;
using System.Collections;

public class CloudRenderer : MonoBehaviour
{
	public CloudTransition[] colors;
	
	private Vector3 face = Vector3.up;
	private Quaternion rot;
	private CloudVolume volume;
	private Mesh cloudMesh;
	private Cloudlet[] _cloudlets;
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

	public void OnCloudInitialized(CloudVolume v)
	{
		this.volume = v;
		// Array.Copy copies references, so sorting reorders only this array, while depth values
		// land on the same Cloudlet objects the volume holds.
		this._cloudlets = new Cloudlet[this.volume.cloudlets.Length];
		System.Array.Copy(this.volume.cloudlets, this._cloudlets, this._cloudlets.Length);
		// With bounds of size (20, 10, 10) sqrMagnitude is 600, so a camera 30 units away (900)
		// subtracts 900/600 × 0.125 ≈ 0.19 from the turn measure in OnWillRenderObject.
		this.invSize = 1.0f / v.cloudBounds.size.sqrMagnitude;
		this.InitializeMesh();
		// UpdateMesh follows because diffRatio is cached only at the end of InitializeMesh; the
		// colours built there still use the default ratio of 1 and so blend nothing.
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
		
		if(this.update && this.cloudMesh != null) {
			float dFace = 1.0f - Vector3.Dot(this.face, camTrans.forward);
			float dPos = (camTrans.position - this.me.position).sqrMagnitude;
			dFace -= MathLib.Clamp(dPos * this.invSize * this.distanceFactor, 0.0f, 0.25f);
			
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
	
	/// <summary>
	/// Runs before UpdateMesh, so the new order decides which vertex slots each cloudlet fills,
	/// while the triangle indices never change.
	/// </summary>
	public void DepthSort(Camera cam) {
		Vector3 pTrans = this.transform.position;
		for(int i = 0; i < this._cloudlets.Length; i++) {
			Cloudlet c = this._cloudlets[i];
			// Positions are offset by this object's position only, then taken into view space,
			// where Unity cameras look down −z. A cloudlet 10 units ahead gets depth −10 and one 2
			// units ahead gets −2, so the ascending sort puts the farther one into earlier slots.
			Vector3 pCam = (Vector3)(cam.worldToCameraMatrix * (Vector4)(pTrans + c.position));
			c.depth = pCam.z;
		}
		System.Array.Sort(this._cloudlets, new DepthComparer());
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
			AddCloudletVertices(this._cloudlets[i], this.theVertices, this.theNormals, this.theColors, i);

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
			
			// Triangles (TL, TR, BL) and (BL, TR, BR) cover quad i, and the UVs were pushed in the
			// same corner order: (0,1), (1,1), (0,0), (1,0).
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
		
		Bounds mBounds = new Bounds(Vector3.zero, Vector3.one);
		foreach(Cloudlet c in this._cloudlets) {
			mBounds.Encapsulate(c.position + new Vector3(c.size, c.size, c.size));
			mBounds.Encapsulate(c.position - new Vector3(c.size, c.size, c.size));
		}
		
		for(int i = 1; i < this.colors.Length; i++) {
			CloudTransition c2 = this.colors[i];
			CloudTransition c1 = this.colors[i - 1];
			// Reset's bands give 1/55 for red and 1/35 for yellow, and the first band keeps
			// diffRatio 1. colors must be non-null here because its Length is read.
			c2.diffRatio = 1.0f / (c2.height - c1.height);
		}

		this.cloudMesh.bounds = mBounds;
	}
	
	private void UpdateMesh()
	{
		for (int i = 0; i < this._cloudlets.Length; i++)
		{
			AddCloudletVertices(this._cloudlets[i], this.theVertices, this.theNormals, this.theColors, i * 4);
		}
		
		this.cloudMesh.vertices = this.theVertices; 
		this.cloudMesh.normals = this.theNormals;
		this.cloudMesh.colors = this.theColors;
	}
	
	private void AddCloudletVertices(Cloudlet cloud, Vector3[] vertices, Vector3[] normals, Color[] colors, int i) 
	{
		Vector3 topLeft;
		Vector3 topRight;
		Vector3 bottomLeft;
		Vector3 bottomRight;
		
		// Corners sit at ±0.5 × size in the plane of the saved camera rotation and are then moved
		// to the cloudlet position, so each quad faces that camera.
		topLeft = this.rot * (new Vector3(-0.5f, 0.5f, 0.0f) * cloud.size) + cloud.position;
		topRight = this.rot * (new Vector3(0.5f, 0.5f, 0.0f) * cloud.size) + cloud.position;
		
		bottomLeft = this.rot * (new Vector3(-0.5f, -0.5f, 0.0f) * cloud.size) + cloud.position;			
		bottomRight = this.rot * (new Vector3(0.5f, -0.5f, 0.0f) * cloud.size) + cloud.position;
		
		vertices[i+0] = topLeft;
		vertices[i+1] = topRight;
		vertices[i+2] = bottomLeft;
		vertices[i+3] = bottomRight;
		
		// All four corners share the cloudlet's direction outward from the volume centre.
		normals[i+3] = normals[i+2] = normals[i+1] = normals[i] = cloud.normal;
		
		float fade = 1f;
		colors[i+0] = this.VertexColor(cloud, topLeft, fade);
		colors[i+1] = this.VertexColor(cloud, topRight, fade);
		colors[i+2] = this.VertexColor(cloud, bottomLeft, fade);
		colors[i+3] = this.VertexColor(cloud, bottomRight, fade);
	}
	
	private Color VertexColor(Cloudlet cloud, Vector3 vertex, float fade) {
		Color ret = Color.white;
		float h = -face.y * (this.volume.maxSize / 2.0f);
		float b = vertex.y + h;
		float d = 0.0f;
		if(this.colors != null && this.colors.Length >= 2) {
			CloudTransition c1 = this.colors[0];
			CloudTransition c2 = this.colors[1];
			for(int i = 1; i < this.colors.Length; i++) {
				if(this.colors[i].height < b) {
					c1 = this.colors[i];
					if(i + 1 < this.colors.Length) {
						c2 = this.colors[i + 1];
					}
				}
			}
			if(c2.diffRatio < 1.0f) {
				d = (b - c1.height) * c2.diffRatio;
			}
			ret = MathLib.LerpColor(c1.color, c2.color, d);
		}
		return ret;
	}
}
