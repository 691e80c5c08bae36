/*
 * Collects a script path and a set of files to run it on, either by enumerating a folder with a
 * wildcard pattern or from a hand-built list. The source combo's index (0 for the folder, any
 * other for the list) decides which panel is visible, what ValidateInput checks and what
 * SelectedFiles returns. The form is built to be reused: a non-modal user close only hides it, and
 * each time it becomes visible the script combo is topped up from the main panel and Accepted is
 * reset. After the form closes, the caller reads Accepted, SourcePath, ShouldRedraw and
 * SelectedFiles. Accepted is set only by OkButton_Click after a validation that includes the
 * script.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace XmlEditor
{
    public class FileSelectionForm : Form
    {
        private MainForm mainForm;
        /// <summary>
        /// folderPath, filePattern and includeSubfolders are copies of the folder controls taken by
        /// ValidateInput. CheckButton_Click enumerates from these copies, while SelectedFiles reads
        /// the controls directly.
        /// </summary>
        private string folderPath;
        /// <summary>
        /// Last folder picked in the browser, so the next browse starts there. While it is empty,
        /// the dialog keeps its own default selection.
        /// </summary>
        private string lastFolder;
        private bool includeSubfolders;
        private string filePattern;
        /// <summary>
        /// Mirrors the items in fileListBox for fast duplicate checks in AddFiles. Every add,
        /// remove or clear on the list box must also update this set, or duplicates slip in or
        /// valid paths get blocked.
        /// </summary>
        private HashSet<string> fileSet;
        private bool accepted;
        private IContainer components;
        private Button cancelButton;
        private Button okButton;
        private Label infoLabel;
        private ToolTip toolTip;
        private Label noteLabel;
        private ComboBox sourceComboBox;
        private Panel folderPanel;
        private Label folderLabel;
        private CheckBox subfoldersCheckBox;
        private Button browseFolderButton;
        private TextBox folderTextBox;
        private TextBox filterTextBox;
        private Label filterLabel;
        private Button checkButton;
        private Panel listPanel;
        private Button deleteButton;
        private Button addFilesButton;
        private Label listLabel;
        private Button addOpenedButton;
        private FolderBrowserDialog folderBrowserDialog;
        private Button clearButton;
        private OpenFileDialog openFileDialog;
        private ListBox fileListBox;
        private Label scriptLabel;
        private Button browseScriptButton;
        private ComboBox scriptComboBox;
        private Button pasteButton;
        private CheckBox redrawCheckBox;
        private Label countLabel;
        /// <summary>
        /// MinimumSize is taken from the designer size, so the form cannot shrink below its layout.
        /// Setting SelectedIndex to 0 raises SourceComboBox_SelectedIndexChanged, which shows the
        /// folder panel and hides the list panel; the two panels share the same location.
        /// </summary>
        public FileSelectionForm(MainForm owner)
        {
            mainForm = owner;
            InitializeComponent();
            Icon = UiHelper.GetAppIcon();
            StartPosition = FormStartPosition.Manual;
            this.MinimumSize = new Size(this.Width, this.Height);
            folderPath = "";
            includeSubfolders = false;
            filePattern = "*.*";
            lastFolder = "";
            fileSet = new HashSet<string>();
            sourceComboBox.SelectedIndex = 0;
            accepted = false;
        }
        ~FileSelectionForm()
        {
            fileSet.Clear();
        }
        public bool Accepted { get { return accepted; } }
        public string SourcePath { get { return scriptComboBox.Text; } }
        public bool ShouldRedraw { get { return redrawCheckBox.Checked; } }
        /// <summary>
        /// In folder mode this enumerates the disk again on every read, using the current control
        /// values rather than the validated copies. Any enumeration error, such as a missing folder
        /// or a bad pattern, yields an empty list instead of an exception.
        /// </summary>
        public List<string> SelectedFiles
        {
            get
            {
                List<string> files;
                if (sourceComboBox.SelectedIndex == 0)
                {
                    try
                    {
                        files = Directory.EnumerateFiles(folderTextBox.Text, filterTextBox.Text,
                            subfoldersCheckBox.Checked ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToList();
                    }
                    catch
                    {
                        files = new List<string>();
                    }
                }
                else
                {
                    // List mode returns the entries in the list box's sorted order, not in the
                    // order they were added.
                    files = fileListBox.Items.Cast<string>().ToList();
                }
                return files;
            }
        }
        /// <summary>
        /// Closing by the user, or through Close() in OkButton_Click, only hides the form so it can
        /// be shown again. Other close reasons, such as application exit, are let through. Shown as
        /// a dialog, the close goes through: that only hides the form, and under Mono a cancelled
        /// close would leave the owner disabled.
        /// </summary>
        private void FileSelectionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if ((e.CloseReason == CloseReason.None || e.CloseReason == CloseReason.UserClosing) && !Modal)
            {
                this.Hide();
                e.Cancel = true;
            }
        }
        private void SourceComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sourceComboBox.SelectedIndex == 0)
            {
                folderPanel.Visible = true;
                listPanel.Visible = false;
            }
            else
            {
                folderPanel.Visible = false;
                listPanel.Visible = true;
            }
        }
        private void BrowseFolderButton_Click(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(lastFolder))
            {
                folderBrowserDialog.SelectedPath = lastFolder;
            }
            DialogResult result = folderBrowserDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                folderTextBox.Text = folderBrowserDialog.SelectedPath;
                lastFolder = folderBrowserDialog.SelectedPath;
            }
        }
        /// <summary>
        /// A script passes if it names an open tab, if ignoreScript is true, or if the file exists.
        /// On a failure the offending control turns light yellow while the message is shown, gets
        /// its colour back, and the method returns false. In folder mode a valid folder is copied
        /// into the fields, and an empty pattern becomes "*" and is written back to the text box.
        /// List mode only requires at least one entry.
        /// </summary>
        private bool ValidateInput(bool ignoreScript)
        {
            string scriptPath = scriptComboBox.Text;
            // Because of this lookup, an open tab counts as a valid script even when no file
            // exists at that path.
            TabPage scriptTab = mainForm.MainPanel.FindTab(scriptPath);
            if ((scriptTab == null) && !ignoreScript && !File.Exists(scriptPath))
            {
                Color scriptBackColor = scriptComboBox.BackColor;
                scriptComboBox.BackColor = Color.LightYellow;
                // Refresh repaints at once, so the highlight is visible before the blocking
                // message box appears.
                scriptComboBox.Refresh();
                UiHelper.ShowMessage(8, "", UiHelper.Decode(new byte[] { 252, 204, 221, 198, 223, 219, 143, 201, 198, 195, 202, 143, 193, 192, 219, 143, 201, 192, 218, 193, 203, 142 }, 175), MessageBoxButtons.OK);
                scriptComboBox.BackColor = scriptBackColor;
                return false;
            }
            if (sourceComboBox.SelectedIndex == 0)
            {
                if (!Directory.Exists(folderTextBox.Text))
                {
                    Color folderBackColor = folderTextBox.BackColor;
                    folderTextBox.BackColor = Color.LightYellow;
                    folderTextBox.Refresh();
                    UiHelper.ShowMessage(8, "", UiHelper.Decode(new byte[] { 199, 251, 246, 179, 245, 252, 255, 247, 246, 225, 179, 247, 252, 246, 224, 253, 180, 231, 179, 246, 235, 250, 224, 231, 178 }, 147), MessageBoxButtons.OK);
                    folderTextBox.BackColor = folderBackColor;
                    return false;
                }
                folderPath = folderTextBox.Text;
                filePattern = filterTextBox.Text;
                if (String.IsNullOrEmpty(filePattern))
                {
                    filePattern = "*";
                    filterTextBox.Text = filePattern;
                    filterTextBox.Refresh();
                }
                includeSubfolders = subfoldersCheckBox.Checked;
            }
            else
            {
                if (fileListBox.Items.Count == 0)
                {
                    Color listBackColor = fileListBox.BackColor;
                    fileListBox.BackColor = Color.LightYellow;
                    fileListBox.Refresh();
                    UiHelper.ShowMessage(8, "", UiHelper.Decode(new byte[] { 124, 64, 77, 8, 68, 65, 91, 92, 8, 65, 91, 8, 77, 69, 88, 92, 81, 9 }, 40), MessageBoxButtons.OK);
                    fileListBox.BackColor = listBackColor;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Passes true, so a folder can be previewed before any script is chosen. With 10 or fewer
        /// matches all of them are listed. Otherwise the first five, "..." and the last five are
        /// listed; for example, 25 files list indices 0 to 4, then "...", then 20 to 24. The cursor
        /// is restored before any dialog, on both the success and the error path.
        /// </summary>
        private void CheckButton_Click(object sender, EventArgs e)
        {
            if (ValidateInput(true))
            {
                Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
                try
                {
                    List<string> files = Directory.EnumerateFiles(folderPath, filePattern,
                        includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToList();
                    String message = "Found files: " + files.Count + Environment.NewLine + Environment.NewLine;
                    if (files.Count <= 10)
                    {
                        foreach (string file in files)
                        {
                            message = message + file + Environment.NewLine;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            message = message + files[i] + Environment.NewLine;
                        }
                        message = message + "..." + Environment.NewLine;
                        for (int i = files.Count - 5; i < files.Count; i++)
                        {
                            message = message + files[i] + Environment.NewLine;
                        }
                    }
                    UiHelper.SetCursor(previousCursor);
                    UiHelper.ShowText(message);
                }
                catch (Exception ex)
                {
                    UiHelper.SetCursor(previousCursor);
                    UiHelper.ShowMessage(8, "Exception", ex.Message, MessageBoxButtons.OK);
                }
            }
        }
        /// <summary>
        /// Close raises FormClosing, which only hides the form when it is shown non-modally, so the
        /// caller can read Accepted afterwards.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            if (ValidateInput(false))
            {
                accepted = true;
                Close();
            }
        }
        private void ClearButton_Click(object sender, EventArgs e)
        {
            fileListBox.Items.Clear();
            fileSet.Clear();
            UpdateCount();
        }
        /// <summary>
        /// The selected items are copied first, because removing items changes SelectedItems during
        /// the loop. The index of the first selected item is kept and reselected, clamped to the
        /// new end. For example, deleting indices 3 and 4 of five items leaves three items, and
        /// index 2 is selected.
        /// </summary>
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            int firstIndex = -1;
            fileListBox.BeginUpdate();
            List<string> selected = fileListBox.SelectedItems.Cast<string>().ToList();
            foreach (string item in selected)
            {
                if (firstIndex < 0)
                    firstIndex = fileListBox.Items.IndexOf(item);
                if (!String.IsNullOrEmpty(item))
                {
                    fileListBox.Items.Remove(item);
                    fileSet.Remove(item.ToString());
                }
            }
            if ((firstIndex >= 0) && (fileListBox.Items.Count > 0))
                fileListBox.SelectedIndex = Math.Min(firstIndex, fileListBox.Items.Count - 1);
            fileListBox.EndUpdate();
            UpdateCount();
        }
        private void AddOpenedButton_Click(object sender, EventArgs e)
        {
            List<string> files = mainForm.MainPanel.GetFilePaths();
            AddFiles(files.ToArray());
        }
        /// <summary>
        /// Duplicates are found with the set's default, case-sensitive comparer, so two paths that
        /// differ only in case are both added. BeginUpdate and EndUpdate avoid a repaint for each
        /// item, and the sorted list box decides where each new item appears.
        /// </summary>
        private void AddFiles(string[] files)
        {
            fileListBox.BeginUpdate();
            foreach (string file in files)
            { 
                if (!fileSet.Contains(file))
                {
                    fileListBox.Items.Add(file);
                    fileSet.Add(file);
                }
            }
            fileListBox.EndUpdate();
            UpdateCount();
        }
        private void UpdateCount()
        {
            countLabel.Text = fileListBox.Items.Count.ToString();
        }
        private void AddFilesButton_Click(object sender, EventArgs e)
        {
            DialogResult result = openFileDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                AddFiles(openFileDialog.FileNames);
            }
        }
        /// <summary>
        /// Clipboard text is split on any line ending, with blank lines dropped. Only the first
        /// three lines, or fewer if there are fewer, are checked for existence. If any of them is
        /// missing, nothing is added; lines after the third are added without a check.
        /// </summary>
        private void PasteButton_Click(object sender, EventArgs e)
        { 
            string text = UiHelper.GetClipboardText(false, false);
            if (text.Length > 0)
            {
                string[] lines = text.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length > 0)
                {
                    bool valid = UiHelper.IsExistingFile(lines[0]);  // first file in the list must exist
                    if (lines.Length > 1)  // first two files in the list must exist
                        valid &= UiHelper.IsExistingFile(lines[1]);
                    if (lines.Length > 2)  // first three files in the list must exist
                        valid &= UiHelper.IsExistingFile(lines[2]);
                    if (valid)
                        AddFiles(lines);
                }
            }
        }
        /// <summary>
        /// The Delete key reuses the delete button's logic on the current selection.
        /// </summary>
        private void FileListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                DeleteButton_Click(sender, e);
            }
        }
        /// <summary>
        /// Only copy drops are read, and the file-drop data is cast to a path array before being
        /// deduplicated by AddFiles.
        /// </summary>
        private void FileListBox_DragDrop(object sender, DragEventArgs e)
        {
            string[] droppedFiles = null;
            if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                droppedFiles = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            }
            if (droppedFiles != null)
            {
                AddFiles(droppedFiles);
            }
        }
        /// <summary>
        /// The drop is allowed only when the first dragged name is an existing file; otherwise
        /// Effect stays unset and the drop is refused. Further names in the drag are not checked
        /// here.
        /// </summary>
        private void FileListBox_DragEnter(object sender, DragEventArgs e)
        {
            if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                Array names = e.Data.GetData("FileName") as Array;
                if ((names != null) && (names.Length >= 1) && names.GetValue(0) is string &&
                    File.Exists(names.GetValue(0) as string))
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }
        /// <summary>
        /// Only the first dropped path is used; FolderTextBox_DragEnter already allows only a
        /// single directory.
        /// </summary>
        private void FolderTextBox_DragDrop(object sender, DragEventArgs e)
        {
            string[] droppedItems = null;
            if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                droppedItems = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            }
            if (droppedItems != null)
            {
                folderTextBox.Text = droppedItems[0];
            }
        }
        /// <summary>
        /// Accepts exactly one dragged name, and that name must be an existing directory.
        /// </summary>
        private void FolderTextBox_DragEnter(object sender, DragEventArgs e)
        {
            if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                Array names = e.Data.GetData("FileName") as Array;
                if ((names != null) && (names.Length == 1) && names.GetValue(0) is string &&
                   Directory.Exists(names.GetValue(0) as string))
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }
        /// <summary>
        /// The shared openFileDialog is switched to single selection with its own title, and both
        /// settings are restored afterwards so AddFilesButton_Click still gets multi-selection. A
        /// newly chosen path is inserted at the top of the combo's items unless it is already
        /// listed.
        /// </summary>
        private void BrowseScriptButton_Click(object sender, EventArgs e)
        {
            bool multiselect = openFileDialog.Multiselect;
            string title = openFileDialog.Title;
            openFileDialog.Multiselect = false;
            openFileDialog.Title = UiHelper.Decode(new byte[] { 64, 118, 127, 118, 112, 103, 51, 96, 112, 97, 122, 99, 103 }, 19);
            DialogResult result = openFileDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                if (!scriptComboBox.Items.Contains(openFileDialog.FileName))
                {
                    scriptComboBox.Items.Insert(0, openFileDialog.FileName);
                }
                scriptComboBox.SelectedText = openFileDialog.FileName;
                scriptComboBox.Text = openFileDialog.FileName;
            }
            openFileDialog.Multiselect = multiselect;
            openFileDialog.Title = title;
        }
        /// <summary>
        /// On each show, names of open files that are not yet in the combo are appended; earlier
        /// entries, including browsed paths, are kept. The combo text is set from the active editor
        /// only when the combo had no items before this refill, so later shows keep the user's
        /// text.
        /// </summary>
        private void FileSelectionForm_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                bool wasEmpty = (scriptComboBox.Items.Count == 0);
                List<string> scripts = mainForm.MainPanel.GetFileNames();
                scriptComboBox.BeginUpdate();
                foreach (string script in scripts)
                {
                    if (!scriptComboBox.Items.Contains(script))
                    {
                        scriptComboBox.Items.Add(script);
                    }
                }
                scriptComboBox.SelectedText = "";
                scriptComboBox.EndUpdate();
                XmlGridEditor activeTab = mainForm.MainPanel.GetActiveEditor();
                if (wasEmpty && (activeTab != null))
                {
                    scriptComboBox.Text = activeTab.DocumentText;
                }
                // reset return value
                accepted = false;
            }
        }
        /// <summary>
        /// Height follows the combo plus two pixels; for example, a 21-pixel combo gives a 23-pixel
        /// button.
        /// </summary>
        private void BrowseScriptButton_Resize(object sender, System.EventArgs e)
        {
            // make button square
            browseScriptButton.Height = scriptComboBox.Height + 2;
        }
        /// <summary>
        /// Height follows the folder text box plus two pixels; for example, a 20-pixel text box
        /// gives a 22-pixel button.
        /// </summary>
        private void BrowseFolderButton_Resize(object sender, System.EventArgs e)
        {
            // make button square
            browseFolderButton.Height = folderTextBox.Height + 2;
        }
        /// <summary>
        /// components owns the tool tip, so disposing it releases the tool tip along with the
        /// form's controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds and places every control and wires the event handlers. folderPanel and listPanel
        /// share one location, and only one of them is visible at a time. cancelButton has no Click
        /// handler: its DialogResult.Cancel closes the form only when it is shown modally, and
        /// Accepted stays false.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FileSelectionForm));
            cancelButton = new Button();
            okButton = new Button();
            infoLabel = new Label();
            toolTip = new ToolTip(components);
            checkButton = new Button();
            addFilesButton = new Button();
            deleteButton = new Button();
            filterTextBox = new TextBox();
            sourceComboBox = new ComboBox();
            subfoldersCheckBox = new CheckBox();
            addOpenedButton = new Button();
            redrawCheckBox = new CheckBox();
            pasteButton = new Button();
            noteLabel = new Label();
            folderPanel = new Panel();
            filterLabel = new Label();
            folderLabel = new Label();
            browseFolderButton = new Button();
            folderTextBox = new TextBox();
            listPanel = new Panel();
            countLabel = new Label();
            fileListBox = new ListBox();
            clearButton = new Button();
            listLabel = new Label();
            folderBrowserDialog = new FolderBrowserDialog();
            openFileDialog = new OpenFileDialog();
            scriptLabel = new Label();
            browseScriptButton = new Button();
            scriptComboBox = new ComboBox();
            folderPanel.SuspendLayout();
            listPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            cancelButton.Anchor = AnchorStyles.Bottom;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(250, 375);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(80, 29);
            cancelButton.TabIndex = 0;
            cancelButton.Text = UiHelper.Decode(new byte[] { 197, 160, 130, 141, 128, 134, 143 }, 227);
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.Bottom;
            okButton.Location = new Point(130, 375);
            okButton.Name = "okButton";
            okButton.Size = new Size(80, 29);
            okButton.TabIndex = 6;
            okButton.Text = UiHelper.Decode(new byte[] { 126, 10, 45, 54 }, 88);
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler(OkButton_Click);
            // 
            // infoLabel
            // 
            infoLabel.AutoSize = true;
            infoLabel.Location = new Point(23, 68);
            infoLabel.Name = "infoLabel";
            infoLabel.Size = new Size(277, 26);
            infoLabel.TabIndex = 10;
            infoLabel.Text = UiHelper.Decode(new byte[] { 234, 206, 204, 199, 143, 201, 198, 195, 202, 143, 216, 198, 195, 195, 143, 205, 202, 143, 200, 221, 206, 203, 218, 206, 195, 195, 214, 143, 192, 223, 202, 193, 202, 203, 143, 206, 193, 203, 143, 220, 202, 195, 202, 204, 219, 202, 203, 143, 206, 220, 143, 206, 204, 219, 198, 217, 202, 129, 162, 165, 251, 199, 202, 143, 220, 204, 221, 198, 223, 219, 143, 216, 198, 195, 195, 143, 205, 202, 143, 221, 218 }, 175) + UiHelper.Decode(new byte[] { 120, 54, 100, 115, 102, 115, 119, 98, 115, 114, 122, 111, 54, 112, 121, 100, 54, 119, 122, 122, 54, 98, 126, 115, 54, 112, 127, 122, 115, 101, 56 }, 22);
            // 
            // checkButton
            // 
            checkButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            checkButton.Location = new Point(285, 64);
            checkButton.Name = "checkButton";
            checkButton.Size = new Size(110, 23);
            checkButton.TabIndex = 4;
            checkButton.Text = UiHelper.Decode(new byte[] { 46, 5, 8, 14, 6 }, 109);
            toolTip.SetToolTip(checkButton, "You can check how many files you get using the filter settings");
            checkButton.UseVisualStyleBackColor = true;
            checkButton.Click += new EventHandler(CheckButton_Click);
            // 
            // addFilesButton
            // 
            addFilesButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            addFilesButton.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            addFilesButton.Location = new Point(395, 50);
            addFilesButton.Name = "addFilesButton";
            addFilesButton.Size = new Size(24, 22);
            addFilesButton.TabIndex = 2;
            addFilesButton.Text = UiHelper.Decode(new byte[] { 244 }, 223);
            toolTip.SetToolTip(addFilesButton, "Add selected file(s)");
            addFilesButton.UseVisualStyleBackColor = true;
            addFilesButton.Click += new EventHandler(AddFilesButton_Click);
            // 
            // deleteButton
            // 
            deleteButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            deleteButton.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            deleteButton.Location = new Point(395, 79);
            deleteButton.Name = "deleteButton";
            deleteButton.Size = new Size(24, 22);
            deleteButton.TabIndex = 3;
            deleteButton.Text = UiHelper.Decode(new byte[] { 175, 197, 223 }, 77);
            toolTip.SetToolTip(deleteButton, "Delete selected items");
            deleteButton.UseVisualStyleBackColor = true;
            deleteButton.Click += new EventHandler(DeleteButton_Click);
            // 
            // filterTextBox
            // 
            filterTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            filterTextBox.Location = new Point(285, 38);
            filterTextBox.Name = "filterTextBox";
            filterTextBox.Size = new Size(110, 20);
            filterTextBox.TabIndex = 3;
            filterTextBox.Text = UiHelper.Decode(new byte[] { 77, 73, 77 }, 103);
            toolTip.SetToolTip(filterTextBox, "Wildcards * and ? can be used to define the pattern");
            // 
            // sourceComboBox
            // 
            sourceComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            sourceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            sourceComboBox.FormattingEnabled = true;
            sourceComboBox.Items.AddRange(new object[] { "Files from the folder", "Selected files" });
            sourceComboBox.Location = new Point(26, 113);
            sourceComboBox.Name = "sourceComboBox";
            sourceComboBox.Size = new Size(406, 21);
            sourceComboBox.TabIndex = 4;
            toolTip.SetToolTip(sourceComboBox, "Files can be collected from a folder or defined in a list");
            sourceComboBox.SelectedIndexChanged += new EventHandler(SourceComboBox_SelectedIndexChanged);
            // 
            // subfoldersCheckBox
            // 
            subfoldersCheckBox.AutoSize = true;
            subfoldersCheckBox.Location = new Point(13, 40);
            subfoldersCheckBox.Name = "subfoldersCheckBox";
            subfoldersCheckBox.Size = new Size(112, 17);
            subfoldersCheckBox.TabIndex = 2;
            subfoldersCheckBox.Text = UiHelper.Decode(new byte[] { 133, 162, 175, 160, 185, 168, 169, 236, 191, 185, 174, 170, 163, 160, 168, 169, 190, 191 }, 204);
            toolTip.SetToolTip(subfoldersCheckBox, "Include also all subfolders");
            subfoldersCheckBox.UseVisualStyleBackColor = true;
            // 
            // addOpenedButton
            // 
            addOpenedButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            addOpenedButton.Location = new Point(325, 7);
            addOpenedButton.Name = "addOpenedButton";
            addOpenedButton.Size = new Size(94, 22);
            addOpenedButton.TabIndex = 1;
            addOpenedButton.Text = UiHelper.Decode(new byte[] { 73, 108, 108, 40, 103, 120, 109, 102, 109, 108, 40, 110, 97, 100, 109, 123 }, 8);
            toolTip.SetToolTip(addOpenedButton, "Add to the list all files, which are currently opened,\r\nif they are not already in the list");
            addOpenedButton.UseVisualStyleBackColor = true;
            addOpenedButton.Click += new EventHandler(AddOpenedButton_Click);
            // 
            // redrawCheckBox
            // 
            redrawCheckBox.AutoSize = true;
            redrawCheckBox.Location = new Point(66, 38);
            redrawCheckBox.Name = "redrawCheckBox";
            redrawCheckBox.Size = new Size(151, 17);
            redrawCheckBox.TabIndex = 3;
            redrawCheckBox.Text = UiHelper.Decode(new byte[] { 62, 21, 20, 38, 93, 14, 90, 8, 31, 28, 8, 31, 9, 18, 90, 13, 18, 19, 22, 31, 90, 8, 15, 20, 20, 19, 20, 29 }, 122);
            toolTip.SetToolTip(redrawCheckBox, "If checked, the function ReDraw(0) is pre-ordered");
            redrawCheckBox.UseVisualStyleBackColor = true;
            // 
            // pasteButton
            // 
            pasteButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pasteButton.Location = new Point(225, 7);
            pasteButton.Name = "pasteButton";
            pasteButton.Size = new Size(94, 22);
            pasteButton.TabIndex = 0;
            pasteButton.Text = UiHelper.Decode(new byte[] { 166, 151, 133, 130, 147, 214, 144, 159, 154, 147, 133 }, 246);
            toolTip.SetToolTip(pasteButton, "Get files from the clipboard.\r\nFull paths are expected, each file on a separate line.\r\nThe files should exist.");
            pasteButton.UseVisualStyleBackColor = true;
            pasteButton.Click += new EventHandler(PasteButton_Click);
            // 
            // noteLabel
            // 
            noteLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            noteLabel.Location = new Point(23, 297);
            noteLabel.Name = "noteLabel";
            noteLabel.Size = new Size(409, 65);
            noteLabel.TabIndex = 10;
            noteLabel.Text = resources.GetString("IIIIlIllIIlI.Text");
            // 
            // folderPanel
            // 
            folderPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            folderPanel.Controls.Add(checkButton);
            folderPanel.Controls.Add(filterTextBox);
            folderPanel.Controls.Add(filterLabel);
            folderPanel.Controls.Add(folderLabel);
            folderPanel.Controls.Add(subfoldersCheckBox);
            folderPanel.Controls.Add(browseFolderButton);
            folderPanel.Controls.Add(folderTextBox);
            folderPanel.Location = new Point(13, 140);
            folderPanel.Name = "folderPanel";
            folderPanel.Size = new Size(431, 97);
            folderPanel.TabIndex = 5;
            // 
            // filterLabel
            // 
            filterLabel.AutoSize = true;
            filterLabel.Location = new Point(209, 41);
            filterLabel.Name = "filterLabel";
            filterLabel.Size = new Size(68, 13);
            filterLabel.TabIndex = 3;
            filterLabel.Text = UiHelper.Decode(new byte[] { 18, 61, 56, 32, 49, 38, 116, 50, 59, 38, 116, 50, 61, 56, 49, 39, 110 }, 84);
            // 
            // folderLabel
            // 
            folderLabel.AutoSize = true;
            folderLabel.Location = new Point(10, 15);
            folderLabel.Name = "folderLabel";
            folderLabel.Size = new Size(39, 13);
            folderLabel.TabIndex = 3;
            folderLabel.Text = UiHelper.Decode(new byte[] { 200, 225, 226, 234, 235, 252, 180 }, 142);
            // 
            // browseFolderButton
            // 
            browseFolderButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            browseFolderButton.Location = new Point(395, 11);
            browseFolderButton.Name = "browseFolderButton";
            browseFolderButton.Size = new Size(24, 22);
            browseFolderButton.TabIndex = 1;
            browseFolderButton.Text = UiHelper.Decode(new byte[] { 62, 62, 62 }, 16);
            browseFolderButton.UseVisualStyleBackColor = true;
            browseFolderButton.Click += new EventHandler(BrowseFolderButton_Click);
            browseFolderButton.Resize += new EventHandler(BrowseFolderButton_Resize);
            // 
            // folderTextBox
            // 
            folderTextBox.AllowDrop = true;
            folderTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            folderTextBox.Location = new Point(53, 12);
            folderTextBox.Name = "folderTextBox";
            folderTextBox.Size = new Size(342, 20);
            folderTextBox.TabIndex = 0;
            folderTextBox.DragDrop += new DragEventHandler(FolderTextBox_DragDrop);
            folderTextBox.DragEnter += new DragEventHandler(FolderTextBox_DragEnter);
            // 
            // listPanel
            // 
            listPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listPanel.Controls.Add(countLabel);
            listPanel.Controls.Add(pasteButton);
            listPanel.Controls.Add(fileListBox);
            listPanel.Controls.Add(clearButton);
            listPanel.Controls.Add(listLabel);
            listPanel.Controls.Add(deleteButton);
            listPanel.Controls.Add(addOpenedButton);
            listPanel.Controls.Add(addFilesButton);
            listPanel.Location = new Point(13, 140);
            listPanel.Name = "listPanel";
            listPanel.Size = new Size(431, 145);
            listPanel.TabIndex = 4;
            // 
            // countLabel
            // 
            countLabel.AutoSize = true;
            countLabel.Location = new Point(91, 12);
            countLabel.Name = "countLabel";
            countLabel.Size = new Size(13, 13);
            countLabel.TabIndex = 7;
            countLabel.Text = UiHelper.Decode(new byte[] { 85 }, 101);
            // 
            // fileListBox
            // 
            fileListBox.AllowDrop = true;
            fileListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            fileListBox.FormattingEnabled = true;
            fileListBox.HorizontalScrollbar = true;
            fileListBox.IntegralHeight = false;
            fileListBox.Location = new Point(16, 31);
            fileListBox.Name = "fileListBox";
            fileListBox.SelectionMode = SelectionMode.MultiExtended;
            fileListBox.Size = new Size(378, 83);
            fileListBox.Sorted = true;
            fileListBox.TabIndex = 5;
            fileListBox.DragDrop += new DragEventHandler(FileListBox_DragDrop);
            fileListBox.DragEnter += new DragEventHandler(FileListBox_DragEnter);
            fileListBox.KeyDown += new KeyEventHandler(FileListBox_KeyDown);
            // 
            // clearButton
            // 
            clearButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            clearButton.Location = new Point(325, 118);
            clearButton.Name = "clearButton";
            clearButton.Size = new Size(94, 22);
            clearButton.TabIndex = 4;
            clearButton.Text = UiHelper.Decode(new byte[] { 32, 15, 6, 2, 17, 67, 23, 11, 6, 67, 15, 10, 16, 23 }, 99);
            clearButton.UseVisualStyleBackColor = true;
            clearButton.Click += new EventHandler(ClearButton_Click);
            // 
            // listLabel
            // 
            listLabel.AutoSize = true;
            listLabel.Location = new Point(13, 12);
            listLabel.Name = "listLabel";
            listLabel.Size = new Size(73, 13);
            listLabel.TabIndex = 5;
            listLabel.Text = UiHelper.Decode(new byte[] { 73, 127, 118, 127, 121, 110, 127, 126, 58, 124, 115, 118, 127, 105, 32 }, 26);
            // 
            // folderBrowserDialog
            // 
            folderBrowserDialog.Description = "Folder to get the files from";
            folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
            // 
            // openFileDialog
            // 
            openFileDialog.Filter = "*.*|*.*";
            openFileDialog.Multiselect = true;
            openFileDialog.SupportMultiDottedExtensions = true;
            openFileDialog.Title = "Select file(s) for the list";
            // 
            // scriptLabel
            // 
            scriptLabel.AutoSize = true;
            scriptLabel.Location = new Point(23, 14);
            scriptLabel.Name = "scriptLabel";
            scriptLabel.Size = new Size(37, 13);
            scriptLabel.TabIndex = 16;
            scriptLabel.Text = UiHelper.Decode(new byte[] { 124, 76, 93, 70, 95, 91, 21 }, 47);
            // 
            // browseScriptButton
            // 
            browseScriptButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            browseScriptButton.Location = new Point(408, 10);
            browseScriptButton.Name = "browseScriptButton";
            browseScriptButton.Size = new Size(24, 23);
            browseScriptButton.TabIndex = 2;
            browseScriptButton.Text = UiHelper.Decode(new byte[] { 13, 13, 13 }, 35);
            browseScriptButton.UseVisualStyleBackColor = true;
            browseScriptButton.Click += new EventHandler(BrowseScriptButton_Click);
            browseScriptButton.Resize += new EventHandler(BrowseScriptButton_Resize);
            // 
            // scriptComboBox
            // 
            scriptComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            scriptComboBox.FormattingEnabled = true;
            scriptComboBox.Location = new Point(67, 11);
            scriptComboBox.Name = "scriptComboBox";
            scriptComboBox.Size = new Size(341, 21);
            scriptComboBox.TabIndex = 1;
            // 
            // FileSelectionForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(456, 411);
            this.Controls.Add(listPanel);
            this.Controls.Add(redrawCheckBox);
            this.Controls.Add(scriptComboBox);
            this.Controls.Add(scriptLabel);
            this.Controls.Add(browseScriptButton);
            this.Controls.Add(sourceComboBox);
            this.Controls.Add(noteLabel);
            this.Controls.Add(infoLabel);
            this.Controls.Add(cancelButton);
            this.Controls.Add(okButton);
            this.Controls.Add(folderPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FileSelectionForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = UiHelper.Decode(new byte[] { 24, 63, 36, 106, 57, 41, 56, 35, 58, 62, 106, 44, 37, 56, 106, 39, 63, 38, 62, 35, 58, 38, 47, 106, 44, 35, 38, 47, 57 }, 74);
            this.FormClosing += new FormClosingEventHandler(FileSelectionForm_FormClosing);
            this.VisibleChanged += new EventHandler(FileSelectionForm_VisibleChanged);
            folderPanel.ResumeLayout(false);
            folderPanel.PerformLayout();
            listPanel.ResumeLayout(false);
            listPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
