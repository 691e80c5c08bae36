/*
 * Builds a new table block from names and counts, removes or ungroups the selected rows of an
 * expanded group, switches single-node editing on and off, finds runs of same-named siblings, and
 * rebinds the namespaces of markup parsed on its own. ShowInsertDialog fills an InsertRequest, and
 * InsertNodeWithCursor passes it to InsertNode. InsertNode writes the block as XML text, parses it
 * in a separate document, imports it into the source document and builds a node tree from it.
 * CopyNamespaceDeclarations then rebinds that tree before it is shown through ReplaceRootNode. All
 * these methods share the editor's selection, rootNode, Builder state, IsModified and the actions
 * recorded through Context.Dispatcher, and most of them find their node from selection.StartRow or
 * CurrentRow and CurrentColumn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

using System.Windows.Forms;
using System.Xml;

namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
        #region PasteTagForm

        /// <summary>
        /// Works out how many columns the clipboard's first line holds, shows NameInputForm near
        /// the mouse and copies the entered names and counts into request. Returns true only when
        /// the dialog closes with OK. Because request is passed by ref, the caller sees every field
        /// set here, including ColumnCount on Cancel.
        /// </summary>
        private bool ShowInsertDialog(ref InsertRequest request)
        {
            string strFragment = UiHelper.GetClipboardText(Context.IsAborted, Context.IsSyntaxHighlighted);
            string strFirstLine = "";
            int iLength = strFragment.Length;
            int iIndex = 0;
            // Leading CR and LF characters are skipped so that a fragment starting with blank
            // lines still yields a first line; for "\r\nA\tB\r\n" iIndex ends at 2.
            while (iIndex < iLength)
            {
                if ((strFragment[iIndex] == '\r') || (strFragment[iIndex] == '\n'))
                    ++iIndex;
                else
                    break;
            }

            // The character at iIndex is never a line break, so a found break always gives
            // iLineLength > 0. With no break at all, iFound is -1 and the whole rest is taken,
            // e.g. "A\tB" gives iLineLength -1 and the else branch. Empty or all-break text leaves
            // strFirstLine "".
            int iFound = strFragment.IndexOfAny(new char[2] { '\r', '\n' }, iIndex);
            int iLineLength = iFound - iIndex;
            if (iLineLength > 0)
                strFirstLine = strFragment.Substring(iIndex, iLineLength);
            else if (iFound < 0)
                strFirstLine = strFragment.Substring(iIndex);

            // ColumnCount stays 0 when the first line is empty or reads as XML text; otherwise it
            // counts the fields of the first line only.
            request.ColumnCount = 0;
            if (strFirstLine.Length > 0)
            {
                if (!UiHelper.IsXmlText(strFirstLine))
                {
                    // The separator text is used only when the option is on and the text is
                    // non-empty; otherwise tabs split. "a;b;c" with separator ";" gives 3, "a\tb"
                    // gives 2, and a line with no separator in it still counts 1.
                    bool bStringDelimiter = Options.UseSeparatorPaste && Options.SeparatorPasteText.Length > 0;
                    int iColumns;
                    if (bStringDelimiter)
                        iColumns = strFirstLine.Split(new string[1] { Options.SeparatorPasteText }, StringSplitOptions.None).Count();
                    else
                        iColumns = strFirstLine.Split('\t').Count();
                    request.ColumnCount = iColumns;
                }
            }

            NameInputForm lForm = new NameInputForm(request);

            // The dialog opens 100 px left of and 400 px above the mouse. It is then pulled back
            // inside the working area's right and bottom edges and held at or below its top. A
            // mouse at Y 300 gives y -100, which becomes 0.
            Point pt = Cursor.Position;
            int x = (pt.X - 100);
            int y = (Cursor.Position.Y - 400);

            if ((x + lForm.Width) >= AppContext.WorkingArea.Width)
                x = (AppContext.WorkingArea.Width - lForm.Width);
            if (y < 0)
                y = 0;
            if ((y + lForm.Height) >= AppContext.WorkingArea.Height)
                y = (AppContext.WorkingArea.Height - lForm.Height);

            lForm.Left = x;
            lForm.Top = y;

            // Modal. Only the OK path copies the five dialog fields back; ColumnCount keeps the
            // value counted from the clipboard either way.
            DialogResult res = lForm.ShowDialog();
            if (res == DialogResult.OK)
            {
                request.TableName = lForm.TableName;
                request.AttributeName = lForm.AttributeName;
                request.ElementName = lForm.ElementName;
                request.TableCount = lForm.TableCount;
                request.AttributeCount = lForm.AttributeCount;
                lForm = null;
                return true;
            }
            else
            {
                lForm = null;
                return false;
            }
        }

        /// <summary>
        /// Shows the wait cursor while saving the edit position, inserting and closing the editor,
        /// then restores the previous cursor. Returns the node InsertNode picked for selection,
        /// which may be null.
        /// </summary>
        private XmlTreeNode InsertNodeWithCursor(bool bUseClipboard, InsertRequest request)
        {
            Cursor cSaveCursor = UiHelper.SetCursor(Cursors.WaitCursor);
            SaveEditPosition();
            XmlTreeNode iiParentToSelect = InsertNode(bUseClipboard, request);
            CloseEditor(false);
            UiHelper.SetCursor(cSaveCursor);
            return iiParentToSelect;
        }

        /// <summary>
        /// Inserts an empty placeholder node at the cursor, builds two identical table rows as XML
        /// text, parses and imports them, and shows them in the grid. Returns the first member of
        /// the matched group when TryMatchNodes succeeds on a grouped node, otherwise null.
        /// </summary>
        private XmlTreeNode InsertNode(bool bUseClipboard, InsertRequest request)
        {
            XmlTreeNode iiNodeXMLToSelect = null;
            // The action is recorded before any check, so it is recorded even when the cursor
            // position rules out an insert. Its arguments are table count, attribute count, 1 or 0
            // for the clipboard flag, and table name.
            Context.Dispatcher.RecordAction(this, EditCommand.InsertTable, new object[] { request.TableCount, request.AttributeCount, bUseClipboard ? 1 : 0, request.TableName });
            // Without a current cell nothing happens and null is returned.
            if (selection.CurrentRow >= 0 && selection.CurrentColumn >= 0)
            {
                XmlTreeNode iiCurrent = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);
                // A row-number cell shows the table's header node; the row picked there is the
                // member on the cursor's line.
                iiCurrent = NodeAtCursor(iiCurrent);
                if (iiCurrent != null)
                {
                    bool bEnvelope = (iiCurrent.IsAttribute && iiCurrent.IsTextNode);
                    bool bDocElem = false;
                    if (iiCurrent.Parent != null)
                    {
                        bDocElem = (iiCurrent.IsTextNode && (iiCurrent.Parent.Name == "<Text>"));
                    }
                    bool bAttribute = (iiCurrent.SourceIndex >= 0);
                    // Nothing is inserted at the top level, into read-only nodes, on an attribute
                    // text node, on an attribute (SourceIndex >= 0) or under a "<Text>" parent.
                    if ((iiCurrent.Parent != rootNode) && (iiCurrent.IsEditable()) && (!bEnvelope) && (!bAttribute) && (!bDocElem))
                    {
                        NavigateImmediate(false, true);
                        int iPosition;
                        // For an attribute current node, the new block goes before the next
                        // non-attribute sibling, or after the last child if there is none. It is
                        // never placed before the parent's first child position.
                        if (iiCurrent.IsAttribute)
                        {
                            XmlTreeNode iiParent = iiCurrent.Parent;
                            int iChildCount = iiParent.ChildCount;
                            // Worked case: a parent with AttributeCount 2 and children [a1, a2]
                            // and the cursor on a1. The start value is 1, the index of the last
                            // child. The loop finds no non-attribute sibling, so the clamp lifts
                            // it to 2. With children [a1, a2, e1] the loop stops at e1 and gives 2
                            // directly.
                            if (iChildCount > 0)
                                iPosition = iiParent.Children[iChildCount - 1].IndexInParent;
                            else
                                iPosition = 0;
                            for (int iChild = iiCurrent.IndexInParent + 1; iChild < iChildCount; ++iChild)
                            {
                                if (iiParent.Children[iChild].IsAttribute == false)
                                {
                                    iPosition = iiParent.Children[iChild].IndexInParent;
                                    break;
                                }
                            }
                            if (iPosition < iiParent.AttributeCount)
                                iPosition = iiParent.AttributeCount;
                        }
                        else
                        {
                            // Without the clipboard the block goes at the current node's own
                            // index, in front of it. With the clipboard it goes after the node, or
                            // after its whole group.
                            iPosition = iiCurrent.IndexInParent;
                            if (bUseClipboard == true)
                            {
                                if (iiCurrent.IsInGroup == true)
                                {
                                    XmlTreeNode tmpNode = iiCurrent;
                                    // The walk moves forward while siblings share the current
                                    // GroupId. If siblings 3, 4 and 5 are in the group and 6 is
                                    // not, the cursor on 3 gives position 6. If 5 is the last
                                    // sibling, the walk stops there and the increment below also
                                    // gives 6.
                                    while ((tmpNode.GroupId == iiCurrent.GroupId) && (tmpNode.NextSibling != null))
                                        tmpNode = tmpNode.NextSibling;
                                    iPosition = tmpNode.IndexInParent; // Insert before next element.
                                    if ((tmpNode.GroupId == iiCurrent.GroupId) && (tmpNode.NextSibling == null))
                                        ++iPosition; // Insert after last node
                                }
                                else
                                    ++iPosition;
                            }
                        }

                        string strIdentLevel = iiCurrent.DocumentTypeInfo(false);

                        // The placeholder marks where the block goes. It is created unmarked and
                        // gets its backing XML nodes right away, because its XmlNode is needed
                        // below for namespace lookups and, on failure, for removal.
                        XmlTreeNode iiBlockStart = new XmlTreeNode(null, iiCurrent.Parent, iPosition, strIdentLevel);
                        iiBlockStart.SetMarkedState(false);
                        iiBlockStart.CreateMissingXmlNodes(IsJsonMode);

                        // Invalid element:
                        if (iiCurrent.Parent.SourceIndex >= 0 && (iiCurrent.Parent.IsMarked & iiCurrent.Parent.IsWhitespace))
                            iiCurrent.Parent.SetMarkedState(false);

                        // A parent that is still marked is unmarked and gets its own missing XML
                        // nodes created too, as the placeholder's were just above.
                        if (iiCurrent.Parent.IsMarked) // Mixed?
                        {
                            iiCurrent.Parent.SetMarkedState(false);
                            iiCurrent.Parent.CreateMissingXmlNodes(IsJsonMode);
                        }

                        // A text node is created as child 0 of the placeholder and set unmarked.
                        XmlTreeNode iiMask = new XmlTreeNode((XmlTreeNode)null, iiBlockStart, 0, "")
                        {
                            IsTextNode = true
                        };
                        iiMask.SetMarkedState(false);

                        // The earlier flag is kept so that the catch block can put it back when
                        // parsing or import fails.
                        bool bWasModified = IsModified;
                        IsModified = true;

                        string strXMLBuffer = "";
                        var sbBuffer = new StringBuilder();
                        {
                            StringBuilder sbFragment = new StringBuilder();
                            {
                                string strPrefix = "";
                                {
                                    string strPrefixColon = "";
                                    {
                                        string strPrefixXmlns = "";
                                        {
                                            // The namespace and prefix in force at the
                                            // placeholder's position are the defaults for the new
                                            // table element.
                                            string strNamespace = iiBlockStart.GetNamespace(out strPrefix);

                                            // A prefix written in the table name overrides them:
                                            // "ns:Table" gives prefix "ns" and name "Table", and
                                            // the namespace is looked up for "ns" from the
                                            // placeholder's XML node. request.TableName itself is
                                            // shortened here.
                                            int iColonIndex = request.TableName.IndexOf(':');
                                            if (iColonIndex >= 0)
                                            {
                                                strPrefix = request.TableName.Substring(0, iColonIndex);
                                                request.TableName = request.TableName.Substring(iColonIndex + 1);
                                                strNamespace = iiBlockStart.XmlNode.GetNamespaceOfPrefix(strPrefix);
                                            }

                                            // With a prefix, element names get "ns:" and the
                                            // declaration attribute becomes "xmlns:ns"; with none,
                                            // both pieces stay empty.
                                            if (strPrefix.Length > 0)
                                            {
                                                strPrefixColon = strPrefix + ":";
                                                strPrefixXmlns = ":" + strPrefix;
                                            }

                                            // The placeholder's inner value is used as the text
                                            // between tags. When it is non-empty, a tab is added
                                            // before each child element.
                                            string strIndent = iiBlockStart.InnerValue;
                                            string strPaddRows = (strIndent.Length == 0 ? "" : "\t");

                                            // The wrapper elements give the rows a single document
                                            // element so that the text parses as a whole document;
                                            // the tree is later built from that wrapper.
                                            sbBuffer.Append("<root><row><column>" + strIndent);

                                            sbFragment.Append("<" + strPrefixColon + request.TableName);

                                            // TableCount decides the attributes of the table
                                            // element. With 1, a single bare name is used; with
                                            // more, names are numbered from 1; with 0, none are
                                            // written.
                                            int iColsCount = request.TableCount;

                                            // The xmlns declaration is written only when the
                                            // placeholder has an XML node and a non-empty
                                            // namespace was found.
                                            if ((iiBlockStart.XmlNode != null) && (strNamespace.Length > 0))
                                                sbFragment.Append(" xmlns" + strPrefixXmlns + "=\"" + strNamespace + "\"");

                                            if (iColsCount == 1)
                                                sbFragment.Append(" " + request.AttributeName + "=\"\"");
                                            else
                                            {
                                                for (int i = 1; i <= iColsCount; ++i)
                                                    sbFragment.Append(" " + request.AttributeName + i.ToString() + "=\"\"");
                                            }

                                            sbFragment.Append(">");

                                            // AttributeCount decides how many empty child elements
                                            // follow, named in the same single or numbered way.
                                            iColsCount = request.AttributeCount;
                                            if (iColsCount == 1)
                                            {
                                                string strName = request.ElementName;
                                                // An element name that already carries a colon keeps
                                                // its own prefix; otherwise the table's prefix is
                                                // put in front.
                                                if (!strName.Contains(':'))
                                                    strName = strPrefixColon + strName;
                                                sbFragment.Append(strIndent + strPaddRows + "<" + strName + ">");
                                                sbFragment.Append("</" + strName + ">");
                                            }
                                            else
                                            {
                                                for (int i = 1; i <= iColsCount; ++i)
                                                {
                                                    string strName = request.ElementName + i.ToString();
                                                    if (!strName.Contains(':'))
                                                        strName = strPrefixColon + strName;
                                                    sbFragment.Append(strIndent + strPaddRows + "<" + strName + ">");
                                                    sbFragment.Append("</" + strName + ">");
                                                }
                                            }
                                            sbFragment.Append(strIndent);

                                            sbFragment.Append("</" + strPrefixColon + request.TableName + ">");

                                            // The fragment is appended twice, joined by the indent
                                            // text, giving two identical rows. Example: table "T",
                                            // attribute "a", TableCount 2, element "e",
                                            // AttributeCount 1, no prefix and no indent give <T
                                            // a1="" a2=""><e></e></T> twice inside the wrapper.
                                            sbBuffer.Append(sbFragment.ToString());
                                            sbBuffer.Append(strIndent);
                                            sbBuffer.Append(sbFragment.ToString());

                                            if (strIndent.Length > 0)
                                                sbBuffer.Append(Environment.NewLine);

                                            sbBuffer.Append("</column></row></root>");

                                            strXMLBuffer = sbBuffer.ToString();

                                            // Drawing is suspended here until EndUpdate below, on
                                            // both the success and the failure path. The grid is
                                            // rebuilt so that the placeholder has a cell that can
                                            // be selected before the parse.
                                            UiHelper.BeginUpdate(Grid);
                                            RebuildGrid(false, false);
                                            selection.SelectRange(false, true, iiBlockStart.Row, iiBlockStart.Column, iiBlockStart.RowSpan, iiBlockStart.ColumnSpan);
                                            selection.SetCursor(iiBlockStart.Row, iiBlockStart.Column, iiBlockStart.RowSpan, iiBlockStart.ColumnSpan);

                                            try
                                            {
                                                // Whitespace is kept so that the indent text
                                                // survives as nodes. A null XmlResolver means no
                                                // external resources are fetched while loading.
                                                PreservingXmlDocument xmlDocument = new PreservingXmlDocument();
                                                xmlDocument.PreserveWhitespace = true;
                                                xmlDocument.XmlResolver = null;
                                                xmlDocument.LoadXml(strXMLBuffer);

                                                // The first load runs on the raw text, so malformed
                                                // text is caught below. When TryProtectEntities
                                                // rewrites the buffer, the document is cleared and
                                                // loaded again from the new text.
                                                if (Changes.TryProtectEntities(ref strXMLBuffer))
                                                {
                                                    xmlDocument.RemoveAll();
                                                    xmlDocument.LoadXml(strXMLBuffer);
                                                }

                                                // The buffer starts with "<root>" and has no
                                                // declaration, so FirstChild is the wrapper element.
                                                XmlNode xndSelectionXml = xmlDocument.FirstChild;

                                                XmlDocument xdSource = (XmlDocument)rootNode.XmlNode;
                                                // A node from another XmlDocument cannot be added
                                                // directly, so the wrapper is deep-imported into the
                                                // source document first.
                                                XmlNode ndNewXML = xdSource.ImportNode(xndSelectionXml, true);

                                                XmlTreeNode iiNewXML = new XmlTreeNode(0, ndNewXML, null, Changes);
                                                // The node tree is built from the imported XML and
                                                // rebound against the placeholder's namespace scope
                                                // before it is passed to ReplaceRootNode.
                                                BuildNodeTree(iiNewXML, ndNewXML, null, Changes, false, true);
                                                CopyNamespaceDeclarations(iiBlockStart, iiNewXML, xmlDocument, xdSource, namespaceManager);
                                                ReplaceRootNode(iiNewXML, true);

                                                // When PasteCollapsed is set, each grandchild of the
                                                // new tree is passed to ExpandSubtree.
                                                if (Options.PasteCollapsed)
                                                {
                                                    foreach (XmlTreeNode iiAttribute1 in iiNewXML.ChildrenOrEmpty)
                                                    {
                                                        foreach (XmlTreeNode iiAttribute2 in iiAttribute1.ChildrenOrEmpty)
                                                        {
                                                            ExpandSubtree(iiAttribute2);
                                                        }
                                                    }
                                                }

                                                XmlTreeNode iiNewLastChild;
                                                // When the matched last node is grouped, the walk
                                                // goes back over previous siblings with the same
                                                // GroupId. For group siblings 4, 5 and 6 with 6
                                                // matched, the walk returns 4.
                                                if (TryMatchNodes(iiNewXML, false, out iiNewLastChild))
                                                {
                                                    if ((iiNewLastChild != null) && (iiNewLastChild.IsInGroup == true))
                                                    {
                                                        int iOldParent = iiNewLastChild.GroupId;
                                                        XmlTreeNode iiCommonParent;
                                                        do
                                                        {
                                                            iiCommonParent = iiNewLastChild.PreviousSibling;
                                                            if ((iiCommonParent == null) || (iiCommonParent.GroupId != iOldParent))
                                                                break;
                                                            iiNewLastChild = iiCommonParent;
                                                        }
                                                        while (iiCommonParent != null);
                                                        iiNodeXMLToSelect = iiNewLastChild;
                                                    }
                                                }
                                            }
                                            catch (System.Exception ex)
                                            {
                                                // Runtime error: the empty block is taken out
                                                // again and the error is shown.
                                                UiHelper.RemoveXmlNode(iiBlockStart.XmlNode, iiBlockStart.PrecedingXmlNode, iiBlockStart.NextSibling);
                                                // The placeholder is taken out of the node tree too,
                                                // after its XML node was removed.
                                                iiBlockStart.Parent.RemoveChildAt(iiBlockStart.IndexInParent);
                                                IsModified = bWasModified;
                                                UiHelper.ShowMessage(8, "", ex.Message, MessageBoxButtons.OK);
                                            }

                                            // This runs on both paths: the root is shown again,
                                            // the selection is put back on the placeholder's cell,
                                            // and the EndUpdate pairs with the BeginUpdate above.
                                            ReplaceRootNode(rootNode, false);
                                            RebuildGrid(false, false);
                                            selection.SelectRange(false, true, iiBlockStart.Row, iiBlockStart.Column, iiBlockStart.RowSpan, iiBlockStart.ColumnSpan);
                                            selection.SetCursor(iiBlockStart.Row, iiBlockStart.Column, iiBlockStart.RowSpan, iiBlockStart.ColumnSpan);

                                            RebuildGrid(false, false);
                                            UiHelper.EndUpdate(Grid);
                                            RefreshView();
                                            RefreshCell();
                                            ScrollToCell(iiBlockStart.Row, iiBlockStart.Column, iiBlockStart.RowSpan, iiBlockStart.ColumnSpan);
                                            EndEdit();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Stays null when the cursor rules out an insert, when the parse fails or when no
            // grouped match was found.
            return iiNodeXMLToSelect;
        }

        #endregion

        #region Insert Sibling | Parent

        /// <summary>
        /// Top-level and null nodes never qualify. A grouped node qualifies when its cell is not
        /// selected. The edited node qualifies unless it belongs to a group of more than one
        /// member, e.g. an edited node in a group of 3 gives false. Any other node gives false.
        /// </summary>
        internal bool CanRemoveNode(XmlTreeNode node)
        {
            if ((node != null) && (node.Parent != rootNode))
            {
                if ((node.IsInGroup) && (!selection.IsCellSelected(node.Row, node.Column)))
                    return true;

                if (node == Builder.EditedNode)
                {
                    bool bCanRemove = true;
                    if (node.IsInGroup == true)
                    {
                        if (node.Group != null && node.Group.Count > 1)
                            bCanRemove = false;
                    }
                    return bCanRemove;
                }
            }
            return false;
        }

        /// <summary>
        /// Elements only, or nodes of type None: not top level, not locked, attribute, text,
        /// grouped or invalid.
        /// </summary>
        internal bool IsPlainElement(XmlTreeNode node)
        {
            // IsLocked2 belongs to the editor, not the node, so while it is set every node gives
            // false.
            return ((node != null) && (node.Parent != rootNode) && (!IsLocked2) && (!node.IsAttribute) && (!node.IsTextNode) && (!node.IsInGroup) && (!node.IsWhitespace) && ((node.NodeType == XmlNodeType.None) || (node.NodeType == XmlNodeType.Element)));
        }

        /// <summary>
        /// True when neither neighbour is of the same kind as the node. With TableContinuous off
        /// and the node in a group, the neighbours are the adjacent group members. At either end of
        /// the group, the plain sibling stays the neighbour on that side.
        /// </summary>
        internal bool IsUnattachedNode(XmlTreeNode node)
        {
            XmlTreeNode iiPreviousSibling = node.PreviousSibling;
            XmlTreeNode iiNextSibling = node.NextSibling;

            if ((!Options.TableContinuous) && (node.GroupIndex >= 0) && (node.Group != null))
            {
                if (node.GroupIndex + 1 < node.Group.Count)
                    iiNextSibling = node.Group.Members[node.GroupIndex + 1];
                if (node.GroupIndex > 0)
                    iiPreviousSibling = node.Group.Members[node.GroupIndex - 1];
            }

            if ((!node.IsSameKind(iiNextSibling)) && (!node.IsSameKind(iiPreviousSibling)))
                return true;

            return false;
        }

        internal bool HasChildren(XmlTreeNode node)
        {
            return (node.ChildCount > 0);
        }

        #endregion

        #region Join | Split | Ungroup

        internal bool CanUnwrapSelection()
        {
            if ((selection.StartRow >= 0) && (selection.CurrentColumn >= 0))
            {
                XmlTreeNode lCurrent = selection.GetNode(selection.StartRow, selection.CurrentColumn);
                if (lCurrent != null)
                {
                    if (lCurrent == Builder.EditedNode)
                        return false;

                    if ((lCurrent.IsInGroup == true) && (!lCurrent.IsCollapsed))
                    {
                        NodeGroup llselection = lCurrent.Group;
                        int iStart = lCurrent.LayoutSource.IndexOfLine(selection.StartRow - llselection.Header.Row - 2);
                        int iLast = lCurrent.LayoutSource.IndexOfLine(selection.EndRow - llselection.Header.Row - 2);
                        if (iStart == 0 && iLast == (llselection.Count - 1))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the wait cursor around BeginEditingNode and then restores the previous one.
        /// </summary>
        internal void BeginEditingNodeWithCursor()
        {
            Cursor cCurOld = UiHelper.SetCursor(Cursors.WaitCursor);
            BeginEditingNode();
            UiHelper.SetCursor(cCurOld);
        }

        /// <summary>
        /// Puts one plain element into editing mode. It must not be grouped, text, an attribute or
        /// whitespace, and its type must be None or Element. The method records two actions, sets
        /// Builder.EditedNode, expands the node, redraws the grid and moves cursor and range onto
        /// its cell.
        /// </summary>
        internal void BeginEditingNode()
        {
            if ((selection.StartRow >= 0) && (selection.CurrentColumn >= 0))
            {
                XmlTreeNode lCurrent = selection.GetNode(selection.StartRow, selection.CurrentColumn);
                if ((lCurrent != null) && (!lCurrent.IsInGroup) && (!lCurrent.IsTextNode) && (!lCurrent.IsAttribute) && (!lCurrent.IsWhitespace))
                {
                    if ((lCurrent.NodeType == XmlNodeType.None) || (lCurrent.NodeType == XmlNodeType.Element))
                    {
                        Context.Dispatcher.RecordAction(this, EditCommand.AddPendingLines, null);
                        Context.Dispatcher.RecordAction(this, EditCommand.AddSwitchLine, new object[] { "E", 1, 0, 0 });

                        Builder.EditedNode = lCurrent;
                        lCurrent.IsCollapsed = false;
                        lCurrent.ResetChildPositions();
                        // ReplaceRootNode is called with the unchanged root so that the change to
                        // EditedNode is in place before the grid is rebuilt.
                        ReplaceRootNode(rootNode, false);

                        UiHelper.BeginUpdate(Grid);
                        RebuildGrid(false, false);
                        selection.ClearSelection(true);

                        // The four values are the node's row, column, row span and column span,
                        // passed in that order to the cursor, the range and the scroll.
                        int iRStart = lCurrent.Row;
                        int iRLast = lCurrent.Column;
                        int iIndex = lCurrent.RowSpan;
                        int iEndIndex = lCurrent.ColumnSpan;
                        selection.SetCursor(iRStart, iRLast, iIndex, iEndIndex);
                        selection.SetRange(iRStart, iRLast, iIndex, iEndIndex);
                        ScrollToCell(iRStart, iRLast, iIndex, iEndIndex);

                        ShowCell(false);

                        UiHelper.EndUpdate(Grid);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the wait cursor around EndEditingNode and then restores the previous one.
        /// </summary>
        internal void EndEditingNodeWithCursor()
        {
            Cursor cCurOld = UiHelper.SetCursor(Cursors.WaitCursor);
            EndEditingNode();
            UiHelper.SetCursor(cCurOld);
        }

        /// <summary>
        /// Leaving editing mode on the edited node clears it and rebuilds the grid, and nothing is
        /// recorded. On an expanded group row, the selected lines become a Builder range through
        /// SelectNodeRange, and the cursor is moved to that range's first node.
        /// </summary>
        internal void EndEditingNode()
        {
            if ((selection.StartRow >= 0) && (selection.CurrentColumn >= 0))
            {
                XmlTreeNode lCurrent = selection.GetNode(selection.StartRow, selection.CurrentColumn);
                if (lCurrent != null)
                {
                    if (lCurrent == Builder.EditedNode)
                    {
                        Builder.EditedNode = null;
                        ReplaceRootNode(rootNode, false);
                        RebuildGrid(false, true);
                        return;
                    }

                    if ((lCurrent.IsInGroup == true) && (!lCurrent.IsCollapsed) && (lCurrent.Group != null))
                    {
                        NodeGroup llselection = lCurrent.Group;
                        int iStart = lCurrent.LayoutSource.IndexOfLine(selection.StartRow - llselection.Header.Row - 2);
                        int iLast = lCurrent.LayoutSource.IndexOfLine(selection.EndRow - llselection.Header.Row - 2) + 1;

                        Context.Dispatcher.RecordAction(this, EditCommand.AddPendingLines, null);
                        Context.Dispatcher.RecordAction(this, EditCommand.AddSwitchLine, new object[] { "E", 1, 0, 0 });

                        SelectNodeRange(llselection, iStart, iLast);

                        UiHelper.BeginUpdate(Grid);
                        RebuildGrid(false, false);

                        // RangeStart is set by SelectNodeRange above, so the cursor lands on the
                        // first node of the selected range.
                        // A table row has no cell of its own: it is selected as its line of the table.
                        GoToNode(Builder.StartNode, false);

                        UiHelper.EndUpdate(Grid);
                    }
                }
            }
        }

        /// <summary>
        /// The first node is member iFirst. The end is member iLast while it is inside the group;
        /// otherwise it is a following same-named non-text sibling, or, if there is none, first
        /// itself. The selection parameter hides the field of the same name.
        /// </summary>
        internal void SelectNodeRange(NodeGroup selection, int iFirst, int iLast)
        {
            int iLines = selection.Count;

            Builder.EditedNode = null;

            XmlTreeNode first;
            XmlTreeNode end;
            first = selection.Members[iFirst];
            end = first;
            if (iLast < iLines)
            {
                end = selection.Members[iLast];
            }
            else
            {
                // Past the group's end, a same-named non-text sibling counts as one more line. A
                // second one right after it adds one more to iLines, though end stays on the
                // first.
                XmlTreeNode iiMerger = selection.Members[iLines - 1].NextSibling;
                if ((iiMerger != null) && (!iiMerger.IsTextNode) && (iiMerger.Name == selection.Members[0].Name))
                {
                    end = iiMerger;
                    iLines++;
                    XmlTreeNode iiOther = iiMerger.NextSibling;
                    if ((iiOther != null) && (!iiOther.IsTextNode) && (iiMerger.Name == iiOther.Name))
                        iLines++;
                }
            }

            Builder.SetRange(first, end);
            // Example with 4 members: iFirst 1 and iLast 3 unmark member 0 and, since 3 equals
            // iLines - 1, member 3. iFirst 0 and iLast 1 unmark and expand member 0, which is both
            // first and the one-line range.
            if (iFirst == 1)
                selection.Members[0].SetMarkedState(false);
            if ((iFirst + 1) == iLast)
                first.SetMarkedState(false);
            if (iLast == (iLines - 1))
                end.SetMarkedState(false);
            if ((iFirst + 1) == iLast)
            {
                first.IsCollapsed = false;
            }

            // ReplaceRootNode is called with the unchanged root so that the new range and marks
            // take effect.
            ReplaceRootNode(rootNode, false);
        }

        #endregion

        #region Ungroup Selection

        /// <summary>
        /// Runs the normal (non-envelope) search and keeps only the true or false result.
        /// </summary>
        internal bool FindSiblingRun(XmlTreeNode node)
        {
            XmlTreeNode iiMergerFirstChild;
            XmlTreeNode iiMergerLastChild;
            XmlTreeNode iiOrphanFirstChild;
            XmlTreeNode iiOrphanLastChild;
            return FindSiblingRun(node, false, out iiMergerFirstChild, out iiMergerLastChild, out iiOrphanFirstChild, out iiOrphanLastChild);
        }

        /// <summary>
        /// In envelope mode, finds a run of at least two same-named, non-attribute children of the
        /// node's parent. In normal mode, widens the selected siblings outward to the full run of
        /// same-named element siblings. All outputs are null whenever false is returned.
        /// </summary>
        internal bool FindSiblingRun(XmlTreeNode node, bool bEnvelope, out XmlTreeNode mergerFirstChild, out XmlTreeNode mergerLastChild, out XmlTreeNode orphanFirstChild, out XmlTreeNode orphanLastChild)
        {
            mergerFirstChild = null;
            mergerLastChild = null;
            orphanFirstChild = null;
            orphanLastChild = null;

            // Envelope mode needs Builder.HasEnvelope and normal mode needs Builder.HasSelection;
            // either missing, or a null node, returns false.
            if ((node == null) || (bEnvelope ? (!Builder.HasEnvelope) : (!Builder.HasSelection)))
                return false;

            XmlTreeNode firstSelectedRowSibling = Builder.FirstSelectedSibling(node, bEnvelope);

            // The first selected sibling must share the node's parent; otherwise there is no run
            // to widen.
            if (firstSelectedRowSibling.Parent != node.Parent)
                return false;

            XmlTreeNode lastSelectedRowSibling = Builder.LastSelectedSibling(node, bEnvelope);

            if (bEnvelope)
            {
                XmlTreeNode lSelMerger = node.Parent;
                int index = 0;
                XmlTreeNode lStartMerger = null;
                // rows holds at most three matches, and index counts the current run up to 2.
                // Every further match overwrites rows[2], so it ends as the last match of the run.
                // A non-match resets the run unless two matches were already seen, which ends the
                // scan.
                XmlTreeNode[] rows = new XmlTreeNode[3];
                int llen = lSelMerger.ChildCount;
                string lTagName = firstSelectedRowSibling.Name;
                // Example: children [x, T, T, T, y] fill rows with the three T's. The scan stops
                // at y, giving merger T1 to T1 and orphans T2 to T3.
                for (int i = 0; i < llen; ++i)
                {
                    XmlTreeNode lMerger = lSelMerger.ChildrenOrEmpty[i];
                    bool lTagRow = ((!lMerger.IsAttribute) && (lMerger.Name == lTagName));

                    if (lTagRow == true)
                    {
                        // Select the envelope rows:
                        rows[index] = lMerger;
                        if (index < 2)
                        {
                            ++index;
                        }
                    }
                    else
                    {
                        if (index > 1)
                            break;
                        index = 0;
                    }

                    // A matching, non-whitespace grouped child moves i to the index of its group's
                    // last member, so the scan goes on after the whole group. That child becomes
                    // the end of the merger range.
                    if (lMerger.IsInGroup && lMerger.Group != null)
                    {
                        if (lTagRow && (!lMerger.IsWhitespace))
                        {
                            i = lMerger.Group.Members[lMerger.Group.Count - 1].IndexInParent;
                            lStartMerger = lSelMerger.ChildrenOrEmpty[i];
                        }
                    }
                }

                // It is not an envelope if one of the envelope rows have not been found:
                if (index <= 1)
                    return false;

                mergerFirstChild = rows[0];
                if (lStartMerger == null)
                    lStartMerger = mergerFirstChild;
                mergerLastChild = lStartMerger;
                orphanFirstChild = rows[1];
                orphanLastChild = (rows[2] != null ? rows[2] : rows[1]);
                return true;
            }

            // In normal mode the orphans are the selected bounds, and the merger range grows
            // outward from them over non-text siblings with the same name. Example: [a, T, T*, T*,
            // T, b] with the starred nodes selected gives merger T at 1 to T at 4 and orphans 2 to
            // 3.
            orphanFirstChild = firstSelectedRowSibling;
            orphanLastChild = lastSelectedRowSibling;

            XmlTreeNode iiTMergerStart = firstSelectedRowSibling;
            XmlTreeNode iiTMergerEnd = lastSelectedRowSibling;
            string strName = iiTMergerStart.Name;
            XmlTreeNode iiTmp = iiTMergerStart;
            while (iiTmp != null)
            {
                if ((iiTmp.IsTextNode == true) || (iiTmp.Name != strName))
                    iiTmp = null;
                else
                {
                    iiTMergerStart = iiTmp;
                    iiTmp = iiTMergerStart.PreviousSibling;
                }
            }
            iiTmp = iiTMergerEnd;
            while (iiTmp != null)
            {
                if ((iiTmp.IsTextNode == true) || (iiTmp.Name != strName))
                    iiTmp = null;
                else
                {
                    iiTMergerEnd = iiTmp;
                    iiTmp = iiTMergerEnd.NextSibling;
                }
            }
            mergerFirstChild = iiTMergerStart;
            mergerLastChild = iiTMergerEnd;
            return true;
        }

        /// <summary>
        /// True when any member on the selected lines of an expanded group reports that it is not
        /// group-ordered.
        /// </summary>
        internal bool HasUnresolvedSelection()
        {
            if (selection.StartRow >= 0 && selection.CurrentColumn >= 0)
            {
                XmlTreeNode lCurrent = selection.GetNode(selection.StartRow, selection.CurrentColumn);
                if (lCurrent != null)
                {
                    if ((lCurrent.IsInGroup == true) && (!lCurrent.IsCollapsed))
                    {
                        NodeGroup llselection = lCurrent.Group;
                        int iStart = lCurrent.LayoutSource.IndexOfLine(selection.StartRow - llselection.Header.Row - 2);
                        int iLast = lCurrent.LayoutSource.IndexOfLine(selection.EndRow - llselection.Header.Row - 2);
                        for (int i = iStart; i <= iLast; ++i)
                        {
                            XmlTreeNode row = lCurrent.Group.Members[i];
                            if (!row.IsGroupOrdered())
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the wait cursor while saving the edit position, removing and closing the editor,
        /// then restores the previous cursor.
        /// </summary>
        internal void RemoveSelectedNodesWithCursor()
        {
            Cursor cSaveCursor = UiHelper.SetCursor(Cursors.WaitCursor);
            SaveEditPosition();
            RemoveSelectedNodes();
            CloseEditor(false);
            UiHelper.SetCursor(cSaveCursor);
        }

        /// <summary>
        /// Works only on an expanded group. For each selected member that is not group-ordered, its
        /// children are fetched by source index, passed to DiscardNodes and moved back in at
        /// position 0. ReloadAll and the modified flag follow only when at least one member was
        /// handled; ShowCell and RefreshView run either way.
        /// </summary>
        internal void RemoveSelectedNodes()
        {
            XmlTreeNode lCurrent;
            bool bUngrouped = false;
            if ((selection.StartRow >= 0) && (selection.CurrentColumn >= 0))
            {
                lCurrent = selection.GetNode(selection.StartRow, selection.CurrentColumn);
                if (lCurrent != null)
                {
                    if ((lCurrent.IsInGroup == true) && (!lCurrent.IsCollapsed))
                    {
                        NavigateImmediate(false, true);
                        NodeGroup llselection = lCurrent.Group;
                        int iStart = lCurrent.LayoutSource.IndexOfLine(selection.StartRow - llselection.Header.Row - 2);
                        int iLast = lCurrent.LayoutSource.IndexOfLine(selection.EndRow - llselection.Header.Row - 2);
                        List<XmlTreeNode>[] lMergersDeleteList;
                        for (int i = iStart; i <= iLast; ++i)
                        {
                            XmlTreeNode row = llselection.Members[i];
                            if (!row.IsGroupOrdered())
                            {
                                lMergersDeleteList = row.GetChildrenBySourceIndex();
                                UiHelper.DiscardNodes(lMergersDeleteList, null);
                                row.MoveChildren(lMergersDeleteList, 0);
                                bUngrouped = true;
                            }
                        }

                        if (bUngrouped)
                        {
                            ReloadAll();
                            IsModified = true;
                        }

                        ShowCell(false);
                        RefreshView();
                    }
                }
            }
        }

        #endregion

        #region ChildTagGroupMerger | ParentTag

        /// <summary>
        /// Markup imported from source was parsed on its own, so its elements are bound as that
        /// parse saw them. Placed at target, an element takes the namespace its prefix has there:
        /// a declaration in the markup counts first, then target's scope. An element bound
        /// otherwise is made again in document with that namespace. Declarations that repeat
        /// target's scope are dropped; the others are made known to manager.
        /// </summary>
        private void CopyNamespaceDeclarations(XmlTreeNode target, XmlTreeNode tree, XmlDocument source, XmlDocument document, XmlNamespaceManager manager)
        {
            // The scope is the placeholder's own XML node, or the nearest ancestor that has one,
            // and may be null. Only the tree's children and their descendants are rebound, not the
            // wrapper node itself.
            XmlTreeNode scopeNode = target.XmlNode != null ? target : target.FindParentWithXmlNode();
            XmlNode scope = scopeNode != null ? scopeNode.XmlNode : null;
            foreach (XmlTreeNode child in tree.ChildrenOrEmpty.ToList())
            {
                RebindNamespaces(child, scope, document, manager);
            }
        }

        /// <summary>
        /// Drops redundant declarations, registers the rest, and rebuilds the element when the
        /// namespace it resolves to differs from its current binding. It then recurses into all
        /// child nodes with the same scope and lists copied first.
        /// </summary>
        private void RebindNamespaces(XmlTreeNode node, XmlNode scope, XmlDocument document, XmlNamespaceManager manager)
        {
            XmlElement element = node.XmlNode as XmlElement;
            if (element != null && !node.IsAttribute && !node.IsTextNode)
            {
                // The attributes are copied to a list because matching ones are removed from the
                // element during the loop. Only "xmlns" and "xmlns:p" attributes are handled;
                // "xmlns" stands for the default prefix "".
                foreach (XmlAttribute attribute in element.Attributes.Cast<XmlAttribute>().ToList())
                {
                    if (attribute.Name != "xmlns" && attribute.Prefix != "xmlns")
                    {
                        continue;
                    }
                    string prefix = attribute.Prefix == "xmlns" ? attribute.LocalName : "";
                    // Example: xmlns:ns="urn:a" where the scope already maps "ns" to "urn:a" is
                    // removed from the element, along with the tree node found for that
                    // declaration.
                    if (scope != null && scope.GetNamespaceOfPrefix(prefix) == attribute.Value)
                    {
                        element.Attributes.Remove(attribute);
                        XmlTreeNode declaration = node.FindChildByNameAndFlag(attribute.Name, true);
                        if (declaration != null)
                        {
                            node.RemoveChildAt(node.ChildrenOrEmpty.IndexOf(declaration));
                        }
                    }
                    else if (prefix != "xml" && (prefix.Length == 0 || attribute.Value.Length > 0))
                    {
                        manager.AddNamespace(prefix, attribute.Value);
                    }
                }
                // A declaration still present in the markup, on the element or an ancestor, takes
                // precedence. Otherwise the scope decides, where an unknown prefix yields "".
                // Without any scope the result is "".
                string namespaceUri = FindDeclaredNamespace(element, element.Prefix);
                if (namespaceUri == null)
                {
                    namespaceUri = scope != null ? scope.GetNamespaceOfPrefix(element.Prefix) : "";
                }
                // An XmlElement cannot change its namespace, so a new element is made with the
                // same prefix and local name. Attributes and children are then moved over from the
                // front until none remain, and the new element takes the old one's place under its
                // parent.
                if (namespaceUri != element.NamespaceURI)
                {
                    XmlElement rebound = document.CreateElement(element.Prefix, element.LocalName, namespaceUri);
                    while (element.Attributes.Count > 0)
                    {
                        rebound.Attributes.Append(element.Attributes[0]);
                    }
                    while (element.FirstChild != null)
                    {
                        rebound.AppendChild(element.FirstChild);
                    }
                    if (element.ParentNode != null)
                    {
                        element.ParentNode.ReplaceChild(rebound, element);
                    }
                    // The element's own cell and its attribute cells all stand on the element.
                    node.XmlNode = rebound;
                    // Child and grandchild tree nodes that still point at the old element are
                    // moved to the new one; deeper nodes with their own elements are handled by
                    // the recursion.
                    foreach (XmlTreeNode child in node.ChildrenOrEmpty)
                    {
                        if (child.XmlNode == element)
                        {
                            child.XmlNode = rebound;
                        }
                        foreach (XmlTreeNode value in child.ChildrenOrEmpty)
                        {
                            if (value.XmlNode == element)
                            {
                                value.XmlNode = rebound;
                            }
                        }
                    }
                }
            }
            foreach (XmlTreeNode child in node.ChildrenOrEmpty.ToList())
            {
                RebindNamespaces(child, scope, document, manager);
            }
        }

        /// <summary>
        /// The namespace a declaration inside the imported markup gives prefix at element, or null
        /// when the markup declares none for it.
        /// </summary>
        private string FindDeclaredNamespace(XmlElement element, string prefix)
        {
            // The default prefix looks for "xmlns", and "ns" looks for "xmlns:ns". The walk goes
            // up through ParentNode and stops at the first non-element, such as the document or a
            // missing parent, so only the parsed markup is searched.
            string name = prefix.Length == 0 ? "xmlns" : "xmlns:" + prefix;
            for (XmlNode current = element; current is XmlElement; current = current.ParentNode)
            {
                XmlAttribute declaration = current.Attributes[name];
                if (declaration != null)
                {
                    return declaration.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Shows the wait cursor while saving the edit position, applying the pending edit and
        /// closing the editor, then restores the previous cursor.
        /// </summary>
        internal void ClearSelectionWithCursor()
        {
            Cursor cSaveCursor = UiHelper.SetCursor(Cursors.WaitCursor);
            SaveEditPosition();
            ApplyPendingEdit();
            CloseEditor(false);
            UiHelper.SetCursor(cSaveCursor);
        }

        #endregion
    }
}
