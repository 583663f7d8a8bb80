/*
 * Defines the JSON object node, which keeps its members in a string-keyed dictionary and exposes
 * them by key, by position, as children, and as text or binary output. Assigning or adding null
 * stores JSONNull.CreateOrGet() instead. Reading a missing key returns a JSONLazyCreator built
 * with this object and that key. JSON.Parse forwards to JSONNode.Parse.
 */
#region using

using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

#endregion using

namespace SimpleJSON
{
    //-----------------------------
    // Object Node

    public class JSONObject : JSONNode
    {
        // Custom Props
        // Inline
        bool inline;

        // Json Formatting
        public override bool Inline
        {
            get { return inline; }
            set { inline = value; }
        }
        // Limit identifier
        public override JSONNodeType Tag { get { return JSONNodeType.Object; } }

        // Readonly
        public override bool IsObject { get { return true; } }

        // Baseline Enumerator
        public override Enumerator GetEnumerator() { return new Enumerator(m_Dict.GetEnumerator()); }
        
        // Props
        public override JSONNode this[string aKey]
        {
            get
            {
                // Reading a missing key leaves m_Dict unchanged, since only the returned
                // JSONLazyCreator receives the key.
                if (m_Dict.ContainsKey(aKey))
                    return m_Dict[aKey];
                
                else
                    return new JSONLazyCreator(this, aKey);
            }
            set
            {
                if (value == null)
                    value = JSONNull.CreateOrGet();
                
                // An existing key is overwritten, so setting it twice keeps a single entry.
                if (m_Dict.ContainsKey(aKey))
                    m_Dict[aKey] = value;
                
                else
                    m_Dict.Add(aKey, value);
            }
        }

        public override JSONNode this[int aIndex]
        {
            get
            {
                // Position follows the dictionary's enumeration order, and an out-of-range index
                // gives null instead of throwing.
                if (aIndex < 0 || aIndex >= m_Dict.Count)
                    return null;

                return m_Dict.ElementAt(aIndex).Value;
            }
            set
            {
                if (value == null)
                    value = JSONNull.CreateOrGet();

                // An out-of-range assignment is silently ignored. Otherwise the entry at that
                // position keeps its key and only its value changes.
                if (aIndex < 0 || aIndex >= m_Dict.Count)
                    return;

                string key = m_Dict.ElementAt(aIndex).Key;
                m_Dict[key] = value;
            }
        }

        public override int Count { get { return m_Dict.Count; } }

        // Add, Remove
        public override void Add(string aKey, JSONNode aItem)
        {
            if (aItem == null)
                aItem = JSONNull.CreateOrGet();

            // A null or empty key gets a fresh GUID string as its key, so such items are never
            // merged with each other.
            if (!string.IsNullOrEmpty(aKey))
            {
                if (m_Dict.ContainsKey(aKey))
                    m_Dict[aKey] = aItem;
                else
                    m_Dict.Add(aKey, aItem);
            }
            else
                m_Dict.Add(Guid.NewGuid().ToString(), aItem);

        }
        public override JSONNode Remove(string aKey)
        {
            if (!m_Dict.ContainsKey(aKey))
                return null;

            JSONNode tmp = m_Dict[aKey];
            m_Dict.Remove(aKey);
            return tmp;
        }
        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_Dict.Count)
                return null;

            var item = m_Dict.ElementAt(aIndex);
            m_Dict.Remove(item.Key);
            return item.Value;
        }
        public override JSONNode Remove(JSONNode aNode)
        {
            try
            {
                // First() throws when no value == aNode, and the catch turns that into a null
                // return. Only the first matching entry is removed.
                var item = m_Dict.Where(k => k.Value == aNode).First();
                m_Dict.Remove(item.Key);
                return aNode;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Yields the values only, in dictionary order, and drops the keys.
        /// </summary>
        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (KeyValuePair<string, JSONNode> N in m_Dict)
                    yield return N.Value;
            }
        }

        // Serialize
        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
            aSB.Append('{');
            bool first = true;

            // Set the object inline
            if (inline)
                aMode = JSONTextMode.Compact;

            // aMode is passed down to each child, so an inline object prints itself and all its
            // nested nodes in compact form.
            foreach (var k in m_Dict)
            {
                // A comma goes before every key except the first.
                if (!first)
                    aSB.Append(',');

                first = false;

                // In indent mode each key starts a new line indented by aIndent + aIndentInc
                // spaces, and the closing brace returns to aIndent.
                if (aMode == JSONTextMode.Indent)
                    aSB.AppendLine();

                if (aMode == JSONTextMode.Indent)
                    aSB.Append(' ', aIndent + aIndentInc);

                aSB.Append('\"').Append(JSONNode.Escape(k.Key)).Append('\"');

                if (aMode == JSONTextMode.Compact)
                    aSB.Append(':');

                else
                    aSB.Append(" : ");

                k.Value.WriteToStringBuilder(aSB, aIndent + aIndentInc, aIndentInc, aMode);
            }
            
            if (aMode == JSONTextMode.Indent)
                aSB.AppendLine().Append(' ', aIndent);

            aSB.Append('}');
        }

        // Serialize Binary
        public override void SerializeBinary(BinaryWriter aWriter)
        {
            // The binary layout is a Class tag byte, then the member count as an int, then for
            // each member its key as a length-prefixed string followed by the value's own
            // encoding.
            aWriter.Write((byte)JSONBinaryTag.Class);
            aWriter.Write(m_Dict.Count);

            foreach (string K in m_Dict.Keys)
            {
                aWriter.Write(K);
                m_Dict[K].SerializeBinary(aWriter);
            }
       }

        // Props
        private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();
    }

    public static class JSON
    {
        /// <summary>
        ///  Parse a string into a json node
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            // All parsing lives in JSONNode, and this method only forwards to it.
            return JSONNode.Parse(aJSON);
        }
    }
} 
