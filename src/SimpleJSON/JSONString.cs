/*
 * Wraps one JSON string value and writes it as a quoted, escaped literal in text, or as its binary
 * tag byte followed by the string.
 */
#region using

using System.Text;
using System.IO;

#endregion using

namespace SimpleJSON
{
    //-----------------------------
    // String Node

    public class JSONString : JSONNode
    {
        public JSONString(string aData)
        {
            // Null becomes an empty string, so Value and both writers never see null.
            m_Data = aData ?? "";
        }

        // Limit identifier
        public override JSONNodeType Tag { get { return JSONNodeType.String; } }

        public override string Value { get { return m_Data; } }

        // Serialize
        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
            aSB.Append('\"').Append(JSONNode.Escape(m_Data)).Append('\"');
        }

        // Serialize Binary
        public override void SerializeBinary(BinaryWriter aWriter)
        {
            aWriter.Write((byte)JSONBinaryTag.String);
            // BinaryWriter writes the string length-prefixed in UTF-8.
            aWriter.Write(m_Data);
        }

        // Props
        private string m_Data;
    }
}
