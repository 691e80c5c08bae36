/*
 * Saves, reloads and lays out the grid editor's document, and converts between tree nodes,
 * XmlNodes and slash-separated XPath strings. Save and SaveText write the file, then
 * UpdateFilePath records the path in DocumentText and its write time in LastModified, which
 * IsChangedExternally and CheckExternalChanges later compare against. GetNodePath builds a path by
 * walking from a tree node up to the root, and SelectNode or GetNodeByPath resolve such a path
 * back to an XmlNode. Save and UpdatePathDisplay shorten a path one step at a time until it
 * resolves, then remember it for the file. The shared state is rootNode, nodeMap, lastPath,
 * namespaceManager and LastModified.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TextEditor;

namespace XmlEditor
{
	public partial class XmlGridEditor : IDisposable
	{
		/// <summary>
		/// Every path is resolved before anything is removed, so each lookup runs against the tree
		/// as it was passed in. Paths that match nothing are skipped.
		/// </summary>
		private void RemoveNodes(XmlTreeNode parent, XmlDocument document, List<string> paths)
		{
			List<XmlNode> list = new List<XmlNode>();
			int count = paths.Count;
			for (int i = 0; i < count; i++) {
				XmlTreeNode treeNode = FindNode(parent, paths[i], true);
				if (treeNode != null) {
					list.Add(treeNode.XmlNode);
				}
			}
			count = list.Count;
			for (int j = 0; j < count; j++) {
				XmlNode xmlNode = list[j];
				if (xmlNode != null) {
					XmlNode previousSibling = xmlNode.PreviousSibling;
					// If the node sits between two whitespace nodes, the whitespace before it goes
					// too, so indentation is not doubled. For example, removing <a/> from "\n
					// <a/>\n  <b/>" leaves "\n  <b/>".
					if (UiHelper.IsWhitespaceNode(previousSibling) && UiHelper.IsWhitespaceNode(xmlNode.NextSibling)) {
						xmlNode.ParentNode.RemoveChild(previousSibling);
					}
					xmlNode.ParentNode.RemoveChild(xmlNode);
				}
			}
		}

		/// <summary>
		/// Returns false in three cases: there is no rootNode, serializing fails (the message is
		/// shown), or the write fails. In JSON mode the document element is converted by
		/// FragmentParser; otherwise the Save overload serializes it and reports any error through
		/// ex.
		/// </summary>
		public bool Save(ref string path)
		{
			if (rootNode != null) {
				XmlDocument xmlDocument = (XmlDocument)rootNode.XmlNode;
				Exception ex;
				string text = "";
				if (!IsJsonMode) {
					Save(xmlDocument, out ex, ref text);
				} else {
					ex = null;
					text = FragmentParser.ConvertElement(xmlDocument.DocumentElement, null, FormatSettings);
				}
				if (ex != null) {
					UiHelper.ShowMessage(ex.Message);
					return false;
				}
				try {
					File.WriteAllText(path, text, TextEncoding);
					string fullPath = Path.GetFullPath(path);
					// A relative path is replaced by its absolute form. A path that differs from
					// the full path only in letter case is kept as given.
					if (!string.IsNullOrEmpty(fullPath) && string.Compare(path, fullPath, ignoreCase: true) != 0) {
						path = fullPath;
					}
					// The flags are cleared before UpdateFilePath, which also refreshes
					// LastModified, so the file just written is not reported as changed
					// externally.
					IsModified = false;
					HasUnsavedChanges = false;
					UpdateFilePath(path);
					// Drops the last "/step" until a prefix resolves, e.g. "/a/b[2]/c" becomes
					// "/a/b[2]" and then "/a". That prefix is stored as the file's remembered
					// path. If the box is empty or nothing resolves, nothing is stored.
					string text2 = PathTextBox.Text;
					while (text2.Length > 0) {
						if (GetNodeByPath(text2, true) != null) {
							Options.SetRecentFileXPath(path, text2, false);
							break;
						}
						int num = text2.LastIndexOf('/');
						if (num < 0) {
							text2 = "";
						} else {
							text2 = text2.Substring(0, num);
						}
					}
					return true;
				} catch {
					UiHelper.ShowSaveError(path);
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// The buffer writes the file itself and returns the path it used. When that path is
		/// non-empty and differs beyond letter case, it replaces path. Any exception shows the save
		/// error and returns false.
		/// </summary>
		public bool SaveText(ref string path)
		{
			try {
				string text = Buffer.SaveToFile(path);
				if (!string.IsNullOrEmpty(text) && string.Compare(text, path, ignoreCase: true) != 0) {
					path = text;
				}
				Buffer.IsModified = false;
				HasUnsavedChanges = false;
				Buffer.Renderer.MarkBoundaries();
				UpdateFilePath(path);
				return true;
			} catch {
				UiHelper.ShowSaveError(path);
				return false;
			}
		}

		/// <summary>
		/// DocumentText holds the current file path that the external-change checks use.
		/// LastModified is refreshed only if the file exists; otherwise it keeps its old value.
		/// </summary>
		public void UpdateFilePath(string path)
		{
			DocumentText = path;
			if (Buffer != null) {
				Buffer.FallbackText = path;
			}
			Options.AddRecentFile(path);
			if (File.Exists(path)) {
				LastModified = File.GetLastWriteTimeUtc(path);
			}
		}

		public bool IsChangedExternally()
		{
			// Any difference from the stored UTC time counts as a change, whether the file is
			// older or newer. A missing file counts as unchanged.
			if (File.Exists(DocumentText) && LastModified != File.GetLastWriteTimeUtc(DocumentText)) {
				return true;
			}
			return false;
		}

		public void CheckExternalChanges()
		{
			if (!IsChangedExternally()) {
				return;
			}
			// A minimized window is restored before the reload prompt is shown.
			if (hostControl.WindowState == FormWindowState.Minimized) {
				hostControl.WindowState = FormWindowState.Normal;
			}
			IWin32Window parentWindow = Control.FromHandle(hostControl.Handle);
			DialogResult dialogResult = UiHelper.ShowMessage(parentWindow, 16, "File Reload", "External changes have been made to file" + Environment.NewLine + "'" + DocumentText + "'" + Environment.NewLine + "Do you want to reload it?", MessageBoxButtons.YesNo);
			if (dialogResult == DialogResult.Yes) {
				LoadOptions position = null;
				if (hostControl != null) {
					TabPage tabPage = compareView.FindTab(DocumentText);
					if (tabPage != null) {
						try {
							// The caret is kept only when the file's tab shows its text view. If
							// reading the caret fails, the position stays at (0,0); if the outer
							// lookup fails, it stays null.
							DocumentTabPage documentTabs = tabPage.Controls.OfType<TabControl>().First() as DocumentTabPage;
							if (documentTabs != null && documentTabs.TabCount > 0 && documentTabs.IsTextSelected) {
								position = new LoadOptions(0, 0);
								try {
									EditorBox editorBox = documentTabs.SelectedTab.Controls.OfType<EditorBox>().First();
									editorBox.GetCaretPosition(out var line, out var column);
									position = new LoadOptions(line, column);
								} catch {
								}
							}
						} catch {
						}
					}
				}
				TabContainer tabContainer = compareView.ActiveTabs;
				XmlGridEditor activeEditor = tabContainer?.ActiveEditor;
				UiHelper.SuspendDrawing(compareView);
				// Both CompareStyle flags are forced on for the reload and then restored. The
				// active path box loses TabStop only while Load runs.
				bool previousFirst = CompareStyle.SyncLocked;
				bool previousSecond = CompareStyle.CursorAtLastEdit;
				CompareStyle.SyncLocked = true;
				CompareStyle.CursorAtLastEdit = true;
				if (activeEditor != null) {
					activeEditor.PathTextBox.TabStop = false;
				}
				Load(DocumentText, position);
				if (activeEditor != null) {
					activeEditor.PathTextBox.TabStop = true;
				}
				CompareStyle.SyncLocked = previousFirst;
				CompareStyle.CursorAtLastEdit = previousSecond;
				if (IsSplit) {
					// These are captured before the reload's follow-up work. A comparison is
					// re-run only if one existed before: a pending diff for a table comparison, or
					// an active diff for a text comparison.
					bool hasActiveDiff = compareView.ActiveDiff != null;
					bool hasPendingDiff = compareView.PendingDiff != null;
					hostControl.LayoutManager.MarkDirtyByName(DocumentText);
					if (RootNode != null) {
						ChangeTracker.Rebuild(RootNode);
						ChangeTracker.Flush();
						if (CanCompare && IsTableCompare) {
							if (hasPendingDiff) {
								compareView.Compare(true);
							}
						}
					}
					if (Buffer != null && Buffer.IsCollapsed2 && IsTextCompare) {
						if (hasActiveDiff) {
							compareView.Compare(true);
						}
					}
				}
				UiHelper.ResumeDrawing(compareView);
				if (activeEditor != null) {
					activeEditor.FocusEditor();
					if (activeEditor.Buffer != null) {
						activeEditor.Buffer.Focus();
					}
				}
			}
			// Runs whether the answer was Yes or No, so declining does not prompt again until the
			// file changes once more.
			LastModified = File.GetLastWriteTimeUtc(DocumentText);
		}

		/// <summary>
		/// A scroll bar Left below 5 means the bar sits on the grid's left side. show=true moves it
		/// left, shifting the grid right by its width when the bar is requested visible. show=false
		/// moves it back to the right edge. Each branch acts only when the bar is on the other
		/// side, so repeated calls change nothing. The grid width changes by one pixel each way.
		/// </summary>
		public void AdjustScrollBarPosition(bool show)
		{
			if (!IsEmbedded) {
				if (!show) {
					if (rowScrollBar.Left < 5) {
						rowScrollBar.Left = Grid.Right - rowScrollBar.Width + 1;
						if (Grid.Left > 5) {
							Grid.Left -= rowScrollBar.Width;
						}
						Grid.Width++;
						rowScrollBar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
					}
				} else if (rowScrollBar.Left > 5) {
					rowScrollBar.Left = Grid.Left;
					if (rowScrollBar.RequestedVisible) {
						Grid.Left += rowScrollBar.Width;
					}
					Grid.Width--;
					rowScrollBar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
				}
			}
		}

		/// <summary>
		/// In non-compact mode this builds a tab host with a "Text" page (Buffer, ValueBox, mode
		/// controls) and a "Table" page (grid, scroll bar, cell editor, path, history and namespace
		/// controls). In compact mode only the grid, scroll bar and cell editor go straight into
		/// controls. num2 is a 30-pixel bottom strip scaled by DPI, e.g. 45 at scale 1.5.
		/// </summary>
		public void InitializeControls(Control.ControlCollection controls, int top, int left, int height, int width, bool compact, bool showScrollBar)
		{
			if (!compact) {
				int num = 30;
				int num2 = (int)(num * Context.DpiScale);
				TabHost.Editor = this;
				// compact is false in this branch, so the host starts hidden. Reading Handle
				// forces its window to be created.
				TabHost.Visible = compact;
				TabHost.Size = new Size(width, height);
				_ = TabHost.Handle;
				EditorPanel textPage = new EditorPanel {
					Editor = this,
					Name = "Text",
					Text = "Text"
				};
				textPage.AttachTextLayout();
				Container = textPage;
				EditorPanel tablePage = new EditorPanel {
					Editor = this,
					Name = "Table",
					Text = "Table"
				};
				tablePage.AttachTableLayout();
				// The cell editor's window is made before this page's; Mono puts a hidden child's
				// window into its page's only if the page has one when the child is added.
				_ = tablePage.Handle;
				Grid.Location = new Point(left, top);
				// The grid leaves room for the scroll bar on the right and for the bottom strip
				// where the path, history and namespace controls are placed.
				Grid.Size = new Size(width - rowScrollBar.Width, height - num2);
				rowScrollBar.Location = new Point(Grid.Width, Grid.Top);
				rowScrollBar.Height = Grid.Height;
				rowScrollBar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
				// The bar moves to the left side only when showScrollBar and IsSplit are both
				// true.
				AdjustScrollBarPosition(showScrollBar & IsSplit);
				Editor.SetBackground(Scheme.EditBackgroundColor);
				Editor.SetForeground(Scheme.EditTextColor);
				HeaderLabel.Location = new Point(left, height - num2 + 8);
				tablePage.Controls.Add(rowScrollBar);
				tablePage.Controls.Add(Editor);
				tablePage.Controls.Add(Grid);
				tablePage.Controls.Add(HeaderLabel);
				HistoryBox.Size = new Size(width / 2, 20);
				HistoryBox.Location = new Point(HeaderLabel.Right, height - num2 + 5);
				PathTextBox.Size = new Size(width / 2 - SystemInformation.HorizontalScrollBarArrowWidth, HistoryBox.Size.Height);
				PathTextBox.Location = new Point(HeaderLabel.Right, height - num2 + 5);
				ExecuteButton.Location = new Point(HistoryBox.Right + 2, HistoryBox.Top);
				ExecuteButton.Height = HistoryBox.Height;
				ExecuteButton.Width = ExecuteButton.Height;
				CountLabel.Location = new Point(ExecuteButton.Right + 2, HistoryBox.Top + 3);
				NamespaceBox.Size = new Size(150, 20);
				NamespaceBox.Location = new Point(width - NamespaceBox.Width - 1, height - num2 + 5);
				NamespaceLabel.Location = new Point(NamespaceBox.Location.X - NamespaceLabel.Width - 5, height - num2 + 8);
				SpanLabel.Location = new Point(left + 150, height - (int)((SpanLabel.Height - 2) * Context.DpiScale));
				controls.Add(SpanLabel);
				tablePage.Controls.Add(PathTextBox);
				tablePage.Controls.Add(ExecuteButton);
				tablePage.Controls.Add(HistoryBox);
				tablePage.Controls.Add(NamespaceBox);
				tablePage.Controls.Add(CountLabel);
				tablePage.Controls.Add(NamespaceLabel);
				ValueBox.Location = new Point(left + 5, height - num2 + 8);
				ValueBox.Size = new Size((int)(width / 1.8), 20);
				Buffer.Location = new Point(left, top);
				Buffer.Size = new Size(width, height - num2);
				ModeBox.Size = new Size(150, 20);
				ModeBox.Location = new Point(width - ModeBox.Width - 1, height - num2 + 5);
				ModeLabel.Location = new Point(ModeBox.Location.X - ModeLabel.Width - 5, height - num2 + 8);
				Buffer.Initialize(this, Container, num2, ValueBox);
				Buffer.ApplyFont(Scheme.EditorFont);
				Buffer.AdjustScrollBarPosition(showScrollBar & IsSplit);
				Container.Controls.Add(ValueBox);
				Container.Controls.Add(Buffer);
				Container.Controls.Add(ModeLabel);
				Container.Controls.Add(ModeBox);
				// Adding the pages (under Mono) and selecting the table page raise tab events; the
				// flag lets handlers ignore this setup change.
				suppressTabEvents = true;
				// With HideTextTab the table page is the only page. In either case it is the last
				// page and gets selected.
				if (!Options.HideTextTab) {
					TabHost.TabPages.Add(Container);
				}
				TabHost.TabPages.Add(tablePage);
				TabHost.SelectedTab = TabHost.TabPages[TabHost.TabCount - 1];
				suppressTabEvents = false;
				controls.Add(TabHost);
			} else {
				Grid.Location = new Point(left, top);
				Grid.Size = new Size(width - rowScrollBar.Width - 1, height);
				Grid.TabStop = false;
				rowScrollBar.Location = new Point(Grid.Width + 3, Grid.Top + 1);
				rowScrollBar.Height = Grid.Height;
				Editor.SetBackground(Scheme.EditBackgroundColor);
				Editor.SetForeground(Scheme.EditTextColor);
				controls.Add(rowScrollBar);
				controls.Add(Editor);
				controls.Add(Grid);
			}
		}

		/// <summary>
		/// Returns 1 if the displayed path changed and resolved, and 0 if it was unchanged and
		/// resolved. Returns -1 if it had to be shortened or SelectNode then finds nothing;
		/// trimming to "" always gives -1, since SelectNode rejects empty paths. A null node
		/// returns 1.
		/// </summary>
		public int UpdatePathDisplay(XmlTreeNode node, bool skipFirst)
		{
			int num = 1;
			if (node != null) {
				string text = GetNodePath(node, skipFirst);
				// lastPath is updated only when the text changes, so reselecting the same node
				// does not rewrite the editor text.
				if (text != lastPath) {
					SetEditorText(text, null);
					lastPath = text;
				} else {
					num = 0;
				}
				while (text.Length > 0) {
					if (GetNodeByPath(text, true) != null) {
						Options.SetRecentFileXPath(DocumentText, text, false);
						break;
					}
					num = -1;
					int num2 = text.LastIndexOf('/');
					if (num2 < 0) {
						text = "";
					} else {
						text = text.Substring(0, num2);
					}
				}
				if (SelectNode(text) == null) {
					num = -1;
				}
			}
			return num;
		}

		/// <summary>
		/// A depth-first, pre-order search that compares XmlNode references and returns the first
		/// match.
		/// </summary>
		private XmlTreeNode FindInChildren(XmlNode xmlNode, XmlTreeNode parent)
		{
			if (parent != null) {
				foreach (XmlTreeNode child in parent.ChildrenOrEmpty) {
					if (child.XmlNode == xmlNode) {
						return child;
					}
					XmlTreeNode found = FindInChildren(xmlNode, child);
					if (found != null) {
						return found;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The cheap checks run first: start and its following siblings, then its preceding
		/// siblings. Only then is the whole tree searched from its root.
		/// </summary>
		internal XmlTreeNode FindTreeNode(XmlNode xmlNode, XmlTreeNode start)
		{
			for (XmlTreeNode current = start; current != null; current = current.NextSibling) {
				if (current.XmlNode == xmlNode) {
					return current;
				}
			}
			for (XmlTreeNode current = start.PreviousSibling; current != null; current = current.PreviousSibling) {
				if (current.XmlNode == xmlNode) {
					return current;
				}
			}
			XmlTreeNode root = start.RootNode();
			return FindInChildren(xmlNode, root);
		}

		/// <summary>
		/// Rebuilds nodeMap from scratch on every call, adding the root first and then its
		/// descendants depth-first.
		/// </summary>
		internal Dictionary<XmlNode, XmlTreeNode> BuildNodeLookup()
		{
			nodeMap = new Dictionary<XmlNode, XmlTreeNode>();
			XmlTreeNode root = RootNode;
			XmlNode xmlNode = root.XmlNode;
			if (xmlNode != null) {
				nodeMap.Add(xmlNode, root);
			}
			AddToLookup(root);
			return nodeMap;
		}

		private void AddToLookup(XmlTreeNode node)
		{
			foreach (XmlTreeNode child in node.ChildrenOrEmpty) {
				XmlNode xmlNode = child.XmlNode;
				// When several tree nodes share one XmlNode, the first one met is kept. Tree nodes
				// without an XmlNode add no key, but their children are still visited.
				if (xmlNode != null && !nodeMap.ContainsKey(xmlNode)) {
					nodeMap.Add(xmlNode, child);
				}
				AddToLookup(child);
			}
		}

		internal string GetTextPath(XmlTreeNode node)
		{
			// GetNodePath skips text nodes, so a text node's own step is added here.
			string text = GetNodePath(node, false);
			if (node.IsTextNode) {
				text += "/text()";
			}
			return text;
		}

		internal string GetNodePath(XmlTreeNode node, bool skipFirst)
		{
			return GetNodePath(node, skipFirst, out var _);
		}

		/// <summary>
		/// Walks up through Parent, prepending one step per ancestor, so the node with no Parent
		/// adds nothing. Text nodes and "&lt;Text&gt;" entries are skipped. skipFirst drops the
		/// first non-text node met. Node types other than None, comment and processing instruction
		/// give an empty step and are left out. firstNamed is the lowest node that produced a step.
		/// </summary>
		internal string GetNodePath(XmlTreeNode node, bool skipFirst, out XmlTreeNode firstNamed)
		{
			firstNamed = null;
			string text = "";
			string text2 = "";
			if (node != null) {
				if (node.IsMarked && node.IsFirstChildOfGroup && node.Group != null) {
					// For a marked first child of a group, the path is taken from the node found
					// by SourceIndex under the group's first member.
					node = node.Group.Members[0].FindChildByValue(node.SourceIndex);
				}
				while (node != null && node.Parent != null) {
					if (!node.IsTextNode && skipFirst) {
						skipFirst = false;
					} else if (!node.IsTextNode && node.Name != "<Text>") {
						text2 = "";
						if (node.NodeType != XmlNodeType.None) {
							if (node.NodeType == XmlNodeType.Comment) {
								text2 = "comment()";
							}
							if (node.NodeType == XmlNodeType.ProcessingInstruction) {
								text2 = "processing-instruction()";
							}
						} else if (node.IsAttribute) {
							// Nodes flagged IsAttribute are written as attribute steps.
							text2 = "@" + node.Name;
						} else {
							text2 = node.Name;
							// An unprefixed name under a default namespace becomes "xmlns:name".
							// SelectNode later rewrites it to a registered prefix.
							if (!text2.Contains(':') && HasDefaultNamespace(node)) {
								text2 = "xmlns:" + text2;
							}
						}
						if (text2.Length > 0) {
							if (firstNamed == null) {
								firstNamed = node;
							}
							// The position counts earlier same-name siblings, starting from
							// GroupIndex for group rows. Until a same-name sibling is seen, a
							// grouped run is skipped by jumping to its last row. The index is
							// written when the position is above zero or the node is in a group;
							// e.g. the third "item" gives "/item[3]" and a lone one gives "/item".
							// Attributes get no index.
							if (Options.TableContinuous) {
								int num = -1;
								if (!node.IsTextNode && !node.IsAttribute) {
									XmlTreeNode parent = node.Parent;
									int num2 = node.IndexInParent;
									num = 0;
									if (node.IsInGroup && node.GroupIndex >= 0) {
										num = node.GroupIndex;
										num2 = node.Group.Header.IndexInParent;
									}
									if (parent != null) {
										bool flag = false;
										for (int i = 0; i < num2; i++) {
											XmlTreeNode sibling = parent.Children[i];
											if (!sibling.IsTextNode && !sibling.IsAttribute && sibling.Name == node.Name) {
												flag = true;
												num++;
											}
											if (!flag && sibling.IsInGroup && sibling.GroupIndex >= 0) {
												sibling = sibling.Group.LastRowNode;
												i = sibling.IndexInParent;
											}
										}
									}
								}
								if (num > 0 || (num >= 0 && node.GroupIndex >= 0)) {
									text = "/" + text2 + "[" + (num + 1) + "]" + text;
								} else {
									text = "/" + text2 + text;
								}
							} else if (node.GroupIndex >= 0) {
								// Without TableContinuous, only group rows get an index, one-based
								// from GroupIndex.
								text = "/" + text2 + "[" + (node.GroupIndex + 1) + "]" + text;
							} else {
								text = "/" + text2 + text;
							}
						}
					}
					node = node.Parent;
				}
			}
			return text;
		}

		/// <summary>
		/// Builds parallel lists of local names and namespace URIs (Notes), from the node upward,
		/// stopping before rootNode. A leading "" name stands for a text node, and "" pairs
		/// separate levels. Each level also adds earlier element siblings up to the first attribute
		/// sibling. Returns null for a null node, a group's first child or a non-element node type.
		/// </summary>
		private StringLists BuildNamePath(XmlTreeNode node)
		{
			if (node != null) {
				StringLists stringLists = new StringLists();
				if (node.IsTextNode && node.XmlNode != null) {
					stringLists.Names.Add("");
					stringLists.Notes.Add(node.XmlNode.NamespaceURI);
					node = node.Parent;
				}
				if (node.IsTextMarker) {
					node = node.Parent;
				}
				if (node.IsFirstChildOfGroup || (node.NodeType != XmlNodeType.None && node.NodeType != XmlNodeType.Element)) {
					return null;
				}
				if (node.IsAttribute) {
					XmlNode xmlNode = node.XmlNode;
					if (xmlNode != null) {
						XmlAttribute xmlAttribute = node.XmlNode.Attributes[node.Name];
						stringLists.Names.Add("@" + xmlAttribute.LocalName);
						stringLists.Notes.Add(xmlAttribute.NamespaceURI);
					}
					node = node.Parent;
				}
				while (node != null) {
					if (node.IsTextMarker) {
						node = node.Parent;
					}
					XmlNode xmlNode = node.XmlNode;
					if (xmlNode != null) {
						stringLists.Names.Add(xmlNode.LocalName);
						stringLists.Notes.Add(xmlNode.NamespaceURI);
					} else if (!node.IsTextNode && node.Parent != null && node.Parent.XmlNode != null) {
						int num = node.Name.IndexOf(':');
						stringLists.Names.Add((num >= 0) ? node.Name.Substring(num + 1) : node.Name);
						stringLists.Notes.Add(node.Parent.XmlNode.NamespaceURI);
					}
					// Walks the sibling chain and stops at the first IsAttribute sibling.
					for (XmlTreeNode sibling = node.PreviousSibling; sibling != null; sibling = sibling.PreviousSibling) {
						if (sibling.IsAttribute) {
							break;
						}
						if (!sibling.IsTextNode && (sibling.NodeType == XmlNodeType.None || sibling.NodeType == XmlNodeType.Element)) {
							XmlNode siblingNode = sibling.XmlNode;
							if (siblingNode != null) {
								stringLists.Names.Add(siblingNode.LocalName);
								stringLists.Notes.Add(siblingNode.NamespaceURI);
							}
						}
					}
					node = node.Parent;
					if (node == null || node == rootNode) {
						break;
					}
					stringLists.Names.Add("");
					stringLists.Notes.Add("");
				}
				return stringLists;
			}
			return null;
		}

		private XmlNode GetNodeByPath(string path, bool required)
		{
			XmlNode xmlNode = null;
			// XPath is tried first. FindRequiredNode is the fallback, called with the caller's
			// required flag.
			xmlNode = SelectNode(path);
			if (xmlNode == null) {
				XmlTreeNode treeNode = FindRequiredNode(path, required);
				if (treeNode != null) {
					xmlNode = treeNode.XmlNode;
				}
			}
			return xmlNode;
		}

		/// <summary>
		/// An empty path or a missing rootNode gives null. When namespaceManager exists and the
		/// path has "/xmlns:" steps, the default namespace is bound to a temporary prefix for the
		/// query and removed afterwards. Any exception, such as an invalid XPath, gives null.
		/// </summary>
		private XmlNode SelectNode(string path)
		{
			XmlNode result = null;
			if (path.Length > 0 && rootNode != null) {
				XmlDocument xmlDocument = (XmlDocument)rootNode.XmlNode;
				string prefix = null;
				string namespaceUri = "";
				string defaultPrefix = "/xmlns:";
				try {
					if (namespaceManager != null) {
						if (path.Contains(defaultPrefix)) {
							namespaceUri = GetDefaultNamespace();
							if (namespaceUri != null) {
								int num = 0;
								string baseName = TableConstants.SecondDecodedText;
								prefix = baseName;
								// The base name is tried first, then the base followed by 0, 1 and
								// so on, until the prefix maps to no namespace.
								while (!string.IsNullOrEmpty(namespaceManager.LookupNamespace(prefix))) {
									prefix = baseName + num;
									num++;
								}
								namespaceManager.AddNamespace(prefix, namespaceUri);
								path = path.Replace(defaultPrefix, "/" + prefix + ":");
							}
						}
						result = xmlDocument.SelectSingleNode(path, namespaceManager);
						if (prefix != null) {
							namespaceManager.RemoveNamespace(prefix, namespaceUri);
						}
					} else {
						result = xmlDocument.SelectSingleNode(path);
					}
				} catch {
					if (prefix != null) {
						namespaceManager.RemoveNamespace(prefix, namespaceUri);
					}
					result = null;
				}
			}
			return result;
		}
	}
}
