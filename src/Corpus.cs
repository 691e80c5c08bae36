using System.Collections.Generic;

namespace XmlEditor
{
    /// <summary>
    /// Snapshot of the rows and fields under one parent, as OverlapRanker compares them. The rows
    /// are the children of Root listed in NodeIndices (positions into Root.Children, shared with
    /// the caller) that belong to the same group run as RowTemplate; the fields are the group's
    /// columns, or the given child names. For each field the cell texts, their hashes, and the
    /// sets of distinct values are kept.
    /// </summary>
    public class Corpus
    {
        /// <summary>The editor whose tree the rows come from.</summary>
        public XmlGridEditor Document;
        public XmlTreeNode Root;
        /// <summary>The first row; rows are the children with its GroupId and name (IsRow).</summary>
        public XmlTreeNode RowTemplate;
        public int FieldCount;
        /// <summary>Positions into Root.Children still taking part; -1 marks one taken out.</summary>
        public int[] NodeIndices;
        /// <summary>
        /// The positions of NodeIndices in use. The count lives in the caller's Threshold, which
        /// the corpora over one index array share, so a compaction seen by one is seen by all.
        /// </summary>
        public int NodeCount
        {
            get { return limit.Value; }
            set { limit.Value = value; }
        }
        private Threshold limit;
        /// <summary>The position in NodeIndices the rows start at: the template's own.</summary>
        public int StartIndex;
        /// <summary>The row children's positions in Root.Children, ascending.</summary>
        public int[] RowIndices;
        public int RowCount;
        /// <summary>Per field, per row: the cell text and its hash.</summary>
        public string[][] CellTexts;
        public ulong[][] CellHashes;
        /// <summary>Per field: the distinct texts and hashes over all rows.</summary>
        public HashSet<string>[] FieldTexts;
        public HashSet<ulong>[] FieldHashes;
        /// <summary>
        /// Per field, the distinct values of the rows still taking part once some were taken
        /// out (ReindexFrom); null while every row takes part.
        /// </summary>
        public HashSet<string>[] FilteredFieldTexts;
        public HashSet<ulong>[] FilteredFieldHashes;
        public int FilteredRowCount;
        private List<string> fieldNames;

        public Corpus(XmlGridEditor editor, XmlTreeNode parent, XmlTreeNode node, int size)
        {
            Document = editor;
            Root = parent;
            RowTemplate = node;
            FieldCount = size;
            NodeIndices = new int[0];
            limit = new Threshold(0);
            StartIndex = 0;
            fieldNames = null;
            Build(false);
        }

        /// <summary>
        /// Collects the rows of a group: the fields are the group's columns. Returns the number
        /// of rows found.
        /// </summary>
        internal int Collect(int[] indices, Threshold count)
        {
            fieldNames = null;
            return Collect(indices, count, false);
        }

        /// <summary>
        /// Collects the rows of ungrouped siblings: the fields are the child names given.
        /// </summary>
        internal int Collect(int[] indices, IEnumerable<string> names, Threshold count)
        {
            fieldNames = new List<string>(names);
            FieldCount = fieldNames.Count;
            return Collect(indices, count, false);
        }

        private int Collect(int[] indices, Threshold count, bool filtered)
        {
            NodeIndices = indices;
            limit = count;
            StartIndex = 0;
            for (int position = 0; position < NodeCount; position++)
            {
                if (indices[position] == RowTemplate.IndexInParent)
                {
                    StartIndex = position;
                    break;
                }
            }
            Build(filtered);
            return RowCount;
        }

        /// <summary>
        /// The rows still taking part.
        /// </summary>
        public int RemainingCount
        {
            get
            {
                int remaining = 0;
                for (int position = StartIndex; position < NodeCount && position < NodeIndices.Length; position++)
                {
                    if (NodeIndices[position] >= 0)
                    {
                        remaining++;
                    }
                }
                return remaining;
            }
        }

        /// <summary>
        /// NodeIndices was compacted from position first on: the start and the value sets are
        /// taken again, the sets of the remaining rows as the filtered ones.
        /// </summary>
        public void ReindexFrom(int first)
        {
            if (StartIndex > first)
            {
                StartIndex = first;
            }
            int start = StartIndex;
            Collect(NodeIndices, limit, true);
            if (start < StartIndex)
            {
                StartIndex = start;
            }
        }

        /// <summary>
        /// Pairs the rows left on both sides in order and diffs each pair; the paired rows are
        /// taken out of both corpora and their index lists. True when any pair was made.
        /// </summary>
        public bool MergeRemaining(Corpus other, bool last)
        {
            bool changed = false;
            int position = StartIndex;
            int otherPosition = other.StartIndex;
            while (true)
            {
                while (position < NodeCount && (NodeIndices[position] < 0 || !IsRow(Root.Children[NodeIndices[position]])))
                {
                    position++;
                }
                while (otherPosition < other.NodeCount && (other.NodeIndices[otherPosition] < 0 || !other.IsRow(other.Root.Children[other.NodeIndices[otherPosition]])))
                {
                    otherPosition++;
                }
                if (position >= NodeCount || otherPosition >= other.NodeCount)
                {
                    break;
                }
                Document.DiffNodes(Root.Children[NodeIndices[position]], other.Document, other.Root.Children[other.NodeIndices[otherPosition]]);
                NodeIndices[position] = -1;
                other.NodeIndices[otherPosition] = -1;
                changed = true;
            }
            if (changed)
            {
                Compact();
                other.Compact();
            }
            return changed;
        }

        /// <summary>
        /// Takes the positions set to -1 out of NodeIndices, the others keeping their order, and
        /// lowers NodeCount to them, as ResolveMatches does; the start and value sets are taken
        /// again.
        /// </summary>
        private void Compact()
        {
            int kept = 0;
            int first = -1;
            for (int position = 0; position < NodeCount; position++)
            {
                if (NodeIndices[position] >= 0)
                {
                    NodeIndices[kept++] = NodeIndices[position];
                }
                else if (first < 0)
                {
                    first = position;
                }
            }
            NodeCount = kept;
            if (first >= 0)
            {
                ReindexFrom(first);
            }
        }

        internal bool IsRow(XmlTreeNode child)
        {
            return child.GroupId == RowTemplate.GroupId && child.Name == RowTemplate.Name;
        }

        private void Build(bool filtered)
        {
            List<int> rows = new List<int>();
            for (int position = StartIndex; position < NodeCount && position < NodeIndices.Length; position++)
            {
                int index = NodeIndices[position];
                if (index >= 0 && index < Root.ChildCount && IsRow(Root.Children[index]))
                {
                    rows.Add(index);
                }
            }
            rows.Sort();
            int[] rowIndices = rows.ToArray();
            string[][] texts = new string[FieldCount][];
            ulong[][] hashes = new ulong[FieldCount][];
            HashSet<string>[] textSets = new HashSet<string>[FieldCount];
            HashSet<ulong>[] hashSets = new HashSet<ulong>[FieldCount];
            for (int field = 0; field < FieldCount; field++)
            {
                texts[field] = new string[rowIndices.Length];
                hashes[field] = new ulong[rowIndices.Length];
                textSets[field] = new HashSet<string>();
                hashSets[field] = new HashSet<ulong>();
                for (int row = 0; row < rowIndices.Length; row++)
                {
                    string text = CellText(Root.Children[rowIndices[row]], field);
                    texts[field][row] = text;
                    hashes[field][row] = UiHelper.HashText(ref text);
                    textSets[field].Add(texts[field][row]);
                    hashSets[field].Add(hashes[field][row]);
                }
            }
            if (filtered)
            {
                FilteredFieldTexts = textSets;
                FilteredFieldHashes = hashSets;
                FilteredRowCount = rowIndices.Length;
                return;
            }
            RowIndices = rowIndices;
            RowCount = rowIndices.Length;
            CellTexts = texts;
            CellHashes = hashes;
            FieldTexts = textSets;
            FieldHashes = hashSets;
            FilteredFieldTexts = null;
            FilteredFieldHashes = null;
            FilteredRowCount = RowCount;
        }

        /// <summary>
        /// The text of a row's cell in a field: the column's child for a group, else the first
        /// child with the field's name; "" when the row has none.
        /// </summary>
        private string CellText(XmlTreeNode row, int field)
        {
            XmlTreeNode cell;
            if (fieldNames == null)
            {
                cell = row.FindChildByValue(field);
            }
            else
            {
                string name = fieldNames[field];
                bool isAttribute = name.StartsWith("@");
                cell = row.FindChildByNameAndFlag(isAttribute ? name.Substring(1) : name, isAttribute);
            }
            if (cell == null)
            {
                return "";
            }
            return cell.Label();
        }
    }
}
