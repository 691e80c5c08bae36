using System.Collections.Generic;

namespace XmlEditor
{
    /// <summary>
    /// A group (table) of sibling nodes shown together in the grid. Each member is a row; the
    /// column keys are nodes with no parent whose SourceIndex is their column, and the members'
    /// children point at them through SourceNode. Attribute columns come first.
    /// </summary>
    public class NodeGroup : ColumnKey
    {
        /// <summary>The rows of the table, in order; a member's GroupIndex is its slot here.</summary>
        public List<XmlTreeNode> Members;
        /// <summary>The column keys, one node per column.</summary>
        public List<XmlTreeNode> Keys;
        /// <summary>
        /// The column names in column order, an attribute column written with a leading "&gt;".
        /// Filled by CopyFrom or Parse before the keys are made, then kept in step by AddKey.
        /// </summary>
        public List<string> Names;
        /// <summary>The number of rows a merge of rows updated or added in the table.</summary>
        public int ReplaceCount;
        private List<bool> hasValue;

        public NodeGroup()
        {
            Members = new List<XmlTreeNode>();
            Keys = new List<XmlTreeNode>();
            Names = new List<string>();
            hasValue = new List<bool>();
        }

        /// <summary>
        /// The first member, which stands in the grid as the table's header cell; null while the
        /// group has no members.
        /// </summary>
        public XmlTreeNode Header
        {
            get
            {
                if (Members.Count > 0)
                {
                    return Members[0];
                }
                return null;
            }
        }

        public XmlTreeNode LastRowNode
        {
            get
            {
                if (Members.Count > 0)
                {
                    return Members[Members.Count - 1];
                }
                return null;
            }
        }

        /// <summary>The number of members (rows).</summary>
        public int Count
        {
            get { return Members.Count; }
        }

        /// <summary>The number of column keys.</summary>
        public int ColumnCount
        {
            get { return Keys.Count; }
        }

        /// <summary>
        /// Adds a column key and returns its column. A name already set at that column by
        /// CopyFrom or Parse is replaced by the same name, so Names stays parallel to the keys.
        /// </summary>
        public int AddKey(XmlTreeNode key, string name, bool isAttribute)
        {
            int index = Keys.Count;
            Keys.Add(key);
            hasValue.Add(false);
            string entry = isAttribute ? ">" + name : name;
            if (index < Names.Count)
            {
                Names[index] = entry;
            }
            else
            {
                Names.Add(entry);
            }
            return index;
        }

        /// <summary>
        /// The column whose key has this name and attribute flag, or -1.
        /// </summary>
        public int IndexOf(string name, bool isAttribute)
        {
            for (int i = 0; i < Keys.Count; i++)
            {
                XmlTreeNode key = Keys[i];
                if (key.Name == name && key.IsAttribute == isAttribute)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The key node of a column, or null for a column out of range (such as -1 from IndexOf).
        /// </summary>
        public XmlTreeNode GetColumnNode(int column)
        {
            if (column >= 0 && column < Keys.Count)
            {
                return Keys[column];
            }
            return null;
        }

        public string GetColumnName(int column)
        {
            return Keys[column].Name;
        }

        /// <summary>
        /// The cell of a row in a column: the member's child that belongs to that column, or null.
        /// </summary>
        public XmlTreeNode GetCell(int row, int column)
        {
            if (row >= 0 && row < Members.Count)
            {
                return Members[row].FindChildByValue(column);
            }
            return null;
        }

        /// <summary>
        /// The number of attribute columns, which come before the others.
        /// </summary>
        public int GetAttributeCount()
        {
            int count = 0;
            foreach (XmlTreeNode key in Keys)
            {
                if (key.IsAttribute)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Whether a column's key already took its sample value from a member.
        /// </summary>
        public bool HasValue(int column)
        {
            return hasValue[column];
        }

        public void SetHasValue(int column, bool value)
        {
            hasValue[column] = value;
        }

        public void RenameColumn(int column, string name, bool isAttribute)
        {
            Keys[column].Name = name;
            string entry = isAttribute ? ">" + name : name;
            if (column < Names.Count)
            {
                Names[column] = entry;
            }
        }

        /// <summary>
        /// Removes a column; the later columns move down by one.
        /// </summary>
        public void RemoveAt(int column)
        {
            Keys.RemoveAt(column);
            hasValue.RemoveAt(column);
            if (column < Names.Count)
            {
                Names.RemoveAt(column);
            }
            Renumber();
        }

        /// <summary>
        /// Puts the columns listed in order (old columns, in their new order) first; columns
        /// not listed follow in their old order. Cells follow their key's new column.
        /// </summary>
        public void Reorder(List<int> order)
        {
            int count = Keys.Count;
            List<int> sequence = new List<int>();
            bool[] taken = new bool[count];
            foreach (int column in order)
            {
                if (column >= 0 && column < count && !taken[column])
                {
                    taken[column] = true;
                    sequence.Add(column);
                }
            }
            for (int column = 0; column < count; column++)
            {
                if (!taken[column])
                {
                    sequence.Add(column);
                }
            }
            Apply(sequence);
        }

        /// <summary>
        /// Moves one column so that it ends up at column target.
        /// </summary>
        public void Reorder(int column, int target)
        {
            Reorder(column, column, target);
        }

        /// <summary>
        /// Moves the columns first..last: up, so the block starts at target, or down, so the
        /// block ends at target.
        /// </summary>
        public void Reorder(int first, int last, int target)
        {
            int count = Keys.Count;
            List<int> sequence = new List<int>();
            for (int column = 0; column < count; column++)
            {
                if (column < first || column > last)
                {
                    sequence.Add(column);
                }
            }
            int insertAt = (target < first) ? target : target - (last - first);
            if (insertAt < 0)
            {
                insertAt = 0;
            }
            if (insertAt > sequence.Count)
            {
                insertAt = sequence.Count;
            }
            for (int column = last; column >= first; column--)
            {
                sequence.Insert(insertAt, column);
            }
            Apply(sequence);
        }

        private void Apply(List<int> sequence)
        {
            List<XmlTreeNode> keys = new List<XmlTreeNode>();
            List<bool> values = new List<bool>();
            List<string> names = new List<string>();
            foreach (int column in sequence)
            {
                keys.Add(Keys[column]);
                values.Add(hasValue[column]);
                if (column < Names.Count)
                {
                    names.Add(Names[column]);
                }
            }
            // Seed names past the last key keep their place at the end.
            for (int i = Keys.Count; i < Names.Count; i++)
            {
                names.Add(Names[i]);
            }
            Keys = keys;
            hasValue = values;
            Names = names;
            Renumber();
        }

        private void Renumber()
        {
            for (int i = 0; i < Keys.Count; i++)
            {
                Keys[i].OwnSourceIndex = i;
            }
        }

        /// <summary>
        /// Takes the column names of another group, so a rebuilt table keeps its column order.
        /// </summary>
        public void CopyFrom(NodeGroup source)
        {
            Names = new List<string>(source.Names);
        }

        public void CopyFrom(List<string> names)
        {
            Names = new List<string>(names);
        }

        /// <summary>
        /// The column names as one string, "|" between them (no XML name holds "|"); Parse reads
        /// it back.
        /// </summary>
        public string Text
        {
            get { return string.Join("|", Names.ToArray()); }
        }

        public void Parse(string text)
        {
            Names = new List<string>();
            foreach (string name in text.Split('|'))
            {
                if (name.Length > 0)
                {
                    Names.Add(name);
                }
            }
        }

        /// <summary>
        /// Makes the names follow the keys as they stand, so CopyFrom and Text carry the current
        /// column order.
        /// </summary>
        public void Commit()
        {
            Names = new List<string>();
            foreach (XmlTreeNode key in Keys)
            {
                Names.Add(key.IsAttribute ? ">" + key.Name : key.Name);
            }
        }

        /// <summary>
        /// Forgets the kept column order; the next build takes the members' own order.
        /// </summary>
        public void Reset()
        {
            Names.Clear();
        }
    }
}
