using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;

namespace XmlEditor
{
	/// <summary>
	/// Links two grid editors and paints the relations between their nodes.
	/// </summary>
	public class RelationConnector
	{
		/// <summary>
		/// The parent object.
		/// </summary>
		private SplitEditorPanel owner;

		/// <summary>
		/// The left editor.
		/// </summary>
		private XmlGridEditor leftEditor;
		/// <summary>
		/// The right editor.
		/// </summary>
		private XmlGridEditor rightEditor;
		/// <summary>
		/// The UI panel to draw the border.
		/// </summary>
		private Panel canvas;

		/// <summary>
		/// The link state of the left editor.
		/// </summary>
		private FlowState leftFlow;
		/// <summary>
		/// The link state of the right editor.
		/// </summary>
		private FlowState rightFlow;

		/// <summary>
		/// The result of the left root node scan.
		/// </summary>
		private XmlTreeNode leftNodeResult;
		/// <summary>
		/// The extra result of the left root node scan.
		/// </summary>
		private XmlTreeNode leftNodeExtra;
		/// <summary>
		/// The result of the right root node scan.
		/// </summary>
		private XmlTreeNode rightNodeResult;

		/// <summary>
		/// The extra result of the right root node scan.
		/// </summary>
		private XmlTreeNode rightNodeExtra;
		/// <summary>
		/// The result of the left top ancestor scan.
		/// </summary>
		private XmlTreeNode leftTopResult;
		/// <summary>
		/// The extra result of the left top ancestor scan.
		/// </summary>
		private XmlTreeNode leftTopExtra;

		/// <summary>
		/// The result of the right top ancestor scan.
		/// </summary>
		private XmlTreeNode rightTopResult;
		/// <summary>
		/// The extra result of the right top ancestor scan.
		/// </summary>
		private XmlTreeNode rightTopExtra;

		/// <summary>
		/// The cached bounds of the left editor.
		/// </summary>
		private System.Drawing.Rectangle leftBounds;
		/// <summary>
		/// The cached bounds of the right editor.
		/// </summary>
		private System.Drawing.Rectangle rightBounds;
		/// <summary>
		/// The selected node of the left editor.
		/// </summary>
		private XmlTreeNode leftSelected;
		/// <summary>
		/// The selected node of the right editor.
		/// </summary>
		private XmlTreeNode rightSelected;

		/// <summary>
		/// Whether the left selection is pending.
		/// </summary>
		bool leftPending;
		/// <summary>
		/// Whether the right selection is pending.
		/// </summary>
		bool rightPending;

		/// <summary>
		/// Whether painting is suspended.
		/// </summary>
		bool suspended;
		/// <summary>
		/// Whether the connector is locked.
		/// </summary>
		bool locked;
		// ----------------------------------------------------------------------
		#region -- Constructor & Destructor --
		/// <summary>
		/// Create an object.
		/// </summary>
		public RelationConnector()
		{
			owner = null;

			leftEditor = null;
			rightEditor = null;

			canvas = null;

			leftFlow = null;

			rightFlow = null;

			leftSelected = null;
			rightSelected = null;

			leftPending = false;
			rightPending = false;

			// All fields at -1 ensure BoundsMatch fails until StoreBounds runs, unless a grid
			// really reports -1 everywhere.
			leftBounds = new System.Drawing.Rectangle(-1, -1, -1, -1);
			rightBounds = new System.Drawing.Rectangle(-1, -1, -1, -1);

			ResetResults();

			locked = false;
		}

		/// <summary>
		/// Create an object.
		/// </summary>
		/// <param name="parentPanel">The parent object.</param>
		/// <param name="left">The left editor.</param>
		/// <param name="right">The right editor.</param>
		/// <param name="borderPanel">The UI panel to draw the border.</param>
		public RelationConnector(SplitEditorPanel parentPanel, XmlGridEditor left, XmlGridEditor right, Panel borderPanel)
			: this()
		{
			owner = parentPanel;

			leftEditor = left;
			rightEditor = right;

			canvas = borderPanel;

			leftFlow = new FlowState(this, leftEditor);
			rightFlow = new FlowState(this, rightEditor);
		}

		/// <summary>
		/// Clean up link states and editor references.
		/// </summary>
		~RelationConnector()
		{
			leftFlow = null;
			rightFlow = null;

			leftEditor = null;
			rightEditor = null;

			canvas = null;

			owner = null;

			leftSelected = null;
			rightSelected = null;

			ResetResults();
		}
		#endregion	// -- Constructor & Destructor --


		// ----------------------------------------------------------------------
		#region -- Accessors --
		/// <summary>
		/// Get the render options.
		/// </summary>
		public DiagramStyle Style
		{
			get
			{
				if(leftEditor != null)
				{
					return leftEditor.CompareStyle;
				}
				if(rightEditor != null)
				{
					return rightEditor.CompareStyle;
				}
				// With no editors, a fresh default style is returned on each call.
				return new DiagramStyle();
			}
		}
		#endregion	// -- Accessors --

		// ----------------------------------------------------------------------
		#region -- Core --
		/// <summary>
		/// Reset the scan results.
		/// </summary>
		private void ResetResults()
		{
			leftNodeResult = null;
			leftNodeExtra = null;
			rightNodeResult = null;

			rightNodeExtra = null;
			leftTopResult = null;
			leftTopExtra = null;

			rightTopResult = null;
			rightTopExtra = null;
		}

		/// <summary>
		/// Check whether no scan result exists.
		/// </summary>
		/// <returns>Whether no scan result exists.</returns>
		public bool IsUnlinked()
		{
			if (leftNodeResult == null && rightNodeResult == null && leftTopResult == null && rightTopResult == null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Link editors.
		/// </summary>
		/// <param name="keepResults">Keep the scan results.</param>
		public void Connect(bool keepResults)
		{
			if (leftEditor == null || rightEditor == null)
			{
				return;
			}

			if (!keepResults)
			{
				ResetResults();
			}

			leftEditor.CellWriter = this;
			rightEditor.CellWriter = this;

			// The flow states follow the editor they were built for. If the contexts have swapped
			// sides, each editor still gets the flow state bound to it.
			if (leftFlow.Context == leftEditor)
			{
				leftEditor.Analyzer = leftFlow;
				rightEditor.Analyzer = rightFlow;
			}
			else
			{
				leftEditor.Analyzer = rightFlow;
				rightEditor.Analyzer = leftFlow;
			}
		}

		/// <summary>
		/// Get or set the lock flag.
		/// </summary>
		public bool Locked
		{
			get
			{
				return locked;
			}
			set
			{
				locked = value;
			}
		}

		/// <summary>
		/// Get the link state of the left editor.
		/// </summary>
		public FlowState LeftLink { get { return leftFlow; } }
		/// <summary>
		/// Get the link state of the right editor.
		/// </summary>
		public FlowState RightLink { get { return rightFlow; } }

		/// <summary>
		/// Get the left editor.
		/// </summary>
		public XmlGridEditor LeftEnd { get { return leftEditor; } }
		/// <summary>
		/// Get the right editor.
		/// </summary>
		public XmlGridEditor RightEnd { get { return rightEditor; } }

		/// <summary>
		/// Get the primary editor.
		/// </summary>
		public XmlGridEditor PrimaryEnd
		{
			get
			{
				// owner must be set, which only the four-argument constructor ensures. The right
				// editor is primary unless the owner marks it secondary.
				if (!owner.IsInRightPane(rightEditor))
				{
					return rightEditor;
				}
				return leftEditor;
			}
		}
		/// <summary>
		/// Get the secondary editor.
		/// </summary>
		public XmlGridEditor SecondaryEnd { get { return GetOtherEnd(PrimaryEnd); } }

		/// <summary>
		/// Get the common ui panel.
		/// </summary>
		public Panel Canvas { get { return canvas; } }


		/// <summary>
		/// Get the other side of the given one.
		/// </summary>
		/// <param name="editor">The given side.</param>
		/// <returns>The other side editor.</returns>
		public XmlGridEditor GetOtherEnd(XmlGridEditor editor)
		{
			if (editor == leftEditor)
			{
				return rightEditor;
			}
			else
			if (editor == rightEditor)
			{
				return leftEditor;
			}
			return null;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Get the node to use in place of the given one.
		/// </summary>
		/// <param name="editor">The expected effect side.</param>
		/// <param name="node">The given node.</param>
		/// <returns>The node to use.</returns>
		private XmlTreeNode ResolveOnlineNode(XmlGridEditor editor, XmlTreeNode node)
		{
			// The replacement happens only when the editor can edit. The walk climbs over nodes
			// whose Level is negative, and if none has a valid level the node is returned
			// unchanged.
			if (editor.CanEditCurrent())
			{
				// Walk up to the first node with a valid level.
				XmlTreeNode current = node;
				while (current != null && current.GroupIndex < 0)
				{
					current = current.Parent;
				}
				if (current != null)
				{
					return current;
				}
			}
			return node;
		}
		/// <summary>
		/// Check whether the given nodes lie before the next scan result.
		/// </summary>
		/// <param name="editor">The expected effect side.</param>
		/// <param name="first">The first node (on the given side).</param>
		/// <param name="second">The second node (on the other side).</param>
		/// <returns>Whether a next result exists.</returns>
		public bool CanMoveNext(XmlGridEditor editor, XmlTreeNode first, XmlTreeNode second)
		{
			if (editor != leftEditor && editor != rightEditor)
			{
				return false;
			}

			// The root-scan result marks the next difference. The nodes are "before" it when the
			// result orders after them, and on a tie the other side's extra node breaks it.
			XmlTreeNode result = (editor == leftEditor) ? leftNodeResult : rightNodeResult;
			if (result != null)
			{
				// Setup the key for comparison.
				first = ResolveOnlineNode(editor, first);
				int order = result.CompareOrder(first);
				if (order > 0)
				{
					return true;
				}
				else
				if (order == 0)
				{
					XmlTreeNode extra = (editor == leftEditor) ? leftNodeExtra : rightNodeExtra;
					if (extra != null)
					{
						XmlGridEditor other = GetOtherEnd(editor);
						second = ResolveOnlineNode(other, second);
						order = extra.CompareOrder(second);
						if (order > 0)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Check whether the given nodes lie after a previous scan result.
		/// </summary>
		/// <param name="editor">The expected effect side.</param>
		/// <param name="first">The first node (on the given side).</param>
		/// <param name="second">The second node (on the other side).</param>
		/// <returns>Whether a previous result exists.</returns>
		public bool CanMovePrevious(XmlGridEditor editor, XmlTreeNode first, XmlTreeNode second)
		{
			if (editor != leftEditor && editor != rightEditor)
			{
				return false;
			}

			XmlTreeNode original = first;
			// The top-ancestor result marks the previous difference, so the comparisons here use
			// the reverse sign of CanMoveNext.
			XmlTreeNode result = (editor == leftEditor) ? leftTopResult : rightTopResult;
			if (result != null)
			{
				// Setup the key for comparison.
				first = ResolveOnlineNode(editor, first);
				// Only when the node had to be lifted to an ancestor is it replaced by the last
				// equivalent node. This stops a lifted ancestor from comparing as earlier than the
				// result.
				if (first != original)
				{
					// Use the last equivalent node if there is one.
					XmlTreeNode same = editor.Analyzer.FindLastSame(first, true);
					if (same != null)
					{
						first = same;
					}
				}
				int order = result.CompareOrder(first);
				if (order < 0)
				{
					return true;
				}
				else
				if (order == 0)
				{
					// On equal order, a distinct result that is newer still counts as lying before
					// the given node.
					if ((result != first) && (result.IsDescendantOf(first, false)))
					{
						return true;
					}

					XmlTreeNode extra = (editor == leftEditor) ? leftTopExtra : rightTopExtra;
					if (extra != null)
					{
						XmlGridEditor other = GetOtherEnd(editor);
						second = ResolveOnlineNode(other, second);
						order = extra.CompareOrder(second);
						if (order < 0)
						{
							return true;
						}
						else
						if (order == 0 && (extra != second) && extra.IsDescendantOf(second, false))
						{
							return true;
						}
					}
				}
			}

			return false;
		}
		#endregion	// -- Core --

		// ----------------------------------------------------------------------
		#region -- Comparison --
		/// <summary>
		/// Compare the root nodes of both editors and recompute the links.
		/// </summary>
		public void RefreshLinks()
		{
			if(leftEditor == null || rightEditor == null)
			{
				return;
			}

			XmlGridEditor left = leftEditor;
			XmlGridEditor right = rightEditor;
			XmlTreeNode leftRoot = left.RootNode;
			XmlTreeNode rightRoot = right.RootNode;

			left.DiffNodes(leftRoot, right, rightRoot);

			ComputeLinksInBackground();
		}
		// ------------------------------------------------------------------
		/// <summary>
		/// Compute the links, one side in another thread.
		/// </summary>
		public void ComputeLinksInBackground()
		{
			// Results are cleared before scanning, so IsUnlinked reports true while the scan is
			// running and whenever both scans find nothing.
			ResetResults();

			System.Threading.Thread worker = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
			{
				bool state = false;
				XmlTreeNode extra;
				// The right side is scanned on a worker thread while the left side is scanned on
				// this thread. Each thread writes only its own side's result fields.
				XmlTreeNode result = rightFlow.FindNextNode(rightFlow, rightEditor.RootNode, leftFlow, leftEditor.RootNode, true, out extra, ref state, true);
				rightNodeResult = result;
				rightNodeExtra = extra;
				// The top-ancestor scan runs only when the root scan found something. With no
				// difference on a side, its top results stay null from ResetResults.
				if (result != null || extra != null)
				{
					state = false;
					rightFlow.Phase = 0;
					result = rightFlow.FindNextNode(rightFlow, rightEditor.TopAncestor, leftFlow, leftEditor.TopAncestor, false, out extra, ref state, true);
					rightTopResult = result;
					rightTopExtra = extra;
				}
			}));
			worker.Start();

			bool leftState = false;
			XmlTreeNode leftExtra;
			XmlTreeNode leftResult = leftFlow.FindNextNode(leftFlow, leftEditor.RootNode, rightFlow, rightEditor.RootNode, true, out leftExtra, ref leftState, true);
			leftNodeResult = leftResult;
			leftNodeExtra = leftExtra;
			if (leftResult != null || leftExtra != null)
			{
				leftState = false;
				leftFlow.Phase = 0;
				leftResult = leftFlow.FindNextNode(leftFlow, leftEditor.TopAncestor, rightFlow, rightEditor.TopAncestor, false, out leftExtra, ref leftState, true);
				leftTopResult = leftResult;
				leftTopExtra = leftExtra;
			}

			// This busy-waits until the worker ends, so the method returns only after both sides
			// have their results. It blocks the calling thread while it waits.
			while (worker.IsAlive)
			{
				Thread.Sleep(10);
			}
		}
		#endregion	// -- Comparison --

		// ----------------------------------------------------------------------
		#region -- Nodes Related --
		/// <summary>
		/// Link the given nodes of both sides to each other.
		/// </summary>
		/// <param name="editor">The given side.</param>
		/// <param name="first">The first node.</param>
		/// <param name="second">The second node.</param>
		public void ReplaceLinks(XmlGridEditor editor, XmlTreeNode first, XmlTreeNode second)
		{
			// The source is always on the left and the target on the right, whichever editor is
			// passed. source and target must not be null.
			XmlTreeNode source = (editor == leftEditor) ? first : second;
			XmlTreeNode target = (editor == leftEditor) ? second : first;
			leftFlow.SetLink<XmlTreeNode>(source, target);
			rightFlow.SetLink<XmlTreeNode>(target, source);
			// For a grouped node, the group is flagged with 16 and linked to the partner's group,
			// or to the partner node itself when the partner has no group. An existing link is
			// replaced only when it points to a non-group and a group is now available.
			if (source.IsInGroup)
			{
				leftEditor.Analyzer.MergeFlags(source.Group, 16);
				XmlTreeNode linked = leftEditor.Analyzer.GetLink<NodeGroup>(source.Group);
				if (linked == null)
				{
					if (target.IsInGroup)
					{
						leftEditor.Analyzer.SetLink<NodeGroup>(source.Group, target.Group);
					}
					else
					{
						leftEditor.Analyzer.SetLink((ColumnKey)source.Group, (ColumnKey)target);
					}
				}
				else
				if (! linked.IsInGroup && target.IsInGroup)
				{
					leftEditor.Analyzer.SetLink<NodeGroup>(source.Group, target.Group);
				}
			}
			if (target.IsInGroup)
			{
				rightEditor.Analyzer.MergeFlags(target.Group, 16);
				XmlTreeNode linked = rightEditor.Analyzer.GetLink<NodeGroup>(target.Group);
				if (linked == null)
				{
					if (source.IsInGroup)
					{
						rightEditor.Analyzer.SetLink<NodeGroup>(target.Group, source.Group);
					}
					else
					{
						rightEditor.Analyzer.SetLink((ColumnKey)target.Group, (ColumnKey)source);
					}
				}
				else
				if (! linked.IsInGroup && source.IsInGroup)
				{
					rightEditor.Analyzer.SetLink<NodeGroup>(target.Group, source.Group);
				}
			}
		}
		/// <summary>
		/// Get the selected node.
		/// </summary>
		/// <param name="editor">The given side.</param>
		/// <returns>The selected node.</returns>
		public XmlTreeNode GetSelected(XmlGridEditor editor)
		{
			return (editor == leftEditor) ? leftSelected : rightSelected;
		}
		/// <summary>
		/// Check whether the given nodes match the selected ones.
		/// </summary>
		/// <param name="editor">The given side.</param>
		/// <param name="first">The first node.</param>
		/// <param name="second">The second node.</param>
		/// <returns>The pending flag of the side when both nodes match.</returns>
		public bool CanSwapEnds(XmlGridEditor editor, XmlTreeNode first, XmlTreeNode second)
		{
			if (leftSelected == null || rightSelected == null)
			{
				return false;
			}
			if (editor == leftEditor)
			{
				bool firstMatches = (first == leftSelected);
				bool secondMatches = (second == rightSelected);
				if (firstMatches)
				{
					if (secondMatches)
					{
						return IsPending(leftEditor);
					}
				}
				// When the exact nodes differ, a child or hosted node with the same column and row
				// span as the selection still counts as matching, but only when the selection has
				// a source index.
				if (!firstMatches && leftSelected.SourceIndex >= 0)
				{
					if (first.Parent == leftSelected || first.GrandParent == leftSelected)
					{
						if (first.ColumnSpan == leftSelected.ColumnSpan && first.RowSpan == leftSelected.RowSpan)
						{
							firstMatches = true;
						}
					}
				}
				if (!secondMatches && rightSelected.SourceIndex >= 0)
				{
					if (second.Parent == rightSelected || second.GrandParent == rightSelected)
					{
						if (second.ColumnSpan == rightSelected.ColumnSpan && second.RowSpan == rightSelected.RowSpan)
						{
							secondMatches = true;
						}
					}
				}
				if (firstMatches)
				{
					if (secondMatches)
					{
						return IsPending(leftEditor);
					}
				}
			}
			else
			{
				bool firstMatches = (first == rightSelected);
				bool secondMatches = (second == leftSelected);
				if (firstMatches)
				{
					if (secondMatches)
					{
						return IsPending(rightEditor);
					}
				}
				if (!firstMatches && rightSelected.SourceIndex >= 0)
				{
					if (first.Parent == rightSelected || first.GrandParent == rightSelected)
					{
						if (first.ColumnSpan == rightSelected.ColumnSpan && first.RowSpan == rightSelected.RowSpan)
						{
							firstMatches = true;
						}
					}
				}
				if (!secondMatches && leftSelected.SourceIndex >= 0)
				{
					if (second.Parent == leftSelected || second.GrandParent == leftSelected)
					{
						if (second.ColumnSpan == leftSelected.ColumnSpan && second.RowSpan == leftSelected.RowSpan)
						{
							secondMatches = true;
						}
					}
				}
				if (firstMatches)
				{
					if (secondMatches)
					{
						return IsPending(rightEditor);
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Get whether the selection of the side is pending.
		/// </summary>
		/// <param name="editor">The given side.</param>
		/// <returns>Whether the selection of the side is pending.</returns>
		public bool IsPending(XmlGridEditor editor)
		{
			return (editor == leftEditor) ? leftPending : rightPending;
		}
		/// <summary>
		/// Set the selected nodes.
		/// </summary>
		/// <param name="editor">The given side.</param>
		/// <param name="first">The first selected node.</param>
		/// <param name="second">The second selected node.</param>
		/// <param name="pending">Whether the selection of the given side is pending.</param>
		public void SetSelected(XmlGridEditor editor, XmlTreeNode first, XmlTreeNode second, bool pending)
		{
			if (first == null || second == null)
			{
				return;
			}

			bool otherPending = false;

			leftSelected = (leftEditor == editor) ? first : second;
			rightSelected = (leftEditor == editor) ? second : first;

			if (leftEditor == editor)
			{
				// This check can never fail, because null nodes already returned above.
				if (second != null)
				{
					// The other side is pending only when this side is not pending and the other
					// side's analyzer reports the second node as escaping.
					otherPending = !pending & (rightEditor.Analyzer.IsEscaping<XmlTreeNode>(second));
				}
				leftPending = pending;
				rightPending = otherPending;
			}
			else
			{
				if (second != null)
				{
					otherPending = !pending & (leftEditor.Analyzer.IsEscaping<XmlTreeNode>(second));
				}
				leftPending = otherPending;
				rightPending = pending;
			}
		}
		#endregion	// -- Nodes Related --

		// ----------------------------------------------------------------------
		#region -- Painting --
		/// <summary>
		/// Store the current bounds of both editors.
		/// </summary>
		public void StoreBounds()
		{
			GridModel info = leftEditor.Info;
			// The Rectangle is a four-int record: Width and Height hold the right column and
			// bottom row, not sizes. BoundsMatch compares it field by field in the same order.
			leftBounds = new System.Drawing.Rectangle(info.StartColumn, info.StartRow, info.EndColumn, info.EndRow);

			info = rightEditor.Info;
			rightBounds = new System.Drawing.Rectangle(info.StartColumn, info.StartRow, info.EndColumn, info.EndRow);
		}
		/// <summary>
		/// Check if the stored bounds still match both editors.
		/// </summary>
		/// <returns>Whether the stored bounds match.</returns>
		public bool BoundsMatch()
		{
			GridModel info;
			info = leftEditor.Info;
			if (leftBounds.X != info.StartColumn || leftBounds.Y != info.StartRow || leftBounds.Width != info.EndColumn || leftBounds.Height != info.EndRow)
			{
				return false;
			}
			info = rightEditor.Info;
			if (rightBounds.X != info.StartColumn || rightBounds.Y != info.StartRow || rightBounds.Width != info.EndColumn || rightBounds.Height != info.EndRow)
			{
				return false;
			}

			return true;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Select the anchor nodes of both editors if they are linked and cover the visible range.
		/// </summary>
		/// <returns>Whether the anchor nodes were selected.</returns>
		public bool TryAlignEnds()
		{
			GridModel leftInfo = leftEditor.Info;
			GridModel rightInfo = rightEditor.Info;

			// Get the nodes first.
			XmlTreeNode leftAnchor = leftInfo.RangeStart, rightAnchor = rightInfo.RangeStart;
			if (leftAnchor == null || rightAnchor == null)
			{
				return false;
			}

			// Only text anchors can be aligned. Any other kind of anchor returns false before the
			// link checks.
			if (leftAnchor.IsTextNode == false)
			{
				return false;
			}

			// Make sure they are of the same kind.
			if ((leftAnchor.IsTextNode != rightAnchor.IsTextNode) || (leftAnchor.IsAttribute != rightAnchor.IsAttribute))
			{
				return false;
			}

			// Make sure both nodes are linked to each other.
			if ((leftFlow.GetLink<XmlTreeNode>(leftAnchor) != rightAnchor) || (rightFlow.GetLink<XmlTreeNode>(rightAnchor) != leftAnchor))
			{
				return false;
			}

			// Make sure both parents have a source.
			if ((leftAnchor.Parent.SourceIndex >= 0) && (rightAnchor.Parent.SourceIndex >= 0))
			{
				// They should also relate to the same node.
				if (false == leftAnchor.GrandParent.IsSameKind(rightAnchor.GrandParent))
				{
					return false;
				}
			}
			else
			{
				return false;
			}

			// Make sure both nodes cover the visible range.
			if ((leftAnchor.Row != leftInfo.StartRow) || (leftAnchor.Column != leftInfo.StartColumn) || (leftAnchor.Row + leftAnchor.RowSpan != leftInfo.EndRow) || (leftAnchor.Column + leftAnchor.ColumnSpan != leftInfo.EndColumn))
			{
				return false;
			}
			if ((rightAnchor.Row != rightInfo.StartRow) || (rightAnchor.Column != rightInfo.StartColumn) || (rightAnchor.Row + rightAnchor.RowSpan != rightInfo.EndRow) || (rightAnchor.Column + rightAnchor.ColumnSpan != rightInfo.EndColumn))
			{
				return false;
			}

			// The aligned pair is selected as not pending, and the bounds are stored so that the
			// later checks of BoundsMatch succeed until the view scrolls.
			SetSelected(leftEditor, leftAnchor, rightAnchor, false);

			StoreBounds();

			return true;
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Get or set the flag to suspend painting.
		/// </summary>
		public bool Suspended
		{
			get
			{
				return suspended;
			}
			set
			{
				suspended = value;
			}
		}

		/// <summary>
		/// Refresh the ui panel for border painting.
		/// </summary>
		public void Redraw()
		{
			if (canvas != null)
			{
				canvas.Refresh();
			}
		}

		/// <summary>
		/// Get the merge flags of the active editor.
		/// </summary>
		/// <param name="combined">Whether any of the flags is set.</param>
		/// <param name="combinedCopy">The same as combined.</param>
		/// <param name="firstFlag">The first flag.</param>
		/// <param name="secondFlag">The second flag.</param>
		/// <param name="valid">Whether the scan is valid.</param>
		public void ComputeDrawFlags(out bool combined, out bool combinedCopy, out bool firstFlag, out bool secondFlag, out bool valid)
		{
			// Setup the return flags first.
			valid = true;
			combined = false;
			combinedCopy = false;
			firstFlag = false;
			secondFlag = false;

			// Both editors must be ready.
			if (leftEditor == null || rightEditor == null)
			{
				return;
			}

			// If the active editor is not any of the linked ones, just get out of here.
			XmlGridEditor active = owner.GetActiveEditor();
			if (active.CellWriter == null || active.Analyzer == null)
			{
				return;
			}
			if (active != leftEditor && active != rightEditor)
			{
				return;
			}

			owner.IsInRightPane(leftEditor);
			bool unused, first, second;
			// Get the other side of the active editor.
			XmlGridEditor other = (active == leftEditor) ? rightEditor : leftEditor;
			bool boundsMatch = BoundsMatch();
			// A pending selection only counts while the view has not moved since the bounds were
			// stored.
			bool pending = IsPending(active) & boundsMatch;
			if (false == pending)
			{
				active.ScanMergeFlags(active, out first, out second, ref valid);
				combined = first | second;
				combinedCopy = combined;
			}
			else
			{
				active.ScanMergeFlags(active, out first, out unused, ref valid);
				// When pending, the first flag comes from the active editor and the second from
				// the other editor.
				active.ScanMergeFlags(other, out unused, out second, ref valid);
				combined = first | second;
				combinedCopy = combined;
			}
			firstFlag = first;
			secondFlag = second;
		}
		/// <summary>
		/// Paint the borders and links between corresponding nodes.
		/// </summary>
		/// <param name="args">The paint arguments.</param>
		public void Paint(PaintEventArgs args)
		{
			// Both editors and the panel must be ready.
			if (leftEditor == null || rightEditor == null || canvas == null)
			{
				return;
			}

			if(suspended)
			{
				return;
			}

			// If the active editor is not any of the linked ones, just get out of here.
			XmlGridEditor active = owner.GetActiveEditor();
			if (active.CellWriter == null || active.Analyzer == null)
			{
				return;
			}
			if (active != leftEditor && active != rightEditor)
			{
				return;
			}

			// If any of the editors has no row at all, just get out of here.
			if(leftEditor.Grid.Rows.Count == 0 || rightEditor.Grid.Rows.Count == 0)
			{
				return;
			}

			bool leftIsPrimary = ! owner.IsInRightPane(leftEditor);
			int primaryOffset = leftIsPrimary ? leftEditor.RowOffset : rightEditor.RowOffset;
			int secondaryOffset = leftIsPrimary ? rightEditor.RowOffset : leftEditor.RowOffset;

			// Get the total visible ui height.
			int gridHeight = leftEditor.Grid.Height;

			// The height of the left grid is used as the clamp limit for both sides.
			int fromTop, fromBottom, toTop, toBottom, count, index;

			List<XmlTreeNode> modifiedFirst = new List<XmlTreeNode>();
			List<XmlTreeNode> modifiedSecond = new List<XmlTreeNode>();
			List<XmlTreeNode> visibleNodes = new List<XmlTreeNode>();
			List<XmlTreeNode> unusedNodes = new List<XmlTreeNode>();
			List<XmlTreeNode> pairedNodes = new List<XmlTreeNode>();
			List<bool> pairedFlags = new List<bool>();
			List<XmlTreeNode> extraNodes = new List<XmlTreeNode>();
			bool partial = false;

			bool reversed = ! leftIsPrimary;
			// swapSides is true when the active editor is the primary one: left active with left
			// primary, or right active with right primary.
			bool swapSides = ! ((active == leftEditor) == reversed);
			bool drawSwapped = swapSides;
			// Get the other side of the active editor.
			XmlGridEditor otherEditor = (active == leftEditor) ? rightEditor : leftEditor;
			bool boundsMatch = BoundsMatch();
			bool pending = IsPending(active) & boundsMatch;
			if (false == pending)
			{
				active.CollectMergedCells
				(
					active,
					true, true, true, false, true,
					ref modifiedFirst, ref modifiedSecond,
					ref visibleNodes, ref unusedNodes,
					ref pairedNodes, ref pairedFlags, ref extraNodes, ref partial
				);
			}
			else
			{
				// A pending selection collects nodes from both editors, which reverses which side
				// the segments describe, so the drawing direction is flipped as well.
				drawSwapped = ! drawSwapped;

				active.CollectMergedCells
				(
					active,
					true, true, false, false, true,
					ref modifiedFirst, ref modifiedSecond,
					ref visibleNodes, ref unusedNodes,
					ref pairedNodes, ref pairedFlags, ref extraNodes, ref partial
				);
				active.CollectMergedCells
				(
					otherEditor,
					false, false, true, false, true,
					ref modifiedFirst, ref modifiedSecond,
					ref visibleNodes, ref unusedNodes,
					ref pairedNodes, ref pairedFlags, ref extraNodes, ref partial
				);
			}

			// Prepare a container for the merged segments.
			HashSet<Rectangle> segments = new HashSet<Rectangle>();

			count = visibleNodes.Count;

			int segmentTop = -1;
			int segmentBottom = -1;
			int pairedTop = -1;
			int nodeTop, nodeHeight;
			int pairedHeight = 0;
			XmlTreeNode lastPaired = null, lastNode = null;
			FlowState flow = null;
			bool lastFlag = false;
			if (count > 0)
			{
				// The analyzer of the side that owns the first visible node is used for every node
				// in the loop, so all visible nodes are assumed to come from one tree.
				if (visibleNodes[0].RootNode() == rightEditor.RootNode)
				{
					flow = rightEditor.Analyzer;
				}
				else
				{
					flow = leftEditor.Analyzer;
				}
			}

			// Iterate through all visible nodes.
			for (index = 0; index < count; index++)
			{
				XmlTreeNode node = visibleNodes[index];

				nodeTop = node.Row;
				nodeHeight = node.RowSpan;
				// A node without a grid row falls back to its offline bounds. If those are also
				// negative, nodeTop stays negative and the node is skipped below.
				if (nodeTop < 0)
				{
					Rectangle bounds = node.GetBounds();
					if (bounds.Y >= 0)
					{
						nodeTop = bounds.Y;
						nodeHeight = bounds.Height;
					}
				}
				else
				if (node.GroupIndex == 0 && node.LayoutSource != null && node.LayoutSource.LineBreaks.Count > 0 && (! flow.IsRead<NodeGroup>(node.Group)))
				{
					// For a level-0 node with layout offsets whose group is not read, the top two
					// rows are skipped and the height becomes the first row offset less one. For
					// example, row 5 with a first offset of 4 gives top 7 and height 3.
					nodeTop += 2;
					nodeHeight = node.LayoutSource.LineBreaks[0] - 1;
				}

				if (nodeTop >= 0)
				{
					// pairedNodes and pairedFlags must have an entry for each index of
					// visibleNodes. CollectMergedCells is expected to fill the three lists in
					// step.
					XmlTreeNode paired = pairedNodes[index];
					bool flag = pairedFlags[index];
					bool sameAsLast = (lastNode != null) ? lastNode.IsSameKind(node) : false;
					// A new segment starts whenever the partner, the flag or the node identity
					// changes. Otherwise consecutive rows of the same pairing are merged into one
					// bar.
					if ((lastPaired != paired) || (lastFlag != flag) || !sameAsLast)
					{
						// Close the previous segment.
						if (lastPaired != null && pairedTop >= 0)
						{
							if (!lastFlag)
							{
								// For a paired node that is not flagged, the link points just
								// below it: for example, paired row 10 with span 3 gives row 14.
								pairedTop += pairedHeight + 1;
							}
							// The Rectangle is used only as a four-int record: X and Y are the
							// active-side row range (top, bottom), Width is the paired-side row,
							// Height is unused. The HashSet drops segments that repeat exactly.
							segments.Add(new Rectangle(segmentTop, segmentBottom, pairedTop, 0));
						}

						segmentTop = nodeTop;
						segmentBottom = nodeTop + nodeHeight + 1;

						if (paired != null)
						{
							pairedTop = paired.Row;
							pairedHeight = paired.RowSpan;
						}
						else
						{
							pairedTop = -1;
							pairedHeight = 0;
						}

						if (pairedTop < 0)
						{
							if (paired != null)
							{
								Rectangle pairedBounds = paired.GetBounds();
								if (pairedBounds.Y >= 0)
								{
									pairedTop = pairedBounds.Y;
								}
							}
						}
						else
						{
							XmlTreeNode element = node.IsInGroup ? node : node.ParentElement();
							if (paired.GroupIndex == 0)
							{
								bool hasElement = (element != null);
								if (hasElement)
								{
									XmlTreeNode link = flow.GetLink<NodeGroup>(element.Group);
									if ((link == paired.Group.Header || link == null) && (false == paired.IsCollapsed))
									{
										pairedTop += 2;
										if (paired.LayoutSource != null && paired.LayoutSource.LineBreaks.Count > 0)
										{
											pairedHeight = paired.LayoutSource.LineBreaks[0] - 1;
										}
									}
								}
							}
						}
					}
					else
					{
						// Just extend the segment.
						segmentBottom = nodeTop + nodeHeight + 1;
					}
					lastFlag = flag;
					lastNode = node;
					lastPaired = paired;
				}
			}

			// Close the last segment.
			if (lastPaired != null && pairedTop >= 0)
			{
				if (!lastFlag)
				{
					pairedTop += pairedHeight + 1;
				}
				segments.Add(new Rectangle(segmentTop, segmentBottom, pairedTop, 0));
			}

			// Paint all the borders.
			foreach (Rectangle segment in segments)
			{
				// When drawSwapped is false the paired row is drawn on the "from" side as a
				// zero-height span, and the node range goes to the "to" side; when true the roles
				// flip.
				fromTop = drawSwapped ? segment.X : segment.Width;
				fromBottom = drawSwapped ? segment.Y : fromTop;
				toTop = drawSwapped ? segment.Width : segment.X;
				toBottom = drawSwapped ? toTop : segment.Y;

				// Convert the rows to pixels.
				if (leftIsPrimary)
				{
					fromTop = leftEditor.Info.RowToPixel(primaryOffset, fromTop, 0d);
					fromBottom = leftEditor.Info.RowToPixel(primaryOffset, fromBottom, 0d);
					toTop = rightEditor.Info.RowToPixel(secondaryOffset, toTop, 0d);
					toBottom = rightEditor.Info.RowToPixel(secondaryOffset, toBottom, 0d);
				}
				else
				{
					fromTop = rightEditor.Info.RowToPixel(primaryOffset, fromTop, 0d);
					fromBottom = rightEditor.Info.RowToPixel(primaryOffset, fromBottom, 0d);
					toTop = leftEditor.Info.RowToPixel(secondaryOffset, toTop, 0d);
					toBottom = leftEditor.Info.RowToPixel(secondaryOffset, toBottom, 0d);
				}

				// Paint the border mark.
				DrawMarker(args.Graphics, 4, 0, canvas.Width - 1, fromTop, toTop, fromBottom, toBottom, gridHeight);
			}

			// Collect the rows of the visible modified node pairs.
			HashSet<KeyValuePair<int, int>> pairs = new HashSet<KeyValuePair<int, int>>();

			count = modifiedFirst.Count;
			for (index = 0; index < count; index++)
			{
				// swapSides decides which list holds the active side's node, so pair.Key is always
				// painted on the primary editor and pair.Value on the secondary one.
				XmlTreeNode activeNode = swapSides ? modifiedFirst[index] : modifiedSecond[index];
				XmlTreeNode passiveNode = swapSides ? modifiedSecond[index] : modifiedFirst[index];
				// A node without a row is replaced by its matching node when one exists. If the
				// row is still negative, the pair is dropped.
				if (activeNode.Row < 0)
				{
					XmlTreeNode match = activeNode.FindMatchingNode(false);
					if (match != null)
					{
						activeNode = match;
					}
				}
				if (passiveNode.Row < 0)
				{
					XmlTreeNode match = passiveNode.FindMatchingNode(false);
					if (match != null)
					{
						passiveNode = match;
					}
				}
				int activeRow = activeNode.Row;
				int passiveRow = passiveNode.Row;
				// Ignore invisible nodes.
				if (activeRow >= 0 && passiveRow >= 0)
				{
					// The HashSet keeps only one line when several modified pairs map to the same
					// pair of rows.
					pairs.Add(new KeyValuePair<int, int>(activeRow, passiveRow));
				}
			}

			// Paint all the modified pairs.
			foreach (KeyValuePair<int, int> pair in pairs)
			{
				if (leftIsPrimary)
				{
					// The 0.5 fraction places the line at the vertical middle of the row, while
					// the borders use 0, the top edge of the row.
					fromTop = leftEditor.Info.RowToPixel(primaryOffset, pair.Key, 0.5d);
					toTop = rightEditor.Info.RowToPixel(secondaryOffset, pair.Value, 0.5d);
				}
				else
				{
					fromTop = rightEditor.Info.RowToPixel(primaryOffset, pair.Key, 0.5d);
					toTop = leftEditor.Info.RowToPixel(secondaryOffset, pair.Value, 0.5d);
				}

				fromBottom = fromTop;
				toBottom = toTop;
				// Paint the modified mark.
				DrawMarker(args.Graphics, 2, 0, canvas.Width - 1, fromTop, toTop, fromBottom, toBottom, gridHeight);
			}
		}
		/// <summary>
		/// Internally draw a marker.
		/// </summary>
		/// <param name="graphics">The graphics.</param>
		/// <param name="markerType">The type of marker (2 for modified).</param>
		/// <param name="leftX">The left edge.</param>
		/// <param name="rightX">The right edge.</param>
		/// <param name="leftStart">The top of the left bar.</param>
		/// <param name="rightStart">The top of the right bar.</param>
		/// <param name="leftEnd">The bottom of the left bar.</param>
		/// <param name="rightEnd">The bottom of the right bar.</param>
		/// <param name="limit">The limit used to clamp the link line.</param>
		private void DrawMarker(System.Drawing.Graphics graphics, int markerType, int leftX, int rightX, int leftStart, int rightStart, int leftEnd, int rightEnd, int limit)
		{
			int offset = 0;
			int leftTop = leftStart;
			int rightTop = rightStart;
			int leftBottom = leftEnd;
			int rightBottom = rightEnd;
			// A zero-height span is widened to three pixels (one above, two below) so the bar
			// stays visible. Modified-pair markers always take this path, because their from and
			// to rows are equal.
			if (rightBottom == rightTop)
			{
				rightBottom += 2;
				rightTop -= 1;
			}
			if (leftBottom == leftTop)
			{
				leftBottom += 2;
				leftTop -= 1;
			}

			Color barColor = (markerType == 2) ? Style.ModifiedBarColor : Style.BorderBarColor;
			Color lineColor = (markerType == 2) ? Style.ModifiedLinkColor : Style.BorderLinkColor;
			float lineWidth = 1.0f;
			float barWidth = 4.0f;

			// These pens are created on every call and are not disposed here.
			Pen barPen = new Pen(barColor, barWidth);
			Pen linePen = new Pen(lineColor, lineWidth);

			graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			int leftCenter = (leftTop + leftBottom) / 2;
			int rightCenter = (rightTop + rightBottom) / 2;
			// Centers are clamped to twice the limit in either direction, so rows scrolled far off
			// screen still give a finite line that just leaves the panel. For example, with limit
			// 400 a center at 5000 becomes 800.
			if (leftCenter > 2 * limit)
			{
				leftCenter = 2 * limit;
			}
			if (leftCenter < -2 * limit)
			{
				leftCenter = -2 * limit;
			}
			if (rightCenter > 2 * limit)
			{
				rightCenter = 2 * limit;
			}
			if (rightCenter < -2 * limit)
			{
				rightCenter = -2 * limit;
			}
			graphics.DrawLine(linePen, leftX + 2, leftCenter, rightX - 2, rightCenter);
			// The bars are drawn without anti-aliasing, so the four-pixel vertical lines stay
			// crisp. Only the diagonal link is smoothed.
			graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
			graphics.DrawLine(barPen, leftX + 1, leftTop, leftX + 1, leftBottom - 1);
			graphics.DrawLine(barPen, rightX - offset, rightTop, rightX - offset, rightBottom - 1);
		}
		#endregion	// -- Painting --
	}
}
