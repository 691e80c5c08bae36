namespace XmlEditor
{
    /// <summary>
    /// One entry of LargeArrayCache.
    /// </summary>
    public struct CacheEntry
    {
        /// <summary>The cached array (XmlTreeNode[,] or byte[,]).</summary>
        public object Data;
        /// <summary>The array's column count; its row count is kept by the cache.</summary>
        public int Columns;
        /// <summary>Whether the array is rented out.</summary>
        public bool InUse;
        /// <summary>What holds the array while it is rented; null once released.</summary>
        public object Holder;
    }
}
