/*
 * Moves the editor between its grid of nodes and its text view, and searches both. RebuildTree
 * writes the tree out as text when the text view opens: XML through Save, JSON through
 * FragmentParser.ConvertElement. It then puts the caret on the node selected in the grid.
 * Deactivate parses the buffer back into the tree when the text view is left, and cancels the tab
 * switch if that fails. The two share IsDirty, IsTabSwitching and Buffer.Tag, where a null Tag
 * means the buffer was never filled. MatchAt matches one string; IsMatchCandidate and
 * FindMatchCore use it to decide which nodes count as matches.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace XmlEditor
{
	public partial class XmlGridEditor : IDisposable
	{
		/// <summary>
		/// Fills the text buffer from the tree and puts the caret or a selection on the grid's
		/// current node. When args is non-null it is cancelled if saving the XML fails. Without a
		/// root node, empty text is loaded, but only into a buffer never filled before. Every path
		/// ends by marking the buffer filled, refreshing the enclosing tab container and starting
		/// validation.
		/// </summary>
		internal void RebuildTree(System.Windows.Forms.TabControlCancelEventArgs args)
		{
			hostControl.HideAllPanels();
			Buffer.CaptureLocation();
			if (rootNode != null) {
				Exception error = null;
				// The font is reapplied only when it differs from the scheme's; the colours are
				// set on every call.
				if (!UiHelper.FontsEqual(Buffer.Font, Scheme.EditorFont)) {
					Buffer.ApplyFont(Scheme.EditorFont);
				}
				Buffer.SetBackground(Scheme.BackgroundColor);
				Buffer.SetForeground(Scheme.TextColor);
				XmlDocument document = (XmlDocument)rootNode.XmlNode;
				string text = "";
				bool converted = false;
				XmlNode currentNode = null;
				// In JSON mode the XML node under the grid cursor is found first and passed to
				// ConvertElement. The text position it records is read back from
				// FragmentParser.startLine and startColumn further down.
				if (IsJsonMode) {
					int row = selection.CurrentRow;
					int column = selection.CurrentColumn;
					XmlTreeNode node = selection.GetNode(row, column);
					if (node != null) {
						if (node.IsInGroup && CanEditCurrent() && node.LayoutSource != null) {
							TextLayout layout = node.LayoutSource;
							NodeGroup group = node.Group;
							int index = layout.IndexOfLine(row - (group.Header.Row + 2));
							if (index >= 0 && index < group.Count) {
								node = group.Members[index];
							}
						}
						// Rows without their own XmlNode fall back to the nearest ancestor that
						// has one; if there is none, currentNode stays null.
						if (node.XmlNode == null) {
							node = node.FindParentWithXmlNode();
						}
						if (node != null) {
							currentNode = node.XmlNode;
						}
					}
				}
				// IsTabSwitching is set once text has been produced and cleared by a successful
				// reload in Deactivate. So an unchanged round trip skips regeneration, and in JSON
				// mode only recomputes the error position.
				if (IsDirty || !IsTabSwitching) {
					// A new document has no file to load the text from, so it is written out
					// from the grid as a modified one is.
					if (!IsModified && (IsJsonMode || System.IO.File.Exists(documentText))) {
						System.Windows.Forms.Cursor cursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
						// An unmodified XML document is shown from the text at documentText; JSON
						// is always converted from the tree.
						if (!IsJsonMode) {
							TryApplyText(documentText, 0, 0, 0);
						} else {
							text = FragmentParser.ConvertElement(document.DocumentElement, currentNode, FormatSettings, out converted);
							// A buffer never filled (Tag null, as Deactivate tests it) takes the
							// converted text too, as a freshly opened JSON file has no text yet.
							if (IsDirty || Buffer.Tag == null) {
								Buffer.LoadWithEncoding(TextEncoding, ref text);
							} else {
								// A buffer that is already filled and not dirty keeps its text,
								// and converted is reset so IsDirty ends false.
								converted = false;
							}
						}
						// IsDirty takes the converter's flag, so it stays true only when converted
						// text was actually loaded and ConvertElement reported a conversion.
						IsDirty = converted;
						IsTabSwitching = true;
						UiHelper.SetCursor(cursor);
					} else {
						System.Windows.Forms.Cursor cursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
						if (!IsJsonMode) {
							// Save reports failure through error rather than by throwing, and
							// error is what later skips the caret placement.
							Save(document, out error, ref text);
						} else {
							text = FragmentParser.ConvertElement(document.DocumentElement, currentNode, FormatSettings, out converted);
						}
						UiHelper.SetCursor(cursor);
						// The message is posted to the editor's thread with BeginInvoke and not
						// shown if the editor is closing by then. The pending call is registered
						// through TrackInvoke.
						if (error != null) {
							if (args != null) {
								args.Cancel = true;
							}
							TextEditor.EditorBox editor = Editor;
							IAsyncResult invokeResult = editor.BeginInvoke((System.Action)(() => {
								if (!IsClosing) {
									UiHelper.ShowMessage(8, "", error.Message, System.Windows.Forms.MessageBoxButtons.OK);
								}
							}));
							Context.ServerController.TrackInvoke(invokeResult, Editor, this);
						} else {
							cursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
							if (IsDirty || Buffer.Tag == null) {
								Buffer.LoadWithEncoding(TextEncoding, ref text);
							} else {
								converted = false;
							}
							UiHelper.SetCursor(cursor);
							IsDirty = converted;
							IsTabSwitching = true;
						}
					}
				} else if (IsJsonMode) {
					FragmentParser.ComputeErrorPosition(currentNode);
				}
				// Caret placement runs only when the text was produced without error. If the
				// cursor cell is not where its node starts, the node in the next column is used
				// and nextColumn records this.
				if (error == null) {
					XmlTreeNode selectedNode = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);
					bool nextColumn = false;
					if (selectedNode != null) {
						if (!selection.IsCellOrigin(selectedNode.Row, selection.CurrentColumn)) {
							selectedNode = selection.GetNode(selection.CurrentRow, selection.CurrentColumn + 1);
							nextColumn = true;
						}
					}
					int startLine;
					int startColumn;
					int endLine = -1;
					int endColumn = -1;
					if (!IsJsonMode) {
						XmlTreeNode endNode;
						bool hasEnd = selection.TryGetSelectionEnd(CanEditCurrent(), out endNode);
						XmlTreeNode pathNode;
						string path = GetNodePath(selectedNode, nextColumn, out pathNode);
						// A text node in a cell that cannot be edited gets "/text()" appended, so
						// the location found is the text itself rather than its element.
						if (selectedNode != null && selectedNode.IsTextNode && !selectedNode.IsAttribute && !CanEditCurrent()) {
							if (selectedNode.NodeType == XmlNodeType.Element || selectedNode.NodeType == XmlNodeType.None) {
								path += "/text()";
							}
						}
						string bufferText = "";
						Buffer.ReadAllText(ref bufferText);
						TryGetLocation(path, bufferText, out startLine, out startColumn, out endLine, out endColumn);
						// TryGetLocation yields 1-based positions; they are shifted to 0-based
						// here, and only the start is clamped at 0.
						startLine = Math.Max(0, startLine - 1);
						startColumn = Math.Max(0, startColumn - 1);
						endLine--;
						endColumn--;
						// Without a selection end, endLine and endColumn stay -1, which rules out
						// the range selection below.
						if (!hasEnd) {
							endLine = -1;
							endColumn = -1;
						}
						// When the selection ends on a different node, only the end of that node's
						// location is kept. endNextColumn carries over only when both nodes are in
						// the same group.
						if (hasEnd && endNode != null && ((object)endNode != (object)pathNode)) {
							bool endNextColumn = nextColumn;
							if (selectedNode == null || (selectedNode.Group != endNode.Group)) {
								endNextColumn = false;
							}
							string endPath = GetNodePath(endNode, endNextColumn);
							int endStartLine, endStartColumn, endEndLine, endEndColumn;
							TryGetLocation(endPath, bufferText, out endStartLine, out endStartColumn, out endEndLine, out endEndColumn);
							endLine = (endEndLine - 1);
							endColumn = (endEndColumn - 1);
						}
					} else {
						// The JSON position is the one left by ConvertElement or
						// ComputeErrorPosition.
						startLine = FragmentParser.startLine;
						startColumn = FragmentParser.startColumn;
					}
					// The caret is set and both selections are cleared first, so each branch below
					// starts from a bare caret.
					Buffer.SelectPosition(startLine, startColumn, true);
					Buffer.ClearSelection();
					Buffer.ClearSelectionAt(1);
					string nodeText;

					// A range is selected only for non-text nodes (or next-column cells) that have
					// a valid end on or after the start line. The start moves back one column for
					// "<", two for "<?" and four for "<!--". Example: a comment found at column 10
					// is selected from column 6.
					if (selectedNode != null && (!selectedNode.IsTextNode || nextColumn) && startLine <= endLine && ((endLine >= 0) && (endColumn >= 0))) {
						int fromColumn = Math.Max(0, startColumn - 1);
						if (selectedNode.NodeType == XmlNodeType.ProcessingInstruction) {
							fromColumn = Math.Max(0, startColumn - 2);
						}
						if (selectedNode.NodeType == XmlNodeType.Comment) {
							fromColumn = Math.Max(0, startColumn - 4);
						}
						// Both line and column pairs are converted through GetCharIndexAt before
						// SetSelection.
						fromColumn = Buffer.GetCharIndexAt(startLine, fromColumn);
						endColumn = Buffer.GetCharIndexAt(endLine, endColumn);
						Buffer.SetSelection(startLine, fromColumn, endLine, endColumn);
						Buffer.SelectPosition(startLine, startColumn, true);
					} else {
						XmlTreeNode textNode = selectedNode;
						// Otherwise the node's text is looked for at the caret; TryReplaceText
						// selects it only if the buffer holds exactly that text there. JSON text
						// values are escaped first so they compare with the written string.
						if (IsJsonMode && selectedNode != null && selectedNode.IsTextNode) {
							nodeText = textNode.Name;
							nodeText = FragmentParser.EscapeJsonString(nodeText);
							TryReplaceText(nodeText, startLine, startColumn);
						} else if (textNode != null) {
							// Climbs past text markers and attribute text nodes to the first node
							// whose name can be found in the text; a null parent ends the climb
							// with nothing selected.
							while (textNode.IsTextMarker || (textNode.IsTextNode && textNode.IsAttribute)) {
								textNode = textNode.Parent;
								if (textNode == null) {
									break;
								}
							}
							if (textNode != null) {
								nodeText = textNode.Name;
								if (IsJsonMode) {
									XmlElement element = textNode.XmlNode as XmlElement;
									bool isArray;
									nodeText = FragmentParser.GetElementName(element, out isArray);
								} else if (textNode.IsTextNode) {
									if (textNode.NodeType == XmlNodeType.Element || textNode.NodeType == XmlNodeType.None) {
										// The ampersand must be escaped first, otherwise the "&"
										// inside "&lt;" and "&gt;" would be escaped a second time.
										nodeText = nodeText.Replace("&", "&amp;");
										nodeText = nodeText.Replace("<", "&lt;");
										nodeText = nodeText.Replace(">", "&gt;");
									}
								}
								// If the node's text is not at that position, the parent's name is
								// tried once.
								if (!TryReplaceText(nodeText, startLine, startColumn)) {
									textNode = textNode.Parent;
									if (textNode != null) {
										nodeText = textNode.Name;
										if (IsJsonMode) {
											XmlElement parentElement = textNode.XmlNode as XmlElement;
											bool parentIsArray;
											nodeText = FragmentParser.GetElementName(parentElement, out parentIsArray);
										}
										TryReplaceText(nodeText, startLine, startColumn);
									}
								}
							}
						}
					}
					Buffer.UpdateStatusText();
				}
			} else {
				// Empty text is applied only to a buffer never filled, and IsDirty is set so
				// Deactivate parses it.
				if (Buffer.Tag == null) {
					TryApplyText("", 0, 0, 0);
					IsDirty = true;
				}
			}
			// Tag = 1 marks the buffer as filled; both RebuildTree and Deactivate test Tag ==
			// null.
			Buffer.Tag = 1;
			TabContainer container = null;
			// The tab container is the host's grandparent; the refresh is skipped when the host is
			// not placed in one.
			Control parent = TabHost.Parent;
			if (parent != null) {
				container = (parent.Parent as TabContainer);
			}
			if (container != null) {
				container.RefreshTabs();
			}
			Buffer.ValidateDocumentAsync();
			Buffer.UpdateToolbarState();
		}

		/// <summary>
		/// Leaves the text view by parsing the buffer back into the tree. A buffer never filled is
		/// loaded from DocumentText directly, and a dirty one through a memory stream of its text.
		/// Load returning -1 is taken as success and resets the dirty flags and the change tracker.
		/// Afterwards the grid selection follows the text caret.
		/// </summary>
		internal void Deactivate(System.Windows.Forms.TabControlCancelEventArgs args)
		{
			SpanLabel.Text = "";
			hostControl.HideSearchPanel();
			if (hostControl.documentTabs != null) {
				hostControl.documentTabs.ReleaseTable(this);
			}
			if (Buffer.Tag == null) {
				System.Windows.Forms.Cursor cursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
				Load(DocumentText, null);
				UiHelper.SetCursor(cursor);
				IsDirty = true;
				ChangeTracker.Rebuild(RootNode);
				ChangeTracker.Flush();
			} else if (IsDirty) {
				// Buffers of 100,000,000 bytes or more are not parsed; the "Text" tab is selected
				// instead and a message is shown.
				if (Buffer.TextByteCount >= 100000000L) {
					SelectTabByName("Text");
					UiHelper.ShowMessage(8, TableConstants.SecondDecodedText, "File is too big for xml editor." + Environment.NewLine + (!IsJsonMode ? "You can try split/join tool in the menu" : ""), System.Windows.Forms.MessageBoxButtons.OK);
				} else {
					System.Windows.Forms.Cursor cursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
					int loadResult;
					using (System.IO.MemoryStream stream = new System.IO.MemoryStream()) {
						Buffer.WriteAllToStream(stream);
						loadResult = Load(stream, false);
					}
					if (loadResult == -1) {
						IsDirty = false;
						IsTabSwitching = false;
						ChangeTracker.Rebuild(RootNode);
						ChangeTracker.Flush();
					} else if (args != null) {
						// A failed load cancels the switch, so the text stays on screen to be mended.
						args.Cancel = true;
					}
					UiHelper.SetCursor(cursor);
				}
			}
			// Only when the switch goes on and the text is clean is the caret mapped to a tree
			// path: JSON through its cumulative offset, XML through 1-based line and column. A
			// path with matches selects that node; a null path rebuilds the grid.
			if ((args != null && !args.Cancel) || args == null) {
				if (!IsDirty) {
					int line; int column;
					Buffer.GetCaretPosition(out line, out column);
					string bufferText = "";
					Buffer.ReadAllText(ref bufferText);
					string path;
					if (IsJsonMode) {
						long offset = Buffer.GetCumulativeOffset(line, column);
						path = FragmentParser.GetNodePath(offset);
					} else {
						path = ComputePath(bufferText, line + 1, column + 1);
					}
					if (path != null) {
						if (CountMatches(path, true) != 0) {
							SetEditorText(path, null);
						}
					} else {
						RebuildGrid(false, true);
					}
				}
			}
			TabContainer container = null;
			Control parent = TabHost.Parent;
			if (parent != null) {
				container = (parent.Parent as TabContainer);
			}
			if (container != null) {
				container.RefreshTabs();
			}
			// A pending scheme reload is applied once here and its flag cleared before the grid is
			// rebuilt.
			if (Scheme.ReloadPending) {
				Scheme.ReloadPending = false;
				Scheme.ApplyTo(hostControl);
				RebuildGrid(false, true);
			}
			CloseEditor(false);
			UpdateButtonStates();
		}

		/// <summary>
		/// Reads expected.Length characters at line and column. On an exact match it moves the
		/// caret selection over the found text's display length and returns true. Empty expected
		/// text always returns false.
		/// </summary>
		internal bool TryReplaceText(string expected, int line, int column)
		{
			int length = expected.Length;
			if (length > 0) {
				var found = Buffer.GetTextSpan(line, column, length);
				if (found == expected) {
					var caretColumn = Buffer.CaretLine + Buffer.CaretCharWidth;
					Buffer.SetCaretSelection(line, caretColumn, UiHelper.GetDisplayLength(ref found));
					Buffer.ClearSelectionAt(1);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Does nothing while suppressTabEvents is set. The text view hides the grid-side tool
		/// windows and focuses the buffer. The table view hides the text search form, focuses the
		/// grid and updates the status with whether HistoryBox's text matches.
		/// </summary>
		internal void OnActivated(object sender, EventArgs e)
		{
			if (!suppressTabEvents) {
				if (hostControl != null) {
					hostControl.RefreshToolbarState();
				}
				if (IsTextView) {
					if (hostControl.documentTabs != null) {
						hostControl.documentTabs.Hide();
					}
					if (hostControl.recentFileList != null) {
						hostControl.recentFileList.Hide();
					}
					if (hostControl.tabWatcher != null) {
						hostControl.tabWatcher.Hide();
					}
					if (hostControl.xpathQueryForm != null) {
						hostControl.xpathQueryForm.Hide();
					}
					if (hostControl.tabCollection != null) {
						hostControl.tabCollection.Hide();
					}
					Buffer.Focus();
				}
				if (IsTableView) {
					if (hostControl.searchForm != null) {
						hostControl.searchForm.Hide();
					}
					Grid.Focus();
					UpdateStatus(CountMatches(HistoryBox.Text, true) > 0, 1);
				}
			}
		}

		/// <summary>
		/// Runs the next find only when the find panel holds text. An editor without a host walks
		/// the ownerDocument chain to the topmost editor and binds that panel to this grid's form.
		/// Owner is set after binding, so rebinding happens only when the owner changes.
		/// </summary>
		private void UpdateSearchPanel(bool visible)
		{
			if (hostControl != null) {
				if (hostControl.documentTabs != null && hostControl.documentTabs.GetFindText().Length > 0) {
					if (!(hostControl.documentTabs.Owner == hostControl)) {
						hostControl.documentTabs.BindWorkbook(hostControl);
						hostControl.documentTabs.Owner = hostControl;
					}
					hostControl.documentTabs.FindNextMatch(visible, false, false);
				}
			} else if (ownerDocument != null) {
				XmlGridEditor topEditor = ownerDocument;
				while (topEditor.ownerDocument != null) topEditor = topEditor.ownerDocument;

				if (topEditor.hostControl.documentTabs != null && topEditor.hostControl.documentTabs.GetFindText().Length > 0) {
					if (!(topEditor.hostControl.documentTabs.Owner == Grid.Parent)) {
						topEditor.hostControl.documentTabs.BindOwnerForm((Form)Grid.Parent, this);
						topEditor.hostControl.documentTabs.Owner = (Form)Grid.Parent;
					}
					topEditor.hostControl.documentTabs.FindNextMatch(visible, false, false);
				}
			}
		}

		/// <summary>
		/// Reruns the text search form's search with the given visibility when that form holds find
		/// text.
		/// </summary>
		public void SetHighlight(bool visible)
		{
			if (hostControl != null) {
				if (hostControl.searchForm != null && hostControl.searchForm.GetFindText().Length > 0) {
					hostControl.searchForm.RunSearch(visible, false, false);
				}
			}
		}

		#region Tools

		/// <summary>
		/// Finds the first match at or after start. On success Start is the absolute index. If
		/// nothing is found by plain search, Start stays negative and Length is 0.
		/// </summary>
		public Line MatchAt(ref string text, int start, ControlFrame options)
		{
			Line result = new Line(null);
			if (start >= text.Length) {
				return result;
			}
			if (options.UseRegex) {
				System.Text.RegularExpressions.Match match = UiHelper.MatchRegex(options.FindText, ref text, start, options);
				if (match.Success) {
					result.RegexMatch = match;
					// Start is held relative to start until it is made absolute below. A failed
					// IndexOf gives -1 - start, for example -6 at start 5, which stays negative.
					result.Start = match.Index - start;
					result.Length = match.Length;
					// A zero-length regex match is reported with Length 1.
					if (match.Length == 0) {
						result.Length = 1;
					}
				}
			} else {
				if (options.MatchCase) {
					result.Start = (text.IndexOf(options.FindText, start, System.StringComparison.Ordinal) - start);
				} else {
					result.Start = (text.IndexOf(options.FindText, start, System.StringComparison.OrdinalIgnoreCase) - start);
				}
				if (result.Start >= 0) {
					result.Length = options.FindText.Length;
				}
			}
			// WholeWord accepts only a match that covers the whole text from index 0. Example:
			// searching "id" keeps the text "id" but rejects "idx". MatchStart requires the match
			// at index 0 with start 0.
			if (options.WholeWord) {
				if (result.Start > 0 || start > 0 || result.Length < text.Length) {
					result.Start = -1;
				}
			}
			if (options.MatchStart) {
				if (result.Start > 0 || start > 0) {
					result.Start = -1;
				}
			}
			if (result.Start >= 0) {
				result.Start = (result.Start + start);
			}
			if (result.Start < 0) {
				result.Length = 0;
			}
			// for in search function to not replace already replaced things
			result.OriginalIndex = result.Start;
			result.OriginalLength = result.Length;
			return result;
		}

		/// <summary>
		/// Decides whether a node is searched at all, first by its kind and the options. JSON text
		/// is then filtered into strings and literals. Condition1 to Condition3 must each match the
		/// whole name of an ancestor at increasing depth; text markers are stepped over.
		/// </summary>
		private bool IsMatchCandidate(XmlTreeNode node, ControlFrame options)
		{
			bool candidate = false;
			Line result;
			ControlFrame subOptions = new ControlFrame(options);
			subOptions.SubSearch = true;
			subOptions.WholeWord = true;
			subOptions.InSelection = false;
			subOptions.ReplaceAll = false;
			XmlTreeNode current = node;

			if (options.SearchAttributes & !node.IsTextNode & node.IsAttribute) {
				candidate = true;
			}
			if (node.NodeType == XmlNodeType.Comment) {
				if (options.SearchComments) {
					candidate = true;
				}
				if (node.IsTextNode & options.SearchValues) {
					candidate = true;
				}
			} else {
				if (options.SearchNames & !node.IsTextNode & !node.IsAttribute) {
					candidate = true;
				}
				if (options.SearchValues & node.IsTextNode) {
					candidate = true;
				}
			}

			if (!candidate) {
				return false;
			}

			if (IsJsonMode && node.IsTextNode) {
				// When both flags are equal, all JSON text is searched if they are true and none
				// if they are false; otherwise only literals or only strings are.
				if (options.SearchStrings == options.SearchLiterals) {
					if (!options.SearchStrings) {
						return false;
					}
				} else if (options.SearchLiterals) {
					if (!FragmentParser.IsJsonLiteral(node.Name)) {
						return false;
					}
				} else {
					if (FragmentParser.IsJsonLiteral(node.Name)) {
						return false;
					}
				}
			}

			// Condition1 applies only to attribute text nodes and is tested against the node's
			// parent, or the grandparent past a text marker.
			if (options.Condition1.Length > 0) {
				if (!(node.IsTextNode && node.IsAttribute)) {
					return false;
				}
				current = current.Parent;
				var parentName = current.Name;
				if (current.IsTextMarker) {
					current = current.Parent;
					parentName = current.Name;
				}
				subOptions.FindText = options.Condition1;
				result = MatchAt(ref parentName, 0, subOptions);
				if (result.Start < 0) {
					return false;
				}
			}

			// Condition2 tests one level above where Condition1 left current, or the node's parent
			// when Condition1 is empty.
			if (options.Condition2.Length > 0) {
				current = current.Parent;
				if (current == null) {
					return false;
				}
				if (current.IsTextNode | current.IsAttribute) {
					return false;
				}
				var ancestorName = current.Name;
				if (current.IsTextMarker) {
					current = current.Parent;
					ancestorName = current.Name;
				}
				subOptions.FindText = options.Condition2;
				result = MatchAt(ref ancestorName, 0, subOptions);
				if (result.Start < 0) {
					return false;
				}
			}

			if (options.Condition3.Length > 0) {
				// Without Condition2, the extra step keeps Condition3 one level above where
				// Condition2 would have tested.
				if (options.Condition2.Length == 0) {
					current = current.Parent;
					if (current == null) {
						return false;
					}
				}
				current = current.Parent;
				if (current == null) {
					return false;
				}
				if (current.IsTextNode | current.IsAttribute) {
					return false;
				}
				var outerName = current.Name;
				if (current.IsTextMarker) {
					current = current.Parent;
					outerName = current.Name;
				}
				subOptions.FindText = options.Condition3;
				result = MatchAt(ref outerName, 0, subOptions);
				if (result.Start < 0) {
					return false;
				}
			}
			return true;
		}

		private Line FindMatch(XmlTreeNode node, int start, ControlFrame options)
		{
			var match = FindMatchCore(node, start, options);
			return match as Line ?? new Line(null);
		}

		/// <summary>
		/// Applies the selection and candidate filters, then matches the node's name, or the open
		/// cell editor's unsaved text for that node. It returns the Line only when every option
		/// filter passes and the node is shown; otherwise it returns null, which FindMatch turns
		/// into an empty Line.
		/// </summary>
		private object FindMatchCore(XmlTreeNode node, int start, ControlFrame options)
		{
			bool inSelection = false;
			if (options.InSelection) {
				inSelection = selection.IsInSelection(node);
				if (!inSelection) {
					return null;
				}
			}
			if (!IsMatchCandidate(node, options)) {
				return null;
			}

			if (start < 0) {
				start = 0;
			}
			var text = node.Name;
			if (Editor.Visible && Editor.Tag == node) {
				text = Editor.PlainText;
			}
			// A start beyond the text returns null; a start equal to its length reaches MatchAt,
			// which returns no match.
			if (text.Length < start) {
				return null;
			}
			Line result = MatchAt(ref text, start, options);
			result.Text = text;
			if (result.Start >= 0) {
				// Node is attached only when every filter passes; without it the match is
				// discarded below.
				if (!options.SkipReadOnly || node.IsEditable(node.Row, node.Column)) {
					if (!options.SkipUnmergeable || node.CanMergeWith(rootNode)) {
						if (!options.OnlyErrors || !node.IsGroupOrdered()) {
							if (!options.OnlyChanged || node.IsModified) {
								if (!options.OnlyMarked || node.IsMarked) {
									if (!options.InSelection || inSelection) {
										result.Node = node;
									}
								}
							}
						}
					}
				}
			}
			var foundNode = result.Node;
			// An operation on the nodes (search and modify) takes every match, also in the rows
			// and cells a table draws within its own lines.
			if (foundNode != null && options.Mode > 0) {
				return result;
			}
			if (foundNode != null) {
				// Otherwise a match counts only if the node is shown: a parentless first child of
				// a group, or a node with a cell or not last in the document. In that last case it
				// must also not be collapsed when it has a source index.
				if (foundNode.Parent == null && foundNode.IsFirstChildOfGroup) {
					return result;
				} else if ((foundNode.Row >= 0 && foundNode.Column >= 0) || !foundNode.IsLastInDocument) {
					if (foundNode.SourceIndex < 0 || !foundNode.IsCollapsed) {
						return result;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Searches the text view from start for the next match of options, selects it and
		/// scrolls it into view. The match's Start is then the caret offset. matchPoint is the
		/// match's place on the screen, (-1, -1) when nothing was found; the Details of the match
		/// are not valid then.
		/// </summary>
		public Line FindNext(LoadOptions start, ControlFrame options, out System.Drawing.Point matchPoint)
		{
			matchPoint = new System.Drawing.Point(-1, -1);
			// A replace takes the selection only while it is still exactly the last match and
			// MatchAt finds the same span at that place of its line under the current options;
			// the search then goes on after the inserted text.
			string lineText = Buffer.LineBuffer.GetText(AnchorMatch.Details.Line, 0, int.MaxValue, false);
			int anchorIndex = Buffer.LineBuffer.GetText(AnchorMatch.Details.Line, 0, AnchorMatch.Details.Column, false).Length;
			Line anchorCheck = MatchAt(ref lineText, anchorIndex, options);
			if (options.IsReplace && AnchorMatch.Details.IsValid && Buffer.SelectionStartPosition == AnchorMatch.Details && Buffer.CharIndex2 == AnchorMatch.Start && anchorCheck.Start == anchorIndex && anchorCheck.Length == AnchorMatch.Label.Length) {
				Line selected = new Line(null);
				selected.Start = 0;
				selected.Length = AnchorMatch.Label.Length;
				selected.RegexMatch = anchorCheck.RegexMatch;
				int replacementEnd;
				string replacement;
				ReplaceInText(AnchorMatch.Label, selected, new EditOperation(this, options), options, out replacementEnd, out replacement);
				// The replace is recorded as one step already, not as typed text.
				Context.Dispatcher.IsSuppressed = true;
				Buffer.ReplaceSelection(replacement);
				Context.Dispatcher.IsSuppressed = false;
				// The search then resumes from the end of the inserted replacement.
				start = Buffer.SelectionEndPosition;
			}
			// When BuildRenderResult finds a valid match, it is selected on its line and Start is
			// replaced with the buffer's character index.
			Line match = Buffer.BuildRenderResult(start, options);
			if (match.Details.IsValid) {
				int line = match.Details.Line;
				int column = match.Details.Column;
				Buffer.SelectPosition(line, column, match.Length, false);
				Buffer.SetSelection(line, column, line, column + match.Length);
				Buffer.Refresh();
				match.Start = (int)Buffer.CharIndex2;
				matchPoint = Buffer.PointToScreen(new System.Drawing.Point(Buffer.CaretX, Buffer.CaretY));
			}
			return match;
		}

		public Line FindNext(XmlTreeNode startNode, int start, ControlFrame options, Line previous, bool forward)
		{
			// Each call starts the search with a new empty node list.
			return FindMatch(startNode, start, options, previous, forward, new System.Collections.Generic.List<XmlTreeNode>());
		}

		private bool IsMatch(Line match)
		{
			// A match carries a node only after FindMatchCore's filters have all passed.
			var node = match.Node;
			if (node != null) {
				return true;
			}
			return false;
		}

		#endregion
	}
}
