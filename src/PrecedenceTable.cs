namespace XmlEditor
{
    /// <summary>
    /// Operator precedence of the script parser.
    /// </summary>
    public class PrecedenceTable
    {
        public PrecedenceTable()
        {
        }
    }
}
