/*
 * A camera image effect that re-renders only blurLayer objects with a replacement shader into a
 * temporary texture, then alpha-blends that texture over the unchanged frame. The shader receives
 * the frame under inputTextureName, plus the screen size and blur amount as globals.
 * MotionBlurObject components register through AddBlurObject and RemoveBlurObject, and their
 * matrices are updated with the current camera after each blur pass. ExecuteInEditMode makes the
 * effect run in the editor too.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Image Effects/Camera/PerObjectMotionBlur")]
[ExecuteInEditMode]
public class PerObjectMotionBlur : MonoBehaviour {

	public Shader useShader;

	public RenderTexture debugTexture;

	public LayerMask blurLayer;

	public string inputTextureName = "_baseScene";
	
	private Camera shaderCamera;

	public float blurAmount = 1.0f;
	
	private List<MotionBlurObject> blurred = new List<MotionBlurObject>();
	
	public PerObjectMotionBlur() {
	}
	
	public void AddBlurObject(MotionBlurObject b) {
		blurred.Add(b);	
	}
	
	public void RemoveBlurObject(MotionBlurObject b) {
		blurred.Remove(b);
	}
	
	public void Awake () {
		// Disable if we don't support image effects
		if (!SystemInfo.supportsImageEffects) {
			enabled = false;
		}
		// Disable if the shader is not supported
		else if (useShader == null || !useShader.isSupported) {
			enabled = false;
		}
		
		if(!enabled) {
			Debug.LogWarning("Motion blur not supported - disabled.");	
		}
	}
	
	public void OnRenderImage(RenderTexture source, RenderTexture destination){
		RenderTexture blurPreviewTexture = RenderTexture.GetTemporary(source.width, source.height, 0);
		RenderTexture.active = blurPreviewTexture;//use this for preview

		CheckShaderCamera();
		Vector4 screeny = new Vector4(Screen.width, Screen.height, 0, 0);
		Shader.SetGlobalVector("_winSize", screeny);
		Shader.SetGlobalFloat("_blurAmount", blurAmount);
		source.SetGlobalShaderProperty(inputTextureName);
		shaderCamera.targetTexture = blurPreviewTexture;
		shaderCamera.RenderWithShader(useShader, "RenderType");

		if(debugTexture != null) {
			ImageEffects.Blit(blurPreviewTexture, debugTexture);
		}
		
		ImageEffects.Blit(source, destination);
		ImageEffects.Blit(blurPreviewTexture, destination, BlendMode.AlphaBlend);
		RenderTexture.ReleaseTemporary(blurPreviewTexture);
		PostRender();
	}
	
	private void CheckShaderCamera(){
		// The helper camera is created once, hidden and not saved with the scene. It stays
		// disabled, so it renders only through RenderWithShader. It copies this camera's settings,
		// then culls everything outside blurLayer, and it is parented here so it follows this
		// camera.
		if(!shaderCamera){
			GameObject go = new GameObject( "ShaderCamera", typeof(Camera) );
			go.hideFlags = HideFlags.HideAndDontSave;
			shaderCamera = go.camera;
			shaderCamera.enabled = false;
			shaderCamera.CopyFrom(camera);
			shaderCamera.cullingMask = blurLayer;
			
			go.transform.parent = transform;
		}
	}
	
	public void PostRender() {
		foreach(MotionBlurObject b in blurred) {
			b.UpdateMatrices(Camera.current);
		}
	}
}
