using System.Xml;

namespace XmlEditor
{
    /// <summary>
    /// State of a tree rebuild: the element being edited on its own (the envelope), the selected
    /// range of sibling rows, and which separators MergeNodes looks for between runs.
    /// </summary>
    public class TreeBuilder
    {
        /// <summary>The element opened for editing on its own; null when none is.</summary>
        public XmlTreeNode EditedNode;
        /// <summary>First and last sibling of the selected range; null when no range is set.</summary>
        public XmlTreeNode StartNode;
        public XmlTreeNode EndNode;
        /// <summary>Whether comments, or value nodes, between siblings end a table run.</summary>
        public bool DetectComments;
        public bool DetectValues;

        public TreeBuilder()
        {
        }

        public void SetRange(XmlTreeNode first, XmlTreeNode last)
        {
            StartNode = first;
            EndNode = last;
        }

        /// <summary>A range of siblings is selected.</summary>
        public bool HasSelection
        {
            get { return StartNode != null && EndNode != null; }
        }

        /// <summary>An element is opened for editing, so its same-named siblings form the envelope.</summary>
        public bool HasEnvelope
        {
            get { return EditedNode != null; }
        }

        /// <summary>
        /// The first selected sibling: the edited element in envelope mode, else the range start.
        /// </summary>
        public XmlTreeNode FirstSelectedSibling(XmlTreeNode node, bool envelope)
        {
            return envelope ? EditedNode : StartNode;
        }

        public XmlTreeNode LastSelectedSibling(XmlTreeNode node, bool envelope)
        {
            return envelope ? EditedNode : EndNode;
        }

        /// <summary>
        /// Drops the selected range, once a rebuild has used it.
        /// </summary>
        public void ResetRuns()
        {
            StartNode = null;
            EndNode = null;
        }

        /// <summary>
        /// Drops the edited element and the range so the next rebuild builds the plain tree;
        /// true when there was such state to drop, or when force is set.
        /// </summary>
        public bool TryRecordChange(bool force)
        {
            bool changed = EditedNode != null || StartNode != null;
            EditedNode = null;
            ResetRuns();
            return changed || force;
        }

        /// <summary>
        /// The nearest comment before the selected range among the siblings of node; with
        /// includeRange the range start itself counts. Null without a range under node's parent.
        /// </summary>
        public XmlTreeNode FindPreviousComment(XmlTreeNode node, bool includeRange)
        {
            if (node == null || StartNode == null || StartNode.Parent != node.Parent)
            {
                return null;
            }
            XmlTreeNode current = includeRange ? StartNode : StartNode.PreviousSibling;
            while (current != null)
            {
                if (current.NodeType == XmlNodeType.Comment)
                {
                    return current;
                }
                current = current.PreviousSibling;
            }
            return null;
        }

        /// <summary>
        /// The nearest comment after the selected range among the siblings of node.
        /// </summary>
        public XmlTreeNode FindNextComment(XmlTreeNode node, bool includeRange)
        {
            if (node == null || EndNode == null || EndNode.Parent != node.Parent)
            {
                return null;
            }
            XmlTreeNode current = includeRange ? EndNode : EndNode.NextSibling;
            while (current != null)
            {
                if (current.NodeType == XmlNodeType.Comment)
                {
                    return current;
                }
                current = current.NextSibling;
            }
            return null;
        }
    }
}
