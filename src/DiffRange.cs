namespace XmlEditor
{
    /// <summary>
    /// Line range of one diff hunk.
    /// </summary>
    public class DiffRange
    {
        public DiffRange()
        {
        }

        public DiffRange(DiffRange source)
        {
        }
    }
}
