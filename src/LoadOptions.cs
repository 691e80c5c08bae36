namespace XmlEditor
{
    /// <summary>
    /// A line and column position in a text.
    /// </summary>
    public class LoadOptions
    {
        public LoadOptions()
        {
        }

        public LoadOptions(int line, int column)
        {
        }
    }
}
