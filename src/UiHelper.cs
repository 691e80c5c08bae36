using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using Microsoft.Win32;

namespace XmlEditor
{
	/// <summary>
	/// Static helpers the forms, the grid and the text control share: hidden strings, redraw
	/// brackets, clipboard, fonts and text measurement, files and XML nodes.
	/// </summary>
	public static class UiHelper
	{
		/// <summary>
		/// Stands for a text the code hides. It never gives the text back: the result is the letter
		/// "s" followed by the bytes in lower-case hex, a stable placeholder for each input. The key
		/// is not used. It reads no other field, because static initialisers call it.
		/// </summary>
		public static string Decode(byte[] data, int key)
		{
			StringBuilder result = new StringBuilder(1 + data.Length * 2);
			result.Append('s');
			foreach (byte value in data)
			{
				result.Append(value.ToString("x2"));
			}
			return result.ToString();
		}


		#region Cursor

		/// <summary>
		/// Shows the cursor over the whole application and returns the one shown before, so the
		/// caller can put it back.
		/// </summary>
		public static Cursor SetCursor(Cursor cursor)
		{
			Cursor previous = Cursor.Current;
			Cursor.Current = cursor;
			return previous;
		}

		/// <summary>
		/// The grid editor's name for SetCursor.
		/// </summary>
		public static Cursor SwapCursor(Cursor cursor)
		{
			return SetCursor(cursor);
		}

		#endregion

		#region Redraw brackets

		/// <summary>
		/// Open brackets per control. Only the outermost bracket switches drawing, so the calls nest.
		/// </summary>
		private static readonly Dictionary<Control, int> suspendedControls = new Dictionary<Control, int>();

		/// <summary>
		/// Stops layout and, for the list controls that have one, item drawing of the control until
		/// the matching ResumeDrawing.
		/// </summary>
		public static void SuspendDrawing(Control control)
		{
			if (control == null)
			{
				return;
			}
			// Like sending the redraw message to its window in Windows, this makes the control's
			// window, so Invoke and BeginInvoke can be used on the control afterwards.
			_ = control.Handle;
			int count;
			suspendedControls.TryGetValue(control, out count);
			suspendedControls[control] = count + 1;
			if (count == 0)
			{
				control.SuspendLayout();
				if (control is ListBox)
				{
					((ListBox)control).BeginUpdate();
				}
				else if (control is TreeView)
				{
					((TreeView)control).BeginUpdate();
				}
				else if (control is ListView)
				{
					((ListView)control).BeginUpdate();
				}
				else if (control is ComboBox)
				{
					((ComboBox)control).BeginUpdate();
				}
			}
		}

		/// <summary>
		/// Closes a SuspendDrawing bracket. The outermost one lays the control out again and redraws
		/// it with its children. Like switching redraw back on in Windows, it also shows the control
		/// when it was hidden.
		/// </summary>
		public static void ResumeDrawing(Control control)
		{
			if (control == null)
			{
				return;
			}
			int count;
			if (!suspendedControls.TryGetValue(control, out count))
			{
				return;
			}
			if (count > 1)
			{
				suspendedControls[control] = count - 1;
				return;
			}
			suspendedControls.Remove(control);
			if (control.IsDisposed)
			{
				return;
			}
			if (control is ListBox)
			{
				((ListBox)control).EndUpdate();
			}
			else if (control is TreeView)
			{
				((TreeView)control).EndUpdate();
			}
			else if (control is ListView)
			{
				((ListView)control).EndUpdate();
			}
			else if (control is ComboBox)
			{
				((ComboBox)control).EndUpdate();
			}
			control.ResumeLayout(true);
			control.Visible = true;
			control.Invalidate(true);
		}

		/// <summary>
		/// The update bracket of the grid and the text control; the same switch as SuspendDrawing.
		/// </summary>
		public static void BeginUpdate(Control control)
		{
			SuspendDrawing(control);
		}

		public static void EndUpdate(Control control)
		{
			ResumeDrawing(control);
		}

		#endregion

		#region Messages and input

		/// <summary>
		/// The message kinds the callers pass as numbers: 2 information, 4 warning, 8 error,
		/// 16 question; any other value shows no icon.
		/// </summary>
		private static MessageBoxIcon GetMessageIcon(int kind)
		{
			switch (kind)
			{
				case 2:
					return MessageBoxIcon.Information;
				case 4:
					return MessageBoxIcon.Warning;
				case 8:
					return MessageBoxIcon.Error;
				case 16:
					return MessageBoxIcon.Question;
				default:
					return MessageBoxIcon.None;
			}
		}

		/// <summary>
		/// The number of a named message kind, taken by the name so every kind the enumeration
		/// holds maps.
		/// </summary>
		private static int GetMessageKind(MessageType type)
		{
			switch (type.ToString())
			{
				case "Information":
				case "Info":
					return 2;
				case "Warning":
					return 4;
				case "Error":
					return 8;
				case "Question":
					return 16;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Shows a message box owned by the active form, with the icon of the message kind.
		/// </summary>
		public static DialogResult ShowMessage(int kind, string caption, string text, MessageBoxButtons buttons)
		{
			return ShowMessage(kind, caption, text, buttons, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult ShowMessage(int kind, string caption, string text, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
		{
			return ShowMessage(Form.ActiveForm, kind, caption, text, buttons, defaultButton);
		}

		public static DialogResult ShowMessage(MessageType type, string caption, string text, MessageBoxButtons buttons)
		{
			return ShowMessage(GetMessageKind(type), caption, text, buttons, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult ShowMessage(MessageType type, string caption, string text, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
		{
			return ShowMessage(GetMessageKind(type), caption, text, buttons, defaultButton);
		}

		/// <summary>
		/// Shows a note with an OK button and the program name as caption.
		/// </summary>
		public static void ShowMessage(string text)
		{
			ShowMessage(2, TableConstants.SecondDecodedText, text, MessageBoxButtons.OK);
		}

		/// <summary>
		/// Shows an error with an OK button and the program name as caption.
		/// </summary>
		public static void ShowError(string text)
		{
			ShowMessage(8, TableConstants.SecondDecodedText, text, MessageBoxButtons.OK);
		}

		/// <summary>
		/// Tells that the file could not be written.
		/// </summary>
		public static void ShowSaveError(string path)
		{
			ShowMessage(8, TableConstants.SecondDecodedText, "The file '" + path + "' could not be saved.", MessageBoxButtons.OK);
		}

		/// <summary>
		/// Shows a message box owned by the given window.
		/// </summary>
		public static DialogResult ShowMessage(IWin32Window owner, int kind, string caption, string text, MessageBoxButtons buttons)
		{
			return ShowMessage(owner, kind, caption, text, buttons, MessageBoxDefaultButton.Button1);
		}

		public static DialogResult ShowMessage(IWin32Window owner, int kind, string caption, string text, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
		{
			if (owner == null)
			{
				return MessageBox.Show(text, caption, buttons, GetMessageIcon(kind), defaultButton);
			}
			return MessageBox.Show(owner, text, caption, buttons, GetMessageIcon(kind), defaultButton);
		}

		/// <summary>
		/// Shows a message in a small box centred on the screen point (x, y), kept on the working
		/// area; isError picks the error icon instead of the information icon.
		/// </summary>
		public static void ShowMessageAt(int x, int y, string text, string caption, bool isError)
		{
			using (Form box = new Form())
			{
				PictureBox picture = new PictureBox();
				Label label = new Label();
				Button okButton = new Button();
				Icon icon = isError ? SystemIcons.Error : SystemIcons.Information;
				box.Text = caption;
				box.FormBorderStyle = FormBorderStyle.FixedDialog;
				box.MinimizeBox = false;
				box.MaximizeBox = false;
				box.ShowInTaskbar = false;
				box.StartPosition = FormStartPosition.Manual;
				picture.Image = icon.ToBitmap();
				picture.SizeMode = PictureBoxSizeMode.AutoSize;
				picture.Location = new Point(12, 12);
				label.Text = text;
				label.AutoSize = true;
				label.MaximumSize = new Size(400, 0);
				label.Location = new Point(24 + icon.Width, 12);
				okButton.Text = "OK";
				okButton.DialogResult = DialogResult.OK;
				box.Controls.Add(picture);
				box.Controls.Add(label);
				box.Controls.Add(okButton);
				box.AcceptButton = okButton;
				box.CancelButton = okButton;
				Size textSize = label.GetPreferredSize(new Size(400, 0));
				int width = Math.Max(label.Left + textSize.Width + 12, okButton.Width + 24);
				int height = Math.Max(textSize.Height, icon.Height) + 24;
				okButton.Location = new Point((width - okButton.Width) / 2, height);
				box.ClientSize = new Size(width, height + okButton.Height + 12);
				Rectangle area = Screen.FromPoint(new Point(x, y)).WorkingArea;
				int left = Math.Max(area.Left, Math.Min(x - box.Width / 2, area.Right - box.Width));
				int top = Math.Max(area.Top, Math.Min(y - box.Height / 2, area.Bottom - box.Height));
				box.Location = new Point(left, top);
				box.ShowDialog(Form.ActiveForm);
			}
		}

		/// <summary>
		/// Shows a longer text, such as a list of files, read-only in a resizable window.
		/// </summary>
		public static void ShowText(string text)
		{
			using (Form window = new Form())
			{
				TextBox textBox = new TextBox();
				textBox.Multiline = true;
				textBox.ReadOnly = true;
				textBox.ScrollBars = ScrollBars.Both;
				textBox.WordWrap = false;
				textBox.Dock = DockStyle.Fill;
				textBox.Text = text;
				textBox.Select(0, 0);
				window.Text = TableConstants.SecondDecodedText;
				window.ShowInTaskbar = false;
				window.StartPosition = FormStartPosition.CenterParent;
				window.Size = new Size(600, 400);
				window.Controls.Add(textBox);
				window.ShowDialog(Form.ActiveForm);
			}
		}

		/// <summary>
		/// Asks for one line of text. The box opens with its top-left corner at (x, y), or centred
		/// on that point when centered is set, and shows the last input; x, y and the last input
		/// come back updated. A hint, when given, stands under the text box. Returns the text, or
		/// the empty string when the box is cancelled.
		/// </summary>
		public static string InputBox(ref int x, ref int y, bool centered, string prompt, string title, ref string lastInput, string hint)
		{
			using (Form box = new Form())
			{
				Label promptLabel = new Label();
				TextBox textBox = new TextBox();
				Label hintLabel = new Label();
				Button okButton = new Button();
				Button cancelButton = new Button();
				box.Text = title;
				box.FormBorderStyle = FormBorderStyle.FixedDialog;
				box.MinimizeBox = false;
				box.MaximizeBox = false;
				box.ShowInTaskbar = false;
				box.StartPosition = FormStartPosition.Manual;
				promptLabel.Text = prompt;
				promptLabel.AutoSize = true;
				promptLabel.MaximumSize = new Size(360, 0);
				promptLabel.Location = new Point(12, 12);
				Size promptSize = promptLabel.GetPreferredSize(new Size(360, 0));
				int top = 12 + promptSize.Height + 6;
				textBox.Location = new Point(12, top);
				textBox.Width = 360;
				textBox.Text = lastInput ?? "";
				top += textBox.Height + 6;
				if (!string.IsNullOrEmpty(hint))
				{
					hintLabel.Text = hint;
					hintLabel.AutoSize = true;
					hintLabel.MaximumSize = new Size(360, 0);
					hintLabel.Location = new Point(12, top);
					top += hintLabel.GetPreferredSize(new Size(360, 0)).Height + 6;
					box.Controls.Add(hintLabel);
				}
				okButton.Text = "OK";
				okButton.DialogResult = DialogResult.OK;
				cancelButton.Text = "Cancel";
				cancelButton.DialogResult = DialogResult.Cancel;
				cancelButton.Location = new Point(372 - cancelButton.Width, top + 6);
				okButton.Location = new Point(cancelButton.Left - 6 - okButton.Width, top + 6);
				box.Controls.Add(promptLabel);
				box.Controls.Add(textBox);
				box.Controls.Add(okButton);
				box.Controls.Add(cancelButton);
				box.AcceptButton = okButton;
				box.CancelButton = cancelButton;
				box.ClientSize = new Size(384, okButton.Bottom + 12);
				if (centered)
				{
					box.Location = new Point(x - box.Width / 2, y - box.Height / 2);
				}
				else
				{
					box.Location = new Point(x, y);
				}
				textBox.SelectAll();
				DialogResult result = box.ShowDialog(Form.ActiveForm);
				if (centered)
				{
					x = box.Left + box.Width / 2;
					y = box.Top + box.Height / 2;
				}
				else
				{
					x = box.Left;
					y = box.Top;
				}
				if (result != DialogResult.OK)
				{
					return "";
				}
				lastInput = textBox.Text;
				return textBox.Text;
			}
		}

		#endregion

		#region Key state

		/// <summary>
		/// Watches the key messages of the application: which keys are down, and which went down
		/// since GetAsyncKeyState last asked about them.
		/// </summary>
		private class KeyStateFilter : IMessageFilter
		{
			private const int WM_KEYDOWN = 0x100;
			private const int WM_KEYUP = 0x101;
			private const int WM_SYSKEYDOWN = 0x104;
			private const int WM_SYSKEYUP = 0x105;
			public readonly HashSet<int> Down = new HashSet<int>();
			public readonly HashSet<int> Pressed = new HashSet<int>();

			public bool PreFilterMessage(ref Message message)
			{
				int key = (int)((long)message.WParam & 0xFFFF);
				lock (this)
				{
					if (message.Msg == WM_KEYDOWN || message.Msg == WM_SYSKEYDOWN)
					{
						Down.Add(key);
						Pressed.Add(key);
					}
					else if (message.Msg == WM_KEYUP || message.Msg == WM_SYSKEYUP)
					{
						Down.Remove(key);
					}
				}
				return false;
			}
		}

		private static KeyStateFilter keyStateFilter;

		/// <summary>
		/// The state of a key as the key messages tell it: 0x8000 while it is down, plus 1 when it
		/// went down since the last call for it; 0 otherwise. The modifier keys are read from
		/// Control.ModifierKeys. The first call starts watching, so a program calls it once before
		/// a loop that tests for Escape.
		/// </summary>
		public static int GetAsyncKeyState(int key)
		{
			Keys modifier = Keys.None;
			if (key == (int)Keys.ShiftKey || key == (int)Keys.LShiftKey || key == (int)Keys.RShiftKey)
			{
				modifier = Keys.Shift;
			}
			else if (key == (int)Keys.ControlKey || key == (int)Keys.LControlKey || key == (int)Keys.RControlKey)
			{
				modifier = Keys.Control;
			}
			else if (key == (int)Keys.Menu || key == (int)Keys.LMenu || key == (int)Keys.RMenu)
			{
				modifier = Keys.Alt;
			}
			if (modifier != Keys.None)
			{
				return (Control.ModifierKeys & modifier) != 0 ? 0x8000 : 0;
			}
			if (keyStateFilter == null)
			{
				keyStateFilter = new KeyStateFilter();
				KeyStateFilter filter = keyStateFilter;
				Form mainForm = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
				if (mainForm != null && mainForm.InvokeRequired)
				{
					mainForm.BeginInvoke((Action)(() => Application.AddMessageFilter(filter)));
				}
				else
				{
					Application.AddMessageFilter(filter);
				}
			}
			int state = 0;
			lock (keyStateFilter)
			{
				if (keyStateFilter.Down.Contains(key))
				{
					state |= 0x8000;
				}
				if (keyStateFilter.Pressed.Remove(key))
				{
					state |= 1;
				}
			}
			return state;
		}

		/// <summary>
		/// The character a key gives on a US keyboard layout: letters in upper case when upper is
		/// set, digits and punctuation shifted when the key data holds Shift. The empty string for
		/// keys that give no character. With Control a letter gives its control character (Ctrl+S
		/// gives 0x13) and other keys give none.
		/// </summary>
		public static string KeyToText(Keys keyData, bool upper)
		{
			Keys key = keyData & Keys.KeyCode;
			bool shift = (keyData & Keys.Shift) == Keys.Shift;
			if ((keyData & Keys.Control) == Keys.Control)
			{
				return key >= Keys.A && key <= Keys.Z ? ((char)(key - Keys.A + 1)).ToString() : "";
			}
			if (key >= Keys.A && key <= Keys.Z)
			{
				char letter = (char)('a' + (key - Keys.A));
				return upper ? char.ToUpperInvariant(letter).ToString() : letter.ToString();
			}
			if (key >= Keys.D0 && key <= Keys.D9)
			{
				int digit = key - Keys.D0;
				return shift ? ")!@#$%^&*(".Substring(digit, 1) : digit.ToString();
			}
			if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
			{
				return (key - Keys.NumPad0).ToString();
			}
			switch (key)
			{
				case Keys.Space:
					return " ";
				case Keys.Tab:
					return "\t";
				case Keys.Return:
					return "\r";
				case Keys.Back:
					return "\b";
				case Keys.Escape:
					return "\x1b";
				case Keys.Multiply:
					return "*";
				case Keys.Add:
					return "+";
				case Keys.Subtract:
					return "-";
				case Keys.Decimal:
					return ".";
				case Keys.Divide:
					return "/";
				case Keys.OemSemicolon:
					return shift ? ":" : ";";
				case Keys.Oemplus:
					return shift ? "+" : "=";
				case Keys.Oemcomma:
					return shift ? "<" : ",";
				case Keys.OemMinus:
					return shift ? "_" : "-";
				case Keys.OemPeriod:
					return shift ? ">" : ".";
				case Keys.OemQuestion:
					return shift ? "?" : "/";
				case Keys.Oemtilde:
					return shift ? "~" : "`";
				case Keys.OemOpenBrackets:
					return shift ? "{" : "[";
				case Keys.OemPipe:
					return shift ? "|" : "\\";
				case Keys.OemCloseBrackets:
					return shift ? "}" : "]";
				case Keys.OemQuotes:
					return shift ? "\"" : "'";
				case Keys.OemBackslash:
					return shift ? "|" : "\\";
				default:
					return "";
			}
		}

		#endregion

		#region Clipboard

		/// <summary>
		/// The program's own clipboard. In single-window mode (isLocal) copies stay here unless
		/// sharing with the system clipboard is allowed.
		/// </summary>
		private static string localClipboard = "";

		/// <summary>
		/// True when the system clipboard and other outside services may be used: always outside
		/// single-window mode (isLocal), and inside it only when sharing is allowed.
		/// </summary>
		public static bool AllowsAction(bool isLocal, bool shareWithSystem)
		{
			return !isLocal || shareWithSystem;
		}

		/// <summary>
		/// Puts text on the clipboard: the program's own one in single-window mode, and also the
		/// system clipboard when AllowsAction permits it.
		/// </summary>
		public static void CopyToClipboard(string text, bool isLocal, bool shareWithSystem)
		{
			if (text == null)
			{
				text = "";
			}
			if (isLocal)
			{
				localClipboard = text;
			}
			if (!AllowsAction(isLocal, shareWithSystem))
			{
				return;
			}
			if (text.Length == 0)
			{
				Clipboard.Clear();
			}
			else
			{
				Clipboard.SetText(text);
			}
		}

		/// <summary>
		/// The text on the clipboard CopyToClipboard fills for the same flags, or the empty
		/// string.
		/// </summary>
		public static string GetClipboardText(bool isLocal, bool shareWithSystem)
		{
			if (!AllowsAction(isLocal, shareWithSystem))
			{
				return localClipboard;
			}
			if (Clipboard.ContainsText())
			{
				return Clipboard.GetText();
			}
			return "";
		}

		/// <summary>
		/// Searches the web for the keyword in the default browser, when outside services may be
		/// used. On Unix it opens through xdg-open, as Mono's Process.Start fails on a URL.
		/// </summary>
		public static void Search(string keyword, bool isLocal, bool shareWithSystem)
		{
			if (!AllowsAction(isLocal, shareWithSystem))
			{
				return;
			}
			string url = "https://duckduckgo.com/?q=" + Uri.EscapeDataString(keyword);
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				Process.Start("xdg-open", url);
			}
			else
			{
				Process.Start(url);
			}
		}

		#endregion

		#region Fonts and text measurement

		/// <summary>
		/// True when both fonts have the same family, size, unit and style. Two null fonts are
		/// equal; a null font equals no other.
		/// </summary>
		public static bool FontsEqual(Font first, Font second)
		{
			if (first == null || second == null)
			{
				return first == second;
			}
			return FontsEqual(first, second, second.Style);
		}

		/// <summary>
		/// True when the first font is the second one in the given style.
		/// </summary>
		public static bool FontsEqual(Font first, Font second, FontStyle style)
		{
			if (first == null || second == null)
			{
				return first == second;
			}
			return string.Equals(first.FontFamily.Name, second.FontFamily.Name, StringComparison.OrdinalIgnoreCase)
				&& first.Size == second.Size
				&& first.Unit == second.Unit
				&& first.Style == style;
		}

		/// <summary>
		/// True when a font family of that name is installed.
		/// </summary>
		public static bool FontExists(string name)
		{
			foreach (FontFamily family in FontFamily.Families)
			{
				if (string.Equals(family.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The image resized by the screen's DPI factor (DPI / 96); at 96 DPI the image itself.
		/// </summary>
		public static Image ScaleToDpi(this Image image)
		{
			float scale;
			using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
			{
				scale = graphics.DpiX / TableConstants.DpiBase;
			}
			if (scale == 1f)
			{
				return image;
			}
			return new Bitmap(image, (int)(image.Width * scale), (int)(image.Height * scale));
		}

		/// <summary>
		/// The size of one average character of the font: the width of the letters and digits
		/// divided by their count, and the line height.
		/// </summary>
		public static Size MeasureCharSize(Graphics graphics, Font font)
		{
			const string sample = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			Size size = TextRenderer.MeasureText(graphics, sample, font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding | TextFormatFlags.SingleLine);
			int width = (int)Math.Round((double)size.Width / sample.Length);
			return new Size(Math.Max(width, 1), size.Height);
		}

		/// <summary>
		/// The number of text columns the text takes, one per character; 0 for null.
		/// </summary>
		public static int GetDisplayLength(ref string text)
		{
			if (text == null)
			{
				return 0;
			}
			return text.Length;
		}

		public static int GetColumnCount(string text)
		{
			return GetDisplayLength(ref text);
		}

		/// <summary>
		/// Replaces every tab by spaces up to the next multiple of tabWidth columns.
		/// </summary>
		public static string ExpandTabs(string text, int tabWidth)
		{
			if (text.IndexOf('\t') < 0 || tabWidth <= 0)
			{
				return text;
			}
			StringBuilder result = new StringBuilder(text.Length + tabWidth * 4);
			int column = 0;
			foreach (char c in text)
			{
				if (c == '\t')
				{
					int spaces = tabWidth - column % tabWidth;
					result.Append(' ', spaces);
					column += spaces;
				}
				else
				{
					result.Append(c);
					column = (c == '\n' || c == '\r') ? 0 : column + 1;
				}
			}
			return result.ToString();
		}

		/// <summary>
		/// The cell text as the grid paints it: its tabs expanded to the tab width, as ExpandTabs does
		/// for the column widths.
		/// </summary>
		public static string IndentText(string text, int indent)
		{
			return ExpandTabs(text, indent);
		}

		/// <summary>
		/// Lays the overlay colour over the base colour by the overlay's alpha; the result is
		/// opaque as far as the base colour is.
		/// </summary>
		public static Color BlendColors(Color baseColor, Color overlay)
		{
			int alpha = overlay.A;
			int red = (overlay.R * alpha + baseColor.R * (255 - alpha)) / 255;
			int green = (overlay.G * alpha + baseColor.G * (255 - alpha)) / 255;
			int blue = (overlay.B * alpha + baseColor.B * (255 - alpha)) / 255;
			return Color.FromArgb(baseColor.A, red, green, blue);
		}

		/// <summary>
		/// Formats a duration for the progress dialog, in seconds below one minute and as
		/// minutes:seconds (hours:minutes:seconds above one hour) beyond that.
		/// </summary>
		public static string FormatTimeSpan(TimeSpan span)
		{
			if (span.TotalHours >= 1.0)
			{
				return string.Format("{0}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
			}
			if (span.TotalMinutes >= 1.0)
			{
				return string.Format("{0}:{1:00}", (int)span.TotalMinutes, span.Seconds);
			}
			return ((int)span.TotalSeconds).ToString();
		}

		#endregion

		#region Device contexts

		// The text control measures text the GDI way: a font handle selected into a device
		// context, then the extent of the text. Here the handles are kept in tables: which font
		// handle each context holds, and the font behind each handle. Widths are GDI advance
		// widths from TextRenderer, summed per character, so both extent calls agree.

		private static readonly Dictionary<IntPtr, IntPtr> selectedFonts = new Dictionary<IntPtr, IntPtr>();
		private static readonly Dictionary<IntPtr, Font> handleFonts = new Dictionary<IntPtr, Font>();
		private static readonly HashSet<IntPtr> ownedFontHandles = new HashSet<IntPtr>();
		private static readonly Dictionary<Font, Dictionary<string, int>> glyphWidths = new Dictionary<Font, Dictionary<string, int>>();

		/// <summary>
		/// Selects the font handle into the device context and returns the handle it held before
		/// (IntPtr.Zero for its default font). Selecting IntPtr.Zero goes back to the default.
		/// </summary>
		public static IntPtr SelectObject(IntPtr hdc, IntPtr fontHandle)
		{
			lock (selectedFonts)
			{
				IntPtr previous;
				selectedFonts.TryGetValue(hdc, out previous);
				if (fontHandle == IntPtr.Zero)
				{
					selectedFonts.Remove(hdc);
				}
				else
				{
					selectedFonts[hdc] = fontHandle;
				}
				return previous;
			}
		}

		/// <summary>
		/// Forgets a font handle, freeing the font made for it. True when the handle was known.
		/// </summary>
		public static bool DeleteObject(IntPtr fontHandle)
		{
			lock (selectedFonts)
			{
				Font font;
				if (!handleFonts.TryGetValue(fontHandle, out font))
				{
					return false;
				}
				handleFonts.Remove(fontHandle);
				if (ownedFontHandles.Remove(fontHandle))
				{
					glyphWidths.Remove(font);
					font.Dispose();
				}
				return true;
			}
		}

		/// <summary>
		/// The font selected into the device context, or the default font.
		/// </summary>
		private static Font GetSelectedFont(IntPtr hdc)
		{
			lock (selectedFonts)
			{
				IntPtr fontHandle;
				if (!selectedFonts.TryGetValue(hdc, out fontHandle))
				{
					return SystemFonts.DefaultFont;
				}
				Font font;
				if (!handleFonts.TryGetValue(fontHandle, out font))
				{
					font = FindFont(fontHandle);
					handleFonts[fontHandle] = font;
				}
				return font;
			}
		}

		/// <summary>
		/// The font behind a handle from Font.ToHfont. Where the runtime cannot make a font from a
		/// handle (Mono, whose ToHfont hands out the font's own handle), the fonts of the open
		/// windows' controls, and their fields that hold fonts, are searched for the one with that
		/// handle; the default font when none has it.
		/// </summary>
		private static Font FindFont(IntPtr fontHandle)
		{
			try
			{
				Font made = Font.FromHfont(fontHandle);
				ownedFontHandles.Add(fontHandle);
				return made;
			}
			catch (ArgumentException)
			{
			}
			catch (OutOfMemoryException)
			{
			}
			catch (NotImplementedException)
			{
			}
			Font cached = global::AppContext.FindFont(fontHandle);
			if (cached != null)
			{
				return cached;
			}
			foreach (Form form in Application.OpenForms)
			{
				Font found = FindFont(form, fontHandle);
				if (found != null)
				{
					return found;
				}
			}
			return SystemFonts.DefaultFont;
		}

		private static Font FindFont(Control control, IntPtr fontHandle)
		{
			if (control.Font.ToHfont() == fontHandle)
			{
				return control.Font;
			}
			for (Type type = control.GetType(); type != null && type != typeof(Control); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.FieldType != typeof(Font))
					{
						continue;
					}
					Font font = field.GetValue(control) as Font;
					if (font != null && font.ToHfont() == fontHandle)
					{
						return font;
					}
				}
			}
			foreach (Control child in control.Controls)
			{
				Font found = FindFont(child, fontHandle);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The advance width of one character (or surrogate pair) in the font.
		/// </summary>
		private static int GetGlyphWidth(Font font, string glyph)
		{
			lock (selectedFonts)
			{
				Dictionary<string, int> widths;
				if (!glyphWidths.TryGetValue(font, out widths))
				{
					widths = new Dictionary<string, int>();
					glyphWidths[font] = widths;
				}
				int width;
				if (!widths.TryGetValue(glyph, out width))
				{
					width = TextRenderer.MeasureText(glyph, font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine).Width;
					widths[glyph] = width;
				}
				return width;
			}
		}

		/// <summary>
		/// The size of the first length characters of the text in the font of the device context.
		/// </summary>
		public static bool GetTextExtentPoint32(IntPtr hdc, string text, int length, out Size size)
		{
			int fitCount;
			int[] extents = null;
			return GetTextExtentExPoint(hdc, ref text, length, int.MaxValue, out fitCount, ref extents, out size);
		}

		/// <summary>
		/// Measures the first length characters of the text in the font of the device context:
		/// size is the whole extent, extents (when given) the extent up to and including each
		/// character, and fitCount how many characters fit in maxExtent pixels. False when length
		/// does not fit the text.
		/// </summary>
		public static bool GetTextExtentExPoint(IntPtr hdc, ref string text, int length, int maxExtent, out int fitCount, ref int[] extents, out Size size)
		{
			fitCount = 0;
			size = Size.Empty;
			if (text == null || length < 0 || length > text.Length)
			{
				return false;
			}
			Font font = GetSelectedFont(hdc);
			int width = 0;
			bool fits = true;
			for (int i = 0; i < length; i++)
			{
				if (char.IsHighSurrogate(text[i]) && i + 1 < length && char.IsLowSurrogate(text[i + 1]))
				{
					if (extents != null && i < extents.Length)
					{
						extents[i] = width;
					}
					width += GetGlyphWidth(font, text.Substring(i, 2));
					i++;
				}
				else
				{
					width += GetGlyphWidth(font, text[i].ToString());
				}
				if (extents != null && i < extents.Length)
				{
					extents[i] = width;
				}
				if (fits && width <= maxExtent)
				{
					fitCount = i + 1;
				}
				else
				{
					fits = false;
				}
			}
			size = new Size(width, font.Height);
			return true;
		}

		/// <summary>
		/// Moves the system caret of the focused control to (x, y), for the input method to put its
		/// composition window there. Windows Forms has no caret call of its own; the Mono runtime
		/// keeps one in its platform layer, reached here by reflection. Where no such layer is
		/// present the caret is not moved.
		/// </summary>
		public static void SetCaretPosition(int x, int y)
		{
			Control focused = GetFocusedControl();
			if (focused == null)
			{
				return;
			}
			Type platform = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
			if (platform == null)
			{
				return;
			}
			const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			MethodInfo createCaret = platform.GetMethod("CreateCaret", flags, null, new Type[] { typeof(IntPtr), typeof(int), typeof(int) }, null);
			MethodInfo setCaretPos = platform.GetMethod("SetCaretPos", flags, null, new Type[] { typeof(IntPtr), typeof(int), typeof(int) }, null);
			if (createCaret == null || setCaretPos == null)
			{
				return;
			}
			IntPtr handle = focused.Handle;
			if (caretOwner != handle)
			{
				createCaret.Invoke(null, new object[] { handle, 1, focused.Font.Height });
				caretOwner = handle;
			}
			setCaretPos.Invoke(null, new object[] { handle, x, y });
		}

		private static IntPtr caretOwner;

		private static Control GetFocusedControl()
		{
			Control control = Form.ActiveForm;
			while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null)
			{
				control = ((ContainerControl)control).ActiveControl;
			}
			return (control != null && control.Focused) ? control : null;
		}

		/// <summary>
		/// The height in pixels of the thumb of a vertical scroll bar: its share of the track, as
		/// the page (LargeChange) is of the range, and never below the system minimum.
		/// </summary>
		public static int GetThumbAreaHeight(ScrollBar bar)
		{
			int track = bar.Height - 2 * SystemInformation.VerticalScrollBarArrowHeight;
			if (track <= 0)
			{
				return 0;
			}
			int range = bar.Maximum - bar.Minimum + 1;
			if (range <= 0 || bar.LargeChange >= range)
			{
				return track;
			}
			int thumb = (int)((long)track * bar.LargeChange / range);
			return Math.Min(track, Math.Max(thumb, SystemInformation.VerticalScrollBarThumbHeight));
		}

		/// <summary>
		/// After a large text has been dropped, asks the runtime to reclaim its memory.
		/// </summary>
		public static void ReleaseMemory(int length)
		{
			if (length >= LargeTextLength)
			{
				GC.Collect();
			}
		}

		/// <summary>
		/// Texts from this many characters on count as large for ReleaseMemory (8 MB of chars).
		/// </summary>
		private const int LargeTextLength = 4 * 1024 * 1024;

		#endregion

		#region Windows, icons and menus

		private static Icon appIcon;

		/// <summary>
		/// The program's icon for its windows. No icon art ships with the program, so this is a
		/// blank (fully transparent) 16 by 16 icon, made once and shared.
		/// </summary>
		public static Icon GetAppIcon()
		{
			if (appIcon == null)
			{
				const int size = 16;
				const int pixelBytes = size * size * 4;
				const int maskBytes = size * 4;
				const int imageBytes = 40 + pixelBytes + maskBytes;
				using (MemoryStream stream = new MemoryStream())
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					// Icon directory with one entry.
					writer.Write((short)0);
					writer.Write((short)1);
					writer.Write((short)1);
					writer.Write((byte)size);
					writer.Write((byte)size);
					writer.Write((byte)0);
					writer.Write((byte)0);
					writer.Write((short)1);
					writer.Write((short)32);
					writer.Write(imageBytes);
					writer.Write(6 + 16);
					// Bitmap header; the height counts the colour rows and the mask rows.
					writer.Write(40);
					writer.Write(size);
					writer.Write(size * 2);
					writer.Write((short)1);
					writer.Write((short)32);
					writer.Write(0);
					writer.Write(pixelBytes + maskBytes);
					writer.Write(0);
					writer.Write(0);
					writer.Write(0);
					writer.Write(0);
					// Transparent pixels, and a mask that leaves every pixel out.
					writer.Write(new byte[pixelBytes]);
					byte[] mask = new byte[maskBytes];
					for (int i = 0; i < maskBytes; i++)
					{
						mask[i] = 0xFF;
					}
					writer.Write(mask);
					writer.Flush();
					stream.Position = 0;
					appIcon = new Icon(stream);
				}
			}
			return appIcon;
		}

		/// <summary>
		/// The top-left corner that centres a window of the given size over the owner window,
		/// kept inside the working area of the owner's screen.
		/// </summary>
		public static void GetCenteredPosition(Control owner, int height, int width, out int top, out int left)
		{
			Rectangle bounds = owner.RectangleToScreen(owner.ClientRectangle);
			if (owner is Form)
			{
				bounds = owner.Bounds;
			}
			Rectangle area = Screen.FromControl(owner).WorkingArea;
			left = bounds.Left + (bounds.Width - width) / 2;
			top = bounds.Top + (bounds.Height - height) / 2;
			left = Math.Max(area.Left, Math.Min(left, area.Right - width));
			top = Math.Max(area.Top, Math.Min(top, area.Bottom - height));
		}

		/// <summary>
		/// Makes the control paint through a memory buffer, which it only allows from inside, so
		/// its repaints do not flicker.
		/// </summary>
		public static void RegisterControl(Control control)
		{
			PropertyInfo property = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
			property.SetValue(control, true, null);
		}

		/// <summary>
		/// Paints what is invalid in the control now, before the work that follows.
		/// </summary>
		public static void UpdateWindowState(Control control)
		{
			control.Update();
		}

		/// <summary>
		/// Lets the control take input again.
		/// </summary>
		public static void SetWindowEnabled(Control control)
		{
			SetWindowEnabled(control, true);
		}

		public static void SetWindowEnabled(Control control, bool enabled)
		{
			control.Enabled = enabled;
		}

		public static bool IsWindowEnabled(Control control)
		{
			return control.Enabled;
		}

		/// <summary>
		/// Maximizes the form with the handle.
		/// </summary>
		public static void MaximizeWindow(IntPtr handle)
		{
			Form form = Control.FromHandle(handle) as Form;
			if (form != null)
			{
				form.WindowState = FormWindowState.Maximized;
			}
		}

		/// <summary>
		/// Where a window stands: its show state and its normal (restored) bounds.
		/// </summary>
		public struct WindowPlacement
		{
			public int Length;
			public int Flags;
			public FormWindowState ShowCommand;
			public Point MinPosition;
			public Point MaxPosition;
			public Rectangle NormalPosition;

			public static WindowPlacement Create()
			{
				WindowPlacement placement = new WindowPlacement();
				placement.Length = Marshal.SizeOf(typeof(WindowPlacement));
				return placement;
			}
		}

		/// <summary>
		/// Reads the show state and the restored bounds of the form with the handle. False when the
		/// handle is no form of this program.
		/// </summary>
		public static bool GetWindowPlacement(IntPtr handle, ref WindowPlacement placement)
		{
			Form form = Control.FromHandle(handle) as Form;
			if (form == null)
			{
				return false;
			}
			placement.ShowCommand = form.WindowState;
			placement.NormalPosition = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
			placement.MaxPosition = form.WindowState == FormWindowState.Maximized ? form.Location : Point.Empty;
			placement.MinPosition = form.WindowState == FormWindowState.Minimized ? form.Location : Point.Empty;
			return true;
		}

		/// <summary>
		/// The data of a WM_COPYDATA message: a number for the receiver, the size of the data in
		/// bytes and a pointer to it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct CopyDataStruct
		{
			public IntPtr DataType;
			public int Size;
			public IntPtr Data;
		}

		private const int WM_COPYDATA = 74;

		/// <summary>
		/// The main window of the running copy with that process id, waiting up to two seconds for
		/// it to appear. IntPtr.Zero when there is none. Under Mono a process never reports its
		/// main window, so there the answer is IntPtr.Zero at once.
		/// </summary>
		public static IntPtr FindMainWindowHandle(int processId)
		{
			if (Type.GetType("Mono.Runtime") != null)
			{
				return IntPtr.Zero;
			}
			try
			{
				using (Process process = Process.GetProcessById(processId))
				{
					for (int attempt = 0; attempt < 20; attempt++)
					{
						process.Refresh();
						if (process.HasExited)
						{
							return IntPtr.Zero;
						}
						IntPtr handle = process.MainWindowHandle;
						if (handle != IntPtr.Zero)
						{
							return handle;
						}
						Thread.Sleep(100);
					}
				}
			}
			catch (ArgumentException)
			{
			}
			catch (InvalidOperationException)
			{
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Hands the file names to the window of a running copy in a WM_COPYDATA message, as
		/// MainForm.WndProc reads it: the names as one UTF-16 string with a closing null, split
		/// by the character 1. Windows Forms declares no call that sends a message to another
		/// process; the one the framework keeps for itself is reached by reflection. True when the
		/// message went out.
		/// </summary>
		public static bool SendArguments(IntPtr window, string[] arguments)
		{
			MethodInfo sendMessage = null;
			Type nativeMethods = typeof(Control).Assembly.GetType("System.Windows.Forms.UnsafeNativeMethods");
			if (nativeMethods != null)
			{
				sendMessage = nativeMethods.GetMethod("SendMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(HandleRef), typeof(int), typeof(IntPtr), typeof(IntPtr) }, null);
			}
			if (sendMessage == null)
			{
				return false;
			}
			string text = string.Join("\x01", arguments) + "\0";
			IntPtr data = Marshal.StringToHGlobalUni(text);
			IntPtr copyData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CopyDataStruct)));
			try
			{
				CopyDataStruct message = new CopyDataStruct();
				message.DataType = IntPtr.Zero;
				message.Size = text.Length * 2;
				message.Data = data;
				Marshal.StructureToPtr(message, copyData, false);
				sendMessage.Invoke(null, new object[] { new HandleRef(null, window), WM_COPYDATA, IntPtr.Zero, copyData });
				return true;
			}
			finally
			{
				Marshal.FreeHGlobal(copyData);
				Marshal.FreeHGlobal(data);
			}
		}

		public static void EnableItem(ToolStripItem item)
		{
			item.Enabled = true;
		}

		public static void DisableItem(ToolStripItem item)
		{
			item.Enabled = false;
		}

		public static void SetItemTag(ToolStripItem item, object tag)
		{
			item.Tag = tag;
		}

		public static object GetItemTag(ToolStripItem item)
		{
			return item.Tag;
		}

		/// <summary>
		/// True when the item is enabled and belongs to the menu, so its click may act.
		/// </summary>
		public static bool IsItemEnabled(ToolStrip menu, ToolStripItem item)
		{
			if (!item.Enabled)
			{
				return false;
			}
			for (ToolStripItem owner = item; owner != null; owner = owner.OwnerItem)
			{
				if (owner.Owner == menu)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Shows a recent-file entry whose file exists in the normal menu colour.
		/// </summary>
		public static void MarkAvailable(ToolStripItem item)
		{
			item.ForeColor = SystemColors.MenuText;
		}

		/// <summary>
		/// Greys out a recent-file entry whose file is gone.
		/// </summary>
		public static void MarkMissing(ToolStripItem item)
		{
			item.ForeColor = SystemColors.GrayText;
		}

		/// <summary>
		/// Sets the width of the grid column, or of every column when the widths are kept in step.
		/// </summary>
		public static void SetColumnWidth(DataGridView grid, int column, int width, bool allColumns)
		{
			if (column < 0 || column >= grid.Columns.Count)
			{
				return;
			}
			width = Math.Max(width, grid.Columns[column].MinimumWidth);
			if (allColumns)
			{
				foreach (DataGridViewColumn gridColumn in grid.Columns)
				{
					gridColumn.Width = Math.Max(width, gridColumn.MinimumWidth);
				}
			}
			else
			{
				grid.Columns[column].Width = width;
			}
		}

		#endregion

		#region Files and paths

		/// <summary>
		/// True for a path that does not depend on the current folder: a drive path ("C:\x" or
		/// "C:/x"), a network path ("\\server\x"), or on a system whose separator is "/", a path
		/// from the root.
		/// </summary>
		public static bool IsAbsolutePath(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			if (path.Length >= 3 && char.IsLetter(path[0]) && path[1] == ':' && (path[2] == '\\' || path[2] == '/'))
			{
				return true;
			}
			if (path.StartsWith("\\\\", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal))
			{
				return true;
			}
			return Path.DirectorySeparatorChar == '/' && path[0] == '/';
		}

		/// <summary>
		/// The name of the file, with its extension, from a path or a web address.
		/// </summary>
		public static string GetFileName(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return "";
			}
			Uri uri;
			if (Uri.TryCreate(path, UriKind.Absolute, out uri) && !uri.IsFile)
			{
				return Uri.UnescapeDataString(uri.Segments[uri.Segments.Length - 1].TrimEnd('/'));
			}
			return Path.GetFileName(path);
		}

		/// <summary>
		/// The extension of the file, with its dot, or the empty string.
		/// </summary>
		public static string GetExtension(string path)
		{
			return Path.GetExtension(path) ?? "";
		}

		/// <summary>
		/// The path of a file address as the system writes it.
		/// </summary>
		public static string GetLocalPath(Uri uri)
		{
			return uri.LocalPath;
		}

		/// <summary>
		/// True for a web address (http, https or ftp).
		/// </summary>
		public static bool IsWebUri(Uri uri)
		{
			return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp;
		}

		/// <summary>
		/// True when the address answers: a file that exists, or a web address whose server
		/// answers a request for it within five seconds.
		/// </summary>
		public static bool IsReachable(Uri uri)
		{
			if (uri.IsFile)
			{
				return File.Exists(uri.LocalPath);
			}
			try
			{
				WebRequest request = WebRequest.Create(uri);
				request.Timeout = 5000;
				if (request is HttpWebRequest)
				{
					request.Method = "HEAD";
				}
				using (WebResponse response = request.GetResponse())
				{
					return true;
				}
			}
			catch (WebException)
			{
				return false;
			}
			catch (NotSupportedException)
			{
				return false;
			}
		}

		public static bool IsReachable(string address)
		{
			Uri uri;
			return Uri.TryCreate(address, UriKind.Absolute, out uri) && IsReachable(uri);
		}

		/// <summary>
		/// Shortens a long path for a message: the start and the file name stay, and the folders
		/// between give way to "...". For example "C:\a\very\long\folder\list\file.xml" can become
		/// "C:\a\...\list\file.xml".
		/// </summary>
		public static string CompactPath(string path)
		{
			const int maxLength = 60;
			if (path == null || path.Length <= maxLength)
			{
				return path;
			}
			char separator = path.IndexOf('\\') >= 0 ? '\\' : '/';
			string[] parts = path.Split(separator);
			if (parts.Length <= 2)
			{
				return path;
			}
			string head = parts[0] + separator + (parts.Length > 3 ? parts[1] + separator : "");
			string tail = parts[parts.Length - 1];
			for (int i = parts.Length - 2; i > (parts.Length > 3 ? 1 : 0); i--)
			{
				string longer = parts[i] + separator + tail;
				if (head.Length + 4 + longer.Length > maxLength)
				{
					break;
				}
				tail = longer;
			}
			return head + "..." + separator + tail;
		}

		/// <summary>
		/// True when a file exists at the path.
		/// </summary>
		public static bool IsExistingFile(string path)
		{
			return File.Exists(path);
		}

		/// <summary>
		/// True when a file or a folder exists at the path.
		/// </summary>
		public static bool Exists(string path)
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		/// <summary>
		/// Opens the file for reading, or lists the folder, to see whether it can be read. Returns
		/// the error that stopped it, or null.
		/// </summary>
		public static Exception CheckFileAccess(string path)
		{
			try
			{
				if (Directory.Exists(path))
				{
					Directory.GetFileSystemEntries(path);
				}
				else
				{
					using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
					}
				}
				return null;
			}
			catch (Exception error)
			{
				return error;
			}
		}

		/// <summary>
		/// True when a file can be created in the folder: a temporary file is made and deleted.
		/// </summary>
		public static bool IsFolderWritable(string folder)
		{
			try
			{
				string probe = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".tmp");
				using (FileStream stream = new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
				{
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The folder itself when it exists, otherwise the nearest folder above it that does, or
		/// the empty string.
		/// </summary>
		public static string GetExistingDirectory(string folder)
		{
			while (!string.IsNullOrEmpty(folder))
			{
				if (Directory.Exists(folder))
				{
					return folder;
				}
				folder = Path.GetDirectoryName(folder);
			}
			return "";
		}

		/// <summary>
		/// The path itself when no file has it yet, otherwise the first free name made by adding
		/// "_2", "_3"... before the extension.
		/// </summary>
		public static string GetUniqueFilePath(string path)
		{
			if (!File.Exists(path))
			{
				return path;
			}
			string directory = Path.GetDirectoryName(path);
			string name = Path.GetFileNameWithoutExtension(path);
			string extension = Path.GetExtension(path);
			int number = 2;
			string candidate;
			do
			{
				candidate = Path.Combine(directory ?? "", name + "_" + number.ToString() + extension);
				number++;
			}
			while (File.Exists(candidate));
			return candidate;
		}

		/// <summary>
		/// Registers the program as the handler of files with the extension (".xml" or "xml") for
		/// the current user: the extension names a file type, and the type's open command starts
		/// this program with the file.
		/// </summary>
		public static void AssociateExtension(string extension)
		{
			if (string.IsNullOrEmpty(extension))
			{
				return;
			}
			if (extension[0] != '.')
			{
				extension = "." + extension;
			}
			string typeName = Path.GetFileNameWithoutExtension(Application.ExecutablePath) + extension;
			using (RegistryKey classes = Registry.CurrentUser.CreateSubKey(@"Software\Classes"))
			{
				using (RegistryKey extensionKey = classes.CreateSubKey(extension))
				{
					extensionKey.SetValue("", typeName);
				}
				using (RegistryKey commandKey = classes.CreateSubKey(typeName + @"\shell\open\command"))
				{
					commandKey.SetValue("", "\"" + Application.ExecutablePath + "\" \"%1\"");
				}
			}
		}

		#endregion

		#region Encodings

		/// <summary>
		/// The encoding of an XML file: from its byte order mark, else from the byte pattern of
		/// "&lt;?" in UTF-16, else from the encoding named in the XML declaration, else UTF-8. Null
		/// when the file cannot be read.
		/// </summary>
		public static Encoding DetectEncoding(string path)
		{
			byte[] preamble;
			int preambleLength;
			return DetectEncoding(path, out preamble, out preambleLength);
		}

		/// <summary>
		/// As DetectEncoding(path), with the length of the byte order mark the file starts with.
		/// </summary>
		public static Encoding DetectEncoding(string path, out int preambleLength)
		{
			byte[] preamble;
			return DetectEncoding(path, out preamble, out preambleLength);
		}

		/// <summary>
		/// As DetectEncoding(path), with the length of the byte order mark and the number of bytes
		/// one unit of text takes (1 for UTF-8 and the single-byte sets, 2 for UTF-16, 4 for
		/// UTF-32).
		/// </summary>
		public static Encoding DetectEncoding(string path, out int preambleLength, out int unitLength)
		{
			byte[] preamble;
			Encoding encoding = DetectEncoding(path, out preamble, out preambleLength);
			unitLength = encoding == null ? 0 : encoding.GetByteCount("A");
			return encoding;
		}

		/// <summary>
		/// As DetectEncoding(path), with the byte order mark the file starts with and its length.
		/// </summary>
		public static Encoding DetectEncoding(string path, out byte[] preamble, out int preambleLength)
		{
			try
			{
				using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					return DetectEncoding(stream, out preamble, out preambleLength);
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			catch (ArgumentException)
			{
			}
			catch (NotSupportedException)
			{
			}
			preamble = new byte[0];
			preambleLength = 0;
			return null;
		}

		/// <summary>
		/// The encoding of XML data read from the start of the stream, with the byte order mark it
		/// starts with and its length. The encoding writes that same mark.
		/// </summary>
		public static Encoding DetectEncoding(Stream stream, out byte[] preamble, out int preambleLength)
		{
			byte[] head = new byte[4096];
			int count = 0;
			int read;
			while (count < head.Length && (read = stream.Read(head, count, head.Length - count)) > 0)
			{
				count += read;
			}
			Encoding encoding = null;
			if (count >= 4 && head[0] == 0xFF && head[1] == 0xFE && head[2] == 0 && head[3] == 0)
			{
				encoding = new UTF32Encoding(false, true);
			}
			else if (count >= 4 && head[0] == 0 && head[1] == 0 && head[2] == 0xFE && head[3] == 0xFF)
			{
				encoding = new UTF32Encoding(true, true);
			}
			else if (count >= 3 && head[0] == 0xEF && head[1] == 0xBB && head[2] == 0xBF)
			{
				encoding = new UTF8Encoding(true);
			}
			else if (count >= 2 && head[0] == 0xFF && head[1] == 0xFE)
			{
				encoding = new UnicodeEncoding(false, true);
			}
			else if (count >= 2 && head[0] == 0xFE && head[1] == 0xFF)
			{
				encoding = new UnicodeEncoding(true, true);
			}
			if (encoding != null)
			{
				preamble = encoding.GetPreamble();
				preambleLength = preamble.Length;
				return encoding;
			}
			preamble = new byte[0];
			preambleLength = 0;
			if (count >= 4 && head[0] == 0x3C && head[1] == 0 && head[2] == 0x3F && head[3] == 0)
			{
				return new UnicodeEncoding(false, false);
			}
			if (count >= 4 && head[0] == 0 && head[1] == 0x3C && head[2] == 0 && head[3] == 0x3F)
			{
				return new UnicodeEncoding(true, false);
			}
			string start = Encoding.ASCII.GetString(head, 0, count);
			Match declaration = Regex.Match(start, "^\\s*<\\?xml[^>]*?encoding\\s*=\\s*[\"']([A-Za-z0-9._:-]+)[\"']");
			if (declaration.Success)
			{
				try
				{
					Encoding declared = Encoding.GetEncoding(declaration.Groups[1].Value);
					if (declared.CodePage == Encoding.UTF8.CodePage)
					{
						return new UTF8Encoding(false);
					}
					if (declared.CodePage == 1200)
					{
						return new UnicodeEncoding(false, false);
					}
					if (declared.CodePage == 1201)
					{
						return new UnicodeEncoding(true, false);
					}
					return declared;
				}
				catch (ArgumentException)
				{
				}
			}
			return new UTF8Encoding(false);
		}

		#endregion

		#region XML documents and nodes

		/// <summary>
		/// Loads an XML file as a document that keeps its whitespace. When the file is missing or
		/// cannot be read, the result is a new document holding the XML declaration and an empty
		/// settings root element, ready to be filled and saved.
		/// </summary>
		public static XmlDocument LoadXmlDocument(string path)
		{
			PreservingXmlDocument document = new PreservingXmlDocument();
			document.PreserveWhitespace = true;
			if (File.Exists(path))
			{
				try
				{
					document.Load(path);
					if (document.DocumentElement != null)
					{
						return document;
					}
				}
				catch (XmlException)
				{
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
				document = new PreservingXmlDocument();
				document.PreserveWhitespace = true;
			}
			document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
			document.AppendChild(document.CreateElement(TableConstants.SecondDecodedText));
			return document;
		}

		/// <summary>
		/// Reader settings for validating a document against schemas: schema validation on, a DTD
		/// in the document read, and schema locations resolved.
		/// </summary>
		public static XmlReaderSettings CreateReaderSettings()
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ValidationType = ValidationType.Schema;
			settings.DtdProcessing = DtdProcessing.Parse;
			settings.XmlResolver = new XmlUrlResolver();
			return settings;
		}

		/// <summary>
		/// The document a node belongs to; a document is its own.
		/// </summary>
		public static XmlDocument GetOwnerDocument(XmlNode node)
		{
			if (node == null)
			{
				return null;
			}
			XmlDocument document = node as XmlDocument;
			if (document != null)
			{
				return document;
			}
			return node.OwnerDocument;
		}

		/// <summary>
		/// True when the document element is the root of an XML schema (xs:schema).
		/// </summary>
		public static bool IsEditableRoot(string name, XmlElement element)
		{
			int colon = name.IndexOf(':');
			string localName = colon >= 0 ? name.Substring(colon + 1) : name;
			return localName == "schema" && element != null && element.NamespaceURI == XmlSchema.Namespace;
		}

		/// <summary>
		/// True for a namespace declaration: an attribute named "xmlns" or "xmlns:prefix".
		/// </summary>
		public static bool IsNamespaceDeclaration(string name, XmlNode node)
		{
			if (node != null && node.NodeType == XmlNodeType.Attribute)
			{
				return node.NamespaceURI == XmlNamespaceDeclarations;
			}
			return name == "xmlns" || (name != null && name.StartsWith("xmlns:", StringComparison.Ordinal));
		}

		private const string XmlNamespaceDeclarations = "http://www.w3.org/2000/xmlns/";

		/// <summary>
		/// The most lines of a cell text the grid measures and shows.
		/// </summary>
		public static int MaxCellLines
		{
			get { return maxCellLines; }
		}

		/// <summary>
		/// The most characters of one line of a cell text the grid measures and shows.
		/// </summary>
		public static int MaxCellLineLength
		{
			get { return maxCellLineLength; }
		}

		// Both fit the packed line metrics of XmlTreeNode: lines in 15 bits, width in 16.
		private const int maxCellLines = 500;
		private const int maxCellLineLength = 5000;

		/// <summary>
		/// True for a whitespace or significant-whitespace node; false for null.
		/// </summary>
		public static bool IsWhitespaceNode(XmlNode node)
		{
			return node != null
				&& (node.NodeType == XmlNodeType.Whitespace || node.NodeType == XmlNodeType.SignificantWhitespace);
		}

		/// <summary>
		/// The grid editor's name for IsWhitespaceNode.
		/// </summary>
		public static bool IsWhitespace(XmlNode node)
		{
			return IsWhitespaceNode(node);
		}

		/// <summary>
		/// The number of steps from the node up to its document: 1 for the document element, 0 for
		/// the document or a node outside a tree. Attributes count from their element.
		/// </summary>
		public static int GetDepth(XmlNode node)
		{
			int depth = 0;
			if (node is XmlAttribute)
			{
				node = ((XmlAttribute)node).OwnerElement;
				if (node != null)
				{
					depth = 1;
				}
			}
			while (node != null && node.NodeType != XmlNodeType.Document)
			{
				XmlNode parent = node.ParentNode;
				if (parent == null)
				{
					break;
				}
				depth++;
				node = parent;
			}
			return depth;
		}

		/// <summary>
		/// A deep copy of the node in the same document, not yet placed in the tree.
		/// </summary>
		public static XmlNode CopyNode(XmlNode node)
		{
			XmlNode copy = node.CloneNode(true);
			CopyFormatting(copy, node);
			return copy;
		}

		/// <summary>
		/// Gives the copy the way its source writes empty elements: "&lt;a/&gt;" or
		/// "&lt;a&gt;&lt;/a&gt;". Copies made by ImportNode or CloneNode lose it. The two trees are
		/// walked side by side.
		/// </summary>
		public static void CopyFormatting(XmlNode copy, XmlNode source)
		{
			if (copy == null || source == null)
			{
				return;
			}
			XmlElement copyElement = copy as XmlElement;
			XmlElement sourceElement = source as XmlElement;
			if (copyElement != null && sourceElement != null && !copyElement.HasChildNodes)
			{
				copyElement.IsEmpty = sourceElement.IsEmpty;
			}
			XmlNode copyChild = copy.FirstChild;
			XmlNode sourceChild = source.FirstChild;
			while (copyChild != null && sourceChild != null)
			{
				CopyFormatting(copyChild, sourceChild);
				copyChild = copyChild.NextSibling;
				sourceChild = sourceChild.NextSibling;
			}
		}

		/// <summary>
		/// Declares on the imported element every namespace its source had in scope from its
		/// ancestors and the copy does not declare itself, so prefixed names keep their meaning
		/// in the other document.
		/// </summary>
		public static void CopyNamespaces(XmlNode copy, XmlNode source)
		{
			XmlElement element = copy as XmlElement;
			if (element == null || source == null)
			{
				return;
			}
			XPathNavigator navigator = source.CreateNavigator();
			if (navigator == null)
			{
				return;
			}
			foreach (KeyValuePair<string, string> scope in navigator.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml))
			{
				string attributeName = scope.Key.Length == 0 ? "xmlns" : "xmlns:" + scope.Key;
				if (element.HasAttribute(attributeName))
				{
					continue;
				}
				if (scope.Key.Length == 0 && element.Prefix.Length > 0)
				{
					continue;
				}
				XmlAttribute declaration = element.OwnerDocument.CreateAttribute(attributeName, XmlNamespaceDeclarations);
				declaration.Value = scope.Value;
				element.Attributes.Append(declaration);
			}
		}

		/// <summary>
		/// Makes the node's character data use "\n" line breaks, as parsed XML has them, and joins
		/// neighbouring text nodes.
		/// </summary>
		public static void NormalizeNode(XmlNode node)
		{
			if (node == null)
			{
				return;
			}
			switch (node.NodeType)
			{
				case XmlNodeType.Text:
				case XmlNodeType.Whitespace:
				case XmlNodeType.SignificantWhitespace:
				case XmlNodeType.CDATA:
				case XmlNodeType.Comment:
				case XmlNodeType.Attribute:
					if (node.Value != null && node.Value.IndexOf('\r') >= 0)
					{
						node.Value = node.Value.Replace("\r\n", "\n").Replace('\r', '\n');
					}
					break;
			}
			if (node.Attributes != null)
			{
				foreach (XmlAttribute attribute in node.Attributes)
				{
					NormalizeNode(attribute);
				}
			}
			for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
			{
				NormalizeNode(child);
			}
			if (node.NodeType == XmlNodeType.Element)
			{
				node.Normalize();
			}
		}

		/// <summary>
		/// Takes the node out of its parent together with the whitespace node that formats it
		/// (its indent or the whitespace after it). When collapseWhitespace is set and the node
		/// that followed is whitespace now standing after other whitespace, it goes too, so one
		/// formatting node stays between the neighbours.
		/// </summary>
		public static void RemoveXmlNode(XmlNode node, XmlNode whitespace, XmlNode following, bool collapseWhitespace = false)
		{
			if (node == null)
			{
				return;
			}
			XmlNode parent = node.ParentNode;
			if (IsWhitespaceNode(whitespace) && whitespace != node && whitespace.ParentNode != null && whitespace.ParentNode == parent)
			{
				parent.RemoveChild(whitespace);
			}
			if (parent != null)
			{
				parent.RemoveChild(node);
			}
			if (collapseWhitespace && IsWhitespaceNode(following) && following.ParentNode != null && IsWhitespaceNode(following.PreviousSibling))
			{
				following.ParentNode.RemoveChild(following);
			}
		}

		/// <summary>
		/// Empties every list of the nodes to drop, and the extra list when one is given.
		/// </summary>
		public static void DiscardNodes<T>(List<T>[] lists, List<T> extra)
		{
			if (lists != null)
			{
				foreach (List<T> list in lists)
				{
					if (list != null)
					{
						list.Clear();
					}
				}
			}
			if (extra != null)
			{
				extra.Clear();
			}
		}

		/// <summary>
		/// Adds the neighbour a moved range of cells passes over to the lists of that range, so
		/// that it ends up on the range's other side: one that stood before the range goes at the
		/// end of the last list, one that stood after it in front of the first. Nothing for null.
		/// </summary>
		public static void InsertIntoGroups(List<XmlTreeNode>[] groups, XmlTreeNode node)
		{
			if (node == null || groups == null || groups.Length == 0)
			{
				return;
			}
			if (groups[0].Count > 0 && node.IndexInParent < groups[0][0].IndexInParent)
			{
				groups[groups.Length - 1].Add(node);
			}
			else
			{
				groups[0].Insert(0, node);
			}
		}

		/// <summary>
		/// A new attribute of the name on the element, or on the owner element of the given
		/// attribute; a prefix is resolved against the namespaces in scope there.
		/// </summary>
		public static XmlAttribute CreateAttribute(XmlDocument document, string name, XmlNode node)
		{
			XmlNode scope = node is XmlAttribute ? ((XmlAttribute)node).OwnerElement : node;
			int colon = name.IndexOf(':');
			if (colon <= 0)
			{
				return name == "xmlns" ? document.CreateAttribute(name, XmlNamespaceDeclarations) : document.CreateAttribute(name);
			}
			string prefix = name.Substring(0, colon);
			string namespaceUri;
			if (prefix == "xmlns")
			{
				namespaceUri = XmlNamespaceDeclarations;
			}
			else if (prefix == "xml")
			{
				namespaceUri = "http://www.w3.org/XML/1998/namespace";
			}
			else
			{
				namespaceUri = scope != null ? scope.GetNamespaceOfPrefix(prefix) : "";
			}
			return document.CreateAttribute(name, namespaceUri);
		}

		/// <summary>
		/// The namespace of the prefix of a qualified name in the namespace manager, with the
		/// prefix; the empty string when the name has no prefix or the prefix is unknown.
		/// </summary>
		public static string LookupNamespace(string qualifiedName, XmlNamespaceManager namespaceManager, out string prefix)
		{
			prefix = "";
			int colon = qualifiedName.IndexOf(':');
			if (colon <= 0 || namespaceManager == null)
			{
				return "";
			}
			prefix = qualifiedName.Substring(0, colon);
			return namespaceManager.LookupNamespace(prefix) ?? "";
		}

		#endregion

		#region Names

		/// <summary>
		/// Turns the text into a valid XML name: every character a name cannot hold becomes "_",
		/// and a name that cannot start with its first character gets a leading "_". An empty text
		/// gives "_". changed tells whether the result differs from the text.
		/// </summary>
		public static string MakeValidName(string name, out bool changed)
		{
			if (string.IsNullOrEmpty(name))
			{
				changed = true;
				return "_";
			}
			StringBuilder result = new StringBuilder(name.Length + 1);
			if (!XmlConvert.IsStartNCNameChar(name[0]))
			{
				result.Append('_');
				if (XmlConvert.IsNCNameChar(name[0]))
				{
					result.Append(name[0]);
				}
			}
			else
			{
				result.Append(name[0]);
			}
			for (int i = 1; i < name.Length; i++)
			{
				result.Append(XmlConvert.IsNCNameChar(name[i]) ? name[i] : '_');
			}
			string validName = result.ToString();
			changed = validName != name;
			return validName;
		}

		/// <summary>
		/// The name checked as an XML name (a prefix allowed); the error that says why it is not
		/// one, or null.
		/// </summary>
		public static Exception ValidateName(string name)
		{
			try
			{
				XmlConvert.VerifyName(name);
				return null;
			}
			catch (Exception error)
			{
				return error;
			}
		}

		/// <summary>
		/// Parses the edited internal subset with the document type's name; the error that stops
		/// it, or null. Outside files are not read.
		/// </summary>
		public static Exception ValidateDocumentType(XmlDocumentType documentType, string internalSubset)
		{
			string name = documentType != null ? documentType.Name : "root";
			string text = "<!DOCTYPE " + name + " [" + internalSubset + "]><" + name + "/>";
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Parse;
			settings.XmlResolver = null;
			try
			{
				using (XmlReader reader = XmlReader.Create(new StringReader(text), settings))
				{
					while (reader.Read())
					{
					}
				}
				return null;
			}
			catch (XmlException error)
			{
				return error;
			}
		}

		/// <summary>
		/// The name made unique in the list: itself when no other entry holds it, else with "2",
		/// "3"... appended.
		/// </summary>
		public static string CreateUniqueName(string name, List<string> names)
		{
			if (!names.Contains(name))
			{
				return name;
			}
			int number = 2;
			while (names.Contains(name + number.ToString()))
			{
				number++;
			}
			return name + number.ToString();
		}

		/// <summary>
		/// A new default name, "Attribute1", "Attribute2"... or "Element1", "Element2"..., that is
		/// in neither the list nor the attributes.
		/// </summary>
		public static string CreateUniqueName(bool forAttribute, List<string> names, XmlAttributeCollection attributes)
		{
			string baseName = forAttribute ? "Attribute" : "Element";
			for (int number = 1; ; number++)
			{
				string name = baseName + number.ToString();
				if (names != null && names.Contains(name))
				{
					continue;
				}
				if (attributes != null && attributes[name] != null)
				{
					continue;
				}
				return name;
			}
		}

		/// <summary>
		/// The default name cleaned into a valid XML name.
		/// </summary>
		public static string ToValidName(string name)
		{
			bool changed;
			return MakeValidName(name, out changed);
		}

		#endregion

		#region Text and search patterns

		/// <summary>
		/// The text with the characters XML gives a meaning written as entities.
		/// </summary>
		public static string EscapeXml(string text)
		{
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		/// <summary>
		/// True when the text, leading whitespace aside, starts like XML markup.
		/// </summary>
		public static bool IsXmlText(string text)
		{
			if (text == null)
			{
				return false;
			}
			string start = text.TrimStart();
			return start.Length > 1 && start[0] == '<';
		}

		/// <summary>
		/// True for the characters XML predefines entities for: " &amp; ' &lt; &gt;.
		/// </summary>
		public static bool IsPredefinedEscape(int code)
		{
			return code == '"' || code == '&' || code == '\'' || code == '<' || code == '>';
		}

		/// <summary>
		/// True for a character that can stand in the text as it is: tab, line breaks, and the
		/// printable XML characters. Control characters, surrogate halves and non-characters are
		/// not regular.
		/// </summary>
		public static bool IsRegularCharacter(int code)
		{
			if (code == 0x9 || code == 0xA || code == 0xD)
			{
				return true;
			}
			if (code < 0x20 || (code >= 0x7F && code <= 0x9F))
			{
				return false;
			}
			if (code >= 0xD800 && code <= 0xDFFF)
			{
				return false;
			}
			if (code == 0xFFFE || code == 0xFFFF)
			{
				return false;
			}
			return code <= 0x10FFFF;
		}

		/// <summary>
		/// Unescapes \n, \r, \t and \\ in a typed text; any other backslash stays as it is.
		/// </summary>
		public static string UnescapeText(string text)
		{
			if (text == null || text.IndexOf('\\') < 0)
			{
				return text;
			}
			StringBuilder result = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					char next = text[i + 1];
					switch (next)
					{
						case 'n':
							result.Append('\n');
							i++;
							continue;
						case 'r':
							result.Append('\r');
							i++;
							continue;
						case 't':
							result.Append('\t');
							i++;
							continue;
						case '\\':
							result.Append('\\');
							i++;
							continue;
					}
				}
				result.Append(c);
			}
			return result.ToString();
		}

		/// <summary>
		/// A regular replacement after its groups are expanded: escapes unescaped, and on one line
		/// when singleLine is set (line breaks become spaces).
		/// </summary>
		public static string FormatText(string text, bool singleLine)
		{
			text = UnescapeText(text);
			if (singleLine)
			{
				text = text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
			}
			return text;
		}

		/// <summary>
		/// True when the replacement text holds the "%" that takes the value looked up in another
		/// document (the search dialog's options).
		/// </summary>
		public static bool HasReplacePattern(string text)
		{
			return !string.IsNullOrEmpty(text) && text.IndexOf('%') >= 0;
		}

		/// <summary>
		/// True when the replacement text holds a number placeholder: a "#" not escaped as "\#"
		/// (an escaped backslash "\\" does not escape it).
		/// </summary>
		public static bool ContainsNumberSign(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '\\')
				{
					i++;
				}
				else if (text[i] == '#')
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when the find text is not empty and is a valid regular expression.
		/// </summary>
		public static bool AreTextsValid(string findText, string replaceText)
		{
			if (string.IsNullOrEmpty(findText))
			{
				return false;
			}
			try
			{
				new Regex(UnescapeText(findText));
				return true;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		/// <summary>
		/// The regular expression of a wildcard text: "*" any run of characters, "?" any one
		/// character, everything else literal.
		/// </summary>
		public static string WildcardToPattern(string text)
		{
			return Regex.Escape(text).Replace("\\*", ".*").Replace("\\?", ".");
		}

		/// <summary>
		/// True when both texts hold the same wildcards ("*" and "?") in the same order.
		/// </summary>
		public static bool HaveSameWildcards(string first, string second)
		{
			return GetWildcards(first) == GetWildcards(second);
		}

		private static string GetWildcards(string text)
		{
			StringBuilder wildcards = new StringBuilder();
			foreach (char c in text ?? "")
			{
				if (c == '*' || c == '?')
				{
					wildcards.Append(c);
				}
			}
			return wildcards.ToString();
		}

		/// <summary>
		/// The candidates that hold the text: anywhere in them when matchAnywhere is set, otherwise
		/// at their start; case-sensitive when caseSensitive is set. An empty text matches every
		/// candidate.
		/// </summary>
		public static List<string> FilterCandidates(List<string> candidates, string text, bool caseSensitive, bool matchAnywhere)
		{
			List<string> matches = new List<string>();
			if (candidates == null)
			{
				return matches;
			}
			StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			foreach (string candidate in candidates)
			{
				if (string.IsNullOrEmpty(text))
				{
					matches.Add(candidate);
				}
				else if (matchAnywhere ? candidate.IndexOf(text, comparison) >= 0 : candidate.StartsWith(text, comparison))
				{
					matches.Add(candidate);
				}
			}
			return matches;
		}

		/// <summary>
		/// Sorts the operations of the search and apply dialog into kinds: 1 delete (operation 1),
		/// 2 add a sibling (prepend or append, 2, 3, 6, 7), 3 add a child (4, 5, 8, 9), 4 paste
		/// over (10).
		/// </summary>
		public static bool IsModeOfKind(int mode, int kind)
		{
			switch (mode)
			{
				case 1:
					return kind == 1;
				case 2:
				case 3:
				case 6:
				case 7:
					return kind == 2;
				case 4:
				case 5:
				case 8:
				case 9:
					return kind == 3;
				case 10:
					return kind == 4;
				default:
					return false;
			}
		}

		/// <summary>
		/// A cell text as one field of copied tab-separated lines: with the program's own separator
		/// the text goes as it is; otherwise a text holding a tab, a line break or a leading quote
		/// is put in quotes, inner quotes doubled.
		/// </summary>
		public static string FormatCellText(string text, bool useSeparator)
		{
			if (useSeparator || text.IndexOfAny(new char[] { '\t', '\r', '\n' }) < 0 && !text.StartsWith("\"", StringComparison.Ordinal))
			{
				return text;
			}
			return "\"" + text.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Reads a field FormatCellText wrote back into the cell text.
		/// </summary>
		public static string DecodeCellText(string text, bool useSeparator)
		{
			if (useSeparator || text.Length < 2 || text[0] != '"' || text[text.Length - 1] != '"')
			{
				return text;
			}
			return text.Substring(1, text.Length - 2).Replace("\"\"", "\"");
		}

		/// <summary>
		/// The documentation text of a schema annotation, its parts on separate lines; the empty
		/// string when there is none.
		/// </summary>
		public static string GetAnnotationText(XmlSchemaAnnotation annotation)
		{
			if (annotation == null)
			{
				return "";
			}
			StringBuilder text = new StringBuilder();
			foreach (XmlSchemaObject item in annotation.Items)
			{
				XmlSchemaDocumentation documentation = item as XmlSchemaDocumentation;
				if (documentation == null || documentation.Markup == null)
				{
					continue;
				}
				foreach (XmlNode node in documentation.Markup)
				{
					string part = node.InnerText.Trim();
					if (part.Length == 0)
					{
						continue;
					}
					if (text.Length > 0)
					{
						text.Append(Environment.NewLine);
					}
					text.Append(part);
				}
			}
			return text.ToString();
		}

		/// <summary>
		/// True when both start tags open the same element: the same name and the same attributes
		/// with the same values, whatever the spacing, order and quotes.
		/// </summary>
		public static bool IsSameElement(string firstTag, string secondTag, string firstName, string secondName)
		{
			if (firstName != secondName)
			{
				return false;
			}
			return GetTagAttributes(firstTag, firstName) == GetTagAttributes(secondTag, secondName);
		}

		private static string GetTagAttributes(string tag, string name)
		{
			List<string> attributes = new List<string>();
			foreach (Match attribute in Regex.Matches(tag ?? "", "([^\\s=<>/]+)\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)')"))
			{
				if (attribute.Groups[1].Value == name)
				{
					continue;
				}
				string value = attribute.Groups[2].Success ? attribute.Groups[2].Value : attribute.Groups[3].Value;
				attributes.Add(attribute.Groups[1].Value + "=" + value);
			}
			attributes.Sort(StringComparer.Ordinal);
			return string.Join("\x01", attributes.ToArray());
		}

		/// <summary>
		/// The 64-bit FNV-1a hash of the text, to compare rows by a key.
		/// </summary>
		public static ulong HashText(ref string text)
		{
			ulong hash = 14695981039346656037UL;
			foreach (char c in text)
			{
				hash ^= (byte)c;
				hash *= 1099511628211UL;
				hash ^= (byte)(c >> 8);
				hash *= 1099511628211UL;
			}
			return hash;
		}

		/// <summary>
		/// The key of a text segment as the document's segment tables hold it.
		/// </summary>
		public static long ToSegmentKey(long key)
		{
			return key;
		}

		#endregion

		#region Grid nodes and search

		/// <summary>
		/// Takes the node out of its parent together with the whitespace node that formats it
		/// (its indent or the whitespace after it). When collapseWhitespace is set, whitespace
		/// left standing twice in a row at that place is joined to one. A following node that
		/// was removed with it is no longer referred to by the neighbour's preceding node.
		/// </summary>
		public static void RemoveXmlNode(XmlNode node, XmlNode whitespace, XmlTreeNode neighbour, bool collapseWhitespace = false)
		{
			XmlNode next = node != null ? node.NextSibling : null;
			RemoveXmlNode(node, whitespace, next, collapseWhitespace);
			if (neighbour != null && neighbour.PrecedingXmlNode != null && neighbour.PrecedingXmlNode.ParentNode == null)
			{
				neighbour.PrecedingXmlNode = null;
			}
		}

		/// <summary>
		/// The index among the source node's children where a new child of the sub-table node goes:
		/// after the source of the nearest earlier sibling that has one, and after the new siblings
		/// placed there before it.
		/// </summary>
		public static int GetInsertIndex(XmlTreeNode node, int childIndex)
		{
			XmlTreeNode source = node.SourceNode;
			int sourceCount = source == null ? 0 : source.ChildCount;
			int newBefore = 0;
			for (int i = Math.Min(childIndex, node.ChildCount) - 1; i >= 0; i--)
			{
				XmlTreeNode previous = node.Children[i];
				if (previous.SourceNode != null && source != null)
				{
					int position = source.ChildrenOrEmpty.IndexOf(previous.SourceNode);
					if (position >= 0)
					{
						return Math.Min(position + 1 + newBefore, sourceCount);
					}
				}
				newBefore++;
			}
			return Math.Min(newBefore, sourceCount);
		}

		private static readonly Dictionary<string, Regex> regexCache = new Dictionary<string, Regex>();

		/// <summary>
		/// The first match of the pattern in the text from start on, case-sensitive only when the
		/// options say so; Match.Empty when the pattern is no valid expression.
		/// </summary>
		public static Match MatchRegex(string pattern, ref string text, int start, ControlFrame options)
		{
			RegexOptions regexOptions = options.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
			string key = ((int)regexOptions).ToString() + ":" + pattern;
			Regex regex;
			lock (regexCache)
			{
				if (!regexCache.TryGetValue(key, out regex))
				{
					try
					{
						regex = new Regex(pattern, regexOptions);
					}
					catch (ArgumentException)
					{
						return Match.Empty;
					}
					if (regexCache.Count > 100)
					{
						regexCache.Clear();
					}
					regexCache[key] = regex;
				}
			}
			return regex.Match(text, start);
		}

		#endregion
	}
}
