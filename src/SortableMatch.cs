using System.Globalization;

namespace XmlEditor
{
    /// <summary>
    /// A node with its sort key, as the sort of child nodes orders them.
    /// </summary>
    public class SortableMatch
    {
        /// <summary>The node's index in its parent, the tie breaker that keeps document order.</summary>
        public int Index;
        public string Text;
        public XmlTreeNode Node;
        public string AttributeName;
        public string AttributeValue;
        /// <summary>
        /// The key read as a number when the sort is numeric; a key that is no number, or a
        /// text sort, gives 0.
        /// </summary>
        public double NumericValue;

        public SortableMatch(int index, string key, XmlTreeNode node, bool numeric)
            : this(index, key, node, "", "", numeric)
        {
        }

        public SortableMatch(int index, string key, XmlTreeNode node, string attributeName, string attributeValue, bool numeric)
        {
            Index = index;
            Text = key;
            Node = node;
            AttributeName = attributeName;
            AttributeValue = attributeValue;
            NumericValue = 0;
            if (numeric)
            {
                double value;
                if (double.TryParse(key.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    NumericValue = value;
                }
            }
        }
    }
}
