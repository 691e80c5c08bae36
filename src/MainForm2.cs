/*
 * Edits a working copy of the diagram style for text and XML comparison and shows the effect live
 * on two sample side-by-side comparers. The constructor builds both previews over hidden
 * placeholder panels from a copy of the caller's style, then loads that copy's values into the
 * color buttons and checkboxes. Each button and checkbox handler writes straight into the copy,
 * then either repaints or reruns the matching preview comparison, and SetChanged keeps isChanged
 * and the " *" title marker in step. On closing with unsaved edits the user is asked whether to
 * save. A successful save writes the copy to the settings file and onto the original style, and
 * the close handler reports which groups changed through the owner's OptionsChangedFlags.
 */
namespace XmlEditor
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.IO;

	/// <summary>
	/// All edits stay in style until SaveStyle succeeds; originalStyle is written nowhere else in
	/// this class.
	/// </summary>
	public class MainForm2 : Form
	{
		/// <summary>
		/// The owner's ClientSize sizes both preview panels, and its OptionsChangedFlags receives
		/// the result when the form closes.
		/// </summary>
		MainForm mainForm;
		/// <summary>
		/// Passed to SaveStyle at close, which reads its SettingsFilePath to find the file to
		/// rewrite.
		/// </summary>
		AppSettings settings;

		/// <summary>
		/// originalStyle is the caller's object; style is the working copy flagged IsPreview that
		/// both sample panels are built with, so repainting them shows the current edits.
		/// </summary>
		DiagramStyle originalStyle, style;
		SplitEditorPanel textPanel, xmlPanel;
		/// <summary>
		/// Read by the line-feed and prefix-values handlers, which store the new value but skip
		/// marking changes and recomparing while it is set, since the handler that set it does both
		/// once itself.
		/// </summary>
		bool suppressEvents; // set to true when changing editor settings with triggered checkboxes
		/// <summary>
		/// The title taken right after InitializeComponent, before any " *" is appended, so
		/// SetChanged can always rebuild it.
		/// </summary>
		string baseTitle;
		/// <summary>
		/// isChanged decides whether closing prompts to save; the two *SettingsChanged flags are
		/// set only by a successful SaveStyle and become bits 1 and 2 of the owner's
		/// OptionsChangedFlags.
		/// </summary>
		bool isChanged, textSettingsChanged, xmlSettingsChanged;
		System.ComponentModel.IContainer components;
		//-------------------------------------------------------------------
		System.Windows.Forms.Panel xmlPlaceholder;
		/// <summary>
		/// Invisible; only its bounds are used, copied onto the text preview panel that takes its
		/// place.
		/// </summary>
		System.Windows.Forms.Panel textPlaceholder;
		System.Windows.Forms.Label textColorsLabel;
		System.Windows.Forms.Label textCompareTitleLabel;
		System.Windows.Forms.Button textFormatModifiedButton;
		System.Windows.Forms.Button textFormatUnmodifiedButton;
		System.Windows.Forms.Label textFormatLabel;
		System.Windows.Forms.Label textModifiedLabel;
		System.Windows.Forms.Label textUnmodifiedLabel;
		System.Windows.Forms.Label textCursorLabel;
		System.Windows.Forms.Button textCursorModifiedButton;
		System.Windows.Forms.Button textCursorUnmodifiedButton;
		System.Windows.Forms.Button textNewLineModifiedButton;
		System.Windows.Forms.Button textNewLineUnmodifiedButton;
		System.Windows.Forms.Label textNewLineLabel;
		System.Windows.Forms.Button textInsertedModifiedButton;
		System.Windows.Forms.Button textInsertedUnmodifiedButton;
		System.Windows.Forms.Label textInsertedLabel;
		System.Windows.Forms.ColorDialog colorDialog;
		System.Windows.Forms.ToolTip toolTip;
		System.Windows.Forms.CheckBox textIgnoreLineFeedCheckBox;
		System.Windows.Forms.CheckBox textIgnoreLeadingCheckBox;
		System.Windows.Forms.CheckBox textIgnoreTrailingCheckBox;
		System.Windows.Forms.CheckBox zoomIgnoreTrailingCheckBox;
		System.Windows.Forms.CheckBox zoomIgnoreLeadingCheckBox;
		System.Windows.Forms.CheckBox zoomIgnoreLineFeedCheckBox;
		System.Windows.Forms.Label textSettingsLabel;
		System.Windows.Forms.Label zoomSettingsLabel;
		System.Windows.Forms.Panel xmlSettingsPanel;
		System.Windows.Forms.Button xmlSameValueModifiedButton;
		System.Windows.Forms.Button xmlSameValueUnmodifiedButton;
		System.Windows.Forms.Label xmlSameValueLabel;
		System.Windows.Forms.Button xmlDeletedLineModifiedButton;
		System.Windows.Forms.Button xmlDeletedLineUnmodifiedButton;
		System.Windows.Forms.Label xmlDeletedLineLabel;
		System.Windows.Forms.CheckBox xmlIgnorePrefixValuesCheckBox;
		System.Windows.Forms.Label xmlSettingsLabel;
		System.Windows.Forms.CheckBox xmlIgnorePrefixesCheckBox;
		System.Windows.Forms.Button xmlPositionButton;
		System.Windows.Forms.Label xmlPositionLabel;
		System.Windows.Forms.Button xmlInsertedNodeModifiedButton;
		System.Windows.Forms.Button xmlInsertedNodeUnmodifiedButton;
		System.Windows.Forms.Label xmlInsertedNodeLabel;
		System.Windows.Forms.Button xmlChildCountModifiedButton;
		System.Windows.Forms.Button xmlChildCountUnmodifiedButton;
		System.Windows.Forms.Label xmlChildCountLabel;
		System.Windows.Forms.Button xmlValueModifiedButton;
		System.Windows.Forms.Button xmlValueUnmodifiedButton;
		System.Windows.Forms.Label xmlValueLabel;
		System.Windows.Forms.Button xmlNodeModifiedButton;
		System.Windows.Forms.Button xmlNodeUnmodifiedButton;
		System.Windows.Forms.Label xmlNodeLabel;
		System.Windows.Forms.Label xmlModifiedLabel;
		System.Windows.Forms.Label xmlUnmodifiedLabel;
		System.Windows.Forms.Button xmlFormatModifiedButton;
		System.Windows.Forms.Button xmlFormatUnmodifiedButton;
		System.Windows.Forms.Label xmlFormatLabel;
		System.Windows.Forms.Label xmlColorsLabel;
		System.Windows.Forms.Label xmlCompareTitleLabel;
		System.Windows.Forms.Panel separatorPanel;
		System.Windows.Forms.Button textResetButton;
		System.Windows.Forms.Button xmlResetButton;
		//-------------------------------------------------------------------

		public MainForm2(MainForm owner, AppSettings appSettings, DiagramStyle sourceStyle)
		{
			// Must run first: the placeholders read by the preview builders and the controls
			// filled by InitControls are created here.
			InitializeComponent();
			this.Icon = UiHelper.GetAppIcon();
			// The designed size becomes the minimum, so the form can grow but never shrink below
			// its layout.
			this.MinimumSize = new Size(this.Width, this.Height);
			this.DoubleBuffered = true;

			this.mainForm = owner;
			originalStyle = sourceStyle;
			// The panels are built with this copy, so color and option edits show in the samples
			// without touching sourceStyle.
			style         = new DiagramStyle(sourceStyle);
			style.IsPreview = true;

			// A new AppSettings built from appSettings; the four options switched off here are set
			// on this object, not on appSettings.
			settings = new AppSettings(appSettings);
			settings.WindowIsMaximized = false;
			settings.CollapseAfterLoad = false;
			settings.JumpAnyLastCell   = false;
			settings.RememberLastCell  = false;

			// Captured before SetChanged first runs, so the stored title never carries the " *"
			// marker.
			baseTitle = this.Text;

			// Order matters: InitControls sets checkboxes whose CheckedChanged handlers use
			// textPanel and xmlPanel, so both panels must exist first. InitControls restores
			// isChanged to its entry value, and SetChanged(false) also sets the title.
			CreateTextPreview();
			CreateXmlPreview();
			InitControls(style); // initialize controls
			SetChanged(false);
		}
		//--------------------------------------
		void ApplyPreviewOptions(EditorSettings options)
		{
			// Applied to each sample editor's Scheme at load, and again on every invalidation of a
			// text sample's editor box; it fixes both first and minimum column widths at 35 and
			// hides the surrounding chrome.
			options.FirstColumnWidth  = 35;
			options.MinColumnWidth    = 35;
			options.ShowRowNumbers    = false;
			options.ShowGridLines     = false;
			options.ShowRowHeaders    = false;
			options.ShowColumnNumbers = false;
			options.ShowAttributes    = false;
			options.ShowComments      = false;
			options.ShowToolTips      = false;
			options.AutoExpand        = false;
			options.SpellCheck        = false;
			options.ShowToolbar       = false;
			options.ShowStatusBar     = false;
		}
		//--------------------------------------
		// creation of text comparer
		void CreateTextPreview()
		{
			// Placed exactly over textPlaceholder; anchored top, left and right, so it widens with
			// the form but keeps its height, unlike the XML panel.
			textPanel = new SplitEditorPanel(mainForm, mainForm.ClientSize, style, false);
			textPanel.Left   = textPlaceholder.Left;
			textPanel.Top    = textPlaceholder.Top;
			textPanel.Width  = textPlaceholder.Width;
			textPanel.Height = textPlaceholder.Height;
			textPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			// Navigation and tab paths are hidden, and SetSplit(true) shows the left and right
			// sides together.
			textPanel.SetNavigationVisible(false);
			textPanel.SetShowTabPaths(false);
			textPanel.ShowNavigation(false);
			textPanel.SetSplit(true);

			Controls.Add(textPanel);
			
			string[] fileNames = { "File1.txt", "File2.txt" };
			// The two texts cover each option: a changed line, lines present on one side only,
			// different leading and trailing spaces, and a line ending "\n" on the left and "\r\n"
			// on the right.
			string[] contents = {
				// left
				"This line is different and short\n" +
				"And this line have a pair\n" +
				"The 3rd and 4th line is unique\n" +
				"and will be marked as inserted\n" +
				"\n" +
				"   Line with leading spaces\n" +
				"\n" +
				"Line with trailing spaces \n" +
				"\n" +
				"Different end line (CR vs. CRLF)\n" +
				"And that's all for text compare",
				// right
				"These lines are different and not short\n" +
				"All lines are beautiful\n" +
				"And this line have a pair\n" +
				"\n" +
				" Line with leading spaces\n" +
				"\n" +
				"Line with trailing spaces   \n" +
				"\n" +
				"Different end line (CR vs. CRLF)\r\n" +
				"And that's all for text compare" };
			// Index 0 is the left side and 1 the right, matching the order of tabs, fileNames and
			// contents.
			XmlGridEditor[] editors = new XmlGridEditor[2];
			TabContainer[]  tabs    = { textPanel.LeftTabs, textPanel.RightTabs };

			for (int index = 0; index < 2; index++)
			{
				// Load reads a stream, so each sample string goes through UTF-8 bytes in a
				// MemoryStream, disposed as soon as loading ends.
				using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(contents[index])))
				{
					tabs[index].Load(stream, System.Text.Encoding.UTF8, fileNames[index], true); // isText = true
				}

				// The loaded sample is marked neither modified nor dirty, so the panel does not
				// treat it as an edit.
				editors[index]            = textPanel.GetEditorForPage(tabs[index].SelectedTab);
				editors[index].IsModified = false;
				editors[index].IsDirty    = false;
				ApplyPreviewOptions(editors[index].Scheme);

				// Only the text samples are hooked here, so ApplyPreviewOptions is reapplied
				// whenever their buffer is invalidated; the XML samples are not subscribed.
				editors[index].Buffer.Invalidated += OnPreviewInvalidated;
			}

			// Called with the flag pair reversed from the XML preview, which passes (false, true)
			// to show the documents without comparing.
			textPanel.RunComparison(true, false);
			textPanel.ExtendGrids();
			textPanel.UpdateButtonStates();
			textPanel.Refresh();
		}
		//--------------------------------------
		// options of the sample editors are reapplied when their text box is invalidated
		void OnPreviewInvalidated(object sender, InvalidateEventArgs e)
		{
			// Senders other than an EditorBox are ignored; for one, the options are written again
			// onto the Scheme of its Context.
			TextEditor.EditorBox editor = sender as TextEditor.EditorBox;
			if (editor != null) ApplyPreviewOptions(editor.Context.Scheme);
		}
		//--------------------------------------
		void CreateXmlPreview()
		{
			// Built like the text panel over xmlPlaceholder, but anchored on all four sides, so it
			// takes the extra height when the form grows.
			xmlPanel = new SplitEditorPanel(mainForm, mainForm.ClientSize, style, false);
			xmlPanel.Left   = xmlPlaceholder.Left;
			xmlPanel.Top    = xmlPlaceholder.Top;
			xmlPanel.Width  = xmlPlaceholder.Width;
			xmlPanel.Height = xmlPlaceholder.Height;
			xmlPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			xmlPanel.SetNavigationVisible(false);
			xmlPanel.SetShowTabPaths(false);
			xmlPanel.ShowNavigation(false);
			xmlPanel.SetSplit(true);

			Controls.Add(xmlPanel);

			string[] fileNames = { "File1.xml", "File2.xml" };
			// The right document keeps one group unchanged, changes the value v2 to v2B, empties
			// C2 and adds a third E2, and in the namespace group binds h1 to a different URI and
			// renames h2 to h3 with the same URI, giving the two prefix options something to act
			// on.
			string[] contents =
			{
				// left
				"<root>" +
				"<GroupNoChanges><T1>v1</T1></GroupNoChanges>" +
				"<GroupDifferentValue><D1><D2>v2</D2></D1></GroupDifferentValue>" +
				"<GroupInsertedElement><E1><E2><C1>v11</C1><C2>v12</C2></E2><E2><C1>v21</C1></E2></E1></GroupInsertedElement>" +
				"<GroupNameSpace xmlns:h1=\"namespace1\" xmlns:h2=\"namespace2\"><h1:N1>x1</h1:N1><h2:N2>x2</h2:N2></GroupNameSpace>" +
				"</root>",
				// right
				"<root>" +
				"<GroupNoChanges><T1>v1</T1></GroupNoChanges>" +
				"<GroupDifferentValue><D1><D2>v2B</D2></D1></GroupDifferentValue>" +
				"<GroupInsertedElement><E1><E2><C1>v11</C1><C2></C2></E2><E2><C1>v21</C1></E2><E2><C1>v31</C1></E2></E1></GroupInsertedElement>" +
				"<GroupNameSpace xmlns:h1=\"namespace2\" xmlns:h3=\"namespace2\"><h1:N1>x1</h1:N1><h3:N2>x2</h3:N2></GroupNameSpace>" +
				"</root>"
			};
			XmlGridEditor[] editors = new XmlGridEditor[2];
			TabContainer[]  tabs    = { xmlPanel.LeftTabs, xmlPanel.RightTabs };

			for (int index = 0; index < 2; index++)
			{
				using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(contents[index])))
				{
					// false loads the content as XML instead of plain text.
					tabs[index].Load(stream, System.Text.Encoding.UTF8, fileNames[index], false); // isText = false
				}

				editors[index]            = xmlPanel.GetEditorForPage(tabs[index].SelectedTab);
				editors[index].IsModified = false;
				editors[index].IsDirty    = false;
				ApplyPreviewOptions(editors[index].Scheme);
			}

			// The XML sample is shown without an immediate comparison. The subtrees are then
			// collapsed and the cursor is placed at cell 0,0 in both editors before the cells are
			// refreshed and the sample is compared, keeping that position.
			xmlPanel.RunComparison(false, true); // don't compare, show xml
			xmlPanel.ExtendGrids();
			xmlPanel.UpdateButtonStates();
			editors[0].CollapseSubtree(editors[0].RootNode);
			editors[1].CollapseSubtree(editors[1].RootNode);
			editors[0].NavigateToCell(0, 0, false);
			editors[1].NavigateToCell(0, 0, false);
			editors[0].RefreshCell();
			editors[1].RefreshCell();

			xmlPanel.Compare(true);

			// Set after Compare; the left and right calls differ only in their third argument, 5
			// on the left and 6 on the right.
			GridModel grid = editors[0].Info;
			grid.SetFill(false);
			grid.SetForeColors(6, 1, 5, 4);
			grid.SetBackColors(6, 1, 5, 4);
			//------
			grid = editors[1].Info;
			grid.SetFill(false);
			grid.SetForeColors(6, 1, 6, 4);
			grid.SetBackColors(6, 1, 6, 4);

			// Queued on the UI thread, so focusing the right editor and repainting run after the
			// constructor returns and pending messages are handled.
			xmlPanel.BeginInvoke(new Action(() =>
			{
				editors[1].FocusEditor();
				xmlPanel.Refresh();
			}));
		}
		//--------------------------------------
		void SetChanged(bool changed)
		{
			// isChanged is what OnFormClosing checks; the title marker only mirrors it.
			isChanged = changed;
			if (changed) this.Text = baseTitle + " *";
			else         this.Text = baseTitle;
		}
		//--------------------------------------
		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			// save settings of text compare
			if (isChanged)
			{
				// Yes/No/Cancel with the third button, Cancel, as default. Yes saves and, if
				// saving fails, keeps the form open so the edits are not lost; No closes and
				// leaves originalStyle untouched; Cancel keeps the form open.
				DialogResult answer = UiHelper.ShowMessage(16, UiHelper.Decode(new byte[] { 206, 255, 255, 227, 246, 175, 236, 231, 238, 225, 232, 234, 252 }, 143),
					UiHelper.Decode(new byte[] { 244, 223, 144, 201, 223, 197, 144, 199, 209, 222, 196, 144, 196, 223, 144, 195, 209, 198, 213, 144, 209, 222, 212, 144, 209, 192, 192, 220, 201, 144, 211, 216, 209, 222, 215, 213, 195, 143 }, 176),
					MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button3);
				if (answer == DialogResult.Yes && !SaveStyle(settings))
				{
					e.Cancel = true;
				}
				if (answer == DialogResult.Cancel)
				{
					e.Cancel = true;
				}
			}

			// save logical settings
			if (!e.Cancel)
			{
				// Rebuilt from zero each time: bit 1 for text settings, bit 2 for XML settings.
				// Both flags are set only by a successful SaveStyle, so closing after No leaves 0.
				mainForm.OptionsChangedFlags = 0;
				if (textSettingsChanged) mainForm.OptionsChangedFlags |= 1;
				if (xmlSettingsChanged)  mainForm.OptionsChangedFlags |= 2;

				// Entries for the active and pending diffs of both preview panels are removed from
				// the owner's registry; skipped when LayoutManager is null.
				MatchRegistry registry = textPanel.Owner.LayoutManager;
				if (registry != null)
				{
					registry.RemoveEntries(textPanel.ActiveDiff, textPanel.PendingDiff);
					registry.RemoveEntries(xmlPanel.ActiveDiff, xmlPanel.PendingDiff);
				}
			}
		}
		//--------------------------------------
		// save file of settings
		bool SaveStyle(AppSettings appSettings)
		{
			// Loads the existing settings document, writes the working style into it and saves it
			// back to the same path; a failed save shows an error, returns false and leaves
			// isChanged set.
			bool saved = false;

			string path = appSettings.SettingsFilePath;
			System.Xml.XmlDocument document = UiHelper.LoadXmlDocument(path);
			style.WriteSettings(document);
			
			try
			{
				document.Save(path);
				SetChanged(false);

				// Must run before CopyFrom, because afterwards both styles are equal and these
				// would always be false.
				textSettingsChanged = originalStyle.TextSettingsDiffer(style);
				xmlSettingsChanged  = originalStyle.XmlSettingsDiffer(style);

				// CopyFrom would also bring over the copy's IsPreview true, so the original's own
				// flag is saved and put back.
				bool isPreview = originalStyle.IsPreview;
				originalStyle.CopyFrom(style); // restore editor settings for return back
				originalStyle.IsPreview = isPreview;

				saved = true;
			}
			catch { UiHelper.ShowSaveError(path); }

			return saved;
		}
		//--------------------------------------
		// initialize items in settings box
		void InitControls(DiagramStyle style)
		{
			// Setting Checked to a different value fires the CheckedChanged handlers, which call
			// SetChanged(true) and recompare; restoring wasChanged at the end keeps loading values
			// from counting as an edit.
			bool wasChanged = isChanged; // checked events don't change status

			textFormatUnmodifiedButton.BackColor   = style.TextFormatColor;
			textNewLineUnmodifiedButton.BackColor  = style.TextNewLineColor;
			textInsertedUnmodifiedButton.BackColor = style.TextInsertedColor;
			textCursorUnmodifiedButton.BackColor   = style.TextCursorColor;
			textCursorModifiedButton.BackColor     = style.TextCursorModifiedColor;
			textFormatModifiedButton.BackColor     = style.TextFormatModifiedColor;
			textNewLineModifiedButton.BackColor    = style.TextNewLineModifiedColor;
			textInsertedModifiedButton.BackColor   = style.TextInsertedModifiedColor;

			// Each group is set in the order leading, trailing, line feed. A checked trailing box
			// also checks the line-feed box, whose handler writes the style value, so the
			// line-feed line then reads that updated value; the prefix pair below behaves the same
			// way.
			textIgnoreLeadingCheckBox.Checked  = style.TextIgnoreLeadingSpaces;
			textIgnoreTrailingCheckBox.Checked = style.TextIgnoreTrailingSpaces;
			textIgnoreLineFeedCheckBox.Checked = style.TextIgnoreLineFeed;
			zoomIgnoreLeadingCheckBox.Checked  = style.ZoomIgnoreLeadingSpaces;
			zoomIgnoreTrailingCheckBox.Checked = style.ZoomIgnoreTrailingSpaces;
			zoomIgnoreLineFeedCheckBox.Checked = style.ZoomIgnoreLineFeed;


			xmlFormatUnmodifiedButton.BackColor       = style.XmlFormatColor;
			xmlNodeUnmodifiedButton.BackColor         = style.XmlNodeColor;
			xmlInsertedNodeUnmodifiedButton.BackColor = style.XmlInsertedNodeColor;
			xmlValueUnmodifiedButton.BackColor        = style.XmlValueColor;
			xmlChildCountUnmodifiedButton.BackColor   = style.XmlChildCountColor;
			xmlFormatModifiedButton.BackColor         = style.XmlFormatModifiedColor;
			xmlNodeModifiedButton.BackColor           = style.XmlNodeModifiedColor;
			xmlInsertedNodeModifiedButton.BackColor   = style.XmlInsertedNodeModifiedColor;
			xmlPositionButton.BackColor               = style.XmlPositionColor;
			xmlValueModifiedButton.BackColor          = style.XmlValueModifiedColor;
			xmlChildCountModifiedButton.BackColor     = style.XmlChildCountModifiedColor;
			xmlDeletedLineUnmodifiedButton.BackColor  = style.XmlDeletedLineColor;
			xmlSameValueUnmodifiedButton.BackColor    = style.XmlSameValueColor;
			xmlDeletedLineModifiedButton.BackColor    = style.XmlDeletedLineModifiedColor;
			xmlSameValueModifiedButton.BackColor      = style.XmlSameValueModifiedColor;

			xmlIgnorePrefixesCheckBox.Checked     = style.XmlIgnorePrefixes;
			xmlIgnorePrefixValuesCheckBox.Checked = style.XmlIgnorePrefixValues;

			SetChanged(wasChanged);
		}
		//--------------------------------------
		// choose color of a button in the settings panels
		Color ChooseColor(System.Windows.Forms.Button button)
		{
			// The dialog opens on the button's current color. Cancelling returns that same color,
			// so the caller's assignment writes back the value the button already shows and
			// isChanged is not touched.
			colorDialog.Color = button.BackColor;
			DialogResult result = colorDialog.ShowDialog();
			if (result == DialogResult.OK)
			{
				button.BackColor = colorDialog.Color;
				SetChanged(true);
				return colorDialog.Color;
			}
			else return button.BackColor;
		}
		//--------------------------------------
		// change color of text compare settings
		void OnTextColorClick(object sender, EventArgs e)
		{
			// Each comparison is against one specific button, so at most one style color is
			// updated per click.
			Button button = sender as Button;
			if (button == null) return;

			Color color = ChooseColor(button); // choose color

			if (button == textFormatUnmodifiedButton)   style.TextFormatColor           = color;
			if (button == textNewLineUnmodifiedButton)  style.TextNewLineColor          = color;
			if (button == textInsertedUnmodifiedButton) style.TextInsertedColor         = color;
			if (button == textCursorUnmodifiedButton)   style.TextCursorColor           = color;
			if (button == textCursorModifiedButton)     style.TextCursorModifiedColor   = color;
			if (button == textFormatModifiedButton)     style.TextFormatModifiedColor   = color;
			if (button == textNewLineModifiedButton)    style.TextNewLineModifiedColor  = color;
			if (button == textInsertedModifiedButton)   style.TextInsertedModifiedColor = color;

			// Colors need only a repaint. Changes to whitespace rules instead set Active so
			// the comparison is applied again.
			textPanel.Refresh();
		}
		//--------------------------------------
		// change color of xml compare settings
		void OnXmlColorClick(object sender, EventArgs e)
		{
			Button button = sender as Button;
			if (button == null) return;

			Color color = ChooseColor(button); // choose color

			if (button == xmlFormatUnmodifiedButton)       style.XmlFormatColor               = color;
			if (button == xmlNodeUnmodifiedButton)         style.XmlNodeColor                 = color;
			if (button == xmlInsertedNodeUnmodifiedButton) style.XmlInsertedNodeColor         = color;
			if (button == xmlValueUnmodifiedButton)        style.XmlValueColor                = color;
			if (button == xmlChildCountUnmodifiedButton)   style.XmlChildCountColor           = color;
			if (button == xmlFormatModifiedButton)         style.XmlFormatModifiedColor       = color;
			if (button == xmlNodeModifiedButton)           style.XmlNodeModifiedColor         = color;
			if (button == xmlInsertedNodeModifiedButton)   style.XmlInsertedNodeModifiedColor = color;
			if (button == xmlPositionButton)               style.XmlPositionColor             = color;
			if (button == xmlValueModifiedButton)          style.XmlValueModifiedColor        = color;
			if (button == xmlChildCountModifiedButton)     style.XmlChildCountModifiedColor   = color;
			if (button == xmlDeletedLineUnmodifiedButton)  style.XmlDeletedLineColor          = color;
			if (button == xmlSameValueUnmodifiedButton)    style.XmlSameValueColor            = color;
			if (button == xmlDeletedLineModifiedButton)    style.XmlDeletedLineModifiedColor  = color;
			if (button == xmlSameValueModifiedButton)      style.XmlSameValueModifiedColor    = color;

			xmlPanel.Refresh();
		}
		//--------------------------------------
		// change settings of text compare
		void OnTextIgnoreLeadingChanged(object sender, EventArgs e)
		{
			style.TextIgnoreLeadingSpaces = textIgnoreLeadingCheckBox.Checked;
			SetChanged(true);

			// Without Active, Redisplay may reuse the previous comparison and the new
			// whitespace rule would not show.
			textPanel.ActiveDiff.Active = true; // redisplay: force settings application
			// Reruns the text sample comparison under the new rule.
			textPanel.Compare(true);
		}
		//--------------------------------------
		// change settings of text compare
		void OnTextIgnoreTrailingChanged(object sender, EventArgs e)
		{
			style.TextIgnoreTrailingSpaces = textIgnoreTrailingCheckBox.Checked;
			SetChanged(true);
			// A checked trailing box checks and locks the line-feed box. suppressEvents makes the
			// line-feed handler only store its value, leaving the single Compare below to do the
			// work; unchecking re-enables the box but leaves it checked.
			if (textIgnoreTrailingCheckBox.Checked)
			{
				// if trailing spaces are ignored, line feed is ignored too
				suppressEvents = true;
				textIgnoreLineFeedCheckBox.Checked = true;
				suppressEvents = false;
				textIgnoreLineFeedCheckBox.Enabled = false;
			}
			else textIgnoreLineFeedCheckBox.Enabled = true;

			textPanel.ActiveDiff.Active = true; // redisplay: force settings change
			textPanel.Compare(true);
		}
		//--------------------------------------
		// change settings of text compare
		void OnTextIgnoreLineFeedChanged(object sender, EventArgs e)
		{
			// Written before the suppressEvents test, so a value forced by the trailing handler
			// still reaches the style.
			style.TextIgnoreLineFeed = textIgnoreLineFeedCheckBox.Checked;

			if (suppressEvents) return;
			SetChanged(true);
			
			textPanel.ActiveDiff.Active = true; // redisplay: force settings change
			textPanel.Compare(true);
		}
		//--------------------------------------
		// change settings of text compare mode for xml comparing
		void OnZoomIgnoreLeadingChanged(object sender, EventArgs e)
		{
			// The zoom options only update the style and the changed marker; no preview is
			// recompared for them.
			style.ZoomIgnoreLeadingSpaces = zoomIgnoreLeadingCheckBox.Checked;

			SetChanged(true);
		}
		//--------------------------------------
		// change settings of text compare mode for xml comparing
		void OnZoomIgnoreTrailingChanged(object sender, EventArgs e)
		{
			style.ZoomIgnoreTrailingSpaces = zoomIgnoreTrailingCheckBox.Checked;
			
			SetChanged(true);

			// No suppressEvents is needed here, since the line-feed handler only stores its value
			// and marks the form changed.
			if (style.ZoomIgnoreTrailingSpaces) zoomIgnoreLineFeedCheckBox.Checked = true;
			zoomIgnoreLineFeedCheckBox.Enabled = !style.ZoomIgnoreTrailingSpaces;
		}
		//--------------------------------------
		// change settings of text compare mode for xml comparing
		void OnZoomIgnoreLineFeedChanged(object sender, EventArgs e)
		{
			style.ZoomIgnoreLineFeed = zoomIgnoreLineFeedCheckBox.Checked;

			SetChanged(true);
		}
		//--------------------------------------
		// refresh the zoomed text of both xml sample editors
		void RefreshZoomEditors()
		{
			// Rebuilds each side's change tracker from its root node and flushes it; the XML
			// option handlers call this before every Compare, but color changes do not.
			XmlGridEditor editor = xmlPanel.PendingDiff.LeftEnd; // left part
			editor.ChangeTracker.Rebuild(editor.RootNode);
			editor.ChangeTracker.Flush();
			 
			editor = xmlPanel.PendingDiff.RightEnd; // right part
			editor.ChangeTracker.Rebuild(editor.RootNode);
			editor.ChangeTracker.Flush();
		}
		//--------------------------------------
		// change settings of xml compare
		void OnXmlIgnorePrefixesChanged(object sender, EventArgs e)
		{
			style.XmlIgnorePrefixes = xmlIgnorePrefixesCheckBox.Checked;
			SetChanged(true);
			// Mirrors the trailing-space rule: ignoring prefixes clears and locks the
			// prefix-values box, with suppressEvents keeping its handler from recomparing, so only
			// the Compare below runs.
			if (xmlIgnorePrefixesCheckBox.Checked)
			{
				// ignoring prefixes clears and disables ignoring prefix values
				suppressEvents = true;
				xmlIgnorePrefixValuesCheckBox.Checked = false;
				suppressEvents = false;
				xmlIgnorePrefixValuesCheckBox.Enabled = false;
			}
			else xmlIgnorePrefixValuesCheckBox.Enabled = true;

			RefreshZoomEditors();
			xmlPanel.Compare(true);
		}
		//--------------------------------------
		// change settings of xml compare
		void OnXmlIgnorePrefixValuesChanged(object sender, EventArgs e)
		{
			// Stored before the suppressEvents test, so a value cleared by the prefixes handler
			// still reaches the style.
			style.XmlIgnorePrefixValues = xmlIgnorePrefixValuesCheckBox.Checked;

			if (suppressEvents) return;
			SetChanged(true);

			RefreshZoomEditors();
			xmlPanel.Compare(true);
		}
		//--------------------------------------
		// reset settings of text compare
		void OnTextResetClick(object sender, EventArgs e)
		{
			// After the reset, InitControls pushes the defaults to the controls; it restores
			// isChanged, which is already true here. The XML controls keep their values, so their
			// handlers do not fire.
			style.ResetTextSettings();
			SetChanged(true);
			InitControls(style); // initialize settings

			textPanel.ActiveDiff.Active = true; // redisplay: force settings change
			textPanel.Compare(true);
		}
		//--------------------------------------
		// reset all settings of xml compare
		void OnXmlResetClick(object sender, EventArgs e)
		{
			// Same as the text reset; here the zoom editors are rebuilt before the comparison is
			// rerun.
			style.ResetXmlSettings();
			SetChanged(true);
			InitControls(style); // initialize settings

			RefreshZoomEditors();
			xmlPanel.Compare(true);
		}
		//--------------------------------------
		protected override void Dispose(bool disposing)
		{
			// components owns the toolTip, which is therefore disposed with the form.
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}
		
		#region Windows Form Designer generated code
		
		/// <summary>
		/// Creates every control and places the XML group inside xmlSettingsPanel. It wires color
		/// buttons to OnTextColorClick or OnXmlColorClick, checkboxes to their handlers and
		/// FormClosing to OnFormClosing. The two placeholders are invisible, and caption texts come
		/// from UiHelper.Decode at run time.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.xmlPlaceholder = new System.Windows.Forms.Panel();
			this.textPlaceholder = new System.Windows.Forms.Panel();
			this.textColorsLabel = new System.Windows.Forms.Label();
			this.textCompareTitleLabel = new System.Windows.Forms.Label();
			this.textFormatModifiedButton = new System.Windows.Forms.Button();
			this.textFormatUnmodifiedButton = new System.Windows.Forms.Button();
			this.textFormatLabel = new System.Windows.Forms.Label();
			this.textModifiedLabel = new System.Windows.Forms.Label();
			this.textUnmodifiedLabel = new System.Windows.Forms.Label();
			this.textCursorLabel = new System.Windows.Forms.Label();
			this.textCursorModifiedButton = new System.Windows.Forms.Button();
			this.textCursorUnmodifiedButton = new System.Windows.Forms.Button();
			this.textNewLineModifiedButton = new System.Windows.Forms.Button();
			this.textNewLineUnmodifiedButton = new System.Windows.Forms.Button();
			this.textNewLineLabel = new System.Windows.Forms.Label();
			this.textInsertedModifiedButton = new System.Windows.Forms.Button();
			this.textInsertedUnmodifiedButton = new System.Windows.Forms.Button();
			this.textInsertedLabel = new System.Windows.Forms.Label();
			this.colorDialog = new System.Windows.Forms.ColorDialog();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.textIgnoreLineFeedCheckBox = new System.Windows.Forms.CheckBox();
			this.textIgnoreLeadingCheckBox = new System.Windows.Forms.CheckBox();
			this.textIgnoreTrailingCheckBox = new System.Windows.Forms.CheckBox();
			this.zoomIgnoreTrailingCheckBox = new System.Windows.Forms.CheckBox();
			this.zoomIgnoreLeadingCheckBox = new System.Windows.Forms.CheckBox();
			this.zoomIgnoreLineFeedCheckBox = new System.Windows.Forms.CheckBox();
			this.zoomSettingsLabel = new System.Windows.Forms.Label();
			this.xmlIgnorePrefixValuesCheckBox = new System.Windows.Forms.CheckBox();
			this.xmlIgnorePrefixesCheckBox = new System.Windows.Forms.CheckBox();
			this.xmlPositionLabel = new System.Windows.Forms.Label();
			this.textResetButton = new System.Windows.Forms.Button();
			this.xmlResetButton = new System.Windows.Forms.Button();
			this.textSettingsLabel = new System.Windows.Forms.Label();
			this.xmlSettingsPanel = new System.Windows.Forms.Panel();
			this.xmlSameValueModifiedButton = new System.Windows.Forms.Button();
			this.xmlSameValueUnmodifiedButton = new System.Windows.Forms.Button();
			this.xmlSameValueLabel = new System.Windows.Forms.Label();
			this.xmlDeletedLineModifiedButton = new System.Windows.Forms.Button();
			this.xmlDeletedLineUnmodifiedButton = new System.Windows.Forms.Button();
			this.xmlDeletedLineLabel = new System.Windows.Forms.Label();
			this.xmlSettingsLabel = new System.Windows.Forms.Label();
			this.xmlPositionButton = new System.Windows.Forms.Button();
			this.xmlInsertedNodeModifiedButton = new System.Windows.Forms.Button();
			this.xmlInsertedNodeUnmodifiedButton = new System.Windows.Forms.Button();
			this.xmlInsertedNodeLabel = new System.Windows.Forms.Label();
			this.xmlChildCountModifiedButton = new System.Windows.Forms.Button();
			this.xmlChildCountUnmodifiedButton = new System.Windows.Forms.Button();
			this.xmlChildCountLabel = new System.Windows.Forms.Label();
			this.xmlValueModifiedButton = new System.Windows.Forms.Button();
			this.xmlValueUnmodifiedButton = new System.Windows.Forms.Button();
			this.xmlValueLabel = new System.Windows.Forms.Label();
			this.xmlNodeModifiedButton = new System.Windows.Forms.Button();
			this.xmlNodeUnmodifiedButton = new System.Windows.Forms.Button();
			this.xmlNodeLabel = new System.Windows.Forms.Label();
			this.xmlModifiedLabel = new System.Windows.Forms.Label();
			this.xmlUnmodifiedLabel = new System.Windows.Forms.Label();
			this.xmlFormatModifiedButton = new System.Windows.Forms.Button();
			this.xmlFormatUnmodifiedButton = new System.Windows.Forms.Button();
			this.xmlFormatLabel = new System.Windows.Forms.Label();
			this.xmlColorsLabel = new System.Windows.Forms.Label();
			this.xmlCompareTitleLabel = new System.Windows.Forms.Label();
			this.separatorPanel = new System.Windows.Forms.Panel();
			this.xmlSettingsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// xmlPlaceholder
			// 
			this.xmlPlaceholder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.xmlPlaceholder.BackColor = System.Drawing.SystemColors.Control;
			this.xmlPlaceholder.Location = new System.Drawing.Point(429, 283);
			this.xmlPlaceholder.Name = "xmlPlaceholder";
			this.xmlPlaceholder.Size = new System.Drawing.Size(593, 394);
			this.xmlPlaceholder.TabIndex = 42;
			this.xmlPlaceholder.Visible = false;
			// 
			// textPlaceholder
			// 
			this.textPlaceholder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textPlaceholder.BackColor = System.Drawing.SystemColors.Control;
			this.textPlaceholder.Location = new System.Drawing.Point(429, 10);
			this.textPlaceholder.Name = "textPlaceholder";
			this.textPlaceholder.Size = new System.Drawing.Size(593, 276);
			this.textPlaceholder.TabIndex = 41;
			this.textPlaceholder.Visible = false;
			// 
			// textColorsLabel
			// 
			this.textColorsLabel.AutoSize = true;
			this.textColorsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textColorsLabel.Location = new System.Drawing.Point(9, 40);
			this.textColorsLabel.Name = "textColorsLabel";
			this.textColorsLabel.Size = new System.Drawing.Size(42, 13);
			this.textColorsLabel.TabIndex = 50;
			this.textColorsLabel.Text = UiHelper.Decode(new byte[] { 134, 170, 169, 170, 183, 182 }, 197);
			// 
			// textCompareTitleLabel
			// 
			this.textCompareTitleLabel.AutoSize = true;
			this.textCompareTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.textCompareTitleLabel.Location = new System.Drawing.Point(9, 10);
			this.textCompareTitleLabel.Margin = new System.Windows.Forms.Padding(0);
			this.textCompareTitleLabel.Name = "textCompareTitleLabel";
			this.textCompareTitleLabel.Size = new System.Drawing.Size(103, 16);
			this.textCompareTitleLabel.TabIndex = 52;
			this.textCompareTitleLabel.Text = UiHelper.Decode(new byte[] { 70, 119, 106, 102, 50, 81, 125, 127, 98, 115, 96, 123, 124, 117 }, 18);
			// 
			// textFormatModifiedButton
			// 
			this.textFormatModifiedButton.Location = new System.Drawing.Point(309, 61);
			this.textFormatModifiedButton.Name = "textFormatModifiedButton";
			this.textFormatModifiedButton.Size = new System.Drawing.Size(19, 19);
			this.textFormatModifiedButton.TabIndex = 56;
			this.textFormatModifiedButton.UseVisualStyleBackColor = true;
			this.textFormatModifiedButton.Click += new System.EventHandler(this.OnTextColorClick);
			// 
			// textFormatUnmodifiedButton
			// 
			this.textFormatUnmodifiedButton.Location = new System.Drawing.Point(214, 61);
			this.textFormatUnmodifiedButton.Name = "textFormatUnmodifiedButton";
			this.textFormatUnmodifiedButton.Size = new System.Drawing.Size(19, 19);
			this.textFormatUnmodifiedButton.TabIndex = 55;
			this.textFormatUnmodifiedButton.UseVisualStyleBackColor = true;
			this.textFormatUnmodifiedButton.Click += new System.EventHandler(this.OnTextColorClick);
			// 
			// textFormatLabel
			// 
			this.textFormatLabel.AutoSize = true;
			this.textFormatLabel.Location = new System.Drawing.Point(9, 64);
			this.textFormatLabel.Name = "textFormatLabel";
			this.textFormatLabel.Size = new System.Drawing.Size(65, 13);
			this.textFormatLabel.TabIndex = 59;
			this.textFormatLabel.Text = UiHelper.Decode(new byte[] { 119, 84, 86, 94, 82, 71, 90, 64, 91, 81 }, 53);
			// 
			// textModifiedLabel
			// 
			this.textModifiedLabel.AutoSize = true;
			this.textModifiedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textModifiedLabel.Location = new System.Drawing.Point(306, 40);
			this.textModifiedLabel.Name = "textModifiedLabel";
			this.textModifiedLabel.Size = new System.Drawing.Size(60, 13);
			this.textModifiedLabel.TabIndex = 61;
			this.textModifiedLabel.Text = UiHelper.Decode(new byte[] { 97, 70, 91, 77, 90, 92, 65, 71, 70, 18 }, 40);
			// 
			// textUnmodifiedLabel
			// 
			this.textUnmodifiedLabel.AutoSize = true;
			this.textUnmodifiedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textUnmodifiedLabel.Location = new System.Drawing.Point(211, 40);
			this.textUnmodifiedLabel.Name = "textUnmodifiedLabel";
			this.textUnmodifiedLabel.Size = new System.Drawing.Size(78, 13);
			this.textUnmodifiedLabel.TabIndex = 60;
			this.textUnmodifiedLabel.Text = UiHelper.Decode(new byte[] { 175, 137, 158, 143, 136, 149, 136, 137, 136, 149, 147, 146, 198 }, 252);
			// 
			// textCursorLabel
			// 
			this.textCursorLabel.AutoSize = true;
			this.textCursorLabel.Location = new System.Drawing.Point(9, 88);
			this.textCursorLabel.Name = "textCursorLabel";
			this.textCursorLabel.Size = new System.Drawing.Size(92, 13);
			this.textCursorLabel.TabIndex = 62;
			this.textCursorLabel.Text = UiHelper.Decode(new byte[] { 77, 110, 108, 100, 104, 125, 96, 122, 97, 107, 47, 102, 97, 99, 102, 97, 106 }, 15);
			// 
			// textCursorModifiedButton
			// 
			this.textCursorModifiedButton.Location = new System.Drawing.Point(309, 85);
			this.textCursorModifiedButton.Name = "textCursorModifiedButton";
			this.textCursorModifiedButton.Size = new System.Drawing.Size(19, 19);
			this.textCursorModifiedButton.TabIndex = 64;
			this.textCursorModifiedButton.UseVisualStyleBackColor = true;
			this.textCursorModifiedButton.Click += new System.EventHandler(this.OnTextColorClick);
			// 
			// textCursorUnmodifiedButton
			// 
			this.textCursorUnmodifiedButton.Location = new System.Drawing.Point(214, 85);
			this.textCursorUnmodifiedButton.Name = "textCursorUnmodifiedButton";
			this.textCursorUnmodifiedButton.Size = new System.Drawing.Size(19, 19);
			this.textCursorUnmodifiedButton.TabIndex = 63;
			this.textCursorUnmodifiedButton.UseVisualStyleBackColor = true;
			this.textCursorUnmodifiedButton.Click += new System.EventHandler(this.OnTextColorClick);
			// 
			// textNewLineModifiedButton
			// 
			this.textNewLineModifiedButton.Location = new System.Drawing.Point(309, 107);
			this.textNewLineModifiedButton.Name = "textNewLineModifiedButton";
			this.textNewLineModifiedButton.Size = new System.Drawing.Size(19, 19);
			this.textNewLineModifiedButton.TabIndex = 66;
			this.textNewLineModifiedButton.UseVisualStyleBackColor = true;
			this.textNewLineModifiedButton.Click += new System.EventHandler(this.OnTextColorClick);
			// 
			// textNewLineUnmodifiedButton
			// 
			this.textNewLineUnmodifiedButton.Location = new System.Drawing.Point(214, 107);
			this.textNewLineUnmodifiedButton.Name = "textNewLineUnmodifiedButton";
			this.textNewLineUnmodifiedButton.Size = new System.Drawing.Size(19, 19);
			this.textNewLineUnmodifiedButton.TabIndex = 65;
			this.textNewLineUnmodifiedButton.UseVisualStyleBackColor = true;
			this.textNewLineUnmodifiedButton.Click += new System.EventHandler(this.OnTextColorClick);
			// 
			// textNewLineLabel
			// 
			this.textNewLineLabel.AutoSize = true;
			this.textNewLineLabel.Location = new System.Drawing.Point(9, 110);
			this.textNewLineLabel.Name = "textNewLineLabel";
			this.textNewLineLabel.Size = new System.Drawing.Size(108, 13);
			this.textNewLineLabel.TabIndex = 67;
			this.textNewLineLabel.Text = UiHelper.Decode(new byte[] { 201, 237, 224, 224, 232, 225, 164, 232, 237, 234, 225, 164, 231, 235, 234, 234, 225, 231, 240, 235, 246 }, 132);
			// 
			// textInsertedModifiedButton
			// 
			this.textInsertedModifiedButton.Location = new System.Drawing.Point(309, 130);
			this.textInsertedModifiedButton.Name = "textInsertedModifiedButton";
			this.textInsertedModifiedButton.Size = new System.Drawing.Size(19, 19);
			this.textInsertedModifiedButton.TabIndex = 69;
			this.textInsertedModifiedButton.UseVisualStyleBackColor = true;
			this.textInsertedModifiedButton.Click += new System.EventHandler(this.OnTextColorClick);
			// 
			// textInsertedUnmodifiedButton
			// 
			this.textInsertedUnmodifiedButton.Location = new System.Drawing.Point(214, 130);
			this.textInsertedUnmodifiedButton.Name = "textInsertedUnmodifiedButton";
			this.textInsertedUnmodifiedButton.Size = new System.Drawing.Size(19, 19);
			this.textInsertedUnmodifiedButton.TabIndex = 68;
			this.textInsertedUnmodifiedButton.UseVisualStyleBackColor = true;
			this.textInsertedUnmodifiedButton.Click += new System.EventHandler(this.OnTextColorClick);
			// 
			// textInsertedLabel
			// 
			this.textInsertedLabel.AutoSize = true;
			this.textInsertedLabel.Location = new System.Drawing.Point(9, 133);
			this.textInsertedLabel.Name = "textInsertedLabel";
			this.textInsertedLabel.Size = new System.Drawing.Size(94, 13);
			this.textInsertedLabel.TabIndex = 70;
			this.textInsertedLabel.Text = UiHelper.Decode(new byte[] { 140, 168, 165, 165, 173, 164, 225, 173, 168, 175, 164, 225, 183, 164, 179, 181, 168, 162, 160, 173 }, 193);
			// 
			// colorDialog
			// 
			this.colorDialog.FullOpen = true;
			// 
			// toolTip
			// 
			this.toolTip.AutoPopDelay = 10000;
			this.toolTip.InitialDelay = 500;
			this.toolTip.ReshowDelay = 100;
			// 
			// textIgnoreLineFeedCheckBox
			// 
			this.textIgnoreLineFeedCheckBox.AutoSize = true;
			this.textIgnoreLineFeedCheckBox.Location = new System.Drawing.Point(21, 246);
			this.textIgnoreLineFeedCheckBox.Name = "textIgnoreLineFeedCheckBox";
			this.textIgnoreLineFeedCheckBox.Size = new System.Drawing.Size(115, 17);
			this.textIgnoreLineFeedCheckBox.TabIndex = 72;
			this.textIgnoreLineFeedCheckBox.Text = UiHelper.Decode(new byte[] { 75, 101, 108, 109, 112, 103, 34, 110, 107, 108, 103, 34, 103, 108, 102, 107, 108, 101, 113 }, 2);
			this.toolTip.SetToolTip(this.textIgnoreLineFeedCheckBox, "Don\'t care about line endings (Windows/Unix/Mac)");
			this.textIgnoreLineFeedCheckBox.UseVisualStyleBackColor = true;
			this.textIgnoreLineFeedCheckBox.CheckedChanged += new System.EventHandler(this.OnTextIgnoreLineFeedChanged);
			// 
			// textIgnoreLeadingCheckBox
			// 
			this.textIgnoreLeadingCheckBox.AutoSize = true;
			this.textIgnoreLeadingCheckBox.Location = new System.Drawing.Point(9, 200);
			this.textIgnoreLeadingCheckBox.Name = "textIgnoreLeadingCheckBox";
			this.textIgnoreLeadingCheckBox.Size = new System.Drawing.Size(158, 17);
			this.textIgnoreLeadingCheckBox.TabIndex = 71;
			this.textIgnoreLeadingCheckBox.Text = UiHelper.Decode(new byte[] { 3, 45, 36, 37, 56, 47, 106, 38, 47, 43, 46, 35, 36, 45, 106, 61, 34, 35, 62, 47, 106, 57, 58, 43, 41, 47, 57 }, 74);
			this.toolTip.SetToolTip(this.textIgnoreLeadingCheckBox, "Lines are compared without starting white spaces");
			this.textIgnoreLeadingCheckBox.UseVisualStyleBackColor = true;
			this.textIgnoreLeadingCheckBox.CheckedChanged += new System.EventHandler(this.OnTextIgnoreLeadingChanged);
			// 
			// textIgnoreTrailingCheckBox
			// 
			this.textIgnoreTrailingCheckBox.AutoSize = true;
			this.textIgnoreTrailingCheckBox.Location = new System.Drawing.Point(9, 223);
			this.textIgnoreTrailingCheckBox.Name = "textIgnoreTrailingCheckBox";
			this.textIgnoreTrailingCheckBox.Size = new System.Drawing.Size(154, 17);
			this.textIgnoreTrailingCheckBox.TabIndex = 73;
			this.textIgnoreTrailingCheckBox.Text = UiHelper.Decode(new byte[] { 187, 149, 156, 157, 128, 151, 210, 134, 128, 147, 155, 158, 155, 156, 149, 210, 133, 154, 155, 134, 151, 210, 129, 130, 147, 145, 151, 129 }, 242);
			this.toolTip.SetToolTip(this.textIgnoreTrailingCheckBox, "Lines are compared without ending white spaces");
			this.textIgnoreTrailingCheckBox.UseVisualStyleBackColor = true;
			this.textIgnoreTrailingCheckBox.CheckedChanged += new System.EventHandler(this.OnTextIgnoreTrailingChanged);
			// 
			// zoomIgnoreTrailingCheckBox
			// 
			this.zoomIgnoreTrailingCheckBox.AutoSize = true;
			this.zoomIgnoreTrailingCheckBox.Location = new System.Drawing.Point(211, 223);
			this.zoomIgnoreTrailingCheckBox.Name = "zoomIgnoreTrailingCheckBox";
			this.zoomIgnoreTrailingCheckBox.Size = new System.Drawing.Size(154, 17);
			this.zoomIgnoreTrailingCheckBox.TabIndex = 76;
			this.zoomIgnoreTrailingCheckBox.Text = UiHelper.Decode(new byte[] { 247, 217, 208, 209, 204, 219, 158, 202, 204, 223, 215, 210, 215, 208, 217, 158, 201, 214, 215, 202, 219, 158, 205, 206, 223, 221, 219, 205 }, 190);
			this.toolTip.SetToolTip(this.zoomIgnoreTrailingCheckBox, "Lines are compared without ending white spaces\r\n(when two xml cells are displayed" +
                    " and compared as text)");
			this.zoomIgnoreTrailingCheckBox.UseVisualStyleBackColor = true;
			this.zoomIgnoreTrailingCheckBox.CheckedChanged += new System.EventHandler(this.OnZoomIgnoreTrailingChanged);
			// 
			// zoomIgnoreLeadingCheckBox
			// 
			this.zoomIgnoreLeadingCheckBox.AutoSize = true;
			this.zoomIgnoreLeadingCheckBox.Location = new System.Drawing.Point(211, 200);
			this.zoomIgnoreLeadingCheckBox.Name = "zoomIgnoreLeadingCheckBox";
			this.zoomIgnoreLeadingCheckBox.Size = new System.Drawing.Size(158, 17);
			this.zoomIgnoreLeadingCheckBox.TabIndex = 74;
			this.zoomIgnoreLeadingCheckBox.Text = UiHelper.Decode(new byte[] { 138, 164, 173, 172, 177, 166, 227, 175, 166, 162, 167, 170, 173, 164, 227, 180, 171, 170, 183, 166, 227, 176, 179, 162, 160, 166, 176 }, 195);
			this.toolTip.SetToolTip(this.zoomIgnoreLeadingCheckBox, "Lines are compared without starting white spaces\r\n(when two xml cells are display" +
                    "ed and compared as text)");
			this.zoomIgnoreLeadingCheckBox.UseVisualStyleBackColor = true;
			this.zoomIgnoreLeadingCheckBox.CheckedChanged += new System.EventHandler(this.OnZoomIgnoreLeadingChanged);
			// 
			// zoomIgnoreLineFeedCheckBox
			// 
			this.zoomIgnoreLineFeedCheckBox.AutoSize = true;
			this.zoomIgnoreLineFeedCheckBox.Location = new System.Drawing.Point(223, 246);
			this.zoomIgnoreLineFeedCheckBox.Name = "zoomIgnoreLineFeedCheckBox";
			this.zoomIgnoreLineFeedCheckBox.Size = new System.Drawing.Size(115, 17);
			this.zoomIgnoreLineFeedCheckBox.TabIndex = 75;
			this.zoomIgnoreLineFeedCheckBox.Text = UiHelper.Decode(new byte[] { 245, 219, 210, 211, 206, 217, 156, 208, 213, 210, 217, 156, 217, 210, 216, 213, 210, 219, 207 }, 188);
			this.toolTip.SetToolTip(this.zoomIgnoreLineFeedCheckBox, "Don\'t care about line endings (Windows/Unix/Mac)\r\n(when two xml cells are display" +
                    "ed and compared as text)");
			this.zoomIgnoreLineFeedCheckBox.UseVisualStyleBackColor = true;
			this.zoomIgnoreLineFeedCheckBox.CheckedChanged += new System.EventHandler(this.OnZoomIgnoreLineFeedChanged);
			// 
			// zoomSettingsLabel
			// 
			this.zoomSettingsLabel.AutoSize = true;
			this.zoomSettingsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.zoomSettingsLabel.Location = new System.Drawing.Point(208, 171);
			this.zoomSettingsLabel.Name = "zoomSettingsLabel";
			this.zoomSettingsLabel.Size = new System.Drawing.Size(185, 13);
			this.zoomSettingsLabel.TabIndex = 78;
			this.zoomSettingsLabel.Text = UiHelper.Decode(new byte[] { 153, 166, 162, 191, 185, 184, 165, 246, 176, 185, 164, 246, 162, 161, 185, 246, 181, 179, 186, 186, 165, 246, 181, 185, 187, 166, 183, 164, 191, 184, 177 }, 214);
			this.toolTip.SetToolTip(this.zoomSettingsLabel, "Used for zooming differences in xml comparing.\r\nValues of two xml cells are displa" +
                    "yed and compared as text.");
			// 
			// xmlIgnorePrefixValuesCheckBox
			// 
			this.xmlIgnorePrefixValuesCheckBox.AutoSize = true;
			this.xmlIgnorePrefixValuesCheckBox.Location = new System.Drawing.Point(16, 311);
			this.xmlIgnorePrefixValuesCheckBox.Name = "xmlIgnorePrefixValuesCheckBox";
			this.xmlIgnorePrefixValuesCheckBox.Size = new System.Drawing.Size(128, 17);
			this.xmlIgnorePrefixValuesCheckBox.TabIndex = 133;
			this.xmlIgnorePrefixValuesCheckBox.Text = UiHelper.Decode(new byte[] { 251, 204, 218, 198, 197, 223, 204, 137, 199, 200, 196, 204, 218, 217, 200, 202, 204, 218 }, 169);
			this.toolTip.SetToolTip(this.xmlIgnorePrefixValuesCheckBox, "Elements <Prefix1:Name1> and <Prefix2:Name1> will be considered\r\nequivalent if Pre" +
                    "fix1 value (uri) equals Prefix2 value (uri)");
			this.xmlIgnorePrefixValuesCheckBox.UseVisualStyleBackColor = true;
			this.xmlIgnorePrefixValuesCheckBox.CheckedChanged += new System.EventHandler(this.OnXmlIgnorePrefixValuesChanged);
			// 
			// xmlIgnorePrefixesCheckBox
			// 
			this.xmlIgnorePrefixesCheckBox.AutoSize = true;
			this.xmlIgnorePrefixesCheckBox.Location = new System.Drawing.Point(4, 288);
			this.xmlIgnorePrefixesCheckBox.Name = "xmlIgnorePrefixesCheckBox";
			this.xmlIgnorePrefixesCheckBox.Size = new System.Drawing.Size(95, 17);
			this.xmlIgnorePrefixesCheckBox.TabIndex = 131;
			this.xmlIgnorePrefixesCheckBox.Text = UiHelper.Decode(new byte[] { 114, 92, 85, 84, 73, 94, 27, 75, 73, 94, 93, 82, 67, 94, 72 }, 59);
			this.toolTip.SetToolTip(this.xmlIgnorePrefixesCheckBox, "Elements <Prefix1:Name1> and <Prefix2:Name1> will be considered equivalent.\r\n\r\nTh" +
                    "ere are two exceptions: prefixes \"xmlns:\" and \"xml:space\" are not ignored.");
			this.xmlIgnorePrefixesCheckBox.UseVisualStyleBackColor = true;
			this.xmlIgnorePrefixesCheckBox.CheckedChanged += new System.EventHandler(this.OnXmlIgnorePrefixesChanged);
			// 
			// xmlPositionLabel
			// 
			this.xmlPositionLabel.AutoSize = true;
			this.xmlPositionLabel.Location = new System.Drawing.Point(4, 224);
			this.xmlPositionLabel.Name = "xmlPositionLabel";
			this.xmlPositionLabel.Size = new System.Drawing.Size(95, 13);
			this.xmlPositionLabel.TabIndex = 130;
			this.xmlPositionLabel.Text = UiHelper.Decode(new byte[] { 221, 250, 231, 241, 230, 224, 180, 248, 253, 250, 241, 180, 253, 250, 240, 253, 247, 245, 224, 251, 230 }, 148);
			this.toolTip.SetToolTip(this.xmlPositionLabel, "Indicates position for element inserting in the xml structure\r\n");
			// 
			// textResetButton
			// 
			this.textResetButton.Location = new System.Drawing.Point(119, 8);
			this.textResetButton.Name = "textResetButton";
			this.textResetButton.Size = new System.Drawing.Size(55, 21);
			this.textResetButton.TabIndex = 140;
			this.textResetButton.Text = UiHelper.Decode(new byte[] { 0, 55, 33, 55, 38 }, 82);
			this.toolTip.SetToolTip(this.textResetButton, "Reset settings related to text comparing to default values");
			this.textResetButton.UseVisualStyleBackColor = true;
			this.textResetButton.Click += new System.EventHandler(this.OnTextResetClick);
			// 
			// xmlResetButton
			// 
			this.xmlResetButton.Location = new System.Drawing.Point(116, 9);
			this.xmlResetButton.Name = "xmlResetButton";
			this.xmlResetButton.Size = new System.Drawing.Size(55, 21);
			this.xmlResetButton.TabIndex = 141;
			this.xmlResetButton.Text = UiHelper.Decode(new byte[] { 186, 141, 155, 141, 156 }, 232);
			this.toolTip.SetToolTip(this.xmlResetButton, "Reset settings related to xml comparing to default values");
			this.xmlResetButton.UseVisualStyleBackColor = true;
			this.xmlResetButton.Click += new System.EventHandler(this.OnXmlResetClick);
			// 
			// textSettingsLabel
			// 
			this.textSettingsLabel.AutoSize = true;
			this.textSettingsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textSettingsLabel.Location = new System.Drawing.Point(9, 171);
			this.textSettingsLabel.Name = "textSettingsLabel";
			this.textSettingsLabel.Size = new System.Drawing.Size(50, 13);
			this.textSettingsLabel.TabIndex = 77;
			this.textSettingsLabel.Text = UiHelper.Decode(new byte[] { 20, 43, 47, 50, 52, 53, 40 }, 91);
			// 
			// xmlSettingsPanel
			// 
			this.xmlSettingsPanel.Controls.Add(this.xmlResetButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlSameValueModifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlSameValueUnmodifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlSameValueLabel);
			this.xmlSettingsPanel.Controls.Add(this.xmlDeletedLineModifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlDeletedLineUnmodifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlDeletedLineLabel);
			this.xmlSettingsPanel.Controls.Add(this.xmlIgnorePrefixValuesCheckBox);
			this.xmlSettingsPanel.Controls.Add(this.xmlSettingsLabel);
			this.xmlSettingsPanel.Controls.Add(this.xmlIgnorePrefixesCheckBox);
			this.xmlSettingsPanel.Controls.Add(this.xmlPositionButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlPositionLabel);
			this.xmlSettingsPanel.Controls.Add(this.xmlInsertedNodeModifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlInsertedNodeUnmodifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlInsertedNodeLabel);
			this.xmlSettingsPanel.Controls.Add(this.xmlChildCountModifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlChildCountUnmodifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlChildCountLabel);
			this.xmlSettingsPanel.Controls.Add(this.xmlValueModifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlValueUnmodifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlValueLabel);
			this.xmlSettingsPanel.Controls.Add(this.xmlNodeModifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlNodeUnmodifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlNodeLabel);
			this.xmlSettingsPanel.Controls.Add(this.xmlModifiedLabel);
			this.xmlSettingsPanel.Controls.Add(this.xmlUnmodifiedLabel);
			this.xmlSettingsPanel.Controls.Add(this.xmlFormatModifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlFormatUnmodifiedButton);
			this.xmlSettingsPanel.Controls.Add(this.xmlFormatLabel);
			this.xmlSettingsPanel.Controls.Add(this.xmlColorsLabel);
			this.xmlSettingsPanel.Controls.Add(this.xmlCompareTitleLabel);
			this.xmlSettingsPanel.Controls.Add(this.separatorPanel);
			this.xmlSettingsPanel.Location = new System.Drawing.Point(3, 282);
			this.xmlSettingsPanel.Name = "xmlSettingsPanel";
			this.xmlSettingsPanel.Size = new System.Drawing.Size(420, 395);
			this.xmlSettingsPanel.TabIndex = 79;
			// 
			// xmlSameValueModifiedButton
			// 
			this.xmlSameValueModifiedButton.Location = new System.Drawing.Point(304, 199);
			this.xmlSameValueModifiedButton.Name = "xmlSameValueModifiedButton";
			this.xmlSameValueModifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlSameValueModifiedButton.TabIndex = 138;
			this.xmlSameValueModifiedButton.UseVisualStyleBackColor = true;
			this.xmlSameValueModifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlSameValueUnmodifiedButton
			// 
			this.xmlSameValueUnmodifiedButton.Location = new System.Drawing.Point(209, 199);
			this.xmlSameValueUnmodifiedButton.Name = "xmlSameValueUnmodifiedButton";
			this.xmlSameValueUnmodifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlSameValueUnmodifiedButton.TabIndex = 137;
			this.xmlSameValueUnmodifiedButton.UseVisualStyleBackColor = true;
			this.xmlSameValueUnmodifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlSameValueLabel
			// 
			this.xmlSameValueLabel.AutoSize = true;
			this.xmlSameValueLabel.Location = new System.Drawing.Point(4, 202);
			this.xmlSameValueLabel.Name = "xmlSameValueLabel";
			this.xmlSameValueLabel.Size = new System.Drawing.Size(94, 13);
			this.xmlSameValueLabel.TabIndex = 139;
			this.xmlSameValueLabel.Text = UiHelper.Decode(new byte[] { 210, 246, 251, 251, 243, 250, 191, 243, 246, 241, 250, 191, 233, 250, 237, 235, 246, 252, 254, 243 }, 159);
			// 
			// xmlDeletedLineModifiedButton
			// 
			this.xmlDeletedLineModifiedButton.Location = new System.Drawing.Point(304, 176);
			this.xmlDeletedLineModifiedButton.Name = "xmlDeletedLineModifiedButton";
			this.xmlDeletedLineModifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlDeletedLineModifiedButton.TabIndex = 135;
			this.xmlDeletedLineModifiedButton.UseVisualStyleBackColor = true;
			this.xmlDeletedLineModifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlDeletedLineUnmodifiedButton
			// 
			this.xmlDeletedLineUnmodifiedButton.Location = new System.Drawing.Point(209, 176);
			this.xmlDeletedLineUnmodifiedButton.Name = "xmlDeletedLineUnmodifiedButton";
			this.xmlDeletedLineUnmodifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlDeletedLineUnmodifiedButton.TabIndex = 134;
			this.xmlDeletedLineUnmodifiedButton.UseVisualStyleBackColor = true;
			this.xmlDeletedLineUnmodifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlDeletedLineLabel
			// 
			this.xmlDeletedLineLabel.AutoSize = true;
			this.xmlDeletedLineLabel.Location = new System.Drawing.Point(4, 179);
			this.xmlDeletedLineLabel.Name = "xmlDeletedLineLabel";
			this.xmlDeletedLineLabel.Size = new System.Drawing.Size(108, 13);
			this.xmlDeletedLineLabel.TabIndex = 136;
			this.xmlDeletedLineLabel.Text = UiHelper.Decode(new byte[] { 226, 198, 203, 203, 195, 202, 143, 195, 198, 193, 202, 143, 204, 192, 193, 193, 202, 204, 219, 192, 221 }, 175);
			// 
			// xmlSettingsLabel
			// 
			this.xmlSettingsLabel.AutoSize = true;
			this.xmlSettingsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.xmlSettingsLabel.Location = new System.Drawing.Point(4, 259);
			this.xmlSettingsLabel.Name = "xmlSettingsLabel";
			this.xmlSettingsLabel.Size = new System.Drawing.Size(50, 13);
			this.xmlSettingsLabel.TabIndex = 132;
			this.xmlSettingsLabel.Text = UiHelper.Decode(new byte[] { 214, 233, 237, 240, 246, 247, 234 }, 153);
			// 
			// xmlPositionButton
			// 
			this.xmlPositionButton.Location = new System.Drawing.Point(304, 221);
			this.xmlPositionButton.Name = "xmlPositionButton";
			this.xmlPositionButton.Size = new System.Drawing.Size(19, 19);
			this.xmlPositionButton.TabIndex = 129;
			this.xmlPositionButton.UseVisualStyleBackColor = true;
			this.xmlPositionButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlInsertedNodeModifiedButton
			// 
			this.xmlInsertedNodeModifiedButton.Location = new System.Drawing.Point(304, 154);
			this.xmlInsertedNodeModifiedButton.Name = "xmlInsertedNodeModifiedButton";
			this.xmlInsertedNodeModifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlInsertedNodeModifiedButton.TabIndex = 127;
			this.xmlInsertedNodeModifiedButton.UseVisualStyleBackColor = true;
			this.xmlInsertedNodeModifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlInsertedNodeUnmodifiedButton
			// 
			this.xmlInsertedNodeUnmodifiedButton.Location = new System.Drawing.Point(209, 154);
			this.xmlInsertedNodeUnmodifiedButton.Name = "xmlInsertedNodeUnmodifiedButton";
			this.xmlInsertedNodeUnmodifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlInsertedNodeUnmodifiedButton.TabIndex = 126;
			this.xmlInsertedNodeUnmodifiedButton.UseVisualStyleBackColor = true;
			this.xmlInsertedNodeUnmodifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlInsertedNodeLabel
			// 
			this.xmlInsertedNodeLabel.AutoSize = true;
			this.xmlInsertedNodeLabel.Location = new System.Drawing.Point(4, 157);
			this.xmlInsertedNodeLabel.Name = "xmlInsertedNodeLabel";
			this.xmlInsertedNodeLabel.Size = new System.Drawing.Size(127, 13);
			this.xmlInsertedNodeLabel.TabIndex = 128;
			this.xmlInsertedNodeLabel.Text = UiHelper.Decode(new byte[] { 100, 72, 75, 75, 70, 87, 84, 66, 67, 8, 98, 95, 87, 70, 73, 67, 7, 69, 82, 83, 83, 72, 73 }, 39);
			// 
			// xmlChildCountModifiedButton
			// 
			this.xmlChildCountModifiedButton.Location = new System.Drawing.Point(304, 131);
			this.xmlChildCountModifiedButton.Name = "xmlChildCountModifiedButton";
			this.xmlChildCountModifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlChildCountModifiedButton.TabIndex = 124;
			this.xmlChildCountModifiedButton.UseVisualStyleBackColor = true;
			this.xmlChildCountModifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlChildCountUnmodifiedButton
			// 
			this.xmlChildCountUnmodifiedButton.Location = new System.Drawing.Point(209, 131);
			this.xmlChildCountUnmodifiedButton.Name = "xmlChildCountUnmodifiedButton";
			this.xmlChildCountUnmodifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlChildCountUnmodifiedButton.TabIndex = 123;
			this.xmlChildCountUnmodifiedButton.UseVisualStyleBackColor = true;
			this.xmlChildCountUnmodifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlChildCountLabel
			// 
			this.xmlChildCountLabel.AutoSize = true;
			this.xmlChildCountLabel.Location = new System.Drawing.Point(4, 134);
			this.xmlChildCountLabel.Name = "xmlChildCountLabel";
			this.xmlChildCountLabel.Size = new System.Drawing.Size(167, 13);
			this.xmlChildCountLabel.TabIndex = 125;
			this.xmlChildCountLabel.Text = UiHelper.Decode(new byte[] { 246, 213, 215, 223, 211, 198, 219, 193, 218, 208, 148, 210, 219, 198, 148, 199, 209, 216, 209, 215, 192, 209, 208, 148, 250, 219, 226, 213, 216, 193, 209 }, 180);
			// 
			// xmlValueModifiedButton
			// 
			this.xmlValueModifiedButton.Location = new System.Drawing.Point(304, 108);
			this.xmlValueModifiedButton.Name = "xmlValueModifiedButton";
			this.xmlValueModifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlValueModifiedButton.TabIndex = 121;
			this.xmlValueModifiedButton.UseVisualStyleBackColor = true;
			this.xmlValueModifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlValueUnmodifiedButton
			// 
			this.xmlValueUnmodifiedButton.Location = new System.Drawing.Point(209, 108);
			this.xmlValueUnmodifiedButton.Name = "xmlValueUnmodifiedButton";
			this.xmlValueUnmodifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlValueUnmodifiedButton.TabIndex = 120;
			this.xmlValueUnmodifiedButton.UseVisualStyleBackColor = true;
			this.xmlValueUnmodifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlValueLabel
			// 
			this.xmlValueLabel.AutoSize = true;
			this.xmlValueLabel.Location = new System.Drawing.Point(4, 111);
			this.xmlValueLabel.Name = "xmlValueLabel";
			this.xmlValueLabel.Size = new System.Drawing.Size(124, 13);
			this.xmlValueLabel.TabIndex = 122;
			this.xmlValueLabel.Text = UiHelper.Decode(new byte[] { 142, 173, 175, 167, 171, 190, 163, 185, 162, 168, 236, 170, 163, 190, 236, 130, 163, 154, 173, 160, 185, 169 }, 204);
			// 
			// xmlNodeModifiedButton
			// 
			this.xmlNodeModifiedButton.Location = new System.Drawing.Point(304, 85);
			this.xmlNodeModifiedButton.Name = "xmlNodeModifiedButton";
			this.xmlNodeModifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlNodeModifiedButton.TabIndex = 119;
			this.xmlNodeModifiedButton.UseVisualStyleBackColor = true;
			this.xmlNodeModifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlNodeUnmodifiedButton
			// 
			this.xmlNodeUnmodifiedButton.Location = new System.Drawing.Point(209, 85);
			this.xmlNodeUnmodifiedButton.Name = "xmlNodeUnmodifiedButton";
			this.xmlNodeUnmodifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlNodeUnmodifiedButton.TabIndex = 118;
			this.xmlNodeUnmodifiedButton.UseVisualStyleBackColor = true;
			this.xmlNodeUnmodifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlNodeLabel
			// 
			this.xmlNodeLabel.AutoSize = true;
			this.xmlNodeLabel.Location = new System.Drawing.Point(4, 88);
			this.xmlNodeLabel.Name = "xmlNodeLabel";
			this.xmlNodeLabel.Size = new System.Drawing.Size(108, 13);
			this.xmlNodeLabel.TabIndex = 117;
			this.xmlNodeLabel.Text = UiHelper.Decode(new byte[] { 169, 138, 136, 128, 140, 153, 132, 158, 133, 143, 203, 152, 142, 135, 142, 136, 159, 142, 143 }, 235);
			// 
			// xmlModifiedLabel
			// 
			this.xmlModifiedLabel.AutoSize = true;
			this.xmlModifiedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.xmlModifiedLabel.Location = new System.Drawing.Point(301, 41);
			this.xmlModifiedLabel.Name = "xmlModifiedLabel";
			this.xmlModifiedLabel.Size = new System.Drawing.Size(60, 13);
			this.xmlModifiedLabel.TabIndex = 116;
			this.xmlModifiedLabel.Text = UiHelper.Decode(new byte[] { 220, 251, 230, 240, 231, 225, 252, 250, 251, 175 }, 149);
			// 
			// xmlUnmodifiedLabel
			// 
			this.xmlUnmodifiedLabel.AutoSize = true;
			this.xmlUnmodifiedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.xmlUnmodifiedLabel.Location = new System.Drawing.Point(206, 41);
			this.xmlUnmodifiedLabel.Name = "xmlUnmodifiedLabel";
			this.xmlUnmodifiedLabel.Size = new System.Drawing.Size(78, 13);
			this.xmlUnmodifiedLabel.TabIndex = 115;
			this.xmlUnmodifiedLabel.Text = UiHelper.Decode(new byte[] { 48, 22, 1, 16, 23, 10, 23, 22, 23, 10, 12, 13, 89 }, 99);
			// 
			// xmlFormatModifiedButton
			// 
			this.xmlFormatModifiedButton.Location = new System.Drawing.Point(304, 62);
			this.xmlFormatModifiedButton.Name = "xmlFormatModifiedButton";
			this.xmlFormatModifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlFormatModifiedButton.TabIndex = 113;
			this.xmlFormatModifiedButton.UseVisualStyleBackColor = true;
			this.xmlFormatModifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlFormatUnmodifiedButton
			// 
			this.xmlFormatUnmodifiedButton.Location = new System.Drawing.Point(209, 62);
			this.xmlFormatUnmodifiedButton.Name = "xmlFormatUnmodifiedButton";
			this.xmlFormatUnmodifiedButton.Size = new System.Drawing.Size(19, 19);
			this.xmlFormatUnmodifiedButton.TabIndex = 112;
			this.xmlFormatUnmodifiedButton.UseVisualStyleBackColor = true;
			this.xmlFormatUnmodifiedButton.Click += new System.EventHandler(this.OnXmlColorClick);
			// 
			// xmlFormatLabel
			// 
			this.xmlFormatLabel.AutoSize = true;
			this.xmlFormatLabel.Location = new System.Drawing.Point(4, 65);
			this.xmlFormatLabel.Name = "xmlFormatLabel";
			this.xmlFormatLabel.Size = new System.Drawing.Size(65, 13);
			this.xmlFormatLabel.TabIndex = 114;
			this.xmlFormatLabel.Text = UiHelper.Decode(new byte[] { 70, 101, 103, 111, 99, 118, 107, 113, 106, 96 }, 4);
			// 
			// xmlColorsLabel
			// 
			this.xmlColorsLabel.AutoSize = true;
			this.xmlColorsLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.xmlColorsLabel.Location = new System.Drawing.Point(4, 41);
			this.xmlColorsLabel.Name = "xmlColorsLabel";
			this.xmlColorsLabel.Size = new System.Drawing.Size(42, 13);
			this.xmlColorsLabel.TabIndex = 111;
			this.xmlColorsLabel.Text = UiHelper.Decode(new byte[] { 139, 167, 164, 167, 186, 187 }, 200);
			// 
			// xmlCompareTitleLabel
			// 
			this.xmlCompareTitleLabel.AutoSize = true;
			this.xmlCompareTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.xmlCompareTitleLabel.Location = new System.Drawing.Point(4, 11);
			this.xmlCompareTitleLabel.Margin = new System.Windows.Forms.Padding(0);
			this.xmlCompareTitleLabel.Name = "xmlCompareTitleLabel";
			this.xmlCompareTitleLabel.Size = new System.Drawing.Size(103, 16);
			this.xmlCompareTitleLabel.TabIndex = 110;
			this.xmlCompareTitleLabel.Text = UiHelper.Decode(new byte[] { 106, 127, 126, 18, 113, 93, 95, 66, 83, 64, 91, 92, 85 }, 50);
			// 
			// separatorPanel
			// 
			this.separatorPanel.BackColor = System.Drawing.Color.LightGray;
			this.separatorPanel.Location = new System.Drawing.Point(7, 1);
			this.separatorPanel.Name = "separatorPanel";
			this.separatorPanel.Size = new System.Drawing.Size(410, 1);
			this.separatorPanel.TabIndex = 109;
			// 
			// MainForm2
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(1034, 681);
			this.Controls.Add(this.textResetButton);
			this.Controls.Add(this.xmlSettingsPanel);
			this.Controls.Add(this.zoomSettingsLabel);
			this.Controls.Add(this.textSettingsLabel);
			this.Controls.Add(this.zoomIgnoreTrailingCheckBox);
			this.Controls.Add(this.zoomIgnoreLineFeedCheckBox);
			this.Controls.Add(this.zoomIgnoreLeadingCheckBox);
			this.Controls.Add(this.textIgnoreTrailingCheckBox);
			this.Controls.Add(this.textIgnoreLineFeedCheckBox);
			this.Controls.Add(this.textIgnoreLeadingCheckBox);
			this.Controls.Add(this.textInsertedModifiedButton);
			this.Controls.Add(this.textInsertedUnmodifiedButton);
			this.Controls.Add(this.textInsertedLabel);
			this.Controls.Add(this.textNewLineModifiedButton);
			this.Controls.Add(this.textNewLineUnmodifiedButton);
			this.Controls.Add(this.textNewLineLabel);
			this.Controls.Add(this.textCursorModifiedButton);
			this.Controls.Add(this.textCursorUnmodifiedButton);
			this.Controls.Add(this.textCursorLabel);
			this.Controls.Add(this.textModifiedLabel);
			this.Controls.Add(this.textUnmodifiedLabel);
			this.Controls.Add(this.textFormatModifiedButton);
			this.Controls.Add(this.textFormatUnmodifiedButton);
			this.Controls.Add(this.textFormatLabel);
			this.Controls.Add(this.textCompareTitleLabel);
			this.Controls.Add(this.textColorsLabel);
			this.Controls.Add(this.xmlPlaceholder);
			this.Controls.Add(this.textPlaceholder);
			this.MinimizeBox = false;
			this.Name = "MainForm2";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = UiHelper.Decode(new byte[] { 139, 167, 165, 184, 169, 186, 161, 187, 167, 166, 232, 155, 173, 188, 188, 161, 166, 175, 187 }, 200);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.xmlSettingsPanel.ResumeLayout(false);
			this.xmlSettingsPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
