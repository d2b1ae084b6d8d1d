/*
 * Sends score requests and builds leaderboard requests. Saving and updating scores go through
 * SecureWWW; the fetch methods request top lists, a user's best scores or game leaders. In the
 * Unity editor the fetch methods load fixed JSON files under Application.dataPath/JsonTestFile
 * instead of calling the server. The parse methods turn replies into Gamer objects or leader
 * lists, and every request method returns a started WWW or null.
 */
using System;
using System.Collections;

using Jayrock.Json.Conversion;

using UnityEngine;

namespace MelbeTix
{
    public partial class ScoreAction
    {
        private ScoreAction()
        {
        }
        
        /// <summary>
        /// Paths appended to SolraLio.Setting.BasePath. getAction serves both the overall top list
        /// and a user's own best scores.
        /// </summary>
        private static string saveAction = "game/saveScore.do";
        private static string getAction = "game/getTopGamer.do";
        private static string updateAction = "game/updateGamer.do";
        private static string gameLeadersAction = "game/getGameLeaders.do";
        
        /// <summary>
        /// gameRoomId is sent only when positive and result only when non-empty; userId is -1 when
        /// SolraLio has no user. For example, Save(0, 1250f, 3) sends score, level, userId,
        /// socialNetwork, gameId and secret, but no gameRoomId or result.
        /// </summary>
        public static WWW Save(long gameRoomId, float score, int level, string result)
        {
            SecureWWW _www = new SecureWWW(SolraLio.Setting.BasePath, saveAction);
		    _www.AddField("score", score);
            _www.AddField("level", level);            
            if(gameRoomId > 0)
            {
                // A long has no int overload to bind to, so it goes through AddField(string,
                // float).
                _www.AddField("gameRoomId", gameRoomId);
            }
            if(result != null && String.Empty != result)
            {
                _www.AddField("result", result);
            }            
            
            long userId = -1;
            if(SolraLio.User != null)
            {
                userId = SolraLio.User.Id;
            }
            
            _www.AddField("userId", userId);
            _www.AddField("socialNetwork", SolraLio.Setting.SocialNetwork);
            _www.AddField("gameId", MelbeTix.GameConfig.GameSetting.GameId);
            _www.AddField("secret", MelbeTix.GameConfig.GameSetting.Secret);
           
            return _www.Send();
        }
        
        public static WWW Save(long gameRoomId, float score, int level)
        {            
            // The empty result means Save sends no "result" field.
            return ScoreAction.Save(gameRoomId, score, level, String.Empty);
        }
        
        public static WWW Save(float score, int level)
        {            
            return ScoreAction.Save(0, score, level, String.Empty);
        }
        
        /// <summary>
        /// The score goes as string text, unlike Save, which sends a float. gamerId is sent only
        /// when positive.
        /// </summary>
        public static WWW Update(long gamerId, int score, string result)
        {                    
            SecureWWW _www = new SecureWWW(SolraLio.Setting.BasePath, updateAction);
		    _www.AddField("score", score.ToString());
            _www.AddField("result", result);
            if(gamerId > 0)
            {
                _www.AddField("gamerId", gamerId);
            }       
                
            return _www.Send();
        }

        /// <summary>
        /// In the editor, returns a request for the local test file and ignores level; elsewhere
        /// asks for ten results at that level. Returns null only if building the editor file
        /// request throws.
        /// </summary>
        public static WWW GetTop10(int level)
        {        
       	    if(Application.isEditor)
       	    {
       	        try
                {
                    string _filePath = "/JsonTestFile/topGamer.json";	                   
                    string _fileLocation = "file://" + Application.dataPath + _filePath;                    
                    return new WWW(_fileLocation);
                }catch(Exception e)
                {
                    Debug.Log(e);
                }                
       	    }
            else 
            {
                SecureWWW _www = new SecureWWW(SolraLio.Setting.BasePath, getAction);
                _www.AddField("gameId", MelbeTix.GameConfig.GameSetting.GameId);
                _www.AddField("secret", MelbeTix.GameConfig.GameSetting.Secret);
                _www.AddField("level", level);
                _www.AddField("numOfResults", 10);
                
	            return _www.Send();
            }
            
            return null;
		}
		
		public static WWW GetGameLeaders()
		{
		    // Same defaults that the full overload substitutes for null arguments.
		    return ScoreAction.GetGameLeaders("AllTime", "numeric", 25);
		}
	    
        /// <summary>
        /// Unlike the other requests, this posts a plain WWWForm with no encryption and no session
        /// id. A null reportType or levelType is replaced by "AllTime" or "numeric".
        /// </summary>
        public static WWW GetGameLeaders(string reportType, string levelType, int numOfResults)
        {        
       	    if(Application.isEditor)
       	    {
       	        try
                {
                    string _filePath = "/JsonTestFile/gameLeaders.json";	                   
                    string _fileLocation = "file://" + Application.dataPath + _filePath;                    
                    return new WWW(_fileLocation);
                }catch(Exception e)
                {
                    Debug.Log(e);
                }                
       	    }
            else 
            {
                WWWForm _form = new WWWForm();
                _form.AddField("gameId", MelbeTix.GameConfig.GameSetting.GameId);
                if(reportType == null)
                {
                    _form.AddField("reportType", "AllTime");
                }
                else
                {
                    _form.AddField("reportType", reportType);
                }
                if(levelType == null)
                {                
                    _form.AddField("levelType", "numeric");
                }
                else
                {
                    _form.AddField("levelType", levelType);
                }
                _form.AddField("numOfResults", numOfResults);
                
	            return new WWW(SolraLio.Setting.BasePath + gameLeadersAction, _form);
            }
            
            return null;
		}
			
		/// <summary>
		/// Outside the editor, asks for up to 10 of the current user's results at this level.
		/// </summary>
		public static WWW GetMyTop10(int level)
		{
       	    if(Application.isEditor)
       	    {
       	        try
                {
                    string _filePath = "/JsonTestFile/myTop.json";	                   
                    string _fileLocation = "file://" + Application.dataPath + _filePath;                    
                    return new WWW(_fileLocation);
                }catch(Exception e)
                {
                    Debug.Log(e);
                }                
       	    }
            else 
            {
		        return GetMyBest(level, 10);
            }
            
            return null;
		}	    

		/// <summary>
		/// Outside the editor, asks for only the current user's single best result.
		/// </summary>
		public static WWW GetMyTopScore(int level)
		{
       	    if(Application.isEditor)
       	    {
       	        try
                {
                    string _filePath = "/JsonTestFile/myBest.json";	                   
                    string _fileLocation = "file://" + Application.dataPath + _filePath;                    
                    return new WWW(_fileLocation);
                }catch(Exception e)
                {
                    Debug.Log(e);
                }                
       	    }
            else 
            {
		        return GetMyBest(level, 1);
            }
            
            return null;
		}
		
		/// <summary>
		/// Same action as GetTop10 plus a userId field. It reads SolraLio.User.Id without a null
		/// check, so after NullUser this throws NullReferenceException.
		/// </summary>
		private static WWW GetMyBest(int level, int maxResults)
		{
		    SecureWWW _www = new SecureWWW(SolraLio.Setting.BasePath, getAction);
            _www.AddField("gameId", MelbeTix.GameConfig.GameSetting.GameId);
            _www.AddField("secret", MelbeTix.GameConfig.GameSetting.Secret);
            _www.AddField("level", level);
		    _www.AddField("userId", SolraLio.User.Id);
            _www.AddField("numOfResults", maxResults);
            
	        return _www.Send();
		}		
		
		/// <summary>
		/// Returns the first parsed Gamer, or null when parsing gives null, an empty list or a null
		/// first element.
		/// </summary>
		public static Gamer ParseMyTopScore(string data)
		{
		    ArrayList _gamers = ScoreAction.ParseGamers(data);
		    if(_gamers != null && _gamers.Count > 0 && _gamers[0] != null)
		    {
		        return (Gamer)_gamers[0];
		    } 
		    return null;
		}

		/// <summary>
		/// Returns an empty list for a null www; otherwise returns whatever the string overload
		/// produces.
		/// </summary>
		public static ArrayList ParseGameLeaders(WWW www)
		{
		    ArrayList _leaders = new ArrayList();
		    if(www != null)
            {            
		        _leaders = ParseGameLeaders(www.data);
            }
            
            return _leaders;
		}
    }
}
