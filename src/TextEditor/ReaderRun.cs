namespace TextEditor
{
    /// <summary>
    /// An undo payload of a reader (see UndoStack.Record).
    /// </summary>
    public class ReaderRun
    {
    }
}
