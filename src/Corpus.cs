namespace XmlEditor
{
    /// <summary>
    /// Snapshot of the rows and fields under one parent, as OverlapRanker compares them.
    /// </summary>
    public class Corpus
    {
        public Corpus(XmlGridEditor editor, XmlTreeNode parent, XmlTreeNode node, int size)
        {
        }
    }
}
