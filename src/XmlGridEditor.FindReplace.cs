using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TextBox = System.Windows.Forms.TextBox;
using TreeView = System.Windows.Forms.TreeView;

namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Searches forward from node in a fixed order: the node itself from startIndex, then its
        /// group members if it leads a group, then the later nodes of its source group (wrapping to
        /// the first), then each child and its subtree, and, only at top level, every following
        /// node. A negative startIndex skips the node's own text. Excluded nodes yield an empty
        /// result, but the wrap check still runs for them.
        /// </summary>
        private Line FindMatch(XmlTreeNode node, int startIndex, ControlFrame options, Line origin, bool isNested, List<XmlTreeNode> excludedNodes)
        {
            var result = new Line(null);
            // Returned when the search comes back round to origin. It carries origin.Node with no
            // match position, and callers treat "node equals CurrentMatch.Node and Start < 0" as
            // the end of the search.
            var wrappedResult = new Line(origin.Node);
            bool isExcluded = false;
            if (node == null)
            {
                return result;
            }
            if (startIndex >= 0)
            {
                isExcluded = excludedNodes.Contains(node);
                // nichts machen, wenn dieser Knoten in der unabhängigen Liste ist.
                if (!isExcluded)
                {
                    result = FindMatch(node, startIndex, options);
                }
                // A top-level call checks for coming back to the start only once a whole-document
                // pass has begun, marked by origin.Length == -1. Otherwise the first search from
                // the origin node would stop at once.
                if ((isNested || origin.Length == -1) && origin.ReachedStart(node, result))
                {
                    // nicht bei Wiederholung
                    return wrappedResult;
                }

                if (IsMatch(result))
                {
                    return result;
                }
            }

            // Only the leader at group position 0 walks the members. This keeps each member from
            // being searched once per member.
            if (node.IsInGroup && node.GroupIndex == 0 && node.Group != null && !isExcluded)
            {
                foreach (var member in node.Group.Members)
                {
                    // The head's own text was searched above from startIndex, or skipped.
                    if (member == node)
                    {
                        continue;
                    }
                    // nichts machen, wenn dieser Knoten in der unabhängigen Liste ist.
                    if (!excludedNodes.Contains(member))
                    {
                        result = FindMatch(member, 0, options);
                    }
                    else
                    {
                        result = new Line(null);
                    }
                    if (origin.ReachedStart(member, result))
                    {
                        return wrappedResult;
                    }

                    if (IsMatch(result))
                    {
                        return result;
                    }
                }
            }
            // Nächster: hier
            if (node.IsFirstChildOfGroup && node.Parent == null)
            {
                var index = node.SourceIndex;
                var group = node.Group;
                if (index >= 0 && group != null)
                {
                    while (index < group.Count)
                    {
                        index += 1;
                        if (index >= group.Count)
                        {
                            {
                                var firstNode = group.Members[0];
                                node = firstNode;
                            }

                            break;
                        }

                        {
                            var nextNode = group.GetColumnNode(index);
                            node = nextNode;
                        }
                        // nichts machen, wenn dieser Knoten in der unabhängigen Liste ist.
                        if (!excludedNodes.Contains(node))
                        {
                            result = FindMatch(node, 0, options);
                        }
                        else
                        {
                            result = new Line(null);
                        }
                        if (origin.ReachedStart(node, result))
                        {
                            return wrappedResult;
                        }

                        if (IsMatch(result))
                        {
                            return result;
                        }
                    }
                }
            }

            if (!isExcluded)
            {
                foreach (var child in node.ChildrenOrEmpty)
                {
                    bool isChildExcluded = excludedNodes.Contains(child);
                    // nichts machen, wenn dieser Knoten in der unabhängigen Liste ist.
                    if (!isChildExcluded)
                    {
                        result = FindMatch(child, 0, options);
                    }
                    else
                    {
                        result = new Line(null);
                    }
                    if (origin.ReachedStart(child, result))
                    {
                        return wrappedResult;
                    }

                    if (IsMatch(result))
                    {
                        return result;
                    }
                    // nichts machen, wenn dieser Knoten in der unabhängigen Liste ist.
                    if (!isChildExcluded)
                    {
                        // Runs after the child's own text was checked at 131. The nested call
                        // passes no start index here, so the child's own text may be searched
                        // again before its subtree.
                        result = FindMatch(child, 0, options, origin, true, excludedNodes);
                    }
                    else
                    {
                        result = new Line(null);
                    }
                    if (IsMatch(result))
                    {
                        return result;
                    }
                }
            }

            if (!isNested)
            {
                // Only the outermost call walks the following nodes. Nested calls return to it, so
                // each sibling chain is walked once.
                for (var nextNode = node.NextInDocumentOrder; nextNode != null; nextNode = nextNode.NextInDocumentOrder)
                {
                    // nichts machen, wenn dieser Knoten in der unabhängigen Liste ist.
                    if (!excludedNodes.Contains(nextNode))
                    {
                        result = FindMatch(nextNode, 0, options, origin, true, excludedNodes);
                    }
                    else
                    {
                        result = new Line(null);
                    }
                    if (origin.ReachedStart(nextNode, result))
                    {
                        return wrappedResult;
                    }

                    if (IsMatch(result))
                    {
                        return result;
                    }
                }
            }
            return new Line(null);
        }

        /// <summary>
        /// Replaces match.Length characters at match.Start and returns the new text. replacementEnd
        /// is the index of the last inserted character relative to match.Start, and is -1 for an
        /// empty replacement. For example, a match at 4 of length 3 replaced by "ab" gives
        /// replacementEnd 1, so the caller resumes at 4 + 1 + 1 = 6, just past the insertion.
        /// </summary>
        public string ReplaceInText(string text, Line match, EditOperation command, ControlFrame options, out int replacementEnd, out string replacement)
        {

            string newText = "";

            replacementEnd = 0;
            replacement = "";
            if (!command.IsRegex)
            {
                string before = text.Substring(0, match.Start);
                string after = text.Substring(match.Start + match.Length);

                string replaceText = command.ReplaceText;
                if (options.UseEscapes)
                {
                    replaceText = UiHelper.UnescapeText(replaceText);
                }

                newText = before + replaceText + after;
                replacement = replaceText;
                replacementEnd = replaceText.Length - 1;
            }
            else
            {
                string matchedText = text.Substring(match.Start, match.Length);
                string expanded = "";
                // Regex replacements expand group references against the stored Match, then pass
                // through FormatText. Plain replacements are only unescaped, and only when
                // UseEscapes is set.
                expanded = command.ExpandReplacement(match.RegexMatch, options, matchedText);
                string prefix = text.Substring(0, match.Start);
                string suffix = text.Substring(match.Start + match.Length);
                expanded = UiHelper.FormatText(expanded, false);
                newText = prefix + expanded + suffix;
                replacement = expanded;
                replacementEnd = expanded.Length - 1;
            }
            return newText;
        }


        /// <summary>
        /// Reads what is needed to find a grouped node again after CommitEdit. Nodes outside a
        /// group give an empty name and a null groupFirst, so ResolveNode keeps them as they are.
        /// </summary>
        private void ReadNodeInfo(XmlTreeNode node, out string name, out XmlTreeNode groupFirst, out bool isAttribute)
        {
            name = "";
            groupFirst = null;
            isAttribute = false;
            if (node != null && node.IsFirstChildOfGroup && node.Group != null)
            {
                name = node.Name;
                groupFirst = node.Group.Header;
                isAttribute = node.IsAttribute;
            }
        }

        /// <summary>
        /// Looks the node up again by name and attribute flag in its group, and falls back to the
        /// node passed in when no node is found there.
        /// </summary>
        private XmlTreeNode ResolveNode(XmlTreeNode node, string name, XmlTreeNode groupFirst, bool isAttribute)
        {
            if (groupFirst != null)
            {
                var resolved = groupFirst.Group.GetColumnNode(groupFirst.Group.IndexOf(name, isAttribute));
                if (resolved != null)
                {
                    return resolved;
                }
            }
            return node;
        }


        /// <summary>
        /// Finds the next match from startNode and startIndex, selects it and scrolls to it, and
        /// opens the cell editor with the match selected when editing in cells is on.
        /// screenPosition stays (-1, -1) when nothing is found. startNode is by ref because the
        /// commit can replace nodes.
        /// </summary>
        public Line SelectMatch(ref XmlTreeNode startNode, int startIndex, ControlFrame options, out Point screenPosition, bool showWaitCursor = true)
        {
            string editorText;
            var match = new Line(null);
            screenPosition = new Point(-1, -1);
            lastKey = Keys.None;
            var oldCursor = Cursors.Default;
            bool replaced = false;

            if (showWaitCursor)
            {
                oldCursor = UiHelper.SetCursor(Cursors.WaitCursor);
            }

            // nach einem Knoten hat man ein neues Suchergebnis
            if (CurrentMatch.Node == null || AnchorMatch.Node != startNode || Editor.Visible && (Editor.CharIndex2 != AnchorMatch.Start || Editor.GutterWidth != AnchorMatch.Length))
            {
                CurrentMatch.Node = startNode;
                CurrentMatch.Length = 0;
                if (Editor.Visible)
                {
                    CurrentMatch.Start = Editor.CharIndex2;
                }
                else
                {
                    CurrentMatch.Start = 0;
                }
            }

            if (Editor.Visible && (Editor.Tag as XmlTreeNode) == startNode)
            {
                editorText = Editor.PlainText;
                if (editorText.Length >= startIndex && IsMatchCandidate(startNode, options))
                {
                    // Replaces only when the editor still selects exactly the last result and
                    // MatchAt finds the same span at that place again. Text edited by hand
                    // since then is left alone.
                    if (options.IsReplace && Editor.CharIndex2 == AnchorMatch.Start && Editor.GutterWidth == AnchorMatch.Length && startNode == AnchorMatch.Node)
                    {
                        string originalText = editorText;
                        var anchorCheck = MatchAt(ref originalText, AnchorMatch.Start, options);
                        if (anchorCheck.Start == AnchorMatch.Start && anchorCheck.Length == AnchorMatch.Length)
                        {
                            var command = new EditOperation(this, options);
                            editorText = ReplaceInText(originalText, AnchorMatch, command, options, out int replacementEnd, out string replacement);
                            Editor.PlainText = editorText;
                            replaced = true;
                            // Resumes just past the inserted text, so the replacement itself
                            // cannot match again.
                            startIndex = AnchorMatch.Start + replacementEnd + 1;

                            if (CurrentMatch.Node == AnchorMatch.Node && AnchorMatch.Start < CurrentMatch.Start)
                            {
                                CurrentMatch.Start += replacementEnd - AnchorMatch.Length;
                            }
                        }
                    }

                    string searchText = editorText;
                    match = MatchAt(ref searchText, startIndex, options);
                    if (match.Start >= 0)
                    {
                        // Once the whole-document pass has begun (Length == -1), a match at or
                        // past the starting position in the starting node means the search has
                        // gone all the way round.
                        if (startNode == CurrentMatch.Node && CurrentMatch.Length == -1 && match.Start >= CurrentMatch.Start)
                        {
                            // Wiederholung nicht finden -> Suche ist zuende
                            if (showWaitCursor)
                            {
                                UiHelper.SetCursor(oldCursor);
                            }
                            return new Line(null);
                        }

                        match.Node = startNode;
                        match.Text = searchText;
                    }
                    else
                    {
                        if (startNode == CurrentMatch.Node && CurrentMatch.Length == -1)
                        {
                            // Wiederholung nicht finden -> Suche ist zuende
                            if (showWaitCursor)
                            {
                                UiHelper.SetCursor(oldCursor);
                            }
                            return new Line(null);
                        }

                        // With no match left in the editor text, the tree search below skips this
                        // node's own text.
                        startIndex = -1;
                    }
                }
            }

            // Any replacement has already happened above, so the later steps only search and
            // select.
            options.IsReplace = false;

            if (match.Node == null)
            {
                match = FindNext(startNode, startIndex, options, CurrentMatch, false);
                if (match.Node == CurrentMatch.Node && match.Start < 0)
                {
                    // Wiederholung nicht finden, hier ist die Suche out
                    match = new Line(null);
                }
                else if (match.Node == null)
                {
                    // suche überall
                    CurrentMatch.Length = -1;
                    match = FindNext(RootNode, 0, options, CurrentMatch, false);
                    if (match.Node == CurrentMatch.Node && match.Start < 0)
                    {
                        // Wiederholung nicht finden -> Suche out
                        match = new Line(null);
                    }
                }
            }

            // A replace made in the cell editor is written even when no hit follows it.
            if (match.Node == null && replaced)
            {
                CommitEdit(false);
            }

            var foundNode = match.Node;
            if (foundNode != null)
            {
                bool keepEditor = false;

                if (Editor.Visible)
                {
                    if ((Editor.Tag as XmlTreeNode) != foundNode)
                    {
                        XmlTreeNode editedNode = Editor.Tag as XmlTreeNode;
                        XmlTreeNode originBeforeCommit = DragOrigin;
                        XmlTreeNode matchGroupFirst = null;
                        XmlTreeNode currentGroupFirst = null;

                        string matchName = "";
                        string currentName = "";

                        bool matchIsAttribute = false;
                        bool currentIsAttribute = false;


                        // Name and group are taken before CommitEdit, because committing can
                        // replace grouped nodes. The references are then looked up again
                        // afterwards.
                        ReadNodeInfo(match.Node, out matchName, out matchGroupFirst, out matchIsAttribute);
                        ReadNodeInfo(CurrentMatch.Node, out currentName, out currentGroupFirst, out currentIsAttribute);

                        // Marks bulk runs (ReplaceAll or MarkAll) for the duration of the commit.
                        // It is cleared straight after.
                        isCommittingEdit = options.ReplaceAll || options.MarkAll;
                        CommitEdit(false);
                        isCommittingEdit = false;

                        match.Node = ResolveNode(match.Node, matchName, matchGroupFirst, matchIsAttribute);
                        CurrentMatch.Node = ResolveNode(CurrentMatch.Node, currentName, currentGroupFirst, currentIsAttribute);

                        // When the commit changed DragOrigin or touched a grouped source node,
                        // every held node reference is swapped for its current instance.
                        if (originBeforeCommit != DragOrigin || editedNode.IsInGroup && editedNode.SourceIndex >= 0)
                        {
                            foundNode = foundNode.ResolveCurrentNode();
                            match.Node = foundNode;
                            if (CurrentMatch.Node != null)
                            {
                                CurrentMatch.Node = CurrentMatch.Node.ResolveCurrentNode();
                            }
                            if (AnchorMatch.Node != null)
                            {
                                AnchorMatch.Node = AnchorMatch.Node.ResolveCurrentNode();
                            }
                            if (startNode != null)
                            {
                                startNode = startNode.ResolveCurrentNode();
                            }
                        }
                    }
                    else
                    {
                        // nichts machen, bei Wiederholung
                        keepEditor = true;
                    }
                }

                {
                    var withBlock6 = foundNode;

                    // Knoten auswählen
                    if (!withBlock6.IsLastInDocument)
                    {
                        withBlock6.ExpandAncestors();
                        RebuildGrid(false, true);
                        ShowCell(false);
                    }

                    // Als Endknoten sichtbar machen
                    if (!options.ReplaceAll && !options.MarkAll)
                    {
                        selection.ClearSelection(true);
                        selection.SelectRange(withBlock6.Row, withBlock6.Column, withBlock6.RowSpan, withBlock6.ColumnSpan);
                    }

                    // Statusanzeige Anfang
                    selection.SetCursor(withBlock6.Row, withBlock6.Column, withBlock6.RowSpan, withBlock6.ColumnSpan);
                    ScrollToCell(withBlock6.Row, withBlock6.Column, withBlock6.RowSpan, withBlock6.ColumnSpan);
                    // info f. Ausgabe wird gebraucht
                    RefreshCell();

                    if (CanCompare && IsTableCompare)
                    {
                        RevealNode(withBlock6, false);
                    }
                    if (Scheme.AllowEditing && withBlock6.IsEditable(withBlock6.Row, withBlock6.Column))
                    {
                        // When the match lies in the cell already being edited, the open editor is
                        // reused and only its selection moves.
                        if (!keepEditor)
                        {
                            pendingText = "";

                            // select the current cell
                            Grid.Refresh();
                            {
                                var withBlock7 = Grid;
                                CurrentCell = withBlock7.Rows[withBlock6.Row - RowOffset].Cells[withBlock6.Column];
                            }
                            isCommittingEdit = options.ReplaceAll || options.MarkAll;
                            AutoSizeColumn(withBlock6.Row, withBlock6.Column);
                            Grid.BeginEdit(false);
                            isCommittingEdit = false;
                        }

                        // select the filter text
                        if (match.Start < 0)
                        {
                            Editor.CharIndex2 = 0;
                        }
                        else
                        {
                            Editor.CharIndex2 = match.Start;
                        }
                        Editor.GutterWidth = match.Length;
                        {
                            var withBlock8 = Editor;
                            withBlock8.RefreshLayout();
                            withBlock8.Refresh();

                            screenPosition = withBlock8.PointToScreen(new Point(withBlock8.CaretX, withBlock8.CaretY));
                        }
                    }
                    else
                    {
                        {
                            var withBlock9 = GetCellRectangle(Grid, withBlock6.Column, withBlock6.Row, true);
                            screenPosition = Grid.PointToScreen(new Point(withBlock9.Left, withBlock9.Top));
                        }
                    }
                }
            }


            // Start-Cursor
            if (showWaitCursor)
            {
                UiHelper.SetCursor(oldCursor);
            }

            return match;
        }


        /// <summary>
        /// Gathers every match in startNode's subtree, and in its group when it leads one, in the
        /// same order FindMatch uses, but without wrap-around or excluded nodes. includeSelf adds
        /// the node's own matches first.
        /// </summary>
        public List<Line> CollectMatches(XmlTreeNode startNode, ControlFrame options, bool includeSelf)
        {
            var matches = new List<Line>();
            lastKey = Keys.None;
            CollectMatchesInto(startNode, options, ref matches, includeSelf);
            return matches;
        }

        private void CollectMatchesInto(XmlTreeNode node, ControlFrame options, ref List<Line> matches, bool includeSelf)
        {
            if (node == null)
            {
                return;
            }

            // zu erst den eigenen Node suchen wg. allen Treffern
            if (includeSelf)
            {
                AddMatchesAt(node, options, ref matches);
            }
            // dann den Ablauf
            if (node.IsInGroup && node.GroupIndex == 0 && node.Group != null)
            {
                foreach (var member in node.Group.Members)
                {
                    // The head itself was searched already, as includeSelf or as its parent's child.
                    if (member != node)
                    {
                        AddMatchesAt(member, options, ref matches);
                    }
                }
            }
            {
                {
                    if (node.IsFirstChildOfGroup && node.Parent == null)
                    {
                        var index = node.SourceIndex;
                        var group = node.Group;
                        if (index >= 0 && group != null)
                        {
                            while (index < group.Count)
                            {
                                index += 1;
                                if (index >= group.Count)
                                {
                                    {
                                        var firstNode = group.Members[0];
                                        node = firstNode;
                                    }

                                    break;
                                }

                                {
                                    var nextNode = group.GetColumnNode(index);
                                    node = nextNode;
                                }
                                AddMatchesAt(node, options, ref matches);
                            }
                        }
                    }
                    // first the child nodes ..
                    foreach (var child in node.ChildrenOrEmpty)
                    {
                        AddMatchesAt(child, options, ref matches);
                        // then collect the childs
                        CollectMatchesInto(child, options, ref matches, false);
                    }
                }
            }
        }

        /// <summary>
        /// Adds every match in one node by searching again from just past the previous match. It
        /// stops at the first null, non-matching or empty result, as an empty find text matches
        /// at every position without moving on.
        /// </summary>
        private void AddMatchesAt(XmlTreeNode node, ControlFrame options, ref List<Line> matches)
        {
            int position = 0;
            do
            {
                object found = FindMatchCore(node, position, options);
                position = -1;
                if (found != null)
                {
                    var match = (Line)found;
                    if (IsMatch(match) && match.Length > 0)
                    {
                        matches.Add(match);
                        position = match.Start + match.Length;
                    }
                }
            }
            while (position >= 0);
        }

        /// <summary>
        /// Finds the next match from startNode and startIndex among the nodes not yet in visited,
        /// going round the whole document once, and selects and shows it. The found node is added
        /// to visited, so a run of searches meets each node once. screenPosition is the top left
        /// of the found cell on the screen, (-1, -1) when nothing was found.
        /// </summary>
        public Line FindNext(XmlTreeNode startNode, int startIndex, ControlFrame options, ref List<XmlTreeNode> visited, out Point screenPosition)
        {
            screenPosition = new Point(-1, -1);
            Line match;
            // A new run goes round from its own start, not from where an earlier search began.
            if (visited.Count == 0)
            {
                CurrentMatch.Node = startNode;
                CurrentMatch.Start = 0;
                CurrentMatch.Length = 0;
            }
            if (options.SearchBackward)
            {
                match = FindPreviousMatch(startNode, startIndex, options, visited);
            }
            else
            {
                match = FindMatch(startNode, startIndex, options, CurrentMatch, false, visited);
                if (match.Node == null)
                {
                    CurrentMatch.Length = -1;
                    match = FindMatch(RootNode, 0, options, CurrentMatch, false, visited);
                }
            }
            if (match.Node == null || match.Start < 0)
            {
                return new Line(null);
            }
            visited.Add(match.Node);
            GoToNode(match.Node, false);
            Rectangle cell = GetCellRectangle(Grid, selection.CurrentColumn, selection.CurrentRow, true);
            screenPosition = Grid.PointToScreen(new Point(cell.Left, cell.Top));
            return match;
        }

        /// <summary>
        /// The last match not in visited that lies before startNode in document order (in
        /// startNode itself too when startIndex is not negative), going round to the end of the
        /// document once when there is none before it.
        /// </summary>
        private Line FindPreviousMatch(XmlTreeNode startNode, int startIndex, ControlFrame options, List<XmlTreeNode> visited)
        {
            var order = new Dictionary<XmlTreeNode, int>();
            for (XmlTreeNode node = RootNode; node != null; node = node.NextInDocumentOrder)
            {
                order[node] = order.Count;
            }
            int start;
            if (!order.TryGetValue(startNode, out start))
            {
                start = order.Count;
            }
            Line before = null;
            Line last = null;
            foreach (Line line in CollectMatches(RootNode, options, true))
            {
                int position;
                if (line.Node == null || visited.Contains(line.Node) || !order.TryGetValue(line.Node, out position))
                {
                    continue;
                }
                if (position < start || (position == start && startIndex >= 0))
                {
                    if (before == null || position >= order[before.Node])
                    {
                        before = line;
                    }
                }
                else if (last == null || position >= order[last.Node])
                {
                    last = line;
                }
            }
            return before ?? last ?? new Line(null);
        }

        /// <summary>
        /// Replaces every match of options in the document, or in the selection with InSelection.
        /// Returns the number of cells replaced, those left unchanged among them, which the caller
        /// takes off. failedCount counts the cells whose new text is no valid name or value for
        /// them, unchangedCount those the replacement left as they were.
        /// </summary>
        internal int ReplaceAll(ControlFrame options, out int failedCount, out int unchangedCount)
        {
            List<Line> matches = CollectMatches(RootNode, options, true);
            int firstLine, lastLine;
            return ReplaceMatches(matches, options, out failedCount, out unchangedCount, out firstLine, out lastLine) + unchangedCount;
        }

        /// <summary>
        /// Replaces the given matches, each in its own cell. firstLine and lastLine are the indices
        /// in lines of the first and the last match whose cell changed, -1 when none did.
        /// </summary>
        internal int ReplaceInLines(List<Line> lines, ControlFrame options, out int firstLine, out int lastLine)
        {
            int failedCount, unchangedCount;
            return ReplaceMatches(lines, options, out failedCount, out unchangedCount, out firstLine, out lastLine);
        }

        /// <summary>
        /// The matches of one cell are replaced from the last to the first, so the positions of
        /// the earlier ones stay valid, and the cell then takes the new text as RenameNode gives
        /// it. Returns the number of cells changed.
        /// </summary>
        private int ReplaceMatches(List<Line> lines, ControlFrame options, out int failedCount, out int unchangedCount, out int firstLine, out int lastLine)
        {
            failedCount = 0;
            unchangedCount = 0;
            firstLine = -1;
            lastLine = -1;
            int replacedCount = 0;
            var command = new EditOperation(this, options);
            var done = new HashSet<XmlTreeNode>();
            for (int index = 0; index < lines.Count; index++)
            {
                XmlTreeNode node = lines[index].Node;
                if (node == null || done.Contains(node))
                {
                    continue;
                }
                done.Add(node);
                List<Line> nodeMatches = lines.Where(line => line.Node == node && line.Start >= 0).OrderByDescending(line => line.Start).ToList();
                string text = node.Name;
                foreach (Line match in nodeMatches)
                {
                    int replacementEnd;
                    string replacement;
                    text = ReplaceInText(text, match, command, options, out replacementEnd, out replacement);
                }
                if (text == node.Name)
                {
                    unchangedCount++;
                }
                else if (!CanRenameNode(node, text))
                {
                    failedCount++;
                }
                else
                {
                    RenameNode(node, text);
                    replacedCount++;
                    if (firstLine < 0)
                    {
                        firstLine = index;
                    }
                    lastLine = lines.FindLastIndex(line => line.Node == node);
                }
            }
            if (replacedCount > 0)
            {
                IsModified = true;
                ReplaceRootNode(RootNode, false);
            }
            return replacedCount;
        }

        /// <summary>
        /// Applies the operation options.Mode names to each element or attribute that matches
        /// options, a match in a value standing for the node that holds it: 1 deletes it; 2 and 6
        /// put a new attribute (NameText, ValueText) before or after a matched attribute, 3 and 7
        /// a new element before or after a matched element; 4 and 8 make the attribute the first
        /// or last of a matched element, 5 and 9 the element its first or last child; 10 puts the
        /// XML in text in place of a matched element. A node the operation does not suit is
        /// counted in skippedCount, one where it fails in failedCount. Returns the number of nodes
        /// changed, those skipped added, which the caller takes off; the tree is then built again
        /// from the document.
        /// </summary>
        internal int ApplyModifications(ControlFrame options, ref string text, out int failedCount, out int skippedCount)
        {
            failedCount = 0;
            skippedCount = 0;
            int modified = 0;
            int mode = options.Mode;
            System.Xml.XmlDocument document = Document;
            System.Xml.XmlNode pastedRoot = null;
            if (UiHelper.IsModeOfKind(mode, 4))
            {
                PreservingXmlDocument source = new PreservingXmlDocument();
                source.PreserveWhitespace = true;
                source.XmlResolver = null;
                if (TryLoadXml(ref source, "<root>" + text + "</root>", Changes) != null)
                {
                    return 0;
                }
                pastedRoot = source.DocumentElement;
            }
            var nodes = new List<XmlTreeNode>();
            foreach (Line match in CollectMatches(RootNode, options, true))
            {
                XmlTreeNode node = match.Node;
                while (node != null && node.IsTextNode)
                {
                    node = node.Parent;
                }
                if (node != null && !nodes.Contains(node))
                {
                    nodes.Add(node);
                }
            }
            foreach (XmlTreeNode node in nodes)
            {
                bool isAttribute = node.IsAttribute;
                System.Xml.XmlElement owner = node.XmlNode as System.Xml.XmlElement;
                if (owner == null || node.Parent == null || node.Parent == RootNode)
                {
                    skippedCount++;
                    continue;
                }
                try
                {
                    switch (mode)
                    {
                        case 1:
                            if (isAttribute)
                            {
                                owner.RemoveAttribute(node.Name);
                            }
                            else
                            {
                                System.Xml.XmlNode previous = owner.PreviousSibling;
                                if (UiHelper.IsWhitespace(previous))
                                {
                                    owner.ParentNode.RemoveChild(previous);
                                }
                                owner.ParentNode.RemoveChild(owner);
                            }
                            break;
                        case 2:
                        case 6:
                        case 4:
                        case 8:
                            // An attribute goes beside a matched attribute, or into a matched
                            // element.
                            if (isAttribute != (mode == 2 || mode == 6))
                            {
                                skippedCount++;
                                continue;
                            }
                            System.Xml.XmlAttribute attribute = document.CreateAttribute(options.NameText);
                            attribute.Value = options.ValueText;
                            System.Xml.XmlAttribute existing = owner.Attributes[isAttribute ? node.Name : options.NameText];
                            if (mode == 2)
                            {
                                owner.Attributes.InsertBefore(attribute, existing);
                            }
                            else if (mode == 6)
                            {
                                owner.Attributes.InsertAfter(attribute, existing);
                            }
                            else if (mode == 4)
                            {
                                owner.Attributes.Prepend(attribute);
                            }
                            else
                            {
                                owner.Attributes.Append(attribute);
                            }
                            break;
                        case 3:
                        case 7:
                        case 5:
                        case 9:
                        case 10:
                            if (isAttribute)
                            {
                                skippedCount++;
                                continue;
                            }
                            if (mode == 10)
                            {
                                foreach (System.Xml.XmlNode child in pastedRoot.ChildNodes)
                                {
                                    owner.ParentNode.InsertBefore(document.ImportNode(child, true), owner);
                                }
                                owner.ParentNode.RemoveChild(owner);
                                break;
                            }
                            System.Xml.XmlElement element = document.CreateElement(options.NameText, owner.NamespaceURI);
                            if (options.ValueText.Length > 0)
                            {
                                element.InnerText = options.ValueText;
                            }
                            if (mode == 3)
                            {
                                owner.ParentNode.InsertBefore(element, owner);
                            }
                            else if (mode == 7)
                            {
                                owner.ParentNode.InsertAfter(element, owner);
                            }
                            else if (mode == 5)
                            {
                                owner.PrependChild(element);
                            }
                            else
                            {
                                owner.AppendChild(element);
                            }
                            break;
                        default:
                            skippedCount++;
                            continue;
                    }
                    modified++;
                }
                catch (System.Xml.XmlException)
                {
                    failedCount++;
                }
                catch (ArgumentException)
                {
                    failedCount++;
                }
            }
            if (modified > 0)
            {
                UpdateDocument();
                ReplaceRootNode(RootNode, false);
                IsModified = true;
            }
            return modified + skippedCount;
        }

        /// <summary>
        /// Selects the cell that shows node and scrolls it into view, unfolding what hides it: a
        /// row of a table is selected as its line of the table. rebuild asks for the grid to be
        /// built again even when nothing had to be unfolded.
        /// </summary>
        internal void GoToNode(XmlTreeNode node, bool rebuild)
        {
            // Revealing changes the layout, so the grid is rebuilt before rows and columns are read
            // below.
            if (!node.IsLastInDocument)
            {
                node.ExpandAncestors();
                rebuild = true;
            }
            // A row of a folded table counts as shown, as its table is, but has no line to select
            // until the table is unfolded.
            if (node.IsInGroup && node.Group.Header.ExpandAncestors() != null)
            {
                rebuild = true;
            }
            if (rebuild)
            {
                RebuildGrid(false, true);
                ShowCell(false);
            }
            // A table row stands in the grid only as a line of its table, found through the
            // table's layout as when a line is picked there: the line's cells are selected, the
            // cursor on its first.
            TextLayout table = node.IsInGroup ? node.Group.Header.LayoutSource : null;
            if (table == null)
            {
                // A node without a cell of its own, such as an element shown as a cell of a table,
                // is selected by the cell that shows it.
                node = node.FindMatchingNode(true);
            }
            int row = table == null ? node.Row : node.Group.Header.Row + 2 + table.GetTop(node.GroupIndex);
            int column = table == null ? node.Column : node.Group.Header.Column + 1;
            int rowSpan = table == null ? node.RowSpan : table.LineHeights[node.GroupIndex] - 1;
            int columnSpan = table == null ? node.ColumnSpan : table.ColumnCount - 1;

            // Selection, cursor and scroll all use the area found after any rebuild, so they match
            // the current layout.
            GridModel grid = Info;
            grid.ClearSelection(true);
            grid.SelectRange(row, column,
                rowSpan, columnSpan);

            grid.SetCursor(row, column, rowSpan, columnSpan);
            ScrollToCell(row, column,
                rowSpan, columnSpan, true, true);
            ShowCell(false, false);
        }

        /// <summary>
        /// A hidden group member with no grid row cannot be shown, so the node is replaced by its
        /// group's first node.
        /// </summary>
        public void MoveToParentIfHidden(ref XmlTreeNode node)
        {
            if (node != null && node.Row < 0 && node.IsInGroup && node.Group != null)
            {
                node = node.Group.Header;
            }
        }


    }
}
