namespace TextEditor
{
    /// <summary>
    /// An undo payload of bytes (see UndoStack.Record): a removed range, from line Position,
    /// column Length to line Content, column Mode, and the bytes it held. Undo puts the bytes back
    /// at the start of the range, redo removes the range again.
    /// </summary>
    public class ByteRun
    {
        public long Position;
        public int Length;
        public long Content;
        public int Mode;
        public byte[] Data;

        public ByteRun(long line, int column, long endLine, int endColumn, byte[] data)
        {
            Position = line;
            Length = column;
            Content = endLine;
            Mode = endColumn;
            Data = data;
        }
    }
}
