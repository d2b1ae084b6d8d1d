using UnityEngine;
using System.Collections;

/// <summary>
/// Polls every half second until the streamed "ship" level is available, then loads it additively
/// once.
/// </summary>
public class ShipLoader : MonoBehaviour
{
    private IEnumerator Start()
    {
        while ( true )
        {
            if ( Application.CanStreamedLevelBeLoaded( "ship" ) )
            {
                Application.LoadLevelAdditive( "ship" );
                // The additive load finishes at the end of the frame, so the message waits a frame
                // for the ship's objects to be there.
                yield return 0;
                SendMessage( "OnShipLoaded", SendMessageOptions.DontRequireReceiver );
                break;
            }

            yield return new WaitForSeconds( .5f );
        }
    }
}
