using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// The inner tab control of one document, holding its Text and Table pages.
    /// </summary>
    public class DocumentTabPage : TabControl
    {
        /// <summary>
        /// The editor whose pages this control holds.
        /// </summary>
        public XmlGridEditor Editor;

        /// <summary>
        /// True while the Table page (the grid) is the selected page.
        /// </summary>
        public bool IsTableSelected
        {
            get { return SelectedTab != null && SelectedTab.Name == "Table"; }
        }

        /// <summary>
        /// True while the Text page (the text editor) is the selected page.
        /// </summary>
        public bool IsTextSelected
        {
            get { return SelectedTab != null && SelectedTab.Name == "Text"; }
        }

        /// <summary>
        /// Takes the pages of the editor off this control and forgets the editor, before the
        /// editor's controls are disposed.
        /// </summary>
        public void RemoveEditor(XmlGridEditor editor)
        {
            if (Editor == editor)
            {
                TabPages.Clear();
                Editor = null;
            }
        }
    }
}
