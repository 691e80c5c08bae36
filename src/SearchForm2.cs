/*
 * Shows the search hits of one or more XML documents in a virtual-mode grid and lets the user jump
 * to them, filter them and replace in them. Each document has one header row followed by its match
 * rows. _results holds one SequenceEditor per document. RefreshGrid sets the row count, and MapRow
 * turns any grid row back into a document index and a line index, which is -1 for a header.
 * CellValueNeeded and the paint handlers read the rows through MapRow and build context text and
 * paths lazily, while _isUpdating makes them return early during rebuilds. CurrentSearch must be
 * set before the form is shown, and MainWindow before the filter state changes, because
 * VisibleChanged and SetFilterState read them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace XmlEditor
{
	public partial class SearchForm2 : Form
	{

		/// <summary>
		/// Most characters of text kept before a match in the context column; BuildContext cuts
		/// further text off and starts the context with an ellipsis.
		/// </summary>
		private const int MaxContextBefore = 25;
		/// <summary>
		/// Most characters kept after a match before BuildContext cuts the context and ends it with
		/// an ellipsis.
		/// </summary>
		private const int MaxContextAfter = 50;
		private MainForm _mainForm;
		private FindReplaceForm _findReplaceForm;
		private ControlFrame _currentSearch;
		private AppContext _appContext;
		private EditorSettings _settings;
		/// <summary>
		/// One entry per document, found by title. The grid rows are derived from this list through
		/// MapRow, so any change to it must be followed by RefreshGrid.
		/// </summary>
		private List<SequenceEditor> _results;
		/// <summary>
		/// Client width of the grid not taken by columns, recorded when a resize begins so that
		/// dataGridView1_Resize can keep it constant.
		/// </summary>
		private int _widthDiff;
		private bool _searchInSelection;
		/// <summary>
		/// Starts true so that grid events raised during InitializeComponent are ignored. While it
		/// is true, the value, paint and click handlers return early.
		/// </summary>
		private bool _isUpdating = true;

		public SearchForm2(AppContext appContext)
		{
			_appContext = appContext;
			_settings = null;
			// InitializeComponent must run before InitGrid, which measures the created controls;
			// _isUpdating is cleared only once everything exists.
			InitializeComponent();
			InitGrid();
			Icon = UiHelper.GetAppIcon();
			_results = new List<SequenceEditor>();
			_isUpdating = false;
			_searchInSelection = false;
		}

		public FindReplaceForm MainWindow
		{
			set
			{
				Owner = value;
				// Only the first owner positions the form, centred on it; later assignments leave
				// the form where the user put it.
				if ((_findReplaceForm == null) && (value != null))
				{
					_findReplaceForm = value;
					int top, left;
					UiHelper.GetCenteredPosition(_findReplaceForm, Height, Width, out top, out left);
					Left = left;
					Top = top;
				}
				// The workbook is read again on every assignment, so navigation goes to whichever
				// workbook is active now.
				_mainForm = _findReplaceForm.ActiveWorkbook;
				// Image is null only until SetFilterState first runs, so the filter icon is set
				// once, as soon as the main form that supplies it is known.
				if (checkBoxX1.Image == null)
				{
					SetFilterState(IsFilterActive);
				}
			}
		}

		public ControlFrame CurrentSearch
		{
			set
			{
				// InSelection is captured first and then cleared on the stored frame.
				// UpdateHelpTooltip reads both _searchInSelection and _currentSearch, so it has to
				// run after both are assigned.
				_searchInSelection = value.InSelection;
				_currentSearch = new ControlFrame(value);
				UpdateHelpTooltip();
				_currentSearch.InSelection = false;
			}
		}

		public bool HasMatches
		{
			get
			{
				// True only when the search was limited to a selection and at least one document
				// reports AnchorsChanged; with no results it is false.
				if (!_searchInSelection)
				{
					return false;
				}
				foreach (SequenceEditor rec in _results)
				{
					if (rec.AnchorsChanged)
					{
						return true;
					}
				}
				return false;
			}
		}

		private int BufferWidth
		{
			get
			{
				// Sums the widths of all grid columns, which the resize logic compares with the
				// client width.
				int w = 0;
				for (int i = 0; i < dataGridView1.Columns.Count; i++)
				{
					w += dataGridView1.Columns[i].Width;
				}
				return w;
			}
		}

		public void ApplyGridStyle(EditorSettings r)
		{
			// Keeps the settings, because the paint handler later reads its highlight colours from
			// them.
			_settings = r;
			dataGridView1.DefaultCellStyle.BackColor = _settings.BackgroundColor;
			dataGridView1.DefaultCellStyle.ForeColor = _settings.TextColor;
			Font tmp = _settings.TextFont;
			Font font = dataGridView1.Font;
			if (!UiHelper.FontsEqual(font, tmp))
			{
				Font oldFont = tmp;
				if (oldFont != null)
				{
					dataGridView1.Font = oldFont;
					// The row count drops to zero before the height changes because the row
					// template height only applies to rows created afterwards; the font changes
					// only when the settings font differs and is non-null.
					dataGridView1.RowCount = 0;
					UpdateRowHeight();
					RefreshGrid();
				}
			}
		}

		private void UpdateRowHeight()
		{
			// Adds 7 pixels of padding to the font height, so a 13-pixel font gives 20-pixel rows.
			dataGridView1.RowTemplate.Height = dataGridView1.Font.Height + 7;
		}

		private void InitGrid()
		{
			SetInitialMinimumSize();
			UiHelper.RegisterControl(dataGridView1);
			// This gap between client width and total column width is the amount
			// dataGridView1_Resize keeps constant.
			_widthDiff = dataGridView1.ClientSize.Width - BufferWidth;
		}

		private void SetInitialMinimumSize()
		{
			// The form's designer size becomes the smallest size the user can shrink it to.
			SetMinimumSize(Width, Height);
		}

		private void SetMinimumSize(int width, int height)
		{
			MinimumSize = new Size(width, height);
		}

		internal void OnNodeChanged(XmlGridEditor editor)
		{
		}

		private void SearchForm2_VisibleChanged(object sender, EventArgs e)
		{
			if (!Visible)
			{
				// Hiding drops every result and switches the filter off, so a later showing starts
				// with only the results added after it.
				ClearResults();
				return;
			}
			// Showing reads _currentSearch, so CurrentSearch must be set before the form becomes
			// visible; the row count then drops to zero so rows are recreated with the current
			// height.
			textBox6.Text = _currentSearch.FindText;
			textBox5.Text = _currentSearch.ReplaceText;
			dataGridView1.RowCount = 0;
			UpdateRowHeight();
			RefreshGrid();
		}

		private void dataGridView1_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			if (_isUpdating)
			{
				return;
			}
			// Only match rows (t >= 0) are painted here; header rows fall through to default
			// painting with their button and bold font.
			if (e.RowIndex >= 0)
			{
				int i = e.RowIndex;
				int sub = MapRow(i, out int t);
				bool selected = dataGridView1.Rows[i].Cells[e.ColumnIndex].Selected;
				// In match rows the button column paints only background, border and selection, so
				// no button appears there.
				if ((e.ColumnIndex == 0) && (t >= 0))
				{
					e.Handled = true;
					e.Paint(e.CellBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border | DataGridViewPaintParts.SelectionBackground);
					return;
				}
				if ((e.ColumnIndex == 1) && (t >= 0))
				{
					// StartLine and EndLine of the annotation serve as the start offset and length
					// of the match inside the context text that CellValueNeeded built through
					// BuildContext.
					SequenceEditor rec = _results[sub];
					Annotation match = rec.GetAnnotation(t);
					if (!e.Handled)
					{
						e.Handled = true;
						e.Paint(e.CellBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border | DataGridViewPaintParts.SelectionBackground);
					}
					if ((e.PaintParts & DataGridViewPaintParts.ContentForeground) != 0)
					{
						Size sizeOfSpaceAndW = TextRenderer.MeasureText(" W", e.CellStyle.Font);
						TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter;
						flags |= TextFormatFlags.PreserveGraphicsClipping;
						// For example, Text "ab  cd" with StartLine 4 and EndLine 2 splits into
						// "ab  ", "cd" and an empty third part.
						int p1 = match.StartLine;
						int p2 = match.EndLine;
						string val = Convert.ToString(e.Value);
						string s_part1 = val.Substring(0, p1);
						string s_part2 = val.Substring(p1, p2);
						string s_part3 = val.Substring(p1 + p2);
						// A space is put in front and a W behind, and their width subtracted
						// afterwards, so the measured size is not cut by TextRenderer's padding nor
						// loses trailing spaces, which Mono leaves out. '&' is swapped for '$' to
						// keep the width measurement consistent.
						Size sizeOfPart1 = TextRenderer.MeasureText(" " + s_part1.Replace('&', '$') + "W", e.CellStyle.Font);
						sizeOfPart1 -= sizeOfSpaceAndW;
						// The match part is drawn and measured in bold, so its width has to be
						// measured with the bold font.
						Font font = new Font(e.CellStyle.Font, FontStyle.Bold);
						Size sizeOfPart2 = TextRenderer.MeasureText(" " + s_part2.Replace('&', '$') + "W", font);
						sizeOfPart2 -= TextRenderer.MeasureText(" W", font);
						Rectangle rect0;
						Rectangle rect1;
						Rectangle rect2;
						// rect1 starts where the measured first part ends and rect2 where the bold
						// match ends; each keeps the width left up to the cell's right edge, less
						// one pixel.
						Rectangle tmp = new Rectangle(e.CellBounds.Location, e.CellBounds.Size);
						Rectangle rect = tmp;
						rect0 = new Rectangle(rect.Location, e.CellBounds.Size);
						rect0.Width -= 1;
						rect1 = rect0;
						rect1.X += sizeOfPart1.Width;
						rect1.Width -= sizeOfPart1.Width;
						rect2 = rect1;
						rect2.X += sizeOfPart2.Width;
						rect2.Width -= sizeOfPart2.Width;
						Color clrForeGround;
						clrForeGround = (selected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor);
						Color clrMatchText;
						// On a selected row the match uses the plain text and background colours
						// from settings so it stays distinct on the selection colour; otherwise it
						// uses the highlight pair.
						clrMatchText = (selected ? _settings.TextColor : _settings.HighlightTextColor);
						Color clrHighlight;
						clrHighlight = (selected ? _settings.BackgroundColor : _settings.HighlightBackgroundColor);
						// The match is drawn first with its own background, then the text around
						// it; a part whose rectangle has no width left is skipped.
						if (rect1.Width > 0)
						{
							TextRenderer.DrawText(e.Graphics, s_part2, font, rect1, clrMatchText, clrHighlight, flags);
						}
						TextRenderer.DrawText(e.Graphics, s_part1, e.CellStyle.Font, rect0, clrForeGround, flags);
						if (rect2.Width > 0)
						{
							TextRenderer.DrawText(e.Graphics, s_part3, e.CellStyle.Font, rect2, clrForeGround, flags);
						}
					}
				}
			}
		}

		private void dataGridView1_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
		{
			int i = e.RowIndex;
			if ((i >= 0) && (i < dataGridView1.RowCount) && !_isUpdating)
			{
				// Header rows get a bold font in the title and count columns and an editable
				// button cell. Match rows get the grid's default font and a read-only button cell.
				// A font is replaced only when it differs, so no new font is created on every
				// repaint.
				MapRow(i, out int t);
				DataGridViewRow row = dataGridView1.Rows[i];
				if (t < 0)
				{
					row.Cells[0].ReadOnly = false;
					if ((row.Cells[1].Style.Font == null) || !UiHelper.FontsEqual(row.Cells[1].Style.Font, dataGridView1.DefaultCellStyle.Font, FontStyle.Bold))
					{
						Font newFont = _appContext.CreateFont(dataGridView1.DefaultCellStyle.Font, FontStyle.Bold);
						row.Cells[1].Style.Font = newFont; row.Cells[2].Style.Font = newFont;
					}
				}
				else
				{
					row.Cells[0].ReadOnly = true;
					if ((row.Cells[1].Style.Font == null) || !UiHelper.FontsEqual(row.Cells[1].Style.Font, dataGridView1.DefaultCellStyle.Font))
					{
						Font newFont = dataGridView1.DefaultCellStyle.Font;
						row.Cells[1].Style.Font = newFont; row.Cells[2].Style.Font = newFont;
					}
				}
			}
		}

		public void HideOnClose(object sender, FormClosingEventArgs e)
		{
			// User and unspecified closes are turned into a hide that keeps the form and its
			// results; other close reasons go ahead normally.
			if ((e.CloseReason == CloseReason.None) || (e.CloseReason == CloseReason.UserClosing))
			{
				Hide();
				if (_findReplaceForm != null)
				{
					Action action = null;
					if (action == null)
					{
						action = new Action(() =>
						{
							_findReplaceForm.BringToFront();
							_findReplaceForm.Focus();
							_findReplaceForm.BringToFront();
						});
					}
					// Posted so that focus moves to the find/replace form only after this closing
					// event has finished.
					BeginInvoke(action);
				}
				e.Cancel = true;
			}
		}

		private void dataGridView1_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			// Cell tooltips are turned off over the expand-button column.
			dataGridView1.ShowCellToolTips = (e.ColumnIndex != 0);
		}

		private void dataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
		{
			if (_isUpdating)
			{
				return;
			}
			if (e.RowIndex < 0)
			{
				return;
			}
			if (e.ColumnIndex == 0)
			{
				int sub = MapRow(e.RowIndex, out int fnd);
				if (fnd == -1)
				{
					// The header button shows "+" when the document is collapsed, "-" when it is
					// expanded and "0" when it has no matches.
					e.Value = (_results[sub].LineCount > 0 ? (_results[sub].IsSuppressed ? "+" : "-") : "0");
				}
				else
				{
					e.Value = "";
				}
			}
			else if (e.ColumnIndex == 1)
			{
				int nreal;
				int ri = MapRow(e.RowIndex, out nreal);
				if (nreal < 0)
				{
					e.Value = _results[ri].Title;
				}
				else
				{
					SequenceEditor rec = _results[ri];
					Line xCell = rec.GetLine(nreal);
					Annotation fValue = rec.GetAnnotation(nreal);
					// Context is built the first time a row is shown; a negative EndLine marks an
					// annotation that has not been built yet.
					if (fValue.EndLine < 0)
					{
						BuildContext(ref xCell, fValue);
					}
					e.Value = fValue.Text;
				}
			}
			else if (e.ColumnIndex == 2)
			{
				int nreal;
				int ri = MapRow(e.RowIndex, out nreal);
				if (nreal < 0)
				{
					int matches = _results[ri].LineCount;
					// The header count shows the total, or with the filter on the shown count
					// followed by the total; the suffix depends on whether there is more than one
					// match.
					if (IsFilterActive)
					{
						int count = _results[ri].VisibleCount;
						e.Value = count.ToString() + UiHelper.Decode(new byte[] { 150, 208, 223, 218, 194, 211, 196, 211, 210, 150, 217, 208, 150 }, 182) + matches.ToString() + (matches > 1 ? UiHelper.Decode(new byte[] { 25, 84, 88, 77, 90, 81, 92, 74 }, 57) : UiHelper.Decode(new byte[] { 150, 219, 215, 194, 213, 222 }, 182));
					}
					else
					{
						e.Value = matches.ToString() + (matches > 1 ? UiHelper.Decode(new byte[] { 40, 101, 105, 124, 107, 96, 109, 123 }, 8) : UiHelper.Decode(new byte[] { 39, 106, 102, 115, 100, 111 }, 7));
					}
					return;
				}
				SequenceEditor rec = _results[ri];
				Line xCell = rec.GetLine(nreal);
				Annotation fValue = rec.GetAnnotation(nreal);
				// An empty label means the path for this match has not been built yet.
				if (fValue.Label.Length == 0)
				{
					BuildXPath(rec.Context, xCell.Node, fValue);
				}
				e.Value = fValue.Label;
			}
		}

		private void BuildContext(ref Line att, Annotation fValue)
		{
			// Cuts a window around the match out of the node text and escapes CR, LF and tab so
			// the window fits on one line. It stores the display text, plus the match offset and
			// length within that text, in the annotation.
			string s = att.Node.Name;
			bool ldots = false;
			bool rdots = false;
			int p1 = -1;
			int p2 = s.Length;
			if (att.Start > 0)
			{
				int i1 = att.Start - 1;
				// When the two characters before the match form a surrogate pair, the search start
				// moves back to the pair's high half.
				if ((i1 > 0) && char.IsSurrogatePair(s, i1 - 1))
				{
					i1--;
				}
				int cri = s.LastIndexOfAny(new char[] { '\r', '\n' }, i1);
				if (cri >= 0)
				{
					// A line break no more than 25 characters before the match becomes the left
					// edge, so the context does not reach into the previous line.
					if (att.Start - cri <= MaxContextBefore)
					{
						p1 = cri + 1;
					}
				}
				else if (att.Start <= MaxContextBefore)
				{
					p1 = 0;
				}
				if (p1 < 0)
				{
					// Otherwise a space, tab or no-break space found from Start - 25 onward
					// becomes the edge only if it lies before the match and within the first 8
					// characters. Failing that, the window starts exactly 25 characters back and
					// is marked with an ellipsis: a match at 40 starts its context at 15.
					int si = s.IndexOfAny(new char[] { ' ', '\t', '\u00A0' }, att.Start - MaxContextBefore);
					if ((si >= 0) && (si < att.Start) && (si < 8))
					{
						p1 = si + 1;
					}
					else
					{
						ldots = true;
						p1 = att.Start - MaxContextBefore;
					}
				}
			}
			else
			{
				p1 = 0;
			}
			if (att.Start + att.Length < s.Length)
			{
				// The right edge is the next line break after the match, or the end of the text,
				// capped at 50 characters past the match with a trailing ellipsis.
				int cri = s.IndexOfAny(new char[] { '\r', '\n' }, att.Start + att.Length);
				if (cri >= 0)
				{
					p2 = cri;
				}
				if (p2 - att.Start - att.Length > MaxContextAfter)
				{
					p2 = att.Start + att.Length + MaxContextAfter;
					rdots = true;
				}
			}
			string leftDots = (ldots ? "…" : "");
			string rightDots = (rdots ? "…" : "");
			string context = leftDots + s.Substring(p1, p2 - p1) + rightDots;
			string beforeText = leftDots + s.Substring(p1, att.Start - p1);
			string highlightText = s.Substring(att.Start, att.Length);
			int beforeTextLen = beforeText.Length;
			// Each CR or LF becomes a two-character escape and each tab two spaces, so each such
			// character adds one to the length; the added length is measured separately before the
			// match and inside it.
			beforeText = beforeText.Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "  ");
			int beforeMappedLen = beforeText.Length;
			int highlightTextLen = highlightText.Length;
			highlightText = highlightText.Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "  ");
			int highlightMappedLen = highlightText.Length;
			fValue.Text = context.Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "  ");
			// For node text "ab\tcd" with the match at 3 and length 2: Text is "ab  cd", EndLine
			// is 2 and StartLine is 3 - 0 + (4 - 3) + 0 = 4.
			fValue.EndLine = att.Length + highlightMappedLen - highlightTextLen;
			fValue.StartLine = att.Start - p1 + beforeMappedLen - beforeTextLen + leftDots.Length;
		}

		private void BuildXPath(XmlGridEditor nodeInfo, XmlTreeNode hitCell, Annotation fValue)
		{
			// The label is the editor's path to the node, marked as a column head when the node is
			// the first child of its group.
			string xpath = nodeInfo.GetPath(hitCell);
			if (hitCell.IsFirstChildOfGroup)
			{
				xpath += " (column head)";
			}
			fValue.Label = xpath;
		}

		private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			int rowIndex = e.RowIndex;
			if ((e.ColumnIndex == 0) && (rowIndex >= 0) && !_isUpdating)
			{
				int lineIndex;
				int sub = MapRow(rowIndex, out lineIndex);
				// Clicking a header row's button collapses or expands that document; documents
				// without matches ignore the click.
				if ((lineIndex < 0) && (_results[sub].LineCount > 0))
				{
					_results[sub].IsSuppressed = !_results[sub].IsSuppressed;
					RefreshGrid();
				}
			}
		}

		private void SearchForm2_ResizeBegin(object sender, EventArgs e)
		{
			_widthDiff = dataGridView1.ClientSize.Width - BufferWidth;
		}

		private void dataGridView1_Resize(object sender, EventArgs e)
		{
			if (_widthDiff < 0)
			{
				return;
			}
			// Spreads the change in free width over the two text columns, with the odd pixel going
			// to the XPath column: a 7-pixel gain adds 3 to the match column and 4 to XPath. A
			// negative recorded gap skips this.
			int available = dataGridView1.ClientSize.Width - _widthDiff;
			int used = BufferWidth;
			int delta = available - used;
			int half = delta / 2;
			int rest = delta - half;
			dataGridView1.Columns[1].Width += half;
			dataGridView1.Columns[2].Width += rest;
		}

		private void SearchForm2_Resize(object sender, EventArgs e)
		{
			// Keeps the two filter boxes equally wide, 30 pixels apart, with textBoxX1's left edge
			// and textBoxX2's right edge fixed. With the designer edges at 55 and 365, each box is
			// 310 / 2 - 15 = 140 wide.
			int width = (textBoxX2.Right - textBoxX1.Left) / 2 - 15;
			textBoxX1.Width = width;
			textBoxX2.Left = textBoxX2.Right - width;
			textBoxX2.Width = width;
		}

		private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
		{
			// Also wired to RowEnter, so moving through rows with the keyboard navigates as well.
			// A match row brings its document forward, then selects the node and scrolls to it;
			// header rows do nothing.
			int rowIndex = e.RowIndex;
			if ((rowIndex >= 0) && !_isUpdating)
			{
				int lineIndex;
				int sub = MapRow(rowIndex, out lineIndex);
				if (lineIndex >= 0)
				{
					SequenceEditor rec = _results[sub];
					Line item = rec.GetLine(lineIndex);
					XmlGridEditor editor = rec.Context;
					XmlTreeNode xCell = item.Node;
					editor.RefreshIfChanged(true);
					// When another tab is active, the match's document is opened by its text
					// before the selection moves.
					if (_mainForm.GetActiveTab() != editor)
					{
						_mainForm.OpenDocument(editor.DocumentText, 0, true);
					}
					if (editor.SelectedNode != xCell)
					{
						if (!xCell.CanShowInline())
						{
							editor.RefreshTableView(false);
						}
						if (!xCell.IsLastInDocument)
						{
							xCell.ExpandAncestors();
							editor.RebuildGrid(false, true);
						}
						GridModel grid = editor.Info;
						// In a selection-limited search the user's selection stays as it is and
						// only the cursor moves.
						if (!_searchInSelection)
						{
							grid.ClearSelection(true);
							grid.SelectRange(xCell.Row, xCell.Column, xCell.RowSpan, xCell.ColumnSpan);
						}
						grid.SetCursor(xCell.Row, xCell.Column, xCell.RowSpan, xCell.ColumnSpan);
						editor.ScrollToCell(xCell.Row, xCell.Column, xCell.RowSpan, xCell.ColumnSpan);
						editor.RefreshCell();
					}
					if (xCell.CanShowInline())
					{
						// Selecting the matched text is posted so it runs after the current click
						// and focus changes. Silent is forced on for that call and restored
						// afterwards, and AnchorMatch records this line.
						BeginInvoke(new Action(() =>
						{
							Point location;
							bool silent = _currentSearch.Silent;
							_currentSearch.Silent = true;
							rec.Context.SelectMatch(ref xCell, item.Start, _currentSearch, out location, false);
							rec.Context.AnchorMatch = item;
							_currentSearch.Silent = silent;
							Focus();
						}));
					}
					else
					{
						Focus();
					}
					// Repaints so the match and selection colours follow the new current row.
					dataGridView1.Refresh();
				}
			}
		}

		private void UpdateHelpTooltip()
		{
			// Rebuilds the help tooltip with one line per active search option, a fixed line when
			// none apply and a fixed heading above. A selection-limited search also appends "!" to
			// the label.
			string text = "";
			helpLabel.Text = "?";
			ToolTip1.SetToolTip(helpLabel, null);
			if (_searchInSelection)
			{
				text = text + UiHelper.Decode(new byte[] { 171, 222, 239, 105, 26, 44, 37, 44, 42, 61, 32, 38, 39, 104 }, 73) + Environment.NewLine;
				helpLabel.Text += "!";
			}
			if (_currentSearch.MatchCase)
			{
				text = text + UiHelper.Decode(new byte[] { 175, 218, 235, 109, 30, 38, 36, 61, 109, 35, 34, 35, 96, 40, 41, 36, 57, 44, 47, 33, 40 }, 77) + Environment.NewLine;
			}
			if (_currentSearch.WholeWord)
			{
				text = text + UiHelper.Decode(new byte[] { 21, 96, 81, 215, 186, 150, 131, 148, 159, 215, 148, 150, 132, 146 }, 247) + Environment.NewLine;
			}
			if (_currentSearch.UseRegex)
			{
				text = text + UiHelper.Decode(new byte[] { 240, 133, 180, 50, 71, 97, 119, 50, 101, 123, 126, 118, 113, 115, 96, 118, 97 }, 18) + Environment.NewLine;
			}
			if (_currentSearch.ValuesOnly)
			{
				text = text + UiHelper.Decode(new byte[] { 175, 218, 235, 109, 30, 57, 44, 63, 57, 109, 58, 36, 57, 37 }, 77) + Environment.NewLine;
			}
			if (_currentSearch.NamesOnly)
			{
				text = text + UiHelper.Decode(new byte[] { 48, 69, 116, 242, 151, 188, 166, 187, 160, 183, 242, 177, 183, 190, 190 }, 210) + Environment.NewLine;
			}
			if (string.IsNullOrEmpty(text))
			{
				text = UiHelper.Decode(new byte[] { 139, 254, 207, 73, 39, 6, 7, 12 }, 105);
			}
			text = UiHelper.Decode(new byte[] { 172, 131, 132, 142, 202, 133, 154, 158, 131, 133, 132, 153, 208 }, 234) + Environment.NewLine + text;
			ToolTip1.SetToolTip(helpLabel, text);
		}

		private void helpLabel_Hover(object sender, EventArgs e)
		{
			// Turning the tooltip off and on resets it, so hovering over or clicking the label
			// shows it again.
			ToolTip1.Active = false;
			ToolTip1.Active = true;
		}

		private void applyButton_Click(object sender, EventArgs e)
		{
			// Replaces in every selected match row and groups consecutive rows of one document
			// into a single ReplaceInLines call. Result updates are collected as revisions and
			// applied only after the loop, because changing _results sooner would shift the row
			// mapping that the later selected rows rely on.
			int replaced = 0;
			int firstLine, lastLine;
			string replaceText = textBox5.Text;
			_currentSearch.ReplaceText = replaceText;
			if (_currentSearch.RegexReplace)
			{
				// A regex replacement text has its escape sequences turned into characters first.
				_currentSearch.ReplaceText = UiHelper.UnescapeText(replaceText);
			}
			Cursor oldCursor = UiHelper.SetCursor(Cursors.WaitCursor);
			// Keeps the grid's value and paint handlers out while results change underneath them.
			_isUpdating = true;
			dataGridView1.SuspendLayout();
			SequenceEditor rec;
			Line line;
			List<MergeBlock> blocks = new List<MergeBlock>();
			List<Revision> revisions = new List<Revision>();
			List<Line> lines = new List<Line>();
			List<int> selectedRows = new List<int>();
			foreach (DataGridViewRow row in dataGridView1.SelectedRows)
			{
				selectedRows.Add(row.Index);
			}
			// Ascending order puts the rows of one document next to each other so they can be
			// grouped.
			selectedRows.Sort();
			for (int i = 0; i < selectedRows.Count; i++)
			{
				int rowIndex = selectedRows[i];
				int lineIndex;
				int sub = MapRow(rowIndex, out lineIndex);
				if (lineIndex < 0)
				{
					continue;
				}
				lines.Clear();
				rec = _results[sub];
				line = rec.GetLine(lineIndex);
				XmlGridEditor editor = rec.Context;
				// Event dispatch is held off for the whole batch and released after CloseEditor.
				// Grid lines follow the selection flag only while the root node is shown, then are
				// restored.
				editor.Context.Dispatcher.IsSuppressed = true;
				editor.RefreshTableView(true);
				editor.SaveEditPosition();
				bool showGridLines = editor.ShowGridLines;
				editor.ShowGridLines = _searchInSelection;
				editor.ShowNodeImmediate(editor.RootNode, true, false);
				editor.ShowGridLines = showGridLines;
				lines.Add(line);
				// Rows of one document are contiguous, so a later row's distance from this row
				// equals its line distance. With lineIndex 1 of 5 shown lines, remaining is 4: a
				// row 2 further joins the batch, and a row 6 further stops the grouping.
				int remaining = _results[sub].EffectiveCount - lineIndex;
				bool fullRefresh = NeedsFullRefresh(line.Node);
				for (int j = i + 1; j < selectedRows.Count; j++)
				{
					int offset = selectedRows[j] - rowIndex;
					if (offset >= remaining)
					{
						break;
					}
					line = rec.GetLine(lineIndex + offset);
					if (NeedsFullRefresh(line.Node))
					{
						fullRefresh = true;
					}
					lines.Add(line);
					// Advancing i uses up the grouped rows so the outer loop does not handle them
					// again.
					i++;
				}
				replaced = editor.ReplaceInLines(lines, _currentSearch, out firstLine, out lastLine);
				_findReplaceForm.replaceOverlay.LoadAccumulatedValues(_currentSearch);
				if (replaced > 0)
				{
					// A structural change marks the document for a full search again. Otherwise
					// matches are collected again once for each run of lines on the same node.
					if (fullRefresh)
					{
						revisions.Add(new Revision(sub, null));
					}
					else
					{
						blocks = new List<MergeBlock>();
						XmlTreeNode lastNode = null;
						for (int k = 0; k < lines.Count; k++)
						{
							if (lastNode != lines[k].Node)
							{
								lastNode = lines[k].Node;
								List<Line> nodeMatches = editor.CollectMatches(lastNode, _currentSearch, true);
								blocks.Add(new MergeBlock(lastNode, nodeMatches));
							}
						}
						revisions.Add(new Revision(sub, blocks));
					}
					editor.RebuildGrid(false, true);
					editor.ShowCell(false);
					editor.RefreshSelection();
					editor.EndEdit();
				}
				// Runs whether or not anything was replaced, so each editor is closed and dispatch
				// is restored.
				editor.CloseEditor(false);
				editor.Context.Dispatcher.IsSuppressed = false;
			}
			for (int r = 0; r < revisions.Count; r++)
			{
				// Revisions with blocks merge the newly collected matches into their result. An
				// empty revision searches the whole document again from the root and replaces its
				// entry.
				if (!revisions[r].IsEmpty)
				{
					UpdateResult(revisions[r].Index, revisions[r].Blocks);
				}
				else
				{
					rec = _results[revisions[r].Index];
					XmlGridEditor docEditor = rec.Context;
					List<Line> allMatches = docEditor.CollectMatches(docEditor.RootNode, _currentSearch, false);
					AddOrUpdateResult(docEditor, allMatches);
				}
			}
			// Reapplies the current filter so the new lines obey it before the rows are rebuilt.
			FilterResults(IsFilterActive, textBoxX1.Text, textBoxX2.Text);
			_isUpdating = false;
			RefreshGrid();
			dataGridView1.ResumeLayout();
			Focus();
			UiHelper.SetCursor(oldCursor);
		}

		/// <summary>
		/// Changes to column heads, structural nodes and attribute namespace declarations can shift
		/// matches beyond the node itself, so the whole document is searched again.
		/// </summary>
		private bool NeedsFullRefresh(XmlTreeNode node)
		{
			return node.IsFirstChildOfGroup || node.IsInGroup || (node.IsAttribute && node.Name.StartsWith("xmlns:", StringComparison.Ordinal));
		}

		private void ApplyFilter()
		{
			FilterResults(true, textBoxX1.Text, textBoxX2.Text);
			RefreshGrid();
		}

		private void textBoxX1_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Both filter boxes share this handler and the Leave handler; Enter or leaving the box
			// applies the filter, but only while it is switched on.
			if ((e.KeyChar == '\r') && IsFilterActive)
			{
				ApplyFilter();
			}
		}

		private void textBoxX1_Leave(object sender, EventArgs e)
		{
			if (IsFilterActive)
			{
				ApplyFilter();
			}
		}

		private void dataGridView1_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter on a header row collapses or expands it, as a click on its button does.
			if ((e.KeyCode == Keys.Return) && (dataGridView1.CurrentRow != null))
			{
				int rowIndex = dataGridView1.CurrentRow.Index;
				if ((rowIndex >= 0) && (rowIndex < dataGridView1.Rows.Count) && !_isUpdating)
				{
					int lineIndex;
					int sub = MapRow(rowIndex, out lineIndex);
					if ((lineIndex < 0) && (_results[sub].LineCount > 0))
					{
						_results[sub].IsSuppressed = !_results[sub].IsSuppressed;
						RefreshGrid();
						e.Handled = true;
					}
				}
			}
			// R starts the replace whatever modifier keys are held.
			if (e.KeyCode == Keys.R)
			{
				applyButton_Click(this, EventArgs.Empty);
				e.Handled = true;
			}
			// Tab and Shift+Tab leave the grid for the apply button or the second filter box
			// instead of moving between cells.
			if ((e.KeyCode == Keys.Tab) && !e.Alt && !e.Control)
			{
				if (e.Shift)
				{
					textBoxX2.Focus();
				}
				else
				{
					applyButton.Focus();
				}
				e.Handled = true;
			}
		}

		private void RefreshGrid()
		{
			// The row count is one header per document plus its shown lines when expanded. For
			// documents with 3 and 2 shown lines, the first collapsed, that makes 1 + 1 + 2 = 4
			// rows.
			int count = 0; int x;
			for (x = 0; x < _results.Count; x++)
			{
				count++;
				if (!_results[x].IsSuppressed)
				{
					count += _results[x].EffectiveCount;
				}
			}
			UiHelper.BeginUpdate(dataGridView1);
			_isUpdating = true;
			int fselIndex = -1;
			if (dataGridView1.SelectedRows.Count > 0)
			{
				fselIndex = dataGridView1.SelectedRows[0].Index;
			}
			// Rows are rebuilt only when the count changes. Dropping to zero first makes the new
			// rows take the current template height, and the first selected row is reselected by
			// index when it is still in range.
			if (dataGridView1.RowCount != count)
			{
				dataGridView1.RowCount = 0;
				UpdateRowHeight();
				dataGridView1.RowCount = count;
				if ((fselIndex >= 0) && (fselIndex < count))
				{
					dataGridView1.ClearSelection();
					dataGridView1.Rows[fselIndex].Selected = true;
					dataGridView1.CurrentCell = dataGridView1.Rows[fselIndex].Cells[0];
				}
			}
			// Leaves _isUpdating false on return whatever it was before; the forced repaint makes
			// visible cells fetch their values again through CellValueNeeded.
			_isUpdating = false;
			dataGridView1.Invalidate();
			dataGridView1.Update();
			UiHelper.EndUpdate(dataGridView1);
		}

		private int MapRow(int rowIndex, out int lineIndex)
		{
			// Walks the documents in order, each taking one header row plus its shown lines when
			// expanded. It returns the document that holds rowIndex, with lineIndex -1 for the
			// header. With 3 and 2 shown lines both expanded: row 0 gives (0, -1), row 2 gives (0,
			// 1), row 4 gives (1, -1) and row 5 gives (1, 0). A row past the end returns -1.
			int curSub = -1;
			int curPos = 0;
			lineIndex = rowIndex;
			for (int i = 0; i < _results.Count; i++)
			{
				curPos++;
				lineIndex = lineIndex - 1;
				if (!_results[i].IsSuppressed)
				{
					curPos += _results[i].EffectiveCount;
				}
				if (rowIndex < curPos)
				{
					curSub = i;
					break;
				}
				lineIndex = rowIndex - curPos;
			}
			return curSub;
		}

		public void AddOrUpdateResult(XmlGridEditor editor, List<Line> lstNewXpath)
		{
			// A document is identified by Title compared with DocumentText, ignoring case; an
			// existing entry is replaced in place, otherwise the new one is appended.
			int ix = _results.FindIndex(x => string.Compare(x.Title, editor.DocumentText, ignoreCase: true) == 0);
			if (ix >= 0)
			{
				_results[ix] = new SequenceEditor(editor, lstNewXpath);
			}
			else
			{
				_results.Add(new SequenceEditor(editor, lstNewXpath));
			}
			RefreshGrid();
		}

		public void UpdateResult(XmlGridEditor editor, XmlTreeNode node)
		{
			int ix = _results.FindIndex(x => string.Compare(x.Title, editor.DocumentText, ignoreCase: true) == 0);
			if (ix >= 0)
			{
				// Collects matches again below node only, with the third argument true unless node
				// is the root, and merges them into the entry; documents not in the list are
				// ignored.
				List<Line> newList = editor.CollectMatches(node, _currentSearch, node != editor.RootNode);
				SequenceEditor rec = _results[ix];
				UiHelper.BeginUpdate(dataGridView1);
				_isUpdating = true;
				dataGridView1.SuspendLayout();
				rec.ReplaceLines(node, newList);
				FilterResults(IsFilterActive, textBoxX1.Text, textBoxX2.Text);
				RefreshGrid();
				dataGridView1.ResumeLayout();
				_isUpdating = false;
				UiHelper.EndUpdate(dataGridView1);
			}
		}

		private void UpdateResult(int resultIndex, List<MergeBlock> newList)
		{
			// A negative index is ignored.
			if (resultIndex >= 0)
			{
				SequenceEditor rec = _results[resultIndex];
				rec.ReplaceBlocks(newList);
			}
		}

		public void RemoveResult(XmlGridEditor editor)
		{
			int ix = _results.FindIndex(x => string.Compare(x.Title, editor.DocumentText, ignoreCase: true) == 0);
			if (ix >= 0)
			{
				_results.RemoveAt(ix);
				RefreshGrid();
			}
		}

		public void ClearResults()
		{
			dataGridView1.Rows.Clear();
			_results.Clear();
			// Also switches the filter off, which sets the filter icon from the main form, so
			// MainWindow must have been assigned first.
			SetFilterState(false);
		}

		/// <summary>
		/// The filter state is kept in the toggle button's Tag as "0" or "1"; any value other than
		/// "0" counts as active.
		/// </summary>
		private bool IsFilterActive => checkBoxX1.Tag.ToString() != "0";

		private void SetFilterState(bool newState)
		{
			checkBoxX1.Tag = (newState ? "1" : "0");
			ToolTip1.SetToolTip(checkBoxX1, UiHelper.Decode(new byte[] { 38, 9, 12, 20, 5, 18, 64, 9, 19, 64 }, 96) + (newState ? "" : UiHelper.Decode(new byte[] { 77, 76, 87 }, 35)) + UiHelper.Decode(new byte[] { 194, 131, 129, 150, 139, 148, 135 }, 226));
			// The icons come from the main form's panel, so _mainForm has to be set before this
			// runs.
			checkBoxX1.Image = (newState ? _mainForm.MainPanel.FilterIcon : _mainForm.MainPanel.FilterPlusIcon);
		}

		private void checkBoxX1_Click(object sender, EventArgs e)
		{
			bool newState = !IsFilterActive;
			SetFilterState(newState);
			// Toggling refilters and rebuilds the rows at once.
			FilterResults(newState, textBoxX1.Text, textBoxX2.Text);
			RefreshGrid();
		}

		private void FilterResults(bool newActive, string searchWhat, string replaceWith)
		{
			// searchWhat is tested against the context text and replaceWith against the path
			// label, both ignoring case and only when non-empty; a line must pass both. With the
			// filter off, or both texts empty, each document's order is reset.
			int ls = searchWhat.Length;
			int lr = replaceWith.Length;
			foreach (SequenceEditor rec in _results)
			{
				int cnt = rec.LineCount;
				List<Line> lstXattr = rec.Lines;
				List<Annotation> lstFValues = rec.Annotations;
				if ((!newActive) || ((ls == 0) && (lr == 0)))
				{
					rec.ResetOrder();
					continue;
				}
				List<int> selIdx = rec.Order;
				int j = 0;
				for (int i = 0; i < cnt; i++)
				{
					Line xatt = lstXattr[i];
					Annotation match = lstFValues[i];
					bool found = true;
					if (ls > 0)
					{
						if (match.EndLine < 0)
						{
							BuildContext(ref xatt, match);
						}
						if (match.Text.IndexOf(searchWhat, StringComparison.OrdinalIgnoreCase) < 0)
						{
							found = false;
						}
					}
					if (found && (lr > 0))
					{
						if (match.Label.Length == 0)
						{
							BuildXPath(rec.Context, xatt.Node, match);
						}
						if (match.Label.IndexOf(replaceWith, StringComparison.OrdinalIgnoreCase) < 0)
						{
							found = false;
						}
					}
					if (found)
					{
						selIdx[j++] = i;
					}
				}
				rec.ShownCount = j;
			}
		}

		private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SetAllSuppressed(true);
		}

		private void unselectAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SetAllSuppressed(false);
		}

		private void SetAllSuppressed(bool newSelected)
		{
			// Select all collapses every document that has matches and unselect all expands them;
			// documents without matches keep their state, and the grid is refreshed only if
			// something was set.
			bool isSomethingChanges = false;
			foreach (SequenceEditor rec in _results)
			{
				if (rec.LineCount > 0)
				{
					rec.IsSuppressed = newSelected;
					isSomethingChanges = true;
				}
			}
			if (isSomethingChanges)
			{
				RefreshGrid();
			}
		}
	}
}
