/*
 * Gives the editor control its document-side state and operations: modification and wrap flags,
 * margin and caret-size accessors, two selection slots, loading text into a segmented
 * TextDocument, reading that text back out, and fitting the font to a target width.
 * LoadWithEncoding builds FileEncoding, the DocumentLoader and Buffer. The read and write methods
 * then drain Buffer in chunks through a SaveBuffer until ReadInto reports done. Selection slots 0
 * and 1 live in the parallel arrays AnchorLines, AnchorColumns, CaretLines and CaretColumns, with
 * per-slot rangeDirty and rangeFlagged flags. Many caret and size properties resolve through
 * CurrentLineIndex into per-line arrays such as LineTexts, lineWidths and lineHeights.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using XmlEditor;

namespace TextEditor
{
    public partial class EditorBox : RichTextBox
    {
        /// <summary>
        /// Exposes the context's ConfigStore, which UpdateFontSize uses as the factory for its
        /// trial fonts, so Context must be set before the font is fitted.
        /// </summary>
        private global::AppContext FontFactoryAccess
        {
            get
            {
                return this.Context.ConfigStore;
            }
        }

        /// <summary>
        /// Writes the same wrapEnabled field that IsModified reads. LoadWithEncoding uses it to
        /// copy the context's modified flag back onto this control without marking the context
        /// dirty again or resetting its host.
        /// </summary>
        public bool WordWrapQuiet
        {
            set
            {
                this.wrapEnabled = value;
            }
        }

        /// <summary>
        /// The getter reads back wrapEnabled, the field shared with WordWrapQuiet.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return this.wrapEnabled;
            }
            set
            {
                // Changing the flag marks the context as modified and dirty and clears the
                // host. An embedded editor only stores the flag. WordWrapQuiet always only stores
                // it.
                if (!this.IsEmbedded)
                {
                    // The null check lets the setter run before a context is attached; in that
                    // case only the local field changes.
                    if (this.Context != null)
                    {
                        this.Context.IsModified = value;
                        this.Context.IsDirty = true;
                        this.Context.Host.Reset();
                    }
                }
                this.wrapEnabled = value;
            }
        }

        /// <summary>
        /// Adds up line lengths of live segments and returns false at the first positive running
        /// total, so a non-empty document is answered without visiting every line. A null Buffer
        /// counts as empty, and so does a document whose lines all have length zero.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (this.Buffer == null)
                {
                    return true;
                }

                long total = 0L;
                int segmentCount = this.Buffer.SegmentCount;
                for (int s = 0; s < segmentCount; s++)
                {
                    LineSegment segment = this.Buffer.Segments[s];
                    // Deleted segments are skipped, so their lengths never make the document look
                    // non-empty.
                    if (!segment.IsDeleted)
                    {
                        int lineCount = segment.Count;
                        for (int i = 0; i < lineCount; i++)
                        {
                            total += segment.Lengths[i];
                            if (total > 0L)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Reads and writes the marginLeft field directly, with no redraw or validation. CaretY
        /// does the same for marginTop.
        /// </summary>
        public int CaretX
        {
            get
            {
                return this.marginLeft;
            }
            set
            {
                this.marginLeft = value;
            }
        }

        public int CaretY
        {
            get
            {
                return this.marginTop;
            }
            set
            {
                this.marginTop = value;
            }
        }

        public int MarginRight
        {
            get
            {
                return this.marginRight;
            }
            set
            {
                this.marginRight = value;
            }
        }

        private int MarginBottom
        {
            get
            {
                return this.marginBottom;
            }
            set
            {
                this.marginBottom = value;
            }
        }

        /// <summary>
        /// A VerticalRatio of -1 is taken as not yet measured, so OnLayoutChanged is called to
        /// compute it before it is read. A result of zero or below is then replaced by 1: a ratio
        /// of 0 yields 1, a ratio of 14 yields 14. The result is therefore at least 1.
        /// </summary>
        public int RowHeight
        {
            get
            {
                if ((int)this.VerticalRatio == -1)
                {
                    this.OnLayoutChanged(this, EventArgs.Empty);
                }
                int height = (int)this.VerticalRatio;
                if (height > 0)
                    return (int)this.VerticalRatio;
                return 1;
            }
            set
            {
                VerticalRatio = value;
            }
        }

        private int FontMetricSize
        {
            get
            {
                return (int)this.HorizontalRatio;
            }
        }

        /// <summary>
        /// Client width minus leftMargin: a 600-pixel client with leftMargin 40 gives 560.
        /// ContentHeight below subtracts no margin from the height.
        /// </summary>
        private int ContentWidth
        {
            get
            {
                int result = this.ClientSize.Width;
                result -= this.leftMargin;
                return result;
            }
        }

        private int ContentHeight
        {
            get
            {
                int result = this.ClientSize.Height;
                return result;
            }
        }

        /// <summary>
        /// Returns the startLine field. UpdateFontSize treats this value as the target pixel width
        /// of one 'W' and calls MeasureFontMetrics first when it is zero.
        /// </summary>
        public int ReservedColumns
        {
            get
            {
                return this.startLine;
            }
        }

        public int EndLine
        {
            get
            {
                return this.endLine;
            }
        }

        public int ActiveLine2
        {
            get
            {
                return this.IsCollapsed ? this.startLine : this.endLine;
            }
        }

        public bool IsCollapsed
        {
            get
            {
                return this.startLine == this.endLine;
            }
        }

        public int CharWidth
        {
            get
            {
                return this.columnOffset;
            }
        }

        /// <summary>
        /// Returns Buffer.LineCount rather than a sum of segment lengths as TextByteCount computes.
        /// Buffer must be non-null here.
        /// </summary>
        public long ByteLength
        {
            get
            {
                return this.Buffer.LineCount;
            }
        }

        /// <summary>
        /// Combines the renderer's HasCurrent with the scheme's UseUndoText through the
        /// non-short-circuit &amp;, so both operands are always evaluated. CanEdit does the same
        /// with HasNext.
        /// </summary>
        public bool CanRender
        {
            get
            {
                return this.Renderer.HasCurrent & this.ColorScheme.UseUndoText;
            }
        }

        public bool CanEdit
        {
            get
            {
                return this.Renderer.HasNext & this.ColorScheme.UseUndoText;
            }
        }

        /// <summary>
        /// ThreadState is a flags enum, so the mask tests whether Stopped or Unstarted is set. Any
        /// other state, such as Running, WaitSleepJoin or Background alone, counts as alive, and a
        /// null thread counts as not alive.
        /// </summary>
        public bool IsRenderThreadAlive
        {
            get
            {
                if (renderThread == null)
                {
                    return false;
                }
                return (renderThread.ThreadState & (ThreadState.Stopped | ThreadState.Unstarted)) == 0;
            }
        }

        /// <summary>
        /// An embedded editor answers false before Context is touched; otherwise Context must be
        /// non-null.
        /// </summary>
        public bool IsCoreReady
        {
            get
            {
                if (this.IsEmbedded)
                {
                    return false;
                }
                return this.Context.IsBottomPanelOpen;
            }
        }

        /// <summary>
        /// True for a non-embedded editor whose context has a SplitPanel that is collapsed. The
        /// null check short-circuits before IsCollapsed is read. HasRedo uses the same guard with
        /// IsSplit.
        /// </summary>
        public bool CanRun
        {
            get
            {
                return !this.IsEmbedded && this.Context.SplitPanel != null && this.Context.SplitPanel.IsCollapsed;
            }
        }

        public bool HasRedo
        {
            get
            {
                return !this.IsEmbedded && this.Context.SplitPanel != null && this.Context.SplitPanel.IsSplit;
            }
        }

        /// <summary>
        /// Builds on HasRedo, then asks Engine for the other editor and compares that editor's
        /// Engine with this one. The &amp;&amp; chain ensures Engine is non-null before
        /// GetOtherEditor is called.
        /// </summary>
        public bool IsCollapsed2
        {
            get
            {
                return !this.IsEmbedded && this.HasRedo && this.Engine != null && this.Engine.GetOtherEditor(this).Engine == this.Engine;
            }
        }

        /// <summary>
        /// Replaces the whole document with text decoded under the given encoding. The order
        /// matters: state is reset, the preamble length is recorded, and FileEncoding is rebuilt
        /// before the DocumentLoader and TextDocument are created, so both see the new
        /// FileEncoding. After Load fills Buffer, the context's modified flag is copied back, any
        /// Engine holding this editor on either side gets Buffer.ActiveLine as its snapshot, and
        /// the view is redrawn with its scrollbars updated.
        /// </summary>
        public void LoadWithEncoding(Encoding encoding, ref string text)
        {
            this.ResetState();
            // The preamble is the byte-order mark the encoding emits, for example 3 bytes for
            // Encoding.UTF8 and none for most single-byte code pages. Its length goes to Load
            // below.
            this.preamble = encoding.GetPreamble();
            this.preambleLength = this.preamble.Length;
            //用这个类来判断是否发生了解码异常.
            CharDecoderFallback decoderFallback = new CharDecoderFallback(encoding.GetByteCount("A"), '?');
            // Encoding.GetEncoding with the same code page returns an instance with chosen
            // fallbacks: encoding errors get replacement characters, and decoding errors go to the
            // CharDecoderFallback built above. That fallback receives the byte width of "A" in
            // this encoding (1 for UTF-8, 2 for UTF-16) and the '?' character.
            this.FileEncoding = Encoding.GetEncoding(encoding.CodePage, EncoderFallback.ReplacementFallback, decoderFallback);
            this.Converter = new DocumentLoader(encoding, ref text);
            this.Buffer = new TextDocument(this, this.FileEncoding);
            this.Converter.Load(this.Buffer, this.FileEncoding, this.preambleLength);
            if (!this.IsEmbedded && this.Context != null)
            {
                WordWrapQuiet = this.Context.IsModified;
            }
            // Engine links this editor to a partner view. Whichever side holds this editor records
            // the freshly loaded ActiveLine, and if both sides point here, both snapshots are set.
            if (this.Engine != null)
            {
                if (this.Engine.LeftEditor == this)
                {
                    this.Engine.LeftSnapshot = this.Buffer.ActiveLine;
                }
                if (this.Engine.RightEditor == this)
                {
                    this.Engine.RightSnapshot = this.Buffer.ActiveLine;
                }
            }
            this.RedrawEditor();
            // As in OpenFile, the vertical bar is laid out for the loaded text; an embedded editor
            // leaves its floating bar to the edit that shows it.
            if (!this.IsEmbedded)
            {
                this.RefreshScrollLayout();
            }
            this.UpdateScrollBar();
        }

        public void ReadAllText(ref string text)
        {
            StringBuilder stringBuilder = new StringBuilder();
            SaveBuffer saveBuffer = new SaveBuffer(5000000, this.FileEncoding, this.Context);
            bool done = this.Buffer.ReadInto(0L, 0, saveBuffer);
            saveBuffer.AppendTo(stringBuilder);
            while (!done)
            {
                done = this.Buffer.ReadInto(saveBuffer.NextLine, saveBuffer.NextColumn, 0, saveBuffer, 0L, 0);
                saveBuffer.AppendTo(stringBuilder);
            }
            if (stringBuilder.Length > 0)
            {
                text = stringBuilder.ToString();
            }
            else
            {
                text = "";
            }
            // The builder's length is read before the reference is cleared and is passed to
            // UiHelper.ReleaseMemory once the SaveBuffer is disposed.
            saveBuffer.Dispose();
            int length = stringBuilder.Length;
            stringBuilder = null;
            XmlEditor.UiHelper.ReleaseMemory(length);
        }

        /// <summary>
        /// Same chunked read as ReadAllText, bounded by the given range. text is set to empty
        /// first, so a rejected range or a range with no characters leaves it empty. The guard
        /// accepts only ranges that start at a non-negative position and do not run backwards:
        /// (3,5)-(3,2) is rejected, while (3,5)-(4,2) is accepted because the end line is later.
        /// </summary>
        public void ReadTextRange(ref string text, int fromLine, int fromColumn, int toLine, int toColumn)
        {
            StringBuilder stringBuilder = new StringBuilder();
            text = "";

            if (fromLine >= 0 && toLine >= fromLine && fromColumn >= 0 && (toColumn >= fromColumn || toLine > fromLine))
            {
                SaveBuffer saveBuffer = new SaveBuffer(5000000, this.FileEncoding, this.Context);
                bool done = this.Buffer.ReadInto(fromLine, fromColumn, saveBuffer, toLine, toColumn);
                saveBuffer.AppendTo(stringBuilder);
                while (!done)
                {
                    // Resumed reads pass SaveBuffer's EndLine and EndColumn back as the bound, in
                    // place of the toLine and toColumn given to the first call.
                    done = this.Buffer.ReadInto(saveBuffer.NextLine, saveBuffer.NextColumn, 0, saveBuffer, saveBuffer.EndLine, saveBuffer.EndColumn);
                    saveBuffer.AppendTo(stringBuilder);
                }
                if (stringBuilder.Length > 0)
                {
                    text = stringBuilder.ToString();
                }
                saveBuffer.Dispose();
            }
            // The memory release runs even when the range was rejected, in that case with a length
            // of 0.
            int length = stringBuilder.Length;
            stringBuilder = null;
            XmlEditor.UiHelper.ReleaseMemory(length);
        }

        /// <summary>
        /// Writes the encoded whole document into stream chunk by chunk with the same resume loop
        /// as ReadAllText, then rewinds the stream to position 0 so it can be read from the start.
        /// Writing begins at the stream's current position; nothing truncates it first.
        /// </summary>
        public void WriteAllToStream(MemoryStream stream)
        {
            SaveBuffer saveBuffer = new SaveBuffer(5000000, this.FileEncoding, this.Context);
            bool done = this.Buffer.ReadInto(0L, 0, saveBuffer);
            saveBuffer.WriteTo(stream);
            while (!done)
            {
                done = this.Buffer.ReadInto(saveBuffer.NextLine, saveBuffer.NextColumn, 0, saveBuffer, 0L, 0);
                saveBuffer.WriteTo(stream);
            }
            stream.Seek(0L, SeekOrigin.Begin);
            saveBuffer.Dispose();
        }

        /// <summary>
        /// Range counterpart of WriteAllToStream, with the same guard as ReadTextRange. A rejected
        /// range leaves the stream untouched and not rewound.
        /// </summary>
        public void WriteRangeToStream(MemoryStream stream, int fromLine, int fromColumn, int toLine, int toColumn)
        {
            if (fromLine >= 0 && toLine >= fromLine && fromColumn >= 0 && (toColumn >= fromColumn || toLine > fromLine))
            {
                SaveBuffer saveBuffer = new SaveBuffer(5000000, this.FileEncoding, this.Context);
                bool done = this.Buffer.ReadInto(fromLine, fromColumn, saveBuffer, toLine, toColumn);
                saveBuffer.WriteTo(stream);
                while (!done)
                {
                    done = this.Buffer.ReadInto(saveBuffer.NextLine, saveBuffer.NextColumn, 0, saveBuffer, saveBuffer.EndLine, saveBuffer.EndColumn);
                    saveBuffer.WriteTo(stream);
                }
                stream.Seek(0L, SeekOrigin.Begin);
                saveBuffer.Dispose();
            }
        }

        /// <summary>
        /// Sums Lengths over live segments with the same walk as IsEmpty but no early exit, and
        /// returns 0 for a null Buffer. The running total is a long, so a document larger than
        /// int.MaxValue does not wrap.
        /// </summary>
        public long TextByteCount
        {
            get
            {
                if (this.Buffer == null)
                {
                    return 0L;
                }

                long total = 0L;
                int segmentCount = this.Buffer.SegmentCount;
                for (int s = 0; s < segmentCount; s++)
                {
                    LineSegment segment = this.Buffer.Segments[s];
                    if (!segment.IsDeleted)
                    {
                        int lineCount = segment.Count;
                        for (int i = 0; i < lineCount; i++)
                        {
                            total += segment.Lengths[i];
                        }
                    }
                }
                return total;
            }
        }

        /// <summary>
        /// Reads rangeDirty for slot 0. ApplyMarkedRange sets it, and ClearSelectionAt,
        /// SetSelectionAt and RefreshRange reset it to false.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return this.rangeDirty[0];
            }
        }

        /// <summary>
        /// A slot holds a non-empty range when its anchor line is non-negative and the anchor and
        /// caret differ in line or column. Anchor (2,4) with caret (2,4) gives false; caret (2,7)
        /// gives true; any negative anchor line gives false.
        /// </summary>
        public bool FirstRangeChanged
        {
            get
            {
                return this.AnchorLines[0] >= 0 && (this.AnchorLines[0] != this.CaretLines[0] || this.AnchorColumns[0] != this.CaretColumns[0]);
            }
        }

        /// <summary>
        /// Same test as FirstRangeChanged, applied to slot 1.
        /// </summary>
        public bool SecondRangeChanged
        {
            get
            {
                return AnchorLines[1] >= 0 && (AnchorLines[1] != CaretLines[1] || AnchorColumns[1] != CaretColumns[1]);
            }
        }

        public bool FirstRangeFlag
        {
            get
            {
                return this.rangeFlagged[0];
            }
            set
            {
                this.rangeFlagged[0] = value;
            }
        }

        public bool SecondRangeFlag
        {
            get
            {
                return this.rangeFlagged[1];
            }
            set
            {
                this.rangeFlagged[1] = value;
            }
        }

        /// <summary>
        /// These four accessors map onto slot 0 as their bodies show: SelectionEndColumn is the
        /// anchor column, SelectionEndColumn2 the caret column, SelectionEndLine2 the anchor line
        /// and SelectionEndLine the caret line. Setting them bypasses the ordering that
        /// SetSelectionAt applies.
        /// </summary>
        public int SelectionEndColumn
        {
            get
            {
                return this.AnchorColumns[0];
            }
            set
            {
                this.AnchorColumns[0] = value;
            }
        }

        public int SelectionEndColumn2
        {
            get
            {
                return this.CaretColumns[0];
            }
            set
            {
                this.CaretColumns[0] = value;
            }
        }

        public int SelectionEndLine2
        {
            get
            {
                return this.AnchorLines[0];
            }
            set
            {
                this.AnchorLines[0] = value;
            }
        }

        public int SelectionEndLine
        {
            get
            {
                return this.CaretLines[0];
            }
            set
            {
                this.CaretLines[0] = value;
            }
        }

        public void ClearSelection()
        {
            this.ClearSelectionAt(0);
        }

        /// <summary>
        /// Collapses slot index onto its anchor by copying the anchor into the caret, which makes
        /// that slot's Changed test false, and clears its dirty flag.
        /// </summary>
        public void ClearSelectionAt(int index)
        {
            this.CaretLines[index] = this.AnchorLines[index];
            this.CaretColumns[index] = this.AnchorColumns[index];
            this.rangeDirty[index] = false;
        }

        public void SetSelection(int startLine, int startColumn, int endLine, int endColumn)
        {
            this.SetSelectionAt(0, startLine, startColumn, endLine, endColumn);
        }

        /// <summary>
        /// Stores a range ordered so the anchor is the earlier end. On one line the columns are
        /// ordered with Min and Max: (5,9)-(5,3) becomes anchor (5,3), caret (5,9). Across lines,
        /// the line order decides and each column stays with its own line: (8,2)-(4,6) becomes
        /// anchor (4,6), caret (8,2). The slot's dirty flag is cleared in every case.
        /// </summary>
        public void SetSelectionAt(int index, int startLine, int startColumn, int endLine, int endColumn)
        {
            if (startLine == endLine)
            {
                this.AnchorLines[index] = startLine;
                this.CaretLines[index] = endLine;
                this.AnchorColumns[index] = Math.Min(startColumn, endColumn);
                this.CaretColumns[index] = Math.Max(startColumn, endColumn);
            }
            else if (startLine < endLine)
            {
                this.AnchorLines[index] = startLine;
                this.AnchorColumns[index] = startColumn;
                this.CaretLines[index] = endLine;
                this.CaretColumns[index] = endColumn;
            }
            else
            {
                this.AnchorLines[index] = endLine;
                this.AnchorColumns[index] = endColumn;
                this.CaretLines[index] = startLine;
                this.CaretColumns[index] = startColumn;
            }
            this.rangeDirty[index] = false;
        }

        /// <summary>
        /// Moves from (line, column) by offset characters, counting each line's length with its
        /// break, and returns the line and column reached. FindSegment turns the line into a
        /// segment index and a line index within that segment, and may adjust position through ref.
        /// If it fails, the start position is returned unchanged. A walk that runs past the last or
        /// first line returns the position reached at the last line visited.
        /// </summary>
        public LoadOptions ComputeOffsetPosition(int line, int column, int offset)
        {
            LoadOptions roughLine = new LoadOptions(line, column);
            int position = column;
            if (offset == 0)
            {
                return roughLine; //returns initial position
            }
            int segmentIndex;
            int segmentCount;
            int lineIndex;
            int length;
            // position starts as the given column, so the first line visited is counted from there
            // rather than from its start.
            if (this.Buffer.FindSegment(line, ref position, out segmentIndex, out lineIndex))
            {
                if (offset > 0) //forward
                {
                    // Each line after the starting one restarts at position 0, and it advances
                    // roughLine.Line and resets the column only when its own LineBreaks entry is
                    // non-zero.
                    bool first = true;

                    segmentCount = this.Buffer.SegmentCount;
                    for (int i = segmentIndex; i < segmentCount; i++)
                    {
                        LineSegment segment = this.Buffer.Segments[i];
                        int lineCount = segment.Count;
                        for (int j = lineIndex; j < lineCount; j++)
                        {
                            if (!first)
                            {
                                position = 0;
                                if (segment.LineBreaks[j] != 0)
                                {
                                    roughLine.Line++;
                                    roughLine.Column = 0;
                                }
                            }
                            // The count passed to GetCodePointLength includes the line break. Reaching
                            // exactly the end of a line therefore continues into the next line
                            // rather than stopping after the break.
                            length = segment.GetCodePointLength(j, true) - position;
                            if (offset < length)
                            {
                                roughLine.Column += offset;

                                return roughLine;
                            }
                            // Starting at column 2 on a line of length 6 with an offset of 10, the
                            // 4 remaining characters are consumed here: the column becomes 6, and
                            // an offset of 6 carries into the next line.
                            roughLine.Column += length;
                            offset -= length;
                            first = false;
                        }
                        lineIndex = 0;
                    }
                }
                else //backward
                {
                    offset = -offset; //Make it positive to simplify computations.
                    bool first = true;
                    // afterBreak carries the break flag of the line just left into the next,
                    // earlier line. Only when it is set does the line number drop and the column
                    // jump to that earlier line's full length.
                    bool afterBreak = false;

                    for (int k = segmentIndex; k >= 0; k--)
                    {
                        LineSegment segment = this.Buffer.Segments[k];

                        if (!first)
                        {
                            lineIndex = segment.Count - 1;
                        }
                        for (int j = lineIndex; j >= 0; j--)
                        {
                            if (!first)
                            {
                                // Earlier lines are entered at their end, so position is their
                                // full length including the break.
                                position = segment.GetCodePointLength(j, true);
                            }
                            if (afterBreak)
                            {
                                roughLine.Line--;
                                roughLine.Column = position;
                            }
                            // Backward uses <=, so landing exactly on a line's start stays on that
                            // line. From column 4, an offset of 4 gives column 0 on the same line,
                            // while an offset of 5 leaves 1 to take from the earlier line.
                            if (offset <= position)
                            {
                                roughLine.Column -= offset;

                                return roughLine;
                            }
                            offset -= position;
                            roughLine.Column -= position;
                            afterBreak = (segment.LineBreaks[j] != 0);
                            first = false;
                        }
                    }
                }
            }
            return roughLine;
        }

        public void SetCaretSelection(int line, int column, int offset)
        {
            this.SetSelectionIndexed(0, line, column, offset);
        }

        /// <summary>
        /// Anchors slot index at (line, column) and places its caret offset characters away through
        /// ComputeOffsetPosition. With a negative offset the caret ends before the anchor; unlike
        /// SetSelectionAt, nothing reorders them here, and GetSelectionBoundsAt orders them when
        /// read.
        /// </summary>
        public void SetSelectionIndexed(int index, int line, int column, int offset)
        {
            this.AnchorLines[index] = line;
            this.CaretLines[index] = line;
            this.AnchorColumns[index] = column;
            this.CaretColumns[index] = column;
            LoadOptions target = this.ComputeOffsetPosition(line, column, offset);
            this.CaretLines[index] = target.Line;
            this.CaretColumns[index] = target.Column;
        }

        /// <summary>
        /// Sets slot 0's dirty flag to marked and reports a change. The result is true whenever
        /// marked is true. When marked is false, the result is true only if slot 0 held a non-empty
        /// range, which ClearSelection then collapses.
        /// </summary>
        private bool ApplyMarkedRange(bool marked)
        {
            bool result = false;
            this.rangeDirty[0] = marked;
            if (!marked)
            {
                if (this.FirstRangeChanged)
                {
                    result = true;
                    this.ClearSelection();
                }
            }
            else
            {
                result = true;
            }
            return result;
        }

        private void RefreshRange(bool refresh)
        {
            if (refresh)
            {
                this.ClearSelectionAt(1);
                this.CaretLines[0] = this.AnchorIndex + this.CurrentLineIndex;
                this.CaretColumns[0] = this.CaretLine + this.CaretCharWidth;
            }
            this.rangeDirty[0] = false;
            this.UpdateStatusText();
            this.UpdateToolbarState();
        }

        /// <summary>
        /// Counts characters in slot 0's ordered range, line breaks included. Inner lines count
        /// their full GetLineLength; the first line loses its start column, and the last line loses
        /// what lies past the end column. Lines of length 10 and 8 with range (0,4)-(1,3) give 10-4
        /// = 6 plus 8-(8-3) = 3, a total of 9. On a single line both trims apply, so (2,3)-(2,7)
        /// gives 4.
        /// </summary>
        public int SelectedCharCount
        {
            get
            {
                long total = 0L;
                if (!this.FirstRangeChanged)
                {
                    return 0;
                }
                int fromLine;
                int toLine;
                int fromColumn;
                int toColumn;
                this.GetSelectionBounds(out fromLine, out toLine, out fromColumn, out toColumn);
                for (int i = fromLine; i <= toLine; i++)
                {
                    long count = this.Buffer.GetLineLength(i, true);
                    long lineTotal = count;
                    if (i == fromLine)
                    {
                        count -= fromColumn;
                    }
                    if (i == toLine)
                    {
                        count -= lineTotal - toColumn;
                    }
                    total += count;
                }
                return (int)total;
            }
        }

        /// <summary>
        /// Same walk as SelectedCharCount but in byte units. GetLineByteCount gives each line's
        /// size, and AdvanceOffset turns the start and end columns into the amounts to trim. For a
        /// 12-byte line where AdvanceOffset yields 3 and 9 for the two ends, a one-line range gives
        /// 12-3-(12-9) = 6.
        /// </summary>
        public long SelectedByteCount
        {
            get
            {
                long total = 0L;
                if (!this.FirstRangeChanged)
                {
                    return 0L;
                }
                int fromLine;
                int toLine;
                int fromColumn;
                int toColumn;
                this.GetSelectionBounds(out fromLine, out toLine, out fromColumn, out toColumn);
                for (int i = fromLine; i <= toLine; i++)
                {
                    long count = this.Buffer.GetLineByteCount(i);
                    long lineTotal = count;
                    if (i == fromLine)
                    {
                        int value = this.AdvanceOffset(i, fromColumn);
                        count -= value;
                    }
                    if (i == toLine)
                    {
                        int value2 = this.AdvanceOffset(i, toColumn);
                        count -= lineTotal - value2;
                    }
                    total += count;
                }
                return (int)total;
            }
        }

        /// <summary>
        /// Earlier end of slot 0 once GetSelectionBounds has ordered it; SelectionEndPosition
        /// returns the later end.
        /// </summary>
        public LoadOptions SelectionStartPosition
        {
            get
            {
                int fromLine;
                int toLine;
                int fromColumn;
                int toColumn;
                this.GetSelectionBounds(out fromLine, out toLine, out fromColumn, out toColumn);
                return new LoadOptions(fromLine, fromColumn);
            }
        }

        public LoadOptions SelectionEndPosition
        {
            get
            {
                int fromLine;
                int toLine;
                int fromColumn;
                int toColumn;

                this.GetSelectionBounds(out fromLine, out toLine, out fromColumn, out toColumn);

                return new LoadOptions(toLine, toColumn);
            }
        }

        public void GetSelectionBounds(out int fromLine, out int toLine, out int fromColumn, out int toColumn)
        {
            this.GetSelectionBoundsAt(0, out fromLine, out toLine, out fromColumn, out toColumn);
        }

        /// <summary>
        /// Returns slot index with its ends in document order, without changing the stored slot. A
        /// caret on an earlier line swaps both ends whole; on one line, only the columns swap when
        /// the anchor column is larger. Anchor (6,1) with caret (2,9) yields fromLine 2, toLine 6,
        /// fromColumn 9, toColumn 1.
        /// </summary>
        public void GetSelectionBoundsAt(int index, out int fromLine, out int toLine, out int fromColumn, out int toColumn)
        {
            fromLine = this.AnchorLines[index];
            toLine = this.CaretLines[index];
            fromColumn = this.AnchorColumns[index];
            toColumn = this.CaretColumns[index];
            if (fromLine > toLine)
            {
                fromLine = this.CaretLines[index];
                toLine = this.AnchorLines[index];
                fromColumn = this.CaretColumns[index];
                toColumn = this.AnchorColumns[index];
            }
            if (fromLine == toLine && fromColumn > toColumn)
            {
                fromColumn = this.CaretColumns[index];
                toColumn = this.AnchorColumns[index];
            }
        }

        /// <summary>
        /// Gives the caret's visual column after tab expansion: the current line's text is wrapped
        /// in a TextBuffer, and FindTabColumn maps CharIndex using EffectiveTabWidth. The result is
        /// 0 when CharIndex is not positive or CurrentLineIndex is negative. When currentLine falls
        /// outside LineTexts, fallbackText is measured instead.
        /// </summary>
        public int CaretCharWidth
        {
            get
            {
                if (this.charCount <= 0 || this.CurrentLineIndex < 0)
                {
                    return 0;
                }
                string slice;
                if (this.currentLine < 0 || this.currentLine >= this.LineTexts.Length)
                {
                    slice = this.fallbackText;
                }
                else
                {
                    slice = this.LineTexts[this.CurrentLineIndex];
                }

                TextBuffer lineBuffer = new TextBuffer(ref slice, null, this.FileEncoding);
                int column = lineBuffer.FindTabColumn(this.CharIndex, this.EffectiveTabWidth);
                return column;
            }
            set
            {
                if (value <= 0)
                {
                    this.CharIndex = 0;
                }
                // The inverse mapping: TabExpandedIndex turns the visual column value back into a
                // CharIndex for the current line's text.
                TextBuffer lineBuffer = new TextBuffer(ref LineTexts[CurrentLineIndex], null, FileEncoding);
                CharIndex = lineBuffer.TabExpandedIndex(value, EffectiveTabWidth);
            }
        }

        public int CharIndex
        {
            get
            {
                return this.charCount;
            }
            set
            {
                charCount = value;
            }
        }

        /// <summary>
        /// Converts the caret's tab-expanded column on the current line into a byte index with
        /// CodePointToByteIndex, and returns 0 when CharIndex is not positive.
        /// </summary>
        public int WrappedLineCount
        {
            get
            {
                if (this.charCount <= 0)
                {
                    return 0;
                }
                TextBuffer lineBuffer = new TextBuffer(ref LineTexts[CurrentLineIndex], null, this.FileEncoding);
                int column = lineBuffer.FindTabColumn(this.CharIndex, this.EffectiveTabWidth);
                int byteIndex = lineBuffer.CodePointToByteIndex(column);
                return byteIndex;
            }
        }

        /// <summary>
        /// Maps CaretCharWidth back through CodePointToCharIndex on the current line, and returns 0
        /// when CharIndex is not positive.
        /// </summary>
        public int MeasuredWidth
        {
            get
            {
                if (this.charCount <= 0)
                {
                    return 0;
                }
                TextBuffer lineBuffer = new TextBuffer(ref LineTexts[CurrentLineIndex], null, this.FileEncoding);
                int result = lineBuffer.CodePointToCharIndex(this.CaretCharWidth);
                return result;
            }
        }

        public int CurrentLineIndex
        {
            get
            {
                return this.currentLine;
            }
            set
            {
                this.currentLine = value;
            }
        }

        /// <summary>
        /// Stored in zoomLevel. Every write also lays out the scrollbars again, and RefreshRange
        /// adds this value to CurrentLineIndex to get the caret line.
        /// </summary>
        public int AnchorIndex
        {
            get
            {
                return this.zoomLevel;
            }
            set
            {
                zoomLevel = value;
                this.RefreshScrollLayout();
            }
        }

        /// <summary>
        /// Per-line value from lineWidths at CurrentLineIndex. The getter returns 0 when the array
        /// is null or the index is out of range; the setter writes at CurrentLineIndex whenever the
        /// array exists.
        /// </summary>
        public int CaretLine
        {
            get
            {
                if (this.lineWidths == null || this.CurrentLineIndex < 0 || this.CurrentLineIndex >= this.lineWidths.Length)
                {
                    return 0;
                }
                return this.lineWidths[this.CurrentLineIndex];
            }
            set
            {
                if (this.lineWidths != null)
                {
                    this.lineWidths[this.CurrentLineIndex] = value;
                }
            }
        }

        /// <summary>
        /// Reads and writes lineSpacing at CurrentLineIndex, and reads 0 when the array is null.
        /// </summary>
        public int LineSpacing
        {
            get
            {
                if (this.lineSpacing == null)
                {
                    return 0;
                }
                return this.lineSpacing[this.CurrentLineIndex];
            }
            set
            {
                if (this.lineSpacing != null)
                {
                    this.lineSpacing[this.CurrentLineIndex] = value;
                }
            }
        }

        /// <summary>
        /// Reads lineHeights at CurrentLineIndex, with the same 0 result as CaretLine for a null
        /// array or an out-of-range index.
        /// </summary>
        public int LineHeight
        {
            get
            {
                if (this.lineHeights == null || this.CurrentLineIndex < 0 || this.CurrentLineIndex >= this.lineHeights.Length)
                {
                    return 0;
                }
                return this.lineHeights[this.CurrentLineIndex];
            }
        }

        /// <summary>
        /// Setting it updates the scrollbar at once.
        /// </summary>
        public int BaseLineHeight
        {
            get
            {
                return this.baseLineHeight;
            }
            set
            {
                this.baseLineHeight = value;
                this.UpdateScrollBar();
            }
        }

        private void SetCurrentFont(Font font)
        {
            this.currentFont = font;
        }

        public void SetBackground(Color color)
        {
            this.BackColor = color;
        }

        public void SetForeground(Color color)
        {
            this.ForeColor = color;
        }

        /// <summary>
        /// Switches the display font and rebuilds everything measured from it: metrics and size
        /// fitting, cleared caches, the buffer's layout and line starts with the first segment made
        /// current again, then OnLayoutChanged. Text is briefly set to a single space and cleared,
        /// with isUpdating set true just before, so HandleTextInput skips the insert branch for
        /// that space and only resets the flag.
        /// </summary>
        public void ApplyFont(Font font)
        {
            this.SetCurrentFont(font);
            this.isUpdating = true;
            this.Font = font;
            this.MeasureFontMetrics();
            this.UpdateFontSize();
            this.ClearCaches();

            if (this.Buffer != null)
            {
                // Layout is recalculated after MeasureFontMetrics and UpdateFontSize, so line
                // positions come from the new font.
                this.Buffer.ResetLayout();
                this.Buffer.RecalculateLines();
                this.RebuildLineStarts();
                if (this.Buffer.Segments != null && this.Buffer.Segments.Count > 0)
                {
                    this.Buffer.CurrentSegment = this.Buffer.Segments[0];
                    this.Buffer.RefreshSegment();
                }
            }
            this.OnLayoutChanged(this, null);
            this.isUpdating = true;
            this.Text = " ";
            if (this.LineTexts != null)
            {
                this.UpdateLineLayout();
            }
            this.Text = "";
        }

        public void RaiseContentChanged()
        {
            OnLayoutChanged(this, null);
        }

        /// <summary>
        /// Fits the font so a single 'W' measures ReservedColumns pixels. The starting size is
        /// proportional: 10 pt measuring 8 against a ReservedColumns of 10 gives targetSize 10/10*8
        /// = 8 and a step of (10-8)/4 = 0.5. The first loop then tries 8, 8.5, 9 and so on until
        /// the measured width reaches 10.
        /// </summary>
        private void UpdateFontSize()
        {
            // A zero ReservedColumns is measured first, because it is the divisor in the
            // proportional starting size below.
            if (this.ReservedColumns == 0)
            {
                MeasureFontMetrics();
            }
            string value = new string('W', 1);
            int width = this.GetTextWidth(ref value, null);
            if (width == this.ReservedColumns)
            {
                return;
            }
            float size = this.Font.SizeInPoints;
            float targetSize = size / (float)this.ReservedColumns * (float)width;
            float step = (size - targetSize) / 4f;
            Font font = null;
            // The two loops walk the size until the measured width crosses ReservedColumns: the
            // first grows it by step, which is positive whenever the width starts below, and the
            // second always shrinks it, also when the first went past ReservedColumns.
            while (width < this.ReservedColumns)
            {
                font = this.FontFactoryAccess.CreateFont(this.Font.FontFamily.Name, targetSize, FontStyle.Regular, GraphicsUnit.Point);
                this.SetCurrentFont(font);
                width = this.GetTextWidth(ref value, null);
                targetSize += step;
            }
            while (width > this.ReservedColumns)
            {
                font = this.FontFactoryAccess.CreateFont(this.Font.FontFamily.Name, targetSize, FontStyle.Regular, GraphicsUnit.Point);
                this.SetCurrentFont(font);
                width = this.GetTextWidth(ref value, null);
                targetSize -= Math.Abs(step);
            }
            // targetSize has been stepped once more after the last trial, so Font is rebuilt from
            // that last trial font rather than from targetSize, and only when a trial font was
            // made.
            if (this.Font.SizeInPoints != targetSize && font != null)
            {
                this.Font = this.FontFactoryAccess.CreateFont(font, FontStyle.Regular);
            }
        }

        /// <summary>
        /// Takes whatever was typed into the control's Text, clears Text, and applies it to the
        /// document as an indent or an insert. Empty Text returns at once. Nothing is applied when
        /// SelectionStart is 0, since SelectionStart - 1 is then negative. On every path past the
        /// empty check, isUpdating ends as false.
        /// </summary>
        private void HandleTextInput(object sender, EventArgs e)
        {
            if (this.Text.Length == 0)
            {
                return;
            }
            long selectionStart = this.SelectionStart - 1;
            if (selectionStart >= 0L)
            {
                string text = this.Text;
                // With altNavigation set and Text differing from LastKeyText, the recorded key
                // text is used instead. If its first character is a control code (U+001F or
                // below), it becomes empty and nothing is inserted.
                if (text != this.LastKeyText && this.altNavigation)
                {
                    text = this.LastKeyText;
                    if (text[0] <= '\u001f')
                    {
                        text = "";
                    }
                }
                this.altNavigation = false;
                this.Text = "";
                // A lone CR or LF becomes Environment.NewLine, so Enter inserts the platform's
                // line ending.
                if (text == "\n" || text == "\r")
                {
                    text = Environment.NewLine;
                }
                if (!this.isUpdating)
                {
                    if (text == "\t" && Math.Abs(this.SelectionEndLine2 - this.SelectionEndLine) > 0) //Indent or Outdent
                    {
                        // The tab path collapses slot 1 before indenting. Both paths wrap the edit
                        // in CaptureLocation and ReleaseLocation and then restart the render
                        // timer.
                        this.ClearSelectionAt(1);

                        this.CaptureLocation();

                        this.IndentSelectedLines();

                        this.ReleaseLocation();

                        this.RestartRenderTimer();
                    }
                    else if (text.Length > 0) //overwrite the selection
                    {
                        this.CaptureLocation();
                        this.InsertText(text);
                        this.ReleaseLocation();
                        this.RestartRenderTimer();
                    }
                }
            }
            this.isUpdating = false;
        }

        /// <summary>
        /// Restarts deferTimer so its interval counts from now: a running timer is stopped and
        /// started again, and an idle one is started.
        /// </summary>
        private void RestartRenderTimer()
        {
            if (this.deferTimer.Enabled)
            {
                this.deferTimer.Stop();
                this.deferTimer.Start();
            }
            else
            {
                this.deferTimer.Start();
            }
            if (!this.deferTimer.Enabled)
            {
                this.deferTimer.Start();
            }
        }
    }
}
