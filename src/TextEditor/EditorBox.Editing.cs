/*
 * Implements editing, caret placement and scrolling for an editor that keeps its text in Buffer
 * and shows a window of rows starting at line AnchorIndex, with the caret on row CurrentLineIndex.
 * Most edit methods follow one order: return if the split panel is read-only, call
 * ClearSelectionAt(1) and UpdateScrollPosition, remove any selection via ReplaceSelectedText,
 * change Buffer, move the caret, then RedrawEditor, UpdateLineLayout and Renderer.EndUpdate. The
 * position helpers convert between line columns counted in CharLengths units and code-point
 * indexes by walking Buffer.Segments. EnsureVisible scrolls both ways, keeping the horizontal
 * offset in BaseLineHeight and the first visible character index in CaretLine.
 */
using System;
using System.Drawing;
using System.Security.Permissions;
using System.IO;
using System.Text;
using System.Windows.Forms;
using XmlEditor;

namespace TextEditor
{
	public partial class EditorBox : System.Windows.Forms.RichTextBox
	{
		/// <summary>
		/// Inserts text at the caret and moves the caret right by moveCount steps. A tab becomes
		/// EffectiveTabWidth spaces when the color scheme asks for it; a lone "\r\n" counts as one
		/// step; longer text counts code points, minus one per "\r\n" pair. Example: "a\r\nb" has
		/// length 4; collapsing the pair gives "a$b" of length 3, so moveCount drops by 1.
		/// </summary>
		public void InsertText(string text)
		{
			// When the split panel is not editable the call is ignored and nothing changes.
			if (Context.SplitPanel != null && !Context.SplitPanel.IsEditable)
				return;

			ClearSelectionAt(1);
			UpdateScrollPosition();

			// Removes an existing selection first, so the typed text replaces it.
			if (FirstRangeChanged)
				ReplaceSelectedText(false);

			var moveCount = text.Length;

			if (text == "\t" && ColorScheme.TabReplacedBySpaces) {
				text = new string(' ', EffectiveTabWidth);
				moveCount = EffectiveTabWidth;
			}
			else {
				if (text == "\r\n") {
					moveCount = 1;
				}
				else if (text.Length > 1) {
					var textBuffer = new TextBuffer(ref text, null, FileEncoding);
					moveCount = textBuffer.CodePointCount;
				}
				if (text.Length > 2 && text.Contains("\r\n")) {
					var collapsed = text.Replace("\r\n", "$");
					moveCount -= text.Length - collapsed.Length;
				}
			}

			// AnchorIndex + CurrentLineIndex is the caret's line in the document and CaretLine +
			// CaretCharWidth its column; the same pair locates the caret throughout this class.
			Buffer.Insert(AnchorIndex + CurrentLineIndex, CaretLine + CaretCharWidth, text);

			RedrawEditor();
			// A moveCount of 0 leaves the caret in place. For larger counts the caret takes
			// moveCount - 1 steps, the line layout is refreshed, and then it takes the last step.
			if (moveCount <= 1) {
				if (moveCount == 1)
					MoveRightOneCharacter(false);
			}
			else {
				for (var i = 0; i < moveCount - 1; i++)
					MoveRightOneCharacter(false);
				UpdateLineLayout();
				MoveRightOneCharacter(false);
			}
			RedrawEditor();


			UpdateLineLayout();
			Renderer.EndUpdate();
		}

		/// <summary>
		/// Deletes forward from the caret: the selection if there is one, otherwise a single
		/// character, or with wholeWord a run up to the end of the word.
		/// </summary>
		public void DeleteAtCaret(bool wholeWord)
		{
			if (Context.SplitPanel != null && !Context.SplitPanel.IsEditable)
				return;

			ClearSelectionAt(1);
			UpdateScrollPosition();

			if (FirstRangeChanged)
				ReplaceSelectedText(true);
			else if (!wholeWord) {
				var line = AnchorIndex + CurrentLineIndex;

				Buffer.Delete(line, CaretLine + CaretCharWidth, 1, keepSelection, true);
			}
			else {
				var caretOffset = CaretCharWidth;
				var column = CaretLine + caretOffset;
				// Collapses anchor and caret in the first selection slot onto the caret, so that
				// only CaretColumns[0] needs to be moved to span the word.
				AnchorLines[0] = CaretLines[0] = AnchorIndex + CurrentLineIndex;
				AnchorColumns[0] = CaretColumns[0] = column;
				int wordStart, wordEnd;
				FindSeparatorBounds(ref LineTexts[CurrentLineIndex], GetCharAtCaret(false), CaretCharWidth, out wordStart, out wordEnd);
				// Extends the selection by at least one character, so a caret already at the word
				// end still deletes one. Example: caretOffset 3 and wordEnd 7 select 4 characters.
				CaretColumns[0] = column + Math.Max(wordEnd - caretOffset, 1);
				ReplaceSelectedText(true);
			}

			RedrawEditor();

			UpdateLineLayout();
			Renderer.EndUpdate();
		}

		/// <summary>
		/// Deletes the character before the caret, joining the line to the previous one when the
		/// caret is at column 0.
		/// </summary>
		public void BackspaceCharacter()
		{
			if (Context.SplitPanel != null && !Context.SplitPanel.IsEditable)
				return;

			ClearSelectionAt(1);

			// When the selection reaches over more than one line, backspace unindents those lines
			// and deletes nothing.
			if (Math.Abs(SelectionEndLine2 - SelectionEndLine) > 0) {
				UnindentSelectedLines();
				return;
			}

			UpdateScrollPosition();

			if (FirstRangeChanged) {
				ReplaceSelectedText(true);
				RedrawEditor();
				UpdateLineLayout();
			}
			else {
				var line = AnchorIndex + CurrentLineIndex;
				var column = CaretLine + CaretCharWidth;
				// Records the caret position before the deletion changes it.
				Renderer.SetSavedRange(line, column);
				// At column 0 the target moves to the previous line at column GetLineLength(line,
				// false). On the first document line, line becomes -1 and nothing is deleted.
				if (column == 0) {
					line--;
					if (line >= 0)
						column = (int)Buffer.GetLineLength(line, false);
				}
				else {
					column--;
				}
				if (line >= 0) {
					// Moves the caret left before the buffer changes, so it stays at the position
					// being deleted.
					MoveLeftOneCharacter(false);
					Buffer.Delete(line, column, 1, keepSelection, true);
					RedrawEditor();
					UpdateLineLayout();
				}
			}

			Renderer.EndUpdate();
		}

		/// <summary>
		/// Inserts text that may span lines at the caret and then places the caret after its last
		/// character. An empty text changes nothing unless force is set, in which case only the
		/// selection is removed.
		/// </summary>
		public void ReplaceSelectionWith(ref string text, bool force)
		{
			if (Context.SplitPanel != null && !Context.SplitPanel.IsEditable)
				return;

			// Records an InsertText action with the dispatcher, except when the editor is
			// embedded.
			if (!IsEmbedded)
				Context.Context.Dispatcher.RecordAction(Context, EditCommand.InsertText, null);

			if (text.Length > 0) {
				UpdateScrollPosition();

				if (FirstRangeChanged)
					ReplaceSelectedText(false);

				var addedLines = Buffer.InsertText(AnchorIndex + CurrentLineIndex, CaretLine + CaretCharWidth,
					ref text, null, keepSelection);
				int lastLineColumns;
				// lastLineColumns is the column width after the last line break, or the display
				// length of the whole text when it has no break.
				var lastBreak = text.LastIndexOfAny(new [] {
					'\n',
					'\r'
				});
				if (lastBreak >= 0) {
					lastLineColumns = UiHelper.GetColumnCount(text.Substring(lastBreak + 1, text.Length - lastBreak - 1));
				}
				else
					lastLineColumns = UiHelper.GetDisplayLength(ref text);

				// Moves the caret row down by the lines added, and scrolls AnchorIndex when that
				// passes the last row. Example: RowHeight 20, row 18 and 4 added lines give 22,
				// overflow 3, so AnchorIndex grows by 3 and the row becomes 19.
				CurrentLineIndex += addedLines;
				if (CurrentLineIndex >= RowHeight) {
					var overflow = CurrentLineIndex - RowHeight + 1;
					AnchorIndex += overflow;
					CurrentLineIndex -= overflow;
				}

				// With new lines the last column counts from the line start; otherwise it counts
				// from the caret column.
				if (lastLineColumns > 0) {
					if (addedLines > 0)
						EnsureVisible(AnchorIndex + CurrentLineIndex, lastLineColumns - 1);
					else
						EnsureVisible(AnchorIndex + CurrentLineIndex, CaretLine + CaretCharWidth + lastLineColumns - 1);

					RedrawEditor();
					if (MoveRightOneCharacter(false))
						RedrawEditor();
				}
				else {
					// Text ending in a line break leaves the caret at column 0 of the new line,
					// with the horizontal scroll reset.
					if (addedLines > 0) {
						EnsureVisible(AnchorIndex + CurrentLineIndex, 0);
						CaretLine = 0;
						charCount = 0;
						BaseLineHeight = 0;
					}
					RedrawEditor();
				}

				UpdateLineLayout();
				Renderer.EndUpdate();
			}
			else if (force) {
				UpdateScrollPosition();

				if (FirstRangeChanged)
					ReplaceSelectedText(false);

				RedrawEditor();
				UpdateLineLayout();
				Renderer.EndUpdate();
			}
		}

		/// <summary>
		/// Restores the previous state from Renderer under a wait cursor, with painting paused; it
		/// redraws and revalidates only when something was undone.
		/// </summary>
		public void Undo()
		{
			CaptureLocation();


			var previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
			UiHelper.BeginUpdate(this);
			var changed = Renderer.TryUndo(Buffer);

			UiHelper.EndUpdate(this);
			UiHelper.SetCursor(previousCursor);

			if (changed) {
				RedrawEditor();
				UpdateLineLayout();

				ValidateDocumentAsync();
			}
		}

		/// <summary>
		/// Same as Undo but reapplies the next change through Renderer.TryRedo.
		/// </summary>
		public void Redo()
		{
			CaptureLocation();

			var previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
			UiHelper.BeginUpdate(this);
			var changed = Renderer.TryRedo(Buffer);
			UiHelper.EndUpdate(this);
			UiHelper.SetCursor(previousCursor);

			if (changed) {
				RedrawEditor();
				UpdateLineLayout();

				ValidateDocumentAsync();
			}
		}

		/// <summary>
		/// Copies the selection and then deletes it, recording a Cut with the dispatcher. It does
		/// nothing without a selection.
		/// </summary>
		public void IndentSelection()
		{
			if (FirstRangeChanged) {
				if (!IsEmbedded) {
					Context.Context.Dispatcher.RecordAction(Context, EditCommand.Cut, 0);
					// IsSuppressed is set only when the Cut was recorded, and it is cleared again
					// after validation starts.
					Context.Context.Dispatcher.IsSuppressed = true;
				}

				CaptureLocation();
				ClearSelectionAt(1);
				UpdateScrollPosition();
				CopySelection();
				ReplaceSelectedText(true);
				RedrawEditor();

				UpdateLineLayout();
				Renderer.EndUpdate();

				ValidateDocumentAsync();

				if (!IsEmbedded)
					Context.Context.Dispatcher.IsSuppressed = false;
			}
		}

		public void CopyText()
		{
			if (FirstRangeChanged)
				CopySelection();
		}

		/// <summary>
		/// With an empty text this call leaves any selection in place, because force is false.
		/// </summary>
		public void ReplaceSelection(string text)
		{
			CaptureLocation();
			ClearSelectionAt(1);
			ReplaceSelectionWith(ref text, false);
			ValidateDocumentAsync();
		}

		/// <summary>
		/// Inserts the text returned by UiHelper.GetClipboardText at the caret, replacing any
		/// selection.
		/// </summary>
		public void InsertDateTime()
		{
			CaptureLocation();
			ClearSelectionAt(1);
			var text = UiHelper.GetClipboardText(!IsEmbedded && Context.Context.IsAborted, false);
			ReplaceSelectionWith(ref text, false);
			ValidateDocumentAsync();
		}

		/// <summary>
		/// Deletes the selection and revalidates; it does nothing without a selection.
		/// </summary>
		public void ClearSelection2()
		{
			if (FirstRangeChanged) {
				CaptureLocation();
				ClearSelectionAt(1);

				UpdateScrollPosition();
				ReplaceSelectedText(true);
				RedrawEditor();

				UpdateLineLayout();
				Renderer.EndUpdate();

				ValidateDocumentAsync();
			}
		}

		/// <summary>
		/// Loads a file into a new TextDocument and returns false after showing an error message if
		/// loading fails. By then Converter and Buffer are already the new objects.
		/// </summary>
		public bool OpenFile(string path)
		{
			ResetState();

			FallbackText = path;

			FileEncoding = UiHelper.DetectEncoding(path, out preamble, out preambleLength);

			// Rebuilds the detected encoding with the same code page, a replacement encoder
			// fallback and a CharDecoderFallback built from the byte width of "A" and '?'.
			var decoderFallback = new CharDecoderFallback(FileEncoding.GetByteCount("A"), '?');
			FileEncoding = Encoding.GetEncoding(FileEncoding.CodePage, EncoderFallback.ReplacementFallback, decoderFallback);


			Converter = new DocumentLoader(path);
			Buffer = new TextDocument(this, FileEncoding);
			var error = Converter.Load(Buffer, FileEncoding, preambleLength);

			if (error != null) {
				UiHelper.ShowMessage(MessageType.Error, "Open File Error", error.Message,
					MessageBoxButtons.OK);
				return false;
			}

			Buffer.FinishLoading();

			// The box was laid out before it had text, so the vertical bar is placed and the box
			// narrowed for it now.
			RefreshScrollLayout();
			UpdateScrollBar();
			RedrawEditor();

			return true;
		}

		/// <summary>
		/// Turns a column in CharLengths units into a code-point index counted from the start of
		/// the line. A column past a line's end carries on into the following lines, adding each
		/// full line's code-point length. Returns -1 when the line is not found. Example: column 7
		/// on a line with CharLengths 5 and 4 code points leaves column 2 and result 4, and then
		/// adds CharToCodePointIndex(2) from the next line.
		/// </summary>
		public int GetCharIndexAt(int line, int column)
		{
			var result = 0;
			var lineOffset = 0;
			Buffer.FindSegment(line, ref lineOffset, out var segmentIndex, out var lineInSegment);
			var segmentCount = Buffer.SegmentCount;

			if (segmentIndex < 0 || segmentIndex >= segmentCount)
				return -1;

			for (var s = segmentIndex; s < segmentCount; s++) {
				var segment = Buffer.Segments[s];
				var linesInSegment = segment.Count;
				for (var l = lineInSegment; l < linesInSegment; l++) {
					var length = segment.CharLengths[l];
					if (column >= length) {
						column -= length;
						result += segment.GetCodePointLength(l, true);
					}
					else {
						segmentIndex = s;
						lineInSegment = l;
						// Setting s to segmentCount and breaking ends both loops once the target
						// line is found.
						s = segmentCount;
						break;
					}
				}
				// Lines in every segment after the first are scanned from their first line.
				if (s < segmentCount)
					lineInSegment = 0;
			}

			var lastSegment = Buffer.Segments[segmentIndex];
			var offset = lastSegment.Offsets[lineInSegment];
			string lineText = null;
			var truncated = false;
			// Reads the bytes of the target line and decodes them with FileEncoding to convert the
			// remaining column.
			var lineBytes = lastSegment.ReadLine(lineInSegment, ref lineOffset, ref offset, false,
				out truncated);
			var textBuffer = new TextBuffer(ref lineText, lineBytes, FileEncoding);
			result += textBuffer.CharToCodePointIndex(column);

			return result;
		}

		public int SelectPosition(int line, int column, bool focus)
		{
			return SelectPosition(line, column, 0, focus);
		}

		/// <summary>
		/// Converts the column to a code-point index (a missing line gives 0), scrolls it into view
		/// over length characters, and returns that index.
		/// </summary>
		public int SelectPosition(int line, int column, int length, bool focus)
		{
			var charIndex = GetCharIndexAt(line, column);
			if (charIndex < 0)
				charIndex = 0;
			if (focus)
				Focus();
			EnsureVisible(line, charIndex, length);
			RedrawEditor();
			UpdateScrollPosition();
			UpdateLineLayout();
			return charIndex;
		}

		/// <summary>
		/// Does the reverse of GetCharIndexAt: it turns a code-point offset into a column in
		/// CharLengths units, carrying on into later lines. A negative offset gives 0 and a missing
		/// line gives -1.
		/// </summary>
		public int AdvanceOffset(int line, int offset)
		{
			if (offset < 0)
				return 0;

			var result = 0;
			var lineOffset = 0;
			Buffer.FindSegment(line, ref lineOffset, out var segmentIndex, out var lineInSegment);
			var segmentCount = Buffer.SegmentCount;

			if (segmentIndex < 0 || segmentIndex >= segmentCount)
				return -1;

			for (var s = segmentIndex; s < segmentCount; s++) {
				var segment = Buffer.Segments[s];
				var linesInSegment = segment.Count;
				for (var l = lineInSegment; l < linesInSegment; l++) {
					var length = segment.GetCodePointLength(l, true);
					if (offset >= length) {
						offset -= length;
						result += segment.CharLengths[l];
					}
					else {
						segmentIndex = s;
						lineInSegment = l;
						s = segmentCount;
						break;
					}
				}
				if (s < segmentCount)
					lineInSegment = 0;
			}

			var lastSegment = Buffer.Segments[segmentIndex];
			var byteOffset = lastSegment.Offsets[lineInSegment];
			string lineText = null;
			var truncated = false;
			var lineBytes = lastSegment.ReadLine(lineInSegment, ref lineOffset, ref byteOffset, false,
				out truncated);
			var textBuffer = new TextBuffer(ref lineText, lineBytes, FileEncoding);
			result += textBuffer.CodePointToCharIndex(offset);
			return result;
		}

		/// <summary>
		/// EnsureVisible stores the caret's document line in MarginRight and its code-point
		/// position in MarginBottom; this converts them back to a line and a column, clamping -1 to
		/// 0.
		/// </summary>
		public void GetCaretPosition(out int line, out int column)
		{
			line = MarginRight;
			column = AdvanceOffset(line, MarginBottom);
			if (column < 0)
				column = 0;
		}

		/// <summary>
		/// Returns column plus the lengths of all earlier lines. An unknown line gives 0, not -1.
		/// Example: earlier lines of 10 and 5 with column 3 give 18.
		/// </summary>
		public long GetCumulativeOffset(int line, int column)
		{
			var lineOffset = 0;
			var total = (long)column;

			Buffer.FindSegment(line, ref lineOffset, out var segmentIndex, out var lineInSegment);
			var segmentCount = Buffer.SegmentCount;

			if (segmentIndex < 0 || segmentIndex >= segmentCount)
				return 0;

			// Sums the char lengths of every line before the target. Segments flagged IsDeleted
			// add nothing.
			for (var s = 0; s <= segmentIndex; s++) {
				var segment = Buffer.Segments[s];
				var linesInSegment = segment.Count;
				if (s == segmentIndex)
					linesInSegment = lineInSegment;
				if (!segment.IsDeleted) {
					for (var l = 0; l < linesInSegment; l++)
						total += segment.CharLengths[l];
				}
			}

			return total;
		}

		/// <summary>
		/// Maps an absolute character offset to a line and column. lineStart is moved only past
		/// lines that have a break, so the column counts from the start of the logical line.
		/// Example: lines of length 3 ("ab" plus a break) and 2 with offset 4 give the second line,
		/// column 1. Offsets past the end give the last line at its length.
		/// </summary>
		public void GetPositionFromOffset(long offset, out long line, out int column)
		{
			var total = 0L;
			var lineStart = 0L;
			var segmentCount = Buffer.SegmentCount;
			var lastSegmentIndex = 0;
			var lastLineInSegment = 0;

			for (var s = 0; s < segmentCount; s++) {
				var segment = Buffer.Segments[s];
				var linesInSegment = segment.Count;
				if (!segment.IsDeleted) {
					for (var l = 0; l < linesInSegment; l++) {
						total += segment.CharLengths[l];
						// Offsets that land in the first line of a segment are given the line
						// number of the previous segment's last line when that line has no break,
						// since it then goes on across the segment boundary.
						if (total > offset) {
							if (l == 0 && lineStart != total - segment.CharLengths[l]) {
								line = Buffer.GetLineNumber(lastSegmentIndex, lastLineInSegment);
								column = (int)(offset - lineStart);
								return;
							}

							line = Buffer.GetLineNumber(s, l);
							column = (int)(offset - lineStart);
							return;
						}
						if (Buffer.GetLineBreakLength(segment, l) != 0)
							lineStart = total;
					}
				}
				// Deleted segments are skipped but still become the previous segment for this
				// check.
				lastLineInSegment = linesInSegment - 1;
				lastSegmentIndex = s;
			}

			line = Buffer.LineCount - 1;
			column = (int)Buffer.GetLineLength(line, false);
		}

		/// <summary>
		/// Returns up to length characters starting at the column, continuing from column 0 of the
		/// following lines until enough text is gathered. A negative column starts at 0, an unknown
		/// line gives "", and a negative length skips the trimming.
		/// </summary>
		public string GetTextSpan(int line, int column, int length)
		{
			if (column < 0)
				column = 0;

			var charIndex = GetCharIndexAt(line, column);
			if (charIndex < 0) {
				return "";
			}

			var text = Buffer.GetText(line, charIndex, length, false);
			if (text.Length < length) {
				var builder = new StringBuilder(text);
				var remaining = length - text.Length;
				for (var nextLine = line + 1; nextLine < Buffer.LineCount; nextLine++) {
					var part = Buffer.GetText(nextLine, 0, remaining, false);
					builder.Append(part);
					remaining -= part.Length;
					if (remaining <= 0)
						break;
				}
				text = builder.ToString();
			}

			if (text.Length > length && length >= 0)
				text = text.Substring(0, length);
			return text;
		}

		/// <summary>
		/// Returns the character at the caret, or the one before it when before is true, or '\0'
		/// when that index lies outside the line. CharIndex is a tab-expanded column, so it is
		/// first mapped back through FindTabColumn and then to a char index.
		/// </summary>
		private char GetCharAtCaret(bool before)
		{
			var shift = before ? 1 : 0;
			var textBuffer = new TextBuffer(ref LineTexts[CurrentLineIndex], null, FileEncoding);
			var length = textBuffer.StringLength;
			var tabColumn = textBuffer.FindTabColumn(CharIndex, EffectiveTabWidth);
			var index = textBuffer.CodePointToCharIndex(tabColumn);
			return (index - shift) < length && (index - shift) >= 0
				? LineTexts[CurrentLineIndex][index - shift]
				: '\0';
		}

		void InvalidateEditor()
		{
			Invalidate();
		}

		public void UpdateScrollPosition()
		{
			var changed = false;

			if (CurrentLineIndex < 0 || CurrentLineIndex >= LineTexts.Length) {
				var maxAnchor = Math.Max(0, (int)Buffer.LineCount - RowHeight);
				var anchor = AnchorIndex + CurrentLineIndex - 1;

				CurrentLineIndex = 1;

				if (anchor < 0) {
					anchor = 0;
					CurrentLineIndex = 0;
				}

				if (anchor > maxAnchor) {
					CurrentLineIndex += anchor - maxAnchor;
					anchor = maxAnchor;
				}

				AnchorIndex = anchor;

				RebuildLineStarts();
				changed = true;
			}

			if (EnsureVisible(AnchorIndex + CurrentLineIndex, Math.Max(0, MarginBottom))) {
				RebuildLineStarts();
				changed = true;
			}

			if (changed)
				Refresh();
		}

		/// <summary>
		/// Both views update while SyncLocked is held, and the earlier value is restored afterwards
		/// rather than cleared.
		/// </summary>
		public void SyncViewWith(EditorBox other)
		{
			var wasActive = DiffColors.SyncLocked;
			// Holding SyncLocked stops SetScrollOffset from re-syncing the partner while
			// both views update.
			DiffColors.SyncLocked = true;
			UpdateScrollPosition();
			other.UpdateScrollPosition();
			DiffColors.SyncLocked = wasActive;
		}

		public void EnsureVisible()
		{
			EnsureVisible(AnchorIndex + CurrentLineIndex, CaretLine + CaretCharWidth, 0, false, false);
		}

		public void EnsureVisible(bool leftMargin, bool rightMargin)
		{
			EnsureVisible(AnchorIndex + CurrentLineIndex, CaretLine + CaretCharWidth, 0, leftMargin, rightMargin);
		}

		public bool EnsureVisible(int line, int column)
		{
			return EnsureVisible(line, column, 0, false, false);
		}

		public bool EnsureVisible(int line, int column, int length)
		{
			return EnsureVisible(line, column, length, false, false);
		}

		public bool EnsureVisible(int line, int column, int length, bool leftMargin, bool rightMargin)
		{
			var leftColumns = leftMargin ? 1 : 0;
			var rightColumns = rightMargin ? 1 : 0;

			var scrolled = false;

			if (line >= 0) {
				var visibleLines = Math.Min(RowHeight, (int)Buffer.LineCount);

				// check if new line is out of current visible line range
				if (line < AnchorIndex || line >= (AnchorIndex + visibleLines)) {
					scrolled = true;

					var maxAnchor = Math.Max(0, (int)Buffer.LineCount - RowHeight);
					AnchorIndex = Math.Min(maxAnchor, Math.Max(0, line - RowHeight / 2));
				}

				CurrentLineIndex = Math.Min(line - AnchorIndex, visibleLines - 1);
			}
			else {
				line = AnchorIndex + CurrentLineIndex;
			}

			MarginRight = AnchorIndex + CurrentLineIndex;

			if (column >= 0) {
				int charIndex;
				int hitColumn, hitSegment, hitOffset;
				line = AnchorIndex + CurrentLineIndex;
				var x = Buffer.GetXPosition(line, column);
				var spanWidth = 0L;
				var lineLength = Buffer.GetLineLength(line, false);

				// The span is cut to the line length, and one wider than the view gets a width
				// just past the view, which counts as too wide.
				if (length > lineLength)
					length = (int)lineLength;

				if (length > 0) {
					var spaceRight = BaseLineHeight + ContentWidth - rightColumns * ReservedColumns - (int)x;
					var viewWidth = ContentWidth;
					var maxWidth = Math.Max(spaceRight, viewWidth);
					if (length > maxWidth)
						spanWidth = maxWidth + 10;
					else
						spanWidth = Buffer.GetXPosition(line, column + length) - Buffer.GetXPosition(line, column);
				}

				// The span counts as visible when it starts right of the left edge (any start
				// counts when not scrolled) and ends inside the right edge, minus the optional
				// margin columns.
				if ((BaseLineHeight + leftColumns * ReservedColumns < x || BaseLineHeight == 0) &&
					x + spanWidth <= BaseLineHeight + ContentWidth - rightColumns * ReservedColumns) {
					charIndex = Buffer.GetCharIndexAtX(line, (int)x, out hitColumn, out hitSegment, out hitOffset);
				}
				else {
					scrolled = true;

					int scrollX;
					// An embedded editor at the end of a line scrolls just enough to show the
					// caret at the right edge, never moving left of the current offset. Otherwise
					// x is placed at half the width, or two thirds when embedded.
					if (IsEmbedded && rightMargin && CaretLine + CaretCharWidth >= lineLength) {
						scrollX = Math.Max(0, (int)x - ContentWidth + 2);
						if (scrollX < BaseLineHeight)
							scrollX = BaseLineHeight;
					}
					else {
						scrollX = Math.Max(0, (int)x - (int)(ContentWidth / (IsEmbedded ? 1.5 : 2)));
					}

					// A span wider than the view starts near the left edge; a narrower one is
					// centred.
					if (length > 0) {
						// text is wider than view
						if (spanWidth > ContentWidth)
							scrollX = Math.Max(0, (int)x - Math.Max(2 * ReservedColumns, ContentWidth / 7));
						else
							scrollX = Math.Max(0, (int)(x + spanWidth / 2 - ContentWidth / 2));
					}

					// CaretLine becomes the first character at the new horizontal offset.
					CaretLine = Buffer.GetCharIndexAtX(line, scrollX, out hitColumn, out hitSegment, out hitOffset);

					BaseLineHeight = scrollX;

					charIndex = Buffer.GetCharIndexAtX(line, (int)x, out hitColumn, out hitSegment, out hitOffset);
				}

				// Counts the code points from the first visible character up to the target, not
				// counting a trailing newline. From these it sets CharIndex as a tab-expanded
				// column and MarginBottom as the caret's character position.
				var visibleText = Buffer.GetText(line, CaretLine, charIndex - CaretLine + 1, true);
				var textBuffer = new TextBuffer(ref visibleText, null, FileEncoding);
				var codePoints = textBuffer.CodePointCount;

				if (visibleText.EndsWith("\n", StringComparison.Ordinal))
					codePoints--;

				var caretOffset = Math.Max(0, Math.Min(charIndex - CaretLine, codePoints));
				CharIndex = textBuffer.TabExpandedIndex(caretOffset, EffectiveTabWidth);
				MarginBottom = CaretLine + caretOffset;
			}
			else
				MarginBottom = CaretLine + CaretCharWidth;

			return scrolled;
		}

		/// <summary>
		/// Hides the horizontal and vertical bars when they exist.
		/// </summary>
		public void HideAutoComplete()
		{
			if (horizontalBar != null)
				horizontalBar.Hide();
			if (VerticalBar != null)
				VerticalBar.Hide();
		}

		/// <summary>
		/// Sets the horizontal scroll offset in pixels. CaretX moves by the opposite amount so the
		/// caret stays on the same character: going from 100 to 40 gives delta 60. When
		/// EnsureLineData changes the first visible character, CharIndex is adjusted by the
		/// tab-expanded width of the characters that scrolled in or out.
		/// </summary>
		public void SetScrollOffset(int offset)
		{
			var delta = BaseLineHeight - offset;
			CaretX += delta;
			BaseLineHeight = offset;

			var previousCaretLine = CaretLine;
			EnsureLineData();
			var shift = previousCaretLine - CaretLine;
			if (shift != 0) {
				if (shift < 0) {
					var removedText = Buffer.GetText(AnchorIndex + CurrentLineIndex, previousCaretLine, -shift, false);
					var removedBuffer = new TextBuffer(ref removedText, null, FileEncoding);
					var removedColumns = removedBuffer.TabExpandedIndex(-shift, EffectiveTabWidth);
					CharIndex -= removedColumns;
				}
				else {
					var addedText = Buffer.GetText(AnchorIndex + CurrentLineIndex, CaretLine, shift, false);
					var addedBuffer = new TextBuffer(ref addedText, null, FileEncoding);
					var addedColumns = addedBuffer.TabExpandedIndex(shift, EffectiveTabWidth);
					CharIndex += addedColumns;
				}
			}

			PlaceSystemCaret(CaretX, CaretY);

			Refresh();

			UpdateStatusText();

			// Passes the same delta to the partner editor, clamped at 0, posted through
			// BeginInvoke. The partner's isSyncing flag stops it from posting back.
			if (!DiffColors.SyncLocked && !isSyncing && IsCollapsed2) {
				Action syncPartner = () => {
					if (IsDisposed)
						return;
					var partner = Engine.GetOtherEditor(this);
					partner.isSyncing = true;
					partner.SetScrollOffset(Math.Max(partner.BaseLineHeight - delta, 0));
					partner.isSyncing = false;
				};
				var asyncResult = BeginInvoke(syncPartner);
				Context.Context.ServerController.TrackInvoke(asyncResult, this, this);
			}
		}

		/// <summary>
		/// Shows or hides the horizontal bar, sets its range from the widest line, and resizes the
		/// box to leave room for it. It does nothing before initialization, for a floating bar
		/// without a split, or without a bar.
		/// </summary>
		public void UpdateScrollBar()
		{
			if (!isInitialized) {
				return;
			}

			if (FloatingScrollBar && !(Context.SplitPanel != null && Context.SplitPanel.IsSplit)) {
				return;
			}

			var bar = horizontalBar;
			if (bar == null) {
				return;
			}


			// visible?
			bar.ForceHandleCreation();
			var visible = bar.Visible;
			var maxWidth = Buffer.MaxWidth;
			if (maxWidth < ContentWidth - ReservedColumns) {
				// hide
				bar.Hide();
				visible = false;
			}
			else {
				// still visible: update scroll properties
				var maximum = (int)maxWidth - ContentWidth / 2 + bar.LargeChange - 1;
				if (maximum <= 0) {
					bar.Hide();
					visible = false;
				}
				else {
					bar.Maximum = maximum;

					// A floating bar sits just below the box at its width, in the parent of
					// Context.Grid, and is brought to the front.
					if (FloatingScrollBar) {
						bar.borderColor = Context.SplitPanel.Style.LineColor;

						// update position
						bar.Location = new Point(Left, Top + Height);
						bar.Size = new Size(Width, bar.Height);

						var container = Context.Grid.Parent;
						if (container != null) {
							if (bar.Parent != container)
								bar.Parent = container;
						}

						bar.BringToFront();
					}

					bar.Show();

					visible = true;
				}

				// check for valid value
				if (BaseLineHeight < bar.Minimum)
					bar.Value = bar.Minimum;

				if (BaseLineHeight >= bar.Minimum && BaseLineHeight <= bar.Maximum)
					bar.Value = BaseLineHeight;

				if (BaseLineHeight > bar.Maximum)
					bar.Value = bar.Maximum;
			}

			// The height is taken from the parent, or from the box itself, less bottomMargin and
			// less the bar when it shows. With a floating bar the height is left unchanged.
			int height;
			if (Parent != null)
				height = Parent.Height - bottomMargin;
			else
				height = Height - bottomMargin;

			if (visible)
				height -= bar.Height;
			if (FloatingScrollBar)
				height = Height;

			if (Height != height)
				Height = height;
		}
	};
}
