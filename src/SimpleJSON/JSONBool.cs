/*
 * Holds a JSON true or false. Its Value text is what text output writes and what the base class
 * compares and converts, and the binary form is the Bool tag byte followed by the value.
 */
#region using

using System.Text;
using System.IO;

#endregion using

namespace SimpleJSON
{
    //-----------------------------
    // Bool Node

    public class JSONBool : JSONNode
    {
        public JSONBool(bool aData)
        {
            m_Data = aData;
        }

        // Limit identifier
        public override JSONNodeType Tag { get { return JSONNodeType.Boolean; } }

        /// <summary>
        /// Lowercase, as JSON needs; bool.TryParse reads it back for the bool conversion.
        /// </summary>
        public override string Value { get { return m_Data ? "true" : "false"; } }

        // Serialize
        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
            aSB.Append(Value);
        }

        // Serialize Binary
        public override void SerializeBinary(BinaryWriter aWriter)
        {
            aWriter.Write((byte)JSONBinaryTag.Bool);
            aWriter.Write(m_Data);
        }

        // Props
        private bool m_Data;
    }
}
