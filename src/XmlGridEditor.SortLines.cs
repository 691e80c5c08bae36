/*
 * Reorders the child lines of a table group in the XML document behind the grid, and finds lines
 * that repeat. MoveLines and SortLines wrap their core methods in a wait cursor and an edit save
 * and close. Each core turns the selection into a list of old child indices, one for each new
 * position, and passes it to ApplyPermutation. On success it resets group.Members, rebuilds the
 * grid and selects the moved lines again. BuildLineOrder hashes each line through ComputeNodeHash
 * and AppendHashText to group equal lines, and CountDuplicateLines reports the count. RebuildNodes
 * splices rebuilt or copied nodes into a shallow clone of each parent element and swaps that clone
 * into the document.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Numerics;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Linq;

namespace XmlEditor
{
	public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Sort nodes by order list given
        /// </summary>
        /// <param name="nodes">List of nodes to sort in order</param>
        /// <param name="changed">True if reorder occurred, otherwise False</param>
        private void RebuildNodes(List<XmlTreeNode> nodes, bool useSecond, ref bool changed)
        {
            // Index-aligned with nodes, holding each XmlNode as it was on entry, so the splice can
            // set lastSource from the original node rather than reading the tree node again.
            List<XmlNode> originalNodes = new List<XmlNode>();
            // Built again for each parent, mapping that parent's child XmlNodes to their tree
            // nodes, so copied siblings can be tied back to the tree.
            Dictionary<XmlNode, XmlTreeNode> nodeMap = new Dictionary<XmlNode, XmlTreeNode>();

            string firstText, secondText;
            List<KeyValuePair<int, string>> firstChoices, secondChoices;
            List<XmlNode> rebuilt = new List<XmlNode>();
            // Carries the choice context from one list entry to the next, so consecutive same-kind
            // siblings share one context.
            ParticleInfo particle = null;
            XmlNode lastSource = null;

            int count = nodes.Count;
            bool anyRebuilt = false;
            XmlTreeNode previous = null;
            int index;

            for (index = 0; index < count; index++)
            {
                XmlTreeNode node = nodes[index];
                originalNodes.Add(node.XmlNode);
                // For entries a1, a2, b, where b is another kind, a2 reuses the context built for
                // a1 and b starts from null; an entry that does not directly follow the previous
                // list entry also starts from null.
                if (!node.IsSameKind(previous) || node.PreviousNode != previous)
                {
                    particle = null;
                }
                particle = BuildChoiceContext(node, particle, out firstText, out secondText, out firstChoices, out secondChoices);
                XmlNode newNode = null;
                // A rebuilt node whose parent is rootNode or null does not count toward
                // anyRebuilt.
                bool isTopLevel = node.Parent == rootNode || node.Parent == null;
                // A rebuild is tried only when the context names at least one choice, and only
                // with the list whose matching text is non-empty; otherwise newNode stays null.
                if (particle.NameCount > 0)
                {
                    if (useSecond && secondText.Length > 0)
                    {
                        newNode = RebuildChildren(node, secondChoices, isTopLevel, ref changed);
                    }
                    if (!useSecond && firstText.Length > 0)
                    {
                        newNode = RebuildChildren(node, firstChoices, isTopLevel, ref changed);
                    }
                }
                // rebuilt stays index-aligned with nodes; null means the original node is copied
                // unchanged during the splice.
                rebuilt.Add(newNode);
                // Only a rebuild below the top level starts the splice phase.
                anyRebuilt |= newNode != null && !isTopLevel;
                previous = node;
            }
            if (!anyRebuilt)
            {
                // With nothing rebuilt below the top level, the document is left as is and changed
                // keeps whatever RebuildChildren set.
                return;
            }
            if (count > 0)
            {
                changed = true;
            }
            // position is also advanced by the inner item loop, so each pass moves past one whole
            // run of entries sharing a parent, or past a single entry with no parent.
            for (int position = 0; position < count;)
            {
                XmlTreeNode parent = nodes[position].Parent;
                int first = position;
                int end = count;
                if (parent != null)
                {
                    int childCount = parent.ChildCount;
                    // Children below AttributeCount are left out of nodeMap; only the later
                    // children are mapped.
                    int firstChild = parent.AttributeCount;
                    int next;
                    // Finds the end of the run of entries with the same parent; for parents P, P,
                    // Q the first run is entries 0 and 1, and the next pass starts at 2 with Q.
                    for (next = position + 1; next < count; next++)
                    {
                        if (nodes[next].Parent != parent)
                        {
                            end = next;
                            break;
                        }
                    }
                    // A shallow clone keeps the parent element without its children, so the child
                    // list can be rebuilt in order.
                    XmlNode newParent = parent.XmlNode.CloneNode(false);
                    // The map is cleared before refilling, because Add throws on a key already
                    // present.
                    nodeMap.Clear();
                    for (int child = firstChild; child < childCount; child++)
                    {
                        XmlTreeNode childNode = parent.Children[child];
                        if (childNode.XmlNode != null)
                        {
                            nodeMap.Add(childNode.XmlNode, childNode);
                        }
                    }
                    // Copying of the leading siblings stops at the whitespace just before the
                    // first run entry when there is one, so that whitespace is re-added with the
                    // entry itself; otherwise it stops at the entry's own node.
                    XmlNode stopAt = nodes[first].PrecedingXmlNode;
                    if (!UiHelper.IsWhitespace(stopAt))
                    {
                        stopAt = nodes[first].XmlNode;
                    }
                    XmlNode lastAdded = null;
                    bool lastWasWhitespace = false;
                    // Copies the parent's original children, in document order, that come before
                    // the run.
                    foreach (XmlNode source in parent.XmlNode)
                    {
                        if (source == stopAt)
                        {
                            break;
                        }

                        bool isWhitespace = UiHelper.IsWhitespace(source);
                        // Consecutive whitespace nodes collapse to the first one, so two adjacent
                        // blank text nodes yield one copy.
                        if (isWhitespace && lastWasWhitespace) { continue; }
                        lastWasWhitespace = isWhitespace;
                        // Remembers the last original node placed, so the trailing copy can resume
                        // just after it.
                        lastSource = source;
                        XmlNode copy = UiHelper.CopyNode(source);
                        newParent.AppendChild(copy);
                        // A non-whitespace sibling must be present in nodeMap, since the indexer
                        // throws KeyNotFoundException for a missing key; its tree node is then
                        // given the copy and the node placed before it.
                        if (!isWhitespace)
                        {
                            XmlTreeNode mapped = nodeMap[source];
                            mapped.UpdateNodeText(copy, lastAdded);
                        }
                        lastAdded = copy;
                    }
                    // Each run entry is placed in list order, preceded by a clone of its preceding
                    // whitespace; position advances with item so the outer loop resumes after the
                    // run.
                    for (int item = first; item < end; item++, ++position)
                    {
                        bool appended = false;
                        XmlTreeNode current = nodes[item];
                        XmlNode replacement = rebuilt[item];
                        // A rebuilt node is appended directly, not copied, and becomes the tree
                        // node's new XmlNode together with the node placed before it.
                        if (replacement != null)
                        {
                            if (UiHelper.IsWhitespace(current.PrecedingXmlNode))
                            {
                                lastAdded = current.PrecedingXmlNode.Clone();
                                newParent.AppendChild(lastAdded);
                            }
                            newParent.AppendChild(replacement);
                            current.UpdateNodeText(replacement, lastAdded);
                            lastAdded = replacement;
                            appended = true;
                            lastSource = originalNodes[item];
                        }
                        // Without a rebuild, an entry with an XmlNode gets a copy of it; an entry
                        // with no XmlNode contributes only its preceding whitespace, if any.
                        if (!appended)
                        {
                            if (current.XmlNode != null)
                            {
                                if (UiHelper.IsWhitespace(current.PrecedingXmlNode))
                                {
                                    lastAdded = current.PrecedingXmlNode.Clone();
                                    newParent.AppendChild(lastAdded);
                                }
                                XmlNode copy = UiHelper.CopyNode(current.XmlNode);
                                newParent.AppendChild(copy);
                                current.UpdateNodeText(copy, lastAdded);
                                lastAdded = copy;
                                lastSource = originalNodes[item];
                            }
                            else if (UiHelper.IsWhitespace(current.PrecedingXmlNode))
                            {
                                lastAdded = current.PrecedingXmlNode.Clone();
                                newParent.AppendChild(lastAdded);
                            }
                        }
                    }
                    // The trailing copy resumes after the last original node placed. Whitespace is
                    // collapsed against lastAdded, so blank text already appended with an entry is
                    // not doubled.
                    XmlNode sibling = lastSource.NextSibling;
                    lastWasWhitespace = UiHelper.IsWhitespace(lastAdded);
                    while (sibling != null)
                    {
                        bool isWhitespace = UiHelper.IsWhitespace(sibling);
                        if (isWhitespace && lastWasWhitespace)
                        {
                            sibling = sibling.NextSibling;
                            continue;
                        }
                        lastWasWhitespace = isWhitespace;
                        XmlNode copy = UiHelper.CopyNode(sibling);
                        newParent.AppendChild(copy);
                        if (!isWhitespace)
                        {
                            XmlTreeNode mapped = nodeMap[sibling];
                            mapped.UpdateNodeText(copy, lastAdded);
                        }
                        lastAdded = copy;

                        sibling = sibling.NextSibling;
                    }
                    // Whitespace that closed the original child list is kept when the rebuilt list
                    // does not already end with whitespace.
                    if (!UiHelper.IsWhitespace(newParent.LastChild) && UiHelper.IsWhitespace(parent.XmlNode.LastChild))
                    {
                        newParent.AppendChild(parent.XmlNode.LastChild.Clone());
                    }
                    // Falls back to OwnerDocument when the parent's XmlNode has no ParentNode.
                    XmlNode container = parent.XmlNode.ParentNode;
                    if (container == null)
                    {
                        container = parent.XmlNode.OwnerDocument;
                    }
                    // The rebuilt element takes the old one's place in the document, and
                    // SetNodeRecursive then points the tree node and its subtree at it.
                    container.ReplaceChild(newParent, parent.XmlNode);
                    parent.SetNodeRecursive(newParent);
                }
                else
                {
                    position++;
                }
            }
        }
        /// <summary>
        /// Returns whether MoveLinesCore handled the request; the editor is closed and the cursor
        /// restored whatever the result.
        /// </summary>
        internal bool MoveLines(int offset)
        {
            Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
            SaveEditPosition();
            // Drawing stays suspended across the core call and CloseEditor, and is resumed only
            // after both.
            UiHelper.SuspendDrawing(Grid);
            bool moved = MoveLinesCore(offset);
            CloseEditor(false);
            UiHelper.ResumeDrawing(Grid);
            UiHelper.SetCursor(cursor);
            return moved;
        }

        private bool MoveLinesCore(int offset)
        {
            bool handled = false;
            // The action is recorded before any check, so it is recorded even when the move is
            // then refused.
            Context.Dispatcher.RecordAction(this, EditCommand.MoveLines,
                                               new object[] { offset });
            if (!CanEditCurrent()) { return handled; }
            if (IsEmbedded) { return handled; }
            // A move needs a selection with a valid start row and column.
            if (selection.StartRow >= 0 && selection.StartColumn >= 0)
            {
                XmlTreeNode current = selection.GetNode(selection.StartRow,
                                                       selection.StartColumn);
                // applying blocks a nested move while one is in progress; collapsed groups and
                // nodes outside a group are ignored. From here on the method reports handled even
                // if the offset is clamped to zero.
                if (current != null && current.IsInGroup && !current.IsCollapsed && !applying)
                {
                    handled = true;
                    NodeGroup group = current.Group;
                    int kind = group.Header.GroupId;
                    List<XmlTreeNode> reordered = new List<XmlTreeNode>();
                    applying = true;
                    // Selection rows are made relative to two rows below the group header, then
                    // mapped to line indices within the group by the layout.
                    int firstLine = current.LayoutSource.IndexOfLine(selection.StartRow - group.Header.Row - 2);
                    int lastLine = current.LayoutSource.IndexOfLine(selection.EndRow - group.Header.Row - 2);
                    if (firstLine + offset < 0)
                    {
                        offset = -firstLine;
                    }
                    if (lastLine + offset >= group.Count)
                    {
                        offset = group.Count - 1 - lastLine;
                    }
                    int rangeStart = firstLine + offset;
                    int rangeEnd = lastLine + offset;
                    if (offset < 0)
                    {
                        rangeEnd = lastLine;
                    }
                    if (offset > 0)
                    {
                        rangeStart = firstLine;
                    }
                    int lineCount = lastLine - firstLine + 1;
                    // Line indices are turned into child indices within the parent, since the
                    // permutation works on all of the parent's children.
                    int firstIndex = group.Members[firstLine].IndexInParent;
                    int lastIndex = group.Members[lastLine].IndexInParent;
                    int rangeStartIndex = group.Members[rangeStart].IndexInParent;
                    int rangeEndIndex = group.Members[rangeEnd].IndexInParent;
                    if (offset != 0)
                    {
                        XmlTreeNode parent = group.Header.Parent;
                        List<int> order = new List<int>();
                        NavigateImmediate(false, true);
                        int[] segmentStarts = new int[] { 0, lastIndex + 1, firstIndex, rangeStartIndex, rangeEndIndex + 1 };
                        int[] segmentEnds = new int[] { rangeStartIndex - 1, rangeEndIndex, lastIndex, firstIndex - 1, parent.ChildCount - 1 };
                        for (int segment = 0; segment <= 4; segment++)
                        {
                            for (int child = segmentStarts[segment]; child <= segmentEnds[segment]; child++)
                            {
                                XmlTreeNode node = parent.Children[child];
                                // order lists old IndexInParent values by new position, the form
                                // that ApplyPermutation takes.
                                order.Add(node.IndexInParent);
                                // Group members are collected in their new order so they can
                                // become group.Members.
                                if (node.GroupId == kind)
                                {
                                    reordered.Add(node);
                                }
                            }
                        }
                        int column = current.Column;
                        // The group, the grid and the selection are updated only when
                        // ApplyPermutation reports success.
                        if (ApplyPermutation(parent, order))
                        {
                            group.Members = reordered;
                            IsModified = true;
                            ReplaceRootNode(parent, false);
                            RebuildGrid(false, false);
                            // rangeStart becomes the new line of the first selected line. top and
                            // bottom are its layout offsets, and ShowCell uses them to cover all
                            // moved lines with a height of bottom - top - 1.
                            rangeStart = firstLine + offset;
                            TextLayout layout = group.Header.LayoutSource;
                            int top = layout.GetTop(rangeStart);
                            int bottom = layout.GetTop(rangeStart + lineCount - 1) +
                                layout.LineHeights[rangeStart + lineCount - 1];
                            ShowCell(group, group.Header.Row + top + 2, column, bottom - top - 1, current.ColumnSpan, false);
                            ScrollToCell(selection.StartRow, selection.StartColumn,
                                selection.EndRow - selection.StartRow,
                                selection.EndColumn - selection.StartColumn);
                            RefreshCell();
                            RefreshSelection();
                            EndEdit();
                        }
                    }
                    // applying is cleared whether or not the permutation was applied.
                    applying = false;
                }
            }
            return handled;
        }
        /// <summary>
        /// Unlike MoveLines, this wrapper does not suspend drawing; SortLinesCore does that itself
        /// around the grid rebuild.
        /// </summary>
        internal bool SortLines(int sortMode)
        {
            Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
            SaveEditPosition();
            bool sorted = SortLinesCore(sortMode);
            CloseEditor(false);
            UiHelper.SetCursor(cursor);
            return sorted;
        }

        private bool SortLinesCore(int sortMode)
        {
            bool sorted = false;
            // The sort mode is recorded as the action's argument before any check.
            Context.Dispatcher.RecordAction(this, EditCommand.AddKeyLine,
                                               new object[] { sortMode });
            if (selection.StartRow >= 0 && selection.EndRow >= 0)
            {
                XmlTreeNode current = selection.GetNode(selection.StartRow,
                                                       selection.StartColumn);
                // Sorting needs the selection to start on the first child of a group and to span
                // exactly that cell's ColumnSpan columns, such as columns 3 to 4 for a span of 1.
                if (current != null && current.IsFirstChildOfGroup &&
                    Math.Abs(selection.StartColumn - selection.EndColumn)
                        == current.ColumnSpan)
                {
                    bool compact = selection.IsCompactView();
                    NodeGroup group = current.Group;
                    int kind = group.Header.GroupId;
                    XmlTreeNode node, valueNode;
                    List<XmlTreeNode> sortedNodes = new List<XmlTreeNode>();
                    string key;
                    // sortMode 1 and -1 sort by text, 2 and -2 by number, with the sign choosing
                    // ascending or descending; the numeric flag is passed to each SortableMatch.
                    bool numeric = sortMode == 2 || sortMode == -2;
                    int firstLine = 0;
                    int lastLine = group.Count - 1;
                    // sourceIndex names the column to sort by; FindChildByValue finds each line's
                    // cell for that column.
                    int sourceIndex = current.SourceIndex;
                    int firstIndex = group.Members[firstLine].IndexInParent;
                    int lastIndex = group.Members[lastLine].IndexInParent;
                    XmlTreeNode parent = group.Header.Parent;
                    List<int> order = new List<int>();
                    List<SortableMatch> matches = new List<SortableMatch>();
                    NavigateImmediate(false, true);
                    // In compact view the key is the name of the first child of the line's cell,
                    // or empty when the cell is missing or empty.
                    if (compact)
                    {
                        for (int child = firstIndex; child <= lastIndex; child++)
                        {
                            node = parent.Children[child];
                            if (node.GroupId == kind)
                            {
                                key = "";
                                valueNode = node.FindChildByValue(sourceIndex);
                                if (valueNode != null && valueNode.ChildCount > 0)
                                {
                                    key = valueNode.Children[0].Name;
                                }
                                matches.Add(new SortableMatch(node.IndexInParent, key, node, numeric));
                            }
                        }
                    }
                    else
                    {
                        for (int child = firstIndex; child <= lastIndex; child++)
                        {
                            node = parent.Children[child];
                            if (node.GroupId == kind)
                            {
                                key = "";
                                string attributeName = "";
                                string attributeValue = "";
                                valueNode = node.FindChildByValue(sourceIndex);
                                if (valueNode != null && valueNode.ChildCount > 0)
                                {
                                    // In full view the key is the cell's Label. The first non-text
                                    // child of the cell adds a secondary name, and the name of
                                    // that child's first child adds a value.
                                    key = valueNode.Label();
                                    foreach (XmlTreeNode item in valueNode.ChildrenOrEmpty)
                                    {
                                        if (!item.IsTextNode)
                                        {
                                            // An attribute item gets an "@" prefix, so it sorts
                                            // apart from a non-attribute item of the same name.
                                            attributeName = (item.IsAttribute ? "@" : "") + item.Name;
                                            // An item with no children leaves attributeValue
                                            // empty.
                                            if (item.ChildCount <= 0)
                                            {
                                                break;
                                            }
                                            attributeValue = item.Children[0].Name;
                                            break;
                                        }
                                    }
                                }
                                matches.Add(new SortableMatch(node.IndexInParent, key, node, attributeName, attributeValue, numeric));
                            }
                        }
                    }
                    // Each comparer ends on the original Index, because List.Sort is not stable;
                    // lines with equal keys therefore keep their order. Any other sortMode leaves
                    // matches unsorted and sorted false.
                    switch (sortMode)
                    {
                        case 1:
                            sorted = true;
                            if (compact)
                            {
                                matches.Sort(delegate(SortableMatch x, SortableMatch y)
                                {
                                    int result = String.Compare(x.Text, y.Text, StringComparison.InvariantCulture);
                                    if (result == 0)
                                    {
                                        result = x.Index.CompareTo(y.Index);
                                    }
                                    return result;
                                });
                            }
                            else
                            {
                                matches.Sort(delegate(SortableMatch x, SortableMatch y)
                                {
                                    // Full-view ascending order compares the attribute name, then
                                    // the attribute value, then the text key, then the index.
                                    int result = String.Compare(x.AttributeName, y.AttributeName, StringComparison.InvariantCulture);
                                    if (result == 0)
                                    {
                                        result = String.Compare(x.AttributeValue, y.AttributeValue, StringComparison.InvariantCulture);
                                        if (result == 0)
                                        {
                                            result = String.Compare(x.Text, y.Text, StringComparison.InvariantCulture);
                                            if (result == 0)
                                            {
                                                result = x.Index.CompareTo(y.Index);
                                            }
                                        }
                                    }
                                    return result;
                                });
                            }
                            break;
                        case -1:
                            sorted = true;
                            if (compact)
                            {
                                matches.Sort(delegate(SortableMatch x, SortableMatch y)
                                {
                                    // Descending order negates each key comparison but not the
                                    // index tie-break, so equal keys still keep their original
                                    // order.
                                    int result = -String.Compare(x.Text, y.Text, StringComparison.InvariantCulture);
                                    if (result == 0)
                                    {
                                        result = x.Index.CompareTo(y.Index);
                                    }
                                    return result;
                                });
                            }
                            else
                            {
                                matches.Sort(delegate(SortableMatch x, SortableMatch y)
                                {
                                    int result = -String.Compare(x.AttributeName, y.AttributeName, StringComparison.InvariantCulture);
                                    if (result == 0)
                                    {
                                        result = -String.Compare(x.AttributeValue, y.AttributeValue, StringComparison.InvariantCulture);
                                        if (result == 0)
                                        {
                                            result = -String.Compare(x.Text, y.Text, StringComparison.InvariantCulture);
                                            if (result == 0)
                                            {
                                                result = x.Index.CompareTo(y.Index);
                                            }
                                        }
                                    }
                                    return result;
                                });
                            }
                            break;
                        case 2:
                            sorted = true;
                            if (compact)
                            {
                                matches.Sort(delegate(SortableMatch x, SortableMatch y)
                                {
                                    int result = x.NumericValue.CompareTo(y.NumericValue);
                                    if (result == 0)
                                    {
                                        result = x.Index.CompareTo(y.Index);
                                    }
                                    return result;
                                });
                            }
                            else
                            {
                                // The numeric full-view order compares attribute names with the
                                // invariant culture but attribute values with string.CompareTo,
                                // before comparing NumericValue.
                                matches.Sort(delegate(SortableMatch x, SortableMatch y)
                                {
                                    int result = String.Compare(x.AttributeName, y.AttributeName, StringComparison.InvariantCulture);
                                    if (result == 0)
                                    {
                                        result = x.AttributeValue.CompareTo(y.AttributeValue);
                                        if (result == 0)
                                        {
                                            result = x.NumericValue.CompareTo(y.NumericValue);
                                            if (result == 0)
                                            {
                                                result = x.Index.CompareTo(y.Index);
                                            }
                                        }
                                    }
                                    return result;
                                });
                            }
                            break;
                        case -2:
                            sorted = true;
                            if (compact)
                            {
                                matches.Sort(delegate(SortableMatch x, SortableMatch y)
                                {
                                    int result = -x.NumericValue.CompareTo(y.NumericValue);
                                    if (result == 0)
                                    {
                                        result = x.Index.CompareTo(y.Index);
                                    }
                                    return result;
                                });
                            }
                            else
                            {
                                matches.Sort(delegate(SortableMatch x, SortableMatch y)
                                {
                                    int result = -String.Compare(x.AttributeName, y.AttributeName, StringComparison.InvariantCulture);
                                    if (result == 0)
                                    {
                                        result = -x.AttributeValue.CompareTo(y.AttributeValue);
                                        if (result == 0)
                                        {
                                            result = -x.NumericValue.CompareTo(y.NumericValue);
                                            if (result == 0)
                                            {
                                                result = x.Index.CompareTo(y.Index);
                                            }
                                        }
                                    }
                                    return result;
                                });
                            }
                            break;
                    }

                    // Each child slot held by the group takes the next sorted match, and every
                    // other child keeps its index. For children A1, x, A2, A3 sorted to A3, A1,
                    // A2, the order is 3, 1, 0, 2.
                    for (int matchIndex = 0, childCount = parent.ChildCount, child = 0; child < childCount; child++)
                    {
                        node = parent.Children[child];
                        if (node.GroupId == kind)
                        {
                            order.Add(matches[matchIndex].Index);
                            sortedNodes.Add(matches[matchIndex].Node);
                            ++matchIndex;
                        }
                        else
                        {
                            order.Add(node.IndexInParent);
                        }
                    }
                    int column = current.Column;
                    // On success, the group, the modified flag, the tree root and the grid are all
                    // updated.
                    if (ApplyPermutation(parent, order))
                    {
                        group.Members = sortedNodes;
                        IsModified = true;
                        ReplaceRootNode(parent, false);
                        // Drawing is suspended from the grid rebuild through RefreshCell and
                        // resumed before RefreshSelection.
                        UiHelper.SuspendDrawing(Grid);
                        RebuildGrid(false, false);
                        TextLayout layout = group.Header.LayoutSource;
                        int top = layout.GetTop(0);
                        int bottom = layout.GetTop(lastLine) +
                            layout.LineHeights[lastLine];
                        ShowCell(group, group.Header.Row + top + 2, column, bottom - top - 1, current.ColumnSpan, false);
                        ScrollToCell(selection.StartRow, selection.StartColumn,
                            selection.EndRow - selection.StartRow,
                            selection.EndColumn - selection.StartColumn);
                        RefreshCell();
                        UiHelper.ResumeDrawing(this.Grid);
                        RefreshSelection();
                        EndEdit();
                    }
                }
            }
            return sorted;
        }
        /// <summary>
        /// Groups the selected group's lines by equal hashes. It returns the group, or null when no
        /// suitable selection exists or the group has no lines. duplicateCount counts the extra
        /// copies, duplicateGroups counts the sets of equal lines, and duplicateOrder stays empty
        /// when there are no duplicates.
        /// </summary>
        private NodeGroup BuildLineOrder(bool looseCompare,
            out List<KeyValuePair<int, int>> duplicateOrder,
            out int duplicateCount,
            out int duplicateGroups)
        {
            duplicateCount = 0;
            duplicateGroups = 0;
            duplicateOrder = new List<KeyValuePair<int, int>>();
            NodeGroup group = null;
            // When CanUnwrapSelection is true, whole lines are compared; otherwise only the
            // selected columns are.
            bool wholeLines = CanUnwrapSelection();
            int row = selection.StartRow;
            int column = selection.StartColumn;
            int endColumn = selection.EndColumn;
            if (selection.IsValidCell(row, column))
            {
                XmlTreeNode first = selection.GetNode(row, column);
                XmlTreeNode last = selection.GetNode(row, endColumn);
                if (first != null && (first.IsFirstChildOfGroup || wholeLines))
                {
                    group = first.Group;
                    int fromIndex = wholeLines ? 0 : first.SourceIndex;
                    // fromIndex and toIndex bound the source indices of the compared columns; when
                    // no node exists at the end column, only the start column is compared.
                    int toIndex = wholeLines ? group.ColumnCount - 1 : last == null ? fromIndex : last.SourceIndex;
                    // A selection that covers every column is treated as whole lines, so nothing
                    // is excluded.
                    if (!wholeLines && fromIndex == 0 && toIndex == group.ColumnCount - 1)
                    {
                        wholeLines = true;
                    }
                    int lineCount = group.Count;
                    if (lineCount > 0)
                    {
                        // Allocated once and cleared per line; in whole-line mode it stays empty,
                        // so every child is hashed.
                        HashSet<int> excluded = new HashSet<int>();
                        int[] lines = new int[lineCount];
                        ulong[] hashes = new ulong[lineCount];
                        for (int line = 0; line < lineCount; line++)
                        {
                            lines[line] = line;
                            XmlTreeNode node = group.Members[line];
                            if (!wholeLines)
                            {
                                int childCount = node.ChildCount;
                                excluded.Clear();
                                for (int child = 0; child < childCount; child++)
                                {
                                    // A child is excluded when its SourceIndex falls outside the
                                    // selected range; with range 1 to 2 and children at source
                                    // indices 0 to 3, children 0 and 3 are left out.
                                    if (node.ChildrenOrEmpty[child].SourceIndex < fromIndex ||
                                        node.ChildrenOrEmpty[child].SourceIndex > toIndex)
                                    {
                                        excluded.Add(child);
                                    }
                                }
                            }
                            ulong hash;
                            // Only the children's values count, not the line's own name;
                            // looseCompare turns on both case folding and trimming.
                            ComputeNodeHash(node, true, false, looseCompare, looseCompare, excluded, out hash);
                            hashes[line] = hash;
                        }
                        // Sorts the hashes and moves the line numbers with them, so lines[i] is
                        // the original line of hashes[i] and equal hashes become adjacent.
                        Array.Sort(hashes, lines);
                        bool newRun = true;
                        int[] groupIds = new int[lineCount];
                        Array.Clear(groupIds, 0, lineCount);
                        ulong previousHash = hashes[0];
                        // Gives each run of equal hashes an id starting at 1. For sorted hashes
                        // h1, h2, h2, h2, h3, h3, positions 1 to 3 get id 1 and positions 4 to 5
                        // get id 2; duplicateGroups is 2 and duplicateCount is 3, counting every
                        // line after the first in a run.
                        for (int line = 1; line < lineCount; line++)
                        {
                            ulong hash = hashes[line];
                            // Lines are judged equal by their 64-bit hash alone; their text is not
                            // compared again.
                            if (hash == previousHash)
                            {
                                if (newRun)
                                {
                                    ++duplicateGroups;
                                    groupIds[line - 1] = duplicateGroups;
                                }
                                ++duplicateCount;
                                groupIds[line] = duplicateGroups;
                                newRun = false;
                            }
                            else
                            {
                                newRun = true;
                            }
                            previousHash = hash;
                        }
                        if (duplicateCount > 0)
                        {
                            // Sorting by line number puts the ids back in original line order, so
                            // groupIds[line] belongs to that line.
                            Array.Sort(lines, groupIds);
                            int[] renumbered = new int[duplicateGroups];
                            Array.Clear(renumbered, 0, duplicateGroups);
                            int nextId = 1;
                            for (int line = 0; line < lineCount; line++)
                            {
                                int groupId = groupIds[line];
                                if (groupId > 0)
                                {
                                    groupId -= 1;
                                    if (renumbered[groupId] == 0)
                                    {
                                        renumbered[groupId] = nextId;
                                        nextId += 1;
                                    }
                                    groupIds[line] = renumbered[groupId];
                                }
                            }
                            duplicateOrder = new List<KeyValuePair<int, int>>(lineCount);
                            for (int line = 0; line < lineCount; ++line)
                            {
                                duplicateOrder.Add(new KeyValuePair<int, int>(groupIds[line], line));
                            }
                            duplicateOrder.Sort(delegate(KeyValuePair<int, int> x, KeyValuePair<int, int> y)
                            {
                                int result = x.Key.CompareTo(y.Key);
                                if (result == 0)
                                {
                                    result = x.Value.CompareTo(y.Value);
                                }
                                return result;
                            });
                        }
                    }
                    else
                    {
                        // A group with no lines yields null, as with no selection.
                        group = null;
                    }
                }
            }
            return group;
        }
        /// <summary>
        /// Hashes a table line for the duplicate search. With children the values below the node
        /// count, except the children whose indices are in excluded; with name the node's own
        /// name counts too. ignoreCase and trimWhitespace make lines that differ only in letter
        /// case or in surrounding blanks hash alike.
        /// </summary>
        private void ComputeNodeHash(XmlTreeNode node, bool children, bool name, bool ignoreCase,
            bool trimWhitespace, HashSet<int> excluded, out ulong hash)
        {
            // The key text is built from the node names and then hashed by UiHelper.HashText, so
            // equal text always gives an equal hash.
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            if (name)
            {
                AppendHashText(text, node, false, ignoreCase, trimWhitespace);
            }
            if (children)
            {
                int childCount = node.ChildCount;
                for (int child = 0; child < childCount; child++)
                {
                    // A null excluded set counts every child.
                    if (excluded == null || !excluded.Contains(child))
                    {
                        AppendHashText(text, node.ChildrenOrEmpty[child], true, ignoreCase, trimWhitespace);
                    }
                }
            }
            string key = text.ToString();
            hash = UiHelper.HashText(ref key);
        }
        private void AppendHashText(System.Text.StringBuilder text, XmlTreeNode node, bool subtree,
            bool ignoreCase, bool trimWhitespace)
        {
            // Trimming runs before case folding, so " Ab " becomes "ab" when both are on.
            string value = node.Name;
            if (trimWhitespace)
            {
                value = value.Trim();
            }
            if (ignoreCase)
            {
                value = value.ToLowerInvariant();
            }
            // The kind marks keep an attribute, a value and an element of the same text apart.
            text.Append(node.IsAttribute ? '@' : node.IsTextNode ? '#' : '<');
            text.Append(value);
            text.Append('\u0001');
            if (subtree)
            {
                foreach (XmlTreeNode child in node.ChildrenOrEmpty)
                {
                    AppendHashText(text, child, true, ignoreCase, trimWhitespace);
                }
                text.Append('\u0002');
            }
        }
        /// <summary>
        /// Returns the number of extra copies, not of sets: three identical lines give 2. The order
        /// and set count are discarded.
        /// </summary>
        internal int CountDuplicateLines(bool looseCompare)
        {
            int duplicates, groups;
            List<KeyValuePair<int, int>> order;
            BuildLineOrder(looseCompare, out order, out duplicates, out groups);
            return duplicates;
        }
        /// <summary>
        /// Hands ReportDuplicates the cursor that was active before the wait cursor, and restores
        /// that cursor afterwards.
        /// </summary>
        internal void ApplyWithWaitCursor()
        {
            Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
            ReportDuplicates(cursor);
            UiHelper.SetCursor(cursor);
        }
    }
}
