/*
 * An in-game debug console that keeps a capped queue of log entries. When toggled on, it draws a
 * window with an FPS readout, a scrollable slice of entries, a tail toggle and a substring filter.
 * Static Log writes into the first instance's buffer, or to Unity's log if there is none. Write
 * marks the view dirty, and Update rebuilds displaySlice from the buffer only while the console
 * shows. ConsoleWindow moves and clamps the scroll position that Update reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

public class GUIConsole : MonoBehaviour
{
	public string versionString;
	public int buildNumber;
	
	/// <summary>
	/// The first GUIConsole to wake claims this; later ones leave it alone.
	/// </summary>
	public static GUIConsole instance;
	
	public bool echoLog;

    Queue<LogEntry> buffer;
    List<LogEntry> displaySlice;
	string display;
	
	public GUISkin consoleSkin;
	public int maxEntries;
	
	public bool show;
	bool dirty;
	/// <summary>
	/// While set, ConsoleWindow pins position to the last displayCount entries.
	/// </summary>
	bool tail;
	
	int id;
	
	/// <summary>
	/// Index of the first buffered entry that may be displayed. It is a float so the arrow buttons
	/// can scroll by fractions per frame.
	/// </summary>
	float position;
	
	//Approximate number of entries that will fit in a scrolling window
	public int displayCount;
	Vector2 scrolling;
	
	string filter = "";
	string lastFilter;
	
	/// Update interval in seconds
	private float updateInterval;
	
	private float accum = 0; // FPS accumulated over the interval
	private int frames = 0; // Frames drawn over the interval
	private float timeleft; // Left time for current interval
	private float fps;
	private float lastSample;
	
	void Awake()
	{
		buffer = new Queue<LogEntry>();
		displaySlice = new List<LogEntry>();
		
		// The id passed to GUI.Window and GUI.BringWindowToFront.
		id = WinSettings.NextWinId;
		
		if (instance == null)
		{
			instance = this;
		}
	}
		
	void Start()
	{
		StartCoroutine(LogEntries());
	}
	
	IEnumerator LogEntries()
	{
		while(true)
		{
			yield return new WaitForSeconds(1);
		}
	}
		                               
	void Update()
	{
		// A changed filter forces the slice to be rebuilt.
		if (filter != lastFilter)
		{
			lastFilter = filter;
			dirty = true;
		}
		
        if (dirty && show)
        {
            displaySlice = new List<LogEntry>();      
            
            int i = 0;
            foreach(LogEntry entry in buffer)
            {
                // Takes up to displayCount entries that pass the filter, starting at index
                // position; with position 2.5 the scan starts at the fourth entry. A blank filter
                // matches everything; otherwise a case-sensitive substring test applies.
                if (position <= i && displaySlice.Count < displayCount)
                {
					if(lastFilter.Trim() == "" || entry.what.Contains(lastFilter))
					{
                    	displaySlice.Add(entry);
					}
                }
                i++;
            }
            
            dirty = false;
        }
		
		// Toggled by pressing the backquote key while holding s and ].
		if (Input.GetKey("s") && Input.GetKey("]") && Input.GetKeyDown("`"))
		{
			show = !show;
		}		
		
		if (show)
		{
	        // Averages per-frame rates over updateInterval seconds of real time, so the figure
	        // keeps counting when Time.timeScale changes.
	        ++frames;
	        float newSample = Time.realtimeSinceStartup;
	        float deltaTime = newSample - lastSample;
	        lastSample = newSample;
	        timeleft -= deltaTime;
	        accum += 1.0f / deltaTime;
	        // Interval ended - update GUI text and start new interval
	        if (timeleft <= 0.0) {
	            fps = accum / frames;
	            timeleft = updateInterval;
	            accum = 0.0f;
	            frames = 0;
	        }
		}
	}
	
	void OnGUI()
	{
		if (consoleSkin != null)
		{
			GUI.skin = consoleSkin;
		}
		
		if (show)
		{		
			Rect rect = new Rect(0, 0, 450, 500);
			GUI.Window(id, rect, ConsoleWindow, "Debug Console");
			GUI.BringWindowToFront(id);
		}
	}
	
	void ConsoleWindow(int id)
	{

		GUILayout.BeginHorizontal();
		
		GUILayout.Space(8);
		
		GUILayout.BeginVertical();
		
		GUILayout.Space(16);
		
		GUILayout.BeginHorizontal();
		GUILayout.Label(fps +" fps", "smallBoldText");
		GUILayout.FlexibleSpace();
		
		GUILayout.Label(versionString + "  #"+buildNumber, "smallText");
		GUILayout.EndHorizontal();
		
		if(tail)
		{
			// Goes negative when the buffer holds fewer than displayCount entries; the clamp below
			// brings it back to 0.
			position = buffer.Count - displayCount;
		}
		
		GUILayout.Space(16);
		
		scrolling = GUILayout.BeginScrollView (scrolling, GUILayout.Width(400));
		
		
		foreach(LogEntry entry in displaySlice)
		{
			GUILayout.Label(entry.ToString(), "smallText", GUILayout.Width(2000), GUILayout.ExpandHeight(false));
		}
		
		GUILayout.EndScrollView();

		GUILayout.BeginHorizontal();
		
		if(GUILayout.RepeatButton("^", GUILayout.Width(32)))
		{
			// Held buttons scroll about ten entries per second.
			position -= Time.deltaTime * 10;
			dirty = true;
		}
		if(GUILayout.RepeatButton("v", GUILayout.Width(32)))
		{
			position += Time.deltaTime * 10;
			dirty = true;
		}
		
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		
		tail = GUILayout.Toggle(tail, "Tail", "checkbox");
		GUILayout.FlexibleSpace();
		GUILayout.Label("Filter: ");
		
		filter = GUILayout.TextField(filter, GUILayout.Width(100));
		
		
		
		GUILayout.EndHorizontal();
		
		GUILayout.Space(8);

		// Clamped to the range 0 to buffer.Count - displayCount. The lower bound is checked last,
		// so a short buffer ends at 0.
		if (position > buffer.Count - displayCount)
		{
			position = buffer.Count - displayCount;
			dirty = true;
		}

		if (position < 0)
		{
			position = 0;
			dirty = true;
		}
		
		
		GUILayout.EndVertical();
		
		GUILayout.Space(8);
		
		GUILayout.EndHorizontal();
	}
	
	public static void Log (object entry)
	{
		Log (entry, LogLevel.Log);
	
	}
	
	public static void Log (object entry, LogLevel level)
    {
    	if (instance != null)
    	{
    	    lock (instance)
    	    {
        	    instance.Write(entry.ToString(), level);
        	}
        	// With echoLog set, the entry is also copied to Unity's log.
        	if (instance.echoLog)
        	{
        	    Debug.Log(entry);
        	}
    	}
    	else
    	{
    	    Debug.Log(entry);
    	}
    }
	
	public void Write (string entry, LogLevel level)
	{
	    dirty = true;
		buffer.Enqueue (new LogEntry(entry, level));
		
		// One entry drops per write, which keeps the queue at maxEntries; with maxEntries 3, the
		// fourth write drops the oldest entry.
		if (buffer.Count > maxEntries)
		{
			buffer.Dequeue();
		}
		
	}
}
