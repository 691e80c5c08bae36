/*
 * Hosts a list box in a drop-down that offers completions for a grid cell's text editor. ShowAt
 * places and sizes the drop-down, records the grid and editor, copies the item texts and selects
 * the item closest to the editor's text. Keys and clicks in the list then either move the
 * selection, pass typed characters back to the editor, or commit the chosen text to the editor and
 * grid. The keepOpen flag is set on showing and on Escape, and cleared on commit, so the owner can
 * call Reopen at the same place after the list was hidden. ShowAt must run before Reopen,
 * SelectBestMatch or the key handlers, as they use the editor and item copy it sets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using TextEditor;

namespace XmlEditor
{
    [ToolboxItem(false)]
    public class AutoCompleteSource : ToolStripDropDown
    {
        private ToolStripControlHost controlHost;
        private ListBox listBox;
        private EditorBox editor;
        private XmlGridEditor gridEditor;
        /// <summary>
        /// True from ShowAt until a commit. Escape leaves it set, so ShouldReopen and Reopen can
        /// bring the list back.
        /// </summary>
        private bool keepOpen = false;
        private Point showLocation;
        private StringComparer comparer;
        /// <summary>
        /// Copy of the list's string items taken in ShowAt. SelectBestMatch binary-searches it, so
        /// it must be ordered as PrefixComparer orders.
        /// </summary>
        private string[] itemTexts;
        /// <summary>
        /// Set to -1 on showing. Otherwise it is the index recorded by HandleSelectedIndexChanged
        /// or the last click, and HandleListClick commits only when the clicked index equals it.
        /// </summary>
        private int lastSelectedIndex = -1;
        private bool disposed;

        public AutoCompleteSource(ListBox list, StringComparer textComparer)
        {
            comparer = textComparer;
            AutoSize = false;
            DoubleBuffered = true;
            ResizeRedraw = true;
            AutoClose = false;
            Left = 0;
            Top = 0;
            listBox = list;
            listBox.Click += HandleListClick;
            listBox.DoubleClick += HandleListDoubleClick;
            listBox.SelectedIndexChanged += HandleSelectedIndexChanged;
            listBox.PreviewKeyDown += HandlePreviewKeyDown;
            listBox.KeyDown += HandleKeyDown;
            listBox.KeyPress += HandleKeyPress;
            controlHost = new ToolStripControlHost(listBox);
            // Without the drop-down's padding and the host's margin the list lies at the
            // drop-down's top left, as ShowAt places it, and the drop-down, sized to the list,
            // shows all of it.
            Padding = Padding.Empty;
            controlHost.Margin = Padding.Empty;
            MinimumSize = listBox.MinimumSize;
            MaximumSize = listBox.MaximumSize;
            Size = listBox.Size;
            listBox.Location = Point.Empty;
            Items.Add(controlHost);
            // Visible, not Show(x, y), here and where the list opens: under Mono, Show takes the
            // keyboard capture, which Close does not give back, and every key of the main window is
            // dropped while it is held.
            this.Visible = true;
            this.Close();
        }

        /// <summary>
        /// Drops the references to the list, editor, grid and comparer, so IsListShown reports
        /// false afterwards. The disposed flag makes a second call do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    listBox.DoubleClick -= HandleListDoubleClick;
                    listBox.KeyDown -= HandleKeyDown;
                    listBox.KeyPress -= HandleKeyPress;
                    controlHost = null;
                    listBox = null;
                    editor = null;
                    gridEditor = null;
                    comparer = null;
                }

                disposed = true;
                base.Dispose(disposing);
            }
        }

        public bool IsListShown
        {
            get
            {
                if (listBox != null)
                {
                    return this.Visible;
                }
                return false;
            }
        }

        /// <summary>
        /// True when the list is hidden while keepOpen is still set, as after Escape. After a
        /// commit it is false.
        /// </summary>
        public bool ShouldReopen
        {
            get
            {
                return !this.IsListShown && keepOpen;
            }
        }

        public StringComparer TextComparer
        {
            get
            {
                return comparer;
            }
        }

        public string SelectedText
        {
            get
            {
                if (listBox.SelectedIndex >= 0)
                {
                    return listBox.SelectedItem.ToString();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Moves the drop-down to (x, y) and sizes it to the list box, which sits at its top left.
        /// Items added to the list later are not searched until the next ShowAt.
        /// </summary>
        public void ShowAt(XmlGridEditor grid, EditorBox textEditor, int x, int y)
        {
            lastSelectedIndex = -1;
            gridEditor = grid;
            editor = textEditor;

            showLocation = new Point(x, y);
            this.Location = showLocation;
            this.Visible = true;

            listBox.Top = 0;
            listBox.Left = 0;
            this.Size = listBox.Size;
            keepOpen = true;
            itemTexts = listBox.Items.OfType<string>().ToArray();
            SelectBestMatch(editor.PlainText);
        }

        public void FocusList()
        {
            listBox.Focus();
        }

        /// <summary>
        /// Does nothing unless keepOpen is set and the list is hidden. It reuses the location and
        /// editor from ShowAt and reselects from the editor's current text.
        /// </summary>
        public void Reopen()
        {
            if (keepOpen && !IsListShown)
            {
                lastSelectedIndex = -1;
                this.Location = showLocation;
                this.Visible = true;
                SelectBestMatch(editor.PlainText);
            }
        }

        /// <summary>
        /// Passing true clears keepOpen, so the list does not come back. Passing false keeps it
        /// set.
        /// </summary>
        public void DismissList(bool accepted)
        {
            keepOpen = !accepted;
            this.Close();
        }

        /// <summary>
        /// Returns true for Down, Up, Page Up, Page Down, Home and End even when the selection
        /// cannot move. Other keys return false.
        /// </summary>
        public bool HandleNavigationKey(Keys key)
        {
            var handled = false;

            var index = listBox.SelectedIndex;
            var count = listBox.Items.Count;
            // The page step is the number of whole visible rows minus one, capped at count - 1. A
            // 100-pixel list with 16-pixel rows gives 100/16 - 1 = 5; with 3 items, min(2, 5) = 2.
            var pageSize = Math.Max(0, listBox.Height / listBox.ItemHeight - 1);
            pageSize = Math.Min(count - 1, pageSize);

            switch (key)
            {
                case Keys.Down:

                    handled = true;

                    if (index + 1 < count)
                    {
                        index++;
                    }

                    break;

                case Keys.Up:

                    handled = true;

                    if (index > 0)
                    {
                        index--;
                    }

                    break;

                case Keys.Prior:

                    handled = true;
                    index = Math.Max(0, index - pageSize);

                    break;

                case Keys.Next:

                    handled = true;
                    index = Math.Min(count - 1, index + pageSize);

                    break;

                case Keys.Home:

                    handled = true;
                    index = 0;

                    break;

                case Keys.End:

                    handled = true;
                    index = count - 1;

                    break;
            }

            // On an empty list, count - 1 is -1, so no index is set, but the key still counts as
            // handled.
            if (index != listBox.SelectedIndex && count > 0)
            {
                listBox.SelectedIndex = index;
            }

            return handled;
        }

        /// <summary>
        /// Builds a prefix one character at a time. For each prefix it finds the first item
        /// starting with it, ignoring case, searching from the previous match on. Empty text
        /// selects the first item, or nothing when the list is empty.
        /// </summary>
        public void SelectBestMatch(string text)
        {
            if (text.Length == 0)
            {
                listBox.SelectedIndex = listBox.Items.Count > 0 ? 0 : -1;
                return;
            }

            if (listBox != null)
            {
                var prefix = "";
                var itemCount = itemTexts.Length;
                var textLength = text.Length;
                var prefixComparer = new PrefixComparer();

                var start = 0;
                var best = -1;

                for (var i = 0; i < textLength; i++)
                {
                    prefix += text[i];

                    // PrefixComparer returns 0 for any item starting with the prefix, so the
                    // search lands on some match, not necessarily the first.
                    var found = Array.BinarySearch(itemTexts, start, itemCount - start, prefix, prefixComparer);

                    // A miss on the first character selects the insertion point, clamped to the
                    // last item. A later miss keeps the match of the shorter prefix. With items
                    // alpha, bet, beta, better and text "bex": "b" and "be" give index 1, "bex"
                    // misses, and bet stays selected.
                    if (found < 0)
                    {
                        if (best < 0)
                        {
                            // no match, get the bitwise inverse of the insertion point
                            best = Math.Min(~found, itemCount - 1);
                        }
                        break;
                    }

                    // Steps back to the first item of the run of matches.
                    while (found > 0 && itemTexts[found - 1].StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        found--;
                    }

                    best = found;
                    start = best;
                }

                listBox.SelectedIndex = best;
            }
        }

        /// <summary>
        /// Keys other than navigation, Tab, Return and Escape put focus back on the list. Tab and
        /// Escape are marked as input keys so they reach HandleKeyDown instead of moving focus.
        /// </summary>
        private void HandlePreviewKeyDown(object sender, PreviewKeyDownEventArgs args)
        {
            var isNavigationKey = args.KeyCode == Keys.Down || args.KeyCode == Keys.Up || args.KeyCode == Keys.Next || args.KeyCode == Keys.Prior || args.KeyCode == Keys.Home || args.KeyCode == Keys.End || args.KeyCode == Keys.Tab || args.KeyCode == Keys.Return || args.KeyCode == Keys.Escape;

            if (!isNavigationKey)
            {
                listBox.Focus();
            }

            if (args.KeyCode == Keys.Tab || args.KeyCode == Keys.Escape)
            {
                args.IsInputKey = true;
            }
        }

        private void HandleKeyDown(object sender, KeyEventArgs args)
        {
            // Mono's list box selects the first item that starts with a pressed letter or digit
            // unless KeyDown is handled; the character goes to the editor (HandleKeyPress).
            if (char.IsLetterOrDigit((char)args.KeyCode))
            {
                args.Handled = true;
            }

            // Tab writes the selection into the editor without applying it to the grid, then puts
            // CharIndex2 at the end of the text.
            if (args.KeyCode == Keys.Tab)
            {
                CommitText(GetSelectedText(), false);
                editor.CharIndex2 = editor.PlainText.Length;
                args.SuppressKeyPress = true;
            }

            if (args.KeyCode == Keys.Return)
            {
                CommitText(GetSelectedText(), true);
                args.SuppressKeyPress = true;
            }

            // Escape closes without committing but keeps keepOpen set, then hands focus back to
            // the editor.
            if (args.KeyCode == Keys.Escape)
            {
                DismissList(false);
                editor.Focus();
                args.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Inserts letters, digits and spaces at the editor's CharIndex2 and moves the caret past
        /// them, then focuses the editor. For example, "ab" with CharIndex2 1 and 'x' gives "axb"
        /// with CharIndex2 2.
        /// </summary>
        private void HandleKeyPress(object sender, KeyPressEventArgs args)
        {
            if (char.IsLetterOrDigit(args.KeyChar) || char.IsWhiteSpace(args.KeyChar)
                || char.IsSeparator(args.KeyChar) || char.IsNumber(args.KeyChar))
            {
                var text = editor.PlainText;
                var position = editor.CharIndex2;

                text = text.Substring(0, position) + args.KeyChar + text.Substring(position);

                editor.PlainText = text;
                editor.CharIndex2 = position + 1;
                editor.Focus();

                args.Handled = true;
            }
        }

        private void HandleSelectedIndexChanged(object sender, EventArgs args)
        {
            if (listBox != null)
            {
                lastSelectedIndex = listBox.SelectedIndex;
            }
        }

        /// <summary>
        /// Commits when the current index equals the one recorded before this click. Otherwise it
        /// only records the index.
        /// </summary>
        private void HandleListClick(object sender, EventArgs args)
        {
            if (listBox != null)
            {
                var index = listBox.SelectedIndex;

                if (index == lastSelectedIndex)
                {
                    var text = GetSelectedText();

                    if (!string.IsNullOrEmpty(text))
                    {
                        CommitText(text, true);
                    }
                }

                lastSelectedIndex = index;
            }
        }

        private void HandleListDoubleClick(object sender, EventArgs args)
        {
            var text = GetSelectedText();

            if (!string.IsNullOrEmpty(text))
            {
                CommitText(text, true);
            }
        }

        /// <summary>
        /// Null or empty text does nothing. Otherwise the list closes first with keepOpen cleared,
        /// and then the text goes into the editor. With apply, an XmlTreeNode in the editor's Tag
        /// is applied to the grid, and the table view refreshes even when there is no node.
        /// </summary>
        private void CommitText(string text, bool apply)
        {
            if (!string.IsNullOrEmpty(text))
            {
                DismissList(true);
                editor.PlainText = text;

                var tag = editor.Tag as XmlTreeNode;

                editor.Focus();

                if (apply)
                {
                    if (tag != null)
                    {
                        gridEditor.ApplyCell(tag, false, true, true, false);
                    }

                    gridEditor.RefreshTableView(false);
                }
            }
        }

        private string GetSelectedText()
        {
            if (listBox != null && listBox.SelectedItem != null)
            {
                return listBox.SelectedItem.ToString();
            }

            return null;
        }

        /// <summary>
        /// Treats an item starting with the prefix, ignoring case, as equal to it. Other items are
        /// ordered by string CompareTo.
        /// </summary>
        private class PrefixComparer : IComparer<string>
        {
            public int Compare(string item, string prefix)
            {
                if (item.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return 0;
                }

                return item.CompareTo(prefix);
            }

        }
    }
}
