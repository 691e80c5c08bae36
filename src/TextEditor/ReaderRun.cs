namespace TextEditor
{
    /// <summary>
    /// An undo payload of a reader (see UndoStack.Record): a block read in at line Position,
    /// column Column, ending at line EndLine, column EndColumn, and the bytes read. Undo removes
    /// the block, redo reads the bytes in again.
    /// </summary>
    public class ReaderRun
    {
        public long Position;
        public int Column;
        public long EndLine;
        public int EndColumn;
        public byte[] Data;

        public ReaderRun(long line, int column, long endLine, int endColumn, byte[] data)
        {
            Position = line;
            Column = column;
            EndLine = endLine;
            EndColumn = endColumn;
            Data = data;
        }
    }
}
