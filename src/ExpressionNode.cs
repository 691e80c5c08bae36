namespace XmlEditor
{
    /// <summary>
    /// A node of a parsed script expression.
    /// </summary>
    public class ExpressionNode
    {
        public ExpressionNode()
        {
        }

        public ExpressionNode(object value)
        {
        }
    }
}
