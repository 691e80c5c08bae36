using System;
using System.Windows.Forms;

namespace XmlEditor
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Layout stays suspended until every control is added, then runs once.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.MainMenu = new System.Windows.Forms.MenuStrip();
			this.ClearRecentMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuFile = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuHelp = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
			this.NewMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
			this.NewMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.NewMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
			this.NewMenuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.ShowToolbarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuFileOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.RecentFilesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.AboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.FileMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.MenuEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.FileMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuEditCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuEditPaste = new System.Windows.Forms.ToolStripMenuItem();
			this.FileMenuItem10 = new System.Windows.Forms.ToolStripMenuItem();
			this.ContextSeparatorTop = new System.Windows.Forms.ToolStripSeparator();
			this.ToggleTopmostMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.StateItem = new System.Windows.Forms.ToolStripMenuItem();
			this.FileMenuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.FileMenuItem15 = new System.Windows.Forms.ToolStripMenuItem();
			this.FileMenuSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.FileMenuItem17 = new System.Windows.Forms.ToolStripMenuItem();
			this.ErrorLog = new System.Windows.Forms.ToolStripSeparator();
			this.MenuEditDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.TopMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.UndoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.RedoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.EditMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.CutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.CopyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.PasteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.EditMenuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.EditMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
			this.EditMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
			this.EditMenuItem10 = new System.Windows.Forms.ToolStripMenuItem();
			this.EditMenuSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.EditMenuItem12 = new System.Windows.Forms.ToolStripMenuItem();
			this.ToggleSplitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ToggleLockMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SubMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.SubMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
			this.SubMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.EditMenuSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.EditMenuItem15 = new System.Windows.Forms.ToolStripMenuItem();
			this.ContextSeparatorBottom = new System.Windows.Forms.ToolStripMenuItem();
			this.EditMenuSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.EditMenuItem18 = new System.Windows.Forms.ToolStripMenuItem();
			this.TopMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
			this.OptionsMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.OptionsMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.TrayMenuSeparator = new System.Windows.Forms.ToolStripMenuItem();
			this.PrintMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.OptionsMenuSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.FileAssociationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.TopMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.ResetLayoutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.LayoutMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.LayoutMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.ZoomOutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ZoomResetMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.LayoutMenuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.PreviewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ViewMenuItem = new System.Windows.Forms.ToolStripSeparator();
			this.LayoutMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
			this.LayoutMenuItem10 = new System.Windows.Forms.ToolStripMenuItem();
			this.ZoomInMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.HelpMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.HelpMenuSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.HelpMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
			this.HelpMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.SaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.EditorContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.EditorMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.EditorMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.EditorMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.EditorMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.EditorMenuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.ToggleCompactMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ToggleCompactSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.EditorMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
			this.ShowStatusBarMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.AddressPanel = new XmlEditor.ActionButton();
			this.SearchBox = new System.Windows.Forms.TextBox();
			this.TrayContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.TrayUndoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.TrayRedoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.TrayMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.DetailsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.TrayCopyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SortByNameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.LanguageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.TrayMenuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.SortBySizeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ListContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.ContextProperties = new System.Windows.Forms.ToolStripMenuItem();
			this.ContextRefresh = new System.Windows.Forms.ToolStripMenuItem();
			this.ContextSelectAll = new System.Windows.Forms.ToolStripMenuItem();
			this.flatMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.TrayMenuOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.CheckUpdatesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ContextCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.ContextRename = new System.Windows.Forms.ToolStripMenuItem();
			this.tabMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.TreeMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.HelpTopicsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.TreeMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
			this.TreeMenuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.ContextOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.ContextSendTo = new System.Windows.Forms.ToolStripMenuItem();
			this.ItemContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.AssemblyMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.AssemblyMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.TrayMenuSettings = new System.Windows.Forms.ToolStripMenuItem();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.ToolTipHelper = new System.Windows.Forms.ToolTip(this.components);
			this.ItemsPrimary = new XmlEditor.IdentifiedPanel();
			this.SearchButton = new System.Windows.Forms.Button();
			this.ItemsTertiary = new XmlEditor.DropDownList2();
			this.OutputList = new XmlEditor.DropDownList2();
			this.ItemsSecondary = new XmlEditor.DropDownList2();
			this.ToolPanel = new XmlEditor.IdentifiedPanel();
			this.LeftPane = new NodeTreeView();
			this.TreePanel = new XmlEditor.IdentifiedPanel();
			this.AssemblyTree = new NodeTreeView();
			this.MainMenu.SuspendLayout();
			this.EditorContextMenu.SuspendLayout();
			this.TrayContextMenu.SuspendLayout();
			this.ListContextMenu.SuspendLayout();
			this.contextMenu.SuspendLayout();
			this.ItemContextMenu.SuspendLayout();
			this.ItemsPrimary.SuspendLayout();
			this.ToolPanel.SuspendLayout();
			this.TreePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// MainMenu
			// 
			this.MainMenu.Dock = System.Windows.Forms.DockStyle.None;
			this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.ClearRecentMenuItem,
			this.TopMenuItem2,
			this.TopMenuItem3,
			this.TopMenuItem4,
			this.ZoomInMenuItem});
			this.MainMenu.Location = new System.Drawing.Point(0, 0);
			this.MainMenu.Name = "MainMenu";
			this.MainMenu.Size = new System.Drawing.Size(327, 24);
			this.MainMenu.TabIndex = 13;
			this.MainMenu.Text = UiHelper.Decode(new byte[] { 147, 187, 176, 171, 141, 170, 172, 183, 174, 147, 191, 183, 176 }, 222);
			// 
			// ClearRecentMenuItem
			// 
			this.ClearRecentMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.MenuFile,
			this.MenuFileOpen,
			this.RecentFilesMenuItem,
			this.AboutMenuItem,
			this.FileMenuSeparator1,
			this.MenuEdit,
			this.FileMenuItem7,
			this.MenuEditCopy,
			this.MenuEditPaste,
			this.FileMenuItem10,
			this.ContextSeparatorTop,
			this.ToggleTopmostMenuItem,
			this.StateItem,
			this.FileMenuSeparator2,
			this.FileMenuItem15,
			this.FileMenuSeparator3,
			this.FileMenuItem17,
			this.ErrorLog,
			this.MenuEditDelete});
			this.ClearRecentMenuItem.Name = "ClearRecentMenuItem";
			this.ClearRecentMenuItem.Size = new System.Drawing.Size(37, 20);
			this.ClearRecentMenuItem.Text = UiHelper.Decode(new byte[] { 1, 97, 78, 75, 66 }, 39);
			this.ClearRecentMenuItem.DropDownOpening += new System.EventHandler(this.RefreshMenuStates);
			// 
			// MenuFile
			// 
			this.MenuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.MenuHelp,
			this.MenuHelpAbout,
			this.NewMenuItem3,
			this.NewMenuSeparator1,
			this.NewMenuItem5,
			this.NewMenuSeparator2,
			this.ShowToolbarMenuItem});
			this.MenuFile.Name = "MenuFile";
			this.MenuFile.Size = new System.Drawing.Size(273, 22);
			this.MenuFile.Text = UiHelper.Decode(new byte[] { 220, 180, 159, 141 }, 250);
			// 
			// MenuHelp
			// 
			this.MenuHelp.Name = "MenuHelp";
			this.MenuHelp.ShortcutKeys = System.Windows.Forms.Keys.N | System.Windows.Forms.Keys.Control;
			this.MenuHelp.Size = new System.Drawing.Size(186, 22);
			this.MenuHelp.Text = UiHelper.Decode(new byte[] { 74, 52, 1, 0, 76, 68, 57, 56, 42, 65, 93, 90, 69 }, 108);
			this.MenuHelp.Click += new System.EventHandler(this.OnInsertXmlUtf16Click);
			// 
			// MenuHelpAbout
			// 
			this.MenuHelpAbout.Name = "MenuHelpAbout";
			this.MenuHelpAbout.Size = new System.Drawing.Size(186, 22);
			this.MenuHelpAbout.Text = UiHelper.Decode(new byte[] { 153, 231, 172, 173, 225, 233, 148, 149, 135, 236, 249, 232 }, 193);
			this.MenuHelpAbout.Click += new System.EventHandler(this.OnInsertXmlUtf8Click);
			// 
			// NewMenuItem3
			// 
			this.NewMenuItem3.Name = "NewMenuItem3";
			this.NewMenuItem3.Size = new System.Drawing.Size(186, 22);
			this.NewMenuItem3.Text = UiHelper.Decode(new byte[] { 138, 191, 244, 190, 242, 250, 135, 134, 148, 255, 225, 224, 251 }, 210);
			this.NewMenuItem3.Click += new System.EventHandler(this.LoadOpenDocuments);
			// 
			// NewMenuSeparator1
			// 
			this.NewMenuSeparator1.Name = "NewMenuSeparator1";
			this.NewMenuSeparator1.Size = new System.Drawing.Size(183, 6);
			// 
			// NewMenuItem5
			// 
			this.NewMenuItem5.Name = "NewMenuItem5";
			this.NewMenuItem5.ShortcutKeys = System.Windows.Forms.Keys.W | System.Windows.Forms.Keys.Control;
			this.NewMenuItem5.Size = new System.Drawing.Size(186, 22);
			this.NewMenuItem5.Text = UiHelper.Decode(new byte[] { 40, 90, 118, 122, 46, 38, 91, 90, 72, 35, 54, 39 }, 14);
			this.NewMenuItem5.Click += new System.EventHandler(this.OnInsertTextClick);
			// 
			// NewMenuSeparator2
			// 
			this.NewMenuSeparator2.Name = "NewMenuSeparator2";
			this.NewMenuSeparator2.Size = new System.Drawing.Size(183, 6);
			// 
			// ShowToolbarMenuItem
			// 
			this.ShowToolbarMenuItem.Name = "ShowToolbarMenuItem";
			this.ShowToolbarMenuItem.ShortcutKeys = System.Windows.Forms.Keys.J | System.Windows.Forms.Keys.Control;
			this.ShowToolbarMenuItem.Size = new System.Drawing.Size(186, 22);
			this.ShowToolbarMenuItem.Text = UiHelper.Decode(new byte[] { 234, 134, 191, 163, 162, 236, 228, 153, 152, 138, 225, 244, 229 }, 204);
			this.ShowToolbarMenuItem.Click += new System.EventHandler(this.OnInsertJsonClick);
			// 
			// MenuFileOpen
			// 
			this.MenuFileOpen.Name = "MenuFileOpen";
			this.MenuFileOpen.ShortcutKeys = System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Control;
			this.MenuFileOpen.Size = new System.Drawing.Size(273, 22);
			this.MenuFileOpen.Text = UiHelper.Decode(new byte[] { 87, 62, 1, 20, 31, 95, 95, 95 }, 113);
			this.MenuFileOpen.Click += new System.EventHandler(this.OnOpenFilesClick);
			// 
			// RecentFilesMenuItem
			// 
			this.RecentFilesMenuItem.Enabled = false;
			this.RecentFilesMenuItem.Name = "RecentFilesMenuItem";
			this.RecentFilesMenuItem.Size = new System.Drawing.Size(273, 22);
			this.RecentFilesMenuItem.Text = UiHelper.Decode(new byte[] { 135, 184, 173, 166, 232, 238, 154, 173, 171, 173, 166, 188, 232, 142, 161, 164, 173 }, 200);
			this.RecentFilesMenuItem.DropDownOpening += new System.EventHandler(this.SyncRecentMenuItems);
			// 
			// AboutMenuItem
			// 
			this.AboutMenuItem.Enabled = false;
			this.AboutMenuItem.Name = "AboutMenuItem";
			this.AboutMenuItem.Size = new System.Drawing.Size(273, 22);
			this.AboutMenuItem.Text = UiHelper.Decode(new byte[] { 248, 199, 210, 217, 151, 145, 241, 214, 193, 216, 194, 197, 222, 195, 210, 151, 241, 222, 219, 210 }, 183);
			this.AboutMenuItem.DropDownOpening += new System.EventHandler(this.SyncBookmarkMenuItems);
			// 
			// FileMenuSeparator1
			// 
			this.FileMenuSeparator1.Name = "FileMenuSeparator1";
			this.FileMenuSeparator1.Size = new System.Drawing.Size(270, 6);
			// 
			// MenuEdit
			// 
			this.MenuEdit.Name = "MenuEdit";
			this.MenuEdit.ShortcutKeys = System.Windows.Forms.Keys.F4 | System.Windows.Forms.Keys.Control;
			this.MenuEdit.Size = new System.Drawing.Size(273, 22);
			this.MenuEdit.Text = UiHelper.Decode(new byte[] { 108, 9, 38, 37, 57, 47 }, 74);
			this.MenuEdit.Click += new System.EventHandler(this.OnEditorMenuItem1Click);
			// 
			// FileMenuItem7
			// 
			this.FileMenuItem7.Name = "FileMenuItem7";
			this.FileMenuItem7.Size = new System.Drawing.Size(273, 22);
			this.FileMenuItem7.Text = UiHelper.Decode(new byte[] { 52, 81, 27, 24, 4, 18, 87, 54, 27, 27 }, 119);
			this.FileMenuItem7.Click += new System.EventHandler(this.CloseAllTabs);
			// 
			// MenuEditCopy
			// 
			this.MenuEditCopy.Name = "MenuEditCopy";
			this.MenuEditCopy.ShortcutKeys = System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Control;
			this.MenuEditCopy.Size = new System.Drawing.Size(273, 22);
			this.MenuEditCopy.Text = UiHelper.Decode(new byte[] { 5, 55, 112, 32, 51 }, 86);
			this.MenuEditCopy.Click += new System.EventHandler(this.OnSaveClick);
			// 
			// MenuEditPaste
			// 
			this.MenuEditPaste.Name = "MenuEditPaste";
			this.MenuEditPaste.ShortcutKeys = System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Control;
			this.MenuEditPaste.Size = new System.Drawing.Size(273, 22);
			this.MenuEditPaste.Text = UiHelper.Decode(new byte[] { 80, 37, 23, 0, 19, 86, 55, 5, 88, 88, 88 }, 118);
			this.MenuEditPaste.Click += new System.EventHandler(this.OnSaveAsClick);
			// 
			// FileMenuItem10
			// 
			this.FileMenuItem10.Name = "FileMenuItem10";
			this.FileMenuItem10.Size = new System.Drawing.Size(273, 22);
			this.FileMenuItem10.Text = UiHelper.Decode(new byte[] { 241, 195, 212, 199, 130, 132, 227, 206, 206 }, 162);
			this.FileMenuItem10.Click += new System.EventHandler(this.OnSaveAllClick);
			// 
			// ContextSeparatorTop
			// 
			this.ContextSeparatorTop.Name = "ContextSeparatorTop";
			this.ContextSeparatorTop.Size = new System.Drawing.Size(270, 6);
			// 
			// ToggleTopmostMenuItem
			// 
			this.ToggleTopmostMenuItem.Enabled = false;
			this.ToggleTopmostMenuItem.Name = "ToggleTopmostMenuItem";
			this.ToggleTopmostMenuItem.ShortcutKeys = System.Windows.Forms.Keys.R | System.Windows.Forms.Keys.Alt;
			this.ToggleTopmostMenuItem.Size = new System.Drawing.Size(273, 22);
			this.ToggleTopmostMenuItem.Text = UiHelper.Decode(new byte[] { 115, 7, 84, 79, 1, 82, 66, 83, 72, 81, 85, 15, 15, 15 }, 33);
			this.ToggleTopmostMenuItem.Click += new System.EventHandler(this.OnBrowseClick);
			// 
			// StateItem
			// 
			this.StateItem.Name = "StateItem";
			this.StateItem.ShortcutKeys = System.Windows.Forms.Keys.F8;
			this.StateItem.Size = new System.Drawing.Size(273, 22);
			this.StateItem.Text = UiHelper.Decode(new byte[] { 188, 155, 142, 157, 155, 207, 157, 138, 140, 128, 157, 139, 134, 129, 136, 207, 156, 140, 157, 134, 159, 155 }, 239);
			this.StateItem.Click += new System.EventHandler(this.OnStartClick);
			// 
			// FileMenuSeparator2
			// 
			this.FileMenuSeparator2.Name = "FileMenuSeparator2";
			this.FileMenuSeparator2.Size = new System.Drawing.Size(270, 6);
			// 
			// FileMenuItem15
			// 
			this.FileMenuItem15.Name = "FileMenuItem15";
			this.FileMenuItem15.ShortcutKeys = System.Windows.Forms.Keys.E | System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Control;
			this.FileMenuItem15.Size = new System.Drawing.Size(273, 22);
			this.FileMenuItem15.Text = UiHelper.Decode(new byte[] { 38, 25, 12, 7, 73, 42, 6, 7, 29, 8, 0, 7, 0, 7, 14, 73, 47, 6, 5, 13, 79, 12, 27 }, 105);
			this.FileMenuItem15.Click += new System.EventHandler(this.OnReloadRequested);
			// 
			// FileMenuSeparator3
			// 
			this.FileMenuSeparator3.Name = "FileMenuSeparator3";
			this.FileMenuSeparator3.Size = new System.Drawing.Size(270, 6);
			// 
			// FileMenuItem17
			// 
			this.FileMenuItem17.Name = "FileMenuItem17";
			this.FileMenuItem17.ShortcutKeys = System.Windows.Forms.Keys.I | System.Windows.Forms.Keys.Control;
			this.FileMenuItem17.Size = new System.Drawing.Size(273, 22);
			this.FileMenuItem17.Text = UiHelper.Decode(new byte[] { 166, 179, 178, 222, 216, 151, 144, 152, 145, 140, 147, 159, 138, 151, 145, 144 }, 254);
			this.FileMenuItem17.ToolTipText = "This information is created when a file is loaded.";
			this.FileMenuItem17.Click += new System.EventHandler(this.BuildDiagnosticsReport);
			// 
			// ErrorLog
			// 
			this.ErrorLog.Name = "ErrorLog";
			this.ErrorLog.Size = new System.Drawing.Size(270, 6);
			// 
			// MenuEditDelete
			// 
			this.MenuEditDelete.Name = "MenuEditDelete";
			this.MenuEditDelete.Size = new System.Drawing.Size(273, 22);
			this.MenuEditDelete.Text = UiHelper.Decode(new byte[] { 248, 155, 197, 212, 201 }, 189);
			this.MenuEditDelete.Click += new System.EventHandler(this.CloseForm);
			// 
			// TopMenuItem2
			// 
			this.TopMenuItem2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.UndoMenuItem,
			this.RedoMenuItem,
			this.EditMenuSeparator1,
			this.CutMenuItem,
			this.CopyMenuItem,
			this.PasteMenuItem,
			this.EditMenuSeparator2,
			this.EditMenuItem8,
			this.EditMenuItem9,
			this.EditMenuItem10,
			this.EditMenuSeparator3,
			this.EditMenuItem12,
			this.ToggleSplitMenuItem,
			this.EditMenuSeparator4,
			this.EditMenuItem15,
			this.ContextSeparatorBottom,
			this.EditMenuSeparator5,
			this.EditMenuItem18});
			this.TopMenuItem2.Name = "TopMenuItem2";
			this.TopMenuItem2.Size = new System.Drawing.Size(39, 20);
			this.TopMenuItem2.Text = UiHelper.Decode(new byte[] { 141, 238, 207, 194, 223 }, 171);
			this.TopMenuItem2.DropDownOpening += new System.EventHandler(this.RefreshSessionButtons);
			// 
			// UndoMenuItem
			// 
			this.UndoMenuItem.Enabled = false;
			this.UndoMenuItem.Name = "UndoMenuItem";
			this.UndoMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Z | System.Windows.Forms.Keys.Control;
			this.UndoMenuItem.Size = new System.Drawing.Size(276, 22);
			this.UndoMenuItem.Text = UiHelper.Decode(new byte[] { 252, 143, 180, 190, 181 }, 218);
			this.UndoMenuItem.Click += new System.EventHandler(this.OnEditorOrHostClick);
			// 
			// RedoMenuItem
			// 
			this.RedoMenuItem.Enabled = false;
			this.RedoMenuItem.Name = "RedoMenuItem";
			this.RedoMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Y | System.Windows.Forms.Keys.Control;
			this.RedoMenuItem.Size = new System.Drawing.Size(276, 22);
			this.RedoMenuItem.Text = UiHelper.Decode(new byte[] { 213, 161, 150, 151, 156 }, 243);
			this.RedoMenuItem.Click += new System.EventHandler(this.OnEditorOrHostSecondary);
			// 
			// EditMenuSeparator1
			// 
			this.EditMenuSeparator1.Name = "EditMenuSeparator1";
			this.EditMenuSeparator1.Size = new System.Drawing.Size(273, 6);
			// 
			// CutMenuItem
			// 
			this.CutMenuItem.Enabled = false;
			this.CutMenuItem.Name = "CutMenuItem";
			this.CutMenuItem.ShortcutKeys = System.Windows.Forms.Keys.X | System.Windows.Forms.Keys.Control;
			this.CutMenuItem.Size = new System.Drawing.Size(276, 22);
			this.CutMenuItem.Text = UiHelper.Decode(new byte[] { 37, 19, 64, 18 }, 102);
			this.CutMenuItem.Click += new System.EventHandler(this.OnSaveRequested2);
			// 
			// CopyMenuItem
			// 
			this.CopyMenuItem.Enabled = false;
			this.CopyMenuItem.Name = "CopyMenuItem";
			this.CopyMenuItem.ShortcutKeys = System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control;
			this.CopyMenuItem.Size = new System.Drawing.Size(276, 22);
			this.CopyMenuItem.Text = UiHelper.Decode(new byte[] { 127, 26, 54, 41, 32 }, 89);
			this.CopyMenuItem.Click += new System.EventHandler(this.OnPasteRequested);
			// 
			// PasteMenuItem
			// 
			this.PasteMenuItem.Enabled = false;
			this.PasteMenuItem.Name = "PasteMenuItem";
			this.PasteMenuItem.ShortcutKeys = System.Windows.Forms.Keys.V | System.Windows.Forms.Keys.Control;
			this.PasteMenuItem.Size = new System.Drawing.Size(276, 22);
			this.PasteMenuItem.Text = UiHelper.Decode(new byte[] { 248, 142, 191, 173, 170, 187 }, 222);
			this.PasteMenuItem.Click += new System.EventHandler(this.OnSelectAllRequested);
			// 
			// EditMenuSeparator2
			// 
			this.EditMenuSeparator2.Name = "EditMenuSeparator2";
			this.EditMenuSeparator2.Size = new System.Drawing.Size(273, 6);
			// 
			// EditMenuItem8
			// 
			this.EditMenuItem8.Name = "EditMenuItem8";
			this.EditMenuItem8.ShortcutKeys = System.Windows.Forms.Keys.F | System.Windows.Forms.Keys.Control;
			this.EditMenuItem8.Size = new System.Drawing.Size(276, 22);
			this.EditMenuItem8.Text = UiHelper.Decode(new byte[] { 106, 69, 66, 72 }, 44);
			this.EditMenuItem8.Visible = false;
			this.EditMenuItem8.Click += new System.EventHandler(this.OnEditMenuItem9Click);
			// 
			// EditMenuItem9
			// 
			this.EditMenuItem9.Name = "EditMenuItem9";
			this.EditMenuItem9.ShortcutKeys = System.Windows.Forms.Keys.H | System.Windows.Forms.Keys.Control;
			this.EditMenuItem9.Size = new System.Drawing.Size(276, 22);
			this.EditMenuItem9.Text = UiHelper.Decode(new byte[] { 53, 85, 122, 125, 119, 51, 114, 125, 119, 51, 65, 118, 99, 127, 114, 112, 118 }, 19);
			this.EditMenuItem9.Click += new System.EventHandler(this.OnEditMenuItem9Click);
			// 
			// EditMenuItem10
			// 
			this.EditMenuItem10.Name = "EditMenuItem10";
			this.EditMenuItem10.ShortcutKeys = System.Windows.Forms.Keys.D | System.Windows.Forms.Keys.Control;
			this.EditMenuItem10.Size = new System.Drawing.Size(276, 22);
			this.EditMenuItem10.Text = UiHelper.Decode(new byte[] { 10, 37, 34, 40, 108, 45, 34, 40, 108, 1, 35, 106, 40, 37, 42, 53 }, 76);
			this.EditMenuItem10.Click += new System.EventHandler(this.OnEditMenuItem10Click);
			// 
			// EditMenuSeparator3
			// 
			this.EditMenuSeparator3.Name = "EditMenuSeparator3";
			this.EditMenuSeparator3.Size = new System.Drawing.Size(273, 6);
			// 
			// EditMenuItem12
			// 
			this.EditMenuItem12.Name = "EditMenuItem12";
			this.EditMenuItem12.ShortcutKeys = System.Windows.Forms.Keys.G | System.Windows.Forms.Keys.Control;
			this.EditMenuItem12.Size = new System.Drawing.Size(276, 22);
			this.EditMenuItem12.Text = UiHelper.Decode(new byte[] { 206, 175, 135, 200, 156, 135, 200, 132, 129, 134, 141, 198, 198, 198 }, 232);
			this.EditMenuItem12.Click += new System.EventHandler(this.OnCloseRequested);
			// 
			// ToggleSplitMenuItem
			// 
			this.ToggleSplitMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.ToggleLockMenuItem,
			this.SubMenuItem2,
			this.SubMenuItem3,
			this.SubMenuItem4});
			this.ToggleSplitMenuItem.Name = "ToggleSplitMenuItem";
			this.ToggleSplitMenuItem.Size = new System.Drawing.Size(276, 22);
			this.ToggleSplitMenuItem.Text = UiHelper.Decode(new byte[] { 213, 177, 156, 156, 152, 158, 146, 129, 152, 128 }, 243);
			// 
			// ToggleLockMenuItem
			// 
			this.ToggleLockMenuItem.Name = "ToggleLockMenuItem";
			this.ToggleLockMenuItem.ShortcutKeys = System.Windows.Forms.Keys.B | System.Windows.Forms.Keys.Control;
			this.ToggleLockMenuItem.Size = new System.Drawing.Size(238, 22);
			this.ToggleLockMenuItem.Text = UiHelper.Decode(new byte[] { 70, 99, 99, 39, 40, 39, 67, 98, 107, 98, 115, 98, 39, 69, 104, 104, 108, 106, 102, 117, 108 }, 7);
			this.ToggleLockMenuItem.Click += new System.EventHandler(this.OnSubMenuItem1Click);
			// 
			// SubMenuItem2
			// 
			this.SubMenuItem2.Name = "SubMenuItem2";
			this.SubMenuItem2.ShortcutKeys = System.Windows.Forms.Keys.F6;
			this.SubMenuItem2.Size = new System.Drawing.Size(238, 22);
			this.SubMenuItem2.Text = UiHelper.Decode(new byte[] { 239, 196, 217, 213, 129, 227, 206, 206, 202, 204, 192, 211, 202 }, 161);
			this.SubMenuItem2.Click += new System.EventHandler(this.OnSubMenuItem2Click);
			// 
			// SubMenuItem3
			// 
			this.SubMenuItem3.Name = "SubMenuItem3";
			this.SubMenuItem3.ShortcutKeys = System.Windows.Forms.Keys.F7;
			this.SubMenuItem3.Size = new System.Drawing.Size(238, 22);
			this.SubMenuItem3.Text = UiHelper.Decode(new byte[] { 178, 144, 135, 148, 139, 141, 151, 145, 194, 160, 141, 141, 137, 143, 131, 144, 137 }, 226);
			this.SubMenuItem3.Click += new System.EventHandler(this.OnSubMenuItem3Click);
			// 
			// SubMenuItem4
			// 
			this.SubMenuItem4.Name = "SubMenuItem4";
			this.SubMenuItem4.Size = new System.Drawing.Size(238, 22);
			this.SubMenuItem4.Text = UiHelper.Decode(new byte[] { 155, 186, 179, 186, 171, 186, 255, 158, 179, 179, 255, 157, 176, 176, 180, 178, 190, 173, 180, 172 }, 223);
			this.SubMenuItem4.Click += new System.EventHandler(this.OnSubMenuItem4Click);
			// 
			// EditMenuSeparator4
			// 
			this.EditMenuSeparator4.Name = "EditMenuSeparator4";
			this.EditMenuSeparator4.Size = new System.Drawing.Size(273, 6);
			// 
			// EditMenuItem15
			// 
			this.EditMenuItem15.Name = "EditMenuItem15";
			this.EditMenuItem15.ShortcutKeys = System.Windows.Forms.Keys.R | System.Windows.Forms.Keys.Control;
			this.EditMenuItem15.Size = new System.Drawing.Size(276, 22);
			this.EditMenuItem15.Text = UiHelper.Decode(new byte[] { 125, 74, 73, 93, 74, 92, 9, 71, 15, 104, 93, 70, 75, 15, 9, 9, 15, 108, 67, 74, 78, 65, 15, 106, 87, 95, 64, 92, 70, 65, 72 }, 47);
			this.EditMenuItem15.Click += new System.EventHandler(this.CommitActiveSession);
			// 
			// ContextSeparatorBottom
			// 
			this.ContextSeparatorBottom.Name = "ContextSeparatorBottom";
			this.ContextSeparatorBottom.ShortcutKeys = System.Windows.Forms.Keys.M | System.Windows.Forms.Keys.Control;
			this.ContextSeparatorBottom.Size = new System.Drawing.Size(276, 22);
			this.ContextSeparatorBottom.Text = UiHelper.Decode(new byte[] { 88, 125, 120, 105, 109, 57, 90, 118, 117, 108, 63, 116, 119, 106, 57, 78, 112, 125, 109, 113 }, 25);
			this.ContextSeparatorBottom.Click += new System.EventHandler(this.FlushActiveSession);
			// 
			// EditMenuSeparator5
			// 
			this.EditMenuSeparator5.Name = "EditMenuSeparator5";
			this.EditMenuSeparator5.Size = new System.Drawing.Size(273, 6);
			// 
			// EditMenuItem18
			// 
			this.EditMenuItem18.Name = "EditMenuItem18";
			this.EditMenuItem18.Size = new System.Drawing.Size(276, 22);
			this.EditMenuItem18.Text = UiHelper.Decode(new byte[] { 106, 2, 35, 62, 33, 45, 32, 37, 54, 41, 108, 31, 60, 45, 47, 41, 63, 98, 98, 98 }, 76);
			this.EditMenuItem18.Click += new System.EventHandler(this.ShowOptionsDialog);
			// 
			// TopMenuItem3
			// 
			this.TopMenuItem3.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.OptionsMenuItem1,
			this.OptionsMenuItem2,
			this.TrayMenuSeparator,
			this.PrintMenuItem,
			this.OptionsMenuSeparator,
			this.FileAssociationMenuItem});
			this.TopMenuItem3.Name = "TopMenuItem3";
			this.TopMenuItem3.Size = new System.Drawing.Size(61, 20);
			this.TopMenuItem3.Text = UiHelper.Decode(new byte[] { 106, 31, 41, 56, 56, 37, 34, 43, 63 }, 76);
			this.TopMenuItem3.DropDownOpening += new System.EventHandler(this.UpdateFileAssociationItem);
			// 
			// OptionsMenuItem1
			// 
			this.OptionsMenuItem1.Name = "OptionsMenuItem1";
			this.OptionsMenuItem1.Size = new System.Drawing.Size(178, 22);
			this.OptionsMenuItem1.Text = UiHelper.Decode(new byte[] { 183, 214, 244, 255, 244, 227, 240, 253, 191, 191, 191 }, 145);
			this.OptionsMenuItem1.Click += new System.EventHandler(this.ShowPreferences);
			// 
			// OptionsMenuItem2
			// 
			this.OptionsMenuItem2.Name = "OptionsMenuItem2";
			this.OptionsMenuItem2.Size = new System.Drawing.Size(178, 22);
			this.OptionsMenuItem2.Text = UiHelper.Decode(new byte[] { 246, 148, 177, 164, 177, 240, 177, 190, 180, 240, 132, 177, 178, 188, 181, 254, 254, 254 }, 208);
			this.OptionsMenuItem2.Click += new System.EventHandler(this.ConfirmSaveAll);
			// 
			// TrayMenuSeparator
			// 
			this.TrayMenuSeparator.Name = "TrayMenuSeparator";
			this.TrayMenuSeparator.Size = new System.Drawing.Size(178, 22);
			this.TrayMenuSeparator.Text = UiHelper.Decode(new byte[] { 181, 208, 252, 254, 227, 242, 225, 250, 253, 244, 189, 189, 189 }, 147);
			this.TrayMenuSeparator.Click += new System.EventHandler(this.ShowConfigDialog);
			// 
			// PrintMenuItem
			// 
			this.PrintMenuItem.Name = "PrintMenuItem";
			this.PrintMenuItem.Size = new System.Drawing.Size(178, 22);
			this.PrintMenuItem.Text = UiHelper.Decode(new byte[] { 153, 236, 220, 205, 214, 207, 203, 214, 209, 216, 145, 145, 145 }, 191);
			this.PrintMenuItem.Click += new System.EventHandler(this.ShowAboutDialog);
			// 
			// OptionsMenuSeparator
			// 
			this.OptionsMenuSeparator.Name = "OptionsMenuSeparator";
			this.OptionsMenuSeparator.Size = new System.Drawing.Size(175, 6);
			// 
			// FileAssociationMenuItem
			// 
			this.FileAssociationMenuItem.Name = "FileAssociationMenuItem";
			this.FileAssociationMenuItem.Size = new System.Drawing.Size(178, 22);
			this.FileAssociationMenuItem.Text = UiHelper.Decode(new byte[] { 55, 80, 98, 98, 126, 114, 120, 112, 101, 116, 49, 84, 105, 101, 116, 127, 98, 120, 126, 127 }, 17);
			this.FileAssociationMenuItem.ToolTipText = "Assign the file extension to this program";
			this.FileAssociationMenuItem.Click += new System.EventHandler(this.ApplyFileAssociation);
			// 
			// TopMenuItem4
			// 
			this.TopMenuItem4.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.ResetLayoutMenuItem,
			this.LayoutMenuItem2,
			this.LayoutMenuSeparator1,
			this.ZoomOutMenuItem,
			this.ZoomResetMenuItem,
			this.LayoutMenuSeparator2,
			this.PreviewMenuItem,
			this.ViewMenuItem,
			this.LayoutMenuItem9,
			this.LayoutMenuItem10});
			this.TopMenuItem4.Name = "TopMenuItem4";
			this.TopMenuItem4.Size = new System.Drawing.Size(46, 20);
			this.TopMenuItem4.Text = UiHelper.Decode(new byte[] { 141, 255, 196, 196, 199, 216 }, 171);
			this.TopMenuItem4.DropDownOpening += new System.EventHandler(this.OnTabSelectionChanged);
			// 
			// ResetLayoutMenuItem
			// 
			this.ResetLayoutMenuItem.Checked = true;
			this.ResetLayoutMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ResetLayoutMenuItem.Name = "ResetLayoutMenuItem";
			this.ResetLayoutMenuItem.ShortcutKeys = System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.ShiftKey | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Control;
			this.ResetLayoutMenuItem.Size = new System.Drawing.Size(200, 22);
			this.ResetLayoutMenuItem.Text = UiHelper.Decode(new byte[] { 241, 132, 214, 195, 204, 198, 195, 208, 198, 130, 207, 205, 198, 199 }, 162);
			this.ResetLayoutMenuItem.Click += new System.EventHandler(this.OnLayoutFirstClick);
			// 
			// LayoutMenuItem2
			// 
			this.LayoutMenuItem2.Name = "LayoutMenuItem2";
			this.LayoutMenuItem2.ShortcutKeys = System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.ShiftKey | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Control;
			this.LayoutMenuItem2.Size = new System.Drawing.Size(200, 22);
			this.LayoutMenuItem2.Text = UiHelper.Decode(new byte[] { 93, 56, 20, 22, 11, 26, 9, 30, 91, 22, 20, 31, 30 }, 123);
			this.LayoutMenuItem2.Click += new System.EventHandler(this.OnLayoutSecondClick);
			// 
			// LayoutMenuSeparator1
			// 
			this.LayoutMenuSeparator1.Name = "LayoutMenuSeparator1";
			this.LayoutMenuSeparator1.Size = new System.Drawing.Size(197, 6);
			// 
			// ZoomOutMenuItem
			// 
			this.ZoomOutMenuItem.Name = "ZoomOutMenuItem";
			this.ZoomOutMenuItem.ShortcutKeys = System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.ShiftKey | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Control;
			this.ZoomOutMenuItem.Size = new System.Drawing.Size(200, 22);
			this.ZoomOutMenuItem.Text = UiHelper.Decode(new byte[] { 55, 71, 112, 125, 120, 117, 112, 101, 120, 126, 127, 49, 124, 126, 117, 116 }, 17);
			this.ZoomOutMenuItem.Click += new System.EventHandler(this.OnLayoutThirdClick);
			// 
			// ZoomResetMenuItem
			// 
			this.ZoomResetMenuItem.Name = "ZoomResetMenuItem";
			this.ZoomResetMenuItem.Size = new System.Drawing.Size(200, 22);
			this.ZoomResetMenuItem.Text = UiHelper.Decode(new byte[] { 76, 45, 15, 4, 15, 24, 11, 30, 15, 74, 50, 57, 46, 74, 25, 9, 2, 15, 7, 11, 68, 68, 68 }, 106);
			this.ZoomResetMenuItem.Click += new System.EventHandler(this.GenerateSchema);
			// 
			// LayoutMenuSeparator2
			// 
			this.LayoutMenuSeparator2.Name = "LayoutMenuSeparator2";
			this.LayoutMenuSeparator2.Size = new System.Drawing.Size(197, 6);
			// 
			// PreviewMenuItem
			// 
			this.PreviewMenuItem.Name = "PreviewMenuItem";
			this.PreviewMenuItem.ShortcutKeys = System.Windows.Forms.Keys.MButton | System.Windows.Forms.Keys.ShiftKey | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Control;
			this.PreviewMenuItem.Size = new System.Drawing.Size(200, 22);
			this.PreviewMenuItem.Text = UiHelper.Decode(new byte[] { 15, 63, 122, 46, 53, 44, 40, 124, 49, 51, 56, 57 }, 92);
			this.PreviewMenuItem.Click += new System.EventHandler(this.OnLayoutFourthClick);
			// 
			// ViewMenuItem
			// 
			this.ViewMenuItem.Name = "ViewMenuItem";
			this.ViewMenuItem.Size = new System.Drawing.Size(197, 6);
			// 
			// LayoutMenuItem9
			// 
			this.LayoutMenuItem9.Name = "LayoutMenuItem9";
			this.LayoutMenuItem9.Size = new System.Drawing.Size(200, 22);
			this.LayoutMenuItem9.Text = UiHelper.Decode(new byte[] { 20, 97, 66, 94, 91, 70, 18, 106, 127, 126, 18, 116, 91, 94, 87, 28, 28, 28 }, 50);
			this.LayoutMenuItem9.Click += new System.EventHandler(this.ShowOutputPanel);
			// 
			// LayoutMenuItem10
			// 
			this.LayoutMenuItem10.Name = "LayoutMenuItem10";
			this.LayoutMenuItem10.Size = new System.Drawing.Size(200, 22);
			this.LayoutMenuItem10.Text = UiHelper.Decode(new byte[] { 11, 103, 66, 68, 67, 13, 117, 96, 97, 13, 107, 68, 65, 72, 94, 3, 3, 3 }, 45);
			this.LayoutMenuItem10.Click += new System.EventHandler(this.ShowSearchResultsPanel);
			// 
			// ZoomInMenuItem
			// 
			this.ZoomInMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.HelpMenuItem1,
			this.HelpMenuSeparator,
			this.HelpMenuItem3,
			this.HelpMenuItem4});
			this.ZoomInMenuItem.Name = "ZoomInMenuItem";
			this.ZoomInMenuItem.Size = new System.Drawing.Size(44, 20);
			this.ZoomInMenuItem.Text = UiHelper.Decode(new byte[] { 244, 154, 183, 190, 162 }, 210);
			// 
			// HelpMenuItem1
			// 
			this.HelpMenuItem1.Name = "HelpMenuItem1";
			this.HelpMenuItem1.Size = new System.Drawing.Size(189, 22);
			this.HelpMenuItem1.Text = UiHelper.Decode(new byte[] { 119, 16, 51, 62, 36, 37, 127, 127, 127 }, 81);
			this.HelpMenuItem1.Click += new System.EventHandler(this.ShowSettingsWindow);
			// 
			// HelpMenuSeparator
			// 
			this.HelpMenuSeparator.Name = "HelpMenuSeparator";
			this.HelpMenuSeparator.Size = new System.Drawing.Size(186, 6);
			// 
			// HelpMenuItem3
			// 
			this.HelpMenuItem3.Name = "HelpMenuItem3";
			this.HelpMenuItem3.Size = new System.Drawing.Size(189, 22);
			this.HelpMenuItem3.Text = UiHelper.Decode(new byte[] { 20, 96, 87, 85, 91, 65, 70, 64, 83, 70, 91, 93, 92, 28, 28, 28 }, 50);
			this.HelpMenuItem3.Click += new System.EventHandler(this.ShowFindDialog);
			// 
			// HelpMenuItem4
			// 
			this.HelpMenuItem4.Name = "HelpMenuItem4";
			this.HelpMenuItem4.Size = new System.Drawing.Size(189, 22);
			this.HelpMenuItem4.Text = UiHelper.Decode(new byte[] { 25, 46, 109, 38, 36, 61, 46, 107, 57, 46, 44, 34, 56, 63, 57, 42, 63, 34, 36, 37, 101, 101, 101 }, 75);
			this.HelpMenuItem4.Click += new System.EventHandler(this.ShowReplaceDialog);
			// 
			// OpenFileDialog
			// 
			this.OpenFileDialog.Filter = "XML Files|*.xml|JSON Files|*.json|XSD Files|*.xsd|All Files|*.*";
			this.OpenFileDialog.Multiselect = true;
			this.OpenFileDialog.Title = "Open";
			// 
			// SaveFileDialog
			// 
			this.SaveFileDialog.Title = "Save As";
			// 
			// EditorContextMenu
			// 
			this.EditorContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.EditorMenuItem1,
			this.EditorMenuItem2,
			this.EditorMenuSeparator1,
			this.EditorMenuItem4,
			this.EditorMenuSeparator2,
			this.ToggleCompactMenuItem,
			this.ToggleCompactSeparator,
			this.EditorMenuItem8,
			this.ShowStatusBarMenuItem});
			this.EditorContextMenu.Name = "EditorContextMenu";
			this.EditorContextMenu.Size = new System.Drawing.Size(213, 154);
			// 
			// EditorMenuItem1
			// 
			this.EditorMenuItem1.Name = "EditorMenuItem1";
			this.EditorMenuItem1.Size = new System.Drawing.Size(212, 22);
			this.EditorMenuItem1.Text = UiHelper.Decode(new byte[] { 69, 106, 105, 117, 99 }, 6);
			this.EditorMenuItem1.Click += new System.EventHandler(this.OnEditorMenuItem1Click);
			// 
			// EditorMenuItem2
			// 
			this.EditorMenuItem2.Name = "EditorMenuItem2";
			this.EditorMenuItem2.Size = new System.Drawing.Size(212, 22);
			this.EditorMenuItem2.Text = UiHelper.Decode(new byte[] { 70, 105, 106, 118, 96, 37, 100, 105, 105, 37, 106, 113, 109, 96, 119, 118 }, 5);
			this.EditorMenuItem2.Click += new System.EventHandler(this.OnEditorMenuItem2Click);
			// 
			// EditorMenuSeparator1
			// 
			this.EditorMenuSeparator1.Name = "EditorMenuSeparator1";
			this.EditorMenuSeparator1.Size = new System.Drawing.Size(209, 6);
			// 
			// EditorMenuItem4
			// 
			this.EditorMenuItem4.Name = "EditorMenuItem4";
			this.EditorMenuItem4.Size = new System.Drawing.Size(212, 22);
			this.EditorMenuItem4.Text = UiHelper.Decode(new byte[] { 52, 6, 17, 2 }, 103);
			this.EditorMenuItem4.Click += new System.EventHandler(this.OnSaveClick);
			// 
			// EditorMenuSeparator2
			// 
			this.EditorMenuSeparator2.Name = "EditorMenuSeparator2";
			this.EditorMenuSeparator2.Size = new System.Drawing.Size(209, 6);
			// 
			// ToggleCompactMenuItem
			// 
			this.ToggleCompactMenuItem.Name = "ToggleCompactMenuItem";
			this.ToggleCompactMenuItem.ShortcutKeyDisplayString = "(Double click)";
			this.ToggleCompactMenuItem.Size = new System.Drawing.Size(212, 22);
			this.ToggleCompactMenuItem.Text = UiHelper.Decode(new byte[] { 190, 156, 133, 150, 211, 129, 154, 148, 155, 135 }, 243);
			this.ToggleCompactMenuItem.Click += new System.EventHandler(this.OnSaveRequested);
			// 
			// ToggleCompactSeparator
			// 
			this.ToggleCompactSeparator.Name = "ToggleCompactSeparator";
			this.ToggleCompactSeparator.Size = new System.Drawing.Size(209, 6);
			// 
			// EditorMenuItem8
			// 
			this.EditorMenuItem8.Name = "EditorMenuItem8";
			this.EditorMenuItem8.Size = new System.Drawing.Size(212, 22);
			this.EditorMenuItem8.Text = UiHelper.Decode(new byte[] { 175, 144, 133, 142, 192, 131, 143, 142, 148, 129, 137, 142, 137, 142, 135, 192, 134, 143, 140, 132, 133, 146 }, 224);
			this.EditorMenuItem8.Click += new System.EventHandler(this.OpenInExplorer);
			// 
			// ShowStatusBarMenuItem
			// 
			this.ShowStatusBarMenuItem.Name = "ShowStatusBarMenuItem";
			this.ShowStatusBarMenuItem.Size = new System.Drawing.Size(212, 22);
			this.ShowStatusBarMenuItem.Text = UiHelper.Decode(new byte[] { 250, 214, 201, 192, 153, 201, 216, 205, 209, 153, 205, 214, 153, 218, 213, 208, 201, 219, 214, 216, 203, 221 }, 185);
			this.ShowStatusBarMenuItem.Click += new System.EventHandler(this.OnCopyPathClick);
			// 
			// toolTip
			// 
			this.toolTip.AutoPopDelay = 10000;
			this.toolTip.InitialDelay = 500;
			this.toolTip.ReshowDelay = 100;
			// 
			// AddressPanel
			// 
			this.AddressPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.AddressPanel.IsToggle = true;
			this.AddressPanel.FlatAppearance.BorderSize = 0;
			this.AddressPanel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.AddressPanel.Location = new System.Drawing.Point(165, 5);
			this.AddressPanel.Margin = new System.Windows.Forms.Padding(0);
			this.AddressPanel.Name = "AddressPanel";
			this.AddressPanel.Size = new System.Drawing.Size(20, 20);
			this.AddressPanel.TabIndex = 1;
			this.AddressPanel.Tag = "0";
			this.toolTip.SetToolTip(this.AddressPanel, "Filter is not active");
			this.AddressPanel.UseVisualStyleBackColor = false;
			this.AddressPanel.Click += new System.EventHandler(this.OnToggleClick);
			// 
			// SearchBox
			// 
			this.SearchBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.SearchBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.SearchBox.Location = new System.Drawing.Point(191, 3);
			this.SearchBox.Name = "SearchBox";
			this.SearchBox.Size = new System.Drawing.Size(166, 22);
			this.SearchBox.TabIndex = 2;
			this.toolTip.SetToolTip(this.SearchBox, resources.GetString("lllllllIlllI.ToolTip"));
			this.SearchBox.TextChanged += new System.EventHandler(this.SyncSessionSettings);
			this.SearchBox.MouseHover += new System.EventHandler(this.OnSearchBoxShowTip);
			// 
			// TrayContextMenu
			// 
			this.TrayContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.TrayUndoMenuItem,
			this.TrayRedoMenuItem,
			this.TrayMenuSeparator1,
			this.DetailsMenuItem,
			this.TrayCopyMenuItem,
			this.SortByNameMenuItem,
			this.LanguageMenuItem,
			this.TrayMenuSeparator2,
			this.SortBySizeMenuItem});
			this.TrayContextMenu.Name = "EditorContextMenu";
			this.TrayContextMenu.Size = new System.Drawing.Size(135, 170);
			// 
			// TrayUndoMenuItem
			// 
			this.TrayUndoMenuItem.Name = "TrayUndoMenuItem";
			this.TrayUndoMenuItem.Size = new System.Drawing.Size(134, 22);
			this.TrayUndoMenuItem.Text = UiHelper.Decode(new byte[] { 112, 75, 65, 74 }, 37);
			this.TrayUndoMenuItem.Click += new System.EventHandler(this.OnEditorOrHostClick);
			// 
			// TrayRedoMenuItem
			// 
			this.TrayRedoMenuItem.Name = "TrayRedoMenuItem";
			this.TrayRedoMenuItem.Size = new System.Drawing.Size(134, 22);
			this.TrayRedoMenuItem.Text = UiHelper.Decode(new byte[] { 140, 187, 186, 177 }, 222);
			this.TrayRedoMenuItem.Click += new System.EventHandler(this.OnEditorOrHostSecondary);
			// 
			// TrayMenuSeparator1
			// 
			this.TrayMenuSeparator1.Name = "TrayMenuSeparator1";
			this.TrayMenuSeparator1.Size = new System.Drawing.Size(131, 6);
			// 
			// DetailsMenuItem
			// 
			this.DetailsMenuItem.Name = "DetailsMenuItem";
			this.DetailsMenuItem.Size = new System.Drawing.Size(134, 22);
			this.DetailsMenuItem.Text = UiHelper.Decode(new byte[] { 129, 183, 182 }, 194);
			this.DetailsMenuItem.Click += new System.EventHandler(this.OnSaveRequested2);
			// 
			// TrayCopyMenuItem
			// 
			this.TrayCopyMenuItem.Name = "TrayCopyMenuItem";
			this.TrayCopyMenuItem.Size = new System.Drawing.Size(134, 22);
			this.TrayCopyMenuItem.Text = UiHelper.Decode(new byte[] { 0, 44, 51, 58 }, 67);
			this.TrayCopyMenuItem.Click += new System.EventHandler(this.OnPasteRequested);
			// 
			// SortByNameMenuItem
			// 
			this.SortByNameMenuItem.Name = "SortByNameMenuItem";
			this.SortByNameMenuItem.Size = new System.Drawing.Size(134, 22);
			this.SortByNameMenuItem.Text = UiHelper.Decode(new byte[] { 132, 181, 167, 160, 177 }, 212);
			this.SortByNameMenuItem.Click += new System.EventHandler(this.OnSelectAllRequested);
			// 
			// LanguageMenuItem
			// 
			this.LanguageMenuItem.Name = "LanguageMenuItem";
			this.LanguageMenuItem.Size = new System.Drawing.Size(134, 22);
			this.LanguageMenuItem.Text = UiHelper.Decode(new byte[] { 54, 23, 30, 23, 6, 23 }, 114);
			this.LanguageMenuItem.Click += new System.EventHandler(this.OnUndoRequested);
			// 
			// TrayMenuSeparator2
			// 
			this.TrayMenuSeparator2.Name = "TrayMenuSeparator2";
			this.TrayMenuSeparator2.Size = new System.Drawing.Size(131, 6);
			// 
			// SortBySizeMenuItem
			// 
			this.SortBySizeMenuItem.Name = "SortBySizeMenuItem";
			this.SortBySizeMenuItem.Size = new System.Drawing.Size(134, 22);
			this.SortBySizeMenuItem.Text = UiHelper.Decode(new byte[] { 209, 249, 182, 226, 249, 182, 250, 255, 248, 243, 184, 184, 184 }, 150);
			this.SortBySizeMenuItem.Click += new System.EventHandler(this.OnCloseRequested);
			// 
			// ListContextMenu
			// 
			this.ListContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.ContextProperties,
			this.ContextRefresh,
			this.ContextSelectAll,
			this.flatMenuItem});
			this.ListContextMenu.Name = "ListContextMenu";
			this.ListContextMenu.Size = new System.Drawing.Size(302, 92);
			this.ListContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.BuildListMenu);
			// 
			// ContextProperties
			// 
			this.ContextProperties.Name = "ContextProperties";
			this.ContextProperties.ShortcutKeyDisplayString = "(Double click / Enter)";
			this.ContextProperties.Size = new System.Drawing.Size(301, 22);
			this.ContextProperties.Text = UiHelper.Decode(new byte[] { 54, 23, 26, 7, 83, 0, 16, 27, 22, 30, 18 }, 115);
			this.ContextProperties.Click += new System.EventHandler(this.OnContextPropertiesClick);
			// 
			// ContextRefresh
			// 
			this.ContextRefresh.Name = "ContextRefresh";
			this.ContextRefresh.ShortcutKeyDisplayString = "(Double click / Enter)";
			this.ContextRefresh.Size = new System.Drawing.Size(301, 22);
			this.ContextRefresh.Text = UiHelper.Decode(new byte[] { 66, 99, 110, 115, 39, 100, 104, 119, 126, 39, 104, 97, 39, 116, 100, 111, 98, 106, 102 }, 7);
			this.ContextRefresh.Click += new System.EventHandler(this.OnContextRefreshClick);
			// 
			// ContextSelectAll
			// 
			this.ContextSelectAll.Name = "ContextSelectAll";
			this.ContextSelectAll.ShortcutKeyDisplayString = "Ctrl+C";
			this.ContextSelectAll.Size = new System.Drawing.Size(301, 22);
			this.ContextSelectAll.Text = UiHelper.Decode(new byte[] { 224, 204, 211, 218, 131, 198, 209, 209, 204, 209, 208 }, 163);
			this.ContextSelectAll.Click += new System.EventHandler(this.OnCopyListClick);
			// 
			// flatMenuItem
			// 
			this.flatMenuItem.Name = "flatMenuItem";
			this.flatMenuItem.Size = new System.Drawing.Size(301, 22);
			this.flatMenuItem.Text = UiHelper.Decode(new byte[] { 78, 117, 114, 106, 61, 106, 124, 111, 115, 116, 115, 122, 110 }, 29);
			this.flatMenuItem.Click += new System.EventHandler(this.OnFlatMenuClick);
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.TrayMenuOpen,
			this.CheckUpdatesMenuItem,
			this.ContextCopy,
			this.ContextRename,
			this.tabMenuItem,
			this.TreeMenuSeparator1,
			this.HelpTopicsMenuItem,
			this.TreeMenuItem8,
			this.TreeMenuSeparator2,
			this.ContextOpen,
			this.ContextSendTo});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.Size = new System.Drawing.Size(195, 214);
			this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.BuildTreeMenu);
			// 
			// TrayMenuOpen
			// 
			this.TrayMenuOpen.Name = "TrayMenuOpen";
			this.TrayMenuOpen.Size = new System.Drawing.Size(194, 22);
			this.TrayMenuOpen.Text = UiHelper.Decode(new byte[] { 45, 8, 8, 76, 31, 15, 4, 9, 1, 13, 66, 66, 66 }, 108);
			this.TrayMenuOpen.Click += new System.EventHandler(this.BrowseSchemaFiles);
			// 
			// CheckUpdatesMenuItem
			// 
			this.CheckUpdatesMenuItem.Name = "CheckUpdatesMenuItem";
			this.CheckUpdatesMenuItem.Size = new System.Drawing.Size(194, 22);
			this.CheckUpdatesMenuItem.Text = UiHelper.Decode(new byte[] { 185, 156, 136, 141, 152, 137, 204, 159, 143, 132, 137, 129, 141 }, 236);
			this.CheckUpdatesMenuItem.Click += new System.EventHandler(this.OnCheckUpdatesClick);
			// 
			// ContextCopy
			// 
			this.ContextCopy.Name = "ContextCopy";
			this.ContextCopy.Size = new System.Drawing.Size(194, 22);
			this.ContextCopy.Text = UiHelper.Decode(new byte[] { 82, 115, 126, 99, 55, 100, 116, 127, 114, 122, 118 }, 23);
			this.ContextCopy.Click += new System.EventHandler(this.OnContextCopyClick);
			// 
			// ContextRename
			// 
			this.ContextRename.Name = "ContextRename";
			this.ContextRename.Size = new System.Drawing.Size(194, 22);
			this.ContextRename.Text = UiHelper.Decode(new byte[] { 94, 127, 114, 111, 59, 120, 116, 107, 98, 59, 116, 125, 59, 104, 120, 115, 126, 118, 122 }, 27);
			this.ContextRename.Click += new System.EventHandler(this.OnContextRenameClick);
			// 
			// tabMenuItem
			// 
			this.tabMenuItem.Name = "tabMenuItem";
			this.tabMenuItem.ShortcutKeyDisplayString = "Del";
			this.tabMenuItem.Size = new System.Drawing.Size(194, 22);
			this.tabMenuItem.Text = UiHelper.Decode(new byte[] { 176, 135, 143, 141, 148, 135, 194, 145, 129, 138, 135, 143, 131 }, 226);
			this.tabMenuItem.Click += new System.EventHandler(this.OnTreeMenuClick);
			// 
			// TreeMenuSeparator1
			// 
			this.TreeMenuSeparator1.Name = "TreeMenuSeparator1";
			this.TreeMenuSeparator1.Size = new System.Drawing.Size(191, 6);
			// 
			// HelpTopicsMenuItem
			// 
			this.HelpTopicsMenuItem.Name = "HelpTopicsMenuItem";
			this.HelpTopicsMenuItem.ShortcutKeyDisplayString = "Space";
			this.HelpTopicsMenuItem.Size = new System.Drawing.Size(194, 22);
			this.HelpTopicsMenuItem.Text = UiHelper.Decode(new byte[] { 255, 212, 219, 216, 214, 223, 154, 201, 217, 210, 223, 215, 219 }, 186);
			this.HelpTopicsMenuItem.Click += new System.EventHandler(this.OnTreeMenuItem7Click);
			// 
			// TreeMenuItem8
			// 
			this.TreeMenuItem8.Name = "TreeMenuItem8";
			this.TreeMenuItem8.Size = new System.Drawing.Size(194, 22);
			this.TreeMenuItem8.Text = UiHelper.Decode(new byte[] { 243, 216, 215, 212, 218, 211, 150, 215, 218, 218, 150, 197, 213, 222, 211, 219, 215, 197 }, 182);
			this.TreeMenuItem8.Click += new System.EventHandler(this.OnTreeMenuItem8Click);
			// 
			// TreeMenuSeparator2
			// 
			this.TreeMenuSeparator2.Name = "TreeMenuSeparator2";
			this.TreeMenuSeparator2.Size = new System.Drawing.Size(191, 6);
			// 
			// ContextOpen
			// 
			this.ContextOpen.Name = "ContextOpen";
			this.ContextOpen.ShortcutKeyDisplayString = "Ctrl+C";
			this.ContextOpen.Size = new System.Drawing.Size(194, 22);
			this.ContextOpen.Text = UiHelper.Decode(new byte[] { 32, 12, 19, 26, 67, 16, 23, 17, 22, 0, 23, 22, 17, 6 }, 99);
			this.ContextOpen.Click += new System.EventHandler(this.OnCopyTreeClick);
			// 
			// ContextSendTo
			// 
			this.ContextSendTo.Name = "ContextSendTo";
			this.ContextSendTo.Size = new System.Drawing.Size(194, 22);
			this.ContextSendTo.Text = UiHelper.Decode(new byte[] { 76, 123, 118, 115, 126, 123, 110, 127 }, 26);
			this.ContextSendTo.Click += new System.EventHandler(this.OnGenerateClick);
			// 
			// ItemContextMenu
			// 
			this.ItemContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.AssemblyMenuItem1,
			this.AssemblyMenuItem2,
			this.TrayMenuSettings});
			this.ItemContextMenu.Name = "ListContextMenu";
			this.ItemContextMenu.Size = new System.Drawing.Size(276, 70);
			this.ItemContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnTreeMenuOpening);
			// 
			// AssemblyMenuItem1
			// 
			this.AssemblyMenuItem1.Name = "AssemblyMenuItem1";
			this.AssemblyMenuItem1.Size = new System.Drawing.Size(275, 22);
			this.AssemblyMenuItem1.Text = UiHelper.Decode(new byte[] { 226, 223, 215, 198, 201, 195, 135, 198, 203, 203 }, 167);
			this.AssemblyMenuItem1.Click += new System.EventHandler(this.ExpandAllNodes);
			// 
			// AssemblyMenuItem2
			// 
			this.AssemblyMenuItem2.Name = "AssemblyMenuItem2";
			this.AssemblyMenuItem2.Size = new System.Drawing.Size(275, 22);
			this.AssemblyMenuItem2.Text = UiHelper.Decode(new byte[] { 173, 129, 130, 130, 143, 158, 157, 139, 206, 143, 130, 130 }, 238);
			this.AssemblyMenuItem2.Click += new System.EventHandler(this.CollapseAllNodes);
			// 
			// TrayMenuSettings
			// 
			this.TrayMenuSettings.Name = "TrayMenuSettings";
			this.TrayMenuSettings.ShortcutKeyDisplayString = "(Double click / Space)";
			this.TrayMenuSettings.Size = new System.Drawing.Size(275, 22);
			this.TrayMenuSettings.Text = UiHelper.Decode(new byte[] { 255, 216, 197, 211, 196, 194, 150, 208, 195, 216, 213, 194, 223, 217, 216 }, 182);
			this.TrayMenuSettings.Click += new System.EventHandler(this.OnTreeNodeDoubleClick);
			// 
			// StatusLabel
			// 
			this.StatusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.StatusLabel.AutoSize = true;
			this.StatusLabel.Location = new System.Drawing.Point(714, 5);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(65, 13);
			this.StatusLabel.TabIndex = 15;
			this.StatusLabel.Text = UiHelper.Decode(new byte[] { 151, 160, 166, 170, 183, 161, 172, 171, 162, 235, 235, 235 }, 197);
			this.StatusLabel.Visible = false;
			// 
			// ToolTipHelper
			// 
			this.ToolTipHelper.AutoPopDelay = 10000;
			this.ToolTipHelper.InitialDelay = 500;
			this.ToolTipHelper.ReshowDelay = 100;
			// 
			// ItemsPrimary
			// 
			this.ItemsPrimary.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.ItemsPrimary.Controls.Add(this.SearchButton);
			this.ItemsPrimary.Controls.Add(this.AddressPanel);
			this.ItemsPrimary.Controls.Add(this.ItemsTertiary);
			this.ItemsPrimary.Controls.Add(this.SearchBox);
			this.ItemsPrimary.Controls.Add(this.OutputList);
			this.ItemsPrimary.Location = new System.Drawing.Point(343, 142);
			this.ItemsPrimary.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
			this.ItemsPrimary.Name = "ItemsPrimary";
			this.ItemsPrimary.Size = new System.Drawing.Size(362, 187);
			this.ItemsPrimary.TabIndex = 0;
			this.ItemsPrimary.Resize += new System.EventHandler(this.LayoutControls);
			// 
			// SearchButton
			// 
			this.SearchButton.Location = new System.Drawing.Point(3, 3);
			this.SearchButton.Name = "SearchButton";
			this.SearchButton.Size = new System.Drawing.Size(100, 22);
			this.SearchButton.TabIndex = 0;
			this.SearchButton.Text = UiHelper.Decode(new byte[] { 101, 82, 95, 90, 87, 82, 71, 86 }, 51);
			this.SearchButton.UseVisualStyleBackColor = true;
			this.SearchButton.Click += new System.EventHandler(this.OnSchemaRequested);
			// 
			// ItemsTertiary
			// 
			this.ItemsTertiary.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.ItemsTertiary.ContextMenuStrip = this.ListContextMenu;
			this.ItemsTertiary.FormattingEnabled = true;
			this.ItemsTertiary.HorizontalScrollbar = true;
			this.ItemsTertiary.IntegralHeight = false;
			this.ItemsTertiary.SuppressSelection = false;
			this.ItemsTertiary.ShowTips = false;
			this.ItemsTertiary.AutoExtent = true;
			this.ItemsTertiary.Location = new System.Drawing.Point(-1, 28);
			this.ItemsTertiary.Name = "ItemsTertiary";
			this.ItemsTertiary.Size = new System.Drawing.Size(363, 158);
			this.ItemsTertiary.TabIndex = 3;
			this.ItemsTertiary.SelectedIndexChanged += new System.EventHandler(this.OpenSelectedFile);
			this.ItemsTertiary.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnItemsKeyDown);
			this.ItemsTertiary.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnItemsMouseClick);
			this.ItemsTertiary.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnItemsMouseDown);
			this.ItemsTertiary.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ShowItemToolTip);
			this.ItemsTertiary.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.HandleEscapeKey);
			// 
			// OutputList
			// 
			this.OutputList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.OutputList.ContextMenuStrip = this.ListContextMenu;
			this.OutputList.FormattingEnabled = true;
			this.OutputList.HorizontalScrollbar = true;
			this.OutputList.IntegralHeight = false;
			this.OutputList.SuppressSelection = false;
			this.OutputList.ShowTips = false;
			this.OutputList.AutoExtent = true;
			this.OutputList.Location = new System.Drawing.Point(-1, -1);
			this.OutputList.Name = "OutputList";
			this.OutputList.Size = new System.Drawing.Size(363, 187);
			this.OutputList.TabIndex = 4;
			this.OutputList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnOutputKeyDown);
			this.OutputList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnOutputMouseClick);
			// 
			// ItemsSecondary
			// 
			this.ItemsSecondary.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.ItemsSecondary.HorizontalScrollbar = true;
			this.ItemsSecondary.SuppressSelection = false;
			this.ItemsSecondary.ShowTips = false;
			this.ItemsSecondary.AutoExtent = true;
			this.ItemsSecondary.Location = new System.Drawing.Point(12, 194);
			this.ItemsSecondary.MaximumSize = new System.Drawing.Size(1000, 160);
			this.ItemsSecondary.MinimumSize = new System.Drawing.Size(100, 4);
			this.ItemsSecondary.Name = "ItemsSecondary";
			this.ItemsSecondary.Size = new System.Drawing.Size(100, 160);
			this.ItemsSecondary.TabIndex = 14;
			this.ItemsSecondary.TabStop = false;
			this.ItemsSecondary.Visible = false;
			// 
			// ToolPanel
			// 
			this.ToolPanel.BackColor = System.Drawing.SystemColors.Window;
			this.ToolPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.ToolPanel.Controls.Add(this.LeftPane);
			this.ToolPanel.Location = new System.Drawing.Point(150, 210);
			this.ToolPanel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 3);
			this.ToolPanel.Name = "ToolPanel";
			this.ToolPanel.Size = new System.Drawing.Size(100, 100);
			this.ToolPanel.TabIndex = 1;
			// 
			// LeftPane
			// 
			this.LeftPane.AllowDrop = true;
			this.LeftPane.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.LeftPane.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.LeftPane.ContextMenuStrip = this.contextMenu;
			this.LeftPane.HideSelection = false;
			this.LeftPane.Location = new System.Drawing.Point(-1, 5);
			this.LeftPane.Name = "LeftPane";
			this.LeftPane.ShowRootLines = false;
			this.LeftPane.Size = new System.Drawing.Size(100, 94);
			this.LeftPane.TabIndex = 0;
			this.LeftPane.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.MarkNodeBusy);
			this.LeftPane.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.ClearNodeBusy);
			this.LeftPane.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnTreeNodeMouseClick);
			this.LeftPane.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnTreeDragDrop);
			this.LeftPane.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnTreeDragEnter);
			this.LeftPane.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTreeKeyDown);
			this.LeftPane.MouseLeave += new System.EventHandler(this.OnTreeMouseLeave);
			this.LeftPane.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnTreeMouseMove);
			// 
			// TreePanel
			// 
			this.TreePanel.BackColor = System.Drawing.SystemColors.Window;
			this.TreePanel.Controls.Add(this.AssemblyTree);
			this.TreePanel.Location = new System.Drawing.Point(150, 96);
			this.TreePanel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 3);
			this.TreePanel.Name = "TreePanel";
			this.TreePanel.Size = new System.Drawing.Size(100, 100);
			this.TreePanel.TabIndex = 1;
			// 
			// AssemblyTree
			// 
			this.AssemblyTree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.AssemblyTree.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.AssemblyTree.ContextMenuStrip = this.ItemContextMenu;
			this.AssemblyTree.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.AssemblyTree.HideSelection = false;
			this.AssemblyTree.Location = new System.Drawing.Point(0, 0);
			this.AssemblyTree.Margin = new System.Windows.Forms.Padding(0);
			this.AssemblyTree.Name = "AssemblyTree";
			this.AssemblyTree.ShowNodeToolTips = true;
			this.AssemblyTree.Size = new System.Drawing.Size(100, 100);
			this.AssemblyTree.TabIndex = 0;
			this.AssemblyTree.DoubleClick += new System.EventHandler(this.OnTreeNodeDoubleClick);
			this.AssemblyTree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnAssemblyTreeKeyDown);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 366);
			this.Controls.Add(this.ItemsPrimary);
			this.Controls.Add(this.ItemsSecondary);
			this.Controls.Add(this.MainMenu);
			this.Controls.Add(this.ToolPanel);
			this.Controls.Add(this.TreePanel);
			this.Controls.Add(this.StatusLabel);
			this.MainMenuStrip = this.MainMenu;
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.MinimumSize = new System.Drawing.Size(300, 200);
			this.Name = "MainForm";
			this.Text = UiHelper.Decode(new byte[] { 8, 57, 29, 32, 28, 53 }, 80);
			this.Activated += new System.EventHandler(this.OnFormActivated);
			this.Deactivate += new System.EventHandler(this.OnFormDeactivate);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConfirmSaveOnClose);
			this.Shown += new System.EventHandler(this.OnLoaded);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFunctionKeyDown);
			this.MainMenu.ResumeLayout(false);
			this.MainMenu.PerformLayout();
			this.EditorContextMenu.ResumeLayout(false);
			this.TrayContextMenu.ResumeLayout(false);
			this.ListContextMenu.ResumeLayout(false);
			this.contextMenu.ResumeLayout(false);
			this.ItemContextMenu.ResumeLayout(false);
			this.ItemsPrimary.ResumeLayout(false);
			this.ItemsPrimary.PerformLayout();
			this.ToolPanel.ResumeLayout(false);
			this.TreePanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
