/*
 * Registers this object for per-object motion blur: on enable it finds a PerObjectMotionBlur in
 * the scene and adds itself to it, and on disable it removes itself.
 */
using UnityEngine;

public class MotionBlurObject : MonoBehaviour {
	private Matrix4x4 lastModelView = Matrix4x4.identity;
	private Matrix4x4 lastMVP = Matrix4x4.identity;
	private float dt;
	private Mesh mesh;
	private Vector3[] vertices;
	Transform me;
	
	void OnEnable() {
		me = transform;
		MeshFilter mf = this.GetComponent(typeof(MeshFilter)) as MeshFilter;
		mesh = mf.mesh;
		PerObjectMotionBlur controller = FindObjectOfType(typeof(PerObjectMotionBlur)) as PerObjectMotionBlur;
		if(controller) {
			controller.AddBlurObject(this);
		}
		else {
			Debug.Log("no blur filter");
		}
	}
	
	public void UpdateMatrices(Camera c) {
		// Builds the model-view and model-view-projection matrices from the given camera and this
		// object's current transform, then writes them with blur weight 1 to the renderer's
		// material.
		lastModelView = c.worldToCameraMatrix * me.localToWorldMatrix;
		lastMVP = c.projectionMatrix * lastModelView;
		
		renderer.material.SetMatrix("_lastModelView", lastModelView);
		renderer.material.SetMatrix("_prevModelViewProj", lastMVP);
		renderer.material.SetFloat("_blurWeight", 1.0f);
	}
	
	public void OnDisable() {
		PerObjectMotionBlur controller = FindObjectOfType(typeof(PerObjectMotionBlur)) as PerObjectMotionBlur;
		if(controller) {
			controller.RemoveBlurObject(this);
		}
	}
}
