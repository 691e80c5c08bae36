using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ComponentModel;


namespace XmlEditor
{   
    // ====================================================================
    // Custom classes
    // ====================================================================

    public partial class XmlGridEditor : System.IDisposable
    {
        // ============================================
        // Accessors
        // ============================================
        #region Accessors

        [ReadOnly(true), Browsable(false)]
        public XmlTreeNode TopAncestor {
            get {
                XmlTreeNode xnCurrent = rootNode;
                while (xnCurrent.ChildCount > 0) {
                    xnCurrent = xnCurrent.Children[xnCurrent.ChildCount - 1];
                }

                return xnCurrent;
            }
        }

        [ReadOnly(true), Browsable(false)]
        public XmlTreeNode DragOrigin {
            get {
                if (rootNode == null)
                    return null;

                foreach (XmlTreeNode xnCurrent in rootNode.ChildrenOrEmpty) {
                    if (xnCurrent.NodeType == XmlNodeType.None || xnCurrent.NodeType == XmlNodeType.Element) {
                        return xnCurrent;
                    }
                }
                return this.rootNode;
            }
        }

        [ReadOnly(true), Browsable(false)]
        public XmlDocument Document {
            get {
                if (rootNode == null)
                    return null;

                return (XmlDocument)(rootNode.XmlNode);
            }
        }

        [ReadOnly(true), Browsable(false)]
        public XmlTreeNode SelectedNode {
            get {
                if (selection == null)
                    return null;

                if (Editor.Visible)
                    return Editor.Tag as XmlTreeNode;

                return selection.CurrentNode;
            }

            set {
                if (selection != null)
                    selection.CurrentNode = value;
            }
        }

        /// <summary>
        /// Returns the current row index of the embedded editor box. Returns -1 if the embedded editor box isn't visible
        /// </summary>
        [ReadOnly(true), Browsable(false)]
        public int SelectedRow {
            get {
                if (Editor.Visible)
                    return Editor.CharIndex2;
                return -1;
            }
        }

        /// <summary>
        /// Returns the current column index of the embedded editor box. Returns -1 if the embedded editor box isn't visible
        /// </summary>
        [ReadOnly(true), Browsable(false)]
        public int SelectedColumn {
            get {
                if (Editor.Visible)
                    return Editor.GutterWidth;
                return -1;
            }
        }


        private int IndentWidth {
            get {
                int iTabLength = Options.TabWidth;
                if (iTabLength <= 0)
                    iTabLength = 4;
                return iTabLength;
            }
        }

        #endregion
        // ============================================
        // End of Accessors
        // ============================================



        private void UpdateXmlnsMenuItem(Object sender, System.ComponentModel.CancelEventArgs e) {
            if (this.PathTextBox.Text.StartsWith("xmlns:", StringComparison.Ordinal) || PathTextBox.Text.Contains("/xmlns:")) {
                xmlnsMenuItem.Enabled = true;
            }
            else {
                xmlnsMenuItem.Enabled = false;
            }
        }


        // ============================================
        // Docs
        // Gets a namespace key-value for a given namespace prefix
        // ============================================
        #region Docs

        /// <summary>
        /// Returns the value for the given namespace prefix, or null if not found
        /// </summary>
        /// <param name="prefix">Namespace prefix</param>
        public string FindNamespaceUri(string prefix) {
            if (declaredNodes == null)
                return null;

            // Go find the namespace key
            foreach (XmlTreeNode _XmlData in declaredNodes) {
                if (_XmlData.ChildCount > 0 && (_XmlData.Name == prefix || _XmlData.Name == "xmlns:" + prefix)) {
                    return _XmlData.Children[0].Name;
                }
            }
            
            return null;
        }


        /// <summary>
        /// Checks the given XmlData object against the first "xmlns" attribute
        /// </summary>
        /// <param name="node">XmlData object to check</param>
        /// <returns></returns>
        public bool HasDefaultNamespace(XmlTreeNode node) {
            foreach (XmlTreeNode _XmlData in declaredNodes) {
                if (_XmlData.IsAttribute && _XmlData.IsTextNode == false && _XmlData.Name == "xmlns") {
                    return node.IsDescendantOf(_XmlData.Parent, false);
                }
            }
            return false;
        }


        /// <summary>
        /// Returns the prefix of a namespace that has a value of "xmlns", or null if there isn't one.
        /// </summary>
        public string GetDefaultNamespace() {
            foreach (XmlTreeNode _XmlData in declaredNodes) {
                if (_XmlData.Name == "xmlns" && _XmlData.ChildCount > 0) {
                    return (_XmlData.ChildrenOrEmpty[0]).Name;
                }
            }

            return null;
        }



        /// <summary>
        /// Returns a list of key-value pairs of all the namespaces found in the current document
        /// </summary>
        public List<KeyValuePair<string, string>> GetNamespaceAttributes() {
            List<KeyValuePair<string, string>> keyValueList = new List<KeyValuePair<string, string>>();

            // In some cases, an attribute can hold multiple definitions, but we only want 1 if they're repeated
            SortedList<string, KeyValuePair<string, string>> slVerifyList = new SortedList<string, KeyValuePair<string, string>>();

            // Go through and extract the quickly accessed data we have on file
            foreach (XmlTreeNode _XmlData in declaredNodes) {
                // Add the key & value into the list
                string sAttrKey = _XmlData.Name;
                if (sAttrKey.StartsWith("xmlns:", StringComparison.Ordinal))
                    sAttrKey = sAttrKey.Replace("xmlns:", "");

                XmlAttributeCollection xAttributes = null;
                XmlNode xNode = _XmlData.XmlNode;
                if (xNode != null)
                    xAttributes = xNode.Attributes;
                XmlAttribute xAttribute;

                if (xAttributes != null)
                {
                    // Add each unique key and value only once
                    xAttribute = xAttributes[_XmlData.Name];
                    if (xAttribute != null) {
                        string sVerify = sAttrKey + ">" + xAttribute.Value;
                        if (slVerifyList.ContainsKey(sVerify) == false)
                            slVerifyList.Add(sVerify, new KeyValuePair<string, string>(sAttrKey, xAttribute.Value));
                    }
                }
            }


            // Sweep the verify list into the un-sorted master list
            foreach (KeyValuePair<string, KeyValuePair<string, string>> sVerifyKvp in slVerifyList) {
                keyValueList.Add(sVerifyKvp.Value);
            }

            // Done
            return keyValueList;
        }

        #endregion
        // ============================================
        // End of Docs
        // ============================================



        public bool TryRecordChange(bool refresh, bool force) {
            if (Builder.TryRecordChange(force)) {
                if (refresh) {
                    this.ReplaceRootNode(this.rootNode, false);
                    RebuildGrid(false, true);
                }

                // Done
                return true;
            }
            return false;
        }



        #region Random bits

        /// <summary>
        /// Updates the column limit from the grid's top row once all rows are loaded
        /// </summary>
        public void SyncSelectionWithRow() {
            if (selection != null && selection.LoadedRowCount == selection.RowCount) {
                ColumnLimit = this.GetTopRowIndex(this.Grid, this.selection);
            }
        }


        internal void RefreshSelection() {
            // Do a UI update on all the data
            SyncSelectionWithRow();

            // ===============
            // Update the scrollbar
            // ===============
            this.ResizeGridToParent(this.Grid, false);
        }


        private void OnGridSelectionChanged(Object sender, System.EventArgs e) {
            // ====================================
            // Force revalidating the viewport and scrollbar maximum
            // ====================================
            if (this.selection != null && !isResizing && hostControl != null) {
                if (hostControl.WindowState == FormWindowState.Minimized)
                    return;

                RefreshSelection();

                // Rebuild our view
                selection.UpdateView(Grid);

                // If cell editor is visible, move it along
                if (HasSelection) {
                    XmlTreeNode xCurrent = Editor.Tag as XmlTreeNode;
                    ShowCellEditor(xCurrent.Row, xCurrent.Column, Grid, false);
                }
            }
        }


        private void OnGridScrolled(Object sender, ScrollEventArgs e) {
            // UI update delegator
            this.isScrollSyncing = true;
            this.RowOffset = e.NewValue;
            this.isScrollSyncing = false;

            // Re-paint all the columns...
            if (this.Grid.FirstDisplayedScrollingRowIndex > 0)
                this.Grid.FirstDisplayedScrollingRowIndex = 0;

            this.Grid.Invalidate();
        }


        // ============================================
        // Makes sure the VScrollbar is set to it's default
        // Maximum, LargeChange and SmallChange settings.
        // ============================================
        public void ResizeGridToParent(DataGridView grid, bool force) {
            bool isldvNodeInView = rowScrollBar.Location.X <= 5;
            int scrollMax = ColumnLimit;

            // Docking stuffs
            if (grid.Parent != null) {

                // AUTOFIT OFF: Resize to match clientsize
                if (scrollMax == 0) {
                    if (rowScrollBar.RequestedVisible || force) {
                        rowScrollBar.RequestedVisible = false;
                        isResizing = true;

                        if (IsEmbedded) {
                            grid.Width = (grid.Parent.ClientSize.Width - 5);
                        }
                        else {
                            grid.Width = (grid.Parent.ClientSize.Width - 1);
                            if (isldvNodeInView) {
                                grid.Left = 0;
                            }
                        }
                        isResizing = false;
                    }
                }
                else {
                    if (!rowScrollBar.RequestedVisible | force) {
                        if (!force) {
                            isResizing = true;
                            if (IsEmbedded) {
                                grid.Width = (grid.Parent.ClientSize.Width - 5 - rowScrollBar.Width);
                                rowScrollBar.Height = (grid.Parent.ClientSize.Height - 5);
                            }
                            else {
                                grid.Width = (grid.Parent.ClientSize.Width - rowScrollBar.Width);
                                if (isldvNodeInView) {
                                    grid.Left = (rowScrollBar.Width);
                                    grid.Width -= 1;
                                }
                            }

                            isResizing = false;
                        }
                        rowScrollBar.RequestedVisible = true;
                    }
                }
            }

            rowScrollBar.Minimum = 0;
            rowScrollBar.SmallChange = 1;

            int iRowHeight = this.Grid.RowTemplate.Height;
            int iListViewHeight = this.GetVisibleHeight(this.Grid);
            int iNodesToDisplay = (iListViewHeight / iRowHeight);
            int iLargeChange = Math.Max(1, iNodesToDisplay - 1);

            rowScrollBar.LargeChange = iLargeChange;
            rowScrollBar.Maximum = scrollMax + iLargeChange - 1;
        }
        #endregion
        // End of random bits..




        #region Tag verification code
        /// <summary>
        /// Commits the opening tag edit
        /// </summary>
        public void RefreshTableView(bool clearNode = false) {
            if (Editor.Visible) {
                bool lWas = isCommittingEdit;
                isCommittingEdit = true;

                // Clear node, forcing Load() to pick up a previous node from the editbox
                if (clearNode) {
                    if (Editor.Tag is XmlTreeNode) {
                        Editor.PlainText = (Editor.Tag as XmlTreeNode).Name;
                    }
                    Editor.Tag = null;
                }

                this.CommitEdit(true);
                isCommittingEdit = lWas;
            }
        }

        /// <summary>
        /// Commits the closing tag edit when the name has changed
        /// </summary>
        public void RefreshIfChanged(bool clearNode = false) {
            if (Editor.Visible) {
                XmlTreeNode xnCurrent = Editor.Tag as XmlTreeNode;
                if (xnCurrent != null && xnCurrent.Name != Editor.PlainText) {
                    bool lWas = isCommittingEdit;
                    this.isCommittingEdit = true;

                    // Clear node, forcing Load() to pick up a previous node from the editbox
                    if (clearNode) {
                        if (Editor.Tag is XmlTreeNode) {
                            Editor.PlainText = (Editor.Tag as XmlTreeNode).Name;
                        }
                        Editor.Tag = null;
                    }

                    this.CommitEdit(true);
                    isCommittingEdit = lWas;
                }
            }
        }


        private bool IsSearchFormVisible {
            get {
                MainForm mainForm = this.Context;
                if (mainForm != null && mainForm.recentFileList != null && mainForm.recentFileList.Visible)
                    return true;
                return false;
            }
        }

        private bool IsEditorUnavailable {
            get {
                MainForm mainForm = this.Context;
                if (mainForm == null || mainForm.recentFileList == null || mainForm.recentFileList.HasMatches)
                    return true;

                return false;
            }
        }


        public void NotifyNodeSelected(XmlTreeNode node) {
            MainForm mainForm = this.Context;
            if (mainForm != null) {
                SearchForm2 searchForm = mainForm.recentFileList;
                if (searchForm != null)
                    searchForm.UpdateResult(this, node);
            }
        }


        public void HideEditor() {
            MainForm mainForm = Context;
            if (mainForm != null && mainForm.recentFileList != null && mainForm.recentFileList.Visible) {
                mainForm.recentFileList.Hide();
            }
        }
        #endregion





        // ============================================
        // Gets XmlData from row and column
        // ============================================
        /// <summary>
        /// Gets the XmlData from a known row and column
        /// </summary>
        /// <param name="row">Row</param>
        /// <param name="column">Column</param>
        /// <returns></returns>
        public XmlTreeNode GetNodeAt(int row, int column) {
            if (selection == null)
                return null;

            return selection.GetNode(row, column);
        }




        /// <summary>
        /// Force focuses the grid. Useful as we loaded a file
        /// </summary>
        public void FocusEditor() {
            Grid.Focus();
        }

        public int Load(string filePath, LoadOptions position) {
            // Redirect to to a common function
            return LoadFile(filePath, null, position, 1);
        }

        public int Load(string filePath, LoadOptions position, int promptMode) {
            // Redirect to to a common function
            return LoadFile(filePath, null, position, promptMode);
        }

        public int Load(MemoryStream stream, bool asText) {
            // Redirect to to a common function
            return LoadFile(null, stream, (asText ? new LoadOptions(0, 0) : null), 1);
        }

        /// <summary>
        /// Loads a valid XML file, and if it's not an XML file attempts to load a plain text file into editbox
        /// </summary>
        /// <param name="filePath">Filepath</param>
        /// <returns></returns>
        private int LoadFile(string filePath, MemoryStream stream, LoadOptions position, int promptMode) {
            bool isLoadAfterWrite = false;
            bool mustResetIntelliSense = false;
            string sFileData = "";
            PreservingXmlDocument xmlDoc = new PreservingXmlDocument();
            bool fileExists = File.Exists(filePath);

            // Is filepath & file handle valid?
            if (!fileExists && stream == null) {
                if (promptMode != 0) {
                    UiHelper.ShowMessage(MessageType.Error, TableConstants.SecondDecodedText, "File not found", MessageBoxButtons.OK);
                }
                return 1;
            }

            // Is valid?
            if (fileExists) {
                Exception xExcept = UiHelper.CheckFileAccess(filePath);
                if (xExcept != null) {
                    if (promptMode != 0) {
                        UiHelper.ShowMessage(MessageType.Error, TableConstants.SecondDecodedText, xExcept.Message, MessageBoxButtons.OK);
                    }
                    return 1;
                }
            }



            // ============================================
            // Set up custom cursors for this load
            Cursor OldCursor = UiHelper.SetCursor(Cursors.WaitCursor);

            // ============================================
            // Default to UTF-8 when no encoding is set yet
            bool encodingDidChange = false;
            if (this.TextEncoding == null) {
                encodingDidChange = true;
                this.TextEncoding = new UTF8Encoding(false);
            }


            // First load..
            if (fileExists) {
                activeEncoding = UiHelper.DetectEncoding(filePath, out byteOrderMarkLength);
                if (activeEncoding != null) {
                    // We need the preamble as well
                    if (activeEncoding.GetPreamble() != null)
                        activeEncoding.GetPreamble().CopyTo(preambleBuffer, 0);

                    if (byteOrderMarkLength != 0 || TextEncoding.BodyName != activeEncoding.BodyName || encodingDidChange == false) {
                        TextEncoding = activeEncoding;
                    }
                }


                // Position requested or too big to load as XML?
                if (position != null || (new FileInfo(filePath)).Length >= 100000000) {
                    // If no position had been specified, default to top-left
                    if (position == null)
                        position = new LoadOptions(0, 0);

                    // Flag last browsed file
                    this.Options.AddRecentFile(filePath);


                    // Update other UI elements
                    IsModified = false;


                    if (!this.TryApplyText(filePath, position.Line, position.Column, 0)) {
                        UiHelper.SetCursor(OldCursor);
                        return 1;
                    }


                    // Attempt to load, for a visual cue
                    SelectTabByName("Text");
                    IsDirty = true;
                    IsJsonMode = false;
                    IsEditing = false;
                    if (!TabHost.Visible)
                        TabHost.Show();

                    // Restore cursor
                    UiHelper.SetCursor(OldCursor);
                    return 0;
                }
            } else {
                if (position != null && stream != null) {
                    // Update the TextEditor font if it hasn't been set
                    if (Buffer.HasLineBuffer == false)
                    {
                        if (UiHelper.FontsEqual(Buffer.Font, Scheme.EditorFont) == false)
                            Buffer.ApplyFont(Scheme.EditorFont);

                        Buffer.SetBackground(Scheme.BackgroundColor);
                        Buffer.SetForeground(Scheme.TextColor);
                    }

                    using (StreamReader b = new StreamReader(stream)) {
                        sFileData = b.ReadToEnd();
                        b.Close();
                    }

                    // Force UI update
                    Buffer.LoadWithEncoding(this.TextEncoding, ref sFileData);

                    // Attempt to load, for a visual cue
                    SelectTabByName("Text");
                    IsDirty = true;
                    IsJsonMode = false;
                    IsEditing = false;
                    if (!TabHost.Visible)
                        TabHost.Show();

                    // Restore cursor
                    UiHelper.SetCursor(OldCursor);
                    return 0;
                }
            }


            // ============================================
            // Refresh encoding
            Encoding newEncoding = null;
            CharDecoderFallback inv_byte_sequence = new CharDecoderFallback(this.TextEncoding.GetByteCount("A"), '?');
            newEncoding = Encoding.GetEncoding(
                this.TextEncoding.CodePage,
                EncoderFallback.ReplacementFallback,
                inv_byte_sequence
                );

            // File load..
            StreamReader lsrXmlFile = null;
            // ============================================
            // Load and parse XML



            try {
                xmlDoc.PreserveWhitespace = true;
                xmlDoc.XmlResolver = null;


                if (fileExists) {
                    using (lsrXmlFile = new StreamReader(filePath, newEncoding)) {
                        // Wrap it up in a try.. catch..
                        try {
                            sFileData = lsrXmlFile.ReadToEnd();
                            lsrXmlFile.Close();
                        }
                        catch (Exception ex3) {
                            UiHelper.SetCursor(OldCursor);
                            UiHelper.ShowMessage(MessageType.Error, TableConstants.SecondDecodedText, UiHelper.Decode(new byte[] { 101, 88, 67, 69, 80, 84, 73, 79, 78, 26, 0 }, 32) + ex3.Message, MessageBoxButtons.OK);
                            return 1;
                        }
                    }
                }
                else {
                    using (lsrXmlFile = new StreamReader(stream, newEncoding)) {
                        // Wrap it up in a try.. catch..
                        try {
                            sFileData = lsrXmlFile.ReadToEnd();
                            lsrXmlFile.Close();
                        }
                        catch (Exception ex3) {
                            UiHelper.SetCursor(OldCursor);

                            UiHelper.ShowMessage(MessageType.Error, TableConstants.SecondDecodedText, UiHelper.Decode(new byte[] { 12, 49, 42, 44, 57, 61, 32, 38, 39, 115, 105 }, 73) + ex3.Message, MessageBoxButtons.OK);
                            return 1;
                        }
                    }
                }


                // ====================================
                // Content that doesn't start with markup goes through the fragment parser
                IsEditing = false;
                int iXmlType = this.ClassifyContent(sFileData);
                if (iXmlType == 2 /*Binary*/ ) {
                    // Create our special class here
                    FragmentParser = new XmlJsonConverter(sFileData);

                    // Attempt to have the specialist class parse this document
                    FragmentParser.TryParse(Changes);
                    mustResetIntelliSense = true;
                }



                // ====================================
                // Load Binary
                if (mustResetIntelliSense && FragmentParser != null && !FragmentParser.HasError) {
                    // Flag last browsed file
                    if (fileExists) {
                        this.Options.AddRecentFile(filePath);
                        IsModified = false;
                        isLoadAfterWrite = true;
                    }

                    IsJsonMode = true;
                    xmlDoc = FragmentParser.Document;  // Take over the parsed document
                }




                // ====================================
                // Load XmlDocument
                else {
                    IsJsonMode = false;

                    if (fileExists) {
                        this.Options.AddRecentFile(filePath);
                        IsModified = false;
                        xmlDoc.LoadXml(sFileData);
                        isLoadAfterWrite = true;
                    }
                    else {
                        xmlDoc.LoadXml(sFileData);
                    }




                    // ====================================
                    // Reload directly when the decoder had to substitute characters
                    if (inv_byte_sequence.FallbackUsed == true) {

                        if (fileExists) {
                            isLoadAfterWrite = false;
                            xmlDoc.Load(filePath);
                            isLoadAfterWrite = true;
                        }
                        else {
                            xmlDoc.Load(new MemoryStream(stream.ToArray()));
                        }
                    }
                    // ====================================



                    // Load Namespaces..
                    Changes.LoadDocumentEntities(xmlDoc);
                    // ====================================



                    // Reload if entities had to be protected
                    if (Changes.TryProtectEntities(ref sFileData)) {
                        xmlDoc.RemoveAll();
                        xmlDoc.LoadXml(sFileData);
                    }
                }



                // Release the stream reader
                if (!fileExists)
                    lsrXmlFile.Dispose();
            }
            catch (XmlException ex) {
                int ErrLine = ex.LineNumber - 1;
                int ErrColumn = ex.LinePosition - 1;
                string sErrorMessage = ex.Message;
                if (ErrLine < 0)
                    ErrLine = 0;
                if (ErrColumn < 0)
                    ErrColumn = 0;


                // Binary load?
                if (mustResetIntelliSense && FragmentParser != null && FragmentParser.HasError) {
                    if (ErrLine < FragmentParser.errorLine || (ErrLine == FragmentParser.errorLine && ErrColumn < FragmentParser.errorColumn)) {
                        ErrLine = FragmentParser.errorLine;
                        ErrColumn = FragmentParser.errorColumn;
                        sErrorMessage = FragmentParser.ErrorMessage;
                    }
                }




                if (activeEncoding == null) {
                    this.TextEncoding = Encoding.ASCII;
                    if (xmlDoc != null && xmlDoc.FirstChild != null && xmlDoc.FirstChild.NodeType == XmlNodeType.XmlDeclaration) {
                        // Grab & set the current file encoding
                        XmlDeclaration xmlDeclr = (XmlDeclaration)(xmlDoc.FirstChild);
                        this.TextEncoding = this.GetEncodingByName(xmlDeclr.Encoding);
                        if (this.TextEncoding == null)
                            this.TextEncoding = Encoding.ASCII;
                    }
                }

                // If we loaded as a file, prompt whether we want to simply load the text anyways...
                bool towardsRawText = false;
                if (File.Exists(filePath)) {
                    if (!this.TryApplyText(filePath, ErrLine, ErrColumn, 1)) {
                        UiHelper.SetCursor(OldCursor);
                        return 1;
                    }

                    try {
                        if (ErrLine < 100 && promptMode != 2) {
                            // Load existing data...
                            string sSubject = "";
                            this.Buffer.ReadTextRange(ref sSubject, 0, 0, ErrLine, ErrColumn);

                            // Nothing but whitespace before the error...
                            if (sSubject.TrimStart().Length == 0) {
                                towardsRawText = true;

                                // Update UI...
                                Buffer.SelectPosition(0, 0, true);
                                Buffer.SetCaretSelection(0, 0, 0);
                                Buffer.ClearSelection();
                            }
                        }
                    }
                    catch {
                    }
                }
                else {
                    // Update the TextEditor font if it hasn't been set
                    if (Buffer.HasLineBuffer == false)
                    {
                        if (UiHelper.FontsEqual(Buffer.Font, Scheme.EditorFont) == false)
                            Buffer.ApplyFont(Scheme.EditorFont);

                        Buffer.SetBackground(Scheme.BackgroundColor);
                        Buffer.SetForeground(Scheme.TextColor);

                        // Force UI update
                        Buffer.LoadWithEncoding(this.TextEncoding, ref sFileData);
                        towardsRawText = true;
                    }
                    else {
                        this.TryApplyText("", ErrLine, ErrColumn, 1);
                    }
                }




                // Attempt to load, for a visual cue
                SelectTabByName("Text");

                IsDirty = true;

                // Make sure the tab host is visible so the user sees the raw contents
                if (!TabHost.Visible)
                    TabHost.Show();

                // Restore cursor
                UiHelper.SetCursor(OldCursor);


                if (towardsRawText == false && promptMode != 0)
                    UiHelper.ShowMessage(MessageType.Error, TableConstants.SecondDecodedText, sErrorMessage, MessageBoxButtons.OK);
                return 0;
            }



            IsEditing = UiHelper.IsEditableRoot(xmlDoc.DocumentElement.Name, xmlDoc.DocumentElement);


            // Grab & set the current file encoding
            if (activeEncoding == null) {
                if (xmlDoc.FirstChild.NodeType == XmlNodeType.XmlDeclaration) {
                    // Check what exactly we have here to begin with...
                    XmlDeclaration xmlDeclr = (XmlDeclaration)xmlDoc.FirstChild;
                    Encoding testEncoding = this.GetEncodingByName(xmlDeclr.Encoding);
                    if (testEncoding != null)
                        this.TextEncoding = testEncoding;
                }
            }


            SelectTabByName("Table");
            if (!TabHost.Visible)
                TabHost.Show();



            // Create our top-level XmlData node
            rootNode = new XmlTreeNode(0, xmlDoc, null, Changes);


            // Disable UI update...
            Grid.Hide();


            // ====================================
            // Thread that parses reserved&bad chars in the string
            Thread lCorrectData = new Thread(() => { Changes.LoadCodePoints(ref sFileData); });


            // Read anything else..
            if ((isLoadAfterWrite || Changes.elementCount < 0) && !IsJsonMode) {
                lCorrectData.Start();
            }
            // ====================================



            // Build the node tree from the XmlDocument...
            this.BuildNodeTree(this.rootNode, xmlDoc, null, Changes, false, false);
            this.ReplaceRootNode(this.rootNode, false);




            // Collapse after load
            if (Options.CollapseAfterLoad) {
                this.ExpandSubtree(rootNode);
                rootNode.IsCollapsed = false;     // Don't show root node

                foreach (XmlTreeNode _XmlData in rootNode.ChildrenOrEmpty) {
                    if (_XmlData.XmlNode == xmlDoc.DocumentElement) {
                        _XmlData.IsCollapsed = false;
                    }
                }
            }



            // Update UI
            UiHelper.BeginUpdate(Grid);
            RebuildGrid(true, false);
            ShowCell(true);



            // ============================================
            // Attempt to restore the last used cell
            bool isFileLoaded = false;
            if (isLoadAfterWrite) {
                if (Options.RememberLastCell) // Attempting to load with last-used settings..
                {
                    string sCheckFile = Options.GetRecentFileXPath(filePath);

                    if (sCheckFile.Length > 0) {
                        isFileLoaded = (CountMatches(sCheckFile, false) != 0);
                    }
                }
                if (isFileLoaded == false && Options.JumpAnyLastCell) // Attempting to load with any recent settings..
                {
                    string sCheckFile = Options.GetRecentFileXPath(filePath);

                    if (sCheckFile.Length == 0) {
                        int iFileLen = Options.RecentFileList.Count;
                        for (int i = 0; i < iFileLen; i++) {
                            sCheckFile = Options.RecentXPathList[i];

                            // Attempt to load
                            isFileLoaded = (CountMatches(sCheckFile, true) != 0);
                            if (isFileLoaded)
                                break;
                        }
                    }
                }
            }


            // No, default configuration?
            if (!isFileLoaded || selection.CurrentRow < 0) {
                // Grab root column information..
                XmlTreeNode xCell = selection.GetNode(0, 0);

                // Restore a default configuration on reload
                if (xCell != null) {
                    selection.SetRange(0, 0, xCell.RowSpan, xCell.ColumnSpan);
                    selection.SetCursor(0, 0, xCell.RowSpan, xCell.ColumnSpan);
                }

                if (isLoadAfterWrite) {
                    this.RefreshAllColumns(true);
                }
                else {
                    FitColumnToContent(Grid.ColumnCount - 1);
                }
            }
            else {
                RefreshAllColumns(true);
            }





            // ============================================
            // Check for auto-size-all... and force
            if (Scheme.AutoSizeColumns) {
                this.RebuildGrid(false, false);
                ShowCell(true);
            }


            // Forcefully update the format, as we loaded a new XML file
            UiHelper.EndUpdate(Grid);

            // Wait for embedded thread to finish
            while (lCorrectData.IsAlive)
                Thread.Sleep(10 /*.01 seconds*/ );

            // Restore cursor
            UiHelper.SetCursor(OldCursor);
            // ============================================
            return -1;
        }





        /// <summary>
        /// Parses the raw text and detects whether it starts with markup
        /// </summary>
        private int ClassifyContent(string text) {
            int arrTemp = text.Length;
            char first = ' ';

            // Loop through the document to find the first non-whitespace character
            for (int i = 0; i < arrTemp; i++) {
                if (char.IsWhiteSpace(text, i) == false) {
                    first = text[i];
                    break;
                }
            }

            // Check what it is...
            if (first != '<') {
                return 2;		// binary
            }

            return 1;
        }






        #region Update RAW-XML from XmlDocument edits
        /// <summary>
        /// Sends raw XML data from an XmlDocument to the editbox
        /// </summary>
        /// <summary>
        /// The encoding named in an XML declaration, or null when the name is empty or not known.
        /// </summary>
        private Encoding GetEncodingByName(string name) {
            if (string.IsNullOrEmpty(name))
                return null;
            try {
                return Encoding.GetEncoding(name);
            }
            catch (ArgumentException) {
                return null;
            }
        }

        public void Save(XmlDocument document, ref string text) {
            // Wrap it up and off we go..
            Exception error;
            Save(document, out error, ref text);
        }


        /// <summary>
        /// Sends raw XML data from an XmlDocument to the editbox
        /// </summary>
        public void Save(XmlDocument document, out Exception error, ref string text) {
            error = null;

            // Update the column values
            bool Changed = ValidateNodes(this.rootNode);
            if (Changed)
                this.Grid.Invalidate();


            // Attempt to retrieve "corrected" InnerXml
            try {
                text = document.InnerXml;
            }
            catch (Exception tempCI29) {
                error = tempCI29;
                text = "";
            }


            // Do some UI cleanup
            this.RestoreValue(ref text, this.Scheme);
            RestoreNodeValues(this.rootNode.XmlNode, this.Scheme, true);


            // Done!
            this.attributesChanged = false;
            this.isSerializing = false;
        }






        /// <summary>
        /// Serializes the current document, optionally as a cleaned copy without the document type declaration.
        /// </summary>
        public void SaveStripped(out Exception error, ref string text, bool strip) {
            pendingNames.Clear();

            error = null;

            // Update the column values
            this.ValidateNodes(this.rootNode, true, strip);

            XmlNode xData = this.Document;

            // Mash/clean this up if requested...
            if (strip) {
                xData = UiHelper.CopyNode(this.Document);

                XmlDocument xDoc = xData as XmlDocument;

                XmlNode xNode = xDoc.DocumentType;
                if (xNode != null) {
                    XmlNode xPrevSibling = xNode.PreviousSibling;
                    if (UiHelper.IsWhitespaceNode(xPrevSibling) && UiHelper.IsWhitespaceNode(xNode.NextSibling))
                        xDoc.RemoveChild(xPrevSibling);

                    xDoc.RemoveChild(xDoc.DocumentType);
                }

                // Adjust namespaces
                if (pendingNames.Count > 0) {
                    XmlTreeNode _lXmlData = this.rootNode.AppendNodeCopyWithText(xData);
                    this.ApplyPendingNamespaces(_lXmlData, xDoc, this.pendingNames);
                }
            }


            // Attempt to retrieve "corrected" InnerXml
            try {
                text = xData.InnerXml;
            }
            catch (Exception tempCI29) {
                error = tempCI29;
                text = "";
            }


            // Do some UI cleanup
            this.RestoreValue(ref text, this.Scheme, true);
        }


        /// <summary>
        /// Writes the values of node and of every node below it into their XML nodes, so the XML
        /// can be read out. Returns true when any XML node changed.
        /// </summary>
        internal bool ValidateNodes(XmlTreeNode node) {
            return ValidateNodes(node, false, false);
        }

        /// <summary>
        /// With modifiedOnly only edited nodes are written and the XML gets none of the
        /// placeholders that keep empty elements and line breaks in attribute values in their
        /// written form; the XML then needs no RestoreNodeValues afterwards. With collectEntities
        /// the names of the document's entities that the values refer to are gathered in
        /// pendingNames.
        /// </summary>
        internal bool ValidateNodes(XmlTreeNode node, bool modifiedOnly, bool collectEntities) {
            if (node == null)
                return false;

            bool changedEntities, addedPlaceholder;
            bool changed = node.UpdateXmlNode(this.Scheme, this.Changes, this.namespaceManager, modifiedOnly, out changedEntities, out addedPlaceholder);
            this.attributesChanged |= addedPlaceholder;
            if (collectEntities && node.IsTextNode && node.Name.IndexOf('&') >= 0) {
                foreach (string entityName in this.Changes.documentEntityNames) {
                    if (!pendingNames.Contains(entityName) && node.Name.Contains("&" + entityName))
                        pendingNames.Add(entityName);
                }
            }

            foreach (XmlTreeNode child in node.ChildrenOrEmpty) {
                changed |= ValidateNodes(child, modifiedOnly, collectEntities);
            }
            return changed | changedEntities;
        }

        /// <summary>
        /// Writes the edited nodes of node's subtree into the XML after the tree was changed.
        /// </summary>
        internal void ApplyNodeChanges(XmlTreeNode node) {
            ValidateNodes(node, true, false);
        }

        /// <summary>
        /// Takes out of text, read from XML that ValidateNodes prepared, what was put there only
        /// for writing: the placeholder attribute of empty elements, and the marker characters of
        /// line breaks in attribute values, which become character references. Protected entity
        /// references are turned back into references unless keepEntities is set; then they stay
        /// escaped, so the text can be read without the document type that declares them.
        /// </summary>
        public void RestoreValue(ref string text, EditorSettings settings, bool keepEntities = false) {
            if (string.IsNullOrEmpty(text))
                return;

            text = text.Replace(" " + TableConstants.LookupTokenA + "=\"" + TableConstants.SegmentMarker2A + "\"", "");
            text = text.Replace(TableConstants.SegmentMarker6, "&#xA;");
            text = text.Replace(TableConstants.SegmentMarker5, "&#xD;");
            if (!keepEntities)
                this.Changes.RestoreEntities(ref text);
        }

        /// <summary>
        /// Undoes in the XML node what ValidateNodes added for writing: the placeholder attribute
        /// goes, and the marker characters in attribute values become line breaks again. With
        /// recursive the nodes below node are cleaned too.
        /// </summary>
        public void RestoreNodeValues(XmlNode node, EditorSettings settings, bool recursive) {
            if (node == null)
                return;

            XmlAttributeCollection attributes = node.Attributes;
            if (attributes != null) {
                XmlAttribute placeholder = attributes[TableConstants.LookupTokenA];
                if (placeholder != null && placeholder.Value == TableConstants.SegmentMarker2A)
                    attributes.Remove(placeholder);

                foreach (XmlAttribute attribute in attributes) {
                    string value = attribute.Value;
                    if (value.IndexOf(TableConstants.SegmentMarker6, StringComparison.Ordinal) >= 0 || value.IndexOf(TableConstants.SegmentMarker5, StringComparison.Ordinal) >= 0)
                        attribute.Value = value.Replace(TableConstants.SegmentMarker6, "\n").Replace(TableConstants.SegmentMarker5, "\r");
                }
            }

            if (recursive) {
                foreach (XmlNode child in node.ChildNodes) {
                    RestoreNodeValues(child, settings, true);
                }
            }
        }

        /// <summary>
        /// A copy written without its document type no longer declares the document's entities,
        /// so the listed entity names lose their protection in the copy's values: their
        /// references are then written as plain text.
        /// </summary>
        private void ApplyPendingNamespaces(XmlTreeNode node, XmlDocument document, List<string> entityNames) {
            XmlNode xmlNode = node.XmlNode;
            if (node.IsTextNode && xmlNode != null && node.NodeType != XmlNodeType.DocumentType) {
                if (node.IsAttribute) {
                    XmlAttribute attribute = xmlNode.Attributes != null && node.Parent != null ? xmlNode.Attributes[node.Parent.Name] : null;
                    if (attribute != null)
                        attribute.Value = RemoveEntityMarkers(attribute.Value, entityNames);
                }
                else if (xmlNode.Value != null) {
                    xmlNode.Value = RemoveEntityMarkers(xmlNode.Value, entityNames);
                }
            }

            foreach (XmlTreeNode child in node.ChildrenOrEmpty) {
                ApplyPendingNamespaces(child, document, entityNames);
            }
        }

        private string RemoveEntityMarkers(string value, List<string> entityNames) {
            foreach (string entityName in entityNames) {
                value = value.Replace("\uf000B" + entityName, entityName);
            }
            return value;
        }
        // ============================================
        // End of Update RAW-XML from XmlDocument edits
        // ============================================
        #endregion



    }
}
