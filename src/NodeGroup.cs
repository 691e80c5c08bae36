namespace XmlEditor
{
    /// <summary>
    /// A group (table) of sibling nodes shown together in the grid.
    /// </summary>
    public class NodeGroup : ColumnKey
    {
        public NodeGroup()
        {
        }
    }
}
