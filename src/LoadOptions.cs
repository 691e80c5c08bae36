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
    }
}
