#region using

using System.Text;
using System.IO;

#endregion using

namespace SimpleJSON
{
    //-----------------------------
    // Missing value

    // What reading a missing key or index gives. It equals null, converts to the default of every
    // type and reads nothing, so a lookup alone never changes its parent. The first write through
    // it (an indexer set or Add) makes the object or array it stands for and stores it in the
    // parent under the key that was read; later writes go to that same node.
    public class JSONLazyCreator : JSONNode
    {
        // aKey null: read by index, so the new node is appended to the parent
        public JSONLazyCreator(JSONNode aParent, string aKey)
        {
            m_Parent = aParent;
            m_Key = aKey;
        }

        // Limit identifier
        public override JSONNodeType Tag { get { return JSONNodeType.None; } }

        // Props
        public override JSONNode this[string aKey]
        {
            get
            {
                if (m_Node != null)
                    return m_Node[aKey];

                return new JSONLazyCreator(this, aKey);
            }
            set { create(new JSONObject())[aKey] = value; }
        }

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (m_Node != null)
                    return m_Node[aIndex];

                return new JSONLazyCreator(this, null);
            }
            set { create(new JSONArray())[aIndex] = value; }
        }

        // Add
        public override void Add(string aKey, JSONNode aItem) { create(new JSONObject()).Add(aKey, aItem); }
        public override void Add(JSONNode aItem) { create(new JSONArray()).Add(aItem); }

        // Stores aNode in the parent on the first write; returns the node that writes go to.
        private JSONNode create(JSONNode aNode)
        {
            if (m_Node != null)
                return m_Node;

            m_Node = aNode;
            if (m_Key == null)
                m_Parent.Add(m_Node);
            else
                m_Parent[m_Key] = m_Node;

            return m_Node;
        }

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
        private JSONNode m_Parent;
        private string m_Key;
        private JSONNode m_Node;
    }
}
