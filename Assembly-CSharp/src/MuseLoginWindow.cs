/*
 * Draws a full-screen login and serial-registration window with Unity's immediate-mode GUI, and
 * runs login, serial activation and serial-reminder requests through AccountManager as coroutines.
 * Awake sets up the window and either starts an auto-login from stored credentials, takes the demo
 * path, or closes the window. Each frame, OnGUI draws either the window or a small status strip in
 * the top-right corner. Buttons in the window start coroutines that set the shared loggingIn busy
 * flag, wait for the WWW response, parse it as JSON, update the status text and announce results
 * through SendMessage. The static properties read the state of the most recently awakened
 * instance, and the username, encrypted password and serial code are kept in PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

using MelbeTix;

public class MuseLoginWindow : MonoBehaviour
{
    public enum RegistrationStage { Serial, Account, Reminder };

	/// <summary>
	/// Set by DoLogin when the login response comes back null or empty, and cleared at the start of
	/// every login attempt.
	/// </summary>
	bool _cannotConnect = false,
		 _offlineLogin = false;

	public static bool CannotConnect
	{
		// Also true when no instance exists yet, so callers that run before any Awake see the
		// offline state.
		get { return _instance == null || _instance._cannotConnect; }
	}

	public static bool OfflineLogin
	{
		// True only when the last login got no response and the account manager still reports a
		// logged-in user.
		get { return CannotConnect && LoggedIn; }
	}

	public static bool LoggedIn
	{
		// Reads false while any request coroutine is running, because activation and reminder
		// requests also set loggingIn.
		get { return AccountManager.IsUserLoggedIn() && !MuseLoginWindow.LoggingIn; }
	}
	
	public static bool LoggingIn
	{
		// loggingIn is the busy flag for all three coroutines, so this is also true during
		// activation and reminder requests.
		get {  return _instance != null && _instance.loggingIn; }
	}

	public static bool IsOpen
	{
		get { return _instance != null && _instance.loginWindow.IsOpen; }
	}
	
    public bool showLoginButton;
	public string gameName;
    public GUISkin assignSkin;

	/// <summary>
	/// Each Awake overwrites this field, so the static properties always refer to the last instance
	/// that woke.
	/// </summary>
	static MuseLoginWindow _instance;
	public static MuseLoginWindow Instance
	{
		get { return _instance; }
	}

    bool lastLoginFailed = false;
    bool loggingIn = false;

    /// <summary>
    /// Only the width and height of this rect are fixed; OnGUI recomputes x every frame so the
    /// strip stays right-aligned when the screen size changes.
    /// </summary>
    Rect userDataRect = new Rect(0,0,400,40);
    /// <summary>
    /// The 420x320 rect is replaced by a full-screen rect in Awake before the window is first
    /// drawn.
    /// </summary>
    MuseWindow loginWindow = new MuseWindow(new Rect(0,0,420,320));

    string username = "";
    string password = "";
    string error;

	string status;
	public RegistrationStage regStage = RegistrationStage.Serial;
    bool registerExistingAccount = false;
    string password2 = "";
    string serial = "";

    string reminderAddress = "";

    /// <summary>
    /// Static so it survives across instances: only the first Awake of the run reads the stored
    /// serial and tries auto-login, and every later Awake just closes the window.
    /// </summary>
    static bool initialAwake = true;

    private void Awake()
    {
        _instance = this;
        // Sizes the window to the full screen, matching the screen-sized area that LoginPopup lays
        // out inside it.
        loginWindow.windowRect = new Rect(0, 0, Screen.width, Screen.height);
        loginWindow.Vertical = MuseWindow.Position.Center;
        loginWindow.Horizontal = MuseWindow.Position.Center;
        loginWindow.Function = LoginPopup;
        loginWindow.layering = MuseWindow.Depth.Front;

        // With networking disabled the component switches itself off before any login path runs,
        // and Unity stops calling OnGUI on a disabled component.
        if (!DistributionConfig.NetworkEnabled) { enabled = false; return; }
        if (!MideRex.IsStandalone) { enabled = false; loginWindow.Close(); }
        else if (initialAwake)
        {
            if (DistributionConfig.SerialRegistrationEnabled)
            {
                // A stored serial means activation already succeeded once, so registration resumes
                // at the Account stage in existing-account mode.
                serial = PlayerPrefs.GetString("SerialCode", "");
                if (serial.Length > 0)
                {
                    regStage = RegistrationStage.Account;
                    registerExistingAccount = true;
                }

                // The demo path clears the serial held in memory, drops saved login state and
                // session through Logout, then closes the window.
                if (MideRex.PlayDemo)
                {
                    // We got back to the "play demo" branch for some reason.  Clear any login info and let them play the demo
                    serial = "";
                    Logout();
                    // Must follow Logout, because Logout reopens the window.
                    loginWindow.Close();
                    SendMessage("PlayDemoVersion", SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    TryAutoLogin();
                }
            }
            else
            {
                TryAutoLogin();
            }
        }
        else
        {
            loginWindow.Close();
        }

        initialAwake = false;
    }

 
    public void Login(string user, string pass)
    {
        // Passes false as the initial flag, the same value the Login button passes.
        StartCoroutine(DoLogin(user, pass, false));
    }

    public void Logout()
    {
		Logout("");
    }
	
	/// <summary>
	/// Overwrites the saved password with the encrypted empty string, reopens the window,
	/// invalidates the session, stores errorMsg in error and sends OnLogout to this GameObject.
	/// </summary>
	public void Logout(string errorMsg)
	{
        SavePassword("");
        loginWindow.Open();
        lastLoginFailed = true;
        AccountManager.InvalidateSession();
		error = errorMsg;
        SendMessage("OnLogout", SendMessageOptions.DontRequireReceiver);
	}

    /// <summary>
    /// Draws the login window while it is open. Otherwise, when showLoginButton is set, it draws
    /// the corner strip.
    /// </summary>
    void OnGUI()
    {
        GUI.skin = assignSkin;

        if (loginWindow.IsOpen)
        {
            loginWindow.Draw();
        }
        else
        {
            if (showLoginButton)
            {
                userDataRect.x = Screen.width - userDataRect.width;

                GUILayout.BeginArea(userDataRect);
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();

				// Branch order matters: a failed connection wins over a running request. After a
				// failed connection with a cached user, the strip reads "Welcome, <name>
				// (offline)".
				if (CannotConnect) {
					if (AccountManager.IsUserLoggedIn())
					{
						GUILayout.Label("Welcome, " + SolraLio.User.Name + " (offline)", "LoginWelcome");
					} else {
						GUILayout.Label("Offline", "LoginWelcome");
					}
				} else if (loggingIn) {
					GUILayout.Label("Logging in to Brightleaf...", "LoginWelcome");
				} else if (AccountManager.IsUserLoggedIn()) {
                    GUILayout.Label("Welcome, " + SolraLio.User.Name, "LoginWelcome");
					
					// The logout widget is drawn only when running inside the editor.
					if (Application.isEditor)
					{
	                    if (GUILayout.Button("", "MuseLogoutWidget"))
	                    {
							Logout();
	                    }
					}
                } else {
                    GUILayout.Label("Welcome, Guest", "LoginWelcome");
                    if (GUILayout.Button("", "MuseWidget"))
                    {
                        loginWindow.Open();
                    }
                }

                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            }
        }
    }

	/// <summary>
	/// First registration stage: the user enters a serial code, then picks between creating a new
	/// account and signing in with an existing one. Either choice moves to the Account stage.
	/// </summary>
	void SerialCodeBlock()
	{
	    GUILayout.Label("Enter your Serial Code", "LoginHeaders");
	    GUILayout.Space(10);
	    GUILayout.Label("Please enter your serial code and register a username and password (or login with your existing account).", "WelcomeText");
	    GUILayout.Space(20);

        GUILayout.BeginHorizontal(GUILayout.Width(340));
        GUILayout.Label("Serial Code", "LoginHeaders");
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("I forgot this", "ForgotText"))
        {
            regStage = RegistrationStage.Reminder;
        }
        GUILayout.EndHorizontal();

        // Accepts up to 200 characters, the same limit every text field in this class uses.
        serial = GUILayout.TextField(serial, 200, "LoginTextBox", GUILayout.Width(340), GUILayout.MinHeight(40f));

        GUILayout.Space(20);
		
        // Disables both account buttons below until a serial has been typed, and is reset to true
        // before the demo section.
        GUI.enabled = (serial.Length > 0);
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
        if (GUILayout.Button("Create a username & password", "GreenButton", GUILayout.ExpandWidth(false)))
        {
            registerExistingAccount = false;
            regStage = RegistrationStage.Account;
        }
		GUILayout.EndHorizontal();
		
        GUILayout.Space(20);

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
        if (GUILayout.Button("I already have a\n Brightleaf account", "GrayButton"))
        {
            registerExistingAccount = true;
            regStage = RegistrationStage.Account;
        }
        GUILayout.EndHorizontal();

        GUI.enabled = true;
		GUILayout.FlexibleSpace();
	
		if (DistributionConfig.StandaloneDemoEnabled)
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();

	        // The demo button is disabled while a request is running.
	        GUI.enabled = !loggingIn;
	        if (GUILayout.Button("No thanks, I'll play the DEMO version", "GrayButton"))
	        {
                Logout();
                loginWindow.Close();
                SendMessage("PlayDemoVersion", SendMessageOptions.DontRequireReceiver);
	        }
			
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
	}
	
	/// <summary>
	/// Second registration stage. In existing-account mode it shows one 320-wide password field; in
	/// new-account mode it shows two 150-wide fields side by side, the second labelled "again".
	/// </summary>
	void UnlockAccountBlock()
	{
		int phWidth = 320;
		
		if (registerExistingAccount)
		{
			GUILayout.Label("Login with your Brightleaf account", "LoginHeaders");
		} else {
			phWidth = 150;
			GUILayout.Label("Create an account", "LoginHeaders");
		}

		GUILayout.Label("Your account is used to conveniently manage and", "WelcomeText");

		GUILayout.BeginHorizontal();
            GUILayout.Label("track your purchased games from ", "WelcomeText");
			if (GUILayout.Button("brightleaf.example", "WelcomeLink"))
			{
				Application.OpenURL(SolraLio.Setting.BasePath);
			}
		GUILayout.EndHorizontal();

        GUILayout.Space(20);
        GUILayout.Label("Username", "LoginHeaders");
        username = GUILayout.TextField(username, 200, "LoginTextBox", 
										GUILayout.Width(320), GUILayout.MinHeight(40f));
        GUILayout.Space(20);
        GUILayout.BeginHorizontal();
		
		GUILayout.BeginVertical();
        GUILayout.BeginHorizontal();
        GUILayout.Label("Password", "LoginHeaders");
        if (registerExistingAccount && GUILayout.Button("Forget your password?", "ForgotText"))
        {
			Application.OpenURL(SolraLio.Setting.BasePath);
        }
        GUILayout.EndHorizontal();
		password = GUILayout.PasswordField(password, '*', 200, "LoginTextBox", 
										GUILayout.Width(phWidth), GUILayout.MinHeight(40f));
		GUILayout.EndVertical();
		
		GUILayout.Space(20);

		if (!registerExistingAccount)
		{
			GUILayout.BeginVertical();
	        GUILayout.BeginHorizontal();
	        GUILayout.Label("again", "LoginHeaders");
	        GUILayout.EndHorizontal();
			password2 = GUILayout.PasswordField(password2, '*', 200, "LoginTextBox", 
											GUILayout.Width(phWidth), GUILayout.MinHeight(40f));
			GUILayout.EndVertical();
		}
		
        GUILayout.EndHorizontal();

		GUILayout.Space(20);
        GUILayout.BeginHorizontal();
            if (GUILayout.Button("Back", "GrayButton"))
            {
                status = "";
                regStage = RegistrationStage.Serial;
            }
            GUILayout.FlexibleSpace();
    		
            // Finish is enabled only when EnableActivation holds. The field values at the moment
            // of the click are passed to DoActivation.
            GUI.enabled = EnableActivation;
            if (GUILayout.Button("Finish", "LoginButton", GUILayout.ExpandWidth(false)))
            {
                StartCoroutine(DoActivation(serial, username, password, password2, registerExistingAccount));
            }

        GUILayout.EndHorizontal();
        GUI.enabled = true;
	}
	
	/// <summary>
	/// Plain login form drawn when serial registration is disabled. It reads a key press as a
	/// submit before any text field is drawn.
	/// </summary>
	void LoginBlock()
	{
		GUILayout.Label("", "LoginToMuse");
		GUILayout.BeginHorizontal();
        	GUILayout.Space(20);
		    GUILayout.BeginVertical();
		        GUILayout.Label("Please enter your brightleaf.example username and password to activate your copy of " + gameName + ".", "WelcomeText");
		    GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		GUILayout.Space(20);

        GUI.enabled = !loggingIn;
        if (Event.current.type == EventType.KeyDown)
        {
            // The listed key codes and characters all count as a submit key.
            if (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter ||
                Event.current.character == '\n' || Event.current.character == '\r' ||
                Event.current.character == (char) 3)
            {
                // A submit with an empty field is still consumed by Use below, but it starts no
                // request.
                if (!loggingIn && username != "" && password != "")
                {
                   StartCoroutine(DoLogin(username, password, false));
                }
                Event.current.Use();
            }
        }

        GUILayout.Label("Username", "LoginHeaders");
        username = GUILayout.TextField(username, 200, "LoginTextBox", 
										GUILayout.Width(320), GUILayout.MinHeight(40f));

        GUILayout.Space(20);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Password", "LoginHeaders");
        if (GUILayout.Button("Forget your password?", "ForgotText"))
        {
			Application.OpenURL(SolraLio.Setting.BasePath);
        }
        GUILayout.EndHorizontal();
		password = GUILayout.PasswordField(password, '*', 200, "LoginTextBox", 
										GUILayout.Width(320), GUILayout.MinHeight(40f));

        GUILayout.Space(20);
        GUILayout.BeginHorizontal();

        GUI.enabled = !loggingIn;
        if (GUILayout.Button("Quit", "QuitButton"))
        {
            Application.Quit();
        }

        GUILayout.FlexibleSpace();

        // Same condition as the keyboard submit path, so the button and the Enter key behave
        // alike.
        GUI.enabled = (!loggingIn && username != "" && password != "");
        if (GUILayout.Button("Login", "LoginButton"))
        {
            StartCoroutine(DoLogin(username, password, false));
        }
        GUILayout.EndHorizontal();

        GUILayout.FlexibleSpace();

		if (DistributionConfig.StandaloneDemoEnabled)
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
	        GUI.enabled = !loggingIn;
	        if (GUILayout.Button("Play Demo", "QuitButton"))
	        {
	            Logout();
	            loginWindow.Close();
	            SendMessage("PlayDemoVersion", SendMessageOptions.DontRequireReceiver);
	        }
			
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}

        GUI.enabled = true;
	
	}
	
	/// <summary>
	/// Reminder stage: asks for the purchase e-mail and starts DoSendReminder.
	/// </summary>
	void ForgotSerialCodeBlock()
	{
        GUILayout.Label("Forgot your Serial Code?", "LoginHeaders");
        GUILayout.Space(20);
        GUILayout.Label("Enter the e-mail address you used to purchase " + gameName + ".  Your serial code will be re-sent to that address.", "WelcomeText");
        GUILayout.Space(20);
		
        GUILayout.Label("E-Mail", "LoginHeaders");
        reminderAddress = GUILayout.TextField(reminderAddress, 200, "LoginTextBox", 
											GUILayout.Width(320), GUILayout.MinHeight(40f));

        GUILayout.Space(20);
        GUILayout.BeginHorizontal();
        GUI.enabled = !loggingIn;
        if (GUILayout.Button("Back", "GrayButton"))
        {
            status = "";
            regStage = RegistrationStage.Serial;
            reminderAddress = "";
        }
        GUILayout.FlexibleSpace();

        // The only check on the address is that it is not empty.
        GUI.enabled = (!loggingIn && reminderAddress.Length > 0);
        if (GUILayout.Button("Send Reminder", "GreenButton", GUILayout.ExpandWidth(false)))
        {
            StartCoroutine(DoSendReminder(reminderAddress));
        }

        GUILayout.EndHorizontal();
		
	}

	/// <summary>
	/// Example: in new-account mode, with serial "X", username "a", password "abcd" and password2
	/// empty, this is false until the second field is filled. In existing-account mode password2 is
	/// ignored. Matching and length are checked later in DoActivation.
	/// </summary>
	bool EnableActivation
	{
		get { return !loggingIn && serial.Length > 0 && username.Length > 0 && password.Length > 0 && (registerExistingAccount || password2.Length > 0); }
	}

    /// <summary>
    /// Window callback set in Awake. Flexible spaces on each side centre a 320-wide column
    /// horizontally, and flexible spaces above and below centre it vertically. The status line is
    /// drawn under whichever block the stage selects.
    /// </summary>
    void LoginPopup(int id)
    {
        Rect rect = new Rect(0, 0, Screen.width, Screen.height);
        GUILayout.BeginArea(rect, "", "LoginWindow");

            GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.Label("", "MuseWidget");
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal(GUILayout.Width(320));

                    GUILayout.BeginVertical(GUILayout.Width(320));
                        GUILayout.FlexibleSpace();

						// Without serial registration only LoginBlock is shown, and regStage has
						// no effect.
						if (DistributionConfig.SerialRegistrationEnabled)
						{
							switch (regStage)
							{
							case RegistrationStage.Serial:
									SerialCodeBlock();
									break;
							case RegistrationStage.Account:
									UnlockAccountBlock();
									break;
							case RegistrationStage.Reminder:
									ForgotSerialCodeBlock();
									break;
							}
						}
						else
						{
							LoginBlock();
						}

                        GUILayout.Space(20);

                        GUILayout.Label(status, "StatusText", GUILayout.Width(320));

                        GUILayout.FlexibleSpace();
                        GUILayout.Space(20);
                        GUILayout.BeginHorizontal();
                            GUILayout.FlexibleSpace();
                            GUILayout.Label("", "PoweredByMuse");
                            GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();

                        GUILayout.FlexibleSpace();
                    GUILayout.EndVertical();

                GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

        GUILayout.EndArea();
    }

    /// <summary>
    /// Pre-fills the username field even when no password is saved. A login starts only when both
    /// the stored username and the decrypted password are non-empty.
    /// </summary>
    void TryAutoLogin()
    {
        string _username, _password;
        string un = PlayerPrefs.GetString("MuseUsername");
        username = un;
        _username = un;
        _password = GetSavedPassword();

        if (_username != "" && _password != "")
        {
            StartCoroutine(DoLogin(_username, _password, true));
        }
    }

    /// <summary>
    /// Requests a resend of the serial code and shows either the success text or the server's error
    /// message. loggingIn is cleared whichever way the request ends.
    /// </summary>
    IEnumerator DoSendReminder(string email)
    {
        loggingIn = true;
        WWW www = AccountManager.ResendSerialNumber(email);
        status = "Re-sending your serial code...";
        yield return www;

        if (www.error == null && www.data != null)
        {
		    JSON json = JSON.Parse(www.data);
            if (json.Success)
            {
                status = "Your serial code has been sent to " + email;
            }
            else
            {
                status = json.ErrorMessage;
            }
        }
        loggingIn = false;
    }

    /// <summary>
    /// Checks passwords locally, then activates the serial. Existing accounts skip the check, while
    /// new accounts need matching passwords of at least 4 characters: "abc"/"abc" is rejected and
    /// "abcd"/"abcd" proceeds.
    /// </summary>
    IEnumerator DoActivation(string serial, string user, string pass1, string pass2, bool exists)
    {
        loggingIn = true;
        lastLoginFailed = false;
        if (exists || (pass1 == pass2 && pass1.Length >= 4))
        {
            WWW www = null;

            status = "Activating your game...";
           
            // Existing accounts use the three-argument overload, and new accounts also send the
            // confirmation password.
            if (exists)
            {
                www = AccountManager.ActivateSerialCode(serial, user, pass1);
            }
            else
            {
                www = AccountManager.ActivateSerialCode(serial, user, pass1, pass2);
            }

            yield return www;

            loggingIn = false;

            Debug.Log(www.data);

            if (www.data != null && www.error == null)
            {
                JSON json = JSON.Parse(www.data);

                // On success the serial is stored, so a later first Awake starts at the Account
                // stage, and a normal login runs with the same credentials, setting loggingIn
                // again.
                if (json.Success)
                {
                    PlayerPrefs.SetString("SerialCode", serial);
                    StartCoroutine(DoLogin(user, pass1, false));
                }
                else
                {
                    // Matches known server messages exactly, except that the uniqueness message is
                    // matched by its prefix. "Invalid user info" is worded differently for
                    // existing and new accounts, and any other message is shown as sent.
                    if (json.ErrorMessage == "Invalid user info")
                    {
                        if (exists)
                        {
                            status = "Username and password combination not found.";
                        }
                        else
                        {
                            status = "'" + username + "' is in use; please select another username.";
                        }
                    }
                    else if (json.ErrorMessage == "The serial code is not found!")
                    {
                        status = "'" + serial + "' is not a valid serial code";
                    }
                    else if (json.ErrorMessage.StartsWith("Username or Email is not unique"))
                    {
                        status = "That username is already taken; please choose another.";
                    }
                    else
                    {
                        status = json.ErrorMessage;
                    }
                    lastLoginFailed = true;
                }
            }
        }
        else
        {
            lastLoginFailed = true;
            loggingIn = false;
            status = "Passwords must match, and be at least 4 characters long.";
        }
    }

    /// <summary>
    /// Clears the flags, sends the login and waits for the response. It then takes one of three
    /// outcomes: no response, a success as judged by AccountManager.IsLoginSuccess, or a failure.
    /// </summary>
    IEnumerator DoLogin(string user, string pass, bool initial)
    {
        lastLoginFailed = false;
        loggingIn = true;
		_cannotConnect = false;
		_offlineLogin = false;

        WWW www = AccountManager.Login(user, pass);
        Debug.Log(www.url);
        yield return www;

        JSON json = JSON.Parse(www.data);

        loggingIn = false;

        if (www.data == null || www.data == "")
        {
			_cannotConnect = true;
			error = "Cannot connect to Brightleaf";
            // With no connection, the result depends on whether AccountManager.OfflineLogin
            // returns true, and the matching success or failure message is sent.
            if (AccountManager.OfflineLogin()) 
			{
                SendMessage("OnLoginSuccess", SendMessageOptions.DontRequireReceiver);
			}  else {
                SendMessage("OnLoginFailure", SendMessageOptions.DontRequireReceiver);
			}
			// The window closes even when the offline login fails, and the corner strip then shows
			// the offline state.
			loginWindow.Close();
        }
        else if (AccountManager.IsLoginSuccess(www))
        {
            username = user;
            PlayerPrefs.SetString("MuseUsername", user);
            // Only a successful online login saves the credentials that TryAutoLogin reads on the
            // next run. The password field is then cleared.
            SavePassword(pass);
            password = "";
            SendMessage("OnLoginSuccess", SendMessageOptions.DontRequireReceiver);
            status = "";
            if (loginWindow.IsOpen) { loginWindow.Close(); }
        }
        else
        {
            Debug.LogError("Login failed");

            // The null check covers a body that did not parse. Any failure other than "Too many
            // installs" is reported as a bad username and password.
            if (json != null && json.ErrorMessage == "Too many installs")
            {
                status = "Too many installs.  Please contact support@brightleaf.example";
            }
            else
            {
                status = "Username and password combination not found.";
            }
            
            SendMessage("OnLoginFailure", SendMessageOptions.DontRequireReceiver);

            lastLoginFailed = true;
        }
    }

    public void LogoutInvalidSession()
    {
        // Goes through the normal Logout, so the saved password is overwritten and the window
        // reopens with this message in error.
        Logout("You have been logged out because you logged in elsewhere.  Please log in again.");
    }

    void SavePassword(string pass)
    {
        // Stores the output of AES.Encrypt under the "MusePassword" key; GetSavedPassword reads
        // the same key back.
        PlayerPrefs.SetString("MusePassword", AES.Encrypt(pass));
    }

    string GetSavedPassword()
    {
        string plainText;
        // When the key is missing, PlayerPrefs returns its default empty string, and that value is
        // still passed to AES.Decrypt.
        string savedPass = PlayerPrefs.GetString("MusePassword");

        plainText = AES.Decrypt(savedPass);

        return plainText;
    }
}
