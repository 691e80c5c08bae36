namespace XmlEditor
{
    /// <summary>
    /// A replace operation on an editor with a search/replace option set.
    /// </summary>
    public class EditOperation
    {
        public EditOperation(XmlGridEditor editor, ControlFrame frame)
        {
        }
    }
}
