/*
 * Closes the in-place cell editor and turns its text into a rename, and also holds attribute-value
 * removal and cell painting helpers. CommitEdit checks the edited text by node kind: document
 * type, comment, name syntax, attribute name and value, xml:space, and column clashes within a
 * group. It then calls RenameNode and rebuilds the grid, reselecting the edited or merged cell.
 * RenameNode renames every row's cell of a column through RenameSingleNode before renaming the
 * group's column record. The two removal methods cut attributes out of the dragged element's outer
 * XML by string replacement, then reparse it and swap it into both the XML and the tree; Mark and
 * Unmark protect matching values while the outer XML is read. The painting methods draw expander
 * boxes, grid lines with dashed group lines, and two-pixel selection and highlight borders.
 */
using System;
using System.Xml;
using System.Linq;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.ExceptionServices;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Text.RegularExpressions;


#pragma warning disable 0219, 1591  //  variable assigned but never used - CS0219,measages not documented



namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
        #region "Methods"

        /// <summary>  Closes the editing cell and saves the value/names/etc. </summary>
        /// <param name="record">Default : true</param>
        private void CommitEdit(bool record = true)
        {
            // Becomes true only when RenameNode reports a change; after the editor hides, it
            // decides whether the root is replaced and the grid rebuilt.
            bool renamed = false;
            // Set when an xmlns: prefixed attribute is committed with an empty value; a
            // placeholder value is written first and cleared again if the rename does not happen.
            bool xmlnsValueMissing = false;
            // Filled only when the user confirms a column merge, so the merged column's cell can
            // be found by name and selected once the grid is rebuilt.
            XmlTreeNode mergeTarget = null;
            string mergeName = "";
            bool mergeIsAttribute = false;
            // True when the edited text differs from the node's name; at the end it decides
            // whether CloseEditor runs after EndEdit.
            bool changed = false;
            XmlTreeNode node = null;
            XmlTreeNode valueNode = null;

            // The tooltip is cleared and any open autocomplete list is dismissed before the
            // editor's text is read.
            if (IsBottomPanelOpen)
            {
                toolTip.SetToolTip(Editor, null);

                if (IsAutoCompleteShown)
                {
                    AutoComplete.DismissList(true);
                }
            }

            // Editor.Tag holds the node being edited; when it is null only the hide-and-refocus
            // steps at the end run.
            if (Editor.Tag != null)
            {
                node = Editor.Tag as XmlTreeNode;
                string newName = Editor.PlainText;
                if (node != null)
                {
                    // An unchanged text skips every check and the rename, but the editor is still
                    // hidden below.
                    changed = node.Name != newName;
                    if (changed)
                    {
                        // A document type edit is checked against the document's DocumentType; on
                        // error a message is shown and the method returns early, leaving the
                        // editor open with its Tag set so the user can correct the text.
                        if (node.IsTextNode && node.NodeType == System.Xml.XmlNodeType.DocumentType)
                        {
                            //  DocumentType
                            var documentType = Document.DocumentType;
                            if (documentType != null)
                            {
                                var docTypeError = UiHelper.ValidateDocumentType(documentType, newName);
                                if (docTypeError != null)
                                {
                                    UiHelper.ShowMessage(8, "", docTypeError.Message, MessageBoxButtons.OK);
                                    // Focus goes back to the editor through a queued call after
                                    // the message box closes; the IsClosing check keeps a closing
                                    // form from taking focus, and TrackInvoke registers the
                                    // pending call with the controller.
                                    IAsyncResult focusResult = Editor.BeginInvoke((Action)(() =>
                                        {
                                            System.Threading.Thread.Sleep(10);
                                            if (!this.IsClosing) { Editor.Focus(); }
                                        }));
                                    Context.ServerController.TrackInvoke(focusResult, Editor, this);
                                    return;
                                }
                            }
                        }

                        // XML comment text may not contain "--" or end with "-". Text ending in a
                        // dash, such as "ab-", gets the first message; text like "a--b" gets the
                        // second. Either way the method returns with the editor still open.
                        if (node.IsTextNode && node.NodeType == System.Xml.XmlNodeType.Comment)
                        {
                            //  Comment
                            if (newName.Contains("--") || newName.EndsWith("-"))
                            {
                                // The two messages are stored as encoded byte tables and are
                                // decoded by UiHelper.Decode with the given key.
                                string message = newName.EndsWith("-")
                                    ? UiHelper.Decode(new byte[] { 248, 212, 214, 214, 222, 213, 207, 155, 216, 218, 213, 156, 207, 155, 222, 213, 223, 155, 217, 194, 155, 218, 155, 211, 194, 203, 211, 222, 213, 149 }, 187)
                                    : UiHelper.Decode(new byte[] { 107, 71, 69, 69, 77, 70, 92, 8, 75, 73, 70, 15, 92, 8, 75, 71, 70, 92, 73, 65, 70, 8, 76, 71, 93, 74, 68, 77, 8, 64, 81, 88, 64, 77, 70, 6 }, 40);
                                UiHelper.ShowMessage(8, "", message, MessageBoxButtons.OK);
                                IAsyncResult focusResult = Editor.BeginInvoke((Action)(() =>
                                    {
                                        System.Threading.Thread.Sleep(10);
                                        if (!this.IsClosing) { Editor.Focus(); }
                                    }));
                                Context.ServerController.TrackInvoke(focusResult, Editor, this);
                                return;
                            }
                        }
                        // Names are validated for element and attribute nodes, and for text nodes
                        // with a SourceIndex of 0 or more. On failure newName falls back to
                        // node.Name, so every later check sees no change and the rename is
                        // skipped.
                        if (!node.IsTextNode || node.SourceIndex >= 0)
                        {
                            //  modify name
                            try
                            {
                                var nameError = UiHelper.ValidateName(newName);
                                if (nameError != null)
                                {
                                    throw nameError;
                                }
                            }
                            catch (Exception ex)
                            {
                                UiHelper.ShowMessage(8, "", "The name is not valid!" + Environment.NewLine + ex.Message, MessageBoxButtons.OK);
                                newName = node.Name;
                            }
                        }
                        // A text node under an attribute is its value cell, so the attribute name
                        // comes from the parent; an attribute-name node takes its value from its
                        // first child, if it has one.
                        if (node.IsAttribute)
                        {
                            string attributeName = "";
                            string attributeValue = "";
                            if (node.IsTextNode)
                            {
                                if (node.Parent != null)
                                {
                                    attributeName = node.Parent.Name;
                                }
                                valueNode = node;
                                attributeValue = newName;
                            }
                            else
                            {
                                var parentNode = node.Parent;

                                //  check if new name is already existing -> not allowed (no auto-merge)
                                if (parentNode != null && parentNode.FindChildByName(newName) != null)
                                {
                                    UiHelper.ShowMessage(4, "Attribute name exists", "The attribute name '" + newName + "' already existed!" + Environment.NewLine + "This name can't be used.", MessageBoxButtons.OK);
                                    newName = node.Name;
                                }
                                // After a duplicate name has been refused, attributeName holds the
                                // old name, so nameChanged below is false and the test document is
                                // never built.
                                attributeName = newName;
                                if (node.ChildCount > 0)
                                {
                                    valueNode = node.Children[0];
                                    attributeValue = node.Children[0].Name;
                                }
                            }
                            // For a value cell this compares old and new value; for a name cell,
                            // old and new name.
                            bool nameChanged = node.Name != newName;
                            // The check runs only when there is an attribute name and a value
                            // node; an attribute without children skips it.
                            if (nameChanged && attributeName.Length > 0 && valueNode != null)
                            {
                                bool invalidName = false;
                                XmlAttribute testAttribute = null;
                                // A throwaway document with one root element lets XmlDocument
                                // itself judge the pair: CreateAttribute throws on an invalid
                                // name.
                                XmlDocument testDocument = new XmlDocument();
                                XmlNode testRoot = testDocument.CreateElement("root");
                                testDocument.AppendChild(testRoot);
                                try
                                {
                                    testAttribute = testDocument.CreateAttribute(attributeName);
                                }
                                catch (Exception ex)
                                {
                                    UiHelper.ShowMessage(8, "", "The attribute name is not valid!" + Environment.NewLine + ex.Message, MessageBoxButtons.OK);
                                    newName = node.Name;
                                    invalidName = true;
                                }

                                if (!invalidName)
                                {
                                    if (attributeValue.Length == 0 && attributeName.StartsWith("xmlns:", StringComparison.Ordinal))
                                    {
                                        //  xmlns prefix missing, setting it after filling missing attribute value
                                        xmlnsValueMissing = true;
                                        // The placeholder stands in for the missing value while
                                        // the attribute is tested and is written to the value node
                                        // before the rename.
                                        attributeValue = "-";
                                    }

                                    testAttribute.Value = attributeValue;
                                    testRoot.Attributes.Append(testAttribute);

                                    try
                                    {
                                        // Serializing the test document through InnerXml raises a
                                        // value error as an exception, which the catch below
                                        // reports before reverting newName.
                                        var attributeText = testDocument.InnerXml;

                                        // set xmlns prefix
                                        if (xmlnsValueMissing)
                                        {
                                            // The placeholder goes into the value node and its XML
                                            // now; if RenameNode then reports no change, it is set
                                            // back to an empty name.
                                            valueNode.Name = "-";
                                            valueNode.WriteToXmlNode(Scheme, Changes, namespaceManager);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        UiHelper.ShowMessage(8, "", "The attribute value is not valid!" + Environment.NewLine + ex.Message, MessageBoxButtons.OK);
                                        newName = node.Name;
                                    }
                                }
                            }
                        }
                        // For a group's first node with a source index, the new name is compared
                        // with the group's other columns of the same kind.
                        if (node.IsFirstChildOfGroup && node.SourceIndex >= 0 && node.Name != newName)
                        {
                            //  Test for equal name
                            int existingIndex = node.Group.IndexOf(newName, node.IsAttribute);
                            if (node.IsAttribute && !node.IsTextNode)
                            {
                                // Renaming an attribute column to xml:space checks every row's
                                // value; the row in the message is one-based, so a failure at row
                                // index 0 reads as row 1.
                                if (newName == "xml:space"
                                && !CheckXmlSpaceValues(node, out string invalidValue, out int invalidRow))
                                {
                                    // xml:space only supports attribute values "default" or "preserve"
                                    UiHelper.ShowMessage(4, "Attribute value is not allowed",
                                        "The attribute value '"
                                        + invalidValue +
                                        "' in the row "
                                        + (invalidRow + 1).ToString() + " is not allowed for xml:space!"
                                        , MessageBoxButtons.OK);
                                    newName = node.Name;
                                }
                            }

                            // A match at the node's own SourceIndex is the same column; only a
                            // match at another index is a clash.
                            if (existingIndex >= 0 && node.SourceIndex != existingIndex)
                            {
                                // Attribute columns are never merged and the name is refused;
                                // element columns ask first, with Cancel as the default button.
                                if (node.IsAttribute)
                                {
                                    //  colName found
                                    UiHelper.ShowMessage(4, "Attribute name exists", "The attribute column name '" + newName + "' already existed!" + Environment.NewLine + "This name can't be used.", MessageBoxButtons.OK);
                                    newName = node.Name;
                                }
                                else
                                {
                                    //  tagName found, data will be merged
                                    DialogResult answer = UiHelper.ShowMessage(16, "Merge columns", "The column name '" + newName + "' is already existing." + Environment.NewLine + "Columns will be merged.", MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button2);
                                    if (answer == DialogResult.Cancel)
                                    {
                                        newName = node.Name;
                                    }
                                    else
                                    {
                                        // The group header is kept, not the node, because the
                                        // rename rebuilds the tree; the merged column is looked up
                                        // by name afterwards.
                                        mergeTarget = node.Group.Header;
                                        mergeName = newName;
                                        mergeIsAttribute = node.IsAttribute;
                                    }
                                }
                            }
                        }

                        //  Rename required?
                        if (node.Name != newName)
                        {
                            // Each refusal above resets newName to node.Name, so reaching here
                            // means the name really changes; the edit position is saved before the
                            // tree is touched.
                            SaveEditPosition();

                            changed = true;
                            IsModified = true;

                            Cursor previousCursor = null;
                            // Groups of 1000 or more members get a wait cursor, which is restored
                            // after the rename.
                            if (node.IsInGroup && node.Group != null && node.Group.Count >= 1000)
                            {
                                previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
                            }

                            if (record)
                            {
                                // When record is true, the rename is recorded with the dispatcher
                                // as an AddTextLine action carrying the node and the new name,
                                // before it is performed.
                                Context.Dispatcher.RecordAction(this, EditCommand.AddTextLine, new object[] { node, newName });
                            }
                            renamed = RenameNode(node, newName);
                            // If no rename happened, the xmlns placeholder written earlier is
                            // cleared so the value stays empty.
                            if (!renamed & xmlnsValueMissing)
                            {
                                valueNode.Name = "";
                                valueNode.WriteToXmlNode(Scheme, Changes, namespaceManager);
                            }

                            if (previousCursor != null)
                            {
                                UiHelper.SetCursor(previousCursor);
                            }
                            // Pending changes are committed after the rename and cursor restore.
                            CommitChanges();
                        }
                    }
                }
            }

            // Clearing Tag marks the edit as ended; every path except the early returns reaches
            // this point.
            Editor.Tag = null;
            Grid.Focus();
            Editor.Hide();

            // The current cell is cleared before any rebuild, so the old cell is not kept across
            // the new row layout.
            Grid.CurrentCell = null;
            if (node != null)
            {
                // Drawing stays suspended while the root is replaced, the grid rebuilt and the
                // bounds reapplied, so the grid repaints once.
                UiHelper.SuspendDrawing(Grid);
                if (renamed)
                {
                    // A rename can change every row of a column, so the root is replaced and the
                    // whole grid rebuilt rather than one cell repainted.
                    ReplaceRootNode(rootNode, false);
                    RebuildGrid(false, false);
                    ShowCell(false);
                }

                // Outside a nested commit the edited cell is reselected, or the merged column's
                // cell if a merge took place; during a commit the bounds are reapplied only when
                // nothing is selected.
                if (!isCommittingEdit)
                {
                    //  if a merge of columns was performed, the merged cell is selected
                    bool merged = false;
                    if (mergeTarget != null && mergeTarget.Group != null)
                    {
                        //  has been merged
                        int mergedIndex = mergeTarget.Group.IndexOf(mergeName, mergeIsAttribute);
                        if (mergedIndex >= 0)
                        {
                            node = mergeTarget.Group.GetColumnNode(mergedIndex);
                            merged = true;
                        }
                    }
                    ApplyCellBounds(node.Row, node.Column, node.RowSpan, node.ColumnSpan, true, true, merged, false);
                }
                else if (selection.CurrentNode == null)
                {
                    ApplyCellBounds(node.Row, node.Column, node.RowSpan, node.ColumnSpan, true, true, false, false);
                }
                UiHelper.ResumeDrawing(Grid);  //  ResumeLayout

                // EndEdit always runs when a node was edited; CloseEditor(false) follows only when
                // the text differed from the name.
                EndEdit();
                if (changed)
                {
                    CloseEditor(false);
                }
            }
            // The grid takes focus again after the editor is closed and redrawing resumes.
            Grid.Focus();
        }

        /// <summary>
        /// Whether node can be given the name newName: the value must pass GetValueError, a table
        /// column may not take the name of another column of its kind, an attribute column
        /// becomes xml:space only over valid values, and an attribute may not take the name of a
        /// sibling attribute.
        /// </summary>
        internal bool CanRenameNode(XmlTreeNode node, string newName)
        {
            // GetValueError is checked first, so any value error refuses the name before the
            // column checks.
            if (GetValueError(node, newName) != null)
            {
                return false;
            }
            // Group columns are checked against the group's column names; other attributes are
            // checked against their sibling attributes.
            if (node.IsFirstChildOfGroup && node.SourceIndex >= 0 && node.Group != null)
            {
                int existingIndex = node.Group.IndexOf(newName, node.IsAttribute);
                if (existingIndex >= 0 && existingIndex != node.SourceIndex)
                {
                    return false;
                }
                // xml:space is only checked once no other column already has the name, and then
                // the result depends only on the row values.
                if (node.IsAttribute && !node.IsTextNode && newName == "xml:space")
                {
                    string invalidValue;
                    int invalidRow;
                    return CheckXmlSpaceValues(node, out invalidValue, out invalidRow);
                }
            }
            else if (node.IsAttribute && !node.IsTextNode && node.Parent != null)
            {
                // A sibling found by that name that is the node itself still allows the rename, so
                // keeping the current name passes.
                XmlTreeNode sibling = node.Parent.FindChildByName(newName);
                if (sibling != null && sibling != node)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gives node the name newName in the tree and in the XML. A table column header renames
        /// its column in every row of the table; an attribute is renamed on its element; an
        /// element's XML node, or a value cell's text, takes the new name. Returns whether the
        /// name changed.
        /// </summary>
        internal bool RenameNode(XmlTreeNode node, string newName)
        {
            // The same name returns false without marking anything modified.
            if (node.Name == newName)
            {
                return false;
            }
            // For a column header, each row's cell with the header's SourceIndex is renamed. With
            // 3 rows and SourceIndex 2 renamed from "a" to "b", the three index-2 cells become
            // "b", then RenameColumn(2, "b", ...) updates the group. Cells that already have the
            // new name are skipped.
            if (node.IsFirstChildOfGroup && node.SourceIndex >= 0 && node.Group != null)
            {
                foreach (XmlTreeNode item in node.Group.Members)
                {
                    foreach (XmlTreeNode cell in item.ChildrenOrEmpty)
                    {
                        if (cell.SourceIndex == node.SourceIndex && cell.Name != newName)
                        {
                            RenameSingleNode(cell, newName);
                        }
                    }
                }
                node.Group.RenameColumn(node.SourceIndex, newName, node.IsAttribute);
                // The header gets its name and modified flag here, not through RenameSingleNode,
                // so no XML write or ancestor marking is done for it in this step.
                node.Name = newName;
                node.IsModified = true;
                return true;
            }
            // Any other node is renamed alone, and true is returned without further checks.
            RenameSingleNode(node, newName);
            return true;
        }

        private void RenameSingleNode(XmlTreeNode node, string newName)
        {
            // An attribute is renamed on its element with both the new and the old name, and its
            // tree name is set afterwards.
            if (node.IsAttribute && !node.IsTextNode)
            {
                // An attribute's cell stands on its element, so the attribute is renamed there.
                node.RenameAttribute(newName, node.Name);
                node.Name = newName;
            }
            else
            {
                // Other nodes take the name first, are flagged modified and then write it to their
                // XML node with the scheme, change list and namespace manager.
                node.Name = newName;
                node.IsModified = true;
                node.WriteToXmlNode(Scheme, Changes, namespaceManager);
            }
            // Ancestors are marked modified in both cases.
            node.MarkAncestorsModified();
        }

        /// <summary>
        /// An attribute column may become xml:space only when every row holds "default" or
        /// "preserve" in it. The first other value and its zero-based row are reported.
        /// </summary>
        private bool CheckXmlSpaceValues(XmlTreeNode node, out string invalidValue, out int invalidRow)
        {
            // These values are what the caller sees when every row passes: an empty value and row
            // -1.
            invalidValue = "";
            invalidRow = -1;
            NodeGroup group = node.Group;
            // The row index is the member's position in the group, which is what the caller shows
            // one-based in its message.
            for (int row = 0; row < group.Count; row++)
            {
                foreach (XmlTreeNode cell in group.Members[row].ChildrenOrEmpty)
                {
                    if (cell.SourceIndex == node.SourceIndex)
                    {
                        // A cell without a child reads as an empty value, which fails the check,
                        // so one empty row blocks xml:space.
                        string value = cell.ChildCount > 0 ? cell.Children[0].Name : "";
                        if (value != "default" && value != "preserve")
                        {
                            invalidValue = value;
                            invalidRow = row;
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Marks every attribute named attributeName whose value equals attributeValue, across all
        /// nodes in declaredNodes.
        /// </summary>
        private void MarkAttributeValues(string attributeName, string attributeValue)
        {
            //  Mark equal attribute values, so they are kept
            XmlAttributeCollection attributes;
            // Only declared tree nodes named attributeName are considered, and the attribute of
            // that name is looked up on the node's XML node.
            XmlAttribute attribute;
            XmlNode xmlNode;
            foreach (XmlTreeNode treeNode in declaredNodes)
            {
                if (treeNode.Name == attributeName)
                {
                    attributes = null;
                    xmlNode = treeNode.XmlNode;
                    if (xmlNode != null)
                    {
                        attributes = xmlNode.Attributes;
                    }
                    if (attributes != null)
                    {
                        attribute = attributes[treeNode.Name];
                        if (attribute != null && attribute.Value == attributeValue)
                        {
                            // With the marker prefix, a value "x" of attribute "id" no longer
                            // appears as ` id="x"`, so the removal text does not match it while
                            // the outer XML is read.
                            attribute.Value = "\uF0001" + attributeValue; // "\uF0001"
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs over all declared nodes, not only one name, and strips the marker from each node's
        /// attribute of the node's own name.
        /// </summary>
        private void UnmarkAttributeValues()
        {
            //  Remove the marks of the attribute values
            XmlAttributeCollection attributes;
            XmlAttribute attribute;
            XmlNode xmlNode;
            foreach (XmlTreeNode treeNode in declaredNodes)
            {
                attributes = null;
                xmlNode = treeNode.XmlNode;
                if (xmlNode != null)
                {
                    attributes = xmlNode.Attributes;
                }

                if (attributes != null)
                {
                    attribute = attributes[treeNode.Name];
                    if (attribute != null)
                    {
                        // Only a leading marker is removed, once per attribute.
                        if (attribute.Value.StartsWith("\uF0001", StringComparison.Ordinal))  // "\uF0001"
                        {
                            attribute.Value = attribute.Value.Remove(0, "\uF0001".Length); // "\uF0001"
                        }
                    }
                }
            }

        }


        /// <summary>
        /// attributeNodes and attributeValues are paired by index; the element rewritten is
        /// DragOrigin. No values means no rewrite.
        /// </summary>
        private void RemoveAttributeValues(List<XmlTreeNode> attributeNodes, List<string> attributeValues)
        {
            //  Removal within one XML line only, otherwise the string replacements for reparsing would not work
            if (attributeNodes.Count == 0)
            {
                return;
            }
            int count = attributeNodes.Count;
            XmlTreeNode sourceNode = DragOrigin;
            XmlNode sourceXml = sourceNode.XmlNode;
            var removals = new List<string>();
            for (var index = 0; index < count; index++)
            {

                XmlTreeNode attributeNode = attributeNodes[index];
                string attributeValue = attributeValues[index];
                // A null value is skipped and removes nothing.
                if (attributeValue != null)
                {
                    if (attributeValue.StartsWith("\uF0001", StringComparison.Ordinal))
                    { // "\uF0001"
                      //  \uF0001 means "don't check this value"
                        continue;
                    }

                    // The removal text is a space, the name, and the value in double quotes; for
                    // name "id" and value "7" this is ` id="7"`, replaced by a single space. An
                    // attribute written any other way is not matched.
                    var removal = " " + attributeNode.Name + "=\"" + attributeValue + "\"";
                    // Repeated name and value pairs are added and marked only once.
                    if (removals.Contains(removal) == false)
                    {
                        removals.Add(removal);
                        MarkAttributeValues(attributeNode.Name, attributeValue);
                    }
                }
            }
            // The outer XML is read after all marks are set, so the marked values survive the
            // replacements below.
            var outerXml = sourceXml.OuterXml;
            foreach (string removal in removals)
            {
                outerXml = outerXml.Replace(removal, " ");
            }
            UnmarkAttributeValues();
            // Markers left in the string are stripped after the attributes themselves are
            // unmarked.
            outerXml = outerXml.Replace("\uF0001", ""); // "\uF0001", ""
            // The edited text is reparsed with whitespace preserved and no XmlResolver, so
            // external resources are not resolved.
            PreservingXmlDocument tempDocument = new PreservingXmlDocument();
            tempDocument.PreserveWhitespace = true;
            tempDocument.XmlResolver = null;
            tempDocument.LoadXml(outerXml);
            // FirstChild of the temporary document is taken as the rewritten element.
            XmlNode loadedNode = tempDocument.FirstChild;
            // The root's XML node is the owning document; the reparsed node is imported deeply
            // into it, and its formatting is copied from the loaded node.
            XmlDocument ownerDocument = (XmlDocument)(rootNode.XmlNode);
            XmlNode importedNode = ownerDocument.ImportNode(loadedNode, true);
            UiHelper.CopyFormatting(importedNode, loadedNode);

            // A tree node is built from the imported XML first, then the XML parent and the tree
            // parent each replace the old node with the new one.
            XmlTreeNode newNode = sourceNode.AppendNodeCopy(importedNode);
            sourceXml.ParentNode.ReplaceChild(importedNode, sourceXml);
            sourceNode.Parent.ReplaceChildNode(newNode, sourceNode, false);
        }

        /// <summary>
        /// Removes one name and value pair from DragOrigin's element the same way; the ref
        /// parameters are read but not reassigned.
        /// </summary>
        private void RemoveAttributeValue(ref string attributeName, ref string attributeValue)
        {
            //  remove attribute value

            XmlTreeNode sourceNode = DragOrigin;
            var removal = " " + attributeName + "=\"" + attributeValue + "\"";
            XmlNode sourceXml = sourceNode.XmlNode;
            PreservingXmlDocument tempDocument;
            tempDocument = new PreservingXmlDocument();
            tempDocument.PreserveWhitespace = true;
            tempDocument.XmlResolver = null;

            // Matching values on declared nodes are marked before the outer XML is read, so the
            // replacement does not touch them.
            MarkAttributeValues(attributeName, attributeValue);

            var outerXml = sourceXml.OuterXml.Replace(removal, " ");
            UnmarkAttributeValues();
            outerXml = outerXml.Replace("\uF0001", ""); // "\uF0001", ""

            tempDocument.LoadXml(outerXml);
            XmlNode loadedNode = tempDocument.FirstChild;

            XmlDocument ownerDocument = (XmlDocument)(rootNode.XmlNode);

            XmlNode importedNode = ownerDocument.ImportNode(loadedNode, true);

            UiHelper.CopyFormatting(importedNode, loadedNode);

            XmlTreeNode newNode = sourceNode.AppendNodeCopy(importedNode);

            //  Replace node
            sourceXml.ParentNode.ReplaceChild(importedNode, sourceXml);
            sourceNode.Parent.ReplaceChildNode(newNode, sourceNode, false);
            // Unlike the list version, the new node is registered with ChangeTracker and the
            // tracker is flushed.
            ChangeTracker.Register(newNode);
            ChangeTracker.Flush();
        }

        private void PaintExpanderCell(DataGridViewCellPaintingEventArgs e, int left, int top, bool isCollapsed, bool isHighlighted, bool isMarked, bool isSelected, bool isAlternate)
        {

            // Selection overrides the alternating row color, highlight overrides both, and the
            // marked color applies only when the cell is not highlighted.
            Color backColor = (isAlternate ? Scheme.ExpanderAlternateBackColor : Scheme.ExpanderBackColor);
            if (isSelected)
            {
                backColor = Scheme.ExpanderSelectedBackColor;
            }

            //  Custom cell backcolor if needed
            if (isHighlighted)
            {
                backColor = CompareStyle.HighlightBackColor;
            }
            else if (isMarked)
            {
                backColor = CompareStyle.MarkedBackColor;
            }

            // The box size comes from the scheme, not the cell bounds.
            var cellRectangle = new System.Drawing.Rectangle(left, top, Scheme.ExpanderWidth, Scheme.ExpanderHeight);
            e.Graphics.FillRectangle(new System.Drawing.SolidBrush(backColor), cellRectangle);

            // draw cell borders
            var pen = new System.Drawing.Pen(Scheme.ExpanderLightBorderColor, 1);
            // Light lines on top and left and dark lines on bottom and right give the box a raised
            // look.
            e.Graphics.DrawLine(pen, left, top, left + Scheme.ExpanderWidth - 1, top);
            e.Graphics.DrawLine(pen, left, top, left, top + Scheme.ExpanderHeight - 1);

            pen = new System.Drawing.Pen(Scheme.ExpanderDarkBorderColor, 1);
            e.Graphics.DrawLine(pen, left, top + Scheme.ExpanderHeight - 1, left + Scheme.ExpanderWidth - 1, top + Scheme.ExpanderHeight - 1);
            e.Graphics.DrawLine(pen, left + Scheme.ExpanderWidth - 1, top, left + Scheme.ExpanderWidth - 1, top + Scheme.ExpanderHeight - 1);

            // draw expander sign
            pen = new System.Drawing.Pen(Scheme.ExpanderSignColor, 1);
            // The minus bar spans the middle half: for a width of 16 it runs from left + 4 to left
            // + 12. A collapsed box adds the vertical bar, turning it into a plus.
            e.Graphics.DrawLine(pen, left + (Scheme.ExpanderWidth / 4), top + (Scheme.ExpanderHeight / 2), left + ((3 * Scheme.ExpanderWidth) / 4), top + (Scheme.ExpanderHeight / 2));
            if (isCollapsed)
            {
                e.Graphics.DrawLine(pen, left + (Scheme.ExpanderWidth / 2), top + (Scheme.ExpanderHeight / 4), left + (Scheme.ExpanderWidth / 2), top + ((3 * Scheme.ExpanderHeight) / 4));
            }
        }


        /// <summary>
        /// Returns a dashed pen when a group line belongs under this row, or null for a plain grid
        /// line.
        /// </summary>
        private System.Drawing.Pen GetGroupBorderPen(XmlTreeNode cellNode, XmlTreeNode nextNode, int row, DataGridViewCellPaintingEventArgs e, bool isOwnerCell)
        {
            NodeGroup group = null;
            int startRow = selection.StartRow;
            int endRow = selection.EndRow;

            // Idle lines need no focus and no IsBottomPanelOpen, focused lines need focus, and
            // dirty lines need IsBottomPanelOpen. With selection borders any one enabled option
            // is enough.
            bool showLines = (Scheme.ShowGroupLinesIdle && !IsBottomPanelOpen && !IsSplit)
                || (Scheme.ShowGroupLinesFocused && IsSplit)
                || (Scheme.ShowGroupLinesDirty && IsBottomPanelOpen);
            // With selection borders shown, any one enabled group-line option is enough,
            // regardless of split or bottom panel state.
            if (HasSelectionBorders)
            {
                showLines = Scheme.ShowGroupLinesIdle || Scheme.ShowGroupLinesFocused || Scheme.ShowGroupLinesDirty;
            }
            if (!showLines)
            {
                return null;
            }

            // draw underline dashline
            var dashPen = new System.Drawing.Pen(Scheme.GroupLineColor, 1);
            dashPen.DashPattern = new float[] { 4f, 2f };
            dashPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
            // The dash offset is 0 or 1 depending on whether the cell's left edge is even or odd.
            dashPen.DashOffset = e.CellBounds.Left % 2;

            // An empty cell takes the node below it, so the line between them is still judged.
            if (cellNode == null && nextNode != null)
            {
                cellNode = nextNode;
            }

            // While the current cell can be edited, or with no node at all, no group line is
            // drawn.
            if (CanEditCurrent() || cellNode == null)
            {
                return null;
            }

            // A group's first node gets a line only on the row just above the selection start.
            if (cellNode.IsFirstChildOfGroup)
            {
                if (row == startRow - 1)
                {
                    return dashPen;
                }
                return null;
            }

            // The top test moves to two rows below the selection start when selection borders are
            // shown.
            bool isTopRow = row == startRow - 1;
            bool isBottomRow = row == endRow;
            bool inLayout = false;
            if (HasSelectionBorders)
            {
                isTopRow = row == startRow + 2;
            }

            // With a current node, its parent element's group header layout can widen endRow to
            // the last row of the layout line holding the selection end. For a header at row 10
            // and startRow 14, layoutRow is 14 - 10 - 2 = 2.
            XmlTreeNode currentNode = selection.CurrentNode;
            if (currentNode != null)
            {
                XmlTreeNode parentElement = currentNode.ParentElement();
                if (parentElement != null)
                {
                    group = parentElement.Group;
                    XmlTreeNode headerNode = group.Header;
                    if (headerNode != null)
                    {
                        TextLayout layout = headerNode.LayoutSource;
                        if (layout != null)
                        {
                            int layoutRow = startRow - headerNode.Row - 2;
                            int line = layout.IndexOfLine(layoutRow);
                            if (line < layout.LineCount)
                            {
                                Rectangle lineBounds = layout.GetBounds(-1, -1, line, -1);
                                int lineTop = headerNode.Row + 2 + lineBounds.Top;
                                if (lineTop == startRow || HasSelectionBorders)
                                {
                                    inLayout = true;
                                    layoutRow = endRow - headerNode.Row - 2;
                                    line = layout.IndexOfLine(layoutRow);
                                    if (line < layout.LineCount)
                                    {
                                        lineBounds = layout.GetBounds(-1, -1, line, -1);
                                        endRow = headerNode.Row + 2 + lineBounds.Top + lineBounds.Height - 1;
                                        isBottomRow = row == endRow;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The owner is the cell itself for an owner cell; otherwise it is the header of the
            // group of the cell's element, or of the nearest parent element or the root for text
            // and unindexed cells.
            if (isTopRow || isBottomRow)
            {
                bool inGroupLayout = false;
                XmlTreeNode ownerNode = null;
                XmlTreeNode elementNode = cellNode;
                if (isOwnerCell)
                {
                    ownerNode = cellNode;
                }
                else
                {
                    if (cellNode.IsTextNode || cellNode.SourceIndex < 0)
                    {
                        elementNode = elementNode.FindParentElementOrRoot();
                    }
                    if (elementNode != null)
                    {
                        ownerNode = elementNode.Group.Header;
                    }
                }

                // inGroupLayout can only become true inside a layout, so outside one this branch
                // yields no pen.
                if (ownerNode != null && ownerNode.IsInGroup)
                {
                    if (inLayout)
                    {
                        NodeGroup ownerGroup = ownerNode.Group;
                        if (ownerGroup != null)
                        {
                            XmlTreeNode ownerHeader = ownerGroup.Header;
                            if (ownerHeader != null)
                            {
                                TextLayout ownerLayout = ownerHeader.LayoutSource;
                                if (ownerLayout != null)
                                {
                                    int ownerRow = row - ownerHeader.Row - 2;
                                    int ownerLine = ownerLayout.IndexOfLine(ownerRow);
                                    if (ownerLine < ownerLayout.LineCount)
                                    {
                                        inGroupLayout = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (inGroupLayout && showLines)
                {
                    return dashPen;
                }
            }

            return null;
        }

        private void PaintCellBorders(DataGridViewCellPaintingEventArgs e, int dashStart, bool isOwnerCell)
        {
            // RowOffset maps the grid's row index to the selection's row numbering.
            int row = (e.RowIndex + RowOffset);
            int column = e.ColumnIndex;

            var cellNode = selection.GetNode(row, column);

            bool drawHorizontal = false;
            //  draw horizontal line
            var belowNode = selection.GetNode(row + 1, column);
            // A horizontal line is drawn when the cell ends at this row, when the node below
            // starts on the next row, or when exactly one of the two is empty.
            if (cellNode != null && cellNode.Row + cellNode.RowSpan == row)
            {
                drawHorizontal = true;
            }
            if (belowNode != null && belowNode.Row == row + 1)
            {
                drawHorizontal = true;
            }
            if (cellNode == null && belowNode != null || cellNode != null && belowNode == null)
            {
                drawHorizontal = true;
            }

            //  draw vertical line
            bool drawVertical = false;
            // The vertical line follows the same rules using column span and the node to the
            // right.
            if (cellNode != null && cellNode.Column + cellNode.ColumnSpan == column)
            {
                drawVertical = true;
            }
            var rightNode = selection.GetNode(row, column + 1);
            if (rightNode != null && rightNode.Column == column + 1)
            {
                drawVertical = true;
            }
            if (cellNode == null && rightNode != null || cellNode != null && rightNode == null)
            {
                drawVertical = true;
            }

            var horizontalPen = new System.Drawing.Pen(Scheme.GridLineColor, 1);
            var verticalPen = new System.Drawing.Pen(Scheme.GridLineColor, 1);

            // Selected cells draw both lines in the selected grid color.
            if (selection.IsCellSelected(row, column))
            {
                horizontalPen = new System.Drawing.Pen(Scheme.SelectedGridLineColor, 1);
                verticalPen = new System.Drawing.Pen(Scheme.SelectedGridLineColor, 1);
            }

            if (drawHorizontal)
            {
                // With a group pen, a base line runs across the full width first. If dashStart is
                // 0 or more, the normal line runs up to dashStart and the dash continues from
                // there; otherwise the group pen replaces the normal line for the whole width.
                var groupPen = GetGroupBorderPen(cellNode, belowNode, row, e, isOwnerCell);
                if (groupPen != null)
                {
                    e.Graphics.DrawLine(new System.Drawing.Pen(Scheme.GroupBaseLineColor, 1), e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
                }
                if (groupPen != null && dashStart >= 0)
                {
                    e.Graphics.DrawLine(horizontalPen, e.CellBounds.Left, e.CellBounds.Bottom - 1, dashStart, e.CellBounds.Bottom - 1);
                    e.Graphics.DrawLine(groupPen, dashStart, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
                }
                else
                {
                    if (!(groupPen == null))
                    {
                        horizontalPen = groupPen;
                    }

                    e.Graphics.DrawLine(horizontalPen, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
                }
            }
            if (drawVertical)
            {
                e.Graphics.DrawLine(verticalPen, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
            }
        }

        /// <summary>
        /// Each side is a 2-pixel line set one pixel inside the top and left edges and two pixels
        /// inside the bottom and right, so it lies within the cell.
        /// </summary>
        private void DrawSelectionBorder(Graphics graphics, Rectangle bounds, SummaryFlags sides)
        {
            int lineWidth = 2;
            Color lineColor = Scheme.SelectionBorderColor;
            if (sides.Top)
            {
                graphics.DrawLine(new Pen(lineColor, lineWidth), bounds.Left, bounds.Top + 1, bounds.Right, bounds.Top + 1);
            }
            if (sides.Bottom)
            {
                graphics.DrawLine(new Pen(lineColor, lineWidth), bounds.Left, bounds.Bottom - 2, bounds.Right, bounds.Bottom - 2);
            }
            if (sides.Left)
            {
                graphics.DrawLine(new Pen(lineColor, lineWidth), bounds.Left + 1, bounds.Top, bounds.Left + 1, bounds.Bottom);
            }
            if (sides.Right)
            {
                graphics.DrawLine(new Pen(lineColor, lineWidth), bounds.Right - 2, bounds.Top, bounds.Right - 2, bounds.Bottom);
            }
        }
        /// <summary>
        /// Same side geometry as DrawSelectionBorder, drawn in the compare highlight border color.
        /// </summary>
        private void DrawHighlightBorder(Graphics graphics, Rectangle bounds, SummaryFlags sides)
        {
            int lineWidth = 2;
            if (sides.Top)
            {
                graphics.DrawLine(new Pen(CompareStyle.HighlightBorderColor, lineWidth), bounds.Left, bounds.Top + 1, bounds.Right, bounds.Top + 1);
            }
            if (sides.Bottom)
            {
                graphics.DrawLine(new Pen(CompareStyle.HighlightBorderColor, lineWidth), bounds.Left, bounds.Bottom - 2, bounds.Right, bounds.Bottom - 2);
            }
            if (sides.Left)
            {
                graphics.DrawLine(new Pen(CompareStyle.HighlightBorderColor, lineWidth), bounds.Left + 1, bounds.Top, bounds.Left + 1, bounds.Bottom);
            }
            if (sides.Right)
            {
                graphics.DrawLine(new Pen(CompareStyle.HighlightBorderColor, lineWidth), bounds.Right - 2, bounds.Top, bounds.Right - 2, bounds.Bottom);
            }
        }



        #endregion
    }
}
