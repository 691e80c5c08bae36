/*
 * Builds clipboard or drag text from the grid selection, and wraps selected XML nodes into XML
 * comments. BuildText walks the selected cells in one of two ways. With a selection it writes a
 * delimited table of node names. Without one it renders cells through RenderCellRange, wraps them
 * in row and table elements, may convert the result to JSON, and copies it unless a drag session
 * is given. ReplaceWithComments takes the nodes and run numbers from CollectNodes (which uses
 * ShouldStartRun), escapes each run with EncodeDashes and swaps it into the tree and document as
 * one comment. It then rebuilds the grid and reselects the new nodes through SelectChanged.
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
    public partial class XmlGridEditor
    {
        /// <summary>
        /// Returns the generated text, or an empty string when nothing was produced. If both flags
        /// are set, ignoreSelection wins for the output but the recorded action code is 1. A
        /// non-null dragSession stops the clipboard copy and, in XPath mode, receives attribute
        /// entries instead of rendered text.
        /// </summary>
        private string BuildText(bool forceSelection,
                                 bool ignoreSelection,
                                 DragSession dragSession)
        {
            XmlTreeNode _c;
            StringBuilder sb = new StringBuilder();
            string _sXml;
            string _mXML;
            bool hasSelection, hadSelection, bNonEmptyRow, isTopLeft;
            // Separator length is captured once so the trailing separator of each row can be cut
            // off with a single Remove.
            int dashLen = Options.SeparatorCopyText.Length;
            // The mode is recorded as 1 for forced, 2 for ignored and 0 otherwise.
            Context.Dispatcher.RecordAction(this, EditCommand.CopyText,
                new object[] { forceSelection ? 1 : ignoreSelection ? 2 : 0 });

            // hadSelection keeps the real state so the separator rule below can tell a forced
            // selection from a real one.
            hadSelection = selection.HasSelection();
            hasSelection = hadSelection;
            if (ignoreSelection)
            {
                hasSelection = false;
            }
            else if (forceSelection)
            {
                hasSelection = true;
            }

            if (hasSelection)
            {
                // make a copy of the currently selected area
                for (int row = selection.StartRow; row <= selection.EndRow; row++)
                {
                    // Set only when a separator was appended, so the trailing-separator removal
                    // never eats text of a row that added nothing.
                    bNonEmptyRow = false;
                    for (int col = selection.StartColumn; col <= selection.EndColumn; col++)
                    {
                        if (selection.IsCellSelected(row, col))
                        {
                            isTopLeft = false;
                            _c = selection.GetNode(row, col);
                            if (_c != null)
                            {
                                // A marked header cell with a source index and no group index, in
                                // the first selected row, ends the whole row. col is set to
                                // EndColumn, and the loop's increment then exits the column loop.
                                if (row == selection.StartRow && _c.IsMarked &&
                                    _c.SourceIndex >= 0 && _c.GroupIndex < 0)
                                {
                                    col = selection.EndColumn; // skip the rest of this row
                                }
                                else
                                {
                                    // top left cell of an object?
                                    if (_c.Row == row && _c.Column == col)
                                    {
                                        // A node spanning several cells writes its name only at
                                        // its anchor cell, so it appears once.
                                        isTopLeft = true;
                                        _sXml = UiHelper.FormatCellText(_c.Name, Options.UseSeparatorCopy);
                                        sb.Append(_sXml);
                                    }
                                    // With a real selection only anchor cells add a separator.
                                    // With a forced one every selected cell does, which keeps
                                    // columns aligned. For example, take a real selection of
                                    // columns 0 to 2 where node A spans 0 to 1 and node B sits at
                                    // 2. This yields "A" + sep + "B" + sep, and the trailing sep
                                    // becomes a newline.
                                    if ((col != selection.StartColumn || selection.IsCellSelected(_c.Row, col)) &&
                                        (!hadSelection || (hasSelection && isTopLeft)))
                                    {
                                        if (Options.UseSeparatorCopy)
                                        {
                                            sb.Append(Options.SeparatorCopyText);
                                        }
                                        else
                                        {
                                            sb.Append("\t");
                                        }
                                        bNonEmptyRow = true;
                                    }
                                }
                            }
                            else
                            {
                                // Empty selected cells still add a separator so later values stay
                                // in their columns.
                                if (Options.UseSeparatorCopy)
                                {
                                    sb.Append(Options.SeparatorCopyText);
                                }
                                else
                                {
                                    sb.Append("\t");
                                }
                                bNonEmptyRow = true;
                            }
                        }
                    } // for cols
                    // truncate the delimiter and replace it with a CRLF
                    if (bNonEmptyRow)
                    {
                        if (Options.UseSeparatorCopy)
                        {
                            // Replaces the last custom separator with the line break. A row that
                            // contributed nothing gets no line at all.
                            sb.Remove(sb.Length - dashLen, dashLen);
                        }
                        else
                        {
                            sb.Remove(sb.Length - 1, 1);
                        }
                        sb.Append(Environment.NewLine);  // row delimiter
                    }
                } // for rows
            }
            else // no selection
            {
                // XPath mode is used only while dragging with no target line and unless the drag
                // is both a copy and a move.
                bool useXPath = false;
                if (dragSession != null && dragSession.IsDragging && dragSession.TargetLine < 0)
                {
                    if ((dragSession.IsCopy && !dragSession.IsMove) ||
                        !dragSession.IsCopy)
                        useXPath = true;
                }

                // newline holds the row element name, tablename the table element name, and
                // tablemarkup the trailing text of the last rendered range. The last non-empty
                // values found win.
                string tablename = "";
                string newline = "";
                string tablemarkup = "";
                PendingSpan _cNext;
                _cNext = default(PendingSpan);
                XmlTreeNode xpathMarkup;
                XmlTreeNode xpathAttr;
                string attrName;

                for (int row = selection.StartRow; row <= selection.EndRow; row++)
                {
                    for (int col = selection.StartColumn; col <= selection.EndColumn; col++)
                    {
                        if (selection.IsCellSelected(row, col))
                        {
                            // add only top left cell of multicell
                            _c = selection.GetNode(row, col);
                            if (_c != null && _c.Row == row && _c.Column == col)
                            {
                                // Unlike the selection branch, this header test does not check
                                // GroupIndex, so grouped header cells also end the row.
                                if (row == selection.StartRow &&
                                    _c.IsMarked &&
                                    _c.SourceIndex >= 0)
                                {
                                    col = selection.EndColumn;
                                }
                                else if (!_c.IsFirstChildOfGroup)
                                {
                                    // In XPath mode attributes are not rendered. The element name
                                    // and the name of its first unwrapped child are recorded
                                    // instead, and Row is set to -1 so no jump follows.
                                    if (useXPath && _c.IsAttribute)
                                    {
                                        xpathMarkup = _c;
                                        // For a text node the owning element is used as the XPath
                                        // element.
                                        if (_c.IsTextNode)
                                            xpathMarkup = _c.Parent;
                                        xpathAttr = xpathMarkup.FirstChildUnwrapped;
                                        attrName = (xpathAttr != null) ? xpathAttr.Name : "";
                                        dragSession.XPathEntries.Add(new
                                        KeyValuePair<string, string>(xpathMarkup.Name,
                                                                      attrName));
                                        _cNext.Row = -1;
                                    }
                                    else
                                    {
                                        // RenderCellRange appends the range's markup to sb and
                                        // returns where scanning should resume, plus any row and
                                        // table names it met.
                                        _cNext = RenderCellRange(_c, sb);
                                    }
                                    // A non-negative Row means the renderer consumed a span. The
                                    // loops resume from its end, and the column loop's own
                                    // increment moves one cell past it.
                                    if (_cNext.Row >= 0)
                                    {
                                        if (_cNext.IsComplete)
                                        {
                                            if (_cNext.ColumnName.Length > 0) {
                                                newline = _cNext.ColumnName;
                                            }
                                            if (_cNext.ChildName.Length > 0) {
                                                tablename = _cNext.ChildName;
                                            }
                                        }

                                        row = _cNext.Row;
                                        col = _cNext.Column;
                                        tablemarkup = _cNext.TrailingText;
                                    }
                                }
                            }
                        }
                    }
                }

                string rowNamespace = "";
                string tableNamespace = "";
                if (newline.Length > 0)
                {
                    // The placeholder name ">Column<" is replaced by "DummyColumn" without a
                    // namespace lookup.
                    if (newline == ">Column<")
                    {
                        newline = "DummyColumn";
                    }
                    else
                    {
                        string rowPrefix;
                        // An empty URI means the name needs no declaration. Otherwise an xmlns
                        // attribute for the returned prefix is added to the start tag.
                        string rowUri = UiHelper.LookupNamespace(newline, namespaceManager, out rowPrefix);
                        if (rowUri.Length > 0)
                        {
                            rowNamespace = " xmlns:" + rowPrefix + "=\"" + rowUri + "\"";
                        }
                    }
                    // The row element wraps everything rendered so far. Its start tag is indented
                    // by a tab, and the trailing markup goes just before its end tag.
                    sb.Insert(0, "\t<" + newline + rowNamespace + ">");
                    sb.Append(tablemarkup + "</" + newline + ">" + Environment.NewLine);
                }

                if (tablename.Length > 0) {
                    // Without a row element only a line break is added, and no namespace lookup is
                    // done for the table element. For example, table T with row R gives "<T>",
                    // newline, tab "<R>…</R>", newline, "</T>".
                    if (newline.Length == 0) {
                        sb.Append(Environment.NewLine);
                    }
                    else
                    {
                        string tablePrefix;
                        string tableUri = UiHelper.LookupNamespace(tablename, namespaceManager, out tablePrefix);
                        if (tableUri.Length > 0)
                        {
                            tableNamespace = " xmlns:" + tablePrefix + "=\"" + tableUri + "\"";
                        }
                    }
                    sb.Insert(0, "<" + tablename + tableNamespace + ">" + Environment.NewLine);
                    sb.Append("</" + tablename + ">");
                }
            } // if selected
            _mXML = "";

            if (sb.Length > 0)
            {
                // Selection output is returned as plain delimited text with no header line.
                if (hasSelection)
                {
                    _mXML = sb.ToString();
                }
                else if (IsJsonMode)
                {
                    // The rendered text may hold several top-level elements. It is wrapped in
                    // <root> so it loads as one document before conversion.
                    XmlJsonConverter xmli = new XmlJsonConverter("");
                    XmlEntityProtector _settings = new XmlEntityProtector(this);
                    PreservingXmlDocument _xml = new PreservingXmlDocument();
                    _xml.PreserveWhitespace = true;
                    // With a null resolver, no external resources are fetched while loading.
                    _xml.XmlResolver = null;
                    string _toProcess = "<root>" + sb.ToString() + "</root>";

                    // TryLoadXml reports failure through the returned exception rather than
                    // throwing, and may replace _xml through the ref parameter.
                    Exception loadError = TryLoadXml(ref _xml, _toProcess, _settings);

                    if (loadError != null)
                    {
                        // On a load failure the user is told, _mXML stays empty, and nothing is
                        // copied.
                        UiHelper.ShowMessage(8, TableConstants.SecondDecodedText,
                            "Unexpected error while loading inner part of xml" +
                            Environment.NewLine + loadError.Message,
                            MessageBoxButtons.OK);
                    }
                    else
                    {
                        XmlNode root;
                        // When the current item is editable, the single child element of the
                        // wrapper gets an attribute named by ArrayAttributeName. If there is no
                        // single child, root is null and no attribute is added.
                        if (CanEditCurrent())
                        {
                            root = xmli.GetSingleChildElement(_xml.DocumentElement);
                            if (root != null)
                                root.Attributes.Append(_xml.CreateAttribute(xmli.ArrayAttributeName));
                        }
                        string rootAsXMLString = xmli.ConvertElement(
                            _xml.DocumentElement, null,
                            FormatSettings);

                        // Both the JSON and XML outputs start with the same fixed header line.
                        _mXML = ">XiMpLe<>" + Environment.NewLine + rootAsXMLString;
                    }
                }
                else
                {
                    _mXML = ">XiMpLe<>" + Environment.NewLine + sb.ToString();
                }

                // Drag callers use the returned string directly, so the clipboard is written only
                // outside a drag.
                if (dragSession == null && _mXML.Length > 0)
                {
                    UiHelper.CopyToClipboard(_mXML, Context.IsAborted, Context.IsSyntaxHighlighted);
                }
            }

            return _mXML;
        }

        /// <summary>
        /// Records the format action, then runs the view sync, edit and close steps with the
        /// dispatcher suppressed, so those steps are not recorded as separate actions.
        /// </summary>
        internal void ApplyFormatting(bool forceSelection)
        {
            Context.Dispatcher.RecordAction(this,
                EditCommand.Format, new object[] { forceSelection ? 1 : 0 });

            Context.Dispatcher.IsSuppressed = true;
            SaveEditPosition();

            SyncView(forceSelection, false);
            TryEdit(true);
            CloseEditor(false);
            Context.Dispatcher.IsSuppressed = false;
        }

        /// <summary>
        /// Returns the number of comments created. It returns 0 when updates are not allowed, in
        /// JSON mode, with no selection, or when no node survives the filtering.
        /// </summary>
        internal int ReplaceWithComments()
        {
            bool updateEvenIfNoChange = true;
            if (!Scheme.AllowUpdate || IsJsonMode || selection == null)
                return 0;

            bool bMultiCell = false;
            List<int> listOfNodeCounts;
            List<string> newXmlList = new List<string>();
            List<XmlTreeNode> removeList = new List<XmlTreeNode>();
            List<XmlTreeNode> xmlAddList = new List<XmlTreeNode>();
            List<XmlTreeNode> newNodes = new List<XmlTreeNode>();

            XmlTreeNode _c;
            XmlTreeNode firstCell = null;
            Context.Dispatcher.RecordAction(this, EditCommand.AddHandleLine, new object[] { 1 });
            // _cells and listOfNodeCounts are parallel. Equal consecutive numbers mark a run of
            // nodes that becomes one comment.
            List<XmlTreeNode> _cells =
                CollectNodes(updateEvenIfNoChange, out listOfNodeCounts);

            // Iterates backwards so RemoveAt does not shift entries not yet visited. Both lists
            // lose the same index, which keeps them parallel.
            for (int i = _cells.Count - 1; i >= 0; i--)
            {
                _c = _cells[i];
                if (_c.Parent == RootNode)
                {
                    _cells.RemoveAt(i);
                    listOfNodeCounts.RemoveAt(i);
                }

                // bMultiCell also counts the removed root children. It decides whether the whole
                // root is rebuilt after the change.
                bMultiCell = bMultiCell || _c.SourceIndex >= 0
                    || (_c.IsInGroup && _c.Group != null);
            }

            if (_cells.Count == 0)
                return 0;

            // Drawing stays suspended until ResumeDrawing near the end, so intermediate tree
            // states are not painted.
            SaveEditPosition();
            NavigateImmediate(updateEvenIfNoChange, true);
            UiHelper.SuspendDrawing(Grid);

            StringBuilder sb = new StringBuilder();

            // _null is the current run number and firstCell the run's first node, which the
            // comment will replace.
            int _null = listOfNodeCounts[0];
            firstCell = _cells[0];
            int _i;
            XmlNode _xn;
            string _d;

            for (_i = 0; _i < _cells.Count; _i++)
            {
                _c = _cells[_i];

                // A change of run number closes the previous run: its text is escaped and stored,
                // and its first node is queued. For example, counts [0,0,1] on A, B, C give one
                // comment from A+B replacing A, and one from C replacing C.
                if (listOfNodeCounts[_i] != _null)
                {
                    newXmlList.Add(EncodeDashes(sb));
                    removeList.Add(firstCell);
                    firstCell = _c;
                    _null = listOfNodeCounts[_i];
                    sb.Clear();
                }
                else if (_i > 0)
                    xmlAddList.Add(_c);

                ValidateNodes(_c);

                if (_c.XmlNode != null)
                {
                    // A whitespace node just before the node is included so the commented text
                    // keeps its indentation.
                    _xn = _c.PrecedingXmlNode;
                    if (_xn != null && UiHelper.IsWhitespaceNode(_xn))
                    {
                        sb.Append(_xn.OuterXml);
                    }

                    _d = _c.XmlNode.OuterXml;
                    RestoreValue(ref _d, Scheme);
                    sb.Append(_d);
                }
            }
            // Closes the last run. newXmlList and removeList now have one entry per run, matched
            // by index.
            newXmlList.Add(EncodeDashes(sb));
            removeList.Add(firstCell);
            sb.Clear();

            for (_i = 0; _i < xmlAddList.Count; _i++)
            {
                _c = xmlAddList[_i];
                // Consecutive nodes of the same group are handled with one MergeRowSpan call. For
                // example, three adjacent members of group G starting at its index 2 give
                // MergeRowSpan(G, 2, 3), and _i jumps to the third.
                if (_c.IsInGroup && _c.Group != null)
                {
                    int checkEndIdx = _i;
                    // check if there are multiple cells left that belong to the same group
                    for (int j = _i + 1; j < xmlAddList.Count; j++)
                    {
                        if (xmlAddList[j].Group != _c.Group)
                        {
                            break;
                        }
                        checkEndIdx = j;
                    }
                    MergeRowSpan(_c.Group, _c.GroupIndex, checkEndIdx - _i + 1);
                    _i = checkEndIdx; // skip as we have already processed next nodes.
                }
                else
                {
                    // A text node inside a text marker is handled through the marker element.
                    if (_c.IsTextNode && _c.Parent.IsTextMarker)
                    {
                        _c = _c.Parent;
                    }
                    ApplyNodeChange(_c, true, true, true);
                }
            }

            XmlDocument xml = Document;
            XmlTreeNode parentCell;
            XmlTreeNode thisCell;
            XmlTreeNode thisNew;
            XmlTreeNode newCell;
            XmlTreeNode thisSiblingCell;
            XmlComment newText;
            for (_i = 0; _i < removeList.Count; _i++)
            {
                _c = removeList[_i];
                parentCell = _c.Parent;
                // The grandparent is dropped from ChangeTracker once its child has been replaced.
                thisCell = _c.GrandParent;

                // new node holding the comment
                thisNew = new XmlTreeNode();
                thisNew.Name = UiHelper.Decode(new byte[] { 203, 139, 135, 133, 133, 141, 134, 156 }, 232);
                thisNew.IsTextNode = false;
                thisNew.SetMarkedState(false);
                thisNew.NodeType = XmlNodeType.Comment;

                // newCell is the text child that carries the escaped comment text. It and thisNew
                // share one XmlComment, so tree and document refer to the same node.
                newCell = new XmlTreeNode
                    (null, thisNew, 0, newXmlList[_i]);

                newCell.IsCreated = true;
                newCell.IsTextNode = true;
                newCell.NodeType = XmlNodeType.Comment;
                newCell.SetMarkedState(false);
                // The text comes from EncodeDashes, which removes "--" and a trailing "-", both of
                // which the XML rules forbid inside a comment.
                newText = xml.CreateComment(newXmlList[_i]);
                newCell.XmlNode = newText;
                newCell.IsModified = true;
                thisNew.XmlNode = newText;
                thisNew.IsModified = true;

                // Groups with at most three members have all members unmarked.
                if (_c.IsInGroup && _c.Group.Count <= 3)
                {
                    for (int j = 0; j < _c.Group.Count; j++)
                        _c.Group.Members[j].SetMarkedState(false);
                }

                // For a text node under a text marker, unless IsLocked2 is set, the marker's child
                // values are cleared and the marker becomes the parent. A marker with a source
                // index forces a full root rebuild.
                if (_c.IsTextNode && _c.Parent.IsTextMarker && !IsLocked2)
                {
                    _c.Parent.ClearChildValues();
                    parentCell = _c.Parent;
                    if (parentCell.SourceIndex >= 0)
                    {
                        bMultiCell = true;
                    }
                }

                // The replacement is made both in the XmlDocument and in the tree so they stay in
                // step.
                _c.XmlNode.ParentNode.ReplaceChild(
                    thisNew.XmlNode, _c.XmlNode);
                parentCell.ReplaceChildNode(thisNew, _c, false);

                if (!thisNew.IsTextNode
                    && thisNew.NodeType == XmlNodeType.Comment)
                {
                    // Walks the children backwards so RemoveChildAt does not shift unvisited
                    // indices. Other marked, non-text comment children of the same parent are
                    // removed, keeping the new one.
                    for (int j = parentCell.ChildCount - 1; j >= 0; j--)
                    {
                        thisSiblingCell = parentCell.ChildrenOrEmpty[j];
                        if (thisSiblingCell != thisNew
                            && !thisSiblingCell.IsTextNode
                            && thisSiblingCell.IsMarked
                            && thisSiblingCell.NodeType == XmlNodeType.Comment)
                        {
                            parentCell.RemoveChildAt(j);
                        }
                    }
                }
                newNodes.Add(thisNew);
                IsModified = true;
                ChangeTracker.Remove(thisCell);
            }

            // Tracker removals are applied together after every run has been replaced.
            ChangeTracker.Flush();
            // isUpdating is set for the duration of the rebuild.
            isUpdating = true;
            if (bMultiCell)
            {
                ReplaceRootNode(RootNode, false);
            }
            RebuildGrid(false, false);
            isUpdating = false;
            ShowCell(false);
            // Selects the new comment nodes, first to last, so the user sees what changed.
            SelectChanged(newNodes);

            UiHelper.ResumeDrawing(Grid);
            EndEdit();
            CloseEditor(false);

            int numberOfChanged = newNodes.Count;
            return numberOfChanged;
        }

        /// <summary>
        /// Escapes text for a comment body: each "--" becomes "⌐⌐" and a trailing "-" becomes "‾".
        /// Markers already present are escaped first by counter. "⌐⌐" becomes "⌐00⌐", then every
        /// two-digit counter between markers goes up by one. So "x⌐⌐y" becomes "x⌐01⌐y", and "a---"
        /// becomes "a⌐⌐‾". DecodeDashes reverses this.
        /// </summary>
        private string EncodeDashes(StringBuilder text)
        {
            string _s = text.ToString();
            bool checkMaxIncrement = false;
            int searchIncrementBeg = _s.IndexOf('⌐');
            if (searchIncrementBeg >= 0)
            {
                _s = _s.Replace("⌐⌐", "⌐00⌐");
                char[] _chArr = _s.ToCharArray();
                // The bound keeps i + 3 inside the array. Each step checks a four-character window
                // whose first and fourth characters are both the marker.
                for (int i = searchIncrementBeg; i < _chArr.Length - 3; i++)
                {
                    if (_chArr[i] == 8976 && _chArr[i + 3] == 8976)
                    {
                        int iii = 0;
                        string _ss = _chArr[i + 1].ToString() + _chArr[i + 2];
                        if (int.TryParse(_ss, out iii))
                        {
                            // The counter is capped at 99 and written with two digits, so the
                            // string length never changes and the array can be edited in place.
                            iii = Math.Min(99, iii + 1);
                            _ss = iii.ToString("D2");
                            _chArr[i + 1] = _ss[0];
                            _chArr[i + 2] = _ss[1];
                            checkMaxIncrement = true;
                        }
                    }
                }

                // A new string is built only if some counter changed.
                if (checkMaxIncrement)
                {
                    _s = new string(_chArr);
                }
            }
            // This runs after the counter step, so the markers it creates are never incremented
            // themselves.
            _s = _s.Replace("--", "⌐⌐");
            // A final "-" would form "--" with the closing "-->" of the comment.
            if (_s.EndsWith("-"))
            {
                _s = _s.Substring(0, _s.Length - 1) + '‾';
            }

            return _s;
        }

        /// <summary>
        /// Reverses EncodeDashes in the opposite order. Counters are lowered first, so "⌐01⌐"
        /// returns to "⌐00⌐". Then "⌐⌐" becomes "--", and only after that "⌐00⌐" becomes "⌐⌐".
        /// Swapping the last two steps would turn restored markers into dashes.
        /// </summary>
        private string DecodeDashes(string text)
        {
            string _s = text;
            bool changed = false;
            int searchBeg = _s.IndexOf('⌐');
            if (searchBeg >= 0)
            {
                char[] _chArr = _s.ToCharArray();
                for (int i = searchBeg; i < _chArr.Length - 3; i++)
                {
                    // Here both middle characters must be digits, so plain "⌐⌐" pairs next to
                    // other text are left for the replacement step.
                    if (_chArr[i] == 8976 && _chArr[i + 3] == 8976
                        && char.IsDigit(_chArr[i + 1]) && char.IsDigit(_chArr[i + 2]))
                    {
                        int counter = 0;
                        string _ss = _chArr[i + 1].ToString() + _chArr[i + 2];
                        if (int.TryParse(_ss, out counter))
                        {
                            // Counters never go below 0.
                            counter = Math.Max(0, counter - 1);
                            _ss = counter.ToString("D2");
                            _chArr[i + 1] = _ss[0];
                            _chArr[i + 2] = _ss[1];
                            changed = true;
                        }
                    }
                }
                if (changed)
                {
                    _s = new string(_chArr);
                }
            }

            _s = _s.Replace("⌐⌐", "--");
            _s = _s.Replace("⌐00⌐", "⌐⌐");
            // A trailing "‾" is turned back into "-".
            if (_s.EndsWith("‾"))
            {
                _s = _s.Substring(0, _s.Length - 1) + "-";
            }

            return _s;
        }

        /// <summary>
        /// Selects the first node, extends to the last, and then extends to any middle node outside
        /// the current column range. The range is refreshed after each extension. For example, if
        /// first and last give columns 2 to 4, a middle node at column 6 extends the selection and
        /// one at column 3 does not.
        /// </summary>
        private void SelectChanged(List<XmlTreeNode> nodes)
        {
            if (nodes.Count > 0)
            {
                XmlTreeNode _cFirst = nodes[0];
                SelectChanged(_cFirst, false);
                if (nodes.Count > 1)
                {
                    XmlTreeNode _cLast = nodes[nodes.Count - 1];
                    SelectChanged(_cLast, true);
                    int _minA = selection.StartColumn;
                    int _maxA = selection.EndColumn;
                    for (int i = 1; i < nodes.Count - 1; i++)
                    {
                        XmlTreeNode _c = nodes[i];
                        // Nodes with no grid column are skipped.
                        if (_c.Column >= 0)
                        {
                            if (_c.Column > _maxA || _c.Column < _minA)
                            {
                                SelectChanged(_c, true);
                                _minA = selection.StartColumn;
                                _maxA = selection.EndColumn;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects or extends the selection to one node. Group members are placed using the
        /// header's text layout, and other nodes go through ApplyCell or ExtendTo.
        /// </summary>
        private void SelectChanged(XmlTreeNode node, bool extend)
        {
            if (node.IsInGroup && node.Group != null)
            {
                XmlTreeNode _c1 = node.Group.Header;
                TextLayout _ctrl = _c1.LayoutSource;
                if (_ctrl != null)
                {
                    // top leftmost row of multi row cells
                    Rectangle _r = _ctrl.GetBounds(-1, -1, node.GroupIndex, -1);
                    int _top = _r.Top;
                    int _height = _r.Height;
                    // Member rows sit two rows below the header row plus the layout's top offset.
                    // For example, header row 10 and top 3 give row 15. CollectNodes uses the same
                    // offset.
                    int _row = _c1.Row + 2 + _top;
                    int _col = _c1.Column;
                    if (!extend)
                    {
                        // A fresh selection also sets the cursor and the active group, and scrolls
                        // the member into view, before returning.
                        selection.SelectRange(false, true, _row, _col, _height - 1, _ctrl.ColumnCount);
                        selection.SetCursor(_row, _col, _height - 1, _ctrl.ColumnCount - 1);
                        selection.ActiveGroup = node.Group;
                        ScrollToCell(_row, _col, _height - 1, _ctrl.ColumnCount - 1, false, true);
                        return;
                    }

                    selection.ExtendTo(node, false, _row, _col, _height - 1, _ctrl.ColumnCount);
                }
            }
            else
            {
                // has no position of its own: use its first child
                if (node.SourceIndex >= 0)
                {
                    if (node.Row < 0 || node.Column < 0)
                    {
                        if (node.ChildCount > 0)
                            node = node.ChildrenOrEmpty[0];
                    }
                }
                if (!extend)
                {
                    ApplyCell(node, true, true, true, false);
                    return;
                }

                selection.ExtendTo(node, false);
            }
        }

        /// <summary>
        /// Returns the selected nodes with a parallel list of run numbers. A new number starts
        /// wherever a node does not continue the previous one. Nodes that ReplaceWithComments puts
        /// in one comment share a number.
        /// </summary>
        private List<XmlTreeNode> CollectNodes(bool updateXml, out List<int> nodeCounts)
        {
            XmlTreeNode _c;
            int _lastRowNodeCount = 0;
            List<XmlTreeNode> _retval = new List<XmlTreeNode>();
            HashSet<XmlTreeNode> _getRowAs = new HashSet<XmlTreeNode>();
            nodeCounts = new List<int>();

            if (selection.StartRow >= 0 && selection.StartColumn >= 0)
            {
                if (CanEditCurrent())
                {
                    _c = selection.GetNode(selection.StartRow, selection.StartColumn);
                    // When the selection starts inside an unmarked group and the current item is
                    // editable, only the group members covered by the selected rows are taken, and
                    // the method returns early.
                    if (_c != null && _c.IsInGroup && !_c.IsMarked && _c.Group != null)
                    {
                        NodeGroup _ima = _c.Group;
                        int _iStart = _c.LayoutSource.IndexOfLine(selection.StartRow - _ima.Header.Row - 2);
                        int _iEnd = _c.LayoutSource.IndexOfLine(selection.EndRow - _ima.Header.Row - 2);
                        int _begIdx = _retval.Count;
                        _retval.AddRange(_ima.Members.GetRange(_iStart, _iEnd - _iStart + 1));
                        int _endIdx = _retval.Count;
                        // A continuous table or a sourced header puts all members in one run.
                        // Otherwise a new run starts wherever a member's next sibling is not the
                        // following member. For example, A, B, D with B followed by C gives 0, 0,
                        // 1.
                        if (Options.TableContinuous || _ima.Header.SourceIndex >= 0)
                        {
                            nodeCounts.AddRange(Enumerable.Repeat(_lastRowNodeCount, _iEnd - _iStart + 1));
                        }
                        else
                        {
                            for (int i = _begIdx; i < _endIdx; i++)
                            {
                                nodeCounts.Add(_lastRowNodeCount);
                                if (i + 1 < _endIdx && _retval[i].NextSibling != _retval[i + 1])
                                    _lastRowNodeCount++;
                            }
                        }
                        return _retval;
                    }
                }

                XmlTreeNode _prevCell;
                for (int row = selection.StartRow; row <= selection.EndRow; row++)
                {
                    // _prevCell stops a node's own children from being added right after it.
                    _prevCell = null;
                    int _rowSpan = 0;
                    int _rowtop_inc = 0;
                    for (int col = selection.StartColumn; col <= selection.EndColumn; col++)
                    {
                        if (selection.IsCellSelected(row, col))
                        {
                            // After an anchor cell, col also advances by its ColumnSpan on top of
                            // the loop increment, and row later advances by the largest RowSpan
                            // seen in that row.
                            _rowtop_inc = 0;
                            _c = selection.GetNode(row, col);
                            if (_c != null && _c.Row == row && _c.Column == col
                                && _c.Parent != _prevCell)
                            {
                                _rowSpan = Math.Max(_rowSpan, _c.RowSpan);
                                _rowtop_inc = _c.ColumnSpan;

                                // first cell of a multicell?
                                if (_c.IsInGroup && _c.GroupIndex == 0
                                    && _c.Row == row)
                                {
                                    if (ShouldStartRun(_retval, _c))
                                        _lastRowNodeCount++;

                                    int _begIdx = _retval.Count;
                                    NodeGroup _ima = _c.Group;
                                    int _groupCount = _ima.Members.Count;
                                    _retval.AddRange(_ima.Members);
                                    int _endIdx = _retval.Count;
                                    if (Options.TableContinuous || _ima.Header.SourceIndex >= 0)
                                    {
                                        nodeCounts.AddRange(Enumerable.Repeat(_lastRowNodeCount, _groupCount));
                                    }
                                    else
                                    {
                                        for (int i = _begIdx; i < _endIdx; i++)
                                        {
                                            nodeCounts.Add(_lastRowNodeCount);
                                            if (i + 1 < _endIdx && _retval[i].NextSibling != _retval[i + 1])
                                                _lastRowNodeCount++;
                                        }
                                    }

                                    _prevCell = _ima.Members[_ima.Count - 1];
                                    col += _rowtop_inc;
                                    continue;
                                }
                                if (row == selection.StartRow && _c.IsMarked && _c.SourceIndex >= 0)
                                {
                                    col += _rowtop_inc;
                                    continue;   // skip header cells in the first row
                                }
                                // Group first children, attributes and marked cells are not
                                // collected.
                                if (_c.IsFirstChildOfGroup || _c.IsAttribute || _c.IsMarked)
                                {
                                    col += _rowtop_inc;
                                    continue;   // skip non-valid cells
                                }

                                bool bSkip = false;
                                // When updating XML and every child of a sourced parent is
                                // selected, the parent is collected instead. _getRowAs makes sure
                                // that parent is added only once.
                                if (updateXml)  // update xml: check if we already have that parent
                                {
                                    bool fail = true;
                                    XmlTreeNode _cp = _c.Parent;
                                    if (_cp != null && _cp.SourceIndex >= 0)
                                    {
                                        foreach (XmlTreeNode _cc in _cp.ChildrenOrEmpty)
                                        {
                                            if (!selection.IsInSelection(_cc))
                                            {
                                                fail = false;
                                                break;
                                            }
                                        }
                                        if (fail)
                                        {
                                            _c = _cp;
                                            if (_getRowAs.Contains(_c))
                                            {
                                                bSkip = true;
                                            }
                                        }
                                    }
                                }
                                // A comment text node is collected through its grandparent.
                                if (_c.IsTextNode && _c.NodeType == XmlNodeType.Comment)
                                {
                                    _c = _c.GrandParent;
                                }

                                if (!bSkip)
                                {
                                    if (ShouldStartRun(_retval, _c))
                                        _lastRowNodeCount++;

                                    _retval.Add(_c);
                                    _getRowAs.Add(_c);
                                    nodeCounts.Add(_lastRowNodeCount);
                                    _prevCell = _c;
                                }
                            }
                        }
                        col += _rowtop_inc;
                    }

                    row += _rowSpan;
                }
            } // in range

            return _retval;
        }

        /// <summary>
        /// Returns false for an empty list. When both nodes share an enclosing element and the same
        /// parent, a new run starts only if that parent is not the enclosing element itself.
        /// Otherwise a new run starts unless the node directly follows the previous one as its next
        /// sibling.
        /// </summary>
        private bool ShouldStartRun(List<XmlTreeNode> nodes, XmlTreeNode node)
        {
            int _cnt = nodes.Count;
            if (_cnt > 0)
            {
                XmlTreeNode _cPrev = nodes[_cnt - 1];
                XmlTreeNode _cPrevParent = _cPrev.FindParentElementOrRoot();
                if (_cPrevParent != null && _cPrevParent == node.FindParentElementOrRoot()
                    && node.Parent == _cPrev.Parent)
                {
                    if (node.Parent != _cPrevParent)
                        return true;
                }
                else if (_cPrev.NextSibling != node)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
