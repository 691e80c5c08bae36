namespace XmlEditor
{
    /// <summary>
    /// Relations a comparison can test; Equal and NotEqual need no ordering.
    /// </summary>
    public enum CompareOp
    {
        Equal,
        NotEqual,
        Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual
    }
}
