// Replacement for the Jayrock JSON library: JsonArray, a list of JSON values.
using System.Collections;

using Jayrock.Json.Conversion;

namespace Jayrock.Json
{
	public class JsonArray : ArrayList
	{
		public override string ToString()
		{
			return JsonConvert.ExportToString(this);
		}
	}
}
