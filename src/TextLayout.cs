namespace XmlEditor
{
    /// <summary>
    /// Row and column geometry of the table view.
    /// </summary>
    public class TextLayout
    {
    }
}
