/*
 * Item record holding an id, a name and a description. All setters are private, so the values can
 * only be assigned inside the class.
 */
namespace MelbeTix
{
    public class MuseItem
    {    
        private int id;
	    private string name;
	    private string description;

        public MuseItem() 
        {		    
	    }
	    
	    #region Properties
	
	    public int Id
	    {
		    get {
                return this.id;
		    }
		    private set {
                this.id = value;
		    }
	    }
	    
	    public string Name
	    {
		    get {
			    return this.name;
		    }
		    private set {
			    this.name = value;
		    }
	    }
	    
	    public string Description
	    {
		    get {
			    return this.description;
		    }
		    private set {
			    this.description = value;
		    }
	    }
	    
	    #endregion
    }
}
