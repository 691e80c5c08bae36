/*
 * Clears or removes the nodes under the grid selection and moves focus to a sensible cell
 * afterwards; it also dispatches row insert and move commands and copies a group's column names to
 * the clipboard. Deletion enters through ExecuteWithCursor or RebuildWithWait. From there it goes
 * to RemoveSelectedCells, ApplyPendingEdit (rows inside an expanded group) or RefreshSelection,
 * which calls ApplyNodeChange per selected cell and then reloads and rebuilds the grid. Shared
 * state is this.selection, IsModified and the isUpdating flag held around RebuildGrid. The
 * cursor-wrapping entry points call SaveEditPosition first and CloseEditor(false) last.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;

namespace XmlEditor
{
	public partial class XmlGridEditor : IDisposable
	{
		/// <summary>
		/// Takes a node out of its group. The group's first member is read before node.Group is
		/// cleared, because clearing it first would lose that member. Text markers among that
		/// member's children are unwrapped, and the children's source links are reset. The other
		/// node loses its group data too, but only when it shares node's parent and kind.
		/// </summary>
		private void DetachNode(XmlTreeNode node, XmlTreeNode other)
		{
			XmlTreeNode liSession = node.Group.Members[0];
			// The child count is read once, before any marker is unwrapped.
			int count = liSession.ChildCount;
			for (int i = 0; i < count; i++)
			{
				XmlTreeNode liNodeLoop = liSession.ChildrenOrEmpty[i];
				if (liNodeLoop.IsTextMarker)
				{
					liNodeLoop.UnwrapTextMarker();
				}
			}
			node.Group = null;
			node.GroupId = -1;
			node.GroupIndex = -1;
			liSession.GroupIndex = -1;
			foreach (XmlTreeNode liLoop in liSession.ChildrenOrEmpty)
			{
				liLoop.SourceNode = null;
				liLoop.OwnSourceIndex = -1;
			}
			if (node.Parent == other.Parent && node.IsSameKind(other))
			{
				other.GroupId = -1;
				other.GroupIndex = -1;
				other.Group = null;
			}
		}
		/// <summary>
		/// Records a DeleteCells action with argument 0. It then acts only when the selection
		/// starts in an expanded grouped node, merging away the selected lines of that group's
		/// layout.
		/// </summary>
		internal void ApplyPendingEdit()
		{
			Context.Dispatcher.RecordAction(this, EditCommand.DeleteCells, new object[]
			{
				0
			});
			if (this.selection.StartRow >= 0 && this.selection.StartColumn >= 0)
			{
				XmlTreeNode piAlreadyNode = this.selection.GetNode(this.selection.StartRow, this.selection.StartColumn);
				if (piAlreadyNode != null && piAlreadyNode.IsInGroup && !piAlreadyNode.IsCollapsed)
				{
					this.NavigateImmediate(false, true);
					bool llPasting;
					XmlTreeNode lpNode;
					// Selection rows are turned into layout line indexes relative to the group
					// header. For example, with the header at row 10 and StartRow 13, IndexOfLine
					// receives 1; if the end maps to index 3, pad is 3.
					int charLeft = piAlreadyNode.LayoutSource.IndexOfLine(this.selection.StartRow - piAlreadyNode.Group.Header.Row - 2);
					int charRight = piAlreadyNode.LayoutSource.IndexOfLine(this.selection.EndRow - piAlreadyNode.Group.Header.Row - 2);
					int pad = charRight - charLeft + 1;
					int piSessionNodeCount = piAlreadyNode.Group.Count;
					llPasting = false;
					lpNode = MergeRowSpan(piAlreadyNode.Group, charLeft, pad);
					this.IsModified = true;
					// If only one member is left after the merge (4 members, pad 3), the group is
					// dissolved through DetachNode, unless the editor is locked.
					if ((piSessionNodeCount - pad) == 1)
					{
						if (piAlreadyNode.Group.Members.Count > 0 && this.IsLocked2 == false)
						{
							this.DetachNode(piAlreadyNode, lpNode);
						}
					}
					// isUpdating is raised only for the length of the rebuild.
					this.isUpdating = true;
					this.RebuildGrid(false, true);
					this.isUpdating = false;
					if (lpNode != null)
					{
						if (lpNode.Group != null)
						{
							piAlreadyNode = lpNode.Group.Header;
							if (piAlreadyNode != null)
							{
								if (piAlreadyNode.IsCollapsed == false)
								{
									TextLayout liTxt = piAlreadyNode.LayoutSource;
									int rowOffset = (piAlreadyNode.Row + 2);
									int rowHeight = 0;
									if (liTxt != null)
									{
										// The layout bounds of the merged node's line replace the
										// default offset. With the header at row 10, a bounds top
										// of 3 and a height of 2, the cell shown starts at row 15
										// and spans 1 row.
										Rectangle prRect = liTxt.GetBounds(-1, -1, lpNode.GroupIndex, -1);
										rowOffset = prRect.Top;
										rowHeight = prRect.Height;
									}
									this.ShowCell(piAlreadyNode.Group, (piAlreadyNode.Row + rowOffset + 2), piAlreadyNode.Column, rowHeight - 1, piAlreadyNode.ColumnSpan, false);
									this.ScrollToCell((piAlreadyNode.Row + rowOffset + 2), -1, rowHeight - 1, piAlreadyNode.ColumnSpan);
									llPasting = true;
								}
								else
								{
									this.ShowCell(piAlreadyNode.ParentGroup(), piAlreadyNode.Row, piAlreadyNode.Column, piAlreadyNode.RowSpan, piAlreadyNode.ColumnSpan, false);
									this.ScrollToCell(piAlreadyNode.Row, -1, piAlreadyNode.RowSpan, piAlreadyNode.ColumnSpan);
									llPasting = true;
								}
							}
							else
							{
								// When the group has no header, the node is looked up again at its
								// old grid position after the rebuild, and it is shown inside its
								// parent element's group.
								lpNode = this.selection.GetNode(lpNode.Row, lpNode.Column);
								if (lpNode != null)
								{
									XmlTreeNode prNode = lpNode.ParentElement();
									if (prNode != null)
									{
										this.ShowCell(prNode.Group, lpNode.Row, lpNode.Column, lpNode.RowSpan, lpNode.ColumnSpan, false);
										this.ScrollToCell(lpNode.Row, -1, lpNode.RowSpan, lpNode.ColumnSpan);
										llPasting = true;
									}
								}
							}
						}
						else
						{
							this.ShowCell(lpNode.ParentGroup(), lpNode.Row, lpNode.Column, lpNode.RowSpan, lpNode.ColumnSpan, false);
							this.ScrollToCell(lpNode.Row, lpNode.Column, lpNode.RowSpan, lpNode.ColumnSpan);
							llPasting = true;
						}
					}
					// If no target cell was found, the plain ShowCell(false) is used; otherwise
					// the grid is only refreshed.
					if (!llPasting)
					{
						this.ShowCell(false);
					}
					else
					{
						this.Grid.Refresh();
					}
					this.EndEdit();
				}
			}
		}
		private int ApplyNodeChange(XmlTreeNode node, bool removeContent, bool keepPlaceholder)
		{
			return this.ApplyNodeChange(node, removeContent, keepPlaceholder, false);
		}
		/// <summary>
		/// Returns 1 when a non-text node was structurally removed and -1 when a text node's value
		/// changed and must be written back to XML; otherwise it returns 0. RefreshSelection ORs
		/// these codes into its two flags. XML declarations are never changed.
		/// </summary>
		private int ApplyNodeChange(XmlTreeNode node, bool removeContent, bool keepPlaceholder, bool allowInnerText)
		{
			bool llReindent = false;
			bool lllPasteToList = false;
			bool lllInnerText = false;
			if (node.IsTextNode)
			{
				if (node.NodeType != XmlNodeType.XmlDeclaration)
				{
					if (removeContent)
					{
						XmlTreeNode lpParent = node.Parent;
						// Under a parent with no source index, a removal becomes a mere clear
						// unless allowInnerText is set and the parent has no text content. In that
						// case the node itself is removed from the tree at the end of the method.
						if (lpParent != null && lpParent.SourceIndex < 0)
						{
							if (lpParent.HasTextContent || !allowInnerText)
							{
								removeContent = false;
							}
							else
							{
								lllInnerText = true;
							}
						}
					}
					// A non-empty Name is the text being cleared, so clearing it counts as a
					// modification. Otherwise the node counts as modified only if it held real XML
					// (when removing) or was a placeholder not being kept.
					if (node.Name != "")
					{
						this.IsModified = true;
						lllPasteToList = true;
					}
					else if (removeContent)
					{
						if (node.IsPlaceholder == false || node.XmlNode != null)
						{
							this.IsModified = true;
							lllPasteToList = true;
						}
					}
					else if (node.IsPlaceholder == true || node.XmlNode == null)
					{
						if (!keepPlaceholder)
						{
							this.IsModified = true;
							lllPasteToList = true;
							node.IsPlaceholder = false;
						}
					}
					node.Name = "";
					// A node left as a placeholder is not flagged as modified.
					if (node.IsPlaceholder)
					{
						node.IsModified = false;
					}
					else
					{
						node.IsModified = true;
					}
					if (removeContent)
					{
						node.SetMarkedState(true);
						XmlNode lpXmlNode = node.XmlNode;
						XmlTreeNode lpNode = node.Parent;
						if (lpXmlNode != null)
						{
							if (node.IsAttribute)
							{
								// For an attribute-flagged text node, the XML node is its owning
								// element, and the attribute is found by the parent cell's name.
								XmlAttribute lpAttr = lpXmlNode.Attributes[node.Parent.Name];
								lpXmlNode.Attributes.Remove(lpAttr);
								node.XmlNode = null;
								node.PrecedingXmlNode = null;
								if (lpNode != null)
								{
									lpNode.SetMarkedState(true);
									lpNode.XmlNode = null;
									lpNode.PrecedingXmlNode = null;
								}
							}
							else
							{
								// A previous sibling whose PrecedingXmlNode anchor points at this
								// XML node is moved on to the next sibling's XML node, or to null,
								// so it does not anchor to a removed node.
								XmlTreeNode liPrev = node.PreviousSibling;
								if (liPrev != null && liPrev.PrecedingXmlNode == node.XmlNode)
								{
									if (node.NextSibling != null)
									{
										liPrev.PrecedingXmlNode = node.NextSibling.XmlNode;
									}
									else
									{
										liPrev.PrecedingXmlNode = null;
									}
								}
								// Ancestors that share this same XmlNode are unlinked upward until
								// the first ancestor with a different one.
								XmlTreeNode lpChild = node.Parent;
								while (lpChild != null)
								{
									if (lpChild.XmlNode == lpXmlNode)
									{
										lpChild.XmlNode = null;
										lpChild.PrecedingXmlNode = null;
										lpChild = lpChild.Parent;
									}
									else
									{
										lpChild = null;
									}
								}
								UiHelper.RemoveXmlNode(lpXmlNode, node.PrecedingXmlNode, (XmlTreeNode)null);
								node.XmlNode = null;
								node.PrecedingXmlNode = null;
								// After the text is removed, a parent element whose XML is left
								// with no children and no attributes is removed as well, with the
								// same fix to the sibling anchor.
								if (lpNode != null && lpNode.Name != "<Text>")
								{
									lpXmlNode = lpNode.XmlNode;
									if (lpXmlNode != null && lpXmlNode.HasChildNodes == false && lpNode.AttributeCount == 0)
									{
										liPrev = lpNode.PreviousSibling;
										if (liPrev != null && liPrev.PrecedingXmlNode == lpNode.XmlNode)
										{
											if (lpNode.NextSibling != null)
											{
												liPrev.PrecedingXmlNode = lpNode.NextSibling.XmlNode;
											}
											else
											{
												liPrev.PrecedingXmlNode = null;
											}
										}
										UiHelper.RemoveXmlNode(lpXmlNode, lpNode.PrecedingXmlNode, (XmlTreeNode)null);
										lpNode.XmlNode = null;
										lpNode.PrecedingXmlNode = null;
										XmlTreeNode liNext = lpNode.NextSibling;
										// When a text node follows, a whitespace node next to the
										// removed element is dropped too. The anchor is reset to
										// lpNode.XmlNode, which was cleared to null above.
										if (liNext != null && liNext.IsTextNode)
										{
											liPrev = lpNode.PreviousSibling;
											if (liPrev != null)
											{
												lpXmlNode = liPrev.PrecedingXmlNode;
												if (UiHelper.IsWhitespaceNode(lpXmlNode))
												{
													UiHelper.RemoveXmlNode(lpXmlNode, (XmlNode)null, (XmlTreeNode)null);
													liPrev.PrecedingXmlNode = lpNode.XmlNode;
												}
											}
											else
											{
												lpXmlNode = liNext.XmlNode.NextSibling;
												if (UiHelper.IsWhitespaceNode(lpXmlNode))
												{
													UiHelper.RemoveXmlNode(lpXmlNode, (XmlNode)null, (XmlTreeNode)null);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			else if (node.IsEditable() || node.NodeType == XmlNodeType.Comment)
			{
				if (!node.IsTextNode)
				{
					this.IsModified = true;
					llReindent = true;
					if (node.IsAttribute)
					{
						if (node.XmlNode != null)
						{
							XmlAttributeCollection lcAttrs = node.XmlNode.Attributes;
							if (lcAttrs != null)
							{
								XmlAttribute lpAttr = lcAttrs[node.Name];
								if (lpAttr != null)
								{
									lcAttrs.Remove(lpAttr);
								}
							}
						}
						node.Parent.RemoveChildAt(node.IndexInParent);
					}
					else if (node.IsInGroup)
					{
						// For a grouped node, this works out how many member rows to merge. A
						// header uses start = Count and end = Count - 1, so pad is 0. Otherwise it
						// counts whitespace members downward from GroupIndex: if members 4 and 3
						// are whitespace and member 2 is not, start is 2, end is 4 and pad is 3.
						// If the node's own member is not whitespace, nothing is merged.
						int liRowStart = 0;
						int liRowEnd = node.GroupIndex;
						if (node == node.Group.Header)
						{
							liRowStart = node.Group.Count;
							liRowEnd = (liRowStart - 1);
						}
						else
						{
							for (int i = liRowEnd; i >= 0; --i)
							{
								if (!node.Group.Members[i].IsWhitespace)
								{
									break;
								}
								liRowStart++;
							}
						}
						if (liRowStart > 0)
						{
							int pad = liRowEnd - liRowStart + 1;
							this.MergeRowSpan(node.Group, pad, liRowStart);
							// A group emptied by the merge loses its id.
							if (node.Group.Count == 0)
							{
								node.GroupId = -1;
							}
						}
					}
					else if (node.XmlNode != null)
					{
						XmlTreeNode lpParent = node.PreviousSibling;
						UiHelper.RemoveXmlNode(node.XmlNode, node.PrecedingXmlNode, lpParent, true);
						node.Parent.RemoveChildAt(node.IndexInParent);
					}
					else
					{
						node.Parent.RemoveChildAt(node.IndexInParent);
					}
					// The parent is collapsed once its last child is gone.
					if (node.Parent.ChildCount == 0)
					{
						node.Parent.IsCollapsed = true;
					}
				}
			}
			if (lllInnerText)
			{
				node.Parent.RemoveChildAt(node.IndexInParent);
			}
			// The structural code 1 is returned ahead of the value-change code -1.
			if (llReindent)
			{
				return 1;
			}
			if (lllPasteToList)
			{
				return -1;
			}
			return 0;
		}
		/// <summary>
		/// Runs RefreshSelection under a wait cursor, between SaveEditPosition and
		/// CloseEditor(false).
		/// </summary>
		internal void RebuildWithWait(bool removeContent)
		{
			Cursor csPrev = UiHelper.SetCursor(Cursors.WaitCursor);
			this.SaveEditPosition();
			this.RefreshSelection(removeContent);
			this.CloseEditor(false);
			UiHelper.SetCursor(csPrev);
		}
		/// <summary>
		/// Records the deletion, picks a focus candidate, applies ApplyNodeChange to every selected
		/// cell, reloads and rebuilds the grid, and then shows either the old range or the chosen
		/// candidate.
		/// </summary>
		internal void RefreshSelection(bool removeContent)
		{
			XmlTreeNode lpFocus;
			XmlTreeNode lpNext = null;
			NodeGroup liNode = null;
			bool lbChanged = false;
			bool lbIndent = false;
			XmlTreeNode lpFound = null;
			int i;
			int z = -1;
			int x = -1;
			this.Context.Dispatcher.RecordAction(this, EditCommand.DeleteCells, new object[]
			{
				removeContent ? 1 : 0
			});
			// The group used when re-showing the range is the active group, or else the group of
			// the current node's parent element.
			if (this.selection.ActiveGroup != null)
			{
				liNode = this.selection.ActiveGroup;
			}
			else
			{
				if (this.selection.CurrentNode != null)
				{
					XmlTreeNode lpParent = this.selection.CurrentNode.ParentElement();
					if (lpParent != null)
					{
						liNode = lpParent.Group;
					}
				}
			}
			lpFocus = this.selection.RangeStart;
			if (lpFocus != null)
			{
				// Outside a group, the focus candidate is the first one found among: the sibling
				// before the end-row cell, the range start's previous sibling (if it is not
				// selected), the cell above the selection, the previous element, and finally the
				// next sibling.
				if (liNode == null)
				{
					XmlTreeNode lpNode = this.selection.GetNode(this.selection.EndRow, this.selection.StartColumn);
					if (lpNode != null)
					{
						if (lpNode.PreviousSibling != null)
						{
							lpNode = lpNode.PreviousSibling;
						}
						else
						{
							lpNode = null;
						}
					}
					if (lpNode != null)
					{
						lpNext = lpNode;
					}
					else
					{
						lpNext = lpFocus.PreviousSibling;
						if (lpNext != null && this.selection.IsCellSelected(lpNext.Row, lpNext.Column))
						{
							lpNext = null;
						}
					}
					if (lpNext == null)
					{
						lpNext = this.selection.GetNode(this.selection.StartRow - 1, this.selection.StartColumn);
						if (lpNext == null)
						{
							lpNext = lpFocus.PreviousElement;
						}
					}
					if (lpNext == null)
					{
						lpNext = lpFocus.NextSiblingNode;
					}
				}
				else
				{
					// Inside a group only coordinates are kept, because nodes are replaced by the
					// rebuild. The start row is used for text nodes or sourced nodes without a
					// lone text child; otherwise the row above is used.
					if (lpFocus.IsTextNode || (lpFocus.SourceIndex >= 0 && lpFocus.HasOnlyTextChild == false))
					{
						z = this.selection.StartRow;
					}
					else
					{
						z = (this.selection.StartRow - 1);
					}
					x = this.selection.StartColumn;
				}
			}
			this.NavigateImmediate(removeContent, true);
			for (int j = this.selection.StartRow; j <= this.selection.EndRow; j++)
			{
				for (i = this.selection.StartColumn; i <= this.selection.EndColumn; i++)
				{
					if (this.selection.IsCellSelected(j, i))
					{
						lpFocus = this.selection.GetNode(j, i);
						if (lpFocus != null)
						{
							// Reaching a group's first child skips the rest of that row.
							if (lpFocus.IsFirstChildOfGroup)
							{
								i = this.selection.EndColumn;
							}
							else if (lpFocus.Row == j && lpFocus.Column == i)
							{
								int lnChanged = this.ApplyNodeChange(lpFocus, removeContent, true, true);
								// A text node that ApplyNodeChange detached from its parent is
								// remembered, so that a neighbour can be applied once the loop
								// ends.
								if (lpFocus.Parent != null && lpFocus.IsTextNode && lpFocus.Parent.ChildrenOrEmpty.Contains(lpFocus) == false)
								{
									lpFound = lpFocus;
								}
								lbChanged |= lnChanged > 0;
								lbIndent |= lnChanged < 0;
								this.selection.Invalidate(lpFocus.Row, lpFocus.Column, lpFocus.RowSpan, lpFocus.ColumnSpan, lpFocus);
								// A value change is written back to XML, except for attribute text
								// being removed, whose XML attribute was already deleted.
								if (!((lnChanged > 0) || ((lpFocus.IsAttribute && lpFocus.IsTextNode && removeContent))))
								{
									if (lnChanged < 0)
									{
										lpFocus.WriteToXmlNode(this.Scheme, this.Changes, this.namespaceManager);
									}
								}
							}
						}
					}
				}
			}
			if (lbChanged || lbIndent)
			{
				this.ReloadAll();
			}
			if (lpFound != null)
			{
				XmlTreeNode lpSave = lpFound.NextSibling;
				if (lpSave == null)
				{
					lpSave = lpFound.PreviousSibling;
				}
				if (lpSave != null)
				{
					this.ApplyCell(lpSave, true, true, true, true);
				}
			}
			if (lbChanged == false)
			{
				XmlTreeNode liStart = this.selection.RangeStart;
				XmlTreeNode liLast = this.selection.RangeEnd;
				XmlTreeNode liEnd = this.selection.RangeEnd;
				this.RebuildGrid(false, true);
				if (liStart != null && liEnd != null && liLast != null)
				{
					// When the selection includes the parent, the shown range is widened by one
					// column to the left. For example, with a start column of 3, a last column of
					// 5 and a span of 1, the range starts at column 2 and is 4 columns wide.
					int lpBias = this.selection.IncludesParent ? 1 : 0;
					this.ShowCell(liNode, liStart.Row, liStart.Column - lpBias, (liEnd.Row + liEnd.RowSpan) - liStart.Row, (liLast.Column + liLast.ColumnSpan) - liStart.Column + lpBias, false);
				}
				else
				{
					this.ShowCell(false);
				}
			}
			else
			{
				this.isUpdating = true;
				this.RebuildGrid(false, true);
				this.isUpdating = false;
				// The saved coordinates are used only if they are still inside the rebuilt grid.
				if (lpNext == null && z >= 0 && x >= 0 && z < this.selection.RowCount && x < this.selection.ColumnCount)
				{
					lpNext = this.selection.GetNode(z, x);
				}
				if (lpNext != null)
				{
					this.ShowCell(lpNext.ParentGroup(), lpNext.Row, lpNext.Column, lpNext.RowSpan, lpNext.ColumnSpan, false);
					this.ScrollToCell(lpNext.Row, lpNext.Column, lpNext.RowSpan, lpNext.ColumnSpan);
					this.RefreshCell();
				}
				else
				{
					this.ShowCell(false);
				}
			}
			this.EndEdit();
		}
		/// <summary>
		/// Chooses the delete path. A selection that starts in an expanded group, on a node whose
		/// own cell is not selected, goes to ApplyPendingEdit when the scheme allows table
		/// deletion; if the scheme does not allow it, nothing happens. Every other case goes to
		/// RefreshSelection, subject to AllowDelete.
		/// </summary>
		internal void TryEdit(bool removeContent)
		{
			if (this.selection.StartRow >= 0 && this.selection.StartColumn >= 0)
			{
				XmlTreeNode piAlreadyNode = this.selection.GetNode(this.selection.StartRow, this.selection.StartColumn);
				if (piAlreadyNode != null)
				{
					if (piAlreadyNode.IsInGroup && !piAlreadyNode.IsCollapsed && !this.selection.IsCellSelected(piAlreadyNode.Row, piAlreadyNode.Column))
					{
						if (this.Scheme.DeleteInTables || (this.Scheme.AllowInTablesWithParent && piAlreadyNode.ParentElement() != null))
						{
							this.ApplyPendingEdit();
							return;
						}
					}
					else
					{
						if (this.Scheme.AllowDelete)
						{
							this.RefreshSelection(removeContent);
						}
					}
				}
			}
		}
		internal void ExecuteWithCursor(bool removeContent)
		{
			// Whole-row removal is used only when removing content and the selection starts on a
			// group's first child.
			bool llCanCut = false;
			if (this.selection.StartRow >= 0 && this.selection.EndRow >= 0)
			{
				XmlTreeNode piAlreadyNode = this.selection.GetNode(this.selection.StartRow, this.selection.StartColumn);
				if (piAlreadyNode != null && piAlreadyNode.IsFirstChildOfGroup)
				{
					llCanCut = true;
				}
			}
			Cursor csPrev = UiHelper.SetCursor(Cursors.WaitCursor);
			this.SaveEditPosition();
			if (removeContent && llCanCut != false)
			{
				this.RemoveSelectedCells();
			}
			else
			{
				this.TryEdit(removeContent);
			}
			this.CloseEditor(false);
			UiHelper.SetCursor(csPrev);
		}
		/// <summary>
		/// Moves, inserts grouped rows or inserts a node, depending on the node at the current row
		/// and the scheme flags. It returns the resulting node, or null when nothing applied.
		/// </summary>
		internal XmlTreeNode GetSelectedNode(bool before, bool asChild)
		{
			XmlTreeNode lpDeep = null;
			if (this.selection.CurrentRow >= 0 && this.selection.StartColumn >= 0)
			{
				XmlTreeNode piAlreadyNode = this.selection.GetNode(this.selection.CurrentRow, this.selection.StartColumn);
				if (piAlreadyNode != null)
				{
					this.SaveEditPosition();
					if (piAlreadyNode.IsInGroup && !this.selection.IsCellSelected(piAlreadyNode.Row, piAlreadyNode.Column))
					{
						if (this.Scheme.AllowMoveInTables || (this.Scheme.AllowInTablesWithParent && piAlreadyNode.ParentElement() != null))
						{
							lpDeep = this.MoveNodeInternal(!asChild);
						}
					}
					else
					{
						if (piAlreadyNode.IsFirstChildOfGroup && this.Scheme.AllowInsertInGroups)
						{
							lpDeep = this.InsertRowsCore(before, asChild);
							if (lpDeep != null && lpDeep.IsFirstChildOfGroup && lpDeep.Group != null)
							{
								// The inserted row is mapped back to the child of the group's
								// first member that matches its source index.
								lpDeep = lpDeep.Group.Members[0].FindChildByValue(lpDeep.SourceIndex);
							}
							else
							{
								lpDeep = null;
							}
						}
						else
						{
							if (this.Scheme.AllowInsert)
							{
								lpDeep = this.InsertNode(before, asChild);
							}
						}
					}
					this.CloseEditor(false);
				}
			}
			return lpDeep;
		}
		/// <summary>
		/// Copies under a wait cursor; no edit position is saved and no editor is closed.
		/// </summary>
		internal void OnDisplayChanged(object sender, EventArgs e)
		{
			Cursor csPrev = UiHelper.SetCursor(Cursors.WaitCursor);
			this.CopyAsText(this.isNodeMoving);
			UiHelper.SetCursor(csPrev);
		}
		internal void OnCollapseAll(object sender, EventArgs e)
		{
			Cursor csPrev = UiHelper.SetCursor(Cursors.WaitCursor);
			this.SaveEditPosition();
			this.ApplyPastedText(this.isNodeMoving);
			this.CloseEditor(false);
			UiHelper.SetCursor(csPrev);
		}
		/// <summary>
		/// Builds one line from the names of the group's columns, with attributes prefixed by "@".
		/// The separator is held back and added before the next name, so nothing trails the last
		/// one. A column spanning 1 puts two separators before the following name.
		/// </summary>
		internal void CopyAsText(bool copyAll)
		{
			StringBuilder lcTxt = new StringBuilder();
			string lcTab = "";
			if (this.selection.StartRow >= 0 && this.selection.StartColumn >= 0)
			{
				XmlTreeNode lpNode = this.selection.GetNode(this.selection.StartRow, this.selection.StartColumn);
				if (lpNode != null)
				{
					NodeGroup liLines = lpNode.Group;
					if (liLines != null)
					{
						int count = liLines.ColumnCount;
						for (int i = 0; i < count; i++)
						{
							XmlTreeNode liNode = liLines.GetColumnNode(i);
							// The non-short-circuit | still evaluates IsCellSelected when copyAll
							// is true.
							if (copyAll | this.selection.IsCellSelected(liNode.Row, liNode.Column))
							{
								if (liNode.IsAttribute)
								{
									lcTxt.Append(lcTab);
									lcTxt.Append("@ ".Trim() + liNode.Name);
								}
								else
								{
									lcTxt.Append(lcTab);
									lcTxt.Append(liNode.Name);
								}
								int lnTab = (liNode.ColumnSpan + 1);
								lcTab = "";
								for (int x = 0; x < lnTab; x++)
								{
									if (this.Options.UseSeparatorCopy)
									{
										lcTab += this.Options.SeparatorCopyText;
									}
									else
									{
										lcTab += "\t";
									}
								}
							}
						}
					}
				}
			}
			// Nothing is put on the clipboard when no column qualified.
			if (lcTxt.Length > 0)
			{
				UiHelper.CopyToClipboard(lcTxt.ToString(), this.Context.IsAborted, this.Context.IsSyntaxHighlighted);
			}
		}
		internal void SyncView(bool fullRebuild, bool keepSelection)
		{
			this.BuildText(fullRebuild, keepSelection, null);
		}
	}
}
