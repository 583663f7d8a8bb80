#region using

using System.Text;
using System.Collections.Generic;
using System.IO;

#endregion using

namespace SimpleJSON
{
    //-----------------------------
    // Array Node

    public class JSONArray : JSONNode
    {
        // Limit identifier
        public override JSONNodeType Tag { get { return JSONNodeType.Array; } }

        // Baseline Enumerator, every key is ""
        public override Enumerator GetEnumerator() { return new Enumerator(m_List.GetEnumerator()); }

        // Props
        public override JSONNode this[int aIndex]
        {
            get
            {
                // Past the end reads as a missing value; assigning through it appends.
                if (aIndex < 0 || aIndex >= m_List.Count)
                    return new JSONLazyCreator(this, null);

                return m_List[aIndex];
            }
            set
            {
                if (value == null)
                    value = JSONNull.CreateOrGet();

                // Past the end appends, so setting by position always stores the value.
                if (aIndex < 0 || aIndex >= m_List.Count)
                    m_List.Add(value);
                else
                    m_List[aIndex] = value;
            }
        }

        // An array has no keys: reading one is missing, writing one appends.
        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set { Add(value); }
        }

        public override int Count { get { return m_List.Count; } }

        // Add, Remove
        public override void Add(string aKey, JSONNode aItem)
        {
            if (aItem == null)
                aItem = JSONNull.CreateOrGet();

            m_List.Add(aItem);
        }
        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_List.Count)
                return null;

            JSONNode tmp = m_List[aIndex];
            m_List.RemoveAt(aIndex);
            return tmp;
        }
        public override JSONNode Remove(JSONNode aNode)
        {
            // Items are matched by node equality, and only the first match is removed.
            int index = m_List.FindIndex(n => n == aNode);
            if (index < 0)
                return null;

            m_List.RemoveAt(index);
            return aNode;
        }

        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (JSONNode N in m_List)
                    yield return N;
            }
        }

        // Serialize
        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
            aSB.Append('[');
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0)
                    aSB.Append(',');

                if (aMode == JSONTextMode.Indent)
                    aSB.AppendLine().Append(' ', aIndent + aIndentInc);

                m_List[i].WriteToStringBuilder(aSB, aIndent + aIndentInc, aIndentInc, aMode);
            }

            if (aMode == JSONTextMode.Indent && m_List.Count > 0)
                aSB.AppendLine().Append(' ', aIndent);

            aSB.Append(']');
        }

        // Serialize Binary
        public override void SerializeBinary(BinaryWriter aWriter)
        {
            // Layout is tag, item count, then each item.
            aWriter.Write((byte)JSONBinaryTag.Array);
            aWriter.Write(m_List.Count);

            foreach (JSONNode N in m_List)
                N.SerializeBinary(aWriter);
        }

        // Props
        private List<JSONNode> m_List = new List<JSONNode>();
    }
}
