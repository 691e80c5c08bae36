namespace XmlEditor
{
    /// <summary>
    /// The start-up check of where the program runs from.
    /// </summary>
    internal static class LocationCheck
    {
    }
}
