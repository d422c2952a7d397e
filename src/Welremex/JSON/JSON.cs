/*
 * Converts between JSON text and JSONNode trees using System.Text.Json. Reading parses the whole
 * text into a JsonDocument and copies it recursively into new nodes, so nothing from the document
 * is used after the call. Writing walks the tree recursively into a Utf8JsonWriter over a memory
 * stream and returns the UTF-8 text. Deserialize adds the file check and logging around reading,
 * and Serialize creates the folder before writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Welremex.JSON
{
	/// <summary>
	/// Reads and writes JSON files as JSONNode trees. Files are written indented.
	/// </summary>
	public static class JSON
	{
		/// <summary>
		/// Without these options, a comment or a comma after the last item makes JsonDocument.Parse
		/// throw, and Deserialize then returns false.
		/// </summary>
		private static readonly JsonDocumentOptions ReadOptions = new JsonDocumentOptions
		{
			CommentHandling = JsonCommentHandling.Skip,
			AllowTrailingCommas = true
		};

		private static readonly JsonWriterOptions WriteOptions = new JsonWriterOptions
		{
			Indented = true,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
		};

		/// <summary>
		/// False with a null node when the file is missing (logged only if errorIfMissing) or does
		/// not parse (always logged).
		/// </summary>
		public static bool Deserialize(string path, out JSONNode node, bool errorIfMissing)
		{
			// Set before any check so that every false return hands back null.
			node = null;
			if (!File.Exists(path))
			{
				if (errorIfMissing)
				{
					Log.WriteError<string>("JSON file {0} does not exist", path);
				}
				return false;
			}
			try
			{
				node = Parse(File.ReadAllText(path));
				return true;
			}
			catch (Exception e)
			{
				// Any exception lands here, both IO failures and JsonException for bad syntax, so
				// a caller only sees false.
				Log.WriteException<string>("Failed to read JSON file {0}", e, path);
				return false;
			}
		}

		/// <summary>
		/// Logs a missing file and returns null on any failure, so callers must check for null.
		/// </summary>
		public static JSONNode Deserialize(string path)
		{
			JSONNode node;
			Deserialize(path, out node, true);
			return node;
		}

		public static JSONNode DeserializeFromReader(StreamReader reader)
		{
			// Unlike Deserialize, this does not catch anything: a parse error reaches the caller.
			return Parse(reader.ReadToEnd());
		}

		/// <summary>
		/// Creates the file's folder when it does not exist yet.
		/// </summary>
		public static void Serialize(string path, JSONNode node)
		{
			string folder = Path.GetDirectoryName(path);
			// GetDirectoryName gives an empty string for a bare name such as "a.json", and
			// Directory.CreateDirectory throws on an empty string.
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}
			File.WriteAllText(path, ToText(node));
		}

		public static void SerializeToWriter(JSONNode node, StringWriter writer)
		{
			writer.Write(ToText(node));
		}

		private static JSONNode Parse(string text)
		{
			// Disposing the document returns its pooled memory, and its elements become unusable.
			// That is why FromElement copies every value out.
			using (JsonDocument document = JsonDocument.Parse(text, ReadOptions))
			{
				return FromElement(document.RootElement);
			}
		}

		private static JSONNode FromElement(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					JSONNode obj = new JSONNode(NodeType.Object);
					foreach (JsonProperty property in element.EnumerateObject())
					{
						obj.SetChild(property.Name, FromElement(property.Value));
					}
					return obj;
				case JsonValueKind.Array:
					JSONNode array = new JSONNode(NodeType.Array);
					foreach (JsonElement item in element.EnumerateArray())
					{
						array.Add(FromElement(item));
					}
					return array;
				case JsonValueKind.String:
					return new JSONNode(NodeType.Value).SetAs<string>(element.GetString());
				// An integer that fits in a long is stored as a long, for example 42. Everything
				// else is stored as a double: 2.5, 1e30, or 9223372036854775808, which is one past
				// long.MaxValue.
				case JsonValueKind.Number:
					long integer;
					if (element.TryGetInt64(out integer))
					{
						return new JSONNode(NodeType.Value).SetAs<long>(integer);
					}
					return new JSONNode(NodeType.Value).SetAs<double>(element.GetDouble());
				case JsonValueKind.True:
					return new JSONNode(NodeType.Value).SetAs<bool>(true);
				case JsonValueKind.False:
					return new JSONNode(NodeType.Value).SetAs<bool>(false);
				// This covers JSON null, which is stored as a value node holding null, and Write
				// turns it back into null.
				default:
					return new JSONNode(NodeType.Value).SetAs<object>(null);
			}
		}

		private static string ToText(JSONNode node)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// The writer must be disposed, which flushes it, before the stream is read.
				// Reading inside this block could return incomplete text.
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, WriteOptions))
				{
					Write(writer, node);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static void Write(Utf8JsonWriter writer, JSONNode node)
		{
			if (node.NodeType == NodeType.Object)
			{
				writer.WriteStartObject();
				foreach (KeyValuePair<string, JSONNode> child in node.LoopObject())
				{
					writer.WritePropertyName(child.Key);
					Write(writer, child.Value);
				}
				writer.WriteEndObject();
				return;
			}
			if (node.NodeType == NodeType.Array)
			{
				writer.WriteStartArray();
				foreach (JSONNode item in node.LoopArray())
				{
					Write(writer, item);
				}
				writer.WriteEndArray();
				return;
			}
			// The checks are ordered. Null comes first because GetType would fail on it.
			object value = node.GetObject();
			if (value == null)
			{
				writer.WriteNullValue();
				return;
			}
			// Enums are written as their names, which ChangeType can parse back with Enum.Parse.
			if (value is Enum)
			{
				writer.WriteStringValue(value.ToString());
				return;
			}
			// Type.GetTypeCode reports an enum as its underlying integer type, so enums must
			// already be handled above.
			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.Boolean:
					writer.WriteBooleanValue((bool)value);
					break;
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
					// Every signed type and every unsigned type up to 32 bits fits in a long.
					// UInt64 gets its own case because Convert.ToInt64 throws OverflowException
					// above long.MaxValue.
					writer.WriteNumberValue(Convert.ToInt64(value));
					break;
				case TypeCode.UInt64:
					writer.WriteNumberValue((ulong)value);
					break;
				case TypeCode.Single:
					writer.WriteNumberValue((float)value);
					break;
				case TypeCode.Double:
					writer.WriteNumberValue((double)value);
					break;
				case TypeCode.Decimal:
					writer.WriteNumberValue((decimal)value);
					break;
				default:
					// Strings pass through unchanged. Any other type, such as char or DateTime, is
					// formatted with the invariant culture, so the output does not depend on the
					// machine's settings.
					writer.WriteStringValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
					break;
			}
		}
	}
}
