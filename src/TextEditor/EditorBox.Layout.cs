/*
 * Lays out an editor's vertical scroll bar and the 10-pixel strip beside it, paints a per-line
 * flag overview into that strip in compare mode, and keeps a paired editor scrolled to the
 * matching lines. AnchorIndex is the top visible line and CurrentLineIndex the caret row relative
 * to it, so their sum is the absolute caret line that status text, selection anchors and the
 * partner sync all use. Scrolling runs in a fixed order: the partner is queued to sync,
 * RedrawEditor rebuilds the cached visible lines through EnsureLineData and ComputeLineOffsets,
 * and UpdateLineLayout then derives the caret pixel position and the status text. The isSyncing
 * flag stops a synced partner from syncing back. The file also saves the buffer in chunks,
 * measures font metrics, runs schema validation on a worker thread and sets the compare toolbar
 * buttons.
 */
namespace TextEditor
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.Xml.Serialization;
    using System.ComponentModel.Design;
    using System.Media;
    using XmlEditor;

    public partial class EditorBox : RichTextBox
    {
        /// <summary>
        /// Paints a bitmap that maps every buffer line onto the track height of the scroll bar,
        /// coloured by the engine's line flags. It draws only when the context is in compare mode,
        /// the bar is requested visible and the flag array has one entry per line (its length
        /// equals ByteLength). Outside compare mode, or when the bar is hidden, the strip's width
        /// is set to 0 to hide it. If the engine is missing or the flags don't match, the strip
        /// keeps its size and its previous image.
        /// </summary>
        private void DrawOverviewBar()
        {
            BorderedVScrollBar container        = this .VerticalBar  ;
            var                lineNumberCanvas = this .scrollBarCover;
            if ( (Context          != null) &&
                 (lineNumberCanvas != null)    )
            {
                // The strip is sized to the bar's track, which is the bar height minus the two
                // arrow buttons, and it is shifted down by one arrow height so that its rows line
                // up with the thumb travel.
                if ( (Context.IsTextCompare          ) &&
                     (container.RequestedVisible) )
                {
                    lineNumberCanvas.Width = 10;
                    lineNumberCanvas.Height = container.Height - 2 * SystemInformation.VerticalScrollBarArrowHeight;
                    // A bar Left of at most 11 means the bar sits at the left edge. It is then
                    // moved to x = 10 so that the 10-pixel strip fits at x = 0 to its left.
                    // Otherwise the strip goes one pixel to the right of the bar.
                    if ( container.Left > 11 )
                    {
                        lineNumberCanvas.Location = new Point( container.Right  + 1,
                                                               container.Top + SystemInformation.VerticalScrollBarArrowHeight );
                    }
                    else
                    {
                        container.Left = 10;
                        lineNumberCanvas.Location = new Point( 0, container.Top + SystemInformation.VerticalScrollBarArrowHeight );
                    }
                    var v = Engine;
                    if (v != null)
                    {
                        bool l;
                        var y = UiHelper.GetThumbAreaHeight(container);
                        // The out flag l reports whether the flags are valid. When it is false,
                        // nothing is drawn and the old image stays.
                        var x = v.GetLineFlags(this, out l);
                        if ((l) && (x != null) && (x.Length == ByteLength))
                        {
                            var w = lineNumberCanvas.Width;
                            var w0 = w >> 1;
                            var h = lineNumberCanvas.Height;
                            var n = Math.Max(1, (int)(ByteLength - RowHeight));
                            var m = Math.Max(1, RowHeight);
                            var sx = ((double)h - y) / n;
                            var sy = (double)y / m;
                            // Rounding can make pos reach exactly h, so the array has one spare
                            // slot. That slot is folded into the last real row after the loop.
                            var a = new byte[h + 1];
                            Array.Clear(a, 0, h);
                            var pos = 0D;
                            for (var i = 0; i < ByteLength; i++)
                            {
                                // v1 and v2 are the rounded pixel start and end of line i. Flags
                                // are OR-ed in, so a pixel that covers several lines shows the
                                // union of their bits.
                                var v1 = (int)(pos + 0.5);
                                pos += (i < n) ? sx : sy;
                                var b = x[i];
                                if (b != 0)
                                {
                                    var v2 = (int)(pos + 0.5);
                                    // A line that spans at most one pixel marks only its start
                                    // pixel. A taller line marks every pixel from v1 up to v2 - 1.
                                    if (v1 + 1 >= v2)
                                        a[v1] |= b;
                                    else
                                    {
                                        for (var j = v1; j < v2; j++)
                                        {
                                            a[j] |= b;
                                        }
                                    }
                                }
                            }
                            a[h - 1] |= a[h];
                            var bmp = new Bitmap(w, h);
                            using (var g = Graphics.FromImage(bmp))
                            {
                                g.Clear(lineNumberCanvas.BackColor);
                                var ldp = DiffColors.LeftDiffColor;
                                var hdp = DiffColors.RightDiffColor;
                                var fil = DiffColors.FilledColor;
                                var ldpPen = new Pen(ldp);
                                var hdpPen = new Pen(hdp);
                                var filPen = new Pen(fil);
                                var pen = hdpPen;
                                var ldpBrush = new SolidBrush(ldp);
                                var hdpBrush = new SolidBrush(hdp);
                                var filBrush = new SolidBrush(fil);
                                Brush brush = hdpBrush;
                                // Consecutive rows with the same flag value are merged into one
                                // run (row to row1) and drawn with a single call. The loop then
                                // jumps past the run.
                                for (var row = 0; row < h; row++)
                                {
                                    if (a[row] != 0)
                                    {
                                        var b = a[row];
                                        var row1 = row;
                                        for (; (row1 + 1 < h) && (a[row1 + 1] == b); row1++) ;
                                        // Bit 4 selects the filled colour and is then masked off,
                                        // so the remaining bits 1 and 2 decide the rest. Traced: 4
                                        // alone draws filled, 1 or 5 draws the left colour, 2 or 6
                                        // draws the right colour, and 3 or 7 draws split halves,
                                        // left on the left and right on the right. Because of
                                        // this, the brush left over from an earlier run never
                                        // affects the result.
                                        if ((b & 4) != 0)
                                        {
                                            brush = filBrush;
                                            pen = filPen;
                                            b &= 3;
                                        }
                                        if ((b & 2) != 0)
                                        {
                                            brush = hdpBrush;
                                            pen = hdpPen;
                                        }
                                        if (b < 3)
                                        {
                                            // A run of one pixel is drawn as a line, and a longer
                                            // run is filled as a rectangle of height row1 - row.
                                            if (row == row1)
                                                g.DrawLine((b == 1) ? ldpPen : pen, 0, row, w - 1, row1);
                                            else
                                                g.FillRectangle((b == 1) ? ldpBrush : brush, 0, row, w, row1 - row);
                                        }
                                        else if (row == row1)
                                        {
                                            // Value 3 splits the strip at w0 (half the width): the
                                            // left-diff colour goes on the left and the right-diff
                                            // colour on the right.
                                            g.DrawLine(ldpPen, 0, row, w0 - 1, row1);
                                            g.DrawLine(pen, w0, row, w, row1);
                                        }
                                        else
                                        {
                                            g.FillRectangle(ldpBrush, 0, row, w0, row1 - row);
                                            g.FillRectangle(brush, w0, row, w0, row1 - row);
                                        }
                                        row = row1;
                                    }
                                }
                            }
                            // The new bitmap replaces the strip image on every call that gets this
                            // far.
                            lineNumberCanvas.Image = bmp;
                            return;
                        }
                    }
                }
                else
                {
                    lineNumberCanvas.Width = 0;
                }
            }
            return;
        }

        /// <summary>
        /// Recomputes the scroll bar range, its visibility and side, and the editor's width and
        /// left offset. It then draws the overview strip and, if the bar position differed from the
        /// top line, syncs the partner editor. It does nothing before initialisation. With a
        /// floating bar, it also does nothing unless the scheme enables synced scrolling.
        /// </summary>
        public void RefreshScrollLayout()
        {
            if (! isInitialized )
            {
                return;
            }
            if (FloatingScrollBar)

            {
                if (!Context.Scheme.SyncScrolling)
                {
                    return;
                }
            }
            var scrollBarV = VerticalBar;
            if ( scrollBarV == null)
            {
                return;
            }

            var lineNumberCanvas = scrollBarCover;
            if (lineNumberCanvas != null)
            {
                // The strip is 10 pixels wide only in IsCollapsed2 mode while the bar is visible;
                // otherwise its width is 0.
                lineNumberCanvas.Width = ((IsCollapsed2) && (scrollBarV.RequestedVisible)) ? 10 : 0;
            }
            // A bar X of at most 11 means the bar is on the left. It sits at 10 there, next to the
            // 10-pixel strip.
            var w = (scrollBarV.Location.X <= 11);
            var c = scrollBarV.RequestedVisible;
            var pageSize = scrollBarV.LargeChange;
            // v - pageSize + 1 equals LineCount - RowHeight, the last top line that still fills a
            // page. v < pageSize means all lines fit on screen. Example: 30 lines with RowHeight
            // 40 and pageSize 40 gives v = 29, so the bar is hidden. 100 lines gives Maximum = 99.
            var v = (Buffer.LineCount - RowHeight + pageSize - 1);
            if (v < pageSize)
            {
                scrollBarV.RequestedVisible = false;
                c = false;
            }
            else
            {
                scrollBarV.Maximum = (int)v;
                scrollBarV.RequestedVisible = true;
                c = true;
            }
            // sv is captured before Value is overwritten, so it records whether the bar lagged
            // behind AnchorIndex. Only then is a partner sync triggered at the end.
            var sv = (scrollBarV.Value != AnchorIndex);
            // Value is assigned only when AnchorIndex lies within Minimum..Maximum. Otherwise the
            // bar keeps its old value.
            if ((AnchorIndex >= scrollBarV.Minimum) && (AnchorIndex <= scrollBarV.Maximum))
            {
                scrollBarV.Value = AnchorIndex;
            }
            // A visible floating bar is placed just right of the editor with the same top and
            // height. It is moved to the parent of the context's Grid so that it can overlap, and
            // the method returns early, skipping the width adjustment and the sync.
            if (FloatingScrollBar)
            {
                if (c)
                {
                    scrollBarV.Location = new Point(Left + Width, Top);
                    scrollBarV.Size = new Size(scrollBarV.Width, Height);
                    var splitContainer = Context.Grid;
                    var splitterParent = splitContainer.Parent;
                    if ((splitterParent != null) && (scrollBarV.Parent != splitterParent))
                    {
                        scrollBarV.Parent = splitterParent;
                    }
                    scrollBarV.BringToFront();
                    scrollBarV.Show();
                    return;
                }
            }
            // A docked editor takes its parent's width minus the bar and strip. Example: a parent
            // of 500 with a 17-pixel bar and a 10-pixel strip gives Width 473, and, with the bar
            // on the left, Left 27.
            var referenceWidth = (Parent != null && !FloatingScrollBar) ? Parent.Width : Width;

            if (c)
            {
                var lineNumberWidth = IsCollapsed2 ? 10 : 0;
                referenceWidth -= scrollBarV.Width + lineNumberWidth;
                if (w)
                {
                    Left = scrollBarV.Width + lineNumberWidth;
                }
                DrawOverviewBar();
            }
            else
            {
                if (w)
                {
                    Left = 0;
                }
                scrollBarV.Hide();
            }

            if (Width != referenceWidth)
            {
                Width = referenceWidth;
            }

            // The sync is skipped while this editor is itself being synced by its partner
            // (isSyncing). That stops the two views from bouncing scroll requests back and forth.
            if (!DiffColors.CursorAtLastEdit && !isSyncing)
            {
                if (sv)
                {
                    SyncScrollAsync(false);
                }
            }
        }

        /// <summary>
        /// Makes newIndex the top line while keeping the caret on the same absolute line, then
        /// syncs the partner, redraws and recomputes the caret.
        /// </summary>
        public void ScrollToLine(int newIndex)
        {
            // Adding the top-line difference to CurrentLineIndex keeps AnchorIndex +
            // CurrentLineIndex constant. Example: top 10 and caret row 5 (absolute 15), scrolled
            // to top 12, gives caret row 3, still absolute 15.
            var increment = AnchorIndex - newIndex;

            if (increment == 0)
            {
                return;
            }
            CurrentLineIndex += increment;
            AnchorIndex = newIndex;

            /* Scroll content */
            SyncScrollAsync(true);
            // The redraw rebuilds the cached line data that UpdateLineLayout reads. That is why it
            // comes before the caret update.
            RedrawEditor();

            /* Update highlighting and row/col counters if required */
            UpdateLineLayout();
        }

        /// <summary>
        /// Scrolls the paired view so its top matches this view's top line. It only does so when
        /// the partner's caret has left the matching range or when force is set. MapLine
        /// uses 1-based lines, hence the +1 and -1; a negative result means no matching line, and
        /// then nothing is done.
        /// </summary>
        public void SyncScrollAsync(bool force)
        {
            // No sync happens while the cursor-at-last-edit option is on, while this editor is
            // being synced, outside IsCollapsed2 mode, or with a negative top line.
            if ((!DiffColors.CursorAtLastEdit) &&
                (!isSyncing)                &&
                (IsCollapsed2)              &&
                (AnchorIndex >= 0)              )
            {
                var startRow = AnchorIndex;
                // stopRow is the last visible row, clamped to the last buffer line and never below
                // 0.
                var stopRow = Math.Max( Math.Min(AnchorIndex + RowHeight, (int)Buffer.LineCount - 1), 0);
                var targetRow = Engine.MapLine(this, startRow + 1) - 1;
                if (targetRow >= 0)
                {
                    var partner = Engine.GetOtherEditor(this);
                    var partnerStopRow = Engine.MapLine(this, stopRow + 1) - 1;
                    var partnerLastRow = Math.Max(Math.Min(partner.AnchorIndex + partner.RowHeight, (int)partner.Buffer.LineCount - 1), 0);
                    // The partner's absolute caret line is clamped to its visible range. The
                    // partner counts as showing the matching region when that caret falls between
                    // the mapped top and bottom rows.
                    var partnerCaretRow = Math.Min(Math.Max(partner.AnchorIndex + partner.CurrentLineIndex, partner.AnchorIndex), partnerLastRow);
                    var caretVisible = (partnerCaretRow >= targetRow) && (partnerCaretRow <= partnerStopRow);
                    if (!caretVisible || force)
                    {
                        // The partner is changed later on the UI thread through BeginInvoke. The
                        // lambda therefore checks IsDisposed and reads the partner's line count
                        // only when it runs.
                        Action scrollPartner = () =>
                        {
                            if (!IsDisposed)
                            {
                                // Clamping to LineCount - RowHeight keeps the partner's last page
                                // full instead of scrolling past its end. The captured targetRow
                                // is changed in place.
                                var lastTop = Math.Max((int)partner.Buffer.LineCount - partner.RowHeight, 0);
                                if (targetRow > lastTop)
                                {
                                    targetRow = lastTop;
                                }
                                // isSyncing is held on the partner around its redraw, so any
                                // SyncScrollAsync or RefreshScrollLayout call on the partner in
                                // that window does not sync back. The caret row gets the same
                                // top-line adjustment that ScrollToLine uses.
                                partner.isSyncing = true;
                                var increment = partner.AnchorIndex - targetRow;
                                partner.CurrentLineIndex += increment;
                                partner.AnchorIndex = targetRow;
                                partner.RedrawEditor();
                                partner.UpdateLineLayout();
                                partner.isSyncing = false;
                            }
                        };
                        // The async result is handed to the server controller's TrackInvoke
                        // together with this editor.
                        var result = BeginInvoke(scrollPartner);
                        Context.Context.ServerController.TrackInvoke(result, this, this);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the scroll bar to the left (toLeft) or right edge of the editor and shifts the
        /// editor to make room, then repaints the strip, whose placement depends on the bar's side.
        /// The bar's Left compared with 11 tells which side it is on now, so a bar already on the
        /// requested side is left alone.
        /// </summary>
        public void AdjustScrollBarPosition(bool toLeft)
        {
            var container = VerticalBar;
            if (container == null)
            {
                return;
            }
            var lineNumberCanvas = scrollBarCover;
            if (lineNumberCanvas != null)
            {
                lineNumberCanvas.Width = ((IsCollapsed2) && (container.RequestedVisible)) ? 10 : 0;
            }
            var lineNumberWidth = IsCollapsed2 ? 10 : 0;
            // Moving right puts the bar at the editor's Right. If the editor had been pushed right
            // (Left > 11), it is pulled back by the bar width plus the strip width.
            if (!toLeft)
            {
                if (container.Left < 11)
                {
                    container.Left = Right;
                    if (Left > 11)
                    {
                        Left -= container.Width + lineNumberWidth;
                    }
                }
            }
            else
            {
                // Moving left puts the bar at the editor's old Left. When the bar is visible, the
                // editor is then pushed right by the bar width.
                if (container.Left > 11)
                {
                    container.Left = Left;
                    if (container.RequestedVisible)
                    {
                        Left += container.Width;
                    }
                }
            }

            DrawOverviewBar();
        }

        /// <summary>
        /// Computes the caret pixel position from the cached line text, updates the selection
        /// anchor and margins, and refreshes the status text. It needs LineTexts and LineOffsets
        /// from RebuildLineStarts first.
        /// </summary>
        public void UpdateLineLayout()
        {
            if ((CurrentLineIndex < 0) || (CurrentLineIndex >= LineTexts.Length))
            {
                // Caret can be out of the screen
                // when pressing ctrl+End or ctrl+Home.
                CaretY = int.MinValue;
                PlaceSystemCaret(CaretX, CaretY);
                return;
            }
            // TabExpandedIndex turns CaretCharWidth into an index into the line as it is measured,
            // with tabs widened to EffectiveTabWidth.
            var lineBuffer = new TextBuffer(ref LineTexts[CurrentLineIndex], null, FileEncoding);
            var charIndex = 0;
            charIndex = lineBuffer.TabExpandedIndex((int)CaretCharWidth, (int)EffectiveTabWidth);
            CharIndex = charIndex;
            var row = CurrentLineIndex;
            System.Drawing.Size sz;
            sz = new Size();
            // Tabs are replaced by EffectiveTabWidth spaces so that the measured positions match
            // the expanded index.
            var pStr = new string(' ', (int)EffectiveTabWidth);
            var line = LineTexts[row].Replace("\t", pStr);
            var PosVals = MeasureCharacterPositions(ref line, ref sz);
            var PxOffset = 0;
            var bytes = Encoding.UTF32.GetBytes(line);
            // Each UTF32 char uses 4 bytes
            var nBytes = Math.Min(4 * (int)charIndex, bytes.Length);
            // The first charIndex UTF-32 code points are recounted as UTF-16 chars, so a character
            // outside the Basic Multilingual Plane counts as two. Example: "a😀b" with charIndex 2
            // gives 8 bytes and 3 chars.
            var nUtf32Chars = Encoding.UTF32.GetCharCount(bytes, 0, nBytes);
            // The measured position of the last char before the caret gives the x offset. At
            // column 0, or when no positions were measured, the offset stays 0.
            if ((PosVals != null) && (PosVals.Length > ((int)nUtf32Chars - 1)) && ((int)nUtf32Chars > 0))
            {
                PxOffset = PosVals[nUtf32Chars - 1];
            }
            // The row's start x from LineOffsets plus the in-line offset gives CaretX. CaretY is
            // the row times the per-row height held in CharWidth.
            CaretX = (int)LineOffsets[row] + PxOffset;
            CaretY = (int)(row * CharWidth);
            RestoreCaret();
            // With no selection and no unsaved edits, the first anchor follows the caret's
            // absolute line and column, and any selection is cleared.
            if (!FirstRangeChanged && !IsDirty)
            {
                AnchorLines[0] = AnchorIndex + CurrentLineIndex;
                AnchorColumns[0] = CaretLine + CaretCharWidth;
                ClearSelection();
            }
            // MarginRight and MarginBottom store the absolute caret line and column.
            // UpdateStatusText falls back to MarginBottom when the caret row is off the cached
            // lines.
            MarginRight = AnchorIndex + CurrentLineIndex;

            MarginBottom = (int)CaretLine + CaretCharWidth;
            UpdateStatusText();
        }

        public void RedrawEditor()
        {
            // The line data is rebuilt before Refresh so that painting sees the current top line.
            EnsureLineData();
            Refresh();
            UpdateStatusText();
        }

        // Update buffered text data if original text has been changed
        public void EnsureLineData()
        {
            // ComputeLineOffsets returns null when the top line is out of range. In that case,
            // UpdateScrollPosition is called and the rebuild is tried once more, and LineOffsets
            // stays null if it still fails.
            RebuildLineStarts();
            if (LineOffsets == null)
            {
                UpdateScrollPosition();
                RebuildLineStarts();
            }
        }

        /// <summary>
        /// Refills LineOffsets, lineWidths, lineHeights, lineSpacing and LineTexts for the rows
        /// starting at AnchorIndex.
        /// </summary>
        public void RebuildLineStarts()
        {
            LineOffsets = ComputeLineOffsets(AnchorIndex, BaseLineHeight, ref lineWidths, ref lineHeights, ref lineSpacing, ref LineTexts);
        }

        /// <summary>
        /// Fetches the text and row info for RowHeight + 1 buffer lines starting at firstRow and
        /// returns each row's start value from GetRowInfo. The four ref arrays are replaced with
        /// new ones of the same length. It returns null, leaving the arrays untouched, when
        /// firstRow is negative or greater than LineCount.
        /// </summary>
        public int[] ComputeLineOffsets(int firstRow, int baseHeight, ref int[] widths, ref int[] heights, ref int[] spacings, ref string[] texts)
        {
            bool widthChanged = false;
            if ((firstRow < 0) || (firstRow > Buffer.LineCount))
            {
                return null;
            }
            string line;
            int[] PositionArr;
            bool checkWidth = false;
            // One extra row covers a partly visible row at the bottom.
            var numRows = (RowHeight + 1);
            var lRowsMx = FontMetricSize + 1;
            PositionArr = new int[numRows];
            texts = new string[numRows];
            widths = new int[numRows];
            heights = new int[numRows];
            spacings = new int[numRows];
            // The widest-line check runs only when BaseLineHeight is within 2 * ContentWidth of
            // the buffer's MaxWidth.
            if (BaseLineHeight >= (Buffer.MaxWidth - 2 * ContentWidth))
            {
                checkWidth = true;
            }
            var index = firstRow;
            var slot = 0;
            int row, lBytes, col, isZeroLn;
            while (index < (firstRow + numRows))
            {
                // A negative row from GetRowInfo marks a row without text. Its info is stored
                // negated and its text is empty.
                row = Buffer.GetRowInfo(index, baseHeight, out isZeroLn, out col, out lBytes);
                PositionArr[slot] = lBytes;
                // A negative lBytes asks GetText for one more unit.
                var zeroLnFlag = (lBytes < 0) ? 1 : 0;
                if (row < 0)
                {
                    line = "";
                    texts[slot] = line;
                    widths[slot] = -row;
                    heights[slot] = -isZeroLn;
                    spacings[slot] = -col;
                }
                else
                {
                    line = Buffer.GetText((long)index, (int)row, lRowsMx + zeroLnFlag, true);
                    var growCount = 0;
                    // A line that came back without its newline and still measures narrower than
                    // ContentWidth is fetched again with double the length. Example:
                    // FontMetricSize 79 gives 80, then 160, 320, 640, 1280 and at most 2560. The
                    // loop stops early when nothing new comes back. lRowsMx is not reset between
                    // rows, so later rows start from the grown size.
                    while ((line.Length > 0) && (!line.EndsWith("\n", StringComparison.Ordinal)))
                    {
                        if ((growCount > 4) || (GetTextWidth(ref line, null) >= ContentWidth))
                        {
                            break;
                        }
                        lRowsMx *= 2;
                        var len = line.Length;
                        line = Buffer.GetText((long)index, (int)row, lRowsMx, true);
                        if (line.Length == len)
                        {
                            // No new data is returned => break.
                            break;
                        }
                        growCount++;
                    }
                    texts[slot] = line;
                    widths[slot] = (int)row;
                    heights[slot] = (int)isZeroLn;
                    spacings[slot] = (int)col;
                    if (checkWidth)
                    {
                        var n = 0;
                        int block, ch, offset;
                        var lB0 = Buffer.GetXPosition(index, -1);
                        // A line wider than the recorded MaxWidth updates the buffer's widest-line
                        // record, including its offset from the segment table or 0 if no segment
                        // is found. UpdateScrollBar then runs once after the loop.
                        if (lB0 > Buffer.MaxWidth)
                        {
                            widthChanged = true;
                            Buffer.MaxWidthRow = firstRow;
                            Buffer.MaxWidth = lB0;
                            if (Buffer.FindSegment((long)index, ref n, out block, out ch))
                            {
                                offset = Buffer.Segments[block].Offsets[ch];
                            }
                            else
                            {
                                offset = 0;
                            }
                            Buffer.MaxWidthOffset = offset;
                        }
                    }
                }

                // The text of the row at marginRight is kept in fallbackText.
                if (index == marginRight)
                {
                    fallbackText = texts[slot];
                }

                index += 1;
                slot += 1;
            }
            if (widthChanged)
            {
                UpdateScrollBar();
            }
            return PositionArr;
        }

        /// <summary>
        /// Writes "Line: N Position: M" with a 1-based line. In selection mode it also writes a
        /// span summary to the context's span label. Any exception is swallowed so that a status
        /// update never throws.
        /// </summary>
        public void UpdateStatusText()
        {
            if (LineTexts == null)
            {
                return;
            }
            if (statusLabel != null)
            {
                try
                {
                    var status = "Line: " + (AnchorIndex + CurrentLineIndex + 1).ToString() + " Position: ";
                    // When the caret row is outside the cached rows, the column saved in
                    // MarginBottom is shown instead.
                    if ((CurrentLineIndex >= 0) && (CurrentLineIndex < lineWidths.Length))
                    {
                        status += (CaretLine + CaretCharWidth).ToString();
                    }
                    else
                    {
                        status += MarginBottom.ToString();
                    }
                    statusLabel.Text = status;
                    int caretRow, caretCol, anchorRow, anchorCol;
                    if (FirstRangeChanged)
                    {           //  Get selection caretSpan.
                        GetSelectionBounds(out caretRow, out caretCol, out anchorRow, out anchorCol);
                        status = "";
                        // The first two out values are treated as the first and last selected
                        // rows, inclusive. A last row selected only up to column 0 is not counted.
                        // If one row then remains, the end column becomes that row's length.
                        var nRows = caretCol - caretRow + 1;

                        // If the bottom selection line is not a full line, then we have to subtract nlines by 1.
                        if (anchorCol == 0)
                        {
                            nRows--;
                            if ((nRows == 1) && (anchorCol == 0))
                            {
                                anchorCol = (int)Buffer.GetLineLength(caretRow, false);
                            }
                        }
                        // One row shows "Chars:n" only for more than one character. Example: rows
                        // 3 to 5 ending at column 0 give nRows 2 and "Rows:2".
                        if (nRows <= 1)
                        {
                            var nChars = anchorCol - anchorRow;
                            if (nChars > 1)
                            {
                                status = "Chars:" + nChars.ToString();
                            }
                        }
                        else if (nRows > 1)
                        {
                            status = "Rows:" + nRows.ToString();
                        }
                        Context.SpanLabel.Text = status;
                    }
                    else
                    {
                        Context.SpanLabel.Text = "";
                    }
                }
                catch
                {
                }
            }
            return;
        }

        /// <summary>
        /// Writes the preamble and then the whole buffer to fileName in chunks of up to 5000000
        /// bytes and returns the name it used. A name without a directory separator is replaced by
        /// the stream's full path.
        /// </summary>
        public string SaveToFile(string fileName)
        {
            var converted = false;
            var renamed = false;
            // Renamed is true when the target differs from the converter's file name, ignoring
            // case.
            if (Converter != null)
            {
                converted = Converter.IsConverted;
                if (string.Compare(fileName, Converter.FileName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    renamed = true;
                }
            }
            var filenameTemp = fileName;
            // A converted file saved under its own name is written to a temporary name first.
            // After the converter is closed, the original is deleted and the temporary file is
            // moved into its place.
            if ((converted) && (!renamed))
            {
                filenameTemp = fileName + "..$$ximple";
            }
            using (var stream = new FileStream(filenameTemp, FileMode.Create, FileAccess.Write))
            {
                if ((!fileName.Contains("\\")) &&
                    (!fileName.Contains("/"))    )
                {
                    fileName = stream.Name;
                }
                // The stored preamble (BOM) goes first, and only when it is non-empty.
                if (preamble.Length > 0)     // BOM
                {
                    stream.Write(preamble, 0, preamble.Length);
                }
                var saver = new SaveBuffer(5000000, FileEncoding, Context);
                var eof = Buffer.ReadInto((long)0, (int)0, saver);
                stream.Write(saver.Data, 0, saver.Count);
                // ReadInto reports end of file. Each call continues from the saver's next line and
                // column, and every chunk it fills is written before the next call.
                while (!eof)
                {
                    eof = Buffer.ReadInto(saver.NextLine, (int)saver.NextColumn, (int)0, saver, 0L, 0);
                    stream.Write(saver.Data, 0, saver.Count);
                }
                saver.Dispose();
            }
            // After a converted save, the buffer is marked saved at the preamble length, the
            // renderer is reset, and the converter is reopened on the new file. If reopening
            // fails, a message is shown and the active tab is closed.
            if (converted)
            {
                Converter.Close();
                Buffer.MarkSaved( preamble.Length );
                if (Renderer != null)
                {
                    Renderer.ResetTo(-1);
                }
                Exception error = null;
                if (!renamed)
                {
                    File.Delete(fileName);
                    File.Move(filenameTemp, fileName);
                    error = Converter.Reopen();
                }
                else
                {
                    Converter.FileName = fileName;
                    error = Converter.Reopen();
                }
                if (error != null)
                {
                    var closeMessage = Environment.NewLine + "The file will be closed now.";
                    UiHelper.ShowMessage(8, "Open File Error", error.Message + closeMessage, MessageBoxButtons.OK);
                    var TStrip = Context.HostForm;
                    if (TStrip != null)
                    {
                        TStrip.CloseTab(TStrip.ActiveTabControl.SelectedTab);
                    }
                }
            }
            return fileName;
        }

        /// <summary>
        /// Measures character metrics with TextRenderer.
        /// </summary>
        private void MeasureFontMetrics()
        {
            var g           = CreateGraphics();
            var W1Size      = TextRenderer.MeasureText(g, new string('W', 1), Font);
            var W2Size      = TextRenderer.MeasureText(g, new string('W', 2), Font);
            // A W after the tabs keeps them from being trailing white space, which Mono leaves out.
            var tabSizeNoPr = TextRenderer.MeasureText(g, "\tW", Font, new Size(0, 0), textFormatFlags);
            var tabSizeWiPr = TextRenderer.MeasureText(g, "\t\tW", Font, new Size(0, 0), textFormatFlags);
            var sSpaceSize  = TextRenderer.MeasureText(g, " ", Font, new Size(0, 0), textFormatFlags);
            // The width of "WW" minus the width of "W" gives one character's advance without the
            // padding that a single measurement includes. The same trick gives the dot advance
            // further down.
            var dx          = W2Size.Width - W1Size.Width;
            var dy          = W2Size.Height;
            startLine      = (int)(dx + 0.1);
            columnOffset   = (int)(dy + 0.1);
            // The width added by a second tab, divided by a space width, gives the spaces per tab.
            // Example: 64 px against 32 px with 8-px spaces gives 4.
            tabSize        = (int)((tabSizeWiPr.Width - tabSizeNoPr.Width + 0.1) / sSpaceSize.Width);
            var dotsW1Size     = TextRenderer.MeasureText(g, new string('.', 1), Font);
            var dotsW2Size     = TextRenderer.MeasureText(g, new string('.', 2), Font);
            var dxx            = (double)(dotsW2Size.Width - dotsW1Size.Width);
            // The dot advance is kept at 1 or more.
            endLine            = Math.Max(1, (int)dxx);
            g.Dispose();
        }

        public ulong GetLineState(int line, DiagramStyle style)
        {
            return Buffer.GetLineState(line, style);
        }

        public void ApplyRenderOptions(DiagramStyle style)
        {
            Buffer.ApplyRenderOptions(Buffer.ActiveLine, 0, -1, style, false);
        }

        public void ApplyEditRange(ref SequenceTable table, int start, int length, int offset,
                                   bool notify)
        {
            Buffer.ApplyEditRange(ref table, start, length, offset, notify);
        }

        public Point GetPositionPoint(int position, EditorBox editor, int column, DiagramStyle style,
                                      out bool atLineEnd, out bool beyondText)
        {
            return Buffer.GetPositionPoint(position, editor, column, style, out atLineEnd,
                                           out beyondText);
        }

        /// <summary>
        /// Takes a write token from the host's render cache and stores it in locationToken, which
        /// is -1 when none is held. ReleaseLocation or ValidateDocumentAsync must give it back.
        /// </summary>
        public void CaptureLocation()
        {
            locationToken = -1;
            if (IsCoreReady)
            {
                locationToken = Context.HostForm.RenderCache.EnterWrite(this);
            }
        }

        /// <summary>
        /// Returns the token from CaptureLocation and marks it as no longer held.
        /// </summary>
        public void ReleaseLocation()
        {
            if (IsCoreReady)
            {
                Context.HostForm.RenderCache.ExitWrite(locationToken);
                locationToken = -1;
            }
        }

        /// <summary>
        /// Gives back the render cache write token and, in text view, restarts schema validation on
        /// a new worker thread. In compare mode it repaints both panes under a begin/end update
        /// pair, then refreshes the toolbar.
        /// </summary>
        public void ValidateDocumentAsync()
        {
            if (IsCoreReady)
            {
                var xForm1 = Context.HostForm;
                var bShowWarnings = xForm1.flatMenuItem.Checked;
                var xSchemaValidation = Context.Model;
                xForm1.RenderCache.ExitWrite(locationToken);
                locationToken = -1;

                if (Context.IsTextView)
                {
                    // A validation thread that is still running is asked to cancel, and the UI
                    // waits in 5 ms steps under a wait cursor until it ends. The cancel flag is
                    // then cleared for the new run.
                    if ((renderThread != null) && IsRenderThreadAlive)
                    {
                        var fCur = UiHelper.SetCursor(Cursors.WaitCursor);
                        xSchemaValidation.CancelRequested = true;
                        while (IsRenderThreadAlive)
                        {
                            Thread.Sleep(5);
                        }
                        UiHelper.SetCursor(fCur);
                    }
                    xSchemaValidation.CancelRequested = false;
                    // The active tab, this context and the active editor are captured before the
                    // thread starts, so the thread compares against the state at call time.
                    var xmlFormActive = xForm1.GetActiveTab();
                    var xmlForm = Context;
                    var xProtectOrigForm = xForm1.ActiveEditor;
                    renderThread = new Thread(() =>
                    {
                        xForm1.ActiveEditor = xmlForm;
                        var bt = true;
                        // bt becomes false when this document is one of the schema entries of the
                        // originally active editor. Its negation is passed to
                        // ApplyValidationResult.
                        if ((xProtectOrigForm != null) && (xmlForm != xProtectOrigForm) &&
                            xProtectOrigForm.Model.SchemaEntries.Contains(xmlForm))
                        {
                            bt = false;
                        }
                        xmlForm.ApplyValidationResult(true, true, !bt, null, null);

                        xSchemaValidation.ValidateSchema(true, xmlForm.IsLocked, bShowWarnings);

                        var bxSchemaValidation = true;
                        // After a validation that wasn't cancelled and found no errors, if focus
                        // moved to a schema entry of the original editor, that editor is made
                        // active again.
                        if (!xSchemaValidation.CancelRequested)
                        {
                            var formActive = xForm1.ActiveEditor;
                            if ((xSchemaValidation.ErrorCount == 0) &&
                                (xProtectOrigForm != null) &&
                                (xProtectOrigForm != formActive) &&
                                (xProtectOrigForm.Model.SchemaEntries.Contains(formActive)))
                            {
                                xForm1.ActiveEditor = xProtectOrigForm;
                                bxSchemaValidation = false;
                            }
                        }

                        // An active tab that is a schema entry of the original editor is attached
                        // to that editor's model.
                        if ((xProtectOrigForm != null) &&
                            (xmlFormActive   != xProtectOrigForm) &&
                            (xProtectOrigForm.Model.SchemaEntries.Contains(xmlFormActive)))
                        {
                            xProtectOrigForm.Model.AttachDocument(xmlFormActive);
                        }

                        if (!xSchemaValidation.CancelRequested)
                        {
                            xmlForm.ApplyValidationResult(false, true, !bxSchemaValidation, null, null);
                        }
                        return;
                    });
                    renderThread.Start();
                }
            }

            // This part runs even when the core is not ready.
            if (Context.IsTextCompare)
            {
                if (Engine != null)
                {
                    // Updates are suspended on this editor and then its partner, and resumed in
                    // reverse order around the panel refresh.
                    UiHelper.BeginUpdate(this);
                    UiHelper.BeginUpdate(Engine.GetOtherEditor(this));
                    Context.SplitPanel.Refresh();
                    UiHelper.EndUpdate(Engine.GetOtherEditor(this));
                    UiHelper.EndUpdate(this);
                }
                else if (ColorScheme.CompareAutomatically)
                {
                    Context.SplitPanel.Refresh();
                }
            }

            UpdateToolbarState();
        }

        /// <summary>
        /// Sets the split panel's run, navigation, save, compare, link and undo/redo buttons from
        /// this editor and the compare engine. Embedded editors and editors without a panel change
        /// nothing. When CanRun is set, only the run buttons are updated.
        /// </summary>
        public void UpdateToolbarState()
        {
            if (IsEmbedded)
            {
                return;
            }
            var panel = Context.SplitPanel;
            if (panel == null)
            {
                return;
            }
            if (CanRun)
            {
                panel.UpdateRunButtons();
                return;
            }
            // Navigation states come from the engine only for the focused editor, and not while
            // the engine is refreshing. Lines are passed 1-based (iRow + 1).
            if ((IsCollapsed2) && (!Engine.Refreshing))
            {
                if (Focused)
                {
                    // One help button follows whether a next hunk exists. The other follows a
                    // previous hunk, and only if that hunk is not the caret's own line.
                    var iRow = AnchorIndex + CurrentLineIndex;
                    var parentLine = Engine.FindNextHunk(this, iRow + 1);
                    panel.SetHelpButtonState(true, parentLine >= 0);
                    var siblingLine = Engine.FindPreviousHunk(this, iRow + 1);
                    panel.SetHelpButtonState(false, (siblingLine >= 0) && (siblingLine != iRow));
                    var bounds = Engine.GetHunkRectangle(this, iRow + 1);
                    // A hunk rectangle with all parts non-negative means the caret is in a hunk,
                    // which enables both save buttons.
                    if ((bounds.X >= 0) && (bounds.Y >= 0) && (bounds.Width >= 0) &&
                        (bounds.Height >= 0))
                    {
                        panel.SetSaveButtonState(true, true);
                        panel.SetSaveButtonState(false, true);
                    }
                    else
                    {
                        panel.SetSaveButtonState(true, false);
                        panel.SetSaveButtonState(false, false);
                    }
                    var tagLine = Engine.FindUnmatchedLine(this, iRow + 1);
                    panel.SetBackButtons((tagLine >= 0));
                    DiffRange firstRange, secondRange;
                    var a0 = Engine.TryMatchBlocks(this, Engine.GetOtherEditor(this), false, out firstRange, out secondRange);
                    panel.SetForwardButtons(a0);
                }
            }
            else if (HasRedo)
            {
                // Outside compare navigation, all navigation and save buttons are disabled when
                // HasRedo is set.
                panel.SetHelpButtonState(true, false);
                panel.SetHelpButtonState(false, false);
                panel.SetSaveButtonState(true, false);
                panel.SetSaveButtonState(false, false);
                panel.SetForwardButtons(false);
                panel.SetBackButtons(false);
            }
            // The compare toggle and the align and link buttons are shown only for HasRedo in a
            // text-compare panel. Otherwise navigation is hidden.
            if (HasRedo && panel.IsTextCompare)
            {
                panel.SetCompareButtonState(true);
                panel.ShowToolbarButtons(true);
                panel.HideToolbarButtons(false);
                panel.SetAlignButtonVisible(true);
                panel.SetLinkButtonVisible(true);
            }
            else
            {
                panel.SetCompareButtonState(false);
                panel.HideNavigation();
                panel.SetAlignButtonVisible(false);
                panel.SetLinkButtonVisible(false);
            }
            panel.SetRefreshButtonState(true);
            panel.SetLinkButtonEnabled(true);

            panel.SetPreviewButtonState(DiffColors.CursorAtLastEdit);
            panel.SetLinkIcon(DiffColors.LinkPanes);
            // Each side's undo and redo buttons follow the active editor of that side's tabs,
            // using its buffer's CanRender and CanEdit.
            var leftEditor = panel.LeftTabs.ActiveEditor;
            var rightEditor = panel.RightTabs.ActiveEditor;
            if (leftEditor != null)
            {
                if (leftEditor.Buffer != null)
                {
                    panel.SetUndoButtonState(true, leftEditor.Buffer.CanRender);
                    panel.SetRedoButtonState(true, leftEditor.Buffer.CanEdit);
                }
            }
            if (rightEditor != null)
            {
                if (rightEditor.Buffer != null)
                {
                    panel.SetUndoButtonState(false, rightEditor.Buffer.CanRender);
                    panel.SetRedoButtonState(false, rightEditor.Buffer.CanEdit);
                }
            }
        }

    }
}
