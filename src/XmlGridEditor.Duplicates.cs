/*
 * Works on a table in the XML grid: it reports rows that repeat, moves the repeated rows to the
 * end of their table, reorders a selected run of rows, numbers a selected column and carries
 * selected cells across to the other side of a compare. The duplicate paths share one shape:
 * record the action with Context.Dispatcher, read the key/row pairs from BuildLineOrder, build a
 * list of old child positions in the new order, hand it to ApplyPermutation, then rebuild the grid
 * and reselect the affected rows. The two reorder methods share the applying flag, which blocks a
 * second run while one is in progress. Wrappers set a wait cursor and suspend drawing around the
 * core methods and restore both afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace XmlEditor
{    
    public partial class XmlGridEditor : IDisposable
    {
        /// <summary>
        /// Builds two texts from the BuildLineOrder pairs: a short record for the message box and a
        /// full list for the clipboard. Each group is written as its first row followed by its
        /// repeats, one-based, e.g. "2-5,9" for a group whose first row is member 1 and whose
        /// repeats are members 4 and 8.
        /// </summary>
        private void ReportDuplicates(Cursor previousCursor)
        {
            int count;
            int groups;
            List<KeyValuePair<int, int>> duplicateKeys;
            bool ignoreCase = Context.tabNotifierExtra.IgnoreCase;
            // Mode 0 tags this as the report; the remove methods record the same command with
            // modes 1 and 2.
            Context.Dispatcher.RecordAction(this, EditCommand.AddPairLine, new object[] { 0, ignoreCase ? 1 : 0 });
            // The loops below read duplicateKeys as runs of pairs sharing one key, with the first
            // pair of each run as the row that is kept; count and groups feed the summary line.
            NodeGroup result = BuildLineOrder(ignoreCase, out duplicateKeys, out count, out groups);
            if (result != null)
            {
                string record = "";
                StringBuilder info = new StringBuilder();
                // prev is the key of the pair just read, num counts the repeats already written
                // for the current group, and sep joins the next row number.
                int prev = 0;
                int num = 0;
                int total = duplicateKeys.Count;
                string sep = ",";
                for (int j = 0; j < total; j++)
                {
                    int key = duplicateKeys[j].Key;
                    
                    // Key 0 marks a row that belongs to no duplicate group, so it is left out of
                    // both texts.
                    if (key == 0)
                    {
                        continue;
                    }
                    int row = duplicateKeys[j].Value;
                    if (key != prev)
                    {
                        // Only groups between the third and the last are collapsed, and only when
                        // there are more than three. Example: with groups = 5, keys 3 and 4
                        // collapse while keys 1, 2 and 5 are written out.
                        bool collapse = (groups > 3 && key >= 3 && key != groups);
                        if (prev != 0)
                        {
                            // Before a collapsed key 3 the record gets no line break, so its "..."
                            // ends the line of the group before it; the clipboard text always
                            // starts a new line.
                            if (key != 3 || !collapse)
                            {
                                record += Environment.NewLine;                                
                            }
                            info.Append(Environment.NewLine);                            
                        }
                        // The first repeat is joined to the kept row with "-", and every later
                        // repeat of the group with ",".
                        sep = "-";
                        string skey = (row + 1).ToString();
                        num = 0;
                        if (collapse)
                        {
                            if (key == 3)
                            {
                                record += "...";
                            }                            
                            // Setting num to 8 puts a collapsed group past the cap below, so none
                            // of its repeats reach the record, though all of them reach info.
                            num = 8;
                        }
                        else
                        {
                            record += skey;
                        }
                        info.Append(skey);
                    }
                    else
                    {
                        string s = sep + (row + 1).ToString();
                        // Caps the record per group: repeats with num 0 to 6 are written, the one
                        // with num 7 becomes "...", and the rest go only to info. A group with ten
                        // repeats thus shows its kept row, seven repeats and "...".
                        if (num >= 7)
                        {
                            if (num == 7)
                            {
                                string skey = sep + "...";
                                record += skey;
                            }
                        }
                        else
                        {
                            record += s;
                        }
                        info.Append(s);
                        sep = ",";
                        ++num;
                    }
                    prev = key;

                }

                // The cursor is restored before any message box is shown.
                UiHelper.SetCursor(previousCursor);
                
                // With nothing found only a notice is shown; both texts are dropped.
                if (count == 0)
                {
                    UiHelper.ShowMessage("No duplicates found");
                    return;

                }
                string sgrp = groups.ToString() + (groups > 1 ? " groups" : " group");
                string sdup = count.ToString() + " duplicate(s) have been found in " + sgrp + Environment.NewLine + Environment.NewLine;
                
                // Button2 makes Cancel the default, so pressing Enter closes the box without
                // copying.
                DialogResult dr = UiHelper.ShowMessage(2, "Duplicates result", sdup + record + Environment.NewLine + Environment.NewLine + "Select OK to copy results to clipboard.",
                   MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button2);
                
                if (dr == System.Windows.Forms.DialogResult.OK)
                {
                    // The clipboard gets the uncapped list in info rather than the shortened
                    // record.
                    UiHelper.CopyToClipboard(sdup + info.ToString(), Context.IsAborted, Context.IsSyntaxHighlighted);
                }
            }
        }
        /// <summary>
        /// Runs the move of duplicate rows under a wait cursor, with the case setting read from the
        /// tab's options.
        /// </summary>
        internal void RemoveDuplicates()
        {
            System.Windows.Forms.Cursor previousCursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
            bool ignoreCase = Context.tabNotifierExtra.IgnoreCase;
            RemoveDuplicatesCore(ignoreCase);
            UiHelper.SetCursor(previousCursor);
        }
        /// <summary>
        /// Moves every repeat of a group, that is every pair after the first of its key, to the end
        /// of the table, keeping the first occurrences in their order. Returns the count from
        /// BuildLineOrder, also when nothing moves.
        /// </summary>
        internal int RemoveDuplicatesCore(bool ignoreCase)
        {
            Context.Dispatcher.RecordAction(this, EditCommand.AddPairLine, new object[] { 1, ignoreCase ? 1 : 0 });
            int count;
            int groups;
            List<KeyValuePair<int, int>> duplicateKeys;
            NodeGroup result = BuildLineOrder(ignoreCase, out duplicateKeys, out count, out groups);
            if (result != null)
            {
                HashSet<int> removedKeys = new HashSet<int>();
                List<int> removedList = new List<int>();
                int index;
                int total = duplicateKeys.Count;
                if (total > 0)
                {
                    int prev = 0;
                    for (int j = 0; j < total; j++)
                    {
                        int key = duplicateKeys[j].Key;
                        // Key 0 rows and the first pair of each key are skipped; prev is only
                        // updated here, so every later pair with the same key is collected.
                        if (key == 0 || key != prev)
                        {
                            prev = key;
                            continue;
                        }
                        int row = duplicateKeys[j].Value;
                        // BuildLineOrder gives a member position; it is turned into the child
                        // position in the parent, which is what the permutation and the
                        // removedKeys lookup use.
                        index = result.Members[row].IndexInParent;
                        removedKeys.Add(index);
                        removedList.Add(index);
                    }
                    if (removedList.Count > 0)
                    {
                        SaveEditPosition();
                        int total3 = removedList.Count;
                        int first = 0;
                        // The table's members span the parent's children from target3key1 to
                        // target3key2; only children in that span are moved.
                        int last = result.Count - 1;
                        int target3key1 = result.Members[first].IndexInParent;
                        int target3key2 = result.Members[last].IndexInParent;
                        XmlTreeNode layer = result.Header.Parent;
                        List<int> order = new List<int>();
                        List<XmlTreeNode> nodes = new List<XmlTreeNode>();
                        NavigateImmediate(false, true);
                        int childCount = layer.ChildCount;
                        // order lists old child positions in their new order. Example: members at
                        // positions 4 to 9 with repeats at 6 and 8 give 0..3, 4, 5, 7, 9, 6, 8,
                        // then the children after 9 unchanged.
                        for (int npos = 0; npos < childCount; npos++)
                        {
                            XmlTreeNode child = layer.Children[npos];
                            int nkey = child.IndexInParent;
                            if (nkey >= target3key1 && nkey <= target3key2)
                            {
                                if (!removedKeys.Contains(nkey))
                                {
                                    order.Add(nkey);
                                    nodes.Add(child);
                                }
                                // The moved block is appended when the scan reaches the last
                                // member, even when that member is itself a repeat and was not
                                // added above.
                                if (nkey == target3key2)
                                {
                                    order.AddRange(removedList);

                                    foreach (int m in removedList)
                                    {
                                        // Children is indexed by the collected IndexInParent
                                        // values, so those values are taken to be positions in
                                        // layer.Children.
                                        child = layer.Children[m];
                                        nodes.Add(child);
                                    }
                                }
                            }
                            else
                            {
                                order.Add(nkey);
                            }
                        }
                        // The header's column and span are read here and used to place the
                        // selection after the rebuild.
                        index = result.Header.Column;
                        int span = result.Header.ColumnSpan;
                        // Members, the modified flag and the root are only updated when the
                        // permutation is applied.
                        if (ApplyPermutation(layer, order))
                        {
                            result.Members = nodes;
                            IsModified = true;
                            ReplaceRootNode(layer, false);
                        }
                        
                        UiHelper.SuspendDrawing(Grid);
                        RebuildGrid(false, false);
                        TextLayout layout = result.Header.LayoutSource;
                        int target30 = layout.GetTop(last + 1 - total3);
                        int target31 = layout.GetTop(last) + layout.LineHeights[last];
                        ShowCell(result, result.Header.Row + target30 + 2,
                            index, target31 - target30 - 1, span, false);
                        ScrollToCell(selection.StartRow, selection.StartColumn, selection.EndRow - selection.StartRow, selection.EndColumn - selection.StartColumn);
                        RefreshCell();
                        UiHelper.ResumeDrawing(Grid);
                        EndEdit();
                        CloseEditor(false);
                    }
                }
            }
            // count is the number BuildLineOrder reported, not the number of rows moved.
            return count;
        }
        /// <summary>
        /// Runs the ranged move of duplicate rows under a wait cursor, with the case setting read
        /// from the tab's options.
        /// </summary>
        internal void RemoveDuplicateRange()
        {
            System.Windows.Forms.Cursor previousCursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
            bool ignoreCase = Context.tabNotifierExtra.IgnoreCase;
            RemoveDuplicateRangeCore(ignoreCase);
            UiHelper.SetCursor(previousCursor);
        }
        /// <summary>
        /// Moves the repeats to the end of the table like RemoveDuplicatesCore, then calls
        /// MergeRowSpan on the moved block and reselects across the chosen range of columns instead
        /// of the header's columns.
        /// </summary>
        internal int RemoveDuplicateRangeCore(bool ignoreCase)
        {
            Context.Dispatcher.RecordAction(this, EditCommand.AddPairLine, new object[] { 2, ignoreCase ? 1 : 0 });
            int count;
            int groups;
            List<KeyValuePair<int, int>> duplicateKeys;
            NodeGroup result = BuildLineOrder(ignoreCase, out duplicateKeys, out count, out groups);
            if (result != null)
            {
                
                // By default the reselection covers every column of the table.
                int index = 0;
                int end = result.ColumnCount - 1;
                XmlTreeNode hinfo = selection.GetNode(selection.StartRow, selection.StartColumn);
                XmlTreeNode einfo = selection.GetNode(selection.StartRow, selection.EndColumn);
                if (hinfo != null)
                {
                    bool unwrap = CanUnwrapSelection();
                    // When the selection starts at a table's first child cell, the range narrows
                    // to the selected columns (from SourceIndex to the end cell's SourceIndex, or
                    // a single column without an end cell); when the selection can be unwrapped it
                    // covers every column of that cell's table.
                    if (hinfo.IsFirstChildOfGroup || unwrap)
                    {
                        result = hinfo.Group;
                        index = unwrap ? 0 : hinfo.SourceIndex;
                        end = unwrap ? result.ColumnCount - 1 : einfo == null ? index : einfo.SourceIndex;                        
                    }
                }                            
                HashSet<int> removedKeys = new HashSet<int>();
                List<int> removedList = new List<int>();
                int key;
                int total = duplicateKeys.Count;
                if (total > 0)
                {
                    int prev = 0;                    
                    for (int j = 0; j < total; j++)
                    {
                        int pairKey = duplicateKeys[j].Key;                        
                        // Same filter as in RemoveDuplicatesCore: key 0 rows and the first pair of
                        // each key stay, all later pairs are collected.
                        if (pairKey == 0 || pairKey != prev)
                        {
                            prev = pairKey;
                            continue;
                        }
                        int row = duplicateKeys[j].Value;
                        // Rows are looked up in result.Members, and result may at this point be
                        // the selected cell's group rather than the one BuildLineOrder returned.
                        key = result.Members[row].IndexInParent;
                        removedKeys.Add(key);
                        removedList.Add(key);
                    }                   
                    if (removedList.Count > 0)
                    {
                        SaveEditPosition();
                        int total3 = removedList.Count;
                        int first = 0;
                        int last = result.Count - 1;
                        int target3key1 = result.Members[first].IndexInParent;
                        int target3key2 = result.Members[last].IndexInParent;

                        XmlTreeNode layer = result.Header.Parent;
                        List<int> order = new List<int>();
                        List<XmlTreeNode> nodes = new List<XmlTreeNode>();

                        NavigateImmediate(false, true);
                        int childCount = layer.ChildCount;
                        for (int npos = 0; npos < childCount; npos++)
                        {
                            XmlTreeNode child = layer.Children[npos];
                            int nkey1 = child.IndexInParent;
                            if (nkey1 >= target3key1 && nkey1 <= target3key2)
                            {                                
                                if (!removedKeys.Contains(nkey1))
                                {
                                    order.Add(nkey1);
                                    nodes.Add(child);
                                }
                                if (nkey1 == target3key2)
                                {
                                    order.AddRange(removedList);
                                    foreach (int m in removedList)
                                    {
                                        child = layer.Children[m];
                                        nodes.Add(child);
                                    }
                                }
                            } 
                            else
                            {
                                order.Add(nkey1);                                
                            }                            
                        }                        
                        XmlTreeNode hubinfo = result.Header;
                        // Here the permutation result is not checked: members are replaced and the
                        // root reset whatever ApplyPermutation returns.
                        ApplyPermutation(layer, order);
                        result.Members = nodes;
                        ReplaceRootNode(layer, false);
                        MergeRowSpan(result, last - total3 + 1, total3);
                        IsModified = true;
                        ReplaceRootNode(layer, false);
                        UiHelper.SuspendDrawing(Grid);
                        RebuildGrid(false, false);
                        
                        // After the rebuild the header may no longer be in a table with a layout;
                        // then only its own cell is applied.
                        if (hubinfo.IsInGroup && hubinfo.Group != null && hubinfo.LayoutSource != null)
                        {
                            result = hubinfo.Group;
                            // The column range was read before the move, so both ends are clamped
                            // to the table's current column count.
                            if (index >= result.ColumnCount)
                            {
                                index = result.ColumnCount - 1;
                            }
                            if (end >= result.ColumnCount)
                            {
                                end = result.ColumnCount - 1;
                            }
                            
                            TextLayout dlevel = hubinfo.LayoutSource;                            
                            int start = 0;                            
                            // With start at 0 the height runs to the bottom of the last line, so
                            // every row of the table is selected, not only the moved block.
                            int target30 = dlevel.GetTop(result.Count - 1) + dlevel.LineHeights[result.Count - 1];
                            // The column span runs from just right of column index - 1 to the
                            // right edge of column end.
                            int target31 = dlevel.GetRight(index - 1) + 1;
                            int target32 = dlevel.GetRight(end);
                            ShowCell(result, hubinfo.Row + 1 + start, hubinfo.Column + target31, 
                                target30 - start, target32 - target31, false);                                                        
                            ScrollToCell(selection.StartRow, selection.StartColumn, selection.EndRow - selection.StartRow, selection.EndColumn - selection.StartColumn);
                        } else
                        {
                            ApplyCell(hubinfo, true, true, true, true);
                        }
                        RefreshCell();
                        UiHelper.ResumeDrawing(Grid);
                        EndEdit();
                        CloseEditor(false);
                    }
                }                
            }
            return count;
        }
        /// <summary>
        /// Reorders the selected rows of a table so that rows with a counterpart in the linked
        /// table follow that table's order, and each row without one stays right after the row that
        /// came before it. Returns true once a reorder of two or more rows has been tried.
        /// </summary>
        private bool HighlightDuplicates()
        {
            if (!CanEditCurrent())
            {
                return false;
            }
            bool result = false;

            // Runs only for a table compare with a valid selection start.
            if (CanCompare && IsTableCompare && selection.StartRow >= 0 && selection.StartColumn >= 0)
            {
                XmlTreeNode topLeft = selection.GetNode(selection.StartRow, selection.StartColumn);
                // The applying flag keeps this from running while a reorder is in progress.
                if (topLeft != null && topLeft.IsInGroup && !topLeft.IsCollapsed && !applying)
                {
                    NodeGroup group = topLeft.Group;
                    XmlTreeNode bottomLeft = Analyzer.GetLink<NodeGroup>(group);
                    NodeGroup linkedGroup = null;

                    if (bottomLeft != null && bottomLeft.IsInGroup)
                    {
                        linkedGroup = bottomLeft.Group;
                    }
                    if (linkedGroup == null)
                    {
                        return result;
                    }
                    int layer = group.Header.GroupId;
                    // Grid rows become layout line indices of the table; the -2 matches the +2
                    // used when the rows are selected again below.
                    int firstRow = topLeft.LayoutSource.IndexOfLine(selection.StartRow - group.Header.Row - 2);
                    int lastRow = topLeft.LayoutSource.IndexOfLine(selection.EndRow - group.Header.Row - 2);
                    int total = lastRow - firstRow + 1;
                    // A single selected row has nothing to reorder.
                    if (total <= 1)
                    {
                        return result;
                    }
                    int key1 = group.Members[firstRow].IndexInParent;
                    int key2 = group.Members[lastRow].IndexInParent;
                    int linkedFirst = linkedGroup.Members[0].IndexInParent;
                    int linkedLast = linkedGroup.Members[linkedGroup.Count - 1].IndexInParent;
                    // linkedTotal is the span of child positions that the linked table covers.
                    int linkedTotal = linkedLast - linkedFirst + 1;
                    result = true;
                    // applying stays set until the end of this branch; no return happens in
                    // between.
                    applying = true;
                    // Bucket 2*offset holds the row linked to the linked table's member at that
                    // offset, and bucket 2*offset+1 holds the unlinked rows that come after it.
                    // Bucket 1 takes unlinked rows seen before any linked one. The largest index
                    // used is 2*linkedTotal+1.
                    int bucketCount = 2 * linkedTotal + 3;
                    int[] buckets = new int[bucketCount];
                    int[] slots = new int[total];
                    Array.Clear(buckets, 0, bucketCount);
                    int slot = 0;
                    int pos = 0;
                    for (int j = firstRow; j <= lastRow; ++j)
                    {
                        XmlTreeNode node = group.Members[j];
                        XmlTreeNode linked = null;
                        if (!Analyzer.IsRead<XmlTreeNode>(node))
                        {
                            linked = Analyzer.GetLink<XmlTreeNode>(node);
                        }
                        if (linked != null && linked.Group == linkedGroup)
                        {
                            // offset is 1 for the linked table's first member and linkedTotal for
                            // its last, so even slots run from 2 to 2*linkedTotal.
                            int offset = linked.IndexInParent + 1 - linkedFirst;
                            slot = 2 * offset;                                                        
                            // An even bucket is set to 1, not counted up, so its size stays 1
                            // whatever number of rows point to it.
                            buckets[slot] = 1;
                            slots[pos] = slot;
                        }
                        else
                        {
                            // slot still holds the even slot of the last linked row, so this row
                            // joins the odd bucket after it.
                            buckets[slot + 1]++;
                            // Unlinked rows are stored as -(slot + 1), the odd bucket's index
                            // negated; linked slots are at least 2, so the sign tells the two
                            // apart.
                            slots[pos] = -slot - 1;
                        }
                        ++pos;
                    }
                    int[] ends = new int[bucketCount];
                    int sum = 0;
                    // ends[j] is the running total up to bucket j, one past the last position that
                    // bucket j fills.
                    for (int j = 0; j < bucketCount; ++j)
                    {
                        sum += buckets[j];
                        ends[j] = sum;
                    }
                    int[] targets = new int[total];
                    int[] order = new int[total];
                    Array.Clear(targets, 0, total);
                    int end, k;
                    for (k = 0; k < total; ++k)
                    {
                        order[k] = k + key1;
                    }
                    int bucket, size;
                    // Gives each selected row its new position. Example: rows A linked to offset
                    // 3, B unlinked, C linked to offset 1, D unlinked fill buckets 6, 7, 2, 3 with
                    // one row each, and the targets come out as A 2, B 3, C 0, D 1, so the new
                    // order is C, D, A, B.
                    for (k = 0; k < total; ++k)
                    {
                        bucket = slots[k];
                        if (bucket >= 0)
                        {
                            end = ends[bucket];
                            size = buckets[bucket];
                        }
                        else
                        {
                            end = ends[-bucket];
                            size = buckets[-bucket];
                        }
                        if (size == 1)
                        {
                            targets[k] = end - 1;
                        }
                        else
                        {
                            // The rows of an odd bucket need not follow one another in slots (two
                            // rows linked to the same node each bring their own), so each row takes
                            // the first free position of its bucket, and the bucket shrinks by one.
                            targets[k] = end - size;
                            buckets[-bucket]--;
                        }
                    }
                    // Sorting the targets carries the child positions in order along, giving the
                    // new order of the selected run.
                    Array.Sort(targets, order);
                    XmlTreeNode parent = group.Header.Parent;
                    List<int> newOrder = new List<int>();
                    List<XmlTreeNode> newNodes = new List<XmlTreeNode>();
                    NavigateImmediate(false, true);
                    int childCount = parent.ChildCount;
                    // Children outside the selected span keep their place; inside it, child
                    // position key1 + i takes the child at order[i]. This relies on the selected
                    // members being contiguous children from key1.
                    for (int npos = 0; npos < childCount; npos++)
                    {
                        int source;
                        if (npos < key1 || npos > key2)
                        {
                            source = npos;
                        }
                        else
                        {
                            source = order[npos - key1];
                        }
                        XmlTreeNode child = parent.Children[source];
                        // Only children of this table's group id become members, so the member
                        // list follows the new order across the whole table.
                        if (child.GroupId == layer)
                        {
                            newNodes.Add(child);
                        }
                        newOrder.Add(source);
                    }
                    int column = topLeft.Column;
                    if (ApplyPermutation(parent, newOrder))
                    {
                        group.Members = newNodes;
                        IsModified = true;
                        ReplaceRootNode(parent, false);
                        RebuildGrid(false, false);
                        TextLayout layout = group.Header.LayoutSource;
                        // Reselects the same lines, which now hold the reordered rows.
                        int top = layout.GetTop(firstRow);
                        int bottom = layout.GetTop(firstRow + total - 1) + layout.LineHeights[firstRow + total - 1];                       
                        ShowCell(group, group.Header.Row + top + 2, column, bottom - top - 1,
                            topLeft.ColumnSpan, false);
                        ScrollToCell(selection.StartRow, selection.StartColumn, selection.EndRow - selection.StartRow, selection.EndColumn - selection.StartColumn);
                        RefreshCell();
                        RefreshSelection();
                        EndEdit();
                    }
                    // Cleared whether or not the permutation was applied.
                    applying = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Moves the selected rows for which Analyzer.IsRead is false ahead of those for which it
        /// is true, keeping each part in its order. The linked table only has to exist; it is not
        /// used otherwise.
        /// </summary>
        private bool HighlightDuplicatesInRange()
        {
            if (!CanEditCurrent())
            {
                return false;
            }
            bool result = false;

            if (CanCompare && IsTableCompare && selection.StartRow >= 0 && selection.StartColumn >= 0)
            {
                XmlTreeNode topLeft = selection.GetNode(selection.StartRow, selection.StartColumn);
                if (topLeft != null && topLeft.IsInGroup && !topLeft.IsCollapsed && !applying)
                {
                    NodeGroup group = topLeft.Group;
                    XmlTreeNode bottomLeft = Analyzer.GetLink<NodeGroup>(group);
                    NodeGroup linkedGroup = null;

                    if (bottomLeft != null && bottomLeft.IsInGroup)
                    {
                        linkedGroup = bottomLeft.Group;
                    }
                    if (linkedGroup == null)
                    {
                        return result;
                    }
                    int layer = group.Header.GroupId;
                    int firstRow = topLeft.LayoutSource.IndexOfLine(selection.StartRow - group.Header.Row - 2);
                    int lastRow = topLeft.LayoutSource.IndexOfLine(selection.EndRow - group.Header.Row - 2);
                    int total = lastRow - firstRow + 1;
                    if (total <= 1)
                    {
                        return result;
                    }
                    int key1 = group.Members[firstRow].IndexInParent;
                    int key2 = group.Members[lastRow].IndexInParent;
                    result = true;
                    applying = true;
                    int[] nums1 = new int[total];
                    int[] nums2 = new int[total];
                    Array.Clear(nums1, 0, total);
                    int num3 = 0;
                    // Read rows get sort keys from total + 1 up and the other rows from 0 up, so
                    // every key is distinct and each read row sorts after all the other rows.
                    int num3b = total + 1;
                    int j = firstRow;
                    int num4 = 0;
                    while (j <= lastRow)
                    {
                        XmlTreeNode node = group.Members[j];
                        nums2[num4] = node.IndexInParent;
                        if (Analyzer.IsRead<XmlTreeNode>(node))
                        {
                            nums1[num4] = num3b++;
                        }
                        else
                        {
                            nums1[num4] = num3++;
                        }
                        j++;
                        num4++;
                    }
                    // Example: rows R1, U1, R2, U2 (R read, U not) get keys t+1, 0, t+2, 1 and
                    // sort to U1, U2, R1, R2.
                    Array.Sort(nums1, nums2);
                    XmlTreeNode parent = group.Header.Parent;
                    List<int> newOrder = new List<int>();
                    List<XmlTreeNode> newNodes = new List<XmlTreeNode>();
                    NavigateImmediate(false, true);
                    int childCount = parent.ChildCount;
                    int num5;
                    // Same rebuild as in HighlightDuplicates: positions outside key1..key2 stay,
                    // positions inside take the sorted child positions in turn.
                    for (int npos = 0; npos < childCount; npos++)
                    {
                        if (npos < key1 || npos > key2)
                        {
                            num5 = npos;
                        }
                        else
                        {
                            num5 = nums2[npos - key1];
                        }
                        XmlTreeNode child = parent.Children[num5];
                        if (child.GroupId == layer)
                        {
                            newNodes.Add(child);
                        }
                        newOrder.Add(num5);
                    }
                    int column = topLeft.Column;
                    if (ApplyPermutation(parent, newOrder))
                    {
                        group.Members = newNodes;
                        IsModified = true;
                        ReplaceRootNode(parent, false);
                        RebuildGrid(false, false);
                        TextLayout layout = group.Header.LayoutSource;
                        int top = layout.GetTop(firstRow);
                        int bottom = layout.GetTop(firstRow + total - 1) + layout.LineHeights[firstRow + total - 1];
                        ShowCell(group, group.Header.Row + top + 2, column, bottom - top - 1,
                            topLeft.ColumnSpan, false);
                        ScrollToCell(selection.StartRow, selection.StartColumn, selection.EndRow - selection.StartRow, selection.EndColumn - selection.StartColumn);
                        RefreshCell();
                        RefreshSelection();
                        EndEdit();
                    }
                    applying = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Runs HighlightDuplicates with drawing suspended, then closes the editor and restores the
        /// cursor whether or not rows moved.
        /// </summary>
        internal void OnHighlightClick(object sender, EventArgs e)
        {
            System.Windows.Forms.Cursor previousCursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
            SaveEditPosition();
            UiHelper.SuspendDrawing(Grid);
            HighlightDuplicates();            
            CloseEditor(false);
            UiHelper.ResumeDrawing(Grid);
            UiHelper.SetCursor(previousCursor);
        }
        /// <summary>
        /// Runs HighlightDuplicatesInRange in the same way as OnHighlightClick.
        /// </summary>
        internal void OnHighlightRangeClick(object sender, EventArgs e)
        {
            System.Windows.Forms.Cursor previousCursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
            SaveEditPosition();
            UiHelper.SuspendDrawing(Grid);
            HighlightDuplicatesInRange();
            CloseEditor(false);
            UiHelper.ResumeDrawing(Grid);
            UiHelper.SetCursor(previousCursor);

        }
        /// <summary>
        /// Numbers the selected table column under a wait cursor and returns the number of cells
        /// that were written.
        /// </summary>
        internal int NumberCells(double start, double step, bool asInteger)
        {
            System.Windows.Forms.Cursor previousCursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
            SaveEditPosition();
            int result = NumberCellsCore(start, step, asInteger);
            CloseEditor(false);
            UiHelper.SetCursor(previousCursor);
            return result;
        }
        internal void NumberCells()
        {
            // Default numbering: whole numbers 1, 2, 3 and so on.
            NumberCells(1.0f, 1.0f, true);
        }
        /// <summary>
        /// Writes start, start + step, and so on into the selected column, one value per row of the
        /// table. Returns 0 unless exactly one column of a table is selected.
        /// </summary>
        private int NumberCellsCore(double start, double step, bool asInteger)
        {
            int result = 0;
            // The action is recorded with start and step only; asInteger is not part of it.
            Context.Dispatcher.RecordAction(this, EditCommand.AddPointLine, new object[] { start, step });
            // Only the fractional part is used here, for counting decimals. For a negative value,
            // the floor is moved up by one, so -1.5 gives -0.5 and the sign is then trimmed. The
            // subtraction is done in decimal, so 5.1 gives 0.1 and not the binary rest 0.0999...6.
            double startFraction = (double)((decimal)start - (System.Math.Floor((decimal)start) + (start < 0 ? 1 : 0)));
            double stepFraction = (double)((decimal)step - (System.Math.Floor((decimal)step) + (step < 0 ? 1 : 0)));
            string s1 = startFraction.ToString().TrimStart(new char[] { '-' });
            string s2 = stepFraction.ToString().TrimStart(new char[] { '-' });                       
            // k1 is the number of decimals: the longer fraction's text minus its leading "0.".
            // Example: start 1 and step 0.25 give "0" and "0.25", so k1 is 2 and values print as
            // 1.00, 1.25 and so on.
            int k1 = System.Math.Max(0, System.Math.Max(s1.Length, s2.Length) - 2);            
            if (selection.StartRow >= 0 && selection.EndRow >= 0)
            {
                XmlTreeNode topLeft = selection.GetNode(selection.StartRow, selection.StartColumn);
                // Requires a single range starting at a table's first child cell whose width
                // equals that cell's column span, that is one column of one table.
                if (topLeft != null && topLeft.IsFirstChildOfGroup && System.Math.Abs(selection.StartColumn - selection.EndColumn) == topLeft.ColumnSpan && selection.IsSingleRange())
                {
                    NodeGroup hubinfo = topLeft.Group;
                    int layer = hubinfo.Header.GroupId;
                    int first = 0;
                    int last = hubinfo.Count - 1;
                    // dims is the column's source index, used to find each row's cell.
                    int dims = topLeft.SourceIndex;
                    int target1key1 = hubinfo.Members[first].IndexInParent;
                    int target1key2 = hubinfo.Members[last].IndexInParent;
                    XmlTreeNode pos = hubinfo.Header.Parent;
                    NavigateImmediate(false, true);
                    // The modified flag is set before the loop, even when no cell ends up being
                    // written.
                    IsModified = true;
                    // Whole-number mode moves start and step 0.1 away from zero before truncating,
                    // so 2.95 becomes 3 while 2.5 becomes 2, and -1.95 becomes -2.
                    long k2dbl = (long)(start >= 0 ? start + 0.1 : start - 0.1);
                    long i2dbl = (long)(step >= 0 ? step + 0.1 : step - 0.1);
                    double latlng = start;
                    XmlTreeNode child, dlevel;
                    // Children between the first and last member's positions are walked; ones from
                    // other groups are skipped without taking a number.
                    for (int j = target1key1; j <= target1key2; j++)
                    {
                        child = pos.Children[j];
                        if (child.GroupId == layer)
                        {
                            dlevel = child.FindChildByValue(dims);
                            // Rows with no such cell, or an empty one, are skipped without taking
                            // a number, so the next row gets it.
                            if (dlevel != null && dlevel.ChildCount > 0)
                            {
                                XmlTreeNode layer0 = dlevel.Children[0];
                                if (asInteger)
                                {
                                    layer0.Name = k2dbl.ToString();
                                    k2dbl += i2dbl;
                                }
                                else
                                {                                    
                                    // Decimal mode keeps adding step to a double and rounds each
                                    // value to k1 decimals in the current culture, so repeated
                                    // adds do not show up as long fractions.
                                    layer0.Name = latlng.ToString("F" + k1.ToString());
                                    latlng += step;
                                }
                                layer0.IsModified = true;
                                // Each written text node is marked and validated right away.
                                ValidateNodes(layer0);
                                ++result;
                            }
                        }
                    }
                    RefreshCell();                    
                    EndEdit();
                }
            }
            return result;
        }
        /// <summary>
        /// Copies the selected cells from one side of the compare to the other, in either
        /// direction, and only while comparing is enabled.
        /// </summary>
        public void SwapSheets(bool fromSecondary, bool copyValues, bool copyLayout)
        {
            if (!CompareStyle.CompareEnabled)
            {
                return;
            }
            // The chosen side and its partner come from CellWriter, not from this instance.
            XmlGridEditor source = fromSecondary ? CellWriter.SecondaryEnd : CellWriter.PrimaryEnd;
            XmlGridEditor target = fromSecondary ? CellWriter.PrimaryEnd : CellWriter.SecondaryEnd;
            target.SaveEditPosition();
            // CellWriter is suspended only for the copy itself.
            CellWriter.Suspended = true;
            CopyBetween(source, target, copyValues, copyLayout);
            CellWriter.Suspended = false;
            target.CloseEditor(true);            
            UpdateButtonStates();
        }        
        /// <summary>
        /// Carries the selected cells of source over to target, its compare partner. With
        /// copyValues a selected value whose counterpart holds another text gives it its own. With
        /// copyLayout a selected element or attribute that has no counterpart is copied into the
        /// counterpart of its parent: an attribute onto that element, an element after the
        /// counterpart of its nearest matched previous sibling (or after that sibling's copy, made
        /// just before), or first when there is none. The two documents are then compared again.
        /// </summary>
        private void CopyBetween(XmlGridEditor source, XmlGridEditor target, bool copyValues, bool copyLayout)
        {
            GridModel model = source.selection;
            // Nothing happens without a selection in the source.
            if (model == null || model.StartRow < 0 || model.StartColumn < 0)
            {
                return;
            }
            List<XmlTreeNode> cells = new List<XmlTreeNode>();
            // Collects the selected nodes in grid order, each at most once; that order decides
            // where new elements are placed.
            for (int row = model.StartRow; row <= model.EndRow; row++)
            {
                for (int column = model.StartColumn; column <= model.EndColumn; column++)
                {
                    XmlTreeNode cell = model.IsCellSelected(row, column) ? model.GetNode(row, column) : null;
                    // A table line starts in a cell of the table's header node: the line stands for its member.
                    if (cell != null && cell.IsInGroup && cell.Row != row && cell.Column == column && cell.LayoutSource != null)
                    {
                        cell = cell.LayoutSource.GetRowNode(row);
                    }
                    else if (cell != null && (cell.Row != row || cell.Column != column))
                    {
                        cell = null;
                    }
                    // A table cell's node is the text of the element it shows, and that element has
                    // no row: a one-sided cell stands for the element, and a cell of a one-sided
                    // table row for the row.
                    while (cell != null && cell.Parent != null && cell.Parent.Row < 0 && source.Analyzer.IsRead<XmlTreeNode>(cell.Parent))
                    {
                        cell = cell.Parent;
                    }
                    // A folded table's head stands for every row of the table.
                    if (cell != null && cell.IsInGroup && cell.IsCollapsed)
                    {
                        // Only members not yet collected are added, so overlapping selections do
                        // not copy a row twice.
                        cells.AddRange(cell.Group.Members.FindAll(member => !cells.Contains(member)));
                        cell = null;
                    }
                    if (cell != null && !cells.Contains(cell))
                    {
                        cells.Add(cell);
                    }
                }
            }
            if (cells.Count == 0)
            {
                return;
            }
            // Every node in cells is now distinct; the target is prepared before any of its nodes
            // change.
            target.NavigateImmediate(false, true);
            bool changed = false;
            bool structureChanged = false;
            Dictionary<XmlTreeNode, XmlNode> copies = new Dictionary<XmlTreeNode, XmlNode>();
            XmlDocument targetDocument = target.Document;
            foreach (XmlTreeNode cell in cells)
            {
                // A read node (bit 2) has no counterpart: its link only marks where it would stand.
                XmlTreeNode link = source.Analyzer.IsRead<XmlTreeNode>(cell) ? null : source.Analyzer.GetLink<XmlTreeNode>(cell);
                // A node with a counterpart is never copied as structure; at most its text is
                // carried over.
                if (link != null)
                {
                    // Text goes over only when both sides are text, differ and the target accepts
                    // the new name.
                    if (copyValues && cell.IsTextNode && link.IsTextNode && link.Name != cell.Name && target.CanRenameNode(link, cell.Name))
                    {
                        changed |= target.RenameNode(link, cell.Name);
                    }
                    continue;
                }
                // Without copyLayout, a node that has no counterpart is left out; text nodes,
                // nodes without an XmlNode and nodes without a parent are always left out.
                if (!copyLayout || cell.IsTextNode || cell.XmlNode == null || cell.Parent == null)
                {
                    continue;
                }
                XmlTreeNode parentLink = source.Analyzer.IsRead<XmlTreeNode>(cell.Parent) ? null : source.Analyzer.GetLink<XmlTreeNode>(cell.Parent);
                // A new node needs its parent's counterpart, and that counterpart must be an
                // element to hold it.
                if (parentLink == null || !(parentLink.XmlNode is XmlElement))
                {
                    continue;
                }
                XmlElement targetParent = (XmlElement)parentLink.XmlNode;
                if (cell.IsAttribute)
                {
                    // The attribute is read from the node's XmlNode by name, and copied only when
                    // the target element lacks one of that name, so existing attributes are never
                    // overwritten.
                    XmlAttribute attribute = cell.XmlNode.Attributes != null ? cell.XmlNode.Attributes[cell.Name] : null;
                    if (attribute != null && targetParent.Attributes[cell.Name] == null)
                    {
                        targetParent.Attributes.Append((XmlAttribute)targetDocument.ImportNode(attribute, true));
                        structureChanged = true;
                    }
                    continue;
                }
                // A deep copy in the target's document, so the element's children and attributes
                // come along.
                XmlNode copy = targetDocument.ImportNode(cell.XmlNode, true);
                XmlNode reference = null;
                // Walks back over earlier siblings until one gives a place: its counterpart under
                // the target parent, or its copy from this run. Attributes and read nodes are not
                // used as a place.
                for (XmlTreeNode previous = cell.PreviousSibling; previous != null && reference == null; previous = previous.PreviousSibling)
                {
                    XmlTreeNode previousLink = previous.IsAttribute || source.Analyzer.IsRead<XmlTreeNode>(previous) ? null : source.Analyzer.GetLink<XmlTreeNode>(previous);
                    if (previousLink != null && previousLink.XmlNode != null && previousLink.XmlNode.ParentNode == targetParent)
                    {
                        reference = previousLink.XmlNode;
                    }
                    // A sibling copied before has no counterpart to follow: its copy stands for it.
                    else if (copies.ContainsKey(previous))
                    {
                        reference = copies[previous];
                    }
                }
                if (reference != null)
                {
                    // Placed after the found sibling; with none found it goes first in the parent,
                    // as in the summary.
                    targetParent.InsertAfter(copy, reference);
                }
                else
                {
                    targetParent.PrependChild(copy);
                }
                // Stored so a later sibling copied in this run can be placed after this copy.
                copies[cell] = copy;
                structureChanged = true;
            }
            if (structureChanged)
            {
                // The document is updated only when nodes were added.
                target.UpdateDocument();
            }
            if (changed || structureChanged)
            {
                target.IsModified = true;
                // Rename or insertion both mark the target modified, rebuild it from its root and
                // reset its view.
                target.ReplaceRootNode(target.rootNode, false);
                target.RebuildGrid(false, true);
                target.EndEdit();
                target.ResetView();
            }
        }

        /// <summary>
        /// Runs the compare again through ShowCompare, passing refresh and false for its second
        /// flag, and returns its result.
        /// </summary>
        public bool ApplyChanges(bool refresh)
        {
            return ShowCompare(refresh, false);
        }
        
    }
}
