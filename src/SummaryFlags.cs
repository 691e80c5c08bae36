namespace XmlEditor
{
    /// <summary>
    /// Border sides (and marker edges) of a cell.
    /// </summary>
    public class SummaryFlags
    {
        public SummaryFlags(bool value)
        {
        }

        public SummaryFlags(SummaryFlags source)
        {
        }
    }
}
