namespace XmlEditor
{
    /// <summary>
    /// Common base of the grid's rows and groups (XmlTreeNode, NodeGroup): FlowState keys its flag and
    /// link tables by it.
    /// </summary>
    public class ColumnKey
    {
        /// <summary>
        /// The slot of this item in FlowState's flag and link lists; 0 is the placeholder slot.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Whether Index points into the secondary lists (items of a tree built from other XML
        /// than the document) rather than the primary ones.
        /// </summary>
        public bool IsSecondary { get; set; }
    }
}
