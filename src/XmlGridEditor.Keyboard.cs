/*
 * Maps key presses in the XML grid editor to navigation, selection, editing and command actions.
 * HandleKeyDown checks the key and its modifiers against a long series of separate tests. The
 * compare-mode and move shortcuts return as soon as they act, while most later branches only set
 * args.Handled and let the remaining tests run for the same press. The navigation branches find a
 * target node through the shared selection object and the table layouts, then select it, move the
 * cursor, scroll, refresh the cell and pass the event to the one-argument HandleKeyDown overload.
 * Slow commands are bracketed by a wait-cursor swap that restores the previous cursor afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XmlEditor
{
    public partial class XmlGridEditor : IDisposable
    {
		/// <summary>
		/// Returns args.Handled as it stands after every branch has run, so one press can trigger
		/// more than one action. When the keyboard is disabled it returns false at once and leaves
		/// args untouched.
		/// </summary>
		internal bool HandleKeyDown(object sender, KeyEventArgs args)
		{
			XmlTreeNode node = null;
			
			// lastKey is cleared on every press, before the KeyboardEnabled test, so even ignored
			// keys reset it.
			lastKey = Keys.None;
			
			if (!Scheme.KeyboardEnabled) return false;
			
			// The Apps key is marked handled even when no cell is current, and it does not return,
			// so the later tests still see it.
			if (args.KeyCode == Keys.Apps)
			{
				args.Handled = true;
				
				// context menu
				if (selection.CurrentRow >= 0 && selection.CurrentColumn >= 0)
				{
					node = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);
					// A node whose Row or Column is negative has no place in the grid, so no menu
					// is shown for it.
					if (node != null && node.Row >= 0 && node.Column >= 0)
					{
						// The menu is prepared for the node before the grid cursor is reset and
						// the menu is shown.
						Context.tabNotifierExtra.PrepareContextMenu(this, node);
						Grid.Cursor = Cursors.Default;
						Rectangle bounds = GetCellRectangle(Grid, node.Column, node.Row, true);
						// The popup is placed 5 pixels inside the cell's top-left corner and
						// converted to screen coordinates; a cell at client point (120, 40) opens
						// the menu at the screen position of (125, 45).
						Point location = Grid.PointToScreen(new Point(bounds.Left + 5, bounds.Top + 5));
						Context.tabNotifierExtra.ShowContextMenu(location);
					}
				}
			}
			
			// In compare mode these keys return first, so Alt+arrows never reach the move handling
			// while IsTableCompare holds.
			if (CanCompare)
			{
				// switch to the other side
				if (args.KeyCode == Keys.Tab && args.Shift && !args.Alt && !args.Control)
				{
					// Shift+Tab with no other modifier switches sides and returns at once, so it
					// never reaches the plain Tab branch further down.
					args.SuppressKeyPress = true;
					FocusOtherSide();
					
					args.Handled = true;
					return args.Handled;
				}
				
				if (IsTableCompare)
				{
					if (args.KeyCode == Keys.Left || args.KeyCode == Keys.Right)
					{
						if (args.Alt && !args.Control)
						{
							Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
							// The first argument is true for Alt+Left and false for Alt+Right.
							SwapSheets(args.KeyCode == Keys.Left, true, true);
							UiHelper.SwapCursor(previous);

							args.Handled = true;
							return args.Handled;
						}
					}

					if (args.KeyCode == Keys.Down || args.KeyCode == Keys.Up)
					{
						if (args.Alt && !args.Control)
						{
							// down is true for Alt+Down and false for Alt+Up, and ApplyChanges
							// receives it.
							bool down = args.KeyCode == Keys.Down;
							Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
							ApplyChanges(down);
							UiHelper.SwapCursor(previous);

							args.Handled = true;
							return args.Handled;
						}
					}
				}
			}

			// In split view, moves need Alt and Control together; otherwise Alt alone is enough
			// and Control is not checked. The single & operators evaluate every operand, which has
			// no effect on these plain bool values.
			bool moveModifier = IsSplit ? args.Alt & args.Control : args.Alt;
			// move cells left
			if (moveModifier & !args.Shift & args.KeyCode == Keys.Left)
			{
				// Cells move only when the node at the selection start is marked and has a
				// non-negative SourceIndex. If not, the press falls through to the later branches,
				// including the cursor-key handling.
				bool canMove = false;
				if (selection.StartRow >= 0 && selection.StartColumn >= 0)
				{
					node = selection.GetNode(selection.StartRow, selection.StartColumn);
					if (node != null && node.IsMarked && node.SourceIndex >= 0)
					{
						canMove = true;
					}
				}
				if (canMove)
				{
					// -1 moves one step left; the right-hand branch below passes 1.
					MoveCells(-1);

					args.Handled = true;
					return args.Handled;
				}
			}

			// move cells right
			if (moveModifier & !args.Shift & args.KeyCode == Keys.Right)
			{
				bool canMove = false;
				if (selection.StartRow >= 0 && selection.StartColumn >= 0)
				{
					node = selection.GetNode(selection.StartRow, selection.StartColumn);
					if (node != null && node.IsMarked && node.SourceIndex >= 0)
					{
						canMove = true;
					}
				}
				if (canMove)
				{
					MoveCells(1);

					args.Handled = true;
					return args.Handled;
				}
			}

			// move lines up
			if (moveModifier & !args.Shift & args.KeyCode == Keys.Up)
			{
				// Lines move only for an expanded node inside a group. Otherwise the press falls
				// through, as it does for the cell moves.
				bool canMove = false;
				if (selection.StartRow >= 0 && selection.StartColumn >= 0)
				{
					node = selection.GetNode(selection.StartRow, selection.StartColumn);
					if (node != null && node.IsInGroup && !node.IsCollapsed)
					{
						canMove = true;
					}
				}
				if (canMove)
				{
					MoveLines(-1);

					args.Handled = true;
					return args.Handled;
				}
			}

			// move lines down
			if (moveModifier & !args.Shift & args.KeyCode == Keys.Down)
			{
				bool canMove = false;
				if (selection.StartRow >= 0 && selection.StartColumn >= 0)
				{
					node = selection.GetNode(selection.StartRow, selection.StartColumn);
					if (node != null && node.IsInGroup && !node.IsCollapsed)
					{
						canMove = true;
					}
				}
				if (canMove)
				{
					MoveLines(1);

					args.Handled = true;
					return args.Handled;
				}
			}

			// move lines up 10
			if (args.Alt & !args.Control & !args.Shift & args.KeyCode == Keys.PageUp)
			{
				// Unlike the single-step moves, the ten-line moves run without checking the node
				// at the selection start.
				MoveLines(-10);

				args.Handled = true;
				return args.Handled;
			}

			// move lines down 10
			if (args.Alt & !args.Control & !args.Shift & args.KeyCode == Keys.PageDown)
			{
				MoveLines(10);

				args.Handled = true;
				return args.Handled;
			}

			// move to begin
			if (args.Alt & !args.Control & !args.Shift & args.KeyCode == Keys.Home)
			{
				// The move is bracketed in order: position saved, grid updates suspended, move,
				// editor closed, updates resumed, cursor restored. Ctrl+Y and Ctrl+Z use the same
				// bracket.
				Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
				SaveEditPosition();
				UiHelper.BeginUpdate(Grid);
				// A very large negative step is tried as a line move first. Only when
				// MoveLinesCore reports false is it applied as a cell move.
				if (!MoveLinesCore(-100000000)) 
				{
					MoveCellsCore(-100000000);
				}
				CloseEditor(false);
				UiHelper.EndUpdate(Grid);
				UiHelper.SwapCursor(previous);

				args.Handled = true;
				return args.Handled;
			}

			// move to end
			if (args.Alt & !args.Control & !args.Shift & args.KeyCode == Keys.End)
			{
				Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
				SaveEditPosition();
				UiHelper.BeginUpdate(Grid);
				// This mirrors Alt+Home with a very large positive step.
				if (!MoveLinesCore(100000000)) 
				{
					MoveCellsCore(100000000);
				}
				CloseEditor(false);
				UiHelper.EndUpdate(Grid);
				UiHelper.SwapCursor(previous);

				args.Handled = true;
				return args.Handled;
			}

			// home/end
			if (args.KeyCode == Keys.Home || args.KeyCode == Keys.End)
			{
				// The scope for plain Home/End is the layout of the active group's header or, with
				// no active group, of the current node's parent element.
				TextLayout layout = null;
				bool extend = false;
				if (selection.ActiveGroup != null)
				{
					layout = selection.ActiveGroup.Header.LayoutSource;
				}
				else if (selection.CurrentNode != null)
				{
					XmlTreeNode parent = selection.CurrentNode.ParentElement();
					if (parent != null)
					{
						layout = parent.LayoutSource;
					}
				}

				if (args.KeyCode == Keys.Home)
				{
					if (args.Control)
					{
						// Ctrl+Home scrolls to the top and targets the grid's first cell.
						RowOffset = 0;

						node = selection.GetNode(0, 0);
					}
					else if (layout != null)
					{
						node = layout.Cells[0, 0];
						extend = args.Shift;
					}
				}
				else
				{
					if (args.Control)
					{
						// Ctrl+End sets the offset to ColumnLimit, the same value that caps the
						// offset in the paging code below.
						RowOffset = ColumnLimit;

						// The last row is scanned from the right, so the target is the rightmost
						// node present in that row.
						for (int j = selection.ColumnCount; j >= 0; j--)
						{
							node = selection.GetNode(selection.RowCount - 1, j);
							if (node != null) break;
						}
					}
					else if (layout != null)
					{
						// Plain End targets the bottom-right cell of the layout.
						node = layout.Cells[layout.RowCount - 1, layout.ColumnCount - 1];
						extend = args.Shift;
					}
				}

				if (node != null)
				{
					// Shift without Control extends the current selection to the node; every other
					// combination selects the node's range afresh.
					if (!args.Control & args.Shift)
					{
						selection.ExtendTo(node, true);
					}
					else
					{
						selection.SelectRange(extend, true, node.Row, node.Column, node.RowSpan, node.ColumnSpan);
					}
					selection.SetCursor(node.Row, node.Column, node.RowSpan, node.ColumnSpan);
					
					if (!args.Control)
					{
						ScrollToCell(node.Row, node.Column, node.RowSpan, node.ColumnSpan);
					}
					else
					{
						// ctrl+end scrolls to the last row only
						if (args.KeyCode == Keys.Home)
						{
							ScrollToCell(node.Row, node.Column, node.RowSpan, node.ColumnSpan, false, true);
						}
						else
						{
							// Ctrl+End scrolls to the node's last row only: a node at Row 50 with
							// RowSpan 3 scrolls to row 52 with a span of 1.
							ScrollToCell(node.Row + node.RowSpan - 1, node.Column, 1, node.ColumnSpan, false, true);
						}
					}
					RefreshCell();

					args.Handled = true;
					HandleKeyDown(args);
				}

				// Home/End is marked handled even when no target node was found.
				args.Handled = true;
			}

			// page down, page up
			if (args.KeyCode == Keys.PageUp || args.KeyCode == Keys.PageDown)
			{
				if (selection.CurrentRow >= 0 && selection.CurrentColumn >= 0)
				{
					node = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);
					if (node != null)
					{
						XmlTreeNode target = null;
						XmlTreeNode header = null;
						// pageHeight is one row less than the visible height, so a page step keeps
						// one row of overlap. pageRows is one more than the rows that fit: visible
						// height 400 and row height 20 give pageHeight 380 and pageRows 21.
						int firstRow = RowOffset;
						int rowHeight = Grid.RowTemplate.Height;
						int visibleHeight = GetVisibleHeight(Grid);
						int pageHeight = visibleHeight - rowHeight;
						int pageRows = visibleHeight / rowHeight + 1;
						int newOffset = firstRow;
						int rowSpan = -1;
						int columnSpan = -1;
						int row = -1;
						int column = -1;
						// If the node sits in the current column but starts above the current row,
						// the node is treated as the table header selected on its own, and the
						// cell one column to the right becomes the reference.
						if (node.IsInGroup && !node.IsCollapsed && node.Column == selection.CurrentColumn && node.Row < selection.CurrentRow)
						{
							header = node;
							node = selection.GetNode(selection.CurrentRow, selection.CurrentColumn + 1);
						}

						if (args.KeyCode == Keys.PageDown)
						{
							// Rows up to two pages ahead are laid out before the loop reads
							// RowHeights for them.
							LayoutRows(Grid, firstRow, firstRow + 2 * pageRows);

							// last row that fits on the page
							int height = 0;
							// Row heights are added from the first visible row until they reach
							// pageHeight. With 20-pixel rows and pageHeight 380, newOffset ends at
							// firstRow + 18. If the sum never gets there, newOffset ends on the
							// last row.
							for (int j = firstRow; j < selection.RowCount; j++)
							{
								newOffset = j;
								height += selection.RowHeights[j];
								if (height >= pageHeight)
								{
									// A single row taller than the page would leave the offset
									// unchanged, so it is pushed one row further whenever a next
									// row exists.
									if (newOffset == firstRow && newOffset + 1 < selection.RowCount)
									{
										newOffset++;
									}
									break;
								}
							}
							
							// If the new top row falls within the node's rows (bounds inclusive),
							// the current node stays the target.
							if ((node.Row <= newOffset) && (newOffset <= node.Row + node.RowSpan))
							{
								target = node;
							}
							else
							{
								height = 0;

								// Otherwise a row one page further down is found. The count starts
								// at the first visible row when the node is above the view, and at
								// the node's own row when it is not.
								if (node.Row < firstRow)
								{
									for (int j = firstRow; j < selection.RowCount; j++)
									{
										row = j;
										height += selection.RowHeights[j];
										if (height >= pageHeight) break;
									}
								}
								else
								{
									for (int j = node.Row; j < selection.RowCount; j++)
									{
										row = j;
										height += selection.RowHeights[j];
										if (height >= pageHeight) break;
									}
								}
								target = selection.GetNode(row, node.Column);
								// If the view moved but the row found is still inside the node,
								// the cell below is taken instead, and the offset moves down to
								// that cell's row when that row is lower.
								if (newOffset != firstRow && node == target)
								{
									target = FindAdjacentCell(node, 1, 0, false);
									if (target.Row > newOffset)
									{
										newOffset = target.Row;
									}
								}
							}
						}

						if (args.KeyCode == Keys.PageUp)
						{
							// The layout covers one page plus one row above the current top row.
							LayoutRows(Grid, firstRow - pageRows - 1, firstRow);

							int height = 0;
							// The heights are summed upward from the row just above the view. When
							// firstRow is 0 the loop does not run and newOffset stays 0.
							for (int j = firstRow - 1; j >= 0; j--)
							{
								newOffset = j;
								height += selection.RowHeights[j];
								if (height >= pageHeight)
								{
									break;
								}
							}
							
							if ((node.Row <= newOffset) && (newOffset <= node.Row + node.RowSpan))
							{
								target = node;
							}
							else
							{
								height = 0;

								if (node.Row > firstRow)
								{
									for (int j = firstRow; j >= 0; j--)
									{
										row = j;
										height += selection.RowHeights[j];
										if (height >= pageHeight)
										{
											break;
										}
									}
								}
								else
								{
									for (int j = node.Row; j >= 0; j--)
									{
										row = j;
										height += selection.RowHeights[j];
										if (height >= pageHeight)
										{
											break;
										}
									}
								}
								target = selection.GetNode(row, node.Column);
								if (newOffset != firstRow && node == target)
								{
									target = FindAdjacentCell(node, -1, 0, false);
									// If the cell above ends before the new top row, the offset
									// becomes Row + RowSpan of that cell.
									if (target.Row + target.RowSpan < newOffset)
									{
										newOffset = target.Row + target.RowSpan;
									}
								}
							}
						}

						// keep the offset within range
						int maxOffset = ColumnLimit;
						// The new offset is capped at ColumnLimit before it is applied.
						if (newOffset > maxOffset) newOffset = maxOffset;
						
						RowOffset = newOffset;

						// select
						if (target != null)
						{
							row = target.Row;
							column = target.Column;
							columnSpan = target.ColumnSpan;
							rowSpan = target.RowSpan;

							bool moveCursor = true;
							if (args.Shift)
							{
								// With Shift, ExtendTo's result decides whether the cursor
								// follows.
								moveCursor = selection.ExtendTo(selection.GetNode(row, column), true);
							}
							else if (header != null)
							{
								// When a header was selected alone, the selection starts one
								// column left of the target, in the header column, and spans
								// header.ColumnSpan - 2 columns. The header's group also becomes
								// the active group.
								selection.SelectRange(false, true, row, column - 1, rowSpan, header.ColumnSpan - 2);
								selection.ActiveGroup = header.Group;
							}
							else
							{
								selection.SelectRange(false, true, row, column, rowSpan, columnSpan);
							}

							if (moveCursor)
							{
								if (header != null)
								{
									// The cursor goes into the header column with a column span of
									// 0.
									selection.SetCursor(row, column - 1, rowSpan, 0);
								}
								else
								{
									selection.SetCursor(row, column, rowSpan, columnSpan);
								}
							}
							RefreshCell();
							ScrollToCell(row, column, rowSpan, columnSpan);

							HandleKeyDown(args);
						}
					}
				}

				// Page keys are marked handled even when there is no current cell or no target.
				args.Handled = true;
			}

			// cursor keys
			if (args.KeyCode == Keys.Down || args.KeyCode == Keys.Up || args.KeyCode == Keys.Left || args.KeyCode == Keys.Right)
			{
				if (selection.CurrentRow >= 0 && selection.CurrentColumn >= 0)
				{
					node = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);
					if (node != null)
					{
						int rowSpan = -1;
						int columnSpan = -1;
						int row = -1;
						int column = -1;
						int columnShift = 0;
						
						bool headerSelected = false;
						bool jumpToHeader = false;
						bool stayed = false;
						bool movedLeft = false;
						XmlTreeNode current = node;
						NodeGroup group = null;

						TextLayout layout = null;
						// The header defaults to the node's parent element, and its layout defines
						// the table used by Ctrl and Alt jumps.
						XmlTreeNode header = node.ParentElement();

						// table header selected on its own
						if (node.IsInGroup && !node.IsCollapsed && node.Column == selection.CurrentColumn && node.Row < selection.CurrentRow)
						{
							header = node;
							current = selection.GetNode(selection.CurrentRow, selection.CurrentColumn + 1);
							headerSelected = true;
						}

						if (header != null)
						{
							layout = header.LayoutSource;
						}

						// Control, or Alt when the header is not selected alone, jumps across the
						// table. Every other case steps a single cell.
						if (layout != null && (args.Control || (args.Alt && !headerSelected)))
						{
							// Ctrl+arrow selects from the current table row or column to the table
							// edge. Coordinates are converted to table-relative values: with the
							// header at row 10, a current row of 15 gives fromRow 15 - 10 - 2 = 3.
							if (args.Control && !args.Alt)
							{
								int toRow = -1;
								int toColumn = -1;
								int fromRow = -1;
								int fromColumn = -1;
								switch (args.KeyCode)
								{
									case Keys.Down:
										fromColumn = current.Column - header.Group.Header.Column - 1;
										toRow = header.Group.Count - 1;
										columnShift = 1;
										break;
									case Keys.Up:
										fromColumn = current.Column - header.Group.Header.Column - 1;
										toRow = 0;
										columnShift = 1;
										break;
									case Keys.Left:
										fromRow = current.Row - header.Group.Header.Row - 2;
										toColumn = 0;
										break;
									case Keys.Right:
										fromRow = current.Row - header.Group.Header.Row - 2;
										toColumn = header.Group.ColumnCount - 1;
										break;
								}
								
								// The bounds are converted back to grid coordinates. Table row 0
								// sits two rows below the header row and table column 0 one column
								// right of the header column, and spans are stored as count minus
								// one.
								Rectangle bounds = layout.GetBounds(fromRow, fromColumn, toRow, toColumn);
								rowSpan = bounds.Height - 1;
								columnSpan = bounds.Width - 1;
								row = header.Group.Header.Row + 2 + bounds.Top;
								column = header.Group.Header.Column + 1 + bounds.Left;
							}
							else
							{
								// Alt+arrow scans from the node toward the table edge and stops at
								// the first cell whose level differs from the node's level. The
								// end row or column is converted to grid coordinates first.
								int firstDifferent = -1;
								int rowStep = 0;
								int columnStep = 0;
								int level = GetNodeLevel(node);
								string name = node.Name;
								int startRow = node.Row;
								int startColumn = node.Column;
								int endRow = 0;
								int endColumn = 0;
								Rectangle bounds;
								switch (args.KeyCode)
								{
									case Keys.Down:
										rowStep = 1;
										endRow = header.Group.Count - 1;
										bounds = layout.GetBounds(-1, -1, endRow, -1);
										endRow = header.Group.Header.Row + 2 + bounds.Top;
										break;
									case Keys.Up:
										rowStep = -1;
										endRow = 0;
										bounds = layout.GetBounds(-1, -1, endRow, -1);
										endRow = header.Group.Header.Row + 2 + bounds.Top;
										break;
									case Keys.Left:
										columnStep = -1;
										endColumn = 0;
										bounds = layout.GetBounds(-1, -1, -1, endColumn);
										endColumn = header.Group.Header.Column + 1 + bounds.Left;
										break;
									case Keys.Right:
										columnStep = 1;
										endColumn = header.Group.ColumnCount - 1;
										bounds = layout.GetBounds(-1, -1, -1, endColumn);
										endColumn = header.Group.Header.Column + 1 + bounds.Left;
										break;
								}
								
								int targetRow = node.Row;
								int targetColumn = node.Column;
								XmlTreeNode cell;
								// vertical moving
								if (rowStep != 0)
								{
									if (rowStep > 0)
									{
										for (int j = startRow; j <= endRow; j++)
										{
											cell = selection.GetNode(j, node.Column);
											if (cell != null)
											{
												// A level change resets firstDifferent, so it wins
												// over an earlier change of name. With the node
												// named "a" at row 5, "b" at row 7 and a different
												// level at row 9, the target is row 9; with no level
												// change, it is row 7.
												if (GetNodeLevel(cell) != level)
												{
													firstDifferent = -1;
													targetRow = j;
													break;
												}
												else if (firstDifferent < 0)
												{
													if (cell.Name != name) firstDifferent = j;
												}
											}
										}
									}
									else
									{
										for (int j = startRow; j >= endRow; j--)
										{
											cell = selection.GetNode(j, node.Column);
											if (cell != null)
											{
												if (GetNodeLevel(cell) != level)
												{
													firstDifferent = -1;
													targetRow = j;
													break;
												}
												else if (firstDifferent < 0)
												{
													if (cell.Name != name) firstDifferent = j;
												}
											}
										}
									}

									// When the scan finds neither a level change nor a name
									// change, targetRow stays at the node's own row.
									if (firstDifferent >= 0) targetRow = firstDifferent;
								}
								// horizontal moving
								if (columnStep != 0)
								{
									if (columnStep > 0)
									{
										for (int x = startColumn; x <= endColumn; x++)
										{
											cell = selection.GetNode(node.Row, x);
											if (cell != null)
											{
												if (GetNodeLevel(cell) != level)
												{
													targetColumn = x;
													break;
												}
											}
										}
									}
									else
									{
										for (int x = startColumn; x >= endColumn; x--)
										{
											cell = selection.GetNode(node.Row, x);
											if (cell != null)
											{
												if (GetNodeLevel(cell) != level)
												{
													targetColumn = x;
													break;
												}
											}
										}
									}
								}
								// The spans come from the cell found at the target, so the
								// selection covers the whole merged cell.
								cell = selection.GetNode(targetRow, targetColumn);
								rowSpan = cell.RowSpan;
								columnSpan = cell.ColumnSpan;
								row = cell.Row;
								column = cell.Column;
							}
						}
						else
						{
							// single cell
							XmlTreeNode next = null;
							switch (args.KeyCode)
							{
								case Keys.Down:
									next = FindAdjacentCell(current, 1, 0, args.Control);
									// columnShift 1 makes a header-selected move start the
									// selection one column left, in the header column.
									columnShift = 1;
									if (next != null)
									{
										// left the rows below the header
										if (headerSelected && header != null && next.Row > header.Row + header.RowSpan)
										{
											columnShift = 0;
										}
									}
									break;
								case Keys.Up:
									next = FindAdjacentCell(current, -1, 0, args.Control);
									columnShift = 1;
									if (next != null)
									{
										// first row below the header
										if (header != null && next.Row == header.Row + 1)
										{
											if (headerSelected)
											{
												next = null;
												args.Handled = true;
											}
											else
											{
												jumpToHeader = true;
												args.Handled = true;
											}
										}
									}
									break;
								case Keys.Left:
									// For a text node, its parent decides whether this is the
									// first entry. The first entry (SourceIndex 0) moves to the
									// parent element's header column rather than to an adjacent
									// cell.
									XmlTreeNode owner = node;
									if (node.IsTextNode)
									{
										owner = node.Parent;
									}
									if (owner.SourceIndex == 0)
									{
										XmlTreeNode parentNode = owner.Parent;
										owner = owner.ParentElement();
										if (owner != null)
										{
											row = node.Row;
											column = node.Column - 1;
											rowSpan = node.RowSpan;
											// The header column is selected with the group
											// header's column span, and the group becomes the
											// active group below.
											columnSpan = owner.Group.Header.ColumnSpan;
											next = null;
											group = owner.Group;
											// grow to the height of the table row
											if (owner != null && parentNode != null)
											{
												TextLayout parentLayout = owner.LayoutSource;
												if (parentLayout != null && parentNode.GroupIndex >= 0)
												{
													// rowSpan is raised to cover the full height of the
													// table row given by the parent's GroupIndex; the
													// bounds height minus one is the span.
													Rectangle rowBounds = parentLayout.GetBounds(-1, -1, parentNode.GroupIndex, -1);
													if (rowSpan < rowBounds.Height - 1) rowSpan = rowBounds.Height - 1;
												}
											}
										}
									}
									else
									{
										next = FindAdjacentCell(current, 0, -1, args.Control);
									}
									if (next != null)
									{
										// first row of a group: select with its header
										if (next.Group != null && next.Parent == null && next.Group.Header != null && next.Row == next.Group.Header.Row + 1)
										{
											jumpToHeader = true;
											header = next.Group.Header;
										}
										movedLeft = true;
									}
									else
									{
										// When no cell lies to the left the press is consumed, and
										// nothing is selected unless the header-column case above
										// set row.
										args.Handled = true;
									}
									break;
								case Keys.Right:
									if (headerSelected)
									{
										// With the header selected alone, Right moves to the cell
										// just right of it.
										next = current;
									}
									else
									{
										bool jumped = false;
										next = FindAdjacentCell(node, 0, 1, args.Control);
										// no cell to the right: step into the content
										if (next == node && !next.IsCollapsed && !args.Control && !args.Shift)
										{
											if (node.IsInGroup)
											{
												if (node.Group.Count > 0)
												{
													next = selection.GetNode(node.Row + 2, node.Column + 1);
													jumped = true;
												}
											}
											else if (!node.IsTextNode && !node.IsMarked)
											{
												next = selection.GetNode(node.Row + 1, node.Column + 1);
												jumped = true;
											}
											
											// If stepping in found nothing new, stayed is set and
											// passed to ScrollToCell.
											if (next == node)
											{
												stayed = true;
											}
										}
										// first row of a group: select with its header
										if (!jumped && next != null && next.Group != null && next.Parent == null && next.Group.Header != null && next.Row == next.Group.Header.Row + 1)
										{
											jumpToHeader = true;
											header = next.Group.Header;
										}
									}
									break;
							}

							if (next != null)
							{
								row = next.Row;
								column = next.Column;
								rowSpan = next.RowSpan;
								columnSpan = next.ColumnSpan;
								// grow to the height of the table row
								if (headerSelected)
								{
									XmlTreeNode parentElement = next.ParentElement();
									if (parentElement != null && next.Parent != null)
									{
										TextLayout parentLayout = parentElement.LayoutSource;
										if (parentLayout != null)
										{
											int tableRow = next.Parent.GroupIndex;
											if (tableRow >= 0)
											{
												Rectangle rowBounds = parentLayout.GetBounds(-1, -1, tableRow, -1);
												if (rowSpan < rowBounds.Height - 1) rowSpan = rowBounds.Height - 1;
											}
										}
									}
								}
							}
						}

						// A negative row means no target was found, so the selection and scroll
						// position stay unchanged.
						if (row >= 0)
						{
							bool moveCursor = true;
							if (args.Shift)
							{
								moveCursor = selection.ExtendTo(selection.GetNode(row, column), true);
								
								// extend over a whole table row
								if (!moveCursor)
								{
									XmlTreeNode target = selection.GetNode(row, column);
									if (target != null && target.IsFirstChildOfGroup && jumpToHeader)
									{
										int top = Math.Min(selection.StartRow, target.Row);
										int bottom = Math.Max(selection.EndRow, row + target.RowSpan);
										int left = Math.Min(selection.StartColumn, target.Column);
										int right = Math.Max(selection.EndColumn, target.Column + target.ColumnSpan);
										group = target.Group;
										ApplyCellBounds(top, left, bottom - top, right - left, false, false, false, false);
										moveCursor = true;
									}
								}
							}
							else if (headerSelected)
							{
								if (columnShift != 0)
								{
									// The selection starts columnShift columns to the left and is
									// as wide as the header, which keeps the header column in the
									// selection.
									selection.SelectRange(false, true, row, column - columnShift, rowSpan, header.ColumnSpan);
								}
								else
								{
									selection.SelectRange(false, true, row, column, rowSpan, columnSpan);
								}
								selection.ActiveGroup = header.Group;
							}
							else if (jumpToHeader)
							{
								// A jump next to a header selects header.RowSpan - 1 rows from the
								// target row.
								selection.SelectRange(false, true, row, column, header.RowSpan - 1, columnSpan);
							}
							else
							{
								selection.SelectRange(false, true, row, column, rowSpan, columnSpan);
							}
							
							if (moveCursor)
							{
								if (headerSelected)
								{
									// Again the cursor goes to the header column with a column
									// span of 0.
									selection.SetCursor(row, column - columnShift, rowSpan, 0);
								}
								else
								{
									selection.SetCursor(row, column, rowSpan, columnSpan);
								}
							}

							if (group != null)
							{
								// group is set by the move into the header column or by the union
								// case above, and becomes the active group.
								selection.ActiveGroup = group;
							}
							RefreshCell();
							// movedLeft or stayed passes a flag to ScrollToCell.
							ScrollToCell(row, column, rowSpan, columnSpan, movedLeft | stayed, false);

							args.Handled = true;
							HandleKeyDown(args);
						}
					}
				}
			}

			// tab: step into the content
			if (args.KeyCode == Keys.Tab && !args.Control && !args.Shift && !args.Alt)
			{
				XmlTreeNode next = null;
				if (selection.CurrentRow >= 0 && selection.CurrentColumn >= 0)
				{
					node = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);
					if (node != null)
					{
						if (!node.IsCollapsed)
						{
							if (node.IsInGroup)
							{
								if (node.Group.Count > 0)
								{
									next = selection.GetNode(node.Row + 2, node.Column + 1);
								}
							}
							else if (!node.IsTextNode && !node.IsMarked)
							{
								next = selection.GetNode(node.Row + 1, node.Column + 1);
							}
						}
						
						if (next != null)
						{
							selection.SelectRange(false, true, next.Row, next.Column, next.RowSpan, next.ColumnSpan);
							selection.SetCursor(next.Row, next.Column, next.RowSpan, next.ColumnSpan);
							ScrollToCell(next.Row, next.Column, next.RowSpan, next.ColumnSpan);
							RefreshCell();

							HandleKeyDown(args);
						}
					}
				}
				args.Handled = true;
			}

			// Enter
			if (args.KeyCode == Keys.Enter && !args.Control && !args.Shift && !args.Alt && Scheme.OutlineEnabled)
			{
				Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
				// The outline action is recorded only when GetNodeOrder returns a nonzero value;
				// it stores the negated order and the current node. MarkNodeOrder runs in every
				// case.
				int order = GetNodeOrder(null);
				if (order != 0)
				{
					XmlTreeNode current = null;
					if (selection.CurrentRow >= 0 && selection.CurrentColumn >= 0)
					{
						current = selection.GetNode(selection.CurrentRow, selection.CurrentColumn);
					}
					Context.Dispatcher.RecordAction(this, EditCommand.Outline, new object[] { -order, null, current });
				}
				MarkNodeOrder(-1, null);
				UiHelper.SwapCursor(previous);

				args.Handled = true;
			}

			// ctrl-a
			if (args.Control && args.KeyCode == Keys.A)
			{
				TextLayout layout = null;
				if (selection.ActiveGroup != null)
				{
					layout = selection.ActiveGroup.Header.LayoutSource;
				}
				else if (selection.CurrentNode != null)
				{
					XmlTreeNode parent = selection.CurrentNode.ParentElement();
					if (parent != null)
					{
						layout = parent.LayoutSource;
					}
				}
				if (layout != null)
				{
					selection.ClearSelection(false);

					// The selection covers the table body: two rows below and one column right of
					// the header node, spanning layout.RowSpan - 2 rows and ColumnCount - 1
					// columns. Ctrl+A is marked handled only when a layout was found.
					selection.SelectRange(layout.HeaderNode.Row + 2, layout.HeaderNode.Column + 1, layout.RowSpan - 1 -1, layout.ColumnCount - 1);

					RefreshCell();
										
					args.Handled = true;
					HandleKeyDown(args);
				}
			}

			// ctrl+minus/plus
			if (args.Control)
			{
				if (args.KeyCode == Keys.Subtract || args.KeyCode == Keys.Add)
				{
					if (Scheme.OutlineEnabled)
					{
						Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
						bool collapse = args.KeyCode == Keys.Subtract;
						// The action is recorded with 3 for collapse and -3 for expand before the
						// outline level changes.
						Context.Dispatcher.RecordAction(this, EditCommand.Outline, new object[] { collapse ? 3 : -3 });
						ChangeOutlineLevel(collapse);
						UiHelper.SwapCursor(previous);
					}

					// Ctrl+minus/plus is consumed even when outlining is disabled; Ctrl+multiply
					// below behaves the same way.
					args.Handled = true;
				}
			}

			// ctrl+multiply
			if (args.Control)
			{
				if (args.KeyCode == Keys.Multiply)
				{
					if (Scheme.OutlineEnabled)
					{
						Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
						Context.Dispatcher.RecordAction(this, EditCommand.Outline, new object[] { 4 });
						ExpandAll(true);
						UiHelper.SwapCursor(previous);
					}

					args.Handled = true;
				}
			}

			// insert
			if (args.KeyCode == Keys.Insert)
			{
				GetSelectedNode(args.Shift, args.Control);

				args.Handled = true;
			}

			// delete
			if (args.KeyCode == Keys.Delete)
			{
				ExecuteWithCursor(args.Control);

				args.Handled = true;
			}

			// ctrl+c
			if ((args.Control & args.KeyCode == Keys.C))
			{
				Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
				// Shift and Alt are not excluded here; they are passed on to SyncView.
				SyncView(args.Shift, args.Alt);
				UiHelper.SwapCursor(previous);

				args.Handled = true;
			}

			// ctrl+v
			if ((args.Control & args.KeyCode == Keys.V))
			{
				FormatWithWaitCursor(args.Shift, true);

				args.Handled = true;
			}

			// ctrl+x
			if ((args.Control & args.KeyCode == Keys.X))
			{
				Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
				ApplyFormatting(args.Shift);
				UiHelper.SwapCursor(previous);

				args.Handled = true;
			}

			// ctrl+k
			if ((args.Control & args.KeyCode == Keys.K))
			{
				Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
				if (!args.Shift)
				{
					ReplaceWithComments();
				}
				else
				{
					FormatCommentNodes();
				}
				UiHelper.SwapCursor(previous);

				args.Handled = true;
			}

			// ctrl+p
			if ((args.Control & args.KeyCode == Keys.P))
			{
				if (args.Shift)
				{
					OnNamespaceSearchRequested(this, EventArgs.Empty);
				}
				else
				{
					OnSearchRequested(this, EventArgs.Empty);
				}
				args.Handled = true;
			}

			// ctrl+t
			if ((args.Control & args.KeyCode == Keys.T))
			{
				Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
				ShowToolWindow(false);
				UiHelper.SwapCursor(previous);

				args.Handled = true;
			}

			// ctrl+F/H
			if ((args.Control))
			{
				if (
					args.KeyCode == Keys.F
					|| args.KeyCode == Keys.H
				)
				{
					ShowPrimaryWindow();

					args.Handled = true;
				}
			}

			// ctrl+D
			if (args.Control && !args.Shift && args.KeyCode == Keys.D)
			{
				ShowGridPanel();

				args.Handled = true;
			}

			// ctrl+shift+D
			if (args.Control && args.Shift && args.KeyCode == Keys.D)
			{
				ApplyWithWaitCursor();

				args.Handled = true;
			}

			// ctrl+E
			if (args.Control && !args.Shift && !args.Alt && args.KeyCode == Keys.E)
			{
				// The test reads the current cell, but the node is taken from the selection start.
				// Nothing happens for children of rootNode or in compare mode.
				if (selection.CurrentRow >= 0 && selection.CurrentColumn >= 0)
				{
					node = selection.GetNode(selection.StartRow, selection.StartColumn);
					if (node != null && (node.Parent != rootNode) && !CanCompare)
					{
						if (CanRemoveNode(node))
						{
							// A removable node is handled only when the selection cannot be
							// unwrapped. Otherwise, a plain element that is the only selected
							// cell, unattached and with children starts editing.
							if (!CanUnwrapSelection())
							{
								EndEditingNodeWithCursor();
							}
						}
						else if (IsPlainElement(node) && selection.IsSingleCell() && IsUnattachedNode(node) && HasChildren(node))
						{
							BeginEditingNodeWithCursor();
						}
					}
				}

				args.Handled = true;
			}

			// ctrl+y
			if ((args.Control & args.KeyCode == Keys.Y))
			{
				// Ctrl+Y and Ctrl+Z are consumed even when their step is not allowed.
				if (CanEditPath)
				{
					Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
					SaveEditPosition();
					UiHelper.BeginUpdate(Grid);
					StepBackward();
					CloseEditor(false);
					UiHelper.EndUpdate(Grid);
					UiHelper.SwapCursor(previous);
				}

				args.Handled = true;
			}

			// ctrl+z
			if ((args.Control & args.KeyCode == Keys.Z))
			{
				if (CanNavigate)
				{
					Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
					SaveEditPosition();
					UiHelper.BeginUpdate(Grid);
					StepForward();
					CloseEditor(false);
					UiHelper.EndUpdate(Grid);
					UiHelper.SwapCursor(previous);
				}
				args.Handled = true;
			}

			// ctrl+M
			if (args.Control & args.KeyCode == Keys.M)
			{
				Cursor previous = UiHelper.SwapCursor(Cursors.WaitCursor);
				RemoveDuplicates();
				UiHelper.SwapCursor(previous);

				args.Handled = true;
			}

			// ctrl+G
			if (args.Control & args.KeyCode == Keys.G)
			{
				Refresh(args.Shift, null);

				args.Handled = true;
			}

			// ctrl-shift-I
			if (args.Control & args.Shift & !args.Alt & args.KeyCode == Keys.I)
			{
				if (IsBottomPanelOpen)
				{
					ShowReplacePanel();
				}

				args.Handled = true;
			}

			// ctrl+B: remember the path
			if (args.Control && args.KeyCode == Keys.B)
			{
				// The path text is trimmed before it goes into the history. Ctrl+B does not check
				// Shift or Alt.
				AddToHistory(PathTextBox.Text.Trim());

				args.Handled = true;
			}

			// F6/F7
			if (args.KeyCode == Keys.F6 || args.KeyCode == Keys.F7)
			{
				if (!args.Control && !args.Shift && !args.Alt)
				{
					// F6 passes true and F7 false. Shift+F6 and Shift+F7 are handled separately
					// further down.
					NavigateHistory(args.KeyCode == Keys.F6);

					args.Handled = true;
				}
			}

			// F8
			if (args.KeyCode == Keys.F8)
			{
				if (!args.Control && !args.Shift && !args.Alt)
				{
					Context.ToggleStatusPanel();

					args.Handled = true;
				}
			}

			// F5
			if (IsSplit && !args.Control & !args.Shift & !args.Alt & args.KeyCode == Keys.F5)
			{
				// Plain F5 is tested twice. In split view with the bottom panel open, one press
				// both resets the view and runs schema generation.
				ResetView();

				args.Handled = true;
			}

			// alt+F2
			if (IsSplit && !args.Control & !args.Shift & args.Alt & args.KeyCode == Keys.F2)
			{
				CompareIfReady();

				args.Handled = true;
			}

			if (IsBottomPanelOpen)
			{
				if (!args.Control & !args.Shift & !args.Alt & args.KeyCode == Keys.F5)
				{
					Context.RunSchemaGeneration();

					args.Handled = true;
				}
			}

			// F3/F4 previous/next
			if (!args.Control & !args.Shift & !args.Alt & args.KeyCode == Keys.F3)
			{
				UpdateSearchPanel(false);

				args.Handled = true;
			}

			if (!args.Control & !args.Shift & !args.Alt & args.KeyCode == Keys.F4)
			{
				UpdateSearchPanel(true);

				args.Handled = true;
			}

			// shift+F6..F10
			if (!args.Control && args.Shift && !args.Alt)
			{
				if (args.KeyCode == Keys.F6 || args.KeyCode == Keys.F7 || args.KeyCode == Keys.F8 || args.KeyCode == Keys.F9 || args.KeyCode == Keys.F10)
				{
					Context.HandleFunctionKey(args.KeyCode);

					args.Handled = true;
				}
			}

			// Escape
			if (args.KeyCode == Keys.Escape)
			{
				// While a column resize drag is active, Escape restores resizeStartWidth on the
				// column indexed by pendingRowHold and ends the drag through the mouse-up handler.
				if (isColumnResizeHit && (pendingRowHold >= 0))
				{
					UiHelper.SetColumnWidth(
						Grid, 
						pendingRowHold, 
						resizeStartWidth, 
						Scheme.AutoSizeColumns
					);
					HandleGridMouseUp(null, null);

					args.Handled = true;
				}
				else if (CurrentCell2 != null)
				{
					// Otherwise, when CurrentCell2 is set, Escape clears it and records a
					// keystroke action carrying a decoded name and three zeros.
					CurrentCell2 = null;
					Context.Dispatcher.RecordAction(this, EditCommand.KeyStroke, new object[] {
						UiHelper.Decode(new byte[] { 216, 238, 254, 252, 237, 248 }, 157)
						,0
						,0
						,0
					});
					RefreshCell();

					args.Handled = true;
				}
			}

			// typing starts editing the selected cell
			if (!args.Control & !args.Alt)
			{
				// Without Control or Alt, the node at the selection start is checked for a
				// whole-cell selection before typing can start an edit.
				node = selection.GetNode(selection.StartRow, selection.StartColumn);
				if (node != null)
				{
					if (selection.StartRow >= 0 && selection.StartColumn >= 0)
					{
						if (selection.StartRow == node.Row)
						{
							// whole cell selected
							if (selection.EndRow == node.Row + node.RowSpan || node.IsFirstChildOfGroup)
							{
								if (selection.StartColumn == node.Column && selection.EndColumn == node.Column + node.ColumnSpan)
								{
									// The text follows the effective case: Shift XOR Caps Lock.
									string text = UiHelper.KeyToText(args.KeyData, args.Shift ^ Control.IsKeyLocked(Keys.CapsLock));

									// ignore control characters
									if (text.Length > 0)
									{
										char first = text[0];
										// Characters 0 to 31 are control characters and produce no
										// text.
										if (first >= '\0' && first < ' ')
										{
											text = "";
										}
									}

									// edit mode
									if (Scheme.TypeToEdit)
									{
										if (text.Length > 0)
										{
											// send char to control
											pendingText = text;

											// move to proper visible row in grid
											int visibleRow = node.Row - RowOffset;
											if (visibleRow >= Grid.Rows.Count || visibleRow < 0)
											{
												ScrollToCell(node.Row, node.Column, node.RowSpan, node.ColumnSpan, false, true);
												ShowCell(false);
											}

											// set current cell
											CurrentCell = Grid.Rows[node.Row - RowOffset].Cells[node.Column];
											Grid.BeginEdit(false);
										}
										else if (args.KeyCode == Keys.F2)
										{
											// F2 starts editing with no pending text, so the
											// editor opens on the existing value.
											pendingText = "";

											// move to proper visible row in grid
											int visibleRow = node.Row - RowOffset;
											if (visibleRow >= Grid.Rows.Count || visibleRow < 0)
											{
												ScrollToCell(node.Row, node.Column, node.RowSpan, node.ColumnSpan, false, true);
												ShowCell(false);
											}

											// set current cell
											CurrentCell = Grid.Rows[node.Row - RowOffset].Cells[node.Column];
											Grid.BeginEdit(false);
										}
									}

									// Any key without Control or Alt on a whole-cell selection is
									// consumed here, even with TypeToEdit off or no text, and this
									// includes arrows handled earlier.
									args.Handled = true;
								}
							}
						}
					}
				}
			}

			// The returned value reflects every branch that matched during this call.
			return args.Handled;
		}
    }
}
