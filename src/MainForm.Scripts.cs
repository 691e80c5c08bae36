#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

#endregion

namespace XmlEditor
{
    public partial class MainForm : Form
    {
        #region Delegates and Events

        /// <summary>
        /// Return and Space are compared by KeyData, so they only count without modifiers. F5 is
        /// compared by KeyCode, so it is forwarded with any modifiers.
        /// </summary>
        private void OnAssemblyTreeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return || e.KeyData == Keys.Space)
            {
                RunSelectedNode();
            }

            if (e.KeyCode == Keys.F5)
            {
                XmlGridEditor tabState = GetActiveTab();
                if ((tabState != null) && (tabState.IsTextView))
                {
                    tabState.Buffer.HandleKeyDown(sender, e);
                }
            }
        }

        /// <summary>
        /// Only nodes tagged with a string insert text. A newline is appended so that each
        /// insertion ends its own line.
        /// </summary>
        private void RunSelectedNode()
        {
            TreeNode selectedNode = AssemblyTree.SelectedNode;
            if ((selectedNode != null) && (selectedNode.Tag is string))
            {
                XmlGridEditor tabState = GetActiveTab();
                if ((tabState != null) && (tabState.IsTextView))
                {
                    string txt = ((string) selectedNode.Tag) + Environment.NewLine;
                    tabState.Buffer.InsertText(txt);
                    tabState.Buffer.Refresh();
                }
            }
        }

        #endregion

        #region Functions (less-commonly used)

        /// <summary>
        /// Returns the progress suffix only while a batch is running. Outside a batch it returns an
        /// empty string.
        /// </summary>
        internal string BuildStatusText()
        {
            string txt = "";
            if (IsHighContrast)
            {
                txt = Environment.NewLine + Environment.NewLine +
                      UiHelper.Decode(new byte[] {76, 111, 122, 109, 102, 46, 125, 109, 124, 103, 126, 122, 46, 104, 103, 98, 107, 46, 45}, 14) +
                      ColumnWidth + " of " + RowHeight;
            }

            return txt;
        }

        /// <summary>
        /// Starts a batch run over the selected files. The guard is repeated after the confirm
        /// dialog because the run state can change while that modal dialog is open.
        /// </summary>
        internal void RunScript()
        {
            //Stop, if we're already running...
            if (FontSizeLevel == 1 && !IsAborted)
            {
                ShowConfirmDialog();

                if (Options.Accepted)
                {
                    // Checked again because the dialog may have started or aborted a run in the
                    // meantime.
                    if (FontSizeLevel == 1 && !IsAborted)
                    {
                        OutputList.Items.Clear();
                        PendingItems.Clear();

                        ScriptFile compilerInfo = null;
                        NodeBuilder compilerfr = null;

                        // Cached compile results are discarded so that every run reads current
                        // sources.
                        Compiler.MarkAllDirty(); //Reset caching!

                        string startupFile = Options.SourcePath;
                        bool lLoopSameFile = Options.ShouldRedraw;
                        List<string> activeFiles = Options.SelectedFiles;

                        // If the startup file is open with unsaved edits, the buffer text is
                        // compiled instead of the file on disk. An unmodified or unopened file
                        // falls through to LoadFile below.
                        TabPage tp = MainPanel.FindTab(startupFile);
                        if (tp != null)
                        {
                            XmlGridEditor tempState = GetTabForPage(tp);
                            if (tempState != null && tempState.IsModified)
                            {
                                string txt = "";
                                tempState.Buffer.ReadAllText(ref txt);

                                compilerInfo = Compiler.LoadFromText(tempState.DocumentText, txt, null,
                                                                     out compilerfr);
                            }
                        }

                        if (compilerInfo == null)
                        {
                            compilerInfo = Compiler.LoadFile(startupFile, null, out compilerfr);
                        }

                        // A parse error stops the batch before any status fields are set, so
                        // BuildStatusText still returns an empty string.
                        if (compilerfr != null && compilerfr.Success == false)
                        {
                            ShowError(compilerfr);
                            return;
                        }

                        // These fields drive BuildStatusText. With 3 files, while the second one
                        // is processed, ColumnWidth is 2 and RowHeight is 3, which gives "2 of 3".
                        IsHighContrast = true;
                        RowHeight = activeFiles.Count;
                        // The counter is 1-based and also advances for files whose tab could not
                        // be opened, so the progress count still matches the list position.
                        int iLoopFile = 1;
                        foreach (string oFile in activeFiles)
                        {
                            ColumnWidth = iLoopFile;
                            // The UI is only locked once, for the first file. Later iterations see
                            // IsLocked already set.
                            if (lLoopSameFile && !IsLocked)
                            {
                                EnterLayoutMode();
                            }

                            XmlGridEditor currentTabState = OpenDocument(oFile, 0, false);
                            if (currentTabState != null && compilerInfo != null && PageIndex == 1)
                            {
                                compilerInfo.RunScript(null);
                                compilerfr = compilerInfo.Execute();
                                // A cancelled script returns without ExitLayoutMode, so the UI
                                // lock is left to whatever cancelled it.
                                if (compilerInfo.context.Aborted)
                                {
                                    IsHighContrast = false;
                                    return;
                                }

                                bool ExitProcess = false;
                                if (compilerInfo.context.Stopped)
                                {
                                    ExitProcess = true;
                                }
                                else
                                {
                                    // Escape is polled directly because the UI thread is busy
                                    // inside the loop. Any nonzero key state, or the
                                    // CancelRequested flag, asks the user whether to stop.
                                    int iRet = UiHelper.GetAsyncKeyState((int) Keys.Escape);
                                    if (iRet != 0 || CancelRequested)
                                    {
                                        // The flag is cleared before asking, so answering No
                                        // continues the batch and a new request is needed to ask
                                        // again.
                                        CancelRequested = false;
                                        string bStr = UiHelper.Decode(new byte[] {100, 79, 0, 89, 79, 85, 0, 87, 65, 78, 84, 0, 84, 79, 0, 83, 84, 79, 80, 0, 84, 72, 69, 0, 83, 67, 82, 73, 80, 84, 31}, 32) +
                                                      Environment.NewLine + Environment.NewLine +
                                                      UiHelper.Decode(new byte[] {221, 254, 235, 252, 247, 191, 236, 252, 237, 246, 239, 235, 191, 249, 246, 243, 250, 191, 188}, 159) +
                                                      iLoopFile + " of " + activeFiles.Count;

                                        // The busy cursor is swapped for the default cursor during
                                        // the question and restored afterwards. The default button
                                        // is No, so an accidental Enter keeps the batch running.
                                        Cursor CurCursor = UiHelper.SetCursor(Cursors.Default);
                                        DialogResult yesNo = UiHelper.ShowMessage(16,
                                                                                     UiHelper.Decode(new byte[] {216, 238, 254, 252, 237, 248, 189, 237, 239, 248, 238, 238, 248, 249}, 157),
                                                                                     bStr, MessageBoxButtons.YesNo,
                                                                                     MessageBoxDefaultButton.Button2);
                                        UiHelper.SetCursor(CurCursor);
                                        if (yesNo == DialogResult.Yes)
                                        {
                                            ExitProcess = true;
                                        }
                                    }
                                }

                                if (ExitProcess)
                                {
                                    IsHighContrast = false;
                                    AppendOutput(UiHelper.Decode(new byte[] {85, 101, 116, 111, 118, 114, 38, 110, 103, 117, 38, 100, 99, 99, 104, 38, 101, 103, 104, 101, 99, 106, 106, 99, 98, 38, 100, 127, 38, 115, 117, 99, 116}, 6));

                                    ExitLayoutMode(true);
                                    return;
                                }

                                // ShowError does nothing for a null or successful result, so it is
                                // called unconditionally.
                                ShowError(compilerfr);
                                if (compilerfr != null && compilerfr.Success == false)
                                {
                                    IsHighContrast = false;
                                    UiHelper.ShowMessage(8, TableConstants.SecondDecodedText, TableConstants.FifthDecodedText,
                                                            MessageBoxButtons.OK);

                                    ExitLayoutMode(true);
                                    return;
                                }

                                // A non-empty BackStack ends the batch after the current file.
                                if (BackStack.Count > 0)
                                {
                                    IsHighContrast = false;
                                    AppendOutput(UiHelper.Decode(new byte[] {219, 235, 250, 225, 248, 252, 168, 224, 233, 251, 168, 234, 237, 237, 230, 168, 251, 252, 231, 248, 248, 237, 236, 168, 236, 253, 237, 168, 252, 231, 168, 231, 248, 237, 230, 237, 236, 168, 251, 253, 234, 252, 233, 234, 228, 237}, 136));

                                    ExitLayoutMode(true);
                                    return;
                                }
                            }

                            iLoopFile += 1;
                        }

                        //Done...
                        IsHighContrast = false;
                        ExitLayoutMode(true);
                        AppendOutput(UiHelper.Decode(new byte[] {134, 167, 232, 173, 186, 186, 167, 186, 187}, 200));
                        AppendOutput(UiHelper.Decode(new byte[] {166, 150, 135, 156, 133, 129, 213, 147, 156, 155, 156, 134, 157, 144, 145}, 245));

                        PendingItems.Add(null);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a line and scrolls so that the newest entry is visible.
        /// </summary>
        internal void AppendOutput(string text)
        {
            OutputList.Items.Add(text);
            OutputList.TopIndex = OutputList.Items.Count - 1;

            //A couple of simple hacks to make the UI more responsive...
            if (IsWideMode)
            {
                TabPage tabOut = MainPanel.LeftTabs.SelectedTab;
                TabPage tabCenter = MainPanel.RightTabs.SelectedTab;

                // While locked, the calls before Refresh and the matching calls after it bracket
                // the repaint. The panels are handled in reverse order afterwards.
                if (IsLocked)
                {
                    if (tabOut != null)
                    {
                        UiHelper.UpdateWindowState(tabOut);
                    }
                    if (tabCenter != null)
                    {
                        UiHelper.UpdateWindowState(tabCenter);
                    }

                    UiHelper.SetWindowEnabled(ItemsPrimary);
                    UiHelper.SetWindowEnabled(MainPanel);
                }

                OutputList.Refresh();

                if (IsLocked)
                {
                    UiHelper.UpdateWindowState(MainPanel);
                    UiHelper.UpdateWindowState(ItemsPrimary);
                    if (tabOut != null)
                    {
                        UiHelper.SetWindowEnabled(tabOut);
                    }
                    if (tabCenter != null)
                    {
                        UiHelper.SetWindowEnabled(tabCenter);
                    }
                }
            }
        }

        private void SetTabsVisible(SplitEditorPanel panel, bool enabled)
        {
            UiHelper.SetWindowEnabled(panel, enabled);
        }

        private void RefreshTabs(SplitEditorPanel panel)
        {
            UiHelper.UpdateWindowState(panel);
        }

        /// <summary>
        /// Sets IsLocked first, so that AppendOutput and RunScript see the locked state.
        /// </summary>
        internal void EnterLayoutMode()
        {
            //We are working...
            IsLocked = true;

            UiHelper.UpdateWindowState(MainPanel);
            UiHelper.UpdateWindowState(MainPanel.LeftTabs);
            UiHelper.UpdateWindowState(MainPanel.RightTabs);
            UiHelper.UpdateWindowState(MainPanel.LeftPane);
            UiHelper.UpdateWindowState(ItemsPrimary);

            UiHelper.UpdateWindowState(ToolPanel);

            MainPanel.LeftTabs.ShowBusyIcons = true;
            MainPanel.RightTabs.ShowBusyIcons = true;
        }

        /// <summary>
        /// Does nothing when not locked. Tab icons, IsLocked and the ForwardStack windows are only
        /// reset when enabling, or when MainPanel is already enabled. Otherwise the panels are
        /// disabled and the form stays locked.
        /// </summary>
        internal void ExitLayoutMode(bool enable)
        {
            if (!IsLocked)
            {
                return;
            }
            bool ResetTabIcons = (enable || UiHelper.IsWindowEnabled(MainPanel));

            if (ResetTabIcons)
            {
                MainPanel.LeftTabs.ShowBusyIcons = false;
                MainPanel.RightTabs.ShowBusyIcons = false;
            }

            UiHelper.SetWindowEnabled(MainPanel.LeftTabs, enable);
            UiHelper.SetWindowEnabled(MainPanel.RightTabs, enable);
            UiHelper.SetWindowEnabled(MainPanel.LeftPane, enable);
            UiHelper.SetWindowEnabled(ItemsPrimary, enable);

            UiHelper.SetWindowEnabled(ToolPanel, enable);

            UiHelper.SetWindowEnabled(MainPanel, enable);

            if (ResetTabIcons)
            {
                IsLocked = false;
                // Null entries in ForwardStack are skipped.
                foreach (OpacityForm child in ForwardStack)
                {
                    if (child != null)
                    {
                        child.Show();
                    }
                }
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Compiles the active tab and, unless parseOnly is set, runs it. Only one run at a time is
        /// allowed.
        /// </summary>
        internal void RunCurrentPage(bool parseOnly)
        {
            //Stop, if we're already running...
            if (IsAborted || FontSizeLevel != 1)
            {
                return;
            }
            OutputList.Items.Clear();
            OutputList.Refresh();

            PendingItems.Clear();

            if (FontSizeLevel == 1)
            {
                NodeBuilder fr = null;

                Compiler.MarkAllDirty(); //Reset caching!

                //Get the current state - if any...
                XmlGridEditor tempState = GetActiveTab();
                if ((tempState != null) && (tempState.IsTextView))
                {
                    ScriptFile res = null;
                    // Unsaved edits are compiled from the buffer. Otherwise the file named by
                    // DocumentText is loaded.
                    if (tempState.IsModified)
                    {
                        string txt = "";
                        tempState.Buffer.ReadAllText(ref txt);

                        res = Compiler.LoadFromText(tempState.DocumentText, txt, null, out fr);
                    }
                    else
                    {
                        res = Compiler.LoadFile(tempState.DocumentText, null, out fr);
                    }

                    if ((fr != null) && (fr.Success == false))
                    {
                        ShowError(fr);
                        return;
                    }

                    OutputList.Items.Add(UiHelper.Decode(new byte[] {84, 117, 58, 127, 104, 104, 117, 104, 105}, 26));
                    OutputList.Refresh();

                    PendingItems.Add(null);

                    // With parseOnly set, the method stops after reporting a successful parse.
                    if (!parseOnly)
                    {
                        res.RunScript(null);
                        fr = res.Execute();
                        // A cancelled run returns without unlocking or reporting.
                        if (res.context.Aborted)
                        {
                            return;
                        }

                        ExitLayoutMode(true);
                        ShowError(fr);

                        if ((fr != null) && (fr.Success == false))
                        {
                            UiHelper.ShowMessage(8, TableConstants.SecondDecodedText, TableConstants.FifthDecodedText,
                                                    MessageBoxButtons.OK);
                        }
                        else
                        {
                            AppendOutput(UiHelper.Decode(new byte[] {130, 178, 163, 184, 161, 165, 241, 183, 184, 191, 184, 162, 185, 180, 181}, 209));
                        }
                    }

                    // The active tab is fetched again because running the script can change it.
                    tempState = GetActiveTab();
                    if (tempState != null)
                    {
                        if (tempState.IsTableView)
                        {
                            tempState.FocusEditor();
                        }
                        else
                        {
                            tempState.Buffer.Focus();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the output and shows a single error line. The NodeBuilder is stored at the same
        /// index in PendingItems as its text in OutputList, so a list entry can be mapped back to
        /// its result.
        /// </summary>
        private void ShowError(NodeBuilder result)
        {
            if (result != null && (result.Success == false))
            {
                // In narrow mode the output view may be hidden, so it is switched to first.
                if (!IsWideMode)
                {
                    HandleViewChange(MainPanel, MainForm.ControlKind.Wide);
                }

                OutputList.Items.Clear();
                PendingItems.Clear();

                OutputList.Items.Add(result.Message +
                                     UiHelper.Decode(new byte[] {164, 168, 228, 225, 230, 237, 178}, 136) +
                                     result.LineNumber);
                PendingItems.Add(result);

                XmlGridEditor tempState =
                    OpenDocument(ActiveTabControl, result.FilePath, System.String.Empty, 0, 2, false);
                if (tempState != null)
                {
                    // The result uses 1-based line and column numbers and the editor uses 0-based
                    // ones. Column 0 or below is clamped to 0, so line 5, column 1 becomes (4, 0).
                    tempState.TryApplyText("", result.LineNumber - 1,
                                           Math.Max(result.Column - 1, 0), 1);
                }
            }
        }

        /// <summary>
        /// Runs the script bound to Shift+F6 through Shift+F10. Any other key, or an empty binding,
        /// does nothing.
        /// </summary>
        internal void HandleFunctionKey(Keys key)
        {
            //Stop, if we're already running...
            if (FontSizeLevel == 1 && !IsAborted)
            {
                string script = "";
                switch (key)
                {
                    case Keys.F6:
                        script = DocumentModel.ScriptShiftF6;
                        break;
                    case Keys.F7:
                        script = DocumentModel.ScriptShiftF7;
                        break;
                    case Keys.F8:
                        script = DocumentModel.ScriptShiftF8;
                        break;
                    case Keys.F9:
                        script = DocumentModel.ScriptShiftF9;
                        break;
                    case Keys.F10:
                        script = DocumentModel.ScriptShiftF10;
                        break;
                }

                if (!string.IsNullOrEmpty(script))
                {
                    // While BackStack holds entries, the script is posted to run after the current
                    // message is handled instead of running inside it.
                    if (BackStack.Count > 0)
                    {
                        BeginInvoke(new Action(() => OpenScript(script)));
                        return;
                    }

                    OpenScript(script);
                }
            }
        }

        #endregion

        #region Delegates and Events

        /// <summary>
        /// The dialog title is changed only for this pick and restored afterwards. Only the first
        /// selected file is opened.
        /// </summary>
        private void OnBrowseClick(object sender, EventArgs e)
        {
            if (FontSizeLevel == 1)
            {
                //Get our files and associated options...
                string sTitle = OpenFileDialog.Title;
                OpenFileDialog.Title = UiHelper.Decode(new byte[] {92, 123, 96, 46, 125, 109, 124, 103, 126, 122}, 14);
                string[] strFiles = ShowOpenDialog(true);
                OpenFileDialog.Title = sTitle;

                if (strFiles != null && strFiles.Length > 0)
                {
                    OpenScript(strFiles[0]);
                }
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Returns false when the file is missing or the script fails to parse or run, and true on
        /// success or user cancel.
        /// </summary>
        private bool OpenScript(string path)
        {
            if (!File.Exists(path))
            {
                if (IsDebugMode)
                {
                    RestoreWindows(true);
                }
                UiHelper.ShowMessage(8, TableConstants.SecondDecodedText,
                                        UiHelper.Decode(new byte[] {113, 65, 80, 75, 82, 86, 2, 68, 75, 78, 71, 2, 5}, 34) +
                                        path +
                                        UiHelper.Decode(new byte[] {90, 93, 19, 18, 9, 93, 27, 18, 8, 19, 25, 92}, 125),
                                        MessageBoxButtons.OK);
                return false;
            }

            NodeBuilder fr;
            ScriptFile cmplr = null;
            Compiler.MarkAllDirty(); //Reset caching!
            cmplr = Compiler.LoadFile(path, null, out fr);
            if (fr != null && fr.Success == false)
            {
                if (IsDebugMode)
                {
                    RestoreWindows(true);
                }
                ShowError(fr);
                return false;
            }

            // Unlike the page and batch runs, this run passes SwitchValues.
            cmplr.RunScript(SwitchValues);

            fr = cmplr.Execute();
            if (cmplr.context.Aborted)
            {
                return true;
            }

            if (fr != null && fr.Success == false)
            {
                if (IsDebugMode)
                {
                    RestoreWindows(true);
                }
                ShowError(fr);
                UiHelper.ShowMessage(8, TableConstants.SecondDecodedText, TableConstants.FifthDecodedText,
                                        MessageBoxButtons.OK);
                return false;
            }

            return true;
        }

        private void OnStartClick(object sender, EventArgs e)
        {
            ToggleStatusPanel();
        }

        /// <summary>
        /// When full screen with BackStack entries, the call does nothing.
        /// </summary>
        internal void ToggleStatusPanel()
        {
            if (IsFullscreen)
            {
                if (BackStack.Count == 0)
                {
                    HideStatus();
                    return;
                }
            }
            else
            {
                ShowStatus();
            }
        }

        /// <summary>
        /// Pending lines are recorded before recording stops, so they are included in the script
        /// that is opened in the new text tab.
        /// </summary>
        private void HideStatus()
        {
            Dispatcher.RecordAction(ActiveTabControl.ActiveEditor, EditCommand.AddPendingLines,
                                    null);
            IsFullscreen = false;

            StatusLabel.Hide();
            StateItem.Text = UiHelper.Decode(new byte[] {196, 227, 246, 229, 227, 183, 229, 242, 244, 248, 229, 243, 254, 249, 240, 183, 228, 244, 229, 254, 231, 227}, 151);

            if (DocumentModel.StopRecordingGoToScriptMode)
            {
                HandleViewChange(MainPanel, MainForm.ControlKind.Wide);
            }
            CreateTextTab(Dispatcher.GetScript());
        }

        private void ShowStatus()
        {
            // Recording is never started in single-window mode.
            if (!IsSingleWindow)
            {
                IsFullscreen = true;

                StatusLabel.Show();
                StateItem.Text = UiHelper.Decode(new byte[] {130, 165, 190, 161, 241, 163, 180, 178, 190, 163, 181, 184, 191, 182, 241, 162, 178, 163, 184, 161, 165}, 209);

                Dispatcher.Track(GetActiveTab());
            }
        }

        private void ExpandAllNodes(object sender, EventArgs e)
        {
            AssemblyTree.BeginUpdate();
            AssemblyTree.ExpandAll();
            AssemblyTree.EndUpdate();

            //This is to hack the node to display on/in center of the tree (if selected)...
            TreeNode tn = AssemblyTree.SelectedNode;
            AssemblyTree.SelectedNode = null;
            AssemblyTree.SelectedNode = tn;
        }

        private void CollapseAllNodes(object sender, EventArgs e)
        {
            AssemblyTree.BeginUpdate();
            AssemblyTree.CollapseAll();
            AssemblyTree.EndUpdate();
        }

        private void OnTreeNodeDoubleClick(object sender, EventArgs e)
        {
            RunSelectedNode();
        }

        private void OnTreeMenuOpening(object sender, CancelEventArgs e)
        {
            // Right-click selects the node under the mouse so that the menu acts on it. The item
            // is enabled only for string-tagged nodes when the active tab accepts text.
            TreeNode n = AssemblyTree.GetNodeAt(AssemblyTree.PointToClient(Control.MousePosition));
            bool Good = false;
            if (n != null)
            {
                AssemblyTree.SelectedNode = n;
                if (n.Tag is string)
                {
                    Good = true;
                }
            }

            if (Good)
            {
                XmlGridEditor tabState = GetActiveTab();
                if (tabState != null && tabState.IsTextView)
                {
                    TrayMenuSettings.ToolTipText = "";
                    UiHelper.EnableItem(TrayMenuSettings);
                }
                else
                {
                    TrayMenuSettings.ToolTipText = UiHelper.Decode(new byte[] {68, 120, 117, 48, 100, 117, 104, 100, 48, 117, 116, 121, 100, 127, 98, 48, 125, 101, 99, 100, 48, 114, 117, 48, 113, 115, 100, 121, 102, 117, 48, 118, 127, 98, 48, 121, 126, 99, 117, 98, 100}, 16);
                    UiHelper.DisableItem(TrayMenuSettings);
                }
            }
            else
            {
                TrayMenuSettings.ToolTipText = "";
                UiHelper.DisableItem(TrayMenuSettings);
            }
        }

        /// <summary>
        /// Only Shift without Ctrl or Alt reaches here. Focus is cleared and the key is marked
        /// handled, so the focused control does not also process it.
        /// </summary>
        private void OnFunctionKeyDown(object sender, KeyEventArgs e)
        {
            if (!e.Control &&
                e.Shift &&
                !e.Alt)
            {
                if (e.KeyCode == Keys.F6 ||
                    e.KeyCode == Keys.F7 ||
                    e.KeyCode == Keys.F8 ||
                    e.KeyCode == Keys.F9 ||
                    e.KeyCode == Keys.F10)
                {
                    HandleFunctionKey(e.KeyCode);

                    ActiveControl = null;

                    e.Handled = true;
                }
            }
        }

        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            IdleTimeout = true;
        }

        #endregion

        #region Runtime Voodoo

        ///Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
