using System.Text;

namespace TextEditor
{
    /// <summary>
    /// The source of an EditorBox's text: a file or a string.
    /// </summary>
    public class DocumentLoader
    {
        public DocumentLoader(string path)
        {
        }

        public DocumentLoader(Encoding encoding, ref string text)
        {
        }
    }
}
