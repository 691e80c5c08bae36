/*
 * Dialog that sets indentation (tabs or spaces with a repeat count) and line breaks (CRLF, LF or
 * CR) for the editor in the active tab. LoadIndentSettings fills the controls from that editor's
 * Scheme. ApplyButton_Click reads the controls back and passes them to ApplyIndent. The check
 * boxes are paired to act like radio groups through their CheckedChanged handlers. A user close
 * hides the form rather than destroying it, so the instance and its settings are reused.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace XmlEditor
{
	public class IndentOptionsForm : Form
	{
		private MainForm mainForm;

		/// <summary>
		/// Set while LoadIndentSettings changes both indent boxes, so their handlers do not react
		/// to the in-between state.
		/// </summary>
		private bool updatingIndentChoice;

		private IContainer components;

		private CheckBox tabsCheckBox;

		private CheckBox spacesCheckBox;

		private CheckBox crlfCheckBox;

		private CheckBox lfCheckBox;

		private CheckBox crCheckBox;

		private Button cancelButton;

		private Button applyButton;

		private Label descriptionLabel;

		private Label fileNameLabel;

		private TextBox spaceCountTextBox;

		private Label spaceTimesLabel;

		private ToolTip toolTip;

		private TextBox tabCountTextBox;

		private Label tabTimesLabel;

		public IndentOptionsForm(MainForm owner)
		{
			mainForm = owner;
			InitializeComponent();
			base.Icon = UiHelper.GetAppIcon();
			base.StartPosition = FormStartPosition.Manual;
			// crlfCheckBox starts checked by the designer, so a CRLF platform just keeps it; the
			// other matches clear it through their handlers.
			if (Environment.NewLine == "\r\n")
			{
				crlfCheckBox.Checked = true;
			}
			if (Environment.NewLine == "\r")
			{
				crCheckBox.Checked = true;
			}
			if (Environment.NewLine == "\n")
			{
				lfCheckBox.Checked = true;
			}
		}

		public void LoadIndentSettings()
		{
			XmlGridEditor editor = mainForm.GetActiveTab();
			if (editor != null)
			{
				// Index 1 means LF and 2 means CR; any other value falls back to CRLF.
				switch (editor.Scheme.LineBreakIndex)
				{
				case 1:
					lfCheckBox.Checked = true;
					break;
				case 2:
					crCheckBox.Checked = true;
					break;
				default:
					crlfCheckBox.Checked = true;
					break;
				}
				// Only an IndentText of exactly "\t" selects tabs; any other text selects spaces.
				if (editor.Scheme.IndentText == "\t")
				{
					updatingIndentChoice = true;
					tabsCheckBox.Checked = true;
					spacesCheckBox.Checked = false;
					updatingIndentChoice = false;
				}
				else
				{
					updatingIndentChoice = true;
					tabsCheckBox.Checked = false;
					spacesCheckBox.Checked = true;
					updatingIndentChoice = false;
				}
				spaceCountTextBox.Text = editor.Scheme.IndentSpaceCount.ToString();
				tabCountTextBox.Text = editor.Scheme.IndentTabCount.ToString();
			}
		}

		/// <summary>
		/// Unchecking a box does not check the other, so both can be clear; ApplyButton_Click then
		/// uses tabs, since it tests only spacesCheckBox.
		/// </summary>
		private void TabsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (!updatingIndentChoice)
			{
				if (tabsCheckBox.Checked)
				{
					spacesCheckBox.Checked = false;
				}
			}
		}

		private void SpacesCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (!updatingIndentChoice)
			{
				if (spacesCheckBox.Checked)
				{
					tabsCheckBox.Checked = false;
				}
			}
		}

		private void CrlfCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (crlfCheckBox.Checked)
			{
				crCheckBox.Checked = false;
				lfCheckBox.Checked = false;
			}
		}

		private void LfCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (lfCheckBox.Checked)
			{
				crlfCheckBox.Checked = false;
				crCheckBox.Checked = false;
			}
		}

		private void CrCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (crCheckBox.Checked)
			{
				crlfCheckBox.Checked = false;
				lfCheckBox.Checked = false;
			}
		}

		private void ApplyButton_Click(object sender, EventArgs e)
		{
			XmlGridEditor editor = mainForm.GetActiveTab();
			if (editor != null)
			{
				// CRLF is used when neither the CR nor the LF box is checked.
				string text = "\r\n";
				if (crCheckBox.Checked)
				{
					text = "\r";
				}
				if (lfCheckBox.Checked)
				{
					text = "\n";
				}
				char c = '\t';
				// The tab box is read and normalized even when spaces win. For example, spaces
				// with "4.7" gives a size of 4.
				int size = ReadPositiveCount(tabCountTextBox);
				if (spacesCheckBox.Checked)
				{
					c = ' ';
					size = ReadPositiveCount(spaceCountTextBox);
				}
				// Redraw of the grid is suspended during the re-indent, and the previous cursor is
				// restored afterwards.
				Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
				UiHelper.BeginUpdate(editor.Grid);
				editor.ApplyIndent(c, size, text);
				UiHelper.EndUpdate(editor.Grid);
				UiHelper.SetCursor(cursor);
			}
			// Runs even with no editor; FormClosing turns this into a hide unless the form is
			// modal.
			Close();
		}

		private void IndentOptionsForm_VisibleChanged(object sender, EventArgs e)
		{
			// Refreshed on each show, because the active tab may have changed while the form was
			// hidden.
			if (Visible)
			{
				XmlGridEditor editor = mainForm.GetActiveTab();
				if (editor != null)
				{
					fileNameLabel.Text = UiHelper.GetFileName(editor.DocumentText);
					applyButton.Enabled = true;
				}
				else
				{
					fileNameLabel.Text = "";
					applyButton.Enabled = false;
				}
			}
		}

		private void IndentOptionsForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// A user close only hides the form and cancels the close, so the same instance and its
			// settings are reused. Other close reasons, such as application exit, close it for
			// real. Shown as a dialog, the close goes through: that only hides the form, and
			// under Mono a cancelled close would leave the owner disabled.
			if ((e.CloseReason == CloseReason.None || e.CloseReason == CloseReason.UserClosing) && !Modal)
			{
				Hide();
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Parses as a double and truncates it. A positive result is written back and kept in Tag
		/// as the last good value; zero, negative or unparsable text restores Tag. For example,
		/// "3.9" gives 3 and "abc" gives the saved Tag.
		/// </summary>
		private int ReadPositiveCount(TextBox textBox)
		{
			double result;
			string text = textBox.Text;
			int result2;
			if (double.TryParse(text, out result))
			{
				result2 = (int)result;
				if (result2 > 0)
				{
					textBox.Text = result2.ToString();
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
			Int32.TryParse(textBox.Text, out result2);
			return result2;
		}

		/// <summary>
		/// Normalizing on focus loss shows the value Apply would use.
		/// </summary>
		private void SpaceCountTextBox_Leave(object sender, EventArgs e)
		{
			ReadPositiveCount(spaceCountTextBox);
		}

		private void TabCountTextBox_Leave(object sender, EventArgs e)
		{
			ReadPositiveCount(tabCountTextBox);
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// components owns the tool tip, so disposing it releases that too.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Tags seed the fallback counts. The CenterParent set here is replaced by Manual in the
		/// constructor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.tabsCheckBox = new CheckBox();
			this.spacesCheckBox = new CheckBox();
			this.crlfCheckBox = new CheckBox();
			this.lfCheckBox = new CheckBox();
			this.crCheckBox = new CheckBox();
			this.cancelButton = new Button();
			this.applyButton = new Button();
			this.descriptionLabel = new Label();
			this.fileNameLabel = new Label();
			this.spaceCountTextBox = new TextBox();
			this.spaceTimesLabel = new Label();
			this.toolTip = new ToolTip(this.components);
			this.tabCountTextBox = new TextBox();
			this.tabTimesLabel = new Label();
			this.SuspendLayout();
			this.tabsCheckBox.AutoSize = true;
			this.tabsCheckBox.Checked = true;
			this.tabsCheckBox.CheckState = CheckState.Checked;
			this.tabsCheckBox.Location = new Point(12, 68);
			this.tabsCheckBox.Name = "tabsCheckBox";
			this.tabsCheckBox.Size = new Size(142, 17);
			this.tabsCheckBox.TabIndex = 1;
			this.tabsCheckBox.Text = UiHelper.Decode(new byte[] { 161, 134, 140, 141, 134, 156, 200, 129, 155, 200, 156, 137, 138, 157, 132, 137, 156, 135, 154, 200, 192, 216, 144, 216, 209, 193 }, 232);
			this.tabsCheckBox.UseVisualStyleBackColor = true;
			this.tabsCheckBox.CheckedChanged += new EventHandler(this.TabsCheckBox_CheckedChanged);
			this.spacesCheckBox.AutoSize = true;
			this.spacesCheckBox.Location = new Point(12, 91);
			this.spacesCheckBox.Name = "spacesCheckBox";
			this.spacesCheckBox.Size = new Size(130, 17);
			this.spacesCheckBox.TabIndex = 3;
			this.spacesCheckBox.Text = UiHelper.Decode(new byte[] { 77, 106, 96, 97, 106, 112, 36, 109, 119, 36, 119, 116, 101, 103, 97, 36, 44, 52, 124, 54, 52, 45 }, 4);
			this.spacesCheckBox.UseVisualStyleBackColor = true;
			this.spacesCheckBox.CheckedChanged += new EventHandler(this.SpacesCheckBox_CheckedChanged);
			this.crlfCheckBox.AutoSize = true;
			this.crlfCheckBox.Checked = true;
			this.crlfCheckBox.CheckState = CheckState.Checked;
			this.crlfCheckBox.Location = new Point(12, 137);
			this.crlfCheckBox.Name = "crlfCheckBox";
			this.crlfCheckBox.Size = new Size(160, 17);
			this.crlfCheckBox.TabIndex = 5;
			this.crlfCheckBox.Text = UiHelper.Decode(new byte[] { 114, 89, 83, 23, 91, 94, 89, 82, 23, 94, 68, 23, 116, 101, 23, 123, 113, 23, 31, 96, 94, 89, 83, 88, 64, 68, 30 }, 55);
			this.crlfCheckBox.UseVisualStyleBackColor = true;
			this.crlfCheckBox.CheckedChanged += new EventHandler(this.CrlfCheckBox_CheckedChanged);
			this.lfCheckBox.AutoSize = true;
			this.lfCheckBox.Location = new Point(12, 160);
			this.lfCheckBox.Name = "lfCheckBox";
			this.lfCheckBox.Size = new Size(119, 17);
			this.lfCheckBox.TabIndex = 6;
			this.lfCheckBox.Text = UiHelper.Decode(new byte[] { 243, 216, 210, 150, 218, 223, 216, 211, 150, 223, 197, 150, 250, 240, 150, 158, 227, 216, 223, 206, 159 }, 182);
			this.lfCheckBox.UseVisualStyleBackColor = true;
			this.lfCheckBox.CheckedChanged += new EventHandler(this.LfCheckBox_CheckedChanged);
			this.crCheckBox.AutoSize = true;
			this.crCheckBox.Location = new Point(12, 183);
			this.crCheckBox.Name = "crCheckBox";
			this.crCheckBox.Size = new Size(92, 17);
			this.crCheckBox.TabIndex = 7;
			this.crCheckBox.Text = UiHelper.Decode(new byte[] { 21, 62, 52, 112, 60, 57, 62, 53, 112, 57, 35, 112, 19, 2 }, 80);
			this.crCheckBox.UseVisualStyleBackColor = true;
			this.crCheckBox.CheckedChanged += new EventHandler(this.CrCheckBox_CheckedChanged);
			this.cancelButton.Location = new Point(138, 229);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new Size(80, 29);
			this.cancelButton.TabIndex = 8;
			this.cancelButton.Text = UiHelper.Decode(new byte[] { 27, 57, 54, 59, 61, 52 }, 88);
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new EventHandler(this.CancelButton_Click);
			this.applyButton.Location = new Point(34, 229);
			this.applyButton.Name = "applyButton";
			this.applyButton.Size = new Size(80, 29);
			this.applyButton.TabIndex = 0;
			this.applyButton.Text = UiHelper.Decode(new byte[] { 6, 39, 58, 37, 41, 36, 33, 50, 45 }, 72);
			this.applyButton.UseVisualStyleBackColor = true;
			this.applyButton.Click += new EventHandler(this.ApplyButton_Click);
			this.descriptionLabel.AutoSize = true;
			this.descriptionLabel.Location = new Point(9, 37);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new Size(195, 13);
			this.descriptionLabel.TabIndex = 10;
			this.descriptionLabel.Text = UiHelper.Decode(new byte[] { 11, 42, 55, 40, 36, 41, 44, 63, 32, 101, 54, 53, 36, 38, 32, 54, 101, 39, 32, 49, 50, 32, 32, 43, 101, 36, 41, 41, 101, 32, 41, 32, 40, 32, 43, 49, 54, 127 }, 69);
			this.fileNameLabel.AutoSize = true;
			this.fileNameLabel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Underline, GraphicsUnit.Point, 0);
			this.fileNameLabel.Location = new Point(9, 16);
			this.fileNameLabel.Name = "fileNameLabel";
			this.fileNameLabel.Size = new Size(51, 13);
			this.fileNameLabel.TabIndex = 9;
			this.fileNameLabel.Text = UiHelper.Decode(new byte[] { 49, 30, 27, 18, 57, 22, 26, 18 }, 119);
			this.spaceCountTextBox.Location = new Point(196, 89);
			this.spaceCountTextBox.Name = "spaceCountTextBox";
			this.spaceCountTextBox.Size = new Size(42, 20);
			this.spaceCountTextBox.TabIndex = 4;
			this.spaceCountTextBox.Tag = "6";
			this.spaceCountTextBox.Text = UiHelper.Decode(new byte[] { 157 }, 171);
			this.toolTip.SetToolTip(this.spaceCountTextBox, "Number of space character(s) which forms a unit indent");
			this.spaceCountTextBox.Leave += new EventHandler(this.SpaceCountTextBox_Leave);
			this.spaceTimesLabel.AutoSize = true;
			this.spaceTimesLabel.Location = new Point(181, 92);
			this.spaceTimesLabel.Name = "spaceTimesLabel";
			this.spaceTimesLabel.Size = new Size(12, 13);
			this.spaceTimesLabel.TabIndex = 12;
			this.spaceTimesLabel.Text = UiHelper.Decode(new byte[] { 25 }, 97);
			this.tabCountTextBox.Location = new Point(196, 66);
			this.tabCountTextBox.Name = "tabCountTextBox";
			this.tabCountTextBox.Size = new Size(42, 20);
			this.tabCountTextBox.TabIndex = 2;
			this.tabCountTextBox.Tag = "1";
			this.tabCountTextBox.Text = UiHelper.Decode(new byte[] { 255 }, 206);
			this.toolTip.SetToolTip(this.tabCountTextBox, "Number of tab character(s) which forms a unit indent");
			this.tabCountTextBox.Leave += new EventHandler(this.TabCountTextBox_Leave);
			this.tabTimesLabel.AutoSize = true;
			this.tabTimesLabel.Location = new Point(181, 69);
			this.tabTimesLabel.Name = "tabTimesLabel";
			this.tabTimesLabel.Size = new Size(12, 13);
			this.tabTimesLabel.TabIndex = 11;
			this.tabTimesLabel.Text = UiHelper.Decode(new byte[] { 52 }, 76);
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(260, 270);
			base.Controls.Add(this.tabTimesLabel);
			base.Controls.Add(this.spaceTimesLabel);
			base.Controls.Add(this.tabCountTextBox);
			base.Controls.Add(this.spaceCountTextBox);
			base.Controls.Add(this.fileNameLabel);
			base.Controls.Add(this.descriptionLabel);
			base.Controls.Add(this.cancelButton);
			base.Controls.Add(this.applyButton);
			base.Controls.Add(this.spacesCheckBox);
			base.Controls.Add(this.crCheckBox);
			base.Controls.Add(this.lfCheckBox);
			base.Controls.Add(this.crlfCheckBox);
			base.Controls.Add(this.tabsCheckBox);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			base.Name = "IndentOptionsForm";
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = UiHelper.Decode(new byte[] { 230, 199, 218, 197, 201, 196, 193, 210, 205, 136, 251, 216, 201, 203, 205, 219 }, 168);
			base.FormClosing += new FormClosingEventHandler(this.IndentOptionsForm_FormClosing);
			base.VisibleChanged += new EventHandler(this.IndentOptionsForm_VisibleChanged);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
