/*
 * OpacityForm can be opened fully transparent and revealed later. RemovableMenuItem draws a close
 * square at the right of a drop-down entry and, for recent entries, a bookmark square at the left;
 * clicking them edits the owner's recent and favourite lists. The two bordered scroll bars frame
 * themselves with a Label placed behind them in the same parent, kept in step through their hiding
 * Show, Hide, Visible and BringToFront members. Two classes also keep the visibility last
 * requested, because base.Visible reads false while a parent is hidden.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XmlEditor
{
  [System.ComponentModel.ToolboxItem(false)]
  public class OpacityForm : Form
  {
    /// <summary>
    /// Sets the opacity applied on every visibility change: true gives 1 and false gives 0.
    /// </summary>
    bool showVisible = true;

    public OpacityForm(bool visibleOnShow)
    {
      showVisible = visibleOnShow;
    }

    /// <summary>
    /// The requested value is not passed on, because base always receives true. Any show or hide
    /// therefore leaves the window visible, either fully opaque or fully transparent according to
    /// showVisible.
    /// </summary>
    protected override void SetVisibleCore(bool value)
    {
      Opacity = showVisible ? 1 : 0;
      base.SetVisibleCore(true);
    }

    /// <summary>
    /// Setting the flag first makes the following SetVisibleCore set Opacity to 1, which reveals a
    /// form created with false.
    /// </summary>
    internal void ShowWithOpacity()
    {
      showVisible = true;
      SetVisibleCore(true);
    }
  }

  [System.ComponentModel.ToolboxItem(false)]
  public class RemovableMenuItem : ToolStripMenuItem
  {
    private MainForm mainForm;
    /// <summary>
    /// The value looked up in the owner's recent or favourite list. The displayed text is separate
    /// and carries two trailing spaces.
    /// </summary>
    public String EntryValue;
    /// <summary>
    /// Hover flags are judged by X alone, while the press flags use the whole square.
    /// </summary>
    private bool hoverClose;
    private bool hoverBookmark;
    private bool closePressed;
    private bool bookmarkPressed;
    /// <summary>
    /// True while a square is pressed or dragged over with the left button. It cancels closing of
    /// the drop-down and suppresses Click.
    /// </summary>
    private bool buttonActive;
    /// <summary>
    /// The drop-down this item last joined, kept so the item can remove itself and unhook Closing
    /// after removal.
    /// </summary>
    private ToolStripDropDown parentDropDown;
    private bool suppressPaint;
    private bool isRecentEntry;
    private bool isBookmarked;
    /// <summary>
    /// Set once the close square has removed the entry. The next Closing of the drop-down then
    /// unhooks the handler and disposes the item.
    /// </summary>
    private bool removed;
    /// <summary>
    /// The last pointer position in item coordinates, which Selected uses to drop the highlight
    /// over a square.
    /// </summary>
    private Point mousePosition = Point.Empty;

    /// <summary>
    /// Only recent entries take the bookmarked flag and get a bookmark square; for favourites the
    /// flag is ignored.
    /// </summary>
    public RemovableMenuItem(String text, String value, MainForm owner, Boolean recentEntry, Boolean bookmarked = false) :
      base(text + "  ")
    {
      EntryValue = value;
      mainForm = owner;
      isRecentEntry = recentEntry;
      if (isRecentEntry)
      {
        isBookmarked = bookmarked;
      }
    }

    protected override void OnParentChanged(ToolStrip oldParent, ToolStrip newParent)
    {
      base.OnParentChanged(oldParent, newParent);

      // The Closing handler is added on each move into a drop-down and is removed only in
      // DropDown_Closing once the item is removed.
      if (newParent is ToolStripDropDown)
      {
        ToolStripDropDown dropDown = (ToolStripDropDown)newParent;
        if (dropDown != null)
        {
          dropDown.Closing += new ToolStripDropDownClosingEventHandler(DropDown_Closing);
          parentDropDown = dropDown;
        }
      }
    }

    /// <summary>
    /// Keeps the menu open while a square is active or pressed, so using a square does not close
    /// the whole menu.
    /// </summary>
    private void DropDown_Closing(object sender, ToolStripDropDownClosingEventArgs e)
    {
      // Do not close when we are cancelling
      if (buttonActive || closePressed || bookmarkPressed)
      {
        e.Cancel = true;
      }
      if (removed)
      {
        // Remove the event handler incase the tray fires closing before this object disposed.
        parentDropDown.Closing -= new ToolStripDropDownClosingEventHandler(DropDown_Closing);
        parentDropDown = null;
        base.Dispose();
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      // Hover is tested on X only, so any height within the square's columns counts. For example,
      // with the close square spanning X 182 to 202, a pointer at X 190 hovers it. The bookmark
      // square is ignored for favourites.
      mousePosition = GetItemLocation(e);
      Rectangle closeRect = GetCloseButtonBounds();
      Rectangle bookmarkRect = GetBookmarkButtonBounds();

      hoverClose = mousePosition.X >= closeRect.Left && mousePosition.X <= closeRect.Right;
      hoverBookmark = mousePosition.X >= bookmarkRect.Left && mousePosition.X <= bookmarkRect.Right && isRecentEntry;

      // Dragging over a square with the left button marks it active unless a square is already
      // pressed.
      if (!closePressed && !bookmarkPressed && e.Button == MouseButtons.Left)
      {
        buttonActive = hoverClose || hoverBookmark;
      }

      // Clears the tooltip when neither square is hovered. If both squares match, the bookmark
      // text set last wins.
      if (!hoverClose && !hoverBookmark) this.ToolTipText = "";

      if (hoverClose) this.ToolTipText = UiHelper.Decode(new byte[] {0x52,0x65,0x6d,0x6f,0x76,0x65,0x20,0x66,0x72,0x6f,0x6d,0x20,0x74,0x68,0x65,0x20,0x6c,0x69,0x73,0x74},0);
      if (hoverBookmark) this.ToolTipText = UiHelper.Decode(new byte[] {0x40,0x65,0x65,0x21,0x75,0x6e,0x21,0x67,0x60,0x77,0x6e,0x74,0x73,0x68,0x75,0x64,0x72},1);

      base.OnMouseMove(e);
      this.Invalidate();                            // Force invalidation to always repaint
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      suppressPaint = false;
      buttonActive = false;
      closePressed = false;
      bookmarkPressed = false;
      hoverClose = false;
      hoverBookmark = false;

      base.OnMouseLeave(e);
      this.Invalidate();                            // Force invalidation to always repaint
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      Rectangle closeRect = GetCloseButtonBounds();
      Rectangle bookmarkRect = GetBookmarkButtonBounds();

      // A press is tested with Contains, so both X and Y must fall inside the square. A press
      // elsewhere clears both flags and buttonActive.
      closePressed = closeRect.Contains(GetItemLocation(e));
      bookmarkPressed = isRecentEntry && bookmarkRect.Contains(GetItemLocation(e));

      buttonActive = closePressed || bookmarkPressed;

      base.OnMouseDown(e);
      this.Invalidate();                            // Force invalidation to always repaint
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      buttonActive = false;

      // An action runs only when the button is released inside the same square that was pressed.
      // Releasing elsewhere just clears the active flag.
      if (closePressed)
      {
        Rectangle closeRect = GetCloseButtonBounds();
        if (closeRect.Contains(GetItemLocation(e)))
        {
          // Delete INI entry
          if (isRecentEntry)
          {
            // RecentFileList and RecentXPathList are parallel lists: both lose the same index and
            // both get an empty string appended, so their lengths and pairing are kept. For
            // example, removing index 1 of [a,b,c] gives [a,c,""].
            int index = mainForm.DocumentSettingsValue.RecentFileList.IndexOf(EntryValue);
            if (index >= 0)
            {
              mainForm.DocumentSettingsValue.RecentFileList.RemoveAt(index);
              mainForm.DocumentSettingsValue.RecentXPathList.RemoveAt(index);
              mainForm.DocumentSettingsValue.RecentFileList.Add("");
              mainForm.DocumentSettingsValue.RecentXPathList.Add("");
            }
          }
          else
          {
            // For a favourite, only that list changes and the recent menu is rebuilt here. The
            // bookmark menu is rebuilt below only if the drop-down becomes empty.
            int index = mainForm.DocumentSettingsValue.FavouriteFileList.IndexOf(EntryValue);
            if (index >= 0)
            {
              mainForm.DocumentSettingsValue.FavouriteFileList.RemoveAt(index);
              mainForm.PopulateRecentMenu();
            }
          }

          // Remove from the dropdown list
          removed = true;
          // Clearing the press lets the next Closing go through and reach the removed branch,
          // which disposes the item.
          closePressed = false;
          // Removing the item inside its own mouse handler is deferred to the UI message loop. If
          // the drop-down is then empty, the matching menu is rebuilt and the drop-down is closed.
          mainForm.BeginInvoke((Action)(() => // Let this event go out of scope before removing object
          {
            parentDropDown.Items.Remove(this);
            parentDropDown.Invalidate();
            if (parentDropDown.Items.Count == 0)
            {
              if (isRecentEntry)
              {
                mainForm.PopulateRecentMenu();
              }
              else
              {
                mainForm.PopulateBookmarkMenu();
              }
              parentDropDown.Close();
            }
          }));
        }
      }

      if (bookmarkPressed)
      {
        Rectangle bookmarkRect = GetBookmarkButtonBounds();
        if (bookmarkRect.Contains(GetItemLocation(e)))
        {
          // Delete INI entry 
          bookmarkPressed = false;
          // Moves or adds the entry to the front of the favourites. Any existing copy is removed
          // first, so no duplicate results; for example, bookmarking c in [a,b,c] gives [c,a,b].
          int index = mainForm.DocumentSettingsValue.FavouriteFileList.IndexOf(EntryValue);
          if (index >= 0)
          {
            mainForm.DocumentSettingsValue.FavouriteFileList.RemoveAt(index);
          }

          // Add as 1st
          mainForm.DocumentSettingsValue.FavouriteFileList.Insert(0, EntryValue);
          mainForm.PopulateBookmarkMenu();
          // Makes the star orange on the next paint.
          isBookmarked = true;
        }
      }
    }

    /// <summary>
    /// A click on a square is no click on the item; Mono raises Click whatever Selected says.
    /// </summary>
    protected override void OnClick(EventArgs e)
    {
      if (!buttonActive) base.OnClick(e);
    }

    /// <summary>
    /// Reports the item as not selected while the last pointer X lies over a square, so the row
    /// highlight is not drawn there. A favourite's left square is not counted.
    /// </summary>
    public override Boolean Selected
    {
      get
      {
        Rectangle closeRect = GetCloseButtonBounds();
        Rectangle bookmarkRect = GetBookmarkButtonBounds();
        if (mousePosition.X >= closeRect.Left
          && mousePosition.X <= closeRect.Right || (mousePosition.X >= bookmarkRect.Left
          && mousePosition.X <= bookmarkRect.Right && isRecentEntry)
          ) return false;
        return base.Selected;
      }
    }

    public bool IsClosePressed
    {
      get { return closePressed; }
    }

    public bool IsBookmarkPressed
    {
      get { return bookmarkPressed; }
    }

    public bool IsActionActive
    {
      get { return buttonActive; }
      set { buttonActive = value; }
    }

    /// <summary>
    /// Both squares are as wide as the content height. For a content rectangle at (2,1) sized
    /// 200×20, the close square is (182,1,20,20) and the bookmark square is (2,1,20,20).
    /// </summary>
    private Rectangle GetCloseButtonBounds()
    {
      Rectangle content = this.ContentRectangle;
      int size = content.Height;
      return new Rectangle(content.Right - size, content.Y, size, size);
    }
    private Rectangle GetBookmarkButtonBounds()
    {
      Rectangle content = this.ContentRectangle;
      int size = content.Height;
      return new Rectangle(content.Left, content.Y, size, size);
    }
    /// <summary>
    /// The pointer in the item's own coordinates, which the squares use: WinForms hands the item
    /// its mouse events in these, Mono in its drop-down's.
    /// </summary>
    private Point GetItemLocation(MouseEventArgs e)
    {
      // Subtracting the Bounds origin converts drop-down coordinates to item coordinates. For
      // example, (130,45) with bounds at (2,40) gives (128,5).
      return Type.GetType("Mono.Runtime") != null ? e.Location - (Size)Bounds.Location : e.Location;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      if (suppressPaint) return;

      if (hoverClose || hoverBookmark)
      {
        // Clears stale hover once the base item is no longer selected, so no square highlight is
        // left behind.
        if (!base.Selected) { suppressPaint = false;  hoverClose = false; hoverBookmark = false; }
      }

      base.OnPaint(e);

      Graphics graphics = e.Graphics;
      Rectangle closeRect = GetCloseButtonBounds();
      Rectangle bookmarkRect = GetBookmarkButtonBounds();

      if (hoverClose)
      {
        // Squares are highlighted only with a professional renderer, using its button colours:
        // pressed colours while pressed, selected colours while hovered.
        ToolStripProfessionalRenderer renderer = this.DropDown.Renderer as ToolStripProfessionalRenderer;

        if (renderer != null)
        {
          ProfessionalColorTable colorTable = renderer.ColorTable;
          Color fillColor = closePressed ? colorTable.ButtonPressedHighlight : colorTable.ButtonSelectedHighlight;
          Color borderColor = closePressed ? colorTable.ButtonPressedBorder : colorTable.ButtonSelectedBorder;

          using (SolidBrush brush = new SolidBrush(fillColor))
          {
            graphics.FillRectangle(brush, closeRect);
          }

          using (Pen pen = new Pen(borderColor))
          {
            graphics.DrawRectangle(pen, closeRect);
          }
        }
      }

      if (hoverBookmark)
      {
        ToolStripProfessionalRenderer renderer = this.DropDown.Renderer as ToolStripProfessionalRenderer;

        if (renderer != null)
        {
          ProfessionalColorTable colorTable = renderer.ColorTable;
          Color fillColor = bookmarkPressed ? colorTable.ButtonPressedHighlight : colorTable.ButtonSelectedHighlight;
          Color borderColor = bookmarkPressed ? colorTable.ButtonPressedBorder : colorTable.ButtonSelectedBorder;

          using (SolidBrush brush = new SolidBrush(fillColor))
          {
            graphics.FillRectangle(brush, bookmarkRect);
          }

          using (Pen pen = new Pen(borderColor))
          {
            graphics.DrawRectangle(pen, bookmarkRect);
          }
        }
      }

      // The × is drawn on every paint, centred in the close square, whether or not it is hovered.
      using (StringFormat format = StringFormat.GenericDefault)
      {
        format.Alignment = StringAlignment.Center;
        format.LineAlignment = StringAlignment.Center;

        graphics.DrawString("×",
          Font,
          SystemBrushes.ActiveCaptionText,
          closeRect,
          format);

        if (isRecentEntry)
        {
          // Emphasize "SET" button
          bookmarkRect.Y += 4;
          // The star is drawn at twice the font size and moved 4 pixels down inside its square.
          // Orange marks a bookmarked entry.
          graphics.DrawString("*",
            new Font(Font.FontFamily, Font.Size * 2),
            isBookmarked ? new SolidBrush(Color.Orange) : SystemBrushes.ActiveCaptionText,
            bookmarkRect,
            format);
        }
      }

    }
  }

  [System.ComponentModel.ToolboxItem(false)]
  public class BorderedVScrollBar : VScrollBar
  {
    /// <summary>
    /// The visibility last set through this class. It keeps that value even while base.Visible
    /// reads false because a parent is hidden.
    /// </summary>
    private bool requestedVisible;

    /// <summary>
    /// The frame is managed only while this is true, and setting it does not by itself place or
    /// show the label.
    /// </summary>
    public bool showBorder;
    public Color borderColor;
    /// <summary>
    /// A frame label kept behind the bar in the bar's parent and sized a pixel beyond it.
    /// </summary>
    private Label borderLabel;

    public BorderedVScrollBar()
    {
      requestedVisible = base.Visible;

      showBorder = false;
      borderColor = Color.Black;
      borderLabel = new Label();
      borderLabel.Visible = false;
      borderLabel.BackColor = borderColor;
      borderLabel.FlatStyle = FlatStyle.Flat;      // Otherwise a sunken 1px border is drawn
      borderLabel.Location = new Point(0, 0);      // To have at least difined values
      borderLabel.Size = new System.Drawing.Size(10, 10);
    }

    ~BorderedVScrollBar()
    {
      borderLabel = null;
    }

    /// <summary>
    /// Returns the stored request, unlike Visible, which passes base.Visible through.
    /// </summary>
    public bool RequestedVisible
    {
      get
      {
        return requestedVisible;
      }
      set
      {
        // correctly sets Visible property
        base.Visible = value;

        // corrects base.Visible
        requestedVisible = value;
      }
    }

    /// <summary>
    /// Moves the label to the bar's parent when needed, then brings the label and then the bar to
    /// front so the bar sits above its frame. A 17×200 bar at (100,50) gets a label at (100,49)
    /// sized 18×202, which shows 1 pixel above, below and to the right.
    /// </summary>
    private void UpdateBorder()
    {
      if (showBorder)
      {
        if (borderLabel.Parent != this.Parent)
        {
          borderLabel.Parent = this.Parent;
          borderLabel.BringToFront();
          base.BringToFront();
        }

        borderLabel.Location = new Point(this.Location.X, this.Location.Y - 1);
        borderLabel.Size = new System.Drawing.Size(this.Width + 1, this.Height + 2);
        borderLabel.BackColor = borderColor;
      }
    }

    /// <summary>
    /// Hides Control.Visible, so these steps run only through a BorderedVScrollBar reference. The
    /// label's visibility follows the bar's while showBorder is true.
    /// </summary>
    public new bool Visible
    {
      get
      {
        return base.Visible;
      }
      set
      {
        // correctly sets Visible property
        base.Visible = value;
        // corrects base.Visible
        requestedVisible = value;

        // this is the fix - sync with proxy
        if (showBorder)
        {
          UpdateBorder();
          borderLabel.Visible = value;
        }
      }
    }

    public new void Show()
    {
      if (showBorder)
      {
        // The label is placed and shown before the bar, so the frame is already in place when the
        // bar appears.
        UpdateBorder();
        borderLabel.Show();
      }
      base.Show();

      // corrects base.Visible
      requestedVisible = true;
    }

    public new void Hide()
    {
      if (showBorder)
      {
        borderLabel.Hide();
        UpdateBorder();
      }
      base.Hide();

      // corrects base.Visible
      requestedVisible = false;
    }

    /// <summary>
    /// Re-places and lifts the frame, then lifts the bar above it so the bar stays on top.
    /// </summary>
    public new void BringToFront()
    {
      if (showBorder)
      {
        UpdateBorder();
        borderLabel.BringToFront();
      }
      base.BringToFront();
    }


  }

  /// <summary>
  /// A horizontal bar with a frame that reaches 1 pixel to the left, to the right and below. Unlike
  /// the vertical bar, it stores no requested visibility.
  /// </summary>
  public class BorderedHScrollBar : HScrollBar
  {
    public bool showBorder;
    public Color borderColor;
    private Label borderLabel;
    /// <summary>
    /// True until ForceHandleCreation has run once.
    /// </summary>
    private bool needsHandleCreation;

    public BorderedHScrollBar()
    {
      showBorder = false;
      needsHandleCreation = true;
      borderColor = Color.Black;
      borderLabel = new Label();
      borderLabel.Visible = false;
      borderLabel.BackColor = borderColor;
      borderLabel.FlatStyle = FlatStyle.Flat;      // Otherwise a sunken 1px border is drawn
      borderLabel.Location = new Point(0, 0);      // To have at least difined values
      borderLabel.Size = new System.Drawing.Size(10, 10);
    }

    ~BorderedHScrollBar()
    {
      borderLabel = null;
    }

    private void UpdateBorder()
    {
      if (showBorder)
      {
        if (borderLabel.Parent != this.Parent)
        {
          borderLabel.Parent = this.Parent;
          borderLabel.BringToFront();
          base.BringToFront();
        }

        // For example, a 300×17 bar at (10,200) gets a label at (9,200) sized 302×18.
        borderLabel.Location = new Point(this.Location.X - 1, this.Location.Y);
        borderLabel.Size = new System.Drawing.Size(this.Width + 2, this.Height + 1);
        borderLabel.BackColor = borderColor;
      }
    }

    /// <summary>
    /// Shows and then hides the bar once, so it has been displayed before first use and ends
    /// hidden. Later calls do nothing, and with showBorder set the label is shown and hidden along
    /// with the bar.
    /// </summary>
    internal void ForceHandleCreation()
    {
      if (needsHandleCreation)
      {
        // Must be called once before the scrollbar is shown
        Show();
        Hide();
        needsHandleCreation = false;
      }
    }

    public new bool Visible
    {
      get
      {
        return base.Visible;
      }
      set
      {
        // correctly sets Visible property
        base.Visible = value;

        // this is the fix - sync with proxy
        if (showBorder)
        {
          UpdateBorder();
          borderLabel.Visible = value;
        }
      }
    }

    public new void Show()
    {
      if (showBorder)
      {
        UpdateBorder();
        borderLabel.Show();
      }
      base.Show();
    }

    public new void Hide()
    {
      if (showBorder)
      {
        borderLabel.Hide();
        UpdateBorder();
      }
      base.Hide();
    }

    public new void BringToFront()
    {
      if (showBorder)
      {
        UpdateBorder();
        borderLabel.BringToFront();
      }
      base.BringToFront();
    }

  }


  [System.ComponentModel.ToolboxItem(true)]
  public class VisibilityTrackingTextBox : TextBox
  {
    /// <summary>
    /// The visibility last set through this class. Visible reads it back even while base.Visible is
    /// false because a parent is hidden.
    /// </summary>
    private bool requestedVisible;

    public VisibilityTrackingTextBox()
    {
      requestedVisible = base.Visible;
    }

    /// <summary>
    /// Hides Control.Visible, so the stored request is read only through a
    /// VisibilityTrackingTextBox reference.
    /// </summary>
    public new bool Visible
    {
      get
      {
        return requestedVisible;
      }
      set
      {
        // correctly sets Visible property
        base.Visible = value;

        // corrects base.Visible
        requestedVisible = value;
      }
    }

    public new void Show()
    {
      // corrects base.Visible
      requestedVisible = true;
      base.Show();
    }

    public new void Hide()
    {
      // corrects base.Visible
      requestedVisible = false;
      base.Hide();
    }
  }
}
