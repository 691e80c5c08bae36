using System;
using System.IO;
using System.Text;
using XmlEditor;

namespace TextEditor
{
    /// <summary>
    /// Chunked writer of an EditorBox's text. TextDocument.ReadInto fills Data with up to about
    /// chunkSize bytes of the text in the document's encoding and notes where the next chunk
    /// starts (NextLine, NextColumn) and where the range ends (EndLine, EndColumn); the chunk is
    /// then appended as text or written out as bytes.
    /// </summary>
    public class SaveBuffer : IDisposable
    {
        private int chunkSize;
        private Encoding encoding;

        public byte[] Data = new byte[0];
        public int Count;
        public long NextLine;
        public int NextColumn;
        public long EndLine;
        public int EndColumn;

        public SaveBuffer(int chunkSize, Encoding encoding, XmlGridEditor context)
        {
            this.chunkSize = chunkSize;
            this.encoding = encoding;
        }

        /// <summary>
        /// The number of bytes a chunk is filled up to.
        /// </summary>
        public int ChunkSize
        {
            get
            {
                return chunkSize;
            }
        }

        /// <summary>
        /// Adds bytes to the chunk; Data grows as needed, so a small text takes little memory.
        /// </summary>
        public void Append(byte[] bytes, int offset, int count)
        {
            if (Count + count > Data.Length)
            {
                byte[] grown = new byte[Math.Max(Count + count, Math.Min(chunkSize, Data.Length * 2))];
                Buffer.BlockCopy(Data, 0, grown, 0, Count);
                Data = grown;
            }
            Buffer.BlockCopy(bytes, offset, Data, Count, count);
            Count += count;
        }

        public void Reset()
        {
            Count = 0;
            NextLine = 0;
            NextColumn = 0;
            EndLine = 0;
            EndColumn = 0;
        }

        public void AppendTo(StringBuilder builder)
        {
            if (Count > 0)
            {
                builder.Append(encoding.GetString(Data, 0, Count));
            }
        }

        public void WriteTo(Stream stream)
        {
            stream.Write(Data, 0, Count);
        }

        public void Dispose()
        {
            Data = new byte[0];
            Count = 0;
        }
    }
}
