// Replacement for the Jayrock JSON library: JsonConvert, reading JSON text into values and typed objects and writing values as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace Jayrock.Json.Conversion
{
	public static class JsonConvert
	{
		// Gives a JsonObject, JsonArray, JsonNumber, string, bool or null.
		public static object Import(string text)
		{
			JsonDocumentOptions options = new JsonDocumentOptions();
			options.AllowTrailingCommas = true;
			options.CommentHandling = JsonCommentHandling.Skip;
			using (JsonDocument document = JsonDocument.Parse(text, options))
			{
				return Read(document.RootElement);
			}
		}

		public static object Import(Type type, string text)
		{
			return ConvertTo(Import(text), type);
		}

		public static string ExportToString(object value)
		{
			StringBuilder output = new StringBuilder();
			Write(output, value);
			return output.ToString();
		}

		private static object Read(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					JsonObject obj = new JsonObject();
					foreach (JsonProperty member in element.EnumerateObject())
					{
						obj.Put(member.Name, Read(member.Value));
					}
					return obj;
				case JsonValueKind.Array:
					JsonArray array = new JsonArray();
					foreach (JsonElement item in element.EnumerateArray())
					{
						array.Add(Read(item));
					}
					return array;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					return new JsonNumber(element.GetRawText());
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		// Turns a value read by Import(string) into the given type; names match without regard to
		// case, unknown names are skipped and absent ones keep their defaults.
		private static object ConvertTo(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
			{
				return value;
			}
			if (type.IsEnum)
			{
				if (value is string)
				{
					return Enum.Parse(type, (string)value, true);
				}
				return Enum.ToObject(type, ConvertTo(value, Enum.GetUnderlyingType(type)));
			}
			JsonArray array = value as JsonArray;
			if (array != null && type.IsArray)
			{
				Array result = Array.CreateInstance(type.GetElementType(), array.Count);
				for (int i = 0; i < array.Count; i++)
				{
					result.SetValue(ConvertTo(array[i], type.GetElementType()), i);
				}
				return result;
			}
			Type generic = type.IsGenericType ? type.GetGenericTypeDefinition() : null;
			if (array != null && (generic == typeof(List<>) || generic == typeof(IList<>)))
			{
				Type elementType = type.GetGenericArguments()[0];
				IList result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
				foreach (object item in array)
				{
					result.Add(ConvertTo(item, elementType));
				}
				return result;
			}
			JsonObject obj = value as JsonObject;
			if (obj != null && (generic == typeof(Dictionary<,>) || generic == typeof(IDictionary<,>)))
			{
				Type[] types = type.GetGenericArguments();
				IDictionary result = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(types));
				foreach (DictionaryEntry entry in obj)
				{
					result[ConvertTo(entry.Key, types[0])] = ConvertTo(entry.Value, types[1]);
				}
				return result;
			}
			if (obj != null)
			{
				object result = Activator.CreateInstance(type, true);
				foreach (DictionaryEntry entry in obj)
				{
					string name = (string)entry.Key;
					PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
					if (property != null && property.GetSetMethod(true) != null && property.GetIndexParameters().Length == 0)
					{
						object converted = ConvertTo(entry.Value, property.PropertyType);
						if (converted != null)
						{
							property.SetValue(result, converted, null);
						}
						continue;
					}
					FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
					if (field != null && !field.IsInitOnly)
					{
						object converted = ConvertTo(entry.Value, field.FieldType);
						if (converted != null)
						{
							field.SetValue(result, converted);
						}
					}
				}
				return result;
			}
			string text = value is bool ? ((bool)value ? "true" : "false") : value.ToString();
			if (type == typeof(string))
			{
				return text;
			}
			if (type == typeof(bool))
			{
				return bool.Parse(text);
			}
			if (type == typeof(float) || type == typeof(double))
			{
				return Convert.ChangeType(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
			}
			return Convert.ChangeType(decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
		}

		private static void Write(StringBuilder output, object value)
		{
			if (value == null)
			{
				output.Append("null");
			}
			else if (value is string || value is char || value is Enum)
			{
				WriteString(output, value.ToString());
			}
			else if (value is bool)
			{
				output.Append((bool)value ? "true" : "false");
			}
			else if (value is JsonNumber)
			{
				output.Append(value.ToString());
			}
			else if (value is float)
			{
				output.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is double)
			{
				output.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value.GetType().IsPrimitive || value is decimal)
			{
				output.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else if (value is IDictionary)
			{
				output.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					WriteMember(output, ref first, entry.Key.ToString(), entry.Value);
				}
				output.Append('}');
			}
			else if (value is IEnumerable)
			{
				output.Append('[');
				bool first = true;
				foreach (object item in (IEnumerable)value)
				{
					if (!first)
					{
						output.Append(',');
					}
					first = false;
					Write(output, item);
				}
				output.Append(']');
			}
			else
			{
				// Other objects: their public properties and fields, under camel-case names.
				output.Append('{');
				bool first = true;
				foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					if (property.GetGetMethod() != null && property.GetIndexParameters().Length == 0)
					{
						WriteMember(output, ref first, CamelCase(property.Name), property.GetValue(value, null));
					}
				}
				foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					WriteMember(output, ref first, CamelCase(field.Name), field.GetValue(value));
				}
				output.Append('}');
			}
		}

		private static void WriteMember(StringBuilder output, ref bool first, string name, object value)
		{
			if (!first)
			{
				output.Append(',');
			}
			first = false;
			WriteString(output, name);
			output.Append(':');
			Write(output, value);
		}

		private static string CamelCase(string name)
		{
			return name.Length == 0 ? name : char.ToLowerInvariant(name[0]) + name.Substring(1);
		}

		private static void WriteString(StringBuilder output, string text)
		{
			output.Append('"');
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': output.Append("\\\""); break;
					case '\\': output.Append("\\\\"); break;
					case '\b': output.Append("\\b"); break;
					case '\f': output.Append("\\f"); break;
					case '\n': output.Append("\\n"); break;
					case '\r': output.Append("\\r"); break;
					case '\t': output.Append("\\t"); break;
					default:
						if (c < ' ')
						{
							output.Append("\\u").Append(((int)c).ToString("x4"));
						}
						else
						{
							output.Append(c);
						}
						break;
				}
			}
			output.Append('"');
		}
	}
}
