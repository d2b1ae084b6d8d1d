/*
 * Read-only record of one leaderboard entry: its id, total score, number of wins and the user it
 * belongs to. All setters are private, so the values can only be assigned inside the class.
 */
namespace MelbeTix
{
    public class GameLeader
    {             
	    private long id;
	    
	    private float scoreSum;
	    
	    private int winSum;
	    
	    /// <summary>
	    /// Same MuseUser type that SolraLio keeps as the current user.
	    /// </summary>
	    private MuseUser user;

	    public GameLeader()
	    {
        }
        
        #region Properties
	
	    public long Id
	    {
		    get {
			    return this.id;
		    }
		    private set {
			    this.id = value;
		    }
	    }
	    
	    public float ScoreSum
	    {
		    get {
			    return this.scoreSum;
		    }
		    private set {
			    this.scoreSum = value;
		    }
	    }
	    
	    public int WinSum
	    {
		    get {
			    return this.winSum;
		    }
		    private set {
			    this.winSum = value;
		    }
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
	
	    #endregion
    }
}
