/*
 * Coordinates two HistoryList instances whose cursors move in step: the undo cursor starts at -1
 * and the redo cursor at 0, and the synchronous calls keep the redo cursor one ahead. Synchronous
 * recording writes into the undo list, turning a step into a marked entry when its label extends
 * the previous label. Asynchronous recording runs on a worker thread that writes into the redo
 * list. Record, CommitPending, EndRecord and MarkBoundary poll until that worker finishes,
 * sleeping 10 ms between checks, and Trim does so before removing entries.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Threading;

namespace XmlEditor
{
	public class UndoManager
	{
		public HistoryList UndoHistory;
		public HistoryList RedoHistory;
		/// <summary>
		/// Thread started by an asynchronous Record, kept so later calls can wait for it through
		/// IsWorking.
		/// </summary>
		private Thread workerThread;

		public UndoManager()
		{
			UndoHistory = new HistoryList();
			RedoHistory = new HistoryList();  
			workerThread = null;
			Reset();
		}

		~UndoManager()
		{
			if (workerThread != null)
			{
				workerThread.Abort();
				workerThread = null;
			}

			Reset();
		}

		public void Reset()
		{
			// Leaves the redo cursor one ahead of the undo cursor, the same offset that
			// synchronous EndRecord restores.
			UndoHistory.Reset(-1);
			RedoHistory.Reset(0);
		}

		public bool IsWorking
		{
			get
			{
				if (workerThread == null)
					return false;

				// Running means neither Unstarted nor Stopped, so a thread that has not started or
				// has finished reports false.
				bool result = (workerThread.ThreadState & (ThreadState.Unstarted | ThreadState.Stopped)) == 0;

				if (result)
					return true;

				return false;
			}
		}

		public bool CanUndo
		{
			get
			{
				return UndoHistory.IsInRange;
			}
		}

		public bool CanRedo
		{
			get
			{
				return RedoHistory.IsInRange;
			}
		}

		public bool IsSynced
		{
			get
			{
				if (UndoHistory.Position == RedoHistory.Position)
					return true;

				return false;
			}
		}

		public HistoryList Undo
		{
			get
			{
				return UndoHistory;
			}
		}

		public HistoryList Redo
		{
			get
			{
				return RedoHistory;
			}
		}

		public HistoryEntry UndoCurrentEntry
		{
			get
			{
				return UndoHistory.CurrentEntry;
			}
		}

		public HistoryEntry RedoCurrentEntry
		{
			get
			{
				return RedoHistory.CurrentEntry;
			}
		}

		public int UndoPosition
		{
			get
			{
				return UndoHistory.Position;
			}
		}

		public int RedoPosition
		{
			get
			{
				return RedoHistory.Position;
			}
		}

		/// <summary>
		/// Reads the redo entry at the undo cursor minus one by moving the redo cursor there,
		/// reading, and moving it back. Example: undo position 4 reads redo entry 3.
		/// </summary>
		public XmlNode UndoNode
		{
			get
			{
				Int32 target = RedoHistory.Position;
				RedoHistory.Position = UndoHistory.Position - 1;

				XmlNode result = RedoHistory.CurrentNode;

				RedoHistory.Position = target;

				return result;
			}
		}

		/// <summary>
		/// Same cursor shuffle as UndoNode, returning that redo entry's tree.
		/// </summary>
		public XmlTreeNode UndoTree
		{
			get
			{
				Int32 target = RedoHistory.Position;
				RedoHistory.Position = UndoHistory.Position - 1;

				XmlTreeNode result = RedoHistory.CurrentTree;

				RedoHistory.Position = target;

				return result;
			}
		}

		public void Record2(
				bool synchronous,
				XmlTreeNode tree,
				XmlNode node, 
				string label, 
				bool isHidden, 
				bool isTransient, 
				bool canMerge, 
				string title,
				string detail, 
				string summary, 
				bool isBoundary)
		{
			Record(synchronous, tree, node, label, isHidden, isTransient, canMerge, title, detail, summary, isBoundary, true);
		}

		public void Record(
				bool synchronous,
				XmlTreeNode tree,
				XmlNode node, 
				string label, 
				bool isHidden,
				bool isTransient, 
				bool canMerge, 
				string title, 
				string detail, 
				string summary, 
				bool isBoundary)
		{
			Record(synchronous, tree, node, label, isHidden, isTransient, canMerge, title, detail, summary, isBoundary, false);
		}

		private void Record(
				bool synchronous,
				XmlTreeNode tree,   
				XmlNode node, 
				string label, 
				bool isHidden,
				bool isTransient, 
				bool canMerge, 
				string title, 
				string detail, 
				string summary, 
				bool isBoundary,
				bool pending)
		{
			// Waits for an earlier asynchronous record so both lists are settled before they are
			// read or changed.
			if (workerThread != null)
			{
				while (IsWorking)
					Thread.Sleep(10);
			}

			if (synchronous)
			{
				bool merge = false;
				string previousLabel = "";

				if (!pending)
				{
					// Drops redo entries from the cursor onward but keeps the cursor value: with
					// redo position 3 it keeps entries 0..2 and leaves the position at 3.
					RedoHistory.Position -= 1;
					RedoHistory.TruncateAfterPosition();
					RedoHistory.Position += 1;
				}

				HistoryEntry previous;
				bool found = RedoHistory.TryGetEntry(RedoHistory.Position - 1, out previous);
				if (found && !previous.IsTransient && canMerge)
				{
					previousLabel = previous.Label;
					int previousLength = previousLabel.Length;
					int labelLength = label.Length;
					// Merge when the new label equals the previous one or extends it at a '/',
					// '\\' or '[' character. Example: previous "a/b" merges with "a/b", "a/b/c" or
					// "a/b[2]", but not with "a/bc".
					if (previousLength <= labelLength && label.Substring(0, previousLength) == previousLabel)
					{
						if (previousLength < labelLength)
						{
							char separator = label[previousLength];
							merge = separator == '/' || separator == '\\' || separator == '[';
						}
						else
						{
							merge = true;
						}
					}
				}

				if (merge)
				{
					// A merged step becomes a marked undo entry under the previous label, so it
					// carries no node or tree snapshot and is never transient.
					if (pending)
						UndoHistory.RecordPending(null, null, previousLabel, isHidden, false, title, detail, summary, true, isBoundary);
					else
						UndoHistory.Record(null, null, previousLabel, isHidden, false, title, detail, summary, true, isBoundary);
					return;
				}

				if (pending)
					UndoHistory.RecordPending(tree, node, label, isHidden, isTransient, title, detail, summary, false, isBoundary);
				else
					UndoHistory.Record(tree, node, label, isHidden, isTransient, title, detail, summary, false, isBoundary);
				return;
			}

			// The lambda captures the arguments, records them into the redo list, then trims the
			// undo list past its cursor; this call returns as soon as the thread starts.
			workerThread = new Thread(() =>
			{
				RedoHistory.Record(tree, node, label, isHidden, isTransient, title, detail, summary, false, isBoundary);
				UndoHistory.TruncateAfterPosition();
			});
			workerThread.Start();
		}

		public void CommitPending()
		{
			while (IsWorking)
				Thread.Sleep(10);

			// Same redo trim as a direct synchronous Record, done before the undo list appends its
			// pending entry.
			RedoHistory.Position -= 1;
			RedoHistory.TruncateAfterPosition();
			RedoHistory.Position += 1;
			UndoHistory.CommitPending();
		}

		/// <summary>
		/// Synchronous: rolls the undo list back one step and puts the redo cursor one past it.
		/// Otherwise the redo list is rolled back, its cursor is advanced by two, and the undo
		/// cursor is placed one behind it. Example: redo position 3 becomes 2, then 4, and undo
		/// ends at 3.
		/// </summary>
		public void EndRecord(bool synchronous, XmlTreeNode tree)
		{
			while (IsWorking)
				Thread.Sleep(10);

			if (synchronous)
			{
				UndoHistory.EndRecord(tree);
				RedoHistory.Position = UndoHistory.Position + 1;
				return;
			}

			RedoHistory.EndRecord(tree);
			RedoHistory.Position += 2;
			UndoHistory.Position = RedoHistory.Position - 1;
		}

		public void MarkBoundary()
		{
			while (IsWorking)
				Thread.Sleep(10);

			UndoHistory.MarkBoundary(UndoHistory.Position);
			// The undo list keeps entry Position + 1 visible; the redo list, marked two behind,
			// keeps entry Position - 1 visible.
			RedoHistory.MarkBoundary(RedoHistory.Position - 2);
		}

		/// <summary>
		/// Once the visible undo entries exceed limit, removes the block before the first
		/// non-boundary entry after index 0 from both lists, keeping them index-aligned. If that
		/// entry is marked, it first takes Node and Tree from redo entry index - 1 and is unmarked,
		/// so the new first entry still holds a snapshot. A limit of zero or less disables
		/// trimming.
		/// </summary>
		public void Trim(int limit)
		{
			if (limit <= 0)
				return;

			int visibleCount = UndoHistory.VisibleCount;
			if (visibleCount > limit)
			{
				while (IsWorking)
					Thread.Sleep(10);

				int index = UndoHistory.FindVisibleIndex(true);
				List<HistoryEntry> undoEntries = UndoHistory.Entries;
				List<HistoryEntry> redoEntries = RedoHistory.Entries;

				if (index > 0 && index < UndoHistory.Count && undoEntries[index].IsMarked)
				{
					XmlTreeNode tree = redoEntries[index - 1].Tree;
					XmlNode node = redoEntries[index - 1].Node;
					HistoryEntry element = undoEntries[index];
					element.Tree = tree;
					element.Node = node;
					element.IsMarked = false;
					undoEntries[index] = element;
				}

				UndoHistory.RemoveEntries(0, index);
				RedoHistory.RemoveEntries(0, index);
			}
		}
	}
}
