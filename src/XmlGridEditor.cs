/*
 * Sets up and tears down a grid-based XML editor. The constructor ties the editor to its host
 * form, compare panel, settings, diagram style, column definitions and font context. It then
 * creates its caches and helper objects, builds the controls and fills the settings boxes.
 * Teardown follows the standard dispose pattern: Dispose() and the finalizer both go through
 * Dispose(bool), and only the explicit Dispose() call reaches ReleaseResources. ReleaseResources
 * detaches the editor's event handlers, notifies the surrounding context, disposes the controls it
 * holds and then drops its references to helpers, caches and related objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using TextEditor;

namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Host form. When it is not null, its DpiX is used for Scheme in place of the
        /// constructor's dpiX argument.
        /// </summary>
        private MainForm hostControl;
        private SplitEditorPanel compareView;
        private AppContext fontStyler;
        internal DocumentTabPage TabHost;
        internal EditorView Grid;
        private int lastRowIndex;
        private int lastColumnIndex;
        /// <summary>
        /// The caller's column definitions. The constructor fills the settings boxes from them, and
        /// teardown only drops the reference without changing the list.
        /// </summary>
        private List<EditorSettings> columnDefinitions;
        public EditorSettings Scheme;
        public DiagramStyle CompareStyle;
        public RelationConnector CellWriter;
        public FlowState Analyzer;
        public AppSettings Options;
        public System.Text.Encoding TextEncoding;
        public System.Windows.Forms.TextBox PathTextBox;
        public System.Windows.Forms.ComboBox HistoryBox;
        public ActionButton ExecuteButton;
        public System.Windows.Forms.Label CountLabel;
        public System.Windows.Forms.ComboBox NamespaceBox;
        public System.Windows.Forms.ComboBox ModeBox;
        public EditorPanel Container;
        public XmlEntityProtector Changes;
        internal Indenter FormatSettings;
        /// <summary>
        /// Built by the field initializer with an empty string, so it already exists before the
        /// constructor body runs.
        /// </summary>
        internal XmlJsonConverter FragmentParser = new XmlJsonConverter("");
        private bool isLoaded;
        private bool modified;
        private bool locked;
        private bool dirty;
        private bool everModified;
        private bool jsonMode;
        private bool editing;
        private bool selectionBorders;
        private bool unsavedChanges;
        private bool tabSwitching;
        private bool gridFocused;
        private string tableName = "";
        private string documentText = "";
        private int rowOffset;
        private int columnLimit;
        private DateTime lastModified;
        private XmlTreeNode currentNode;
        /// <summary>
        /// Write lock id that SaveEditPosition took on this editor; -1 when none is held.
        /// </summary>
        private int savedPosition = -1;
        /// <summary>
        /// Cell style the grid is filled with; null keeps the grid's own default style.
        /// </summary>
        private DataGridViewCellStyle cellStyles;
        private MatrixOrderer indexTable;
        internal SchemaValidator Model;
        private List<string> pendingNames;
        private int pendingIndex = -1;
        /// <summary>
        /// Teardown calls StopWorker only when this thread and Model are both set.
        /// </summary>
        private System.Threading.Thread workerThread;
        internal TreeBuilder Builder;
        internal bool TrimWhitespace;
        private BorderedVScrollBar rowScrollBar;
        private System.Windows.Forms.Label HeaderLabel;
        private System.Windows.Forms.Label NamespaceLabel;
        private System.Windows.Forms.Label ModeLabel;
        internal EditorBox Editor;
        private System.Windows.Forms.Label ValueBox;
        public System.Windows.Forms.Label SpanLabel;
        public EditorBox Buffer;
        public UndoManager Host;
        private System.Text.Encoding activeEncoding;
        private int byteOrderMarkLength = 0;
        private byte[] preambleBuffer = new byte[8];
        private LargeArrayCache rowCache;
        private LargeArrayCache textCache;
        private LargeArrayCache nodeCache;
        private GridModel selection;
        private GridModel previousSelection = null;
        private Rectangle lastBounds = new Rectangle(0, 0, 0, 0);
        private TextLayout textLayout = null;
        private XmlTreeNode rootNode = null;
        private XmlTreeNode activeNode = null;
        private bool nodeDirty = false;
        private XmlNamespaceManager namespaceManager = null;
        private List<XmlTreeNode> declaredNodes = new List<XmlTreeNode>();
        private GridModel pendingModel;
        private List<int> selectedRows = new List<int>();
        private string pendingText = "";
        private string lastSearchText = "";
        /// <summary>
        /// Starts at the earliest value DateTime can hold, so any real click time compares as
        /// later.
        /// </summary>
        private DateTime lastClickTime = new DateTime(1, 1, 1);
        private bool isDragging = false;
        private bool isDropping = false;
        private bool isSearching = false;
        private bool isFiltering = false;
        private bool suppressTabEvents = false;
        private bool isCommittingEdit = false;
        private bool isPasting = false;
        private bool isMultiCell = false;
        private string lastPath = "";
        private int historyIndex = 0;
        private Keys lastKey = Keys.None;
        private bool isShiftHeld = false;
        private MergeOptions refreshHandler = new MergeOptions();
        private bool isSerializing = false;
        private bool attributesChanged = false;
        private XmlGridEditor ownerDocument = null;
        private XmlGridEditor ownerEditor = null;
        private XmlTreeNode ownerNode = null;
        private bool ResetScrollPending = false;
        private bool isUpdating = false;
        private bool isColumnResizeHit = false;
        private bool isCheckBoxHit = false;
        private bool isCellExpanding = false;
        private bool isCollapsing = false;
        private bool isNodeMoving = false;
        private bool hoverChanged = false;
        private bool isEditPending = false;
        private bool IsRangeSelecting = false;
        private bool applying = false;
        private bool isResizing = false;
        private bool isScrollSyncing = false;
        private bool isResizePending = false;
        private bool isResizeComplete = false;
        private bool isRefreshing = false;
        internal DragSession Drag = new DragSession();
        private int pendingRowHold = -1;
        private int resizeStartX;
        private int resizeStartWidth;
        private int anchorRow = -1;
        private int expanderRow = -1;
        public Line PreviousMatch = new Line(null);
        public Line CurrentMatch = new Line(null);
        public Line AnchorMatch = new Line(null);
        private XmlTreeNode dragNode;
        public NodeHasher ChangeTracker;
        private XmlTreeNode LastPaintedCell;
        private SummaryFlags PreviousTopBorder = new SummaryFlags(false);
        private SummaryFlags PreviousBottomBorder = new SummaryFlags(false);
        private ToolTip toolTip;
        private ContextMenuStrip pathContextMenu;
        private ToolStripMenuItem searchMenuItem;
        private ToolStripMenuItem xmlnsMenuItem;
        private XmlTreeNode hoverNode;
        private bool isClosing = false;
        /// <summary>
        /// Set by Dispose(bool) so that ReleaseResources runs at most once.
        /// </summary>
        private bool disposed = false;
        internal bool suppressRefresh = false;
        private Dictionary<XmlNode, XmlTreeNode> nodeMap = new Dictionary<XmlNode, XmlTreeNode>();
        /// <summary>
        /// Argument order matters to callers: the form comes first, and dpiX is only a fallback for
        /// when form is null.
        /// </summary>
        public XmlGridEditor(MainForm form, SplitEditorPanel panel, AppSettings settings, DiagramStyle style, List<EditorSettings> columns, float dpiX, AppContext fonts)
        {
            // The three caches are created first, each with this editor as its owner.
            // ReleaseResources drops them together.
            rowCache = new LargeArrayCache(this);
            textCache = new LargeArrayCache(this);
            nodeCache = new LargeArrayCache(this);
            hostControl = form;
            fontStyler = fonts;
            compareView = panel;
            // Picks the form's DpiX whenever a form is given. For example, with form null and dpiX
            // 96, the scheme is built at 96; with a form present, the dpiX argument is ignored.
            Scheme = new EditorSettings("", form != null ? form.DpiX : dpiX, fontStyler);
            Changes = new XmlEntityProtector(this);
            CompareStyle = style;
            indexTable = new MatrixOrderer();
            Model = new SchemaValidator(this);
            pendingNames = new System.Collections.Generic.List<string>();
            FormatSettings = new Indenter();
            Options = settings;
            columnDefinitions = columns;
            InitializeComponent();
            // The settings boxes are filled only after InitializeComponent has run, and from the
            // same list that columnDefinitions now holds.
            FillSettingsBoxes(columnDefinitions, 0);
            Host = new UndoManager();
            // Looks up a non-public instance property declared on Control. Its name comes from
            // UiHelper.Decode applied to the byte table and key, so the grid can be given a
            // setting that Control does not expose publicly.
            System.Reflection.PropertyInfo Prop = typeof(System.Windows.Forms.Control).GetProperty(UiHelper.Decode(new byte[] { 27, 48, 42, 61, 51, 58, 29, 42, 57, 57, 58, 45, 58, 59 }, 95), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // This sets the value to true on Grid alone. No other control is changed. When the
            // lookup finds no such property, the grid is used without it.
            if (Prop != null) Prop.SetValue(Grid, true, null);
            // RowOffset and ColumnLimit are set through their properties rather than the rowOffset
            // and columnLimit fields, so any work in those setters also runs at start-up.
            RowOffset = 0;
            ColumnLimit = 0;
            ChangeTracker = new NodeHasher(this);
            Builder = new TreeBuilder();
            // These fields already hold the same values from their declarations. Setting them
            // again leaves a new editor with no hovered node, no active node and no pending node
            // change.
            hoverNode = null;
            activeNode = null;
            nodeDirty = false;
        }

        /// <summary>
        /// Releases managed resources only when disposing is true and no earlier call has run. The
        /// finalizer passes false, so it never reaches ReleaseResources and only marks the editor
        /// disposed. Because disposed is set on every call, a second Dispose() does nothing
        /// further.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if ((!disposed))
            {
                if (disposing)
                {
                    ReleaseResources();
                }
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose the runtime is told to skip the finalizer, since
            // Dispose(false) would have nothing left to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only if Dispose() was never called. Controls and other managed objects are left
        /// untouched from this path.
        /// </summary>
        ~XmlGridEditor()
        {
            Dispose(false);
        }

        /// <summary>
        /// Detaches handlers with -= and the same method groups used to attach them, so the
        /// controls stop calling into an editor that is being torn down. Each block checks its own
        /// control for null, so this can run when a control was never created or has already been
        /// released.
        /// </summary>
        private void UnhookEvents()
        {
            if (pathContextMenu != null)
            {
                searchMenuItem.Click -= this.OnSearchRequested;
                xmlnsMenuItem.Click -= this.OnNamespaceSearchRequested;
                pathContextMenu.Opening -= this.UpdateXmlnsMenuItem;
            }

            // The grid carries most of the handlers, covering scrolling, mouse, painting, drag and
            // drop, keys, column widths and focus. All of them are removed together here.
            if (Grid != null)
            {
                Grid.Scroll -= this.OnGridScroll;
                Grid.CellMouseClick -= this.OnCellMouseDown;
                Grid.CellBeginEdit -= this.OnCellBeforeClick;
                Grid.CellDoubleClick -= this.BeginEditOnClick;
                Grid.MouseMove -= this.HandleGridMouseMove;
                Grid.RowPrePaint -= this.OnRowPrePaint;
                Grid.CellMouseDown -= this.HandleCellContextClick;
                Grid.CellMouseMove -= this.OnCellMouseUp;
                Grid.QueryContinueDrag -= this.OnQueryContinueDrag;
                Grid.DragEnter -= this.OnDragEnterCell;
                Grid.DragDrop -= this.OnDragDrop;
                Grid.DragOver -= this.OnGridDragOver;
                Grid.RowPostPaint -= this.OnRowPostPaint;
                Grid.MouseUp -= this.HandleGridMouseUp;
                Grid.CellPainting -= this.OnCellPainting;
                Grid.Paint -= this.PaintOverlay;
                Grid.PreviewKeyDown -= this.OnPreviewKeyDown;
                Grid.ColumnWidthChanged -= this.OnColumnWidthChanged;
                Grid.Resize -= this.OnGridSelectionChanged;
                Grid.LostFocus -= this.OnLostFocus;
                Grid.GotFocus -= this.OnGotFocus;
            }

            if (rowScrollBar != null)
            {
                rowScrollBar.Scroll -= this.OnGridScrolled;
            }

            if (PathTextBox != null)
            {
                PathTextBox.TextChanged -= this.OnPathTextChanged;
                PathTextBox.KeyDown -= this.OnPathKeyDown;
            }

            if (HistoryBox != null)
            {
                HistoryBox.SelectedIndexChanged -= this.OnHistorySelected;
            }

            if (ExecuteButton != null)
            {
                ExecuteButton.Click -= this.OnResetRequested;
            }

            if (NamespaceBox != null)
            {
                NamespaceBox.SelectedIndexChanged -= this.SourceSelectionChanged;
                ModeBox.SelectedIndexChanged -= this.TargetSelectionChanged;
            }

            // The edit box's key, text, leave and enter handlers are removed before
            // ReleaseResources disposes the box.
            if (Editor != null)
            {
                Editor.KeyDown -= this.OnEditBoxKeyDown;
                Editor.TextChanged -= this.OnEditBoxLeave;
                Editor.Leave -= this.CloseEditor;
                Editor.Enter -= this.OnGridScroll;
            }

            // The tab host's selection handlers go last, after every control inside the editor is
            // detached.
            if (TabHost != null)
            {
                TabHost.SelectedIndexChanged -= this.OnActivated;
                TabHost.Selecting -= this.OnTabSelecting;
            }
        }

        /// <summary>
        /// Tears down in a fixed order: mark closing, detach handlers, notify the context, dispose
        /// the controls, stop the worker, then drop references. It is reached only from
        /// Dispose(true).
        /// </summary>
        private void ReleaseResources()
        {
            isClosing = true;
            // Handlers are detached before any control is disposed, so disposing a control cannot
            // raise an event into this editor's handlers.
            UnhookEvents();
            // When Context is set, three steps run in this order before any control goes away: the
            // editor is removed from the server controller, forgotten by the dispatcher, and
            // reported closed.
            if (Context != null)
            {
                Context.ServerController.RemoveEditor(this);
                Context.Dispatcher.Forget(this);
                Context.NotifyClosed(this);
            }

            // Each owned control is disposed and its field set to null, so a check later in this
            // method sees null and skips it.
            if (Buffer != null)
            {
                Buffer.Dispose();
                Buffer = null;
            }

            if (toolTip != null)
            {
                toolTip.Dispose();
                toolTip = null;
            }

            if (rowScrollBar != null)
            {
                rowScrollBar.Dispose();
                rowScrollBar = null;
            }

            if (ValueBox != null)
            {
                ValueBox.Dispose();
                ValueBox = null;
            }

            if (Editor != null)
            {
                Editor.Dispose();
                Editor = null;
            }

            if (NamespaceBox != null)
            {
                NamespaceBox.Dispose();
                NamespaceBox = null;
            }

            if (ModeBox != null)
            {
                ModeBox.Dispose();
                ModeBox = null;
            }

            if (HeaderLabel != null)
            {
                HeaderLabel.Dispose();
                HeaderLabel = null;
            }

            if (NamespaceLabel != null)
            {
                NamespaceLabel.Dispose();
                NamespaceLabel = null;
            }

            if (ModeLabel != null)
            {
                ModeLabel.Dispose();
                ModeLabel = null;
            }

            if (ValueBox != null)
            {
                ValueBox.Dispose();
                ValueBox = null;
            }

            if (SpanLabel != null)
            {
                SpanLabel.Dispose();
                SpanLabel = null;
            }

            if (PathTextBox != null)
            {
                PathTextBox.Dispose();
                PathTextBox = null;
            }

            if (ExecuteButton != null)
            {
                ExecuteButton.Dispose();
                ExecuteButton = null;
            }

            if (HistoryBox != null)
            {
                HistoryBox.Dispose();
                HistoryBox = null;
            }

            if (CountLabel != null)
            {
                CountLabel.Dispose();
                CountLabel = null;
            }

            if (Grid != null)
            {
                Grid.Dispose();
                Grid = null;
            }

            if (Container != null)
            {
                Container.Dispose();
                Container = null;
            }

            // The tab host first removes this editor from itself, and only then is it disposed.
            if (TabHost != null)
            {
                TabHost.RemoveEditor(this);
                TabHost.Dispose();
                TabHost = null;
            }

            // Model is still set at this point because it is cleared further down, so the worker
            // check sees its real state.
            if (Model != null && workerThread != null)
            {
                StopWorker();
                workerThread = null;
            }

            // From here on, helpers and caches are only dropped, not disposed. Scheme is the one
            // exception below.
            Changes = null;
            rowCache = null;
            textCache = null;
            nodeCache = null;
            FragmentParser = null;
            pendingNames = null;
            Model = null;
            FormatSettings = null;
            indexTable = null;
            columnDefinitions = null;
            // Scheme is created in the constructor, so this editor owns it and disposes it.
            // CompareStyle comes in from the caller and is only dropped.
            if (Scheme != null)
            {
                Scheme.Dispose();
                Scheme = null;
            }

            CellWriter = null;
            Analyzer = null;
            CompareStyle = null;
            ChangeTracker = null;
            Builder = null;
            namespaceManager = null;
            // Lists are emptied before their fields are cleared, so other holders of the same list
            // also see it empty.
            if (declaredNodes != null)
            {
                declaredNodes.Clear();
                declaredNodes = null;
            }

            selection = null;
            previousSelection = null;
            textLayout = null;
            rootNode = null;
            dragNode = null;
            LastPaintedCell = null;
            pendingModel = null;
            refreshHandler = null;

            if (selectedRows != null)
            {
                selectedRows.Clear();
                selectedRows = null;
            }

            // The undo manager is reset before being dropped, so anyone still holding it finds no
            // history.
            if (Host != null)
            {
                Host.Reset();
                Host = null;
            }

            // Owner, host, panel and font references are cleared, so this editor's fields no
            // longer keep those objects reachable.
            ownerDocument = null;
            ownerEditor = null;
            ownerNode = null;
            hostControl = null;
            compareView = null;
            fontStyler = null;
            Drag = null;
            hoverNode = null;
        }
    }
}
