/*
 * The main editor window, whose constructor does all start-up work in a fixed order. It starts a
 * background check on the program's own location, parses the command line into a startup path,
 * flags, numbered slot values and leftover arguments, and builds the form and its main panel. It
 * then restores the saved window bounds within the screen's working area, wires the controllers
 * and timer, and waits for the location check before the form can load. At run time, WndProc
 * reshows the stacked secondary forms and opens file lists that another process sends with
 * WM_COPYDATA. The compact, split and wide layouts are switched through HandleViewChange, and the
 * three Set*Layout methods keep at most one of them on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// Class for displaying form (window).
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Shared with both tree views, which receive it as their Context in the constructor.
        /// </summary>
        internal AppContext ConfigStore;
        internal InstanceServer ServerController;
        internal OptionsForm ClipboardWatcher;
        internal SearchForm2 recentFileList;
        internal FindReplaceForm documentTabs;
        internal SearchForm searchForm;
        internal SearchDialog ViewController;
        internal ReplaceNumberForm SelectionController;
        internal SearchReplaceForm tabWatcher;
        internal XPathQueryForm xpathQueryForm;
        internal XPathForm tabCollection;
        internal IndentOptionsForm IndentOptions;
        internal FileSelectionForm Options;
        internal LayoutNavigator NavigationController;
        internal InsertRequest tableRequest;
        internal SplitEditorPanel MainPanel;
        /// <summary>
        /// Set to true in the constructor.
        /// </summary>
        internal bool IsReady;
        internal PrecedenceTable precedenceTable;
        /// <summary>
        /// Receives a recorded action each time HandleViewChange runs for MainPanel.
        /// </summary>
        internal ScriptRecorder Dispatcher;
        internal SearchDialogHost tabNotifierExtra;
        /// <summary>
        /// Given a 1000 ms interval and an Elapsed handler in the constructor; the finalizer stops
        /// and disposes it.
        /// </summary>
        internal System.Timers.Timer RefreshTimer;
        /// <summary>
        /// Created only after the first SetCompactLayout call in the constructor, so
        /// SetCompactLayout has to check it for null.
        /// </summary>
        internal MatchRegistry LayoutManager;
        private DiagramStyle ListBuilder;
        internal int OptionsChangedFlags;
        internal SourceFileCache Compiler;
        private System.Collections.Generic.List<NodeBuilder> PendingItems;
        /// <summary>
        /// Paired by index with ForwardStack in RestoreWindows: each secondary form's bounds come
        /// from the editor reached before it, walking from the active tab down through this stack.
        /// HandleViewChange does nothing while it holds any entry.
        /// </summary>
        internal System.Collections.Generic.Stack<XmlGridEditor> BackStack;
        /// <summary>
        /// Secondary forms that RestoreWindows repositions and shows again, oldest first.
        /// </summary>
        internal System.Collections.Generic.Stack<OpacityForm> ForwardStack;
        private SchemaEditorForm schemaEditorForm;
        private MainForm2 secondaryForm;
        private ScriptPathForm scriptPathForm;
        private AppSettings DocumentModel;
        private System.Collections.Generic.List<EditorSettings> schemaList;
        /// <summary>
        /// IsCompactMode, IsSplitMode and IsWideMode are kept mutually exclusive by the Set*Layout
        /// methods: turning one on first turns off whichever other one is set.
        /// </summary>
        private bool IsCompactMode;
        private bool IsSplitMode;
        private bool IsWideMode;
        /// <summary>
        /// When set, outside debug mode, WndProc takes over minimize and activation handling, and
        /// HandleViewChange hides the panel tabs.
        /// </summary>
        private bool IsSingleWindow;
        private bool IsFullscreen;
        private bool IsTopmost;
        private bool IsLocked;
        private int ZoomLevel;
        internal AutoCompleteSource autoCompleteSource;
        /// <summary>
        /// Null when the constructor gets null args; otherwise it holds every argument that is not
        /// the path switch, its value, one of the two flags, or a valid slot switch, possibly none.
        /// </summary>
        private string[] LaunchArguments;
        /// <summary>
        /// Empty unless the path switch is given with a value.
        /// </summary>
        private string StartupPath;
        private bool IsDebugMode;
        private bool IsLoggingEnabled;
        /// <summary>
        /// Starts as true, is overwritten with the result of the background location check, and
        /// when true after the wait the form shows a message and closes on load.
        /// </summary>
        private bool IsStartupCompleted;
        internal bool CancelRequested;
        internal bool IsHighContrast;
        internal int ColumnWidth;
        internal int RowHeight;
        /// <summary>
        /// Ten slots filled from switches of the form /S&lt;digit&gt;=value, indexed by that digit.
        /// </summary>
        private string[] SwitchValues;
        internal int SelectedIndex;
        private int PageIndex;
        private XmlGridEditor CurrentEntry;
        internal ReferenceTracker RenderCache;
        internal SchemaEntryList StatusBarModel;

        /// <summary>
        /// Used for calculating the position and size of a dynamic menu item (tab window item)
        /// </summary>
        internal float DpiX;

        /// <summary>
        /// Used for calculating the position and size of a dynamic menu item (tab window item)
        /// </summary>
        internal float DpiScale;

        internal bool IdleTimeout;
        /// <summary>
        /// While false, SetVisibleCore keeps the window at zero opacity and WndProc reshows the
        /// windows on the listed activation messages in single-window mode.
        /// </summary>
        private bool IsInitialized;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripMenuItem MenuFile;
        private System.Windows.Forms.ToolStripMenuItem MenuFileOpen;
        private System.Windows.Forms.ToolStripMenuItem MenuEdit;
        private System.Windows.Forms.ToolStripMenuItem MenuEditCopy;
        private System.Windows.Forms.ToolStripMenuItem MenuEditPaste;
        private System.Windows.Forms.ToolStripSeparator NewMenuSeparator1;
        private System.Windows.Forms.ToolStripMenuItem MenuEditDelete;
        private System.Windows.Forms.OpenFileDialog OpenFileDialog;
        private System.Windows.Forms.SaveFileDialog SaveFileDialog;
        private System.Windows.Forms.ToolStripMenuItem MenuHelp;
        private System.Windows.Forms.ToolStripMenuItem MenuHelpAbout;
        private System.Windows.Forms.ToolStripMenuItem NewMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem NewMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem FileMenuItem7;
        private System.Windows.Forms.ToolStripMenuItem FileMenuItem10;
        private System.Windows.Forms.ToolStripMenuItem FileMenuItem15;
        private System.Windows.Forms.ToolStripSeparator NewMenuSeparator2;
        private System.Windows.Forms.ToolStripMenuItem FileMenuItem17;
        private System.Windows.Forms.ToolStripSeparator FileMenuSeparator1;
        private System.Windows.Forms.ToolStripMenuItem TopMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem UndoMenuItem;
        private System.Windows.Forms.ToolStripMenuItem RedoMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CopyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PasteMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditMenuItem8;
        private System.Windows.Forms.ToolStripMenuItem EditMenuItem9;
        private System.Windows.Forms.ToolStripMenuItem ZoomInMenuItem;
        private System.Windows.Forms.ToolStripSeparator FileMenuSeparator2;
        private System.Windows.Forms.ToolStripSeparator FileMenuSeparator3;
        private System.Windows.Forms.ToolStripMenuItem EditMenuItem10;
        private System.Windows.Forms.ToolStripSeparator EditMenuSeparator1;
        private System.Windows.Forms.ToolStripMenuItem EditMenuItem12;
        private System.Windows.Forms.ToolStripSeparator EditMenuSeparator2;
        private System.Windows.Forms.ToolStripMenuItem SubMenuItem2;
        private System.Windows.Forms.ToolStripSeparator EditMenuSeparator3;
        private System.Windows.Forms.ToolStripMenuItem SubMenuItem3;
        private System.Windows.Forms.ToolStripSeparator EditMenuSeparator4;
        private System.Windows.Forms.ToolStripMenuItem SubMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem EditMenuItem15;
        private System.Windows.Forms.ToolStripMenuItem ContextSeparatorBottom;
        private System.Windows.Forms.ToolStripMenuItem EditMenuItem18;
        private System.Windows.Forms.ToolStripMenuItem TopMenuItem3;
        public System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ToolStripMenuItem ToggleSplitMenuItem;
        private System.Windows.Forms.ToolStripSeparator EditMenuSeparator5;
        private System.Windows.Forms.ToolStripMenuItem ToggleLockMenuItem;
        private System.Windows.Forms.ToolStripMenuItem OptionsMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem OptionsMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem FileAssociationMenuItem;
        private System.Windows.Forms.ToolStripMenuItem TopMenuItem4;
        private System.Windows.Forms.ToolStripSeparator OptionsMenuSeparator;
        private System.Windows.Forms.ToolStripMenuItem LayoutMenuItem9;
        private System.Windows.Forms.ToolStripMenuItem LayoutMenuItem10;
        private System.Windows.Forms.ToolStripMenuItem HelpMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem HelpMenuItem3;
        private System.Windows.Forms.ToolStripSeparator LayoutMenuSeparator1;
        private System.Windows.Forms.ToolStripMenuItem HelpMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem EditorMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem EditorMenuItem2;
        private System.Windows.Forms.ToolStripSeparator LayoutMenuSeparator2;
        private System.Windows.Forms.ToolStripMenuItem EditorMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem EditorMenuItem8;
        private System.Windows.Forms.ToolStripSeparator HelpMenuSeparator;
        private System.Windows.Forms.ToolStripMenuItem LayoutMenuItem2;
        public System.Windows.Forms.ContextMenuStrip TrayContextMenu;
        private System.Windows.Forms.ToolStripMenuItem TrayUndoMenuItem;
        private System.Windows.Forms.ToolStripMenuItem TrayRedoMenuItem;
        private System.Windows.Forms.ToolStripSeparator EditorMenuSeparator1;
        private System.Windows.Forms.ToolStripMenuItem TrayCopyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DetailsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SortByNameMenuItem;
        private System.Windows.Forms.ToolStripMenuItem LanguageMenuItem;
        private System.Windows.Forms.ToolStripSeparator EditorMenuSeparator2;
        private System.Windows.Forms.ToolStripMenuItem SortBySizeMenuItem;
        internal System.Windows.Forms.ToolStripMenuItem ToggleCompactMenuItem;
        internal System.Windows.Forms.ToolStripSeparator ToggleCompactSeparator;
        private System.Windows.Forms.ToolStripMenuItem TrayMenuSeparator;
        private System.Windows.Forms.ToolStripSeparator TrayMenuSeparator1;
        private System.Windows.Forms.ToolStripMenuItem ShowToolbarMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ShowStatusBarMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ZoomOutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ZoomResetMenuItem;
        private System.Windows.Forms.ToolStripSeparator TrayMenuSeparator2;
        private System.Windows.Forms.ToolStripSeparator TreeMenuSeparator1;
        internal IdentifiedPanel ItemsPrimary;
        internal DropDownList2 ItemsSecondary;
        internal DropDownList2 ItemsTertiary;
        internal System.Windows.Forms.TextBox SearchBox;
        internal ActionButton AddressPanel;
        internal System.Windows.Forms.Button SearchButton;
        internal IdentifiedPanel ToolPanel;
        internal IdentifiedPanel TreePanel;
        internal NodeTreeView LeftPane;
        internal NodeTreeView AssemblyTree;
        internal System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem TrayMenuOpen;
        internal System.Windows.Forms.ContextMenuStrip EditorContextMenu;
        private System.Windows.Forms.ToolStripMenuItem ContextCopy;
        private System.Windows.Forms.ToolStripMenuItem ContextRename;
        private System.Windows.Forms.ToolStripMenuItem ContextOpen;
        private System.Windows.Forms.ToolStripMenuItem ContextProperties;
        private System.Windows.Forms.ToolStripMenuItem ContextRefresh;
        private System.Windows.Forms.ToolStripMenuItem ContextSelectAll;
        private System.Windows.Forms.ToolStripMenuItem tabMenuItem;
        private System.Windows.Forms.ToolStripSeparator ErrorLog;
        private System.Windows.Forms.ToolStripMenuItem HelpTopicsMenuItem;
        private System.Windows.Forms.ToolStripSeparator TreeMenuSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator21;
        private System.Windows.Forms.ToolStripMenuItem CheckUpdatesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ContextSendTo;
        internal System.Windows.Forms.ContextMenuStrip ListContextMenu;
        internal System.Windows.Forms.ToolStripMenuItem flatMenuItem;
        internal System.Windows.Forms.MenuStrip MainMenu;
        private System.Windows.Forms.ToolStripMenuItem RecentFilesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ClearRecentMenuItem;
        private System.Windows.Forms.ToolStripSeparator ContextSeparatorTop;
        internal System.Windows.Forms.ToolStripMenuItem ToggleTopmostMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PrintMenuItem;
        private System.Windows.Forms.ToolStripSeparator ViewMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PreviewMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ResetLayoutMenuItem;
        internal System.Windows.Forms.ContextMenuStrip ItemContextMenu;
        private System.Windows.Forms.ToolStripMenuItem TreeMenuItem8;
        private System.Windows.Forms.ToolStripMenuItem AssemblyMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem AssemblyMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem TrayMenuSettings;
        internal System.Windows.Forms.ToolStripMenuItem StateItem;
        public System.Windows.Forms.ToolTip ToolTipHelper;
        internal DropDownList2 OutputList;
        private System.Windows.Forms.Label StatusLabel;
        private System.Windows.Forms.ToolStripMenuItem AboutMenuItem;
        private static Action LoadCompleted;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="args">Command line.</param>
        public MainForm(string[] args)
        {
            // Fields are created before InitializeComponent; the background thread and argument
            // parsing below only touch fields, not controls.
            ConfigStore = new AppContext();

            ServerController = new InstanceServer();

            IsReady = true;

            precedenceTable = new PrecedenceTable();

            Dispatcher = new ScriptRecorder();

            tabNotifierExtra = new SearchDialogHost();

            RefreshTimer = new System.Timers.Timer();

            PendingItems = new List<NodeBuilder>();

            StartupPath = "";

            IsStartupCompleted = true;

            SwitchValues = new string[10];

            IsInitialized = true;

            // Check the program location in the background
            string location = Assembly.GetExecutingAssembly().Location;
            // Runs the location check alongside the rest of construction; its result is read only
            // after the polling loop further down sees the thread end.
            Thread checkThread = new Thread(delegate () { IsStartupCompleted = LocationCheck.IsBlocked(location); });
            checkThread.Start();

            Compiler = new SourceFileCache(this);

            BackStack = new System.Collections.Generic.Stack<XmlGridEditor>();
            ForwardStack = new System.Collections.Generic.Stack<OpacityForm>();

            LaunchArguments = null;

            // With null args, parsing is skipped and LaunchArguments stays null rather than
            // becoming an empty array.
            if (args != null)
            {
                // Retrieve and process command line
                System.Collections.Generic.List<string> remainingArgs = new System.Collections.Generic.List<string>();
                int argc = args.Length;
                // Prefix of the path switch; it is matched with ordinal comparison, so case
                // matters.
                string title = UiHelper.Decode(new byte[] { 34, 126, 110, 127, 100, 125, 121, 48 }, 13);

                for (int i = 0; i < argc; i++)
                {
                    // Parse command line arguments
                    if (args[i].StartsWith(title, StringComparison.Ordinal))
                    {
                        // A value attached directly to the switch wins. A bare switch takes the
                        // next argument and skips it. A bare switch in the last position leaves
                        // StartupPath empty. TrimEnd makes a switch followed only by spaces count
                        // as bare.
                        if (args[i].TrimEnd().Length > title.Length)
                        {
                            // Value follows the switch directly
                            StartupPath = args[i].Substring(title.Length);
                        }
                        else if (i + 1 < argc)
                        {
                            // Value is at next parameter
                            StartupPath = args[i + 1];

                            // Skip the value parameter
                            i = i + 1;
                        }
                    }
                    else if (args[i] == UiHelper.Decode(new byte[] { 53, 114, 115, 126, 127 }, 26))
                    {
                        IsDebugMode = true;
                    }
                    else if (args[i] == UiHelper.Decode(new byte[] { 106, 52, 48, 44, 49 }, 69))
                    {
                        IsLoggingEnabled = true;
                    }
                    else
                    {
                        // Slot definition
                        bool isSlot = false;
                        // Only "/S" plus a single digit plus "=" is a slot, so Substring(4) drops
                        // exactly those four characters: "/S3=abc" stores "abc" in
                        // SwitchValues[3]. A later switch for the same digit overwrites the
                        // earlier one, and something like "/Sx" falls through to the leftover
                        // arguments.
                        if (args[i].StartsWith("/S", System.StringComparison.OrdinalIgnoreCase))
                        {
                            // At most one digit can match because the digit is always followed by
                            // "=", so isSlot is set once at most.
                            for (int j = 0; j < 10; j++)
                            {
                                if (args[i].StartsWith("/S" + j.ToString() + "=", System.StringComparison.OrdinalIgnoreCase))
                                {
                                    SwitchValues[j] = args[i].Substring(4);
                                    isSlot = true;
                                }
                            }
                        }

                        // Remember all other parameters
                        if (!isSlot)
                        {
                            remainingArgs.Add(args[i]);
                        }
                    }
                }

                // Remember arguments
                LaunchArguments = remainingArgs.ToArray();
            }

            // Must follow parsing, since the debug flag is only known after the loop.
            IsAutoRefresh = !IsDebugMode;

            // Initialize Form
            InitializeComponent();

            // InitializeComponent has run by now, so the designer controls used below exist.
            Icon = UiHelper.GetAppIcon();

            // Initialize DPI handling
            DpiX = 96;
            // The DPI value comes from a temporary Graphics of this form, which the finally block
            // disposes even if reading it throws.
            Graphics rasterGraphics = CreateGraphics();
            try
            {
                DpiX = rasterGraphics.DpiY;
            }
            finally
            {
                if (rasterGraphics != null)
                {
                    rasterGraphics.Dispose();

                    rasterGraphics = null;
                }
            }//using
            // Scale factor relative to TableConstants.DpiBase, used together with DpiX for sizing
            // the dynamic tab menu items.
            DpiScale = DpiX / TableConstants.DpiBase;

            ItemsSecondary.AutoSize = true;

            autoCompleteSource = new AutoCompleteSource(ItemsSecondary, StringComparer.CurrentCulture);

            tableRequest = new InsertRequest("Table", 0, 2, "Attribute", "Element");

            // Load the settings
            DocumentModel = new AppSettings();

            // Restore window size and position
            System.Drawing.Rectangle savedBounds = DocumentModel.LoadSettingsFile();

            // The schema list and DocumentModel are both passed to ApplyMonospaceFonts, so this
            // read comes first.
            schemaList = ReadSchemaList(DocumentModel);

            ListBuilder = new DiagramStyle();
            ListBuilder.ApplySettings(DocumentModel);

            ApplyMonospaceFonts(schemaList, DocumentModel);

            RenderCache = new ReferenceTracker();

            StatusBarModel = new SchemaEntryList();

            // The panel starts at the form's full client size; the next line moves it below the
            // menu bar and shrinks its height by the menu height plus one pixel.
            MainPanel = new SplitEditorPanel(this, ClientSize, ListBuilder, true);
            // The panel starts under the menu bar, whose height follows the menu font (30 px
            // under Mono), not at the 24 px the panel assumes, so the bar covers no tab header.
            MainPanel.SetBounds(MainPanel.Left, MainMenu.Bottom, MainPanel.Width, ClientSize.Height - MainMenu.Bottom - 1);

            Controls.Add(MainPanel);

            // Set properties according to settings
            UpdateToggleState(false);
            // Starting with compact layout off also sets the 330×200 minimum size that the
            // saved-bounds clamping below compares against. LayoutManager is still null here,
            // which is why SetCompactLayout checks it.
            SetCompactLayout(MainPanel, false);

            LayoutManager = new MatchRegistry();

            DoubleBuffered = true;

            UiHelper.RegisterControl(MainPanel);
            UiHelper.RegisterControl(ItemsTertiary);
            UiHelper.RegisterControl(OutputList);
            // The 30 px top padding on both tree views leaves room above their contents; the other
            // sides get 3 px.
            LeftPane.Padding = new System.Windows.Forms.Padding(3, 30, 3, 3);
            AssemblyTree.Padding = new System.Windows.Forms.Padding(3, 30, 3, 3);
            LeftPane.Context = ConfigStore;
            AssemblyTree.Context = ConfigStore;
            UiHelper.RegisterControl(AssemblyTree);
            UiHelper.RegisterControl(LeftPane);
            UiHelper.RegisterControl(ItemsPrimary);
            UiHelper.RegisterControl(MainPanel.TabsPanel);

            // If having valid rectangle retrieved from settings, set the control size and location
            if (savedBounds.Width > 0 && savedBounds.Height > 0)
            {
                // All clamping is done against the working area reported by the global AppContext,
                // not against this form's ConfigStore.
                int screenLeft = global::AppContext.WorkingArea.Left;
                int screenTop = global::AppContext.WorkingArea.Top;
                int screenWidth = global::AppContext.WorkingArea.Width;
                int screenHeight = global::AppContext.WorkingArea.Height;

                int formLeft = savedBounds.Left;
                int formTop = savedBounds.Top;
                int formWidth = savedBounds.Width;
                int formHeight = savedBounds.Height;

                // Prevent from having too big size of the main window at start
                if (formWidth > screenWidth * 1.25)
                {
                    formWidth = screenWidth;
                }
                if (formHeight > screenHeight * 1.25)
                {
                    formHeight = screenHeight;
                }

                // Never let available width go below minimum size
                if (formWidth < this.MinimumSize.Width)
                {
                    System.Drawing.Size minimumSize = this.MinimumSize;
                    formWidth = minimumSize.Width;
                }

                // Never let available height go below minimum size
                if (formHeight < this.MinimumSize.Height)
                {
                    formHeight = this.MinimumSize.Height;
                }

                // Top is pulled to the top of the working area if it lies above it, or if less
                // than 100 px of the form would remain above the bottom edge.
                if (formTop < screenTop)
                { //Top of form is above the screen
                    formTop = screenTop;
                }
                if (formTop > screenTop + screenHeight - 100)
                {
                    //Force top of form to visible area
                    formTop = screenTop;
                }
                // A form off to the left is moved back only when less than 100 px of it reaches
                // into the screen. With a screen left of 0 and a form left of -500, a width of 550
                // ends at 50 and is moved to 0, while a width of 700 ends at 200 and stays.
                if (formLeft < screenLeft && formLeft + formWidth < screenLeft + 100)
                { //Form is left of the screen
                    formLeft = screenLeft;
                }
                if (formLeft > screenLeft + screenWidth - 100)
                {
                    //Force left edge of form to visible area
                    formLeft = screenLeft;
                }
                // Manual start position is required, or Windows Forms would ignore the Left and
                // Top set next.
                StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                Left = formLeft;
                Top = formTop;
                Width = formWidth;
                Height = formHeight;

                // Maximize
                if (DocumentModel.WindowIsMaximized)
                {
                    // Maximizing goes through the window handle, which forces the handle to be
                    // created here in the constructor.
                    UiHelper.MaximizeWindow(Handle);
                }
            }

            // The controllers receive the fully built form, so they are created only after the
            // panel and the bounds are in place.
            ViewController = new SearchDialog(this);

            SelectionController = new ReplaceNumberForm(this);

            NavigationController = new LayoutNavigator(this, DocumentModel);

            // Initialize timer
            RefreshTimer.Interval = 1000;
            RefreshTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerElapsed);

            // Wait until thread has been finished
            while (checkThread.IsAlive)
            {
                System.Threading.Thread.Sleep(1);
            }
            // A true result shows a message naming the program's location, and the form closes
            // right after it loads.
            if (IsStartupCompleted)
            {
                UiHelper.ShowMessage(8, UiHelper.Decode(new byte[] { 154, 181, 176, 185, 252, 181, 175, 252, 191, 179, 174, 174, 169, 172, 168, 185, 184, 253 }, 220),
                    UiHelper.Decode(new byte[] { 83, 111, 98, 39, 97, 110, 107, 98, 39, 32 }, 7) +
                    location +
                    UiHelper.Decode(new byte[] { 204, 203, 131, 138, 152, 203, 137, 142, 142, 133, 203, 134, 132, 143, 130, 141, 130, 142, 143, 203, 138, 133, 143, 203, 152, 130, 140, 133, 138, 159, 158, 153, 142, 203, 131, 138, 152, 203, 137, 142, 142, 133, 203, 137, 153, 132, 128, 142, 133, 202 }, 235) +
                    Environment.NewLine + Environment.NewLine +
                    UiHelper.Decode(new byte[] { 114, 78, 67, 6, 64, 79, 74, 67, 6, 75, 79, 65, 78, 82, 6, 68, 67, 6, 79, 72, 64, 67, 69, 82, 67, 66, 6, 68, 95, 6, 71, 6, 80, 79, 84, 83, 85, 6, 73, 84, 6, 69, 78, 71, 72, 65, 67, 66, 6, 68, 95, 6, 71, 72, 6, 71, 69, 69, 79, 66, 67, 72, 82, 8 }, 38),
                    System.Windows.Forms.MessageBoxButtons.OK);

                // Close the form as soon as it has been loaded
                FormClosing -= new System.Windows.Forms.FormClosingEventHandler(this.ConfirmSaveOnClose);
                // The closing handler was removed on the line above, so this close skips
                // ConfirmSaveOnClose.
                Load += delegate (object s, EventArgs e) { Close(); };
            }
        }//MainForm

        #region Class destructor

        /// <summary>
        /// Class destructor.
        /// </summary>
        ~MainForm()
        {
            // Stop and destroy the timer
            if (RefreshTimer != null)
            {
                // Releases the timer from the finalizer; the null assignment keeps a second run
                // from disposing it again.
                RefreshTimer.Stop();
                RefreshTimer.Dispose();
                RefreshTimer = null;
            }//if
        }//~MainForm()

        #endregion

        /// <summary>
        /// Window procedure to process Windows commands.
        /// </summary>
        /// <param name="message">Message.</param>
        protected override void WndProc(ref System.Windows.Forms.Message message)
        {
            // Only in single-window mode outside debug: a minimize command is swallowed and never
            // reaches base.WndProc. Instead it clears the auto-refresh flag through
            // RestoreWindows(false).
            if (IsSingleWindow && !IsDebugMode)
            {
                if (message.Msg == 274 && (int)message.WParam == 61472) // WM_SYSCOMMAND (&H112), SC_MINIMIZE
                {
                    RestoreWindows(false);
                    return;
                }//if
                // Until IsInitialized is set, these activation messages bring back the main form
                // and all secondary forms; they are still passed on to base.WndProc afterwards.
                if (!IsInitialized)
                {
                    if ((message.Msg == 641 && (int)message.WParam == 1) || // WM_IME_SETCONTEXT (&H281)
                        message.Msg == 134 || // WM_NCACTIVATE (&H86)
                        (message.Msg == 28 && (int)message.WParam == 1)) // WM_ACTIVATEAPP (&H1C)
                    {
                        RestoreWindows(true);
                    }//if
                }//if
            }//if

            // WM_COPYDATA: list of files sent by another process
            if (message.Msg == 74)
            {
                // The sender packs file paths into one Unicode string separated by the character
                // 0x01; empty pieces are dropped, so doubled or trailing separators add no empty
                // names.
                UiHelper.CopyDataStruct copyData = (UiHelper.CopyDataStruct)message.GetLParam(typeof(UiHelper.CopyDataStruct));
                string text = System.Runtime.InteropServices.Marshal.PtrToStringUni(copyData.Data);
                string[] files;

                files = text.Split(new char[] { '\x0001' }, StringSplitOptions.RemoveEmptyEntries);

                // The wait cursor is shown only while the list is opened, then the previous cursor
                // is restored; this message is handled here and not passed to base.WndProc.
                Cursor previousCursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
                OpenFilesFromList(files);
                UiHelper.SetCursor(previousCursor);
            }//if
            else
            {
                base.WndProc(ref message);
            }
        }//WndProc


        /// <summary>
        /// Shows the form together with its secondary forms, or only clears the flag.
        /// </summary>
        /// <param name="enable">Enable</param>
        private void RestoreWindows(bool enable)
        {
            // With false, only auto-refresh is turned off and no window is touched; WndProc uses
            // this path for minimize.
            if (!enable)
            {
                IsAutoRefresh = false;

                return;
            }

            IsAutoRefresh = true;

            Show();

            int formCount;

            formCount = ForwardStack.Count; // Get number of secondary forms

            // Without an active tab, only the main form is shown again; the secondary forms stay
            // as they are.
            XmlGridEditor editor = GetActiveTab();
            if (editor != null)
            {
                XmlGridEditor activeEditor = editor;

                OpacityForm[] secondaryForms;
                XmlGridEditor[] parentEditors;

                // Stack.ToArray puts the most recently pushed element at index 0, so counting down
                // from formCount - 1 visits the oldest form first. After each form, the editor
                // used for the next bounds steps to the BackStack entry at the same index, which
                // requires BackStack to hold at least as many entries as ForwardStack.
                secondaryForms = ForwardStack.ToArray();
                parentEditors = BackStack.ToArray();

                for (int index = formCount - 1; index >= 0; index += -1)
                {
                    System.Drawing.Rectangle bounds = editor.ComputeFormBounds();

                    // Recover the position, its size and show it
                    OpacityForm form = secondaryForms[index];
                    form.Left = bounds.Left;
                    form.Top = bounds.Top;
                    form.Width = bounds.Width;
                    form.Height = bounds.Height;

                    // ShowWithOpacity runs before Show after each form's bounds are set from the
                    // current editor.
                    form.ShowWithOpacity();

                    // Continue
                    form.Show();
                    editor = parentEditors[index];
                }//for

                // Focus goes back to the editor of the active tab, not to whichever editor the
                // loop stopped at.
                activeEditor.FocusEditor();

                GridModel grid = activeEditor.Info;
                // The current cell is scrolled into view using the node's own row, column and
                // spans, and only when both the grid position and the node position are
                // non-negative.
                if (grid != null && grid.CurrentRow >= 0 && grid.CurrentColumn >= 0)
                {
                    XmlTreeNode node = grid.GetNode(grid.CurrentRow, grid.CurrentColumn);
                    if (node.Row >= 0 && node.Column >= 0)
                    {
                        activeEditor.ScrollToCell(node.Row, node.Column, node.RowSpan, node.ColumnSpan);
                    }//if
                }//if
            }//if
        }//RestoreWindows()

        /// <summary>
        /// Switches the layout of the given panel.
        /// </summary>
        internal void HandleViewChange(SplitEditorPanel panel, ControlKind kind)
        {
            // Layout changes are ignored entirely while any editor is on BackStack.
            if (BackStack.Count > 0)
            {
                return;
            }

            // Only changes to the main panel are recorded, with the form and the numeric kind as
            // arguments.
            if (panel == MainPanel)
            {
                Dispatcher.RecordAction(null, EditCommand.AddTypeLine, new object[] { this, (int)kind });
            }

            XmlGridEditor editor;
            switch (kind)
            {
                // Normal turns off whichever special layout is active and checks
                // ResetLayoutMenuItem. The grid is rebuilt only when the editor's TrimWhitespace
                // differs from IsLocked2.
                case ControlKind.Normal:
                    RefreshTabs(panel);
                    if (IsCompactMode)
                    {
                        SetCompactLayout(panel, false);
                    }
                    else if (IsSplitMode)
                    {
                        SetSplitLayout(panel, false);
                    }
                    else if (IsWideMode)
                    {
                        SetWideLayout(panel, false);
                    }
                    editor = panel.GetActiveEditor();
                    if (editor != null && editor.TrimWhitespace != editor.IsLocked2)
                    {
                        editor.ReplaceRootNode(editor.RootNode, false);
                        editor.RebuildGrid(false, true);
                    }
                    ResetLayoutMenuItem.Checked = true;
                    SetTabsVisible(panel, !IsSingleWindow);
                    return;

                // Each special layout is applied only when it is not already on, so repeating the
                // same kind is a no-op; otherwise the matching Set*Layout call also turns off any
                // other active mode.
                case ControlKind.Compact:
                    if (!IsCompactMode)
                    {
                        RefreshTabs(panel);
                        SetCompactLayout(panel, true);
                        SetTabsVisible(panel, !IsSingleWindow);
                    }
                    return;

                case ControlKind.Split:
                    if (!IsSplitMode)
                    {
                        RefreshTabs(panel);
                        SetSplitLayout(panel, true);
                        SetTabsVisible(panel, !IsSingleWindow);
                    }
                    return;

                case ControlKind.Wide:
                    if (!IsWideMode)
                    {
                        RefreshTabs(panel);
                        SetWideLayout(panel, true);
                        SetTabsVisible(panel, !IsSingleWindow);
                    }
                    return;

                // Any other kind is recorded for the main panel above but changes nothing.
                default:
                    return;
            }
        }//HandleViewChange

        private void SetCompactLayout(SplitEditorPanel panel, bool enable)
        {
            // Turning compact on first turns off split or wide. Only when neither is set does
            // ResetLayoutMenuItem lose its check, because in that case the normal layout was
            // active.
            if (enable)
            {
                if (IsSplitMode)
                {
                    SetSplitLayout(panel, false);
                }
                else if (IsWideMode)
                {
                    SetWideLayout(panel, false);
                }
                else
                {
                    ResetLayoutMenuItem.Checked = false;
                }
            }

            IsCompactMode = enable;
            LayoutMenuItem2.Checked = IsCompactMode;

            // Compact doubles the minimum width from 330 to 660 px; the height minimum stays at
            // 200.
            if (!enable)
            {
                this.MinimumSize = new System.Drawing.Size(330, 200);
            }
            else
            {
                this.MinimumSize = new System.Drawing.Size(660, 200);
            }

            panel.SetSplit(enable);

            // Leaving compact clears all LayoutManager entries. The null check covers the
            // constructor call, which runs before LayoutManager is created.
            if (!enable && LayoutManager != null)
            {
                LayoutManager.ClearAll();
            }

            RefreshToolbarState();
        }//SetCompactLayout

        private void SetSplitLayout(SplitEditorPanel panel, bool enable)
        {
            // Same exclusion as in SetCompactLayout, applied against compact and wide.
            if (enable)
            {
                if (IsCompactMode)
                {
                    SetCompactLayout(panel, false);
                }
                else if (IsWideMode)
                {
                    SetWideLayout(panel, false);
                }
                else
                {
                    ResetLayoutMenuItem.Checked = false;
                }
            }
            else
            {
                // Leaving split clears the ItemsTertiary list and hides the replace panel before
                // the bottom panel closes.
                ItemsTertiary.Items.Clear();
                HideReplacePanel();
            }

            IsSplitMode = enable;
            ZoomOutMenuItem.Checked = IsSplitMode;

            panel.SetBottomPanelOpen(enable);
        }//SetSplitLayout

        private void SetWideLayout(SplitEditorPanel panel, bool enable)
        {
            // Same exclusion as the other two layouts, applied against compact and split.
            if (enable)
            {
                if (IsCompactMode)
                {
                    SetCompactLayout(panel, false);
                }
                else if (IsSplitMode)
                {
                    SetSplitLayout(panel, false);
                }
                else
                {
                    ResetLayoutMenuItem.Checked = false;
                }
            }

            IsWideMode = enable;
            PreviewMenuItem.Checked = IsWideMode;

            // Wide uses the same 660 and 330 px minimum widths as compact, so leaving either one
            // restores 330.
            if (!enable)
            {
                this.MinimumSize = new System.Drawing.Size(330, 200);
            }
            else
            {
                this.MinimumSize = new System.Drawing.Size(660, 200);
            }

            panel.SetCollapsed(enable);
        }//SetWideLayout

        protected override void SetVisibleCore(bool value)
        {
            // The window stays fully transparent until IsInitialized is set, but the visibility
            // change itself still goes through.
            Opacity = IsInitialized ? 1d : 0d;
            base.SetVisibleCore(value);
        }//SetVisibleCore
    }//MainForm
}
