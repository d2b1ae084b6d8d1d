/*
 * Implements mouse drag and drop for rectangles in GUI coordinates. Each DropTarget adds itself to
 * a shared static list when built, and a caller passes targets to Draggable.Update every frame. A
 * press inside a draggable's home rect starts a drag and marks it Selected, and the rect then
 * follows the cursor. On release it lands on the nearest overlapping enabled target, firing OnDrop
 * and then OnRelease, or OnRelease(null) if there is none; either way it snaps back home.
 */
using UnityEngine;
using System.Collections.Generic;


public class DropTarget
{
    public EmptyAction OnGUI;
    public System.Action<Draggable> OnDrop;
    public Rect dropRect;
    public bool enabled = true;
    public DropTarget(Rect r)
    {
        dropRect = r;
        // Every new target joins the shared list as soon as it is constructed.
        DropTargets.Add(this);
    }

    public static List<DropTarget> DropTargets = new List<DropTarget>();
}

public class Draggable {

    public static Draggable Selected;

    public bool drag;
    public Rect initialRect;
    public Rect currentRect;

    public EmptyAction OnGUI;
    public EmptyAction OnGrab;
    public System.Action<DropTarget> OnRelease;

    public bool enabled = true;

    public Draggable(Rect rect)
    {
        initialRect = rect;
        currentRect = rect;
    }

	public void Update(IEnumerable<DropTarget> targets)
    {
        Vector2 mousePos = Input.mousePosition;
        // Input.mousePosition has its origin at the bottom left, while GUI rects start at the top
        // left, so Y is flipped. On a 1080-high screen, a mouse Y of 1000 becomes 80.
        mousePos.y = Screen.height - mousePos.y;
        if (drag)
        {
            // Centers the dragged rect on the cursor: a 100 by 50 rect with the mouse at (300,
            // 200) moves to (250, 175).
            currentRect.x = mousePos.x - currentRect.width * 0.5f;
            currentRect.y = mousePos.y - currentRect.height * 0.5f;

            if (Input.GetMouseButtonUp(0))
            {
                bool dropped = false;
                List<DropTarget> dropped_targets = new List<DropTarget>();
                // Check draggable drop targets
                foreach (DropTarget d in targets)
                {
                    // Disabled targets are skipped for both the overlap and the distance tests.
                    if (!d.enabled) continue;
                    if (dropped)
                        break;
                    if (MathLib.RectsOverlap(d.dropRect, currentRect))
                    {
                        dropped_targets.Add(d);
                    }
                }

                if (dropped_targets.Count > 0)
                {
                    DropTarget best_target = null;
                    if (dropped_targets.Count == 1)
                        best_target = dropped_targets[0];
                    else
                    {
                        // With several overlaps, the target whose center is closest to the dragged
                        // rect's center wins; centers 10 and about 78 units away pick the first. A
                        // tie keeps the earlier target in list order.
                        float best_metric = float.PositiveInfinity;
                        Vector2 curCenter = new Vector2(currentRect.x + currentRect.width * 0.5f, 
                                                        currentRect.y + currentRect.height * 0.5f);

                        foreach (var target in dropped_targets)
                        {
                            Vector2 testCenter = new Vector2(target.dropRect.x + target.dropRect.width * 0.5f, 
                                                             target.dropRect.y + target.dropRect.height * 0.5f);
                            
                            float metric = Vector2.Distance(testCenter, curCenter);
                            if (metric < best_metric)
                            {
                                best_target = target;
                                best_metric = metric;
                            }
                        }
                    }

                    if (best_target != null)
                    {
                        // The target hears about the drop before the draggable's own OnRelease
                        // runs.
                        if (best_target.OnDrop != null)
                            best_target.OnDrop(this);

                        if (OnRelease != null)
                            OnRelease(best_target);

                        dropped = true;
                    }
                }

                if (!dropped)
                {
                    if (OnRelease != null)
                        OnRelease(null);
                }
                

                // Any release ends the drag and returns the rect to its start, whether or not it
                // hit a target.
                currentRect = initialRect;
                Selected = null;
                drag = false;
            }

            Rect screenRect = new Rect(0, 0, Screen.width, Screen.height);

            // Leaving the screen cancels a drag still going with OnRelease(null); a release above
            // has already ended it.
            if (drag && !screenRect.Contains(mousePos))
            {
                if (OnRelease != null)
                    OnRelease(null);
                currentRect = initialRect;

                Selected = null;
                drag = false;
            }
        }

        //Start drag
        else if (enabled && Input.GetMouseButtonDown(0))
        {
            
            // Grabbing tests the home rect; outside a drag, currentRect always equals it.
            if (initialRect.Contains(mousePos))
            {
                drag = true;
                Selected = this;
                if (OnGrab != null)
                    OnGrab();
            }
        }
    }
}
