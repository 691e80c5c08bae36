/*
 * A find-and-replace window that works on the active editor of its owner panel. Find, Replace and
 * Replace All each pack the form's texts and options into a ControlFrame, record it with the
 * editor's dispatcher, then search with FindNext or replace with ComputeVisibleRows on the editor
 * buffer. RefreshSearchState keeps the replace buttons, the expand button and two optional helper
 * windows, the search dialog and the number form, in step with the current texts and regex option.
 * A user close is turned into a hide, so the same instance is reused. Two history drop-downs fed
 * from the settings' recent lists sit over the text boxes.
 */
namespace XmlEditor
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public partial class SearchForm : Form
	{
		/// <summary>
		/// The owner supplies the active editor for every search and is brought to the front
		/// whenever this form hides.
		/// </summary>
		SplitEditorPanel owner;
		global::AppContext appContext;
		/// <summary>
		/// These two helper windows may be null; the refresh and build paths check them before use.
		/// </summary>
		SearchDialog searchDialog;
		ReplaceNumberForm replaceNumberForm;
		/// <summary>
		/// Provides the recent find and replace lists and receives new entries when a search is
		/// remembered.
		/// </summary>
		AppSettings settings;
		/// <summary>
		/// Created in InitHistoryLists, so they stay null until the constructor has called it.
		/// </summary>
		PathSuggestionList findHistoryList;
		PathSuggestionList replaceHistoryList;

		/// <summary>
		/// Set by the expand button. When false, BuildSearchParams clears the number-field flags.
		/// It also picks between the raised and inset border in OnExpandButtonPaint.
		/// </summary>
		internal bool expanded = false;

		/// <summary>
		/// Must run after InitializeComponent, because it reads the text boxes, the history buttons
		/// and the designer-set Width and Height. Each list is also registered with the other
		/// through AddChildDropDown.
		/// </summary>
		void InitHistoryLists()
		{
			findHistoryList = new PathSuggestionList(this, findTextBox, findHistoryButton, settings.RecentSearchList);
			findHistoryList.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.Controls.Add(findHistoryList);
			// BringToFront keeps the drop-down drawn above the group boxes it overlaps.
			findHistoryList.BringToFront();
			replaceHistoryList = new PathSuggestionList(this, replaceTextBox, replaceHistoryButton, settings.RecentReplaceList);
			replaceHistoryList.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.Controls.Add(replaceHistoryList);
			replaceHistoryList.BringToFront();
			findHistoryList.AddChildDropDown(replaceHistoryList);
			replaceHistoryList.AddChildDropDown(findHistoryList);


			// The size limits come from the starting size, so the height is fixed and the form can
			// widen only up to twice its initial width.
			this.MinimumSize = new System.Drawing.Size(this.Width, this.Height);
			this.MaximumSize = new System.Drawing.Size(2 * this.Width, this.Height);

			// The group boxes cover most of the form, so their clicks are routed to OnFormClick to
			// close open history lists, as clicks on the bare form do.
			optionsGroupBox.MouseClick += new MouseEventHandler(OnFormClick);
			textGroupBox.MouseClick += new MouseEventHandler(OnFormClick);
		}

		/// <summary>
		/// The collaborators are stored before InitializeComponent because InitHistoryLists reads
		/// settings right after it.
		/// </summary>
		public SearchForm(SplitEditorPanel ownerPanel, SearchDialog dialog, ReplaceNumberForm numberForm, AppSettings appSettings, global::AppContext context)
		{
			owner = ownerPanel;
			appContext = context;
			searchDialog = dialog;
			replaceNumberForm = numberForm;
			settings = appSettings;

			InitializeComponent();

			InitHistoryLists();

			Icon = UiHelper.GetAppIcon();
		}

		~SearchForm()
		{
			optionsGroupBox.MouseClick -= new MouseEventHandler(OnFormClick);
			textGroupBox.MouseClick -= new MouseEventHandler(OnFormClick);

			owner = null;
			appContext = null;
			searchDialog = null;
			replaceNumberForm = null;
			settings = null;
			findHistoryList = null;
			replaceHistoryList = null;
		}

		void UpdateSearchDialog()
		{
			if (searchDialog != null)
			{
				// Sends the replace text and regex state so the dialog can decide whether to show
				// itself.
				searchDialog.UpdateVisibility(replaceTextBox.Text, regexCheckBox.Checked, null, this);
			}
		}

		void ShowReplaceNumberForm(bool force)
		{
			if (replaceNumberForm != null)
			{
				// The force flag is passed through. Refresh and activation pass false, while the
				// expand button's clicks pass true.
				replaceNumberForm.ShowNearWindows(replaceTextBox.Text, regexCheckBox.Checked, expanded, null, this, force);
			}
		}

		public void SetFindText(string text)
		{
			findTextBox.Text = text;
		}

		public void FocusFindText()
		{
			// Selecting all before focusing lets typing overwrite the previous query.
			findTextBox.SelectAll();
			findTextBox.Focus();
		}

		public string GetFindText()
		{
			return findTextBox.Text;
		}

		void OnRegexCheckedChanged(object sender, EventArgs e) // regexCheckBox.CheckedChanged
		{
			// The dialog is updated before the button states are recomputed, because
			// IsReplacementValid asks the dialog whether it can replace.
			UpdateSearchDialog();
			RefreshSearchState(sender, e);
		}

		/// <summary>
		/// Replace and Replace All are enabled only when IsTextValid passes and, with regex on,
		/// IsReplacementValid also passes. The find button is never touched here. A null sender
		/// skips pushing updates to the dialog and the number form, but the buttons and the expand
		/// button are still refreshed.
		/// </summary>
		public void RefreshSearchState(object sender, EventArgs e) // replaceTextBox.TextChanged
		{ // active search text / replace text / text hints
			if (!IsTextValid())
			{
				replaceButton.Enabled = false;
				replaceAllButton.Enabled = false;
			}
			else
			{
				replaceButton.Enabled = true;
				replaceAllButton.Enabled = true;
				if (regexCheckBox.Checked && !IsReplacementValid())
				{
					replaceButton.Enabled = false;
					replaceAllButton.Enabled = false;
				}
			}
			if (sender != null)
			{
				UpdateSearchDialog();
				if (replaceNumberForm != null)
				{
					replaceNumberForm.HighlightReplacePattern(BuildSearchParams(false));
				}
			}

			// With regex on and a number sign in the replace text, the expand button appears and
			// the number form is offered unforced. Otherwise the button is hidden and the number
			// form is closed.
			if (regexCheckBox.Checked && UiHelper.ContainsNumberSign(replaceTextBox.Text))
			{
				expandButton.Show();
				UpdateExpandToolTip();
				ShowReplaceNumberForm(false);
			}
			else
			{
				expandButton.Hide();
				if (replaceNumberForm != null)
				{
					replaceNumberForm.Hide(true);
				}
			}
		}

		void HideAll()
		{
			// The helper windows are hidden before the form itself, so none stays floating over
			// the editor.
			if (searchDialog != null && searchDialog.Visible)
			{
				searchDialog.Hide();
			}
			if (replaceNumberForm != null && replaceNumberForm.Visible)
			{
				replaceNumberForm.Hide(true);
			}
			this.Hide();
		}

		public void OnFormClosingRequest(object sender, FormClosingEventArgs e) // FormClosing
		{
			// Only a user close or an unspecified close is cancelled and turned into a hide, which
			// keeps the instance alive for the next search. Any other close reason lets the form
			// really close.
			if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
			{
				HideAll();
				if (owner != null)
				{
					owner.BringEditorToFront();

					// The editor is raised once now and again through BeginInvoke after the
					// current message finishes, so it stays in front once the hide and activation
					// changes settle.
					this.BeginInvoke(new Action(() =>
					{
						owner.BringEditorToFront();
					}));
				}
				e.Cancel = true;
			}
		}

		void OnKeyDown(object sender, KeyEventArgs e) // KeyDown
		{
			// This handler is shared by the form, the check boxes and the history buttons. Escape
			// hides everything and returns focus to the editor.
			if (e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				HideAll();
				if (owner != null)
				{
					owner.BringEditorToFront();
				}
			}

			// Because && binds tighter than ||, F3 runs Find only without modifiers, while the F
			// key runs it with or without modifiers. F4 and R act the same way for Replace.
			if (e.KeyCode == Keys.F3 && !e.Alt && !e.Control && !e.Shift ||
				e.KeyCode == Keys.F)
			{
				OnFindClick(this, EventArgs.Empty);
				e.Handled = true;
			}
			if (e.KeyCode == Keys.F4 && !e.Alt && !e.Control && !e.Shift ||
				e.KeyCode == Keys.R)
			{
				OnReplaceClick(this, EventArgs.Empty);
				e.Handled = true;
			}
		}

		internal void LoadSettings(ControlFrame frame)
		{
			// Setting the texts raises TextChanged, which runs RefreshSearchState. Regex is set
			// last, so if its value changes, its handler sees the new texts.
			findTextBox.Text = frame.FindText;
			replaceTextBox.Text = frame.ReplaceText;

			onlySelectedCheckBox.Checked = frame.InSelection;
			matchCaseCheckBox.Checked = frame.MatchCase;
			regexCheckBox.Checked = frame.UseRegex;
		}

		/// <summary>
		/// Packs the form's options into a ControlFrame. With remember set, non-empty texts are
		/// added to the recent lists. Whole-word, match-start and skip-read-only are always off here.
		/// </summary>
		ControlFrame BuildSearchParams(bool remember)
		{
			string findText = findTextBox.Text;
			string replaceText = replaceTextBox.Text;

			ControlFrame frame = new ControlFrame();

			frame.InSelection = onlySelectedCheckBox.Checked; // Text only search on select range
			frame.MatchCase = matchCaseCheckBox.Checked; // Match case

			frame.WholeWord = false;
			frame.MatchStart = false;
			frame.SkipReadOnly = false;

			frame.UseRegex = regexCheckBox.Checked; // regexpSearch
			frame.RegexReplace = regexCheckBox.Checked; // regexpReplace

			frame.Condition1 = "";
			frame.Condition2 = "";
			frame.Condition3 = "";

			frame.FindText = findText; // srchText
			frame.ReplaceText = replaceText; // repText

			frame.IsSearchButton = true; // isSearchButton
			frame.RestQuotes = true; // restQuotes
			frame.RestRegexp = true; // restRegexp
			frame.RestExactly = true; // restExactly

			// In regex mode the find text is unescaped after being copied into the frame. The
			// replace text is re-read from its box and unescaped under the same regex flag.
			if (frame.UseRegex)
			{
				frame.FindText = UiHelper.UnescapeText(frame.FindText);
			}

			frame.ReplaceText = replaceTextBox.Text;
			if (frame.RegexReplace)
			{
				frame.ReplaceText = UiHelper.UnescapeText(frame.ReplaceText);
			}

			frame.IsReplace = false;
			// A replace pattern from the search dialog is attached only when regex is on, the
			// replace text contains a pattern, and the dialog exists.
			if (regexCheckBox.Checked && UiHelper.HasReplacePattern(replaceTextBox.Text) && searchDialog != null)
			{
				frame.ReplacePattern = searchDialog.BuildSettings();
			}

			if (replaceNumberForm != null)
			{
				replaceNumberForm.SaveSpinValues(frame);
				// When the number form is collapsed, the spin values it saved are neutralised: all
				// four field flags and HasNums are cleared, so no numbering is applied.
				if (!expanded)
				{
					for (int i = 0; i < 4; i++)
					{
						frame.fldNum[i] = false;
					}
					frame.HasNums = false;
				}
			}

			// The length tests use the frame's possibly unescaped texts, but the raw box texts are
			// what get stored in the recent lists.
			if (remember)
			{
				if (frame.FindText.Length > 0)
				{
					settings.AddRecentSearch(findText);
				}
				if (frame.ReplaceText.Length > 0)
				{
					settings.AddRecentReplace(replaceText);
				}
			}

			return frame;
		}

		bool IsTextValid() // text is not empty
		{
			// With regex off this always passes, so plain mode never disables the replace buttons
			// on text grounds.
			if (regexCheckBox.Checked)
			{
				return UiHelper.AreTextsValid(findTextBox.Text, replaceTextBox.Text);
			}
			return true;
		}

		/// <summary>
		/// Returns true only when a search actually ran and found nothing. It returns false when
		/// there is no active editor or the find text is empty, and it does no search in either
		/// case.
		/// </summary>
		public bool RunSearch(bool replace, bool focusForm, bool silent) // Search / Replace
		{
			bool notFound = false;
			ControlFrame r = BuildSearchParams(true);
			XmlGridEditor editor = owner.GetActiveEditor();

			if (editor != null && r.FindText.Length > 0)
			{ // 0 means replace none of them
				// The previous anchor is deactivated before searching and is set again only on a
				// hit.
				editor.AnchorMatch.IsActive = false;

				r.IsReplace = replace;
				if (!r.InSelection)
				{
					// Without selection-only, selection slot 1 is cleared so the search covers the
					// whole text.
					editor.Buffer.ClearSelectionAt(1); // Set Whole text select
				}
				editor.Context.Dispatcher.RecordAction(editor, EditCommand.AddTrackedSelectLine, new object[] { r });

				LoadOptions startPosition = editor.Buffer.SelectionStartPosition;
				// If the selection start is still the last match and the caret sits on its start,
				// the search begins at the selection end. Repeated Find then steps past the
				// current hit instead of finding it again.
				if (startPosition == editor.AnchorMatch.Details)
				{
					long caretOffset = editor.Buffer.CharIndex2;
					if (caretOffset == editor.AnchorMatch.Start)
					{
						startPosition = editor.Buffer.SelectionEndPosition;
					}
				}

				Line match;

				Point matchPoint;

				match = editor.FindNext(startPosition, r, out matchPoint);
				if (!match.Details.IsValid)
				{
					notFound = true;
					if (!silent)
					{
						// The not-found message is centred on the main form when the panel has
						// one, otherwise on the panel itself.
						MainForm mainForm = owner.Owner;
						int left = owner.Left;
						int top = owner.Top;
						int width = owner.Width;
						int height = owner.Height;
						if (mainForm != null)
						{
							left = mainForm.Left;
							top = mainForm.Top;
							width = mainForm.Width;
							height = mainForm.Height;
						}
						UiHelper.ShowMessageAt(
							left + width / 2,
							top + height / 2,
							"The text '" + findTextBox.Text + "' wasn't found.",
							TableConstants.SecondDecodedText,
							false);
					}
				}
				else
				{
					replaceNumberForm.LoadAccumulatedValues(r);
					// A replace with a dialog pattern is applied to the matched node at once, and
					// the dialog is given the source text and the found result.
					if (r.ReplacePattern != null && searchDialog != null)
					{
						EditOperation operation = new EditOperation(editor, r);
						operation.Apply(match.Node, r, match);
						searchDialog.ShowResult(r.ReplacePattern.SourceText, r.ReplacePattern.Found);
					}

					// If the match point lies within the form's bounds widened by 30 pixels, the
					// form moves out of the way. It tries below, then above, then right, then
					// left, and takes the first that fits on screen. For example, with Top 100,
					// Height 230, a match at Y 150 and a screen height of 1000,
					// 150+30+230=410<1000 gives Top 180. If nothing fits, the form stays put.
					if (matchPoint.X != -1 && matchPoint.Y != -1 && this.Visible)
					{
						int marginX = 30;
						int marginY = 30;
						int formLeft = this.Left;
						int formTop = this.Top;
						int formWidth = this.Width;
						int formHeight = this.Height;
						int screenWidth = global::AppContext.WorkingArea.Width;
						int screenHeight = global::AppContext.WorkingArea.Height;
						if (formLeft - marginX <= matchPoint.X && matchPoint.X <= formLeft + formWidth + marginX && formTop - marginY <= matchPoint.Y && matchPoint.Y <= formTop + formHeight + marginY)
						{
							if (matchPoint.Y + marginY + formHeight < screenHeight)
							{
								this.Top = matchPoint.Y + marginY;
							}
							else if (matchPoint.Y - marginY - formHeight >= 0)
							{
								this.Top = matchPoint.Y - marginY - formHeight;
							}
							else if (matchPoint.X + marginX + formWidth < screenWidth)
							{
								this.Left = matchPoint.X + marginX;
							}
							else if (matchPoint.X - marginX - formWidth >= 0)
							{
								this.Left = matchPoint.X - marginX - formWidth;
							}
						}
					}
				}

				if (match.Details.IsValid)
				{
					// Storing the match as the anchor lets the next call recognise it and skip
					// past it.
					editor.AnchorMatch = match;
					editor.AnchorMatch.IsActive = true;
				}
				if (focusForm)
				{
					this.Focus();
				}
			}
			return notFound;
		}

		void OnFindClick(object sender, EventArgs e) // findButton.Click
		{
			RunSearch(false, true, false);
		}

		void OnReplaceClick(object sender, EventArgs e) // replaceButton.Click
		{
			RunSearch(true, true, false);
		}

		void OnReplaceAllClick(object sender, EventArgs e) // replaceAllButton.Click
		{
			ReplaceAllMatches(false);
		}

		/// <summary>
		/// Returns the replacement count reported by ComputeVisibleRows, and 0 when there is no
		/// editor or the find text is empty. The location is captured before any selection is
		/// cleared.
		/// </summary>
		internal int ReplaceAllMatches(bool silent)
		{
			XmlGridEditor editor = owner.GetActiveEditor();
			ControlFrame frame = BuildSearchParams(true);
			int count = 0;
			if (editor != null && frame.FindText.Length > 0)
			{
				Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);

				editor.Buffer.CaptureLocation();

				if (!frame.InSelection)
				{
					// Without selection-only, both selection slots 0 and 1 are cleared so the
					// whole document is processed.
					editor.Buffer.ClearSelectionAt(0);
					editor.Buffer.ClearSelectionAt(1);
				}

				editor.Context.Dispatcher.RecordAction(editor, EditCommand.AddTrackedDataLine, new object[] { frame });

				count = editor.Buffer.ComputeVisibleRows(frame);

				replaceNumberForm.LoadAccumulatedValues(frame);

				if (count > 0)
				{
					// Validation is started only when something changed.
					editor.Buffer.ValidateDocumentAsync();
				}

				// The wait cursor is restored before focusing and before the optional count
				// message.
				UiHelper.SetCursor(previousCursor);

				this.Focus();

				if (!silent)
				{
					UiHelper.ShowMessage(count.ToString() + " replacements has been done.");
				}
			}
			return count;
		}

		void OnActivated(object sender, EventArgs e) // Activated
		{
			// The form is passed as sender, so the refresh also updates the dialog and the
			// number-form highlighting.
			UpdateSearchDialog();
			ShowReplaceNumberForm(false);
			RefreshSearchState(sender, e);
		}

		bool IsReplacementValid()
		{
			// Text without a replace pattern is always valid. With a pattern, the search dialog
			// must exist and report that it can replace.
			if (UiHelper.HasReplacePattern(replaceTextBox.Text))
			{
				if (searchDialog != null && searchDialog.CanReplace())
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			return true;
		}

		void OnFormClick(object sender, EventArgs e) // Form.Click
		{
			// Closes whichever history lists are open; it is also wired to the group boxes' mouse
			// clicks.
			if (findHistoryList.Visible)
			{
				findHistoryList.Hide();
			}
			if (replaceHistoryList.Visible)
			{
				replaceHistoryList.Hide();
			}
		}

		void OnFindTextKeyDown(object sender, KeyEventArgs e) // findTextBox
		{
			// The first Escape closes an open history list, and a second Escape hides the whole
			// form through OnKeyDown.
			if (e.KeyCode == Keys.Escape)
			{
				if (findHistoryList.Visible)
				{
					findHistoryList.Hide();
				}
				else
				{
					OnKeyDown(sender, e);
				}
			}
			else if (e.KeyCode == Keys.Return)
			{
				findHistoryList.Hide();
				RunSearch(false, true, false);
			}
			else
			{
				// Keys other than Escape and Return are forwarded to the history list through
				// ProcessTextKey.
				findHistoryList.ProcessTextKey(e);
			}
		}

		void OnFindTextLeave(object sender, EventArgs e) // findTextBox
		{
			// The list is kept open when focus moved into it, so picking an entry still works.
			if (!findHistoryList.Focused)
			{
				findHistoryList.Hide();
			}
		}

		void OnFindHistoryClick(object sender, EventArgs e) // findHistoryButton.Click
		{
			findHistoryList.ToggleVisibility();
		}

		void OnReplaceTextKeyDown(object sender, KeyEventArgs e) // replaceTextBox
		{
			if (e.KeyCode == Keys.Escape)
			{
				if (replaceHistoryList.Visible)
				{
					replaceHistoryList.Hide();
				}
				else
				{
					OnKeyDown(sender, e);
				}
			}
			else if (e.KeyCode == Keys.Return)
			{
			}
			else
			{
				replaceHistoryList.ProcessTextKey(e);
			}
		}

		void OnReplaceTextLeave(object sender, EventArgs e) // replaceTextBox
		{
			if (!replaceHistoryList.Focused)
			{
				replaceHistoryList.Hide();
			}
		}

		void OnReplaceHistoryClick(object sender, EventArgs e) // replaceHistoryButton.Click
		{
			replaceHistoryList.ToggleVisibility();
		}

		void OnFindTextClick(object sender, EventArgs e) // findTextBox.Click
		{
			findHistoryList.Hide();
		}

		void OnReplaceTextClick(object sender, EventArgs e) // replaceTextBox.Click
		{
			replaceHistoryList.Hide(); // Drop History Form from replaceTextBox
		}

		void OnButtonKeyDown(object sender, KeyEventArgs e) // IDCANCEL Button
		{
			// Buttons forward only Escape; other keys keep the buttons' own handling.
			if (e.KeyCode == Keys.Escape)
			{
				OnKeyDown(sender, e);
			}
		}

		void OnExpandButtonPaint(object sender, PaintEventArgs pe) // expandButton.Paint
		{
			// Collapsed draws a raised one-pixel border, and expanded draws a two-pixel inset
			// border.
			if (!expanded)
			{
				ControlPaint.DrawBorder(pe.Graphics, expandButton.ClientRectangle,
					SystemColors.ControlLightLight, 1, ButtonBorderStyle.Outset,  // Left
					SystemColors.ControlLightLight, 1, ButtonBorderStyle.Outset,  // Top
					SystemColors.ControlDarkDark, 1, ButtonBorderStyle.Inset,     // Right
					SystemColors.ControlDarkDark, 1, ButtonBorderStyle.Inset);    // Bottom
			}
			else
			{
				ControlPaint.DrawBorder(pe.Graphics, expandButton.ClientRectangle,
					SystemColors.ControlLightLight, 2, ButtonBorderStyle.Inset,  // Left
					SystemColors.ControlLightLight, 2, ButtonBorderStyle.Inset,  // Top
					SystemColors.ControlLightLight, 2, ButtonBorderStyle.Inset,     // Right
					SystemColors.ControlLightLight, 2, ButtonBorderStyle.Inset);    // Bottom
			}
		}

		void UpdateExpandToolTip()
		{
			// The tooltip text follows expanded; it is refreshed after every toggle and whenever
			// the button is shown.
			if (expanded)
			{
				toolTip.SetToolTip(expandButton, UiHelper.Decode(new byte[] { 189, 159, 148, 153, 150, 153, 147, 145, 132, 159, 130, 131, 208, 145, 130, 149, 208, 145, 147, 132, 153, 134, 149 }, 240));
			}
			else
			{
				toolTip.SetToolTip(expandButton, UiHelper.Decode(new byte[] { 96, 66, 73, 68, 75, 68, 78, 76, 89, 66, 95, 94, 13, 76, 95, 72, 13, 67, 66, 89, 13, 76, 78, 89, 68, 91, 72 }, 45));
			}
		}

		void OnExpandButtonMouseDown(object sender, MouseEventArgs e) // expandButton.MouseDown
		{
			// A left click toggles expanded only while regex is on, bolding the font when expanded
			// and showing or hiding the number form to match. A right click shows or hides the
			// number form without changing expanded.
			if (e.Button == MouseButtons.Left)
			{
				if (regexCheckBox.Checked)
				{
					if (!expanded)
					{
						expanded = true;
						expandButton.Font = appContext.CreateFont(expandButton.Font, FontStyle.Bold);
						ShowReplaceNumberForm(true);
					}
					else
					{
						expanded = false;
						expandButton.Font = appContext.CreateFont(expandButton.Font, FontStyle.Regular);
						replaceNumberForm.Hide(false);
					}
					UpdateExpandToolTip();

					// The border depends on expanded, so the button is repainted after each
					// toggle.
					expandButton.Invalidate(); // Redraw
				}
			}
			else if (e.Button == MouseButtons.Right)
			{
				if (replaceNumberForm.Visible)
				{
					replaceNumberForm.Hide(false);
				}
				else
				{
					ShowReplaceNumberForm(true);
				}
			}
		}

		void OnFindHistoryButtonResize(object sender, EventArgs e)
		{
			// Keeps each history button as tall as its text box so the two line up after resizing.
			findHistoryButton.Height = findTextBox.Height;
		}

		void OnReplaceHistoryButtonResize(object sender, EventArgs e)
		{
			replaceHistoryButton.Height = replaceTextBox.Height;
		}
	}
}
