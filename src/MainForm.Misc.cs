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

        /// <summary>
        /// Runs once the window shows: starts the idle timer of scripts, opens the files of the
        /// command line and applies the start-up modes. Compare mode starts always, or for exactly
        /// two files; then the second file goes to the right side. A script given on the command
        /// line runs last, and a hidden run closes the program when the script succeeds.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            RefreshTimer.Start();
            int fileCount = LaunchArguments != null ? LaunchArguments.Length : 0;
            if (fileCount > 0)
            {
                OpenFilesFromList(LaunchArguments);
            }
            if (DocumentModel.CompareModeStartUp == 1 || (DocumentModel.CompareModeStartUp == 2 && fileCount == 2))
            {
                HandleViewChange(MainPanel, ControlKind.Compact);
                if (fileCount == 2)
                {
                    MainPanel.Compare();
                }
            }
            else if (DocumentModel.ValidationModeStartUp)
            {
                HandleViewChange(MainPanel, ControlKind.Split);
            }
            if (StartupPath.Length > 0)
            {
                if (OpenScript(StartupPath) && IsDebugMode)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Escape stops a script only while this window is active, as the key state is read from
        /// the whole system. Coming back also looks for outside changes of the active document.
        /// </summary>
        private void OnFormActivated(object sender, EventArgs e)
        {
            IsReady = true;
            XmlGridEditor editor = GetActiveTab();
            if (editor != null)
            {
                editor.CheckExternalChanges();
            }
        }

        private void OnFormDeactivate(object sender, EventArgs e)
        {
            IsReady = false;
        }

        #region Misc
        private delegate void InvokeHandler();
        private delegate void SetTitleHandler(string title);

        /// <summary>
        /// Values start at 1, so a default zero ControlKind matches no named member.
        /// </summary>
        internal enum ControlKind
        {
            Normal = 1,
            Compact = 2,
            Split = 3,
            Wide = 4
        }
        #endregion
    }
}
