/*
 * Records the previewed key and Shift state only while the scheme enables the keyboard, and passes
 * key-down events on to HandleKeyDown.
 */
using System;
using System.Windows.Forms;

namespace XmlEditor {
    public partial class XmlGridEditor: IDisposable {
        private void OnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e) {
            if (!Scheme.KeyboardEnabled) {
                // Clearing lastKey keeps an earlier key from staying recorded while the keyboard
                // is disabled.
                lastKey = Keys.None;
                return;
            }
            lastKey = e.KeyData;
            isShiftHeld = e.Shift;
        }

        internal void OnKeyDown(object sender, KeyEventArgs e) {
            HandleKeyDown(sender, e);
        }
    }
}
