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
        /// the page is resized.
        /// </summary>
        public void AttachTextLayout()
        {
            Resize += Editor.LayoutSecondaryRow;
        }

        /// <summary>
        /// Makes this the Table page: the path bar controls are laid out again whenever the page
        /// is resized.
        /// </summary>
        public void AttachTableLayout()
        {
            Resize += Editor.LayoutPrimaryRow;
        }
    }
}
