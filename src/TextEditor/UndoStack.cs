/*
 * Keeps an ordered list of recorded edit steps for one editor, with a cursor (current) at the last
 * applied step. Each Record overload drops any redo tail, snapshots caret and selection, stamps
 * the step with the open group number and appends it. EndUpdate then stores the caret after the
 * edit on that step and opens a new group. TryUndo walks backwards and TryRedo walks forwards over
 * one whole group, adjust the document's markers and restore the caret from the boundary step.
 * MarkBoundaries sets the per-step flags that both copy into editor.IsModified.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using XmlEditor;

namespace TextEditor
{
	public class UndoStack
	{
		private EditorBox editor;
		private List<EditEntry> entries;
		/// <summary>
		/// Starts at 1 and only ever grows. Every Record stamps it on the new step, and only
		/// EndUpdate advances it, so everything recorded between two EndUpdate calls forms
		/// one group.
		/// </summary>
		private int group;
		/// <summary>
		/// Caret pinned by SetSavedRange; it is used as the Before position of the next recorded
		/// step only, because every Record clears hasSavedRange.
		/// </summary>
		private int savedLine;
		private int savedColumn;
		/// <summary>
		/// Index of the last applied step. A value of -1 means there is nothing left to undo, and
		/// current + 1 is the first redo step.
		/// </summary>
		private int current;
		private bool hasSavedRange;

		public UndoStack(EditorBox owner) {
			entries = new List<EditEntry>();
			editor = owner;
			current = -1;
			group = 1;
			hasSavedRange = false;
		}

		/// <summary>
		/// Empties the list and parks the cursor at -1.
		/// </summary>
		~UndoStack() {
			ResetTo(-1);
		}

		/// <summary>
		/// Overwrites only the After caret and selection of the step at current with where the
		/// caret is now. The group number advances even when current is -1, so the next Record
		/// always starts a fresh group.
		/// </summary>
		public void EndUpdate() {
			if (current >= 0) {
				EditEntry entry = entries[current];
				entry.AfterLine = editor.AnchorIndex + editor.CurrentLineIndex;
				entry.AfterColumn = editor.CaretLine + editor.CaretCharWidth;
				entry.AfterSelectionEndColumn = editor.SelectionEndColumn;
				entry.AfterSelectionEndColumn2 = editor.SelectionEndColumn2;
				entry.AfterSelectionEndLine2 = editor.SelectionEndLine2;
				entry.AfterSelectionEndLine = editor.SelectionEndLine;
			}
			group++;
		}

		/// <summary>
		/// Clears every step and sets the cursor to index as given. With Count then 0, HasCurrent
		/// and HasNext are false for any index of -1 or more.
		/// </summary>
		public void ResetTo(int index) {
			entries.Clear();
			current = index;
		}

		/// <summary>
		/// Drops the redo tail. Example: Count 5 and current 2 give start 3 and count 2, which
		/// removes steps 3 and 4. With current -1, start is 0 and every step is removed.
		/// </summary>
		public void TrimAfterCurrent() {
			int start = CurrentIndex + 1;
			int count = Count - start;
			if (start >= 0 && count > 0) {
				entries.RemoveRange(start, count);
			}
		}

		public int Count {
			get {
				return entries.Count;
			}
		}

		public int CurrentIndex {
			get {
				return current;
			}
			set {
				current = value;
			}
		}

		/// <summary>
		/// True when current names a real step, which is what TryUndo needs before it can undo.
		/// </summary>
		public bool HasCurrent {
			get {
				return current >= 0 && current < Count;
			}
		}

		/// <summary>
		/// True when a step exists after current, which is what TryRedo needs before it can redo.
		/// </summary>
		public bool HasNext {
			get {
				return current + 1 < Count;
			}
		}

		/// <summary>
		/// A count of 0 or 1 is skipped because reversing it would change nothing.
		/// </summary>
		public void ReverseRange(int index, int count) {
			if (count > 1) {
				entries.Reverse(index, count);
			}
		}

		/// <summary>
		/// Pins the Before caret for the next Record instead of reading the live caret.
		/// </summary>
		public void SetSavedRange(int line, int column) {
			savedLine = line;
			savedColumn = column;
			hasSavedRange = true;
		}

		/// <summary>
		/// Before and After start equal. After is later refreshed by EndUpdate. Line is the top
		/// anchor plus the caret's row in view, and column is CaretLine plus CaretCharWidth, both
		/// as the editor reports them.
		/// </summary>
		private void CaptureState(EditEntry entry) {
			entry.TopLine = editor.AnchorIndex;
			entry.LineHeight = editor.BaseLineHeight;
			if (hasSavedRange) {
				entry.BeforeLine = savedLine;
				entry.BeforeColumn = savedColumn;
			} else {
				entry.BeforeLine = editor.AnchorIndex + editor.CurrentLineIndex;
				entry.BeforeColumn = editor.CaretLine + editor.CaretCharWidth;
			}
			entry.AfterLine = editor.AnchorIndex + editor.CurrentLineIndex;
			entry.AfterColumn = editor.CaretLine + editor.CaretCharWidth;
			entry.BeforeSelectionEndColumn = editor.SelectionEndColumn;
			entry.BeforeSelectionEndColumn2 = editor.SelectionEndColumn2;
			entry.BeforeSelectionEndLine2 = editor.SelectionEndLine2;
			entry.BeforeSelectionEndLine = editor.SelectionEndLine;
			entry.AfterSelectionEndColumn = editor.SelectionEndColumn;
			entry.AfterSelectionEndColumn2 = editor.SelectionEndColumn2;
			entry.AfterSelectionEndLine2 = editor.SelectionEndLine2;
			entry.AfterSelectionEndLine = editor.SelectionEndLine;
		}

		/// <summary>
		/// Snapshots the segment's key, tag, length, flags and kind. NextOffset is the start of the
		/// following segment, or the start of the next line when this segment is the last one on
		/// its line. A negative key stores Int64.MinValue instead, and TryUndo reads that as "no
		/// snapshot".
		/// </summary>
		private void CaptureSegment(EditEntry entry, TextDocument document, int lineIndex, int segmentIndex) {
			LineSegment segment = document.Segments[lineIndex];
			if (segment.Keys[segmentIndex] >= 0L) {
				entry.SegmentKey = segment.Keys[segmentIndex];
				entry.SegmentTag = segment.Tags[segmentIndex];
				entry.SegmentLength = segment.Lengths[segmentIndex];
				entry.SegmentFlags = segment.Flags[segmentIndex];
				entry.SegmentKind = segment.Kinds[segmentIndex];
				if (segmentIndex + 1 < segment.Count) {
					entry.NextOffset = segment.Offsets[segmentIndex + 1];
				} else {
					entry.NextOffset = document.GetLineOffset(lineIndex + 1);
				}
			} else {
				entry.SegmentKey = Int64.MinValue;
			}
		}

		/// <summary>
		/// Step current+1 is the only one with UndoState false and step current the only one with
		/// RedoState false. TryUndo and TryRedo copy these flags into editor.IsModified.
		/// </summary>
		public void MarkBoundaries() {
			// Example: with Count 3 and current 0, step 1 gets UndoState false and step 0 gets
			// RedoState false. Every other step gets true for both.
			for (int index = 0; index < Count; index++) {
				entries[index].UndoState = (index != current + 1);
				entries[index].RedoState = (index != current);
			}
		}

		/// <summary>
		/// Records a byte insertion or deletion. CharCount is the number of code points in data,
		/// decoded with the editor's FileEncoding. For a deletion whose data decodes to zero
		/// characters, originalLength is used as CharCount and OriginalLength stays Int64.MinValue.
		/// </summary>
		public void Record(bool isInsertion, bool state, long position, int length, Byte[] data, long originalLength, TextDocument document, int lineIndex, int segmentIndex) {
			// A new step invalidates every step after the cursor, so redo is lost here.
			TrimAfterCurrent();
			string text = null;
			EditEntry entry = new EditEntry(data, isInsertion, state);
			TextBuffer buffer = new TextBuffer(ref text, data, editor.FileEncoding);
			entry.Position = position;
			entry.Length = length;
			entry.CharCount = buffer.CodePointCount;
			entry.OriginalLength = Int64.MinValue;
			if (!isInsertion) {
				if (entry.CharCount == 0) {
					entry.CharCount = (int)originalLength;
				} else {
					entry.OriginalLength = originalLength;
				}
				// When the touched document segment has key Int64.MinValue, its length and bytes
				// are kept on the entry and flagged with HasRemovedSegment.
				if (document.Segments[lineIndex].Keys[segmentIndex] == Int64.MinValue) {
					entry.RemovedLength = document.Segments[lineIndex].Lengths[segmentIndex];
					entry.RemovedData = document.GetSegmentData(document.Segments[lineIndex], segmentIndex);
					entry.HasRemovedSegment = true;
				} else {
					entry.HasRemovedSegment = false;
				}
			}
			CaptureState(entry);
			CaptureSegment(entry, document, lineIndex, segmentIndex);
			entry.Group = group;
			entries.Add(entry);
			hasSavedRange = false;
			// After the trim, current was the last index, so incrementing it makes it point at the
			// step just added.
			current++;
		}

		/// <summary>
		/// Records a run-based step. Position, Length and CharCount of -1 make TryUndo and TryRedo
		/// take positions from the entry's runs and keep it off the byte path. No segment snapshot
		/// is taken.
		/// </summary>
		public void Record(bool state, ByteRun run) {
			TrimAfterCurrent();
			EditEntry entry = new EditEntry(run, state);
			entry.Position = -1L;
			entry.Length = -1;
			entry.CharCount = -1;
			entry.OriginalLength = Int64.MinValue;
			CaptureState(entry);
			entry.Group = group;
			entries.Add(entry);
			hasSavedRange = false;
			current++;
		}

		/// <summary>
		/// Same as the ByteRun overload, for a StringRun.
		/// </summary>
		public void Record(bool state, StringRun run) {
			TrimAfterCurrent();
			EditEntry entry = new EditEntry(run, state);
			entry.Position = -1L;
			entry.Length = -1;
			entry.CharCount = -1;
			entry.OriginalLength = Int64.MinValue;
			CaptureState(entry);
			entry.Group = group;
			entries.Add(entry);
			hasSavedRange = false;
			current++;
		}

		/// <summary>
		/// Same as the ByteRun overload, for a ReaderRun.
		/// </summary>
		public void Record(bool state, ReaderRun run) {
			TrimAfterCurrent();
			EditEntry entry = new EditEntry(run, state);
			entry.Position = -1L;
			entry.Length = -1;
			entry.CharCount = -1;
			entry.OriginalLength = Int64.MinValue;
			CaptureState(entry);
			entry.Group = group;
			entries.Add(entry);
			hasSavedRange = false;
			current++;
		}

		private void RestoreCaret(EditEntry entry, bool before) {
			int line = before ? entry.BeforeLine : entry.AfterLine;
			if (entry.TopLine < editor.AnchorIndex || entry.TopLine > editor.AnchorIndex + editor.RowHeight || line < editor.AnchorIndex || line > editor.AnchorIndex + editor.RowHeight) {
				editor.AnchorIndex = entry.TopLine;
			}
			editor.BaseLineHeight = (int)entry.LineHeight;
			editor.CharIndex = 0;
			editor.CurrentLineIndex = 0;
			editor.RebuildLineStarts();
			if (before) {
				editor.EnsureVisible(entry.BeforeLine, entry.BeforeColumn);
				editor.SelectionEndColumn = entry.BeforeSelectionEndColumn;
				editor.SelectionEndColumn2 = entry.BeforeSelectionEndColumn2;
				editor.SelectionEndLine2 = entry.BeforeSelectionEndLine2;
				editor.SelectionEndLine = entry.BeforeSelectionEndLine;
			} else {
				editor.EnsureVisible(entry.AfterLine, entry.AfterColumn);
				editor.SelectionEndColumn = entry.AfterSelectionEndColumn;
				editor.SelectionEndColumn2 = entry.AfterSelectionEndColumn2;
				editor.SelectionEndLine2 = entry.AfterSelectionEndLine2;
				editor.SelectionEndLine = entry.AfterSelectionEndLine;
			}
		}

		/// <summary>
		/// Returns false when undo text is switched off, when the editor cannot render, or when
		/// there is no current step. Otherwise it reverts every step of the current step's group,
		/// newest first.
		/// </summary>
		public bool TryUndo(TextDocument document) {
			if (document.Editor.Context != null && !document.Editor.Context.Options.UseUndoText) {
				return false;
			}
			if (!document.Editor.CanRender) {
				return false;
			}
			if (HasCurrent) {
				EditEntry entry = entries[current];
				int entryGroup = entry.Group;
				bool hadChange = false;
				long firstPosition = -1;
				long maxGrowth = 0;
				// A value of -1 means there are no markers, and it turns off all the position
				// tracking below.
				long startLength = document.Markers.Count > 0 ? document.Length : -1;
				while (entryGroup == entry.Group) {
					if (startLength >= 0) {
						hadChange |= (entry.ChangedRun != null);
						long position = -1;
						if (entry.Position >= 0) {
							position = entry.Position;
						} else if (entry.RemovedRun != null) {
							position = entry.RemovedRun.Position;
						} else if (entry.InsertedRun != null) {
							position = entry.InsertedRun.Position;
						}
						// firstPosition ends as the smallest non-negative position in the group,
						// unless the first step seen had none.
						if (firstPosition < 0) {
							firstPosition = position;
						} else if (firstPosition > position && position >= 0) {
							firstPosition = position;
						}
					}
					if (entry.ChangedRun != null || entry.RemovedRun != null || entry.InsertedRun != null) {
						if (entry.ChangedRun != null) {
							document.Search(entry.ChangedRun.Position, entry.ChangedRun.Length, -1, -1, new ControlFrame(), null, false, entry.ChangedRun, false);
						}
						// Re-inserting removed text may lengthen the document; the largest single
						// growth feeds the marker update.
						if (entry.RemovedRun != null) {
							long grown = document.Length;
							document.RestoreRun(entry.RemovedRun);
							grown = document.Length - grown;
							if (grown > maxGrowth) {
								maxGrowth = grown;
							}
						}
						if (entry.InsertedRun != null) {
							document.RemoveRun(entry.InsertedRun);
						}
					} else {
						// With no segment snapshot, the step is plainly inverted: inserted bytes
						// are removed and deleted bytes are inserted back.
						if (entry.SegmentKey == Int64.MinValue) {
							if (entry.IsInsertion) {
								if (entry.Length >= 0) {
									document.RemoveBytes(entry.Position, entry.Length, entry.CharCount, false, false);
								}
							} else if (entry.Length >= 0) {
								int inserted = document.InsertBytes(entry.Position, entry.Length, entry.Bytes, false, entry);
								if (inserted > maxGrowth) {
									maxGrowth = inserted;
								}
							}
						} else {
							if (entry.IsInsertion && entry.Length >= 0) {
								document.RemoveBytes(entry.Position, entry.Length, entry.CharCount, false, false);
							}
							int lineIndex;
							int segmentIndex;
							// The snapshot is reapplied at the segment matching the position and
							// key. The walk first deletes following segments keyed Int64.MinValue
							// across lines. It skips segments with the same key and stops at a
							// different real key or at the document's end.
							if (document.FindSegment(entry.Position, UiHelper.ToSegmentKey(entry.SegmentKey), out lineIndex, out segmentIndex)) {
								LineSegment segment = document.Segments[lineIndex];
								LineSegment cursor = segment;
								int index = segmentIndex;
								while (true) {
									if (index >= cursor.Count) {
										index = 0;
										if (cursor.LineIndex + 1 >= document.SegmentCount) {
											break;
										} else {
											cursor = document.Segments[cursor.LineIndex + 1];
										}
									}
									if (cursor.Keys[index] != Int64.MinValue) {
										if (cursor.Keys[index] != UiHelper.ToSegmentKey(entry.SegmentKey)) {
											break;
										} else {
											++index;
										}
									} else {
										cursor.RemoveAt(index);
										document.RefreshSegment(cursor.LineIndex, index);
										cursor.Modified = true;
										// An emptied line segment is removed, so the same
										// lineNumber now names the next line. The walk stops when
										// that passes SegmentCount.
										if (cursor.Count == 0) {
											int lineNumber = cursor.LineIndex;
											document.CurrentSegment = cursor;
											cursor.Modified = true;
											document.RemoveCurrentSegment();
											index = 0;
											if (lineNumber >= document.SegmentCount) {
												break;
											} else {
												cursor = document.Segments[lineNumber];
											}
										}
									}
								}
								UiHelper.ToSegmentKey(entry.SegmentKey);
								// Writes the saved fields back into the found slot, drops its
								// cached bytes and restores the next segment's or next line's
								// offset.
								segment.Keys[segmentIndex] = entry.SegmentKey;
								segment.Tags[segmentIndex] = entry.SegmentTag;
								segment.Lengths[segmentIndex] = entry.SegmentLength;
								segment.Flags[segmentIndex] = entry.SegmentFlags;
								segment.Kinds[segmentIndex] = entry.SegmentKind;
								segment.CachedBytes[segmentIndex] = null;
								if (segmentIndex + 1 < segment.Count) {
									segment.Offsets[segmentIndex + 1] = entry.NextOffset;
								} else {
									document.SetLineOffset(segment.LineIndex + 1, entry.NextOffset);
								}
								document.RefreshSegment(segment.LineIndex, segmentIndex);
								segment.Modified = true;
							}
						}
					}
					// The cursor moves back one step per reverted step. Reaching -1 ends the loop
					// even if the group continues.
					current--;
					if (!HasCurrent) {
						break;
					} else {
						entry = entries[current];
					}
				}
				// Any changed run clears every marker. Otherwise markers shift by the length
				// change, delta. Example: firstPosition 10 and delta -5 pass 10 and 14 as the
				// removed span; delta +3 passes 10..12 as the added span and 13 as the next
				// argument.
				if (document.Markers.Count > 0) {
					if (hadChange) {
						document.Markers.Clear();
					} else {
						long delta = document.Length - startLength;
						if (delta == 0) {
							document.UpdateMarkers(-1, -1, -1, -1, (int)firstPosition, 1);
						} else if (delta > 0) {
							document.UpdateMarkers(-1, -1, (int)firstPosition, (int)firstPosition + (int)delta - 1, (int)firstPosition + (int)delta, (int)Math.Max(1, maxGrowth - delta + 1));
						} else {
							document.UpdateMarkers((int)firstPosition, (int)firstPosition - (int)delta - 1, -1, -1, (int)firstPosition, (int)Math.Max(1, maxGrowth));
						}
					}
				}
				// current + 1 is the oldest step just undone. Its UndoState becomes IsModified,
				// and its Before caret is restored.
				editor.IsModified = entries[current + 1].UndoState;
				RestoreCaret(entries[current + 1], true);
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Gated on CanEdit rather than CanRender. It moves the cursor onto the first redo step and
		/// reapplies steps forward while they share its group.
		/// </summary>
		public bool TryRedo(TextDocument document) {
			if (document.Editor.Context != null && !document.Editor.Context.Options.UseUndoText) {
				return false;
			}
			if (!document.Editor.CanEdit) {
				return false;
			}
			if (HasNext) {
				++current;
				EditEntry entry = entries[current];
				int entryGroup = entry.Group;
				bool hadChange = false;
				long firstPosition = -1;
				long maxGrowth = 0;
				long startLength = document.Markers.Count > 0 ? document.Length : -1;
				while (entryGroup == entry.Group) {
					if (startLength >= 0) {
						hadChange |= (entry.ChangedRun != null);
						long position = -1;
						if (entry.Position >= 0) {
							position = entry.Position;
						} else if (entry.RemovedRun != null) {
							position = entry.RemovedRun.Position;
						} else if (entry.InsertedRun != null) {
							position = entry.InsertedRun.Position;
						}
						if (firstPosition < 0) {
							firstPosition = position;
						} else if (firstPosition > position && position >= 0) {
							firstPosition = position;
						}
					}
					if (entry.ChangedRun != null || entry.RemovedRun != null || entry.InsertedRun != null) {
						if (entry.ChangedRun != null) {
							document.Search(entry.ChangedRun.Position, entry.ChangedRun.Length, -1, -1, new ControlFrame(), null, false, entry.ChangedRun, true);
						}
						if (entry.RemovedRun != null) {
							// Redo removes the removed run again and reinserts the inserted run,
							// measuring growth for the markers.
							document.DeleteRange(entry.RemovedRun.Position, entry.RemovedRun.Length, entry.RemovedRun.Content, entry.RemovedRun.Mode, false, false, false);
						}
						if (entry.InsertedRun != null) {
							long grown = document.Length;
							document.InsertRun(entry.InsertedRun);
							grown = document.Length - grown;
							if (grown > maxGrowth) {
								maxGrowth = grown;
							}
						}
					} else {
						// Byte steps are reapplied directly, and no segment snapshot is used on
						// this path.
						if (!entry.IsInsertion) {
							if (entry.Length >= 0) {
								document.RemoveBytes(entry.Position, entry.Length, entry.CharCount, false, false);
							}
						} else if (entry.Length >= 0) {
							int grown = document.InsertBytes(entry.Position, entry.Length, entry.Bytes, false, entry);
							if (grown > maxGrowth) {
								maxGrowth = grown;
							}
						}
					}
					// The loop leaves current one past the last redone step, and the decrement
					// after the loop brings it back.
					++current;
					if (current >= Count) {
						break;
					}
					entry = entries[current];
				}
				if (document.Markers.Count > 0) {
					if (hadChange) {
						document.Markers.Clear();
					} else {
						long delta = document.Length - startLength;
						if (delta == 0) {
							document.UpdateMarkers(-1, -1, -1, -1, (int)firstPosition, 1);
						} else if (delta > 0) {
							// The fifth argument differs from TryUndo. Example: firstPosition 10
							// and delta +3 give 12, and a shrink gives firstPosition - 1, floored
							// at 0.
							document.UpdateMarkers(-1, -1, (int)firstPosition, (int)firstPosition + (int)delta - 1, (int)firstPosition + (int)delta - 1, (int)Math.Max(1, maxGrowth - delta + 1));
						} else {
							document.UpdateMarkers((int)firstPosition, (int)firstPosition - (int)delta - 1, -1, -1, Math.Max((int)firstPosition - 1, 0), (int)Math.Max(1, maxGrowth));
						}
					}
				}
				--current;
				if (current >= 0 && current < Count) {
					// The last redone step supplies IsModified from RedoState and its After caret.
					editor.IsModified = entries[current].RedoState;
				}
				RestoreCaret(entries[current], false);
				return true;
			} else {
				return false;
			}
		}
	}
}
