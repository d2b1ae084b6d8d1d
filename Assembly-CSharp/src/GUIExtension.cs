/*
 * Gives a static entry point that forwards dropdown calls to the Dropdown singleton. It also
 * defines DropDownData, the state that the caller and Dropdown share: window ID, selected index,
 * open flag and changed flag.
 */
using UnityEngine;

public class GUIExtension {

    private static GUIExtension Instance;

    static GUIExtension()
    {
        Instance = new GUIExtension();
    }

    public static DropDownData DropDown(Rect screenRect, GUIContent[] contents, DropDownData dat, GUIStyle buttonStyle, GUIStyle contentStyle, GUIStyle scrollStyle)
    {
        // A Dropdown must have run Awake first, since Instance is set only there.
        return Dropdown.Instance.DropDown(screenRect, contents, dat, buttonStyle, contentStyle, scrollStyle);
    }
}

public class DropDownData
{

    private int sel;
    private bool activ;
    private int winID;
    private bool dataChanged;

    public int selected
    {
        get
        {
            return sel;
        }
        set
        {
            sel = value;
        }
    }

    public bool activated
    {
        get
        {
            return activ;
        }
        set
        {
            activ = value;
        }
    }

    public int windowID
    {
        get
        {
            return winID;
        }
        set
        {
            winID = value;
        }
    }

    public bool changeSeleceted
    {
        get
        {
            return dataChanged;
        }
        set
        {
            dataChanged = value;
        }
    }

    /// <summary>
    /// Note the argument order: idx is the window ID and val the selected index, so new
    /// DropDownData(130, 0, false) is window 130, first entry, closed.
    /// </summary>
    public DropDownData(int idx, int val, bool act)
    {
        windowID = idx;
        sel = val;
        activ = act;
        dataChanged = false;
    }

    
}
