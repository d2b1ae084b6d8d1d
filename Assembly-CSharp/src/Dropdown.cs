/*
 * Draws one dropdown. A caller's OnGUI calls DropDown each frame to draw the button and toggle the
 * open state. While the list is open, this component's own OnGUI shows a popup window of entry
 * buttons. The component stays disabled whenever the list is closed, so Unity calls its OnGUI only
 * while the list is open. The caller's DropDownData object is shared as currentDrop, so a pick in
 * the popup changes the caller's object directly.
 */
using UnityEngine;


public class Dropdown : MonoBehaviour {

    public static Dropdown Instance;

    private Vector2 scroller;

    private Rect screenSize;
    private GUIContent[] conts;
    private GUIStyle contStyle;
    DropDownData currentDrop = new DropDownData(130, 0, false);

    private void Awake()
    {
        Instance = this;
        // Starts closed, so no popup is drawn until a button opens it.
        enabled = false;
    }

    public DropDownData DropDown(Rect screenRect, GUIContent[] contents, DropDownData dat, GUIStyle buttonStyle, GUIStyle contentStyle, GUIStyle scrollStyle)
    {
        //Close box if clicked elsewhere
        if (dat.activated && Input.GetMouseButtonDown(0))
        {
            Vector2 mousePos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            // The popup window uses this same rect, so clicks inside the list do not count as
            // outside.
            if (!screenRect.Contains(mousePos))
            {
                dat.activated = false;
                enabled = false;
            }
        }

        // DropDownData is a class, so this keeps a reference to the caller's object, not a copy.
        currentDrop = dat;

        if (currentDrop.activated)
        {
            if (GUILayout.Button(contents[currentDrop.selected], buttonStyle))
            {
                currentDrop.activated = false;
                enabled = false;
            }
        }
        else if (!currentDrop.activated && GUILayout.Button(contents[currentDrop.selected], buttonStyle))
        {
            // Opening resets the scroll position to the top of the list.
            scroller = Vector2.zero;
            currentDrop.activated = true;
            enabled = true;
            Debug.Log("clicked");
        }



        if (currentDrop.activated)
        {
            // These are stored for DropPop, which runs from OnGUI and cannot see these arguments.
            conts = contents;
            contStyle = contentStyle;
            screenSize = screenRect;
        }

        return currentDrop;
    }

    public void DrawWin(Rect screenRect, DropDownData dat, GUIContent[] contents, GUIStyle contentStyle)
    {
        
        if (currentDrop.windowID != dat.windowID)
        {
        }

        
    }
    
    public void OnGUI()
    {
        if (currentDrop.activated)
        {
            GUI.skin = WinSettings.PrimarySkin;
            GUILayout.Window(currentDrop.windowID, screenSize, DropPop, "");
			
            GUI.FocusWindow(currentDrop.windowID);
            GUI.BringWindowToFront(currentDrop.windowID);
        }
    }

    public void DropPop(int idx)
    {
        scroller = GUILayout.BeginScrollView(scroller, GUILayout.MaxHeight(screenSize.height),
                                                       GUILayout.Width(screenSize.width),
                                                       GUILayout.ExpandWidth(true),
                                                       GUILayout.ExpandHeight(true));

        for (int i = 0; i < conts.Length; ++i)
        {

            if (GUILayout.Button(conts[i], contStyle))
            {
                // Picking an entry records its index, raises changeSeleceted for the caller and
                // closes the list.
                currentDrop.selected = i;
                currentDrop.changeSeleceted = true;
                currentDrop.activated = false;
                enabled = false;
            }
        }

        GUILayout.EndScrollView();
    }
}
