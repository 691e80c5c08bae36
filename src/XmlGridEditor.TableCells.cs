/*
 * Implements cell-level editing for one table row of the grid editor, and opens the find, replace
 * and query windows held by the main form. The edit commands find the anchor cell from
 * selection.StartRow and selection.StartColumn and work on that cell's Group, the ordered set of
 * cells shared by the row. Paste renames cells in place. Delete, insert and move change the Group,
 * then call ReplaceRootNode, RebuildGrid and ShowCell, and reselect the affected range with
 * ApplyCellBounds. The internal wrappers show a wait cursor, call SaveEditPosition before the core
 * method and call CloseEditor after it. Most window methods create their form in a MainForm field
 * on first use and rebind it to this editor on later calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Only the first non-empty line of the clipboard text is used. It is split into columns,
        /// and the columns become, in order, the new names of the selected cells in the anchor's
        /// row, or of the first cells of the row when ignoreSelection is true. Extra columns are
        /// dropped, and cells beyond the column count keep their names. The renaming runs in four
        /// steps over the row: blank, assign, rename to an intermediate name, rename to the final
        /// name.
        /// </summary>
        private void ApplyPastedText(bool ignoreSelection)
        {
            string text = UiHelper.GetClipboardText(Context.IsAborted, Context.IsSyntaxHighlighted);

            string line = "";
            int num = text.Length;
            int num2 = 0;

            // Leading CR and LF characters are skipped, so text that starts with blank lines still
            // yields its first real line. If the text is only line breaks, num2 reaches num and
            // the line taken below is empty.
            while ((num2 < num) && ((text[num2] == '\r') || (text[num2] == '\n')))
            {
                num2++;
            }

            // num3 is -1 when no break follows the first line; the difference is then negative and
            // the else branch takes the rest of the text. Example: "\r\nid\tname\r\n" gives num2
            // 2, num3 9 and line "id\tname".
            int num3 = text.IndexOfAny(new char[2]
            {
                '\r',
                '\n'
            }, num2);

            if (num3 - num2 > 0)
            {
                line = text.Substring(num2, num3 - num2);
            }
            else
            {
                line = text.Substring(num2);
            }

            // When the clipboard has no usable line, nothing is renamed and the grid is not
            // refreshed.
            if (line.Length == 0)
            {
                return;
            }

            // The custom separator is used only when it is enabled and non-empty; otherwise tabs
            // split the line. StringSplitOptions.None keeps empty columns, so two adjacent tabs
            // produce an empty column that is still assigned to its cell.
            bool split_by_tag = (Options.UseSeparatorPaste & (Options.SeparatorPasteText.Length > 0));

            string[] text_cols;

            if (split_by_tag)
            {
                text_cols = line.Split(new string[] { Options.SeparatorPasteText }, StringSplitOptions.None);
            }
            else
            {
                text_cols = line.Split(new char[] { '\t' }, StringSplitOptions.None);
            }

            int num_cols = text_cols.Count();

            // Without a valid anchor cell or a row group, the paste does nothing.
            if ((selection.StartRow >= 0) && (selection.StartColumn >= 0))
            {
                var ll_node = selection.GetNode(selection.StartRow, selection.StartColumn);
                if (ll_node != null)
                {
                    var ll_row = ll_node.Group;
                    if (ll_row != null)
                    {
                        NavigateImmediate(false, true);
                        var ll_cell_count = ll_row.ColumnCount;
                        List<string> new_attr_values = new List<string>();
                        List<string> new_elem_values = new List<string>();
                        List<string> temp_names = new List<string>();
                        int cell_idx;
                        string cell_value;
                        bool node_addr_refactoring = false;

                        int num_updated_cols = 0;
                        // First pass: a selected cell that will receive a column is blanked, so
                        // its old name does not block uniqueness checks for the new names. Cells
                        // with IsAttribute set are tracked in new_attr_values and the rest in
                        // new_elem_values. Each index holds a name in exactly one of the two lists
                        // and "" in the other, or "" in both for a blanked cell.
                        for (cell_idx = 0; cell_idx < ll_cell_count; cell_idx++)
                        {
                            XmlTreeNode ll_cell = ll_row.GetColumnNode(cell_idx);
                            cell_value = ll_cell.Name;
                            if ((ignoreSelection || selection.IsCellSelected(ll_cell.Row, ll_cell.Column)) && (num_updated_cols < num_cols))
                            {
                                cell_value = "";
                                num_updated_cols++;
                            }

                            if (ll_cell.IsAttribute)
                            {
                                new_elem_values.Add("");
                                new_attr_values.Add(cell_value);
                            }
                            else
                            {
                                new_attr_values.Add("");
                                new_elem_values.Add(cell_value);
                            }
                        }


                        // The counter restarts so the second pass meets the same cells in the same
                        // order as the first pass; the k-th blanked cell receives text_cols[k].
                        num_updated_cols = 0;
                        for (cell_idx = 0; cell_idx < ll_cell_count; cell_idx++)
                        {
                            // Only cells with both entries empty are reassigned. This covers the
                            // blanked cells and also any cell whose name was already empty. The
                            // other cells keep the name stored in the first pass.
                            if ((new_elem_values[cell_idx].Length == 0) && (new_attr_values[cell_idx].Length == 0))
                            {
                                var ll_cell2 = ll_row.GetColumnNode(cell_idx);
                                cell_value = ll_cell2.Name;
                                if ((ignoreSelection || selection.IsCellSelected(ll_cell2.Row, ll_cell2.Column)) && (num_updated_cols < num_cols))
                                {
                                    cell_value = text_cols[num_updated_cols];
                                    // A leading "@" is stripped only for IsAttribute cells, so "@id"
                                    // pasted there becomes "id".
                                    if (ll_cell2.IsAttribute && cell_value.StartsWith("@", StringComparison.Ordinal))
                                    {
                                        cell_value = cell_value.Remove(0, 1);
                                    }

                                    num_updated_cols++;
                                }

                                // The pasted value is escaped and kept only for cells with
                                // NodeType None that are not text markers. Any other cell reverts
                                // to its current name, so its pasted column is used up without
                                // changing it. Either value then goes through CreateUniqueName.
                                if ((ll_cell2.NodeType == System.Xml.XmlNodeType.None) && !ll_cell2.IsTextMarker)
                                {
                                    cell_value = UiHelper.EscapeXml(cell_value);
                                }
                                else
                                {
                                    cell_value = ll_cell2.Name;
                                }

                                if (ll_cell2.IsAttribute)
                                {
                                    // Names are made unique within their own list, so an IsAttribute
                                    // cell and another cell may share a name, but two cells in the
                                    // same list never do.
                                    cell_value = UiHelper.CreateUniqueName(cell_value, new_attr_values);
                                    new_attr_values[cell_idx] = cell_value;
                                }
                                else
                                {
                                    cell_value = UiHelper.CreateUniqueName(cell_value, new_elem_values);
                                    new_elem_values[cell_idx] = cell_value;
                                }
                            }
                        }

                        // Third pass builds an intermediate name for each IsAttribute cell whose
                        // name changes. fill_cache starts with all final names and grows with
                        // every name handed out, so no intermediate name equals a final name or
                        // another intermediate name.
                        var fill_cache = new List<string>(new_attr_values);
                        for (cell_idx = 0; cell_idx < ll_cell_count; cell_idx++)
                        {
                            XmlTreeNode ll_cell3 = ll_row.GetColumnNode(cell_idx);
                            cell_value = ll_cell3.Name;
                            // Cells whose final name is empty, which are the non-IsAttribute ones,
                            // get "" here and are not renamed in the next loop.
                            if (fill_cache[cell_idx].Length > 0)
                            {
                                // An unchanged IsAttribute cell keeps its own name as its
                                // intermediate name, so the next loop does not rename it. A
                                // changed cell gets a fresh name built from fill_cache.
                                if (cell_value != fill_cache[cell_idx])
                                {
                                    cell_value = UiHelper.CreateUniqueName(true, fill_cache, null);
                                }

                                temp_names.Add(cell_value);
                                fill_cache.Add(cell_value);
                            }
                            else
                            {
                                temp_names.Add("");
                            }
                        }

                        // Changed IsAttribute cells move to their intermediate names first.
                        // Example: cells a and b pasted as b and a would otherwise rename a to b
                        // while b still exists. After this loop both cells hold names outside the
                        // final set, so the last loop can assign b and a.
                        for (cell_idx = 0; cell_idx < ll_cell_count; cell_idx++)
                        {
                            XmlTreeNode ll_cell3 = ll_row.GetColumnNode(cell_idx);

                            cell_value = ll_cell3.Name;
                            if ((temp_names[cell_idx].Length > 0) && (cell_value != temp_names[cell_idx]))
                            {
                                RenameNode(ll_cell3, temp_names[cell_idx]);
                            }
                        }

                        // The final renames apply to every cell whose name differs from its entry
                        // in new_attr_values or new_elem_values. IsAttribute cells are renamed
                        // from their intermediate names, the other cells directly.
                        for (cell_idx = 0; cell_idx < ll_cell_count; cell_idx++)
                        {
                            XmlTreeNode ll_cell4 = ll_row.GetColumnNode(cell_idx);
                            if (ll_cell4.IsAttribute)
                            {
                                cell_value = new_attr_values[cell_idx];
                            }
                            else
                            {
                                cell_value = new_elem_values[cell_idx];
                            }

                            if (ll_cell4.Name != cell_value)
                            {
                                IsModified = true;
                                node_addr_refactoring = true;
                                RenameNode(ll_cell4, cell_value);
                            }
                        }

                        // The error markers, selection and grid are refreshed only when at least
                        // one final rename happened.
                        if (node_addr_refactoring)
                        {
                            UpdateErrorMarkers();
                            RefreshSelection();
                            RebuildGrid(false, false);
                            ShowCell(false);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Wait-cursor wrapper around RemoveSelectedCells. The cursor that was in effect before the
        /// call is restored at the end.
        /// </summary>
        internal void RemoveSelectedCellsWithCursor()
        {
            System.Windows.Forms.Cursor currentCursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
            SaveEditPosition();
            RemoveSelectedCells();
            CloseEditor(false);
            UiHelper.SetCursor(currentCursor);
        }
        private void RemoveSelectedCells()
        {
            // The delete action is recorded before the AllowDelete check, so it is recorded even
            // when the scheme forbids deleting and nothing is removed.
            Context.Dispatcher.RecordAction(this, EditCommand.DeleteCells, new object[] { 1 });
            if (!Scheme.AllowDelete)
            {
                return;
            }

            XmlTreeNode ll_node = null;
            if ((selection.StartRow >= 0) && (selection.StartColumn >= 0))
            {
                ll_node = selection.GetNode(selection.StartRow, selection.StartColumn);
            }

            if (ll_node == null)
            {
                return;
            }

            var ll_row = ll_node.Group;
            if (ll_row == null)
            {
                return;
            }

            NavigateImmediate(false, true);
            // Only the selection's start row is scanned. start_index stays fixed at StartRow, and
            // row_idx is the column index in the loop below.
            int start_index = selection.StartRow;
            int j = -1;
            int row_idx;
            for (row_idx = selection.StartColumn; row_idx <= selection.EndColumn; row_idx++)
            {
                if (selection.IsCellSelected(start_index, row_idx))
                {
                    ll_node = selection.GetNode(start_index, row_idx);
                    if (ll_node != null)
                    {
                        // IsBatchUpdate is set to true while one cell is removed, then restored to
                        // the value it had before.
                        var ll_tableData = Scheme.IsBatchUpdate;
                        Scheme.IsBatchUpdate = true;
                        if (start_index == selection.StartRow)
                        {
                            if (ll_node.IsMarked && (ll_node.SourceIndex >= 0))
                            {
                                // j keeps the SourceIndex of the first removed cell. After the
                                // rebuild, it decides which cell is selected.
                                if (j < 0)
                                {
                                    j = ll_node.SourceIndex;
                                }

                                int endpoint = start_index + 1;
                                // num_cols is a row number: the header's row plus its RowSpan,
                                // which is the last row visited below. Example: header Row 2,
                                // RowSpan 5 and StartRow 3 give a scan of rows 4 to 7.
                                int num_cols = (ll_row.Header.Row + ll_row.Header.RowSpan);
                                int col_index2;
                                // The column's nodes in the rows below the head, down to the
                                // table's last row at HeaderNode.Row + RowSpan, are applied first.
                                // A text node is applied through its parent.
                                for (col_index2 = endpoint; col_index2 <= num_cols; col_index2++)
                                {
                                    XmlTreeNode ll_node2 = selection.GetNode(col_index2, row_idx);
                                    // The Row test skips a node found in a row it only spans into,
                                    // so each node is applied once, at its own top row.
                                    if ((ll_node2 != null) && (ll_node2.Row == col_index2))
                                    {
                                        if (ll_node2.IsTextNode)
                                        {
                                            ApplyNodeChange(ll_node2.Parent, true, true);
                                        }
                                        else
                                        {
                                            ApplyNodeChange(ll_node2, true, true);
                                        }
                                    }
                                }

                                // The cell is looked up by name and IsAttribute flag, not by
                                // position, so an earlier removal in this loop does not shift the
                                // lookup.
                                int index = ll_row.IndexOf(ll_node.Name, ll_node.IsAttribute);
                                // If the name is not found, the row is left unchanged and
                                // IsModified is not set.
                                if (index >= 0)
                                {
                                    ll_row.RemoveAt(index);
                                    IsModified = true;
                                }
                            }
                        }

                        Scheme.IsBatchUpdate = ll_tableData;
                    }
                }

                // Adding RowSpan on top of the loop increment steps past the columns the node
                // covers. ll_node still holds the last node fetched, so after an unselected column
                // the step uses that earlier node's RowSpan.
                if (ll_node != null)
                {
                    row_idx += ll_node.RowSpan;
                }
            }

            // The header is captured before the rebuild. Afterwards ResolveCurrentNode maps it to
            // the header that is current after the rebuild.
            XmlTreeNode first_node = ll_row.Header;

            // Drawing is suspended across the root replacement, the rebuild and the reselection,
            // and resumed before the selection is refreshed.
            UiHelper.SuspendDrawing(Grid);
            ReplaceRootNode(rootNode, false);
            RebuildGrid(false, false);
            ShowCell(false);
            if (j >= 0)
            {
                first_node = first_node.ResolveCurrentNode();
                if (first_node != null)
                {
                    ll_row = first_node.Group;
                    // j is clamped to the last remaining cell. Example: with four cells, removing
                    // the one at SourceIndex 3 leaves ColumnCount 3 and j becomes 2. If every cell
                    // was removed, j becomes -1 and no range is selected.
                    if (j >= ll_row.ColumnCount)
                    {
                        j = ll_row.ColumnCount - 1;
                    }

                    if (j >= 0)
                    {
                        XmlTreeNode ll_node2 = ll_row.GetColumnNode(j);
                        // The new selection starts one row below the header, at the column of the
                        // cell now at index j, and spans the header's ColumnSpan minus one.
                        ApplyCellBounds(first_node.Row + 1, ll_node2.Column, first_node.ColumnSpan - 1, ll_node2.RowSpan, true, true, true, false);
                    }
                }
            }

            UiHelper.ResumeDrawing(Grid);
            RefreshSelection();
        }


        /// <summary>
        /// Creates a cell named name in origin's row and places it next to origin. IsAttribute is set
        /// from isAttribute. Cells with IsAttribute set are kept ahead of the others in the row's
        /// order.
        /// </summary>
        private XmlTreeNode InsertNode(XmlTreeNode origin, bool isAttribute, bool insertBefore, string name)
        {
            var ll_row = origin.Group;
            XmlTreeNode ll_cell = new XmlTreeNode();
            ll_cell.Name = name;
            ll_cell.Group = ll_row;
            ll_cell.Parent = null;
            ll_cell.IsMarked = true;
            ll_cell.IsAttribute = isAttribute;

            // Only a name equal to TableConstants.FirstDecodedText sets NodeType. Any other name
            // leaves the new node's NodeType as the constructor set it.
            if (name == TableConstants.FirstDecodedText)
            {
                ll_cell.NodeType = XmlNodeType.Comment;
            }

            // AddKey returns the index the new cell received in the row. That index is stored as
            // OwnSourceIndex, and Reorder then moves the cell to end_column.
            int ll_index = ll_row.AddKey(ll_cell, name, isAttribute);
            ll_cell.OwnSourceIndex = ll_index;

            int num_cells = ll_row.GetAttributeCount();
            // end_column is clamped to the cell's own block. The boundary num_cells comes from
            // GetAttributeCount, called after AddKey. Example: num_cells 3, origin at SourceIndex
            // 5 and insertBefore false give 6; an IsAttribute cell is pulled back to 2, while
            // another cell stays at 6. With origin at 0, a non-IsAttribute cell is raised to 3.
            int end_column = (insertBefore ? origin.SourceIndex : origin.SourceIndex + 1);
            if (!isAttribute)
            {
                if (end_column < num_cells)
                {
                    end_column = num_cells;
                }
            }
            else if (end_column >= num_cells)
            {
                end_column = num_cells - 1;
            }

            ll_row.Reorder(ll_index, end_column);
            return ll_cell;
        }

        /// <summary>
        /// Wait-cursor wrapper around InsertRowsCore that discards the returned cell.
        /// </summary>
        internal void InsertRows(bool isAttribute, bool insertAfter)
        {
            System.Windows.Forms.Cursor currentCursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);

            SaveEditPosition();
            InsertRowsCore(isAttribute, insertAfter);
            CloseEditor(false);
            UiHelper.SetCursor(currentCursor);
        }
        private XmlTreeNode InsertRowsCore(bool isAttribute, bool insertAfter)
        {
            // The action is recorded with two flags, 1 or 0 for insertAfter and for isAttribute,
            // before the AllowInsert check.
            Context.Dispatcher.RecordAction(this, EditCommand.MoveNode, new object[] { insertAfter ? 1 : 0, isAttribute ? 1 : 0 });
            if (!Scheme.AllowInsert)
            {
                return null;
            }

            XmlTreeNode ret = null;

            XmlTreeNode ll_node = null;
            if ((selection.StartRow >= 0) && (selection.StartColumn >= 0))
            {
                ll_node = selection.GetNode(selection.StartRow, selection.StartColumn);
            }

            if (ll_node == null)
            {
                return ret;
            }

            var ll_row = ll_node.Group;

            if (ll_row == null)
            {
                return ret;
            }

            // Only the anchor cell is used, so a wider selection still inserts a single cell. When
            // the anchor itself is not selected, nothing is inserted, but the grid is still
            // rebuilt.
            int start_index = selection.StartRow;
            int j = selection.StartColumn;
            if (selection.IsCellSelected(start_index, j))
            {
                NavigateImmediate(false, true);
                ll_node = selection.GetNode(start_index, j);
                if ((ll_node != null) && ll_node.IsMarked && (ll_node.SourceIndex >= 0))
                {
                    // The name comes from CreateUniqueName over ll_row.Names. insertAfter is
                    // negated because InsertNode takes insertBefore.
                    ret = InsertNode(ll_node, isAttribute, !insertAfter, UiHelper.CreateUniqueName(isAttribute, ll_row.Names, null));
                    IsModified = true;
                }
            }

            ReplaceRootNode(rootNode, false);
            RebuildGrid(false, true);
            ShowCell(false);
            // The new cell is selected after the rebuild. Its offset inside the header's layout,
            // taken from GetBounds, is added to the header's Column plus one, and the range starts
            // one row below the header.
            if ((ret != null) && (ret.Group != null))
            {
                XmlTreeNode ll_row2 = ret.Group.Header;
                Rectangle pt = ll_row2.LayoutSource.GetBounds(-1, -1, -1, ret.SourceIndex);
                int col_index2 = ll_row2.Row + 1;
                int row_index2 = ll_row2.Column + 1 + pt.Left;
                ApplyCellBounds(col_index2, row_index2, ret.ColumnSpan, ret.RowSpan, true, true, true, false);
            }

            RefreshSelection();
            return ret;
        }


        /// <summary>
        /// Shortcut for callers that need only the yes/no answer and not the message.
        /// </summary>
        private bool CanMoveCells(int offset)
        {
            string text;
            return CanMoveCells(offset, out text);
        }
        /// <summary>
        /// Reports whether the selected range of cells in the anchor column can move by offset.
        /// message is set only for the case where IsAttribute cells and other cells would interlace;
        /// it stays "" for a plain boundary stop.
        /// </summary>
        internal bool CanMoveCells(int offset, out string message)
        {
            message = "";
            int start_index = selection.StartRow;
            int j = selection.StartColumn;
            if (!selection.IsCellSelected(start_index, j))
            {
                return false;
            }

            XmlTreeNode ll_node = selection.GetNode(start_index, j);
            if (ll_node == null)
            {
                return false;
            }

            var ll_row = ll_node.Group;

            if (ll_row == null)
            {
                return false;
            }

            XmlTreeNode ll_last_node = selection.GetNode(start_index, selection.EndColumn);
            if (ll_last_node == null)
            {
                return false;
            }

            // An anchor that is not IsMarked, or that has a negative SourceIndex, skips every
            // check below and reports true.
            if (ll_node.IsMarked && (ll_node.SourceIndex >= 0))
            {
                // col_count holds the size of the IsAttribute block from GetAttributeCount, and
                // attrib_count holds the total ColumnCount. Example: with ColumnCount 5, a range
                // ending at SourceIndex 4 cannot move down.
                int col_count = ll_row.GetAttributeCount();
                int attrib_count = ll_row.ColumnCount;
                string i = "Attributes can't interlace elements and vice versa";
                // A range that starts on an IsAttribute cell and ends on another kind spans both
                // blocks and cannot move as one.
                if (ll_node.IsAttribute && !ll_last_node.IsAttribute)
                {
                    message = i;
                    return false;
                }

                if (offset > 0)
                {
                    // Moving down stops at the row end. Moving an IsAttribute range down stops at
                    // the end of its block, col_count, with a message.
                    if ((ll_last_node.SourceIndex + 1) >= attrib_count)
                    {
                        return false;
                    }

                    if (ll_last_node.IsAttribute && (ll_last_node.SourceIndex + 1) >= col_count)
                    {
                        message = i;
                        return false;
                    }
                }

                if (offset < 0)
                {
                    // Moving up stops at index 0. A range starting at col_count, the first cell
                    // after the IsAttribute block, would cross into that block.
                    if (ll_node.SourceIndex == 0)
                    {
                        return false;
                    }

                    if (ll_node.SourceIndex == col_count)
                    {
                        message = i;
                        return false;
                    }
                }
            }

            // An offset of zero passes both direction checks and returns true.
            return true;
        }
        /// <summary>
        /// Drawing stays suspended from before MoveCellsCore until after CloseEditor, and the
        /// earlier cursor is restored last.
        /// </summary>
        internal void MoveCells(int offset)
        {
            System.Windows.Forms.Cursor currentCursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);

            SaveEditPosition();
            UiHelper.SuspendDrawing(Grid);
            MoveCellsCore(offset);
            CloseEditor(false);
            UiHelper.ResumeDrawing(Grid);
            UiHelper.SetCursor(currentCursor);
        }
        private void MoveCellsCore(int offset)
        {
            // The requested offset is recorded before it is clamped, and before the AllowInsert
            // and CanMoveCells checks, which can still stop the move.
            Context.Dispatcher.RecordAction(this, EditCommand.MoveCells, new object[1] { offset });
            if (!Scheme.AllowInsert)
            {
                return;
            }

            if (!CanMoveCells(offset))
            {
                return;
            }

            XmlTreeNode ll_node = null;
            if ((selection.StartRow >= 0) && (selection.StartColumn >= 0))
            {
                ll_node = selection.GetNode(selection.StartRow, selection.StartColumn);
            }

            if (ll_node == null)
            {
                return;
            }

            NodeGroup ll_row = ll_node.Group;

            if (ll_row == null)
            {
                return;
            }

            int start_index = selection.StartRow;
            int j = selection.StartColumn;
            if (selection.IsCellSelected(start_index, j))
            {
                ll_node = selection.GetNode(start_index, j);
                if ((ll_node != null) && ll_node.IsMarked && (ll_node.SourceIndex >= 0))
                {
                    XmlTreeNode ll_last_node = selection.GetNode(start_index, selection.EndColumn);
                    int col_count = ll_row.GetAttributeCount();
                    int attrib_count = ll_row.ColumnCount;
                    bool t = ll_node.IsAttribute;

                    if (ll_last_node != null)
                    {
                        // A positive offset is cut to the room below the range: up to the row end
                        // for other cells, or up to the end of the IsAttribute block. Example:
                        // ColumnCount 6, last SourceIndex 3 and offset 5 give h 2, so the move is
                        // by 2.
                        if (offset > 0)
                        {
                            if (!ll_last_node.IsAttribute)
                            {
                                int h = attrib_count - (ll_last_node.SourceIndex + 1);
                                offset = Math.Min(offset, h);
                            }
                            else
                            {
                                int h = col_count - (ll_last_node.SourceIndex + 1);
                                offset = Math.Min(offset, h);
                            }
                        }
                    }

                    // A negative offset is cut to the room above. Cells that are not IsAttribute
                    // cannot go above col_count. Example: col_count 2 and SubIndex 4 allow at most
                    // -2.
                    if (offset < 0)
                    {
                        if (!ll_node.IsAttribute)
                        {
                            offset = -Math.Min(-offset, ll_node.SourceIndex - col_count);
                        }
                        else
                        {
                            offset = -Math.Min(-offset, ll_node.SourceIndex);
                        }
                    }
                    NavigateImmediate(false, true);

                    List<XmlTreeNode>[] cell_cache;
                    XmlTreeNode node_cell_found;

                    // row_index and row_index_end are the first and last SourceIndex of the moved
                    // range. Without a last node, the range is the anchor alone.
                    int row_index = ll_node.SourceIndex;
                    int row_index_end = (ll_last_node == null) ? row_index : ll_last_node.SourceIndex;

                    int ll_fi;
                    // start_idx and end_idx are equal: the SourceIndex of the cell the range moves
                    // past, which is offset cells above the first cell or offset cells below the
                    // last. Example: range 2 to 3 moved by -1 gives 1; moved by 2 it gives 5.
                    int start_idx = (offset < 0) ? (row_index + offset) : (row_index_end + offset);
                    int end_idx = (offset < 0) ? (row_index + offset) : (row_index_end + offset);

                    // There is one cache list per moved SourceIndex, so all children of a member
                    // that share that index are carried together, in child order. Example: range 2
                    // to 3 gives two lists.
                    int num_cols = 1 + (row_index_end - row_index);

                    cell_cache = new List<XmlTreeNode>[num_cols];
                    for (ll_fi = 0; ll_fi < num_cols; ll_fi++)
                    {
                        cell_cache[ll_fi] = new List<XmlTreeNode>();
                    }

                    // Each member of the group is reordered separately. The lists are cleared at
                    // the start of each member so no child carries over to the next.
                    int row_count = ll_row.Members.Count;
                    int rl;
                    for (rl = 0; rl < row_count; rl++)
                    {
                        int i_cell;
                        for (i_cell = 0; i_cell < num_cols; i_cell++)
                        {
                            cell_cache[i_cell].Clear();
                        }

                        int swap_column_index;
                        XmlTreeNode row_node = ll_row.Members[rl];

                        // swap_column_index starts at the target cell's Order. When moving down it
                        // advances over later siblings that share that source index. A row without
                        // a cell there keeps its order.
                        XmlTreeNode node_next_cell = row_node.FindChildByValue(end_idx);
                        if (node_next_cell == null)
                        {
                            continue;
                        }
                        swap_column_index = node_next_cell.IndexInParent;
                        if (offset > 0)
                        {
                            while (node_next_cell.NextSibling != null)
                            {
                                node_next_cell = node_next_cell.NextSibling;
                                if (node_next_cell.SourceIndex != end_idx)
                                {
                                    break;
                                }

                                swap_column_index = node_next_cell.IndexInParent;
                            }
                        }

                        // One scan does three things. It collects the moved children into their
                        // lists. It widens swap_column_index to the first moved child for upward
                        // moves, or to the last for downward moves. It finds the displaced cell at
                        // start_idx whose IsAttribute matches the anchor's; with several such
                        // children, the last one seen is kept.
                        node_cell_found = null;
                        for (i_cell = 0; i_cell < row_node.ChildCount; i_cell++)
                        {
                            XmlTreeNode node_next = row_node.Children[i_cell];
                            int node_cell_index = node_next.SourceIndex;
                            if ((node_cell_index >= row_index) && (node_cell_index <= row_index_end))
                            {
                                cell_cache[node_cell_index - row_index].Add(node_next);
                                if (offset < 0)
                                {
                                    if (node_next.IndexInParent < swap_column_index)
                                    {
                                        swap_column_index = node_next.IndexInParent;
                                    }
                                }
                                else
                                {
                                    if (node_next.IndexInParent > swap_column_index)
                                    {
                                        swap_column_index = node_next.IndexInParent;
                                    }
                                }
                            }
                            else if ((node_next.SourceIndex == start_idx) && (node_next.IsAttribute == t))
                            {
                                node_cell_found = node_next;
                            }
                        }

                        // A displaced cell without an XmlNode gets its XML nodes created before
                        // InsertIntoGroups places it.
                        if ((node_cell_found != null) && (node_cell_found.XmlNode == null))
                        {
                            node_cell_found.CreateMissingXmlNodes(true);
                        }

                        // In a downward move, a member with no displaced cell skips
                        // InsertIntoGroups, and only the moved lists reach ReorderChildren.
                        if ((node_cell_found != null) || (offset <= 0))
                        {
                            UiHelper.InsertIntoGroups(cell_cache, node_cell_found);
                        }

                        row_node.ReorderChildren(cell_cache, swap_column_index);

                    }

                    // The group's own column order is changed only after every member's children
                    // have been reordered.
                    ll_row.Reorder(row_index, row_index_end, end_idx);
                    IsModified = true;

                    ReplaceRootNode(rootNode, false);
                    RebuildGrid(false, false);
                    ShowCell(false);
                    // The anchor is resolved again with ResolveCurrentNode after the rebuild, and
                    // the group and header are read from the result.
                    ll_node = ll_node.ResolveCurrentNode();

                    if (ll_node != null)
                    {
                        ll_row = ll_node.Group;
                        if (ll_row != null && ll_row.Header != null)
                        {
                            // The moved range is reselected at its new indices, using the clamped
                            // offset. Its height runs from the first cell's Column to the end of
                            // the last cell's RowSpan. Example: Columns 4 and 6 with RowSpan 2
                            // give a height of 4.
                            XmlTreeNode inode_next = ll_row.GetColumnNode(row_index + offset);
                            XmlTreeNode inode_end = ll_row.GetColumnNode(row_index_end + offset);
                            int col1 = ll_row.Header.Row + 1;
                            int row1 = inode_next.Column;
                            int row2 = inode_end.Column + inode_end.RowSpan - inode_next.Column;
                            ApplyCellBounds(col1, row1, ll_row.Header.ColumnSpan - 1, row2, true, true, true, false);
                        }
                    }

                    RefreshSelection();

                }
            }

            return;
        }


        /// <summary>
        /// On first use, creates the SearchForm2 in recentFileList and the FindReplaceForm in
        /// documentTabs; every call points them at this editor. With an ownerDocument, the form is
        /// owned by Grid.Parent, which must be a Form or the cast throws InvalidCastException;
        /// otherwise the main form owns it. A null mainForm does nothing.
        /// </summary>
        internal void EnsurePropertiesPanel(MainForm mainForm)
        {
            if (mainForm != null)
            {
                if (mainForm.recentFileList == null)
                {
                    mainForm.recentFileList = new SearchForm2(fontStyler);
                }

                if (ownerDocument != null)
                {
                    if (mainForm.documentTabs == null)
                    {
                        mainForm.documentTabs = new FindReplaceForm((System.Windows.Forms.Form)Grid.Parent, this, mainForm.recentFileList, mainForm.ViewController, mainForm.SelectionController, Options, fontStyler);
                    }
                    else
                    {
                        mainForm.documentTabs.BindOwnerForm((System.Windows.Forms.Form)Grid.Parent, this);
                    }

                    mainForm.documentTabs.Owner = (System.Windows.Forms.Form)Grid.Parent;
                }
                else
                {
                    if (mainForm.documentTabs == null)
                    {
                        mainForm.documentTabs = new FindReplaceForm(mainForm, mainForm.recentFileList, mainForm.ViewController, mainForm.SelectionController, Options, fontStyler);
                    }
                    else
                    {
                        mainForm.documentTabs.BindWorkbook(mainForm);
                    }

                    mainForm.documentTabs.Owner = mainForm;
                }

                // recentFileList is linked to documentTabs on every call, after documentTabs has
                // been created or rebound.
                mainForm.recentFileList.MainWindow = mainForm.documentTabs;
                mainForm.documentTabs.LayoutForTable(this);
            }
        }


        /// <summary>
        /// Opens documentTabs after EnsurePropertiesPanel. With a selection, Editor.GetTextRange(1,
        /// 256) seeds the find text; an empty result leaves the text the form already had.
        /// </summary>
        public void ShowPrimaryWindow()
        {
            MainForm mainForm = Context;
            if (mainForm != null)
            {
                EnsurePropertiesPanel(mainForm);
                if (HasSelection)
                {
                    string lll_second_row_textbox_second_col_value = Editor.GetTextRange(1, 256);
                    if (lll_second_row_textbox_second_col_value.Length > 0)
                    {
                        mainForm.documentTabs.SetFindText(lll_second_row_textbox_second_col_value);
                    }
                }

                mainForm.documentTabs.Show();
                mainForm.documentTabs.BringToFront();
                mainForm.documentTabs.SelectFindText();
            }
        }


        /// <summary>
        /// Shows recentFileList only once documentTabs exists. EnsurePropertiesPanel sets both
        /// fields together, and this method creates neither.
        /// </summary>
        public void ShowSecondaryWindow()
        {
            MainForm mainForm = Context;
            if (mainForm != null && mainForm.documentTabs != null)
            {
                mainForm.recentFileList.Show();
                mainForm.recentFileList.BringToFront();
            }
        }


        /// <summary>
        /// The SearchForm is created once, with the SplitPanel of the editor that first calls this.
        /// Later calls only reset its Owner to the main form and do not rebind it.
        /// </summary>
        internal void EnsureTextPanel(MainForm mainForm)
        {
            if (mainForm != null)
            {
                if (mainForm.searchForm == null)
                {
                    mainForm.searchForm = new SearchForm(SplitPanel, mainForm.ViewController, mainForm.SelectionController, mainForm.DocumentSettingsValue, fontStyler);
                }

                mainForm.searchForm.Owner = mainForm;
            }
        }


        /// <summary>
        /// Same flow as ShowPrimaryWindow but for searchForm. The find text is seeded from Buffer
        /// whenever Buffer is not null, with no selection check.
        /// </summary>
        public void ShowTextPanel()
        {
            MainForm mainForm = Context;
            if (mainForm != null)
            {
                EnsureTextPanel(mainForm);
                if (Buffer != null)
                {
                    string lll_second_row_textbox_second_col_value = Buffer.GetTextRange(1, 256);
                    if (lll_second_row_textbox_second_col_value.Length > 0)
                    {
                        mainForm.searchForm.SetFindText(lll_second_row_textbox_second_col_value);
                    }
                }

                mainForm.searchForm.Show();
                mainForm.searchForm.BringToFront();
                mainForm.searchForm.FocusFindText();
            }
        }


        /// <summary>
        /// Same create-or-rebind pattern as EnsurePropertiesPanel, for the SearchReplaceForm in
        /// tabWatcher. Grid.Parent is the owner when ownerDocument is set, and the main form
        /// otherwise.
        /// </summary>
        internal void EnsureGridPanel(MainForm mainForm)
        {
            if (mainForm != null)
            {
                if (ownerDocument != null)
                {
                    if (mainForm.tabWatcher == null)
                    {
                        mainForm.tabWatcher = new SearchReplaceForm((System.Windows.Forms.Form)Grid.Parent, this, Options);
                    }
                    else
                    {
                        mainForm.tabWatcher.SetOwner((System.Windows.Forms.Form)Grid.Parent, this);
                    }

                    mainForm.tabWatcher.Owner = (System.Windows.Forms.Form)Grid.Parent;
                }
                else
                {
                    if (mainForm.tabWatcher == null)
                    {
                        mainForm.tabWatcher = new SearchReplaceForm(mainForm, Options);
                    }
                    else
                    {
                        mainForm.tabWatcher.SetOwner(mainForm);
                    }

                    mainForm.tabWatcher.Owner = mainForm;
                }
            }
        }


        /// <summary>
        /// Opens tabWatcher. When there is a selection and Editor.GetTextRange(1, 256) returns
        /// non-empty text, that text seeds the find field.
        /// </summary>
        public void ShowGridPanel()
        {
            MainForm mainForm = Context;
            if (mainForm != null)
            {
                EnsureGridPanel(mainForm);
                if (HasSelection)
                {
                    string lll_second_row_textbox_second_col_value = Editor.GetTextRange(1, 256);
                    if (lll_second_row_textbox_second_col_value.Length > 0)
                    {
                        mainForm.tabWatcher.SetFindText(lll_second_row_textbox_second_col_value);
                    }
                }

                mainForm.tabWatcher.Show();
                mainForm.tabWatcher.BringToFront();
                mainForm.tabWatcher.SelectFindText();
            }
        }


        /// <summary>
        /// The XPathQueryForm is created or rebound only when ownerDocument is null. With an
        /// ownerDocument, only a form already stored in the main form is shown, without rebinding;
        /// if there is none, nothing opens. Each opening ends with RunQuery(true).
        /// </summary>
        public void ShowFindPanel()
        {
            MainForm mainForm = Context;
            if (mainForm != null && ownerDocument == null)
            {
                if (mainForm.xpathQueryForm == null)
                {
                    mainForm.xpathQueryForm = new XPathQueryForm(mainForm, Scheme, Options);
                }
                else
                {
                    mainForm.xpathQueryForm.SetMainForm(mainForm);
                }

                mainForm.xpathQueryForm.Owner = mainForm;
            }

            if (mainForm != null && mainForm.xpathQueryForm != null)
            {
                mainForm.xpathQueryForm.Show();
                mainForm.xpathQueryForm.BringToFront();
                mainForm.xpathQueryForm.DoNothing();
                mainForm.xpathQueryForm.RunQuery(true);
            }
        }


        /// <summary>
        /// Same pattern as ShowFindPanel, for the XPathForm in tabCollection. Opening it ends with
        /// a call to ShowSource with this editor.
        /// </summary>
        public void ShowReplacePanel()
        {
            MainForm mainForm = Context;
            if (mainForm != null && ownerDocument == null)
            {
                if (mainForm.tabCollection == null)
                {
                    mainForm.tabCollection = new XPathForm(mainForm, Options);
                }
                else
                {
                    mainForm.tabCollection.SetEditorHost(mainForm);
                }

                mainForm.tabCollection.Owner = mainForm;
            }

            if (mainForm != null && mainForm.tabCollection != null)
            {
                mainForm.tabCollection.Show();
                mainForm.tabCollection.BringToFront();
                mainForm.tabCollection.ShowSource(this, null);
            }
        }
    }
}
