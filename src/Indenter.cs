using System;
using System.Linq;
using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// Specifies the indentation rule on XML serialization.
    /// </summary>
    public class Indenter
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public Indenter()
        {
            Level = 0;
        }

        /// <summary>
        /// Initializes a new instance by copying settings from 
        /// another instance.
        /// </summary>
        /// <param name="other">Indenter object to inherit 
        /// from.</param>
        public Indenter(Indenter other)
            : this()
        {
            if (null != other)
            {
                IndentChar = other.IndentChar;
                IndentSize = other.IndentSize;
                NewLine = other.NewLine;
                // Level must be assigned after IndentChar and IndentSize, because its setter
                // builds the cached prefix from their current values.
                Level = other.Level;
            }
        }

        /// <summary>
        /// Initializes a new instance by specifying values of all
        /// properties at once.
        /// </summary>
        /// <param name="indentationChar">character used for indentation.</param>
        /// <param name="indentationCount">number of characters per level.</param>
        /// <param name="delimiterString">line delimiter string.</param>
        public Indenter(char indentationChar, int indentationCount, string delimiterString)
        {
            // At level 0 the cached prefix is empty whatever the other fields hold, so setting
            // them afterwards leaves it consistent.
            Level = 0;
            this.IndentChar = indentationChar;
            this.IndentSize = indentationCount;
            this.NewLine = delimiterString;
        }

        /// <summary>
        /// Gets or sets an int value indicating the default level for
        /// indentation.
        /// </summary>
        public int Level
        {
            set
            {
                _level = value;
                // The prefix is computed once from IndentChar and IndentSize as they stand now, so
                // later changes to those fields do not reach it until Level is set again. A
                // negative product makes the string constructor throw ArgumentOutOfRangeException.
                _cachedIndentation = new string(this.IndentChar,
                    IndentSize * _level);
            }
            get { return _level; }
        }
        int _level;

        /// <summary>
        /// Gets a string representing indentation characters at the
        /// default level plus the level specified by 'indentationLevel'.
        /// </summary>
        /// <param name="indentationLevel">level of indentation.</param>
        /// <returns>indentation string</returns>
        public string GetIndent(int indentationLevel)
        {
            // The result is the base prefix plus the requested depth. For example, with IndentSize
            // 2 and Level 1, GetIndent(2) gives 2 + 4 = 6 characters. A negative indentationLevel
            // makes the string constructor throw.
            return _cachedIndentation + 
                new string(IndentChar, IndentSize * indentationLevel);
        }
        string _cachedIndentation;

        /// <summary>
        /// Gets or sets a char value indicating the character used
        /// for indentation.
        /// </summary>
        public char IndentChar = '\x09';

        /// <summary>
        /// Gets or sets an int value indicating the number of 'IndentChar's
        /// per indentation level.
        /// </summary>
        public int IndentSize = 1;

        /// <summary>
        /// Gets or sets a string indicating the delimiter string of each line.
        /// </summary>
        public string NewLine = System.Environment.NewLine;
    }

}
