namespace XmlEditor
{
    /// <summary>
    /// Kind of a message box.
    /// </summary>
    public enum MessageType
    {
        Error,
        Warning
    }
}
