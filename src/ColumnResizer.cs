/*
 * Lets the user drag a splitter panel to resize the content columns 0, 2 and 4 of a
 * TableLayoutPanel. The constructor hooks the panel's mouse events. A left mouse-down records the
 * pointer's screen X and starts a drag, each move turns the pointer's travel into new widths, and
 * a left mouse-up ends the drag. The isEnabled callback is asked first in every handler, so a
 * false answer makes all three ignore the mouse.
 */
namespace XmlEditor
{
	using System;
	using System.Windows.Forms;

	public class ColumnResizer
	{
		public ColumnResizer(Func<bool> isEnabled, TableLayoutPanel table, int row, int splitterColumn, Panel splitterPanel)
		{
			this.table = table;
			this.splitterPanel = splitterPanel;
			this.isEnabled = isEnabled;
			this.row = row;
			this.splitterColumn = splitterColumn;
			this.splitterPanel.MouseMove += this.OnSplitterMouseMove;
			this.splitterPanel.MouseDown += this.OnSplitterMouseDown;
			this.splitterPanel.MouseUp += this.OnSplitterMouseUp;
		}

		~ColumnResizer()
		{
			this.splitterPanel.MouseMove -= this.OnSplitterMouseMove;
			this.splitterPanel.MouseDown -= this.OnSplitterMouseDown;
			this.splitterPanel.MouseUp -= this.OnSplitterMouseUp;
			this.isEnabled = null;
		}

		/// <summary>
		/// Gives the pixels shared by Percent columns: the client width minus each Absolute
		/// column's width, so 600 pixels with two 5-pixel Absolute columns give 590. AutoSize
		/// columns are not subtracted, and the result goes negative if the Absolute widths exceed
		/// the client width.
		/// </summary>
		private float GetPercentWidthTotal()
		{
			float available = (float)this.table.ClientSize.Width;
			int i;
			for (i = 0; i < this.table.ColumnCount; i++)
			{
				if (this.table.ColumnStyles[i].SizeType == System.Windows.Forms.SizeType.Absolute)
				{
					available -= this.table.ColumnStyles[i].Width;
				}
			}
			return available;
		}

		/// <summary>
		/// An index past ColumnCount yields 0, so a table without column 4 gets a third width of 0.
		/// A Percent column at 40 out of 590 shared pixels gives 236.
		/// </summary>
		private float GetColumnWidth(int column)
		{
			if (column >= this.table.ColumnCount)
			{
				return 0f;
			}
			if (this.table.ColumnStyles[column].SizeType == System.Windows.Forms.SizeType.Percent)
			{
				return this.GetPercentWidthTotal() * this.table.ColumnStyles[column].Width / 100f;
			}
			return this.table.ColumnStyles[column].Width;
		}

		private void OnSplitterMouseMove(object sender, MouseEventArgs e)
		{
			if (!this.isEnabled())
			{
				return;
			}
			if (!this.isDragging)
			{
				// Leaves a dead band at each edge of the panel, so a 30-pixel panel shows the
				// resize cursor only for X from 5 through 24.
				int margin = this.splitterPanel.Width >= 20 ? 5 : 1;
				bool insideGrip = e.X >= margin && e.X < this.splitterPanel.Width - margin;
				this.splitterPanel.Cursor = insideGrip ? Cursors.SizeWE : Cursors.Default;
				return;
			}
			bool hasThirdColumn = this.table.ColumnCount > 4;
			// Screen coordinates are used because the panel itself moves as the columns beside it
			// resize.
			int screenX = this.splitterPanel.PointToScreen(e.Location).X;
			// Moving 10 pixels right gives a delta of -10, which widens the first column by 10 and
			// narrows the second by 10. lastScreenX is updated even when the move is rejected
			// below.
			float delta = this.lastScreenX - screenX;
			this.lastScreenX = screenX;
			float firstWidth = this.GetColumnWidth(0);
			float secondWidth = this.GetColumnWidth(2);
			float thirdWidth = this.GetColumnWidth(4);
			// The controls at columns 0 and 2 of this row must exist, since only column 4 is
			// null-checked.
			float firstMinimum = this.table.GetControlFromPosition(0, this.row).MinimumSize.Width;
			float secondMinimum = this.table.GetControlFromPosition(2, this.row).MinimumSize.Width;
			float thirdMinimum = 0f;
			if (hasThirdColumn)
			{
				Control thirdControl = this.table.GetControlFromPosition(4, this.row);
				if (thirdControl != null)
				{
					thirdMinimum = thirdControl.MinimumSize.Width;
				}
			}
			float gapWidth = hasThirdColumn ? this.table.ColumnStyles[3].Width : 0f;
			if (this.splitterColumn < 2)
			{
				firstWidth -= delta;
				secondWidth += delta;
				// A minimum of -1 with a width of 0 lets the third column's minimum check pass
				// while only the first two columns move.
				thirdMinimum = -1f;
				thirdWidth = 0f;
			}
			else
			{
				secondMinimum = -1f;
				secondWidth = 0f;
				// Moving left gives a positive delta, so the third column widens.
				thirdWidth += delta;
			}
			if (firstWidth >= firstMinimum && secondWidth >= secondMinimum && thirdWidth >= thirdMinimum && thirdWidth < this.table.Width - gapWidth)
			{
				float oldFirstPercent = this.table.ColumnStyles[0].Width;
				float oldSecondPercent = this.table.ColumnStyles[2].Width;
				float newFirstPercent = firstWidth / this.GetPercentWidthTotal() * 100f;
				float newSecondPercent = secondWidth / this.GetPercentWidthTotal() * 100f;
				// Changes under 0.01 percentage points skip the writes and the
				// BeginUpdate/EndUpdate pair. Resizing the third column always writes.
				if (Math.Abs(newFirstPercent - oldFirstPercent) > 0.01 || Math.Abs(newSecondPercent - oldSecondPercent) > 0.01 || this.splitterColumn > 2)
				{
					UiHelper.BeginUpdate(this.table);
					this.table.ColumnStyles[0].Width = newFirstPercent;
					this.table.ColumnStyles[2].Width = newSecondPercent;
					if (this.splitterColumn > 2)
					{
						this.table.ColumnStyles[4].Width = thirdWidth;
					}
					UiHelper.EndUpdate(this.table);
				}
			}
		}

		private void OnSplitterMouseDown(object sender, MouseEventArgs e)
		{
			if (!this.isEnabled())
			{
				return;
			}
			if (e.Button == MouseButtons.Left)
			{
				this.lastScreenX = this.splitterPanel.PointToScreen(e.Location).X;
				this.isDragging = true;
			}
		}

		private void OnSplitterMouseUp(object sender, MouseEventArgs e)
		{
			if (!this.isEnabled())
			{
				return;
			}
			if (e.Button == MouseButtons.Left)
			{
				this.isDragging = false;
				this.table.Cursor = Cursors.Default;
			}
		}

		private TableLayoutPanel table;

		private int row;

		private int splitterColumn;

		private Panel splitterPanel;

		private Func<bool> isEnabled;

		private bool isDragging;

		private int lastScreenX;
	}
}
