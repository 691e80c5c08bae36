/*
 * Manages the form's document tabs. Files are opened into the left or right TabContainer of
 * MainPanel, and new documents are built from in-memory templates. Save and Save As go through
 * SaveTab and ReplaceDocumentFile, which wrap each write in a Dispatcher mark so that a failed
 * write is rolled back. Closing a tab or the form offers unsaved documents for saving first, then
 * stores window bounds and settings through DocumentModel. Two helpers read the schema blocks of
 * the settings file and move old default editor fonts to a monospace font.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
namespace XmlEditor
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Wraps IsInitialized; the setter also makes the form fully opaque when true and draws it
		/// invisible with Opacity 0 when false.
		/// </summary>
		internal bool IsAutoRefresh
		{
			get
			{
				return IsInitialized;
			}
			set
			{
				IsInitialized = value;
				if (IsInitialized)
				{
					Opacity = 1.0;
				}
				else
				{
					Opacity = 0.0;
				}
			}
		}
		public DiagramStyle SchemaList
		{
			get
			{
				return ListBuilder;
			}
		}
		public AppSettings DocumentSettingsValue
		{
			get
			{
				return DocumentModel;
			}
		}
		public List<EditorSettings> SchemaEntries
		{
			get
			{
				return schemaList;
			}
		}
		/// <summary>
		/// Delegates to MainPanel.ActiveTabs. This is the side that OpenDocument, Save All and the
		/// new-document commands act on.
		/// </summary>
		public TabContainer ActiveTabControl
		{
			get
			{
				return MainPanel.ActiveTabs;
			}
			set
			{
				MainPanel.ActiveTabs = value;
			}
		}
		/// <summary>
		/// Stores into PageIndex, then recomputes enabled menu state, which depends on this value
		/// being 1.
		/// </summary>
		internal int FontSizeLevel
		{
			get
			{
				return PageIndex;
			}
			set
			{
				PageIndex = value;
				UpdateEnabledState();
			}
		}
		/// <summary>
		/// Wraps IsSingleWindow. Setting it false also clears IsSyntaxHighlighted. When
		/// IsInitialized and IsDebugMode are both false as well, it calls RestoreWindows(true).
		/// Setting it true leaves IsSyntaxHighlighted as it was.
		/// </summary>
		internal bool IsAborted
		{
			get
			{
				return IsSingleWindow;
			}
			set
			{
				IsSingleWindow = value;
				if (!IsSingleWindow)
				{
					IsSyntaxHighlighted = false;
				}
				if (!value)
				{
					if (!IsInitialized)
					{
						if (!IsDebugMode)
						{
							RestoreWindows(true);
						}
					}
				}
			}
		}
		internal bool IsTextMode
		{
			get
			{
				return IsFullscreen;
			}
		}
		internal bool IsSyntaxHighlighted
		{
			get
			{
				return IsTopmost;
			}
			set
			{
				IsTopmost = value;
			}
		}
		/// <summary>
		/// Moves schema fonts to a monospace font when settings stored by an earlier version are
		/// read by this one. Every changed schema is written into one XmlDocument, which is saved
		/// to disk once.
		/// </summary>
		private void ApplyMonospaceFonts(List<EditorSettings> schemas, AppSettings settings)
		{
			bool fontWasUpdated = false;
			string configFile = settings.SettingsFilePath;
			// The document is loaded before the existence check. When the file is missing,
			// SaveSettings fills configXml with the current settings and an empty rectangle, so
			// the schemas below have a document to be written into.
			XmlDocument configXml = UiHelper.LoadXmlDocument(configFile);
			if (!File.Exists(configFile))
			{
				settings.SaveSettings(configXml, new Rectangle(0, 0, 0, 0));
			}
			// The migration runs only when the current major version is at least 1 and the current
			// minor version is at least 2. Inside it, stored major at most 1 with stored minor
			// below 2 marks the older settings.
			bool belowVersion12 = settings.CurrentMajorVersion < 1 || settings.CurrentMinorVersion < 2;
			if (!belowVersion12)
			{
				bool storedBeforeVersion12 = settings.StoredMajorVersion <= 1 && settings.StoredMinorVersion < 2;
				if (storedBeforeVersion12)
				{
					bool isConsolas = UiHelper.FontExists("Consolas");
					foreach (EditorSettings schema in schemas)
					{
						// A schema qualifies when its font family equals the system default
						// family, or when its name is "General" in any letter case.
						bool usesDefaultFont = schema.CustomEditorFont.FontFamily.Name == SystemFonts.DefaultFont.FontFamily.Name || string.Compare(schema.Name, "General", true) == 0;
						if (usesDefaultFont)
						{
							if (isConsolas)
							{
								// Small fonts are raised to a minimum size and larger ones keep
								// their size. With Consolas, 9pt becomes Consolas 11.25pt and 14pt
								// becomes Consolas 14pt. Without Consolas, the generic monospace
								// family is used with a 12pt floor.
								if (schema.CustomEditorFont.SizeInPoints <= 11f)
								{
									schema.CustomEditorFont = ConfigStore.CreateFont("Consolas", 11.25f, FontStyle.Regular);
								}
								else
								{
									schema.CustomEditorFont = ConfigStore.CreateFont("Consolas", schema.CustomEditorFont.SizeInPoints, FontStyle.Regular);
								}
							}
							else
							{
								if (schema.CustomEditorFont.SizeInPoints <= 12f)
								{
									schema.CustomEditorFont = ConfigStore.CreateFont(FontFamily.GenericMonospace.Name, 12f, FontStyle.Regular);
								}
								else
								{
									schema.CustomEditorFont = ConfigStore.CreateFont(FontFamily.GenericMonospace.Name, schema.CustomEditorFont.SizeInPoints, FontStyle.Regular);
								}
							}
							fontWasUpdated = true;
							// The schema is written back under its own name into the shared
							// configXml; nothing reaches disk until the save below.
							schema.SaveSchema(configXml, schema.Name);
						}
					}
				}
				// The file is rewritten only if at least one schema changed. An error while
				// writing is ignored, so startup continues with the fonts already set in memory.
				if (fontWasUpdated)
				{
					try
					{
						configXml.Save(configFile);
					}
					catch 
					{
					}
				}
			}
			configXml = null;
		}
		/// <summary>
		/// Builds the list of editor setting blocks from the settings file. A "General" block is
		/// present in the result even when the file has none.
		/// </summary>
		private List<EditorSettings> ReadSchemaList(AppSettings settings)
		{
			bool hasGeneralBlock = false;
			string configFile = settings.SettingsFilePath;
			string generalBlockName = "General".ToUpper();
			PreservingXmlDocument configXml = new PreservingXmlDocument();
			XmlNodeList xmlSchemas = null;
			List<EditorSettings> xRuleBlocks = new List<EditorSettings>();
			if (File.Exists(configFile))
			{
				try
				{
					// With XmlResolver set to null, loading resolves no external resources named
					// by the file.
					configXml.XmlResolver = null;
					configXml.Load(configFile);
					xmlSchemas = configXml.SelectNodes($"/{TableConstants.SecondDecodedText}/Schema");
					// An empty match and an XmlException are treated the same as a missing file:
					// only the default block is returned.
					if (xmlSchemas != null && xmlSchemas.Count == 0)
					{
						xmlSchemas = null;
					}
				}
				catch (XmlException)
				{
					xmlSchemas = null;
				}
			}
			if (xmlSchemas != null)
			{
				foreach (XmlNode xmlSchema in xmlSchemas)
				{
					// Schema nodes without a Name attribute are skipped. Each named node is loaded
					// into its own EditorSettings.
					if (xmlSchema.Attributes != null && xmlSchema.Attributes["Name"] != null)
					{
						string schemaName = xmlSchema.Attributes["Name"].Value;
						// The upper-case comparison makes "general" or "GENERAL" count as the
						// General block.
						string text = schemaName.ToUpper();
						if (text == generalBlockName)
						{
							hasGeneralBlock = true;
						}
						EditorSettings schemaBlock = new EditorSettings("", DpiX, ConfigStore);
						schemaBlock.Load(configXml, schemaName);
						xRuleBlocks.Add(schemaBlock);
					}
				}
			}
			// When no block is named General, a default one is inserted at index 0. When the file
			// has one, it stays at its file position. Example: blocks "A" and "B" give [default,
			// A, B], while "A" and "General" give [A, General].
			if (!hasGeneralBlock)
			{
				EditorSettings generalBlock = new EditorSettings("", DpiX, ConfigStore);
				xRuleBlocks.Insert(0, generalBlock);
			}
			return xRuleBlocks;
		}
		/// <summary>
		/// Editor of the selected tab on the active side. The next two methods read the left and
		/// right sides.
		/// </summary>
		public XmlGridEditor GetActiveTab()
		{
			return MainPanel.GetEditorForPage(ActiveTabControl.SelectedTab);
		}
		public XmlGridEditor GetSecondaryTab()
		{
			return MainPanel.GetEditorForPage(MainPanel.LeftTabs.SelectedTab);
		}
		public XmlGridEditor GetThirdTab()
		{
			return MainPanel.GetEditorForPage(MainPanel.RightTabs.SelectedTab);
		}
		/// <summary>
		/// Finds the first DocumentTabPage among the page's child controls. First throws when there
		/// is none; the catch turns that into null. A null page also gives null.
		/// </summary>
		public XmlGridEditor GetTabForPage(TabPage page)
		{
			XmlGridEditor packageTabPanel = null;
			if (page != null)
			{
				DocumentTabPage documentPage;
				try
				{
					documentPage = (from s in page.Controls.OfType<DocumentTabPage>()
					select s).First();
				}
				catch (Exception)
				{
					documentPage = null;
				}
				if (documentPage != null)
				{
					packageTabPanel = documentPage.Editor;
				}
			}
			return packageTabPanel;
		}
		/// <summary>
		/// True only when an active editor exists and is in table view; a text view counts as no
		/// document.
		/// </summary>
		public bool HasActiveDocument()
		{
			XmlGridEditor activeEditor = MainPanel.GetActiveEditor();
			if (activeEditor != null)
			{
				if (activeEditor.IsTableView)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// FormClosing handler. If IsSingleWindow is set, the close is cancelled and
		/// CancelRequested is raised. Otherwise every unsaved document is offered for saving, and
		/// the close is cancelled on Cancel or on a failed save. Split-mode workers are then
		/// stopped and settings and window bounds are stored.
		/// </summary>
		internal void ConfirmSaveOnClose(object sender, FormClosingEventArgs e)
		{
			bool cancel = IsSingleWindow;
			if (cancel)
			{
				CancelRequested = true;
				e.Cancel = true;
			}
			else
			{
				// Title for the save-failure messages shown below.
				string caption = UiHelper.Decode(new byte[]
				{
					114,
					64,
					87,
					72,
					79,
					70,
					1,
					66,
					64,
					79,
					66,
					68,
					77,
					77,
					68,
					69,
					1,
					78,
					83,
					1,
					71,
					64,
					72,
					77,
					68,
					69,
					1,
					12,
					1,
					66,
					77,
					78,
					82,
					72,
					79,
					70,
					1,
					72,
					82,
					1,
					66,
					64,
					79,
					66,
					68,
					77,
					77,
					68,
					69,
					15
				}, 33);
				XmlGridEditor rootPackageTabPanel = GetActiveTab();
				// The active editor's table view is refreshed before the unsaved flags of any
				// editor are read.
				rootPackageTabPanel?.RefreshTableView(false);
				TabContainer packageTabC = MainPanel.LeftTabs;
				TabContainer fileTabC = MainPanel.RightTabs;
				// The right side is collected first, then the left, each from its last tab to its
				// first. Prompts take the last list entry, so they come in tab order: left side
				// first, then right. Example: left [L0, L1], right [R0] gives list [R0, L1, L0],
				// and L0 is asked first.
				List<XmlGridEditor> unsavedTabs = new List<XmlGridEditor>();
				//Find unsaved tabs
				for (int j = fileTabC.TabCount - 1; j >= 0; j--)
				{
					XmlGridEditor packageTabPanel = GetTabForPage(fileTabC.TabPages[j]);
					if (packageTabPanel != null)
					{
						// Unsaved means HasUnsavedChanges on an editable view, or IsModified
						// unless the view is read-only with unsaved changes. Example: H=true,
						// R=true, M=true gives false; H=false, M=true, R=true gives true.
						bool isUnsaved = (packageTabPanel.HasUnsavedChanges && !packageTabPanel.IsReadOnlyView) || (packageTabPanel.IsModified && (!packageTabPanel.HasUnsavedChanges || !packageTabPanel.IsReadOnlyView));
						if (isUnsaved)
						{
							unsavedTabs.Add(packageTabPanel);
						}
					}
				}
				for (int j = packageTabC.TabCount - 1; j >= 0; j--)
				{
					XmlGridEditor packageTabPanel = GetTabForPage(packageTabC.TabPages[j]);
					if (packageTabPanel != null)
					{
						bool isUnsaved = (packageTabPanel.HasUnsavedChanges && !packageTabPanel.IsReadOnlyView) || (packageTabPanel.IsModified && (!packageTabPanel.HasUnsavedChanges || !packageTabPanel.IsReadOnlyView));
						if (isUnsaved)
						{
							unsavedTabs.Add(packageTabPanel);
						}
					}
				}
				DialogResult dlgResult;
				// One pending document gets a Yes/No/Cancel box with Cancel as the default.
				// Several get a MessageDialog showing the count, with all names in its details
				// tooltip. Cancel stops the close, Yes saves the current one, No skips it, OK
				// saves all remaining, and Abort drops all without saving.
				while (unsavedTabs.Count > 0)
				{
					int count = unsavedTabs.Count;
					// The question names the document at the end of the list, the one the answer
					// applies to.
					string message = UiHelper.Decode(new byte[]
					{
						113,
						67,
						84,
						71,
						2,
						68,
						75,
						78,
						71,
						2,
						5
					}, 34) + unsavedTabs[count - 1].DocumentText + "'?";
					if (count == 1)
					{
						dlgResult = UiHelper.ShowMessage(16, UiHelper.Decode(new byte[]
						{
							34,
							16,
							7,
							20
						}, 113), message, MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button3);
					}
					else
					{
						MessageDialog saveDialog = new MessageDialog(message, UiHelper.Decode(new byte[]
						{
							195,
							241,
							230,
							245,
							176,
							184
						}, 144) + count.ToString() + UiHelper.Decode(new byte[]
						{
							76,
							10,
							5,
							0,
							9,
							31,
							76,
							2,
							3,
							24,
							76,
							31,
							13,
							26,
							9,
							8,
							69
						}, 108));
						saveDialog.SetDetailsTooltip(unsavedTabs);
						dlgResult = saveDialog.ShowDialog();
					}
					if (dlgResult == DialogResult.Cancel)
					{
						e.Cancel = true;
						return;
					}
					// A failed save shows an error and cancels the close, so the document stays
					// open with its changes.
					if (dlgResult == DialogResult.Yes)
					{
						if (!SaveTab(unsavedTabs[count - 1], false))
						{
							UiHelper.ShowMessage(8, UiHelper.Decode(new byte[]
							{
								216,
								234,
								253,
								238,
								171,
								237,
								234,
								226,
								231,
								238,
								239
							}, 139), caption, MessageBoxButtons.OK);
							e.Cancel = true;
							return;
						}
						unsavedTabs.RemoveAt(count - 1);
					}
					if (dlgResult == DialogResult.No)
					{
						unsavedTabs.RemoveAt(count - 1);
					}
					if (dlgResult == DialogResult.OK)
					{
						// OK saves the remaining documents from the front of the list and stops
						// the close at the first failure.
						while (unsavedTabs.Count > 0)
						{
							if (!SaveTab(unsavedTabs[0], false))
							{
								UiHelper.ShowMessage(8, UiHelper.Decode(new byte[]
								{
									235,
									217,
									206,
									221,
									152,
									222,
									217,
									209,
									212,
									221,
									220
								}, 184), caption, MessageBoxButtons.OK);
								e.Cancel = true;
								return;
							}
							unsavedTabs.RemoveAt(0);
						}
					}
					if (dlgResult == DialogResult.Abort)
					{
						unsavedTabs.Clear();
					}
				}
				// Runs only after every prompt has passed. In split mode, background workers of
				// the left side's editors are stopped before the form goes away.
				if (IsSplitMode)
				{
					for (int j = packageTabC.TabCount - 1; j >= 0; j--)
					{
						XmlGridEditor packageTabPanel = GetTabForPage(packageTabC.TabPages[j]);
						packageTabPanel?.StopWorker();
					}
				}
				// When the settings file changed on disk since it was read, its stored values are
				// loaded into a fresh AppSettings and merged into DocumentModel before this
				// window's settings are written.
				if (DocumentModel.SettingsFileChanged())
				{
					AppSettings storedSettings = new AppSettings();
					storedSettings.LoadSettingsFile();
					DocumentModel.MergeFrom(storedSettings);
				}
				Rectangle currentBounds = new Rectangle(0, 0, 0, 0);
				DocumentModel.WindowIsMaximized = (WindowState == FormWindowState.Maximized);
				// A minimized or maximized form reports its normal (restored) rectangle through
				// GetWindowPlacement, converted from edges to a size. Example: Left 100, Right 900
				// gives width 800.
				if (WindowState == FormWindowState.Minimized || DocumentModel.WindowIsMaximized)
				{
					UiHelper.WindowPlacement win32WindowPlacement = UiHelper.WindowPlacement.Create();
					if (UiHelper.GetWindowPlacement(base.Handle, ref win32WindowPlacement))
					{
						currentBounds = new Rectangle(win32WindowPlacement.NormalPosition.Left, win32WindowPlacement.NormalPosition.Top, win32WindowPlacement.NormalPosition.Right - win32WindowPlacement.NormalPosition.Left, win32WindowPlacement.NormalPosition.Bottom - win32WindowPlacement.NormalPosition.Top);
					}
				}
				else
				{
					currentBounds = new Rectangle(Left, Top, Width, Height);
				}
				// If GetWindowPlacement fails, the rectangle stays empty with width 0 and settings
				// are not saved.
				if (currentBounds.Width > 0)
				{
					DocumentModel.SaveSettings(currentBounds, ListBuilder);
				}
			}
		}
		private void CloseForm(object sender, EventArgs e)
		{
			Close();
		}
		/// <summary>
		/// Opens into the active side with no tab name and load flags 0.
		/// </summary>
		public XmlGridEditor OpenDocument(string fileName, int viewMode, bool allowOtherPane = false)
		{
			return OpenDocument(ActiveTabControl, fileName, "", 0, viewMode, allowOtherPane);
		}
		private XmlGridEditor OpenDocument(TabContainer tabControl, string fileName, int loadFlags)
		{
			return OpenDocument(tabControl, fileName, "", loadFlags);
		}
		private XmlGridEditor OpenDocument(TabContainer tabControl, string fileName, string tabName, int loadFlags)
		{
			return OpenDocument(tabControl, fileName, tabName, loadFlags, 0);
		}
		/// <summary>
		/// Loads fileName into tabControl when no tab shows it yet. Otherwise it brings the
		/// existing tab forward, optionally switching its view, and returns its editor. Returns
		/// null when loading fails.
		/// </summary>
		private XmlGridEditor OpenDocument(TabContainer tabControl, string fileName, string tabName, int loadFlags, int viewMode, bool allowOtherPane = false)
		{
			XmlGridEditor packageTabPanel = null;
			TabPage packageTab = null;
			packageTab = MainPanel.FindTab(fileName, tabName);
			if (packageTab == null)
			{
				// viewMode 2 passes LoadOptions(0, 0) to the load; other modes pass null.
				packageTabPanel = tabControl.Load(fileName, (viewMode == 2) ? new LoadOptions(0, 0) : null, loadFlags);
				if (packageTabPanel != null)
				{
					Dispatcher.RecordAction(packageTabPanel, EditCommand.ClickAction, null);
					// In a split, a new document triggers a comparison when CompareAutomatically
					// is set; otherwise only a load into the right side does.
					if (tabControl.ParentPanel.IsSplit)
					{
						if (tabControl.ParentPanel.Owner.DocumentSettingsValue.CompareAutomatically)
						{
							tabControl.ParentPanel.Compare();
						}
						else
						{
							if (tabControl.ParentPanel.RightTabs == tabControl)
							{
								tabControl.ParentPanel.Compare();
							}
						}
					}
					if (IsSplitMode)
					{
						LeftPane.Refresh();
					}
				}
			}
			else
			{
				// With allowOtherPane, a tab found on the other side switches the target to that
				// side, so it is selected where it already is instead of being moved.
				if (allowOtherPane)
				{
					if (!tabControl.TabPages.Contains(packageTab))
					{
						tabControl = ((tabControl != MainPanel.LeftTabs) ? MainPanel.LeftTabs : MainPanel.RightTabs);
					}
				}
				// Without that, a tab found on the wrong side is handed to MainPanel.MoveTab
				// before being selected.
				if (!tabControl.TabPages.Contains(packageTab))
				{
					MainPanel.MoveTab(packageTab);
				}
				tabControl.SelectedTab = packageTab;
				packageTabPanel = GetTabForPage(packageTab);
				if (packageTabPanel != null)
				{
					// IsTextView is kept here as designMode. viewMode 2
					// switches to the text view and viewMode 1 switches to the table view, each
					// only when the current mode differs.
					bool designMode = packageTabPanel.IsTextView;
					if (viewMode > 0)
					{
						if (!designMode && viewMode == 2)
						{
							packageTabPanel.RebuildTree(null);
							packageTabPanel.SelectTabByName("Text");
						}
						if (designMode && viewMode == 1)
						{
							packageTabPanel.Deactivate(null);
							packageTabPanel.SelectTabByName("Table");
						}
					}
					if (!designMode)
					{
						packageTabPanel.FocusEditor();
					}
					else
					{
						packageTabPanel.Buffer.Focus();
					}
				}
			}
			return packageTabPanel;
		}
		/// <summary>
		/// Open dialog with the default filter.
		/// </summary>
		private string[] ShowOpenDialog()
		{
			return ShowOpenDialog(useAlternateFilter: false);
		}
		private string[] ShowOpenDialog(bool useAlternateFilter)
		{
			// Tag is null only before the first use. That first call starts in the settings
			// folder, or in the folder of the first recent file that still exists. Later calls
			// keep the folder last chosen.
			if (OpenFileDialog.Tag == null)
			{
				OpenFileDialog.InitialDirectory = UiHelper.GetExistingDirectory(DocumentModel.SettingsFolder);
				if (DocumentModel.RecentFileList.Count > 0)
				{
					foreach (string configFile in DocumentModel.RecentFileList)
					{
						if (File.Exists(configFile))
						{
							OpenFileDialog.InitialDirectory = Path.GetDirectoryName(configFile);
							break;
						}
					}
				}
			}
			OpenFileDialog.Tag = UiHelper.Decode(new byte[11]
			{
				163,
				164,
				163,
				190,
				163,
				171,
				166,
				163,
				176,
				175,
				174
			}, 202);
			// Filter entry 4 is preselected in wide mode or when the caller asks for the alternate
			// filter.
			if (IsWideMode || useAlternateFilter)
			{
				OpenFileDialog.FilterIndex = 4;
			}
			DialogResult dialogResult = OpenFileDialog.ShowDialog();
			if (dialogResult == DialogResult.OK)
			{
				string directoryName = Path.GetDirectoryName(OpenFileDialog.FileName);
				if (!string.IsNullOrEmpty(directoryName))
				{
					OpenFileDialog.InitialDirectory = directoryName;
				}
				// Returns every selected name, or null when the dialog is not confirmed.
				return OpenFileDialog.FileNames;
			}
			return null;
		}
		/// <summary>
		/// Opens each chosen file into tabControl with load flags 1 under a wait cursor. Escape
		/// held down stops after the current file. The cursor is restored and the toolbar refreshed
		/// afterwards.
		/// </summary>
		public void OpenFilesCommand(TabContainer tabControl)
		{
			string[] fileNames = ShowOpenDialog();
			if (fileNames != null)
			{
				Cursor cursor1 = UiHelper.SetCursor(Cursors.WaitCursor);
				foreach (string file in fileNames)
				{
					OpenDocument(tabControl, file, 1);
					int num = UiHelper.GetAsyncKeyState(27);
					if (num != 0)
					{
						break;
					}
				}
				RefreshToolbarState();
				UiHelper.SetCursor(cursor1);
			}
		}
		private void OnOpenFilesClick(object sender, EventArgs e)
		{
			OpenFilesCommand(ActiveTabControl);
		}
		/// <summary>
		/// Writes the editor's document to fileName and makes that its name on success. Returns
		/// false for a null editor or when neither a "Text" nor a "Table" view tab is selected.
		/// </summary>
		internal bool ReplaceDocumentFile(XmlGridEditor editor, string fileName)
		{
			bool result = false;
			if (editor != null)
			{
				// When OverwriteReadOnly is set, the read-only attribute of an existing target is
				// cleared first; the other attributes are kept.
				if (DocumentModel.OverwriteReadOnly && File.Exists(fileName))
				{
					FileAttributes attributes = File.GetAttributes(fileName);
					if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						attributes &= ~FileAttributes.ReadOnly;
						File.SetAttributes(fileName, attributes);
					}
				}
				Cursor cursor1 = UiHelper.SetCursor(Cursors.WaitCursor);
				// The rename test ignores case, so saving to the same path in different case does
				// not count as a new name.
				bool fileNameChanged = !string.Equals(editor.DocumentText, fileName, StringComparison.OrdinalIgnoreCase);
				string selectedView = editor.TabHost.SelectedTab.Name;
				if (selectedView == "Text")
				{
					// Saving under a new name closes any other tab showing the target file,
					// forced, without a save prompt.
					if (fileNameChanged)
					{
						TabPage existingTab = MainPanel.FindTab(fileName);
						if (existingTab != null)
						{
							TryCloseTab(existingTab, true);
						}
					}
					// The rename is recorded after a Dispatcher mark. Success keeps it and clears
					// the mark; failure rolls back to the mark, so the editor keeps its old name.
					Dispatcher.Mark();
					Dispatcher.RecordAction(editor, EditCommand.RenameAction, new object[] { fileName });
					// SaveText can change fileName through ref, and the returned name is what the
					// editor keeps.
					result = editor.SaveText(ref fileName);
					if (result)
					{
						editor.DocumentText = fileName;
						ActiveTabControl.SelectedTab.ToolTipText = fileName;
						Dispatcher.ClearMark();
					}
					else
					{
						Dispatcher.Rollback();
					}
				}
				if (selectedView == "Table")
				{
					// With NormalizeSpaceOnSave, the document is re-indented with the scheme's
					// indent settings while grid drawing is suspended.
					if (editor.Scheme.NormalizeSpaceOnSave)
					{
						UiHelper.SuspendDrawing(editor.Grid);
						editor.ApplyIndent(editor.Scheme.IndentChar, editor.Scheme.IndentCount, editor.Scheme.LineBreak);
						UiHelper.ResumeDrawing(editor.Grid);
					}
					if (fileNameChanged)
					{
						TabPage existingTab = MainPanel.FindTab(fileName);
						if (existingTab != null)
						{
							TryCloseTab(existingTab, true);
						}
					}
					Dispatcher.Mark();
					Dispatcher.RecordAction(editor, EditCommand.RenameAction, new object[] { fileName });
					result = editor.Save(ref fileName);
					if (result)
					{
						editor.DocumentText = fileName;
						ActiveTabControl.SelectedTab.ToolTipText = fileName;
						Dispatcher.ClearMark();
					}
					else
					{
						Dispatcher.Rollback();
					}
				}
				// Only a successful write that leaves the editor unmodified sets a boundary in its
				// host.
				if (!editor.IsModified)
				{
					if (result)
					{
						editor.Host.MarkBoundary();
					}
				}
				UiHelper.SetCursor(cursor1);
				return result;
			}
			return result;
		}
		public void OnSaveClick(object sender, EventArgs e)
		{
			SaveTab(GetActiveTab(), false);
		}
		private void OnSaveAsClick(object sender, EventArgs e)
		{
			SaveTab(GetActiveTab(), true);
		}
		/// <summary>
		/// Saves every tab on the active side, last to first. Results are ignored, so a failed or
		/// cancelled save does not stop the rest.
		/// </summary>
		private void OnSaveAllClick(object sender, EventArgs e)
		{
			for (int j = ActiveTabControl.TabCount - 1; j >= 0; j--)
			{
				XmlGridEditor packageTabPanel = GetTabForPage(ActiveTabControl.TabPages[j]);
				SaveTab(packageTabPanel, false);
			}
		}
		/// <summary>
		/// Returns true for a null editor or a successful save. With saveAs, the dialog starts at
		/// the document's folder and name; a failed write returns false.
		/// </summary>
		private bool SaveTab(XmlGridEditor editor, bool saveAs)
		{
			bool result = true;
			if (editor != null)
			{
				if (saveAs)
				{
					string initialFolder = Path.GetDirectoryName(editor.DocumentText);
					SaveFileDialog.InitialDirectory = initialFolder;
					SaveFileDialog.FileName = UiHelper.GetFileName(editor.DocumentText);
					DialogResult dialogResult = SaveFileDialog.ShowDialog();
					if (dialogResult == DialogResult.OK)
					{
						string newFileName = SaveFileDialog.FileName;
						if (!ReplaceDocumentFile(editor, newFileName))
						{
							return false;
						}
					}
					else
					{
						// Cancelling Save As counts as a failure, for a new document too.
						return false;
					}
				}
				else
				{
					string configFile = editor.DocumentText;
					// A document whose file exists is written in place, falling back to Save As if
					// that write fails. A document without a file goes to Save As directly.
					if (File.Exists(configFile))
					{
						result = (ReplaceDocumentFile(editor, configFile) || SaveTab(editor, true));
					}
					else
					{
						result = SaveTab(editor, true);
					}
				}
				// In split mode, saving the active editor refreshes its error list when it is the
				// left pane's document. When the left pane's document lists it among its
				// SchemaEntries, that document is revalidated instead: its editor is closed in
				// table view, and validated asynchronously in text view.
				if (IsSplitMode)
				{
					if (editor == GetActiveTab())
					{
						XmlGridEditor packageTabPanel = LeftPane.ActiveEditor;
						if (packageTabPanel == editor)
						{
							editor.Model.RefreshErrorList(ItemsTertiary);
						}
						else
						{
							if (packageTabPanel != null && packageTabPanel.Model.SchemaEntries.Contains(editor))
							{
								if (packageTabPanel.IsTableView)
								{
									packageTabPanel.CloseEditor(false);
								}
								else
								{
									packageTabPanel.Buffer.ValidateDocumentAsync();
								}
							}
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Creates an untitled UTF-16 XML document. The template is encoded to bytes and loaded
		/// from memory under a unique name, and the AddCountLine action records kind 1. The UTF-8,
		/// UTF-32, text and JSON commands below follow the same pattern with kinds 0, 2, 4 and 3.
		/// </summary>
		internal void OnInsertXmlUtf16Click(object sender, EventArgs e)
		{
			string templateText = "<?xml version=\"1.0\" encoding=\"UTF-16\"?>\r\n<Root>\r\n\t<Element>value</Element>\r\n</Root>";
			string layoutName = MainPanel.GetUniqueName();
			HideSearchPanel();
			byte[] templateBytes = Encoding.Unicode.GetBytes(templateText);
			using (MemoryStream ms = new MemoryStream(templateBytes))
			{
				XmlGridEditor packageTabPanel = ActiveTabControl.Load(ms, Encoding.Unicode, layoutName, false);
				if (packageTabPanel != null)
				{
					Dispatcher.RecordAction(packageTabPanel, EditCommand.AddCountLine, new object[] { 1 });
				}
			}
		}
		internal void OnInsertXmlUtf8Click(object sender, EventArgs e)
		{
			string templateText = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<Root>\r\n\t<Element>value</Element>\r\n</Root>";
			string layoutName = MainPanel.GetUniqueName();
			HideSearchPanel();
			byte[] templateBytes = Encoding.UTF8.GetBytes(templateText);
			using (MemoryStream ms = new MemoryStream(templateBytes))
			{
				XmlGridEditor packageTabPanel = ActiveTabControl.Load(ms, Encoding.UTF8, layoutName, false);
				if (packageTabPanel != null)
				{
					Dispatcher.RecordAction(packageTabPanel, EditCommand.AddCountLine, new object[] { 0 });
				}
			}
		}
		/// <summary>
		/// Despite its name, creates a new untitled UTF-32 XML document.
		/// </summary>
		internal void LoadOpenDocuments(object sender, EventArgs e)
		{
			string templateText = "<?xml version=\"1.0\" encoding=\"UTF-32\"?>\r\n<Root>\r\n\t<Element>value</Element>\r\n</Root>";
			string layoutName = MainPanel.GetUniqueName();
			HideSearchPanel();
			byte[] templateBytes = Encoding.UTF32.GetBytes(templateText);
			using (MemoryStream ms = new MemoryStream(templateBytes))
			{
				XmlGridEditor packageTabPanel = ActiveTabControl.Load(ms, Encoding.UTF32, layoutName, false);
				if (packageTabPanel != null)
				{
					Dispatcher.RecordAction(packageTabPanel, EditCommand.AddCountLine, new object[] { 2 });
				}
			}
		}
		internal void OnInsertTextClick(object sender, EventArgs e)
		{
			CreateTextTab("");
		}
		/// <summary>
		/// Creates a text document from text, loaded as UTF-8 with the last Load argument true,
		/// unlike the XML and JSON templates. It hides all panels, not only the search panel. The
		/// focus and Tag value of 1 go to whichever editor is active after the load, and that
		/// editor is returned.
		/// </summary>
		internal XmlGridEditor CreateTextTab(string text)
		{
			string layoutName = MainPanel.GetUniqueName("txt");
			HideAllPanels();
			byte[] textBytes = Encoding.UTF8.GetBytes(text);
			using (MemoryStream ms = new MemoryStream(textBytes))
			{
				XmlGridEditor packageTabPanel = ActiveTabControl.Load(ms, Encoding.UTF8, layoutName, true);
				if (packageTabPanel != null)
				{
					Dispatcher.RecordAction(packageTabPanel, EditCommand.AddCountLine, new object[] { 4 });
				}
			}
			XmlGridEditor activeEditor = GetActiveTab();
			if (activeEditor != null)
			{
				activeEditor.Buffer.Focus();
				activeEditor.Buffer.Tag = 1;
			}
			return activeEditor;
		}
		internal void OnInsertJsonClick(object sender, EventArgs e)
		{
			string templateText = "{\r\n\t\"Element\":\"\"\r\n}";
			string layoutName = MainPanel.GetUniqueName("json");
			HideSearchPanel();
			byte[] templateBytes = Encoding.UTF8.GetBytes(templateText);
			using (MemoryStream ms = new MemoryStream(templateBytes))
			{
				XmlGridEditor packageTabPanel = ActiveTabControl.Load(ms, Encoding.UTF8, layoutName, false);
				if (packageTabPanel != null)
				{
					Dispatcher.RecordAction(packageTabPanel, EditCommand.AddCountLine, new object[] { 3 });
				}
			}
		}
		/// <summary>
		/// Returns the side holding page. A page found on neither side falls back to the left side;
		/// only a null page gives null.
		/// </summary>
		public TabContainer GetOwningTabControl(TabPage page)
		{
			TabContainer result;
			if (page == null)
			{
				result = null;
			}
			else
			{
				TabContainer packageTabC = MainPanel.LeftTabs;
				TabContainer fileTabC = MainPanel.RightTabs;
				if (packageTabC.TabPages.Contains(page))
				{
					result = packageTabC;
				}
				else
				{
					if (fileTabC.TabPages.Contains(page))
					{
						result = fileTabC;
					}
					else
					{
						result = packageTabC;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Lets each collaborator that exists drop its references to the closed editor.
		/// CurrentEntry is cleared only when it is this editor.
		/// </summary>
		internal void NotifyClosed(XmlGridEditor closedEditor)
		{
			if (documentTabs != null)
			{
				documentTabs.ReleaseTable(closedEditor);
			}
			if (recentFileList != null)
			{
				recentFileList.OnNodeChanged(closedEditor);
			}
			if (tabWatcher != null)
			{
				tabWatcher.ClearDocumentIfCurrent(closedEditor);
			}
			if (LeftPane != null)
			{
				LeftPane.DocumentClosed(closedEditor);
			}
			if (AssemblyTree != null)
			{
				AssemblyTree.DocumentClosed(closedEditor);
			}
			if (CurrentEntry == closedEditor)
			{
				CurrentEntry = null;
			}
			if (tabCollection != null)
			{
				tabCollection.ClearIfCurrent(closedEditor);
			}
			if (tabNotifierExtra != null)
			{
				tabNotifierExtra.DocumentClosed(closedEditor);
			}
		}
		/// <summary>
		/// Removes page from its side and disposes it, then the editor. The ref parameters null the
		/// caller's variables. Nothing happens when page is null, so the editor is then not
		/// disposed.
		/// </summary>
		private void RemoveTab(ref TabPage page, ref XmlGridEditor editor)
		{
			if (page != null)
			{
				if (recentFileList != null)
				{
					recentFileList.RemoveResult(editor);
				}
				TabContainer packageTabC = GetOwningTabControl(page);
				if (packageTabC != null)
				{
					packageTabC.TabPages.Remove(page);
					// Mono's tab control keeps the index of a removed selected page and leaves the
					// page now at it hidden.
					packageTabC.SelectedTab?.Show();
				}
				page.Dispose();
				page = null;
				if (editor != null)
				{
					editor.Dispose();
					editor = null;
				}
			}
		}
		public bool CloseTab(TabPage page)
		{
			return TryCloseTab(page, false);
		}
		/// <summary>
		/// Closes the tab of page. Unless force is set, a document with unsaved changes is offered
		/// for saving first: Cancel, or a save that fails, keeps the tab and returns false.
		/// </summary>
		public bool TryCloseTab(TabPage page, bool force)
		{
			if (page == null)
			{
				return false;
			}
			// GetTabForPage can return null; the tab is still removed, without a prompt.
			XmlGridEditor editor = GetTabForPage(page);
			if (editor != null && !force)
			{
				// Same unsaved test as ConfirmSaveOnClose.
				bool isUnsaved = (editor.HasUnsavedChanges && !editor.IsReadOnlyView) || (editor.IsModified && (!editor.HasUnsavedChanges || !editor.IsReadOnlyView));
				if (isUnsaved)
				{
					DialogResult dlgResult = UiHelper.ShowMessage(16, "Close", "Save changes to '" + editor.DocumentText + "'?", MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button3);
					if (dlgResult == DialogResult.Cancel)
					{
						return false;
					}
					if (dlgResult == DialogResult.Yes && !SaveTab(editor, false))
					{
						return false;
					}
				}
			}
			editor?.StopWorker();
			// The side is looked up before RemoveTab, because after that call page is null and the
			// lookup would return null.
			TabContainer tabControl = GetOwningTabControl(page);
			RemoveTab(ref page, ref editor);
			RefreshToolbarState();
			// The pair shown by an open split has changed, so its comparison is redone.
			if (tabControl != null && tabControl.ParentPanel.IsSplit)
			{
				tabControl.ParentPanel.RefreshComparison();
				tabControl.ParentPanel.LeftPane.Refresh();
			}
			return true;
		}
		/// <summary>
		/// Closes the tabs of both sides, from the last; stops at the first tab kept open.
		/// </summary>
		private void CloseAllTabs(object sender, EventArgs e)
		{
			// The right side is emptied before the left, so a tab kept open on the right leaves
			// the whole left side untouched.
			TabContainer[] sides = { MainPanel.RightTabs, MainPanel.LeftTabs };
			foreach (TabContainer side in sides)
			{
				for (int j = side.TabCount - 1; j >= 0; j--)
				{
					if (!TryCloseTab(side.TabPages[j], false))
					{
						return;
					}
				}
			}
		}
		/// <summary>
		/// Closes the selected tab of the active side, from the File menu or the tab menu.
		/// </summary>
		private void OnEditorMenuItem1Click(object sender, EventArgs e)
		{
			TryCloseTab(ActiveTabControl.SelectedTab, false);
		}
		/// <summary>
		/// Closes every other tab of the active side.
		/// </summary>
		private void OnEditorMenuItem2Click(object sender, EventArgs e)
		{
			TabContainer tabControl = ActiveTabControl;
			// The tab to keep is captured before the loop, because closing tabs changes
			// SelectedTab.
			TabPage keep = tabControl.SelectedTab;
			for (int j = tabControl.TabCount - 1; j >= 0; j--)
			{
				if (tabControl.TabPages[j] != keep && !TryCloseTab(tabControl.TabPages[j], false))
				{
					return;
				}
			}
		}
		/// <summary>
		/// Opens files sent by a second copy of the program or given on the command line, in the
		/// active side. Holding Escape stops opening the rest.
		/// </summary>
		internal void OpenFilesFromList(string[] fileNames)
		{
			foreach (string file in fileNames)
			{
				// A relative name is made absolute, as validation matches errors to documents by
				// their full path.
				OpenDocument(ActiveTabControl, File.Exists(file) ? Path.GetFullPath(file) : file, 1);
				if (UiHelper.GetAsyncKeyState(27) != 0)
				{
					break;
				}
			}
			RefreshToolbarState();
			// Restoring a minimized window and activating it brings the form forward after files
			// arrive from elsewhere.
			if (WindowState == FormWindowState.Minimized)
			{
				WindowState = FormWindowState.Normal;
			}
			Activate();
		}
		/// <summary>
		/// Scripts run only at level 1: the run item and the panel's run buttons follow the level.
		/// </summary>
		private void UpdateEnabledState()
		{
			ToggleTopmostMenuItem.Enabled = PageIndex == 1;
			MainPanel.UpdateRunButtons();
		}
	}
}
