/*
 * Keeps an ordered list of HistoryEntry snapshots with a cursor (position, -1 before the first
 * entry), plus one pending entry held outside the list until it is committed. Record discards
 * everything past the cursor and then appends. For an entry that is neither marked nor transient,
 * it first writes each group's collapsed state and text into the live XML as markers, captures the
 * node, and strips the markers again. EndRecord reads such markers back into the tree through
 * RestoreMarkers. The Current* accessors read the entry at the cursor and return a fixed default
 * when the cursor is outside the list.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace XmlEditor
{
	public class HistoryList
	{
		/// <summary>
		/// Name of the attribute prepended to a group's first element; RemoveMarker and
		/// RestoreMarkers only recognise it at attribute index 0, which is where Prepend puts it.
		/// </summary>
		private const string MarkerAttributeName = "0j00--v";
		/// <summary>
		/// Prefixes for an expanded (Open) or collapsed (Closed) group, placed at the start of the
		/// marker attribute value or at the start of a text or comment node's value.
		/// </summary>
		private const string OpenMarker = "\uF0009";
		private const string ClosedMarker = "\uF000A";

		/// <summary>
		/// HistoryEntry is a struct, so every change reads an entry, edits the copy and writes it
		/// back at the same index.
		/// </summary>
		private System.Collections.Generic.List<HistoryEntry> entries;
		/// <summary>
		/// Entry built by RecordPending; it only enters the list through CommitPending, and a later
		/// RecordPending overwrites it.
		/// </summary>
		private HistoryEntry pendingEntry;
		/// <summary>
		/// The setter does no range check, so every reader tests 0 &lt;= position &lt; Count
		/// itself.
		/// </summary>
		private Int32 position;

		public HistoryList()
		{
			entries = new System.Collections.Generic.List<HistoryEntry>();
			position = -1;
		}

		~HistoryList()
		{
			Reset(-1);
		}

		public void Reset(int newPosition)
		{
			entries.Clear();
			position = newPosition;
		}

		/// <summary>
		/// Returns true whenever start is a valid index, even when count is zero or negative and
		/// nothing is removed; count is not clamped against Count.
		/// </summary>
		private bool TryRemoveRange(int start, int count)
		{
			bool result = false;

			if (start >= 0 && start < Count)
			{
				if (count > 1)
					entries.RemoveRange(start, count);
				else if (count == 1)
					entries.RemoveAt(start);

				result = true;
			}

			return result;
		}

		public void RemoveEntries(int start, int count)
		{
			// Example: with position 5, removing start 2 count 2 moves the cursor to 3; with
			// position 3 the cursor falls inside the range and becomes 1. A cursor before start is
			// untouched.
			if (TryRemoveRange(start, count))
			{
				if (start <= position)
				{
					// A cursor inside the removed range lands just before start; one after it
					// moves back by the full count.
					if (position < start + count)
						position = start - 1;
					else
						position -= count;
				}
			}
		}

		/// <summary>
		/// Drops every entry after the cursor; with position -1 it clears the whole list, and with
		/// the cursor on the last entry nothing happens.
		/// </summary>
		public void TruncateAfterPosition()
		{
			int startIndex = Position + 1;
			int total = Count - startIndex;

			if (startIndex >= 0 && total > 0)
				entries.RemoveRange(startIndex, total);
		}

		public int Count						// count
		{
			get
			{
				return entries.Count;
			}
		}

		public int Position							// currentIndex
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
			}
		}

		/// <summary>
		/// True when the cursor names an existing entry; UndoManager uses this for CanUndo and
		/// CanRedo.
		/// </summary>
		public bool IsInRange
		{
			get
			{
				bool result = false;

				if (position >= 0 && position < Count)
					result = true;

				return result;
			}
		}

		internal System.Collections.Generic.List<HistoryEntry> Entries			// list
		{
			get
			{
				return entries;
			}
		}

		/// <summary>
		/// Counts entries whose IsBoundary flag is clear; Trim compares this against its limit.
		/// </summary>
		internal int VisibleCount
		{
			get
			{
				int result = 0;

				int count = Count;
				for (int i = 0; i < count; ++i)
				{
					if (!entries[i].IsBoundary)
						result += 1;
				}

				return result;
			}
		}

		/// <summary>
		/// With skipFirst, scans from index 1 and returns the index of the first non-boundary
		/// entry; without it, scans from 0 and returns that index plus one. If none is found it
		/// returns Count - 1, which is -1 for an empty list. Example: boundary, boundary, plain at
		/// 0..2 gives 2 with skipFirst and 3 without.
		/// </summary>
		internal int FindVisibleIndex(bool skipFirst)
		{
			int count = Count;
			int iStart = skipFirst ? 1 : 0;

			for (int i = iStart; i < count; ++i)
			{
				if (!entries[i].IsBoundary)
					return (!skipFirst) ? (i + 1) : i;
			}

			return (count - 1);
		}

		public bool CurrentIsMarked
		{
			get
			{
				bool result = false;

				if (position >= 0 && position < Count)
				{
					if (entries[position].IsMarked)
						result = true;
				}

				return result;
			}
			// The write-back is needed because entries[position] yields a copy; with the cursor
			// out of range the set is ignored.
			set
			{
				if (position >= 0 && position < Count)
				{
					HistoryEntry a = entries[position];
					a.IsMarked = value;
					entries[position] = a;
				}
			}
		}

		public bool CurrentIsBoundary
		{
			get
			{
				bool result = false;

				if (position >= 0 && position < Count)
				{
					if (entries[position].IsBoundary)
						result = true;
				}

				return result;
			}
			set
			{
				if (position >= 0 && position < Count)
				{
					HistoryEntry a = entries[position];
					a.IsBoundary = value;
					entries[position] = a;
				}
			}
		}

		/// <summary>
		/// Sets IsBoundary on the entry just before the cursor, so it needs position &gt;= 1.
		/// </summary>
		public bool PreviousIsHidden
		{
			set
			{
				if (position >= 1 && position < Count)
				{
					HistoryEntry a = entries[position - 1];
					a.IsBoundary = value;
					entries[position - 1] = a;
				}
			}
		}

		public XmlNode CurrentNode
		{
			get
			{
				XmlNode i = null;

				if (position >= 0 && position < Count)
					i = entries[position].Node;

				return i;
			}
		}

		/// <summary>
		/// Unlike the other Current* getters, an out-of-range cursor reads as hidden (true).
		/// </summary>
		public bool CurrentIsHidden
		{
			get
			{
				bool result = false;

				if (position < 0 || position >= Count || entries[position].IsHidden)
					result = true;

				return result;
			}
		}

		public string CurrentLabel
		{
			get
			{
				string result = "";

				if (position >= 0 && position < Count)
					result = entries[position].Label;

				return result;
			}
		}

		public string CurrentTitle
		{
			get
			{
				string result = "";

				if (position >= 0 && position < Count)
					result = entries[position].Title;

				return result;
			}
		}

		public string CurrentSummary
		{
			get
			{
				string result = "";

				if (position >= 0 && position < Count)
					result = entries[position].Summary;

				return result;
			}
		}

		public string CurrentDetail
		{
			get
			{
				string result = "";

				if (position >= 0 && position < Count)
					result = entries[position].Detail;

				return result;
			}
		}

		public bool CurrentIsTransient
		{
			get
			{
				bool result = false;

				if (position >= 0 && position < Count)
				{
					if (entries[position].IsTransient)
						result = true;
				}

				return result;
			}
		}

		public XmlTreeNode CurrentTree
		{
			get
			{
				XmlTreeNode result = null;

				if (position >= 0 && position < Count)
					result = entries[position].Tree;

				return result;
			}
		}

		/// <summary>
		/// Out of range returns a fresh entry with null Node and Tree instead of throwing;
		/// TryGetEntry does the same for any index and also reports whether the index was valid.
		/// </summary>
		public HistoryEntry CurrentEntry
		{
			get
			{
				if (position >= 0 && position < Count)
					return entries[position];
				else
					return new HistoryEntry() { Node = null, Tree = null };
			}
		}

		public bool TryGetEntry(int index, out HistoryEntry entry)
		{
			if (index >= 0 && index < Count)
			{
				entry = entries[index];
				return true;
			}
			else
			{
				entry = new HistoryEntry() { Node = null, Tree = null };
				return false;
			}
		}

		/// <summary>
		/// Walks the tree depth-first, and each node at index 0 of a non-null group gets that
		/// group's state written into its XML. Elements have an attribute collection, so they get a
		/// marker attribute holding the open or closed prefix followed by the group's text. Text
		/// and comment nodes have none, so the prefix goes in front of their own value. The
		/// attribute is created by topLevelDocument, which has to be the document owning these
		/// nodes for Prepend to accept it.
		/// </summary>
		public void AddMarkers(XmlTreeNode parsedDOM, ref XmlDocument topLevelDocument)
		{
			if (parsedDOM == null)
				return;

			NodeGroup pcf = parsedDOM.Group;
			if ((parsedDOM.IsInGroup) && (pcf != null) && (parsedDOM.GroupIndex == 0))
			{
				XmlNode refnode = parsedDOM.XmlNode;
				if (refnode != null)
				{
					XmlAttributeCollection refatrcoll = refnode.Attributes;
					if (refatrcoll != null)
					{
						XmlAttribute newatr = topLevelDocument.CreateAttribute(MarkerAttributeName);
						if (!pcf.Header.IsCollapsed)
							newatr.Value = OpenMarker + pcf.Text;
						else
							newatr.Value = ClosedMarker + pcf.Text;

						refatrcoll.Prepend(newatr);
					}
					else
					{
						XmlNodeType ntype = refnode.NodeType;
						if (ntype == XmlNodeType.Text || ntype == XmlNodeType.Comment)
						{
							if (!pcf.Header.IsCollapsed)
								refnode.Value = OpenMarker + refnode.Value;
							else
								refnode.Value = ClosedMarker + refnode.Value;
						}
					}
				}

			}

			foreach (XmlTreeNode innerDOM in parsedDOM.ChildrenOrEmpty)
				AddMarkers(innerDOM, ref topLevelDocument);
		}

		/// <summary>
		/// Undoes AddMarkers for the same group-first nodes, leaving the tree's own group data
		/// untouched.
		/// </summary>
		private void RemoveMarkers(XmlTreeNode parsedDOM)
		{
			if (parsedDOM == null)
				return;

			NodeGroup pcf = parsedDOM.Group;
			if ((parsedDOM.IsInGroup) && (pcf != null) && (parsedDOM.GroupIndex == 0))
			{
				XmlNode refnode = parsedDOM.XmlNode;
				RemoveMarker(refnode);
			}

			foreach (XmlTreeNode innerDOM in parsedDOM.ChildrenOrEmpty)
				RemoveMarkers(innerDOM);
		}

		/// <summary>
		/// Removes the marker attribute only when it sits first, or strips one leading prefix from
		/// a text or comment value; any other node is left as it is.
		/// </summary>
		private void RemoveMarker(XmlNode node)
		{
			if (node != null)
			{
				XmlAttributeCollection refatrcoll = node.Attributes;
				if (refatrcoll != null)
				{
					if (refatrcoll.Count > 0 && refatrcoll[0].Name == MarkerAttributeName)
					{
						refatrcoll.RemoveAt(0);
					}
				}
				else
				{
					XmlNodeType ntype = node.NodeType;
					if (ntype == XmlNodeType.Text || ntype == XmlNodeType.Comment)
					{
						string a = node.Value;

						if (a.StartsWith(OpenMarker, StringComparison.Ordinal))
							node.Value = a.Remove(0, OpenMarker.Length);
						else if (a.StartsWith(ClosedMarker, StringComparison.Ordinal))
							node.Value = a.Remove(0, ClosedMarker.Length);
					}
				}
			}
		}

		/// <summary>
		/// Unlike RemoveMarkers, this checks every node, not just group heads. A marker attribute
		/// sets IsCollapsed from its prefix, and the rest of its value is parsed into a new
		/// NodeGroup that replaces the node's group before the attribute is removed. Text and
		/// comment nodes have the prefix stripped from the XML value and from the tree name, which
		/// for a comment is on its first child.
		/// </summary>
		private void RestoreMarkers(XmlTreeNode parsedDOM)
		{
			if (parsedDOM == null)
				return;

			XmlNode node = parsedDOM.XmlNode;
			if (node != null)
			{
				XmlAttributeCollection refatrcoll = node.Attributes;
				if (refatrcoll != null)
				{
					if (refatrcoll.Count > 0 && refatrcoll[0].Name == MarkerAttributeName)
					{
						string a = refatrcoll[0].Value;

						if (a.StartsWith(OpenMarker, StringComparison.Ordinal))
						{
							a = a.Remove(0, OpenMarker.Length);
							parsedDOM.IsCollapsed = false;
						}
						else if (a.StartsWith(ClosedMarker, StringComparison.Ordinal))
						{
							a = a.Remove(0, ClosedMarker.Length);
							parsedDOM.IsCollapsed = true;
						}

						NodeGroup pcf = new NodeGroup();
						pcf.Parse(a);
						parsedDOM.Group = pcf;

						// Drops a first tree child named like the marker attribute, keeping the
						// tree's children in step with the attribute removed just below.
						if (parsedDOM.ChildCount > 0 && parsedDOM.Children[0].Name == MarkerAttributeName)
							parsedDOM.RemoveChildAt(0);

						refatrcoll.RemoveAt(0);
					}
				}
				else
				{
					XmlNodeType ntype = node.NodeType;
					if (ntype == XmlNodeType.Text || ntype == XmlNodeType.Comment)
					{
						string a = node.Value;

						if (a.StartsWith(OpenMarker, StringComparison.Ordinal))
						{
							parsedDOM.IsCollapsed = false;
							a = a.Remove(0, OpenMarker.Length);
							node.Value = a;
							if (ntype == XmlNodeType.Comment)
							{
								if (parsedDOM.ChildCount > 0)
									parsedDOM.Children[0].Name = parsedDOM.Children[0].Name.Remove(0, OpenMarker.Length);
							}
							else
							{
								parsedDOM.Name = parsedDOM.Name.Remove(0, OpenMarker.Length);
							}
						}
						else if (a.StartsWith(ClosedMarker, StringComparison.Ordinal))
						{
							parsedDOM.IsCollapsed = true;
							a = a.Remove(0, ClosedMarker.Length);
							node.Value = a;
							if (ntype == XmlNodeType.Comment)
							{
								if (parsedDOM.ChildCount > 0)
									parsedDOM.Children[0].Name = parsedDOM.Children[0].Name.Remove(0, OpenMarker.Length);
							}
							else
							{
								parsedDOM.Name = parsedDOM.Name.Remove(0, OpenMarker.Length);
							}
						}
					}
				}
			}

			foreach (XmlTreeNode innerDOM in parsedDOM.ChildrenOrEmpty)
				RestoreMarkers(innerDOM);
		}

		public void RecordPending(XmlTreeNode tree, XmlNode node, string label, bool isHidden, bool isTransient, string title, string detail, string summary, bool isMarked, bool isBoundary)
		{
			Record(tree, node, label, isHidden, isTransient, title, detail, summary, isMarked, isBoundary, true);
		}

		public void Record(XmlTreeNode tree, XmlNode node, string label, bool isHidden, bool isTransient, string title, string detail, string summary, bool isMarked, bool isBoundary)
		{
			Record(tree, node, label, isHidden, isTransient, title, detail, summary, isMarked, isBoundary, false);
		}

		/// <summary>
		/// Shared body of Record and RecordPending. A marked entry stores neither node nor tree,
		/// and a transient one stores a new XmlTreeNode built from tree and no node. Otherwise
		/// markers are added, node is captured through UiHelper.CopyNode while they are present,
		/// and they are then removed from the live XML. When tree is non-null, node must be
		/// non-null too, since its NodeType is read.
		/// </summary>
		private void Record(XmlTreeNode tree, XmlNode node, string label, bool isHidden, bool isTransient, string title, string detail, string summary, bool isMarked, bool isBoundary, bool pending)
		{
			// A direct record drops the entries past the cursor now; a pending one leaves that to
			// CommitPending.
			if (!pending)
				TruncateAfterPosition();

			HistoryEntry element;
			element.IsTransient = isTransient;
			element.Label = label;
			element.Title = title;
			element.Detail = detail;
			element.Summary = summary;
			element.IsHidden = isHidden;
			element.IsMarked = isMarked;
			element.IsBoundary = isBoundary;

			if (!isMarked)
			{
				if (!isTransient)
				{
					if (tree != null)
					{
						XmlDocument xmldoc;
						// Markers are created by the document that owns node, which is node itself
						// when it is the document.
						if (node.NodeType == XmlNodeType.Document)
							xmldoc = (XmlDocument)node;
						else
							xmldoc = node.OwnerDocument;

						AddMarkers(tree, ref xmldoc);
					}

					element.Node = UiHelper.CopyNode(node);
					element.Tree = null;
					RemoveMarkers(tree);
				}
				else
				{
					element.Node = null;
					element.Tree = new XmlTreeNode(tree, true);
				}
			}
			else
			{
				element.Node = null;
				element.Tree = null;
			}

			// Example: position 2 with 5 entries; truncation leaves 0..2, the new entry goes to
			// index 3 and the cursor moves to 3.
			if (!pending)
			{
				entries.Add(element);
				position += 1; 
			}
			else
			{
				pendingEntry = element;
			}
		}

		/// <summary>
		/// Appends whatever RecordPending last stored; without a prior RecordPending this is a
		/// default entry.
		/// </summary>
		public void CommitPending()
		{
			TruncateAfterPosition();
			entries.Add(pendingEntry);
			position += 1;
		}

		/// <summary>
		/// Steps the cursor back one entry. It first reads the markers in the tree's XML back into
		/// group state, skipping this when the current entry is transient, and then removes any
		/// markers left on group heads. Does nothing when the cursor is already -1.
		/// </summary>
		public void EndRecord(XmlTreeNode tree)
		{
			if (position >= 0)
			{
				if (!CurrentIsTransient)
					RestoreMarkers(tree);

				RemoveMarkers(tree);
				position -= 1;
			}
		}

		/// <summary>
		/// Hides every entry except the one at index + 1. Example: index 2 with 6 entries hides 0,
		/// 1, 2, 4 and 5 and shows 3, while index -1 shows entry 0. An index at or past Count is
		/// clamped in the first loop, so all entries end up hidden.
		/// </summary>
		public void MarkBoundary(int index)
		{
			int iLowEnd = index;
			if (iLowEnd >= Count)
				iLowEnd = Count - 1;

			for (int i = 0; i <= iLowEnd; ++i)
			{
				HistoryEntry element = entries[i];
				element.IsHidden = true;
				entries[i] = element;
			}

			int iCrossover = index + 1;
			if (iCrossover >= 0 && iCrossover < Count)
			{
				HistoryEntry element = entries[iCrossover];
				element.IsHidden = false;
				entries[iCrossover] = element;
			}

			int iHighStart = index + 2;
			if (iHighStart < 0)
				iHighStart = 0;

			for (int i = iHighStart; i < Count; ++i)
			{
				HistoryEntry element = entries[i];
				element.IsHidden = true;
				entries[i] = element;
			}
		}
	}
}
