namespace XmlEditor
{
    using System.Xml;

    /// <summary>
    /// One step of a HistoryList (a value type: HistoryList writes changed copies back).
    /// </summary>
    public struct HistoryEntry
    {
        /// <summary>Copy of the document (or node) as it stood; null for transient and marked entries.</summary>
        public XmlNode Node;
        /// <summary>Copy of the tree, kept by transient entries instead of an XML snapshot.</summary>
        public XmlTreeNode Tree;
        public string Label;
        public string Title;
        public string Summary;
        public string Detail;
        public bool IsTransient;
        public bool IsHidden;
        /// <summary>An edit joined to the entry before it; it holds no snapshot of its own.</summary>
        public bool IsMarked;
        public bool IsBoundary;
    }
}
