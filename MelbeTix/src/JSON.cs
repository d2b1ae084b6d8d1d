/*
 * Envelope that server replies are parsed into: Success says whether the call worked, Result
 * carries the payload, and ErrorMessage and ErrorCode describe failures. Parse returns null
 * instead of throwing, so a caller that reads Success directly gets a NullReferenceException on
 * unparsable data.
 */
using System;

using UnityEngine;

namespace MelbeTix
{
    public class JSON
    {
	    #region Variable
	
	    private string pageInfo;
	    
	    private object result;
	    
	    private string errorMessage;
	    
	    private bool success;
	    
	    private string errorCode;
	
	    #endregion

	    public JSON()
	    {
	    }

        #region Properties
	
	    public string PageInfo
	    {
		    get {
			    return this.pageInfo;
		    }
		    set {
			    this.pageInfo = value;
		    }
	    }
	    
	    /// <summary>
	    /// Typed as object; callers call ToString() on it to get the payload text, such as an
	    /// encrypted string.
	    /// </summary>
	    public object Result
	    {
		    get {
			    return this.result;
		    }
		    set {
			    this.result = value;
		    }
	    }
	    
	    public string ErrorMessage
	    {
		    get {
			    return this.errorMessage;
		    }
		    set {
			    this.errorMessage = value;
		    }
	    }
	    
	    public bool Success
	    {
		    get {
			    return this.success;
		    }
		    set {
			    this.success = value;
		    }
	    }
	    
	    public string ErrorCode
	    {
		    get {
			    return this.errorCode;
		    }
		    set {
			    this.errorCode = value;
		    }
        }
	
	    #endregion

	    /// <summary>
	    /// Null or empty input is logged and gives null. An exception during import is logged and
	    /// also gives null.
	    /// </summary>
	    public static JSON Parse(string datastring)
	    {        
            JSON _results = null;
	        
            try
            {
		        if (datastring != null && datastring != String.Empty)
		        {
                    _results = (JSON)Jayrock.Json.Conversion.JsonConvert.Import(typeof(JSON), datastring);
	            }
		        else
		        {
			        Debug.Log("Unable to convert to JSON object");
		        }
	        }
	        catch (Exception e)
	        {
	     	    Debug.Log(e);
		    }
        
	        return _results;
	    }
    }
}
