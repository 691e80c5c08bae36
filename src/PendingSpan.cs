namespace XmlEditor
{
    /// <summary>
    /// Where rendering a cell range ended: the grid position to go on from, and the names and
    /// closing text the range left open.
    /// </summary>
    public struct PendingSpan
    {
        public int Row;
        public int Column;
        /// <summary>Whether the range was rendered whole, so the names below are set.</summary>
        public bool IsComplete;
        public string ColumnName;
        public string ChildName;
        public string TrailingText;

        public PendingSpan(int row, int column)
        {
            Row = row;
            Column = column;
            IsComplete = false;
            ColumnName = "";
            ChildName = "";
            TrailingText = "";
        }
    }
}
