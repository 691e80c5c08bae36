/*
 * Handles the editing commands and UI events of a rich-text editor control, and moves the caret
 * and selection between it and the paired editor returned by Engine.GetOtherEditor. Most handlers
 * treat AnchorIndex as the first visible document line and CurrentLineIndex as the caret's row
 * within the view, so AnchorIndex + CurrentLineIndex is the caret's document line. Handlers change
 * that state, then finish by calling RedrawEditor, UpdateLineLayout and UpdateStatusText. Work
 * that must run later on the UI thread is queued with BeginInvoke, and the resulting IAsyncResult
 * is passed to ServerController.TrackInvoke. The navigation and transfer commands depend on Engine
 * and its Partner view, and return early while Engine is refreshing.
 */
using System.Windows.Forms;
using XmlEditor;
namespace TextEditor;
public partial class EditorBox : RichTextBox
{
    /// <summary>
    /// Indents every line touched by the selection by passing the indent text to Buffer.Search in a
    /// ControlFrame with operation code 1. It then moves the caret to follow the inserted indent.
    /// </summary>
    private void IndentSelectedLines()
    {
        ControlFrame frame = new ControlFrame();
        EditOperation operation = new EditOperation(Context, frame);
        // Orders the two selection ends so that firstLine is the smaller line and lastLine the
        // larger. When both ends are on one line, the larger column goes into lastColumn.
        bool reversed = SelectionEndLine2 > SelectionEndLine || (SelectionEndLine2 == SelectionEndLine && SelectionEndColumn > SelectionEndColumn2);
        int firstLine = (reversed ? SelectionEndLine : SelectionEndLine2);
        int lastLine = (reversed ? SelectionEndLine2 : SelectionEndLine);
        int lastColumn = (reversed ? SelectionEndColumn : SelectionEndColumn2);
        int partialLine = ((lastColumn > 0) ? 1 : 0);
        int lineCount = lastLine - firstLine + partialLine;
        int columnShift = 0;
        int indexShift = 0;
        // The indent unit follows the color scheme: EffectiveTabWidth spaces when tabs are
        // replaced by spaces, otherwise a single tab character.
        if (ColorScheme.TabReplacedBySpaces)
        {
            frame.IndentText = new string(' ', EffectiveTabWidth);
        }
        else
        {
            frame.IndentText = "\t";
        }
        Buffer.Search(firstLine, 0, lastLine, lastColumn, frame, operation, false, null, false, 1, -1);
        // Marks the affected lines as changed so they are redrawn. The count matches the
        // partialLine rule above.
        Buffer.MarkLinesChanged(-1, -1, -1, -1, firstLine, lineCount);
        // The caret moves unless it sits on lastLine and that line was excluded because lastColumn
        // is 0. In that case the line got no indent, so the caret stays where it is.
        if ((AnchorIndex + CurrentLineIndex == lastLine && partialLine > 0) || AnchorIndex + CurrentLineIndex != lastLine)
        {
            columnShift = 1;
            indexShift = EffectiveTabWidth;
        }
        // When the caret row is inside the visible rows, the caret is placed again by line and
        // column and scrolled into view. Otherwise only CharIndex is advanced, by the tab width.
        if (CurrentLineIndex >= 0 && CurrentLineIndex <= RowHeight)
        {
            int column = LineHeight + MeasuredWidth + columnShift;
            SelectPosition(AnchorIndex + CurrentLineIndex, column, false);
            EnsureVisible();
            RedrawEditor();
        }
        else
        {
            CharIndex += indexShift;
            RedrawEditor();
        }
    }
    /// <summary>
    /// Removes one leading indent from each line in the selection using operation code 2, then
    /// pulls the caret back by the width of what was removed. The unindent text is always a tab
    /// here, whatever the tab-replacement setting.
    /// </summary>
    private void UnindentSelectedLines()
    {
        SearchResult result;
        ControlFrame frame = new ControlFrame();
        EditOperation operation = new EditOperation(Context, frame);
        bool reversed = SelectionEndLine2 > SelectionEndLine || (SelectionEndLine2 == SelectionEndLine && SelectionEndColumn > SelectionEndColumn2);
        int firstLine = (reversed ? SelectionEndLine : SelectionEndLine2);
        int lastLine = (reversed ? SelectionEndLine2 : SelectionEndLine);
        int lastColumn = (reversed ? SelectionEndColumn : SelectionEndColumn2);
        int partialLine = ((lastColumn > 0) ? 1 : 0);
        int lineCount = lastLine - firstLine + partialLine;
        int removedLength = 0;
        int removedWidth = 0;
        int caretLine = AnchorIndex + CurrentLineIndex;
        frame.UnindentText = "\t";
        // The caret's document line is passed in, and the returned result.Note holds the removed
        // text used below to shift the caret.
        result = Buffer.Search(firstLine, 0, lastLine, lastColumn, frame, operation, false, null, false, 2, caretLine);
        Buffer.MarkLinesChanged(-1, -1, -1, -1, firstLine, lineCount);
        // The removed text is measured in two ways: StringLength adjusts the caret column, and the
        // tab-expanded width adjusts CharIndex.
        TextBuffer removed = new TextBuffer(ref result.Note, null, FileEncoding);
        removedLength = removed.StringLength;
        removedWidth = removed.TabExpandedIndex(removed.StringLength, EffectiveTabWidth);
        if (CurrentLineIndex >= 0 && CurrentLineIndex <= RowHeight)
        {
            // Subtracting the removed length can go negative when less text was removed before the
            // caret than the caret's column, so the column is clamped at 0.
            int column = LineHeight + MeasuredWidth - removedLength;
            if (column < 0)
            {
                column = 0;
            }
            SelectPosition(caretLine, column, false);
            EnsureVisible();
            RedrawEditor();
        }
        else
        {
            // Clamped at 0 for the same reason as the visible-row case.
            CharIndex -= removedWidth;
            if (CharIndex < 0)
            {
                CharIndex = 0;
            }
            RedrawEditor();
        }
    }
    /// <summary>
    /// Queues the status-text update on the control's message loop instead of running it directly.
    /// The IsDisposed check skips it if the editor is disposed before the delegate runs.
    /// </summary>
    private void OnDeferredRefresh(object sender, System.EventArgs e)
    {
        System.IAsyncResult result = BeginInvoke(new System.Action(delegate
        {
            if (!IsDisposed)
            {
                UpdateStatusText();
            }
        }));
        Context.Context.ServerController.TrackInvoke(result, this, this);
    }
    /// <summary>
    /// Recomputes the scroll ratios and repositions the external scroll bars after a layout change.
    /// Nothing happens while there is no Context or while the main form is minimized.
    /// </summary>
    private void OnLayoutChanged(object sender, System.EventArgs e)
    {
        if (Context == null)
        {
            return;
        }
        BorderedHScrollBar horizontalBar = this.horizontalBar;
        BorderedVScrollBar verticalBar = VerticalBar;
        MainForm mainForm = Context.Context;
        if (mainForm != null && mainForm.WindowState != System.Windows.Forms.FormWindowState.Minimized)
        {
            // VerticalRatio and HorizontalRatio are refreshed before the scroll bars are laid out
            // and updated below.
            VerticalRatio = (double)ContentHeight / (double)CharWidth;
            HorizontalRatio = (double)ContentWidth / (double)ActiveLine2;
            if (!IsEmbedded)
            {
                if (horizontalBar != null)
                {
                    // The horizontal bar sits directly under the editor, as wide as the editor and
                    // as tall as the system scroll bar height.
                    horizontalBar.Location = new System.Drawing.Point(this.Left, this.Top + this.Height);
                    horizontalBar.Size = new System.Drawing.Size(this.Width, System.Windows.Forms.SystemInformation.HorizontalScrollBarHeight);
                }
                if (verticalBar != null)
                {
                    // A vertical bar already positioned past x = 11 is moved to the editor's right
                    // edge. Otherwise its left edge is pinned to 0. In both cases it gets the
                    // system width and the editor's height.
                    if (verticalBar.Left > 11)
                    {
                        verticalBar.Location = new System.Drawing.Point(this.Left + this.Width, this.Top);
                    }
                    else
                    {
                        verticalBar.Left = 0;
                    }
                    verticalBar.Size = new System.Drawing.Size(System.Windows.Forms.SystemInformation.VerticalScrollBarWidth, this.Height);
                    DrawOverviewBar();
                }
                if (Buffer != null)
                {
                    RefreshScrollLayout();
                    UpdateScrollBar();
                    RedrawEditor();
                }
            }
            else if (Buffer != null)
            {
                RedrawEditor();
            }
        }
    }
    /// <summary>
    /// Horizontal scroll-bar moves are passed straight through as a new scroll offset.
    /// </summary>
    private void OnHorizontalScroll(object sender, System.Windows.Forms.ScrollEventArgs e)
    {
        SetScrollOffset(e.NewValue);
    }
    /// <summary>
    /// Vertical scroll-bar values are treated as the line to scroll to.
    /// </summary>
    private void OnVerticalScroll(object sender, System.Windows.Forms.ScrollEventArgs e)
    {
        ScrollToLine(e.NewValue);
    }
    /// <summary>
    /// Drag-enter on the editor is forwarded to the split panel's active tabs, so dropping onto the
    /// text behaves like dropping onto the tab strip. Without a split panel it does nothing.
    /// </summary>
    private void OnDragEnterEditor(object sender, System.Windows.Forms.DragEventArgs e)
    {
        SplitEditorPanel panel = Context.SplitPanel;
        if (panel != null)
        {
            panel.ActiveTabs.HandleDragEnter(sender, e);
        }
    }
    private void OnDragDropEditor(object sender, System.Windows.Forms.DragEventArgs e)
    {
        SplitEditorPanel panel = Context.SplitPanel;
        if (panel != null)
        {
            panel.ActiveTabs.HandleDragDrop(sender, e);
        }
    }
    /// <summary>
    /// Ignores the wheel while any mouse button is held. Ctrl+wheel changes the zoom on
    /// non-embedded editors, and a plain wheel scrolls the view by up to four lines per notch.
    /// </summary>
    private void OnMouseWheelScroll(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        bool controlPressed = (System.Windows.Forms.Control.ModifierKeys & Keys.Control) == Keys.Control;
        if (e.Button != System.Windows.Forms.MouseButtons.None)
        {
            return;
        }
        if (controlPressed && !IsEmbedded)
        {
            if (e.Delta != 0)
            {
                if (Context.Scheme.ZoomEnabled && Context.Scheme.ChangeZoom(e.Delta > 0, true))
                {
                    // The caret's line and column are read before the font changes and restored
                    // afterwards, so the caret keeps its text position while the metrics change.
                    GetCaretPosition(out var line, out var column);
                    ApplyFont(Context.Scheme.EditorFont);
                    Context.Scheme.ApplyTo(Context.HostForm);
                    SelectPosition(line, column, true);
                }
                // Marking the event handled stops the base control from acting on Ctrl+wheel. When
                // that is not possible, the RichTextBox's own ZoomFactor is reset to 1 instead.
                if (e is System.Windows.Forms.HandledMouseEventArgs)
                {
                    (e as System.Windows.Forms.HandledMouseEventArgs).Handled = true;
                }
                else
                {
                    ZoomFactor = 1f;
                }
            }
            return;
        }
        int previousAnchor = AnchorIndex;
        // The step never exceeds the number of visible rows, so a very small view scrolls by less
        // than four lines.
        int step = System.Math.Min(4, RowHeight);
        if (e.Delta < 0)
        {
            // The lowest allowed top line keeps a full page visible. For example, with 100 lines
            // and RowHeight 30 it is 70, and an anchor of 68 plus a step of 4 is clamped to 70.
            int maxAnchor = (int)Buffer.LineCount - RowHeight;
            if (maxAnchor < 0)
            {
                maxAnchor = 0;
            }
            if (AnchorIndex + step > maxAnchor)
            {
                AnchorIndex = maxAnchor;
            }
            else
            {
                AnchorIndex += step;
            }
            // The scroll position is only synchronized when the anchor actually moved, for example
            // not when the view is already at the bottom.
            if (previousAnchor != AnchorIndex)
            {
                SyncScrollAsync(true);
            }
            RedrawEditor();
            CurrentLineIndex += previousAnchor - AnchorIndex;
            UpdateLineLayout();
            UpdateStatusText();
        }
        if (e.Delta > 0)
        {
            if (AnchorIndex - step < 0)
            {
                AnchorIndex = 0;
            }
            else
            {
                AnchorIndex -= step;
            }
            if (previousAnchor != AnchorIndex)
            {
                SyncScrollAsync(true);
            }
            CurrentLineIndex += previousAnchor - AnchorIndex;
            RedrawEditor();
            UpdateLineLayout();
            UpdateStatusText();
        }
    }
    private void OnSelectionDragEnded(object sender, System.EventArgs e)
    {
        IsMouseSelecting = false;
    }
    /// <summary>
    /// On a left click, finds the character under the mouse in the caret's row and selects the word
    /// or whitespace run around it. Anchor and caret are set to the token's start and end.
    /// </summary>
    private void OnClickPlaceCaret(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        if (e.Button != System.Windows.Forms.MouseButtons.Left)
        {
            return;
        }
        // offset is the click's x distance from the start of the row's text, never below 0.
        int offset = System.Math.Max(0, e.X - LineOffsets[CurrentLineIndex]);
        System.Drawing.Size size = default(System.Drawing.Size);
        string tabSpaces = new string(' ', EffectiveTabWidth);
        string lineText = LineTexts[CurrentLineIndex];
        // Tabs are expanded to spaces before measuring so the pixel positions match the drawn
        // layout. The unexpanded buffer is kept to turn the hit back into a column.
        string expandedText = lineText.Replace("\t", tabSpaces);
        TextBuffer lineBuffer = new TextBuffer(ref lineText, null, FileEncoding);
        TextBuffer expandedBuffer = new TextBuffer(ref expandedText, null, FileEncoding);
        int[] positions = MeasureCharacterPositions(ref expandedText, ref size);
        if (positions == null)
        {
            return;
        }
        // An exact hit gives the character index directly. Otherwise the complement gives the
        // first character starting to the right of the click. For example, positions [0,7,14,21]
        // and offset 10 give index 2. A click past the last start is ignored.
        int index = System.Array.BinarySearch(positions, offset);
        if (index < 0)
        {
            index = ~index;
            if (index >= positions.Length)
            {
                return;
            }
        }
        char clicked = expandedText[index];
        // Maps the hit from the expanded text back to a code-point index, then to a column in the
        // original line that accounts for tab stops.
        int codePoint = expandedBuffer.CharToCodePointIndex(index);
        int column = lineBuffer.FindTabColumn(codePoint, EffectiveTabWidth);
        AnchorLines[0] = (CaretLines[0] = AnchorIndex + CurrentLineIndex);
        AnchorColumns[0] = (CaretColumns[0] = CaretLine + CaretCharWidth);
        // The anchor and caret are first both placed on the clicked position, then replaced by the
        // token bounds.
        FindTokenBounds(column, clicked, false, out var tokenStart, out var tokenEnd);
        AnchorColumns[0] = tokenStart;
        CaretColumns[0] = tokenEnd;
        ClearSelectionAt(1);
        this.Refresh();
    }
    /// <summary>
    /// Computes the start and end code-point columns, on the caret's line, of the token that
    /// contains column. The token is a run of letters and digits, or a run of whitespace when
    /// tokenChar is whitespace. With extendWhitespace it also takes in the whitespace on either
    /// side.
    /// </summary>
    private void FindTokenBounds(int column, char tokenChar, bool extendWhitespace, out int start, out int end)
    {
        int tokenStart = 0;
        int tokenEnd = 0;
        int position = CaretLine + column;
        int lineLength = (int)Buffer.GetLineLength(AnchorIndex + CurrentLineIndex, false);
        // Only a window of up to 1000 positions on each side of the target is read first. For
        // example, position 1500 on a 5000-long line reads 500 to 2500.
        int windowStart = System.Math.Max(0, position - 1000);
        int windowEnd = System.Math.Min(position + 1000, lineLength);
        string text = Buffer.GetText(AnchorIndex + CurrentLineIndex, windowStart, windowEnd - windowStart, false);
        TextBuffer textBuffer = new TextBuffer(ref text, null, FileEncoding);
        // The window is fetched in code-point units but scanned as a string, so the target is
        // converted to a char index within the window.
        int charIndex = textBuffer.CodePointToCharIndex(position - windowStart);
        FindSeparatorBounds(ref text, tokenChar, charIndex, out tokenStart, out tokenEnd);
        // An edge that was not found is treated as the text boundary only when the window already
        // reaches that end of the line. Otherwise the token may continue beyond the window.
        if (tokenStart < 0 && windowStart == 0)
        {
            tokenStart = 0;
        }
        if (tokenEnd < 0 && windowEnd == text.Length)
        {
            tokenEnd = windowEnd;
        }
        // A whitespace run directly after the token is absorbed first, then one directly before
        // it, using whitespace as the separator.
        if (extendWhitespace && tokenStart >= 0 && tokenEnd >= 0 && tokenEnd < text.Length)
        {
            if (char.IsWhiteSpace(text[tokenEnd]))
            {
                FindSeparatorBounds(ref text, text[tokenEnd], tokenEnd, out var _, out var spaceEnd);
                if (spaceEnd >= 0)
                {
                    tokenEnd = spaceEnd;
                }
            }
            if (tokenStart > 0 && char.IsWhiteSpace(text[tokenStart - 1]))
            {
                FindSeparatorBounds(ref text, text[tokenStart - 1], tokenStart - 1, out var spaceStart, out var _);
                if (spaceStart >= 0)
                {
                    tokenStart = spaceStart;
                }
            }
        }
        // If either edge is still unresolved, the token may cross the window's edge, so the whole
        // line is read and scanned again. Any remaining missing edge becomes the line start or
        // end.
        if (tokenStart < 0 || tokenEnd < 0)
        {
            windowStart = 0;
            windowEnd = lineLength;
            text = Buffer.GetText(AnchorIndex + CurrentLineIndex, 0, lineLength, false);
            textBuffer = new TextBuffer(ref text, null, FileEncoding);
            charIndex = textBuffer.CodePointToCharIndex(position);
            FindSeparatorBounds(ref text, tokenChar, charIndex, out tokenStart, out tokenEnd);
            if (tokenStart < 0)
            {
                tokenStart = 0;
            }
            if (tokenEnd < 0)
            {
                tokenEnd = text.Length;
            }
        }
        // The char indices are converted back to code points and offset by windowStart, giving
        // columns on the full line.
        start = windowStart + textBuffer.CharToCodePointIndex(tokenStart);
        end = windowStart + textBuffer.CharToCodePointIndex(tokenEnd);
    }
    /// <summary>
    /// Scans outward from index for the bounds of the run that holds it: whitespace when separator
    /// is whitespace, otherwise letters and digits. start is the index after the last differing
    /// char before the run, end is the first differing char after it, and either is -1 when the
    /// scan reaches the text edge.
    /// </summary>
    private void FindSeparatorBounds(ref string text, char separator, int index, out int start, out int end)
    {
        int length = text.Length;
        start = -1;
        end = -1;
        if (char.IsWhiteSpace(separator))
        {
            // When the separator is whitespace but the char at index is not, the scan begins one
            // char to the left, so a click just after a space run still finds that run.
            if (!char.IsWhiteSpace(text[index]))
            {
                index--;
            }
            for (int i = index; i >= 0; i--)
            {
                if (!char.IsWhiteSpace(text[i]))
                {
                    start = i + 1;
                    break;
                }
            }
            for (int i = index; i < length; i++)
            {
                if (!char.IsWhiteSpace(text[i]))
                {
                    end = i;
                    break;
                }
            }
        }
        else
        {
            // The backward scan starts at the last char when index equals the length. The forward
            // loop then does not run and end stays -1.
            for (int i = System.Math.Min(index, length - 1); i >= 0; i--)
            {
                if (!char.IsLetterOrDigit(text[i]))
                {
                    start = i + 1;
                    break;
                }
            }
            for (int j = index; j < length; j++)
            {
                if (!char.IsLetterOrDigit(text[j]))
                {
                    end = j;
                    break;
                }
            }
        }
        // Keeps the range from inverting. For example, with text "ab cd", whitespace separator and
        // index 1, the scan starts at 0 and finds start 1 and end 0, so start becomes 0 and the
        // range is empty.
        if (start > end && end >= 0)
        {
            start = end;
        }
    }
    /// <summary>
    /// Ends any mouse selection and clears the selection length for every button. Only a right
    /// click shows the context menu.
    /// </summary>
    private void OnRightClickMenu(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        IsMouseSelecting = false;
        SelectionLength = 0;
        UpdateLineLayout();
        if (e.Button == System.Windows.Forms.MouseButtons.Right)
        {
            MainForm mainForm = Context.Context;
            if (mainForm != null)
            {
                // The menu's tags are bound to the editor itself when it is embedded, otherwise to
                // its split panel, before the menu is shown at the cursor.
                mainForm.BindMenuTags(IsEmbedded ? ((object)this) : ((object)Context.SplitPanel));
                mainForm.TrayContextMenu.Show(System.Windows.Forms.Cursor.Position);
            }
        }
    }
    /// <summary>
    /// While a mouse selection is in progress, each move moves the caret to the pointer and redraws
    /// the selected range.
    /// </summary>
    private void OnMouseDragSelect(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        if (IsMouseSelecting)
        {
            ClearSelectionAt(1);
            ApplyMarkedRange(true);
            SetCaretFromPoint(e.X, e.Y);
            RefreshRange(true);
            RedrawEditor();
            UpdateLineLayout();
        }
    }
    /// <summary>
    /// Any button other than the right one starts a mouse selection at the pointer. The Shift state
    /// is passed to ApplyMarkedRange and RefreshRange.
    /// </summary>
    private void OnMouseDownSelect(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        if (e.Button != System.Windows.Forms.MouseButtons.Right)
        {
            bool selectionChanging = (System.Windows.Forms.Control.ModifierKeys & Keys.Shift) != 0;
            IsMouseSelecting = true;
            ApplyMarkedRange(selectionChanging);
            SetCaretFromPoint(e.X, e.Y);
            UpdateLineLayout();
            RefreshRange(selectionChanging);
            RedrawEditor();
        }
    }
    /// <summary>
    /// Refreshes synchronously, then queues the toolbar-state update on the message loop, guarded
    /// against disposal like the status update above.
    /// </summary>
    private void OnTextChangedRefresh(object sender, System.EventArgs e)
    {
        FirstRangeFlag = false;
        Refresh();
        System.IAsyncResult result = BeginInvoke(new System.Action(delegate
        {
            if (!IsDisposed)
            {
                UpdateToolbarState();
            }
        }));
        Context.Context.ServerController.TrackInvoke(result, this, this);
    }
    private void OnInvalidateRequested(object sender, System.EventArgs e)
    {
        FirstRangeFlag = true;
        Invalidate();
    }
    /// <summary>
    /// Keeps the last typed character as a string.
    /// </summary>
    private void OnKeyPressRecord(object sender, System.Windows.Forms.KeyPressEventArgs e)
    {
        LastKeyText = e.KeyChar.ToString();
    }
    /// <summary>
    /// Moves both this editor and its paired editor to the start of the lines at index hunk in
    /// Engine's matched-line arrays. A negative hunk or a missing Engine does nothing.
    /// </summary>
    public void GoToLine(int hunk)
    {
        if (hunk < 0 || Engine == null)
        {
            return;
        }
        EditorBox other = Engine.GetOtherEditor(this);
        int[] lines = Engine.GetMatchedLines(this);
        int[] otherLines = Engine.GetOppositeLines(this);
        int hunkCount = lines.Length;
        int line = System.Math.Max(lines[hunk], 0);
        int otherLine = System.Math.Max(otherLines[hunk], 0);
        // For the last entry, each line is clamped to ByteLength - 1 of its own editor.
        if (hunk + 1 >= hunkCount)
        {
            if (line >= ByteLength)
            {
                line = (int)ByteLength - 1;
            }
            if (otherLine >= other.ByteLength)
            {
                otherLine = (int)other.ByteLength - 1;
            }
        }
        // SyncLocked is forced to true while both carets move and then set back to its previous
        // value. The paired editor is positioned first.
        bool syncLocked = Context.CompareStyle.SyncLocked;
        Context.CompareStyle.SyncLocked = true;
        other.SelectPosition(otherLine, 0, false);
        other.SetCaretSelection(otherLine, 0, 0);
        SelectPosition(line, 0, false);
        SetCaretSelection(line, 0, 0);
        Context.CompareStyle.SyncLocked = syncLocked;
        other.Invalidate();
        Invalidate();
    }
    /// <summary>
    /// Searches from the line after the caret for the next hunk and jumps to it. If none is found,
    /// the -1 result makes GoToLine do nothing.
    /// </summary>
    public void GoToNextMarker()
    {
        int currentLine = AnchorIndex + CurrentLineIndex;
        int hunk = -1;
        if (Engine != null)
        {
            if (Engine.Refreshing)
            {
                return;
            }
            hunk = Engine.FindNextHunk(this, currentLine + 1);
        }
        GoToLine(hunk);
    }
    /// <summary>
    /// Like GoToNextMarker, it passes the line after the caret to the search, here
    /// FindPreviousHunk.
    /// </summary>
    public void GoToPreviousMarker()
    {
        int currentLine = AnchorIndex + CurrentLineIndex;
        int hunk = -1;
        if (Engine != null)
        {
            if (Engine.Refreshing)
            {
                return;
            }
            hunk = Engine.FindPreviousHunk(this, currentLine + 1);
        }
        GoToLine(hunk);
    }
    /// <summary>
    /// Selects range on this editor's cursor line and otherRange on the paired editor's cursor
    /// line. Each SelectPosition call returns the column used for its SetCaretSelection call.
    /// Nothing happens unless both cursor lines are non-negative.
    /// </summary>
    private void ApplyHighlightRange(DiffRange range, DiffRange otherRange)
    {
        EditorBox other = Engine.GetOtherEditor(this);
        int line = Engine.GetCursorLine(this);
        int otherLine = Engine.GetCursorLine(other);
        if (line >= 0 && otherLine >= 0)
        {
            int start = range.Start;
            int otherStart = otherRange.Start;
            int length = range.Length;
            int otherLength = otherRange.Length;
            int column = other.SelectPosition(otherLine, otherStart, otherLength, false);
            other.SetCaretSelection(otherLine, column, otherLength);
            other.UpdateStatusText();
            other.Invalidate();
            column = SelectPosition(line, start, length, false);
            SetCaretSelection(line, column, length);
            UpdateStatusText();
            Invalidate();
        }
    }
    private void HighlightMatchingBracket(bool matched, int hunk, DiffView view)
    {
        if (Engine == null || view == null || view.CurrentAlignment == null)
        {
            return;
        }
        int count = view.CurrentAlignment.MaxLength;
        // An index equal to MaxLength is accepted only when either side still has lines after its
        // last matched line.
        bool trailing = hunk == count && (view.LeftMatchedLines[hunk] < view.LeftLineCount || view.RightMatchedLines[hunk] < view.RightLineCount);
        // Stops when no hunk was matched, when a negative index comes with a non-empty alignment,
        // or when the index is past the end and not trailing.
        if (!matched || (hunk < 0 && count != 0) || (hunk >= count && !trailing))
        {
            return;
        }
        DiffRange range;
        DiffRange otherRange;
        Engine.ComputeHunkRanges(this, hunk, Engine.Partner, true, out range, out otherRange);
        ApplyHighlightRange(range, otherRange);
    }
    /// <summary>
    /// Selects the next differing range on the caret's line in both editors. If the caret is
    /// already at the start of an unselected range, that range is selected first instead of
    /// skipping ahead.
    /// </summary>
    public void SelectNextOccurrence()
    {
        DiffRange pendingRange = null;
        DiffRange pendingOtherRange = null;
        int hunk = -1;
        // TrySelectHunk can replace Engine.Partner through the ref argument, so partner is read
        // after the call.
        bool matched = Engine.TrySelectHunk(this, AnchorIndex + CurrentLineIndex, ref Engine.Partner);
        EditorBox other = Engine.GetOtherEditor(this);
        DiffView partner = Engine.Partner;
        if (partner != null)
        {
            SyncViewWith(other);
            if (matched)
            {
                int line = Engine.GetCursorLine(this);
                int otherLine = Engine.GetCursorLine(other);
                int candidate;
                int found;
                int matchIndex;
                int position = CaretLine + CaretCharWidth;
                // A caret past column 0 searches forward from the caret. At column 0 it searches
                // backward from one past the caret.
                if (position > 0)
                {
                    matchIndex = Engine.FindMatchingHunk(this, position, 1, partner, out found);
                    if (found >= 0)
                    {
                        candidate = found;
                    }
                    else
                    {
                        // This overload also returns the ranges of the hunk it finds. They are
                        // kept as a fallback if the forward search below finds nothing.
                        candidate = partner.FindNextHunk(this, matchIndex, out pendingRange, out pendingOtherRange);
                    }
                }
                else
                {
                    matchIndex = Engine.FindMatchingHunk(this, position + 1, -1, partner, out found);
                    if (found >= 0)
                    {
                        candidate = found;
                    }
                    else
                    {
                        candidate = partner.FindPreviousHunk(this, matchIndex + 1);
                    }
                }
                if (candidate < 0)
                {
                    candidate = 0;
                }
                Engine.ComputeHunkRanges(this, candidate, Engine.Partner, true, out var range, out var otherRange);
                int charIndex = GetCharIndexAt(line, range.Start);
                // When the candidate range starts exactly at the caret and the current selection
                // differs from it in line, start or length, the candidate itself is chosen.
                if (charIndex == CaretLine + CaretCharWidth)
                {
                    GetSelectionBounds(out var startLine, out var endLine, out var startIndex, out var endIndex);
                    if (startLine != line || endLine != line || startIndex != charIndex || endIndex - startIndex != range.Length)
                    {
                        hunk = candidate;
                    }
                    else if (range.Length == 0)
                    {
                        charIndex = other.GetCharIndexAt(otherLine, otherRange.Start);
                        other.GetSelectionBounds(out startLine, out endLine, out startIndex, out endIndex);
                        if (startLine != otherLine || endLine != otherLine || startIndex != charIndex || endIndex - startIndex != otherRange.Length)
                        {
                            hunk = candidate;
                        }
                    }
                }
            }
            // No candidate was chosen, so the search moves forward from the caret to the next
            // range.
            if (hunk < 0)
            {
                int nextMatchIndex = Engine.FindMatchingHunk(this, CaretLine + CaretCharWidth, 1, partner, out var nextFound);
                if (nextFound >= 0)
                {
                    hunk = nextFound;
                }
                else
                {
                    hunk = partner.FindNextHunk(this, nextMatchIndex);
                }
                if (hunk < 0)
                {
                    // When nothing follows, the ranges kept from the earlier search are selected
                    // if they exist, and the method returns without going through
                    // HighlightMatchingBracket.
                    if (nextFound < 0 && pendingRange != null && pendingOtherRange != null)
                    {
                        ApplyHighlightRange(pendingRange, pendingOtherRange);
                    }
                    return;
                }
            }
        }
        HighlightMatchingBracket(matched, hunk, partner);
    }
    public void SelectPreviousOccurrence()
    {
        int hunk = -1;
        bool matched = Engine.TrySelectHunk(this, AnchorIndex + CurrentLineIndex, ref Engine.Partner);
        EditorBox other = Engine.GetOtherEditor(this);
        DiffView partner = Engine.Partner;
        if (partner != null)
        {
            SyncViewWith(other);
            // Negative caret positions are clamped to 0 before searching backward for the previous
            // range on the line.
            int position = System.Math.Max(CaretLine + CaretCharWidth, 0);
            int found;
            int matchIndex = Engine.FindMatchingHunk(this, position, -1, partner, out found);
            if (found >= 0)
            {
                hunk = found;
            }
            else
            {
                hunk = partner.FindPreviousHunk(this, matchIndex + 1);
            }
        }
        HighlightMatchingBracket(matched, hunk, partner);
    }
    /// <summary>
    /// Copies the matched text at the source editor's caret over the matching range in the other
    /// editor. reverse swaps which editor is the source: this editor is the source when it is
    /// Engine.VisibleEditor and reverse is false, or when it is not and reverse is true.
    /// </summary>
    public void TransferSelection(bool reverse)
    {
        if (Engine.Refreshing || !DiffColors.Enabled)
        {
            return;
        }
        EditorBox source;
        EditorBox target;
        if ((object)this == Engine.VisibleEditor ^ reverse)
        {
            source = this;
            target = Engine.GetOtherEditor(this);
        }
        else
        {
            source = Engine.GetOtherEditor(this);
            target = this;
        }
        target.SyncViewWith(source);
        if (!Engine.TryMatchBlocks(source, target, true, out var sourceRange, out var targetRange))
        {
            return;
        }
        int sourceLine = source.AnchorIndex + source.CurrentLineIndex;
        // The target line is the line before the first unmatched line found after the source line.
        int targetLine = Engine.FindUnmatchedLine(source, sourceLine + 1) - 1;
        System.Windows.Forms.Cursor previousCursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
        // The target's location is captured before editing, and the wait cursor stays until the
        // method ends.
        target.CaptureLocation();
        using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
        {
            // The source text is written to the stream before the target is changed.
            if (sourceRange.Length > 0)
            {
                source.WriteRangeToStream(memoryStream, sourceLine, sourceRange.CharStart, sourceLine, sourceRange.CharEnd);
            }
            if (targetRange.Length > 0)
            {
                int lineEnd = (int)target.Buffer.GetLineLength(targetLine, false);
                int deleteEndLine = targetLine;
                int deleteEndColumn = targetRange.CharEnd;
                // When the target range reaches the end of its line, the delete runs to column 0
                // of the next line, so the line break is removed too. For example, a 12-char line
                // with CharEnd 12 is deleted up to (targetLine + 1, 0).
                if (targetRange.CharEnd == lineEnd)
                {
                    deleteEndLine++;
                    deleteEndColumn = 0;
                }
                target.Buffer.DeleteRange(targetLine, targetRange.CharStart, deleteEndLine, deleteEndColumn, true, false, true);
            }
            if (sourceRange.Length > 0)
            {
                byte[] bytes = memoryStream.ToArray();
                // The bytes are decoded as the source encoding. When the encodings' names differ,
                // the bytes are converted to the target encoding before insertion.
                string text = source.FileEncoding.GetString(bytes);
                if (source.FileEncoding.EncodingName == target.FileEncoding.EncodingName)
                {
                    target.Buffer.InsertText(targetLine, targetRange.CharStart, ref text, bytes, true);
                }
                else
                {
                    target.Buffer.InsertText(targetLine, targetRange.CharStart, ref text, System.Text.Encoding.Convert(source.FileEncoding, target.FileEncoding, bytes), true);
                }
            }
        }
        // Repositions and redraws inside a begin/end update pair. The new selection covers the
        // inserted length at the target range's start.
        UiHelper.BeginUpdate(target);
        target.SelectPosition(targetLine, targetRange.Start, false);
        target.SetCaretSelection(targetLine, targetRange.CharStart, sourceRange.Length);
        target.EnsureVisible();
        target.RedrawEditor();
        target.Renderer.EndUpdate();
        target.ValidateDocumentAsync();
        UiHelper.EndUpdate(target);
        UiHelper.SetCursor(previousCursor);
    }
}
