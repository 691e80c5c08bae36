/*
 * Maps editor rows between two trees and copies or removes rows in the backing XML. CollectRows
 * walks a node tree recursively and, for rows that flow reports as read or whitespace text rows
 * that have a text counterpart, appends one entry to each of four parallel lists: the row, its
 * source, its target and a substitution flag. CopyNodeChain imports a row into a target document
 * and rebuilds its chain of ancestors up to a stop node, reusing container copies kept in a shared
 * dictionary across calls. RebuildChildren removes rows under a parent by copying the surviving
 * XML children into a shallow clone of the parent and swapping the clone into the document,
 * calling ResetRow for rows that must stay as empty placeholders. FindAdjacentRow and
 * CompareWithLast are small helpers over row lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Every path that adds an entry adds to all four lists together, so nodes, sources,
        /// targets and substitutions keep equal length and share indexes. hasEmptyTarget is only
        /// ever set to true here and never cleared, so the caller must set its starting value.
        /// </summary>
        private void CollectRows(FlowState flow, XmlTreeNode node, bool visibleOnly, ref List<XmlTreeNode> nodes, ref List<XmlTreeNode> sources, ref List<XmlTreeNode> targets, ref List<bool> substitutions, ref bool hasEmptyTarget)
        {
            int lastRow = 0;
            XmlTreeNode current;
            bool emptyTextPair = false;
            // The read state decides both whether the node may be written and which of the two
            // branches below handles it.
            bool isRead = flow.IsRead(node);
            if (node == null || !node.CanWriteNode(isRead))
            {
                return;
            }
            if (visibleOnly)
            {
                // Rows past lastRow are pruned when visibleOnly is set; with RowOffset 40 and 25
                // displayed rows, lastRow is 65.
                lastRow = RowOffset + Grid.DisplayedRowCount(true);
            }
            // A whitespace text row is handled like a read row when FindErrorCell finds a
            // counterpart that is non-whitespace text.
            if (node.IsTextNode && node.IsWhitespace)
            {
                current = FindErrorCell(node);
                if (current != null && current.IsTextNode && !current.IsWhitespace)
                {
                    emptyTextPair = true;
                }
            }
            // Every path in this branch returns, so only rows that are neither read nor part of
            // such a pair go on to the child walk below.
            if (emptyTextPair || isRead)
            {
                XmlTreeNode source;
                XmlTreeNode target;
                bool sourceRead;
                source = node;
                current = node.Parent;
                // Climbs through consecutive read ancestors; for row C under B under A, with B
                // read and A not, source becomes B.
                while (current != null && flow.IsRead(current))
                {
                    source = current;
                    current = current.Parent;
                }
                if (node.IsTextNode)
                {
                    // When the read chain stops at the text row or its parent, a text counterpart
                    // becomes the target directly, with the row as its own source and no
                    // substitution.
                    if (source == node.Parent || source == node)
                    {
                        current = FindErrorCell(node);
                        if (current != null && current.IsTextNode)
                        {
                            nodes.Add(node);
                            sources.Add(node);
                            targets.Add(current);
                            substitutions.Add(false);
                            if (current.IsWhitespace)
                            {
                                hasEmptyTarget = true;
                            }
                            return;
                        }
                    }
                }
                sourceRead = flow.IsRead(source);
                if (source != null && !source.CanWriteNode(sourceRead))
                {
                    return;
                }
                // An explicit link from flow takes precedence; otherwise FindErrorCell is asked,
                // and when it reports a container match that has children, the container's first
                // child becomes the target.
                target = flow.GetLink(source);
                if (target == null)
                {
                    bool isExact, isContainer, isSibling;
                    target = FindErrorCell(node, false, false, out isExact, out isContainer, out isSibling);
                    if (isContainer && target != null && target.ChildCount > 0)
                    {
                        target = target.Children[0];
                    }
                }
                // A whitespace row that meets a whitespace target of the same kind yields no
                // entry.
                if (target != null && node.IsWhitespace && target.IsWhitespace && node.IsSameKind(target))
                {
                    return;
                }
                // A whitespace source is not paired with a non-text target.
                if (source != null && source.IsWhitespace && target != null && !target.IsTextNode)
                {
                    return;
                }
                // target may still be null here, so entries with a null target are added and
                // consumers must allow for them.
                nodes.Add(node);
                sources.Add(source);
                targets.Add(target);
                substitutions.Add(flow.CanSubstitute(source, flow.Owner, target));
                if (target != null && target.IsWhitespace)
                {
                    hasEmptyTarget = true;
                }
                return;
            }
            bool isWritten;
            // Later members of a group take the written state of the group header instead of their
            // own.
            if (node.IsInGroup && node.IsLaterInGroup)
            {
                isWritten = flow.IsWritten(node.Group.Header);
            }
            else
            {
                isWritten = flow.IsWritten(node);
            }
            if (visibleOnly)
            {
                // A collapsed row is not descended when only visible rows are wanted.
                if (node.IsCollapsed)
                {
                    isWritten = false;
                }
                else
                {
                    // Descends first children until a row with a row index is found, so a row
                    // without its own index is placed by its first shown descendant.
                    XmlTreeNode firstRow = node;
                    while (firstRow != null && firstRow.Row < 0)
                    {
                        if (firstRow.ChildCount <= 0)
                        {
                            break;
                        }
                        firstRow = firstRow.ChildrenOrEmpty[0];
                    }
                    if (firstRow.Row > lastRow)
                    {
                        isWritten = false;
                    }
                }
            }
            if (isWritten)
            {
                // Children are visited in order and the loop stops at the first child placed past
                // lastRow, so later children are not visited at all.
                foreach (XmlTreeNode child in node.ChildrenOrEmpty)
                {
                    if (visibleOnly)
                    {
                        // A collapsed child is still visited when flow reports it, or its group,
                        // as read, so mapped rows hidden inside collapsed rows are kept.
                        if (child.IsCollapsed)
                        {
                            bool childRead;
                            if (child.IsInGroup)
                            {
                                childRead = flow.IsRead(child.Group);
                            }
                            else
                            {
                                childRead = flow.IsRead(child);
                            }
                            if (!childRead)
                            {
                                continue;
                            }
                        }
                        else if (child.Row >= 0)
                        {
                            if (child.Row > lastRow)
                            {
                                break;
                            }
                        }
                        else if (child.GroupIndex >= 0 && child.Group != null)
                        {
                            TextLayout layout = null;
                            if (child.Group.Header != null)
                            {
                                layout = child.Group.Header.LayoutSource;
                            }
                            if (layout == null || layout.Lines.Count <= child.GroupIndex)
                            {
                                break;
                            }
                            Rectangle bounds = layout.GetBounds(-1, -1, child.GroupIndex, -1);
                            if (bounds.Top > lastRow)
                            {
                                break;
                            }
                        }
                    }
                    CollectRows(flow, child, visibleOnly, ref nodes, ref sources, ref targets, ref substitutions, ref hasEmptyTarget);
                }
            }
        }

        /// <summary>
        /// Returns true with a fragment when a new chain was built up to stopNode, or false with a
        /// null fragment when it joined a container copy already in copies. On return copy holds
        /// the highest copy reached in the chain, so the caller gets the top of the chain, not the
        /// copy of the source row.
        /// </summary>
        private bool CopyNodeChain(XmlTreeNode source, XmlGridEditor sourceEditor, XmlTreeNode stopNode, XmlGridEditor targetEditor, XmlDocument targetDocument, XmlTreeNode referenceNode, ref Dictionary<XmlTreeNode, XmlTreeNode> copies, out XmlTreeNode copy, out XmlNode fragment)
        {
            bool result;
            XmlTreeNode previousCopy = null;
            XmlTreeNode pendingCopy = null;
            XmlTreeNode existingCopy = null;
            XmlNode copiedNode = null;
            XmlNode sourceNode = source.XmlNode;
            // Set when copying from an editor in JSON mode into one that is not; every node
            // imported below then passes through NormalizeNode.
            bool normalize = sourceEditor.IsJsonMode && !targetEditor.IsJsonMode;
            if (sourceNode != null)
            {
                // The source row is imported deeply, while each ancestor is imported shallowly
                // further down, so only the path to the source is copied and none of its siblings.
                copiedNode = targetDocument.ImportNode(sourceNode, true);
                if (normalize)
                {
                    UiHelper.NormalizeNode(copiedNode);
                }
                UiHelper.CopyNamespaces(copiedNode, sourceNode);
                UiHelper.CopyFormatting(copiedNode, sourceNode);
            }
            // copiedNode is null when the source row has no XmlNode, and the copy is still
            // created.
            copy = source.AppendNodeCopy(copiedNode);
            // When source already is stopNode no ancestors are built and the copy itself becomes
            // the fragment's content.
            if (source != stopNode)
            {
                XmlTreeNode container = source.Parent;
                // When a row shares its container's XmlNode, its XML and surrounding whitespace
                // are not appended to the container copy, which would otherwise get a second
                // import of the same node under itself.
                bool sameXmlNode = container != null && source.XmlNode == container.XmlNode;
                while (container != null)
                {
                    // copies is keyed by the original container, so calls for sibling rows share
                    // one container copy instead of building two.
                    if (!copies.TryGetValue(container, out existingCopy))
                    {
                        existingCopy = null;
                    }
                    XmlNode containerCopyXml = null;
                    XmlNode containerXml = container.XmlNode;
                    XmlTreeNode containerCopy;
                    if (existingCopy != null)
                    {
                        containerCopyXml = existingCopy.XmlNode;
                        containerCopy = existingCopy;
                        containerCopy.InsertChildAt(-1, copy, false);
                        // An attribute row stands for an attribute of its container, so the
                        // attribute of that name is moved onto the container copy.
                        if (copy.IsAttribute && copy.XmlNode != null)
                        {
                            XmlAttribute attribute = copy.XmlNode.Attributes[copy.Name];
                            if (attribute != null)
                            {
                                containerCopyXml.Attributes.Append(attribute);
                            }
                        }
                    }
                    else
                    {
                        if (containerXml != null)
                        {
                            containerCopyXml = targetDocument.ImportNode(containerXml, false);
                            if (normalize)
                            {
                                UiHelper.NormalizeNode(containerCopyXml);
                            }
                            if (containerCopyXml.Attributes != null)
                            {
                                // Container attributes are dropped unless the source is an
                                // attribute row; then only the attribute with the source's name is
                                // kept. The loop runs backwards so RemoveAt does not shift
                                // attributes still to be checked.
                                if (!source.IsAttribute)
                                {
                                    containerCopyXml.Attributes.RemoveAll();
                                }
                                else
                                {
                                    int attributeCount = containerCopyXml.Attributes.Count;
                                    for (int index = attributeCount - 1; index >= 0; index--)
                                    {
                                        XmlAttribute attribute = containerCopyXml.Attributes[index];
                                        if (attribute.Name != source.Name)
                                        {
                                            containerCopyXml.Attributes.RemoveAt(index);
                                        }
                                    }
                                }
                            }
                        }
                        // The copy is added to copies at once so later calls reuse it, then
                        // detached from the original parent and linked only to nodes of the target
                        // document.
                        containerCopy = new XmlTreeNode(container, false);
                        copies.Add(container, containerCopy);
                        containerCopy.Parent = null;
                        containerCopy.XmlNode = containerCopyXml;
                        containerCopy.PrecedingXmlNode = null;
                        // An attribute row's nodes are pointed at the container XML; their
                        // whitespace flag is set one step later, once the container copy has a
                        // parent whose whitespace is known.
                        if (copy.IsAttribute)
                        {
                            copy.SetNodeRecursive(containerCopyXml);
                            copy.SetNodeRecursiveFlag(null);
                            pendingCopy = copy;
                        }
                        containerCopy.InsertChildAt(-1, copy, false);
                        // The source's leading whitespace goes into the container copy before the
                        // source's XML, keeping its original layout.
                        if (UiHelper.IsWhitespace(source.PrecedingXmlNode) && !sameXmlNode && containerCopyXml != null)
                        {
                            XmlNode leadingWhitespace = targetDocument.ImportNode(source.PrecedingXmlNode, false);
                            if (normalize)
                            {
                                UiHelper.NormalizeNode(leadingWhitespace);
                            }
                            containerCopyXml.AppendChild(leadingWhitespace);
                        }
                    }
                    // Must run before copiedNode is appended below, so PrecedingXmlNode is the
                    // node just before the copy: the leading whitespace, or the last sibling copy
                    // already in a shared container.
                    copy.PrecedingXmlNode = ((containerCopyXml != null) ? containerCopyXml.LastChild : null);
                    if (copiedNode != null && !sameXmlNode && containerCopyXml != null)
                    {
                        containerCopyXml.AppendChild(copiedNode);
                        // Namespaces are copied after the child is in place in the container copy.
                        UiHelper.CopyNamespaces(containerCopyXml, containerXml);
                    }
                    if (sourceNode != null && UiHelper.IsWhitespace(sourceNode.NextSibling) && !sameXmlNode && containerCopyXml != null)
                    {
                        XmlNode trailingWhitespace = targetDocument.ImportNode(sourceNode.NextSibling, false);
                        if (normalize)
                        {
                            UiHelper.NormalizeNode(trailingWhitespace);
                        }
                        containerCopyXml.AppendChild(trailingWhitespace);
                    }
                    copy.Parent = containerCopy;
                    // previousCopy's parent is the container copy from the previous round, which
                    // is this round's copy, whose PrecedingXmlNode was assigned just above.
                    if (previousCopy != null)
                    {
                        XmlTreeNode previousParent = previousCopy.Parent;
                        XmlNode parentWhitespace = null;
                        if (previousParent != null)
                        {
                            parentWhitespace = previousParent.PrecedingXmlNode;
                        }
                        previousCopy.SetNodeRecursiveFlag(parentWhitespace);
                    }
                    // Moves one level up: the container becomes the source and its copy becomes
                    // the node to attach in the next round.
                    source = container;
                    sourceNode = containerXml;
                    copy = containerCopy;
                    copiedNode = containerCopyXml;
                    // Stops at stopNode, or on joining an existing copy, because the chain above
                    // that copy was built by an earlier call.
                    if (container == stopNode || existingCopy != null)
                    {
                        break;
                    }
                    container = source.Parent;
                    sameXmlNode = container != null && source.XmlNode == container.XmlNode;
                    previousCopy = pendingCopy;
                    pendingCopy = null;
                }
                // False only when the loop ended on an existing copy; reaching stopNode or running
                // out of parents gives true.
                result = (existingCopy == null);
            }
            else
            {
                // When the source is stopNode and it and referenceNode are group members of the
                // same name, the copy takes the collapsed state of referenceNode's group header.
                if (stopNode.IsInGroup && referenceNode.IsInGroup && referenceNode.Name == stopNode.Name)
                {
                    copy.IsCollapsed = referenceNode.Group.Header.IsCollapsed;
                }
                result = true;
            }
            if (result)
            {
                bool isDocumentType = false;
                // An element named "dummy" holds leading whitespace, the node and trailing
                // whitespace together; a DocumentType copy is returned by itself instead, with no
                // whitespace.
                fragment = targetDocument.CreateElement("dummy");
                if (copiedNode != null && copiedNode.NodeType == XmlNodeType.DocumentType)
                {
                    fragment = copiedNode;
                    isDocumentType = true;
                }
                if (!isDocumentType && copiedNode != null)
                {
                    // source and sourceNode now refer to the highest row reached, so the
                    // whitespace around that row is what surrounds the fragment.
                    if (UiHelper.IsWhitespace(source.PrecedingXmlNode))
                    {
                        XmlNode leadingWhitespace = targetDocument.ImportNode(source.PrecedingXmlNode, false);
                        if (normalize)
                        {
                            UiHelper.NormalizeNode(leadingWhitespace);
                        }
                        fragment.AppendChild(leadingWhitespace);
                        // The copy's PrecedingXmlNode is pointed at the whitespace inside the
                        // fragment, not at the one in the source document.
                        copy.PrecedingXmlNode = leadingWhitespace;
                    }
                    fragment.AppendChild(copiedNode);
                    if (sourceNode != null && UiHelper.IsWhitespace(sourceNode.NextSibling))
                    {
                        XmlNode trailingWhitespace = targetDocument.ImportNode(sourceNode.NextSibling, false);
                        if (normalize)
                        {
                            UiHelper.NormalizeNode(trailingWhitespace);
                        }
                        fragment.AppendChild(trailingWhitespace);
                    }
                }
            }
            else
            {
                fragment = null;
            }
            return result;
        }

        /// <summary>
        /// Returns the first row that is not an attribute and has an XmlNode. With start &lt;= end
        /// it scans rows[start] up to rows[end - 1]; otherwise it scans backwards from
        /// rows[start - 1] down to rows[end]; for start 5 and end 2 it checks 4, 3, 2. Returns null
        /// for a negative bound or when nothing qualifies.
        /// </summary>
        private XmlTreeNode FindAdjacentRow(List<XmlTreeNode> rows, int start, int end)
        {
            // Only negative bounds are checked; start and end must not exceed rows.Count, or
            // indexing the list throws.
            if (start < 0 || end < 0)
            {
                return null;
            }
            // With start equal to end the forward loop runs no times and the method returns null.
            if (start <= end)
            {
                for (int index = start; index < end; index++)
                {
                    XmlTreeNode row = rows[index];
                    if (!row.IsAttribute && row.XmlNode != null)
                    {
                        return row;
                    }
                }
            }
            else
            {
                for (int index = start - 1; index >= end; index--)
                {
                    XmlTreeNode row = rows[index];
                    if (!row.IsAttribute && row.XmlNode != null)
                    {
                        return row;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Turns a row into an empty placeholder: its XML links are dropped, and it keeps a single
        /// cleared text child, either its first text or text-marker child or a newly appended one.
        /// It is then marked, flagged as whitespace and not modified.
        /// </summary>
        private void ResetRow(XmlTreeNode row)
        {
            row.XmlNode = null;
            row.PrecedingXmlNode = null;
            int textIndex = -1;
            foreach (XmlTreeNode child in row.ChildrenOrEmpty)
            {
                if (child.IsTextNode || child.IsTextMarker)
                {
                    // Only the first text or text-marker child is kept; any others are dropped
                    // along with the old list.
                    textIndex = child.IndexInParent;
                    break;
                }
            }
            if (textIndex < 0)
            {
                row.Children = new List<XmlTreeNode>();
                row.AppendTextChild();
            }
            else
            {
                // The text child is taken before the children list is replaced, since the new list
                // no longer holds it.
                XmlTreeNode textChild = row.Children[textIndex];
                row.Children = new List<XmlTreeNode>();
                row.AddChild(textChild);
                // The kept child loses its own children, name and XML links so it carries nothing
                // from the old content.
                textChild.Children = null;
                textChild.Name = "";
                textChild.XmlNode = null;
                textChild.PrecedingXmlNode = null;
                textChild.SetMarkedState(true);
            }
            row.IsMarked = true;
            row.IsWhitespace = true;
            row.IsModified = false;
        }

        /// <summary>
        /// When the parent is the document itself each item is removed directly from the XML and
        /// the tree. Otherwise survivors are renumbered, groups are repaired, the parent XML is
        /// rebuilt from its surviving children, and a source-indexed parent left empty is removed
        /// and reset.
        /// </summary>
        private void RebuildChildren(XmlTreeNode parent, List<XmlTreeNode> removedItems)
        {
            XmlNode replacement, current, previous;
            XmlDocument document = null;
            if (parent != null)
            {
                document = Document;
                if (parent.XmlNode == document)
                {
                    foreach (XmlTreeNode item in removedItems)
                    {
                        UiHelper.RemoveXmlNode(item.XmlNode, item.PrecedingXmlNode, item.NextSibling);
                        item.Parent.RemoveChildAt(item.IndexInParent);
                    }
                }
                else
                {
                    List<XmlTreeNode> remaining = new List<XmlTreeNode>();
                    HashSet<XmlNode> removedXmlNodes = new HashSet<XmlNode>();
                    Dictionary<XmlNode, XmlTreeNode> itemsByXmlNode = new Dictionary<XmlNode, XmlTreeNode>();
                    Dictionary<NodeGroup, int> groupCounts = new Dictionary<NodeGroup, int>();
                    int[] removedPerSource;
                    if (parent.XmlNode == null)
                    {
                        replacement = null;
                    }
                    else
                    {
                        // A shallow clone keeps the parent's name and attributes but none of its
                        // children, which are copied in below from the survivors.
                        replacement = parent.XmlNode.CloneNode(false);
                    }
                    parent.ClearChildValues();
                    removedPerSource = null;
                    // removedPerSource counts removed group members per column, indexed by
                    // SourceIndex and sized by the group's ColumnCount.
                    if (parent.IsInGroup && parent.Group != null)
                    {
                        removedPerSource = new int[parent.Group.ColumnCount];
                        Array.Clear(removedPerSource, 0, parent.Group.ColumnCount);
                    }
                    foreach (XmlTreeNode item in removedItems)
                    {
                        XmlNode itemNode = item.XmlNode;
                        if (itemNode != null)
                        {
                            // Attribute rows stand for attributes, so they are removed from the
                            // replacement's attributes instead of being skipped as child nodes.
                            if (item.IsAttribute)
                            {
                                XmlAttribute attribute = replacement.Attributes[item.Name];
                                if (attribute != null)
                                {
                                    replacement.Attributes.Remove(attribute);
                                }
                            }
                            else
                            {
                                removedXmlNodes.Add(itemNode);
                                if (UiHelper.IsWhitespace(item.PrecedingXmlNode))
                                {
                                    removedXmlNodes.Add(item.PrecedingXmlNode);
                                }
                            }
                        }
                        bool reset = false;
                        int sourceIndex = item.SourceIndex;
                        // A source-indexed item is reset in place instead of dropped when it is
                        // not grouped, or when it is the last one left in its column: with Count 3
                        // and 2 earlier removals for that column, 3 - 2 = 1, so it is reset.
                        if (sourceIndex >= 0)
                        {
                            if (item.IsInGroup)
                            {
                                if (item.Group.Count - removedPerSource[sourceIndex] == 1)
                                {
                                    reset = true;
                                }
                            }
                            else
                            {
                                reset = true;
                            }
                        }
                        if (reset)
                        {
                            ResetRow(item);
                        }
                        else
                        {
                            // IsVisited marks the item to be dropped; the loop over the parent's
                            // children below keeps only unvisited ones.
                            item.IsVisited = true;
                            if (sourceIndex >= 0 && item.GroupIndex >= 0)
                            {
                                removedPerSource[sourceIndex]++;
                            }
                            // When the group's head is dropped, the next unvisited sibling in the
                            // same group becomes index 0 and the group's first member.
                            if (item.GroupIndex == 0)
                            {
                                XmlTreeNode next = item.NextSibling;
                                while (next != null && next.IsVisited)
                                {
                                    next = next.NextSibling;
                                }
                                if (next != null && next.Group == item.Group)
                                {
                                    next.GroupIndex = 0;
                                    next.Group.Members[0] = next;
                                }
                            }
                            // groupCounts starts at the group's Count and drops by one per removed
                            // member; a group of 3 with 2 removed reaches 1, and its survivor is
                            // ungrouped below.
                            if (item.GroupIndex >= 0 && item.Group != null)
                            {
                                NodeGroup group = item.Group;
                                if (!groupCounts.ContainsKey(group))
                                {
                                    groupCounts.Add(group, group.Count);
                                }
                                groupCounts[group] = groupCounts[group] - 1;
                            }
                        }
                    }
                    int childCount = parent.ChildCount;
                    int newIndex = 0;
                    // Survivors are renumbered from 0 with no gaps; attribute survivors now point
                    // at the replacement, and other survivors are indexed by XmlNode so their
                    // copied XML can be matched back to them.
                    for (int index = 0; index < childCount; index++)
                    {
                        XmlTreeNode child = parent.Children[index];
                        if (!child.IsVisited)
                        {
                            remaining.Add(child);
                            child.IndexInParent = newIndex++;
                            if (child.XmlNode != null)
                            {
                                if (child.IsAttribute)
                                {
                                    child.XmlNode = replacement;
                                }
                                else
                                {
                                    itemsByXmlNode.Add(child.XmlNode, child);
                                }
                            }
                            if (child.GroupIndex >= 0 && child.Group != null)
                            {
                                NodeGroup group = child.Group;
                                if (groupCounts.ContainsKey(group) && groupCounts[group] <= 1)
                                {
                                    child.Group = null;
                                    child.GroupIndex = -1;
                                    child.GroupId = -1;
                                }
                            }
                        }
                    }
                    // When nothing survives under a source-indexed parent, the parent's XML is
                    // removed and the parent reset, and the method returns before any replacement
                    // is built.
                    if (remaining.Count == 0 && parent.SourceIndex >= 0)
                    {
                        UiHelper.RemoveXmlNode(parent.XmlNode, parent.PrecedingXmlNode, parent.NextSibling, true);
                        ResetRow(parent);
                        return;
                    }
                    previous = null;
                    bool previousWasWhitespace = false;
                    if (parent.XmlNode != null)
                    {
                        // Whitespace nodes left next to each other after removal collapse to the
                        // first one, since a whitespace node right after a copied whitespace node
                        // is skipped.
                        foreach (XmlNode childNode in parent.XmlNode.ChildNodes)
                        {
                            if (!removedXmlNodes.Contains(childNode))
                            {
                                bool isWhitespace = UiHelper.IsWhitespace(childNode);
                                if (!(isWhitespace && previousWasWhitespace))
                                {
                                    previousWasWhitespace = isWhitespace;
                                    current = UiHelper.CopyNode(childNode);
                                    replacement.AppendChild(current);
                                    if (!isWhitespace)
                                    {
                                        // Every surviving non-whitespace XML child must have a
                                        // surviving row; the dictionary indexer throws
                                        // KeyNotFoundException otherwise.
                                        XmlTreeNode owner = itemsByXmlNode[childNode];
                                        // The row receives its new XML node and the node copied
                                        // just before it, which may be whitespace.
                                        owner.UpdateNodeText(current, previous);
                                    }
                                    previous = current;
                                }
                            }
                        }
                        parent.Children = remaining;
                        // The parent XML must be attached to a parent node, as ReplaceChild is
                        // called on it with no check.
                        current = parent.XmlNode.ParentNode;
                        current.ReplaceChild(replacement, parent.XmlNode);
                        XmlTreeNode following = parent.NextSibling;
                        // This compares against the old parent XML, so it must run before
                        // SetNodeRecursive below repoints the parent to the replacement.
                        if (following != null && following.PrecedingXmlNode == parent.XmlNode)
                        {
                            following.SetNodeRecursiveFlag(replacement);
                        }
                        parent.SetNodeRecursive(replacement);
                    }
                    else
                    {
                        parent.Children = remaining;
                    }
                    // A non-text parent left without children gets a text child, as ResetRow does
                    // for a placeholder row.
                    if (parent.ChildCount == 0 && !parent.IsTextNode)
                    {
                        parent.AppendTextChild();
                    }
                    removedXmlNodes.Clear();
                    itemsByXmlNode.Clear();
                }
            }
        }

        /// <summary>
        /// Returns 0 for an empty list, a null row, or a row whose whitespace flag matches the last
        /// row's. When the flags differ and both rows are text, or both are non-text of the same
        /// kind, it returns 1 if the last row is non-whitespace and -1 if it is whitespace; all
        /// other pairs return 0.
        /// </summary>
        private int CompareWithLast(List<XmlTreeNode> rows, XmlTreeNode row)
        {
            XmlTreeNode last = rows.Count > 0 ? rows[rows.Count - 1] : null;
            if (last != null && row != null && last.IsWhitespace != row.IsWhitespace)
            {
                if (last.IsTextNode && row.IsTextNode)
                {
                    if (!last.IsWhitespace)
                        return 1;
                    return -1;
                }
                if (!last.IsTextNode && !row.IsTextNode && last.IsSameKind(row))
                {
                    if (!last.IsWhitespace)
                        return 1;
                    return -1;
                }
            }
            return 0;
        }
    }
}
