#region using

using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

#endregion using

namespace SimpleJSON
{
    //-----------------------------
    // Base Node

    public abstract class JSONNode
    {
        // Limit identifier
        public abstract JSONNodeType Tag { get; }

        // Readonly
        public virtual bool IsObject { get { return false; } }

        // Json Formatting, only objects keep it
        public virtual bool Inline
        {
            get { return false; }
            set { }
        }

        // Text of a string, number or bool; containers and missing values have none
        public virtual string Value { get { return ""; } }

        public virtual int Count { get { return 0; } }

        // Props
        // A node without entries reads every key as missing, and ignores writes.
        public virtual JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set { }
        }

        public virtual JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(this, null); }
            set { }
        }

        // Add, Remove
        public virtual void Add(string aKey, JSONNode aItem) { }

        // Without a key an array appends, and an object makes up a key.
        public virtual void Add(JSONNode aItem) { Add("", aItem); }

        public virtual JSONNode Remove(string aKey) { return null; }
        public virtual JSONNode Remove(int aIndex) { return null; }
        public virtual JSONNode Remove(JSONNode aNode) { return null; }

        public virtual IEnumerable<JSONNode> Children { get { yield break; } }

        // Baseline Enumerator: entries of an object, items of an array (with empty keys), nothing otherwise
        public virtual Enumerator GetEnumerator() { return new Enumerator(); }

        public struct Enumerator
        {
            private bool m_IsObject, m_IsArray;
            private Dictionary<string, JSONNode>.Enumerator m_Object;
            private List<JSONNode>.Enumerator m_Array;

            public Enumerator(Dictionary<string, JSONNode>.Enumerator aDictEnum) : this()
            {
                m_IsObject = true;
                m_Object = aDictEnum;
            }
            public Enumerator(List<JSONNode>.Enumerator aListEnum) : this()
            {
                m_IsArray = true;
                m_Array = aListEnum;
            }

            public KeyValuePair<string, JSONNode> Current
            {
                get
                {
                    if (m_IsObject)
                        return m_Object.Current;

                    if (m_IsArray)
                        return new KeyValuePair<string, JSONNode>("", m_Array.Current);

                    return new KeyValuePair<string, JSONNode>();
                }
            }

            public bool MoveNext()
            {
                if (m_IsObject)
                    return m_Object.MoveNext();

                if (m_IsArray)
                    return m_Array.MoveNext();

                return false;
            }
        }

        // Serialize
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            WriteToStringBuilder(sb, 0, 0, JSONTextMode.Compact);
            return sb.ToString();
        }

        internal abstract void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode);

        // Serialize Binary
        public abstract void SerializeBinary(BinaryWriter aWriter);

        internal static string Escape(string aText)
        {
            StringBuilder sb = new StringBuilder(aText.Length + 2);
            foreach (char c in aText)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        // Equality
        // JSONNull, a missing value (JSONLazyCreator) and C# null all equal each other.
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
                return true;

            bool aNull = a is null || a is JSONNull || a is JSONLazyCreator;
            bool bNull = b is null || b is JSONNull || b is JSONLazyCreator;
            if (aNull || bNull)
                return aNull && bNull;

            return a.Equals(b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        // Containers equal only themselves. A string, number or bool equals another one, or a
        // plain string, number or bool, with the same text: the string "1" equals the numbers 1 and 1.0.
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            JSONNode other = toNode(obj);
            return isValue(this) && !(other is null) && isValue(other) && Value == other.Value;
        }

        public override int GetHashCode()
        {
            return isValue(this) ? Value.GetHashCode() : base.GetHashCode();
        }

        static bool isValue(JSONNode aNode)
        {
            return aNode.Tag == JSONNodeType.String || aNode.Tag == JSONNodeType.Number || aNode.Tag == JSONNodeType.Boolean;
        }

        static JSONNode toNode(object obj)
        {
            if (obj is JSONNode node) return node;
            if (obj is string s) return s;
            if (obj is bool b) return b;
            if (obj is int i) return i;
            if (obj is long l) return l;
            if (obj is float f) return f;
            if (obj is double d) return d;
            return null;
        }

        // Conversions from plain values
        public static implicit operator JSONNode(string aValue)
        {
            if (aValue == null)
                return JSONNull.CreateOrGet();

            return new JSONString(aValue);
        }
        public static implicit operator JSONNode(int aValue) { return new JSONNumber(aValue); }
        public static implicit operator JSONNode(long aValue) { return new JSONNumber(aValue); }
        public static implicit operator JSONNode(double aValue) { return new JSONNumber(aValue); }
        public static implicit operator JSONNode(bool aValue) { return new JSONBool(aValue); }
        public static implicit operator JSONNode(float aValue)
        {
            // Through the float's shortest text, so 0.1f becomes 0.1 and not 0.100000001490116
            return new JSONNumber(double.Parse(aValue.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
        }

        // Conversions to plain values
        // A missing value or JSONNull gives the type's default (null for string); a string holding
        // a number converts like the number.
        public static implicit operator string(JSONNode aNode)
        {
            if (aNode == null)
                return null;

            return aNode.Value;
        }
        public static implicit operator int(JSONNode aNode) { return (int)toLong(aNode); }
        public static implicit operator long(JSONNode aNode) { return toLong(aNode); }
        public static implicit operator float(JSONNode aNode) { return (float)toDouble(aNode); }
        public static implicit operator double(JSONNode aNode) { return toDouble(aNode); }
        public static implicit operator bool(JSONNode aNode)
        {
            if (aNode == null)
                return false;

            // A present object or array is true; a value is true when it reads as true, as a
            // non-zero number, or as any other non-empty text.
            if (!isValue(aNode))
                return true;

            bool b;
            if (bool.TryParse(aNode.Value, out b))
                return b;

            double d;
            if (double.TryParse(aNode.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d != 0;

            return aNode.Value != "";
        }

        static double toDouble(JSONNode aNode)
        {
            double d;
            if (aNode == null || !double.TryParse(aNode.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return 0;

            return d;
        }

        static long toLong(JSONNode aNode)
        {
            // Whole numbers are read exactly; anything else goes through double and is truncated.
            long l;
            if (aNode != null && long.TryParse(aNode.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                return l;

            return (long)toDouble(aNode);
        }

        // Parse
        // Lenient: keys and plain values may be left unquoted ({id:5, name:abc}), strings may use
        // single quotes, and a trailing comma is allowed. Unquoted true, false and null become
        // their nodes, numbers become JSONNumber, anything else a JSONString. Empty text gives
        // JSONNull; malformed text throws FormatException.
        public static JSONNode Parse(string aJSON)
        {
            int pos = 0;
            if (aJSON != null)
                skipSpace(aJSON, ref pos);

            if (aJSON == null || pos >= aJSON.Length)
                return JSONNull.CreateOrGet();

            JSONNode result = parseElement(aJSON, ref pos);

            skipSpace(aJSON, ref pos);
            if (pos < aJSON.Length)
                throw parseError(aJSON, pos);

            return result;
        }

        static JSONNode parseElement(string aJSON, ref int pos)
        {
            skipSpace(aJSON, ref pos);
            if (pos >= aJSON.Length)
                throw parseError(aJSON, pos);

            char c = aJSON[pos];
            if (c == '{')
            {
                JSONObject obj = new JSONObject();
                pos++;
                for (bool first = true; !atEnd(aJSON, ref pos, '}', first); first = false)
                {
                    string key = aJSON[pos] == '\"' || aJSON[pos] == '\'' ? parseString(aJSON, ref pos) : parseToken(aJSON, ref pos);

                    skipSpace(aJSON, ref pos);
                    if (pos >= aJSON.Length || aJSON[pos] != ':')
                        throw parseError(aJSON, pos);

                    pos++;
                    obj[key] = parseElement(aJSON, ref pos);
                }
                return obj;
            }

            if (c == '[')
            {
                JSONArray arr = new JSONArray();
                pos++;
                for (bool first = true; !atEnd(aJSON, ref pos, ']', first); first = false)
                    arr.Add(parseElement(aJSON, ref pos));

                return arr;
            }

            if (c == '\"' || c == '\'')
                return new JSONString(parseString(aJSON, ref pos));

            string token = parseToken(aJSON, ref pos);
            if (token == "true")
                return new JSONBool(true);
            if (token == "false")
                return new JSONBool(false);
            if (token == "null")
                return JSONNull.CreateOrGet();

            double d;
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return new JSONNumber(d);

            return new JSONString(token);
        }

        // Called before each entry: true (stepping over aClose) when the container ends here,
        // otherwise steps over the comma that separates the entry from the one before.
        static bool atEnd(string aJSON, ref int pos, char aClose, bool aFirst)
        {
            skipSpace(aJSON, ref pos);
            if (!aFirst && pos < aJSON.Length && aJSON[pos] == ',')
            {
                pos++;
                skipSpace(aJSON, ref pos);
            }
            else if (!aFirst && pos < aJSON.Length && aJSON[pos] != aClose)
                throw parseError(aJSON, pos);

            if (pos >= aJSON.Length)
                throw parseError(aJSON, pos);

            if (aJSON[pos] != aClose)
                return false;

            pos++;
            return true;
        }

        static string parseString(string aJSON, ref int pos)
        {
            char quote = aJSON[pos++];
            StringBuilder sb = new StringBuilder();
            while (pos < aJSON.Length && aJSON[pos] != quote)
            {
                char c = aJSON[pos++];
                if (c == '\\' && pos < aJSON.Length)
                {
                    c = aJSON[pos++];
                    switch (c)
                    {
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                        case 't': c = '\t'; break;
                        case 'b': c = '\b'; break;
                        case 'f': c = '\f'; break;
                        case 'u':
                            if (pos + 4 > aJSON.Length || !int.TryParse(aJSON.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int code))
                                throw parseError(aJSON, pos);
                            c = (char)code;
                            pos += 4;
                            break;
                        // any other escaped character stands for itself: \" \\ \/ \'
                    }
                }
                sb.Append(c);
            }

            if (pos >= aJSON.Length)
                throw parseError(aJSON, pos);

            pos++;
            return sb.ToString();
        }

        // An unquoted key or value: everything up to a separator or white space
        static string parseToken(string aJSON, ref int pos)
        {
            int start = pos;
            while (pos < aJSON.Length && ",:[]{}\"".IndexOf(aJSON[pos]) < 0 && !char.IsWhiteSpace(aJSON[pos]))
                pos++;

            if (pos == start)
                throw parseError(aJSON, pos);

            return aJSON.Substring(start, pos - start);
        }

        static void skipSpace(string aJSON, ref int pos)
        {
            while (pos < aJSON.Length && (char.IsWhiteSpace(aJSON[pos]) || aJSON[pos] == '\uFEFF'))
                pos++;
        }

        static FormatException parseError(string aJSON, int pos)
        {
            if (pos >= aJSON.Length)
                return new FormatException("JSON Parse: unexpected end of text");

            return new FormatException("JSON Parse: unexpected '" + aJSON[pos] + "' at " + pos);
        }
    }
}
