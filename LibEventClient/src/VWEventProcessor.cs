using System.Collections.Generic;
using System.Threading;
using System.Text.RegularExpressions;

//so that the client can have access to the event processor
public delegate void VWEventDelegate(VWEvent evt);

public struct VectorFloat
{
	public float x;
	public float y;
	public float z;
	
	public VectorFloat(float X, float Y, float Z)
	{
		x = X;
		y = Y;
		z = Z;
	}
	
	public static float ManhattanDistance(VectorFloat a, VectorFloat b)
	{
		return System.Math.Abs(a.x - b.x) + System.Math.Abs(a.y - b.y) + System.Math.Abs(a.z - b.z);
	}
	
	public static VectorFloat operator +(VectorFloat a, VectorFloat b)
	{
		return new VectorFloat(a.x+b.x, a.y+b.y, a.z+b.z);
	}
	public static VectorFloat operator -(VectorFloat a, VectorFloat b)
	{
		return new VectorFloat(a.x-b.x, a.y-b.y, a.z-b.z);
	}
	
	public static implicit operator VectorInt(VectorFloat f)
	{
		// The cast truncates toward zero, so -1.7 becomes -1 rather than -2.
		return new VectorInt((int)f.x, (int)f.y, (int)f.z);
	}
}

public struct VectorInt
{
	public int x;
	public int y;
	public int z;
	
	public VectorInt(int X, int Y, int Z)
	{
		x = X;
		y = Y;
		z = Z;
	}
	
	public static float ManhattanDistance(VectorInt a, VectorInt b)
	{
		// The sum is done in int and then widened to float, so very large differences can overflow
		// before the conversion.
		return System.Math.Abs(a.x - b.x) + System.Math.Abs(a.y - b.y) + System.Math.Abs(a.z - b.z);
	}
	
	public static VectorInt operator +(VectorInt a, VectorInt b)
	{
		return new VectorInt(a.x+b.x, a.y+b.y, a.z+b.z);
	}
	public static VectorInt operator -(VectorInt a, VectorInt b)
	{
		return new VectorInt(a.x-b.x, a.y-b.y, a.z-b.z);
	}
	
	public static implicit operator VectorFloat(VectorInt i)
	{
		return new VectorFloat((float)i.x, (float)i.y, (float)i.z);
	}
}

public class VWEventProcessor
{
	public const string All = ".*";
	private List<VWEventCallback> callbacks;
	private ReaderWriterLock callbackLock = new ReaderWriterLock();
	private ReaderWriterLock matchLock = new ReaderWriterLock();
	
	//caching this because a client might receive the same event many times. Each subsequent
	//time the client receives the same event it will already know what event callbacks it
	//needs to call.
	private Dictionary<string,List<VWEventCallback>> matchingCallbacks = new Dictionary<string,List<VWEventCallback>>();
	
	public VWEventProcessor()
	{
		callbacks = new List<VWEventCallback>();
		matchingCallbacks = new Dictionary<string, List<VWEventCallback>>();
	}
	
	public bool CanProcess(VWEvent e)
	{
		// A cached key with no entries is not possible, because entries are only created when a
		// callback matches. An event that matches nothing is never cached and is re-scanned every
		// time.
		if(IsCallbackMatchCached(e))
			return (CachedMatches(e).Count > 0);
		
		bool canProcess = false;
		callbackLock.AcquireReaderLock(-1);
		// The scan runs under the match writer lock, so a second thread neither reads the entry
		// half-built nor scans and appends the same matches again.
		matchLock.AcquireWriterLock(-1);
		try
		{
			if(IsCallbackMatchCached(e))
				return (CachedMatches(e).Count > 0);
			
			foreach(VWEventCallback callback in callbacks)
			{
				bool match = callback.IsMatch(e);
				if(match)
					CacheCallbackMatch(callback, e);
				
				canProcess = canProcess || match;
			}
		}
		finally
		{
			matchLock.ReleaseWriterLock();
			callbackLock.ReleaseReaderLock();
		}
		
		return canProcess;
	}
	
	private bool IsCallbackMatchCached(VWEvent e)
	{
		matchLock.AcquireReaderLock(-1);
		bool contains;
		try
		{
			contains = matchingCallbacks.ContainsKey(e.Action+":"+e.Channel);
		}
		finally
		{
			matchLock.ReleaseReaderLock();
		}
		return contains;
	}
	
	private void CacheCallbackMatch(VWEventCallback c, VWEvent e)
	{
		matchLock.AcquireWriterLock(-1);
		// The writer lock is already held here, and ReaderWriterLock lets the thread that holds it
		// also take the reader lock. There is no try/finally, so an exception here leaves the
		// writer lock held.
		if(IsCallbackMatchCached(e))
			matchingCallbacks[e.Action+":"+e.Channel].Add(c);
		else
		{
			matchingCallbacks[e.Action+":"+e.Channel] = new List<VWEventCallback>();
			matchingCallbacks[e.Action+":"+e.Channel].Add(c);
		}
		matchLock.ReleaseWriterLock();
	}
	
	private List<VWEventCallback> CachedMatches(VWEvent e)
	{
		matchLock.AcquireReaderLock(-1);
		List<VWEventCallback> list;
		try
		{
			// A copy of the list is returned so callbacks can run without holding matchLock; an
			// event that matched no callback has no entry and gets an empty list.
			List<VWEventCallback> cached;
			list = matchingCallbacks.TryGetValue(e.Action+":"+e.Channel, out cached) ? new List<VWEventCallback>(cached) : new List<VWEventCallback>();
		}
		finally
		{
			matchLock.ReleaseReaderLock();
		}
		return list;
	}
	
	public void ProcessEvents(List<VWEvent> events)
	{
		foreach(VWEvent e in events)
		{
			ProcessEvent(e);
		}
	}
	
	public void ProcessEvent(VWEvent e)
	{
		// The callback reader lock is released before the callbacks run, so a callback may call
		// AddCallback on the same processor. The scan runs under the match writer lock, as in
		// CanProcess.
		List<VWEventCallback> matches;
		callbackLock.AcquireReaderLock(-1);
		matchLock.AcquireWriterLock(-1);
		try
		{
			if(!IsCallbackMatchCached(e))
			{
				foreach(VWEventCallback callback in callbacks)
				{
					if(callback.IsMatch(e))
						CacheCallbackMatch(callback, e);
				}
			}
			
			matches = CachedMatches(e);
		}
		finally
		{
			matchLock.ReleaseWriterLock();
			callbackLock.ReleaseReaderLock();
		}
		
		foreach(VWEventCallback callback in matches)
		{
			callback.Function(e);
		}
	}
	
	public void AddCallback(string action, VWEventDelegate func)
	{
		callbackLock.AcquireWriterLock(-1);
		try
		{
			callbacks.Add(new VWEventCallback(action, func));
		}
		finally
		{
			callbackLock.ReleaseWriterLock();
		}
		
		matchLock.AcquireWriterLock(-1);
		try
		{
			// The whole match cache is thrown away, because the new pattern might match keys that
			// are already cached.
			matchingCallbacks.Clear();
		}
		finally
		{
			matchLock.ReleaseWriterLock();
		}
	}
}

//actions and channels use .net regular expressions. Also note that action is the
//only required parameter because you may want to match an event based only on 
//what the event is.
public struct VWEventCallback
{
	public Regex ActionMatch;
	public Regex ChannelMatch;
	public VWEventDelegate Function;
	
	public VWEventCallback(string exp, VWEventDelegate function) : 
		this(exp, VWEventProcessor.All, function)
	{}
	
	public VWEventCallback(string act, string ch, VWEventDelegate function)
		: this(
				new Regex("^"+act+"$", RegexOptions.Compiled),
				new Regex("^"+ch+"$", RegexOptions.Compiled),
				function)
	{
	}
	
	public VWEventCallback(Regex act, Regex ch, VWEventDelegate function)
	{
		ActionMatch = act;
		ChannelMatch = ch;
		Function = function;
	}
	
	public bool IsMatch(VWEvent evt)
	{
		// A null Action or Channel makes Regex.IsMatch throw an ArgumentNullException.
		return ActionMatch.IsMatch(evt.Action) && ChannelMatch.IsMatch(evt.Channel);
	}
}
