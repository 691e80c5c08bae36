/*
 * A modal dialog for editing the script path bound to each of Shift+F6 through Shift+F10, plus one
 * checkbox flag. The constructor builds a separate AppSettings from the caller's object and fills
 * the controls from it. Apply writes the controls back into that object, saves it, and passes it
 * to CopyFrom on the caller's object. Cancel only closes the dialog, so the caller's object is
 * left unchanged. All five browse buttons share one Click handler and one Resize handler.
 */
using System;
using System.Windows.Forms;

namespace XmlEditor
{
  public class ScriptPathForm : Form
  {
    /// <summary>
    /// The caller's object. Only ApplyButton_Click touches it, through CopyFrom.
    /// </summary>
    private AppSettings originalSettings;
    /// <summary>
    /// The working settings. The controls are loaded from this object and written back to it on
    /// Apply.
    /// </summary>
    private AppSettings editedSettings;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.GroupBox scriptsGroupBox;
    private System.Windows.Forms.Label shiftF6Label;
    private System.Windows.Forms.Button shiftF6BrowseButton;
    private System.Windows.Forms.TextBox shiftF6TextBox;
    private System.Windows.Forms.GroupBox generalGroupBox;
    private System.Windows.Forms.CheckBox stopRecordingCheckBox;
    private System.Windows.Forms.Button shiftF10BrowseButton;
    private System.Windows.Forms.TextBox shiftF10TextBox;
    private System.Windows.Forms.Label shiftF10Label;
    private System.Windows.Forms.Button shiftF9BrowseButton;
    private System.Windows.Forms.TextBox shiftF9TextBox;
    private System.Windows.Forms.Label shiftF9Label;
    private System.Windows.Forms.Button shiftF8BrowseButton;
    private System.Windows.Forms.TextBox shiftF8TextBox;
    private System.Windows.Forms.Label shiftF8Label;
    private System.Windows.Forms.Button shiftF7BrowseButton;
    private System.Windows.Forms.TextBox shiftF7TextBox;
    private System.Windows.Forms.Label shiftF7Label;
    private System.Windows.Forms.OpenFileDialog scriptOpenFileDialog;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Button applyButton;

    public ScriptPathForm(AppSettings settings)
    {
      this.InitializeComponent();
      this.Icon = UiHelper.GetAppIcon();
      this.originalSettings = settings;
      this.editedSettings = new AppSettings(settings);
      // This must follow InitializeComponent, because the text boxes and the checkbox do not exist
      // before that call.
      this.LoadSettings(this.editedSettings);
    }

    public void LoadSettings(AppSettings settings)
    {
      this.stopRecordingCheckBox.Checked = settings.StopRecordingGoToScriptMode;
      this.shiftF6TextBox.Text = settings.ScriptShiftF6;
      this.shiftF7TextBox.Text = settings.ScriptShiftF7;
      this.shiftF8TextBox.Text = settings.ScriptShiftF8;
      this.shiftF9TextBox.Text = settings.ScriptShiftF9;
      this.shiftF10TextBox.Text = settings.ScriptShiftF10;
    }

    /// <summary>
    /// A single handler for every browse button. It finds the matching text box by comparing the
    /// sender's reference, and returns without opening a dialog if the sender matches none.
    /// </summary>
    private void BrowseButton_Click(object sender, EventArgs e)
    {
      Button button = sender as Button;
      TextBox textBox = (TextBox) null;
      if (button == this.shiftF6BrowseButton)
        textBox = this.shiftF6TextBox;
      if (button == this.shiftF7BrowseButton)
        textBox = this.shiftF7TextBox;
      if (button == this.shiftF8BrowseButton)
        textBox = this.shiftF8TextBox;
      if (button == this.shiftF9BrowseButton)
        textBox = this.shiftF9TextBox;
      if (button == this.shiftF10BrowseButton)
        textBox = this.shiftF10TextBox;
      if (textBox == null)
        return;
      // If a path is already entered, the dialog opens in that path's folder, provided the folder
      // exists. For example, "C:\s\a.js" yields "C:\s". Otherwise the dialog keeps whatever folder
      // was last set on it, since one dialog is shared by all rows.
      if (!string.IsNullOrEmpty(textBox.Text))
      {
        string directoryName = System.IO.Path.GetDirectoryName(textBox.Text);
        if (System.IO.Directory.Exists(directoryName))
          this.scriptOpenFileDialog.InitialDirectory = directoryName;
      }
      // If the user does not pick OK, the text box keeps its old value.
      if (this.scriptOpenFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        return;
      textBox.Text = this.scriptOpenFileDialog.FileName;
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    private void ApplyButton_Click(object sender, EventArgs e)
    {
      this.editedSettings.StopRecordingGoToScriptMode = this.stopRecordingCheckBox.Checked;
      this.editedSettings.ScriptShiftF6 = this.shiftF6TextBox.Text;
      this.editedSettings.ScriptShiftF7 = this.shiftF7TextBox.Text;
      this.editedSettings.ScriptShiftF8 = this.shiftF8TextBox.Text;
      this.editedSettings.ScriptShiftF9 = this.shiftF9TextBox.Text;
      this.editedSettings.ScriptShiftF10 = this.shiftF10TextBox.Text;
      // The fields are assigned first so that the saved values match the controls. Only after
      // saving is the caller's object updated.
      this.editedSettings.SaveSettings(new System.Drawing.Rectangle(0, 0, 0, 0));
      this.originalSettings.CopyFrom(this.editedSettings);
      this.Close();
    }

    /// <summary>
    /// Keeps each browse button 3 pixels taller than the Shift+F6 text box. A box 20 pixels high
    /// gives a 23-pixel button, which overrides the designer's height of 22.
    /// </summary>
    private void BrowseButton_Resize(object sender, EventArgs e)
    {
      Button button = sender as Button;
      if (button == null)
        return;
      button.Height = this.shiftF6TextBox.Height + 3;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out five rows, each with a label, a text box and a browse button. Every browse button
    /// is wired to the shared Click and Resize handlers.
    /// </summary>
    private void InitializeComponent()
    {
      this.scriptsGroupBox = new System.Windows.Forms.GroupBox();
      this.shiftF10BrowseButton = new System.Windows.Forms.Button();
      this.shiftF10TextBox = new System.Windows.Forms.TextBox();
      this.shiftF10Label = new System.Windows.Forms.Label();
      this.shiftF9BrowseButton = new System.Windows.Forms.Button();
      this.shiftF9TextBox = new System.Windows.Forms.TextBox();
      this.shiftF9Label = new System.Windows.Forms.Label();
      this.shiftF8BrowseButton = new System.Windows.Forms.Button();
      this.shiftF8TextBox = new System.Windows.Forms.TextBox();
      this.shiftF8Label = new System.Windows.Forms.Label();
      this.shiftF7BrowseButton = new System.Windows.Forms.Button();
      this.shiftF7TextBox = new System.Windows.Forms.TextBox();
      this.shiftF7Label = new System.Windows.Forms.Label();
      this.shiftF6BrowseButton = new System.Windows.Forms.Button();
      this.shiftF6TextBox = new System.Windows.Forms.TextBox();
      this.shiftF6Label = new System.Windows.Forms.Label();
      this.generalGroupBox = new System.Windows.Forms.GroupBox();
      this.stopRecordingCheckBox = new System.Windows.Forms.CheckBox();
      this.scriptOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
      this.cancelButton = new System.Windows.Forms.Button();
      this.applyButton = new System.Windows.Forms.Button();
      this.scriptsGroupBox.SuspendLayout();
      this.generalGroupBox.SuspendLayout();
      this.SuspendLayout();
      this.scriptsGroupBox.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF10BrowseButton);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF10TextBox);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF10Label);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF9BrowseButton);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF9TextBox);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF9Label);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF8BrowseButton);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF8TextBox);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF8Label);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF7BrowseButton);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF7TextBox);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF7Label);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF6BrowseButton);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF6TextBox);
      this.scriptsGroupBox.Controls.Add((System.Windows.Forms.Control) this.shiftF6Label);
      this.scriptsGroupBox.Location = new System.Drawing.Point(12, 77);
      this.scriptsGroupBox.Name = "scriptsGroupBox";
      this.scriptsGroupBox.Size = new System.Drawing.Size(615, 163);
      this.scriptsGroupBox.TabIndex = 2;
      this.scriptsGroupBox.TabStop = false;
      this.scriptsGroupBox.Text = UiHelper.Decode(new byte[]{67, 115, 98, 121, 96, 100, 48, 113, 99, 99, 121, 119, 126, 125, 117, 126, 100}, 16);
      this.shiftF10BrowseButton.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
      this.shiftF10BrowseButton.Location = new System.Drawing.Point(578, 126);
      this.shiftF10BrowseButton.Name = "shiftF10BrowseButton";
      this.shiftF10BrowseButton.Size = new System.Drawing.Size(24, 22);
      this.shiftF10BrowseButton.TabIndex = 74;
      this.shiftF10BrowseButton.Text = UiHelper.Decode(new byte[]{135, 135, 135}, 169);
      this.shiftF10BrowseButton.UseVisualStyleBackColor = true;
      this.shiftF10BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
      this.shiftF10BrowseButton.Resize += new System.EventHandler(this.BrowseButton_Resize);
      this.shiftF10TextBox.AllowDrop = true;
      this.shiftF10TextBox.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
      this.shiftF10TextBox.Location = new System.Drawing.Point(63, 127);
      this.shiftF10TextBox.Name = "shiftF10TextBox";
      this.shiftF10TextBox.Size = new System.Drawing.Size(515, 20);
      this.shiftF10TextBox.TabIndex = 73;
      this.shiftF10Label.AutoSize = true;
      this.shiftF10Label.Location = new System.Drawing.Point(6, 130);
      this.shiftF10Label.Name = "shiftF10Label";
      this.shiftF10Label.Size = new System.Drawing.Size(52, 13);
      this.shiftF10Label.TabIndex = 72;
      this.shiftF10Label.Text = UiHelper.Decode(new byte[]{199, 252, 253, 242, 224, 191, 210, 165, 164}, 148);
      this.shiftF9BrowseButton.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
      this.shiftF9BrowseButton.Location = new System.Drawing.Point(578, 100);
      this.shiftF9BrowseButton.Name = "shiftF9BrowseButton";
      this.shiftF9BrowseButton.Size = new System.Drawing.Size(24, 22);
      this.shiftF9BrowseButton.TabIndex = 71;
      this.shiftF9BrowseButton.Text = UiHelper.Decode(new byte[]{240, 240, 240}, 222);
      this.shiftF9BrowseButton.UseVisualStyleBackColor = true;
      this.shiftF9BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
      this.shiftF9BrowseButton.Resize += new System.EventHandler(this.BrowseButton_Resize);
      this.shiftF9TextBox.AllowDrop = true;
      this.shiftF9TextBox.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
      this.shiftF9TextBox.Location = new System.Drawing.Point(63, 101);
      this.shiftF9TextBox.Name = "shiftF9TextBox";
      this.shiftF9TextBox.Size = new System.Drawing.Size(515, 20);
      this.shiftF9TextBox.TabIndex = 70;
      this.shiftF9Label.AutoSize = true;
      this.shiftF9Label.Location = new System.Drawing.Point(6, 104);
      this.shiftF9Label.Name = "shiftF9Label";
      this.shiftF9Label.Size = new System.Drawing.Size(46, 13);
      this.shiftF9Label.TabIndex = 69;
      this.shiftF9Label.Text = UiHelper.Decode(new byte[]{114, 73, 72, 71, 85, 10, 103, 24}, 33);
      this.shiftF8BrowseButton.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
      this.shiftF8BrowseButton.Location = new System.Drawing.Point(578, 73);
      this.shiftF8BrowseButton.Name = "shiftF8BrowseButton";
      this.shiftF8BrowseButton.Size = new System.Drawing.Size(24, 22);
      this.shiftF8BrowseButton.TabIndex = 68;
      this.shiftF8BrowseButton.Text = UiHelper.Decode(new byte[]{199, 199, 199}, 233);
      this.shiftF8BrowseButton.UseVisualStyleBackColor = true;
      this.shiftF8BrowseButton.Click += new System.EventHandler(BrowseButton_Click);
      this.shiftF8BrowseButton.Resize += new System.EventHandler(BrowseButton_Resize);
      this.shiftF8TextBox.AllowDrop = true;
      this.shiftF8TextBox.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
      this.shiftF8TextBox.Location = new System.Drawing.Point(63, 74);
      this.shiftF8TextBox.Name = "shiftF8TextBox";
      this.shiftF8TextBox.Size = new System.Drawing.Size(515, 20);
      this.shiftF8TextBox.TabIndex = 67;
      this.shiftF8Label.AutoSize = true;
      this.shiftF8Label.Location = new System.Drawing.Point(6, 77);
      this.shiftF8Label.Name = "shiftF8Label";
      this.shiftF8Label.Size = new System.Drawing.Size(46, 13);
      this.shiftF8Label.TabIndex = 66;
      this.shiftF8Label.Text = UiHelper.Decode(new byte[]{151, 172, 173, 162, 176, 239, 130, 252}, 196);
      this.shiftF7BrowseButton.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
      this.shiftF7BrowseButton.Location = new System.Drawing.Point(578, 47);
      this.shiftF7BrowseButton.Name = "shiftF7BrowseButton";
      this.shiftF7BrowseButton.Size = new System.Drawing.Size(24, 22);
      this.shiftF7BrowseButton.TabIndex = 65;
      this.shiftF7BrowseButton.Text = UiHelper.Decode(new byte[]{164, 164, 164}, 138);
      this.shiftF7BrowseButton.UseVisualStyleBackColor = true;
      this.shiftF7BrowseButton.Click += new System.EventHandler(BrowseButton_Click);
      this.shiftF7BrowseButton.Resize += new System.EventHandler(BrowseButton_Resize);
      this.shiftF7TextBox.AllowDrop = true;
      this.shiftF7TextBox.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
      this.shiftF7TextBox.Location = new System.Drawing.Point(63, 48);
      this.shiftF7TextBox.Name = "shiftF7TextBox";
      this.shiftF7TextBox.Size = new System.Drawing.Size(515, 20);
      this.shiftF7TextBox.TabIndex = 64;
      this.shiftF7Label.AutoSize = true;
      this.shiftF7Label.Location = new System.Drawing.Point(6, 51);
      this.shiftF7Label.Name = "shiftF7Label";
      this.shiftF7Label.Size = new System.Drawing.Size(46, 13);
      this.shiftF7Label.TabIndex = 63;
      this.shiftF7Label.Text = UiHelper.Decode(new byte[]{123, 64, 65, 78, 92, 3, 110, 31}, 40);
      this.shiftF6BrowseButton.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
      this.shiftF6BrowseButton.Location = new System.Drawing.Point(578, 21);
      this.shiftF6BrowseButton.Name = "shiftF6BrowseButton";
      this.shiftF6BrowseButton.Size = new System.Drawing.Size(24, 22);
      this.shiftF6BrowseButton.TabIndex = 62;
      this.shiftF6BrowseButton.Text = UiHelper.Decode(new byte[]{143, 143, 143}, 161);
      this.shiftF6BrowseButton.UseVisualStyleBackColor = true;
      this.shiftF6BrowseButton.Click += new System.EventHandler(BrowseButton_Click);
      this.shiftF6BrowseButton.Resize += new System.EventHandler(BrowseButton_Resize);
      this.shiftF6TextBox.AllowDrop = true;
      this.shiftF6TextBox.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
      this.shiftF6TextBox.Location = new System.Drawing.Point(63, 22);
      this.shiftF6TextBox.Name = "shiftF6TextBox";
      this.shiftF6TextBox.Size = new System.Drawing.Size(515, 20);
      this.shiftF6TextBox.TabIndex = 61;
      this.shiftF6Label.AutoSize = true;
      this.shiftF6Label.Location = new System.Drawing.Point(6, 25);
      this.shiftF6Label.Name = "shiftF6Label";
      this.shiftF6Label.Size = new System.Drawing.Size(46, 13);
      this.shiftF6Label.TabIndex = 60;
      this.shiftF6Label.Text = UiHelper.Decode(new byte[]{92, 103, 102, 105, 123, 36, 73, 57}, 15);
      this.generalGroupBox.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
      this.generalGroupBox.Controls.Add((System.Windows.Forms.Control) this.stopRecordingCheckBox);
      this.generalGroupBox.Location = new System.Drawing.Point(12, 12);
      this.generalGroupBox.Name = "generalGroupBox";
      this.generalGroupBox.Size = new System.Drawing.Size(615, 59);
      this.generalGroupBox.TabIndex = 1;
      this.generalGroupBox.TabStop = false;
      this.generalGroupBox.Text = UiHelper.Decode(new byte[]{94, 124, 119, 124, 107, 120, 117}, 25);
      this.stopRecordingCheckBox.AutoSize = true;
      this.stopRecordingCheckBox.Location = new System.Drawing.Point(16, 25);
      this.stopRecordingCheckBox.Name = "stopRecordingCheckBox";
      this.stopRecordingCheckBox.Size = new System.Drawing.Size(274, 17);
      this.stopRecordingCheckBox.TabIndex = 0;
      this.stopRecordingCheckBox.Text = UiHelper.Decode(new byte[]{103, 64, 91, 68, 68, 93, 90, 83, 20, 71, 87, 70, 93, 68, 64, 20, 70, 81, 87, 91, 70, 80, 93, 90, 83, 20, 71, 67, 93, 64, 87, 92, 81, 71, 20, 64, 91, 20, 64, 92, 81, 20, 71, 87, 70, 93, 68, 64, 20, 89, 91, 80, 81}, 52);
      this.stopRecordingCheckBox.UseVisualStyleBackColor = true;
      this.scriptOpenFileDialog.AddExtension = false;
      this.scriptOpenFileDialog.Title = "Select the script";
      this.cancelButton.Location = new System.Drawing.Point(370, 255);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new System.Drawing.Size(80, 29);
      this.cancelButton.TabIndex = 0;
      this.cancelButton.Text = UiHelper.Decode(new byte[]{99, 65, 78, 67, 69, 76}, 32);
      this.cancelButton.UseVisualStyleBackColor = true;
      this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
      this.applyButton.Location = new System.Drawing.Point(210, 255);
      this.applyButton.Name = "applyButton";
      this.applyButton.Size = new System.Drawing.Size(80, 29);
      this.applyButton.TabIndex = 3;
      this.applyButton.Text = UiHelper.Decode(new byte[]{238, 223, 223, 195, 214}, 175);
      this.applyButton.UseVisualStyleBackColor = true;
      this.applyButton.Click += new System.EventHandler(this.ApplyButton_Click);
      this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(644, 297);
      this.Controls.Add((System.Windows.Forms.Control) this.cancelButton);
      this.Controls.Add((System.Windows.Forms.Control) this.applyButton);
      this.Controls.Add((System.Windows.Forms.Control) this.generalGroupBox);
      this.Controls.Add((System.Windows.Forms.Control) this.scriptsGroupBox);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ScriptPathForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = UiHelper.Decode(new byte[]{238, 222, 207, 212, 205, 201, 157, 238, 216, 201, 201, 212, 211, 218, 206}, 189);
      this.scriptsGroupBox.ResumeLayout(false);
      this.scriptsGroupBox.PerformLayout();
      this.generalGroupBox.ResumeLayout(false);
      this.generalGroupBox.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
