/*
 * A tool window holding four groups of spin boxes, one for each of the first four unescaped '#'
 * marks in a regex replace pattern of a ControlFrame. HighlightReplacePattern finds those marks,
 * shows the pattern in each group with its own '#' in red, folds away groups with no mark and
 * resizes the window. LoadSpinValues and SaveSpinValues move the fixed, step, accumulated and
 * digit values between the boxes and the ControlFrame arrays; saving also sets the per-field flags
 * and HasNums. ShowNearWindows and PlaceNear show the window beside the find-replace or search
 * form, which becomes its owner. A user close is turned into a hide, and IsShown records whether
 * the window should be shown, separately from its actual visibility.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace XmlEditor
{
    public class ReplaceNumberForm : Form
    {
        // Referring windows
        private MainForm mainForm;
        /// <summary>
        /// Last referring forms passed to PlaceNear; the closing handler returns focus to whichever
        /// is not null, preferring findReplaceForm.
        /// </summary>
        private FindReplaceForm findReplaceForm;
        private SearchForm searchForm;
        /// <summary>
        /// True until PlaceNear first positions the window, so later calls keep wherever the user
        /// has moved it.
        /// </summary>
        private bool autoLocate;
        /// <summary>
        /// Backing value of IsShown; it can differ from Visible when Hide(true) hides the window
        /// but keeps the wish to show it.
        /// </summary>
        private bool showForce;

        private IContainer components;
        private ToolTip toolTip;
        private GroupBox fld1;
        private Label fld1IncLbl;
        private Label fld1FixLbl;
        private Label fld1DigLbl;
        private Label fld1NumLbl;
        private NumericUpDown fld1Fix;
        private NumericUpDown fld1Dig;
        private NumericUpDown fld1Num;
        private NumericUpDown fld1Inc;
        private Button resetButton;
        private RichTextBox fld1text;
        private Label fld1lbl;
        private Label formulaLabel;
        private GroupBox fld2;
        private RichTextBox fld2text;
        private NumericUpDown fld2Dig;
        private NumericUpDown fld2Num;
        private NumericUpDown fld2Inc;
        private NumericUpDown fld2Fix;
        private Label fld2lbl;
        private Label fld2DigLbl;
        private Label fld2NumLbl;
        private Label fld2IncLbl;
        private Label fld2FixLbl;
        private GroupBox fld3;
        private RichTextBox fld3text;
        private NumericUpDown fld3Dig;
        private NumericUpDown fld3Num;
        private NumericUpDown fld3Inc;
        private NumericUpDown fld3Fix;
        private Label fld3lbl;
        private Label fld3DigLbl;
        private Label fld3NumLbl;
        private Label fld3IncLbl;
        private Label fld3FixLbl;
        private GroupBox fld4;
        private RichTextBox fld4text;
        private NumericUpDown fld4Dig;
        private NumericUpDown fld4Num;
        private NumericUpDown fld4Inc;
        private NumericUpDown fld4Fix;
        private Label fld4lbl;
        private Label fld4DigLbl;
        private Label fld4NumLbl;
        private Label fld4IncLbl;
        private Label fld4FixLbl;


        /// <summary>
        /// Fixes the width range to the designed width plus up to 50 pixels and the height to
        /// 200–800. All four groups are folded on so their Tag holds "1"; HighlightReplacePattern
        /// relies on the first group never being folded off.
        /// </summary>
        public ReplaceNumberForm(MainForm mainForm)
        {
            this.mainForm = mainForm;
            findReplaceForm = null;
            searchForm = null;
            autoLocate = true;

            InitializeComponent();
            Icon = UiHelper.GetAppIcon();

            // Hides the window and clears IsShown, so it stays hidden until ShowNearWindows
            // decides to show it.
            Hide(false);

            MinimumSize = new Size(Width, 200);
            MaximumSize = new Size(Width + 50, 800);

            foldOn(fld1);
            foldOn(fld2);
            foldOn(fld3);
            foldOn(fld4);
        }

        /// <summary>
        /// Show form
        /// </summary>
        public new void Show()
        {
            IsShown = true;
            base.Show();
        }

        /// <summary>
        /// Hide form
        /// </summary>
        public new void Hide()
        {
            IsShown = false;
            base.Hide();
        }

        /// <summary>
        /// Hide form
        /// </summary>
        public void Hide(bool keepFlag)
        {
            // Hide() always clears IsShown, so the earlier value is saved first and restored when
            // keepFlag is true.
            bool previous = IsShown;
            Hide();
            if (!keepFlag)
            {
                IsShown = false;
                return;
            }
            IsShown = previous;
        }

        /// <summary>
        /// Flag whether the form is to be shown
        /// </summary>
        public bool IsShown
        {
            get
            {
                return showForce;
            }
            set
            {
                showForce = value;
            }
        }

        /// <summary>
        /// Set position near referring form
        /// </summary>
        public void PlaceNear(FindReplaceForm findReplaceForm, SearchForm searchForm)
        {
            // Puts the window 10 pixels to the left of the referring form and 10 pixels below its
            // top. For example, a referring Left of 500 with a Width of 399 gives Left = 91. This
            // happens only on the first call with a referring form.
            if (findReplaceForm != null && autoLocate)
            {
                Left = findReplaceForm.Left - Width - 10;
                Top = findReplaceForm.Top + 10;
                autoLocate = false;
            }
            else
            if (searchForm != null && autoLocate)
            {
                Left = searchForm.Left - Width - 10;
                Top = searchForm.Top + 10;
                autoLocate = false;
            }
            // A referring form near the left screen edge would push the window to a negative Left;
            // it is clamped to 0.
            if (Left <= 0)
            {
                Left = 0;
            }
            this.findReplaceForm = findReplaceForm;
            this.searchForm = searchForm;
        }



        private void ReplaceNumberForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close by the user is cancelled and becomes a hide, so the form and its values
            // survive. Other close reasons, such as application shutdown, are let through.
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                Hide(false);
                if (mainForm != null)
                {
                    // Run through BeginInvoke so the focus change happens after the closing event
                    // has finished, not while the window is still handling it.
                    Action act = () =>
                    {
                        if (findReplaceForm != null)
                        {
                            findReplaceForm.Focus();
                            findReplaceForm.BringToFront();
                            return;
                        }
                        else
                        if (searchForm != null)
                        {
                            searchForm.Focus();
                            searchForm.BringToFront();
                            return;
                        }
                    };
                    BeginInvoke(act);
                }
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Replace tools for RichTextBox text printing in color
        /// </summary>
        private void rtb_AppendText(RichTextBox box, string text, Color color)
        {
            // The caret moves to the end and the colour is set before appending, so only the new
            // text gets the colour. The colour is then reset so later typed or appended text is
            // not tinted.
            box.SelectionStart = box.TextLength;
            box.SelectionLength = 0;

            box.SelectionColor = color;
            box.AppendText(text);
            box.SelectionColor = box.ForeColor;
        }



        /// <summary>
        /// Show groupbox
        /// </summary>
        private void foldOn(GroupBox group)
        {
            // Tag records the fold state as "1" or "0", and foldIsOn reads it back. A group whose
            // Tag was never set counts as folded off.
            group.Tag = "1";
            group.Show();
        }
        /// <summary>
        /// Hide groupbox
        /// </summary>
        private void foldOff(GroupBox group)
        {
            group.Tag = "0";
            group.Hide();
        }
        private bool foldIsOn(GroupBox group)
        {
            if (group.Tag != null && ((string)group.Tag) == "1")
            {
                return true;
            }
            return false;
        }



        /// <summary>
        /// Places choosen mask on form
        /// </summary>
        public void HighlightReplacePattern(ControlFrame rpm)
        {
            // Without regex replace, the texts are cleared and the labels greyed, but the groups
            // keep their fold state and the window size is left unchanged.
            String pat = rpm.ReplaceText;

            int i;
            int[] ind = new int[4];
            int found, start;
            GroupBox[] fldGroup = new GroupBox[4];
            RichTextBox[] fldText = new RichTextBox[4];
            Label[] fldLabel = new Label[4];
            bool needResize = false;

            i = 0;
            for (; i < 4; i++)
            {
                fldGroup[i] = null;
                fldText[i] = null;
                fldLabel[i] = null;

                ind[i] = -1;
            }

            i = 0;
            fldGroup[i] = fld1;
            fldText[i] = fld1text;
            fldLabel[i] = fld1lbl;
            i = 1;
            fldGroup[i] = fld2;
            fldText[i] = fld2text;
            fldLabel[i] = fld2lbl;
            i = 2;
            fldGroup[i] = fld3;
            fldText[i] = fld3text;
            fldLabel[i] = fld3lbl;
            i = 3;
            fldGroup[i] = fld4;
            fldText[i] = fld4text;
            fldLabel[i] = fld4lbl;

            if (!rpm.RegexReplace)
            {
                i = 0;
                for (; i < 4; i++)
                {
                    if (fldText[i] != null)
                    {
                        fldText[i].Text = "";
                    }
                    if (fldLabel[i] != null)
                    {
                        fldLabel[i].ForeColor = SystemColors.GrayText;
                    }

                }
                return;
            }

            // Escaped backslashes are masked first, so in "\\#" the '#' still counts. Both masks
            // are two characters long, which keeps every index valid in the original text.
            pat = pat.Replace("\\\\", "aa");
            pat = pat.Replace("\\#", "aa");
            start = 0;
            i = 0;
            // Records the index of each of the first four '#' marks. For example, "a\#b#c#"
            // becomes "aaab#c#", which gives ind = {4, 6, -1, -1}.
            for (; i < 4; i++)
            {
                found = pat.IndexOf('#', start);
                if ((found < 0))
                {
                    break;
                }
                ind[i] = found;

                start = found + 1;
                if (start >= pat.Length)
                {
                    break;
                }
            }

            // Indices are applied to the unmasked pattern, so each group shows the user's full
            // text with only its own '#' in red.
            pat = rpm.ReplaceText;
            int dynHeight = 0;
            i = 0;
            for (; i < 4; i++)
            {
                if (fldText[i] != null)
                {
                    found = ind[i];
                    if ((found >= 0))
                    {
                        UiHelper.SuspendDrawing(fldText[i]);
                        fldText[i].Text = "";
                        if (found > 0)
                        {
                            rtb_AppendText(fldText[i], pat.Substring(0, found), fldText[i].ForeColor);
                        }
                        rtb_AppendText(fldText[i], pat.Substring(found, 1), Color.Red);
                        if (found + 1 < pat.Length)
                        {
                            rtb_AppendText(fldText[i], pat.Substring(found + 1), fldText[i].ForeColor);
                        }
                        UiHelper.ResumeDrawing(fldText[i]);
                        fldLabel[i].ForeColor = SystemColors.ControlText;

                        // Unfolding a group grows the window by the group height plus the gap
                        // above it. For fld2 this is 105 + (149 − 143) = 111. Index 0 never
                        // reaches this branch because fld1 stays folded on, so fldGroup[i - 1] is
                        // never read at i = 0.
                        if (!foldIsOn(fldGroup[i]))
                        {
                            Height += fldGroup[i].Height + fldGroup[i].Top - fldGroup[i - 1].Bottom;
                            foldOn(fldGroup[i]);
                        }
                    }
                    else
                    {
                        // Groups past the last found '#' are folded off and their height is
                        // collected in dynHeight, which is applied once after the loop.
                        if (((i > 0)) && foldIsOn(fldGroup[i]))
                        {
                            needResize = true;
                            foldOff(fldGroup[i]);
                            dynHeight -= fldGroup[i].Height + fldGroup[i].Top - fldGroup[i - 1].Bottom;
                        }

                        fldText[i].Text = "";
                        fldLabel[i].ForeColor = SystemColors.GrayText;
                    }
                }
            }
            
            Height += dynHeight;

            // Keeps the window inside the working area, either by shortening it to the area height
            // or by moving it up until its bottom fits.
            if (Height > AppContext.WorkingArea.Height)
            {
                Height = AppContext.WorkingArea.Height;
                Top = AppContext.WorkingArea.Top;
            }
            else
            if (Bottom > AppContext.WorkingArea.Height)
            {
                Top = AppContext.WorkingArea.Height - Height;
            }

            // When any group was folded away, all accumulated values are zeroed, including those
            // of the groups that stay visible.
            if (needResize)
            {
                resetButton_Click(null, null);
            }
        }

        /// <summary>
        /// Fill form fields with values stored inside the mask
        /// </summary>
        internal void LoadSpinValues(ControlFrame rpm)
        {
            // Setting Value outside a box's Minimum or Maximum throws ArgumentOutOfRangeException.
            // The Dig boxes keep the NumericUpDown default range of 0 to 100.
            fld1Fix.Value = rpm.numFix[0];
            fld2Fix.Value = rpm.numFix[1];
            fld3Fix.Value = rpm.numFix[2];
            fld4Fix.Value = rpm.numFix[3];
            fld1Inc.Value = rpm.numInc[0];
            fld2Inc.Value = rpm.numInc[1];
            fld3Inc.Value = rpm.numInc[2];
            fld4Inc.Value = rpm.numInc[3];
            fld1Num.Value = rpm.numNum[0];
            fld2Num.Value = rpm.numNum[1];
            fld3Num.Value = rpm.numNum[2];
            fld4Num.Value = rpm.numNum[3];
            fld1Dig.Value = rpm.numDig[0];
            fld2Dig.Value = rpm.numDig[1];
            fld3Dig.Value = rpm.numDig[2];
            fld4Dig.Value = rpm.numDig[3];
        }

        /// <summary>
        /// Filling the mask from form fields
        /// </summary>
        public void SaveSpinValues(ControlFrame rpm)
        {
            // Mono's NumericUpDown takes no note of the first edit after its text was set to the
            // text it already held, so reading Value misses a typed value that WinForms commits;
            // each box validates its text first, as Enter in the box does.
            MethodInfo validate = typeof(UpDownBase).GetMethod("ValidateEditText", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (NumericUpDown box in new NumericUpDown[] { fld1Fix, fld2Fix, fld3Fix, fld4Fix, fld1Inc, fld2Inc, fld3Inc, fld4Inc, fld1Num, fld2Num, fld3Num, fld4Num, fld1Dig, fld2Dig, fld3Dig, fld4Dig })
            {
                validate.Invoke(box, null);
            }
            rpm.numFix[0] = (long)fld1Fix.Value;
            rpm.numFix[1] = (long)fld2Fix.Value;
            rpm.numFix[2] = (long)fld3Fix.Value;
            rpm.numFix[3] = (long)fld4Fix.Value;
            rpm.numInc[0] = (long)fld1Inc.Value;
            rpm.numInc[1] = (long)fld2Inc.Value;
            rpm.numInc[2] = (long)fld3Inc.Value;
            rpm.numInc[3] = (long)fld4Inc.Value;
            rpm.numNum[0] = (long)fld1Num.Value;
            rpm.numNum[1] = (long)fld2Num.Value;
            rpm.numNum[2] = (long)fld3Num.Value;
            rpm.numNum[3] = (long)fld4Num.Value;
            rpm.numDig[0] = (short)fld1Dig.Value;
            rpm.numDig[1] = (short)fld2Dig.Value;
            rpm.numDig[2] = (short)fld3Dig.Value;
            rpm.numDig[3] = (short)fld4Dig.Value;
            // Flags are cleared first, so a non-regex pattern leaves all fields unused and HasNums
            // false.
            rpm.fldNum[0] = false;
            rpm.fldNum[1] = false;
            rpm.fldNum[2] = false;
            rpm.fldNum[3] = false;
            rpm.HasNums = false;

            if (rpm.RegexReplace == true)
            {
                String pat = rpm.ReplaceText;
                pat = pat.Replace("\\\\", "aa");
                pat = pat.Replace("\\#", "aa");
                // The number of '#' marks is the length lost by removing them, after masking
                // escapes, and it is capped at 4. For example, "#-#" with numInc = {0, 2, 0, 0}
                // gives nums = 2, flags 0 and 1 set, and HasNums true because step 2 is not zero.
                int nums = pat.Length - pat.Replace("#", "").Length;
                nums = Math.Min(nums, 4);
                for (int n = 0; n < nums; n++)
                {
                    rpm.fldNum[n] = true;
                    if (rpm.numInc[n] != 0)
                    {
                        rpm.HasNums = true;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the accumulated value fields from the mask
        /// </summary>
        public void LoadAccumulatedValues(ControlFrame rpm)
        {
            // Only the accumulated boxes are refreshed, leaving any fixed, step or digit edits the
            // user has not yet saved.
            fld1Num.Value = rpm.numNum[0];
            fld2Num.Value = rpm.numNum[1];
            fld3Num.Value = rpm.numNum[2];
            fld4Num.Value = rpm.numNum[3];
        }



        /// <summary>
        /// To accumulated value fields : highlight background for nonzero values
        /// </summary>
        private void Num_ValueChanged(Object sender, EventArgs e)
        {
            NumericUpDown box = sender as NumericUpDown;
            if (box != null)
            {
                // A nonzero accumulated value is tinted so the user sees that a floating offset is
                // still active. Resetting to zero restores the Window colour through this same
                // handler.
                if (box.Value == new decimal(0))
                {
                    box.BackColor = SystemColors.Window;
                }
                else
                {
                    box.BackColor = Color.FromArgb(255, 255, 240);
                }
            }
        }

        /// <summary>
        /// Sets accumulated value fields to zero
        /// </summary>
        private void resetButton_Click(Object sender, EventArgs e)
        {
            // Also called from HighlightReplacePattern with null arguments; the sender and event
            // arguments are not used.
            fld1Num.Value = new decimal(0);
            fld2Num.Value = new decimal(0);
            fld3Num.Value = new decimal(0);
            fld4Num.Value = new decimal(0);
        }

        /// <summary>
        /// Update form fields according to changes in current pattern
        /// </summary>
        public void ShowNearWindows(string text, bool fieldUpd, bool ignoreVisibility, FindReplaceForm toolRep, SearchForm toolSearch, bool nextSetup)
        {
            // The window counts as needed only if at least one referring tool window is currently
            // visible.
            bool visible = ((toolRep != null) ? toolRep.Visible : false) || ((toolSearch != null) ? toolSearch.Visible : false);
            if (fieldUpd && UiHelper.ContainsNumberSign(text) && visible != false)
            {
                // With a '#' present, the window is shown only if the caller forces it, IsShown is
                // already set, or nextSetup asks for it; otherwise its state is left unchanged.
                // The find-replace form is preferred as owner, and focus goes back to the tool so
                // typing continues there.
                if (ignoreVisibility || IsShown || nextSetup)
                {
                    PlaceNear(toolRep, toolSearch);
                    if (toolRep != null)
                    {
                        Owner = toolRep;
                        Show();
                        toolRep.Focus();
                        return;
                    }
                    Owner = toolSearch;
                    Show();
                    toolSearch.Focus();
                    return;
                }
            }
            else
            {
                // No field update, no '#', or no visible tool: the window hides and IsShown is
                // cleared, so a later call needs ignoreVisibility or nextSetup to bring it back.
                Hide(false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the four identical groups of Fix, Inc, Num and Dig boxes with their labels. Only
        /// the Num boxes are wired to Num_ValueChanged. Manual start position lets PlaceNear set
        /// the location, and FormClosing is wired to the hide-instead-of-close handler.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            toolTip = new ToolTip(components);
            fld1Dig = new NumericUpDown();
            fld1Num = new NumericUpDown();
            fld1Inc = new NumericUpDown();
            fld1Fix = new NumericUpDown();
            fld1lbl = new Label();
            resetButton = new Button();
            formulaLabel = new Label();
            fld2Dig = new NumericUpDown();
            fld2Num = new NumericUpDown();
            fld2Inc = new NumericUpDown();
            fld2Fix = new NumericUpDown();
            fld2lbl = new Label();
            fld3Dig = new NumericUpDown();
            fld3Num = new NumericUpDown();
            fld3Inc = new NumericUpDown();
            fld3Fix = new NumericUpDown();
            fld3lbl = new Label();
            fld4Dig = new NumericUpDown();
            fld4Num = new NumericUpDown();
            fld4Inc = new NumericUpDown();
            fld4Fix = new NumericUpDown();
            fld4lbl = new Label();
            fld1 = new GroupBox();
            fld1text = new RichTextBox();
            fld1DigLbl = new Label();
            fld1NumLbl = new Label();
            fld1IncLbl = new Label();
            fld1FixLbl = new Label();
            fld2 = new GroupBox();
            fld2text = new RichTextBox();
            fld2DigLbl = new Label();
            fld2NumLbl = new Label();
            fld2IncLbl = new Label();
            fld2FixLbl = new Label();
            fld3 = new GroupBox();
            fld3text = new RichTextBox();
            fld3DigLbl = new Label();
            fld3NumLbl = new Label();
            fld3IncLbl = new Label();
            fld3FixLbl = new Label();
            fld4 = new GroupBox();
            fld4text = new RichTextBox();
            fld4DigLbl = new Label();
            fld4NumLbl = new Label();
            fld4IncLbl = new Label();
            fld4FixLbl = new Label();
            ((ISupportInitialize)fld1Dig).BeginInit();
            ((ISupportInitialize)fld1Num).BeginInit();
            ((ISupportInitialize)fld1Inc).BeginInit();
            ((ISupportInitialize)fld1Fix).BeginInit();
            ((ISupportInitialize)fld2Dig).BeginInit();
            ((ISupportInitialize)fld2Num).BeginInit();
            ((ISupportInitialize)fld2Inc).BeginInit();
            ((ISupportInitialize)fld2Fix).BeginInit();
            ((ISupportInitialize)fld3Dig).BeginInit();
            ((ISupportInitialize)fld3Num).BeginInit();
            ((ISupportInitialize)fld3Inc).BeginInit();
            ((ISupportInitialize)fld3Fix).BeginInit();
            ((ISupportInitialize)fld4Dig).BeginInit();
            ((ISupportInitialize)fld4Num).BeginInit();
            ((ISupportInitialize)fld4Inc).BeginInit();
            ((ISupportInitialize)fld4Fix).BeginInit();
            fld1.SuspendLayout();
            fld2.SuspendLayout();
            fld3.SuspendLayout();
            fld4.SuspendLayout();
            SuspendLayout();
            // 
            // toolTip
            // 
            toolTip.AutoPopDelay = 7000;
            toolTip.InitialDelay = 500;
            toolTip.ReshowDelay = 100;
            toolTip.ShowAlways = true;
            // 
            // fld1Dig
            // 
            fld1Dig.CausesValidation = false;
            fld1Dig.Location = new Point(280, 71);
            fld1Dig.Name = "fld1Dig";
            fld1Dig.Size = new Size(70, 20);
            fld1Dig.TabIndex = 3;
            toolTip.SetToolTip(fld1Dig, "Minimum number of digits for output format.\r\nLeading zeros are used to fill required number of digits.");
            // 
            // fld1Num
            // 
            fld1Num.BackColor = SystemColors.Window;
            fld1Num.CausesValidation = false;
            fld1Num.Location = new Point(190, 71);
            fld1Num.Maximum = new decimal(new int[] { 1661992960, 1808227885, 5, 0 });
            fld1Num.Minimum = new decimal(new int[] { 1661992960, 1808227885, 5, int.MinValue });
            fld1Num.Name = "fld1Num";
            fld1Num.Size = new Size(70, 20);
            fld1Num.TabIndex = 2;
            toolTip.SetToolTip(fld1Num, "Accumulated value is floating offset for number modification");
            fld1Num.ValueChanged += new EventHandler(Num_ValueChanged);
            // 
            // fld1Inc
            // 
            fld1Inc.CausesValidation = false;
            fld1Inc.Location = new Point(100, 71);
            fld1Inc.Maximum = new decimal(new int[] { 1661992960, 1808227885, 5, 0 });
            fld1Inc.Minimum = new decimal(new int[] { 1661992960, 1808227885, 5, int.MinValue });
            fld1Inc.Name = "fld1Inc";
            fld1Inc.Size = new Size(70, 20);
            fld1Inc.TabIndex = 1;
            toolTip.SetToolTip(fld1Inc, "For each replace add Step Offset to Accumulated value");
            // 
            // fld1Fix
            // 
            fld1Fix.CausesValidation = false;
            fld1Fix.Location = new Point(10, 71);
            fld1Fix.Maximum = new decimal(new int[] { 1661992960, 1808227885, 5, 0 });
            fld1Fix.Minimum = new decimal(new int[] { 1661992960, 1808227885, 5, int.MinValue });
            fld1Fix.Name = "fld1Fix";
            fld1Fix.Size = new Size(70, 20);
            fld1Fix.TabIndex = 0;
            toolTip.SetToolTip(fld1Fix, "Fixed offset part for number modification");
            // 
            // fld1lbl
            // 
            fld1lbl.AutoSize = true;
            fld1lbl.Location = new Point(7, 20);
            fld1lbl.Name = "fld1lbl";
            fld1lbl.Size = new Size(26, 13);
            fld1lbl.TabIndex = 0;
            fld1lbl.Text = UiHelper.Decode(new byte[] { 30, 1, 15, 12 }, 47);
            toolTip.SetToolTip(fld1lbl, "The first number sign in replace pattern");
            // 
            // resetButton
            // 
            resetButton.Location = new Point(196, 9);
            resetButton.Name = "resetButton";
            resetButton.Size = new Size(159, 26);
            resetButton.TabIndex = 4;
            resetButton.Text = UiHelper.Decode(new byte[] { 147, 164, 178, 164, 181, 225, 128, 162, 162, 180, 172, 180, 173, 160, 181, 164, 165 }, 193);
            toolTip.SetToolTip(resetButton, "Reset all Accumulated values to zero");
            resetButton.UseVisualStyleBackColor = true;
            resetButton.Click += new EventHandler(resetButton_Click);
            // 
            // formulaLabel
            // 
            formulaLabel.AutoSize = true;
            formulaLabel.Location = new Point(12, 9);
            formulaLabel.Name = "formulaLabel";
            formulaLabel.Size = new Size(96, 26);
            formulaLabel.TabIndex = 13;
            formulaLabel.Text = UiHelper.Decode(new byte[] { 107, 104, 170, 206, 216, 104, 107, 104, 99, 104, 7, 104, 99, 104, 27, 104, 99, 104, 9, 69, 66, 9, 104, 170, 206, 216, 104, 9, 104, 99, 104, 27 }, 72);
            toolTip.SetToolTip(formulaLabel, "New number = Old number + Offset + Step Offset + Accumulated value\r\nThen Accumulated = Accumulated + Step Offset");
            // 
            // fld2Dig
            // 
            fld2Dig.CausesValidation = false;
            fld2Dig.Location = new Point(280, 71);
            fld2Dig.Name = "fld2Dig";
            fld2Dig.Size = new Size(70, 20);
            fld2Dig.TabIndex = 3;
            toolTip.SetToolTip(fld2Dig, "Minimum number of digits for output format.\r\nLeading zeros are used to fill required number of digits.");
            // 
            // fld2Num
            // 
            fld2Num.CausesValidation = false;
            fld2Num.Location = new Point(190, 71);
            fld2Num.Maximum = new decimal(new int[] { 1661992960, 1808227885, 5, 0 });
            fld2Num.Minimum = new decimal(new int[] { 1661992960, 1808227885, 5, int.MinValue });
            fld2Num.Name = "fld2Num";
            fld2Num.Size = new Size(70, 20);
            fld2Num.TabIndex = 2;
            toolTip.SetToolTip(fld2Num, "Accumulated value is floating offset for number modification");
            fld2Num.ValueChanged += new EventHandler(Num_ValueChanged);
            // 
            // fld2Inc
            // 
            fld2Inc.CausesValidation = false;
            fld2Inc.Location = new Point(100, 71);
            fld2Inc.Maximum = new decimal(new int[] { 1661992960, 1808227885, 5, 0 });
            fld2Inc.Minimum = new decimal(new int[] { 1661992960, 1808227885, 5, int.MinValue });
            fld2Inc.Name = "fld2Inc";
            fld2Inc.Size = new Size(70, 20);
            fld2Inc.TabIndex = 1;
            toolTip.SetToolTip(fld2Inc, "For each replace add Step Offset to Accumulated value");
            // 
            // fld2Fix
            // 
            fld2Fix.CausesValidation = false;
            fld2Fix.Location = new Point(10, 71);
            fld2Fix.Maximum = new decimal(new int[] { 1661992960, 1808227885, 5, 0 });
            fld2Fix.Minimum = new decimal(new int[] { 1661992960, 1808227885, 5, int.MinValue });
            fld2Fix.Name = "fld2Fix";
            fld2Fix.Size = new Size(70, 20);
            fld2Fix.TabIndex = 0;
            toolTip.SetToolTip(fld2Fix, "Fixed offset part for number modification");
            // 
            // fld2lbl
            // 
            fld2lbl.AutoSize = true;
            fld2lbl.Location = new Point(7, 20);
            fld2lbl.Name = "fld2lbl";
            fld2lbl.Size = new Size(26, 13);
            fld2lbl.TabIndex = 0;
            fld2lbl.Text = UiHelper.Decode(new byte[] { 193, 221, 211, 208 }, 243);
            toolTip.SetToolTip(fld2lbl, "The second number sign in replace pattern");
            // 
            // fld3Dig
            // 
            fld3Dig.CausesValidation = false;
            fld3Dig.Location = new Point(280, 71);
            fld3Dig.Name = "fld3Dig";
            fld3Dig.Size = new Size(70, 20);
            fld3Dig.TabIndex = 3;
            toolTip.SetToolTip(fld3Dig, "Minimum number of digits for output format.\r\nLeading zeros are used to fill required number of digits.");
            // 
            // fld3Num
            // 
            fld3Num.CausesValidation = false;
            fld3Num.Location = new Point(190, 71);
            fld3Num.Maximum = new decimal(new int[] { 1661992960, 1808227885, 5, 0 });
            fld3Num.Minimum = new decimal(new int[] { 1661992960, 1808227885, 5, int.MinValue });
            fld3Num.Name = "fld3Num";
            fld3Num.Size = new Size(70, 20);
            fld3Num.TabIndex = 2;
            toolTip.SetToolTip(fld3Num, "Accumulated value is floating offset for number modification");
            fld3Num.ValueChanged += new EventHandler(Num_ValueChanged);
            // 
            // fld3Inc
            // 
            fld3Inc.CausesValidation = false;
            fld3Inc.Location = new Point(100, 71);
            fld3Inc.Maximum = new decimal(new int[] { 1661992960, 1808227885, 5, 0 });
            fld3Inc.Minimum = new decimal(new int[] { 1661992960, 1808227885, 5, int.MinValue });
            fld3Inc.Name = "fld3Inc";
            fld3Inc.Size = new Size(70, 20);
            fld3Inc.TabIndex = 1;
            toolTip.SetToolTip(fld3Inc, "For each replace add Step Offset to Accumulated value");
            // 
            // fld3Fix
            // 
            fld3Fix.CausesValidation = false;
            fld3Fix.Location = new Point(10, 71);
            fld3Fix.Maximum = new decimal(new int[] { 1661992960, 1808227885, 5, 0 });
            fld3Fix.Minimum = new decimal(new int[] { 1661992960, 1808227885, 5, int.MinValue });
            fld3Fix.Name = "fld3Fix";
            fld3Fix.Size = new Size(70, 20);
            fld3Fix.TabIndex = 0;
            toolTip.SetToolTip(fld3Fix, "Fixed offset part for number modification");
            // 
            // fld3lbl
            // 
            fld3lbl.AutoSize = true;
            fld3lbl.Location = new Point(7, 20);
            fld3lbl.Name = "fld3lbl";
            fld3lbl.Size = new Size(26, 13);
            fld3lbl.TabIndex = 0;
            fld3lbl.Text = UiHelper.Decode(new byte[] { 41, 52, 58, 57 }, 26);
            toolTip.SetToolTip(fld3lbl, "The third number sign in replace pattern");
            // 
            // fld4Dig
            // 
            fld4Dig.CausesValidation = false;
            fld4Dig.Location = new Point(280, 71);
            fld4Dig.Name = "fld4Dig";
            fld4Dig.Size = new Size(70, 20);
            fld4Dig.TabIndex = 3;
            toolTip.SetToolTip(fld4Dig, "Minimum number of digits for output format.\r\nLeading zeros are used to fill required number of digits.");
            // 
            // fld4Num
            // 
            fld4Num.CausesValidation = false;
            fld4Num.Location = new Point(190, 71);
            fld4Num.Maximum = new decimal(new int[] { 1661992960, 1808227885, 5, 0 });
            fld4Num.Minimum = new decimal(new int[] { 1661992960, 1808227885, 5, int.MinValue });
            fld4Num.Name = "fld4Num";
            fld4Num.Size = new Size(70, 20);
            fld4Num.TabIndex = 2;
            toolTip.SetToolTip(fld4Num, "Accumulated value is floating offset for number modification");
            fld4Num.ValueChanged += new EventHandler(Num_ValueChanged);
            // 
            // fld4Inc
            // 
            fld4Inc.CausesValidation = false;
            fld4Inc.Location = new Point(100, 71);
            fld4Inc.Maximum = new decimal(new int[] { 1661992960, 1808227885, 5, 0 });
            fld4Inc.Minimum = new decimal(new int[] { 1661992960, 1808227885, 5, int.MinValue });
            fld4Inc.Name = "fld4Inc";
            fld4Inc.Size = new Size(70, 20);
            fld4Inc.TabIndex = 1;
            toolTip.SetToolTip(fld4Inc, "For each replace add Step Offset to Accumulated value");
            // 
            // fld4Fix
            // 
            fld4Fix.CausesValidation = false;
            fld4Fix.Location = new Point(10, 71);
            fld4Fix.Maximum = new decimal(new int[] { 1661992960, 1808227885, 5, 0 });
            fld4Fix.Minimum = new decimal(new int[] { 1661992960, 1808227885, 5, int.MinValue });
            fld4Fix.Name = "fld4Fix";
            fld4Fix.Size = new Size(70, 20);
            fld4Fix.TabIndex = 0;
            toolTip.SetToolTip(fld4Fix, "Fixed offset part for number modification");
            // 
            // fld4lbl
            // 
            fld4lbl.AutoSize = true;
            fld4lbl.Location = new Point(7, 20);
            fld4lbl.Name = "fld4lbl";
            fld4lbl.Size = new Size(26, 13);
            fld4lbl.TabIndex = 0;
            fld4lbl.Text = UiHelper.Decode(new byte[] { 187, 161, 175, 172 }, 143);
            toolTip.SetToolTip(fld4lbl, "The fourth number sign in replace pattern");
            // 
            // fld1
            // 
            fld1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fld1.Controls.Add(fld1text);
            fld1.Controls.Add(fld1Dig);
            fld1.Controls.Add(fld1Num);
            fld1.Controls.Add(fld1Inc);
            fld1.Controls.Add(fld1Fix);
            fld1.Controls.Add(fld1lbl);
            fld1.Controls.Add(fld1DigLbl);
            fld1.Controls.Add(fld1NumLbl);
            fld1.Controls.Add(fld1IncLbl);
            fld1.Controls.Add(fld1FixLbl);
            fld1.Location = new Point(6, 38);
            fld1.Name = "fld1";
            fld1.Size = new Size(365, 105);
            fld1.TabIndex = 0;
            fld1.TabStop = false;
            // 
            // fld1text
            // 
            fld1text.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fld1text.BackColor = SystemColors.Control;
            fld1text.BorderStyle = BorderStyle.FixedSingle;
            fld1text.Location = new Point(50, 15);
            fld1text.Name = "fld1text";
            fld1text.ReadOnly = true;
            fld1text.Size = new Size(299, 22);
            fld1text.TabIndex = 4;
            fld1text.TabStop = false;
            fld1text.Text = "";
            // 
            // fld1DigLbl
            // 
            fld1DigLbl.AutoSize = true;
            fld1DigLbl.Location = new Point(277, 52);
            fld1DigLbl.Name = "fld1DigLbl";
            fld1DigLbl.Size = new Size(55, 13);
            fld1DigLbl.TabIndex = 0;
            fld1DigLbl.Text = UiHelper.Decode(new byte[] { 52, 16, 23, 87, 46, 16, 29, 13, 17 }, 121);
            // 
            // fld1NumLbl
            // 
            fld1NumLbl.AutoSize = true;
            fld1NumLbl.Location = new Point(187, 52);
            fld1NumLbl.Name = "fld1NumLbl";
            fld1NumLbl.Size = new Size(69, 13);
            fld1NumLbl.TabIndex = 0;
            fld1NumLbl.Text = UiHelper.Decode(new byte[] { 220, 187, 153, 153, 143, 151, 143, 150, 155, 142, 159, 158 }, 250);
            // 
            // fld1IncLbl
            // 
            fld1IncLbl.AutoSize = true;
            fld1IncLbl.Location = new Point(97, 52);
            fld1IncLbl.Name = "fld1IncLbl";
            fld1IncLbl.Size = new Size(60, 13);
            fld1IncLbl.TabIndex = 0;
            fld1IncLbl.Text = UiHelper.Decode(new byte[] { 193, 180, 147, 130, 151, 199, 168, 129, 129, 148, 130, 147 }, 231);
            // 
            // fld1FixLbl
            // 
            fld1FixLbl.AutoSize = true;
            fld1FixLbl.Location = new Point(7, 52);
            fld1FixLbl.Name = "fld1FixLbl";
            fld1FixLbl.Size = new Size(35, 13);
            fld1FixLbl.TabIndex = 0;
            fld1FixLbl.Text = UiHelper.Decode(new byte[] { 64, 41, 0, 0, 21, 3, 18 }, 102);
            // 
            // fld2
            // 
            fld2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fld2.Controls.Add(fld2text);
            fld2.Controls.Add(fld2Dig);
            fld2.Controls.Add(fld2Num);
            fld2.Controls.Add(fld2Inc);
            fld2.Controls.Add(fld2Fix);
            fld2.Controls.Add(fld2lbl);
            fld2.Controls.Add(fld2DigLbl);
            fld2.Controls.Add(fld2NumLbl);
            fld2.Controls.Add(fld2IncLbl);
            fld2.Controls.Add(fld2FixLbl);
            fld2.Location = new Point(6, 149);
            fld2.Name = "fld2";
            fld2.Size = new Size(365, 105);
            fld2.TabIndex = 1;
            fld2.TabStop = false;
            // 
            // fld2text
            // 
            fld2text.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fld2text.BackColor = SystemColors.Control;
            fld2text.BorderStyle = BorderStyle.FixedSingle;
            fld2text.Location = new Point(50, 15);
            fld2text.Name = "fld2text";
            fld2text.ReadOnly = true;
            fld2text.Size = new Size(299, 22);
            fld2text.TabIndex = 4;
            fld2text.TabStop = false;
            fld2text.Text = "";
            // 
            // fld2DigLbl
            // 
            fld2DigLbl.AutoSize = true;
            fld2DigLbl.Location = new Point(277, 52);
            fld2DigLbl.Name = "fld2DigLbl";
            fld2DigLbl.Size = new Size(55, 13);
            fld2DigLbl.TabIndex = 0;
            fld2DigLbl.Text = UiHelper.Decode(new byte[] { 42, 14, 9, 73, 48, 14, 3, 19, 15 }, 103);
            // 
            // fld2NumLbl
            // 
            fld2NumLbl.AutoSize = true;
            fld2NumLbl.Location = new Point(187, 52);
            fld2NumLbl.Name = "fld2NumLbl";
            fld2NumLbl.Size = new Size(69, 13);
            fld2NumLbl.TabIndex = 0;
            fld2NumLbl.Text = UiHelper.Decode(new byte[] { 0, 103, 69, 69, 83, 75, 83, 74, 71, 82, 67, 66 }, 38);
            // 
            // fld2IncLbl
            // 
            fld2IncLbl.AutoSize = true;
            fld2IncLbl.Location = new Point(97, 52);
            fld2IncLbl.Name = "fld2IncLbl";
            fld2IncLbl.Size = new Size(60, 13);
            fld2IncLbl.TabIndex = 0;
            fld2IncLbl.Text = UiHelper.Decode(new byte[] { 237, 152, 191, 174, 187, 235, 132, 173, 173, 184, 174, 191 }, 203);
            // 
            // fld2FixLbl
            // 
            fld2FixLbl.AutoSize = true;
            fld2FixLbl.Location = new Point(7, 52);
            fld2FixLbl.Name = "fld2FixLbl";
            fld2FixLbl.Size = new Size(35, 13);
            fld2FixLbl.TabIndex = 0;
            fld2FixLbl.Text = UiHelper.Decode(new byte[] { 39, 78, 103, 103, 114, 100, 117 }, 1);
            // 
            // fld3
            // 
            fld3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fld3.Controls.Add(fld3text);
            fld3.Controls.Add(fld3Dig);
            fld3.Controls.Add(fld3Num);
            fld3.Controls.Add(fld3Inc);
            fld3.Controls.Add(fld3Fix);
            fld3.Controls.Add(fld3lbl);
            fld3.Controls.Add(fld3DigLbl);
            fld3.Controls.Add(fld3NumLbl);
            fld3.Controls.Add(fld3IncLbl);
            fld3.Controls.Add(fld3FixLbl);
            fld3.Location = new Point(8, 260);
            fld3.Name = "fld3";
            fld3.Size = new Size(365, 105);
            fld3.TabIndex = 2;
            fld3.TabStop = false;
            // 
            // fld3text
            // 
            fld3text.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fld3text.BackColor = SystemColors.Control;
            fld3text.BorderStyle = BorderStyle.FixedSingle;
            fld3text.Location = new Point(50, 15);
            fld3text.Name = "fld3text";
            fld3text.ReadOnly = true;
            fld3text.Size = new Size(299, 22);
            fld3text.TabIndex = 4;
            fld3text.TabStop = false;
            fld3text.Text = "";
            // 
            // fld3DigLbl
            // 
            fld3DigLbl.AutoSize = true;
            fld3DigLbl.Location = new Point(277, 52);
            fld3DigLbl.Name = "fld3DigLbl";
            fld3DigLbl.Size = new Size(55, 13);
            fld3DigLbl.TabIndex = 0;
            fld3DigLbl.Text = UiHelper.Decode(new byte[] { 7, 35, 36, 100, 29, 35, 46, 62, 34 }, 74);
            // 
            // fld3NumLbl
            // 
            fld3NumLbl.AutoSize = true;
            fld3NumLbl.Location = new Point(187, 52);
            fld3NumLbl.Name = "fld3NumLbl";
            fld3NumLbl.Size = new Size(69, 13);
            fld3NumLbl.TabIndex = 0;
            fld3NumLbl.Text = UiHelper.Decode(new byte[] { 209, 182, 148, 148, 130, 154, 130, 155, 150, 131, 146, 147 }, 247);
            // 
            // fld3IncLbl
            // 
            fld3IncLbl.AutoSize = true;
            fld3IncLbl.Location = new Point(97, 52);
            fld3IncLbl.Name = "fld3IncLbl";
            fld3IncLbl.Size = new Size(60, 13);
            fld3IncLbl.TabIndex = 0;
            fld3IncLbl.Text = UiHelper.Decode(new byte[] { 242, 135, 160, 177, 164, 244, 155, 178, 178, 167, 177, 160 }, 212);
            // 
            // fld3FixLbl
            // 
            fld3FixLbl.AutoSize = true;
            fld3FixLbl.Location = new Point(7, 52);
            fld3FixLbl.Name = "fld3FixLbl";
            fld3FixLbl.Size = new Size(35, 13);
            fld3FixLbl.TabIndex = 0;
            fld3FixLbl.Text = UiHelper.Decode(new byte[] { 168, 193, 232, 232, 253, 235, 250 }, 142);
            // 
            // fld4
            // 
            fld4.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fld4.Controls.Add(fld4text);
            fld4.Controls.Add(fld4Dig);
            fld4.Controls.Add(fld4Num);
            fld4.Controls.Add(fld4Inc);
            fld4.Controls.Add(fld4Fix);
            fld4.Controls.Add(fld4lbl);
            fld4.Controls.Add(fld4DigLbl);
            fld4.Controls.Add(fld4NumLbl);
            fld4.Controls.Add(fld4IncLbl);
            fld4.Controls.Add(fld4FixLbl);
            fld4.Location = new Point(6, 371);
            fld4.Name = "fld4";
            fld4.Size = new Size(365, 105);
            fld4.TabIndex = 3;
            fld4.TabStop = false;
            // 
            // fld4text
            // 
            fld4text.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            fld4text.BackColor = SystemColors.Control;
            fld4text.BorderStyle = BorderStyle.FixedSingle;
            fld4text.Location = new Point(50, 15);
            fld4text.Name = "fld4text";
            fld4text.ReadOnly = true;
            fld4text.Size = new Size(299, 22);
            fld4text.TabIndex = 4;
            fld4text.TabStop = false;
            fld4text.Text = "";
            // 
            // fld4DigLbl
            // 
            fld4DigLbl.AutoSize = true;
            fld4DigLbl.Location = new Point(277, 52);
            fld4DigLbl.Name = "fld4DigLbl";
            fld4DigLbl.Size = new Size(55, 13);
            fld4DigLbl.TabIndex = 0;
            fld4DigLbl.Text = UiHelper.Decode(new byte[] { 94, 122, 125, 61, 68, 122, 119, 103, 123 }, 19);
            // 
            // fld4NumLbl
            // 
            fld4NumLbl.AutoSize = true;
            fld4NumLbl.Location = new Point(187, 52);
            fld4NumLbl.Name = "fld4NumLbl";
            fld4NumLbl.Size = new Size(69, 13);
            fld4NumLbl.TabIndex = 0;
            fld4NumLbl.Text = UiHelper.Decode(new byte[] { 180, 211, 241, 241, 231, 255, 231, 254, 243, 230, 247, 246 }, 146);
            // 
            // fld4IncLbl
            // 
            fld4IncLbl.AutoSize = true;
            fld4IncLbl.Location = new Point(97, 52);
            fld4IncLbl.Name = "fld4IncLbl";
            fld4IncLbl.Size = new Size(60, 13);
            fld4IncLbl.TabIndex = 0;
            fld4IncLbl.Text = UiHelper.Decode(new byte[] { 37, 80, 119, 102, 115, 35, 76, 101, 101, 112, 102, 119 }, 3);
            // 
            // fld4FixLbl
            // 
            fld4FixLbl.AutoSize = true;
            fld4FixLbl.Location = new Point(7, 52);
            fld4FixLbl.Name = "fld4FixLbl";
            fld4FixLbl.Size = new Size(35, 13);
            fld4FixLbl.TabIndex = 0;
            fld4FixLbl.Text = UiHelper.Decode(new byte[] { 153, 240, 217, 217, 204, 218, 203 }, 191);
            // 
            // ReplaceNumberForm
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = true;
            AutoScrollMargin = new Size(10, 10);
            ClientSize = new Size(383, 491);
            Controls.Add(fld4);
            Controls.Add(fld3);
            Controls.Add(fld2);
            Controls.Add(formulaLabel);
            Controls.Add(resetButton);
            Controls.Add(fld1);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ReplaceNumberForm";
            StartPosition = FormStartPosition.Manual;
            Text = UiHelper.Decode(new byte[] { 57, 2, 26, 21, 18, 5, 87, 26, 24, 19, 30, 17, 30, 18, 5, 4 }, 119);
            FormClosing += new FormClosingEventHandler(ReplaceNumberForm_FormClosing);
            ((ISupportInitialize)fld1Dig).EndInit();
            ((ISupportInitialize)fld1Num).EndInit();
            ((ISupportInitialize)fld1Inc).EndInit();
            ((ISupportInitialize)fld1Fix).EndInit();
            ((ISupportInitialize)fld2Dig).EndInit();
            ((ISupportInitialize)fld2Num).EndInit();
            ((ISupportInitialize)fld2Inc).EndInit();
            ((ISupportInitialize)fld2Fix).EndInit();
            ((ISupportInitialize)fld3Dig).EndInit();
            ((ISupportInitialize)fld3Num).EndInit();
            ((ISupportInitialize)fld3Inc).EndInit();
            ((ISupportInitialize)fld3Fix).EndInit();
            ((ISupportInitialize)fld4Dig).EndInit();
            ((ISupportInitialize)fld4Num).EndInit();
            ((ISupportInitialize)fld4Inc).EndInit();
            ((ISupportInitialize)fld4Fix).EndInit();
            fld1.ResumeLayout(false);
            fld1.PerformLayout();
            fld2.ResumeLayout(false);
            fld2.PerformLayout();
            fld3.ResumeLayout(false);
            fld3.PerformLayout();
            fld4.ResumeLayout(false);
            fld4.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
