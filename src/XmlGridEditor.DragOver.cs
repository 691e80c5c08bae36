/*
 * Decides, while an XML node is dragged over the grid, whether it may be dropped and where. It
 * also drives the mouse cursor and hover highlights over grid cells and sets the IsCollapsed flag
 * across node subtrees. OnGridDragOver turns the screen point into a display row and column and
 * auto-scrolls near the grid edges. It then looks up the node with selection.GetNode, runs a chain
 * of refusal rules, picks one drop marker (Above, Below, Left or Right) and writes TargetNode,
 * TargetRow and TargetLine into the shared Drag state. TrySetDropTarget applies the same rules to
 * a given node with no mouse position, taking the marker side from the mouse button.
 * OnCellMouseMove sets hover flags and the cursor from where the pointer sits in a cell.
 */
using System;

using System.Windows.Forms;

using System.Xml;
using System.Drawing;

namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Acts only while Drag.IsDragging; otherwise e.Effect keeps the value it arrived with.
        /// Every path that gets past the cell hit test ends by setting Drag.CanDrop and e.Effect
        /// from the single effect value, so CanDrop is true exactly when the effect is Copy or
        /// Move.
        /// </summary>
        private void OnGridDragOver(object sender, DragEventArgs e)
        {
            if (Drag.IsDragging)
            {
                // e.X and e.Y are screen coordinates. Converting them to grid client coordinates
                // lets HitTest and the 30/50-pixel edge zones below work in grid pixels.
                Point clientPoint = Grid.PointToClient(new Point(e.X, e.Y));
                DataGridView.HitTestInfo hit = Grid.HitTest(clientPoint.X, clientPoint.Y);

                // 处理放置在单元格外的情况
                if (hit.Type != DataGridViewHitTestType.Cell)
                {
                    // Headers, dividers and empty grid area all return here, before the edge
                    // checks, so hovering them never auto-scrolls.
                    Drag.CanDrop = false;
                    e.Effect = DragDropEffects.None;
                    return;
                }

                int column = hit.ColumnIndex;
                int displayRow = hit.RowIndex;
                // Grid rows are display rows. Adding RowOffset turns one into a document row, the
                // index that selection.GetNode and target.Row use. For example, display row 3 with
                // RowOffset 40 is document row 43.
                int row = displayRow + RowOffset;
                int pointY = clientPoint.Y;
                int pointX = clientPoint.X;

                //处理拖到列表左侧的情况
                if (pointX < 50)
                {
                    // The horizontal and vertical zones are checked separately, so a pointer in a
                    // corner scrolls both ways in one event. The first argument is used for the
                    // left/right zones (20 at a time) and the second for the top/bottom zones (one
                    // at a time). row and column were taken from the hit test before this scroll,
                    // so the lookup below uses the position as it was before scrolling.
                    ScrollEditorBy(-20, 0);
                }
                //处理拖到列表右侧的情况
                else if (pointX > Grid.ClientSize.Width - 50)
                {
                    ScrollEditorBy(+20, 0);
                }
                //处理拖入第一行上方的情况
                if ( pointY < 30)
                {
                    ScrollEditorBy(0, -1);
                }
                //处理放置在列表底部的情况
                else if (pointY > Grid.ClientSize.Height - 50)
                {
                    ScrollEditorBy(0, +1);
                }

                // Stays None unless every rule passes. It is the only value later copied into
                // Drag.CanDrop and e.Effect.
                DragDropEffects effect = DragDropEffects.None;

                // The returned node may span several rows or columns. Its Row and Column name its
                // first cell, and the geometry below is measured from that cell, not from the
                // hovered one.
                XmlTreeNode target = selection.GetNode(row, column);

                Drag.Markers.Reset();   // 取消所有以前的拖放标志；稍后在这里需要通过任何条件选择一个标志

                // If there is no node, or it has a negative Row or Column, the markers stay
                // cleared, the effect stays None and RefreshCell is not called.
                if (target != null && target.Column >= 0 && target.Row >= 0)
                {
                    // canDrop starts true, and each rule below can only clear it. The rules are
                    // not short-circuited, so all of them run. dropBelowOnly is only recorded here
                    // and is checked after the marker is chosen.
                    bool canDrop = true;
                    bool dropBelowOnly = false;

                    // The test is equality with Keys.Control, so Control alone lets a read-only
                    // cell pass. Control combined with Shift or Alt does not.
                    if (selection.IsReadOnly(row, column) && Control.ModifierKeys != Keys.Control)
                    {
                        canDrop = false;
                    }

                    // 丢弃覆盖属性节点，除非我们正在执行合并操作
                    if ( target.IsTextNode &&
                         selection.IsReadOnly(target.Parent) &&  Control.ModifierKeys != Keys.Control)
                    {
                        canDrop = false;
                    }

                    // 根节点的直接子节点不接受放置
                    if (target.Parent == rootNode)
                    {
                        // Direct children of rootNode never accept a drop. A text node whose
                        // grandparent is a root child is accepted only when it lies under
                        // DragOrigin.
                        canDrop = false;
                    }
                    else if (target.IsTextNode && target.GrandParent.Parent == rootNode)
                    {
                        if (!target.IsDescendantOf(DragOrigin, false))
                        {
                            canDrop = false;
                        }
                    }

                    // The first child of a group takes a drop only during a group move.
                    if( target.IsFirstChildOfGroup && !Drag.IsGroupMove)
                    {
                        canDrop = false;
                    }

                    if (target.IsFirstChildOfGroup && Drag.IsGroupMove)
                    {
                        // During a group move, Control refuses the drop, as does a target in
                        // another group or in no group at all. Only a reorder inside the source
                        // group reaches the index check.
                        if (Control.ModifierKeys == Keys.Control)
                        {
                            canDrop = false;
                        }
                        else if (target.Group != Drag.SourceGroup ||  target.Group == null) 
                        {
                            canDrop = false;
                        }
                        else
                        {
                            // All three indices must be non-negative. The first attributeCount
                            // indices of the group count as attributes. The rule refuses moves
                            // from the attribute part into the rest, moves from the rest into the
                            // attribute part, and a source range that straddles the boundary.
                            // Example with attributeCount 3: source 1..2 onto target 4 is refused;
                            // source 1..4 is refused; source 4..5 onto target 3 passes.
                            int targetIndex = target.SourceIndex;
                            int sourceStart = Drag.SourceStart;
                            int sourceEnd = Drag.SourceEnd;

                            if (sourceStart < 0 || targetIndex < 0 || sourceEnd < 0) 
                            {
                                canDrop = false;
                            }
                            else 
                            { 
                                int attributeCount = target.Group.GetAttributeCount();  
                                if ( (sourceStart < attributeCount && targetIndex >= attributeCount) || (sourceStart >= attributeCount && targetIndex < attributeCount) || 
                                     (sourceStart < attributeCount && sourceEnd >= attributeCount) )
                                {
                                    canDrop = false; // 丢弃包含排他性属性来回移动属性的行
                                }
                            }
                        }
                    }

                    // 丢弃 COMMENT移动到XML说明“tiny and ugly”属性值部分
                    if (target.IsTextNode && !Drag.IsMerging)
                    {
                        // Unless merging, a text node is refused when its grandparent is an XML
                        // comment or its parent is a text marker.
                        if (target.GrandParent.NodeType == XmlNodeType.Comment || target.Parent.IsTextMarker == true)
                        {
                            canDrop = false;
                        }
                    }

                    // 丢弃原始行和可折叠行的拖放
                    if (target.IsAttribute)
                    {
                        // An attribute target accepts a drop only if it is an element whose
                        // counterpart is missing or not an attribute, and then only below it. An
                        // attribute text node, or one whose counterpart is also an attribute, is
                        // refused. This applies whenever the source is an attribute or folded, or
                        // when the drag is neither a merge nor a combine.
                        if (Drag.HasAttributeSource || Drag.HasFoldedSource ||
                            (!Drag.IsMerging && !Drag.IsCombining))
                        {
                            if (!target.IsTextNode && (target.FirstChildUnwrapped == null || !target.FirstChildUnwrapped.IsAttribute))
                            {
                                dropBelowOnly = true;
                            }
                            else
                            {
                                canDrop = false;
                            }
                        }
                    }

                    // 丢弃最终(合并)属性来回原始或可折叠行的拖放
                    if (target.IsAttribute && target.IsTextNode && Drag.IsCombining)
                    {
                        // This refusal runs after the attribute rule above, so an attribute text
                        // node is refused during a combine even when that rule let the combine
                        // through.
                        canDrop = false;
                    }

                    if (canDrop)
                    {
                        // -1 in TargetRow and TargetLine means the whole node is the target. Only
                        // the per-line branch below replaces them.
                        Drag.TargetNode = target;
                        Drag.TargetRow = -1;
                        Drag.TargetLine = -1;

                        // The effect is chosen before the marker geometry. The dropBelowOnly check
                        // further down can still clear canDrop and turn it back to None.
                        effect = Control.ModifierKeys == Keys.Control ? DragDropEffects.Copy : DragDropEffects.Move;

                        // target.Row is a document row; subtracting RowOffset gives the grid row
                        // that GetCellDisplayRectangle expects.
                        int targetDisplayRow = target.Row - RowOffset;
                        int targetColumn =  target.Column;

                        //判定组内移动时左右的丢弃位置。
                        if (target.IsFirstChildOfGroup && Drag.IsGroupMove)
                        {
                            // Column positions are taken relative to the first displayed scrolling
                            // column, and DisplayedColumnCount(true) includes a partly shown last
                            // column. A target wholly off screen on either side gets Left. A
                            // partly visible target compares the hovered column with the midpoint
                            // of its span. Example: FirstDisplayedScrollingColumnIndex 5, Column
                            // 3, ColumnSpan 4 gives firstColumn -2 and lastColumn 2, so the
                            // midpoint is 0; hovering column 6 gives 1, so the marker is Right.
                            int displayedColumns = Grid.DisplayedColumnCount(true);
                            int firstColumn = (target.Column - Grid.FirstDisplayedScrollingColumnIndex);
                            int lastColumn = (target.Column + target.ColumnSpan - Grid.FirstDisplayedScrollingColumnIndex);

                            if ((firstColumn >= displayedColumns) || (lastColumn < 0))
                            {
                                Drag.Markers.Left = true;
                            }
                            else if ((firstColumn < 0) || (lastColumn >= displayedColumns))
                            {
                                if ((column - Grid.FirstDisplayedScrollingColumnIndex) < (firstColumn+lastColumn)/2)
                                {
                                    Drag.Markers.Left = true;
                                }
                                else
                                {
                                    Drag.Markers.Right = true;
                                }
                            }
                            else
                            {
                                // When the target is fully visible, the split is in pixels. The
                                // left edge comes from the target's first cell and the right edge
                                // from the cell at Column + ColumnSpan. With left 100 and right
                                // 300 the split is at 200, and X = 200 still counts as Left.
                                Rectangle leftRect = Grid.GetCellDisplayRectangle(targetColumn, targetDisplayRow, false);
                                int left = leftRect.Left;
                                Rectangle rightRect = Grid.GetCellDisplayRectangle( targetColumn + target.ColumnSpan , targetDisplayRow , false);
                                int right = rightRect.Right;
                                if (clientPoint.X <= (left + ((right - left)/2)))
                                {
                                    Drag.Markers.Left = true;
                                }
                                else
                                {
                                    Drag.Markers.Right = true;
                                }
                            }
                        } // 止于 判定组内移动时左右的丢弃位置。
                        else
                        {
                            // A single-line drop is considered only in an expanded group when the
                            // pointer is in the target's own column. Content lines begin two rows
                            // below the group header, so row - header.Row - 2 is the offset into
                            // the header's layout. Example: header.Row 10 and row 14 give offset
                            // 2.
                            bool handled = false; // 光标是否在可折叠内容元素的行上
                            // 判定可折叠内容元素行上的丢弃位置
                            if (target.IsInGroup & !target.IsCollapsed && (target.Column == column)  )
                            {
                                NodeGroup group = target.Group;
                                XmlTreeNode header = group.Header;
                                if (header != null && row >= header.Row + 2)
                                {
                                    Rectangle cellRect = Grid.GetCellDisplayRectangle(column, displayRow, false);
                                    // Only the expander strip at the cell's right edge,
                                    // Scheme.ExpanderWidth wide, picks a single line. Elsewhere
                                    // in the cell the drop falls through to the whole-node logic.
                                    if (cellRect.Left + cellRect.Width - Scheme.ExpanderWidth <= clientPoint.X && clientPoint.X <= cellRect.Right)
                                    {
                                        // If the header has no layout, handled stays false and the
                                        // whole-node logic below runs, with TargetLine left at -1.
                                        TextLayout layout = header.LayoutSource;
                                        if (layout != null)
                                        {
                                            int line = layout.IndexOfLine(row - header.Row - 2);
                                            Drag.TargetLine = line;  // 记录光标所在的行号

                                            Rectangle lineBounds = layout.GetBounds(row - header.Row - 2, -1, -1, -1);

                                            // The layout bounds are treated as row offsets. Adding
                                            // header.Row + 2 and removing RowOffset gives the
                                            // line's first display row, and lineSpan counts the
                                            // rows after it. Example: header.Row 10, RowOffset 0,
                                            // bounds.Top 2, line height 3 gives lineTop 14 and
                                            // lineSpan 2. An Above drop then targets row 14 and a
                                            // Below drop row 16, both in document rows again.
                                            int lineTop = lineBounds.Top + header.Row + 2 - RowOffset;
                                            int lineSpan = layout.LineHeights[line] - 1;

                                            Rectangle topRect = Grid.GetCellDisplayRectangle(column, lineTop, false);
                                            int top = topRect.Top;
                                            Rectangle bottomRect = Grid.GetCellDisplayRectangle(column, lineTop + lineSpan, false);
                                            int bottom = bottomRect.Bottom;
                                            // The split is at the pixel midpoint between the top
                                            // of the line's first row and the bottom of its last
                                            // row. A pointer exactly on the midpoint counts as
                                            // Above.
                                            if (clientPoint.Y <= top + ((bottom - top) / 2))
                                            {
                                                Drag.TargetRow = lineTop + RowOffset;
                                                Drag.Markers.Above = true;
                                            }
                                            else
                                            {
                                                Drag.TargetRow = lineTop + lineSpan + RowOffset;
                                                Drag.Markers.Below = true;
                                            }
                                            // A handled per-line drop skips the block below,
                                            // including its dropBelowOnly check.
                                            handled = true;
                                        }
                                    }
                                }// 止于 if (header != null && row >= header.Row + 2)
                            }// 止于 判定可折叠内容元素行上的丢弃位置
                            if (!handled)
                            {
                                // 判定相关行上的丢弃位置

                                int displayedRows = Grid.DisplayedRowCount(true);
                                int firstRow = target.Row - RowOffset;
                                int lastRow = target.Row + target.RowSpan - RowOffset;

                                if ((firstRow >= displayedRows) || (lastRow < 0))
                                {
                                    Drag.Markers.Above = true;
                                }
                                else if ((firstRow < 0) || (lastRow >= displayedRows))
                                {
                                    if (displayRow < (firstRow + lastRow) / 2)
                                    {
                                        Drag.Markers.Above = true;
                                    }
                                    else
                                    {
                                        Drag.Markers.Below = true;
                                    }
                                }
                                else
                                {
                                    Rectangle topRect = Grid.GetCellDisplayRectangle( targetColumn, targetDisplayRow , false);
                                    int top = topRect.Top;
                                    // The bottom edge is read from the row at targetDisplayRow +
                                    // RowSpan, and the test is inclusive at the midpoint, as in
                                    // the column case.
                                    int bottom = Grid.GetCellDisplayRectangle(targetColumn, targetDisplayRow + target.RowSpan, false).Bottom;

                                    if (clientPoint.Y <= top + ((bottom - top) / 2)) 
                                    {
                                        Drag.Markers.Above = true;
                                    }
                                    else
                                    {
                                        Drag.Markers.Below = true;
                                    }
                                }
                                // Rows marked below-only refuse an Above drop. The Above marker
                                // itself stays set; only canDrop changes.
                                if (dropBelowOnly)   // 这类行只允许放置在末端
                                {
                                    if (Drag.Markers.Above)
                                    {
                                        canDrop = false;
                                    }
                                }

                                // 止于 判定相关行上的丢弃位置。
                            }
                        }
                    }
                    // A refused drop leaves no TargetNode. Any TargetRow or TargetLine values set
                    // earlier in this call are not reset here.
                    if (!canDrop)
                    {
                        Drag.TargetNode = null;
                        effect = DragDropEffects.None;
                    }
                    // 刷新光标所行
                    RefreshCell();
                }
                // Reached both with and without a target node, so CanDrop is also cleared when no
                // node is under the pointer.
                Drag.CanDrop = !(effect == DragDropEffects.None);
                e.Effect = effect;
            }
        }

        /// <summary>
        /// Applies the same rules as OnGridDragOver to a node chosen without a pointer position. It
        /// returns false at the first failing rule instead of collecting them. Most false returns
        /// happen before Drag.TargetNode is assigned and leave it as it was. The below-only refusal
        /// happens after, with TargetNode already set to node. A null node returns true with only
        /// the button marker set and TargetNode unchanged.
        /// </summary>
        internal bool TrySetDropTarget(XmlTreeNode node, bool allowReadOnly, bool isRightButton, bool checkGroupEdges)
        {
            Drag.Markers.Reset();   // 取消所有以前的拖放标志；稍后在这里需要通过任何条件选择一个标志

            // The right button places the drop below the node and the left button above it. For a
            // group move these become Right and Left further down.
            if (isRightButton) // 右键
            {
                Drag.Markers.Below = true;
            }
            else // 左键
            {
                Drag.Markers.Above = true;
            }

            if (node != null)
            {
                bool dropBelowOnly = false;

                // allowReadOnly bypasses only this first read-only check. The text-node rule below
                // still requires Control.
                if (selection.IsReadOnly(node, false) && !allowReadOnly  )// 覆盖属性还有Namespace属性都不允许拖动
                {
                    return false;
                }
                else if (node.IsTextNode &&  selection.IsReadOnly(node.Parent) && Control.ModifierKeys != Keys.Control) // 覆盖属性不允许拖动
                {
                    return false;
                }

                // 根节点的直接子节点不接受放置
                else if (node.Parent == rootNode)
                {
                    return false;
                }
                else if (node.IsTextNode && node.GrandParent.Parent == rootNode)
                {
                    if (!node.IsDescendantOf(DragOrigin, false))
                    {
                        return false;
                    }
                }

                // The group rules and the attribute-boundary index rule match OnGridDragOver:
                // Control or a different or missing group refuses, and so does any move across the
                // first GetAttributeCount() indices of the group.
                if (node.IsFirstChildOfGroup && !Drag.IsGroupMove) // 可折叠属性区域内的内容行拖动
                {
                    return false;
                }

                if (node.IsFirstChildOfGroup && Drag.IsGroupMove)  // 可折叠属性区域内的内容行带控制键拖动
                {
                    if (Control.ModifierKeys == Keys.Control) 
                    {
                        return false;
                    }
                    else if (node.Group != Drag.SourceGroup || node.Group == null)
                    {
                        return false;
                    }
                    else
                    {
                        int targetIndex = node.SourceIndex;
                        int sourceStart = Drag.SourceStart;
                        int sourceEnd = Drag.SourceEnd;

                        if (sourceStart < 0 || targetIndex < 0 || sourceEnd < 0)
                        {
                            return false; // 丢弃原始行来回移动属性的拖放
                        }
                        else
                        {

                            int attributeCount = node.Group.GetAttributeCount();   // 只有属性

                            if ((sourceStart < attributeCount && targetIndex >= attributeCount) || (sourceStart >= attributeCount && targetIndex < attributeCount) || (sourceStart < attributeCount && sourceEnd >= attributeCount))
                            {
                                return false; // 丢弃包含排他性属性来回移动属性的行
                            }
                        }
                    }
                }

                // 丢弃 COMMENT移动到XML说明“tiny and ugly”属性值部分
                if (node.IsTextNode  && !Drag.IsMerging)
                {
                    // Unless merging, a text node under an XML comment, or under a text-marker
                    // parent, is refused, as in drag-over.
                    if (node.GrandParent.NodeType == XmlNodeType.Comment || node.Parent.IsTextMarker == true)
                    {
                        return false;
                    }
                }

                // 丢弃原始行和可折叠行的拖放
                if (node.IsAttribute)
                {
                    if (Drag.HasAttributeSource || Drag.HasFoldedSource ||
                        (!Drag.IsMerging && !Drag.IsCombining))
                    {
                        // Same attribute rule as in drag-over: only a non-text attribute node
                        // whose first unwrapped child is missing or is not an attribute passes,
                        // and then only below.
                        if (!node.IsTextNode && (node.FirstChildUnwrapped == null || !node.FirstChildUnwrapped.IsAttribute))
                        {
                            dropBelowOnly = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                // 丢弃最终(合并)属性来回原始或可折叠行的拖放
                if (node.IsAttribute && node.IsTextNode && Drag.IsCombining)
                {
                    // Combining onto an attribute text node is refused even when the attribute
                    // rule above let the combine through.
                    return false;
                }

                // The target is recorded before the marker mapping, so a later false return still
                // leaves node in Drag.TargetNode.
                Drag.TargetNode = node;
                Drag.TargetRow = -1;
                Drag.TargetLine = -1;

                if (node.IsFirstChildOfGroup && Drag.IsGroupMove)
                {
                    // For a group move the vertical button marker becomes horizontal: Above
                    // becomes Left and Below becomes Right.
                    Drag.Markers.Left = Drag.Markers.Above;
                    Drag.Markers.Above = false;
                    Drag.Markers.Right = Drag.Markers.Below;
                    Drag.Markers.Below = false;
                }
                else if (node.IsInGroup && node.Group != null)
                {
                    // Here TargetLine and TargetRow both hold the node's index inside its group,
                    // whereas OnGridDragOver stores a document row in TargetRow.
                    Drag.TargetLine = node.GroupIndex;
                    Drag.TargetRow = Drag.TargetLine;
                }
                else if (dropBelowOnly && Drag.Markers.Above)
                {
                    // Reached only for nodes that are neither a group-move first child nor in a
                    // group. A left-button (Above) drop on a below-only row is refused.
                    return false;
                }

                if (node.Group != null)
                {
                    if (checkGroupEdges)
                    {
                        // With checkGroupEdges, the first and last members of a group go back to a
                        // whole-node target. Example: in a group of 5, GroupIndex 0 or 4 resets
                        // both values to -1, while GroupIndex 2 keeps them.
                        if (node.GroupIndex == 0 || node.GroupIndex == node.Group.Count - 1)
                        {
                            Drag.TargetRow = -1;
                            Drag.TargetLine = -1;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Decides the hover state in order of precedence: a pending row hold, a row outside the
        /// data, the anchor branch, the expander branch, range selection, and finally the normal
        /// path. Each earlier branch returns before the normal path resets the hover flags. On the
        /// normal path the last cursor assignment wins: resize, then checkbox, expander, group and
        /// move cursors.
        /// </summary>
        private void OnCellMouseMove(DataGridViewCellMouseEventArgs e)
        {
            int displayRow = e.RowIndex;
            int row = e.RowIndex + RowOffset;
            int column = e.ColumnIndex;
            int first; // 高亮区域的开始位置
            int last; // 高亮区域的结束位置
            Cursor cursor = Cursors.Default;

            // 必须优先处理调整列宽
            if (pendingRowHold >= 0)
            {
                // While pendingRowHold is set, only Cursor.Current changes. Grid.Cursor and the
                // hover flags are left as they were.
                Cursor.Current = Scheme.ResizeCursor;
                return;
            }

            // 超出数据行范围时恢复默认光标
            if (e.RowIndex < 0 || row >= selection.RowCount)
            {
                // Covers header rows (negative RowIndex) and rows past selection.RowCount, which
                // is compared in document rows.
                Grid.Cursor = Cursors.Default;
                return;
            }

            // 处理鼠标悬停在注释开始的‘-’或‘+’框上的矩形
            if (anchorRow >= 0 && column == anchorRow)
            {
                // anchorRow is compared with the column as it stands. The normal path below resets
                // anchorRow and expanderRow to -1, and this method never sets them to anything
                // else.
                XmlTreeNode node = selection.GetNode(row, column);
                if (node != null && node.IsInGroup)
                {
                    if (selection.ActiveGroup == null || selection.ActiveGroup == node.Group)
                    {
                        // The highlight is the union of the hovered line's bounds and the current
                        // highlight. Example: header.Row 10, bounds.Top 1 and height 3 give rows
                        // 13 to 15; with HighlightTop 12 the first row becomes 12.
                        int lineIndex = row - (node.Group.Header.Row + 2);
                        TextLayout layout = node.LayoutSource;
                        Rectangle bounds = layout.GetBounds(lineIndex, -1, -1, -1);
                        int top = bounds.Top;
                        int height = bounds.Height;

                        // 研究注释的Bounds
                        first = node.Group.Header.Row + 2 + top;
                        last = node.Group.Header.Row + 2 + top + height - 1;

                        first = Math.Min(first, selection.HighlightTop);
                        last = Math.Max(last, selection.HighlightBottom);

                        // 在图像中的每一行都显示一个标记，即当前注释的矩形
                        ApplyCellBounds(first, column, last - first, layout.ColumnCount, false, false, false, false);
                        // Remembering the group means a later move over lines of another group
                        // fails the ActiveGroup test above and falls through to the other
                        // branches.
                        selection.ActiveGroup = node.Group;

                        // Every hover branch does the same sequence: mark the hover as changed,
                        // update the buttons, record hoverNode and redraw without a full refresh.
                        hoverChanged = true;

                        UpdateButtonStates();
                        if (node != hoverNode)
                        {
                            hoverNode = node;
                        }
                        RefreshView(false);

                        return;
                    }
                }
            }// 止于 处理鼠标悬停在注释开始的‘-’或‘+’框上的矩形

            // 处理悬停在结束标记上的矩形
            if (expanderRow >= 0 && row == expanderRow)
            {
                XmlTreeNode node = selection.GetNode(row, column);
                if (node != null && node.IsFirstChildOfGroup)
                {
                    if (selection.ActiveGroup == null || selection.ActiveGroup == node.Group)
                    {
                        // The highlight width runs from node.Column to Column + ColumnSpan,
                        // widened to the existing HighlightLeft and HighlightRight. Its height is
                        // taken from the header layout's RowSpan.
                        TextLayout layout = node.Group.Header.LayoutSource;
                        first = node.Column;
                        last = node.Column + node.ColumnSpan;
                        first = Math.Min(first, selection.HighlightLeft);
                        last = Math.Max(last, selection.HighlightRight);
                        ApplyCellBounds(node.Row, first, layout.RowSpan - 1, last - first, false, false, false, false);
                        selection.ActiveGroup = node.Group;

                        hoverChanged = true;

                        UpdateButtonStates();
                        if (node != hoverNode)
                        {
                            hoverNode = node;
                        }
                        RefreshView(false);

                        return;
                    }
                }
            }// 止于 if (expanderRow >= 0 && row == expanderRow)

            // 处理鼠标悬停在放置显示单元格的矩形上
            if (IsRangeSelecting)
            {
                XmlTreeNode node = selection.GetNode(row, column);
                // Extends the selection to whatever node lies under the pointer. The normal hover
                // flags are not reset on this path.
                selection.ExtendTo(node, true);   //  node所及的矩形都将被成为选择状态

                RefreshCell();
                hoverChanged = true;
                UpdateButtonStates();
                if (node != hoverNode)
                {
                    hoverNode = node;
                }
                RefreshView(false);

                return;
            }

            //以下处理正常的鼠标光标移动
            isColumnResizeHit = false;
            // Together with isColumnResizeHit, these flags are cleared on every normal move, so
            // each one reflects only the current position.
            isCheckBoxHit = false;
            isCellExpanding = false;
            isCollapsing = false;
            isNodeMoving = false;
            Drag.IsCornerHover = false;
            anchorRow = -1;
            expanderRow = -1;

            if (row >= 0 && column >= 0)
            {
                Point location = e.Location;
                // e.Location is relative to the cell. A resize hit is the left edge (X = 0) or the
                // last two pixels on the right. For a 100-pixel cell that is X ≥ 98.
                if (location.X == 0 || location.X >= (Grid.Rows[displayRow].Cells[column].Size.Width - 2))
                {
                    isColumnResizeHit = true;
                    cursor = Scheme.ResizeCursor;
                }
                else
                {
                    bool isFirstCell = false;
                    DataGridViewCell cell = Grid.Rows[displayRow].Cells[column];

                    XmlTreeNode node = selection.GetNode(row, column);

                    if (node != null)
                    {
                        // isFirstCell is true only on the node's own top-left cell. The checkbox
                        // can be hit only there, and the expander strip only away from it.
                        if (node.Row == row && node.Column == column)
                        {
                            isFirstCell = true;
                        }

                        // isFirstCell=true 表示我们选定的鼠标悬停的行是内容元素的Start标记的第一行
                        if ((!node.IsTextNode) && (!node.HasOnlyTextChild) || (Scheme.PreserveSpaceMode && node.IsMultilineText))
                        {
                            // The checkbox applies to a non-text node that has more than a lone
                            // text child, or to multiline text in PreserveSpaceMode, since &&
                            // binds tighter than ||. The box bounds are inclusive on all four
                            // sides.
                            if (isFirstCell)
                            {
                                if (Scheme.CheckBoxLeft <= e.Location.X)
                                {
                                    if (e.Location.X <= (Scheme.CheckBoxLeft + Scheme.CheckBoxWidth))
                                    {
                                        if (Scheme.CheckBoxTop <= e.Location.Y)
                                        {
                                            if (e.Location.Y <= (Scheme.CheckBoxTop + Scheme.CheckBoxHeight))
                                            {
                                                isCheckBoxHit = true;// 光标在可折叠内容元素的Start标记第一行上
                                                cursor = Scheme.CheckBoxCursor;
                                            }
                                        }
                                    }
                                }
                            }
                        }



                        // In an expanded group, the right-edge strip Scheme.ExpanderWidth wide has
                        // two roles. On the row just below node.Row it sets isNodeMoving without
                        // changing the cursor. On any lower row it sets isCellExpanding and shows
                        // ExpanderCursor.
                        if (node.IsInGroup && (!node.IsCollapsed) && node.Column == column && (!isFirstCell))   // 悬停行的节点是可折叠的
                        {
                            if (cell.ContentBounds.Left + cell.Size.Width - Scheme.ExpanderWidth <= e.Location.X)
                            {
                                if (e.Location.X <= (cell.ContentBounds.Left + cell.Size.Width))
                                {
                                    if (node.Row + 1 == row)
                                    {
                                        isNodeMoving = true;    // 光标在上一行的最左边，使之可以拖动到上一行之上
                                    }
                                    else
                                    {
                                        isCellExpanding = true;    // 光标在可折叠内容元素的Start标记上
                                        cursor = Scheme.ExpanderCursor;
                                    }
                                }
                            }
                        }

                        // This test comes after the checkbox and expander tests, so a group's
                        // first child always shows GroupCursor.
                        if (node.IsFirstChildOfGroup)     // 光标像要拖动那样放置在可折叠内容元素的所有其他内容行上
                        {
                            isCollapsing = true;
                            cursor = Scheme.GroupCursor;
                        }

                        // 角色加强功能：光标接近所需的拖动行开始或结束的角落，就更改光标形状
                        if (Scheme.EnhancedHover && !isCheckBoxHit && !Drag.IsDragging)     // 启用改进选项
                        {
                            // Corner hover runs only when enhanced hover is on, the checkbox was
                            // not hit and no drag is in progress.
                            int nodeRow = node.Row;
                            int nodeColumn = node.Column;
                            int nodeRowSpan = node.RowSpan;
                            int nodeColumnSpan = node.ColumnSpan;
                            // Same root-child test as the drop rules: a direct child of rootNode,
                            // or a text node whose grandparent is one.
                            bool isRootChild = (node.Parent == rootNode) || (node.IsTextNode && node.GrandParent.Parent == rootNode);

                            // On the expander strip, if column + 1 is read-only in this row but
                            // editable in the row above (pointer in the top 4 pixels) or the row
                            // below (bottom 4 pixels), expanding gives way to a corner-hover move
                            // cursor. This applies only when CanEditCurrent allows it.
                            if (isCellExpanding && node.IsInGroup && node.Group != null && selection.IsReadOnly(row, column + 1))
                            {
                                if (CanEditCurrent())
                                {
                                    if (((!selection.IsReadOnly(row - 1, column + 1)) && (e.Location.Y <= 4)) ||
                                          ((!selection.IsReadOnly(row + 1, column + 1)) && (e.Location.Y >= (cell.Size.Height - 4))))
                                    {
                                        isCellExpanding = false;
                                        Drag.IsCornerHover = true;
                                        cursor = Scheme.MoveCursor;
                                    }
                                }
                            }// 止于 光标接近所需的拖动行开始或结束的角落

                            // For a read-only node that is not a root child, a move cursor appears
                            // near an edge that borders an editable cell. The edges are the top 4
                            // pixels on the first row, the bottom 4 pixels when row equals nodeRow
                            // + nodeRowSpan, the left 3 pixels and the right 5 pixels.
                            if (selection.IsReadOnly(nodeRow, nodeColumn) && !isRootChild)// 光标接近所需的拖动属性行开始或结束的角落
                            {
                                if ((nodeRow == row && !selection.IsReadOnly(nodeRow - 1, nodeColumn) && e.Location.Y <= 4) ||
                                     (nodeRow + nodeRowSpan == row && !selection.IsReadOnly(row + 1, nodeColumn) && e.Location.Y >= (cell.Size.Height - 4)) ||
                                     (nodeColumn == column && !selection.IsReadOnly(nodeRow, nodeColumn - 1) && e.Location.X <= 3) ||
                                     (nodeColumn + nodeColumnSpan == column && !selection.IsReadOnly(nodeRow, column + 1) && e.Location.X >= (cell.Size.Width - 5)))
                                {
                                    bool merged = false;

                                    if (node.IsAttribute)// 改进功能：合并属性。
                                    {
                                        // For attributes, Drag.Evaluate decides whether this would
                                        // be a merge. If it would, corner hover is not set and the
                                        // cursor chosen so far stays.
                                        Drag.Evaluate(this);
                                        if (Drag.IsMerging)
                                        {
                                            merged = true;
                                        }
                                    }// 改进功能：合并属性。

                                    if (!merged)
                                    {
                                        Drag.IsCornerHover = true;
                                        cursor = Scheme.MoveCursor;
                                    }
                                }
                            }
                        }// 止于 角色加强功能
                    }// 止于 if (node != null)
                }
            }// 止于 if (row >= 0 && column >= 0)
            // Setting both Cursor.Current and Grid.Cursor makes the choice show at once and keeps
            // it while the pointer stays on the grid. With no match it is Cursors.Default.
            Cursor.Current = cursor;
            Grid.Cursor = cursor;
        }

        /// <summary>
        /// Sets IsCollapsed to true through a subtree, stopping at read-only non-text nodes, whose
        /// descendants are left as they are. A node with more than a lone text child first recurses
        /// into every child and then sets its own flag. A node with only a text child, or a text
        /// node, is set only in PreserveSpaceMode when it is multiline. A non-multiline node with a
        /// text child instead passes to its first child.
        /// </summary>
        private void HighlightSubtree(XmlTreeNode node)
        {
            if (!node.IsTextNode)
            {
                if (!selection.IsReadOnly(node))
                {
                    if (!node.HasOnlyTextChild)
                    {
                        foreach (XmlTreeNode child in node.ChildrenOrEmpty)
                        {
                            HighlightSubtree(child);
                        }
                        node.IsCollapsed = true;
                    }
                    else
                    {
                        // 强制执行原行和可折叠行的显示，除非已经可见
                        if (IsLocked2)
                        {
                            if (!node.IsAttribute)
                            {
                                if (node.Parent != rootNode)
                                {
                                    if (!node.IsTextMarker)
                                    {
                                        if (!node.HasOnlyTextChild)
                                        {
                                            node.IsCollapsed = true;
                                        }
                                    }
                                }
                            }
                        }
                        if (Scheme.PreserveSpaceMode)   // 模式加强功能
                        {
                            if (node.IsMultilineText)//在模式加强功能下 可折叠内容的原始行和相关行都需要显示
                            {
                                node.IsCollapsed = true;
                                return;
                            }
                            else if (!node.IsTextNode && node.ChildCount > 0)
                            {
                                HighlightSubtree(node.ChildrenOrEmpty[0]);
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                // 必要时显示相关行
                if (Scheme.PreserveSpaceMode)   // 模式加强功能
                {
                    if (node.IsMultilineText)//在模式加强功能下 可折叠内容的原始行和相关行都需要显示
                    {
                        node.IsCollapsed = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same shape as HighlightSubtree without the read-only stop. It sets the node's
        /// IsCollapsed to true before recursing into its children, so a parent is set even when a
        /// child's branch returns early.
        /// </summary>
        private void ExpandSubtree(XmlTreeNode node)
        {
            if (!node.IsTextNode)
            {
                if (!node.HasOnlyTextChild)
                {
                    node.IsCollapsed = true;

                    foreach (XmlTreeNode child in node.ChildrenOrEmpty) // 递归实现了一直会拆开直到一个节点没有子代为止 
                    {
                        ExpandSubtree(child);
                    }
                }
                else
                {
                    // 强制执行原行和可折叠行的显示，除非已经可见
                    if (IsLocked2)
                    {
                        if (!node.IsAttribute)
                        {
                            if (node.Parent != rootNode)
                            {
                                if (!node.IsTextMarker)
                                {
                                    if (!node.HasOnlyTextChild)
                                    {
                                        node.IsCollapsed = true;
                                    }
                                }
                            }
                        }
                    }
                    if (Scheme.PreserveSpaceMode)   // 模式加强功能
                    {
                        if (node.IsMultilineText)//在模式加强功能下 可折叠内容的原始行和相关行都需要显示
                        {
                            node.IsCollapsed = true;
                            return;
                        }
                        else if (!node.IsTextNode && node.ChildCount > 0)
                        {
                            ExpandSubtree(node.ChildrenOrEmpty[0]);
                            return;
                        }
                    }
                }
            }
            else // 必要时显示相关行
            {
                if (Scheme.PreserveSpaceMode)   // 模式加强功能
                {
                    if (node.IsMultilineText)//在模式加强功能下 可折叠内容的原始行和相关行都需要显示
                    {
                        node.IsCollapsed = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// This mirrors ExpandSubtree. When locked, a folded node is collapsed only if it is not
        /// an attribute.
        /// </summary>
        public void CollapseSubtree(XmlTreeNode node)
        {
            // Walks the subtree top-down, clearing IsCollapsed. A node with only a text child is
            // cleared when IsLocked2 is set and it is not an attribute. In PreserveSpaceMode,
            // multiline nodes are cleared and other such nodes pass to their first child.
            if (!node.IsTextNode)
            {
                if (!node.HasOnlyTextChild)
                {
                    node.IsCollapsed = false;

                    foreach (XmlTreeNode child in node.ChildrenOrEmpty) // 递归一直处理到没有子代的节点为止 
                    {
                        CollapseSubtree(child);
                    }
                }
                else
                {
                    // 隐藏原始行和可折叠行，除非是模式加强功能下不需要隐藏则保持可见
                    if (IsLocked2)
                    {
                        if (!node.IsAttribute)
                        {
                            node.IsCollapsed = false;
                        }
                    }
                    if (Scheme.PreserveSpaceMode)   // 模式加强功能
                    {
                        if (node.IsMultilineText)
                        {
                            node.IsCollapsed = false;
                            return;
                        }
                        else if (!node.IsTextNode && node.ChildCount > 0)
                        {
                            CollapseSubtree(node.ChildrenOrEmpty[0]);
                            return;
                        }
                    }
                }
            }
            else // 必要时隐藏相关行
            {
                if (Scheme.PreserveSpaceMode)   // 模式加强功能
                {
                    if (node.IsMultilineText)
                    {
                        node.IsCollapsed = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Visits every node in the subtree, parent before children. A grouped node is given its
        /// group header's IsCollapsed value, so the whole group shows or hides together. The header
        /// must be non-null, since it is read without a check.
        /// </summary>
        private void SyncExpandedState(XmlTreeNode node)
        {
            // 在折叠状态
            if (node.IsInGroup && node.Group != null)
            {
                // 取出相关行
                if (node.GroupIndex == 0 && node.IsTextMarker)
                {
                    // From the group's first node, which is a text marker, follow first children
                    // down the marker chain to the first non-marker node. A marker with no
                    // children ends the walk with no related node.
                    XmlTreeNode related = node;
                    while(related.IsTextMarker)
                    {
                        if (related.ChildCount > 0)
                        {
                            related = related.Children[0];
                        }
                        else
                        {
                            related = null;
                            break;
                        }
                    }
                    if (related != null)
                    {
                        // The header takes the related node's state first, then the related node
                        // is cleared unless it is multiline text in PreserveSpaceMode. The header
                        // is updated before the node reads it below, so the first node already
                        // sees the new value. Example: related collapsed gives header collapsed,
                        // and every member of the group then becomes collapsed.
                        node.Group.Header.IsCollapsed = related.IsCollapsed;
                        if (!Scheme.PreserveSpaceMode || !related.IsMultilineText)
                        {
                            related.IsCollapsed = false;
                        }
                    }
                }// 止于 取出相关行

                // 显示可折叠行 
                node.IsCollapsed = node.Group.Header.IsCollapsed;
            }

            // Recursing after the node's own update means the header is synced from the group's
            // first node before the later group members, visited in this walk, copy it.
            foreach (XmlTreeNode child in node.ChildrenOrEmpty)
            {
                SyncExpandedState(child); //递归处理所有子节点
            }
        }
    }
}
