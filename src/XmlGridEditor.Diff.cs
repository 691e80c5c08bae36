/*
 * Compares two XmlTreeNode trees, one in each XmlGridEditor, and writes flags and cross-links into
 * each editor's Analyzer. Matched nodes end up pointing at each other, and unmatched ones are
 * flagged against the parent where they are missing. DiffNodes compares one pair. Equal content
 * hashes send the pair to DiffPairedChildren, which pairs children by sorted hash and recurses;
 * otherwise DiffChildren runs twice, attributes first. DiffChildren pairs in stages: texts by
 * order, content hashes through SortByHash and MatchHashes, then GetNodeKey keys, with
 * RecordRemovals flagging what is left. RebuildRows and FlagNode keep the Analyzer's flag and link
 * lists sized and set.
 */
using System;

namespace XmlEditor
{
	public partial class XmlGridEditor : IDisposable
	{
		private delegate void NodePairAction (bool firstFlag, bool secondFlag, bool thirdFlag, XmlGridEditor sourceEditor, XmlGridEditor targetEditor);
		/// <summary>
		/// Pairs the children of leftParent (this editor) and rightParent (otherEditor) whose
		/// IsAttribute equals isAttribute, diffs each pair with DiffNodes and records the rest as
		/// removals. Each stage only sees what earlier stages left. leftRemaining and
		/// rightRemaining always give how many leading entries of leftIndices and rightIndices are
		/// still unpaired.
		/// </summary>
		private void DiffChildren (XmlTreeNode leftParent, XmlGridEditor otherEditor, XmlTreeNode rightParent, bool isAttribute)
			{
				int leftCount = leftParent.ChildCount;
				int rightCount = rightParent.ChildCount;
				int leftHashCount = 0;
				int rightHashCount = 0;
				int leftRemaining = 0;
				int rightRemaining = 0;
				// The index arrays hold the full child count, so each list fits even if every
				// child lands in it. Marked indices are later appended after the unpaired hashed
				// ones; this still fits because the two groups never share a child.
				int[] leftIndices = new int[leftCount];
				int[] rightIndices = new int[rightCount];
				int leftRefCount = 0;
				int rightRefCount = 0;
				int[] leftRefIndices = new int[leftCount];
				int[] rightRefIndices = new int[rightCount];
				ulong[] leftHashes = new ulong[leftCount];
				ulong[] rightHashes = new ulong[rightCount];
				XmlTreeNode child;
				int leftTextCount = 0;
				int rightTextCount = 0;
				int[] leftTextIndices = new int[leftCount];
				int[] rightTextIndices = new int[rightCount];
				int leftIndex;
				for (leftIndex = 0; leftIndex < leftCount; leftIndex++)
				{
					child = leftParent.Children[leftIndex];
					if (child.IsAttribute == isAttribute)
					{
						if (!child.IsTextNode)
						{
							// Marked children are not content-hashed; they join only after the
							// first hash match.
							if (child.IsMarked)
							{
								leftRefIndices[leftRefCount++] = leftIndex;
							}
							else
							{
								leftIndices[leftHashCount] = leftIndex;
								// leftIndices[k] is the child whose hash is leftHashes[k]; the two
								// arrays move in step through every sort and compaction.
								leftHashes[leftHashCount++] = ChangeTracker.ComputeHash <XmlTreeNode>(child);
							}
						}
						else
						{
							leftTextIndices[leftTextCount++] = leftIndex;
						}
					}
					// In the attribute pass only the leading run of attribute children is scanned;
					// the first non-attribute child ends it. The other pass scans every child.
					if (isAttribute && !child.IsAttribute)
					{
						break;
					}
				}
				int rightIndex;
				for (rightIndex = 0; rightIndex < rightCount; rightIndex++)
				{
					child = rightParent.Children[rightIndex];
					if (child.IsAttribute == isAttribute)
					{
						if (!child.IsTextNode)
						{
							if (child.IsMarked)
							{
								rightRefIndices[rightRefCount++] = rightIndex;
							}
							else
							{
								rightIndices[rightHashCount] = rightIndex;
								// Right-side children are hashed with otherEditor's ChangeTracker,
								// the one that owns that tree.
								rightHashes[rightHashCount++] = otherEditor.ChangeTracker.ComputeHash <XmlTreeNode>(child);
							}
						}
						else
						{
							rightTextIndices[rightTextCount++] = rightIndex;
						}
					}
					if (isAttribute && !child.IsAttribute)
					{
						break;
					}
				}
				// Texts pair purely by order. With 3 texts on the left and 1 on the right, left
				// text 0 meets right text 0, and left texts 1 and 2 are recorded as removed from
				// leftParent against rightParent.
				int pairedTextCount = Math.Min(leftTextCount, rightTextCount);
				int textIndex;
				for (textIndex = 0; textIndex < pairedTextCount; textIndex++)
				{
					DiffNodes(leftParent.Children[leftTextIndices[textIndex]], otherEditor, rightParent.Children[rightTextIndices[textIndex]]);
				}
				int leftExtraText = leftTextCount - pairedTextCount;
				int rightExtraText = rightTextCount - pairedTextCount;
				if (leftExtraText > 0)
				{
					RecordRemovals(this, leftParent, rightParent, leftTextIndices, pairedTextCount, leftTextCount);
				}
				if (rightExtraText > 0)
				{
					RecordRemovals(otherEditor, rightParent, leftParent, rightTextIndices, pairedTextCount, rightTextCount);
				}
				// Texts are done at this point, so with no hashed or marked child on either side
				// nothing is left to pair.
				if ((leftCount == 0 && rightCount == 0) || (leftHashCount + leftRefCount == 0 && rightHashCount + rightRefCount == 0))
				{
					return;
				}
				leftRemaining = leftHashCount;
				rightRemaining = rightHashCount;
				SortByHash(leftHashes, leftIndices, leftRemaining);
				SortByHash(rightHashes, rightIndices, rightRemaining);
				// First pass: children with equal content hashes pair in document order. With
				// merge true, duplicate hashes pair as far as the shorter run goes.
				MatchHashes(leftHashes, ref leftRemaining, leftIndices, rightHashes, ref rightRemaining, rightIndices, leftParent, otherEditor, rightParent, true);
				if (leftRemaining > 1)
				{
					// MatchHashes leaves unpaired indices in hash order. Sorting them back to
					// document order makes later removals and the single-pair check follow the
					// tree.
					Array.Sort <int>(leftIndices, 0, leftRemaining);
				}
				if (rightRemaining > 1)
				{
					Array.Sort <int>(rightIndices, 0, rightRemaining);
				}
				// When one side has nothing left, not even marked children, every unpaired hashed
				// child of the other side is recorded as removed now. Its count is zeroed so later
				// stages skip it.
				if (leftRemaining + leftRefCount == 0 && rightRemaining > 0)
				{
					RecordRemovals(otherEditor, rightParent, leftParent, rightIndices, 0, rightRemaining);
					rightRemaining = 0;
				}
				if (leftRemaining > 0 && rightRemaining + rightRefCount == 0)
				{
					RecordRemovals(this, leftParent, rightParent, leftIndices, 0, leftRemaining);
					leftRemaining = 0;
				}
				// MergeEquivalentNodes sees only the unpaired hashed children; marked children are
				// appended after it.
				MergeEquivalentNodes (ref leftRemaining, leftIndices, ref rightRemaining, rightIndices, leftParent, otherEditor, rightParent);
				if (leftRefCount > 0)
				{
					Array.Copy(leftRefIndices, 0, leftIndices, leftRemaining, leftRefCount);
					leftRemaining += leftRefCount;
				}
				if (rightRefCount > 0)
				{
					Array.Copy(rightRefIndices, 0, rightIndices, rightRemaining, rightRefCount);
					rightRemaining += rightRefCount;
				}
				// When only one side still has children, each is recorded as removed, except a
				// marked child with no link or whose link fails IsSameKind. An unmarked child is
				// therefore always removed here.
				if (leftRemaining == 0 && rightRemaining > 0)
				{
					for (int n = 0; n < rightRemaining; n++)
					{
						XmlTreeNode node = rightParent.Children[rightIndices[n]];
						bool remove = true;
						if (node.IsMarked)
						{
							XmlTreeNode linked = otherEditor.Analyzer.GetLink <XmlTreeNode>(node);
							if (linked == null)
							{
								remove = false;
							}
							else
							{
								remove = linked.IsSameKind(node);
							}
						}
						if (remove)
						{
							otherEditor.RecordRemoval(rightParent, leftParent, rightIndices[n]);
							otherEditor.Analyzer.ResolveAll(node, 2);
						}
					}
					return;
				}
				if (leftRemaining > 0 && rightRemaining == 0)
				{
					for (int n = 0; n < leftRemaining; n++)
					{
						XmlTreeNode node = leftParent.Children[leftIndices[n]];
						bool remove = true;
						if (node.IsMarked)
						{
							XmlTreeNode linked = Analyzer.GetLink <XmlTreeNode>(node);
							if (linked == null)
							{
								remove = false;
							}
							else
							{
								remove = linked.IsSameKind(node);
							}
						}
						if (remove)
						{
							RecordRemoval(leftParent, rightParent, leftIndices[n]);
							Analyzer.ResolveAll(node, 2);
						}
					}
					return;
				}
				// One child left on each side with equal keys counts as the same node changed, and
				// the pair is diffed directly without the key pass.
				if (leftRemaining == 1 && rightRemaining == 1)
				{
					XmlTreeNode leftOnly = leftParent.Children[leftIndices[0]];
					XmlTreeNode rightOnly = rightParent.Children[rightIndices[0]];
					if (GetNodeKey(leftOnly) == GetNodeKey(rightOnly))
					{
						DiffNodes(leftOnly, otherEditor, rightOnly);
						return;
					}
				}
				// Second matching pass: unmatched nodes are hashed again by key alone, so nodes
				// with the same name but different content can still pair. The prefixes keep apart
				// unsourced references, attribute nodes, and other nodes with or without
				// attributes, so two nodes sharing a key but in different groups never collide.
				leftHashCount = 0;
				rightHashCount = 0;
				for (int n = 0; n < leftRemaining; n++)
				{
					int childIndex = leftIndices[n];
					child = leftParent.Children[childIndex];
					string key = GetNodeKey(child);
					if (child.IsMarked && child.SourceIndex < 0)
					{
						key = "\u0003\u0003" + key;
					}
					if (!child.IsTextNode)
					{
						if (child.IsAttribute)
						{
							key = "\u0001\u0003" + key;
							leftHashes[leftHashCount++] = UiHelper.HashText(ref key);
						}
						else
						{
							if (!child.IsInGroup)
							{
								key = "\u0002\u0003" + key;
							}
							else
							{
								key = "\u0004\u0003" + key;
							}
							leftHashes[leftHashCount++] = UiHelper.HashText(ref key);
						}
					}
					else
					{
						leftHashes[leftHashCount++] = UiHelper.HashText(ref key);
					}
				}
				for (int n = 0; n < rightRemaining; n++)
				{
					int childIndex = rightIndices[n];
					child = rightParent.Children[childIndex];
					string key = GetNodeKey(child);
					if (child.IsMarked && child.SourceIndex < 0)
					{
						key = "\u0003\u0003" + key;
					}
					if (!child.IsTextNode)
					{
						if (child.IsAttribute)
						{
							key = "\u0001\u0003" + key;
							rightHashes[rightHashCount++] = UiHelper.HashText(ref key);
						}
						else
						{
							if (!child.IsInGroup)
							{
								key = "\u0002\u0003" + key;
							}
							else
							{
								key = "\u0004\u0003" + key;
							}
							rightHashes[rightHashCount++] = UiHelper.HashText(ref key);
						}
					}
					else
					{
						rightHashes[rightHashCount++] = UiHelper.HashText(ref key);
					}
				}
				// The key pass reuses the same arrays. Hashes are rewritten from index 0 in the
				// order of leftIndices, which holds the unpaired children followed by the marked
				// ones.
				leftRemaining = leftHashCount;
				rightRemaining = rightHashCount;
				SortByHash(leftHashes, leftIndices, leftRemaining);
				SortByHash(rightHashes, rightIndices, rightRemaining);
				// Second match, again with merge, so several same-named children pair in document
				// order.
				MatchHashes(leftHashes, ref leftRemaining, leftIndices, rightHashes, ref rightRemaining, rightIndices, leftParent, otherEditor, rightParent, true);
				if (leftRemaining > 1)
				{
					Array.Sort <int>(leftIndices, 0, leftRemaining);
				}
				if (rightRemaining > 1)
				{
					Array.Sort <int>(rightIndices, 0, rightRemaining);
				}
				// At the roots of both editors, if each editor's DragOrigin is still unpaired, the
				// two are diffed with ignoreKind set. Each is then cut from its list by shifting
				// later entries down one place.
				if (leftRemaining > 0 && rightRemaining > 0 && leftParent == RootNode && rightParent == otherEditor.RootNode)
				{
					XmlTreeNode leftOrigin = DragOrigin;
					XmlTreeNode rightOrigin = otherEditor.DragOrigin;
					int leftOriginPos = -1;
					int rightOriginPos = -1;
					for (int n = 0; n < leftRemaining; n++)
					{
						if (leftParent.Children[leftIndices[n]] == leftOrigin)
						{
							leftOriginPos = n;
							break;
						}
					}
					for (int n = 0; n < rightRemaining; n++)
					{
						if (rightParent.Children[rightIndices[n]] == rightOrigin)
						{
							rightOriginPos = n;
							break;
						}
					}
					if (leftOriginPos >= 0 && rightOriginPos >= 0)
					{
						DiffNodes(leftParent.Children[leftIndices[leftOriginPos]], otherEditor, rightParent.Children[rightIndices[rightOriginPos]], true);
						leftRemaining--;
						for (int n = leftOriginPos; n < leftRemaining; n++)
						{
							leftIndices[n] = leftIndices[n + 1];
						}
						rightRemaining--;
						for (int n = rightOriginPos; n < rightRemaining; n++)
						{
							rightIndices[n] = rightIndices[n + 1];
						}
					}
				}
				// Whatever stays unpaired after both passes is recorded as removed on its own
				// side, against the other side's parent.
				RecordRemovals(this, leftParent, rightParent, leftIndices, 0, leftRemaining);
				RecordRemovals(otherEditor, rightParent, leftParent, rightIndices, 0, rightRemaining);
			}
		/// <summary>
		/// Walks indices[start..end) of sourceParent through editor, the editor owning
		/// sourceParent. A child is skipped when it is marked, has a SourceNode and is not in a
		/// detached root. Every other child goes through RecordRemoval and is then resolved with
		/// flag 2 in that editor's Analyzer.
		/// </summary>
		private void RecordRemovals (XmlGridEditor editor, XmlTreeNode sourceParent, XmlTreeNode targetParent, int[] indices, int start, int end)
			{
				for (int n = start; n < end; n++)
				{
					XmlTreeNode node = sourceParent.Children[indices[n]];
					if (!node.IsMarked || node.SourceNode == null || node.IsInDetachedRoot)
					{
						editor.RecordRemoval(sourceParent, targetParent, indices[n]);
						editor.Analyzer.ResolveAll(node, 2);
					}
				}
			}
		/// <summary>
		/// Runs once two nodes have equal content hashes. Sorts each side's unmarked children by
		/// hash, pairs them position by position, clears their flags, relinks them and recurses.
		/// Children with GroupIndex 0 are keyed by their own key plus their first child's name, so
		/// a non-text one must have a first child; other children use the content hash.
		/// </summary>
		private void DiffPairedChildren (XmlTreeNode leftParent, XmlGridEditor otherEditor, XmlTreeNode rightParent)
			{
				string key;
				string childKey;
				int leftCount = leftParent.ChildCount;
				int rightCount = rightParent.ChildCount;
				// Only count pairs are walked, and the arrays hold count entries, so neither side
				// may have more than count unmarked children.
				int count = Math.Min(leftCount, rightCount);
				if (count == 0)
				{
					return;
				}
				XmlTreeNode left;
				XmlTreeNode right;
				int[] leftIndices = new int[count];
				ulong[] leftHashes = new ulong[count];
				int[] rightIndices = new int[count];
				ulong[] rightHashes = new ulong[count];
				int n = 0;
				for (int index = 0; index < leftCount; index++)
				{
					left = leftParent.Children[index];
					if (!left.IsMarked)
					{
						leftIndices[n] = index;
						if (left.GroupIndex == 0)
						{
							childKey = "";
							key = GetNodeKey(left);
							if (!left.IsTextNode)
							{
								childKey = left.Children[0].Name;
								if (left.Children[0].IsMarked)
								{
									childKey = "\u0003\u0003" + childKey;
								}
							}
							if (left.IsMarked)
							{
								key = "\u0003\u0003" + key;
							}
							if (left.IsAttribute)
							{
								key = key + "\u0001\u0003" + childKey;
							}
							else
							{
								key = key + "\u0002\u0003" + childKey;
							}
							leftHashes[n] = UiHelper.HashText(ref key);
						}
						else
						{
							leftHashes[n] = ChangeTracker.ComputeHash <XmlTreeNode>(left);
						}
						n++;
					}
				}
				n = 0;
				for (int index = 0; index < rightCount; index++)
				{
					right = rightParent.Children[index];
					if (!right.IsMarked)
					{
						rightIndices[n] = index;
						if (right.GroupIndex == 0)
						{
							childKey = "";
							key = GetNodeKey(right);
							if (!right.IsTextNode)
							{
								childKey = right.Children[0].Name;
								if (right.Children[0].IsMarked)
								{
									childKey = "\u0003\u0003" + childKey;
								}
							}
							if (right.IsMarked)
							{
								key = "\u0003\u0003" + key;
							}
							if (right.IsAttribute)
							{
								key = key + "\u0001\u0003" + childKey;
							}
							else
							{
								key = key + "\u0002\u0003" + childKey;
							}
							rightHashes[n] = UiHelper.HashText(ref key);
						}
						else
						{
							rightHashes[n] = otherEditor.ChangeTracker.ComputeHash <XmlTreeNode>(right);
						}
						n++;
					}
				}
				// After sorting, the k-th smallest hash on the left pairs with the k-th smallest
				// on the right; within equal hashes the lower child index comes first.
				SortByHash(leftHashes, leftIndices, count);
				SortByHash(rightHashes, rightIndices, count);
				for (int pair = 0; pair < count; pair++)
				{
					int leftIndex = leftIndices[pair];
					int rightIndex = rightIndices[pair];
					left = leftParent.Children[leftIndex];
					right = rightParent.Children[rightIndex];
					bool leftIsMarker = left.IsTextMarker;
					bool rightIsMarker = right.IsTextMarker;
					// When only one of the pair is a text marker, that marker is linked to the
					// other node. Its first child then stands in for it in the clearing, relinking
					// and recursion below.
					if (leftIsMarker != rightIsMarker)
					{
						if (leftIsMarker)
						{
							Analyzer.SetLink <XmlTreeNode>(left, right);
							left = left.Children[0];
						}
						else
						{
							otherEditor.Analyzer.SetLink <XmlTreeNode>(right, left);
							right = right.Children[0];
						}
					}
					// Every pair found here gets cleared flags in both editors, whatever an
					// earlier pass set.
					Analyzer.ReplaceFlags(left, 0);
					otherEditor.Analyzer.ReplaceFlags(right, 0);
					CellWriter.ReplaceLinks(this, left, right);
					DiffPairedChildren(left, otherEditor, right);
				}
			}
		/// <summary>
		/// Every child of parent except the one at skipIndex gets flags replaced, is resolved
		/// locally and is linked to target in siblingState. Target gets flag 32 merged in
		/// targetState only if at least one child was marked. A skipIndex of -1 marks every child;
		/// an empty parent leaves target untouched.
		/// </summary>
		private void MarkMovedSiblings (FlowState siblingState, XmlTreeNode parent, FlowState targetState, XmlTreeNode target, byte flags, int skipIndex)
			{
				int index = 0;
				bool marked = false;
				foreach (XmlTreeNode child in parent.ChildrenOrEmpty)
				{
					if (index != skipIndex)
					{
						siblingState.ReplaceFlags(child, flags);
						siblingState.ResolveLocal(child, flags);
						siblingState.SetLink <XmlTreeNode>(child, target);
						marked = true;
					}
					index++;
				}
				if (marked)
				{
					targetState.MergeFlags(target, 32);
				}
			}
		/// <summary>
		/// Works like MarkMovedSiblings but over the members of parent's group. A parent outside a
		/// group, or with a null group, changes nothing.
		/// </summary>
		private void MarkAttributes (FlowState siblingState, XmlTreeNode parent, FlowState targetState, XmlTreeNode target, byte flags)
			{
				if (!parent.IsInGroup || parent.Group == null)
				{
					return;
				}
				bool marked = false;
				foreach (XmlTreeNode attribute in parent.Group.Members)
				{
					siblingState.ReplaceFlags(attribute, flags);
					siblingState.ResolveLocal(attribute, flags);
					siblingState.SetLink <XmlTreeNode>(attribute, target);
					marked = true;
				}
				if (marked)
				{
					targetState.MergeFlags(target, 32);
				}
			}
		/// <summary>
		/// ignoreKind is false here, so differing NodeType values are treated as a change of kind.
		/// </summary>
		public void DiffNodes (XmlTreeNode leftNode, XmlGridEditor otherEditor, XmlTreeNode rightNode)
			{
				DiffNodes(leftNode, otherEditor, rightNode, false);
			}
		/// <summary>
		/// Links the pair, then runs these steps in order: a mismatch of key, text status or
		/// marking; paired text markers; differing NodeType unless ignoreKind; then
		/// DiffPairedChildren for equal content hashes, otherwise DiffChildren with attributes
		/// first. Each early step returns, so later steps only see pairs that passed the earlier
		/// ones.
		/// </summary>
		public void DiffNodes (XmlTreeNode leftNode, XmlGridEditor otherEditor, XmlTreeNode rightNode, bool ignoreKind)
			{
				CellWriter.ReplaceLinks(this, leftNode, rightNode);
				bool referenceMismatch = !(leftNode.IsMarked == rightNode.IsMarked);
				// Two text nodes that differ only in marking still count as matching when
				// neither's unwrapped first child is marked.
				if (referenceMismatch && leftNode.IsTextNode && rightNode.IsTextNode)
				{
					XmlTreeNode leftFirst = leftNode.FirstChildUnwrapped;
					XmlTreeNode rightFirst = rightNode.FirstChildUnwrapped;
					if (!leftFirst.IsMarked && !rightFirst.IsMarked)
					{
						referenceMismatch = false;
					}
				}
				if (GetNodeKey(leftNode) != GetNodeKey(rightNode) || leftNode.IsTextNode != rightNode.IsTextNode || leftNode.IsTextNode && rightNode.IsTextNode && referenceMismatch != false)
				{
					// If either node has a SourceIndex, or the marking differs, both nodes are
					// resolved with flag 2 and the comparison stops. Otherwise both get flag 1
					// merged and the comparison goes on into the children.
					if (leftNode.SourceIndex >= 0 || rightNode.SourceIndex >= 0 || referenceMismatch)
					{
						Analyzer.ResolveAll(leftNode, 2);
						otherEditor.Analyzer.ResolveAll(rightNode, 2);
						return;
					}
					Analyzer.MergeFlags(leftNode, 1);
					otherEditor.Analyzer.MergeFlags(rightNode, 1);
				}
				if (leftNode.IsTextMarker && rightNode.IsTextMarker)
				{
					// With equal child counts, the first children are diffed. With differing
					// counts, flag 2 is merged into both only if the left node is defined in
					// Analyzer, and both are resolved locally with 2 either way.
					if (leftNode.ChildCount == rightNode.ChildCount)
					{
						if (leftNode.ChildCount > 0)
						{
							DiffNodes(leftNode.Children[0], otherEditor, rightNode.Children[0]);
						}
						return;
					}
					if (Analyzer.IsDefined <XmlTreeNode>(leftNode))
					{
						Analyzer.MergeFlags(leftNode, 2);
						otherEditor.Analyzer.MergeFlags(rightNode, 2);
					}
					Analyzer.ResolveLocal(leftNode, 2);
					otherEditor.Analyzer.ResolveLocal(rightNode, 2);
					return;
				}
				// If the left node is defined in Analyzer, both sides just get flag 2. Otherwise
				// the side that is not a text marker becomes primary (left when neither is). The
				// other side, secondary, is tied to primary's content. The target is the child at
				// FirstSiblingMatchIndex; failing that, primary's group if it has one, else
				// primary's first child.
				if (leftNode.NodeType != rightNode.NodeType && !ignoreKind)
				{
					if (Analyzer.IsDefined <XmlTreeNode>(leftNode))
					{
						Analyzer.ReplaceFlags(leftNode, 2);
						otherEditor.Analyzer.ReplaceFlags(rightNode, 2);
						Analyzer.ResolveLocal(leftNode, 2);
						otherEditor.Analyzer.ResolveLocal(rightNode, 2);
						return;
					}
					XmlTreeNode primary = !leftNode.IsTextMarker ? leftNode : rightNode;
					XmlTreeNode secondary = (rightNode == primary) ? leftNode : rightNode;
					XmlGridEditor secondaryEditor = (rightNode == primary) ? this : otherEditor;
					XmlGridEditor primaryEditor = (rightNode == primary) ? otherEditor : this;
					FlowState secondaryState = secondaryEditor.Analyzer;
					FlowState primaryState = primaryEditor.Analyzer;
					XmlTreeNode matchedChild;
					XmlTreeNode anchor;
					bool useAttributes = false;
					int matchIndex = primary.FirstSiblingMatchIndex;
					if (matchIndex >= 0)
					{
						matchedChild = primary.Children[matchIndex];
						if (matchedChild.IsTextMarker)
						{
							matchedChild = matchedChild.Children[0];
						}
						anchor = matchedChild;
					}
					else
					{
						matchedChild = null;
						if (primary.IsInGroup)
						{
							anchor = primary;
							useAttributes = true;
						}
						else
						{
							anchor = primary.Children[0];
						}
					}
					// secondary must have a first child. FlagNode clears the flags only of nodes
					// with GroupIndex 0.
					XmlTreeNode firstChild = secondary.Children[0];
					if (secondary.GroupIndex == 0)
					{
						secondaryEditor.FlagNode <XmlTreeNode>(secondary, 0, primary);
					}
					if (firstChild.GroupIndex == 0)
					{
						secondaryEditor.FlagNode <XmlTreeNode>(firstChild, 0, anchor);
					}
					CellWriter.ReplaceLinks(secondaryEditor, secondary, primary);
					if (!useAttributes)
					{
						CellWriter.ReplaceLinks(secondaryEditor, firstChild, anchor);
						if (primary.IsInGroup)
						{
							primaryState.SetLink <ColumnKey>(primary.Group, secondary);
						}
					}
					else
					{
						primaryState.SetLink <ColumnKey>(primary.Group, secondary);
						secondaryState.SetLink <ColumnKey>(firstChild, primary.Group);
						secondaryState.MergeFlags(secondary, 2);
						primaryState.MergeFlags(primary.Group, 2);
					}
					// With no match, the first child gets 2 unless secondary is marked. With a
					// match, the first child and the matched child both get 2 when their marking
					// differs, or 1 when only their keys differ.
					if (matchedChild == null)
					{
						if (!secondary.IsMarked)
						{
							secondaryState.ReplaceFlags(firstChild, 2);
						}
					}
					else
					{
						if (secondary.IsMarked != primary.IsMarked)
						{
							secondaryState.ReplaceFlags(firstChild, 2);
							primaryState.ReplaceFlags(matchedChild, 2);
						}
						else
						{
							if (GetNodeKey(firstChild) != GetNodeKey(matchedChild))
							{
								secondaryState.ReplaceFlags(firstChild, 1);
								primaryState.ReplaceFlags(matchedChild, 1);
							}
						}
					}
					// The rest of primary's content gets flag 2: group members linked to
					// secondary, or every child but the matched one linked to secondary's first
					// child. With no match the anchor also gets 32.
					if (useAttributes)
					{
						MarkAttributes(primaryState, primary, secondaryState, secondary, 2);
					}
					else
					{
						MarkMovedSiblings(primaryState, primary, secondaryState, firstChild, 2, matchIndex);
					}
					if (matchedChild == null)
					{
						primaryState.MergeFlags(anchor, 32);
					}
					return;
				}
				// Equal hashes from the two editors' ChangeTrackers send the children to
				// DiffPairedChildren, which clears their flags, instead of the staged
				// DiffChildren.
				if (ChangeTracker.ComputeHash <XmlTreeNode>(leftNode) == otherEditor.ChangeTracker.ComputeHash <XmlTreeNode>(rightNode))
				{
					DiffPairedChildren(leftNode, otherEditor, rightNode);
					return;
				}
				// Attribute children are diffed before the others. Each pass sees only the children
				// with its own attribute flag.
				DiffChildren(leftNode, otherEditor, rightNode, true);
				DiffChildren(leftNode, otherEditor, rightNode, false);
			}
		/// <summary>
		/// Sorts the first count hashes ascending and carries the child indices along. Within a
		/// run of equal hashes the indices are put in rising order, so MatchHashes pairs equal
		/// entries in document order.
		/// </summary>
		internal void SortByHash (ulong[] hashes, int[] indices, int count)
			{
				// Array.Sort with keys and items is not stable, so the loop re-sorts each run of
				// equal hashes. Hashes 5,3,5 with indices 0,1,2 become 3,5,5 with indices 1,0,2.
				Array.Sort <ulong, int>(hashes, indices, 0, count);
				int start = 0;
				// n runs up to count inclusive so the last run is closed too. With count 0 or 1,
				// nothing is re-sorted.
				for (int n = 1; n <= count; n++)
				{
					if (n == count || hashes[n] != hashes[start])
					{
						if (n - start > 1)
						{
							Array.Sort <int>(indices, start, n - start);
						}
						start = n;
					}
				}
			}
		/// <summary>
		/// Sorts the first count scores ascending and carries the pair order along.
		/// </summary>
		internal void SortByScore (int[] scores, int[] order, int count)
			{
				Array.Sort <int, int>(scores, order, 0, count);
			}
		/// <summary>
		/// Pairs the children of two hash lists sorted by SortByHash: equal hashes on both sides
		/// are taken in order and each pair is diffed. Without merge only a hash found once on
		/// each side makes a pair. The unpaired entries are moved to the front of both lists, and
		/// the remaining counts are lowered to them.
		/// </summary>
		internal void MatchHashes (ulong[] leftHashes, ref int leftRemaining, int[] leftIndices, ulong[] rightHashes, ref int rightRemaining, int[] rightIndices, XmlTreeNode leftParent, XmlGridEditor otherEditor, XmlTreeNode rightParent, bool merge)
			{
				// Two-pointer walk over both sorted lists. With merge, left hashes 3,5,5 and right
				// hashes 5,7 keep left 3, pair the first left 5 with right 5, and keep the second
				// left 5 and right 7. leftRemaining becomes 2 and rightRemaining 1. Without merge,
				// the run of two 5s blocks the pair and all stay.
				int left = 0;
				int right = 0;
				int leftKept = 0;
				int rightKept = 0;
				while (left < leftRemaining || right < rightRemaining)
				{
					if (right >= rightRemaining || (left < leftRemaining && leftHashes[left] < rightHashes[right]))
					{
						// Kept entries are written in place; leftKept never gets ahead of left, so
						// no unread entry is overwritten.
						leftHashes[leftKept] = leftHashes[left];
						leftIndices[leftKept++] = leftIndices[left++];
						continue;
					}
					if (left >= leftRemaining || rightHashes[right] < leftHashes[left])
					{
						rightHashes[rightKept] = rightHashes[right];
						rightIndices[rightKept++] = rightIndices[right++];
						continue;
					}
					ulong hash = leftHashes[left];
					int leftEnd = left;
					int rightEnd = right;
					while (leftEnd < leftRemaining && leftHashes[leftEnd] == hash)
					{
						leftEnd++;
					}
					while (rightEnd < rightRemaining && rightHashes[rightEnd] == hash)
					{
						rightEnd++;
					}
					int pairs = Math.Min(leftEnd - left, rightEnd - right);
					if (!merge && (leftEnd - left > 1 || rightEnd - right > 1))
					{
						pairs = 0;
					}
					for (int n = 0; n < pairs; n++)
					{
						DiffNodes(leftParent.Children[leftIndices[left + n]], otherEditor, rightParent.Children[rightIndices[right + n]]);
					}
					for (int n = left + pairs; n < leftEnd; n++)
					{
						leftHashes[leftKept] = leftHashes[n];
						leftIndices[leftKept++] = leftIndices[n];
					}
					for (int n = right + pairs; n < rightEnd; n++)
					{
						rightHashes[rightKept] = rightHashes[n];
						rightIndices[rightKept++] = rightIndices[n];
					}
					left = leftEnd;
					right = rightEnd;
				}
				leftRemaining = leftKept;
				rightRemaining = rightKept;
			}
		/// <summary>
		/// The key nodes are paired by when their content differs: the name of an element or
		/// attribute as written, and the node type and text of a text value. Texts pair by order,
		/// so a changed value still meets its old self and its key tells the change. With the
		/// compare option XmlIgnorePrefixes the name is its local name alone, with
		/// XmlIgnorePrefixValues its namespace and local name; "xmlns:" and "xml:space" names
		/// keep their prefix either way.
		/// </summary>
		internal string GetNodeKey (XmlTreeNode node)
			{
				if (node.IsTextNode)
				{
					return (node.IsAttribute ? "@#" : "#") + node.NodeType.ToString() + "|" + node.Name;
				}
				string localName = node.Name;
				// && binds before ||. With neither option set, or for a namespace declaration or
				// xml:space, the written name is kept, so attribute a:id gives @a:id.
				if (!CompareStyle.XmlIgnorePrefixes && !CompareStyle.XmlIgnorePrefixValues || localName.StartsWith("xmlns:", StringComparison.Ordinal) || localName == "xml:space")
				{
					return (node.IsAttribute ? "@" : "") + localName;
				}
				string prefix;
				// With XmlIgnorePrefixes, element a:item gives |item. With XmlIgnorePrefixValues,
				// the namespace comes from the node, or from the prefix before the colon, so
				// a:item and b:item match when a and b name the same namespace.
				string namespaceUri = CompareStyle.XmlIgnorePrefixes ? "" : node.GetNamespace(out prefix);
				int colon = localName.IndexOf(':');
				if (colon >= 0)
				{
					namespaceUri = CompareStyle.XmlIgnorePrefixes ? "" : node.GetNamespaceOfPrefix(localName.Substring(0, colon));
					localName = localName.Substring(colon + 1);
				}
				return (node.IsAttribute ? "@" : "") + namespaceUri + "|" + localName;
			}
		/// <summary>
		/// The child at index of sourceParent has no counterpart on the other side: it is flagged
		/// as read and linked to targetParent, the place where it is missing, and targetParent
		/// gets flag 32 in the other editor.
		/// </summary>
		internal void RecordRemoval (XmlTreeNode sourceParent, XmlTreeNode targetParent, int index)
			{
				XmlTreeNode node = sourceParent.Children[index];
				FlagNode <XmlTreeNode>(node, 2, targetParent);
				CellWriter.GetOtherEnd(this).Analyzer.MergeFlags(targetParent, 32);
			}
		/// <summary>
		/// Gives Analyzer room for the nodes numbered since its lists were made: node, and with
		/// subtree every node below it, gets a cleared flag and no link in each slot up to its
		/// own that its list does not have yet. A group takes its slot with its first member. The
		/// flags come first, since appending a link reads the flags of the next sibling.
		/// </summary>
		internal void RebuildRows (XmlTreeNode node, bool subtree)
			{
				// Counts are taken before slots are added, so each loop appends one link per new
				// slot. FlagCount 5 and a node with index 7 add flags for slots 5, 6 and 7, then
				// three links keyed by primaryItem.
				int primaryCount = Analyzer.FlagCount;
				int secondaryCount = Analyzer.SecondaryFlagCount;
				ColumnKey primaryItem = null;
				ColumnKey secondaryItem = null;
				AddFlagSlots(node, subtree, ref primaryItem, ref secondaryItem);
				for (; primaryCount < Analyzer.FlagCount; primaryCount++)
				{
					Analyzer.AppendLink <ColumnKey>(primaryItem, null);
				}
				for (; secondaryCount < Analyzer.SecondaryFlagCount; secondaryCount++)
				{
					Analyzer.AppendLink <ColumnKey>(secondaryItem, null);
				}
			}
		/// <summary>
		/// Visits node, then its group when node is the group's first member, then with subtree
		/// each child depth first. The ref arguments end as the last items of each kind that got
		/// new slots.
		/// </summary>
		private void AddFlagSlots (XmlTreeNode node, bool subtree, ref ColumnKey primaryItem, ref ColumnKey secondaryItem)
			{
				AddFlagSlots(node, ref primaryItem, ref secondaryItem);
				if (node.IsInGroup && node.Group != null && node.GroupIndex == 0)
				{
					AddFlagSlots(node.Group, ref primaryItem, ref secondaryItem);
				}
				if (subtree)
				{
					foreach (XmlTreeNode child in node.ChildrenOrEmpty)
					{
						AddFlagSlots(child, true, ref primaryItem, ref secondaryItem);
					}
				}
			}
		private void AddFlagSlots (ColumnKey item, ref ColumnKey primaryItem, ref ColumnKey secondaryItem)
			{
				// Primary and secondary items have separate lists. An index the list already
				// covers adds nothing. Otherwise zero flags are appended up to and including the
				// index; count 3 and index 5 append three slots.
				int count = item.IsSecondary ? Analyzer.SecondaryFlagCount : Analyzer.FlagCount;
				if (count > item.Index)
				{
					return;
				}
				for (; count <= item.Index; count++)
				{
					Analyzer.AppendFlags <ColumnKey>(item, 0);
				}
				if (item.IsSecondary)
				{
					secondaryItem = item;
				}
				else
				{
					primaryItem = item;
				}
			}
		/// <summary>
		/// Replaces the flags of item, as FlowState.ReplaceFlags does (0 clears them), and links it
		/// to link, its counterpart in the other editor; a null link leaves it without one.
		/// </summary>
		internal void FlagNode <T>(T item, byte flags, XmlTreeNode link) where T : ColumnKey
			{
				// XmlTreeNode items use that overload of ReplaceFlags; every other item is passed
				// as a NodeGroup.
				XmlTreeNode node = item as XmlTreeNode;
				if (node != null)
				{
					Analyzer.ReplaceFlags(node, flags);
				}
				else
				{
					Analyzer.ReplaceFlags(item as NodeGroup, flags);
				}
				Analyzer.SetLink <ColumnKey>(item, link);
			}
	}
}
