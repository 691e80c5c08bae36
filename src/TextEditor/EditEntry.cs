namespace TextEditor
{
    /// <summary>
    /// One step of UndoStack: a byte-level change or a run.
    /// </summary>
    public class EditEntry
    {
        public EditEntry(byte[] data, bool isInsertion, bool state)
        {
        }

        public EditEntry(ByteRun run, bool state)
        {
        }

        public EditEntry(StringRun run, bool state)
        {
        }

        public EditEntry(ReaderRun run, bool state)
        {
        }
    }
}
