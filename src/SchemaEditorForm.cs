/*
 * Lets the user edit a list of schemas and shows each change at once in a grid preview and a text
 * preview of a fixed sample document. The form works on copies: schemas is the editable list,
 * gridEditor.Scheme is the selected entry with preview-only overrides, and originalSchemas, the
 * caller's list, is updated only after a successful save. Switching entries writes
 * gridEditor.Scheme back into the slot whose index is held in schemaComboBox.Tag, then loads a
 * copy of the new entry into the preview and the controls. Saving writes every schema to the
 * settings file, and closing offers to save pending changes and reports through DialogResult
 * whether anything was saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace XmlEditor
{
	public class SchemaEditorForm : Form
	{
		/// <summary>
		/// The caller's form; it supplies DpiX and the ConfigStore that every EditorSettings copy
		/// here is built with.
		/// </summary>
		MainForm mainForm;
		/// <summary>
		/// Preview grid; its Scheme is the working copy of the selected schema, and every control
		/// handler writes into it.
		/// </summary>
		XmlGridEditor gridEditor;
		global::TextEditor.EditorBox textEditor;
		AppSettings appSettings;
		DiagramStyle diagramStyle;
		/// <summary>
		/// Settings built by the EditorSettings constructor rather than copied from the list;
		/// ResetButton_Click copies it over the selected schema.
		/// </summary>
		EditorSettings defaultSchema;
		/// <summary>
		/// The caller's list; it is read when saving to find the entries to remove from the file,
		/// and refilled in place by CopySchemas after a successful save.
		/// </summary>
		List<EditorSettings> originalSchemas;
		/// <summary>
		/// Editable copies, one per combo box item in the same order; index 0 is the entry that
		/// cannot be deleted or renamed.
		/// </summary>
		List<EditorSettings> schemas = new List<EditorSettings>();
		string baseTitle;
		/// <summary>
		/// Set while RenameButton_Click replaces a combo item's text, so the selection handler does
		/// not reload the schema at that moment.
		/// </summary>
		bool renamingSchema;
		/// <summary>
		/// Set around control changes made in code, so the guarded handlers skip their own logic.
		/// </summary>
		bool updatingControls;
		bool isModified;
		/// <summary>
		/// Becomes true after any successful save during the session and picks the DialogResult on
		/// close.
		/// </summary>
		bool isSaved;
		IContainer components;
		Panel gridPreviewPanel;
		Label columnNormalLabel;
		Label textRowLabel;
		ColorDialog colorDialog;
		Button textColorButton;
		Button selectedTextColorButton;
		Label backgroundRowLabel;
		Button backgroundColorButton;
		Button selectedBackgroundColorButton;
		Label headerRowLabel;
		Button headerColorButton;
		Button selectedHeaderColorButton;
		Label attributeRowLabel;
		Button attributeColorButton;
		Button selectedAttributeColorButton;
		Label gridLineRowLabel;
		Button gridLineColorButton;
		Label commentRowLabel;
		Button commentColorButton;
		Button selectedCommentColorButton;
		Label columnSelectedLabel;
		FontDialog fontDialog;
		Button attributeFontButton;
		Button textFontButton;
		Label attributeFontLabel;
		Label textFontLabel;
		Label elementFontLabel;
		Button elementFontButton;
		Label headerFontLabel;
		Button headerFontButton;
		Label commentFontLabel;
		Button commentFontButton;
		CheckBox removeEmptyCheckBox;
		CheckBox shortEmptyNewCheckBox;
		CheckBox escapeQuotesCheckBox;
		CheckBox escapeApostrophesCheckBox;
		CheckBox escapeCarriageReturnCheckBox;
		CheckBox escapeLineFeedCheckBox;
		Button saveButton;
		ComboBox schemaComboBox;
		Button newButton;
		Button deleteButton;
		Button renameButton;
		Button resetButton;
		Button editBackgroundColorButton;
		Label columnEditLabel;
		Label editorFontLabel;
		Button editorFontButton;
		Button editTextColorButton;
		CheckBox escapeCustomCheckBox;
		ToolTip toolTip;
		TextBox customEscapeTextBox;
		Label escapeCodesLabel;
		CheckBox escapeSpecialCheckBox;
		CheckBox shortEmptyAllCheckBox;
		Label columnHighlightLabel;
		Button highlightBackgroundColorButton;
		Button highlightTextColorButton;
		CheckBox monospaceOnlyCheckBox;
		Panel textPreviewPanel;
		Button selectedJsonSignColorButton;
		Button jsonSignColorButton;
		Label jsonSignRowLabel;
		Button validationErrorColorButton;
		Label validationErrorRowLabel;
		Label rowLineLabel;
		CheckBox rowLineStandardCheckBox;
		CheckBox rowLineCompareCheckBox;
		CheckBox rowLineValidationCheckBox;
		Button errorListFontButton;
		Button schemaTreeFontButton;
		Label errorListFontLabel;
		Label schemaTreeFontLabel;
		CheckBox wrapTextCheckBox;
		GroupBox fontsGroupBox;
		GroupBox outputGroupBox;
		GroupBox schemaGroupBox;
		GroupBox displayGroupBox;
		GroupBox formattingGroupBox;
		Label tabCountLabel;
		Label spaceCountLabel;
		TextBox tabCountTextBox;
		TextBox spaceCountTextBox;
		CheckBox indentSpacesCheckBox;
		CheckBox indentTabsCheckBox;
		Panel lineBreakPanel;
		ComboBox lineBreakComboBox;
		Label lineBreakLabel;
		CheckBox normalizeSpaceCheckBox;
		Label schemaHintLabel;
		Button editSelectionTextColorButton;
		Button editSelectionBackgroundColorButton;
		Label columnEditSelectionLabel;
		CheckBox expandButtonCheckBox;
		TabControl colorTabControl;
		TabPage tableColorsTabPage;
		TabPage textColorsTabPage;
		Label compareAddedLabel;
		Label compareRemovedLabel;
		Button compareAddedColorButton;
		Label compareChangedLabel;
		Button compareRemovedColorButton;
		Button compareMarkerColorButton;
		Label compareLineLabel;
		Button compareChangedColorButton;
		Label compareMarkerLabel;
		Button compareLineColorButton;
		GroupBox tableColorsFrame;
		GroupBox textColorsFrame;
		CheckBox verticalScrollCheckBox;
		CheckBox horizontalScrollCheckBox;

        public SchemaEditorForm(MainForm owner, AppSettings settings, DiagramStyle style, List<EditorSettings> schemaList)
		{
            // mainForm must be assigned before InitializePreview, which reads DpiX and ConfigStore
            // through it.
            mainForm = owner;
			InitializeComponent();
            Icon = UiHelper.GetAppIcon();
            diagramStyle = style;
			// A copy, so turning off the window and last-cell options below affects only the
			// preview grid and never the caller's settings.
			appSettings = new AppSettings(settings);
			appSettings.WindowIsMaximized = false;
            appSettings.CollapseAfterLoad = false;
            appSettings.JumpAnyLastCell = false;
			appSettings.RememberLastCell = false;
			originalSchemas = schemaList;
			// The form edits copies, so the caller's list stays as it was until SaveSchemas
			// succeeds.
			CopySchemas(originalSchemas, schemas);
			// Read after InitializeComponent has set the form title; SetModified appends " *" to
			// this base.
			baseTitle = Text;
			// The selection handler casts Tag to int, so it must hold an index before
			// FillSchemaComboBox raises SelectedIndexChanged for the first time.
			schemaComboBox.Tag = 0;
			MinimumSize = new Size(Width, Height);
			InitializePreview();
		}

		AppContext ConfigStore
		{
			get
			{
				return mainForm.ConfigStore;
			}
		}

        /// <summary>
        /// These overrides apply only to the preview copy. Every path that replaces Scheme must
        /// call this before rebuilding the grid, or the sample shows extra columns and rows.
        /// </summary>
        void PreparePreviewSettings(EditorSettings schema)
        {
            schema.FirstColumnWidth = 50;
            schema.MinColumnWidth = 50;
            schema.AutoSizeColumns = false;
			schema.ShowRowNumbers = false;
			schema.ShowColumnNumbers = false;
			schema.ShowNamespaces = false;
			schema.ShowComments = false;
			schema.ShowProcessingInstructions = false;
			schema.ShowDeclaration = false;
            schema.ShowCData = false;
			schema.ShowDocType = false;
			schema.ShowToolTips = false;
			schema.ShowStatusBar = false;
        }

		public void InitializePreview()
        {
            if (gridEditor == null)
            {
				// Grid positions used elsewhere (rows 2, 3, 9, 10, 12 and 13) depend on this
				// sample's layout, so editing the sample text moves the nodes those calls reach.
				// The UTF-16 declaration matches the Encoding.Unicode bytes written into the
				// stream below.
				string sampleXml = "<?xml version=\"1.0\" encoding=\"UTF-16\"?>" + Environment.NewLine + "<Root>" + Environment.NewLine + "\t<ShortEmptyNewTag/>" + Environment.NewLine + "\t<ShortEmptyOldTag/>" + Environment.NewLine + "\t<Element Attribute=\"Attribute value\">" + Environment.NewLine + "\t\t<SubElem1>" + Environment.NewLine + "\t\t\t<SubElem2>" + Environment.NewLine + "\t\t\t\t<SubElem3>\"2\" > '1'</SubElem3>" + Environment.NewLine + "\t\t\t</SubElem2>" + Environment.NewLine + "\t\t</SubElem1>" + Environment.NewLine + "\t</Element>" + Environment.NewLine + "\t<Table AttributeID=\"1\">" + Environment.NewLine + "\t\t<Col1>Value &#77; = 'M' word wrap</Col1>" + Environment.NewLine + "\t</Table>" + Environment.NewLine + "\t<Table AttributeID=\"2\r\n+\">" + Environment.NewLine + "\t\t<Col2>Value3\r\n\t\tand 2nd line</Col2>" + Environment.NewLine + "\t</Table>" + Environment.NewLine + "\t<Table>" + Environment.NewLine + "\t\t<Col1>33</Col1>\r\n\t\t<Col2></Col2>" + Environment.NewLine + "\t</Table>" + Environment.NewLine + "</Root>";
				MemoryStream sampleStream = new MemoryStream(Encoding.Unicode.GetBytes(sampleXml));
                try
                {
					defaultSchema = new EditorSettings("", mainForm.DpiX, ConfigStore);
					// Setting SelectedIndex to 0 raises the selection handler, which only sets the
					// delete and rename buttons because gridEditor is still null.
					FillSchemaComboBox(schemas);
                    gridEditor = new XmlGridEditor(mainForm, null, appSettings, diagramStyle, null, mainForm.DpiX, ConfigStore);
                    // The grid needs a scheme with preview overrides and created fonts before its
                    // controls are built.
                    gridEditor.Scheme = new EditorSettings(schemas[schemaComboBox.SelectedIndex], false, ConfigStore);
                    PreparePreviewSettings(gridEditor.Scheme);
                    gridEditor.Scheme.CreateFonts();
					// Called directly so the button states and scheme are loaded on the same path
					// a user selection takes; the handler returns early while no document is
					// loaded.
					SchemaComboBox_SelectedIndexChanged(null, null);
                    gridEditor.InitializeControls(gridPreviewPanel.Controls, 0, 0, gridPreviewPanel.Height, gridPreviewPanel.Width, true, false);
					// Moves the last vertical scroll bar in the panel two pixels to the left.
					VScrollBar scrollBar = gridPreviewPanel.Controls.OfType<VScrollBar>().Last();

					if (scrollBar != null)
                    {
						scrollBar.Location = new Point(scrollBar.Location.X - 2, scrollBar.Location.Y);
					}

					gridEditor.TextEncoding = Encoding.Unicode;
                    gridEditor.Grid.Anchor = gridPreviewPanel.Anchor;
                    gridEditor.Load(sampleStream, false);
					AdjustPreviewNodes();
					// Rebuilds after loading so the grid rows reflect the document just read from
					// the sample stream.
					gridEditor.RebuildGrid(false, true);
                    RefreshGridPreview();
                    // Column widths are set after the rebuild and refresh, from the preview's
                    // fixed FirstColumnWidth of 50 and the schema's NameColumnWidth, plus fixed
                    // margins.
                    gridEditor.Grid.Columns[0].Width = gridEditor.Scheme.FirstColumnWidth;
                    gridEditor.Grid.Columns[1].Width = gridEditor.Scheme.NameColumnWidth + 30;
                    gridEditor.Grid.Columns[2].Width = gridEditor.Scheme.FirstColumnWidth + 30;
                    gridEditor.Grid.Columns[3].Width += 20;
                    gridEditor.IsJsonMode = true;
                    gridEditor.HasSelectionBorders = true;
                    XmlTreeNode selectedNode = gridEditor.Info.GetNode(12, 4);
                    XmlTreeNode foundNode = gridEditor.Info.GetNode(9, 1);
                    // Puts one node into ActiveNodes and another into NodeClosure, so the sample
                    // also shows those states.
                    gridEditor.Model.ActiveNodes.Add(selectedNode);
                    gridEditor.Model.NodeClosure.Add(foundNode);
                    gridEditor.Grid.Show();
					LoadSchemaControls(gridEditor.Scheme);
                    textEditor = new global::TextEditor.EditorBox();
                    textEditor.Location = new Point(textPreviewPanel.Left, textPreviewPanel.Top);
                    // The size leaves room for a system scroll bar on the right and at the bottom
                    // of the panel.
                    textEditor.Size = new Size(textPreviewPanel.Width - SystemInformation.VerticalScrollBarWidth, textPreviewPanel.Height - SystemInformation.HorizontalScrollBarHeight);
					textEditor.TabStop = false;
                    textEditor.Anchor = textPreviewPanel.Anchor;
                    textEditor.Initialize(gridEditor, textPreviewPanel, 0, null);
                    textPreviewPanel.Controls.Add(textEditor);

					// The text pane shows the document as serialized by gridEditor, not the raw
					// sample string.
					string previewText = "";
					GetPreviewText(ref previewText);
					ShowPreviewText(previewText);
                    // Loading the controls and running handlers may have marked the form as
                    // modified; the form opens clean.
                    SetModified(false);
                }
                finally
                {
                    // The sample stream is disposed whether or not the setup above throws.
                    if (sampleStream != null)
                    {
						((IDisposable)sampleStream).Dispose();
					}
                }
            }
        }

		void AdjustPreviewNodes()
		{
        }

		void UpdateEmptyElementPreview()
		{
            // Reaches the sample value that is empty in the preview. The node is marked to match
            // RemoveEmptyElements, and its parent's XML node is removed or restored.
            XmlTreeNode node = gridEditor.GetNodeAt(13, 4);

            if (node != null)
            {
                node.SetMarkedState(gridEditor.Scheme.RemoveEmptyElements);
                node = node.Parent;

                if (gridEditor.Scheme.RemoveEmptyElements)
                {
                    // Only acts while the XML node exists, so calling again with the option still
                    // on changes nothing.
                    if (node.XmlNode != null)
                    {
                        node.XmlNode.ParentNode.RemoveChild(node.XmlNode);
                        node.XmlNode = null;
                        node.SourceNode = null;
                        node.InnerValue = null;
                        node.IsModified = true;
                    }

                    // The whitespace node before the element goes with it, so no blank indented
                    // line stays in the text preview.
                    if (node.PrecedingXmlNode != null)
                    {
                        node.PrecedingXmlNode.ParentNode.RemoveChild(node.PrecedingXmlNode);
                        node.PrecedingXmlNode = null;
                    }
                }
                else
                {
                    // Rebuilds the element only if it was removed, giving it empty text and the
                    // two-tab indentation it had in the sample.
                    if (node.XmlNode == null)
                    {
                        node.CreateMissingXmlNodes(false);
                        node.XmlNode.InnerText = "";
                        node.PrecedingXmlNode.Value = "\r\n\t\t";
                    }
                }
            }
        }

		void UpdateShortTagPreview()
        {
            // Rows 2 and 3 hold the two short-empty sample tags. Each is replaced by a new,
            // childless element of the same name, so content the tag had is dropped.
            XmlTreeNode node = gridEditor.GetNodeAt(2, 1);

            if (node != null && node.XmlNode != null)
            {
                XmlDocument document = UiHelper.GetOwnerDocument(node.XmlNode);
                XmlNode newNode = document.CreateNode(XmlNodeType.Element, "ShortEmptyNewTag", "");
                node.XmlNode.ParentNode.ReplaceChild(newNode, node.XmlNode);
                node.XmlNode = newNode;
                // The two sample elements are given opposite IsWhitespace values, which is the
                // only difference between them here.
                node.IsWhitespace = true;
            }

            node = gridEditor.GetNodeAt(3, 1);

            if (node != null && node.XmlNode != null)
            {
                XmlDocument document = UiHelper.GetOwnerDocument(node.XmlNode);
                XmlNode newNode = document.CreateNode(XmlNodeType.Element, "ShortEmptyOldTag", "");
                node.XmlNode.ParentNode.ReplaceChild(newNode, node.XmlNode);
                node.XmlNode = newNode;
                node.IsWhitespace = false;
            }
        }

        void RefreshGridPreview()
		{
            gridEditor.ShowCell(null, 10, 3, 3, 0, false);
			Refresh();
		}

		void GetPreviewText(ref string text)
		{
			if (gridEditor != null)
			{
				// Save writes into text by reference; without a grid the pane is cleared.
				gridEditor.Save(gridEditor.Document, ref text);
			}
			else
			{
				text = "";
			}
		}

		void ShowPreviewText(string text)
        {
            if (textEditor != null)
            {
                // AnchorIndex is read before and written back after the reload, so loading new
                // text does not reset it.
                int anchorIndex = textEditor.AnchorIndex;
                UiHelper.BeginUpdate(textEditor);
                textEditor.LoadWithEncoding(Encoding.Unicode, ref text);
                textEditor.AnchorIndex = anchorIndex;
                ApplyTextEditorStyle();
                UiHelper.EndUpdate(textEditor);
            }
        }

		void ApplyTextEditorStyle()
        {
            if (textEditor != null)
            {
                // Both grid and text editor read the same scheme, so the text pane follows the
                // grid's colours and editor font.
                textEditor.ApplyFont(gridEditor.Scheme.CustomEditorFont);
                // UpdateColors runs before the background and text colours are read.
                gridEditor.Scheme.UpdateColors();
                textEditor.SetBackground(gridEditor.Scheme.BackgroundColor);
                textEditor.SetForeground(gridEditor.Scheme.TextColor);
                // A fixed selection in the sample text keeps selection colours visible in the
                // pane.
                textEditor.SetSelection(12, 2, 13, 0);
                textEditor.Invalidate();
            }
        }

		string FontToString(Font font)
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(Font));
			// The invariant culture keeps the button text the same in every locale, for example a
			// size shown as 8.25pt rather than 8,25pt.
			return converter.ConvertToString(null, CultureInfo.InvariantCulture, font);
		}

		public void LoadSchemaControls(EditorSettings schema)
		{
			// Setting the controls below raises their change handlers, which call
			// SetModified(true); the flag is restored at the end so loading alone does not mark
			// the form modified.
			bool wasModified = isModified;
			textColorButton.BackColor = schema.TextColor;
			selectedTextColorButton.BackColor = schema.SelectedTextColor;
			backgroundColorButton.BackColor = schema.BackgroundColor;
			selectedBackgroundColorButton.BackColor = schema.SelectedBackgroundColor;
			headerColorButton.BackColor = schema.HeaderColor;
			selectedHeaderColorButton.BackColor = schema.SelectedHeaderColor;
			attributeColorButton.BackColor = schema.AttributeColor;
			selectedAttributeColorButton.BackColor = schema.SelectedAttributeColor;
			gridLineColorButton.BackColor = schema.GridLineColor;
			commentColorButton.BackColor = schema.CommentColor;
			selectedCommentColorButton.BackColor = schema.SelectedCommentColor;
			editTextColorButton.BackColor = schema.EditTextColor;
			editBackgroundColorButton.BackColor = schema.EditBackgroundColor;
			editSelectionTextColorButton.BackColor = schema.EditSelectionTextColor;
			editSelectionBackgroundColorButton.BackColor = schema.EditSelectionBackgroundColor;
			highlightTextColorButton.BackColor = schema.HighlightTextColor;
			highlightBackgroundColorButton.BackColor = schema.HighlightBackgroundColor;
			jsonSignColorButton.BackColor = schema.JsonSignColor;
			selectedJsonSignColorButton.BackColor = schema.SelectedJsonSignColor;
			validationErrorColorButton.BackColor = schema.ValidationErrorColor;
			compareAddedColorButton.BackColor = schema.CompareAddedColor;
			compareRemovedColorButton.BackColor = schema.CompareRemovedColor;
			compareChangedColorButton.BackColor = schema.CompareChangedColor;
			compareLineColorButton.BackColor = schema.CompareLineColor;
			compareMarkerColorButton.BackColor = schema.CompareMarkerColor;
			textFontButton.Text = FontToString(schema.TextFont);
			elementFontButton.Text = FontToString(schema.ElementFont);
			attributeFontButton.Text = FontToString(schema.AttributeFont);
			commentFontButton.Text = FontToString(schema.CommentFont);
			headerFontButton.Text = FontToString(schema.HeaderFont);
			editorFontButton.Text = FontToString(schema.EditorFont);
			schemaTreeFontButton.Text = FontToString(schema.SchemaTreeFont);
			errorListFontButton.Text = FontToString(schema.ErrorListFont);
            // RowLineCheckBox_CheckedChanged reads all three boxes at once, so firing after the
            // first assignment would copy the other two boxes' old states into Scheme. The flag
            // holds it off until all three are set.
            updatingControls = true;
            rowLineStandardCheckBox.Checked = schema.ShowRowLineStandard;
            rowLineCompareCheckBox.Checked = schema.ShowRowLineCompare;
            rowLineValidationCheckBox.Checked = schema.ShowRowLineValidation;
            updatingControls = false;
			wrapTextCheckBox.Checked = schema.WrapCellText;
			expandButtonCheckBox.Checked = schema.ShowExpandButton;
			horizontalScrollCheckBox.Checked = schema.ShowEditHorizontalScrollBar;
			verticalScrollCheckBox.Checked = schema.ShowEditVerticalScrollBar;
			normalizeSpaceCheckBox.Checked = schema.NormalizeSpaceOnSave;
			lineBreakComboBox.SelectedIndex = schema.LineBreakIndex;
			tabCountTextBox.Text = schema.IndentTabCount.ToString();
			spaceCountTextBox.Text = schema.IndentSpaceCount.ToString();

            // Only a single tab counts as tab indentation; any other IndentText checks the spaces
            // box. The boxes' handlers keep exactly one of them checked, whatever order these
            // lines set them in.
            if (schema.IndentText == "\t")
            {
                indentSpacesCheckBox.Checked = false;
                indentTabsCheckBox.Checked = true;
			}
			else
			{
				indentTabsCheckBox.Checked = false;
                indentSpacesCheckBox.Checked = true;
			}

			removeEmptyCheckBox.Checked = schema.RemoveEmptyElements;
			shortEmptyNewCheckBox.Checked = schema.ShortEmptyNewTags;
			shortEmptyAllCheckBox.Checked = schema.ShortEmptyAllTags;
			escapeSpecialCheckBox.Checked = schema.EscapeSpecialChars;
			escapeQuotesCheckBox.Checked = schema.EscapeQuotes;
			escapeApostrophesCheckBox.Checked = schema.EscapeApostrophes;
			escapeCarriageReturnCheckBox.Checked = schema.EscapeCarriageReturns;
			escapeLineFeedCheckBox.Checked = schema.EscapeLineFeeds;
			escapeCustomCheckBox.Checked = schema.EscapeCustomChars;
			customEscapeTextBox.Text = schema.CustomEscapeText;
			SetModified(wasModified);
        }

		Color PickColor(Button button)
		{
			// On cancel the button keeps its colour and that colour is returned, so callers
			// reassign the unchanged value and the modified flag is not set.
			colorDialog.Color = button.BackColor;
			DialogResult result = colorDialog.ShowDialog();

			if (result == DialogResult.OK)
			{
				button.BackColor = colorDialog.Color;
                SetModified(true);
                return colorDialog.Color;
			}

			return button.BackColor;
		}

		Font PickFont(Font currentFont, Button button)
		{
			fontDialog.Font = currentFont;
            // Reset for every call, so the monospace-only option applies to the editor font button
            // and no other.
            fontDialog.FixedPitchOnly = false;

            if (button == editorFontButton)
            {
                fontDialog.FixedPitchOnly = monospaceOnlyCheckBox.Checked;
            }

            DialogResult result = fontDialog.ShowDialog();

			if(result == DialogResult.OK)
			{
				button.Text = FontToString(fontDialog.Font);
                SetModified(true);
                return fontDialog.Font;
			}

			// On cancel the current font is returned, so the Custom font property receives the
			// font it already showed.
			return currentFont;
		}

		void TextColorButton_Click(object sender, EventArgs e)
		{
			// The text and background colours also restyle the text pane; most other table colours
			// only redraw the grid.
			gridEditor.Scheme.TextColor = PickColor((Button)sender);
			gridEditor.RefreshCell();
			ApplyTextEditorStyle();
		}

		void SelectedTextColorButton_Click(object sender, EventArgs e)
		{
			gridEditor.Scheme.SelectedTextColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
			ApplyTextEditorStyle();
		}

		void BackgroundColorButton_Click(object sender, EventArgs e)
		{
			gridEditor.Scheme.BackgroundColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
            ApplyTextEditorStyle();
		}

		void SelectedBackgroundColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.SelectedBackgroundColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
            ApplyTextEditorStyle();
		}

		void HeaderColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.HeaderColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void SelectedHeaderColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.SelectedHeaderColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void AttributeColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.AttributeColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void SelectedAttributeColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.SelectedAttributeColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void GridLineColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.GridLineColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void CommentColorButton_Click(object sender, EventArgs e)
		{
			gridEditor.Scheme.CommentColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void SelectedCommentColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.SelectedCommentColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void EditTextColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.EditTextColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void EditBackgroundColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.EditBackgroundColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void EditSelectionTextColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.EditSelectionTextColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void EditSelectionBackgroundColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.EditSelectionBackgroundColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void HighlightTextColorButton_Click(object sender, EventArgs e)
		{
			gridEditor.Scheme.HighlightTextColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void HighlightBackgroundColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.HighlightBackgroundColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void JsonSignColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.JsonSignColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void SelectedJsonSignColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.SelectedJsonSignColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void ValidationErrorColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.ValidationErrorColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
		}

		void CompareAddedColorButton_Click(object sender, EventArgs e)
		{
			gridEditor.Scheme.CompareAddedColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
            ApplyTextEditorStyle();
		}

		void CompareRemovedColorButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.CompareRemovedColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
            ApplyTextEditorStyle();
		}

		void CompareChangedColorButton_Click(object sender, EventArgs e)
        {
			gridEditor.Scheme.CompareChangedColor = PickColor((Button)sender);
            gridEditor.RefreshCell();
            ApplyTextEditorStyle();
        }

		void CompareLineColorButton_Click(object sender, EventArgs e)
		{
			gridEditor.Scheme.CompareLineColor = PickColor((Button)sender);
			gridEditor.RefreshCell();
            ApplyTextEditorStyle();
		}

		void CompareMarkerColorButton_Click(object sender, EventArgs e)
		{
			gridEditor.Scheme.CompareMarkerColor = PickColor((Button)sender);
			gridEditor.RefreshCell();
            ApplyTextEditorStyle();
		}

		void TextFontButton_Click(object sender, EventArgs e)
		{
			// A new font changes cell sizes, so fonts are recreated and the grid is rebuilt, not
			// just redrawn.
			gridEditor.Scheme.CustomTextFont = PickFont(gridEditor.Scheme.TextFont, (Button)sender);
			gridEditor.Scheme.CreateFonts();
			gridEditor.RebuildGrid(false, true);
			RefreshGridPreview();
		}

		void ElementFontButton_Click(object sender, EventArgs e)
		{
            gridEditor.Scheme.CustomElementFont = PickFont(gridEditor.Scheme.ElementFont, (Button)sender);
            gridEditor.Scheme.CreateFonts();
            gridEditor.RebuildGrid(false, true);
            RefreshGridPreview();
        }

		void AttributeFontButton_Click(object sender, EventArgs e)
		{
			gridEditor.Scheme.CustomAttributeFont = PickFont(gridEditor.Scheme.AttributeFont, (Button)sender);
			gridEditor.Scheme.CreateFonts();
			gridEditor.RebuildGrid(false, true);
			RefreshGridPreview();
		}

        void HeaderFontButton_Click(object sender, EventArgs e)
        {
			gridEditor.Scheme.CustomHeaderFont = PickFont(gridEditor.Scheme.HeaderFont, (Button)sender);
			gridEditor.Scheme.CreateFonts();
			gridEditor.RebuildGrid(false, true);
			RefreshGridPreview();
		}

        void CommentFontButton_Click(object sender, EventArgs e)
        {
			gridEditor.Scheme.CustomCommentFont = PickFont(gridEditor.Scheme.CommentFont, (Button)sender);
			gridEditor.Scheme.CreateFonts();
			gridEditor.RebuildGrid(false, true);
			RefreshGridPreview();
		}

		void EditorFontButton_Click(object sender, EventArgs e)
		{
			gridEditor.Scheme.CustomEditorFont = PickFont(gridEditor.Scheme.EditorFont, (Button)sender);
            ApplyTextEditorStyle();
		}

		void SchemaTreeFontButton_Click(object sender, EventArgs e)
		{
			// The schema tree and error list fonts are not shown in either preview, so the value
			// is only stored.
			gridEditor.Scheme.CustomSchemaTreeFont = PickFont(gridEditor.Scheme.SchemaTreeFont, (Button)sender);
		}

		void ErrorListFontButton_Click(object sender, EventArgs e)
		{
			gridEditor.Scheme.CustomErrorListFont = PickFont(gridEditor.Scheme.ErrorListFont, (Button)sender);
		}

		void RefreshTextPreview()
		{
			string text = "";
			GetPreviewText(ref text);
			ShowPreviewText(text);
		}

        void RowLineCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (updatingControls)
            {
                return;
            }

            // Each of the three boxes is wired to this handler, which copies all three into
            // Scheme.
            gridEditor.Scheme.ShowRowLineStandard = rowLineStandardCheckBox.Checked;
            gridEditor.Scheme.ShowRowLineCompare = rowLineCompareCheckBox.Checked;
            gridEditor.Scheme.ShowRowLineValidation = rowLineValidationCheckBox.Checked;
            gridEditor.RebuildGrid(false, true);
            RefreshGridPreview();
            SetModified(true);
        }

        void WrapTextCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			gridEditor.Scheme.WrapCellText = wrapTextCheckBox.Checked;
			gridEditor.RebuildGrid(false, true);
			RefreshGridPreview();
			SetModified(true);
		}

        void ExpandButtonCheckBox_CheckedChanged(object sender, EventArgs e)
        {
			gridEditor.Scheme.ShowExpandButton = expandButtonCheckBox.Checked;
            gridEditor.RebuildGrid(false, true);
            RefreshGridPreview();
            SetModified(true);
        }

        void HorizontalScrollCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// The scroll bar, normalize-space and line-break options have no effect on the
			// previews; they are only stored.
			gridEditor.Scheme.ShowEditHorizontalScrollBar = horizontalScrollCheckBox.Checked;
			SetModified(true);
		}

        void VerticalScrollCheckBox_CheckedChanged(object sender, EventArgs e)
		{
            gridEditor.Scheme.ShowEditVerticalScrollBar = verticalScrollCheckBox.Checked;
            SetModified(true);
        }

		void NormalizeSpaceCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			gridEditor.Scheme.NormalizeSpaceOnSave = normalizeSpaceCheckBox.Checked;
			SetModified(true);
		}

        void LineBreakComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
			gridEditor.Scheme.LineBreakIndex = lineBreakComboBox.SelectedIndex;
			SetModified(true);
        }

		void IndentTabsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (updatingControls)
            {
                return;
            }

            // Checking one indent box unchecks the other. Unchecking the only checked box checks
            // it again under the flag, so one box is always on, for example clearing Tabs while
            // Spaces is off leaves Tabs checked.
            if (indentTabsCheckBox.Checked)
            {
                indentSpacesCheckBox.Checked = false;
                gridEditor.Scheme.IndentText = "\t";
                SetModified(true);
                return;
            }

            if (!indentSpacesCheckBox.Checked)
            {
                updatingControls = true;
                indentTabsCheckBox.Checked = true;
                updatingControls = false;
            }
        }

        void IndentSpacesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (updatingControls)
            {
                return;
            }

            if (indentSpacesCheckBox.Checked)
            {
                indentTabsCheckBox.Checked = false;
                gridEditor.Scheme.IndentText = " ";
                SetModified(true);
                return;
            }

            if (!indentTabsCheckBox.Checked)
            {
				updatingControls = true;
				indentSpacesCheckBox.Checked = true;
                updatingControls = false;
            }
        }

        void TabCountTextBox_TextChanged(object sender, EventArgs e)
		{
			// The count is parsed and stored only on Leave through ParseCount; typing only marks
			// the form modified.
			SetModified(true);
		}

		void SpaceCountTextBox_TextChanged(object sender, EventArgs e)
		{
			SetModified(true);
		}

		void RemoveEmptyCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			gridEditor.Scheme.RemoveEmptyElements = ((CheckBox)sender).Checked;
			// The XML is changed before the grid is rebuilt and the text serialized, so both
			// previews show the new state.
			UpdateEmptyElementPreview();
			gridEditor.RebuildGrid(false, true);
			RefreshGridPreview();
			RefreshTextPreview();
			SetModified(true);
			((CheckBox)sender).Focus();
		}

		void ShortEmptyNewCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// The setting is stored before the flag check. A forced change from the other
			// short-empty box still reaches Scheme while skipping the refresh.
			gridEditor.Scheme.ShortEmptyNewTags = ((CheckBox)sender).Checked;

			if (updatingControls)
			{
				return;
			}

			// Short tags for all elements include new ones, so clearing this box also clears
			// shortEmptyAllCheckBox, inside the flag so that handler skips its refresh.
			if (!shortEmptyNewCheckBox.Checked)
			{
				updatingControls = true;
				shortEmptyAllCheckBox.Checked = false;
				updatingControls = false;
			}

			UpdateShortTagPreview();
			gridEditor.RebuildGrid(false, true);
			RefreshGridPreview();
			RefreshTextPreview();
			SetModified(true);
			((CheckBox)sender).Focus();
		}

		void ShortEmptyAllCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			gridEditor.Scheme.ShortEmptyAllTags = ((CheckBox)sender).Checked;

			if (updatingControls)
			{
				return;
			}

			// Checking All also checks New; under the flag the New handler stores the value and
			// returns, and this handler does the refresh once.
			if (shortEmptyAllCheckBox.Checked)
			{
				updatingControls = true;
				shortEmptyNewCheckBox.Checked = true;
				updatingControls = false;
			}

			UpdateShortTagPreview();
			gridEditor.RebuildGrid(false, true);
			RefreshGridPreview();
			RefreshTextPreview();
			SetModified(true);
			((CheckBox)sender).Focus();
		}

        void EscapeSpecialCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            gridEditor.Scheme.EscapeSpecialChars = ((CheckBox)sender).Checked;
			RefreshTextPreview();
			SetModified(true);
            ((CheckBox)sender).Focus();
        }

        void EscapeQuotesCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			gridEditor.Scheme.EscapeQuotes = ((CheckBox)sender).Checked;
			RefreshTextPreview();
			SetModified(true);
			((CheckBox)sender).Focus();
		}

		void EscapeApostrophesCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			gridEditor.Scheme.EscapeApostrophes = ((CheckBox)sender).Checked;
			RefreshTextPreview();
			SetModified(true);
			((CheckBox)sender).Focus();
		}

		void EscapeCarriageReturnCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			gridEditor.Scheme.EscapeCarriageReturns = ((CheckBox)sender).Checked;
			RefreshTextPreview();
			SetModified(true);
			((CheckBox)sender).Focus();
		}

		void EscapeLineFeedCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			gridEditor.Scheme.EscapeLineFeeds = ((CheckBox)sender).Checked;
			RefreshTextPreview();
			SetModified(true);
			((CheckBox)sender).Focus();
		}

		void EscapeCustomCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			gridEditor.Scheme.EscapeCustomChars = ((CheckBox)sender).Checked;
			RefreshTextPreview();
			SetModified(true);
			((CheckBox)sender).Focus();
		}

		void UpdateEscapeCodesLabel()
		{
            List<long> codes = gridEditor.Scheme.CustomEscapeCodes;

            // No codes shows "-"; if every code is a predefined escape, the label ends up empty
            // instead.
            if (codes.Count == 0)
            {
                escapeCodesLabel.Text = "-";
                return;
            }

			string text = "";
            int code;

			foreach (long value in codes)
            {
                code = (int)value;

                if (!UiHelper.IsPredefinedEscape(code))
				{
                    // Each remaining code is shown in hex, so a value of 233 appears as "xE9;".
                    text = text + "x" + code.ToString("X") + ";";
				}
			}

			escapeCodesLabel.Text = text;
		}

		void CustomEscapeTextBox_TextChanged(object sender, EventArgs e)
		{
			// The label updates on every keystroke, but the text preview is reserialized only on
			// Leave or Return.
			gridEditor.Scheme.CustomEscapeText = ((TextBox)sender).Text;
			UpdateEscapeCodesLabel();
			SetModified(true);
		}

		void CustomEscapeTextBox_Leave(object sender, EventArgs e)
		{
			UpdateEscapeCodesLabel();
			RefreshTextPreview();
		}

		void CustomEscapeTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				UpdateEscapeCodesLabel();
				RefreshTextPreview();
			}
		}

        void SetModified(bool modified)
        {
            isModified = modified;

            if (modified)
			{
				// The title gets " *" while unsaved changes exist; FormClosing asks to save only
				// when isModified is set.
				Text = baseTitle + " *";
				return;
			}

			Text = baseTitle;
        }

        void SchemaComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (renamingSchema)
			{
				return;
			}

			// Tag holds the index of the schema now shown in the preview, which still needs to be
			// written back before the new one loads.
			int previousIndex = (int)schemaComboBox.Tag;

			// Index 0 cannot be deleted or renamed, so both buttons are disabled for it.
			if (schemaComboBox.SelectedIndex == 0)
			{
                deleteButton.Enabled = false;
				renameButton.Enabled = false;
			}
			else
			{
				deleteButton.Enabled = true;
				renameButton.Enabled = true;
			}

            if (gridEditor == null)
            {
                return;
            }

            if (gridEditor.Document == null)
            {
                return;
            }
            
            // The range check skips the write-back when Tag is -1, as DeleteButton_Click sets it,
            // so the removed schema's settings are not copied into the entry that took its slot.
            if (previousIndex >= 0 && previousIndex < schemas.Count)
            {
                schemas[previousIndex] = new EditorSettings(gridEditor.Scheme, true, ConfigStore);
            }

			gridEditor.Scheme = new EditorSettings(schemas[schemaComboBox.SelectedIndex], true, ConfigStore);
            // Every replacement of Scheme takes the same steps in this order: preview overrides,
            // fonts, sample node updates, rebuild, controls, text.
            PreparePreviewSettings(gridEditor.Scheme);
            gridEditor.Scheme.CreateFonts();
			UpdateEmptyElementPreview();
			UpdateShortTagPreview();
            gridEditor.RebuildGrid(false, true);
            RefreshGridPreview();
            LoadSchemaControls(gridEditor.Scheme);
			RefreshTextPreview();
			// Updated last, so the next selection change writes back into this index.
			schemaComboBox.Tag = schemaComboBox.SelectedIndex;
			schemaComboBox.Focus();
		}

		void ResetButton_Click(object sender, EventArgs e)
		{
			// The name is kept and everything else comes from defaultSchema; the list slot is
			// updated at once, not at the next selection change.
			string schemaName = schemas[schemaComboBox.SelectedIndex].Name;
			gridEditor.Scheme = new EditorSettings(defaultSchema, true, ConfigStore);
            gridEditor.Scheme.Name = schemaName;
			schemas[schemaComboBox.SelectedIndex] = new EditorSettings(gridEditor.Scheme, true, ConfigStore);
            PreparePreviewSettings(gridEditor.Scheme);
            gridEditor.Scheme.CreateFonts();
			UpdateEmptyElementPreview();
			UpdateShortTagPreview();
            gridEditor.RebuildGrid(false, true);
            RefreshGridPreview();
            LoadSchemaControls(gridEditor.Scheme);
			RefreshTextPreview();
			schemaComboBox.Focus();
			SetModified(true);
		}

        void NewButton_Click(object sender, EventArgs e)
		{
			string defaultName = "";
			int left = Left + 20;
			int top = Top + 70;
			// An empty result cancels; nothing is added.
			string newName = UiHelper.InputBox(ref left, ref top, false, "Input name for a schema", "Name a new schema", ref defaultName, "");

			if (newName.Length > 0)
			{
				// The new entry copies the preview scheme with its unsaved edits. Selecting it
				// raises the selection handler, which first writes those edits back into the
				// previous slot.
				schemas.Add(new EditorSettings(gridEditor.Scheme, true, ConfigStore));
				schemas[schemas.Count - 1].Name = newName;
				schemaComboBox.Items.Add(newName);
				schemaComboBox.SelectedIndex = schemaComboBox.Items.Count - 1;
				SetModified(true);
			}
		}

		void RenameButton_Click(object sender, EventArgs e)
        {
            if ((schemaComboBox.SelectedIndex >= 0) && (schemaComboBox.SelectedIndex < schemas.Count))
			{
				string newName;
				string currentName = schemaComboBox.Text;
				int left = Left + 50;
                int top = Top + 50;
                newName = UiHelper.InputBox(ref left, ref top, false, "Enter a new name for the schema" + Environment.NewLine + Environment.NewLine + "Hint: You can define the name as a file extension" + Environment.NewLine + "(more extensions separate by a semicolon)" + Environment.NewLine + "if you want to use it automatically for a file type.", "Rename the selected schema", ref currentName, "");

				if (newName.Length > 0)
				{
					// Replacing the item text can raise SelectedIndexChanged; the flag stops that
					// from reloading the schema.
					renamingSchema = true;
					schemaComboBox.Items[schemaComboBox.SelectedIndex] = newName;
					renamingSchema = false;
					schemas[schemaComboBox.SelectedIndex].Name = newName;
					// The name is also set on Scheme, because the next write-back from Scheme into
					// the list would otherwise bring back the old name.
					gridEditor.Scheme.Name = newName;
					SetModified(true);
				}
			}
		}

        void DeleteButton_Click(object sender, EventArgs e)
		{
            int index = schemaComboBox.SelectedIndex;
			schemas.RemoveAt(index);
			schemaComboBox.Items.RemoveAt(index);

			// Picks the entry now at the same index, or the last one if the deleted entry was
			// last, for example deleting index 2 of three leaves index 1.
			if (index >= schemaComboBox.Items.Count)
			{
				index = schemaComboBox.Items.Count - 1;
			}

			schemaComboBox.Tag = -1;
			schemaComboBox.SelectedIndex = index;
			// Called directly so the preview is reloaded even if setting SelectedIndex raises no
			// event because the index did not change.
			SchemaComboBox_SelectedIndexChanged(null, null);
			SetModified(true);
        }

		bool SaveSchemas(AppSettings settings)
		{
			bool saved = false;
			XmlDocument document;
			int count = schemas.Count;
			string filePath = settings.SettingsFilePath;
			document = UiHelper.LoadXmlDocument(filePath);
			// The selected schema's edits live only in Scheme until copied back here.
			schemas[schemaComboBox.SelectedIndex] = new EditorSettings(gridEditor.Scheme, true, ConfigStore);

            // Entries are removed by the names they had at the last save, so renamed and deleted
            // schemas disappear from the file before the current list is written.
            foreach (EditorSettings schema in originalSchemas)
			{
				schema.RemoveSchema(document, schema.Name);
			}

            for (int i = 0; i < count; ++i)
			{
				string schemaName = schemas[i].Name;
				schemas[i].SaveSchema(document, schemaName);
			}

			try
			{
				document.Save(filePath);
				SetModified(false);
				// Only after a successful write do the caller's entries become copies of the saved
				// list; a failed save leaves them and the modified flag as they were.
				CopySchemas(schemas, originalSchemas);
				isSaved = true;
				saved = true;
			}
			catch
			{
				// Any exception from writing the file is reported to the user, and the method
				// returns false.
				UiHelper.ShowSaveError(filePath);
			}

			return saved;
		}

		void SaveButton_Click(object sender, EventArgs e)
		{
			SaveSchemas(appSettings);
		}

		void FillSchemaComboBox(List<EditorSettings> schemaList)
		{
			schemaComboBox.Items.Clear();

			foreach (EditorSettings schema in schemaList)
			{
				schemaComboBox.Items.Add(schema.Name);
			}

			schemaComboBox.SelectedIndex = 0;
		}

		void SchemaEditorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (isModified)
            {
                // Yes saves and stays open if saving fails; Cancel stays open; No closes and
                // discards the edits.
                DialogResult result = UiHelper.ShowMessage(16, "Save changes", "Do you want to save changes?", MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button3);

                if (result == DialogResult.Yes)
                {
                    if (!SaveSchemas(appSettings))
                    {
                        e.Cancel = true;
                    }
                }

                if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }

            // Yes tells the caller that at least one save succeeded during the session, even if
            // the last changes were discarded.
            if (isSaved)
            {
                DialogResult = DialogResult.Yes;
            }
            else
            {
                DialogResult = DialogResult.No;
            }
        }

        void CopySchemas(List<EditorSettings> source, List<EditorSettings> target)
		{
			target.Clear();

			foreach (EditorSettings schema in source)
			{
				// Each entry is copied through the EditorSettings constructor, and the target list
				// object itself is kept, so the caller's reference to originalSchemas stays valid.
				target.Add(new EditorSettings(schema, true, ConfigStore));
			}
		}

		void TabCountTextBox_Leave(object sender, EventArgs e)
		{
			ParseCount(tabCountTextBox);
		}

		void SpaceCountTextBox_Leave(object sender, EventArgs e)
		{
			ParseCount(spaceCountTextBox);
		}

		/// <summary>
		/// Accepts any number the current culture parses and truncates it, so "3.7" becomes 3 and
		/// is stored in both Text and Tag. Zero, negative or unparsable input puts back the last
		/// good value kept in Tag. The result is written to the matching indent count in Scheme and
		/// returned.
		/// </summary>
		int ParseCount(TextBox textBox)
		{
			string text = textBox.Text;
            double parsedValue;
            int count;

			if (Double.TryParse(text, out parsedValue))
			{
				count = (int)parsedValue;

				if (count > 0)
				{
					textBox.Text = count.ToString();
					textBox.Tag = textBox.Text;
				}
				else
				{
					textBox.Text = (string)textBox.Tag;
				}
			}
			else
			{
				textBox.Text = (string)textBox.Tag;
			}

            // If the text restored from Tag is not a whole number, count ends up 0.
            Int32.TryParse(textBox.Text, out count);

			if (textBox == spaceCountTextBox)
			{
                gridEditor.Scheme.IndentSpaceCount = count;
            }

            if (textBox == tabCountTextBox)
            {
                gridEditor.Scheme.IndentTabCount = count;
            }

            return count;
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Builds the controls and wires their events. Checked and Tag start values are set before
		/// the handlers are attached, so no handler runs while gridEditor is still null. The Tags
		/// of the two count boxes are the fallbacks ParseCount first restores,
		/// monospaceOnlyCheckBox has no handler and is read only by PickFont, and the line-break
		/// items define the order LineBreakIndex refers to.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SchemaEditorForm));
			this.gridPreviewPanel = new Panel();
			this.columnNormalLabel = new Label();
			this.textRowLabel = new Label();
			this.colorDialog = new ColorDialog();
			this.textColorButton = new Button();
			this.selectedTextColorButton = new Button();
			this.backgroundRowLabel = new Label();
			this.backgroundColorButton = new Button();
			this.selectedBackgroundColorButton = new Button();
			this.headerRowLabel = new Label();
			this.headerColorButton = new Button();
			this.selectedHeaderColorButton = new Button();
			this.attributeRowLabel = new Label();
			this.attributeColorButton = new Button();
			this.selectedAttributeColorButton = new Button();
			this.gridLineRowLabel = new Label();
			this.gridLineColorButton = new Button();
			this.commentRowLabel = new Label();
			this.commentColorButton = new Button();
			this.selectedCommentColorButton = new Button();
			this.columnSelectedLabel = new Label();
			this.fontDialog = new FontDialog();
			this.attributeFontButton = new Button();
			this.textFontButton = new Button();
			this.attributeFontLabel = new Label();
			this.textFontLabel = new Label();
			this.elementFontLabel = new Label();
			this.elementFontButton = new Button();
			this.headerFontLabel = new Label();
			this.headerFontButton = new Button();
			this.commentFontLabel = new Label();
			this.commentFontButton = new Button();
			this.removeEmptyCheckBox = new CheckBox();
			this.shortEmptyNewCheckBox = new CheckBox();
			this.escapeQuotesCheckBox = new CheckBox();
			this.escapeApostrophesCheckBox = new CheckBox();
			this.escapeCarriageReturnCheckBox = new CheckBox();
			this.escapeLineFeedCheckBox = new CheckBox();
			this.saveButton = new Button();
			this.schemaComboBox = new ComboBox();
			this.newButton = new Button();
			this.deleteButton = new Button();
			this.renameButton = new Button();
			this.resetButton = new Button();
			this.editBackgroundColorButton = new Button();
			this.columnEditLabel = new Label();
			this.editorFontLabel = new Label();
			this.editorFontButton = new Button();
			this.editTextColorButton = new Button();
			this.escapeCustomCheckBox = new CheckBox();
			this.customEscapeTextBox = new TextBox();
			this.toolTip = new ToolTip(this.components);
			this.escapeCodesLabel = new Label();
			this.escapeSpecialCheckBox = new CheckBox();
			this.columnHighlightLabel = new Label();
			this.monospaceOnlyCheckBox = new CheckBox();
			this.jsonSignRowLabel = new Label();
			this.rowLineStandardCheckBox = new CheckBox();
			this.rowLineCompareCheckBox = new CheckBox();
			this.rowLineValidationCheckBox = new CheckBox();
			this.errorListFontButton = new Button();
			this.schemaTreeFontButton = new Button();
			this.errorListFontLabel = new Label();
			this.schemaTreeFontLabel = new Label();
			this.wrapTextCheckBox = new CheckBox();
			this.normalizeSpaceCheckBox = new CheckBox();
			this.columnEditSelectionLabel = new Label();
			this.expandButtonCheckBox = new CheckBox();
			this.horizontalScrollCheckBox = new CheckBox();
			this.verticalScrollCheckBox = new CheckBox();
			this.shortEmptyAllCheckBox = new CheckBox();
			this.highlightBackgroundColorButton = new Button();
			this.highlightTextColorButton = new Button();
			this.textPreviewPanel = new Panel();
			this.selectedJsonSignColorButton = new Button();
			this.jsonSignColorButton = new Button();
			this.validationErrorColorButton = new Button();
			this.validationErrorRowLabel = new Label();
			this.rowLineLabel = new Label();
			this.editSelectionTextColorButton = new Button();
			this.editSelectionBackgroundColorButton = new Button();
			this.fontsGroupBox = new GroupBox();
			this.outputGroupBox = new GroupBox();
			this.schemaGroupBox = new GroupBox();
			this.schemaHintLabel = new Label();
			this.displayGroupBox = new GroupBox();
			this.formattingGroupBox = new GroupBox();
			this.lineBreakLabel = new Label();
			this.lineBreakPanel = new Panel();
			this.lineBreakComboBox = new ComboBox();
			this.tabCountLabel = new Label();
			this.spaceCountLabel = new Label();
			this.tabCountTextBox = new TextBox();
			this.spaceCountTextBox = new TextBox();
			this.indentSpacesCheckBox = new CheckBox();
			this.indentTabsCheckBox = new CheckBox();
			this.colorTabControl = new TabControl();
			this.tableColorsTabPage = new TabPage();
			this.tableColorsFrame = new GroupBox();
			this.textColorsTabPage = new TabPage();
			this.compareAddedLabel = new Label();
			this.compareRemovedLabel = new Label();
			this.compareAddedColorButton = new Button();
			this.compareChangedLabel = new Label();
			this.compareRemovedColorButton = new Button();
			this.compareMarkerColorButton = new Button();
			this.compareLineLabel = new Label();
			this.compareChangedColorButton = new Button();
			this.compareMarkerLabel = new Label();
			this.compareLineColorButton = new Button();
			this.textColorsFrame = new GroupBox();
			this.fontsGroupBox.SuspendLayout();
			this.outputGroupBox.SuspendLayout();
			this.schemaGroupBox.SuspendLayout();
			this.displayGroupBox.SuspendLayout();
			this.formattingGroupBox.SuspendLayout();
			this.lineBreakPanel.SuspendLayout();
			this.colorTabControl.SuspendLayout();
			this.tableColorsTabPage.SuspendLayout();
			this.textColorsTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// gridPreviewPanel
			// 
			this.gridPreviewPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.gridPreviewPanel.BackColor = SystemColors.Control;
			this.gridPreviewPanel.Location = new Point(731, 10);
			this.gridPreviewPanel.Name = "gridPreviewPanel";
			this.gridPreviewPanel.Size = new Size(480, 297);
			this.gridPreviewPanel.TabIndex = 39;
			// 
			// columnNormalLabel
			// 
			this.columnNormalLabel.AutoSize = true;
			this.columnNormalLabel.Location = new Point(85, 9);
			this.columnNormalLabel.Name = "columnNormalLabel";
			this.columnNormalLabel.Size = new Size(36, 13);
			this.columnNormalLabel.TabIndex = 50;
			this.columnNormalLabel.Text = UiHelper.Decode(new byte[] { 113, 82, 64, 90, 80, 9 }, 51);
			// 
			// textRowLabel
			// 
			this.textRowLabel.AutoSize = true;
			this.textRowLabel.Location = new Point(10, 32);
			this.textRowLabel.Name = "textRowLabel";
			this.textRowLabel.Size = new Size(28, 13);
			this.textRowLabel.TabIndex = 54;
			this.textRowLabel.Text = UiHelper.Decode(new byte[] { 114, 67, 94, 82 }, 38);
			// 
			// colorDialog
			// 
			this.colorDialog.FullOpen = true;
			// 
			// textColorButton
			// 
			this.textColorButton.Location = new Point(94, 29);
			this.textColorButton.Name = "textColorButton";
			this.textColorButton.Size = new Size(19, 19);
			this.textColorButton.TabIndex = 0;
			this.textColorButton.UseVisualStyleBackColor = true;
			this.textColorButton.Click += new EventHandler(this.TextColorButton_Click);
			// 
			// selectedTextColorButton
			// 
			this.selectedTextColorButton.Location = new Point(144, 29);
			this.selectedTextColorButton.Name = "selectedTextColorButton";
			this.selectedTextColorButton.Size = new Size(19, 19);
			this.selectedTextColorButton.TabIndex = 1;
			this.selectedTextColorButton.UseVisualStyleBackColor = true;
			this.selectedTextColorButton.Click += new EventHandler(this.SelectedTextColorButton_Click);
			// 
			// backgroundRowLabel
			// 
			this.backgroundRowLabel.AutoSize = true;
			this.backgroundRowLabel.Location = new Point(10, 55);
			this.backgroundRowLabel.Name = "backgroundRowLabel";
			this.backgroundRowLabel.Size = new Size(65, 13);
			this.backgroundRowLabel.TabIndex = 55;
			this.backgroundRowLabel.Text = UiHelper.Decode(new byte[] { 35, 0, 2, 10, 6, 19, 14, 20, 15, 5 }, 97);
			// 
			// backgroundColorButton
			// 
			this.backgroundColorButton.Location = new Point(94, 52);
			this.backgroundColorButton.Name = "backgroundColorButton";
			this.backgroundColorButton.Size = new Size(19, 19);
			this.backgroundColorButton.TabIndex = 5;
			this.backgroundColorButton.UseVisualStyleBackColor = true;
			this.backgroundColorButton.Click += new EventHandler(this.BackgroundColorButton_Click);
			// 
			// selectedBackgroundColorButton
			// 
			this.selectedBackgroundColorButton.Location = new Point(144, 52);
			this.selectedBackgroundColorButton.Name = "selectedBackgroundColorButton";
			this.selectedBackgroundColorButton.Size = new Size(19, 19);
			this.selectedBackgroundColorButton.TabIndex = 6;
			this.selectedBackgroundColorButton.UseVisualStyleBackColor = true;
			this.selectedBackgroundColorButton.Click += new EventHandler(this.SelectedBackgroundColorButton_Click);
			// 
			// headerRowLabel
			// 
			this.headerRowLabel.AutoSize = true;
			this.headerRowLabel.Location = new Point(10, 78);
			this.headerRowLabel.Name = "headerRowLabel";
			this.headerRowLabel.Size = new Size(63, 13);
			this.headerRowLabel.TabIndex = 56;
			this.headerRowLabel.Text = UiHelper.Decode(new byte[] { 207, 250, 249, 247, 254, 187, 211, 254, 250, 255 }, 155);
			// 
			// headerColorButton
			// 
			this.headerColorButton.Location = new Point(94, 75);
			this.headerColorButton.Name = "headerColorButton";
			this.headerColorButton.Size = new Size(19, 19);
			this.headerColorButton.TabIndex = 10;
			this.headerColorButton.UseVisualStyleBackColor = true;
			this.headerColorButton.Click += new EventHandler(this.HeaderColorButton_Click);
			// 
			// selectedHeaderColorButton
			// 
			this.selectedHeaderColorButton.Location = new Point(144, 75);
			this.selectedHeaderColorButton.Name = "selectedHeaderColorButton";
			this.selectedHeaderColorButton.Size = new Size(19, 19);
			this.selectedHeaderColorButton.TabIndex = 11;
			this.selectedHeaderColorButton.UseVisualStyleBackColor = true;
			this.selectedHeaderColorButton.Click += new EventHandler(this.SelectedHeaderColorButton_Click);
			// 
			// attributeRowLabel
			// 
			this.attributeRowLabel.AutoSize = true;
			this.attributeRowLabel.Location = new Point(10, 101);
			this.attributeRowLabel.Name = "attributeRowLabel";
			this.attributeRowLabel.Size = new Size(51, 13);
			this.attributeRowLabel.TabIndex = 57;
			this.attributeRowLabel.Text = UiHelper.Decode(new byte[] { 79, 110, 33, 87, 96, 109, 116, 100 }, 1);
			// 
			// attributeColorButton
			// 
			this.attributeColorButton.Location = new Point(94, 98);
			this.attributeColorButton.Name = "attributeColorButton";
			this.attributeColorButton.Size = new Size(19, 19);
			this.attributeColorButton.TabIndex = 12;
			this.attributeColorButton.UseVisualStyleBackColor = true;
			this.attributeColorButton.Click += new EventHandler(this.AttributeColorButton_Click);
			// 
			// selectedAttributeColorButton
			// 
			this.selectedAttributeColorButton.Location = new Point(144, 98);
			this.selectedAttributeColorButton.Name = "selectedAttributeColorButton";
			this.selectedAttributeColorButton.Size = new Size(19, 19);
			this.selectedAttributeColorButton.TabIndex = 13;
			this.selectedAttributeColorButton.UseVisualStyleBackColor = true;
			this.selectedAttributeColorButton.Click += new EventHandler(this.SelectedAttributeColorButton_Click);
			// 
			// gridLineRowLabel
			// 
			this.gridLineRowLabel.AutoSize = true;
			this.gridLineRowLabel.Location = new Point(10, 147);
			this.gridLineRowLabel.Name = "gridLineRowLabel";
			this.gridLineRowLabel.Size = new Size(62, 13);
			this.gridLineRowLabel.TabIndex = 59;
			this.gridLineRowLabel.Text = UiHelper.Decode(new byte[] { 9, 40, 51, 103, 35, 34, 33, 46, 41, 34, 35 }, 71);
			// 
			// gridLineColorButton
			// 
			this.gridLineColorButton.Location = new Point(94, 144);
			this.gridLineColorButton.Name = "gridLineColorButton";
			this.gridLineColorButton.Size = new Size(19, 19);
			this.gridLineColorButton.TabIndex = 16;
			this.gridLineColorButton.UseVisualStyleBackColor = true;
			this.gridLineColorButton.Click += new EventHandler(this.GridLineColorButton_Click);
			// 
			// commentRowLabel
			// 
			this.commentRowLabel.AutoSize = true;
			this.commentRowLabel.Location = new Point(10, 124);
			this.commentRowLabel.Name = "commentRowLabel";
			this.commentRowLabel.Size = new Size(32, 13);
			this.commentRowLabel.TabIndex = 58;
			this.commentRowLabel.Text = UiHelper.Decode(new byte[] { 13, 40, 47, 36, 50 }, 65);
			// 
			// commentColorButton
			// 
			this.commentColorButton.Location = new Point(94, 121);
			this.commentColorButton.Name = "commentColorButton";
			this.commentColorButton.Size = new Size(19, 19);
			this.commentColorButton.TabIndex = 14;
			this.commentColorButton.UseVisualStyleBackColor = true;
			this.commentColorButton.Click += new EventHandler(this.CommentColorButton_Click);
			// 
			// selectedCommentColorButton
			// 
			this.selectedCommentColorButton.Location = new Point(144, 121);
			this.selectedCommentColorButton.Name = "selectedCommentColorButton";
			this.selectedCommentColorButton.Size = new Size(19, 19);
			this.selectedCommentColorButton.TabIndex = 15;
			this.selectedCommentColorButton.UseVisualStyleBackColor = true;
			this.selectedCommentColorButton.Click += new EventHandler(this.SelectedCommentColorButton_Click);
			// 
			// columnSelectedLabel
			// 
			this.columnSelectedLabel.AutoSize = true;
			this.columnSelectedLabel.Location = new Point(126, 9);
			this.columnSelectedLabel.Name = "columnSelectedLabel";
			this.columnSelectedLabel.Size = new Size(52, 13);
			this.columnSelectedLabel.TabIndex = 51;
			this.columnSelectedLabel.Text = UiHelper.Decode(new byte[] { 196, 242, 251, 242, 244, 227, 242, 243, 173 }, 151);
			// 
			// fontDialog
			// 
			this.fontDialog.AllowVerticalFonts = false;
			this.fontDialog.FontMustExist = true;
			// 
			// attributeFontButton
			// 
			this.attributeFontButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.attributeFontButton.Location = new Point(95, 78);
			this.attributeFontButton.Margin = new Padding(3, 0, 3, 0);
			this.attributeFontButton.Name = "attributeFontButton";
			this.attributeFontButton.Size = new Size(170, 21);
			this.attributeFontButton.TabIndex = 2;
			this.attributeFontButton.TextAlign = ContentAlignment.MiddleLeft;
			this.attributeFontButton.UseVisualStyleBackColor = true;
			this.attributeFontButton.Click += new EventHandler(this.AttributeFontButton_Click);
			// 
			// textFontButton
			// 
			this.textFontButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.textFontButton.Location = new Point(95, 32);
			this.textFontButton.Margin = new Padding(3, 0, 3, 0);
			this.textFontButton.Name = "textFontButton";
			this.textFontButton.Size = new Size(170, 21);
			this.textFontButton.TabIndex = 0;
			this.textFontButton.TextAlign = ContentAlignment.MiddleLeft;
			this.textFontButton.UseVisualStyleBackColor = true;
			this.textFontButton.Click += new EventHandler(this.TextFontButton_Click);
			// 
			// attributeFontLabel
			// 
			this.attributeFontLabel.AutoSize = true;
			this.attributeFontLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.attributeFontLabel.Location = new Point(6, 81);
			this.attributeFontLabel.Name = "attributeFontLabel";
			this.attributeFontLabel.Size = new Size(65, 13);
			this.attributeFontLabel.TabIndex = 45;
			this.attributeFontLabel.Text = UiHelper.Decode(new byte[] { 120, 77, 78, 64, 73, 12, 98, 77, 65, 73 }, 44);
			// 
			// textFontLabel
			// 
			this.textFontLabel.AutoSize = true;
			this.textFontLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.textFontLabel.Location = new Point(6, 35);
			this.textFontLabel.Name = "textFontLabel";
			this.textFontLabel.Size = new Size(28, 13);
			this.textFontLabel.TabIndex = 43;
			this.textFontLabel.Text = UiHelper.Decode(new byte[] { 201, 248, 229, 233 }, 157);
			// 
			// elementFontLabel
			// 
			this.elementFontLabel.AutoSize = true;
			this.elementFontLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.elementFontLabel.Location = new Point(6, 58);
			this.elementFontLabel.Name = "elementFontLabel";
			this.elementFontLabel.Size = new Size(45, 13);
			this.elementFontLabel.TabIndex = 44;
			this.elementFontLabel.Text = UiHelper.Decode(new byte[] { 3, 42, 35, 43, 35, 40, 50 }, 70);
			// 
			// elementFontButton
			// 
			this.elementFontButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.elementFontButton.Location = new Point(95, 55);
			this.elementFontButton.Margin = new Padding(3, 0, 3, 0);
			this.elementFontButton.Name = "elementFontButton";
			this.elementFontButton.Size = new Size(170, 21);
			this.elementFontButton.TabIndex = 1;
			this.elementFontButton.TextAlign = ContentAlignment.MiddleLeft;
			this.elementFontButton.UseVisualStyleBackColor = true;
			this.elementFontButton.Click += new EventHandler(this.ElementFontButton_Click);
			// 
			// headerFontLabel
			// 
			this.headerFontLabel.AutoSize = true;
			this.headerFontLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.headerFontLabel.Location = new Point(6, 104);
			this.headerFontLabel.Name = "headerFontLabel";
			this.headerFontLabel.Size = new Size(71, 13);
			this.headerFontLabel.TabIndex = 46;
			this.headerFontLabel.Text = UiHelper.Decode(new byte[] { 106, 70, 69, 92, 68, 71, 9, 97, 76, 72, 77 }, 41);
			// 
			// headerFontButton
			// 
			this.headerFontButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.headerFontButton.Location = new Point(95, 101);
			this.headerFontButton.Margin = new Padding(3, 0, 3, 0);
			this.headerFontButton.Name = "headerFontButton";
			this.headerFontButton.Size = new Size(170, 21);
			this.headerFontButton.TabIndex = 3;
			this.headerFontButton.TextAlign = ContentAlignment.MiddleLeft;
			this.headerFontButton.UseVisualStyleBackColor = true;
			this.headerFontButton.Click += new EventHandler(this.HeaderFontButton_Click);
			// 
			// commentFontLabel
			// 
			this.commentFontLabel.AutoSize = true;
			this.commentFontLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.commentFontLabel.Location = new Point(6, 127);
			this.commentFontLabel.Name = "commentFontLabel";
			this.commentFontLabel.Size = new Size(76, 13);
			this.commentFontLabel.TabIndex = 47;
			this.commentFontLabel.Text = UiHelper.Decode(new byte[] { 216, 237, 238, 224, 233, 172, 222, 227, 251, 172, 194, 227 }, 140);
			// 
			// commentFontButton
			// 
			this.commentFontButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.commentFontButton.Location = new Point(95, 124);
			this.commentFontButton.Margin = new Padding(3, 0, 3, 0);
			this.commentFontButton.Name = "commentFontButton";
			this.commentFontButton.Size = new Size(170, 21);
			this.commentFontButton.TabIndex = 4;
			this.commentFontButton.TextAlign = ContentAlignment.MiddleLeft;
			this.commentFontButton.UseVisualStyleBackColor = true;
			this.commentFontButton.Click += new EventHandler(this.CommentFontButton_Click);
			// 
			// removeEmptyCheckBox
			// 
			this.removeEmptyCheckBox.AutoSize = true;
			this.removeEmptyCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.removeEmptyCheckBox.Location = new Point(9, 22);
			this.removeEmptyCheckBox.Name = "removeEmptyCheckBox";
			this.removeEmptyCheckBox.Size = new Size(247, 17);
			this.removeEmptyCheckBox.TabIndex = 27;
			this.removeEmptyCheckBox.Text = UiHelper.Decode(new byte[] { 180, 159, 141, 150, 131, 218, 153, 136, 159, 155, 142, 159, 158, 218, 142, 155, 152, 150, 159, 218, 159, 150, 159, 151, 159, 148, 142, 137, 218, 153, 149, 148, 142, 155, 147, 148, 218, 148, 149, 215, 140, 155, 150, 143, 159 }, 250);
			this.toolTip.SetToolTip(this.removeEmptyCheckBox, resources.GetString("lIllIlIIIlII.ToolTip"));
			this.removeEmptyCheckBox.UseVisualStyleBackColor = true;
			this.removeEmptyCheckBox.CheckedChanged += new EventHandler(this.RemoveEmptyCheckBox_CheckedChanged);
			// 
			// shortEmptyNewCheckBox
			// 
			this.shortEmptyNewCheckBox.AutoSize = true;
			this.shortEmptyNewCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.shortEmptyNewCheckBox.Location = new Point(9, 42);
			this.shortEmptyNewCheckBox.Name = "shortEmptyNewCheckBox";
			this.shortEmptyNewCheckBox.Size = new Size(260, 17);
			this.shortEmptyNewCheckBox.TabIndex = 28;
			this.shortEmptyNewCheckBox.Text = UiHelper.Decode(new byte[] { 135, 161, 183, 242, 190, 189, 188, 181, 242, 180, 189, 160, 191, 179, 166, 242, 180, 189, 160, 242, 188, 183, 165, 190, 171, 242, 177, 160, 183, 179, 166, 183, 182, 242, 183, 191, 162, 166, 171, 242, 183, 190, 183, 191, 183, 188, 166, 161 }, 210);
			this.toolTip.SetToolTip(this.shortEmptyNewCheckBox, "Long format: <Tag></Tag>\r\nShort format: <Tag/>");
			this.shortEmptyNewCheckBox.UseVisualStyleBackColor = true;
			this.shortEmptyNewCheckBox.CheckedChanged += new EventHandler(this.ShortEmptyNewCheckBox_CheckedChanged);
			// 
			// escapeQuotesCheckBox
			// 
			this.escapeQuotesCheckBox.AutoSize = true;
			this.escapeQuotesCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.escapeQuotesCheckBox.Location = new Point(22, 102);
			this.escapeQuotesCheckBox.Name = "escapeQuotesCheckBox";
			this.escapeQuotesCheckBox.Size = new Size(204, 17);
			this.escapeQuotesCheckBox.TabIndex = 31;
			this.escapeQuotesCheckBox.Text = UiHelper.Decode(new byte[] { 131, 180, 161, 189, 176, 178, 180, 241, 160, 164, 190, 165, 176, 165, 184, 190, 191, 241, 188, 176, 163, 186, 241, 249, 241, 164, 162, 180, 241, 247, 247, 160, 164, 190, 165, 234, 241, 248 }, 209);
			this.escapeQuotesCheckBox.UseVisualStyleBackColor = true;
			this.escapeQuotesCheckBox.CheckedChanged += new EventHandler(this.EscapeQuotesCheckBox_CheckedChanged);
			// 
			// escapeApostrophesCheckBox
			// 
			this.escapeApostrophesCheckBox.AutoSize = true;
			this.escapeApostrophesCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.escapeApostrophesCheckBox.Location = new Point(22, 122);
			this.escapeApostrophesCheckBox.Name = "escapeApostrophesCheckBox";
			this.escapeApostrophesCheckBox.Size = new Size(189, 17);
			this.escapeApostrophesCheckBox.TabIndex = 32;
			this.escapeApostrophesCheckBox.Text = UiHelper.Decode(new byte[] { 35, 20, 1, 29, 16, 18, 20, 81, 16, 1, 30, 2, 5, 3, 30, 1, 25, 20, 81, 89, 81, 4, 2, 20, 81, 87, 87, 16, 1, 30, 2, 74, 81, 88 }, 113);
			this.escapeApostrophesCheckBox.UseVisualStyleBackColor = true;
			this.escapeApostrophesCheckBox.CheckedChanged += new EventHandler(this.EscapeApostrophesCheckBox_CheckedChanged);
			// 
			// escapeCarriageReturnCheckBox
			// 
			this.escapeCarriageReturnCheckBox.AutoSize = true;
			this.escapeCarriageReturnCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.escapeCarriageReturnCheckBox.Location = new Point(22, 142);
			this.escapeCarriageReturnCheckBox.Name = "escapeCarriageReturnCheckBox";
			this.escapeCarriageReturnCheckBox.Size = new Size(201, 17);
			this.escapeCarriageReturnCheckBox.TabIndex = 33;
			this.escapeCarriageReturnCheckBox.Text = UiHelper.Decode(new byte[] { 209, 230, 243, 239, 226, 224, 230, 163, 224, 226, 241, 241, 234, 226, 228, 230, 163, 241, 230, 247, 246, 241, 237, 163, 171, 163, 246, 240, 230, 163, 165, 165, 160, 251, 199, 184, 163, 170 }, 131);
			this.escapeCarriageReturnCheckBox.UseVisualStyleBackColor = true;
			this.escapeCarriageReturnCheckBox.CheckedChanged += new EventHandler(this.EscapeCarriageReturnCheckBox_CheckedChanged);
			// 
			// escapeLineFeedCheckBox
			// 
			this.escapeLineFeedCheckBox.AutoSize = true;
			this.escapeLineFeedCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.escapeLineFeedCheckBox.Location = new Point(22, 162);
			this.escapeLineFeedCheckBox.Name = "escapeLineFeedCheckBox";
			this.escapeLineFeedCheckBox.Size = new Size(172, 17);
			this.escapeLineFeedCheckBox.TabIndex = 34;
			this.escapeLineFeedCheckBox.Text = UiHelper.Decode(new byte[] { 22, 33, 52, 40, 37, 39, 33, 100, 40, 45, 42, 33, 100, 34, 33, 33, 32, 100, 108, 100, 49, 55, 33, 100, 98, 98, 103, 60, 5, 127, 100, 109 }, 68);
			this.escapeLineFeedCheckBox.UseVisualStyleBackColor = true;
			this.escapeLineFeedCheckBox.CheckedChanged += new EventHandler(this.EscapeLineFeedCheckBox_CheckedChanged);
			// 
			// saveButton
			// 
			this.saveButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.saveButton.Location = new Point(610, 20);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new Size(80, 25);
			this.saveButton.TabIndex = 5;
			this.saveButton.Text = UiHelper.Decode(new byte[] { 170, 152, 143, 156, 217, 152, 149, 149 }, 249);
			this.toolTip.SetToolTip(this.saveButton, "Save changes for all schemas");
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new EventHandler(this.SaveButton_Click);
			// 
			// schemaComboBox
			// 
			this.schemaComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.schemaComboBox.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.schemaComboBox.FormattingEnabled = true;
			this.schemaComboBox.Location = new Point(15, 21);
			this.schemaComboBox.Name = "schemaComboBox";
			this.schemaComboBox.Size = new Size(220, 23);
			this.schemaComboBox.TabIndex = 0;
			this.schemaComboBox.SelectedIndexChanged += new EventHandler(this.SchemaComboBox_SelectedIndexChanged);
			// 
			// newButton
			// 
			this.newButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.newButton.Location = new Point(250, 20);
			this.newButton.Name = "newButton";
			this.newButton.Size = new Size(80, 25);
			this.newButton.TabIndex = 1;
			this.newButton.Text = UiHelper.Decode(new byte[] { 238, 197, 215 }, 160);
			this.toolTip.SetToolTip(this.newButton, "Create a new schema");
			this.newButton.UseVisualStyleBackColor = true;
			this.newButton.Click += new EventHandler(this.NewButton_Click);
			// 
			// deleteButton
			// 
			this.deleteButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.deleteButton.Location = new Point(430, 20);
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.Size = new Size(80, 25);
			this.deleteButton.TabIndex = 3;
			this.deleteButton.Text = UiHelper.Decode(new byte[] { 81, 112, 121, 112, 97, 112 }, 21);
			this.toolTip.SetToolTip(this.deleteButton, "Delete current schema (default schema can't be deleted)");
			this.deleteButton.UseVisualStyleBackColor = true;
			this.deleteButton.Click += new EventHandler(this.DeleteButton_Click);
			// 
			// renameButton
			// 
			this.renameButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.renameButton.Location = new Point(520, 20);
			this.renameButton.Name = "renameButton";
			this.renameButton.Size = new Size(80, 25);
			this.renameButton.TabIndex = 4;
			this.renameButton.Text = UiHelper.Decode(new byte[] { 117, 66, 73, 70, 74, 66 }, 39);
			this.toolTip.SetToolTip(this.renameButton, "Rename current schema");
			this.renameButton.UseVisualStyleBackColor = true;
			this.renameButton.Click += new EventHandler(this.RenameButton_Click);
			// 
			// resetButton
			// 
			this.resetButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.resetButton.Location = new Point(340, 20);
			this.resetButton.Name = "resetButton";
			this.resetButton.Size = new Size(80, 25);
			this.resetButton.TabIndex = 2;
			this.resetButton.Text = UiHelper.Decode(new byte[] { 86, 97, 119, 97, 112 }, 4);
			this.toolTip.SetToolTip(this.resetButton, "Reset all settings of current schema to default values");
			this.resetButton.UseVisualStyleBackColor = true;
			this.resetButton.Click += new EventHandler(this.ResetButton_Click);
			// 
			// editBackgroundColorButton
			// 
			this.editBackgroundColorButton.Location = new Point(194, 52);
			this.editBackgroundColorButton.Name = "editBackgroundColorButton";
			this.editBackgroundColorButton.Size = new Size(19, 19);
			this.editBackgroundColorButton.TabIndex = 7;
			this.editBackgroundColorButton.UseVisualStyleBackColor = true;
			this.editBackgroundColorButton.Click += new EventHandler(this.EditBackgroundColorButton_Click);
			// 
			// columnEditLabel
			// 
			this.columnEditLabel.AutoSize = true;
			this.columnEditLabel.Location = new Point(180, 9);
			this.columnEditLabel.Name = "columnEditLabel";
			this.columnEditLabel.Size = new Size(48, 13);
			this.columnEditLabel.TabIndex = 52;
			this.columnEditLabel.Text = UiHelper.Decode(new byte[] { 125, 92, 81, 76, 24, 123, 93, 84, 84, 2 }, 56);
			this.toolTip.SetToolTip(this.columnEditLabel, "Cell color for editing");
			// 
			// editorFontLabel
			// 
			this.editorFontLabel.AutoSize = true;
			this.editorFontLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.editorFontLabel.Location = new Point(6, 150);
			this.editorFontLabel.Name = "editorFontLabel";
			this.editorFontLabel.Size = new Size(58, 13);
			this.editorFontLabel.TabIndex = 48;
			this.editorFontLabel.Text = UiHelper.Decode(new byte[] { 3, 50, 47, 35, 119, 18, 51, 62, 35, 56, 37 }, 87);
			// 
			// editorFontButton
			// 
			this.editorFontButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.editorFontButton.Location = new Point(95, 147);
			this.editorFontButton.Margin = new Padding(3, 0, 3, 0);
			this.editorFontButton.Name = "editorFontButton";
			this.editorFontButton.Size = new Size(170, 21);
			this.editorFontButton.TabIndex = 5;
			this.editorFontButton.TextAlign = ContentAlignment.MiddleLeft;
			this.editorFontButton.UseVisualStyleBackColor = true;
			this.editorFontButton.Click += new EventHandler(this.EditorFontButton_Click);
			// 
			// editTextColorButton
			// 
			this.editTextColorButton.Location = new Point(194, 29);
			this.editTextColorButton.Name = "editTextColorButton";
			this.editTextColorButton.Size = new Size(19, 19);
			this.editTextColorButton.TabIndex = 2;
			this.editTextColorButton.UseVisualStyleBackColor = true;
			this.editTextColorButton.Click += new EventHandler(this.EditTextColorButton_Click);
			// 
			// escapeCustomCheckBox
			// 
			this.escapeCustomCheckBox.AutoSize = true;
			this.escapeCustomCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.escapeCustomCheckBox.Location = new Point(22, 182);
			this.escapeCustomCheckBox.Name = "escapeCustomCheckBox";
			this.escapeCustomCheckBox.Size = new Size(155, 17);
			this.escapeCustomCheckBox.TabIndex = 35;
			this.escapeCustomCheckBox.Text = UiHelper.Decode(new byte[] { 58, 13, 24, 4, 9, 11, 13, 72, 7, 28, 0, 13, 26, 72, 11, 0, 9, 26, 9, 11, 28, 13, 26, 64, 27, 65, 82 }, 104);
			this.toolTip.SetToolTip(this.escapeCustomCheckBox, resources.GetString("llIIlllIllIl.ToolTip"));
			this.escapeCustomCheckBox.UseVisualStyleBackColor = true;
			this.escapeCustomCheckBox.CheckedChanged += new EventHandler(this.EscapeCustomCheckBox_CheckedChanged);
			// 
			// customEscapeTextBox
			// 
			this.customEscapeTextBox.Location = new Point(193, 179);
			this.customEscapeTextBox.Name = "customEscapeTextBox";
			this.customEscapeTextBox.Size = new Size(115, 20);
			this.customEscapeTextBox.TabIndex = 36;
			this.toolTip.SetToolTip(this.customEscapeTextBox, resources.GetString("lIIIIllllIII.ToolTip"));
			this.customEscapeTextBox.TextChanged += new EventHandler(this.CustomEscapeTextBox_TextChanged);
			this.customEscapeTextBox.KeyDown += new KeyEventHandler(this.CustomEscapeTextBox_KeyDown);
			this.customEscapeTextBox.Leave += new EventHandler(this.CustomEscapeTextBox_Leave);
			// 
			// toolTip
			// 
			this.toolTip.AutoPopDelay = 10000;
			this.toolTip.InitialDelay = 500;
			this.toolTip.ReshowDelay = 100;
			// 
			// escapeCodesLabel
			// 
			this.escapeCodesLabel.Location = new Point(317, 734);
			this.escapeCodesLabel.Name = "escapeCodesLabel";
			this.escapeCodesLabel.Size = new Size(108, 13);
			this.escapeCodesLabel.TabIndex = 37;
			this.toolTip.SetToolTip(this.escapeCodesLabel, "Recognised values");
			// 
			// escapeSpecialCheckBox
			// 
			this.escapeSpecialCheckBox.AutoSize = true;
			this.escapeSpecialCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.escapeSpecialCheckBox.Location = new Point(9, 82);
			this.escapeSpecialCheckBox.Name = "escapeSpecialCheckBox";
			this.escapeSpecialCheckBox.Size = new Size(386, 17);
			this.escapeSpecialCheckBox.TabIndex = 30;
			this.escapeSpecialCheckBox.Text = UiHelper.Decode(new byte[] { 96, 65, 80, 65, 71, 80, 4, 65, 92, 71, 72, 81, 87, 77, 82, 65, 4, 81, 87, 77, 74, 67, 4, 75, 66, 4, 71, 76, 69, 86, 69, 71, 80, 65, 86, 4, 86, 65, 66, 65, 86, 65, 74, 71, 65, 87, 4, 12, 77, 74, 71, 72, 81, 64, 77, 74, 67, 4, 2, 2, 69, 84, 75, 87, 31, 4, 69, 74, 64, 4, 2, 2, 85, 81, 75, 80, 31, 13 }, 36);
			this.toolTip.SetToolTip(this.escapeSpecialCheckBox, resources.GetString("lllIIIIIllII.ToolTip"));
			this.escapeSpecialCheckBox.UseVisualStyleBackColor = true;
			this.escapeSpecialCheckBox.CheckedChanged += new EventHandler(this.EscapeSpecialCheckBox_CheckedChanged);
			// 
			// columnHighlightLabel
			// 
			this.columnHighlightLabel.AutoSize = true;
			this.columnHighlightLabel.Location = new Point(282, 9);
			this.columnHighlightLabel.Name = "columnHighlightLabel";
			this.columnHighlightLabel.Size = new Size(41, 13);
			this.columnHighlightLabel.TabIndex = 53;
			this.columnHighlightLabel.Text = UiHelper.Decode(new byte[] { 18, 48, 59, 54, 57, 38, 101 }, 95);
			this.toolTip.SetToolTip(this.columnHighlightLabel, "Highlighted cell for Find and Modify");
			// 
			// monospaceOnlyCheckBox
			// 
			this.monospaceOnlyCheckBox.AutoSize = true;
			this.monospaceOnlyCheckBox.Checked = true;
			this.monospaceOnlyCheckBox.CheckState = CheckState.Checked;
			this.monospaceOnlyCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.monospaceOnlyCheckBox.Location = new Point(270, 150);
			this.monospaceOnlyCheckBox.Name = "monospaceOnlyCheckBox";
			this.monospaceOnlyCheckBox.Size = new Size(79, 17);
			this.monospaceOnlyCheckBox.TabIndex = 6;
			this.monospaceOnlyCheckBox.Text = UiHelper.Decode(new byte[] { 98, 77, 92, 65, 64, 9, 83, 77, 64, 80, 76 }, 36);
			this.toolTip.SetToolTip(this.monospaceOnlyCheckBox, "If checked: show only monospace fonts in the list\r\nNote: Text editor is optimized for monospace fonts");
			this.monospaceOnlyCheckBox.UseVisualStyleBackColor = true;
			// 
			// jsonSignRowLabel
			// 
			this.jsonSignRowLabel.AutoSize = true;
			this.jsonSignRowLabel.Location = new Point(10, 170);
			this.jsonSignRowLabel.Name = "jsonSignRowLabel";
			this.jsonSignRowLabel.Size = new Size(67, 13);
			this.jsonSignRowLabel.TabIndex = 64;
			this.jsonSignRowLabel.Text = UiHelper.Decode(new byte[] { 37, 28, 0, 1, 79, 1, 26, 2, 13, 10, 29 }, 111);
			this.toolTip.SetToolTip(this.jsonSignRowLabel, "Color for a sign in front of json numbers and constants\r\nSuch values are stored without quotation marks");
			// 
			// rowLineStandardCheckBox
			// 
			this.rowLineStandardCheckBox.AutoSize = true;
			this.rowLineStandardCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.rowLineStandardCheckBox.Location = new Point(197, 26);
			this.rowLineStandardCheckBox.Name = "rowLineStandardCheckBox";
			this.rowLineStandardCheckBox.Size = new Size(69, 17);
			this.rowLineStandardCheckBox.TabIndex = 68;
			this.rowLineStandardCheckBox.Text = UiHelper.Decode(new byte[] { 38, 1, 20, 27, 17, 20, 7, 17 }, 117);
			this.toolTip.SetToolTip(this.rowLineStandardCheckBox, "In standard mode show horizontal line in a table according the selected cell");
			this.rowLineStandardCheckBox.UseVisualStyleBackColor = true;
			this.rowLineStandardCheckBox.CheckedChanged += new EventHandler(this.RowLineCheckBox_CheckedChanged);
			// 
			// rowLineCompareCheckBox
			// 
			this.rowLineCompareCheckBox.AutoSize = true;
			this.rowLineCompareCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.rowLineCompareCheckBox.Location = new Point(266, 26);
			this.rowLineCompareCheckBox.Name = "rowLineCompareCheckBox";
			this.rowLineCompareCheckBox.Size = new Size(68, 17);
			this.rowLineCompareCheckBox.TabIndex = 69;
			this.rowLineCompareCheckBox.Text = UiHelper.Decode(new byte[] { 147, 191, 189, 160, 177, 162, 181 }, 208);
			this.toolTip.SetToolTip(this.rowLineCompareCheckBox, "In compare mode show horizontal line in a table according the selected cell");
			this.rowLineCompareCheckBox.UseVisualStyleBackColor = true;
			this.rowLineCompareCheckBox.CheckedChanged += new EventHandler(this.RowLineCheckBox_CheckedChanged);
			// 
			// rowLineValidationCheckBox
			// 
			this.rowLineValidationCheckBox.AutoSize = true;
			this.rowLineValidationCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.rowLineValidationCheckBox.Location = new Point(334, 26);
			this.rowLineValidationCheckBox.Name = "rowLineValidationCheckBox";
			this.rowLineValidationCheckBox.Size = new Size(72, 17);
			this.rowLineValidationCheckBox.TabIndex = 70;
			this.rowLineValidationCheckBox.Text = UiHelper.Decode(new byte[] { 60, 11, 6, 3, 14, 11, 30, 3, 5, 4 }, 106);
			this.toolTip.SetToolTip(this.rowLineValidationCheckBox, "In validation mode show horizontal line in a table according the selected cell");
			this.rowLineValidationCheckBox.UseVisualStyleBackColor = true;
			this.rowLineValidationCheckBox.CheckedChanged += new EventHandler(this.RowLineCheckBox_CheckedChanged);
			// 
			// errorListFontButton
			// 
			this.errorListFontButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.errorListFontButton.Location = new Point(95, 193);
			this.errorListFontButton.Margin = new Padding(3, 0, 3, 0);
			this.errorListFontButton.Name = "errorListFontButton";
			this.errorListFontButton.Size = new Size(170, 21);
			this.errorListFontButton.TabIndex = 8;
			this.errorListFontButton.TextAlign = ContentAlignment.MiddleLeft;
			this.toolTip.SetToolTip(this.errorListFontButton, "Error list in validation mode");
			this.errorListFontButton.UseVisualStyleBackColor = true;
			this.errorListFontButton.Click += new EventHandler(this.ErrorListFontButton_Click);
			// 
			// schemaTreeFontButton
			// 
			this.schemaTreeFontButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.schemaTreeFontButton.Location = new Point(95, 170);
			this.schemaTreeFontButton.Margin = new Padding(3, 0, 3, 0);
			this.schemaTreeFontButton.Name = "schemaTreeFontButton";
			this.schemaTreeFontButton.Size = new Size(170, 21);
			this.schemaTreeFontButton.TabIndex = 7;
			this.schemaTreeFontButton.TextAlign = ContentAlignment.MiddleLeft;
			this.toolTip.SetToolTip(this.schemaTreeFontButton, "Schema tree view in validation mode\r\n(italic style is reserved and will be ignored if used)");
			this.schemaTreeFontButton.UseVisualStyleBackColor = true;
			this.schemaTreeFontButton.Click += new EventHandler(this.SchemaTreeFontButton_Click);
			// 
			// errorListFontLabel
			// 
			this.errorListFontLabel.AutoSize = true;
			this.errorListFontLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.errorListFontLabel.Location = new Point(6, 196);
			this.errorListFontLabel.Name = "errorListFontLabel";
			this.errorListFontLabel.Size = new Size(48, 13);
			this.errorListFontLabel.TabIndex = 74;
			this.errorListFontLabel.Text = UiHelper.Decode(new byte[] { 209, 230, 230, 251, 230, 180, 216, 253, 231, 224 }, 148);
			this.toolTip.SetToolTip(this.errorListFontLabel, "Error list in validation mode");
			// 
			// schemaTreeFontLabel
			// 
			this.schemaTreeFontLabel.AutoSize = true;
			this.schemaTreeFontLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.schemaTreeFontLabel.Location = new Point(6, 173);
			this.schemaTreeFontLabel.Name = "schemaTreeFontLabel";
			this.schemaTreeFontLabel.Size = new Size(55, 13);
			this.schemaTreeFontLabel.TabIndex = 73;
			this.schemaTreeFontLabel.Text = UiHelper.Decode(new byte[] { 150, 176, 167, 167, 226, 148, 171, 167, 181 }, 194);
			this.toolTip.SetToolTip(this.schemaTreeFontLabel, "Schema tree view in validation mode");
			// 
			// wrapTextCheckBox
			// 
			this.wrapTextCheckBox.AutoSize = true;
			this.wrapTextCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.wrapTextCheckBox.Location = new Point(9, 49);
			this.wrapTextCheckBox.Name = "wrapTextCheckBox";
			this.wrapTextCheckBox.Size = new Size(113, 17);
			this.wrapTextCheckBox.TabIndex = 75;
			this.wrapTextCheckBox.Text = UiHelper.Decode(new byte[] { 245, 205, 208, 198, 130, 213, 208, 195, 210, 130, 203, 204, 130, 193, 199, 206, 206, 209 }, 162);
			this.toolTip.SetToolTip(this.wrapTextCheckBox, "If checked: text in the cell is wrapped and displayed in multiple rows\r\n\r\nIf not checked: overlapping text is displayed in one line with an ellipsis character");
			this.wrapTextCheckBox.UseVisualStyleBackColor = true;
			this.wrapTextCheckBox.CheckedChanged += new EventHandler(this.WrapTextCheckBox_CheckedChanged);
			// 
			// normalizeSpaceCheckBox
			// 
			this.normalizeSpaceCheckBox.AutoSize = true;
			this.normalizeSpaceCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.normalizeSpaceCheckBox.Location = new Point(6, 26);
			this.normalizeSpaceCheckBox.Name = "normalizeSpaceCheckBox";
			this.normalizeSpaceCheckBox.Size = new Size(240, 17);
			this.normalizeSpaceCheckBox.TabIndex = 90;
			this.normalizeSpaceCheckBox.Text = UiHelper.Decode(new byte[] { 213, 244, 233, 246, 250, 247, 242, 225, 254, 187, 232, 235, 250, 248, 254, 232, 187, 250, 238, 239, 244, 246, 250, 239, 242, 248, 250, 247, 247, 226, 187, 249, 254, 253, 244, 233, 254, 187, 232, 250, 237, 242, 245, 252 }, 155);
			this.toolTip.SetToolTip(this.normalizeSpaceCheckBox, "If checked: when file is saved from table mode, the space normalization is applied\r\nIn text mode it has no effect");
			this.normalizeSpaceCheckBox.UseVisualStyleBackColor = true;
			this.normalizeSpaceCheckBox.CheckedChanged += new EventHandler(this.NormalizeSpaceCheckBox_CheckedChanged);
			// 
			// columnEditSelectionLabel
			// 
			this.columnEditSelectionLabel.AutoSize = true;
			this.columnEditSelectionLabel.Location = new Point(229, 9);
			this.columnEditSelectionLabel.Name = "columnEditSelectionLabel";
			this.columnEditSelectionLabel.Size = new Size(52, 13);
			this.columnEditSelectionLabel.TabIndex = 52;
			this.columnEditSelectionLabel.Text = UiHelper.Decode(new byte[] { 230, 208, 217, 208, 214, 193, 208, 209, 143 }, 181);
			this.toolTip.SetToolTip(this.columnEditSelectionLabel, "Edit cell selection");
			// 
			// expandButtonCheckBox
			// 
			this.expandButtonCheckBox.AutoSize = true;
			this.expandButtonCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.expandButtonCheckBox.Location = new Point(197, 49);
			this.expandButtonCheckBox.Name = "expandButtonCheckBox";
			this.expandButtonCheckBox.Size = new Size(171, 17);
			this.expandButtonCheckBox.TabIndex = 76;
			this.expandButtonCheckBox.Text = UiHelper.Decode(new byte[] { 69, 125, 100, 124, 97, 37, 100, 97, 102, 109, 40, 124, 109, 112, 124, 40, 107, 105, 102, 40, 106, 109, 40, 107, 103, 100, 100, 105, 120, 123, 109, 108 }, 8);
			this.toolTip.SetToolTip(this.expandButtonCheckBox, "If checked: text in the cell which has more than 1 line has expand/collapse button");
			this.expandButtonCheckBox.UseVisualStyleBackColor = true;
			this.expandButtonCheckBox.CheckedChanged += new EventHandler(this.ExpandButtonCheckBox_CheckedChanged);
			// 
			// horizontalScrollCheckBox
			// 
			this.horizontalScrollCheckBox.AutoSize = true;
			this.horizontalScrollCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.horizontalScrollCheckBox.Location = new Point(9, 72);
			this.horizontalScrollCheckBox.Name = "horizontalScrollCheckBox";
			this.horizontalScrollCheckBox.Size = new Size(164, 17);
			this.horizontalScrollCheckBox.TabIndex = 75;
			this.horizontalScrollCheckBox.Text = UiHelper.Decode(new byte[] { 94, 121, 100, 127, 108, 121, 120, 98, 119, 122, 54, 101, 117, 100, 121, 122, 122, 116, 119, 100, 54, 112, 121, 100, 54, 115, 114, 127, 98, 127, 120, 113 }, 22);
			this.toolTip.SetToolTip(this.horizontalScrollCheckBox, "If checked: show horizontal scrollbar for edit box if text is too wide");
			this.horizontalScrollCheckBox.UseVisualStyleBackColor = true;
			this.horizontalScrollCheckBox.CheckedChanged += new EventHandler(this.HorizontalScrollCheckBox_CheckedChanged);
			// 
			// verticalScrollCheckBox
			// 
			this.verticalScrollCheckBox.AutoSize = true;
			this.verticalScrollCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.verticalScrollCheckBox.Location = new Point(197, 72);
			this.verticalScrollCheckBox.Name = "verticalScrollCheckBox";
			this.verticalScrollCheckBox.Size = new Size(152, 17);
			this.verticalScrollCheckBox.TabIndex = 75;
			this.verticalScrollCheckBox.Text = UiHelper.Decode(new byte[] { 249, 202, 221, 219, 198, 204, 206, 195, 143, 220, 204, 221, 192, 195, 195, 205, 206, 221, 143, 201, 192, 221, 143, 202, 203, 198, 219, 198, 193, 200 }, 175);
			this.toolTip.SetToolTip(this.verticalScrollCheckBox, "If checked: show vertical scrollbar for edit box if text is too height");
			this.verticalScrollCheckBox.UseVisualStyleBackColor = true;
			this.verticalScrollCheckBox.CheckedChanged += new EventHandler(this.VerticalScrollCheckBox_CheckedChanged);
			// 
			// shortEmptyAllCheckBox
			// 
			this.shortEmptyAllCheckBox.AutoSize = true;
			this.shortEmptyAllCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.shortEmptyAllCheckBox.Location = new Point(22, 61);
			this.shortEmptyAllCheckBox.Name = "shortEmptyAllCheckBox";
			this.shortEmptyAllCheckBox.Size = new Size(204, 17);
			this.shortEmptyAllCheckBox.TabIndex = 29;
			this.shortEmptyAllCheckBox.Text = UiHelper.Decode(new byte[] { 77, 107, 125, 56, 116, 119, 118, 127, 56, 126, 119, 106, 117, 121, 108, 56, 126, 119, 106, 56, 121, 116, 116, 56, 125, 117, 104, 108, 97, 56, 125, 116, 125, 117, 125, 118, 108, 107 }, 24);
			this.shortEmptyAllCheckBox.UseVisualStyleBackColor = true;
			this.shortEmptyAllCheckBox.CheckedChanged += new EventHandler(this.ShortEmptyAllCheckBox_CheckedChanged);
			// 
			// highlightBackgroundColorButton
			// 
			this.highlightBackgroundColorButton.Location = new Point(294, 52);
			this.highlightBackgroundColorButton.Name = "highlightBackgroundColorButton";
			this.highlightBackgroundColorButton.Size = new Size(19, 19);
			this.highlightBackgroundColorButton.TabIndex = 9;
			this.highlightBackgroundColorButton.UseVisualStyleBackColor = true;
			this.highlightBackgroundColorButton.Click += new EventHandler(this.HighlightBackgroundColorButton_Click);
			// 
			// highlightTextColorButton
			// 
			this.highlightTextColorButton.Location = new Point(294, 29);
			this.highlightTextColorButton.Name = "highlightTextColorButton";
			this.highlightTextColorButton.Size = new Size(19, 19);
			this.highlightTextColorButton.TabIndex = 4;
			this.highlightTextColorButton.UseVisualStyleBackColor = true;
			this.highlightTextColorButton.Click += new EventHandler(this.HighlightTextColorButton_Click);
			// 
			// textPreviewPanel
			// 
			this.textPreviewPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.textPreviewPanel.BackColor = SystemColors.Control;
			this.textPreviewPanel.Location = new Point(731, 317);
			this.textPreviewPanel.Name = "textPreviewPanel";
			this.textPreviewPanel.Size = new Size(480, 667);
			this.textPreviewPanel.TabIndex = 40;
			// 
			// selectedJsonSignColorButton
			// 
			this.selectedJsonSignColorButton.Location = new Point(144, 167);
			this.selectedJsonSignColorButton.Name = "selectedJsonSignColorButton";
			this.selectedJsonSignColorButton.Size = new Size(19, 19);
			this.selectedJsonSignColorButton.TabIndex = 18;
			this.selectedJsonSignColorButton.UseVisualStyleBackColor = true;
			this.selectedJsonSignColorButton.Click += new EventHandler(this.SelectedJsonSignColorButton_Click);
			// 
			// jsonSignColorButton
			// 
			this.jsonSignColorButton.Location = new Point(94, 167);
			this.jsonSignColorButton.Name = "jsonSignColorButton";
			this.jsonSignColorButton.Size = new Size(19, 19);
			this.jsonSignColorButton.TabIndex = 17;
			this.jsonSignColorButton.UseVisualStyleBackColor = true;
			this.jsonSignColorButton.Click += new EventHandler(this.JsonSignColorButton_Click);
			// 
			// validationErrorColorButton
			// 
			this.validationErrorColorButton.Location = new Point(94, 190);
			this.validationErrorColorButton.Name = "validationErrorColorButton";
			this.validationErrorColorButton.Size = new Size(19, 19);
			this.validationErrorColorButton.TabIndex = 19;
			this.validationErrorColorButton.UseVisualStyleBackColor = true;
			this.validationErrorColorButton.Click += new EventHandler(this.ValidationErrorColorButton_Click);
			// 
			// validationErrorRowLabel
			// 
			this.validationErrorRowLabel.AutoSize = true;
			this.validationErrorRowLabel.Location = new Point(10, 193);
			this.validationErrorRowLabel.Name = "validationErrorRowLabel";
			this.validationErrorRowLabel.Size = new Size(77, 13);
			this.validationErrorRowLabel.TabIndex = 66;
			this.validationErrorRowLabel.Text = UiHelper.Decode(new byte[] { 142, 185, 180, 177, 188, 185, 172, 177, 183, 182, 248, 189, 170, 170, 183, 170 }, 216);
			// 
			// rowLineLabel
			// 
			this.rowLineLabel.AutoSize = true;
			this.rowLineLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.rowLineLabel.Location = new Point(6, 26);
			this.rowLineLabel.Name = "rowLineLabel";
			this.rowLineLabel.Size = new Size(148, 13);
			this.rowLineLabel.TabIndex = 67;
			this.rowLineLabel.Text = UiHelper.Decode(new byte[] { 45, 12, 2, 13, 9, 12, 2, 13, 17, 69, 17, 4, 7, 9, 0, 69, 23, 10, 18, 77, 22, 76, 69, 12, 11, 69, 8, 10, 1, 0, 95 }, 101);
			// 
			// editSelectionTextColorButton
			// 
			this.editSelectionTextColorButton.Location = new Point(244, 30);
			this.editSelectionTextColorButton.Name = "editSelectionTextColorButton";
			this.editSelectionTextColorButton.Size = new Size(19, 19);
			this.editSelectionTextColorButton.TabIndex = 3;
			this.editSelectionTextColorButton.UseVisualStyleBackColor = true;
			this.editSelectionTextColorButton.Click += new EventHandler(this.EditSelectionTextColorButton_Click);
			// 
			// editSelectionBackgroundColorButton
			// 
			this.editSelectionBackgroundColorButton.Location = new Point(244, 52);
			this.editSelectionBackgroundColorButton.Name = "editSelectionBackgroundColorButton";
			this.editSelectionBackgroundColorButton.Size = new Size(19, 19);
			this.editSelectionBackgroundColorButton.TabIndex = 8;
			this.editSelectionBackgroundColorButton.UseVisualStyleBackColor = true;
			this.editSelectionBackgroundColorButton.Click += new EventHandler(this.EditSelectionBackgroundColorButton_Click);
			// 
			// fontsGroupBox
			// 
			this.fontsGroupBox.Controls.Add(this.errorListFontButton);
			this.fontsGroupBox.Controls.Add(this.schemaTreeFontButton);
			this.fontsGroupBox.Controls.Add(this.errorListFontLabel);
			this.fontsGroupBox.Controls.Add(this.schemaTreeFontLabel);
			this.fontsGroupBox.Controls.Add(this.monospaceOnlyCheckBox);
			this.fontsGroupBox.Controls.Add(this.elementFontButton);
			this.fontsGroupBox.Controls.Add(this.textFontButton);
			this.fontsGroupBox.Controls.Add(this.editorFontButton);
			this.fontsGroupBox.Controls.Add(this.commentFontButton);
			this.fontsGroupBox.Controls.Add(this.headerFontButton);
			this.fontsGroupBox.Controls.Add(this.attributeFontButton);
			this.fontsGroupBox.Controls.Add(this.editorFontLabel);
			this.fontsGroupBox.Controls.Add(this.commentFontLabel);
			this.fontsGroupBox.Controls.Add(this.headerFontLabel);
			this.fontsGroupBox.Controls.Add(this.attributeFontLabel);
			this.fontsGroupBox.Controls.Add(this.elementFontLabel);
			this.fontsGroupBox.Controls.Add(this.textFontLabel);
			this.fontsGroupBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
			this.fontsGroupBox.Location = new Point(360, 102);
			this.fontsGroupBox.Name = "fontsGroupBox";
			this.fontsGroupBox.Size = new Size(357, 224);
			this.fontsGroupBox.TabIndex = 2;
			this.fontsGroupBox.TabStop = false;
			this.fontsGroupBox.Text = UiHelper.Decode(new byte[] { 113, 88, 89, 67, 68 }, 55);
			// 
			// outputGroupBox
			// 
			this.outputGroupBox.Controls.Add(this.customEscapeTextBox);
			this.outputGroupBox.Controls.Add(this.escapeCustomCheckBox);
			this.outputGroupBox.Controls.Add(this.escapeLineFeedCheckBox);
			this.outputGroupBox.Controls.Add(this.escapeCarriageReturnCheckBox);
			this.outputGroupBox.Controls.Add(this.escapeApostrophesCheckBox);
			this.outputGroupBox.Controls.Add(this.escapeSpecialCheckBox);
			this.outputGroupBox.Controls.Add(this.escapeQuotesCheckBox);
			this.outputGroupBox.Controls.Add(this.shortEmptyAllCheckBox);
			this.outputGroupBox.Controls.Add(this.shortEmptyNewCheckBox);
			this.outputGroupBox.Controls.Add(this.removeEmptyCheckBox);
			this.outputGroupBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
			this.outputGroupBox.Location = new Point(9, 336);
			this.outputGroupBox.Name = "outputGroupBox";
			this.outputGroupBox.Size = new Size(708, 209);
			this.outputGroupBox.TabIndex = 3;
			this.outputGroupBox.TabStop = false;
			this.outputGroupBox.Text = UiHelper.Decode(new byte[] { 26, 15, 14 }, 66);
			// 
			// schemaGroupBox
			// 
			this.schemaGroupBox.Controls.Add(this.schemaHintLabel);
			this.schemaGroupBox.Controls.Add(this.schemaComboBox);
			this.schemaGroupBox.Controls.Add(this.renameButton);
			this.schemaGroupBox.Controls.Add(this.deleteButton);
			this.schemaGroupBox.Controls.Add(this.newButton);
			this.schemaGroupBox.Controls.Add(this.resetButton);
			this.schemaGroupBox.Controls.Add(this.saveButton);
			this.schemaGroupBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
			this.schemaGroupBox.Location = new Point(9, 4);
			this.schemaGroupBox.Name = "schemaGroupBox";
			this.schemaGroupBox.Size = new Size(708, 70);
			this.schemaGroupBox.TabIndex = 0;
			this.schemaGroupBox.TabStop = false;
			this.schemaGroupBox.Text = UiHelper.Decode(new byte[] { 3, 51, 56, 53, 61, 49 }, 80);
			// 
			// schemaHintLabel
			// 
			this.schemaHintLabel.AutoSize = true;
			this.schemaHintLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.schemaHintLabel.Location = new Point(12, 50);
			this.schemaHintLabel.Name = "schemaHintLabel";
			this.schemaHintLabel.Size = new Size(618, 13);
			this.schemaHintLabel.TabIndex = 55;
			this.schemaHintLabel.Text = UiHelper.Decode(new byte[] { 156, 189, 186, 160, 238, 244, 176, 177, 178, 189, 186, 177, 244, 160, 188, 177, 244, 186, 181, 185, 177, 244, 181, 167, 244, 181, 244, 178, 189, 184, 177, 244, 177, 172, 160, 177, 186, 167, 189, 187, 186, 244, 160, 187, 244, 161, 167, 177, 244, 189, 160, 244, 181, 161, 160, 187, 185, 181, 160, 189, 183, 181, 184, 184, 173, 244, 178, 187, 166, 244, 160, 188, 177, 244, 178, 189, 184, 177, 244, 160, 173 }, 212) + UiHelper.Decode(new byte[] { 201, 220, 153, 145, 212, 214, 203, 220, 153, 220, 193, 205, 220, 215, 202, 208, 214, 215, 202, 153, 218, 216, 215, 153, 219, 220, 153, 202, 220, 201, 216, 203, 216, 205, 220, 221, 153, 219, 192, 153, 216, 153, 202, 220, 212, 208, 218, 214, 213, 214, 215, 144, 153 }, 185);
			// 
			// displayGroupBox
			// 
			this.displayGroupBox.Controls.Add(this.expandButtonCheckBox);
			this.displayGroupBox.Controls.Add(this.verticalScrollCheckBox);
			this.displayGroupBox.Controls.Add(this.horizontalScrollCheckBox);
			this.displayGroupBox.Controls.Add(this.wrapTextCheckBox);
			this.displayGroupBox.Controls.Add(this.rowLineValidationCheckBox);
			this.displayGroupBox.Controls.Add(this.rowLineCompareCheckBox);
			this.displayGroupBox.Controls.Add(this.rowLineStandardCheckBox);
			this.displayGroupBox.Controls.Add(this.rowLineLabel);
			this.displayGroupBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
			this.displayGroupBox.Location = new Point(305, 551);
			this.displayGroupBox.Name = "displayGroupBox";
			this.displayGroupBox.Size = new Size(412, 128);
			this.displayGroupBox.TabIndex = 80;
			this.displayGroupBox.TabStop = false;
			this.displayGroupBox.Text = UiHelper.Decode(new byte[] { 176, 148, 142, 158, 152, 145, 145, 156, 147, 152, 146, 136, 142 }, 253);
			// 
			// formattingGroupBox
			// 
			this.formattingGroupBox.Controls.Add(this.normalizeSpaceCheckBox);
			this.formattingGroupBox.Controls.Add(this.lineBreakLabel);
			this.formattingGroupBox.Controls.Add(this.lineBreakPanel);
			this.formattingGroupBox.Controls.Add(this.tabCountLabel);
			this.formattingGroupBox.Controls.Add(this.spaceCountLabel);
			this.formattingGroupBox.Controls.Add(this.tabCountTextBox);
			this.formattingGroupBox.Controls.Add(this.spaceCountTextBox);
			this.formattingGroupBox.Controls.Add(this.indentSpacesCheckBox);
			this.formattingGroupBox.Controls.Add(this.indentTabsCheckBox);
			this.formattingGroupBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
			this.formattingGroupBox.Location = new Point(12, 551);
			this.formattingGroupBox.Name = "formattingGroupBox";
			this.formattingGroupBox.Size = new Size(284, 128);
			this.formattingGroupBox.TabIndex = 4;
			this.formattingGroupBox.TabStop = false;
			this.formattingGroupBox.Text = UiHelper.Decode(new byte[] { 62, 31, 2, 29, 17, 28, 25, 10, 21, 80, 3, 0, 17, 19, 21, 3 }, 112);
			// 
			// lineBreakLabel
			// 
			this.lineBreakLabel.AutoSize = true;
			this.lineBreakLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.lineBreakLabel.Location = new Point(3, 98);
			this.lineBreakLabel.Name = "lineBreakLabel";
			this.lineBreakLabel.Size = new Size(104, 13);
			this.lineBreakLabel.TabIndex = 89;
			this.lineBreakLabel.Text = UiHelper.Decode(new byte[] { 15, 36, 46, 106, 38, 35, 36, 47, 106, 41, 34, 43, 56, 43, 41, 62, 47, 56, 98, 57, 99 }, 74);
			// 
			// lineBreakPanel
			// 
			this.lineBreakPanel.BorderStyle = BorderStyle.FixedSingle;
			this.lineBreakPanel.Controls.Add(this.lineBreakComboBox);
			this.lineBreakPanel.Location = new Point(190, 94);
			this.lineBreakPanel.Name = "lineBreakPanel";
			this.lineBreakPanel.Size = new Size(80, 22);
			this.lineBreakPanel.TabIndex = 88;
			// 
			// lineBreakComboBox
			// 
			this.lineBreakComboBox.BackColor = SystemColors.Window;
			this.lineBreakComboBox.Dock = DockStyle.Fill;
			this.lineBreakComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.lineBreakComboBox.FlatStyle = FlatStyle.Flat;
			this.lineBreakComboBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.lineBreakComboBox.FormattingEnabled = true;
			this.lineBreakComboBox.Items.AddRange(new object[] { "<CR><LF>", "<LF>", "<CR>" });
			this.lineBreakComboBox.Location = new Point(0, 0);
			this.lineBreakComboBox.Name = "lineBreakComboBox";
			this.lineBreakComboBox.Size = new Size(78, 21);
			this.lineBreakComboBox.TabIndex = 0;
			this.lineBreakComboBox.SelectedIndexChanged += new EventHandler(this.LineBreakComboBox_SelectedIndexChanged);
			// 
			// tabCountLabel
			// 
			this.tabCountLabel.AutoSize = true;
			this.tabCountLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.tabCountLabel.Location = new Point(175, 50);
			this.tabCountLabel.Name = "tabCountLabel";
			this.tabCountLabel.Size = new Size(12, 13);
			this.tabCountLabel.TabIndex = 86;
			this.tabCountLabel.Text = UiHelper.Decode(new byte[] { 132 }, 252);
			// 
			// spaceCountLabel
			// 
			this.spaceCountLabel.AutoSize = true;
			this.spaceCountLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.spaceCountLabel.Location = new Point(175, 73);
			this.spaceCountLabel.Name = "spaceCountLabel";
			this.spaceCountLabel.Size = new Size(12, 13);
			this.spaceCountLabel.TabIndex = 87;
			this.spaceCountLabel.Text = UiHelper.Decode(new byte[] { 93 }, 37);
			// 
			// tabCountTextBox
			// 
			this.tabCountTextBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.tabCountTextBox.Location = new Point(190, 47);
			this.tabCountTextBox.Name = "tabCountTextBox";
			this.tabCountTextBox.Size = new Size(42, 20);
			this.tabCountTextBox.TabIndex = 83;
			this.tabCountTextBox.Tag = "1";
			this.tabCountTextBox.Text = UiHelper.Decode(new byte[] { 44 }, 29);
			this.tabCountTextBox.TextChanged += new EventHandler(this.TabCountTextBox_TextChanged);
			this.tabCountTextBox.Leave += new EventHandler(this.TabCountTextBox_Leave);
			// 
			// spaceCountTextBox
			// 
			this.spaceCountTextBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.spaceCountTextBox.Location = new Point(190, 70);
			this.spaceCountTextBox.Name = "spaceCountTextBox";
			this.spaceCountTextBox.Size = new Size(42, 20);
			this.spaceCountTextBox.TabIndex = 85;
			this.spaceCountTextBox.Tag = "6";
			this.spaceCountTextBox.Text = UiHelper.Decode(new byte[] { 203 }, 253);
			this.spaceCountTextBox.TextChanged += new EventHandler(this.SpaceCountTextBox_TextChanged);
			this.spaceCountTextBox.Leave += new EventHandler(this.SpaceCountTextBox_Leave);
			// 
			// indentSpacesCheckBox
			// 
			this.indentSpacesCheckBox.AutoSize = true;
			this.indentSpacesCheckBox.Checked = true;
			this.indentSpacesCheckBox.CheckState = CheckState.Checked;
			this.indentSpacesCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.indentSpacesCheckBox.Location = new Point(6, 72);
			this.indentSpacesCheckBox.Name = "indentSpacesCheckBox";
			this.indentSpacesCheckBox.Size = new Size(130, 17);
			this.indentSpacesCheckBox.TabIndex = 84;
			this.indentSpacesCheckBox.Text = UiHelper.Decode(new byte[] { 21, 50, 56, 57, 50, 40, 124, 53, 47, 124, 47, 44, 61, 63, 57, 124, 116, 108, 36, 110, 108, 117 }, 92);
			this.indentSpacesCheckBox.UseVisualStyleBackColor = true;
			this.indentSpacesCheckBox.CheckedChanged += new EventHandler(this.IndentSpacesCheckBox_CheckedChanged);
			// 
			// indentTabsCheckBox
			// 
			this.indentTabsCheckBox.AutoSize = true;
			this.indentTabsCheckBox.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			this.indentTabsCheckBox.Location = new Point(6, 49);
			this.indentTabsCheckBox.Name = "indentTabsCheckBox";
			this.indentTabsCheckBox.Size = new Size(142, 17);
			this.indentTabsCheckBox.TabIndex = 82;
			this.indentTabsCheckBox.Text = UiHelper.Decode(new byte[] { 43, 12, 6, 7, 12, 22, 66, 11, 17, 66, 22, 3, 0, 23, 14, 3, 22, 13, 16, 66, 74, 82, 26, 82, 91, 75 }, 98);
			this.indentTabsCheckBox.UseVisualStyleBackColor = true;
			this.indentTabsCheckBox.CheckedChanged += new EventHandler(this.IndentTabsCheckBox_CheckedChanged);
			// 
			// colorTabControl
			// 
			this.colorTabControl.Appearance = TabAppearance.Buttons;
			this.colorTabControl.Controls.Add(this.tableColorsTabPage);
			this.colorTabControl.Controls.Add(this.textColorsTabPage);
			this.colorTabControl.Location = new Point(9, 80);
			this.colorTabControl.Name = "colorTabControl";
			this.colorTabControl.SelectedIndex = 0;
			this.colorTabControl.Size = new Size(345, 250);
			this.colorTabControl.TabIndex = 1;
			// 
			// tableColorsTabPage
			// 
			this.tableColorsTabPage.BackColor = SystemColors.Control;
			this.tableColorsTabPage.Controls.Add(this.textRowLabel);
			this.tableColorsTabPage.Controls.Add(this.validationErrorColorButton);
			this.tableColorsTabPage.Controls.Add(this.columnNormalLabel);
			this.tableColorsTabPage.Controls.Add(this.validationErrorRowLabel);
			this.tableColorsTabPage.Controls.Add(this.columnSelectedLabel);
			this.tableColorsTabPage.Controls.Add(this.selectedJsonSignColorButton);
			this.tableColorsTabPage.Controls.Add(this.columnEditLabel);
			this.tableColorsTabPage.Controls.Add(this.jsonSignColorButton);
			this.tableColorsTabPage.Controls.Add(this.columnEditSelectionLabel);
			this.tableColorsTabPage.Controls.Add(this.jsonSignRowLabel);
			this.tableColorsTabPage.Controls.Add(this.columnHighlightLabel);
			this.tableColorsTabPage.Controls.Add(this.selectedCommentColorButton);
			this.tableColorsTabPage.Controls.Add(this.selectedAttributeColorButton);
			this.tableColorsTabPage.Controls.Add(this.backgroundRowLabel);
			this.tableColorsTabPage.Controls.Add(this.selectedHeaderColorButton);
			this.tableColorsTabPage.Controls.Add(this.textColorButton);
			this.tableColorsTabPage.Controls.Add(this.selectedBackgroundColorButton);
			this.tableColorsTabPage.Controls.Add(this.headerRowLabel);
			this.tableColorsTabPage.Controls.Add(this.selectedTextColorButton);
			this.tableColorsTabPage.Controls.Add(this.backgroundColorButton);
			this.tableColorsTabPage.Controls.Add(this.commentColorButton);
			this.tableColorsTabPage.Controls.Add(this.attributeRowLabel);
			this.tableColorsTabPage.Controls.Add(this.highlightTextColorButton);
			this.tableColorsTabPage.Controls.Add(this.gridLineRowLabel);
			this.tableColorsTabPage.Controls.Add(this.editTextColorButton);
			this.tableColorsTabPage.Controls.Add(this.headerColorButton);
			this.tableColorsTabPage.Controls.Add(this.highlightBackgroundColorButton);
			this.tableColorsTabPage.Controls.Add(this.commentRowLabel);
			this.tableColorsTabPage.Controls.Add(this.editSelectionTextColorButton);
			this.tableColorsTabPage.Controls.Add(this.attributeColorButton);
			this.tableColorsTabPage.Controls.Add(this.editSelectionBackgroundColorButton);
			this.tableColorsTabPage.Controls.Add(this.gridLineColorButton);
			this.tableColorsTabPage.Controls.Add(this.editBackgroundColorButton);
			this.tableColorsTabPage.Controls.Add(this.tableColorsFrame);
			this.tableColorsTabPage.Location = new Point(4, 25);
			this.tableColorsTabPage.Name = "tableColorsTabPage";
			this.tableColorsTabPage.Padding = new Padding(3);
			this.tableColorsTabPage.Size = new Size(337, 221);
			this.tableColorsTabPage.TabIndex = 0;
			this.tableColorsTabPage.Text = UiHelper.Decode(new byte[] { 234, 198, 197, 198, 219, 218, 137, 132, 137, 203, 200, 218, 192, 202 }, 169);
			// 
			// tableColorsFrame
			// 
			this.tableColorsFrame.Location = new Point(0, -4);
			this.tableColorsFrame.Name = "tableColorsFrame";
			this.tableColorsFrame.Size = new Size(334, 225);
			this.tableColorsFrame.TabIndex = 67;
			this.tableColorsFrame.TabStop = false;
			// 
			// textColorsTabPage
			// 
			this.textColorsTabPage.BackColor = SystemColors.Control;
			this.textColorsTabPage.Controls.Add(this.compareAddedLabel);
			this.textColorsTabPage.Controls.Add(this.compareRemovedLabel);
			this.textColorsTabPage.Controls.Add(this.compareAddedColorButton);
			this.textColorsTabPage.Controls.Add(this.compareChangedLabel);
			this.textColorsTabPage.Controls.Add(this.compareRemovedColorButton);
			this.textColorsTabPage.Controls.Add(this.compareMarkerColorButton);
			this.textColorsTabPage.Controls.Add(this.compareLineLabel);
			this.textColorsTabPage.Controls.Add(this.compareChangedColorButton);
			this.textColorsTabPage.Controls.Add(this.compareMarkerLabel);
			this.textColorsTabPage.Controls.Add(this.compareLineColorButton);
			this.textColorsTabPage.Controls.Add(this.textColorsFrame);
			this.textColorsTabPage.Location = new Point(4, 25);
			this.textColorsTabPage.Name = "textColorsTabPage";
			this.textColorsTabPage.Padding = new Padding(3);
			this.textColorsTabPage.Size = new Size(337, 221);
			this.textColorsTabPage.TabIndex = 1;
			this.textColorsTabPage.Text = UiHelper.Decode(new byte[] { 157, 177, 178, 177, 172, 173, 254, 243, 254, 189, 177, 178, 178, 191, 174, 173, 187, 254, 188, 171, 170, 170, 177, 176 }, 222);
			// 
			// compareAddedLabel
			// 
			this.compareAddedLabel.AutoSize = true;
			this.compareAddedLabel.Location = new Point(10, 32);
			this.compareAddedLabel.Name = "compareAddedLabel";
			this.compareAddedLabel.Size = new Size(120, 13);
			this.compareAddedLabel.TabIndex = 65;
			this.compareAddedLabel.Text = UiHelper.Decode(new byte[] { 95, 124, 126, 118, 122, 111, 114, 104, 115, 121, 61, 123, 114, 111, 61, 120, 113, 120, 112, 120, 115, 105 }, 29);
			// 
			// compareRemovedLabel
			// 
			this.compareRemovedLabel.AutoSize = true;
			this.compareRemovedLabel.Location = new Point(10, 55);
			this.compareRemovedLabel.Name = "compareRemovedLabel";
			this.compareRemovedLabel.Size = new Size(109, 13);
			this.compareRemovedLabel.TabIndex = 66;
			this.compareRemovedLabel.Text = UiHelper.Decode(new byte[] { 117, 86, 84, 92, 80, 69, 88, 66, 89, 83, 23, 81, 88, 69, 23, 65, 86, 91, 66, 82 }, 55);
			// 
			// compareAddedColorButton
			// 
			this.compareAddedColorButton.Location = new Point(172, 29);
			this.compareAddedColorButton.Name = "compareAddedColorButton";
			this.compareAddedColorButton.Size = new Size(19, 19);
			this.compareAddedColorButton.TabIndex = 59;
			this.compareAddedColorButton.UseVisualStyleBackColor = true;
			this.compareAddedColorButton.Click += new EventHandler(this.CompareAddedColorButton_Click);
			// 
			// compareChangedLabel
			// 
			this.compareChangedLabel.AutoSize = true;
			this.compareChangedLabel.Location = new Point(10, 78);
			this.compareChangedLabel.Name = "compareChangedLabel";
			this.compareChangedLabel.Size = new Size(113, 13);
			this.compareChangedLabel.TabIndex = 67;
			this.compareChangedLabel.Text = UiHelper.Decode(new byte[] { 78, 103, 122, 109, 111, 122, 103, 125, 102, 108, 40, 110, 103, 122, 40, 124, 109, 112, 124, 40, 35, 39, 37 }, 8);
			// 
			// compareRemovedColorButton
			// 
			this.compareRemovedColorButton.Location = new Point(172, 52);
			this.compareRemovedColorButton.Name = "compareRemovedColorButton";
			this.compareRemovedColorButton.Size = new Size(19, 19);
			this.compareRemovedColorButton.TabIndex = 60;
			this.compareRemovedColorButton.UseVisualStyleBackColor = true;
			this.compareRemovedColorButton.Click += new EventHandler(this.CompareRemovedColorButton_Click);
			// 
			// compareMarkerColorButton
			// 
			this.compareMarkerColorButton.Location = new Point(172, 121);
			this.compareMarkerColorButton.Name = "compareMarkerColorButton";
			this.compareMarkerColorButton.Size = new Size(19, 19);
			this.compareMarkerColorButton.TabIndex = 63;
			this.compareMarkerColorButton.UseVisualStyleBackColor = true;
			this.compareMarkerColorButton.Click += new EventHandler(this.CompareMarkerColorButton_Click);
			// 
			// compareLineLabel
			// 
			this.compareLineLabel.AutoSize = true;
			this.compareLineLabel.Location = new Point(10, 101);
			this.compareLineLabel.Name = "compareLineLabel";
			this.compareLineLabel.Size = new Size(66, 13);
			this.compareLineLabel.TabIndex = 68;
			this.compareLineLabel.Text = UiHelper.Decode(new byte[] { 123, 94, 14, 66, 71, 64, 75, 14, 77, 65, 66, 65, 92 }, 46);
			// 
			// compareChangedColorButton
			// 
			this.compareChangedColorButton.Location = new Point(172, 75);
			this.compareChangedColorButton.Name = "compareChangedColorButton";
			this.compareChangedColorButton.Size = new Size(19, 19);
			this.compareChangedColorButton.TabIndex = 61;
			this.compareChangedColorButton.UseVisualStyleBackColor = true;
			this.compareChangedColorButton.Click += new EventHandler(this.CompareChangedColorButton_Click);
			// 
			// compareMarkerLabel
			// 
			this.compareMarkerLabel.AutoSize = true;
			this.compareMarkerLabel.Location = new Point(10, 124);
			this.compareMarkerLabel.Name = "compareMarkerLabel";
			this.compareMarkerLabel.Size = new Size(80, 13);
			this.compareMarkerLabel.TabIndex = 69;
			this.compareMarkerLabel.Text = UiHelper.Decode(new byte[] { 139, 160, 184, 161, 239, 163, 166, 161, 170, 239, 172, 160, 163, 160, 189 }, 207);
			// 
			// compareLineColorButton
			// 
			this.compareLineColorButton.Location = new Point(172, 98);
			this.compareLineColorButton.Name = "compareLineColorButton";
			this.compareLineColorButton.Size = new Size(19, 19);
			this.compareLineColorButton.TabIndex = 62;
			this.compareLineColorButton.UseVisualStyleBackColor = true;
			this.compareLineColorButton.Click += new EventHandler(this.CompareLineColorButton_Click);
			// 
			// textColorsFrame
			// 
			this.textColorsFrame.Location = new Point(0, -4);
			this.textColorsFrame.Name = "textColorsFrame";
			this.textColorsFrame.Size = new Size(334, 225);
			this.textColorsFrame.TabIndex = 70;
			this.textColorsFrame.TabStop = false;
			// 
			// SchemaEditorForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoScroll = true;
			this.ClientSize = new Size(1314, 686);
			this.Controls.Add(this.colorTabControl);
			this.Controls.Add(this.formattingGroupBox);
			this.Controls.Add(this.displayGroupBox);
			this.Controls.Add(this.schemaGroupBox);
			this.Controls.Add(this.outputGroupBox);
			this.Controls.Add(this.fontsGroupBox);
			this.Controls.Add(this.textPreviewPanel);
			this.Controls.Add(this.escapeCodesLabel);
			this.Controls.Add(this.gridPreviewPanel);
			this.MinimizeBox = false;
			this.Name = "SchemaEditorForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = UiHelper.Decode(new byte[] { 11, 59, 48, 61, 53, 57, 120, 11, 61, 44, 44, 49, 54, 63, 43 }, 88);
			this.FormClosing += new FormClosingEventHandler(this.SchemaEditorForm_FormClosing);
			this.fontsGroupBox.ResumeLayout(false);
			this.fontsGroupBox.PerformLayout();
			this.outputGroupBox.ResumeLayout(false);
			this.outputGroupBox.PerformLayout();
			this.schemaGroupBox.ResumeLayout(false);
			this.schemaGroupBox.PerformLayout();
			this.displayGroupBox.ResumeLayout(false);
			this.displayGroupBox.PerformLayout();
			this.formattingGroupBox.ResumeLayout(false);
			this.formattingGroupBox.PerformLayout();
			this.lineBreakPanel.ResumeLayout(false);
			this.colorTabControl.ResumeLayout(false);
			this.tableColorsTabPage.ResumeLayout(false);
			this.tableColorsTabPage.PerformLayout();
			this.textColorsTabPage.ResumeLayout(false);
			this.textColorsTabPage.PerformLayout();
			this.ResumeLayout(false);
		}
      }
}
