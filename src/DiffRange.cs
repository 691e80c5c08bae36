namespace XmlEditor
{
    /// <summary>
    /// Line range of one diff hunk: Start and End are offsets into the compared table, Length
    /// their distance, CharStart and CharEnd the same bounds as columns of the line, and
    /// PrefixLength the length of the part both sides share before the hunk.
    /// </summary>
    public class DiffRange
    {
        public int Start;
        public int End;
        public int Length;
        public int CharStart;
        public int CharEnd;
        public int PrefixLength;

        public DiffRange()
        {
        }

        public DiffRange(DiffRange source)
        {
            Start = source.Start;
            End = source.End;
            Length = source.Length;
            CharStart = source.CharStart;
            CharEnd = source.CharEnd;
            PrefixLength = source.PrefixLength;
        }
    }
}
