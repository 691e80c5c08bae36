/*
 * Lets the user edit application settings in a modal-style dialog without touching the live
 * settings until OK is pressed. The constructor copies the caller's AppSettings into a working
 * copy and fills the controls from it through LoadOptions. OkButton_Click reads every control back
 * into the copy, saves it, and then copies it into the caller's object. Cancel, or closing the
 * window, simply discards the copy. Several change handlers keep dependent controls consistent:
 * separator boxes follow their checkboxes, and validation at start-up is kept apart from the
 * "always" compare choice.
 */
using System;

namespace XmlEditor {

    public class OptionsForm : System.Windows.Forms.Form {

        // Instance fields.
        private AppSettings settings, editedSettings;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox collapseAfterLoadCheckBox;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.CheckBox pasteCollapsedCheckBox;
        private System.Windows.Forms.CheckBox tableContinuousCheckBox;
        private System.Windows.Forms.CheckBox hideTextTabCheckBox;
        private System.Windows.Forms.CheckBox rememberLastCellCheckBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button clearRecentButton;
        private System.Windows.Forms.CheckBox jumpAnyLastCellCheckBox;
        private System.Windows.Forms.CheckBox useSeparatorCopyCheckBox;
        private System.Windows.Forms.CheckBox useSeparatorPasteCheckBox;
        private System.Windows.Forms.TextBox separatorCopyTextBox;
        private System.Windows.Forms.TextBox separatorPasteTextBox;
        private System.Windows.Forms.CheckBox overwriteReadOnlyCheckBox;
        private System.Windows.Forms.CheckBox useUndoCheckBox;
        private System.Windows.Forms.TextBox undoStepsTextBox;
        private System.Windows.Forms.Button resetDefaultsButton;
        private System.Windows.Forms.CheckBox adaptAfterExpandCollapseCheckBox;
        private System.Windows.Forms.CheckBox compareAutomaticallyCheckBox;
        private System.Windows.Forms.CheckBox compareModeStartUpCheckBox;
        private System.Windows.Forms.Panel compareModePanel;
        private System.Windows.Forms.ComboBox compareModeComboBox;
        private System.Windows.Forms.GroupBox editingGroupBox;
        private System.Windows.Forms.GroupBox generalGroupBox;
        private System.Windows.Forms.GroupBox compareGroupBox;
        private System.Windows.Forms.GroupBox textEditorGroupBox;
        private System.Windows.Forms.CheckBox tabReplacedBySpacesCheckBox;
        private System.Windows.Forms.Label tabWidthLabel;
        private System.Windows.Forms.TextBox tabWidthTextBox;
        private System.Windows.Forms.GroupBox validationGroupBox;
        private System.Windows.Forms.CheckBox validationModeStartUpCheckBox;
        private System.Windows.Forms.CheckBox displayElementsAsTableCheckBox;
        private System.Windows.Forms.CheckBox useUndoTextCheckBox;
        private System.Windows.Forms.CheckBox instanceReuseCheckBox;
        private System.Windows.Forms.CheckBox checkNewerVersionCheckBox;

        // Class constructor.
        public OptionsForm(AppSettings currentSettings) {
            InitializeComponent();
            Icon = UiHelper.GetAppIcon();
            settings = currentSettings;
            // Working on a copy is what makes Cancel and closing the window discard all edits,
            // including cleared recent lists and reset defaults.
            editedSettings = new AppSettings(currentSettings);
            // LoadOptions must run after InitializeComponent, because it writes into controls that
            // InitializeComponent creates.
            LoadOptions(editedSettings);
        }

        // Class destructor.
        ~OptionsForm() {
            // The icon is disposed here, when the finalizer runs, rather than in Dispose.
            Icon.Dispose();
            settings = null;
            editedSettings = null;
        }

        // Instance methods.
        public void LoadOptions(AppSettings options) {
            // Copies each stored setting into its control; OkButton_Click reads the same controls
            // back in matching order.
            collapseAfterLoadCheckBox.Checked = options.CollapseAfterLoad;
            pasteCollapsedCheckBox.Checked = options.PasteCollapsed;
            adaptAfterExpandCollapseCheckBox.Checked = options.AdaptAfterExpandCollapse;
            tableContinuousCheckBox.Checked = options.TableContinuous;
            hideTextTabCheckBox.Checked = options.HideTextTab;
            instanceReuseCheckBox.Checked = options.InstanceReuse;
            checkNewerVersionCheckBox.Checked = options.CheckNewerVersion;
            rememberLastCellCheckBox.Checked = options.RememberLastCell;
            jumpAnyLastCellCheckBox.Checked = options.JumpAnyLastCell;
            overwriteReadOnlyCheckBox.Checked = options.OverwriteReadOnly;
            useSeparatorCopyCheckBox.Checked = options.UseSeparatorCopy;
            useSeparatorPasteCheckBox.Checked = options.UseSeparatorPaste;
            useUndoCheckBox.Checked = options.UseUndo;
            useUndoTextCheckBox.Checked = options.UseUndoText;
            displayElementsAsTableCheckBox.Checked = options.DisplayElementsAsTable;
            // The checkbox is hidden and forced unchecked after loading, so OK always stores false
            // for DisplayElementsAsTable whatever was saved.
            displayElementsAsTableCheckBox.Visible = false;
            displayElementsAsTableCheckBox.Checked = false;
            compareAutomaticallyCheckBox.Checked = options.CompareAutomatically;
            // CompareModeStartUp is split across two controls: 0 leaves the checkbox unchecked,
            // and any other value checks it.
            compareModeStartUpCheckBox.Checked = options.CompareModeStartUp != 0;
            tabReplacedBySpacesCheckBox.Checked = options.TabReplacedBySpaces;
            validationModeStartUpCheckBox.Checked = options.ValidationModeStartUp;
            // Only the value 1 selects index 1 ("always"); every other value, including 0 and 2,
            // selects index 0 ("for 2 files").
            compareModeComboBox.SelectedIndex = options.CompareModeStartUp == 1 ? 1 : 0;
            separatorCopyTextBox.Text = options.SeparatorCopyText;
            separatorPasteTextBox.Text = options.SeparatorPasteText;
            undoStepsTextBox.Text = options.UndoSteps.ToString();
            tabWidthTextBox.Text = options.TabWidth.ToString();
            OptionCheckBox_CheckedChanged(null, null);
            // Setting Checked to the value it already has raises no CheckedChanged, so these calls
            // set the separator boxes' Enabled state directly after loading.
            UseSeparatorCopyCheckBox_CheckedChanged(null, null);
            UseSeparatorPasteCheckBox_CheckedChanged(null, null);
        }

        private void OkButton_Click(object sender, System.EventArgs e) {
            editedSettings.CollapseAfterLoad = collapseAfterLoadCheckBox.Checked;
            editedSettings.PasteCollapsed = pasteCollapsedCheckBox.Checked;
            editedSettings.AdaptAfterExpandCollapse = adaptAfterExpandCollapseCheckBox.Checked;
            editedSettings.TableContinuous = tableContinuousCheckBox.Checked;
            editedSettings.HideTextTab = hideTextTabCheckBox.Checked;
            editedSettings.InstanceReuse = instanceReuseCheckBox.Checked;
            editedSettings.CheckNewerVersion = checkNewerVersionCheckBox.Checked;
            editedSettings.RememberLastCell = rememberLastCellCheckBox.Checked;
            editedSettings.JumpAnyLastCell = jumpAnyLastCellCheckBox.Checked;
            editedSettings.OverwriteReadOnly = overwriteReadOnlyCheckBox.Checked;
            editedSettings.UseSeparatorCopy = useSeparatorCopyCheckBox.Checked;
            editedSettings.UseSeparatorPaste = useSeparatorPasteCheckBox.Checked;
            editedSettings.UseUndo = useUndoCheckBox.Checked;
            editedSettings.UseUndoText = useUndoTextCheckBox.Checked;
            editedSettings.DisplayElementsAsTable = displayElementsAsTableCheckBox.Checked;
            editedSettings.CompareAutomatically = compareAutomaticallyCheckBox.Checked;
            // Reverses the split done in LoadOptions: unchecked saves 0, "always" saves 1, and
            // "for 2 files" saves 2. For example, a stored 2 loads as checked with index 0 and
            // saves back as 2.
            editedSettings.CompareModeStartUp = !compareModeStartUpCheckBox.Checked ? 0 : compareModeComboBox.SelectedIndex == 1 ? 1 : 2;
            editedSettings.ValidationModeStartUp = validationModeStartUpCheckBox.Checked;
            editedSettings.TabReplacedBySpaces = tabReplacedBySpacesCheckBox.Checked;
            editedSettings.SeparatorCopyText = separatorCopyTextBox.Text;
            editedSettings.SeparatorPasteText = separatorPasteTextBox.Text;
            int value;
            // Text that does not parse as an integer is stored as 0; per the tooltips, 0 means no
            // undo limit and the system tab width.
            if (!Int32.TryParse(undoStepsTextBox.Text, out value)) 
                value = 0;
            editedSettings.UndoSteps = value;
            if (!Int32.TryParse(tabWidthTextBox.Text, out value)) 
                value = 0;
            editedSettings.TabWidth = value;
            // The settings are persisted before the live object is updated, so the saved values
            // and the in-memory values match.
            editedSettings.SaveSettings(new System.Drawing.Rectangle());
            settings.CopyFrom(editedSettings);
            Close();
        }
        
        private void CancelButton_Click(object sender, System.EventArgs e) {
            Close();
        }

        private void ClearRecentButton_Click(object sender, System.EventArgs e) {
            // Blanks slots 0 to 14 of both recent lists in the working copy only. The lists must
            // have at least 15 entries, and the change persists only if OK is pressed.
            for (int i = 0; i < 15; i++) {
                editedSettings.RecentFileList[i] = "";
                editedSettings.RecentXPathList[i] = "";
            }
        }
        
        private void ResetDefaultsButton_Click(object sender, System.EventArgs e) {
            // Resets the working copy and then reloads it, so the controls show the defaults;
            // nothing is saved until OK.
            editedSettings.ResetToDefaults(false);
            LoadOptions(editedSettings);
        }
        
        private void OptionCheckBox_CheckedChanged(object sender, System.EventArgs e) {}
        
        private void UseSeparatorCopyCheckBox_CheckedChanged(object sender, System.EventArgs e) {
            // The separator text box is editable only while its checkbox is ticked, although its
            // text is saved either way.
            if (useSeparatorCopyCheckBox.Checked)
                separatorCopyTextBox.Enabled = true;
            else separatorCopyTextBox.Enabled = false;
        }
        
        private void UseSeparatorPasteCheckBox_CheckedChanged(object sender, System.EventArgs e) {
            if (useSeparatorPasteCheckBox.Checked)
                separatorPasteTextBox.Enabled = true;
            else separatorPasteTextBox.Enabled = false;
        }
        
        /// <summary>
        /// Normalises the text to an integer by parsing it as a double and truncating toward zero.
        /// For example, "3.7" becomes "3", "-2.5" becomes "-2", and "abc" becomes "0".
        /// </summary>
        private void UndoStepsTextBox_Validated(object sender, System.EventArgs e) {
            double value;
            if (!Double.TryParse(undoStepsTextBox.Text, out value)) 
                value = 0;
            int number = (int)value;
            undoStepsTextBox.Text = number.ToString();
        }
        
        private void UndoStepsTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
            // Validated fires only when focus leaves the box, so Enter runs the same normalisation
            // immediately.
            if (e.KeyChar == '\r')
                UndoStepsTextBox_Validated(null, null);
        }
        
        private void CollectGarbage() {
            // Shows a wait cursor while forcing two collections around WaitForPendingFinalizers.
            // The second pass reclaims objects that were released only when their finalizers ran,
            // and the previous cursor is restored afterwards.
            System.Windows.Forms.Cursor previousCursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            UiHelper.SetCursor(previousCursor);
        }
        
        private void OptionsForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e) {
            // Runs after every close, whether by OK, Cancel or the window frame.
            CollectGarbage();
        }
        
        private void CompareModeStartUpCheckBox_CheckedChanged(object sender, System.EventArgs e) {
            // The compare-mode combo is visible only while compare mode at start-up is checked.
            if (compareModeStartUpCheckBox.Checked)
                compareModePanel.Show();
            else compareModePanel.Hide();
        }

        private void TabWidthTextBox_Validated(object sender, System.EventArgs e) {
            double value;
            if (!Double.TryParse(tabWidthTextBox.Text, out value)) 
                value = 0;
            int number = (int)value;
            tabWidthTextBox.Text = number.ToString();
        }
        
        private void TabWidthTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
            if (e.KeyChar == '\r')
                TabWidthTextBox_Validated(null, null);
        }
        
        private void ValidationModeStartUpCheckBox_CheckedChanged(object sender, System.EventArgs e) {
            // Validation at start-up cannot coexist with "always": checking it moves the combo
            // back to "for 2 files". This fires even if the compare checkbox is unchecked, and the
            // resulting SelectedIndexChanged does nothing because the new index is 0.
            if (validationModeStartUpCheckBox.Checked && compareModeComboBox.SelectedIndex == 1)
                compareModeComboBox.SelectedIndex = 0;
        }
        
        private void CompareModeComboBox_SelectedIndexChanged(object sender, System.EventArgs e) {
            // The mirror rule: choosing "always" while both start-up options are checked unticks
            // validation. Unticking validation does not feed back into this handler, because
            // ValidationModeStartUpCheckBox_CheckedChanged only acts when validation is checked.
            if (validationModeStartUpCheckBox.Checked && compareModeStartUpCheckBox.Checked && compareModeComboBox.SelectedIndex == 1)
                validationModeStartUpCheckBox.Checked = false;
        }

        protected override void Dispose(bool disposing) {
            // The components container owns the tooltip, so disposing it releases the tooltip with
            // the form.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates, positions and groups all controls, wires their event handlers, and sets
        /// captions through UiHelper.Decode and tooltips from literals or resources. Layout is
        /// suspended while the controls are built and resumed at the end.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
            this.collapseAfterLoadCheckBox = new System.Windows.Forms.CheckBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.pasteCollapsedCheckBox = new System.Windows.Forms.CheckBox();
            this.tableContinuousCheckBox = new System.Windows.Forms.CheckBox();
            this.hideTextTabCheckBox = new System.Windows.Forms.CheckBox();
            this.rememberLastCellCheckBox = new System.Windows.Forms.CheckBox();
            this.jumpAnyLastCellCheckBox = new System.Windows.Forms.CheckBox();
            this.useSeparatorCopyCheckBox = new System.Windows.Forms.CheckBox();
            this.useSeparatorPasteCheckBox = new System.Windows.Forms.CheckBox();
            this.clearRecentButton = new System.Windows.Forms.Button();
            this.overwriteReadOnlyCheckBox = new System.Windows.Forms.CheckBox();
            this.useUndoCheckBox = new System.Windows.Forms.CheckBox();
            this.undoStepsTextBox = new System.Windows.Forms.TextBox();
            this.adaptAfterExpandCollapseCheckBox = new System.Windows.Forms.CheckBox();
            this.compareAutomaticallyCheckBox = new System.Windows.Forms.CheckBox();
            this.compareModeStartUpCheckBox = new System.Windows.Forms.CheckBox();
            this.compareModeComboBox = new System.Windows.Forms.ComboBox();
            this.tabReplacedBySpacesCheckBox = new System.Windows.Forms.CheckBox();
            this.tabWidthTextBox = new System.Windows.Forms.TextBox();
            this.tabWidthLabel = new System.Windows.Forms.Label();
            this.displayElementsAsTableCheckBox = new System.Windows.Forms.CheckBox();
            this.useUndoTextCheckBox = new System.Windows.Forms.CheckBox();
            this.instanceReuseCheckBox = new System.Windows.Forms.CheckBox();
            this.checkNewerVersionCheckBox = new System.Windows.Forms.CheckBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.separatorCopyTextBox = new System.Windows.Forms.TextBox();
            this.separatorPasteTextBox = new System.Windows.Forms.TextBox();
            this.resetDefaultsButton = new System.Windows.Forms.Button();
            this.compareModePanel = new System.Windows.Forms.Panel();
            this.editingGroupBox = new System.Windows.Forms.GroupBox();
            this.generalGroupBox = new System.Windows.Forms.GroupBox();
            this.compareGroupBox = new System.Windows.Forms.GroupBox();
            this.textEditorGroupBox = new System.Windows.Forms.GroupBox();
            this.validationGroupBox = new System.Windows.Forms.GroupBox();
            this.validationModeStartUpCheckBox = new System.Windows.Forms.CheckBox();
            this.compareModePanel.SuspendLayout();
            this.editingGroupBox.SuspendLayout();
            this.generalGroupBox.SuspendLayout();
            this.compareGroupBox.SuspendLayout();
            this.textEditorGroupBox.SuspendLayout();
            this.validationGroupBox.SuspendLayout();
            this.SuspendLayout();

            // Set collapseAfterLoadCheckBox's properties.
            this.collapseAfterLoadCheckBox.AutoSize = true;
            this.collapseAfterLoadCheckBox.Location = new System.Drawing.Point(16, 23);
            this.collapseAfterLoadCheckBox.Name = "collapseAfterLoadCheckBox";
            this.collapseAfterLoadCheckBox.Size = new System.Drawing.Size(150, 17);
            this.collapseAfterLoadCheckBox.TabIndex = 0;
            this.collapseAfterLoadCheckBox.Text = UiHelper.Decode(new byte[]
            {
                98, 78, 77, 
                77, 64, 81, 
                82, 68, 1, 
                64, 77, 77, 
                1, 66, 68, 
                77, 77, 82, 
                1, 64, 71, 
                85, 68, 83, 
                1, 77, 78, 
                64, 69
            }, 33);
            this.toolTip.SetToolTip(this.collapseAfterLoadCheckBox, "If checked: All cells except root are collapsed after loading data.");
            this.collapseAfterLoadCheckBox.UseVisualStyleBackColor = true;

            // Set toolTip's properties.
            this.toolTip.AutoPopDelay = 10000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 100;

            // Set pasteCollapsedCheckBox's properties.
            this.pasteCollapsedCheckBox.AutoSize = true;
            this.pasteCollapsedCheckBox.Location = new System.Drawing.Point(16, 46);
            this.pasteCollapsedCheckBox.Name = "pasteCollapsedCheckBox";
            this.pasteCollapsedCheckBox.Size = new System.Drawing.Size(125, 17);
            this.pasteCollapsedCheckBox.TabIndex = 1;
            this.pasteCollapsedCheckBox.Text = UiHelper.Decode(new byte[]
            {
                54, 7, 21, 
                18, 3, 70, 
                5, 9, 10, 
                10, 7, 22, 
                21, 3, 2, 
                70, 5, 3, 
                10, 10, 21
            }, 102);
            this.toolTip.SetToolTip(this.pasteCollapsedCheckBox, "If checked: Pasted children's cells are collapsed.");
            this.pasteCollapsedCheckBox.UseVisualStyleBackColor = true;

            // Set tableContinuousCheckBox's properties.
            this.tableContinuousCheckBox.AutoSize = true;
            this.tableContinuousCheckBox.Location = new System.Drawing.Point(16, 92);
            this.tableContinuousCheckBox.Name = "tableContinuousCheckBox";
            this.tableContinuousCheckBox.Size = new System.Drawing.Size(173, 17);
            this.tableContinuousCheckBox.TabIndex = 3;
            this.tableContinuousCheckBox.Text = UiHelper.Decode(new byte[]
            {
                68, 113, 114, 
                124, 117, 48, 
                98, 127, 103, 
                99, 48, 125, 
                101, 99, 100, 
                48, 114, 117, 
                48, 115, 127, 
                126, 100, 121, 
                126, 101, 127, 
                101, 99
            }, 16);
            this.toolTip.SetToolTip(this.tableContinuousCheckBox, resources.GetString("IlIlIlIIIIlI.ToolTip"));
            this.tableContinuousCheckBox.UseVisualStyleBackColor = true;

            // Set hideTextTabCheckBox's properties.
            this.hideTextTabCheckBox.AutoSize = true;
            this.hideTextTabCheckBox.Location = new System.Drawing.Point(16, 25);
            this.hideTextTabCheckBox.Name = "hideTextTabCheckBox";
            this.hideTextTabCheckBox.Size = new System.Drawing.Size(182, 17);
            this.hideTextTabCheckBox.TabIndex = 0;
            this.hideTextTabCheckBox.Text = UiHelper.Decode(new byte[]
            {
                103, 70, 75, 
                74, 15, 115, 
                8, 91, 74, 
                87, 91, 115, 
                8, 15, 91, 
                78, 77, 15, 
                70, 73, 15, 
                87, 66, 67, 
                15, 70, 92, 
                15, 88, 74, 
                67, 67, 2, 
                73, 64, 93, 
                66, 74, 75
            }, 47);
            this.toolTip.SetToolTip(this.hideTextTabCheckBox, "If not checked: Together with an 'xml' tab there is also a 'text' tab present.\r\nIf checked: Text tab appears only when an error is found in xml data.");
            this.hideTextTabCheckBox.UseVisualStyleBackColor = true;

            // Set rememberLastCellCheckBox's properties.
            this.rememberLastCellCheckBox.AutoSize = true;
            this.rememberLastCellCheckBox.Location = new System.Drawing.Point(16, 115);
            this.rememberLastCellCheckBox.Name = "rememberLastCellCheckBox";
            this.rememberLastCellCheckBox.Size = new System.Drawing.Size(277, 17);
            this.rememberLastCellCheckBox.TabIndex = 4;
            this.rememberLastCellCheckBox.Text = UiHelper.Decode(new byte[]
            {
                135, 176, 184, 
                176, 184, 183, 
                176, 167, 245, 
                161, 189, 176, 
                245, 185, 180, 
                166, 161, 245, 
                182, 176, 185, 
                185, 245, 180, 
                187, 177, 245, 
                161, 167, 172, 
                245, 161, 186, 
                245, 167, 176, 
                161, 160, 167, 
                187, 245, 161, 
                186, 245, 188, 
                161, 245, 180, 
                179, 161, 176, 
                167, 245, 185, 
                186, 180, 177
            }, 213);
            this.toolTip.SetToolTip(this.rememberLastCellCheckBox, "When a file is closed remember the cell position.\r\nIf checked: Try to jump to remembered position when a recent file is opened again.");
            this.rememberLastCellCheckBox.UseVisualStyleBackColor = true;

            // Set rememberLastCellCheckBox's events.
            this.rememberLastCellCheckBox.CheckedChanged += new System.EventHandler(this.OptionCheckBox_CheckedChanged);

            // Set jumpAnyLastCellCheckBox's properties.
            this.jumpAnyLastCellCheckBox.AutoSize = true;
            this.jumpAnyLastCellCheckBox.Location = new System.Drawing.Point(33, 138);
            this.jumpAnyLastCellCheckBox.Name = "jumpAnyLastCellCheckBox";
            this.jumpAnyLastCellCheckBox.Size = new System.Drawing.Size(261, 17);
            this.jumpAnyLastCellCheckBox.TabIndex = 5;
            this.jumpAnyLastCellCheckBox.Text = UiHelper.Decode(new byte[]
            {
                153, 191, 180, 
                237, 185, 162, 
                237, 184, 190, 
                168, 237, 191, 
                168, 174, 168, 
                163, 185, 237, 
                161, 172, 190, 
                185, 237, 174, 
                168, 161, 161, 
                237, 168, 187, 
                168, 163, 237, 
                171, 162, 191, 
                237, 163, 162, 
                163, 224, 191, 
                168, 174, 168, 
                163, 185, 237, 
                171, 164, 161, 
                168, 190
            }, 205);
            this.toolTip.SetToolTip(this.jumpAnyLastCellCheckBox, "Try to use the first valid recent path for a loaded file even it's not between recent files.");
            this.jumpAnyLastCellCheckBox.UseVisualStyleBackColor = true;

            // Set useSeparatorCopyCheckBox's properties.
            this.useSeparatorCopyCheckBox.AutoSize = true;
            this.useSeparatorCopyCheckBox.Location = new System.Drawing.Point(334, 23);
            this.useSeparatorCopyCheckBox.Name = "useSeparatorCopyCheckBox";
            this.useSeparatorCopyCheckBox.Size = new System.Drawing.Size(257, 17);
            this.useSeparatorCopyCheckBox.TabIndex = 6;
            this.useSeparatorCopyCheckBox.Text = UiHelper.Decode(new byte[]
            {
                127, 94, 93, 
                82, 85, 94, 27, 
                66, 84, 78, 73, 
                27, 84, 76, 85, 
                27, 72, 94, 75, 
                90, 73, 90, 79, 
                84, 73, 27, 93, 
                84, 73, 27, 88, 
                84, 75, 66, 82, 
                85, 92, 27, 72, 
                82, 86, 75, 87, 
                94, 27, 79, 94, 
                67, 79
            }, 59);
            this.toolTip.SetToolTip(this.useSeparatorCopyCheckBox, "If checked: Instead of default Tab character you can define your own character for a copy.");
            this.useSeparatorCopyCheckBox.UseVisualStyleBackColor = true;

            // Set useSeparatorCopyCheckBox's events.
            this.useSeparatorCopyCheckBox.CheckedChanged += new System.EventHandler(this.UseSeparatorCopyCheckBox_CheckedChanged);

            // Set useSeparatorPasteCheckBox's properties.
            this.useSeparatorPasteCheckBox.AutoSize = true;
            this.useSeparatorPasteCheckBox.Location = new System.Drawing.Point(334, 46);
            this.useSeparatorPasteCheckBox.Name = "useSeparatorPasteCheckBox";
            this.useSeparatorPasteCheckBox.Size = new System.Drawing.Size(254, 17);
            this.useSeparatorPasteCheckBox.TabIndex = 8;
            this.useSeparatorPasteCheckBox.Text = UiHelper.Decode(new byte[]
            {
                166, 135, 132, 
                139, 140, 135, 194, 
                155, 141, 151, 144, 
                194, 141, 149, 140, 
                194, 145, 135, 146, 
                131, 144, 131, 150, 
                141, 144, 194, 132, 
                141, 144, 194, 146, 
                131, 145, 150, 139, 
                140, 133, 194, 145, 
                139, 143, 146, 142, 
                135, 194, 150, 135, 
                154, 150
            }, 226);
            this.toolTip.SetToolTip(this.useSeparatorPasteCheckBox, "If checked: Instead of default Tab character you can define your own character for paste.");
            this.useSeparatorPasteCheckBox.UseVisualStyleBackColor = true;

            // Set useSeparatorPasteCheckBox's events.
            this.useSeparatorPasteCheckBox.CheckedChanged += new System.EventHandler(this.UseSeparatorPasteCheckBox_CheckedChanged);

            // Set clearRecentButton's properties.
            this.clearRecentButton.Location = new System.Drawing.Point(334, 19);
            this.clearRecentButton.Name = "clearRecentButton";
            this.clearRecentButton.Size = new System.Drawing.Size(297, 23);
            this.clearRecentButton.TabIndex = 3;
            this.clearRecentButton.Text = UiHelper.Decode(new byte[]
            {
                180, 149, 156, 
                149, 132, 149, 208, 
                130, 149, 147, 149, 
                158, 132, 208, 150, 
                153, 156, 149, 131, 
                208, 145, 158, 148, 
                208, 136, 128, 145, 
                132, 152, 131
            }, 240);
            this.toolTip.SetToolTip(this.clearRecentButton, "Forget information about lastly opened files and lastly used xpaths.");
            this.clearRecentButton.UseVisualStyleBackColor = true;

            // Set clearRecentButton's events.
            this.clearRecentButton.Click += new System.EventHandler(this.ClearRecentButton_Click);

            // Set overwriteReadOnlyCheckBox's properties.
            this.overwriteReadOnlyCheckBox.AutoSize = true;
            this.overwriteReadOnlyCheckBox.Location = new System.Drawing.Point(16, 49);
            this.overwriteReadOnlyCheckBox.Name = "overwriteReadOnlyCheckBox";
            this.overwriteReadOnlyCheckBox.Size = new System.Drawing.Size(208, 17);
            this.overwriteReadOnlyCheckBox.TabIndex = 1;
            this.overwriteReadOnlyCheckBox.Text = UiHelper.Decode(new byte[]
            {
                171, 148, 153, 
                146, 220, 143, 157, 
                138, 149, 146, 155, 
                220, 149, 155, 146, 
                147, 142, 153, 220, 
                142, 153, 157, 152, 
                209, 147, 146, 144, 
                133, 220, 157, 136, 
                136, 142, 149, 158, 
                137, 136, 153
            }, 252);
            this.toolTip.SetToolTip(this.overwriteReadOnlyCheckBox, "If checked: If a destination file is read-only remove this flag and overwrite a file without any prompt.");
            this.overwriteReadOnlyCheckBox.UseVisualStyleBackColor = true;

            // Set useUndoCheckBox's properties.
            this.useUndoCheckBox.AutoSize = true;
            this.useUndoCheckBox.Location = new System.Drawing.Point(334, 69);
            this.useUndoCheckBox.Name = "useUndoCheckBox";
            this.useUndoCheckBox.Size = new System.Drawing.Size(263, 17);
            this.useUndoCheckBox.TabIndex = 10;
            this.useUndoCheckBox.Text = UiHelper.Decode(new byte[]
            {
                27, 32, 42, 
                33, 110, 39, 
                32, 110, 58, 
                47, 44, 34, 
                43, 110, 43, 
                42, 39, 58, 
                33, 60, 110, 
                39, 61, 110, 
                43, 32, 47, 
                44, 34, 43, 
                42, 110, 99, 
                110, 32, 59, 
                35, 44, 43, 
                60, 110, 33, 
                40, 110, 61, 
                58, 43, 62, 
                61, 110, 39, 
                61
            }, 78);
            this.toolTip.SetToolTip(this.useUndoCheckBox, resources.GetString("llIIIIllllll.ToolTip"));
            this.useUndoCheckBox.UseVisualStyleBackColor = true;

            // Set undoStepsTextBox's properties.
            this.undoStepsTextBox.Location = new System.Drawing.Point(600, 67);
            this.undoStepsTextBox.Name = "undoStepsTextBox";
            this.undoStepsTextBox.Size = new System.Drawing.Size(31, 20);
            this.undoStepsTextBox.TabIndex = 11;
            this.toolTip.SetToolTip(this.undoStepsTextBox, "Use zero for no limited number of undo steps.");
            this.undoStepsTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.UndoStepsTextBox_KeyPress);
            this.undoStepsTextBox.Validated += new System.EventHandler(this.UndoStepsTextBox_Validated);

            // Set adaptAfterExpandCollapseCheckBox's properties.
            this.adaptAfterExpandCollapseCheckBox.AutoSize = true;
            this.adaptAfterExpandCollapseCheckBox.Location = new System.Drawing.Point(16, 69);
            this.adaptAfterExpandCollapseCheckBox.Name = "adaptAfterExpandCollapseCheckBox";
            this.adaptAfterExpandCollapseCheckBox.Size = new System.Drawing.Size(230, 17);
            this.adaptAfterExpandCollapseCheckBox.TabIndex = 2;
            this.adaptAfterExpandCollapseCheckBox.Text = UiHelper.Decode(new byte[]
            {
                223, 250, 255, 
                238, 234, 190, 253, 
                241, 242, 235, 243, 
                240, 237, 190, 233, 
                247, 250, 234, 246, 
                190, 255, 248, 234, 
                251, 236, 190, 251, 
                230, 238, 255, 240, 
                250, 177, 253, 241, 
                242, 242, 255, 238, 
                237, 251
            }, 158);
            this.toolTip.SetToolTip(this.adaptAfterExpandCollapseCheckBox, "If checked: Automatically adapt width of the columns after expanding or collapsing a cell");
            this.adaptAfterExpandCollapseCheckBox.UseVisualStyleBackColor = true;

            // Set compareAutomaticallyCheckBox's properties.
            this.compareAutomaticallyCheckBox.AutoSize = true;
            this.compareAutomaticallyCheckBox.Location = new System.Drawing.Point(16, 22);
            this.compareAutomaticallyCheckBox.Name = "compareAutomaticallyCheckBox";
            this.compareAutomaticallyCheckBox.Size = new System.Drawing.Size(153, 17);
            this.compareAutomaticallyCheckBox.TabIndex = 0;
            this.compareAutomaticallyCheckBox.Text = UiHelper.Decode(new byte[]
            {
                66, 110, 108, 
                113, 96, 115, 
                100, 33, 103, 
                104, 109, 100, 
                114, 33, 96, 
                116, 117, 110, 
                108, 96, 117, 
                104, 98, 96, 
                109, 109, 120
            }, 1);
            this.toolTip.SetToolTip(this.compareAutomaticallyCheckBox, "Valid for compare mode:\r\nIf checked: Do a comparison automatically for any two files which are currently displayed\r\nIf unchecked: Comparing is invoked only when a new file is loaded on the right side");
            this.compareAutomaticallyCheckBox.UseVisualStyleBackColor = true;

            // Set compareModeStartUpCheckBox's properties.
            this.compareModeStartUpCheckBox.AutoSize = true;
            this.compareModeStartUpCheckBox.Location = new System.Drawing.Point(334, 22);
            this.compareModeStartUpCheckBox.Name = "compareModeStartUpCheckBox";
            this.compareModeStartUpCheckBox.Size = new System.Drawing.Size(224, 17);
            this.compareModeStartUpCheckBox.TabIndex = 1;
            this.compareModeStartUpCheckBox.Text = UiHelper.Decode(new byte[]
            {
                71, 99, 125, 
                96, 119, 124, 52, 
                96, 123, 52, 119, 
                123, 121, 100, 117, 
                102, 113, 52, 121, 
                123, 112, 113, 52, 
                99, 124, 113, 122, 
                52, 103, 96, 117, 
                102, 96, 125, 122, 
                115, 52, 97, 100
            }, 20);
            this.toolTip.SetToolTip(this.compareModeStartUpCheckBox, "Unchecked: Stay in normal mode after start up\r\nChecked: Switch to compare mode\r\na) always\r\nb) if 2 files are coming as input parameters");
            this.compareModeStartUpCheckBox.UseVisualStyleBackColor = true;

            // Set compareModeStartUpCheckBox's events.
            this.compareModeStartUpCheckBox.CheckedChanged += new System.EventHandler(this.CompareModeStartUpCheckBox_CheckedChanged);

            // Set compareModeComboBox's properties.
            this.compareModeComboBox.BackColor = System.Drawing.SystemColors.Window;
            this.compareModeComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.compareModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.compareModeComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.compareModeComboBox.FormattingEnabled = true;
            this.compareModeComboBox.IntegralHeight = false;
            this.compareModeComboBox.Items.AddRange(new object[]
            {
                "for 2 files",
                "always"
            });
            this.compareModeComboBox.Location = new System.Drawing.Point(0, 0);
            this.compareModeComboBox.Name = "compareModeComboBox";
            this.compareModeComboBox.Size = new System.Drawing.Size(67, 21);
            this.compareModeComboBox.TabIndex = 0;
            this.toolTip.SetToolTip(this.compareModeComboBox, "Switch to compare mode always or\r\nonly if 2 files are coming as input parameters");

            // Set compareModeComboBox's events.
            this.compareModeComboBox.SelectedIndexChanged += new System.EventHandler(this.CompareModeComboBox_SelectedIndexChanged);

            // Set tabReplacedBySpacesCheckBox's properties.
            this.tabReplacedBySpacesCheckBox.AutoSize = true;
            this.tabReplacedBySpacesCheckBox.Location = new System.Drawing.Point(16, 22);
            this.tabReplacedBySpacesCheckBox.Name = "tabReplacedBySpacesCheckBox";
            this.tabReplacedBySpacesCheckBox.Size = new System.Drawing.Size(150, 17);
            this.tabReplacedBySpacesCheckBox.TabIndex = 0;
            this.tabReplacedBySpacesCheckBox.Text = UiHelper.Decode(new byte[]
            {
                67, 118, 117, 
                55, 126, 100, 55, 
                101, 114, 103, 
                123, 118, 116, 
                114, 115, 55, 
                117, 110, 55, 
                100, 103, 118, 
                116, 114, 100
            }, 23);
            this.toolTip.SetToolTip(this.tabReplacedBySpacesCheckBox, "If checked: newly typed Tab in text editor will be replaced by spaces\r\nAlready existed Tab characters are not changed");
            this.tabReplacedBySpacesCheckBox.UseVisualStyleBackColor = true;

            // Set tabWidthTextBox's properties.
            this.tabWidthTextBox.Location = new System.Drawing.Point(178, 41);
            this.tabWidthTextBox.Name = "tabWidthTextBox";
            this.tabWidthTextBox.Size = new System.Drawing.Size(31, 20);
            this.tabWidthTextBox.TabIndex = 2;
            this.toolTip.SetToolTip(this.tabWidthTextBox, "Use zero for system specified tab width");

            // Set tabWidthTextBox's events.
            this.tabWidthTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TabWidthTextBox_KeyPress);
            this.tabWidthTextBox.Validated += new System.EventHandler(this.TabWidthTextBox_Validated);

            // Set tabWidthLabel's properties.
            this.tabWidthLabel.AutoSize = true;
            this.tabWidthLabel.Location = new System.Drawing.Point(32, 44);
            this.tabWidthLabel.Name = "tabWidthLabel";
            this.tabWidthLabel.Size = new System.Drawing.Size(108, 13);
            this.tabWidthLabel.TabIndex = 1;
            this.tabWidthLabel.Text = UiHelper.Decode(new byte[]
            {
                26, 47, 44, 110, 
                57, 39, 42, 58, 
                38, 110, 102, 39, 
                32, 110, 61, 62, 
                47, 45, 43, 61, 
                103
            }, 78);
            this.toolTip.SetToolTip(this.tabWidthLabel, "Use zero for system specified tab width");

            // Set displayElementsAsTableCheckBox's properties.
            this.displayElementsAsTableCheckBox.AutoSize = true;
            this.displayElementsAsTableCheckBox.Location = new System.Drawing.Point(334, 115);
            this.displayElementsAsTableCheckBox.Name = "displayElementsAsTableCheckBox";
            this.displayElementsAsTableCheckBox.Size = new System.Drawing.Size(247, 17);
            this.displayElementsAsTableCheckBox.TabIndex = 12;
            this.displayElementsAsTableCheckBox.Text = UiHelper.Decode(new byte[]
            {
                224, 205, 215, 
                212, 200, 197, 221, 
                132, 197, 200, 200, 
                132, 193, 200, 193, 
                201, 193, 202, 208, 
                215, 132, 197, 215, 
                132, 208, 197, 198, 
                200, 193, 215, 132, 
                205, 202, 132, 215, 
                208, 197, 202, 192, 
                197, 214, 192, 132, 
                201, 203, 192, 193
            }, 164);
            this.toolTip.SetToolTip(this.displayElementsAsTableCheckBox, "Each single element is displayed as a table.\r\nIgnored in validation/comparing mode.");
            this.displayElementsAsTableCheckBox.UseVisualStyleBackColor = true;

            // Set displayElementsAsTableCheckBox's events.
            this.displayElementsAsTableCheckBox.CheckedChanged += new System.EventHandler(this.OptionCheckBox_CheckedChanged);

            // Set useUndoTextCheckBox's properties.
            this.useUndoTextCheckBox.AutoSize = true;
            this.useUndoTextCheckBox.Location = new System.Drawing.Point(334, 92);
            this.useUndoTextCheckBox.Name = "useUndoTextCheckBox";
            this.useUndoTextCheckBox.Size = new System.Drawing.Size(163, 17);
            this.useUndoTextCheckBox.TabIndex = 13;
            this.useUndoTextCheckBox.Text = UiHelper.Decode(new byte[]
            {
                112, 75, 65, 
                74, 5, 76, 75, 
                5, 81, 64, 93, 
                81, 5, 64, 65, 
                76, 81, 74, 87, 
                5, 76, 86, 5, 
                64, 75, 68, 71, 
                73, 64, 65
            }, 37);
            this.toolTip.SetToolTip(this.useUndoTextCheckBox, "If checked: Undo and Redo functionality in text editor is enabled.\r\n\r\nDisabling this option is meaningful in case of editing big files with massive replace all.");
            this.useUndoTextCheckBox.UseVisualStyleBackColor = true;

            // Set instanceReuseCheckBox's properties.
            this.instanceReuseCheckBox.AutoSize = true;
            this.instanceReuseCheckBox.Location = new System.Drawing.Point(16, 73);
            this.instanceReuseCheckBox.Name = "instanceReuseCheckBox";
            this.instanceReuseCheckBox.Size = new System.Drawing.Size(197, 17);
            this.instanceReuseCheckBox.TabIndex = 2;
            this.instanceReuseCheckBox.Text = UiHelper.Decode(new byte[]
            {
                168, 142, 152, 
                221, 152, 133, 148, 
                142, 137, 148, 147, 
                154, 221, 148, 147, 
                142, 137, 156, 147, 
                158, 152, 221, 146, 
                155, 221, 137, 149, 
                152, 221, 141, 143, 
                146, 154, 143, 156, 
                144
            }, 253);
            this.toolTip.SetToolTip(this.instanceReuseCheckBox, resources.GetString("lIIlllIlIIlI.ToolTip"));
            this.instanceReuseCheckBox.UseVisualStyleBackColor = true;

            // Set checkNewerVersionCheckBox's properties.
            this.checkNewerVersionCheckBox.AutoSize = true;
            this.checkNewerVersionCheckBox.Location = new System.Drawing.Point(334, 73);
            this.checkNewerVersionCheckBox.Name = "checkNewerVersionCheckBox";
            this.checkNewerVersionCheckBox.Size = new System.Drawing.Size(150, 17);
            this.checkNewerVersionCheckBox.TabIndex = 2;
            this.checkNewerVersionCheckBox.Text = UiHelper.Decode(new byte[]
            {
                104, 67, 78, 
                72, 64, 11, 77, 
                68, 89, 11, 74, 
                11, 69, 78, 92, 
                78, 89, 11, 93, 
                78, 89, 88, 66, 
                68, 69
            }, 43);
            this.toolTip.SetToolTip(this.checkNewerVersionCheckBox, "If checked: Let me know once if there is a newer version");
            this.checkNewerVersionCheckBox.UseVisualStyleBackColor = true;

            // Set okButton's properties.
            this.okButton.Location = new System.Drawing.Point(226, 494);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(80, 29);
            this.okButton.TabIndex = 6;
            this.okButton.Text = UiHelper.Decode(new byte[]
            {
                146, 163, 163, 
                191, 170
            }, 211);
            this.okButton.UseVisualStyleBackColor = true;

            // Set okButton's events.
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);

            // Set cancelButton's properties.
            this.cancelButton.Location = new System.Drawing.Point(346, 494);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(80, 29);
            this.cancelButton.TabIndex = 0;
            this.cancelButton.Text = UiHelper.Decode(new byte[]
            {
                6, 36, 43, 
                38, 32, 41
            }, 69);
            this.cancelButton.UseVisualStyleBackColor = true;

            // Set cancelButton's events.
            this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);

            // Set separatorCopyTextBox's properties.
            this.separatorCopyTextBox.Location = new System.Drawing.Point(600, 21);
            this.separatorCopyTextBox.Name = "separatorCopyTextBox";
            this.separatorCopyTextBox.Size = new System.Drawing.Size(31, 20);
            this.separatorCopyTextBox.TabIndex = 7;

            // Set separatorPasteTextBox's properties.
            this.separatorPasteTextBox.Location = new System.Drawing.Point(600, 44);
            this.separatorPasteTextBox.Name = "separatorPasteTextBox";
            this.separatorPasteTextBox.Size = new System.Drawing.Size(31, 20);
            this.separatorPasteTextBox.TabIndex = 9;

            // Set resetDefaultsButton's properties.
            this.resetDefaultsButton.Location = new System.Drawing.Point(334, 45);
            this.resetDefaultsButton.Name = "resetDefaultsButton";
            this.resetDefaultsButton.Size = new System.Drawing.Size(297, 23);
            this.resetDefaultsButton.TabIndex = 4;
            this.resetDefaultsButton.Text = UiHelper.Decode(new byte[]
            {
                36, 19, 5, 19, 
                2, 86, 18, 19, 
                16, 23, 3, 26, 
                2, 86, 0, 23, 
                26, 3, 19, 5
            }, 118);
            this.resetDefaultsButton.UseVisualStyleBackColor = true;

            // Set resetDefaultsButton's events.
            this.resetDefaultsButton.Click += new System.EventHandler(this.ResetDefaultsButton_Click);

            // Set compareModePanel's properties.
            this.compareModePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.compareModePanel.Controls.Add(this.compareModeComboBox);
            this.compareModePanel.Location = new System.Drawing.Point(562, 17);
            this.compareModePanel.Name = "compareModePanel";
            this.compareModePanel.Size = new System.Drawing.Size(69, 23);
            this.compareModePanel.TabIndex = 17;

            // Set editingGroupBox's properties.
            this.editingGroupBox.Controls.Add(this.useUndoTextCheckBox);
            this.editingGroupBox.Controls.Add(this.collapseAfterLoadCheckBox);
            this.editingGroupBox.Controls.Add(this.pasteCollapsedCheckBox);
            this.editingGroupBox.Controls.Add(this.adaptAfterExpandCollapseCheckBox);
            this.editingGroupBox.Controls.Add(this.tableContinuousCheckBox);
            this.editingGroupBox.Controls.Add(this.undoStepsTextBox);
            this.editingGroupBox.Controls.Add(this.displayElementsAsTableCheckBox);
            this.editingGroupBox.Controls.Add(this.rememberLastCellCheckBox);
            this.editingGroupBox.Controls.Add(this.separatorPasteTextBox);
            this.editingGroupBox.Controls.Add(this.jumpAnyLastCellCheckBox);
            this.editingGroupBox.Controls.Add(this.separatorCopyTextBox);
            this.editingGroupBox.Controls.Add(this.useSeparatorCopyCheckBox);
            this.editingGroupBox.Controls.Add(this.useUndoCheckBox);
            this.editingGroupBox.Controls.Add(this.useSeparatorPasteCheckBox);
            this.editingGroupBox.Location = new System.Drawing.Point(12, 119);
            this.editingGroupBox.Name = "editingGroupBox";
            this.editingGroupBox.Size = new System.Drawing.Size(648, 162);
            this.editingGroupBox.TabIndex = 2;
            this.editingGroupBox.TabStop = false;
            this.editingGroupBox.Text = UiHelper.Decode(new byte[]
            {
                155, 174, 175, 
                227, 134, 167, 170, 
                183, 172, 177
            }, 195);

            // Set generalGroupBox's properties.
            this.generalGroupBox.Controls.Add(this.checkNewerVersionCheckBox);
            this.generalGroupBox.Controls.Add(this.instanceReuseCheckBox);
            this.generalGroupBox.Controls.Add(this.hideTextTabCheckBox);
            this.generalGroupBox.Controls.Add(this.overwriteReadOnlyCheckBox);
            this.generalGroupBox.Controls.Add(this.clearRecentButton);
            this.generalGroupBox.Controls.Add(this.resetDefaultsButton);
            this.generalGroupBox.Location = new System.Drawing.Point(12, 12);
            this.generalGroupBox.Name = "generalGroupBox";
            this.generalGroupBox.Size = new System.Drawing.Size(648, 100);
            this.generalGroupBox.TabIndex = 1;
            this.generalGroupBox.TabStop = false;
            this.generalGroupBox.Text = UiHelper.Decode(new byte[]
            {
                2, 32, 43, 32, 
                55, 36, 41
            }, 69);

            // Set compareGroupBox's properties.
            this.compareGroupBox.Controls.Add(this.compareAutomaticallyCheckBox);
            this.compareGroupBox.Controls.Add(this.compareModeStartUpCheckBox);
            this.compareGroupBox.Controls.Add(this.compareModePanel);
            this.compareGroupBox.Location = new System.Drawing.Point(12, 362);
            this.compareGroupBox.Name = "compareGroupBox";
            this.compareGroupBox.Size = new System.Drawing.Size(648, 51);
            this.compareGroupBox.TabIndex = 4;
            this.compareGroupBox.TabStop = false;
            this.compareGroupBox.Text = UiHelper.Decode(new byte[]
            {
                123, 87, 85, 72, 
                89, 74, 81, 75, 
                87, 86
            }, 56);

            // Set textEditorGroupBox's properties.
            this.textEditorGroupBox.Controls.Add(this.tabWidthLabel);
            this.textEditorGroupBox.Controls.Add(this.tabReplacedBySpacesCheckBox);
            this.textEditorGroupBox.Controls.Add(this.tabWidthTextBox);
            this.textEditorGroupBox.Location = new System.Drawing.Point(12, 287);
            this.textEditorGroupBox.Name = "textEditorGroupBox";
            this.textEditorGroupBox.Size = new System.Drawing.Size(648, 69);
            this.textEditorGroupBox.TabIndex = 3;
            this.textEditorGroupBox.TabStop = false;
            this.textEditorGroupBox.Text = UiHelper.Decode(new byte[]
            {
                95, 110, 115, 
                127, 43, 78, 111, 
                98, 127, 100, 121
            }, 11);

            // Set validationGroupBox's properties.
            this.validationGroupBox.Controls.Add(this.validationModeStartUpCheckBox);
            this.validationGroupBox.Location = new System.Drawing.Point(12, 421);
            this.validationGroupBox.Name = "validationGroupBox";
            this.validationGroupBox.Size = new System.Drawing.Size(648, 51);
            this.validationGroupBox.TabIndex = 5;
            this.validationGroupBox.TabStop = false;
            this.validationGroupBox.Text = UiHelper.Decode(new byte[]
            {
                127, 72, 69, 64, 
                77, 72, 93, 64, 
                70, 71
            }, 41);

            // Set validationModeStartUpCheckBox's properties.
            this.validationModeStartUpCheckBox.AutoSize = true;
            this.validationModeStartUpCheckBox.Location = new System.Drawing.Point(334, 22);
            this.validationModeStartUpCheckBox.Name = "validationModeStartUpCheckBox";
            this.validationModeStartUpCheckBox.Size = new System.Drawing.Size(228, 17);
            this.validationModeStartUpCheckBox.TabIndex = 1;
            this.validationModeStartUpCheckBox.Text = UiHelper.Decode(new byte[]
            {
                171, 143, 145, 
                140, 155, 144, 216, 
                140, 151, 216, 142, 
                153, 148, 145, 156, 
                153, 140, 145, 151, 
                150, 216, 149, 151, 
                156, 157, 216, 143, 
                144, 157, 150, 216, 
                139, 140, 153, 138, 
                140, 145, 150, 159, 
                216, 141, 136
            }, 248);
            this.validationModeStartUpCheckBox.UseVisualStyleBackColor = true;

            // Set validationModeStartUpCheckBox's events.
            this.validationModeStartUpCheckBox.CheckedChanged += new System.EventHandler(this.ValidationModeStartUpCheckBox_CheckedChanged);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(671, 535);
            this.Controls.Add(this.validationGroupBox);
            this.Controls.Add(this.textEditorGroupBox);
            this.Controls.Add(this.compareGroupBox);
            this.Controls.Add(this.generalGroupBox);
            this.Controls.Add(this.editingGroupBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = UiHelper.Decode(new byte[]
            {
                48, 18, 25, 
                18, 5, 22, 27, 
                87, 36, 18, 3, 
                3, 30, 25, 16, 
                4
            }, 119);

            // Set OptionsForm's events.
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OptionsForm_FormClosed);

            this.compareModePanel.ResumeLayout(false);
            this.editingGroupBox.ResumeLayout(false);
            this.editingGroupBox.PerformLayout();
            this.generalGroupBox.ResumeLayout(false);
            this.generalGroupBox.PerformLayout();
            this.compareGroupBox.ResumeLayout(false);
            this.compareGroupBox.PerformLayout();
            this.textEditorGroupBox.ResumeLayout(false);
            this.textEditorGroupBox.PerformLayout();
            this.validationGroupBox.ResumeLayout(false);
            this.validationGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
