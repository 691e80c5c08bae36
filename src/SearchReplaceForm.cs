/*
 * A modeless dialog that searches an XmlGridEditor's tree for text and applies one of ten bulk
 * edits to the matches. Each Find or Apply click reads the controls into a fresh ControlFrame
 * through CollectOptions, records it with the main window's dispatcher, and hands it to the
 * editor's FindNext or ApplyModifications. The dialog is bound either to a MainForm, where it
 * works on whichever tab is active, or to an owner form plus one editor, and SetOwner switches
 * between the two. Successive Find clicks share visitedNodes and lastSearch, so one pass continues
 * until the options change. Closing by the user only hides the form, so it keeps its state for
 * reuse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
namespace XmlEditor
{
	public class SearchReplaceForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set only by the MainForm overload of SetOwner; the other overload clears it, so mainForm
		/// and ownerForm are never both set by these methods.
		/// </summary>
		private MainForm mainForm;

		/// <summary>
		/// The editor searched in owner-form mode; null in MainForm mode, where CurrentEditor falls
		/// back to the main form's active tab.
		/// </summary>
		private XmlGridEditor editor;

		/// <summary>
		/// The window given focus when the dialog hides in owner-form mode; see OwnerWindow.
		/// </summary>
		private System.Windows.Forms.Form ownerForm;

		private AppSettings settings;

		/// <summary>
		/// Recent-find drop-down under findText, built in SetupControls from
		/// settings.RecentSearchList rather than by the designer code.
		/// </summary>
		private PathSuggestionList findSuggestions;

		/// <summary>
		/// Recent-value drop-down under valueText, built from settings.RecentReplaceList.
		/// </summary>
		private PathSuggestionList valueSuggestions;

		/// <summary>
		/// Nodes FindNext has already visited in the current pass; passed by ref so the editor can
		/// extend it, and replaced by an empty list whenever a search starts a fresh pass.
		/// </summary>
		private System.Collections.Generic.List<XmlTreeNode> visitedNodes;

		// The options of the last search, to tell when a search starts a new pass.
		private ControlFrame lastSearch = new ControlFrame();

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Also carries the pattern-mismatch messages set by UpdatePatternState.
		/// </summary>
		private System.Windows.Forms.ToolTip toolTip;

		private System.Windows.Forms.GroupBox conditionsGroup;

		private System.Windows.Forms.CheckBox condition1Check;

		private System.Windows.Forms.TextBox condition1Text;

		private System.Windows.Forms.TextBox condition3Text;

		private System.Windows.Forms.TextBox condition2Text;

		private System.Windows.Forms.CheckBox condition2Check;

		private System.Windows.Forms.CheckBox condition3Check;

		private System.Windows.Forms.GroupBox findGroup;

		private System.Windows.Forms.Label findLabel;

		private System.Windows.Forms.TextBox nameText;

		private System.Windows.Forms.TextBox findText;

		private System.Windows.Forms.GroupBox scopeGroup;

		private System.Windows.Forms.CheckBox scope4Check;

		private System.Windows.Forms.CheckBox scope3Check;

		private System.Windows.Forms.CheckBox scope2Check;

		private System.Windows.Forms.CheckBox scope1Check;

		private System.Windows.Forms.GroupBox optionsGroup;

		private System.Windows.Forms.CheckBox option2Check;

		private System.Windows.Forms.CheckBox wildcardsCheck;

		private System.Windows.Forms.CheckBox skipInvalidCheck;

		private System.Windows.Forms.CheckBox option3Check;

		private System.Windows.Forms.CheckBox option1Check;

		private System.Windows.Forms.CheckBox selectionOnlyCheck;

		private System.Windows.Forms.Button applyButton;

		private System.Windows.Forms.Button findPreviousButton;

		private System.Windows.Forms.Button findNextButton;

		private System.Windows.Forms.ComboBox operationCombo;

		private System.Windows.Forms.GroupBox operationGroup;

		private System.Windows.Forms.Label valueLabel;

		private System.Windows.Forms.Label operationLabel;

		private System.Windows.Forms.Label nameLabel;

		private System.Windows.Forms.TextBox valueText;

		private System.Windows.Forms.Panel nameValuePanel;

		private System.Windows.Forms.Button findDropDownButton;

		private System.Windows.Forms.Button valueDropDownButton;
		/// <summary>
		/// Must run after InitializeComponent, because it uses the created controls, and after
		/// settings is assigned, because both suggestion lists read their recent lists from it.
		/// </summary>
		private void SetupControls()
		{
			this.operationCombo.DisplayMember = "Text";
			this.operationCombo.ValueMember = "Value";
			this.operationCombo.Items.Clear();
			// The integers are the mode numbers stored in ControlFrame.Mode and tested with
			// UiHelper.IsModeOfKind; SelectedValue is cast back to int in CollectOptions and
			// OnOperationChanged.
			NamedValue<string, int>[] operations = new NamedValue<string, int>[]
			{
				new NamedValue<string, int>("Delete", 1),
				new NamedValue<string, int>("Prepend Attribute", 2),
				new NamedValue<string, int>("Prepend Element", 3),
				new NamedValue<string, int>("Insert Child Attribute (as first)", 4),
				new NamedValue<string, int>("Insert Child Element (as first)", 5),
				new NamedValue<string, int>("Append Attribute", 6),
				new NamedValue<string, int>("Append Element", 7),
				new NamedValue<string, int>("Append Child Attribute (as last)", 8),
				new NamedValue<string, int>("Append Child Element (as last)", 9),
				new NamedValue<string, int>("Paste data over", 10)
			};
			this.operationCombo.DataSource = operations;
			this.operationCombo.SelectedValue = 1;
			this.visitedNodes = new System.Collections.Generic.List<XmlTreeNode>();
			this.findSuggestions = new PathSuggestionList(this, this.findText, this.findDropDownButton, this.settings.RecentSearchList);
			this.findSuggestions.Anchor = (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.Controls.Add(this.findSuggestions);
			this.findSuggestions.BringToFront();
			this.valueSuggestions = new PathSuggestionList(this, this.valueText, this.valueDropDownButton, this.settings.RecentReplaceList);
			this.valueSuggestions.Anchor = (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.Controls.Add(this.valueSuggestions);
			this.valueSuggestions.BringToFront();
			// Each list is registered with the other through AddChildDropDown, linking the two
			// drop-downs.
			this.findSuggestions.AddChildDropDown(this.valueSuggestions);
			this.valueSuggestions.AddChildDropDown(this.findSuggestions);
			// Both limits use the designed height, so the user can resize only horizontally, from
			// the designed width up to twice it.
			this.MinimumSize = new System.Drawing.Size(this.Width, this.Height);
			this.MaximumSize = new System.Drawing.Size(2 * this.Width, this.Height);
			// Clicks on a group box or panel background go to that container, not to the form's
			// Click handler, so each one is wired to OnBackgroundClick to close open suggestion
			// lists.
			this.optionsGroup.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnBackgroundClick);
			this.scopeGroup.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnBackgroundClick);
			this.findGroup.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnBackgroundClick);
			this.conditionsGroup.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnBackgroundClick);
			this.operationGroup.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnBackgroundClick);
			this.nameValuePanel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnBackgroundClick);
		}
		/// <summary>
		/// SetOwner runs before InitializeComponent, and settings must be assigned before
		/// SetupControls, which reads the recent lists from it.
		/// </summary>
		public SearchReplaceForm(MainForm mainForm, AppSettings settings)
		{
			this.SetOwner(mainForm);
			this.settings = settings;
			this.InitializeComponent();
			this.SetupControls();
			base.Icon = UiHelper.GetAppIcon();
			if (this.mainForm != null)
			{
				int top;
				int left;
				// Centers the dialog over the main form using the size InitializeComponent gave
				// it; the form's StartPosition is Manual, so this placement stands.
				UiHelper.GetCenteredPosition(this.mainForm, base.Height, base.Width, out top, out left);
				base.Left = left;
				base.Top = top;
			}
			else
			{
				if (this.ownerForm != null)
				{
					int top;
					int left;
					UiHelper.GetCenteredPosition(this.ownerForm, base.Height, base.Width, out top, out left);
					base.Left = left;
					base.Top = top;
				}
			}
			// Called with null arguments only to match each condition text box's Enabled state to
			// its checkbox, which starts unchecked.
			this.OnCondition1CheckedChanged(null, null);
			this.OnCondition2CheckedChanged(null, null);
			this.OnCondition3CheckedChanged(null, null);
		}
		/// <summary>
		/// Same setup as the MainForm constructor, but bound to one editor with focus returning to
		/// owner; centering uses owner since mainForm is null here.
		/// </summary>
		public SearchReplaceForm(System.Windows.Forms.Form owner, XmlGridEditor editor, AppSettings settings)
		{
			this.SetOwner(owner, editor);
			this.settings = settings;
			this.InitializeComponent();
			this.SetupControls();
			base.Icon = UiHelper.GetAppIcon();
			if (this.mainForm != null)
			{
				int top;
				int left;
				UiHelper.GetCenteredPosition(this.mainForm, base.Height, base.Width, out top, out left);
				base.Left = left;
				base.Top = top;
			}
			else
			{
				if (this.ownerForm != null)
				{
					int top;
					int left;
					UiHelper.GetCenteredPosition(this.ownerForm, base.Height, base.Width, out top, out left);
					base.Left = left;
					base.Top = top;
				}
			}
			this.OnCondition1CheckedChanged(null, null);
			this.OnCondition2CheckedChanged(null, null);
			this.OnCondition3CheckedChanged(null, null);
		}
		~SearchReplaceForm()
		{
			this.optionsGroup.MouseClick -= new System.Windows.Forms.MouseEventHandler(this.OnBackgroundClick);
			this.scopeGroup.MouseClick -= new System.Windows.Forms.MouseEventHandler(this.OnBackgroundClick);
			this.findGroup.MouseClick -= new System.Windows.Forms.MouseEventHandler(this.OnBackgroundClick);
			this.conditionsGroup.MouseClick -= new System.Windows.Forms.MouseEventHandler(this.OnBackgroundClick);
			this.operationGroup.MouseClick -= new System.Windows.Forms.MouseEventHandler(this.OnBackgroundClick);
			this.nameValuePanel.MouseClick -= new System.Windows.Forms.MouseEventHandler(this.OnBackgroundClick);
			this.mainForm = null;
			this.editor = null;
			this.ownerForm = null;
			this.settings = null;
		}
		/// <summary>
		/// Called when an editor closes; dropping the reference makes CurrentEditor fall back to
		/// the main form's active tab, or to null in owner-form mode.
		/// </summary>
		internal void ClearDocumentIfCurrent(XmlGridEditor closedEditor)
		{
			if (this.editor == closedEditor)
			{
				this.editor = null;
			}
		}
		/// <summary>
		/// Switches to MainForm mode: searches follow the active tab and the main form receives
		/// focus when the dialog hides.
		/// </summary>
		public void SetOwner(MainForm mainForm)
		{
			this.mainForm = mainForm;
			this.editor = null;
			this.ownerForm = null;
		}
		/// <summary>
		/// Switches to owner-form mode: the given editor is always the one searched and owner
		/// receives focus when the dialog hides.
		/// </summary>
		public void SetOwner(System.Windows.Forms.Form owner, XmlGridEditor editor)
		{
			this.mainForm = null;
			this.ownerForm = owner;
			this.editor = editor;
		}
		/// <summary>
		/// The form whose Dispatcher records each find and apply; in owner-form mode it comes from
		/// the editor's Context, and it is null when neither mainForm nor editor is set.
		/// </summary>
		private MainForm MainWindow
		{
			get
			{
				if (this.mainForm != null)
				{
					return this.mainForm;
				}
				if (this.editor != null)
				{
					return this.editor.Context;
				}
				return null;
			}
		}
		/// <summary>
		/// The explicit owner wins over the main form.
		/// </summary>
		private System.Windows.Forms.Form OwnerWindow
		{
			get
			{
				if (this.ownerForm != null)
				{
					return this.ownerForm;
				}
				return this.mainForm;
			}
		}
		/// <summary>
		/// Without a bound editor this reads the active tab, or is null when the bound editor was
		/// closed while no main form was set.
		/// </summary>
		private XmlGridEditor CurrentEditor
		{
			get
			{
				if (this.editor != null)
				{
					return this.editor;
				}
				return this.mainForm != null ? this.mainForm.GetActiveTab() : null;
			}
		}
		public void SetFindText(string text)
		{
			this.findText.Text = text;
		}
		/// <summary>
		/// Selects the whole find text and focuses it, so typing replaces it at once.
		/// </summary>
		public void SelectFindText()
		{
			this.findText.SelectAll();
			this.findText.Focus();
		}
		/// <summary>
		/// Returns the raw text as typed, not the pattern CollectOptions builds from it when
		/// wildcards are on.
		/// </summary>
		public string GetFindText()
		{
			return this.findText.Text;
		}
		private void OnCondition1CheckedChanged(object sender, System.EventArgs e)
		{
			this.condition1Text.Enabled = this.condition1Check.Checked;
		}
		private void OnCondition2CheckedChanged(object sender, System.EventArgs e)
		{
			this.condition2Text.Enabled = this.condition2Check.Checked;
		}
		private void OnCondition3CheckedChanged(object sender, System.EventArgs e)
		{
			this.condition3Text.Enabled = this.condition3Check.Checked;
		}
		/// <summary>
		/// Keeps the rule that searching only in the selection implies skipping invalid targets;
		/// together with OnSkipInvalidCheckedChanged, unchecking the skip box also clears the
		/// selection box.
		/// </summary>
		private void OnSelectionOnlyCheckedChanged(object sender, System.EventArgs e)
		{
			if (this.selectionOnlyCheck.Checked)
			{
				this.skipInvalidCheck.Checked = true;
			}
		}
		private void OnSkipInvalidCheckedChanged(object sender, System.EventArgs e)
		{
			if (!this.skipInvalidCheck.Checked)
			{
				this.selectionOnlyCheck.Checked = false;
			}
		}
		private void HideDialog()
		{
			this.Hide();
		}
		/// <summary>
		/// Only unspecified or user-initiated closes are cancelled and turned into a hide, so the
		/// dialog and its search state survive; other close reasons let the form close.
		/// </summary>
		private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (e.CloseReason == System.Windows.Forms.CloseReason.None || e.CloseReason == System.Windows.Forms.CloseReason.UserClosing)
			{
				this.HideDialog();
				if (this.OwnerWindow != null)
				{
					System.Action value = null;
					if (value == null)
					{
						value = delegate
						{
							this.OwnerWindow.BringToFront();
							this.OwnerWindow.Focus();
						};
					}
					// BeginInvoke runs the activation after the current close handling has
					// returned, so the owner is brought forward after the dialog is hidden.
					base.BeginInvoke(value);
				}
				e.Cancel = true;
			}
		}
		/// <summary>
		/// Escape on the form or on the Apply and Find Previous buttons hides the dialog and hands
		/// focus back to the owner window.
		/// </summary>
		private void OnDialogKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				this.HideDialog();
				if (this.OwnerWindow != null)
				{
					this.OwnerWindow.BringToFront();
					this.OwnerWindow.Focus();
					this.OwnerWindow.BringToFront();
				}
			}
		}
		/// <summary>
		/// The Find Next button's key handler; it behaves exactly like OnDialogKeyDown.
		/// </summary>
		private void OnFindNextKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				this.HideDialog();
				if (this.OwnerWindow != null)
				{
					this.OwnerWindow.BringToFront();
					this.OwnerWindow.Focus();
					this.OwnerWindow.BringToFront();
				}
			}
		}
		private void OnFindNextClick(object sender, System.EventArgs e)
		{
			this.FindWithDirection(false, true, false);
		}
		private void OnFindPreviousClick(object sender, System.EventArgs e)
		{
			this.FindWithDirection(true, true, false);
		}
		private void OnApplyClick(object sender, System.EventArgs e)
		{
			this.ApplyModifications(false);
		}
		/// <summary>
		/// Returns -1 when a paste mode finds no usable XML in the clipboard, 0 when there is no
		/// editor or the find text is empty, and otherwise the adjusted count of modifications;
		/// quiet suppresses the summary message.
		/// </summary>
		internal int ApplyModifications(bool quiet)
		{
			XmlGridEditor gridEditor = this.CurrentEditor;
			ControlFrame options = this.CollectOptions();
			EditOperation operation = new EditOperation(gridEditor, options);
			new Line(null);
			string hostStr = "";
			int modified = 0;
			// FindText is the converted pattern from CollectOptions; an empty find box means
			// nothing is changed or recorded.
			if (gridEditor != null && options.FindText.Length > 0)
			{
				options.OperationId = operation.Id;
				// For a mode of kind 4 the clipboard text is checked and test-parsed into a
				// whitespace-preserving document with no resolver before any edit, so bad
				// clipboard data returns -1 with the tree untouched; the text itself travels on in
				// hostStr.
				if (UiHelper.IsModeOfKind(options.Mode, 4))
				{
					bool asElement = gridEditor.Context != null && gridEditor.Context.IsAborted;
					hostStr = UiHelper.GetClipboardText(asElement, gridEditor.Context.IsSyntaxHighlighted);
					if (!UiHelper.IsXmlText(hostStr))
					{
						UiHelper.ShowMessage(8, "Operation failed", "There is no xml data in the clipboard!", System.Windows.Forms.MessageBoxButtons.OK);
						return -1;
					}
					PreservingXmlDocument document = new PreservingXmlDocument();
					document.PreserveWhitespace = true;
					document.XmlResolver = null;
					if (!gridEditor.PasteFromClipboard(ref document, hostStr, false))
					{
						return -1;
					}
				}
				// The previous cursor is kept and restored once the edits and redraw are finished.
				System.Windows.Forms.Cursor current = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
				gridEditor.RefreshTableView(false);
				gridEditor.SaveEditPosition();
				// The apply is recorded with the options before any node is changed.
				this.MainWindow.Dispatcher.RecordAction(gridEditor, EditCommand.AddIndexedLine, new object[]
				{
					options
				});
				// InSelection is passed to the tree update through ShowGridLines for this one
				// call. The user's setting is restored right after.
				bool showGridLines = gridEditor.ShowGridLines;
				gridEditor.ShowGridLines = options.InSelection;
				gridEditor.ShowNodeImmediate(gridEditor.RootNode, true, false);
				gridEditor.ShowGridLines = showGridLines;
				// These flags are forced on after CollectOptions copied the checkbox into them, so
				// a bulk apply always skips nodes that can't take the chosen edit, whatever the
				// checkbox says.
				if (UiHelper.IsModeOfKind(options.Mode, 1))
				{
					options.SkipUndeletable = true;
				}
				if (UiHelper.IsModeOfKind(options.Mode, 4))
				{
					options.SkipUnpastable = true;
				}
				if (UiHelper.IsModeOfKind(options.Mode, 3))
				{
					options.SkipUnsuitable = true;
				}
				if (UiHelper.IsModeOfKind(options.Mode, 2))
				{
					options.SkipUnmergeable = true;
				}
				// The view's anchor nodes are captured before the edit, because RebuildGrid
				// replaces the grid and they must be found again afterwards.
				GridModel model = gridEditor.Info;
				XmlTreeNode firstVisible = model.FirstVisibleNode;
				XmlTreeNode currentNode = model.GetNode(model.CurrentRow, model.CurrentColumn);
				XmlTreeNode selectionStart = model.RangeStart;
				XmlTreeNode selectionEnd = model.RangeEnd;
				int skipped;
				int failed = skipped = 0;
				// failed and skipped are filled by the editor; hostStr goes by ref and carries the
				// clipboard text for paste modes.
				modified = gridEditor.ApplyModifications(options, ref hostStr, out failed, out skipped);
				if (modified > 0)
				{
					gridEditor.RebuildGrid(false, true);
					model = gridEditor.Info;
					XmlTreeNode newFirstVisible = null;
					XmlTreeNode newCurrentNode = null;
					XmlTreeNode newSelectionStart = null;
					XmlTreeNode newSelectionEnd = null;
					if (firstVisible != null)
					{
						// Each captured node is looked up against the rebuilt root so the view can
						// return to the matching place.
						newFirstVisible = firstVisible.FindBrokenLink(gridEditor.RootNode);
					}
					if (currentNode != null)
					{
						newCurrentNode = currentNode.FindBrokenLink(gridEditor.RootNode);
					}
					if (selectionStart != null)
					{
						newSelectionStart = selectionStart.FindBrokenLink(gridEditor.RootNode);
					}
					if (selectionEnd != null)
					{
						newSelectionEnd = selectionEnd.FindBrokenLink(gridEditor.RootNode);
					}
					// The selection is rebuilt only when some anchor maps to a different node and
					// at least one mapping is non-null; hidden nodes are first moved to their
					// parents so every selected node is visible.
					if (firstVisible != newFirstVisible || currentNode != newCurrentNode || selectionStart != newSelectionStart || selectionEnd != newSelectionEnd)
					{
						if (newFirstVisible != null || newCurrentNode != null || newSelectionEnd != null || newSelectionStart != null)
						{
							model = gridEditor.Info;
							model.ClearSelection(true);
							gridEditor.MoveToParentIfHidden(ref newFirstVisible);
							gridEditor.MoveToParentIfHidden(ref newCurrentNode);
							gridEditor.MoveToParentIfHidden(ref newSelectionStart);
							gridEditor.MoveToParentIfHidden(ref newSelectionEnd);
							model.SelectNode(newFirstVisible, true);
							model.SelectNode(newCurrentNode, true);
							model.SelectNode(newSelectionEnd, true);
							model.SelectNode(newSelectionStart, true);
						}
					}
					gridEditor.ShowCell(false);
					gridEditor.RefreshSelection();
					gridEditor.EndEdit();
				}
				gridEditor.CloseEditor(false);
				UiHelper.SetCursor(current);
				base.Focus();
				// Skipped items are not counted as done, but a positive result is never shown as
				// zero: 5 modified with 2 skipped reports 3, and 2 modified with 2 skipped reports
				// 1.
				if (modified > 0)
				{
					modified -= skipped;
					if (modified == 0)
					{
						modified = 1;
					}
				}
				if (!quiet)
				{
					if (failed == 0)
					{
						UiHelper.ShowMessage(modified.ToString() + " modification(s) has been done.");
					}
					else
					{
						UiHelper.ShowMessage(modified.ToString() + " modification(s) has been done." + System.Environment.NewLine + failed.ToString() + " modification(s) has failed.");
					}
				}
			}
			return modified;
		}
		/// <summary>
		/// Modes of kind 1 and 4 take no name or value, so the panel is hidden; patterns are
		/// rechecked because their validity depends on whether the panel is visible.
		/// </summary>
		private void OnOperationChanged(object sender, System.EventArgs e)
		{
			int mode = (int)this.operationCombo.SelectedValue;
			if (UiHelper.IsModeOfKind(mode, 1) || UiHelper.IsModeOfKind(mode, 4))
			{
				this.nameValuePanel.Visible = false;
			}
			else
			{
				this.nameValuePanel.Visible = true;
			}
			this.OnPatternChanged(null, null);
		}
		/// <summary>
		/// Order matters through the checkbox handlers: setting selectionOnlyCheck to true forces
		/// skipInvalidCheck on, and then setting skipInvalidCheck to false clears
		/// selectionOnlyCheck again, so InSelection true with SkipReadOnly false loads with both
		/// unchecked. A condition is checked exactly when its text is non-empty.
		/// </summary>
		internal void LoadOptions(ControlFrame options)
		{
			this.operationCombo.SelectedValue = options.Mode;
			this.findText.Text = options.FindText;
			this.nameText.Text = options.NameText;
			this.valueText.Text = options.ValueText;
			this.selectionOnlyCheck.Checked = options.InSelection;
			this.option1Check.Checked = options.MatchCase;
			this.option2Check.Checked = options.WholeWord;
			this.option3Check.Checked = options.MatchStart;
			this.skipInvalidCheck.Checked = options.SkipReadOnly;
			this.wildcardsCheck.Checked = options.UseRegex;
			this.scope2Check.Checked = options.SearchAttributes;
			this.scope1Check.Checked = options.SearchNames;
			this.scope3Check.Checked = options.SearchComments;
			this.scope4Check.Checked = options.SearchValues;
			this.condition1Text.Text = options.Condition1;
			this.condition2Text.Text = options.Condition2;
			this.condition3Text.Text = options.Condition3;
			this.condition1Check.Checked = (options.Condition1.Length > 0);
			this.condition2Check.Checked = (options.Condition2.Length > 0);
			this.condition3Check.Checked = (options.Condition3.Length > 0);
		}
		/// <summary>
		/// Builds a new options object on each call; a condition whose checkbox is off becomes an
		/// empty string, and with wildcards on the find, name and value texts are converted through
		/// WildcardToPattern.
		/// </summary>
		private ControlFrame CollectOptions()
		{
			string hostStr = this.findText.Text;
			string hostStr2 = this.valueText.Text;
			ControlFrame options = new ControlFrame();
			options.InSelection = this.selectionOnlyCheck.Checked;
			options.MatchCase = this.option1Check.Checked;
			options.WholeWord = this.option2Check.Checked;
			options.MatchStart = this.option3Check.Checked;
			options.SkipReadOnly = this.skipInvalidCheck.Checked;
			options.UseRegex = this.wildcardsCheck.Checked;
			// Both flags follow the same wildcards checkbox.
			options.RegexReplace = this.wildcardsCheck.Checked;
			options.SearchAttributes = this.scope2Check.Checked;
			options.SearchNames = this.scope1Check.Checked;
			options.SearchComments = this.scope3Check.Checked;
			options.SearchValues = this.scope4Check.Checked;
			if (this.condition1Check.Checked)
			{
				options.Condition1 = this.condition1Text.Text;
			}
			else
			{
				options.Condition1 = "";
			}
			if (this.condition2Check.Checked)
			{
				options.Condition2 = this.condition2Text.Text;
			}
			else
			{
				options.Condition2 = "";
			}
			if (this.condition3Check.Checked)
			{
				options.Condition3 = this.condition3Text.Text;
			}
			else
			{
				options.Condition3 = "";
			}
			options.FindText = this.findText.Text;
			if (options.UseRegex)
			{
				options.FindText = UiHelper.WildcardToPattern(options.FindText);
			}
			options.ReplaceText = "";
			// FindWithDirection sets the direction after this returns; ApplyModifications leaves
			// it false.
			options.SearchBackward = false;
			options.NameText = this.nameText.Text;
			options.ValueText = this.valueText.Text;
			if (options.RegexReplace)
			{
				options.NameText = UiHelper.WildcardToPattern(options.NameText);
				options.ValueText = UiHelper.WildcardToPattern(options.ValueText);
			}
			options.Mode = (int)this.operationCombo.SelectedValue;
			// The skip flags copy the checkbox only for the kinds the mode belongs to; the others
			// keep their defaults.
			if (UiHelper.IsModeOfKind(options.Mode, 1))
			{
				options.SkipUndeletable = this.skipInvalidCheck.Checked;
			}
			if (UiHelper.IsModeOfKind(options.Mode, 4))
			{
				options.SkipUnpastable = this.skipInvalidCheck.Checked;
			}
			if (UiHelper.IsModeOfKind(options.Mode, 3))
			{
				options.SkipUnsuitable = this.skipInvalidCheck.Checked;
			}
			if (UiHelper.IsModeOfKind(options.Mode, 2))
			{
				options.SkipUnmergeable = this.skipInvalidCheck.Checked;
			}
			// The raw find text is stored in recent searches, and only when the converted pattern
			// is non-empty.
			if (options.FindText.Length > 0)
			{
				this.settings.AddRecentSearch(hostStr);
			}
			if (options.ReplaceText.Length > 0)
			{
				this.settings.AddRecentReplace(hostStr2);
			}
			return options;
		}
		/// <summary>
		/// Returns true when nothing was found, and false on a match or when no search ran because
		/// there is no editor or the find text is empty. focusDialog returns focus to the dialog
		/// afterwards, and silent suppresses the not-found message.
		/// </summary>
		public bool FindWithDirection(bool backward, bool focusDialog, bool silent)
		{
			XmlTreeNode startNode = null;
			XmlGridEditor gridEditor = this.CurrentEditor;
			ControlFrame options = this.CollectOptions();
			EditOperation operation = new EditOperation(gridEditor, options);
			Line match = new Line(null);
			bool notFound = false;
			if (gridEditor != null && options.FindText.Length > 0)
			{
				// Clearing the visited list when there is no current cell, or when the find text,
				// an option or the operation changed, makes the next search begin a fresh pass.
				if (gridEditor.CurrentCell2 == null || options.FindText != this.lastSearch.FindText || options.GetChanges(this.lastSearch) != 0 || options.Mode != this.lastSearch.Mode)
				{
					this.visitedNodes = new System.Collections.Generic.List<XmlTreeNode>();
				}
				this.lastSearch = options;
				gridEditor.RefreshTableView(false);
				options.SearchBackward = backward;
				options.OperationId = operation.Id;
				this.MainWindow.Dispatcher.RecordAction(gridEditor, EditCommand.AddSkippedLine, new object[]
				{
					options
				});
				startNode = gridEditor.SelectedNode;
				// startIndex stays -1 when the selected node can't take the chosen edit and
				// becomes 0 when it can; with no selection the search begins at index 0 of the
				// root's first child.
				int startIndex = -1;
				if (startNode != null)
				{
					bool canTarget = false;
					if (UiHelper.IsModeOfKind(options.Mode, 1) && startNode.CanMove())
					{
						canTarget = true;
					}
					if (UiHelper.IsModeOfKind(options.Mode, 4) && startNode.IsEditable())
					{
						canTarget = true;
					}
					if (UiHelper.IsModeOfKind(options.Mode, 2) && startNode.CanMergeWith(gridEditor.RootNode))
					{
						canTarget = true;
					}
					if (UiHelper.IsModeOfKind(options.Mode, 3) && startNode.IsEditable())
					{
						canTarget = true;
					}
					if (canTarget)
					{
						startIndex = 0;
					}
				}
				if (startNode == null)
				{
					startNode = gridEditor.RootNode.Children[0];
					startIndex = 0;
				}
				gridEditor.SaveEditPosition();
				System.Drawing.Point screenArea;
				// visitedNodes goes by ref so the pass carries on across clicks; screenArea comes
				// back with -1 coordinates when there is no position to avoid.
				match = gridEditor.FindNext(startNode, startIndex, options, ref this.visitedNodes, out screenArea);
				if (match.Node == null)
				{
					notFound = true;
					// On failure the match is reset to zero length at the start node and
					// CurrentCell2 is cleared, which also makes the next search start a fresh
					// pass.
					gridEditor.CurrentMatch.Length = 0;
					gridEditor.CurrentMatch.Node = startNode;
					if (!silent)
					{
						// The message is centered on the form that holds the grid.
						UiHelper.ShowMessageAt(gridEditor.Grid.FindForm().Left + gridEditor.Grid.Width / 2, gridEditor.Grid.FindForm().Top + gridEditor.Grid.Height / 2, "The text '" + this.findText.Text + "' wasn't found.", TableConstants.SecondDecodedText, false);
					}
					gridEditor.CurrentCell2 = null;
					gridEditor.RefreshCell();
				}
				else
				{
					// Moves the dialog out of the way when the match lies within 100 pixels
					// horizontally and 30 vertically of it, trying below, then above, then right,
					// then left, and staying put if none fits. Example: a dialog at left 500, top
					// 300, 404 wide and 488 high, on a screen 1040 high, with a match at (600,
					// 400), which lies inside 400..1004 by 270..818; since 400 + 30 + 488 = 918 <
					// 1040, Top becomes 430.
					if (screenArea.X != -1 && screenArea.Y != -1 && base.Visible)
					{
						int marginX = 100;
						int marginY = 30;
						int left = base.Left;
						int top = base.Top;
						int width = base.Width;
						int height = base.Height;
						int screenWidth = AppContext.WorkingArea.Width;
						int screenHeight = AppContext.WorkingArea.Height;
						if (left - marginX <= screenArea.X && screenArea.X <= left + width + marginX && top - marginY <= screenArea.Y && screenArea.Y <= top + height + marginY)
						{
							if (screenArea.Y + marginY + height < screenHeight)
							{
								base.Top = screenArea.Y + marginY;
							}
							else
							{
								if (screenArea.Y - marginY - height >= 0)
								{
									base.Top = screenArea.Y - marginY - height;
								}
								else
								{
									if (screenArea.X + marginX + width < screenWidth)
									{
										base.Left = screenArea.X + marginX;
									}
									else
									{
										if (screenArea.X - marginX - width >= 0)
										{
											base.Left = screenArea.X - marginX - width;
										}
									}
								}
							}
						}
					}
				}
				// A found node keeps the selection and cursor GoToNode gave it (a row of a table
				// its line, the cursor on the line's first cell): shown selected, the cursor's cell
				// marked as the current one.
				if (match.Node == null)
				{
					gridEditor.SelectedNode = null;
				}
				// AnchorMatch receives the match even when it is empty; CurrentCell2 follows
				// SelectedNode, which is null after a failed search.
				gridEditor.AnchorMatch = match;
				gridEditor.IsGridFocused = true;
				gridEditor.CurrentCell2 = gridEditor.SelectedNode;
				gridEditor.RefreshCell();
				if (focusDialog)
				{
					this.Focus();
				}
				gridEditor.CloseEditor(false);
			}
			return notFound;
		}
		/// <summary>
		/// Valid whenever wildcards are off or the name/value panel is hidden; otherwise the name
		/// must use the same wildcards as the find text, as judged by HaveSameWildcards.
		/// </summary>
		private bool IsNamePatternValid()
		{
			return !this.wildcardsCheck.Checked || !this.nameValuePanel.Visible || UiHelper.HaveSameWildcards(this.findText.Text, this.nameText.Text);
		}
		private bool IsValuePatternValid()
		{
			return !this.wildcardsCheck.Checked || !this.nameValuePanel.Visible || UiHelper.HaveSameWildcards(this.findText.Text, this.valueText.Text);
		}
		/// <summary>
		/// An invalid pattern disables Find Previous and Apply but leaves Find Next enabled; each
		/// mismatched box gets a pale red background and a tooltip, and both return to the window
		/// color when valid.
		/// </summary>
		private void UpdatePatternState(bool valid, bool nameInvalid, bool valueInvalid)
		{
			this.findPreviousButton.Enabled = valid;
			this.applyButton.Enabled = valid;
			if (valid)
			{
				this.toolTip.SetToolTip(this.nameText, "");
				this.nameText.BackColor = System.Drawing.SystemColors.Window;
				this.toolTip.SetToolTip(this.valueText, "");
				this.valueText.BackColor = System.Drawing.SystemColors.Window;
				return;
			}
			if (nameInvalid)
			{
				this.toolTip.SetToolTip(this.nameText, "Wildcards for find and Name must be in the same pattern.");
				this.nameText.BackColor = System.Drawing.Color.FromArgb(255, 240, 240);
			}
			else
			{
				this.toolTip.SetToolTip(this.nameText, "");
				this.nameText.BackColor = System.Drawing.SystemColors.Window;
			}
			if (valueInvalid)
			{
				this.toolTip.SetToolTip(this.valueText, "Wildcards for find and Name must be in the same pattern.");
				this.valueText.BackColor = System.Drawing.Color.FromArgb(255, 240, 240);
				return;
			}
			this.toolTip.SetToolTip(this.valueText, "");
			this.valueText.BackColor = System.Drawing.SystemColors.Window;
		}
		/// <summary>
		/// Wired to the find, name and value text changes and to the wildcards checkbox, and called
		/// by OnOperationChanged.
		/// </summary>
		private void OnPatternChanged(object sender, System.EventArgs e)
		{
			bool nameValid = this.IsNamePatternValid();
			bool valueValid = this.IsValuePatternValid();
			this.UpdatePatternState(nameValid && valueValid, !nameValid, !valueValid);
		}
		private void OnFindDropDownClick(object sender, System.EventArgs e)
		{
			this.findSuggestions.ToggleVisibility();
		}
		private void OnValueDropDownClick(object sender, System.EventArgs e)
		{
			this.valueSuggestions.ToggleVisibility();
		}
		private void OnFindTextClick(object sender, System.EventArgs e)
		{
			this.findSuggestions.Hide();
		}
		/// <summary>
		/// Leaving the box for its suggestion list keeps the list open so an entry can be picked.
		/// </summary>
		private void OnFindTextLeave(object sender, System.EventArgs e)
		{
			if (!this.findSuggestions.Focused)
			{
				this.findSuggestions.Hide();
			}
		}
		private void OnValueTextClick(object sender, System.EventArgs e)
		{
			this.valueSuggestions.Hide();
		}
		private void OnValueTextLeave(object sender, System.EventArgs e)
		{
			if (!this.valueSuggestions.Focused)
			{
				this.valueSuggestions.Hide();
			}
		}
		/// <summary>
		/// Escape closes an open suggestion list first and hides the dialog only when none is open;
		/// Enter hides the list and runs a forward find; any other key is passed to the list.
		/// </summary>
		private void OnFindTextKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				if (this.findSuggestions.Visible)
				{
					this.findSuggestions.Hide();
					return;
				}
				this.OnDialogKeyDown(sender, e);
				return;
			}
			else
			{
				if (e.KeyCode == System.Windows.Forms.Keys.Return)
				{
					this.findSuggestions.Hide();
					this.FindWithDirection(false, true, false);
					return;
				}
				this.findSuggestions.ProcessTextKey(e);
				return;
			}
		}
		/// <summary>
		/// Enter is swallowed here, so it never starts a search from the value box; Escape closes
		/// an open list, and with the list hidden it is passed to the list like any other key.
		/// </summary>
		private void OnValueTextKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Escape && this.valueSuggestions.Visible)
			{
				this.valueSuggestions.Hide();
				return;
			}
			if (e.KeyCode == System.Windows.Forms.Keys.Return)
			{
				return;
			}
			this.valueSuggestions.ProcessTextKey(e);
		}
		/// <summary>
		/// Hides whichever suggestion list is open when the form or a container background is
		/// clicked.
		/// </summary>
		private void OnBackgroundClick(object sender, System.EventArgs e)
		{
			if (this.findSuggestions.Visible)
			{
				this.findSuggestions.Hide();
			}
			if (this.valueSuggestions.Visible)
			{
				this.valueSuggestions.Hide();
			}
		}
		/// <summary>
		/// Keeps the drop-down button as tall as its text box.
		/// </summary>
		private void OnFindDropDownResize(object sender, System.EventArgs e)
		{
			this.findDropDownButton.Height = this.findText.Height;
		}
		private void OnValueDropDownResize(object sender, System.EventArgs e)
		{
			this.valueDropDownButton.Height = this.valueText.Height;
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Creates and places every control, sets tab order and wires the event handlers. The four
		/// scope checkboxes start checked and all other checkboxes unchecked; the client area is
		/// 404 by 488, and the position is manual so the constructors can center the dialog.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchReplaceForm));
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.wildcardsCheck = new System.Windows.Forms.CheckBox();
			this.skipInvalidCheck = new System.Windows.Forms.CheckBox();
			this.selectionOnlyCheck = new System.Windows.Forms.CheckBox();
			this.nameLabel = new System.Windows.Forms.Label();
			this.valueLabel = new System.Windows.Forms.Label();
			this.conditionsGroup = new System.Windows.Forms.GroupBox();
			this.condition1Check = new System.Windows.Forms.CheckBox();
			this.condition1Text = new System.Windows.Forms.TextBox();
			this.condition3Text = new System.Windows.Forms.TextBox();
			this.condition2Text = new System.Windows.Forms.TextBox();
			this.condition2Check = new System.Windows.Forms.CheckBox();
			this.condition3Check = new System.Windows.Forms.CheckBox();
			this.findGroup = new System.Windows.Forms.GroupBox();
			this.findLabel = new System.Windows.Forms.Label();
			this.findDropDownButton = new System.Windows.Forms.Button();
			this.findText = new System.Windows.Forms.TextBox();
			this.operationCombo = new System.Windows.Forms.ComboBox();
			this.nameText = new System.Windows.Forms.TextBox();
			this.scopeGroup = new System.Windows.Forms.GroupBox();
			this.scope4Check = new System.Windows.Forms.CheckBox();
			this.scope3Check = new System.Windows.Forms.CheckBox();
			this.scope2Check = new System.Windows.Forms.CheckBox();
			this.scope1Check = new System.Windows.Forms.CheckBox();
			this.optionsGroup = new System.Windows.Forms.GroupBox();
			this.option2Check = new System.Windows.Forms.CheckBox();
			this.option3Check = new System.Windows.Forms.CheckBox();
			this.option1Check = new System.Windows.Forms.CheckBox();
			this.applyButton = new System.Windows.Forms.Button();
			this.findPreviousButton = new System.Windows.Forms.Button();
			this.findNextButton = new System.Windows.Forms.Button();
			this.operationGroup = new System.Windows.Forms.GroupBox();
			this.nameValuePanel = new System.Windows.Forms.Panel();
			this.valueDropDownButton = new System.Windows.Forms.Button();
			this.valueText = new System.Windows.Forms.TextBox();
			this.operationLabel = new System.Windows.Forms.Label();
			this.conditionsGroup.SuspendLayout();
			this.findGroup.SuspendLayout();
			this.scopeGroup.SuspendLayout();
			this.optionsGroup.SuspendLayout();
			this.operationGroup.SuspendLayout();
			this.nameValuePanel.SuspendLayout();
			base.SuspendLayout();
			this.wildcardsCheck.AutoSize = true;
			this.wildcardsCheck.Location = new System.Drawing.Point(152, 47);
			this.wildcardsCheck.Name = "wildcardsCheck";
			this.wildcardsCheck.Size = new System.Drawing.Size(159, 17);
			this.wildcardsCheck.TabIndex = 4;
			this.wildcardsCheck.Text = XmlEditor.UiHelper.Decode(new byte[]{23, 49, 39, 98, 53, 43, 46, 38, 33, 35, 48, 38, 49, 98, 100, 100, 98, 49, 50, 39, 33, 108, 98, 33, 42, 35, 48, 49}, 66);
			this.toolTip.SetToolTip(this.wildcardsCheck, resources.GetString("llIlIlIlllII.ToolTip"));
			this.wildcardsCheck.UseVisualStyleBackColor = true;
			this.wildcardsCheck.CheckedChanged += new System.EventHandler(this.OnPatternChanged);
			this.skipInvalidCheck.AutoSize = true;
			this.skipInvalidCheck.Location = new System.Drawing.Point(152, 24);
			this.skipInvalidCheck.Name = "skipInvalidCheck";
			this.skipInvalidCheck.Size = new System.Drawing.Size(94, 17);
			this.skipInvalidCheck.TabIndex = 3;
			this.skipInvalidCheck.Text = XmlEditor.UiHelper.Decode(new byte[]{188, 132, 134, 159, 207, 154, 129, 157, 138, 131, 142, 155, 138, 139}, 239);
			this.toolTip.SetToolTip(this.skipInvalidCheck, "Skip cells which can't be the target for seleceted modification");
			this.skipInvalidCheck.UseVisualStyleBackColor = true;
			this.skipInvalidCheck.CheckedChanged += new System.EventHandler(this.OnSkipInvalidCheckedChanged);
			this.selectionOnlyCheck.AutoSize = true;
			this.selectionOnlyCheck.Location = new System.Drawing.Point(18, 24);
			this.selectionOnlyCheck.Name = "selectionOnlyCheck";
			this.selectionOnlyCheck.Size = new System.Drawing.Size(70, 17);
			this.selectionOnlyCheck.TabIndex = 0;
			this.selectionOnlyCheck.Text = XmlEditor.UiHelper.Decode(new byte[]{119, 65, 72, 65, 71, 80, 77, 75, 74}, 36);
			this.toolTip.SetToolTip(this.selectionOnlyCheck, "Search only selected cells");
			this.selectionOnlyCheck.UseVisualStyleBackColor = true;
			this.selectionOnlyCheck.CheckedChanged += new System.EventHandler(this.OnSelectionOnlyCheckedChanged);
			this.nameLabel.AutoSize = true;
			this.nameLabel.Location = new System.Drawing.Point(12, 8);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(38, 13);
			this.nameLabel.TabIndex = 13;
			this.nameLabel.Text = XmlEditor.UiHelper.Decode(new byte[]{206, 225, 237, 229, 186}, 128);
			this.toolTip.SetToolTip(this.nameLabel, "Name of added element or attribute");
			this.valueLabel.AutoSize = true;
			this.valueLabel.Location = new System.Drawing.Point(12, 32);
			this.valueLabel.Name = "valueLabel";
			this.valueLabel.Size = new System.Drawing.Size(37, 13);
			this.valueLabel.TabIndex = 13;
			this.valueLabel.Text = XmlEditor.UiHelper.Decode(new byte[]{187, 140, 129, 152, 136, 215}, 237);
			this.toolTip.SetToolTip(this.valueLabel, "Value of added element or attribute");
			this.conditionsGroup.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.conditionsGroup.Controls.Add(this.condition1Check);
			this.conditionsGroup.Controls.Add(this.condition1Text);
			this.conditionsGroup.Controls.Add(this.condition3Text);
			this.conditionsGroup.Controls.Add(this.condition2Text);
			this.conditionsGroup.Controls.Add(this.condition2Check);
			this.conditionsGroup.Controls.Add(this.condition3Check);
			this.conditionsGroup.Location = new System.Drawing.Point(14, 7);
			this.conditionsGroup.Name = "conditionsGroup";
			this.conditionsGroup.Size = new System.Drawing.Size(377, 96);
			this.conditionsGroup.TabIndex = 5;
			this.conditionsGroup.TabStop = false;
			this.conditionsGroup.Text = XmlEditor.UiHelper.Decode(new byte[]{111, 74, 74, 71, 90, 71, 65, 64, 79, 66, 66, 87, 14, 77, 65, 64, 74, 71, 90, 71, 65, 64, 93}, 46);
			this.condition1Check.AutoSize = true;
			this.condition1Check.Location = new System.Drawing.Point(18, 19);
			this.condition1Check.Name = "condition1Check";
			this.condition1Check.Size = new System.Drawing.Size(133, 17);
			this.condition1Check.TabIndex = 7;
			this.condition1Check.Text = XmlEditor.UiHelper.Decode(new byte[]{68, 113, 98, 109, 103, 101, 45, 35, 102, 111, 102, 110, 102, 109, 119, 35, 109, 98, 110, 102, 57}, 3);
			this.condition1Check.UseVisualStyleBackColor = true;
			this.condition1Check.CheckedChanged += new System.EventHandler(this.OnCondition1CheckedChanged);
			this.condition1Text.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.condition1Text.Location = new System.Drawing.Point(152, 16);
			this.condition1Text.Name = "condition1Text";
			this.condition1Text.Size = new System.Drawing.Size(207, 20);
			this.condition1Text.TabIndex = 0;
			this.condition3Text.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.condition3Text.Location = new System.Drawing.Point(152, 68);
			this.condition3Text.Name = "condition3Text";
			this.condition3Text.Size = new System.Drawing.Size(207, 20);
			this.condition3Text.TabIndex = 2;
			this.condition2Text.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.condition2Text.Location = new System.Drawing.Point(152, 42);
			this.condition2Text.Name = "condition2Text";
			this.condition2Text.Size = new System.Drawing.Size(207, 20);
			this.condition2Text.TabIndex = 1;
			this.condition2Check.AutoSize = true;
			this.condition2Check.Location = new System.Drawing.Point(18, 45);
			this.condition2Check.Name = "condition2Check";
			this.condition2Check.Size = new System.Drawing.Size(129, 17);
			this.condition2Check.TabIndex = 9;
			this.condition2Check.Text = XmlEditor.UiHelper.Decode(new byte[]{162, 147, 128, 151, 156, 134, 210, 151, 158, 151, 159, 151, 156, 134, 210, 156, 147, 159, 151, 200}, 242);
			this.condition2Check.UseVisualStyleBackColor = true;
			this.condition2Check.CheckedChanged += new System.EventHandler(this.OnCondition2CheckedChanged);
			this.condition3Check.AutoSize = true;
			this.condition3Check.Location = new System.Drawing.Point(18, 71);
			this.condition3Check.Name = "condition3Check";
			this.condition3Check.Size = new System.Drawing.Size(130, 17);
			this.condition3Check.TabIndex = 11;
			this.condition3Check.Text = XmlEditor.UiHelper.Decode(new byte[]{62, 15, 28, 11, 0, 26, 78, 15, 26, 26, 28, 7, 12, 27, 26, 11, 78, 0, 15, 3, 11, 84}, 110);
			this.condition3Check.UseVisualStyleBackColor = true;
			this.condition3Check.CheckedChanged += new System.EventHandler(this.OnCondition3CheckedChanged);
			this.findGroup.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.findGroup.Controls.Add(this.findLabel);
			this.findGroup.Controls.Add(this.findDropDownButton);
			this.findGroup.Controls.Add(this.findText);
			this.findGroup.Location = new System.Drawing.Point(14, 181);
			this.findGroup.Name = "findGroup";
			this.findGroup.Size = new System.Drawing.Size(377, 42);
			this.findGroup.TabIndex = 0;
			this.findGroup.TabStop = false;
			this.findLabel.AutoSize = true;
			this.findLabel.Location = new System.Drawing.Point(18, 16);
			this.findLabel.Name = "findLabel";
			this.findLabel.Size = new System.Drawing.Size(56, 13);
			this.findLabel.TabIndex = 13;
			this.findLabel.Text = XmlEditor.UiHelper.Decode(new byte[]{12, 35, 36, 46, 106, 61, 34, 43, 62, 112}, 74);
			this.findDropDownButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.findDropDownButton.BackColor = System.Drawing.SystemColors.Window;
			this.findDropDownButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.WindowFrame;
			this.findDropDownButton.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Window;
			this.findDropDownButton.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this.findDropDownButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.findDropDownButton.Location = new System.Drawing.Point(342, 13);
			this.findDropDownButton.Name = "findDropDownButton";
			this.findDropDownButton.Size = new System.Drawing.Size(16, 20);
			this.findDropDownButton.TabIndex = 1;
			this.findDropDownButton.Text = XmlEditor.UiHelper.Decode(new byte[]{166, 232}, 109);
			this.findDropDownButton.UseMnemonic = false;
			this.findDropDownButton.UseVisualStyleBackColor = false;
			this.findDropDownButton.Click += new System.EventHandler(this.OnFindDropDownClick);
			this.findDropDownButton.Resize += new System.EventHandler(this.OnFindDropDownResize);
			this.findText.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.findText.Location = new System.Drawing.Point(152, 13);
			this.findText.Name = "findText";
			this.findText.Size = new System.Drawing.Size(191, 20);
			this.findText.TabIndex = 0;
			this.findText.Click += new System.EventHandler(this.OnFindTextClick);
			this.findText.TextChanged += new System.EventHandler(this.OnPatternChanged);
			this.findText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFindTextKeyDown);
			this.findText.Leave += new System.EventHandler(this.OnFindTextLeave);
			this.operationCombo.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.operationCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.operationCombo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 238);
			this.operationCombo.FormattingEnabled = true;
			this.operationCombo.Location = new System.Drawing.Point(152, 14);
			this.operationCombo.Name = "operationCombo";
			this.operationCombo.Size = new System.Drawing.Size(207, 21);
			this.operationCombo.TabIndex = 0;
			this.operationCombo.SelectedIndexChanged += new System.EventHandler(this.OnOperationChanged);
			this.nameText.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.nameText.Location = new System.Drawing.Point(146, 5);
			this.nameText.Name = "nameText";
			this.nameText.Size = new System.Drawing.Size(207, 20);
			this.nameText.TabIndex = 0;
			this.nameText.TextChanged += new System.EventHandler(this.OnPatternChanged);
			this.scopeGroup.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.scopeGroup.Controls.Add(this.scope4Check);
			this.scopeGroup.Controls.Add(this.scope3Check);
			this.scopeGroup.Controls.Add(this.scope2Check);
			this.scopeGroup.Controls.Add(this.scope1Check);
			this.scopeGroup.Location = new System.Drawing.Point(14, 108);
			this.scopeGroup.Name = "scopeGroup";
			this.scopeGroup.Size = new System.Drawing.Size(378, 71);
			this.scopeGroup.TabIndex = 6;
			this.scopeGroup.TabStop = false;
			this.scopeGroup.Text = XmlEditor.UiHelper.Decode(new byte[]{67, 116, 98, 100, 125, 101, 49, 114, 112, 127, 49, 115, 116}, 17);
			this.scope4Check.AutoSize = true;
			this.scope4Check.Checked = true;
			this.scope4Check.CheckState = System.Windows.Forms.CheckState.Checked;
			this.scope4Check.Location = new System.Drawing.Point(152, 44);
			this.scope4Check.Name = "scope4Check";
			this.scope4Check.Size = new System.Drawing.Size(53, 17);
			this.scope4Check.TabIndex = 3;
			this.scope4Check.Text = XmlEditor.UiHelper.Decode(new byte[]{231, 208, 221, 196, 212}, 177);
			this.scope4Check.UseVisualStyleBackColor = true;
			this.scope3Check.AutoSize = true;
			this.scope3Check.Checked = true;
			this.scope3Check.CheckState = System.Windows.Forms.CheckState.Checked;
			this.scope3Check.Location = new System.Drawing.Point(152, 21);
			this.scope3Check.Name = "scope3Check";
			this.scope3Check.Size = new System.Drawing.Size(70, 17);
			this.scope3Check.TabIndex = 2;
			this.scope3Check.Text = XmlEditor.UiHelper.Decode(new byte[]{186, 150, 148, 148, 156, 151, 141}, 249);
			this.scope3Check.UseVisualStyleBackColor = true;
			this.scope2Check.AutoSize = true;
			this.scope2Check.Checked = true;
			this.scope2Check.CheckState = System.Windows.Forms.CheckState.Checked;
			this.scope2Check.Location = new System.Drawing.Point(18, 44);
			this.scope2Check.Name = "scope2Check";
			this.scope2Check.Size = new System.Drawing.Size(94, 17);
			this.scope2Check.TabIndex = 1;
			this.scope2Check.Text = XmlEditor.UiHelper.Decode(new byte[]{2, 55, 55, 49, 42, 33, 54, 55, 38, 99, 45, 34, 46, 38}, 67);
			this.scope2Check.UseVisualStyleBackColor = true;
			this.scope1Check.AutoSize = true;
			this.scope1Check.Checked = true;
			this.scope1Check.CheckState = System.Windows.Forms.CheckState.Checked;
			this.scope1Check.Location = new System.Drawing.Point(18, 21);
			this.scope1Check.Name = "scope1Check";
			this.scope1Check.Size = new System.Drawing.Size(93, 17);
			this.scope1Check.TabIndex = 0;
			this.scope1Check.Text = XmlEditor.UiHelper.Decode(new byte[]{117, 92, 85, 93, 85, 94, 68, 16, 94, 81, 93, 85}, 48);
			this.scope1Check.UseVisualStyleBackColor = true;
			this.optionsGroup.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.optionsGroup.Controls.Add(this.option2Check);
			this.optionsGroup.Controls.Add(this.wildcardsCheck);
			this.optionsGroup.Controls.Add(this.skipInvalidCheck);
			this.optionsGroup.Controls.Add(this.option3Check);
			this.optionsGroup.Controls.Add(this.option1Check);
			this.optionsGroup.Controls.Add(this.selectionOnlyCheck);
			this.optionsGroup.Location = new System.Drawing.Point(14, 319);
			this.optionsGroup.Name = "optionsGroup";
			this.optionsGroup.Size = new System.Drawing.Size(378, 101);
			this.optionsGroup.TabIndex = 7;
			this.optionsGroup.TabStop = false;
			this.optionsGroup.Text = XmlEditor.UiHelper.Decode(new byte[]{69, 106, 109, 103, 35, 108, 115, 119, 106, 108, 109, 112}, 3);
			this.option2Check.AutoSize = true;
			this.option2Check.Location = new System.Drawing.Point(18, 70);
			this.option2Check.Name = "option2Check";
			this.option2Check.Size = new System.Drawing.Size(70, 17);
			this.option2Check.TabIndex = 2;
			this.option2Check.Text = XmlEditor.UiHelper.Decode(new byte[]{186, 157, 136, 155, 157, 201, 158, 128, 157, 129}, 233);
			this.option2Check.UseVisualStyleBackColor = true;
			this.option3Check.AutoSize = true;
			this.option3Check.Location = new System.Drawing.Point(152, 70);
			this.option3Check.Name = "option3Check";
			this.option3Check.Size = new System.Drawing.Size(72, 17);
			this.option3Check.TabIndex = 5;
			this.option3Check.Text = XmlEditor.UiHelper.Decode(new byte[]{177, 154, 128, 157, 134, 145, 212, 151, 145, 152, 152}, 244);
			this.option3Check.UseVisualStyleBackColor = true;
			this.option1Check.AutoSize = true;
			this.option1Check.Location = new System.Drawing.Point(18, 47);
			this.option1Check.Name = "option1Check";
			this.option1Check.Size = new System.Drawing.Size(82, 17);
			this.option1Check.TabIndex = 1;
			this.option1Check.Text = XmlEditor.UiHelper.Decode(new byte[]{143, 163, 182, 161, 170, 226, 161, 163, 177, 167}, 194);
			this.option1Check.UseVisualStyleBackColor = true;
			this.applyButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.applyButton.Location = new System.Drawing.Point(281, 457);
			this.applyButton.Name = "applyButton";
			this.applyButton.Size = new System.Drawing.Size(92, 23);
			this.applyButton.TabIndex = 4;
			this.applyButton.Text = XmlEditor.UiHelper.Decode(new byte[]{135, 165, 174, 163, 172, 179, 234, 139, 166, 166}, 202);
			this.applyButton.UseVisualStyleBackColor = true;
			this.applyButton.Click += new System.EventHandler(this.OnApplyClick);
			this.applyButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnDialogKeyDown);
			this.findPreviousButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.findPreviousButton.Location = new System.Drawing.Point(281, 428);
			this.findPreviousButton.Name = "findPreviousButton";
			this.findPreviousButton.Size = new System.Drawing.Size(92, 23);
			this.findPreviousButton.TabIndex = 3;
			this.findPreviousButton.Text = XmlEditor.UiHelper.Decode(new byte[]{81, 58, 24, 19, 30, 17, 14}, 119);
			this.findPreviousButton.UseVisualStyleBackColor = true;
			this.findPreviousButton.Click += new System.EventHandler(this.OnFindPreviousClick);
			this.findPreviousButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnDialogKeyDown);
			this.findNextButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.findNextButton.Location = new System.Drawing.Point(167, 428);
			this.findNextButton.Name = "findNextButton";
			this.findNextButton.Size = new System.Drawing.Size(92, 23);
			this.findNextButton.TabIndex = 2;
			this.findNextButton.Text = XmlEditor.UiHelper.Decode(new byte[]{159, 255, 208, 215, 221, 153, 247, 220, 193, 205}, 185);
			this.findNextButton.UseVisualStyleBackColor = true;
			this.findNextButton.Click += new System.EventHandler(this.OnFindNextClick);
			this.findNextButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFindNextKeyDown);
			this.operationGroup.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.operationGroup.Controls.Add(this.nameValuePanel);
			this.operationGroup.Controls.Add(this.operationLabel);
			this.operationGroup.Controls.Add(this.operationCombo);
			this.operationGroup.Location = new System.Drawing.Point(14, 220);
			this.operationGroup.Name = "operationGroup";
			this.operationGroup.Size = new System.Drawing.Size(378, 92);
			this.operationGroup.TabIndex = 1;
			this.operationGroup.TabStop = false;
			this.nameValuePanel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.nameValuePanel.Controls.Add(this.valueDropDownButton);
			this.nameValuePanel.Controls.Add(this.valueLabel);
			this.nameValuePanel.Controls.Add(this.valueText);
			this.nameValuePanel.Controls.Add(this.nameLabel);
			this.nameValuePanel.Controls.Add(this.nameText);
			this.nameValuePanel.Location = new System.Drawing.Point(6, 35);
			this.nameValuePanel.Name = "nameValuePanel";
			this.nameValuePanel.Size = new System.Drawing.Size(360, 53);
			this.nameValuePanel.TabIndex = 1;
			this.valueDropDownButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.valueDropDownButton.BackColor = System.Drawing.SystemColors.Window;
			this.valueDropDownButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.WindowFrame;
			this.valueDropDownButton.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Window;
			this.valueDropDownButton.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this.valueDropDownButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.valueDropDownButton.Location = new System.Drawing.Point(336, 29);
			this.valueDropDownButton.Name = "valueDropDownButton";
			this.valueDropDownButton.Size = new System.Drawing.Size(16, 20);
			this.valueDropDownButton.TabIndex = 2;
			this.valueDropDownButton.Text = XmlEditor.UiHelper.Decode(new byte[]{86, 24}, 157);
			this.valueDropDownButton.UseMnemonic = false;
			this.valueDropDownButton.UseVisualStyleBackColor = false;
			this.valueDropDownButton.Click += new System.EventHandler(this.OnValueDropDownClick);
			this.valueDropDownButton.Resize += new System.EventHandler(this.OnValueDropDownResize);
			this.valueText.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.valueText.Location = new System.Drawing.Point(146, 29);
			this.valueText.Name = "valueText";
			this.valueText.Size = new System.Drawing.Size(191, 20);
			this.valueText.TabIndex = 1;
			this.valueText.Click += new System.EventHandler(this.OnValueTextClick);
			this.valueText.TextChanged += new System.EventHandler(this.OnPatternChanged);
			this.valueText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnValueTextKeyDown);
			this.valueText.Leave += new System.EventHandler(this.OnValueTextLeave);
			this.operationLabel.AutoSize = true;
			this.operationLabel.Location = new System.Drawing.Point(18, 17);
			this.operationLabel.Name = "operationLabel";
			this.operationLabel.Size = new System.Drawing.Size(73, 13);
			this.operationLabel.TabIndex = 13;
			this.operationLabel.Text = XmlEditor.UiHelper.Decode(new byte[]{241, 211, 216, 213, 218, 197, 156, 221, 223, 200, 213, 211, 210, 134}, 188);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(404, 488);
			base.Controls.Add(this.scopeGroup);
			base.Controls.Add(this.findGroup);
			base.Controls.Add(this.operationGroup);
			base.Controls.Add(this.conditionsGroup);
			base.Controls.Add(this.optionsGroup);
			base.Controls.Add(this.applyButton);
			base.Controls.Add(this.findPreviousButton);
			base.Controls.Add(this.findNextButton);
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "SearchReplaceForm";
			base.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = XmlEditor.UiHelper.Decode(new byte[]{184, 151, 144, 154, 222, 159, 144, 154, 222, 179, 145, 154, 151, 152, 135}, 254);
			base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			base.Click += new System.EventHandler(this.OnBackgroundClick);
			base.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnDialogKeyDown);
			this.conditionsGroup.ResumeLayout(false);
			this.conditionsGroup.PerformLayout();
			this.findGroup.ResumeLayout(false);
			this.findGroup.PerformLayout();
			this.scopeGroup.ResumeLayout(false);
			this.scopeGroup.PerformLayout();
			this.optionsGroup.ResumeLayout(false);
			this.optionsGroup.PerformLayout();
			this.operationGroup.ResumeLayout(false);
			this.operationGroup.PerformLayout();
			this.nameValuePanel.ResumeLayout(false);
			this.nameValuePanel.PerformLayout();
			base.ResumeLayout(false);
		}
	}
}
