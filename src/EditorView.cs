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
        /// The key message the grid handles at the moment, 0 outside one.
        /// </summary>
        private int keyMessage;

        /// <summary>
        /// Under Mono the grid begins an edit of its current cell on every key message, a key up
        /// or a typed character as well, and with Control or Alt held; WinForms begins one only on
        /// a key down without them (see BeginEdit).
        /// </summary>
        protected override bool ProcessKeyEventArgs(ref Message m)
        {
            keyMessage = m.Msg;
            try
            {
                return base.ProcessKeyEventArgs(ref m);
            }
            finally
            {
                keyMessage = 0;
            }
        }

        /// <summary>
        /// Begins an edit, except while a key up or a typed character is handled: the key down
        /// before it has already begun the edit, with the key as its first character. A key held
        /// with Control or Alt is a command, not a first character.
        /// </summary>
        public override bool BeginEdit(bool selectAll)
        {
            return (keyMessage == 0 || (keyMessage == 0x100 || keyMessage == 0x104) && (ModifierKeys & (Keys.Control | Keys.Alt)) == 0) && base.BeginEdit(selectAll);
        }

        /// <summary>
        /// A click gives the grid the focus, which a Windows grid takes itself; Mono's does not while
        /// its form holds no focus, as after a dialog closed, and typed keys were lost.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x0201)
            {
                Focus();
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// The editor scrolls the rows by the wheel itself. Mono's grid hands its MouseWheel handlers
        /// no HandledMouseEventArgs to stop its own scrolling, and scrolled its rows after them as well.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            Editor.OnGridMouseWheel(this, e);
        }

        /// <summary>
        /// The editor handles a key first; a key it handled does nothing more in the grid. Mono's
        /// grid ran its own keys after the KeyDown handlers whatever they had handled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            Editor.OnKeyDown(this, e);
            if (!e.Handled)
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Tab and Shift+Tab are keys of the editor, as in a Windows grid with StandardTab off;
        /// Mono's grid did not count Tab as an input key and moved the focus on.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            return (keyData & ~Keys.Shift) == Keys.Tab || base.IsInputKey(keyData);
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
