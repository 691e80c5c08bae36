using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// The inner tab control of one document, holding its Text and Table pages.
    /// </summary>
    public class DocumentTabPage : TabControl
    {
    }
}
