using System.Text;
using XmlEditor;

namespace TextEditor
{
    /// <summary>
    /// Chunked writer of an EditorBox's text.
    /// </summary>
    public class SaveBuffer
    {
        public SaveBuffer(int chunkSize, Encoding encoding, XmlGridEditor context)
        {
        }
    }
}
