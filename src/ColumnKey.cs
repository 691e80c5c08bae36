namespace XmlEditor
{
    /// <summary>
    /// Common base of the grid's rows and groups (XmlTreeNode, NodeGroup): FlowState keys its flag and
    /// link tables by it.
    /// </summary>
    public class ColumnKey
    {
    }
}
