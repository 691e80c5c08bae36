using System;
using System.Drawing;
using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// The registration dialog. It shows whether this copy is registered and, with key entry, takes
    /// a licence name and key. Only a key that KeyValidator accepts registers the copy, for this
    /// session, at the level the key carries.
    /// </summary>
    public class RegistrationForm : Form
    {
        /// <summary>
        /// Wait of each check step in milliseconds, so keys cannot be tried quickly.
        /// </summary>
        private const int CheckDelay = 100;

        private MainForm mainForm;
        private Label stateLabel;
        private TextBox nameBox;
        private TextBox keyBox;
        private Button registerButton;
        private Button closeButton;

        public RegistrationForm(MainForm form, bool showKeyEntry)
        {
            mainForm = form;

            Text = "Registration";
            Icon = UiHelper.GetAppIcon();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // Height 170 leaves room for the name and key rows, and 80 holds only the state label
            // and the Close button. Close sits 35 pixels above the bottom edge in either size (135
            // or 45), so ClientSize must be set before closeButton is built.
            ClientSize = new Size(420, showKeyEntry ? 170 : 80);

            stateLabel = new Label { Left = 12, Top = 12, Width = 396, Height = 30 };
            Controls.Add(stateLabel);

            closeButton = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Width = 75, Top = ClientSize.Height - 35, Left = 333 };
            Controls.Add(closeButton);
            CancelButton = closeButton;

            if (showKeyEntry)
            {
                Controls.Add(new Label { Text = "Name:", Left = 12, Top = 52, Width = 60 });
                nameBox = new TextBox { Left = 80, Top = 49, Width = 328 };
                Controls.Add(nameBox);
                Controls.Add(new Label { Text = "Key:", Left = 12, Top = 86, Width = 60 });
                keyBox = new TextBox { Left = 80, Top = 83, Width = 328 };
                Controls.Add(keyBox);
                // Register takes Close's Top, so it must be created after closeButton.
                registerButton = new Button { Text = "Register", Width = 75, Top = closeButton.Top, Left = 252 };
                registerButton.Click += OnRegisterClick;
                Controls.Add(registerButton);
                AcceptButton = registerButton;
            }
            // Without key entry, nameBox, keyBox and registerButton stay null, and OnRegisterClick
            // is never wired.
            ShowState();
        }

        private void ShowState()
        {
            // Any level above zero counts as registered. Zero or less shows the unregistered text.
            if (mainForm.FontSizeLevel > 0)
            {
                stateLabel.Text = "This copy is registered (level " + mainForm.FontSizeLevel.ToString() + ").";
            }
            else
            {
                stateLabel.Text = "This copy is not registered.";
            }
        }

        private void OnRegisterClick(object sender, EventArgs e)
        {
            byte first = 0;
            byte second = 0;
            byte third = 0;
            Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
            // Name and key are trimmed, so surrounding spaces do not change the result. A return
            // of 0 rejects the key, and any other value becomes the stored level.
            int level = KeyValidator.VerifyKeyChecksum(nameBox.Text.Trim(), keyBox.Text.Trim(), ref first, ref second, ref third, CheckDelay);
            UiHelper.SetCursor(previousCursor);
            if (level == 0)
            {
                UiHelper.ShowMessage(8, Text, "The key is not valid for this name.", MessageBoxButtons.OK);
                // On failure the dialog stays open with focus on the key, so another key can be
                // tried.
                keyBox.Focus();
                return;
            }
            // The level is stored before ShowState so the label shows it. DialogResult OK then
            // closes the modal dialog.
            mainForm.FontSizeLevel = level;
            ShowState();
            DialogResult = DialogResult.OK;
        }
    }
}
