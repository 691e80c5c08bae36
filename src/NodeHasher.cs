namespace XmlEditor
{
    /// <summary>
    /// Node hash/index and change tracker of an XmlGridEditor.
    /// </summary>
    public class NodeHasher
    {
        public NodeHasher(XmlGridEditor editor)
        {
        }
    }
}
