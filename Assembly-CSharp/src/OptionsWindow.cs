/*
 * Runs an options panel that edits working copies of the audio, quality, resolution, fullscreen,
 * tip and Y-inversion settings against a saved snapshot. Each frame while the panel is open,
 * Update compares the copies with the snapshot to mark the panel changed and pushes volume and
 * quality edits live through ApplyOptions. Resolution and fullscreen change the screen only when
 * applied with changeScreen true. Save applies the values, snapshots them and writes PlayerPrefs;
 * Cancel restores the snapshot and reapplies it. TextureSequence separately cycles an array of
 * textures on a timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TextureSequence {
	
	/// <summary>
	/// Index into sequence; Advance wraps it to 0, so once the array is non-empty it stays below
	/// Length.
	/// </summary>
	private int i = 0;
	private bool animate = false;
	
	public Texture[] sequence;
	public float timePerFrame = 1.0f;
			
	public Texture Current {
		get {
			// Returns null rather than throwing when the index is past the end, as with an empty
			// array.
			if (i < this.sequence.Length) {
				return this.sequence[i];
			}
			return null;
		}
	}
	
	public void Advance () {
		this.i ++;
		if (i >= this.sequence.Length) {
			i = 0;
		}
	}
	
	public int Index { 
		get {return this.i;}
	}
	
	/// <summary>
	/// Meant for StartCoroutine. Each pass waits timePerFrame seconds and then advances, so a Stop
	/// during a wait still lets that one Advance happen before the loop ends.
	/// </summary>
	public IEnumerator Animate () {
		this.animate = true;
		while (this.animate) {
			yield return new WaitForSeconds(this.timePerFrame);
			this.Advance();
		}
	}
	
	public void Stop () {
		this.animate = false;
	}
	
	
}


public class OptionsWindow : MonoBehaviour
{
	
	private MuseWindow window = new MuseWindow(new Rect(0,0,840,480));

	public TextureSequence mouseAnimation;
	public Texture2D howToPlay;
	/*
	 * Internal data
	 */
	private int selectedQuality;
	private int resolutionX;
	private int resolutionY;
	private bool fullScreen;
	private float mainVolume;
	private float musicVolume;
	private bool tips;
	private bool invertY;
	
	/// <summary>
	/// Snapshot of the last loaded or saved values; Update compares the working copies against it
	/// and CancelOptions restores from it.
	/// </summary>
	private int originalQuality;
	private int originalX;
	private int originalY;
	private bool originalFull;
	private float originalMain ;
	private float originalMusic;
	private bool originalTips;
	private bool originalInvert;
	
	/// <summary>
	/// Compares the live screen with the working values, so ApplyOptions calls SetResolution only
	/// when something differs.
	/// </summary>
	public bool IsScreenChanged
	{
		get
		{
			return (Screen.width != resolutionX || Screen.height != resolutionY || Screen.fullScreen != fullScreen);
		}
	}
	
	GUIContent[] graphicsOptions;
	/*
	 * GUI data/methods
	 */
	private int selectedResolution;
	private bool changed = false;
	private DropDownData resolutions;
	private GUIContent[] resolutionOptions;
	private Rect dropdownRect;
	
	
	void Awake() {
		this.graphicsOptions = new GUIContent[3];
		this.graphicsOptions[0] = new GUIContent("low");
		this.graphicsOptions[1] = new GUIContent("mid");
		this.graphicsOptions[2] = new GUIContent("high");

		this.window.Function = this.Window;
		this.window.Vertical = MuseWindow.Position.Maximum;
		this.window.layering = MuseWindow.Depth.Default;
		this.window.Close();
		
		// Read before LoadOptions so the music manager's and the listener's volumes are the defaults
		// when no saved value exists.
		if (MusicManager.Instance != null) {
			this.musicVolume = MusicManager.Instance.volume;
		}
		this.mainVolume = AudioListener.volume;
		
		this.LoadOptions();
		
		int i, j;
		
		// resolution is based on the players screen
		this.originalX = this.resolutionX = Screen.width;
		this.originalY = this.resolutionY = Screen.height;

		this.originalFull = this.fullScreen = Screen.fullScreen;
	
	
		// set resolution options
		this.resolutionOptions = new GUIContent[Screen.resolutions.Length];
		for (i = 0; i < Screen.resolutions.Length; i ++) {
			this.resolutionOptions[i] = new GUIContent(Screen.resolutions[i].width + "x" + Screen.resolutions[i].height);
			// If the current screen size is listed, its index wins; otherwise selectedResolution
			// keeps what LoadOptions found, or 0.
			if (Screen.resolutions[i].width == this.resolutionX && Screen.resolutions[i].height == this.resolutionY) {
				this.selectedResolution = i;
				Debug.Log("real resolution " + this.selectedResolution );
			}
		}
	
	
		this.resolutions = new DropDownData(WinSettings.NextWinId, this.selectedResolution, false);
		// Provisional height only; Update recomputes the whole rect every frame while the panel is
		// open.
		this.dropdownRect.height = Mathf.Min(this.resolutionOptions.Length * 25, 100);
	}
	
	void Start () {
		// need to apply all the options load from prefs
		this.ApplyOptions(false);
	}

	
	void Window (int id) {
		// Drawn at native size at (10, 3) before the layout, so the layout controls draw over it.
		if (this.howToPlay) {
			Rect imageRect = new Rect(10, 3, this.howToPlay.width, this.howToPlay.height);
			GUI.DrawTexture(imageRect, this.howToPlay);
		}

		GUILayout.Label("Options", "OptionsTitle");
		
		GUILayout.Space(5);
				
		GUILayout.BeginHorizontal();
		GUILayout.Label("Music Volume", "OptionsLabel");
		this.musicVolume = GUILayout.HorizontalSlider(this.musicVolume, 0, 1.0f);
		GUILayout.EndHorizontal();
		
		GUILayout.Space(5);
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Master Volume", "OptionsLabel");
		this.mainVolume = GUILayout.HorizontalSlider(mainVolume, 0, 1.0f);
		GUILayout.EndHorizontal();
		
		GUILayout.Space(5);
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Graphics Quality", "OptionsLabel");
		this.selectedQuality = GUILayout.SelectionGrid(this.selectedQuality, this.graphicsOptions, 3, "OptionsSelect");
		GUILayout.EndHorizontal();
		
		GUILayout.Space(5);
		
		GUILayout.BeginHorizontal();
				
		GUILayout.Label("Resolution","OptionsLabel");
		this.resolutions = GUIExtension.DropDown(this.dropdownRect, this.resolutionOptions, this.resolutions, "ResolutionLabel", "OptionsDropdown", "verticalscrollbar");

		// The flag is cleared once read, so each pick is copied into selectedResolution only once.
		if (this.resolutions.changeSeleceted) { 
			Debug.Log ("changed");
			this.selectedResolution = this.resolutions.selected;
			this.resolutions.changeSeleceted = false;
		}

		GUILayout.Label("","OptionsDropdownButton");
		
		GUILayout.EndHorizontal();
		
		GUILayout.Space(5);
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Fullscreen","OptionsLabel");
		this.fullScreen = GUILayout.Toggle(this.fullScreen, "", GUILayout.ExpandWidth(false));
		GUILayout.EndHorizontal();

		GUILayout.Space(5);
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Show Popup Tips","OptionsLabel");
		this.tips = GUILayout.Toggle(this.tips, "", GUILayout.ExpandWidth(false));
		GUILayout.EndHorizontal();

		GUILayout.Space(5);
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Inverted Y Input","OptionsLabel");
		this.invertY = GUILayout.Toggle(this.invertY, "", GUILayout.ExpandWidth(false));
		GUILayout.EndHorizontal();


		GUILayout.FlexibleSpace();
		
		GUILayout.Space(5);
		
		GUILayout.BeginHorizontal();
		
		if (GUILayout.Button("Cancel", "OptionsButton")) {
			this.Close(false);
		}
		
		GUILayout.FlexibleSpace();
		
		// GUI.enabled is not restored afterwards, so Save is greyed out along with Apply until
		// changed becomes true.
		GUI.enabled = this.changed;
		if (GUILayout.Button("Apply", "OptionsButton")) {
			this.ApplyOptions(true);
		}
		
		GUILayout.FlexibleSpace();

		if (GUILayout.Button("Save","OptionsButton")) {
			this.Close(true);
		}
		
		GUILayout.FlexibleSpace();
		
		GUILayout.EndHorizontal();
		
		GUILayout.Space(5);
	}
	
	void OnGUI ()
	{
		GUI.skin = WinSettings.PrimarySkin;
		// A lower depth draws in front, so -100 places this GUI above scripts with a higher depth.
		GUI.depth = -100;
		
	
		//draw the window
		window.Draw();
		
		GUIStyle style = new GUIStyle("MenuBack");
		GUIContent content = new GUIContent("Back to Main Menu");
		
		Vector2 menuSize = style.CalcSize(content);
		
		if (this.window.IsOpen) {
			Rect menuRect = new Rect(5, 5, menuSize.x, menuSize.y);
			if (GUI.Button(menuRect, content, style)) {
				// With unsaved changes the player is asked first: Yes reaches Close(true) and
				// saves, and No reaches Close(false) and reverts.
				if (this.changed) {
					ModalConfirmation.Confirm("Apply unsaved changes?", "Yes", "No", new ModalConfirmation.ConfirmAction(this.OnConfirmed));
				} else {
					this.OnConfirmed(false);
				}
			}
		}
	}
	
	public void OnConfirmed (bool confirmed) {
		this.Close(confirmed);
		// SendMessage calls OpenMainMenu on the components of this same GameObject.
		this.SendMessage("OpenMainMenu");
	}
	
	public void Open () {
		this.window.Open();
	}
	
	public void Close (bool save) {
		
		// Does nothing when the panel is already closed.
		if (this.window.IsOpen) {
			Menu.Instance.Open();
			
			// Both branches apply with changeScreen true. Save applies the working values, while
			// Cancel first restores the snapshot so that the live screen, volume and quality
			// revert.
			if (save) {
				this.ApplyOptions(true);
				this.SaveOptions();
			} else {
				this.CancelOptions();
				this.ApplyOptions(true);
			}
			
			this.window.Close();
		}
	}
	
	public void Update () {
		if (this.window.IsOpen) {
			this.window.UpdatePosition();
			
			// The working size always follows the selected dropdown entry, even before Apply.
			Resolution r = Screen.resolutions[this.selectedResolution];
			resolutionX = r.width;
			resolutionY = r.height;
			
			// Resolution, fullscreen, tips and inverted Y changes only mark the panel changed; they
			// take effect on Apply or Save.
			if (this.resolutionX != this.originalX || this.resolutionY != this.originalY || this.fullScreen != this.originalFull || this.tips != this.originalTips || this.invertY != this.originalInvert) {
				this.changed = true;
			}
			// (level-1)/2 maps the live quality level back to an index, so level 3 gives 1. Once
			// ApplyOptions has matched the live values this stops firing, but changed stays true
			// until Save, Cancel or Load.
			if ((MusicManager.Instance != null && this.musicVolume != MusicManager.Instance.volume) || AudioListener.volume != this.mainVolume || this.selectedQuality != ((int)QualitySettings.currentLevel-1)/2) {
				this.changed = true;
				this.ApplyOptions(false);
			}
			
			// For a 768-pixel screen, the list starts at 586 and is at most 768-586-30 = 152
			// pixels tall, or 20 per entry if that is less.
			this.dropdownRect.y = Screen.height - 182;
			this.dropdownRect.height = Mathf.Min(Screen.height - this.dropdownRect.y - 30, this.resolutionOptions.Length * 20);
		}
	}
	
	public void ApplyOptions (bool changeScreen) {
		// Index n maps to level n*2+1, so 0, 1 and 2 become levels 1, 3 and 5.
		QualitySettings.currentLevel = (QualityLevel)(this.selectedQuality*2 + 1);
		Resolution r = Screen.resolutions[this.selectedResolution];
		resolutionX = r.width;
		resolutionY = r.height;
		if (changeScreen && this.IsScreenChanged) {
			Screen.SetResolution(resolutionX, resolutionY, fullScreen);
		}
		
		if (MusicManager.Instance) {
			MusicManager.Instance.MusicVolume = this.musicVolume;			
		}
		
		AudioListener.volume = this.mainVolume;

		// The last entry matching both width and height wins, so a size listed several times
		// selects its final entry.
		for (int i = 0; i < Screen.resolutions.Length; i ++) {
			if (Screen.resolutions[i].width == this.resolutionX && Screen.resolutions[i].height == this.resolutionY) {
				this.selectedResolution = i;
				Debug.Log("Selected " + this.selectedResolution);
			}
		}

	}
	
	public void CancelOptions () {
		// Update sets changed again on the next frame if any working value still differs from the
		// live ones.
		this.changed = false;
		
		
		Debug.Log ("CancelOptions");
		this.selectedQuality = this.originalQuality;
		this.resolutionX = this.originalX;
		this.resolutionY = this.originalY;
		this.fullScreen = this.originalFull;
		this.mainVolume = this.originalMain;
		this.musicVolume = this.originalMusic;
		this.tips = this.originalTips;
		this.invertY = this.originalInvert;
		
		for (int i = 0; i < Screen.resolutions.Length; i ++) {
			if (Screen.resolutions[i].width == this.resolutionX && Screen.resolutions[i].height == this.resolutionY) {
				this.selectedResolution = i;
			}
		}
	}
	
	public void LoadOptions ()
	{
		this.changed = false;
		
		Debug.Log ("LoadOptions");
		// A missing key falls back to the current field value, except tips, which defaults on, and
		// invertY, which defaults off.
		mainVolume = PlayerPrefs.GetFloat("MainVolume", this.mainVolume);
		musicVolume = PlayerPrefs.GetFloat("MusicVolume", this.musicVolume);
		resolutionX = PlayerPrefs.GetInt("ResolutionX", this.resolutionX);
		resolutionY = PlayerPrefs.GetInt("ResolutionY", this.resolutionY);
		fullScreen = PlayerPrefs.GetInt("FullScreen", this.fullScreen?1:0) > 0;
		tips = PlayerPrefs.GetInt("HelpShowTips", 1) > 0;
		invertY = PlayerPrefs.GetInt("InvertY", 0) > 0;
		selectedQuality = PlayerPrefs.GetInt("GraphicsQuality", this.selectedQuality);
		
		// The snapshot now equals the loaded values, so nothing counts as changed.
		this.originalQuality = this.selectedQuality;
		this.originalX = this.resolutionX;
		this.originalY = this.resolutionY;
		this.originalFull = this.fullScreen;
		this.originalMain = this.mainVolume;
		this.originalMusic = this.musicVolume;
		this.originalTips = this.tips;
		this.originalInvert = this.invertY;
		
		
		for (int i = 0; i < Screen.resolutions.Length; i ++) {
			if (Screen.resolutions[i].width == resolutionX && Screen.resolutions[i].height == resolutionY) {
				this.selectedResolution = i;
			}
		}
	}
	public void SaveOptions () {
	
		Debug.Log ("SaveOptions");
		this.changed = false;
		
		// Moving the snapshot to the working values stops Update from marking the panel changed
		// again.
		this.originalQuality = this.selectedQuality;
		this.originalX = this.resolutionX;
		this.originalY = this.resolutionY;
		this.originalFull = this.fullScreen;
		this.originalMain = this.mainVolume;
		this.originalMusic = this.musicVolume;
		this.originalTips = this.tips;
		this.originalInvert = this.invertY;
		
		// The keys match those LoadOptions reads; InvertY is also read by MouseLook in Start.
		PlayerPrefs.SetFloat("MainVolume", this.mainVolume);
		PlayerPrefs.SetFloat("MusicVolume", this.musicVolume);
		PlayerPrefs.SetInt("ResolutionX", this.resolutionX);
		PlayerPrefs.SetInt("ResolutionY", this.resolutionY);
		PlayerPrefs.SetInt("FullScreen", (this.fullScreen?1:0));
		
		PlayerPrefs.SetInt("HelpShowTips", (this.tips?1:0));
		
		PlayerPrefs.SetInt("InvertY", (this.invertY?1:0));
		PlayerPrefs.SetInt("GraphicsQuality", this.selectedQuality);

	}
	
}
