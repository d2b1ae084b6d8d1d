/*
 * Checks that events encoded one after another into a single stream decode in the same order with
 * every field intact, and that VariableLengthInt reads back each value it wrote, across signs and
 * widths.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Xunit;

public class EventWireTests
{
	[Fact]
	public void EventsWrittenBackToBackDecodeInOrderFieldByField()
	{
		VWEvent first = VWCommonEvents.Connect(42, "alice");
		first.ControllerId = 7;
		first.Set("text", "héllo");
		first.Set("count", 3);
		first.Set("flag", true);
		first.Set("list", new List<string> { "a", "", "c" });
		Hashtable users = new Hashtable();
		// The key is a long on purpose: a boxed int 5 and a boxed long 5 are different Hashtable
		// keys, so the lookup below must use 5L too.
		users[5L] = "bob";
		first.Set("users", users);
		first.Set("none", null);
		first.SetVector("position", 1.5f, -2f, 3.25f);
		first.SetInteger("big", -(1L << 40));
		first.SetFlag(3, true);
		VWEvent second = VWCommonEvents.AvatarUpdate(9, new VectorFloat(0, 1, 2), new VectorFloat(3, 4, 5), "game");

		MemoryStream stream = new MemoryStream();
		foreach (VWEvent e in new[] { first, second }) {
			byte[] bytes = e.Encode();
			stream.Write(bytes, 0, bytes.Length);
		}
		stream.Position = 0;
		VWEvent a = VWEvent.Decode(stream);
		VWEvent b = VWEvent.Decode(stream);
		// Each Decode has to consume exactly its own event's bytes, or the second event or this
		// check would fail.
		Assert.Equal(stream.Length, stream.Position);

		Assert.Equal(42, a.UserId);
		Assert.Equal("alice", a.UserName);
		Assert.Equal("connect", a.Action);
		Assert.Equal(string.Empty, a.Channel);
		Assert.Equal(first.CreateTime, a.CreateTime);
		Assert.Equal(first.Timestamp, a.Timestamp);
		Assert.Equal(7, a.ControllerId);
		Assert.Equal(VWEvent.Delivery.Verified, a.DeliveryRule);
		Assert.Equal(VWEvent.Caching.NoCache, a.CachingRule);
		Assert.Equal("héllo", a.Get("text"));
		Assert.Equal(3, a.Get("count"));
		Assert.Equal(true, a.Get("flag"));
		Assert.Equal(new List<string> { "a", "", "c" }, a.Get("list"));
		Assert.Equal("bob", ((Hashtable)a.Get("users"))[5L]);
		// Only the key's presence is checked for the null value.
		Assert.True(a.Contains("none"));
		Assert.Equal(-2f, a.GetVector("position").y);
		Assert.Equal(-(1L << 40), a.GetInteger("big"));
		Assert.True(a.GetFlag(3));
		Assert.False(a.GetFlag(2));

		Assert.Equal("avatar_9", b.Subject);
		Assert.Equal("game", b.Channel);
		Assert.Equal(VWEvent.Delivery.Unverified, b.DeliveryRule);
		Assert.Equal(VWEvent.Caching.Cache, b.CachingRule);
		Assert.Equal(4f, b.GetVector("rotation").y);
	}

	[Fact]
	public void VariableLengthIntRoundTripsSignsAndWidths()
	{
		// Covers zero, small values of both signs, the neighbours 63, 64 and -64, and values near
		// both ends of the long range.
		long[] values = { 0, 5, -1, 63, 64, -64, 100, short.MinValue, int.MaxValue, 1L << 50, long.MinValue + 1, long.MaxValue };
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		foreach (long v in values)
			VariableLengthInt.Write(w, v);
		ms.Position = 0;
		BinaryReader r = new BinaryReader(ms);
		foreach (long v in values)
			Assert.Equal(v, VariableLengthInt.Read(r));
		// No bytes may be left over after reading back every value written.
		Assert.Equal(ms.Length, ms.Position);
	}
}
