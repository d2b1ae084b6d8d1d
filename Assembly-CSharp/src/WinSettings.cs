/*
 * A scene component that publishes shared GUI state through statics: the assigned skin and camera,
 * the screen size, the current mouse position, and the window-id counter that MuseWindow draws
 * from. Update reads the mouse each frame. While a mouse button is held and the pointer leaves the
 * screen, it resets input axes and the GUI hot control once per exit. The key helpers respond only
 * while mainFocus, which starts false, is true.
 */
using UnityEngine;
using System.Collections;
using System;

public class WinSettings : MonoBehaviour
{
    public GUISkin assignSkin;
    public static GUISkin PrimarySkin;
    public Camera assignCamera;
    public static Camera MainCamera;
    public static bool mainFocus = false;
    public static int theLeft;
    public static int theWidth;
    public static int theHeight;
    public static int footerHeight = 0;
    public static float mouseX;
    public static float mouseY;
    public static Vector3 mousePos;
    public static Vector2 mouseScaling;
    static Vector2 calibration;

    /// <summary>
    /// This object serves only as the lock guarding winId in NextWinId.
    /// </summary>
    private static UnityEngine.Object myLock = new UnityEngine.Object();
    static int winId = 0;
    private bool movedOut = false;
	
    void Awake()
    {
        theWidth = Screen.width;
        theHeight = Screen.height;
        PrimarySkin = assignSkin;
        MainCamera = assignCamera;
        mouseScaling = Vector2.one;
    }

    void Start()
    {
        theWidth = Screen.width;
        theHeight = Screen.height;
        StartCoroutine(Periodic());
    }

    public static int NextWinId
    {
        get
        {
            // The pre-increment makes the first id 1, so 0 is never handed out.
            lock (myLock)
            { return ++winId; }
        }
    }

    IEnumerator Periodic()
    {
        while (true)
        {
           yield return new WaitForSeconds (0);
        }
    }

    public static bool GetMainKeyDown(KeyCode key)
    {
        return mainFocus && Input.GetKeyDown(key);
    }

    public static bool GetMainKey(KeyCode key)
    {
        return mainFocus && Input.GetKey(key);
    }

    public static bool IsMouseInWindow()
    {
        // Input's y axis grows upward from the bottom edge, so this checks the pointer is above
        // the footer band and right of theLeft; there are no upper bounds.
        if (mouseY >= footerHeight && mouseX >= theLeft)
        {
            return true;
        }

        return false;
    }

    void Update()
    {
        mousePos = Input.mousePosition;

        mouseX = mousePos.x;
        mouseY = mousePos.y;

        if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
        {
            // The screen size used here is captured in Awake and Start, so it does not follow
            // later resizes.
            if (mouseX > theWidth || mouseX < 0 || mouseY > theHeight || mouseY < 0)
            {
                // movedOut makes the reset happen once per exit rather than every frame; it clears
                // once the pointer is back on screen with a button held.
                if (!movedOut)
                {
                    Input.ResetInputAxes();
                    // Clearing hotControl releases whatever GUI control was being dragged.
                    GUIUtility.hotControl = 0;
                    movedOut = true;
                }

            }
            else
            {
                movedOut = false;
            }

        }
    }
}
