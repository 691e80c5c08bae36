/*
 * Custom painting for a DataGridView that shows a scrolling window onto a grid of XML tree nodes.
 * Each grid row index is shifted by RowOffset to get the model row, and the selection object
 * supplies the node, its spans and the row heights for each cell. OnCellPainting picks colors from
 * the scheme, the compare analyzer and the validation state, and draws spanned node text across
 * merged cells by offsetting into neighbouring columns and rows. It then draws grid lines,
 * highlight borders and drag borders, and stores the last anchor cell and its borders in shared
 * fields so later covered cells can reuse them. OnRowPrePaint lays out rows and syncs their
 * heights; near the grid's end it moves RowOffset and resets scrolling, which OnRowPostPaint keeps
 * in place while ResetScrollPending is set.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace XmlEditor
{
	public partial class XmlGridEditor : IDisposable
	{
		#region Event Handling Functions

			/// <summary>
			/// Paints one cell entirely by hand and sets e.Handled so default painting never runs.
			/// Node cells get span, compare and validation decorations; cells without a node are
			/// filled with an empty-area or empty-row color.
			/// </summary>
			void OnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
			{
				bool IsActive = false;
				bool Boundary = false;
				bool IsLeft = false;
				bool IsTop = false;
				// IsPartOfSVG is true only at the node's own anchor cell. IsPartOfTVG marks the
				// other cells in the column of an expanded grouped node, which draw an index strip
				// instead of text.
				bool IsPartOfSVG = false;
				bool IsPartOfTVG = false;
				bool GroupLeft = false;
				bool ShowInsertMarker = false;
				bool IsInvalidMember = false;

				// Each SummaryFlags holds per-edge booleans (Top, Bottom, Left, Right) for the
				// highlight frame and the two validation border sets, all starting false.
				SummaryFlags IsFrame = new SummaryFlags(false);
				SummaryFlags IsSlashEdge = new SummaryFlags(false);
				SummaryFlags IsBackSlashEdge = new SummaryFlags(false);

				// Set from ComputeBorderPoint's X. Values above zero are used as a 1-based member
				// index into the node's group (Members[BackSlashCol - 1]) and shown as the index
				// label.
				int BackSlashCol = -1;
				// Adding RowOffset turns the visible grid row into the model row that selection
				// works with.
				int ClashRow = e.RowIndex + RowOffset;
				int ClashCol = e.ColumnIndex;

				int LastRow;
				int LastCol;
				int IndexEdge = 0;

				// Header cells (index -1) return with Handled still false, so the grid paints them
				// itself.
				if (e.RowIndex < 0 || ClashCol < 0)
					return;

				// Selection highlighting is suppressed while isUpdating is set, and also when a
				// CurrentCell2 exists but the grid lacks focus.
				IsActive = selection.IsCellSelected(ClashRow, ClashCol) && !isUpdating;
				if (CurrentCell2 != null && !IsGridFocused)
                    IsActive = false;

				Color FGColor = IsActive ? Scheme.SelectedTextColor : Scheme.TextColor;
				Color BGColor = IsActive ? Scheme.SelectedBackgroundColor : Scheme.BackgroundColor;
				Color TextColor = IsActive ? Scheme.SelectedHeaderColor : Scheme.HeaderColor;
				// CZColor fills the text area of group member cells; it switches to the selected
				// background when the node's anchor cell is selected.
				Color CZColor = Scheme.BackgroundColor;
				Color CellColor = TextColor;

				// GetNode can return a node anchored at another row or column when this cell lies
				// under its span. A null result skips to the empty-area painting at the end.
				XmlTreeNode TheCell = selection.GetNode(ClashRow, ClashCol);

				if (TheCell != null)
				{
					Boundary = selection.IsCellSelected(TheCell.Row, TheCell.Column);
					if (Boundary)
						CZColor = Scheme.SelectedBackgroundColor;

					// Values from a source (SourceIndex >= 0) take the header color as background,
					// which overrides the attribute color.
					if (TheCell.IsNodeValue && !TheCell.IsPlaceholder)
					{
						if (TheCell.IsAttribute)
							BGColor = IsActive ? Scheme.SelectedAttributeColor : Scheme.AttributeColor;

						if (TheCell.SourceIndex >= 0)
							BGColor = TextColor;
					}

					Font CellFont = TheCell.ResolveFont(Scheme);

					// IsLeft means the text is drawn from the node's first column across its span.
					// IsTop (text or collapsed nodes with a row span) also starts the drawing from
					// the node's first row.
					if (TheCell.ColumnSpan > 0 && TheCell.Row == ClashRow)
						IsLeft = true;

					if (TheCell.RowSpan > 0)
						if (TheCell.IsTextNode || TheCell.IsCollapsed)
						{
							IsLeft = true;
							IsTop = true;
						}

					if (TheCell.Row == ClashRow && TheCell.Column == ClashCol)
						IsPartOfSVG = true;

					if (TheCell.IsInGroup && !TheCell.IsCollapsed && TheCell.Column == ClashCol && !IsPartOfSVG)
						IsPartOfTVG = true;

					// A nonzero Y from ComputeBorderPoint marks this cell as carrying a group
					// border line along its bottom (GroupLeft).
					Point BorderPoint = ComputeBorderPoint(TheCell, ClashRow, ClashCol);

					BackSlashCol = BorderPoint.X;
					if (BorderPoint.Y != 0)
						GroupLeft = true;

					// Spanned cells measure from the node's anchor; otherwise the painted cell is
					// its own owner. Example: a node at row 4, column 1 spanning three columns,
					// painted at column 3, gives LastRow 4 and LastCol 1.
					if (IsLeft | IsTop)
					{
						LastRow = TheCell.Row;
						LastCol = TheCell.Column;
					}
					else
					{
						LastRow = ClashRow;
						LastCol = ClashCol;
					}

                    // OwnerCell supplies the name, text and line count drawn for the span.
                    XmlTreeNode OwnerCell = selection.GetNode(LastRow, LastCol);

					// In compare mode, colors come from the Analyzer flags and CompareStyle
					// instead of the plain scheme.
					if (CanCompare)
					{
						if (TheCell != null)
						{
                            // Linked is the editor at the other end of the comparison. Flags are
                            // merged into its analyzer so the matched node is marked on that side
                            // too.
                            XmlGridEditor Linked = CellWriter.GetOtherEnd(this);
							XmlTreeNode Two = null;

                            // Only leaf attribute values that are real values (not placeholders)
                            // are matched. IsVisited makes sure each one is processed once across
                            // repaints.
                            if (TheCell.ChildCount == 0 && TheCell.IsTextNode && TheCell.IsAttribute && TheCell.IsNodeValue && !TheCell.IsPlaceholder)
                            {
								if (!TheCell.IsVisited)
                                {
									XmlTreeNode Top = null;
                                    XmlTreeNode Left = TheCell.Parent;

                                    if (Left != null)
										Top = Left.Parent;

                                    if (Top != null)
                                    {
                                        // If the grandparent or the parent is already read, the
                                        // value is flagged with 2 and no partner. Otherwise a
                                        // grouped grandparent is looked up through FindErrorCell
                                        // to find its counterpart.
                                        if (Analyzer.IsRead<XmlTreeNode>(Top) || Analyzer.IsRead<XmlTreeNode>(Left))
                                            FlagNode<XmlTreeNode>(TheCell, 2, null);
                                        else if (Top.IsInGroup && Top.GroupIndex >= 0 && !Analyzer.IsRead<XmlTreeNode>(Top))
                                        {
                                            bool TopX, TopLast, TopLeftTentacle;
											Two = FindErrorCell(Top, false, true, out TopX, out TopLast, out TopLeftTentacle);
											if (Two != null)
											{
												// When FindErrorCell reports TopX, or the parent's
												// name is not found in the counterpart group, the
												// value is only marked visited.
												if (TopX)
													TheCell.IsVisited = true;
												else if (Two.IsInGroup && Two.Group != null)
												{
                                                    // The parent's name and attribute kind give an index
                                                    // in the counterpart group; the counterpart child at
                                                    // that value is the matching parent.
                                                    int TopLCol = Two.Group.IndexOf(Left.Name, Left.IsAttribute);
													if (TopLCol >= 0)
													{
														XmlTreeNode TopLeft = Two.FindChildByValue(TopLCol);

                                                        if (TopLeft != null)
														{
                                                            XmlTreeNode Fork = TopLeft.FirstChildUnwrapped;
                                                            // Element partners get flag 2 here and flag 32
                                                            // merged on the other editor's node. Attribute
                                                            // partners are only marked visited, and so is the
                                                            // partner leaf if it has no children.
                                                            if (!TopLeft.IsAttribute)
                                                            {
																FlagNode<XmlTreeNode>(TheCell, 2, Fork);
                                                                Linked.Analyzer.MergeFlags(Fork, 32);
															}
                                                            else
                                                            {
																TheCell.IsVisited = true;
                                                                if (!Fork.IsVisited && Fork.ChildCount == 0)
                                                                    Fork.IsVisited = true;
                                                            }
														}
													}
													else
													{
														TheCell.IsVisited = true;
													}
												}
											}
										}
                                    }
                                }

                                // Keeps ChangeTracker in step with the analyzer's secondary flag
                                // count after any flags set above.
                                ChangeTracker.LastFlagCount = Analyzer.SecondaryFlagCount;
                            }

                            // In a group strip, the index color follows the group member for this
                            // row. BackSlashCol picks the member directly; otherwise the row's
                            // distance below the group header, minus two, is mapped to a line
                            // through LayoutSource.
                            if (IsPartOfTVG)
							{
								if (TheCell.IsInGroup && TheCell.Group != null)
								{
									XmlTreeNode SlashToBase = null;

									if (BackSlashCol > 0)
										SlashToBase = TheCell.Group.Members[BackSlashCol - 1];
									else
									{
										// Example: a header at row 10 and ClashRow 14 give
										// SlashRow 2, and IndexOfLine(2) then selects the member.
										int SlashRow = ClashRow - TheCell.Group.Header.Row - 2;

										if (SlashRow >= 0)
										{
											int SlashTopCol = TheCell.LayoutSource.IndexOfLine(SlashRow);
											SlashToBase = TheCell.Group.Members[SlashTopCol];
										}
									}

                                    if (SlashToBase != null)
                                    {
                                        if (Analyzer.IsRead<XmlTreeNode>(SlashToBase))
                                        {
                                            if (IsActive)
                                                CellColor = CompareStyle.XmlInsertedNodeModifiedColor;
                                            else
                                                CellColor = CompareStyle.XmlInsertedNodeColor;
                                        }
                                        else if (Analyzer.IsDefined<XmlTreeNode>(TheCell))
                                        {
                                            if (IsActive)
                                                CellColor = CompareStyle.XmlValueModifiedColor;
                                            else
                                                CellColor = CompareStyle.XmlValueColor;
                                        }
                                    }
                                }
							}
							else if (OwnerCell.Name != null && TheCell.Row == ClashRow && TheCell.IsInGroup)
							{
								if (Analyzer.IsRead<XmlTreeNode>(TheCell.Parent))
                                    Analyzer.ReplaceFlags(TheCell.Group, 2);

								if (Analyzer.IsRead<NodeGroup>(TheCell.Group))
									BGColor = IsActive ? CompareStyle.XmlInsertedNodeModifiedColor : CompareStyle.XmlInsertedNodeColor;
								else if (Analyzer.IsDefined<NodeGroup>(TheCell.Group))
									BGColor = IsActive ? CompareStyle.XmlValueModifiedColor : CompareStyle.XmlValueColor;
							}
							else if (Analyzer.IsRead<XmlTreeNode>(TheCell))
							{
								if (IsActive)
									BGColor = TheCell.IsAttribute ? CompareStyle.ReadAttributeColor : CompareStyle.XmlInsertedNodeModifiedColor;
								else
									BGColor = TheCell.IsAttribute ? CompareStyle.ReadAttributeColorInactive : CompareStyle.XmlInsertedNodeColor;
							}
							else if (Analyzer.IsDefined<XmlTreeNode>(TheCell))
							{
								if (IsActive)
									BGColor = TheCell.IsAttribute ? CompareStyle.DefinedAttributeColor : CompareStyle.XmlValueModifiedColor;
								else
									BGColor = TheCell.IsAttribute ? CompareStyle.DefinedAttributeColorInactive : CompareStyle.XmlValueColor;
							}

							// The highlight frame edges come from neighbouring cells, except for
							// the first child of a group.
							if (!TheCell.IsFirstChildOfGroup)
								IsFrame = ComputeNeighborBorders(TheCell, ClashRow, ClashCol);
						}

						// Selected cells in an unfocused grid are dimmed by blending with a gray
						// of alpha 10.
						if (IsActive && !Grid.Focused)
						{
							Color Dim = Color.FromArgb(10, Color.Gray);
							TextColor = UiHelper.BlendColors(TextColor, Dim);
							BGColor = UiHelper.BlendColors(BGColor, Dim);
						}
					}

					// Validation borders are computed only when the bottom panel is open or
					// selection borders are on. For grouped non-text nodes with a member index,
					// the member is checked instead of the group node.
					if (IsBottomPanelOpen || HasSelectionBorders)
					{
						if (TheCell != null)
						{
							XmlTreeNode BorderCell = TheCell;
							if (!BorderCell.IsTextNode && BorderCell.IsInGroup && BorderCell.GroupIndex >= 0 && BorderCell.Group != null && BackSlashCol > 0)
								BorderCell = BorderCell.Group.Members[BackSlashCol - 1];

							IsSlashEdge = GetValidationBorders(ref IsBackSlashEdge, BorderCell, ClashRow, ClashCol, false, IsTop);
						}
					}

					// The current cell gets the highlight colors on its own row. It also gets them
					// across its whole span when it is a text node or a collapsed non-text node.
					if (TheCell == CurrentCell2)
					{
						bool IsLeafOnly = !TheCell.IsTextNode & TheCell.IsCollapsed;
						if (TheCell.IsTextNode || TheCell.Row == ClashRow || IsLeafOnly)
						{
							BGColor = Scheme.HighlightBackgroundColor;
							FGColor = Scheme.HighlightTextColor;
						}
					}

					// Cells hidden under another node's span are skipped, except group strip
					// cells, which draw their own index column.
					if (!selection.IsHiddenBySpan(ClashRow, ClashCol) || IsPartOfTVG)
					{
						e.Graphics.FillRectangle(new SolidBrush(BGColor), e.CellBounds);

						Rectangle IndexRect = Rectangle.Empty;
						Rectangle TextRect = Rectangle.Empty;

						// NoPrefix keeps '&' literal. Only wrapped text nodes break words, and
						// PreserveGraphicsClipping keeps drawing inside the grid's clip.
						TextFormatFlags Flags = TextFormatFlags.NoPrefix;
						if (Scheme.WrapCellText && TheCell.IsTextNode)
							Flags |= TextFormatFlags.WordBreak | TextFormatFlags.WordEllipsis;
						else
							Flags |= TextFormatFlags.WordEllipsis;
						Flags |= TextFormatFlags.PreserveGraphicsClipping;

						string IndexText = "";
						// Member cells show a right-aligned index shifted by IndexBase when
						// UseIndexBase is set. BackSlashCol 1 shows "0" with IndexBase 0 and "1"
						// with IndexBase 1.
						if (BackSlashCol > 0)
						{
							CellFont = Scheme.IndexFont;
							if (Scheme.UseIndexBase)
								IndexText = (BackSlashCol + Scheme.IndexBase - 1).ToString();
							else
								IndexText = BackSlashCol.ToString();

							if (TheCell.Group != null)
							{
								XmlTreeNode Member = TheCell.Group.Members[BackSlashCol - 1];
								// Members that report they are not group-ordered get an extra "×"
								// drawn in the index strip.
								if (!Member.IsGroupOrdered())
									IsInvalidMember = true;
							}

							Flags &= ~TextFormatFlags.Left;
							Flags |= TextFormatFlags.Right;
						}

						// Spanned text is shifted left and up by the columns and rows between the
						// anchor and this cell, so every covered cell draws the same text in the
						// same place and only its own part shows. Example: anchor at column 1,
						// painting column 3, with columns 1 and 2 each 80 wide, gives OffsetX 160.
						int SpanWidth = e.CellBounds.Width;
						int OffsetX = 0;
						int FirstColWidth = SpanWidth;
						int SpanHeight = e.CellBounds.Height;
						int OffsetY = 0;

						if (IsLeft)
						{
							SpanWidth = TheCell.GetGridViewWidth(Grid);
							for (int ColIndex = LastCol; ColIndex < ClashCol; ColIndex++)
								OffsetX += Grid.Columns[ColIndex].Width;
							FirstColWidth = Grid.Columns[LastCol].Width;
						}

						if (IsTop)
						{
							SpanHeight = TheCell.GetSpanHeight(selection);
							for (int RowIndex = LastRow; RowIndex < ClashRow; RowIndex++)
								OffsetY += selection.RowHeights[RowIndex];
						}

						// SpanRect covers the whole span in this cell's coordinates and is used
						// for the validation and drag borders.
						Rectangle SpanRect = new Rectangle(e.CellBounds.Left - OffsetX, e.CellBounds.Top - OffsetY, SpanWidth - 1, SpanHeight - 1);

						bool ShowSpace = Scheme.ShowSpacePreserve && TheCell.IsMultilineText;
						// Elements, and multi-line text when ShowSpacePreserve is on, get an
						// expander icon at the span's top-left; the text area then moves right
						// past it.
						if (!TheCell.IsTextNode && !TheCell.HasOnlyTextChild || ShowSpace)
						{
							if (IsPartOfSVG || IsLeft || IsTop)
							{
								bool Written = false;
								bool Required = false;
								bool InClosure = false;

								if (CanCompare)
								{
									Written = Analyzer.IsWritten<XmlTreeNode>(TheCell);
									Required = Analyzer.IsRequired<XmlTreeNode>(TheCell);
								}

								if (IsBottomPanelOpen || HasSelectionBorders)
								{
									SchemaValidator Validator = Model;
									if (HostForm.ActiveEditor != null)
										Validator = HostForm.ActiveEditor.Model;

									if (Validator != null && Validator.NodeClosure.Contains(TheCell))
										InClosure = true;
								}

								PaintExpanderCell(e, e.CellBounds.Left - OffsetX + Scheme.CellPaddingX, e.CellBounds.Top - OffsetY + Scheme.CellPaddingY, TheCell.IsCollapsed, Written, Required, InClosure, ShowSpace);

								// The rectangle's left edge is CellBounds.Left - OffsetX, so
								// subtracting IconSpace from OffsetX moves the text right by
								// padding, icon width and padding.
								int IconSpace = Scheme.CellPaddingX + Scheme.IconWidth + Scheme.CellPaddingX;
								OffsetX -= IconSpace;
								SpanWidth -= IconSpace;
								FirstColWidth -= IconSpace;
							}
						}

						if (!IsPartOfTVG)
						{
							TextRect = new Rectangle(e.CellBounds.Left - OffsetX, e.CellBounds.Top - OffsetY, SpanWidth - 1, SpanHeight - 1);

							// IndexEdge is where the bottom group border starts: the left edge of
							// the index column inside this cell.
							if (GroupLeft)
								IndexEdge = e.CellBounds.Left + e.CellBounds.Width - Scheme.IndexColumnWidth - 1;

							// In JSON mode, literal names on text nodes get an insert marker and a
							// 5 pixel text indent.
							if (IsJsonMode && OwnerCell.IsTextNode && !OwnerCell.IsNodeValue && FragmentParser.IsJsonLiteral(OwnerCell.Name))
							{
								ShowInsertMarker = true;
								TextRect.X += 5;
								TextRect.Width -= 5;
							}
						}
						else
						{
							// Group member cells split into a text area filled with CZColor and an
							// index strip IndexColumnWidth wide at the right of the span.
							IndexEdge = e.CellBounds.Left - OffsetX + SpanWidth - Scheme.IndexColumnWidth - 1;
							TextRect = new Rectangle(e.CellBounds.Left - OffsetX, e.CellBounds.Top - OffsetY, SpanWidth - Scheme.IndexColumnWidth, SpanHeight);
							IndexRect = new Rectangle(IndexEdge, e.CellBounds.Top - OffsetY, Scheme.IndexColumnWidth, SpanHeight);
						}

						SolidBrush ForeBrush = new SolidBrush(FGColor);
						Brush BackBrush = new SolidBrush(BGColor);

						e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

						if (IsPartOfTVG)
						{
							SolidBrush GroupBrush = new SolidBrush(CZColor);
							SolidBrush IndexBrush = new SolidBrush(CellColor);

							e.Graphics.FillRectangle(GroupBrush, TextRect);
							e.Graphics.FillRectangle(IndexBrush, IndexRect);
							TextRenderer.DrawText(e.Graphics, IndexText, CellFont, IndexRect, ForeBrush.Color, Flags);

							if (IsInvalidMember)
							{
								Flags &= ~TextFormatFlags.Right;
								TextRenderer.DrawText(e.Graphics, "×", CellFont, IndexRect, ForeBrush.Color, Flags);
							}
						}
						else
						{
							e.Graphics.FillRectangle(BackBrush, TextRect);

							// Compare borders are drawn only on covered cells at the span's edge
							// rows or columns, never at the anchor. Edges are recomputed only when
							// the node differs from the last painted anchor; otherwise the stored
							// PreviousTopBorder is reused.
							if (CanCompare)
							{
								bool ThemeAtRow = IsLeft && (TheCell.Row == ClashRow || TheCell.Row + TheCell.RowSpan == ClashRow);
								bool ThemeAtCol = IsTop && (TheCell.Column == ClashCol || TheCell.Column + TheCell.ColumnSpan == ClashCol);

								if (!IsPartOfSVG)
								{
									if (ThemeAtRow || ThemeAtCol)
									{
										SummaryFlags ThemeEdges = new SummaryFlags(false);
										SummaryFlags ThemeRowEdges = new SummaryFlags(PreviousTopBorder);
										SummaryFlags ThemeColEdges = new SummaryFlags(PreviousTopBorder);

										if (TheCell != LastPaintedCell)
										{
											if (ThemeAtRow)
												ThemeRowEdges = ComputeNeighborBorders(TheCell, ClashRow, TheCell.Column);
											if (ThemeAtCol)
												ThemeColEdges = ComputeNeighborBorders(TheCell, TheCell.Row, ClashCol);
										}

										Rectangle ThemeRect = new Rectangle(TextRect.Left, TextRect.Top, FirstColWidth, TextRect.Height + 1);
										ThemeEdges.Top = ThemeRowEdges.Top & ThemeAtRow;
										ThemeEdges.Bottom = ThemeRowEdges.Bottom & ThemeAtRow;
										ThemeEdges.Left = ThemeColEdges.Left & ThemeAtCol;
										ThemeEdges.Right = ThemeColEdges.Right & ThemeAtCol;

										DrawHighlightBorder(e.Graphics, ThemeRect, ThemeEdges);
									}
								}
							}

							// The same pattern applies to validation borders, using
							// PreviousBottomBorder and drawn over the full SpanRect.
							if (IsBottomPanelOpen)
							{
								bool SelAtRow = IsLeft && (TheCell.Row == ClashRow || TheCell.Row + TheCell.RowSpan == ClashRow);
								bool SelAtCol = IsTop && (TheCell.Column == ClashCol || TheCell.Column + TheCell.ColumnSpan == ClashCol);

								if (!IsPartOfSVG)
								{
									if (SelAtRow || SelAtCol)
									{
										SummaryFlags SelEdges = new SummaryFlags(false);
										SummaryFlags SelRowEdges = new SummaryFlags(PreviousBottomBorder);
										SummaryFlags SelColEdges = new SummaryFlags(PreviousBottomBorder);
										SummaryFlags SelExtra = new SummaryFlags(false);

										if (TheCell != LastPaintedCell)
										{
											if (SelAtRow)
												SelRowEdges = GetValidationBorders(ref SelExtra, TheCell, ClashRow, TheCell.Column, SelAtRow, SelAtCol);
											if (SelAtCol)
												SelColEdges = GetValidationBorders(ref SelExtra, TheCell, TheCell.Row, ClashCol, SelAtRow, SelAtCol);
										}

										Rectangle SelRect = new Rectangle(SpanRect.Left, SpanRect.Top, SpanRect.Width + 1, SpanRect.Height + 1);
										SelEdges.Top = SelRowEdges.Top & SelAtRow | SelColEdges.Top & SelAtCol;
										SelEdges.Bottom = SelRowEdges.Bottom & SelAtRow | SelColEdges.Bottom & SelAtCol;
										SelEdges.Left = SelRowEdges.Left & SelAtRow | SelColEdges.Left & SelAtCol;
										SelEdges.Right = SelRowEdges.Right & SelAtRow | SelColEdges.Right & SelAtCol;

										DrawCellBorders(e.Graphics, SelRect, SelEdges, SelExtra, false);
									}
								}
							}

							// During a drag, the target node shows above/below markers. The top
							// marker appears only on its first row and only when no target line is
							// set.
							if (Drag.IsDragging && TheCell == Drag.TargetNode)
							{
								bool DragAtRow = IsLeft && (TheCell.Row == ClashRow || TheCell.Row + TheCell.RowSpan == ClashRow);
								bool DragAtCol = IsTop && (TheCell.Column == ClashCol || TheCell.Column + TheCell.ColumnSpan == ClashCol);

								if (!IsPartOfSVG)
								{
									if (DragAtCol || DragAtRow)
									{
										SummaryFlags DragEdges = new SummaryFlags(false);

										if (TheCell.Row == LastRow && Drag.TargetLine < 0)
											DragEdges.Top = Drag.Markers.Above;

										if (TheCell.Row + TheCell.RowSpan == ClashRow)
											DragEdges.Bottom = Drag.Markers.Below;

										Rectangle DragRect = new Rectangle(SpanRect.Left, SpanRect.Top, SpanRect.Width + 1, SpanRect.Height + 1);
										DrawSelectionBorder(e.Graphics, DragRect, DragEdges);
									}
								}
							}

							// Only the anchor or span-origin cells build text; other cells draw an
							// empty string over the filled background.
							string CellText = "";
							if (OwnerCell.Name != null && IsPartOfSVG | IsLeft | IsTop)
							{
								int Indent = IndentWidth;

								if (Scheme.WrapCellText)
								{
									int TextWidth = TextRect.Width;
									// The line count limits truncation. Example: a 40 pixel tall
									// rectangle with a 14 pixel font gives 40 / 13 + 2 = 5 lines.
									int Lines = TextRect.Height / Math.Max(1, CellFont.Height - 1) + 2;
									CellText = UiHelper.IndentText(OwnerCell.GetTruncatedText(Lines, TextWidth), Indent);
								}
								else
									CellText = UiHelper.IndentText(OwnerCell.FormattedText, Indent);

								// Collapsed multi-line text with ShowSpacePreserve on shows only
								// its first line.
								if (Scheme.ShowSpacePreserve && OwnerCell.IsCollapsed && OwnerCell.IsMultilineText)
								{
									int LineEnd = CellText.IndexOfAny(new char[] { '\r', '\n' });
									if (LineEnd >= 0)
										CellText = CellText.Substring(0, LineEnd);
								}

								// Group nodes show their member count in brackets. Attributes get
								// an "@ " prefix, but text attributes get it only when they have a
								// SourceIndex.
								if (TheCell.IsInGroup)
									CellText = CellText + " [" + TheCell.Group.Count + "]";
								else if (TheCell.IsAttribute)
								{
									if (!TheCell.IsTextNode || TheCell.SourceIndex >= 0)
										CellText = "@ " + CellText;
								}
							}

							// Single-line text no longer than twice the rectangle width in
							// characters is measured. If it already overflows, six spaces are
							// appended before it is drawn with WordEllipsis.
							if (OwnerCell.LineCount == 1 && CellText.Length <= 2 * TextRect.Width)
							{
								Size TxtSize = TextRenderer.MeasureText(CellText, CellFont);
								if (TxtSize.Width > TextRect.Width)
									CellText += "      ";
							}

							TextRenderer.DrawText(e.Graphics, CellText, CellFont, TextRect, ForeBrush.Color, Flags);

							if (ShowInsertMarker)
								DrawInsertMarker(e, TextRect, CellFont.Height, IsActive);
						}

						// When the whole text rectangle lies inside the clip, selection
						// invalidates this row from the node's column across ColumnSpan columns,
						// so the covered cells repaint with the same text.
						if (TheCell.ColumnSpan > 0)
						{
							if (TextRect.Left >= e.ClipBounds.Left)
							{
								if (TextRect.Left + TextRect.Width <= e.ClipBounds.Left + e.ClipBounds.Width)
								{
									if (IsPartOfSVG || TheCell.IsTextNode)
										selection.InvalidateSpan(ClashRow, TheCell.Column, 0, TheCell.ColumnSpan);
								}
							}
						}
					}

					// Grid line pens depend on selection. For group borders, GetGroupBorderPen may
					// replace the left margin pen, and the bottom line runs from IndexEdge to the
					// cell's right edge.
					Pen LeftMarginColor = (IsActive) ? new Pen(Scheme.SelectedGridLineColor, 1.0F) : new Pen(Scheme.GridLineColor, 1.0F);
					Pen LeftMarginSpan = (IsActive) ? new Pen(Scheme.SelectedGridLineColor, 1.0F) : new Pen(Scheme.GridLineColor, 1.0F);

					if (GroupLeft)
					{
						Pen Tentacle = GetGroupBorderPen(TheCell, null, ClashRow, e, true);
						if (Tentacle != null)
							LeftMarginColor = Tentacle;

						e.Graphics.DrawLine(LeftMarginColor, IndexEdge, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					}
					// The group strip's separator is a vertical line at IndexEdge.
					if (IsPartOfTVG)
						e.Graphics.DrawLine(LeftMarginSpan, IndexEdge, e.CellBounds.Top, IndexEdge, e.CellBounds.Bottom - 1);

					// Drawing order is grid lines, then the highlight frame, then validation
					// borders, with drag markers last on top.
					PaintCellBorders(e, IsPartOfTVG ? IndexEdge : -1, GroupLeft);

					DrawHighlightBorder(e.Graphics, e.CellBounds, IsFrame);

					// The final argument is true while the node's span reaches past this column.
					DrawCellBorders(e.Graphics, e.CellBounds, IsSlashEdge, IsBackSlashEdge, (TheCell.Column + TheCell.ColumnSpan - ClashCol > 0));

					// Drag markers: group strips show them only on the target row. With no target
					// row, they appear at the node's edges: top on its Row, bottom at Row +
					// RowSpan, left at Column, right at Column + ColumnSpan.
					if (Drag.IsDragging && TheCell == Drag.TargetNode)
					{
						SummaryFlags Active = new SummaryFlags(false);
						if (IsPartOfTVG && Drag.TargetRow == ClashRow)
						{
							Active.Top = Drag.Markers.Above;
							Active.Bottom = Drag.Markers.Below;
						}
						if (Drag.TargetRow < 0)
						{
							if (Drag.Markers.Above && ClashRow == Drag.TargetNode.Row)
								Active.Top = true;

							if (Drag.Markers.Below && ClashRow == Drag.TargetNode.Row + Drag.TargetNode.RowSpan)
								Active.Bottom = true;

							if (Drag.Markers.Left && ClashCol == Drag.TargetNode.Column)
								Active.Left = true;

							if (Drag.Markers.Right && ClashCol == Drag.TargetNode.Column + Drag.TargetNode.ColumnSpan)
								Active.Right = true;
						}

						DrawSelectionBorder(e.Graphics, e.CellBounds, Active);
					}

					// Only the anchor cell stores itself and its borders; later covered cells of
					// the same node read these instead of recomputing.
					if (IsPartOfSVG)
					{
						LastPaintedCell = TheCell;
						PreviousTopBorder = new SummaryFlags(IsFrame);
						PreviousBottomBorder = new SummaryFlags(IsSlashEdge);
					}

					e.Handled = true;
					return;
				}

				// Cells without a node: rows past the model's end get the empty-area color, and
				// the rest get the empty-row color.
				if (ClashRow >= selection.RowCount)
				{
					Rectangle NonHookRegion = new Rectangle(e.CellBounds.Left, e.CellBounds.Top, e.CellBounds.Width, e.CellBounds.Height);
					e.Graphics.FillRectangle(new SolidBrush(Scheme.EmptyAreaColor), NonHookRegion);
				}
				else
				{
					Rectangle ParentRegion = new Rectangle(e.CellBounds.Left, e.CellBounds.Top, e.CellBounds.Width, e.CellBounds.Height);
					e.Graphics.FillRectangle(new SolidBrush(Scheme.EmptyRowColor), ParentRegion);
				}

				PaintCellBorders(e, -1, false);

				e.Handled = true;
			}


			void OnRowPrePaint(object sender, DataGridViewRowPrePaintEventArgs e)
			{
				int MatchRow = e.RowIndex + RowOffset;

                // Layout is done lazily for each model row just before its grid row paints.
                LayoutRows(Grid, MatchRow, MatchRow + 1);

				if (MatchRow >= selection.RowCount)
					return;

				// The next grid row's height is also synced so it matches before it paints.
				Grid.Rows[e.RowIndex].Height = selection.RowHeights[MatchRow];

				MatchRow += 1;
				if (MatchRow >= selection.RowCount)
					return;

                // While this row is more than 20 rows from the grid's end, only heights are
                // synced. Closer to the end, the window moves forward instead.
                int RC = Grid.Rows.Count - 20;
				if (e.RowIndex + 1 < RC)
				{
					Grid.Rows[e.RowIndex + 1].Height = selection.RowHeights[MatchRow];
					return;
				}

				// During range selection, the cells at the selection's column bounds in this model
				// row are added, extending the selection as the window moves. The selection order
				// is swapped when the anchor row is below the current row.
				if (IsRangeSelecting)
				{
					int StopAt = Math.Min(selection.AnchorColumn, selection.CurrentColumn);
					int StopAt2 = Math.Max(selection.AnchorColumn, selection.CurrentColumn);
					if (selection.AnchorRow > selection.CurrentRow)
                    {
						int Temp = StopAt;
						StopAt = StopAt2;
						StopAt2 = Temp;
					}

					selection.SelectNode(selection.GetNode(MatchRow - 1, StopAt), true);

					if (StopAt != StopAt2)
						selection.SelectNode(selection.GetNode(MatchRow - 1, StopAt2), true);

					RefreshCell();
				}

				int VisibleRows = Grid.DisplayedRowCount(false);

				// Puts the model row after this one just below the visible rows and scrolls back
				// to the top. Example: MatchRow 100 with 30 visible rows gives RowOffset 69, so
				// grid row 0 shows model row 69.
				RowOffset = MatchRow - VisibleRows - 1;
				Grid.FirstDisplayedScrollingRowIndex = 0;
			}


			/// <summary>
			/// Holds the first displayed row at zero until the last displayed row has painted, then
			/// clears ResetScrollPending.
			/// </summary>
			void OnRowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
			{
				if (ResetScrollPending)
				{
					if (Grid.FirstDisplayedScrollingRowIndex > 0)
						Grid.FirstDisplayedScrollingRowIndex = 0;

					if (e.RowIndex == Grid.DisplayedRowCount(true) - 1)
						ResetScrollPending = false;
				}
			}

		#endregion
	}
}
