using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Text.RegularExpressions;
using System.Security.Policy;
using Microsoft.Win32;
using System.Resources;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace XmlEditor {
	public partial class XmlGridEditor : IDisposable {

		/// <summary>
		/// Turns the selected comments back into content: comments holding markup are parsed and inserted
		/// as nodes, other comments become the text of their parent element.
		/// Returns the number of changed nodes.
		/// </summary>
		internal int FormatCommentNodes() {
			int changedCount = 0; // number of changed nodes
			bool rebuildFromRoot; // true if the tree has to be rebuilt from the root element

			if (!Scheme.CommentConversionEnabled || IsJsonMode || selection == null)
				return 0;

			rebuildFromRoot = false;
			XmlTreeNode node;
			XmlTreeNode contentNode;
			string commentText;

			System.Collections.Generic.List<XmlTreeNode> changedNodes = new System.Collections.Generic.List<XmlTreeNode>();

			PreservingXmlDocument fragmentDocument = new PreservingXmlDocument();
			fragmentDocument.XmlResolver = null;
			fragmentDocument.PreserveWhitespace = true;

			Context.Dispatcher.RecordAction(this, EditCommand.AddHandleLine, new object[] { -1 });

			System.Collections.Generic.List<XmlTreeNode> selectedNodes = GetSelectedNodes2();
			// Walks backwards so that removing an entry does not shift the entries still to be
			// visited.
			for (int index = selectedNodes.Count - 1; index >= 0; index--) {

				node = selectedNodes[index];

				// children of the root element are skipped
				if (node.Parent == RootNode) {

					selectedNodes.RemoveAt(index);

				}
				// Any comment that has a source index or belongs to a group forces a full rebuild
				// from the root after the changes.
				rebuildFromRoot |= node.SourceIndex >= 0 || node.IsInGroup && node.Group != null;
			}

			// If there's nothing to do, don't do anything
			if (selectedNodes.Count == 0)
				return 0;

			SaveEditPosition();
			NavigateImmediate(true, false);

			// Drawing stays suspended until the end of the method; an exception escaping the loop
			// would leave the grid undrawn.
			UiHelper.SuspendDrawing(Grid);

			for (int position = 0; position < selectedNodes.Count; position++) {

				node = selectedNodes[position];

				if (node.NodeType == XmlNodeType.Comment) {

					contentNode = node.FirstChildUnwrapped;

					if (contentNode != null) {

						commentText = contentNode.Name;

						bool startsWithTag = false;
						bool endsWithTag = false;

						int length = commentText.Length;
						// Only a comment whose first and last non-whitespace characters are '<'
						// and '>' is treated as markup; anything else becomes the parent's text.
						for (int first = 0; first < length; first++) {

							if (!char.IsWhiteSpace(commentText, first)) {

								if (commentText[first] != '<')
									break;

								startsWithTag = true;
								break;
							}
						}

						if (startsWithTag) {

							for (int last = length - 1; last >= 0; last--) {

								if (!char.IsWhiteSpace(commentText, last)) {

									if (commentText[last] != '>')
										break;

									endsWithTag = true;
									break;
								}
							}
						}

						if (startsWithTag && endsWithTag != false) {

							bool handled = false;

							string decodedText = DecodeDashes(commentText);

							string trimmedText = decodedText.Trim();
							// The last test makes sure the "-->" found is the closing marker, so
							// text holding more than one comment is parsed as markup instead.
							if (trimmedText.StartsWith("<!--", StringComparison.Ordinal) && trimmedText.EndsWith("-->", StringComparison.Ordinal) && trimmedText.IndexOf("-->") == trimmedText.Length - 3) {

								// a single nested comment: only its markers are removed
								contentNode.Name = decodedText.Replace("<!--", "").Replace("-->", "");
								contentNode.MarkAncestorsModified();
								ApplyNodeChanges(contentNode);

								IsModified = true;
								handled = true;
							}
							if (!handled) {
								try {
									// The text is wrapped in two elements so that markup with
									// several top-level nodes, or only text around tags, still
									// forms one well-formed document; a parse failure is swallowed
									// by the empty catch and the comment is left unchanged.
									fragmentDocument.LoadXml("<r><c>" + decodedText + "</c></r>");

									XmlNode fragmentRoot = fragmentDocument.FirstChild;
									XmlDocument document = Document;
									XmlNode importedRoot = document.ImportNode(fragmentRoot, true);

									// Importing changes the tree structure, so the rebuild from
									// the root is always needed once markup was parsed.
									rebuildFromRoot = true;

									XmlTreeNode importedTree = new XmlTreeNode(0, importedRoot, null, Changes);

									BuildNodeTree(importedTree, importedRoot, null, Changes, false, true);

									CopyNamespaceDeclarations(node, importedTree, fragmentDocument, document, namespaceManager);

									ReplaceRootNode(importedTree, true);

									XmlTreeNode targetParent = null;
									XmlTreeNode fixedSibling = null;
									XmlTreeNode sibling = null;
									bool skipMatching = false;
									bool removed = false;

									if (node.IsInGroup && node.Group != null) {

										// a comment heading a single column group keeps its place before its next sibling
										if (node.Group.Header != null && node.Group.Header.NodeType == XmlNodeType.Comment && node.Group.ColumnCount == 1 && node.SourceIndex < 0) {

											fixedSibling = node.NextSibling;
											if (fixedSibling == null)
												skipMatching = true;
										}

										targetParent = node.Parent;

										XmlTreeNode mergedNode = MergeRowSpan(node.Group, node.GroupIndex, 1);

										if (node.Group.Count == 1 && !IsLocked2) {
											DetachNode(node, mergedNode);
										}

										removed = true;

									} else if (node.SourceIndex >= 0) {

										targetParent = node.Parent;

										ApplyNodeChange(node, true, true, true);

										removed = true;
									}
									if (removed) {

										// The first child of the imported tree is the inner
										// wrapper element; its children are the nodes parsed from
										// the comment.
										XmlTreeNode wrapper = importedTree.ChildrenOrEmpty[0];

										if (targetParent.XmlNode == null) {
											targetParent.CreateMissingXmlNodes(IsJsonMode);
										}

										foreach (XmlTreeNode newChild in wrapper.ChildrenOrEmpty) {

											sibling = fixedSibling;
											if (sibling == null && !skipMatching) {
												// Without a fixed sibling, the new node goes before
												// the first existing child that matches it, so it
												// lands next to nodes of the same kind.
												foreach (XmlTreeNode candidate in targetParent.ChildrenOrEmpty) {
													if (candidate.IsSameKind(newChild)) {
														sibling = candidate;
														break;
													}
												}
											}

											if (sibling != null) {

												XmlTreeNode previous = sibling.FindSiblingWithXmlNode(true);

												// A placeholder cell is replaced outright; a real
												// sibling keeps its place and the new node is
												// inserted in front of it.
												if (sibling.IsPlaceholder) {
													targetParent.ReplaceChildNode(newChild, sibling, true);
												} else {
													targetParent.InsertChildAt(sibling.IndexInParent, newChild, false);
												}

												// The XML node must be placed explicitly because
												// inserting into the tree alone does not move it;
												// any leading whitespace goes first so the
												// indentation stays with the node.
												if (previous != null) {
													if (newChild.PrecedingXmlNode != null) {
														targetParent.XmlNode.InsertAfter(newChild.PrecedingXmlNode, previous.XmlNode);
														targetParent.XmlNode.InsertAfter(newChild.XmlNode, newChild.PrecedingXmlNode);
													} else {
														if (newChild.XmlNode != null) {
															targetParent.XmlNode.InsertAfter(newChild.XmlNode, previous.XmlNode);
															newChild.SetNodeRecursiveFlag(previous.XmlNode);
														}
													}
												} else {
													if (newChild.PrecedingXmlNode != null) {
														targetParent.XmlNode.PrependChild(newChild.PrecedingXmlNode);
														targetParent.XmlNode.InsertAfter(newChild.XmlNode, newChild.PrecedingXmlNode);
													} else {
														targetParent.XmlNode.PrependChild(newChild.XmlNode);
													}
												}

												XmlTreeNode next = newChild.NextSibling;
												if (next != null) {
													next.SetNodeRecursiveFlag(newChild.XmlNode);
												}

											} else {

												XmlTreeNode referenceNode = null;

												if (targetParent.ChildCount > 0) {
													referenceNode = targetParent.ChildrenOrEmpty[targetParent.ChildCount - 1].FindSiblingWithXmlNode(true);
												}

												targetParent.InsertChildAt(-1, newChild, false);

												if (newChild.PrecedingXmlNode != null) {

													// When the parent ends with whitespace (the
													// indentation before its closing tag), the new node
													// is put before it so the closing tag keeps its
													// indentation.
													if (UiHelper.IsWhitespaceNode(targetParent.XmlNode.LastChild)) {
														targetParent.XmlNode.InsertBefore(newChild.PrecedingXmlNode, targetParent.XmlNode.LastChild);
														targetParent.XmlNode.InsertAfter(newChild.XmlNode, newChild.PrecedingXmlNode);
													} else {
														targetParent.XmlNode.AppendChild(newChild.PrecedingXmlNode);
														targetParent.XmlNode.AppendChild(newChild.XmlNode);
													}
												} else {
													if (referenceNode != null) {
														newChild.SetNodeRecursiveFlag(referenceNode.XmlNode);
													}

													targetParent.XmlNode.AppendChild(newChild.XmlNode);
												}
											}

											targetParent.IsModified = true;
										}

										changedNodes.AddRange(wrapper.ChildrenOrEmpty);

									} else {

										// A comment that is neither grouped nor from the source is
										// merged into the tree instead of being inserted.
										GroupResult mergeResult = MergeChildNodes(node, importedTree, importedTree.ChildrenOrEmpty[0], true, null);
										changedNodes.AddRange(mergeResult.Nodes);
									}

									// count nr of changed nodes
									changedCount++;
									IsModified = true;

								} catch {
								}
							}
						} else {
							XmlTreeNode
							parent = node.Parent;
							if (parent != null && !parent.IsAttribute) {
								XmlTreeNode textChild = parent.FirstTextChild;
								if (textChild == null) {
									textChild = new XmlTreeNode();
									textChild.Name = "";
									textChild.IsTextNode = true;
									textChild.Parent = parent;
									textChild.NodeType = parent.NodeType;
									if (textChild.NodeType != XmlNodeType.None)
										textChild.IsNodeValue = true;
									// The new text child gets the index after the last existing
									// child.
									textChild.IndexInParent = parent.ChildCount;
									parent.AddChild(textChild);
								}
								// Comment text only replaces an empty, ungrouped text child;
								// existing text is never overwritten, and in that case the comment
								// is kept.
								if (textChild.Name.Length == 0 && !textChild.IsInGroup) {
									if (node.IsInGroup && node.Group != null) {
										XmlTreeNode mergedNode = MergeRowSpan(node.Group, node.GroupIndex, 1);
										if (node.Group.Count == 1 && !IsLocked2) {
											DetachNode(node, mergedNode);
										}
									} else {
										ApplyNodeChange(node, true, true, true);
									}

									textChild.Name = commentText;
									textChild.SetMarkedState(false);
									textChild.MarkAncestorsModified();
									textChild.WriteToXmlNode(Scheme, Changes, namespaceManager);
									changedCount++;
									IsModified = true;
								}
							}
						}
					}
				}
			}

			// The flag is raised around the rebuild so handlers can tell the changes come from
			// this method.
			isUpdating = true;

			if (rebuildFromRoot) {
				ReplaceRootNode(RootNode, false);
			}
			RebuildGrid(false, false);
			isUpdating = false;

			ShowCell(false);

			SelectChanged(changedNodes);

			UiHelper.ResumeDrawing(Grid);
			EndEdit();
			CloseEditor(false);

			return changedCount;
		}

		/// <summary>
		/// Adds the comment nodes at or below the given node to the list, each only once.
		/// The text node of a comment stands for its grand parent.
		/// </summary>
		private void CollectComments(XmlTreeNode node, System.Collections.Generic.List<XmlTreeNode> comments, System.Collections.Generic.HashSet<XmlTreeNode> seen) {
			if (node.NodeType == XmlNodeType.Comment) {
				if (node.IsTextNode) {
					// The text node of a comment stands for the comment's grand parent, which is
					// the node that gets collected.
					node = node.GrandParent;
				}
				// The seen set keeps a comment reached through several cells from being counted
				// twice.
				if (!seen.Contains(node)) {
					comments.Add(node);
					seen.Add(node);
				}
			} else {
				foreach (XmlTreeNode child in node.ChildrenOrEmpty) {
					CollectComments(child, comments, seen);
				}
			}
		}

		/// <summary>
		/// the comment nodes within the selected cells
		/// </summary>
		private System.Collections.Generic.List<XmlTreeNode> GetSelectedNodes2() {

			XmlTreeNode node;
			System.Collections.Generic.List<XmlTreeNode> nodes = new System.Collections.Generic.List<XmlTreeNode>();
			System.Collections.Generic.HashSet<XmlTreeNode> seen = new System.Collections.Generic.HashSet<XmlTreeNode>();

			if (selection.StartRow >= 0 && selection.StartColumn >= 0) {

				if (CanEditCurrent()) {

					node = selection.GetNode(selection.StartRow, selection.StartColumn);
					if (node.IsInGroup && !node.IsCollapsed && node.Group != null) {

						NodeGroup group = node.Group;

						// The row offset of 2 is taken from the group's first row before mapping
						// the selected rows into group indexes.
						int firstIndex = node.LayoutSource.IndexOfLine(selection.StartRow - group.Header.Row - 2);
						int lastIndex = node.LayoutSource.IndexOfLine(selection.EndRow - group.Header.Row - 2);

						for (int groupIndex = firstIndex; groupIndex <= lastIndex; groupIndex++) {
							CollectComments(node.Group.Members[groupIndex], nodes, seen);
						}

						return nodes;
					}
				}

				for (int row = selection.StartRow; row <= selection.EndRow; row++) { // for each selected row

					XmlTreeNode
					previousNode = null;

					int rowSkip = 0;
					int columnSkip = 0;

					for (int column = selection.StartColumn; column <= selection.EndColumn; column++) { // for each selected column

						if (selection.IsCellSelected(row, column)) {

							columnSkip = 0;
							node = selection.GetNode(row, column);

							// Only the cell where a node starts is handled, and a node linked to
							// the node just handled in the same row is skipped, so spanning cells
							// are counted once.
							if (node != null && node.Row == row && node.Column == column && (node.SourceNode == null || node.SourceNode != previousNode)) {

								rowSkip = Math.Max(rowSkip, node.RowSpan);
								columnSkip = node.ColumnSpan;

								// the head of a group stands for all the nodes of the group
								if (node.IsInGroup && node.GroupIndex == 0 && node.Row == row) {

									NodeGroup group = node.Group;

									foreach (XmlTreeNode member in group.Members) {
										CollectComments(member, nodes, seen);
									}

									column += columnSkip;
									continue;
								}

								// On the first selected row, a multi-row node from the source is
								// skipped because the selection starts inside it.
								if (row == selection.StartRow && node.IsInGroup && node.SourceIndex >= 0) {

									column += columnSkip;
									continue;
								}

								if (node.IsFirstChildOfGroup || node.IsAttribute || node.IsPlaceholder) {

									column += columnSkip;
									continue;
								}

								// prefer the linked comment
								XmlTreeNode linkedNode = node.SourceNode;
								if (linkedNode != null && linkedNode.SourceIndex >= 0 && linkedNode.NodeType == XmlNodeType.Comment) {
									node = linkedNode;
								}

								CollectComments(node, nodes, seen);
							}
						}

						column += columnSkip;
					}

					// skip the rows covered by cells spanning several rows
					row += rowSkip;

				}
			}

			return nodes;
		}
		private void EnsureDummyElements(System.Xml.XmlDocument document, XmlTreeNode sourceNode, bool reduceLevel) {

			// wrap the root's content in dummy elements when it is too flat to be shown as a table
			System.Xml.XmlNode root = document.DocumentElement;
			if (root != null) {

				System.Xml.XmlNode
				singleChild = null;
				int topCount;
				int childCount;
				// With more than three children the root is treated as holding several items
				// without counting them.
				if (root.ChildNodes.Count <= 3) {
					topCount = root.ChildNodes.Count;
					foreach (System.Xml.XmlNode topNode in root.ChildNodes) {
						if (UiHelper.IsWhitespaceNode(topNode)) {
							topCount--;
						} else {
							singleChild = topNode;
						}
					}
				} else {
					topCount = 2;
				}
				if (topCount == 1 && singleChild != null) {

					// A single child with attributes counts as two items, because its attributes
					// need a column of their own.
					if (singleChild.Attributes != null && singleChild.Attributes.Count > 0)
						topCount++;

					if (singleChild.ChildNodes.Count <= 3) {
						childCount = singleChild.ChildNodes.Count;
						foreach (System.Xml.XmlNode childNode in singleChild.ChildNodes) {
							if (UiHelper.IsWhitespaceNode(childNode)) {
								childCount--;
							}
						}
					} else {
						childCount = 2;
					}
				} else {
					childCount = 2;
				}
				int wrapLevels = 0;
				// Several top-level items need both a row and a column wrapper; several items
				// under one child need only a column wrapper.
				if (topCount > 1) {
					wrapLevels = 2;
				} else if (childCount > 1) {
					wrapLevels = 1;
				}

				// One wrapper level is saved when the source node is not an empty text run, or
				// when reduceLevel is asked for without a source node.
				if (sourceNode != null) {
					if (!sourceNode.IsEmptyTextRun)
						wrapLevels--;
				} else {
					if (reduceLevel)
						wrapLevels--;
				}

				System.Xml.XmlNode container = root;
				while (wrapLevels > 0) {
					System.Xml.XmlNode wrapper;
					// The outer wrapper is created first and the inner one later, so the result is
					// root, DummyRow, DummyColumn, content.
					if (wrapLevels > 1) {
						wrapper = document.CreateElement("DummyRow");
					} else {
						wrapper = document.CreateElement("DummyColumn");
					}
					// Moves every child, whitespace included, into the new wrapper before it is
					// attached to the root or to the outer wrapper.
					while (container.HasChildNodes) {
						wrapper.AppendChild(container.FirstChild);
					}
					container.AppendChild(wrapper);
					container = wrapper;
					wrapLevels--;
				}
			}
		}
		/// <summary>
		/// Loads the xml text into the document. If that fails, ampersands which don't start a known
		/// entity are escaped and loading is tried again. Returns the last error, or null on success.
		/// </summary>
		public System.Exception TryLoadXml(ref PreservingXmlDocument document, string xmlText, XmlEntityProtector entityProtector) {

			bool failed = false;
			bool hasAmpersand;
			System.Exception lastError = null;

			string text = xmlText;

			// Entity protection runs on the copy before either load, so both attempts see the same
			// protected text.
			entityProtector.TryProtectEntities(ref text);

			try {
				document.XmlResolver = null;
				document.LoadXml(text);

			} catch (System.Exception firstError) {
				lastError = firstError;
				failed = true;
			}

			if (!failed)
				return null;

			foreach (string entityName in entityProtector.builtInEntities) {

				text = text.Replace("&" + entityName, "+\uF000B" + entityName);
			}
			// If every ampersand started a known entity, escaping changes nothing and a second
			// load would fail the same way, so the first error is returned.
			hasAmpersand = text.Contains("&");

			if (!hasAmpersand)
				return lastError;

			text = text.Replace("&", "&amp;");
			// Restores the parked entity references only after the stray ampersands were escaped,
			// otherwise they would be turned into "&amp;" too.
			text = text.Replace("+\uF000B", "&");
			failed = false;
			try {
				// The document may hold a partial state from the failed first load; it is emptied
				// before the second attempt.
				document.RemoveAll();
				document.LoadXml(text);

			} catch (System.Exception secondError) {
				lastError = secondError;
				failed = true;
			}

			if (!failed)
				return null;

			return lastError;
		}

		/// <summary>
		/// Parses clipboard text that looks like XML or JSON into the given document (JSON is converted to XML).
		/// On failure the user is warned and false is returned.
		/// </summary>
		public bool PasteFromClipboard(ref PreservingXmlDocument document, string clipboardText, bool useSelectedNamespace) {
			return PasteFromClipboard(ref document, clipboardText, useSelectedNamespace, true);
		}

		/// <summary>
		/// Parses clipboard text that looks like XML or JSON into the given document (JSON is converted to XML).
		/// On failure the user is warned (if requested) and false is returned.
		/// </summary>
		public bool PasteFromClipboard(ref PreservingXmlDocument document, string clipboardText, bool useSelectedNamespace, bool showErrors) {

			string errorPrefix = "In the clipboard there is no well-formed inner part of ";

			// Drops a fixed leading marker whose length equals that of ">XiMpLe<>"; a shorter text
			// throws here, so callers must pass text that still carries the marker.
			clipboardText = clipboardText.Remove(0, ">XiMpLe<>".Length);

			int contentKind = ClassifyContent(clipboardText);

			if (contentKind == 2) { // JSON

				XmlJsonConverter converter = new XmlJsonConverter(clipboardText);

				converter.TryParse(null, FragmentParser, CanEditCurrent());

				if (!converter.HasError) {
					document = converter.Document;

					// Leading whitespace nodes are removed so that the first child is the element.
					while (document.FirstChild != null && document.FirstChild.NodeType == XmlNodeType.Whitespace) {
						document.RemoveChild(document.FirstChild);
					}

					if (!IsJsonMode) {
						ReindentChildren(document.DocumentElement, 0, FormatSettings.IndentChar, FormatSettings.IndentSize, FormatSettings.NewLine);
					}

				} else {
					if (showErrors) {
						UiHelper.ShowMessage(8, TableConstants.SecondDecodedText, errorPrefix + "json" + System.Environment.NewLine + converter.ErrorMessage, MessageBoxButtons.OK);
					}
					return false;
				}
			}

			if (contentKind == 1) { // XML
				string prefix = "";
				string namespaceUri = "";
				XmlTreeNode selectedNode;

				// The selected node's default namespace is used only if the pasted text declares
				// no default namespace of its own.
				if (useSelectedNamespace && clipboardText.IndexOf("xmlns=") < 0 && clipboardText.IndexOf("xmlns ") < 0 && selection.StartRow >= 0 && selection.StartColumn >= 0) {
					// take over the default namespace of the selected node:

					selectedNode = selection.GetNode(selection.StartRow, selection.StartColumn);
					if (selectedNode != null) {
						namespaceUri = selectedNode.GetNamespace(out prefix);
					}
				}
				string rootStart = "<root>";
				if (namespaceUri.Length > 0) {
					rootStart = "<root xmlns=\"" + namespaceUri + "\">";
				}
				// The pasted text is wrapped in one root element so that several top-level
				// elements still load as a single document.
				string wrappedText = rootStart + clipboardText + "</root>";

				System.Exception loadError = TryLoadXml(ref document, wrappedText, Changes);
				if (loadError != null) {

					if (showErrors) {
						UiHelper.ShowMessage(8, TableConstants.SecondDecodedText, errorPrefix + "xml" + System.Environment.NewLine + loadError.Message, MessageBoxButtons.OK);
					}
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Formats the text taken from the clipboard while the wait cursor is shown.
		/// </summary>
		internal bool FormatWithWaitCursor(bool insert, bool showErrors) {
			// The previous cursor is restored only on the normal path; an exception in between
			// leaves the wait cursor shown.
			System.Windows.Forms.Cursor previousCursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);

			string clipboardText = UiHelper.GetClipboardText(Context.IsAborted, Context.IsSyntaxHighlighted);

			SaveEditPosition();

			bool result = FormatDocument(ref clipboardText, insert, new MergeOptions(), true, false, showErrors);

			CloseEditor(false);

			UiHelper.SetCursor(previousCursor);
			return result;
		}

		private bool FormatDocument(ref string text, bool insert, MergeOptions options, bool formatAll) {
			return FormatDocument(ref text, insert, options, formatAll, false, true);
		}

		/// <summary>
		/// Pastes text at the selection. Text that a grid did not copy as markup (it lacks the
		/// NamespaceTagWrapper line) fills the selected cells one field per cell, compact with
		/// formatAll. Markup is parsed (JSON is turned into XML) and taken into the document:
		/// without insert it is laid over the selected cells as far as they match it; with insert,
		/// or when nothing matched, its nodes go in as siblings after the current node, or after
		/// the last node of its table with atEnd. Returns false when nothing could be pasted.
		/// </summary>
		private bool FormatDocument(ref string text, bool insert, MergeOptions options, bool formatAll, bool atEnd, bool showErrors) {
			if (text == null || text.Length == 0 || rootNode == null)
				return false;

			if (!text.StartsWith(TableConstants.NamespaceTagWrapper, System.StringComparison.Ordinal)) {
				XmlTreeNode table = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);
				if (options.TargetColumn.Length > 0 && table != null && table.Group != null)
					return MergeRows(text, table.Group, options);
				NavigateImmediate(false, true);
				PasteText(text, formatAll);
				IsModified = true;
				ReplaceRootNode(rootNode, false);
				RebuildGrid(false, true);
				ShowCell(false);
				EndEdit();
				return true;
			}

			XmlTreeNode current = null;
			if (selection.CurrentRow >= 0 && selection.StartColumn >= 0)
				current = selection.GetNode(selection.CurrentRow, selection.StartColumn);
			if (current == null)
				return false;

			PreservingXmlDocument document = new PreservingXmlDocument();
			document.PreserveWhitespace = true;
			document.XmlResolver = null;
			if (!PasteFromClipboard(ref document, text, true, showErrors))
				return false;

			NavigateImmediate(false, true);
			XmlDocument target = Document;
			XmlNode importedRoot = target.ImportNode(document.DocumentElement, true);
			XmlTreeNode importedTree = new XmlTreeNode(0, importedRoot, null, Changes);
			BuildNodeTree(importedTree, importedRoot, null, Changes, false, true);
			CopyNamespaceDeclarations(current, importedTree, document, target, namespaceManager);
			ReplaceRootNode(importedTree, true);

			XmlTreeNode focusNode = null;
			bool pasted = !insert && TryMatchNodes(importedTree, true, out focusNode);
			if (!pasted) {
				// The nodes go in after the current node, which for a table row is the last row
				// of its table when atEnd is set.
				XmlTreeNode anchor = current;
				while (anchor != null && (anchor.IsAttribute || anchor.IsTextNode || anchor.XmlNode == null || anchor.XmlNode.ParentNode == null || anchor.XmlNode is XmlDocument))
					anchor = anchor.Parent;
				if (anchor != null && anchor.XmlNode.ParentNode is XmlElement) {
					if (atEnd && anchor.IsInGroup && anchor.Group != null && anchor.Group.Count > 0)
						anchor = anchor.Group.Members[anchor.Group.Count - 1];
					XmlNode reference = anchor.XmlNode;
					XmlNode parent = reference.ParentNode;
					XmlNode whitespace = UiHelper.IsWhitespace(anchor.PrecedingXmlNode) ? anchor.PrecedingXmlNode : null;
					foreach (XmlNode child in importedRoot.ChildNodes.Cast<XmlNode>().ToList()) {
						if (UiHelper.IsWhitespace(child))
							continue;
						if (whitespace != null) {
							reference = parent.InsertAfter(whitespace.CloneNode(true), reference);
						}
						reference = parent.InsertAfter(child, reference);
						pasted = true;
					}
				}
				if (pasted) {
					UpdateDocument();
				}
			}

			if (pasted) {
				IsModified = true;
				ReplaceRootNode(rootNode, false);
				RebuildGrid(false, true);
				if (focusNode != null)
					ApplyCell(focusNode, false, true, true, false);
				else
					ShowCell(false);
			} else {
				ReplaceRootNode(rootNode, false);
				RebuildGrid(false, true);
			}
			EndEdit();
			return pasted;
		}

		/// <summary>
		/// Merges the lines of text, fields in the order of the table's columns, into the table of
		/// group as options ask: a line whose field in the target column equals (in the case chosen)
		/// the value of rows of the table updates those rows, any other line is added as a row after
		/// the table's last row when new values are allowed. Each row updated or added counts in the
		/// group's ReplaceCount.
		/// </summary>
		private bool MergeRows(string text, NodeGroup group, MergeOptions options) {
			int target = group.IndexOf(options.TargetColumn, options.IsAttribute);
			if (target < 0)
				return false;

			NavigateImmediate(false, true);
			string separator = Options.UseSeparatorPaste && Options.SeparatorPasteText.Length > 0 ? Options.SeparatorPasteText : "\t";
			int count = group.ReplaceCount;
			XmlNode last = group.LastRowNode.XmlNode;
			foreach (string line in text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
				string[] values = line.Split(new string[] { separator }, StringSplitOptions.None).Select(field => UiHelper.DecodeCellText(field, Options.UseSeparatorCopy)).ToArray();
				if (target >= values.Length)
					continue;
				bool matched = false;
				foreach (XmlTreeNode member in group.Members) {
					XmlNode key = FindColumnXml((XmlElement)member.XmlNode, group.Keys[target], false);
					if (key != null && string.Equals(key.InnerText, values[target], options.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase)) {
						SetColumnValues((XmlElement)member.XmlNode, group, values, false);
						matched = true;
						group.ReplaceCount++;
					}
				}
				if (!matched && options.AllowNewValues) {
					XmlElement added = (XmlElement)last.CloneNode(true);
					SetColumnValues(added, group, values, true);
					if (UiHelper.IsWhitespace(last.PreviousSibling))
						last = last.ParentNode.InsertAfter(last.PreviousSibling.CloneNode(true), last);
					last = last.ParentNode.InsertAfter(added, last);
					group.ReplaceCount++;
				}
			}
			if (group.ReplaceCount > count) {
				IsModified = true;
				UpdateDocument();
			}
			ReplaceRootNode(rootNode, false);
			RebuildGrid(false, true);
			ShowCell(false);
			EndEdit();
			return group.ReplaceCount > count;
		}

		/// <summary>
		/// Writes values, one per column of group in order, into the row; with clear, the columns
		/// past the values are emptied.
		/// </summary>
		private static void SetColumnValues(XmlElement row, NodeGroup group, string[] values, bool clear) {
			for (int i = 0; i < group.ColumnCount; i++) {
				string value = i < values.Length ? values[i] : null;
				if (value != null || clear)
					FindColumnXml(row, group.Keys[i], true).InnerText = value ?? "";
			}
		}

		/// <summary>
		/// The attribute or child element of row that holds the column of key (the row itself for
		/// the text column), made when create is set and it is missing; otherwise null then.
		/// </summary>
		private static XmlNode FindColumnXml(XmlElement row, XmlTreeNode key, bool create) {
			if (key.IsAttribute)
				return row.GetAttributeNode(key.Name) ?? (create ? row.Attributes.Append(row.OwnerDocument.CreateAttribute(key.Name)) : null);
			if (key.Name == "<Text>")
				return row;
			return row[key.Name] ?? (create ? row.AppendChild(row.OwnerDocument.CreateElement(key.Name, row.NamespaceURI)) : null);
		}
	}

}
