/*
 * Runs XPath queries against the active table-view editor and lists the matches. Text from
 * xpathTextBox reaches RunQuery on Enter, on the Query button, on a mode toggle, or on every edit
 * when continuous mode is checked. ShowQueryResults asks the editor for nodes, turns each into a
 * path and a description, and fills matchList. matchPaths keeps the paths in list order so that
 * selecting an item can move the editor there. A user close only hides the form, so the instance
 * and its state are reused, and both display flags are read from and written back to the shared
 * AppSettings.
 */
namespace XmlEditor {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Xml;

	/// <summary>
	/// Dialog for making XPath queries.
	/// </summary>
	public class XPathQueryForm : Form {
		/// <summary>
		/// May be null; the constructor and the hide handlers check it before using it.
		/// </summary>
		MainForm mainForm;
		AppSettings settings;
		EditorSettings editorSettings;

		/// <summary>
		/// Created in InitializeExtraComponents, so it is null until the constructor has run; every
		/// key and close handler uses it.
		/// </summary>
		PathSuggestionList suggestionList;
		/// <summary>
		/// Kept parallel to matchList items: entry i is the path of list item i, so a selected
		/// index can be used directly as an index here.
		/// </summary>
		List<string> matchPaths;

		// Are the results shown as XPaths?
		bool showResultsAsXPath;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.xpathTextBox = new System.Windows.Forms.TextBox();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.fullXPathMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.copyResultsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.menuSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.queryContinuouslyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.matchesLabel = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.getCurrentXPathButton = new System.Windows.Forms.Button();
			this.limitLabel = new System.Windows.Forms.Label();
			this.dropDownButton = new System.Windows.Forms.Button();
			this.queryButton = new System.Windows.Forms.Button();
			this.matchList = new XmlEditor.DropDownList2();
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// xpathTextBox
			// 
			this.xpathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.xpathTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.xpathTextBox.ContextMenuStrip = this.contextMenu;
			this.xpathTextBox.HideSelection = false;
			this.xpathTextBox.Location = new System.Drawing.Point(12, 12);
			this.xpathTextBox.Name = "xpathTextBox";
			this.xpathTextBox.Size = new System.Drawing.Size(440, 20);
			this.xpathTextBox.TabIndex = 0;
			this.xpathTextBox.TextChanged += new System.EventHandler(this.xpathTextBox_TextChanged);
			this.xpathTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.xpathTextBox_KeyDown);
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fullXPathMenuItem,
            this.copyResultsMenuItem,
            this.menuSeparator,
            this.queryContinuouslyMenuItem});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.Size = new System.Drawing.Size(175, 76);
			// 
			// fullXPathMenuItem
			// 
			this.fullXPathMenuItem.Name = "fullXPathMenuItem";
			this.fullXPathMenuItem.Size = new System.Drawing.Size(174, 22);
			this.fullXPathMenuItem.Text = UiHelper.Decode(new byte[] { 235, 222, 222, 216, 195, 200, 223, 222, 207, 217,
				138, 220, 195, 207, 221 }, 170);
			this.fullXPathMenuItem.Click += new System.EventHandler(this.fullXPathMenuItem_Click);
			// 
			// copyResultsMenuItem
			// 
			this.copyResultsMenuItem.Name = "copyResultsMenuItem";
			this.copyResultsMenuItem.ShortcutKeyDisplayString = "Ctrl+C";
			this.copyResultsMenuItem.Size = new System.Drawing.Size(174, 22);
			this.copyResultsMenuItem.Text = UiHelper.Decode(new byte[] { 135, 171, 180, 189, 228, 168, 173, 183, 176 }, 196);
			this.copyResultsMenuItem.Click += new System.EventHandler(this.copyResultsMenuItem_Click);
			// 
			// menuSeparator
			// 
			this.menuSeparator.Name = "menuSeparator";
			this.menuSeparator.Size = new System.Drawing.Size(171, 6);
			// 
			// queryContinuouslyMenuItem
			// 
			this.queryContinuouslyMenuItem.Name = "queryContinuouslyMenuItem";
			this.queryContinuouslyMenuItem.Size = new System.Drawing.Size(174, 22);
			this.queryContinuouslyMenuItem.Text = UiHelper.Decode(new byte[] { 1, 37, 53, 34, 41, 112, 39, 56, 57, 60,
				53, 112, 36, 41, 32, 57, 62, 55 }, 80);
			this.queryContinuouslyMenuItem.ToolTipText = "If checked, the XPath query is done continously\r\nbut the queries are not remember" +
    "ed until Enter or Query button is used";
			this.queryContinuouslyMenuItem.Click += new System.EventHandler(this.queryContinuouslyMenuItem_Click);
			// 
			// matchesLabel
			// 
			this.matchesLabel.AutoSize = true;
			this.matchesLabel.Location = new System.Drawing.Point(12, 37);
			this.matchesLabel.Name = "matchesLabel";
			this.matchesLabel.Size = new System.Drawing.Size(51, 13);
			this.matchesLabel.TabIndex = 5;
			this.matchesLabel.Text = UiHelper.Decode(new byte[] { 138, 189, 171, 173, 180, 172, 171, 226, 248, 245 }, 216);
			// 
			// getCurrentXPathButton
			// 
			this.getCurrentXPathButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.getCurrentXPathButton.Location = new System.Drawing.Point(555, 11);
			this.getCurrentXPathButton.Name = "getCurrentXPathButton";
			this.getCurrentXPathButton.Size = new System.Drawing.Size(23, 23);
			this.getCurrentXPathButton.TabIndex = 3;
			this.getCurrentXPathButton.Text = UiHelper.Decode(new byte[] { 232, 186 }, 34);
			this.toolTip.SetToolTip(this.getCurrentXPathButton, "Get current XPath from the active file\r\nHint: if some text is selected it will be" +
        " overwritten");
			this.getCurrentXPathButton.UseVisualStyleBackColor = true;
			this.getCurrentXPathButton.Click += new System.EventHandler(this.getCurrentXPathButton_Click);
			this.getCurrentXPathButton.Resize += new System.EventHandler(this.getCurrentXPathButton_Resize);
			// 
			// limitLabel
			// 
			this.limitLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.limitLabel.AutoSize = true;
			this.limitLabel.Location = new System.Drawing.Point(400, 37);
			this.limitLabel.Name = "limitLabel";
			this.limitLabel.Size = new System.Drawing.Size(177, 13);
			this.limitLabel.TabIndex = 6;
			this.limitLabel.Text = UiHelper.Decode(new byte[] { 129, 160, 162, 183, 238, 168, 167, 188, 189, 186,
				238, 182, 254, 254, 254, 254, 238, 188, 171, 189, 187, 162, 186, 189, 238, 175, 188, 171, 238, 170,
				167, 189, 190, 162, 175, 183, 171, 170 }, 206);
			this.limitLabel.Visible = false;
			// 
			// dropDownButton
			// 
			this.dropDownButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.dropDownButton.BackColor = System.Drawing.SystemColors.Window;
			this.dropDownButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.WindowFrame;
			this.dropDownButton.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Window;
			this.dropDownButton.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this.dropDownButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.dropDownButton.Location = new System.Drawing.Point(451, 12);
			this.dropDownButton.Name = "dropDownButton";
			this.dropDownButton.Size = new System.Drawing.Size(16, 20);
			this.dropDownButton.TabIndex = 1;
			this.dropDownButton.TabStop = false;
			this.dropDownButton.Text = UiHelper.Decode(new byte[] { 135, 201 }, 76);
			this.dropDownButton.UseMnemonic = false;
			this.dropDownButton.UseVisualStyleBackColor = false;
			this.dropDownButton.Click += new System.EventHandler(this.dropDownButton_Click);
			this.dropDownButton.Resize += new System.EventHandler(this.dropDownButton_Resize);
			// 
			// queryButton
			// 
			this.queryButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.queryButton.Location = new System.Drawing.Point(482, 11);
			this.queryButton.Name = "queryButton";
			this.queryButton.Size = new System.Drawing.Size(58, 23);
			this.queryButton.TabIndex = 2;
			this.queryButton.Text = UiHelper.Decode(new byte[] { 243, 215, 199, 208, 219 }, 162);
			this.queryButton.UseVisualStyleBackColor = true;
			this.queryButton.Click += new System.EventHandler(this.queryButton_Click);
			this.queryButton.Resize += new System.EventHandler(this.queryButton_Resize);
			// 
			// matchList
			// 
			this.matchList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.matchList.ContextMenuStrip = this.contextMenu;
			this.matchList.FormattingEnabled = true;
			this.matchList.HorizontalScrollbar = true;
			this.matchList.IntegralHeight = false;
			this.matchList.SuppressSelection = false;
			this.matchList.AutoExtent = false;
			this.matchList.ShowTips = true;
			this.matchList.Location = new System.Drawing.Point(12, 55);
			this.matchList.Name = "matchList";
			this.matchList.Size = new System.Drawing.Size(566, 251);
			this.matchList.TabIndex = 4;
			this.matchList.SelectedIndexChanged += new System.EventHandler(this.matchList_SelectedIndexChanged);
			// 
			// XPathQueryForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(590, 318);
			this.Controls.Add(this.queryButton);
			this.Controls.Add(this.dropDownButton);
			this.Controls.Add(this.getCurrentXPathButton);
			this.Controls.Add(this.limitLabel);
			this.Controls.Add(this.matchesLabel);
			this.Controls.Add(this.matchList);
			this.Controls.Add(this.xpathTextBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(340, 200);
			this.Name = "XPathQueryForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = UiHelper.Decode(new byte[] { 72, 64, 113, 100, 120 }, 16);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.XPathQueryForm_FormClosing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.XPathQueryForm_KeyDown);
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private DropDownList2 matchList;
		internal ContextMenuStrip contextMenu;
		private ToolStripMenuItem fullXPathMenuItem;
		private ToolStripMenuItem copyResultsMenuItem;
		private TextBox xpathTextBox;
		private Label matchesLabel;
		private ToolTip toolTip;
		private Label limitLabel;
		private Button getCurrentXPathButton;
		private Button dropDownButton;
		private Button queryButton;
		private ToolStripSeparator menuSeparator;
		private ToolStripMenuItem queryContinuouslyMenuItem;

		void InitializeExtraComponents() {
			matchList.ApplyFont(editorSettings.ErrorListFont);
			// The limit shown here is the same 30000 that ShowQueryResults uses for the warning
			// and for stopping its loop, so all three must change together.
			limitLabel.Text = UiHelper.Decode(new byte[] { 199, 230, 228, 241, 168, 238, 225, 250, 251, 252, 168 },
				136) + 30000.ToString() +
				UiHelper.Decode(new byte[] { 159, 205, 218, 204, 202, 211, 203, 204, 159, 222, 205, 218, 159, 219, 214, 204, 207, 211, 222,
				198, 218, 219}, 191);
			// Gets the text box, the drop-down button and the shared recent-XPath history. It is
			// added last and brought to front so it draws over the match list.
			suggestionList = new PathSuggestionList(this, xpathTextBox, dropDownButton, settings.RecentXPathHistoryList);
			suggestionList.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(suggestionList);
			suggestionList.BringToFront();
		}

		/// <summary>
		/// Create a new dialog.
		/// </summary>
		/// <param name="settings">General options.
		/// <para>This object is stored and modified.</para></param>
		/// <param name="editorSettings">Editor settings.
		/// <para>Do not modify; the object is stored.</para></param>
		/// <param name="mainWindow">The main window.</param>
		public XPathQueryForm(MainForm mainWindow, EditorSettings editorSettings,
			AppSettings settings) {
			// Assigned first because the positioning below reads mainForm.
			SetMainForm(mainWindow);
			this.settings = settings;
			this.editorSettings = editorSettings;
			// settings and editorSettings must be assigned before this. InitializeExtraComponents
			// reads editorSettings.ErrorListFont and settings.RecentXPathHistoryList.
			InitializeComponent();
			InitializeExtraComponents();
			Icon = UiHelper.GetAppIcon();

			// Location
			if (mainForm != null) {
				int top, left;
				// Uses Height and Width as set by InitializeComponent. StartPosition is Manual, so
				// these Left/Top values are kept.
				UiHelper.GetCenteredPosition(mainForm, Height, Width, out top, out
					left);
				Left = left;
				Top = top;
			}

			matchPaths = new List<string>();
			showResultsAsXPath = this.settings.XPathResultsAsXPath;
			queryContinuouslyMenuItem.Checked = this.settings.XPathQueryWhileTyping;
			// Sets the menu text for the loaded mode and writes the same value back to settings.
			UpdateResultMode(showResultsAsXPath);
		}

		/// <summary>
		/// Set the font.
		/// </summary>
		/// <param name="font">Font to use.</param>
		public void SetListFont(Font font) {
			matchList.ApplyFont(font);
		}

		/// <summary>
		/// Set the main window.
		/// </summary>
		/// <param name="mainWindow">The main window.</param>
		public void SetMainForm(MainForm mainWindow) {
			mainForm = mainWindow;
		}

		public void DoNothing() {
		}

		/// <summary>
		/// Cancels closes by the user or for no given reason, and hides the form instead, so its
		/// state survives for the next show; other reasons close it. The refocus is queued with
		/// BeginInvoke so it runs after this event has finished.
		/// </summary>
		void XPathQueryForm_FormClosing(object sender, FormClosingEventArgs e) {
			if (e.CloseReason == CloseReason.None || e.CloseReason == CloseReason.UserClosing) {
				suggestionList.Hide();
				Hide();
				// Bring focus to the main window if the XPath dialog lost it
				if (mainForm != null) {
					BeginInvoke((Action)delegate() {
						mainForm.BringToFront();
						mainForm.Focus();
						mainForm.BringToFront();
					});

				}
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Also called from xpathTextBox_KeyDown when Escape arrives while no suggestion list is
		/// showing. Unlike the closing handler, it refocuses the main window at once.
		/// </summary>
		void XPathQueryForm_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Escape) {
				// Close on Esc button
				suggestionList.Hide();
				Hide();
				// Bring focus to the main window
				if (mainForm != null) {
					mainForm.BringToFront();
					mainForm.Focus();
					mainForm.BringToFront();
				}
			}
		}

		/// <summary>
		/// The first Escape only closes an open suggestion list; a second one hides the dialog.
		/// Keys other than Escape and Enter go to the suggestion list.
		/// </summary>
		void xpathTextBox_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Escape) {
				// Close/hide on Esc button
				if (suggestionList.Visible) suggestionList.Hide();
				else XPathQueryForm_KeyDown(sender, e);
			} else if (e.KeyCode == Keys.Return) {
				// Search on Enter
				suggestionList.Hide();
				RunQuery(true);
			} else {
				suggestionList.ProcessTextKey(e);
			}
		}

		/// <summary>
		/// remember is true for explicit queries and false for continuous typing. Only remembered
		/// queries hide the suggestion list and are added to the recent history. An empty query
		/// still runs but is never saved. Nothing happens when there is no active table-view
		/// editor.
		/// </summary>
		internal void RunQuery(bool remember) {
			if (suggestionList.Visible) {
				if (remember) {
					suggestionList.Hide();
				}
			}

			XmlGridEditor editor = GetActiveEditor();
			if (editor != null) {
				string xpath = xpathTextBox.Text;
				ShowQueryResults(editor, xpath, !showResultsAsXPath);

				if (!string.IsNullOrEmpty(xpath)) {
					// Save xpath to history
					if (remember) {
						settings.AddRecentXPath(xpath);
					}
				}
			}
		}

		/// <summary>
		/// Returns null when there is no active tab or its IsTableView is false. Every caller then does
		/// nothing.
		/// </summary>
		XmlGridEditor GetActiveEditor() {
			XmlGridEditor editor = mainForm.GetActiveTab();
			if (editor != null && editor.IsTableView) {
				return editor;
			} else {
				return null;
			}
		}

		/// <summary>
		/// Do an XPath query.
		/// </summary>
		/// <param name="xpath">The XPath.</param>
		/// <param name="showValueFirst">If true show result first, if false show XPath first.
		/// If multiple values are selected, result is always shown
		/// but may not be the value of the XPath itself.</param>
		void ShowQueryResults(XmlGridEditor editor, string xpath, bool showValueFirst) {
			List<XmlNode> nodes;
			int matchCount = 0;

			// The previous cursor is restored at the end of the method. A null result from
			// QueryNodes counts as zero matches.
			Cursor oldCursor = UiHelper.SetCursor(Cursors.WaitCursor);
			nodes = editor.QueryNodes(xpath);
			if (nodes != null) {
				matchCount = nodes.Count;
			}

			// Show warning if there are lot of matches
			limitLabel.Visible = (matchCount > 30000);

			if (matchCount > 0) {
				matchesLabel.Text = UiHelper.Decode(new byte[] { 71, 112, 102, 96,
					121, 97, 102, 47, 53}, 21) + matchCount.ToString();
			} else {
				matchesLabel.Text = UiHelper.Decode(new byte[] { 155, 172, 186, 188,
					165, 189, 186, 243, 233, 228}, 201);
			}

			// Repaints the count at once so it shows before the list-building loop, which can take
			// long.
			matchesLabel.Refresh();

			if (matchCount > 0) {
				matchesLabel.Text = UiHelper.Decode(new byte[] { 53, 2, 20, 18, 11,
					19, 20, 93, 71}, 103) + matchCount.ToString();
				xpathTextBox.BackColor = SystemColors.Window;

				matchPaths.Clear();
				List<string> matches = new List<string>();
				List<string> matchTooltips = new List<string>();
				// Passed to FindTreeNode as its second argument and moved to each node found; it
				// starts at the root.
				XmlTreeNode lastTreeNode = editor.RootNode;
				int i = 1;
				foreach (XmlNode node in nodes) {
					XmlNode elementNode = node;
					string attributeName = null;
					// Attributes are looked up by their owner element, and the attribute name is
					// added to the path afterward.
					if (node.NodeType == XmlNodeType.Attribute) {
						// This is attribute context
						attributeName = node.Name;
						elementNode = ((XmlAttribute)node).OwnerElement;
					}
					XmlTreeNode treeNode = editor.FindTreeNode(elementNode, lastTreeNode);
					if (treeNode != null) {
						string path = editor.GetNodePath(treeNode, false);
						string description = "";

						// Example: the root gives path "/" and its own name; attribute id on
						// element path "/a/b" gives "/a/b/@id" and "@id"; element path "/a/b"
						// gives "b". Then a non-null value adds ="…", and each attribute of the
						// node adds @name="value".
						if (path.Length == 0 && treeNode == editor.RootNode) {
							// This is a root node
							path = "/";
							description = node.Name;
						} else if (!string.IsNullOrEmpty(attributeName)) {
							// This is attribute context
							path += "/@" + attributeName;
							description = "@" + attributeName;
						} else {
							// This is element context
							int slashIndex = path.LastIndexOf('/');
							description = path.Substring(slashIndex + 1);
						}
						if (node.Value != null) {
							description += "=\"" + node.Value + "\"";
						}

						// Show attributes
						XmlAttributeCollection attributes = node.Attributes;
						if (attributes != null) {
							foreach (XmlAttribute attribute in attributes) {
								description += " @" + attribute.Name + "=\"" +
									attribute.Value + "\"";
							}
						}

						// matchPaths and matches always grow together, which keeps them parallel.
						matchPaths.Add(path);
						// In XPath mode the list shows the path and the tooltip shows the
						// description, as "#1: …"; otherwise the two are swapped. Numbering counts
						// only the nodes that were listed.
						if (!showValueFirst) {
							matches.Add(path);
							matchTooltips.Add("#" + i.ToString() + ": " + description);
						} else {
							matches.Add(description);
							matchTooltips.Add("#" + i.ToString() + ": " + path);
						}
						i++;
						lastTreeNode = treeNode;
					} else {
						// The node is not a child of the current
						// document element
						treeNode = editor.RootNode;
					}
					// Counts listed entries, not raw matches. With 30001 matches, the loop stops
					// once 30000 have been listed.
					if (matchPaths.Count >= 30000) {
						// Limit the number of results
						break;
					}
				}

				// Show everything as batch
				matchList.BeginUpdate();
				// Done inside BeginUpdate/EndUpdate so the list redraws only once.
				matchList.Items.Clear();
				matchList.Items.AddRange(matches.ToArray());
				// Clears tooltips and populates them with given data
				matchList.SetTipTexts(matchTooltips.ToArray(), toolTip);
				matchList.EndUpdate();
			} else {
				// matchPaths is left as it was. The bounds check in matchList_SelectedIndexChanged
				// also compares against Items.Count.
				matchList.SetTipTexts(null, toolTip);
				matchList.Items.Clear();
			}

			UiHelper.SetCursor(oldCursor);
		}

		void getCurrentXPathButton_Click(object sender, EventArgs e) {
			// Get current XPath
			XmlGridEditor editor = GetActiveEditor();
			if (editor != null) {
				// Example: text "/a/x/c" with "x" selected (start 3, length 1) and current path
				// "b" becomes "/a/b/c" with "b" selected. Setting Text raises TextChanged, so in
				// continuous mode an unremembered query runs.
				string currentPath = editor.PathTextBox.Text;
				if (xpathTextBox.SelectionLength > 0) {
					int selectionStart = xpathTextBox.SelectionStart;
					int selectionLength = xpathTextBox.SelectionLength;
					string newText = xpathTextBox.Text.Substring(0, selectionStart) +
						currentPath + xpathTextBox.Text.Substring(selectionStart + selectionLength);
					xpathTextBox.Text = newText;
					xpathTextBox.Select(selectionStart, currentPath.Length);
				} else {
					xpathTextBox.Text = currentPath;
					xpathTextBox.SelectAll();
				}
				xpathTextBox.Focus();
			}
		}

		void matchList_SelectedIndexChanged(object sender, EventArgs e) {
			XmlGridEditor editor = GetActiveEditor();
			if (editor != null) {
				// Goes to selected node
				int index = matchList.SelectedIndex;
				// Guards against no selection and against a list and matchPaths that differ in
				// length.
				if (index < 0 || index >= matchList.Items.Count ||
					index >= matchPaths.Count) {
					return;
				}
				editor.SetPathAndEvaluate(matchPaths[index], false);
				// Focus goes back to the list after the editor has moved.
				matchList.Focus();
			}
		}

		// Toggle "Full XPath" mode
		void fullXPathMenuItem_Click(object sender, EventArgs e) {
			// Re-runs the current query as a remembered one, so it is also saved to history, then
			// updates the menu text and the setting.
			showResultsAsXPath = !showResultsAsXPath;
			RunQuery(true);
			UpdateResultMode(showResultsAsXPath);
		}

		void UpdateResultMode(bool asXPath) {
			if (asXPath) {
				fullXPathMenuItem.Text = UiHelper.Decode(new byte[] { 199, 242, 242, 244,
					239, 228, 243, 242, 227, 245, 166, 240, 239, 227, 241}, 134);
			} else {
				fullXPathMenuItem.Text = UiHelper.Decode(new byte[] { 116, 124, 77, 88,
					68, 12, 90, 69, 73, 91}, 44);
			}
			settings.XPathResultsAsXPath = asXPath;
		}

		void copyResultsMenuItem_Click(object sender, EventArgs e) {
			matchList.ExportItemsAsText();
		}

		void dropDownButton_Click(object sender, EventArgs e) {
			suggestionList.ToggleVisibility();
		}

		void queryButton_Click(object sender, EventArgs e) {
			RunQuery(true);
		}

		/// <summary>
		/// Toggle continous mode.
		/// </summary>
		void queryContinuouslyMenuItem_Click(object sender, EventArgs e) {
			// The check mark is toggled here by hand, because the designer does not set
			// CheckOnClick.
			queryContinuouslyMenuItem.Checked = !queryContinuouslyMenuItem.Checked;
			settings.XPathQueryWhileTyping = queryContinuouslyMenuItem.Checked;
		}

		/// <summary>
		/// Recompute XPath if in continous mode.
		/// </summary>
		void xpathTextBox_TextChanged(object sender, EventArgs e) {
			// If the mode is Q&C then do a requery
			if (queryContinuouslyMenuItem.Checked) {
				RunQuery(false);
			}
		}

		/// <summary>
		/// Keeps the buttons in line with the text box: the drop-down button has the same height,
		/// and the other two buttons are two pixels taller.
		/// </summary>
		void dropDownButton_Resize(object sender, EventArgs e) {
			dropDownButton.Height = xpathTextBox.Height;
		}

		void queryButton_Resize(object sender, EventArgs e) {
			queryButton.Height = xpathTextBox.Height + 2;
		}

		void getCurrentXPathButton_Resize(object sender, EventArgs e) {
			getCurrentXPathButton.Height = xpathTextBox.Height + 2;
		}
	}
}
