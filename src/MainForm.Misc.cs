using System;
using System.Windows.Forms;
using TextEditor;
using Microsoft.Win32;
using System.Collections.Concurrent;
using System.Resources;

namespace XmlEditor
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Closes this form whatever raised the event.
        /// </summary>
        void HandleClosed(object s, EventArgs e)
        {
            this.Close();
        }

        #region Misc
        private delegate void InvokeHandler();
        private delegate void SetTitleHandler(string title);

        /// <summary>
        /// Values start at 1, so a default zero ControlKind matches no named member.
        /// </summary>
        internal enum ControlKind
        {
            First = 1,
            Second = 2,
            Third = 3,
            Fourth = 4,
            // The names the callers use: HandleViewChange's layouts (Normal, Compact, Split,
            // Wide), the layout menu's (Single, Grid, Source), the script's view modes (Focused,
            // DeleteEmpty, Filtered) and Output, the wide layout where the output list shows.
            Normal = First,
            Single = First,
            Compact = Second,
            Focused = Second,
            Split = Third,
            Grid = Third,
            DeleteEmpty = Third,
            Wide = Fourth,
            Source = Fourth,
            Filtered = Fourth,
            Output = Fourth
        }
        #endregion
    }
}
