namespace XmlEditor
{
    /// <summary>
    /// Result of merging child nodes into a group.
    /// </summary>
    public class GroupResult
    {
        public GroupResult(XmlTreeNode focusNode)
        {
        }
    }
}
