/*
 * Shows achievement popups and reports unlocks to a server. Unlock and Advance start the Achieve
 * coroutine on the single Instance. Achieve runs one request at a time: it fetches a session id,
 * posts the achievement, and on a confirmed reply passes the server's achievement name to
 * OnAchievementUnlocked. That method queues the matching popups, and CheckQueue shows them one
 * after another in a MuseWindow whose draw function is AchievedPopup. The component stays disabled
 * while nothing shows, so Update's fade timer runs only during a popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


using MelbeTix;

public class Achievements : MonoBehaviour {
	
	/// <summary>
	/// A popup lasts FadeInTime + ShowTime + FadeOutTime, which is 5.75 seconds. The reciprocals
	/// let Update turn elapsed seconds into a 0 to 1 alpha by multiplying.
	/// </summary>
	const float FadeInTime = 1.25f;
	const float InvFadeInTime = 1.0f / FadeInTime;
	const float ShowTime = 4.0f;
	const float FadeOutTime = 0.5f;
	const float InvFadeOutTime = 1.0f / FadeOutTime;

	/// <summary>
	/// Set in Awake, and Unlock and Advance call through it, so they need this component to have
	/// woken first.
	/// </summary>
	public static Achievements Instance;
	
	[System.Serializable]
	public class Popup 
	{
		public string achievementName;
		public Texture2D image;
	}
	
	public Popup[] popups;
	public int gameId;
	
	public string url = "game/achieveGunsOfIcarus.do";
	
	Queue<Popup> popupQueue = new Queue<Popup>();
	
	float timer = 0;
	Color fadeColor;
	Popup showing;
	/// <summary>
	/// True while Achieve has a request in flight; other Achieve calls wait on it, so requests go
	/// out one at a time.
	/// </summary>
	bool working;
	
	MuseWindow window;
	
	public Achievements ()
	{
		Rect windowRect = new Rect (0, 0, 100, 154);
		window = new MuseWindow (windowRect, "label");
	}

	
	public void Awake ()
	{
		Instance = this;
		
		window.Horizontal = MuseWindow.Position.Maximum;
		window.Vertical = MuseWindow.Position.Maximum;
		window.layering = MuseWindow.Depth.Front;
			
		window.Function = AchievedPopup;
				
		window.Close ();
		
		// Stays disabled until CheckQueue has a popup to show, so Update does not count down in
		// the meantime.
		this.enabled = false;
	}
	
	public static void Unlock (string achievement)
	{
		if(DistributionConfig.NetworkEnabled)
		{
			Debug.Log("TryUnlock "+achievement);
			Instance.StartCoroutine(Instance.Achieve(achievement, null, 0));
		}
	}
	
	public static void Advance (string achievement, string counter, int count)
	{
		if(DistributionConfig.NetworkEnabled)
		{
			Debug.Log("TryAdvance "+achievement+" "+count);
			Instance.StartCoroutine(Instance.Achieve(achievement, counter, count));
		}
	}

	public IEnumerator Achieve (string achievement, string counter, int count)
	{
		// With no logged-in user the call only logs a warning, and nothing waits or sets working.
		if(SolraLio.User != null && SolraLio.User.Id > 0)
		{
			// Yields one frame at a time until any earlier Achieve clears working.
			while(working)
			{
				yield return 0;
			}
			
			working = true;
	
			SecureWWW req = new SecureWWW(SolraLio.Setting.BasePath, "systemSetting/getSessionId.do");
			WWW www = req.GetAchievementSessionId(SolraLio.User.Id);
			Debug.Log(www.url);
		
			yield return www;
	
			// Both requests must return data without error. Any failure is logged, and working is
			// cleared below either way.
			if (www.error == null && www.data != null)
			{
	
				string session = req.ParseSession(www);
				req.SetUrl(SolraLio.Setting.BasePath, url);
				req.AddField("userId", SolraLio.User.Id);
				req.AddField("gameId", gameId);
				req.AddField("sessionId", session);
				req.AddField("achievementName", achievement);

				// Advance passes a counter field name and amount; Unlock passes null and 0, so it
				// posts only the achievement name.
				if(counter != null && count > 0)
				{
					req.AddField(counter, count);
				}
				
				WWW unlock = req.SessionlessSend();
				Debug.Log(unlock.url);
		
				yield return unlock;
					
				if (unlock.error == null && unlock.data != null)
				{
					JSON wrapper = JSON.Parse(unlock.data);
					
					Debug.Log(unlock.data);
					if(wrapper != null && wrapper.Success)
					{
						var data = wrapper.Result as System.Collections.IDictionary;
						var achieved = achievement;

						// The popup is chosen by the name the server returns in achvName, which
						// can differ from the name asked for.
						if (data != null && data.Contains("achvName"))
						{
							achieved = data["achvName"].ToString();
							
							// The whole result goes to page script inside a single-quoted string,
							// hence the escaping.
							Application.ExternalEval("mesa.Achievement.updateUI('"+ EscapeJsString(wrapper.Result.ToString()) +"')");

							OnAchievementUnlocked(achieved);

						}
						else
						{
							Debug.LogError("Strange achievement response: "+unlock.data);
						}
					}
				}
				else
				{
					Debug.LogError("Achievement fail: "+unlock.error);
				}
			}
			else
			{
				Debug.LogError("Achievement session fail: "+www.error);
			}
			working = false;
		}
		else
		{
			Debug.LogWarning("No achievements, not logged in");
		}
	}
	
	private static string EscapeJsString (string value)
	{
		if (value == null)
		{
			return "";
		}
		System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length + 16);
		foreach (char c in value)
		{
			switch (c)
			{
				case '\\': sb.Append("\\\\"); break;
				case '\'': sb.Append("\\'"); break;
				case '"': sb.Append("\\\""); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				default:
					if (c < 0x20 || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
					{
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					}
					else
					{
						sb.Append(c);
					}
					break;
			}
		}
		return sb.ToString();
	}
	
	public void AchievedPopup (int id)
	{
		int width = 100;
		int height = 154;
		
		// Nothing is drawn between popups; fadeColor's alpha fades the image in and out.
		if (showing != null)
		{
			GUI.color = fadeColor;
			
	    	Rect position = new Rect(0, 0, width, height);
	    	GUI.DrawTexture(position, showing.image);
    	}
	}
	
	public void OnGUI ()
	{
		window.Draw();
	}
	
	/// <summary>
	/// Runs only while a popup shows: it fades in, stays, fades out, then the next queued one has
	/// its turn.
	/// </summary>
	public void Update ()
	{
		timer -= Time.deltaTime;
		// Alpha is the lesser of a fade-in ramp and a fade-out ramp. With timer reset to 5.75, the
		// fade-in term is 0 at 5.75 and reaches 1 at 4.5, and the fade-out term is 0.5 at 0.25 and
		// 0 at 0.
		fadeColor = new Color(1, 1, 1, Mathf.Clamp01(Mathf.Min((ShowTime+FadeInTime+FadeOutTime - timer) * InvFadeInTime, timer * InvFadeOutTime)));
		if (timer <= 0)
		{
			CheckQueue();
		}
	}
	
	public void OnAchievementUnlocked(string achieved)
	{
		Debug.Log("Unlocked "+achieved);

		// Every popup with a matching name is queued, so one unlock can queue several popups or
		// none.
		foreach(Popup popup in popups)
		{
			if(popup.achievementName == achieved)
			{
				popupQueue.Enqueue(popup);
			}
		}
		// A popup already showing keeps its turn; Update shows the queued ones after it.
		if (!this.enabled)
		{
			CheckQueue();
		}
	}
	
	void CheckQueue ()
	{
		if (popupQueue.Count > 0)
		{
			// The window is moved 75 below its anchored spot and then slid back up to it, so each
			// popup rises into place.
			window.UpdatePosition();
			window.windowRect.y += 75;
			
			StartCoroutine(window.SlideTo(new Vector2(window.windowRect.x, window.windowRect.y-75), 100f));
			
			timer = ShowTime+FadeInTime+FadeOutTime;
			showing = popupQueue.Dequeue();
			window.Open();	
			this.enabled = true;
			
		}
		else
		{
			// With the queue empty, the window hides and Update stops until the next unlock.
			window.Close();
			this.enabled = false;
		}
	}
}
