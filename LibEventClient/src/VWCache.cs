using System;
using System.Collections.Generic;

//
// Event Cache Definition
// used owner's or server's last synchronized timestamp for timestamp; determined on a case-by-case basis.
public class VWCache
{
    protected Dictionary<string, VWCacheEntry> eventCache;

    public VWCache()
    {
        eventCache = new Dictionary<string, VWCacheEntry>();
    }

    public VWCacheEntry GetEntry(string action, string subject, string channel)
    {
        lock (eventCache)
        {
            // attempt to locate the target event in the cache
            string key = action + ":" + subject + ":" + channel;
            VWCacheEntry existing = null;
            if (eventCache.ContainsKey(key))
            {
                existing = eventCache[key];
            }
            return existing;
        }
    }

    public virtual bool Update(VWEvent e)
    {
        string key = EventKey(e);
        bool itemInserted = false;

        // Only Cache events are cached; any other rule returns false and leaves the cache
        // untouched.
        if (e.CachingRule == VWEvent.Caching.Cache)
        {
            lock (eventCache)
            {
                // attempt to locate the target event in the cache
                VWCacheEntry existing = null;
                if (eventCache.ContainsKey(key))
                {
                    existing = eventCache[key];
                }

                // record the event unless the cache holds a newer copy
                if ((existing == null) || (e.Timestamp >= existing.Data.Timestamp))
                {
                    // No previous copy of this event -- record event.
                    if (existing == null)
                    {
                        existing = new VWCacheEntry(e);
                        eventCache[key] = existing;
                    }
                    else
                    {
                        existing.Data = e;
                        existing.IsDirty = true;
                    }
                    itemInserted = true;
                }
            }
        }

        return itemInserted;
    }

    public List<VWCacheEntry> GetState()
    {
        lock (eventCache)
        {
            // Returns a copy of the list so callers can iterate without the lock, but the entries
            // are shared and can still change.
            return new List<VWCacheEntry>(eventCache.Values);
        }
    }

    //
    // Removal Convenience Routines
    public void RemoveEntry(string cacheKey)
    {
        lock (eventCache)
        {
            // remove the entry at the event's computed key
            InnerRemoveEntry(cacheKey);
        }
    }

    /// <summary>
    /// Callers must already hold the eventCache lock; this is the hook subclasses override.
    /// </summary>
    protected virtual void InnerRemoveEntry(string cacheKey)
    {
        eventCache.Remove(cacheKey);
    }

    public void Clear()
    {
        lock (eventCache)
        {
            eventCache.Clear();
        }
    }

    //
    // Advanced Removal Routines
    // (Users)

    public void RemoveUserEntries(long userId)
    {
        // Keys are gathered first and removed afterwards because removing from a Dictionary while
        // enumerating it throws.
        List<string> purged = new List<string>();
        lock (eventCache)
        {
            // flag cached items from user for purge
            foreach (String cacheKey in eventCache.Keys)
            {
                VWCacheEntry entry = eventCache[cacheKey];
                if (entry.Data.UserId == userId)
                {
                    purged.Add(cacheKey);
                }
            }

            // pare away all purged entries
            foreach (string cachekey in purged) InnerRemoveEntry(cachekey);
        }
    }

    // (Channels)
    public void RemoveChannelEntries(string channel)
    {
        List<string> purged = new List<string>();
        lock (eventCache)
        {
            // flag cached items from channel for purge
            foreach (String cacheKey in eventCache.Keys)
            {
                VWCacheEntry entry = eventCache[cacheKey];
                if (entry.Data.Channel == channel)
                {
                    purged.Add(cacheKey);
                }
            }

            // pare away all purged entries
            foreach (string cachekey in purged) InnerRemoveEntry(cachekey);
        }
    }

    // (Objects)
    public void RemoveObject(string subject, string channel)
    {
        lock (eventCache)
        {
            List<string> purged = new List<string>();

            // flag cached items for the object for purge
            foreach (VWCacheEntry entry in eventCache.Values)
            {
                if (entry.Data.Subject == subject && (entry.Data.Channel == channel))
                {
                    // The key is recomputed from the event, which matches the stored key because
                    // entries are stored under EventKey of their data.
                    purged.Add(entry.Key);
                }
            }

            // pare away all purged entries
            foreach (string cachekey in purged) InnerRemoveEntry(cachekey);
        }
    }

    //
    // Cache Invalidation

    public void InvalidateUser(long userId)
    {
        lock (eventCache)
        {
            foreach (VWCacheEntry entry in eventCache.Values)
            {
                if (entry.Data.UserId == userId)
                {
                    // Resets timestamps in place, so the next Update for these keys should beat
                    // the cached copy in the newer-copy check.
                    entry.Data.ResetTimestamp();
                }
            }
        }
    }

    public void InvalidateObject(string subject, string channel)
    {
        lock (eventCache)
        {
            foreach (VWCacheEntry entry in eventCache.Values)
            {
                if (entry.Data.Channel == channel && entry.Data.Subject == subject)
                {
                    entry.Data.ResetTimestamp();
                }
            }
        }
    }

    public static string EventKey(VWEvent e)
    {
        return e.Action + ":" + e.Subject + ":" + e.Channel;
    }

    public string Log()
    {
        string contents = "* Cache Contents:";
        lock (eventCache)
        {
            foreach (VWCacheEntry entry in eventCache.Values)
            {
                contents += "\n\t" + (entry.IsDirty ? "Dirty" : "Clean") + ": " + entry.Data.ToString();
            }
        }
        return contents;
    }
}

/// <summary>
/// One cached event; Sent is rebuilt from every assigned Data value, so it follows each
/// replacement.
/// </summary>
public class VWCacheEntry
{
    public bool IsDirty;

    private VWEvent _data;
    public VWEvent Data
    {
        get { return _data; }
        set { _data = value; Sent = new VWEvent(value); }
    }

    public string Key
    {
        get { return VWCache.EventKey(Data); }
    }

    public VWEvent Sent;

    public VWCacheEntry(VWEvent e)
    {
        // Goes through the Data setter so Sent is filled in from the start.
        Data = e;
        IsDirty = true;
    }

}
