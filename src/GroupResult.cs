using System.Collections.Generic;

namespace XmlEditor
{
    /// <summary>
    /// Result of merging child nodes into a group.
    /// </summary>
    public class GroupResult
    {
        /// <summary>The node to focus after the merge; starts as the focus passed in.</summary>
        public XmlTreeNode FocusNode;
        /// <summary>How many extra same-named siblings the merge inserted.</summary>
        public int InsertedCount;
        /// <summary>Every node the merge placed, in order.</summary>
        public List<XmlTreeNode> Nodes;
        private XmlTreeNode lastNode;

        public GroupResult(XmlTreeNode focusNode)
        {
            FocusNode = focusNode;
            InsertedCount = 0;
            Nodes = new List<XmlTreeNode>();
        }

        /// <summary>
        /// The last node placed; each node set here is also added to Nodes.
        /// </summary>
        public XmlTreeNode LastNode
        {
            get { return lastNode; }
            set
            {
                lastNode = value;
                if (value != null && !Nodes.Contains(value))
                {
                    Nodes.Add(value);
                }
            }
        }
    }
}
