/*
 * Runs a find-and-replace dialog over grid editors. Each search action first packs the dialog's
 * controls into a ControlFrame with BuildOptions, then hands it to the current editor
 * (FindNextMatch, FindAllMatches, ReplaceAllMatches) or to every table tab of the workbook
 * (ProcessAllFiles). The form is bound either to a workbook or to an owner form plus one editor,
 * and CurrentEditor, ActiveWorkbook and OwnerWindow resolve which one a call works on. State
 * carries between calls through the editor's AnchorMatch, which FindNextMatch reads and rewrites,
 * and through isExpanded, which it shares with the replace overlay. Closing by the user only hides
 * the dialog, and LayoutForTable grows or shrinks the form for editors in JSON mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace XmlEditor
{
	public partial class FindReplaceForm : Form
	{
		#region Variables

		/// <summary>
		/// Set by BindWorkbook and cleared by BindOwnerForm, so at most one of mainForm and
		/// ownerForm is non-null at a time.
		/// </summary>
		private MainForm mainForm = null;
		/// <summary>
		/// Set only by BindOwnerForm. While non-null it wins over the workbook's active tab in
		/// CurrentEditor, and ReleaseTable clears it.
		/// </summary>
		private XmlGridEditor boundEditor = null;
		private Form ownerForm = null;
		private AppContext appContext = null;
		/// <summary>
		/// Receives the results of FindAllMatches and ProcessAllFiles. FindAllMatches does nothing
		/// at all when this is null, even in collect-only mode.
		/// </summary>
		private SearchForm2 searchResultsForm = null;
		private SearchDialog searchDialog = null;
		internal ReplaceNumberForm replaceOverlay = null;
		private AppSettings settings = null;
		private PathSuggestionList findSuggestions = null;
		private PathSuggestionList replaceSuggestions = null;
		/// <summary>
		/// Becomes true on a left click of expandButton and is loaded from options.HasNums. While
		/// it is false, BuildOptions clears the four fldNum flags and HasNums.
		/// </summary>
		internal bool isExpanded = false;
		/// <summary>
		/// These four positions and baseHeight are the designer layout, captured once in
		/// InitializeControls. LayoutForTable shifts controls relative to them and restores them.
		/// </summary>
		private int matchGroupHeight;
		private int scopeGroupTop;
		private int findReplaceGroupTop;
		private int buttonPanelTop;
		private int baseHeight;

		#endregion Variables

		#region Form events

		/// <summary>
		/// Reads settings.RecentSearchList, so it has to run after settings is assigned and after
		/// InitializeComponent has created the controls. Both constructors follow that order.
		/// </summary>
		private void InitializeControls()
		{
			Name = Guid.NewGuid().ToString();
			findSuggestions = new PathSuggestionList(this, findTextBox, findHistoryButton,
			                 settings.RecentSearchList);
			findSuggestions.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(findSuggestions);
			findSuggestions.BringToFront();
			replaceSuggestions = new PathSuggestionList(this, replaceTextBox, replaceHistoryButton,
			                settings.RecentReplaceList);
			replaceSuggestions.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(replaceSuggestions);
			replaceSuggestions.BringToFront();
			// Each suggestion list is passed to the other through AddChildDropDown, which links
			// the find and replace drop-downs in both directions.
			findSuggestions.AddChildDropDown(replaceSuggestions);
			replaceSuggestions.AddChildDropDown(findSuggestions);
			// Fixes the height at the designer height and lets the width grow up to twice the
			// current width.
			LockSize();
			scopeGroup.MouseClick += HideSuggestions;
			matchGroup.MouseClick += HideSuggestions;
			findReplaceGroup.MouseClick += HideSuggestions;
			valueInputGroup.MouseClick += HideSuggestions;
			// Captured after LockSize and before any JSON shift, so these baselines always
			// describe the non-JSON layout.
			matchGroupHeight = matchGroup.Height;
			scopeGroupTop = scopeGroup.Top;
			findReplaceGroupTop = findReplaceGroup.Top;
			buttonPanelTop = buttonPanel.Top;
			baseHeight = Height;
		}

		/// <summary>
		/// Binds the dialog to a workbook before InitializeComponent, so mainForm is already known
		/// when the window is centred below.
		/// </summary>
		public FindReplaceForm(MainForm workbook, SearchForm2 resultsForm,
					SearchDialog dialog, ReplaceNumberForm overlay,
					AppSettings appSettings,
					AppContext context)
		{
			appContext = context;
			searchResultsForm = resultsForm;
			searchDialog = dialog;
			replaceOverlay = overlay;
			BindWorkbook(workbook);
			settings = appSettings;
			InitializeComponent();
			InitializeControls();
			Icon = UiHelper.GetAppIcon();
			int x;
			int y;
			if (mainForm != null)
			{
				// The out values are applied with y as Left and x as Top. With no workbook and no
				// owner the position is left unchanged, and StartPosition is Manual.
				UiHelper.GetCenteredPosition(mainForm, Height, Width, out x, out y);
				Left = y;
				Top = x;
			}
			else if (ownerForm != null)
			{
				UiHelper.GetCenteredPosition(ownerForm, Height, Width, out x, out y);
				Left = y;
				Top = x;
			}

			// Called with null arguments to align each condition text box's Enabled state with its
			// check box. No CheckedChanged event has fired yet, and the designer leaves all three
			// boxes unchecked.
			FirstValueCheckedChanged(null, null);
			SecondValueCheckedChanged(null, null);
			ThirdValueCheckedChanged(null, null);
		}

		/// <summary>
		/// Binds the dialog to an owner form and a specific editor. Otherwise it follows the same
		/// order as the workbook constructor.
		/// </summary>
		public FindReplaceForm(Form owner, XmlGridEditor editor,
					SearchForm2 resultsForm, SearchDialog dialog,
					ReplaceNumberForm overlay,
					AppSettings appSettings,
					AppContext context)
		{
			appContext = context;
			searchResultsForm = resultsForm;
			searchDialog = dialog;
			replaceOverlay = overlay;
			BindOwnerForm(owner, editor);
			settings = appSettings;
			InitializeComponent();
			InitializeControls();
			Icon = UiHelper.GetAppIcon();
			int x;
			int y;
			if (mainForm != null)
			{
				UiHelper.GetCenteredPosition(mainForm, Height, Width, out x, out y);
				Left = y;
				Top = x;
			}
			else if (ownerForm != null)
			{
				UiHelper.GetCenteredPosition(ownerForm, Height, Width, out x, out y);
				Left = y;
				Top = x;
			}

			FirstValueCheckedChanged(null, null);
			SecondValueCheckedChanged(null, null);
			ThirdValueCheckedChanged(null, null);
		}

		/// <summary>
		/// Finalizer that detaches the group click handlers and drops the references to the bound
		/// windows and context.
		/// </summary>
		~FindReplaceForm()
		{
			scopeGroup.MouseClick -= HideSuggestions;
			matchGroup.MouseClick -= HideSuggestions;
			findReplaceGroup.MouseClick -= HideSuggestions;
			valueInputGroup.MouseClick -= HideSuggestions;
			mainForm = null;
			boundEditor = null;
			ownerForm = null;
			appContext = null;
		}

		/// <summary>
		/// Only releases the editor if it is the one bound. After that, CurrentEditor falls through
		/// to the workbook's active tab.
		/// </summary>
		internal void ReleaseTable(XmlGridEditor editor)
		{
			if (boundEditor == editor)
			{
				boundEditor = null;
			}
		}

		/// <summary>
		/// Exclusive binding: setting the workbook clears any owner form and editor.
		/// </summary>
		public void BindWorkbook(MainForm workbook)
		{
			mainForm = workbook;
			boundEditor = null;
			ownerForm = null;
		}

		/// <summary>
		/// Exclusive binding: setting an owner clears the workbook, so ActiveWorkbook then comes
		/// from editor.Context.
		/// </summary>
		public void BindOwnerForm(Form owner, XmlGridEditor editor)
		{
			mainForm = null;
			ownerForm = owner;
			boundEditor = editor;
		}

		/// <summary>
		/// The all-files option is shown only for a workbook-bound dialog. FindAllMatches and
		/// ReplaceAllClick both test its Visible flag, so an owner-bound dialog never takes the
		/// multi-file path.
		/// </summary>
		private void HandleVisibleChanged(object sender, EventArgs e)
		{
			searchAllFiles.Visible = mainForm != null;
		}

		#endregion Form events

		#region Properties

		/// <summary>
		/// Workbook first, then the bound editor's Context, otherwise null. Its Dispatcher records
		/// each search and replace action.
		/// </summary>
		internal MainForm ActiveWorkbook
		{
			get
			{
				if (mainForm != null)
				{
					return mainForm;
				}
				if (boundEditor != null)
				{
					return boundEditor.Context;
				}

				return null;
			}
		}

		/// <summary>
		/// The window reactivated when the dialog hides: the owner form if set, else the workbook.
		/// </summary>
		private Form OwnerWindow
		{
			get
			{
				if (ownerForm != null)
				{
					return ownerForm;
				}

				return mainForm;
			}
		}

		/// <summary>
		/// The bound editor if there is one, else the workbook's active tab.
		/// </summary>
		private XmlGridEditor CurrentEditor
		{
			get
			{
				if (boundEditor != null)
				{
					return boundEditor;
				}
				return mainForm.GetActiveTab();
			}
		}

		#endregion Properties

		#region Find and replace source

		public void SetFindText(string text)
		{
			findTextBox.Text = text;
		}

		/// <summary>
		/// Selects the whole find text and focuses it, so the next typing replaces it.
		/// </summary>
		public void SelectFindText()
		{
			findTextBox.SelectAll();
			findTextBox.Focus();
		}

		public string GetFindText()
		{
			return findTextBox.Text;
		}

		#endregion Find and replace source

		#region Event handlers

		/// <summary>
		/// The three condition handlers only enable or disable the matching text box. BuildOptions
		/// ignores the text of an unchecked condition.
		/// </summary>
		private void FirstValueCheckedChanged(object sender, EventArgs e)
		{
			firstValueTextBox.Enabled = firstValueCheckBox.Checked;
		}

		private void SecondValueCheckedChanged(object sender, EventArgs e)
		{
			secondValueTextBox.Enabled = secondValueCheckBox.Checked;
		}

		private void ThirdValueCheckedChanged(object sender, EventArgs e)
		{
			thirdValueTextBox.Enabled = thirdValueCheckBox.Checked;
		}

		/// <summary>
		/// Also wired to searchAllFiles, but it reads only selectedCellsCheckBox. Checking "in
		/// selection" forces skip-read-only on, and SkipReadOnlyCheckedChanged undoes the selection
		/// when skip-read-only is cleared, so in the UI InSelection always implies SkipReadOnly.
		/// </summary>
		private void SelectedCheckedChanged(object sender, EventArgs e)
		{
			if (selectedCellsCheckBox.Checked)
			{
				skipReadOnlyCheckBox.Checked = true;
			}
		}

		/// <summary>
		/// Counterpart of SelectedCheckedChanged: turning skip-read-only off also turns the
		/// selection scope off.
		/// </summary>
		private void SkipReadOnlyCheckedChanged(object sender, EventArgs e)
		{
			if (!skipReadOnlyCheckBox.Checked)
			{
				selectedCellsCheckBox.Checked = false;
			}
		}

		/// <summary>
		/// Turning wildcards on or off changes both the search dialog and the validity of the
		/// patterns, so both are refreshed.
		/// </summary>
		private void WildcardsCheckedChanged(object sender, EventArgs e)
		{
			UpdateSearchDialog();
			RefreshSearchState(sender, e);
		}

		/// <summary>
		/// Pushes the current replace text and wildcard flag to the search dialog, if one was
		/// supplied.
		/// </summary>
		private void UpdateSearchDialog()
		{
			if (searchDialog != null)
			{
				searchDialog.UpdateVisibility(replaceTextBox.Text, useWildcardsCheckBox.Checked,
					this, null);
			}
		}

		/// <summary>
		/// activate is passed through to the overlay. Callers pass true only for an explicit user
		/// action on expandButton.
		/// </summary>
		private void ShowReplaceOverlay(bool activate)
		{
			if (replaceOverlay != null)
			{
				replaceOverlay.ShowNearWindows(replaceTextBox.Text,
					useWildcardsCheckBox.Checked, isExpanded, this, null,
					activate);
			}
		}

		/// <summary>
		/// An invalid pattern disables Replace, gives the replace box a tooltip and a pale red
		/// background. A valid one clears both.
		/// </summary>
		private void SetPatternValid(bool valid)
		{
			replaceButton.Enabled = valid;
			if (valid)
			{
				toolTip.SetToolTip(replaceTextBox, "");
				replaceTextBox.BackColor = SystemColors.Window;
			}
			else
			{
				toolTip.SetToolTip(replaceTextBox,
					"Wildcards for find and replace must be in the same pattern.");
				replaceTextBox.BackColor = Color.FromArgb(255, 240, 240);
			}
		}

		/// <summary>
		/// Wired to TextChanged of both text boxes and called from WildcardsCheckedChanged and
		/// FormActivated. It sets the enabled state of Replace and Replace All, notifies the dialog
		/// and overlay only when sender is non-null, and shows the expand button only for a
		/// wildcard replace text that contains a number sign.
		/// </summary>
		public void RefreshSearchState(object sender, EventArgs e)
		{
			if (!IsPatternValid())
			{
				SetPatternValid(false);
				replaceAllButton.Enabled = false;
			}
			else
			{
				SetPatternValid(true);
				replaceAllButton.Enabled = true;
				// A valid wildcard pair whose replace pattern the search dialog cannot yet handle
				// disables both replace buttons. The background stays normal and the tooltip is
				// cleared.
				if (useWildcardsCheckBox.Checked && !IsReplacePatternReady())
				{
					replaceButton.Enabled = false;
					toolTip.SetToolTip(replaceTextBox, "");
					replaceAllButton.Enabled = false;
				}
			}

			if (sender != null)
			{
				UpdateSearchDialog();
				if (replaceOverlay != null)
				{
					// BuildOptions(false) is used here, so refreshing the overlay's highlight
					// never adds entries to the recent lists.
					replaceOverlay.HighlightReplacePattern(BuildOptions(false));
				}
			}
			// Without wildcards, or with no number sign in the replace text, the expand button
			// hides and the overlay is hidden as well.
			if (useWildcardsCheckBox.Checked &&
			    UiHelper.ContainsNumberSign(replaceTextBox.Text))
			{
				expandButton.Show();
				UpdateExpandToolTip();
				ShowReplaceOverlay(false);
			}
			else
			{
				expandButton.Hide();
				if (replaceOverlay != null)
				{
					replaceOverlay.Hide(true);
				}
			}
		}

		/// <summary>
		/// On every activation the search dialog and overlay are re-synced, and the button states
		/// are recomputed.
		/// </summary>
		private void FormActivated(object sender, EventArgs e)
		{
			UpdateSearchDialog();
			ShowReplaceOverlay(false);
			RefreshSearchState(sender, e);
		}

		/// <summary>
		/// Hides the companion windows before the dialog itself. The forms stay alive for reuse.
		/// </summary>
		private void HideAll()
		{
			if (searchResultsForm != null && searchResultsForm.Visible)
			{
				searchResultsForm.Hide();
			}
			if (searchDialog != null && searchDialog.Visible)
			{
				searchDialog.Hide();
			}
			if (replaceOverlay != null && replaceOverlay.Visible)
			{
				replaceOverlay.Hide(true);
			}
			Hide();
		}

		/// <summary>
		/// Grows the form for editors in JSON mode so the two extra match check boxes fit. The
		/// Height comparison makes repeated calls with the same mode do nothing.
		/// </summary>
		public void LayoutForTable(XmlGridEditor editor)
		{
			bool wasVisible = Visible;
			// A null editor leaves the layout untouched. Drawing is suspended only if the form is
			// on screen, and resumed at the end under the same condition.
			if (editor == null) return;
			if (wasVisible)
			{
				UiHelper.SuspendDrawing(this);
			}
			if (editor.IsJsonMode)
			{
				// With the designer positions the difference is 67 - 44 = 23. The form, the groups
				// below matchGroup and matchGroup's height all grow or move by 23 pixels.
				int diff = numberResultCheckBox.Top - valueCheckBox.Top;
				if (Height != baseHeight + diff)
				{
					// The size limits are updated before Height is assigned, because the old
					// MinimumSize and MaximumSize would otherwise clamp the new height.
					LockSize(Width, baseHeight + diff);
					Height = baseHeight + diff;
					buttonPanel.Top = buttonPanelTop + diff;
					scopeGroup.Top = scopeGroupTop + diff;
					findReplaceGroup.Top = findReplaceGroupTop + diff;
					matchGroup.Height = matchGroupHeight + diff;
					textResultCheckBox.Visible = true;
					numberResultCheckBox.Visible = true;
				}
			}
			else
			{
				textResultCheckBox.Visible = false;
				numberResultCheckBox.Visible = false;
				if (Height != baseHeight)
				{
					// The limits are restored to baseHeight before shrinking, for the same reason
					// as in the JSON branch.
					LockSize(Width, baseHeight);
					matchGroup.Height = matchGroupHeight;
					scopeGroup.Top = scopeGroupTop;
					findReplaceGroup.Top = findReplaceGroupTop;
					buttonPanel.Top = buttonPanelTop;
					Height = baseHeight;
				}
			}
			// The find and replace boxes may have moved, so the drop-down lists are re-anchored to
			// them.
			findSuggestions.UpdatePosition();
			replaceSuggestions.UpdatePosition();
			if (wasVisible)
			{
				UiHelper.ResumeDrawing(this);
			}
		}

		private void LockSize()
		{
			LockSize(Width, Height);
		}

		/// <summary>
		/// Height is fixed and width may vary from width to twice width. For example, a width of
		/// 400 allows 400 to 800.
		/// </summary>
		private void LockSize(int width, int height)
		{
			MinimumSize = new Size(width, height);
			MaximumSize = new Size(2 * width, height);
		}

		/// <summary>
		/// A user close, or one with no reason, is cancelled and turned into a hide, so this form
		/// object is reused. Other close reasons, such as application exit, go ahead.
		/// </summary>
		public void HandleFormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.None || e.CloseReason == CloseReason.UserClosing)
			{
				HideAll();
				if (OwnerWindow != null)
				{
					Action activateOwner = () => 
					{
						OwnerWindow.BringToFront();
						OwnerWindow.Focus();
						OwnerWindow.BringToFront();
					};
					// BeginInvoke runs the reactivation after the closing event has finished, once
					// this form has been hidden. The owner is brought to front both before and
					// after Focus.
					BeginInvoke(activateOwner);
				}
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Escape hides the dialog and reactivates the owner. F3 with no modifiers, or the F key
		/// with any modifiers (&amp;&amp; binds tighter than ||), runs find-next. F4 with no
		/// modifiers, or R, runs replace.
		/// </summary>
		private void FormKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				HideAll();
				e.Handled = true;
				if (OwnerWindow != null)
				{
					OwnerWindow.BringToFront();
					OwnerWindow.Focus();
					OwnerWindow.BringToFront();
				}
			}
			if (e.KeyCode == Keys.F3 && !e.Alt &&
			    !e.Control && !e.Shift ||
			    e.KeyCode == Keys.F)
			{
				FindNextClick(this, EventArgs.Empty);
				e.Handled = true;
			}
			if (e.KeyCode == Keys.F4 && !e.Alt &&
			    !e.Control && !e.Shift ||
			    e.KeyCode == Keys.R)
			{
				ReplaceClick(this, EventArgs.Empty);
				e.Handled = true;
			}
		}

		#endregion Event handlers

		#region Find and replace

		/// <summary>
		/// Inverse of BuildOptions: the scope and match check boxes are restored from the same
		/// fields that BuildOptions writes. Each condition check box is ticked only when its text
		/// is non-empty. Setting the texts fires TextChanged, and with it RefreshSearchState.
		/// </summary>
		internal void LoadOptions(ControlFrame options)
		{
			findTextBox.Text = options.FindText;
			replaceTextBox.Text = options.ReplaceText;
			selectedCellsCheckBox.Checked = options.InSelection;
			scopeOption1CheckBox.Checked = options.MatchCase;
			scopeOption2CheckBox.Checked = options.WholeWord;
			scopeOption3CheckBox.Checked = options.MatchStart;
			skipReadOnlyCheckBox.Checked = options.SkipReadOnly;
			useWildcardsCheckBox.Checked = options.UseRegex;
			matchOption2CheckBox.Checked = options.SearchAttributes;
			matchOption1CheckBox.Checked = options.SearchNames;
			matchOption3CheckBox.Checked = options.SearchComments;
			valueCheckBox.Checked = options.SearchValues;
			textResultCheckBox.Checked = options.SearchStrings;
			numberResultCheckBox.Checked = options.SearchLiterals;
			firstValueTextBox.Text = options.Condition1;
			secondValueTextBox.Text = options.Condition2;
			thirdValueTextBox.Text = options.Condition3;
			firstValueCheckBox.Checked = options.Condition1.Length > 0;
			secondValueCheckBox.Checked = options.Condition2.Length > 0;
			thirdValueCheckBox.Checked = options.Condition3.Length > 0;
			isExpanded = options.HasNums;
		}

		/// <summary>
		/// Snapshots the dialog into a new ControlFrame. With remember set, the raw find and
		/// replace texts are added to the recent-search and recent-replace lists. IsReplace always
		/// starts false here, and FindNextMatch sets it.
		/// </summary>
		internal ControlFrame BuildOptions(bool remember)
		{
			string findText = findTextBox.Text;
			string replaceText = replaceTextBox.Text;
			ControlFrame options = new ControlFrame();
			options.InSelection = selectedCellsCheckBox.Checked;
			options.MatchCase = scopeOption1CheckBox.Checked;
			options.WholeWord = scopeOption2CheckBox.Checked;
			options.MatchStart = scopeOption3CheckBox.Checked;
			options.SkipReadOnly = skipReadOnlyCheckBox.Checked;
			options.UseRegex = useWildcardsCheckBox.Checked;
			options.RegexReplace = useWildcardsCheckBox.Checked;
			options.SearchAttributes = matchOption2CheckBox.Checked;
			options.SearchNames = matchOption1CheckBox.Checked;
			options.SearchComments = matchOption3CheckBox.Checked;
			options.SearchValues = valueCheckBox.Checked;
			options.SearchStrings = textResultCheckBox.Checked;
			options.SearchLiterals = numberResultCheckBox.Checked;
			// An unchecked condition is sent as an empty string, whatever its text box holds.
			if (firstValueCheckBox.Checked)
			{
				options.Condition1 = firstValueTextBox.Text;
			}
			else
			{
				options.Condition1 = "";
			}
			if (secondValueCheckBox.Checked)
			{
				options.Condition2 = secondValueTextBox.Text;
			}
			else
			{
				options.Condition2 = "";
			}
			if (thirdValueCheckBox.Checked)
			{
				options.Condition3 = thirdValueTextBox.Text;
			}
			else
			{
				options.Condition3 = "";
			}
			options.FindText = findText;
			// With wildcards on, the texts sent to the search are unescaped. The history further
			// down still stores the raw typed text.
			if (options.UseRegex)
			{
				options.FindText = UiHelper.UnescapeText(findText);
			}
			options.ReplaceText = replaceText;
			if (options.RegexReplace)
			{
				options.ReplaceText = UiHelper.UnescapeText(replaceText);
			}
			options.IsReplace = false;
			// A replace pattern is built only with wildcards on, a replace text that
			// HasReplacePattern accepts, and a search dialog present. Otherwise ReplacePattern is
			// left as the new ControlFrame has it.
			if (useWildcardsCheckBox.Checked &&
			    UiHelper.HasReplacePattern(replaceTextBox.Text) && searchDialog != null)
			{
				options.ReplacePattern = searchDialog.BuildSettings();
			}
			if (replaceOverlay != null)
			{
				// The overlay first writes its spin values into options. When the overlay is not
				// expanded, the four fldNum flags and HasNums are then forced off.
				replaceOverlay.SaveSpinValues(options);
				if (!isExpanded)
				{
					for (int index = 0; index < 4; index++)
					{
						options.fldNum[index] = false;
					}
					options.HasNums = false;
				}
			}

			if (remember)
			{
				// The length test is made on the unescaped text, but the raw text is what goes
				// into the history.
				if (options.FindText.Length > 0)
				{
					settings.AddRecentSearch(findText);
				}
				if (options.ReplaceText.Length > 0)
				{
					settings.AddRecentReplace(replaceText);
				}
			}
			return options;
		}

		/// <summary>
		/// A replace text without a replace pattern is always ready. One with a pattern needs a
		/// search dialog that reports CanReplace.
		/// </summary>
		private bool IsReplacePatternReady()
		{
			if (UiHelper.HasReplacePattern(replaceTextBox.Text))
			{
				if (searchDialog != null && searchDialog.CanReplace())
				{
					return true;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Without wildcards any pair of texts is valid. With wildcards, UiHelper.AreTextsValid
		/// decides.
		/// </summary>
		private bool IsPatternValid()
		{
			return (!useWildcardsCheckBox.Checked ||
			        UiHelper.AreTextsValid(findTextBox.Text,
			        	replaceTextBox.Text));
		}

		/// <summary>
		/// Returns true only when a search ran and found nothing. A missing editor or empty find
		/// text returns false without searching. It records the action, works out the start row
		/// from the selection and AnchorMatch, selects the next match, and stores that match as the
		/// new anchor.
		/// </summary>
		public bool FindNextMatch(bool replace,
		                       bool focusAfter, bool silent)
		{
			Point pos;
			int startRow, startCol;
			XmlTreeNode node = null;
			XmlGridEditor editor = CurrentEditor;
			ControlFrame options = BuildOptions(true);
			EditOperation operation = new EditOperation(editor,
				options);
			Line match = new Line(null);
			bool notFound = false;
			if (editor != null && options.FindText.Length > 0)
			{
				options.IsReplace = replace;
				options.OperationId = operation.Id;
				// The action is recorded before the search, with IsReplace and the operation id
				// already set on options.
				ActiveWorkbook.Dispatcher.RecordAction(editor,
					EditCommand.AddTrackedLine, options);
				node = editor.SelectedNode;
				startRow = editor.SelectedRow;
				if (startRow >= 0)
				{
					// An empty anchor is set to the current selection with length 0, which always
					// makes the comparison below true on the first call.
					if (editor.AnchorMatch.Node == null)
					{
						editor.AnchorMatch.Node = node;
						editor.AnchorMatch.Start = startRow;
						editor.AnchorMatch.Length = 0;
					}
					if (node == editor.AnchorMatch.Node &&
					    startRow == editor.AnchorMatch.Start)
					{
						// On the anchored cell, startRow advances by the selected column only when
						// that column equals the anchor length. For example, Start 3, Length 5 and
						// column 5 give a start row of 8. A selection that has moved away from the
						// anchor starts one row later.
						startCol = editor.SelectedColumn;
						if (startCol == editor.AnchorMatch.Length)
						{
							startRow += startCol;
						}
					}
					else
					{
						startRow++;
					}
				}
				else if (node != null && node.IsEditable(node.
						Row, node.Column))
				{
					// With no selected row, an editable node makes the search start from row 0.
					// Otherwise the negative row is passed on as is.
					startRow = 0;
				}
				if (node == null)
				{
					// With nothing selected, the search starts at row 0 of the root's first child.
					node = editor.RootNode.Children[0];
					startRow = 0;
				}
				// SelectMatch can move node through ref. pos receives a point, where -1 in either
				// coordinate means there is nowhere to check it against the dialog.
				match = editor.SelectMatch(ref node, startRow,
					options,
					out pos, true);
				replaceOverlay.LoadAccumulatedValues(options);
				if (match.Node == null)
				{
					notFound = true;
					// On a miss, CurrentMatch becomes an empty match at the node where the search
					// ended. The message is skipped when silent is set.
					editor.CurrentMatch.Length = 0;
					editor.CurrentMatch.Node = node;
					if (!silent)
					{
						// The message is centred on the grid, using the left and top of the grid's
						// form plus half the grid's width and height.
						UiHelper.ShowMessageAt(
							editor.Grid.FindForm().Left +
							editor.Grid.Width / 2,
							editor.Grid.FindForm().Top +
							editor.Grid.Height / 2,
							"The text '" + findTextBox.Text +
							"' wasn't found.", TableConstants.SecondDecodedText, false);
					}
				}
				else
				{
					// For a replace pattern, the matched text is run through ReplaceInText with
					// the find text standing in as the replacement, under a separate
					// EditOperation. The real replace text is then restored, and the dialog shows
					// the pattern's SourceText and Found.
					if (options.ReplacePattern != null &&
					    searchDialog != null)
					{
						int replacedCount;
						string resultText;
						string savedReplaceText = options.ReplaceText;
						options.ReplaceText = options.FindText;
						EditOperation selfOperation =
							new EditOperation(editor,
							options);
						editor.ReplaceInText(match.Text,
							match, selfOperation, options,
							out replacedCount,
							out resultText);
						options.ReplaceText = savedReplaceText;
						searchDialog.ShowResult(options.ReplacePattern.SourceText,
							options.ReplacePattern.Found);
					}
					// When the match point falls within 100 px horizontally and 30 px vertically
					// of the dialog, the dialog moves below it, else above, else right, else left.
					// For example, pos.Y 300, height 470 and screen height 1040 give 800 < 1040,
					// so Top becomes 330.
					if (pos.X != -1 && pos.Y != -1 && Visible)
					{
						int radiusHorizontal = 100;
						int radiusVertical = 30;
						int formLeft = Left;
						int formTop = Top;
						int formWidth = Width;
						int formHeight = Height;
						int screenWidth = global::AppContext.WorkingArea.Width;
						int screenHeight = global::AppContext.WorkingArea.Height;
						if (formLeft - radiusHorizontal <= pos.X &&
						    pos.X <=
						    formLeft + formWidth + radiusHorizontal &&
						    formTop - radiusVertical <= pos.Y &&
						    pos.Y <= formTop + formHeight + radiusVertical)
						{
							if (pos.Y + radiusVertical + formHeight <
							    screenHeight)
							{
								Top = pos.Y + radiusVertical;
							}
							else if (pos.Y - radiusVertical - formHeight >= 0)
							{
								Top = pos.Y - radiusVertical - formHeight;
							}
							else if (pos.X + radiusHorizontal + formWidth <
							         screenWidth)
							{
								Left = pos.X + radiusHorizontal;
							}
							else if (pos.X - radiusHorizontal -
							         formWidth >= 0)
							{
								Left = pos.X - radiusHorizontal -
								       formWidth;
							}
						}
					}
				}
				// Runs for hits and misses. On a miss match.Node is null, so the anchor becomes
				// empty and the next call re-anchors on the current selection.
				editor.SelectedNode = match.Node;
				editor.AnchorMatch = match;
				if (focusAfter)
				{
					Focus();
				}
			}
			return notFound;
		}

		/// <summary>
		/// Find Next and Replace share FindNextMatch and differ only in the replace flag. Both
		/// refocus the dialog and show the not-found message.
		/// </summary>
		private void FindNextClick(object sender, EventArgs e)
		{
			FindNextMatch(false, true, false);
		}

		private void ReplaceClick(object sender, EventArgs e)
		{
			FindNextMatch(true, true, false);
		}

		private void FindAllClick(object sender, EventArgs e)
		{
			FindAllMatches(false);
		}

		/// <summary>
		/// With collectOnly set, it returns one node per match entry, without removing repeats, and
		/// touches no result UI except applying the style. Otherwise it fills the results window
		/// from the current editor, or from all files when that option is visible, checked and
		/// workbook-bound.
		/// </summary>
		internal List<XmlTreeNode> FindAllMatches(bool collectOnly)
		{
			bool cancelled = false;
			List<XmlTreeNode> nodes = new List<XmlTreeNode>();
			XmlGridEditor editor = CurrentEditor;
			ControlFrame options = BuildOptions(true);
			if (editor != null && options.FindText.Length > 0 &&
			    searchResultsForm != null)
			{
				searchResultsForm.CurrentSearch = options;
				searchResultsForm.ApplyGridStyle(editor.Scheme);
				searchResultsForm.Hide();
				editor.RefreshTableView(false);
				// The previous cursor is kept so it can be restored after either path.
				Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
				if (!collectOnly && searchAllFiles.Visible &&
				    searchAllFiles.Checked && mainForm != null)
				{
					string summary;
					cancelled =
							        ProcessAllFiles(options, false, out summary);
				}
				else
				{
					ActiveWorkbook.Dispatcher.RecordAction(editor,
						EditCommand.AddNamedLine, options);
					List<Line> matches =
							                editor.CollectMatches(
							                editor.RootNode,
							                options, false);
					if (collectOnly)
					{
						for (int count = matches.Count, index =
									0; index < count;
						     index++)
						{
							nodes.Add(matches[index].Node);
						}
					}
					else
					{
						searchResultsForm.AddOrUpdateResult(editor, matches);
					}
				}
				UiHelper.SetCursor(previousCursor);
				// A cancelled multi-file search clears and hides the results. A finished
				// non-collect search asks the editor to show its secondary window.
				if (cancelled)
				{
					searchResultsForm.ClearResults();
					searchResultsForm.Hide();
				}
				else if (!collectOnly)
				{
					editor.ShowSecondaryWindow();
				}
			}
			return nodes;
		}

		/// <summary>
		/// Collects every table-view tab from the left tabs, plus the right tabs when the panel is
		/// split, then replaces or collects matches in each. It returns true if the user cancelled.
		/// summary is filled only when the run completes.
		/// </summary>
		private bool ProcessAllFiles(ControlFrame options,
		                           bool replace, out string summary)
		{
			bool cancelled = false;
			List<XmlGridEditor> editors = new List<XmlGridEditor>();
			TabControl.TabPageCollection pages = mainForm.MainPanel.LeftTabs.TabPages;
			string excludedText = "";
			summary = "";
			if (options.ReplacePattern != null)
			{
				// A tab whose DocumentText equals the replace pattern's FileName, ignoring case,
				// is excluded from the run.
				excludedText = options.ReplacePattern.FileName;
			}
			foreach (TabPage page in pages)
			{
				XmlGridEditor tabEditor = mainForm.GetTabForPage(page);
				// Only tabs whose editor reports IsTableView are searched. The tab whose document text
				// equals the excluded text (compared without regard to case) is left out.
				if (tabEditor != null && tabEditor.IsTableView &&
				    string.Compare(tabEditor.DocumentText, excludedText, true) != 0)
				{
					editors.Add(tabEditor);
				}
			}
			if (mainForm.MainPanel.IsSplit)
			{
				TabControl.TabPageCollection secondPages =
						        mainForm.MainPanel.RightTabs.TabPages;
				foreach (TabPage secondPage in secondPages)
				{
					XmlGridEditor tabEditor = mainForm.GetTabForPage(secondPage);
					if (tabEditor != null && tabEditor.IsTableView &&
					    string.Compare(tabEditor.DocumentText, excludedText,
					    	true) != 0)
					{
						editors.Add(tabEditor);
					}
				}
			}
			{
				ProgressDialog progress = null;
				int editorCount = editors.Count;
				// A progress dialog appears only for more than one editor. The workbook is
				// disabled while it runs and re-enabled afterwards. DoEvents lets the dialog paint
				// before the work starts.
				if (editorCount > 1)
				{
					progress = new ProgressDialog(this,
						(replace ? UiHelper.Decode(new byte[]{0, 55, 34, 62, 51, 49, 55, 114, 51, 62, 62, 114, 122}, 82) : UiHelper.Decode(new byte[]{55, 24, 31, 21, 81, 16, 29, 29, 81, 89}, 113)) +
						editors.Count.ToString() + " files)", true);
					progress.SetStep(10);
					progress.Show();
					progress.RestartTimer();
					Application.DoEvents();
					mainForm.Enabled = false;
				}

				int replacedCount = 0, failedInEditor, unchangedInEditor;
				int totalReplaced = 0, totalFailed = 0;
				for (int index = 0; index < editorCount;
				     index++)
				{
					XmlGridEditor current = editors[index];
					if (replace)
					{
						replacedCount = ReplaceInEditor(current,
							options, out failedInEditor, out unchangedInEditor);
						// The count subtracts unchanged replacements but never drops to 0 when
						// something matched. For example, 5 and 2 give 3, and 2 and 2 give 1.
						// ReplaceAllMatches applies the same rule.
						if (replacedCount > 0)
						{
							replacedCount -= unchangedInEditor;
							if (replacedCount == 0)
							{
								replacedCount = 1;
							}
						}
						totalReplaced += replacedCount;
						totalFailed += failedInEditor;
					}
					else
					{
						ActiveWorkbook.Dispatcher.RecordAction(current,
							EditCommand.AddNamedLine, options);
						List<Line> matches =
								                current.CollectMatches(
								                current.RootNode,
								                options, false);
						searchResultsForm.AddOrUpdateResult(current, matches);
					}
					if (progress != null)
					{
						// Percent done is ceil(100 × (index + 1) / count), capped at 100. With 3
						// editors that gives 34, 67 and 100.
						progress.UpdateProgress((int) Math.Min(100,
							Math.Ceiling(
							 100.0 * (index + 1) / editorCount)));
						Application.DoEvents();
						System.Threading.Thread.Sleep(5);
						// Cancellation is checked only between editors, so the editor being
						// processed always finishes.
						if (progress.Cancelled)
						{
							cancelled = true;
							break;
						}
					}
				}

				if (progress != null)
				{
					progress.Refresh();
					System.Threading.Thread.Sleep(5);
					mainForm.Enabled = true;
					progress.Hide();
					progress.Close();
				}
				if (!cancelled)
				{
					// totalReplaced and the editor count are joined with the text pieces. The word
					// after the count takes an "s" when there is more than one editor. A failure
					// line is added only when some replacements failed.
					summary = totalReplaced.ToString() + UiHelper.Decode(new byte[]{21, 71, 80, 69, 89, 84, 86, 80, 88, 80, 91, 65, 29, 70, 28, 21, 93, 84, 70, 21, 87, 80, 80, 91, 21, 81, 90, 91, 80, 21, 92, 91, 21}, 53) + editors.Count.ToString() + UiHelper.Decode(new byte[]{62, 120, 119, 114, 123}, 30) + (editors.Count <= 1 ? "" : "s") + ".";
					if (totalFailed > 0)
					{
						summary += Environment.NewLine + totalFailed.ToString() + UiHelper.Decode(new byte[]{232, 186, 173, 184, 164, 169, 171, 173, 165, 173, 166, 188, 224, 187, 225, 232, 160, 169, 187, 232, 174, 169, 161, 164, 173, 172, 230}, 200);
					}
				}
				return cancelled;
			}
		}

		/// <summary>
		/// The multi-file path builds fresh options and shows the summary only when it is
		/// non-empty. That happens only when the run was not cancelled, since a completed summary
		/// always starts with a number.
		/// </summary>
		private void ReplaceAllClick(object sender, EventArgs e)
		{
			if (searchAllFiles.Visible && searchAllFiles.Checked &&
			    mainForm != null)
			{
				string summary;
				Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
				ProcessAllFiles(BuildOptions(true), true, out summary);
				UiHelper.SetCursor(previousCursor);
				if (summary.Length > 0)
				{
					UiHelper.ShowMessage(summary);
				}
			}
			else
			{
				ReplaceAllMatches(false);
			}
		}

		/// <summary>
		/// Returns the adjusted replacement count. silent suppresses the result message, and focus
		/// returns to the dialog either way.
		/// </summary>
		internal int ReplaceAllMatches(bool silent)
		{
			XmlGridEditor editor = CurrentEditor;
			ControlFrame
					options = BuildOptions(true);
			int replacedCount = 0;
			if (editor != null && options.FindText.Length > 0)
			{
				int failedCount;
				int unchangedCount;
				Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
				replacedCount = ReplaceInEditor(editor, options,
					out failedCount, out unchangedCount);
				UiHelper.SetCursor(previousCursor);
				Focus();
				if (replacedCount > 0)
				{
					replacedCount -= unchangedCount;
					if (replacedCount == 0)
					{
						replacedCount = 1;
					}
				}
				if (!silent)
				{
					if (failedCount == 0)
					{
						UiHelper.ShowMessage(replacedCount +
											  " replacement(s) has been done.");
					}
					else
					{
						UiHelper.ShowMessage(replacedCount +
						                       " replacement(s) has been done." +
											   Environment.NewLine + 
											   failedCount.ToString() +
											   " replacement(s) has failed.");
					}
				}
			}
			return replacedCount;
		}

		private int ReplaceInEditor(XmlGridEditor editor,
		                          ControlFrame options,
		                          out int failedCount,
		                          out int unchangedCount)
		{
			editor.RefreshTableView(false);
			editor.SaveEditPosition();
			ActiveWorkbook.Dispatcher.RecordAction(editor, EditCommand.AddTrackedDataLine,
				options);
			// ShowGridLines is temporarily set to InSelection while the root node is shown, then
			// restored before the replace runs.
			bool showGridLines = editor.ShowGridLines;
			editor.ShowGridLines = options.InSelection;
			editor.ShowNodeImmediate(editor.RootNode, true, false);
			editor.ShowGridLines = showGridLines;
			// Modifies the caller's options. In ProcessAllFiles the same object is passed to every
			// editor, so SkipReadOnly stays true for the whole run whatever the check box says.
			options.SkipReadOnly = true;
			int replacedCount = editor.ReplaceAll(options,
				out failedCount,
				out unchangedCount);
			replaceOverlay.LoadAccumulatedValues(options);
			// The grid is rebuilt and the selection refreshed only when something was replaced.
			// The editor is closed in every case.
			if (replacedCount > 0)
			{
				editor.RebuildGrid(false, true);
				editor.ShowCell(false);
				editor.RefreshSelection();
				editor.EndEdit();
			}
			editor.CloseEditor(false);
			return replacedCount;
		}

		/// <summary>
		/// Wired to clicks on the form and on the four group boxes, so clicking empty space closes
		/// both drop-downs.
		/// </summary>
		private void HideSuggestions(object sender, EventArgs e)
		{
			if (findSuggestions.Visible)
			{
				findSuggestions.Hide();
			}
			if (replaceSuggestions.Visible)
			{
				replaceSuggestions.Hide();
			}
		}

		/// <summary>
		/// A first Escape closes an open drop-down, and the next one goes to FormKeyDown and hides
		/// the dialog. Return closes the list and runs find-next. Any other key goes to the
		/// suggestion list.
		/// </summary>
		private void FindTextKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				if (findSuggestions.Visible)
				{
					findSuggestions.Hide();
				}
				else
				{
					FormKeyDown(sender, e);
				}
			}
			else if (e.KeyCode == Keys.Return)
			{
				findSuggestions.Hide();
				FindNextMatch(false, true, false);
			}
			else
			{
				findSuggestions.ProcessTextKey(e);
			}
		}

		private void FindTextLeave(object sender, EventArgs e)
		{
			// The list stays open when focus has moved into it, for example to pick an entry with
			// the mouse.
			if (!findSuggestions.Focused)
			{
				findSuggestions.Hide();
			}
		}

		private void FindHistoryClick(object sender, EventArgs e)
		{
			findSuggestions.ToggleVisibility();
		}

		private void ReplaceTextKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				if (replaceSuggestions.Visible)
				{
					replaceSuggestions.Hide();
				}
				else
				{
					FormKeyDown(sender, e);
				}
			}
			else if (e.KeyCode == Keys.Return)
			{
				// Return in the replace box is ignored rather than passed to the suggestion list,
				// so it never triggers a replace.
				return;
			}
			else
			{
				replaceSuggestions.ProcessTextKey(e);
			}
		}

		private void ReplaceTextLeave(object sender, EventArgs e)
		{
			if (!replaceSuggestions.Focused)
			{
				replaceSuggestions.Hide();
			}
		}

		private void ReplaceHistoryClick(object sender, EventArgs e)
		{
			replaceSuggestions.ToggleVisibility();
		}

		private void FindTextClick(object sender, EventArgs e)
		{
			findSuggestions.Hide();
		}

		private void ReplaceTextClick(object sender, EventArgs e)
		{
			replaceSuggestions.Hide();
		}

		private void ExpandButtonPaint(object sender, PaintEventArgs e)
		{
			// Collapsed draws a raised 1 px border, with light top and left and dark bottom and
			// right. Expanded draws a 2 px inset border in one light colour.
			if (!isExpanded)
			{
				ControlPaint.DrawBorder(e.Graphics,
					expandButton.ClientRectangle, SystemColors.ControlLightLight,
					1, ButtonBorderStyle.Outset,
					SystemColors.ControlLightLight,
					1, ButtonBorderStyle.Outset,
					SystemColors.ControlDarkDark, 1,
					ButtonBorderStyle.Inset, SystemColors.ControlDarkDark, 1,
					ButtonBorderStyle.Inset);
			}
			else
			{
				ControlPaint.DrawBorder(e.Graphics,
					expandButton.ClientRectangle, SystemColors.ControlLightLight,
					2, ButtonBorderStyle.Inset,
					SystemColors.ControlLightLight, 2,
					ButtonBorderStyle.Inset,
					SystemColors.ControlLightLight, 2,
					ButtonBorderStyle.Inset, SystemColors.ControlLightLight, 2,
					ButtonBorderStyle.Inset);
			}
		}

		private void UpdateExpandToolTip()
		{
			if (isExpanded)
			{
				toolTip.SetToolTip(expandButton,
					UiHelper.Decode(new byte[]{21, 55, 60, 49, 62, 49, 59, 57, 44, 55, 42, 43, 120, 57, 42, 61, 120, 57, 59, 44, 49, 46, 61}, 88));
			}
			else
			{
				toolTip.SetToolTip(expandButton,
					UiHelper.Decode(new byte[]{250, 216, 211, 222, 209, 222, 212, 214, 195, 216, 197, 196, 151, 214, 197, 210, 151, 217, 216, 195, 151, 214, 212, 195, 222, 193, 210}, 183));
			}
		}

		private void ExpandButtonMouseDown(object sender, MouseEventArgs e)
		{
			// A left click toggles isExpanded, and with it the button's bold font and the overlay,
			// but only while wildcards are on. A right click shows or hides the overlay without
			// changing isExpanded.
			if (e.Button == MouseButtons.Left)
			{
				if (useWildcardsCheckBox.Checked)
				{
					if (!isExpanded)
					{
						isExpanded = true;
						expandButton.Font =
								appContext.CreateFont(expandButton.Font,
							FontStyle.Bold);
						ShowReplaceOverlay(true);
					}
					else
					{
						isExpanded = false;
						expandButton.Font =
								appContext.CreateFont(expandButton.Font,
							FontStyle.Regular);
						replaceOverlay.Hide(false);
					}
					UpdateExpandToolTip();
					expandButton.Invalidate();
				}
			}
			else if (e.Button == MouseButtons.Right)
			{
				if (replaceOverlay.Visible)
				{
					replaceOverlay.Hide(false);
				}
				else
				{
					ShowReplaceOverlay(true);
				}
			}
		}

		#region Search scope

		/// <summary>
		/// Wired to Click, not CheckedChanged, so the Checked changes that LoadOptions makes in
		/// code leave the enabled state of the two sub-options as it was.
		/// </summary>
		private void ValueCheckBoxClick(object sender, EventArgs e)
		{
			if (!valueCheckBox.Checked)
			{
				textResultCheckBox.Enabled = false;
				numberResultCheckBox.Enabled = false;
			}
			else
			{
				textResultCheckBox.Enabled = true;
				numberResultCheckBox.Enabled = true;
			}
		}

		#endregion Search scope

		/// <summary>
		/// Keeps each history button as tall as its text box whenever the button is resized.
		/// </summary>
		private void FindHistoryButtonResize(object sender, EventArgs e)
		{
			findHistoryButton.Height = findTextBox.Height;
		}

		private void ReplaceHistoryButtonResize(object sender, EventArgs e)
		{
			replaceHistoryButton.Height = replaceTextBox.Height;
		}

		#endregion Find and replace
	}
}
