namespace XmlEditor
{
    /// <summary>
    /// An entry of a history combo box.
    /// </summary>
    public class HistoryItem
    {
        public HistoryItem(string path)
        {
        }
    }
}
