/*
 * Holds a subset of MuseWindow objects keyed by id, so they can be opened, closed or drawn as one
 * unit. The windows also stay in MuseWindow's own static registry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
 
public class MuseWindowGroup
{
    private Hashtable windows = new Hashtable();

    public MuseWindowGroup()
    {
    }

    public void Add(MuseWindow win)
    {
        // Adding a window with an id that is already present replaces the earlier entry; removing
        // an absent id does nothing.
        windows[win.Id] = win;
    }

    public void Remove(MuseWindow win)
    {
        windows.Remove(win.Id);
    }

    public void Close()
    {
        foreach (MuseWindow win in windows.Values)
            win.Close();
    }

    public void Open()
    {
        foreach (MuseWindow win in windows.Values)
            win.Open();
    }

    public void Draw()
    {
        foreach (MuseWindow win in windows.Values)
            win.Draw();
    }
}
