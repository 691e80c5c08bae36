/*
 * Compares two editors' contents and draws the result in a panel between them. Each side is copied
 * from a snapshot table into work buffers. Per-line keys are hashed, sorted and linked, and a
 * SubsequenceFinder then builds a common subsequence. This can run in two directions at once on a
 * helper thread, and the longer result wins. The chosen alignment is a pair of ascending arrays of
 * matched positions. Navigation, line mapping, scrollbar flags, hunk ranges and connector painting
 * are all read from those arrays. The Busy, Refreshing and Worker properties coordinate a running
 * computation with a new request, which must wait for it or cancel it.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Management;
namespace XmlEditor
{
    public class DiffView
    {
        private TextEditor.EditorBox leftEditor = null;
        private TextEditor.EditorBox rightEditor = null;
        private Panel viewPanel = null;
        /// <summary>
        /// Inputs to the comparison. ComputeAlignment copies them into leftBuffers[0] and
        /// rightBuffers[0] (and the [1] slots) before any work starts, so the snapshots themselves
        /// are never reordered.
        /// </summary>
        private SequenceTable leftSnapshot = null;
        private SequenceTable rightSnapshot = null;
        /// <summary>
        /// Slot 0 holds the forward direction and slot 1 the reversed direction when both
        /// directions run. PrepareHashes may exchange the two sides of a slot, and
        /// FinishSubsequence exchanges them back.
        /// </summary>
        private SequenceTable[] leftBuffers = new SequenceTable[] { null, null };
        private SequenceTable[] rightBuffers = new SequenceTable[] { null, null };
        /// <summary>
        /// One finder per direction slot. After ComputeAlignment, alignment points to one of them.
        /// </summary>
        private SubsequenceFinder[] finders = new SubsequenceFinder[] { null, null };
        /// <summary>
        /// True while the buffers of a slot are held in exchanged order, between PrepareHashes and
        /// FinishSubsequence. FindIndentMatch reads it to pick the buffer that belongs to a given
        /// editor.
        /// </summary>
        private bool[] swapped = new bool[] { false, false };
        private SubsequenceFinder alignment = null;
        /// <summary>
        /// When set, only this thread may run ComputeAlignment; calls from other threads return
        /// false.
        /// </summary>
        private Thread worker = null;
        /// <summary>
        /// Set while a computation runs; the setter also updates the compare icon on the UI thread.
        /// </summary>
        private bool refreshing = false;
        /// <summary>
        /// Doubles as a cancel request. A new computation sets it, the running one checks it
        /// between stages and clears it when it stops.
        /// </summary>
        private bool busy = false;
        private bool paused = false;
        private bool active = false;
        /// <summary>
        /// Per-slot work arrays built by PrepareHashes: source keys, target keys sorted ascending,
        /// the target line starts reordered with them, and at the first position of each run of
        /// equal keys, the run's length.
        /// </summary>
        private ulong[][] leftHashes = new ulong[][] { null, null };
        private ulong[][] rightHashes = new ulong[][] { null, null };
        private int[][] rightLineIndices = new int[][] { null, null };
        private int[][] runLengths = new int[][] { null, null };
        /// <summary>
        /// Line pair chosen by SetCursorLines or TrySelectHunk. Both must be non-negative before
        /// hunk ranges can be computed.
        /// </summary>
        private int leftCursorLine = -1;
        private int rightCursorLine = -1;
        public DiffView Partner = null;
        /// <summary>
        /// Per-line scrollbar marker flags, rebuilt by RebuildLineFlags: 1 marks lines changed on
        /// both sides, 2 marks lines present only on this side, 4 marks where the other side has
        /// lines this side lacks.
        /// </summary>
        private byte[] leftFlags = new byte[] { };
        /// <summary>
        /// Last seen scrollbar height and maximum. They start at -1 so the first GetLineFlags call
        /// reports a change.
        /// </summary>
        private int leftBarHeight = -1;
        private int leftBarMaximum = -1;
        private byte[] rightFlags = new byte[] { };
        private int rightBarHeight = -1;
        private int rightBarMaximum = -1;

        /// <summary>
        /// Cache that hands out sub-views for a matched line pair. Sub-views built by the third
        /// constructor share it with their source.
        /// </summary>
        public AlignmentCache Factory = null;
        /// <summary>
        /// Puts every field into its empty state. The other constructors chain to it before filling
        /// in editors and snapshots.
        /// </summary>
        public DiffView()
        {
            leftEditor = null;
            rightEditor = null;
            viewPanel = null;
            leftSnapshot = null;
            rightSnapshot = null;
            alignment = null;
            leftBuffers = new SequenceTable[] { null, null };
            rightBuffers = new SequenceTable[] { null, null };
            finders = new SubsequenceFinder[] { null, null };
            leftHashes = new ulong[][] { null, null };
            rightHashes = new ulong[][] { null, null };
            rightLineIndices = new int[][] { null, null };
            runLengths = new int[][] { null, null };
            swapped = new bool[] { false, false };
            Factory = null;
            leftCursorLine = -1;
            rightCursorLine = -1;
            Partner = null;
            refreshing = false;
            busy = false;
            worker = null;
            paused = false;
            active = false;
            leftFlags = new byte[] { };
            rightFlags = new byte[] { };
            leftBarHeight = -1;
            leftBarMaximum = -1;
            rightBarHeight = -1;
            rightBarMaximum = -1;
        }
        /// <summary>
        /// With empty set, both sides start as empty tables; otherwise each side takes its editor's
        /// ActiveLine table. A new AlignmentCache is created that refers back to this view.
        /// </summary>
        public DiffView(TextEditor.EditorBox left, TextEditor.EditorBox right, Panel panel, bool empty) : this()
        {
            leftEditor = left;
            rightEditor = right;
            viewPanel = panel;
            if (empty)
            {
                LeftSnapshot = new SequenceTable();
                RightSnapshot = new SequenceTable();
            }
            else
            {
                LeftSnapshot = left.ActiveLine;
                RightSnapshot = right.ActiveLine;
            }
            Factory = new AlignmentCache(this);
        }
        /// <summary>
        /// Builds a view over a slice of another view's work buffer in slot index, starting at
        /// leftStart/rightStart for the given counts. It shares that view's editors and cache, but
        /// has no panel and does not register itself as engine.
        /// </summary>
        public DiffView(DiffView source, int index, int leftStart, int leftCount, int rightStart, int rightCount) : this()
        {
            LeftSnapshot = new SequenceTable(source.leftBuffers[index], leftStart, leftCount);
            RightSnapshot = new SequenceTable(source.rightBuffers[index], rightStart, rightCount);
            leftEditor = source.leftEditor; rightEditor = source.rightEditor;
            Factory = source.Factory;
        }
        /// <summary>
        /// Clears the editors' Engine reference only if it still points at this instance, so a
        /// newer view already installed on an editor is left alone.
        /// </summary>
        ~DiffView()
        {
            Partner = null;
            if (leftEditor != null && leftEditor.Engine == this)
            {
                leftEditor.Engine = null;
            }
            if (rightEditor != null && rightEditor.Engine == this)
            {
                rightEditor.Engine = null;
            }
            Factory = null;
            leftEditor = null;
            rightEditor = null;
            viewPanel = null;
            leftSnapshot = null;
            rightSnapshot = null;
            leftBuffers[0] = null;
            leftBuffers[1] = null;
            rightBuffers[0] = null;
            rightBuffers[1] = null;
            leftHashes[0] = null;
            leftHashes[1] = null;
            rightHashes[0] = null;
            rightHashes[1] = null;
            rightLineIndices[0] = null;
            rightLineIndices[1] = null;
            runLengths[0] = null;
            runLengths[1] = null;
            swapped = null;
            finders = null;
            alignment = null;
            worker = null;
        }

        public bool Active
        {
            set { active = value; }
            get { return active; }
        }
        /// <summary>
        /// Compare style comes from the left editor's context, then from the right editor's
        /// context, and is a default DiagramStyle when neither editor exists.
        /// </summary>
        public DiagramStyle Options
        {
            get
            {
                DiagramStyle style = new DiagramStyle();
                if (leftEditor != null)
                {
                    style = leftEditor.Context.CompareStyle;
                }
                else if (rightEditor != null)
                {
                    style = rightEditor.Context.CompareStyle;
                }

                return style;
            }
        }
        /// <summary>
        /// One space per effective tab width of the left editor, or a single space without one.
        /// GetIndent uses it to expand tabs before counting indentation.
        /// </summary>
        public string LeftIndent
        {
            get
            {
                if (leftEditor != null)
                {
                    return new string(' ', leftEditor.EffectiveTabWidth);
                }
                return " ";
            }
        }
        public string RightIndent
        {
            get
            {
                if (rightEditor != null)
                {
                    return new string(' ', rightEditor.EffectiveTabWidth);
                }
                return " ";
            }
        }
        /// <summary>
        /// Installs this view as engine on both editors, but only when both exist; the slice
        /// constructor never calls it.
        /// </summary>
        public void Initialize()
        { 
            if (leftEditor != null && rightEditor != null)
            { 
                leftEditor.Engine = this; 
                rightEditor.Engine = this; 
            }
        }
        /// <summary>
        /// The icon update is posted with BeginInvoke, so it runs later on the panel's UI thread
        /// and the setter does not wait for it. The field itself changes at once.
        /// </summary>
        public bool Refreshing {
            set
            {
                refreshing = value;
                if (leftEditor != null)
                {
                    leftEditor.Context.SplitPanel.BeginInvoke(new Action(() =>
                    {
                        leftEditor.Context.SplitPanel.SetCompareIcon(value);
                        leftEditor.Context.SplitPanel.TabsPanel.Refresh();
                    }));
                }
            }
            get { return refreshing; }
        }
        public bool Busy
        {
            set { busy = value; }
            get { return busy; }
        }
        public Thread Worker
        {
            set { worker = value; }
            get { return worker; }
        }

        /// <summary>
        /// Reports whether the buffers of a slot are currently exchanged; FinishSubsequence resets
        /// it to false once results are swapped back.
        /// </summary>
        public bool IsSwapped(int index)
        {
            return swapped[index];
        }
        public bool Paused
        {
            set { paused = value; }
            get { return paused; }
        }

        public SequenceTable LeftSnapshot
        {
            set { leftSnapshot = value; }
            get { return leftSnapshot; }
        }
        /// <summary>
        /// Forward-direction work buffer, valid only after ComputeAlignment has copied the
        /// snapshot.
        /// </summary>
        public SequenceTable LeftBuffer
        {
            get
            {
                return leftBuffers[0];
            }
        }
        public int LeftLineCount
        {
            get
            {
                if (LeftSnapshot != null)
                {
                    return LeftSnapshot.Length;
                }
                return 0;
            }
        }
        public SequenceTable RightSnapshot
        {
            set { rightSnapshot = value; }
            get { return rightSnapshot; }
        }
        public SequenceTable RightBuffer
        {
            get
            {
                return rightBuffers[0];
            }
        }
        public int RightLineCount
        {
            get
            {
                if (RightSnapshot != null)
                {
                    return RightSnapshot.Length;
                }
                return 0;
            }
        }
        public SubsequenceFinder CurrentAlignment
        {
            get { return alignment; }
        }
        /// <summary>
        /// Read straight from the alignment, so it fails when no alignment has been computed;
        /// GetMatchedLines is the variant that returns null in that case.
        /// </summary>
        public int[] LeftMatchedLines
        {
            get {
                return alignment.ResultIndex;
            }
        }
        public int[] RightMatchedLines
        {
            get
            {
                return alignment.ResultValue;
            }
        }
        public int LeftCursorLine
        {
            set { leftCursorLine = value; }
            get { return leftCursorLine; }
        }
        public int RightCursorLine
        {
            set { rightCursorLine = value; }
            get { return rightCursorLine; }
        }
        public TextEditor.EditorBox LeftEditor
        {
            get { return leftEditor; }
        }
        public TextEditor.EditorBox RightEditor
        {
            get { return rightEditor; }
        }
        /// <summary>
        /// The left editor's third ancestor is taken as its tab page. When the split panel reports
        /// that page as the right page, the right editor is the visible one. HiddenEditor returns
        /// the opposite choice.
        /// </summary>
        public TextEditor.EditorBox VisibleEditor
        {
            get {
                TabPage page = leftEditor.Parent.Parent.Parent as TabPage;
                if (leftEditor.Context.SplitPanel.IsRightPage(page))
                {
                    return rightEditor;
                }
                return leftEditor;
            }
        }
        public TextEditor.EditorBox HiddenEditor
        {
            get {
                TabPage page = leftEditor.Parent.Parent.Parent as TabPage;
                if (leftEditor.Context.SplitPanel.IsRightPage(page))
                {
                    return leftEditor;
                }
                return rightEditor;
            }
        }
        public Panel ViewPanel
        {
            get { return viewPanel; }
        }
        /// <summary>
        /// Returns null for an editor that belongs to neither side.
        /// </summary>
        public TextEditor.EditorBox GetOtherEditor(TextEditor.EditorBox editor)
        {
            if (editor == leftEditor) { return rightEditor; }
            if (editor == rightEditor) { return leftEditor; }
            return null;
        }
        /// <summary>
        /// Matched positions on the editor's own side; the arrays are ascending, which the binary
        /// searches in the navigation methods rely on.
        /// </summary>
        public int[] GetMatchedLines(TextEditor.EditorBox editor)
        {
            if (alignment == null) { return null; }
            if (editor == leftEditor) { return alignment.ResultIndex; }
            if (editor == rightEditor) { return alignment.ResultValue; }
            return null;
        }
        /// <summary>
        /// Matched positions on the other side, index-aligned with GetMatchedLines, so entry i of
        /// both arrays is one matched pair.
        /// </summary>
        public int[] GetOppositeLines(TextEditor.EditorBox editor)
        {
            if (alignment == null) { return null; }
            if (editor == leftEditor) { return alignment.ResultValue; }
            if (editor == rightEditor) { return alignment.ResultIndex; }
            return null;
        }
        /// <summary>
        /// Returns the ByteLength of the editor opposite the given one. It returns 0 for null, for
        /// an unknown editor or when the other side is missing, and callers use it as the upper
        /// bound on the opposite side.
        /// </summary>
        public long GetLineCount(TextEditor.EditorBox editor)
        {
            if (editor != null)
            {
                if (editor == leftEditor && rightEditor != null)
                {
                    return rightEditor.ByteLength;
                }
                else if (editor == rightEditor && leftEditor != null)
                {
                    return leftEditor.ByteLength;
                }
            }
            return 0;
        }
        /// <summary>
        /// changed becomes true when either scrollbar height or maximum differs from the last call.
        /// Callers can then redraw the markers even if the flags themselves are the same array.
        /// </summary>
        public byte[] GetLineFlags(TextEditor.EditorBox editor, out bool changed)
        {
            changed = false;
            if (alignment == null) { return null; }
            if (editor == leftEditor)
            {
                if (leftBarHeight != leftEditor.VerticalBar.Height)
                {
                    leftBarHeight = leftEditor.VerticalBar.Height;
                    changed = true;
                }
                if (leftBarMaximum != leftEditor.VerticalBar.Maximum)
                {
                    leftBarMaximum = leftEditor.VerticalBar.Maximum;
                    changed = true;
                }
                return leftFlags;
            }
            else if (editor == rightEditor)
            {
                if (rightBarHeight != rightEditor.VerticalBar.Height)
                {
                    rightBarHeight = rightEditor.VerticalBar.Height;
                    changed = true;
                }
                if (rightBarMaximum != rightEditor.VerticalBar.Maximum)
                {
                    rightBarMaximum = rightEditor.VerticalBar.Maximum;
                    changed = true;
                }
                return rightFlags;
            }
            return null;
        }

        public int FindPreviousHunk(TextEditor.EditorBox editor, int line)
        {
            var matched = GetMatchedLines(editor);
            var opposite = GetOppositeLines(editor);
            if (matched == null || opposite == null) { return -1; }
            bool exact = false;
            int count = matched.Length;
            // A negative result is the bitwise complement of the insertion point; subtracting one
            // gives the last entry below the line.
            int index = Array.BinarySearch(matched, line);
            if (index < 0)
            {
                index = ~index - 1;
                // A line more than one past the final match sits in the trailing unmatched block,
                // whose anchor is the last entry.
                if (index == count - 1 && line > matched[count - 1] + 1)
                {
                    return (count == 1) ? -1 : count - 1;
                }
            }
            else
            {
                exact = true;
            }
            // expected tracks the value the previous entry must have for the run of matches to
            // stay contiguous on this side.
            int expected = matched[index] - 1, previous;
            for (var i = index; i > 0; i--)
            {
                previous = matched[i - 1];
                if (expected != previous)
                {
                    return i - 1;
                }
                // A gap only on the opposite side also ends the run. When the search hit the line
                // exactly, the gap right at the start index is skipped, so a hunk ending at the
                // cursor is passed over and the one before it is found.
                if (opposite[i] - 1 != opposite[i - 1])
                {
                    if (i != index || !exact)
                    {
                        return i - 1;
                    }
                }
                expected = previous - 1;
            }
            // No earlier gap exists. A line past the last match still counts as after the trailing
            // hunk.
            if (line > matched[count - 1])
            {
                return count - 1;
            }
            return -1;
        }
        /// <summary>
        /// Walks forward from the line's entry to the first break in contiguity on either side and
        /// returns that entry's index. Returns -1 when there is no later hunk and -2 when there is
        /// no alignment.
        /// </summary>
        public int FindNextHunk(TextEditor.EditorBox editor, int line)
        {
            var matched = GetMatchedLines(editor);
            var opposite = GetOppositeLines(editor);
            if (matched == null || opposite == null) { return -2; }
            int count = matched.Length;
            int index = Array.BinarySearch(matched, line);
            if (index < 0)
            {
                index = ~index;
            }
            if (index < count)
            {
                int expected = matched[index] + 1, next, i;
                // The loop stops one short of the end because each step compares entry i with
                // entry i+1.
                for (i = index; i < count - 1; i++)
                {
                    next = matched[i + 1];
                    if (expected != next)
                    {
                        return i;
                    }
                    if (opposite[i] + 1 != opposite[i + 1])
                    {
                        return i;
                    }
                    expected = next + 1;
                }
                // After the last match, unmatched lines may remain on either side, which makes the
                // final entry the anchor of a trailing hunk.
                var thisTable = editor == leftEditor ? LeftSnapshot : RightSnapshot;
                var otherTable = editor == leftEditor ? RightSnapshot : LeftSnapshot;
                if (matched[count - 1] < thisTable.Length
                    || opposite[count - 1] < otherTable.Length)
                {
                    return count - 1;
                }
            }
            return -1;
        }
        /// <summary>
        /// Like FindNextHunk, but when no line-level hunk remains and the two tables carry
        /// different labels, it also reports the region of Depth length starting at each table's
        /// EndOffset as the ranges to show.
        /// </summary>
        public int FindNextHunk(TextEditor.EditorBox editor, int line, out DiffRange thisRange, out DiffRange otherRange)
        {
            thisRange = null;
            otherRange = null;

            int dstLine = FindNextHunk(editor, line);
            if (dstLine == -1)
            {
                var thisTable = editor == leftEditor ? LeftSnapshot : RightSnapshot;
                var otherTable = editor == leftEditor ? RightSnapshot : LeftSnapshot;

                // Only positions before this table's EndOffset get the trailing ranges; both
                // tables must exist.
                if (thisTable != null && otherTable != null && line < thisTable.EndOffset)
                {
                    if (thisTable.Label != otherTable.Label)
                    {
                        thisRange = new DiffRange();
                        thisRange.Start = thisTable.EndOffset;
                        thisRange.End = thisTable.EndOffset + thisTable.Depth;
                        thisRange.Length = thisTable.Depth;

                        otherRange = new DiffRange();
                        otherRange.Start = otherTable.EndOffset;
                        otherRange.End = otherTable.EndOffset + otherTable.Depth;
                        otherRange.Length = otherTable.Depth;
                    }
                }
            }
            return dstLine;
        }
        public int MapLine(TextEditor.EditorBox editor, int line)
        {
            var matched = GetMatchedLines(editor);
            var opposite = GetOppositeLines(editor);
            if (matched == null || opposite == null) { return -1; }
            int index = Array.BinarySearch(matched, line);
            if (index >= 0)
            {
                return opposite[index];
            }
            // Anchor is the last matched entry before the line.
            index = ~index - 1;
            int distance = line - matched[index];
            int start = opposite[index];
            // After the last match, the bound is the other side's line count plus one, acting as a
            // virtual match past its end.
            int end = ((index + 1) < opposite.Length) ? opposite[index + 1] : (int)GetLineCount(editor) + 1;
            if (end - start > distance)
            {
                return start + distance;
            }
            else if (distance > 1)
            {
                // Lines beyond the room in the other side's gap clamp to its last line before the
                // next match.
                return end - 1;
            }
            // Distance 1 with no room left on the other side maps back to the anchor itself.
            return opposite[index];
        }
        /// <summary>
        /// Same positional mapping as MapLine, but returns -1 when the line is matched or when the
        /// other side's gap has no line at that distance. Only a line facing an unmatched
        /// counterpart gets a result.
        /// </summary>
        public int FindUnmatchedLine(TextEditor.EditorBox editor, int line)
        {
            var matched = GetMatchedLines(editor);
            var opposite = GetOppositeLines(editor);
            if (matched == null || opposite == null) { return -1; }
            int index = Array.BinarySearch(matched, line);
            if (index >= 0)
            {
                return -1;
            }
            index = ~index - 1;
            int distance = line - matched[index];
            int start = opposite[index];
            int end = ((index + 1) < opposite.Length) ? opposite[index + 1] : (int)GetLineCount(editor) + 1;
            if (end - start > distance)
            {
                return start + distance;
            }
            return -1;
        }
        /// <summary>
        /// Decides whether the source and target editors' current positions sit inside the same
        /// hunk of the sub-view for their line pair. With fill set, it returns that hunk's ranges
        /// with character indices. The +1 and -1 around FindUnmatchedLine convert between the
        /// editors' 0-based lines and the alignment's 1-based positions.
        /// </summary>
        public bool TryMatchBlocks(TextEditor.EditorBox source, TextEditor.EditorBox target, bool fill,
            out DiffRange sourceRange, out DiffRange targetRange)
        {
            // AnchorIndex plus the in-view index gives the absolute line number.
            int sourceLine = source.AnchorIndex + source.CurrentLineIndex;
            int targetLine = target.AnchorIndex + target.CurrentLineIndex;
            int matchLine = FindUnmatchedLine(source, sourceLine + 1) - 1;
            sourceRange = null;
            targetRange = null;

            // The target's current line must be exactly the counterpart found for the source line,
            // otherwise the carets are not on a comparable pair.
            if (targetLine != matchLine) { return false; }
            if (matchLine >= 0)
            {
                // A current index outside the visible range makes the editor recompute its scroll
                // position before measurements are taken.
                if (source.CurrentLineIndex < 0 || source.CurrentLineIndex >= source.LineCount) 
                {
                    source.UpdateScrollPosition();
                }
                if (target.CurrentLineIndex < 0 || target.CurrentLineIndex >= target.LineCount) 
                {
                    target.UpdateScrollPosition();
                }

                // Each caret's position is expressed as a single offset that is compared against
                // the sub-view tables' offsets.
                int sourceOffset = source.LineHeight + source.MeasuredWidth;
                int targetOffset = target.LineHeight + target.MeasuredWidth;

                // The sub-view compares the two lines entry by entry; its matched arrays are
                // searched below instead of this view's line-level arrays.
                DiffView view = GetOrCreateView(source, sourceLine, matchLine);
                if (view != null)
                {
                    var sourceTable = source == view.RightEditor ? view.RightSnapshot : view.LeftSnapshot;
                    var targetTable = target == view.RightEditor ? view.RightSnapshot : view.LeftSnapshot;
                    int[] hunkLines = source == view.RightEditor ? view.RightMatchedLines : view.LeftMatchedLines;
                    {
                        // A caret before the first entry of either table lies outside the compared
                        // content.
                        int first = sourceTable.Origin;
                        if (sourceTable.Offsets.Count > 0)
                        {
                            first += sourceTable.Offsets[0];
                        }
                        if (sourceOffset < first)
                        {
                            return false;
                        }
                    }
                    {
                        int first = targetTable.Origin;
                        if (targetTable.Offsets.Count > 0)
                        {
                            first += targetTable.Offsets[0];
                        }
                        if (targetOffset < first)
                        {
                            return false;
                        }
                    }

                    // The entry holding the offset is found, then incremented to match the 1-based
                    // numbering of the matched arrays.
                    int position = sourceTable.Offsets.BinarySearch(sourceOffset);
                    if (position < 0) { position = ~position - 1; }
                    position++;
                    DiffRange sourceHunk = null, targetHunk = null;

                    // An exact hit means the position is itself a matched entry. The hunk before
                    // it is computed from the target's point of view, so the out parameters are
                    // passed in reverse order to land in the right variables.
                    int hunk = Array.BinarySearch(hunkLines, position);
                    if (hunk >= 0)
                    {
                        view.ComputeHunkRanges(target, hunk - 1, view, false, out targetHunk, out sourceHunk);
                    }
                    else
                    {
                        // The insertion point is clamped to the last entry. A larger entry means
                        // the position lies in the gap before it, and a last entry below the table
                        // length leaves a trailing gap.
                        hunk = Math.Min(~hunk, hunkLines.Length - 1);
                        if (hunkLines[hunk] > position)
                        {
                            view.ComputeHunkRanges(source, hunk - 1, view, false, out sourceHunk, out targetHunk);
                        }
                        else if (hunk >= 0 && ((hunkLines.Length - 1) == hunk) && hunkLines[hunk] < sourceTable.Length)
                        {
                            view.ComputeHunkRanges(source, hunk, view, false, out sourceHunk, out targetHunk);
                        }
                    }
                    // A hunk with nothing on either side is not a block that can be matched.
                    if (sourceHunk != null && targetHunk != null)
                    {
                        if (sourceHunk.Length == 0 && targetHunk.Length == 0)
                        {
                            return false;
                        }
                        // In offset mode the check is by position: each offset must fall inside
                        // its hunk. A non-empty hunk excludes its end, and an empty one allows the
                        // single point where start equals end.
                        if (Options.OffsetMatching)
                        {
                            int sourcePad = (sourceHunk.Start < sourceHunk.End) ? 1 : 0;
                            int targetPad = (targetHunk.Start < targetHunk.End) ? 1 : 0;
                            if (sourceHunk.Start <= sourceOffset && sourceOffset <= sourceHunk.End - sourcePad &&
                                targetHunk.Start <= targetOffset && targetOffset <= targetHunk.End - targetPad)
                            {
                                if (fill)
                                {
                                    int charStart = source.GetCharIndexAt(sourceLine, sourceHunk.Start);
                                    int charEnd = source.GetCharIndexAt(sourceLine, sourceHunk.End);
                                    sourceHunk.CharStart = charStart;
                                    sourceHunk.CharEnd = charEnd;

                                    charStart = target.GetCharIndexAt(targetLine, targetHunk.Start);
                                    charEnd = target.GetCharIndexAt(targetLine, targetHunk.End);
                                    targetHunk.CharStart = charStart;
                                    targetHunk.CharEnd = charEnd;

                                    sourceRange = sourceHunk;
                                    targetRange = targetHunk;
                                }
                                return true;
                            }
                        }
                        else
                        {
                            // In selection mode the check is by selection: each editor's selection
                            // must lie on one line and cover exactly the hunk's characters.
                            int charStart = source.GetCharIndexAt(sourceLine, sourceHunk.Start);
                            int charEnd = source.GetCharIndexAt(sourceLine, sourceHunk.End);
                            int selStartLine, selEndLine, selStart, selEnd;
                            source.GetSelectionBounds(out selStartLine, out selEndLine, out selStart, out selEnd);
                            if (selStartLine == sourceLine && selEndLine == sourceLine && charStart == selStart && (selEnd - selStart) == (charEnd - charStart))
                            {
                                if (fill)
                                {
                                    sourceRange = new DiffRange(sourceHunk);
                                    sourceRange.CharStart = selStart;
                                    sourceRange.CharEnd = selEnd;
                                }
                                charStart = target.GetCharIndexAt(targetLine, targetHunk.Start);
                                charEnd = target.GetCharIndexAt(targetLine, targetHunk.End);
                                target.GetSelectionBounds(out selStartLine, out selEndLine, out selStart, out selEnd);
                                // A mismatch on the target side discards the source range filled
                                // above and falls through to the end-of-table check.
                                if (selStartLine != targetLine || selEndLine != targetLine || charStart != selStart || (selEnd - selStart) != (charEnd - charStart))
                                {
                                    sourceRange = null;
                                }
                                else
                                {
                                    if (fill)
                                    {
                                        targetRange = new DiffRange(targetHunk);
                                        targetRange.CharStart = selStart;
                                        targetRange.CharEnd = selEnd;
                                    }
                                    return true;
                                }
                            }
                        }
                        // Last case: tables with different labels and both carets at their
                        // EndOffset count as a match on the Depth-long region after the end. The
                        // hunk objects are rewritten to cover it.
                        if (sourceTable.Label != targetTable.Label)
                        {
                            int sourceEnd = sourceTable.EndOffset;
                            int targetEnd = targetTable.EndOffset;
                            if (sourceEnd == sourceOffset && targetEnd == targetOffset)
                            {
                                if (fill)
                                {
                                    int lineStart = (int)source.LineBuffer.GetLineLength(sourceLine, false);
                                    int lineEnd = lineStart + sourceTable.Depth;

                                    sourceHunk.Start = sourceEnd; sourceHunk.CharStart = lineStart;
                                    sourceHunk.End = sourceEnd + sourceTable.Depth; sourceHunk.CharEnd = lineEnd;
                                    sourceHunk.Length = sourceTable.Depth;

                                    lineStart = (int)target.LineBuffer.GetLineLength(targetLine, false);
                                    lineEnd = lineStart + targetTable.Depth;

                                    targetHunk.Start = targetEnd; targetHunk.CharStart = lineStart;
                                    targetHunk.End = targetEnd + targetTable.Depth; targetHunk.CharEnd = lineEnd;
                                    targetHunk.Length = targetTable.Depth;

                                    sourceRange = sourceHunk;
                                    targetRange = targetHunk;
                                }
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The rectangle carries four numbers, not a geometry. X and Y are the start and end on
        /// this side, Width and Height are the start and end on the other side. -1 everywhere means
        /// no hunk, and an end of 0 marks an empty side.
        /// </summary>
        public Rectangle GetHunkRectangle(TextEditor.EditorBox editor, int line)
        {
            var result = new Rectangle(-1, -1, -1, -1);
            var matched = GetMatchedLines(editor);
            var opposite = GetOppositeLines(editor);
            if (matched == null || opposite == null) { return result; }
            int count = matched.Length;
            int thisStart = -1, otherStart = -1;
            int thisEnd = -1, otherEnd = -1;
            int index = Array.BinarySearch(matched, line);
            if (index >= 0)
            {
                // At the first match, other-side lines before it (opposite[0] above 1) form a
                // leading insertion that has nothing on this side.
                if (index == 0)
                {
                    if (opposite[0] > 1)
                    {
                        otherStart = 1;
                        otherEnd = opposite[0] - 1;
                        thisStart = 1;
                        thisEnd = 0;
                    }
                }
                else if (matched[index - 1] + 1 == matched[index])
                {
                    // With this side contiguous, a gap on the opposite side means lines exist only
                    // there, between the two neighbouring matches.
                    if (opposite[index - 1] + 1 != opposite[index])
                    {
                        thisStart = matched[index - 1] + 1;
                        thisEnd = 0;
                        otherStart = opposite[index - 1] + 1;
                        otherEnd = opposite[index] - 1;
                    }
                    else if (index == count - 1 && line == editor.ByteLength && opposite[index] < GetLineCount(editor))
                    {
                        // On the last match at the editor's final line, remaining other-side lines
                        // form a trailing block.
                        thisStart = matched[index] + 1;
                        thisEnd = 0;
                        otherStart = opposite[index] + 1;
                        otherEnd = (int)GetLineCount(editor);
                    }
                }
            }
            else
            {
                // A line between matches: the hunk runs from after the anchor up to before the
                // next match on each side.
                index = ~index - 1;
                thisStart = matched[index] + 1;
                otherStart = opposite[index] + 1;
                if (index + 1 < count)
                {
                    thisEnd = matched[index + 1] - 1;
                    // If the opposite side is contiguous here, the other side of the hunk is
                    // empty.
                    if (opposite[index] + 1 == opposite[index + 1])
                    {
                        otherEnd = 0;
                    }
                    else
                    {
                        otherEnd = opposite[index + 1] - 1;
                    }
                }
                else
                {
                    // After the last match the hunk runs to this editor's ByteLength. On the other
                    // side it runs to the opposite count, or is empty when that count is below the
                    // start.
                    thisEnd = (int)editor.ByteLength;
                    otherEnd = (int)GetLineCount(editor);
                    if (otherEnd < otherStart) 
                    {
                        otherEnd = 0;
                    }
                }
            }
            return new Rectangle(thisStart, thisEnd, otherStart, otherEnd);
        }

        public void RebuildLineFlags()
        {
            if (alignment == null) { return; }
            var leftLines = LeftMatchedLines;
            var rightLines = RightMatchedLines;
            if (alignment == null || leftLines == null || rightLines == null) { return; }
            // Entry 0 of each array is skipped. The loop pairs each later entry across both sides,
            // and its last step uses the line counts plus one as a closing match.
            int min = Math.Min(leftLines.Length, rightLines.Length);
            leftFlags = new byte[LeftLineCount];
            rightFlags = new byte[RightLineCount];
            Array.Clear(leftFlags, 0, LeftLineCount);
            Array.Clear(rightFlags, 0, RightLineCount);
            // Resetting the cached bar metrics makes the next GetLineFlags call report changed, so
            // markers are redrawn for the new flags.
            leftBarHeight = -1;
            leftBarMaximum = -1;
            rightBarHeight = -1;
            rightBarMaximum = -1;
            int t1, t2;
            // s1 and s2 are the first 1-based lines after the previous match; t1 and t2 are the
            // next match. Lines strictly between them form the gap.
            int s1 = 1, s2 = 1;
            for (var q = 1; q <= min; q++)
            {
                if (q == min)
                {
                    t1 = LeftLineCount + 1;
                    t2 = RightLineCount + 1;
                }
                else
                {
                    t1 = leftLines[q];
                    t2 = rightLines[q];
                }

                if (t1 > s1 || t2 > s2)
                {
                    // Gaps on both sides are changes, so every line in both gaps gets flag 1.
                    if (t1 > s1 && t2 > s2)
                    {
                        for (int p = s1 - 1; p < t1 - 1; p++)
                        {
                            leftFlags[p] |= 1;
                        }
                        for (int p = s2 - 1; p < t2 - 1; p++)
                        {
                            rightFlags[p] |= 1;
                        }
                    }
                    else if (t1 > s1)
                    {
                        // Only the left side has lines here. They get flag 2, and the right gets
                        // flag 4 on its line at the insertion point when that line exists.
                        for (int p = s1 - 1; p < t1 - 1; p++)
                        {
                            leftFlags[p] |= 2;
                        }

                        if (s2 - 1 < RightLineCount)
                        {
                            rightFlags[s2 - 1] |= 4;
                        }
                    }
                    else
                    {
                        for (int p = s2 - 1; p < t2 - 1; p++)
                        {
                            rightFlags[p] |= 2;
                        }

                        if (s1 - 1 < LeftLineCount)
                        {
                            leftFlags[s1 - 1] |= 4;
                        }
                    }
                }
                s1 = t1 + 1;
                s2 = t2 + 1;
            }
            // A final line that is only on one side puts a flag 4 on the other side's last line,
            // since the index checks above skip positions past the end.
            if (LeftLineCount > 0 && RightLineCount > 0)
            {
                if ((leftFlags[LeftLineCount - 1] & 2) != 0) { rightFlags[RightLineCount - 1] |= 4; }
                if ((rightFlags[RightLineCount - 1] & 2) != 0) { leftFlags[LeftLineCount - 1] |= 4; }
            }
        }

        /// <summary>
        /// Reapplies the current compare style to one editor's rendering: the left one when left is
        /// true, otherwise the right one.
        /// </summary>
        public void SyncScroll(bool left)
        {
            if (left)
            {
                if (leftEditor != null) { leftEditor.ApplyRenderOptions(Options); }
            }
            else
            {
                if (rightEditor != null) { rightEditor.ApplyRenderOptions(Options); }
            }
        }
        public void ResetCaret(bool left)
        {
            if (left)
            {
                if (leftEditor != null) { leftEditor.LineBuffer.MarkLinesChanged(-1, -1, -1, -1, 0, (int)leftEditor.LineBuffer.LineCount); }
            }
            else
            {
                if (rightEditor != null) { rightEditor.LineBuffer.MarkLinesChanged(-1, -1, -1, -1, 0, (int)rightEditor.LineBuffer.LineCount); }
            }
        }
        /// <summary>
        /// Creates the cache on first use if none was handed over, then asks it for the sub-view of
        /// the given line pair.
        /// </summary>
        public DiffView GetOrCreateView(TextEditor.EditorBox editor, int line, int otherLine)
        {
            if (Factory == null)
            {
                Factory = new AlignmentCache(this);
            }
            DiffView view = Factory.GetMatch(editor, line, otherLine);
            return view;
        }
        /// <summary>
        /// Clearing Worker lets the calling thread pass the thread check. continuing=true keeps the
        /// Refreshing and Busy handshake untouched.
        /// </summary>
        public void RecomputeAlignment(int depth, bool compact, bool bothDirections)
        {
            Worker = null; ComputeAlignment(depth, compact, true, bothDirections);
        }
        /// <summary>
        /// Returns false without computing when a snapshot is missing, when another thread owns
        /// Worker, or when the run is cancelled. On success, alignment holds the chosen finder.
        /// When not continuing, Refreshing marks the run and is cleared at the end.
        /// </summary>
        public bool ComputeAlignment(int depth, bool compact, bool continuing, bool bothDirections)
        {
            // These loops act as plain checks: the body returns, so they run at most once.
            while (
                (LeftSnapshot == null || RightSnapshot == null)
                ) return false;
            // Waits for an earlier cancel handshake to finish, which ends when the cancelled run
            // clears Busy.
            while (
                (Busy == true)
                ) Thread.Sleep(10);
            if (
                (Worker != null && Thread.CurrentThread != Worker)
                ) return false;
            // A fresh request during a running refresh sets Busy to ask that run to stop, then
            // waits until the run clears it on cancellation.
            if (
                (Refreshing == true && continuing == false)
                )
            {
                Busy = true;
                while (Busy == true) Thread.Sleep(10);
            }
            // Worker can change while waiting, so the owner check is repeated.
            if (
                (Worker != null && Thread.CurrentThread != Worker)
                ) return false;

            if (continuing == false)
            {
                Refreshing = true;
            }
            // New buffers are copied from the snapshots on every run, so swaps and link writes
            // never touch the snapshots.
            leftBuffers[0] = new SequenceTable(leftSnapshot);
            rightBuffers[0] = new SequenceTable(rightSnapshot);
            Thread helper = null;

            // With both directions, slot 1 runs on a helper thread. Each stage checks Busy first
            // so a cancel stops it between stages.
            if (bothDirections)
            {
                leftBuffers[1] = new SequenceTable(leftSnapshot);
                rightBuffers[1] = new SequenceTable(rightSnapshot);
                helper = new Thread(() =>
                {
                    PrepareHashes(1, false);
                    if (!Busy)
                    {
                        LinkLines(1);
                        if (!Busy)
                        {
                            BuildSubsequence(1, depth);
                            if (!Busy)
                            {
                                FinishSubsequence(1, compact);
                            }
                        }
                    }
                });
                helper.Start();
            }
            bool cancelled = false;
            // Without a second direction, slot 0 may swap sides so that the shorter sequence
            // becomes the source. With both directions, slot 0 keeps its order and slot 1 is
            // always swapped.
            PrepareHashes(0, !bothDirections);
            if (Busy) { cancelled = true; }
            else
            {
                LinkLines(0);
                if (Busy) { cancelled = true; }
                else
                {
                    BuildSubsequence(0, depth);
                    if (Busy) { cancelled = true; }
                    else
                    {
                        FinishSubsequence(0, compact);
                    }
                }
            }
            // On cancel, the helper is allowed to finish its current stage before the flags are
            // cleared and false is returned.
            if (cancelled)
            {
                if (helper != null)
                {
                    while (helper.IsAlive == true)
                    {
                        Thread.Sleep(2);
                    }
                }
                Refreshing = false;
                Busy = false;
                return false;
            }
            if (bothDirections)
            {
                if (helper != null)
                {
                    while (helper.IsAlive == true)
                    {
                        Thread.Sleep(2);
                    }
                }
                // The longer common subsequence wins. On a tie, slot 0 wins when the left side is
                // not longer than the right.
                if (finders[0].MaxLength == finders[1].MaxLength)
                {
                    if (leftSnapshot.Length <= rightSnapshot.Length)
                    {
                        alignment = finders[0];
                    }
                    else
                    {
                        alignment = finders[1];
                    }
                }
                else if (finders[0].MaxLength < finders[1].MaxLength)
                {
                    alignment = finders[1];
                }
                else
                {
                    alignment = finders[0];
                }
            }
            else
            {
                alignment = finders[0];
            }
            // A continuing run leaves Refreshing and Busy to its caller.
            if (!continuing)
            {
                Refreshing = false;
                Busy = false;
            }
            return true;
        }
        /// <summary>
        /// Prepares one slot for matching. Target keys are sorted together with their line starts,
        /// so a key can be found by binary search. Example: keys [5,3,5,5] with starts [0,1,2,3]
        /// sort to [3,5,5,5] with [1,0,2,3]. runs becomes [0,3,0,0], with the 3 at the run's first
        /// position.
        /// </summary>
        private void PrepareHashes(int index, bool allowSwap)
        {
            if (leftBuffers[index] == null || rightBuffers[index] == null)
            {
                return;
            }
            swapped[index] = false;
            SequenceTable source, target;
            // The swap test reads LeftBuffer and RightBuffer, which are slot 0's buffers.
            if ((allowSwap && LeftBuffer.Length > RightBuffer.Length) ||
                (!allowSwap && index == 1))
            {
                target = leftBuffers[index];
                leftBuffers[index] = rightBuffers[index];
                rightBuffers[index] = target;
                swapped[index] = true;
            }
            source = leftBuffers[index];
            target = rightBuffers[index];
            int targetCount = target.Length;
            // Copies of the keys are sorted here, so the tables' own key order stays intact for
            // LinkLines and BuildSubsequence.
            leftHashes[index] = source.LeftKeys.ToArray();
            rightHashes[index] = target.LeftKeys.ToArray();
            rightLineIndices[index] = target.Starts.ToArray();
            runLengths[index] = new int[targetCount];
            ulong[] hashes = rightHashes[index];
            int[] indices = rightLineIndices[index];
            int[] runs = runLengths[index];
            Array.Clear(runs, 0, targetCount);
            // Array.Sort with a keys array is not stable, so equal keys may come out with their
            // starts in any order; each run is sorted again below.
            Array.Sort(hashes, indices);
            int p = 0, q = 0;
            ulong l0, l1;
            l0 = (ulong)((targetCount > 0) ? hashes[0] : 0);
            // Scans for runs of equal keys. p is where the current run starts and q its length
            // once it ends.
            for (int i = 1; i < targetCount; i++)
            {
                l1 = hashes[i];
                if (l0 != l1)
                {
                    q = i - p;
                    if (q > 1)
                    {
                        Array.Sort(indices, p, q);
                        runs[p] = q;
                    }
                    p = i;
                }
                l0 = l1;
            }
            // The last run is closed after the loop, since no key change follows it.
            q = targetCount - p;
            if (q > 1)
            {
                Array.Sort(indices, p, q);
                runs[p] = q;
            }
        }
        /// <summary>
        /// For every source line, stores in Links the position of the first equal key in the sorted
        /// target keys, or a negative value when the key is absent. BuildSubsequence reads run
        /// lengths at that first position.
        /// </summary>
        private void LinkLines(int index)
        {
            SequenceTable source = leftBuffers[index],
                  target = rightBuffers[index],
                  links = leftBuffers[index];
            ulong[] hashes = rightHashes[index];
            if (source == null || target == null || hashes == null)
            {
                return;
            }
            int count = source.Length;
            int j;
            ulong l0;
            for (int line = 0; line < count; line++)
            {
                l0 = links.LeftKeys[line];
                // The binary search may land anywhere inside a run of equal keys.
                j = Array.BinarySearch(hashes, l0);
                // Searching for the key minus one gives as insertion point the first element not
                // below the key, which is the run's start. If that smaller key exists, the first
                // occurrence of the key is searched from there.
                if (j > 0 && hashes[j] == hashes[j - 1])
                {
                    int first = Array.BinarySearch(hashes, l0 - 1);
                    if (first < 0)
                    {
                        j = ~first;
                    }
                    else
                    {
                        j = Array.IndexOf(hashes, l0, first);
                    }
                }
                links.Links[line] = j;
            }
        }
        /// <summary>
        /// Feeds each source line's candidate target positions, in source order, into a new finder.
        /// BeginStep is called after every line. depth bounds how many positions are tried within a
        /// run of equal keys, and a negative depth becomes 4.
        /// </summary>
        private void BuildSubsequence(int index, int depth)
        {
            SequenceTable source = leftBuffers[index];
            ulong[] hashes = this.rightHashes[index];
            int[] indices = rightLineIndices[index];
            int[] runs = runLengths[index];

            if (source == null || rightLineIndices == null || hashes == null) { return; }

            if (depth < 0) { depth = 4; }
            SubsequenceFinder finder;

            int[] candidates = new int[depth]; candidates[0] = -2;
            int lineCount = source.Length, indexCount = indices.Length;
            finder = new SubsequenceFinder(lineCount, this);
            finders[index] = finder;
            for (int line = 0; line < lineCount; line++)
            {
                int position;
                position = source.Links[line];
                if (position >= 0)
                {
                    int run = runs[position];
                    // A key found once has a single candidate.
                    if (run <= 1)
                    {
                        finder.AddValue(indices[position]);
                    }
                    else if (run > depth + 1)
                    {
                        // Long runs: the first two positions are tried directly. If neither is
                        // taken, up to depth-1 more are picked by binary search against the
                        // finder's current tail values.
                        int runStart = position;
                        if (!finder.AddValue(indices[position]))
                        {
                            position++;
                            if (!finder.AddValue(indices[position]))
                            {
                                int maxLength = finder.MaxLength;

                                int limit = Math.Min(depth, maxLength), p, q, r;
                                // For each of the last few lengths, finds the first position in
                                // the run whose start exceeds the tail value. -1 marks a tail with
                                // no such position inside the run.
                                for (int i = 1; i < limit; i++)
                                {
                                    q = maxLength - i + 1;
                                    p = finder.TailValues[q];
                                    r = Array.BinarySearch(indices, runStart, run, p + 1);
                                    candidates[i] = r;
                                    if (r < 0)
                                    {
                                        r = ~r; candidates[i] = r;
                                        if (r >= runStart + run) { candidates[i] = -1; }
                                    }
                                }
                                // Candidates are pushed below the one before them so they strictly
                                // decrease when both are valid.
                                for (int i = 2; i < depth; i++)
                                {
                                    if (candidates[i - 1] >= 0 && candidates[i] >= candidates[i - 1])
                                    {
                                        candidates[i] = candidates[i - 1] - 1;
                                    }
                                }
                                // Tries from the deepest candidate upward, stops at the first one
                                // AddValue accepts, and skips repeated equal candidates.
                                for (int i = depth - 1; i >= 1; i--)
                                {
                                    if (candidates[i] > position && candidates[i] < indexCount)
                                    {
                                        if (finder.AddValue(indices[candidates[i]]))
                                        {
                                            break;
                                        }
                                    }
                                    while (candidates[i - 1] == candidates[i])
                                    {
                                        i--;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Runs up to depth+1 long are tried position by position until AddValue
                        // accepts one.
                        for (int step = 0; step < run; step++)
                        {
                            if (finder.AddValue(indices[position]))
                            {
                                break;
                            }
                            position++;
                        }
                    }
                }
                finder.BeginStep();
            }
        }

        /// <summary>
        /// Builds the finder's result for the slot. If the slot was swapped, the result and the
        /// buffers are exchanged back so left and right again mean the left and right editors.
        /// </summary>
        private void FinishSubsequence(int index, bool compact)
        {
            if (finders[index] != null)
            {
                finders[index].BuildResult(index, compact);
                if (swapped[index])
                {
                    finders[index].SwapResults();
                    var table = leftBuffers[index];
                    leftBuffers[index] = rightBuffers[index];
                    rightBuffers[index] = table;
                    swapped[index] = false;
                }
            }
        }

        /// <summary>
        /// Requests a repaint of the panel between the editors.
        /// </summary>
        public void InvalidatePanel()
        {
            if (viewPanel != null) { viewPanel.Invalidate(); }
        }
        /// <summary>
        /// Draws the connectors between the visible and hidden editors from their marker arrays.
        /// Nothing is drawn unless both editors exist and are parented.
        /// </summary>
        public void OnPaint(PaintEventArgs e)
        {
            if (leftEditor == null || rightEditor == null || leftEditor.Parent == null || rightEditor.Parent == null)
            {
                return;
            }
            int visibleScale = VisibleEditor.CharWidth,
                hiddenScale = HiddenEditor.CharWidth;

            int[] visibleKinds = VisibleEditor.lineMarkers,
                  visibleStarts = VisibleEditor.lineRangeStarts,
                  visibleEnds = VisibleEditor.lineRangeEnds;
            int[] hiddenKinds = HiddenEditor.lineMarkers,
                  hiddenStarts = HiddenEditor.lineRangeStarts,
                  hiddenEnds = HiddenEditor.lineRangeEnds;
            // If either editor is painting, waits 5 ms once. If it is still painting, the panel is
            // invalidated to try again later rather than reading arrays that may be changing.
            if (visibleStarts != null && hiddenStarts != null)
            {
                if (VisibleEditor.isPainting || HiddenEditor.isPainting)
                {
                    System.Threading.Thread.Sleep(5);
                }
                if (VisibleEditor.isPainting || HiddenEditor.isPainting)
                {
                    viewPanel.Invalidate();
                }
                else
                {
                    // Copies the marker arrays first so the drawing loops work on a fixed view
                    // even if an editor refreshes them.
                    int len1 = visibleStarts.Length;
                    int[] starts1 = new int[len1],
                          ends1 = new int[len1],
                          kinds1 = new int[len1];
                    int len2 = hiddenStarts.Length;
                    int[] starts2 = new int[len2],
                          ends2 = new int[len2],
                          kinds2 = new int[len2];

                    Array.Copy(visibleStarts, starts1, len1);
                    Array.Copy(visibleEnds, ends1, len1);
                    Array.Copy(visibleKinds, kinds1, len1);

                    Array.Copy(hiddenStarts, starts2, len2);
                    Array.Copy(hiddenEnds, ends2, len2);
                    Array.Copy(hiddenKinds, kinds2, len2);

                    // Each marker gives a 1-based line range on the other editor. Subtracting that
                    // editor's top line and one turns it into rows visible there.
                    int ln1 = VisibleEditor.AnchorIndex,
                        ln2 = HiddenEditor.AnchorIndex;
                    int dst_line1, dst_xpos1s,
                        dst_line2, dst_xpos2s;
                    for (int i = 0; i < len1; i++)
                    {
                        // First pass: rows of the visible editor, with their ranges on the hidden
                        // one.
                        dst_xpos1s = starts1[i] - ln2 - 1;
                        dst_xpos2s = ends1[i] - ln2 - 1;
                        int bakch = kinds1[i];
                        if (bakch != 0)
                        {
                            dst_line1 = dst_line2 = i;
                            int p1 = 1, p2 = 1;
                            // Kind 1 keeps a one-row span on the visible side. Kinds 2 and 4
                            // extend over the following rows of the same kind, so a block gets one
                            // connector.
                            if (bakch == 1)
                            {
                                p1 = 0;
                            }
                            else if (bakch == 4 || bakch == 2)
                            {
                                // We need to consider forward
                                for (int j = i + 1; j < len1; j++)
                                {
                                    if (kinds1[j] != bakch)
                                    {
                                        break;
                                    }
                                    dst_line2 = j;
                                    i++;
                                }
                                if (bakch == 4)
                                {
                                    p2 = 0;
                                }
                            }

                            // Ends become exclusive by adding one, except on the side that a
                            // kind-4 marker or a kind-1 row leaves as a point.
                            dst_xpos2s += p2;
                            dst_line2 += p1;

                            // Ranges starting above the top are pulled to row 0, and ranges
                            // running past the bottom are cut at the visible row count.
                            if (dst_xpos1s < 0 && dst_xpos2s >= 0) { dst_xpos1s = 0; }
                            if (dst_xpos1s <= len2 && dst_xpos2s > len2) { dst_xpos2s = len2; }

                            DrawConnector(e.Graphics,
                                bakch, 0, viewPanel.Width - 1,
                                visibleScale, hiddenScale,
                                dst_line1, dst_xpos1s, dst_line2, dst_xpos2s,
                                VisibleEditor.Focused, VisibleEditor.CurrentLineIndex, HiddenEditor.CurrentLineIndex);
                        }
                    }
                    // Second pass: hidden-editor markers, drawn only when their range on the
                    // visible editor lies partly outside its rows, where the first pass could not
                    // have produced them.
                    for (int i = 0; i < len2; i++)
                    {
                        dst_xpos1s = starts2[i] - ln1 - 1;
                        dst_xpos2s = ends2[i] - ln1 - 1;
                        int bakch = kinds2[i];
                        if (bakch != 0)
                        {
                            if (dst_xpos1s < 0 || dst_xpos2s >= len1)
                            {
                                dst_line1 = dst_line2 = i;
                                int p1 = 1, p2 = 1;
                                if (bakch == 1)
                                {
                                    p2 = 0;
                                }
                                else if (bakch == 4 || bakch == 2)
                                {
                                    // We need to consider forward
                                    for (int j = i + 1; j < len2; j++)
                                    {
                                        if (kinds2[j] != bakch)
                                        {
                                            break;
                                        }
                                        dst_line2 = j;
                                        i++;
                                    }
                                    if (bakch == 4)
                                    {
                                        p1 = 0;
                                    }
                                }

                                dst_xpos2s += p1;
                                dst_line2 += p2;

                                if (dst_xpos1s < 0 && dst_xpos2s >= 0) { dst_xpos1s = 0; }
                                if (dst_xpos1s <= len1 && dst_xpos2s > len1) { dst_xpos2s = len1; }

                                // Arguments are passed in the other order, so DrawConnector's left
                                // edge still gets visible-editor rows and its right edge
                                // hidden-editor rows.
                                DrawConnector(e.Graphics,
                                    bakch, 0, viewPanel.Width - 1,
                                    visibleScale, hiddenScale,
                                    dst_xpos1s, dst_line1, dst_xpos2s, dst_line2,
                                    VisibleEditor.Focused, VisibleEditor.CurrentLineIndex, HiddenEditor.CurrentLineIndex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Row indices are multiplied by each side's CharWidth to get pixel heights. A line joins
        /// the two span midpoints, and a bar is drawn along each panel edge.
        /// </summary>
        private void DrawConnector(Graphics graphics,
           int kind, int left, int right,
           int leftScale, int rightScale, int
            leftStart, int rightStart, int leftEnd, int
            rightEnd, bool leftFocused, int leftCurrent, int rightCurrent)
        {
            int inset = 0;
            int leftTop = leftStart * leftScale, rightTop = rightStart * rightScale, leftBottom = leftEnd * leftScale,
                rightBottom = rightEnd * rightScale;

            // A zero-height span becomes a 3-pixel sliver (one above, two below) so insertions
            // stay visible.
            if (rightBottom == rightTop)
            {
                rightBottom += 2;
                rightTop -= 1;
            }
            if (leftBottom == leftTop)
            {
                leftBottom += 2;
                leftTop -= 1;
            }

            Color barColor = (kind == 2) ? Options.InsertedBarColor : Options.ChangedBarColor;
            Color lineColor = (kind == 2) ? Options.InsertedLineColor : Options.ChangedLineColor;

            float lineWidth = 1f, barWidth = 4f;
            bool leftActive = false, rightActive = false;
            // A side is active when its current line lies in the span, or sits on an empty span's
            // start. Only the focused side counts, and an active connector is drawn thicker.
            if ((leftStart <= leftCurrent && leftCurrent < leftEnd) ||
                (leftStart >= 0 && leftStart == leftEnd && leftCurrent == leftStart))
            {
                leftActive = leftFocused;
            }
            if ((rightStart <= rightCurrent && rightCurrent < rightEnd) ||
                (rightStart >= 0 && rightStart == rightEnd && rightCurrent == rightStart))
            {
                rightActive = !leftFocused;
            }
            if (leftActive || rightActive)
            {
                lineWidth = 3f;
                barWidth = 5f;
                inset = 1;
            }

            Pen barPen = new Pen(barColor, barWidth),
                linePen = new Pen(lineColor, lineWidth);

            // Only the diagonal is anti-aliased; the vertical bars are drawn with high-speed
            // smoothing.
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.DrawLine(linePen, left + 2, (leftTop + leftBottom) / 2, right - 2, (rightTop + rightBottom) / 2);
            graphics.SmoothingMode = SmoothingMode.HighSpeed;
            graphics.DrawLine(barPen, left + 1, leftTop, left + 1, leftBottom);
            graphics.DrawLine(barPen, right - inset, rightTop, right - inset, rightBottom);
        }
        /// <summary>
        /// Sets the line pair to compare and rebuilds both snapshots from those lines through the
        /// editors. It then recomputes the alignment, running both directions only while the
        /// smaller side has fewer than 100000 entries.
        /// </summary>
        public void SetCursorLines(int leftLine, int rightLine)
        {
            if (leftEditor == null || rightEditor == null)
            { return; }
            leftCursorLine = leftLine;
            rightCursorLine = rightLine;
            bool leftFlag, rightFlag;
            var point = leftEditor.GetPositionPoint(leftCursorLine, rightEditor, rightCursorLine, Options,
                out leftFlag, out rightFlag);
            int leftPosition = point.X, rightPosition = point.Y;
            // ApplyEditRange receives the snapshot fields by reference, so the tables that
            // RecomputeAlignment copies next come from this call.
            leftEditor.ApplyEditRange(ref leftSnapshot, leftCursorLine, leftPosition, -1, leftFlag);
            rightEditor.ApplyEditRange(ref rightSnapshot, rightCursorLine, rightPosition, -1, rightFlag);
            int min = Math.Min(LeftLineCount, RightLineCount);
            RecomputeAlignment(-1, true, (min < 100000));
        }

        public int GetCursorLine(TextEditor.EditorBox editor)
        {
            if (editor == leftEditor)
            {
                return leftCursorLine;
            }
            else if (editor == rightEditor)
            {
                return rightCursorLine;
            }
            return -1;
        }
        private bool HasCursorLines
        {
            get
            {
                return (leftCursorLine >= 0 && rightCursorLine >= 0);
            }
        }

        /// <summary>
        /// Finds the counterpart of a line and, when both cursor lines are valid, fetches the
        /// sub-view for the pair. The wait cursor is shown while the cache works, and the old
        /// cursor is restored afterwards.
        /// </summary>
        public bool TrySelectHunk(TextEditor.EditorBox editor, int line, ref DiffView view)
        {
            if (editor == null) { return false; }
            if (editor != leftEditor && editor != rightEditor) { return false; }
            if (line < 0 || line >= editor.ByteLength) { return false; }
            // Same 1-based conversion as in TryMatchBlocks. A matched line returns -1 here, which
            // leaves matchLine at -2 and fails HasCursorLines.
            int matchLine = FindUnmatchedLine(editor, line + 1) - 1;
            leftCursorLine = (editor == leftEditor) ? line : matchLine;
            rightCursorLine = (editor == rightEditor) ? line : matchLine;

            if (!HasCursorLines) { return false; }
            var cursor = UiHelper.SetCursor(Cursors.WaitCursor);
            view = Factory.GetMatch(editor, line, matchLine);
            UiHelper.SetCursor(cursor);

            return (view != null);
        }
        /// <summary>
        /// Turns a character offset on the cursor line into the sub-view entry that holds it, and
        /// may move one entry in the given direction. hunk is set when the position lies in an
        /// unmatched gap and is not stepped past.
        /// </summary>
        public int FindMatchingHunk(TextEditor.EditorBox editor, int offset, int direction, DiffView view, out int hunk)
        {
            int position = 0;
            hunk = -1;
            if (editor == null || view == null) { return -1; }
            if (view.LeftSnapshot == null || view.RightSnapshot == null || !HasCursorLines) { return -1; }
            bool inserted = false;
            int cursorLine = (editor == leftEditor) ? leftCursorLine : rightCursorLine;
            var offsets = (editor == leftEditor) ? view.LeftSnapshot.Offsets : view.RightSnapshot.Offsets;
            var origin = (editor == leftEditor) ? view.LeftSnapshot.Origin : view.RightSnapshot.Origin;
            // Positions are relative to the table's origin; anything before it is outside the
            // compared content.
            position = editor.AdvanceOffset(cursorLine, offset) - origin;
            if (position < 0)
            {
                return -1;
            }
            else
            {
                // A missing offset gives the insertion point. A hit is incremented, so in both
                // cases index counts the entries starting at or before the position, which is the
                // 1-based numbering of the matched arrays.
                int index = offsets.BinarySearch(position);
                if (index < 0)
                {
                    index = ~index;
                    inserted = true;
                }
                else
                {
                    index++;
                }
                var matched = view.GetMatchedLines(editor);
                if (matched != null)
                {
                    // An index that is not a matched entry lies in the gap after matched entry
                    // found-1.
                    var found = Array.BinarySearch(matched, index);
                    if (found < 0)
                    {
                        found = ~found;
                        DiffRange thisRange, otherRange;
                        ComputeHunkRanges(editor, found - 1, view, false, out thisRange, out otherRange);
                        // Moving forward from inside or past the hunk's start advances to the next
                        // entry. Before the start, the position reports the hunk itself.
                        if (direction > 0 && index > 0)
                        {
                            if (position >= thisRange.Start)
                            {
                                if (index + 1 < offsets.Count) { index++; }
                            }
                            else
                            {
                                hunk = found - 1;
                            }
                        }
                        // Moving back within the shared prefix of the previous entry steps back
                        // one entry; further in, the hunk is reported.
                        if (direction < 0 && index > 0)
                        {
                            if (position <= offsets[index - 1] + thisRange.PrefixLength)
                            {
                                index--;
                            }
                            else
                            {
                                hunk = found - 1;
                            }
                        }
                    }
                    else if (inserted == false && index > 0 && direction < 0 && position <= offsets[index - 1])
                    {
                        // On a matched entry that starts exactly at the position, moving back goes
                        // to the previous entry.
                        index--;
                    }
                }
                return index;
            }
        }

        /// <summary>
        /// Returns the start offset of an entry in a sub-view table. It returns the end of the last
        /// entry for -1 or an index past the end, 0 for an empty table, and -1 when there is no
        /// view, no cursor pair or an unknown editor.
        /// </summary>
        public int GetHunkBoundary(TextEditor.EditorBox editor, int index, DiffView view)
        {
            if (view == null || !HasCursorLines) { return -1; }
            if (editor == leftEditor)
            {
                SequenceTable leftTable = view.LeftSnapshot;
                if (leftTable != null)
                {
                    int leftCount = leftTable.Offsets.Count;
                    if (index >= 0 && index < leftCount)
                    {
                        return leftTable.Offsets[index];
                    }
                    else if (index == -1 || index >= leftCount)
                    {
                        // End offset is the last entry's offset plus its weight.
                        return (leftCount == 0) ? 0 : (leftTable.Offsets[leftCount - 1] + leftTable.Weights[leftCount - 1]);
                    }
                }
            }
            if (editor == rightEditor)
            {
                SequenceTable rightTable = view.RightSnapshot;
                if (rightTable != null)
                {
                    int rightCount = rightTable.Offsets.Count;
                    if (index >= 0 && index < rightCount)
                    {
                        return rightTable.Offsets[index];
                    }
                    else if (index == -1 || index >= rightCount)
                    {
                        return (rightCount == 0) ? 0 : (rightTable.Offsets[rightCount - 1] + rightTable.Weights[rightCount - 1]);
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Computes the two ranges of hunk number hunk in a sub-view. They start at the first
        /// unmatched entry after matched[hunk] and end at the entry of matched[hunk+1], or at the
        /// table end for the last hunk. The text is then trimmed by the common prefix and suffix of
        /// both sides, and the results are returned from editor's point of view.
        /// </summary>
        public void ComputeHunkRanges(TextEditor.EditorBox editor,
            int hunk, DiffView view, bool useChars,
            out DiffRange thisRange, out DiffRange otherRange)
        {
            int[] leftLines = view.LeftMatchedLines;
            int[] rightLines = view.RightMatchedLines;
            int hunkCount = leftLines.Length;

            int leftLine = leftCursorLine, rightLine = rightCursorLine;

            int leftOrigin = view.LeftSnapshot.Origin,
                rightOrigin = view.RightSnapshot.Origin;

            thisRange = new DiffRange();
            otherRange = new DiffRange();
            if (leftLine >= 0 && rightLine >= 0)
            {
                int leftStart = 0, rightStart = 0, leftIndex = 0, rightIndex = 0;
                if (hunk >= 0)
                {
                    // The 1-based matched value used as a 0-based index points at the entry just
                    // after the match, the first unmatched one.
                    leftIndex = Math.Max(leftLines[hunk], 0);
                    rightIndex = Math.Max(rightLines[hunk], 0);
                    leftStart = GetHunkBoundary(leftEditor, leftIndex, view) + leftOrigin;
                    rightStart = GetHunkBoundary(rightEditor, rightIndex, view) + rightOrigin;
                }
                if (leftStart >= 0 && rightStart >= 0)
                {
                    // Trimming looks no further than one entry's weight at each end, taking the
                    // smaller of the two sides.
                    int leftHeadWeight = 0, rightHeadWeight = 0, leftTailWeight = 0, rightTailWeight = 0;
                    if (hunk >= 0)
                    {
                        if (leftIndex >= 0 && leftIndex < view.LeftSnapshot.Length)
                        {
                            leftHeadWeight = view.LeftSnapshot.Weights[leftIndex];
                        }
                        if (rightIndex >= 0 && rightIndex < view.RightSnapshot.Length)
                        {
                            rightHeadWeight = view.RightSnapshot.Weights[rightIndex];
                        }
                    }
                    if (view.LeftSnapshot.Length > 0)
                    {
                        leftTailWeight = view.LeftSnapshot.Weights[
                            view.LeftSnapshot.Length - 1];
                    }
                    if (view.RightSnapshot.Length > 0)
                    {
                        rightTailWeight = view.RightSnapshot.Weights[
                            view.RightSnapshot.Length - 1];
                    }

                    int headLength = Math.Min(leftHeadWeight, rightHeadWeight);
                    int tailLength = Math.Min(leftTailWeight, rightTailWeight);

                    int leftEnd = GetHunkBoundary(leftEditor, -1, view) + leftOrigin;
                    int rightEnd = GetHunkBoundary(rightEditor, -1, view) + rightOrigin;
                    // For an inner hunk, the end is the start of the next matched entry, and the
                    // tail weight comes from the entry before it.
                    if (hunk >= 0 && (hunk + 1) < hunkCount)
                    {
                        leftIndex = Math.Max(leftLines[hunk + 1] - 1, 0);
                        rightIndex = Math.Max(rightLines[hunk + 1] - 1, 0);
                        leftEnd = GetHunkBoundary(leftEditor, leftIndex, view) + leftOrigin;
                        rightEnd = GetHunkBoundary(rightEditor, rightIndex, view) + rightOrigin;
                        tailLength = Math.Min(
                            view.LeftSnapshot.Weights[Math.Max(0, leftIndex - 1)],
                            view.RightSnapshot.Weights[Math.Max(0, rightIndex - 1)]);
                    }
                    if (headLength < 0) { headLength = 0; }
                    if (tailLength < 0) { tailLength = 0; }

                    // Prefix and suffix can't be longer than the shorter span.
                    int leftSpan = Math.Max(leftEnd - leftStart, 0);
                    int rightSpan = Math.Max(rightEnd - rightStart, 0);
                    int minSpan = Math.Min(leftSpan, rightSpan);
                    headLength = Math.Min(minSpan, headLength);
                    tailLength = Math.Min(minSpan, tailLength);

                    // If both spans are empty and sit at the end of their tables, the hunk becomes
                    // the Depth-long region after the end and no trimming is applied.
                    bool atEnd = false;
                    int leftLimit = view.LeftSnapshot.Origin;
                    int last = view.LeftSnapshot.Length - 1;
                    if (last >= 0)
                    {
                        leftLimit += view.LeftSnapshot.Offsets[last];
                        leftLimit += view.LeftSnapshot.Weights[last];
                    }
                    int rightLimit = view.RightSnapshot.Origin;
                    last = view.RightSnapshot.Length - 1;
                    if (last >= 0)
                    {
                        rightLimit += view.RightSnapshot.Offsets[last];
                        rightLimit += view.RightSnapshot.Weights[last];
                    }
                    if (leftSpan == 0 && rightSpan == 0 &&
                        leftStart == leftLimit && rightStart == rightLimit)
                    {
                        leftSpan = view.LeftSnapshot.Depth;
                        rightSpan = view.RightSnapshot.Depth;
                        leftEnd += leftSpan;
                        rightEnd += rightSpan;
                        atEnd = true;
                    }

                    // The strings may come back shorter than asked, so the lengths are reduced to
                    // what was actually read.
                    string leftHead = leftEditor.GetTextSpan(leftLine, leftStart, headLength);
                    string rightHead = rightEditor.GetTextSpan(rightLine, rightStart, headLength);

                    string leftTail = leftEditor.GetTextSpan(leftLine, leftEnd - tailLength, tailLength);
                    string rightTail = rightEditor.GetTextSpan(rightLine, rightEnd - tailLength, tailLength);
                    headLength = Math.Min(leftHead.Length, rightHead.Length);
                    tailLength = Math.Min(leftTail.Length, rightTail.Length);

                    // Where the hunk start falls inside the tail text. The suffix scan stops
                    // before characters already counted in the prefix, so the two never overlap.
                    int leftTailStart = leftStart - (leftEnd - tailLength);
                    int rightTailStart = rightStart - (rightEnd - tailLength);
                    int prefix = 0;
                    int suffix = 0;
                    if (atEnd == false)
                    {
                        // Counts equal leading characters. When the first difference is the low
                        // half of a surrogate pair, the prefix drops the matching high half.
                        for (int i = 0; i < headLength; i++)
                        {
                            if (leftHead[i] != rightHead[i])
                            {
                                if (i > 0 && Char.IsSurrogatePair(leftHead, i - 1))
                                {
                                    prefix--;
                                }
                                break;
                            }
                            prefix++;
                        }
                        leftStart += prefix;
                        rightStart += prefix;

                        // Counts equal trailing characters from the end of both tails.
                        for (int i = tailLength - 1, j = tailLength - 1;
                            i >= 0 && i >= prefix + leftTailStart &&
                            j >= 0 && j >= prefix + rightTailStart; i--, j--)
                        {
                            if (leftTail[i] != rightTail[j])
                            {
                                // Adjusts the suffix by one so the cut does not fall between the
                                // two halves of a surrogate pair.
                                if (Char.IsSurrogatePair(leftTail, i))
                                {
                                    suffix++;
                                }
                                break;
                            }
                            suffix++;
                        }
                        leftEnd -= suffix;
                        rightEnd -= suffix;
                    }
                    int leftLength, rightLength;
                    // With useChars, lengths are converted to character counts through the
                    // editors. An empty range skips the second lookup.
                    if (useChars)
                    {
                        int bl1 = leftEditor.GetCharIndexAt(leftLine, leftStart);
                        int bl2 = leftEnd != leftStart ? leftEditor.GetCharIndexAt(leftLine, leftEnd) : bl1;
                        leftLength = bl2 - bl1;

                        bl1 = rightEditor.GetCharIndexAt(rightLine, rightStart);
                        bl2 = rightEnd != rightStart ? rightEditor.GetCharIndexAt(rightLine, rightEnd) : bl1;
                        rightLength = bl2 - bl1;
                    }
                    else
                    {
                        leftLength = leftEnd - leftStart;
                        rightLength = rightEnd - rightStart;
                    }

                    // Results are computed left-first; for the right editor both sides are
                    // exchanged so thisRange always belongs to editor.
                    if (leftEditor != editor)
                    {
                        int temp = rightStart;
                        rightStart = leftStart;
                        leftStart = temp;

                        temp = rightEnd;
                        rightEnd = leftEnd;
                        leftEnd = temp;

                        temp = rightLength;
                        rightLength = leftLength;
                        leftLength = temp;
                    }

                    thisRange.Start = leftStart;
                    thisRange.End = leftEnd;
                    thisRange.PrefixLength = prefix;
                    thisRange.Length = leftLength;
                    otherRange.Start = rightStart;
                    otherRange.End = rightEnd;
                    otherRange.PrefixLength = prefix;
                    otherRange.Length = rightLength;
                }
            }
        }

        /// <summary>
        /// Measures a line's indentation after tabs are expanded to tabText. A closing tag counts
        /// two less and a closing bracket one less. A blank line or a negative line number yields
        /// fallback.
        /// </summary>
        private int GetIndent(TextEditor.EditorBox editor, int line, int maxLength, int fallback, ref string tabText)
        {
            if (line < 0)
            {
                return fallback;
            }
            string text;
            int indent;

            // At most maxLength characters are read, enough to see the leading whitespace and
            // first token.
            text = editor.LineBuffer.GetText(line, 0, maxLength, false);
            text = text.Replace("\t", tabText);
            indent = text.Length;
            text = text.TrimStart();
            indent -= text.Length;

            if (text.Length > 0)
            {
                if (text.StartsWith("</", StringComparison.Ordinal))
                {
                    indent -= 2;
                }
                else if (text[0] == '}' || text[0] == ']' || text[0] == '>' || text[0] == ')')
                {
                    indent--;
                }
                return indent;
            }
            return fallback;
        }
        /// <summary>
        /// Both lines first and second must have equal keys. It walks upward while the lines above
        /// both positions keep matching, at most limit steps, and returns the line above first with
        /// the shallowest indentation. It returns -1 when no line improves on first's, and with
        /// stopAtLimit it returns the line reached at the limit.
        /// </summary>
        public int FindIndentMatch(int index, TextEditor.EditorBox editor, int first, int second, int limit, bool stopAtLimit)
        {
            int bestIndent;
            int bestLine = -1;
            if (
                (editor != leftEditor && editor != rightEditor)
                ) return -1;
            // While the slot is swapped, the editor's lines are in the other buffer, hence the
            // exclusive or.
            SequenceTable table = (editor == leftEditor ^ swapped[index])
                ? leftBuffers[index] : rightBuffers[index];
            string tabText =
                (editor == leftEditor) ? LeftIndent : RightIndent;
            if (table != null)
            {
                if (table.LeftKeys[first] !=
                    table.LeftKeys[second])
                {
                    return -1;
                }
                // Indents are shifted by 10 with a fallback of -11. Blank lines become -1 and are
                // rejected, while a closing tag at indent 0 gives -2+10=8 and stays valid. A blank
                // first line starts the best value at 100.
                bestIndent = GetIndent(editor, first, 100, -11, ref tabText) + 10;
                if (bestIndent < 0) { bestIndent = 100; }
                limit = Math.Min(limit, Math.Min(first, second));
                for (int i = 0; i < limit; i++)
                {
                    if (table.LeftKeys[first] ==
                        table.LeftKeys[second])
                    {
                        if (i == limit - 1 && stopAtLimit == true)
                        {
                            return first - 1;
                        }
                        // The best indent so far also caps how far the next line is read.
                        int indent = GetIndent(editor, first - 1, bestIndent, -11, ref tabText) + 10;
                        if (indent >= 0 && bestIndent > indent)
                        {
                            bestIndent = indent;
                            bestLine = first - 1;
                        }
                        first--;
                        second--;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return bestLine;
        }
    }
}
