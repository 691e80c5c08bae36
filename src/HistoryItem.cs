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
        /// An entry equals its path, so the combo box finds and removes it by the path text.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is string path ? path == Path : base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Path.GetHashCode();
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
