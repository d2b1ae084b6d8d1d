/*
 * Turns an event into a length-prefixed byte record and reads one back. Encode writes the header
 * fields, then eventData as tagged values, vectorStore as three floats per entry and integerStore
 * as variable-length integers. It caches the bytes in serialized and clears dirty, so later calls
 * reuse them until something such as SetTimestamp sets dirty again. Decode reads the same fields
 * in the same order, so the two must change together, and WriteValue and ReadValue carry the
 * tagged values recursively.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The wire form of an event: its length, then its fields, integers and lengths written with
/// VariableLengthInt, so one event can be read from a stream that holds several.
/// </summary>
public partial class VWEvent
{
	/// <summary>
	/// The tag byte written before each eventData value. Its number is the member's position, Null
	/// being 0 and List 9, so reordering or inserting members changes the wire form.
	/// </summary>
	enum ValueType : byte { Null, String, Int, Long, Bool, Float, Double, StringList, Table, List };

	public byte[] Encode()
	{
		if (!dirty)
			return serialized;

		MemoryStream body = new MemoryStream();
		BinaryWriter w = new BinaryWriter(body);
		VariableLengthInt.Write(w, _userId);
		WriteString(w, _userName);
		WriteString(w, _action);
		WriteString(w, _subject);
		WriteString(w, _channel);
		VariableLengthInt.Write(w, _createTime);
		VariableLengthInt.Write(w, _timestamp);
		VariableLengthInt.Write(w, _controllerId);
		VariableLengthInt.Write(w, (long)_deliveryRule);
		VariableLengthInt.Write(w, (long)_cachingRule);

		// Each store starts with its entry count, which Decode's loops use to know how many
		// entries follow. A key that is not a string fails the cast here.
		VariableLengthInt.Write(w, eventData.Count);
		foreach (DictionaryEntry entry in eventData) {
			WriteString(w, (string)entry.Key);
			WriteValue(w, entry.Value);
		}
		VariableLengthInt.Write(w, vectorStore.Count);
		foreach (DictionaryEntry entry in vectorStore) {
			VectorFloat v = (VectorFloat)entry.Value;
			WriteString(w, (string)entry.Key);
			w.Write(v.x);
			w.Write(v.y);
			w.Write(v.z);
		}
		VariableLengthInt.Write(w, integerStore.Count);
		foreach (KeyValuePair<string, long> entry in integerStore) {
			WriteString(w, entry.Key);
			VariableLengthInt.Write(w, entry.Value);
		}
		w.Flush();

		MemoryStream record = new MemoryStream();
		BinaryWriter r = new BinaryWriter(record);
		VariableLengthInt.Write(r, body.Length);
		r.Write(body.ToArray());
		r.Flush();

		serialized = record.ToArray();
		dirty = false;
		return serialized;
	}

	/// <summary>
	/// Reads exactly one event, blocking on a network stream until all of it has arrived.
	/// </summary>
	public static VWEvent Decode(Stream stream)
	{
		BinaryReader lengthReader = new BinaryReader(stream);
		// The length is cut to int. ReadBytes returns fewer bytes rather than throwing when the
		// stream ends early, which the check below turns into an EndOfStreamException.
		int length = (int)VariableLengthInt.Read(lengthReader);
		byte[] body = lengthReader.ReadBytes(length);
		if (body.Length < length)
			throw new EndOfStreamException("The event was cut short.");

		// The fields are read from a separate stream over this body alone, so reads never run past
		// this event into the next one.
		BinaryReader r = new BinaryReader(new MemoryStream(body));
		long userId = VariableLengthInt.Read(r);
		string userName = ReadString(r);
		string action = ReadString(r);
		string subject = ReadString(r);
		string channel = ReadString(r);
		// The delivery and caching rules passed here are placeholders. The decoded values replace
		// them just below, as they replace the times and the controller id.
		VWEvent evt = new VWEvent(userId, userName, action, subject, Delivery.Verified, Caching.NoCache, channel);
		evt._createTime = VariableLengthInt.Read(r);
		evt._timestamp = VariableLengthInt.Read(r);
		evt._controllerId = VariableLengthInt.Read(r);
		evt._deliveryRule = (Delivery)VariableLengthInt.Read(r);
		evt._cachingRule = (Caching)VariableLengthInt.Read(r);

		long count = VariableLengthInt.Read(r);
		for (long i = 0; i < count; i++) {
			string key = ReadString(r);
			evt.eventData[key] = ReadValue(r);
		}
		count = VariableLengthInt.Read(r);
		for (long i = 0; i < count; i++) {
			string key = ReadString(r);
			// C# evaluates arguments left to right, so the three reads fill x, y and z in the
			// order Encode wrote them.
			evt.vectorStore[key] = new VectorFloat(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
		}
		count = VariableLengthInt.Read(r);
		for (long i = 0; i < count; i++) {
			string key = ReadString(r);
			evt.integerStore[key] = VariableLengthInt.Read(r);
		}
		return evt;
	}

	/// <summary>
	/// The event server's stamp: the time at which it forwards the event.
	/// </summary>
	internal void SetTimestamp(long timestamp)
	{
		_timestamp = timestamp;
		// Marking dirty makes the next Encode rebuild the record instead of returning cached bytes
		// with the old timestamp.
		dirty = true;
	}

	/// <summary>
	/// Lists eventData, then vectors as (x, y, z), then integers. For hp = 5 and score = 10 it
	/// gives "hp=5 score=10", and an empty event gives an empty string.
	/// </summary>
	public string DataString()
	{
		StringBuilder sb = new StringBuilder();
		foreach (DictionaryEntry entry in eventData)
			sb.AppendFormat("{0}={1} ", entry.Key, ValueString(entry.Value));
		foreach (DictionaryEntry entry in vectorStore) {
			VectorFloat v = (VectorFloat)entry.Value;
			sb.AppendFormat("{0}=({1}, {2}, {3}) ", entry.Key, v.x, v.y, v.z);
		}
		foreach (KeyValuePair<string, long> entry in integerStore)
			sb.AppendFormat("{0}={1} ", entry.Key, entry.Value);
		return sb.ToString().TrimEnd();
	}

	static string ValueString(object value)
	{
		if (value == null)
			return "null";
		// Strings are checked first because a string is itself an IEnumerable of chars. An
		// ArrayList of 1, "x" and null becomes "[1, x, null]".
		if (value is string || !(value is IEnumerable))
			return value.ToString();
		List<string> parts = new List<string>();
		if (value is IDictionary) {
			foreach (DictionaryEntry entry in (IDictionary)value)
				parts.Add(entry.Key + ":" + ValueString(entry.Value));
		} else {
			foreach (object item in (IEnumerable)value)
				parts.Add(ValueString(item));
		}
		return "[" + string.Join(", ", parts.ToArray()) + "]";
	}

	static void WriteString(BinaryWriter w, string s)
	{
		// A null string is written as length -1 so ReadString can tell it apart from the empty
		// string, whose length is 0.
		if (s == null) {
			VariableLengthInt.Write(w, -1);
			return;
		}
		byte[] bytes = Encoding.UTF8.GetBytes(s);
		VariableLengthInt.Write(w, bytes.Length);
		w.Write(bytes);
	}

	static string ReadString(BinaryReader r)
	{
		long length = VariableLengthInt.Read(r);
		if (length < 0)
			return null;
		return Encoding.UTF8.GetString(r.ReadBytes((int)length));
	}

	/// <summary>
	/// The order of the checks matters. List&lt;string&gt; is caught before the general IList
	/// branch and gets the compact StringList tag, while other lists and dictionaries are written
	/// element by element with a tag each.
	/// </summary>
	static void WriteValue(BinaryWriter w, object value)
	{
		if (value == null) {
			w.Write((byte)ValueType.Null);
		} else if (value is string) {
			w.Write((byte)ValueType.String);
			WriteString(w, (string)value);
		} else if (value is int) {
			w.Write((byte)ValueType.Int);
			VariableLengthInt.Write(w, (int)value);
		} else if (value is long) {
			w.Write((byte)ValueType.Long);
			VariableLengthInt.Write(w, (long)value);
		} else if (value is bool) {
			w.Write((byte)ValueType.Bool);
			w.Write((bool)value);
		} else if (value is float) {
			w.Write((byte)ValueType.Float);
			w.Write((float)value);
		} else if (value is double) {
			w.Write((byte)ValueType.Double);
			w.Write((double)value);
		} else if (value is List<string>) {
			List<string> list = (List<string>)value;
			w.Write((byte)ValueType.StringList);
			VariableLengthInt.Write(w, list.Count);
			foreach (string s in list)
				WriteString(w, s);
		} else if (value is IDictionary) {
			IDictionary table = (IDictionary)value;
			w.Write((byte)ValueType.Table);
			VariableLengthInt.Write(w, table.Count);
			foreach (DictionaryEntry entry in table) {
				WriteValue(w, entry.Key);
				WriteValue(w, entry.Value);
			}
		} else if (value is IList) {
			IList list = (IList)value;
			w.Write((byte)ValueType.List);
			VariableLengthInt.Write(w, list.Count);
			foreach (object item in list)
				WriteValue(w, item);
		} else {
			throw new ArgumentException("An event cannot carry a " + value.GetType().Name + ".");
		}
	}

	static object ReadValue(BinaryReader r)
	{
		long count;
		// Reading mirrors WriteValue, except that a dictionary comes back as a Hashtable and any
		// other list as an ArrayList. A List<int> of 1 and 2 returns an ArrayList holding two
		// ints.
		switch ((ValueType)r.ReadByte()) {
			case ValueType.Null:
				return null;
			case ValueType.String:
				return ReadString(r);
			case ValueType.Int:
				return (int)VariableLengthInt.Read(r);
			case ValueType.Long:
				return VariableLengthInt.Read(r);
			case ValueType.Bool:
				return r.ReadBoolean();
			case ValueType.Float:
				return r.ReadSingle();
			case ValueType.Double:
				return r.ReadDouble();
			case ValueType.StringList:
				List<string> strings = new List<string>();
				count = VariableLengthInt.Read(r);
				for (long i = 0; i < count; i++)
					strings.Add(ReadString(r));
				return strings;
			case ValueType.Table:
				Hashtable table = new Hashtable();
				count = VariableLengthInt.Read(r);
				for (long i = 0; i < count; i++) {
					object key = ReadValue(r);
					table[key] = ReadValue(r);
				}
				return table;
			case ValueType.List:
				ArrayList list = new ArrayList();
				count = VariableLengthInt.Read(r);
				for (long i = 0; i < count; i++)
					list.Add(ReadValue(r));
				return list;
			default:
				throw new InvalidDataException("Unknown value type in event data.");
		}
	}
}
