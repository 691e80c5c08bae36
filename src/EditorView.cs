using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// The grid of one XmlGridEditor.
    /// </summary>
    public class EditorView : DataGridView
    {
        public EditorView(XmlGridEditor editor)
        {
        }
    }
}
