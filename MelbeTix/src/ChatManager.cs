/*
 * Builds chat requests through SecureWWW against SolraLio.Setting.BasePath: joining the game chat
 * or a lobby, joining a group channel owned by a user, and removing a user from a lobby.
 * FocusInputBoxIfEnter runs during GUI event handling and hands Return key presses to the hosting
 * page.
 */
using UnityEngine;

namespace MelbeTix
{
    public class ChatManager
    {		    
	    private ChatManager()
	    {
        }

	    public static WWW JoinChat() 
	    {		    
            // -1 becomes lobby key 0 inside JoinGameChat.
            return JoinGameChat(-1);
	    }
        
        public static WWW JoinGameChat(int lobbyKey) 
	    {              
		    int _tempLobbyKey = lobbyKey;
            // Keys below 1 are sent as 0: -1 or 0 gives 0, and 7 stays 7.
            if(_tempLobbyKey < 1)
            {
                _tempLobbyKey = 0;
            }

            SecureWWW _www = new SecureWWW(SolraLio.Setting.BasePath, "chat/joinGameChat.do");
            _www.AddField("lobbyKey", _tempLobbyKey);
            _www.AddField("channelId", MelbeTix.GameConfig.GameSetting.ChatChannelId);
            _www.AddField("app", MelbeTix.GameConfig.GameSetting.AppName);
                            
            return _www.Send();
	    }
        
	    /// <summary>
	    /// With a positive ownerId, joins that owner's channel as a "Group" member. Otherwise it
	    /// sends the same request as JoinGameChat(0), and loginedUserId is not used.
	    /// </summary>
	    public static WWW JoinChannel(long ownerId, long loginedUserId) 
	    {	       
            if(ownerId > 0)
            {    
                SecureWWW www = new SecureWWW(SolraLio.Setting.BasePath,
                                              "chat/joinChannel.do");
                // AddField has only string, int and float overloads, and C# has no implicit
                // long-to-int conversion, so these long ids go through the float overload.
                www.AddField("ownerId", ownerId);
                www.AddField("member", loginedUserId);
                www.AddField("app", MelbeTix.GameConfig.GameSetting.AppName);
                www.AddField("type", "Group");
                
                return www.Send();
            }
            else 
            {
                SecureWWW www = new SecureWWW(SolraLio.Setting.BasePath,
                                              "chat/joinGameChat.do");
                www.AddField("lobbyKey", 0);
                www.AddField("channelId", MelbeTix.GameConfig.GameSetting.ChatChannelId);
                www.AddField("app", MelbeTix.GameConfig.GameSetting.AppName);
                
                return www.Send();
            }
	    }
	    
	    public static WWW RemoveUser(long userId, int lobbyKey)
	    {
		    SecureWWW _www = new SecureWWW(SolraLio.Setting.BasePath, "chat/removeUser.do");
		    _www.AddField("userId", userId);
		    _www.AddField("lobbyKey", lobbyKey);
		    _www.AddField("socialNetwork", SolraLio.Setting.SocialNetwork);
            
            return _www.Send();
	    }
        
        /// <summary>
        /// Acts only on a KeyDown of Return. It calls the page's script function through
        /// Application.ExternalCall, then Use() marks the event as consumed so later GUI code
        /// ignores it.
        /// </summary>
        public static void FocusInputBoxIfEnter() 
	    {              
		    if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return)        
            {     
                Application.ExternalCall("mesa.chat.Client.focusInputBox");              
                Event.current.Use();
            }
	    }
    }
}
