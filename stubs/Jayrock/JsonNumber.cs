// Replacement for the Jayrock JSON library: JsonNumber, a number kept as its JSON text.
using System;
using System.Globalization;

namespace Jayrock.Json
{
	public struct JsonNumber
	{
		private readonly string text;

		public JsonNumber(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			return text == null ? "0" : text;
		}

		public static explicit operator int(JsonNumber number)
		{
			return Convert.ToInt32(decimal.Parse(number.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture));
		}

		public static explicit operator long(JsonNumber number)
		{
			return Convert.ToInt64(decimal.Parse(number.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture));
		}

		public static explicit operator float(JsonNumber number)
		{
			return float.Parse(number.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public static explicit operator double(JsonNumber number)
		{
			return double.Parse(number.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}
}
