using System.Drawing;
using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// Holds the node context menu of the grid editors and the options the table commands read:
    /// whether duplicate search ignores case and the file extension the merge dialog checks.
    /// </summary>
    public class SearchDialogHost
    {
        /// <summary>
        /// The menu shown for a grid node; the main form fills its items.
        /// </summary>
        public ContextMenuStrip Menu;

        /// <summary>
        /// The editor and node the menu was last prepared for.
        /// </summary>
        public XmlGridEditor Editor;
        public XmlTreeNode Node;

        public bool IgnoreCase;
        public string Extension = "";

        public SearchDialogHost()
        {
            Menu = new ContextMenuStrip();
        }

        public void PrepareContextMenu(XmlGridEditor editor, XmlTreeNode node)
        {
            Editor = editor;
            Node = node;
        }

        public void ShowContextMenu(Point screenLocation)
        {
            Menu.Show(screenLocation);
        }

        /// <summary>
        /// Forgets the editor and node of a closed document.
        /// </summary>
        public void DocumentClosed(XmlGridEditor editor)
        {
            if (Editor == editor)
            {
                Editor = null;
                Node = null;
            }
        }
    }
}
