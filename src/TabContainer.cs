using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// The file tabs of one side of a SplitEditorPanel. Each page holds the DocumentTabPage of one
    /// XmlGridEditor; a page's Tag keeps the source address of a document that has no file.
    /// </summary>
    public class TabContainer : TabControl
    {
        private SplitEditorPanel parentPanel;
        private bool showPaths;
        private bool showBusyIcons;
        private bool suppressLayout;

        public TabContainer(SplitEditorPanel panel)
        {
            parentPanel = panel;
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Margin = new Padding(0);
            AllowDrop = true;
            DragEnter += HandleDragEnter;
            DragDrop += HandleDragDrop;
        }

        /// <summary>
        /// The panel this side belongs to.
        /// </summary>
        public SplitEditorPanel ParentPanel
        {
            get
            {
                return parentPanel;
            }
        }

        /// <summary>
        /// Set on the left side while both sides are shown.
        /// </summary>
        public bool IsPrimary { get; set; }

        /// <summary>
        /// The panel clears this while it moves pages between its sides; the selection changes the
        /// moves cause then leave the comparison alone, as the panel redoes it afterwards.
        /// </summary>
        public bool SuppressLayout
        {
            set
            {
                suppressLayout = value;
            }
        }

        /// <summary>
        /// Tab titles show the whole path instead of the file name.
        /// </summary>
        public bool ShowPaths
        {
            get
            {
                return showPaths;
            }
            set
            {
                showPaths = value;
                RefreshTabs();
            }
        }

        /// <summary>
        /// Pointing at a tab shows its path.
        /// </summary>
        public bool ShowTooltips
        {
            get
            {
                return ShowToolTips;
            }
            set
            {
                ShowToolTips = value;
            }
        }

        /// <summary>
        /// While a script runs, the tabs show the wait cursor.
        /// </summary>
        public bool ShowBusyIcons
        {
            get
            {
                return showBusyIcons;
            }
            set
            {
                showBusyIcons = value;
                Cursor = showBusyIcons ? Cursors.WaitCursor : Cursors.Default;
            }
        }

        public void SetTabFlags(bool first, bool second)
        {
            ShowPaths = first;
            ShowTooltips = second;
        }

        /// <summary>
        /// The editor of the selected tab, or null.
        /// </summary>
        public XmlGridEditor ActiveEditor
        {
            get
            {
                return GetEditorForPage(SelectedTab);
            }
        }

        public XmlGridEditor GetEditorForPage(TabPage page)
        {
            return parentPanel.GetEditorForPage(page);
        }

        /// <summary>
        /// The Text or Table page shown by the editor of the selected tab, or null.
        /// </summary>
        public TabPage GetSelectedPage()
        {
            XmlGridEditor editor = ActiveEditor;
            if (editor != null)
            {
                return editor.TabHost.SelectedTab;
            }
            return null;
        }

        /// <summary>
        /// Fits the editor of a page that came to this side: on the right side of an open split the
        /// scroll bars move to the inner edge.
        /// </summary>
        public void AttachPage(TabPage page)
        {
            XmlGridEditor editor = GetEditorForPage(page);
            if (editor != null)
            {
                bool inner = this == parentPanel.RightTabs && parentPanel.IsSplit;
                editor.AdjustScrollBarPosition(inner);
                if (editor.Buffer != null)
                {
                    editor.Buffer.AdjustScrollBarPosition(inner);
                }
            }
        }

        /// <summary>
        /// Sets every tab title from its document, with " *" for unsaved changes.
        /// </summary>
        public void RefreshTabs()
        {
            foreach (TabPage page in TabPages)
            {
                XmlGridEditor editor = GetEditorForPage(page);
                if (editor != null)
                {
                    string title = showPaths ? editor.DocumentText : UiHelper.GetFileName(editor.DocumentText);
                    page.Text = editor.IsModified ? title + " *" : title;
                }
            }
        }

        /// <summary>
        /// The tab of the document named name, ignoring case. A non-empty path must also match the
        /// source address the tab was opened from.
        /// </summary>
        public TabPage FindTab(string name, string path)
        {
            foreach (TabPage page in TabPages)
            {
                XmlGridEditor editor = GetEditorForPage(page);
                if (editor != null && string.Equals(editor.DocumentText, name, StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(path) || string.Equals(page.Tag as string, path, StringComparison.OrdinalIgnoreCase))
                    {
                        return page;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Files of the documents shown as text, the scripts.
        /// </summary>
        public List<string> GetFileNames()
        {
            return GetDocumentFiles(true);
        }

        /// <summary>
        /// Files of the documents shown as a table.
        /// </summary>
        public List<string> GetFilePaths()
        {
            return GetDocumentFiles(false);
        }

        private List<string> GetDocumentFiles(bool asText)
        {
            List<string> files = new List<string>();
            foreach (TabPage page in TabPages)
            {
                XmlGridEditor editor = GetEditorForPage(page);
                if (editor != null && editor.IsTextView == asText && File.Exists(editor.DocumentText))
                {
                    files.Add(editor.DocumentText);
                }
            }
            return files;
        }

        /// <summary>
        /// Opens a file in a new tab. position, when given, opens it as text at that place;
        /// promptMode 0 loads without messages. Returns null when the file cannot be loaded.
        /// </summary>
        public XmlGridEditor Load(string fileName, LoadOptions position, int promptMode)
        {
            TabPage page = AddDocumentPage(UiHelper.GetFileName(fileName), fileName, "");
            XmlGridEditor editor = GetEditorForPage(page);
            if (editor.Load(fileName, position, promptMode) == 1)
            {
                RemoveDocumentPage(page, editor);
                return null;
            }
            editor.UpdateFilePath(fileName);
            return editor;
        }

        /// <summary>
        /// Opens the content of stream, in the given encoding, in a new tab titled name.
        /// </summary>
        public XmlGridEditor Load(MemoryStream stream, Encoding encoding, string name, bool asText)
        {
            return OpenStream(stream, encoding, name, "", asText);
        }

        /// <summary>
        /// Like Load, for a document read from sourceUri; FindTab finds it by that address.
        /// </summary>
        public XmlGridEditor OpenStream(MemoryStream stream, Encoding encoding, string name, string sourceUri, bool asText)
        {
            TabPage page = AddDocumentPage(name, string.IsNullOrEmpty(sourceUri) ? name : sourceUri, sourceUri);
            XmlGridEditor editor = GetEditorForPage(page);
            editor.TextEncoding = encoding;
            if (editor.Load(stream, asText) == 1)
            {
                RemoveDocumentPage(page, editor);
                return null;
            }
            editor.DocumentText = name;
            return editor;
        }

        /// <summary>
        /// The stream starts with the preamble of the encoding; the text after it is read.
        /// </summary>
        public XmlGridEditor OpenStream(MemoryStream stream, Encoding encoding, byte[] preamble, int preambleLength, string name, string sourceUri, bool asText)
        {
            stream.Position = preambleLength;
            return OpenStream(stream, encoding, name, sourceUri, asText);
        }

        private TabPage AddDocumentPage(string title, string toolTip, string sourceUri)
        {
            MainForm form = parentPanel.Owner;
            TabPage page = new TabPage(title);
            page.ToolTipText = toolTip;
            page.Tag = sourceUri;
            page.UseVisualStyleBackColor = true;
            TabPages.Add(page);
            // The page gets its window before the editor's, so the editor's windows are made as its
            // children (Mono does not move them there later).
            _ = page.Handle;
            XmlGridEditor editor = new XmlGridEditor(form, parentPanel, form.DocumentSettingsValue, parentPanel.Style, form.SchemaEntries, form.DpiX, form.ConfigStore);
            Size size = page.ClientSize;
            editor.InitializeControls(page.Controls, 0, 0, size.Height, size.Width, false, this == parentPanel.RightTabs);
            SelectedTab = page;
            return page;
        }

        private void RemoveDocumentPage(TabPage page, XmlGridEditor editor)
        {
            TabPages.Remove(page);
            page.Dispose();
            editor.Dispose();
        }

        /// <summary>
        /// Files dragged onto the main window's tabs or editors are accepted as a copy.
        /// </summary>
        public void HandleDragEnter(object sender, DragEventArgs e)
        {
            if (parentPanel == parentPanel.Owner.MainPanel && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Dropped files open on this side.
        /// </summary>
        public void HandleDragDrop(object sender, DragEventArgs e)
        {
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null && parentPanel == parentPanel.Owner.MainPanel)
            {
                parentPanel.ActiveTabs = this;
                parentPanel.Owner.OpenFilesFromList(files);
            }
        }

        /// <summary>
        /// The side whose tab is chosen becomes the active one, and an open split compares the new
        /// pair.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            parentPanel.ActiveTabs = this;
            if (suppressLayout && parentPanel.IsSplit)
            {
                parentPanel.RefreshComparison();
                parentPanel.LeftPane.Refresh();
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            parentPanel.ActiveTabs = this;
        }

        /// <summary>
        /// A right click on a tab of the main window selects it and opens the tab menu.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            int index = GetTabIndexAt(e.Location);
            MainForm form = parentPanel.Owner;
            if (e.Button == MouseButtons.Right && index >= 0 && parentPanel == form.MainPanel)
            {
                SelectedIndex = index;
                parentPanel.ActiveTabs = this;
                // Moving a tab to the other side is offered only while both sides are shown.
                form.ToggleCompactMenuItem.Visible = parentPanel.IsSplit;
                form.ToggleCompactSeparator.Visible = parentPanel.IsSplit;
                form.EditorContextMenu.Show(this, e.Location);
            }
        }

        /// <summary>
        /// A double click on a tab moves it to the other side of an open split.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button == MouseButtons.Left && parentPanel.IsSplit && GetTabIndexAt(e.Location) >= 0)
            {
                parentPanel.MoveTab(SelectedTab);
            }
        }

        private int GetTabIndexAt(Point location)
        {
            for (int index = 0; index < TabCount; index++)
            {
                if (GetTabRect(index).Contains(location))
                {
                    return index;
                }
            }
            return -1;
        }
    }
}
