/*
 * Opens a selected repeating group of the grid as an editable sub-table in a separate window, and
 * merges the edits back into the parent editor's tree and XML when that window closes.
 * OpenSubTable copies each row's matching group members into a new XmlDocument and tree root, then
 * builds a child editor whose ownerEditor is this editor and whose ownerDocument is the outermost
 * editor. It pushes the child editor and its form onto the context's back and forward stacks,
 * which CloseSubTable pops again. On close, a modified sub-table goes through SyncNodesToDocument,
 * which either replaces each original node in place after FlattenNode or merges it through the
 * recursive MergeNodes2. Text-buffer positioning and tab selection helpers share a
 * suppressTabEvents flag with the tab-selecting handler.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Management;
using System.Runtime.InteropServices;

namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Opens the selected repeating group as a sub-table in its own window and returns that
        /// window. Returns null when nothing usable is selected: a first-of-group non-attribute
        /// node that is not a "&lt;Text&gt;" cell and whose selection width equals its column span.
        /// </summary>
        private OpacityForm OpenSubTable()
        {
            RefreshTableView(false);
            Context.HideAllPanels();
            // Both selection row bounds must be set, that is non-negative; otherwise nothing is
            // opened and the method falls through to return null.
            if (selection.StartRow >= 0 && selection.EndRow >= 0)
            {
                XmlTreeNode selectedNode = selection.GetNode(selection.StartRow, selection.StartColumn);
                // The selection width is taken with Math.Abs, so a selection dragged right to left
                // also matches. For example StartColumn 5, EndColumn 3 and ColumnSpan 2 pass,
                // while a one-column selection on a node spanning two columns fails and returns
                // null.
                if (selectedNode != null && selectedNode.IsFirstChildOfGroup && Math.Abs(selection.StartColumn - selection.EndColumn) == selectedNode.ColumnSpan && !selectedNode.IsAttribute && selectedNode.Name != "<Text>")
                {
                    // Only a non-embedded editor calls NavigateImmediate before the sub-editor is
                    // built; an embedded one skips it.
                    if (!IsEmbedded)
                    {
                        NavigateImmediate(false, true);
                    }

                    NodeGroup group = selectedNode.Group;
                    string tableName = selectedNode.Name;
                    // The sub-editor shares this editor's Options, CompareStyle, DPI and font
                    // styler but is given a new EditorSettings built from Scheme, so the toolbar,
                    // status bar, sub-table, text-tab and docking flags below are set on that new
                    // object.
                    XmlGridEditor subEditor = new XmlGridEditor(null, null, Options, CompareStyle, null, Scheme.DpiX, fontStyler);
                    subEditor.Scheme = new EditorSettings(Scheme, false, fontStyler);

                    // ownerDocument always ends up pointing at the outermost editor and
                    // ownerEditor at the immediate parent. If top editor A opens B, then B opens
                    // C, C gets ownerDocument A and ownerEditor B; OnFormLoad and OnFormClosed
                    // walk ownerDocument until it is null to reach A.
                    if (ownerDocument == null)
                    {
                        subEditor.ownerDocument = this;
                        subEditor.ownerEditor = this;
                    }
                    else
                    {
                        subEditor.ownerDocument = ownerDocument;
                        subEditor.ownerEditor = this;
                    }
                    subEditor.Scheme.ShowToolbar = false;
                    subEditor.Scheme.ShowStatusBar = false;
                    subEditor.Scheme.IsSubTable = true;
                    subEditor.Scheme.ShowTextTab = false;
                    subEditor.Scheme.AllowDocking = false;
                    // Scanning starts one row below the selected cell. When the selection covers a
                    // single row, row exceeds lastRow and the range is widened to the group
                    // header's extent: StartRow 4, EndRow 4 and a header at row 4 with RowSpan 6
                    // give rows 5 to 10.
                    int row = selection.StartRow + 1;
                    int lastRow = selection.EndRow;
                    int column = selection.StartColumn;
                    if (row > lastRow)
                    {
                        lastRow = group.Header.Row + group.Header.RowSpan;
                    }
                    // row - 1 is StartRow, so ownerNode is the selected cell itself. OnFormClosed
                    // uses its Row, Column and Name to find and show the group again after the
                    // parent grid is rebuilt.
                    subEditor.ownerNode = selection.GetNode(row - 1, column);
                    XmlDocument tableDocument = new XmlDocument();
                    // The XML copies collect under a new "root" element, while the tree copies
                    // collect under tableRoot, which becomes the sub-editor's root and is named
                    // after the group's first member.
                    XmlTreeNode tableRoot = new XmlTreeNode(0, tableDocument, null, Changes);
                    XmlNode rootElement = tableDocument.CreateElement("root");
                    tableDocument.AppendChild(rootElement);
                    XmlTreeNode sourceNode, cellNode;
                    XmlTreeNode firstNode = null;
                    tableRoot.Name = group.Members[0].Name;
                    XmlNode importedNode;
                    XmlTreeNode copiedNode;
                    for (row = row; row <= lastRow; row++)
                    {
                        cellNode = selection.GetNode(row, column);
                        // Requiring cellNode.Row == row means a cell that spans several rows is
                        // taken only on the row where it starts, so its copies are not added again
                        // for the following rows.
                        if (cellNode != null && cellNode.Row == row)
                        {
                            // add elements
                            firstNode = cellNode;
                            do
                            {
                                // Only siblings whose name equals the row's first cell are copied;
                                // other siblings on the row are walked past but skipped.
                                if (cellNode.Name == firstNode.Name)
                                {
                                    if (!cellNode.IsTextNode)
                                    {
                                        sourceNode = cellNode;
                                    }
                                    else
                                    {
                                        // A text cell stands for its element, so its parent is
                                        // copied instead, or the grandparent when the parent is a
                                        // text marker that is not itself a text node.
                                        sourceNode = cellNode.Parent;
                                        if (!sourceNode.IsTextNode && sourceNode.IsTextMarker)
                                        {
                                            sourceNode = sourceNode.Parent;
                                        }
                                    }

                                    importedNode = null;
                                    // A deep ImportNode copies the whole XML subtree into
                                    // tableDocument, with namespaces and formatting copied
                                    // afterwards. A tree node without an XmlNode is still copied
                                    // below, with a null XML node.
                                    if (sourceNode.XmlNode != null)
                                    {
                                        importedNode = tableDocument.ImportNode(sourceNode.XmlNode, true);
                                        UiHelper.CopyNamespaces(importedNode, sourceNode.XmlNode);
                                        UiHelper.CopyFormatting(importedNode, sourceNode.XmlNode);
                                        rootElement.AppendChild(importedNode);
                                    }

                                    // Each copy is reset to unvisited and unmarked, flagged
                                    // modified and appended at the end of tableRoot (index -1), so
                                    // the sub-table keeps the order of the grid rows.
                                    copiedNode = sourceNode.AppendNodeCopy(importedNode);
                                    copiedNode.IsVisited = false;
                                    copiedNode.SetMarkedState(false);
                                    copiedNode.IsModified = true;
                                    tableRoot.InsertChildAt(-1, copiedNode, false);
                                }
                                cellNode = cellNode.NextSibling;
                            } while (cellNode != null);
                        }
                    }
                    subEditor.rootNode = tableRoot;

                    Rectangle bounds = ComputeFormBounds();

                    // The form title embeds the group name, e.g. "SubTable: 'item'" for a group
                    // named item.
                    OpacityForm subForm = CreateSubTableForm(bounds.Left, bounds.Top, bounds.Width, bounds.Height, "SubTable: '" + tableName + "'", Context.IsAutoRefresh);
                    // The order here matters: the root is loaded and the grid rebuilt before the
                    // selection is set, and controls are placed into the form with a 2-pixel
                    // margin, e.g. an 800 by 600 client area gives a 796 by 596 grid area at (2,
                    // 2).
                    subEditor.ReplaceRootNode(subEditor.rootNode, false);
                    subEditor.RebuildGrid(true, true);
                    subEditor.ShowCell(true);
                    subEditor.selection.SetRange(0, 0, 0, 0);
                    subEditor.InitializeControls(subForm.Controls, 2, 2, subForm.ClientSize.Height - 4, subForm.ClientSize.Width - 4, true, false);
                    // Tag is the only link from the form back to its sub-editor; OnFormLoad and
                    // OnFormClosed cast it back and OnFormClosed clears it.
                    subForm.Tag = subEditor;
                    subForm.ActiveControl = subEditor.Grid;
                    HideRootPopups(this);
                    HideRootBalloon(this);
                    subEditor.ResizeGridToParent(subEditor.Grid, true);
                    subEditor.Grid.CurrentCell = null;
                    subEditor.RefreshAllColumns(true);
                    // Editor and form are pushed as a pair; CloseSubTable pops one entry from each
                    // stack, so both pushes must always happen together.
                    Context.BackStack.Push(subEditor);
                    Context.ForwardStack.Push(subForm);
                    XmlTreeNode firstChild;
                    // When the sub-table has at least one row, its first child is applied as the
                    // current cell; an empty sub-table skips this.
                    if (subEditor.RootNode.ChildCount > 0)
                    {
                        firstChild = subEditor.RootNode.ChildrenOrEmpty[0];
                        subEditor.ApplyCell(firstChild, true, true, true, true);
                    }

                    return subForm;
                }
            }

            return null;
        }
        /// <summary>
        /// Places a new window 25 pixels right of and below the grid's screen origin, sized like
        /// the tab host or, when embedded, like the grid form's client area. The size is never
        /// shrunk; only the position can change.
        /// </summary>
        internal Rectangle ComputeFormBounds()
        {
            Point origin = Grid.PointToScreen(new Point(0, 0));

            int left = 25 + origin.X;
            int top = 25 + origin.Y;

            int width, height;
            if (!IsEmbedded)
            {
                width = TabHost.Size.Width;
                height = TabHost.Size.Height;
            }
            else
            {
                width = Grid.FindForm().ClientSize.Width;
                height = Grid.FindForm().ClientSize.Height;

            }

            int spaceX, spaceY;
            // If the window would pass the right edge of the working area and less than 400 pixels
            // remain, it moves to (0, 0). Example: working area left 0 and width 1920, left 1625
            // and width 800 give 2425 > 1920 and spaceX 295, so the window moves; with 500 pixels
            // left it keeps its place.
            if ((left + width) > (global::AppContext.WorkingArea.Width + global::AppContext.WorkingArea.Left))
            {
                spaceX = (global::AppContext.WorkingArea.Width + global::AppContext.WorkingArea.Left) - left;
                if (spaceX < 400)
                {
                    left = 0;
                    top = 0;
                }
            }
            // The same test is made for the bottom edge; either check alone is enough to reset
            // both coordinates to 0.
            if ((top + height) > (global::AppContext.WorkingArea.Height + global::AppContext.WorkingArea.Top))
            {
                spaceY = (global::AppContext.WorkingArea.Height + global::AppContext.WorkingArea.Top) - top;
                if (spaceY < 400)
                {
                    left = 0;
                    top = 0;
                }
            }

            return new Rectangle(left, top, width, height);
        }
        /// <summary>
        /// Runs on the editor that opened the sub-table, called from OnFormClosed with the
        /// outermost editor, and pops the pair of stack entries pushed by OpenSubTable.
        /// </summary>
        private void CloseSubTable(XmlGridEditor rootEditor)
        {
            // remove from control stacks
            Context.BackStack.Pop();
            Context.ForwardStack.Pop();
            // Any exception from re-enabling ActiveForm is caught and ignored, so the rest of the
            // close still runs.
            try
            {
                ActiveForm.Enabled = true;
            }
            catch { }

            // A top-level editor rebinds the find and search forms to its own host control through
            // the MainForm overload; a nested one binds them to its grid's parent through the
            // outermost editor's host control.
            if (ownerDocument == null)
            {
                ShowOwnedForms(hostControl.documentTabs, hostControl.tabWatcher, hostControl);
            }
            else
            {
                ShowOwnedForms(rootEditor.hostControl.documentTabs, rootEditor.hostControl.tabWatcher, Grid.Parent, this);
            }
            // A non-embedded editor also saves its edit position, ends editing and calls
            // CloseEditor(false).
            if (!IsEmbedded)
            {
                SaveEditPosition();
                EndEdit();
                CloseEditor(false);
            }
        }
        private OpacityForm CreateSubTableForm(int left, int top, int width, int height, string title, bool autoRefresh)
        {
            // The GUID gives each sub-table form a distinct name. StartPosition is Manual so the
            // given Left and Top are used as they are.
            OpacityForm subForm = new OpacityForm(autoRefresh);

            subForm.Name = "X" + Guid.NewGuid().ToString();
            subForm.Width = width;
            subForm.Height = height;
            subForm.FormBorderStyle = FormBorderStyle.Sizable;

            subForm.Text = title;
            subForm.StartPosition = FormStartPosition.Manual;
            subForm.Left = left;
            subForm.Top = top;
            subForm.Icon = UiHelper.GetAppIcon();
            // Both handlers belong to this editor, the parent, so OnFormClosed runs with this
            // editor as the one that receives the merge; OnFormClosed unhooks them again.
            subForm.FormClosed += OnFormClosed;
            subForm.Load += OnFormLoad;

            return subForm;
        }
        /// <summary>
        /// Writes each sub-table row back to the parent. A row whose Original node still has XML
        /// and an XML parent is imported into that parent's owner document, flattened and swapped
        /// in place in both the XML and the tree. Any other row is imported into this editor's
        /// document and merged through MergeNodes2.
        /// </summary>
        private void SyncNodesToDocument(XmlTreeNode tableRoot)
        {
            bool changed = false;
            bool replaced = false;
            // The root's XmlNode is cast to XmlDocument, so this throws InvalidCastException if
            // the root does not hold a document.
            XmlDocument document = (XmlDocument)rootNode.XmlNode;
            {
                XmlNode importedNode;
                for (int index = 0; index < tableRoot.ChildCount; index++)
                {
                    XmlTreeNode tableNode = tableRoot.Children[index];
                    XmlTreeNode sourceNode = tableNode.Original;
                    // replaced is reset for each row, so the MergeNodes2 path only runs for rows
                    // that were not swapped in place.
                    replaced = false;
                    if (sourceNode != null)
                    {
                        XmlNode sourceXml = sourceNode.XmlNode;
                        if (sourceXml != null)
                        {
                            XmlNode parentXml = sourceXml.ParentNode;

                            XmlDocument parentDocument = UiHelper.GetOwnerDocument(parentXml);
                            importedNode = null;
                            if (tableNode.XmlNode != null)
                            {
                                // The import goes into the document that owns the original's
                                // parent, so the replacement belongs to the same document as the
                                // node it replaces.
                                importedNode = parentDocument.ImportNode(tableNode.XmlNode, true);
                                UiHelper.CopyFormatting(importedNode, tableNode.XmlNode);
                            }
                            XmlTreeNode newNode = tableNode.AppendNodeCopyWithText(importedNode);
                            if (parentXml != null && tableNode.XmlNode != null)
                            {
                                FlattenNode(newNode);

                                // The XML child and the tree child are replaced together so the
                                // tree and the XML stay matched.
                                parentXml.ReplaceChild(importedNode, sourceXml);
                                sourceNode.Parent.ReplaceChildNode(newNode, sourceNode, false);
                                replaced = true;
                            }
                        }
                    }
                    if (!replaced)
                    {
                        importedNode = null;
                        if (tableNode.XmlNode != null)
                        {
                            importedNode = document.ImportNode(tableNode.XmlNode, true);
                            UiHelper.CopyFormatting(importedNode, tableNode.XmlNode);
                        }
                        XmlTreeNode mergedNode = tableNode.AppendNodeCopyWithText(importedNode);
                        changed |= MergeNodes2(mergedNode);

                    }
                }
            }
        }
        /// <summary>
        /// Recursively removes blank elements and unwraps text markers without a SourceNode, and
        /// returns the net change in the parent's child count: -1 for each removal and +1 for each
        /// promoted child. The caller adds this to its loop index; a removal gives -1, so after the
        /// loop's increment the same index, which now holds the next sibling, is visited.
        /// </summary>
        private int FlattenNode(XmlTreeNode node)
        {
            XmlTreeNode parent;
            int index, position, skipped;
            int shift = 0;
            bool removable;
            XmlTreeNode child;
            bool isBlank;
            if (node.IsTextMarker)
            {
                // A whitespace text marker is removable, unless its first child is unmarked,
                // belongs to a group or has more than a single text child.
                removable = node.IsWhitespace;
                if (node.ChildCount > 0)
                {
                    child = node.Children[0];
                    if (!child.IsMarked || child.IsInGroup || !child.HasOnlyTextChild)
                    {
                        removable = false;
                    }
                }
                if (removable)
                {
                    // delete element
                    node.Parent.RemoveChildAt(node.IndexInParent);
                    shift--;
                }
                else
                {
                    // A marker that is kept but has no SourceNode is replaced by its children,
                    // inserted in order at its old position. With three children, shift is -1 + 3
                    // = 2, so the caller steps past the promoted nodes.
                    if (node.SourceNode == null)
                    {
                        parent = node.Parent;
                        if (parent != null)
                        {
                            position = node.IndexInParent;

                            // shift its subtable's elements back
                            node.Parent.RemoveChildAt(position);
                            shift--;
                            foreach (XmlTreeNode subNode in node.ChildrenOrEmpty)
                            {
                                parent.InsertChildAt(position, subNode, false);
                                position++;
                                shift++;
                            }
                        }
                    }
                }
            }
            else
            {
                // All five conditions must hold for a non-marker node to be a removal candidate;
                // the single & operators evaluate each of them.
                if (!node.IsTextNode &
                        !node.IsAttribute &
                        node.SourceNode == null &
                        node.HasOnlyTextChild &
                        node.IsWhitespace)
                {
                    // delete element
                    isBlank = false;
                    // A node without an XmlNode is never removed here, since isBlank stays false.
                    if (node.XmlNode != null)
                    {
                        if (node.XmlNode.InnerText != null)
                        {
                            if (node.XmlNode.InnerText.Length == 0)
                            {
                                isBlank = true;
                            }
                        }
                    }

                    // Only an element whose InnerText is empty is removed; one that still has
                    // content is kept.
                    if (isBlank)
                    {
                        parent = node.Parent;
                        if (parent != null)
                        {
                            position = node.IndexInParent;
                            node.Parent.RemoveChildAt(position);
                            shift--;
                        }
                    }
                }
            }

            // The node's children are processed after the node itself, with each returned shift
            // keeping the index aligned as children are removed or promoted.
            for (index = 0; index < node.ChildCount; index++)
            {
                child = node.Children[index];

                skipped = FlattenNode(child);

                index += skipped;
            }
            return shift;
        }
        /// <summary>
        /// Rebinds the find and search forms to a sub-table window and shows them, only for a form
        /// whose Tag is a non-zero int. Tag is unboxed to int, so a Tag of another type throws
        /// InvalidCastException.
        /// </summary>
        private void ShowOwnedForms(FindReplaceForm findForm, SearchReplaceForm searchForm, Control owner, XmlGridEditor editor)
        {
            if (findForm != null && findForm.Tag != null && (int)(findForm.Tag) != 0)
            {
                findForm.BindOwnerForm((Form)owner, editor);
                // Owner is cleared before the new owner is set, so each form is detached from any
                // earlier owner first.
                findForm.Owner = null;
                findForm.Owner = (Form)owner;
                findForm.Show();
                findForm.BringToFront();
                findForm.SelectFindText();
            }
            if (searchForm != null && searchForm.Tag != null && (int)(searchForm.Tag) != 0)
            {
                searchForm.SetOwner((Form)owner, editor);
                searchForm.Owner = null;
                searchForm.Owner = (Form)owner;
                searchForm.Show();
                searchForm.BringToFront();
                searchForm.SelectFindText();
            }

        }
        /// <summary>
        /// Main-window overload: unlike the Control overload, it rebinds and resets the owner
        /// whenever Tag is non-null, and only the showing and text selection depend on Tag being
        /// non-zero.
        /// </summary>
        private void ShowOwnedForms(FindReplaceForm findForm, SearchReplaceForm searchForm, MainForm owner)
        {
            if (findForm != null && findForm.Tag != null)
            {
                findForm.BindWorkbook(owner);
                findForm.Owner = null;
                findForm.Owner = owner;
                if ((int)(findForm.Tag) != 0)
                {
                    findForm.Show();
                    findForm.BringToFront();
                    findForm.SelectFindText();
                }
            }
            if (searchForm != null && searchForm.Tag != null)
            {
                searchForm.SetOwner(owner);
                searchForm.Owner = null;
                searchForm.Owner = owner;
                if ((int)(searchForm.Tag) != 0)
                {
                    searchForm.Show();
                    searchForm.BringToFront();
                    searchForm.SelectFindText();
                }
            }

        }
        /// <summary>
        /// Runs when a sub-table form loads: walks up ownerDocument to the outermost editor and, if
        /// that editor has a host control, binds its find and search forms to the sub-table's grid
        /// parent. Without a host control nothing is bound.
        /// </summary>
        private void OnFormLoad(Object sender, EventArgs e)
        {
            Form form = (Form)sender;

            XmlGridEditor subEditor = (XmlGridEditor)form.Tag;

            XmlGridEditor rootEditor = subEditor;
            while (rootEditor.ownerDocument != null)
            {
                rootEditor = rootEditor.ownerDocument;
            }

            if (rootEditor.hostControl != null)
            {
                FindReplaceForm findForm = rootEditor.hostControl.documentTabs;
                SearchReplaceForm searchForm = rootEditor.hostControl.tabWatcher;

                ShowOwnedForms(findForm, searchForm, subEditor.Grid.Parent, subEditor);
            }

        }
        /// <summary>
        /// Runs on the parent editor when a sub-table window closes. It records a reset-line
        /// action, then, only if the sub-editor is modified, syncs its rows into the parent and
        /// reloads the parent root. It then rebuilds the parent grid, shows the group again,
        /// unhooks the handlers and closes the sub-table.
        /// </summary>
        private void OnFormClosed(object sender, FormClosedEventArgs e)
        {
            Form form = (Form)sender;
            XmlGridEditor subEditor = (XmlGridEditor)form.Tag;

            XmlGridEditor parentEditor = subEditor.ownerEditor;
            XmlTreeNode anchorNode = subEditor.ownerNode;

            subEditor.RefreshTableView(false);

            Context.Dispatcher.RecordAction(this, EditCommand.AddResetLine, null);

            System.Windows.Forms.Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
            // The |= only ever sets the parent's modified flag from the child's and never clears
            // it.
            parentEditor.IsModified |= subEditor.IsModified;
            if (subEditor.IsModified) // replace subtable with edited version
            {
                parentEditor.SyncNodesToDocument(subEditor.rootNode);
                parentEditor.ApplyNodeChanges(parentEditor.rootNode);
                parentEditor.ReplaceRootNode(parentEditor.rootNode, false);
            }
            parentEditor.RebuildGrid(false, true);

            if (anchorNode != null)
            {
                // The anchor's Row and Column are from before the rebuild, so the node found there
                // is used only if it has the same name. For a group header with RowSpan 5, four
                // rows are shown starting at the node.
                XmlTreeNode node = parentEditor.GetNodeAt(anchorNode.Row, anchorNode.Column);
                if (node != null)
                {
                    if (anchorNode.Name == node.Name)
                    {
                        if (node.Group != null)
                        {
                            int columnSpan = node.ColumnSpan;
                            int rowCount = node.Group.Header.RowSpan - 1;

                            parentEditor.ShowCell(
                                node.Group,
                                node.Row, node.Column,
                                rowCount,
                                columnSpan,
                                false);
                        }
                    }
                }
            }
            HideRootPopups(parentEditor);
            HideRootBalloon(parentEditor);

            // The walk ends at the editor whose ownerDocument is null, which CloseSubTable uses
            // for the host control's find and search forms.
            XmlGridEditor rootEditor = subEditor;
            while (rootEditor.ownerDocument != null)
            {
                rootEditor = rootEditor.ownerDocument;
            }
            // Handlers are removed before CloseSubTable, and Tag is cleared afterwards, which ends
            // the form's link to its sub-editor.
            form.FormClosed -= OnFormClosed;
            form.Load -= OnFormLoad;

            CloseSubTable(rootEditor);
            form.Tag = null;
            UiHelper.SetCursor(previousCursor);

        }

        /// <summary>
        /// Recursively merges a sub-table node into its SourceNode and returns whether anything
        /// changed. The name of a text node holds its text here, as the controlText assignment
        /// shows. Nodes without a SourceNode recurse into their children unless whitespace; nodes
        /// with one rename the source if needed, merge or insert each child, then tidy whitespace
        /// children.
        /// </summary>
        private bool MergeNodes2(XmlTreeNode node)
        {
            XmlTreeNode sourceNode;
            XmlTreeNode newNode;
            XmlTreeNode child;
            int insertIndex,
            index, count,
            result, position;
            bool changed = false;

            sourceNode = node.SourceNode;
            if (sourceNode != null)
            {
                if (node.Name != sourceNode.Name)
                {
                    sourceNode.Name = node.Name;
                    sourceNode.IsModified = true;

                    changed = true;
                }
                if (!node.IsTextNode)
                {
                    foreach (XmlTreeNode subNode in node.ChildrenOrEmpty)
                    {
                        child = subNode;

                        if (child.SourceNode != null)
                        {
                            changed |= MergeNodes2(child);
                        }
                        else if (!child.IsWhitespace)
                        {
                            // A text marker stands in for its first child. That child's text
                            // overwrites the first text child of the source that is not an
                            // attribute, and child becomes null so nothing is inserted.
                            if (child.IsTextMarker)
                            {
                                child = child.Children[0];
                                // attempt to merge with other subtable's items
                                foreach (XmlTreeNode existingNode in sourceNode.ChildrenOrEmpty)
                                {
                                    if (existingNode.IsTextNode & !existingNode.IsAttribute)
                                    {
                                        // merge contents
                                        existingNode.Name = child.Name;
                                        existingNode.SetMarkedState(false);
                                        child = null;
                                        break;
                                    }
                                }
                            }
                            if (child != null)
                            {
                                // An attribute-flagged child is a control element. It updates the
                                // matching control's text, or it is reinserted at the source's
                                // text index.
                                if (child.IsAttribute)
                                {
                                    // we have a control element
                                    bool keepEmpty = false;
                                    string controlName = "";
                                    string controlText = "";
                                    XmlTreeNode textNode = null;

                                    // For a text node the control name comes from its parent and
                                    // the text from itself; for an element, from itself and its
                                    // first child, leaving textNode null when there are no
                                    // children.
                                    if (child.IsTextNode)
                                    {
                                        controlText = child.Name;
                                        controlName = child.Parent.Name;
                                        textNode = child;
                                    }
                                    else
                                    {
                                        controlName = child.Name;
                                        if (child.ChildCount > 0)
                                        {
                                            controlText = child.Children[0].Name;
                                            textNode = child.Children[0];
                                        }
                                    }

                                    if (textNode != null)
                                    {
                                        // keepEmpty holds only for empty text whose node and
                                        // parent each have only a text child; an unmatched control
                                        // like that is not reinserted.
                                        if (controlText.Length == 0)
                                        {
                                            if (textNode.HasOnlyTextChild)
                                            {
                                                if (textNode.Parent.HasOnlyTextChild)
                                                {
                                                    keepEmpty = true;
                                                }
                                            }
                                        }
                                    }

                                    XmlTreeNode controlNode = null;
                                    insertIndex = sourceNode.FirstSiblingMatchIndex;
                                    // The loop does not break, so when several children share
                                    // controlName the last match is used.
                                    foreach (XmlTreeNode candidate in sourceNode.ChildrenOrEmpty)
                                    {
                                        if (candidate.IsAttribute & !candidate.IsTextNode & candidate.Name == controlName)
                                        {
                                            controlNode = candidate;
                                        }
                                    }
                                    if (controlNode != null)
                                    {
                                        // An existing control keeps its node; only its first
                                        // child's text is replaced and flagged modified.
                                        controlNode.Children[0].Name = controlText;
                                        controlNode.Children[0].IsModified = true;
                                    }
                                    else
                                    {
                                        if (!keepEmpty)
                                        {
                                            // move control element back up
                                            sourceNode.InsertChildAt(insertIndex, child, false);
                                            child.CreateMissingXmlNodes(IsJsonMode);
                                        }
                                    }
                                }
                                else
                                {
                                    // its a normal element
                                    newNode = child;
                                    // A normal element loses its SourceNode, is placed at the
                                    // index GetInsertIndex computes from its position in node, and
                                    // gets XML nodes created for any it lacks. Its marked state
                                    // follows RemoveEmptyElements.
                                    insertIndex = UiHelper.GetInsertIndex(node, child.IndexInParent);
                                    newNode.IndexInParent = insertIndex;
                                    newNode.SourceNode = null;

                                    sourceNode.InsertChildAt(insertIndex, newNode, false);
                                    newNode.CreateMissingXmlNodes(IsJsonMode);
                                    newNode.SetMarkedState(Scheme.RemoveEmptyElements);

                                }
                            }
                            sourceNode.SetMarkedState(false);
                            changed = true;
                        }
                        else if (child.IsTextNode)
                        {
                            // Whitespace text first overwrites the first text child of the source
                            // that is neither an attribute nor whitespace; a new node is made only
                            // when none exists.
                            foreach (XmlTreeNode mainNode in sourceNode.ChildrenOrEmpty)
                            {
                                if (mainNode.IsTextNode & !mainNode.IsAttribute & !mainNode.IsWhitespace)
                                {
                                    // merge contents
                                    mainNode.Name = child.Name;
                                    mainNode.SetMarkedState(Scheme.RemoveEmptyElements);
                                    child = null;
                                    break;
                                }
                            }

                            // The copy has SourceNode, XmlNode and Original cleared, and its
                            // children are pointed back at it, so it is inserted as a new node
                            // with fresh XML nodes.
                            if (child != null && child.Name.Length > 0)
                            {
                                // copy main element
                                newNode = new XmlTreeNode(child, true);
                                newNode.SourceNode = null;
                                newNode.XmlNode = null;
                                newNode.Original = null;
                                insertIndex = UiHelper.GetInsertIndex(node, child.IndexInParent);
                                sourceNode.InsertChildAt(insertIndex, newNode, false);
                                foreach (XmlTreeNode copiedChild in newNode.ChildrenOrEmpty)
                                {
                                    copiedChild.Parent = newNode;
                                }
                                newNode.CreateMissingXmlNodes(IsJsonMode);
                                sourceNode.SetMarkedState(Scheme.RemoveEmptyElements);
                                changed = true;
                            }
                        }
                    }
                }

                // if a control element is empty and contains no more subtables, remove it
                count = sourceNode.ChildCount;
                // Walks backwards so removals do not move the children still to be visited. A
                // whitespace text child is removed when a text child that is not whitespace exists
                // among the first count positions.
                for (position = count - 1; position >= 0; position--)
                {
                    child = sourceNode.Children[position];
                    if (child.IsWhitespace)
                    {
                        result = ApplyNodeChange(child, true, true);
                        if (child.IsTextNode)
                        {
                            for (index = 0; index < count; index++)
                            {
                                if (sourceNode.Children[index].IsTextNode &
                                        !sourceNode.Children[index].IsWhitespace)
                                {
                                    sourceNode.RemoveChildAt(position);
                                    break;
                                }
                            }
                        }
                        // When ApplyNodeChange returns 1 and the list has shrunk below position,
                        // position is clamped to the new count before the loop decrements it.
                        if (result == 1 && position > sourceNode.ChildCount)
                        {
                            position = sourceNode.ChildCount;
                        }
                    }
                }
            }
            else if (!node.IsWhitespace)
            {
                foreach (XmlTreeNode childNode in node.ChildrenOrEmpty)
                {
                    changed |= MergeNodes2(childNode);
                }
            }

            return changed;
        }
        /// <summary>
        /// Loads text into the buffer when it is non-empty, then selects length characters at the
        /// given line and column. An empty string leaves the buffer content as it is and only moves
        /// the selection. It returns false, with the cursor restored, only when OpenFile fails.
        /// </summary>
        internal bool TryApplyText(string text, int line, int column, int length)
        {

            System.Windows.Forms.Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);

            if (text.Length > 0)
            {
                if (!Buffer.OpenFile(text))
                {
                    UiHelper.SetCursor(previousCursor);
                    return false;
                }
                // A successful load clears IsModified, since the buffer now matches the loaded
                // text.
                IsModified = false;
            }

            Buffer.SelectPosition(line, column, true);

            // The selection end is computed from the caret position after SelectPosition has moved
            // it.
            int endPosition = Buffer.CaretLine + Buffer.CaretCharWidth;

            Buffer.SetCaretSelection(line, endPosition, length);

            Buffer.ClearSelectionAt(1);
            Buffer.Refresh();
            Buffer.Tag = 1;
            UiHelper.SetCursor(previousCursor);

            return true;
        }

        internal void SelectTabByName(string tabName)
        {
            // The "Text" page is put back at index 0 if it was removed, so it can be selected by
            // name.
            if (tabName == "Text" && !TabHost.TabPages.Contains(Container))
            {
                // put back in text inspector
                TabHost.TabPages.Insert(0, Container);
            }

            // Only the first page with a matching name is selected; if none matches, the selected
            // tab does not change.
            for (int index = 0; index < TabHost.TabCount; index++)
            {
                if (TabHost.TabPages[index].Name == tabName)
                {
                    // Tab events are suppressed so that a programmatic selection does not trigger
                    // RebuildTree or Deactivate.
                    suppressTabEvents = true;
                    TabHost.SelectedTab = TabHost.TabPages[index];
                    // The flag is reset right after the assignment, so tab changes made by the
                    // user still reach OnTabSelecting.
                    suppressTabEvents = false;
                    break;
                }
            }
        }
        /// <summary>
        /// Handles tab selection: moving to "Text" calls RebuildTree and moving to "Table" calls
        /// Deactivate, each with the event arguments. This is skipped while SelectTabByName is
        /// changing tabs.
        /// </summary>
        private void OnTabSelecting(Object sender, TabControlCancelEventArgs e)
        {
            // when selecting tabs
            if (!suppressTabEvents)
            {
                if (e != null && e.TabPage != null)
                {
                    if (e.TabPage.Name == "Text")
                    {
                        RebuildTree(e);
                    }

                    if (e.TabPage.Name == "Table")
                    {
                        Deactivate(e);
                    }
                }
            }
        }
    }
}
