/*
 * Implements a modeless Windows Forms panel that collects lookup settings for the find and replace
 * windows and turns them into a ControlFrame. Those windows call UpdateVisibility, which places
 * the panel with UpdatePosition, refills the file combo with RefreshFileList, and then shows or
 * hides it. The file combo lists other open tabs, and fileNames keeps the full document texts at
 * the same indexes. Edits to the find text, the element or attribute name, or the file selection
 * call back into the owner forms through RefreshOwnerForms. LoadSettings and BuildSettings copy
 * values between the controls and a ControlFrame.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace XmlEditor
{
	/// <summary>
	/// The form is never closed by the user; OnFormClosing hides it instead, so one instance is
	/// reused across shows.
	/// </summary>
	public class SearchDialog : Form
	{
		private MainForm mainForm;
		private FindReplaceForm findReplaceForm;
		private SearchForm searchForm;
		/// <summary>
		/// Each entry matches cmbFiles.Items at the same index, so a combo index can be used
		/// directly to read the full name.
		/// </summary>
		private List<string> fileNames = null;
		/// <summary>
		/// Stays true until the first UpdatePosition call that gets a non-null owner form, so
		/// automatic placement happens only once.
		/// </summary>
		private bool firstPlacement;

		public SearchDialog(MainForm owner)
		{
			this.mainForm = owner;
            this.findReplaceForm = null;
            this.searchForm = null;
			firstPlacement = true;

			this.InitializeComponent();

			// The designer size is the minimum, and the maximum allows double the width at the
			// same height, so the form can only be widened.
			this.MinimumSize = new Size(this.Width, this.Height);
			this.MaximumSize = new Size(2 * this.Width, this.Height);

			this.Icon = UiHelper.GetAppIcon();

            Hide();

		    // Designer defaults leave these boxes unchecked, which raises no CheckedChanged, so
		    // the handlers are called by hand to disable the condition text boxes.
		    OnCondition1CheckedChanged(null, null);
			OnCondition2CheckedChanged(null, null);
			OnCondition3CheckedChanged(null, null);
			InitFileList();
			UpdateComparisonLines();
		}

		/// <summary>
		/// Example of the on-screen check: with a working-area width of 1920 and Width 360, any
		/// Left of 1560 or more becomes Min(mainForm.Left + 10, 1560).
		/// </summary>
		public void UpdatePosition(FindReplaceForm replaceForm, SearchForm findForm)
		{
			// on first use the window is placed beside the find/replace window
			if(replaceForm != null && firstPlacement)
			{
				// NOTE: FindReplaceForm is based on Form class so Left and Top
				// properties are absolute and not related to its parent window
				Left = replaceForm.Right + 10;
				Top = replaceForm.Top + 10;
				firstPlacement = false;
			}

			// otherwise beside the search window
			else if(findForm != null && firstPlacement)
			{
				Left = findForm.Right + 10;
				Top = findForm.Top + 10;
				firstPlacement = false;
			}

			// keep the window on screen, near the main window
			if (Left >= AppContext.WorkingArea.Width - Width)
				Left = Math.Min(mainForm.Left + 10, AppContext.WorkingArea.Width - Width);

			// The forms are stored even when no placement was done, because UpdateVisibility and
			// OnFormClosing later read these fields to choose the owner and restore focus.
			this.findReplaceForm = replaceForm;
			this.searchForm = findForm;
		}

		public XmlGridEditor ActiveEditor
		{
			get { return mainForm.GetActiveTab(); }
		}

		public void SelectFindText()
		{
			txtFind.SelectAll();
			txtFind.Focus();
		}

		public string GetFindText()
		{
			return txtFind.Text;
		}

		// enables/disables text boxes
		private void OnCondition1CheckedChanged(object sender, EventArgs e)
		{
			txtCondition1.Enabled = chkCondition1.Checked;
		}

		private void OnCondition2CheckedChanged(object sender, EventArgs e)
		{
			txtCondition2.Enabled = chkCondition2.Checked;
		}

		private void OnCondition3CheckedChanged(object sender, EventArgs e)
		{
			txtCondition3.Enabled = chkCondition3.Checked;
		}

		// check/uncheck search only cell text
		private void OnSelectedCellsCheckedChanged(object sender, EventArgs e)
		{
			if(chkSelectedCells.Checked)
				chkSkipReadOnly.Checked = true;
		}

		// you must check 'skip uneditable cells' when check
		// 'search only cell text'
		private void OnSkipReadOnlyCheckedChanged(object sender, EventArgs e)
		{
			if(!chkSkipReadOnly.Checked)
				chkSelectedCells.Checked = false;
		}

		/// <summary>
		/// Rebuilds fileNames and the combo from every tab except the selected one, and returns the
		/// index whose DocumentText equals selectedFile, or -1. Example: tabs A (selected), B and C
		/// with selectedFile equal to C's text give B index 0 and C index 1, so the result is 1. If
		/// two tabs have the same text, the later one wins.
		/// </summary>
		private int FillFileList(
									TabControl tabs,
									string selectedFile
								)
		{
			fileNames = new List<string>();

			cmbFiles.Items.Clear();

			XmlGridEditor editor;

			int selectedIndex = -1;

			if (tabs != null)
			{
				foreach (TabPage page in tabs.TabPages)
				{
					if (page != tabs.SelectedTab)
					{
						editor = mainForm.GetTabForPage(page);

						// Tabs with no editor or no loaded root node are left out, so combo
						// indexes count only the listed editors.
						if (editor != null && editor.RootNode != null)
						{
							if (selectedFile == editor.DocumentText)
							{
								selectedIndex = fileNames.Count;
							}

							fileNames.Add(editor.DocumentText); // store file name
							cmbFiles.Items.Add(
								new HistoryItem(
									UiHelper.GetFileName(editor.DocumentText)  // add title
								)
							);
						}
					}
				}
			}

            return selectedIndex;
        }

		// initializes file list combobox
		private void InitFileList()
		{
			TabControl tabs = null;

			if (mainForm != null)
				tabs = mainForm.ActiveTabControl;

            // "*" is passed so that normally nothing matches; the caller then selects the first
            // entry itself.
            FillFileList(tabs, "*"); // add all

			if (cmbFiles.Items.Count > 0) // if there is at least one file
			{
				cmbFiles.SelectedIndex = 0; // select first one
			}
		}

		public void RefreshFileList()
		{
            TabControl tabs = null;

			int index = cmbFiles.SelectedIndex;
            string fileName;

            // The previous name is read before FillFileList replaces fileNames, because the old
            // index is meaningless afterwards.
            if (index >= 0)
                fileName = fileNames[index];
			else
				fileName = "";
		
			if (mainForm != null)
				tabs = mainForm.ActiveTabControl;

            index = FillFileList(tabs, fileName); // refill, keeping the previous file

			// If the previous file is no longer listed, selection falls back to the first entry,
			// or stays at -1 when the list is empty.
			if (index >= 0)
                cmbFiles.SelectedIndex = index; // reselect previous file
			else if (cmbFiles.Items.Count > 0)
                cmbFiles.SelectedIndex = 0;

			// make sure the find text contains a % character
			if (!txtFind.Text.Contains('%'))
				txtFind.Text += "%";
		}

		// called when find window is closed but it is not destroyed
		public void OnFormClosing(object sender, FormClosingEventArgs e)
		{
            // Only user closes and unspecified closes are cancelled and turned into a hide; any
            // other close reason lets the form close.
            if (e.CloseReason == CloseReason.UserClosing ||
				e.CloseReason == CloseReason.None)
			{
                Hide();

                if (mainForm != null)
                    BeginInvoke((Action)
                            delegate
                            {
                                // Runs after the closing message has been handled, so focus
                                // returns to the replace window when there is one, otherwise to
                                // the search window.
                                if (findReplaceForm != null)
				                {
					                findReplaceForm.Focus();
					                findReplaceForm.BringToFront();
				                }
				                else if (searchForm != null)
				                {
					                searchForm.Focus();
					                searchForm.BringToFront();
				                }
                            }
                        );

                e.Cancel = true;
			}
		}

        /// <summary>
        /// Setting SelectedIndex at the end raises OnFileSelectedIndexChanged, which updates the
        /// tooltip and refreshes the owner forms.
        /// </summary>
        internal void LoadSettings(ControlFrame settings)
		{
            // refresh file combo box otherwise value can't be find in fileNames
            // that causes select first file from combo box
            RefreshFileList();

			txtFind.Text = settings.FindText;
			chkSelectedCells.Checked = settings.InSelection;
			chkOption1.Checked = settings.MatchCase;
			chkOption2.Checked = settings.WholeWord;
			chkOption3.Checked = settings.MatchStart;
			chkSkipReadOnly.Checked = settings.SkipReadOnly;
			chkWildcards.Checked = settings.UseRegex;
			chkCompareOption2.Checked = settings.SearchAttributes;
            chkCompareOption1.Checked = settings.SearchNames;
            chkCompareOption3.Checked = settings.SearchComments;
            chkCompareOption4.Checked = settings.SearchValues;

			txtCondition1.Text = settings.Condition1;
			txtCondition2.Text = settings.Condition2;
			txtCondition3.Text = settings.Condition3;

			// A condition is counted as active exactly when its saved text is non-empty; its
			// handler then enables the matching text box.
			chkCondition1.Checked = settings.Condition1.Length > 0;
			chkCondition2.Checked = settings.Condition2.Length > 0;
			chkCondition3.Checked = settings.Condition3.Length > 0;

			txtElementName.Text = settings.ElementName;
            txtAttributeName.Text = settings.AttributeName;

			String sNameLower = settings.FileName.ToLower();

            // The file name is matched without regard to case against the refilled list. With no
            // match the selection becomes -1, and the tooltip then asks for a file name.
            int index = fileNames.FindIndex(x => x.ToLower().Equals(sNameLower));

            if (index >= 0)
                cmbFiles.SelectedIndex = index;
			else // item not found
                cmbFiles.SelectedIndex = -1;
		}

		/// <summary>
		/// Builds a lookup-only frame: replace text, regex replace and the replace flag are always
		/// cleared.
		/// </summary>
		public ControlFrame BuildSettings()
		{
			ControlFrame sParams = new ControlFrame();

			sParams.InSelection = chkSelectedCells.Checked;
			sParams.MatchCase = chkOption1.Checked;
			sParams.WholeWord = chkOption2.Checked;
			sParams.MatchStart = chkOption3.Checked;
			sParams.SkipReadOnly = chkSkipReadOnly.Checked;
			sParams.UseRegex = chkWildcards.Checked;
			sParams.RegexReplace = false;
			sParams.SearchAttributes = chkCompareOption2.Checked;
            sParams.SearchNames = chkCompareOption1.Checked;
            sParams.SearchComments = chkCompareOption3.Checked;
            sParams.SearchValues = chkCompareOption4.Checked;

			// An unchecked condition is sent as an empty string even if its text box still holds
			// text.
			if (chkCondition1.Checked)
				sParams.Condition1 = txtCondition1.Text;
			else
				sParams.Condition1 = "";

			if (chkCondition2.Checked)
				sParams.Condition2 = txtCondition2.Text;
			else
				sParams.Condition2 = "";

			if (chkCondition3.Checked)
				sParams.Condition3 = txtCondition3.Text;
			else
				sParams.Condition3 = "";

			sParams.FindText = txtFind.Text;

			// When wildcards are on, the user's wildcard text is converted into a pattern before
			// it is stored as FindText.
			if (sParams.UseRegex)
				sParams.FindText = UiHelper.WildcardToPattern(sParams.FindText);

			sParams.ReplaceText = "";

			sParams.IsReplace = false;

			// File, element and attribute names are set only when a file is selected; otherwise
			// they keep the values of a new ControlFrame.
			if (cmbFiles.SelectedIndex >= 0)
			{
				sParams.FileName = fileNames[cmbFiles.SelectedIndex];

				sParams.ElementName = txtElementName.Text;

				sParams.AttributeName = txtAttributeName.Text;
			}

			return sParams;
		}

		public bool CanReplace()
		{
			return true;
		}

		private void OnFileSelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbFiles.SelectedIndex >= 0)
            {
                // The combo shows only the file title, so the full stored name is put in the
                // tooltip.
                statusToolTip.SetToolTip(cmbFiles, fileNames[cmbFiles.SelectedIndex]);
            }
			else
			{
				statusToolTip.SetToolTip(cmbFiles, "A file name must be specified");
			}

			RefreshOwnerForms();
		}

		// refresh search and replacement controls
		private void RefreshOwnerForms()
		{
            // Either owner may be null, and each form that exists is told to re-evaluate its
            // search state.
            if (findReplaceForm != null)
                findReplaceForm.RefreshSearchState(null, null);

            if (searchForm != null)
                searchForm.RefreshSearchState(null, null);
		}

		// if there is no search attribute or element name, show xml comparison
		// labels
		private void UpdateComparisonLines()
		{
			// Whitespace-only names count as empty. The four red one-pixel labels frame the
			// element and attribute boxes and are shown only while both are blank.
			if (txtElementName.Text.Trim().Length == 0 &&
					txtAttributeName.Text.Trim().Length == 0)
			{
				lineTop.Show();
				lineBottom.Show();

				lineLeft.Show();
				lineRight.Show();
			}
			else
			{
				lineTop.Hide();
				lineBottom.Hide();

				lineLeft.Hide();
				lineRight.Hide();
			}
		}

		// element name has changed
		private void OnElementNameChanged(object sender, EventArgs e)
		{
			RefreshOwnerForms();
			UpdateComparisonLines();
		}

		// attribute name has changed
		private void OnAttributeNameChanged(object sender, EventArgs e)
		{
			RefreshOwnerForms();
			UpdateComparisonLines();
		}

		// refresh the owner forms after find string was modified
		private void OnFindTextChanged(object sender, EventArgs e)
		{
			RefreshOwnerForms();
		}

	    public void ShowResult(string text, bool found)
	    {
            txtResult.Text = text;

            if (found)
            {
				txtResult.BackColor = SystemColors.Control;
				statusToolTip.SetToolTip(txtResult, text);
			}
			else
			{
				// A light red background marks a lookup that found nothing.
				txtResult.BackColor = Color.FromArgb(0xFF, 0xF0, 0xF0);
				statusToolTip.SetToolTip(txtResult, "Nothing found!");
			}
	    }

		/// <summary>
		/// The dialog is shown only when show is true, fileName (the owner's replace text) holds
		/// the "%" of a lookup, and at least one owner form is visible. In every other case it is
		/// hidden. The owner is the replace form when there is one, otherwise the search form, and
		/// focus goes back to that owner after Show().
		/// </summary>
		public void UpdateVisibility(
									string fileName,
									bool show,
									FindReplaceForm replaceForm,
									SearchForm findForm
								)
		{
            // when user clicked X close button the window was destroyed,
            // so Hide() is called in OnFormClosing() instead and if the
            // window is not visible all visibility checks must fail
            bool ownerVisible = (replaceForm != null ? replaceForm.Visible : false) ||
							(findForm != null ? findForm.Visible : false);

			// UpdatePosition runs before the owner is chosen because it stores replaceForm and
			// findForm in the fields that the branch below reads.
			if (show)
			{
				if (UiHelper.HasReplacePattern(fileName))
				{
                    UpdatePosition(replaceForm, findForm);

                    RefreshFileList(); // select file in combo if already open 

					if (ownerVisible)
					{
						// When ownerVisible is true and there is no replace form, findForm must be
						// non-null and visible, so searchForm can be used here.
						if (this.findReplaceForm != null)
						{
							Owner = this.findReplaceForm;
							Show();
							this.findReplaceForm.Focus();
						}
						else
						{
							Owner = this.searchForm;
							Show();
							this.searchForm.Focus();
						}
					}
					else
					{
						Hide();
					}
				}
				else
				{
					Hide();
				}
			}
			else
			{
				Hide();
			}
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Holds the two tooltips, which are released by Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.chkCondition3 = new System.Windows.Forms.CheckBox();
			this.chkCondition2 = new System.Windows.Forms.CheckBox();
			this.txtCondition2 = new System.Windows.Forms.TextBox();
			this.lblFindText = new System.Windows.Forms.Label();
			this.txtCondition1 = new System.Windows.Forms.TextBox();
			this.chkCondition1 = new System.Windows.Forms.CheckBox();
			this.txtCondition3 = new System.Windows.Forms.TextBox();
			this.txtFind = new System.Windows.Forms.TextBox();
			this.chkSelectedCells = new System.Windows.Forms.CheckBox();
			this.chkOption1 = new System.Windows.Forms.CheckBox();
			this.chkOption2 = new System.Windows.Forms.CheckBox();
			this.chkOption3 = new System.Windows.Forms.CheckBox();
			this.chkSkipReadOnly = new System.Windows.Forms.CheckBox();
			this.chkWildcards = new System.Windows.Forms.CheckBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.lblElementName = new System.Windows.Forms.Label();
			this.lblAttributeName = new System.Windows.Forms.Label();
			this.txtElementName = new System.Windows.Forms.TextBox();
			this.txtAttributeName = new System.Windows.Forms.TextBox();
			this.grpSearchOptions = new System.Windows.Forms.GroupBox();
			this.chkCompareOption1 = new System.Windows.Forms.CheckBox();
			this.chkCompareOption2 = new System.Windows.Forms.CheckBox();
			this.chkCompareOption3 = new System.Windows.Forms.CheckBox();
			this.chkCompareOption4 = new System.Windows.Forms.CheckBox();
			this.grpCompareOptions = new System.Windows.Forms.GroupBox();
			this.grpSearchTarget = new System.Windows.Forms.GroupBox();
			this.lineRight = new System.Windows.Forms.Label();
			this.lineLeft = new System.Windows.Forms.Label();
			this.lineBottom = new System.Windows.Forms.Label();
			this.lineTop = new System.Windows.Forms.Label();
			this.cmbFiles = new System.Windows.Forms.ComboBox();
			this.lblFile = new System.Windows.Forms.Label();
			this.grpConditions = new System.Windows.Forms.GroupBox();
			this.statusToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.grpResult = new System.Windows.Forms.GroupBox();
			this.txtResult = new System.Windows.Forms.TextBox();
			this.grpSearchOptions.SuspendLayout();
			this.grpCompareOptions.SuspendLayout();
			this.grpSearchTarget.SuspendLayout();
			this.grpConditions.SuspendLayout();
			this.grpResult.SuspendLayout();
			this.SuspendLayout();
			// 
			// chkCondition3
			// 
			this.chkCondition3.AutoSize = true;
			this.chkCondition3.Location = new System.Drawing.Point(17, 71);
			this.chkCondition3.Name = "chkCondition3";
			this.chkCondition3.Size = new System.Drawing.Size(130, 17);
			this.chkCondition3.TabIndex = 5;
			this.chkCondition3.Text = UiHelper.Decode(new byte[] { 138, 187, 168, 191, 180, 174, 250, 187, 174, 174, 168, 179, 184, 175, 174, 191, 250, 180, 187, 183, 191, 224 }, 218);
			this.chkCondition3.UseVisualStyleBackColor = true;
			this.chkCondition3.CheckedChanged += new System.EventHandler(this.OnCondition3CheckedChanged);
			// 
			// chkCondition2
			// 
			this.chkCondition2.AutoSize = true;
			this.chkCondition2.Location = new System.Drawing.Point(18, 45);
			this.chkCondition2.Name = "chkCondition2";
			this.chkCondition2.Size = new System.Drawing.Size(129, 17);
			this.chkCondition2.TabIndex = 4;
			this.chkCondition2.Text = UiHelper.Decode(new byte[] { 178, 131, 144, 135, 140, 150, 194, 135, 142, 135, 143, 135, 140, 150, 194, 140, 131, 143, 135, 216 }, 226);
			this.chkCondition2.UseVisualStyleBackColor = true;
			this.chkCondition2.CheckedChanged += new System.EventHandler(this.OnCondition2CheckedChanged);
			// 
			// txtCondition2
			// 
			this.txtCondition2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.txtCondition2.Location = new System.Drawing.Point(152, 42);
			this.txtCondition2.Name = "txtCondition2";
			this.txtCondition2.Size = new System.Drawing.Size(157, 20);
			this.txtCondition2.TabIndex = 1;
			// 
			// lblFindText
			// 
			this.lblFindText.AutoSize = true;
			this.lblFindText.Location = new System.Drawing.Point(16, 43);
			this.lblFindText.Name = "lblFindText";
			this.lblFindText.Size = new System.Drawing.Size(56, 13);
			this.lblFindText.TabIndex = 5;
			this.lblFindText.Text = UiHelper.Decode(new byte[] { 33, 14, 9, 3, 71, 16, 15, 6, 19, 93 }, 103);
			// 
			// txtCondition1
			// 
			this.txtCondition1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.txtCondition1.Location = new System.Drawing.Point(152, 16);
			this.txtCondition1.Name = "txtCondition1";
			this.txtCondition1.Size = new System.Drawing.Size(157, 20);
			this.txtCondition1.TabIndex = 0;
			// 
			// chkCondition1
			// 
			this.chkCondition1.AutoSize = true;
			this.chkCondition1.Location = new System.Drawing.Point(18, 19);
			this.chkCondition1.Name = "chkCondition1";
			this.chkCondition1.Size = new System.Drawing.Size(133, 17);
			this.chkCondition1.TabIndex = 3;
			this.chkCondition1.Text = UiHelper.Decode(new byte[] { 211, 230, 245, 250, 240, 242, 186, 180, 241, 248, 241, 249, 241, 250, 224, 180, 250, 245, 249, 241, 174 }, 148);
			this.chkCondition1.UseVisualStyleBackColor = true;
			this.chkCondition1.CheckedChanged += new System.EventHandler(this.OnCondition1CheckedChanged);
			// 
			// txtCondition3
			// 
			this.txtCondition3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.txtCondition3.Location = new System.Drawing.Point(152, 68);
			this.txtCondition3.Name = "txtCondition3";
			this.txtCondition3.Size = new System.Drawing.Size(157, 20);
			this.txtCondition3.TabIndex = 2;
			// 
			// txtFind
			// 
			this.txtFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.txtFind.Location = new System.Drawing.Point(152, 40);
			this.txtFind.Name = "txtFind";
			this.txtFind.Size = new System.Drawing.Size(157, 20);
			this.txtFind.TabIndex = 1;
			this.txtFind.TextChanged += new System.EventHandler(this.OnFindTextChanged);
			// 
			// chkSelectedCells
			// 
			this.chkSelectedCells.AutoSize = true;
			this.chkSelectedCells.Location = new System.Drawing.Point(19, 24);
			this.chkSelectedCells.Name = "chkSelectedCells";
			this.chkSelectedCells.Size = new System.Drawing.Size(70, 17);
			this.chkSelectedCells.TabIndex = 0;
			this.chkSelectedCells.Text = UiHelper.Decode(new byte[] { 102, 80, 89, 80, 86, 65, 92, 90, 91 }, 53);
			this.toolTip.SetToolTip(this.chkSelectedCells, "Search only selected cells");
			this.chkSelectedCells.UseVisualStyleBackColor = true;
			this.chkSelectedCells.CheckedChanged += new System.EventHandler(this.OnSelectedCellsCheckedChanged);
			// 
			// chkOption1
			// 
			this.chkOption1.AutoSize = true;
			this.chkOption1.Location = new System.Drawing.Point(19, 47);
			this.chkOption1.Name = "chkOption1";
			this.chkOption1.Size = new System.Drawing.Size(82, 17);
			this.chkOption1.TabIndex = 2;
			this.chkOption1.Text = UiHelper.Decode(new byte[] { 132, 168, 189, 170, 161, 233, 170, 168, 186, 172 }, 201);
			this.chkOption1.UseVisualStyleBackColor = true;
			// 
			// chkOption2
			// 
			this.chkOption2.AutoSize = true;
			this.chkOption2.Location = new System.Drawing.Point(19, 70);
			this.chkOption2.Name = "chkOption2";
			this.chkOption2.Size = new System.Drawing.Size(70, 17);
			this.chkOption2.TabIndex = 4;
			this.chkOption2.Text = UiHelper.Decode(new byte[] { 183, 144, 133, 150, 144, 196, 147, 141, 144, 140 }, 228);
			this.chkOption2.UseVisualStyleBackColor = true;
			// 
			// chkOption3
			// 
			this.chkOption3.AutoSize = true;
			this.chkOption3.Checked = true;
			this.chkOption3.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkOption3.Location = new System.Drawing.Point(152, 70);
			this.chkOption3.Name = "chkOption3";
			this.chkOption3.Size = new System.Drawing.Size(72, 17);
			this.chkOption3.TabIndex = 5;
			this.chkOption3.Text = UiHelper.Decode(new byte[] { 62, 21, 15, 18, 9, 30, 91, 24, 30, 23, 23 }, 123);
			this.chkOption3.UseVisualStyleBackColor = true;
			// 
			// chkSkipReadOnly
			// 
			this.chkSkipReadOnly.AutoSize = true;
			this.chkSkipReadOnly.Location = new System.Drawing.Point(152, 24);
			this.chkSkipReadOnly.Name = "chkSkipReadOnly";
			this.chkSkipReadOnly.Size = new System.Drawing.Size(108, 17);
			this.chkSkipReadOnly.TabIndex = 1;
			this.chkSkipReadOnly.Text = UiHelper.Decode(new byte[] { 34, 26, 24, 1, 81, 31, 30, 31, 92, 20, 21, 24, 5, 16, 19, 29, 20 }, 113);
			this.toolTip.SetToolTip(this.chkSkipReadOnly, "Skip cells which can\'t be edit");
			this.chkSkipReadOnly.UseVisualStyleBackColor = true;
			this.chkSkipReadOnly.CheckedChanged += new System.EventHandler(this.OnSkipReadOnlyCheckedChanged);
			// 
			// chkWildcards
			// 
			this.chkWildcards.AutoSize = true;
			this.chkWildcards.Enabled = false;
			this.chkWildcards.Location = new System.Drawing.Point(152, 47);
			this.chkWildcards.Name = "chkWildcards";
			this.chkWildcards.Size = new System.Drawing.Size(92, 17);
			this.chkWildcards.TabIndex = 3;
			this.chkWildcards.Text = UiHelper.Decode(new byte[] { 55, 17, 7, 66, 21, 11, 14, 6, 1, 3, 16, 6, 17 }, 98);
			this.toolTip.SetToolTip(this.chkWildcards, "Use * for a group of characters, ? for any one character, # for a group of digits" +
		" and @ for any group of spaces.\r\nUse \\t for tabulator, \\n for a line feed, \\r f" +
		"or a carriage return.");
			this.chkWildcards.UseVisualStyleBackColor = true;
			// 
			// toolTip
			// 
			this.toolTip.ShowAlways = true;
			// 
			// lblElementName
			// 
			this.lblElementName.AutoSize = true;
			this.lblElementName.Location = new System.Drawing.Point(16, 69);
			this.lblElementName.Name = "lblElementName";
			this.lblElementName.Size = new System.Drawing.Size(118, 13);
			this.lblElementName.TabIndex = 6;
			this.lblElementName.Text = UiHelper.Decode(new byte[] { 70, 100, 117, 33, 115, 100, 114, 116, 109, 117, 33, 103, 115, 110, 108, 33, 100, 109, 100, 108, 100, 111, 117, 59 }, 1);
			this.toolTip.SetToolTip(this.lblElementName, "When a searched value is found then a new value is taken\r\nfrom an element whose " +
		"name you define here.");
			// 
			// lblAttributeName
			// 
			this.lblAttributeName.AutoSize = true;
			this.lblAttributeName.Location = new System.Drawing.Point(16, 94);
			this.lblAttributeName.Name = "lblAttributeName";
			this.lblAttributeName.Size = new System.Drawing.Size(119, 13);
			this.lblAttributeName.TabIndex = 7;
			this.lblAttributeName.Text = UiHelper.Decode(new byte[] { 206, 236, 253, 169, 251, 236, 250, 252, 229, 253, 169, 239, 251, 230, 228, 169, 232, 253, 253, 251, 224, 235, 252, 253, 236, 179 }, 137);
			this.toolTip.SetToolTip(this.lblAttributeName, "When a searched value is found then a new value is taken\r\nfrom an attribute whose" +
		" name you define here.");
			// 
			// txtElementName
			// 
			this.txtElementName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.txtElementName.Location = new System.Drawing.Point(152, 66);
			this.txtElementName.Name = "txtElementName";
			this.txtElementName.Size = new System.Drawing.Size(157, 20);
			this.txtElementName.TabIndex = 2;
			this.toolTip.SetToolTip(this.txtElementName, "When a searched value is found then a new value is taken\r\nfrom an element whose " +
		"name you define here.");
			this.txtElementName.TextChanged += new System.EventHandler(this.OnElementNameChanged);
			// 
			// txtAttributeName
			// 
			this.txtAttributeName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.txtAttributeName.Location = new System.Drawing.Point(152, 91);
			this.txtAttributeName.Name = "txtAttributeName";
			this.txtAttributeName.Size = new System.Drawing.Size(157, 20);
			this.txtAttributeName.TabIndex = 3;
			this.toolTip.SetToolTip(this.txtAttributeName, "When a searched value is found then a new value is taken\r\nfrom an attribute whose" +
		" name you define here.");
			this.txtAttributeName.TextChanged += new System.EventHandler(this.OnAttributeNameChanged);
			// 
			// grpSearchOptions
			// 
			this.grpSearchOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.grpSearchOptions.Controls.Add(this.chkOption2);
			this.grpSearchOptions.Controls.Add(this.chkWildcards);
			this.grpSearchOptions.Controls.Add(this.chkSkipReadOnly);
			this.grpSearchOptions.Controls.Add(this.chkOption3);
			this.grpSearchOptions.Controls.Add(this.chkOption1);
			this.grpSearchOptions.Controls.Add(this.chkSelectedCells);
			this.grpSearchOptions.Location = new System.Drawing.Point(14, 185);
			this.grpSearchOptions.Name = "grpSearchOptions";
			this.grpSearchOptions.Size = new System.Drawing.Size(327, 101);
			this.grpSearchOptions.TabIndex = 4;
			this.grpSearchOptions.TabStop = false;
			this.grpSearchOptions.Text = UiHelper.Decode(new byte[] { 201, 230, 225, 235, 175, 224, 255, 251, 230, 224, 225, 252 }, 143);
			// 
			// chkCompareOption1
			// 
			this.chkCompareOption1.AutoSize = true;
			this.chkCompareOption1.Checked = true;
			this.chkCompareOption1.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkCompareOption1.Location = new System.Drawing.Point(16, 21);
			this.chkCompareOption1.Name = "chkCompareOption1";
			this.chkCompareOption1.Size = new System.Drawing.Size(93, 17);
			this.chkCompareOption1.TabIndex = 0;
			this.chkCompareOption1.Text = UiHelper.Decode(new byte[] { 28, 53, 60, 52, 60, 55, 45, 121, 55, 56, 52, 60 }, 89);
			this.chkCompareOption1.UseVisualStyleBackColor = true;
			// 
			// chkCompareOption2
			// 
			this.chkCompareOption2.AutoSize = true;
			this.chkCompareOption2.Checked = true;
			this.chkCompareOption2.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkCompareOption2.Location = new System.Drawing.Point(16, 44);
			this.chkCompareOption2.Name = "chkCompareOption2";
			this.chkCompareOption2.Size = new System.Drawing.Size(94, 17);
			this.chkCompareOption2.TabIndex = 2;
			this.chkCompareOption2.Text = UiHelper.Decode(new byte[] { 89, 108, 108, 106, 113, 122, 109, 108, 125, 56, 118, 121, 117, 125 }, 24);
			this.chkCompareOption2.UseVisualStyleBackColor = true;
			// 
			// chkCompareOption3
			// 
			this.chkCompareOption3.AutoSize = true;
			this.chkCompareOption3.Checked = true;
			this.chkCompareOption3.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkCompareOption3.Location = new System.Drawing.Point(152, 21);
			this.chkCompareOption3.Name = "chkCompareOption3";
			this.chkCompareOption3.Size = new System.Drawing.Size(70, 17);
			this.chkCompareOption3.TabIndex = 1;
			this.chkCompareOption3.Text = UiHelper.Decode(new byte[] { 204, 224, 226, 226, 234, 225, 251 }, 143);
			this.chkCompareOption3.UseVisualStyleBackColor = true;
			// 
			// chkCompareOption4
			// 
			this.chkCompareOption4.AutoSize = true;
			this.chkCompareOption4.Checked = true;
			this.chkCompareOption4.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkCompareOption4.Location = new System.Drawing.Point(152, 44);
			this.chkCompareOption4.Name = "chkCompareOption4";
			this.chkCompareOption4.Size = new System.Drawing.Size(53, 17);
			this.chkCompareOption4.TabIndex = 3;
			this.chkCompareOption4.Text = UiHelper.Decode(new byte[] { 119, 64, 77, 84, 68 }, 33);
			this.chkCompareOption4.UseVisualStyleBackColor = true;
			// 
			// grpCompareOptions
			// 
			this.grpCompareOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.grpCompareOptions.Controls.Add(this.chkCompareOption4);
			this.grpCompareOptions.Controls.Add(this.chkCompareOption3);
			this.grpCompareOptions.Controls.Add(this.chkCompareOption2);
			this.grpCompareOptions.Controls.Add(this.chkCompareOption1);
			this.grpCompareOptions.Location = new System.Drawing.Point(14, 108);
			this.grpCompareOptions.Name = "grpCompareOptions";
			this.grpCompareOptions.Size = new System.Drawing.Size(327, 71);
			this.grpCompareOptions.TabIndex = 3;
			this.grpCompareOptions.TabStop = false;
			this.grpCompareOptions.Text = UiHelper.Decode(new byte[] { 54, 1, 23, 17, 8, 16, 68, 7, 5, 10, 68, 6, 1 }, 100);
			// 
			// grpSearchTarget
			// 
			this.grpSearchTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.grpSearchTarget.Controls.Add(this.lineRight);
			this.grpSearchTarget.Controls.Add(this.lineLeft);
			this.grpSearchTarget.Controls.Add(this.lineBottom);
			this.grpSearchTarget.Controls.Add(this.lineTop);
			this.grpSearchTarget.Controls.Add(this.cmbFiles);
			this.grpSearchTarget.Controls.Add(this.lblFile);
			this.grpSearchTarget.Controls.Add(this.txtAttributeName);
			this.grpSearchTarget.Controls.Add(this.txtElementName);
			this.grpSearchTarget.Controls.Add(this.lblAttributeName);
			this.grpSearchTarget.Controls.Add(this.lblElementName);
			this.grpSearchTarget.Controls.Add(this.lblFindText);
			this.grpSearchTarget.Controls.Add(this.txtFind);
			this.grpSearchTarget.Location = new System.Drawing.Point(14, 292);
			this.grpSearchTarget.Name = "grpSearchTarget";
			this.grpSearchTarget.Size = new System.Drawing.Size(327, 120);
			this.grpSearchTarget.TabIndex = 1;
			this.grpSearchTarget.TabStop = false;
			// 
			// lineRight
			// 
			this.lineRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lineRight.BackColor = System.Drawing.Color.Red;
			this.lineRight.Location = new System.Drawing.Point(313, 62);
			this.lineRight.Name = "lineRight";
			this.lineRight.Size = new System.Drawing.Size(1, 53);
			this.lineRight.TabIndex = 11;
			this.lineRight.Text = UiHelper.Decode(new byte[] { 63, 50, 49, 54, 63, 102 }, 83);
			// 
			// lineLeft
			// 
			this.lineLeft.BackColor = System.Drawing.Color.Red;
			this.lineLeft.Location = new System.Drawing.Point(148, 62);
			this.lineLeft.Name = "lineLeft";
			this.lineLeft.Size = new System.Drawing.Size(1, 53);
			this.lineLeft.TabIndex = 10;
			this.lineLeft.Text = UiHelper.Decode(new byte[] { 24, 21, 22, 17, 24, 65 }, 116);
			// 
			// lineBottom
			// 
			this.lineBottom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lineBottom.BackColor = System.Drawing.Color.Red;
			this.lineBottom.Location = new System.Drawing.Point(149, 114);
			this.lineBottom.Name = "lineBottom";
			this.lineBottom.Size = new System.Drawing.Size(164, 1);
			this.lineBottom.TabIndex = 9;
			// 
			// lineTop
			// 
			this.lineTop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.lineTop.BackColor = System.Drawing.Color.Red;
			this.lineTop.Location = new System.Drawing.Point(149, 62);
			this.lineTop.Name = "lineTop";
			this.lineTop.Size = new System.Drawing.Size(164, 1);
			this.lineTop.TabIndex = 8;
			// 
			// cmbFiles
			// 
			this.cmbFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.cmbFiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbFiles.FormattingEnabled = true;
			this.cmbFiles.Location = new System.Drawing.Point(152, 14);
			this.cmbFiles.Name = "cmbFiles";
			this.cmbFiles.Size = new System.Drawing.Size(157, 21);
			this.cmbFiles.TabIndex = 0;
			this.cmbFiles.SelectedIndexChanged += new System.EventHandler(this.OnFileSelectedIndexChanged);
			// 
			// lblFile
			// 
			this.lblFile.AutoSize = true;
			this.lblFile.Location = new System.Drawing.Point(16, 17);
			this.lblFile.Name = "lblFile";
			this.lblFile.Size = new System.Drawing.Size(78, 13);
			this.lblFile.TabIndex = 4;
			this.lblFile.Text = UiHelper.Decode(new byte[] { 4, 50, 54, 37, 52, 63, 119, 35, 63, 50, 119, 49, 62, 59, 50, 109 }, 87);
			// 
			// grpConditions
			// 
			this.grpConditions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.grpConditions.Controls.Add(this.chkCondition1);
			this.grpConditions.Controls.Add(this.txtCondition1);
			this.grpConditions.Controls.Add(this.txtCondition3);
			this.grpConditions.Controls.Add(this.txtCondition2);
			this.grpConditions.Controls.Add(this.chkCondition2);
			this.grpConditions.Controls.Add(this.chkCondition3);
			this.grpConditions.Location = new System.Drawing.Point(14, 7);
			this.grpConditions.Name = "grpConditions";
			this.grpConditions.Size = new System.Drawing.Size(327, 96);
			this.grpConditions.TabIndex = 2;
			this.grpConditions.TabStop = false;
			this.grpConditions.Text = UiHelper.Decode(new byte[] { 199, 226, 226, 239, 242, 239, 233, 232, 231, 234, 234, 255, 166, 229, 233, 232, 226, 239, 242, 239, 233, 232, 245 }, 134);
			// 
			// statusToolTip
			// 
			this.statusToolTip.ShowAlways = true;
			// 
			// grpResult
			// 
			this.grpResult.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.grpResult.Controls.Add(this.txtResult);
			this.grpResult.Location = new System.Drawing.Point(14, 418);
			this.grpResult.Name = "grpResult";
			this.grpResult.Size = new System.Drawing.Size(327, 51);
			this.grpResult.TabIndex = 5;
			this.grpResult.TabStop = false;
			this.grpResult.Text = UiHelper.Decode(new byte[] { 3, 32, 32, 36, 58, 63, 111, 29, 42, 60, 58, 35, 59 }, 79);
			// 
			// txtResult
			// 
			this.txtResult.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtResult.Location = new System.Drawing.Point(16, 19);
			this.txtResult.Name = "txtResult";
			this.txtResult.ReadOnly = true;
			this.txtResult.Size = new System.Drawing.Size(293, 20);
			this.txtResult.TabIndex = 2;
			// 
			// SearchDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(354, 476);
			this.Controls.Add(this.grpResult);
			this.Controls.Add(this.grpConditions);
			this.Controls.Add(this.grpSearchTarget);
			this.Controls.Add(this.grpCompareOptions);
			this.Controls.Add(this.grpSearchOptions);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SearchDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = UiHelper.Decode(new byte[] { 207, 236, 236, 232, 246, 243, 163, 247, 226, 225, 239, 230 }, 131);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.grpSearchOptions.ResumeLayout(false);
			this.grpSearchOptions.PerformLayout();
			this.grpCompareOptions.ResumeLayout(false);
			this.grpCompareOptions.PerformLayout();
			this.grpSearchTarget.ResumeLayout(false);
			this.grpSearchTarget.PerformLayout();
			this.grpConditions.ResumeLayout(false);
			this.grpConditions.PerformLayout();
			this.grpResult.ResumeLayout(false);
			this.grpResult.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		#region Windows Form Designer generated controls

		private System.Windows.Forms.CheckBox chkCondition3;
		private System.Windows.Forms.CheckBox chkCondition2;
		private System.Windows.Forms.TextBox txtCondition2;
		private System.Windows.Forms.Label lblFindText;
		private System.Windows.Forms.TextBox txtCondition1;
		private System.Windows.Forms.CheckBox chkCondition1;
		private System.Windows.Forms.TextBox txtCondition3;
		private System.Windows.Forms.TextBox txtFind;
		private System.Windows.Forms.CheckBox chkSelectedCells;
		private System.Windows.Forms.CheckBox chkOption1;
		private System.Windows.Forms.CheckBox chkOption2;
		private System.Windows.Forms.CheckBox chkOption3;
		private System.Windows.Forms.CheckBox chkSkipReadOnly;
		private System.Windows.Forms.CheckBox chkWildcards;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.GroupBox grpSearchOptions;
		private System.Windows.Forms.GroupBox grpCompareOptions;
		private System.Windows.Forms.GroupBox grpSearchTarget;
		private System.Windows.Forms.GroupBox grpConditions;
		private System.Windows.Forms.Label lblElementName;
		private System.Windows.Forms.TextBox txtElementName;
		private System.Windows.Forms.Label lblAttributeName;
		private System.Windows.Forms.TextBox txtAttributeName;
		private System.Windows.Forms.Label lblFile;
		private System.Windows.Forms.ComboBox cmbFiles;
        private System.Windows.Forms.ToolTip statusToolTip;
        private System.Windows.Forms.CheckBox chkCompareOption1;
        private System.Windows.Forms.CheckBox chkCompareOption2;
        private System.Windows.Forms.CheckBox chkCompareOption3;
        private System.Windows.Forms.CheckBox chkCompareOption4;
        private System.Windows.Forms.GroupBox grpResult;
        private System.Windows.Forms.TextBox txtResult;
        /// <summary>
        /// These labels act as the red frame lines toggled by UpdateComparisonLines.
        /// </summary>
        private Label lineRight;
        private Label lineLeft;
        private Label lineBottom;
        private Label lineTop;
		#endregion
	}
}
