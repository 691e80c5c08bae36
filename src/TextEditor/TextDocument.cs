using System.Text;

namespace TextEditor
{
    /// <summary>
    /// The segmented text store of an EditorBox.
    /// </summary>
    public class TextDocument
    {
        public TextDocument(EditorBox editor, Encoding encoding)
        {
        }
    }
}
