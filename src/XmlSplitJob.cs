/*
 * Splits a large XML file into numbered part files and saves a description used to join them
 * again. Split reads the source in chunks through a ChunkedXmlReader, which reports for each chunk
 * the element depth at which to cut. The job wraps each cut with the tags still open at its start
 * (a header) and the matching closing tags plus a SplitDepth comment (a footer). The open-tag
 * lists the reader fills are kept across iterations, so each part's header comes from the previous
 * part's split depth. After the loop a join description naming the part range is saved, unless the
 * run is cancelled.
 */
namespace XmlEditor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Xml;

    public class XmlSplitJob : FileCheckerBase, IDisposable
    {
        /// <summary>
        /// Holds the buffered source text and the current part writer; Split drops consumed text
        /// from its front after each part.
        /// </summary>
        public ChunkedXmlReader engine;
        /// <summary>
        /// Size of one part in characters, taken from the reader's estimate; the last part may grow
        /// up to 1.2 times this value.
        /// </summary>
        private int targetPartSize;
        private int position;
        /// <summary>
        /// Split depth of the part just written, used as the open-tag count for the next header
        /// when no saved header exists.
        /// </summary>
        private int previousDepth;
        /// <summary>
        /// Passed by reference to ParseTreeChunk and reset to the same starting value before every
        /// chunk.
        /// </summary>
        private int splitDepth;
        /// <summary>
        /// One-based number of the part being written; it is formatted as seven digits in file
        /// names.
        /// </summary>
        private int partNumber;
        private string outputFolder;
        private string joinFilePath;
        private string sourceName;
        private string fileStem;
        private string partPathPrefix;
        private string extension;
        private bool hasErrors;
        private bool disposed;
        /// <summary>
        /// These three lists are created together in Split and filled by the reader; openTags[i]
        /// and tagNames[i] describe the element open at depth i.
        /// </summary>
        private List<int> nodeKinds;
        private List<string> openTags;
        private List<string> tagNames;

        public XmlSplitJob(string sourcePath, int partSize, string outputFolder, string joinFilePath)
        {
            this.partNumber = 1;
            this.engine = new ChunkedXmlReader(sourcePath, partSize);
            this.targetPartSize = (int) this.engine.EstimatedCharCount;
            this.outputFolder = outputFolder;
            // If the folder cannot be created the error is shown and the folder becomes empty, so
            // Path.Combine leaves part paths relative to the working directory.
            if (!Directory.Exists(this.outputFolder))
            {
                try
                {
                    Directory.CreateDirectory(this.outputFolder);
                }
                catch (Exception exception)
                {
                    UiHelper.ShowMessage(8, TableConstants.SecondDecodedText, exception.Message, MessageBoxButtons.OK);
                    this.outputFolder = "";
                }
            }
            this.joinFilePath = joinFilePath;
            this.sourceName = UiHelper.GetFileName(sourcePath);
            this.fileStem = Path.GetFileNameWithoutExtension(sourcePath);
            this.partPathPrefix = Path.Combine(this.outputFolder, this.fileStem);
            this.extension = UiHelper.GetExtension(sourcePath);
            // A leading dot is removed because BuildPartPath and BuildPartName add their own.
            if ((this.extension.Length > 0) && (this.extension[0] == '.'))
            {
                this.extension = this.extension.Remove(0, 1);
            }
            this.Initialize();
            this.hasErrors = false;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.engine != null)
                    {
                        this.engine.Dispose();
                        this.engine = null;
                    }
                    // The lists exist only after Split has run; all three are created together, so
                    // one null check covers them.
                    if (this.nodeKinds != null)
                    {
                        this.nodeKinds.Clear();
                        this.openTags.Clear();
                        this.tagNames.Clear();
                    }
                    this.nodeKinds = null;
                    this.openTags = null;
                    this.tagNames = null;
                }
                this.disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~XmlSplitJob()
        {
            this.Dispose(false);
        }

        public int PartNumber
        {
            get
            {
                return this.partNumber;
            }
            set
            {
                this.partNumber = value;
            }
        }

        public string SourceName
        {
            get
            {
                return this.sourceName;
            }
        }

        public string FileStem
        {
            get
            {
                return this.fileStem;
            }
        }

        private string FormatPartNumber(int number)
        {
            // Pads to seven digits, so part 12 becomes "0000012"; the join description is given
            // the same width.
            return number.ToString("D" + 7);
        }

        private string BuildPartPath(string suffix)
        {
            return ((this.partPathPrefix + "_" + suffix) + "." + this.extension);
        }

        private string BuildPartName(string suffix)
        {
            return ((this.fileStem + "_" + suffix) + "." + this.extension);
        }

        public string PartFileName
        {
            get
            {
                return this.BuildPartPath(this.FormatPartNumber(this.partNumber));
            }
        }

        public string GetPartPath(int number)
        {
            return this.BuildPartPath(this.FormatPartNumber(number));
        }

        /// <summary>
        /// Matches every part name, such as "data_*.xml" for a file stem "data" and extension
        /// "xml".
        /// </summary>
        public string GetSearchPattern()
        {
            return this.BuildPartName("*");
        }

        public bool IsFinished
        {
            get
            {
                return this.hasErrors;
            }
        }

        /// <summary>
        /// Closing the writer here flushes a part left open when Split returns early on cancel.
        /// </summary>
        private void Finish()
        {
            this.Finished = true;
            this.engine.CloseWriter();
        }

        public void Split()
        {
            long processed = 0L;
            this.ResetState();
            this.nodeKinds = new List<int>();
            this.openTags = new List<string>();
            this.tagNames = new List<string>();
            bool firstChunk = true;
            this.position = 0;
            this.previousDepth = 0;
            // The lists start empty for each run, so open tags from an earlier call cannot leak
            // into this one.
            this.splitDepth = 0x7ffffffb;
            string header = "";
            string nextHeader = "";
            string footer = "";
            bool multipleRootReported = false;
            while (true)
            {
                if (this.CancelRequested)
                {
                    this.AddMessage("Info: Cancelled by user", false, true);
                    this.Finish();
                    return;
                }
                // Parses the next chunk, returns the cut position and updates the tag lists and
                // splitDepth.
                this.position = this.engine.ParseTreeChunk(this.nodeKinds, this.openTags, this.tagNames, ref firstChunk, ref this.splitDepth);
                if (this.engine.Errors.Count > 0)
                {
                    foreach (string error in this.engine.Errors)
                    {
                        this.AddMessage(error + " Please check the fragment " + this.PartFileName, true, false);
                    }
                }
                // Reported once per run, even though the flag is checked on every chunk.
                if (this.engine.RootElementSeen && !multipleRootReported)
                {
                    this.AddMessage("Multiple root detected. Please check the fragment " + this.PartFileName, false, false);
                    multipleRootReported = true;
                }
                this.hasErrors = this.engine.HasErrors;
                // nextHeader is empty only until the first error-free chunk has set it, so this
                // branch builds the header from open tags without the XML declaration.
                if (nextHeader.Length == 0)
                {
                    if (!this.engine.HasErrors)
                    {
                        int i;
                        header = "";
                        for (i = 0; i < this.previousDepth; i++)
                        {
                            header = header + this.openTags[i] + Environment.NewLine;
                        }
                        if (this.PartNumber > 1)
                        {
                            header = header + Environment.NewLine;
                        }
                    }
                }
                else
                {
                    header = nextHeader;
                }
                footer = "";
                if (!this.engine.HasErrors)
                {
                    int j;
                    // Closes the open elements innermost first; with splitDepth 2 and tags root
                    // and item this appends "</item>" then "</root>".
                    for (j = this.splitDepth - 1; j >= 0; j--)
                    {
                        footer = footer + Environment.NewLine + "</" + this.tagNames[j] + ">";
                    }
                    if (this.splitDepth >= 0)
                    {
                        footer = footer + Environment.NewLine + "<!-- SplitDepth=" + this.splitDepth + " (used for joining) -->";
                    }
                    // The next part starts with the declaration and reopens the same splitDepth
                    // elements that this footer closes.
                    nextHeader = this.engine.XmlDeclaration;
                    for (j = 0; j < this.splitDepth; j++)
                    {
                        nextHeader = nextHeader + this.openTags[j] + Environment.NewLine;
                    }
                    nextHeader = nextHeader + Environment.NewLine;
                }
                else
                {
                    // Marks the part as split at depth -1 so joining is not driven by a depth that
                    // the parse error left unknown.
                    footer = footer + Environment.NewLine + "<!-- SplitDepth=" + -1 + " (xml error,fix error in this xml,join parts and split again) -->";
                }
                bool isFirstPart = this.PartNumber == 1;
                // Across the code the last argument is true only on the first write into each part
                // file; part 1 has no header, so its range write takes that role.
                if (!isFirstPart)
                {
                    this.engine.WriteText(header, this.PartFileName, true);
                }
                // The cut is moved to a line boundary unless it already sits at or near the end of
                // the buffered text.
                if (this.position < (this.engine.TextLength - 1))
                {
                    this.position = this.engine.FindLineBoundary(this.position);
                }
                else
                {
                    this.position = this.engine.TextLength;
                }
                if (this.engine.HasErrors)
                {
                    // On errors the position is used as its absolute value, so a negative position
                    // still gives a length to write.
                    this.engine.WriteRange(0, Math.Abs(this.position), this.PartFileName, isFirstPart);
                }
                else
                {
                    this.engine.WriteRange(0, this.position, this.PartFileName, isFirstPart);
                }
                this.engine.WriteText(footer, this.PartFileName, false);
                this.engine.CloseWriter();
                this.PartNumber++;
                // After a parse error all remaining text goes unchanged into one further part,
                // with no header or footer, and the loop stops.
                if (this.engine.HasErrors)
                {
                    this.position = Math.Abs(this.position);
                    this.engine.DropLeadingChars(this.position);
                    this.engine.WriteText("", this.PartFileName, true);
                    // Writes whatever is buffered and drops it, repeating until the reader reports
                    // no text left.
                    while (this.engine.TextLength > 0)
                    {
                        this.position = this.engine.TextLength;
                        this.engine.WriteRange(0, this.position, this.PartFileName, false);
                        this.engine.DropLeadingChars(this.position);
                    }
                    this.engine.CloseWriter();
                    break;
                }
                firstChunk = false;
                this.engine.DropLeadingChars(this.position);
                processed += this.position;
                // Long arithmetic keeps 100 times a large character count from overflowing; 250000
                // of 1000000 characters gives 25.
                this.Progress = (int) ((100L * processed) / this.engine.FileLength);
                // When nothing remains, PartNumber is stepped back so that it names the last part
                // written rather than an unused one.
                bool done = 0 == this.engine.TextLength;
                if (done)
                {
                    this.PartNumber--;
                }
                // A short remainder is appended to a final part instead of being cut again; with a
                // target of 1000000 any remainder up to 1200000 characters becomes the last part.
                // Unlike other parts it gets a header but no footer, and PartNumber is not
                // advanced, so it still names that last part.
                if (!done && (this.engine.TextLength <= (this.targetPartSize * 1.2)))
                {
                    int k;
                    if (nextHeader.Length == 0)
                    {
                        header = "";
                        for (k = 0; k < this.previousDepth; k++)
                        {
                            // Unlike the header built earlier, these tags are joined without
                            // newlines between them.
                            header = header + this.openTags[k];
                        }
                        if (this.previousDepth > 0)
                        {
                            header = header + Environment.NewLine;
                        }
                    }
                    else
                    {
                        header = nextHeader;
                    }
                    this.engine.WriteText(header, this.PartFileName, true);
                    this.engine.WriteRange(0, this.engine.TextLength, this.PartFileName, false);
                    this.engine.CloseWriter();
                    done = true;
                }
                this.position = 0;
                // The depth just used becomes the open-tag count for the next header, and
                // splitDepth is reset before the next parse.
                this.previousDepth = this.splitDepth;
                this.splitDepth = 0x7ffffffb;
                if (done)
                {
                    break;
                }
            }
            PathJoinDocumentBuilder builder = new PathJoinDocumentBuilder();
            // Records the part range 1 to PartNumber, the search pattern and the seven-digit width
            // so the parts can be found and joined in order.
            builder.SaveXml(this.joinFilePath, this.outputFolder, this.GetSearchPattern(), "1", this.PartNumber.ToString(), 7.ToString());
            this.Progress = 100;
            this.Finish();
        }
    }
}
