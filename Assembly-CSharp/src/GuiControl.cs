/*
 * Keeps the IcarusGameWindows component on this object enabled only while any of its windows is
 * open. It calls that component's Start by hand, and its Update only while it is disabled.
 */
using UnityEngine;

public class GuiControl : MonoBehaviour {

    IcarusGameWindows gameWindows;

    void Awake()
    {
        gameWindows = GetComponent<IcarusGameWindows>();
        gameWindows.enabled = false;
    }

    // Use this for initialization
    void Start()
    {

        gameWindows.Start();
    }

    // Update is called once per frame
    void Update()
    {
        if (gameWindows.enabled == false)
        {
            gameWindows.Update();

            if (gameWindows.IsAnyOpen())
                gameWindows.enabled = true;

        }
        else if (gameWindows.enabled == true)
        {
            if (gameWindows.IsAnyOpen() == false)
                gameWindows.enabled = false;
        }
    }
}
