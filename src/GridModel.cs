using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace XmlEditor
{
    /// <summary>
    /// Selection and cursor model of the grid, painted by two renderers. The first renderer's
    /// cache lends the array of nodes shown in the grid cells, the second the array of selection
    /// marks, one per cell. Next to them the model keeps the row heights, the bounds of the
    /// selection, the cursor (the current cell) and the anchor a Shift extension starts from.
    /// Spans are counted as in XmlTreeNode: a span of 0 covers one cell.
    /// </summary>
    public class GridModel
    {
        private LargeArrayCache nodeArrays;
        private LargeArrayCache markArrays;
        private XmlTreeNode[,] cells;
        private byte[,] marks;
        private int rowCount;
        private int columnCount;
        private int[] rowHeights = new int[0];
        private int loadedRowCount;
        private XmlTreeNode rootNode;
        // Bounds of the selection, both ends included; -1 while nothing is selected.
        private int startRow = -1, startColumn = -1, endRow = -1, endColumn = -1;
        private int cursorRow = -1, cursorColumn = -1, cursorRowSpan, cursorColumnSpan;
        private int anchorRow = -1, anchorColumn = -1, anchorRowSpan, anchorColumnSpan;
        private bool extendMode;
        private XmlTreeNode currentNode, rangeStart, rangeEnd;
        private NodeGroup activeGroup;
        private int visibleStartRow, visibleEndRow = -1, visibleStartColumn, visibleEndColumn = -1;
        private bool fillWidth = true;
        private int[] foreColors = new int[4];
        private int[] backColors = new int[4];
        private bool isRebuilding;
        // Spans InvalidateSpan has had repainted since the cells were allocated.
        private System.Collections.Generic.HashSet<Rectangle> repaintedSpans = new System.Collections.Generic.HashSet<Rectangle>();

        public GridModel(LargeArrayCache nodeCache, LargeArrayCache markCache)
        {
            nodeArrays = nodeCache;
            markArrays = markCache;
            // The model is filled by a layout before it is shown; EndRebuild ends this state.
            isRebuilding = true;
        }

        /// <summary>
        /// The editor that owns the renderers, and so this model; null for a model made without
        /// renderers.
        /// </summary>
        private XmlGridEditor Owner
        {
            get { return nodeArrays != null ? nodeArrays.owner : null; }
        }

        #region Cells

        public int RowCount { get { return rowCount; } }
        public int ColumnCount { get { return columnCount; } }

        /// <summary>
        /// Height in pixels of every model row, filled by FillGrid.
        /// </summary>
        public int[] RowHeights { get { return rowHeights; } }

        /// <summary>
        /// Number of rows whose height has been worked out.
        /// </summary>
        public int LoadedRowCount { get { return loadedRowCount; } }

        /// <summary>
        /// The node the model was laid out from.
        /// </summary>
        public XmlTreeNode RootNode { get { return rootNode; } set { rootNode = value; } }

        /// <summary>
        /// Gives the model rows x columns empty cells, lent by the renderers, and forgets the old
        /// cells, selection marks and row heights.
        /// </summary>
        internal void Allocate(int rows, int columns)
        {
            ReleaseArrays();
            rowCount = Math.Max(0, rows);
            columnCount = Math.Max(0, columns);
            cells = nodeArrays != null ? nodeArrays.RentCachedArray(rowCount, columnCount) : new XmlTreeNode[rowCount, columnCount];
            marks = markArrays != null ? markArrays.RentByteArray(rowCount, columnCount) : new byte[rowCount, columnCount];
            // A reused array may hold an older grid's content.
            Array.Clear(cells, 0, cells.Length);
            Array.Clear(marks, 0, marks.Length);
            rowHeights = new int[rowCount];
            repaintedSpans.Clear();
            loadedRowCount = 0;
            startRow = startColumn = endRow = endColumn = -1;
        }

        /// <summary>
        /// Puts node into every cell of the area and gives the node that position. A null node
        /// empties the area.
        /// </summary>
        internal void SetNode(int row, int column, int rowSpan, int columnSpan, XmlTreeNode node)
        {
            if (node != null)
            {
                node.Row = row;
                node.Column = column;
                node.RowSpan = rowSpan;
                node.ColumnSpan = columnSpan;
            }
            int lastRow = Math.Min(row + rowSpan, rowCount - 1);
            int lastColumn = Math.Min(column + columnSpan, columnCount - 1);
            for (int r = Math.Max(row, 0); r <= lastRow; r++)
            {
                for (int c = Math.Max(column, 0); c <= lastColumn; c++)
                {
                    cells[r, c] = node;
                }
            }
        }

        public bool IsValidCell(int row, int column)
        {
            return cells != null && row >= 0 && column >= 0 && row < rowCount && column < columnCount;
        }

        /// <summary>
        /// The node shown in the cell, or null outside the grid and in empty cells.
        /// </summary>
        public XmlTreeNode GetNode(int row, int column)
        {
            if (!IsValidCell(row, column))
            {
                return null;
            }
            return cells[row, column];
        }

        /// <summary>
        /// True when a node starts in the cell, rather than reaching into it from above or from
        /// the left.
        /// </summary>
        public bool IsCellOrigin(int row, int column)
        {
            XmlTreeNode node = GetNode(row, column);
            return node != null && node.Row == row && node.Column == column;
        }

        /// <summary>
        /// True for a cell covered by a node whose own cell lies above or left of it.
        /// </summary>
        public bool IsHiddenBySpan(int row, int column)
        {
            XmlTreeNode node = GetNode(row, column);
            return node != null && (node.Row != row || node.Column != column);
        }

        /// <summary>
        /// A cell is read-only when it lies outside the grid, is empty or shows a read-only node.
        /// </summary>
        public bool IsReadOnly(int row, int column)
        {
            XmlTreeNode node = GetNode(row, column);
            if (node == null)
            {
                return true;
            }
            return IsReadOnly(node);
        }

        /// <summary>
        /// A node is read-only when it cannot be edited or is a namespace declaration. With
        /// checkOwner a text node is also read-only when the node it belongs to is.
        /// </summary>
        public bool IsReadOnly(XmlTreeNode node, bool checkOwner = true)
        {
            if (node == null)
            {
                return true;
            }
            if (!node.IsEditable())
            {
                return true;
            }
            XmlAttribute attribute = node.XmlNode as XmlAttribute;
            if (attribute != null && (attribute.Name == "xmlns" || attribute.Prefix == "xmlns"))
            {
                return true;
            }
            if (checkOwner && node.IsTextNode && node.Parent != null)
            {
                return IsReadOnly(node.Parent, false);
            }
            return false;
        }

        /// <summary>
        /// Number of text lines the row needs: the most lines of a node that starts on it,
        /// shared out over the rows that node covers. Always 1 with fixed row heights.
        /// </summary>
        public int GetRowLines(int row, DataGridView grid, EditorSettings settings)
        {
            int lines = 1;
            if (!settings.VariableRowHeights)
            {
                return lines;
            }
            int columns = Math.Min(columnCount, grid.ColumnCount);
            for (int column = 0; column < columns; column++)
            {
                XmlTreeNode node = GetNode(row, column);
                if (node != null && node.Row == row && node.Column == column)
                {
                    int rows = node.RowSpan + 1;
                    lines = Math.Max(lines, (node.LineCount + rows - 1) / rows);
                }
            }
            return lines;
        }

        /// <summary>
        /// Pixel position of a row below the first shown row, offset, counting fraction of the
        /// row's own height (0 for its top edge, 0.5 for its middle).
        /// </summary>
        public int RowToPixel(int offset, int row, double fraction)
        {
            int y = 0;
            for (int r = offset; r < row && r < rowHeights.Length; r++)
            {
                y += rowHeights[r];
            }
            for (int r = row; r < offset && r >= 0 && r < rowHeights.Length; r++)
            {
                y -= rowHeights[r];
            }
            if (row >= 0 && row < rowHeights.Length)
            {
                y += (int)(rowHeights[row] * fraction);
            }
            XmlGridEditor owner = Owner;
            if (owner != null && owner.Grid != null && owner.Grid.ColumnHeadersVisible)
            {
                y += owner.Grid.ColumnHeadersHeight;
            }
            return y;
        }

        #endregion

        #region Filling the grid

        /// <summary>
        /// Gives the grid one column per model column, freshly made, applies the cell style and
        /// works out the row heights.
        /// </summary>
        public void FillGrid(DataGridView grid, EditorSettings settings, DataGridViewCellStyle style)
        {
            grid.Columns.Clear();
            FillGridKeepingState(grid, settings, style);
        }

        /// <summary>
        /// As FillGrid, but columns the grid already has keep their widths; only the missing ones
        /// are added and the extra ones removed.
        /// </summary>
        public void FillGridKeepingState(DataGridView grid, EditorSettings settings, DataGridViewCellStyle style)
        {
            grid.ColumnCount = columnCount;
            if (style != null)
            {
                grid.DefaultCellStyle = style;
            }
            int baseHeight = grid.RowTemplate.Height;
            int lineHeight = grid.Font.Height;
            for (int row = 0; row < rowCount; row++)
            {
                rowHeights[row] = baseHeight + (GetRowLines(row, grid, settings) - 1) * lineHeight;
            }
            loadedRowCount = rowCount;
            grid.RowCount = Math.Max(GetShownRows(grid), grid.AllowUserToAddRows ? 1 : 0);
        }

        /// <summary>
        /// The grid shows a window of the model rows, as many as fit in its height (at least the
        /// screen's, since it is resized without being filled again), and 20 rows more: the
        /// editor's row painting moves the window forward when one of the last 20 grid rows
        /// paints, and would do so on every paint if one of them were shown. A short model still
        /// gets the rows for the whole height; those past its end paint as the empty area.
        /// </summary>
        private int GetShownRows(DataGridView grid)
        {
            int height = Math.Max(grid.ClientSize.Height, SystemInformation.VirtualScreen.Height);
            return height / Math.Max(1, grid.RowTemplate.Height) + 1 + 20;
        }

        /// <summary>
        /// Makes the grid's columns match the model's and stops the grid from sorting them, since
        /// its rows are only a window on the model.
        /// </summary>
        public void ApplyColumns(DataGridView grid)
        {
            if (grid.ColumnCount != columnCount)
            {
                grid.ColumnCount = columnCount;
            }
            foreach (DataGridViewColumn column in grid.Columns)
            {
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
        }

        /// <summary>
        /// Takes over the selection of the model this one replaces. Its nodes were laid out again,
        /// so the selection, cursor and anchor follow the nodes, or their nearest shown ancestor,
        /// to their new cells.
        /// </summary>
        public void CopyStateFrom(GridModel previous, XmlGridEditor editor)
        {
            if (previous != null)
            {
                fillWidth = previous.fillWidth;
                previous.foreColors.CopyTo(foreColors, 0);
                previous.backColors.CopyTo(backColors, 0);
                activeGroup = previous.activeGroup;
                XmlTreeNode start = ShownNode(previous.rangeStart);
                XmlTreeNode end = ShownNode(previous.rangeEnd);
                XmlTreeNode current = ShownNode(previous.currentNode);
                if (start != null)
                {
                    SelectRange(false, false, start.Row, start.Column, start.RowSpan, start.ColumnSpan);
                    if (end != null && end != start)
                    {
                        ExtendTo(end, false);
                    }
                }
                else if (previous.startRow >= 0)
                {
                    SelectRange(false, false, previous.startRow, previous.startColumn,
                        previous.endRow - previous.startRow, previous.endColumn - previous.startColumn);
                }
                if (current != null)
                {
                    SetCursor(current.Row, current.Column, current.RowSpan, current.ColumnSpan);
                }
                else if (previous.cursorRow >= 0)
                {
                    SetCursor(previous.cursorRow, previous.cursorColumn, previous.cursorRowSpan, previous.cursorColumnSpan);
                }
                activeGroup = previous.activeGroup;
                Normalize();
            }
            if (editor != null && editor.Grid != null)
            {
                UpdateView(editor.Grid);
            }
        }

        /// <summary>
        /// The rebuild is complete: the selection is brought within the new grid and the view
        /// range is taken from the grid.
        /// </summary>
        public void EndRebuild()
        {
            isRebuilding = false;
            Normalize();
            XmlGridEditor owner = Owner;
            if (owner != null && owner.Grid != null)
            {
                UpdateView(owner.Grid);
            }
        }

        /// <summary>
        /// Gives the lent arrays back to the renderers' caches. Runs when the model has been
        /// replaced.
        /// </summary>
        public void Release()
        {
            ReleaseArrays();
            rowHeights = new int[0];
            rowCount = 0;
            columnCount = 0;
            currentNode = rangeStart = rangeEnd = null;
            rootNode = null;
            activeGroup = null;
        }

        private void ReleaseArrays()
        {
            if (cells != null && nodeArrays != null)
            {
                nodeArrays.ReleaseArray(cells, rowCount, columnCount);
            }
            if (marks != null && markArrays != null)
            {
                markArrays.ReleaseArray(marks, rowCount, columnCount);
            }
            cells = null;
            marks = null;
        }

        /// <summary>
        /// Whether a leaf cell stretches over the free columns to its right.
        /// </summary>
        public bool FillsWidth { get { return fillWidth; } }

        public void SetFill(bool fill)
        {
            fillWidth = fill;
        }

        /// <summary>
        /// Colour indexes for the fore colours, in the order normal, selected, changed and
        /// missing.
        /// </summary>
        public int[] ForeColors { get { return foreColors; } }
        public int[] BackColors { get { return backColors; } }

        public void SetForeColors(int normal, int selected, int changed, int missing)
        {
            foreColors[0] = normal;
            foreColors[1] = selected;
            foreColors[2] = changed;
            foreColors[3] = missing;
        }

        public void SetBackColors(int normal, int selected, int changed, int missing)
        {
            backColors[0] = normal;
            backColors[1] = selected;
            backColors[2] = changed;
            backColors[3] = missing;
        }

        #endregion

        #region View

        public int VisibleStartRow { get { return visibleStartRow; } }
        public int VisibleEndRow { get { return visibleEndRow; } }
        public int VisibleStartColumn { get { return visibleStartColumn; } }
        public int VisibleEndColumn { get { return visibleEndColumn; } }

        /// <summary>
        /// Takes the rows and columns the grid shows: the rows start at the owner's row offset,
        /// since the grid rows are a window on the model.
        /// </summary>
        public void UpdateView(DataGridView grid)
        {
            XmlGridEditor owner = Owner;
            visibleStartRow = owner != null ? owner.RowOffset : 0;
            visibleEndRow = Math.Min(rowCount - 1, visibleStartRow + grid.DisplayedRowCount(true) - 1);
            visibleStartColumn = Math.Max(0, grid.FirstDisplayedScrollingColumnIndex);
            visibleEndColumn = Math.Min(columnCount - 1, visibleStartColumn + grid.DisplayedColumnCount(true) - 1);
            // A grid grown taller than the rows it was filled with gets more of them.
            if (grid.RowCount > 0 && grid.RowCount < GetShownRows(grid))
            {
                grid.RowCount = GetShownRows(grid);
            }
        }

        /// <summary>
        /// Follows a scroll of the grid: the shown range is taken again and, with repaint, the
        /// grid is redrawn.
        /// </summary>
        public void SyncScroll(bool repaint)
        {
            XmlGridEditor owner = Owner;
            if (owner == null || owner.Grid == null)
            {
                return;
            }
            UpdateView(owner.Grid);
            if (repaint && !isRebuilding)
            {
                owner.Grid.Invalidate();
            }
        }

        /// <summary>
        /// The first node in the first shown row.
        /// </summary>
        public XmlTreeNode FirstVisibleNode
        {
            get
            {
                XmlGridEditor owner = Owner;
                int row = owner != null ? owner.RowOffset : visibleStartRow;
                for (int column = 0; column < columnCount; column++)
                {
                    XmlTreeNode node = GetNode(row, column);
                    if (node != null)
                    {
                        return node;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Scrolls the grid so the area from (row, column) to (lastRow, lastColumn) is shown.
        /// </summary>
        public void EnsureVisible(int row, int column, int lastRow, int lastColumn)
        {
            XmlGridEditor owner = Owner;
            if (owner != null && row >= 0 && column >= 0)
            {
                owner.ScrollToCell(row, column, lastRow - row, lastColumn - column);
            }
        }

        /// <summary>
        /// Repaints the whole grid, or with wholeGrid false only the selected area.
        /// </summary>
        public void Invalidate(bool wholeGrid)
        {
            XmlGridEditor owner = Owner;
            if (owner == null || owner.Grid == null || isRebuilding)
            {
                return;
            }
            if (wholeGrid || startRow < 0)
            {
                owner.Grid.Invalidate();
                return;
            }
            Invalidate(startRow, startColumn, endRow - startRow, endColumn - startColumn);
        }

        /// <summary>
        /// Repaints the grid cells of the area that are shown.
        /// </summary>
        public void Invalidate(int row, int column, int rowSpan, int columnSpan)
        {
            XmlGridEditor owner = Owner;
            if (owner == null || owner.Grid == null || isRebuilding)
            {
                return;
            }
            DataGridView grid = owner.Grid;
            int offset = owner.RowOffset;
            int firstRow = Math.Max(Math.Min(row, row + rowSpan) - offset, 0);
            int lastRow = Math.Min(Math.Max(row, row + rowSpan) - offset, grid.RowCount - 1);
            int firstColumn = Math.Max(Math.Min(column, column + columnSpan), 0);
            int lastColumn = Math.Min(Math.Max(column, column + columnSpan), grid.ColumnCount - 1);
            Rectangle area = Rectangle.Empty;
            for (int r = firstRow; r <= lastRow; r++)
            {
                for (int c = firstColumn; c <= lastColumn; c++)
                {
                    Rectangle bounds = grid.GetCellDisplayRectangle(c, r, false);
                    if (!bounds.IsEmpty)
                    {
                        area = area.IsEmpty ? bounds : Rectangle.Union(area, bounds);
                    }
                }
            }
            if (!area.IsEmpty)
            {
                grid.Invalidate(area);
            }
        }

        /// <summary>
        /// Repaints the cells of a span once after its owner cell drew the span's text, so the
        /// other cells match it; the repaint that follows orders no further one.
        /// </summary>
        public void InvalidateSpan(int row, int column, int rowSpan, int columnSpan)
        {
            if (repaintedSpans.Add(new Rectangle(column, row, columnSpan, rowSpan)))
            {
                Invalidate(row, column, rowSpan, columnSpan);
            }
        }

        /// <summary>
        /// Repaints the area and the whole area of node, which may reach beyond it.
        /// </summary>
        public void Invalidate(int row, int column, int rowSpan, int columnSpan, XmlTreeNode node)
        {
            Invalidate(row, column, rowSpan, columnSpan);
            if (node != null && node.Row >= 0 && node.Column >= 0)
            {
                Invalidate(node.Row, node.Column, node.RowSpan, node.ColumnSpan);
            }
        }

        /// <summary>
        /// Repaints the area from (row, column) to (lastRow, lastColumn) after its content
        /// changed.
        /// </summary>
        public void UpdateArea(int row, int column, int lastRow, int lastColumn, XmlTreeNode node)
        {
            Invalidate(row, column, lastRow - row, lastColumn - column, node);
        }

        #endregion

        #region Selection

        public int StartRow { get { return startRow; } }
        public int StartColumn { get { return startColumn; } }
        public int EndRow { get { return endRow; } }
        public int EndColumn { get { return endColumn; } }

        /// <summary>
        /// The cursor, the cell the keyboard works on.
        /// </summary>
        public int CurrentRow { get { return cursorRow; } }
        public int CurrentColumn { get { return cursorColumn; } }

        /// <summary>
        /// The anchor, the end of the selection that stays put while Shift extends it.
        /// </summary>
        public int AnchorRow { get { return anchorRow; } }
        public int AnchorColumn { get { return anchorColumn; } }

        /// <summary>
        /// The node at the cursor. Setting it moves the cursor to the node's cell.
        /// </summary>
        public XmlTreeNode CurrentNode
        {
            get { return currentNode; }
            set
            {
                currentNode = value;
                if (value != null && value.Row >= 0 && value.Column >= 0)
                {
                    SetCursorPosition(value.Row, value.Column, value.RowSpan, value.ColumnSpan);
                }
            }
        }

        /// <summary>
        /// The node the selection starts from. Setting it moves the anchor to the node's cell.
        /// </summary>
        public XmlTreeNode RangeStart
        {
            get { return rangeStart; }
            set
            {
                rangeStart = value;
                if (value != null && value.Row >= 0 && value.Column >= 0)
                {
                    SetAnchorPosition(value.Row, value.Column, value.RowSpan, value.ColumnSpan);
                }
            }
        }

        /// <summary>
        /// The node the selection was last extended to.
        /// </summary>
        public XmlTreeNode RangeEnd
        {
            get { return rangeEnd; }
            set { rangeEnd = value; }
        }

        /// <summary>
        /// The group (table) whose lines or columns are selected, or null.
        /// </summary>
        public NodeGroup ActiveGroup
        {
            get { return activeGroup; }
            set { activeGroup = value; }
        }

        /// <summary>
        /// Bounds of the highlighted lines or columns of the active group, that is of the
        /// selection while a group is active. With no active group nothing is highlighted: top and
        /// left are int.MaxValue and bottom and right -1, so that Math.Min or Math.Max with them
        /// keeps the other value.
        /// </summary>
        public int HighlightTop { get { return IsHighlighted ? startRow : int.MaxValue; } }
        public int HighlightBottom { get { return IsHighlighted ? endRow : -1; } }
        public int HighlightLeft { get { return IsHighlighted ? startColumn : int.MaxValue; } }
        public int HighlightRight { get { return IsHighlighted ? endColumn : -1; } }

        private bool IsHighlighted { get { return activeGroup != null && startRow >= 0; } }

        /// <summary>
        /// True when the selection starts in a column covered by a parent that begins above it,
        /// such as the member strip of a table, so the parent is part of what is selected.
        /// </summary>
        public bool IncludesParent
        {
            get
            {
                XmlTreeNode node = GetNode(startRow, startColumn);
                return node != null && node.Column == startColumn && node.Row < startRow;
            }
        }

        /// <summary>
        /// True while the selection lies in a table, whose rows are shown as compact lines.
        /// </summary>
        public bool IsCompactView()
        {
            return activeGroup != null;
        }

        /// <summary>
        /// The name of the node at the cursor.
        /// </summary>
        public string Caption
        {
            get { return currentNode != null ? currentNode.Name : ""; }
        }

        public bool HasSelection()
        {
            return startRow >= 0 && startColumn >= 0;
        }

        public bool IsCellSelected(int row, int column)
        {
            return IsValidCell(row, column) && marks[row, column] != 0;
        }

        /// <summary>
        /// Whether the node's cell is selected; a node with no cell of its own counts by its
        /// nearest shown ancestor. With wholeRows the node counts when its rows lie within the
        /// selected rows.
        /// </summary>
        public bool IsInSelection(XmlTreeNode node, bool wholeRows = false)
        {
            XmlTreeNode shown = ShownNode(node);
            if (shown == null || !HasSelection())
            {
                return false;
            }
            if (wholeRows)
            {
                return shown.Row >= startRow && shown.Row + shown.RowSpan <= endRow;
            }
            return IsCellSelected(shown.Row, shown.Column);
        }

        /// <summary>
        /// True when the selection is exactly one node's area.
        /// </summary>
        public bool IsSingleCell()
        {
            XmlTreeNode node = GetNode(startRow, startColumn);
            return node != null && node.Row == startRow && node.Column == startColumn &&
                node.Row + node.RowSpan >= endRow && node.Column + node.ColumnSpan >= endColumn;
        }

        /// <summary>
        /// True when every cell within the selection bounds is selected, so the selection is one
        /// rectangle.
        /// </summary>
        public bool IsSingleRange()
        {
            if (!HasSelection())
            {
                return false;
            }
            for (int row = startRow; row <= endRow; row++)
            {
                for (int column = startColumn; column <= endColumn; column++)
                {
                    if (!IsCellSelected(row, column))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Gives the node at the far end of the selection, in the start column with byRows; false
        /// when the selection ends on the node it starts with.
        /// </summary>
        public bool TryGetSelectionEnd(bool byRows, out XmlTreeNode node)
        {
            node = null;
            if (!HasSelection())
            {
                return false;
            }
            node = GetNode(endRow, byRows ? startColumn : endColumn);
            return node != null && node != GetNode(startRow, startColumn);
        }

        /// <summary>
        /// Clears every selection mark; the cursor and anchor stay.
        /// </summary>
        public void ClearSelection(bool repaint)
        {
            if (repaint)
            {
                Invalidate(false);
            }
            if (marks != null)
            {
                Array.Clear(marks, 0, marks.Length);
            }
            startRow = startColumn = endRow = endColumn = -1;
            rangeStart = null;
            rangeEnd = null;
            activeGroup = null;
        }

        /// <summary>
        /// Selects the area. Without add the old selection is cleared first and the area becomes
        /// the anchor; with add the selection grows to the rectangle that holds it and the area.
        /// With repaint the grid is redrawn.
        /// </summary>
        public void SelectRange(bool add, bool repaint, int row, int column, int rowSpan, int columnSpan)
        {
            if (!add)
            {
                ClearSelection(repaint);
                SetAnchorPosition(row, column, rowSpan, columnSpan);
                rangeStart = GetNode(row, column);
            }
            Mark(row, column, rowSpan, columnSpan);
            Mark(startRow, startColumn, endRow - startRow, endColumn - startColumn);
            if (rangeStart == null)
            {
                rangeStart = GetNode(row, column);
            }
            rangeEnd = GetNode(row + rowSpan, column + columnSpan) ?? GetNode(row, column);
            if (repaint)
            {
                Invalidate(row, column, rowSpan, columnSpan);
            }
        }

        /// <summary>
        /// Adds the area to the selection and repaints it.
        /// </summary>
        public void SelectRange(int row, int column, int rowSpan, int columnSpan)
        {
            SelectRange(true, true, row, column, rowSpan, columnSpan);
        }

        /// <summary>
        /// Sets whether SetRange stretches its area over every node the area reaches into.
        /// </summary>
        public void SetExtend(bool extend)
        {
            extendMode = extend;
        }

        /// <summary>
        /// Selects the area alone and makes it the anchor. In extend mode the area first grows
        /// until it covers each node it reaches into as a whole.
        /// </summary>
        public void SetRange(int row, int column, int rowSpan, int columnSpan)
        {
            int top = Math.Min(row, row + rowSpan);
            int bottom = Math.Max(row, row + rowSpan);
            int left = Math.Min(column, column + columnSpan);
            int right = Math.Max(column, column + columnSpan);
            bool grown = extendMode;
            while (grown)
            {
                grown = false;
                for (int r = Math.Max(top, 0); r <= bottom && r < rowCount; r++)
                {
                    for (int c = Math.Max(left, 0); c <= right && c < columnCount; c++)
                    {
                        XmlTreeNode node = cells[r, c];
                        if (node == null)
                        {
                            continue;
                        }
                        if (node.Row < top) { top = node.Row; grown = true; }
                        if (node.Column < left) { left = node.Column; grown = true; }
                        if (node.Row + node.RowSpan > bottom) { bottom = node.Row + node.RowSpan; grown = true; }
                        if (node.Column + node.ColumnSpan > right) { right = node.Column + node.ColumnSpan; grown = true; }
                    }
                }
            }
            SelectRange(false, true, top, left, bottom - top, right - left);
        }

        /// <summary>
        /// Puts the cursor on the area and takes the node there as the current node.
        /// </summary>
        public void SetCursor(int row, int column, int rowSpan, int columnSpan)
        {
            if (cursorRow >= 0)
            {
                Invalidate(cursorRow, cursorColumn, cursorRowSpan, cursorColumnSpan);
            }
            SetCursorPosition(row, column, rowSpan, columnSpan);
            currentNode = GetNode(row, column);
            Invalidate(row, column, rowSpan, columnSpan);
        }

        /// <summary>
        /// Extends the selection from the anchor to the node's area. A column head of a table
        /// (the first child of a group) is refused and false returned; so is a null node. With no
        /// anchor the node's area is selected alone.
        /// </summary>
        public bool ExtendTo(XmlTreeNode node, bool repaint)
        {
            if (node == null || node.Row < 0 || node.Column < 0 || node.IsFirstChildOfGroup)
            {
                return false;
            }
            return ExtendTo(node, repaint, node.Row, node.Column, node.RowSpan, node.ColumnSpan);
        }

        /// <summary>
        /// Extends the selection from the anchor to the area, which belongs to node, such as a
        /// whole table line.
        /// </summary>
        public bool ExtendTo(XmlTreeNode node, bool repaint, int row, int column, int rowSpan, int columnSpan)
        {
            if (anchorRow < 0 || anchorColumn < 0)
            {
                SelectRange(false, repaint, row, column, rowSpan, columnSpan);
            }
            else
            {
                SelectBetweenAnchorAnd(row, column, rowSpan, columnSpan, repaint);
            }
            rangeEnd = node;
            return true;
        }

        /// <summary>
        /// Selects the node's area, added to the selection with add, and puts the cursor there. A
        /// node without a cell of its own is taken by its nearest shown ancestor.
        /// </summary>
        public void SelectNode(XmlTreeNode node, bool add)
        {
            XmlTreeNode shown = ShownNode(node);
            if (shown == null)
            {
                return;
            }
            SelectRange(add, true, shown.Row, shown.Column, shown.RowSpan, shown.ColumnSpan);
            SetCursor(shown.Row, shown.Column, shown.RowSpan, shown.ColumnSpan);
        }

        /// <summary>
        /// Orders the selection bounds so the start is above and left of the end, and keeps them,
        /// the cursor and the anchor within the grid.
        /// </summary>
        public void Normalize()
        {
            if (startRow > endRow) { int swap = startRow; startRow = endRow; endRow = swap; }
            if (startColumn > endColumn) { int swap = startColumn; startColumn = endColumn; endColumn = swap; }
            if (rowCount == 0 || columnCount == 0)
            {
                startRow = startColumn = endRow = endColumn = -1;
                cursorRow = cursorColumn = anchorRow = anchorColumn = -1;
                return;
            }
            if (startRow >= 0)
            {
                startRow = Math.Min(startRow, rowCount - 1);
                endRow = Math.Min(endRow, rowCount - 1);
                startColumn = Math.Min(startColumn, columnCount - 1);
                endColumn = Math.Min(endColumn, columnCount - 1);
            }
            if (cursorRow >= rowCount || cursorColumn >= columnCount)
            {
                cursorRow = cursorColumn = -1;
            }
            if (anchorRow >= rowCount || anchorColumn >= columnCount)
            {
                anchorRow = anchorColumn = -1;
            }
        }

        private void SetCursorPosition(int row, int column, int rowSpan, int columnSpan)
        {
            cursorRow = row;
            cursorColumn = column;
            cursorRowSpan = rowSpan;
            cursorColumnSpan = columnSpan;
        }

        private void SetAnchorPosition(int row, int column, int rowSpan, int columnSpan)
        {
            anchorRow = row;
            anchorColumn = column;
            anchorRowSpan = rowSpan;
            anchorColumnSpan = columnSpan;
        }

        /// <summary>
        /// Replaces the selection by the rectangle that holds both the anchor area and the given
        /// area.
        /// </summary>
        private void SelectBetweenAnchorAnd(int row, int column, int rowSpan, int columnSpan, bool repaint)
        {
            int top = Math.Min(Math.Min(anchorRow, anchorRow + anchorRowSpan), Math.Min(row, row + rowSpan));
            int bottom = Math.Max(Math.Max(anchorRow, anchorRow + anchorRowSpan), Math.Max(row, row + rowSpan));
            int left = Math.Min(Math.Min(anchorColumn, anchorColumn + anchorColumnSpan), Math.Min(column, column + columnSpan));
            int right = Math.Max(Math.Max(anchorColumn, anchorColumn + anchorColumnSpan), Math.Max(column, column + columnSpan));
            XmlTreeNode start = rangeStart;
            NodeGroup group = activeGroup;
            ClearSelection(repaint);
            rangeStart = start;
            activeGroup = group;
            Mark(top, left, bottom - top, right - left);
            if (repaint)
            {
                Invalidate(top, left, bottom - top, right - left);
            }
        }

        /// <summary>
        /// Marks the cells of the area that lie in the grid and widens the selection bounds to
        /// them.
        /// </summary>
        private void Mark(int row, int column, int rowSpan, int columnSpan)
        {
            if (marks == null)
            {
                return;
            }
            int top = Math.Max(Math.Min(row, row + rowSpan), 0);
            int bottom = Math.Min(Math.Max(row, row + rowSpan), rowCount - 1);
            int left = Math.Max(Math.Min(column, column + columnSpan), 0);
            int right = Math.Min(Math.Max(column, column + columnSpan), columnCount - 1);
            if (top > bottom || left > right)
            {
                return;
            }
            for (int r = top; r <= bottom; r++)
            {
                for (int c = left; c <= right; c++)
                {
                    marks[r, c] = 1;
                }
            }
            if (startRow < 0)
            {
                startRow = top;
                endRow = bottom;
                startColumn = left;
                endColumn = right;
            }
            else
            {
                startRow = Math.Min(startRow, top);
                endRow = Math.Max(endRow, bottom);
                startColumn = Math.Min(startColumn, left);
                endColumn = Math.Max(endColumn, right);
            }
        }

        /// <summary>
        /// The node itself when this model shows it in a cell of its own, else its nearest
        /// ancestor (or group owner) that has one; null if none has.
        /// </summary>
        private XmlTreeNode ShownNode(XmlTreeNode node)
        {
            XmlTreeNode shown = node != null ? node.FindMatchingNode(true) : null;
            while (shown != null && GetNode(shown.Row, shown.Column) != shown)
            {
                shown = shown.Parent != null ? shown.Parent.FindMatchingNode(false) : null;
            }
            return shown;
        }

        #endregion
    }
}
