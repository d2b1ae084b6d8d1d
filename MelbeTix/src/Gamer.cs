/*
 * Name and score of one entry in the score lists ScoreAction parses. Both setters are private, so
 * the values can only be assigned inside the class.
 */
namespace MelbeTix
{
    public class Gamer
    {             
	    private string name;
	    
	    private float score;

	    public Gamer()
	    {
        }
        
        #region Properties
	
	    public string Name
	    {
		    get {
			    return this.name;
		    }
		    private set {
			    this.name = value;
		    }
	    }
	    
	    public float Score
	    {
		    get {
			    return this.score;
		    }
		    private set {
			    this.score = value;
		    }
	    }
	
	    #endregion
    }
}
