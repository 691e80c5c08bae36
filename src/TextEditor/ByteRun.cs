namespace TextEditor
{
    /// <summary>
    /// An undo payload of bytes (see UndoStack.Record).
    /// </summary>
    public class ByteRun
    {
    }
}
