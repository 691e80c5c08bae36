using System.Collections.Generic;
using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// State of a drag in the grid: what is dragged (taken from the editor's selection when the
    /// drag begins), where it would drop and on which side of the target.
    /// </summary>
    public class DragSession
    {
        /// <summary>
        /// The side of the target a drop goes to: above or below a row, left or right of a
        /// column. With no side marked the drop goes into the target.
        /// </summary>
        public class DropMarkers
        {
            public bool Above;
            public bool Below;
            public bool Left;
            public bool Right;

            public void Reset()
            {
                Above = false;
                Below = false;
                Left = false;
                Right = false;
            }

            public bool DropBefore { get { return Above || Left; } }
            public bool DropAfter { get { return Below || Right; } }
            public bool DropInto { get { return !Above && !Below && !Left && !Right; } }
        }

        public DropMarkers Markers;
        /// <summary>
        /// True from the start of a drag until it ends.
        /// </summary>
        public bool IsDragging;
        public bool IsDropAccepted;
        /// <summary>
        /// The mouse rests where a press starts a drag.
        /// </summary>
        public bool IsCornerHover;
        public bool CanDrop;
        public bool IsCopy;
        public bool IsMove;
        public bool IsMerging;
        public bool IsCombining;
        public XmlTreeNode SourceNode;
        public XmlTreeNode TargetNode;
        /// <summary>
        /// Grid row of the drop marker inside a folded table, or -1.
        /// </summary>
        public int TargetRow;
        /// <summary>
        /// Table line the drop goes to, or -1 for the whole target.
        /// </summary>
        public int TargetLine;
        /// <summary>
        /// Source indexes (table columns) of the first and last dragged cell, or -1.
        /// </summary>
        public int SourceStart;
        public int SourceEnd;
        /// <summary>
        /// Table lines of the first and last dragged row, or -1.
        /// </summary>
        public int ColumnStart;
        public int ColumnEnd;
        /// <summary>
        /// Table column of the dragged node, or -1 outside a table.
        /// </summary>
        public int GroupColumn;
        /// <summary>
        /// The lines or columns of a table are dragged within it.
        /// </summary>
        public bool IsGroupMove;
        public bool IsMultiColumn;
        public bool HasAttributeSource;
        public bool HasFoldedSource;
        public bool IsRename;
        public string NewName;
        /// <summary>
        /// Elements (name, value) the dropped node is wrapped in.
        /// </summary>
        public List<KeyValuePair<string, string>> Wrappers;
        /// <summary>
        /// Name and key attribute of each dragged row, when rows are dragged by path.
        /// </summary>
        public List<KeyValuePair<string, string>> XPathEntries;

        public DragSession()
        {
            Markers = new DropMarkers();
            Wrappers = new List<KeyValuePair<string, string>>();
            XPathEntries = new List<KeyValuePair<string, string>>();
            // Drops are accepted until a drag marks one as refused.
            IsDropAccepted = true;
            TargetRow = -1;
            TargetLine = -1;
            SourceStart = -1;
            SourceEnd = -1;
            ColumnStart = -1;
            ColumnEnd = -1;
            GroupColumn = -1;
        }

        public NodeGroup SourceGroup { get { return SourceNode != null ? SourceNode.Group : null; } }
        public NodeGroup TargetGroup { get { return TargetNode != null ? TargetNode.Group : null; } }

        /// <summary>
        /// The text a rename writes when no new name was given: the dragged node's name.
        /// </summary>
        public string DefaultName { get { return SourceNode != null ? SourceNode.Name : ""; } }

        /// <summary>
        /// Starts a drag of the editor's selection. Control copies; Shift forces a move.
        /// </summary>
        public void Begin(XmlGridEditor editor)
        {
            Keys modifiers = Control.ModifierKeys;
            IsCopy = (modifiers & Keys.Control) == Keys.Control;
            IsMove = (modifiers & Keys.Shift) == Keys.Shift;
            SetSource(editor);
            TargetNode = null;
            TargetRow = -1;
            TargetLine = -1;
            Markers.Reset();
            CanDrop = false;
            IsDropAccepted = true;
            NewName = null;
            Wrappers.Clear();
            XPathEntries.Clear();
        }

        /// <summary>
        /// Takes what is dragged from the editor's selection: the node at the cursor and, in a
        /// table, the range of selected columns and lines.
        /// </summary>
        public void SetSource(XmlGridEditor editor)
        {
            GridModel model = editor.Info;
            SourceNode = model != null ? (model.CurrentNode ?? model.RangeStart) : null;
            SourceStart = -1;
            SourceEnd = -1;
            ColumnStart = -1;
            ColumnEnd = -1;
            GroupColumn = -1;
            IsGroupMove = false;
            IsMultiColumn = false;
            HasAttributeSource = false;
            HasFoldedSource = false;
            if (SourceNode == null)
            {
                return;
            }
            HasAttributeSource = SourceNode.IsAttribute;
            HasFoldedSource = SourceNode.IsCollapsed;
            NodeGroup group = SourceNode.Group;
            if (group == null || !model.HasSelection())
            {
                return;
            }
            GroupColumn = SourceNode.SourceIndex;
            XmlTreeNode first = model.GetNode(model.StartRow, model.StartColumn);
            XmlTreeNode last = model.GetNode(model.StartRow, model.EndColumn);
            SourceStart = first != null ? first.SourceIndex : -1;
            SourceEnd = last != null ? last.SourceIndex : SourceStart;
            IsMultiColumn = SourceEnd > SourceStart;
            IsGroupMove = model.ActiveGroup == group;
            XmlTreeNode header = FindHeader(SourceNode, group);
            if (header != null && header.LayoutSource != null)
            {
                ColumnStart = header.LayoutSource.IndexOfLine(model.StartRow - header.Row - 2);
                ColumnEnd = header.LayoutSource.IndexOfLine(model.EndRow - header.Row - 2);
            }
        }

        /// <summary>
        /// Decides, for a drag about to start in the editor, whether it merges values between
        /// the two sides of a compare, and whether a text value is combined with the target's.
        /// </summary>
        public void Evaluate(XmlGridEditor editor)
        {
            SetSource(editor);
            IsMerging = SourceNode != null && editor.CanCompare;
            IsCombining = IsMerging && SourceNode.IsTextNode;
        }

        /// <summary>
        /// The header node of the group's table that holds node: the member of the group, among
        /// the children of node's nearest ancestor that has one, that carries the table layout.
        /// </summary>
        private static XmlTreeNode FindHeader(XmlTreeNode node, NodeGroup group)
        {
            for (XmlTreeNode parent = node.Parent; parent != null; parent = parent.Parent)
            {
                foreach (XmlTreeNode child in parent.ChildrenOrEmpty)
                {
                    if (child.Group == group && child.GroupIndex >= 0 && child.LayoutSource != null)
                    {
                        return child;
                    }
                }
            }
            return null;
        }
    }
}
