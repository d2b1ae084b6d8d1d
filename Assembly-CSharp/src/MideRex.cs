/*
 * Sets up the game at launch and then hands off to the first real scene. It copies the inspector
 * build and version values into statics. When networking is enabled, it waits for the SolraLio
 * request and initializes SolraLio from the response, or from the bundled default config if the
 * request reports an error. It then keeps this object alive across scene loads and optionally
 * turns on the profiler. Finally it waits until "upsellScreen" can be streamed and loads it.
 */
using UnityEngine;
using System.Collections;
using MelbeTix;
using System;
using System.Collections.Generic;
using Jayrock.Json;
using Jayrock.Json.Conversion;

public class MideRex : MonoBehaviour
{
    public static bool PlayDemo = false;
    public static bool EditorSimulatesStandalone = true;
    public bool profile = false;
    public string lastdata = "";
    public static int BuildNumber = 1;
    public static float VersionNumber = 1f;
    public int  Build = 1;
    public float Version = 1f;

    public TextAsset defaultConfig;

    /// <summary>
    /// This runs as a coroutine, so the network request has finished before its error field is
    /// read.
    /// </summary>
    IEnumerator Start()
    {        
        // The static copies let any code read the inspector values without holding a reference to
        // this component.
        BuildNumber = Build;
        VersionNumber = Version;
       
        if(DistributionConfig.NetworkEnabled)
        {         
            var database_query = SolraLio.Load();
            yield return database_query;

            Debug.Log("Config: "+database_query.url);

            //if there's no error then we're online so init the API
            if (database_query != null && database_query.error == null)
            {
                SolraLio.Init(database_query.data);
                lastdata = database_query.data;
                Debug.Log("User:"+SolraLio.User.Name);
                Debug.Log("BasePath: " +SolraLio.Setting.BasePath);          
            }
            else if (database_query != null)
            {
                Debug.LogError(database_query.error);
				// A failed request still initializes SolraLio, from the default config asset's
				// text instead of server data.
				SolraLio.Init(defaultConfig.text);
            }	
        }
 
        // This object must survive the LoadLevel call at the end of this coroutine.
        DontDestroyOnLoad(this);

        if (profile)
        {
            Profiler.enabled = true;
            Profiler.logFile = "IcarusProfilerLog";
        }

        //load the next scene
        string nextLevel = "upsellScreen";
        // This polls every half second until the level's data has been streamed; when the level is
        // already available the loop body never runs.
        while(!Application.CanStreamedLevelBeLoaded(nextLevel))
        {
           yield return new WaitForSeconds(0.5f);
        }
		Application.LoadLevel(nextLevel);
    }

    public static bool IsStandalone
    {
        get
        {
            // This is true in the Windows or macOS player, and in the editor while
            // EditorSimulatesStandalone is set (true by default).
            return Application.platform == RuntimePlatform.WindowsPlayer
                    || Application.platform == RuntimePlatform.OSXPlayer
                        || (EditorSimulatesStandalone && Application.isEditor);
        }
    }

}
