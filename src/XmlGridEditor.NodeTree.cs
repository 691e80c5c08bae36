/*
 * Turns an XML document into an editable tree of XmlTreeNode objects and lays that tree out as
 * tables, and it also rewrites the XML whitespace for a chosen indent. BuildNodeTree walks the
 * XmlNode children and creates tree nodes: an attribute becomes a name node with a value child,
 * and text becomes a leaf. MergeNodes pairs same-named siblings into NodeGroup tables and builds
 * the column keys of each table. ReplaceRootNode drives the layout in a fixed order: reset the old
 * groups, merge, then commit each group through its first member. ApplyIndent rewrites the
 * whitespace nodes by depth and then relinks the tree nodes to the new whitespace. These methods
 * share rootNode, indexTable, Scheme and Builder.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace XmlEditor {
    public partial class XmlGridEditor : IDisposable {
        /// <summary>
        /// Adds indentation to all nodes according to depth.
        /// </summary>
        public void ApplyIndent(char c, int size, string newline) {
            // Records the change before the XML is touched. The first two values hold the indent
            // as a space count or a tab count, and the third codes the newline as 0 for "\r\n", 1
            // for "\n" and 2 for anything else; for example, ' ', 4, "\n" is recorded as {4, 0,
            // 1}. Any char other than a tab goes into the first slot, so the char itself is not
            // recorded.
            Context.Dispatcher.RecordAction(this, EditCommand.AddMoveLine, new object[] {
                                                                                       c == '\t' ? 0 : size,
                                                                                       c == '\t' ? size : 0,
                                                                                       newline == "\r\n"
                                                                                           ? 0
                                                                                           : newline == "\n" ? 1 : 2
                                                                                   });
            ValidateNodes(rootNode);
            RestoreNodeValues(rootNode.XmlNode, Scheme, true);
            // Rewriting starts at depth 0 from rootNode.XmlNode, so top-level whitespace carries
            // no indent and each nested level adds indentSize copies of c.
            ReindentChildren(rootNode.XmlNode, 0, c, size, newline);
            // Must follow the rewrite, because ReindentChildren inserts new whitespace nodes and
            // drops leading ones, which leaves PrecedingXmlNode links pointing at elements or
            // cleared to null.
            RelinkNodes(rootNode);
            IsModified = true;
            // Stored last, so it describes the indent that the XML now carries.
            FormatSettings = new Indenter(c, size, newline);
        }

        /// <summary>
        /// Works recursively. A whitespace child gets newline plus depth indents, or depth-1
        /// indents when it is the last child and so sits before the closing tag; a non-text child
        /// without whitespace next to it gets a new whitespace node. With ' ', size 4 at depth 2,
        /// the whitespace between children becomes "\n" plus 8 spaces and the closing one becomes
        /// "\n" plus 4 spaces. Text children are left as they are and are not descended into.
        /// </summary>
        private void ReindentChildren(XmlNode node, int depth, char indentChar, int indentSize,
                                      string newline) {
            XmlNodeType nodeType;
            XmlNode whitespace;
            XmlDocument document = UiHelper.GetOwnerDocument(node);
            if (node.HasChildNodes) {
                // Only the document node itself, at depth 0, loses its leading and trailing
                // whitespace, so the output starts and ends with markup rather than blank lines.
                if (depth == 0 && document != null && document == node) {
                    while (node.FirstChild != null && node.FirstChild.NodeType == XmlNodeType.Whitespace) {
                        node.RemoveChild(node.FirstChild);
                        if (rootNode.ChildCount > 0) {
                            // The first tree child may point at the whitespace that was just
                            // removed. Its link is cleared here, and RelinkNodes later finds the
                            // new leading whitespace for it.
                            rootNode.ChildrenOrEmpty[0].PrecedingXmlNode = null;
                        }
                    }
                    while (node.LastChild != null && node.LastChild.NodeType == XmlNodeType.Whitespace) {
                        node.RemoveChild(node.LastChild);
                    }
                }
                // ChildNodes is a live list. A whitespace node appended after the last child is
                // therefore also reached by this loop, and because it is last it receives the same
                // closing-level value again.
                XmlNodeList childNodes = node.ChildNodes;
                XmlNode previous = null;
                XmlNodeType previousType = XmlNodeType.None;
                // Starting as true means the first child at depth 0 (previous is null, so the else
                // branch runs) gets no whitespace inserted before it.
                bool previousWasWhitespace = true;
                foreach (XmlNode child in childNodes) {
                    nodeType = child.NodeType;
                    bool isWhitespace = nodeType == XmlNodeType.Whitespace ||
                                        nodeType == XmlNodeType.SignificantWhitespace;
                    // Text nodes are skipped entirely, so mixed content keeps its exact characters
                    // and no whitespace is placed around them.
                    if (nodeType != XmlNodeType.Text) {
                        if (isWhitespace) {
                            if (child.NextSibling == null) {
                                // The last whitespace in a parent comes before the closing tag, so
                                // it uses one level less than the children. At depth 0 there is no
                                // enclosing tag and only the newline is written.
                                if (depth > 0) {
                                    child.Value = newline +
                                                  new string(indentChar,
                                                             indentSize * (depth - 1));
                                } else {
                                    child.Value = newline;
                                }
                            } else {
                                child.Value = newline +
                                              new string(indentChar, indentSize * depth);
                            }
                        } else {
                            // The first child of a nested element has no whitespace before it, so
                            // one is prepended to start it on its own line. At depth 1 with ' '
                            // and size 2 the new node is "\n  ".
                            if (previous == null && depth > 0 && nodeType != XmlNodeType.Text) {
                                whitespace = document.CreateNode(XmlNodeType.Whitespace, "#whitespace", "");
                                whitespace.Value = newline + new string(indentChar, indentSize * depth);
                                child.ParentNode.PrependChild(whitespace);
                            } else {
                                // Two adjacent non-whitespace siblings get whitespace inserted
                                // after the earlier one. Nothing is inserted after a text sibling,
                                // so mixed content that follows text keeps its layout.
                                if (previousWasWhitespace == false && previousType != XmlNodeType.Text) {
                                    //Insert whitespace after the last object
                                    whitespace = document.CreateNode(XmlNodeType.Whitespace, "#whitespace", "");
                                    whitespace.Value = newline + new string(indentChar, indentSize * depth);
                                    previous.ParentNode.InsertAfter(whitespace, previous);
                                }
                            }
                            // A non-whitespace last child at depth > 0 gets trailing whitespace at
                            // the parent's level, so the parent's closing tag lands on its own
                            // line.
                            if (child.NextSibling == null && isWhitespace == false &&
                                nodeType != XmlNodeType.Text && depth > 0) {
                                //Insert whitespace before the end of the object to be closed
                                whitespace = document.CreateNode(XmlNodeType.Whitespace, "#whitespace", "");
                                whitespace.Value = newline + new string(indentChar, indentSize * (depth - 1));
                                child.ParentNode.AppendChild(whitespace);
                            }
                        }

                        // Recurses into every non-text child, including whitespace nodes and
                        // childless elements; those have no children, so the call returns at once.
                        ReindentChildren(child, depth + 1, indentChar, indentSize, newline);
                    }
                    // Updated for every child, text included, so the next child's checks see the
                    // true previous sibling.
                    previousWasWhitespace = isWhitespace;
                    previousType = nodeType;
                    previous = child;
                }
            }
        }

        /// <summary>
        /// Repairs the tree after reindenting. The first loop repoints each child's
        /// PrecedingXmlNode at whitespace where some now exists, and skips value leaves along with
        /// their subtrees. The second loop copies current values into each group's member slot and
        /// column keys.
        /// </summary>
        private void RelinkNodes(XmlTreeNode node) {
            foreach (XmlTreeNode child in node.ChildrenOrEmpty) {
                if (!child.IsNodeValue) {
                    XmlNode whitespaceNode = child.PrecedingXmlNode;
                    if (whitespaceNode != null) {
                        bool isWhitespace = UiHelper.IsWhitespace(whitespaceNode);
                        // When the recorded preceding node is not whitespace but its next sibling
                        // is, the link moves to that sibling. For example, with <a/><b/>
                        // reindented to <a/>WS<b/>, b's link moves from <a/> to WS.
                        if (!isWhitespace) {
                            XmlNode next = whitespaceNode.NextSibling;
                            if (UiHelper.IsWhitespace(next)) {
                                child.PrecedingXmlNode = next;
                            }
                        }
                    } else {
                        XmlNode parentXml;
                        XmlTreeNode previousNode = child.PreviousNode;
                        // A previous node that is an attribute does not count, so the element is
                        // treated as the first child and takes the parent's leading whitespace.
                        if (previousNode != null && previousNode.IsAttribute) {
                            previousNode = null;
                        }
                        // A child with no usable previous node takes its parent's first XML child
                        // as its preceding whitespace. This covers whitespace prepended to a
                        // nested element and links cleared at document level.
                        if (previousNode == null) {
                            parentXml = child.XmlNode;
                            if (parentXml != null) {
                                parentXml = parentXml.ParentNode;
                                if (parentXml != null) {
                                    XmlNode firstChild = parentXml.FirstChild;
                                    if (UiHelper.IsWhitespace(firstChild)) {
                                        child.PrecedingXmlNode = firstChild;
                                    }
                                }
                            }
                        }
                    }
                    RelinkNodes(child);
                }
            }
            // Runs after the recursion above, so every descendant has already been relinked before
            // the group values are copied.
            foreach (XmlTreeNode child in node.ChildrenOrEmpty) {
                if (child.IsInGroup == false) {
                    continue;
                }
                NodeGroup group = child.Group;
                int groupIndex = child.GroupIndex;
                // Keeps the member stored at GroupIndex in step with the child's current trailing
                // whitespace and value.
                group.Members[groupIndex].TrailingWhitespace = child.TrailingWhitespace;
                group.Members[groupIndex].InnerValue = child.InnerValue;
                // Columns are refreshed once per group, through the member at index 0. For each
                // column key, members are searched in order, and the first one whose
                // FindChildByValue(key) returns a node supplies the column's value and trailing
                // whitespace.
                if (groupIndex == 0) {
                    XmlTreeNode match = null;
                    for (int keyCount = group.ColumnCount, key = 0; key < keyCount; key++) {
                        XmlTreeNode keyNode = group.GetColumnNode(key);
                        foreach (XmlTreeNode member in group.Members) {
                            match = member.FindChildByValue(key);
                            if (match != null) {
                                break;
                            }
                        }
                        if (keyNode != null && match != null) {
                            keyNode.InnerValue = match.InnerValue;
                            keyNode.TrailingWhitespace = match.TrailingWhitespace;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds tree nodes for the children of node. Attributes become a name node with one value
        /// child, and both are marked IsAttribute. With removeEmpty, empty elements and empty
        /// attributes are dropped from the XML itself.
        /// </summary>
        private void BuildNodeTree(XmlTreeNode parent, XmlNode node, XmlNode previousXml,
                                   XmlEntityProtector protector, bool removeEmpty, bool sourceFlag) {
            // Removals are collected and applied after the loop, so the live child list is not
            // changed while it is being enumerated.
            List<XmlNode> removed = new List<XmlNode>();
            if (node.HasChildNodes) {
                XmlNode previous;
                XmlNode current;
                int count;
                XmlNodeType nodeType;
                bool isWhitespace;
                bool removing = false;
                previous = null;
                XmlNodeList childNodes = node.ChildNodes;
                count = childNodes.Count;
                foreach (XmlNode childXml in childNodes) {
                    current = childXml;
                    isWhitespace = UiHelper.IsWhitespace(childXml);
                    nodeType = childXml.NodeType;
                    // With removeEmpty, a non-whitespace child that has no text, no children and
                    // no attributes is dropped, and removing is set so that the whitespace right
                    // after it goes too. For example, <a/> followed by a newline removes both
                    // nodes, and the next kept node clears the flag.
                    if (!isWhitespace & removeEmpty && childXml.InnerText.Length == 0 && !childXml.HasChildNodes &&
                        (childXml.Attributes == null || childXml.Attributes.Count == 0)) {
                        removed.Add(childXml);
                        removing = true;
                        continue;
                    } else {
                        if (isWhitespace & removing) {
                            removed.Add(childXml);
                            continue;
                        } else {
                            removing = false;
                        }
                    }
                    // Whitespace gets a tree node only when it is the parent's only child. count
                    // is taken from the list before any removal.
                    if (!isWhitespace || count == 1) {
                        XmlTreeNode element = new XmlTreeNode(parent.ChildCount, childXml, previous,
                                                              protector);
                        element.Parent = parent;
                        // sourceFlag is passed down unchanged, so every node built by this call
                        // and its recursion gets the same IsSecondary.
                        element.IsSecondary = sourceFlag;
                        if (!isWhitespace) {
                            parent.AddChild(element);
                            XmlAttributeCollection attributes = childXml.Attributes;
                            if (attributes != null) {
                                int attributeCount = attributes.Count;
                                int index = 0;
                                // A manual index is used because RemoveAt shifts the later
                                // attributes down. Decrementing both index and attributeCount
                                // revisits the same slot. For example, with [x="", y="1"], x is
                                // removed, index returns to 0, and y is read next.
                                while (index < attributeCount) {
                                    XmlAttribute attribute = attributes[index];
                                    string attributeName = attribute.Name;
                                    string attributeValue = protector.RestoreEntities(attribute.Value);
                                    // An attribute with this exact name creates no tree node and
                                    // is never removed, even when empty.
                                    if (attributeName != "0j00--v") {
                                        if (removeEmpty && attributeValue.Length == 0) {
                                            attributes.RemoveAt(index);
                                            index--;
                                            attributeCount--;
                                        } else {
                                            // Both the name node and the value node carry the
                                            // owning element as their XmlNode. The value is kept
                                            // in the value node's Name after entities are
                                            // restored.
                                            XmlTreeNode nameNode =
                                                new XmlTreeNode(element.ChildCount, childXml, previous, protector);
                                            nameNode.IsAttribute = true;
                                            nameNode.IsTextNode = false;
                                            nameNode.Name = attributeName;
                                            nameNode.Parent = element;
                                            element.AddChild(nameNode);
                                            XmlTreeNode valueNode = new XmlTreeNode(nameNode.ChildCount,
                                                                                    childXml,
                                                                                    previous,
                                                                                    protector);
                                            valueNode.IsAttribute = true;
                                            valueNode.IsTextNode = true;
                                            valueNode.Name = attributeValue;
                                            valueNode.Parent = nameNode;
                                            nameNode.AddChild(valueNode);
                                        }
                                    }
                                    index++;
                                }
                            }
                            // For an element, the recursion adds its children, or a single leaf
                            // from the else branch below when it has none.
                            if (nodeType != XmlNodeType.Text) {
                                BuildNodeTree(element, childXml, previous, protector, removeEmpty,
                                              sourceFlag);
                            }
                        } else {
                            // A sole whitespace child becomes a tree text node. Only a Whitespace
                            // node is swapped for a real text node with the same characters. If
                            // ReplaceChild throws, the original node stays and is still used.
                            if (count == 1) {
                                if (nodeType == XmlNodeType.Whitespace) {
                                    XmlDocument document = UiHelper.GetOwnerDocument(childXml);
                                    XmlNode textNode = document.CreateTextNode(childXml.InnerText);
                                    try {
                                        current.ParentNode.ReplaceChild(textNode, current);
                                        current = textNode;
                                    } catch { }
                                    element.XmlNode = current;
                                }
                                element.Name = protector.RestoreEntities(current.InnerText);
                                element.IsTextNode = true;
                                parent.AddChild(element);
                            }
                        }
                    }
                    // Removed nodes never reach this line because of the continue above, so
                    // previous always holds the last kept node, which may be the replacement text
                    // node.
                    previous = current;
                }
                // The collected nodes are detached only now, after enumeration has finished.
                foreach (XmlNode removedNode in removed) {
                    node.RemoveChild(removedNode);
                }
                removed.Clear();
            } else {
                // A node without children gets one leaf under parent that holds the node's own
                // content. A DocumentType node uses its internal subset and every other node uses
                // InnerText.
                XmlTreeNode leaf = new XmlTreeNode(parent.ChildCount, node, previousXml,
                                                   protector);
                leaf.Parent = parent;
                leaf.IsSecondary = sourceFlag;
                if (node.NodeType == XmlNodeType.DocumentType) {
                    leaf.Name = protector.RestoreEntities(leaf.GetInternalSubset());
                } else {
                    leaf.Name = protector.RestoreEntities(node.InnerText);
                }
                leaf.IsTextNode = true;
                // A non-element leaf is flagged as a node value and its type is also copied to
                // parent. RelinkNodes skips such leaves.
                if (node.NodeType != XmlNodeType.Element) {
                    leaf.IsNodeValue = true;
                    leaf.NodeType = node.NodeType;
                    if (leaf.Parent != null) {
                        leaf.Parent.NodeType = leaf.NodeType;
                    }
                } else {
                    // An empty element gets a whitespace leaf detached from the XML. If it has
                    // attributes other than one lone attribute with the special name, no leaf is
                    // added. For example, <a/> gets a leaf, but <a x="1"/> does not.
                    if (leaf.Name.Length == 0) {
                        leaf.IsWhitespace = true;
                        leaf.XmlNode = null;
                        leaf.PrecedingXmlNode = null;
                        if (node.Attributes != null) {
                            int attributeCount = node.Attributes.Count;
                            if (attributeCount == 1 && node.Attributes[0].Name == "0j00--v") {
                                attributeCount = 0;
                            }
                            if (attributeCount > 0) {
                                leaf = null;
                            }
                        }
                    }
                }
                if (leaf != null) {
                    parent.AddChild(leaf);
                }
            }
        }

        /// <summary>
        /// Builds tables in two passes over the children and then recurses into each child. The
        /// first pass gives siblings with the same Name and IsAttribute a shared GroupId. The
        /// second pass creates or reuses a NodeGroup per GroupId, adds each member, builds its
        /// column keys and records per-table state in indexTable. Finally Scheme.IndexLimit is
        /// widened if the last group outgrew it.
        /// </summary>
        private void MergeNodes(XmlTreeNode node) {
            List<string> sortedNames = null;
            NodeGroup group = null;
            NodeGroup nodeGroup;
            XmlTreeNode entry, keyNode, current, other, sibling, child;
            int count = node.ChildCount;
            int pairIndex = 0;
            bool tableContinuous = Options.TableContinuous;
            bool orphan = false;
            bool isLocked = IsLocked2;
            XmlTreeNode selected = Builder.EditedNode;
            XmlTreeNode previousComment = null;
            XmlTreeNode nextComment = null;
            // The comments around the first child are located only when comment or value detection
            // is on. A table row is never paired across them.
            if (count > 0) {
                //try to locate the previous comment
                if (Builder.DetectComments || Builder.DetectValues) {
                    previousComment = Builder.FindPreviousComment(node.ChildrenOrEmpty[0], false);
                    nextComment = Builder.FindNextComment(node.ChildrenOrEmpty[0], false);
                }
            }
            node.ClearChildValues();
            //first pass - name and verify
            for (int i = 0; i < count; i++) {
                current = node.Children[i];
                string name = current.Name;
                bool isAttribute = current.IsAttribute;
                bool matched = false;
                // Skips text nodes and nodes that already received a GroupId as a partner of an
                // earlier sibling.
                if (current.GroupId >= 0 || current.IsTextNode) {
                    continue;
                }
                // The node being edited, when unattached, forms its own group at once and skips
                // the partner search.
                if (current == selected && IsUnattachedNode(current)) {
                    current.GroupId = pairIndex;
                    WrapTextNodes(current);
                    pairIndex++;
                    continue;
                }
                // orphan is only recomputed in locked mode.
                if (isLocked) {
                    bool unbound = current.SourceIndex >= 0 && current.IsCreated == false;
                    // In locked mode, a non-root element that is not an attribute and is either
                    // unsourced or unbound is an orphan. An orphan forms a single-member group
                    // even when no partner is found.
                    orphan = current.Parent != rootNode && current.IsAttribute == false &&
                             current.IsTextNode == false && (current.SourceIndex < 0 || unbound);
                }
                // An orphan that is the last child can have no later partner, so it forms a
                // single-member group right away and the j loop does not run.
                if (orphan) {
                    if (i + 1 >= count) {
                        //The last element.
                        current.GroupId = pairIndex;
                        WrapTextNodes(current);
                        matched = true;
                    }
                }
                for (int j = i + 1; j < count; j++) {
                    other = node.Children[j];
                    // At a comment boundary, the row before it leaves its group if it got no
                    // GroupId, and its children lose their column links. With TableContinuous off,
                    // that row is the comment's previous group member rather than the previous
                    // sibling.
                    if (other == previousComment || other == nextComment) {
                        XmlTreeNode before = node.Children[j - 1];
                        if (tableContinuous == false && other.GroupIndex - 1 >= 0 &&
                            other.Group != null) {
                            before = other.Group.Members[other.GroupIndex - 1];
                        }
                        if (before.GroupId < 0) {
                            before.Group = null;
                            foreach (XmlTreeNode item in before.ChildrenOrEmpty) {
                                item.SourceNode = null;
                                item.OwnSourceIndex = -1;
                                item.GroupIndex = -1;
                            }
                        }
                        // At the next comment, the scan always stops. At the previous comment, the
                        // comment is detached from its group only when it is also the next comment
                        // or when the node after it is the next comment; otherwise the scan stops
                        // and the group is kept.
                        if (other != previousComment) {
                            break;
                        }
                        {
                            XmlTreeNode after = previousComment.NextInDocumentOrder;
                            if (tableContinuous == false && other.GroupIndex >= 0 && other.Group != null
                                && other.GroupIndex + 1 < other.Group.Count) {
                                after =
                                    other.Group.Members[other.GroupIndex + 1];
                            }
                            if (previousComment != nextComment && after != nextComment) {
                                break;
                            }
                            other.Group = null;
                            foreach (XmlTreeNode item in other.ChildrenOrEmpty) {
                                item.SourceNode = null;
                                item.OwnSourceIndex = -1;
                                item.GroupIndex = -1;
                            }
                            break;
                        }
                    }
                    // The scan does not stop on a match, so every later matching sibling in reach
                    // gets the same pairIndex.
                    if (other.IsTextNode == false && name == other.Name && isAttribute == other.IsAttribute) {
                        current.GroupId = pairIndex;
                        other.GroupId = pairIndex;
                        matched = true;
                        // k steps by j - i, so it visits exactly two positions. For i = 2 and j =
                        // 5, k is 2, then 5, then 8, which ends the loop.
                        for (int k = i; k <= j; k += j - i) {
                            sibling = node.Children[k];
                            for (int m = 0; m < sibling.ChildCount; m++) {
                                child = sibling.Children[m];
                                if (child.IsTextNode == false) {
                                    continue;
                                }
                                // Each text child is moved under a "<Text>" placeholder that takes
                                // its position, so its text can appear as a table column.
                                XmlTreeNode wrapper = new XmlTreeNode();
                                wrapper.Name = "<Text>";
                                wrapper.Parent = sibling;
                                wrapper.IsMarked = true;
                                wrapper.IsPlaceholder = true;
                                wrapper.IndexInParent = m;
                                wrapper.XmlNode = child.XmlNode;
                                wrapper.AddChild(child);
                                child.Parent = wrapper;
                                sibling.Children[m] = wrapper;
                                child.IndexInParent = 0;
                            }
                        }
                    } else {
                        // The first non-matching sibling turns an unmatched orphan into a
                        // single-member group.
                        if (matched == false) {
                            //The opening and closing tags do not match
                            if (orphan) {
                                current.GroupId = pairIndex;
                                WrapTextNodes(current);
                                matched = true;
                                break;
                            }
                        }
                        // With TableContinuous on and node not in a table, only adjacent equal
                        // siblings pair. For a, b, a, the first a stops at b and never meets the
                        // third a.
                        if (tableContinuous && node.IsInGroup == false) {
                            break;
                        }
                    }
                }
                if (matched) {
                    pairIndex++;
                } else {
                    if (orphan) {
                        //self orphan
                        current.GroupId = pairIndex;
                        WrapTextNodes(current);
                        pairIndex++;
                    } else {
                        // An unmatched non-orphan, when unlocked and with TrimWhitespace, has its
                        // text marker unwrapped if its parent is not in a table. Its
                        // IsSourceChanged flag is cleared when it can move.
                        if (isLocked == false && TrimWhitespace) {
                            XmlTreeNode parentNode =
                                current.Parent;
                            if (parentNode != null) {
                                if (parentNode.IsInGroup == false && current.IsTextMarker) {
                                    current = current.UnwrapTextMarker();
                                }
                            }
                            if (current.IsSourceChanged && current.CanMove()) {
                                current.IsSourceChanged = false;
                            }
                        }
                    }
                }
            }
            bool newGroup = true;
            bool siblingRun = false;
            bool reverseRun = false;
            int runStart = -1, runEnd = -1;
            //second pass - build the dictionary
            if (count > 1) {
                XmlTreeNode runFirst = null, runLast = null;
                XmlTreeNode reverseFirst = null, reverseLast = null;
                XmlTreeNode unusedBefore = null, unusedAfter = null;
                XmlTreeNode reverseBefore = null, reverseAfter = null;
                if (Builder.HasSelection)
                {
                    siblingRun = FindSiblingRun(node.Children[0], false, out runFirst, out runLast, out unusedBefore, out unusedAfter);
                }
                if (Builder.HasEnvelope) {
                    reverseRun = FindSiblingRun(node.Children[0], true, out reverseFirst, out reverseLast, out reverseBefore, out reverseAfter);
                }
                if (siblingRun) {
                    runStart = runFirst.IndexInParent;
                    runEnd = runLast.IndexInParent;
                    sortedNames = SortElementNames(runFirst, runLast, previousComment, nextComment);
                } else if (reverseRun) {
                    runStart = reverseFirst.IndexInParent;
                    runEnd = reverseLast.IndexInParent;
                    sortedNames = SortElementNames(reverseFirst, reverseLast, reverseBefore, reverseAfter);
                }
                // Runs are reset whenever an envelope run was found, even if the selection run was
                // the one used.
                if (reverseRun) {
                    Builder.ResetRuns();
                }
            }
            for (int i = 0; i < count; i++) {
                current = node.Children[i];
                int pair = current.GroupId;
                if (pair >= 0) {
                    int previousIndex = -1;
                    bool isNew;
                    int tableIndex;
                    //reverse lookup: from current to beginning: check for previous pairs
                    for (int j = i - 1; j >= 0; j--) {
                        if (node.Children[j].GroupId == pair) {
                            previousIndex = j;
                            break;
                        }
                    }
                    // The new group copies its previous layout when current headed the old group
                    // or the old group had no header. Inside the run, the sorted names are copied
                    // after that. isNew stays true only when neither copy happened, and
                    // indexTable.active remembers this for later members.
                    if (previousIndex < 0) {
                        isNew = true;
                        group = new NodeGroup();
                        NodeGroup existing = current.Group;
                        if (existing != null) {
                            if (existing.Header == null || existing.Header == current) {
                                group.CopyFrom(existing);
                                isNew = false;
                            }
                            if (i >= runStart && i <= runEnd) {
                                group.CopyFrom(sortedNames);
                                isNew = false;
                            }
                        }
                        newGroup = true;
                        tableIndex = indexTable.AddKey(group);
                        indexTable.active[tableIndex] = isNew;
                    } else {
                        // Later members reuse the group of their earlier sibling and the active
                        // flag stored for that group.
                        group = node.Children[previousIndex].Group;
                        tableIndex = indexTable.GetIndex(group);
                        isNew = indexTable.active[tableIndex];
                    }
                    entry = current;
                    // GroupIndex is the member count before adding, so it equals the position in
                    // Members; the third member gets 2.
                    entry.GroupIndex = group.Count;
                    entry.Group = group;
                    group.Members.Add(entry);
                    nodeGroup = current.Group;
                    // Names copied into a new group become column key nodes once, on its first
                    // member, and each starts without a value.
                    if (newGroup) {
                        int nameCount = nodeGroup.Names.Count;
                        if (nameCount > 0) {
                            for (int n = 0; n < nameCount; n++) {
                                keyNode = new XmlTreeNode();
                                string keyName = nodeGroup.Names[n];
                                bool isAttribute = false;
                                // A name beginning with ">" marks an attribute column. The prefix
                                // is removed from the key name and the key is flagged IsAttribute,
                                // which matches how attribute tree nodes are flagged.
                                if (keyName.StartsWith(">", StringComparison.Ordinal)) {
                                    keyName = keyName.Remove(0, ">".Length);
                                    isAttribute = true;
                                }
                                keyNode.Name = keyName;
                                keyNode.Group = group;
                                keyNode.Parent = null;
                                keyNode.IsMarked = true;
                                keyNode.IsAttribute = isAttribute;
                                // The key with this name is typed as a comment column.
                                if (keyName == TableConstants.FirstDecodedText) {
                                    keyNode.NodeType = XmlNodeType.Comment;
                                }
                                int keyIndex = group.AddKey(keyNode, keyName, isAttribute);
                                group.SetHasValue(keyIndex, false);
                                keyNode.OwnSourceIndex = keyIndex;
                            }
                        }
                        newGroup = false;
                    }
                    int childCount = entry.ChildCount;
                    // For groups not inherited, the value marks are cleared per member. Each
                    // column the member uses is then marked 1 below.
                    if (isNew) {
                        indexTable.ClearValues();
                    }
                    for (int k = 0; k < childCount; k++) {
                        XmlTreeNode item = entry.Children[k];
                        // Whitespace items get linked to a column only inside a sibling run.
                        if (item.IsWhitespace) {
                            if (siblingRun) {
                                int emptyKey = group.IndexOf(item.Name, item.IsAttribute);
                                item.SourceNode = group.GetColumnNode(emptyKey);
                            }
                        } else {
                            if (item.IsTextNode) {
                                continue;
                            }
                            int key = group.IndexOf(item.Name, item.IsAttribute);
                            // An unknown column is added with the item's type. An existing column
                            // adopts the item's type only while its own type is still None.
                            if (key < 0) {
                                keyNode = new XmlTreeNode();
                                keyNode.Name = item.Name;
                                keyNode.Group = group;
                                keyNode.Parent = null;
                                keyNode.IsMarked = true;
                                keyNode.NodeType = item.NodeType;
                                keyNode.IsAttribute = item.IsAttribute;
                                key = group.AddKey(keyNode, item.Name,
                                                   item.IsAttribute);
                                keyNode.OwnSourceIndex = key;
                            } else {
                                keyNode = group.GetColumnNode(key);
                                if (keyNode.NodeType != item.NodeType) {
                                    if (keyNode.NodeType == XmlNodeType.None) {
                                        keyNode.NodeType = item.NodeType;
                                    }
                                }
                            }
                            if (isNew) {
                                indexTable.EnsureCapacity(key);
                                indexTable.values[key] = 1;
                            }
                            // The first item that has an XmlNode supplies the column's shown
                            // value; later members do not overwrite it.
                            if (!group.HasValue(key)) {
                                if (item.XmlNode != null) {
                                    keyNode.TrailingWhitespace = item.TrailingWhitespace;
                                    keyNode.InnerValue = item.InnerValue;
                                    group.SetHasValue(key, true);
                                }
                            }
                            // With detection on, an item that matches a neighbor object stays out
                            // of the group.
                            if (item.IsInGroup == false) {
                                bool hasChildObject = false;
                                if (Builder.DetectComments || Builder.DetectValues) {
                                    hasChildObject = item.MatchesNeighbor(true, true);
                                }
                                if (!hasChildObject) {
                                    item.Group = group;
                                }
                            }
                            item.SourceNode = keyNode;
                        }
                    }
                    // In an uninherited group, when the column count exceeds the recorded depth
                    // and the prefix sum of the marks also does, that sum becomes the new depth
                    // and the cursor moves to this member's index.
                    if (isNew) {
                        int keyCount = nodeGroup.ColumnCount;
                        int depth = indexTable.depths[tableIndex];
                        if (keyCount > depth) {
                            indexTable.EnsureCapacity(keyCount);
                            int prefixSum = indexTable.SumPrefix(keyCount);
                            if (prefixSum > depth) {
                                indexTable.depths[tableIndex] = prefixSum;
                                indexTable.cursors[tableIndex] = current.GroupIndex;
                            }
                        }
                    }
                } else if (current.Group != null && current.GroupIndex >= 0) {
                    // A row of an earlier table that pairs with no sibling now (a row split off
                    // by a comment or an inserted table) leaves that table, as the row before a
                    // comment does above, and its text leaves the "<Text>" column of the table.
                    current.Group = null;
                    current.GroupIndex = -1;
                    for (int m = 0; m < current.ChildCount; m++) {
                        XmlTreeNode item = current.Children[m].UnwrapTextMarker();
                        item.SourceNode = null;
                        item.OwnSourceIndex = -1;
                        item.GroupIndex = -1;
                    }
                }
                // Recursion follows each child's own handling, so parents are grouped before their
                // children. Every child is visited, whether or not it is grouped.
                MergeNodes(node.Children[i]);
            }
            // group is the last group touched. Its limit grows by appending a 9 until it covers
            // the count; for example, Count 150 moves 9 to 99 and then to 999. Fonts are rebuilt
            // and reapplied only when the limit changed.
            if (group != null) {
                bool widened = false;
                while (group.Count > Scheme.IndexLimit) {
                    Scheme.IndexLimit = Scheme.IndexLimit * 10 + 9;
                    widened = true;
                }
                if (widened) {
                    Scheme.CreateFonts();
                    Scheme.ApplyTo(hostControl);
                }
            }
        }

        /// <summary>
        /// Wraps every text child in a "&lt;Text&gt;" placeholder, in the same way as the pairing
        /// loop in MergeNodes. The wrapper takes the child's slot and XmlNode, and the child
        /// becomes index 0 under it.
        /// </summary>
        private void WrapTextNodes(XmlTreeNode node) {
            for (int index = 0; index < node.ChildCount; index++) {
                XmlTreeNode child = node.Children[index];
                if (child.IsTextNode) {
                    XmlTreeNode parent = node;
                    XmlTreeNode text = child;
                    XmlTreeNode wrapper =
                        new XmlTreeNode();
                    wrapper.Name = "<Text>";
                    wrapper.Parent = parent;
                    wrapper.IsMarked = true;
                    wrapper.IsPlaceholder = true;
                    wrapper.IndexInParent = index;
                    wrapper.XmlNode = text.XmlNode;

                    wrapper.AddChild(text);
                    text.Parent = wrapper;
                    parent.Children[index] = wrapper;
                    text.IndexInParent = 0;
                }
            }
        }

        /// <summary>
        /// Walks the whole tree depth first and commits each group exactly once, through its member
        /// at GroupIndex 0.
        /// </summary>
        private void CommitLeadingNodes(XmlTreeNode node) {
            if (node.Children == null) {
                return;
            }
            foreach (XmlTreeNode child in node.ChildrenOrEmpty) {
                if (child.IsInGroup && child.Group != null && child.GroupIndex == 0) {
                    child.Group.Commit();
                }
                CommitLeadingNodes(child);
            }
        }

        /// <summary>
        /// Lays out the tree below node again: the groups of its earlier layout are reset, equal
        /// siblings are paired into groups (tables) and each group is committed once. A tree that
        /// was just built from new markup (isNewTree) has no earlier groups to reset.
        /// </summary>
        internal void ReplaceRootNode(XmlTreeNode node, bool isNewTree) {
            if (!isNewTree) {
                // Resetting uses the Group links from the earlier layout, so it must run before
                // MergeNodes replaces them.
                ResetLeadingNodes(node);
            }
            MergeNodes(node);
            CommitLeadingNodes(node);
        }

        /// <summary>
        /// Mirrors CommitLeadingNodes and resets each group once, through its first member, across
        /// the whole subtree.
        /// </summary>
        private void ResetLeadingNodes(XmlTreeNode node) {
            foreach (XmlTreeNode child in node.ChildrenOrEmpty) {
                if (child.IsInGroup && child.Group != null && child.GroupIndex == 0) {
                    child.Group.Reset();
                }
                ResetLeadingNodes(child);
            }
        }
    }
}
