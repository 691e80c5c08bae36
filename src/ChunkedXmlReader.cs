using System;
using System.Collections.Generic;
using System.Text;

namespace XmlEditor
{
    /// <summary>
    /// Scans a window of decoded text over a byte buffer read from the file. Character positions in
    /// _text are mapped back to buffer bytes by re-encoding the prefix, so the two must always stay
    /// in step: _text is always the decoding of _buffer[0.._remainder).
    /// </summary>
    public class ChunkedXmlReader : IDisposable
    {

         private byte[] _buffer = null;
        // the text with which we currently operate
        private string _text;
        // maximum number of characters for a split
        private int _maxBufferLen;
        // length of the byte buffer
        private int _bufferLen;
        // maximum size of a split
        private int _splitMax;
        // current position in text
        private int _pos;
        // current depth of open elements
        private int _depth;
        // the length of the text "window" (from buffer start)
        private int _windowLen;
        // length of the underlying file
        private long _doneUntil;
        // number of valid bytes in the buffer
        private int _remainder;
        // additional results of the encoding detection
        private int _encodingOffset;
        private int _encodingLength;
        // The modul is disposed (on cleanup etc.)
        private bool _isDisposed = false;
        // Encoding of current text
        private System.Text.Encoding _encoding;
        // File stream
        private System.IO.FileStream _fileStream = null;
        // File only: Stream writer for split
        private System.IO.StreamWriter _streamWriter = null;

        // the path name of the XML file
        private string _path;
        // true if a structural error was found
        private bool _isNonConform = false;
        // true if a node could not be read completely
        private bool _erroneousInput = false;
        // true if an element was found on the top level
        private bool _rootElementSeen = false;
        // the processing instruction <?xml version=...?>
        private string _documentElement = "";
        // names of the currently open elements
        private List<string> _openTagNames;

        // The found errors in XML code (wrong closing tags etc...)
        public List<string> Errors = new List<string>();

    /// <summary>
    /// SplitMax is the split size in bytes. The constructor opens the file, reads the first buffer
    /// and decodes it, so the window is filled before any parse call.
    /// </summary>
    public ChunkedXmlReader(string Filename, int SplitMax)
    {
        // Inits
        _path = Filename;
        _documentElement = "";
        _text = "";
        _splitMax = SplitMax;
        _depth = 0;
        _pos = 0;

        _openTagNames = new List<string>();
        Errors = new List<string>();
        _rootElementSeen = false;
        _streamWriter = null;


        _fileStream = new System.IO.FileStream(Filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read, 65536);

        // Determine encoding from top lines in file, set it up with the correct decoder
        _encoding = UiHelper.DetectEncoding(Filename, out _encodingOffset, out _encodingLength);

        // Change encoding for decoder fallback to replace unknown characters by "?"
        int DummyWeight = _encoding.GetByteCount("A");
        // The decoder is rebuilt from the code page with a replacing fallback so that undecodable bytes
        // become '?' instead of throwing. DummyWeight is the byte count of "A" in the detected
        // encoding, for example 1 for UTF-8 and 2 for UTF-16.
        _encoding = System.Text.Encoding.GetEncoding(_encoding.CodePage, System.Text.EncoderFallback.ReplacementFallback, new CharDecoderFallback(DummyWeight, '?'));

        // Calculate maximum character counter for for split: The number of bytes / character,
        _maxBufferLen = (int)(SplitMax / DummyWeight) + 1;

        // byte buffer - a multiple of the split size
        if (SplitMax <= 150000000) {
            // Smaller splits get a buffer three times the split size so a break point can be
            // searched beyond one split. Larger splits get smaller multiples to limit memory. For
            // example 200,000,000 gives 400,000,000 bytes, and 400,000,000 gives 520,000,000
            // bytes.
            _bufferLen = (int) (3 * SplitMax);
        }
        else {
            if (SplitMax <= 300000000) {
                _bufferLen = (int) (2 * SplitMax);
            }
            else {
                _bufferLen = (int) (1.3 * SplitMax);
            }
        }
        // A lower bound of one million bytes, so that tiny split sizes still get a usable window.
        if (_bufferLen < 1000000) {
            _bufferLen = 1000000;
        }

        // length of the underlying file
        _doneUntil = _fileStream.Length;

        // One spare byte beyond _bufferLen, and reads never fill it.
        _buffer = new byte[_bufferLen + 1];

        // Read may return fewer bytes than requested. _remainder records how many are valid, and
        // only those are decoded.
        _remainder = _fileStream.Read(_buffer, 0, (int)_bufferLen);
        _text = _encoding.GetString(_buffer, 0, (int)_remainder);

        _windowLen = _text.Length;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The standard dispose pattern: managed streams and lists are released only when disposing is
    /// true. The finalizer path only sets the flag.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!this._isDisposed)
        {
            if (disposing)
            {                
                if (_fileStream != null)
                {
                    _fileStream.Close();
                    _fileStream.Dispose();
                    _fileStream = null;
                }

                if (_streamWriter != null)
                {
                    _streamWriter.Close();
                    _streamWriter.Dispose();
                    _streamWriter = null;
                }

                if (_openTagNames != null)
                {
                    _openTagNames.Clear();
                    _openTagNames = null;
                }

                if (Errors != null)
                { 
                    Errors.Clear();
                    Errors = null;                    
                }
                _buffer = null;
            }
            _isDisposed = true;
        }
    }

    ~ChunkedXmlReader()
    {
        Dispose(false);
    }

    // Move the text window forward for the given number of characters -
    // reloads the text from file then
    public void DropLeadingChars(int charsForward)
    {
        // character position -> byte position conversion
        int DummyWeightForward = _encoding.GetByteCount(_text.Substring(0, charsForward));

        Buffer.BlockCopy(_buffer, DummyWeightForward, _buffer, 0, _remainder - DummyWeightForward);

        // Read the next bytes from the file at the end, ignore this when the end of the file is reached. 
        int newRead = _fileStream.Read(_buffer, _remainder - DummyWeightForward, DummyWeightForward);
        // At end of file newRead is 0, so the window simply shrinks by the dropped bytes.
        _remainder = _remainder + newRead - DummyWeightForward;

        _text = _encoding.GetString(_buffer, 0, (int)_remainder);

        _pos -= charsForward;
        _windowLen = _text.Length;
    }

    public System.Text.Encoding TextEncoding
    {
        get
        {
            return _encoding;
        }
    }

    // the length of the file in bytes
    public long FileLength
    {
        get
        {
            return _doneUntil;
        }
    }

    // maximum number of characters for a split
    public long EstimatedCharCount
    {
        get
        {
            return _maxBufferLen;
        }
    }

    // current number of characters in the text
    public int TextLength
    {
        get
        {
            return _windowLen;
        }
    }

    // Return true if an error was found (wrong closing tags etc)
    public bool HasErrors
    {
        get
        {
            return _isNonConform;
        }
    }

    // Return true if a node could not be read completely
    public bool HasFatalError
    {
        get
        {
            return _erroneousInput;
        }
    }

    /// <summary>
    /// This tells whether the file has been read to its end, not whether the window has been
    /// parsed.
    /// </summary>
    public bool AtEndOfFile
    {
        get
        {
            return _fileStream.Position >= _fileStream.Length;
        }
    }

    public bool RootElementSeen
    {
        get
        {
            return _rootElementSeen;
        }
    }

    // XML declaration and document type
    public string XmlDeclaration
    {
        get
        {
            return _documentElement;
        }
    }

    // Search for the start of the text element
    public long FindNextTag(long pos)
    {
        int iSub = _text.IndexOf('<', (int)(pos));
        return iSub;
    }

    // Step back from given position until the new text "window" starts after the previous '>' or line break
    public int FindLineBoundary(int findPos)
    {
        if (findPos < 0)
        {
            return findPos;
        }

        int iSub = _text.LastIndexOfAny(">\r\n".ToCharArray(), findPos);
        if (iSub >= 0)
        {
            iSub++; // Move one forward, otherwise we will hit the next tag immediately
        }
        else
        {
            iSub = findPos;
        }
        return iSub;
    }

    // extract pure text of tag in between brackets (<, \, >)
    //    returns TEXT since with node name an additional attribute list could be returned
    public string ExtractTagText(int iFrom, int iTo)
    {
        string s;
        int iSub;

        s = _text.Substring(iFrom, iTo - iFrom + 1);

        // loop until the first end tag or closing tag starts
        iSub = s.IndexOfAny("<>".ToCharArray(), 1);
        if (iSub >= 0)
        {
            // Move one forward if this is a closing bracket at the end
            if (s[iSub] == '>')
            {
                ++iSub;
            }
            // Cut to this with the following method, also cuts away the ending tag
            if (iSub < s.Length)
                s = s.Remove(iSub);
        }

        // Include the preceding whitespace (if there were line breaks after a tag)
          int LastIndex = _text.LastIndexOfAny(">\r\n".ToCharArray(), iFrom);
          if (LastIndex >= 0) 
          {
              LastIndex++;
              string strPRetain = _text.Substring(LastIndex, iFrom - LastIndex);
              if (strPRetain.Trim().Length == 0)
              {
                  s = strPRetain + s;
              }
          }

        return s;
    }

    // extract node name of tag in between brackets (< and >); returns first text in between these brackets
        public string ReadElementName(int iFrom)
    {
        // skip '<' and '/' until start of the name
        for (; _text[iFrom] == '<' || _text[iFrom] == '/'; iFrom++)
        {
        }

        // record while no blank or '/'
        int iSub = _text.IndexOfAny("> \r\n\t/".ToCharArray(), iFrom);
        if (iSub >= 0)
        {
            return _text.Substring((iFrom), iSub - iFrom);
        }
        return "";
    }

    /// <summary>
    /// iEnd is treated as an exclusive character position when converted to bytes: the byte range
    /// is [bytes(prefix iStart), bytes(prefix iEnd)). Raw buffer bytes are written, so the part
    /// file keeps the source encoding without re-encoding.
    /// </summary>
    public void WriteRange(int iStart, int iEnd, string newFilename, bool Reset)
    {
        string strSubFile;
        int iLen = iEnd - iStart + 1;

        // nothing to write, write nothing
        if (iLen <= 0 || iStart < 0 || iEnd < 0)
        {
            return;
        }

        // Transmute character positions to byte positions in the buffer
        // Do it for start and end ("right" exclusive pos)
        int findingPositionLeft = _encoding.GetByteCount(_text.Substring(0, iStart));
        int findingPositionRight = _encoding.GetByteCount(_text.Substring(0, iEnd));

        // On Reset the file is created or truncated, the bytes are written through a writer that
        // is then disposed, and the file is reopened in append mode with the source encoding for
        // later calls.
        if (Reset)
        {
            strSubFile = newFilename;

            if (_streamWriter != null)
            {
                _streamWriter.Close();
                _streamWriter.Dispose();
            }
            
            // Create a new file
            using (_streamWriter = new System.IO.StreamWriter(strSubFile, false))
            {
                _streamWriter.BaseStream.Write(this._buffer, findingPositionLeft, findingPositionRight - findingPositionLeft);
            }
                _streamWriter = new System.IO.StreamWriter(strSubFile, true, this._encoding, 65536);
        }
        else
        {

            // Flush to enable correct writing
            _streamWriter.Flush();

            // Write to the current open writer
            _streamWriter.BaseStream.Write(_buffer, findingPositionLeft, findingPositionRight - findingPositionLeft);
        }
    }

    /// Write text, opening a new stream writer on reset
    public void WriteText(string strNewFilename, string strFile, bool Reset)
    {
        if (Reset)
        {
            string strSubFile;
            strSubFile = strFile;

            if (_streamWriter != null)
            {
                _streamWriter.Close();
                _streamWriter.Dispose();
            }
            
            _streamWriter = new System.IO.StreamWriter(strSubFile, false, this._encoding, 65536);
        }

        _streamWriter.Write(strNewFilename);
    }

    // Closes the file split StreamWriter, if there is one
    public void CloseWriter()
    {
        if (_streamWriter != null)
        {
            _streamWriter.Close();
            _streamWriter.Dispose();
            _streamWriter = null;
        }
    }

    /// <summary>
    /// Scans forward from _pos, keeping an open-element stack, until the window is used up or about
    /// one split has been passed. Returns the character position at which to split. A negative
    /// value means an error near position -(value) or -(value)-1. When the method returns normally,
    /// still-open elements are copied into AllOpeningTagNames and AllOpeningTagNS by depth, and
    /// their iOpenTags entries are set to -1.
    /// </summary>
    public int ParseTreeChunk(List<int> iOpenTags, List<string> AllOpeningTagNames, List<string> AllOpeningTagNS, ref bool ErrorAccepted, ref int iBreakAt)
    {
        // maximum length of the current element to find
        long maxSize = ((this.EstimatedCharCount * 2) / 3);
        // maximum length of the current element to find (need not be searched away)
        long maxSizeRoom = ((long)(this.EstimatedCharCount * 1.2)) + 1;
        // setting of depth when close tag occurred
        int iSetDepth = 0;

        int iFind, iFind1, iFind2;

        // set when a huge element with preceding text was found
        int iHugeTag = 0;

        List<int> iOpenTagsIndex = new List<int>();

        List<int> iOpenTagsPosition = new List<int>();

        // breakpoints 
        int iTaxBreakAt = TableConstants.MaxSafeInt;
        iBreakAt = iTaxBreakAt;

        _isNonConform = false;
        _erroneousInput = false;

        Errors.Clear();
        
        while (this.TextLength > 0)
        {
            // possible break conditions (medium size of whole thing? end of whole thing is reached?)
            bool Break = false;
            // Break conditions: the end of the window; otherwise the split estimate, or the larger
            // room allowed after a huge element with preceding text.
            if (_pos >= _windowLen - 1)
                Break = true;
            else if (iHugeTag == 0)
            {
                if (_pos > _maxBufferLen)
                    Break = true;
            }
            else
            {
                if (_pos > maxSizeRoom)
                    Break = true;
            }

            if (Break)
            {
                if (iBreakAt >= iOpenTags.Count)
                    iBreakAt = iOpenTags.Count - 1;
                int uiConv;

                // all are closed? Break at the end
                if (_pos >= _windowLen - 1)
                {
                    uiConv = this._windowLen - 1;
                    // The cut falls at the current depth, 0 once every element is closed.
                    iBreakAt = _depth;
                }
                else
                {
                    // Element unstable?
                    if (iOpenTags[iBreakAt] < 0)
                    {
                        this.InfiniteRing();
                        return -(_pos + 1);
                    }
                    // Element stable? Then end at the beginning of the current element
                    else
                    {
                        // Splits just before the start tag of the open element at the break depth.
                        uiConv = iOpenTagsPosition[iOpenTags[iBreakAt]];
                    }
                }

                int iRest = iOpenTags.Count;
                int iRestOfOpenTagsPosition = iOpenTagsPosition.Count;

                // write to openTagsFound vectors
                if (AllOpeningTagNames.Count < iRest)
                {
                    // The output lists grow to the stack depth with null entries. Existing entries
                    // beyond the depth are left as they are.
                    AllOpeningTagNames.AddRange(new string[iRest - AllOpeningTagNames.Count]);
                    AllOpeningTagNS.AddRange(new string[iRest - AllOpeningTagNS.Count]);
                }

                for (int i = 0; i < iRest; i++)
                {
                    int start = iOpenTags[i];
                    if (start >= 0)
                    {
                        int iFromPos = iOpenTagsPosition[start];

                        int iToPos;
                        // For the last recorded tag, its text runs to the next '<'; otherwise it
                        // runs to the next recorded tag position.
                        if (start >= iRestOfOpenTagsPosition - 1)
                        {
                            iToPos = (int)this.FindNextTag(iFromPos + 1);
                            if (iToPos < 0)
                                iToPos = this._windowLen;
                        }
                        else
                        {
                            iToPos = iOpenTagsPosition[start + 1];
                        }

                        AllOpeningTagNames[i] = this.ExtractTagText(iFromPos, iToPos - 1);

                        AllOpeningTagNS[i] = this.ReadElementName(iOpenTagsPosition[iOpenTags[i]]);

                        // Set "not an open element anymore" flag
                        iOpenTags[i] = -1;
                    }

                }

                // Return the position of the last element til break
                return uiConv;
            }

            // Calc default forward value
            iFind2 = 0;
            // Do search: Find next "<"-Character
            iFind = this._text.IndexOf('<', _pos);
            // Place was found?
            if (iFind >= 0) 
            {


                // This reads the character after '<'. A '<' as the last character of the window
                // is read as '\0' and handled as an unclosed tag.
                char findPos2 = iFind + 1 < _text.Length ? _text[iFind + 1] : '\0';
                switch (findPos2)
                {
                    case '/':
                        {
                            _depth--;
                            iFind1 = iFind + 2;
                            iFind = this._text.IndexOf('>', iFind + 1);

                            // more closing than opening tags
                            if (_depth < 0)
                            {
                                this.ErrorStackUnderflow();
                                if (iFind >= 0)
                                {
                                    return -(iFind + 1);
                                }
                                else
                                {
                                    iFind = iFind1 + (int)this.EstimatedCharCount;
                                    if (iFind >= this.TextLength)
                                    {
                                        iFind = this.TextLength - 1;
                                    }
                                    return -iFind;
                                }
                            }

                            // no error
                            if (iFind >= 0)
                            {
                                // The name between "</" and '>'. StartsWith is used because the
                                // stored opening text may hold attributes after the name; the
                                // trimmed form also allows "</name >".
                                string DummyCloseTag3 = _text.Substring(iFind1, iFind - iFind1);

                                //  The stack - does the element lay on it? otherwise e.g. <abc>...<201c></201c>
                                if (!(_openTagNames[_depth].StartsWith(DummyCloseTag3, StringComparison.Ordinal)) && !(_openTagNames[_depth].StartsWith(DummyCloseTag3.Trim(), StringComparison.Ordinal)))
                                {
                                    // WARNING - MISTAKEN FORMAT
                                    // Ungültige Tags gefunden
                                    this.errorStackByTagMismatch(_openTagNames[_depth], DummyCloseTag3);
                                    return -(iFind + 1);
                                }
                            }
                            // Error in the xml file
                            else
                            {
                                this.ErrorIncompleteNode(System.Xml.XmlNodeType.EndElement);
                            }
                        }
                        break;

                    // no searching needed... directly jump to '>'
                    case '?':
                        {
                            int iFind3 = iFind;
                            // iFind2 = 1 moves _pos past both characters of "?>".
                            iFind = this._text.IndexOf("?>", iFind + 1, System.StringComparison.Ordinal);
                            iFind2 = 1;
                            if (iFind < 0)
                            {
                                this.ErrorIncompleteNode(System.Xml.XmlNodeType.ProcessingInstruction);
                            }
                            else if ((this._text.Substring(iFind3, 5) == ("<?xml")) && Char.IsWhiteSpace(this._text, iFind3 + 5))
                            {
                                // Found begin of XML document:
                                // Store the processing instruction aside now for future use when starting a new ("split") file
                                _documentElement = _text.Substring(iFind3, iFind - iFind3 + iFind2 + 1) + Environment.NewLine;
                            }
                        }
                        break;

                    // search here for CDATA, Comments and DTD -> ignore any tags there
                    case '!':
                        {
                            // Get this part of the text for recognition of tags       
                            string DummyPossTag = _text.Substring(iFind, Math.Min(_text.Length - iFind, 10));

                            if (DummyPossTag.StartsWith("<!--", StringComparison.Ordinal))
                            {
                                // The search starts past "<!-" so the opening dashes are not found
                                // again. Any "--" not followed by '>' is reported as incomplete.
                                iFind = this._text.IndexOf("--", iFind + 3, System.StringComparison.Ordinal);
                                if (iFind > 0)
                                {
                                    if (_text[iFind + 2] != '>')
                                    {
                                        this.ErrorIncompleteNode(System.Xml.XmlNodeType.Comment);
                                    }
                                    else
                                    {
                                        iFind2 = 2;
                                    }
                                }
                                else
                                {
                                    this.ErrorIncompleteNode(System.Xml.XmlNodeType.Comment);
                                }
                            }

                            if (DummyPossTag.StartsWith("<![CDATA[", StringComparison.Ordinal))
                            {
                                // iFind2 = 2 together with the +1 moves _pos past "]]>".
                                iFind = this._text.IndexOf("]]>", iFind + 1, System.StringComparison.Ordinal);
                                iFind2 = 2;
                                if (iFind < 0)
                                {
                                    this.ErrorIncompleteNode(System.Xml.XmlNodeType.CDATA);
                                }
                            }

                            if (DummyPossTag.StartsWith("<!DOCTYPE", StringComparison.Ordinal))
                            {
                                // The DOCTYPE text from the start of its line through its closing
                                // '>' is appended to the declaration, and an internal subset in
                                // brackets is skipped up to the ']'.
                                int u = FindLineBoundary(iFind);
                                iFind = this._text.IndexOfAny("[>".ToCharArray(), iFind + 1);
                                {
                                    if (iFind < 0)
                                    { 
                                        this.ErrorIncompleteNode(System.Xml.XmlNodeType.DocumentType);
                                    }
                                    else
                                    {
                                        if (_text[iFind] == '[')
                                        {
                                            iFind = this._text.IndexOf(']', iFind + 1);
                                            if (iFind < 0)
                                            {
                                                this.ErrorIncompleteNode(System.Xml.XmlNodeType.DocumentType);
                                            }
                                            else
                                            {
                                                iFind = this._text.IndexOf('>', iFind + 1);
                                                if (iFind < 0)
                                                {
                                                    this.ErrorIncompleteNode(System.Xml.XmlNodeType.DocumentType);
                                                }
                                            }
                                        }
                                        if (iFind >= 0)
                                            _documentElement = _documentElement + _text.Substring((u), iFind - u + 1) + Environment.NewLine;
                                    }
                                }
                            }
                        }
                        break;

                    // "normal" element, push it on the stack!
                    default:

                        // push data aside about node depth and node location:
                        iOpenTagsIndex.Add(_depth);
                        iOpenTagsPosition.Add(iFind);

                        // Once an error is accepted, later top-level elements do not set the root
                        // flag.
                        if (_depth == 0 && !ErrorAccepted)
                        {
                            this._rootElementSeen = true;
                        }


                        // Index of opening tag in array
                        int DummyForIndexInOpenTagfound = iOpenTagsIndex.Count - 1;



                        // After an accepted error, the break depth follows the current depth.
                        // Returning to a shallower depth than before clears the acceptance and the
                        // break depth.
                        if (ErrorAccepted)
                        {
                            iBreakAt = _depth;
                            if (_depth < iSetDepth)
                            {
                                // Is no longer open, delete the accepted breakpoint for non-break
                                ErrorAccepted = false;
                                iBreakAt = iTaxBreakAt;
                            }
                            iSetDepth = _depth;
                        }

                        // Huge element beyond the split size: break here
                        if (iFind > maxSize && _depth <= iBreakAt + iHugeTag)
                        {
                            iHugeTag = 0;
                            int DummySecondGreaterTag = _text.LastIndexOf('>', iFind - 1);
                            if (DummySecondGreaterTag >= 0)
                            {
                                string DummySecondGreaterBeforeText2 = _text.Substring(DummySecondGreaterTag + 1, iFind - DummySecondGreaterTag - 1);

                                if ((DummySecondGreaterBeforeText2.Trim().Length > 0))
                                {
                                    iHugeTag = 1;
                                }
                            }

                            iBreakAt = _depth;
                        }



                        if (_depth >= iOpenTags.Count)
                            iOpenTags.Add(DummyForIndexInOpenTagfound);
                        else
                            iOpenTags[_depth] = DummyForIndexInOpenTagfound;

                        // Save node name in the stack:
                        iFind1 = iFind + 1;


                        iFind = this._text.IndexOf('>', iFind + 1);
                        if (iFind < 0)
                        {
                            this.ErrorUnclosedTag();
                            iFind = iFind1 + (int)this.EstimatedCharCount;
                            if (iFind >= this.TextLength)
                            {
                                iFind = this.TextLength - 1;
                            }
                            return -iFind;
                        }
                        else
                        {
                            // Save node name in the stack only for elements that are not self-closing
                            if (_text[iFind - 1] != '/')
                            {
                                string newTag = this._text.Substring(iFind1, iFind - iFind1);
                                if (_openTagNames.Count <= _depth)
                                {
                                    _openTagNames.Add(newTag);
                                }
                                else
                                {
                                    _openTagNames[_depth] = newTag;
                                }

                                _depth++;
                            }
                        }
                        break;
                }
                // iFind is -1 only after an incomplete node. _pos then advances by one character
                // so the loop still makes progress.
                if (iFind >= 0)
                {
                    _pos = iFind + 1 + iFind2;
                }
                else
                {
                    _pos++;
                }
            }

            // EOF
            else
            {
                // With no further '<', _pos is set to the last character, so the next pass breaks
                // at the end of the window.
                _pos = this._windowLen - 1;
                iFind = _pos;
            }
        }
        return -1;
    }

    // Get all elements and stops when the cutoff is exceeded ("low")
    public int ParseFlatChunk(List<int> iOpenTags, List<string> AllOpeningTagNames, List<string> AllOpeningTagNS, int MaxStackDepth)
    {
        int iFind, iFind1, iFind2;
        System.Collections.Generic.List<int> iOpenTagsIndex = new System.Collections.Generic.List<int>();
        System.Collections.Generic.List<int> iOpenTagsPosition = new System.Collections.Generic.List<int>();

        bool stop = AtEndOfFile;

        this._isNonConform = false;
        _erroneousInput = false;

        // stop searching at 80% of the text unless the end of the file is reached
        int cutoff = (int)(_windowLen * 0.8);

        while (this.TextLength > 0)
        {
            int breakValue = 0;
            if (!stop)
            {
                if (_pos >= cutoff)
                    breakValue = -1;
            }
            else
            {
                if (_pos >= _windowLen - 1)
                {
                    // At end of file _pos is set just past the window, so the caller sees that all
                    // of the text was consumed.
                    _pos = _windowLen;
                    breakValue = -1;
                }
            }

            if (breakValue != 0)
            {
                // write to the tag vectors
                int iRest = iOpenTags.Count;
                int iRestORyOpenTagsPosition = iOpenTagsPosition.Count;
                if (AllOpeningTagNames.Count < iRest)
                {
                    AllOpeningTagNames.AddRange(new string[iRest - AllOpeningTagNames.Count]);
                    AllOpeningTagNS.AddRange(new string[iRest - AllOpeningTagNS.Count]);
                }
                for (int i = 0; i < iRest; i++)
                {
                    // Element still unclosed? Ignore the rest!
                    int DummyOtI = iOpenTags[i];
                    if (DummyOtI >= 0)
                    {
                        int iFromPos1 = iOpenTagsPosition[DummyOtI];
                        int iToPos1;
                        if (DummyOtI >= iRestORyOpenTagsPosition - 1)
                        {
                            // find next "<"
                            iToPos1 = (int)this.FindNextTag(iFromPos1 + 1);
                            if (iToPos1 < 0)
                            {
                                // no more tags found, take the rest of the buffered text
                                iToPos1 = this._windowLen;
                            }
                        }
                        else
                        {
                            // Find position where next element was found
                            iToPos1 = iOpenTagsPosition[DummyOtI + 1];
                        }
                        AllOpeningTagNames[i] = this.ExtractTagText(iFromPos1, iToPos1 - 1);
                        AllOpeningTagNS[i] = this.ReadElementName(iOpenTagsPosition[iOpenTags[i]]);
                        iOpenTags[i] = -1;
                    }

                }

                return _pos;
            }

            iFind2 = 0;
            {
                // next tag find
                iFind = this._text.IndexOf('<', _pos);
                if (iFind >= 0)
                {
                    char findPos2 = iFind + 1 < _text.Length ? _text[iFind + 1] : '\0';
                    switch (findPos2)
                    {
                        case '/' :
                            {
                                // Closing names are not checked against the stack here; only
                                // underflow is detected.
                                _depth--;
                                iFind1 = iFind + 2;
                                iFind = this._text.IndexOf('>', iFind + 1);

                                if (iFind < 0)
                                {
                                    this.ErrorIncompleteNode(System.Xml.XmlNodeType.EndElement);
                                }


                                // stack underflow!
                                if (_depth < 0)
                                {
                                    this.ErrorStackUnderflow();
                                    if (iFind >= 0)
                                    {
                                        return -(iFind + 1);
                                    }
                                    else
                                    {
                                        iFind = iFind1 + (int)this.EstimatedCharCount;
                                        if (iFind >= this.TextLength)
                                        {
                                            iFind = this.TextLength - 1;
                                        }
                                        return -iFind;
                                    }
                                }

                            }
                            break;
                        case '?' :
                            {
                                iFind = this._text.IndexOf("?>", iFind + 1, System.StringComparison.Ordinal);
                                iFind2 = 1;
                                if (iFind < 0)
                                {
                                    this.ErrorIncompleteNode(System.Xml.XmlNodeType.ProcessingInstruction);
                                }
                            }
                            break;
                        case '!' :
                            {
                                string DummyPossTag = _text.Substring(iFind, Math.Min(_text.Length - iFind, 10));
                                if (DummyPossTag.StartsWith("<!--", StringComparison.Ordinal))
                                {
                                    iFind = this._text.IndexOf("--", iFind + 3, System.StringComparison.Ordinal);
                                    if (iFind > 0)
                                    {
                                        if (_text[iFind + 2] != '>')
                                        {
                                            this.ErrorIncompleteNode(System.Xml.XmlNodeType.Comment);
                                        }
                                        else
                                        {
                                            iFind2 = 2;
                                        }
                                    }
                                    else
                                    {
                                        this.ErrorIncompleteNode(System.Xml.XmlNodeType.Comment);
                                    }
                                }
                                if (DummyPossTag.StartsWith("<![CDATA[", StringComparison.Ordinal))
                                {
                                    iFind = this._text.IndexOf("]]>", iFind + 1, System.StringComparison.Ordinal);
                                    iFind2 = 2;
                                    if (iFind < 0)
                                    {
                                        this.ErrorIncompleteNode(System.Xml.XmlNodeType.CDATA);
                                    }
                                }
                                if (DummyPossTag.StartsWith("<!DOCTYPE", StringComparison.Ordinal))
                                {
                                    iFind = this._text.IndexOfAny("[>".ToCharArray(), iFind + 1);
                                    {
                                        if (iFind < 0)
                                        {
                                            this.ErrorIncompleteNode(System.Xml.XmlNodeType.DocumentType);
                                        }
                                        else
                                        {
                                            if (_text[iFind] == '[')
                                            {
                                                iFind = this._text.IndexOf(']', iFind + 1);
                                                if (iFind < 0)
                                                {
                                                    this.ErrorIncompleteNode(System.Xml.XmlNodeType.DocumentType);
                                                }
                                                else
                                                {
                                                    iFind = this._text.IndexOf('>', iFind + 1);
                                                    if (iFind < 0)
                                                    {
                                                        this.ErrorIncompleteNode(System.Xml.XmlNodeType.DocumentType);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;

                        default :
                            {
                                iFind1 = iFind + 1;
                                iFind = this._text.IndexOf('>', iFind + 1);
                                if (iFind < 0)
                                {
                                    this.ErrorUnclosedTag();
                                    iFind = iFind1 + (int)this.EstimatedCharCount;
                                    if (iFind >= this.TextLength)
                                    {
                                        iFind = this.TextLength - 1;
                                    }
                                    return -iFind;
                                }

                                // Elements still to be included (not too deep in the stack)
                                if (_depth < MaxStackDepth)
                                {
                                    int DummyForIndexInOpenTagfound = iOpenTagsIndex.Count;
                                    iOpenTagsIndex.Add(_depth);
                                    // iFind1 - 1 is the '<' of the tag, matching the positions
                                    // used in ParseTreeChunk.
                                    iOpenTagsPosition.Add(iFind1 - 1);
                                    if (_depth >= iOpenTags.Count)
                                        iOpenTags.Add(DummyForIndexInOpenTagfound);
                                    else
                                        iOpenTags[_depth] = DummyForIndexInOpenTagfound;                                    

                                    if (_text[iFind - 1] != '/')
                                    {
                                        string newTag = this._text.Substring(iFind1, iFind - iFind1);
                                        if (_openTagNames.Count <= _depth)
                                        {
                                            _openTagNames.Add(newTag);
                                        }
                                        else
                                        {
                                            _openTagNames[_depth] = newTag;
                                        }
                                    }
                                }

                                // The depth changes for every non-self-closing tag, even when the
                                // tag is too deep to be recorded, so closing tags stay balanced.
                                if (_text[iFind - 1] != '/')
                                {
                                    _depth++;
                                }
                            }
                            break;
                    }
                    if (iFind >= 0)
                    {
                        _pos = iFind + 1 + iFind2;
                    }
                    else
                    {
                        _pos++;
                    }
                }
                else
                {
                    _pos = _windowLen;
                    iFind = _pos;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Both names are cut to 40 characters plus "..." so the message stays short. The same message
    /// is added only once.
    /// </summary>
    private void errorStackByTagMismatch(string lAllOpeningTagNames, string lOpenTag)
    {
        // Not too long...
        if (lAllOpeningTagNames.Length > 40)
        {
            lAllOpeningTagNames = lAllOpeningTagNames.Substring(0, 40) + "...";
        }
        if (lOpenTag.Length > 40)
        {
            lOpenTag = lOpenTag.Substring(0, 40) + "...";
        }

        string newStructureError = UiHelper.Decode(new byte[]{240, 215, 194, 209, 215, 131, 194, 205, 199, 131, 198, 205, 199, 131, 215, 194, 196, 131, 199, 204, 205, 132, 215, 131, 206, 194, 215, 192, 203, 131, 159}, 163) + lAllOpeningTagNames + "> vs. <" + lOpenTag + ">.";

        // Add only unknown errors...
        if (!(Errors.Contains(newStructureError)))
        {
            Errors.Add(newStructureError);
        }

        _isNonConform = true;
    }

    // called at wrong struture
    private void InfiniteRing()
    {
        string newStructureError = UiHelper.Decode(new byte[]{0, 34, 41, 34, 53, 38, 43, 103, 34, 53, 53, 40, 53, 105, 103, 14, 52, 103, 51, 47, 46, 52, 103, 33, 46, 43, 34, 103, 37, 46, 41, 38, 53, 62, 120}, 71);

        // no error twice
        if (!(Errors.Contains(newStructureError)))
        {
            Errors.Add(newStructureError);
        }

        _isNonConform = true;
    }

    // called when there are more closing than opening tags
    private void ErrorStackUnderflow()
    {
        string newStructureError = UiHelper.Decode(new byte[]{65, 125, 127, 119, 50, 102, 115, 117, 50, 123, 97, 50, 127, 123, 97, 97, 123, 124, 117, 50, 125, 96, 50, 124, 115, 127, 119, 50, 118, 125, 119, 97, 124, 53, 102, 50, 127, 115, 102, 113, 122, 60}, 18);

        // no error twice
        if (!(Errors.Contains(newStructureError)))
        {
            Errors.Add(newStructureError);
        }

        _isNonConform = true;
    }

    // called when an element tag is not closed by '>'
    private void ErrorUnclosedTag()
    {
        string newStructureError = UiHelper.Decode(new byte[]{182, 159, 150, 158, 150, 157, 135, 212, 128, 211, 135, 146, 148, 211, 150, 157, 144, 159, 156, 128, 154, 157, 148, 211, 157, 156, 135, 211, 149, 156, 134, 157, 151, 221}, 243);

        // no error twice
        if (!(Errors.Contains(newStructureError)))
        {
            Errors.Add(newStructureError);
        }

        _isNonConform = true;
    }

    /// <summary>
    /// Incomplete nodes set _erroneousInput (HasFatalError) rather than _isNonConform.
    /// </summary>
    private void ErrorIncompleteNode(System.Xml.XmlNodeType BogusNodeType)
    {
        string newStructureError = UiHelper.Decode(new byte[]{205, 248, 254, 185, 252, 247, 250, 245, 246, 234, 240, 247, 254, 185, 247, 246, 237, 185, 255, 246, 236, 247, 253, 185, 255, 246, 235, 185}, 153) + BogusNodeType.ToString() + ".";

        if (!(Errors.Contains(newStructureError)))
        {
            Errors.Add(newStructureError);
        }

        _erroneousInput = true;
    }

}
}
