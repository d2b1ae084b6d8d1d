/*
 * Request builder for authenticated calls. Fields collect in a JSON object; Send adds the saved
 * session id on standalone Windows and Mac players, encrypts the whole object with AES,
 * URL-escapes it and posts it as form field "s" to basePath+action. SessionlessSend does the same
 * without the session id. GetSessionId posts a fixed two-field object, and ParseSession extracts
 * Result from a reply.
 */
using System;

using Jayrock.Json;

using UnityEngine;

namespace MelbeTix
{
    public class SecureWWW
    {
        private string url;
        private JsonObject param;

        public SecureWWW(string basePath, string action)
        {
            this.url = basePath + action;
            this.param = new JsonObject();
        }
        
        /// <summary>
        /// Read from GameConfig.GameSetting once, when the class is first initialized.
        /// </summary>
        private static int gameId = MelbeTix.GameConfig.GameSetting.GameId;
        private static string secret = MelbeTix.GameConfig.GameSetting.Secret;

        public void SetUrl(string basePath, string action)
        {
            this.url = basePath + action;
        }

        public void AddField(string key, string value)
        {
            this.param.Put(key, value);
        }

        public void AddField(string key, int value)
        {
            this.param.Put(key, value);
        }

        public void AddField(string key, float value)
        {
            this.param.Put(key, value);
        }

        /// <summary>
        /// Seeds an empty JsonArray under a new key so the value appended next is stored in an
        /// array.
        /// </summary>
        public void Accumulate(string key, string value)
        {
            if (!this.param.Contains(key))
            {
                this.param.Put(key, new JsonArray());
            }
            this.param.Accumulate(key, value);
        }

        public void Accumulate(string key, int value)
        {
            if (!this.param.Contains(key))
            {
                this.param.Put(key, new JsonArray());
            }
            this.param.Accumulate(key, value);
        }

        public void Accumulate(string key, float value)
        {
            if (!this.param.Contains(key))
            {
                this.param.Put(key, new JsonArray());
            }
            this.param.Accumulate(key, value);
        }

        /// <summary>
        /// Web players send no session id. If no session is saved, GetString returns the null
        /// default and the marker "_null_" is sent instead.
        /// </summary>
        public WWW Send()
        {         
            WWW result = null;
            
            if (Application.platform == RuntimePlatform.WindowsPlayer ||
                    Application.platform == RuntimePlatform.OSXPlayer)
		    {		 
                string _sessionId = PlayerPrefs.GetString(MelbeTix.AccountManager.SolraLioSession, null);
                if(_sessionId == null)
                {
                    this.AddField("sessionId", "_null_");
                }
                else
                {
                    this.AddField("sessionId", _sessionId);
                }
		    }
            
            // With no fields, returns null and sends nothing. On standalone players the sessionId
            // field always makes the count at least 1, so a request always goes out.
            if (this.param.Count > 0) 
	        {		    
		        string _jsonString = AES.Encrypt(this.param.ToString());		    
            
		        WWWForm form = new WWWForm();		         
			    form.AddField("s", WWW.EscapeURL(_jsonString));
			 	
		        result = new WWW(this.url, form);
	        }
            
		    return result;
        }

        public WWW SessionlessSend()
        {                     
            WWW result = null;
		    
            if (this.param.Count > 0) 
	        {		    
		        string _jsonString = AES.Encrypt(this.param.ToString());		    
            
		        WWWForm _form = new WWWForm();		         
			    _form.AddField("s", WWW.EscapeURL(_jsonString));
			 	
		        result = new WWW(this.url, _form);
	        }
		    return result;
        }

        public WWW GetAchievementSessionId(long userId)
        {
            return GetSessionId(userId, "Achievement");
        }

        public WWW GetStandaloneSessionId(long userId)
        {
            return GetSessionId(userId, "Standalone");
        }

        /// <summary>
        /// Ignores any fields added with AddField; the body holds only userId and the session name.
        /// </summary>
        private WWW GetSessionId(long userId, string sessionName)
        {
            WWWForm _form = new WWWForm();
            JsonObject _jsonObject = new JsonObject();

            _jsonObject.Put("userId", userId);
            _jsonObject.Put("sessionId", sessionName);
            
            string _jsonString = AES.Encrypt(_jsonObject.ToString());
            _form.AddField("s", WWW.EscapeURL(_jsonString));

            return new WWW(this.url, _form);
        }

        /// <summary>
        /// Returns the Result text on success, and null on failure or when Result is null. If the
        /// data does not parse, JSON.Parse returns null and reading Success throws.
        /// </summary>
        public string ParseSession(WWW www)
	    {          
            JSON _json = JSON.Parse(www.data);              
            if (_json.Success && _json.Result != null)
		    {       
			    return _json.Result.ToString();
		    }
            
            return null;
	    }
    }
}
