namespace XmlEditor
{
    /// <summary>
    /// How an operator node's result kind is set: from its operands, or always Boolean.
    /// </summary>
    public enum ResultMode
    {
        FromOperands,
        Boolean
    }
}
