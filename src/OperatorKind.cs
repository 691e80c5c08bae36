namespace XmlEditor
{
    /// <summary>
    /// The type check an operator's operands get.
    /// </summary>
    public enum OperatorKind
    {
        Logical,
        Arithmetic,
        Addition,
        Comparison,
        Assignment
    }
}
