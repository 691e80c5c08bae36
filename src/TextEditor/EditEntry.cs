namespace TextEditor
{
    /// <summary>
    /// One step of UndoStack: bytes inserted or removed at Position, or one of the runs. It also
    /// keeps the caret and selection before and after the step, and the segment slot the step
    /// touched, so undo can put both back.
    /// </summary>
    public class EditEntry
    {
        // The byte-level change: Bytes (Length of them) inserted or removed at Position, and
        // CharCount code points in them.
        public long Position;
        public int Length;
        public int CharCount;
        public long OriginalLength;
        public bool IsInsertion;
        public byte[] Bytes;

        // The run-level change, when the step is not a byte-level one.
        public ByteRun RemovedRun;
        public ReaderRun InsertedRun;
        public StringRun ChangedRun;

        // Steps of one Group undo and redo together. UndoState is the document's modified flag
        // to go back to when the step is undone, RedoState the one after it is redone.
        public int Group;
        public bool UndoState;
        public bool RedoState;

        // The view and the caret before and after the step.
        public int TopLine;
        public int LineHeight;
        public int BeforeLine;
        public int BeforeColumn;
        public int AfterLine;
        public int AfterColumn;
        public int BeforeSelectionEndColumn;
        public int BeforeSelectionEndColumn2;
        public int BeforeSelectionEndLine2;
        public int BeforeSelectionEndLine;
        public int AfterSelectionEndColumn;
        public int AfterSelectionEndColumn2;
        public int AfterSelectionEndLine2;
        public int AfterSelectionEndLine;

        // The segment slot as it was before the step.
        public long SegmentKey;
        public int SegmentTag;
        public int SegmentLength;
        public int SegmentFlags;
        public int SegmentKind;
        public int NextOffset;

        // The bytes of a removed slot that the document held itself.
        public int RemovedLength;
        public byte[] RemovedData;
        public bool HasRemovedSegment;

        public EditEntry(byte[] data, bool isInsertion, bool state)
        {
            Bytes = data;
            IsInsertion = isInsertion;
            UndoState = state;
            RedoState = true;
        }

        public EditEntry(ByteRun run, bool state)
        {
            RemovedRun = run;
            UndoState = state;
            RedoState = true;
        }

        public EditEntry(StringRun run, bool state)
        {
            ChangedRun = run;
            UndoState = state;
            RedoState = true;
        }

        public EditEntry(ReaderRun run, bool state)
        {
            InsertedRun = run;
            UndoState = state;
            RedoState = true;
        }
    }
}
