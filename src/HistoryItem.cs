namespace XmlEditor
{
    /// <summary>
    /// An entry of a history combo box.
    /// </summary>
    public class HistoryItem
    {
        public string Path;

        public HistoryItem(string path)
        {
            Path = path;
        }

        /// <summary>
        /// The combo box shows the path.
        /// </summary>
        public override string ToString()
        {
            return Path;
        }
    }
}
