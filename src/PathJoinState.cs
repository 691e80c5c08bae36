/*
 * Reads and writes XML join definitions and expands them into numbered file paths, and also
 * provides an auto-completion drop-down and a uniquely named panel. PathJoinDocumentBuilder writes
 * a definition with BuildXml or SaveXml, and ParseJoinDefinition turns a definition file into a
 * PathJoinState. Each entry in that state holds a folder-plus-base-name pattern, a start index, an
 * end index and a digit count. PathJoinState walks those entries as a cursor: Reset loads the
 * first entry, NextPath returns one generated path per call, and AdvanceIndex skips the rest of an
 * entry. ContainsFile, FindFirstMatch and GetNextFileName each call Reset and then scan with that
 * cursor. PathSuggestionList is a ListBox placed under a TextBox that filters a candidate list as
 * the user types.
 */
namespace XmlEditor
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;


    /// <summary>
    /// Holds the parsed join entries together with a cursor over the paths they expand to; the
    /// cursor fields are shared by NextPath, AdvanceIndex and the scanning methods, so any scan
    /// discards a position reached earlier.
    /// </summary>
    public class PathJoinState
    {
        /// <summary>
        /// Paths, StartIndexes, EndIndexes and Steps are parallel lists: index i in each describes
        /// the same entry, and Steps holds that entry's zero-padding digit count.
        /// </summary>
        public List<string> Paths;
        public List<int> StartIndexes;
        public List<int> EndIndexes;
        public List<int> Steps;
        public List<string> Errors;
        /// <summary>
        /// Sum over entries of the number of paths each yields, as computed by ParseJoinDefinition;
        /// NextPath does not read it.
        /// </summary>
        public int TotalCount;
        /// <summary>
        /// Snapshot of Paths.Count taken by Reset, so entries added later are not visited until
        /// Reset runs again.
        /// </summary>
        private int pathCount;
        private int currentPath;
        private int currentNumber;
        /// <summary>
        /// +1 for ascending ranges and -1 for descending ones, set per entry by LoadCurrentPath and
        /// added to currentNumber after each path.
        /// </summary>
        private int direction;
        private string currentPattern;
        private int currentStart;
        private int currentEnd;
        private int currentDigits;
        private string numberFormat;
        private int generatedCount;
        public PathJoinState()
        {
            this.Paths = new List<string>();
            this.StartIndexes = new List<int>();
            this.EndIndexes = new List<int>();
            this.Steps = new List<int>();
            this.Errors = new List<string>();
            this.TotalCount = 0;
            this.pathCount = 0;
            this.direction = 1;
        }

        /// <summary>
        /// Creates new list instances holding the same elements and copies the cursor, so the copy
        /// can be iterated or reset without moving the original's position.
        /// </summary>
        public PathJoinState(PathJoinState other)
        {
            this.Paths = new List<string>(other.Paths);
            this.StartIndexes = new List<int>(other.StartIndexes);
            this.EndIndexes = new List<int>(other.EndIndexes);
            this.Steps = new List<int>(other.Steps);
            this.Errors = new List<string>(other.Errors);
            this.TotalCount = other.TotalCount;
            this.pathCount = other.pathCount;
            this.currentPath = other.currentPath;
            this.currentNumber = other.currentNumber;
            this.direction = other.direction;
            this.currentPattern = other.currentPattern;
            this.currentStart = other.currentStart;
            this.currentEnd = other.currentEnd;
            this.currentDigits = other.currentDigits;
            this.numberFormat = other.numberFormat;
            this.generatedCount = other.generatedCount;
        }

        ~PathJoinState()
        {
            this.Paths.Clear();
            this.Paths = null;
            this.StartIndexes.Clear();
            this.StartIndexes = null;
            this.EndIndexes.Clear();
            this.EndIndexes = null;
            this.Steps.Clear();
            this.Steps = null;
            this.Errors.Clear();
            this.Errors = null;
        }

        /// <summary>
        /// Moves the cursor to the first number of the entry at currentPath; the direction follows
        /// from comparing start with end, so a range 5..2 counts down.
        /// </summary>
        private void LoadCurrentPath()
        {
            this.currentPattern = this.Paths[this.currentPath];
            this.currentStart = this.StartIndexes[this.currentPath];
            this.currentEnd = this.EndIndexes[this.currentPath];
            this.currentDigits = this.Steps[this.currentPath];
            this.currentNumber = this.currentStart;
            if (this.currentStart > this.currentEnd)
                this.direction = -1;
            else
                this.direction = 1;
            // Builds a standard numeric format string, for example digits 3 gives "D3", which
            // formats 7 as "007"; digits 0 gives "D0", which adds no padding.
            this.numberFormat = "D" + this.currentDigits.ToString();
        }

        /// <summary>
        /// Must run after the lists are filled and before the first NextPath, since the constructor
        /// loads no pattern; it restarts the iteration at the first entry.
        /// </summary>
        public void Reset()
        {
            this.pathCount = this.Paths.Count;
            this.currentPath = 0;
            this.currentNumber = 0;
            this.direction = 1;
            this.generatedCount = 0;
            if (this.pathCount > 0)
            {
                this.LoadCurrentPath();
                return;
            }
            // With currentNumber 0 and direction 1, an end of -2 makes the range test in NextPath
            // fail, so an empty state yields "" at once.
            this.currentEnd = -2;
            return;
        }

        /// <summary>
        /// Returns the next generated path, or "" once the last entry is exhausted; for pattern
        /// "d\f_*.x", start 3, end 1 and digits 2, it yields "d\f_03.x", "d\f_02.x" and "d\f_01.x",
        /// then moves on to the next entry.
        /// </summary>
        public string NextPath()
        {
            String path;
            if (this.direction > 0 && this.currentNumber <= this.currentEnd || this.direction < 0 && this.currentNumber >= this.currentEnd)
            {
                // Every '*' in the pattern receives the number; a pattern without '*' is returned
                // unchanged, once for its -1..-1 range.
                path = this.currentPattern.Replace("*", this.currentNumber.ToString(this.numberFormat));
                this.currentNumber = this.currentNumber + this.direction;
                this.generatedCount += 1;
                return path;
            }
            else
            {
                // The final entry is exhausted, which ends the iteration.
                if (this.currentPath >= this.pathCount - 1)
                    return "";
                this.currentPath += 1;
                this.LoadCurrentPath();
                // Entries built by ParseJoinDefinition always have a non-empty range, so this
                // recursion produces a path from the newly loaded entry without going deeper.
                return this.NextPath();
            }
        }

        public void AdvanceIndex()
        {
            // On the last entry this pushes currentNumber past the end so the next NextPath call
            // returns the empty string. Stepping one past the end in the current direction keeps
            // this correct for descending ranges too.
            if (this.currentPath >= this.pathCount - 1)
                this.currentNumber = this.currentEnd + this.direction;
            else
            {
                // Skips the unused numbers of the current entry; the next NextPath starts at the
                // new entry's start index.
                this.currentPath += 1;
                this.LoadCurrentPath();
            }
        }

        /// <summary>
        /// Reports whether fileName equals any generated path, ignoring case; it resets the cursor
        /// first and, on a match, leaves it just past the matching path.
        /// </summary>
        public bool ContainsFile(string fileName)
        {
            bool prefixMatches;
            string path;
            int starPos;
            string directory;
            int comparison;
            // Each generated path must begin with this directory; otherwise the whole entry is
            // skipped with AdvanceIndex rather than being tried number by number.
            directory = Path.GetDirectoryName(fileName);
            this.Reset();
            while (!((path = NextPath()).Length <= 0))
            {
                if (!path.StartsWith(directory, StringComparison.OrdinalIgnoreCase))
                {
                    this.AdvanceIndex();
                    continue;
                }

                // currentPattern still belongs to the entry that produced path, because NextPath
                // loads the next entry before generating from it.
                starPos = currentPattern.IndexOf('*');
                // A pattern without '*' is compared by its full text, so only an exact name can
                // pass the prefix test.
                if (starPos < 0)
                    starPos = currentPattern.Length;
                if (starPos >= 0)
                {
                    // Compares the fixed text before the number; if the file does not start with
                    // it, no number from this entry can match, so the entry is skipped.
                    prefixMatches = fileName.StartsWith(currentPattern.Substring(0, starPos), StringComparison.OrdinalIgnoreCase);
                    if (!prefixMatches)
                    {
                        this.AdvanceIndex();
                        continue;
                    }

                    comparison = string.Compare(fileName, path, StringComparison.OrdinalIgnoreCase);
                    if (comparison == 0)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the first generated path that exists and derives a new name from it with the
        /// number removed; it returns "" when no generated path exists on disk.
        /// </summary>
        public string GetNextFileName()
        {
            string fileName;
            string suffix;
            int starPos;
            fileName = this.FindFirstMatch();
            if (!((fileName.Length <= 0)))
            {
                starPos = this.currentPattern.IndexOf('*');
                // Uses > 0 rather than >= 0, so a pattern that starts with '*' or has none keeps
                // the matched name unchanged before it is made unique.
                if (starPos > 0)
                {
                    suffix = UiHelper.GetExtension(fileName);
                    // The number sits at the same index in the path as '*' does in the pattern,
                    // because both share the same prefix; for "d\log_*.xml" matching
                    // "d\log_0000003.xml", this leaves "d\log_", then "d\log", and then the
                    // extension returned by UiHelper.GetExtension is appended.
                    fileName = fileName.Remove(starPos);
                    if (fileName.EndsWith("_", StringComparison.Ordinal))
                        fileName = fileName.Remove(fileName.Length - 1);
                    fileName = fileName + suffix;
                }

                fileName = UiHelper.GetUniqueFilePath(fileName);
            }

            return fileName;
        }

        /// <summary>
        /// Walks the paths in order from a fresh Reset and returns the first one that
        /// UiHelper.IsExistingFile accepts, leaving currentPattern on that path's entry for
        /// GetNextFileName.
        /// </summary>
        public string FindFirstMatch()
        {
            string path;
            this.Reset();
            while (!((path = NextPath()).Length <= 0))
            {
                if (UiHelper.IsExistingFile(path))
                    return path;
            }

            return "";
        }
    }

    /// <summary>
    /// Writes and parses join definitions; BuildXml and ParseJoinDefinition use the same root,
    /// entry and child tag names, so a saved file can be read back.
    /// </summary>
    public class PathJoinDocumentBuilder
    {
        public string LoadedFilePath;
        private string rootName;
        private string entryName;
        private string folderTag;
        private string baseNameTag;
        private string startTag;
        private string endTag;
        private string digitsTag;
        public PathJoinDocumentBuilder()
        {
            // Tag names are set once here from TableConstants and UiHelper.Decode; the child tags
            // are matched by exact, case-sensitive comparison when parsing.
            this.rootName = TableConstants.SecondDecodedText;
            this.entryName = UiHelper.Decode(new byte[]{221,242,247,254,232}, 155);
            this.folderTag = UiHelper.Decode(new byte[]{201,248,237,241}, 153);

            this.baseNameTag = UiHelper.Decode(new byte[]{92,127,109,123,80,127,115,123}, 30);
            this.startTag = UiHelper.Decode(new byte[]{22,49,59,58,39,12,43,62,45,43}, 95);
            this.endTag = UiHelper.Decode(new byte[]{72,111,101,100,121,68,111,101}, 1);
            this.digitsTag = UiHelper.Decode(new byte[]{251,220,214,215,202,246,219,213,219,198,193}, 178);
            this.LoadedFilePath = "";
        }

        ~PathJoinDocumentBuilder()
        {
        }

        /// <summary>
        /// Values are escaped for XML, so text containing "&lt;" or "&amp;" is kept as text.
        /// The second, empty entry is written as a template.
        /// </summary>
        public string BuildXml(string folder, string baseName, string start, string end, string digits)
        {
            string xml;
            // Writes one entry filled with the given values, followed by a second entry with all
            // child tags empty; '@' marks each line end until it is replaced below.
            xml = UiHelper.Decode(new byte[]{39,36,99,118,119,59,109,126,105,104,114,116,117,38,57,42,53,43,57,59,126,117,120,116,127,114,117,124,38,57,78,79,93,54,35,57,36,37,91}, 27) + "<" + this.rootName + ">@" +
                "\t<" + this.entryName + ">@" +
                "\t\t<" + this.folderTag + ">" + SecurityElement.Escape(folder) + "</" + this.folderTag + ">@" +
                "\t\t<" + this.baseNameTag + ">" + SecurityElement.Escape(baseName) + "</" + this.baseNameTag + ">@" +
                "\t\t<" + this.startTag + ">" + SecurityElement.Escape(start) + "</" + this.startTag + ">@" +
                "\t\t<" + this.endTag + ">" + SecurityElement.Escape(end) + "</" + this.endTag + ">@" +
                "\t\t<" + this.digitsTag + ">" + SecurityElement.Escape(digits) + "</" + this.digitsTag + ">@" +
                "\t</" + this.entryName + ">@" +
                "\t<" + this.entryName + ">@" +
                "\t\t<" + this.folderTag + "/>@" +
                "\t\t<" + this.baseNameTag + "/>@" +
                "\t\t<" + this.startTag + "/>@" +
                "\t\t<" + this.endTag + "/>@" +
                "\t\t<" + this.digitsTag + "/>@" +
                "\t</" + this.entryName + ">@" +
                "</" + this.rootName + ">@";
            // Replacing '@' only after the whole string is built gives the platform's line break
            // at every line end.
            xml = xml.Replace("@", Environment.NewLine);
            return xml;
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file; the text is written as UTF-8 bytes with no
        /// byte-order mark.
        /// </summary>
        public void SaveXml(string filePath, string folder, string baseName, string start, string end, string digits)
        {
            string xml;
            xml = this.BuildXml(folder, baseName, start, end, digits);
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                stream.Write(Encoding.UTF8.GetBytes(xml), 0, Encoding.UTF8.GetByteCount(xml));
            }
        }

        /// <summary>
        /// Errors are collected in result.Errors rather than thrown; a partly filled result is
        /// returned, and LoadedFilePath is set only when the whole file was processed.
        /// </summary>
        public PathJoinState ParseJoinDefinition(string filePath)
        {
            PathJoinState result = new PathJoinState();
            XmlNodeList entries;
            // An entry with an empty folder inherits the folder of the previous entry, starting
            // from the definition file's own directory; the digit count is likewise inherited,
            // starting at 7.
            string lastFolder = Path.GetDirectoryName(filePath);
            int lastDigits = 7;
            string folder, baseName, tagName, tagText;
            int value, start, end, digits, totalCount, entryNumber;
            bool parsed;
            PreservingXmlDocument document = new PreservingXmlDocument();
            document.XmlResolver = null;
            XmlNode entry;
            try
            {
                // Files over 10,000,000 bytes are rejected before loading, with LoadedFilePath
                // cleared.
                if (new FileInfo(filePath).Length > 10000000L)
                {
                    result.Errors.Add("Join definition file is too big.");
                    this.LoadedFilePath = "";
                    return result;
                }
                document.Load(filePath);
                entries = document.SelectNodes("/" + this.rootName + "/" + this.entryName);
                // An empty match is reported but does not stop the method, which then returns no
                // paths and TotalCount 0.
                if (entries.Count == 0)
                    result.Errors.Add("XPath '/" + this.rootName + "/" + this.entryName + "' not found");
                totalCount = 0;
                entryNumber = 0;
                IEnumerator enumerator = entries.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        entry = (XmlNode) enumerator.Current;
                        entryNumber += 1;
                        folder = "";
                        baseName = "";
                        start = -1;
                        end = -1;
                        // Start and end default to -1, meaning "not given"; an unparsable number
                        // also leaves -1, and when a child tag repeats, the last one wins.
                        digits = lastDigits;
                        foreach (XmlNode child in entry.ChildNodes)
                        {
                            tagName = child.Name;
                            tagText = child.InnerText;
                            if (string.Compare(tagName, this.folderTag, StringComparison.Ordinal) == 0)
                                folder = tagText;
                            else if (string.Compare(tagName, this.baseNameTag, StringComparison.Ordinal) == 0)
                                baseName = tagText;
                            else if (string.Compare(tagName, this.startTag, StringComparison.Ordinal) == 0)
                            {
                                parsed = int.TryParse(tagText, out value);
                                if (parsed)
                                    start = value;
                            }
                            else if (string.Compare(tagName, this.endTag, StringComparison.Ordinal) == 0)
                            {
                                parsed = int.TryParse(tagText, out value);
                                if (parsed)
                                    end = value;
                            }
                            else if (string.Compare(tagName, this.digitsTag, StringComparison.Ordinal) == 0)
                            {
                                parsed = int.TryParse(tagText, out value);
                                if (parsed)
                                    digits = value;
                            }
                        }
                        // A negative digit count is clamped to 0, which gives the "D0" format with
                        // no padding.
                        if (digits < 0)
                            digits = 0;
                        // If only one index is usable, it is used for both, so start 4 with no end
                        // gives the single number 4; a negative parsed value counts as missing
                        // here.
                        if (Math.Max(start, end) >= 0)
                        {
                            if (start < 0)
                                start = end; // fill the missing index
                            if (end < 0)
                                end = start;
                        }
                        // Without '*' the indexes are ignored and forced to -1, so the entry
                        // yields its path exactly once.
                        if (!baseName.Contains('*'))
                        {
                            start = -1;
                            end = -1;
                        }
                        else if (start < 0)
                        {
                            result.Errors.Add("Asterisk is used in a base name but no index is specified on the line " + entryNumber.ToString());
                            // The entry still updates the inherited folder and digit count below,
                            // but it is not added because its base name is now empty.
                            baseName = ""; // this will be skipped later
                        }

                        // Inheritance runs even for entries that are later skipped or rejected, so
                        // they still pass their folder on to the next entry.
                        if (folder.Length == 0)
                            folder = lastFolder;
                        lastFolder = folder;
                        lastDigits = digits;

                        if (baseName.Length > 0)
                        {
                            // '*' is rejected in the folder because NextPath would replace it with
                            // the number too.
                            if (folder.IndexOfAny(new char[] { '<', '>', '|', '?', '*' }) >= 0)
                                result.Errors.Add("Invalid path is specified: " + folder + " on the line " + entryNumber.ToString());
                            else
                            {
                                result.Paths.Add(Path.Combine(folder, baseName));
                                result.StartIndexes.Add(start);
                                result.EndIndexes.Add(end);
                                result.Steps.Add(digits);
                                // Counts both ends: start 3 and end 1 adds |1-3|+1 = 3, and a
                                // no-'*' entry with -1..-1 adds 1.
                                totalCount = totalCount + Math.Abs(end - start) + 1;
                            }
                        }
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
                result.TotalCount = totalCount;
                this.LoadedFilePath = filePath;
            }
            catch (Exception ex)
            {
                // Any load, XPath or file error ends up here; paths added before the failure stay
                // in the result, but TotalCount remains 0.
                result.Errors.Add("XML - " + ex.Message);
                this.LoadedFilePath = "";
            }

            return result;
        }
    }

    /// <summary>
    /// A list for auto-completion
    /// </summary>
    [ToolboxItemAttribute(false)]
    public class PathSuggestionList : ListBox
    {
        /// <summary>
        /// The form whose client area the list is positioned in, and the input box and optional
        /// drop button it is attached to.
        /// </summary>
        private Form ownerForm;
        private TextBox inputBox;
        private Button dropButton;
        /// <summary>
        /// The caller's list is held without copying; Delete and Dispose change it in place.
        /// </summary>
        public List<string> Candidates;
        /// <summary>
        /// Lists that ShowAll hides before showing this one; the relation is one-way, set up
        /// through AddChildDropDown.
        /// </summary>
        private List<PathSuggestionList> siblingLists;
        private bool isDisposed;
        private int visibleRowCount = 10; // no. of rows to be drawn.

        /// <summary>
        /// Constructor.
        /// </summary>
        public PathSuggestionList(Form form, TextBox textBox, Button button, List<string> candidates)
        {
            int left = 0;
            int top = 0;
            Control control;
            this.Name = Guid.NewGuid().ToString();
            this.ownerForm = form;
            this.inputBox = textBox;
            this.dropButton = button;
            this.Candidates = candidates;
            this.siblingLists = new List<PathSuggestionList>();
            this.Visible = false;
            control = textBox;
            // Sums the offsets of the text box and each container up to, but not including, the
            // form, giving the box's position in the form's client area.
            while (control.Parent != null && control != form)
            {
                left += control.Left;
                top += control.Top;
                control = control.Parent;
            }

            // The list starts one pixel right of the box and one pixel above its bottom edge, so
            // it overlaps the box's border.
            this.Left = left + 1;
            this.Top = ((top + this.inputBox.Height) - 1);
            this.Width = this.inputBox.Width;
            if (button != null) // is autoButton non-null?
                this.Width = this.Width + button.Width;
            // The height is one row more than visibleRowCount; with 10 that is 11 item heights.
            this.Height = this.ItemHeight * (this.visibleRowCount + 1);
            this.FormattingEnabled = true;
            this.HorizontalScrollbar = true;
            this.TabIndex = textBox.TabIndex;
            // add event listeners
            this.Leave += new EventHandler(this.OnListLeave);
            this.KeyDown += new KeyEventHandler(this.OnListKeyDown);
            this.Click += new EventHandler(this.OnListClick);
            this.MouseMove += new MouseEventHandler(this.OnListMouseMove);
            this.MouseWheel += new MouseEventHandler(this.OnListMouseWheel);
        }

        /// <summary>
        /// Move the auto-completion list according to the input box
        /// </summary>
        public void UpdatePosition()
        {
            int top = 0;
            int inputTop, listTop;
            Control control;
            // Only Top is recomputed from the current layout, so vertical moves of the input box
            // are followed but horizontal ones are not.
            control = this.inputBox;
            while (control.Parent != null && control != this.ownerForm)
            {
                top += control.Top;
                control = control.Parent;
            }

            inputTop = top;
            listTop = inputTop + this.inputBox.Height - 1;
            if (this.Top != listTop)
                this.Top = listTop;
        }

        protected override void Dispose(bool disposing)
        {
            // The isDisposed guard lets Dispose be called more than once without repeating the
            // cleanup.
            if (this.isDisposed)
                return;
            if (disposing)
            {
                // Unsubscribe event handlers to get rid of the reference
                this.Leave -= new EventHandler(this.OnListLeave);
                this.KeyDown -= new KeyEventHandler(this.OnListKeyDown);
                this.Click -= new EventHandler(this.OnListClick);
                this.MouseMove -= new MouseEventHandler(this.OnListMouseMove);
                this.MouseWheel -= new MouseEventHandler(this.OnListMouseWheel);
                // Detach from resources
                this.ownerForm = null;
                this.inputBox = null;
                this.dropButton = null;
                // Candidates is the list the caller passed in, so clearing it also empties it for
                // anyone else holding that list.
                if (this.Candidates != null)
                {
                    this.Candidates.Clear();
                    this.Candidates = null;
                }

                if (this.siblingLists != null)
                {
                    this.siblingLists.Clear();
                    this.siblingLists = null;
                }
            }

            this.isDisposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Get the number of items in the list
        /// </summary>
        public int ItemCount
        {
            get
            {
                return (this.Items.Count);
            }
        }

        /// <summary>
        /// To add another list, whom this auto-completion is responsible for
        /// </summary>
        public void AddChildDropDown(PathSuggestionList dropDown)
        {
            this.siblingLists.Add(dropDown);
        }

        /// <summary>
        /// Select the highlighted item and close the list
        /// </summary>
        private void SelectHighlighted()
        {
            // Copies the chosen text into the box, clears the selection and puts the caret at the
            // end of the text with nothing selected; it does nothing when no row is selected.
            if (this.inputBox != null && this.SelectedIndex >= 0)
            {
                this.Hide();
                this.inputBox.Text = SelectedItem.ToString();
                this.SelectedIndex = -1;
                this.inputBox.Focus();
                this.inputBox.SelectionStart = this.inputBox.Text.Length;
                this.inputBox.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Hide the list when out of focus (input box or auto button)
        /// </summary>
        private void OnListLeave(object sender, EventArgs e)
        {
            // The list stays open only when focus moved to the drop button, so a click on that
            // button can then toggle it instead of reopening it.
            if ((!this.inputBox.Focused) && (!(this.dropButton == null)) && this.dropButton.Focused)
                return;
            this.Hide();
        }

        /// <summary>
        /// Change the index selection according to the mouse-overed item.
        /// </summary>
        private void OnListMouseMove(object sender, MouseEventArgs e)
        {
            // Hover rows are indexed into the shown Items, so the hovered row selects the text
            // shown.
            int index = e.Y / this.ItemHeight + this.TopIndex;
            // For example, with ItemHeight 13, Y 40 and TopIndex 5, the index is 40/13 + 5 = 8;
            // rows past the last item are ignored.
            if (index >= 0 && index < this.Items.Count)
                this.SelectedItems.Add(this.Items[index]);
        }

        /// <summary>
        /// Update the hovered selection after the mouse wheel scrolls the list
        /// </summary>
        private void OnListMouseWheel(object sender, MouseEventArgs e)
        {
            // Posted with BeginInvoke so the hover recalculation runs after the wheel message is
            // handled, when TopIndex reflects the scroll.
            this.BeginInvoke((Action)(() => OnListMouseMove(sender, e)));
        }

        private void OnListClick(object sender, EventArgs e)
        {
            this.SelectHighlighted();
        }

        /// <summary>
        /// Use keyboard events to move around the list.
        /// </summary>
        private void OnListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space)
            {
                SelectHighlighted();
                return;
            }

            if (e.KeyCode == Keys.Up && this.SelectedIndex == 0)
            {
                // reset selection on the "up" of the first item to avoid coming back to the last item again.
                this.SelectionMode = SelectionMode.None;
                this.SelectionMode = SelectionMode.One;
                this.inputBox.Focus();
                this.Hide();
                return;
            }

            if (e.KeyCode == Keys.Escape)
            {
                this.inputBox.Focus();
                this.Hide();
                return;
            }

            if (e.KeyCode == Keys.Back) // resume show when BS is clicked
            {
                this.inputBox.Focus();
                this.Show();
                return;
            }

            if (e.KeyCode == Keys.Tab) // go to next control
            {
                this.Hide();
                return;
            }

            // Removes the row from the shown items and from Candidates; the selection stays at the
            // same position, or moves up one row when the last row was removed.
            if (e.KeyCode == Keys.Delete && SelectedItem != null)
            {
                string item = SelectedItem.ToString();
                int index = this.SelectedIndex;
                this.Items.Remove(SelectedItem);
                // With three rows, deleting index 2 leaves two rows, so the selection moves to
                // index 1; deleting the only row leaves -1 and no selection.
                if (index >= this.Items.Count)
                    index--;
                if (index >= 0)
                    this.SelectedIndex = index;

                // delete the item from the candidates
                index = this.Candidates.IndexOf(item);
                if (!(index < 0))
                    this.Candidates.RemoveAt(index);
            }
        }

        /// <summary>
        /// Handle keys pressed in the input box and refresh the list accordingly.
        /// </summary>
        public void ProcessTextKey(KeyEventArgs e)
        {
            // Caret and Shift keys leave the list unchanged.
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Home || e.KeyCode == Keys.End || e.KeyCode == Keys.ShiftKey)
                return;
            // Down and Page Down (Keys.Next) move into the list only when it already has items;
            // otherwise they fall through to the deferred refresh below.
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Next)
            {
                if (this.ItemCount > 0)
                {
                    this.RefreshItems(this.inputBox.Text);
                    if (this.ItemCount > 0)
                    {
                        if (!this.Visible)
                            this.ShowAll();
                        if (e.KeyCode == Keys.Down)
                        {
                            e.Handled = true;
                            // Down selects the first row and Page Down the last; Handled stops the
                            // text box from also processing the key.
                            this.SelectedIndex = 0;
                        }
                        else
                        {
                            e.Handled = true;
                            this.SelectedIndex = (this.ItemCount - 1);
                        }
                    }
                    this.Focus();
                    return;
                }
            }
            // set delay for interupt
            this.inputBox.BeginInvoke((Action)(() =>
                    {
                        // Posted to the box's message queue so it runs after the key is processed,
                        // when Text includes the typed character; it hides the list if nothing
                        // matches and shows it otherwise.
                        string text;
                        Thread.Sleep(10); // wait for 10 miliseconds for inserting succeeds
                        text = this.inputBox.Text;
                        this.RefreshItems(text);
                        if (this.ItemCount == 0)
                        {
                            this.Hide();
                            return;
                        }
                        if (!this.Visible)
                            this.ShowAll();
                        return;
                    }));
        }

        /// <summary>
        /// Add items to the list.
        /// </summary>
        private void RefreshItems(string text)
        {
            // Items are rebuilt from scratch in the order returned by UiHelper.FilterCandidates
            // for the given text.
            List<string> matches = UiHelper.FilterCandidates(this.Candidates, text, false, true);
            UiHelper.SuspendDrawing(this);
            this.Items.Clear();
            foreach (string match in matches)
                this.Items.Add(match);
            UiHelper.ResumeDrawing(this);
        }

        /// <summary>
        /// Toggle the convenience mode (for easy drop-down)
        /// </summary>
        public void ToggleVisibility()
        {
            // Acts as the drop button's handler: it closes an open list, or otherwise refills it
            // using empty filter text, ignoring what is typed, then shows it and gives it focus.
            if (this.Visible) // if the box is visible, let the box gone
            {
                this.Hide();
                return;
            }
            // otherwise, show the full list
            this.RefreshItems("");
            this.ShowAll();
            this.Focus();
        }

        /// <summary>
        /// Show this list and hide its siblings.
        /// </summary>
        public void ShowAll()
        {
            // Keeps only this list open among the lists registered through AddChildDropDown.
            foreach (PathSuggestionList sibling in this.siblingLists)
                sibling.Hide();
            this.Show();
        }
    }

    /// <summary>
    /// A panel that gets a unique name when created
    /// </summary>
    [ToolboxItemAttribute(true)]
    public class IdentifiedPanel : Panel
    {
        /// <summary>
        /// Each instance gets a new GUID string as its Name, so two panels never share a name.
        /// </summary>
        public IdentifiedPanel()
        {
            Name = Guid.NewGuid().ToString();
        }
    }
}
