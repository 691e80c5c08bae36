/*
 * A check box that never draws the focus rectangle, because its ShowFocusCues override always
 * returns false; otherwise it behaves as a plain CheckBox.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace XmlEditor
{
    [ToolboxItem(true)]
    public class NoFocusCueCheckBox : CheckBox
    {
        public NoFocusCueCheckBox()
        {
            // nothing!
        }

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        protected override bool ShowFocusCues
        {
            get
            {
                return false;
            }
        }
    }
}
