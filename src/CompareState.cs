namespace XmlEditor
{
    /// <summary>
    /// State of an open compare window, kept in the form's Tag.
    /// </summary>
    public class CompareState
    {
        /// <summary>The panel the compare was opened from, and the compare window's own panel.</summary>
        public SplitEditorPanel SourcePanel;
        public SplitEditorPanel ComparePanel;
        /// <summary>The two value editors, left and right.</summary>
        public XmlGridEditor[] Editors;
        /// <summary>The nodes whose values are compared, left and right.</summary>
        public XmlTreeNode[] Nodes;
        /// <summary>The texts at the previous close attempt; null before the first one.</summary>
        public string[] LastValues;
        /// <summary>An invalid value was reported at the last close attempt.</summary>
        public bool WarningShown;
        /// <summary>The user chose to discard the changes; nothing is written back.</summary>
        public bool Discarded;

        public CompareState(SplitEditorPanel sourcePanel, SplitEditorPanel comparePanel, XmlGridEditor[] editors, XmlTreeNode[] rows)
        {
            SourcePanel = sourcePanel;
            ComparePanel = comparePanel;
            Editors = editors;
            Nodes = rows;
            LastValues = new string[2];
            WarningShown = false;
            Discarded = false;
        }
    }
}
