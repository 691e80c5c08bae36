namespace XmlEditor
{
    /// <summary>
    /// State of a tree rebuild.
    /// </summary>
    public class TreeBuilder
    {
        public TreeBuilder()
        {
        }
    }
}
