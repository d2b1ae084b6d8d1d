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
                // The message is sent right after the load call, which in Unity finishes the
                // additive load later, so receivers may not yet see the ship's objects.
                SendMessage( "OnShipLoaded", SendMessageOptions.DontRequireReceiver );
                break;
            }

            yield return new WaitForSeconds( .5f );
        }
    }
}
