using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using XmlEditor;

namespace TextEditor
{
    /// <summary>
    /// The segmented text store of an EditorBox. The text is kept as bytes in its file's encoding,
    /// line by line, in segments of up to about SegmentLines lines, so saving writes back exactly
    /// the bytes that were read and an edit only touches the lines it changes. Lines are counted
    /// from 0 and columns in code points; a line's break belongs to the line, and the last line
    /// has none (a text ending in a break ends in an empty line). Byte positions count from the
    /// start of the text, after any byte order mark.
    /// </summary>
    public class TextDocument
    {
        private const int SegmentLines = 1024;

        private Encoding encoding;
        private byte[] lineFeed;
        private byte[] carriageReturn;
        private long lineCount;
        private long length;
        private int dataStart;
        private DiagramStyle lineStyle;

        public EditorBox Editor;
        public List<LineSegment> Segments = new List<LineSegment>();
        public LineSegment CurrentSegment;

        /// <summary>
        /// The comparison table of the text: one entry per line, keyed by the line's hash.
        /// </summary>
        public SequenceTable ActiveLine = new SequenceTable();

        // The widest line measured so far: its width in pixels, its row and its slot offset.
        public long MaxWidth;
        public int MaxWidthRow = -1;
        public int MaxWidthOffset;

        public TextDocument(EditorBox editor, Encoding encoding)
        {
            Editor = editor;
            this.encoding = encoding;
            lineFeed = encoding.GetBytes("\n");
            carriageReturn = encoding.GetBytes("\r");
            Load(new byte[0], 0, 0);
        }

        public int SegmentCount
        {
            get
            {
                return Segments.Count;
            }
        }

        public long LineCount
        {
            get
            {
                return lineCount;
            }
        }

        /// <summary>
        /// The length of the text in bytes.
        /// </summary>
        public long Length
        {
            get
            {
                return length;
            }
        }

        /// <summary>
        /// The line keys of ActiveLine. While there are any, every edit keeps the table in step
        /// with the lines; clearing them drops the table, which the comparison then builds anew.
        /// </summary>
        public List<ulong> Markers
        {
            get
            {
                return ActiveLine.LeftKeys;
            }
        }

        #region Loading and saving

        /// <summary>
        /// Takes count bytes of data from offset as the whole text.
        /// </summary>
        public void Load(byte[] data, int offset, int count)
        {
            Segments.Clear();
            dataStart = offset;
            List<byte[]> lines = SplitLines(data, offset, count);
            LineSegment segment = null;
            foreach (byte[] line in lines)
            {
                if (segment == null || segment.Count >= SegmentLines)
                {
                    segment = new LineSegment();
                    Segments.Add(segment);
                }
                AddSlot(segment, segment.Count, line);
            }
            foreach (LineSegment s in Segments)
            {
                s.Renumber();
            }
            Reindex();
            ActiveLine.ClearAll();
            CurrentSegment = Segments[0];
            MaxWidth = 0;
            MaxWidthRow = -1;
            MaxWidthOffset = 0;
        }

        public void FinishLoading()
        {
            RecalculateLines();
            CurrentSegment = Segments[0];
        }

        /// <summary>
        /// The text now matches the file just written, whose text starts preambleLength bytes in.
        /// </summary>
        public void MarkSaved(int preambleLength)
        {
            dataStart = preambleLength;
            foreach (LineSegment segment in Segments)
            {
                segment.Modified = false;
            }
        }

        public bool ReadInto(long line, int column, SaveBuffer buffer)
        {
            return ReadRange(line, column, 0, buffer, 0L, 0, true);
        }

        public bool ReadInto(long line, int column, SaveBuffer buffer, long endLine, int endColumn)
        {
            return ReadRange(line, column, 0, buffer, endLine, endColumn, false);
        }

        /// <summary>
        /// Goes on with a chunked read; firstSegment is where the search for the line starts, and
        /// an end of line 0, column 0 stands for the end of the text.
        /// </summary>
        public bool ReadInto(long line, int column, int firstSegment, SaveBuffer buffer, long endLine, int endColumn)
        {
            return ReadRange(line, column, firstSegment, buffer, endLine, endColumn, endLine == 0L && endColumn == 0);
        }

        /// <summary>
        /// Fills buffer with the bytes from (line, column) on, whole lines at a time, until the
        /// chunk is full or the end is reached. Returns true when the end was reached; otherwise
        /// NextLine and NextColumn tell where the next chunk starts.
        /// </summary>
        private bool ReadRange(long line, int column, int firstSegment, SaveBuffer buffer, long endLine, int endColumn, bool toEnd)
        {
            buffer.Count = 0;
            buffer.EndLine = endLine;
            buffer.EndColumn = endColumn;
            long position = PositionOf(line, column);
            long end = toEnd ? length : PositionOf(endLine, endColumn);
            int s;
            int i;
            LocatePosition(position, firstSegment, out s, out i);
            while (position < end && s < Segments.Count)
            {
                LineSegment segment = Segments[s];
                long slotStart = segment.Start + segment.Offsets[i];
                int from = (int)(position - slotStart);
                int take = (int)Math.Min(segment.Lengths[i] - from, end - position);
                buffer.Append(segment.CachedBytes[i], from, take);
                position += take;
                if (++i >= segment.Count)
                {
                    i = 0;
                    s++;
                }
                if (buffer.Count >= buffer.ChunkSize && position < end)
                {
                    buffer.NextLine = Segments[s].FirstLine + i;
                    buffer.NextColumn = 0;
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Lines and positions

        /// <summary>
        /// Finds the segment and slot of a line. A column beyond the line is pulled back to its
        /// end. Returns false, with both indexes -1, for a line outside the text.
        /// </summary>
        public bool FindSegment(long line, ref int column, out int segmentIndex, out int lineInSegment)
        {
            if (!LocateLine(line, out segmentIndex, out lineInSegment))
            {
                return false;
            }
            int lineLength = Segments[segmentIndex].GetCodePointLength(lineInSegment, true);
            if (column > lineLength)
            {
                column = lineLength;
            }
            return true;
        }

        /// <summary>
        /// Finds the slot holding byte position; true when that slot has the given key.
        /// </summary>
        public bool FindSegment(long position, long key, out int segmentIndex, out int lineInSegment)
        {
            LocatePosition(position, 0, out segmentIndex, out lineInSegment);
            return Segments[segmentIndex].Keys[lineInSegment] == key;
        }

        public long GetLineNumber(int segmentIndex, int lineInSegment)
        {
            return Segments[segmentIndex].FirstLine + lineInSegment;
        }

        public int GetLineBreakLength(LineSegment segment, int lineInSegment)
        {
            return segment.LineBreaks[lineInSegment];
        }

        /// <summary>
        /// The length of a line in code points, with or without its break; 0 outside the text.
        /// </summary>
        public long GetLineLength(long line, bool includeBreak)
        {
            int s;
            int i;
            if (!LocateLine(line, out s, out i))
            {
                return 0;
            }
            return Segments[s].GetCodePointLength(i, includeBreak);
        }

        /// <summary>
        /// The length of a line in bytes, its break included.
        /// </summary>
        public long GetLineByteCount(long line)
        {
            int s;
            int i;
            if (!LocateLine(line, out s, out i))
            {
                return 0;
            }
            return Segments[s].Lengths[i];
        }

        /// <summary>
        /// Up to count code points of a line from column on, with or without the line break;
        /// never more than the rest of that line.
        /// </summary>
        public string GetText(long line, int column, int count, bool includeBreak)
        {
            int s;
            int i;
            if (count <= 0 || column < 0 || !LocateLine(line, out s, out i))
            {
                return "";
            }
            LineSegment segment = Segments[s];
            string text = segment.Texts[i];
            if (!includeBreak)
            {
                text = text.Substring(0, text.Length - segment.LineBreaks[i]);
            }
            int start = CharIndexOf(text, column);
            text = text.Substring(start);
            return text.Substring(0, CharIndexOf(text, count));
        }

        /// <summary>
        /// The byte offset of (line, column) in the text; a column beyond the line counts as its
        /// end, break included, and a line beyond the text as the end of the text.
        /// </summary>
        private long PositionOf(long line, int column)
        {
            int s;
            int i;
            if (!LocateLine(line, out s, out i))
            {
                return line < 0 ? 0 : length;
            }
            LineSegment segment = Segments[s];
            string text = segment.Texts[i];
            int charIndex = CharIndexOf(text, Math.Max(0, column));
            return segment.Start + segment.Offsets[i] + encoding.GetByteCount(text.Substring(0, charIndex));
        }

        /// <summary>
        /// The line holding byte position.
        /// </summary>
        private long LineOfPosition(long position)
        {
            int s;
            int i;
            LocatePosition(position, 0, out s, out i);
            return Segments[s].FirstLine + i;
        }

        private bool LocateLine(long line, out int segmentIndex, out int lineInSegment)
        {
            segmentIndex = -1;
            lineInSegment = -1;
            if (line < 0 || line >= lineCount)
            {
                return false;
            }
            int low = 0;
            int high = Segments.Count - 1;
            while (low < high)
            {
                int middle = (low + high + 1) / 2;
                if (Segments[middle].FirstLine <= line)
                {
                    low = middle;
                }
                else
                {
                    high = middle - 1;
                }
            }
            segmentIndex = low;
            lineInSegment = (int)(line - Segments[low].FirstLine);
            return true;
        }

        /// <summary>
        /// The slot holding byte position, looked for from segment firstSegment on; the end of
        /// the text falls in the last slot.
        /// </summary>
        private void LocatePosition(long position, int firstSegment, out int segmentIndex, out int lineInSegment)
        {
            int low = Math.Max(0, Math.Min(firstSegment, Segments.Count - 1));
            int high = Segments.Count - 1;
            if (Segments[low].Start > position)
            {
                low = 0;
            }
            while (low < high)
            {
                int middle = (low + high + 1) / 2;
                if (Segments[middle].Start <= position)
                {
                    low = middle;
                }
                else
                {
                    high = middle - 1;
                }
            }
            LineSegment segment = Segments[low];
            int offset = (int)Math.Min(position - segment.Start, segment.EndOffset);
            int first = 0;
            int last = segment.Count - 1;
            while (first < last)
            {
                int middle = (first + last + 1) / 2;
                if (segment.Offsets[middle] <= offset)
                {
                    first = middle;
                }
                else
                {
                    last = middle - 1;
                }
            }
            segmentIndex = low;
            lineInSegment = first;
        }

        #endregion

        #region Measuring

        /// <summary>
        /// The x position in pixels of a column of a line, tabs expanded; a negative column
        /// measures the whole line. Whole lines are measured once and kept.
        /// </summary>
        public long GetXPosition(long line, int column)
        {
            int s;
            int i;
            if (!LocateLine(line, out s, out i))
            {
                return 0;
            }
            LineSegment segment = Segments[s];
            int lineLength = segment.GetCodePointLength(i, false);
            bool whole = column < 0 || column >= lineLength;
            if (whole && segment.Kinds[i] >= 0)
            {
                return segment.Kinds[i];
            }
            string text = GetText(line, 0, whole ? lineLength : column, false);
            int width = Editor.GetTabbedWidth(ref text, Editor.EffectiveTabWidth);
            if (whole)
            {
                segment.Kinds[i] = width;
            }
            return width;
        }

        /// <summary>
        /// The column of the character that holds pixel x of a line, tabs expanded; the end of
        /// the line when x lies beyond it. hitColumn is the x position that character starts at,
        /// hitSegment its segment and hitOffset its byte offset in the line.
        /// </summary>
        public int GetCharIndexAtX(long line, int x, out int hitColumn, out int hitSegment, out int hitOffset)
        {
            hitColumn = 0;
            hitSegment = -1;
            hitOffset = 0;
            int s;
            int i;
            if (!LocateLine(line, out s, out i))
            {
                return 0;
            }
            hitSegment = s;
            string text = GetText(line, 0, int.MaxValue, false);
            if (text.Length == 0)
            {
                return 0;
            }
            int tabWidth = Editor.EffectiveTabWidth;
            string expanded = text.Replace("\t", new string(' ', tabWidth));
            Size size = new Size();
            int[] extents = Editor.MeasureCharacterPositions(ref expanded, ref size);
            int charIndex = expanded.Length;
            if (extents != null)
            {
                for (int k = 0; k < extents.Length; k++)
                {
                    if (extents[k] > x)
                    {
                        charIndex = k;
                        break;
                    }
                }
                hitColumn = charIndex > 0 ? extents[charIndex - 1] : 0;
            }
            TextBuffer expandedBuffer = new TextBuffer(ref expanded, null, encoding);
            TextBuffer lineBuffer = new TextBuffer(ref text, null, encoding);
            int column = lineBuffer.FindTabColumn(expandedBuffer.CharToCodePointIndex(charIndex), tabWidth);
            hitOffset = encoding.GetByteCount(text.Substring(0, CharIndexOf(text, column)));
            return column;
        }

        /// <summary>
        /// How a line shows with the view scrolled scrollX pixels to the right: the first visible
        /// column is returned, with its char index, its byte offset and the x offset (zero or
        /// less) it is drawn at. A line that lies wholly left of the view shows nothing; its
        /// length is then returned negated, with the char and byte lengths negated too.
        /// </summary>
        public int GetRowInfo(long line, int scrollX, out int charStart, out int byteStart, out int pixelOffset)
        {
            charStart = 0;
            byteStart = 0;
            pixelOffset = 0;
            int s;
            int i;
            if (scrollX <= 0 || !LocateLine(line, out s, out i))
            {
                return 0;
            }
            LineSegment segment = Segments[s];
            int lineLength = segment.GetCodePointLength(i, false);
            long width = GetXPosition(line, -1);
            if (lineLength > 0 && width <= scrollX)
            {
                charStart = -(segment.CharLengths[i] - segment.LineBreaks[i]);
                byteStart = -(segment.Lengths[i] - segment.Flags[i]);
                pixelOffset = (int)width - scrollX;
                return -lineLength;
            }
            int hitColumn;
            int hitSegment;
            int column = GetCharIndexAtX(line, scrollX, out hitColumn, out hitSegment, out byteStart);
            charStart = CharIndexOf(segment.Texts[i], column);
            pixelOffset = hitColumn - scrollX;
            return column;
        }

        /// <summary>
        /// Forgets the measured widths, after the font changed.
        /// </summary>
        public void ResetLayout()
        {
            MaxWidth = 0;
            MaxWidthRow = -1;
            MaxWidthOffset = 0;
            foreach (LineSegment segment in Segments)
            {
                for (int i = 0; i < segment.Count; i++)
                {
                    segment.Kinds[i] = -1;
                }
            }
        }

        /// <summary>
        /// Measures the line that is longest once tabs are expanded as the widest one.
        /// </summary>
        public void RecalculateLines()
        {
            int tabWidth = Editor.EffectiveTabWidth;
            long longest = -1;
            long longestLength = -1;
            foreach (LineSegment segment in Segments)
            {
                for (int i = 0; i < segment.Count; i++)
                {
                    string text = segment.Texts[i];
                    long expandedLength = text.Length - segment.LineBreaks[i];
                    for (int k = 0; k < text.Length; k++)
                    {
                        if (text[k] == '\t')
                        {
                            expandedLength += tabWidth - 1;
                        }
                    }
                    if (expandedLength > longestLength)
                    {
                        longestLength = expandedLength;
                        longest = segment.FirstLine + i;
                    }
                }
            }
            MaxWidth = GetXPosition(longest, -1);
            MaxWidthRow = (int)longest;
            int s;
            int index;
            MaxWidthOffset = LocateLine(longest, out s, out index) ? Segments[s].Offsets[index] : 0;
        }

        #endregion

        #region Editing

        public void Insert(long line, int column, string text)
        {
            InsertText(line, column, ref text, null, true);
        }

        /// <summary>
        /// Inserts text at (line, column): the given bytes when there are any, else the text in
        /// the document's encoding. Returns the number of lines added.
        /// </summary>
        public int InsertText(long line, int column, ref string text, byte[] bytes, bool record)
        {
            byte[] data = bytes ?? encoding.GetBytes(text);
            if (data.Length == 0)
            {
                return 0;
            }
            long before = lineCount;
            long firstLine;
            int newLines;
            InsertAt(PositionOf(line, column), data, record, out firstLine, out newLines);
            MarkModified();
            if (Markers.Count > 0)
            {
                MarkLinesChanged(-1, -1, -1, -1, (int)firstLine, newLines);
            }
            return (int)(lineCount - before);
        }

        /// <summary>
        /// Deletes count characters from (line, column) on; a line break counts as one.
        /// </summary>
        public void Delete(long line, int column, int count, bool record, bool markModified)
        {
            long endLine = line;
            int endColumn = column;
            while (count > 0 && endLine < lineCount)
            {
                long lineLength = GetLineLength(endLine, false);
                if (endColumn >= lineLength)
                {
                    if (endLine + 1 >= lineCount)
                    {
                        break;
                    }
                    endLine++;
                    endColumn = 0;
                }
                else
                {
                    endColumn++;
                }
                count--;
            }
            DeleteRange(line, column, endLine, endColumn, record, true, markModified);
        }

        /// <summary>
        /// Removes the text from (startLine, startColumn) up to (endLine, endColumn). With
        /// markLines the line the range leaves behind is marked changed in the comparison table.
        /// </summary>
        public void DeleteRange(long startLine, int startColumn, long endLine, int endColumn, bool record, bool markLines, bool markModified)
        {
            long start = PositionOf(startLine, startColumn);
            long end = PositionOf(endLine, endColumn);
            if (end <= start)
            {
                return;
            }
            byte[] removed = ReadBytes(start, (int)(end - start));
            string removedText = encoding.GetString(removed);
            RemoveAt(start, removed.Length, CountCodePoints(removedText), record);
            if (markModified)
            {
                MarkModified();
            }
            if (markLines && Markers.Count > 0)
            {
                MarkLinesChanged(-1, -1, -1, -1, (int)LineOfPosition(start), 1);
            }
        }

        /// <summary>
        /// Removes length bytes at position; charCount is the number of code points in them.
        /// </summary>
        public void RemoveBytes(long position, int length, int charCount, bool record, bool markModified)
        {
            RemoveAt(position, length, charCount, record);
            if (markModified)
            {
                MarkModified();
            }
        }

        /// <summary>
        /// Inserts length bytes at position, from bytes or else from the data the step entry
        /// kept. Returns the number of bytes inserted.
        /// </summary>
        public int InsertBytes(long position, int length, byte[] bytes, bool record, EditEntry entry)
        {
            byte[] data = bytes ?? entry.RemovedData;
            if (length < data.Length)
            {
                byte[] part = new byte[length];
                System.Buffer.BlockCopy(data, 0, part, 0, length);
                data = part;
            }
            long firstLine;
            int newLines;
            InsertAt(position, data, record, out firstLine, out newLines);
            return data.Length;
        }

        public void RestoreRun(ByteRun run)
        {
            long firstLine;
            int newLines;
            InsertAt(PositionOf(run.Position, run.Length), run.Data, false, out firstLine, out newLines);
        }

        public void InsertRun(ReaderRun run)
        {
            long firstLine;
            int newLines;
            InsertAt(PositionOf(run.Position, run.Column), run.Data, false, out firstLine, out newLines);
        }

        public void RemoveRun(ReaderRun run)
        {
            DeleteRange(run.Position, run.Column, run.EndLine, run.EndColumn, false, false, false);
        }

        private void InsertAt(long position, byte[] data, bool record, out long firstLine, out int newLines)
        {
            position = Math.Max(0, Math.Min(position, length));
            if (record && Editor.Renderer != null)
            {
                int s;
                int i;
                LocatePosition(position, 0, out s, out i);
                Editor.Renderer.Record(true, Editor.IsModified, position, data.Length, data, 0, this, s, i);
            }
            int oldLines;
            Splice(position, 0, data, out firstLine, out oldLines, out newLines);
            KeepTable(firstLine, oldLines, newLines);
        }

        private void RemoveAt(long position, int count, int charCount, bool record)
        {
            position = Math.Max(0, Math.Min(position, length));
            count = (int)Math.Min(count, length - position);
            if (count <= 0)
            {
                return;
            }
            if (record && Editor.Renderer != null)
            {
                int s;
                int i;
                LocatePosition(position, 0, out s, out i);
                Editor.Renderer.Record(false, Editor.IsModified, position, count, ReadBytes(position, count), charCount, this, s, i);
            }
            long firstLine;
            int oldLines;
            int newLines;
            Splice(position, count, new byte[0], out firstLine, out oldLines, out newLines);
            KeepTable(firstLine, oldLines, newLines);
        }

        private void MarkModified()
        {
            Editor.IsModified = true;
        }

        /// <summary>
        /// Replaces removeCount bytes at position with insert. The lines touched are taken out
        /// whole and put back split anew at their breaks; a line that loses its break takes in the
        /// line after it. firstLine is the first line taken out, oldLines how many were, newLines
        /// how many were put back.
        /// </summary>
        private void Splice(long position, int removeCount, byte[] insert, out long firstLine, out int oldLines, out int newLines)
        {
            int s;
            int i;
            LocatePosition(position, 0, out s, out i);
            LineSegment segment = Segments[s];
            firstLine = segment.FirstLine + i;
            int relative = (int)(position - segment.Start - segment.Offsets[i]);
            MemoryStream old = new MemoryStream();
            int gatherSegment = s;
            int gatherIndex = i;
            oldLines = 0;
            do
            {
                byte[] bytes = Segments[gatherSegment].CachedBytes[gatherIndex];
                old.Write(bytes, 0, bytes.Length);
                oldLines++;
                if (++gatherIndex >= Segments[gatherSegment].Count)
                {
                    gatherIndex = 0;
                    gatherSegment++;
                }
            }
            while (old.Length < relative + removeCount && gatherSegment < Segments.Count);
            byte[] oldData = old.ToArray();
            int removeEnd = Math.Min(relative + removeCount, oldData.Length);
            MemoryStream result = new MemoryStream();
            result.Write(oldData, 0, relative);
            result.Write(insert, 0, insert.Length);
            result.Write(oldData, removeEnd, oldData.Length - removeEnd);
            while (gatherSegment < Segments.Count && !EndsWithBreak(result))
            {
                byte[] bytes = Segments[gatherSegment].CachedBytes[gatherIndex];
                result.Write(bytes, 0, bytes.Length);
                oldLines++;
                if (++gatherIndex >= Segments[gatherSegment].Count)
                {
                    gatherIndex = 0;
                    gatherSegment++;
                }
            }
            byte[] newData = result.ToArray();
            List<byte[]> pieces = SplitLines(newData, 0, newData.Length);
            // Short of the end of the text, the new bytes end in a break, so the empty piece after
            // it belongs to the line that follows.
            if (gatherSegment < Segments.Count)
            {
                pieces.RemoveAt(pieces.Count - 1);
            }
            newLines = pieces.Count;
            ReplaceSlots(s, i, oldLines, pieces);
        }

        /// <summary>
        /// Puts the pieces in place of count slots from slot index of segment segmentIndex on.
        /// </summary>
        private void ReplaceSlots(int segmentIndex, int index, int count, List<byte[]> pieces)
        {
            LineSegment segment = Segments[segmentIndex];
            for (int k = 0; k < pieces.Count; k++)
            {
                AddSlot(segment, index + k, pieces[k]);
            }
            segment.Modified = true;
            int removeSegment = segmentIndex;
            int removeIndex = index + pieces.Count;
            int last = segmentIndex;
            while (count > 0)
            {
                LineSegment current = Segments[removeSegment];
                int here = Math.Min(count, current.Count - removeIndex);
                current.RemoveRange(removeIndex, here);
                current.Modified = true;
                count -= here;
                last = removeSegment;
                removeSegment++;
                removeIndex = 0;
            }
            // Emptied segments are dropped and overfull ones split, so every segment keeps
            // between one and 2 * SegmentLines lines.
            for (int k = last; k >= segmentIndex; k--)
            {
                LineSegment current = Segments[k];
                if (current.Count == 0)
                {
                    Segments.RemoveAt(k);
                    continue;
                }
                int parts = 0;
                while (current.Count > 2 * SegmentLines)
                {
                    LineSegment tail = new LineSegment();
                    int move = current.Count - SegmentLines;
                    for (int m = 0; m < move; m++)
                    {
                        int from = SegmentLines + m;
                        tail.Insert(m, current.CachedBytes[from], current.Texts[from], current.Tags[from], current.LineBreaks[from], current.Flags[from]);
                        tail.Kinds[m] = current.Kinds[from];
                    }
                    current.RemoveRange(SegmentLines, move);
                    tail.Modified = true;
                    Segments.Insert(k + 1 + parts, tail);
                    parts++;
                    current = tail;
                }
                for (int part = k; part <= k + parts; part++)
                {
                    Segments[part].Renumber();
                }
            }
            if (Segments.Count == 0)
            {
                LineSegment empty = new LineSegment();
                AddSlot(empty, 0, new byte[0]);
                empty.Renumber();
                Segments.Add(empty);
            }
            Reindex();
            if (CurrentSegment == null || !Segments.Contains(CurrentSegment))
            {
                CurrentSegment = Segments[Math.Min(segmentIndex, Segments.Count - 1)];
            }
        }

        /// <summary>
        /// Sets each segment's index, first line and start, and the totals.
        /// </summary>
        private void Reindex()
        {
            long line = 0;
            long start = 0;
            for (int s = 0; s < Segments.Count; s++)
            {
                LineSegment segment = Segments[s];
                segment.LineIndex = s;
                segment.FirstLine = line;
                segment.Start = start;
                line += segment.Count;
                start += segment.EndOffset;
            }
            lineCount = line;
            length = start;
        }

        private void AddSlot(LineSegment segment, int index, byte[] bytes)
        {
            string text = encoding.GetString(bytes);
            int breakChars = 0;
            int breakBytes = 0;
            if (text.EndsWith("\r\n", StringComparison.Ordinal))
            {
                breakChars = 2;
                breakBytes = carriageReturn.Length + lineFeed.Length;
            }
            else if (text.EndsWith("\n", StringComparison.Ordinal) || text.EndsWith("\r", StringComparison.Ordinal))
            {
                breakChars = 1;
                breakBytes = lineFeed.Length;
            }
            segment.Insert(index, bytes, text, CountCodePoints(text), breakChars, breakBytes);
        }

        private byte[] ReadBytes(long position, int count)
        {
            byte[] result = new byte[count];
            int done = 0;
            int s;
            int i;
            LocatePosition(position, 0, out s, out i);
            while (done < count && s < Segments.Count)
            {
                LineSegment segment = Segments[s];
                int from = (int)(position + done - segment.Start - segment.Offsets[i]);
                int take = Math.Min(segment.Lengths[i] - from, count - done);
                System.Buffer.BlockCopy(segment.CachedBytes[i], from, result, done, take);
                done += take;
                if (++i >= segment.Count)
                {
                    i = 0;
                    s++;
                }
            }
            return result;
        }

        /// <summary>
        /// Cuts bytes into lines at "\n", "\r" and "\r\n" in the document's encoding; each line
        /// keeps its break and the last piece, possibly empty, has none.
        /// </summary>
        private List<byte[]> SplitLines(byte[] data, int offset, int count)
        {
            List<byte[]> lines = new List<byte[]>();
            int unit = lineFeed.Length;
            int end = offset + count;
            int lineStart = offset;
            int position = offset;
            while (position + unit <= end)
            {
                if (BytesAt(data, position, lineFeed))
                {
                    position += unit;
                }
                else if (BytesAt(data, position, carriageReturn))
                {
                    position += unit;
                    if (position + unit <= end && BytesAt(data, position, lineFeed))
                    {
                        position += unit;
                    }
                }
                else
                {
                    position += unit;
                    continue;
                }
                lines.Add(Slice(data, lineStart, position));
                lineStart = position;
            }
            lines.Add(Slice(data, lineStart, end));
            return lines;
        }

        private bool EndsWithBreak(MemoryStream stream)
        {
            byte[] data = stream.GetBuffer();
            int end = (int)stream.Length;
            int unit = lineFeed.Length;
            return end >= unit && (BytesAt(data, end - unit, lineFeed) || BytesAt(data, end - unit, carriageReturn));
        }

        private static bool BytesAt(byte[] data, int position, byte[] pattern)
        {
            for (int k = 0; k < pattern.Length; k++)
            {
                if (data[position + k] != pattern[k])
                {
                    return false;
                }
            }
            return true;
        }

        private static byte[] Slice(byte[] data, int start, int end)
        {
            byte[] result = new byte[end - start];
            System.Buffer.BlockCopy(data, start, result, 0, result.Length);
            return result;
        }

        private static int CountCodePoints(string text)
        {
            int count = text.Length;
            for (int k = 0; k + 1 < text.Length; k++)
            {
                if (char.IsHighSurrogate(text[k]) && char.IsLowSurrogate(text[k + 1]))
                {
                    count--;
                    k++;
                }
            }
            return count;
        }

        /// <summary>
        /// The char index of a code point column of text, at most its length.
        /// </summary>
        private static int CharIndexOf(string text, int column)
        {
            int index = 0;
            while (column > 0 && index < text.Length)
            {
                if (char.IsHighSurrogate(text[index]) && index + 1 < text.Length && char.IsLowSurrogate(text[index + 1]))
                {
                    index++;
                }
                index++;
                column--;
            }
            return index;
        }

        #endregion

        #region Segment slots, for UndoStack

        /// <summary>
        /// A copy of the bytes of a slot.
        /// </summary>
        public byte[] GetSegmentData(LineSegment segment, int index)
        {
            return (byte[])segment.CachedBytes[index].Clone();
        }

        /// <summary>
        /// The offset the slots of segment segmentIndex start at, counted from the start of the
        /// segment before it: where that segment's bytes end.
        /// </summary>
        public int GetLineOffset(int segmentIndex)
        {
            return segmentIndex > 0 ? Segments[segmentIndex - 1].EndOffset : 0;
        }

        public void SetLineOffset(int segmentIndex, int offset)
        {
            if (segmentIndex > 0)
            {
                Segments[segmentIndex - 1].EndOffset = offset;
            }
        }

        /// <summary>
        /// Takes up the slots of a segment from index on again after they were changed in place:
        /// their text and lengths are read from their bytes, and the offsets and totals follow.
        /// </summary>
        public void RefreshSegment(int segmentIndex, int index)
        {
            LineSegment segment = Segments[segmentIndex];
            for (int i = Math.Max(0, index); i < segment.Count; i++)
            {
                byte[] bytes = segment.CachedBytes[i];
                if (bytes == null)
                {
                    continue;
                }
                long key = segment.Keys[i];
                segment.RemoveAt(i);
                AddSlot(segment, i, bytes);
                segment.Keys[i] = key;
            }
            segment.Renumber();
            Reindex();
        }

        public void RefreshSegment()
        {
            RefreshSegment(CurrentSegment.LineIndex, 0);
        }

        public void RemoveCurrentSegment()
        {
            int index = Segments.IndexOf(CurrentSegment);
            Segments.Remove(CurrentSegment);
            if (Segments.Count == 0)
            {
                LineSegment empty = new LineSegment();
                AddSlot(empty, 0, new byte[0]);
                empty.Renumber();
                Segments.Add(empty);
            }
            Reindex();
            CurrentSegment = Segments[Math.Max(0, Math.Min(index, Segments.Count - 1))];
        }

        #endregion

        #region Search, replace and indent

        /// <summary>
        /// Works on the text from (line, column) to (endLine, endColumn), an end line of -1
        /// meaning the end of the text:
        /// - with a run, puts its replacements back in (redo) or takes them out (undo);
        /// - with mode 1 or 2, indents or unindents the lines of the range; Note is what was taken
        ///   from the start of caretLine;
        /// - with findFirst, finds the first match of frame (the last before the start when
        ///   searching backward): Details is where it starts, Label the text matched;
        /// - otherwise replaces every match, as one undo step.
        /// StartIndex is the number of lines changed, matches found or replacements made.
        /// </summary>
        public SearchResult Search(long line, int column, long endLine, int endColumn, ControlFrame frame, EditOperation operation, bool findFirst, StringRun run, bool redo, int mode = 0, int caretLine = -1)
        {
            SearchResult result = new SearchResult(0);
            if (endLine < 0 || endLine >= lineCount)
            {
                endLine = lineCount - 1;
                endColumn = int.MaxValue;
            }
            if (run != null)
            {
                long start = PositionOf(line, column);
                int count = run.Offsets.Count;
                for (int k = 0; k < count; k++)
                {
                    int index = redo ? k : count - 1 - k;
                    byte[] from = encoding.GetBytes(redo ? run.OldTexts[index] : run.NewTexts[index]);
                    byte[] to = encoding.GetBytes(redo ? run.NewTexts[index] : run.OldTexts[index]);
                    long firstLine;
                    int oldLines;
                    int newLines;
                    Splice(start + run.Offsets[index], from.Length, to, out firstLine, out oldLines, out newLines);
                    KeepTable(firstLine, oldLines, newLines);
                }
                result.StartIndex = count;
                return result;
            }
            if (mode != 0)
            {
                return TransformLines(line, endLine, endColumn, frame, mode, caretLine);
            }
            Regex regex = BuildRegex(frame);
            if (regex == null)
            {
                return result;
            }
            if (findFirst)
            {
                return frame.SearchBackward ? FindLast(regex, line, column) : FindFirst(regex, line, column, endLine, endColumn);
            }
            return ReplaceAll(regex, line, column, endLine, endColumn, frame, operation);
        }

        private static Regex BuildRegex(ControlFrame frame)
        {
            if (string.IsNullOrEmpty(frame.FindText))
            {
                return null;
            }
            string pattern = frame.UseRegex ? frame.FindText : Regex.Escape(frame.FindText);
            if (frame.WholeWord)
            {
                pattern = "\\b" + pattern + "\\b";
            }
            try
            {
                return new Regex(pattern, frame.MatchCase ? RegexOptions.CultureInvariant : RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
            catch (ArgumentException)
            {
                // A pattern that is no valid expression matches nothing, as in the grid's search.
                return null;
            }
        }

        private SearchResult FindFirst(Regex regex, long line, int column, long endLine, int endColumn)
        {
            SearchResult result = new SearchResult(0);
            for (long l = Math.Max(0, line); l <= endLine; l++)
            {
                string text = GetText(l, 0, int.MaxValue, false);
                int from = l == line ? CharIndexOf(text, column) : 0;
                int to = l == endLine ? CharIndexOf(text, endColumn) : text.Length;
                Match match = regex.Match(text, from);
                if (match.Success && match.Index + match.Length <= to)
                {
                    SetMatch(ref result, match, text, l);
                    return result;
                }
            }
            return result;
        }

        private SearchResult FindLast(Regex regex, long line, int column)
        {
            SearchResult result = new SearchResult(0);
            for (long l = Math.Min(line, lineCount - 1); l >= 0; l--)
            {
                string text = GetText(l, 0, int.MaxValue, false);
                int before = l == line ? CharIndexOf(text, column) : text.Length;
                Match last = null;
                for (Match match = regex.Match(text); match.Success && match.Index < before; match = match.NextMatch())
                {
                    last = match;
                }
                if (last != null)
                {
                    SetMatch(ref result, last, text, l);
                    return result;
                }
            }
            return result;
        }

        private static void SetMatch(ref SearchResult result, Match match, string text, long line)
        {
            result.RegexMatch = match;
            result.Details = new LoadOptions((int)line, CountCodePoints(text.Substring(0, match.Index)));
            result.Label = match.Value;
            result.StartIndex = 1;
        }

        private SearchResult ReplaceAll(Regex regex, long line, int column, long endLine, int endColumn, ControlFrame frame, EditOperation operation)
        {
            SearchResult result = new SearchResult(0);
            bool wasModified = Editor.IsModified;
            long start = PositionOf(line, column);
            StringRun run = new StringRun(line, column);
            for (long l = line; l <= endLine && l < lineCount; l++)
            {
                string text = GetText(l, 0, int.MaxValue, false);
                int from = l == line ? CharIndexOf(text, column) : 0;
                int to = l == endLine ? CharIndexOf(text, endColumn) : text.Length;
                int count = 0;
                string replaced = text.Substring(0, from) + regex.Replace(text.Substring(from, to - from), delegate(Match match)
                {
                    count++;
                    return operation != null ? operation.ExpandReplacement(match, frame, match.Value) : frame.ReplaceText;
                }) + text.Substring(to);
                if (count == 0 || replaced == text)
                {
                    continue;
                }
                long position = PositionOf(l, 0);
                run.Offsets.Add(position - start);
                run.OldTexts.Add(text);
                run.NewTexts.Add(replaced);
                long firstLine;
                int oldLines;
                int newLines;
                Splice(position, encoding.GetByteCount(text), encoding.GetBytes(replaced), out firstLine, out oldLines, out newLines);
                KeepTable(firstLine, oldLines, newLines);
                // Replacements with line breaks add lines; the range grows with them.
                int added = newLines - oldLines;
                l += added;
                endLine += added;
                result.StartIndex += count;
            }
            if (run.Offsets.Count > 0)
            {
                if (Editor.Renderer != null)
                {
                    Editor.Renderer.Record(wasModified, run);
                    Editor.Renderer.EndUpdate();
                }
                MarkModified();
            }
            return result;
        }

        private SearchResult TransformLines(long firstLine, long lastLine, int lastColumn, ControlFrame frame, int mode, int caretLine)
        {
            SearchResult result = new SearchResult(0);
            // A range ending at column 0 leaves its last line alone.
            if (lastColumn == 0 && lastLine > firstLine)
            {
                lastLine--;
            }
            int tabWidth = Editor.EffectiveTabWidth;
            for (long l = firstLine; l <= lastLine && l < lineCount; l++)
            {
                if (mode == 1)
                {
                    string indent = frame.IndentText;
                    InsertText(l, 0, ref indent, null, true);
                    result.StartIndex++;
                    continue;
                }
                string text = GetText(l, 0, int.MaxValue, false);
                int remove = 0;
                if (frame.UnindentText.Length > 0 && text.StartsWith(frame.UnindentText, StringComparison.Ordinal))
                {
                    remove = frame.UnindentText.Length;
                }
                else
                {
                    while (remove < tabWidth && remove < text.Length && text[remove] == ' ')
                    {
                        remove++;
                    }
                }
                if (remove > 0)
                {
                    if (l == caretLine)
                    {
                        result.Note = text.Substring(0, remove);
                    }
                    DeleteRange(l, 0, l, remove, true, false, true);
                    result.StartIndex++;
                }
            }
            return result;
        }

        #endregion

        #region Comparison table

        /// <summary>
        /// The key a line is compared by: the hash of its text, without the leading or trailing
        /// spaces or the line break when the style ignores them.
        /// </summary>
        public ulong GetLineState(long line, DiagramStyle style)
        {
            string text = GetText(line, 0, int.MaxValue, style == null || !style.TextIgnoreLineFeed);
            if (style != null && style.TextIgnoreLeadingSpaces)
            {
                text = text.TrimStart(' ', '\t');
            }
            if (style != null && style.TextIgnoreTrailingSpaces)
            {
                string trimmed = text.TrimEnd('\r', '\n');
                string lineBreak = text.Substring(trimmed.Length);
                text = trimmed.TrimEnd(' ', '\t') + lineBreak;
            }
            return UiHelper.HashText(ref text);
        }

        private ulong GetRawKey(long line)
        {
            string text = GetText(line, 0, int.MaxValue, true);
            return UiHelper.HashText(ref text);
        }

        /// <summary>
        /// Builds the entries of table for the lines from firstLine to lastLine (-1: the last
        /// line) with the style, which later edits go on using. Unless partial, the entries from
        /// firstLine on are built anew; with partial only those of the range are.
        /// </summary>
        public void ApplyRenderOptions(SequenceTable table, int firstLine, int lastLine, DiagramStyle style, bool partial)
        {
            lineStyle = style;
            long last = lastLine < 0 ? lineCount - 1 : Math.Min(lastLine, lineCount - 1);
            if (!partial)
            {
                if (firstLine <= 0)
                {
                    table.ClearAll();
                }
                else if (table.Length > firstLine)
                {
                    table.RemoveSpan(firstLine, table.Length - firstLine);
                }
            }
            for (long l = Math.Max(0, firstLine); l <= last; l++)
            {
                table.SetAt(GetLineState(l, style), GetRawKey(l), (int)l);
            }
        }

        /// <summary>
        /// Brings ActiveLine in step after lines changed: the entries of the removed lines go,
        /// entries for the inserted ones come in, and the changed lines get their keys anew. Each
        /// range is left out with -1.
        /// </summary>
        public void MarkLinesChanged(int removedFirst, int removedLast, int insertedFirst, int insertedLast, int changedFirst, int changedCount)
        {
            SequenceTable table = ActiveLine;
            if (removedFirst >= 0 && removedLast >= removedFirst && removedFirst < table.Length)
            {
                table.RemoveSpan(removedFirst, Math.Min(removedLast, table.Length - 1) - removedFirst + 1);
            }
            if (insertedFirst >= 0 && insertedLast >= insertedFirst)
            {
                List<ulong> keys = new List<ulong>();
                List<ulong> rawKeys = new List<ulong>();
                for (long l = insertedFirst; l <= insertedLast && l < lineCount; l++)
                {
                    keys.Add(GetLineState(l, lineStyle));
                    rawKeys.Add(GetRawKey(l));
                }
                table.InsertSpan(keys, rawKeys, Math.Min(insertedFirst, table.Length));
            }
            if (changedFirst >= 0)
            {
                long end = Math.Min((long)changedFirst + changedCount, lineCount);
                for (long l = changedFirst; l < end; l++)
                {
                    table.SetAt(GetLineState(l, lineStyle), GetRawKey(l), (int)l);
                }
            }
        }

        /// <summary>
        /// After an undo or redo: the lines holding the given byte positions, removed (from, to),
        /// inserted (from, to) and changed (from, count), get their keys anew. -1 leaves a
        /// position out.
        /// </summary>
        public void UpdateMarkers(int removedFrom, int removedTo, int insertedFrom, int insertedTo, int changedFrom, int changedCount)
        {
            long low = long.MaxValue;
            long high = -1;
            foreach (long position in new long[] { removedFrom, removedTo, insertedFrom, insertedTo, changedFrom, changedFrom + Math.Max(changedCount, 1) - 1 })
            {
                if (position >= 0)
                {
                    long clamped = Math.Min(position, length);
                    low = Math.Min(low, clamped);
                    high = Math.Max(high, clamped);
                }
            }
            if (high < 0)
            {
                return;
            }
            long first = LineOfPosition(low);
            long last = LineOfPosition(high);
            MarkLinesChanged(-1, -1, -1, -1, (int)first, (int)(last - first + 1));
        }

        /// <summary>
        /// Keeps ActiveLine in step with a splice, while it is in use.
        /// </summary>
        private void KeepTable(long firstLine, int oldLines, int newLines)
        {
            if (Markers.Count > 0)
            {
                MarkLinesChanged((int)firstLine, (int)firstLine + oldLines - 1, (int)firstLine, (int)firstLine + newLines - 1, -1, 0);
            }
        }

        /// <summary>
        /// Where the comparison of this line and otherLine of editor's text starts on each side:
        /// after the leading spaces when the style ignores them. The flags tell, side by side,
        /// whether the line break takes part: the line has to exist and the style not ignore it.
        /// </summary>
        public Point GetPositionPoint(int line, EditorBox editor, int otherLine, DiagramStyle style, out bool compareBreak, out bool otherCompareBreak)
        {
            TextDocument other = editor.LineBuffer;
            compareBreak = line >= 0 && line < lineCount && !style.ZoomIgnoreLineFeed;
            otherCompareBreak = other != null && otherLine >= 0 && otherLine < other.LineCount && !style.ZoomIgnoreLineFeed;
            return new Point(GetLeadingSpaces(line, style), other != null ? other.GetLeadingSpaces(otherLine, style) : 0);
        }

        private int GetLeadingSpaces(long line, DiagramStyle style)
        {
            if (!style.ZoomIgnoreLeadingSpaces)
            {
                return 0;
            }
            string text = GetText(line, 0, int.MaxValue, false);
            return text.Length - text.TrimStart(' ', '\t').Length;
        }

        /// <summary>
        /// Makes table the character table of a line, from char start on, length chars long (-1:
        /// to the end, less the trailing spaces when the comparison ignores them): one entry per
        /// character, its offset counted from start. With compareBreak the line break is the
        /// table's Label, its length the Depth.
        /// </summary>
        public void ApplyEditRange(ref SequenceTable table, int line, int start, int length, bool compareBreak)
        {
            table = new SequenceTable();
            table.Origin = start;
            if (line < 0 || line >= lineCount)
            {
                return;
            }
            string full = GetText(line, 0, int.MaxValue, true);
            string text = GetText(line, 0, int.MaxValue, false);
            int end = text.Length;
            if (length >= 0)
            {
                end = Math.Min(end, start + length);
            }
            else if (lineStyle != null && lineStyle.ZoomIgnoreTrailingSpaces)
            {
                end = text.TrimEnd(' ', '\t').Length;
            }
            for (int k = start; k < end; )
            {
                int width = (char.IsHighSurrogate(text[k]) && k + 1 < end && char.IsLowSurrogate(text[k + 1])) ? 2 : 1;
                string token = text.Substring(k, width);
                ulong key = UiHelper.HashText(ref token);
                table.Append(key, key, (short)width, k - start);
                k += width;
            }
            if (compareBreak)
            {
                table.Label = full.Substring(text.Length);
                table.Depth = table.Label.Length;
            }
        }

        #endregion
    }
}
