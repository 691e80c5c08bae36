namespace XmlEditor
{
    /// <summary>
    /// Border sides (and marker edges) of a cell.
    /// </summary>
    public class SummaryFlags
    {
        public bool Top;
        public bool Bottom;
        public bool Left;
        public bool Right;

        /// <summary>
        /// All four sides set to value.
        /// </summary>
        public SummaryFlags(bool value)
        {
            Top = value;
            Bottom = value;
            Left = value;
            Right = value;
        }

        public SummaryFlags(SummaryFlags source)
        {
            Top = source.Top;
            Bottom = source.Bottom;
            Left = source.Left;
            Right = source.Right;
        }
    }
}
