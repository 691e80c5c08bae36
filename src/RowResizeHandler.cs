/*
 * Lets the user drag a splitter panel that sits in one row of a TableLayoutPanel to resize the
 * rows around it. The constructor hooks mouse handlers onto the splitter. Mouse down records the
 * screen Y and starts a drag, mouse move applies each step's movement, and mouse up ends the drag.
 * The handlers share isDragging and lastMouseY, and each one does nothing while the canResize
 * delegate returns false.
 */
using System;
using System.Windows.Forms;

namespace XmlEditor
{
    public class RowResizeHandler
    {
        /// <summary>
        /// Width and height of the toolbar buttons beside the splitter row.
        /// </summary>
        public const int ButtonSize = 20;

        #region Private Fields

        TableLayoutPanel tablePanel;

        Panel splitterPanel;

        int splitterRow;

        /// <summary>
        /// Asked at the start of every mouse handler, so it must be set before the splitter
        /// receives any mouse events.
        /// </summary>
        Func<bool> canResize = null;

        bool isDragging;

        /// <summary>
        /// Screen coordinate of the last handled drag position; it is in screen space so the value
        /// stays comparable while the splitter itself moves.
        /// </summary>
        int lastMouseY = 0;

        #endregion

        #region Public Constructors

        public RowResizeHandler(Func<bool> canResize, TableLayoutPanel table, int row, Panel splitter)
        {
            tablePanel = table;

            splitterPanel = splitter;
            this.canResize = canResize;

            splitterRow = row;

            splitterPanel.MouseMove += new MouseEventHandler(OnSplitterMouseMove);
            splitterPanel.MouseDown += new MouseEventHandler(OnSplitterMouseDown);
            splitterPanel.MouseUp += new MouseEventHandler(OnSplitterMouseUp);
        }

        #endregion

        #region Public Destructors

        ~RowResizeHandler()
        {
            // Removing freshly created delegates works because delegate equality compares the
            // target and the method.
            splitterPanel.MouseMove -= new MouseEventHandler(OnSplitterMouseMove);
            splitterPanel.MouseDown -= new MouseEventHandler(OnSplitterMouseDown);
            splitterPanel.MouseUp -= new MouseEventHandler(OnSplitterMouseUp);

            canResize = null;
        }

        #endregion

        #region Private Methods

        private void OnSplitterMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!canResize())
                return;

            int margin;

            if (!isDragging)
            {
                // The resize cursor shows only away from the edges: a 30-pixel splitter uses
                // margin 5, so Y from 5 to 24; a 10-pixel one uses margin 1, so Y from 1 to 8.
                margin = splitterPanel.Height >= 20 ? 5 : 1;

                if (e.Y >= margin && e.Y < splitterPanel.Height - margin)
                    splitterPanel.Cursor = Cursors.SizeNS;
                else
                    splitterPanel.Cursor = Cursors.Default;
            }
            else
            {
                int screenY = splitterPanel.PointToScreen(e.Location).Y;

                float upperHeight = tablePanel.GetControlFromPosition(0, splitterRow - 1).Height;
                // A positive delta means the mouse moved up: with lastMouseY 500 and screenY 480,
                // delta is 20, so the upper row shrinks by 20 and the lower grows by 20.
                float delta = lastMouseY - screenY;

                lastMouseY = screenY;

                upperHeight -= delta;
                float lowerHeight = tablePanel.RowStyles[splitterRow + 1].Height;
                lowerHeight += delta;

                // The upper row is never allowed below 200 pixels, even if its control's minimum
                // is smaller.
                float upperMin = Math.Max(tablePanel.GetControlFromPosition(0, splitterRow - 1).MinimumSize.Height, 200);
                float lowerMin = tablePanel.GetControlFromPosition(0, splitterRow + 1).MinimumSize.Height;

                if (upperHeight >= upperMin && lowerHeight >= lowerMin)
                {
                    float upperStyleHeight = tablePanel.RowStyles[splitterRow - 1].Height;
                    float lowerStyleHeight = tablePanel.RowStyles[splitterRow + 1].Height;

                    // Sub-pixel changes are ignored to avoid redundant layout passes.
                    if (Math.Abs(upperHeight - upperStyleHeight) >= 1 || Math.Abs(lowerHeight - lowerStyleHeight) >= 1)
                    {
                        UiHelper.SuspendDrawing(tablePanel);

                        // Only the lower row's style height is written, and drawing is suspended
                        // around the change to limit flicker.
                        tablePanel.RowStyles[splitterRow + 1].Height = lowerHeight;

                        UiHelper.ResumeDrawing(tablePanel);
                    }
                }
            }
        }

        private void OnSplitterMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!canResize())
                return;

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Captures the starting point in screen space to match the coordinates used while
                // dragging.
                lastMouseY = splitterPanel.PointToScreen(e.Location).Y;
                isDragging = true;
            }
        }

        private void OnSplitterMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!canResize())
                return;

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                isDragging = false;
                tablePanel.Cursor = Cursors.Default;
            }
        }

        #endregion
    }
}
