namespace XmlEditor
{
    /// <summary>
    /// Not uses only its left operand; And and Or use both.
    /// </summary>
    public enum LogicOp
    {
        And,
        Or,
        Not
    }
}
