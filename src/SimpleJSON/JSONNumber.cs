/*
 * Wraps a double as a JSON number node: its text form is the shortest invariant text that reads
 * back to the same value, and its binary form is the Number tag byte followed by the double.
 */
#region using

using System.Text;
using System.Globalization;
using System.IO;

#endregion using

namespace SimpleJSON
{
    //-----------------------------
    // Number Node

    public class JSONNumber : JSONNode
    {
        public JSONNumber(double aData)
        {
            m_Data = aData;
        }

        // Limit identifier
        public override JSONNodeType Tag { get { return JSONNodeType.Number; } }

        // Shortest invariant text that reads back to the same double: 5, 2.5, 1E+21
        public override string Value { get { return m_Data.ToString("R", CultureInfo.InvariantCulture); } }

        // Serialize
        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
            // The invariant culture keeps the decimal separator a dot, so 2.5 is written as 2.5,
            // never 2,5, under a comma locale.
            aSB.Append(Value);
        }

        // Serialize Binary
        public override void SerializeBinary(BinaryWriter aWriter)
        {
            aWriter.Write((byte)JSONBinaryTag.Number);
            aWriter.Write(m_Data);
        }

        // Props
        private double m_Data;
    }
}
