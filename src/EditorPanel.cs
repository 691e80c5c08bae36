using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// One page (Text or Table) of a DocumentTabPage.
    /// </summary>
    public class EditorPanel : TabPage
    {
    }
}
