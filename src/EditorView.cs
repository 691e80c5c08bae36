using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// The grid of one XmlGridEditor.
    /// </summary>
    public class EditorView : DataGridView
    {
        /// <summary>
        /// The editor that fills and paints this grid.
        /// </summary>
        public readonly XmlGridEditor Editor;

        public EditorView(XmlGridEditor editor)
        {
            Editor = editor;
        }

        /// <summary>
        /// Takes over the colours of the editor's display settings.
        /// </summary>
        public void ApplyOptions(EditorSettings options)
        {
            BackgroundColor = options.BackgroundColor;
            GridColor = options.GridLineColor;
            DefaultCellStyle.BackColor = options.BackgroundColor;
            DefaultCellStyle.ForeColor = options.TextColor;
        }
    }
}
