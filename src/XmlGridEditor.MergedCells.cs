/*
 * Splices merged tree nodes and their XML into a parent node, and walks the grid selection to
 * gather the nodes, rows and cells it covers or the flags they carry. RebuildMergedNodes rebuilds
 * the parent's child list in order. It moves each source's XML children into the parent's XML
 * after the last inserted node and keeps whitespace nodes from doubling. CollectMergedCells and
 * ScanMergeFlags share one walk over editor.selection: each visits only the top-left cell of a
 * span, swaps in the group member laid out on that row, and skips the rows and columns the span
 * covers. CollectVisibleCells filters the parallel lists that CollectRows fills for the cell pass.
 */
namespace XmlEditor {
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Xml;

	public partial class XmlGridEditor : IDisposable {
		/// <summary>
		/// mergedNodes and mergedXml are parallel. editRows and spacerFlags give, for each merged
		/// node, the existing child it goes after, or before when the flag is set. All entries are
		/// treated as children of editRows[0].Parent. An empty editRows returns with no change;
		/// otherwise the parent's Children list is replaced.
		/// </summary>
		private void RebuildMergedNodes(List<XmlTreeNode> mergedNodes, List<XmlNode> mergedXml, List<XmlTreeNode> editRows, List<bool> spacerFlags, XmlGridEditor editor) {
			bool fake = false;
			int editRowsCount = editRows.Count;
			if (editRowsCount == 0) {
				return;
			}
			XmlTreeNode node = editRows[0].Parent;
			if (node.XmlNode == null) {
				// The parent needs an XmlNode to serve as root for the PrependChild and
				// InsertAfter calls below.
				node.CreateMissingXmlNodes(IsJsonMode);
			}
			XmlNode root = node.XmlNode;
			_ = node.PrecedingXmlNode;
			List<XmlTreeNode> children = node.ChildrenOrEmpty;
			int cellCount = node.ChildCount;
			int editRowPass = 0;
			int[] rowStarts = new int[editRowsCount];
			int[] rowKeys = new int[editRowsCount];
			int[] rowOrder = new int[editRowsCount];
			XmlTreeNode lhsRow = null;
			bool lhsSpacer = false;
			int rowPass;
			XmlTreeNode editRow;
			// Groups consecutive entries with the same row and spacer flag into runs. rowStarts
			// holds where each run begins in mergedNodes and rowKeys holds the child index the run
			// follows. A spacer run subtracts one so it lands before its row: a spacer at child 4
			// gets key 3, and one at child 0 gets -1.
			for (rowPass = 0; rowPass < editRowsCount; rowPass++) {
				editRow = editRows[rowPass];
				fake = spacerFlags[rowPass];
				if (editRow != lhsRow || fake != lhsSpacer) {
					rowStarts[editRowPass] = rowPass;
					rowOrder[editRowPass] = editRowPass;
					rowKeys[editRowPass] = editRow.IndexInParent - (fake ? 1 : 0);
					lhsRow = editRow;
					lhsSpacer = fake;
					editRowPass++;
				}
			}
			if (editRowPass > 1) {
				// Sorts runs by key, carrying each run's creation index in rowOrder. The next pass
				// swaps an adjacent pair with equal keys when their creation order came out
				// reversed.
				Array.Sort<int, int>(rowKeys, rowOrder, 0, editRowPass);
				int previousKey = rowKeys[0];
				for (int i = 1; i < editRowPass; i++) {
					int currentKey = rowKeys[i];
					if (previousKey == currentKey && rowOrder[i] < rowOrder[(i - 1)]) {
						int swap = rowOrder[i];
						rowOrder[i] = rowOrder[(i - 1)];
						rowOrder[(i - 1)] = swap;
					}
					previousKey = currentKey;
				}
			}
			List<XmlTreeNode> merged = new List<XmlTreeNode>();
			// insertMarker is the XML node last placed in root and is handed to
			// SetNodeRecursiveFlag. lastInserted is the anchor for the next InsertAfter and may be
			// a whitespace node. lastElement is the non-whitespace node before it.
			XmlNode insertMarker = null;
			XmlNode pendingMarker = null;
			XmlNode lastInserted = null;
			XmlNode lastElement = null;
			bool lastIsWhitespace = false;
			int consumed = 0;
			int targetIndex = 0;
			int takeCount;
			for (int i = 0; i < editRowPass; i++) {
				int order = rowOrder[i];
				int start = rowStarts[order];
				int end = ((order + 1 < editRowPass) ? rowStarts[(order + 1)] : editRowsCount);
				targetIndex = rowKeys[i];
				// Copies existing children up to and including the target: with consumed 2 and key
				// 4, takeCount is 3 (children 2, 3, 4). A later run with the same key gets 0 and
				// copies nothing.
				takeCount = targetIndex - consumed + 1;
				if (takeCount > 0) {
					int rangeEnd = consumed + takeCount;
					XmlTreeNode adjacent;
					// The marker left by the previous run goes to the first existing row in the
					// range about to be copied.
					if (pendingMarker != null) {
						adjacent = FindAdjacentRow(children, consumed, rangeEnd);
						if (adjacent != null) {
							adjacent.SetNodeRecursiveFlag(pendingMarker);
						}
					}
					// A negative result drops merged's last entry and copies the full range;
					// otherwise that many leading children are skipped.
					int overlap = CompareWithLast(merged, children[consumed]);
					if (overlap < 0) {
						merged.RemoveAt(merged.Count - 1);
						overlap = 0;
					}
					merged.AddRange(children.GetRange(consumed + overlap, takeCount - overlap));
					adjacent = FindAdjacentRow(merged, merged.Count, merged.Count - rangeEnd);
					// A found row's XML node becomes the anchor, or the whitespace node right
					// after it, so new XML follows that formatting.
					if (adjacent != null) {
						lastInserted = adjacent.XmlNode;
						lastElement = lastInserted;
						XmlNode nextSibling = lastInserted.NextSibling;
						if (UiHelper.IsWhitespaceNode(nextSibling)) {
							lastInserted = nextSibling;
							lastIsWhitespace = true;
						}
						else {
							lastIsWhitespace = false;
						}
						insertMarker = lastInserted;
					}
					pendingMarker = null;
				}
				// The same overlap check shifts the run's start in mergedNodes.
				int skip = CompareWithLast(merged, mergedNodes[start]);
				if (skip < 0) {
					merged.RemoveAt(merged.Count - 1);
					skip = 0;
				}
				start += skip;
				for (int j = start; j < end; j++) {
					XmlNode source = mergedXml[j];
					XmlTreeNode mergedNode = mergedNodes[j];
					int childCount = source.ChildNodes.Count;
					int firstIndex = 0;
					// A merged node without XML children only joins the tree list; nothing moves
					// into root.
					if (source.ChildNodes.Count == 0) {
						merged.Add(mergedNode);
					}
					else {
						// Nothing has been placed yet, so the XML goes at the start of root.
						if (lastInserted == null) {
							// Root's leading whitespace becomes the anchor, and a leading
							// whitespace child of source is skipped through firstIndex 1.
							if (UiHelper.IsWhitespaceNode(root.FirstChild)) {
								if (UiHelper.IsWhitespaceNode(source.FirstChild)) {
									firstIndex = 1;
								}
								insertMarker = root.FirstChild;
								lastInserted = insertMarker;
								lastElement = null;
								lastIsWhitespace = true;
							}
							else {
								// Under a document root, source's leading whitespace is removed
								// before its first child is taken.
								if (root.NodeType == XmlNodeType.Document) {
									while (UiHelper.IsWhitespaceNode(source.FirstChild)) {
										source.RemoveChild(source.FirstChild);
										childCount--;
									}
								}
								insertMarker = source.FirstChild;
								lastInserted = insertMarker;
								lastIsWhitespace = UiHelper.IsWhitespaceNode(lastInserted);
								lastElement = (lastIsWhitespace ? null : lastInserted);
								// PrependChild moves that child out of source, so childCount drops
								// by one and later indexes count only the children left.
								if (insertMarker != null) {
									root.PrependChild(insertMarker);
									childCount--;
								}
							}
						}
						else if (UiHelper.IsWhitespaceNode(source.FirstChild)) {
							if (lastIsWhitespace) {
								firstIndex = 1;
								if (root.LastChild == lastInserted && lastElement != null) {
									insertMarker = source.FirstChild;
									lastInserted = lastElement;
									firstIndex = 0;
								}
							}
							else {
								insertMarker = source.FirstChild;
							}
						}
						// A grouped node joins the group of the merged node before it, or else of
						// the existing child after the target, if that node is of the same kind
						// and grouped. Once joined, a GroupIndex of 0 becomes 1 and placeholder
						// children are removed.
						if (mergedNode.IsInGroup) {
							XmlTreeNode previous = null;
							XmlTreeNode following = null;
							if (merged.Count > 0) {
								previous = merged[merged.Count - 1];
							}
							if (targetIndex + 1 < cellCount) {
								following = children[targetIndex + 1];
							}
							bool matchedPrevious = false;
							bool matched = false;
							if (previous != null && previous.IsSameKind(mergedNode) && previous.IsInGroup) {
								mergedNode.Group = previous.Group;
								matched = true;
								matchedPrevious = true;
							}
							if (following != null && !matchedPrevious && following.IsSameKind(mergedNode) && following.IsInGroup) {
								mergedNode.Group = following.Group;
								matched = true;
							}
							if (matched) {
								if (mergedNode.GroupIndex == 0) {
									mergedNode.GroupIndex = 1;
								}
								for (int k = mergedNode.ChildCount - 1; k >= 0; k--) {
									if (mergedNode.ChildrenOrEmpty[k].IsPlaceholder) {
										mergedNode.RemoveChildAt(k);
									}
								}
							}
						}
						merged.Add(mergedNode);
						// A node whose own XML is the marker gets null; any other node gets the
						// marker.
						if (mergedNode.XmlNode == insertMarker) {
							mergedNode.SetNodeRecursiveFlag(null);
						}
						else {
							mergedNode.SetNodeRecursiveFlag(insertMarker);
						}
						// Source's trailing whitespace is left out when the anchor is already
						// followed by whitespace.
						if (UiHelper.IsWhitespaceNode(source.ChildNodes[childCount - 1]) && UiHelper.IsWhitespaceNode(lastInserted.NextSibling)) {
							childCount--;
						}
						int lastIndex = childCount - 1;
						// The anchor is captured before lastInserted moves to source's last kept
						// child, which the next merged node will follow.
						XmlNode anchor = lastInserted;
						if (lastIndex >= 0) {
							insertMarker = source.ChildNodes[lastIndex];
							lastInserted = source.ChildNodes[lastIndex];
						}
						lastIsWhitespace = UiHelper.IsWhitespaceNode(lastInserted);
						lastElement = (lastIsWhitespace ? source.ChildNodes[lastIndex - 1] : lastInserted);
						// InsertAfter moves each child out of source, so going from the highest
						// index down keeps the lower indexes valid. Inserting each child after the
						// same anchor keeps source order: for [ws, A, ws] with firstIndex 1, the
						// result is anchor, A, ws.
						for (int l = lastIndex; l >= firstIndex; l--) {
							root.InsertAfter(source.ChildNodes[l], anchor);
						}
					}
				}
				// The run's final marker passes to the next existing row copied after it.
				pendingMarker = insertMarker;
				consumed += takeCount;
			}
			// Copies the children after the last run, applying the pending marker and the same
			// overlap check.
			takeCount = cellCount - consumed;
			if (takeCount > 0) {
				if (pendingMarker != null) {
					XmlTreeNode tail = FindAdjacentRow(children, consumed, cellCount);
					if (tail != null) {
						tail.SetNodeRecursiveFlag(pendingMarker);
					}
				}
				int tailOverlap = CompareWithLast(merged, children[consumed]);
				if (tailOverlap < 0) {
					merged.RemoveAt(merged.Count - 1);
					tailOverlap = 0;
				}
				merged.AddRange(children.GetRange(consumed + tailOverlap, takeCount - tailOverlap));
			}
			// Renumbers children by their new positions. Row and Column become -1, so grid
			// positions must be assigned again.
			int count = merged.Count;
			for (int m = 0; m < count; m++) {
				merged[m].IndexInParent = m;
				merged[m].Parent = node;
				merged[m].Row = -1;
				merged[m].Column = -1;
			}
			node.Children.Clear();
			node.Children = merged;
		}

		/// <summary>
		/// Fills nodes and nodeParents, the four parallel row lists, or cells, according to the
		/// three collect flags. It returns at once if none of these flags is set or there is no
		/// selection.
		/// </summary>
		public void CollectMergedCells(XmlGridEditor editor, bool includeAll, bool collectNodes, bool collectRows, bool collectCells, bool visibleOnly, ref List<XmlTreeNode> nodes, ref List<XmlTreeNode> nodeParents, ref List<XmlTreeNode> rows, ref List<XmlTreeNode> rowTargets, ref List<XmlTreeNode> rowLinks, ref List<bool> rowSubstitutes, ref List<XmlTreeNode> cells, ref bool changed) {
			if (!(collectNodes | collectRows | collectCells)) {
				return;
			}
			bool fake = false;
			GridModel dgrid = editor.selection;
			if (dgrid == null) {
				return;
			}
			FlowState report = editor.Analyzer;
			List<XmlTreeNode> scratchNodes = new List<XmlTreeNode>();
			List<XmlTreeNode> scratchTargets = new List<XmlTreeNode>();
			List<XmlTreeNode> scratchLinks = new List<XmlTreeNode>();
			List<bool> scratchFlags = new List<bool>();
			if (dgrid.StartRow >= 0 && dgrid.StartColumn >= 0) {
				int firstRow = dgrid.StartRow;
				int lastRow = dgrid.EndRow;
				// Limits the walk to displayed rows plus ten on each side: offset 100 with 30
				// displayed rows gives rows 90 to 140.
				if (visibleOnly) {
					firstRow = Math.Max(firstRow, editor.RowOffset - 10);
					lastRow = Math.Min(lastRow, editor.RowOffset + editor.Grid.DisplayedRowCount(true) + 10);
				}
				for (int row = firstRow; row <= lastRow; row++) {
					XmlTreeNode lastNode = null;
					int rowSkip = 0;
					for (int column = dgrid.StartColumn; column <= dgrid.EndColumn; column++) {
						if (!dgrid.IsCellSelected(row, column)) {
							continue;
						}
						XmlTreeNode cell = dgrid.GetNode(row, column);
						if (cell == null) {
							continue;
						}
						// Only a cell's top-left position is handled; positions covered by a span
						// starting elsewhere are skipped below.
						bool isRowStart = cell.Row == row;
						bool isColumnStart = cell.Column == column;
						int columnSpan = cell.ColumnSpan;
						int rowSpan = cell.RowSpan;
						// Under an expanded header with a layout, the layout line for this row is
						// looked up, counting from two rows below the header. If this row is the
						// line's top, the member on that line stands in. Its column span is the
						// layout's column count and its row span is the line height minus one.
						if (cell.IsInGroup && isColumnStart) {
							XmlTreeNode lead = cell.Group.Header;
							if (lead != null) {
								TextLayout layout = lead.LayoutSource;
								if (!lead.IsCollapsed && layout != null) {
									Rectangle rect = layout.GetBounds(row - lead.Row - 2, -1, -1, -1);
									int top = rect.Top;
									int layoutRow = lead.Row + 2 + top;
									if (row == layoutRow) {
										int index = layout.IndexOfLine(row - lead.Row - 2);
										cell = cell.Group.Members[index];
										columnSpan = layout.ColumnCount;
										rowSpan = layout.LineHeights[index] - 1;
										isRowStart = true;
									}
								}
							}
						}
						if (!isRowStart) {
							continue;
						}
						if (isColumnStart) {
							// rowSkip keeps the tallest span in the row so the outer loop can jump
							// past the rows it covers.
							if (rowSpan > rowSkip) {
								rowSkip = rowSpan;
							}
							if (cell.Parent == lastNode && lastNode != null) {
								continue;
							}
							lastNode = cell;
							// A marked cell with a source index on the first selected row is not
							// collected and ends this row's scan.
							if (row == dgrid.StartRow && cell.IsMarked && cell.SourceIndex >= 0) {
								column = dgrid.EndColumn;
							}
							else if (!cell.IsFirstChildOfGroup) {
								if (cell.IsInGroup && cell.GroupIndex == 0 && cell.Row == row) {
									// A collapsed group in a visible-only walk adds just a row
									// entry. This happens only when the report has read the group
									// but not the cell's parent and holds a link for it.
									if (visibleOnly && cell.IsCollapsed) {
										if (collectRows && report.IsRead<NodeGroup>(cell.Group) && cell.Parent != null && !report.IsRead<XmlTreeNode>(cell.Parent)) {
											XmlTreeNode link = report.GetLink<NodeGroup>(cell.Group);
											if (link != null) {
												bool substitute = report.CanSubstitute(cell, report.Owner, link);
												rows.Add(cell);
												rowTargets.Add(cell);
												rowLinks.Add(link);
												rowSubstitutes.Add(substitute);
											}
										}
									}
									else
									{
										// Each member of the group is collected as a single cell
										// would be.
										XmlTreeNode[] groupNodes = cell.Group.Members.ToArray();
										foreach (XmlTreeNode groupNode in groupNodes) {
											if (collectNodes) {
												CollectVisibleNodes(report, groupNode, includeAll, visibleOnly, ref nodes, ref nodeParents, ref changed);
											}
											if (collectRows) {
												editor.CollectRows(report, groupNode, visibleOnly, ref rows, ref rowTargets, ref rowLinks, ref rowSubstitutes, ref changed);
											}
											if (collectCells) {
												// Cells come from scratch lists that CollectRows
												// fills without the visible-only limit, then
												// CollectVisibleCells filters them. Passing fake
												// keeps this pass from setting changed.
												scratchNodes.Clear();
												scratchTargets.Clear();
												scratchLinks.Clear();
												scratchFlags.Clear();
												editor.CollectRows(report, groupNode, false, ref scratchNodes, ref scratchTargets, ref scratchLinks, ref scratchFlags, ref fake);
												CollectVisibleCells(scratchNodes, scratchTargets, ref cells);
											}
										}
									}
								}
								else {
									if (collectNodes) {
										CollectVisibleNodes(report, cell, includeAll, visibleOnly, ref nodes, ref nodeParents, ref changed);
									}
									if (collectRows) {
										editor.CollectRows(report, cell, visibleOnly, ref rows, ref rowTargets, ref rowLinks, ref rowSubstitutes, ref changed);
									}
									if (collectCells) {
										scratchNodes.Clear();
										scratchTargets.Clear();
										scratchLinks.Clear();
										scratchFlags.Clear();
										editor.CollectRows(report, cell, false, ref scratchNodes, ref scratchTargets, ref scratchLinks, ref scratchFlags, ref fake);
										CollectVisibleCells(scratchNodes, scratchTargets, ref cells);
									}
								}
								// Skips the covered columns: with the loop increment, column 3
								// with span 2 resumes at column 6. First children of a group do
								// not skip.
								column += columnSpan;
							}
						}
					}
					// Same jump for rows: row 5 with rowSkip 2 resumes at row 8.
					row += rowSkip;
				}
			}
		}

		/// <summary>
		/// Runs the same selection walk with no visible-only limit and ORs the first two flags from
		/// CollectFlags. It returns once both are set, so canWrite then covers only cells seen so
		/// far. canWrite starts true and is ANDed with CanWriteNode outside the group-lead branch.
		/// </summary>
		public void ScanMergeFlags(XmlGridEditor editor, out bool hasFirstFlag, out bool hasSecondFlag, ref bool canWrite) {
			canWrite = true;
			hasFirstFlag = false;
			hasSecondFlag = false;
			GridModel dgrid = editor.selection;
			if (dgrid == null) {
				return;
			}
			bool firstFlag, secondFlag, thirdFlag;
			FlowState report = editor.Analyzer;
			if (dgrid.StartRow >= 0 && dgrid.StartColumn >= 0) {
				int firstRow = dgrid.StartRow;
				int lastRow = dgrid.EndRow;
				for (int end = lastRow, row = firstRow; row <= end; row++) {
					XmlTreeNode lastNode = null;
					int rowSkip = 0;
					for (int i = dgrid.StartColumn; i <= dgrid.EndColumn; i++) {
						if (!dgrid.IsCellSelected(row, i)) {
							continue;
						}
						XmlTreeNode cell = dgrid.GetNode(row, i);
						if (cell == null) {
							continue;
						}
						bool isRowStart = cell.Row == row;
						bool isColumnStart = cell.Column == i;
						int columnSpan = cell.ColumnSpan;
						int rowSpan = cell.RowSpan;
						if (cell.IsInGroup && isColumnStart) {
							XmlTreeNode lead = cell.Group.Header;
							if (lead != null) {
								TextLayout layout = lead.LayoutSource;
								if (!lead.IsCollapsed && layout != null) {
									Rectangle rect = layout.GetBounds(row - lead.Row - 2, -1, -1, -1);
									int top = rect.Top;
									int layoutRow = lead.Row + 2 + top;
									if (row == layoutRow) {
										int index = layout.IndexOfLine(row - lead.Row - 2);
										cell = cell.Group.Members[index];
										columnSpan = layout.ColumnCount;
										rowSpan = layout.LineHeights[index] - 1;
										isRowStart = true;
									}
								}
							}
						}
						if (!isRowStart) {
							continue;
						}
						if (isColumnStart) {
							if (rowSpan > rowSkip) {
								rowSkip = rowSpan;
							}
							if (cell.Parent == lastNode && lastNode != null) {
								continue;
							}
							lastNode = cell;
							if (row == dgrid.StartRow && cell.IsMarked && cell.SourceIndex >= 0) {
								i = dgrid.EndColumn;
							}
							else if (!cell.IsFirstChildOfGroup) {
								if (cell.IsInGroup && cell.GroupIndex == 0 && cell.Row == row) {
									// Group members are checked for flags only, not for
									// writability.
									XmlTreeNode[] groupNodes = cell.Group.Members.ToArray();
									foreach (XmlTreeNode groupNode in groupNodes) {
										report.CollectFlags(groupNode, out firstFlag, out secondFlag, out thirdFlag);
										hasFirstFlag = (hasFirstFlag || firstFlag);
										hasSecondFlag = (hasSecondFlag || secondFlag);
										if (hasFirstFlag && hasSecondFlag) {
											return;
										}
									}
								}
								else {
									report.CollectFlags(cell, out firstFlag, out secondFlag, out thirdFlag);
									hasFirstFlag = (hasFirstFlag || firstFlag);
									hasSecondFlag = (hasSecondFlag || secondFlag);
									if (canWrite) {
										canWrite = (canWrite & cell.CanWriteNode(report.IsRead<XmlTreeNode>(cell)));
									}
									if (hasFirstFlag) {
										if (hasSecondFlag) {
											return;
										}
									}
								}
								i += columnSpan;
							}
						}
					}
					row += rowSkip;
				}
			}
		}

		/// <summary>
		/// nodes and targets are parallel. A node is kept when it is its own target, or when it is
		/// a text node whose parent has a source index and is the target. Placeholders without XML
		/// are dropped.
		/// </summary>
		private void CollectVisibleCells(List<XmlTreeNode> nodes, List<XmlTreeNode> targets, ref List<XmlTreeNode> cells) {
			for (int i = 0; i < nodes.Count; i++) {
				XmlTreeNode node = nodes[i];
				bool isTarget = node == targets[i];
				bool isTextOfTarget = node.IsTextNode && node.Parent.SourceIndex >= 0 && node.Parent == targets[i];
				if (!(isTarget || isTextOfTarget) || node.IsPlaceholder && node.XmlNode == null) {
					continue;
				}
				// A text node that is the only child of a parent with a source index is reported
				// as that parent.
				if (node.IsTextNode) {
					if (node.Parent.SourceIndex >= 0) {
						if (node.Parent.ChildCount == 1) {
							node = node.Parent;
						}
					}
					else {
						XmlTreeNode containerNode = node.Parent;
						if (containerNode.SourceIndex >= 0 && containerNode.ChildCount == 1) {
							node = containerNode;
						}
					}
				}
				cells.Add(node);
			}
		}
	}
}
