using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace XmlEditor
{
    /// <summary>
    /// Row and column geometry of the table view.
    ///
    /// A table shows the members of a group (sibling elements of one kind). Its header node, the
    /// group's first member, sits in the table's top-left cell: the row below holds the column
    /// names and the member lines follow from the header row + 2 on, each line as many grid rows
    /// high as its tallest cell; the header's own column holds the member numbers, so the table's
    /// columns start one column to its right. Rows and columns of a table layout count from that
    /// first line and first column.
    ///
    /// The layout made for the document's root lays out the whole tree: an element takes one
    /// cell for its name, with its content stacked in the columns to the right; an element with
    /// only text takes its name and value side by side; a group becomes a table, whose layout
    /// goes to its header node's LayoutSource. Build puts every shown node in the grid model.
    /// </summary>
    public class TextLayout
    {
        private XmlTreeNode headerNode;
        private LargeArrayCache cellArrays;
        private List<XmlTreeNode> lines = new List<XmlTreeNode>();
        private List<int> lineHeights = new List<int>();
        // lineBreaks[i] is the first row after line i, so line i covers the rows from
        // lineBreaks[i - 1] (0 for the first line) up to lineBreaks[i] - 1.
        private List<int> lineBreaks = new List<int>();
        private List<int> columnWidths = new List<int>();
        private List<XmlTreeNode> columnNodes = new List<XmlTreeNode>();
        private XmlTreeNode[,] cells;
        private int rowCount;
        private int columnCount;
        private Size size;
        // Only the root layout keeps these: the sizes measured by Prepare and the table layouts
        // it made.
        private Dictionary<XmlTreeNode, Size> sizes;
        private List<TextLayout> tables;

        public TextLayout(XmlTreeNode header, LargeArrayCache cache)
        {
            headerNode = header;
            cellArrays = cache;
        }

        /// <summary>
        /// The node the layout belongs to: the table's header node, or the root.
        /// </summary>
        public XmlTreeNode HeaderNode { get { return headerNode; } }

        /// <summary>
        /// The members of the table, one per line.
        /// </summary>
        public List<XmlTreeNode> Lines { get { return lines; } }
        public int LineCount { get { return lines.Count; } }

        /// <summary>
        /// Grid rows taken by each line.
        /// </summary>
        public List<int> LineHeights { get { return lineHeights; } }

        /// <summary>
        /// For each line the first row after it; the last entry is the number of rows.
        /// </summary>
        public List<int> LineBreaks { get { return lineBreaks; } }

        /// <summary>
        /// Grid columns taken by each table column.
        /// </summary>
        public List<int> ColumnWidths { get { return columnWidths; } }

        /// <summary>
        /// The table's cells, without the header row, column names and member numbers:
        /// RowCount x ColumnCount.
        /// </summary>
        public XmlTreeNode[,] Cells { get { return cells; } }

        /// <summary>
        /// Grid rows of the member lines (of the whole tree for the root layout).
        /// </summary>
        public int RowCount { get { return rowCount; } }

        /// <summary>
        /// Grid columns of the table columns (of the whole tree for the root layout).
        /// </summary>
        public int ColumnCount { get { return columnCount; } }

        /// <summary>
        /// Rows from the column names to the last line.
        /// </summary>
        public int RowSpan { get { return rowCount + 1; } }

        /// <summary>
        /// The line that holds the row, or -1 for a row above or below the lines.
        /// </summary>
        public int IndexOfLine(int row)
        {
            if (row < 0 || row >= rowCount)
            {
                return -1;
            }
            int index = lineBreaks.BinarySearch(row);
            // A row equal to a break is the first row of the next line.
            return index >= 0 ? index + 1 : ~index;
        }

        /// <summary>
        /// The member whose line holds the grid row, or null outside the lines.
        /// </summary>
        public XmlTreeNode GetRowNode(int gridRow)
        {
            int line = IndexOfLine(gridRow - headerNode.Row - 2);
            return line >= 0 && line < lines.Count ? lines[line] : null;
        }

        /// <summary>
        /// First row of the line.
        /// </summary>
        public int GetTop(int line)
        {
            if (line <= 0 || lineBreaks.Count == 0)
            {
                return 0;
            }
            return lineBreaks[Math.Min(line, lineBreaks.Count) - 1];
        }

        /// <summary>
        /// Last grid column of the table column; -1 for a column before the first.
        /// </summary>
        public int GetRight(int column)
        {
            int right = -1;
            for (int i = 0; i <= column && i < columnWidths.Count; i++)
            {
                right += columnWidths[i];
            }
            return right;
        }

        /// <summary>
        /// The table column that holds the grid column, or -1.
        /// </summary>
        public int GetColumnGroup(int column)
        {
            if (column < 0)
            {
                return -1;
            }
            int right = -1;
            for (int i = 0; i < columnWidths.Count; i++)
            {
                right += columnWidths[i];
                if (column <= right)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Rectangle, in the table's rows and columns, of the lines from the one holding row to
        /// line and the table columns from the one holding column to tableColumn. A -1 leaves
        /// that end out; with both ends of a direction left out, all lines or all columns are
        /// taken.
        /// </summary>
        public Rectangle GetBounds(int row, int column, int line, int tableColumn)
        {
            int firstLine, lastLine, firstColumn, lastColumn;
            Span(row >= 0 ? IndexOfLine(row) : -1, line, lines.Count, out firstLine, out lastLine);
            Span(column >= 0 ? GetColumnGroup(column) : -1, tableColumn, columnWidths.Count, out firstColumn, out lastColumn);
            int top = GetTop(firstLine);
            int bottom = lastLine >= 0 ? GetTop(lastLine + 1) : top;
            if (lastLine >= 0 && lastLine == lines.Count - 1)
            {
                bottom = rowCount;
            }
            int left = GetRight(firstColumn - 1) + 1;
            int right = lastColumn >= 0 ? GetRight(lastColumn) + 1 : left;
            return new Rectangle(left, top, right - left, bottom - top);
        }

        private static void Span(int from, int to, int count, out int first, out int last)
        {
            if (from < 0 && to < 0)
            {
                first = 0;
                last = count - 1;
                return;
            }
            if (from < 0) { from = to; }
            if (to < 0) { to = from; }
            first = Math.Max(0, Math.Min(Math.Min(from, to), count - 1));
            last = Math.Max(0, Math.Min(Math.Max(from, to), count - 1));
            if (count == 0) { last = -1; }
        }

        #region Layout of the tree

        /// <summary>
        /// Measures the tree below the root: clears the positions of the last layout and works
        /// out how many rows and columns each node takes, making the layout of every table on the
        /// way.
        /// </summary>
        public void Prepare()
        {
            ReleaseTables();
            sizes = new Dictionary<XmlTreeNode, Size>();
            tables = new List<TextLayout>();
            ClearPositions(headerNode);
            size = IsDocument(headerNode) ? MeasureContent(headerNode) : Measure(headerNode);
            rowCount = size.Height;
            columnCount = size.Width;
        }

        /// <summary>
        /// Lays the measured tree out into the model with its top-left corner at (row, column):
        /// the model gets its cells and each shown node its position.
        /// </summary>
        public void Build(int row, int column, GridModel model)
        {
            if (sizes == null)
            {
                Prepare();
            }
            model.Allocate(row + size.Height, column + size.Width);
            model.RootNode = headerNode;
            if (IsDocument(headerNode))
            {
                PlaceContent(headerNode, row, column, size.Width, model);
            }
            else
            {
                Place(headerNode, row, column, size.Width, model);
            }
        }

        /// <summary>
        /// Gives the cells back to the cache, with those of the tables this layout made.
        /// </summary>
        public void Release()
        {
            ReleaseTables();
            if (cells != null && cellArrays != null)
            {
                cellArrays.ReleaseArray(cells, rowCount, columnCount);
            }
            cells = null;
            sizes = null;
            lines.Clear();
            lineHeights.Clear();
            lineBreaks.Clear();
            columnWidths.Clear();
            columnNodes.Clear();
        }

        private void ReleaseTables()
        {
            if (tables != null)
            {
                foreach (TextLayout table in tables)
                {
                    table.Release();
                }
                tables.Clear();
            }
        }

        private static bool IsDocument(XmlTreeNode node)
        {
            return node.XmlNode is XmlDocument;
        }

        private static void ClearPositions(XmlTreeNode node)
        {
            node.Row = -1;
            node.Column = -1;
            node.RowSpan = 0;
            node.ColumnSpan = 0;
            node.LayoutSource = null;
            foreach (XmlTreeNode child in node.ChildrenOrEmpty)
            {
                ClearPositions(child);
            }
        }

        /// <summary>
        /// A node shown in one cell: text, an element without content, or a folded one.
        /// </summary>
        private static bool IsSingleCell(XmlTreeNode node)
        {
            return node.IsTextNode || node.IsCollapsed || node.ChildCount == 0;
        }

        /// <summary>
        /// An element with only a text child, shown as name and value.
        /// </summary>
        private static bool HasValueCell(XmlTreeNode node)
        {
            return node.ChildCount == 1 && node.Children[0].IsTextNode;
        }

        private static bool IsMember(XmlTreeNode node)
        {
            return node.Group != null && node.GroupIndex >= 0;
        }

        private Size Measure(XmlTreeNode node)
        {
            Size measured;
            if (IsSingleCell(node))
            {
                measured = new Size(1, 1);
            }
            else if (HasValueCell(node))
            {
                measured = new Size(2, 1);
            }
            else
            {
                Size content = MeasureContent(node);
                measured = new Size(content.Width + 1, Math.Max(content.Height, 1));
            }
            sizes[node] = measured;
            return measured;
        }

        /// <summary>
        /// Size of the node's children stacked one below the other; the members of a group make
        /// one table, at the place of the first of them.
        /// </summary>
        private Size MeasureContent(XmlTreeNode parent)
        {
            int rows = 0;
            int columns = 0;
            HashSet<NodeGroup> seen = new HashSet<NodeGroup>();
            foreach (XmlTreeNode child in parent.ChildrenOrEmpty)
            {
                Size block;
                if (IsMember(child))
                {
                    if (!seen.Add(child.Group))
                    {
                        continue;
                    }
                    block = MeasureGroup(child);
                }
                else
                {
                    block = Measure(child);
                }
                rows += block.Height;
                columns = Math.Max(columns, block.Width);
            }
            return new Size(columns, rows);
        }

        /// <summary>
        /// Makes the layout of the member's group, kept by the group's header, and measures it.
        /// </summary>
        private Size MeasureGroup(XmlTreeNode member)
        {
            XmlTreeNode header = member.Group.Header ?? member;
            TextLayout table = new TextLayout(header, cellArrays);
            header.LayoutSource = table;
            tables.Add(table);
            return table.MeasureTable(this);
        }

        /// <summary>
        /// Size of what a member puts in one table cell: its child for the column, or that
        /// child's value, in one cell, or the child's content stacked; a child that is the first
        /// of a group (the member has more of its kind) takes the table of that group.
        /// </summary>
        private Size MeasureCell(XmlTreeNode cell)
        {
            if (cell != null && IsMember(cell))
            {
                return MeasureGroup(cell);
            }
            if (cell == null || IsSingleCell(cell) || HasValueCell(cell))
            {
                return new Size(1, 1);
            }
            Size content = MeasureContent(cell);
            return new Size(Math.Max(content.Width, 1), Math.Max(content.Height, 1));
        }

        /// <summary>
        /// Measures the table of this layout's header: one line per member of the group, one
        /// table column per column key; a member's cell in a column is its child whose source
        /// index is that column.
        /// </summary>
        private Size MeasureTable(TextLayout root)
        {
            NodeGroup group = headerNode.Group;
            lines.AddRange(group.Members);
            int columns = group.Keys.Count;
            foreach (XmlTreeNode member in lines)
            {
                foreach (XmlTreeNode item in member.ChildrenOrEmpty)
                {
                    columns = Math.Max(columns, item.SourceIndex + 1);
                }
            }
            for (int k = 0; k < columns; k++)
            {
                columnWidths.Add(1);
                columnNodes.Add(k < group.Keys.Count ? group.Keys[k] : null);
            }
            foreach (XmlTreeNode member in lines)
            {
                int height = 1;
                for (int k = 0; k < columns; k++)
                {
                    XmlTreeNode item = member.FindChildByValue(k);
                    if (item != null && columnNodes[k] == null)
                    {
                        columnNodes[k] = item.SourceNode;
                    }
                    Size cell = root.MeasureCell(item);
                    columnWidths[k] = Math.Max(columnWidths[k], cell.Width);
                    height = Math.Max(height, cell.Height);
                }
                lineHeights.Add(height);
                rowCount += height;
                lineBreaks.Add(rowCount);
            }
            foreach (int width in columnWidths)
            {
                columnCount += width;
            }
            size = headerNode.IsCollapsed ? new Size(1, 1) : new Size(columnCount + 1, rowCount + 2);
            return size;
        }

        /// <summary>
        /// Puts the node at (row, column), width columns being free for it.
        /// </summary>
        private void Place(XmlTreeNode node, int row, int column, int width, GridModel model)
        {
            Size measured = sizes[node];
            if (IsSingleCell(node))
            {
                model.SetNode(row, column, 0, FillSpan(width, model), node);
            }
            else if (HasValueCell(node))
            {
                model.SetNode(row, column, 0, 0, node);
                model.SetNode(row, column + 1, 0, FillSpan(width - 1, model), node.Children[0]);
            }
            else
            {
                model.SetNode(row, column, measured.Height - 1, 0, node);
                PlaceContent(node, row, column + 1, width - 1, model);
            }
        }

        /// <summary>
        /// A leaf reaches over the free columns to its right when the model fills the width.
        /// </summary>
        private static int FillSpan(int width, GridModel model)
        {
            return model.FillsWidth ? Math.Max(width - 1, 0) : 0;
        }

        private void PlaceContent(XmlTreeNode parent, int row, int column, int width, GridModel model)
        {
            HashSet<NodeGroup> seen = new HashSet<NodeGroup>();
            foreach (XmlTreeNode child in parent.ChildrenOrEmpty)
            {
                if (IsMember(child))
                {
                    XmlTreeNode header = child.Group.Header ?? child;
                    if (!seen.Add(child.Group) || header.LayoutSource == null)
                    {
                        continue;
                    }
                    TextLayout table = header.LayoutSource;
                    table.PlaceTable(row, column, model, this);
                    row += table.size.Height;
                }
                else
                {
                    Place(child, row, column, width, model);
                    row += sizes[child].Height;
                }
            }
        }

        private void PlaceCell(XmlTreeNode cell, int row, int column, int height, int width, GridModel model)
        {
            if (cell == null)
            {
                return;
            }
            if (IsMember(cell))
            {
                cell.Group.Header.LayoutSource.PlaceTable(row, column, model, this);
            }
            else if (IsSingleCell(cell))
            {
                model.SetNode(row, column, height - 1, width - 1, cell);
            }
            else if (HasValueCell(cell))
            {
                model.SetNode(row, column, height - 1, width - 1, cell.Children[0]);
            }
            else
            {
                PlaceContent(cell, row, column, width, model);
            }
        }

        /// <summary>
        /// Puts the table with its header at (row, column): the header covers the table, the
        /// column names go in the next row and the members' cells below them.
        /// </summary>
        private void PlaceTable(int row, int column, GridModel model, TextLayout root)
        {
            if (headerNode.IsCollapsed)
            {
                model.SetNode(row, column, 0, 0, headerNode);
                return;
            }
            model.SetNode(row, column, rowCount + 1, columnCount, headerNode);
            model.SetNode(row + 1, column + 1, rowCount, columnCount - 1, null);
            int left = column + 1;
            for (int k = 0; k < columnWidths.Count; k++)
            {
                if (columnNodes[k] != null)
                {
                    model.SetNode(row + 1, left, 0, columnWidths[k] - 1, columnNodes[k]);
                }
                left += columnWidths[k];
            }
            for (int i = 0; i < lines.Count; i++)
            {
                int top = row + 2 + GetTop(i);
                left = column + 1;
                for (int k = 0; k < columnWidths.Count; k++)
                {
                    root.PlaceCell(lines[i].FindChildByValue(k), top, left, lineHeights[i], columnWidths[k], model);
                    left += columnWidths[k];
                }
            }
            cells = cellArrays != null ? cellArrays.RentCachedArray(rowCount, columnCount) : new XmlTreeNode[rowCount, columnCount];
            for (int r = 0; r < rowCount; r++)
            {
                for (int c = 0; c < columnCount; c++)
                {
                    cells[r, c] = model.GetNode(row + 2 + r, column + 1 + c);
                }
            }
        }

        #endregion
    }
}
