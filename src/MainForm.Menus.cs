/*
 * Drives the main window's menus. It rebuilds the recent-file and bookmark lists from
 * DocumentModel, marks each entry by whether its file still exists, and enables, hides or relabels
 * menu items according to whether the active document shows the grid or the text view. Command
 * handlers find their target in the clicked item's Tag, falling back to MainPanel or the active
 * tab, then run grid or text-buffer operations, often inside a wait cursor and a
 * UiHelper.BeginUpdate/EndUpdate pair. RefreshToolbarState disables Undo and Redo, so
 * RefreshSessionButtons calls it first and then sets them again. Dialogs are either cached in
 * fields and reused, or created, shown modally and dropped on each call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace XmlEditor
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Rebuilds both entry lists from DocumentModel on every call, then sets the two top-level
        /// items: FileMenuItem17 follows HasActiveDocument, and MenuEdit is enabled while
        /// ActiveTabControl has at least one tab.
        /// </summary>
        private void RefreshMenuStates(object sender, EventArgs e)
        {
            PopulateRecentMenu();
            PopulateBookmarkMenu();
            FileMenuItem17.Enabled = HasActiveDocument();
            MenuEdit.Enabled = (ActiveTabControl.TabCount > 0);
        }

        /// <summary>
        /// Rebuilds the recent submenu from the first 15 slots of RecentFileList and skips empty
        /// strings. The submenu is disabled when nothing was added. For example, if only slots 0
        /// and 3 are non-empty, two items are added, num ends at 1 and the submenu is enabled.
        /// </summary>
        internal void PopulateRecentMenu()
        {
            // num is the index of the last item added. It stays -1 when no entry qualifies, which
            // is what the test after the loop checks.
            int num = -1;
            // Clearing first matters: with the collection emptied, num is always the position of
            // the item just added, so the indexer below reaches that item and not an older one.
            RecentFilesMenuItem.DropDownItems.Clear();
            // The bound is fixed at 15 and not read from the list, so RecentFileList must hold at
            // least 15 slots.
            for (int i = 0; i < 15; i++)
            {
                string entry = DocumentModel.RecentFileList[i];
                if (entry.Length > 0)
                {
                    // Recent items pass true, plus whether the same path is also in
                    // FavouriteFileList.
                    RecentFilesMenuItem.DropDownItems.Add(new RemovableMenuItem(entry, entry, this, true, DocumentModel.FavouriteFileList.Contains(entry)));
                    num++;
                    // The item opens its file on click and rechecks whether the file exists on
                    // each mouse down and mouse move.
                    RecentFilesMenuItem.DropDownItems[num].Click += OnTabClickedHandler;
                    RecentFilesMenuItem.DropDownItems[num].MouseDown += OnRecentItemMouse;
                    RecentFilesMenuItem.DropDownItems[num].MouseMove += OnRecentItemMouse;
                }
            }
            if (num >= 0)
            {
                RecentFilesMenuItem.Enabled = true;
                return;
            }
            RecentFilesMenuItem.Enabled = false;
        }

        /// <summary>
        /// Uses the same scheme as PopulateRecentMenu, but runs over the whole of FavouriteFileList
        /// and fills AboutMenuItem. Items pass false for both flags and get the same three
        /// handlers, so a bookmark opens exactly like a recent file.
        /// </summary>
        internal void PopulateBookmarkMenu()
        {
            int num = -1;
            AboutMenuItem.DropDownItems.Clear();
            for (int i = 0; i < DocumentModel.FavouriteFileList.Count; i++)
            {
                string entry = DocumentModel.FavouriteFileList[i];
                if (entry.Length > 0)
                {
                    AboutMenuItem.DropDownItems.Add(new RemovableMenuItem(entry, entry, this, false, false));
                    num++;
                    AboutMenuItem.DropDownItems[num].Click += OnTabClickedHandler;
                    AboutMenuItem.DropDownItems[num].MouseDown += OnRecentItemMouse;
                    AboutMenuItem.DropDownItems[num].MouseMove += OnRecentItemMouse;
                }
            }
            if (num >= 0)
            {
                AboutMenuItem.Enabled = true;
                return;
            }
            AboutMenuItem.Enabled = false;
        }

        /// <summary>
        /// Walks the recent submenu and marks each entry by whether its file exists now. Items that
        /// are not RemovableMenuItem give null from the cast and are skipped.
        /// </summary>
        private void SyncRecentMenuItems(object sender, EventArgs e)
        {
            foreach (object obj in RecentFilesMenuItem.DropDownItems)
            {
                RemovableMenuItem item = obj as RemovableMenuItem;
                if (item != null)
                {
                    if (UiHelper.IsExistingFile(item.EntryValue))
                    {
                        UiHelper.MarkAvailable(item);
                    }
                    else
                    {
                        UiHelper.MarkMissing(item);
                    }
                }
            }
        }

        /// <summary>
        /// Bookmark counterpart of SyncRecentMenuItems. It applies the same existence check to each
        /// entry of AboutMenuItem.
        /// </summary>
        private void SyncBookmarkMenuItems(object sender, EventArgs e)
        {
            foreach (object obj in AboutMenuItem.DropDownItems)
            {
                RemovableMenuItem item = obj as RemovableMenuItem;
                if (item != null)
                {
                    if (UiHelper.IsExistingFile(item.EntryValue))
                    {
                        UiHelper.MarkAvailable(item);
                    }
                    else
                    {
                        UiHelper.MarkMissing(item);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the file of a recent or bookmark entry in the active side.
        /// </summary>
        private void OnTabClickedHandler(object sender, EventArgs e)
        {
            RemovableMenuItem item = sender as RemovableMenuItem;
            if (item != null)
            {
                // The cursor returned here is passed back to SetCursor after OpenDocument returns,
                // so the earlier cursor comes back.
                Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
                OpenDocument(ActiveTabControl, item.EntryValue, 1);
                UiHelper.SetCursor(cursor);
            }
        }

        /// <summary>
        /// Keeps the mark of the entry under the mouse current, as its file may have gone since the
        /// menu opened.
        /// </summary>
        private void OnRecentItemMouse(object sender, MouseEventArgs e)
        {
            RemovableMenuItem item = sender as RemovableMenuItem;
            if (item != null)
            {
                // This runs on every MouseDown and MouseMove over the item, so the file system is
                // queried that often while the pointer moves across the menu.
                if (UiHelper.IsExistingFile(item.EntryValue))
                {
                    UiHelper.MarkAvailable(item);
                }
                else
                {
                    UiHelper.MarkMissing(item);
                }
            }
        }

        /// <summary>
        /// Reloads the active tab only when it shows the grid view. In text view, or with no tab,
        /// the call only sets and restores the wait cursor.
        /// </summary>
        private void CommitActiveSession(object sender, EventArgs e)
        {
            Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
            XmlGridEditor editor = GetActiveTab();
            if (editor != null && editor.IsTableView)
            {
                editor.ReloadAll();
            }
            UiHelper.SetCursor(cursor);
        }

        /// <summary>
        /// The dialog is created on first use and kept in IndentOptions, so later calls reuse the
        /// same instance.
        /// </summary>
        private void ShowOptionsDialog(object sender, EventArgs e)
        {
            if (IndentOptions == null)
            {
                IndentOptions = new IndentOptionsForm(this);
                IndentOptions.Owner = this;
                // Centring happens only at creation. Example: a main form with Left 100 and Width
                // 800 and a dialog of Width 400 gives 100 + 400 - 200 = 300, which puts the
                // dialog's centre at x 500, the form's centre.
                IndentOptions.Left = Left + Width / 2 - IndentOptions.Width / 2;
                IndentOptions.Top = Top + Height / 2 - IndentOptions.Height / 2;
            }
            // Runs before every ShowDialog, including for the reused instance, so whatever it
            // loads is refreshed on each call and not only at creation.
            IndentOptions.LoadIndentSettings();
            IndentOptions.ShowDialog();
            BringToFront();
        }

        /// <summary>
        /// Uses the same lazy creation and one-time centring as ShowOptionsDialog, kept in the
        /// Options field. The caller gets the DialogResult the dialog closed with, captured before
        /// BringToFront.
        /// </summary>
        private DialogResult ShowConfirmDialog()
        {
            if (Options == null)
            {
                Options = new FileSelectionForm(this);
                Options.Owner = this;
                Options.Left = Left + Width / 2 - Options.Width / 2;
                Options.Top = Top + Height / 2 - Options.Height / 2;
            }
            DialogResult result = Options.ShowDialog();
            BringToFront();
            return result;
        }

        /// <summary>
        /// Builds a text report for the active tab and shows it in one message box. Nothing is
        /// shown when there is no tab or when its Changes record no elements, because the whole
        /// build and the ShowMessage call sit inside that check. Every label comes from
        /// UiHelper.Decode with its own key.
        /// </summary>
        private void BuildDiagnosticsReport(object sender, EventArgs e)
        {
            // Heading for the character list, followed by a line of 49 dashes. It is used only
            // when at least one character line is produced.
            string text = UiHelper.Decode(new byte[]
            {
                127,
                89,
                79,
                78,
                35,
                35,
                105,
                66,
                75,
                88,
                35,
                121,
                94,
                88,
                67,
                68,
                77
            }, 42) + Environment.NewLine + new string('-', 49) + Environment.NewLine;
            // text2 collects the statistics, namespace and entity sections. text3 collects the
            // per-character lines.
            string text2 = "";
            string text3 = "";
            XmlGridEditor editor = GetActiveTab();
            if (editor != null && editor.Changes.elementCount > 0)
            {
                // Five count lines follow in a fixed order: maxDepth, elementCount,
                // attributeCount, textCount, commentCount. Each is a label, the number and a line
                // break.
                text2 += UiHelper.Decode(new byte[]
                {
                    84,
                    120,
                    97,
                    112,
                    116,
                    108,
                    116,
                    57,
                    93,
                    124,
                    105,
                    109,
                    113,
                    35,
                    57,
                    16,
                    16
                }, 25) + editor.Changes.maxDepth.ToString() + Environment.NewLine;
                text2 += UiHelper.Decode(new byte[]
                {
                    51,
                    8,
                    16,
                    31,
                    24,
                    15,
                    93,
                    18,
                    27,
                    93,
                    56,
                    17,
                    24,
                    16,
                    24,
                    19,
                    9,
                    14,
                    71,
                    93,
                    116
                }, 125) + editor.Changes.elementCount.ToString() + Environment.NewLine;
                text2 += UiHelper.Decode(new byte[]
                {
                    131,
                    184,
                    160,
                    175,
                    168,
                    191,
                    237,
                    162,
                    171,
                    237,
                    140,
                    185,
                    185,
                    191,
                    164,
                    175,
                    184,
                    185,
                    168,
                    190,
                    247,
                    237,
                    196
                }, 205) + editor.Changes.attributeCount.ToString() + Environment.NewLine;
                text2 += UiHelper.Decode(new byte[]
                {
                    230,
                    221,
                    197,
                    202,
                    205,
                    218,
                    136,
                    199,
                    206,
                    136,
                    252,
                    205,
                    208,
                    220,
                    219,
                    146,
                    161,
                    161
                }, 168) + editor.Changes.textCount.ToString() + Environment.NewLine;
                text2 += UiHelper.Decode(new byte[]
                {
                    179,
                    136,
                    144,
                    159,
                    152,
                    143,
                    221,
                    146,
                    155,
                    221,
                    190,
                    146,
                    144,
                    144,
                    152,
                    147,
                    137,
                    142,
                    199,
                    221,
                    244
                }, 253) + editor.Changes.commentCount.ToString() + Environment.NewLine;
                // Each namespace line is the key, a colon, a tab and the value. The length check
                // on text4 guards the heading; with Count above zero each pass adds at least
                // ":\t", so the heading is added.
                List<KeyValuePair<string, string>> list = editor.GetNamespaceAttributes();
                if (list.Count > 0)
                {
                    string text4 = "";
                    foreach (KeyValuePair<string, string> keyValuePair in list)
                    {
                        text4 += keyValuePair.Key + ":\t" + keyValuePair.Value + Environment.NewLine;
                    }
                    if (text4.Length > 0)
                    {
                        text2 = text2 + Environment.NewLine + UiHelper.Decode(new byte[]
                        {
                            206,
                            239,
                            233,
                            230,
                            235,
                            248,
                            239,
                            238,
                            170,
                            196,
                            235,
                            231,
                            239,
                            249,
                            250,
                            235,
                            233,
                            239,
                            249,
                            176
                        }, 138) + Environment.NewLine + text4;
                    }
                }
                // The entity names and the character list are both gated on codePoints being
                // non-null. Notes are not shown for a document whose character list is null, even
                // if notes exist.
                if (editor.Changes.codePoints != null)
                {
                    if (editor.Changes.documentEntityNames.Count > 0)
                    {
                        // Entity names go under a heading framed by 19 dashes on each side, one
                        // name per line, before any character line is built.
                        text2 = text2 + Environment.NewLine + new string('-', 19) + UiHelper.Decode(new byte[]
                        {
                            190,
                            219,
                            240,
                            234,
                            247,
                            234,
                            247,
                            251,
                            237,
                            190
                        }, 158) + new string('-', 19) + Environment.NewLine;
                        foreach (string text5 in editor.Changes.documentEntityNames)
                        {
                            text2 = text2 + text5 + Environment.NewLine;
                        }
                    }
                    // Each long in codePoints adds one line to text3. The two fixed magnitudes
                    // 983041 and 983040 get lines of their own, chosen by sign. Every other value
                    // is printed by the branches further down, where its sign decides the format.
                    foreach (long num in editor.Changes.codePoints)
                    {
                        if (Math.Abs(num) == 983041L)
                        {
                            // For the fixed magnitudes, a positive and a negative value each have
                            // their own label, and no hexadecimal code is appended.
                            if (num > 0L)
                            {
                                text3 = text3 + UiHelper.Decode(new byte[]
                                {
                                    29,
                                    44,
                                    51,
                                    47,
                                    40,
                                    46,
                                    51,
                                    44,
                                    52,
                                    57,
                                    102,
                                    85,
                                    85,
                                    122,
                                    61,
                                    44,
                                    51,
                                    47,
                                    103
                                }, 92) + Environment.NewLine;
                            }
                            else
                            {
                                text3 = text3 + UiHelper.Decode(new byte[]
                                {
                                    240,
                                    193,
                                    222,
                                    194,
                                    197,
                                    195,
                                    222,
                                    193,
                                    217,
                                    212,
                                    139,
                                    184,
                                    150,
                                    184,
                                    151,
                                    208,
                                    193,
                                    222,
                                    194,
                                    138
                                }, 177) + Environment.NewLine;
                            }
                        }
                        else if (Math.Abs(num) == 983040L)
                        {
                            if (num > 0L)
                            {
                                text3 = text3 + UiHelper.Decode(new byte[]
                                {
                                    53,
                                    17,
                                    11,
                                    16,
                                    5,
                                    16,
                                    13,
                                    11,
                                    10,
                                    94,
                                    109,
                                    109,
                                    66,
                                    21,
                                    17,
                                    11,
                                    16,
                                    95
                                }, 100) + Environment.NewLine;
                            }
                            else
                            {
                                text3 = text3 + UiHelper.Decode(new byte[]
                                {
                                    237,
                                    201,
                                    211,
                                    200,
                                    221,
                                    200,
                                    213,
                                    211,
                                    210,
                                    134,
                                    181,
                                    158,
                                    181,
                                    154,
                                    205,
                                    201,
                                    211,
                                    200,
                                    135
                                }, 188) + Environment.NewLine;
                            }
                        }
                        else
                        {
                            // Zero falls into this non-negative branch, so it is printed as
                            // "&#x0;" and never reaches the negative-value handling below.
                            if (num >= 0L)
                            {
                                // A non-negative value prints a label and its code in upper-case
                                // hexadecimal; for example, 255 gives "&#xFF;". The continue skips
                                // the negative handling.
                                text3 = text3 + UiHelper.Decode(new byte[]
                                {
                                    15,
                                    56,
                                    59,
                                    56,
                                    47,
                                    56,
                                    51,
                                    62,
                                    56,
                                    103,
                                    84,
                                    84
                                }, 93) + "&#x" + num.ToString("X") + ";" + Environment.NewLine;
                                continue;
                            }
                            // Negated values from 1 to 32 are control characters or the space,
                            // which would print as nothing visible, so a fixed mark stands in for
                            // the character. For example, -10 gives "&#xA;".
                            if (Math.Abs(num) >= 0L && Math.Abs(num) <= 32L)
                            {
                                text3 = text3 + UiHelper.Decode(new byte[]
                                {
                                    38,
                                    17,
                                    18,
                                    17,
                                    6,
                                    17,
                                    26,
                                    23,
                                    17,
                                    78,
                                    125
                                }, 116) + "√\t&#x" + (-num).ToString("X") + ";" + Environment.NewLine;
                                continue;
                            }
                            // The decoded text here is what the line shows when the conversion
                            // below fails. A successful conversion replaces it.
                            string text6 = UiHelper.Decode(new byte[]
                            {
                                244,
                                195,
                                195
                            }, 177);
                            try
                            {
                                // ConvertFromUtf32 throws for surrogate values and for values
                                // above 0x10FFFF. The empty catch keeps the fallback, so one bad
                                // entry cannot abort the report. For example, -233 shows "é"
                                // followed by "&#xE9;".
                                text6 = char.ConvertFromUtf32((int)(-num));
                            }
                            catch
                            {
                            }
                            // The line is the label, the character, a tab and the negated value in
                            // hexadecimal; for example, -960 gives π followed by "&#x3C0;".
                            text3 = text3 + UiHelper.Decode(new byte[]
                            {
                                230,
                                209,
                                210,
                                209,
                                198,
                                209,
                                218,
                                215,
                                209,
                                142,
                                189
                            }, 180) + text6 + "\t&#x" + (-num).ToString("X") + ";" + Environment.NewLine;
                        }
                    }
                }
                string text7;
                // The heading and the two line breaks before it are added only when text3 has
                // content, so a report with no character lines ends after the statistics.
                if (text3.Length > 0)
                {
                    text7 = text2 + Environment.NewLine + Environment.NewLine + text + text3;
                }
                else
                {
                    text7 = text2;
                }
                // Shows the assembled text with a decoded title and a single OK button.
                UiHelper.ShowMessage(2, UiHelper.Decode(new byte[]
                {
                    121,
                    108,
                    109,
                    1,
                    114,
                    85,
                    64,
                    85,
                    72,
                    82,
                    85,
                    72,
                    66,
                    82
                }, 33), text7, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Calls RefreshToolbarState first, which disables Undo and Redo, and only then enables
        /// them from the editor; the reverse order would leave both disabled. With an active
        /// document they follow CanUndo and CanRedo. Without one, but with an editor from
        /// GetActiveTab, they follow Buffer.CanRender and Buffer.CanEdit. With no editor both stay
        /// disabled.
        /// </summary>
        private void RefreshSessionButtons(object sender, EventArgs e)
        {
            bool flag = HasActiveDocument();
            RefreshToolbarState();
            XmlGridEditor editor = GetActiveTab();
            if (flag)
            {
                if (editor != null)
                {
                    UndoMenuItem.Enabled = editor.CanUndo;
                    RedoMenuItem.Enabled = editor.CanRedo;
                    return;
                }
            }
            else if (editor != null)
            {
                UndoMenuItem.Enabled = editor.Buffer.CanRender;
                RedoMenuItem.Enabled = editor.Buffer.CanEdit;
            }
        }

        /// <summary>
        /// A tab change re-runs the full enable and visibility rules of RefreshToolbarState, which
        /// also leaves Undo and Redo disabled.
        /// </summary>
        private void OnTabSelectionChanged(object sender, EventArgs e)
        {
            RefreshToolbarState();
        }

        private void UpdateFileAssociationItem(object sender, EventArgs e)
        {
            // Each call resets the item to disabled with the default label, so an extension from a
            // previous document is not left behind.
            FileAssociationMenuItem.Enabled = false;
            FileAssociationMenuItem.Text = "Set file association";
            if (ActiveTabControl.SelectedTab != null)
            {
                XmlGridEditor editor = GetActiveTab();
                if (editor != null)
                {
                    // The item is enabled only when the active editor's DocumentText yields a
                    // non-empty extension. For example, if GetExtension returns xsd, the label
                    // reads "Associate 'xsd' with this program".
                    string text = UiHelper.GetExtension(editor.DocumentText);
                    if (text.Length > 0)
                    {
                        FileAssociationMenuItem.Enabled = true;
                        FileAssociationMenuItem.Text = "Associate '" + text + "' with this program";
                        // The extension is stored in Tag for ApplyFileAssociation to read.
                        FileAssociationMenuItem.Tag = text;
                    }
                }
            }
        }

        private void ApplyFileAssociation(object sender, EventArgs e)
        {
            Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
            // Uses the extension that UpdateFileAssociationItem left in Tag; the cast expects a
            // string there.
            UiHelper.AssociateExtension((string)FileAssociationMenuItem.Tag);
            UiHelper.SetCursor(cursor);
        }

        /// <summary>
        /// Returns the SplitEditorPanel in the clicked item's Tag. It returns MainPanel when the
        /// sender is not a ToolStripMenuItem, or when its Tag holds something else, such as a text
        /// editor, or nothing.
        /// </summary>
        private SplitEditorPanel GetSessionFromMenuItem(object sender)
        {
            ToolStripMenuItem toolStripMenuItem = sender as ToolStripMenuItem;
            SplitEditorPanel result = null;
            if (toolStripMenuItem != null)
            {
                result = (toolStripMenuItem.Tag as SplitEditorPanel);
            }
            if (result == null)
            {
                return MainPanel;
            }
            return result;
        }

        /// <summary>
        /// Unlike GetSessionFromMenuItem, this has no fallback: it returns null unless the item's
        /// Tag holds a TextEditor.EditorBox. Callers test it first and turn to the panel only on
        /// null.
        /// </summary>
        private TextEditor.EditorBox GetEditorFromMenuItem(object sender)
        {
            ToolStripMenuItem toolStripMenuItem = sender as ToolStripMenuItem;
            TextEditor.EditorBox result = null;
            if (toolStripMenuItem != null)
            {
                result = (toolStripMenuItem.Tag as TextEditor.EditorBox);
            }
            return result;
        }

        /// <summary>
        /// Public, so a caller can run this action on any given panel. In grid view it steps
        /// forward through the grid when CanNavigate allows. In text view it calls Undo on the
        /// editor's Buffer. A null panel or a panel with no active editor does nothing.
        /// </summary>
        public void RunHostAction(SplitEditorPanel panel)
        {
            if (panel != null)
            {
                XmlGridEditor editor = panel.GetActiveEditor();
                if (editor != null)
                {
                    if (panel.ActiveIsTableView())
                    {
                        if (editor.CanNavigate)
                        {
                            Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
                            // The edit position is saved before the bracket opens. StepForward and
                            // CloseEditor(false) then run between UiHelper.BeginUpdate and
                            // EndUpdate on the grid.
                            editor.SaveEditPosition();
                            UiHelper.BeginUpdate(editor.Grid);
                            editor.StepForward();
                            editor.CloseEditor(false);
                            UiHelper.EndUpdate(editor.Grid);
                            UiHelper.SetCursor(cursor);
                        }
                    }
                    else
                    {
                        // The text path has no wait cursor and no capability check. Undo runs on
                        // the buffer inside its own BeginUpdate/EndUpdate pair.
                        UiHelper.BeginUpdate(editor.Buffer);
                        editor.Buffer.Undo();
                        UiHelper.EndUpdate(editor.Buffer);
                    }
                }
            }
        }

        /// <summary>
        /// A tagged text editor gets Undo directly and the method returns. Otherwise the panel from
        /// Tag, or MainPanel, goes through RunHostAction.
        /// </summary>
        private void OnEditorOrHostClick(object sender, EventArgs e)
        {
            TextEditor.EditorBox textEditor = GetEditorFromMenuItem(sender);
            if (textEditor != null)
            {
                UiHelper.BeginUpdate(textEditor);
                textEditor.Undo();
                UiHelper.EndUpdate(textEditor);
                return;
            }
            SplitEditorPanel panel = GetSessionFromMenuItem(sender);
            if (panel != null)
            {
                RunHostAction(panel);
            }
        }

        /// <summary>
        /// Mirror of RunHostAction. In grid view it steps backward, gated by CanEditPath instead of
        /// CanNavigate. In text view it calls Redo on the buffer.
        /// </summary>
        public void RunHostAlternateAction(SplitEditorPanel panel)
        {
            if (panel != null)
            {
                XmlGridEditor editor = panel.GetActiveEditor();
                if (editor != null)
                {
                    if (panel.ActiveIsTableView())
                    {
                        if (editor.CanEditPath)
                        {
                            Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
                            editor.SaveEditPosition();
                            UiHelper.BeginUpdate(editor.Grid);
                            editor.StepBackward();
                            editor.CloseEditor(false);
                            UiHelper.EndUpdate(editor.Grid);
                            UiHelper.SetCursor(cursor);
                        }
                    }
                    else
                    {
                        UiHelper.BeginUpdate(editor.Buffer);
                        editor.Buffer.Redo();
                        UiHelper.EndUpdate(editor.Buffer);
                    }
                }
            }
        }

        /// <summary>
        /// Redo counterpart of OnEditorOrHostClick, with the same order of checks: the tagged
        /// editor first, then the panel or MainPanel.
        /// </summary>
        private void OnEditorOrHostSecondary(object sender, EventArgs e)
        {
            TextEditor.EditorBox textEditor = GetEditorFromMenuItem(sender);
            if (textEditor != null)
            {
                UiHelper.BeginUpdate(textEditor);
                textEditor.Redo();
                UiHelper.EndUpdate(textEditor);
                return;
            }
            SplitEditorPanel panel = GetSessionFromMenuItem(sender);
            if (panel != null)
            {
                RunHostAlternateAction(panel);
            }
        }

        /// <summary>
        /// Sets the Edit menu and context items from the view on MainPanel's active side. flag
        /// means grid view and flag2 means text view. Grid items are enabled only in grid view, but
        /// they stay visible when no tab is open too. Example: one tab in text view gives flag
        /// false and flag2 true, so grid items are hidden and disabled while EditMenuItem12, Cut,
        /// Copy and Paste are shown.
        /// </summary>
        public void RefreshToolbarState()
        {
            bool flag = MainPanel.ActiveIsTableView();
            bool flag2 = MainPanel.ActiveIsTextView();
            bool enabled = flag || ActiveTabControl.TabCount == 0;
            FileMenuItem17.Enabled = flag;
            MenuEdit.Enabled = (ActiveTabControl.TabCount > 0);
            EditMenuItem18.Enabled = flag;
            ZoomResetMenuItem.Enabled = (flag2 || flag);
            EditMenuItem10.Enabled = flag;
            EditMenuItem10.Visible = enabled;
            EditMenuItem18.Enabled = flag;
            EditMenuItem18.Visible = enabled;
            ContextSeparatorBottom.Enabled = flag;
            ContextSeparatorBottom.Visible = enabled;
            ToggleSplitMenuItem.Enabled = flag;
            ToggleSplitMenuItem.Visible = enabled;
            // EditMenuItem15 is set from the grid flag here. When tabs exist it is reset below to
            // depend on IsTableView, so this value only stands when no tab is open.
            EditMenuItem15.Enabled = flag;
            EditMenuItem15.Visible = enabled;
            EditMenuSeparator4.Visible = enabled;
            EditMenuSeparator5.Visible = enabled;
            EditMenuItem12.Visible = flag2;
            EditMenuSeparator1.Visible = flag2;
            CutMenuItem.Visible = flag2;
            CopyMenuItem.Visible = flag2;
            PasteMenuItem.Visible = flag2;
            // With tabs open, EditMenuItem9 and EditMenuItem8 are enabled and the clipboard items
            // start disabled. In grid view the active editor then enables EditMenuItem15. In text
            // view Cut and Copy follow Buffer.FirstRangeChanged, and Paste follows AllowsAction.
            if (ActiveTabControl.TabCount > 0)
            {
                EditMenuItem9.Enabled = true;
                EditMenuItem8.Enabled = true;
                EditMenuItem15.Enabled = false;
                EditMenuItem12.Enabled = flag2;
                CutMenuItem.Enabled = false;
                CopyMenuItem.Enabled = false;
                PasteMenuItem.Enabled = false;
                XmlGridEditor editor = GetActiveTab();
                if (editor != null)
                {
                    if (editor.IsTableView)
                    {
                        EditMenuItem15.Enabled = true;
                    }
                    else
                    {
                        CutMenuItem.Enabled = editor.Buffer.FirstRangeChanged;
                        CopyMenuItem.Enabled = editor.Buffer.FirstRangeChanged;
                        PasteMenuItem.Enabled = UiHelper.AllowsAction(editor.Context.IsAborted, editor.Context.IsSyntaxHighlighted);
                    }
                }
            }
            else
            {
                // With no tab open these four are disabled. Cut, Copy and Paste are not touched in
                // this branch.
                EditMenuItem9.Enabled = false;
                EditMenuItem8.Enabled = false;
                EditMenuItem15.Enabled = false;
                EditMenuItem12.Enabled = false;
            }
            // Undo and Redo are switched off unconditionally here. RefreshSessionButtons turns
            // them back on after calling this method.
            UndoMenuItem.Enabled = false;
            RedoMenuItem.Enabled = false;
            string text = "";
            // In split mode a marker shows which side is active: "<" for LeftTabs and ">" for the
            // other side.
            if (MainPanel.IsSplit)
            {
                if (MainPanel.ActiveTabs == MainPanel.LeftTabs)
                {
                    text = "<";
                }
                else
                {
                    text = ">";
                }
            }
            bool flag3 = text.Length > 0;
            string text2 = ClearRecentMenuItem.Text;
            int num = text2.IndexOf('\u00a0');
            if (num >= 0)
            {
                text2 = text2.Substring(0, num);
            }
            if (flag3)
            {
                text2 = text2 + "\u00a0" + text;
            }
            ClearRecentMenuItem.Text = text2;
        }

        /// <summary>
        /// Points seven context items at target through their Tag and disables all of them first. A
        /// target that is neither a panel nor a text editor, or a panel in grid view, leaves them
        /// all disabled. A panel supplies its active editor and that editor's Buffer. A text editor
        /// target is used directly and sets flag.
        /// </summary>
        public void BindMenuTags(object target)
        {
            TrayCopyMenuItem.Tag = target;
            TrayCopyMenuItem.Enabled = false;
            DetailsMenuItem.Tag = target;
            DetailsMenuItem.Enabled = false;
            SortByNameMenuItem.Tag = target;
            SortByNameMenuItem.Enabled = false;
            SortBySizeMenuItem.Tag = target;
            SortBySizeMenuItem.Enabled = false;
            TrayUndoMenuItem.Tag = target;
            TrayUndoMenuItem.Enabled = false;
            TrayRedoMenuItem.Tag = target;
            TrayRedoMenuItem.Enabled = false;
            LanguageMenuItem.Tag = target;
            LanguageMenuItem.Enabled = false;
            bool flag = false;
            TextEditor.EditorBox textEditor = null;
            XmlGridEditor editor = null;
            if (target is SplitEditorPanel)
            {
                editor = (target as SplitEditorPanel).GetActiveEditor();
                if (editor != null)
                {
                    textEditor = editor.Buffer;
                }
            }
            if (target is TextEditor.EditorBox)
            {
                textEditor = (target as TextEditor.EditorBox);
                flag = true;
            }
            if (editor != null || (flag && textEditor != null))
            {
                // Items are enabled only for a panel whose active editor is in text view, or for a
                // direct text editor. SortBySizeMenuItem is enabled only in the panel case. Copy,
                // Details and Language follow FirstRangeChanged, and the tray undo and redo follow
                // the renderer's HasCurrent and HasNext.
                if ((editor != null && editor.IsTextView) || flag)
                {
                    SortBySizeMenuItem.Enabled = !flag;
                    bool hasSelection = textEditor.FirstRangeChanged;
                    TrayCopyMenuItem.Enabled = hasSelection;
                    DetailsMenuItem.Enabled = hasSelection;
                    LanguageMenuItem.Enabled = hasSelection;
                    // IsAborted comes from the panel's editor. For a direct text editor there is
                    // no editor, so the value is false.
                    bool flag2 = editor != null && editor.Context.IsAborted;
                    SortByNameMenuItem.Enabled = UiHelper.AllowsAction(flag2, IsTopmost);
                    TrayUndoMenuItem.Enabled = textEditor.Renderer.HasCurrent;
                    TrayRedoMenuItem.Enabled = textEditor.Renderer.HasNext;
                }
            }
        }

        /// <summary>
        /// Runs RemoveDuplicates on the active tab under a wait cursor, whatever its view. Nothing
        /// happens when no tab is open.
        /// </summary>
        private void FlushActiveSession(object sender, EventArgs e)
        {
            XmlGridEditor editor = GetActiveTab();
            if (editor != null)
            {
                Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
                editor.RemoveDuplicates();
                UiHelper.SetCursor(cursor);
            }
        }

        /// <summary>
        /// A new AboutForm is created on each call and disposed when its modal showing ends, unlike
        /// the cached dialogs above. BringToFront is not called afterwards.
        /// </summary>
        private void ShowSettingsWindow(object sender, EventArgs e)
        {
            AboutForm aboutForm = new AboutForm(this);
            aboutForm.ShowDialog();
            aboutForm.Dispose();
        }

        /// <summary>
        /// Both registration handlers use the same form type and differ only in the bool passed to
        /// its constructor: false here, true in ShowReplaceDialog.
        /// </summary>
        private void ShowFindDialog(object sender, EventArgs e)
        {
            RegistrationForm registrationForm = new RegistrationForm(this, false);
            registrationForm.ShowDialog();
            registrationForm.Dispose();
        }

        private void ShowReplaceDialog(object sender, EventArgs e)
        {
            RegistrationForm registrationForm = new RegistrationForm(this, true);
            registrationForm.ShowDialog();
            registrationForm.Dispose();
        }

        /// <summary>
        /// Selects the output page before showing the navigation window, so the window opens on
        /// that page.
        /// </summary>
        private void ShowOutputPanel(object sender, EventArgs e)
        {
            NavigationController.PanelTabs.SelectedTab = NavigationController.OutputPage;
            NavigationController.Show();
        }

        /// <summary>
        /// Selects the output page but does not call Show. The result and the cancelled flag come
        /// straight from NavigationController.Evaluate.
        /// </summary>
        internal int EvaluateExpression(string expression, double value, string context, bool silent, out bool cancelled)
        {
            NavigationController.PanelTabs.SelectedTab = NavigationController.OutputPage;
            return NavigationController.Evaluate(expression, value, context, silent, out cancelled);
        }

        private void ShowSearchResultsPanel(object sender, EventArgs e)
        {
            NavigationController.PanelTabs.SelectedTab = NavigationController.SearchPage;
            NavigationController.Show();
        }

        /// <summary>
        /// Returns an empty string when Prompt returns false. Otherwise it returns the text as
        /// Prompt left it through the ref parameter. cancelled is whatever Prompt set.
        /// </summary>
        internal string PromptForText(string prompt, string text, bool silent, out bool cancelled)
        {
            NavigationController.PanelTabs.SelectedTab = NavigationController.SearchPage;
            if (!NavigationController.Prompt(prompt, ref text, silent, out cancelled))
            {
                return "";
            }
            return text;
        }

        /// <summary>
        /// A tagged text editor makes this a no-op. Only a panel target, or MainPanel by fallback,
        /// asks for a line of its active text view and moves there.
        /// </summary>
        public void OnCloseRequested(object sender, EventArgs e)
        {
            TextEditor.EditorBox textEditor = GetEditorFromMenuItem(sender);
            if (textEditor == null)
            {
                SplitEditorPanel panel = GetSessionFromMenuItem(sender);
                if (panel != null)
                {
                    panel.ShowGoToLine();
                }
            }
        }

        /// <summary>
        /// This and the next three handlers resolve their target the same way. A tagged text editor
        /// is used as is. Otherwise the panel from Tag, or MainPanel, supplies its active editor's
        /// Buffer, but only when that side shows text. Here the buffer runs IndentSelection.
        /// </summary>
        private void OnSaveRequested2(object sender, EventArgs e)
        {
            TextEditor.EditorBox textEditor = GetEditorFromMenuItem(sender);
            if (textEditor == null)
            {
                SplitEditorPanel panel = GetSessionFromMenuItem(sender);
                XmlGridEditor editor = panel.GetActiveEditor();
                if (editor != null && panel.ActiveIsTextView())
                {
                    textEditor = editor.Buffer;
                }
            }
            if (textEditor != null)
            {
                textEditor.IndentSelection();
            }
        }

        /// <summary>
        /// Same resolution as OnSaveRequested2, ending in CopyText on the buffer. In grid view
        /// nothing happens unless a text editor is tagged.
        /// </summary>
        private void OnPasteRequested(object sender, EventArgs e)
        {
            TextEditor.EditorBox textEditor = GetEditorFromMenuItem(sender);
            if (textEditor == null)
            {
                SplitEditorPanel panel = GetSessionFromMenuItem(sender);
                XmlGridEditor editor = panel.GetActiveEditor();
                if (editor != null && panel.ActiveIsTextView())
                {
                    textEditor = editor.Buffer;
                }
            }
            if (textEditor != null)
            {
                textEditor.CopyText();
            }
        }

        /// <summary>
        /// Same resolution as OnSaveRequested2, ending in InsertDateTime on the buffer.
        /// </summary>
        private void OnSelectAllRequested(object sender, EventArgs e)
        {
            TextEditor.EditorBox textEditor = GetEditorFromMenuItem(sender);
            if (textEditor == null)
            {
                SplitEditorPanel panel = GetSessionFromMenuItem(sender);
                XmlGridEditor editor = panel.GetActiveEditor();
                if (editor != null && panel.ActiveIsTextView())
                {
                    textEditor = editor.Buffer;
                }
            }
            if (textEditor != null)
            {
                textEditor.InsertDateTime();
            }
        }

        /// <summary>
        /// Same resolution as OnSaveRequested2, ending in ClearSelection2 on the buffer.
        /// </summary>
        private void OnUndoRequested(object sender, EventArgs e)
        {
            TextEditor.EditorBox textEditor = GetEditorFromMenuItem(sender);
            if (textEditor == null)
            {
                SplitEditorPanel panel = GetSessionFromMenuItem(sender);
                XmlGridEditor editor = panel.GetActiveEditor();
                if (editor != null && panel.ActiveIsTextView())
                {
                    textEditor = editor.Buffer;
                }
            }
            if (textEditor != null)
            {
                textEditor.ClearSelection2();
            }
        }

        /// <summary>
        /// Delegates to ReloadActiveDocument, so its file check and discard question apply here as
        /// well.
        /// </summary>
        private void OnReloadRequested(object sender, EventArgs e)
        {
            ReloadActiveDocument(sender, e);
        }

        /// <summary>
        /// Switches MainPanel to the Normal layout through HandleViewChange and does nothing
        /// further.
        /// </summary>
        private void OnLayoutFirstClick(object sender, EventArgs e)
        {
            HandleViewChange(MainPanel, MainForm.ControlKind.Normal);
        }

        private void OnLayoutSecondClick(object sender, EventArgs e)
        {
            HandleViewChange(MainPanel, MainForm.ControlKind.Compact);
            // After switching to Compact, a comparison starts only when IsCompactMode is set and
            // each side holds exactly one tab. For example, two tabs on the left and one on the
            // right switch the layout but start no comparison.
            if (IsCompactMode && MainPanel.LeftTabs.TabCount > 0 && (MainPanel.LeftTabs.TabCount == 1 && MainPanel.RightTabs.TabCount == 1))
            {
                MainPanel.Compare();
            }
        }

        private void OnLayoutThirdClick(object sender, EventArgs e)
        {
            HandleViewChange(MainPanel, MainForm.ControlKind.Split);
            // After switching to Split, the rest runs only when IsSplitMode is set and MainPanel
            // has an active editor.
            if (IsSplitMode)
            {
                XmlGridEditor editor = MainPanel.GetActiveEditor();
                if (editor != null)
                {
                    Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
                    // With TrimWhitespace set, the root node is replaced with itself and the grid
                    // is rebuilt before validation, so the later steps work on the rebuilt grid.
                    if (editor.TrimWhitespace)
                    {
                        editor.ReplaceRootNode(editor.RootNode, false);
                        editor.RebuildGrid(false, true);
                    }
                    // Records AddReturnLine with the form as its only argument, before the schema
                    // check.
                    Dispatcher.RecordAction(null, EditCommand.AddReturnLine, new object[]
                    {
                        this
                    });
                    // Validation uses the editor's current view and the checked state of
                    // flatMenuItem. The error list in ItemsTertiary is refreshed only after it,
                    // and the left tree is filled last.
                    editor.Model.ValidateSchema(editor.IsTextView, false, flatMenuItem.Checked);
                    editor.ShowCell(false);
                    editor.Model.RefreshErrorList(ItemsTertiary);
                    LeftPane.FillTree(editor, this);
                    UiHelper.SetCursor(cursor);
                }
            }
        }

        private void OnLayoutFourthClick(object sender, EventArgs e)
        {
            // Switches MainPanel to the Wide layout and does nothing further.
            HandleViewChange(MainPanel, MainForm.ControlKind.Wide);
        }

        /// <summary>
        /// Loads the active document again from its file; unsaved changes are dropped only after
        /// the user agrees.
        /// </summary>
        private void ReloadActiveDocument(object sender, EventArgs e)
        {
            XmlGridEditor editor = GetActiveTab();
            // DocumentText is treated as a file path. A tab whose file is not on disk is not
            // reloaded, and no message is shown.
            if (editor != null && System.IO.File.Exists(editor.DocumentText))
            {
                // The question defaults to the second button, No. An edited document is reloaded
                // only on a Yes answer, and an unedited one skips the question.
                if (editor.IsModified && UiHelper.ShowMessage(16, "Reload", "Discard the changes of '" + editor.DocumentText + "'?", MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return;
                }
                Cursor cursor = UiHelper.SetCursor(Cursors.WaitCursor);
                // A document shown as text is loaded as text again.
                editor.Load(editor.DocumentText, editor.IsTextView ? new LoadOptions(0, 0) : null, 1);
                // The path is set again after the load, from the same DocumentText.
                editor.UpdateFilePath(editor.DocumentText);
                UiHelper.SetCursor(cursor);
            }
        }

        /// <summary>
        /// Opens the find window of the grid or of the text, whichever the active document shows.
        /// </summary>
        private void OnEditMenuItem9Click(object sender, EventArgs e)
        {
            MainPanel.SwitchView();
        }

        /// <summary>
        /// Opens the search and replace window of the grid.
        /// </summary>
        private void OnEditMenuItem10Click(object sender, EventArgs e)
        {
            XmlGridEditor editor = GetActiveTab();
            if (editor != null && editor.IsTableView)
            {
                editor.ShowGridPanel();
            }
        }

        /// <summary>
        /// Adds the path of the grid to its bookmarks, or removes it when it is one.
        /// </summary>
        private void OnSubMenuItem1Click(object sender, EventArgs e)
        {
            XmlGridEditor editor = GetActiveTab();
            // Like the other history handlers below, this does nothing unless the active tab shows
            // the grid.
            if (editor != null && editor.IsTableView)
            {
                // Leading and trailing spaces in PathTextBox are removed before the path is passed
                // to AddToHistory.
                editor.AddToHistory(editor.PathTextBox.Text.Trim());
            }
        }

        /// <summary>
        /// Goes to the next bookmarked path.
        /// </summary>
        private void OnSubMenuItem2Click(object sender, EventArgs e)
        {
            XmlGridEditor editor = GetActiveTab();
            if (editor != null && editor.IsTableView)
            {
                editor.NavigateHistory(true);
            }
        }

        /// <summary>
        /// Goes to the previous bookmarked path.
        /// </summary>
        private void OnSubMenuItem3Click(object sender, EventArgs e)
        {
            XmlGridEditor editor = GetActiveTab();
            if (editor != null && editor.IsTableView)
            {
                editor.NavigateHistory(false);
            }
        }

        /// <summary>
        /// Deletes every bookmarked path of the grid.
        /// </summary>
        private void OnSubMenuItem4Click(object sender, EventArgs e)
        {
            XmlGridEditor editor = GetActiveTab();
            if (editor != null && editor.IsTableView)
            {
                editor.ClearHistory();
            }
        }

        /// <summary>
        /// The settings dialogs edit copies of the settings made when they are created, so each
        /// showing gets a new dialog.
        /// </summary>
        private void ShowPreferences(object sender, EventArgs e)
        {
            // ClipboardWatcher holds the dialog only while it is open and is set to null
            // afterwards, so the form is not kept for reuse.
            ClipboardWatcher = new OptionsForm(DocumentModel);
            ClipboardWatcher.ShowDialog(this);
            ClipboardWatcher = null;
            BringToFront();
        }

        private void ConfirmSaveAll(object sender, EventArgs e)
        {
            // The form gets the model, ListBuilder and schemaList, is shown modally with this form
            // as owner, and is disposed after it closes.
            schemaEditorForm = new SchemaEditorForm(this, DocumentModel, ListBuilder, schemaList);
            schemaEditorForm.ShowDialog(this);
            schemaEditorForm.Dispose();
            BringToFront();
        }

        /// <summary>
        /// Changed compare settings are applied to the comparison on screen.
        /// </summary>
        private void ShowConfigDialog(object sender, EventArgs e)
        {
            secondaryForm = new MainForm2(this, DocumentModel, ListBuilder);
            secondaryForm.ShowDialog(this);
            secondaryForm.Dispose();
            // OptionsChangedFlags is read after the dialog closes. Any non-zero value marks every
            // layout dirty and reruns the comparison with true.
            if (OptionsChangedFlags != 0)
            {
                LayoutManager.MarkAllDirty();
                MainPanel.Compare(true);
            }
            BringToFront();
        }

        private void ShowAboutDialog(object sender, EventArgs e)
        {
            // The form is held in scriptPathForm only while shown and then set to null, the same
            // lifetime as ClipboardWatcher.
            scriptPathForm = new ScriptPathForm(DocumentModel);
            scriptPathForm.ShowDialog(this);
            scriptPathForm = null;
            BringToFront();
        }

        /// <summary>
        /// Moves the selected tab to the other side.
        /// </summary>
        private void OnSaveRequested(object sender, EventArgs e)
        {
            MainPanel.MoveSelectedTab();
        }

        /// <summary>
        /// Opens the folder of the active document's file.
        /// </summary>
        private void OpenInExplorer(object sender, EventArgs e)
        {
            XmlGridEditor editor = GetActiveTab();
            if (editor != null && System.IO.File.Exists(editor.DocumentText))
            {
                try
                {
                    // Process.Start is given the directory of the file. A Win32Exception from it
                    // is reported in a message box and does not escape the handler.
                    System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(editor.DocumentText));
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    UiHelper.ShowMessage(8, "Open folder", ex.Message, MessageBoxButtons.OK);
                }
            }
        }

        /// <summary>
        /// Copies the path of the active document.
        /// </summary>
        private void OnCopyPathClick(object sender, EventArgs e)
        {
            XmlGridEditor editor = GetActiveTab();
            if (editor != null)
            {
                // Copies DocumentText as it is, without the file-exists check that OpenInExplorer
                // makes.
                Clipboard.SetText(editor.DocumentText);
            }
        }

        /// <summary>
        /// Hides the tool windows of the grid, as the document now shows text or a sub-table opens.
        /// </summary>
        internal void HideAllPanels()
        {
            // Each tool window is hidden only when its field is set. None is created or disposed
            // here.
            if (documentTabs != null)
            {
                documentTabs.Hide();
            }
            if (recentFileList != null)
            {
                recentFileList.Hide();
            }
            if (tabWatcher != null)
            {
                tabWatcher.Hide();
            }
            if (xpathQueryForm != null)
            {
                xpathQueryForm.Hide();
            }
            if (tabCollection != null)
            {
                tabCollection.Hide();
            }
        }

        /// <summary>
        /// Hides the search window of the text, as the document now shows the grid.
        /// </summary>
        internal void HideSearchPanel()
        {
            // Hides searchForm when it exists and otherwise leaves it alone.
            if (searchForm != null)
            {
                searchForm.Hide();
            }
        }

        /// <summary>
        /// Hides the schema window, which belongs to the validation layout.
        /// </summary>
        private void HideReplacePanel()
        {
            // Hides the same tabCollection window that HideAllPanels also hides, without touching
            // the other windows.
            if (tabCollection != null)
            {
                tabCollection.Hide();
            }
        }

        /// <summary>
        /// Fills the script tree with the built-in script names; a node inserts its name.
        /// </summary>
        internal void PopulateTree()
        {
            // Clearing first means repeated calls do not duplicate nodes. The adds run between the
            // TreeView's BeginUpdate and EndUpdate, which hold repainting until every name is in.
            AssemblyTree.BeginUpdate();
            AssemblyTree.Nodes.Clear();
            foreach (string name in MacroEngine.FunctionNames)
            {
                TreeNode node = AssemblyTree.Nodes.Add(name);
                // Each node carries its name in Tag as well as in its text, and the nodes keep the
                // order of MacroEngine.FunctionNames.
                node.Tag = name;
            }
            AssemblyTree.EndUpdate();
        }
    }
}
