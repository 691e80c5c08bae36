/*
 * Keeps per-node flag bytes and cross-links for one of two XmlGridEditor trees joined by a
 * RelationConnector, and walks both trees in step using them. A node or group picks its slot by
 * Index in either the primary or the secondary table, and a parallel list holds its link to a node
 * of the other tree; setting a link usually also merges bit 32 into the partner FlowState, reached
 * through the other editor's Analyzer. ApplyFlags turns a newly set bit 2 or 32, or bit 1 on a
 * byte with neither 1 nor 2, into summary bit 8, 64 or 4, and PropagateFlags carries that summary
 * up the ancestors. Analyze recomputes summaries bottom-up, and RemoveFlagsUpward withdraws them.
 * ResolveLink picks a node's link from its previous sibling, its group or its parent's link.
 * UpdateCursor and FindNextNode then step through both trees, keeping Phase and the result fields
 * between calls.
 */
namespace XmlEditor
{
	public class FlowState
	{
		private RelationConnector connector;
		private XmlGridEditor editor;
		/// <summary>
		/// Editor at the connector's other end; its Analyzer is the partner state, whose flags
		/// receive bit 32 when a link here targets one of its nodes.
		/// </summary>
		private XmlGridEditor otherEditor;
		/// <summary>
		/// Flag bytes for items whose IsSecondary is false, indexed by Index; slot 0 is a
		/// placeholder that SetFlags never writes.
		/// </summary>
		private System.Collections.Generic.List<byte> primaryFlags;
		/// <summary>
		/// Links parallel to primaryFlags. An entry is normally a node of the other tree, but when
		/// the slot's bit 128 is set it is a node of this tree whose own link must be followed, as
		/// ResolveExposed does.
		/// </summary>
		private System.Collections.Generic.List<XmlTreeNode> primaryLinks;
		private System.Collections.Generic.List<byte> secondaryFlags;
		private System.Collections.Generic.List<XmlTreeNode> secondaryLinks;
		/// <summary>
		/// Cursor phase: 0 before the first step, positive while moving forward, negative while
		/// moving back; magnitude 1 searches for a linked match, magnitude 2 for a node with bit 1,
		/// or with bit 2 under a parent without it.
		/// </summary>
		private int phase;
		/// <summary>
		/// Copied from crossed by UpdateCursor; when true, the next step in the same direction
		/// first skips past the whole run FindLastSame gives for the target node.
		/// </summary>
		private bool linkedSide;
		/// <summary>
		/// Last position UpdateCursor recorded for this side and its partner; reused as the answer
		/// when a search finds nothing.
		/// </summary>
		public XmlTreeNode resultNode;
		public XmlTreeNode resultLink;
		/// <summary>
		/// Updated only when a step stopped on this state's own side: crossed false for a source,
		/// true for a target.
		/// </summary>
		public XmlTreeNode fallbackNode;
		public XmlTreeNode fallbackLink;

		/// <summary>
		/// Each table starts with a placeholder at index 0. When the tracker is sized, the tables
		/// are padded to PrimaryCount and SecondaryCount entries, so a count of 0 or 1 still leaves
		/// only that one slot. Without sizing, slots must come from AppendFlags and AppendLink
		/// before higher indices are read.
		/// </summary>
		public FlowState (RelationConnector relationConnector, XmlGridEditor gridEditor)
		{
			connector = relationConnector;
			editor = gridEditor;
			otherEditor = connector.GetOtherEnd (editor);
			primaryFlags = new System.Collections.Generic.List<byte> ();
			primaryLinks = new System.Collections.Generic.List<XmlTreeNode> ();
			primaryFlags.Add ((byte)0);
			primaryLinks.Add (null);
			secondaryFlags = new System.Collections.Generic.List<byte> ();
			secondaryLinks = new System.Collections.Generic.List<XmlTreeNode> ();
			secondaryFlags.Add ((byte)0);
			secondaryLinks.Add (null);
			if (editor.ChangeTracker.IsSized) {
				int num = editor.ChangeTracker.PrimaryCount;
				for (int i = 1; i < num; i++) {
					primaryFlags.Add ((byte)0);
					primaryLinks.Add (null);
				}
				num = editor.ChangeTracker.SecondaryCount;
				for (int i = 1; i < num; i++) {
					secondaryFlags.Add ((byte)0);
					secondaryLinks.Add (null);
				}
			}
		}

		/// <summary>
		/// Detaches the editor only while its CellWriter still refers to this state's connector, so
		/// an editor already moved to another writer keeps its Analyzer.
		/// </summary>
		~FlowState ()
		{
			if (editor != null && editor.CellWriter == connector) {
				editor.CellWriter = null;
				editor.Analyzer = null;
			}
			editor = null;
			otherEditor = null;
			connector = null;
			primaryFlags.Clear ();
			primaryFlags = null;
			primaryLinks.Clear ();
			primaryLinks = null;
			secondaryFlags.Clear ();
			secondaryFlags = null;
			secondaryLinks.Clear ();
			secondaryLinks = null;
			resultNode = null;
			resultLink = null;
			fallbackNode = null;
			fallbackLink = null;
		}

		public XmlGridEditor Context
		{
			get
			{
				return editor;
			}
		}

		public int FlagCount
		{
			get
			{
				return primaryFlags.Count;
			}
		}

		public int SecondaryFlagCount
		{
			get
			{
				return secondaryFlags.Count;
			}
		}

		/// <summary>
		/// Read afresh on each access, so it follows whatever Analyzer the other editor holds at
		/// that moment.
		/// </summary>
		public FlowState Owner
		{
			get
			{
				return otherEditor.Analyzer;
			}
		}

		public int Phase
		{
			get
			{
				return phase;
			}
			set
			{
				phase = value;
			}
		}

		/// <summary>
		/// Replaces all four tables with new lists holding the same entries, so later writes on one
		/// state do not show on the other, while the nodes themselves are shared. Phase, linkedSide
		/// and the result fields are not copied.
		/// </summary>
		public void CopyFrom(FlowState source)
		{
			if (this!=source)
			{
				primaryFlags = new System.Collections.Generic.List<byte>(source.primaryFlags);
				secondaryFlags = new System.Collections.Generic.List<byte>(source.secondaryFlags);
				primaryLinks = new System.Collections.Generic.List<XmlTreeNode>(source.primaryLinks);
				secondaryLinks = new System.Collections.Generic.List<XmlTreeNode>(source.secondaryLinks);
			}
		}

		/// <summary>
		/// Clears cursor state only; flags and links stay as they are.
		/// </summary>
		public void Reset()
		{
			Phase = 0;
			resultNode = null;
			resultLink = null;
			fallbackNode = null;
			fallbackLink = null;
			linkedSide = false;
		}

		/// <summary>
		/// Acts on the editor's current Analyzer, which need not be this instance. It always
		/// rebuilds the rows from the root, passing true.
		/// </summary>
		public void Activate()
		{
			if (editor != null)
			{
				// A full analysis starts from cleared flags and links, as Refresh does.
				editor.Analyzer.ClearAllFlags ();
				editor.Analyzer.ClearLinks ();
				editor.RebuildRows (editor.RootNode, true);
				// Read after the rebuild, so the tracker holds the secondary count the rebuild
				// left behind.
				editor.ChangeTracker.SecondaryCount = editor.Analyzer.SecondaryFlagCount;
				editor.ChangeTracker.IsPending = false;
			}
		}

		/// <summary>
		/// Like Activate, but rebuilds only while the tracker is pending and passes whether the
		/// root is expanded; flags and links are cleared either way.
		/// </summary>
		public void Refresh()
		{
			if (editor != null)
			{
				editor.Analyzer.ClearAllFlags ();
				editor.Analyzer.ClearLinks ();
				if (editor.ChangeTracker.IsPending)
				{
					editor.RebuildRows (editor.RootNode, !editor.RootNode.IsCollapsed);
					editor.ChangeTracker.IsPending = false;
				}
				editor.ChangeTracker.SecondaryCount = editor.Analyzer.SecondaryFlagCount;
			}
		}

		/// <summary>
		/// An Index beyond the chosen table makes the List indexer throw.
		/// </summary>
		public byte GetFlags<T>(T item) where T : ColumnKey
		{
			if (item.IsSecondary)
			{
				return secondaryFlags [item.Index];
			}
			return primaryFlags [item.Index];
		}

		/// <summary>
		/// Index 0 is the shared placeholder, so a write for such an item is dropped and later
		/// reads return the placeholder value.
		/// </summary>
		public void SetFlags<T>(T item, byte flags) where T : ColumnKey
		{
			if (item.Index > 0)
			{
				if (item.IsSecondary)
				{
					secondaryFlags [item.Index] = flags;
				}
				else
				{
					primaryFlags [item.Index] = flags;
				}
			}
		}

		/// <summary>
		/// item.Index is not consulted: the new slot lands at the table's old Count, so appends
		/// must follow Index order for later lookups to match.
		/// </summary>
		public void AppendFlags<T>(T item, byte flags) where T : ColumnKey
		{
			if (item.IsSecondary)
			{
				secondaryFlags.Add (flags);
			}
			else
			{
				primaryFlags.Add (flags);
			}
		}

		/// <summary>
		/// Follows a chain of bit-128 entries in this table to a node without bit 128, then takes
		/// that node's link into the other tree. A found link replaces the chain in item's slot,
		/// clears item's bit 128 and merges bit 32 into the partner, so later lookups are direct.
		/// Example: A (128) holds B, B (128) holds C, and C holds X; resolving A stores X in A's
		/// slot. If C has no link, null is returned and the chain stays.
		/// </summary>
		private XmlTreeNode ResolveExposed<T>(T item) where T : ColumnKey
		{
			XmlTreeNode link = null;
			if (IsExposed<T>(item))
			{
				if (item.IsSecondary)
				{
					link = secondaryLinks [item.Index];
				}
				else
				{
					link = primaryLinks [item.Index];
				}

				while (link != null && IsExposed<XmlTreeNode>(link))
				{
					if (link.IsSecondary)
					{
						link = secondaryLinks [link.Index];
					}
					else
					{
						link = primaryLinks [link.Index];
					}
				}

				if (link != null)
				{
					// link has no bit 128 here, so GetLink returns its stored entry without
					// recursing.
					var resolved = GetLink<XmlTreeNode>(link);
					if (resolved != null)
					{
						if (item.IsSecondary)
						{
							secondaryLinks [item.Index] = resolved;
						}
						else
						{
							primaryLinks [item.Index] = resolved;
						}

						SetExposedBit<T>(item, false);
						otherEditor.Analyzer.MergeFlags(resolved, 32);
					}
					link = resolved;
				}
			}

			return link;
		}

		/// <summary>
		/// Index 0 always counts as unlinked. An exposed item is resolved first, which may rewrite
		/// its slot and flag the partner.
		/// </summary>
		public bool IsUnlinked<T>(T item) where T : ColumnKey
		{
			if (item.Index == 0)
			{
				return true;
			}
			if (IsExposed<T>(item))
			{
				return ResolveExposed<T>(item) == null;
			}
			if (item.IsSecondary)
			{
				return secondaryLinks [item.Index] == null;
			}
			return primaryLinks [item.Index] == null;
		}

		/// <summary>
		/// Reading an exposed item has side effects: the result is cached in its slot and the
		/// partner gets bit 32 on it.
		/// </summary>
		public XmlTreeNode GetLink<T>(T item) where T : ColumnKey
		{
			int i = item.Index;

			if (IsExposed<T>(item))
				return ResolveExposed<T>(item);
			if (item.IsSecondary)
			{
				return secondaryLinks [i];
			}
			return primaryLinks [i];
		}

		/// <summary>
		/// Nulls every entry, slot 0 included, but keeps table sizes and flags.
		/// </summary>
		public void ClearLinks()
		{
			int num = primaryLinks.Count;
			for (int i = 0; i < num; i++)
			{
				primaryLinks [i] = null;
			}
			num = secondaryLinks.Count;
			for (int i = 0; i < num; i++)
			{
				secondaryLinks [i] = null;
			}
		}

		/// <summary>
		/// Makes item exposed, so its link is settled later through source. If source is itself
		/// exposed, item copies source's stored entry and points where source points rather than at
		/// source.
		/// </summary>
		public void RedirectLink<T>(T item, T source)  where T : ColumnKey
		{
			if (IsExposed<T>(source))
			{
				XmlTreeNode link;
				if (source.IsSecondary)
				{
					link = secondaryLinks [source.Index];
				} else {
					link = primaryLinks [source.Index];
				}
				SetExposedBit<T>(item, true);
				StoreLink<ColumnKey> (item, link);
			}
			else
			{
				SetExposedBit<T>(item, true);
				StoreLink<T>(item, source);
			}
		}

		/// <summary>
		/// Clearing bit 128 first makes later lookups read the slot as a node of the other tree.
		/// </summary>
		public void SetLink<T>(T item, T link)  where T : ColumnKey
		{
			SetExposedBit<T>(item, false);
			StoreLink<T>(item, link);
		}

		/// <summary>
		/// A NodeGroup link is stored as its Header; a null link, or a group without a header,
		/// stores null. Then, when the item's next sibling (for a group, its header's next sibling)
		/// is exposed and already resolves to a link, the newly stored target gets bit 32 in the
		/// partner.
		/// </summary>
		private void StoreLink<T>(T item, T link)  where T : ColumnKey
		{
			System.Collections.Generic.List<XmlTreeNode> links = item.IsSecondary ? secondaryLinks : primaryLinks;
			int index = item.Index;
			FlowState otherState = otherEditor.Analyzer;
			if (link != null)
			{
				XmlTreeNode node = link as XmlTreeNode;
				NodeGroup group = link as NodeGroup;
				if (node != null)
				{
					links [index] = node;
				}
				else if (group.Header != null)
				{
					links [index] = group.Header;
				}
				else
				{
					links [index] = null;
				}
			}
			else
			{
				links [index] = null;
			}
			XmlTreeNode itemNode = item as XmlTreeNode;
			XmlTreeNode successor = null;
			if (itemNode != null)
			{
				successor = itemNode.NextSibling;
			}
			else
			{
				NodeGroup itemGroup = item as NodeGroup;
				if (itemGroup != null)
				{
					successor = itemGroup.Header.NextSibling;
				}
			}
			if (successor != null)
			{
				if (IsExposed<XmlTreeNode>(successor))
				{
					// This GetLink may resolve and rewrite the successor's own slot.
					XmlTreeNode successorLink = GetLink<XmlTreeNode>(successor);
					if (successorLink != null)
					{
						XmlTreeNode stored = links [index];
						if (stored != null)
						{
							otherState.MergeFlags (stored, 32);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same storing rule as StoreLink, but appends and uses the new last slot as index. It
		/// marks the target in the partner whenever the successor is exposed, whether or not that
		/// successor resolves.
		/// </summary>
		public void AppendLink<T>(T item, T link) where T : ColumnKey
		{
			System.Collections.Generic.List<XmlTreeNode> links = item.IsSecondary ? secondaryLinks : primaryLinks;
			if (link != null)
			{
				XmlTreeNode node = link as XmlTreeNode;
				NodeGroup group = link as NodeGroup;
				if (node != null)
				{
					links.Add (node);
				}
				else if (group.Header != null)
				{
					links.Add (group.Header);
				}
				else
				{
					links.Add (null);
				}
			}
			else
			{
				links.Add (null);
			}
			int index = links.Count - 1;
			XmlTreeNode itemNode = item as XmlTreeNode;
			XmlTreeNode successor;
			if (itemNode != null)
			{
				successor = itemNode.NextSibling;
			}
			else
			{
				NodeGroup itemGroup = item as NodeGroup;
				successor = itemGroup.Header.NextSibling;
			}
			if (successor != null)
			{
				if (IsExposed<XmlTreeNode>(successor))
				{
					XmlTreeNode stored = links [index];
					if (stored != null)
					{
						otherEditor.Analyzer.MergeFlags (stored, 32);
					}
				}
			}
		}

		/// <summary>
		/// Compares the whole byte, so an item with only bit 128 does not count as empty.
		/// </summary>
		public bool HasNoFlags<T>(T item) where T : ColumnKey
		{
			if (item.IsSecondary)
			{
				return secondaryFlags [item.Index] == 0;
			}
			return primaryFlags [item.Index] == 0;
		}

		/// <summary>
		/// Flag byte layout: 1 IsDefined, 2 IsRead, 4 IsRequired, 8 IsWritten, 16 IsShadowed, 32
		/// IsEscaping, 64 IsWidened, 128 IsExposed. Bits 4, 8 and 64 are the summaries ApplyFlags
		/// derives from 1, 2 and 32.
		/// </summary>
		public bool IsDefined<T>(T item) where T : ColumnKey
		{
			if (item.IsSecondary)
			{
				return (secondaryFlags [item.Index] & 1) == 1;
			}
			return (primaryFlags [item.Index] & 1) == 1;
		}

		public bool IsRead<T>(T item) where T : ColumnKey
		{
			if (item.IsSecondary)
			{
				return (secondaryFlags [item.Index] & 2) == 2;
			}
			return (primaryFlags [item.Index] & 2) == 2;
		}

		public bool IsWritten<T>(T item) where T : ColumnKey
		{
			if (item.IsSecondary)
			{
				return (secondaryFlags [item.Index] & 8) == 8;
			}
			return (primaryFlags [item.Index] & 8) == 8;
		}

		public bool IsRequired<T>(T item) where T : ColumnKey
		{
			if (item.IsSecondary)
			{
				return (secondaryFlags [item.Index] & 4) == 4;
			}
			return (primaryFlags [item.Index] & 4) == 4;
		}

		public bool IsShadowed<T>(T item) where T : ColumnKey
		{
			if (item.IsSecondary)
			{
				return (secondaryFlags [item.Index] & 16) == 16;
			}
			return (primaryFlags [item.Index] & 16) == 16;
		}

		public bool IsEscaping<T>(T item) where T : ColumnKey
		{
			if (item.IsSecondary)
			{
				return (secondaryFlags [item.Index] & 32) == 32;
			}
			return (primaryFlags [item.Index] & 32) == 32;
		}

		public bool IsWidened<T>(T item) where T : ColumnKey
		{
			if (item.IsSecondary)
			{
				return (secondaryFlags [item.Index] & 64) == 64;
			}
			return (primaryFlags [item.Index] & 64) == 64;
		}

		public bool IsExposed<T>(T item) where T : ColumnKey
		{
			if (item.IsSecondary)
			{
				return (secondaryFlags [item.Index] & 128) == 128;
			}
			return (primaryFlags [item.Index] & 128) == 128;
		}

		/// <summary>
		/// 128 ^ 255 is 127, which clears bit 128 and keeps the other seven bits.
		/// </summary>
		public void SetExposedBit<T>(T item, bool exposed) where T : ColumnKey
		{
			if (exposed)
			{
				if (item.IsSecondary)
				{
					secondaryFlags [item.Index] |= 128;
				}
				else
				{
					primaryFlags [item.Index] |= 128;
				}
			}
			else
			{
				if (item.IsSecondary)
				{
					secondaryFlags [item.Index] &= (128 ^ 255);
				}
				else
				{
					primaryFlags [item.Index] &= (128 ^ 255);
				}
			}
		}

		/// <summary>
		/// True when bit 1 or bit 2 is set; the summary bits do not count.
		/// </summary>
		public bool IsUsed<T>(T item) where T : ColumnKey
		{
			if (item.IsSecondary)
			{
				return ((secondaryFlags [item.Index] & 3)!=0);
			}
			return ((primaryFlags [item.Index] & 3)!=0);
		}

		/// <summary>
		/// Reads only the four low bits and ignores 16 and above.
		/// </summary>
		public void ReadFlags<T>(T item, out bool defined, out bool read, out bool required, out bool written) where T : ColumnKey
		{
			byte num;
			if (item.IsSecondary)
			{
				num = secondaryFlags [item.Index];
			}
			else
			{
				num = primaryFlags [item.Index];
			}
			defined = ((num & 1) != 0);
			required = ((num & 4) != 0);
			read = ((num & 2) != 0);
			written = ((num & 8) != 0);
		}

		/// <summary>
		/// Reports bits 1, 2 and 32 of node, widened by summaries 4, 8 and 64. For a node that is
		/// not a group head, a summary bit counts directly. A group head uses no summary bit by
		/// itself: when any summary is set without its own bit, its children are collected
		/// recursively and ORed in. Example: a head with byte 8 reports read only if some child
		/// reports it.
		/// </summary>
		public void CollectFlags (XmlTreeNode node, out bool defined, out bool read, out bool linked)
		{
			defined = false;
			read = false;
			linked = false;
			byte num;
			if (node.IsSecondary)
			{
				num = secondaryFlags [node.Index];
			}
			else
			{
				num = primaryFlags [node.Index];
			}
			defined |= ((num & 1) != 0);
			read |= ((num & 2) != 0);
			linked |= ((num & 32) != 0);
			bool b = ((num & 4) != 0);
			bool b2 = ((num & 8) != 0);
			bool b3 = ((num & 64) != 0);
			if (node.IsInGroup && node.GroupIndex == 0)
			{
				if (!defined && b || !read && b2 || !linked && b3)
				{
					foreach (XmlTreeNode current in node.ChildrenOrEmpty)
					{
						CollectFlags (current, out bool childDefined, out bool childRead, out bool childLinked);
						defined |= childDefined;
						read |= childRead;
						linked |= childLinked;
					}
				}
			}
			else
			{
				defined |= b;
				read |= b2;
				linked |= b3;
			}
		
		}

		/// <summary>
		/// Folds four sides into two answers: top or left from either result, bottom or right from
		/// either.
		/// </summary>
		public void ComputeSummary (XmlTreeNode node, out bool hasTop, out bool hasBottom)
		{
			SummaryFlags s, t;
			ComputeSummary (node, out s, out t);

			hasTop = s.Top | t.Top | s.Left | t.Left;
			hasBottom = s.Bottom | t.Bottom | s.Right | t.Right;
		}

		/// <summary>
		/// Sets border marks for node from its link and from the node after that link in the other
		/// tree, judging the other tree's nodes by the partner's flags. Both results start all
		/// false and only get true values. When marked ends false the method returns early, keeping
		/// any Top and Left marks already set.
		/// </summary>
		public void ComputeSummary (XmlTreeNode node, out SummaryFlags before, out SummaryFlags after)
		{
			before = new SummaryFlags (false);
			after = new SummaryFlags (false);
			FlowState otherState = otherEditor.Analyzer;
			XmlTreeNode link = GetLink<XmlTreeNode>(node);

			bool bothText = false;
			bool textChanged = false;
			if (link != null)
			{
				// A text node whose whitespace status differs from its link's counts as changed;
				// bothText also needs the link to be a text node.
				textChanged = node.IsTextNode && node.IsWhitespace!=link.IsWhitespace;
				bothText = (link.IsTextNode && textChanged);
			}
			XmlTreeNode sibling = (link != null)?link.NextSibling:null;
			if (link != null)
			{
				sibling = link.NextInGroupOr (sibling);
			}
			// Whitespace the partner has not linked is passed over when finding the node after the
			// link.
			while (sibling != null && (sibling.IsWhitespace && otherState.IsUnlinked<XmlTreeNode>(sibling)))
			{
				sibling = sibling.NextSibling;
			}
			XmlTreeNode linkParent = (link != null)?link.Parent:null;
			bool marked = sibling != null && otherState.IsRead<XmlTreeNode>(sibling);
			if (sibling != null)
			{
				// A read sibling does not count when link is its parent's last child and that
				// parent is outside any group with a negative SourceIndex or more than one child.
				if (marked && link.NextSibling == null && linkParent != null && linkParent.GroupIndex < 0 && (linkParent.SourceIndex < 0 || linkParent.ChildCount > 1))
				{
					marked = false;
				}
			}
			bool markBottom = false;
			bool firstRead = false;
			// For a first child, the first non-skipped child under the link's parent decides the
			// top marks when the partner has it read.
			if (node.PreviousSibling == null && link != null && link.Parent != null)
			{
				XmlTreeNode first = link.Parent.Children [0];
				while (first != null && (first.IsWhitespace && otherState.IsUnlinked<XmlTreeNode>(first)))
				{
					first = first.NextSibling;
				}
				if (first != null && otherState.IsRead<XmlTreeNode>(first))
				{
					firstRead = true;
					bool showTop = true;
					// No top mark when node heads a group linked to that same first child, or when
					// a text change meets a link that is first among its siblings.
					if (node.IsInGroup && first.IsInGroup && node.GroupIndex == 0 && GetLink<NodeGroup>(node.Group) == first)
					{
						showTop = false;
					}
					if ((bothText || textChanged) && link.PreviousSibling == null)
					{
						showTop = false;
					}
					if (showTop)
					{
						before.Top = true;
					}
					if (node.SourceIndex >= 0)
					{
						after.Left = true;
					}
				}
			}
			// A read, ungrouped node without SourceIndex whose read link has a different Name is
			// marked even without a read sibling, unless firstRead or bothText applies.
			if (!marked && !node.IsInGroup && node.SourceIndex < 0 && link != null && !firstRead && IsRead<XmlTreeNode>(node) && otherState.IsRead<XmlTreeNode>(link) && link.Name != node.Name && !bothText)
			{
				marked = true;
			}
			// For a group head, markBottom follows whether the partner has the first member of the
			// linked group read. A mark toward an ungrouped link is dropped when the sibling's
			// partner link is not the head of node's group.
			if (node.IsInGroup && node.GroupIndex == 0)
			{
				XmlTreeNode groupLink = GetLink<NodeGroup>(node.Group);
				if (groupLink != null)
				{
					if (groupLink.IsInGroup && groupLink.Group != null)
					{
						markBottom = otherState.IsRead<XmlTreeNode>(groupLink.Group.Members [0]);
					}
					if (marked && !groupLink.IsInGroup && sibling != null)
					{
						XmlTreeNode siblingLink = otherState.GetLink<XmlTreeNode>(sibling);
						if (siblingLink != null)
						{
							if (siblingLink.GroupId != node.GroupId || siblingLink.GroupIndex != 0)
							{
								marked = false;
							}
						}
					}
				}
			}
			// A sibling at GroupIndex 1 cancels the mark when markBottom is set, or when link
			// shares its group and that group's first member is read.
			if (marked && sibling != null && sibling.GroupIndex == 1)
			{
				if (markBottom)
				{
					marked = false;
				}
				if (marked && link.Group == sibling.Group && otherState.IsRead<XmlTreeNode>(link.Group.Members [0]))
				{
					marked = false;
				}
			}
			// markBottom also holds when the link's previous sibling is read and links straight
			// back to node.
			if (!node.IsInGroup && link != null)
			{
				XmlTreeNode previous = link.PreviousSibling;
				if (previous != null && otherState.IsRead<XmlTreeNode>(previous) && otherState.GetLink<XmlTreeNode>(previous) == node)
				{
					markBottom = true;
				}
			}
			// For an escaping node followed by whitespace, the mark is set when the node after
			// sibling is not whitespace and links back to node.
			if (sibling != null && node.SourceIndex >= 0 && IsEscaping<XmlTreeNode>(node) && node.NextSibling != null && node.NextSibling.IsWhitespace)
			{
				XmlTreeNode next = sibling.NextSibling;
				if (next != null && !next.IsWhitespace && otherState.GetLink<XmlTreeNode>(next) == node)
				{
					marked = true;
				}
			}
			if (markBottom)
			{
				after.Top = true;
			}
			if (!marked)
			{
				return;
			}
			// The mark goes to one side only: before.Bottom for an expanded group member,
			// after.Right for a node with SourceIndex, or after.Bottom when link and sibling share
			// a parent.
			if (node.IsInGroup && node.Group != null)
			{
				if (!node.IsCollapsed)
				{
					before.Bottom = true;
				}
			}
			else if (node.SourceIndex >= 0)
			{
				after.Right = true;
			}
			else if (link != null && sibling != null && link.Parent == sibling.Parent)
			{
				after.Bottom = true;
			}
		}

		/// <summary>
		/// ApplyFlags ORs the new bits into the stored byte, and only flags 0 clears it. A nonzero
		/// summary result is pushed upward, starting at the header's parent.
		/// </summary>
		public void ReplaceFlags(NodeGroup group, byte flags)
		{
			byte b = GetFlags<NodeGroup>(group);
			if (b != flags)
			{
				byte b2 = ApplyFlags (ref b, flags);
				SetFlags (group, b);
				if (b2 != 0 && b2 != 16 && b2 != 128)
				{
					if (group.Header != null)
					{
						PropagateFlags (group.Header.Parent, b2);
					}
				}
			}
        }

		/// <summary>
		/// Acts only when flags brings a bit not already present; otherwise nothing changes and
		/// nothing propagates.
		/// </summary>
		public void MergeFlags(NodeGroup group, byte flags)
		{
			byte b = GetFlags<NodeGroup>(group);
			flags |= b;
			if (b != flags)
			{
				byte b2 = ApplyFlags (ref b, flags);
				SetFlags (group, b);
				if (b2 != 0 && b2 != 16 && b2 != 128)
				{
					if (group.Header != null)
					{
						PropagateFlags (group.Header.Parent, b2);
					}
				}
			}
		}

		/// <summary>
		/// Zeroes every slot, slot 0 included, without shrinking the tables.
		/// </summary>
		public void ClearAllFlags ()
		{
			int num = primaryFlags.Count;
			for (int i = 0; i < num; i++)
			{
				primaryFlags [i] = 0;
			}
			num = secondaryFlags.Count;
			for (int i = 0; i < num; i++)
			{
				secondaryFlags [i] = 0;
			}
		}

		/// <summary>
		/// Worked case: byte 0 with flags 2 becomes 10 and returns 8, which PropagateFlags ORs into
		/// node.Parent and on up. Flags 0 sets the byte to 0 and propagates nothing.
		/// </summary>
		public void ReplaceFlags(XmlTreeNode node, byte flags)
		{
			byte b = GetFlags<XmlTreeNode>(node);
			if (b != flags)
			{
				byte b2 = ApplyFlags (ref b, flags);
				SetFlags (node, b);
				if (b2 != 0 && b2 != 16 && b2 != 128)
				{
                    PropagateFlags (node.Parent, b2);
				}
			}
		}

		/// <summary>
		/// Unlike ReplaceFlags, flags 0 or bits already present leave the byte unchanged instead of
		/// clearing it.
		/// </summary>
		public void MergeFlags(XmlTreeNode node, byte flags)
		{
			byte b = GetFlags<XmlTreeNode>(node);
			flags |= b;
			if (b != flags)
			{
				byte b2 = ApplyFlags (ref b, flags);
				SetFlags (node, b);
				if (b2 != 0 && b2 != 16 && b2 != 128)
				{
                    PropagateFlags (node.Parent, b2);
				}
			}
		}

		/// <summary>
		/// Returns the summary bits flags newly brings: 8 when bit 2 is new, otherwise 4 when bit 1
		/// arrives on a byte with neither 1 nor 2, plus 64 when bit 32 is new. current gets flags
		/// ORed in, and also the summary bits when none of them is already present. Flags 0 zeroes
		/// current and returns 0.
		/// </summary>
		private byte ApplyFlags(ref byte current, byte flags)
		{
			byte b = 0;
			if (flags != 0)
			{
				if ((flags & 2) != 0)
				{
					if ((current & 2) == 0)
					{
						b = 8;
					}
				}
				else if (((flags & 1) != 0) && ((current & 3) == 0))
				{
					b = 4;
				}
				if ((flags & 32) != 0 && (current & 32) == 0)
				{
					b |= 64;
				}
				current |= flags;
				if (b != 0 && (current & b) == 0)
				{
					current |= b;
					return b;
				}
			}
			else
			{
				current = 0;
			}
			return b;
		}

		/// <summary>
		/// ORs flags into each ancestor in turn. A grouped node takes the bits itself and hands
		/// over to its group's Header, which stands for the group on the way up. The walk stops at
		/// a target that already holds all of flags, or at a null parent, so it makes at most one
		/// pass up the tree.
		/// </summary>
		public void PropagateFlags(XmlTreeNode node, byte flags)
		{
			if (node == null)
			{
				return;
			}
			XmlTreeNode target = node;
			if (node.IsInGroup)
			{
				NodeGroup group = node.Group;
				if (group != null && group.Header != null)
				{
					target = group.Header;
					if (node != target)
					{
						byte b = GetFlags<XmlTreeNode>(node);
						SetFlags (node, (byte)(b | flags));
					}
				}
			}
			byte b2 = GetFlags<XmlTreeNode>(target);
			if ((b2 & flags) == flags)
			{
				return;
			}
			SetFlags(target, (byte)(b2 | flags));
			PropagateFlags (target.Parent, flags);
		}

		/// <summary>
		/// Only when bit 1 is set, bits 1 and 4 are cleared together; otherwise the byte is
		/// untouched.
		/// </summary>
		public void MarkRequired(XmlTreeNode node)
		{
			if (node != null)
			{
				ClearFlags(node, 1, 4);
			}
		}

		/// <summary>
		/// Bit 2 and bit 8 are cleared on separate checks, so either goes even when the other is
		/// absent.
		/// </summary>
		public void ClearUsage(XmlTreeNode node)
		{
			if (node != null)
			{
				ClearFlags (node, 2, 0);
				ClearFlags (node, 8, 0);
			}
		}

		public void ClearReadFlag (XmlTreeNode node)
		{
			if (node != null)
			{
				ClearFlags (node, 2, 0);
			}
		}

		/// <summary>
		/// 243 keeps every bit but 4 and 8; the write is skipped when neither is set.
		/// </summary>
		public void ClearRequiredFlags (XmlTreeNode node)
		{
			if (node != null)
			{
				byte b = GetFlags<XmlTreeNode>(node);
				if ((b & 12) != 0)
				{
					SetFlags (node, (byte)(b & 243));
				}
			}
		}

		/// <summary>
		/// Acts only when every bit of flags is present, then clears flags together with
		/// extraFlags. Example: byte 5, flags 1, extra 4 gives 0, but byte 4 with flags 1 is left
		/// as is.
		/// </summary>
		private void ClearFlags(XmlTreeNode node, byte flags, byte extraFlags)
		{
			byte b = GetFlags<XmlTreeNode>(node);
			if ((b & flags) != flags)
			{
				return;
			}
			SetFlags (node, (byte)(b & (255 ^ (flags | extraFlags))));
		}

		/// <summary>
		/// Recomputes summaries 4 and 8 for node and its whole subtree; only this top call may
		/// change ancestors of node.
		/// </summary>
		public void Analyze (XmlTreeNode node)
		{
			Analyze (node, true);
		}

		/// <summary>
		/// Post-order: each child has 4 and 8 cleared, is analysed, then read, so node sees its
		/// children's fresh summaries.
		/// </summary>
		private void Analyze (XmlTreeNode node, bool isTop)
		{
			if (node == null)
			{
				return;
			}
			// Indexed by GroupId: per group, bit 4 when any member has bit 1 or 4, bit 8 when any
			// has bit 2 or 8, and the member at GroupIndex 0 as head.
			System.Collections.Generic.List<byte> groupFlags = new System.Collections.Generic.List<byte> ();
			System.Collections.Generic.List<XmlTreeNode> groupHeads = new System.Collections.Generic.List<XmlTreeNode> ();
			bool anyDefined = false;
			bool anyRead = false;
			bool childDefined = false;
			bool childRead = false;
			bool childRequired = false;
			bool childWritten = false;
			foreach (XmlTreeNode current in node.ChildrenOrEmpty)
			{
				ClearRequiredFlags(current);
				Analyze (current, false);
				ReadFlags (current, out childDefined, out childRead, out childRequired, out childWritten);
				if (!anyDefined)
				{
					anyDefined |= (childDefined || childRequired);
				}
				if (!anyRead)
				{
					anyRead |= (childRead || childWritten);
				}
				int groupIndex = current.GroupId;
				if (groupIndex >= 0)
				{
					// Both lists grow together so a GroupId indexes them directly; skipped ids
					// stay 0 and null.
					while (groupFlags.Count <= groupIndex)
					{
						groupFlags.Add ((byte)0);
						groupHeads.Add (null);
					}
					if (childDefined || childRequired)
					{
						groupFlags [groupIndex] |= 4;
					}
					if (childRead || childWritten)
					{
						groupFlags [groupIndex] |= 8;
					}
					if (current.GroupIndex == 0)
					{
						groupHeads [groupIndex] = current;
					}
				}
			}
			// Each group head takes the union of its members' summaries; merging 4 or 8 alone
			// derives nothing further and does not propagate.
			for (int i = groupHeads.Count, j = 0; j < i; j++)
			{
				if ((groupFlags [j] & 4) != 0)
				{
					MergeFlags (groupHeads [j], 4);
				}
				if ((groupFlags [j] & 8) != 0)
				{
					MergeFlags (groupHeads [j], 8);
				}
			}
			bool defined;
			bool read;
			bool required;
			bool written;
			byte b = GetFlags<XmlTreeNode>(node);
			ReadFlags (node, out defined, out read, out required, out written);
			// Bit 4 on a node without bit 1 and without child support is stale. It is cleared, and
			// from the top call RemoveFlagsUpward also withdraws it from ancestors that have no
			// other support.
			if (!defined)
			{
				if (required && !anyDefined)
				{
					SetFlags (node, (byte)(b & 251));
					if (isTop)
					{
						RemoveFlagsUpward (node.Parent, 4, 1, node.GroupId);
					}
				}
			}
			// Inside the recursion the bit is set directly, because the caller reads it right
			// after. At the top, ReplaceFlags with 4 just ORs it in, since ApplyFlags derives no
			// summary from bit 4.
			if ((defined || anyDefined) && !required)
			{
				if (isTop)
				{
					ReplaceFlags (node, 4);
				}
				else
				{
					SetFlags (node, (byte)(b | 4));
				}
			}
			// Re-read because the bit-4 step may have changed the byte; bit 8 is then handled the
			// same way, against bit 2 and the children's bits 2 and 8.
			b = GetFlags<XmlTreeNode>(node);
			if (!read)
			{
				if (written && !anyRead)
				{
					SetFlags (node, (byte)(b & 247));
					if (isTop)
					{

						RemoveFlagsUpward(node.Parent, 8, 2, node.GroupId);
					}
				}
			}
			if ((read || anyRead) && !written)
			{
				if (isTop)
				{
					ReplaceFlags (node, 8);
				}
				else
				{
					SetFlags (node, (byte)(b | 8));
				}
			}
		}

		/// <summary>
		/// Withdraws flag and altFlag from node and its ancestors while no child still carries
		/// either. groupIndex is the GroupId of the child the walk came from. When that is a group,
		/// only a matching member of it stops the walk; otherwise any matching child does. Example
		/// with flag 8, altFlag 2 and groupIndex -1: children with bytes 0 and 2 stop at the
		/// second; bytes 0 and 0 clear 10 from node and go on to node.Parent.
		/// </summary>
		private void RemoveFlagsUpward (XmlTreeNode node, byte flag, byte altFlag, int groupIndex)
		{
			if (node == null)
			{
				return;
			}
			bool matched = false;
			bool done = groupIndex < 0;
			bool keepHead = false;
			bool inGroup;
			XmlTreeNode head = null;
			foreach (XmlTreeNode current in node.ChildrenOrEmpty)
			{
				inGroup = (current.GroupId == groupIndex && groupIndex >= 0);
				if (!matched || inGroup)
				{
					byte b = GetFlags<XmlTreeNode>(current);
					if ((b & altFlag) == altFlag || (b & flag) == flag)
					{
						matched = true;
						if (inGroup)
						{
							// A non-head member keeps the group; the head keeps it only if it has
							// altFlag itself or a child carrying either bit.
							if (current.GroupIndex != 0)
							{
								keepHead = true;
								done = true;
							}
							else
							{
								bool found = true;
								if ((b & altFlag) != altFlag)
								{
									found = false;
									foreach (XmlTreeNode child in current.ChildrenOrEmpty)
									{
										byte b2 = GetFlags<XmlTreeNode>(child);
										if ((b2 & altFlag) == altFlag || (b2 & flag) == flag)
										{
											found = true;
											break;
										}
									}
								}
								if (found)
								{
									keepHead = true;
									done = true;
								}
							}
						}
					}
				}
				if (inGroup)
				{
					NodeGroup group = current.Group;
					if (group != null)
					{
						if (head == null)
						{
							head = group.Header;
						}
						// A kept group gets flag merged back onto its header.
						if (keepHead && head != null)
						{
							MergeFlags(head, flag);
						}
					}
				}
				if (done && matched)
				{
					return;
				}
			}
			byte b3;
			// No support found: the group header and node lose both bits, and the walk repeats one
			// level up with node's own GroupId.
			if (head != null && !keepHead)
			{
				b3 = GetFlags<XmlTreeNode>(head);
				SetFlags (head, (byte)(b3 & (255 ^ (altFlag | flag))));
			}
			b3 = GetFlags<XmlTreeNode>(node);
			SetFlags (node, (byte)(b3 & (255 ^ (altFlag | flag))));
			RemoveFlagsUpward (node.Parent, flag, altFlag, node.GroupId);
		}

		/// <summary>
		/// Picks a link in the other tree for a node that flags marks with bit 2; other flags do
		/// nothing. The nearest previous sibling that is not unlinked whitespace comes first.
		/// Without one, the group's link or a shadowed member's link is tried, and last the
		/// parent's link. Each new direct link also merges bit 32 into the partner.
		/// </summary>
		private void ResolveLink (XmlTreeNode node, byte flags)
		{
			if ((flags & 2) == 2)
			{
				XmlTreeNode previous = node.PreviousSibling;
				previous = node.PreviousInGroupOr (previous);
				while (previous != null && (previous.IsWhitespace && IsUnlinked<XmlTreeNode>(previous)))
				{
					previous = previous.PreviousSibling;
				}
				XmlTreeNode candidate = previous;
				// A head of a group without bit 2 does not inherit from its previous sibling;
				// candidate still keeps that sibling for the fallback below.
				if (node.IsInGroup && node.GroupIndex == 0 && !IsRead<NodeGroup>(node.Group))
				{
					previous = null;
				}
				if (previous == null)
				{
					// groupPending stays true for nodes outside any group, which keeps the group
					// untouched in the parent fallback.
					bool groupPending = true;
					if (node.IsInGroup && node.GroupIndex == 0)
					{
						if (!IsRead<NodeGroup>(node.Group))
						{
							XmlTreeNode groupLink = GetLink<NodeGroup>(node.Group);
							if (groupLink != null)
							{
								XmlTreeNode ownLink = GetLink<XmlTreeNode>(node);
								if (ownLink == null)
								{
									SetLink<XmlTreeNode>(node, groupLink);
									otherEditor.Analyzer.MergeFlags (groupLink, 32);
								}
							}
							else
							{
								// For a shadowed group, the choice falls among unread members
								// whose link points back to them in the partner. The member whose
								// link has the lowest IndexInParent wins; for example, indexes 4
								// and 2 give 2, and -1 means none chosen yet.
								if (IsShadowed<NodeGroup>(node.Group))
								{
									FlowState otherState = otherEditor.Analyzer;
									int bestPosition = -1;
									XmlTreeNode best = null;
									foreach (XmlTreeNode member in node.Group.Members)
									{
										if (!IsRead<XmlTreeNode>(member))
										{
											XmlTreeNode memberLink = GetLink<XmlTreeNode>(member);
											if (memberLink != null && otherState.GetLink<XmlTreeNode>(memberLink) == member)
											{
												if (bestPosition < 0 || bestPosition > memberLink.IndexInParent)
												{
													best = memberLink;
													bestPosition = memberLink.IndexInParent;
												}
											}
										}
									}
									if (best != null)
									{
										SetLink<XmlTreeNode>(node, best);
										otherEditor.Analyzer.MergeFlags (best, 32);
										SetLink<ColumnKey>(node.Group, best);
										candidate = null;
									}
								}
								else
								{
									// Not shadowed: the group itself takes bit 2, and node may
									// still take candidate's link below before the parent
									// fallback.
									ReplaceFlags(node.Group, 2);
									groupPending = false;
								}
								if (candidate != null)
								{
									XmlTreeNode candidateLink = GetLink<XmlTreeNode>(candidate);
									if (candidateLink != null)
									{
										SetLink<XmlTreeNode>(node, candidateLink);
										otherEditor.Analyzer.MergeFlags (candidateLink, 32);
										SetLink<ColumnKey>(node.Group, candidateLink);
									}
								}
							}
						}
						else
						{
							groupPending = false;
						}
					}
					// Parent fallback, only for an unlinked node whose parent has a link. The
					// target is a child of the parent's link, or the parent's link itself when it
					// has no children.
					if (!node.IsInGroup || !groupPending)
					{
						XmlTreeNode ownLink = GetLink<XmlTreeNode>(node);
						XmlTreeNode parent = node.Parent;
						if (ownLink == null && parent != null)
						{
							XmlTreeNode parentLink = GetLink<XmlTreeNode>(parent);
							if (parentLink != null)
							{
								if (parentLink.ChildCount > 0)
								{
									XmlTreeNode target = parentLink.Children [0];
									if (!node.IsAttribute)
									{
										XmlTreeNode kept = target;
										// Attribute partner children are skipped. If all are
										// attributes, the last child is used. An attribute node
										// keeps the first child.
										while (kept != null && kept.IsAttribute)
										{
											kept = kept.NextSibling;
										}
										if (kept != null)
										{
											target = kept;
										}
										else
										{
											target = parentLink.Children [parentLink.ChildCount - 1];
										}
									}
									SetLink<XmlTreeNode>(node, target);
									otherEditor.Analyzer.MergeFlags (target, 32);
									// A settled group takes the same target, and the method stops
									// here.
									if (!groupPending)
									{
										SetLink<ColumnKey>(node.Group, target);
										return;
									}
								}
								else
								{
									SetLink<XmlTreeNode>(node, parentLink);
									otherEditor.Analyzer.MergeFlags (parentLink, 32);
									if (!groupPending)
									{
										SetLink<ColumnKey>(node.Group, parentLink);
										return;
									}
								}
							}
						}
					}
				}
				else
				{
					XmlTreeNode previousLink = GetLink<XmlTreeNode>(previous);
					// The previous sibling has no link yet, so node becomes exposed and will
					// resolve through it later.
					if (previousLink == null)
					{
						RedirectLink<XmlTreeNode>(node, previous);
						if (node.IsInGroup && node.GroupIndex == 0 && IsRead<NodeGroup>(node.Group) && IsUnlinked<NodeGroup>(node.Group))
						{
							RedirectLink<ColumnKey>(node.Group, previous);
							return;
						}
					}
					else
					{
						XmlTreeNode ownLink = GetLink<XmlTreeNode>(node);
						if (ownLink == null)
						{
							XmlTreeNode groupLink = node.Group != null?GetLink<NodeGroup>(node.Group):null;
							// Within a linked group the head takes the group's link, and other
							// members share the previous sibling's link.
							if (node.IsInGroup && groupLink != null)
							{
								if (node.GroupIndex == 0)
								{
									SetLink<XmlTreeNode>(node, groupLink);
									otherEditor.Analyzer.MergeFlags (groupLink, 32);
								}
								else
								{
									SetLink<XmlTreeNode>(node, previousLink);
									otherEditor.Analyzer.MergeFlags (previousLink, 32);
								}
							}
							else
							{
								// sameRun holds when previousLink is grouped and the first later
								// sibling of node with a link is a plain element linked into the
								// same group under the same Name. Otherwise a grouped previousLink
								// is replaced by its group's Header.
								bool sameRun = false;
								int groupIndex = previousLink.GroupId;
								XmlTreeNode parent = node.Parent;
								if (groupIndex >= 0 && parent != null)
								{
									int count = parent.ChildCount;
									// Only the first linked sibling after node is examined; the
									// loop stops there either way.
									for (int i = node.IndexInParent + 1; i < count; i++)
									{
										XmlTreeNode next = parent.Children [i];
										XmlTreeNode nextLink = GetLink<XmlTreeNode>(next);
										if (nextLink != null)
										{
											if (next.IsAttribute || next.IsTextNode || nextLink.GroupId != groupIndex || next.Name != previousLink.Name)
											{
												break;
											}
											sameRun = true;
											break;
										}
									}
								}
								if (!sameRun && groupIndex >= 0)
								{
									previousLink = previousLink.Group.Header;
								}
								SetLink<XmlTreeNode>(node, previousLink);
								otherEditor.Analyzer.MergeFlags (previousLink, 32);
							}
						}
						// A read group head whose group is still unlinked also gives previousLink
						// to the group.
						if (node.IsInGroup && node.GroupIndex == 0 && IsRead<NodeGroup>(node.Group) && IsUnlinked<NodeGroup>(node.Group))
						{
							SetLink<ColumnKey>(node.Group, previousLink);
							otherEditor.Analyzer.MergeFlags (previousLink, 32);
						}
					}
				}
			}
        }

		/// <summary>
		/// Linking runs before any flags are written, so ResolveLink's bit-2 checks on node, its
		/// group and its members see the flags from before this call.
		/// </summary>
		public void ResolveAll (XmlTreeNode node, byte flags)
		{
			ResolveLink (node, flags);
			ReplaceFlags (node, flags);
			ReplaceDescendantFlags (node, flags);
		}

		/// <summary>
		/// Same as ResolveAll but leaves node's own byte alone; only descendants, and the groups
		/// they head, get flags.
		/// </summary>
		public void ResolveLocal(XmlTreeNode node, byte flags)
		{
			ResolveLink (node, flags);
			ReplaceDescendantFlags (node, flags);
		}

		/// <summary>
		/// Depth-first over all descendants; a group head updates its group's byte before its own.
		/// </summary>
		private void ReplaceDescendantFlags(XmlTreeNode node, byte flags)
		{
			foreach (XmlTreeNode current in node.ChildrenOrEmpty)
			{
				if (current.IsInGroup && current.GroupIndex == 0)
				{
					ReplaceFlags (current.Group, flags);
				}
				ReplaceFlags (current, flags);
				ReplaceDescendantFlags (current, flags);
			}
		}

		/// <summary>
		/// Extends node to the end of its run of siblings with the same GroupId, forward or back.
		/// When the group has bit 2 the whole run counts; otherwise the run also stops at a member
		/// without bit 2. An unread or ungrouped node is returned as is. Example: GroupIds
		/// -1,3,3,3,-1 with node at 1, forward: index 4 breaks the run, so child 3 is returned;
		/// with no break, the last child is.
		/// </summary>
		public XmlTreeNode FindLastSame(XmlTreeNode node, bool forward)
		{
			if (!IsRead<XmlTreeNode>(node))
			{
				return node;
			}
			if (node.IsInGroup)
			{
				XmlTreeNode parent = node.Parent;
				int groupIndex = node.GroupId;
				int position = node.IndexInParent;
				int count = parent.ChildCount;
				if (IsRead<NodeGroup>(node.Group))
				{
					int num;
					if (forward)
					{
						num = count - 1;
						for (int i = position; i < count; i++)
						{
							if (parent.Children [i].GroupId != groupIndex)
							{
								num = i - 1;
								break;
							}
						}
					}
					else
					{
						num = 0;
						for (int i = position; i >= 0; i--)
						{
							if (parent.Children [i].GroupId != groupIndex)
							{
								num = i + 1;
								break;
							}
						}
					}
					node = parent.Children [num];
				}
				else
				{
					int num;
					if (forward)
					{
						num = count - 1;
						for (int i = position; i < count; i++)
						{
							if (parent.Children [i].GroupId != groupIndex || !IsRead<XmlTreeNode>(parent.Children [i]))
							{
								num = i - 1;
								break;
							}
						}
					}
					else
					{
						num = 0;
						for (int i = position; i >= 0; i--)
						{
							if (parent.Children [i].GroupId != groupIndex || !IsRead<XmlTreeNode>(parent.Children [i]))
							{
								num = i + 1;
								break;
							}
						}
					}
					node = parent.Children [num];
				}
			}
			return node;
		}

		/// <summary>
		/// A candidate with a different attribute flag substitutes only when it is not an
		/// attribute. The later checks cover the first position, the group head, and any
		/// non-ignorable read candidate that is not a non-head group member.
		/// </summary>
		public bool CanSubstitute (XmlTreeNode node, FlowState otherState, XmlTreeNode candidate)
		{
			if (candidate != null)
			{
				if (candidate.IsAttribute != node.IsAttribute)
				{
					return !candidate.IsAttribute;
				}
				if (candidate.PreviousSibling == null && node.Parent != null)
				{
					XmlTreeNode first = node.Parent.Children [0];
					if (IsRead<XmlTreeNode>(first))
					{
						// first now holds the partner's link of candidate, which qualifies when it
						// is a later sibling of node under the same parent.
						first = otherState.GetLink<XmlTreeNode>(candidate);
						if (first != null && first.Parent == node.Parent && node.IndexInParent < first.IndexInParent)
						{
							return true;
						}
					}
				}
				if (node.IsInGroup && candidate.IsInGroup && node.Group != null)
				{
					XmlTreeNode firstMember = node.Group.Members [0];
					if (candidate.GroupIndex == 0 && IsRead<XmlTreeNode>(firstMember) && GetLink<XmlTreeNode>(firstMember) == candidate && FindLastSame(node, false) == firstMember)
					{
						return true;
					}
				}
				if (!candidate.IsWhitespace && otherState.IsRead<XmlTreeNode>(candidate) && candidate.GroupIndex <= 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the first node, starting at node, that has bit 2 in state and links to target.
		/// Forward, the children of a node with bit 8 are searched too, each without following
		/// siblings; backward, single nodes only. With followSiblings false only node and, forward,
		/// its subtree are searched.
		/// </summary>
		private XmlTreeNode FindMatch (FlowState state, XmlTreeNode node, XmlTreeNode target, bool forward, bool followSiblings)
		{
			XmlTreeNode found = null;
			while (node != null)
			{
				byte b = state.GetFlags<XmlTreeNode>(node);
				if (forward)
				{
					if ((b & 2) != 0 && state.GetLink<XmlTreeNode>(node) == target)
					{
						return node;
					}
					if ((b & 8) != 0)
					{
						int count = node.ChildCount;
						for (int i = 0; i < count; i++)
						{
							XmlTreeNode child = node.Children [i];
							found = FindMatch (state, child, target, forward, false);
							if (found != null)
							{
								return found;
							}
						}
					}
				}
				else if ((b & 2) != 0 && state.GetLink<XmlTreeNode>(node) == target)
				{
					return node;
				}
				node = followSiblings ? (forward ? node.NextInDocumentOrder : node.PreviousNode) : null;
			}
			return null;
		}

		/// <summary>
		/// Steps current through the source tree to a stopping point. With |Phase| 1, a node with
		/// bit 32 is looked up in the target from targetNode, and a hit returns current with
		/// crossed true. With |Phase| 2, a node with bit 1, or bit 2 under a parent without it,
		/// returns the facing end of its run with its own link and crossed false. A failed test
		/// flips the phase and restarts targetNode. Returns null once current runs off the tree.
		/// </summary>
		public XmlTreeNode FindNextNode(FlowState source, XmlTreeNode start, FlowState target, XmlTreeNode targetNode, bool forward, out XmlTreeNode match, ref bool crossed, bool followSiblings)
		{
			XmlTreeNode restart = forward ? target.editor.RootNode : target.editor.TopAncestor;
			XmlTreeNode current = start;
			match = null;
			if (Phase == 0)
			{
				Phase = (forward ? 1 : -2);
			}
			while (current != null)
			{
				if (!forward && current.Parent != null)
				{
					// Moving back, the walk climbs while the parent has none of bits 1, 2, 4, 8,
					// 32 and 64 (mask 111), landing under the lowest flagged ancestor or on the
					// root.
					while ((source.GetFlags<XmlTreeNode>(current.Parent) & 111) == 0)
					{
						current = current.Parent;
						if (current.Parent == null)
						{
							break;
						}
					}
				}
				bool first = true;
				// Two passes make direction set the order: forward runs the match test and then
				// the phase-2 test on pass 0; backward runs the phase-2 test on pass 0 and the
				// match test on pass 1.
				for (int pass = 0; pass <= 1; pass++)
				{
					bool inPass = first == forward;
					if (current == null)
					{
						break;
					}
					byte flags = source.GetFlags<XmlTreeNode>(current);
					int linked = flags & 32;
					if (inPass && System.Math.Abs(Phase) == 1)
					{
						if (linked != 0)
						{
							XmlTreeNode found = FindMatch (target, targetNode, current, forward, true);
							if (found != null)
							{
								match = found;
								crossed = true;
								if (!forward)
								{
									// Backward, the match widens to the first node of its run in
									// the target.
									match = target.FindLastSame(match, forward);
								}
								return current;
							}
						}
						if (forward)
						{
							Phase = 2;
							targetNode = restart;
						}
						else
						{
							Phase = -2;
							// Backward, a failed match steps current to the previous node right
							// here.
							current = current.PreviousNode;
							targetNode = restart;
						}
					}
					if (first)
					{
						byte parentFlags = (current.Parent != null)?source.GetFlags<XmlTreeNode>(current.Parent):((byte)0);
						flags = source.GetFlags<XmlTreeNode>(current);
						int defined = flags & 1;
						int read = flags & 2;
						if (System.Math.Abs(Phase) == 2)
						{
							if ((read != 0 && (parentFlags & 2) == 0) || defined != 0)
							{
								// The run end faces back: forward it is the run's first node,
								// backward its last.
								current = source.FindLastSame(current, !forward);
								match = source.GetLink<XmlTreeNode>(current);
								crossed = false;
								return current;
							}
							if (forward)
							{
								Phase = 1;
								// Forward advances only here, after both tests have looked at
								// current.
								current = current.NextInDocumentOrder;
								targetNode = restart;
							}
							else
							{
								Phase = -1;
								targetNode = restart;
							}
						}
						first = false;
					}
				}
			}
			return null;
		}	

		/// <summary>
		/// One cursor step across the pair. The remembered Phase first becomes a fresh start:
		/// moving past the last match or run, or switching direction, leaves Phase at 1 forward or
		/// -1 back, or at 0 when still unset. FindNextNode then searches. Both states get the
		/// result mirrored: source holds (found, match), target (match, found), with opposite
		/// linkedSide values.
		/// </summary>
		public XmlTreeNode UpdateCursor(FlowState source, XmlTreeNode start, FlowState target, XmlTreeNode targetNode, bool forward, out XmlTreeNode match, ref bool crossed)
		{
			XmlTreeNode sourceStart = forward ? source.editor.RootNode : source.editor.TopAncestor;
			XmlTreeNode targetStart = forward ? target.editor.RootNode : target.editor.TopAncestor;
			// A null position restarts from the root (the top ancestor when moving back) and
			// resets Phase.
			if (start == null)
			{
				start = sourceStart;
				Phase = 0;
			}
			if (targetNode == null)
			{
				targetNode = targetStart;
				Phase = 0;
			}
			// A group's first child is stepped from its group's header instead.
			if (start.IsFirstChildOfGroup)
			{
				NodeGroup group = start.Group;
				if (group != null)
				{
					start = group.Header;
				}
			}
			int previousPhase = Phase;
			if (forward)
			{
				// Starting on a node with bit 1 that is already linked to targetNode counts as
				// phase 2, so the step moves past its run instead of matching it again.
				if (Phase == 0 && start != null && source.GetLink<XmlTreeNode>(start) == targetNode && IsDefined<XmlTreeNode>(start))
				{
					Phase = 2;
				}
				// These blocks run in order and each later one sets Phase to 1, so only a Phase
				// that enters as 1 takes this block.
				if (Phase == 1)
				{
					// After a crossed match, the target skips the whole run of its last match.
					if (linkedSide)
					{
						targetNode = target.FindLastSame (targetNode, forward);
						targetNode = targetNode.NextInDocumentOrder;
					}
					else
					{
						targetNode = targetNode.NextInDocumentOrder;
					}
				}
				if (Phase == 2)
				{
					start = source.FindLastSame (start, forward);
					start = start.NextInDocumentOrder;
					targetNode = targetStart;
					Phase = 1;
				}
				if (Phase == -1)
				{
					targetNode = target.FindLastSame (targetNode, forward);
					targetNode = targetNode.NextInDocumentOrder;
					Phase = 1;
				}
				if (Phase == -2)
				{
					start = start.NextInDocumentOrder;
					targetNode = targetStart;
					Phase = 1;
				}
			}
			else
			{
				if (Phase == 0 && start != null && source.GetLink<XmlTreeNode>(start) == targetNode && IsDefined<XmlTreeNode>(start))
				{
					Phase = -2;
				}
				if (Phase == -1)
				{
					if (linkedSide)
					{
						targetNode = target.FindLastSame (targetNode, forward);
						targetNode = targetNode.PreviousNode;
					}
					else
					{
						targetNode = targetNode.PreviousNode;
					}
				}
				if (Phase == -2)
				{
					start = source.FindLastSame (start, forward);
					targetNode = targetStart;
					Phase = -1;
				}
				if (Phase == 1)
				{
					targetNode = target.FindLastSame (targetNode, forward);
					targetNode = targetNode.PreviousNode;
					Phase = -1;
				}
				if (Phase == 2)
				{
					targetNode = targetStart;
					Phase = -1;
				}
			}
			XmlTreeNode found = null;
			match = null;
			if (start != null && targetNode != null)
			{
				found = FindNextNode(source, start, target, targetNode, forward, out match, ref crossed, true);
			}
			if (found == null)
			{
				// Nothing found: the phase is restored and the previous result is repeated.
				Phase = previousPhase;
				found = source.resultNode;
				match = source.resultLink;
			}
			source.resultNode = found;
			source.resultLink = match;
			// crossed true means the step stopped on a link match; the target then records the
			// pair from its side and keeps it as its fallback.
			source.linkedSide = crossed;
			if (!crossed)
			{
				source.fallbackNode = found;
				source.fallbackLink = match;
			}
			target.resultNode = match;
			target.resultLink = found;
			target.linkedSide = !crossed;
			if (crossed)
			{
				target.fallbackNode = match;
				target.fallbackLink = found;
			}
			return found;
		}
	}
}
