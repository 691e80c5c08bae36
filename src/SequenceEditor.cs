/*
 * Keeps an editable sequence of lines for a grid editor, with one annotation per line and a
 * position-to-index order over them. The constructor snapshots three anchor nodes from the
 * editor's model so AnchorsChanged can later report whether the model has moved on. ReplaceLines
 * splices a new run of lines in for one node, and ReplaceBlocks splices several keyed blocks in a
 * single forward pass. Both keep old annotations for surviving lines, give each inserted line a
 * fresh one, and then rebuild the order as identity.
 */
using System.Collections.Generic;

namespace XmlEditor
{
    public class SequenceEditor
    {
        public XmlGridEditor Context;
        public string Title;
        public bool IsSuppressed;
        /// <summary>
        /// Lines and Annotations are parallel: index i of one belongs to index i of the other, so
        /// every splice below edits both with the same ranges.
        /// </summary>
        internal List<Line> Lines;
        internal List<Annotation> Annotations;
        /// <summary>
        /// Maps a display position to an index into Lines and Annotations; ShownCount is how many
        /// positions are in use.
        /// </summary>
        internal List<int> Order;
        internal int ShownCount;
        /// <summary>
        /// These three references are assigned only in the constructor, so they stay as they were
        /// when this editor was created.
        /// </summary>
        private XmlTreeNode rootNode;
        private XmlTreeNode currentNode;
        private XmlTreeNode selectedNode;
        public SequenceEditor(XmlGridEditor context, List<Line> lines)
        {
            Context = context;
            Title = context.DocumentText;
            IsSuppressed = false;
            GridModel info = Context.Info;
            rootNode = info.RootNode;
            currentNode = info.CurrentNode;
            selectedNode = info.RangeStart;
            Lines = lines;
            Annotations = new List<Annotation>();
            // One empty annotation per line keeps the two lists the same length before BuildOrder
            // runs.
            for (int i = 0; i < Lines.Count; i++)
            {
                Annotations.Add(new Annotation());
            }
            BuildOrder();
        }

        ~SequenceEditor()
        {
            Lines = null;
            Annotations = null;
            Order = null;
            rootNode = null;
            selectedNode = null;
            currentNode = null;
            Context = null;
        }

        public int LineCount { get {  return Lines.Count; } }
        public int VisibleCount { get { return ShownCount; } }
        public int EffectiveCount
        {
            get
            {
                // Suppression hides everything from callers of this count but leaves ShownCount
                // untouched.
                if (IsSuppressed) return 0; return ShownCount;
            }
        }

        public bool AnchorsChanged
        {
            get
            {
                GridModel info = Context.Info;
                // Comparison is by reference, so a model that points at a different but equal node
                // still counts as changed.
                return (rootNode != info.RootNode) 
                    || (currentNode != info.CurrentNode) || (selectedNode != info.RangeStart);
            }
        }

        public Line GetLine(int position)
        {
            // Position goes through Order first; a position outside Order throws instead of
            // falling back to a raw index.
            int index = Order[position];
            return Lines[index];
        }

        public Annotation GetAnnotation(int position)
        {
            int index = Order[position];
            return Annotations[index];
        }

        internal void ResetOrder()
        {
            // Overwrites existing entries in place, so Order must already hold at least
            // Annotations.Count items, as it does after BuildOrder.
            for (int i = 0; i < Annotations.Count; i++)
            {
                Order[i] = i;
            }
            ShownCount = Annotations.Count;
        }

        private void BuildOrder()
        {
            // A fresh identity list, for example 0,1,2 for three lines, so position and index
            // coincide after every rebuild.
            Order = new List<int>();
            for (int i = 0; i < Lines.Count; i++)
            {
                Order.Add(i);
            }
            ShownCount = Lines.Count;
        }

        public void ReplaceLines(XmlTreeNode node, List<Line> newLines)
        {
            List<Line> mergedLines = new List<Line>();
            List<Annotation> mergedAnnotations = new List<Annotation>();
            // start and end mark the old span to drop; before and after are fallback anchors used
            // only when no span is found.
            int start = -1, end = -1; int before = -1, after = -1;
            int newCount = newLines.Count;
            int count = Lines.Count; bool wholeRange = false;
            if (count > 0)
            {
                Line firstLine = Lines[0];
                XmlTreeNode firstNode = firstLine.Node;
                Line lastLine = Lines[(count - 1)];
                XmlTreeNode lastNode = lastLine.Node;
                // When both the first and last lines compare as 0 against the node, the whole list
                // is replaced without scanning.
                if ((firstNode != null) && (lastNode != null))
                {
                    int firstCompare = firstNode.CompareOrder(node);
                    if (firstCompare == 0)
                    {
                        int lastCompare = lastNode.CompareOrder(node);
                        if (lastCompare == 0)
                        {
                            wholeRange = true;
                        }
                    }
                }
            }
            if (wholeRange)
            {
                start = 0; end = (count - 1);
            }
            else
            {
                // The scan stops at the first line that is the node or lies under it; lines with
                // no node are skipped.
                for (int index = 0; index < count; index++)
                {
                    Line line = Lines[index];
                    XmlTreeNode lineNode = line.Node;
                    if (lineNode == node)
                    {
                        start = index; end = index;
                        // The span grows over the following lines while each has a node that
                        // compares as 0; a null node ends it.
                        while (end + 1 < count)
                        {
                            int next = end + 1;
                            Line nextLine = Lines[next];
                            XmlTreeNode nextNode = nextLine.Node;
                            if (nextNode == null) break;
                            int compare = nextNode.CompareOrder(node);
                            if (compare != 0) break; end++;
                        }
                        break;
                    }
                    else if (lineNode == null) continue;
                    else if (lineNode.IsDescendantOf(node, false))
                    {
                        start = index; end = index;
                        // Here the span grows over consecutive descendants of the node instead.
                        while (end + 1 < count)
                        {
                            int next = end + 1;
                            Line nextLine = Lines[next];
                            XmlTreeNode nextNode = nextLine.Node;
                            bool isDescendant = (nextNode != null) && nextNode.IsDescendantOf(node, false);
                            if (isDescendant == false) break; end++;
                        }
                        break;
                    }
                    else
                    {
                        // For lines with a positive comparison, before and after both move to the
                        // latest one; for lines that compare as 0, before keeps the first and
                        // after takes the latest.
                        int compare = lineNode.CompareOrder(node);
                        if (compare > 0)
                        {
                            before = index; after = index;
                        }
                        else if (compare == 0)
                        {
                            if (before < 0) before = index;
                            after = index;
                        }
                    }
                }
            }
            if (start >= 0)
            {
                // A span covering every line adopts the newLines list object itself rather than
                // copying it.
                if ((start == 0) && ((end + 1) == count))
                {
                    Lines = newLines;
                    for (int k = 0; k < newCount; k++)
                    {
                        mergedAnnotations.Add(new Annotation());
                    }
                    Annotations = mergedAnnotations;
                    BuildOrder(); return;
                }
                else
                {
                    // Otherwise the result is prefix [0, start), the new lines, then everything
                    // after end; for example count 8, span 2..4 keeps 0..1 and 5..7.
                    if (start > 0)
                    {
                        mergedLines.AddRange(Lines.GetRange(0, start));
                        mergedAnnotations.AddRange(Annotations.GetRange(0, start));
                    }
                    if (newCount > 0)
                    {
                        mergedLines.AddRange(newLines);
                        for (int k = 0; k < newCount; k++)
                        {
                            mergedAnnotations.Add(new Annotation());
                        }
                    }
                    if ((end + 1) < count)
                    {
                        mergedLines.AddRange(Lines.GetRange(end + 1, count - end - 1));
                        mergedAnnotations.AddRange(Annotations.GetRange(end + 1, count - end - 1));
                    }
                    Lines = mergedLines;
                    Annotations = mergedAnnotations;
                    BuildOrder();
                }
            }
            else
            {
                // With no anchor, before goes from -1 to 0, so there is no prefix and the new
                // lines go in front of the whole list. With before = after = 3, indices 0..3 are
                // kept and insertion happens at 4. With before = 2 and after = 5, indices 0..2 are
                // kept and 3..5 are dropped.
                before++;
                if (before > 0)
                {
                    mergedLines.AddRange(Lines.GetRange(0, before));
                    mergedAnnotations.AddRange(Annotations.GetRange(0, before));
                }
                if (newCount > 0)
                {
                    mergedLines.AddRange(newLines);
                    for (int k = 0; k < newCount; k++)
                    {
                        mergedAnnotations.Add(new Annotation());
                    }
                }
                if ((after + 1) < count)
                {
                    mergedLines.AddRange(Lines.GetRange(after + 1, count - after - 1));
                    mergedAnnotations.AddRange(Annotations.GetRange(after + 1, count - after - 1));
                }
                Lines = mergedLines;
                Annotations = mergedAnnotations;
                BuildOrder();
            }
        }

        /// <summary>
        /// Blocks must come in line order: each search starts where the previous block ended, so a
        /// key that only occurs earlier is not found.
        /// </summary>
        public void ReplaceBlocks(List<MergeBlock> blocks)
        {
            List<Line> mergedLines = new List<Line>();
            List<Annotation> mergedAnnotations = new List<Annotation>();
            int blockCount = blocks.Count;
            int count = Lines.Count;
            int position = 0;
            for (int b = 0; b < blockCount; b++)
            {
                XmlTreeNode key = blocks[b].Key;
                int found = -1;
                // Only the first line whose node is the key itself, by reference, matches; a
                // descendant does not.
                for (int index = position; index < count; index++)
                {
                    Line line = Lines[index];
                    XmlTreeNode lineNode = line.Node;
                    if (lineNode == key)
                    {
                        found = index;
                        break;
                    }
                }
                // A block whose key is not found adds nothing and leaves position unchanged.
                if (found >= 0)
                {
                    if (found > position)
                    {
                        // Both branches copy the same lines and annotations between position and
                        // the match.
                        if ((found - position) >= 5)
                        {
                            mergedLines.AddRange(Lines.GetRange(position, found - position));
                            mergedAnnotations.AddRange(Annotations.GetRange(position, found - position));
                        }
                        else
                        {
                            for (int k = position; k < found; k++)
                            {
                                mergedLines.Add(Lines[k]);
                                mergedAnnotations.Add(Annotations[k]);
                            }
                        }
                    }
                    List<Line> blockLines = blocks[b].Lines;
                    if (blockLines.Count > 0)
                    {
                        mergedLines.AddRange(blockLines);
                        for (int k = 0; k < blockLines.Count; k++)
                        {
                            mergedAnnotations.Add(new Annotation());
                        }
                    }
                    if (key.IsTextNode)
                    {
                        while ((found + 1) < count)
                        {
                            Line nextLine = Lines[(found + 1)];
                            XmlTreeNode nextNode = nextLine.Node;
                            if (nextNode == key) { found++; continue; }
                            break;
                        }
                    }
                    else
                    {
                        // For any other node, the following lines whose nodes descend from the key
                        // are dropped along with the matched line.
                        while ((found + 1) < count)
                        {
                            Line nextLine = Lines[(found + 1)];
                            XmlTreeNode nextNode = nextLine.Node;
                            bool isDescendant = nextNode.IsDescendantOf(key, false);
                            if (isDescendant == true) { found++; continue; }
                            break;
                        }
                    }
                    // With a match at 2 and descendants at 3 and 4, position becomes 5 for the
                    // next block.
                    position = found + 1;
                }
            }
            // Lines after the last matched block are carried over unchanged along with their
            // annotations.
            if (position < count)
            {
                if ((count - position) >= 5)
                {
                    mergedLines.AddRange(Lines.GetRange(position, count - position));
                    mergedAnnotations.AddRange(Annotations.GetRange(position, count - position));
                }
                else
                {
                    for (int k = position; k < count; k++)
                    {
                        mergedLines.Add(Lines[k]);
                        mergedAnnotations.Add(Annotations[k]);
                    }
                }
            }
            Lines = mergedLines;
            Annotations = mergedAnnotations;
            BuildOrder();
        }
    }
}
