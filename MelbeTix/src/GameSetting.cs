namespace MelbeTix.GameConfig
{
    /// <summary>
    /// The game's fixed portal settings, set in field initialisers so that they are ready when
    /// other static initialisers read them (SecureWWW). GameId is the game's id (Levels.GameId in
    /// the game scripts); the other values cannot be known from the code and are plain local
    /// settings, not the values of any real portal.
    /// </summary>
    public class GameSetting
    {
        public static int GameId = 6;
        public static string Secret = "local-game-secret";
        public static int FullVersionItemId = 1;
        public static int ChatChannelId = 1;
        public static string AppName = "game";
        public static string[] CategoryNames = new string[0];
    }
}
