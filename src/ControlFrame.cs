namespace XmlEditor
{
    /// <summary>
    /// A search/replace option set.
    /// </summary>
    public class ControlFrame
    {
        public ControlFrame()
        {
        }

        public ControlFrame(ControlFrame source)
        {
        }
    }
}
