using System;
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
        /// The menu shown for a grid node: the grid's commands on the selected node that no other
        /// menu or key reaches.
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
            AddItem("Sort ascending", node => node.IsFirstChildOfGroup, () => Editor.SortLines(1));
            AddItem("Sort descending", node => node.IsFirstChildOfGroup, () => Editor.SortLines(-1));
            AddItem("Sort numbers ascending", node => node.IsFirstChildOfGroup, () => Editor.SortLines(2));
            AddItem("Sort numbers descending", node => node.IsFirstChildOfGroup, () => Editor.SortLines(-2));
            AddItem("Number column", node => node.IsFirstChildOfGroup, () => Editor.NumberCells());
            AddItem("Remove duplicates", node => node.IsFirstChildOfGroup || node.IsInGroup, () => Editor.RemoveDuplicateRange());
            AddItem("Copy column names", node => node.Group != null, () => Editor.OnDisplayChanged(this, EventArgs.Empty));
            AddItem("Paste column names", node => node.Group != null, () => Editor.OnCollapseAll(this, EventArgs.Empty));
            AddItem("Insert table...", node => node.IsEditable(), () => Editor.CreateNodeFromTemplate(false, null));
            AddItem("Merge rows...", node => node.IsInGroup, () => Editor.EditValueInPopup(null, true));
            AddItem("Insert comment", node => true, () => Editor.AddComment(false));
            AddItem("Insert GUIDs", node => node.IsTextNode, () => Editor.InsertGuids(false, false, true));
            AddItem("Format XML", node => node.IsTextNode, () => Editor.FormatXmlFragments());
            AddItem("Quote literals", node => Editor.IsJsonMode, () => Editor.ToggleComments(false));
            AddItem("Unquote literals", node => Editor.IsJsonMode, () => Editor.ToggleComments(true));
            AddItem("Order rows as other side", node => Editor.CanCompare && node.IsInGroup, () => Editor.OnHighlightClick(this, EventArgs.Empty));
            AddItem("Matched rows first", node => Editor.CanCompare && node.IsInGroup, () => Editor.OnHighlightRangeClick(this, EventArgs.Empty));
        }

        /// <summary>
        /// Adds a command to the menu; enabled tells PrepareContextMenu whether it applies to a node.
        /// </summary>
        private void AddItem(string caption, Predicate<XmlTreeNode> enabled, Action command)
        {
            Menu.Items.Add(caption, null, delegate { command(); }).Tag = enabled;
        }

        public void PrepareContextMenu(XmlGridEditor editor, XmlTreeNode node)
        {
            Editor = editor;
            Node = node;
            foreach (ToolStripItem item in Menu.Items)
            {
                item.Enabled = node != null && ((Predicate<XmlTreeNode>)item.Tag)(node);
            }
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
