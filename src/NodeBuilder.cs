using System;

namespace XmlEditor
{
    /// <summary>
    /// Parse result of a script line or file. The first error added sets the message and the
    /// place shown to the user; later errors, added while the parser unwinds, keep it.
    /// </summary>
    public class NodeBuilder
    {
        private string text;
        private string[] tokens;

        public NodeBuilder(string filePath)
        {
            FilePath = filePath;
            Message = "";
            text = "";
            tokens = new string[0];
            SeparatorIndex = -1;
            Success = true;
        }

        public NodeBuilder(string name, string text, int lineNumber, string[] tokens)
            : this(name)
        {
            this.text = text;
            // A copy, since the parser blanks the tokens it has used in the array it was given.
            this.tokens = (string[])tokens.Clone();
            LineNumber = lineNumber;
        }

        public string FilePath { get; private set; }

        /// <summary>
        /// The 1-based line of the error, or of the parsed line.
        /// </summary>
        public int LineNumber { get; private set; }

        /// <summary>
        /// The 1-based column of the token the error is reported at, or 0.
        /// </summary>
        public int Column { get; private set; }

        public string Message { get; private set; }

        public bool Success { get; private set; }

        /// <summary>
        /// The token index of the comma an argument ended at, or -1.
        /// </summary>
        public int SeparatorIndex { get; set; }

        public void AddError(string message)
        {
            if (Success)
            {
                Message = message;
                Success = false;
            }
        }

        /// <summary>
        /// An error at a token of the line; the column is where that token starts in the line
        /// text, found by walking the tokens before it.
        /// </summary>
        public void AddError(string message, int tokenIndex)
        {
            if (Success)
            {
                int position = 0;
                int column = 0;
                for (int index = 0; index <= tokenIndex && index < tokens.Length; index++)
                {
                    int found = text.IndexOf(tokens[index], position, StringComparison.OrdinalIgnoreCase);
                    if (found >= 0)
                    {
                        column = found;
                        position = found + tokens[index].Length;
                    }
                }
                Column = column + 1;
                AddError(message);
            }
        }

        public void AddLineError(string message, int lineNumber)
        {
            if (Success)
            {
                LineNumber = lineNumber;
                Column = 0;
                AddError(message);
            }
        }

        public void AddLineError(string message, int lineNumber, string detail)
        {
            AddLineError(message + detail, lineNumber);
        }
    }
}
