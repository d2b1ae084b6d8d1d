/*
 * Models one node of a channel tree: each channel holds its directly joined hosts by user id, an
 * optional member limit, a parent, children and a slash-joined absolute path. Channels whose path
 * has been computed are registered in the static ChannelsByPath map, which FindChannel consults
 * whichever instance it is called on. Attaching through Superchannel recomputes paths for the
 * whole subtree and invalidates the cached aggregate membership of the channel and its ancestors,
 * which CollectUsers rebuilds on demand. Pruning, user removal and the channel searches recurse
 * down through subchannels.
 */
using System;
using System.Collections.Generic;

public class VWChannel
{
    public const int UnlimitedMembership = -1; 

    string channelId;
    string absolutePath;

    VWChannel superchannel = null;
    Dictionary<long, VWHost> clients = new Dictionary<long, VWHost>();
    List<VWChannel> subchannels = new List<VWChannel>();

    public VWChannel(string id)
    {
        this.channelId = id;
        this.absolutePath = id;
    }

    /// <summary>
    /// Shared by all channels and keyed by full path; a channel appears here only after UpdatePath
    /// runs, which the constructor does not call.
    /// </summary>
    public static Dictionary<string, VWChannel> ChannelsByPath = new Dictionary<string,VWChannel>();

    public string Name
    {
        get { return this.channelId; }
    }

    public List<VWHost> Clients
    {
        get { return new List<VWHost>(this.clients.Values); }
    }

    public string Path
    {
        get { return this.absolutePath; }
    }

    public VWChannel Superchannel
    {
        get
        {
            return this.superchannel;
        }
        set
        {
            if (this.superchannel != null)
            {
                this.superchannel.subchannels.Remove(this);
                this.superchannel.FlagMembershipCache();
                this.superchannel = null;
            }
            // Attaching flags this channel, and through it every new ancestor, so their cached
            // membership is rebuilt; UpdatePath then re-registers this subtree under the new
            // prefix.
            if (value != null)
            {
                value.subchannels.Add(this);
                this.superchannel = value;
                FlagMembershipCache();
            }

            UpdatePath();
        }
    }

    public List<VWChannel> Subchannels
    {
        get { return new List<VWChannel>(this.subchannels); }
    }

    int memberLimit = UnlimitedMembership;
    public int MemberLimit
    {
        get { return this.memberLimit; }
        set { this.memberLimit = value; }
    }

    public int MemberCount
    {
        get { return this.clients.Count; }
    }

    //
    // HIERARCHY MANAGEMENT

    public void Add(VWChannel newSub)
    {
        newSub.Superchannel = this;
    }

    public bool AddClient(VWHost client)
    {
        // A full channel refuses even a host already in it: with a limit of 2 and 2 members,
        // re-adding either returns false; a limit of 0, or any negative value other than -1,
        // admits nobody.
        if (this.memberLimit == UnlimitedMembership || clients.Count < memberLimit)
        {
            this.clients[client.userId] = client;
            FlagMembershipCache();
            return true;
        }
        return false;
    }

    public void RemoveClient(long userId)
    {
        lock (this)
        {
            if (this.clients.ContainsKey(userId))
            {
                this.clients.Remove(userId);
            }
        }

        // Recursively remove the client from all subchannels.
        List<VWChannel> channelsToRemove = this.Subchannels;
        foreach (VWChannel channel in channelsToRemove)
        {
            channel.RemoveClient(userId);
        }

        FlagMembershipCache();
    }

    public void FlagMembershipCache()
    {
        this.membershipIsCached = false;

        // Ancestors aggregate their descendants' members, so invalidation must climb through every
        // ancestor.
        VWChannel super = this.Superchannel;
        if (super != null)
        {
            super.FlagMembershipCache();
        }
    }

    public VWHost GetClient(long userId)
    {
        lock (this)
        {
            if (this.clients.ContainsKey(userId))
            {
                return this.clients[userId];
            }
            return null;
        }
    }

    /// <summary>
    /// Exact string lookup in the shared map with no slash normalisation: with paths built by
    /// UpdatePath, a child of a root with an empty id is stored as "/game", so "game" is not found.
    /// </summary>
    public VWChannel FindChannel(string searchPath)
    {
        VWChannel found = null;
        if (ChannelsByPath.ContainsKey(searchPath))
        {
            found = ChannelsByPath[searchPath];
        }
        return found;
    }


    /// <summary>
    /// Post-order prune: each child first prunes its own empty descendants, and a child reporting
    /// true is then unregistered and detached here, so a whole empty branch disappears. The return
    /// value tells the caller whether this channel itself is now empty; a channel never detaches
    /// itself.
    /// </summary>
    public bool RemoveEmptyChannels()
    {
        List<VWChannel> channelsToPurge = new List<VWChannel>();
        foreach (VWChannel subchannel in this.subchannels)
        {
            if (subchannel.RemoveEmptyChannels())
            {
                channelsToPurge.Add(subchannel);
            }
        }

        // Detaching is deferred until the loop ends because it edits the subchannels list being
        // enumerated.
        foreach (VWChannel subchannel in channelsToPurge)
        {
            // The entry under the child's path goes first; the child is detached without the
            // Superchannel setter, whose UpdatePath would register it under its bare id, over a
            // top-level channel of that id.
            ChannelsByPath.Remove(subchannel.absolutePath);
            this.subchannels.Remove(subchannel);
            subchannel.superchannel = null;
        }

        return (this.subchannels.Count == 0) && (this.clients.Count == 0);
    }

    //
    // MEMBER COLLECTION

    override public string ToString()
    {
        return "VWChannel@" + this.Path;
    }

    public void CollectUsers(ref Dictionary<long, VWHost> collection)
    {
        // collect users from this subchannel
        if (membershipIsCached)
        {
            // The cached set already includes all descendants, so no recursion is needed while the
            // flag holds.
            foreach (KeyValuePair<long, VWHost> kvp in cachedMembership)
            {
                collection[kvp.Key] = kvp.Value;
            }
            return;
        }

        Dictionary<long, VWHost> members = new Dictionary<long, VWHost>();
        foreach (KeyValuePair<long, VWHost> kvp in this.clients)
        {
            members[kvp.Key] = kvp.Value;
        }

        // collect users from all subchannels
        foreach (VWChannel sub in this.subchannels)
        {
            sub.CollectUsers(ref members);
        }

        // save membership in case it hasn't changed since we last checked
        cachedMembership.Clear();
        // Keys are user ids, so a user joined to several channels in the subtree appears once.
        foreach (KeyValuePair<long, VWHost> kvp in members)
        {
            cachedMembership[kvp.Key] = kvp.Value;
            collection[kvp.Key] = kvp.Value;
        }
        membershipIsCached = true;
    }

    Dictionary<long, VWHost> cachedMembership = new Dictionary<long, VWHost>();
    bool membershipIsCached = false;

    public bool CollectActiveChannels(long userId, ref List<VWChannel> activeIn)
    {
        bool isMemberOfSubchannel = false;

        foreach (VWChannel subchannel in this.subchannels)
        {
            // Every child is visited, so each branch the user is active in is added to the list.
            isMemberOfSubchannel = subchannel.CollectActiveChannels(userId, ref activeIn) || isMemberOfSubchannel;
        }

        // Post-order adds put descendants before ancestors: a user in a/b yields b, then a, then
        // the channel this was called on.
        if (isMemberOfSubchannel || this.clients.ContainsKey(userId))
        {
            activeIn.Add(this);
            return true;
        }

        return false;
    }

    public void CollectJoinedChannels(long userId, ref List<VWChannel> joined)
    {
        foreach (VWChannel subchannel in this.subchannels)
        {
            subchannel.CollectJoinedChannels(userId, ref joined);
        }
        if (this.clients.ContainsKey(userId))
        {
            joined.Add(this);
        }
    }

    //
    // HIERARCHY UTILITIES

    public void UpdatePath()
    {
        VWChannel super = this.Superchannel;
        string myPath = String.Empty;
        // Paths join the parent's path and this id with a slash; under a parent whose path is
        // empty the result is "/game", and its child becomes "/game/lobby".
        if (super != null)
        {
            myPath = super.Path + "/";
        }

        string oldPath = this.absolutePath;
        lock (this)
        {
            this.absolutePath = myPath + this.channelId;
        }

        lock (ChannelsByPath)
        {
            // A new channel's old path is its bare id, which may be a different channel's entry,
            // so only this channel's own mapping is removed.
            if ((oldPath != String.Empty) && ChannelsByPath.ContainsKey(oldPath) && ChannelsByPath[oldPath] == this)
            {
                ChannelsByPath.Remove(oldPath);
            }

            ChannelsByPath[this.absolutePath] = this;
        }

        // update paths for all subchannels
        List<VWChannel> subchannels = this.Subchannels;
        // Descendants are recomputed after this channel's path is set, since each reads its
        // parent's Path.
        foreach (VWChannel subchannel in subchannels)
        {
            subchannel.UpdatePath();
        }
    }

}
