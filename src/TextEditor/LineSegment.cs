using System.Collections.Generic;

namespace TextEditor
{
    /// <summary>
    /// The segments of one line of a TextDocument: a block of consecutive lines, one slot per
    /// line, each slot holding the line's bytes with its line break (the last line of the
    /// document has none). The lists run in parallel, one entry per slot.
    /// </summary>
    public class LineSegment
    {
        // Where a slot's bytes come from: Int64.MinValue for bytes the document holds itself,
        // which is all of them, since the text is read in whole.
        public List<long> Keys = new List<long>();
        // Code points of the line, its break included.
        public List<int> Tags = new List<int>();
        // Bytes of the line, its break included.
        public List<int> Lengths = new List<int>();
        // Bytes of the line break.
        public List<int> Flags = new List<int>();
        // The measured width of the line in pixels, -1 while not measured.
        public List<int> Kinds = new List<int>();
        // Byte offset of the line from the start of the segment.
        public List<int> Offsets = new List<int>();
        public List<byte[]> CachedBytes = new List<byte[]>();
        // UTF-16 chars of the line, its break included.
        public List<int> CharLengths = new List<int>();
        // UTF-16 chars of the line break: 0, 1 or 2.
        public List<int> LineBreaks = new List<int>();
        internal List<string> Texts = new List<string>();

        // The index of the segment in TextDocument.Segments.
        public int LineIndex;
        // Set when a slot changed since the text was loaded or saved.
        public bool Modified;

        // The document line of the first slot, the document byte offset of the segment and the
        // byte offset its bytes end at, counted from that start.
        internal long FirstLine;
        internal long Start;
        internal int EndOffset;

        public int Count
        {
            get
            {
                return Keys.Count;
            }
        }

        /// <summary>
        /// A segment left without slots stands for no text and is passed over.
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                return Count == 0;
            }
        }

        public void RemoveAt(int index)
        {
            RemoveRange(index, 1);
        }

        internal void RemoveRange(int index, int count)
        {
            Keys.RemoveRange(index, count);
            Tags.RemoveRange(index, count);
            Lengths.RemoveRange(index, count);
            Flags.RemoveRange(index, count);
            Kinds.RemoveRange(index, count);
            Offsets.RemoveRange(index, count);
            CachedBytes.RemoveRange(index, count);
            CharLengths.RemoveRange(index, count);
            LineBreaks.RemoveRange(index, count);
            Texts.RemoveRange(index, count);
        }

        internal void Insert(int index, byte[] bytes, string text, int codePoints, int breakChars, int breakBytes)
        {
            Keys.Insert(index, long.MinValue);
            Tags.Insert(index, codePoints);
            Lengths.Insert(index, bytes.Length);
            Flags.Insert(index, breakBytes);
            Kinds.Insert(index, -1);
            Offsets.Insert(index, 0);
            CachedBytes.Insert(index, bytes);
            CharLengths.Insert(index, text.Length);
            LineBreaks.Insert(index, breakChars);
            Texts.Insert(index, text);
        }

        /// <summary>
        /// Sets the slot offsets from the lengths, and where the segment's bytes end.
        /// </summary>
        internal void Renumber()
        {
            int offset = 0;
            for (int i = 0; i < Count; i++)
            {
                Offsets[i] = offset;
                offset += Lengths[i];
            }
            EndOffset = offset;
        }

        public int GetCodePointLength(int index, bool includeBreak)
        {
            return includeBreak ? Tags[index] : Tags[index] - LineBreaks[index];
        }

        /// <summary>
        /// The bytes of the line in slot index, with or without its break. offset is moved past
        /// the bytes returned. A column beyond the line is pulled back to its end, and truncated
        /// then tells that it was.
        /// </summary>
        public byte[] ReadLine(int index, ref int column, ref int offset, bool includeBreak, out bool truncated)
        {
            byte[] bytes = CachedBytes[index];
            if (!includeBreak && Flags[index] > 0)
            {
                byte[] line = new byte[bytes.Length - Flags[index]];
                System.Buffer.BlockCopy(bytes, 0, line, 0, line.Length);
                bytes = line;
            }
            int length = GetCodePointLength(index, includeBreak);
            truncated = column > length;
            if (truncated)
            {
                column = length;
            }
            offset += bytes.Length;
            return bytes;
        }
    }
}
