namespace XmlEditor
{
    /// <summary>
    /// A pending node with its group index and position, as the row matcher keeps it.
    /// </summary>
    public class NodeEntry
    {
        public XmlTreeNode Node;
        public int GroupIndex;
        public int Position;

        public NodeEntry(XmlTreeNode node, int groupIndex, int position)
        {
            Node = node;
            GroupIndex = groupIndex;
            Position = position;
        }
    }
}
