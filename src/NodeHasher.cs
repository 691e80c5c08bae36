namespace XmlEditor
{
    /// <summary>
    /// Node hash/index and change tracker of an XmlGridEditor. It gives every node and group of
    /// the editor's tree its slot (ColumnKey.Index) in FlowState's lists: a rebuilt tree is
    /// numbered into the primary lists, nodes added later get secondary slots. It also counts
    /// the committed changes, which tells FlowState whether a full analysis is due.
    /// </summary>
    public class NodeHasher
    {
        private XmlGridEditor editor;
        private int primaryCount;
        private int secondaryCount;
        private bool isSized;
        private bool isPending;
        private bool isDirty;
        private int changeCount;
        private int lastFlagCount;

        public NodeHasher(XmlGridEditor editor)
        {
            this.editor = editor;
            Clear();
        }

        /// <summary>The primary slots in use, slot 0 (the placeholder) included.</summary>
        public int PrimaryCount
        {
            get { return primaryCount; }
        }

        /// <summary>The secondary slots in use, slot 0 included.</summary>
        public int SecondaryCount
        {
            get { return secondaryCount; }
            set { secondaryCount = value; }
        }

        /// <summary>Whether a tree has been numbered, so PrimaryCount is known.</summary>
        public bool IsSized
        {
            get { return isSized; }
        }

        /// <summary>Whether the numbering changed since FlowState last rebuilt its rows.</summary>
        public bool IsPending
        {
            get { return isPending; }
            set { isPending = value; }
        }

        /// <summary>Whether the tree was changed since the last analysis.</summary>
        public bool IsDirty
        {
            get { return isDirty; }
            set { isDirty = value; }
        }

        /// <summary>How many changes were committed since the tree was numbered.</summary>
        public int ChangeCount
        {
            get { return changeCount; }
        }

        /// <summary>The secondary flag count FlowState had after the last value cell was drawn.</summary>
        public int LastFlagCount
        {
            get { return lastFlagCount; }
            set { lastFlagCount = value; }
        }

        /// <summary>
        /// Forgets the numbering and the change count.
        /// </summary>
        public void Clear()
        {
            primaryCount = 1;
            secondaryCount = 1;
            isSized = false;
            isPending = false;
            isDirty = false;
            changeCount = 0;
            lastFlagCount = 0;
        }

        /// <summary>
        /// Numbers a tree: a root (a node with no parent) is numbered afresh into the primary
        /// slots; any other node's subtree gets new secondary slots, as Register gives them.
        /// </summary>
        public void Rebuild(XmlTreeNode node)
        {
            if (node == null)
            {
                return;
            }
            if (node.Parent != null)
            {
                Register(node);
                return;
            }
            primaryCount = 1;
            secondaryCount = 1;
            Number(node, false);
            isSized = true;
            isPending = true;
            changeCount = 0;
        }

        /// <summary>
        /// Gives a node added to the tree, and its subtree, new secondary slots.
        /// </summary>
        public void Register(XmlTreeNode node)
        {
            if (node == null)
            {
                return;
            }
            Number(node, true);
            // In a compare the analyzer's lists are indexed by these slots, so they grow with them.
            if (editor.Analyzer != null)
            {
                editor.RebuildRows(node, true);
            }
            isDirty = true;
            isPending = true;
        }

        /// <summary>
        /// Notes that a node left the tree; its slot stays unused until the next Rebuild.
        /// </summary>
        public void Remove(XmlTreeNode node)
        {
            isDirty = true;
            isPending = true;
        }

        /// <summary>
        /// Commits the changes made since the last call.
        /// </summary>
        public void Flush()
        {
            changeCount++;
            isPending = true;
        }

        private void Number(XmlTreeNode node, bool secondary)
        {
            node.IsSecondary = secondary;
            node.Index = secondary ? secondaryCount++ : primaryCount++;
            // A group takes its slot with its first member, so it is numbered once.
            if (node.IsInGroup && node.Group != null && node.GroupIndex == 0)
            {
                node.Group.IsSecondary = secondary;
                node.Group.Index = secondary ? secondaryCount++ : primaryCount++;
            }
            if (node.Children != null)
            {
                foreach (XmlTreeNode child in node.Children)
                {
                    Number(child, secondary);
                }
            }
        }

        /// <summary>
        /// A hash of a node's subtree: compare key (name as the prefix options have it), kind and,
        /// in order, the children's hashes. Equal subtrees give equal hashes in both editors of a
        /// compare.
        /// </summary>
        public ulong ComputeHash<T>(T item) where T : ColumnKey
        {
            XmlTreeNode node = item as XmlTreeNode;
            if (node == null)
            {
                NodeGroup group = item as NodeGroup;
                ulong groupHash = 0;
                if (group != null)
                {
                    foreach (XmlTreeNode member in group.Members)
                    {
                        groupHash = unchecked(groupHash * 1099511628211UL) ^ ComputeHash<XmlTreeNode>(member);
                    }
                }
                return groupHash;
            }
            string key = (node.IsTextNode ? "#" : "<") + editor.GetNodeKey(node);
            ulong hash = UiHelper.HashText(ref key);
            if (node.Children != null)
            {
                foreach (XmlTreeNode child in node.Children)
                {
                    hash = unchecked(hash * 1099511628211UL) ^ ComputeHash<XmlTreeNode>(child);
                }
            }
            return hash;
        }
    }
}
