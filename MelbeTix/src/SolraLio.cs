/*
 * Holds the process-wide state: the current MuseUser, the SystemSetting and the base path. Load
 * starts the configuration request, or loads a local test file in the editor, and sets basePath
 * from the page URL on web players or to StandaloneBasePath elsewhere; the reply is then passed to
 * Init, which replaces user and setting. AccountManager calls Init after login and NullUser on
 * logout. GetMacAddress reads the primary MAC address from a native library so a login can be tied
 * to this machine.
 */
using System;
using System.Runtime.InteropServices;

using UnityEngine;

namespace MelbeTix
{
    #region SolraLio

    public class SolraLio
    {
        #region Code from Dll
        
        /// <summary>
        /// Native export returning the MAC address packed into a ulong; GetMacAddress reads the
        /// lowest byte as the last octet.
        /// </summary>
        [DllImport("GetMACAddress", EntryPoint="GetPrimaryMACAddress")]
        private static extern ulong GetPrimaryMACAddress();

        #endregion
        
        /// <summary>
        /// Never called from outside; both static fields are already set where they are declared.
        /// </summary>
        private SolraLio()
	    {	        
            if(user == null)
            {
                user = new MuseUser();
            }

            if(setting == null)
            {
                setting = new SystemSetting();
            }
        }

        #region Varialbles
        
        /// <summary>
        /// Shared by every caller. NullUser sets it to null, so code that reads User must allow for
        /// that: IsUserLoggedIn checks for null, while ScoreAction.GetMyBest does not.
        /// </summary>
        private static MuseUser user = new MuseUser();
        private static SystemSetting setting = new SystemSetting();
        
        public static readonly string StandaloneBasePath = "http://gameportal.example/";
                                            
        /// <summary>
        /// Assigned only by Load. It stays null before Load runs, and on a web player whose URL has
        /// no "userlib/".
        /// </summary>
        private static string basePath;
        
        #endregion
        
        public static WWW Load()
        {        
            // Using en-US makes number formatting and parsing use '.', so 1.5 is written "1.5" and
            // not "1,5".
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
       	    
       	    if(Application.isEditor)
       	    {
       	        try
                {  
                    string _filePath = "/JsonTestFile/config.json";                 
                    string _fileLocation = "file://" + Application.dataPath + _filePath;                
                    return new WWW(_fileLocation);
                }catch(Exception e)
                {
                    Debug.Log(e);
                }
       	    }
            else 
            {
                if(Application.platform == RuntimePlatform.WindowsWebPlayer ||
                    Application.platform == RuntimePlatform.OSXWebPlayer)
                {                                                
                    int _pathIndex = Application.absoluteURL.IndexOf("userlib/");
                    if(_pathIndex >= 0)
                    {
                        basePath = Application.absoluteURL.Substring(0, _pathIndex).Trim();
                    }
                }
                else
                {               
                    basePath = StandaloneBasePath;
                }
                
                // If basePath is still null, concatenation treats it as empty and the URL is just
                // the relative action.
                string _url = basePath + "systemSetting/initSolraLio.do";

                return new WWW(_url);
            }
            
            return null;
        }

        #region Properties

        public static MuseUser User {
            get {
                return SolraLio.user;
            }
            private set {
                SolraLio.user = value;
            }
        }
        
        public static SystemSetting Setting {
                get {
                    return SolraLio.setting;
                }
                private set {
                    SolraLio.setting = value;
                }
        }
        
        #endregion
        
        public static void NullUser()
        {
            if(user != null)
            {
                user = null;
            }
        }
        
        /// <summary>
        /// Outside the editor the input is a server envelope, and its Result text is imported when
        /// Success is true. In the editor the input, a test file, is imported directly. Returns
        /// true whenever a SolraLioJson is produced, even one with neither user nor setting; each
        /// is replaced only when present. A null parse result or any other exception is caught,
        /// logged and gives false.
        /// </summary>
        public static bool Init(string jsonSrc)
        {  
            try
            {        
                string _jsonString = jsonSrc;
                
                if (jsonSrc != null && jsonSrc != String.Empty)
                {              
                    if(Application.isEditor == false)
                    {
                        JSON _json = JSON.Parse(jsonSrc);
                        if(_json.Success)
                        {
                            _jsonString = _json.Result.ToString();
                        }
                    }
                        
                    SolraLioJson _solraLioJson = SolraLioJson.Parse(_jsonString);
                
                    if (_solraLioJson != null)
                    {
                        if (_solraLioJson.User != null)
                        {
                            user = _solraLioJson.User;
                        }
                    
                        if (_solraLioJson.Setting != null)
                        {
                            setting = _solraLioJson.Setting;
                        }
                    
                        return true;
                    }
                    else
                    {
                        Debug.Log("Unable to parse json object to SolraLioJson");
                    }
                }
            }catch(Exception e)
            {
                Debug.Log(e);
            }
            
            return false;
        }
        
        /// <summary>
        /// A value of 0xA1B2C30AD4E5 gives "A1:B2:C3:A:D4:E5", because {0:X} has no width and 0x0A
        /// prints as "A". Only DllNotFoundException is caught and falls back to the fixed string;
        /// other exceptions reach the caller.
        /// </summary>
        public static string GetMacAddress()
        {                                  
            try
            {         
                var mac = GetPrimaryMACAddress();
        
                var macOctet5 = (byte)mac;
                mac >>= 8;
                
                var macOctet4 = (byte)mac;
                mac >>= 8;
                
                var macOctet3 = (byte)mac;
                mac >>= 8;
                
                var macOctet2 = (byte)mac;
                mac >>= 8;
                
                var macOctet1 = (byte)mac;
                mac >>= 8;
                
                var macOctet0 = (byte)mac;
                                                        
                return string.Format("{0:X}:{1:X}:{2:X}:{3:X}:{4:X}:{5:X}",
                                     macOctet0, macOctet1, macOctet2,
                                     macOctet3, macOctet4, macOctet5);
            }
            catch(DllNotFoundException)
            {
            }
            
            return "00:00:00:00:00:00";
        }        
    }

    #endregion

    #region MuseGameJson

    /// <summary>
    /// Import target for the configuration and login payload; it holds an optional user and an
    /// optional setting.
    /// </summary>
    public class SolraLioJson 
    {
	    private MuseUser user;
	    
	    private SystemSetting setting;

	    public SolraLioJson()
	    {
	    }
	    
	    public MuseUser User
	    {
		    get {
			    return this.user;
		    }
		    private set {
			    this.user = value;
		    }
	    }
	    
	    public SystemSetting Setting
	    {
		    get {
			    return this.setting;
		    }
		    private set {
			    this.setting = value;
		    }
	    }
	
	    /// <summary>
	    /// Returns null for null or empty input, when the import throws (the exception is logged),
	    /// or when the import yields another type, since "as" gives null.
	    /// </summary>
	    public static SolraLioJson Parse(string jsonSrc)
	    {
		    if (jsonSrc != null && String.Empty != jsonSrc)
		    {
			    SolraLioJson _solraLioJson = null;
                
                try
                {
			        _solraLioJson = Jayrock.Json.Conversion.JsonConvert.Import(typeof(SolraLioJson), jsonSrc) as SolraLioJson;
                }catch(Exception e)
                {
                    Debug.Log(e);
                }
			    
			    return _solraLioJson;
		    }

		    return null;
	    }
    }

    #endregion
}
