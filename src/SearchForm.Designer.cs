namespace XmlEditor
{
	partial class SearchForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Only designer components are disposed here; the history lists and helper forms are
			// not disposed by this form.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchForm));
			this.findLabel = new System.Windows.Forms.Label();
			this.findButton = new System.Windows.Forms.Button();
			this.matchCaseCheckBox = new System.Windows.Forms.CheckBox();
			this.regexCheckBox = new System.Windows.Forms.CheckBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.onlySelectedCheckBox = new System.Windows.Forms.CheckBox();
			this.replaceButton = new System.Windows.Forms.Button();
			this.replaceLabel = new System.Windows.Forms.Label();
			this.optionsGroupBox = new System.Windows.Forms.GroupBox();
			this.replaceAllButton = new System.Windows.Forms.Button();
			this.textGroupBox = new System.Windows.Forms.GroupBox();
			this.expandButton = new XmlEditor.ActionButton();
			this.replaceTextBox = new System.Windows.Forms.TextBox();
			this.replaceHistoryButton = new System.Windows.Forms.Button();
			this.findTextBox = new System.Windows.Forms.TextBox();
			this.findHistoryButton = new System.Windows.Forms.Button();
			this.optionsGroupBox.SuspendLayout();
			this.textGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// findLabel
			// 
			this.findLabel.AutoSize = true;
			this.findLabel.Location = new System.Drawing.Point(14, 19);
			this.findLabel.Name = "findLabel";
			this.findLabel.Size = new System.Drawing.Size(56, 13);
			this.findLabel.TabIndex = 7;
			this.findLabel.Text = UiHelper.Decode(new byte[] { 232, 199, 192, 202, 142, 217, 198, 207, 218, 148 }, 174);
			// 
			// findButton
			// 
			this.findButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.findButton.Location = new System.Drawing.Point(164, 166);
			this.findButton.Name = "findButton";
			this.findButton.Size = new System.Drawing.Size(92, 23);
			this.findButton.TabIndex = 4;
			this.findButton.Text = UiHelper.Decode(new byte[] { 108, 12, 35, 36, 46, 106, 4, 47, 50, 62 }, 74);
			this.toolTip.SetToolTip(this.findButton, "F3");
			this.findButton.UseVisualStyleBackColor = true;
			this.findButton.Click += new System.EventHandler(this.OnFindClick);
			this.findButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnButtonKeyDown);
			// 
			// matchCaseCheckBox
			// 
			this.matchCaseCheckBox.AutoSize = true;
			this.matchCaseCheckBox.Location = new System.Drawing.Point(18, 24);
			this.matchCaseCheckBox.Name = "matchCaseCheckBox";
			this.matchCaseCheckBox.Size = new System.Drawing.Size(82, 17);
			this.matchCaseCheckBox.TabIndex = 0;
			this.matchCaseCheckBox.Text = UiHelper.Decode(new byte[] { 109, 65, 84, 67, 72, 0, 67, 65, 83, 69 }, 32);
			this.matchCaseCheckBox.UseVisualStyleBackColor = true;
			this.matchCaseCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			// 
			// regexCheckBox
			// 
			this.regexCheckBox.AutoSize = true;
			this.regexCheckBox.Location = new System.Drawing.Point(152, 24);
			this.regexCheckBox.Name = "regexCheckBox";
			this.regexCheckBox.Size = new System.Drawing.Size(159, 17);
			this.regexCheckBox.TabIndex = 1;
			this.regexCheckBox.Text = UiHelper.Decode(new byte[] { 6, 32, 54, 115, 36, 58, 63, 55, 48, 50, 33, 55, 32, 115, 117, 117, 115, 32, 35, 54, 48, 125, 115, 48, 59, 50, 33, 32 }, 83);
			this.toolTip.SetToolTip(this.regexCheckBox, resources.GetString("llIlIlIlllII.ToolTip"));
			this.regexCheckBox.UseVisualStyleBackColor = true;
			this.regexCheckBox.CheckedChanged += new System.EventHandler(this.OnRegexCheckedChanged);
			this.regexCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			// 
			// onlySelectedCheckBox
			// 
			this.onlySelectedCheckBox.AutoSize = true;
			this.onlySelectedCheckBox.Location = new System.Drawing.Point(18, 47);
			this.onlySelectedCheckBox.Name = "onlySelectedCheckBox";
			this.onlySelectedCheckBox.Size = new System.Drawing.Size(70, 17);
			this.onlySelectedCheckBox.TabIndex = 2;
			this.onlySelectedCheckBox.Text = UiHelper.Decode(new byte[] { 193, 247, 254, 247, 241, 230, 251, 253, 252 }, 146);
			this.toolTip.SetToolTip(this.onlySelectedCheckBox, "Search only selected cells");
			this.onlySelectedCheckBox.UseVisualStyleBackColor = true;
			this.onlySelectedCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			// 
			// replaceButton
			// 
			this.replaceButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.replaceButton.Location = new System.Drawing.Point(268, 166);
			this.replaceButton.Name = "replaceButton";
			this.replaceButton.Size = new System.Drawing.Size(92, 23);
			this.replaceButton.TabIndex = 5;
			this.replaceButton.Text = UiHelper.Decode(new byte[] { 196, 176, 135, 146, 142, 131, 129, 135 }, 226);
			this.toolTip.SetToolTip(this.replaceButton, "F4");
			this.replaceButton.UseVisualStyleBackColor = true;
			this.replaceButton.Click += new System.EventHandler(this.OnReplaceClick);
			this.replaceButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnButtonKeyDown);
			// 
			// replaceLabel
			// 
			this.replaceLabel.AutoSize = true;
			this.replaceLabel.Location = new System.Drawing.Point(14, 45);
			this.replaceLabel.Name = "replaceLabel";
			this.replaceLabel.Size = new System.Drawing.Size(72, 13);
			this.replaceLabel.TabIndex = 8;
			this.replaceLabel.Text = UiHelper.Decode(new byte[] { 3, 52, 33, 61, 48, 50, 52, 113, 38, 56, 37, 57, 107 }, 81);
			// 
			// optionsGroupBox
			// 
			this.optionsGroupBox.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.optionsGroupBox.Controls.Add(this.onlySelectedCheckBox);
			this.optionsGroupBox.Controls.Add(this.regexCheckBox);
			this.optionsGroupBox.Controls.Add(this.matchCaseCheckBox);
			this.optionsGroupBox.Location = new System.Drawing.Point(12, 82);
			this.optionsGroupBox.Name = "optionsGroupBox";
			this.optionsGroupBox.Size = new System.Drawing.Size(362, 78);
			this.optionsGroupBox.TabIndex = 2;
			this.optionsGroupBox.TabStop = false;
			this.optionsGroupBox.Text = UiHelper.Decode(new byte[] { 2, 45, 42, 32, 100, 43, 52, 48, 45, 43, 42, 55 }, 68);
			// 
			// replaceAllButton
			// 
			this.replaceAllButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.replaceAllButton.Location = new System.Drawing.Point(268, 195);
			this.replaceAllButton.Name = "replaceAllButton";
			this.replaceAllButton.Size = new System.Drawing.Size(92, 23);
			this.replaceAllButton.TabIndex = 6;
			this.replaceAllButton.Text = UiHelper.Decode(new byte[] { 247, 192, 213, 201, 196, 198, 192, 133, 228, 201, 201 }, 165);
			this.replaceAllButton.UseVisualStyleBackColor = true;
			this.replaceAllButton.Click += new System.EventHandler(this.OnReplaceAllClick);
			this.replaceAllButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnButtonKeyDown);
			// 
			// textGroupBox
			// 
			this.textGroupBox.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.textGroupBox.Controls.Add(this.expandButton);
			this.textGroupBox.Controls.Add(this.replaceTextBox);
			this.textGroupBox.Controls.Add(this.replaceHistoryButton);
			this.textGroupBox.Controls.Add(this.findTextBox);
			this.textGroupBox.Controls.Add(this.findHistoryButton);
			this.textGroupBox.Controls.Add(this.replaceLabel);
			this.textGroupBox.Controls.Add(this.findLabel);
			this.textGroupBox.Location = new System.Drawing.Point(14, 5);
			this.textGroupBox.Name = "textGroupBox";
			this.textGroupBox.Size = new System.Drawing.Size(359, 71);
			this.textGroupBox.TabIndex = 9;
			this.textGroupBox.TabStop = false;
			// 
			// expandButton
			// 
			this.expandButton.IsToggle = true;
			this.expandButton.FlatAppearance.BorderSize = 0;
			this.expandButton.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.ControlLight;
			this.expandButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.expandButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.expandButton.Location = new System.Drawing.Point(124, 43);
			this.expandButton.Name = "expandButton";
			this.expandButton.Size = new System.Drawing.Size(20, 19);
			this.expandButton.TabIndex = 16;
			this.expandButton.Tag = "0";
			this.expandButton.Text = UiHelper.Decode(new byte[] { 64 }, 99);
			this.expandButton.UseVisualStyleBackColor = true;
			this.expandButton.Visible = false;
			this.expandButton.Paint += new System.Windows.Forms.PaintEventHandler(this.OnExpandButtonPaint);
			this.expandButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnExpandButtonMouseDown);
			// 
			// replaceTextBox
			// 
			this.replaceTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.replaceTextBox.Location = new System.Drawing.Point(150, 42);
			this.replaceTextBox.Name = "replaceTextBox";
			this.replaceTextBox.Size = new System.Drawing.Size(180, 20);
			this.replaceTextBox.TabIndex = 13;
			this.replaceTextBox.Click += new System.EventHandler(this.OnReplaceTextClick);
			this.replaceTextBox.TextChanged += new System.EventHandler(this.RefreshSearchState);
			this.replaceTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnReplaceTextKeyDown);
			this.replaceTextBox.Leave += new System.EventHandler(this.OnReplaceTextLeave);
			// 
			// replaceHistoryButton
			// 
			this.replaceHistoryButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.replaceHistoryButton.BackColor = System.Drawing.SystemColors.Window;
			this.replaceHistoryButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.WindowFrame;
			this.replaceHistoryButton.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Window;
			this.replaceHistoryButton.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this.replaceHistoryButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.replaceHistoryButton.Location = new System.Drawing.Point(329, 42);
			this.replaceHistoryButton.Name = "replaceHistoryButton";
			this.replaceHistoryButton.Size = new System.Drawing.Size(16, 20);
			this.replaceHistoryButton.TabIndex = 14;
			this.replaceHistoryButton.Text = UiHelper.Decode(new byte[] { 71, 9 }, 140);
			this.replaceHistoryButton.UseMnemonic = false;
			this.replaceHistoryButton.UseVisualStyleBackColor = false;
			this.replaceHistoryButton.Click += new System.EventHandler(this.OnReplaceHistoryClick);
			this.replaceHistoryButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.replaceHistoryButton.Resize += new System.EventHandler(this.OnReplaceHistoryButtonResize);
			// 
			// findTextBox
			// 
			this.findTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.findTextBox.Location = new System.Drawing.Point(150, 16);
			this.findTextBox.Name = "findTextBox";
			this.findTextBox.Size = new System.Drawing.Size(180, 20);
			this.findTextBox.TabIndex = 11;
			this.findTextBox.Click += new System.EventHandler(this.OnFindTextClick);
			this.findTextBox.TextChanged += new System.EventHandler(this.RefreshSearchState);
			this.findTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFindTextKeyDown);
			this.findTextBox.Leave += new System.EventHandler(this.OnFindTextLeave);
			// 
			// findHistoryButton
			// 
			this.findHistoryButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.findHistoryButton.BackColor = System.Drawing.SystemColors.Window;
			this.findHistoryButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.WindowFrame;
			this.findHistoryButton.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Window;
			this.findHistoryButton.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this.findHistoryButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.findHistoryButton.Location = new System.Drawing.Point(329, 16);
			this.findHistoryButton.Name = "findHistoryButton";
			this.findHistoryButton.Size = new System.Drawing.Size(16, 20);
			this.findHistoryButton.TabIndex = 12;
			this.findHistoryButton.Text = UiHelper.Decode(new byte[] { 136, 198 }, 67);
			this.findHistoryButton.UseMnemonic = false;
			this.findHistoryButton.UseVisualStyleBackColor = false;
			this.findHistoryButton.Click += new System.EventHandler(this.OnFindHistoryClick);
			this.findHistoryButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.findHistoryButton.Resize += new System.EventHandler(this.OnFindHistoryButtonResize);
			// 
			// SearchForm
			// 

			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(384, 230);
			this.Controls.Add(this.textGroupBox);
			this.Controls.Add(this.optionsGroupBox);
			this.Controls.Add(this.replaceAllButton);
			this.Controls.Add(this.replaceButton);
			this.Controls.Add(this.findButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SearchForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = UiHelper.Decode(new byte[] { 24, 55, 48, 58, 126, 63, 48, 58, 126, 12, 59, 46, 50, 63, 61, 59 }, 94);
			this.Activated += new System.EventHandler(this.OnActivated);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosingRequest);
			this.Click += new System.EventHandler(OnFormClick);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.optionsGroupBox.ResumeLayout(false);
			this.optionsGroupBox.PerformLayout();
			this.textGroupBox.ResumeLayout(false);
			this.textGroupBox.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Label findLabel;
		private System.Windows.Forms.Button findButton;
		private System.Windows.Forms.CheckBox matchCaseCheckBox;
		private System.Windows.Forms.CheckBox regexCheckBox;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Label replaceLabel;
		private System.Windows.Forms.GroupBox optionsGroupBox;
		private System.Windows.Forms.Button replaceButton;
		private System.Windows.Forms.Button replaceAllButton;
		private System.Windows.Forms.GroupBox textGroupBox;
		private System.Windows.Forms.TextBox replaceTextBox;
		private System.Windows.Forms.Button replaceHistoryButton;
		private System.Windows.Forms.TextBox findTextBox;
		private System.Windows.Forms.Button findHistoryButton;
		private System.Windows.Forms.CheckBox onlySelectedCheckBox;
		private ActionButton expandButton;
	}
}
