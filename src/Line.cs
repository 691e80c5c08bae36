namespace XmlEditor
{
    /// <summary>
    /// One match (result line) of a search.
    /// </summary>
    public class Line
    {
        public Line(XmlTreeNode node)
        {
        }
    }
}
