namespace XmlEditor
{
    /// <summary>
    /// A node with its sort key, as the sort of child nodes orders them.
    /// </summary>
    public class SortableMatch
    {
        public SortableMatch(int index, string key, XmlTreeNode node, bool numeric)
        {
        }

        public SortableMatch(int index, string key, XmlTreeNode node, string attributeName, string attributeValue, bool numeric)
        {
        }
    }
}
