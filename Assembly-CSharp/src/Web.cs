using UnityEngine;
using System.Collections;
using MelbeTix;

/// <summary>
/// GET requests to the portal (inventory, categories, resources). Callers give the whole URL,
/// starting from SolraLio.Setting.BasePath. A standalone player has no browser session, so the
/// portal session stored at sign-in goes along as the sessionId parameter, as SecureWWW.Send does
/// for its posts.
/// </summary>
public class Web
{
	public static WWW Get(string url)
	{
		if((Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer)
			&& PlayerPrefs.HasKey(AccountManager.SolraLioSession))
		{
			url += (url.IndexOf('?') < 0 ? "?" : "&") + "sessionId=" + WWW.EscapeURL(PlayerPrefs.GetString(AccountManager.SolraLioSession));
		}
		return new WWW(url);
	}
}
