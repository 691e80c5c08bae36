using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace XmlEditor
{
    /// <summary>
    /// Display settings of one scheme (fonts, colours) of the grid editor. The values a user edits in
    /// SchemaEditorForm are saved in the settings file under /Root/Schema[@Name]; the others are the
    /// view and permission switches of one editor. The fonts are kept as chosen (Custom...) and made
    /// again for the zoom by CreateFonts; the colours that follow from the chosen ones are made by
    /// UpdateColors.
    /// </summary>
    public class EditorSettings : XmlSettingsReader, IDisposable
    {
        /// <summary>
        /// name of the scheme; a file extension (or several, separated by a semicolon) when it is used for a file type
        /// </summary>
        public string Name;
        /// <summary>
        /// colour of text of the cells and of the text view
        /// </summary>
        public Color TextColor;
        /// <summary>
        /// colour of text of selected cells
        /// </summary>
        public Color SelectedTextColor;
        /// <summary>
        /// colour of background of the cells and of the text view
        /// </summary>
        public Color BackgroundColor;
        /// <summary>
        /// colour of background of selected cells
        /// </summary>
        public Color SelectedBackgroundColor;
        /// <summary>
        /// colour of background of table cells
        /// </summary>
        public Color HeaderColor;
        /// <summary>
        /// colour of background of selected table cells
        /// </summary>
        public Color SelectedHeaderColor;
        /// <summary>
        /// colour of background of attribute cells
        /// </summary>
        public Color AttributeColor;
        /// <summary>
        /// colour of background of selected attribute cells
        /// </summary>
        public Color SelectedAttributeColor;
        /// <summary>
        /// colour of grid lines
        /// </summary>
        public Color GridLineColor;
        /// <summary>
        /// colour of comments
        /// </summary>
        public Color CommentColor;
        /// <summary>
        /// colour of selected comments
        /// </summary>
        public Color SelectedCommentColor;
        /// <summary>
        /// colour of text of the cell editor
        /// </summary>
        public Color EditTextColor;
        /// <summary>
        /// colour of background of the cell editor
        /// </summary>
        public Color EditBackgroundColor;
        /// <summary>
        /// colour of selected text in the cell editor
        /// </summary>
        public Color EditSelectionTextColor;
        /// <summary>
        /// colour of background of selected text in the cell editor
        /// </summary>
        public Color EditSelectionBackgroundColor;
        /// <summary>
        /// colour of text of the found (current) cell
        /// </summary>
        public Color HighlightTextColor;
        /// <summary>
        /// colour of background of the found (current) cell
        /// </summary>
        public Color HighlightBackgroundColor;
        /// <summary>
        /// colour of the insert marker of JSON values
        /// </summary>
        public Color JsonSignColor;
        /// <summary>
        /// colour of the insert marker of JSON values in selected cells
        /// </summary>
        public Color SelectedJsonSignColor;
        /// <summary>
        /// colour of cells with validation errors
        /// </summary>
        public Color ValidationErrorColor;
        /// <summary>
        /// colour of added lines of a compare
        /// </summary>
        public Color CompareAddedColor;
        /// <summary>
        /// colour of removed lines of a compare
        /// </summary>
        public Color CompareRemovedColor;
        /// <summary>
        /// colour of changed lines of a compare
        /// </summary>
        public Color CompareChangedColor;
        /// <summary>
        /// colour of link lines of a compare
        /// </summary>
        public Color CompareLineColor;
        /// <summary>
        /// colour of markers of a compare
        /// </summary>
        public Color CompareMarkerColor;
        /// <summary>
        /// font chosen for text nodes
        /// </summary>
        public Font CustomTextFont;
        /// <summary>
        /// font chosen for elements
        /// </summary>
        public Font CustomElementFont;
        /// <summary>
        /// font chosen for attributes
        /// </summary>
        public Font CustomAttributeFont;
        /// <summary>
        /// font chosen for comments
        /// </summary>
        public Font CustomCommentFont;
        /// <summary>
        /// font chosen for table headers
        /// </summary>
        public Font CustomHeaderFont;
        /// <summary>
        /// font chosen for the text view and the cell editor
        /// </summary>
        public Font CustomEditorFont;
        /// <summary>
        /// font chosen for the schema tree of the main window
        /// </summary>
        public Font CustomSchemaTreeFont;
        /// <summary>
        /// font chosen for the error list of the main window
        /// </summary>
        public Font CustomErrorListFont;
        /// <summary>
        /// font of text nodes, zoomed; made by CreateFonts
        /// </summary>
        public Font TextFont;
        /// <summary>
        /// font of elements, zoomed; made by CreateFonts
        /// </summary>
        public Font ElementFont;
        /// <summary>
        /// font of attributes, zoomed; made by CreateFonts
        /// </summary>
        public Font AttributeFont;
        /// <summary>
        /// font of comments, zoomed; made by CreateFonts
        /// </summary>
        public Font CommentFont;
        /// <summary>
        /// font of table headers, zoomed; made by CreateFonts
        /// </summary>
        public Font HeaderFont;
        /// <summary>
        /// font of the text view and the cell editor, zoomed; made by CreateFonts
        /// </summary>
        public Font EditorFont;
        /// <summary>
        /// font of the schema tree of the main window, zoomed; made by CreateFonts
        /// </summary>
        public Font SchemaTreeFont;
        /// <summary>
        /// font of the error list of the main window, zoomed; made by CreateFonts
        /// </summary>
        public Font ErrorListFont;
        /// <summary>
        /// font of index numbers; made by CreateFonts
        /// </summary>
        public Font IndexFont;
        /// <summary>
        /// should row lines be shown in the standard view?
        /// </summary>
        public bool ShowRowLineStandard;
        /// <summary>
        /// should row lines be shown while comparing?
        /// </summary>
        public bool ShowRowLineCompare;
        /// <summary>
        /// should row lines be shown while validating?
        /// </summary>
        public bool ShowRowLineValidation;
        /// <summary>
        /// should long text wrap inside its cell?
        /// </summary>
        public bool WrapCellText;
        /// <summary>
        /// should multi-line text get an expand button?
        /// </summary>
        public bool ShowExpandButton;
        /// <summary>
        /// should the cell editor show a horizontal scroll bar?
        /// </summary>
        public bool ShowEditHorizontalScrollBar;
        /// <summary>
        /// should the cell editor show a vertical scroll bar?
        /// </summary>
        public bool ShowEditVerticalScrollBar;
        /// <summary>
        /// should the document be indented again before it is saved?
        /// </summary>
        public bool NormalizeSpaceOnSave;
        /// <summary>
        /// should elements left empty be marked and removed?
        /// </summary>
        public bool RemoveEmptyElements;
        /// <summary>
        /// should new empty elements be written as short tags?
        /// </summary>
        public bool ShortEmptyNewTags;
        /// <summary>
        /// should all empty elements be written as short tags?
        /// </summary>
        public bool ShortEmptyAllTags;
        /// <summary>
        /// should '>' be written as entity?
        /// </summary>
        public bool EscapeSpecialChars;
        /// <summary>
        /// should '"' be written as entity?
        /// </summary>
        public bool EscapeQuotes;
        /// <summary>
        /// should apostrophes be written as entity?
        /// </summary>
        public bool EscapeApostrophes;
        /// <summary>
        /// should carriage returns be written as character reference?
        /// </summary>
        public bool EscapeCarriageReturns;
        /// <summary>
        /// should line feeds be written as character reference?
        /// </summary>
        public bool EscapeLineFeeds;
        /// <summary>
        /// should the characters of CustomEscapeText be written as character reference?
        /// </summary>
        public bool EscapeCustomChars;
        /// <summary>
        /// line break written: 0 CR LF, 1 LF, 2 CR
        /// </summary>
        public int LineBreakIndex;
        /// <summary>
        /// tabs per indent step
        /// </summary>
        public int IndentTabCount;
        /// <summary>
        /// spaces per indent step
        /// </summary>
        public int IndentSpaceCount;
        /// <summary>
        /// indent character: a tab or a space
        /// </summary>
        public string IndentText;
        /// <summary>
        /// characters to write as character reference
        /// </summary>
        public string CustomEscapeText;
        /// <summary>
        /// are multi-line text nodes treated as preserved space?
        /// </summary>
        public bool PreserveSpaceMode;
        /// <summary>
        /// can multi-line text nodes be expanded and edited in place?
        /// </summary>
        public bool EditTextNodes;
        /// <summary>
        /// is preserved space marked in the cells?
        /// </summary>
        public bool ShowSpacePreserve;
        /// <summary>
        /// is multi-line text collapsed when it is edited?
        /// </summary>
        public bool CollapseOnEdit;
        /// <summary>
        /// does the cursor show what a click on the cell would do?
        /// </summary>
        public bool EnhancedHover;
        /// <summary>
        /// are the widths of columns kept in step?
        /// </summary>
        public bool SyncColumnWidths;
        /// <summary>
        /// are columns sized to their content?
        /// </summary>
        public bool AutoSizeColumns;
        /// <summary>
        /// does a click select the cell?
        /// </summary>
        public bool SelectOnClick;
        /// <summary>
        /// is the selection restored after the grid is rebuilt?
        /// </summary>
        public bool SelectOnRebuild;
        /// <summary>
        /// does typing open the cell editor?
        /// </summary>
        public bool TypeToEdit;
        /// <summary>
        /// can rows have different heights?
        /// </summary>
        public bool VariableRowHeights;
        /// <summary>
        /// is the wait cursor shown during long updates?
        /// </summary>
        public bool ShowWaitCursor;
        /// <summary>
        /// can the view be zoomed with the mouse wheel?
        /// </summary>
        public bool ZoomEnabled;
        /// <summary>
        /// do compared text views scroll together?
        /// </summary>
        public bool SyncScrolling;
        /// <summary>
        /// can the document be edited?
        /// </summary>
        public bool AllowEditing;
        /// <summary>
        /// can nodes be inserted?
        /// </summary>
        public bool AllowInsert;
        /// <summary>
        /// can nodes be deleted?
        /// </summary>
        public bool AllowDelete;
        /// <summary>
        /// can node values be replaced?
        /// </summary>
        public bool AllowUpdate;
        /// <summary>
        /// can nodes be inserted into tables?
        /// </summary>
        public bool AllowInsertInGroups;
        /// <summary>
        /// can nodes of tables be moved or deleted when they have a parent element?
        /// </summary>
        public bool AllowInTablesWithParent;
        /// <summary>
        /// can nodes be moved inside tables?
        /// </summary>
        public bool AllowMoveInTables;
        /// <summary>
        /// can nodes be deleted from tables?
        /// </summary>
        public bool DeleteInTables;
        /// <summary>
        /// can cells be dragged?
        /// </summary>
        public bool AllowDragDrop;
        /// <summary>
        /// do check boxes react to clicks?
        /// </summary>
        public bool AllowCheckBoxes;
        /// <summary>
        /// can cells be selected with the mouse?
        /// </summary>
        public bool AllowMouseSelection;
        /// <summary>
        /// is the context menu shown?
        /// </summary>
        public bool EnableContextMenu;
        /// <summary>
        /// are keys handled by the grid?
        /// </summary>
        public bool KeyboardEnabled;
        /// <summary>
        /// can nodes be expanded and collapsed with the keyboard?
        /// </summary>
        public bool OutlineEnabled;
        /// <summary>
        /// can the document be saved?
        /// </summary>
        public bool SaveEnabled;
        /// <summary>
        /// can the document be printed?
        /// </summary>
        public bool PrintEnabled;
        /// <summary>
        /// are changes recorded for undo?
        /// </summary>
        public bool UndoEnabled;
        /// <summary>
        /// can nodes be turned into comments and back?
        /// </summary>
        public bool CommentConversionEnabled;
        /// <summary>
        /// are table lines shown while the grid is idle?
        /// </summary>
        public bool ShowGroupLinesIdle;
        /// <summary>
        /// are table lines shown while the grid has the focus?
        /// </summary>
        public bool ShowGroupLinesFocused;
        /// <summary>
        /// are table lines shown while empty nodes can be deleted?
        /// </summary>
        public bool ShowGroupLinesDirty;
        /// <summary>
        /// are index numbers counted from IndexBase?
        /// </summary>
        public bool UseIndexBase;
        /// <summary>
        /// set while many cells are changed at once
        /// </summary>
        public bool IsBatchUpdate;
        /// <summary>
        /// set when the settings must be applied to the main window again
        /// </summary>
        public bool ReloadPending;
        /// <summary>
        /// is the tool bar of the editor shown?
        /// </summary>
        public bool ShowToolbar;
        /// <summary>
        /// is the status bar of the editor shown?
        /// </summary>
        public bool ShowStatusBar;
        /// <summary>
        /// is the text tab of the editor shown?
        /// </summary>
        public bool ShowTextTab;
        /// <summary>
        /// can the editor be docked?
        /// </summary>
        public bool AllowDocking;
        /// <summary>
        /// is the editor the table editor of another one?
        /// </summary>
        public bool IsSubTable;
        /// <summary>
        /// are row numbers shown?
        /// </summary>
        public bool ShowRowNumbers;
        /// <summary>
        /// are column numbers shown?
        /// </summary>
        public bool ShowColumnNumbers;
        /// <summary>
        /// are namespace declarations shown?
        /// </summary>
        public bool ShowNamespaces;
        /// <summary>
        /// are comments shown?
        /// </summary>
        public bool ShowComments;
        /// <summary>
        /// are processing instructions shown?
        /// </summary>
        public bool ShowProcessingInstructions;
        /// <summary>
        /// is the XML declaration shown?
        /// </summary>
        public bool ShowDeclaration;
        /// <summary>
        /// are CDATA sections shown?
        /// </summary>
        public bool ShowCData;
        /// <summary>
        /// is the document type shown?
        /// </summary>
        public bool ShowDocType;
        /// <summary>
        /// are tool tips shown?
        /// </summary>
        public bool ShowToolTips;
        /// <summary>
        /// are grid lines shown?
        /// </summary>
        public bool ShowGridLines;
        /// <summary>
        /// are row headers shown?
        /// </summary>
        public bool ShowRowHeaders;
        /// <summary>
        /// are attributes shown?
        /// </summary>
        public bool ShowAttributes;
        /// <summary>
        /// are nodes expanded when they are reached?
        /// </summary>
        public bool AutoExpand;
        /// <summary>
        /// is text checked for spelling?
        /// </summary>
        public bool SpellCheck;
        /// <summary>
        /// width of the first column
        /// </summary>
        public int FirstColumnWidth;
        /// <summary>
        /// smallest width of a column
        /// </summary>
        public int MinColumnWidth;
        /// <summary>
        /// width of the name column
        /// </summary>
        public int NameColumnWidth;
        /// <summary>
        /// first index number when UseIndexBase is set
        /// </summary>
        public int IndexBase;
        /// <summary>
        /// largest index number the index column has room for
        /// </summary>
        public int IndexLimit;
        /// <summary>
        /// space left and right of the cell text (pixels at the screen's resolution)
        /// </summary>
        public int CellPaddingX;
        /// <summary>
        /// space above and below the cell text (pixels at the screen's resolution)
        /// </summary>
        public int CellPaddingY;
        /// <summary>
        /// width of a cell icon (pixels at the screen's resolution)
        /// </summary>
        public int IconWidth;
        /// <summary>
        /// width of an expand button (pixels at the screen's resolution)
        /// </summary>
        public int ExpanderWidth;
        /// <summary>
        /// height of an expand button (pixels at the screen's resolution)
        /// </summary>
        public int ExpanderHeight;
        /// <summary>
        /// space around an expand button (pixels at the screen's resolution)
        /// </summary>
        public int ExpanderPadding;
        /// <summary>
        /// left of a check box in its cell (pixels at the screen's resolution)
        /// </summary>
        public int CheckBoxLeft;
        /// <summary>
        /// top of a check box in its cell (pixels at the screen's resolution)
        /// </summary>
        public int CheckBoxTop;
        /// <summary>
        /// width of a check box (pixels at the screen's resolution)
        /// </summary>
        public int CheckBoxWidth;
        /// <summary>
        /// height of a check box (pixels at the screen's resolution)
        /// </summary>
        public int CheckBoxHeight;
        /// <summary>
        /// width of the index column; set by CreateFonts from IndexLimit and IndexFont
        /// </summary>
        public int IndexColumnWidth;
        /// <summary>
        /// height of a row of text; set by CreateFonts
        /// </summary>
        public int RowHeight;
        /// <summary>
        /// cursor over a column border
        /// </summary>
        public Cursor ResizeCursor;
        /// <summary>
        /// cursor over a check box
        /// </summary>
        public Cursor CheckBoxCursor;
        /// <summary>
        /// cursor over an expand button
        /// </summary>
        public Cursor ExpanderCursor;
        /// <summary>
        /// cursor over a table header
        /// </summary>
        public Cursor GroupCursor;
        /// <summary>
        /// cursor over a cell that can be dragged
        /// </summary>
        public Cursor MoveCursor;
        /// <summary>
        /// cursor while table rows are selected
        /// </summary>
        public Cursor GroupSelectCursor;
        /// <summary>
        /// cursor while columns are selected
        /// </summary>
        public Cursor ColumnSelectCursor;
        /// <summary>
        /// colours that follow from the ones above; made by UpdateColors
        /// </summary>
        public Color EmptyRowColor, EmptyAreaColor, SelectedGridLineColor, GroupLineColor, GroupBaseLineColor, SelectionBorderColor, BorderColor, ExpanderBackColor, ExpanderAlternateBackColor, ExpanderSelectedBackColor, ExpanderLightBorderColor, ExpanderDarkBorderColor, ExpanderSignColor;

        /// <summary>
        /// horizontal resolution of the screen the settings were made for
        /// </summary>
        public float DpiX;
        /// <summary>
        /// zoom factor of the grid fonts
        /// </summary>
        float gridZoom = 1f;
        /// <summary>
        /// zoom factor of the text view font
        /// </summary>
        float editorZoom = 1f;
        /// <summary>
        /// the font factory the default fonts come from
        /// </summary>
        readonly global::AppContext fontFactory;
        /// <summary>
        /// zoomed fonts this object made; they are disposed with it
        /// </summary>
        readonly List<Font> ownFonts = new List<Font>();

        /// <summary>
        /// The default scheme; an empty name gives the General scheme.
        /// </summary>
        public EditorSettings(string name, float dpiX, global::AppContext fonts)
        {
            fontFactory = fonts;
            DpiX = dpiX;
            Name = string.IsNullOrEmpty(name) ? "General" : name;
            ResetSchemeSettings();
            ResetViewSettings();
            CreateFonts();
        }

        /// <summary>
        /// A copy of source. With schemeOnly only the scheme settings (those that are saved) are
        /// taken and the view switches get their defaults, so the preview changes of an editor
        /// do not go into a scheme list; otherwise everything is copied, the zoom as well.
        /// </summary>
        public EditorSettings(EditorSettings source, bool schemeOnly, global::AppContext fonts)
        {
            fontFactory = fonts;
            DpiX = source.DpiX;
            Name = source.Name;
            CopySchemeSettings(source);
            if (schemeOnly)
            {
                ResetViewSettings();
            }
            else
            {
                CopyViewSettings(source);
                gridZoom = source.gridZoom;
                editorZoom = source.editorZoom;
            }
            CreateFonts();
        }

        void ResetSchemeSettings()
        {
            TextColor = SystemColors.WindowText;
            SelectedTextColor = SystemColors.HighlightText;
            BackgroundColor = SystemColors.Window;
            SelectedBackgroundColor = SystemColors.Highlight;
            HeaderColor = Color.FromArgb(235, 235, 245);
            SelectedHeaderColor = Color.FromArgb(120, 140, 200);
            AttributeColor = Color.FromArgb(245, 245, 230);
            SelectedAttributeColor = Color.FromArgb(150, 150, 110);
            GridLineColor = Color.FromArgb(200, 200, 200);
            CommentColor = Color.FromArgb(0, 128, 0);
            SelectedCommentColor = Color.FromArgb(160, 255, 160);
            EditTextColor = SystemColors.WindowText;
            EditBackgroundColor = Color.FromArgb(255, 255, 225);
            EditSelectionTextColor = SystemColors.HighlightText;
            EditSelectionBackgroundColor = SystemColors.Highlight;
            HighlightTextColor = Color.Black;
            HighlightBackgroundColor = Color.FromArgb(255, 255, 120);
            JsonSignColor = Color.FromArgb(160, 160, 160);
            SelectedJsonSignColor = Color.FromArgb(0, 0, 160);
            ValidationErrorColor = Color.FromArgb(255, 200, 200);
            CompareAddedColor = Color.FromArgb(200, 255, 200);
            CompareRemovedColor = Color.FromArgb(255, 200, 200);
            CompareChangedColor = Color.FromArgb(255, 240, 180);
            CompareLineColor = Color.FromArgb(150, 150, 150);
            CompareMarkerColor = Color.FromArgb(0, 0, 200);
            Font baseFont = SystemFonts.DefaultFont;
            CustomTextFont = DefaultFont(baseFont, FontStyle.Regular);
            CustomElementFont = DefaultFont(baseFont, FontStyle.Bold);
            CustomAttributeFont = DefaultFont(baseFont, FontStyle.Italic);
            CustomCommentFont = DefaultFont(baseFont, FontStyle.Italic);
            CustomHeaderFont = DefaultFont(baseFont, FontStyle.Bold);
            CustomEditorFont = DefaultFont(baseFont, FontStyle.Regular);
            CustomSchemaTreeFont = DefaultFont(baseFont, FontStyle.Regular);
            CustomErrorListFont = DefaultFont(baseFont, FontStyle.Regular);
            ShowRowLineStandard = true;
            ShowRowLineCompare = true;
            ShowRowLineValidation = true;
            WrapCellText = false;
            ShowExpandButton = true;
            ShowEditHorizontalScrollBar = false;
            ShowEditVerticalScrollBar = true;
            NormalizeSpaceOnSave = false;
            RemoveEmptyElements = false;
            ShortEmptyNewTags = true;
            ShortEmptyAllTags = false;
            EscapeSpecialChars = false;
            EscapeQuotes = false;
            EscapeApostrophes = false;
            EscapeCarriageReturns = false;
            EscapeLineFeeds = false;
            EscapeCustomChars = false;
            LineBreakIndex = 0;
            IndentTabCount = 1;
            IndentSpaceCount = 2;
            IndentText = "\t";
            CustomEscapeText = "";
        }

        void ResetViewSettings()
        {
            PreserveSpaceMode = false;
            EditTextNodes = true;
            ShowSpacePreserve = true;
            CollapseOnEdit = false;
            EnhancedHover = true;
            SyncColumnWidths = false;
            AutoSizeColumns = true;
            SelectOnClick = true;
            SelectOnRebuild = true;
            TypeToEdit = true;
            VariableRowHeights = true;
            ShowWaitCursor = true;
            ZoomEnabled = true;
            SyncScrolling = true;
            AllowEditing = true;
            AllowInsert = true;
            AllowDelete = true;
            AllowUpdate = true;
            AllowInsertInGroups = true;
            AllowInTablesWithParent = true;
            AllowMoveInTables = true;
            DeleteInTables = true;
            AllowDragDrop = true;
            AllowCheckBoxes = true;
            AllowMouseSelection = true;
            EnableContextMenu = true;
            KeyboardEnabled = true;
            OutlineEnabled = true;
            SaveEnabled = true;
            PrintEnabled = true;
            UndoEnabled = true;
            CommentConversionEnabled = true;
            ShowGroupLinesIdle = true;
            ShowGroupLinesFocused = true;
            ShowGroupLinesDirty = true;
            UseIndexBase = false;
            IsBatchUpdate = false;
            ReloadPending = false;
            ShowToolbar = true;
            ShowStatusBar = true;
            ShowTextTab = true;
            AllowDocking = true;
            IsSubTable = false;
            ShowRowNumbers = true;
            ShowColumnNumbers = true;
            ShowNamespaces = true;
            ShowComments = true;
            ShowProcessingInstructions = true;
            ShowDeclaration = true;
            ShowCData = true;
            ShowDocType = true;
            ShowToolTips = true;
            ShowGridLines = true;
            ShowRowHeaders = true;
            ShowAttributes = true;
            AutoExpand = true;
            SpellCheck = true;
            FirstColumnWidth = 30;
            MinColumnWidth = 20;
            NameColumnWidth = 100;
            IndexBase = 1;
            IndexLimit = 9;
            float scale = DpiX > 0 ? DpiX / TableConstants.DpiBase : 1f;
            CellPaddingX = (int)Math.Round(2 * scale);
            CellPaddingY = (int)Math.Round(1 * scale);
            IconWidth = (int)Math.Round(16 * scale);
            ExpanderWidth = (int)Math.Round(12 * scale);
            ExpanderHeight = (int)Math.Round(12 * scale);
            ExpanderPadding = (int)Math.Round(2 * scale);
            CheckBoxLeft = (int)Math.Round(2 * scale);
            CheckBoxTop = (int)Math.Round(2 * scale);
            CheckBoxWidth = (int)Math.Round(13 * scale);
            CheckBoxHeight = (int)Math.Round(13 * scale);
            ResizeCursor = Cursors.SizeWE;
            CheckBoxCursor = Cursors.Hand;
            ExpanderCursor = Cursors.Hand;
            GroupCursor = Cursors.Hand;
            MoveCursor = Cursors.SizeAll;
            GroupSelectCursor = Cursors.Arrow;
            ColumnSelectCursor = Cursors.Arrow;
        }

        void CopySchemeSettings(EditorSettings source)
        {
            TextColor = source.TextColor;
            SelectedTextColor = source.SelectedTextColor;
            BackgroundColor = source.BackgroundColor;
            SelectedBackgroundColor = source.SelectedBackgroundColor;
            HeaderColor = source.HeaderColor;
            SelectedHeaderColor = source.SelectedHeaderColor;
            AttributeColor = source.AttributeColor;
            SelectedAttributeColor = source.SelectedAttributeColor;
            GridLineColor = source.GridLineColor;
            CommentColor = source.CommentColor;
            SelectedCommentColor = source.SelectedCommentColor;
            EditTextColor = source.EditTextColor;
            EditBackgroundColor = source.EditBackgroundColor;
            EditSelectionTextColor = source.EditSelectionTextColor;
            EditSelectionBackgroundColor = source.EditSelectionBackgroundColor;
            HighlightTextColor = source.HighlightTextColor;
            HighlightBackgroundColor = source.HighlightBackgroundColor;
            JsonSignColor = source.JsonSignColor;
            SelectedJsonSignColor = source.SelectedJsonSignColor;
            ValidationErrorColor = source.ValidationErrorColor;
            CompareAddedColor = source.CompareAddedColor;
            CompareRemovedColor = source.CompareRemovedColor;
            CompareChangedColor = source.CompareChangedColor;
            CompareLineColor = source.CompareLineColor;
            CompareMarkerColor = source.CompareMarkerColor;
            CustomTextFont = source.CustomTextFont;
            CustomElementFont = source.CustomElementFont;
            CustomAttributeFont = source.CustomAttributeFont;
            CustomCommentFont = source.CustomCommentFont;
            CustomHeaderFont = source.CustomHeaderFont;
            CustomEditorFont = source.CustomEditorFont;
            CustomSchemaTreeFont = source.CustomSchemaTreeFont;
            CustomErrorListFont = source.CustomErrorListFont;
            ShowRowLineStandard = source.ShowRowLineStandard;
            ShowRowLineCompare = source.ShowRowLineCompare;
            ShowRowLineValidation = source.ShowRowLineValidation;
            WrapCellText = source.WrapCellText;
            ShowExpandButton = source.ShowExpandButton;
            ShowEditHorizontalScrollBar = source.ShowEditHorizontalScrollBar;
            ShowEditVerticalScrollBar = source.ShowEditVerticalScrollBar;
            NormalizeSpaceOnSave = source.NormalizeSpaceOnSave;
            RemoveEmptyElements = source.RemoveEmptyElements;
            ShortEmptyNewTags = source.ShortEmptyNewTags;
            ShortEmptyAllTags = source.ShortEmptyAllTags;
            EscapeSpecialChars = source.EscapeSpecialChars;
            EscapeQuotes = source.EscapeQuotes;
            EscapeApostrophes = source.EscapeApostrophes;
            EscapeCarriageReturns = source.EscapeCarriageReturns;
            EscapeLineFeeds = source.EscapeLineFeeds;
            EscapeCustomChars = source.EscapeCustomChars;
            LineBreakIndex = source.LineBreakIndex;
            IndentTabCount = source.IndentTabCount;
            IndentSpaceCount = source.IndentSpaceCount;
            IndentText = source.IndentText;
            CustomEscapeText = source.CustomEscapeText;
        }

        void CopyViewSettings(EditorSettings source)
        {
            PreserveSpaceMode = source.PreserveSpaceMode;
            EditTextNodes = source.EditTextNodes;
            ShowSpacePreserve = source.ShowSpacePreserve;
            CollapseOnEdit = source.CollapseOnEdit;
            EnhancedHover = source.EnhancedHover;
            SyncColumnWidths = source.SyncColumnWidths;
            AutoSizeColumns = source.AutoSizeColumns;
            SelectOnClick = source.SelectOnClick;
            SelectOnRebuild = source.SelectOnRebuild;
            TypeToEdit = source.TypeToEdit;
            VariableRowHeights = source.VariableRowHeights;
            ShowWaitCursor = source.ShowWaitCursor;
            ZoomEnabled = source.ZoomEnabled;
            SyncScrolling = source.SyncScrolling;
            AllowEditing = source.AllowEditing;
            AllowInsert = source.AllowInsert;
            AllowDelete = source.AllowDelete;
            AllowUpdate = source.AllowUpdate;
            AllowInsertInGroups = source.AllowInsertInGroups;
            AllowInTablesWithParent = source.AllowInTablesWithParent;
            AllowMoveInTables = source.AllowMoveInTables;
            DeleteInTables = source.DeleteInTables;
            AllowDragDrop = source.AllowDragDrop;
            AllowCheckBoxes = source.AllowCheckBoxes;
            AllowMouseSelection = source.AllowMouseSelection;
            EnableContextMenu = source.EnableContextMenu;
            KeyboardEnabled = source.KeyboardEnabled;
            OutlineEnabled = source.OutlineEnabled;
            SaveEnabled = source.SaveEnabled;
            PrintEnabled = source.PrintEnabled;
            UndoEnabled = source.UndoEnabled;
            CommentConversionEnabled = source.CommentConversionEnabled;
            ShowGroupLinesIdle = source.ShowGroupLinesIdle;
            ShowGroupLinesFocused = source.ShowGroupLinesFocused;
            ShowGroupLinesDirty = source.ShowGroupLinesDirty;
            UseIndexBase = source.UseIndexBase;
            IsBatchUpdate = source.IsBatchUpdate;
            ReloadPending = source.ReloadPending;
            ShowToolbar = source.ShowToolbar;
            ShowStatusBar = source.ShowStatusBar;
            ShowTextTab = source.ShowTextTab;
            AllowDocking = source.AllowDocking;
            IsSubTable = source.IsSubTable;
            ShowRowNumbers = source.ShowRowNumbers;
            ShowColumnNumbers = source.ShowColumnNumbers;
            ShowNamespaces = source.ShowNamespaces;
            ShowComments = source.ShowComments;
            ShowProcessingInstructions = source.ShowProcessingInstructions;
            ShowDeclaration = source.ShowDeclaration;
            ShowCData = source.ShowCData;
            ShowDocType = source.ShowDocType;
            ShowToolTips = source.ShowToolTips;
            ShowGridLines = source.ShowGridLines;
            ShowRowHeaders = source.ShowRowHeaders;
            ShowAttributes = source.ShowAttributes;
            AutoExpand = source.AutoExpand;
            SpellCheck = source.SpellCheck;
            FirstColumnWidth = source.FirstColumnWidth;
            MinColumnWidth = source.MinColumnWidth;
            NameColumnWidth = source.NameColumnWidth;
            IndexBase = source.IndexBase;
            IndexLimit = source.IndexLimit;
            CellPaddingX = source.CellPaddingX;
            CellPaddingY = source.CellPaddingY;
            IconWidth = source.IconWidth;
            ExpanderWidth = source.ExpanderWidth;
            ExpanderHeight = source.ExpanderHeight;
            ExpanderPadding = source.ExpanderPadding;
            CheckBoxLeft = source.CheckBoxLeft;
            CheckBoxTop = source.CheckBoxTop;
            CheckBoxWidth = source.CheckBoxWidth;
            CheckBoxHeight = source.CheckBoxHeight;
            ResizeCursor = source.ResizeCursor;
            CheckBoxCursor = source.CheckBoxCursor;
            ExpanderCursor = source.ExpanderCursor;
            GroupCursor = source.GroupCursor;
            MoveCursor = source.MoveCursor;
            GroupSelectCursor = source.GroupSelectCursor;
            ColumnSelectCursor = source.ColumnSelectCursor;
        }

        Font DefaultFont(Font baseFont, FontStyle style)
        {
            if (fontFactory != null)
            {
                return fontFactory.CreateFont(baseFont.FontFamily.Name, baseFont.SizeInPoints, style);
            }
            return new Font(baseFont.FontFamily, baseFont.SizeInPoints, style);
        }

        /// <summary>
        /// font scaled by factor; a factor of 1 gives the font itself
        /// </summary>
        Font ZoomFont(Font font, float factor)
        {
            if (factor == 1f)
            {
                return font;
            }
            Font zoomed = new Font(font.FontFamily, Math.Max(1f, font.SizeInPoints * factor), font.Style, GraphicsUnit.Point);
            ownFonts.Add(zoomed);
            return zoomed;
        }

        /// <summary>
        /// Makes the fonts in use from the chosen ones and the zoom, and the sizes and colours
        /// that follow from them. Runs after a font, the zoom or the index limit changed.
        /// </summary>
        public void CreateFonts()
        {
            TextFont = ZoomFont(CustomTextFont, gridZoom);
            ElementFont = ZoomFont(CustomElementFont, gridZoom);
            AttributeFont = ZoomFont(CustomAttributeFont, gridZoom);
            CommentFont = ZoomFont(CustomCommentFont, gridZoom);
            HeaderFont = ZoomFont(CustomHeaderFont, gridZoom);
            EditorFont = ZoomFont(CustomEditorFont, editorZoom);
            SchemaTreeFont = CustomSchemaTreeFont;
            ErrorListFont = CustomErrorListFont;
            IndexFont = new Font(TextFont.FontFamily, Math.Max(1f, TextFont.SizeInPoints * 0.8f), FontStyle.Regular, GraphicsUnit.Point);
            ownFonts.Add(IndexFont);
            RowHeight = Math.Max(TextFont.Height, ElementFont.Height) + 2 * CellPaddingY;
            IndexColumnWidth = TextRenderer.MeasureText(IndexLimit.ToString(CultureInfo.InvariantCulture), IndexFont).Width + CellPaddingX;
            UpdateColors();
        }

        /// <summary>
        /// Makes the colours that follow from the chosen ones.
        /// </summary>
        public void UpdateColors()
        {
            EmptyRowColor = BackgroundColor;
            EmptyAreaColor = SystemColors.AppWorkspace;
            SelectedGridLineColor = ControlPaint.Dark(SelectedBackgroundColor);
            GroupLineColor = ControlPaint.Dark(GridLineColor);
            GroupBaseLineColor = BackgroundColor;
            SelectionBorderColor = SelectedBackgroundColor;
            BorderColor = TextColor;
            ExpanderBackColor = BackgroundColor;
            ExpanderAlternateBackColor = HeaderColor;
            ExpanderSelectedBackColor = SelectedBackgroundColor;
            ExpanderLightBorderColor = ControlPaint.LightLight(GridLineColor);
            ExpanderDarkBorderColor = ControlPaint.Dark(GridLineColor);
            ExpanderSignColor = TextColor;
        }

        /// <summary>
        /// Zooms the fonts one step in (factor 1.2) or out (factor 0.8); with editorOnly only the
        /// font of the text view. False when the zoom is at its limit (1/4 to 4 times) and
        /// nothing changed.
        /// </summary>
        public bool ChangeZoom(bool zoomIn, bool editorOnly)
        {
            float step = zoomIn ? 1.2f : 0.8f;
            float newEditorZoom = editorZoom * step;
            float newGridZoom = editorOnly ? gridZoom : gridZoom * step;
            if (newEditorZoom < 0.25f || newEditorZoom > 4f || newGridZoom < 0.25f || newGridZoom > 4f)
            {
                return false;
            }
            editorZoom = newEditorZoom;
            gridZoom = newGridZoom;
            CreateFonts();
            return true;
        }

        /// <summary>
        /// Applies the fonts of the main window's schema tree and error list.
        /// </summary>
        public void ApplyTo(MainForm form)
        {
            if (form == null)
            {
                return;
            }
            if (form.LeftPane != null)
            {
                form.LeftPane.Font = SchemaTreeFont;
            }
            if (form.ItemsTertiary != null)
            {
                form.ItemsTertiary.Font = ErrorListFont;
            }
        }

        /// <summary>
        /// The line break written: CR LF, LF or CR by LineBreakIndex.
        /// </summary>
        public string LineBreak
        {
            get
            {
                switch (LineBreakIndex)
                {
                    case 1:
                        return "\n";
                    case 2:
                        return "\r";
                    default:
                        return "\r\n";
                }
            }
        }

        /// <summary>
        /// The indent character (tab or space).
        /// </summary>
        public char IndentChar
        {
            get
            {
                return string.IsNullOrEmpty(IndentText) ? '\t' : IndentText[0];
            }
        }

        /// <summary>
        /// Indent characters per step for IndentChar.
        /// </summary>
        public int IndentCount
        {
            get
            {
                return IndentChar == '\t' ? IndentTabCount : IndentSpaceCount;
            }
        }

        /// <summary>
        /// The code points of CustomEscapeText, each once.
        /// </summary>
        public List<long> CustomEscapeCodes
        {
            get
            {
                List<long> codes = new List<long>();
                string text = CustomEscapeText ?? "";
                for (int i = 0; i < text.Length; i++)
                {
                    long code;
                    if (char.IsHighSurrogate(text, i) && i + 1 < text.Length && char.IsLowSurrogate(text, i + 1))
                    {
                        code = char.ConvertToUtf32(text[i], text[i + 1]);
                        i++;
                    }
                    else
                    {
                        code = text[i];
                    }
                    if (!codes.Contains(code))
                    {
                        codes.Add(code);
                    }
                }
                return codes;
            }
        }

        /// <summary>
        /// Writes the characters of text that the scheme escapes as references: with useSettings
        /// '>' (EscapeSpecialChars), quotes, apostrophes, CR, LF and the custom characters as
        /// the switches say, with useDocumentCodes also the characters the document itself wrote
        /// as character references (protector.codePoints). True when text changed.
        /// </summary>
        public bool EscapeText(ref string text, XmlEntityProtector protector, bool useSettings, bool useDocumentCodes)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            List<long> codes = new List<long>();
            if (useDocumentCodes && protector != null && protector.codePoints != null)
            {
                foreach (long code in protector.codePoints)
                {
                    // the markers above 0xF0000 stand for no character of the text
                    if (code >= 0 && code < 0xF0000 && !codes.Contains(code))
                    {
                        codes.Add(code);
                    }
                }
            }
            if (useSettings)
            {
                if (EscapeCarriageReturns && !codes.Contains(13))
                {
                    codes.Add(13);
                }
                if (EscapeLineFeeds && !codes.Contains(10))
                {
                    codes.Add(10);
                }
                if (EscapeCustomChars)
                {
                    foreach (long code in CustomEscapeCodes)
                    {
                        if (!codes.Contains(code))
                        {
                            codes.Add(code);
                        }
                    }
                }
            }
            System.Text.StringBuilder result = new System.Text.StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                int code = c;
                int length = 1;
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    code = char.ConvertToUtf32(c, text[i + 1]);
                    length = 2;
                }
                if (useSettings && c == '>' && EscapeSpecialChars)
                {
                    result.Append("&gt;");
                }
                else if (useSettings && c == '"' && EscapeQuotes)
                {
                    result.Append("&quot;");
                }
                else if (useSettings && c == '\'' && EscapeApostrophes)
                {
                    result.Append("&apos;");
                }
                else if (codes.Contains(code) && !UiHelper.IsPredefinedEscape(code))
                {
                    result.Append("&#x").Append(code.ToString("X", CultureInfo.InvariantCulture)).Append(';');
                }
                else
                {
                    result.Append(text, i, length);
                }
                i += length - 1;
            }
            string escaped = result.ToString();
            bool changed = escaped != text;
            text = escaped;
            return changed;
        }

        /// <summary>
        /// Reads the scheme schemaName from the settings document; values it lacks keep theirs.
        /// </summary>
        public void Load(XmlDocument document, string schemaName)
        {
            Name = schemaName;
            XmlNode node = FindSchema(document, schemaName);
            if (node != null)
            {
                TextColor = GetColorValue(node, "TextColor", TextColor);
                SelectedTextColor = GetColorValue(node, "SelectedTextColor", SelectedTextColor);
                BackgroundColor = GetColorValue(node, "BackgroundColor", BackgroundColor);
                SelectedBackgroundColor = GetColorValue(node, "SelectedBackgroundColor", SelectedBackgroundColor);
                HeaderColor = GetColorValue(node, "HeaderColor", HeaderColor);
                SelectedHeaderColor = GetColorValue(node, "SelectedHeaderColor", SelectedHeaderColor);
                AttributeColor = GetColorValue(node, "AttributeColor", AttributeColor);
                SelectedAttributeColor = GetColorValue(node, "SelectedAttributeColor", SelectedAttributeColor);
                GridLineColor = GetColorValue(node, "GridLineColor", GridLineColor);
                CommentColor = GetColorValue(node, "CommentColor", CommentColor);
                SelectedCommentColor = GetColorValue(node, "SelectedCommentColor", SelectedCommentColor);
                EditTextColor = GetColorValue(node, "EditTextColor", EditTextColor);
                EditBackgroundColor = GetColorValue(node, "EditBackgroundColor", EditBackgroundColor);
                EditSelectionTextColor = GetColorValue(node, "EditSelectionTextColor", EditSelectionTextColor);
                EditSelectionBackgroundColor = GetColorValue(node, "EditSelectionBackgroundColor", EditSelectionBackgroundColor);
                HighlightTextColor = GetColorValue(node, "HighlightTextColor", HighlightTextColor);
                HighlightBackgroundColor = GetColorValue(node, "HighlightBackgroundColor", HighlightBackgroundColor);
                JsonSignColor = GetColorValue(node, "JsonSignColor", JsonSignColor);
                SelectedJsonSignColor = GetColorValue(node, "SelectedJsonSignColor", SelectedJsonSignColor);
                ValidationErrorColor = GetColorValue(node, "ValidationErrorColor", ValidationErrorColor);
                CompareAddedColor = GetColorValue(node, "CompareAddedColor", CompareAddedColor);
                CompareRemovedColor = GetColorValue(node, "CompareRemovedColor", CompareRemovedColor);
                CompareChangedColor = GetColorValue(node, "CompareChangedColor", CompareChangedColor);
                CompareLineColor = GetColorValue(node, "CompareLineColor", CompareLineColor);
                CompareMarkerColor = GetColorValue(node, "CompareMarkerColor", CompareMarkerColor);
                CustomTextFont = GetFontValue(node, "TextFont", CustomTextFont);
                CustomElementFont = GetFontValue(node, "ElementFont", CustomElementFont);
                CustomAttributeFont = GetFontValue(node, "AttributeFont", CustomAttributeFont);
                CustomCommentFont = GetFontValue(node, "CommentFont", CustomCommentFont);
                CustomHeaderFont = GetFontValue(node, "HeaderFont", CustomHeaderFont);
                CustomEditorFont = GetFontValue(node, "EditorFont", CustomEditorFont);
                CustomSchemaTreeFont = GetFontValue(node, "SchemaTreeFont", CustomSchemaTreeFont);
                CustomErrorListFont = GetFontValue(node, "ErrorListFont", CustomErrorListFont);
                ShowRowLineStandard = GetBoolValue(node, "ShowRowLineStandard", ShowRowLineStandard);
                ShowRowLineCompare = GetBoolValue(node, "ShowRowLineCompare", ShowRowLineCompare);
                ShowRowLineValidation = GetBoolValue(node, "ShowRowLineValidation", ShowRowLineValidation);
                WrapCellText = GetBoolValue(node, "WrapCellText", WrapCellText);
                ShowExpandButton = GetBoolValue(node, "ShowExpandButton", ShowExpandButton);
                ShowEditHorizontalScrollBar = GetBoolValue(node, "ShowEditHorizontalScrollBar", ShowEditHorizontalScrollBar);
                ShowEditVerticalScrollBar = GetBoolValue(node, "ShowEditVerticalScrollBar", ShowEditVerticalScrollBar);
                NormalizeSpaceOnSave = GetBoolValue(node, "NormalizeSpaceOnSave", NormalizeSpaceOnSave);
                RemoveEmptyElements = GetBoolValue(node, "RemoveEmptyElements", RemoveEmptyElements);
                ShortEmptyNewTags = GetBoolValue(node, "ShortEmptyNewTags", ShortEmptyNewTags);
                ShortEmptyAllTags = GetBoolValue(node, "ShortEmptyAllTags", ShortEmptyAllTags);
                EscapeSpecialChars = GetBoolValue(node, "EscapeSpecialChars", EscapeSpecialChars);
                EscapeQuotes = GetBoolValue(node, "EscapeQuotes", EscapeQuotes);
                EscapeApostrophes = GetBoolValue(node, "EscapeApostrophes", EscapeApostrophes);
                EscapeCarriageReturns = GetBoolValue(node, "EscapeCarriageReturns", EscapeCarriageReturns);
                EscapeLineFeeds = GetBoolValue(node, "EscapeLineFeeds", EscapeLineFeeds);
                EscapeCustomChars = GetBoolValue(node, "EscapeCustomChars", EscapeCustomChars);
                LineBreakIndex = GetIntValue(node, "LineBreakIndex", LineBreakIndex);
                IndentTabCount = GetIntValue(node, "IndentTabCount", IndentTabCount);
                IndentSpaceCount = GetIntValue(node, "IndentSpaceCount", IndentSpaceCount);
                IndentText = GetStringValue(node, "IndentText", IndentText);
                CustomEscapeText = GetStringValue(node, "CustomEscapeText", CustomEscapeText);
            }
            CreateFonts();
        }

        /// <summary>
        /// Writes the scheme into the settings document as /Root/Schema[@Name=schemaName].
        /// </summary>
        public void SaveSchema(XmlDocument document, string schemaName)
        {
            XmlNode node = FindSchema(document, schemaName);
            if (node == null)
            {
                XmlElement element = document.CreateElement("Schema");
                element.SetAttribute("Name", schemaName);
                document.DocumentElement.AppendChild(element);
                node = element;
            }
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Font));
            GetOrCreateNode(node, "TextColor").InnerText = TextColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "SelectedTextColor").InnerText = SelectedTextColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "BackgroundColor").InnerText = BackgroundColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "SelectedBackgroundColor").InnerText = SelectedBackgroundColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "HeaderColor").InnerText = HeaderColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "SelectedHeaderColor").InnerText = SelectedHeaderColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "AttributeColor").InnerText = AttributeColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "SelectedAttributeColor").InnerText = SelectedAttributeColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "GridLineColor").InnerText = GridLineColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "CommentColor").InnerText = CommentColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "SelectedCommentColor").InnerText = SelectedCommentColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "EditTextColor").InnerText = EditTextColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "EditBackgroundColor").InnerText = EditBackgroundColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "EditSelectionTextColor").InnerText = EditSelectionTextColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "EditSelectionBackgroundColor").InnerText = EditSelectionBackgroundColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "HighlightTextColor").InnerText = HighlightTextColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "HighlightBackgroundColor").InnerText = HighlightBackgroundColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "JsonSignColor").InnerText = JsonSignColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "SelectedJsonSignColor").InnerText = SelectedJsonSignColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "ValidationErrorColor").InnerText = ValidationErrorColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "CompareAddedColor").InnerText = CompareAddedColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "CompareRemovedColor").InnerText = CompareRemovedColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "CompareChangedColor").InnerText = CompareChangedColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "CompareLineColor").InnerText = CompareLineColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "CompareMarkerColor").InnerText = CompareMarkerColor.ToArgb().ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "TextFont").InnerText = converter.ConvertToString(null, CultureInfo.InvariantCulture, CustomTextFont);
            GetOrCreateNode(node, "ElementFont").InnerText = converter.ConvertToString(null, CultureInfo.InvariantCulture, CustomElementFont);
            GetOrCreateNode(node, "AttributeFont").InnerText = converter.ConvertToString(null, CultureInfo.InvariantCulture, CustomAttributeFont);
            GetOrCreateNode(node, "CommentFont").InnerText = converter.ConvertToString(null, CultureInfo.InvariantCulture, CustomCommentFont);
            GetOrCreateNode(node, "HeaderFont").InnerText = converter.ConvertToString(null, CultureInfo.InvariantCulture, CustomHeaderFont);
            GetOrCreateNode(node, "EditorFont").InnerText = converter.ConvertToString(null, CultureInfo.InvariantCulture, CustomEditorFont);
            GetOrCreateNode(node, "SchemaTreeFont").InnerText = converter.ConvertToString(null, CultureInfo.InvariantCulture, CustomSchemaTreeFont);
            GetOrCreateNode(node, "ErrorListFont").InnerText = converter.ConvertToString(null, CultureInfo.InvariantCulture, CustomErrorListFont);
            GetOrCreateNode(node, "ShowRowLineStandard").InnerText = Convert.ToInt32(ShowRowLineStandard).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "ShowRowLineCompare").InnerText = Convert.ToInt32(ShowRowLineCompare).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "ShowRowLineValidation").InnerText = Convert.ToInt32(ShowRowLineValidation).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "WrapCellText").InnerText = Convert.ToInt32(WrapCellText).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "ShowExpandButton").InnerText = Convert.ToInt32(ShowExpandButton).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "ShowEditHorizontalScrollBar").InnerText = Convert.ToInt32(ShowEditHorizontalScrollBar).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "ShowEditVerticalScrollBar").InnerText = Convert.ToInt32(ShowEditVerticalScrollBar).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "NormalizeSpaceOnSave").InnerText = Convert.ToInt32(NormalizeSpaceOnSave).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "RemoveEmptyElements").InnerText = Convert.ToInt32(RemoveEmptyElements).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "ShortEmptyNewTags").InnerText = Convert.ToInt32(ShortEmptyNewTags).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "ShortEmptyAllTags").InnerText = Convert.ToInt32(ShortEmptyAllTags).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "EscapeSpecialChars").InnerText = Convert.ToInt32(EscapeSpecialChars).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "EscapeQuotes").InnerText = Convert.ToInt32(EscapeQuotes).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "EscapeApostrophes").InnerText = Convert.ToInt32(EscapeApostrophes).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "EscapeCarriageReturns").InnerText = Convert.ToInt32(EscapeCarriageReturns).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "EscapeLineFeeds").InnerText = Convert.ToInt32(EscapeLineFeeds).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "EscapeCustomChars").InnerText = Convert.ToInt32(EscapeCustomChars).ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "LineBreakIndex").InnerText = LineBreakIndex.ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "IndentTabCount").InnerText = IndentTabCount.ToString(CultureInfo.InvariantCulture);
            GetOrCreateNode(node, "IndentSpaceCount").InnerText = IndentSpaceCount.ToString(CultureInfo.InvariantCulture);
            XmlElement indentNode = (XmlElement)GetOrCreateNode(node, "IndentText");
            // The indent is only blanks or a tab, which a settings reader that drops whitespace
            // would lose; xml:space keeps it.
            indentNode.SetAttribute("xml:space", "preserve");
            indentNode.InnerText = IndentText;
            GetOrCreateNode(node, "CustomEscapeText").InnerText = CustomEscapeText;
        }

        /// <summary>
        /// Disposes the zoomed fonts this object made.
        /// </summary>
        public void Dispose()
        {
            foreach (Font font in ownFonts)
            {
                font.Dispose();
            }
            ownFonts.Clear();
        }
    }
}
