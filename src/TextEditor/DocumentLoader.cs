using System;
using System.IO;
using System.Text;

namespace TextEditor
{
    /// <summary>
    /// The source of an EditorBox's text: a file or a string. A file is kept open, for reading
    /// and sharing every access, from the load until Close; IsConverted tells that the document
    /// stands for such a file, which a save under the same name has to replace rather than write
    /// over.
    /// </summary>
    public class DocumentLoader : IDisposable
    {
        private string text;
        private Encoding textEncoding;
        private FileStream stream;

        public string FileName;

        public DocumentLoader(string path)
        {
            FileName = path;
        }

        public DocumentLoader(Encoding encoding, ref string text)
        {
            textEncoding = encoding;
            this.text = text;
        }

        public bool IsConverted
        {
            get
            {
                return stream != null;
            }
        }

        /// <summary>
        /// Fills the document: a file's bytes after its byte order mark (preambleLength bytes), or
        /// the string in the document's encoding. Returns the error that stopped the load, or null.
        /// </summary>
        public Exception Load(TextDocument document, Encoding encoding, int preambleLength)
        {
            byte[] data;
            int start = 0;
            if (FileName != null)
            {
                Exception error = Reopen();
                if (error != null)
                {
                    return error;
                }
                try
                {
                    stream.Seek(0L, SeekOrigin.Begin);
                    data = new byte[stream.Length];
                    int read = 0;
                    while (read < data.Length)
                    {
                        int count = stream.Read(data, read, data.Length - read);
                        if (count <= 0)
                        {
                            break;
                        }
                        read += count;
                    }
                    start = Math.Min(preambleLength, read);
                    document.Load(data, start, read - start);
                }
                catch (Exception exception)
                {
                    Close();
                    return exception;
                }
            }
            else
            {
                // The string is taken in the loader's encoding and handed over in the document's.
                data = textEncoding.GetBytes(text);
                if (textEncoding.CodePage != encoding.CodePage)
                {
                    data = Encoding.Convert(textEncoding, encoding, data);
                }
                document.Load(data, 0, data.Length);
            }
            return null;
        }

        /// <summary>
        /// Lets go of the file; the document keeps its text.
        /// </summary>
        public void Close()
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }

        /// <summary>
        /// Opens FileName again, after a save wrote it anew. Returns the error, or null.
        /// </summary>
        public Exception Reopen()
        {
            Close();
            try
            {
                stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            }
            catch (Exception exception)
            {
                return exception;
            }
            return null;
        }

        public void Dispose()
        {
            Close();
            text = null;
        }
    }
}
