/*
 * Scrolling, clicking, mouse and drag-and-drop handlers for the XML grid editor, where the visible
 * grid shows a window of rows that starts at RowOffset in the full row set kept by selection.
 * Click handlers convert grid row indexes to absolute rows by adding RowOffset and then work on
 * the XmlTreeNode found there. They open the cell editor and, when the bottom panel is open, a
 * sorted completion list or an annotation tooltip. Drag events record their state in the shared
 * Drag object, and PerformDrop turns that state into a group cell move, a group line move, or an
 * undoable insert, wrap or rename. ResetDragState restores Drag to its idle values on every exit
 * path of PerformDrop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Horizontal scrolls, or a call with null args, only re-place a visible editor over its
        /// node's cell. Vertical scrolls lay out rows, find the last row that fits and may undo the
        /// scroll before the editor is re-placed.
        /// </summary>
        private void OnGridScroll(object sender, ScrollEventArgs e)
        {
            // The null check comes first, so a null e takes this branch and never reaches the
            // e.OldValue read below.
            if (e == null || e.ScrollOrientation != ScrollOrientation.VerticalScroll)
            {
                if (this.Editor.Visible)
                {
                    XmlTreeNode editedNode = this.Editor.Tag as XmlTreeNode;
                    ShowCellEditor(editedNode.Row, editedNode.Column, this.Grid, false);
                }
                return;
            }
            // Worked example: a visible height of 200 with a template height of 20 gives
            // heightLimit 180 and visibleRows 11. LayoutRows then covers rowOffset through
            // rowOffset + 22, which is twice a screenful.
            int rowOffset = this.RowOffset;
            int height = this.Grid.RowTemplate.Height;
            int totalVisibleHeight = this.GetVisibleHeight(this.Grid);
            int heightLimit = totalVisibleHeight - height;
            int visibleRows = totalVisibleHeight / height + 1;
            int lastRow = rowOffset;
            this.LayoutRows(this.Grid, rowOffset, rowOffset + 2 * visibleRows);
            int heightSum = 0;
            // Adds real row heights from rowOffset until they reach heightLimit. lastRow is left
            // at the row where the sum crosses the limit, or at the final row if it never does.
            for (int i = rowOffset; i < this.selection.RowCount; i ++)
            {
                lastRow = i;
                heightSum += this.selection.RowHeights[i];
                if (heightSum >= heightLimit)
                {
                    // When one very tall first row fills the view by itself, lastRow moves on to
                    // the next row if there is one. For example, a 250-pixel row at rowOffset
                    // against a limit of 180 gives lastRow = rowOffset + 1.
                    if (lastRow != rowOffset || lastRow + 1 >= this.selection.RowCount)
                    {
                        break;
                    }
                    lastRow ++;

                    break;
                }
            }
            this.isResizePending = true;
            // If lastRow plus the grid's own scroll index reaches RowCount, the grid index is
            // shifted back by the scroll delta. NewValue is then set to OldValue, so the scroll
            // has no net effect.
            if (lastRow + this.Grid.FirstDisplayedScrollingRowIndex >= this.selection.RowCount)
            {
                this.Grid.FirstDisplayedScrollingRowIndex += e.OldValue - e.NewValue;
                e.NewValue = e.OldValue;
            }
            if (!this.Editor.Visible)
            {
                return;
            }
            XmlTreeNode visibleNode = this.Editor.Tag as XmlTreeNode;
            ShowCellEditor(visibleNode.Row, visibleNode.Column, this.Grid, false);
        }
        /// <summary>
        /// Handles the grid's pre-edit event and always cancels it on editable cells, because the
        /// editor's own control is shown instead. When the bottom panel is open, it also offers
        /// schema completions or an annotation for the node.
        /// </summary>
        private void OnCellBeforeClick(object sender, DataGridViewCellCancelEventArgs e)
        {
            int row = e.RowIndex + this.RowOffset;
            int column = e.ColumnIndex;
            XmlTreeNode node = this.selection.GetNode(row, column);
            // A click on an empty position, or with editing off, returns without setting Cancel,
            // so the grid's default handling goes ahead.
            if (node == null)
            {
                return;
            }
            if (!this.Scheme.AllowEditing)
            {
                return;
            }
            if (!node.IsEditable(row, column))
            {
                e.Cancel = true;
                return;
            }
            // A collapsed multiline text node has CollapseSubtree applied before its cell is
            // navigated to, so the editor opens at the node's updated Row and Column.
            if (this.Scheme.CollapseOnEdit && node.IsMultilineText && node.IsCollapsed)
            {
                this.CollapseSubtree(node);
                NavigateToCell(node.Row, node.Column, false);
            }
            ShowCellEditor(row, column, this.Grid, true);
            // pendingText is cleared after the editor is shown, so typing starts from an empty
            // buffer.
            this.pendingText = "";
            e.Cancel = true;
            if (!this.IsBottomPanelOpen)
            {
                return;
            }
            XmlTreeNode targetNode = node;
            // For the first child of a group, the lookup is redirected to the child of the group's
            // first member whose value matches this node's SourceIndex. Completions are then taken
            // from that member.
            if (targetNode.IsFirstChildOfGroup && targetNode.Group != null)
            {
                XmlTreeNode firstItem = targetNode.Group.Members[0];
                targetNode = firstItem.FindChildByValue(targetNode.SourceIndex);
            }
            StringLists nodePath = BuildNamePath(targetNode);
            XmlNode xmlNode;
            // The XmlNode passed to the model is the node's own, or else the nearest ancestor's.
            // It is null when no ancestor has one.
            if (targetNode.XmlNode != null)
            {
                xmlNode = (targetNode.XmlNode);
            }
            else
            {
                XmlTreeNode ancestor;
                if ((ancestor = targetNode.FindParentWithXmlNode()) != null)
                {
                    xmlNode = (ancestor.XmlNode);
                }
                else
                {
                    xmlNode = null;
                }
            }
            ParticleInfo annotations = null;
            // annotations is passed by ref, but the result here is read from the returned
            // ParticleInfo.
            ParticleInfo completions = this.Model.CollectCompletions(nodePath, xmlNode, ref annotations);
            if (!(completions != null))
            {
                return;
            }
            if (completions.Names.Count > 0)
            {
                string[] items = completions.Names.ToArray();
                string[] descriptions = completions.Descriptions.ToArray();
                DropDownList2 completionList = this.hostControl.ItemsSecondary;
                Font font = targetNode.IsTextNode ? this.Scheme.TextFont : this.Scheme.ElementFont;
                completionList.BeginUpdate();
                completionList.ApplyFont(font);
                completionList.Items.Clear();
                // Sorts names and descriptions as key and item arrays, so each description stays
                // paired with its name after the culture-aware sort.
                Array.Sort<string, string>(items, descriptions, StringComparer.CurrentCulture);
                completionList.Items.AddRange(items);
                this.hostControl.ToolTipHelper.RemoveAll();
                completionList.SetTipTexts(descriptions, this.hostControl.ToolTipHelper);
                // Mono's ListBox neither sizes itself to its items (AutoSize) nor counts its border
                // in PreferredHeight, so the height is set from the items (the list box keeps it
                // within its MaximumSize); nor does the drop-down that hosts it show it.
                completionList.Height = completionList.ItemHeight * completionList.Items.Count + completionList.Height - completionList.ClientSize.Height;
                completionList.Visible = true;
                completionList.EndUpdate();
                // The list is anchored one pixel below the editor's bottom edge, converted from
                // grid coordinates to screen coordinates for ShowAt.
                Point point = new Point(this.Editor.Left, this.Editor.Bottom + 1);
                Point position = this.Grid.PointToScreen(point);
                this.hostControl.PointToClient(position);
                this.AutoComplete.ShowAt(this, this.Editor, position.X, position.Y);
                this.AutoComplete.FocusList();
                return;
            }
            // When there are no names to complete, the joined annotation text is shown as a
            // tooltip instead, if there is any.
            string annotation = completions.JoinedAnnotations;
            if (string.IsNullOrEmpty(annotation))
            {
                return;
            }
            this.toolTip.Active = false;
            this.toolTip.Active = true;
            this.toolTip.SetToolTip(this.Editor, annotation);
            // The tooltip appears 10 pixels right of the editor and RowHeight + 5 pixels down, for
            // 2000 milliseconds.
            this.toolTip.Show(annotation, this.Editor, 10, this.Scheme.RowHeight + 5, 2000);
        }
        /// <summary>
        /// Starts in-grid editing on the node's top-left cell after a click, unless a pending flag
        /// or checkbox hit says to skip this click.
        /// </summary>
        private void BeginEditOnClick(object sender, DataGridViewCellEventArgs e)
        {
            // isEditPending swallows exactly one click and then clears itself.
            if (this.isEditPending)
            {
                this.isEditPending = false;
                return;
            }
            if (this.isCheckBoxHit)
            {
                return;
            }
            XmlTreeNode node = selection.GetNode(e.RowIndex + RowOffset, e.ColumnIndex);
            if (node == null)
            {
                return;
            }
            if (!Scheme.AllowEditing)
            {
                return;
            }
            // In a group, clicks more than one row below the node's first row are ignored.
            if (e.RowIndex + RowOffset > node.Row + 1 && node.IsInGroup)
            {
                return;
            }
            int displayRow = node.Row - RowOffset;
            // Display rows are computed relative to RowOffset, so the grid's own scroll is reset
            // to 0 before displayRow is checked against the displayed rows.
            if (Grid.FirstDisplayedScrollingRowIndex > 0)
            {
                Grid.FirstDisplayedScrollingRowIndex = 0;
            }
            if (displayRow < 0 || displayRow >= Grid.DisplayedRowCount(true))
            {
                return;
            }
            CurrentCell = Grid.Rows[displayRow].Cells[node.Column];
            lastKey = Keys.None;
            // BeginEdit(false) starts editing without selecting all the cell text.
            Grid.BeginEdit(false);
        }
        /// <summary>
        /// Handles left-button presses on body cells, which optionally select the node under the
        /// mouse. Header cells have a negative index and are skipped.
        /// </summary>
        private void OnCellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            int row = e.RowIndex + this.RowOffset;
            int column = e.ColumnIndex;
            if (e.RowIndex < 0 || column < 0)
            {
                return;
            }
            if (pendingRowHold >= 0)
            {
                return;
            }
            // hoverChanged swallows one mouse-down and then clears itself.
            if (this.hoverChanged)
            {
                this.hoverChanged = false;
                return;
            }
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (this.Scheme.SelectOnClick)
            {
                XmlTreeNode node = selection.GetNode(row, column);
                if (node != null)
                {
                    ApplyCell(node, true, false, false, false);
                }
            }
            // The grid's current cell is cleared after the press, so the node selection drawn by
            // ApplyCell is left as the visible selection.
            Grid.CurrentCell = null;
        }
        /// <summary>
        /// Mouse-up is handled the same way as a move at the release point.
        /// </summary>
        private void OnCellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            OnCellMouseMove(e);
        }
        /// <summary>
        /// Scrolls horizontally by dx pixels, clamped to 0 and to the horizontal scroll bar's
        /// Maximum. Scrolls vertically by one row in the sign of dy, whatever its size. For
        /// example, an offset of 10 with dx = -25 becomes 0.
        /// </summary>
        private void ScrollEditorBy(int dx, int dy)
        {
            int offset = Grid.HorizontalScrollingOffset;
            if (dx < 0 && offset > 0)
            {
                offset += dx;
                if (offset < 0)
                {
                    offset = 0;
                }
                Grid.HorizontalScrollingOffset = offset;
            }
            if (dx > 0)
            {
                // The horizontal scroll bar is found as the first HScrollBar among the grid's
                // child controls.
                HScrollBar hScrollBar = Enumerable.First<HScrollBar>(Enumerable.OfType<HScrollBar>(Grid.Controls));
                if (hScrollBar != null && hScrollBar.Visible && hScrollBar.Value < hScrollBar.Maximum)
                {
                    offset += dx;
                    if (offset > hScrollBar.Maximum)
                    {
                        offset = hScrollBar.Maximum;
                    }
                    Grid.HorizontalScrollingOffset = offset;
                }
            }
            // RowOffset stays between 0 and rowScrollBar.Maximum.
            if (dy < 0 && RowOffset > 0)
            {
                RowOffset--;
            }
            if (dy > 0 && rowScrollBar.Value < rowScrollBar.Maximum)
            {
                RowOffset++;
            }
        }
        /// <summary>
        /// Returns Drag to its idle values: drop accepted, not dragging, no source node, grid not
        /// accepting drops. It then redraws the current cell.
        /// </summary>
        private void ResetDragState()
        {
            this.Drag.IsDropAccepted = true;
            this.Drag.IsDragging = false;
            Grid.AllowDrop = false;
            this.Drag.SourceNode = null;
            RefreshCell();
        }
        private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Drag state is cleared when the drag is cancelled, Escape is pressed, or a drop
            // happens after the drop was marked as not accepted.
            if (this.Drag.IsDragging && (e.Action == DragAction.Cancel || e.EscapePressed || (e.Action == DragAction.Drop && !this.Drag.IsDropAccepted)))
            {
                ResetDragState();
            }
        }
        private void OnDragEnterCell(object sender, DragEventArgs e)
        {
            // Copy is chosen only when Control is the sole modifier held. Control with Shift, for
            // example, gives Move.
            e.Effect = Control.ModifierKeys == Keys.Control ? DragDropEffects.Copy : DragDropEffects.Move;
            this.Drag.IsDropAccepted = true;
        }
        /// <summary>
        /// Entry point that performs a drop from outside the drag-and-drop events, with the copy or
        /// move choice given by the caller.
        /// </summary>
        internal void RequestDrop(bool copy)
        {
            PerformDrop(copy);
        }
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            PerformDrop((e.Effect & DragDropEffects.Copy) == DragDropEffects.Copy);
        }
        /// <summary>
        /// Applies a finished drag. Moves that would land the block where it already is are
        /// rejected, group moves shift cells or lines, and anything else becomes one recorded
        /// AddNestedLine action that rebuilds the dragged text at the target. Every exit calls
        /// ResetDragState.
        /// </summary>
        private void PerformDrop(bool copy)
        {
            XmlTreeNode source = this.Drag.SourceNode;
            if (source == null)
            {
                ResetDragState();
                return;
            }
            XmlTreeNode dropNode = source;
            // With a target line, the drop node is the group member at that line. A before-drop on
            // a group source then replaces both nodes with the group's last row node.
            if (dropNode.Group != null && this.Drag.TargetLine >= 0)
            {
                dropNode = dropNode.Group.Members[this.Drag.TargetLine];
            }
            if (source.IsInGroup && source.Group != null && this.Drag.Markers.DropBefore)
            {
                source = source.Group.LastRowNode;
                dropNode = source;
            }
            string line = GetNodePath(dropNode, false);
            bool isMove = !copy;
            bool isGroupMove = this.Drag.IsGroupMove && source.IsFirstChildOfGroup;
            bool hasColumn = this.Drag.GroupColumn >= 0;
            bool isColumnMove = this.Drag.IsMultiColumn && hasColumn;
            bool isLineMove = isMove && isColumnMove && (this.Drag.TargetGroup == source.Group);
            int cellShift = 0;
            int lineShift = 0;
            if (isMove)
            {
                XmlTreeNode neighbour = null;
                if (this.Drag.Markers.DropAfter)
                {
                    neighbour = source.NextSibling;
                }
                // The neighbour is the next sibling for an after-drop, the previous sibling for a
                // before-drop, and null otherwise. For a plain move, a neighbour inside the
                // selection cancels the drop.
                neighbour = (this.Drag.Markers.DropBefore ? source.PreviousSibling : neighbour);

                if (!isGroupMove && !isLineMove && selection.IsInSelection(neighbour, CanEditCurrent()))
                {
                    ResetDragState();
                    return;
                }
                if (isGroupMove)
                {
                    // Worked example: with SourceStart 3 and SourceEnd 5, a cellIndex of 1 gives a
                    // shift of -2 and a cellIndex of 8 gives +2. A cellIndex from 3 to 6 gives 0,
                    // and the drop is abandoned.
                    int cellIndex = this.Drag.SourceNode.SourceIndex + (this.Drag.Markers.DropInto ? 1 : 0);
                    if (cellIndex < this.Drag.SourceStart)
                    {
                        cellShift = cellIndex - this.Drag.SourceStart;
                    }
                    if (cellIndex > this.Drag.SourceEnd)
                    {
                        cellShift = cellIndex - this.Drag.SourceEnd - 1;
                    }
                    if (cellShift == 0)
                    {
                        ResetDragState();
                        return;
                    }
                }
                if (isLineMove)
                {
                    // Same range test for lines, using ColumnStart and ColumnEnd. A before-drop
                    // counts as landing one line further on.
                    int lineIndex = this.Drag.TargetLine + (this.Drag.Markers.DropBefore ? 1 : 0);
                    if (lineIndex < this.Drag.ColumnStart)
                    {
                        lineShift = lineIndex - this.Drag.ColumnStart;
                    }
                    if (lineIndex > this.Drag.ColumnEnd)
                    {
                        lineShift = lineIndex - this.Drag.ColumnEnd - 1;
                    }
                    if (lineShift == 0)
                    {
                        ResetDragState();
                        return;
                    }
                }
            }
            // The wait cursor, SaveEditPosition and suspended drawing are undone at the end of the
            // method, after every branch below.
            Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
            SaveEditPosition();
            UiHelper.SuspendDrawing(this.Grid);
            bool moved = false;
            // This test does not include isMove, so on a copy drop MoveCellsCore runs with
            // cellShift still 0.
            if (this.Drag.IsGroupMove && source.IsFirstChildOfGroup)
            {
                MoveCellsCore(cellShift);
                moved = true;
            }
            if (isLineMove)
            {
                MoveLinesCore(lineShift);
                moved = true;
            }
            if (!moved)
            {
                bool insertBefore = this.Drag.Markers.DropBefore || this.Drag.Markers.DropInto;
                bool noColumn = !hasColumn;
                // Records one AddNestedLine action whose arguments are the drop path, 0 for a move
                // or 1 for a copy, the insert-before flag and the no-column flag. The dispatcher
                // stays suppressed until the steps below finish.
                Context.Dispatcher.RecordAction(this, EditCommand.AddNestedLine, new object[]
                {
                    line,
                    isMove ? 0 : 1,
                    insertBefore ? 1 : 0,
                    noColumn ? 1 : 0
                });
                Context.Dispatcher.IsSuppressed = true;
                // Text is the serialized dragged content. When it is empty and there are no
                // wrappers, nothing is edited and only the dispatcher flag is restored.
                string text = this.BuildText(false, true, this.Drag);
                bool hasWrappers = this.Drag.Wrappers.Count > 0;
                bool isTextEmpty = text.Length == 0;
                bool groupHandled = false;
                bool isLastPosition = false;
                if (!isTextEmpty || hasWrappers)
                {
                    // A move removes the source first, by removing the selected cells for a group
                    // move or by TryEdit otherwise. A copy only ends the current edit.
                    if (isMove)
                    {
                        if (this.Drag.IsGroupMove)
                        {
                            RemoveSelectedCells();
                        }
                        else
                        {
                            TryEdit(true);
                        }
                    }
                    else
                    {
                        NavigateImmediateWithWait(false, true, false);
                        EndEdit();
                    }
                    SetSuppression(true);
                    Grid.CurrentCell = null;
                    if (this.Drag.TargetLine >= 0)
                    {
                        NodeGroup group = source.Group;
                        TextLayout layout = group.Header.LayoutSource;
                        int itemIndex = this.Drag.TargetLine;
                        // Marks a drop at the end of the group. For example, with 5 members this
                        // is item 4 with an after-drop or item 3 with a before-drop.
                        if (itemIndex == group.Count - 1 && this.Drag.Markers.DropAfter || itemIndex == group.Count - 2 && this.Drag.Markers.DropBefore)
                        {
                            isLastPosition = true;
                        }
                        if (this.Drag.Markers.DropBefore)
                        {
                            if (itemIndex + 1 < group.Count)
                            {
                                itemIndex++;
                            }
                        }
                        // A before-drop selects the following item when one exists. The row is the
                        // header row plus 2 plus the item's top inside the layout, so header row
                        // 10 with top 3 gives row 15.
                        Rectangle rectangle = layout.GetBounds(-1, -1, itemIndex, 0);
                        int top = rectangle.Top;
                        int height = rectangle.Height;
                        int row = group.Header.Row + 2 + top;
                        int x = rectangle.Left + group.Header.Column;
                        selection.SelectRange(false, true, row, x, height - 1, layout.ColumnCount);
                        selection.SetCursor(row, x, height - 1, layout.ColumnCount - 1);
                        selection.ActiveGroup = group;
                        this.RefreshCell();
                        groupHandled = true;
                    }
                    else
                    {
                        this.ApplyCell(this.Drag.SourceNode, true, true, false, false);
                    }
                    NavigateImmediateWithWait(false, true, true);
                    if (this.Drag.IsRename)
                    {
                        // A rename sets the name on the source if it is a text node. Otherwise it
                        // uses the source's first text child, creating one if needed. NewName wins
                        // over DefaultName.
                        XmlTreeNode labelNode = source;
                        if (!labelNode.IsTextNode)
                        {
                            labelNode = source.FirstTextChild;
                            if (labelNode == null)
                            {
                                labelNode = source.AppendTextChild();
                            }
                        }
                        if (labelNode.IsTextNode)
                        {
                            if (this.Drag.NewName != null)
                            {
                                labelNode.Name = this.Drag.NewName;
                            }
                            else
                            {
                                labelNode.Name = this.Drag.DefaultName;
                            }
                            labelNode.MarkAncestorsModified();
                            ApplyNodeChanges(labelNode);
                            this.IsModified = true;
                        }
                        if (source.IsInGroup)
                        {
                            // For grouped sources, ReplaceRootNode is called with the current root
                            // before the grid is rebuilt.
                            this.ReplaceRootNode(this.rootNode, false);
                        }
                        this.RebuildGrid(false, false);
                    }
                    else
                    {
                        if (hasWrappers)
                        {
                            XmlTreeNode firstWrapper = null;
                            XmlTreeNode lastWrapper = null;
                            XmlTreeNode wrapTarget = source;
                            // Each wrapper wraps the same source. For attributes, a before-drop
                            // walks the list backwards, and the swap then makes firstWrapper the
                            // node built for Wrappers[0]. For example, A,B,C are built as C,B,A
                            // and then swapped back.
                            if (!wrapTarget.IsAttribute)
                            {
                                foreach (KeyValuePair<string, string> wrapper in this.Drag.Wrappers)
                                {
                                    lastWrapper = this.WrapNode(wrapTarget, true, true, wrapper.Key, wrapper.Value);
                                    if (firstWrapper == null)
                                    {
                                        firstWrapper = lastWrapper;
                                    }
                                }
                            }
                            else
                            {
                                int count = this.Drag.Wrappers.Count;
                                int start = 0;
                                int end = count;
                                int step = 1;
                                if (this.Drag.Markers.DropBefore)
                                {
                                    start = count - 1;
                                    end = -1;
                                    step = -1;
                                }
                                for (int i = start; i != end; i += step)
                                {
                                    KeyValuePair<string, string> wrapper = this.Drag.Wrappers[i];
                                    lastWrapper = this.WrapNode(wrapTarget, true, this.Drag.Markers.DropBefore, wrapper.Key, wrapper.Value);
                                    if (firstWrapper == null)
                                    {
                                        firstWrapper = lastWrapper;
                                    }
                                }
                                if (this.Drag.Markers.DropBefore)
                                {
                                    XmlTreeNode swap = firstWrapper;
                                    firstWrapper = lastWrapper;
                                    lastWrapper = swap;
                                }
                            }
                            this.RebuildGrid(false, false);
                            // With no text to insert, the first wrapper's cell is applied and
                            // SelectRange is then called over the last wrapper's span.
                            if (isTextEmpty)
                            {
                                Grid.CurrentCell = null;
                                if (firstWrapper != null)
                                {
                                    this.ApplyCell(firstWrapper, true, true, true, false);
                                }
                                if (lastWrapper != null && lastWrapper != firstWrapper)
                                {
                                    selection.SelectRange(true, true, lastWrapper.Row, lastWrapper.Column, lastWrapper.RowSpan, lastWrapper.ColumnSpan);
                                }
                            }
                        }
                        if (!isTextEmpty)
                        {
                            if (!groupHandled)
                            {
                                bool wasTextNode = source.IsTextNode;
                                // Records a MoveNode action, then inserts an empty node on the
                                // drop side of the source. The text is formatted into that node
                                // after AddPendingLines is recorded.
                                Context.Dispatcher.RecordAction(this, EditCommand.MoveNode, new object[]
                                {
                                    this.Drag.Markers.DropBefore ? 1 : 0,
                                    0
                                });
                                XmlTreeNode insertedNode = this.WrapNode(source, false, this.Drag.Markers.DropBefore, "", "");
                                this.RebuildGrid(false, false);
                                Grid.CurrentCell = null;
                                this.ApplyCell(insertedNode, true, true, false, false);
                                Context.Dispatcher.RecordAction(this, EditCommand.AddPendingLines, null);
                                this.FormatDocument(ref text, true, new MergeOptions(), false);
                                // When the source was a text node whose index differs from the
                                // inserted node's text index, the old child is removed from both
                                // the XML and the tree. Its previous sibling's PrecedingXmlNode is
                                // relinked to the next sibling's XmlNode.
                                if (wasTextNode)
                                {
                                    XmlTreeNode parent = source.Parent;
                                    int oldIndex = source.IndexInParent;
                                    int newIndex = parent.IndexOfTextChild(insertedNode.IndexInParent);
                                    if (newIndex >= 0 && newIndex != oldIndex)
                                    {
                                        XmlTreeNode oldNode = parent.ChildrenOrEmpty[oldIndex];
                                        XmlTreeNode nextNode = oldNode.NextSibling;
                                        XmlTreeNode previousNode = oldNode.PreviousSibling;
                                        UiHelper.RemoveXmlNode(oldNode.XmlNode, oldNode.PrecedingXmlNode, previousNode);
                                        if (previousNode != null && nextNode != null)
                                        {
                                            previousNode.PrecedingXmlNode = nextNode.XmlNode;
                                        }
                                        parent.RemoveChildAt(oldIndex);
                                        this.ApplyNodeChanges(parent);
                                        this.RebuildGrid(false, true);
                                    }
                                }
                            }
                            else
                            {
                                // Group drops format the text at the selection made above, passing
                                // isLastPosition so the end-of-group case is handled.
                                this.FormatDocument(ref text, false, new MergeOptions(), false, isLastPosition, true);
                            }
                        }
                    }
                    this.EndEdit();
                    // The undo entry is marked after EndEdit, and suppression is then lifted in
                    // the reverse order it was set.
                    this.Host.Undo.CurrentIsMarked = true;
                    SetSuppression(false);

                }
                Context.Dispatcher.IsSuppressed = false;
            }

            UiHelper.ResumeDrawing(this.Grid);
            CloseEditor(false);
            UiHelper.SetCursor(cursor);
            ResetDragState();
        }
    }
}
