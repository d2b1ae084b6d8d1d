/*
 * Shows one modal question at a time through a single scene instance. The static Confirm or Alert
 * call forwards to that instance, which stores the texts and callback, picks the two-button or
 * one-button layout, enables itself and fades the window in. While the window is open, Update
 * refreshes the cached styles and stretches the window over the whole screen, and OnGUI draws it.
 * A button click passes true or false to the callback. Close then clears the callback, fades out
 * and, a quarter second later, disables the component unless the window reports open again.
 */
using UnityEngine;

public class ModalConfirmation : MonoBehaviour
{
	/// <summary>
	/// Receives true for the yes button and false for the no button; an alert only ever passes
	/// true.
	/// </summary>
	public delegate void ConfirmAction (bool confirmed);
	
	/// <summary>
	/// Set by whichever instance ran Awake last. The static Confirm and Alert call through it, so
	/// calling them before any Awake throws a NullReferenceException.
	/// </summary>
	private static ModalConfirmation Instance;

	
	public string buttonStyle;
	public string textStyle;
	public string windowStyle;
	public Rect confirmRect;
	
	private MuseWindow window;
	private ConfirmAction currentAction;
	private string currentQ;
	private string currentY;
	private string currentN;
	
	
	private float startFade = 0.0f;
	private float fade = 0.0f;
	private float originalFade = 0.0f;
	private float targetFade;

	private GUIStyle styleText;
	private GUIStyle styleButton;
	
	private void Awake ()
	{
		Instance = this;
		
		this.window = new MuseWindow(this.confirmRect);
		this.window.Function = ConfirmWindow;
		this.window.layering = MuseWindow.Depth.Front;
		// Starts closed and disabled, so Update and OnGUI do not run until Open enables the
		// component.
		this.window.Close();
		
		this.enabled = false;
	}
	
	
	private void Update ()
	{
		if (this.window.IsOpen) {
			
			//styles
			if (styleText == null || styleText.name != this.textStyle) {
				// A style is reloaded only when nothing is cached or the configured style name has
				// changed. If the skin yields nothing, GUIStyle.none is stored so the cache is
				// never left null.
				if (WinSettings.PrimarySkin != null) {
					styleText = WinSettings.PrimarySkin.GetStyle(this.textStyle);
				}
				if(styleText == null) {
					styleText = GUIStyle.none;
				}
			}
			if (styleButton == null || styleButton.name != this.buttonStyle) {
				if (WinSettings.PrimarySkin != null) {
					styleButton = WinSettings.PrimarySkin.GetStyle(this.buttonStyle);
				}
				if(styleButton == null) {
					styleButton = GUIStyle.none;
				}
			}
			
			//position
			window.windowRect.width = Screen.width;
			window.windowRect.height = Screen.height;
			
			//update position
			window.UpdatePosition();
		}
	}
	
	
	private void OnGUI ()
	{
		if (WinSettings.PrimarySkin != null) {
			GUI.skin = WinSettings.PrimarySkin;
		}

		
		//draw the window
		window.Draw();
	}
	
	
	private void ConfirmWindow (int i)
	{
		// Flexible space on all four sides centres the box; the inner horizontal group is fixed to
		// the confirmRect width and the vertical group to its height.
		GUILayout.FlexibleSpace();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();

		GUILayout.BeginHorizontal(GUILayout.Width(confirmRect.width));	

		GUILayout.BeginVertical(windowStyle, GUILayout.Height(confirmRect.height));	
		
		GUILayout.FlexibleSpace();

			GUILayout.Label(currentQ, textStyle);

		GUILayout.FlexibleSpace();

			// Buttons
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
				if (GUILayout.Button(currentY, buttonStyle)) {
					// Close sets currentAction to null, so a later click during the fade-out does
					// nothing and the callback fires at most once per question.
					if (currentAction != null) {
						currentAction(true);
						this.OnConfirm();
					}
				}
				GUILayout.FlexibleSpace();
				if (GUILayout.Button(currentN, buttonStyle)) {
					if (currentAction != null) {
						currentAction(false);
						this.OnCancel();
					}
				}
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		
		GUILayout.FlexibleSpace();

		GUILayout.EndVertical();
		
		GUILayout.FlexibleSpace();
		
		GUILayout.EndHorizontal();

		GUILayout.FlexibleSpace();

		GUILayout.EndHorizontal();
		
		GUILayout.FlexibleSpace();


	}
	
	
	private void AlertWindow (int i) {
		GUILayout.FlexibleSpace();

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		
		GUILayout.BeginHorizontal(GUILayout.Width(confirmRect.width));	
		
		GUILayout.BeginVertical(windowStyle, GUILayout.Height(confirmRect.height));	
		
		GUILayout.FlexibleSpace();

			GUILayout.Label(currentQ, textStyle);

		GUILayout.FlexibleSpace();

			// Buttons
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
				if (GUILayout.Button(currentY, buttonStyle)) {
					if (currentAction != null) {
						currentAction(true);
						this.OnConfirm();
					}
				}
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		
		GUILayout.FlexibleSpace();

		GUILayout.EndVertical();
		
		GUILayout.FlexibleSpace();
		
		GUILayout.EndHorizontal();
		
		GUILayout.FlexibleSpace();

		GUILayout.EndHorizontal();
		
		GUILayout.FlexibleSpace();
	}
	
	
	private void DoConfirm (string question, string yes, string no, ConfirmAction action)
	{
		if (action == null)
		{
			Debug.LogError("DoConfirm requires a non-null action");
			return;
		}
		// A request that arrives while a dialog is open is dropped, not queued, so the shown
		// question and its callback stay untouched.
		if (!this.window.IsOpen)
		{
			this.window.Function = ConfirmWindow;
			this.currentQ = question;
			this.currentY = yes;
			this.currentN = no;
			this.currentAction = action;
			if (this.currentAction != null) this.Open();
		}
	}
	
	private void DoAlert (string question, string yes, ConfirmAction action)
	{
		if (action == null)
		{
			Debug.LogError("DoAlert requires a non-null action");
			return;
		}
		if (!this.window.IsOpen)
		{
			this.window.Function = AlertWindow;
			this.currentQ = question;
			this.currentY = yes;
			// An alert draws only the yes button, so the no text is blanked.
			this.currentN = "";
			this.currentAction = action;
			if (this.currentAction != null) this.Open();
		}
	}
	
	
	public void Open ()
	{
		this.enabled = true;
		this.window.Open();
		this.StartCoroutine(this.window.FadeIn(4f));
	}
	
	public void Close ()
	{
		this.currentAction = null;
		this.StartCoroutine(this.window.FadeOut(4f));
		// Disable runs after 0.25 seconds and keeps the component enabled if the window reports
		// open by then, as when a new question arrived in the meantime.
		this.Invoke("Disable", 0.25f);
	}
	
	private void Disable ()
	{
		if (!this.window.IsOpen) {
			this.enabled = false;
		}
	}
	
	public static void Confirm (string question, string yes, string no, ConfirmAction action)
	{
		Instance.DoConfirm(question, yes, no, action);
	}
	
	public static void Alert (string alert, string button, ConfirmAction action)
	{
		Instance.DoAlert(alert, button, action);
	}
	
	
	
	private void OnConfirm () 
	{
		this.Close();
	}
	
	private void OnCancel () 
	{
		this.Close();
	}
	
}
