// Stand-in for the Unity engine: Camera. Nothing is rendered; projections use plain perspective (or
// orthographic) math from the camera's Transform and the screen size.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 100f;
		public int cullingMask = -1;
		public RenderTexture targetTexture;

		// The first enabled camera on an active object tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.gameObject.active && c.gameObject.tag == "MainCamera") return c;
				}
				return null;
			}
		}

		// The camera rendering right now: none, since nothing is rendered.
		public static Camera current { get { return null; } }

		// Camera space looks down negative z, as in Unity.
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 flip = Matrix4x4.identity;
				flip.m22 = -1f;
				return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
			}
		}

		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

		public Matrix4x4 projectionMatrix
		{
			get
			{
				float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
				if (orthographic)
					return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
		}

		// x and y from 0 to 1 across the view, z the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 c = worldToCameraMatrix.MultiplyPoint(position);
			Vector4 clip = projectionMatrix * new Vector4(c.x, c.y, c.z, 1f);
			return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -c.z);
		}

		// Pixels from the bottom left of the screen; z the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			orthographic = other.orthographic;
			orthographicSize = other.orthographicSize;
			cullingMask = other.cullingMask;
			targetTexture = other.targetTexture;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			gameObject.layer = other.gameObject.layer;
		}

		public void RenderWithShader(Shader shader, string replacementTag) { }
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}
}
