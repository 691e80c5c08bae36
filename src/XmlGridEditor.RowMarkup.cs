/*
 * Removes rows from a row group and rebuilds the parent XML without them, renders one row or a
 * selected cell range back to XML markup, and works out the grid row and column reached after a
 * cell or range. RenderCellRange and ComputeCellPosition make the same three-way choice: a whole
 * node or group, the current group node, or a single layout row. The first appends markup to a
 * StringBuilder and returns the position, while the second only returns the position.
 * FindAdjacentCell steps across the selection grid in one direction until a cell passes its
 * acceptance test. CollectVisibleNodes walks the tree recursively, pairing each node with its
 * linked node from a FlowState. The methods share the editor's selection, the root node's
 * XmlDocument and Scheme, which is passed to the value-restoring calls after rendering.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
namespace XmlEditor
{
    public partial class XmlGridEditor:IDisposable
    {
        /// <summary>
        /// Removes count rows of the group, starting at startRow, from both the XML and the node
        /// tree. It returns the node that should take focus: the next remaining row of the same
        /// group, else the group's last row, else a fallback chosen before removal.
        /// </summary>
        private XmlTreeNode MergeRowSpan(NodeGroup group, int startRow, int count)
        {
            int limit,index,endRow;
            // groupId is the GroupId of the first removed row. It stays -1 when startRow is out of
            // range, so no child matches it in the search further down.
            int previousIndex = 0;int groupId = -1;int rowCount;XmlTreeNode current,next;XmlTreeNode parent=null,result=null,fallback=null;
            XmlNode newParentXml, workNode, previousCopy;XmlDocument document;
            // removedXml holds the XML nodes to leave out of the rebuilt parent. keptChildren
            // becomes the parent's new child list. nodeMap links each surviving XML node to its
            // tree node, so the tree node can be pointed at the copy of that XML node.
            List<XmlTreeNode> keptChildren = new List<XmlTreeNode>();HashSet<XmlNode> removedXml= new HashSet<XmlNode>();
            Dictionary<XmlNode, XmlTreeNode> nodeMap = new Dictionary<XmlNode, XmlTreeNode>();
            // A null group returns null and touches nothing.
            if(group == null)
            {
                return result;
            }
            // The fallback is picked before any removal, while Header, LastRowNode and Members[0]
            // still describe the full group. It is used only if the group ends up empty.
            if(group.Count > 0)
            {
                if(group.Header.SourceIndex >= 0)
                {
                    fallback = group.Header;
                }
                else
                {
                    fallback = group.LastRowNode.NextInDocumentOrder;
                    if (fallback == null)
                    {
                        fallback = group.Members[0].PreviousNode;
                    }
                }
            }
            rowCount = group.Count;
            // A startRow outside 0..Count-1 skips all removal and leaves parent null, so the
            // method returns null.
            if(startRow >= 0 && startRow < rowCount)
            {
                groupId = group.Members[startRow].GroupId;
                // The span is clamped to the end of the group. For example, with 5 rows, startRow
                // 3 and count 4, count becomes 2 and endRow becomes 5.
                if(startRow + count > rowCount)
                {
                    count = rowCount - startRow;
                }
                // previousIndex is the parent index of the row just before the span. The result
                // search starts after it. With startRow 0 it is one less than the first row's
                // index, so the search starts at the first row's old position.
                if (startRow > 0)
                {
                    previousIndex = group.Members[startRow - 1].IndexInParent;
                }
                else
                {
                    previousIndex = group.Members[0].IndexInParent - 1;
                }
                endRow = count + startRow;
                next = group.Members[startRow];
                parent = next.Parent;
                document = UiHelper.GetOwnerDocument(parent.XmlNode);
                // Rows whose parent is the document itself are removed one by one. A document
                // cannot be replaced by a rebuilt clone the way an element can.
                if(parent.XmlNode == document)
                {
                    // A null sentinel is appended so Members[index + 1] stays in range on the last
                    // pass when the span reaches the end of the group. It is removed again right
                    // after the loop.
                    group.Members.Add(null);
                    for(index = startRow;index < endRow;index++)
                    {
                        current = next;
                        next = group.Members[index + 1];
                        UiHelper.RemoveXmlNode(current.XmlNode, current.PrecedingXmlNode, current.NextSibling);
                        current.Parent.RemoveChildAt(current.IndexInParent);
                    }
                    group.Members.RemoveAt(group.Members.Count - 1);
                    // The removed rows leave the member list only after the loop, because the loop
                    // reads members by their old positions.
                    group.Members.RemoveRange(startRow, count);
                }
                else
                {
                    // CloneNode(false) on an element copies its name and attributes but no
                    // children. The children are copied back in below, minus the removed rows.
                    newParentXml = parent.XmlNode.CloneNode(false);
                    // Visited flags are cleared first so that, after the loop, IsVisited marks
                    // exactly the rows in this span.
                    parent.ClearVisited();
                    group.Members.Add(null);
                    for(index = startRow;index < endRow;index++)
                    {
                        current = next;
                        next = group.Members[index + 1];
                        XmlNode xmlNode = current.XmlNode;
                        if(xmlNode != null)
                        {
                            removedXml.Add(xmlNode);
                            // A whitespace node just before a removed row is dropped with it, so
                            // the row's indentation does not stay behind as an empty line.
                            if (UiHelper.IsWhitespace(current.PrecedingXmlNode))
                            {
                                removedXml.Add(current.PrecedingXmlNode);
                            }
                        }
                        current.IsVisited = true;
                        current.UnwrapTextMarker();
                    }
                    group.Members.RemoveAt(group.Members.Count - 1);
                    int childCount=parent.ChildCount;
                    int attributeCount = parent.AttributeCount;
                    // Attribute children stay at the front unchanged. Only the element children
                    // after them are filtered and renumbered.
                    if(attributeCount > 0)
                    {
                        keptChildren.AddRange(parent.ChildrenOrEmpty.GetRange(0, attributeCount));
                    }
                    int nextIndex = attributeCount;
                    // Surviving children get consecutive IndexInParent values. For example, if
                    // children 2 and 3 of 2..5 are removed, old 4 and 5 become 2 and 3.
                    for (int childIndex = attributeCount;childIndex < childCount;childIndex++)
                    {
                        XmlTreeNode child = parent.Children[childIndex];
                        if (!child.IsVisited)
                        {
                            keptChildren.Add(child);
                            child.IndexInParent = nextIndex++;
                            if (child.XmlNode != null)
                            {
                                nodeMap.Add(child.XmlNode, child);
                            }
                        }
                    }
                    previousCopy = null;
                    bool lastWasWhitespace = false;
                    // Enumerating an XmlNode goes over its child nodes, not its attributes. The
                    // attributes already came over with the clone.
                    foreach (XmlNode xmlChild in parent.XmlNode)
                    {
                        if (!removedXml.Contains(xmlChild))
                        {
                            bool isWhitespace = UiHelper.IsWhitespace(xmlChild);
                            // A whitespace node directly after another copied whitespace node is
                            // skipped. This keeps the gap left by a removed row from doubling the
                            // blank text around it.
                            if (!isWhitespace || !lastWasWhitespace)
                            {
                                lastWasWhitespace = isWhitespace;
                                workNode = UiHelper.CopyNode(xmlChild);
                                newParentXml.AppendChild(workNode);
                                if (!isWhitespace)
                                {
                                    // The dictionary indexer throws KeyNotFoundException unless
                                    // every kept non-whitespace XML child has an unvisited tree
                                    // child mapped to it.
                                    XmlTreeNode mapped = nodeMap[xmlChild];
                                    // Each surviving tree node is moved onto its copied XML node
                                    // and is given the previous copy as its neighbour in the new
                                    // parent.
                                    mapped.UpdateNodeText(workNode, previousCopy);
                                }
                                previousCopy = workNode;
                            }
                        }
                    }
                    group.Members.RemoveRange(startRow, count);
                    workNode = parent.XmlNode.ParentNode;
                    // The rebuilt element replaces the old one in the live document. Then the
                    // tree's children and XML references are switched to the new element.
                    workNode.ReplaceChild(newParentXml, parent.XmlNode);
                    parent.Children = keptChildren;
                    parent.SetNodeRecursive(newParentXml);
                }
            }
            // The search looks for the first child after previousIndex that still belongs to the
            // same group. That is the row that moved up into the removed span.
            if(parent != null)
            {
                limit = parent.ChildCount;
                for (index = previousIndex + 1;index < limit;index++)
                {
                    if(result == null)
                    {
                        result = parent.Children[index];
                        if(result.GroupId == groupId)
                        {
                            break;
                        }
                        else
                        {
                            result = null;
                        }
                    }
                }
                // If no later row of the group remains, the group's last row is used, which means
                // the span was at the end of the group.
                if(result == null && group.Count > 0)
                {
                    result = group.LastRowNode;
                    if(result.GroupId != groupId)
                    {
                        result = null;
                    }
                }
                // Rows after the span move up. For example, with count 2, a member whose
                // GroupIndex was 7 becomes 5.
                limit = group.Members.Count;
                for (index = startRow;index < limit;index++)
                {
                    group.Members[index].GroupIndex -= count;
                }
                // An emptied group with no same-group neighbour falls back to the header or to the
                // node chosen before removal.
                if(limit == 0 && result == null)
                {
                    result = fallback;
                }
            }
            removedXml.Clear();
            nodeMap.Clear();
            return result;
        }
        /// <summary>
        /// Produces the XML text of one group row, keeping only columns first..last. The row's
        /// leading whitespace is included in the result. Its trailing whitespace is returned
        /// separately through trailingText.
        /// </summary>
        private string RenderRowMarkup(NodeGroup group, int rowNumber, int firstColumn, int lastColumn, out string trailingText)
        {
            // rootNode.XmlNode must be an XmlDocument, or the cast throws InvalidCastException.
            string markup = "",trailing = "";XmlDocument document = (XmlDocument)rootNode.XmlNode;
            XmlTreeNode rowNode;
            int row = rowNumber;
            int first = firstColumn;
            int last = lastColumn;
            // Invalid input yields empty markup and empty trailing text. last is not checked: if
            // last is below first, every column is stripped.
            if (group != null && row >= 0 && row < group.Count && first >= 0)
            {
                rowNode = group.Members[row];
                ValidateNodes(rowNode);
                XmlNode rowXml = rowNode.XmlNode;
                if (rowXml != null)
                {
                    // ImportNode(…, true) makes a deep copy owned by the root document, so
                    // stripping columns never changes the live row XML.
                    XmlNode copy = document.ImportNode(rowXml, true);
                    int columnCount = group.ColumnCount;
                    for (int column = 0;column < columnCount;column++)
                    {
                        // Columns outside the range are removed from the copy. For example, with 4
                        // columns, first 1 and last 2, columns 0 and 3 are stripped.
                        if (column < first || column > last)
                        {
                            XmlTreeNode columnNode = group.GetColumnNode(column);
                            string columnName = group.GetColumnName(column);
                            // Attribute column nodes are removed from the copy as attributes; all
                            // other columns are removed as child nodes with that name.
                            if(columnNode.IsAttribute)
                            {
                                if (copy.Attributes != null)
                                {
                                    XmlAttribute attribute = copy.Attributes[columnName];
                                    if (attribute != null)
                                    {
                                        copy.Attributes.Remove(attribute);
                                    }
                                }
                            }
                            else
                            {
                                // pendingWhitespace is the last whitespace node seen since the
                                // previous removal. When a matching child is removed, that
                                // whitespace goes with it.
                                XmlNode pendingWhitespace = null;List<XmlNode> toRemove = new List<XmlNode>();
                                bool isText = false;
                                // The text column is matched by the XmlNode name of text nodes.
                                // Whitespace-only text is not treated as that column, because it
                                // is caught by the whitespace branch first.
                                if(columnName == "<Text>")
                                {
                                    columnName = "#text";isText = true;
                                }
                                // Matches are collected first and removed afterwards, because
                                // removing children while enumerating ChildNodes would disturb the
                                // enumeration.
                                foreach(XmlNode child in copy.ChildNodes)
                                {
                                    if(UiHelper.IsWhitespace(child))
                                    {
                                        pendingWhitespace = child;
                                    }
                                    else if(child.Name != null && child.Name == columnName)
                                    {
                                        if(pendingWhitespace != null && !isText)
                                        {
                                            toRemove.Add(pendingWhitespace);
                                        }
                                        toRemove.Add(child);
                                        pendingWhitespace = null;
                                    }
                                }
                                foreach(XmlNode node in toRemove)
                                {
                                    copy.RemoveChild(node);
                                }
                            }
                        }
                    }
                    // The row's leading whitespace is taken from the live XML, because the copy
                    // has no siblings.
                    XmlNode previousXml=rowNode.PrecedingXmlNode;
                    if(previousXml != null && UiHelper.IsWhitespace(previousXml))
                    {
                        markup += previousXml.OuterXml;
                    }
                    markup += copy.OuterXml;
                    // Trailing whitespace is returned as OuterXml rather than appended. This lets
                    // a caller that renders several rows in turn decide where it goes.
                    XmlNode nextXml=rowXml.NextSibling;
                    if(nextXml != null && UiHelper.IsWhitespace(nextXml))
                    {
                        trailing = nextXml.OuterXml;
                    }
                    // The value-restoring calls run on both the live row XML and the finished
                    // markup, using the editor's Scheme.
                    RestoreNodeValues(rowXml, Scheme,true);
                }
            }
            trailingText = trailing;
            RestoreValue(ref markup, Scheme);
            return markup;
        }
        /// <summary>
        /// Appends the markup for node, or for the range it starts, to output. It returns the row
        /// and column just past what was rendered, plus trailing whitespace text. IsComplete is
        /// true when a whole node or group was rendered, and false for a single layout row.
        /// </summary>
        private PendingSpan RenderCellRange(XmlTreeNode node, StringBuilder output)
        {
            XmlNode xmlNode;
            NodeGroup group = null;
            XmlTreeNode current, cell;
            string markup;
            string trailingText = "";
            int row, column;
            // A null node yields a span at -1,-1 and appends nothing.
            PendingSpan span = new PendingSpan(-1, -1);
            if (node == null)
            {
                return span;
            }
            row = node.Row;
            column = node.Column;
            current = selection.CurrentNode;group=selection.ActiveGroup;XmlTreeNode groupHeader = null;
            if(group != null)
            {
                groupHeader = group.Header;
            }
            if(current != null && groupHeader != current)
            {
                // This path is taken when there is a current node that is not the active group's
                // header, and that node is either outside any group or larger than the visible
                // area in rows or columns.
                if(current.RowSpan > selection.VisibleEndRow - selection.VisibleStartRow || current.ColumnSpan > selection.VisibleEndColumn - selection.VisibleStartColumn || !current.IsInGroup)
                {
                    // Pending changes are applied first unless the node is the last in the
                    // document, is visited and is unmodified, so the XML read below is current.
                    if (!node.IsLastInDocument || !node.IsVisited || node.IsModified)
                    {
                        ApplyNodeChanges(node);
                    }
                    if(node.IsInGroup)
                    {
                        NodeGroup cellGroup = node.Group;
                        int rowCount = cellGroup.Count;
                        int columnCount = cellGroup.ColumnCount;
                        for (int rowIndex = 0;rowIndex < rowCount;rowIndex++)
                        {
                            // Every row of the node's group is rendered with all of its columns.
                            // Only the last row's trailing text survives the loop.
                            markup = RenderRowMarkup(cellGroup, rowIndex, 0, columnCount - 1, out trailingText);
                            output.Append(markup);
                        }
                        // The position lands just past the group header's span.
                        row = cellGroup.Header.Row + cellGroup.Header.RowSpan;
                        column = cellGroup.Header.Column + cellGroup.Header.ColumnSpan;
                    }
                    else
                    {
                        ValidateNodes(node);
                        xmlNode = node.XmlNode;
                        if (xmlNode != null)
                        {
                            XmlNode previousXml = node.PrecedingXmlNode;
                            if (previousXml != null && UiHelper.IsWhitespace(previousXml))
                            {
                                output.Append(previousXml.OuterXml);
                            }
                            // An attribute cell is rendered through a copy of its nearest
                            // non-attribute ancestor, looking at most two levels up. Children
                            // that are not selected are stripped from that copy.
                            if (node.IsAttribute)
                            {
                                XmlTreeNode parentNode = node.Parent;
                                if (parentNode.IsAttribute)
                                {
                                    parentNode = parentNode.Parent;
                                }
                                if (parentNode != null)
                                {
                                    XmlNode copyXml = UiHelper.CopyNode(parentNode.XmlNode);
                                    XmlTreeNode copyNode = parentNode.AppendNodeCopy(copyXml);
                                    // lastGroupId is the GroupId of the last selected child.
                                    // Unselected children of that same group are kept, so a group
                                    // row is cut only before its first selected child.
                                    int lastGroupId = -1;
                                    foreach (XmlTreeNode child in copyNode.ChildrenOrEmpty)
                                    {
                                        if (child.IsAttribute)
                                        {
                                            XmlTreeNode target = child;
                                            // An attribute entry with no row of its own is checked
                                            // through its first child's cell.
                                            if (child.Row < 0 && !child.IsTextNode && child.ChildCount > 0)
                                            {
                                                target = child.Children[0];
                                            }
                                            if (!selection.IsCellSelected(target.Row, target.Column))
                                            {
                                                copyXml.Attributes.RemoveNamedItem(child.Name);
                                            }
                                        }
                                        else if (!selection.IsCellSelected(child.Row, child.Column) && child.XmlNode != null)
                                        {
                                            // An unselected element is removed, along with its
                                            // preceding whitespace, unless a selected child of the
                                            // same group came before it.
                                            if (child.GroupId != lastGroupId || lastGroupId < 0)
                                            {
                                                copyXml.RemoveChild(child.XmlNode);
                                                if (UiHelper.IsWhitespace(child.PrecedingXmlNode))
                                                {
                                                    copyXml.RemoveChild(child.PrecedingXmlNode);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            lastGroupId = child.GroupId;
                                        }
                                    }
                                    markup = copyXml.OuterXml;
                                    RestoreValue(ref markup, Scheme);
                                    output.Append(markup);
                                    // The position below is measured from the ancestor that was
                                    // rendered, not from the attribute cell.
                                    node = parentNode;
                                }
                            }
                            else
                            {
                                markup = xmlNode.OuterXml;
                                RestoreValue(ref markup, Scheme);
                                output.Append(markup);
                            }
                            // Unlike RenderRowMarkup, this path returns the whitespace's Value
                            // rather than its OuterXml. The sibling is read from the cell's own
                            // XML node even when an ancestor was rendered.
                            XmlNode nextXml = xmlNode.NextSibling;
                            if (nextXml != null && UiHelper.IsWhitespace(nextXml))
                            {
                                trailingText = nextXml.Value;
                            }
                            row += node.RowSpan;
                            column += node.ColumnSpan;
                            // An element with no column span that holds a single text-like child
                            // also covers that child's columns. For example, a child span of 2
                            // adds 3 columns.
                            if (node.ColumnSpan == 0 && !node.IsTextNode && node.ChildCount > 0 && node.HasSingleTextLikeChild)
                            {
                                column += node.Children[0].ColumnSpan + 1;
                            }
                            RestoreNodeValues(xmlNode, Scheme,true);
                        }
                    }
                    // ColumnName starts as ">Column<" and is replaced by the source node's name
                    // when that node has a source index. A text column takes its parent's name and
                    // clears ChildName.
                    if (current.SourceIndex < 0 || current.RowSpan > selection.VisibleEndRow - selection.VisibleStartRow || current.ColumnSpan > selection.VisibleEndColumn - selection.VisibleStartColumn)
                    {
                        span.ColumnName = ">Column<";
                        cell = current.SourceNode;
                        if (cell != null && cell.SourceIndex >= 0)
                        {
                            if (cell.Name == "<Text>")
                            {
                                span.ColumnName = cell.Parent.Name;span.ChildName = "";
                            }
                            else
                            {
                                span.ColumnName = cell.Name;
                            }
                        }
                    }
                    span.IsComplete = true;
                    span.Row = row;
                    span.Column = column;
                    span.TrailingText = trailingText;
                    return span;
                }
            }
            // When node is the current node and lies in a group, the whole group is rendered. The
            // position lands after the header, as in the first path.
            if (node == selection.CurrentNode && node.IsInGroup)
            {
                group = node.Group;
                int rowCount = group.Count;
                int columnCount = group.ColumnCount;
                for (int rowIndex = 0;rowIndex < rowCount;rowIndex++)
                {
                    markup = RenderRowMarkup(group, rowIndex, 0, columnCount - 1, out trailingText);
                    output.Append(markup);
                }
                row = group.Header.Row + group.Header.RowSpan;
                column = group.Header.Column + group.Header.ColumnSpan;
                if (current.SourceIndex < 0)
                {
                    span.ColumnName = ">Column<";
                    cell = node.SourceNode;
                    if (cell != null && cell.SourceIndex >= 0)
                    {
                        if (cell.Name == "<Text>")
                        {
                            span.ColumnName = cell.Parent.Name;
                            span.ChildName = "";
                        }
                        else
                        {
                            span.ColumnName = cell.Name;
                        }
                    }
                }
                span.IsComplete = true;
                span.Row = row;
                span.Column = column;
                span.TrailingText = trailingText;
                return span;
            }
            // Otherwise only the layout row of the active group that holds node is rendered,
            // starting at node's column. A text node counts as its parent's column.
            current = node;
            if(node.Parent != null && node.IsTextNode)
            {
                current = node.Parent;
            }
            if (group != null)
            {
                TextLayout layout = group.Header.LayoutSource;
                // The offset counts rows from two below the header row, and IndexOfLine maps it to
                // a layout row index.
                int offset = row - group.Header.Row - 2;
                int layoutRow = layout.IndexOfLine(offset);
                int firstColumn = current.SourceIndex;
                int lastColumn = group.ColumnCount - 1;
                // If the layout runs past the last visible column, the range is cut at the cell
                // shown in that column. A text cell counts as its parent's column.
                if(layout.HeaderNode.Column + layout.ColumnCount > selection.VisibleEndColumn)
                {
                    cell = selection.GetNode(row, selection.VisibleEndColumn);
                    if(cell.IsTextNode)
                    {
                        lastColumn = cell.Parent.SourceIndex;
                    }
                    else
                    {
                        lastColumn = cell.SourceIndex;
                    }
                }
                markup = RenderRowMarkup(group, layoutRow, firstColumn, lastColumn, out trailingText);
                if(markup.Length > 0)
                {
                    // The position advances across the rendered block. For example, with line
                    // height 3, widths 3,2,4 and columns 1..2 starting at column 10, row gains 2
                    // and column becomes 10+2+4-1=15.
                    if (layout.LineHeights[layoutRow] > 0)
                    {
                        row += layout.LineHeights[layoutRow] - 1;
                    }
                    for (int columnIndex = firstColumn;columnIndex <= lastColumn;columnIndex++)
                    {
                        column += layout.ColumnWidths[columnIndex];
                    }
                    if(firstColumn <= lastColumn)
                    {
                        column--;
                    }
                    output.Append(markup);
                }
            }
            // With no active group, nothing is appended and node's own row and column are
            // returned.
            span.IsComplete = false;
            span.Row = row;
            span.Column = column;
            span.TrailingText = trailingText;
            return span;
        }
        /// <summary>
        /// Steps from node by rowStep and columnStep until it reaches a cell that passes the
        /// acceptance test. A positive step jumps past the current cell's span, and a negative step
        /// moves by one.
        /// </summary>
        private XmlTreeNode FindAdjacentCell(XmlTreeNode node, int rowStep, int columnStep, bool respectGroups)
        {
            XmlTreeNode cell;int row,column,columnSpan,rowSpan;bool found = false;
            bool firstInGroup = node.IsFirstChildOfGroup;
            row = node.Row;column = node.Column;columnSpan = node.ColumnSpan;rowSpan = node.RowSpan;
            cell = node;
            do
            {
                if(rowStep > 0)
                {
                    // For example, a cell at row 4 spanning 2 extra rows moves on to row 7.
                    row += rowSpan + 1;
                }
                if(rowStep < 0)
                {
                    row--;
                }
                // Reaching a grid edge stops the search. It returns the last cell looked at, even
                // one that was not accepted, or node itself if no cell was looked up.
                if(row >= selection.RowCount)
                {
                    row = selection.RowCount - 1;
                    break;
                }
                if(row < 0)
                {
                    row = 0;
                    break;
                }
                if(columnStep > 0)
                {
                    column += columnSpan + 1;
                }
                if(columnStep < 0)
                {
                    column--;
                }
                if(column >= selection.ColumnCount)
                {
                    column = selection.ColumnCount - 1;
                    break;
                }
                if(column < 0)
                {
                    column = 0;
                    break;
                }
                cell = selection.GetNode(row,column);
                if(cell == null)
                {
                    // An empty position has zero span, so the next step moves by exactly one row
                    // or column.
                    columnSpan = 0;rowSpan = 0;
                }
                else
                {
                    columnSpan = cell.ColumnSpan;rowSpan = cell.RowSpan;
                    if (respectGroups)
                    {
                        // With respectGroups, a non-text cell is accepted when it is in a group or
                        // lacks a single text-like child. A text cell is never accepted on that
                        // test.
                        if(!cell.IsTextNode)
                        {
                            found = cell.IsInGroup | !cell.HasSingleTextLikeChild;
                        }
                        // From the first child of a group, a cell that is otherwise skipped is
                        // still accepted when it is the group's first column while moving left, or
                        // its last column while moving right.
                        if(firstInGroup & !found)
                        {
                            if(columnStep < 0 && cell.SourceIndex == 0)
                            {
                                found = true;
                            }
                            if(columnStep > 0 && cell.SourceIndex == node.Group.ColumnCount - 1)
                            {
                                found = true;
                            }
                        }
                    }
                    else
                    {
                        found = true;
                    }
                }
            }while(!found);
            if(cell == null)
            {
                cell = node;
            }
            return cell;
        }
        /// <summary>
        /// Computes the same end position that RenderCellRange returns, making the same path
        /// choices, but renders nothing and leaves the column names and trailing text unset.
        /// </summary>
        private PendingSpan ComputeCellPosition(XmlTreeNode node)
        {
            NodeGroup group = null;
            XmlTreeNode current, cell;
            int row, column;
            PendingSpan position;
            position = new PendingSpan(-1, -1);
            if (node == null)
            {
                return position;
            }
            row = node.Row;
            column = node.Column;
            current = selection.CurrentNode;
            group = selection.ActiveGroup;
            XmlTreeNode groupHeader = null;
            if (group != null)
            {
                groupHeader = group.Header;
            }
            if(current != null && groupHeader != current)
            {
                if(current.RowSpan > selection.VisibleEndRow - selection.VisibleStartRow || current.ColumnSpan > selection.VisibleEndColumn - selection.VisibleStartColumn || !current.IsInGroup)
                {
                    // A node in a group lands just past its group header's span.
                    if (node.IsInGroup)
                    {
                        XmlTreeNode header = node.Group.Header;
                        row = header.Row + header.RowSpan;
                        column = header.Column + header.ColumnSpan;
                    }
                    else
                    {
                        // An attribute cell is measured from its nearest non-attribute ancestor,
                        // looking at most two levels up, as when it is rendered.
                        if (node.IsAttribute)
                        {
                            XmlTreeNode parentNode = node.Parent;
                            if (parentNode.IsAttribute)
                            {
                                parentNode = parentNode.Parent;
                            }
                            if (parentNode != null)
                            {
                                node = parentNode;
                            }
                        }
                        row += node.RowSpan;
                        column += node.ColumnSpan;
                        if (node.ColumnSpan == 0 && !node.IsTextNode && node.ChildCount > 0 && node.HasSingleTextLikeChild)
                        {
                            column += node.Children[0].ColumnSpan + 1;
                        }
                    }
                    position.Row = row;
                    position.Column = column;
                    return position;
                }
            }
            // When node is the current node and lies in a group, the position lands just past the
            // group header.
            if(node == selection.CurrentNode && node.IsInGroup)
            {
                group = node.Group;
                XmlTreeNode anchor = group.Header;
                row = anchor.Row + anchor.RowSpan;
                column = anchor.Column + anchor.ColumnSpan;
                position.Row = row;
                position.Column = column;
                return position;
            }
            current = node;
            if(node.Parent != null && node.IsTextNode)
            {
                current = node.Parent;
            }
            if(group != null)
            {
                TextLayout layout = group.Header.LayoutSource;
                int offset = row - group.Header.Row - 2;
                int layoutRow = layout.IndexOfLine(offset);
                int firstColumn = current.SourceIndex;
                int lastColumn = group.ColumnCount - 1;
                if(layout.HeaderNode.Column + layout.ColumnCount > selection.VisibleEndColumn)
                {
                    cell = selection.GetNode(row, selection.VisibleEndColumn);
                    if(cell.IsTextNode)
                    {
                        lastColumn = cell.Parent.SourceIndex;
                    }
                    else
                    {
                        lastColumn = cell.SourceIndex;
                    }
                }
                // A layout row beyond the layout's row count leaves the position at node's own
                // cell. This takes the place of RenderCellRange's check for empty markup.
                if(layoutRow < layout.RowCount)
                {
                    if (layout.LineHeights[layoutRow] > 0)
                    {
                        row += layout.LineHeights[layoutRow] - 1;
                    }
                    for (int columnIndex = firstColumn;columnIndex <= lastColumn;columnIndex++)
                    {
                        column += layout.ColumnWidths[columnIndex];
                    }
                    if(firstColumn <= lastColumn)
                    {
                        column--;
                    }
                }
            }
            position.Row = row;
            position.Column = column;
            return position;
        }
        /// <summary>
        /// Recursively pairs each node that has a link in state with its linked node. nodeFirst
        /// decides which list receives node and which receives the link. expansionChanged is set
        /// when any pair differs in collapsed state.
        /// </summary>
        private void CollectVisibleNodes(FlowState state, XmlTreeNode node, bool nodeFirst, bool visibleOnly, ref List<XmlTreeNode> firstNodes, ref List< XmlTreeNode> secondNodes, ref bool expansionChanged)
        {
            XmlTreeNode linked;
            int lastVisibleRow = 0;
            if(node == null)
            {
                return;
            }
            if (visibleOnly)
            {
                // The last visible row is the row offset plus the grid's displayed row count,
                // partial rows included.
                lastVisibleRow = RowOffset + Grid.DisplayedRowCount(true);
            }
            if (state.IsDefined<XmlTreeNode>(node))
            {
                linked = state.GetLink<XmlTreeNode>(node);
                if(nodeFirst)
                {
                    firstNodes.Add(node);
                    secondNodes.Add(linked);
                }
                else
                {
                    secondNodes.Add(node);
                    firstNodes.Add(linked);
                }
                if(linked.IsCollapsed != node.IsCollapsed)
                {
                    expansionChanged = true;
                }
            }
            bool descend;
            // The first child of a group follows its group header's required flag rather than its
            // own.
            if (node.IsInGroup && node.IsFirstChildOfGroup)
            {
                descend = state.IsRequired<XmlTreeNode>(node.Group.Header);
            }
            else
            {
                descend = state.IsRequired<XmlTreeNode>(node);
            }
            // In visible-only mode, collapsed nodes are not descended into, nor are nodes whose
            // first row lies below the last visible row.
            if (visibleOnly)
            {
                if (node.IsCollapsed)
                {
                    descend = false;
                }
                else
                {
                    XmlTreeNode firstRow = node;
                    // Nodes with no row of their own are followed down through their first
                    // children until one with a row, or one with no children, is found.
                    for (;firstRow != null && firstRow.Row < 0;firstRow = firstRow.ChildrenOrEmpty[0])
                    {
                        if (firstRow.ChildCount <= 0)
                        {
                            break;
                        }
                    }
                    if(firstRow.Row > lastVisibleRow)
                    {
                        descend = false;
                    }
                }
            }
            if(descend)
            {
                foreach (XmlTreeNode child in node.ChildrenOrEmpty)
                {
                    // Text children are paired in place and never recursed into. Every other child
                    // is walked recursively.
                    if (child.IsTextNode)
                    {
                        if (state.IsDefined<XmlTreeNode>(child))
                        {
                            linked = state.GetLink<XmlTreeNode>(child);
                            if (nodeFirst)
                            {
                                firstNodes.Add(child);
                                secondNodes.Add(linked);
                            }
                            else
                            {
                                secondNodes.Add(child);
                                firstNodes.Add(linked);
                            }
                            if (linked.IsCollapsed != child.IsCollapsed)
                            {
                                expansionChanged = true;
                            }
                        }
                    }
                    else
                    {
                        CollectVisibleNodes(state, child, nodeFirst, visibleOnly, ref firstNodes, ref secondNodes, ref expansionChanged);
                    }
                }
            }
        }
    }
}
