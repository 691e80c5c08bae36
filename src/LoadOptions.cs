namespace XmlEditor
{
    /// <summary>
    /// A line and column position in a text. A new one without a position is not valid, which
    /// is how a search tells that it found nothing.
    /// </summary>
    public class LoadOptions
    {
        public int Line;
        public int Column;

        public LoadOptions()
        {
            Line = -1;
            Column = -1;
        }

        public LoadOptions(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public bool IsValid
        {
            get
            {
                return Line >= 0 && Column >= 0;
            }
        }

        /// <summary>
        /// Two positions are equal when line and column are, so a search can tell that the caret
        /// still sits where it found its last match.
        /// </summary>
        public static bool operator ==(LoadOptions a, LoadOptions b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }
            return a.Line == b.Line && a.Column == b.Column;
        }

        public static bool operator !=(LoadOptions a, LoadOptions b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj as LoadOptions;
        }

        public override int GetHashCode()
        {
            return Line * 397 ^ Column;
        }
    }
}
