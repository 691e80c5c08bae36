namespace XmlEditor
{
	public partial class FindReplaceForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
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
			System.ComponentModel.ComponentResourceManager resources =
					new System.ComponentModel.ComponentResourceManager(typeof(
						FindReplaceForm));
			this.thirdValueCheckBox = new System.Windows.Forms.CheckBox();
			this.secondValueCheckBox = new System.Windows.Forms.CheckBox();
			this.secondValueTextBox = new System.Windows.Forms.TextBox();
			this.findLabel = new System.Windows.Forms.Label();
			this.findNextButton = new System.Windows.Forms.Button();
			this.firstValueTextBox = new System.Windows.Forms.TextBox();
			this.firstValueCheckBox = new System.Windows.Forms.CheckBox();
			this.thirdValueTextBox = new System.Windows.Forms.TextBox();
			this.selectedCellsCheckBox = new System.Windows.Forms.CheckBox();
			this.scopeOption1CheckBox = new System.Windows.Forms.CheckBox();
			this.scopeOption2CheckBox = new System.Windows.Forms.CheckBox();
			this.scopeOption3CheckBox = new System.Windows.Forms.CheckBox();
			this.skipReadOnlyCheckBox = new System.Windows.Forms.CheckBox();
			this.useWildcardsCheckBox = new System.Windows.Forms.CheckBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.numberResultCheckBox = new System.Windows.Forms.CheckBox();
			this.textResultCheckBox = new System.Windows.Forms.CheckBox();
			this.replaceButton = new System.Windows.Forms.Button();
			this.searchAllFiles = new System.Windows.Forms.CheckBox();
			this.replaceLabel = new System.Windows.Forms.Label();
			this.scopeGroup = new System.Windows.Forms.GroupBox();
			this.replaceAllButton = new System.Windows.Forms.Button();
			this.matchOption1CheckBox = new System.Windows.Forms.CheckBox();
			this.matchOption2CheckBox = new System.Windows.Forms.CheckBox();
			this.matchOption3CheckBox = new System.Windows.Forms.CheckBox();
			this.valueCheckBox = new System.Windows.Forms.CheckBox();
			this.matchGroup = new System.Windows.Forms.GroupBox();
			this.findReplaceGroup = new System.Windows.Forms.GroupBox();
			this.expandButton = new XmlEditor.ActionButton();
			this.replaceTextBox = new System.Windows.Forms.TextBox();
			this.replaceHistoryButton = new System.Windows.Forms.Button();
			this.findTextBox = new System.Windows.Forms.TextBox();
			this.findHistoryButton = new System.Windows.Forms.Button();
			this.valueInputGroup = new System.Windows.Forms.GroupBox();
			this.buttonPanel = new System.Windows.Forms.Panel();
			this.findAllButton = new System.Windows.Forms.Button();
			this.scopeGroup.SuspendLayout();
			this.matchGroup.SuspendLayout();
			this.findReplaceGroup.SuspendLayout();
			this.valueInputGroup.SuspendLayout();
			this.buttonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// thirdValueCheckBox
			// 
			this.thirdValueCheckBox.AutoSize = true;
			this.thirdValueCheckBox.Location = new System.Drawing.Point(18, 71);
			this.thirdValueCheckBox.Name = "thirdValueCheckBox";
			this.thirdValueCheckBox.Size = new System.Drawing.Size(130, 17);
			this.thirdValueCheckBox.TabIndex = 11;
			this.thirdValueCheckBox.Text =
					UiHelper.Decode(new byte[]{137, 184, 171, 188, 183, 173, 249, 184, 173, 173, 171, 176, 187, 172, 173, 188, 249, 183, 184, 180, 188, 227}, 217);
			this.thirdValueCheckBox.UseVisualStyleBackColor = true;
			this.thirdValueCheckBox.CheckedChanged += new System.EventHandler(this.ThirdValueCheckedChanged);
			this.thirdValueCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// secondValueCheckBox
			// 
			this.secondValueCheckBox.AutoSize = true;
			this.secondValueCheckBox.Location = new System.Drawing.Point(18, 45);
			this.secondValueCheckBox.Name = "secondValueCheckBox";
			this.secondValueCheckBox.Size = new System.Drawing.Size(129, 17);
			this.secondValueCheckBox.TabIndex = 9;
			this.secondValueCheckBox.Text =
					UiHelper.Decode(new byte[]{33, 16, 3, 20, 31, 5, 81, 20, 29, 20, 28, 20, 31, 5, 81, 31, 16, 28, 20, 75}, 113);
			this.secondValueCheckBox.UseVisualStyleBackColor = true;
			this.secondValueCheckBox.CheckedChanged += new System.EventHandler(this.SecondValueCheckedChanged);
			this.secondValueCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// secondValueTextBox
			// 
			this.secondValueTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.secondValueTextBox.Location = new System.Drawing.Point(152, 42);
			this.secondValueTextBox.Name = "secondValueTextBox";
			this.secondValueTextBox.Size = new System.Drawing.Size(197, 20);
			this.secondValueTextBox.TabIndex = 10;
			// 
			// findLabel
			// 
			this.findLabel.AutoSize = true;
			this.findLabel.Location = new System.Drawing.Point(18, 18);
			this.findLabel.Name = "findLabel";
			this.findLabel.Size = new System.Drawing.Size(56, 13);
			this.findLabel.TabIndex = 13;
			this.findLabel.Text = 
					UiHelper.Decode(new byte[]{160, 143, 136, 130, 198, 145, 142, 135, 146, 220}, 230);
			// 
			// findNextButton
			// 
			this.findNextButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.findNextButton.Location = new System.Drawing.Point(152, 3);
			this.findNextButton.Name = "findNextButton";
			this.findNextButton.Size = new System.Drawing.Size(92, 23);
			this.findNextButton.TabIndex = 1;
			this.findNextButton.Text = 
					UiHelper.Decode(new byte[]{29, 125, 82, 85, 95, 27, 117, 94, 67, 79}, 59);
			this.toolTip.SetToolTip(this.findNextButton, "F3");
			this.findNextButton.UseVisualStyleBackColor = true;
			this.findNextButton.Click += new System.EventHandler(this.FindNextClick);
			this.findNextButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// firstValueTextBox
			// 
			this.firstValueTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.firstValueTextBox.Location = new System.Drawing.Point(152, 16);
			this.firstValueTextBox.Name = "firstValueTextBox";
			this.firstValueTextBox.Size = new System.Drawing.Size(197, 20);
			this.firstValueTextBox.TabIndex = 8;
			// 
			// firstValueCheckBox
			// 
			this.firstValueCheckBox.AutoSize = true;
			this.firstValueCheckBox.Location = new System.Drawing.Point(18, 19);
			this.firstValueCheckBox.Name = "firstValueCheckBox";
			this.firstValueCheckBox.Size = new System.Drawing.Size(133, 17);
			this.firstValueCheckBox.TabIndex = 7;
			this.firstValueCheckBox.Text = 
					UiHelper.Decode(new byte[]{190, 139, 152, 151, 157, 159, 215, 217, 156, 149, 156, 148, 156, 151, 141, 217, 151, 152, 148, 156, 195}, 249);
			this.firstValueCheckBox.UseVisualStyleBackColor = true;
			this.firstValueCheckBox.CheckedChanged += new System.EventHandler(this.FirstValueCheckedChanged);
			this.firstValueCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// thirdValueTextBox
			// 
			this.thirdValueTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.thirdValueTextBox.Location = new System.Drawing.Point(152, 68);
			this.thirdValueTextBox.Name = "thirdValueTextBox";
			this.thirdValueTextBox.Size = new System.Drawing.Size(197, 20);
			this.thirdValueTextBox.TabIndex = 12;
			// 
			// selectedCellsCheckBox
			// 
			this.selectedCellsCheckBox.AutoSize = true;
			this.selectedCellsCheckBox.Location = new System.Drawing.Point(18, 24);
			this.selectedCellsCheckBox.Name = "selectedCellsCheckBox";
			this.selectedCellsCheckBox.Size = new System.Drawing.Size(70, 17);
			this.selectedCellsCheckBox.TabIndex = 0;
			this.selectedCellsCheckBox.Text = 
					UiHelper.Decode(new byte[]{224, 214, 223, 214, 208, 199, 218, 220, 221}, 179);
			this.toolTip.SetToolTip(this.selectedCellsCheckBox, "Search only selected cells");
			this.selectedCellsCheckBox.UseVisualStyleBackColor = true;
			this.selectedCellsCheckBox.CheckedChanged += new System.EventHandler(this.SelectedCheckedChanged);
			this.selectedCellsCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// scopeOption1CheckBox
			// 
			this.scopeOption1CheckBox.AutoSize = true;
			this.scopeOption1CheckBox.Location = new System.Drawing.Point(18, 47);
			this.scopeOption1CheckBox.Name = "scopeOption1CheckBox";
			this.scopeOption1CheckBox.Size = new System.Drawing.Size(82, 17);
			this.scopeOption1CheckBox.TabIndex = 1;
			this.scopeOption1CheckBox.Text = 
					UiHelper.Decode(new byte[]{180, 152, 141, 154, 145, 217, 154, 152, 138, 156}, 249);
			this.scopeOption1CheckBox.UseVisualStyleBackColor = true;
			this.scopeOption1CheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// scopeOption2CheckBox
			// 
			this.scopeOption2CheckBox.AutoSize = true;
			this.scopeOption2CheckBox.Location = new System.Drawing.Point(18, 70);
			this.scopeOption2CheckBox.Name = "scopeOption2CheckBox";
			this.scopeOption2CheckBox.Size = new System.Drawing.Size(70, 17);
			this.scopeOption2CheckBox.TabIndex = 2;
			this.scopeOption2CheckBox.Text = 
					UiHelper.Decode(new byte[]{164, 131, 150, 133, 131, 215, 128, 158, 131, 159}, 247);
			this.scopeOption2CheckBox.UseVisualStyleBackColor = true;
			this.scopeOption2CheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// scopeOption3CheckBox
			// 
			this.scopeOption3CheckBox.AutoSize = true;
			this.scopeOption3CheckBox.Location = new System.Drawing.Point(152, 70);
			this.scopeOption3CheckBox.Name = "scopeOption3CheckBox";
			this.scopeOption3CheckBox.Size = new System.Drawing.Size(72, 17);
			this.scopeOption3CheckBox.TabIndex = 5;
			this.scopeOption3CheckBox.Text = 
					UiHelper.Decode(new byte[]{253, 214, 204, 209, 202, 221, 152, 219, 221, 212, 212}, 184);
			this.scopeOption3CheckBox.UseVisualStyleBackColor = true;
			this.scopeOption3CheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// skipReadOnlyCheckBox
			// 
			this.skipReadOnlyCheckBox.AutoSize = true;
			this.skipReadOnlyCheckBox.Location = new System.Drawing.Point(152, 24);
			this.skipReadOnlyCheckBox.Name = "skipReadOnlyCheckBox";
			this.skipReadOnlyCheckBox.Size = new System.Drawing.Size(108, 17);
			this.skipReadOnlyCheckBox.TabIndex = 3;
			this.skipReadOnlyCheckBox.Text = 
					UiHelper.Decode(new byte[]{1, 57, 59, 34, 114, 60, 61, 60, 127, 55, 54, 59, 38, 51, 48, 62, 55}, 82);
			this.toolTip.SetToolTip(this.skipReadOnlyCheckBox, "Skip cells which can't be edited");
			this.skipReadOnlyCheckBox.UseVisualStyleBackColor = true;
			this.skipReadOnlyCheckBox.CheckedChanged += new System.EventHandler(this.SkipReadOnlyCheckedChanged);
			this.skipReadOnlyCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// useWildcardsCheckBox
			// 
			this.useWildcardsCheckBox.AutoSize = true;
			this.useWildcardsCheckBox.Location = new System.Drawing.Point(152, 47);
			this.useWildcardsCheckBox.Name = "useWildcardsCheckBox";
			this.useWildcardsCheckBox.Size = new System.Drawing.Size(159, 17);
			this.useWildcardsCheckBox.TabIndex = 4;
			this.useWildcardsCheckBox.Text = 
					UiHelper.Decode(new byte[]{244, 210, 196, 129, 214, 200, 205, 197, 194, 192, 211, 197, 210, 129, 135, 135, 129, 210, 209, 196, 194, 143, 129, 194, 201, 192, 211, 210}, 161);
			this.toolTip.SetToolTip(this.useWildcardsCheckBox, resources.GetString("llIlIlIlllII.ToolTip"));
			this.useWildcardsCheckBox.UseVisualStyleBackColor = true;
			this.useWildcardsCheckBox.CheckedChanged += new System.EventHandler(this.WildcardsCheckedChanged);
			this.useWildcardsCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// numberResultCheckBox
			// 
			this.numberResultCheckBox.AutoSize = true;
			this.numberResultCheckBox.Checked = true;
			this.numberResultCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.numberResultCheckBox.Location = new System.Drawing.Point(152, 67);
			this.numberResultCheckBox.Name = "numberResultCheckBox";
			this.numberResultCheckBox.Size = new System.Drawing.Size(132, 17);
			this.numberResultCheckBox.TabIndex = 5;
			this.numberResultCheckBox.Text = 
					UiHelper.Decode(new byte[]{71, 126, 98, 99, 45, 99, 120, 96, 111, 104, 127, 34, 110, 98, 99, 126, 121, 108, 99, 121}, 13);
			this.toolTip.SetToolTip(this.numberResultCheckBox, 
					"Additional condition for Value checkbox.\r\nIf checked a result can be a json number or constant (false, true, null) value.");
			this.numberResultCheckBox.UseVisualStyleBackColor = true;
			this.numberResultCheckBox.Visible = false;
			this.numberResultCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// textResultCheckBox
			// 
			this.textResultCheckBox.AutoSize = true;
			this.textResultCheckBox.Checked = true;
			this.textResultCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.textResultCheckBox.Location = new System.Drawing.Point(18, 67);
			this.textResultCheckBox.Name = "textResultCheckBox";
			this.textResultCheckBox.Size = new System.Drawing.Size(68, 17);
			this.textResultCheckBox.TabIndex = 4;
			this.textResultCheckBox.Text = 
					UiHelper.Decode(new byte[]{227, 218, 198, 199, 137, 221, 204, 209, 221}, 169);
			this.toolTip.SetToolTip(this.textResultCheckBox, 
					"Additional condition for Value checkbox.\r\nIf checked a result can be a json text value.");
			this.textResultCheckBox.UseVisualStyleBackColor = true;
			this.textResultCheckBox.Visible = false;
			this.textResultCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// replaceButton
			// 
			this.replaceButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.replaceButton.Location = new System.Drawing.Point(258, 3);
			this.replaceButton.Name = "replaceButton";
			this.replaceButton.Size = new System.Drawing.Size(92, 23);
			this.replaceButton.TabIndex = 2;
			this.replaceButton.Text = 
					UiHelper.Decode(new byte[]{150, 226, 213, 192, 220, 209, 211, 213}, 176);
			this.toolTip.SetToolTip(this.replaceButton, "F4");
			this.replaceButton.UseVisualStyleBackColor = true;
			this.replaceButton.Click += new System.EventHandler(this.ReplaceClick);
			this.replaceButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// searchAllFiles
			// 
			this.searchAllFiles.AutoSize = true;
			this.searchAllFiles.Location = new System.Drawing.Point(18, 36);
			this.searchAllFiles.Name = "searchAllFiles";
			this.searchAllFiles.Size = new System.Drawing.Size(94, 17);
			this.searchAllFiles.TabIndex = 0;
			this.searchAllFiles.Text = 
					UiHelper.Decode(new byte[]{141, 187, 191, 172, 189, 182, 254, 191, 178, 178, 254, 184, 183, 178, 187, 173}, 222);
			this.toolTip.SetToolTip(this.searchAllFiles, 
					"Use all files opened in a table view for 'Find All' and 'Replace All' functions.\r\n It's ignored in any subtable.");
			this.searchAllFiles.UseVisualStyleBackColor = true;
			this.searchAllFiles.CheckedChanged += new System.EventHandler(this.SelectedCheckedChanged);
			this.searchAllFiles.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// replaceLabel
			// 
			this.replaceLabel.AutoSize = true;
			this.replaceLabel.Location = new System.Drawing.Point(18, 44);
			this.replaceLabel.Name = "replaceLabel";
			this.replaceLabel.Size = new System.Drawing.Size(72, 13);
			this.replaceLabel.TabIndex = 14;
			this.replaceLabel.Text = 
					UiHelper.Decode(new byte[]{29, 42, 63, 35, 46, 44, 42, 111, 56, 38, 59, 39, 117}, 79);
			// 
			// scopeGroup
			// 
			this.scopeGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.scopeGroup.Controls.Add(this.scopeOption2CheckBox);
			this.scopeGroup.Controls.Add(this.useWildcardsCheckBox);
			this.scopeGroup.Controls.Add(this.skipReadOnlyCheckBox);
			this.scopeGroup.Controls.Add(this.scopeOption3CheckBox);
			this.scopeGroup.Controls.Add(this.scopeOption1CheckBox);
			this.scopeGroup.Controls.Add(this.selectedCellsCheckBox);
			this.scopeGroup.Location = new System.Drawing.Point(14, 258);
			this.scopeGroup.Name = "scopeGroup";
			this.scopeGroup.Size = new System.Drawing.Size(367, 101);
			this.scopeGroup.TabIndex = 2;
			this.scopeGroup.TabStop = false;
			this.scopeGroup.Text = 
					UiHelper.Decode(new byte[]{27, 52, 51, 57, 125, 50, 45, 41, 52, 50, 51, 46}, 93);
			// 
			// replaceAllButton
			// 
			this.replaceAllButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.replaceAllButton.Location = new System.Drawing.Point(258, 32);
			this.replaceAllButton.Name = "replaceAllButton";
			this.replaceAllButton.Size = new System.Drawing.Size(92, 23);
			this.replaceAllButton.TabIndex = 3;
			this.replaceAllButton.Text = 
					UiHelper.Decode(new byte[]{239, 216, 205, 209, 220, 222, 216, 157, 252, 209, 209}, 189);
			this.replaceAllButton.UseVisualStyleBackColor = true;
			this.replaceAllButton.Click += new System.EventHandler(this.ReplaceAllClick);
			this.replaceAllButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// matchOption1CheckBox
			// 
			this.matchOption1CheckBox.AutoSize = true;
			this.matchOption1CheckBox.Checked = true;
			this.matchOption1CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.matchOption1CheckBox.Location = new System.Drawing.Point(18, 21);
			this.matchOption1CheckBox.Name = "matchOption1CheckBox";
			this.matchOption1CheckBox.Size = new System.Drawing.Size(93, 17);
			this.matchOption1CheckBox.TabIndex = 0;
			this.matchOption1CheckBox.Text = 
					UiHelper.Decode(new byte[]{168, 129, 136, 128, 136, 131, 153, 205, 131, 140, 128, 136}, 237);
			this.matchOption1CheckBox.UseVisualStyleBackColor = true;
			this.matchOption1CheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// matchOption2CheckBox
			// 
			this.matchOption2CheckBox.AutoSize = true;
			this.matchOption2CheckBox.Checked = true;
			this.matchOption2CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.matchOption2CheckBox.Location = new System.Drawing.Point(18, 44);
			this.matchOption2CheckBox.Name = "matchOption2CheckBox";
			this.matchOption2CheckBox.Size = new System.Drawing.Size(94, 17);
			this.matchOption2CheckBox.TabIndex = 1;
			this.matchOption2CheckBox.Text = 
					UiHelper.Decode(new byte[]{52, 1, 1, 7, 28, 23, 0, 1, 16, 85, 27, 20, 24, 16}, 117);
			this.matchOption2CheckBox.UseVisualStyleBackColor = true;
			this.matchOption2CheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// matchOption3CheckBox
			// 
			this.matchOption3CheckBox.AutoSize = true;
			this.matchOption3CheckBox.Checked = true;
			this.matchOption3CheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.matchOption3CheckBox.Location = new System.Drawing.Point(152, 21);
			this.matchOption3CheckBox.Name = "matchOption3CheckBox";
			this.matchOption3CheckBox.Size = new System.Drawing.Size(70, 17);
			this.matchOption3CheckBox.TabIndex = 2;
			this.matchOption3CheckBox.Text = 
					UiHelper.Decode(new byte[]{19, 63, 61, 61, 53, 62, 36}, 80);
			this.matchOption3CheckBox.UseVisualStyleBackColor = true;
			this.matchOption3CheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// valueCheckBox
			// 
			this.valueCheckBox.AutoSize = true;
			this.valueCheckBox.Checked = true;
			this.valueCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.valueCheckBox.Location = new System.Drawing.Point(152, 44);
			this.valueCheckBox.Name = "valueCheckBox";
			this.valueCheckBox.Size = new System.Drawing.Size(53, 17);
			this.valueCheckBox.TabIndex = 3;
			this.valueCheckBox.Text = 
					UiHelper.Decode(new byte[]{18, 37, 40, 49, 33}, 68);
			this.valueCheckBox.UseVisualStyleBackColor = true;
			this.valueCheckBox.Click += new System.EventHandler(this.ValueCheckBoxClick);
			this.valueCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// matchGroup
			// 
			this.matchGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.matchGroup.Controls.Add(this.numberResultCheckBox);
			this.matchGroup.Controls.Add(this.textResultCheckBox);
			this.matchGroup.Controls.Add(this.valueCheckBox);
			this.matchGroup.Controls.Add(this.matchOption3CheckBox);
			this.matchGroup.Controls.Add(this.matchOption2CheckBox);
			this.matchGroup.Controls.Add(this.matchOption1CheckBox);
			this.matchGroup.Location = new System.Drawing.Point(14, 108);
			this.matchGroup.Name = "matchGroup";
			this.matchGroup.Size = new System.Drawing.Size(367, 71);
			this.matchGroup.TabIndex = 4;
			this.matchGroup.TabStop = false;
			this.matchGroup.Text = 
					UiHelper.Decode(new byte[]{105, 94, 72, 78, 87, 79, 27, 88, 90, 85, 27, 89, 94}, 59);
			// 
			// findReplaceGroup
			// 
			this.findReplaceGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.findReplaceGroup.Controls.Add(this.expandButton);
			this.findReplaceGroup.Controls.Add(this.replaceTextBox);
			this.findReplaceGroup.Controls.Add(this.replaceHistoryButton);
			this.findReplaceGroup.Controls.Add(this.findTextBox);
			this.findReplaceGroup.Controls.Add(this.findHistoryButton);
			this.findReplaceGroup.Controls.Add(this.replaceLabel);
			this.findReplaceGroup.Controls.Add(this.findLabel);
			this.findReplaceGroup.Location = new System.Drawing.Point(14, 181);
			this.findReplaceGroup.Name = "findReplaceGroup";
			this.findReplaceGroup.Size = new System.Drawing.Size(367, 72);
			this.findReplaceGroup.TabIndex = 0;
			this.findReplaceGroup.TabStop = false;
			// 
			// expandButton
			// 
			this.expandButton.IsToggle = true;
			this.expandButton.FlatAppearance.BorderSize = 0;
			this.expandButton.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.ControlLight;
			this.expandButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.expandButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.expandButton.Location = new System.Drawing.Point(126, 42);
			this.expandButton.Name = "expandButton";
			this.expandButton.Size = new System.Drawing.Size(20, 19);
			this.expandButton.TabIndex = 15;
			this.expandButton.Tag = "0";
			this.expandButton.Text = 
				UiHelper.Decode(new byte[]{63}, 28);
			this.expandButton.UseVisualStyleBackColor = true;
			this.expandButton.Visible = false;
			this.expandButton.Paint += new System.Windows.Forms.PaintEventHandler(this.ExpandButtonPaint);
			this.expandButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ExpandButtonMouseDown);
			// 
			// replaceTextBox
			// 
			this.replaceTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.replaceTextBox.Location = new System.Drawing.Point(152, 41);
			this.replaceTextBox.Name = "replaceTextBox";
			this.replaceTextBox.Size = new System.Drawing.Size(183, 20);
			this.replaceTextBox.TabIndex = 2;
			this.replaceTextBox.Click += new System.EventHandler(this.ReplaceTextClick);
			this.replaceTextBox.TextChanged += new System.EventHandler(this.RefreshSearchState);
			this.replaceTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ReplaceTextKeyDown);
			this.replaceTextBox.Leave += new System.EventHandler(this.ReplaceTextLeave);
			// 
			// replaceHistoryButton
			// 
			this.replaceHistoryButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.replaceHistoryButton.BackColor = System.Drawing.SystemColors.Window;
			this.replaceHistoryButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.WindowFrame;
			this.replaceHistoryButton.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Window;
			this.replaceHistoryButton.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this.replaceHistoryButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.replaceHistoryButton.Location = new System.Drawing.Point(334, 41);
			this.replaceHistoryButton.Name = "replaceHistoryButton";
			this.replaceHistoryButton.Size = new System.Drawing.Size(16, 20);
			this.replaceHistoryButton.TabIndex = 3;
			this.replaceHistoryButton.Text = 
					UiHelper.Decode(new byte[]{157, 211}, 86);
			this.replaceHistoryButton.UseMnemonic = false;
			this.replaceHistoryButton.UseVisualStyleBackColor = false;
			this.replaceHistoryButton.Click += new System.EventHandler(this.ReplaceHistoryClick);
			this.replaceHistoryButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			this.replaceHistoryButton.Resize += new System.EventHandler(this.ReplaceHistoryButtonResize);
			// 
			// findTextBox
			// 
			this.findTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.findTextBox.Location = new System.Drawing.Point(152, 15);
			this.findTextBox.Name = "findTextBox";
			this.findTextBox.Size = new System.Drawing.Size(183, 20);
			this.findTextBox.TabIndex = 0;
			this.findTextBox.Click += new System.EventHandler(this.FindTextClick);
			this.findTextBox.TextChanged += new System.EventHandler(this.RefreshSearchState);
			this.findTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FindTextKeyDown);
			this.findTextBox.Leave += new System.EventHandler(this.FindTextLeave);
			// 
			// findHistoryButton
			// 
			this.findHistoryButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.findHistoryButton.BackColor = System.Drawing.SystemColors.Window;
			this.findHistoryButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.WindowFrame;
			this.findHistoryButton.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Window;
			this.findHistoryButton.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this.findHistoryButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.findHistoryButton.Location = new System.Drawing.Point(334, 15);
			this.findHistoryButton.Name = "findHistoryButton";
			this.findHistoryButton.Size = new System.Drawing.Size(16, 20);
			this.findHistoryButton.TabIndex = 1;
			this.findHistoryButton.Text = 
					UiHelper.Decode(new byte[]{182, 248}, 125);
			this.findHistoryButton.UseMnemonic = false;
			this.findHistoryButton.UseVisualStyleBackColor = false;
			this.findHistoryButton.Click += new System.EventHandler(this.FindHistoryClick);
			this.findHistoryButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			this.findHistoryButton.Resize += new System.EventHandler(this.FindHistoryButtonResize);
			// 
			// valueInputGroup
			// 
			this.valueInputGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.valueInputGroup.Controls.Add(this.firstValueCheckBox);
			this.valueInputGroup.Controls.Add(this.firstValueTextBox);
			this.valueInputGroup.Controls.Add(this.thirdValueTextBox);
			this.valueInputGroup.Controls.Add(this.secondValueTextBox);
			this.valueInputGroup.Controls.Add(this.secondValueCheckBox);
			this.valueInputGroup.Controls.Add(this.thirdValueCheckBox);
			this.valueInputGroup.Location = new System.Drawing.Point(14, 7);
			this.valueInputGroup.Name = "valueInputGroup";
			this.valueInputGroup.Size = new System.Drawing.Size(367, 96);
			this.valueInputGroup.TabIndex = 3;
			this.valueInputGroup.TabStop = false;
			this.valueInputGroup.Text = 
					UiHelper.Decode(new byte[]{3, 38, 38, 43, 54, 43, 45, 44, 35, 46, 46, 59, 98, 33, 45, 44, 38, 43, 54, 43, 45, 44, 49}, 66);
			// 
			// buttonPanel
			// 
			this.buttonPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.buttonPanel.Controls.Add(this.findAllButton);
			this.buttonPanel.Controls.Add(this.replaceAllButton);
			this.buttonPanel.Controls.Add(this.replaceButton);
			this.buttonPanel.Controls.Add(this.findNextButton);
			this.buttonPanel.Controls.Add(this.searchAllFiles);
			this.buttonPanel.Location = new System.Drawing.Point(14, 365);
			this.buttonPanel.Name = "buttonPanel";
			this.buttonPanel.Size = new System.Drawing.Size(367, 58);
			this.buttonPanel.TabIndex = 1;
			// 
			// findAllButton
			// 
			this.findAllButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.findAllButton.Location = new System.Drawing.Point(152, 32);
			this.findAllButton.Name = "findAllButton";
			this.findAllButton.Size = new System.Drawing.Size(92, 23);
			this.findAllButton.TabIndex = 3;
			this.findAllButton.Text = 
					UiHelper.Decode(new byte[]{208, 255, 248, 242, 182, 215, 250, 250}, 150);
			this.findAllButton.UseVisualStyleBackColor = true;
			this.findAllButton.Click += new System.EventHandler(this.FindAllClick);
			this.findAllButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			// 
			// FindReplaceForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(394, 429);
			this.Controls.Add(this.valueInputGroup);
			this.Controls.Add(this.findReplaceGroup);
			this.Controls.Add(this.matchGroup);
			this.Controls.Add(this.scopeGroup);
			this.Controls.Add(this.buttonPanel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FindReplaceForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = 
					UiHelper.Decode(new byte[]{176, 159, 152, 146, 214, 151, 152, 146, 214, 164, 147, 134, 154, 151, 149, 147}, 246);
			this.Activated += new System.EventHandler(this.FormActivated);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HandleFormClosing);
			this.VisibleChanged += new System.EventHandler(this.HandleVisibleChanged);
			this.Click += new System.EventHandler(this.HideSuggestions);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormKeyDown);
			this.scopeGroup.ResumeLayout(false);
			this.scopeGroup.PerformLayout();
			this.matchGroup.ResumeLayout(false);
			this.matchGroup.PerformLayout();
			this.findReplaceGroup.ResumeLayout(false);
			this.findReplaceGroup.PerformLayout();
			this.valueInputGroup.ResumeLayout(false);
			this.valueInputGroup.PerformLayout();
			this.buttonPanel.ResumeLayout(false);
			this.buttonPanel.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.CheckBox thirdValueCheckBox;
		private System.Windows.Forms.CheckBox secondValueCheckBox;
		private System.Windows.Forms.TextBox secondValueTextBox;
		private System.Windows.Forms.Label findLabel;
		private System.Windows.Forms.Button findNextButton;
		private System.Windows.Forms.TextBox firstValueTextBox;
		private System.Windows.Forms.CheckBox firstValueCheckBox;
		private System.Windows.Forms.TextBox thirdValueTextBox;
		private System.Windows.Forms.CheckBox selectedCellsCheckBox;
		private System.Windows.Forms.CheckBox scopeOption1CheckBox;
		private System.Windows.Forms.CheckBox scopeOption2CheckBox;
		private System.Windows.Forms.CheckBox scopeOption3CheckBox;
		private System.Windows.Forms.CheckBox skipReadOnlyCheckBox;
		private System.Windows.Forms.CheckBox useWildcardsCheckBox;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.Label replaceLabel;
		private System.Windows.Forms.GroupBox scopeGroup;
		private System.Windows.Forms.Button replaceButton;
		private System.Windows.Forms.Button replaceAllButton;
		private System.Windows.Forms.CheckBox matchOption1CheckBox;
		private System.Windows.Forms.CheckBox matchOption2CheckBox;
		private System.Windows.Forms.CheckBox matchOption3CheckBox;
		private System.Windows.Forms.CheckBox valueCheckBox;
		private System.Windows.Forms.GroupBox matchGroup;
		private System.Windows.Forms.GroupBox findReplaceGroup;
		private System.Windows.Forms.GroupBox valueInputGroup;
		private System.Windows.Forms.TextBox findTextBox;
		private System.Windows.Forms.Button findHistoryButton;
		private System.Windows.Forms.TextBox replaceTextBox;
		private System.Windows.Forms.Button replaceHistoryButton;
		private ActionButton expandButton;
		private System.Windows.Forms.Panel buttonPanel;
		private System.Windows.Forms.CheckBox numberResultCheckBox;
		private System.Windows.Forms.CheckBox textResultCheckBox;
		private System.Windows.Forms.Button findAllButton;
		private System.Windows.Forms.CheckBox searchAllFiles;
	}
}
