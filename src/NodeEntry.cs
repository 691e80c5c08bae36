namespace XmlEditor
{
    /// <summary>
    /// A pending node with its group index and position, as the row matcher keeps it.
    /// </summary>
    public class NodeEntry
    {
        public NodeEntry(XmlTreeNode node, int groupIndex, int position)
        {
        }
    }
}
