using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// Allows horizontal scrolling in a listbox.
    /// </summary>
    [ToolboxItem(true)]
    public class DropDownList2 : ListBox
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DropDownList2()
            : base()
        {
            // A fresh GUID gives every instance a distinct Name.
            Name = Guid.NewGuid().ToString();
            charWidth = 0;
            suppressSelection = false;
            showTips = false;
            tipTexts = null;
            toolTip = null;
            autoExtent = true;

            MouseMove += HandleMouseMove;
            MouseLeave += HandleMouseLeave;
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    MouseMove -= HandleMouseMove;
                    MouseLeave -= HandleMouseLeave;

                    if (toolTip != null)
                    {
                        toolTip.Dispose();
                        toolTip = null;
                    }
                }

                disposed = true;
                base.Dispose(disposing);
            }
        }

        private void HandleMouseLeave(object sender, EventArgs args)
        {
            if (toolTip != null)
            {
                // Clearing the text makes the next MouseMove see a change and show the tip again.
                toolTip.SetToolTip(this, "");
                toolTip.Hide(this);
            }
        }

        /// <summary>
        /// Tips appear only after SetTipTexts has supplied both texts and a ToolTip. Tip i belongs
        /// to item i.
        /// </summary>
        private void HandleMouseMove(object sender, MouseEventArgs args)
        {
            if (tipTexts != null && toolTip != null)
            {
                var index = IndexFromPoint(args.Location);

                string tip = "";

                if (index >= 0 && index < tipTexts.Length)
                {
                    tip = tipTexts[index];
                }
                else
                {
                    toolTip.Hide(this);
                }

                // Only a change of text shows the tip again, so moving within one item does not
                // restart it. The tip is drawn 20 px right of and 5 px below the cursor.
                if (toolTip.GetToolTip(this) != tip)
                {
                    toolTip.Active = false;
                    toolTip.Active = true;
                    toolTip.SetToolTip(this, tip);
                    toolTip.Show(tip, this, args.X + 20, args.Y + 5);
                }
            }
        }

        public bool SuppressSelection
        {
            get
            {
                return suppressSelection;
            }
            set
            {
                suppressSelection = value;
            }
        }

        private int charWidth;

        private bool suppressSelection;

        private bool showTips;

        private bool autoExtent;

        private bool disposed;

        public bool ShowTips
        {
            get
            {
                return showTips;
            }
            set
            {
                showTips = value;
            }
        }

        /// <summary>
        /// Set while a validation fills the list; the list shows the wait cursor and selections
        /// made meanwhile are not acted on.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
                UseWaitCursor = value;
            }
        }

        private bool isBusy;

        public bool AutoExtent
        {
            get
            {
                return autoExtent;
            }
            set
            {
                autoExtent = value;
            }
        }

        private ToolTip toolTip;

        public void SetTipTexts(string[] texts, ToolTip tip)
        {
            toolTip = tip;

            // The texts are copied, so later edits to the caller's array have no effect. An empty
            // array keeps the previous tip texts.
            if (texts != null)
            {
                var length = texts.Length;
                if (length > 0)
                {
                    tipTexts = new string[length];

                    Array.Copy(texts, tipTexts, length);
                }
            }
            else
            {
                tipTexts = null;
            }
        }

        private string[] tipTexts;

        /// <summary>
        /// Updates the horizontal extent of the listbox based on a new font.
        /// </summary>
        public void ApplyFont(Font newFont)
        {
            Font currentFont = this.Font;

            // Determine if the font has changed since the last time it was set.
            if (!UiHelper.FontsEqual(currentFont, newFont))
            {
                // Nothing happens when the font is null or UiHelper.FontsEqual reports a match.
                if (newFont != null)
                {
                    // Save the previous selection if there was one
                    var selectedIndex = SelectedIndex;

                    this.Font = newFont;

                    // Turns out MeasureString() is now entirely based on GDI+, so we need a Graphics object
                    // to calculate string dimensions...
                    using (var graphics = CreateGraphics())
                        charWidth = UiHelper.MeasureCharSize(graphics, Font).Width;
                    // The old selection is restored, clamped to the last item, with
                    // SuppressSelection set during the assignment.
                    selectedIndex = Math.Min(selectedIndex, Items.Count - 1);
                    if (selectedIndex >= 0)
                    {
                        SuppressSelection = true;
                        SelectedIndex = selectedIndex;
                        SuppressSelection = false;
                    }
                    UpdateHorizontalExtent();
                }
            }
        }

        /// <summary>
        /// Examines the current Max Width and updates the looks for the horizontal scrollbar
        /// based on if there is enough items to cause the scrollbar to appear.
        /// </summary>
        public void UpdateHorizontalExtent()
        {
            // Until ApplyFont has measured a positive character width, the extent stays 0.
            if (charWidth <= 0 || Items.Count == 0)
            {
                HorizontalExtent = 0;
                return;
            }

            // The extent is raised only when the widest item, truncated to whole pixels, is wider
            // than the control; otherwise the previous extent stays. A widest item of 340 px in a
            // 200 px list gives 340.
            var maxWidth = 0;
            using (var graphics = CreateGraphics())
            for (var i = 0; i < Items.Count; i++)
            {
                var s = Items[i].ToString();

                var itemWidth = (int)graphics.MeasureString(s, Font).Width;

                if (itemWidth > maxWidth)
                {
                    maxWidth = itemWidth;
                }
            }

            // Compare against our client rectangle and find the diff. We want the
            // diff to be how much room the horizontal slider should appear for.
            // Update the HorizontalExtent to the max width if the Max is larger than
            // the control width.
            if (maxWidth > Width)
            {
                HorizontalExtent = maxWidth;
            }
        }

        /// <summary>
        /// Selects the first of the given item indexes unless one of them is already selected.
        /// </summary>
        public void SelectFirstOf(List<int> indexes)
        {
            if (indexes == null || indexes.Count == 0)
                return;

            var current = SelectedIndex;

            if (indexes.Contains(current))
                return;

            // The previous SuppressSelection value is restored rather than cleared, so a caller
            // that already set it keeps it.
            var previous = SuppressSelection;
            SuppressSelection = true;
            SelectedIndex = indexes[0];
            SuppressSelection = previous;
            // Only select the first search result - multiple selection is too confusing for the user
        }

        internal void ExportItemsAsText()
        {
            var s = new StringBuilder();

            foreach (var i in Items)
            {
                s.AppendLine(i.ToString());
            }

            // An empty list copies nothing to the clipboard.
            if (s.Length > 0)
            {
                UiHelper.CopyToClipboard(s.ToString(), false, false);
            }
        }
    }
}
