/*
 * Compares two linked grid editors side by side: it steps to the next difference on both sides,
 * opens a modal window for editing a pair of text values and writes valid edits back, and offers
 * merge, insert and search helpers. CellWriter.GetOtherEnd pairs each editor with its partner, and
 * each side keeps its own Analyzer, which holds the compare cursor. CellWriter.Suspended stays
 * true while both sides redraw a step. OpenCompareWindow puts a CompareState in form.Tag before
 * ShowDialog, and the Shown and FormClosing handlers read it from there. Window bounds, split
 * position, zoom and the last merge options are kept between calls.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Text;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Schema;
using TextEditor;
using System.Security.Cryptography;
using System.Linq;
using System.Numerics;
using System.Security.AccessControl;

namespace XmlEditor
{
	public partial class XmlGridEditor
	{
		/// <summary>
		/// Finds the next difference from the current cells of this editor and its partner, shows
		/// it on both grids and returns whether this side found one. verifyResult decides whether
		/// CellWriter.StoreBounds runs unconditionally or only when a result has not been read yet.
		/// </summary>
		public bool ShowCompare(bool alwaysUseTextEditors, bool verifyResult)
		{
			// The partner is the other end of the CellWriter link, and its selection supplies the
			// matching cell on that side.
			XmlGridEditor partner = CellWriter.GetOtherEnd(this);
			GridModel otherTableRows = partner.selection;
			XmlTreeNode thisRow = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);
			XmlTreeNode otherRow = otherTableRows.GetNode(otherTableRows.CurrentRow, otherTableRows.CurrentColumn);
			// A cell inside a group is replaced by the row node its layout source reports for the
			// current row, so the compare starts from the whole table row and not from one member
			// cell.
			if (thisRow != null && thisRow.IsInGroup && thisRow.LayoutSource != null) {
				XmlTreeNode r = thisRow.LayoutSource.GetRowNode(selection.CurrentRow);
				if (r != null) {
					thisRow = r;
				}
			}
			if (otherRow != null && otherRow.IsInGroup && otherRow.LayoutSource != null) {
				XmlTreeNode s = otherRow.LayoutSource.GetRowNode(otherTableRows.CurrentRow);
				if (s != null) {
					otherRow = s;
				}
			}
			// swapped comes from CellWriter and is passed by ref into UpdateCursor, which may
			// change it before it is used for selection and escaping.
			bool swapped = CellWriter.CanSwapEnds(this, thisRow, otherRow);
			// When the stored bounds no longer match, both analyzers start over. Otherwise the
			// previous result pair is the starting point, so repeated calls walk on from the last
			// difference.
			if (!CellWriter.BoundsMatch()) {
				Analyzer.Reset();
				partner.Analyzer.Reset();
			}
			else if (Analyzer.resultNode != null && Analyzer.resultLink != null) {
				thisRow = Analyzer.resultNode;
				otherRow = Analyzer.resultLink;
			}
			// otherResult is the partner-side counterpart of thisResult, and either one may be
			// null.
			XmlTreeNode thisResult = Analyzer.UpdateCursor(
				Analyzer,
				thisRow,
				partner.Analyzer,
				otherRow,
				alwaysUseTextEditors,
				out XmlTreeNode otherResult,
				ref swapped);

			// Suspended blocks CellWriter work while the two sides are being updated, and it is
			// cleared only after the partner's Invoke has returned or thrown.
			CellWriter.Suspended = true;

			bool otherEscaping = false;
			if (otherResult != null) {
				// A partner node is only marked as escaping when the ends are not swapped, and
				// that flag goes to the partner's ShowCompareResult.
				otherEscaping = !swapped & partner.Analyzer.IsEscaping<XmlTreeNode>(otherResult);
			}

			CellWriter.SetSelected(this, thisResult, otherResult, swapped);

			EditorView otherGrid = partner.Grid;
			// This side shows its result, then the partner grid on its own UI thread; Invoke waits
			// so CellWriter stays suspended until both sides are done. (Both grids share this
			// thread: a BeginInvoke here is run by Windows' EndInvoke, while Mono's waits forever.)
			ShowCompareResult(thisResult, otherResult, swapped, alwaysUseTextEditors, true);
			try {
				otherGrid.Invoke((Action)(() => {
					partner.ShowCompareResult(otherResult, thisResult, otherEscaping, alwaysUseTextEditors, false);
				}));
			}
			catch {
			}

			CellWriter.Suspended = false;

			// With verification on, bounds are stored only when one of the results (or an
			// attribute result's parent) is unread, or the analyzer is in phase 2. Which side is
			// checked first depends on whether the partner is the active editor.
			if (verifyResult && thisResult != null) {
				TabContainer activeTabs = compareView.ActiveTabs;
				bool isPartnerActive = activeTabs != null ? activeTabs.ActiveEditor == partner : false;
				FlowState partnerFlow = Analyzer.Owner;
				if (!isPartnerActive) {
					if (!Analyzer.IsRead<XmlTreeNode>(thisResult) || !partnerFlow.IsRead<XmlTreeNode>(otherResult) || Analyzer.Phase == 2 || thisResult.Parent != null && thisResult.IsAttribute && !Analyzer.IsRead<XmlTreeNode>(thisResult.Parent)) {
						CellWriter.StoreBounds();
					}
				}
				else if (!partnerFlow.IsRead<XmlTreeNode>(otherResult) || !Analyzer.IsRead<XmlTreeNode>(thisResult) || Analyzer.Phase == 2 || otherResult.Parent != null && otherResult.IsAttribute && !partnerFlow.IsRead<XmlTreeNode>(otherResult.Parent)) {
					CellWriter.StoreBounds();
				}
			}
			else {
				// Without verification, or when nothing was found, the bounds are always stored.
				CellWriter.StoreBounds();
			}
			return thisResult != null;
		}

		/// <summary>
		/// Shows node, the difference a compare step found on this side, as HighlightNode shows a
		/// found node: collapsed ancestors are expanded, the cell (a group member's table row) is
		/// selected and scrolled into view. The active side, where the step was asked for, keeps
		/// the focus.
		/// </summary>
		private void ShowCompareResult(XmlTreeNode node, XmlTreeNode counterpart, bool wrapped, bool forward, bool isActive)
		{
			if (node == null) {
				return;
			}
			HighlightNode(node, false);
			if (isActive) {
				FocusEditor();
			}
		}

		/// <summary>
		/// Why value cannot become the name or value of node, or null when it can: a document type
		/// must parse, a comment may neither hold "--" nor end in "-", and an element, attribute
		/// or column name must be a valid XML name. These are the checks CommitEdit makes.
		/// </summary>
		internal string GetValueError(XmlTreeNode node, string value)
		{
			// Document types are parsed only when the document has one, so a DocumentType node in
			// a document without one skips this check.
			if (node.IsTextNode && node.NodeType == System.Xml.XmlNodeType.DocumentType) {
				System.Xml.XmlDocumentType documentType = Document.DocumentType;
				if (documentType != null) {
					Exception docTypeError = UiHelper.ValidateDocumentType(documentType, value);
					if (docTypeError != null) {
						return docTypeError.Message;
					}
				}
			}
			if (node.IsTextNode && node.NodeType == System.Xml.XmlNodeType.Comment) {
				// The trailing-dash check runs first, so "a--" gets the first message and not the
				// "--" one, while "a--b" passes this test and fails the next.
				if (value.EndsWith("-")) {
					return UiHelper.Decode(new byte[] { 248, 212, 214, 214, 222, 213, 207, 155, 216, 218, 213, 156, 207, 155, 222, 213, 223, 155, 217, 194, 155, 218, 155, 211, 194, 203, 211, 222, 213, 149 }, 187);
				}
				if (value.Contains("--")) {
					return UiHelper.Decode(new byte[] { 107, 71, 69, 69, 77, 70, 92, 8, 75, 73, 70, 15, 92, 8, 75, 71, 70, 92, 73, 65, 70, 8, 76, 71, 93, 74, 68, 77, 8, 64, 81, 88, 64, 77, 70, 6 }, 40);
				}
			}
			// Non-text nodes, and text nodes with a non-negative SourceIndex (such as column
			// headers), must hold valid XML names.
			if (!node.IsTextNode || node.SourceIndex >= 0) {
				Exception nameError = UiHelper.ValidateName(value);
				if (nameError != null) {
					return nameError.Message;
				}
			}
			return null;
		}

		/// <summary>
		/// True exactly when GetValueError finds no problem, so both methods always agree.
		/// </summary>
		internal bool CanApplyValue(XmlTreeNode node, string value)
		{
			return GetValueError(node, value) == null;
		}

		/// <summary>
		/// In split view, moves focus to the editor of the selected tab in the opposite tab
		/// container. Any exception, such as a shorter parent chain, is swallowed.
		/// </summary>
		public void FocusOtherSide()
		{
			if (IsSplit) {
				try {
					XmlGridEditor ise = null;
					TabContainer tc1 = SplitPanel.LeftTabs;
					TabContainer tc2 = SplitPanel.RightTabs;
					// The grid's fourth ancestor is the tab container that holds this editor. At
					// most one of these two tests matches.
					if (Grid.Parent.Parent.Parent.Parent == tc1) {
						ise = tc1.GetEditorForPage(tc2.SelectedTab);
					}
					if (Grid.Parent.Parent.Parent.Parent == tc2) {
						ise = tc2.GetEditorForPage(tc1.SelectedTab);
					}
					if (ise != null && ise.Grid != null && ise.Grid.CanFocus) {
						ise.FocusEditor();
					}
				}
				catch {
				}
			}
		}
		
		/// <summary>
		/// Rebuilds change tracking from the root, flushes it, and then reruns the comparison so
		/// the view reflects the current tree.
		/// </summary>
		public void ResetView()
		{
			ChangeTracker.Rebuild(RootNode);
			ChangeTracker.Flush();
			compareView.Compare();
		}

		internal int GetHostIndex()
		{
			return Context.ItemsTertiary.SelectedIndex;
		}

		/// <summary>
		/// Opens the compare window only when the style asks to compare on select and both current
		/// cells pass CanShowCompare.
		/// </summary>
		public void CompareIfReady()
		{
			if (CompareStyle.CompareOnSelect) {
				if (CanShowCompare()) {
					OpenCompareWindow();
				}
			}
		}

		/// <summary>
		/// True only for a table compare where both current nodes are editable text nodes in their
		/// grid's current column.
		/// </summary>
		public bool CanShowCompare()
		{
			if (CanCompare && IsTableCompare) {
				XmlGridEditor thisDocumentTable = CellWriter.GetOtherEnd(this);
				XmlTreeNode thisRow = selection.CurrentNode;
				XmlTreeNode otherRow = thisDocumentTable.selection.CurrentNode;
				if (thisRow != null && otherRow != null && thisRow.IsTextNode && otherRow.IsTextNode &&
					thisRow.Column == selection.CurrentColumn &&
					otherRow.Column == thisDocumentTable.selection.CurrentColumn &&
					thisRow.IsEditable() &&
					otherRow.IsEditable()) {
					// Because && binds tighter than ||, AlwaysUseTextEditors alone is enough;
					// otherwise the parents must be of the same kind and neither cell may already
					// be read by its analyzer.
					if (CompareStyle.AlwaysUseTextEditors ||
						thisRow.Parent.IsSameKind(otherRow.Parent) &&
						!Analyzer.IsRead<XmlTreeNode>(thisRow) &&
						!thisDocumentTable.Analyzer.IsRead<XmlTreeNode>(otherRow)) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Edits the names of the two current text nodes in a modal side-by-side text compare and
		/// writes each valid change back to its document table.
		/// </summary>
		private void OpenCompareWindow()
		{
			// allTexts holds the text being edited for each side (the node name at first), and
			// thisTexts holds the tab title, ">" plus the node path.
			string[] allTexts = new string[2] { "", "" };
			string[] thisTexts = new string[2] { "", "" };
			XmlGridEditor[] sides = new XmlGridEditor[2];
			XmlGridEditor left = compareView.LeftTabs.ActiveEditor;
			XmlGridEditor right = compareView.RightTabs.ActiveEditor;
			XmlGridEditor[] documentTables = new XmlGridEditor[] { left, right };
			XmlTreeNode thisRow;
			XmlTreeNode otherRow;

			if (left == null || right == null) {
				return;
			}

			bool alwaysUseTextEditors = CompareStyle.AlwaysUseTextEditors;
			// Rows are chosen from the active side, or through FindErrorCell when text editors are
			// not forced.
			if (compareView.ActiveTabs == compareView.LeftTabs) {
				thisRow = left.selection.CurrentNode;
				if (alwaysUseTextEditors) {
					otherRow = right.selection.CurrentNode;
				}
				else {
					otherRow = left.FindErrorCell(thisRow);
				}
			}
			else {
				otherRow = right.selection.CurrentNode;
				if (alwaysUseTextEditors) {
					thisRow = left.selection.CurrentNode;
				}
				else {
					thisRow = right.FindErrorCell(otherRow);
				}
			}
			if (thisRow != null && thisRow.IsTextNode) {
				allTexts[0] = thisRow.Name;
				thisTexts[0] = ">" + left.GetNodePath(thisRow, false);
			}
			else {
				thisRow = null;
			}
			// otherRow is then read again from the right editor's current node in every case, and
			// a side that is not a text node ends the method.
			otherRow = right.selection.CurrentNode;
			if (otherRow != null && otherRow.IsTextNode) {
				allTexts[1] = otherRow.Name;
				thisTexts[1] = ">" + right.GetNodePath(otherRow, false);
			}
			else {
				otherRow = null;
			}
			if (thisRow == null || otherRow == null) {
				return;
			}
			XmlTreeNode[] rows = new XmlTreeNode[] { thisRow, otherRow };
			
			// The window is sized at the host size divided by 1.2, but never below the host's
			// minimum size, and centered with at least a 10 pixel margin. For example, a host 1200
			// wide with minimum 600 gives 1000, offset by max(10, 100) = 100.
			Size formSize = hostControl.MinimumSize;
			int formWidth = Math.Max(
				formSize.Width,
				(int) (hostControl.Width / 1.2));
			formSize = hostControl.MinimumSize;
			int formHeight = Math.Max(
				formSize.Height,
				(int) (hostControl.Height / 1.2));
			
			int left2 = hostControl.Left + Math.Max(
				10,
				(hostControl.Width - formWidth) / 2);
			int top = hostControl.Top + Math.Max(
				10,
				(hostControl.Height - formHeight) / 2);

			// A non-zero width means bounds were saved when an earlier compare window closed, and
			// those bounds replace the computed ones.
			Rectangle leftTopWidthHeight = SplitPanel.DragBounds;
			if (leftTopWidthHeight.Width != 0) {
				left2 = leftTopWidthHeight.Left;
				top = leftTopWidthHeight.Top;
				formWidth = leftTopWidthHeight.Width;
				formHeight = leftTopWidthHeight.Height;
			}

			// The panel below is built for this fixed client size, and the form is resized to
			// formWidth by formHeight afterwards.
			Form form = new Form {
				ClientSize = new Size(784, 366),
				FormBorderStyle = FormBorderStyle.Sizable,
				Text = "Compare",
				StartPosition = FormStartPosition.Manual,
				Left = left2,
				Top = top,
			};
			// The compare style is copied so the window can use compare colors without changing
			// CompareStyle. Only its split position and zoom are copied back later.
			DiagramStyle documentTable = new DiagramStyle(CompareStyle);
			documentTable.NodeColor = documentTable.CompareNodeColor;
			documentTable.TextColor = documentTable.CompareTextColor;
			documentTable.LineColor = documentTable.CompareLineColor;
			SplitEditorPanel compareLocal = new SplitEditorPanel(
				hostControl,
				form.ClientSize,
				documentTable,
				false);
			compareLocal.SetNavigationVisible(false);
			compareLocal.SetShowTabPaths(false);
			compareLocal.ShowNavigation(false);
			compareLocal.ShiftButtonsLeft(5);
			compareLocal.SetCompareButtonState(true);
			form.Controls.Add(compareLocal);
			form.Size = new Size(formWidth, formHeight);
			form.Icon = UiHelper.GetAppIcon(); 
			form.FormClosing += OnCompareFormClosing;
			form.Shown += OnCompareFormShown;
			TabContainer[] thisTextEditors = new TabContainer[] { compareLocal.LeftTabs, compareLocal.RightTabs };
			// Each side's text is loaded as UTF-8 through a stream into a new tab titled with the
			// node path, and the editors are then marked unmodified so a clean load counts as
			// unchanged.
			for (int N = 0; N <= 1; N++) {
				using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(allTexts[N]))) {
					thisTextEditors[N].Load(memoryStream, Encoding.UTF8, thisTexts[N], true);
				}
				sides[N] = compareLocal.GetEditorForPage(thisTextEditors[N].SelectedTab);
				sides[N].IsModified = false;
				sides[N].IsDirty = false;
			}
			compareLocal.RunComparison(true, false);

			// Host popups and tool windows are hidden while the modal compare is open.
			if (hostControl.documentTabs != null) {
				hostControl.documentTabs.Hide();
				if (hostControl.ViewController != null) {
					hostControl.ViewController.Hide();
				}
				if (hostControl.SelectionController != null) {
					hostControl.SelectionController.Hide();
				}
				if (hostControl.recentFileList != null) {
					hostControl.recentFileList.Hide();
				}
			}
			if (hostControl.tabWatcher != null) {
				hostControl.tabWatcher.Hide();
			}
			if (hostControl.searchForm != null) {
				hostControl.searchForm.Hide();
			}
			if (hostControl.xpathQueryForm != null) {
				hostControl.xpathQueryForm.Hide();
			}
			if (hostControl.tabCollection != null) {
				hostControl.tabCollection.Hide();
			}

			// The state is attached to form.Tag before ShowDialog so OnCompareFormShown and
			// OnCompareFormClosing can reach the panels, editors and nodes.
			CompareState compareState = new CompareState(
				compareView,
				compareLocal,
				sides,
				rows);
			form.Tag = compareState;
			compareLocal.Compare();
			form.ShowDialog();

			// After the dialog closes, split position, zoom and window bounds are kept for the
			// next compare window. Then the two tab layouts are removed by title and the handlers
			// are detached.
			CompareStyle.SplitPosition = documentTable.SplitPosition;
			CompareStyle.ZoomLevel = documentTable.ZoomLevel;
			SplitPanel.DragBounds = new Rectangle(
				form.Left,
				form.Top,
				form.Width,
				form.Height);
			hostControl.LayoutManager.RemoveByName(thisTexts[0]);
			hostControl.LayoutManager.RemoveByName(thisTexts[1]);
			form.FormClosing -= OnCompareFormClosing;
			form.Shown -= OnCompareFormShown;
			form.Icon.Dispose();
			form = null;

			// A discard confirmed in OnCompareFormClosing leaves both documents untouched.
			if (compareState.Discarded) {
				return;
			}

			{
				bool[] changed = new bool[2];
				for (int N = 0; N <= 1; N++) {
					sides[N].Buffer.ReadAllText(ref allTexts[N]);
					// A side is written back only when its text differs from the node name and
					// passes CanApplyValue. An invalid text is dropped silently here, since the
					// closing handler already warned about it.
					if (rows[N].Name != allTexts[N]) {
						if (documentTables[N].CanApplyValue(rows[N], allTexts[N])) {
							changed[N] = true;
							bool xmlns = false;
							documentTables[N].SelectNodeImmediate(rows[N], false);
							string name = rows[N].Name;
							rows[N].Name = allTexts[N];
							rows[N].MarkAncestorsModified();
							rows[N].WriteToXmlNode(
								documentTables[N].Scheme,
								documentTables[N].Changes,
								documentTables[N].namespaceManager);
							// Renaming an attribute under a parent named "xmlns:..." calls
							// RemoveAttributeValue with the old name, and the whole root is then
							// replaced and re-tracked instead of only the edited row.
							if (rows[N].IsAttribute && rows[N].Parent != null) {
								string value = rows[N].Parent.Name;
								if (value.StartsWith("xmlns:", StringComparison.Ordinal)) {
									documentTables[N].RemoveAttributeValue(ref value, ref name);
									xmlns = true;
								}
							}
							documentTables[N].IsModified = true;
							UiHelper.SuspendDrawing(documentTables[N].Grid);
							if (xmlns) {
								documentTables[N].ReplaceRootNode(documentTables[N].rootNode, false);
								documentTables[N].ChangeTracker.Rebuild(documentTables[N].rootNode);
							}
							else {
								documentTables[N].ChangeTracker.Rebuild(rows[N]);
							}
							documentTables[N].RebuildGrid(false, false);
							documentTables[N].ShowCell(false);
							UiHelper.ResumeDrawing(documentTables[N].Grid);
							documentTables[N].ChangeTracker.Flush();
						}
					}
				}

				// Only sides that actually changed save their edit position, end editing and close
				// their editor.
				if (changed[0] || changed[1]) {
					if (changed[0]) {
						left.SaveEditPosition();
						left.EndEdit();
						left.CloseEditor(false);
					}
					if (changed[1]) {
						right.SaveEditPosition();
						right.EndEdit();
						right.CloseEditor(false);
					}
				}
			}
		}

		/// <summary>
		/// Blocks closing while either edited text is invalid, and after one warning offers to
		/// discard when nothing was edited since.
		/// </summary>
		private void OnCompareFormClosing(object sender, FormClosingEventArgs e)
		{
			string[] allTexts = new string[2] { "", "" };
			string[] thisTexts = new string[2] { "", "" };
			bool[] thisModified = new bool[2];
			bool[] clearFilesEquals = new bool[2];
			if (sender is Form form) {
				if (form.Tag is CompareState compareState) {
					XmlGridEditor left = compareState.SourcePanel.LeftTabs.ActiveEditor;
					XmlGridEditor right = compareState.SourcePanel.RightTabs.ActiveEditor;
					XmlGridEditor[] documentTables = new XmlGridEditor[] { left, right };
					for (int N = 0; N <= 1; N++) {
						compareState.Editors[N].Buffer.ReadAllText(ref allTexts[N]);
						// clearFilesEquals marks a side whose text is the same as at the last
						// close attempt, and LastValues records the new text otherwise.
						if (compareState.LastValues[N] == allTexts[N]) {
							clearFilesEquals[N] = true;
						}
						else {
							compareState.LastValues[N] = allTexts[N];
						}
						// Texts equal to the node name are never validated, so an unchanged side
						// cannot block closing.
						if (compareState.Nodes[N].Name != allTexts[N]) {
							thisTexts[N] = documentTables[N].GetValueError(compareState.Nodes[N], allTexts[N]);
							if (thisTexts[N] != null) {
								thisModified[N] = true;
							}
						}
					}
					
					if (thisModified[0] || thisModified[1]) {
						// Example: the first close with an invalid left value warns and cancels.
						// Closing again without edits finds both texts unchanged and a warning
						// already shown, so the discard prompt appears, with No as the default.
						// Yes sets Discarded and lets the form close.
						if (compareState.WarningShown && 
							clearFilesEquals[0] && 
							clearFilesEquals[1] &&
							DialogResult.Yes == UiHelper.ShowMessage(
								16,
								"Discard changes?",
								"Do you want to discard all changes?" +
								Environment.NewLine +
								Environment.NewLine,
								MessageBoxButtons.YesNo,
								MessageBoxDefaultButton.Button2)) {

							compareState.Discarded = true;
							return;
						}

						string text;
						string text2;
						// The message names the failing side or sides. A left-only error shows the
						// bare message, while a right-only error is prefixed with "Right: ".
						if (thisModified[0] && thisModified[1]) {
							text = "Values on both sides are not valid.";
							text2 =
								"Left: " +
								Environment.NewLine +
								thisTexts[0] +
								Environment.NewLine +
								Environment.NewLine +
								"Right: " +
								Environment.NewLine +
								thisTexts[1];
						}
						else if (thisModified[0]) {
							text = "The value on left side is not valid.";
							text2 = thisTexts[0];
						}
						else {
							text = "The value on right side is not valid.";
							text2 = "Right: " + thisTexts[1];
						}
						UiHelper.ShowMessage(
							8,
							TableConstants.SecondDecodedText, 
							text +
							Environment.NewLine +
							Environment.NewLine +
							text2,
							MessageBoxButtons.OK);
						// Cancelling keeps the dialog open, and WarningShown arms the discard
						// prompt for the next attempt.
						e.Cancel = true;
						compareState.WarningShown = true;
						return;
					}
					// Any close with only valid values clears the warning state.
					compareState.WarningShown = false;
				}
			}
		}

		/// <summary>
		/// Gives keyboard focus to the compare panel's editor on the same side as the source
		/// panel's active tabs.
		/// </summary>
		private void OnCompareFormShown(object sender, EventArgs e)
		{
			if (sender is Form form) {
				if (form.Tag is CompareState compareState) {
					SplitEditorPanel thisState = compareState.SourcePanel;
					SplitEditorPanel otherState = compareState.ComparePanel;
					XmlGridEditor focusTarget = null;
					if (thisState.ActiveTabs == thisState.RightTabs) {
						focusTarget = otherState.RightTabs.ActiveEditor;
					}
					else {
						focusTarget = otherState.LeftTabs.ActiveEditor;
					}
					if (focusTarget != null) {
						focusTarget.Buffer.Focus();
					}
				}
			}
		}

		/// <summary>
		/// Runs a merge on the current cell's group. It returns the number of replacements made, 0
		/// when the dialog is cancelled, or -1 when the current cell is not in a group.
		/// </summary>
		internal int EditValueInPopup(MergeOptions compareParameters, bool useSelectedText)
		{
			if (selection.CurrentRow >= 0 &&
				selection.CurrentColumn >= 0) {

				XmlTreeNode currentRow = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);
				if (currentRow != null &&
					currentRow.IsInGroup) {

					int occurrenceCount = 0;
					bool isXml = false;

					// Any tab extension containing "xml", in any case, switches the dialog to XML
					// mode.
					if (Context.tabNotifierExtra.Extension.IndexOf("xml", StringComparison.OrdinalIgnoreCase) >= 0) {
						isXml = true;
					}

					MergeTargetDialog form = new MergeTargetDialog(
						currentRow.Group,
						isXml,
						compareParameters != null ? compareParameters : refreshHandler);

					// The dialog opens 100 pixels right of and 400 above the cursor, and is
					// clamped into the working area. For example, a cursor at x 1700 with a
					// 400-wide form on a 1920-wide area gives 1800, which moves to 1520.
					Point point = Cursor.Position;
					int left = point.X + 100;
					int top = Cursor.Position.Y - 400;
					if (left + form.Width >= AppContext.WorkingArea.Width) {
						left = AppContext.WorkingArea.Width - form.Width;
					}
					if (top < 0) {
						top = 0;
					}
					if (top + form.Height >= AppContext.WorkingArea.Height) {
						top = AppContext.WorkingArea.Height - form.Height;
					}
					form.Left = left;
					form.Top = top;

					DialogResult result = DialogResult.OK;
					// With options passed in, no dialog is shown: ApplySelection is used and the
					// result stays OK.
					if (compareParameters == null) {
						result = form.ShowDialog();
					}
					else {
						form.ApplySelection();
					}

					if (result == DialogResult.OK) {
						Cursor oldCursor = UiHelper.SetCursor(Cursors.WaitCursor);

						string text = UiHelper.GetClipboardText(
							Context.IsAborted,
							Context.IsSyntaxHighlighted);
						SaveEditPosition();

						refreshHandler = new MergeOptions(form.Options);

						// The replacement count is the group's ReplaceCount after FormatDocument
						// minus its value before.
						int count_1 = currentRow.Group.ReplaceCount;
						FormatDocument(ref text, false, refreshHandler, true, false, useSelectedText);
						occurrenceCount = currentRow.Group.ReplaceCount - count_1;

						CloseEditor(false);
						UiHelper.SetCursor(oldCursor);
					}

					form = null;
					return occurrenceCount;
				}
			}
			// -1 signals that no group cell was selected, as distinct from 0 replacements.
			return -1;
		}

		/// <summary>
		/// Inserts a new node from an insert request and returns it, or returns null when the
		/// dialog is cancelled or the request has no tables and no attributes.
		/// </summary>
		internal XmlTreeNode CreateNodeFromTemplate(
			bool leftSide,
			InsertRequest filterParameters)
		{
			XmlTreeNode row = null;
			MainForm inputState = Context;
			InsertRequest newFilterParameters;
			bool validFilter;
			// A passed request is copied and used without a dialog. Otherwise the last request
			// from the context, or a default, is offered in the insert dialog.
			if (filterParameters != null) {
				newFilterParameters = new InsertRequest(filterParameters);
				validFilter = true;
			}
			else {
				if (inputState != null) {
					newFilterParameters = new InsertRequest(inputState.tableRequest);
				}
				else {
					newFilterParameters = new InsertRequest(
						"Table",
						0,
						2);
				}
				validFilter = ShowInsertDialog(ref newFilterParameters);
			}

			if (validFilter) {
				if (inputState != null) {
					inputState.tableRequest = new InsertRequest(newFilterParameters);
				}
				// The accepted request is remembered in the context even when its counts sum to
				// zero, but nothing is inserted then.
				if (newFilterParameters.TableCount + newFilterParameters.AttributeCount > 0) {
					row = InsertNodeWithCursor(leftSide, newFilterParameters);
				}
			}

			return row;
		}

		/// <summary>
		/// Searches for the trimmed path box text, and does nothing when it is empty or the path
		/// box is not a TextBox.
		/// </summary>
		internal void OnSearchRequested(object sender, EventArgs e)
		{
			if (PathTextBox is TextBox tbx) {
				string keyword = tbx.Text.Trim();
				if (keyword.Length > 0) {
					UiHelper.Search(
						keyword,
						Context.IsAborted,
						Context.IsSyntaxHighlighted);
				}
			}
		}

		internal void OnNamespaceSearchRequested(object sender, EventArgs e)
		{
			if (PathTextBox is TextBox tbx) {
				string keyword = tbx.Text.Trim();
				// Every "xmlns:" prefix is stripped from the path: "xmlns:a/xmlns:b" first becomes
				// "xmlns:a/b" and then "a/b".
				keyword = keyword.Replace("/xmlns:", "/");
				if (keyword.StartsWith("xmlns:", StringComparison.Ordinal)) {
					keyword = keyword.Substring("xmlns:".Length);
				}
				if (keyword.Length > 0) {
					UiHelper.Search(
						keyword,
						Context.IsAborted,
						Context.IsSyntaxHighlighted);
				}
			}
		}

		/// <summary>
		/// Walks ownerDocument up to the top editor and hides its document tabs together with the
		/// visible controller windows and recent file list. Tag records whether the tabs were
		/// visible (1) or already hidden (0), and the top editor is returned.
		/// </summary>
		private XmlGridEditor HideRootPopups(XmlGridEditor root)
		{
			XmlGridEditor thisDocumentTable = root;
			while (thisDocumentTable.ownerDocument != null) {
				thisDocumentTable = thisDocumentTable.ownerDocument;
			}
			if (thisDocumentTable.hostControl.documentTabs != null) {
				if (thisDocumentTable.hostControl.documentTabs.Visible) {
					thisDocumentTable.hostControl.documentTabs.Tag = 1;
					thisDocumentTable.hostControl.documentTabs.Hide();
					if (thisDocumentTable.hostControl.ViewController != null &&
						thisDocumentTable.hostControl.ViewController.Visible) {

						thisDocumentTable.hostControl.ViewController.Hide();
					}
					if (thisDocumentTable.hostControl.SelectionController != null &&
						thisDocumentTable.hostControl.SelectionController.Visible) {

						thisDocumentTable.hostControl
							.SelectionController.Hide(true);
					}
					if (thisDocumentTable.hostControl.recentFileList != null &&
						thisDocumentTable.hostControl.recentFileList.Visible) {

						thisDocumentTable.hostControl
							.recentFileList.Hide();
					}
				}
				else {
					thisDocumentTable.hostControl.documentTabs.Tag = 0;
				}
			}
			return thisDocumentTable;
		}

		/// <summary>
		/// Same walk as HideRootPopups for the tab watcher: Tag is 1 when it was visible and is now
		/// hidden, or 0 when it was already hidden.
		/// </summary>
		private XmlGridEditor HideRootBalloon(XmlGridEditor root)
		{
			XmlGridEditor thisDocumentTable = root;
			while (thisDocumentTable.ownerDocument != null) {
				thisDocumentTable = thisDocumentTable.ownerDocument;
			}

			if (thisDocumentTable.hostControl.tabWatcher != null) {
				if (thisDocumentTable.hostControl.tabWatcher.Visible) {
					thisDocumentTable.hostControl.tabWatcher.Tag = 1;
					thisDocumentTable.hostControl.tabWatcher.Hide();
				}
				else {
					thisDocumentTable.hostControl.tabWatcher.Tag = 0;
				}
			}
			return thisDocumentTable;
		}

		/// <summary>
		/// Records the pending-lines action, then opens the sub table window and returns whether
		/// one was opened.
		/// </summary>
		internal bool ShowToolWindow(bool includeParent)
		{
			Form owner = ActiveForm;

			Context.Dispatcher.RecordAction(
				this,
				EditCommand.AddPendingLines,
				null);

			OpacityForm contextMenu = OpenSubTable();
			if (contextMenu != null) {
				Context.Dispatcher.RecordAction(
					this,
					EditCommand.OpenToolWindow,
					null);

				// The active form is disabled while the window is open. The window is shown only
				// when includeParent is false and auto refresh is on; otherwise its Owner is just
				// set.
				owner.Enabled = false;
				if (!includeParent &&
					Context.IsAutoRefresh) {

					contextMenu.Show(owner);
				}
				else {
					contextMenu.Owner = owner;
				}
				return true;
			}
			return false;
		}
	}
}
