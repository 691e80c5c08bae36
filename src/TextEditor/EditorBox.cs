/*
 * EditorBox is a RichTextBox that paints itself and keeps its own scroll bars, document buffer,
 * undo stack and selection state. Initialize must run once after construction: it wires input and
 * focus handlers, adds the bars and a cover box to the host control, applies font and colors, and
 * ends with ResetState, which is also the path back to an empty document. BuildRenderResult and
 * ComputeVisibleRows both run Buffer.Search, limited to the selection when the frame is in
 * selection mode. Dispose tears down in a fixed order: RefreshMarkers closes the converter,
 * DetachEvents unhooks handlers and deregisters the editor, and ReleaseResources drops references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using XmlEditor;
using Message = System.Windows.Forms.Message;
using Timer = System.Windows.Forms.Timer;

namespace TextEditor {
    [ToolboxItem(false)]
    public partial class EditorBox : RichTextBox {
        /// <summary>
        /// Initialize reads this, so it must be set beforehand; it decides whether drag, selection
        /// and focus handlers are hooked and whether the vertical bar and cover start visible.
        /// </summary>
        internal bool IsEmbedded;
        public XmlEditor.XmlGridEditor Context;
        /// <summary>
        /// Parent that receives the scroll bars and cover and sets the editor's size; when null,
        /// those steps and the Resize hook are skipped.
        /// </summary>
        Control hostControl;
        Label statusLabel;
        SaveBuffer saveBuffer;
        TextFormatFlags textFormatFlags;
        private int zoomStep = 1;
        internal BorderedVScrollBar VerticalBar;
        PictureBox scrollBarCover;
        private int leftMargin = 3;
        public DocumentLoader Converter;
        public UndoStack Renderer;
        public XmlEditor.DiffView Engine;
        TextDocument Buffer;
        BorderedHScrollBar horizontalBar;
        internal bool isDisposed = false;
        bool isUpdating;
        bool isClosing;
        internal bool showGutter = true;
        internal bool showRuler = true;
        public int[] LineOffsets;
        public int[] lineHeights;
        public int[] lineWidths;
        private int locationToken = -1;
        int startLine;
        int columnOffset;
        int visibleRows;
        int bottomMargin;
        double HorizontalRatio;
        double VerticalRatio = -1;
        string LastKeyText = "";
        public bool FloatingScrollBar;
        string[] LineTexts;
        byte[] preamble = new byte[0];
        int[] AnchorLines = new int[2];
        int[] CaretLines = new int[2];
        int[] AnchorColumns = new int[2];
        int[] CaretColumns = new int[2];
        bool[] rangeDirty = { false, false };
        bool[] rangeFlagged = { true, false };
        int inputDelay = 200;
        internal int[] lineRangeStarts;
        internal int[] lineRangeEnds;
        internal int[] lineMarkers;
        int[] lineSpacing;
        int currentLine;
        /// <summary>
        /// These five lists are recreated together in ResetState and cleared in ReleaseResources.
        /// </summary>
        List<long> cacheKeys;
        List<int> cacheResults;
        List<int> cacheStarts;
        List<int> cacheEnds;
        List<int> cacheExtras;
        private bool isFirstLoad = true;
        public System.Text.Encoding FileEncoding;
        int zoomLevel;
        string fallbackText;
        bool isComposing;
        int marginLeft = 0;
        int marginTop = 0;
        int marginRight = 0;
        int marginBottom = 0;
        int dragAnchor = 0;
        bool isDragging = false;
        private string fontName;
        private Font currentFont;
        bool isOverwrite = false;
        private int wheelLines;
        private int wheelDelta;
        int mouseDownX;
        int mouseDownY;
        private bool isMouseDown = false;
        private bool IsMouseSelecting = false;
        Thread renderThread = null;
        bool isValidating = false;
        /// <summary>
        /// Created in Initialize and stopped on every tick, so each start yields one tick; disposed
        /// in DetachEvents.
        /// </summary>
        Timer deferTimer;
        int charCount;
        int baseLineHeight;
        int tabSize;
        int endLine;
        bool wrapEnabled;
        bool altNavigation;
        int caretColumnOffset;
        bool keepSelection = true;
        int preambleLength;
        bool isSyncing;
        bool isInitialized;
        internal bool isPainting;
        int cacheVersion;
        int maxCacheSize = 100;
        public bool EnableShortcuts;
        public bool EnableCompletion;

        /// <summary>
        /// A fresh GUID name keeps the child names built from it, such as Name + "HScrollBar",
        /// distinct when several editors share one host.
        /// </summary>
        public EditorBox() {
            this.Name = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The isDisposed guard turns repeated calls into no-ops; managed teardown runs only when
        /// disposing, and RefreshMarkers closes the converter before ReleaseResources disposes it.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!isDisposed) {
                if (disposing) {
                    RefreshMarkers();
                    DetachEvents();
                    ReleaseResources();
                }
                isDisposed = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Passing false skips the managed teardown, so the finalizer touches no other managed
        /// objects.
        /// </summary>
        ~EditorBox() {
            Dispose(false);
        }

        /// <summary>
        /// The editor's height is the host's height minus marginBottom; for a host 400 pixels tall
        /// and marginBottom 20, the editor gets 380.
        /// </summary>
        public void Initialize(XmlEditor.XmlGridEditor editor, Control host, int marginBottom, Label label) {
            Context = editor;
            hostControl = host;
            statusLabel = label;
            bottomMargin = marginBottom;
            zoomLevel = 0;

            // NoPrefix keeps an ampersand as a literal character, ExpandTabs expands tabs, and
            // NoPadding removes the side padding TextRenderer would add when measuring or drawing.
            textFormatFlags = TextFormatFlags.Default;
            textFormatFlags |= TextFormatFlags.NoPrefix;
            textFormatFlags |= TextFormatFlags.ExpandTabs;
            textFormatFlags |= TextFormatFlags.NoPadding;

            deferTimer = new Timer();
            deferTimer.Interval = 200;
            deferTimer.Enabled = false;
            deferTimer.Tick += OnDeferTimerTick;

            AcceptsTab = true;
            Font = new Font("Consolas", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
            Location = new Point(0, 0);
            Margin = new Padding(0);
            Multiline = true;
            // The built-in scroll bars are turned off; the custom bars created below stand in for
            // them.
            ScrollBars = RichTextBoxScrollBars.None;
            if (hostControl != null) {
                Size = new Size(hostControl.Width, (hostControl.Height - bottomMargin));
            }
            DetectUrls = false;
            Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right)));
            TabIndex = 0;
            WordWrap = false;

            KeyDown += HandleKeyDown;
            KeyPress += OnKeyPressRecord;
            MouseDown += OnMouseDownSelect;
            MouseMove += OnMouseDragSelect;
            MouseUp += OnRightClickMenu;
            MouseLeave += OnSelectionDragEnded;
            MouseWheel += OnMouseWheelScroll;
            MouseDoubleClick += OnClickPlaceCaret;
            // Resize is hooked only with a host, since the layout it drives is sized against the
            // host.
            if (hostControl != null) {
                Resize += OnLayoutChanged;
            }
            TextChanged += HandleTextInput;
            // These handlers are added only for a non-embedded editor; DetachEvents later removes
            // them all regardless, which is harmless for handlers never added.
            if (!IsEmbedded) {
                AllowDrop = true;
                SelectionChanged += OnDeferredRefresh;
                DragDrop += OnDragEnterEditor;
                DragEnter += OnDragDropEditor;
                LostFocus += OnInvalidateRequested;
                GotFocus += OnTextChangedRefresh;
            }
            // With the control's own drag-and-drop off, drops reach the DragDrop and DragEnter
            // handlers hooked above.
            EnableAutoDragDrop = false;

            // The horizontal bar sits just under the editor at Top + Height, spans its width, and
            // starts hidden.
            horizontalBar = new BorderedHScrollBar();
            horizontalBar.Maximum = 10000;
            horizontalBar.SmallChange = 10;
            horizontalBar.LargeChange = 100;
            horizontalBar.Name = Name + "HScrollBar";
            horizontalBar.Location = new Point(Left, Top + Height);
            horizontalBar.Size = new Size(Width, SystemInformation.HorizontalScrollBarHeight);
            horizontalBar.TabStop = false;
            horizontalBar.Scroll += OnHorizontalScroll;
            horizontalBar.Visible = false;

            // The vertical bar sits at the editor's right edge, Left + Width, and spans its
            // height.
            VerticalBar = new BorderedVScrollBar();
            VerticalBar.SmallChange = 1;
            VerticalBar.LargeChange = 10;
            VerticalBar.Maximum = 10000;
            VerticalBar.Name = Name + "VScrollBar";
            VerticalBar.Location = new Point(Left + Width, Top);
            VerticalBar.Size = new Size(SystemInformation.VerticalScrollBarWidth, Height);
            VerticalBar.TabStop = false;
            VerticalBar.Scroll += OnVerticalScroll;

            // The cover starts at the vertical bar's position with zero width.
            scrollBarCover = new PictureBox();
            scrollBarCover.Name = Name + "VScrollBarPictureBox";
            scrollBarCover.Location = new Point(VerticalBar.Location.X, VerticalBar.Location.Y);
            scrollBarCover.Size = new Size(0, Height);
            scrollBarCover.TabStop = false;
            // In an embedded editor no layout pass places these before RefreshScrollLayout shows
            // the bar for a tall text; Mono would draw the zero-width cover as a 1 pixel line.
            VerticalBar.Visible = scrollBarCover.Visible = !IsEmbedded;

            // The bars and cover are children of the host, not of the editor, so they lie outside
            // the editor's own bounds.
            if (hostControl != null) {
                hostControl.Controls.Add(horizontalBar);
                hostControl.Controls.Add(VerticalBar);
                hostControl.Controls.Add(scrollBarCover);
            }
            ApplyFont(Font);
            if (Context != null) {
                SetBackground(Context.Scheme.BackgroundColor);
                SetForeground(Context.Scheme.TextColor);
            }

            // ResetState runs last, once the bars, font and colors exist, and isInitialized is set
            // only after it returns.
            ResetState();
            isInitialized = true;
        }

        /// <summary>
        /// saveBuffer and Renderer are reused when present, through Reset and ResetTo(-1), and
        /// created only on first use; the Converter is disposed, and buffer, line ranges,
        /// selections, counters, caches and margins are cleared.
        /// </summary>
        private void ResetState() {
            if (saveBuffer != null) {
                saveBuffer.Reset();
            } else {
                // The buffer captures the FileEncoding value current at first use.
                saveBuffer = new SaveBuffer(5000000, FileEncoding, Context);
            }
            if (Converter != null) {
                Converter.Dispose();
                Converter = null;
            }
            lineRangeStarts = null;
            lineRangeEnds = null;
            lineMarkers = null;
            // Segments are cleared before the reference is dropped.
            if (Buffer != null) {
                Buffer.Segments.Clear();
            }
            Buffer = null;

            if (Renderer != null) {
                Renderer.ResetTo(-1);
            } else {
                Renderer = new UndoStack(this);
            }
            // Both selection slots are cleared, the primary one and slot 1.
            ClearSelection();
            ClearSelectionAt(1);
            currentLine = 0;
            charCount = 0;
            zoomLevel = 0;
            baseLineHeight = 0;

            // Fresh empty lists are assigned rather than cleared, so after any reset cacheEnds is
            // non-null again and ReleaseResources will clear all five.
            cacheKeys = new List<long>();
            cacheResults = new List<int>();
            cacheStarts = new List<int>();
            cacheEnds = new List<int>();
            cacheExtras = new List<int>();

            marginLeft = 0;
            marginTop = 0;
            marginRight = 0;
            marginBottom = 0;
        }

        /// <summary>
        /// Closes the Converter without disposing it; Dispose calls this first, before DetachEvents
        /// and ReleaseResources.
        /// </summary>
        public void RefreshMarkers() {
            if (Converter != null) {
                Converter.Close();
            }
        }

        /// <summary>
        /// Each bar is removed from the host only if it is still there. cacheEnds is the one
        /// list set to null, so it is the guard for clearing all five lists, which ResetState
        /// always creates together.
        /// </summary>
        private void ReleaseResources() {
            if (hostControl != null) {
                if (hostControl.Controls.Contains(horizontalBar)) {
                    hostControl.Controls.Remove(horizontalBar);
                }
                if (hostControl.Controls.Contains(VerticalBar)) {
                    hostControl.Controls.Remove(VerticalBar);
                }
                if (hostControl.Controls.Contains(scrollBarCover)) {
                    hostControl.Controls.Remove(scrollBarCover);
                }
            }
            Engine = null;
            LineOffsets = null;
            lineHeights = null;
            lineWidths = null;
            if (Converter != null) {
                Converter.Dispose();
                Converter = null;
            }
            if (saveBuffer != null) {
                saveBuffer.Dispose();
                saveBuffer = null;
            }
            if (Renderer != null) {
                Renderer = null;
            }
            if (cacheEnds != null) {
                cacheStarts.Clear();
                cacheEnds.Clear();
                cacheKeys.Clear();
                cacheExtras.Clear();
                cacheResults.Clear();
                cacheEnds = null;
            }
            // With these references dropped, the disposed control no longer holds the host, label
            // or context.
            Context = null;
            hostControl = null;
            statusLabel = null;
            Buffer = null;
        }

        /// <summary>
        /// isClosing is set first, so OnCreateControl returns early for the rest of the teardown.
        /// </summary>
        private void DetachEvents() {
            isClosing = true;
            if (deferTimer != null) {
                deferTimer.Stop();
                deferTimer.Tick -= OnDeferTimerTick;
                deferTimer.Dispose();
                deferTimer = null;
            }
            if (horizontalBar != null) {
                horizontalBar.Scroll -= OnHorizontalScroll;
                horizontalBar.Dispose();
                horizontalBar = null;
            }
            if (VerticalBar != null) {
                VerticalBar.Scroll -= OnVerticalScroll;
                VerticalBar.Dispose();
                VerticalBar = null;
            }
            KeyDown -= HandleKeyDown;
            KeyPress -= OnKeyPressRecord;
            MouseDown -= OnMouseDownSelect;
            MouseMove -= OnMouseDragSelect;
            MouseUp -= OnRightClickMenu;
            MouseLeave -= OnSelectionDragEnded;
            MouseWheel -= OnMouseWheelScroll;
            MouseDoubleClick -= OnClickPlaceCaret;
            Resize -= OnLayoutChanged;
            SelectionChanged -= OnDeferredRefresh;
            TextChanged -= HandleTextInput;
            DragDrop -= OnDragEnterEditor;
            DragEnter -= OnDragDropEditor;
            LostFocus -= OnInvalidateRequested;
            GotFocus -= OnTextChangedRefresh;

            // Deregistration runs here, while Context is still set; ReleaseResources clears it
            // afterwards.
            if (Context != null) {
                Context.Context.ServerController.RemoveEditor(Context);
            }
        }

        /// <summary>
        /// Validation is started when HasRedo or IsCoreReady is true, and the timer is then
        /// stopped, making each timer start a single deferred run.
        /// </summary>
        private void OnDeferTimerTick(object sender, EventArgs e) {
            if (HasRedo) {
                ValidateDocumentAsync();
            }
            if (IsCoreReady) {
                ValidateDocumentAsync();
            }
            deferTimer.Stop();
        }

        /// <summary>
        /// After ReleaseResources sets Engine to null, this is a no-op.
        /// </summary>
        public void FlushAutoComplete() {
            if (Engine != null) {
                Engine.InvalidatePanel();
            }
        }

        /// <summary>
        /// Outside a selection the search runs from the given position to the end, marked by -1,
        /// -1. Inside one, r,x is the start (line, column) and s,y the end, as the comparisons
        /// show.
        /// </summary>
        public XmlEditor.Line BuildRenderResult(XmlEditor.LoadOptions options, XmlEditor.ControlFrame frame) {
            XmlEditor.Line result = new XmlEditor.Line(null);
            SearchResult texts = new SearchResult(0);
            XmlEditor.EditOperation MatchingBracepa = new XmlEditor.EditOperation(Context, frame);

            if (!frame.InSelection) {
                texts = Buffer.Search(options.Line, options.Column, -1, -1, frame, MatchingBracepa, true, null, false);
            } else {
                int r;
                int s;
                int x;
                int y;
                // When the second range has not changed, the primary selection is read and copied
                // into slot 1; SetSelectionAt takes each column right after its line.
                if (SecondRangeChanged) {
                    GetSelectionBoundsAt(1, out r, out s, out x, out y);
                } else {
                    GetSelectionBounds(out r, out s, out x, out y);
                    SetSelectionAt(1, r, x, s, y);
                }
                // A start before the selection moves to its start; with a selection from (3,x) to
                // (7,y), a start at (1,0) becomes (3,x).
                if (options.Line < r || (options.Line == r && options.Column < x)) {
                    options.Line = r;
                    options.Column = x;
                }
                // A start past the end also goes back to the selection start, not to its end:
                // (9,0) becomes (3,x).
                if (options.Line > s || (options.Line == s && options.Column > y)) {
                    options.Line = r;
                    options.Column = x;
                }
                texts = Buffer.Search(options.Line, options.Column, s, y, frame, MatchingBracepa, true, null, false);
            }
            // Length is taken from the label's length, not from other SearchResult fields.
            result.RegexMatch = texts.RegexMatch;
            result.Details = texts.Details;
            result.Label = texts.Label;
            result.Length = texts.Label.Length;
            return result;
        }

        /// <summary>
        /// Searches the whole document, or the whole selection in selection mode, then redraws and
        /// refreshes scroll position, line layout and status text before returning the result's
        /// StartIndex.
        /// </summary>
        public int ComputeVisibleRows(XmlEditor.ControlFrame frame) {
            SearchResult texts = new SearchResult(0);
            XmlEditor.EditOperation MatchingBracepa = new XmlEditor.EditOperation(Context, frame);

            // The scroll position is updated once before the search and again after RedrawEditor,
            // so it reflects the redrawn state.
            UpdateScrollPosition();
            if (!frame.InSelection) {
                texts = Buffer.Search(0, 0, -1, -1, frame, MatchingBracepa, false, null, false);
            } else {
                int r;
                int s;
                int x;
                int y;
                if (SecondRangeChanged) {
                    GetSelectionBoundsAt(1, out r, out s, out x, out y);
                } else {
                    GetSelectionBounds(out r, out s, out x, out y);
                }
                texts = Buffer.Search(r, x, s, y, frame, MatchingBracepa, false, null, false);
            }
            RedrawEditor();
            UpdateScrollPosition();
            UpdateLineLayout();
            UpdateStatusText();
            // ActiveLine is cleared only for a positive StartIndex; zero or less leaves it as is.
            if (texts.StartIndex > 0) {
                Buffer.ActiveLine.ClearAll();
            }
            return texts.StartIndex;
        }

        /// <summary>
        /// The system caret is moved only while focused, shifted right by leftMargin pixels.
        /// </summary>
        private void PlaceSystemCaret(int x, int y) {
            if (Focused) {
                XmlEditor.UiHelper.SetCaretPosition(x + leftMargin, y);
            }
        }

        /// <summary>
        /// int.MinValue in CaretY marks a caret with no position, and then nothing is placed.
        /// </summary>
        private void RestoreCaret() {
            if (CaretY != int.MinValue) {
                PlaceSystemCaret(CaretX, CaretY);
            }
        }

        /// <summary>
        /// During teardown creation work is skipped. Otherwise user painting with double buffering
        /// and redraw on resize is enabled, and font metrics are measured before the layout pass
        /// that depends on them.
        /// </summary>
        protected override void OnCreateControl() {
            if (isClosing) {
                return;
            }
            base.OnCreateControl();
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            MeasureFontMetrics();
            UpdateFontSize();
            OnLayoutChanged(this, null);
            Text = "";
        }

        protected override void OnPaintBackground(PaintEventArgs e) {
            base.OnPaintBackground(e);
        }

        /// <summary>
        /// When CaretY is the int.MinValue marker, PlaceSystemCaret gets those values as they are;
        /// RestoreCaret skips that case and places the caret only for a real position.
        /// </summary>
        protected override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
            if (CaretY == int.MinValue) {
                PlaceSystemCaret(CaretX, CaretY);
            }
            RestoreCaret();
        }
    }
}
