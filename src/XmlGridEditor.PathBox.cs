/*
 * Provides an XPath path box for a grid view of an XML document, and maps between path strings and
 * nodes of the editor's tree. Typed or chosen paths are run against the document by QueryNodes.
 * The match count drives the box's background, its bold state and the counter label, and
 * CountMatches and HighlightNode move the grid selection to a match. BuildPath turns a cell or
 * tree node into a path that can hold the pseudo-steps "<ColHead>" and "<Value>", and FindNode
 * walks the tree along such a path. History entries in HistoryBox, tracked by historyIndex, are
 * replayed through SetPathAndEvaluate, and a non-empty PathTextBox.Tag stops text changes from
 * being evaluated.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Runs xpath against the document held by rootNode and returns the matches as a list. It
        /// returns null when the path is empty, when there is no root or when the query throws, for
        /// example on a half-typed path such as "/a/b[". The caller tells null (invalid) from an
        /// empty list (valid, no match) only through CountMatches, which treats both as zero.
        /// </summary>
        internal List<XmlNode> QueryNodes(string xpath)
        {
            XmlDocument document;
            List<XmlNode> nodes = null;
            XmlNodeList nodeList = null;
            if (xpath.Length > 0 && rootNode != null)
            {
                // The cast is made before the try block, so a root whose XmlNode is not an
                // XmlDocument raises InvalidCastException to the caller instead of yielding null.
                document = (XmlDocument)rootNode.XmlNode;
                string prefix = null;
                string namespaceUri = "";
                string defaultPrefixMarker = "/xmlns:";

                try
                {
                    // Without a namespace manager the path is queried as typed, and the "/xmlns:"
                    // rewrite below does not happen.
                    if (namespaceManager != null)
                    {
                        // A "/xmlns:" step stands for the document's default namespace. XPath has
                        // no syntax for that, so the marker is replaced by a temporary prefix
                        // bound to the default namespace URI. For example,
                        // "/xmlns:root/xmlns:item" becomes "/P:root/P:item", where P is the chosen
                        // prefix.
                        if (xpath.Contains(defaultPrefixMarker))
                        {
                            namespaceUri = GetDefaultNamespace();
                            // When no default namespace is found, no prefix is registered and the
                            // path is queried unchanged.
                            if (namespaceUri != null)
                            {
                                // Finds a prefix that is not yet bound by trying the base name,
                                // then the base name followed by "0", then "1", and so on. The
                                // loop stops at the first name whose LookupNamespace result is
                                // null or empty. For example, if the base name and base+"0" are
                                // both bound, base+"1" is used.
                                int suffix = 0;
                                string basePrefix = TableConstants.SecondDecodedText;
                                prefix = basePrefix;
                                while (!String.IsNullOrEmpty(namespaceManager.LookupNamespace(prefix)))
                                {
                                    prefix = basePrefix + suffix.ToString();
                                    suffix++;
                                }

                                // The binding is added just for this query. Both the success path
                                // and the catch block remove it again, so repeated queries do not
                                // pile up prefixes in the shared manager.
                                namespaceManager.AddNamespace(prefix, namespaceUri);
                                // Only "/xmlns:" with its leading slash is rewritten, so a path
                                // that starts with "xmlns:" and has no slash keeps that step as
                                // typed.
                                xpath = xpath.Replace(defaultPrefixMarker, "/" + prefix + ":");
                            }
                        }

                        nodeList = document.SelectNodes(xpath, namespaceManager);
                        if (prefix != null)
                        {
                            // The binding is removed right after the query so that the manager
                            // holds the same mappings before and after the call.
                            namespaceManager.RemoveNamespace(prefix, namespaceUri);
                        }
                    }
                    else
                    {
                        nodeList = document.SelectNodes(xpath);
                    }

                    if (nodeList != null)
                    {
                        nodes = nodeList.Cast<XmlNode>().ToList();
                    }

                    if (nodes != null)
                    {
                        // Whitespace-only nodes are dropped only when the path selects text() or
                        // node(), optionally closed by one ')' as in "(//a/text())". Without this,
                        // indentation between elements would be counted as matches.
                        if (xpath.EndsWith("text()") || xpath.EndsWith("text())")
                            || xpath.EndsWith("node()") || xpath.EndsWith("node())"))
                        {
                            // Iterates backwards so that RemoveAt does not shift the entries still
                            // to be visited. For example, [ws, text, ws] becomes [text].
                            for (int index = nodes.Count - 1; index >= 0; index--)
                            {
                                if (nodes[index].NodeType == XmlNodeType.Whitespace
                                    || nodes[index].NodeType == XmlNodeType.SignificantWhitespace)
                                {
                                    nodes.RemoveAt(index);
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure, including a syntax error in the path or a failed namespace
                    // registration, removes the temporary prefix and reports null. Null means
                    // "invalid path", which callers treat as zero matches.
                    if (prefix != null)
                    {
                        namespaceManager.RemoveNamespace(prefix, namespaceUri);
                    }

                    nodes = null;
                }
            }

            return nodes;
        }

        /// <summary>
        /// Builds the path of a tree node from the node's own row and column.
        /// </summary>
        public string GetPath(XmlTreeNode node)
        {
            return BuildPath(-1, -1, node);
        }

        /// <summary>
        /// Builds the path of whatever node sits at the given grid cell, or returns "" when the
        /// cell has no node.
        /// </summary>
        public string GetPath(int row, int column)
        {
            return BuildPath(row, column, null);
        }

        /// <summary>
        /// Gives a node's zero-based position among the preceding element siblings that share its
        /// name, for use as an XPath "[n]" index after adding one. For a table row, the count
        /// starts at its GroupIndex, and only siblings before the group header are scanned, so the
        /// table's rows are numbered after any same-named elements that precede the table. Example:
        /// the children are [a, b, a, header], the node's GroupIndex is 2 and the header is at
        /// index 3. The scan counts two "a" siblings, giving 2 + 2 = 4, and BuildPath writes "[5]".
        /// </summary>
        private int CountSiblingsBefore(XmlTreeNode node)
        {
            // Returns -1 for text and attribute nodes. Callers test j >= 0 before using it as an
            // index.
            int count = -1, i, columnLimit;
            XmlTreeNode sibling;

            if ((!node.IsTextNode) && (!node.IsAttribute))
            {
                XmlTreeNode parent = node.Parent;
                columnLimit = node.IndexInParent;
                count = 0;

                // This handles the column heading case
                if ((node.IsInGroup) && (node.GroupIndex >= 0))
                {
                    count = node.GroupIndex;
                    if ((node.Group != null) && (node.Group.Header != null))
                    {
                        columnLimit = node.Group.Header.IndexInParent;
                    }
                }

                if (parent != null)
                {
                    // Math.Min keeps the scan within the parent's children when the stored index
                    // lies past the end.
                    columnLimit = Math.Min(columnLimit, parent.ChildCount);
                    for (i = 0; i < columnLimit; i++)
                    {
                        sibling = parent.Children[i];
                        if ((!sibling.IsTextNode) && (!sibling.IsAttribute))
                        {
                            if (sibling.Name == node.Name)
                            {
                                count++;
                            }
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Builds the path from the leaf upward, prepending each step so that the result reads from
        /// the top down. The order is: an optional table-row step, then "/&lt;Value&gt;" for a text
        /// node, then "/&lt;ColHead&gt;/name" for a column key, then the chain of ancestors. The
        /// node without a parent ends the chain and is never written. In TableContinuous mode,
        /// indexes come from CountSiblingsBefore plus one; otherwise only rows in a group get an
        /// index, GroupIndex plus one.
        /// </summary>
        private string BuildPath(int row, int column, XmlTreeNode node)
        {
            string path = "";
            string s = "";
            XmlTreeNode currNode;
            int lineIndex = 0, j;
            TextLayout layout;

            // When a node is given, its own Row and Column replace the arguments, so the group
            // test below always succeeds on the column comparison for that node.
            if (node != null)
            {
                currNode = node;
                row = node.Row;
                column = node.Column;
            }
            else
            {
                currNode = selection.GetNode(row, column);
            }

            if (currNode == null) { return ""; }

            // A grouped node whose column equals the requested column is a table row. Its step is
            // emitted here, before the ancestor loop, because the row position depends on the
            // requested grid row and not only on the node.
            if ((currNode.IsInGroup) && (currNode.Column == column))
            {
                // This is for the case where the requested location is the same as the column header
                if (row > currNode.Row)
                { 
                    // This is for the case where the requested location is within the row text
                    lineIndex = row - currNode.Group.Header.Row - 2;
                    // Subtracting the header row and 2 gives the line offset inside the table
                    // text. The 2 matches the "header.Row + top + 2" offset used when CountMatches
                    // and HighlightNode show a row. IndexOfLine turns that line into the value
                    // added to the node's position. Example: j = 0 and IndexOfLine returns 2, so
                    // the step is "[3]".
                    layout = currNode.LayoutSource;
                    lineIndex = layout.IndexOfLine(lineIndex);

                    if (Options.TableContinuous)
                    {
                        j = CountSiblingsBefore(currNode);
                        // An index is written when earlier same-named siblings exist (j > 0), or
                        // when the node is a table row even at position 0. A lone element that is
                        // not in a table gets no index. For text and attribute nodes, j is -1, so
                        // no index is written.
                        if ((j > 0) || ((j >= 0) && (currNode.GroupIndex >= 0)))
                        {
                            path = "/" + currNode.Name + "[" + (j + lineIndex + 1).ToString() + "]" + path;
                        }
                        else
                        {
                            path = "/" + currNode.Name + path;
                        }
                    }
                    else if (currNode.GroupIndex >= 0)
                    {
                        path = "/" + currNode.Name + "[" + (currNode.GroupIndex + lineIndex + 1).ToString() + "]" + path;
                    }
                    else
                    {
                        path = "/" + currNode.Name + path;
                    }
                    // The walk continues from the parent so that the ancestor loop does not write
                    // this node's step a second time.
                    currNode = currNode.Parent;
                }
                else
                { 
                    // This is for the case where the requested location is the column header, but not within the row text
                    if (Options.TableContinuous)
                    {
                        // In this branch no line offset applies, so the index is just the sibling
                        // position plus one. For example, j = 2 gives "[3]".
                        j = CountSiblingsBefore(currNode);
                        if ((j > 0) || ((j >= 0) && (currNode.GroupIndex >= 0)))
                        {
                            path = "/" + currNode.Name + "[" + (j + 1).ToString() + "]" + path;
                        }
                        else
                        {
                            path = "/" + currNode.Name + path;
                        }

                    }
                    else
                    {
                        path = "/" + currNode.Name + path;
                    }
                    currNode = currNode.Parent;
                }
            }

            // A text node appears as the pseudo-step "<Value>". FindNode resolves that step back
            // to the first text child, or to the content of a CDATA child.
            if (currNode.IsTextNode)
            {
                path = "/<Value>" + path;
                currNode = currNode.Parent;
            }

            // Only a column key (a node with no parent) is written as a column head; a row's own
            // "<Text>" cell is marked the same way but goes through its row below.
            if ((currNode.IsFirstChildOfGroup) && (currNode.SourceIndex >= 0) && (currNode.Parent == null))
            {
                // A column key is written as "/<ColHead>/name", or as "/<ColHead>/@name" for an
                // attribute. FindNode then looks the name up among the group's columns rather than
                // among children.
                if (currNode.IsAttribute)
                {
                    path = "/<ColHead>/@" + currNode.Name + path;
                }
                else
                {
                    path = "/<ColHead>/" + currNode.Name + path;
                }

                // The walk jumps to the group header because the column key has no parent. The
                // header's ancestors supply the rest of the path.
                currNode = currNode.Group.Header;
            }

            // Each pass prepends one step and moves to the parent. The loop stops at the first
            // node with no parent, which is left out of the path, so a top-level element's path
            // starts at its own name.
            while (currNode != null)
            {
                s = "";
                if (currNode.Parent == null) { break; }

                // Attribute steps never get an index, because an element has at most one attribute
                // of a given name.
                if (currNode.IsAttribute)
                { // Attribute
                    // In these paths a node flagged IsAttribute is written as an attribute step.
                    // FindNode matches with IsAttribute == isAttribute, so both sides must agree.
                    s = "@" + currNode.Name;
                    path = "/" + s + path;
                }
                else
                {
                    s = currNode.Name;
                    // A node with an empty name contributes no step, although its ancestors are
                    // still walked.
                    if (s.Length > 0)
                    {
                        if (Options.TableContinuous)
                        {
                            // For example, the second of three "item" siblings has j = 1, giving
                            // "/item[2]". The first has j = 0 and is written as "/item" unless it
                            // is a table row.
                            j = CountSiblingsBefore(currNode);
                            if ((j > 0) || ((j >= 0) && (currNode.GroupIndex >= 0)))
                            {
                                path = "/" + s + "[" + (j + 1).ToString() + "]" + path;
                            }
                            else
                            {
                                path = "/" + s + path;
                            }
                        }
                        else if (currNode.GroupIndex >= 0)
                        {
                            // Outside TableContinuous mode, only table rows are indexed, using
                            // GroupIndex plus one. For example, GroupIndex 0 gives "[1]".
                            path = "/" + s + "[" + (currNode.GroupIndex + 1).ToString() + "]" + path;
                        }
                        else
                        {
                            path = "/" + s + path;
                        }
                    }
                }

                currNode = currNode.Parent;
            }

            return path;
        }

        /// <summary>
        /// For a path that matched no node: a path still being typed may end in an incomplete
        /// step. The XML node the path reaches before it fails is returned, or null when the path
        /// reaches nothing below the document or matches in full.
        /// </summary>
        private XmlNode FindPartialNode(string xpath, bool exact)
        {
            bool found;
            // FindNode returns the deepest node it reached even when found is false. That node is
            // the parent of the step that failed.
            XmlTreeNode node = FindNode(xpath, exact, out found);
            if (node == null || found || node == rootNode)
            {
                return null;
            }
            return node.XmlNode;
        }

        public XmlTreeNode FindRequiredNode(string path, bool exact)
        {
            // In exact mode, a walk that stops early yields null. Otherwise the deepest node
            // reached is returned, even if the path did not match in full.
            bool found = false;
            XmlTreeNode result = FindNode(path, exact, out found);
            if ((exact) && (!found))
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Convenience overloads that discard the found flag or start from rootNode. They all
        /// delegate to the five-argument FindNode.
        /// </summary>
        public XmlTreeNode FindNode(string path, bool exact)
        {
            bool found = false;
            return FindNode(path, exact, out found);
        }

        public XmlTreeNode FindNode(XmlTreeNode startNode, string path, bool exact)
        {
            bool found = false;
            return FindNode(startNode, path, exact, out found);
        }

        public XmlTreeNode FindNode(string path, bool exact, out bool found)
        {
            return FindNode(rootNode, path, exact, out found);
        }

        public XmlTreeNode FindNode(XmlTreeNode startNode, string path, bool exact,
            out bool found)
        {
            // "/xmlns:" steps are stripped so that paths written for QueryNodes's
            // default-namespace form match the plain element names held by the tree.
            path = path.Replace("/xmlns:", "/");
            string step = "";

            // Splitting on '/' with empty entries removed drops the leading slash and any "//".
            // Every remaining step is therefore non-empty, which lets step[0] be read below
            // without a length check.
            string[] steps = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            XmlTreeNode lastMatch, headerMatch;
            XmlTreeNode current = startNode;
            int requestedIndex, bracket, remaining;
            bool isAttribute, inColumnHeader = false;
            string indexText;

            found = true;
            step = "";

            foreach (string token in steps)
            {
                step = token;

                if (step[0] == '@')
                {
                    step = step.Remove(0, 1);
                    isAttribute = true;
                }
                else
                {
                    isAttribute = false;
                }

                // After "<ColHead>", each following step names a column of the current node's
                // group and is looked up through the group. The flag is cleared only in the else
                // branch, so it stays set for as long as each reached node is in a group. A column
                // name that is missing ends the walk at once with found false.
                if (inColumnHeader && current.IsInGroup)
                {
                    // This handles the Column Headers
                    headerMatch = current.Group.GetColumnNode(
                        current.Group.IndexOf(step, isAttribute));

                    if (headerMatch == null)
                    {
                        found = false;
                        return current;
                    }

                    current = headerMatch;
                }
                else
                {
                    inColumnHeader = false;
                    // The token is compared as written, so "<Value>" and "text()" both select the
                    // first child that is a text node, or the first child of the first CDATA child
                    // that has children, whichever comes first. If neither exists, the walk stops
                    // with found false.
                    if (token == "<Value>" || token == "text()")
                    {
                        bool valueFound = false;
                        foreach (XmlTreeNode child in current.ChildrenOrEmpty)
                        {
                            if (child.IsTextNode)
                            {
                                current = child;
                                valueFound = true;
                                break;
                            }
                            else if ((child.NodeType == XmlNodeType.CDATA) && (child.ChildCount > 0))
                            {
                                current = child.FirstChildUnwrapped;
                                valueFound = true;
                                break;
                            }
                        }
                        if (!valueFound)
                        {
                            found = false;
                            break;
                        }
                    }
                    else if (token == "<ColHead>")
                    {
                        // No node is consumed here. The next step is resolved as a column name.
                        inColumnHeader = true;
                    }
                    else
                    {
                        // Comment nodes carry the name "#comment" in the XML DOM, so the XPath
                        // test comment() is matched against that name.
                        if (step == "comment()")
                        {
                            step = "#comment";
                        }
                        // remaining counts down the matches still needed before the wanted sibling
                        // is reached. requestedIndex keeps the number actually parsed, and stays 0
                        // when no valid number was given.
                        requestedIndex = 0;
                        remaining = 1;
                        lastMatch = null;

                        bracket = step.IndexOf('[');
                        // bracket > 0 means a step that starts with '[' is not split. Examples:
                        // "item[3]" gives step "item", remaining 3 and requestedIndex 3.
                        // "item[last()]" does not parse, so it falls back to the first match with
                        // requestedIndex 0. A missing ']' as in "item[3" still parses 3. "item[0]"
                        // or "item[-2]" keep requestedIndex but select the first match.
                        if (bracket > 0)
                        {
                            indexText = step.Substring(bracket + 1);
                            step = step.Substring(0, bracket);
                            bracket = indexText.IndexOf(']');
                            if (bracket >= 0)
                            {
                                indexText = indexText.Substring(0, bracket);
                            }

                            if (!int.TryParse(indexText, out remaining))
                            {
                                remaining = 1;
                            }
                            else
                            {
                                requestedIndex = remaining;
                            }
                            if (remaining <= 0) { remaining = 1; }
                        }

                        // Each child with the same name and the same attribute flag decrements
                        // remaining. The child at which remaining reaches zero becomes current.
                        // Because remaining starts at 1 or more, it reaches zero only just after a
                        // match.
                        foreach (XmlTreeNode child in current.ChildrenOrEmpty)
                        {
                            if ((child.Name == step) && (child.IsAttribute == isAttribute))
                            {
                                lastMatch = child;
                                remaining--;
                            }
                            if (remaining == 0) { current = child; break; }
                        }

                        // When too few siblings match, a non-exact walk with an explicit positive
                        // index settles on the last match. For example, "item[5]" with three items
                        // lands on the third. Every other shortfall ends the walk with found
                        // false.
                        if (remaining != 0)
                        {
                            if ((!exact) && (requestedIndex > 0) && (lastMatch != null))
                            {
                                current = lastMatch;
                            }
                            else
                            {
                                found = false;
                                break;
                            }
                        }
                    }
                }
            }

            return current;
        }

        /// <summary>
        /// Sets the box's text and/or font, skipping whichever argument is null. Tag is set to "1"
        /// during the change, so OnPathTextChanged, which evaluates only when Tag is empty, ignores
        /// text written by the program. The previous tag is then restored. The cast requires Tag to
        /// hold a string or null.
        /// </summary>
        internal void SetEditorText(string text, System.Drawing.Font font)
        {
            string savedTag = (string)PathTextBox.Tag;
            PathTextBox.Tag = "1";

            if (text != null)
            {
                PathTextBox.Text = text;
            }

            if (font != null)
            {
                PathTextBox.Font = font;
            }

            PathTextBox.Tag = savedTag;
        }

        //------------------ this sets the status of the XPath TextBox based on the contents
        private void UpdateBoldState()
        {
            // The box turns bold when its trimmed text is already in the history. The font is
            // replaced only when the bold state actually changes.
            string text = PathTextBox.Text;
            string trimmed = text.Trim();

            if (HistoryBox.Items.Contains(trimmed))
            {
                if (!PathTextBox.Font.Bold)
                {
                    SetEditorText(null, fontStyler.CreateFont(PathTextBox.Font, FontStyle.Bold));
                }
            }
            else
            {
                if (PathTextBox.Font.Bold)
                {
                    SetEditorText(null, fontStyler.CreateFont(PathTextBox.Font, FontStyle.Regular));
                }
            }
        }

        //------------------ this sets the status of the XPath TextBox based on whether the XPath is valid or not
        private void UpdateStatus(bool isValid, int count)
        {

            // A path with no match, or one that failed to parse, is shown with the ControlLight
            // background. Any positive count restores the normal window color.
            if (isValid)
            {
                PathTextBox.BackColor = System.Drawing.SystemColors.Window;
            }
            else
            {
                PathTextBox.BackColor = System.Drawing.SystemColors.ControlLight;
            }

            UpdateBoldState();

            // The counter appears only for more than one match. For example, 3 shows "[3]", while
            // 0 or 1 shows nothing.
            if (count > 1)
            {
                CountLabel.Text = "[" + count.ToString() + "]";
            }
            else
            {
                CountLabel.Text = "";
            }
            // The row is laid out again for the counter's new width.
            LayoutPrimaryRow(CountLabel, EventArgs.Empty);
        }

        private void OnPathTextChanged(object sender, EventArgs e)
        {
            string text = PathTextBox.Text;
            List<XmlNode> nodes;
            int count = 0;

            // Evaluates the text on every keystroke, but only to update the status. The grid
            // selection is not moved. An empty box leaves the previous status in place. ToString
            // requires Tag to be non-null, and a non-empty Tag marks text written through
            // SetEditorText.
            if (text.Length > 0)
            {
                if (PathTextBox.Tag.ToString().Length == 0)
                {
                    nodes = QueryNodes(text);
                    if (nodes != null)
                    {
                        count = nodes.Count;
                    }

                    UpdateStatus(count > 0, count);
                }
            }

            return;
        }

        //------------------ This helps keep track of macro-level and user entries to the box.
        //       also, it computes the XPath being entered, and returns the count of
        //       items matching that XPath
        internal int CountMatches(string xpath, bool exact)
        {
            // Returns the number of matches. -1 means there are no matches yet but a prefix of the
            // path reaches a node, that is, the path is still being typed. The grid selection is
            // moved to the node found.
            int count = 0;
            XmlNode firstMatch = null;

            List<XmlNode> nodes = QueryNodes(xpath);
            if (nodes != null)
            {
                count = nodes.Count;

                if (count > 0)
                {   // XPath seems valid so far, and we found at least one matching node
                    firstMatch = nodes[0];
                }
                else
                {   // XPath query had no matches. see if there's what appears to be a valid xml
                    // node fragment remaining to the right of the XPath
                    firstMatch = FindPartialNode(xpath, exact);
                    if (firstMatch != null)
                    {
                        count = -1; // Indicate that the current XPath return 0, but is not complete yet
                    }
                }
            }

            // Last attempt for a non-exact path ending in ']'. The part before the last '[' is
            // queried and its last match is used, with the count reported as 1. Example: "/a/b[7]"
            // with three b elements queries "/a/b" and lands on the third b. This also runs when
            // QueryNodes returned null for an invalid path.
            if ((firstMatch == null) && (!exact) && (xpath.LastIndexOf(']') == xpath.Length - 1))
            {
                // This Xpath query returned a 0 count. Make one last attempt
                // to see if the last nth ndex simply exceeds the count, but still
                // is a good base node to go to
                int bracket = xpath.LastIndexOf('[');
                if (bracket > 0)
                {
                    List<XmlNode> baseNodes = QueryNodes(xpath.Substring(0, bracket));
                    if ((baseNodes != null) && (baseNodes.Count > 0))
                    {
                        firstMatch = baseNodes[baseNodes.Count - 1];
                        count = 1;
                    }
                }
            }

            if (firstMatch != null)
            {
                XmlTreeNode target = null;
                XmlNodeType nodeType = firstMatch.NodeType;


                // An XML attribute has no direct tree node to look up. The owning element's tree
                // node is found first, then its attribute child with the same name, and then that
                // child's first child, which holds the value. The loop stops at the first
                // same-named attribute that has a value child.
                if (nodeType == XmlNodeType.Attribute)
                {
                    // If the current XML node is an attribute, then we want to do 
                    // our one-to-one search for it
                    target = rootNode.FindAttributeOwner((XmlAttribute)firstMatch);
                    if ((target != null) && (!target.IsTextNode))
                    {
                        // Look for an attribute with the matching name
                        foreach (XmlTreeNode child in target.ChildrenOrEmpty)
                        {
                            if ((!child.IsTextNode) && (child.IsAttribute) && (child.Name == firstMatch.Name))
                            {
                                target = child;  // We found the attribute we want
                                if (target.ChildCount > 0)
                                {
                                    target = target.Children[0];  // Set to attribute value
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Issue the request to the parent and see what comes back
                    target = rootNode.FindByXmlNode(firstMatch);
                    if (target != null)
                    {
                        // Some nodes like CDATA are many-to-one, and can have
                        // overlapping character ranges, so we want to weed those out.
                        // Things like attributes and attribute values all are fine
                        // though, and can be relocated directly.
                        if ((target.Row < 0) || (target.Column < 0) || (target.IsInGroup && target.GroupIndex >= 0))
                        {
                            // A table row is shown as lines of its group header's text. The layout
                            // is rebuilt with the ancestors expanded when it is missing, when the
                            // node is not yet placed or when it is collapsed. The method then
                            // returns early and skips the ApplyCell path below.
                            if (target.IsInGroup && target.GroupIndex >= 0)
                            {
                                XmlTreeNode header = target.Group.Header;
                                TextLayout layout = header.LayoutSource;
                                if ((layout == null) || (!target.IsLastInDocument) || (target.IsCollapsed))
                                {
                                    target.ExpandAncestors();
                                    RebuildGrid(false, true);
                                    layout = header.LayoutSource;
                                }

                                if (layout == null)
                                {
                                    // Even after a rebuild there is no layout to position against,
                                    // so 0 is reported instead of the match count.
                                    return 0;
                                }

                                Rectangle bounds = layout.GetBounds(-1, -1, target.GroupIndex, -1);
                                int top = bounds.Top;
                                int height = bounds.Height;

                                // The row's lines begin 2 grid rows below the header, offset by
                                // the layout's top, and span height - 1 rows. Example: a header at
                                // row 4 with bounds Top 3 and Height 2 gives row 9, one row tall.
                                ShowCell(target.Group, header.Row + top + 2,
                                    header.Column, height - 1, header.ColumnSpan, false);

                                ScrollToCell(header.Row + top + 2,
                                    header.Column, height - 1, header.ColumnSpan);
                                RefreshCell();

                                return count;
                            }

                            if (!target.IsTextNode)
                            {
                                if (target.Group != null)
                                {
                                    // A grouped node with exactly one child, and with a source or
                                    // group index, is shown through that child's cell.
                                    if (target.ChildCount == 1)
                                    {
                                        if ((target.SourceIndex >= 0) || (target.GroupIndex >= 0))
                                        {
                                            target = target.Children[0];
                                        }
                                    }
                                }
                                else
                                { // See if we can find the value node that owns this text node
                                    // For an ungrouped node, the child that wraps the matched XML
                                    // node itself is preferred over the parent.
                                    foreach (XmlTreeNode child in target.ChildrenOrEmpty)
                                    {
                                        if (child.XmlNode == firstMatch)
                                        {
                                            target = child; // We found the value that owns the node
                                            break;
                                        }
                                    }
                                }
                            }
                        }


                    }

                    
                }

                if (target != null)
                { // This pushes the forms selection state to our instance and reloads it.
                    // BeginUpdate and EndUpdate bracket the rebuild and the selection change, so
                    // the grid redraws once.
                    UiHelper.BeginUpdate(Grid);
                    // A node that is not yet placed in the grid is made visible by expanding its
                    // ancestors and rebuilding before it is selected.
                    if (!target.IsLastInDocument)
                    {
                        target.ExpandAncestors();
                        RebuildGrid(false, false);
                        ShowCell(false);
                    }

                    // This if check is important for multi-row tables
                    if ((target.Row >= 0) && (target.Column >= 0))
                    {
                        ApplyCell(target, true, true, true, false);
                    }

                    UiHelper.EndUpdate(Grid);
                }
            }
            return count;
        }

        /// <summary>
        /// Moves the grid to a given tree node. With browse set, the node becomes the selection;
        /// otherwise its cell is highlighted and scrolled into view. The choice of cell follows the
        /// same rules CountMatches applies to an XPath match: attributes go to their value, table
        /// rows go to lines of the header text, and elements go to their text child.
        /// </summary>
        internal void HighlightNode(XmlTreeNode node, bool browse)
        {
            if (node == null)
            {
                return;
            }

            RefreshTableView(false);
            CurrentCell2 = null;

            if (node.IsAttribute)
            {  // Handle attribute cases
                // Assumes that an attribute node with SourceIndex >= 0 has a value child, and goes
                // one level deeper when that value wraps a CDATA child.
                if ((node.IsTextNode == false) && (node.SourceIndex >= 0))
                { // Select the value
                    node = node.Children[0];

                    if (node.ChildCount > 0)
                    { // Select the CDATA under the value
                        node = node.Children[0];
                    }
                }
            }
            else if ((node.Row < 0) || (node.Column < 0) ||
                (node.SourceIndex >= 0) || (node.IsInGroup && node.GroupIndex >= 0))
            {// Handle CDATA and column headers
                // Table rows are located through the header's text layout, using the same
                // expand-and-rebuild step and the same "+ 2" row offset as CountMatches.
                if (node.IsInGroup && node.GroupIndex >= 0)
                {
                    XmlTreeNode header = node.Group.Header;
                    TextLayout layout = header.LayoutSource;
                    if (layout == null || (!node.IsLastInDocument) || (node.IsCollapsed))
                    {
                        node.ExpandAncestors();
                        RebuildGrid(false, true);
                        layout = header.LayoutSource;
                    }

                    if (layout == null)
                    {
                        // Without a layout there is no cell to show.
                        return;
                    }

                    Rectangle bounds = layout.GetBounds(-1, -1, node.GroupIndex, -1);
                    int top = bounds.Top;
                    int height = bounds.Height;
                    int row = header.Row + top + 2;
                    int column = header.Column;

                    if (browse)
                    {   // If this is the XPath browse node, select the text below the parent
                        // In browse mode the range runs from the header's column across all layout
                        // columns. The first argument tells SelectRange whether this group was
                        // already the active one before ActiveGroup is updated below.
                        selection.SelectRange(selection.ActiveGroup == node.Group,
                            true, row, column, height - 1, layout.ColumnCount);

                        // ColumnCount - 1 is the index of the last layout column, used as the
                        // cursor's extent.
                        selection.SetCursor(row, column, height - 1, layout.ColumnCount - 1);

                        selection.ActiveGroup = node.Group;
                    }
                    else
                    {
                        // hilight the text
                        ShowCell(node.Group, header.Row + top + 2, header.Column + 1,
                            height - 1, header.ColumnSpan - 1, false);

                        // focus on the text
                        ScrollToCell(header.Row + top + 2, header.Column + 1,
                            height - 1, header.ColumnSpan - 1);
                    }
                   
                    RefreshCell();
                    return;
                }
                else if (node.IsTextNode == false)
                { // Select the CDATA node that owns the value
                    // An ungrouped element is shown through its first text child when it has one.
                    if (node.IsInGroup == false)
                    { // See if we can find the value node that owns this text node
                        foreach (XmlTreeNode child in node.ChildrenOrEmpty)
                        {
                            if (child.IsTextNode)
                            {
                                node = child; // We found the value that owns the node
                                break;
                            }
                        }
                    }
                    else if (node.ChildCount == 1)
                    { // If all roads lead to the same ndoe, just go to that node.
                        if ((node.SourceIndex >= 0) || (node.GroupIndex >= 0))
                        {
                            node = node.Children[0];
                        }
                    }
                }
            }

            if (node != null)
            {
                // As in CountMatches, a node that is not placed in the grid is revealed by
                // expanding its ancestors and rebuilding before it is selected.
                if (!node.IsLastInDocument)
                {
                    node.ExpandAncestors();
                    RebuildGrid(false, false);
                    ShowCell(false);
                }
                if ((node.Row >= 0) && (node.Column >= 0))
                {
                    if (browse)
                    {
                        selection.SelectNode(node, true);
                    }
                    else
                    {
                        ApplyCellBounds(node.Row, node.Column,
                            node.RowSpan, node.ColumnSpan, true, true, true, false);
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Evaluates a path in exact mode and moves the grid to its first match. The box then shows
        /// the path, stays editable and is focused. CountMatches may report -1 for a partial match;
        /// Math.Abs turns that into 1, so the counter stays empty while the background still shows
        /// no valid match.
        /// </summary>
        private void EvaluatePath(string xpath, bool focusPath)
        {
            if (xpath == null) { return; }

            string nodePath;
            int count = CountMatches(xpath, true);
            UpdateStatus(count > 0, Math.Abs(count));
            bool nextColumn = false;

            // When the current column is not the origin cell of its node, for example inside a
            // merged cell, the node in the next column is used instead.
            XmlTreeNode cellNode = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);

            if (cellNode != null)
            {
                if (!selection.IsCellOrigin(cellNode.Row, selection.CurrentColumn))
                {
                    cellNode = selection.GetNode(selection.CurrentRow, selection.CurrentColumn + 1);
                    nextColumn = true;
                }

                nodePath = GetNodePath(cellNode, nextColumn);
                lastPath = nodePath;

                // When several nodes match and the box keeps focus, the path is narrowed to its
                // first match. For example, "(//a)" becomes "(//a)[1]" and "//a" becomes
                // "(//a)[1]".
                if (count > 1)
                {
                    if (focusPath)
                    { // Make sure we get the right XPath if the "n" times matched anything
                        string trimmed = xpath.Trim();

                        if (trimmed.IndexOf('(') == 0 && trimmed.LastIndexOf(')') == trimmed.Length - 1)
                        {
                            xpath += "[1]";
                        }
                        else
                        {
                            xpath = "(" + xpath + ")[1]";
                        }
                    }
                }

                // The text is written with the Tag guard so the change is not evaluated again. Tag
                // is then cleared so the user's next keystrokes are evaluated. None of this
                // happens when there is no node under the current cell.
                SetEditorText(xpath, null);
                PathTextBox.Tag = "";
                PathTextBox.SelectionStart = PathTextBox.Text.Length;
                if (focusPath)
                {
                    PathTextBox.Focus();
                }
                else
                {
                    Grid.Focus();
                }
            }
        }

        /// <summary>
        /// Toggles a path in the history: a path already listed is removed, and a new non-empty
        /// path is appended and becomes the current history position. For example, bookmarking
        /// "//a" twice leaves it out of the list. The bold state is refreshed afterwards to match.
        /// </summary>
        public void AddToHistory(string path)
        {
            if (HistoryBox.Items.Contains(path))
            {
                HistoryBox.Items.Remove(path);
            }
            else
            {
                if (path.Length > 0)
                {
                    HistoryBox.Items.Add(new HistoryItem(path));
                    historyIndex = HistoryBox.Items.Count - 1;
                }
            }
            UpdateBoldState();
        }

        public void NavigateHistory(bool forward)
        {
            // Steps through the history and wraps at both ends: backward from the first entry goes
            // to the last, and forward past the last goes to the first. The items are assumed to
            // be HistoryItem instances.
            if (HistoryBox.Items.Count > 0)
            {
                if (!forward)
                {
                    historyIndex--;
                }
                else
                {
                    historyIndex++;
                }

                if (historyIndex < 0)
                {
                    historyIndex = HistoryBox.Items.Count - 1;
                } 
       
                if (historyIndex >= HistoryBox.Items.Count)
                {
                    historyIndex = 0;
                }

                HistoryItem item = (HistoryItem)HistoryBox.Items[historyIndex];
                
                if (item != null)
                {
                    string path = item.Path;
                    SetPathAndEvaluate(path, false);
                }
            }
        }

        /// <summary>
        /// Shows the path without triggering the text-changed evaluation, then evaluates it once,
        /// moving the grid.
        /// </summary>
        public void SetPathAndEvaluate(string xpath, bool focusPath)
        {
            SetEditorText(xpath, null);
            EvaluatePath(xpath, focusPath);
        }

        public void ClearHistory()
        {
            // ResetText clears the combo box's edit text. Recomputing the bold state against the
            // empty list returns the path box to a regular font.
            HistoryBox.Items.Clear();
            HistoryBox.Items.Add(new HistoryItem("dummy"));
            HistoryBox.Items.Clear();
            HistoryBox.ResetText();
            UpdateBoldState();
        }

        void OnPathKeyDown(object sender, KeyEventArgs e)
        {
            string text = PathTextBox.Text;
            if (text.Length > 0)
            {
                // Ctrl+B toggles the trimmed path in the history, and Enter evaluates it with
                // focus kept in the box. Both are ignored while the box is empty.
                if (e.Control && e.KeyCode == Keys.B)
                {
                    AddToHistory(PathTextBox.Text.Trim());
                    e.Handled = true;
                }

                if (e.KeyCode == Keys.Enter)
                {
                    EvaluatePath(text, true);
                    e.Handled = true;
                }
            }
            return;
        }

        void OnHistorySelected(object sender, EventArgs e)
        {
            if (HistoryBox.SelectedItem != null)
            {
                string xpath = ((HistoryItem)HistoryBox.SelectedItem).Path;
                // historyIndex follows the picked entry, so NavigateHistory continues from it. The
                // evaluation here moves focus to the grid.
                historyIndex = HistoryBox.SelectedIndex;
                SetPathAndEvaluate(xpath, false);
            }
        }

        void OnResetRequested(object sender, EventArgs e)
        {
            ShowFindPanel();
        }

        internal void LayoutPrimaryRow(object sender, EventArgs e)
        {
            if (PathTextBox == null)
            {
                return;
            }

            // The path box takes half the row less a scroll arrow's width, and the history box
            // takes half the row. The button and counter sit 2 pixels to the right of the history
            // box. The namespace box is right-aligned with its label 5 pixels to its left.
            PathTextBox.Size = new Size((PathTextBox.Parent.Width) / 2 - SystemInformation.HorizontalScrollBarArrowWidth, PathTextBox.Size.Height);
            HistoryBox.Size = new Size(HistoryBox.Parent.Width / 2, HistoryBox.Size.Height);
            ExecuteButton.Location = new Point(HistoryBox.Right + 2, HistoryBox.Top);
            CountLabel.Location = new Point(ExecuteButton.Right + 2, HistoryBox.Top + 3);
            NamespaceBox.Location = new Point(NamespaceBox.Parent.Width - NamespaceBox.Width - 1, NamespaceBox.Location.Y);
            NamespaceLabel.Location = new Point(NamespaceBox.Location.X - NamespaceLabel.Width - 5, NamespaceBox.Location.Y + 3);

            // The namespace label is hidden when it would overlap the history box, the button or the
            // counter.
            if (CountLabel.Right + 2 < NamespaceLabel.Left)
            {
                NamespaceLabel.Visible = true;
            }
            else
            {
                NamespaceLabel.Visible = false;
            }

            // When the path box, button and counter would reach the namespace box, the path and
            // history boxes shrink to fit, and the button and counter are placed again. The
            // label's visibility was decided above from the positions before this shrink.
            int txtXPathWidth = PathTextBox.Right + ExecuteButton.Width + CountLabel.Width + SystemInformation.HorizontalScrollBarArrowWidth + 2;
            if (txtXPathWidth >= NamespaceBox.Left)
            {
                PathTextBox.Width = NamespaceBox.Left - PathTextBox.Left - SystemInformation.HorizontalScrollBarArrowWidth - 2
                    - ExecuteButton.Width - CountLabel.Width;

                HistoryBox.Size = new Size(PathTextBox.Width + SystemInformation.HorizontalScrollBarArrowWidth, HistoryBox.Size.Height);
                ExecuteButton.Location = new Point(HistoryBox.Right + 2, HistoryBox.Top);
                CountLabel.Location = new Point(ExecuteButton.Right + 2, HistoryBox.Top + 3);
            }

            if (Container != null)
            {
                // When the event comes from a TabPage, the container is sized to match that page.
                TabPage tabMe = sender as TabPage;
                if (tabMe != null)
                {
                    if (Container.Width != tabMe.Width ||
                        Container.Height != tabMe.Height)
                    {
                        Container.Width = tabMe.Width;
                        Container.Height = tabMe.Height;
                    }
                }
            }
        }

        internal void LayoutSecondaryRow(object sender, EventArgs e)
        {
            if (ValueBox == null)
            {
                return;
            }

            // The value box takes the parent's width divided by 1.8, about 56 percent; for
            // example, a width of 900 gives 500. When it would run into the mode label, the label
            // is hidden and the box is cut to end 2 pixels before the mode box.
            ValueBox.Size = new Size((int)(ValueBox.Parent.Width / 1.8), ValueBox.Size.Height);
            ModeBox.Location = new Point(ModeBox.Parent.Width - ModeBox.Width - 1, ModeBox.Location.Y);
            ModeLabel.Location = new Point(ModeBox.Location.X - ModeLabel.Width - 5, ModeBox.Location.Y + 3);

            if (ValueBox.Right + 2 < ModeLabel.Left)
            {
                ModeLabel.Visible = true;
            }
            else
            {
                ModeLabel.Visible = false;
                ValueBox.Size = new Size(ModeBox.Left - ValueBox.Left - 2, ValueBox.Size.Height);
            }
        }
    }
}
