/*
 * Draws the editor's visible rows itself on top of the rich text box's own painting. Each row gets
 * diff shading against the other editor supplied by Engine, inline change spans, up to two
 * selection ranges and border lines. WndProc calls OnPaint after the base control paints. OnPaint
 * waits until LineTexts and LineOffsets are filled, then fetches selection bounds and the
 * matched-line arrays. For each row it rebuilds lineMarkers, lineRangeStarts and lineRangeEnds,
 * then draws through DrawSegment using pixel positions from MeasureCharacterPositions. The rest of
 * the file holds the GDI text measuring, a small versioned metrics cache, caret-position
 * properties and accessors over Context and Buffer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using XmlEditor;

namespace TextEditor
{
	public partial class EditorBox : RichTextBox
	{
		/// <summary>
		/// Mono's text box paints its own document on WM_PAINT and marks the paint as handled, so
		/// OnPaint is not raised there even with UserPaint set. The control's drawing runs after it,
		/// while the control is shown, as Windows sends no WM_PAINT to a hidden window.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			// A click gives the box the focus, which a Windows rich edit takes itself; Mono's does not
			// while its form holds no focus, as after a message box closed, and typed keys were lost.
			if (m.Msg == 0x0201) {
				Focus();
			}
			base.WndProc(ref m);

			if (m.Msg == 0x000F && Visible) {
				// The Graphics is created for this one pass and disposed by the using block.
				// Because the clip is the whole client rectangle, OnPaint redraws every row each
				// time.
				using (Graphics graphics = CreateGraphics()) {
					OnPaint(new PaintEventArgs(graphics, ClientRectangle));
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			
			// Line data can still be incomplete here: no offsets, no lines, or a last entry not
			// yet filled. In that case the paint sleeps 5 ms, invalidates itself to retry on a
			// later paint, and draws nothing.
			bool waitNeeded = false;
			
			if (LineOffsets == null) {
				waitNeeded = true;
			}
			else if (LineTexts.Length == 0) {
				waitNeeded = true;
			}
			else if (LineTexts[LineTexts.Length - 1] == null) {
				waitNeeded = true;
			}
			
			if (waitNeeded) {
				Thread.Sleep(5);
				Invalidate();
				return;
			}
		
			// Tabs are drawn as this many spaces. Pixel positions are therefore taken from the
			// expanded text, and span and selection offsets are mapped into it below.
			string tabStr = new string(' ', EffectiveTabWidth);
			string text;
			int line;
			
			bool haveMatch;
		
			// Both two-element arrays are indexed by "round": 0 is the first selection range and 1
			// is the second.
			bool[] needUpdate = new bool[2];
			
			bool[] fillBackground = new bool[2];
			
			bool nextOpenDrawn = true;
			
			Color newLineColor = !IsEmbedded ? Context.Scheme.CompareLineColor : this.ForeColor;
				
			isPainting = true;
			
			lineMarkers = new int[LineTexts.Length];
			lineRangeStarts = new int[LineTexts.Length];
			lineRangeEnds = new int[LineTexts.Length];
			
			int[] matchedLines = null;
			int[] oppositeLines = null;
			List<int> spanStarts = new List<int>();
			List<int> spanEnds = new List<int>();
			List<Color> spanColors = new List<Color>();
			
			Color defaultBackColor = this.BackColor;
			
			Color defaultForeColor = this.ForeColor;
			
			// colorSets[0] holds background colors and colorSets[1] holds text colors. In each,
			// index 0 is the first range's colors and index 1 is the highlight colors of the
			// second range.
			Color[][] colorSets = new Color[2][] { new Color[] { Context.Scheme.SelectedBackgroundColor, Context.Scheme.HighlightBackgroundColor }, new Color[] { Context.Scheme.SelectedTextColor, Context.Scheme.HighlightTextColor } };
			
			if (IsEmbedded) {
				colorSets[0][0] = Context.Scheme.EditSelectionBackgroundColor;
				colorSets[1][0] = Context.Scheme.EditSelectionTextColor;
			}
			
			// For each range, entries [0] and [1] are the first and last line; they are compared
			// with the document line. Entries [2] and [3] are start and end positions;
			// lineWidths[i] is subtracted from them to make them relative to the row.
			int[][] lineInfo = new int[2][] { new int[4], new int[4] };
			
			for (int i = 0; i <= 1; i++) {
				GetSelectionBoundsAt(i, out lineInfo[i][0], out lineInfo[i][1], out lineInfo[i][2], out lineInfo[i][3]);
			}
			
			fillBackground[0] = FirstRangeFlag;
			fillBackground[1] = SecondRangeFlag;
				
			// A range is drawn when it changed or its flag is set. In embedded mode the first
			// range is drawn only when it changed.
			needUpdate[0] = FirstRangeChanged | FirstRangeFlag;
			needUpdate[1] = SecondRangeChanged | SecondRangeFlag;
				
			if (IsEmbedded && needUpdate[0]) {
				needUpdate[0] = FirstRangeChanged;
			}
			
			e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			
			Color lineColor = defaultBackColor;
			EditorBox marksInfo = null;
			
			// If the other editor exists but has no Buffer yet, the same sleep-and-invalidate
			// retry is used as for missing line data.
			if (Engine != null) {
				marksInfo = Engine.GetOtherEditor(this);
				if (marksInfo != null && marksInfo.Buffer == null) {
					Thread.Sleep(5);
					Invalidate();
					return;
				}
				
				matchedLines = Engine.GetMatchedLines(this);
				oppositeLines = Engine.GetOppositeLines(this);
			}
			
			int lineCount = LineTexts.Length;
			
			for (int i = 0; i < lineCount; i++) {
				// Row i on screen shows document line AnchorIndex + i. Its top edge is i *
				// CharWidth, so CharWidth serves as the row height throughout.
				line = AnchorIndex + i;
				
				text = LineTexts[i].Replace("\t", tabStr);

				// ttInfoText indexes the tab-expanded text, and ttInfo indexes the raw line.
				// Positions are converted from raw char offsets to expanded offsets through these
				// two.
				TextBuffer ttInfoText = new TextBuffer(ref text, null, FileEncoding);
				TextBuffer ttInfo = new TextBuffer(ref LineTexts[i], null, FileEncoding);
				
				haveMatch = false;
				
				bool nextMarkDrawn = false;
				bool previousMarkDrawn = false;
				
				// Markers are rebuilt each paint. 0 means no marker, and -1 in the range arrays
				// means no opposite-line range. Later branches set marker 1, 2 or 4 with a range
				// of lines in the other editor.
				lineMarkers[i] = 0;
				lineRangeStarts[i] = -1;
				lineRangeEnds[i] = -1;
				
				spanEnds.Clear();
				spanStarts.Clear();
				spanColors.Clear();
				
				// Diff shading needs both line arrays with one matched/opposite pair per index.
				// Otherwise the row is drawn as plain text.
				if (Engine != null && matchedLines != null && oppositeLines != null && matchedLines.Length == oppositeLines.Length) {
					int curLine = line;
					if (curLine < Buffer.LineCount && DiffColors.ShowInlineChanges) {
						int validPos = Engine.FindUnmatchedLine(this, curLine + 1) - 1;

						if (validPos >= 0) {
							DiffView lineInfoValid = Engine.GetOrCreateView(this, curLine, validPos);

							if (lineInfoValid != null) {
								SequenceTable areaInfoValid = this == lineInfoValid.RightEditor ? lineInfoValid.RightSnapshot : lineInfoValid.LeftSnapshot;
								int[] oneArray = this == lineInfoValid.RightEditor ? lineInfoValid.RightMatchedLines : lineInfoValid.LeftMatchedLines;
								
								// lineHeights[i] is the line's start offset; it is also used as
								// lineStart below. On a miss, ~result - 1 picks the entry before
								// the insertion point, clamped to 0. For example, Offsets
								// {0,10,20} and 15 gives ~2 and then index 1.
								int firstRange = areaInfoValid.Offsets.BinarySearch(lineHeights[i]);
								if (firstRange < 0) {
									firstRange = Math.Max(~firstRange - 1, 0);
								}
								
								// For the end offset, a miss keeps the insertion point itself, so
								// the range covers the entry after the line end. With Offsets
								// {0,10,20} and 25 the result is 3.
								int lastRange = areaInfoValid.Offsets.BinarySearch(lineHeights[i] + text.Length);
								if (lastRange < 0) {
									lastRange = Math.Max(~lastRange, 0);
								}
								
								// Both searches locate the matched entries that cover
								// firstRange..lastRange. The last index is clamped so it never
								// runs past the array.
								int curValidIndex = Array.BinarySearch(oneArray, firstRange);
								if (curValidIndex < 0) {
									curValidIndex = ~curValidIndex;
								}
								
								int lastValidIndex = Array.BinarySearch(oneArray, lastRange);
								if (lastValidIndex < 0) {
									lastValidIndex = ~lastValidIndex;
									if (lastValidIndex >= oneArray.Length) {
										lastValidIndex = oneArray.Length - 1;
									}
								}
								
								int nextSpot = firstRange;
								
								// Walks the matched entries while nextSpot tracks the next
								// expected entry. A jump past nextSpot means an unmatched stretch
								// follows entry x - 1, so that hunk is turned into a span. It is
								// colored as changed when the other side also has text, and as
								// removed otherwise.
								for (int x = curValidIndex; x <= lastValidIndex; x++) {
									if (oneArray[x] > nextSpot) {
										lineInfoValid.ComputeHunkRanges(this, x - 1, lineInfoValid, false, out DiffRange markerA, out DiffRange markerB);

										int diffA = markerA.End - markerA.Start;
										int diffB = markerB.End - markerB.Start;
										
										if (diffA > 0) {
											spanStarts.Add(markerA.Start);
											spanEnds.Add(markerA.End);
											spanColors.Add(diffB > 0 ? DiffColors.ChangedColor : DiffColors.RemovedColor);
										}
										
										nextSpot = oneArray[x];
									}
									
									if (oneArray[x] == nextSpot) {
										nextSpot++;
									}
									
									if (nextSpot > lastRange) {
										break;
									}
								}
								
								// After the walk, a trailing unmatched stretch past the last
								// matched entry, or a view holding a single entry, adds the hunk
								// after lastValidIndex in the same way.
								bool eof = (lastValidIndex > 0 && oneArray.Length - 1 == lastValidIndex && oneArray[lastValidIndex] < areaInfoValid.Length);
								bool eof2 = (lastValidIndex == 0 && oneArray.Length == 1);
								
								if (eof || eof2) {
									lineInfoValid.ComputeHunkRanges(this, lastValidIndex, lineInfoValid, false, out DiffRange markerA, out DiffRange markerB);
									
									int diffA = markerA.End - markerA.Start;
									int diffB = markerB.End - markerB.Start;
									
									if (diffA > 0) {
										spanStarts.Add(markerA.Start);
										spanEnds.Add(markerA.End);
										spanColors.Add(diffB > 0 ? DiffColors.ChangedColor : DiffColors.RemovedColor);
									}
									
									// When the two snapshots carry different labels, the part from
									// EndOffset with length Depth is also marked as changed.
									if (markerA.End <= areaInfoValid.EndOffset && lineInfoValid.LeftSnapshot.Label != lineInfoValid.RightSnapshot.Label) {
										spanStarts.Add(areaInfoValid.EndOffset);
										spanEnds.Add(areaInfoValid.EndOffset + areaInfoValid.Depth);
										spanColors.Add(DiffColors.ChangedColor);
									}
								}
							}
						}
					}
					
					lineColor = defaultBackColor;
					
					if (curLine < Buffer.LineCount) {
						// matchedLines appears to use 1-based line numbers, since it is searched
						// with curLine + 1. A miss means this line has no counterpart and gets the
						// missing-line background.
						int indexOfAnyLine = Array.BinarySearch(matchedLines, curLine + 1);
						if (indexOfAnyLine < 0) {
							EditorBox marksInfoTmp = Engine.GetOtherEditor(this);
							
							lineColor = DiffColors.MissingLineBack;
							newLineColor = DiffColors.MissingLineBorder;
							
							// index is the last matched entry before this line. Marker 4 points at
							// the single opposite line after that match.
							int index = ~indexOfAnyLine - 1;
							if (index >= 0) {
								lineMarkers[i] = 4;
							
								lineRangeStarts[i] = oppositeLines[index] + 1;
								lineRangeEnds[i] = lineRangeStarts[i];
							
								if (index < oppositeLines.Length - 1) {
									// When the opposite lines around this gap are not consecutive,
									// the other side has lines here too. The row becomes a gap
									// (marker 2) covering them; for example, opposite 7 and 10
									// give the range 8..9.
									if (oppositeLines[index] + 1 != oppositeLines[index + 1]) {
										lineColor = DiffColors.GapLineBack;
										newLineColor = DiffColors.GapLineBorder;
									
										lineMarkers[i] = 2;

										lineRangeEnds[i] = oppositeLines[index + 1] - 1;
									}
								}
								else if (marksInfoTmp != null) {
									// After the last matched entry, a gap runs from the other
									// side's next line to Engine.GetLineCount(this). It is only
									// set when that editor has lines past the last opposite line.
									int last = oppositeLines.Length - 1;
									
									if (oppositeLines[last] < marksInfoTmp.Buffer.LineCount) {
										lineColor = DiffColors.GapLineBack;
										newLineColor = DiffColors.GapLineBorder;
									
										lineMarkers[i] = 2;
										
										lineRangeStarts[i] = oppositeLines[oppositeLines.Length - 1] + 1;
										lineRangeEnds[i] = (int)Engine.GetLineCount(this);
									}
								}
							}
							
							// Border lines are considered only when MarginRight + 1 lies strictly
							// between the matched lines around this row. previousMarkDrawn marks
							// the first row after a match, and nextMarkDrawn marks the row just
							// before the next match.
							if (index >= 0 && index + 1 < matchedLines.Length) {
								int cur = MarginRight + 1;
								
								if (matchedLines[index] < cur && cur < matchedLines[index + 1]) {
									if (curLine == matchedLines[index]) {
										previousMarkDrawn = true;
									}

									if (curLine + 1 == matchedLines[index + 1] - 1) {
										nextMarkDrawn = true;
									}
								}
							}
							else if (index >= 0 && index + 1 == matchedLines.Length) {
								int last = MarginRight + 1;
								
								if (matchedLines[index] < last) {
									if (curLine == matchedLines[index]) {
										previousMarkDrawn = true;
									}
									
									if (curLine + 1 == ByteLength) {
										nextMarkDrawn = true;
									}
								}
							}
							
							// The row background extends 100 pixels past ContentWidth so the
							// shading reaches the right edge.
							e.Graphics.FillRectangle(new SolidBrush(lineColor), 0, i * CharWidth, ContentWidth + 100, CharWidth);
						}
						else if (indexOfAnyLine == 0) {
							if (oppositeLines[0] > 1) {
								haveMatch = true;
							
								lineMarkers[i] = 1;
								lineRangeStarts[i] = 1;
								lineRangeEnds[i] = oppositeLines[0] - 1;
							}
						}
						else if (matchedLines[indexOfAnyLine - 1] + 1 == matchedLines[indexOfAnyLine] && oppositeLines[indexOfAnyLine - 1] + 1 != oppositeLines[indexOfAnyLine]) {
							haveMatch = true;
						
							lineMarkers[i] = 1;
							lineRangeStarts[i] = oppositeLines[indexOfAnyLine - 1] + 1;
							lineRangeEnds[i] = oppositeLines[indexOfAnyLine] - 1;
						}
					}
					else if (nextOpenDrawn)	{
						int last = oppositeLines.Length;

						int lastLine = (int)Engine.GetLineCount(this);
						
						if (oppositeLines[last - 1] < lastLine && matchedLines[last - 1] >= Buffer.LineCount) {
							haveMatch = true;
						
							lineMarkers[i] = 1;
							lineRangeStarts[i] = oppositeLines[last - 1] + 1;
							lineRangeEnds[i] = lastLine;
							
							nextOpenDrawn = false;
						}
					}
				}

				Size tmpSize = new Size();
				int[] ww = null;

				bool usedMain = false;
				int lineStart = lineHeights[i];
				
				// Round 1 is handled before round 0. A row lying wholly inside a range is drawn in
				// that range's colors and sets usedMain. The plain text draw is therefore skipped,
				// and the other round draws over it.
				for (int round = 1; round >= 0; round--) {
					if (needUpdate[round] && lineInfo[round][0] < line && line < lineInfo[round][1]) {
						DrawSegment(e.Graphics, 0, 0, LineOffsets[i] + leftMargin, i * CharWidth, ref text, colorSets[1][round], colorSets[0][round]);
						usedMain = true;
					}
					else {
						if (!usedMain) {
							// Plain text is drawn only if no earlier round painted the row. It
							// uses lineColor as background, so missing and gap shading stays under
							// the glyphs.
							TextRenderer.DrawText(e.Graphics, text, this.Font, new Point(LineOffsets[i] + leftMargin, i * CharWidth), defaultForeColor, lineColor, textFormatFlags);
						}
						
						// Mark highlighting
						
						int len = spanStarts.Count;
						
						if (DiffColors.ShowInlineChanges && len > 0) {
							if (ww == null) {
								ww = MeasureCharacterPositions(ref text, ref tmpSize);
							}
						
							for (int r = 0; r < len; r++) {
								// Span offsets are document offsets, so subtracting lineStart
								// makes them relative to the row. A span starting after the line
								// or ending before it is skipped.
								int start = spanStarts[r] - lineStart;
								
								if (start < ttInfo.StringLength) {
									int end = spanEnds[r] - lineStart;
									
									if (end >= 0) {
										if (start > 0) {
											// The raw index goes to a code point index and then to
											// a tab-expanded index. The difference is added so the
											// index points into the expanded text that is drawn.
											int A = ttInfo.CharToCodePointIndex(start);
											int B = ttInfo.TabExpandedIndex(A, EffectiveTabWidth);
											
											start += B - A;
										}
										
										if (end > 0) {
											if (end >= ttInfo.StringLength) {
												end = ttInfo.StringLength;
											}

											int C = ttInfo.CharToCodePointIndex(end);
											int D = ttInfo.TabExpandedIndex(C, EffectiveTabWidth);

											end += D - C;
										}
										else {
											end = 0;
										}
										
										int stringStart = Math.Max(start, 0);
										int stringLength = end - stringStart;
										
										string substring = text.Substring(stringStart, stringLength);
										
										int offset = 0;
										int offsetRight = 0;
										int drawNext = 0;
										
										if (start > 0) {
											// ww[k] is the right edge of character k, so the
											// span's left pixel is the edge of the character
											// before it.
											offset = ww[start - 1];
										}
										
										int overflow = LineOffsets[i] + leftMargin + offset;
										
										// A span that began on an earlier line gets a negative
										// clip. DrawSegment then starts its background fill at the
										// row's left edge instead of at the text origin.
										if (start < 0) {
											offsetRight = -(LineOffsets[i] + leftMargin);
										}
										
										if (stringStart + stringLength > text.Length) {
											drawNext = 2 * ReservedColumns;
										}
										
										DrawSegment(e.Graphics, offsetRight, drawNext, overflow, i * CharWidth, ref substring, defaultForeColor, spanColors[r]);
									}
								}
							}
						}
						
						// Sections
						
						if (needUpdate[round]) {
							// Partial selection drawing applies only on the first or last line of
							// a range, and only when the range position falls within this line.
							if (lineInfo[round][0] == line || line == lineInfo[round][1]) {
								if (lineInfo[round][0] == line && lineInfo[round][2] <= lineWidths[i] + LineTexts[i].Length || lineInfo[round][1] == line && lineWidths[i] <= lineInfo[round][3]) {
									if (ww == null) {
										ww = MeasureCharacterPositions(ref text, ref tmpSize);
									}
									
									// The positions become code point indices relative to the row,
									// clamped to 0..CodePointCount. A multi-line range runs to the
									// line end on its first line and from 0 on its last line.
									int min = Math.Max(0, Math.Min(lineInfo[round][2] - lineWidths[i], ttInfo.CodePointCount));
									int max = Math.Max(0, Math.Min(lineInfo[round][3] - lineWidths[i], ttInfo.CodePointCount));

									if (lineInfo[round][0] < lineInfo[round][1]) {
										if (lineInfo[round][0] == line) {
											max = ttInfo.CodePointCount;
										}
										else {
											min = 0;
										}
									}
									
									int A = ttInfo.TabExpandedIndex(min, EffectiveTabWidth);
									int B = ttInfo.TabExpandedIndex(max, EffectiveTabWidth);
									
									// The code point positions are mapped through tab expansion
									// and back to char indices in the expanded text. This keeps
									// surrogate pairs and tabs aligned with ww.
									int offsetLeft = ttInfoText.CodePointToCharIndex(A);
									int offsetRight = ttInfoText.CodePointToCharIndex(B);

									// Extract the marked substring.
																	
									int diff = offsetRight - offsetLeft;
									
									string substring = text.Substring(offsetLeft, diff);
									
									int hh = 0;
									
									if (offsetLeft > 0) {
										hh = ww[offsetLeft - 1];
									}
									
									// An empty selection with its fill flag set is drawn as a
									// 4-pixel vertical bar at the position. The characters around
									// it are redrawn in the selection text color, widened so
									// surrogate pairs stay whole.
									if (substring.Length == 0 && fillBackground[round]) {
										// ww is null when the expanded text is empty, since
										// MeasureCharacterPositions returns null for zero length.
										// A single zero width stands in.
										if (ww == null) {
											ww = new int[1];
											ww[0] = 0;
										}
										
										int seek = ww[0];
										int drawWidth = ww[0];
										
										if (offsetLeft > 0) {
											int offsetLeftHigh = char.IsLowSurrogate(text, offsetLeft - 1) ? 1 : 0;
											int offsetRightHigh = 0;
											
											if (offsetLeft < text.Length) {
												if (offsetLeft + 1 < text.Length) {
													offsetRightHigh = char.IsLowSurrogate(text, offsetLeft + 1) ? 1 : 0;
												}
												
												substring = text.Substring(offsetLeft - 1 - offsetLeftHigh, 2 + offsetLeftHigh + offsetRightHigh);
											}
											else {
												substring = text.Substring(offsetLeft - 1 - offsetLeftHigh, 1 + offsetLeftHigh);
											}

											if (offsetLeft - 2 - offsetLeftHigh >= 0) {
												hh = ww[offsetLeft - 2 - offsetLeftHigh];
												
												drawWidth = ww[offsetLeft - 1 + offsetRightHigh] - hh;
											}
											else {
												hh = 0;
											}
											
											seek = ww[offsetLeft - 1];
										}
										else {
											if (text.Length > 0) {
												substring = text.Substring(0, char.IsHighSurrogate(text, 0) ? 2 : 1);
											}
											else {
												substring = "";
											}
											
											seek = 0;
											hh = 0;
										}
										
										e.Graphics.DrawLine(new Pen(colorSets[0][round], 4), LineOffsets[i] + leftMargin + seek, i * CharWidth, LineOffsets[i] + leftMargin + seek, (i + 1) * CharWidth);

										// Newlines are replaced with spaces so the redrawn
										// neighbor characters never render a line break glyph.
										substring = substring.Replace('\n', ' ');
									
										TextRenderer.DrawText(e.Graphics, substring, this.Font, new Rectangle(LineOffsets[i] + leftMargin + hh, i * CharWidth, drawWidth + 3, CharWidth), colorSets[1][round], textFormatFlags);
									}
									else {
										DrawSegment(e.Graphics, 0, 0, LineOffsets[i] + leftMargin + hh, i * CharWidth, ref substring, colorSets[1][round], colorSets[0][round]);
									}
								}
							}
						}
						
						usedMain = true;
					}
				}
				
				// Borders are 1-pixel rows at the top or bottom edge, in newLineColor.
				if (previousMarkDrawn) {
					e.Graphics.FillRectangle(new SolidBrush(newLineColor), 0, i * CharWidth, ContentWidth + 100, 1);
				}
				
				if (nextMarkDrawn) {
					e.Graphics.FillRectangle(new SolidBrush(newLineColor), 0, (i + 1) * CharWidth - 1, ContentWidth + 100, 1);
				}
				
				if (haveMatch) {
					e.Graphics.FillRectangle(new SolidBrush(DiffColors.MissingLineBack), 0, i * CharWidth, ContentWidth + 100, 2);
				}
			}
			
			// The frame is drawn when the box has focus. It is also drawn when AnchorMatch is
			// active and the selected tab is the host control's third ancestor.
			if (HasRedo) {
				bool drawRect = Focused;
				
				if (!drawRect) {
					if (Context.AnchorMatch.IsActive && Context.SplitPanel.ActiveTabs.SelectedTab == hostControl.Parent.Parent.Parent) {
						drawRect = true;
					}
				}

				if (drawRect) {
					e.Graphics.DrawRectangle(new Pen(SystemColors.WindowFrame, 1), new Rectangle(0, 0, this.Width - 5, this.Height - 5));
				}
			}
			
			// isPainting is true only for the duration of the row drawing above. Autocomplete and
			// caret state are refreshed after everything has been drawn.
			isPainting = false;
			
			matchedLines = null;
			oppositeLines = null;
			
			FlushAutoComplete();
			
			UpdateCaretState();
		}
		
		private void DrawSegment(Graphics graphics, int clipLeft, int extraWidth, int x, int y, ref string text, Color foreColor, Color backColor)
		{
			// The background width is the measured text width minus clipLeft plus extraWidth. With
			// a negative clipLeft the fill starts further left than the text and widens by the
			// same amount.
			int width = MeasureTextWidth(ref text, null) - clipLeft + extraWidth;
			
			// MeasureTextWidth leaves out a trailing newline, so a selected line break gets at
			// least 2 pixels of fill to keep it visible.
			if (text.EndsWith("\n", StringComparison.Ordinal)) {
				width += Math.Max(ReservedColumns / 2, 2);
			}
			else if (text.EndsWith("\r", StringComparison.Ordinal)) {
				width += Math.Max(ReservedColumns / 2, 2);
			}
			
			graphics.FillRectangle(new SolidBrush(backColor), x + clipLeft, y, width, CharWidth);
			
			TextRenderer.DrawText(graphics, text, this.Font, new Point(x, y), foreColor, textFormatFlags);
		}

		/// <summary>
		/// Text changes and each key stage re-sync the caret state after the base control has
		/// handled them.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
		
			UpdateCaretState();
		}
		
		protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
		{
			base.OnPreviewKeyDown(e);
		
			UpdateCaretState();
		}
		
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
		
			UpdateCaretState();
		}
		
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
		
			UpdateCaretState();
		}
		
		public string PlainText {
			get {
				// ReadAllText fills the string passed by reference. The setter loads the value as
				// UTF-16 and then resets the renderer with -1.
				string text = "";
			
				ReadAllText(ref text);
				
				return text;
			}
			
			set {
				LoadWithEncoding(Encoding.Unicode, ref value);
			
				Renderer.ResetTo(-1);
			}
		}
		
		public int CharIndex2 {
			get {
				int line;
				int column;
			
				GetCaretPosition(out line, out column);
				
				// The caret's document offset plus caretColumnOffset. This returns the offset last
				// set even when the caret landed on another column.
				return (int)GetCumulativeOffset(line, column) + caretColumnOffset;
			}

			set {
				long line;
				int column;
			
				GetPositionFromOffset(value, out line, out column);
				
				SelectPosition((int)line, column, false);
				
				int temp, newCol;
				
				GetCaretPosition(out temp, out newCol);
				
				// The stored difference is the requested column minus the column the caret
				// actually reached. The getter adds it back.
				caretColumnOffset = column - newCol;
			}
		}
		
		public int GutterWidth {
			get {
				// The getter returns SelectedByteCount. The setter selects value characters
				// starting at the caret.
				return (int)SelectedByteCount;
			}

			set {
				int line = MarginRight;
				int column = MarginBottom + caretColumnOffset;

				// Text is gathered from the caret line onward, appending following lines until at
				// least value characters are collected. It is then cut to exactly value. A
				// negative value skips both steps.
				string number = Buffer.GetText(line, column, value, false);
				
				int jj = line + 1;
				
				while (number.Length < value) {
					number += Buffer.GetText(jj, 0, value, false);
					jj++;
				}
				
				if (number.Length > value && value >= 0) {
					number = number.Substring(0, value);
				}

				// The selection length is the display length of the gathered text, not its char
				// count.
				int len = XmlEditor.UiHelper.GetDisplayLength(ref number);
				
				SetCaretSelection(line, column, len);
			}
		}
		
		public void RefreshLayout()
		{
			UpdateScrollPosition();
		}
		
		public Rectangle ContentRectangle {
			get {
				int left, top, width, height;
				
				GetSelectionBounds(out left, out top, out width, out height);
				
				return new Rectangle(left, top, width, height);
			}
			
			set {
				// SetSelection takes X, Width, Y, Height in that order, unlike the Rectangle
				// constructor.
				SetSelection(value.X, value.Width, value.Y, value.Height);
			}
		}
		
		public void ClearCaches()
		{
			// The five cache lists are parallel: one entry per index across keys, results, starts,
			// ends and extras. Clearing returns early before the lists exist.
			if (cacheKeys == null) {
				return;
			}
			
			cacheKeys.Clear();
			cacheResults.Clear();
			cacheStarts.Clear();
			cacheEnds.Clear();
			cacheExtras.Clear();
		}
		
		public int TryGetCachedMetrics(long key, int version, out int start, out int end, out int extra)
		{
			// A miss returns -1 with start and end at -1 and extra at 0. Entries count only for
			// the current cacheVersion. Lookup is linear, and a duplicate key returns its oldest
			// entry.
			extra = 0;
			start = -1;
			end = -1;
			
			if (cacheVersion != version) {
				return -1;
			}
			
			int index = cacheKeys.IndexOf(key);
			
			if (index < 0) {
				return -1;
			}
			
			start = cacheStarts[index];
			end = cacheEnds[index];
			extra = cacheExtras[index];
			
			return cacheResults[index];
		}
		
		public void AddCacheEntry(long key, int version, int result, int start, int end, int extra)
		{
			// A new version drops all cached entries before adding.
			if (cacheVersion != version) {
				cacheVersion = version;
				ClearCaches();
			}
			
			// The oldest entry is evicted only when Count already exceeds maxCacheSize, so the
			// lists can reach maxCacheSize + 1 entries.
			if (cacheKeys.Count > maxCacheSize) {
				cacheKeys.RemoveAt(0);
				cacheResults.RemoveAt(0);
				cacheStarts.RemoveAt(0);
				cacheEnds.RemoveAt(0);
				cacheExtras.RemoveAt(0);
			}
			
			cacheKeys.Add(key);
			cacheResults.Add(result);
			cacheStarts.Add(start);
			cacheEnds.Add(end);
			cacheExtras.Add(extra);
		}
		
		public int[] MeasureCharacterPositions(ref string text, ref Size size)
		{
			int fitCount;
			bool success = false;
			
			int len = text.Length;
			
			// Empty text returns null with a zero size. Callers must handle null, as OnPaint does
			// for the empty-selection case.
			if (len == 0) {
				size.Width = 0;
				size.Height = 0;
				
				return null;
			}

			int[] ww = new int[len];
			
			Graphics g = Graphics.FromHwnd(this.Handle);
			
			IntPtr hdc = g.GetHdc();
			
			// The font is selected into the window DC for measuring and then restored. The created
			// HFONT is deleted in finally.
			IntPtr fontHandle = currentFont.ToHfont();
			
			try {
				IntPtr oldFont = UiHelper.SelectObject(hdc, fontHandle);
				
				// GetTextExtentExPoint fills ww with cumulative extents: ww[k] is the width of the
				// first k + 1 characters.
				success = UiHelper.GetTextExtentExPoint(hdc, ref text, len, int.MaxValue, out fitCount, ref ww, out size);
			
				UiHelper.SelectObject(hdc, oldFont);
			}
			finally {
				UiHelper.DeleteObject(fontHandle);
			}
			
			g.ReleaseHdc(hdc);
			hdc = IntPtr.Zero;
			g.Dispose();
			
			if (success) {
				return ww;
			}
			
			return null;
		}

		int MeasureTextWidth(ref string text, WindowDeviceContext deviceContext = null)
		{
			bool success = false;
			Size size = new Size(0, 0);
			
			int len = text.Length;
			
			// A trailing newline is excluded from the measured length, so it adds no width.
			if (text.EndsWith("\n")) {
				len -= 1;
			}
			
			if (len == 0) {
				return 0;
			}
			
			if (deviceContext == null) {
				Graphics g = Graphics.FromHwnd(this.Handle);
				
				IntPtr hdc = g.GetHdc();
				
				IntPtr normalHandle = IntPtr.Zero;
				IntPtr previousFont = IntPtr.Zero;
			
				if (currentFont != null) {
					normalHandle = currentFont.ToHfont();
				}
				
				try {
					if (normalHandle != IntPtr.Zero) {
						previousFont = UiHelper.SelectObject(hdc, normalHandle);
					}
				
					success = UiHelper.GetTextExtentPoint32(hdc, text, len, out size);
				
					if (previousFont != IntPtr.Zero) {
						UiHelper.SelectObject(hdc, previousFont);
					}
				}
				finally {
					if (normalHandle != IntPtr.Zero) {
						UiHelper.DeleteObject(normalHandle);
					}
				}

				g.ReleaseHdc(hdc);
				hdc = IntPtr.Zero;
				g.Dispose();
			}
			else {
				success = UiHelper.GetTextExtentPoint32(deviceContext.Hdc, text, len, out size);
			}
			
			int width = size.Width;
			
			// A zero width for more than one character is retried by measuring the two halves
			// recursively and summing them. For example, 9 characters are split 4 + 5.
			if (width == 0 && len > 1) {
				int mid = len / 2;
				
				string text1 = text.Substring(0, mid);
				string text2 = text.Substring(mid);
				
				int width1 = MeasureTextWidth(ref text1, deviceContext);
				int width2 = MeasureTextWidth(ref text2, deviceContext);
				
				width = width1 + width2;
			}

			return width;
		}
		
		public int GetTextWidth(ref string text, WindowDeviceContext deviceContext = null)
		{
			return MeasureTextWidth(ref text, deviceContext);
		}
		
		public int GetTabbedWidth(ref string text, int tabWidth)
		{
			// Each tab becomes tabWidth spaces before measuring, the same expansion OnPaint uses.
			string tabStr = new string(' ', tabWidth);
		
			string expanded = text.Replace("\t", tabStr);
			
			return GetTextWidth(ref expanded);
		}
		
		internal Font CurrentFont {
			get {
				return currentFont;
			}
		}

		public bool HighlightEnabled {
			set {
				// Set-only: switches the floating scroll bar and both scroll bar borders together.
				FloatingScrollBar = value;

				horizontalBar.showBorder = value;
				VerticalBar.showBorder = value;
			}
		}

		public AppSettings ColorScheme {
			get {
				return Context.Options;
			}
		}

		public DiagramStyle DiffColors {
			get {
				return Context.CompareStyle;
			}
		}

		public TextDocument LineBuffer {
			get {
				return Buffer;
			}
		}
		
		public string FallbackText {
			get {
				// Read lazily from Context.DocumentText while no value is set. Setting null makes
				// the next read fetch it again.
				if (fallbackText == null && Context != null) {
					fallbackText = Context.DocumentText;
				}
				return fallbackText;
			}

			set {
				fallbackText = value;
			}
		}

		public int EffectiveTabWidth {
			get {
				int tabWidth = ColorScheme.TabWidth;
				
				// A setting of zero or less falls back to tabSize.
				if (tabWidth <= 0) {
					return tabSize;
				}
				
				return tabWidth;
			}
		}
		
		public bool HasLineBuffer {
			get {
				return (Buffer != null);
			}
		}
		
		public SequenceTable ActiveLine {
			get {
				if (Buffer == null) {
					return null;
				}
				return Buffer.ActiveLine;
			}
		}
		
		public int LineCount {
			get {
				// Counts the lines held in LineTexts, and returns 0 before they exist.
				if (LineTexts == null) {
					return 0;
				}
				return LineTexts.Length;
			}
		}
	}
}
