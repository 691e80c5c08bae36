namespace XmlEditor
{
    /// <summary>
    /// Parse result of a script line or file, with its error list.
    /// </summary>
    public class NodeBuilder
    {
        public NodeBuilder(string filePath)
        {
        }

        public NodeBuilder(string name, string text, int lineNumber, string[] tokens)
        {
        }
    }
}
