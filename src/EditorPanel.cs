using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// One page (Text or Table) of a DocumentTabPage.
    /// </summary>
    public class EditorPanel : TabPage
    {
        /// <summary>
        /// The editor that owns this page.
        /// </summary>
        public XmlGridEditor Editor;

        /// <summary>
        /// Makes this the Text page: the value box and mode controls are laid out again whenever
        /// the page is resized. The page takes the size of the tab control, in which the editor
        /// places its controls, so the bottom-anchored ones keep their place when it is fitted in.
        /// </summary>
        public void AttachTextLayout()
        {
            Size = Editor.TabHost.Size;
            Resize += Editor.LayoutSecondaryRow;
        }

        /// <summary>
        /// Makes this the Table page: the path bar controls are laid out again whenever the page
        /// is resized. The page takes the size of the tab control, as the Text page does.
        /// </summary>
        public void AttachTableLayout()
        {
            Size = Editor.TabHost.Size;
            Resize += Editor.LayoutPrimaryRow;
        }
    }
}
