// Replacement for the Jayrock JSON library: JsonObject, an ordered map of names to values.
using System.Collections.Specialized;

using Jayrock.Json.Conversion;

namespace Jayrock.Json
{
	public class JsonObject : OrderedDictionary
	{
		// A missing name gives null.
		public object this[string name]
		{
			get { return base[name]; }
			set { base[name] = value; }
		}

		public void Put(string name, object value)
		{
			this[name] = value;
		}

		// A first value is stored as it is; later values gather into a JsonArray under the name.
		public void Accumulate(string name, object value)
		{
			if (!Contains(name))
			{
				Put(name, value);
				return;
			}
			JsonArray values = this[name] as JsonArray;
			if (values == null)
			{
				values = new JsonArray();
				values.Add(this[name]);
				Put(name, values);
			}
			values.Add(value);
		}

		public override string ToString()
		{
			return JsonConvert.ExportToString(this);
		}
	}
}
