/*
 * Exposes the grid editor's state to its host form, its split panel and any nested editors, and
 * builds the editor's child controls. Context, IsJsonMode, IsEditing and IsLocked follow the
 * ownerDocument chain to the outermost editor, so nested editors read the root's form and flags.
 * Setting IsModified re-assigns DocumentText, whose setter refreshes the modified marker either on
 * the split panel's tab captions or on the grid parent's caption. RowOffset clamps its value and
 * keeps rowScrollBar in step with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
namespace XmlEditor {
    public partial class XmlGridEditor : System.IDisposable {
        internal bool IsClosing { get {return isClosing;}}
        internal bool IsLoaded { get {return isLoaded;}}
        /// <summary>
        /// Returns the top of Context's ForwardStack when that stack is non-empty. Otherwise it
        /// returns this editor's own hostControl, which is null for an embedded editor.
        /// </summary>
        public System.Windows.Forms.Form ActiveForm { get { return Context.ForwardStack.Count > 0 ? Context.ForwardStack.Peek() : hostControl; } }
        /// <summary>
        /// Walks ownerDocument up to the outermost editor and returns that editor's hostControl, so
        /// nested editors share one main form.
        /// </summary>
        public MainForm Context { get {if (ownerDocument != null) {XmlGridEditor root = ownerDocument; while (root.ownerDocument != null) { root = root.ownerDocument;}return root.hostControl;} return hostControl;}}
        public XmlGridEditor OwnerEditor { get { return ownerDocument; }}
        public MainForm HostForm { get {return hostControl;}}
        public SplitEditorPanel SplitPanel { get {return compareView;}}
        internal AppContext ConfigStore { get {return fontStyler;}}
        /// <summary>
        /// An embedded editor always reports the table view and never the text view.
        /// </summary>
        public bool IsTableView { get{return IsEmbedded ? true : TabHost.IsTableSelected;} }
        public bool IsTextView { get{return IsEmbedded ? false : TabHost.IsTextSelected;} }
        /// <summary>
        /// CanUndo and CanRedo are both false while the in-cell Editor is visible, because
        /// HasSelection reports that visibility.
        /// </summary>
        public bool CanUndo { get{return Host.CanUndo && Scheme.SaveEnabled && Scheme.AllowEditing && !HasSelection;} }
        public bool CanRedo { get { return Host.CanRedo && Scheme.PrintEnabled && Scheme.AllowEditing && !HasSelection;}}
        /// <summary>
        /// A null thread counts as not running. A thread in any state other than Unstarted or
        /// Stopped counts as running, including while it sleeps or waits.
        /// </summary>
        public bool IsWorkerRunning { get { return workerThread != null ? (workerThread.ThreadState & (System.Threading.ThreadState.Unstarted | System.Threading.ThreadState.Stopped)) == 0 : false;}}
        /// <summary>
        /// Sets Model.CancelRequested and then polls every 5 ms, so the caller blocks until the
        /// worker thread reaches Stopped.
        /// </summary>
        public void StopWorker() {if (IsWorkerRunning) {Model.CancelRequested = true; while (IsWorkerRunning) {System.Threading.Thread.Sleep(5);}}}
        public XmlJsonConverter ChildInfo { get {return FragmentParser;}}
        /// <summary>
        /// The setter stores only this editor's flag. It also retitles a tab keyed "Table" to
        /// "Table:Json" when the flag is true and back to "Table" when it is false.
        /// </summary>
        public bool IsJsonMode { get {XmlGridEditor s = this;while (s.ownerDocument != null) { s = s.ownerDocument;} return s.jsonMode;} set {jsonMode = value; if (TabHost.TabPages.ContainsKey("Table")) {if (value) { TabHost.TabPages["Table"].Text = "Table:Json";} else { TabHost.TabPages["Table"].Text = "Table";}}}}
        /// <summary>
        /// Reads the root editor's flag but writes the local one, just like IsJsonMode.
        /// </summary>
        public bool IsEditing { get {XmlGridEditor s = this;while (s.ownerDocument != null) { s = s.ownerDocument;} return s.editing;} set {editing = value;}}
        public bool IsLocked { get {XmlGridEditor s = this;while (s.ownerDocument != null) { s = s.ownerDocument;} return s.locked;} set {locked = value;}}
        public bool IsBottomPanelOpen { get { return SplitPanel != null ? SplitPanel.IsBottomPanelOpen : false;} }
        public bool HasSelectionBorders { get { return selectionBorders; } set { selectionBorders = value;}}
        public bool IsAutoCompleteShown {get {return AutoComplete.IsListShown;}}
        public AutoCompleteSource AutoComplete {get {return hostControl.autoCompleteSource;}}
        /// <summary>
        /// Requires a split view in which the editor at the other end, found through GetOtherEnd,
        /// uses the very same CellWriter instance as this one.
        /// </summary>
        public bool CanCompare {get {return IsSplit && CellWriter != null && CellWriter.GetOtherEnd(this).CellWriter == CellWriter;} }
        public bool IsSplit { get { return SplitPanel != null ? SplitPanel.IsSplit : false;} }
        public bool IsTableCompare { get { return SplitPanel != null ? SplitPanel.IsTableCompare : false;} }
        public bool IsTextCompare { get { return SplitPanel != null ? SplitPanel.IsTextCompare : false;} }
        public bool IsPanelCollapsed { get { return SplitPanel != null ? SplitPanel.IsCollapsed : false;} }
        /// <summary>
        /// True only when table display of elements is enabled, no refresh is in progress, the view
        /// is not split and the bottom panel is closed.
        /// </summary>
        public bool IsLocked2 { get{return Options.DisplayElementsAsTable && !isRefreshing && !IsSplit && !IsBottomPanelOpen; } }
        public string TableName { get{return tableName;} set{tableName = value;}}
        public string DocumentText {
            get {
                return documentText;
            }
            set {
                documentText = value;
                // With a split panel, both tab containers are scanned, with side 0 being the left
                // one. Each tab that contains this editor's TabHost sets navigation for its side
                // from IsModified and is retitled to GetFileName(documentText), with " *" appended
                // while modified.
                if (compareView != null)
                {
                    TabContainer[] containers = new TabContainer[]{compareView.LeftTabs, compareView.RightTabs};
                    for (int side = 0; side < 2; side++) {
                        TabContainer container = containers[side];
                        for (int index = 0, count = container.TabCount; index < count; index++)
                        {
                            System.Windows.Forms.TabPage tab = container.TabPages[index];
                            if (!tab.Controls.Contains(TabHost)) continue;
                            compareView.SetNavigationEnabled(side == 0, IsModified);
                            string title = UiHelper.GetFileName(documentText);
                            tab.Text = IsModified ? title + " *" : title;
                        }
                    }
                }
                else 
                {
                    // An embedded editor has no split panel, so the marker goes on the grid's parent
                    // caption instead. Any '*' already in the text counts as the marker being
                    // present.
                    string text = Grid.Parent.Text;
                    // For example, a caption "Sheet" becomes "Sheet *" when modified, and "Sheet
                    // *" goes back to "Sheet" when the editor is no longer modified.
                    if (IsModified)
                    {
                        if (!text.Contains('*'))
                        {
                            text = text + " *";
                            Grid.Parent.Text = text;
                        }
                    }
                    else
                    {
                        if (text.Contains('*'))
                        {
                            text = text.Replace(" *", "");
                            Grid.Parent.Text = text;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// This property is write-only. Drawing is suspended while the current cell changes and the
        /// grid scrolls back to row 0, so both steps repaint together.
        /// </summary>
        public System.Windows.Forms.DataGridViewCell CurrentCell {
            set {
                UiHelper.SuspendDrawing(Grid);
                Grid.CurrentCell = value;
                Grid.FirstDisplayedScrollingRowIndex = 0;
                UiHelper.ResumeDrawing(Grid);
            }
        }
        
        /// <summary>
        /// The setter clamps the value to the range 0..ColumnLimit. For example, with ColumnLimit
        /// 50, a value of 80 is stored as 50 and -3 is stored as 0.
        /// </summary>
        public int RowOffset {
            get {
                return rowOffset;
            }
            set {
                if (value < 0) value = 0;
                if (value > ColumnLimit) value = ColumnLimit;
                rowOffset = value;
                if (rowScrollBar != null) {
                    // Maximum is grown when needed so that assigning Value cannot fall outside the
                    // bar's range. Value is not written while isScrollSyncing is set.
                    if (value > rowScrollBar.Maximum) rowScrollBar.Maximum = value;
                    if (!isScrollSyncing) {
                        rowScrollBar.Value = value;
                    }
                }
                // While the in-cell Editor is shown, the grid repaints and OnGridScroll runs with
                // the scroll bar as its sender.
                if (Editor.Visible) {
                    Grid.Refresh(); OnGridScroll(rowScrollBar, null);
                }
            }
        }
        
        public int ColumnLimit {
            get { return columnLimit; } 
            set { columnLimit = value;}
        }
        
        public System.DateTime LastModified {
            get { return lastModified; } 
            set { lastModified = value;}
        }
        
        public bool HasUnsavedChanges {
            get { return unsavedChanges; } 
            set { unsavedChanges = value;}
        }
        
        public bool IsReadOnlyView {
            get {
                // Returns false whenever the root node carries an XmlNode. Otherwise the result
                // depends only on whether Buffer is empty.
                return rootNode != null && rootNode.XmlNode != null ? false : Buffer.IsEmpty;
            }
         }
        public bool IsTabSwitching {
            get { return tabSwitching; } 
            set { tabSwitching = value;}
        }
        public bool HasSelection {
            get { return Editor.Visible; }
        }
        public bool IsEmbedded {
            // An editor without a hostControl is treated as embedded, which changes how
            // IsTableView, IsTextView and DocumentText behave.
            get { return  hostControl == null ? true : false; }
        }
        public bool IsDirty { get { return dirty; } set { dirty = value; } }
        public bool IsModified {
            get { return modified; }
            // changed is true only on a real transition, such as false to true. dirty and
            // everModified only ever become true here and are never cleared in this setter.
            // Setting the flag outside a split also marks ChangeTracker and RootNode. On a
            // transition, DocumentText is assigned to itself so that its setter redraws the
            // marker.
            set {
                bool changed = false;
                if (value && !modified) changed = true;
                if (!value && modified) changed = true;
                modified = value; dirty |= value; everModified |= value;
                if (value && !IsSplit && ChangeTracker != null) { ChangeTracker.IsDirty = true; if (RootNode != null) RootNode.IsModified = true; }
                if (changed) DocumentText = DocumentText;
            }
        }
        public bool ShowGridLines { get { return isCommittingEdit; } set { isCommittingEdit = value;}}
        public bool IsGridFocused { get { return gridFocused; } set { gridFocused = value; }}
        /// <summary>
        /// Assigning null here also clears IsGridFocused.
        /// </summary>
        public XmlTreeNode CurrentCell2 { get { return currentNode; } set { currentNode = value; if (value == null) IsGridFocused = false;}}
        public GridModel Info { get {return selection;}}
        public XmlTreeNode RootNode { get {return rootNode;}}
/// <summary>
/// Creates every control first, and initializes Editor with this editor and Grid before any of its
/// properties are set. Grid's BeginInit/EndInit and TabHost's SuspendLayout/ResumeLayout bracket
/// the configuration. Editor starts hidden and takes its font from Scheme.EditorFont, so Scheme
/// must already be available when this runs. The tooltip texts and several captions are produced by
/// UiHelper.Decode from byte arrays paired with a key.
/// </summary>
private void InitializeComponent()
{
this.TabHost = new XmlEditor.DocumentTabPage();
this.Grid = new XmlEditor.EditorView(this);
this.rowScrollBar = new XmlEditor.BorderedVScrollBar();
this.PathTextBox = new System.Windows.Forms.TextBox();
this.HistoryBox = new System.Windows.Forms.ComboBox();
this.ExecuteButton = new XmlEditor.ActionButton();
this.CountLabel = new System.Windows.Forms.Label();
this.HeaderLabel = new System.Windows.Forms.Label();
this.NamespaceLabel = new System.Windows.Forms.Label();
this.ModeLabel = new System.Windows.Forms.Label();
this.Editor = new TextEditor.EditorBox();
this.Editor.IsEmbedded = true;
this.Editor.Initialize(this, this.Grid, 0, null);
    this.Editor.PlainText = "";
this.ValueBox = new System.Windows.Forms.Label();
this.SpanLabel = new System.Windows.Forms.Label();
this.Buffer = new TextEditor.EditorBox();
this.NamespaceBox = new System.Windows.Forms.ComboBox();
this.ModeBox = new System.Windows.Forms.ComboBox();
this.toolTip = new System.Windows.Forms.ToolTip();
this.pathContextMenu = new System.Windows.Forms.ContextMenuStrip();
this.searchMenuItem = new System.Windows.Forms.ToolStripMenuItem();
this.xmlnsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
((System.ComponentModel.ISupportInitialize)(this.Grid)).BeginInit();
this.TabHost.SuspendLayout();
// 
// Grid
// 
this.Grid.AllowUserToAddRows = false;
this.Grid.AllowUserToDeleteRows = false;
this.Grid.AllowUserToResizeColumns = false;
this.Grid.AllowUserToResizeRows = false;
this.Grid.AutoSize = false;
this.Grid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.None;
this.Grid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.None;
this.Grid.BackgroundColor = System.Drawing.SystemColors.Control;
this.Grid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
this.Grid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
this.Grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
this.Grid.Location = new System.Drawing.Point(12, 117);
this.Grid.Size = new System.Drawing.Size(847, 459);
this.Grid.Margin = new System.Windows.Forms.Padding(0);
this.Grid.Name = "IlllIIllIl";
this.Grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
this.Grid.ShowCellErrors = false;
this.Grid.ShowCellToolTips = false;
this.Grid.ShowRowErrors = false;
this.Grid.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
this.Grid.TabIndex = 4;
this.Grid.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnGridScroll);
this.Grid.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.OnCellMouseDown);
this.Grid.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.OnCellBeforeClick);
this.Grid.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.BeginEditOnClick);
this.Grid.MouseMove += new System.Windows.Forms.MouseEventHandler(this.HandleGridMouseMove);
this.Grid.RowPrePaint += new System.Windows.Forms.DataGridViewRowPrePaintEventHandler(this.OnRowPrePaint);
this.Grid.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.HandleCellContextClick);
this.Grid.CellMouseMove += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.OnCellMouseUp);
this.Grid.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.OnQueryContinueDrag);
this.Grid.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnterCell);
this.Grid.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
this.Grid.DragOver += new System.Windows.Forms.DragEventHandler(this.OnGridDragOver);
this.Grid.RowPostPaint += new System.Windows.Forms.DataGridViewRowPostPaintEventHandler(this.OnRowPostPaint);
this.Grid.MouseUp += new System.Windows.Forms.MouseEventHandler(this.HandleGridMouseUp);
this.Grid.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.OnCellPainting);
this.Grid.Paint += new System.Windows.Forms.PaintEventHandler(this.PaintOverlay);
this.Grid.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKeyDown);
this.Grid.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.OnColumnWidthChanged);
this.Grid.Resize += new System.EventHandler(this.OnGridSelectionChanged);
this.Grid.LostFocus += new System.EventHandler(this.OnLostFocus);
this.Grid.GotFocus += new System.EventHandler(this.OnGotFocus);
// 
// rowScrollBar
// 
this.rowScrollBar.Location = new System.Drawing.Point(0, 0);
this.rowScrollBar.Name = "llIIllIlIlII";
this.rowScrollBar.Size = new System.Drawing.Size(17, 10);
this.rowScrollBar.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
this.rowScrollBar.TabIndex = 5;
this.rowScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnGridScrolled);
// 
// toolTip
// 
toolTip.AutoPopDelay = 10000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 100;			
this.toolTip.SetToolTip(this.HeaderLabel, UiHelper.Decode(new byte[]{172, 145, 194, 150, 197, 149, 138, 150, 150, 140, 135, 137, 128, 197, 145, 138, 197, 128, 139, 145, 128, 151, 197, 132, 197, 148, 144, 128, 151, 156, 197, 131, 138, 151, 197, 145, 141, 128, 197, 189, 181, 132, 145, 141, 197, 132, 150, 197, 146, 128, 137, 137, 203}, 229));
this.toolTip.SetToolTip(this.CountLabel, UiHelper.Decode(new byte[]{16, 44, 33, 54, 33, 100, 37, 54, 33, 100, 41, 43, 54, 33, 100, 54, 33, 55, 49, 40, 48, 55, 100, 34, 43, 54, 100, 37, 42, 100, 28, 20, 37, 48, 44, 100, 55, 48, 54, 45, 42, 35, 106}, 68) + System.Environment.NewLine + UiHelper.Decode(new byte[]{235, 205, 219, 158, 223, 158, 205, 199, 208, 202, 223, 198, 158, 150, 230, 238, 223, 202, 214, 151, 229, 208, 227, 158, 202, 209, 158, 215, 208, 205, 206, 219, 221, 202, 158, 202, 214, 219, 158, 208, 147, 202, 214, 158, 204, 219, 205, 203, 210, 202, 144}, 190));
this.toolTip.SetToolTip(this.ExecuteButton, UiHelper.Decode(new byte[]{214, 253, 251, 242, 253, 240, 246, 247, 179, 203, 195, 242, 231, 251, 179, 228, 250, 253, 247, 252, 228}, 147));
// 
// HeaderLabel
// 
this.HeaderLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
this.HeaderLabel.AutoSize = true;
this.HeaderLabel.Location = new System.Drawing.Point(0, 0);
this.HeaderLabel.Name = "IIIIIlIIlIII";
this.HeaderLabel.Size = new System.Drawing.Size(40, 20);
this.HeaderLabel.TabIndex = 5;
this.HeaderLabel.Text = UiHelper.Decode(new byte[]{59, 51, 2, 23, 11, 89}, 99);
// 
// pathContextMenu
// 
this.pathContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                                                                  this.searchMenuItem,
                                                                                  this.xmlnsMenuItem});
this.pathContextMenu.Name = "lIIIIIIIIll";
this.pathContextMenu.Size = new System.Drawing.Size(252, 70);
this.pathContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.UpdateXmlnsMenuItem);
// 
// searchMenuItem
// 
this.searchMenuItem.Name = "llllIlIIlllI";
this.searchMenuItem.Size = new System.Drawing.Size(251, 22);
this.searchMenuItem.ShortcutKeyDisplayString = "Ctrl+P";
this.searchMenuItem.Text = UiHelper.Decode(new byte[]{132, 168, 183, 190, 231, 159, 151, 166, 179, 175}, 199);
this.searchMenuItem.Click += new System.EventHandler(this.OnSearchRequested);
// 
// xmlnsMenuItem
// 
this.xmlnsMenuItem.Name = "lIIlIIlIlIlI";
this.xmlnsMenuItem.Size = new System.Drawing.Size(251, 22);
this.xmlnsMenuItem.ShortcutKeyDisplayString = "Ctrl+Shift+P";
this.xmlnsMenuItem.Text = UiHelper.Decode(new byte[]{134, 170, 181, 188, 229, 157, 149, 164, 177, 173, 229, 178, 172, 177, 173, 170, 176, 177, 229, 231, 189, 168, 169, 171, 182, 255, 231, 229, 181, 183, 160, 163, 172, 189}, 197);
this.xmlnsMenuItem.Click += new System.EventHandler(this.OnNamespaceSearchRequested);
// 
// PathTextBox
// 
this.PathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
this.PathTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
this.PathTextBox.Location = new System.Drawing.Point(0, 0);
this.PathTextBox.Margin = new System.Windows.Forms.Padding(0);
this.PathTextBox.Multiline = false;
this.PathTextBox.Name = "IIllIlIllIlI";
this.PathTextBox.AutoSize = false;
this.PathTextBox.Size = new System.Drawing.Size(10, 10);
this.PathTextBox.TabIndex = 7;
this.PathTextBox.Tag = "";
this.PathTextBox.ContextMenuStrip = pathContextMenu;
this.PathTextBox.TextChanged += new System.EventHandler(this.OnPathTextChanged);
this.PathTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnPathKeyDown);
// 
// HistoryBox
// 
this.HistoryBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
this.HistoryBox.Location = new System.Drawing.Point(0, 0);
this.HistoryBox.Margin = new System.Windows.Forms.Padding(0);
this.HistoryBox.Name = "IllIIlllllll";
this.HistoryBox.Size = new System.Drawing.Size(10, 10);
this.HistoryBox.TabStop = false;
this.HistoryBox.TabIndex = 7;
this.HistoryBox.Tag = "";
this.HistoryBox.SelectedIndexChanged += new System.EventHandler(this.OnHistorySelected);
// 
// ExecuteButton
// 
this.ExecuteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
this.ExecuteButton.BackColor = System.Drawing.SystemColors.Window;
this.ExecuteButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
this.ExecuteButton.Location = new System.Drawing.Point(0, 0);
this.ExecuteButton.Margin = new System.Windows.Forms.Padding(0);
this.ExecuteButton.Name = "lIllllllllll";
this.ExecuteButton.Size = new System.Drawing.Size(20, 21);
this.ExecuteButton.TabIndex = 7;
this.ExecuteButton.Text = "+";
this.ExecuteButton.UseVisualStyleBackColor = false;
this.ExecuteButton.Click += new System.EventHandler(this.OnResetRequested);
// 
// CountLabel
// 
this.CountLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
this.CountLabel.AutoSize = true;
this.CountLabel.Location = new System.Drawing.Point(0, 0);
this.CountLabel.Name = "IlIlIlllIIlI";
this.CountLabel.TabIndex = 8;
this.CountLabel.Text = "";
// 
// NamespaceLabel
// 
this.NamespaceLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
this.NamespaceLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
this.NamespaceLabel.AutoSize = true;
this.NamespaceLabel.Location = new System.Drawing.Point(0, 0);
this.NamespaceLabel.Name = "IIlIlIIIlIII";
this.NamespaceLabel.Size = new System.Drawing.Size(50, 20);
this.NamespaceLabel.TabIndex = 8;
this.NamespaceLabel.Text = UiHelper.Decode(new byte[]{62, 14, 5, 8, 0, 12, 87}, 109);
// 
// ModeLabel
// 
this.ModeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
this.ModeLabel.AutoSize = true;
this.ModeLabel.Location = new System.Drawing.Point(0, 0);
this.ModeLabel.Name = "IIlIlIIIlIII";
this.ModeLabel.Size = new System.Drawing.Size(50, 20);
this.ModeLabel.TabIndex = 8;
this.ModeLabel.Text = UiHelper.Decode(new byte[]{201, 249, 242, 255, 247, 251, 160}, 154);

// 
// NamespaceBox
// 
this.NamespaceBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
this.NamespaceBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.NamespaceBox.FormattingEnabled = true;
this.NamespaceBox.Location = new System.Drawing.Point(0, 0);
this.NamespaceBox.Name = "lllllIIIIllI";
this.NamespaceBox.Size = new System.Drawing.Size(10, 10);
this.NamespaceBox.TabIndex = 8;
this.NamespaceBox.Tag = "";
this.NamespaceBox.SelectedIndexChanged += new System.EventHandler(this.SourceSelectionChanged);
// 
// ModeBox
// 
this.ModeBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
this.ModeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.ModeBox.FormattingEnabled = true;
this.ModeBox.Location = new System.Drawing.Point(0, 0);
this.ModeBox.Name = "lllllIIIIllI";
this.ModeBox.Size = new System.Drawing.Size(10, 10);
this.ModeBox.TabIndex = 8;
this.ModeBox.Tag = "";
this.ModeBox.SelectedIndexChanged += new System.EventHandler(this.TargetSelectionChanged);
// 
// Editor
// 
this.Editor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
this.Editor.BackColor = System.Drawing.Color.Azure;
this.Editor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
this.Editor.Location = new System.Drawing.Point(700, 12);
this.Editor.Margin = new System.Windows.Forms.Padding(0);
this.Editor.AcceptsTab = true;
this.Editor.Multiline = true;
this.Editor.HideSelection = false;
this.Editor.Name = "IlIIlIIlll";
this.Editor.Size = new System.Drawing.Size(92, 37);
this.Editor.TabIndex = 7;
this.Editor.Visible = false;
this.Editor.WordWrap = false;
this.Editor.EnableShortcuts = true;
this.Editor.EnableCompletion = true;
this.Editor.HighlightEnabled = true;
this.Editor.IsEmbedded = true;
this.Editor.ApplyFont(Scheme.EditorFont);
this.Editor.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnEditBoxKeyDown);
this.Editor.TextChanged += new System.EventHandler(this.OnEditBoxLeave);
this.Editor.Leave += new System.EventHandler(this.CloseEditor);
this.Editor.Enter += new System.EventHandler(this.OnGridScroll);
// 
// ValueBox
// 
this.ValueBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
this.ValueBox.AutoSize = false;
this.ValueBox.Location = new System.Drawing.Point(0, 0);
this.ValueBox.Name = "IIIlIlIlIlll";
this.ValueBox.Size = new System.Drawing.Size(10, 10);
this.ValueBox.TabIndex = 5;
this.ValueBox.Text = "";
// 
// SpanLabel
// 
this.SpanLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
this.SpanLabel.AutoSize = true;
this.SpanLabel.Location = new System.Drawing.Point(0, 0);
this.SpanLabel.Name = "llllllIIllll";
this.SpanLabel.Size = new System.Drawing.Size(40, 20);
this.SpanLabel.TabIndex = 5;
this.SpanLabel.Text = "";
// 
// TabHost
// 
this.TabHost.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
this.TabHost.Location = new System.Drawing.Point(0, 0);
this.TabHost.Margin = new System.Windows.Forms.Padding(0);
this.TabHost.Padding = new System.Drawing.Point(0, 0);
this.TabHost.Name = "IllIIIIIllI";
this.TabHost.SelectedIndex = 0;
this.TabHost.Size = new System.Drawing.Size(10, 10);
this.TabHost.Alignment = System.Windows.Forms.TabAlignment.Bottom;
this.TabHost.TabIndex = 12;
this.TabHost.SelectedIndexChanged += new System.EventHandler(this.OnActivated);
this.TabHost.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.OnTabSelecting);
((System.ComponentModel.ISupportInitialize)(this.Grid)).EndInit();
this.TabHost.ResumeLayout(false);
}
    }
}
