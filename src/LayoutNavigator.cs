using System;
using System.Globalization;
using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// The input window of scripts, a tool window of the main window with two pages: OutputPage
    /// asks for a number, SearchPage for a text. Shown from the menu it stays open; a script's
    /// question shows it as a dialog.
    /// </summary>
    public class LayoutNavigator : Form
    {
        private MainForm mainForm;
        private Label numberLabel;
        private TextBox numberBox;
        private Label textLabel;
        private TextBox textBox;
        private Button okButton;
        private Button cancelButton;

        public TabControl PanelTabs;
        public TabPage OutputPage;
        public TabPage SearchPage;

        public LayoutNavigator(MainForm form, AppSettings settings)
        {
            mainForm = form;

            Text = "Script input";
            Icon = UiHelper.GetAppIcon();
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(400, 140);
            MinimumSize = new System.Drawing.Size(300, 160);

            numberLabel = new Label { Left = 8, Top = 8, AutoSize = true };
            numberBox = new TextBox { Left = 8, Top = 30, Width = 370, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            OutputPage = new TabPage("Number");
            OutputPage.Controls.Add(numberLabel);
            OutputPage.Controls.Add(numberBox);

            textLabel = new Label { Left = 8, Top = 8, AutoSize = true };
            textBox = new TextBox { Left = 8, Top = 30, Width = 370, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            SearchPage = new TabPage("Text");
            SearchPage.Controls.Add(textLabel);
            SearchPage.Controls.Add(textBox);

            PanelTabs = new TabControl { Dock = DockStyle.Fill };
            PanelTabs.TabPages.Add(OutputPage);
            PanelTabs.TabPages.Add(SearchPage);

            okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 75 };
            cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 75 };
            okButton.Click += OnButtonClick;
            cancelButton.Click += OnButtonClick;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);

            Controls.Add(PanelTabs);
            Controls.Add(buttons);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Outside a question the buttons only close the window.
        /// </summary>
        private void OnButtonClick(object sender, EventArgs e)
        {
            if (!Modal)
            {
                Hide();
            }
        }

        /// <summary>
        /// Closing the window hides it, so it keeps its place for the next question.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing && !Modal)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Asks for a number under the question expression, value filled in, with context as the
        /// title. silent takes value without asking. A cancelled or unreadable answer gives the
        /// value truncated and sets cancelled for a cancel.
        /// </summary>
        internal int Evaluate(string expression, double value, string context, bool silent, out bool cancelled)
        {
            cancelled = false;
            if (silent)
            {
                return (int)value;
            }
            numberLabel.Text = expression;
            numberBox.Text = value.ToString(CultureInfo.CurrentCulture);
            if (!string.IsNullOrEmpty(context))
            {
                Text = context;
            }
            if (AskModal(numberBox) != DialogResult.OK)
            {
                cancelled = true;
                return (int)value;
            }
            double answer;
            if (!double.TryParse(numberBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out answer))
            {
                return (int)value;
            }
            return (int)answer;
        }

        /// <summary>
        /// Asks for a text under the question prompt, with text filled in. silent keeps text
        /// without asking. False when the question is cancelled.
        /// </summary>
        internal bool Prompt(string prompt, ref string text, bool silent, out bool cancelled)
        {
            cancelled = false;
            if (silent)
            {
                return true;
            }
            textLabel.Text = prompt;
            textBox.Text = text;
            if (AskModal(textBox) != DialogResult.OK)
            {
                cancelled = true;
                return false;
            }
            text = textBox.Text;
            return true;
        }

        private DialogResult AskModal(TextBox input)
        {
            // A window shown from the menu is hidden first, as only a hidden form can be shown as
            // a dialog.
            if (Visible)
            {
                Hide();
            }
            input.SelectAll();
            ActiveControl = input;
            return ShowDialog(mainForm);
        }
    }
}
