using UnityEngine;
using System.Collections;

public class InviteCodeHandler : MonoBehaviour
{
  /// <summary>
  /// instance record
  /// </summary>
  private static InviteCodeHandler Instance;

  /// <summary>
  /// Global access to the invite code passed.
  /// </summary>
  public static string inviteCode = "";
  
  /// <summary>
  /// Global access to the window url location discovered.
  /// </summary>
  public static string windowLocation = "";

  void Awake()
  {
    // Keeps one handler across scenes by destroying later copies.
    if (Instance != null && Instance != this)
    {
      Destroy(gameObject);
    }
    else if (Instance == null)
    {
      Instance = this;

      if (DistributionConfig.NetworkEnabled && !MideRex.IsStandalone)
      {
        // in standalone on mac, escape is not blocked
        if (Application.absoluteUrl.StartsWith("http"))
        {
          // Asks the hosting page for its escaped URL, which the page sends back to SetInviteCode.
          // Both calls differ only in how the page reaches the player object.
          Application.ExternalEval("mesa.MesaLauncher.sendMessageToUnity('InviteCodeHandler', 'SetInviteCode', escape(window.location));");
        }
        else
        {
          Application.ExternalEval("GetUnity().SendMessage('InviteCodeHandler', 'SetInviteCode', escape(window.location));");
        }
      }
      else if (DistributionConfig.NetworkEnabled)
      {
        // A standalone player has no page to ask: the address it was started with is read as the
        // page's, escaped as the page sends it.
        StartCoroutine(SetInviteCode(WWW.EscapeURL(Application.absoluteURL)));
      }
      DontDestroyOnLoad(gameObject);
    }
  }
  
  public IEnumerator SetInviteCode(string urlEscaped)
  {
    string url = WWW.UnEscapeURL(urlEscaped);
    int inviteStart = url.IndexOf("#");
    if (inviteStart >= 0)
    {
      // Everything after the first "#" is taken as the invite code.
      inviteCode = url.Substring(inviteStart + 1);
      
      // Return the url with just the /#, minus the # from the invite code.
      windowLocation = url.Substring(0, inviteStart - 1);
    }
    else
    {
      windowLocation = url;
    }
    
    if (inviteCode != "")
    {
      // Waits until the lobby scene is streamed in, one frame per check, before loading it.
      while (!Application.CanStreamedLevelBeLoaded("lobby"))
        yield return 0;
      
      Application.LoadLevel("lobby");
    }
    yield break;
  }
}
