namespace XmlEditor
{
    /// <summary>
    /// One entry of LargeArrayCache.
    /// </summary>
    public struct CacheEntry
    {
    }
}
