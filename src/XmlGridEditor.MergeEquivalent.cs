/*
 * Pairs up the child nodes of two XML parents, one under this editor and one under another editor,
 * so that equivalent elements on each side can be linked and diffed. Both index lists are scanned
 * first. Grouped nodes are recorded once per run of the same group. Ungrouped element nodes are
 * bucketed by key under shared negative temporary group indices, together with the child names
 * seen under each key. Same-key candidates are then ranked by how many names they share, and their
 * content is matched through corpus and ranker objects. Remaining keys seen on both sides are
 * paired directly, and the index arrays are compacted in place, with the counts passed back
 * through the ref parameters.
 */
namespace XmlEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Returns true when any link, flag, group resolution or match changed. The first leftCount
        /// and rightCount entries of the index arrays are child positions in leftParent and
        /// rightParent, and negative entries are skipped. The binary searches further down read
        /// these prefixes as sorted ascending. The counts are written back to reflect what is still
        /// unmatched.
        /// </summary>
        private bool MergeEquivalentNodes(ref int leftCount, int[] leftIndices, ref int rightCount, int[] rightIndices, XmlTreeNode leftParent, XmlGridEditor otherEditor, XmlTreeNode rightParent)
        {
            // With nothing on one side there is nothing to pair, so nothing is touched and false
            // is returned.
            if ((leftCount == 0) || (rightCount == 0))
            {
                return false;
            }
            // The Threshold objects carry the live counts into every Collect call below. Their
            // Value is reset whenever an index array is compacted or shortened, so later corpora
            // see the current length.
            Threshold leftLimit = new Threshold(leftCount);
            Threshold rightLimit = new Threshold(rightCount);

            List<XmlTreeNode> leftNodes = new List<XmlTreeNode>(), rightNodes = new List<XmlTreeNode>();
            List<string> leftKeys = new List<string>(), rightKeys = new List<string>();
            List<int> candidates = new List<int>();
            List<List<int>> leftMatchLists = new List<List<int>>(), rightMatchLists = new List<List<int>>();
            List<int> leftMatches, rightMatches;
            Dictionary<string, NodeEntry> leftPending = new Dictionary<string, NodeEntry>(), rightPending = new Dictionary<string, NodeEntry>();
            List<int> leftPendingCounts = new List<int>(), rightPendingCounts = new List<int>();
            List<HashSet<string>> leftChildNames = new List<HashSet<string>>(), rightChildNames = new List<HashSet<string>>();
            XmlTreeNode node;
            // Temporary group indices start at -2 and count down, leaving -1 as the mark, set
            // further down, for a node that is no longer pending. A temporary index t maps to list
            // slot -2 - t, so -2 is slot 0 and -5 is slot 3. lastGroup holds the previous grouped
            // node's group id.
            int nextLeftTemp = -2, nextRightTemp, lastGroup = -1;
            // changed records corpus matching and group resolution, and pairedChanged records
            // direct pairing of pending nodes. Both feed the result, but only pairedChanged
            // triggers the final compaction.
            bool changed = false, pairedChanged = false, hasLeft = false, hasRight = false;
            int leftPos, leftNodeIndex, leftGroup;
            string key;
            HashSet<string> names;
            int tempIndex, slot, childCount, childPos;
            XmlTreeNode child;
            int rightPos, rightNodeIndex, rightGroup;
            string rightKey, pendingKey;
            HashSet<string> rightNames;
            int sharedIndex, sharedSlot, existingIndex, existingSlot, rightChildCount, rightChildPos;
            XmlTreeNode rightChild;
            bool hasLeftPending, hasRightPending;
            int leftTotal, rightTotal, candidate, leftIndex;
            XmlTreeNode leftNode;
            string leftKey;
            List<string> leftNameList;
            int candidateCount, found, nextFound;
            XmlTreeNode rightNode;
            int rightNodeGroup;
            List<string> rightNameList;
            int namePos, matchPos;
            NodeEntry entry;
            XmlTreeNode entryNode;
            int leftBuilt, leftSize;
            Corpus leftCorpus;
            Corpus[] rightCorpora;
            OverlapRanker[] rankers;
            Corpus rightCorpus;
            OverlapRanker ranker;
            int rank, order, matchCount;
            XmlTreeNode candidateNode;
            List<int> leftMatchList, rightMatchList;
            int firstTied, bestCandidate, tied, tiedCandidate;
            NodeGroup candidateGroup;
            XmlTreeNode linked;
            int rightBuilt, rightSize, bestRun, bestRank, scan, remaining, kept, leftScan, leftValue, rightScan, rightValue, leftFound, leftSlot;
            NodeEntry counterpart;
            int rightFound;
            XmlTreeNode counterpartNode;
            int rightSlot, shiftLeft, shiftRight;
            HashSet<string> commonNames, otherNames;
            Corpus pairLeft;
            int pairLeftBuilt;
            Corpus pairRight;
            int pairRightBuilt;
            OverlapRanker pairRanker;
            int compacted, compactLeft, compactLeftValue, compactRight, compactRightValue;

            for (leftPos = 0; leftPos < leftCount; leftPos++)
            {
                leftNodeIndex = leftIndices[leftPos];
                if (leftNodeIndex >= 0)
                {
                    node = leftParent.Children[leftNodeIndex];
                    leftGroup = node.GroupId;
                    if (leftGroup >= 0)
                    {
                        // Only consecutive members of one group are collapsed; a group that comes
                        // back after a different group is listed again.
                        if (leftGroup != lastGroup)
                        {
                            lastGroup = leftGroup;
                            leftNodes.Add(node);
                            leftKeys.Add(GetNodeKey(node));
                            hasLeft = true;
                        }
                    }
                    else if ((!node.IsTextNode) && (!node.IsAttribute) && (node.NodeType != System.Xml.XmlNodeType.Comment) && (!node.IsWhitespace))
                    {
                        // Ungrouped element nodes (not text, attribute, comment or whitespace) are
                        // bucketed by key instead of being listed one by one.
                        key = GetNodeKey(node);
                        // The first node with a key opens a new slot. It gets the next temporary
                        // index, and its entry stores its child index as Position. All four
                        // per-slot lists grow together, with the right count starting at 0, so
                        // slot numbers line up for both sides.
                        if (!leftPending.ContainsKey(key))
                        {
                            node.GroupIndex = nextLeftTemp--;
                            leftPending.Add(key, new NodeEntry(node, node.GroupIndex, leftNodeIndex));
                            leftPendingCounts.Add(1);
                            rightPendingCounts.Add(0);
                            names = new HashSet<string>();
                            leftChildNames.Add(names);
                            rightChildNames.Add(new HashSet<string>());
                        }
                        else
                        {
                            // Later nodes with the same key share the first one's temporary index.
                            // For example, a third node under the key first given -3 raises
                            // leftPendingCounts[1] to 3.
                            tempIndex = leftPending[key].GroupIndex;
                            node.GroupIndex = tempIndex;
                            slot = -2 - tempIndex;
                            leftPendingCounts[slot]++;
                            names = leftChildNames[slot];
                        }
                        // Child names from every node with this key go into one set, so the set
                        // describes the key as a whole. Children already in a group, text,
                        // comments and whitespace are left out.
                        for (childCount = node.ChildCount, childPos = 0; childPos < childCount; childPos++)
                        {
                            child = node.ChildrenOrEmpty[childPos];
                            if ((!child.IsInGroup) && (!child.IsTextNode) && (child.NodeType != System.Xml.XmlNodeType.Comment) && (child.IsWhitespace == false))
                            {
                                // Attribute children are prefixed with ">" so that an attribute
                                // child and a non-attribute child with the same name never count as
                                // a shared name.
                                names.Add((child.IsAttribute ? ">" : "") + child.Name);
                            }
                        }
                    }
                }
            }
            // Right-only keys continue the countdown after the last left index, so their slots
            // come after the left ones. rightPendingCounts and rightChildNames already hold one
            // entry per left key, so the next Add lands exactly on the new slot. With two left
            // keys (-2, -3), the first right-only key gets -4 and slot 2.
            nextRightTemp = nextLeftTemp;
            lastGroup = -1;
            for (rightPos = 0; rightPos < rightCount; rightPos++)
            {
                rightNodeIndex = rightIndices[rightPos];
                if (rightNodeIndex >= 0)
                {
                    node = rightParent.Children[rightNodeIndex];
                    rightGroup = node.GroupId;
                    if (rightGroup >= 0)
                    {
                        if (rightGroup != lastGroup)
                        {
                            lastGroup = rightGroup; rightNodes.Add(node);
                            rightKey = GetNodeKey(node); rightKeys.Add(rightKey);
                            hasRight = true;
                            // At this point leftKeys holds only grouped left keys, which is why
                            // leftPending is checked as well. A right group whose key appears
                            // nowhere on the left is flagged 2 and unlinked in the other editor,
                            // unless it is shadowed.
                            if ((!leftKeys.Contains(rightKey)) && (!otherEditor.Analyzer.IsShadowed<NodeGroup>(node.Group)) && (!leftPending.ContainsKey(rightKey)))
                            {
                                otherEditor.Analyzer.ReplaceFlags(node.Group, (byte)2);
                                otherEditor.Analyzer.SetLink<NodeGroup>(node.Group, null);
                            }
                        }
                    }
                    else if ((!node.IsTextNode) && (!node.IsAttribute) && (node.NodeType != System.Xml.XmlNodeType.Comment) && (!node.IsWhitespace))
                    {
                        pendingKey = GetNodeKey(node);
                        if (!rightPending.ContainsKey(pendingKey))
                        {
                            // A key already seen on the left reuses the left slot. That way
                            // leftPendingCounts and rightPendingCounts at that slot count the same
                            // key on the two sides.
                            if (leftPending.ContainsKey(pendingKey))
                            {
                                sharedIndex = leftPending[pendingKey].GroupIndex;
                                node.GroupIndex = sharedIndex;
                                sharedSlot = -2 - sharedIndex;
                                rightPendingCounts[sharedSlot]++;
                                rightNames = rightChildNames[sharedSlot];
                            }
                            else
                            {
                                node.GroupIndex = nextRightTemp--;
                                rightPendingCounts.Add(1);
                                rightNames = new HashSet<string>();
                                rightChildNames.Add(rightNames);
                            }
                            // Only the first right node per key becomes the stored entry; later
                            // ones just raise the count.
                            rightPending.Add(pendingKey, new NodeEntry(node, node.GroupIndex, rightNodeIndex));
                        }
                        else
                        {
                            // A repeat of a shared or right-only key reuses the index stored on
                            // its first entry.
                            existingIndex = rightPending[pendingKey].GroupIndex; 
                            node.GroupIndex = existingIndex; 
                            existingSlot = -2 - existingIndex;
                            rightPendingCounts[existingSlot]++; 
                            rightNames = rightChildNames[existingSlot];
                        }
                        for (rightChildCount = node.ChildCount, rightChildPos = 0; rightChildPos < rightChildCount; rightChildPos++)
                        {
                            rightChild = node.ChildrenOrEmpty[rightChildPos];
                            if ((!rightChild.IsInGroup) && (!rightChild.IsTextNode) && (rightChild.NodeType != System.Xml.XmlNodeType.Comment) && (rightChild.IsWhitespace == false))
                            {
                                // Attribute names get the same ">" prefix as on the left, so names
                                // from both sides compare in the same form.
                                rightNames.Add((rightChild.IsAttribute ? ">" : "") + rightChild.Name);
                            }
                        }
                    }
                }
            }
            hasLeftPending = leftPending.Count > 0; hasRightPending = rightPending.Count > 0;
            // Pending buckets join the candidate lists only when the other side has something to
            // match against, either grouped nodes or pending buckets; otherwise they stay out of
            // the ranking.
            if ((hasLeftPending && hasRightPending) || (hasLeft && hasRightPending) || (hasRight && hasLeftPending))
            {
                // Pending entries go after the grouped ones, so one stored node stands for its
                // whole bucket in the ranking.
                if (hasRightPending)
                {
                    hasRight = true;
                    foreach (KeyValuePair<string, NodeEntry> rightEntry in rightPending)
                    {
                        rightNodes.Add(rightEntry.Value.Node);
                        rightKeys.Add(rightEntry.Key);
                    }
                }
                if (hasLeftPending)
                {
                    hasLeft = true;
                    foreach (KeyValuePair<string, NodeEntry> leftEntry in leftPending)
                    {
                        leftNodes.Add(leftEntry.Value.Node);
                        leftKeys.Add(leftEntry.Key);
                    }
                }
            }
            if (hasLeft)
            {
                if (hasRight)
                {
                    leftTotal = leftNodes.Count; rightTotal = rightNodes.Count;
                    // These arrays are sized for the case where every right node is a candidate.
                    int[] matchCounts = new int[rightTotal], matchOrder = new int[rightTotal];
                    for (leftIndex = 0; leftIndex < leftTotal; leftIndex++)
                    {
                        leftNode = leftNodes[leftIndex]; leftKey = GetNodeKey(leftNode);
                        // Grouped nodes and still-pending buckets are ranked. A pending node whose
                        // GroupIndex was reset to -1 by an earlier pairing is skipped.
                        if ((leftNode.IsInGroup) || (leftNode.GroupIndex != -1))
                        {
                            // A grouped node uses its group's name list. A bucket uses its
                            // collected child-name set, turned into a list so positions can be
                            // recorded.
                            leftNameList = (leftNode.IsInGroup ? leftNode.Group.Names : leftChildNames[-2 - leftNode.GroupIndex].ToList());
                            candidateCount = 0; leftMatchLists.Clear(); rightMatchLists.Clear(); candidates.Clear();
                            // Walks every position in rightKeys holding the same key. nextFound is
                            // fetched before the candidate is processed, and the loop ends only
                            // once it is negative.
                            for (nextFound = rightKeys.IndexOf(leftKey, 0); (found = nextFound) >= 0 && (found < rightTotal); )
                            {
                                candidate = found;
                                nextFound = rightKeys.IndexOf(leftKey, found + 1);
                                if ((candidate < rightTotal) && ((rightNodes[candidate].IsInGroup) || (rightNodes[candidate].GroupIndex != -1)))
                                {
                                    rightNode = rightNodes[candidate]; rightNodeGroup = rightNode.GroupIndex;
                                    rightNameList = (rightNode.IsInGroup ? rightNode.Group.Names : rightChildNames[-2 - rightNodeGroup].ToList());
                                    // For each left name present on the right, the pair of
                                    // positions is recorded. With left names [a, b, c] and right
                                    // names [c, a], the lists become [0, 2] and [1, 0], and the
                                    // match count is 2.
                                    namePos = 0; leftMatches = new List<int>(); rightMatches = new List<int>();
                                    foreach (string name in leftNameList)
                                    {
                                        matchPos = rightNameList.IndexOf(name);
                                        if (matchPos >= 0)
                                        {
                                            leftMatches.Add(namePos);
                                            rightMatches.Add(matchPos);
                                        }
                                        namePos++;
                                    }
                                    // Candidates sharing no name are dropped. The rest are stored
                                    // at index candidateCount, so matchOrder can map a sorted rank
                                    // back to them.
                                    if (leftMatches.Count > 0)
                                    {
                                        leftMatchLists.Add(leftMatches);
                                        rightMatchLists.Add(rightMatches);
                                        candidates.Add(candidate);
                                        matchCounts[candidateCount] = leftMatches.Count;
                                        matchOrder[candidateCount] = candidateCount;
                                        candidateCount++;
                                    }
                                }
                            }
                            if (candidateCount > 1)
                            {
                                // Sorting matchCounts ascending while carrying matchOrder along
                                // puts the candidate with the most shared names at rank
                                // candidateCount - 1, so the ranking loop below runs downwards.
                                // For counts [3, 1, 3], the order becomes [1, 0, 2] or [1, 2, 0],
                                // since Array.Sort is not stable.
                                Array.Sort(matchCounts, matchOrder, 0, candidateCount);
                            }
                            if (candidateCount == 0)
                            {
                                // When no candidate shares a name, an unshadowed left group is
                                // flagged 2. It is then either linked to the right node still
                                // pending under the same key, or unlinked.
                                if ((leftNode.IsInGroup) && (!Analyzer.IsShadowed<NodeGroup>(leftNode.Group)))
                                {
                                    Analyzer.ReplaceFlags(leftNode.Group, (byte)2);
                                    if (rightPending.ContainsKey(leftKey))
                                    {
                                        entry = rightPending[leftKey]; entryNode = entry.Node;
                                        Analyzer.SetLink<ColumnKey>(leftNode.Group, entryNode);
                                        // Taking the right node out of its bucket and setting its
                                        // GroupIndex to -1 keeps later candidate searches from
                                        // picking it up. It also lowers the count the direct
                                        // pairing pass checks.
                                        rightPendingCounts[-2 - entry.GroupIndex]--; entryNode.GroupIndex = -1;
                                        pairedChanged = true;
                                    }
                                    else
                                    {
                                        Analyzer.SetLink<NodeGroup>(leftNode.Group, null);
                                    }
                                }
                            }
                            else
                            {
                                // The left corpus spans the group's columns or the bucket's child
                                // names, and Collect reads leftIndices up to leftLimit. A zero
                                // result skips all ranking for this left node.
                                leftSize = (leftNode.IsInGroup ? leftNode.Group.ColumnCount : leftNameList.Count);
                                leftCorpus = new Corpus(this, leftParent, leftNode, leftSize);
                                leftBuilt = (leftNode.IsInGroup ? leftCorpus.Collect(leftIndices, leftLimit) : leftCorpus.Collect(leftIndices, leftChildNames[-2 - leftNode.GroupIndex], leftLimit));
                                if (leftBuilt != 0)
                                {
                                    rightCorpora = new Corpus[candidateCount];
                                    rankers = new OverlapRanker[candidateCount];
                                    // Ranks are visited from the most shared names down. Each
                                    // candidate gets its right corpus and ranker at its own rank
                                    // slot, and slots left null are ignored later.
                                    for (rank = (candidateCount - 1); rank >= 0; rank--)
                                    {
                                        rankers[rank] = null;
                                        rightCorpora[rank] = null;
                                        order = matchOrder[rank];
                                        matchCount = matchCounts[rank];
                                        if (matchCount == 0)
                                        {
                                            break;
                                        }
                                        candidate = candidates[order];
                                        candidateNode = rightNodes[candidate];
                                        if ((candidateNode.IsInGroup) || (candidateNode.GroupIndex != -1))
                                        {
                                            leftMatchList = leftMatchLists[order]; rightMatchList = rightMatchLists[order];
                                            // This block runs only for the top rank. Among all
                                            // candidates tied with the top count, the one earliest
                                            // in rightNodes whose group is still unlinked in the
                                            // other editor is chosen. The two groups are then
                                            // linked, each side only if it has no grouped link
                                            // yet.
                                            if (rank == (candidateCount - 1))
                                            {
                                                firstTied = rank - 1;
                                                // The empty loop walks down while counts stay equal,
                                                // and firstTied++ steps back onto the first tied
                                                // rank. With sorted counts [1, 3, 3] and rank 2, it
                                                // stops at 0, and firstTied becomes 1.
                                                for (; firstTied >= 0 && matchCounts[firstTied] == matchCount; firstTied--)
                                                {
                                                }
                                                firstTied++;
                                                bestCandidate = -1;
                                                for (tied = firstTied; tied <= rank; tied++)
                                                {
                                                    tiedCandidate = candidates[matchOrder[tied]];
                                                    if (bestCandidate > tiedCandidate || bestCandidate < 0)
                                                    {
                                                        if (rightNodes[tiedCandidate].Group != null && otherEditor.Analyzer.IsUnlinked<NodeGroup>(rightNodes[tiedCandidate].Group))
                                                        {
                                                            bestCandidate = tiedCandidate;
                                                        }
                                                    }
                                                }
                                                if (bestCandidate >= 0 && leftNode.IsInGroup)
                                                {
                                                    candidateGroup = rightNodes[bestCandidate].Group;
                                                    linked = Analyzer.GetLink<NodeGroup>(leftNode.Group);
                                                    if (linked == null || !linked.IsInGroup)
                                                    {
                                                        Analyzer.SetLink<NodeGroup>(leftNode.Group, candidateGroup);
                                                    }
                                                    if (otherEditor.Analyzer.IsUnlinked<NodeGroup>(candidateGroup))
                                                    {
                                                        otherEditor.Analyzer.SetLink<NodeGroup>(candidateGroup, leftNode.Group);
                                                    }
                                                }
                                            }
                                            // The right corpus is built from the other editor's
                                            // nodes in the same way. A ranker is kept only when
                                            // this Collect also yields something, and ScorePairs
                                            // receives the recorded position pairs.
                                            rightSize = (candidateNode.IsInGroup ? candidateNode.Group.ColumnCount : rightChildNames[-2 - candidateNode.GroupIndex].Count);
                                            rightCorpus = new Corpus(otherEditor, rightParent, candidateNode, rightSize);
                                            rightBuilt = (candidateNode.IsInGroup ? rightCorpus.Collect(rightIndices, rightLimit) : rightCorpus.Collect(rightIndices, rightChildNames[-2 - candidateNode.GroupIndex], rightLimit));
                                            if (rightBuilt != 0)
                                            {
                                                rightCorpora[rank] = rightCorpus; 
                                                ranker = new OverlapRanker(leftCorpus, rightCorpus);
                                                ranker.ScorePairs(leftMatchList, rightMatchList); 
                                                rankers[rank] = ranker;
                                            }
                                        }
                                    }
                                    // Repeatedly takes the ranker with the longest current run,
                                    // lets it resolve matches, and trims that run, until no ranker
                                    // reports a run above zero. On equal run lengths the higher
                                    // rank wins, because the scan goes downwards with a strict
                                    // comparison.
                                    do
                                    {
                                        bestRun = 0; bestRank = -1;
                                        for (scan = (candidateCount - 1); scan >= 0; scan--)
                                        {
                                            ranker = rankers[scan];
                                            if (ranker != null && ranker.RunLength > bestRun)
                                            {
                                                bestRun = ranker.RunLength; 
                                                bestRank = scan;
                                            }
                                        }
                                        if (bestRank >= 0)
                                        {
                                            rightCorpus = rightCorpora[bestRank]; 
                                            ranker = rankers[bestRank];
                                            // The key search loop stops only once nextFound is
                                            // negative, so (nextFound < 0) holds whenever it is
                                            // passed here and to MergeRemaining.
                                            changed |= ranker.ResolveMatches((nextFound < 0), false, rightCorpora);
                                            // Counts are refreshed from the corpora after each
                                            // step, and the method returns as soon as either side
                                            // is empty. Because the counts are ref parameters, the
                                            // caller sees the refreshed values.
                                            leftCount = leftCorpus.RemainingCount;
                                            rightCount = rightCorpus.RemainingCount;
                                            if ((leftCount == 0) || (rightCount == 0))
                                            {
                                                return changed;
                                            }
                                            ranker.TrimRun();
                                        }
                                    }
                                    while (bestRank >= 0);
                                    // Whatever the run-based pass left over goes to MergeRemaining
                                    // against every right corpus that was built, again stopping
                                    // once one side is empty.
                                    for (remaining = (candidateCount - 1); remaining >= 0; remaining--)
                                    {
                                        rightCorpus = rightCorpora[remaining];
                                        if (rightCorpus != null)
                                        {
                                            changed |= leftCorpus.MergeRemaining(rightCorpus, (nextFound < 0));
                                            leftCount = leftCorpus.RemainingCount;
                                            rightCount = rightCorpus.RemainingCount;
                                            if ((leftCount == 0) || (rightCount == 0))
                                            {
                                                return changed;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Grouped left nodes still listed are resolved with ResolveAll(node, 2) and
                    // removed, and negative entries are dropped. Afterwards the prefix holds only
                    // ungrouped nodes still to match. Relative order is kept, so the ascending
                    // order the binary searches rely on survives.
                    for (kept = 0, leftScan = 0; leftScan < leftCount; leftScan++)
                    {
                        leftValue = leftIndices[leftScan];
                        if (leftValue >= 0)
                        {
                            node = leftParent.Children[leftValue];
                            if (node.IsInGroup)
                            {
                                Analyzer.ResolveAll(node, 2);
                                leftIndices[leftScan] = -1; 
                                changed = true;
                            }
                            else
                            {
                                leftIndices[kept++] = leftValue;
                            }
                        }
                    }
                    leftCount = kept; 
                    // The limit follows the shortened count, so later Collect calls stop at the
                    // new end.
                    leftLimit.Value = leftCount;
                    // The right list is compacted the same way, with groups resolved through the
                    // other editor's analyzer.
                    for (kept = 0, rightScan = 0; rightScan < rightCount; rightScan++)
                    {
                        rightValue = rightIndices[rightScan];
                        if (rightValue >= 0)
                        {
                            node = rightParent.Children[rightValue];
                            if (node.IsInGroup)
                            {
                                otherEditor.Analyzer.ResolveAll(node, 2);
                                rightIndices[rightScan] = -1;
                                changed = true;
                            }
                            else
                            {
                                rightIndices[kept++] = rightValue;
                            }
                        }
                    }
                    rightCount = kept;
                    rightLimit.Value = rightCount;
                    // Right groups that came out of matching with no flags and no link get flag 2,
                    // the same flag given earlier to right groups with no left counterpart.
                    foreach (XmlTreeNode resolvedNode in rightNodes)
                    {
                        if ((resolvedNode.IsInGroup) && (otherEditor.Analyzer.HasNoFlags<NodeGroup>(resolvedNode.Group)) && (otherEditor.Analyzer.IsUnlinked<NodeGroup>(resolvedNode.Group)))
                        {
                            otherEditor.Analyzer.ReplaceFlags(resolvedNode.Group, (byte)2);
                        }
                    }
                }
            }
            // Direct pairing of pending keys seen on both sides runs only while both lists still
            // have entries.
            if (leftCount > 0 && rightCount > 0)
            {
                foreach (KeyValuePair<string, NodeEntry> pending in leftPending)
                {
                    // Array.BinarySearch needs the counted prefix sorted ascending. A bucket whose
                    // stored node is no longer in the list is skipped.
                    leftFound = Array.BinarySearch(leftIndices, 0, leftCount, pending.Value.Position);
                    if (leftFound >= 0)
                    {
                        leftSlot = -2 - pending.Value.GroupIndex;
                        if (leftPendingCounts[leftSlot] >= 1 && rightPending.ContainsKey(pending.Key))
                        {
                            counterpart = rightPending[pending.Key]; 
                            // The counterpart must also still be in the right list, and its bucket
                            // must still hold at least one node.
                            rightFound = Array.BinarySearch(rightIndices, 0, rightCount, counterpart.Position);
                            if (rightFound >= 0)
                            {
                                counterpartNode = counterpart.Node; rightSlot = -2 - counterpart.GroupIndex;
                                if (rightPendingCounts[rightSlot] >= 1)
                                {
                                    // When exactly one node has the key on each side, the two are
                                    // linked both ways, diffed with DiffNodes, and removed from
                                    // both lists.
                                    if (leftPendingCounts[leftSlot] == 1 && rightPendingCounts[rightSlot] == 1)
                                    {
                                        pending.Value.Node.GroupIndex = -1; counterpartNode.GroupIndex = -1;
                                        Analyzer.SetLink<XmlTreeNode>(pending.Value.Node, counterpartNode);
                                        otherEditor.Analyzer.SetLink<XmlTreeNode>(counterpartNode, pending.Value.Node);
                                        DiffNodes(pending.Value.Node, otherEditor, counterpartNode);
                                        leftIndices[leftFound] = -1; rightIndices[rightFound] = -1;
                                        // Shifting later entries down one place removes the pair
                                        // while keeping the ascending order needed by the next
                                        // binary searches.
                                        for (shiftLeft = leftFound; shiftLeft < (leftCount - 1); shiftLeft++)
                                        {
                                            leftIndices[shiftLeft] = leftIndices[shiftLeft + 1];
                                        }
                                        // Lowering the count hides the last, now repeated, entry,
                                        // and the limit is kept in step.
                                        leftCount = (leftCount - 1);
                                        leftLimit.Value = leftCount; 
                                        leftPendingCounts[leftSlot]--;
                                        for (shiftRight = rightFound; shiftRight < (rightCount - 1); shiftRight++)
                                        {
                                            rightIndices[shiftRight] = rightIndices[shiftRight + 1];
                                        }
                                        rightCount = (rightCount - 1); 
                                        rightLimit.Value = rightCount;
                                        rightPendingCounts[rightSlot]--;
                                        pairedChanged = true;
                                    }
                                    else
                                    {
                                        // When either side has several nodes under the key, only
                                        // child names present on both sides are used.
                                        // IntersectWith narrows the left slot's own set in place.
                                        commonNames = leftChildNames[leftSlot]; otherNames = rightChildNames[rightSlot]; commonNames.IntersectWith(otherNames);
                                        if (commonNames.Count > 0)
                                        {
                                            // Both corpora are built from the same commonNames
                                            // set, and the ranker gets identity position lists.
                                            // With three common names, both lists are [0, 1, 2].
                                            pairLeft = new Corpus(this, leftParent, pending.Value.Node, commonNames.Count);
                                            pairLeftBuilt = pairLeft.Collect(leftIndices, commonNames, leftLimit);
                                            if (pairLeftBuilt != 0)
                                            {
                                                pairRight = new Corpus(otherEditor, rightParent, counterpartNode, commonNames.Count);
                                                pairRightBuilt = pairRight.Collect(rightIndices, commonNames, rightLimit);
                                                if (pairRightBuilt != 0)
                                                {
                                                    pairRanker = new OverlapRanker(pairLeft, pairRight);
                                                    pairRanker.ScorePairs(new List<int>(Enumerable.Range(0, commonNames.Count)), new List<int>(Enumerable.Range(0, commonNames.Count)));
                                                    // Resolves and trims runs until the ranker reports
                                                    // none left, returning as soon as either side is
                                                    // exhausted.
                                                    do
                                                    {
                                                        pairedChanged |= pairRanker.ResolveMatches(false, true, null);
                                                        leftCount = pairLeft.RemainingCount;
                                                        rightCount = pairRight.RemainingCount;
                                                        if ((leftCount == 0) || (rightCount == 0))
                                                        {
                                                            return changed ? true : pairedChanged;
                                                        }
                                                        pairRanker.TrimRun();
                                                    }
                                                    while (pairRanker.RunLength > 0);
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
            if (pairedChanged)
            {
                // After any direct pairing, negative entries are squeezed out of both counted
                // prefixes, keeping order, and the counts shrink to match.
                for (compacted = 0, compactLeft = 0; compactLeft < leftCount; compactLeft++)
                {
                    compactLeftValue = leftIndices[compactLeft];
                    if (compactLeftValue >= 0)
                    {
                        leftIndices[compacted++] = compactLeftValue;
                    }
                }
                leftCount = compacted;
                for (compacted = 0, compactRight = 0; compactRight < rightCount; compactRight++)
                {
                    compactRightValue = rightIndices[compactRight];
                    if (compactRightValue >= 0)
                    {
                        rightIndices[compacted++] = compactRightValue;
                    }
                }
                rightCount = compacted;
            }
            // Reports true if either kind of change happened.
            return changed ? true : pairedChanged;
        }
    }
}
