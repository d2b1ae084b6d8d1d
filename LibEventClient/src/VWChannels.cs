/*
 * Manages the whole channel tree from a root channel with an empty id, resolving path strings to
 * channels, creating missing ones on demand and keeping joins, leaves and member limits in step. A
 * ReaderWriterLock guards the tree: lookups take the reader lock, and the public join and leave
 * calls take the writer lock before calling their Unsafe counterparts, which expect it held.
 * Aggregate host lists are cached per requested path and dropped for a channel and all its
 * ancestors when its membership changes. Leaving also prunes empty channels.
 */
using System;
using System.Collections.Generic;
using System.Threading;

public class VWChannels
{
    VWChannel system;
    long nextUnusedChannel;
    /// <summary>
    /// Keyed by the path string callers pass in; each list holds the hosts of that channel and all
    /// its descendants.
    /// </summary>
    Dictionary<string, List<VWHost>> cachedChannelHosts;

	ReaderWriterLock ChannelTreeLock = new ReaderWriterLock();
	Object UnusedChannelLock = new Object();

    public VWChannels()
    {
        this.nextUnusedChannel = 0;
        this.system = new VWChannel(String.Empty);
        this.system.UpdatePath();

        cachedChannelHosts = new Dictionary<string, List<VWHost>>();
    }

    public string GetUnusedChannel()
    {
		lock(UnusedChannelLock) {
			return (this.nextUnusedChannel++).ToString();
		}
    }

    public VWChannel FindAppChannel(VWChannel c)
    {
		ChannelTreeLock.AcquireReaderLock(-1);
		try {
			// Climbs to the ancestor whose parent is the root, the top-level channel; the root
			// itself, or a channel detached from the tree, yields null.
			for (; ((c != null) && (c.Superchannel != this.system)); c = c.Superchannel) ;
			return c;
		} finally {
			ChannelTreeLock.ReleaseReaderLock();
		}
	}

    public List<VWChannel> GetActiveChannels(long userId)
    {
		ChannelTreeLock.AcquireReaderLock(-1);
		try {
			List<VWChannel> activeChannels = new List<VWChannel>();
			// The root adds itself whenever the user is found anywhere, so a non-empty result
			// always ends with it.
			system.CollectActiveChannels(userId, ref activeChannels);
			return activeChannels;
		} finally {
			ChannelTreeLock.ReleaseReaderLock();
		}
	}

    public List<VWChannel> GetJoinedChannels(long userId)
    {
		ChannelTreeLock.AcquireReaderLock(-1);
		try {
			List<VWChannel> joinedChannels = new List<VWChannel>();
			system.CollectJoinedChannels(userId, ref joinedChannels);
			return joinedChannels;
		} finally {
			ChannelTreeLock.ReleaseReaderLock();
		}
	}

    public List<long> GetChannelUsers(string channelPath)
    {
        List<VWHost> hosts = GetChannelHosts(channelPath);

        List<long> users = new List<long>();
        foreach (VWHost host in hosts)
        {
            users.Add(host.userId);
        }
        return users;
    }

    public List<VWHost> GetChannelHosts(string channelPath)
    {
        ChannelTreeLock.AcquireReaderLock(-1);
        try
        {
            if (this.cachedChannelHosts.ContainsKey(channelPath))
            {
                return new List<VWHost>(this.cachedChannelHosts[channelPath]);
            }

            // Upgrading can let another writer in first, so the entry is rebuilt unconditionally
            // rather than rechecked.
            LockCookie lc = ChannelTreeLock.UpgradeToWriterLock(-1);
            try
            {
                Dictionary<long, VWHost> collection = new Dictionary<long, VWHost>();
                VWChannel channelContainer = this.system.FindChannel(channelPath);
                if (channelContainer != null)
                {
                    channelContainer.CollectUsers(ref collection);
                    this.cachedChannelHosts[channelPath] = new List<VWHost>(collection.Values);
                }
                else
                {
                    // An unknown path caches an empty list, so later calls skip the tree until
                    // that key is cleared.
                    this.cachedChannelHosts[channelPath] = new List<VWHost>();
                }

				Log.Debug( "Caching " + cachedChannelHosts[channelPath].Count + " users in '" + channelPath + "'");
                return new List<VWHost>(this.cachedChannelHosts[channelPath]);
            }
            finally
            {
                // Downgrading restores the reader lock held before the upgrade, which the outer
                // finally then releases.
                ChannelTreeLock.DowngradeFromWriterLock(ref lc);
            }
        }
        finally
        {
            ChannelTreeLock.ReleaseReaderLock();
        }
	}

    public void RemoveUser(long userId)
    {
        // Each removal takes the writer lock on its own; joined channels come children first, and
        // a child emptied by its removal may be pruned from the tree before its parent's turn.
        List<VWChannel> joinedChannels = GetJoinedChannels(userId);
        foreach (VWChannel channel in joinedChannels)
        {
            RemoveHostFromChannel(userId, channel.Path);
        }
    }

    public bool AddHostToChannel(VWHost host, string channelPath)
    {
		ChannelTreeLock.AcquireWriterLock( -1);
		try {
			return UnsafeAddHostToChannel(host, channelPath);
		} finally {
			ChannelTreeLock.ReleaseWriterLock();
		}

    }

    private bool UnsafeAddHostToChannel(VWHost host, string channelPath)
    {
		Log.Info("VWChannels: {0} is joining channel {1}", host.userId, channelPath);
		VWChannel channelContainer = this.system.FindChannel(channelPath);
		if (channelContainer == null)
		{
		    channelContainer = CreateChannel(channelPath);
		}

		// Clears the cached lists of this channel and every ancestor up to the root, since each
		// aggregates this channel's members.
		ClearHostCache(channelPath);
		return channelContainer.AddClient(host);
    }

    public void RemoveHostFromChannel(long userId, string channelPath)
    {
		ChannelTreeLock.AcquireWriterLock(-1);
		try {
			UnsafeRemoveHostFromChannel(userId, channelPath);
		} finally {
		    ChannelTreeLock.ReleaseWriterLock();
		}
	}

    private void ClearHostCache(string path)
    {
        VWChannel channel = system.FindChannel(path);
        while (channel != null)
        {
            // Removes entries under each channel's own Path rather than the caller's string,
            // climbing until past the root.
            cachedChannelHosts.Remove(channel.Path);
            channel = channel.Superchannel;
        }
    }

    public int GetMemberLimit(string channelPath)
    {
		ChannelTreeLock.AcquireReaderLock(-1);
		try {
			VWChannel channelContainer = this.system.FindChannel(channelPath);
			if (channelContainer == null)
			{
				return VWChannel.UnlimitedMembership;
			}
			else
			{
				return channelContainer.MemberLimit;
			}
		} finally {
			ChannelTreeLock.ReleaseReaderLock();
		}

    }

    public void SetMemberLimit(string channelPath, int limit)
    {
		ChannelTreeLock.AcquireWriterLock(-1);
		try {
			VWChannel channelContainer = this.system.FindChannel(channelPath);
			if (channelContainer == null)
			{
				// Creating the channel lets a limit be set before anyone joins; the prune after a
				// leave ignores limits, so such an empty channel can later be removed with its
				// limit.
				channelContainer = CreateChannel(channelPath);
			}

			channelContainer.MemberLimit = limit;
		} finally {
			ChannelTreeLock.ReleaseWriterLock();
		}
	}

    public int GetMemberCount(string channelPath)
    {
		ChannelTreeLock.AcquireReaderLock(-1);
		try {
			VWChannel channelContainer = this.system.FindChannel(channelPath);
			if (channelContainer == null)
			{
				return 0;
			}
			else
			{
				return channelContainer.MemberCount;
			}
		} finally {
			ChannelTreeLock.ReleaseReaderLock();
		}
    }
    
    public VWChannel GetChannel(string channelPath)
    {
		ChannelTreeLock.AcquireReaderLock(-1);
		try {
			VWChannel channelContainer = this.system.FindChannel(channelPath);
			if (channelContainer == null)
			{
				// Never returns null: an unknown path is created, and a path with no names such as
				// "/" resolves to the root.
				LockCookie lc = ChannelTreeLock.UpgradeToWriterLock(-1);
				try
				{
				    channelContainer = CreateChannel(channelPath);
				}
				finally
				{
				    ChannelTreeLock.DowngradeFromWriterLock(ref lc);
				}
			}

			return channelContainer;
		} finally {
		    ChannelTreeLock.ReleaseReaderLock();
		}

	}

    //
    // MEMBERSHIP MANAGEMENT 

    private void UnsafeRemoveHostFromChannel(long userId, string channelPath)
    {
		Log.Info("VWChannels: {0} is leaving channel '{1}'", userId, channelPath);
		VWChannel channel = this.system.FindChannel(channelPath);
		if (channel != null)
		{
		    ClearHostCache(channelPath);
		    channel.RemoveClient(userId);
		    // A channel can only detach its children, so pruning starts at the parent to let this
		    // channel go too if now empty; that call also prunes empty siblings.
		    if (channel.Superchannel != null)
		    {
				channel.Superchannel.RemoveEmptyChannels(); // Purge useless empty channels
		    }
		    else
		    {
				channel.RemoveEmptyChannels(); // Purge useless empty channels
		    }
		}
    }

    private VWChannel CreateChannel(string channelPath)
    {
		// Create a new channel and insert it hierarchically
		string[] channelNames = channelPath.Split("/".ToCharArray());
		VWChannel channel = this.system;

		foreach (string newSubcName in channelNames)
		{
		    // Empty segments are skipped, so "game/lobby", "/game/lobby" and "game//lobby" all
		    // walk to the same channel.
		    if (newSubcName != String.Empty)
		    {
				VWChannel parent = channel;
				foreach (VWChannel s in channel.Subchannels)
				{
				    // Names match after trimming, so " game" reuses an existing "game".
				    if (newSubcName.Trim() == s.Name.Trim())
				    {
						channel = s;
				    }
				}

				if (channel == parent)
				{
				    VWChannel newSubC = new VWChannel(newSubcName);
				    // The Superchannel setter attaches the child and registers its path, e.g.
				    // "/game" then "/game/lobby".
				    newSubC.Superchannel = parent;
				    channel = newSubC;
				}
		    }
		}

		return channel;
    }

    //
    // UTILITIES

    public string DumpToString()
    {
		string members = "\n* Channels:";
		ChannelTreeLock.AcquireReaderLock(-1);
		try {
		    members += RecursiveChannelLog(this.system, 1);
		} finally {
		    ChannelTreeLock.ReleaseReaderLock();
		}
		return members;
    }

    string RecursiveChannelLog(VWChannel channel, int depth)
    {
		string tab = String.Empty;
		for (int i = 0; i < depth; i++) tab += "  ";

		string chlog = "\n" + tab + channel.ToString();
		if (channel.MemberLimit != VWChannel.UnlimitedMembership)
		{
		    chlog += " (" + channel.MemberCount + "/" + channel.MemberLimit + ")";
		}
		foreach (VWHost c in channel.Clients)
		{
		    chlog += "\n  " + tab + c.ToString();
		}
		foreach (VWChannel sub in channel.Subchannels)
		{
		    chlog += this.RecursiveChannelLog(sub, depth + 1);
		}
		return chlog;
    }

}
