/*
 * Works out which cell edges should carry lines for validation results and flow-analysis results,
 * paints them, and keeps the selection's path, status and size label current when the grid is
 * repainted. GetValidationBorders and ComputeNeighborBorders each answer, for one node and one
 * cell (row, column), which of the cell's four edges get a line, as a SummaryFlags.
 * GetValidationBorders can also set edges in an outer set that the caller supplies.
 * DrawCellBorders turns an own and a neighbor SummaryFlags into thin and thick lines. The focus
 * handlers switch the grid's border style while the editor is split.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Draws a thin line on the top or bottom when either flag set asks for it, but on the left
        /// or right only when the own set does. It then adds a 2-pixel line just inside the top or
        /// bottom where both sets agree. Lines stop two pixels short of the right and bottom edges,
        /// and extendRight lengthens only the horizontal lines by one pixel. Example: bounds 0,0
        /// with size 20x10 give a top line from x 0 to 18 (19 with extendRight), the bottom line at
        /// y 8 and the right line at x 18.
        /// </summary>
        private void DrawCellBorders(Graphics graphics, Rectangle bounds, SummaryFlags ownFlags, SummaryFlags neighborFlags, bool extendRight)
        {
            Pen thinPen = new Pen(Scheme.BorderColor, 1);
            Pen thickPen = new Pen(Scheme.BorderColor, 2);
            int extra = 0;
            if (extendRight)
            {
                extra = 1;
            }
            if ((ownFlags.Top | neighborFlags.Top))
            {
                graphics.DrawLine(thinPen, bounds.Left, bounds.Top, bounds.Right - 2 + extra, bounds.Top);
            }
            if ((ownFlags.Bottom | neighborFlags.Bottom))
            {
                graphics.DrawLine(thinPen, bounds.Left, bounds.Bottom - 2, bounds.Right - 2 + extra, bounds.Bottom - 2);
            }
            if (ownFlags.Left)
            {
                graphics.DrawLine(thinPen, bounds.Left, bounds.Top, bounds.Left, bounds.Bottom - 2);
            }
            if (ownFlags.Right)
            {
                graphics.DrawLine(thinPen, bounds.Right - 2, bounds.Top, bounds.Right - 2, bounds.Bottom - 2);
            }
            // The thick pass runs after the thin lines, so it paints over them. It sits one pixel
            // inside the edge and reaches one pixel further right than the thin line.
            if (neighborFlags.Top && ownFlags.Top)
            {
                graphics.DrawLine(thickPen, bounds.Left, bounds.Top + 1, bounds.Right - 1 + extra, bounds.Top + 1);
            }
            if (neighborFlags.Bottom && ownFlags.Bottom)
            {
                graphics.DrawLine(thickPen, bounds.Left, bounds.Bottom - 3, bounds.Right - 1 + extra, bounds.Bottom - 3);
            }
        }
        /// <summary>
        /// Draws a small solid arrow pointing right in the four pixel columns just left of
        /// cellBounds. It is centred on half of markerHeight, not on the cell's own height. An
        /// active marker uses the selected sign color.
        /// </summary>
        private void DrawInsertMarker(DataGridViewCellPaintingEventArgs e, Rectangle cellBounds, int markerHeight, bool isActive)
        {
            Color markerColor = isActive ? Scheme.SelectedJsonSignColor : Scheme.JsonSignColor;

            Pen markerPen = new Pen(markerColor);
            markerPen.Width = 1;

            // Half the height is truncated, so a markerHeight of 15 centres the arrow at Top + 7.
            int centerY = cellBounds.Top + (int)(markerHeight / 2.0);
            int x = cellBounds.Left - 5 + 1;
            // Three vertical strokes of 7, 5 and 3 pixels at Left-4, Left-3 and Left-2 narrow
            // toward the tip. The single pixel filled after the loop, at Left-1, completes the
            // point.
            for (int offset = 3; (offset >= 1); offset--)
            {
                e.Graphics.DrawLine(markerPen, x, centerY - offset, x, centerY + offset);
                x += 1;
            }
            e.Graphics.FillRectangle(new SolidBrush(markerColor), x, centerY, 1, 1);
        }
        /// <summary>
        /// Returns the edges of this cell that outline a validation result for node. It may also
        /// set Bottom or Top in outerFlags, which the caller owns and which is never cleared here.
        /// Returns all-false for a null node, a first child of a group, no validator, or a node
        /// outside the validator's active nodes. The text-node check below can set outerFlags
        /// before that last test returns empty.
        /// </summary>
        public SummaryFlags GetValidationBorders(ref SummaryFlags outerFlags, XmlTreeNode node, int row, int column, bool isLastColumn, bool isLastRow)
        {
            SummaryFlags result = new SummaryFlags(false);
            if (node is null)
            {
                return result;
            }
            XmlTreeNode current = node;
            if (current.IsFirstChildOfGroup)
            {
                return result;
            }
            int groupColumn = -1;
            int groupRow = -1;
            SchemaValidator validator;
            // When HostForm has an active editor, that editor's model is used instead of this
            // editor's own Model.
            validator = Model;
            if (HostForm.ActiveEditor != null)
            {
                validator = HostForm.ActiveEditor.Model;
            }
            if (validator is null)
            {
                return result;
            }
            // For a text node that starts on this row, the previous node's result goes into the
            // outer flags. This happens only when that previous node has a source index, is
            // unmarked, belongs to a group, is active in the validator, and is not the node the
            // selection reports at its own origin cell. The 8 bit of its severity picks Bottom;
            // otherwise Top is set.
            if ((node.IsTextNode))
            {
                XmlTreeNode previous = current.PreviousNode;
                if ((previous.SourceIndex >= 0))
                {
                    if (((!previous.IsMarked && (previous.Group != null)) && validator.ActiveNodes.Contains(previous)))
                    {
                        if ((!object.ReferenceEquals(selection.GetNode(previous.Row, previous.Column), previous) && (node.Row == row)))
                        {
                            byte previousSeverity;
                            validator.GetErrorSeverities(previous, out previousSeverity);
                            bool isError;
                            isError = ((previousSeverity & 8) != 0);
                            if (isError)
                            {
                                outerFlags.Bottom = true;
                            }
                            else
                            {
                                outerFlags.Top = true;
                            }
                        }
                    }
                }
            }
            if ((!validator.ActiveNodes.Contains(node)))
            {
                return result;
            }
            byte severity;
            // Folds all severities into a two-bit summary: 1 if any entry lacks the 8 bit, 2 if
            // any has it, 3 for both, and 0 for an empty list.
            List<byte> severities = validator.GetErrorSeverities(node, out severity);
            int severityKinds = 0;
            foreach (byte entry in severities)
            {
                if ((entry & 8) != 0)
                {
                    severityKinds |= 2;
                }
                else
                {
                    severityKinds |= 1;
                }
            }
            // Outside a group, a text node gets a full box across its span. Top goes on its first
            // row and Left on its first column. Bottom or Right goes on the row or column equal to
            // start plus span, or on the grid's last row or column.
            if ((!current.IsInGroup))
            {
                if ((current.IsTextNode))
                {
                    if (node.Row == row)
                    {
                        result.Top = true;
                    }
                    if (((node.Row + node.RowSpan == row) | isLastRow))
                    {
                        result.Bottom = true;
                    }
                    if (node.Column == column)
                    {
                        result.Left = true;
                    }
                    if (((node.Column + node.ColumnSpan == column) | isLastColumn))
                    {
                        result.Right = true;
                    }
                }
                else if (node.Row == row)
                {
                    // Other nodes are outlined only on their starting row. A summary of 2 alone
                    // puts just a Bottom edge here. A summary of 3 moves that Bottom into
                    // outerFlags and still draws the full box below. Summaries of 0 and 1 draw
                    // only the box.
                    if ((severityKinds >= 2))
                    {
                        if ((severityKinds == 3))
                        {
                            outerFlags.Bottom = true;
                        }
                        else
                        {
                            result.Bottom = true;
                        }
                    }
                    if ((severityKinds != 2))
                    {
                        result.Top = true;
                        // A collapsed node on the last row gets no Bottom edge from this branch;
                        // an expanded node always does.
                        if (node.IsCollapsed)
                        {
                            if ((!isLastRow))
                            {
                                result.Bottom = true;
                            }
                        }
                        else
                        {
                            result.Bottom = true;
                        }
                        if (node.Column == column)
                        {
                            result.Left = true;
                        }
                        if ((node.Column + node.ColumnSpan == column) | isLastColumn)
                        {
                            result.Right = true;
                        }
                    }
                }
            }
            else
            {
                // Inside a group, a cell is outlined only for an expanded member with a group
                // index whose header has a layout, and only on the one cell found from its layout
                // bounds. Every other group case returns empty flags.
                if ((current.GroupIndex >= 0))
                {
                    if ((!current.IsCollapsed))
                    {
                        XmlTreeNode header = current.Group.Header;
                        if (header != null)
                        {
                            TextLayout layout = header.LayoutSource;
                            if (layout != null)
                            {
                                Rectangle groupBounds = layout.GetBounds(-1, -1, current.GroupIndex, -1);
                                // Member rows are counted from two rows below the header row, and
                                // columns from one column right of it. A header at row 4, column 1
                                // with bounds Top 3 and Left 0 maps to row 9, column 2.
                                groupRow = groupBounds.Top + header.Row + 2;
                                groupColumn = header.Column + 1 + groupBounds.Left;
                                if (groupRow == row)
                                {
                                    if (severityKinds >= 2)
                                    {
                                        if (severityKinds == 3)
                                        {
                                            outerFlags.Bottom = true;
                                        }
                                        else
                                        {
                                            result.Bottom = true;
                                        }
                                    }
                                    // The severity rules match those for a node outside a group.
                                    // Here, though, Left and Right are set together and only on
                                    // the computed column, so the box closes on a single cell.
                                    if (severityKinds != 2)
                                    {
                                        result.Top = true;
                                        result.Bottom = true;
                                        if (groupColumn == column)
                                        {
                                            result.Left = true;
                                            result.Right = true;
                                        }
                                    }
                                }
                                return result;
                            }
                        }
                    }
                }
                return result;
            }
            return result;
        }
        /// <summary>
        /// Returns the edges of one cell that mark flow-analysis results for node and for its
        /// ancestors that have no grid row of their own. editor is the grid at the other end of
        /// CellWriter, and its Analyzer answers the read and link checks. This grid's Analyzer
        /// supplies the escape summaries and the group link.
        /// </summary>
        public SummaryFlags ComputeNeighborBorders(XmlTreeNode node, int row, int column)
        {
            SummaryFlags result = new SummaryFlags(false);
            XmlGridEditor editor = CellWriter.GetOtherEnd(this);
            if (node is null)
            {
                return result;
            }
            XmlTreeNode current = node;
            if (current.IsFirstChildOfGroup)
            {
                return result;
            }
            int firstColumn = -1;
            int lastColumn = -1;
            int firstRow = -1;
            int lastRow = -1;
            bool insideGroup = false;
            // When the cell lies in a group member's column but not on that member's own row, the
            // member for the cell is looked up from the header's layout, using the same two-row
            // offset below the header. The row range is taken from that line's bounds, and
            // insideGroup then lets a Bottom edge appear in any column.
            if ((current.IsInGroup))
            {
                if ((current.Group != null))
                {
                    if (((current.Row != row) && (current.Column == column)))
                    {
                        if ((current.Group.Header != null))
                        {
                            XmlTreeNode header = current.Group.Header;
                            if ((header.LayoutSource != null))
                            {
                                TextLayout layout = header.LayoutSource;
                                int line = layout.IndexOfLine(row - header.Row - 2);
                                if ((line >= 0))
                                {
                                    Rectangle lineBounds = layout.GetBounds(row - header.Row - 2, -1, -1, -1);

                                    {
                                        // From here on, current is the member for the cell's line,
                                        // not the node that was passed in.
                                        current = current.Group.Members[line];
                                        firstRow = lineBounds.Top + header.Row + 2;
                                        lastRow = firstRow + lineBounds.Height - 1;
                                        insideGroup = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            {
                // Walks from current up through parents whose Row is negative and that are not in
                // a group. Such parents leave the row and column ranges unchanged, so they are
                // judged against the extents of the node below them.
                do
                {
                    if ((current.Row >= 0))
                    {
                        firstRow = current.Row;
                        // This replaces any range set from a group line. Here lastRow is start
                        // plus span, which is one more than the inclusive end computed for an
                        // expanded group member below.
                        lastRow = firstRow + current.RowSpan;
                    }
                    if ((current.Column >= 0))
                    {
                        firstColumn = current.Column;
                        lastColumn = current.Column + current.ColumnSpan;
                    }
                    // Only nodes the analyzer reports as escaping add edges. ComputeSummary yields
                    // two flag sets, and the tests below place the own set and the flow set on
                    // different cells.
                    if (Analyzer.IsEscaping(current))
                    {
                        {
                            Analyzer.ComputeSummary(current, out SummaryFlags ownSummary, out SummaryFlags flowSummary);
                            if ((ownSummary.Top))
                            {
                                {
                                    if (row == current.Row)
                                    {
                                        if (column == current.Column)
                                        {
                                            result.Top = true;
                                        }
                                    }
                                }
                            }
                            if ((current.GroupIndex >= 0))
                            {
                                if ((!current.IsCollapsed))
                                {
                                    if ((current.Group != null))
                                    {
                                        if (current.Group.Header != null)
                                        {
                                            TextLayout layout = current.Group.Header.LayoutSource;
                                            if (layout != null)
                                            {
                                                // For an expanded group member, the row range is
                                                // recomputed from its group bounds, with lastRow as
                                                // the inclusive last row. A header at row 4 with
                                                // bounds Top 3 and Height 2 gives rows 9 to 10.
                                                Rectangle groupBounds = layout.GetBounds(-1, -1, current.GroupIndex, -1);

                                                firstRow = groupBounds.Top + current.Group.Header.Row + 2;
                                                lastRow = groupBounds.Top + groupBounds.Height + current.Group.Header.Row + 1;
                                            }
                                        }
                                    }
                                }
                            }
                            // The own Bottom edge goes on lastRow, either in the node's own column
                            // or, for a member found through the header layout, in every column.
                            if ((ownSummary.Bottom))
                            {
                                {
                                    if (row == lastRow)
                                    {
                                        if ((column == current.Column) || insideGroup)
                                        {
                                            result.Bottom = true;
                                        }
                                    }
                                }
                            }
                            if ((flowSummary.Top))
                            {
                                {
                                    // A group member's flow Top is placed two rows below its Row.
                                    if (row == current.Row + (current.IsInGroup ? 2 : 0))
                                    {
                                        if (column == current.Column)
                                        {
                                            result.Top = true;
                                        }
                                    }
                                }
                            }
                            // Flow Left and Right edges match a column on any row, while flow
                            // Bottom matches only the row at start plus span in the first column.
                            if ((flowSummary.Left))
                            {
                                {
                                    if (column == firstColumn)
                                    {
                                        result.Left = true;
                                    }
                                }
                            }
                            if ((flowSummary.Right))
                            {
                                {
                                    if (column == lastColumn)
                                    {
                                        result.Right = true;
                                    }
                                }
                            }
                            if ((flowSummary.Bottom))
                            {
                                {
                                    if ((row == (current.Row + current.RowSpan)))
                                    {
                                        if ((column == firstColumn))
                                        {
                                            result.Bottom = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The Bottom edge under a group header, in the header's column, shows whether
                    // the node after the group's linked node reads it. That next node follows the
                    // link, or the link's group header when the link is in a group. It is checked
                    // in the other editor's analyzer, as a group when it is in one. It counts as
                    // read only if its own link is missing or is this group's header.
                    if (((current.IsInGroup && current.Group != null) && ((current.Group.Header != null) && (row == (current.Group.Header.Row + current.Group.Header.RowSpan)) && (column == current.Group.Header.Column))))
                    {
                        {
                            XmlTreeNode linkedNode;
                            linkedNode = Analyzer.GetLink<NodeGroup>(current.Group);
                            XmlTreeNode nextNode;
                            XmlTreeNode ownerNode = current.Group.Header;
                            bool isRead = false;
                            if ((linkedNode != null))
                            {
                                {
                                    {
                                        if (linkedNode.IsInGroup && linkedNode.Group != null)
                                        {
                                            nextNode = linkedNode.Group.Header.NextInDocumentOrder;
                                        }
                                        else
                                        {
                                            nextNode = linkedNode.NextInDocumentOrder;
                                        }
                                    }
                                    if ((nextNode != null))
                                    {
                                        if ((nextNode.IsInGroup))
                                        {
                                            isRead = editor.Analyzer.IsRead<NodeGroup>(nextNode.Group);
                                            if ((isRead))
                                            {
                                                XmlTreeNode link = editor.Analyzer.GetLink<NodeGroup>(nextNode.Group);
                                                if ((link != null) && (!object.ReferenceEquals(link, ownerNode)))
                                                {
                                                    isRead = false;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            isRead = editor.Analyzer.IsRead<XmlTreeNode>(nextNode);
                                            if ((isRead))
                                            {
                                                XmlTreeNode link = editor.Analyzer.GetLink<XmlTreeNode>(nextNode);
                                                if ((link != null) && ((!object.ReferenceEquals(link, ownerNode))))
                                                {
                                                    isRead = false;
                                                }
                                            }
                                        }
                                    }
                                }
                                if ((isRead))
                                {
                                    // When the next node reads it, Bottom is overwritten either
                                    // way, which can clear a Bottom set earlier. It stays true
                                    // unless current has no unwrapped first child and the next
                                    // node's own link exists and is some node other than current.
                                    bool keepBottom = true;
                                    if ((current.FirstChildUnwrapped == null))
                                    {
                                        XmlTreeNode nodeLink = editor.Analyzer.GetLink<XmlTreeNode>(nextNode);
                                        if ((!object.ReferenceEquals(nodeLink, current)))
                                        {
                                            if (nodeLink != null)
                                            {
                                                keepBottom = false;
                                            }
                                        }
                                    }
                                    result.Bottom = keepBottom;
                                }
                            }
                        }
                    }
                    current = current.Parent;
                } while ((current != null) && ((current.Row < 0 && !current.IsInGroup)));
                return result;
            }
        }
        /// <summary>
        /// Returns markers for a cell in an expanded group member's column, taken from the member's
        /// line breaks; (-1, 0) means none, and any other column gets that value back. On the
        /// member's own row, only Y is set to 1. Elsewhere, X and Y come from a binary search of
        /// LineBreaks for the line index, counted from two rows below the header.
        /// </summary>
        private Point ComputeBorderPoint(XmlTreeNode node, int row, int column)
        {
            Point result = new Point(-1, 0);
            if (((node.IsInGroup && !node.IsCollapsed) && node.Column == column))
            {
                if (((node.Row != row) || (node.Column != column)))
                {
                    int line = row - node.Group.Header.Row - 2;
                    TextLayout layout = node.LayoutSource;
                    int index = layout.LineBreaks.BinarySearch(line);
                    if ((index >= 0))
                    {
                        {
                            result.X = index + 2;
                            index += 1;
                        }
                    }
                    else
                    {
                        {
                            // -(index + 1) turns the negative search result back into the
                            // insertion point of line.
                            index = -(index + 1);
                            if ((line == 0))
                            {
                                result.X = 1;
                            }
                        }
                    }
                    if (index < layout.LineCount)
                    {
                        // A line of -1 is the row just after the header row.
                        if (((line - layout.LineBreaks[index] == -1) | (line == -1)))
                        {
                            result.Y = 1;
                        }
                    }
                }
                else
                {
                    result.Y = 1;
                }
            }
            return result;
        }
        /// <summary>
        /// Runs on each overlay paint. It finds the node at the selection's start, updates the path
        /// display and status from it, and refreshes the span label when the selection has changed.
        /// It asks CellWriter to redraw whenever a selection exists, even one with no valid start.
        /// </summary>
        private void PaintOverlay(object sender, PaintEventArgs e)
        {
            if (selection != null)
            {
                selection.Normalize();
                if (selection.StartRow >= 0 && selection.StartColumn >= 0)
                {
                    bool shifted = false;
                    XmlTreeNode node = selection.GetNode(selection.StartRow, selection.StartColumn);
                    if (!(node is null))
                    {
                        // If the start cell isn't the origin for the node's row, the node in the
                        // next column is used instead, and shifted records that.
                        if (!selection.IsCellOrigin(node.Row, selection.StartColumn))
                        {
                            node = selection.GetNode(selection.StartRow, selection.StartColumn + 1);
                            shifted = true;
                        }
                    }
                    // A row-number cell shows the table's header node; the row picked there is the
                    // member on the cursor's line.
                    node = NodeAtCursor(node);
                    try
                    {
                        // A non-zero direction triggers a status update with these arguments: 1
                        // passes true and 1, a negative value passes false and 0, and any other
                        // positive value passes false and 1. Exceptions from either call are
                        // ignored so painting goes on.
                        int direction = UpdatePathDisplay(node, shifted);
                        if (direction != 0)
                        {
                            UpdateStatus(direction == 1, direction < 0 ? 0 : 1);
                        }
                    }
                    catch
                    {
                    }
                    try
                    {
                        if ((!IsEmbedded))
                        {
                            // The label work runs only when the selection object or its row and
                            // column bounds differ from the last ones seen. lastBounds stores
                            // columns as X and rows as Y.
                            if (!object.ReferenceEquals(selection, previousSelection) || selection.StartRow != lastBounds.Top || selection.EndRow != lastBounds.Bottom || selection.StartColumn != lastBounds.Left || selection.EndColumn != lastBounds.Right)
                            {
                                int rowCount = 0;
                                int columnCount = 0;
                                previousSelection = selection;
                                lastBounds = Rectangle.FromLTRB(selection.StartColumn, selection.StartRow, selection.EndColumn, selection.EndRow);
                                if ((selection.StartRow >= 0) && (selection.StartColumn >= 0))
                                {
                                    int col;
                                    col = selection.StartColumn;
                                    XmlTreeNode first;
                                    first = selection.GetNode(selection.StartRow, col);
                                    if ((first != null))
                                    {
                                        // The same one-column shift as above applies when the
                                        // start cell isn't an origin.
                                        if (!selection.IsCellOrigin(first.Row, col))
                                        {
                                            col += 1;
                                        }
                                    }
                                    // Counts the distinct nodes that start a row in that column,
                                    // skipping first children of groups. The first row is also
                                    // skipped when its node is marked and has a source index.
                                    // After a counted node, r jumps by its RowSpan before the
                                    // loop's own increment, so r 3 with RowSpan 1 next checks row
                                    // 5.
                                    for (var r = selection.StartRow; r <= selection.EndRow; r++)
                                    {
                                        if (selection.IsCellOrigin(r, col))
                                        {
                                            XmlTreeNode cellNode = selection.GetNode(r, col);
                                            if ((cellNode != null))
                                            {
                                                if (cellNode.Row == r)
                                                {
                                                    if ((r != selection.StartRow || (!cellNode.IsMarked || cellNode.SourceIndex < 0)))
                                                    {
                                                        if ((!cellNode.IsFirstChildOfGroup))
                                                        {
                                                            rowCount += 1;
                                                            r += cellNode.RowSpan;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Counts columns by the nodes whose origin is exactly on the
                                    // start row in that column.
                                    col = selection.StartColumn;
                                    for (; (col <= selection.EndColumn); col++)
                                    {
                                        int topRow = selection.StartRow;
                                        if (selection.IsCellOrigin(topRow, col))
                                        {
                                            XmlTreeNode cellNode = selection.GetNode(topRow, col);
                                            if ((cellNode != null))
                                            {
                                                if (cellNode.Row == topRow && cellNode.Column == col)
                                                {
                                                    columnCount += 1;
                                                }
                                            }
                                        }
                                    }
                                }
                                // A 1-by-1 selection leaves the previous label text in place; a
                                // 3-row, 2-column selection shows 3R x 2C.
                                if (rowCount > 1 || columnCount > 1)
                                {
                                    SpanLabel.Text = (rowCount.ToString() + ("R x " + (columnCount.ToString() + "C")));
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                if ((CellWriter != null))
                {
                    CellWriter.Redraw();
                }
            }
        }
        /// <summary>
        /// When split, the focused grid gets a single-line border and is repainted. Button states
        /// are refreshed when split or when the panel is collapsed, and twice if both hold.
        /// </summary>
        private void OnGotFocus(object sender, EventArgs e)
        {
            if (IsSplit)
            {
                Grid.BorderStyle = BorderStyle.FixedSingle;
                Grid.Invalidate();
                UpdateButtonStates();
            }
            if (IsPanelCollapsed)
            {
                UpdateButtonStates();
            }
        }
        /// <summary>
        /// Restores the 3D border that OnGotFocus replaced while split.
        /// </summary>
        private void OnLostFocus(object sender, EventArgs e)
        {
            if (IsSplit)
            {
                Grid.BorderStyle = BorderStyle.Fixed3D;
                Grid.Invalidate();
            }
        }
    }
}
