/*
 * Lets the user choose a target column from a NodeGroup's names, whether comparison is case
 * sensitive, and whether new values are allowed. The choice is written into the public Options
 * field. The constructor fills the combo box, preselects the entry that matches currentOptions,
 * and restores the other controls only when currentOptions already names a column. ApplySelection
 * runs on the OK click and turns the chosen display string back into TargetColumn plus
 * IsAttribute. Pressing Escape on the form or on several of its controls closes it.
 */
namespace XmlEditor {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class MergeTargetDialog : Form {
        /// <summary>
        /// Only ApplySelection fills this field. Until OK is clicked it holds a fresh MergeOptions,
        /// not the values passed in as currentOptions.
        /// </summary>
        public MergeOptions Options = new MergeOptions();
        private IContainer components;
        private CheckBox caseSensitiveCheckBox;
        private ToolTip toolTip;
        private ComboBox columnComboBox;
        private Button okButton;
        private Button cancelButton;
        private Label columnLabel;
        private RadioButton allowNewRadioButton;
        private RadioButton matchExistingRadioButton;
        private GroupBox infoGroupBox;
        private Label infoLabel;
        private GroupBox optionsGroupBox;
        private Label hintLabel;
        private Label alternateHintLabel;

        public MergeTargetDialog(NodeGroup group, bool showAlternateHint, MergeOptions currentOptions) {
            int index = 0;
            int selectedIndex = 0;
            InitializeComponent();
            hintLabel.Visible = !showAlternateHint;
            alternateHintLabel.Visible = showAlternateHint;
            columnComboBox.Items.Clear();
            foreach (string name in group.Names) {
                string _value;
                if (name == "<Text>") {
                    _value = name;
                } else {
                    // Every ">" becomes "@ ", so a name ">id" is shown as "@ id" and later read
                    // back as an attribute. A name "a>b" is shown as "a@ b" and is not treated as
                    // an attribute, because only a leading "@ " is stripped.
                    _value = name.Replace(">", "@ ");
                }
                // The comparison is ordinal against the same prefixed form; for example,
                // IsAttribute true with TargetColumn "id" matches "@ id". If several entries
                // match, the last one wins; if none match, index 0 stays selected.
                if (string.Compare(_value, (currentOptions.IsAttribute ? "@ " : "") + currentOptions.TargetColumn, StringComparison.Ordinal) == 0) {
                    selectedIndex = index;
                }
                columnComboBox.Items.Add(_value);
                index += 1;
            }
            // An empty group leaves the combo box with no selection, so ApplySelection then stores
            // an empty TargetColumn.
            if (columnComboBox.Items.Count > 0) {
                columnComboBox.SelectedIndex = selectedIndex;
            }
            // An empty TargetColumn means there was no earlier choice, so the defaults set in
            // InitializeComponent stay: case sensitive checked and new values allowed.
            if (currentOptions.TargetColumn.Length > 0) {
                caseSensitiveCheckBox.Checked = currentOptions.CaseSensitive;
                allowNewRadioButton.Checked = currentOptions.AllowNewValues;
                matchExistingRadioButton.Checked = !currentOptions.AllowNewValues;
            }
        }

        private void okButton_Click(object sender, EventArgs e) {
            ApplySelection();
        }

        internal void ApplySelection() {
            // The combo box is a DropDownList, so the selected item is one of the strings
            // added in the constructor, or null when none were added.
            Options.TargetColumn = (string) columnComboBox.SelectedItem ?? string.Empty;
            // Reverses the constructor's mapping: "@ id" gives TargetColumn "id" with IsAttribute
            // true. "<Text>" and any other entry are stored exactly as shown, with IsAttribute
            // false.
            if (Options.TargetColumn.StartsWith("@ ", StringComparison.Ordinal)) {
                Options.TargetColumn = Options.TargetColumn.Remove(0, "@ ".Length);
                Options.IsAttribute = true;
            } else {
                Options.IsAttribute = false;
            }
            Options.CaseSensitive = caseSensitiveCheckBox.Checked;
            Options.AllowNewValues = allowNewRadioButton.Checked;
        }

        /// <summary>
        /// Closing through Escape skips ApplySelection, so Options keeps whatever it held before.
        /// </summary>
        private void HandleEscape(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Escape) {
                this.Close();
            }
        }

        private void MergeTargetDialog_KeyDown(object sender, KeyEventArgs e) {
            HandleEscape(sender, e);
        }

        private void okButton_KeyDown(object sender, KeyEventArgs e) {
            HandleEscape(sender, e);
        }

        private void caseSensitiveCheckBox_KeyDown(object sender, KeyEventArgs e) {
            HandleEscape(sender, e);
        }

        private void allowNewRadioButton_KeyDown(object sender, KeyEventArgs e) {
            HandleEscape(sender, e);
        }

        private void matchExistingRadioButton_KeyDown(object sender, KeyEventArgs e) {
            HandleEscape(sender, e);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MergeTargetDialog));
            this.caseSensitiveCheckBox = new System.Windows.Forms.CheckBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.allowNewRadioButton = new System.Windows.Forms.RadioButton();
            this.matchExistingRadioButton = new System.Windows.Forms.RadioButton();
            this.columnComboBox = new System.Windows.Forms.ComboBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.columnLabel = new System.Windows.Forms.Label();
            this.infoGroupBox = new System.Windows.Forms.GroupBox();
            this.alternateHintLabel = new System.Windows.Forms.Label();
            this.hintLabel = new System.Windows.Forms.Label();
            this.infoLabel = new System.Windows.Forms.Label();
            this.optionsGroupBox = new System.Windows.Forms.GroupBox();
            this.infoGroupBox.SuspendLayout();
            this.optionsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // caseSensitiveCheckBox
            // 
            this.caseSensitiveCheckBox.AutoSize = true;
            this.caseSensitiveCheckBox.Checked = true;
            this.caseSensitiveCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.caseSensitiveCheckBox.Location = new System.Drawing.Point(17, 128);
            this.caseSensitiveCheckBox.Name = "caseSensitiveCheckBox";
            this.caseSensitiveCheckBox.Size = new System.Drawing.Size(82, 17);
            this.caseSensitiveCheckBox.TabIndex = 3;
            this.caseSensitiveCheckBox.Text = UiHelper.Decode(new byte[] {207, 227, 246, 225, 234, 162, 225, 227, 241, 231}, 130);
            this.toolTip.SetToolTip(this.caseSensitiveCheckBox, "If checked text comparing will be case sensitive");
            this.caseSensitiveCheckBox.UseVisualStyleBackColor = true;
            this.caseSensitiveCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.caseSensitiveCheckBox_KeyDown);
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 8000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 100;
            // 
            // allowNewRadioButton
            // 
            this.allowNewRadioButton.AutoSize = true;
            this.allowNewRadioButton.Checked = true;
            this.allowNewRadioButton.Location = new System.Drawing.Point(17, 52);
            this.allowNewRadioButton.Name = "allowNewRadioButton";
            this.allowNewRadioButton.Size = new System.Drawing.Size(282, 30);
            this.allowNewRadioButton.TabIndex = 1;
            this.allowNewRadioButton.TabStop = true;
            this.allowNewRadioButton.Text = UiHelper.Decode(new byte[] {227, 210, 192, 199, 214, 147, 220, 221, 223, 202, 147, 193, 220, 196, 192, 147, 196, 219, 218, 208, 219, 147, 219, 210, 197, 214, 147, 199, 219, 214, 147, 208, 220, 223, 198, 222, 221, 147, 197, 210, 223, 198, 214, 147, 215, 218, 213, 213, 214, 193, 214, 221, 199, 190, 185, 147, 213, 193, 220, 222, 147, 210, 223, 223, 147, 197, 210, 223, 198, 214, 192, 147, 218, 221, 147, 199, 219, 214, 147, 208, 220}, 179) + UiHelper.Decode(new byte[] {88, 65, 89, 90, 20, 64, 85, 86, 88, 81}, 52);
            this.toolTip.SetToolTip(this.allowNewRadioButton, resources.GetString("llIIlIlIIIlI.ToolTip"));
            this.allowNewRadioButton.UseVisualStyleBackColor = true;
            this.allowNewRadioButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.allowNewRadioButton_KeyDown);
            // 
            // matchExistingRadioButton
            // 
            this.matchExistingRadioButton.AutoSize = true;
            this.matchExistingRadioButton.Location = new System.Drawing.Point(17, 85);
            this.matchExistingRadioButton.Name = "matchExistingRadioButton";
            this.matchExistingRadioButton.Size = new System.Drawing.Size(242, 30);
            this.matchExistingRadioButton.TabIndex = 2;
            this.matchExistingRadioButton.Text = UiHelper.Decode(new byte[] {100, 85, 71, 64, 81, 20, 91, 90, 88, 77, 20, 70, 91, 67, 71, 20, 67, 92, 93, 87, 92, 20, 92, 85, 66, 81, 20, 64, 92, 81, 20, 87, 91, 88, 65, 89, 90, 20, 66, 85, 88, 65, 81, 57, 62, 20, 86, 81, 64, 67, 81, 81, 90, 20, 85, 88, 70, 81, 85, 80, 77, 20, 81, 76, 93, 71, 64, 81, 80, 20, 64, 85, 86, 88, 81, 20, 87, 91, 88, 65, 89}, 52) + UiHelper.Decode(new byte[] {191, 241, 167, 176, 189, 164, 180, 162, 255}, 209);
            this.toolTip.SetToolTip(this.matchExistingRadioButton, "If the table where we want to paste-merge new data have the column \"name\" with v" +
                    "alues \"Text1\" and \"Value1\".\r\nNew rows will be added only in case the appropriate" +
                    " column value is \"Text1\" or \"Value1\".");
            this.matchExistingRadioButton.UseVisualStyleBackColor = true;
            this.matchExistingRadioButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.matchExistingRadioButton_KeyDown);
            // 
            // columnComboBox
            // 
            this.columnComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.columnComboBox.FormattingEnabled = true;
            this.columnComboBox.Location = new System.Drawing.Point(98, 18);
            this.columnComboBox.Name = "columnComboBox";
            this.columnComboBox.Size = new System.Drawing.Size(201, 21);
            this.columnComboBox.TabIndex = 0;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(78, 318);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = UiHelper.Decode(new byte[] {159, 174, 188, 187, 170}, 207);
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            this.okButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.okButton_KeyDown);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(176, 318);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = UiHelper.Decode(new byte[] {123, 89, 86, 91, 93, 84}, 56);
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // columnLabel
            // 
            this.columnLabel.AutoSize = true;
            this.columnLabel.Location = new System.Drawing.Point(14, 21);
            this.columnLabel.Name = "columnLabel";
            this.columnLabel.Size = new System.Drawing.Size(71, 13);
            this.columnLabel.TabIndex = 7;
            this.columnLabel.Text = UiHelper.Decode(new byte[] {255, 202, 201, 199, 206, 139, 200, 196, 199, 222, 198, 197}, 171);
            // 
            // infoGroupBox
            // 
            this.infoGroupBox.Controls.Add(this.alternateHintLabel);
            this.infoGroupBox.Controls.Add(this.hintLabel);
            this.infoGroupBox.Controls.Add(this.infoLabel);
            this.infoGroupBox.Location = new System.Drawing.Point(4, 1);
            this.infoGroupBox.Name = "infoGroupBox";
            this.infoGroupBox.Size = new System.Drawing.Size(318, 145);
            this.infoGroupBox.TabIndex = 3;
            this.infoGroupBox.TabStop = false;
            // 
            // alternateHintLabel
            // 
            this.alternateHintLabel.AutoSize = true;
            this.alternateHintLabel.Location = new System.Drawing.Point(16, 107);
            this.alternateHintLabel.Name = "alternateHintLabel";
            this.alternateHintLabel.Size = new System.Drawing.Size(298, 26);
            this.alternateHintLabel.TabIndex = 2;
            this.alternateHintLabel.Text = UiHelper.Decode(new byte[] {179, 134, 133, 139, 130, 199, 132, 136, 139, 146, 138, 137, 199, 145, 134, 139, 146, 130, 148, 199, 134, 149, 130, 199, 132, 136, 138, 151, 134, 149, 130, 131, 199, 144, 142, 147, 143, 199, 134, 199, 132, 136, 139, 146, 138, 137, 199, 129, 149, 136, 138, 234, 237, 199, 147, 143, 130, 199, 132, 139, 142, 151, 133, 136, 134, 149, 131, 199, 144, 143, 142, 132, 143, 199, 143, 134, 148, 199, 147, 143, 130}, 231) + UiHelper.Decode(new byte[] {239, 188, 174, 162, 170, 239, 161, 174, 162, 170, 225, 239, 155, 167, 170, 239, 161, 174, 162, 170, 239, 166, 188, 239, 172, 189, 186, 172, 166, 174, 163, 225}, 207);
            // 
            // hintLabel
            // 
            this.hintLabel.AutoSize = true;
            this.hintLabel.Location = new System.Drawing.Point(17, 107);
            this.hintLabel.Name = "hintLabel";
            this.hintLabel.Size = new System.Drawing.Size(287, 26);
            this.hintLabel.TabIndex = 1;
            this.hintLabel.Text = UiHelper.Decode(new byte[] {72, 125, 126, 112, 121, 60, 127, 115, 112, 105, 113, 114, 60, 106, 125, 112, 105, 121, 111, 60, 125, 110, 121, 60, 127, 115, 113, 108, 125, 110, 121, 120, 60, 107, 117, 104, 116, 60, 110, 121, 112, 125, 104, 121, 120, 60, 106, 125, 112, 105, 121, 111, 60, 122, 110, 115, 113, 17, 22, 60, 104, 116, 121, 60, 127, 112, 117, 108, 126, 115, 125, 110, 120, 50, 60, 72, 116, 121, 60, 115, 110}, 28) + UiHelper.Decode(new byte[] {72, 73, 94, 12, 69, 95, 12, 79, 94, 89, 79, 69, 77, 64, 2}, 44);
            // 
            // infoLabel
            // 
            this.infoLabel.AutoSize = true;
            this.infoLabel.Location = new System.Drawing.Point(17, 14);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new System.Drawing.Size(285, 78);
            this.infoLabel.TabIndex = 0;
            this.infoLabel.Text = UiHelper.Decode(new byte[] {242, 196, 222, 139, 200, 202, 197, 139, 205, 194, 199, 223, 206, 217, 139, 219, 202, 216, 223, 206, 207, 139, 217, 196, 220, 216, 139, 201, 210, 139, 196, 197, 206, 139, 223, 202, 201, 199, 206, 139, 200, 196, 199, 222, 198, 197, 133, 166, 161, 166, 161, 248, 206, 199, 206, 200, 223, 139, 202, 139, 223, 202, 201, 199, 206, 139, 217, 196, 220, 139, 202, 197, 207, 139, 223, 195, 206, 139, 198, 196, 207}, 171) + UiHelper.Decode(new byte[] {64, 11, 40, 47, 40, 47, 113, 77, 64, 75, 5, 74, 75, 73, 92, 5, 87, 74, 82, 86, 5, 82, 77, 76, 70, 77, 5, 68, 87, 64, 5, 75, 74, 81, 5, 70, 74, 75, 81, 68, 76, 75, 64, 65, 10, 68, 73, 87, 64, 68, 65, 92, 5, 70, 74, 75, 81, 68, 76, 75, 64, 65, 40, 47, 5, 76, 75, 5, 71, 64, 81, 82, 64, 64, 75, 5, 81, 68, 71, 73}, 37) + UiHelper.Decode(new byte[] {82, 23, 84, 88, 91, 66, 90, 89, 23, 86, 69, 82, 23, 94, 89, 68, 82, 69, 67, 82, 83, 23, 67, 88, 23, 67, 95, 82, 23, 67, 86, 85, 91, 82, 25}, 55);
            // 
            // optionsGroupBox
            // 
            this.optionsGroupBox.Controls.Add(this.matchExistingRadioButton);
            this.optionsGroupBox.Controls.Add(this.allowNewRadioButton);
            this.optionsGroupBox.Controls.Add(this.columnLabel);
            this.optionsGroupBox.Controls.Add(this.columnComboBox);
            this.optionsGroupBox.Controls.Add(this.caseSensitiveCheckBox);
            this.optionsGroupBox.Location = new System.Drawing.Point(5, 152);
            this.optionsGroupBox.Name = "optionsGroupBox";
            this.optionsGroupBox.Size = new System.Drawing.Size(316, 153);
            this.optionsGroupBox.TabIndex = 1;
            this.optionsGroupBox.TabStop = false;
            // 
            // MergeTargetDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(331, 354);
            this.Controls.Add(this.optionsGroupBox);
            this.Controls.Add(this.infoGroupBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MergeTargetDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = UiHelper.Decode(new byte[] {77, 124, 110, 105, 120, 61, 124, 115, 121, 61, 80, 120, 111, 122, 120}, 29);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MergeTargetDialog_KeyDown);
            this.infoGroupBox.ResumeLayout(false);
            this.infoGroupBox.PerformLayout();
            this.optionsGroupBox.ResumeLayout(false);
            this.optionsGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
