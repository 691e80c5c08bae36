using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// The outer file-tab control of a SplitEditorPanel side.
    /// </summary>
    public class TabContainer : TabControl
    {
        public TabContainer(SplitEditorPanel panel)
        {
        }
    }
}
