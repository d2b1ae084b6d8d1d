/*
 * Handles the login session of a standalone player. Login and ActivateSerialCode post credentials
 * through SecureWWW. IsLoginSuccess decrypts the reply, loads it into SolraLio and saves it in
 * PlayerPrefs with an expiry twelve hours ahead. On a later start, ValidateSession re-posts the
 * saved reply while it is unexpired and IsSessionValid rebuilds the user from it; OfflineLogin
 * rebuilds the user with no request, but only if the saved UserSecret carries this machine's MAC
 * address. InvalidateSession removes the saved reply and session id and clears SolraLio's user.
 */
using System;

using Jayrock.Json;

using UnityEngine;

namespace MelbeTix
{
    #region AccountManager

    public class AccountManager
    {
        /// <summary>
        /// PlayerPrefs keys. solraLioSecret holds the login Result text exactly as received, still
        /// escaped and encrypted. museUserSecret holds an AES-encrypted UserSecret. solraLioSession
        /// holds the session id that SecureWWW sends. expirationKey holds the expiry time in UTC
        /// ticks.
        /// </summary>
        private static readonly string solraLioSecret = "SOLRALIO_SECRET";
        private static readonly string museUserSecret = "SOLRALIO_USER_SECRET";
        private static readonly string solraLioSession = "SOLRALIO_SESSION";
        private static readonly string expirationKey = "SOLRALIO_EXPIRATION";
        /// <summary>
        /// Added to the current UTC time at login; ValidateSession compares the result against the
        /// clock.
        /// </summary>
        private static readonly double sessionHour = 12d;

        public AccountManager()
	    {
	    }
        
        /// <summary>
        /// Exposes the session-id key name so SecureWWW reads the same PlayerPrefs entry this class
        /// writes.
        /// </summary>
        public static string SolraLioSession
        {
            get
            {
                return AccountManager.solraLioSession;
            }
        }

        /// <summary>
        /// Posts to the fixed StandaloneBasePath rather than SolraLio.Setting.BasePath. When
        /// running as a standalone Windows or Mac player, SecureWWW.Send also adds a sessionId
        /// field, which is "_null_" if no session has been saved.
        /// </summary>
        public static WWW Login(string emailOrName, string password)
        {
            SecureWWW www = new SecureWWW(SolraLio.StandaloneBasePath,
                                    "home/standaloneLogin.do");
		    
            www.AddField("emailOrName", emailOrName);
            www.AddField("password", password);
            www.AddField("gameId", MelbeTix.GameConfig.GameSetting.GameId);
            www.AddField("itemId", MelbeTix.GameConfig.GameSetting.FullVersionItemId);
            
            // The same MAC string is written into the saved UserSecret and later compared by
            // OfflineLogin.
            string macAddress = SolraLio.GetMacAddress();
            www.AddField("macAddress", macAddress);
		    
            return www.Send();
        }

        /// <summary>
        /// Expects Result to be URL-escaped, AES-encrypted JSON with a "secret" member that parses
        /// to a UserSecret with a non-empty session id and password. Returns false for a null www,
        /// an unsuccessful reply or a secret that fails those checks. Any exception from parsing or
        /// decryption is logged, and false is returned.
        /// </summary>
        public static bool IsLoginSuccess(WWW www)
        {
            if(www != null)
            {
                try{
                    // On empty data JSON.Parse returns null, so reading Success throws
                    // NullReferenceException; the catch below turns that into false.
                    JSON _json = JSON.Parse(www.data);
                    if(_json.Success)
                    {
                        string _jsonResult = _json.Result.ToString();                        
                        string _jsonString = WWW.UnEscapeURL(_jsonResult);
                        // Trim removes whitespace around the Base64 text before it is decoded.
                        string _jsonData = AES.Decrypt(_jsonString.Trim());
                    
                        // The return value of Init is ignored; whether login succeeds depends only
                        // on the secret.
                        SolraLio.Init(_jsonData);
                        
                        JsonObject _jsonObj = (JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(_jsonData);
                        
                        JsonObject _secretObj = (JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(_jsonObj["secret"].ToString());
                        // The "secret" member is imported as a generic object, turned back into
                        // text, then imported as a typed UserSecret.
                        UserSecret _secret = UserSecret.Parse(_secretObj.ToString());                        
                        if(_secret != null)
                        {
                            // Overwrites any MAC address in the reply with this machine's, so
                            // OfflineLogin checks against the device that logged in.
                            _secret.MacAddress = SolraLio.GetMacAddress();

                            // A login at hour 10 UTC stores the ticks for hour 22 UTC.
                            DateTime _currentTime = DateTime.UtcNow;
                            _currentTime = _currentTime.AddHours(AccountManager.sessionHour);
                            
                            // Stored in its escaped, encrypted form. ValidateSession posts it back
                            // unchanged; IsSessionValid and OfflineLogin unescape and decrypt it.
                            PlayerPrefs.SetString(solraLioSecret, _json.Result.ToString());
                            PlayerPrefs.SetString(expirationKey, _currentTime.Ticks.ToString());
                            PlayerPrefs.SetString(museUserSecret, UserSecret.Encrypt(_secret));
                            PlayerPrefs.SetString(solraLioSession, _secret.SessionId);
                        
                            return true;
                        }
                    }     
                }catch(Exception e)
                {
                    Debug.Log("Unable to decrypt incoming data >> ");
                    Debug.Log(e);
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// expirationKey and museUserSecret are left in place. ValidateSession and OfflineLogin
        /// still fail afterwards, because both first need solraLioSecret.
        /// </summary>
        public static void InvalidateSession()
        {
            if (PlayerPrefs.HasKey(solraLioSecret)) {
                PlayerPrefs.DeleteKey(solraLioSecret);
            }
            
            if (PlayerPrefs.HasKey(solraLioSession)) {
                PlayerPrefs.DeleteKey(solraLioSession);
            }
            
            SolraLio.NullUser();
        }
        
        /// <summary>
        /// Returns a started request only when a saved reply and an expiry both exist and the
        /// expiry is still in the future; an expired session returns null without logging. Expiry
        /// text that is not a number makes Convert.ToInt64 throw FormatException, which is logged
        /// before null is returned.
        /// </summary>
        public static WWW ValidateSession()
        {
            string _jsonString = PlayerPrefs.GetString(solraLioSecret);
            string _expirationTicks = PlayerPrefs.GetString(expirationKey);
            
            try
            {
                if (_jsonString != null && String.Empty != _jsonString &&
                    _expirationTicks != null && String.Empty != _expirationTicks) 
                {
                    Int64 _ticks = Convert.ToInt64(_expirationTicks);
                
                    if (DateTime.UtcNow.Ticks < _ticks) 
                    {
                        WWWForm _form = new WWWForm();
		                // Posted unescaped because the saved value is already the escaped text the
		                // server sent.
		                _form.AddField("s", _jsonString);
		                WWW _www = new WWW(SolraLio.StandaloneBasePath + "home/validateStandaloneSession.do", _form);
                 
                        return _www;
                    }
                }
                else 
                {
                    Debug.Log("No valid session existed.");
                }
            }
            catch(Exception e)
            {
                Debug.Log(e);
            }
            
            return null;
        }

        /// <summary>
        /// Needs the server to report success with a non-null Result, then rebuilds the user from
        /// the saved login reply, not from this new Result. Returns true only when SolraLio.Init
        /// succeeds. Nothing here catches exceptions, so bad Base64 or padding in either text
        /// reaches the caller.
        /// </summary>
        public static bool IsSessionValid(WWW www)
        {
            if(www != null)
            {        
                JSON _json = JSON.Parse(www.data);
                if(_json != null && _json.Success)
                {            
                    string _encryptedString = WWW.UnEscapeURL(_json.Result.ToString());
                    
                    if(_encryptedString != null)
                    {                       
                        string _jsonString = AES.Decrypt(_encryptedString);
                    
                        // Retrive session id & password which is stored in the PlayerPrefs
                        string _strCipher = PlayerPrefs.GetString(solraLioSecret);             
                        if(_strCipher != null)
                        {
                            string _strPlain = AES.Decrypt(WWW.UnEscapeURL(_strCipher));
                            
                            JsonObject _jsonObj = (JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(_strPlain);
                            
                            JsonObject _secretObj = (JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(_jsonObj["secret"].ToString());
                            // Parsing the UserSecret here only confirms that the saved secret
                            // still has a session id and a password.
                            UserSecret _secret = UserSecret.Parse(_secretObj.ToString());
                            if(_secret != null)
                            {
                                // Sync Local user with Online user
                                bool _isUserSyncronized = SolraLio.Init(_strPlain);
                                if (_isUserSyncronized) {
                                    return true;
                                }
                            }
                        }
                    }
                }          
            }
            
            return false;
        }

        /// <summary>
        /// A user counts as logged in only with a positive Id and a non-empty Name. A fresh
        /// MuseUser, with Id -1 and an empty name, fails both tests. After NullUser, User is null,
        /// so this returns false.
        /// </summary>
        public static bool IsUserLoggedIn()
        {
            if(SolraLio.User != null && SolraLio.User.Id > 0 &&
               SolraLio.User.Name != String.Empty)
            {
                return true;
            }  

            return false;
        }

        /// <summary>
        /// Rebuilds the user from the saved login reply with no network request. Succeeds only if
        /// the saved reply yields a logged-in user, the saved UserSecret decrypts with a non-empty
        /// password, and its MacAddress equals the current GetMacAddress. If any check fails,
        /// SolraLio's user is cleared; decryption errors are not caught.
        /// </summary>
        public static bool OfflineLogin()
        {
            if(PlayerPrefs.HasKey(solraLioSecret))
            {
                string _jsonEncrypted = PlayerPrefs.GetString(solraLioSecret);
                if(_jsonEncrypted != null && _jsonEncrypted != String.Empty)
                {
                    string _jsonDecrypted = AES.Decrypt(WWW.UnEscapeURL(_jsonEncrypted));
                    
                    SolraLio.Init(_jsonDecrypted);
                    
                    if(IsUserLoggedIn())
                    {
                        if(PlayerPrefs.HasKey(museUserSecret))
                        {
                            string _resultSecret = PlayerPrefs.GetString(museUserSecret);
                            
                            // UserSecret.Encrypt wrote this value without URL escaping, so it is
                            // decrypted directly, unlike solraLioSecret.
                            UserSecret _userSecret = UserSecret.Parse(AES.Decrypt(_resultSecret));
                            string _macAddress = SolraLio.GetMacAddress();
                            
                            if(_userSecret != null && _userSecret.Password != null &&
                                _userSecret.Password != String.Empty && _macAddress == _userSecret.MacAddress)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            
            SolraLio.NullUser();
            
            return false;
        }
        
        /// <summary>
        /// Passes null so the full overload sends a single "password" field.
        /// </summary>
        public static WWW ActivateSerialCode(string code, string userName, string password)
        {
            return ActivateSerialCode(code, userName, password, null);
        }
        
        /// <summary>
        /// If password2 is null, one "password" field is sent; otherwise both "password1" and
        /// "password2" are sent.
        /// </summary>
        public static WWW ActivateSerialCode(string code, string userName, string password1, string password2)
        {
            SecureWWW _www = new SecureWWW(SolraLio.Setting.BasePath, "systemSetting/activateSerialNumber.do");
            _www.AddField("serialCode", code);
            _www.AddField("userName", userName);
            if(password2 == null)
            {
                _www.AddField("password", password1);
            }
            else
            {
                _www.AddField("password1", password1);
                _www.AddField("password2", password2);
            }
            _www.AddField("itemId", MelbeTix.GameConfig.GameSetting.FullVersionItemId);
            
            string _macAddress = SolraLio.GetMacAddress();
            _www.AddField("macAddress", _macAddress);
            
            WWW www = _www.Send();
            return www;
        }
        
        /// <summary>
        /// True only when the request finished without a transport error and the reply reports
        /// success. If the data does not parse, JSON.Parse returns null and reading Success throws.
        /// </summary>
        public static bool ParseActivateSerialCode(WWW www)
        {
            if(www != null && www.error == null)
            {
                JSON _json = JSON.Parse(www.data);
                if(_json.Success)
                {
                    return true;
                }
            }
            return false;
        }
        
        public static WWW ResendSerialNumber(string email)
        {
            SecureWWW _www = new SecureWWW(SolraLio.Setting.BasePath, "systemSetting/resendSerialNumber.do");
            _www.AddField("itemId", MelbeTix.GameConfig.GameSetting.FullVersionItemId);
            _www.AddField("email", email);
            
            WWW www = _www.Send();
            return www;
        }
        
        /// <summary>
        /// Returns an empty string on success, the server's ErrorMessage (which may be null) on
        /// failure, and a fixed message when www is null or has an error.
        /// </summary>
        public static string ParseResendSerialNumber(WWW www)
        {
            if(www != null && www.error == null)
            {
                JSON _json = JSON.Parse(www.data);
                
                if(_json.Success)
                {
                    return String.Empty;
                }
                return _json.ErrorMessage;
            }
            
            return "Unable to parse the WWW";
        }
    }
    
    #endregion

    #region UserSecret

    /// <summary>
    /// Only MacAddress has a public setter, so AccountManager can replace it after parsing; the
    /// session id and password stay as imported.
    /// </summary>
    public class UserSecret {
        private string sessionId;
        private string password;
        private string macAddress;
        
        public UserSecret()
	    {
	    }

	    public string SessionId {
		    get {
                return this.sessionId;
		    }
		    private set {
                this.sessionId = value;
		    }
	    }
	    public string Password {
		    get {
                return this.password;
		    }
		    private set {
                this.password = value;
		    }
	    }
	    public string MacAddress {
		get {
			return this.macAddress;
		}
		set {
			macAddress = value;
		}
	}
			
	    /// <summary>
	    /// Returns null unless both SessionId and Password are non-empty; MacAddress is not checked
	    /// here. Exceptions from the import are not caught.
	    /// </summary>
	    public static UserSecret Parse(string jsonString) 
	    {     
		    UserSecret _userSecret = (UserSecret) Jayrock.Json.Conversion.JsonConvert.Import(typeof(UserSecret), jsonString);
		    
		    if(_userSecret != null && _userSecret.SessionId != null &&
		       _userSecret.SessionId != string.Empty && _userSecret.Password != null &&
			   _userSecret.Password != string.Empty)
		    {
			    return _userSecret;
		    }
		
		    return null;
	    }

	    /// <summary>
	    /// Serializes the secret to JSON and encrypts it. The result is plain Base64 and is not
	    /// URL-escaped.
	    /// </summary>
	    public static string Encrypt(UserSecret secret)
	    {
		    string _jsonString = Jayrock.Json.Conversion.JsonConvert.ExportToString(secret);
		    
		    _jsonString = AES.Encrypt(_jsonString);
		    
		    return _jsonString;
	    }
	}

    #endregion
}
