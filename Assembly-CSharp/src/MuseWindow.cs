/*
 * Wraps one immediate-mode GUI window and keeps a static registry of every instance, so all of
 * them can be drawn, closed or repositioned together. Each window takes a unique id from
 * WinSettings.NextWinId and registers itself under it in its constructor. Draw has to run during
 * GUI event handling; it renders nothing until Function is assigned. Content goes through
 * WindowWrapper, which applies the Fade alpha. FadeIn, FadeOut and SlideTo are coroutines timed by
 * real time, so they are meant for StartCoroutine.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class MuseWindow
{
    public string windowStyle = "window";
    /// <summary>
    /// This is the style name cachedWindowStyle was looked up for; Draw redoes the lookup whenever
    /// windowStyle differs from it.
    /// </summary>
    private string lastWindowStyle = "";
    private GUIStyle cachedWindowStyle = GUIStyle.none;
    public string windowTitle = "";
    public Rect windowRect;
    public Depth layering = Depth.Default;
    public bool expandToContent = false;
	public bool enabled = true;
   	public float Fade = 1.0f;
 
    private Position horizontal;
    /// <summary>
    /// No constructor sets this, so vertical placement starts as Fixed, the enum's first value.
    /// </summary>
    private Position vertical;
    private bool open = true;

    private int windowId;
    private GUI.WindowFunction windowFunction;

	private bool cancelSlide;

	public enum Position
	{
		Fixed, Center, Maximum
	}
	
	public enum Depth
	{
		Back, Default, Front
	}
	
	public MuseWindow(Rect space, string style) : this(space, style, Position.Fixed, "", Depth.Default)
	{
		
	}
	
	public MuseWindow(Rect space) : this(space, "window", Position.Fixed, "", Depth.Default)
	{
		
	}
	
	public MuseWindow(Rect space, string style, Position horizontalPosition, string title)  : this(space, style, horizontalPosition, title, Depth.Default)
	{
		
	}
	
	public MuseWindow(Rect space, string style, Position horizontalPosition, string title, Depth d)
	{
		layering = d;
        windowRect = space;
        windowStyle = style;
        windowTitle = title;
        windowId = WinSettings.NextWinId;
        windowFunction = null;
        horizontal = horizontalPosition;
        // The position is applied immediately so centered or right-aligned windows start in place;
        // vertical is still Fixed at this point.
        UpdatePosition();
        // Registration here is what makes the window visible to DrawAll, CloseAll, RepositionAll
        // and Get.
        windows[windowId] = this;
	}
	
    /// <summary>
    /// The table is keyed by window id, so Get returns null for an id that was never registered.
    /// </summary>
    private static Hashtable windows = new Hashtable();    

    public static void CloseAll()
    {
        foreach (MuseWindow win in windows.Values)
            win.Close();
    }

    public static void DrawAll()
    {
        foreach (MuseWindow win in windows.Values)
            win.Draw();
    }

    public static void RepositionAll()
    {
        foreach (MuseWindow win in windows.Values)
            win.UpdatePosition();
    }

    public static MuseWindow Get(int id)
    {
        if (windows.ContainsKey(id))
            return windows[id] as MuseWindow;
        return null;
    }

    public Position Horizontal
    {
        get { return horizontal; }
        set { horizontal = value; UpdatePosition(); }
    }

    public Position Vertical
    {
        get { return vertical; }
        set { vertical = value; UpdatePosition(); }
    }

    public bool IsOpen
    {
        get { return open; }
    }

    public int Id
    {
        get { return windowId; }
    }

    public GUI.WindowFunction Function
    {
        get { return windowFunction; }
        set { windowFunction = value; }
    }

    public void UpdatePosition()
    {
        // For example, with an 800-wide screen and a 200-wide window, Maximum gives x = 600 and
        // Center gives x = 300, while Fixed leaves x as it is. Call this again (or RepositionAll)
        // after the screen size changes.
        if (horizontal == Position.Maximum)
            windowRect.x = Screen.width - windowRect.width;
        else if (horizontal == Position.Center)
            windowRect.x = (Screen.width - windowRect.width) * 0.5f;

        if (vertical == Position.Maximum)
            windowRect.y = Screen.height - windowRect.height;
        else if (vertical == Position.Center)
            windowRect.y = (Screen.height - windowRect.height) * 0.5f;
    }

    public void Draw()
	{	
        if (enabled && open && windowFunction != null)
        {
	        // The skin lookup by name happens only when the style name changes, not every frame.
	        if (windowStyle != lastWindowStyle)
	        {
	            cachedWindowStyle = GUI.skin.GetStyle(windowStyle);
	            lastWindowStyle = windowStyle;
	        }
	        // Both calls return the rect after any user drag, and storing it back makes moves
	        // persist; GUILayout.Window also resizes the window to fit its content.
	        if (expandToContent)
	            windowRect = GUILayout.Window(windowId, windowRect, WindowWrapper, windowTitle, cachedWindowStyle);
	        else                  
	            windowRect = GUI.Window(windowId, windowRect, WindowWrapper, windowTitle, cachedWindowStyle);                    
			
			// Front or Back is re-applied on every draw; Default leaves the ordering to the GUI
			// system.
			if (layering == Depth.Front)
				GUI.BringWindowToFront(windowId);
			else if (layering == Depth.Back)
				GUI.BringWindowToBack(windowId);
		}
    }

    public void Open()
    { open = true; }

    public void Close()
    { open = false; }

    public void Toggle()
    { open = !open; }

    void WindowWrapper(int id)
    {
  		// The tint multiplies the alpha of everything drawn inside the window by Fade.
  		Color fadeColor = new Color(1, 1, 1, Fade);
	    GUI.color = fadeColor;
	    
        if (Fade < 1.0f)
        {
            // The rect is in window-local coordinates and covers the whole window. Because it is
            // drawn before the content, this borderless button takes the clicks while Fade is
            // below 1.
            Rect coveringWindow = new Rect(0, 0, windowRect.width, windowRect.height);
            GUI.Button(coveringWindow, "",GUIStyle.none); // disable controls in faded state
        }
        windowFunction(id);
    }	

	public IEnumerator FadeIn(float speed)
	{
		Fade = 0.0f;
		float orgFade = 0.0f;
		float maxFade = 1.0f;
		// Real time keeps the fade independent of Time.timeScale. The fade lasts 1/speed seconds,
		// so speed 2 fades in half a second; with speed 0 the loop never finishes.
		float startTime = Time.realtimeSinceStartup;
		while(Fade < maxFade)
		{
			Fade = orgFade + (maxFade - orgFade) * Mathf.Clamp01((Time.realtimeSinceStartup - startTime) * speed);
			yield return 0; //wait for end of frame
		}
		
		// Snapping to the exact end value covers any float shortfall on the last step.
		Fade = maxFade;
	}

	public IEnumerator FadeOut(float speed)
	{
		Fade = 1.0f;
		float orgFade = 1.0f;
		float maxFade = 0.0f;
		float startTime = Time.realtimeSinceStartup;
		while(Fade > maxFade)
		{
			Fade = orgFade + (maxFade - orgFade) * Mathf.Clamp01((Time.realtimeSinceStartup - startTime) * speed);
			yield return 0; //wait for end of frame
		}
		
		Fade = maxFade;
		// Fade stays at 0 afterwards, so a window reopened with Open draws fully transparent until
		// Fade is raised again.
		Close();
	}
	
	public IEnumerator SlideTo(Vector2 position, float speed)
	{
		Vector2 startPosition = new Vector2(windowRect.x, windowRect.y);
		float startTime = Time.realtimeSinceStartup;
		
		// The loop below also stops early whenever cancelSlide is true.
		cancelSlide =  false;
		
		// The loop stops once both axes are within 1 pixel of the target; for example, x at 99.5
		// with a target of 100 already counts as arrived.
		while((Mathf.Abs(windowRect.x - position.x ) > 1.0f || Mathf.Abs(windowRect.y - position.y) > 1.0f) && !cancelSlide) //don't be too precise as jumpy first/last frames
		{
			float progress = Mathf.Clamp01((Time.realtimeSinceStartup - startTime) * speed);
			windowRect.x = Mathf.Lerp(startPosition.x, position.x, progress);
			windowRect.y = Mathf.Lerp(startPosition.y, position.y, progress);
			yield return 0; //wait for end of frame
		}
		
		//force this in case we skipped it.
		if (!cancelSlide)
		{
			// This snaps to the exact target, except when the slide was cancelled.
			windowRect.x = position.x;
			windowRect.y = position.y;
		}
	}
	
}
