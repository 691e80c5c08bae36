namespace XmlEditor
{
    /// <summary>
    /// State of an open compare window, kept in the form's Tag.
    /// </summary>
    public class CompareState
    {
        public CompareState(SplitEditorPanel sourcePanel, SplitEditorPanel comparePanel, XmlGridEditor[] editors, XmlTreeNode[] rows)
        {
        }
    }
}
