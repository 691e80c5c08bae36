namespace XmlEditor
{
    /// <summary>
    /// A start/end pair of a cell range.
    /// </summary>
    public struct PendingSpan
    {
        public PendingSpan(int start, int end)
        {
        }
    }
}
