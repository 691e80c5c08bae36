using System.Collections.Generic;

namespace TextEditor
{
    /// <summary>
    /// An undo payload of strings (see UndoStack.Record): the replacements of one replace-all that
    /// started at line Position, column Length. Each replacement is kept as its byte offset from
    /// that start, the text it replaced and the text put in; undo puts the old texts back in
    /// reverse order, redo puts the new ones in again.
    /// </summary>
    public class StringRun
    {
        public long Position;
        public int Length;
        public List<long> Offsets = new List<long>();
        public List<string> OldTexts = new List<string>();
        public List<string> NewTexts = new List<string>();

        public StringRun(long line, int column)
        {
            Position = line;
            Length = column;
        }
    }
}
