namespace XmlEditor
{
    /// <summary>
    /// Compare settings and colours.
    /// </summary>
    public class DiagramStyle
    {
        public DiagramStyle()
        {
        }

        public DiagramStyle(DiagramStyle source)
        {
        }
    }
}
