/*
 * User record with an id, a name and an icon URL; SolraLio holds one as the current user.
 */
using System;

using UnityEngine;

namespace MelbeTix
{
    public class MuseUser
    {
        #region Variable

        /// <summary>
        /// With these defaults, an unfilled user fails AccountManager.IsUserLoggedIn, which needs
        /// an Id above 0 and a non-empty Name.
        /// </summary>
        private long id = -1;
	    private string name = String.Empty;
        private string iconUrl = String.Empty;

        #endregion
	
	    public MuseUser()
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
	    public string Name
	    {
		    get {
			    return this.name;
		    }
		    private set {
			    this.name = value;
		    }
	    }
	    public string IconUrl
	    {
		    get {
			    return this.iconUrl;
		    }
		    private set {
			    this.iconUrl = value;
		    }
	    }

	    #endregion
    }
}
