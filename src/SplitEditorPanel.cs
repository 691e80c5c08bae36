/*
 * Hosts two tab containers side by side in a 5-column, 4-row table and compares the documents
 * selected on each side. Row 0 holds a toolbar strip; row 1 the left tabs, a narrow gutter pane,
 * the right tabs, a splitter and an optional tree; row 2 a resize handle; row 3 a bottom layout.
 * Single, split, collapsed and bottom-panel states are switched by rewriting the row and column
 * styles. Compare registers a text diff or a table link for the selected pair with
 * Owner.LayoutManager, partly on extra threads, and the gutter then paints that diff, or a
 * vertical note when both sides match.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace XmlEditor {
	/// <summary>
	/// The three layout flags rightOpen, collapsed and bottomPanelOpen change only in the
	/// constructor and in SetSplit, SetCollapsed and SetBottomPanelOpen, and each of those methods
	/// also rewrites the table styles; assigning a flag on its own would leave the layout as it
	/// was.
	/// </summary>
	public class SplitEditorPanel:TableLayoutPanel {
		private MainForm mainForm;
		public DiagramStyle Style;
		public Panel TabsPanel;
		public ToolTip Tips;
		/// <summary>
		/// The buttons fall into three groups: open, save, undo and redo for the left side at the
		/// left edge; the same four for the right side at the right edge; and a middle group whose
		/// slots are shared by pairs of buttons, with Visible deciding which member of a pair
		/// shows. InitializeLayout gives the positions.
		/// </summary>
		private ActionButton openLeftButton;
		private ActionButton openRightButton;
		private ActionButton saveRightButton;
		private ActionButton saveLeftButton;
		private ActionButton undoLeftButton;
		private ActionButton undoRightButton;
		private ActionButton redoLeftButton;
		private ActionButton redoRightButton;
		private ActionButton copyToRightButton;
		private ActionButton copyToLeftButton;
		private ActionButton prevDiffButton;
		private ActionButton nextDiffButton;
		private ActionButton compareButton;
		private ActionButton linkButton;
		private ActionButton alignButton;
		private ActionButton barButton;
		private ActionButton transferRightButton;
		private ActionButton transferLeftButton;
		private ActionButton prevOccurrenceButton;
		private ActionButton nextOccurrenceButton;
		private ActionButton findButton;
		private ActionButton replaceLeftButton;
		private ActionButton replaceRightButton;
		private ActionButton addLeftButton;
		private ActionButton addRightButton;
		private ActionButton runButton;
		private ActionButton runAllButton;
		private ActionButton runScriptButton;
		/// <summary>
		/// CreateIcons draws every icon at start. Each image used as a normal button face has a
		/// Gray twin for the disabled state, except the link, align, bar and compare-active images,
		/// which are drawn only in the ControlText colour.
		/// </summary>
		private Bitmap openIcon;
		private Bitmap openIconGray;
		private Bitmap saveIcon;
		private Bitmap saveIconGray;
		private Bitmap undoIcon;
		private Bitmap undoIconGray;
		private Bitmap redoIcon;
		private Bitmap redoIconGray;
		private Bitmap nextIcon;
		private Bitmap nextIconGray;
		private Bitmap prevIcon;
		private Bitmap prevIconGray;
		private Bitmap rightArrowIcon;
		private Bitmap rightArrowIconGray;
		private Bitmap leftArrowIcon;
		private Bitmap leftArrowIconGray;
		private Bitmap compareIcon;
		private Bitmap compareIconGray;
		private Bitmap compareActiveIcon;
		private Bitmap linkedIcon;
		private Bitmap linkIcon;
		private Bitmap alignedIcon;
		private Bitmap alignIcon;
		private Bitmap barIcon;
		private Bitmap barLinesIcon;
		private Bitmap nextOccurrenceIcon;
		private Bitmap nextOccurrenceIconGray;
		private Bitmap prevOccurrenceIcon;
		private Bitmap prevOccurrenceIconGray;
		private Bitmap transferRightIcon;
		private Bitmap transferRightIconGray;
		private Bitmap transferLeftIcon;
		private Bitmap transferLeftIconGray;
		private Bitmap findIcon;
		private Bitmap findIconGray;
		private Bitmap replaceLeftIcon;
		private Bitmap replaceLeftIconGray;
		private Bitmap replaceRightIcon;
		private Bitmap replaceRightIconGray;
		private Bitmap addLeftIcon;
		private Bitmap addLeftIconGray;
		private Bitmap addRightIcon;
		private Bitmap addRightIconGray;
		private Bitmap runIcon;
		private Bitmap runIconGray;
		private Bitmap runAllIcon;
		private Bitmap runAllIconGray;
		private Bitmap runScriptIcon;
		private Bitmap runScriptIconGray;
		/// <summary>
		/// These two are 18 pixels square, one more than the 17-pixel toolbar icons, and are
		/// internal so code outside this class can use them.
		/// </summary>
		internal Bitmap FilterPlusIcon;
		internal Bitmap FilterIcon;
		/// <summary>
		/// Backs IsSplit, which OpenPaneFlags, every compare path and the gutter's Resize and Paint
		/// handlers test first.
		/// </summary>
		private bool rightOpen;
		/// <summary>
		/// Backs IsBottomPanelOpen, which gates the height check in OnPanelResize, bottomResizer
		/// and, together with the collapsed flag, rowResizer.
		/// </summary>
		private bool bottomPanelOpen;
		private bool collapsed;
		private bool attachedProperty;
		/// <summary>
		/// Raised while MoveTab moves a page between sides and while OnLeftPaneResize realigns the
		/// gutter. While it holds, IsEditable is false and the gutter's Resize and Paint handlers
		/// do nothing, which keeps AlignLeftPane from re-entering itself.
		/// </summary>
		private bool resizing;
		internal TabContainer LeftTabs;
		internal TabContainer RightTabs;
		internal Panel LeftPane;
		internal Panel SplitterBar;
		/// <summary>
		/// Each resizer gets a lambda rather than a bool, so it reads the live IsSplit, IsCollapsed
		/// or IsBottomPanelOpen value every time it consults the condition, not the value at
		/// construction.
		/// </summary>
		private ColumnResizer paneResizer;
		private ColumnResizer splitterResizer;
		internal TableLayoutPanel BottomLayout;
		internal Panel BottomSplitter;
		private ColumnResizer bottomResizer;
		private Panel rowHandlePanel;
		private RowResizeHandler rowResizer;
		/// <summary>
		/// Null until a side is picked; the ActiveTabs getter then answers LeftTabs, so callers
		/// never see null.
		/// </summary>
		private TabContainer activeTabs;
		/// <summary>
		/// The gutter code uses ActiveDiff only when its ViewPanel is this panel's LeftPane, and
		/// PendingDiff only when its Canvas is LeftPane. IsIdentical, OnLeftPanePaint and
		/// AlignLeftPane all apply that check, so a diff drawn on another panel is ignored here.
		/// </summary>
		public DiffView ActiveDiff;
		public RelationConnector PendingDiff;
		/// <summary>
		/// int.MinValue means no Go To Line box has been shown yet; ShowGoToLine then derives a
		/// default position from the panel. lastLineInput keeps the last typed text and starts as
		/// "1".
		/// </summary>
		private int lastDialogX;
		private int lastDialogY;
		private string lastLineInput;
		/// <summary>
		/// Starts false so that the UpdateTransferTips(true) call in InitializeLayout differs from
		/// it and really sets the first tooltips; UpdateTransferTips returns at once when asked for
		/// the state it already has.
		/// </summary>
		private bool mergeTipsPlain;
		private Rectangle dragBounds;
		/// <summary>
		/// Makes Dispose do its clean-up once; a second call returns before reaching base.Dispose.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// The last non-zero height of row 3, saved by HideBottomPanel and given back by
		/// ShowBottomPanel. The first hide during construction stores the DPI-scaled row height,
		/// for example 250 at a scale of 1.25.
		/// </summary>
		private float bottomHeight=200F;
		/// <summary>
		/// Height of row 3 while collapsed. RestoreLayout saves it when it is non-zero and
		/// CollapseLayout applies it again.
		/// </summary>
		private float collapsedBottomHeight=100F;
		/// <summary>
		/// The BottomLayout column widths in the restored layout: 20 percent, 10 pixels, 80
		/// percent. CollapseLayout saves the current widths here before forcing 0/0/100, and
		/// RestoreLayout puts them back.
		/// </summary>
		private float bottomLeftWidth=20F;
		private float bottomMiddleWidth=10F;
		private float bottomRightWidth=80F;

		/// <summary>
		/// The order is fixed. CreateIcons must run before InitializeLayout, because the buttons
		/// are built from those bitmaps, and InitializeLayout also creates TabsPanel,
		/// rowHandlePanel, BottomLayout and BottomSplitter. The Controls.Add calls and the resizers
		/// below need all of these.
		/// </summary>
		public SplitEditorPanel(MainForm owner,Size size,DiagramStyle style,bool embedded) {
			mainForm=owner;
			Style=style;
			rightOpen=false;
			bottomPanelOpen=false;
			dragBounds=new Rectangle(0,0,0,0);

			CreateIcons();
			Name=System.Guid.NewGuid().ToString();
			InitializeLayout(embedded,size);

			LeftPane=new Panel();
			SplitterBar=new Panel();

			LeftTabs=new TabContainer(this);
			RightTabs=new TabContainer(this);

			LeftTabs.IsPrimary=true;

			ActiveDiff=null;
			PendingDiff=null;

			LeftPane.Left=0;
			// ColumnStyles[1] was set to 30 absolute, so the gutter starts 30 px wide.
			// RowStyles[1] is a 100 percent row, so the cast gives 100 here as a starting height
			// until the table layout sizes the cell.
			LeftPane.Width=(int)ColumnStyles[1].Width;
			LeftPane.Top=0;
			LeftPane.Height=(int)RowStyles[1].Height;
			LeftPane.Anchor=System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			LeftPane.Padding=new System.Windows.Forms.Padding(0);
			LeftPane.Margin=new System.Windows.Forms.Padding(0);
			LeftPane.Name=System.Guid.NewGuid().ToString();

			SplitterBar.Left=0;
			// Four pixels matches the width that CollapseLayout gives column 3, the only column
			// this bar is placed in.
			SplitterBar.Width=4;
			SplitterBar.Top=0;
			SplitterBar.Height=(int)RowStyles[1].Height;
			SplitterBar.Anchor=System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			SplitterBar.Padding=new System.Windows.Forms.Padding(0);
			SplitterBar.Margin=new System.Windows.Forms.Padding(0);
			SplitterBar.Name=System.Guid.NewGuid().ToString();

			// SplitterBar sits in column 3, which is 0 px wide except in CollapseLayout (4 px), so
			// this resizer's condition reads IsCollapsed.
			splitterResizer=new ColumnResizer(()=>{return IsCollapsed;},this,1,3,SplitterBar);

			LeftPane.Paint+=new System.Windows.Forms.PaintEventHandler(OnLeftPanePaint);
			LeftPane.Resize+=new System.EventHandler(OnLeftPaneResize);
			// LeftPane is the gutter between the two tab containers in column 1. Its resizer
			// follows IsSplit, because ShowSinglePane takes that column down to 0 px.
			paneResizer=new ColumnResizer(()=>{return IsSplit;},this,1,1,LeftPane);

			// Row 1 holds left tabs, gutter and right tabs in columns 0 to 2. BottomLayout sits in
			// row 3, column 0, and is not given a column span here.
			Controls.Add(LeftTabs,0,1);
			Controls.Add(LeftPane,1,1);
			Controls.Add(RightTabs,2,1);
			Controls.Add(BottomLayout,0,3);

			Controls.Add(SplitterBar,3,1);

			// When embedded, the main form's tree panel takes column 4 and spans rows 1 to 3. That
			// column stays 0 px wide until CollapseLayout sets it to 250.
			if(embedded) {
				Controls.Add(mainForm.TreePanel,4,1);
				SetRowSpan(mainForm.TreePanel,3);
			}

			Resize+=new System.EventHandler(OnPanelResize);
			
			// Acts on BottomLayout, not on this table; its handle is BottomSplitter in
			// BottomLayout's middle column, which matters only while the bottom panel is open.
			bottomResizer=new ColumnResizer(()=>{return IsBottomPanelOpen;},BottomLayout,0,1,BottomSplitter);
			// Row 2 is the handle row. It is non-zero (5 px) only after ShowBottomPanel or
			// CollapseLayout, which matches the two flags this condition reads.
			rowResizer=new RowResizeHandler(()=>{return (IsBottomPanelOpen||IsCollapsed);},this,2,rowHandlePanel);
			
			UiHelper.RegisterControl(this);
			UiHelper.RegisterControl(LeftTabs);
			UiHelper.RegisterControl(RightTabs);
			UiHelper.RegisterControl(LeftPane);
			UiHelper.RegisterControl(BottomLayout);
			UiHelper.RegisterControl(BottomSplitter);

			lastLineInput="1";
			lastDialogX=int.MinValue;
			lastDialogY=int.MinValue;
		}
		/// <summary>
		/// Detaches the handlers added in the constructor and drops references to the owner, the
		/// child controls and the comparison objects. The disposed flag makes a repeated call
		/// return early.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposed) {
				return;
			}
			if(disposing) {
				// Removing with a freshly created delegate works because delegates compare equal
				// when they share the same target and method.
				LeftPane.Paint-=new System.Windows.Forms.PaintEventHandler(OnLeftPanePaint);
				LeftPane.Resize-=new System.EventHandler(OnLeftPaneResize);
				
				Resize-=new System.EventHandler(OnPanelResize);

				mainForm=null;
				Style=null;

				LeftTabs=null;
				RightTabs=null;
	
				LeftPane=null;
				SplitterBar=null;
	
				paneResizer=null;
				splitterResizer=null;
	
				BottomLayout=null;
				bottomResizer=null;
				BottomSplitter=null;
				rowHandlePanel=null;
				TabsPanel=null;

				activeTabs=null;

				ActiveDiff=null;
				PendingDiff=null;
			}
			// Set before base.Dispose, so the flag already holds if base.Dispose calls back into
			// this override.
			disposed=true;
			base.Dispose(disposing);
		}
		private AppContext ConfigStore {
			get {
				return mainForm.ConfigStore;
			}
		}
		/// <summary>
		/// Keeps the editor row at least 200 px tall while the bottom panel is open by taking the
		/// shortfall from row 3. For example, LeftTabs at 150 px gives a shortage of 50, so a 260
		/// px row 3 drops to 210; row 3 never goes below 0. Resizes while the form is minimized are
		/// ignored.
		/// </summary>
		private void OnPanelResize(object sender,EventArgs e) {
			if(IsBottomPanelOpen&&mainForm!=null&&mainForm.WindowState!=FormWindowState.Minimized) {
				int shortage=200-LeftTabs.Height;

				if(shortage>0) {
					RowStyles[3].Height=Math.Max(0,RowStyles[3].Height-shortage);
				}
			}
		}
		/// <summary>
		/// Focuses the grid when the editor reports IsTableView, otherwise its text buffer.
		/// </summary>
		public void BringEditorToFront() {
			XmlGridEditor editor=GetActiveEditor();

			// The form and then this panel are raised before focus moves, so the focused control
			// belongs to a window that is in front.
			mainForm.BringToFront();
			BringToFront();

			if(editor!=null) {
				if(editor.IsTableView) {
					editor.FocusEditor();
					return;
				}
				editor.Buffer.Focus();
			}
		}
		/// <summary>
		/// Multiplies by the owner's DpiScale and truncates, for example 15 at 1.5 gives 22. It
		/// returns the value unchanged when there is no owner yet or the scale is exactly 1.
		/// </summary>
		private int ScaleValue(int value) {
			if(mainForm!=null&&mainForm.DpiScale!=1) {
				return (int)(value*mainForm.DpiScale);
			}
			return value;
		}
		/// <summary>
		/// Builds every button, the tooltip host, the 5 by 4 grid, the toolbar strip and
		/// BottomLayout, then hides the bottom panel. It reads the icon fields, so CreateIcons must
		/// have run first.
		/// </summary>
		private void InitializeLayout(bool embedded,Size size) {
			TabsPanel=new Panel();
			Tips=new ToolTip();

			rowHandlePanel=new Panel();

			openLeftButton=new ActionButton(openIcon,openIconGray);
			openRightButton=new ActionButton(openIcon,openIconGray);
			saveLeftButton=new ActionButton(saveIcon,saveIconGray);
			saveRightButton=new ActionButton(saveIcon,saveIconGray);
			undoLeftButton=new ActionButton(undoIcon,undoIconGray);
			undoRightButton=new ActionButton(undoIcon,undoIconGray);
			redoLeftButton=new ActionButton(redoIcon,redoIconGray);
			redoRightButton=new ActionButton(redoIcon,redoIconGray);
			nextDiffButton=new ActionButton(nextIcon,nextIconGray);
			prevDiffButton=new ActionButton(prevIcon,prevIconGray);
			copyToLeftButton=new ActionButton(leftArrowIcon,leftArrowIconGray);
			copyToRightButton=new ActionButton(rightArrowIcon,rightArrowIconGray);
			compareButton=new ActionButton(compareIcon,compareIconGray);
			// These three buttons get null as their disabled image. Their enabled state is
			// therefore changed elsewhere through Enabled and not Active, because the Active
			// setter would put that null image on the button.
			linkButton=new ActionButton(linkIcon,null);
			alignButton=new ActionButton(alignIcon,null);
			nextOccurrenceButton=new ActionButton(nextOccurrenceIcon,nextOccurrenceIconGray);
			prevOccurrenceButton=new ActionButton(prevOccurrenceIcon,prevOccurrenceIconGray);
			transferLeftButton=new ActionButton(transferLeftIcon,transferLeftIconGray);
			transferRightButton=new ActionButton(transferRightIcon,transferRightIconGray);
			barButton=new ActionButton(barLinesIcon,null);
			findButton=new ActionButton(findIcon,findIconGray);
			replaceLeftButton=new ActionButton(replaceLeftIcon,replaceLeftIconGray);
			replaceRightButton=new ActionButton(replaceRightIcon,replaceRightIconGray);
			addLeftButton=new ActionButton(addLeftIcon,addLeftIconGray);
			addRightButton=new ActionButton(addRightIcon,addRightIconGray);
			runButton=new ActionButton(runIcon,runIconGray);
			runAllButton=new ActionButton(runAllIcon,runAllIconGray);
			runScriptButton=new ActionButton(runScriptIcon,runScriptIconGray);


			// Columns are: left tabs at 50 percent, gutter at 30 px, right tabs at 50 percent,
			// splitter at 0 and tree at 0. The two zero columns open only in the collapsed layout.
			Anchor=AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			ColumnCount=5;
			RowCount=4;
			ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,50F));
			ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute,30F));
			ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,50F));
			ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute,0F));
			ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute,0F));
			// The top offset is 24 instead of 2 when embedded. Both offsets are DPI-scaled, and
			// the size below subtracts them, plus one pixel, from the size given.
			Location=new Point(ScaleValue(2),ScaleValue(embedded?24:2));
			Margin=new System.Windows.Forms.Padding(0);
			// Rows are: toolbar 20 px, editors 100 percent, handle 15 px, bottom bottomHeight px,
			// all scaled. HideBottomPanel at the end of this method takes rows 2 and 3 back to 0.
			RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute,ScaleValue(20)));
			RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent,100F));
			RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute,ScaleValue(15)));
			RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute,ScaleValue((int)bottomHeight)));
			Size=new Size(size.Width-Location.X-1,size.Height-Location.Y-1);
			TabIndex=14;
			// The handle panel spans the three editor columns of row 2 and leaves the splitter and
			// tree columns out.
			SetColumnSpan(rowHandlePanel,3);
			rowHandlePanel.Anchor=AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			rowHandlePanel.Padding=new Padding(0);
			rowHandlePanel.Margin=new Padding(0);
			// The timings are in milliseconds: a tooltip appears after half a second, stays ten
			// seconds, and moving to another button shows the next one after a tenth of a second.
			Tips.AutoPopDelay=10000;
			Tips.InitialDelay=500;
			Tips.ReshowDelay=100;
			// The strip spans all five columns. Its design width of 781 is what the right-hand
			// group's position 758 is measured against: 758 plus a 20 px button ends at 778,
			// inside the strip, and the Right anchor keeps that gap as the strip widens.
			SetColumnSpan(TabsPanel,5);
			TabsPanel.Dock=System.Windows.Forms.DockStyle.Fill;
			TabsPanel.Location=new System.Drawing.Point(0,0);
			TabsPanel.Margin=new System.Windows.Forms.Padding(0);
			TabsPanel.Size=new Size(781,20);
			TabsPanel.TabIndex=0;
			TabsPanel.Controls.Add(copyToRightButton);
			TabsPanel.Controls.Add(copyToLeftButton);
			TabsPanel.Controls.Add(prevDiffButton);
			TabsPanel.Controls.Add(nextDiffButton);
			TabsPanel.Controls.Add(saveRightButton);
			TabsPanel.Controls.Add(saveLeftButton);
			TabsPanel.Controls.Add(openRightButton);
			TabsPanel.Controls.Add(openLeftButton);
			TabsPanel.Controls.Add(undoRightButton);
			TabsPanel.Controls.Add(undoLeftButton);
			TabsPanel.Controls.Add(redoRightButton);
			TabsPanel.Controls.Add(redoLeftButton);
			TabsPanel.Controls.Add(compareButton);
			TabsPanel.Controls.Add(linkButton);
			TabsPanel.Controls.Add(alignButton);
			TabsPanel.Controls.Add(transferRightButton);
			TabsPanel.Controls.Add(transferLeftButton);
			TabsPanel.Controls.Add(prevOccurrenceButton);
			TabsPanel.Controls.Add(nextOccurrenceButton);
			TabsPanel.Controls.Add(barButton);
			TabsPanel.Controls.Add(findButton);
			TabsPanel.Controls.Add(replaceLeftButton);
			TabsPanel.Controls.Add(addLeftButton);
			TabsPanel.Controls.Add(replaceRightButton);
			TabsPanel.Controls.Add(addRightButton);
			TabsPanel.Controls.Add(runButton);
			TabsPanel.Controls.Add(runAllButton);
			TabsPanel.Controls.Add(runScriptButton);
			// A running x coordinate in TabsPanel. Adding 25 after a button leaves a 5 px gap
			// after its 20 px face, 35 leaves 15 px, and 50 skips a whole slot.
			int position=0;

			// These settings repeat what the ActionButton constructor does; the Size of 20 by 20
			// here replaces the RowResizeHandler.ButtonSize square set there.
			openLeftButton.BackColor=System.Drawing.SystemColors.Control;
			openLeftButton.FlatAppearance.BorderSize=0;
			openLeftButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			openLeftButton.Location=new System.Drawing.Point(position,0);
			openLeftButton.Margin=new System.Windows.Forms.Padding(0);
			openLeftButton.Name="openLeftButton";
			openLeftButton.Size=new System.Drawing.Size(20,20);
			openLeftButton.TabIndex=1;
			// Tooltip texts here and further down are produced at run time by UiHelper.Decode from
			// a byte table and a number.
			Tips.SetToolTip(openLeftButton,UiHelper.Decode(new byte[]{108,83,70,77,3,69,74,79,70},35));
			openLeftButton.UseVisualStyleBackColor=false;
			openLeftButton.Click+= new EventHandler(OnOpenLeftClick);
			position+=25;

			// Both save buttons start inactive with their gray image; SetNavigationEnabled turns
			// them on per side.
			saveLeftButton.Active=false;
			saveLeftButton.BackColor=System.Drawing.SystemColors.Control;
			saveLeftButton.FlatAppearance.BorderSize=0;
			saveLeftButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			saveLeftButton.Location=new System.Drawing.Point(position,0);
			saveLeftButton.Margin=new System.Windows.Forms.Padding(0);
			saveLeftButton.Name="saveLeftButton";
			saveLeftButton.Size=new System.Drawing.Size(20,20);
			saveLeftButton.TabIndex=2;
			Tips.SetToolTip(saveLeftButton,UiHelper.Decode(new byte[]{84,102,113,98,39,97,110,107,98},7));
			saveLeftButton.UseVisualStyleBackColor=false;
			saveLeftButton.Click+= new EventHandler(OnSaveLeftClick);
			position+=35;

			undoLeftButton.BackColor=System.Drawing.SystemColors.Control;
			undoLeftButton.FlatAppearance.BorderSize=0;
			undoLeftButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			undoLeftButton.Location=new System.Drawing.Point(position,0);
			undoLeftButton.Margin=new System.Windows.Forms.Padding(0);
			undoLeftButton.Name="undoLeftButton";
			undoLeftButton.Size=new System.Drawing.Size(20,20);
			undoLeftButton.TabIndex=3;
			Tips.SetToolTip(undoLeftButton,UiHelper.Decode(new byte[]{149,174,164,175},192));
			undoLeftButton.UseVisualStyleBackColor=false;
			undoLeftButton.Click+= new EventHandler(OnUndoLeftClick);
			position+=25;

			redoLeftButton.BackColor=System.Drawing.SystemColors.Control;
			redoLeftButton.FlatAppearance.BorderSize=0;
			redoLeftButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			redoLeftButton.Location=new System.Drawing.Point(position,0);
			redoLeftButton.Margin=new System.Windows.Forms.Padding(0);
			redoLeftButton.Name="redoLeftButton";
			redoLeftButton.Size=new System.Drawing.Size(20,20);
			redoLeftButton.TabIndex=4;
			Tips.SetToolTip(redoLeftButton,UiHelper.Decode(new byte[]{186,141,140,135},232));
			redoLeftButton.UseVisualStyleBackColor=false;
			redoLeftButton.Click+= new EventHandler(OnRedoLeftClick);
			// This jumps to the right-hand group, laid out from right to left: redo at 758, undo
			// at 733, save at 698 and open at 673.
			position=758;

			// Top and Right anchoring keeps the right-hand group at a fixed distance from the
			// strip's right edge when the panel resizes.
			redoRightButton.Anchor=AnchorStyles.Top | AnchorStyles.Right;
			redoRightButton.BackColor=System.Drawing.SystemColors.Control;
			redoRightButton.FlatAppearance.BorderSize=0;
			redoRightButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			redoRightButton.Location=new System.Drawing.Point(position,0);
			redoRightButton.Margin=new System.Windows.Forms.Padding(0);
			redoRightButton.Name="redoRightButton";
			redoRightButton.Size=new System.Drawing.Size(20,20);
			redoRightButton.TabIndex=17;
			Tips.SetToolTip(redoRightButton,UiHelper.Decode(new byte[]{29,42,43,32},79));
			redoRightButton.UseVisualStyleBackColor=false;
			redoRightButton.Click+= new EventHandler(OnRedoRightClick);
			position-=25;

			undoRightButton.Anchor=AnchorStyles.Top | AnchorStyles.Right;
			undoRightButton.BackColor=System.Drawing.SystemColors.Control;
			undoRightButton.FlatAppearance.BorderSize=0;
			undoRightButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			undoRightButton.Location=new System.Drawing.Point(position,0);
			undoRightButton.Margin=new System.Windows.Forms.Padding(0);
			undoRightButton.Name="undoRightButton";
			undoRightButton.Size=new System.Drawing.Size(20,20);
			undoRightButton.TabIndex=16;
			Tips.SetToolTip(undoRightButton,UiHelper.Decode(new byte[]{107,80,90,81},62));
			undoRightButton.UseVisualStyleBackColor=false;
			undoRightButton.Click+= new System.EventHandler(OnUndoRightClick);
			position-=35;

			saveRightButton.Active=false;
			saveRightButton.Anchor=AnchorStyles.Top | AnchorStyles.Right;
			saveRightButton.BackColor=System.Drawing.SystemColors.Control;
			saveRightButton.FlatAppearance.BorderSize=0;
			saveRightButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			saveRightButton.Location=new System.Drawing.Point(position,0);
			saveRightButton.Margin=new System.Windows.Forms.Padding(0);
			saveRightButton.Name="saveRightButton";
			saveRightButton.Size=new System.Drawing.Size(20,20);
			saveRightButton.TabIndex=19;
			Tips.SetToolTip(saveRightButton,UiHelper.Decode(new byte[]{230,212,195,208,149,211,220,217,208},181));
			saveRightButton.UseVisualStyleBackColor=false;
			saveRightButton.Click+= new EventHandler(OnSaveRightClick);
			position-=25;

			openRightButton.Anchor=AnchorStyles.Top | AnchorStyles.Right;
			openRightButton.BackColor=System.Drawing.SystemColors.Control;
			openRightButton.FlatAppearance.BorderSize=0;
			openRightButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			openRightButton.Location=new System.Drawing.Point(position,0);
			openRightButton.Margin=new System.Windows.Forms.Padding(0);
			openRightButton.Name="openRightButton";
			openRightButton.Size=new System.Drawing.Size(20,20);
			openRightButton.TabIndex=18;
			Tips.SetToolTip(openRightButton,UiHelper.Decode(new byte[]{144,175,186,177,255,185,182,179,186},223));
			openRightButton.UseVisualStyleBackColor=false;
			openRightButton.Click+= new EventHandler(OnOpenRightClick);
			// The middle group starts at 225. Its buttons use Anchor None, so WinForms moves each
			// by half of any width change of the strip and the group stays centred.
			position=225;

			copyToLeftButton.Active=false;
			copyToLeftButton.Anchor=AnchorStyles.None;
			copyToLeftButton.BackColor=System.Drawing.SystemColors.Control;
			copyToLeftButton.FlatAppearance.BorderSize=0;
			copyToLeftButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			copyToLeftButton.Location=new System.Drawing.Point(position,0);
			copyToLeftButton.Margin=new System.Windows.Forms.Padding(0);
			copyToLeftButton.Name="copyToLeftButton";
			copyToLeftButton.Size=new System.Drawing.Size(20,20);
			copyToLeftButton.TabIndex=5;
			copyToLeftButton.UseVisualStyleBackColor=false;
			copyToLeftButton.Click+= new EventHandler(OnCopyToLeftClick);

			// The run button occupies the same slot as copyToLeftButton (225). ShowEditButtons
			// always gives the two opposite visibility, so only one of them shows.
			runButton.Visible=false;
			runButton.Anchor=AnchorStyles.None;
			runButton.BackColor=System.Drawing.SystemColors.Control;
			runButton.FlatAppearance.BorderSize=0;
			runButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			runButton.Location=new System.Drawing.Point(position,0);
			runButton.Margin=new System.Windows.Forms.Padding(0);
			runButton.Name="runButton";
			runButton.Size=new System.Drawing.Size(20,20);
			runButton.TabIndex=14;
			runButton.UseVisualStyleBackColor=false;
			runButton.Click+= new EventHandler(OnRunClick);
			position+=25;

			nextDiffButton.Active=false;
			nextDiffButton.Anchor=AnchorStyles.None;
			nextDiffButton.BackColor=System.Drawing.SystemColors.Control;
			nextDiffButton.FlatAppearance.BorderSize=0;
			nextDiffButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			nextDiffButton.Location=new System.Drawing.Point(position,0);
			nextDiffButton.Margin=new System.Windows.Forms.Padding(0);
			nextDiffButton.Name="nextDiffButton";
			nextDiffButton.Size=new System.Drawing.Size(20,20);
			nextDiffButton.TabIndex=6;
			Tips.SetToolTip(nextDiffButton,UiHelper.Decode(new byte[]{114,89,68,72,28,88,85,90,90,89,78,89,82,95,89,28,20,125,80,72,23,120,83,75,82,21},60));
			nextDiffButton.UseVisualStyleBackColor=false;
			nextDiffButton.Click+= new EventHandler(OnNextDiffClick);

			// runAllButton shares slot 250 with nextDiffButton, in the same way as the run button
			// above.
			runAllButton.Visible=false;
			runAllButton.Anchor=AnchorStyles.None;
			runAllButton.BackColor=System.Drawing.SystemColors.Control;
			runAllButton.FlatAppearance.BorderSize=0;
			runAllButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			runAllButton.Location=new System.Drawing.Point(position,0);
			runAllButton.Margin=new System.Windows.Forms.Padding(0);
			runAllButton.Name="runAllButton";
			runAllButton.Size=new System.Drawing.Size(20,20);
			runAllButton.TabIndex=14;
			runAllButton.UseVisualStyleBackColor=false;
			runAllButton.Click+= new EventHandler(OnRunAllClick);
			position+=25;

			prevDiffButton.Active=false;
			prevDiffButton.Anchor=AnchorStyles.None;
			prevDiffButton.BackColor=System.Drawing.SystemColors.Control;
			prevDiffButton.FlatAppearance.BorderSize=0;
			prevDiffButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			prevDiffButton.Location=new System.Drawing.Point(position,0);
			prevDiffButton.Margin=new System.Windows.Forms.Padding(0);
			prevDiffButton.Name="prevDiffButton";
			prevDiffButton.Size=new System.Drawing.Size(20,20);
			prevDiffButton.TabIndex=7;
			Tips.SetToolTip(prevDiffButton,UiHelper.Decode(new byte[]{213,247,224,243,236,234,240,246,165,225,236,227,227,224,247,224,235,230,224,165,173,196,233,241,174,208,245,172},133));
			prevDiffButton.UseVisualStyleBackColor=false;
			prevDiffButton.Click+= new EventHandler(OnPrevDiffClick);
			position+=25;

			copyToRightButton.Active=false;
			copyToRightButton.Anchor=AnchorStyles.None;
			copyToRightButton.BackColor=System.Drawing.SystemColors.Control;
			copyToRightButton.FlatAppearance.BorderSize=0;
			copyToRightButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			copyToRightButton.Location=new System.Drawing.Point(position,0);
			copyToRightButton.Margin=new System.Windows.Forms.Padding(0);
			copyToRightButton.Name="copyToRightButton";
			copyToRightButton.Size=new System.Drawing.Size(20,20);
			copyToRightButton.TabIndex=8;
			copyToRightButton.UseVisualStyleBackColor=false;
			copyToRightButton.Click+= new EventHandler(OnCopyToRightClick);

			// runScriptButton shares slot 300 with copyToRightButton; the following step of 50
			// leaves an empty slot before compare at 350.
			runScriptButton.Visible=false;
			runScriptButton.Anchor=AnchorStyles.None;
			runScriptButton.BackColor=System.Drawing.SystemColors.Control;
			runScriptButton.FlatAppearance.BorderSize=0;
			runScriptButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			runScriptButton.Location=new System.Drawing.Point(position,0);
			runScriptButton.Margin=new System.Windows.Forms.Padding(0);
			runScriptButton.Name="runScriptButton";
			runScriptButton.Size=new System.Drawing.Size(20,20);
			runScriptButton.TabIndex=14;
			runScriptButton.UseVisualStyleBackColor=false;
			runScriptButton.Click+= new EventHandler(OnRunScriptClick);
			position+=50;

			compareButton.Active=false;
			compareButton.Anchor=AnchorStyles.None;
			compareButton.BackColor=System.Drawing.SystemColors.Control;
			compareButton.FlatAppearance.BorderSize=0;
			compareButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			compareButton.Location=new System.Drawing.Point(position,0);
			compareButton.Margin=new System.Windows.Forms.Padding(0);
			compareButton.Name="compareButton";
			compareButton.Size=new System.Drawing.Size(20,20);
			compareButton.TabIndex=9;
			Tips.SetToolTip(compareButton,UiHelper.Decode(new byte[]{220,240,242,239,254,237,250,191,183,217,170,182},159));
			compareButton.UseVisualStyleBackColor=false;
			compareButton.Click+= new EventHandler(OnCompareClick);
			// The slot after compare (350 + 35 = 385) is remembered so that a second row of
			// optional buttons can reuse the same positions below.
			int afterCompare=position;
			position+=35;

			// Link (385) and align (410) start hidden; their visibility is set from outside
			// through SetLinkButtonVisible and SetAlignButtonVisible, and ShowEditButtons.
			linkButton.Visible=false;
			linkButton.Anchor=AnchorStyles.None;
			linkButton.BackColor=System.Drawing.SystemColors.Control;
			linkButton.FlatAppearance.BorderSize=0;
			linkButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			linkButton.Location=new System.Drawing.Point(position,0);
			linkButton.Margin=new System.Windows.Forms.Padding(0);
			linkButton.Name="linkButton";
			linkButton.Size=new System.Drawing.Size(20,20);
			linkButton.TabIndex=10;
			Tips.SetToolTip(linkButton,UiHelper.Decode(new byte[]{7,60,59,35,116,29,58,56,61,58,49,116,16,61,50,50,49,38,49,58,55,49,39},84));
			linkButton.UseVisualStyleBackColor=false;
			linkButton.Click+= new EventHandler(OnLinkClick);
			position+=25;

			alignButton.Visible=false;
			alignButton.Anchor=AnchorStyles.None;
			alignButton.BackColor=System.Drawing.SystemColors.Control;
			alignButton.FlatAppearance.BorderSize=0;
			alignButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			alignButton.Location=new System.Drawing.Point(position,0);
			alignButton.Margin=new System.Windows.Forms.Padding(0);
			alignButton.Name="alignButton";
			alignButton.Size=new System.Drawing.Size(20,20);
			alignButton.TabIndex=11;
			Tips.SetToolTip(alignButton,UiHelper.Decode(new byte[]{154,189,183,182,163,182,189,183,182,189,167,243,128,176,161,188,191,191,186,189,180},211));
			alignButton.UseVisualStyleBackColor=false;
			alignButton.Click+= new EventHandler(OnAlignClick);
			position+=50;

			// The text-transfer and occurrence buttons take slots 460, 485, 510 and 535 and start
			// hidden and inactive.
			transferLeftButton.Visible=false;
			transferLeftButton.Active=false;
			transferLeftButton.Anchor=AnchorStyles.None;
			transferLeftButton.BackColor=System.Drawing.SystemColors.Control;
			transferLeftButton.FlatAppearance.BorderSize=0;
			transferLeftButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			transferLeftButton.Location=new System.Drawing.Point(position,0);
			transferLeftButton.Margin=new System.Windows.Forms.Padding(0);
			transferLeftButton.Name="transferLeftButton";
			transferLeftButton.Size=new System.Drawing.Size(20,20);
			transferLeftButton.TabIndex=12;
			Tips.SetToolTip(transferLeftButton,UiHelper.Decode(new byte[]{162,138,157,136,138,207,131,134,129,138,207,139,134,137,137,138,157,138,129,140,138,207,137,157,128,130,207,157,134,136,135,155,207,155,128,207,131,138,137,155,207,199,188,135,134,137,155,196,174,131,155,196,163,138,137,155,198},239));
			transferLeftButton.UseVisualStyleBackColor=false;
			transferLeftButton.Click+= new EventHandler(OnTransferLeftClick);
			position+=25;

			nextOccurrenceButton.Visible=false;
			nextOccurrenceButton.Active=false;
			nextOccurrenceButton.Anchor=AnchorStyles.None;
			nextOccurrenceButton.BackColor=System.Drawing.SystemColors.Control;
			nextOccurrenceButton.FlatAppearance.BorderSize=0;
			nextOccurrenceButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			nextOccurrenceButton.Location=new System.Drawing.Point(position,0);
			nextOccurrenceButton.Margin=new System.Windows.Forms.Padding(0);
			nextOccurrenceButton.Name="nextOccurrenceButton";
			nextOccurrenceButton.Size=new System.Drawing.Size(20,20);
			nextOccurrenceButton.TabIndex=13;
			Tips.SetToolTip(nextOccurrenceButton,UiHelper.Decode(new byte[]{131,168,181,185,237,161,164,163,168,237,169,164,171,171,168,191,168,163,174,168,237,229,158,165,164,171,185,230,140,161,185,230,137,162,186,163,228},205));
			nextOccurrenceButton.UseVisualStyleBackColor=false;
			nextOccurrenceButton.Click+= new EventHandler(OnNextOccurrenceClick);
			position+=25;

			prevOccurrenceButton.Visible=false;
			prevOccurrenceButton.Active=false;
			prevOccurrenceButton.Anchor=AnchorStyles.None;
			prevOccurrenceButton.BackColor=System.Drawing.SystemColors.Control;
			prevOccurrenceButton.FlatAppearance.BorderSize=0;
			prevOccurrenceButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			prevOccurrenceButton.Location=new System.Drawing.Point(position,0);
			prevOccurrenceButton.Margin=new System.Windows.Forms.Padding(0);
			prevOccurrenceButton.Name="prevOccurrenceButton";
			prevOccurrenceButton.Size=new System.Drawing.Size(20,20);
			prevOccurrenceButton.TabIndex=14;
			Tips.SetToolTip(prevOccurrenceButton,UiHelper.Decode(new byte[]{137,171,188,175,176,182,172,170,249,181,176,183,188,249,189,176,191,191,188,171,188,183,186,188,249,241,138,177,176,191,173,242,152,181,173,242,140,169,240},217));
			prevOccurrenceButton.UseVisualStyleBackColor=false;
			prevOccurrenceButton.Click+= new EventHandler(OnPrevOccurrenceClick);
			position+=25;

			transferRightButton.Visible=false;
			transferRightButton.Active=false;
			transferRightButton.Anchor=AnchorStyles.None;
			transferRightButton.BackColor=System.Drawing.SystemColors.Control;
			transferRightButton.FlatAppearance.BorderSize=0;
			transferRightButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			transferRightButton.Location=new System.Drawing.Point(position,0);
			transferRightButton.Margin=new System.Windows.Forms.Padding(0);
			transferRightButton.Name="transferRightButton";
			transferRightButton.Size=new System.Drawing.Size(20,20);
			transferRightButton.TabIndex=15;
			Tips.SetToolTip(transferRightButton,UiHelper.Decode(new byte[]{7,47,56,45,47,106,38,35,36,47,106,46,35,44,44,47,56,47,36,41,47,106,44,56,37,39,106,38,47,44,62,106,62,37,106,56,35,45,34,62,106,98,25,34,35,44,62,97,11,38,62,97,24,35,45,34,62,99},74));
			transferRightButton.UseVisualStyleBackColor=false;
			transferRightButton.Click+= new EventHandler(OnTransferRightClick);
			// This rewinds to 385, so the bar, find, replace and add buttons land on the same
			// slots as link, align and the four text buttons: bar at 385, find at 410,
			// replace-left at 460, add-left at 485, add-right at 510 and replace-right at 535.
			position=afterCompare+35;

			barButton.Visible=false;
			barButton.Anchor=AnchorStyles.None;
			barButton.BackColor=System.Drawing.SystemColors.Control;
			barButton.FlatAppearance.BorderSize=0;
			barButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			barButton.Location=new System.Drawing.Point(position,0);
			barButton.Margin=new System.Windows.Forms.Padding(0);
			barButton.Name="barButton";
			barButton.Size=new System.Drawing.Size(20,20);
			barButton.TabIndex=10;
			Tips.SetToolTip(barButton,UiHelper.Decode(new byte[]{212,243,249,248,237,248,243,249,248,243,233,189,206,248,241,248,254,233,244,242,243},157));
			barButton.UseVisualStyleBackColor=false;
			barButton.Click+= new EventHandler(OnBarClick);
			position+=25;

			findButton.Visible=false;
			findButton.Anchor=AnchorStyles.None;
			findButton.BackColor=System.Drawing.SystemColors.Control;
			findButton.FlatAppearance.BorderSize=0;
			findButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			findButton.Location=new System.Drawing.Point(position,0);
			findButton.Margin=new System.Windows.Forms.Padding(0);
			findButton.Name="findButton";
			findButton.Size=new System.Drawing.Size(20,20);
			findButton.TabIndex=11;
			Tips.SetToolTip(findButton,UiHelper.Decode(new byte[]{39,28,27,3,84,16,17,0,21,29,24,17,16,84,16,29,18,18,17,6,17,26,23,17,7,84,18,27,6,84,0,3,27,84,2,21,24,1,17,7,84,92,53,24,0,95,50,70,93},116));
			findButton.UseVisualStyleBackColor=false;
			findButton.Click+= new EventHandler(OnFindClick);
			position+=50;

			// The replace and add buttons get their tooltips from UpdateTransferTips instead of
			// here, because those texts depend on a mode.
			replaceLeftButton.Visible=false;
			replaceLeftButton.Anchor=AnchorStyles.None;
			replaceLeftButton.BackColor=System.Drawing.SystemColors.Control;
			replaceLeftButton.FlatAppearance.BorderSize=0;
			replaceLeftButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			replaceLeftButton.Location=new System.Drawing.Point(position,0);
			replaceLeftButton.Margin=new System.Windows.Forms.Padding(0);
			replaceLeftButton.Name="replaceLeftButton";
			replaceLeftButton.Size=new System.Drawing.Size(20,20);
			replaceLeftButton.TabIndex=12;
			replaceLeftButton.UseVisualStyleBackColor=false;
			replaceLeftButton.Click+= new EventHandler(OnReplaceLeftClick);
			position+=25;

			addLeftButton.Visible=false;
			addLeftButton.Anchor=AnchorStyles.None;
			addLeftButton.BackColor=System.Drawing.SystemColors.Control;
			addLeftButton.FlatAppearance.BorderSize=0;
			addLeftButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			addLeftButton.Location=new System.Drawing.Point(position,0);
			addLeftButton.Margin=new System.Windows.Forms.Padding(0);
			addLeftButton.Name="addLeftButton";
			addLeftButton.Size=new System.Drawing.Size(20,20);
			addLeftButton.TabIndex=13;
			addLeftButton.UseVisualStyleBackColor=false;
			addLeftButton.Click+= new EventHandler(OnAddLeftClick);
			position+=25;

			addRightButton.Visible=false;
			addRightButton.Anchor=AnchorStyles.None;
			addRightButton.BackColor=System.Drawing.SystemColors.Control;
			addRightButton.FlatAppearance.BorderSize=0;
			addRightButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			addRightButton.Location=new System.Drawing.Point(position,0);
			addRightButton.Margin=new System.Windows.Forms.Padding(0);
			addRightButton.Name="addRightButton";
			addRightButton.Size=new System.Drawing.Size(20,20);
			addRightButton.TabIndex=14;
			addRightButton.UseVisualStyleBackColor=false;
			addRightButton.Click+= new EventHandler(OnAddRightClick);
			position+=25;

			replaceRightButton.Visible=false;
			replaceRightButton.Anchor=AnchorStyles.None;
			replaceRightButton.BackColor=System.Drawing.SystemColors.Control;
			replaceRightButton.FlatAppearance.BorderSize=0;
			replaceRightButton.FlatStyle=System.Windows.Forms.FlatStyle.Flat;
			replaceRightButton.Location=new System.Drawing.Point(position,0);
			replaceRightButton.Margin=new System.Windows.Forms.Padding(0);
			replaceRightButton.Name="replaceRightButton";
			replaceRightButton.Size=new System.Drawing.Size(20,20);
			replaceRightButton.TabIndex=15;
			replaceRightButton.UseVisualStyleBackColor=false;
			replaceRightButton.Click+= new EventHandler(OnReplaceRightClick);
			
			// Reset to false just before the call so that UpdateTransferTips(true) does not return
			// early and the copy, replace and add buttons get their first tooltips.
			mergeTipsPlain=false;
			UpdateTransferTips(true);
			
			// BottomLayout has three columns: left tool panel at bottomLeftWidth percent,
			// BottomSplitter at bottomMiddleWidth px and the item list at bottomRightWidth
			// percent, all in one full-height row.
			BottomLayout=new TableLayoutPanel();
			BottomLayout.Anchor=AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			BottomLayout.ColumnCount=3;
			BottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,bottomLeftWidth));
			BottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute,bottomMiddleWidth));
			BottomLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent,bottomRightWidth));
			BottomLayout.Location=new Point(0,0);
			BottomLayout.Margin=new Padding(0);
			BottomLayout.RowCount=1;
			BottomLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent,100F));

			BottomSplitter=new Panel();
			BottomSplitter.Name="BottomSplitter";
			BottomSplitter.Anchor=AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			BottomSplitter.Padding=new Padding(0);
			BottomSplitter.Margin=new Padding(0);

			// Only when embedded does the bottom layout get the owner's tool panel and item list,
			// with BottomSplitter between them. Otherwise it holds nothing and the Controls.Find
			// lookups in RestoreLayout and CollapseLayout find nothing.
			if(embedded) {
				mainForm.ItemsPrimary.Anchor=AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				mainForm.ToolPanel.Anchor=AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				BottomLayout.Controls.Add(mainForm.ToolPanel,0,0);
				BottomLayout.Controls.Add(BottomSplitter,1,0);
				BottomLayout.Controls.Add(mainForm.ItemsPrimary,2,0);
			}

			// The panel starts with the bottom rows at 0. This first hide also stores the scaled
			// row 3 height into bottomHeight, because that height is still above 0 here.
			HideBottomPanel();

			if(embedded) {
				mainForm.TreePanel.Anchor=AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			}

			Controls.Add(TabsPanel,0,0);
			Controls.Add(rowHandlePanel,0,2);

			// One layout pass now, after all rows, columns and children exist, so the first
			// display already uses the final cells.
			PerformLayout();
		}
		/// <summary>
		/// Sets the copy, replace and add tooltips in one of two forms. With plain the base text is
		/// used alone; otherwise two more lines of text follow it on new lines. Asking for the form
		/// already in place does nothing, so repeated calls from SetMainButtonsState cost nothing.
		/// </summary>
		private void UpdateTransferTips(bool plain) {
			if(plain==mergeTipsPlain) {
				return;
			}
			string note=plain?"":Environment.NewLine+UiHelper.Decode(new byte[]{253,213,194,215,213,144,217,195,144,222,223,196,144,195,197,192,192,223,194,196,213,212,144,214,223,194,144,200,221,220,144,212,213,211,220,209,194,209,196,217,223,222,144,209,222,212,144,222,213,199,144,212,223,211,196,201,192,213,158},176)+Environment.NewLine+UiHelper.Decode(new byte[]{239,201,194,155,207,212,155,214,222,201,220,222,155,210,213,155,207,222,195,207,149},187);
			Tips.SetToolTip(copyToLeftButton,UiHelper.Decode(new byte[]{79,103,112,101,103,34,100,112,109,111,34,112,107,101,106,118,34,118,109,34,110,103,100,118,34,42,67,110,118,41,78,103,100,118,43},2)+note);
			Tips.SetToolTip(copyToRightButton,UiHelper.Decode(new byte[]{15,39,48,37,39,98,36,48,45,47,98,46,39,36,54,98,54,45,98,48,43,37,42,54,98,106,3,46,54,105,16,43,37,42,54,107},66)+note);
			Tips.SetToolTip(replaceLeftButton,UiHelper.Decode(new byte[]{75,99,116,97,99,38,96,116,105,107,38,116,111,97,110,114,38,114,105,38,106,99,96,114,38,100,115,114,38,105,104,106,127,38,98,111,96,96,99,116,99,104,114,38,112,103,106,115,99,117},6)+note);
			Tips.SetToolTip(addLeftButton,UiHelper.Decode(new byte[]{6,46,57,44,46,107,45,57,36,38,107,57,34,44,35,63,107,63,36,107,39,46,45,63,107,41,62,63,107,34,44,37,36,57,46,107,47,34,45,45,46,57,46,37,63,107,61,42,39,62,46,56},75)+note);

			Tips.SetToolTip(addRightButton,UiHelper.Decode(new byte[]{249,209,198,211,209,148,210,198,219,217,148,216,209,210,192,148,192,219,148,198,221,211,220,192,148,214,193,192,148,221,211,218,219,198,209,148,208,221,210,210,209,198,209,218,192,148,194,213,216,193,209,199},180)+note);
			Tips.SetToolTip(replaceRightButton,UiHelper.Decode(new byte[]{22,62,41,60,62,123,61,41,52,54,123,55,62,61,47,123,47,52,123,41,50,60,51,47,123,57,46,47,123,52,53,55,34,123,63,50,61,61,62,41,62,53,47,123,45,58,55,46,62,40},91)+note);
			// Recorded last, so the next call compares against the tooltips actually in place.
			mergeTipsPlain=plain;
		}
		/// <summary>
		/// Forwards the same two flags to both tab containers so the sides stay consistent.
		/// </summary>
		public void SetTabFlags(bool first,bool second) {
			LeftTabs.SetTabFlags(first,second);
			RightTabs.SetTabFlags(first,second);
		}
		/// <summary>
		/// Only a non-zero row 3 height is saved, so hiding an already hidden panel keeps the old
		/// height instead of storing 0.
		/// </summary>
		private void HideBottomPanel() {
			if(RowStyles[3].Height>0) {
				bottomHeight=RowStyles[3].Height;
			}
			RowStyles[2].Height=0;
			RowStyles[3].Height=0;
		}
		/// <summary>
		/// The form must be at least 205 px plus bottomHeight tall. With a bottomHeight of 200 that
		/// is 405, so a 300 px form is grown to 405. When the grown form would reach past the
		/// working area height, the form's Top is first moved up, but not above 0.
		/// </summary>
		private void ShowBottomPanel() {
			int required=205+(int)bottomHeight;
			if(mainForm.Height<required) {
				if(mainForm.Top+required>global::AppContext.WorkingArea.Height) {
					mainForm.Top=Math.Max(0,global::AppContext.WorkingArea.Height-Top-required);
				}
				mainForm.Height=required;
			}
			// The handle row gets a fixed 5 px and row 3 gets the remembered height; the search
			// controls then show in place of the output list.
			RowStyles[2].Height=5;
			RowStyles[3].Height=bottomHeight;
			ShowSearchControls(true);
			Refresh();
		}
		/// <summary>
		/// One-pane look: the strip and row 0 are hidden, the left tabs take all the width, the
		/// gutter is 0 px and the right column 0 percent. LeftTabs stops being marked primary.
		/// </summary>
		private void ShowSinglePane() {
			TabsPanel.Visible=false;
			ColumnStyles[0].SizeType=SizeType.Percent;
			ColumnStyles[0].Width=100;
			ColumnStyles[1].SizeType=SizeType.Absolute;
			ColumnStyles[1].Width=0;
			ColumnStyles[2].SizeType=SizeType.Percent;
			ColumnStyles[2].Width=0;
			RowStyles[0].Height=0;
			RowStyles[1].Height=100;
			LeftTabs.IsPrimary=false;
		}
		/// <summary>
		/// Returns to the split look: 50 percent on each side with a 30 px gutter, and the 20 px
		/// toolbar row with the compare buttons shown and the run buttons hidden.
		/// </summary>
		private void ShowBothPanes() {
			ColumnStyles[0].SizeType=SizeType.Percent;
			ColumnStyles[0].Width=50;
			ColumnStyles[1].SizeType=SizeType.Absolute;
			ColumnStyles[1].Width=30;
			ColumnStyles[2].SizeType=SizeType.Percent;
			ColumnStyles[2].Width=50;
			RowStyles[0].Height=20;
			ShowEditButtons(true);
			RowStyles[1].Height=100;
			TabsPanel.Visible=true;
			LeftTabs.IsPrimary=true;
		}
		/// <summary>
		/// Leaves the collapsed look. The collapsed bottom height is saved first when non-zero,
		/// then rows 0, 2 and 3 and columns 1 to 4 go to 0, the left tabs fill the width, the saved
		/// BottomLayout widths come back, and the tool panel and its splitter show again. The
		/// bottomPanelOpen flag is not changed here.
		/// </summary>
		private void RestoreLayout() {
			TabsPanel.Visible=false;
			if(RowStyles[3].Height>0) {
				collapsedBottomHeight=RowStyles[3].Height;
			}
			RowStyles[0].Height=0;
			RowStyles[2].Height=0;
			RowStyles[3].Height=0;
			RowStyles[1].Height=100;
			ColumnStyles[0].SizeType=SizeType.Percent;
			ColumnStyles[0].Width=100;
			ColumnStyles[1].SizeType=SizeType.Absolute;
			ColumnStyles[1].Width=0;
			ColumnStyles[2].SizeType=SizeType.Percent;
			ColumnStyles[2].Width=0;
			ColumnStyles[3].SizeType=SizeType.Absolute;
			ColumnStyles[3].Width=0;
			ColumnStyles[4].SizeType=SizeType.Absolute;
			ColumnStyles[4].Width=0;
			BottomLayout.ColumnStyles[0].Width=bottomLeftWidth;
			BottomLayout.ColumnStyles[1].Width=bottomMiddleWidth;
			BottomLayout.ColumnStyles[2].Width=bottomRightWidth;
			// The lookups go by control name and search nested children too. When the bottom
			// layout does not hold these controls (not embedded), the arrays are empty and nothing
			// changes.
			Control[] found=BottomLayout.Controls.Find(mainForm.ToolPanel.Name,true);
			if(found!=null&&found.Length>0) {
				found[0].Visible=true;
			}
			found=BottomLayout.Controls.Find(BottomSplitter.Name,true);
			if(found!=null&&found.Length>0) {
				found[0].Visible=true;
			}
			ShowSearchControls(true);
		}
		/// <summary>
		/// Enters the collapsed look. The schema of the active tab, or else the first entry of
		/// SchemaEntries, is selected in the tree, which therefore needs at least one entry when no
		/// tab is active.
		/// </summary>
		private void CollapseLayout() {
			XmlGridEditor editor=mainForm.GetActiveTab();
			if(editor!=null) {
				mainForm.AssemblyTree.SelectSchema(editor.Scheme.Name);
			} else {
				mainForm.AssemblyTree.SelectSchema(mainForm.SchemaEntries[0].Name);
			}
			// Row 1 becomes 80 percent because it is a percent row; the toolbar row is 20 px and
			// the handle row 5 px. Column 3 opens to 4 px for the splitter and column 4 to 250 px
			// for the tree.
			RowStyles[0].Height=20;
			RowStyles[1].Height=80;
			RowStyles[2].Height=5;
			ColumnStyles[3].SizeType=SizeType.Absolute;
			ColumnStyles[3].Width=4;
			ColumnStyles[4].SizeType=SizeType.Absolute;
			ColumnStyles[4].Width=250;
			mainForm.PopulateTree();
			// The bottom widths must be saved before they are set to 0/0/100 just below. Running
			// this twice without RestoreLayout in between would save the zeroed widths.
			bottomLeftWidth=BottomLayout.ColumnStyles[0].Width;
			bottomMiddleWidth=BottomLayout.ColumnStyles[1].Width;
			bottomRightWidth=BottomLayout.ColumnStyles[2].Width;
			BottomLayout.ColumnStyles[0].Width=0;
			BottomLayout.ColumnStyles[1].Width=0;
			BottomLayout.ColumnStyles[2].Width=100;
			Control[] found=BottomLayout.Controls.Find(mainForm.ToolPanel.Name,true);
			if(found!=null&&found.Length>0) {
				found[0].Visible=false;
			}
			found=BottomLayout.Controls.Find(BottomSplitter.Name,true);
			if(found!=null&&found.Length>0) {
				found[0].Visible=false;
			}
			// Passing false hides the compare buttons and shows the run buttons in their shared
			// slots; the output list then replaces the search controls.
			ShowEditButtons(false);
			RowStyles[3].Height=collapsedBottomHeight;
			ShowSearchControls(false);
			TabsPanel.Visible=true;
			Refresh();
		}
		/// <summary>
		/// Shows or hides the compare buttons and the right-side open, save, undo and redo buttons
		/// together. The three run buttons always get the opposite visibility, since they share
		/// slots with the copy and diff buttons.
		/// </summary>
		private void ShowEditButtons(bool visible) {
			copyToRightButton.Visible=visible;
			copyToLeftButton.Visible=visible;
			prevDiffButton.Visible=visible;
			nextDiffButton.Visible=visible;
			transferRightButton.Visible=visible;
			transferLeftButton.Visible=visible;
			prevOccurrenceButton.Visible=visible;
			nextOccurrenceButton.Visible=visible;
			compareButton.Visible=visible;
			linkButton.Visible=visible;
			alignButton.Visible=visible;
			barButton.Visible=visible;
			findButton.Visible=visible;
			replaceLeftButton.Visible=visible;
			addLeftButton.Visible=visible;
			replaceRightButton.Visible=visible;
			addRightButton.Visible=visible;
			saveRightButton.Visible=visible;
			openRightButton.Visible=visible;
			undoRightButton.Visible=visible;
			redoRightButton.Visible=visible;
			runButton.Visible=!visible;
			runAllButton.Visible=!visible;
			runScriptButton.Visible=!visible;
			// A first rough state based only on FontSizeLevel; UpdateRunButtons then narrows run
			// and run-all to the case where a text view is active.
			runButton.Active=mainForm.FontSizeLevel==1;
			runAllButton.Active=mainForm.FontSizeLevel==1;
			runScriptButton.Active=mainForm.FontSizeLevel==1;
			UpdateRunButtons();
		}
		/// <summary>
		/// Run and run-all need an active editor reporting IsTextView; all three need FontSizeLevel 1.
		/// Any exception disables all three.
		/// </summary>
		internal void UpdateRunButtons() {
			bool textActive=false;
			XmlGridEditor editor=mainForm.GetActiveTab();
			if(editor!=null&&editor.IsTextView) {
				textActive=true;
			}
			try {
				runButton.Active=textActive&&mainForm.FontSizeLevel==1;
				runAllButton.Active=textActive&&mainForm.FontSizeLevel==1;
				runScriptButton.Active=mainForm.FontSizeLevel==1;
				// Each tooltip is removed and then set again; with a FontSizeLevel other than 1,
				// the text from TableConstants.SeventeenthDecodedText is appended on a new line.
				Tips.SetToolTip(runButton,null);
				Tips.SetToolTip(runAllButton,null);
				Tips.SetToolTip(runScriptButton,null);
				Tips.SetToolTip(runButton,UiHelper.Decode(new byte[]{46,9,18,92,15,31,14,21,12,8,92,84,58,73,85},124)+(mainForm.FontSizeLevel!=1?Environment.NewLine+TableConstants.SeventeenthDecodedText:""));
				Tips.SetToolTip(runAllButton,UiHelper.Decode(new byte[]{88,115,126,120,112,59,125,116,105,59,126,105,105,116,105,104,59,51,88,111,105,119,48,93,46,50},27)+(mainForm.FontSizeLevel!=1?Environment.NewLine+TableConstants.SeventeenthDecodedText:""));
				Tips.SetToolTip(runScriptButton,UiHelper.Decode(new byte[]{139,168,189,170,161,233,186,170,187,160,185,189},201)+(mainForm.FontSizeLevel!=1?Environment.NewLine+TableConstants.SeventeenthDecodedText:""));
			} catch {
				runButton.Active=false;
				runAllButton.Active=false;
				runScriptButton.Active=false;
			}
		}
		/// <summary>
		/// The output list is always shown exactly when the search button, address panel, search
		/// box and tertiary item list are hidden, so the two sets take turns.
		/// </summary>
		private void ShowSearchControls(bool visible) {
			mainForm.SearchButton.Visible=visible;
			mainForm.AddressPanel.Visible=visible;
			mainForm.SearchBox.Visible=visible;
			mainForm.ItemsTertiary.Visible=visible;
			mainForm.OutputList.Visible=!visible;
		}
		public MainForm Owner {
			get {
				return mainForm;
			}
		}
		/// <summary>
		/// The getter never returns null, because an unset value falls back to LeftTabs. Every
		/// assignment, even of the side already active, makes the owner refresh its toolbar.
		/// </summary>
		public TabContainer ActiveTabs {
			get {
				if(activeTabs==null) {
					return LeftTabs;
				}
				return activeTabs;
			}
			set {
				activeTabs=value;

				Owner.RefreshToolbarState();
			}
		}
		public bool IsAttachedProperty {
			get {
				return attachedProperty;
			}
			set {
				attachedProperty=value;
			}
		}
		public Rectangle DragBounds {
			get {
				return dragBounds;
			}
			set {
				dragBounds=value;
			}
		}
		/// <summary>
		/// Write-only; it passes the same value to both containers. SetSplit and MoveTab drop it to
		/// false around page moves and raise it to true again afterwards.
		/// </summary>
		public bool SuppressLayout {
			set {
				LeftTabs.SuppressLayout=value;
				RightTabs.SuppressLayout=value;
			}
		}
		public bool IsCollapsed {
			get {
				return collapsed;
			}
		}
		/// <summary>
		/// The flag is stored first, then the whole layout is rewritten to match it, so IsCollapsed
		/// is already true while CollapseLayout runs.
		/// </summary>
		public void SetCollapsed(bool value) {
			collapsed=value;
			if(collapsed) {
				CollapseLayout();
			} else {
				RestoreLayout();
			}
		}
		public bool IsBottomPanelOpen {
			get {
				return bottomPanelOpen;
			}
		}
		/// <summary>
		/// The flag is set before the show or hide, so row 3 height changes reported to
		/// OnPanelResize already see the new state.
		/// </summary>
		public void SetBottomPanelOpen(bool open) {
			bottomPanelOpen=open;
			if(bottomPanelOpen) {
				ShowBottomPanel();
			} else {
				HideBottomPanel();
			}
		}
		public bool IsSplit {
			get {
				return rightOpen;
			}
		}
		/// <summary>
		/// Bit 1 or 4 describes the selected left page and bit 2 or 8 the right one; the larger bit
		/// is used when the page is named "Table". For example, two Table pages give 4|8 = 12
		/// (table compare), two other pages give 1|2 = 3 (text compare), and a mix such as 4|2 = 6
		/// is neither. It is 0 when not split.
		/// </summary>
		public int OpenPaneFlags {
			get {
				int flags=0;
				if(IsSplit) {
					TabPage leftPage=LeftTabs.GetSelectedPage();
					if(leftPage!=null) {
						flags|=leftPage.Name=="Table"?4:1;
					}
					TabPage rightPage=RightTabs.GetSelectedPage();
					if(rightPage!=null) {
						flags|=rightPage.Name=="Table"?8:2;
					}
				}
				return flags;
			}
		}
		public bool IsTableCompare {
			get {
				return OpenPaneFlags==12;
			}
		}
		public bool IsTextCompare {
			get {
				return OpenPaneFlags==3;
			}
		}
		/// <summary>
		/// Showing both sides moves the last left page to the right when the left has more than one
		/// page; hiding moves every right page back to the left and makes the left side active.
		/// Drawing is suspended for the whole change.
		/// </summary>
		public void SetSplit(bool show) {
			rightOpen=show;
			UiHelper.SuspendDrawing(this);
			if(show) {
				ShowBothPanes();
				if(LeftTabs.TabCount>1) {
					TabPage lastPage=LeftTabs.TabPages[LeftTabs.TabCount-1];
					// The container only takes the new page while SuppressLayout is false; it is
					// raised again before AttachPage is called.
					SuppressLayout=false;
					RightTabs.TabPages.Add(lastPage);
					SuppressLayout=true;
					RightTabs.AttachPage(lastPage);
				}
				LeftPane.Refresh();
			} else {
				SuppressLayout=false;
				foreach(TabPage page in RightTabs.TabPages) {
					LeftTabs.TabPages.Add(page);
				}
				SuppressLayout=true;
				ActiveTabs=LeftTabs;
				ShowSinglePane();
				LeftPane.Refresh();
			}
			// After either change, every left page is attached again and its editor loses its cell
			// writer, analyzer and text diff engine, so no comparison state survives the switch;
			// Compare rebuilds it later.
			foreach(TabPage page in LeftTabs.TabPages) {
				LeftTabs.AttachPage(page);
				XmlGridEditor editor=LeftTabs.GetEditorForPage(page);
				if(editor!=null) {
					editor.CellWriter=null;
					editor.Analyzer=null;
					editor.Buffer.Engine=null;
				}
			}
			UpdateButtonStates();
			UiHelper.ResumeDrawing(this);
		}	
		public void HideTabsPanel() {
			TabsPanel.Hide();
			RowStyles[0].Height=0;
		}
		/// <summary>
		/// Adds 23 px to the tab host height and moves the span label down by 23 px on both sides.
		/// Both containers must have an active editor, because neither is checked for null.
		/// </summary>
		public void ExtendGrids() {
			int offset=23;
			XmlGridEditor editor=LeftTabs.ActiveEditor;
			editor.TabHost.Height+=offset;
			editor.SpanLabel.Top+=offset;
			editor=RightTabs.ActiveEditor;
			editor.TabHost.Height+=offset;
			editor.SpanLabel.Top+=offset;
		}
		public XmlGridEditor GetActiveEditor() {
			return GetEditorForPage(ActiveTabs.SelectedTab);
		}

		/// <summary>
		/// Looks for the first DocumentTabPage among the page's child controls. First throws when
		/// there is none; that case is caught and gives null, as does a null page.
		/// </summary>
		public XmlGridEditor GetEditorForPage(TabPage page) {
			XmlGridEditor editor=null;
			if(page!=null) {
				DocumentTabPage document;
				try {
					document=page.Controls.OfType<DocumentTabPage>().First();
				} catch(Exception) {
					document=null;
				}
				if(document!=null) {
					editor=document.Editor;
				}
			}
			return editor;
		}
		public bool ActiveIsTableView() {
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null&&editor.IsTableView) {
				return true;
			}
			return false;
		}
		public bool ActiveIsTextView() {
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null&&editor.IsTextView) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// The default extension comes from UiHelper.Decode, and the base name becomes "NoName".
		/// </summary>
		public string GetUniqueName() {
			return GetUniqueName(UiHelper.Decode(new byte[]{74,95,94},50));
		}
		public string GetUniqueName(string extension) {
			return GetUniqueName("NoName",extension);
		}
		/// <summary>
		/// Collects the lowercased DocumentText of every editor on both sides and picks a name not
		/// among them. For example, base "Report", extension ".xml" and used names "report.xml" and
		/// "report(1).xml" give "Report(2).xml". The check ignores case, but the returned name
		/// keeps the casing given.
		/// </summary>
		public string GetUniqueName(string baseName,string extension) {
			List<string> usedNames=new List<string>();
			string name=baseName;
			// Only one leading dot is removed, because the dot is added back when the name is
			// built.
			if(extension.StartsWith(".",StringComparison.Ordinal)) {
				extension=extension.Substring(1);
			}
			foreach(TabPage page in LeftTabs.TabPages) {
				XmlGridEditor editor=LeftTabs.GetEditorForPage(page);
				if(editor!=null) {
					usedNames.Add(editor.DocumentText.ToLower());
				}
			}
			foreach(TabPage page in RightTabs.TabPages) {
				XmlGridEditor editor=RightTabs.GetEditorForPage(page);
				if(editor!=null) {
					usedNames.Add(editor.DocumentText.ToLower());
				}
			}
			// A real base name is tried plain first; "NoName" always gets a number, starting at
			// "NoName(1)".
			if(name!="NoName"){
				string candidate=name+(extension.Length>0?".":"")+extension;
				if(!usedNames.Contains(candidate.ToLower())) {
					return candidate;
				}
			}
			
			int counter=1;
			string result;
			do {
				// The dot is always written, so an empty extension yields a name such as
				// "NoName(1).".
				result=name+"("+counter.ToString()+")."+extension;
				counter++;
			} while(usedNames.Contains(result.ToLower()));
			return result;
		}
		/// <summary>
		/// Each icon is a list of polylines drawn by DrawIcon. The left and top offsets shift whole
		/// groups, and one list is cleared and refilled between icons. A few icons extend the
		/// previous list instead of clearing it, so the lines before them must stay as they are.
		/// </summary>
		private void CreateIcons() {
			int left;
			int top;
			List<Point[]> lines=new List<Point[]>();
			Color normal=SystemColors.ControlText;
			Color gray=SystemColors.GrayText;
			left=1;
			top=0;
			lines.Clear();
			// Each point array is one connected run of line segments, so a closed shape repeats
			// its first point at the end.
			lines.Add(new Point[] { new Point(6+left,2+top),new Point(left,2+top),new Point(left,14+top),new Point(12+left,14+top),new Point(12+left,8+top) });
			lines.Add(new Point[] { new Point(10+left,top),new Point(14+left,top),new Point(14+left,5+top) });
			lines.Add(new Point[] { new Point(6+left,8+top),new Point(14+left,top) });
			openIcon=DrawIcon(17,normal,lines,true);
			openIconGray=DrawIcon(17,gray,lines,true);
			lines.Clear();
			lines.Add(new Point[] { new Point(1+left,8+top),new Point(left,8+top),new Point(left,14+top),new Point(14+left,14+top),new Point(14+left,8+top),new Point(13+left,8+top) });
			lines.Add(new Point[] { new Point(3+left,11+top),new Point(11+left,11+top) });
			lines.Add(new Point[] { new Point(4+left,5+top),new Point(7+left,8+top),new Point(10+left,5+top) });
			lines.Add(new Point[] { new Point(7+left,top),new Point(7+left,8+top) });
			saveIcon=DrawIcon(17,normal,lines,true);
			saveIconGray=DrawIcon(17,gray,lines,true);
			// The undo and redo arrows are drawn 4 px lower; top is then set to 2 for the next
			// group, so the undo of this shift below has no effect.
			top+=4;
			lines.Clear();
			lines.Add(new Point[] { new Point(left,top),new Point(left,4+top),new Point(4+left,4+top) });
			lines.Add(new Point[] { new Point(left,4+top),new Point(4+left,top),new Point(7+left,top),new Point(9+left,2+top),new Point(9+left,5+top),new Point(7+left,7+top) });
			undoIcon=DrawIcon(17,normal,lines,true);
			undoIconGray=DrawIcon(17,gray,lines,true);
			lines.Clear();
			lines.Add(new Point[] { new Point(9+left,top),new Point(9+left,4+top),new Point(5+left,4+top) });
			lines.Add(new Point[] { new Point(9+left,4+top),new Point(5+left,top),new Point(2+left,top),new Point(left,2+top),new Point(left,5+top),new Point(2+left,7+top) });
			redoIcon=DrawIcon(17,normal,lines,true);
			redoIconGray=DrawIcon(17,gray,lines,true);
			top-=4;
			top=2;
			lines.Clear();
			lines.Add(new Point[] { new Point(left,top),new Point(12+left,top),new Point(6+left,6+top),new Point(left,top) });
			lines.Add(new Point[] { new Point(left,9+top),new Point(12+left,9+top),new Point(12+left,11+top),new Point(left,11+top),new Point(left,9+top) });
			nextIcon=DrawIcon(17,normal,lines,true);
			nextIconGray=DrawIcon(17,gray,lines,true);
			lines.Clear();
			lines.Add(new Point[] { new Point(left,top),new Point(12+left,top),new Point(12+left,2+top),new Point(left,2+top),new Point(left,top) });
			lines.Add(new Point[] { new Point(left,11+top),new Point(12+left,11+top),new Point(6+left,5+top),new Point(left,11+top) });
			prevIcon=DrawIcon(17,normal,lines,true);
			prevIconGray=DrawIcon(17,gray,lines,true);
			lines.Clear();
			lines.Add(new Point[] { new Point(left,3+top),new Point(7+left,3+top),new Point(7+left,top),new Point(13+left,6+top),new Point(7+left,12+top),new Point(7+left,9+top),new Point(left,9+top),new Point(left,3+top) });
			rightArrowIcon=DrawIcon(17,normal,lines,true);
			rightArrowIconGray=DrawIcon(17,gray,lines,true);
			// The run button reuses the right-arrow shape, in both colours.
			runIcon=DrawIcon(17,normal,lines,true);
			runIconGray=DrawIcon(17,gray,lines,true);
			lines.Clear();
			lines.Add(new Point[] { new Point(left,3+top),new Point(4+left,3+top),new Point(4+left,top),new Point(10+left,6+top),new Point(4+left,12+top),new Point(4+left,9+top),new Point(left,9+top),new Point(left,3+top) });
			lines.Add(new Point[] { new Point(8+left,2+top),new Point(8+left,top),new Point(14+left,6+top),new Point(8+left,12+top),new Point(8+left,10+top) });
			runScriptIcon=DrawIcon(17,normal,lines,true);
			runScriptIconGray=DrawIcon(17,gray,lines,true);
			lines.Clear();
			lines.Add(new Point[] { new Point(left,3+top),new Point(7+left,3+top),new Point(7+left,top),new Point(13+left,6+top),new Point(7+left,12+top),new Point(7+left,9+top),new Point(left,9+top),new Point(left,3+top) });
			lines.Add(new Point[] { new Point(5+left,5+top),new Point(10+left,5+top) });
			lines.Add(new Point[] { new Point(5+left,7+top),new Point(10+left,7+top) });
			replaceRightIcon=DrawIcon(17,normal,lines,true);
			replaceRightIconGray=DrawIcon(17,gray,lines,true);
			lines.Clear();
			lines.Add(new Point[] { new Point(left,3+top),new Point(7+left,3+top),new Point(7+left,top),new Point(13+left,6+top),new Point(7+left,12+top),new Point(7+left,9+top),new Point(left,9+top),new Point(left,3+top) });
			lines.Add(new Point[] { new Point(7+left,6+top),new Point(11+left,6+top) });
			lines.Add(new Point[] { new Point(9+left,4+top),new Point(9+left,8+top) });
			addRightIcon=DrawIcon(17,normal,lines,true);
			addRightIconGray=DrawIcon(17,gray,lines,true);
			lines.Clear();
			lines.Add(new Point[] { new Point(13+left,3+top),new Point(6+left,3+top),new Point(6+left,top),new Point(left,6+top),new Point(6+left,12+top),new Point(6+left,9+top),new Point(13+left,9+top),new Point(13+left,3+top) });
			leftArrowIcon=DrawIcon(17,normal,lines,true);
			leftArrowIconGray=DrawIcon(17,gray,lines,true);
			lines.Clear();
			lines.Add(new Point[] { new Point(13+left,3+top),new Point(6+left,3+top),new Point(6+left,top),new Point(left,6+top),new Point(6+left,12+top),new Point(6+left,9+top),new Point(13+left,9+top),new Point(13+left,3+top) });
			lines.Add(new Point[] { new Point(3+left,5+top),new Point(8+left,5+top) });
			lines.Add(new Point[] { new Point(3+left,7+top),new Point(8+left,7+top) });
			replaceLeftIcon=DrawIcon(17,normal,lines,true);
			replaceLeftIconGray=DrawIcon(17,gray,lines,true);
			lines.Clear();
			lines.Add(new Point[] { new Point(13+left,3+top),new Point(6+left,3+top),new Point(6+left,top),new Point(left,6+top),new Point(6+left,12+top),new Point(6+left,9+top),new Point(13+left,9+top),new Point(13+left,3+top) });
			lines.Add(new Point[] { new Point(2+left,6+top),new Point(6+left,6+top) });
			lines.Add(new Point[] { new Point(4+left,4+top),new Point(4+left,8+top) });
			addLeftIcon=DrawIcon(17,normal,lines,true);
			addLeftIconGray=DrawIcon(17,gray,lines,true);
			// From here the occurrence and transfer arrows are drawn one pixel lower (top 3).
			top++;
			lines.Clear();
			lines.Add(new Point[] { new Point(left,top),new Point(left,8+top),new Point(1+left,8+top),new Point(5+left,4+top),new Point(1+left,top) });
			lines.Add(new Point[] { new Point(8+left,top),new Point(10+left,top),new Point(10+left,8+top),new Point(8+left,8+top),new Point(8+left,top) });
			nextOccurrenceIcon=DrawIcon(17,normal,lines,true);
			nextOccurrenceIconGray=DrawIcon(17,gray,lines,true);
			lines.Clear();
			lines.Add(new Point[] { new Point(left,top),new Point(2+left,top),new Point(2+left,8+top),new Point(left,8+top),new Point(left,top) });
			lines.Add(new Point[] { new Point(5+left,4+top),new Point(9+left,top),new Point(10+left,top),new Point(10+left,8+top),new Point(9+left,8+top),new Point(5+left,4+top) });
			prevOccurrenceIcon=DrawIcon(17,normal,lines,true);
			prevOccurrenceIconGray=DrawIcon(17,gray,lines,true);
			lines.Clear();
			lines.Add(new Point[] { new Point(left,3+top),new Point(7+left,3+top),new Point(7+left,top),new Point(8+left,top),new Point(12+left,4+top),new Point(8+left,8+top),new Point(7+left,8+top),new Point(7+left,5+top),new Point(left,5+top),new Point(left,3+top) });
			transferRightIcon=DrawIcon(17,normal,lines,true);
			transferRightIconGray=DrawIcon(17,gray,lines,true);
			lines.Clear();
			lines.Add(new Point[] { new Point(left,4+top),new Point(4+left,top),new Point(5+left,top),new Point(5+left,3+top),new Point(12+left,3+top),new Point(12+left,5+top),new Point(5+left,5+top),new Point(5+left,8+top),new Point(4+left,8+top),new Point(left,4+top) });
			transferLeftIcon=DrawIcon(17,normal,lines,true);
			transferLeftIconGray=DrawIcon(17,gray,lines,true);

			top-=2;

			lines.Clear();
			lines.Add(new Point[] { new Point(4+left,13+top),new Point(10+left,13+top) });
			lines.Add(new Point[] { new Point(7+left,top),new Point(7+left,13+top) });
			lines.Add(new Point[] { new Point(2+left,1+top),new Point(12+left,1+top) });
			lines.Add(new Point[] { new Point(2+left,1+top),new Point(left,8+top),new Point(1+left,9+top),new Point(3+left,9+top),new Point(4+left,8+top),new Point(2+left,1+top) });
			lines.Add(new Point[] { new Point(12+left,1+top),new Point(10+left,8+top),new Point(11+left,9+top),new Point(13+left,9+top),new Point(14+left,8+top),new Point(12+left,1+top) });
			// The compare, find, align, link and bar icons are drawn without anti-aliasing, so
			// their one-pixel lines stay sharp.
			compareIcon=DrawIcon(17,normal,lines,false);
			compareIconGray=DrawIcon(17,gray,lines,false);

			// The active compare icon is the compare shape plus four short strokes; the list is
			// not cleared, so the strokes are added to the shapes drawn just above.
			lines.Add(new Point[] { new Point(1+left,7+top),new Point(3+left,7+top) });
			lines.Add(new Point[] { new Point(1+left,8+top),new Point(3+left,8+top) });
			lines.Add(new Point[] { new Point(11+left,7+top),new Point(13+left,7+top) });
			lines.Add(new Point[] { new Point(11+left,8+top),new Point(13+left,8+top) });
			compareActiveIcon=DrawIcon(17,normal,lines,false);
			top++;

			lines.Clear();
			lines.Add(new Point[] { new Point(left,3+top),new Point(3+left,top),new Point(6+left,top),new Point(9+left,3+top),new Point(9+left,6+top),new Point(6+left,9+top),new Point(3+left,9+top),new Point(left,6+top),new Point(left,3+top) });
			lines.Add(new Point[] { new Point(2+left,5+top),new Point(2+left,4+top),new Point(4+left,2+top),new Point(5+left,2+top) });
			lines.Add(new Point[] { new Point(7+left,8+top),new Point(11+left,12+top),new Point(11+left,11+top),new Point(8+left,8+top),new Point(8+left,7+top),new Point(12+left,11+top) });
			findIcon=DrawIcon(17,normal,lines,false);
			findIconGray=DrawIcon(17,gray,lines,false);

			lines.Clear();
			lines.Add(new Point[] { new Point(left,top),new Point(5+left,top),new Point(5+left,6+top),new Point(left,6+top),new Point(left,top) });
			lines.Add(new Point[] { new Point(7+left,4+top),new Point(12+left,4+top),new Point(12+left,10+top),new Point(7+left,10+top),new Point(7+left,4+top) });
			alignedIcon=DrawIcon(17,normal,lines,false);
			top+=2;

			lines.Clear();
			lines.Add(new Point[] { new Point(left,top),new Point(5+left,top),new Point(5+left,6+top),new Point(left,6+top),new Point(left,top) });
			lines.Add(new Point[] { new Point(7+left,top),new Point(12+left,top),new Point(12+left,6+top),new Point(7+left,6+top),new Point(7+left,top) });
			alignIcon=DrawIcon(17,normal,lines,false);

			top-=3;
			top++;

			lines.Clear();
			lines.Add(new Point[] { new Point(left,5+top),new Point(2+left,3+top),new Point(4+left,3+top),new Point(6+left,5+top),new Point(6+left,7+top),new Point(4+left,9+top),new Point(2+left,9+top),new Point(left,7+top),new Point(left,5+top) });
			lines.Add(new Point[] { new Point(8+left,5+top),new Point(10+left,3+top),new Point(12+left,3+top),new Point(14+left,5+top),new Point(14+left,7+top),new Point(12+left,9+top),new Point(10+left,9+top),new Point(8+left,7+top),new Point(8+left,5+top) });
			lines.Add(new Point[] { new Point(2+left,6+top),new Point(4+left,6+top) });
			lines.Add(new Point[] { new Point(6+left,6+top),new Point(8+left,6+top) });
			lines.Add(new Point[] { new Point(10+left,6+top),new Point(12+left,6+top) });
			linkIcon=DrawIcon(17,normal,lines,false);
			top++;

			lines.Clear();
			lines.Add(new Point[] { new Point(left,5+top),new Point(2+left,3+top),new Point(4+left,3+top),new Point(6+left,5+top),new Point(6+left,7+top),new Point(4+left,9+top),new Point(2+left,9+top),new Point(left,7+top),new Point(left,5+top) });
			lines.Add(new Point[] { new Point(8+left,5+top),new Point(10+left,3+top),new Point(12+left,3+top),new Point(14+left,5+top),new Point(14+left,7+top),new Point(12+left,9+top),new Point(10+left,9+top),new Point(8+left,7+top),new Point(8+left,5+top) });
			lines.Add(new Point[] { new Point(2+left,6+top),new Point(4+left,6+top) });
			lines.Add(new Point[] { new Point(6+left,6+top),new Point(8+left,6+top) });
			lines.Add(new Point[] { new Point(10+left,6+top),new Point(12+left,6+top) });
			lines.Add(new Point[] { new Point(left,1+top),new Point(left,3+top) });
			lines.Add(new Point[] { new Point(1+left,top),new Point(2+left,top) });
			lines.Add(new Point[] { new Point(12+left,top),new Point(13+left,top) });
			lines.Add(new Point[] { new Point(14+left,1+top),new Point(14+left,3+top) });
			lines.Add(new Point[] { new Point(3+left,5+top),new Point(3+left,7+top) });
			lines.Add(new Point[] { new Point(11+left,5+top),new Point(11+left,7+top) });
			linkedIcon=DrawIcon(17,normal,lines,false);
			top--;

			lines.Clear();
			lines.Add(new Point[] { new Point(left,top),new Point(5+left,top),new Point(5+left,12+top),new Point(left,12+top),new Point(left,top) });
			lines.Add(new Point[] { new Point(9+left,top),new Point(14+left,top),new Point(14+left,12+top),new Point(9+left,12+top),new Point(9+left,top) });
			lines.Add(new Point[] { new Point(left,4+top),new Point(5+left,4+top) });
			lines.Add(new Point[] { new Point(left,8+top),new Point(5+left,8+top) });
			lines.Add(new Point[] { new Point(9+left,4+top),new Point(14+left,4+top) });
			lines.Add(new Point[] { new Point(9+left,8+top),new Point(14+left,8+top) });
			barIcon=DrawIcon(17,normal,lines,false);

			// barLinesIcon is barIcon plus three connecting strokes, and run-all reuses that same
			// figure in both colours.
			lines.Add(new Point[] { new Point(5+left,2+top),new Point(9+left,2+top) });
			lines.Add(new Point[] { new Point(5+left,6+top),new Point(9+left,6+top) });
			lines.Add(new Point[] { new Point(5+left,10+top),new Point(9+left,10+top) });
			barLinesIcon=DrawIcon(17,normal,lines,false);
			runAllIcon=DrawIcon(17,normal,lines,false);
			runAllIconGray=DrawIcon(17,gray,lines,false);

			// The two filter icons are 18 px square; the plus variant is offset by one pixel and
			// adds a small cross.
			left=0;
			top=0;
			lines.Clear();
			lines.Add(new Point[] { new Point(left,top),new Point(13+left,top),new Point(13+left,1+top),new Point(8+left,8+top),new Point(8+left,12+top),new Point(5+left,15+top),new Point(5+left,8+top),new Point(left,1+top) });
			FilterIcon=DrawIcon(18,normal,lines,true);

			left=1;
			top=1;
			lines.Clear();
			lines.Add(new Point[] { new Point(left,top),new Point(13+left,top),new Point(13+left,1+top),new Point(8+left,8+top),new Point(8+left,12+top),new Point(5+left,15+top),new Point(5+left,8+top),new Point(left,1+top) });
			lines.Add(new Point[] { new Point(left,10+top),new Point(4+left,10+top) });
			lines.Add(new Point[] { new Point(2+left,8+top),new Point(2+left,12+top) });
			FilterPlusIcon=DrawIcon(18,normal,lines,true);
		}
		/// <summary>
		/// Draws the polylines in a one-pixel pen onto a new square bitmap of the given size and
		/// returns it; the caller owns the bitmap.
		/// </summary>
		private Bitmap DrawIcon(int size,Color color,List<Point[]> shapes,bool antiAlias) {
			Pen pen=new Pen(color,1F);
			Bitmap bitmap=new Bitmap(size,size,System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			// Transparency is applied while the bitmap is still blank, before any stroke is drawn,
			// so the background becomes transparent and the later strokes are drawn over it.
			bitmap.MakeTransparent();
			Graphics graphics=Graphics.FromImage(bitmap);
			graphics.SmoothingMode=antiAlias?SmoothingMode.AntiAlias:SmoothingMode.None;
			foreach(Point[] shape in shapes) {
				graphics.DrawLines(pen,shape);
			}
			graphics.Dispose();
			return bitmap;
		}
		/// <summary>
		/// Anything that is not an ActionButton, such as null from a code path, counts as enabled.
		/// Only a real toolbar button in its inactive state blocks the action.
		/// </summary>
		private bool IsSenderEnabled(object sender) {
			ActionButton button=sender as ActionButton;
			return (button==null||button.Active);
		}
		
		/// <summary>
		/// At most one branch runs, because OpenPaneFlags cannot equal both 12 and 3. In a table
		/// compare the active editor swaps cells toward the chosen side with the given replace and
		/// add modes, under a wait cursor. In a text compare, and only when gridOnly is false, the
		/// selection moves to the other pane.
		/// </summary>
		private void TransferCells(object sender,bool toLeft,bool gridOnly,bool replace,bool add) {
			XmlGridEditor editor=GetActiveEditor();
			if(IsSplit&&IsTableCompare&&editor!=null&&editor.CanCompare) {
				if(IsSenderEnabled(sender)) {
					Cursor previousCursor=UiHelper.SetCursor(Cursors.WaitCursor);

					editor.FocusEditor();
					editor.SwapSheets(toLeft,replace,add);

					UiHelper.SetCursor(previousCursor);
				} else {
					// A disabled button still hands focus back to the grid, so clicking it does
					// not leave focus on the toolbar.
					editor.FocusEditor();
				}
			}

			// The text path also needs Buffer.IsCollapsed2, and focus moves to the buffer whether
			// or not the button is enabled.
			if(IsSplit&&IsTextCompare&&!gridOnly&&editor!=null&&editor.Buffer!=null&&editor.Buffer.IsCollapsed2) {
				editor.Buffer.Focus();
				if(IsSenderEnabled(sender)) {
					editor.Buffer.TransferSelectionToPane(toLeft);
				}
			}
		}
		
		/// <summary>
		/// The run handlers pass the check to the owner: false runs the current page, true runs all
		/// of it, and the script handler runs the script.
		/// </summary>
		private void OnRunClick(object sender,EventArgs e) {
			if(IsSenderEnabled(sender)) {
				mainForm.RunCurrentPage(false);
			}
		}
		
		private void OnRunAllClick(object sender,EventArgs e) {
			if(IsSenderEnabled(sender)) {				
				mainForm.RunCurrentPage(true);
			}
		}
		
		private void OnRunScriptClick(object sender,EventArgs e) {
			if(IsSenderEnabled(sender)) {				
				mainForm.RunScript();
			}
		}
		
		/// <summary>
		/// Copy buttons set both replace and add and also act in text compare; the replace-only and
		/// add-only buttons below pass gridOnly, so they act only on tables.
		/// </summary>
		private void OnCopyToLeftClick(object sender,EventArgs e) {
			TransferCells(sender,true,false,true,true);
		}
		
		private void OnCopyToRightClick(object sender,EventArgs e) {
			TransferCells(sender,false,false,true,true);
		}
		
		private void OnReplaceLeftClick(object sender,EventArgs e) {
			TransferCells(sender,true,true,true,false);
		}
		private void OnReplaceRightClick(object sender,EventArgs e) {
			TransferCells(sender,false,true,true,false);
		}
		
		private void OnAddLeftClick(object sender,EventArgs e) {
			TransferCells(sender,true,true,false,true);
		}
		
		private void OnAddRightClick(object sender,EventArgs e) {
			TransferCells(sender,false,true,false,true);
		}
		
		/// <summary>
		/// CompareIfReady is called on the active editor; it does not depend on split or compare
		/// mode.
		/// </summary>
		private void OnFindClick(object sender,EventArgs e) {			
			XmlGridEditor editor=GetActiveEditor();
			// A disabled button only gives focus back to the editor.
			if(editor!=null) {
				if(IsSenderEnabled(sender)) {
					editor.CompareIfReady();
				}
				editor.FocusEditor();
			}
		}
		/// <summary>
		/// In table compare this applies changes forward (true) and refreshes the editor's buttons
		/// under a wait cursor. In text compare it jumps to the next marker and refreshes the text
		/// toolbar. Outside split mode nothing happens.
		/// </summary>
		private void OnNextDiffClick(object sender,EventArgs e) {
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null) {
				if(IsSplit&&IsTableCompare) {
					if(IsSenderEnabled(sender)) {
						Cursor previousCursor=UiHelper.SetCursor(Cursors.WaitCursor);
						editor.ApplyChanges(true);
						editor.UpdateButtonStates();
						UiHelper.SetCursor(previousCursor);
					}
					editor.FocusEditor();
				}
				if(IsSplit&&IsTextCompare) {
					if(IsSenderEnabled(sender)) {
						editor.Buffer.GoToNextMarker();
						editor.Buffer.Focus();
						editor.Buffer.UpdateToolbarState();
					} else {
						editor.Buffer.Focus();
					}
				}
			}
		}
		
		/// <summary>
		/// Mirror of OnNextDiffClick: ApplyChanges(false) for tables and GoToPreviousMarker for
		/// text.
		/// </summary>
		private void OnPrevDiffClick(object sender,EventArgs e) {
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null) {
				if(IsSplit&&IsTableCompare) {
					if(IsSenderEnabled(sender)) {
						Cursor previousCursor=UiHelper.SetCursor(Cursors.WaitCursor);
						editor.ApplyChanges(false);
						editor.UpdateButtonStates();
						UiHelper.SetCursor(previousCursor);
					}
					editor.FocusEditor();
				}
				if(IsSplit&&IsTextCompare) {
					if(IsSenderEnabled(sender)) {
						editor.Buffer.GoToPreviousMarker();
						editor.Buffer.Focus();
						editor.Buffer.UpdateToolbarState();
					} else {
						editor.Buffer.Focus();
					}
				}
			}
		}
		
		/// <summary>
		/// Text compare only; TransferSelection(true) here and TransferSelection(false) in the
		/// right-hand handler, after the buffer has taken focus.
		/// </summary>
		private void OnTransferLeftClick(object sender,EventArgs e) {
			XmlGridEditor editor=GetActiveEditor();
			if(IsSplit&&IsTextCompare&&editor!=null&&editor.Buffer!=null&&editor.Buffer.IsCollapsed2) {
				editor.Buffer.Focus();
				if(IsSenderEnabled(sender)) {
					editor.Buffer.TransferSelection(true);
				}
			}
		}
		
		private void OnTransferRightClick(object sender,EventArgs e) {
			XmlGridEditor editor=GetActiveEditor();
			if(IsSplit&&IsTextCompare&&editor!=null&&editor.Buffer!=null&&editor.Buffer.IsCollapsed2) {
				editor.Buffer.Focus();
				if(IsSenderEnabled(sender)) {
					editor.Buffer.TransferSelection(false);
				}
			}
		}
		
		/// <summary>
		/// Selects the next occurrence in text compare. Unlike the previous-occurrence handler, it
		/// also repaints the buffer before updating the toolbar.
		/// </summary>
		private void OnNextOccurrenceClick(object sender,EventArgs e) {
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null&&IsSplit&&IsTextCompare) {
				if(IsSenderEnabled(sender)) {
					editor.Buffer.SelectNextOccurrence();
					editor.Buffer.Focus();
					editor.Buffer.Refresh();
					editor.Buffer.UpdateToolbarState();
				} else {
					editor.Buffer.Focus();
				}
			}
		}
		
		private void OnPrevOccurrenceClick(object sender,EventArgs e) {
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null&&IsSplit&&IsTextCompare) {
				if(IsSenderEnabled(sender)) {
					editor.Buffer.SelectPreviousOccurrence();
					editor.Buffer.Focus();
					editor.Buffer.UpdateToolbarState();
				} else {
					editor.Buffer.Focus();
				}
			}
		}
		
		/// <summary>
		/// Each open button passes its own side's container, so files open into that side.
		/// </summary>
		private void OnOpenLeftClick(object sender,EventArgs e) {
			if(!IsSenderEnabled(sender)) {
				return;
			}
			Owner.OpenFilesCommand(LeftTabs);
		}
		
		private void OnOpenRightClick(object sender,EventArgs e) {
			if(!IsSenderEnabled(sender)) {
				return;
			}
			Owner.OpenFilesCommand(RightTabs);
		}
		
		/// <summary>
		/// The side is picked through ActiveTabs before Owner.OnSaveClick runs, since that handler
		/// receives only sender and e; the assignment also refreshes the owner's toolbar.
		/// </summary>
		private void OnSaveLeftClick(object sender,EventArgs e) {
			if(!IsSenderEnabled(sender)) {
				return;
			}
			ActiveTabs=LeftTabs;
			Owner.OnSaveClick(sender,e);
		}
		
		private void OnSaveRightClick(object sender,EventArgs e) {
			if(!IsSenderEnabled(sender)) {
				return;
			}
			ActiveTabs=RightTabs;
			Owner.OnSaveClick(sender,e);
		}
		
		/// <summary>
		/// Undo and redo act on the side picked first through ActiveTabs: the owner's host action
		/// for undo, its alternate action for redo, after which focus returns to that side's
		/// editor.
		/// </summary>
		private void OnUndoLeftClick(object sender,EventArgs e) {
			if(!IsSenderEnabled(sender)) {
				return;
			}
			ActiveTabs=LeftTabs;
			Owner.RunHostAction(this);
			RefocusEditor();
		}
		
		private void OnUndoRightClick(object sender,EventArgs e) {
			if(!IsSenderEnabled(sender)) {
				return;
			}
			ActiveTabs=RightTabs;
			Owner.RunHostAction(this);
			RefocusEditor();			
		}
		
		private void OnRedoLeftClick(object sender,EventArgs e) {
			if(!IsSenderEnabled(sender)) {
				return;
			}
			ActiveTabs=LeftTabs;
			Owner.RunHostAlternateAction(this);
			RefocusEditor();
		}
		
		private void OnRedoRightClick(object sender,EventArgs e) {
			if(!IsSenderEnabled(sender)) {
				return;
			}
			ActiveTabs=RightTabs;
			Owner.RunHostAlternateAction(this);
			RefocusEditor();	
		}
		
		private void RefocusEditor() {
			RefocusEditor(ActiveTabs.ActiveEditor);
		}
		
		/// <summary>
		/// Table compare focuses the grid and text compare focuses the buffer; any other state
		/// leaves focus where it is.
		/// </summary>
		private void RefocusEditor(XmlGridEditor editor) {
			if(editor!=null) {
				if(IsTableCompare) {
					editor.FocusEditor();
				}
				if(IsTextCompare) {
					editor.Buffer.Focus();
				}
			}
		}
		
		/// <summary>
		/// Only acts in split mode; focus returns to the active editor even when the button is
		/// disabled.
		/// </summary>
		private void OnCompareClick(object sender,EventArgs e) {
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null&&IsSplit) {
				if(IsSenderEnabled(sender)) {
					Compare();
				}
				RefocusEditor(editor);
			}
		}
		
		private void OnLinkClick(object sender,EventArgs e) {
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null) {
				if(IsSenderEnabled(sender)) {
					// DiagramStyle is a reference type (Style is set to null in Dispose), so
					// flipping a property here changes the editor's own compare style, not a copy.
					// The link toggle also repaints the whole panel.
					DiagramStyle style=editor.CompareStyle;
					style.LinkPanes=!style.LinkPanes;
					UpdateButtonStates();
					this.Refresh();
				}
				RefocusEditor(editor);
			}
		}
		
		/// <summary>
		/// Flips CursorAtLastEdit on the editor's compare style, then refreshes the button states.
		/// </summary>
		private void OnAlignClick(object sender,EventArgs e) {
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null) {
				if(IsSenderEnabled(sender)) {
					DiagramStyle style=editor.CompareStyle;
					style.CursorAtLastEdit=!style.CursorAtLastEdit;
					UpdateButtonStates();
				}
				RefocusEditor(editor);
			}
		}
		
		/// <summary>
		/// Flips ShowBar on the editor's compare style, then refreshes the button states.
		/// </summary>
		private void OnBarClick(object sender,EventArgs e) {
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null) {
				if(IsSenderEnabled(sender)) {
					DiagramStyle style=editor.CompareStyle;
					style.ShowBar=!style.ShowBar;
					UpdateButtonStates();
				}
				RefocusEditor(editor);
			}
		}
		public void SetShowTabPaths(bool value) {
			LeftTabs.ShowPaths=value;
			RightTabs.ShowPaths=value;
		}
		public void ShowNavigation(bool value) {
			LeftTabs.ShowTooltips=value;
			RightTabs.ShowTooltips=value;
		}
		
		/// <summary>
		/// Hides both optional rows: the two transfer and two occurrence buttons, then find, bar,
		/// and the replace and add pairs.
		/// </summary>
		public void HideNavigation() {
			ShowToolbarButtons(false);
			HideToolbarButtons(false);
		}
		public void ShowToolbarButtons(bool visible) {
			transferLeftButton.Visible=visible;
			transferRightButton.Visible=visible;

			nextOccurrenceButton.Visible=visible;
			prevOccurrenceButton.Visible=visible;
		}
		
		public void HideToolbarButtons(bool visible) {
			findButton.Visible=visible;
			barButton.Visible=visible;

			replaceLeftButton.Visible=visible;
			replaceRightButton.Visible=visible;

			addLeftButton.Visible=visible;
			addRightButton.Visible=visible;
		}
		/// <summary>
		/// Despite the name, this sets the next and previous occurrence buttons.
		/// </summary>
		public void SetBackButtons(bool enabled) {
			nextOccurrenceButton.Active=enabled;
			prevOccurrenceButton.Active=enabled;
		}
		/// <summary>
		/// Despite the name, this sets the two text transfer buttons.
		/// </summary>
		public void SetForwardButtons(bool enabled) {
			transferLeftButton.Active=enabled;
			transferRightButton.Active=enabled;
		}
		public void SetNavigationVisible(bool visible) {
			saveLeftButton.Visible=visible;
			saveRightButton.Visible=visible;
			openLeftButton.Visible=visible;
			openRightButton.Visible=visible;
		}
		/// <summary>
		/// Only the save buttons are affected; the open buttons stay active.
		/// </summary>
		public void SetNavigationEnabled(bool left,bool enabled) {
			if(left) {
				saveLeftButton.Active=enabled;
			} else {
				saveRightButton.Active=enabled;
			}
		}
		/// <summary>
		/// Moves undo and redo relative to the open and save buttons. With offset 0, undo lands at
		/// 0 and redo at 25, the slots of open and save.
		/// </summary>
		public void ShiftButtonsLeft(int offset) {
			undoLeftButton.Left=openLeftButton.Left+offset;
			redoLeftButton.Left=saveLeftButton.Left+offset;
		}
		public void SetUndoButtonState(bool left,bool enabled) {
			if(left) {
				undoLeftButton.Active=enabled;
			} else {
				undoRightButton.Active=enabled;
			}
		}
		public void SetRedoButtonState(bool left,bool enabled) {
			if(left) {
				redoLeftButton.Active=enabled;
			} else {
				redoRightButton.Active=enabled;
			}
		}
		/// <summary>
		/// next true sets the next-diff button, false the previous-diff button.
		/// </summary>
		public void SetHelpButtonState(bool next,bool enabled) {
			if(next) {
				nextDiffButton.Active=enabled;
			} else {
				prevDiffButton.Active=enabled;
			}
		}
		/// <summary>
		/// Despite the name, this sets the copy-to-left or copy-to-right button.
		/// </summary>
		public void SetSaveButtonState(bool toLeft,bool enabled) {
			if(toLeft) {
				copyToLeftButton.Active=enabled;
			} else {
				copyToRightButton.Active=enabled;
			}
		}
		/// <summary>
		/// An enabled request also chooses the tooltip form and is then cut down by plainTips. For
		/// example, enabled true with plainTips false sets the tooltips with the extra lines but
		/// leaves copy, replace and add inactive. A disabled request leaves the tooltips as they
		/// are. replace and add also need their own flags.
		/// </summary>
		public void SetMainButtonsState(bool toLeft,bool enabled,bool canReplace,bool canAdd,bool plainTips) {
			if(enabled) {
				UpdateTransferTips(plainTips);
				enabled&=plainTips;
			}

			if(toLeft) {
				copyToLeftButton.Active=enabled;
				replaceLeftButton.Active=(enabled&canReplace);
				addLeftButton.Active=(enabled&canAdd);
			} else {
				copyToRightButton.Active=enabled;
				replaceRightButton.Active=(enabled&canReplace);
				addRightButton.Active=(enabled&canAdd);
			}
		}
		public void SetFindButtonState(bool enabled) {
			findButton.Active=enabled;
		}
		public void SetCompareButtonState(bool enabled) {
			compareButton.Active=enabled;
		}
		/// <summary>
		/// Only the image changes. A later Active assignment on the compare button puts compareIcon
		/// or its gray twin back.
		/// </summary>
		public void SetCompareIcon(bool comparing) {
			if(comparing) {
				compareButton.Image=compareActiveIcon;
				compareButton.Refresh();
			} else {
				compareButton.Image=compareIcon;
				compareButton.Refresh();
			}
		}
		public void SetAlignButtonVisible(bool visible) {
			alignButton.Visible=visible;
		}
		public void SetLinkButtonVisible(bool visible) {
			linkButton.Visible=visible;
		}
		public void SetBarButtonVisible(bool visible) {
			barButton.Visible=visible;
		}
		/// <summary>
		/// Uses Enabled and not Active, because the link button has no disabled image and Active
		/// would set its image to null; the current image stays.
		/// </summary>
		public void SetLinkButtonEnabled(bool enabled) {
			linkButton.Enabled=enabled;
		}
		/// <summary>
		/// Each of the two states gets its own image and tooltip.
		/// </summary>
		public void SetLinkIcon(bool linked) {
			if(linked) {
				linkButton.Image=linkedIcon;
				Tips.SetToolTip(linkButton,UiHelper.Decode(new byte[]{210,233,238,246,161,232,239,237,232,239,228,161,229,232,231,231,228,243,228,239,226,228,242,161,232,242,161,206,239},129));
				linkButton.Refresh();
			} else {
				linkButton.Image=linkIcon;
				Tips.SetToolTip(linkButton,UiHelper.Decode(new byte[]{76,119,112,104,63,118,113,115,118,113,122,63,123,118,121,121,122,109,122,113,124,122,108,63,118,108,63,80,121,121},31));
				linkButton.Refresh();
			}
		}
		/// <summary>
		/// Enables the align button directly for the same reason as the link button: it has no
		/// disabled image.
		/// </summary>
		public void SetRefreshButtonState(bool enabled) {
			alignButton.Enabled=enabled;
		}
		/// <summary>
		/// aligned shows alignedIcon with its tooltip, otherwise alignIcon with the other tooltip.
		/// </summary>
		public void SetPreviewButtonState(bool aligned) {
			if(aligned) {
				alignButton.Image=alignedIcon;
				Tips.SetToolTip(alignButton,UiHelper.Decode(new byte[]{66,101,111,110,123,110,101,111,110,101,127,43,120,104,121,100,103,103,98,101,108,43,98,120,43,68,101},11));
				alignButton.Refresh();
			} else {
				alignButton.Image=alignIcon;
				Tips.SetToolTip(alignButton,UiHelper.Decode(new byte[]{223,248,242,243,230,243,248,242,243,248,226,182,229,245,228,249,250,250,255,248,241,182,255,229,182,217,240,240},150));
				alignButton.Refresh();
			}
		}
		public void SetBarButtonState(bool enabled) {
			barButton.Enabled=enabled;
		}
		/// <summary>
		/// Shown selects barIcon, otherwise barLinesIcon, each with its own tooltip.
		/// </summary>
		public void SetBarIcon(bool shown) {
			if(shown) {
				barButton.Image=barIcon;
				Tips.SetToolTip(barButton,UiHelper.Decode(new byte[]{92,123,113,112,101,112,123,113,112,123,97,53,102,112,121,112,118,97,124,122,123,53,124,102,53,90,123},21));
				barButton.Refresh();
			} else {
				barButton.Image=barLinesIcon;
				Tips.SetToolTip(barButton,UiHelper.Decode(new byte[]{183,144,154,155,142,155,144,154,155,144,138,222,141,155,146,155,157,138,151,145,144,222,151,141,222,177,152,152},254));
				barButton.Refresh();
			}
		}
		/// <summary>
		/// Text compare updates through the buffer's toolbar state; every other mode, split or not,
		/// goes through the editor's own UpdateButtonStates.
		/// </summary>
		public void UpdateButtonStates() {
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null) {
				if(!IsTextCompare) {
					editor.UpdateButtonStates();
				} else {
					editor.Buffer.UpdateToolbarState();
				}
			}
		}
		/// <summary>
		/// The editor's tab host sits two levels below its container, so the grandparent is
		/// compared. The editor must not be null.
		/// </summary>
		public bool IsInRightPane(XmlGridEditor editor) {
			if(editor.TabHost!=null&&editor.TabHost.Parent.Parent==RightTabs) {
				return true;
			}
			return false;
		}
		public bool IsRightPage(TabPage page) {
			if(page!=null&&page.Parent==RightTabs) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Reuses a comparison only when LayoutManager already has one for the selected pair; it
		/// never creates a new one. Without a pair, or when not split, the comparison state of each
		/// present editor is cleared and its buttons are updated.
		/// </summary>
		public void RefreshComparison() {
			TabPage leftPage=LeftTabs.GetSelectedPage();
			TabPage rightPage=RightTabs.GetSelectedPage();
			// The editor is found through the selected page's parent, cast to DocumentTabPage,
			// which is a different path from GetEditorForPage's search of child controls.
			DocumentTabPage leftDocument=leftPage!=null?leftPage.Parent as DocumentTabPage:null;
			DocumentTabPage rightDocument=rightPage!=null?rightPage.Parent as DocumentTabPage:null;
			XmlGridEditor leftEditor=leftDocument!=null?leftDocument.Editor:null;
			XmlGridEditor rightEditor=rightDocument!=null?rightDocument.Editor:null;
			if(!IsSplit||leftEditor==null||rightEditor==null) {
				if(leftEditor!=null) {
					leftEditor.CellWriter=null;
					leftEditor.Analyzer=null;
					leftEditor.Buffer.Engine=null;
					leftEditor.UpdateButtonStates();
				}
				if(rightEditor!=null) {
					rightEditor.CellWriter=null;
					rightEditor.Analyzer=null;
					rightEditor.Buffer.Engine=null;
					rightEditor.UpdateButtonStates();
				}
				return;
			}
			bool textMode=IsTextCompare;
			bool gridMode=IsTableCompare;
			bool reused;
			if(textMode) {
				// FindMatch works as an existence check; AddMatch then returns the registered view
				// and reports through reused whether it already existed.
				if(Owner.LayoutManager.FindMatch(leftEditor.Buffer,rightEditor.Buffer)!=null) {
					DiffView diff=Owner.LayoutManager.AddMatch(this,leftEditor.Buffer,rightEditor.Buffer,LeftPane,out reused);
					diff.Initialize();
					XmlGridEditor activeEditor=GetActiveEditor();
					if(activeEditor!=null) {
						activeEditor.Buffer.UpdateToolbarState();
					}
					// A paused diff is brought up to date by a full Compare.
					if(diff.Paused){
						Compare();
					}
				} else {
					leftEditor.Buffer.Engine=null;
					rightEditor.Buffer.Engine=null;
					leftEditor.Buffer.UpdateToolbarState();
				}
			}
			if(gridMode) {
				if(Owner.LayoutManager.FindMatch(leftEditor,rightEditor)!=null) {
					RelationConnector connector=Owner.LayoutManager.AddLink(this,leftEditor,rightEditor,LeftPane,out reused);
					connector.Connect(true);
					XmlGridEditor activeEditor=GetActiveEditor();
					if(activeEditor!=null) {
						activeEditor.UpdateButtonStates();
					}
					// A locked connector likewise triggers a full Compare.
					if(connector.Locked) {
						Compare();
					}
				} else {
					leftEditor.CellWriter=null;
					leftEditor.Analyzer=null;
					rightEditor.CellWriter=null;
					rightEditor.Analyzer=null;
					leftEditor.UpdateButtonStates();
				}
			}
			// A mixed pair, such as a table page against a text page, is neither mode, so all
			// comparison state is cleared. Here the Buffer is checked for null before use.
			if(!textMode&&!gridMode){
				if(leftEditor!=null) {
					leftEditor.CellWriter=null;
					leftEditor.Analyzer=null;
					if(leftEditor.Buffer!=null) {
						leftEditor.Buffer.Engine=null;
					}
				}
				if(rightEditor!=null) {
					rightEditor.CellWriter=null;
					rightEditor.Analyzer=null;
					if(rightEditor.Buffer!=null) {
						rightEditor.Buffer.Engine=null;
					}
				}
			}
		}			
		
		/// <summary>
		/// Text is not edited while the panel moves pages between its sides.
		/// </summary>
		public bool IsEditable {
			get {
				return !resizing;
			}
		}

		/// <summary>
		/// Caret column of the active text editor, or -1 without one.
		/// </summary>
		public int GetCaretOffset() {
			// The value is the sum of Buffer.CaretLine and Buffer.CaretCharWidth; it is -1 without
			// an active editor or without its Buffer.
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null&&editor.Buffer!=null) {
				return editor.Buffer.CaretLine+editor.Buffer.CaretCharWidth;
			}
			return -1;
		}

		public bool IsResizing {
			get {
				return resizing;
			}
			set {
				resizing=value;
			}
		}
		
		/// <summary>
		/// AlignLeftPane changes LeftPane's Top and Height, which raises Resize again. The resizing
		/// flag makes that nested call return at once.
		/// </summary>
		private void OnLeftPaneResize(object sender,EventArgs e) {
			if(IsSplit&&!resizing) {
				resizing=true;
				AlignLeftPane();
				LeftPane.Refresh();
				resizing=false;
			}
		}
		
		/// <summary>
		/// Reports true when the diff or link drawn on this gutter belongs to the currently
		/// selected pair, in either order, and shows no difference. Compare uses it to choose its
		/// return value of 0.
		/// </summary>
		private bool IsIdentical() {
			bool identical=false;
			XmlGridEditor leftEditor=LeftTabs.ActiveEditor;
			XmlGridEditor rightEditor=RightTabs.ActiveEditor;
			MatchRegistry registry=Owner.LayoutManager;
			if(leftEditor==null||rightEditor==null||registry==null) {
				return false;
			}
			string leftName=leftEditor.DocumentText;
			string rightName=rightEditor.DocumentText;

			// A text pair counts as identical when the last index of LeftMatchedLines equals the
			// ByteLength of both editors, the value that ShowGoToLine also treats as the highest
			// line number. For example, 121 entries give 120, which must match both sides.
			if(IsTextCompare&&ActiveDiff!=null&&ActiveDiff.ViewPanel==LeftPane) {
				global::TextEditor.EditorBox diffLeft=ActiveDiff.LeftEditor;
				global::TextEditor.EditorBox diffRight=ActiveDiff.RightEditor;
				string diffLeftName=diffLeft.Context.DocumentText;
				string diffRightName=diffRight.Context.DocumentText;
				if((leftName==diffLeftName||leftName==diffRightName)&&(rightName==diffLeftName||rightName==diffRightName)) {
					DiffView diff=registry.FindMatch(diffLeft,diffRight);
					if(diff!=null&&diff.CurrentAlignment!=null) {
						int lastLine=diff.LeftMatchedLines.Length-1;
						if(lastLine==diffLeft.ByteLength&&lastLine==diffRight.ByteLength) {
							identical=true;
						}
					}
				}
			}
			
			// A table pair counts as identical when both change trackers give the same hash for
			// their root nodes; both trackers must exist.
			if(IsTableCompare&&PendingDiff!=null&&PendingDiff.Canvas==LeftPane) {
				XmlGridEditor linkLeft=PendingDiff.LeftEnd;
				XmlGridEditor linkRight=PendingDiff.RightEnd;
				string linkLeftName=linkLeft.DocumentText;
				string linkRightName=linkRight.DocumentText;
				if((leftName==linkLeftName||leftName==linkRightName)&&(rightName==linkLeftName||rightName==linkRightName)) {
					if(linkLeft.ChangeTracker!=null&&linkRight.ChangeTracker!=null&&linkLeft.ChangeTracker.ComputeHash<XmlTreeNode>(linkLeft.RootNode)==linkRight.ChangeTracker.ComputeHash<XmlTreeNode>(linkRight.RootNode)) {
						identical=true;
					}
				}
			}

			return identical;
		}
		/// <summary>
		/// Realigns the gutter to the compared editor's surface, then paints either the active text
		/// diff, the pending table link, or, when the pair matches, a vertical message. Nothing is
		/// drawn while not split or while resizing.
		/// </summary>
		private void OnLeftPanePaint(object sender,PaintEventArgs e) {
			if(IsSplit&&!resizing) {
				AlignLeftPane();
				
				XmlGridEditor leftEditor=LeftTabs.ActiveEditor;
				XmlGridEditor rightEditor=RightTabs.ActiveEditor;
				MatchRegistry registry=Owner.LayoutManager;

				if(leftEditor==null||rightEditor==null||registry==null) {
					return;
				}
				
				// Black is used unless the compared editor's scheme gives a text colour.
				Color textColor=Color.Black;
				string leftName=leftEditor.DocumentText;
				string rightName=rightEditor.DocumentText;
				bool identical=false;
				if(IsTextCompare&&ActiveDiff!=null&&ActiveDiff.ViewPanel==LeftPane) {
					global::TextEditor.EditorBox diffLeft=ActiveDiff.LeftEditor;
					global::TextEditor.EditorBox diffRight=ActiveDiff.RightEditor;
					string diffLeftName=diffLeft.Context.DocumentText;
					string diffRightName=diffRight.Context.DocumentText;
					if(diffLeft.Context.Scheme!=null) {
						textColor=diffLeft.Context.Scheme.TextColor;
					}
					if(leftName==diffLeftName||leftName==diffRightName) {
						if(rightName==diffLeftName||rightName==diffRightName) {
							DiffView diff=registry.FindMatch(diffLeft,diffRight);
							if(diff!=null&&diff.CurrentAlignment!=null) {
								int lastLine=diff.LeftMatchedLines.Length-1;
								if(lastLine==diffLeft.ByteLength&&lastLine==diffRight.ByteLength) {
									identical=true;
								}
							}
							// The gutter painting is handed to the diff or link object only when
							// the pair differs; a matching pair gets the message instead.
							if(!identical) {
								ActiveDiff.OnPaint(e);
							}
						}
					}
				}

				if(IsTableCompare&&PendingDiff!=null&&PendingDiff.Canvas==LeftPane) {
					XmlGridEditor linkLeft=PendingDiff.LeftEnd;
					XmlGridEditor linkRight=PendingDiff.RightEnd;
					string linkLeftName=linkLeft.DocumentText;
					string linkRightName=linkRight.DocumentText;
					if(linkLeft.Scheme!=null) {
						textColor=linkLeft.Scheme.TextColor;
					}
					if(leftName==linkLeftName||leftName==linkRightName) {
						if(rightName==linkLeftName||rightName==linkRightName) {
							if(linkLeft.ChangeTracker!=null&&linkRight.ChangeTracker!=null&&linkLeft.ChangeTracker.ComputeHash<XmlTreeNode>(linkLeft.RootNode)==linkRight.ChangeTracker.ComputeHash<XmlTreeNode>(linkRight.RootNode)) {
								identical=true;
							}
							if(!identical) {
								PendingDiff.Paint(e);
							}
						}
					}
				}

				if(identical) {
					string message=UiHelper.Decode(new byte[]{155,183,182,172,189,182,172,171,248,185,170,189,248,189,169,173,177,174,185,180,189,182,172,248,240,185,187,187,183,170,188,177,182,191,248,172,183,248,172,176,189,248,171,189,172,172,177,182,191,171,241},216);
					StringFormat format=new StringFormat();
					format.FormatFlags=StringFormatFlags.DirectionVertical;
					Font font=ConfigStore.CreateFont(SystemFonts.CaptionFont,FontStyle.Bold);
					// The vertical text is centred across the gutter's width, 10 px from the top.
					// For example, a 30 px gutter and a 16 px font give x = 7.
					float x=(float)((LeftPane.Width-font.Height)/2d);
					e.Graphics.DrawString(message,font,new SolidBrush(textColor),new PointF(x,10),format);
				}
			}
		}
		/// <summary>
		/// Matches LeftPane's top and height to the client area of the editor surface that the
		/// gutter draws for. The left side is tried first: the text buffer for bit 1 with a text
		/// diff, the grid for bit 4 with a table link. The right side is tried only when the left
		/// gives nothing.
		/// </summary>
		private void AlignLeftPane() {
			if(IsSplit) {
				XmlGridEditor leftEditor=LeftTabs.ActiveEditor;
				int flags=OpenPaneFlags;
				int top=-1;
				int height=-1;

				if(leftEditor!=null) {
					if((flags&1)!=0&&ActiveDiff!=null&&ActiveDiff.ViewPanel==LeftPane) {
						// The surface's origin is taken to screen coordinates and back into this
						// panel's coordinates. For example, a buffer at screen y 300 in a panel
						// whose client origin is at screen y 250 gives top 50.
						Point origin=this.PointToClient(leftEditor.Buffer.PointToScreen(new Point(0,0)));
						top=origin.Y;
						Size clientSize=leftEditor.Buffer.ClientSize;
						height=clientSize.Height;
					}

					if((flags&4)!=0&&PendingDiff!=null&&PendingDiff.Canvas==LeftPane) {
						Point origin=this.PointToClient(leftEditor.Grid.PointToScreen(new Point(0,0)));
						top=origin.Y;
						Size clientSize=leftEditor.Grid.ClientSize;
						height=clientSize.Height;
					}
				}

				// A height still at -1 means the left side gave no surface, so the right editor's
				// buffer (bit 2) or grid (bit 8) is used.
				if(height<0) {
					XmlGridEditor rightEditor=RightTabs.ActiveEditor;
					if(rightEditor!=null) {
						if((flags&2)!=0&&ActiveDiff!=null&&ActiveDiff.ViewPanel==LeftPane) {
							Point origin=this.PointToClient(rightEditor.Buffer.PointToScreen(new Point(0,0)));
							top=origin.Y;
							Size clientSize=rightEditor.Buffer.ClientSize;
							height=clientSize.Height;
						}

						if((flags&8)!=0&&PendingDiff!=null&&PendingDiff.Canvas==LeftPane) {
							Point origin=this.PointToClient(rightEditor.Grid.PointToScreen(new Point(0,0)));
							top=origin.Y;
							height=rightEditor.Grid.ClientSize.Height;
						}
					}
				}
				if(height>0) {
					// The table layout would put the pane back into its cell at once (and so repaint it
					// again, without end); the bounds set here hold until the next real layout.
					SuspendLayout();
					if(LeftPane.Top!=top) {
						LeftPane.Top=top;
					}
					if(LeftPane.Height!=height) {
						LeftPane.Height=height;
					}
					ResumeLayout(false);
				}
			}
		}
		
		/// <summary>
		/// Without a path the search passes an empty string. The left side is searched first, so a
		/// match there hides one on the right.
		/// </summary>
		public TabPage FindTab(string name) {
			return FindTab(name,"");
		}

		public TabPage FindTab(string name,string path) {
			TabPage page=LeftTabs.FindTab(name,path);
			if(page==null) {
				page=RightTabs.FindTab(name,path);
			}
			return page;
		}

		/// <summary>
		/// The left names come first, followed by the right names; the same order holds for
		/// GetFilePaths.
		/// </summary>
		public List<string> GetFileNames() {
			List<string> names=LeftTabs.GetFileNames();
			names.AddRange(RightTabs.GetFileNames());
			return names;
		}

		public List<string> GetFilePaths() {
			List<string> paths=LeftTabs.GetFilePaths();
			paths.AddRange(RightTabs.GetFilePaths());
			return paths;
		}

		/// <summary>
		/// Moves a page to the other side and selects it there, then compares again or repaints the
		/// gutter, depending on the owner's CompareAutomatically setting.
		/// </summary>
		internal void MoveTab(TabPage page) {
			if(page==null) {
				return;
			}
			XmlGridEditor editor=GetEditorForPage(page);
			if(editor!=null) {
				// Records the move with the document's text and 1 when the page started on the
				// left, or -1 when it started on the right.
				mainForm.Dispatcher.RecordAction(editor,EditCommand.None2,new object[]{editor.DocumentText,LeftTabs.TabPages.Contains(page)?1:-1});
			}

			// While the page moves, IsEditable is false and the gutter handlers skip their work;
			// SuppressLayout is dropped so the containers accept the page.
			IsResizing=true;
			SuppressLayout=false;
			// The panel whose Compare runs is taken from LeftTabs.ParentPanel, not assumed to be
			// this one.
			SplitEditorPanel owningPanel=LeftTabs.ParentPanel;
			if(LeftTabs.TabPages.Contains(page)) {
				RightTabs.TabPages.Add(page);
				RightTabs.AttachPage(page);
				RightTabs.SelectedTab=page;
				LeftTabs.RefreshTabs();
				RightTabs.RefreshTabs();
			} else {
				LeftTabs.TabPages.Add(page);
				LeftTabs.AttachPage(page);
				LeftTabs.SelectedTab=page;
				RightTabs.RefreshTabs();
				LeftTabs.RefreshTabs();
			}

			SuppressLayout=true;
			IsResizing=false;

			if(owningPanel.Owner.DocumentSettingsValue.CompareAutomatically) {
				owningPanel.Compare();
			} else {
				LeftPane.Refresh();
			}
		}

		public void MoveSelectedTab() {
			MoveTab(ActiveTabs.SelectedTab);
		}

		/// <summary>
		/// IsTextView is read after ShowPrimaryWindow has run, so an editor reporting both states
		/// gets both calls.
		/// </summary>
		public void SwitchView() {
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null) {
				if(editor.IsTableView) {
					editor.ShowPrimaryWindow();
				}				
				if(editor.IsTextView) {
					editor.ShowTextPanel();
				}
			}
		}
		
		/// <summary>
		/// Only for an active text view. The first box appears at the screen point of (Left+50,
		/// Top+50) in this panel's client coordinates; later boxes reuse the position the InputBox
		/// last reported through x and y.
		/// </summary>
		public void ShowGoToLine() {
			XmlGridEditor editor=GetActiveEditor();
			if(editor!=null&&ActiveIsTextView()) {
				Point origin=this.PointToScreen(new Point(this.Left+50,this.Top+50));
				int x=origin.X;
				int y=origin.Y;
				if(lastDialogX!=int.MinValue) {
					x=lastDialogX;
				}
				if(lastDialogY!=int.MinValue) {
					y=lastDialogY;
				}

				// The prompt names the valid range 1 to ByteLength, and the last typed text is
				// offered again through lastLineInput.
				string input=UiHelper.InputBox(
					ref x,ref y,false,"Line number (1 - "+editor.Buffer.ByteLength.ToString()+"):"+Environment.NewLine,
					"Go To Line",
					ref lastLineInput,""
				);

				lastDialogX=x;
				lastDialogY=y;

				if(input.Length>0) {
					int line;
					bool parsed=int.TryParse(input,out line);
					if(
						parsed&&
						line>=1&&
						line<=editor.Buffer.ByteLength
					) {
						editor.Buffer.SelectPosition(line-1,0,true);
						editor.Buffer.SetCaretSelection(line-1,0,0);
					}
				}
			}
		}

		/// <summary>
		/// Shows both sides for a preview or compare window. compare runs the comparison of the
		/// selected pair; showTable only links the pair, so it shows without a comparison.
		/// </summary>
		public void RunComparison(bool compare,bool showTable) {
			// SetSplit runs first because Compare and RefreshComparison both do nothing or clear
			// state when IsSplit is false.
			if(!IsSplit) {
				SetSplit(true);
			}
			if(compare) {
				Compare();
			}
			if(showTable) {
				RefreshComparison();
			}
		}

		public int Compare() {
			return Compare(false);
		}

		/// <summary>
		/// Returns -1 when there is nothing to compare: not split, a mixed or empty pair, an
		/// embedded editor, or a missing buffer or grid. After a run it returns 0 when IsIdentical
		/// holds and 1 otherwise.
		/// </summary>
		public int Compare(bool keepPosition) {
			bool changed=false;
			if(!IsSplit) {
				return -1;
			}

			bool textMode=IsTextCompare;

			if(!IsTableCompare&&!textMode) {
				return -1;
			}

			TabPage leftPage=LeftTabs.GetSelectedPage();
			TabPage rightPage=RightTabs.GetSelectedPage();

			DocumentTabPage leftDocument=leftPage!=null?leftPage.Parent as DocumentTabPage:null;
			DocumentTabPage rightDocument=rightPage!=null?rightPage.Parent as DocumentTabPage:null;

			XmlGridEditor leftEditor=leftDocument!=null?leftDocument.Editor:null;
			XmlGridEditor rightEditor=rightDocument!=null?rightDocument.Editor:null;

			if(leftEditor==null||rightEditor==null) {
				return -1;
			}
			if(leftEditor.IsEmbedded||rightEditor.IsEmbedded) {
				return -1;
			}

			// Recorded only after all early exits, so a refused comparison leaves no entry.
			mainForm.Dispatcher.RecordAction(null,EditCommand.AddClearLine,new object[]{mainForm});

			MatchRegistry registry=Owner.LayoutManager;
			bool reused;
			if(textMode) {
				if(leftEditor.Buffer==null||rightEditor.Buffer==null) {
					return -1;
				}

				// The compare button shows its active icon while the work runs; the strip is
				// repainted at once so the change is visible.
				leftEditor.SplitPanel.SetCompareIcon(true);
				leftEditor.SplitPanel.TabsPanel.Refresh();

				Cursor previousCursor=UiHelper.SetCursor(Cursors.WaitCursor);
				
				// changed must be read before AddMatch, since AddMatch registers the pair and
				// ContainsPair would then be true.
				changed=!registry.ContainsPair(leftEditor.Buffer,rightEditor.Buffer);

				DiffView diff=registry.AddMatch(
					this,
					leftEditor.Buffer,rightEditor.Buffer,
					LeftPane,
					out reused
				);
				if(!reused) {
					diff.Initialize();
				}
				
				// The left side's scroll or caret reset runs on a second thread while this thread
				// does the right side. A side with no lines is scrolled in sync instead, and the
				// caret is reset only while the diff is Active.
				Thread scrollThread=new Thread(new ThreadStart(() => {
					if(diff.LeftLineCount==0) {
						diff.SyncScroll(true);
					} else {
						if(diff.Active) {
							diff.ResetCaret(true);
						}
					}
				}));
				scrollThread.Start();

				if(diff.RightLineCount==0) {
					diff.SyncScroll(false);
				} else if(diff.Active) {
					diff.ResetCaret(false);
				}
				// This thread polls every 5 ms until the left side is done, so both sides are
				// finished before Active is cleared.
				while(scrollThread.IsAlive) {
					Thread.Sleep(5);
				}
				diff.Active=false;

				// A new diff is aligned here on this thread. Unless keepPosition is set, a newly
				// registered pair also places both editors at the start or on the first change.
				if(!reused) {
					diff.RecomputeAlignment(-1,true,true);
					diff.RebuildLineFlags();
					diff.Paused=false;

					if(!keepPosition&&changed) {
						bool differsAtStart=false;
						if(diff.LeftMatchedLines.Length>1) {
							if(diff.LeftMatchedLines[1]!=1||diff.RightMatchedLines[1]!=1) {
								differsAtStart=true;
							}
						}
						if(differsAtStart) {
							diff.HiddenEditor.SelectPosition(0,0,false);
							diff.VisibleEditor.SelectPosition(0,0,false);
						} else {
							global::TextEditor.EditorBox visibleEditor=diff.VisibleEditor;
							if(visibleEditor.Engine!=null) {
								int line=visibleEditor.Engine.FindNextHunk(visibleEditor,1);
								visibleEditor.GoToLine(line);
							}
						}
					}

					leftEditor.Buffer.RefreshScrollLayout();
					rightEditor.Buffer.RefreshScrollLayout();

					leftEditor.Buffer.Refresh();
					rightEditor.Buffer.Refresh();

					UiHelper.SetCursor(previousCursor);
				} else {
					// A reused diff is aligned again on a background thread, with the AppStarting
					// cursor shown meanwhile.
					leftEditor.Buffer.Cursor=Cursors.AppStarting;
					rightEditor.Buffer.Cursor=Cursors.AppStarting;
					UiHelper.SetCursor(Cursors.AppStarting);

					// The buttons and cursors are reset only when ComputeAlignment returns true,
					// through work posted to the panel's UI thread.
					ThreadStart alignmentWork=delegate {
						diff.Worker=Thread.CurrentThread;
						if(diff.ComputeAlignment(-1,true,false,true)) {
							diff.RebuildLineFlags();
							diff.Paused=false;

							SplitEditorPanel owningPanel=leftEditor.SplitPanel;
							// The posted work touches the editors only when neither is closing and
							// both buffers still exist, since the alignment can finish after a tab
							// was closed.
							IAsyncResult result=owningPanel.BeginInvoke(new Action(() => {
								if(!leftEditor.IsClosing&&!rightEditor.IsClosing&&leftEditor.Buffer!=null&&rightEditor.Buffer!=null) {
									leftEditor.Buffer.Cursor=Cursors.Default;
									rightEditor.Buffer.Cursor=Cursors.Default;

									leftEditor.Buffer.RefreshScrollLayout();
									rightEditor.Buffer.RefreshScrollLayout();

									leftEditor.Buffer.Refresh();
									rightEditor.Buffer.Refresh();

									leftEditor.SplitPanel.UpdateButtonStates();

									UiHelper.SetCursor(Cursors.Default);
								}
							}));
							// The pending invoke is handed to the server controller together with
							// the panel and the left editor.
							leftEditor.Context.ServerController.TrackInvoke(result,leftEditor.SplitPanel,leftEditor);
						}
					};

					Thread alignThread=new Thread(alignmentWork);
					alignThread.Start();
				}
				
				// In the reused path this runs as soon as the thread has started, before the
				// alignment has finished.
				leftEditor.SplitPanel.SetCompareIcon(false);
				leftEditor.SplitPanel.TabsPanel.Refresh();
			} else {
				if(leftEditor.Grid==null||rightEditor.Grid==null) {
					return -1;
				}

				// Both sides try to record a change first; a whitespace-trimming editor then has
				// its tree replaced and its grid rebuilt, and always counts as recorded.
				bool leftRecorded=leftEditor.TryRecordChange(true,true);
				bool rightRecorded=rightEditor.TryRecordChange(true,true);
				
				if(leftEditor.TrimWhitespace) {
					leftRecorded=true;
					leftEditor.ReplaceRootNode(leftEditor.RootNode,false);
					leftEditor.RebuildGrid(false,true);
				}
				if(rightEditor.TrimWhitespace) {
					rightRecorded=true;
					rightEditor.ReplaceRootNode(rightEditor.RootNode,false);
					rightEditor.RebuildGrid(false,true);
				}
				// A rebuilt tree, its new groups included, gets its analyzer slots numbered afresh.
				if(leftRecorded) {
					leftEditor.ChangeTracker.Rebuild(leftEditor.RootNode);
				}
				if(rightRecorded) {
					rightEditor.ChangeTracker.Rebuild(rightEditor.RootNode);
				}
				
				leftEditor.SplitPanel.SetCompareIcon(true);
				leftEditor.SplitPanel.TabsPanel.Refresh();
				
				// A side is stale when dirty, just recorded, or with a ChangeCount of 1 or less.
				// For example, ChangeCount 1 gives !(1 > 1), which is true, so such a side is
				// stale even when clean.
				bool leftStale=leftEditor.ChangeTracker.IsDirty||leftRecorded||!(leftEditor.ChangeTracker.ChangeCount>1);
				bool rightStale=rightEditor.ChangeTracker.IsDirty||rightRecorded||!(rightEditor.ChangeTracker.ChangeCount>1);

				// As in the text path, this is read before AddLink registers the pair.
				changed=!registry.ContainsPair(leftEditor,rightEditor);

				RelationConnector connector=registry.AddLink(
					this,
					leftEditor,rightEditor,
					LeftPane,
					out reused
				);
				if(!reused) {
					connector.Connect(false);
				}
				// The analysis runs when either side is stale, when the connector is new, or when
				// it is locked; a reused, unlocked link between two fresh sides skips straight to
				// resetting the icon.
				if(
					leftStale|rightStale|
					!reused|connector.Locked
				) {
					Cursor previousCursor=UiHelper.SetCursor(Cursors.WaitCursor);

					// The left analyzer runs on a second thread while this thread handles the
					// right. IsDirty is read before Activate or Refresh, so MarkChanged follows
					// the state from before that call. Activate is used at a ChangeCount of 1 or
					// less, Refresh otherwise.
					ThreadStart analyzeLeft=() => {
						bool leftDirty=leftEditor.ChangeTracker.IsDirty;
			            if(leftEditor.ChangeTracker.ChangeCount<=1) {
			                leftEditor.Analyzer.Activate();
			            } else {
			                leftEditor.Analyzer.Refresh();
						}
						if(leftDirty) {
			            	registry.MarkChanged(leftEditor.Analyzer);
						}
					};

					Thread analyzeThread=new Thread(analyzeLeft);
					analyzeThread.Start();

					bool rightDirty=rightEditor.ChangeTracker.IsDirty;
		            if(rightEditor.ChangeTracker.ChangeCount<=1) {
		                rightEditor.Analyzer.Activate();
		            } else {
		                rightEditor.Analyzer.Refresh();
					}
					if(rightDirty) {
		            	registry.MarkChanged(rightEditor.Analyzer);
					}

					// This thread polls every 10 ms until the left analysis ends, so both
					// analyzers are done before the links are refreshed and the connector is
					// unlocked.
					while(analyzeThread.IsAlive) {
						Thread.Sleep(10);
					}
					
					connector.RefreshLinks();
					connector.Locked=false;

					// With keepPosition, the editor on the active side, primary for the left and
					// secondary for the right, has its selected range start applied again.
					if(keepPosition) {
						XmlGridEditor primary=connector.PrimaryEnd;
						XmlGridEditor secondary=connector.SecondaryEnd;
						XmlGridEditor target=(ActiveTabs==LeftTabs)?primary:secondary;
						if(target!=null) {
							XmlTreeNode selected=target.Info.RangeStart;
							if(selected!=null) {
								target.ApplyCell(selected,true,true,true,false);
							}
						}
					} else if(changed) {
						XmlGridEditor first=connector.PrimaryEnd;
						XmlGridEditor second=connector.SecondaryEnd;
						bool namesDiffer=first.Info.GetNode(0,0).Name!=second.Info.GetNode(0,0).Name;

						GridModel grid=first.Info;
						XmlTreeNode firstNode=grid.GetNode(0,0);
						if(firstNode!=null) {
							grid.ClearSelection(false);
							grid.SelectRange(firstNode.Row,firstNode.Column,firstNode.RowSpan,firstNode.ColumnSpan);
							grid.SetCursor(firstNode.Row,firstNode.Column,firstNode.RowSpan,firstNode.ColumnSpan);
						}

						grid=second.Info;
						XmlTreeNode secondNode=grid.GetNode(0,0);
						if(secondNode!=null) {
							grid.ClearSelection(false);
							grid.SelectRange(secondNode.Row,secondNode.Column,secondNode.RowSpan,secondNode.ColumnSpan);
							grid.SetCursor(secondNode.Row,secondNode.Column,secondNode.RowSpan,secondNode.ColumnSpan);
						}

						// When the two first cells have different names, both grids just scroll to
						// them. Otherwise the active editor is asked to show the comparison, and
						// the grids scroll only when it returns false.
						if(namesDiffer) {
							first.ScrollToCell(firstNode.Row,firstNode.Column,firstNode.RowSpan,firstNode.ColumnSpan);
							second.ScrollToCell(secondNode.Row,secondNode.Column,secondNode.RowSpan,secondNode.ColumnSpan);
						} else {
							XmlGridEditor activeEditor=GetActiveEditor();
							if(!activeEditor.ShowCompare(true,true)) {
								first.ScrollToCell(firstNode.Row,firstNode.Column,firstNode.RowSpan,firstNode.ColumnSpan);
								second.ScrollToCell(secondNode.Row,secondNode.Column,secondNode.RowSpan,secondNode.ColumnSpan);
							}
						}
					}
					
					if(LeftPane!=null) {
						LeftPane.Invalidate();
					}
					
					leftEditor.Grid.Invalidate();
					rightEditor.Grid.Invalidate();
					
					UiHelper.SetCursor(previousCursor);
				}
				
				leftEditor.SplitPanel.SetCompareIcon(false);
				leftEditor.SplitPanel.TabsPanel.Refresh();
			}
			
			// The button states are refreshed for every mode that got this far, including the text
			// path, where the alignment may still be running.
			UpdateButtonStates();
			
			if(IsIdentical()) {
				return 0;
			}
			return 1; 
		}
	}
}
