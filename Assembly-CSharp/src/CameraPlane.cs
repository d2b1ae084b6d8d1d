/*
 * Keeps a static handle to the most recently awakened plane and can stretch the plane's X scale to
 * the screen aspect ratio. The fade calls set the material to the start color and record the
 * source color, target color and fade start time.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class CameraPlane : MonoBehaviour {

    public static CameraPlane Instance;
    private Vector2 size;
    
    private Material mat;
    public Camera cam;

    private Color originalColor, sourceColor, targetColor;
    private float fadeStart;

    private void Awake()
    {
        Instance = this;
    }

    private void SetScale()
    {
        float ratio = (float)Screen.width / (float)Screen.height;
        // Example: a 1920 by 1080 screen gives a ratio of about 1.78, so a plane one unit high
        // spans the screen's width.
        transform.localScale = new Vector3(ratio, 1, 1);
    }

    public void FadeToBlack()
    {
        mat.color = originalColor;
        sourceColor = originalColor;
        targetColor = Color.black;
        fadeStart = Time.time;
    }

    public void FadeFromBlack()
    {
        mat.color = Color.black;
        sourceColor = Color.black;
        targetColor = originalColor;
        fadeStart = Time.time;
    }
}
