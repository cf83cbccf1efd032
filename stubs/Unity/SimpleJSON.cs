// Stand-in for the SimpleJSON plug-in: only the members the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// Reads JSON text into nodes.
	/// </summary>
	public static class JSON
	{
		/// <summary>
		/// Parses any JSON value (object, array, string, number, true, false, null). Text that is not
		/// JSON (also empty text) throws a FormatException naming the position.
		/// </summary>
		public static JSONNode Parse(string text)
		{
			return new JSONParser(text).ParseDocument();
		}
	}

	/// <summary>
	/// A node of a JSON document. Reading a key or an index that is not there gives a missing node:
	/// it equals null, converts to a null string, reads as 0, false and an empty array, and reading
	/// from it gives a missing node again, so chained reads never throw. A JSON null reads the same way.
	/// Setting a key or an index only does something on an object or an array.
	/// </summary>
	public abstract class JSONNode
	{
		public virtual JSONNode this[string key]
		{
			get { return JSONMissing.Instance; }
			set { }
		}

		public virtual JSONNode this[int index]
		{
			get { return JSONMissing.Instance; }
			set { }
		}

		/// <summary>
		/// Number of elements of an array or of keys of an object; 0 for anything else.
		/// </summary>
		public virtual int Count
		{
			get { return 0; }
		}

		/// <summary>
		/// The elements of an array or the values of an object, in order; empty for anything else.
		/// </summary>
		public virtual IEnumerable<JSONNode> Childs
		{
			get { return Array.Empty<JSONNode>(); }
		}

		/// <summary>
		/// The text of a string, number or boolean (without quotes); null for a JSON null or a missing
		/// node; the compact JSON text of an object or array.
		/// </summary>
		public virtual string Value
		{
			get { return ToString(); }
		}

		/// <summary>
		/// The value as an int (invariant culture; a fractional number is truncated); 0 if it is not a number.
		/// </summary>
		public int AsInt
		{
			get
			{
				string text = Value;

				if (text == null)
				{
					return 0;
				}

				int result;

				if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				{
					return result;
				}

				double number;

				if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
				    && number >= int.MinValue && number <= int.MaxValue)
				{
					return (int)number;
				}

				return 0;
			}
		}

		/// <summary>
		/// The value as a float (invariant culture); 0 if it is not a number.
		/// </summary>
		public float AsFloat
		{
			get
			{
				string text = Value;
				float result;

				if (text != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
				{
					return result;
				}

				return 0;
			}
		}

		/// <summary>
		/// True for true (any case) and for a non-zero number; false otherwise.
		/// </summary>
		public bool AsBool
		{
			get
			{
				string text = Value;

				if (text == null)
				{
					return false;
				}

				bool result;

				if (bool.TryParse(text.Trim(), out result))
				{
					return result;
				}

				double number;

				if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				{
					return number != 0;
				}

				return false;
			}
		}

		/// <summary>
		/// This node if it is an array; otherwise a new empty array (not attached to the document).
		/// </summary>
		public JSONArray AsArray
		{
			get
			{
				JSONArray array = this as JSONArray;
				return array ?? new JSONArray();
			}
		}

		/// <summary>
		/// True only for an object that has the key.
		/// </summary>
		public virtual bool HasKey(string key)
		{
			return false;
		}

		/// <summary>
		/// Compact JSON text; a string keeps its quotes.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			Write(builder);
			return builder.ToString();
		}

		/// <summary>
		/// Compact JSON text, as sent in messages. The prefix is not used.
		/// </summary>
		public string ToString(string prefix)
		{
			return ToString();
		}

		internal abstract void Write(StringBuilder builder);

		/// <summary>
		/// True for a JSON null and for a missing node: both equal null.
		/// </summary>
		internal virtual bool IsNull
		{
			get { return false; }
		}

		public static implicit operator JSONNode(string value)
		{
			return new JSONData(value);
		}

		public static implicit operator string(JSONNode node)
		{
			return node is null ? null : node.Value;
		}

		public static bool operator ==(JSONNode node, object other)
		{
			if (ReferenceEquals(node, other))
			{
				return true;
			}

			bool nodeIsNull = node is null || node.IsNull;
			JSONNode otherNode = other as JSONNode;
			bool otherIsNull = other is null || (otherNode is not null && otherNode.IsNull);

			return nodeIsNull && otherIsNull;
		}

		public static bool operator !=(JSONNode node, object other)
		{
			return !(node == other);
		}

		public override bool Equals(object other)
		{
			return this == other;
		}

		public override int GetHashCode()
		{
			return IsNull ? 0 : RuntimeHelpers.GetHashCode(this);
		}

		internal static void WriteString(StringBuilder builder, string text)
		{
			builder.Append('"');

			foreach (char c in text)
			{
				switch (c)
				{
					case '"':
						builder.Append("\\\"");
						break;
					case '\\':
						builder.Append("\\\\");
						break;
					case '\b':
						builder.Append("\\b");
						break;
					case '\f':
						builder.Append("\\f");
						break;
					case '\n':
						builder.Append("\\n");
						break;
					case '\r':
						builder.Append("\\r");
						break;
					case '\t':
						builder.Append("\\t");
						break;
					default:
						if (c < ' ')
						{
							builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						}
						else
						{
							builder.Append(c);
						}
						break;
				}
			}

			builder.Append('"');
		}
	}

	/// <summary>
	/// A JSON object: keys in the order they were first set. Setting a key adds or replaces it.
	/// </summary>
	public class JSONClass : JSONNode
	{
		private readonly List<string> keys = new List<string>();
		private readonly Dictionary<string, JSONNode> values = new Dictionary<string, JSONNode>();

		public override JSONNode this[string key]
		{
			get
			{
				JSONNode value;

				if (key != null && values.TryGetValue(key, out value))
				{
					return value;
				}

				return JSONMissing.Instance;
			}
			set
			{
				if (!values.ContainsKey(key))
				{
					keys.Add(key);
				}

				values[key] = value is null || value is JSONMissing ? new JSONData(null) : value;
			}
		}

		/// <summary>
		/// The value of the index-th key.
		/// </summary>
		public override JSONNode this[int index]
		{
			get
			{
				if (index < 0 || index >= keys.Count)
				{
					return JSONMissing.Instance;
				}

				return values[keys[index]];
			}
		}

		public override int Count
		{
			get { return keys.Count; }
		}

		public override IEnumerable<JSONNode> Childs
		{
			get
			{
				foreach (string key in keys.ToArray())
				{
					yield return values[key];
				}
			}
		}

		public override bool HasKey(string key)
		{
			return key != null && values.ContainsKey(key);
		}

		internal override void Write(StringBuilder builder)
		{
			builder.Append('{');

			for (int i = 0; i < keys.Count; i++)
			{
				if (i > 0)
				{
					builder.Append(',');
				}

				WriteString(builder, keys[i]);
				builder.Append(':');
				values[keys[i]].Write(builder);
			}

			builder.Append('}');
		}
	}

	/// <summary>
	/// A JSON array. Setting an index past the end (or a negative one) appends.
	/// </summary>
	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		private readonly List<JSONNode> items = new List<JSONNode>();

		public override JSONNode this[int index]
		{
			get
			{
				if (index < 0 || index >= items.Count)
				{
					return JSONMissing.Instance;
				}

				return items[index];
			}
			set
			{
				JSONNode item = value is null || value is JSONMissing ? new JSONData(null) : value;

				if (index < 0 || index >= items.Count)
				{
					items.Add(item);
				}
				else
				{
					items[index] = item;
				}
			}
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public override IEnumerable<JSONNode> Childs
		{
			get
			{
				foreach (JSONNode item in items.ToArray())
				{
					yield return item;
				}
			}
		}

		public IEnumerator<JSONNode> GetEnumerator()
		{
			return Childs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal override void Write(StringBuilder builder)
		{
			builder.Append('[');

			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0)
				{
					builder.Append(',');
				}

				items[i].Write(builder);
			}

			builder.Append(']');
		}
	}

	/// <summary>
	/// A string, number, boolean or null. Value is its text; a string is written quoted, a number or
	/// boolean as it is, a null as null.
	/// </summary>
	public class JSONData : JSONNode
	{
		internal enum DataKind
		{
			String,
			Literal,
			Null
		}

		private readonly string text;
		private readonly DataKind kind;

		/// <summary>
		/// A string value; a null string gives a JSON null.
		/// </summary>
		public JSONData(string value)
		{
			text = value;
			kind = value == null ? DataKind.Null : DataKind.String;
		}

		internal JSONData(string text, DataKind kind)
		{
			this.text = kind == DataKind.Null ? null : text;
			this.kind = kind;
		}

		public override string Value
		{
			get { return text; }
		}

		internal override bool IsNull
		{
			get { return kind == DataKind.Null; }
		}

		internal override void Write(StringBuilder builder)
		{
			switch (kind)
			{
				case DataKind.String:
					WriteString(builder, text);
					break;
				case DataKind.Literal:
					builder.Append(text);
					break;
				default:
					builder.Append("null");
					break;
			}
		}
	}

	/// <summary>
	/// What reading an absent key or index gives.
	/// </summary>
	internal sealed class JSONMissing : JSONNode
	{
		public static readonly JSONMissing Instance = new JSONMissing();

		private JSONMissing()
		{
		}

		public override string Value
		{
			get { return null; }
		}

		internal override bool IsNull
		{
			get { return true; }
		}

		internal override void Write(StringBuilder builder)
		{
			builder.Append("null");
		}
	}

	/// <summary>
	/// Recursive-descent reader of JSON text (RFC 8259).
	/// </summary>
	internal sealed class JSONParser
	{
		private readonly string text;
		private int position;

		public JSONParser(string text)
		{
			this.text = text ?? string.Empty;
		}

		public JSONNode ParseDocument()
		{
			SkipWhitespace();
			JSONNode node = ParseValue();
			SkipWhitespace();

			if (position < text.Length)
			{
				throw Error("unexpected text after the value");
			}

			return node;
		}

		private JSONNode ParseValue()
		{
			if (position >= text.Length)
			{
				throw Error("unexpected end of text");
			}

			char c = text[position];

			switch (c)
			{
				case '{':
					return ParseObject();
				case '[':
					return ParseArray();
				case '"':
					return new JSONData(ParseString(), JSONData.DataKind.String);
				case 't':
					ExpectWord("true");
					return new JSONData("true", JSONData.DataKind.Literal);
				case 'f':
					ExpectWord("false");
					return new JSONData("false", JSONData.DataKind.Literal);
				case 'n':
					ExpectWord("null");
					return new JSONData(null, JSONData.DataKind.Null);
				default:
					if (c == '-' || (c >= '0' && c <= '9'))
					{
						return new JSONData(ParseNumber(), JSONData.DataKind.Literal);
					}

					throw Error("unexpected character '" + c + "'");
			}
		}

		private JSONClass ParseObject()
		{
			JSONClass node = new JSONClass();
			position++;
			SkipWhitespace();

			if (Peek() == '}')
			{
				position++;
				return node;
			}

			while (true)
			{
				SkipWhitespace();

				if (Peek() != '"')
				{
					throw Error("expected a key string");
				}

				string key = ParseString();
				SkipWhitespace();
				Expect(':');
				SkipWhitespace();
				node[key] = ParseValue();
				SkipWhitespace();

				if (Peek() == ',')
				{
					position++;
					continue;
				}

				Expect('}');
				return node;
			}
		}

		private JSONArray ParseArray()
		{
			JSONArray node = new JSONArray();
			position++;
			SkipWhitespace();

			if (Peek() == ']')
			{
				position++;
				return node;
			}

			while (true)
			{
				SkipWhitespace();
				node[node.Count] = ParseValue();
				SkipWhitespace();

				if (Peek() == ',')
				{
					position++;
					continue;
				}

				Expect(']');
				return node;
			}
		}

		private string ParseString()
		{
			position++;
			StringBuilder builder = new StringBuilder();

			while (true)
			{
				if (position >= text.Length)
				{
					throw Error("unterminated string");
				}

				char c = text[position++];

				if (c == '"')
				{
					return builder.ToString();
				}

				if (c < ' ')
				{
					throw Error("control character in string");
				}

				if (c != '\\')
				{
					builder.Append(c);
					continue;
				}

				if (position >= text.Length)
				{
					throw Error("unterminated escape");
				}

				char escape = text[position++];

				switch (escape)
				{
					case '"':
					case '\\':
					case '/':
						builder.Append(escape);
						break;
					case 'b':
						builder.Append('\b');
						break;
					case 'f':
						builder.Append('\f');
						break;
					case 'n':
						builder.Append('\n');
						break;
					case 'r':
						builder.Append('\r');
						break;
					case 't':
						builder.Append('\t');
						break;
					case 'u':
						int code;

						if (position + 4 > text.Length
						    || !int.TryParse(text.Substring(position, 4), NumberStyles.AllowHexSpecifier,
						                     CultureInfo.InvariantCulture, out code))
						{
							throw Error("bad \\u escape");
						}

						builder.Append((char)code);
						position += 4;
						break;
					default:
						throw Error("bad escape '\\" + escape + "'");
				}
			}
		}

		private string ParseNumber()
		{
			int start = position;

			if (Peek() == '-')
			{
				position++;
			}

			if (Peek() == '0')
			{
				position++;
			}
			else if (!SkipDigits())
			{
				throw Error("bad number");
			}

			if (Peek() == '.')
			{
				position++;

				if (!SkipDigits())
				{
					throw Error("bad number");
				}
			}

			if (Peek() == 'e' || Peek() == 'E')
			{
				position++;

				if (Peek() == '+' || Peek() == '-')
				{
					position++;
				}

				if (!SkipDigits())
				{
					throw Error("bad number");
				}
			}

			return text.Substring(start, position - start);
		}

		private bool SkipDigits()
		{
			int start = position;

			while (position < text.Length && text[position] >= '0' && text[position] <= '9')
			{
				position++;
			}

			return position > start;
		}

		private void ExpectWord(string word)
		{
			if (string.CompareOrdinal(text, position, word, 0, word.Length) != 0)
			{
				throw Error("unexpected word");
			}

			position += word.Length;
		}

		private void Expect(char c)
		{
			if (Peek() != c)
			{
				throw Error("expected '" + c + "'");
			}

			position++;
		}

		private char Peek()
		{
			return position < text.Length ? text[position] : '\0';
		}

		private void SkipWhitespace()
		{
			while (position < text.Length)
			{
				char c = text[position];

				if (c != ' ' && c != '\t' && c != '\n' && c != '\r')
				{
					break;
				}

				position++;
			}
		}

		private FormatException Error(string message)
		{
			return new FormatException("Invalid JSON at position " + position + ": " + message + ".");
		}
	}
}
