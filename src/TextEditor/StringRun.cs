namespace TextEditor
{
    /// <summary>
    /// An undo payload of a string (see UndoStack.Record).
    /// </summary>
    public class StringRun
    {
    }
}
