/*
 * Keeps the grid's tree of XmlTreeNode objects and the underlying XML document in step when
 * children of an element are reordered, added or refreshed. ApplyPermutation reorders children by
 * building a fresh shallow clone of the element's XML node, copying children into it in the new
 * order, and swapping it into the parent. The public BuildChoiceContext compares the names the
 * schema allows with the element's existing children and returns position-keyed insertion lists,
 * the same shape that RebuildChildren consumes to merge old and new children into a new XML node.
 * GetSelectedNodes turns the grid selection into tree nodes for the first Refresh overload. Both
 * Refresh overloads save the edit position and navigate before rebuilding, and only when something
 * changed do they rebuild the tree from the document, replace the root node and redraw the grid.
 */
namespace XmlEditor
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Schema;

    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Reorders an element's children so that new position p holds the old child
        /// shuffle_order[p]. Returns false when the order is the identity or the element is the
        /// document itself, and true otherwise. This includes the case where the element has no XML
        /// node, where the tree children are left untouched.
        /// </summary>
        private bool ApplyPermutation(XmlTreeNode element, List<int> shuffle_order)
        {
            XmlDocument document;
            XmlNode newNode;
            XmlNode lastWhitespace;
            XmlNode childNode;
            XmlNode copiedNode;
            XmlNode whitespace;
            XmlNode sibling;
            XmlNode parentNode;
            XmlTreeNode child;
            XmlTreeNode next;
            XmlTreeNode shuffled;
            // These three lists run in parallel: entry n of each describes one child whose tree
            // node must be relinked to new XML nodes once the new parent is complete.
            List<XmlTreeNode> list = new List<XmlTreeNode>();
            List<XmlNode> nodes_for_prev_elements = new List<XmlNode>();
            List<XmlNode> nodes_for_next_elements = new List<XmlNode>();
            int count = shuffle_order.Count;
            bool flag = true;
            // The check starts at index 1. If shuffle_order is a permutation and every later
            // position maps to itself, position 0 must map to itself too.
            for (int i = 1; i < count; i++)
            {
                if (shuffle_order[i] != i)
                {
                    flag = false;
                    break;
                }
            }
            if (flag)
            {
                return false;
            }
            if (element.XmlNode != null)
            {
                document = UiHelper.GetOwnerDocument(element.XmlNode);
                // The selection is remapped before the children are reordered, so that it stays on
                // the same positions. With shuffle_order [1,0] and StartNode at index 0, StartNode
                // becomes old child 1, which is placed at index 0 below.
                if (this.Builder.HasSelection && (this.Builder.StartNode.Parent == element))
                {
                    int index = this.Builder.StartNode.IndexInParent;
                    int num3 = shuffle_order[index];
                    this.Builder.StartNode = element.ChildrenOrEmpty[num3];
                    index = this.Builder.EndNode.IndexInParent;
                    num3 = shuffle_order[index];
                    this.Builder.EndNode = element.ChildrenOrEmpty[num3];
                }
                // The document node has no parent to swap a clone into, so the reordering stops
                // here. The selection has already been remapped at this point.
                if (element.XmlNode == document)
                {
                    return false;
                }
                // Only a shallow clone is made, so the children are added below in the new order
                // and do not come along from the original.
                newNode = element.XmlNode.CloneNode(false);
                // A trailing whitespace child is held back and appended once after all children,
                // so the closing indentation stays at the end whatever the new order.
                lastWhitespace = element.XmlNode.LastChild;
                if (!UiHelper.IsWhitespace(lastWhitespace))
                {
                    lastWhitespace = null;
                }
                int childCount = element.ChildCount;
                // The position runs in the new order, while child.NextSibling below is still read
                // from the old order, because Children is only replaced after this loop.
                for (int position = 0; position < childCount; position++)
                {
                    int index = shuffle_order[position];
                    child = element.Children[index];
                    childNode = child.XmlNode;
                    if (childNode != null)
                    {
                        // Attribute children are not copied into the new node. They are recorded so
                        // their text can be re-linked against the new parent and their own
                        // whitespace or node.
                        if (child.IsAttribute)
                        {
                            list.Add(child);
                            nodes_for_prev_elements.Add(newNode);
                            // An attribute whose preceding node differs from its own node passes
                            // that preceding node as the second value; otherwise it passes itself.
                            if (child.XmlNode != child.PrecedingXmlNode)
                            {
                                nodes_for_next_elements.Add(child.PrecedingXmlNode);
                            }
                            else
                            {
                                nodes_for_next_elements.Add(child.XmlNode);
                            }
                        }
                        else
                        {
                            // The child's leading whitespace is cloned just ahead of its copy, so
                            // indentation moves with the child.
                            if (UiHelper.IsWhitespace(child.PrecedingXmlNode))
                            {
                                whitespace = newNode.AppendChild(child.PrecedingXmlNode.Clone());
                            }
                            else
                            {
                                whitespace = null;
                            }
                            copiedNode = newNode.AppendChild(UiHelper.CopyNode(childNode));
                            list.Add(child);
                            nodes_for_prev_elements.Add(copiedNode);
                            nodes_for_next_elements.Add(whitespace);
                            // Nodes that sit between this child's XML node and the next tree
                            // child's XML node have no tree node of their own. They are copied
                            // right after this child, so they travel with it. The copying stops
                            // before the next child's leading whitespace, which is cloned when
                            // that child is placed.
                            next = child.NextSibling;
                            if (next == null)
                            {
                                for (sibling = childNode.NextSibling; (sibling != null) && (sibling != lastWhitespace); sibling = sibling.NextSibling)
                                {
                                    newNode.AppendChild(UiHelper.CopyNode(sibling));
                                }
                            }
                            else
                            {
                                sibling = childNode.NextSibling;
                                // Tree siblings without an XML node give no boundary to stop at,
                                // so the search skips ahead to the next sibling that has one, or
                                // to the last sibling.
                                while ((next.XmlNode == null) && (next.NextSibling != null))
                                {
                                    next = next.NextSibling;
                                }
                                if (next.XmlNode != null)
                                {
                                    while ((sibling != null) && ((sibling != next.XmlNode) && (sibling != next.PrecedingXmlNode)))
                                    {
                                        newNode.AppendChild(UiHelper.CopyNode(sibling));
                                        sibling = sibling.NextSibling;
                                    }
                                }
                                else
                                {
                                    // No later sibling has an XML node, so the copying runs up to
                                    // the held-back trailing whitespace, as it does for the last
                                    // child.
                                    while ((sibling != null) && (sibling != lastWhitespace))
                                    {
                                        newNode.AppendChild(UiHelper.CopyNode(sibling));
                                        sibling = sibling.NextSibling;
                                    }
                                }
                            }
                        }
                    }
                }
                if (lastWhitespace != null)
                {
                    newNode.AppendChild(UiHelper.CopyNode(lastWhitespace));
                }
                // The relinking happens only after newNode holds every copy. Non-attribute
                // children are given their copied node and cloned whitespace, and attributes are
                // given the new parent.
                for (int n = 0; n < list.Count; n++)
                {
                    list[n].UpdateNodeText(nodes_for_prev_elements[n], nodes_for_next_elements[n]);
                }
                list.Clear();
                nodes_for_prev_elements.Clear();
                nodes_for_next_elements.Clear();
                List<XmlTreeNode> shuffled_children = new List<XmlTreeNode>();
                for (int position = 0; position < childCount; position++)
                {
                    int index = shuffle_order[position];
                    shuffled = element.Children[index];
                    // For the first member of a group, Row and Column are reset to -1 as the child
                    // moves to its new place.
                    if (shuffled.IsInGroup && (shuffled.GroupIndex == 0))
                    {
                        shuffled.Row = -1;
                        shuffled.Column = -1;
                    }
                    shuffled_children.Add(shuffled);
                    shuffled.IndexInParent = position;
                }
                // The tree children list is replaced before the XML swap, and IndexInParent has
                // already been set to each child's new position.
                element.Children = shuffled_children;
                parentNode = element.XmlNode.ParentNode;
                parentNode.ReplaceChild(newNode, element.XmlNode);
                element.XmlNode = newNode;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when the anchor cell of the selection holds a grouped node whose own
        /// anchor cell (Row, Column) is not among the selected cells. In other words, the anchor
        /// lies inside a group's area but away from the cell where that node starts.
        /// </summary>
        public bool CanEditCurrent()
        {
            XmlTreeNode element;
            GridModel model = this.selection;
            if (((model != null) && (model.AnchorRow >= 0)) && (model.StartColumn >= 0))
            {
                element = model.GetNode(model.AnchorRow, model.StartColumn);
                if (((element != null) && element.IsInGroup) && !model.IsCellSelected(element.Row, element.Column))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks at the node in the start cell of the selection. A marked node with SourceIndex
        /// &gt;= 0 takes priority and is handled by MoveCells, which always reports true. Otherwise
        /// an expanded grouped node is handled by MoveLines. Any other case, or an empty or invalid
        /// start cell, returns false.
        /// </summary>
        internal bool TryExpandAt(int level)
        {
            XmlTreeNode element;
            bool flag2 = false;
            bool flag3 = false;
            GridModel model = this.selection;
            if (((model.StartRow >= 0) && (model.StartColumn >= 0)) && ((element = model.GetNode(model.StartRow, model.StartColumn)) != null))
            {
                if (element.IsMarked && (element.SourceIndex >= 0))
                {
                    flag2 = true;
                }
                if (element.IsInGroup && !element.IsCollapsed)
                {
                    flag3 = true;
                }
            }
            if (flag2)
            {
                this.MoveCells(level);
                return true;
            }
            if (flag3)
            {
                return this.MoveLines(level);
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the given nodes, or the selected nodes when none are given. It does nothing
        /// unless editing is allowed, the bottom panel is open, and the selection has valid start
        /// and end rows.
        /// </summary>
        internal void Refresh(bool recursive, List<XmlTreeNode> nodes)
        {
            if (this.Scheme.AllowEditing)
            {
                if (this.IsBottomPanelOpen && (this.selection.StartRow >= 0) && (this.selection.EndRow >= 0))
                {
                    // The previous cursor is kept so it can be restored after the work, whether or
                    // not any nodes were found.
                    Cursor currentCursor = UiHelper.SetCursor(Cursors.WaitCursor);
                    if (nodes == null)
                    {
                        nodes = this.GetSelectedNodes();
                    }
                    if (nodes.Count > 0)
                    {
                        bool flag = false;
                        // The edit position is saved and navigation is settled before RebuildNodes
                        // runs, so that the rebuild works on the current view.
                        this.SaveEditPosition();
                        this.NavigateImmediate(true, true);
                        this.RefreshTableView(true);
                        this.RebuildNodes(nodes, recursive, ref flag);
                        // RebuildNodes reports through flag whether the XML changed. Only then is
                        // the tree rebuilt from the document, which must happen before
                        // ReplaceRootNode and RebuildGrid use the new root.
                        if (flag)
                        {
                            this.UpdateDocument();
                            this.ReplaceRootNode(this.rootNode, false);
                            this.RebuildGrid(false, true);
                            this.ShowCell(false);
                            this.IsModified = true;
                            this.EndEdit();
                        }
                        // The editor is closed whenever there were nodes to process, even when
                        // nothing changed.
                        this.CloseEditor(false);
                    }
                    UiHelper.SetCursor(currentCursor);
                }
            }
        }

        /// <summary>
        /// The XML document was changed directly, so the tree is built from it again and
        /// numbered afresh.
        /// </summary>
        private void UpdateDocument()
        {
            XmlDocument document = this.Document;
            // A new root with index 0 replaces the old tree entirely. Tree nodes held from before
            // this call no longer belong to the current tree.
            this.rootNode = new XmlTreeNode(0, document, null, this.Changes);
            this.BuildNodeTree(this.rootNode, document, null, this.Changes, false, false);
            // The change tracker is rebuilt last because it needs the finished tree.
            this.ChangeTracker.Rebuild(this.rootNode);
        }

        /// <summary>
        /// Inserts the suggested children into the element and refreshes the grid when the insert
        /// changed anything. Either null argument makes this a no-op.
        /// </summary>
        internal void Refresh(XmlTreeNode element, List<KeyValuePair<int, string>> suggested_element_names)
        {
            if ((element != null) && (suggested_element_names != null))
            {
                bool flag = false;
                this.SaveEditPosition();
                Cursor currentCursor = UiHelper.SetCursor(Cursors.WaitCursor);
                this.NavigateImmediate(true, true);
                // Pending edits of the element are written first, so that RebuildChildren copies
                // its current XML.
                this.ApplyNodeChanges(element);
                this.RebuildChildren(element, suggested_element_names, true, ref flag);
                if (flag)
                {
                    this.UpdateDocument();
                    this.ReplaceRootNode(this.rootNode, false);
                    this.RebuildGrid(false, true);
                    this.IsModified = true;
                    this.EndEdit();
                }
                this.CloseEditor(false);
                UiHelper.SetCursor(currentCursor);
            }
        }

        /// <summary>
        /// Collects the names the schema allows under an element by using the nearest XML node,
        /// which is the element's own node or an ancestor's when the element has none yet. Text and
        /// attribute nodes get an empty result.
        /// </summary>
        private ParticleInfo BuildChoiceContext(XmlTreeNode element)
        {
            ParticleInfo info = new ParticleInfo();
            if (((element != null) && !element.IsTextNode) && !element.IsAttribute)
            {
                XmlNode node;
                XmlTreeNode ancestor;
                // Only element nodes and nodes with type None are looked up. Other node types
                // return the empty info.
                if ((element.NodeType == XmlNodeType.Element) || (element.NodeType == XmlNodeType.None))
                {
                    StringLists lists = this.BuildNamePath(element);
                    // A leading "@a" entry with an empty note is put at the front of both lists,
                    // which keeps them the same length.
                    lists.Names.Insert(0, "@a");
                    lists.Notes.Insert(0, "");
                    if (element.XmlNode != null)
                    {
                        node = element.XmlNode;
                    }
                    else
                    {
                        // A node with no XML node yet uses the nearest ancestor that has one. With
                        // no such ancestor, null is passed on.
                        ancestor = element.FindParentWithXmlNode();
                        if (ancestor != null)
                        {
                            node = ancestor.XmlNode;
                        }
                        else
                        {
                            node = null;
                        }
                    }
                    this.Model.CollectCompletions(lists, node, ref info);
                }
            }
            return info;
        }

        /// <summary>
        /// Walks the schema entries in order against the element's existing child names and returns
        /// insertion lists keyed by child position. suggested_element_names holds the required
        /// missing names, and the list with ambiguity tokens also holds optional names and the
        /// other branches of choices. The two strings hold the same names, one per line. A missing
        /// suggested_names is built from the element. The info is returned so callers can reuse it.
        /// </summary>
        internal ParticleInfo BuildChoiceContext(XmlTreeNode element, ParticleInfo suggested_names, out string suggested_names_text, out string optional_suggested_names_text, out List<KeyValuePair<int, string>> suggested_element_names, out List<KeyValuePair<int, string>> suggested_element_names_with_ambiguity_tokens)
        {
            suggested_element_names = new List<KeyValuePair<int, string>>();
            suggested_element_names_with_ambiguity_tokens = new List<KeyValuePair<int, string>>();
            suggested_names_text = "";
            optional_suggested_names_text = "";
            if (suggested_names == null)
            {
                suggested_names = this.BuildChoiceContext(element);
            }
            if (suggested_names.NameCount > 0)
            {
                // The index of a name in this list is used directly as the index of the child in
                // ChildrenOrEmpty below. Attribute names carry a leading "@" and are expected
                // ahead of element names.
                List<string> childNames = element.GetChildNames(true);
                int found;
                int nameCount = childNames.Count;
                // firstElement is the index of the first non-attribute name, or the list length
                // when there is none. Attributes are searched only in front of it.
                int firstElement = nameCount;
                for (int position = 0; position < nameCount; position++)
                {
                    if (!childNames[position].StartsWith("@", StringComparison.Ordinal))
                    {
                        firstElement = position;
                        break;
                    }
                }
                // nextPosition is a cursor through the element children that only moves forward. A
                // schema entry matches only at or after the previous match, and each suggestion is
                // keyed to the position where it would be inserted.
                int nextPosition = firstElement;
                string previousName = null;
                // repeatCount counts consecutive schema entries with the same (prefixed) name. For
                // names a, a, b it runs 1, 2, 1.
                int repeatCount = 1;
                XmlSchemaChoice previousChoice = null;
                int count = suggested_names.NameCount;
                for (int i = 0; i < count; i++)
                {
                    XmlSchemaChoice choice = suggested_names.Choices[i];
                    // flag marks an entry that belongs to a choice, and flag2 marks the later
                    // entries of that same choice. Only the first alternative of a choice can
                    // become a required suggestion.
                    bool flag = choice != null;
                    bool flag2 = flag && (choice == previousChoice);
                    previousChoice = choice;
                    string str2 = suggested_names.Names[i];
                    // Entries flagged in IsChoice are treated as attributes and matched with an
                    // "@" prefix.
                    bool isAttribute = suggested_names.IsChoice[i];
                    if (isAttribute)
                    {
                        str2 = "@" + str2;
                    }
                    if (str2 == previousName)
                    {
                        repeatCount++;
                    }
                    else
                    {
                        repeatCount = 1;
                        previousName = str2;
                    }
                    // Entries with MinOccurs -1 are skipped, though they still update previousName
                    // and previousChoice above.
                    decimal d = suggested_names.MinOccurs[i];
                    if (d != -1M)
                    {
                        int choiceMatch = -1;
                        int choiceEnd = -1;
                        // At the first entry of a choice, every consecutive entry of the same
                        // choice is scanned. choiceEnd becomes the last of them, and choiceMatch
                        // becomes the first child index at or after the cursor whose name matches
                        // any alternative.
                        if (flag && !flag2)
                        {
                            for (int j = i; j < count; j++)
                            {
                                if (suggested_names.Choices[j] != choice)
                                {
                                    break;
                                }
                                choiceEnd = j;
                                if (choiceMatch < 0)
                                {
                                    int num4 = childNames.IndexOf(suggested_names.Names[j], nextPosition);
                                    if (num4 >= 0)
                                    {
                                        choiceMatch = num4;
                                    }
                                }
                            }
                        }
                        if (isAttribute)
                        {
                            found = childNames.IndexOf(str2, 0, firstElement);
                        }
                        else if (nextPosition >= nameCount)
                        {
                            // The cursor has passed the last child, so every remaining element
                            // entry counts as missing.
                            found = -1;
                        }
                        else if (choiceMatch < 0)
                        {
                            // When the next schema entry repeats this name, it is left to match
                            // the next child itself. Otherwise this entry takes up to MaxOccurs
                            // minus repeatCount further identical children in a row.
                            found = childNames.IndexOf(str2, nextPosition);
                            if (found >= 0)
                            {
                                bool flag4 = true;
                                if (((i + 1) < count) && (suggested_names.Names[i + 1] == str2))
                                {
                                    flag4 = false;
                                }
                                if (flag4)
                                {
                                    decimal maxOccurs = suggested_names.MaxOccurs[i];
                                    // For example, with MaxOccurs 3, repeatCount 1 and children a,
                                    // a, a, b, found moves from 0 to 2 and the cursor ends at 3.
                                    // MaxOccurs of -1 or 0 takes no extra children.
                                    if (((maxOccurs != -1M) && (maxOccurs > 0M)) && (maxOccurs > repeatCount))
                                    {
                                        maxOccurs -= repeatCount;
                                        while ((maxOccurs > 0M) && ((found + 1) < nameCount))
                                        {
                                            if (childNames[found + 1] != str2)
                                            {
                                                break;
                                            }
                                            found++;
                                            maxOccurs -= 1M;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A matched choice consumes its whole group, so the loop continues
                            // after choiceEnd.
                            found = choiceMatch;
                            i = choiceEnd;
                        }
                        if (found < 0)
                        {
                            // An optional missing name goes only to the ambiguity list and the
                            // optional text, keyed at the current cursor.
                            if (d == 0M)
                            {
                                suggested_element_names_with_ambiguity_tokens.Add(new KeyValuePair<int, string>(nextPosition, str2));
                                optional_suggested_names_text = optional_suggested_names_text + str2 + Environment.NewLine;
                            }
                            else
                            {
                                // For a required name with MinOccurs above 1, the following schema
                                // entries with the same name are counted together as one
                                // suggestion. Two missing "item" entries yield two list items and
                                // the text "item (2)".
                                int repeat = 1;
                                if (d > 1M)
                                {
                                    for (int k = i + 1; k < count; k++)
                                    {
                                        if (str2 != suggested_names.Names[k])
                                        {
                                            break;
                                        }
                                        repeat++;
                                    }
                                }
                                if (repeat == 1)
                                {
                                    suggested_element_names_with_ambiguity_tokens.Add(new KeyValuePair<int, string>(nextPosition, str2));
                                    optional_suggested_names_text = optional_suggested_names_text + str2 + Environment.NewLine;
                                    // Later alternatives of a choice are offered only as optional,
                                    // so one missing choice never yields several required
                                    // insertions.
                                    if (!flag2)
                                    {
                                        suggested_element_names.Add(new KeyValuePair<int, string>(nextPosition, str2));
                                        suggested_names_text = suggested_names_text + str2 + Environment.NewLine;
                                    }
                                }
                                else
                                {
                                    for (int m = 0; m < repeat; m++)
                                    {
                                        suggested_element_names_with_ambiguity_tokens.Add(new KeyValuePair<int, string>(nextPosition, str2));
                                    }
                                    optional_suggested_names_text = optional_suggested_names_text + str2 + " (" + repeat.ToString() + ")" + Environment.NewLine;
                                    if (!flag2)
                                    {
                                        for (int m = 0; m < repeat; m++)
                                        {
                                            suggested_element_names.Add(new KeyValuePair<int, string>(nextPosition, str2));
                                        }
                                        suggested_names_text = suggested_names_text + str2 + " (" + repeat.ToString() + ")" + Environment.NewLine;
                                    }
                                    // The counted repeats are skipped so they are not suggested
                                    // again.
                                    i += repeat - 1;
                                }
                            }
                        }
                        else
                        {
                            // A child that matches is unmarked, and so is its source node when it
                            // has one.
                            XmlTreeNode child = element.ChildrenOrEmpty[found];
                            if (child.IsMarked)
                            {
                                child.SetMarkedState(false);
                            }
                            child = child.SourceNode;
                            if ((child != null) && child.IsMarked)
                            {
                                child.SetMarkedState(false);
                            }
                            // Attributes are searched from index 0 and do not move the cursor over
                            // element children.
                            if (!isAttribute)
                            {
                                nextPosition = found + 1;
                            }
                        }
                    }
                }
            }
            return suggested_names;
        }

        /// <summary>
        /// Appends a tree node's XML to the parent being rebuilt. An attribute node is re-parented
        /// in place. Any other node is appended as a copy, with the whitespace template cloned
        /// ahead of it, and the copy is returned.
        /// </summary>
        private XmlTreeNode AttachNode(XmlTreeNode node, XmlNode parent, XmlNode whitespace)
        {
            // A node without an XML node gets one created first. If it still has none, the node is
            // returned unchanged and nothing is appended.
            if (node.XmlNode == null)
            {
                node.CreateMissingXmlNodes(this.IsJsonMode);
            }
            if (node.XmlNode != null)
            {
                if (node.IsAttribute)
                {
                    // An attribute node that is its own leading whitespace has a flag set for the
                    // new parent before it is re-parented.
                    if (node.PrecedingXmlNode == node.XmlNode)
                    {
                        node.SetNodeRecursiveFlag(parent);
                    }
                    node.SetNodeRecursive(parent);
                    return node;
                }
                // A non-attribute node is appended as a copy, and the returned tree node is the
                // one produced by AppendNodeCopy rather than the node passed in.
                XmlNode copy = UiHelper.CopyNode(node.XmlNode);
                XmlTreeNode element = node.AppendNodeCopy(copy);
                node = element;
                XmlNode whitespaceNode = null;
                // The whitespace clone is appended ahead of the node so it becomes the node's
                // leading whitespace. With no template, PrecedingXmlNode is set to null.
                if (whitespace != null)
                {
                    whitespaceNode = parent.AppendChild(whitespace.Clone());
                }
                node.PrecedingXmlNode = whitespaceNode;
                parent.AppendChild(node.XmlNode);
            }
            return node;
        }

        /// <summary>
        /// Builds a shallow clone of the element's XML node and fills it by merging the old
        /// children with new children made from suggested_element_names. Each key is the old-child
        /// index to insert before, and an "@" prefix marks an attribute. Keys must not decrease.
        /// With replaceInDocument set, the clone replaces the original in its parent. It returns
        /// null and leaves changed alone for an empty list, and otherwise sets changed and returns
        /// the clone.
        /// </summary>
        private XmlNode RebuildChildren(XmlTreeNode element, List<KeyValuePair<int, string>> suggested_element_names, bool replaceInDocument, ref bool changed)
        {
            List<XmlTreeNode> elementsList = new List<XmlTreeNode>();
            int count = suggested_element_names.Count;
            int nextIndex = 0;
            int key = -1;
            if (count == 0)
            {
                return null;
            }
            // The element must already have an XML node, since its owner document is read from it
            // on the next line.
            XmlNode parent = element.XmlNode;
            XmlDocument ownerDocument = parent.OwnerDocument;
            XmlNode parentNode = parent.ParentNode;
            XmlNode fragment = parent.CloneNode(false);
            bool flag = false;
            int childCount = element.ChildCount;
            XmlNode whitespace = null;
            XmlNode closingWhitespace = null;
            // Scanning from the end, the leading whitespace of the last element child that has
            // both nodes becomes the whitespace template. If that child's leading node is not
            // whitespace, one more such child is tried. flag records that an existing child was
            // found, so no probe child is needed.
            for (int i = childCount - 1; i >= 0; i--)
            {
                XmlTreeNode child = element.ChildrenOrEmpty[i];
                if ((!child.IsTextNode && !child.IsAttribute) && ((child.PrecedingXmlNode != null) && (child.XmlNode != null)))
                {
                    if (UiHelper.IsWhitespace(child.PrecedingXmlNode))
                    {
                        flag = true;
                        whitespace = child.PrecedingXmlNode;
                        break;
                    }
                    if (flag)
                    {
                        break;
                    }
                    flag = true;
                }
            }
            if (count > 0)
            {
                KeyValuePair<int, string> pair = suggested_element_names[count - 1];
                // When the last insertion is an element, one trailing empty text child (or a text
                // marker whose first child has an empty name) is removed. The element also leaves
                // its group, so element content can be added without leftover empty text.
                if (!pair.Value.StartsWith("@", StringComparison.Ordinal))
                {
                    for (int j = childCount - 1; j >= 0; j--)
                    {
                        XmlTreeNode child = element.ChildrenOrEmpty[j];
                        bool flag3 = false;
                        if (child.IsTextMarker)
                        {
                            if (child.ChildrenOrEmpty[0].Name.Length == 0)
                            {
                                flag3 = true;
                            }
                        }
                        else if ((child.IsTextNode && !child.IsAttribute) && (child.Name.Length == 0))
                        {
                            flag3 = true;
                        }
                        if (flag3)
                        {
                            element.Group = null;
                            element.RemoveChildAt(child.IndexInParent);
                            childCount--;
                            changed = true;
                            break;
                        }
                    }
                }
            }
            // The old children are snapshotted after that removal, and the keys index into this
            // snapshot.
            List<XmlTreeNode> oldChildren = new List<XmlTreeNode>(element.ChildrenOrEmpty);
            // When no element child gave a whitespace template, a temporary dummy child is created
            // against a deep copy of the XML. This shows which whitespace would be generated
            // before and after a new child without touching the real node.
            if (!flag)
            {
                if (element.XmlNode == null)
                {
                    changed = true;
                    element.CreateMissingXmlNodes(this.IsJsonMode);
                }
                XmlNode original = element.XmlNode;
                XmlNode copy = UiHelper.CopyNode(original);
                element.XmlNode = copy;
                XmlTreeNode dummy = new XmlTreeNode(null, element, -1, "dummy");
                dummy.CreateMissingXmlNodes(this.IsJsonMode);
                if (UiHelper.IsWhitespace(dummy.PrecedingXmlNode))
                {
                    whitespace = dummy.PrecedingXmlNode;
                }
                // The whitespace that follows the dummy becomes the closing whitespace, falling
                // back to the element's own leading whitespace. Without leading whitespace, no
                // closing whitespace is used either.
                if (UiHelper.IsWhitespace(dummy.XmlNode.NextSibling))
                {
                    closingWhitespace = dummy.XmlNode.NextSibling;
                }
                else
                {
                    closingWhitespace = element.PrecedingXmlNode;
                }
                if (whitespace == null)
                {
                    closingWhitespace = null;
                }
                // The dummy is removed and the original node restored before the element is
                // pointed at the fragment.
                element.RemoveChildAt(dummy.IndexInParent);
                element.XmlNode = original;
            }
            element.XmlNode = fragment;
            XmlTreeNode previous = null;
            int copied = 0;
            int position = 0;
            while (position < count)
            {
                KeyValuePair<int, string> pair2 = suggested_element_names[position];
                key = pair2.Key;
                // The old children that come before this key are attached first, so the new
                // children land at the requested position.
                for (int k = copied; k < key; k++)
                {
                    previous = oldChildren[k];
                    previous = this.AttachNode(previous, fragment, whitespace);
                    elementsList.Add(previous);
                    previous.IndexInParent = nextIndex;
                    nextIndex++;
                    copied++;
                }
                // All suggestions that share one key are inserted together, in list order.
                while ((position < count) && (suggested_element_names[position].Key == key))
                {
                    KeyValuePair<int, string> pair3 = suggested_element_names[position];
                    string name = pair3.Value;
                    bool isAttribute = false;
                    if (name.StartsWith("@", StringComparison.Ordinal))
                    {
                        isAttribute = true;
                        name = name.Substring(1);
                    }
                    changed = true;
                    XmlTreeNode newChild = new XmlTreeNode(null, element, -1, name)
                    {
                        IsAttribute = isAttribute,
                        IsModified = true,
                        IsTextNode = false,
                        IsMarked = false,
                        Index = nextIndex
                    };
                    newChild.SetMarkedState(false);
                    nextIndex++;
                    // When the next suggestion has the same name and this child differs from the
                    // previous one, the child is marked as repeated and later gets the
                    // paste-collapsed option.
                    bool sameKind = newChild.IsSameKind(previous);
                    bool repeated = false;
                    if (!sameKind && ((position + 1) < count))
                    {
                        KeyValuePair<int, string> pair4 = suggested_element_names[position + 1];
                        if (pair4.Value == suggested_element_names[position].Value)
                        {
                            repeated = true;
                        }
                    }
                    elementsList.Add(newChild);
                    // previous is only dereferenced once sameKind holds. A new child that is
                    // unlike the previous one, an attribute, or a child after a leaf or a
                    // single-text node gets one empty text child. Otherwise the previous sibling's
                    // non-text children are copied as an empty template.
                    if (!sameKind || isAttribute || (previous.ChildCount == 0) || ((previous.ChildCount == 1) && (previous.ChildrenOrEmpty[0].IsTextNode || previous.ChildrenOrEmpty[0].IsTextMarker)))
                    {
                        XmlTreeNode textChild = new XmlTreeNode(null, newChild, 0, "")
                        {
                            IsAttribute = isAttribute,
                            IsModified = true,
                            IsTextNode = true
                        };
                        textChild.SetMarkedState(false);
                        // Attribute placeholders carry the attribute flag and get default values
                        // instead of an XML node in the fragment.
                        if (isAttribute)
                        {
                            textChild.WriteToXmlNode(this.Scheme, this.Changes, this.namespaceManager);
                        }
                    }
                    else
                    {
                        for (int n = 0; n < previous.ChildCount; n++)
                        {
                            XmlTreeNode child = previous.ChildrenOrEmpty[n];
                            if (!child.IsTextNode && !child.IsTextMarker)
                            {
                                XmlTreeNode childCopy = new XmlTreeNode(child, newChild, -1, child.Name)
                                {
                                    IsModified = false
                                };
                                childCopy.SetMarkedState(false);
                                XmlTreeNode textCopy = new XmlTreeNode(null, childCopy, 0, "")
                                {
                                    IsAttribute = child.IsAttribute,
                                    IsModified = false,
                                    IsTextNode = true
                                };
                                // The empty text of each copied template child is marked, while
                                // the template child itself is left unmarked.
                                textCopy.SetMarkedState(true);
                            }
                        }
                    }
                    if (!isAttribute)
                    {
                        XmlNode whitespaceNode;
                        if (whitespace != null)
                        {
                            whitespaceNode = fragment.AppendChild(whitespace.Clone());
                        }
                        else if (newChild.PreviousNode != null)
                        {
                            // Without a whitespace template, the XML node of the previous tree
                            // node is passed as the leading node.
                            whitespaceNode = newChild.PreviousNode.XmlNode;
                        }
                        else
                        {
                            whitespaceNode = null;
                        }
                        XmlNode newXmlNode = newChild.CreateXmlNode(ownerDocument);
                        fragment.AppendChild(newXmlNode);
                        newChild.PrecedingXmlNode = whitespaceNode;
                        newChild.XmlNode = newXmlNode;
                        // Each grandchild, whether empty text or template copy, is written to the
                        // newly created XML node.
                        foreach (XmlTreeNode grandChild in newChild.ChildrenOrEmpty)
                        {
                            this.ApplyNodeChanges(grandChild);
                        }
                    }
                    // A child of the same kind as the previous one copies its collapsed state.
                    // Otherwise a repeated child uses the PasteCollapsed option.
                    if (newChild.IsSameKind(previous))
                    {
                        newChild.IsCollapsed = previous.IsCollapsed;
                    }
                    else if (repeated)
                    {
                        newChild.IsCollapsed = this.Options.PasteCollapsed;
                    }
                    previous = newChild;
                    position++;
                }
            }
            // The old children from the last key onward are attached after the insertions. With
            // nondecreasing keys, all earlier ones were attached in the loop.
            for (int i = key; i < oldChildren.Count; i++)
            {
                previous = oldChildren[i];
                previous = this.AttachNode(previous, fragment, whitespace);
                elementsList.Add(previous);
                previous.IndexInParent = nextIndex;
                nextIndex++;
            }
            // The closing whitespace is added only when the fragment does not already end with
            // whitespace. Failing that, the original's trailing whitespace is copied, which keeps
            // the end tag indented.
            if ((closingWhitespace != null) && !UiHelper.IsWhitespace(fragment.LastChild))
            {
                fragment.AppendChild(closingWhitespace.Clone());
            }
            element.Children = elementsList;
            if (!UiHelper.IsWhitespace(fragment.LastChild) && UiHelper.IsWhitespace(parent.LastChild))
            {
                fragment.AppendChild(parent.LastChild.Clone());
            }
            // A null parent node means the element sits directly under the document, so the swap
            // happens there.
            if (replaceInDocument)
            {
                XmlNode container = parentNode;
                if (container == null)
                {
                    container = ownerDocument;
                }
                if (parent != null)
                {
                    container.ReplaceChild(fragment, parent);
                }
                else
                {
                    container.AppendChild(fragment);
                }
            }
            // The element leaves its group, and so does the group's first member, because its
            // children have changed.
            if (element.IsInGroup && (element.Group != null))
            {
                element.Group.Members[0].Group = null;
                element.Group = null;
            }
            changed = true;
            return fragment;
        }

        /// <summary>
        /// Collects the tree nodes behind the selected cells, row by row. Within a row, the column
        /// skips over the span of each node handled. num is the row step, which is the tallest span
        /// met in the row and at least 1.
        /// </summary>
        internal List<XmlTreeNode> GetSelectedNodes()
        {
            List<XmlTreeNode> list = new List<XmlTreeNode>();
            bool flag = this.CanEditCurrent();
            int num = 1;
            int row = this.selection.StartRow;
            while (row <= this.selection.EndRow)
            {
                num = 1;
                for (int column = this.selection.StartColumn; column <= this.selection.EndColumn; column++)
                {
                    if (!this.selection.IsCellSelected(row, column))
                    {
                        continue;
                    }
                    XmlTreeNode node = this.selection.GetNode(row, column);
                    if (node == null)
                    {
                        continue;
                    }
                    // Only the cell where a node starts is processed here. Cells that a spanning
                    // node merely covers go to the else branch.
                    if ((node.Row == row) && (node.Column == column))
                    {
                        // A marked node with SourceIndex >= 0 in the first selected row ends the
                        // scan of that row.
                        if ((row == this.selection.StartRow) && (node.IsMarked && (node.SourceIndex >= 0)))
                        {
                            column = this.selection.EndColumn;
                        }
                        else if (!node.IsFirstChildOfGroup)
                        {
                            // A grouped node adds every member of its group. The columns and rows
                            // then skip the header's spans, with a row step of at least RowSpan +
                            // 1.
                            if (node.IsInGroup && (node.Group != null))
                            {
                                list.AddRange(node.Group.Members);
                                XmlTreeNode header = node.Group.Header;
                                TextLayout layout = header.LayoutSource;
                                if (layout != null)
                                {
                                    column += header.ColumnSpan;
                                    num = Math.Max(num, header.RowSpan + 1);
                                }
                            }
                            else
                            {
                                // Attributes are never collected. A text node contributes its
                                // parent when that parent has SourceIndex >= 0, and any other node
                                // is added itself.
                                if (!node.IsAttribute)
                                {
                                    if (node.IsTextNode)
                                    {
                                        XmlTreeNode parent = node.Parent;
                                        if ((parent != null) && (parent.SourceIndex >= 0))
                                        {
                                            list.Add(parent);
                                        }
                                    }
                                    else
                                    {
                                        list.Add(node);
                                    }
                                }
                                // The loop's own increment moves one column past the span. A node
                                // at column 2 with ColumnSpan 3 sends the scan to column 6.
                                if (node.ColumnSpan > 0)
                                {
                                    column += node.ColumnSpan;
                                }
                                num = Math.Max(num, 1 + node.RowSpan);
                            }
                        }
                    }
                    else if ((node.Column == column) && (node.IsInGroup && (node.Group != null)))
                    {
                        // A covered cell of a group is used only when CanEditCurrent holds. The
                        // row is turned into a line index counted from header.Row + 2, and the
                        // member is added only when the row is the top row of that line's bounds.
                        if (flag)
                        {
                            XmlTreeNode header = node.Group.Header;
                            if (header != null)
                            {
                                TextLayout layout = header.LayoutSource;
                                if (layout != null)
                                {
                                    // For example, with header.Row 5 and row 9 the line index is
                                    // 2. If its bounds start at top 2, then 5 + 2 + 2 = 9 matches,
                                    // and the member for that line is added.
                                    Rectangle rectangle = layout.GetBounds(row - header.Row - 2, -1, -1, -1);
                                    int top = rectangle.Top;
                                    int num5 = header.Row + 2 + top;
                                    if (row == num5)
                                    {
                                        int num6 = layout.IndexOfLine(row - header.Row - 2);
                                        list.Add(node.Group.Members[num6]);
                                    }
                                    // The layout's columns are skipped, and the row step grows to
                                    // the height of the line's bounds.
                                    column += layout.ColumnCount;
                                    num = Math.Max(num, rectangle.Height);
                                }
                            }
                        }
                    }
                }
                // The next row is the current row plus the tallest span handled in it, so rows
                // that span cells cover are not scanned again.
                row += num;
            }
            return list;
        }
    }
}
