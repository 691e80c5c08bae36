namespace XmlEditor
{
    /// <summary>
    /// One step of a HistoryList (a value type: HistoryList writes changed copies back).
    /// </summary>
    public struct HistoryEntry
    {
    }
}
