/*
 * Runs the in-place text editor that sits over a DataGridView showing an XML tree, and works out
 * column orders for table views. SortElementNames gathers the distinct child names across a run of
 * siblings and builds precedence matrices from adjacent children for a MatrixOrderer, unless one
 * sibling already lists every name once. The geometry helpers map model rows to grid rows through
 * RowOffset, because the grid holds only a window of the model's rows. ShowCellEditor uses them to
 * place, size and fill the editor; the key handler then commits or cancels through CommitEdit
 * after recording an EditFinished action. The mouse-wheel handler either zooms or moves RowOffset
 * by about four text lines and copies model row heights into the grid rows.
 */
namespace XmlEditor
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;

    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Builds one column order for the element children of startNode and the siblings after it,
        /// stopping before endNode. Attribute children get a "&gt;" prefix on their key, so an
        /// attribute and a non-attribute element with the same name count as two distinct names.
        /// </summary>
        private List<string> SortElementNames(XmlTreeNode startNode, XmlTreeNode endNode, XmlTreeNode previousNode, XmlTreeNode nextNode)
        {
            List<string> result = new List<string>();
            XmlTreeNode node;
            // Each set is paired with a list: the set answers membership, and the list keeps
            // first-seen order, so matrix indices follow document order.
            HashSet<string> prefixedSet = new HashSet<string>();
            List<string> prefixedNames = new List<string>();
            HashSet<string> plainSet = new HashSet<string>();
            List<string> plainNames = new List<string>();
            // Maps each prefixed or plain key to its row and column index in the before and after
            // matrices.
            Dictionary<string, int> dictionary = new Dictionary<string, int>();
            MatrixOrderer orderer = new MatrixOrderer();
            int visibleCount;
            // Starting below zero lets the first visited node become widestNode even when it has
            // no visible children.
            int maxCount = -1;
            int childCount;
            int prefixedCount = 0;
            XmlTreeNode widestNode = null;
            int widestDistinct = 0;
            List<int> order = new List<int>();
            // Two work lists handed to ComputeOrder together with the matrices and degrees.
            LinkedList<int>[] queues = new LinkedList<int>[2];
            queues[0] = new LinkedList<int>();
            queues[1] = new LinkedList<int>();
            int capacity = 0;
            // Estimate of the name count. Only one of start's or end's Group counts is used, and
            // the previous and next groups add theirs. Example: start.Group.Count 5,
            // previousNode.Group.Count 3, nextNode null gives 8.
            if (startNode.Group != null)
            {
                capacity += startNode.Group.Count;
            }
            else if (endNode.Group != null)
            {
                capacity += endNode.Group.Count;
            }
            else
            {
                capacity = startNode.ChildCount + endNode.ChildCount;
            }
            if ((previousNode != null) && (previousNode.Group != null))
            {
                capacity += previousNode.Group.Count;
            }
            if ((nextNode != null) && (nextNode.Group != null))
            {
                capacity += nextNode.Group.Count;
            }
            // The matrices must hold an index for every distinct name.
            // The size starts as the larger of
            // the orderer's capacity and the element counts summed from the declarations, or the
            // two child counts when neither start nor end has a declaration.
            int size = Math.Max(orderer.Capacity, capacity);
            int[,] before = new int[size, size];
            int[,] after = new int[size, size];
            int[] degrees = new int[size];
            Array.Clear(degrees, 0, degrees.Length);
            Array.Clear(after, 0, after.Length);
            Array.Clear(before, 0, before.Length);
            // When TableContinuous is false, both passes skip siblings whose Name differs from
            // startNode's, so only same-named siblings feed the columns; when it is true, every
            // sibling before endNode counts.
            bool continuous = this.Options.TableContinuous;
            string localName = startNode.Name;
            node = startNode;
            // First pass: collect the distinct keys. The walk stops at null or at endNode, so
            // endNode's own children are never read.
            while ((node != null) && (node != endNode))
            {
                childCount = node.ChildCount;
                for (int i = 0; i < childCount; i++)
                {
                    XmlTreeNode child = node.Children[i];
                    // Group members and text nodes never become columns, so both passes skip them
                    // in the same way and every key looked up later exists in the dictionary.
                    if (!child.IsInGroup && !child.IsTextNode)
                    {
                        string key = (child.IsAttribute ? ">" : "") + child.Name;
                        if (child.IsAttribute)
                        {
                            if (!prefixedSet.Contains(key))
                            {
                                prefixedNames.Add(key);
                                prefixedSet.Add(key);
                            }
                        }
                        else if (!plainSet.Contains(key))
                        {
                            plainNames.Add(key);
                            plainSet.Add(key);
                        }
                    }
                }
                node = node.NextSibling;
                if (!continuous)
                {
                    while ((node != null) && (node.Name != localName))
                    {
                        node = node.NextSibling;
                    }
                }
            }
            // Attribute keys take indices 0 to prefixedCount-1 and other keys follow. ComputeOrder
            // receives prefixedCount and depends on this split.
            prefixedCount = prefixedNames.Count;
            for (int j = 0; j < prefixedCount; j++)
            {
                dictionary.Add(prefixedNames[j], j);
                // EnsureCapacity is called before values[j] is written so that the slot exists;
                // every index that is used gets the value 1.
                orderer.EnsureCapacity(j);
                orderer.values[j] = 1;
            }
            for (int k = 0; k < plainNames.Count; k++)
            {
                // Each plain key takes the current dictionary size as its index, so plain keys
                // continue after the attributes. Example: >id and >type take 0 and 1, then a and b
                // take 2 and 3.
                int count = dictionary.Count;
                dictionary.Add(plainNames[k], count);
                orderer.EnsureCapacity(count);
                orderer.values[count] = 1;
            }
            // When the estimate was too small, the matrices are reallocated at the real name
            // count; no edge has been written yet, so nothing is lost.
            if (dictionary.Count > size)
            {
                size = dictionary.Count;
                before = new int[size, size];
                after = new int[size, size];
                degrees = new int[size];
            }
            // Second pass: record each adjacent pair of the same kind as an edge. For siblings A,B
            // the result is before[B,A]=1 and after[A,B]=1. Pairs where one child is an attribute
            // and the other is not give no edge.
            node = startNode;
            while ((node != null) && (node != endNode))
            {
                int index;
                // The previous index is reset for each node, so edges never link the last child of
                // one sibling to the first child of the next.
                int previousIndex = -1;
                bool isPrefixed;
                bool previousPrefixed = false;
                childCount = node.ChildCount;
                visibleCount = 0;
                // Counts the distinct keys within this node; a name repeated among its children
                // counts once.
                HashSet<string> seenKeys = new HashSet<string>();
                for (int m = 0; m < childCount; m++)
                {
                    XmlTreeNode child = node.Children[m];
                    if (!child.IsInGroup && !child.IsTextNode)
                    {
                        string key = (child.IsAttribute ? ">" : "") + child.Name;
                        index = dictionary[key];
                        seenKeys.Add(key);
                        isPrefixed = child.IsAttribute;
                        // Example: children >id, a, b. The pair >id then a mixes kinds and adds
                        // nothing; a then b sets before[b,a]=1 and after[a,b]=1.
                        if ((previousIndex >= 0) && (previousPrefixed == isPrefixed))
                        {
                            before[index, previousIndex] = 1;
                            after[previousIndex, index] = 1;
                        }
                        previousIndex = index;
                        previousPrefixed = isPrefixed;
                        visibleCount++;
                    }
                }
                // The strict comparison keeps the first node that reaches the maximum.
                if (visibleCount > maxCount)
                {
                    maxCount = visibleCount;
                    widestNode = node;
                    widestDistinct = seenKeys.Count;
                }
                node = node.NextSibling;
                if (!continuous)
                {
                    while ((node != null) && (node.Name != localName))
                    {
                        node = node.NextSibling;
                    }
                }
            }
            // Shortcut: when one node has exactly as many visible children as there are distinct
            // names, and none repeated, its own child order is already complete. Example: 4 names
            // in total, and a node with 4 visible, distinct children gives that node's order.
            if ((maxCount == dictionary.Count) && (widestDistinct == maxCount))
            {
                node = widestNode;
                childCount = node.ChildCount;
                for (int n = 0; n < childCount; n++)
                {
                    // Keys are rebuilt with the same ">" prefix rule, so they match the names used
                    // elsewhere in this method.
                    result.Add((node.ChildrenOrEmpty[n].IsAttribute ? ">" : "") + node.ChildrenOrEmpty[n].Name);
                }
                return result;
            }
            // ComputeOrder fills order with matrix indices; it receives the count of leading
            // attribute indices so the two kinds can be told apart.
            orderer.ComputeOrder(prefixedCount, dictionary.Count, after, before, degrees, queues, ref order);
            foreach (int position in order)
            {
                // Indices are unique, so each position maps back to one key; the reverse lookup
                // scans the dictionary, so the cost grows with the square of the name count.
                result.Add(dictionary.FirstOrDefault<KeyValuePair<string, int>>(x => x.Value == position).Key);
            }
            return result;
        }

        private int GetVisibleWidth(DataGridView grid)
        {
            // Width left for cells: the grid width minus the width of a vertical scroll bar,
            // counted only when one is found among Grid's child controls and is visible.
            int scrollWidth = 0;
            VScrollBar bar = this.Grid.Controls.OfType<VScrollBar>().FirstOrDefault<VScrollBar>();
            if ((bar != null) && bar.Visible)
            {
                scrollWidth += bar.Width;
            }
            return (grid.Width - scrollWidth);
        }

        private int GetVisibleHeight(DataGridView grid)
        {
            // Same as GetVisibleWidth, but subtracts the height of a visible horizontal scroll
            // bar.
            int scrollHeight = 0;
            HScrollBar bar = this.Grid.Controls.OfType<HScrollBar>().FirstOrDefault<HScrollBar>();
            if ((bar != null) && bar.Visible)
            {
                scrollHeight += bar.Height;
            }
            return (grid.Height - scrollHeight);
        }

        /// <summary>
        /// Display rectangle of the cell of model row row and column column. The grid's rows
        /// start at RowOffset; a row outside the grid's window gives an empty rectangle, which
        /// callers read as "not displayed".
        /// </summary>
        private Rectangle GetCellRectangle(DataGridView grid, int column, int row, bool cutOverflow)
        {
            // Example: RowOffset 10 and model row 12 give grid row 2; model row 9 gives -1 and so
            // an empty rectangle.
            int gridRow = row - RowOffset;
            if (gridRow < 0 || gridRow >= grid.RowCount || column < 0 || column >= grid.ColumnCount)
            {
                return Rectangle.Empty;
            }
            return grid.GetCellDisplayRectangle(column, gridRow, cutOverflow);
        }

        /// <summary>
        /// Display rectangle of model row row, empty when the row lies outside the grid's window.
        /// </summary>
        private Rectangle GetRowRectangle(DataGridView grid, int row, bool cutOverflow)
        {
            int gridRow = row - RowOffset;
            if (gridRow < 0 || gridRow >= grid.RowCount)
            {
                return Rectangle.Empty;
            }
            return grid.GetRowDisplayRectangle(gridRow, cutOverflow);
        }

        /// <summary>
        /// The largest useful RowOffset: the first model row of the last screenful of rows. It is
        /// 0 when all rows fit, so no scroll bar is needed.
        /// </summary>
        private int GetTopRowIndex(DataGridView grid, GridModel model)
        {
            // The column header takes space from the rows, so its height is taken off first.
            int height = GetVisibleHeight(grid) - grid.ColumnHeadersHeight;
            int top = model.RowCount;
            int used = 0;
            // Walks back from the last model row, adding heights while they still fit. Example:
            // five rows of 20 and height 65 take rows 4, 3 and 2 (60 in all); adding row 1 would
            // make 80, so 2 is returned.
            while (top > 0 && used + model.RowHeights[top - 1] <= height)
            {
                top--;
                used += model.RowHeights[top];
            }
            return top;
        }

        /// <summary>
        /// Works out the heights of the model rows from first up to, not including, last, before
        /// the grid shows them.
        /// </summary>
        private void LayoutRows(DataGridView grid, int first, int last)
        {
            // Each row gets the template height plus one font line for every line past the first.
            // Example: template 22, font 15 and 3 lines give 52. The loop starts no lower than 0
            // and stops at selection.RowCount.
            int baseHeight = grid.RowTemplate.Height;
            int lineHeight = grid.Font.Height;
            for (int row = Math.Max(first, 0); row < last && row < selection.RowCount; row++)
            {
                selection.RowHeights[row] = baseHeight + (selection.GetRowLines(row, grid, Scheme) - 1) * lineHeight;
            }
        }

        private void ShowCellEditor(int row, int column, DataGridView grid, bool initialize)
        {
            // Without a node at this cell nothing is shown or moved.
            XmlTreeNode node = this.selection.GetNode(row, column);
            if (node != null)
            {
                int widthNode = node.GetGridViewWidth(grid);
                // Text nodes keep this span-based height; other nodes get it replaced below by
                // their row height, at least one font line, plus 3.
                int heightNode = node.GetSpanHeight(this.selection) + 2;
                int width = this.GetVisibleWidth(grid);
                int height = this.GetVisibleHeight(grid);
                // Fallbacks: when the cell has no width, the row rectangle is used, and when that
                // has no height either, the column rectangle is used, so the editor still gets a
                // horizontal position.
                Rectangle rectangle = this.GetCellRectangle(grid, column, row, true);
                if (rectangle.Width == 0)
                {
                    rectangle = this.GetRowRectangle(grid, row, true);
                }
                if (rectangle.Height == 0)
                {
                    rectangle = grid.GetColumnDisplayRectangle(column, true);
                }
                if (!node.IsTextNode)
                {
                    heightNode = node.GetRowHeight(this.selection);
                    if (node.IsInGroup)
                    {
                        heightNode = Math.Max(heightNode, this.Scheme.HeaderFont.Height);
                    }
                    else
                    {
                        heightNode = Math.Max(heightNode, this.Scheme.ElementFont.Height);
                    }
                    heightNode += 3;
                }
                // Drawing of the editor's parent is held while its position and size change
                // together, then resumed.
                UiHelper.SuspendDrawing(this.Editor.Parent);
                // Cell rectangles are relative to the grid, so the grid's Left and Top are added.
                this.Editor.Left = rectangle.Left + grid.Left;
                this.Editor.Top = (rectangle.Top + grid.Top) - 1;
                // Clamps the editor to the visible area. Example: Left 300, wanted width 250 and
                // visible width 500 give 200.
                if ((rectangle.Left + widthNode) > width)
                {
                    widthNode = width - rectangle.Left;
                }
                if ((rectangle.Top + heightNode) > height)
                {
                    heightNode = height - rectangle.Top;
                }
                // Taken before the new size is assigned; when the editor is not being initialized,
                // a change of size raises RaiseContentChanged.
                bool sizeChanged = (this.Editor.Width != widthNode) || (this.Editor.Height != heightNode);
                this.Editor.Width = widthNode;
                this.Editor.Height = heightNode;
                UiHelper.ResumeDrawing(this.Editor.Parent);
                // Only an initializing call loads text and font; other calls just reposition and
                // resize.
                if (initialize)
                {
                    if (node.LineCount > 1)
                    {
                        this.isMultiCell = true;
                    }
                    else
                    {
                        this.isMultiCell = false;
                    }
                    if (this.lastKey != Keys.None)
                    {
                        // The key that started editing becomes text, with Shift and Caps Lock
                        // cancelling each other; a leading control character below space turns the
                        // whole text to empty.
                        string text = UiHelper.KeyToText(this.lastKey, this.isShiftHeld ^ Control.IsKeyLocked(Keys.Capital));
                        if (text.Length > 0)
                        {
                            char ch = text[0];
                            if ((ch >= '\0') && (ch < ' '))
                            {
                                text = "";
                            }
                        }
                        this.pendingText = this.pendingText + text;
                    }
                    // Typed text replaces the node's name, the caret goes to the end, and
                    // multi-line mode is turned off.
                    if (this.pendingText.Length > 0)
                    {
                        this.Editor.PlainText = this.pendingText;
                        this.Editor.CharIndex2 = this.pendingText.Length;
                        this.Editor.ClearSelection();
                        this.isMultiCell = false;
                    }
                    else if (node.Name != null)
                    {
                        this.Editor.PlainText = this.selection.GetNode(row, column).Name;
                    }
                    else
                    {
                        this.Editor.PlainText = "";
                    }
                    Font font = null;
                    if (node.IsTextNode)
                    {
                        font = this.Scheme.TextFont;
                    }
                    else
                    {
                        font = this.Scheme.ElementFont;
                    }
                    this.Editor.ApplyFont(font);
                    this.Editor.Tag = node;
                }
                else if (sizeChanged)
                {
                    this.Editor.RaiseContentChanged();
                }
                this.Editor.UpdateScrollBar();
                this.Editor.RefreshScrollLayout();
                if (initialize)
                {
                    bool isNamespaceAttribute = false;
                    bool isDocumentType = false;
                    Cursor cursor = null;
                    if (node.NodeType == XmlNodeType.DocumentType)
                    {
                        isDocumentType = true;
                    }
                    // A text node that is an attribute under a parent named "xmlns:..." counts as
                    // a namespace value; such a node, or a DOCTYPE node, makes the whole tree be
                    // shown again from the root instead of just selecting the node.
                    if ((node.IsAttribute && node.IsTextNode) && ((node.Parent != null) && node.Parent.Name.StartsWith("xmlns:", StringComparison.Ordinal)))
                    {
                        isNamespaceAttribute = true;
                    }
                    if (isNamespaceAttribute || isDocumentType)
                    {
                        // The wait cursor appears only when the scheme asks for it and undo is on;
                        // the earlier cursor is put back afterwards.
                        if (this.Scheme.ShowWaitCursor && this.Options.UseUndo)
                        {
                            cursor = UiHelper.SetCursor(Cursors.WaitCursor);
                        }
                        this.ShowNodeDeferred(this.rootNode, true, false);
                        if (cursor != null)
                        {
                            UiHelper.SetCursor(cursor);
                        }
                    }
                    else
                    {
                        cursor = null;
                        // Here the wait cursor is shown only for group members.
                        if ((this.Scheme.ShowWaitCursor && this.Options.UseUndo) && node.IsInGroup)
                        {
                            cursor = UiHelper.SetCursor(Cursors.WaitCursor);
                        }
                        this.SelectNodeDeferred(node, false);
                        if (cursor != null)
                        {
                            UiHelper.SetCursor(cursor);
                        }
                    }
                }
                // Showing, bringing to front and focusing happen only when the editor was hidden;
                // a call that only repositions leaves focus alone.
                if (!this.Editor.Visible)
                {
                    this.Editor.Show();
                    this.Editor.BringToFront();
                    this.Editor.Focus();
                    this.Editor.ClearSelection();
                }
            }
        }

        private void OnGridScroll(object sender, EventArgs e)
        {
            // While an edit is being committed, the selection is not synced to the scroll and the
            // editor is not redrawn, but the grid is always repainted.
            if (!this.isCommittingEdit)
            {
                this.selection.SyncScroll(true);
                this.Editor.RedrawEditor();
            }
            this.Grid.Invalidate();
        }

        internal void OnGridMouseWheel(object sender, MouseEventArgs e)
        {
            bool ctrlHeld = (Control.ModifierKeys & Keys.Control) == Keys.Control;
            if (ctrlHeld)
            {
                // Zoom is ignored while the editor is open. The rebuild keeps the column widths,
                // which are scaled by 1.2 to zoom in and by 0.8 to zoom out.
                if ((e.Delta != 0) && !this.Editor.Visible)
                {
                    bool zoomIn = e.Delta > 0;
                    if (this.Scheme.ZoomEnabled && this.Scheme.ChangeZoom(zoomIn, false))
                    {
                        Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
                        this.Scheme.ApplyTo(this.hostControl);
                        this.RebuildGrid(true, true);
                        this.ScaleAllColumns(true, zoomIn ? 1.2 : 0.8);
                        UiHelper.SetCursor(cursor);
                    }
                }
            }
            else
            {
                // Scrolls by about four text lines. Moving up, rows are taken while lines remain,
                // then the step that overshot is undone. Example: single-line rows and RowOffset
                // 10 end at 6.
                int linesLeft = 4;
                int offset = this.RowOffset;
                if (e.Delta > 0)
                {
                    while ((offset > 0) && (linesLeft >= 0))
                    {
                        offset--;
                        linesLeft -= this.selection.GetRowLines(offset, this.Grid, this.Scheme);
                    }
                    // When undoing the overshoot leaves the offset unchanged (one tall row), it
                    // steps back one row so the wheel still moves; at RowOffset 0 the result stays
                    // 0.
                    offset++;
                    if (offset >= this.RowOffset)
                    {
                        offset--;
                    }
                }
                else
                {
                    while ((offset < this.selection.RowCount) && (linesLeft >= 0))
                    {
                        linesLeft -= this.selection.GetRowLines(offset, this.Grid, this.Scheme);
                        offset++;
                    }
                    // Moving down, the overshoot is undone the same way. Example: RowOffset 10
                    // with single-line rows gives 14; a 6-line row at 10 gives 10, which is then
                    // raised to 11, but never past the last row.
                    offset--;
                    if (offset <= this.RowOffset)
                    {
                        offset = Math.Min(offset + 1, Math.Max(this.selection.RowCount - 1, 0));
                    }
                }
                int oldOffset = this.RowOffset;
                this.RowOffset = offset;
                int firstRow = this.RowOffset;
                int visibleHeight = this.GetVisibleHeight(this.Grid);
                int usedHeight = 0;
                if (this.Scheme.VariableRowHeights)
                {
                    // With variable heights, the rows between the old and new offsets are laid out
                    // again. Example: old 10 and new 14 lay out rows 10 to 13.
                    this.LayoutRows(this.Grid, Math.Min(firstRow, oldOffset), Math.Max(firstRow, oldOffset));
                }
                int index = 0;
                // Grid rows from index 0 take the heights of the model rows from RowOffset; the <=
                // test means one partly visible row at the bottom is sized as well.
                while ((usedHeight <= visibleHeight) && ((index + firstRow) < this.selection.RowCount))
                {
                    int rowHeight = this.selection.RowHeights[firstRow + index];
                    this.Grid.Rows[index].Height = rowHeight;
                    index++;
                    usedHeight += rowHeight;
                }
                this.Grid.Invalidate();
            }
        }

        private void OnEditBoxLeave(object sender, EventArgs e)
        {
            // When focus leaves while the completion list is open, the entry that best matches the
            // current text is selected.
            if (this.IsBottomPanelOpen && this.AutoComplete.IsListShown)
            {
                this.AutoComplete.SelectBestMatch(this.Editor.PlainText);
            }
        }

        internal void OnEditBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Keys are handled in order: completion reopen keys, list navigation, Return to
            // commit, Escape to cancel, then search and window shortcuts.
            XmlTreeNode tag = this.Editor.Tag as XmlTreeNode;
            if (tag != null)
            {
                if (this.IsBottomPanelOpen)
                {
                    if (this.AutoComplete.ShouldReopen)
                    {
                        bool openList = false;
                        // Down reopens the list only when the editor holds at most one byte;
                        // Ctrl+Space and F2 always reopen it.
                        if ((e.KeyCode == Keys.Down) && (this.Editor.ByteLength <= 1L))
                        {
                            openList = true;
                        }
                        if ((e.KeyCode == Keys.Space) && e.Control)
                        {
                            openList = true;
                        }
                        if (e.KeyCode == Keys.F2)
                        {
                            openList = true;
                        }
                        if (openList)
                        {
                            this.AutoComplete.Reopen();
                            this.AutoComplete.Visible = true;
                            e.SuppressKeyPress = true;
                            return;
                        }
                    }
                    if (this.IsAutoCompleteShown)
                    {
                        if (e.KeyCode == Keys.Escape)
                        {
                            this.AutoComplete.DismissList(false);
                            return;
                        }
                        // Return and Tab copy the list's selected text into the editor; Tab is
                        // swallowed and moves the caret to the end. Return is not swallowed here,
                        // so it falls through to the commit below.
                        if ((e.KeyCode == Keys.Return) || (e.KeyCode == Keys.Tab))
                        {
                            string selected = this.AutoComplete.SelectedText;
                            if (selected != null)
                            {
                                this.Editor.PlainText = selected;
                            }
                            if (e.KeyCode == Keys.Tab)
                            {
                                e.SuppressKeyPress = true;
                                this.Editor.CharIndex2 = this.Editor.PlainText.Length;
                            }
                            this.AutoComplete.DismissList(false);
                        }
                        if (this.AutoComplete.HandleNavigationKey(e.KeyCode))
                        {
                            e.SuppressKeyPress = true;
                            return;
                        }
                    }
                }
                if (e.KeyCode == Keys.Return)
                {
                    // Names (non-text nodes) and text nodes with a SourceIndex of 0 or more commit
                    // on Return, but only when XmlConvert.VerifyName accepts the text, since it
                    // throws for text that is not a valid XML name.
                    if (!tag.IsTextNode || (tag.SourceIndex >= 0))
                    {
                        e.SuppressKeyPress = true;
                        string name = this.Editor.PlainText;
                        try
                        {
                            XmlConvert.VerifyName(name);
                        }
                        catch (Exception exception)
                        {
                            Exception error = exception;
                            // The error box is posted with BeginInvoke so the key event finishes
                            // first; it is skipped when the editor is closing, and TrackInvoke
                            // registers the pending call.
                            IAsyncResult ar = this.Editor.BeginInvoke(new Action(delegate {
                                if (!this.IsClosing)
                                {
                                    UiHelper.ShowMessage(8, "", UiHelper.Decode(new byte[] { 
                                        0xc7, 0xfb, 0xf6, 0xb3, 0xfd, 0xf2, 0xfe, 0xf6, 0xb3, 250, 0xe0, 0xb3, 0xfd, 0xfc, 0xe7, 0xb3, 
                                        0xe5, 0xf2, 0xff, 250, 0xf7, 0xb2
                                     }, 0x93) + Environment.NewLine + error.Message, MessageBoxButtons.OK);
                                }
                            }));
                            this.Context.ServerController.TrackInvoke(ar, this.Editor, this);
                            return;
                        }
                        // The first value 1 marks a committed edit, matching the true passed to
                        // CommitEdit; Escape records 0.
                        this.Context.Dispatcher.RecordAction(this, EditCommand.EditFinished, new object[] { 1, tag });
                        this.CommitEdit(true);
                        return;
                    }
                    bool commit = false;
                    // Multi-line cells need Ctrl, Shift or Alt with Return to commit, leaving a
                    // plain Return in the text. Single-line cells commit on a plain Return, and
                    // Alt+Return commits in either case.
                    if (this.isMultiCell)
                    {
                        if (e.Control || e.Shift)
                        {
                            e.SuppressKeyPress = true;
                            commit = true;
                        }
                        if (e.Alt)
                        {
                            e.SuppressKeyPress = true;
                            commit = true;
                        }
                    }
                    else if (!e.Control && !e.Shift)
                    {
                        e.SuppressKeyPress = true;
                        commit = true;
                    }
                    if (e.Alt)
                    {
                        e.SuppressKeyPress = true;
                        commit = true;
                    }
                    if (commit)
                    {
                        // A DOCTYPE text is checked by ValidateDocumentType, which returns the
                        // error or null; on an error the edit stays open and the message is posted
                        // like the name error above.
                        if (tag.IsTextNode && (tag.NodeType == XmlNodeType.DocumentType))
                        {
                            XmlDocumentType documentType = this.Document.DocumentType;
                            Exception docTypeError = UiHelper.ValidateDocumentType(documentType, this.Editor.PlainText);
                            if (docTypeError == null)
                            {
                                this.Context.Dispatcher.RecordAction(this, EditCommand.EditFinished, new object[] { 1, tag });
                                this.CommitEdit(true);
                                return;
                            }
                            e.SuppressKeyPress = true;
                            IAsyncResult result = this.Editor.BeginInvoke(new Action(delegate {
                                if (!this.IsClosing)
                                {
                                    UiHelper.ShowMessage(8, "", UiHelper.Decode(new byte[] { 
                                        0xd7, 0xeb, 230, 0xa3, 0xf5, 0xe2, 0xef, 0xf6, 230, 0xa3, 0xe5, 0xec, 0xf1, 0xa3, 0xe7, 0xec, 
                                        0xe0, 0xf7, 250, 0xf3, 230, 0xa3, 0xea, 240, 0xa3, 0xed, 0xec, 0xf7, 0xa3, 0xf5, 0xe2, 0xef, 
                                        0xea, 0xe7, 0xa2
                                     }, 0x83) + Environment.NewLine + Environment.NewLine + docTypeError.Message, MessageBoxButtons.OK);
                                }
                            }));
                            this.Context.ServerController.TrackInvoke(result, this.Editor, this);
                            return;
                        }
                        this.Context.Dispatcher.RecordAction(this, EditCommand.EditFinished, new object[] { 1, tag });
                        this.CommitEdit(true);
                    }
                }
                if (e.KeyCode == Keys.Escape)
                {
                    e.SuppressKeyPress = true;
                    // Escape puts the node's name back into the editor before the edit is closed
                    // without committing.
                    this.Editor.PlainText = tag.Name;
                    this.Context.Dispatcher.RecordAction(this, EditCommand.EditFinished, new object[] { 0, tag });
                    this.CommitEdit(false);
                }
                // F3 and F4 without modifiers open the search panel with false and true.
                if (((e.KeyCode == Keys.F3) && !e.Control) && (!e.Shift && !e.Alt))
                {
                    this.UpdateSearchPanel(false);
                }
                if (((e.KeyCode == Keys.F4) && !e.Control) && (!e.Shift && !e.Alt))
                {
                    this.UpdateSearchPanel(true);
                }
                if (e.Control && ((e.KeyCode == Keys.F) || (e.KeyCode == Keys.H)))
                {
                    this.ShowPrimaryWindow();
                }
                if ((e.Control && !e.Shift) && (e.KeyCode == Keys.D))
                {
                    this.ShowGridPanel();
                }
            }
        }

        private void CloseEditor(object sender, EventArgs e)
        {
            // Closing the editor refreshes the table view, then hides the completion list.
            this.RefreshTableView(false);
            this.Editor.HideAutoComplete();
        }
    }
}
