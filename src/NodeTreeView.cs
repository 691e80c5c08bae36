using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// The tree views of the main window.
    /// </summary>
    public class NodeTreeView : TreeView
    {
    }
}
