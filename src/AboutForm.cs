/*
 * Shows an about dialog filled from the executing assembly's attributes, and checks a server for a
 * newer version. The constructor must call InitializeComponent first, because every control field
 * is null until then. After that call it replaces the placeholder texts with assembly values and
 * decoded strings. CheckForUpdate is static, so it can run without an open dialog: it downloads a
 * version string and notes, compares them with IsNewerVersion and may offer a download page.
 * OnCheckUpdateClick calls it and stores a changed result in the owner's settings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

namespace XmlEditor
{
	internal class AboutForm : Form
	{
		/// <summary>
		/// Owner whose DocumentSettingsValue receives the result of a manual update check; it may
		/// be null, and OnCheckUpdateClick then skips the write.
		/// </summary>
		private MainForm mainForm;

		private IContainer components = null;
		private Label labelProductName;
		private Label labelVersion;
		private Label labelCopyright;
		private Button okButton;
		private RichTextBox linkTextBox;
		private Label labelDescription;
		private Label labelNotice;
		private Button checkUpdateButton;
		private Label labelFramework;

		public AboutForm(MainForm owner)
		{
			mainForm = owner;
			InitializeComponent();

			Icon = UiHelper.GetAppIcon();
			// Replaces the title set at the end of InitializeComponent with a decoded format
			// string applied to AppTitle.
			this.Text = string.Format(UiHelper.Decode(new byte[] { 112, 83, 94, 68, 69, 17, 74, 1, 76 }, 49), AppTitle);
			labelProductName.Text = ProductName;
			string s1 = string.Format(UiHelper.Decode(new byte[] { 118, 69, 82, 83, 73, 79, 78, 0, 91, 16, 93 }, 32), AppVersion);
			labelVersion.Text = s1;
			string s = "(";
			s += UiHelper.Decode(new byte[] { 177, 176, 162, 224, 235, 246, 162, 228, 237, 240, 162, 172, 204, 199, 214 }, 130);
			// FrameworkVersion is a constant, so this label always ends with the same number and a
			// closing parenthesis.
			s += FrameworkVersion + ")";
			labelFramework.Text = s;
			labelCopyright.Text = Copyright;
			labelDescription.Text = AppDescription;

			// Links the box recognises in this text raise LinkClicked, which OnLinkClicked passes
			// to Process.Start.
			linkTextBox.Text = UiHelper.Decode(new byte[] { 218, 178, 242, 254, 246, 243, 165, 191, 231, 246, 242, 239, 243, 250, 223, 250, 242, 254, 246, 243, 177, 252, 229 }, 159) + Environment.NewLine + UiHelper.Decode(new byte[] { 111, 72, 74, 66, 87, 70, 64, 66, 29, 7 }, 39) + TableConstants.ThirdDecodedText;
		}

		public string AppTitle
		{
			get
			{
				// Get all Title attributes on this assembly
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
				// If there is at least one Title attribute
				if (attributes.Length > 0)
				{
					// Select the first one
					AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
					// If it is not an empty string, return it
					if (!string.IsNullOrEmpty(titleAttribute.Title))
						return titleAttribute.Title;
				}
				// If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
				return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
			}
		}

		/// <summary>
		/// Static so that the static CheckForUpdate can compare a downloaded version against the
		/// running assembly's version.
		/// </summary>
		public static string AppVersion
		{
			get
			{
				// Get the version of the executing assembly
				string fullname = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				return fullname;
			}
		}

		public string AppDescription
		{
			get
			{
				// Get all Description attributes on this assembly
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
				// If there aren't any Description attributes, return an empty string
				if (attributes.Length == 0)
					return "";
				// If there is a Description attribute, return its value
				return ((AssemblyDescriptionAttribute)attributes[0]).Description;
			}
		}

		public new string ProductName
		{
			get
			{
				// Get all Product attributes on this assembly
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
				// If there aren't any Product attributes, return an empty string
				if (attributes.Length == 0)
					return "";
				// If there is a Product attribute, return its value
				return ((AssemblyProductAttribute)attributes[0]).Product;
			}
		}

		public string Copyright
		{
			get
			{
				// Get all Copyright attributes on this assembly
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
				// If there aren't any Copyright attributes, return an empty string
				if (attributes.Length == 0)
					return "";
				// If there is a Copyright attribute, return its value
				return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
			}
		}

		public new string CompanyName
		{
			get
			{
				// Get all Company attributes on this assembly
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
				// If there aren't any Company attributes, return an empty string
				if (attributes.Length == 0)
					return "";
				// If there is a Company attribute, return its value
				return ((AssemblyCompanyAttribute)attributes[0]).Company;
			}
		}

		/// <summary>
		/// Appended to the version query in CheckForUpdate and shown in labelFramework.
		/// </summary>
		public static string FrameworkVersion
		{
			get
			{
				return "4.5";
			}
		}

		private void OnLinkClicked(object sender, LinkClickedEventArgs e)
		{
			Process.Start(e.LinkText);
		}

		private void OnOkKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				Close();
		}


		/// <summary>
		/// Compares dot-separated numbers left to right and returns true only at the first position
		/// where the candidate is larger. It stops at a non-numeric part or where the current
		/// version is larger. Only as many parts as the shorter string has are compared. For
		/// example, current 1.2.3 against candidate 1.3 gives true at the second part, but current
		/// 1.2 against 1.2.1 gives false.
		/// </summary>
		static bool IsNewerVersion(string currentVersion, string candidateVersion)
		{
			string[] versions1 = candidateVersion.Split('.');
			// A blank current version becomes 0.0, so for example candidate 2.1 counts as newer.
			if (currentVersion.Trim().Length == 0)
				currentVersion = "0.0";
			string[] versions2 = currentVersion.Split('.');

			int result1, result2;
			bool hasNew = false;
			for (int i = 0; i < Math.Min(versions1.Length, versions2.Length); i++)
			{
				if (!int.TryParse(versions1[i], out result1) || !int.TryParse(versions2[i], out result2))
					break;

				if (result2 < result1)
				{
					hasNew = true;
					break;
				}
				else if (result2 > result1)
				{
					break;
				}
			}

			return hasNew;
		}

		/// <summary>
		/// Returns the downloaded version string whenever one arrived, newer or not, and returns
		/// currentVersion otherwise. showMessages controls only the error and up-to-date messages;
		/// the newer-version prompt appears either way.
		/// </summary>
		internal static string CheckForUpdate(string currentVersion, bool showMessages)
		{
			string content = "";
			string notes = "";

			try
			{
				using (WebClient client = new WebClient())
				{
					// The version query carries currentVersion and FrameworkVersion joined by an
					// underscore; the notes query carries only currentVersion.
					content = client.DownloadString(TableConstants.ThirdDecodedText + UiHelper.Decode(new byte[] { 249, 177, 179, 162, 160, 179, 164, 165, 191, 185, 184, 248, 166, 190, 166, 233, 162, 235, 229, 228, 240, 176, 235 }, 214) + currentVersion + "_" + FrameworkVersion);
					notes = client.DownloadString(TableConstants.ThirdDecodedText + UiHelper.Decode(new byte[] { 32, 104, 106, 123, 121, 106, 125, 124, 102, 96, 97, 33, 127, 103, 127, 48, 123, 50, 107, 96, 108, 41, 105, 50 }, 15) + currentVersion);
				}
			}
			catch (Exception ex)
			{
				// An exception after the version string arrived, such as a failed notes download,
				// is ignored and the check continues with empty notes.
				if (content.Length == 0 )
				{
					if (showMessages)
						UiHelper.ShowMessage(8, UiHelper.Decode( new byte[] { 153, 178, 191, 185, 177, 179, 180, 189, 250, 173, 191, 184, 250, 191, 168, 168, 181, 168 }, 218), ex.Message, MessageBoxButtons.OK);
					return currentVersion;				// return original version
				}
			}

			if ( content.Length > 0 )
			{
				// newer version available
				if (IsNewerVersion( currentVersion, content ) && IsNewerVersion(AppVersion, content))
				{
					string noteMsg = "";
					if (notes.Length > 0)
						noteMsg = notes + Environment.NewLine + Environment.NewLine;
					
					if (DialogResult.Yes == UiHelper.ShowMessage(2, UiHelper.Decode(new byte[] { 148, 191, 173, 250, 172, 191, 168, 169, 179, 181, 180, 250, 187, 172, 187, 179, 182, 187, 184, 182, 191 }, 218),
							 UiHelper.Decode(new byte[] { 52, 85, 27, 16, 2, 85, 3, 16, 7, 6, 28, 26, 27, 85 }, 117) + content + UiHelper.Decode(new byte[] { 109, 58, 44, 62, 109, 43, 34, 56, 35, 41, 99 }, 77) + Environment.NewLine + Environment.NewLine+ noteMsg + UiHelper.Decode(new byte[] { 128, 171, 228, 189, 171, 177, 228, 179, 165, 170, 176, 228, 176, 171, 228, 163, 171, 228, 176, 171, 228, 160, 171, 179, 170, 168, 171, 165, 160, 228, 180, 165, 163, 161, 251 }, 196),
							 MessageBoxButtons.YesNo))
					{
						// Only a Yes answer opens the page, built from
						// TableConstants.ThirdDecodedText plus a decoded suffix.
						Process.Start(TableConstants.ThirdDecodedText + UiHelper.Decode(new byte[] { 116, 63, 52, 44, 53, 55, 52, 58, 63, 117, 43, 51, 43 }, 91));
					}
				}
				else if (showMessages)
				{
					UiHelper.ShowMessage(2, UiHelper.Decode(new byte[] { 5, 36, 107, 37, 46, 60, 107, 61, 46, 57, 56, 34, 36, 37, 107, 42, 61, 42, 34, 39, 42, 41, 39, 46 }, 75), UiHelper.Decode(new byte[] { 100, 88, 89, 67, 16, 70, 85, 66, 67, 89, 95, 94, 16, 67, 85, 85, 93, 67, 16, 68, 95, 16, 82, 85, 16, 68, 88, 85, 16, 92, 81, 68, 85, 67, 68, 16, 95, 94, 85, 30 }, 48), MessageBoxButtons.OK);
				}

				// Also reached when the server's version is not newer, so callers must compare the
				// returned string themselves.
				return content;						// return newer version updates
			}
			else
				return currentVersion;					// return original version
		}

		private void OnCheckUpdateClick(object sender, EventArgs e)
		{
			string latestVersion = CheckForUpdate(AppVersion, true);
			// Any returned string that differs from AppVersion, newer or not, is stored with
			// today's day of year (1 to 366).
			if (mainForm != null && latestVersion != AppVersion)
			{
				mainForm.DocumentSettingsValue.LastReportDay = DateTime.Now.DayOfYear;
				mainForm.DocumentSettingsValue.LastVersionReported = latestVersion;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout between SuspendLayout and ResumeLayout, so the form lays out once. The
		/// constructor later overwrites the title and five label texts set here; labelNotice and
		/// the button texts keep their values from here.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelProductName = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.labelCopyright = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.linkTextBox = new System.Windows.Forms.RichTextBox();
			this.labelDescription = new System.Windows.Forms.Label();
			this.labelNotice = new System.Windows.Forms.Label();
			this.checkUpdateButton = new System.Windows.Forms.Button();
			this.labelFramework = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelProductName
			// 
			this.labelProductName.AutoSize = true;
			this.labelProductName.Location = new System.Drawing.Point(15, 12);
			this.labelProductName.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
			this.labelProductName.MaximumSize = new System.Drawing.Size(0, 17);
			this.labelProductName.Name = "labelProductName";
			this.labelProductName.Size = new System.Drawing.Size(75, 13);
			this.labelProductName.TabIndex = 1;
			this.labelProductName.Text = UiHelper.Decode(new byte[] { 10, 40, 53, 62, 47, 57, 46, 122, 20, 59, 55, 63 }, 90);
			this.labelProductName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelVersion
			// 
			this.labelVersion.AutoSize = true;
			this.labelVersion.Location = new System.Drawing.Point(15, 32);
			this.labelVersion.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
			this.labelVersion.MaximumSize = new System.Drawing.Size(0, 17);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(42, 13);
			this.labelVersion.TabIndex = 2;
			this.labelVersion.Text = UiHelper.Decode(new byte[] { 151, 164, 179, 178, 168, 174, 175 }, 193);
			this.labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelCopyright
			// 
			this.labelCopyright.AutoSize = true;
			this.labelCopyright.Location = new System.Drawing.Point(15, 72);
			this.labelCopyright.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
			this.labelCopyright.MaximumSize = new System.Drawing.Size(0, 17);
			this.labelCopyright.Name = "labelCopyright";
			this.labelCopyright.Size = new System.Drawing.Size(51, 13);
			this.labelCopyright.TabIndex = 3;
			this.labelCopyright.Text = UiHelper.Decode(new byte[] { 46, 2, 29, 20, 31, 4, 10, 5, 25 }, 109);
			this.labelCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.okButton.Location = new System.Drawing.Point(69, 247);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(70, 22);
			this.okButton.TabIndex = 0;
			this.okButton.Text = UiHelper.Decode(new byte[] { 130, 235, 239 }, 164);
			this.okButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnOkKeyDown);
			// 
			// linkTextBox
			// 
			this.linkTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.linkTextBox.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.linkTextBox.Location = new System.Drawing.Point(15, 131);
			this.linkTextBox.Name = "linkTextBox";
			this.linkTextBox.ReadOnly = true;
			this.linkTextBox.Size = new System.Drawing.Size(181, 40);
			this.linkTextBox.TabIndex = 4;
			this.linkTextBox.TabStop = false;
			this.linkTextBox.Text = "";
			this.linkTextBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.OnLinkClicked);
			// 
			// labelDescription
			// 
			this.labelDescription.AutoSize = true;
			this.labelDescription.Location = new System.Drawing.Point(15, 103);
			this.labelDescription.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
			this.labelDescription.MaximumSize = new System.Drawing.Size(0, 17);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Size = new System.Drawing.Size(60, 13);
			this.labelDescription.TabIndex = 5;
			this.labelDescription.Text = UiHelper.Decode(new byte[] { 182, 151, 129, 145, 128, 155, 130, 134, 155, 157, 156 }, 242);
			this.labelDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelNotice
			// 
			this.labelNotice.AutoSize = true;
			this.labelNotice.Location = new System.Drawing.Point(15, 174);
			this.labelNotice.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
			this.labelNotice.MaximumSize = new System.Drawing.Size(0, 17);
			this.labelNotice.Name = "labelNotice";
			this.labelNotice.Size = new System.Drawing.Size(150, 13);
			this.labelNotice.TabIndex = 6;
			this.labelNotice.Text = UiHelper.Decode(new byte[] { 170, 135, 135, 203, 153, 130, 140, 131, 159, 152, 203, 153, 142, 152, 142, 153, 157, 142, 143, 197 }, 235);
			this.labelNotice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// checkUpdateButton
			// 
			this.checkUpdateButton.Location = new System.Drawing.Point(18, 198);
			this.checkUpdateButton.Name = "checkUpdateButton";
			this.checkUpdateButton.Size = new System.Drawing.Size(178, 23);
			this.checkUpdateButton.TabIndex = 7;
			this.checkUpdateButton.Text = UiHelper.Decode(new byte[] { 15, 36, 41, 47, 39, 108, 42, 35, 62, 108, 45, 108, 34, 41, 59, 108, 58, 41, 62, 63, 37, 35, 34 }, 76);
			this.checkUpdateButton.UseVisualStyleBackColor = true;
			this.checkUpdateButton.Click += new System.EventHandler(this.OnCheckUpdateClick);
			// 
			// labelFramework
			// 
			this.labelFramework.AutoSize = true;
			this.labelFramework.Location = new System.Drawing.Point(55, 48);
			this.labelFramework.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
			this.labelFramework.MaximumSize = new System.Drawing.Size(0, 17);
			this.labelFramework.Name = "labelFramework";
			this.labelFramework.Size = new System.Drawing.Size(53, 13);
			this.labelFramework.TabIndex = 8;
			this.labelFramework.Text = UiHelper.Decode(new byte[] { 29, 56, 56, 53, 40, 53, 51, 50, 61, 48 }, 92);
			this.labelFramework.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// AboutForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(209, 281);
			this.Controls.Add(this.labelFramework);
			this.Controls.Add(this.checkUpdateButton);
			this.Controls.Add(this.labelNotice);
			this.Controls.Add(this.labelDescription);
			this.Controls.Add(this.linkTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.labelCopyright);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.labelProductName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.Padding = new System.Windows.Forms.Padding(9);
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = UiHelper.Decode(new byte[] { 98, 65, 76, 86, 87, 97, 76, 91 }, 35);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
