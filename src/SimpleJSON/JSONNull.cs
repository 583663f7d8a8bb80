#region using

using System.Text;
using System.IO;

#endregion using

namespace SimpleJSON
{
    //-----------------------------
    // Null Node

    public class JSONNull : JSONNode
    {
        // JSON null holds nothing, so one shared node serves everywhere; it equals C# null.
        public static JSONNull CreateOrGet() { return s_Instance; }

        private JSONNull() { }

        // Limit identifier
        public override JSONNodeType Tag { get { return JSONNodeType.Null; } }

        // Serialize
        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
            aSB.Append("null");
        }

        // Serialize Binary
        public override void SerializeBinary(BinaryWriter aWriter)
        {
            aWriter.Write((byte)JSONBinaryTag.Null);
        }

        // Props
        private static readonly JSONNull s_Instance = new JSONNull();
    }
}
