using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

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
		/// it with its children.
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

		/// <summary>
		/// Opens the redraw bracket around a rebuild of items or a change of layout.
		/// </summary>
		public static void lIIIllllIl(Control control)
		{
			SuspendDrawing(control);
		}

		/// <summary>
		/// Closes the bracket lIIIllllIl opened.
		/// </summary>
		public static void IIIlllIlII(Control control)
		{
			ResumeDrawing(control);
		}

		#endregion

		#region Clipboard

		/// <summary>
		/// The program's own clipboard, used while it runs in single-window mode and does not share
		/// copies with other programs.
		/// </summary>
		private static string localClipboard = "";

		/// <summary>
		/// Puts text on the clipboard. In single-window mode (isLocal) the text stays in the
		/// program's own clipboard unless shareWithSystem also hands it to the system clipboard.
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
				if (!shareWithSystem)
				{
					return;
				}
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
		/// The image resized by the screen's DPI factor (DPI / 96); at 96 DPI the image itself.
		/// </summary>
		public static Image ScaleToDpi(this Image image)
		{
			float scale;
			using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
			{
				scale = graphics.DpiX / 96f;
			}
			if (scale == 1f)
			{
				return image;
			}
			return new Bitmap(image, (int)(image.Width * scale), (int)(image.Height * scale));
		}

		/// <summary>
		/// The number of columns the text takes on screen: full-width and wide East Asian
		/// characters take two, every other character one.
		/// </summary>
		public static int GetDisplayLength(ref string text)
		{
			int length = 0;
			foreach (char c in text)
			{
				length += IsWideChar(c) ? 2 : 1;
			}
			return length;
		}

		private static bool IsWideChar(char c)
		{
			return (c >= '\u1100' && c <= '\u115F')
				|| (c >= '\u2E80' && c <= '\uA4CF' && c != '\u303F')
				|| (c >= '\uAC00' && c <= '\uD7A3')
				|| (c >= '\uF900' && c <= '\uFAFF')
				|| (c >= '\uFE30' && c <= '\uFE4F')
				|| (c >= '\uFF00' && c <= '\uFF60')
				|| (c >= '\uFFE0' && c <= '\uFFE6');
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

		#region Files

		/// <summary>
		/// The extension of the file name, with its dot, or the empty string.
		/// </summary>
		public static string lIlIIllllII(string fileName)
		{
			return Path.GetExtension(fileName);
		}

		/// <summary>
		/// The path itself when no file has it yet, otherwise the first free name made by adding
		/// "_2", "_3"... before the extension.
		/// </summary>
		public static string lIIIlIlIlIl(string path)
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
		/// True when a file exists at the path.
		/// </summary>
		public static bool lIIlIIIlIlI(string path)
		{
			return File.Exists(path);
		}

		#endregion

		#region Lists

		/// <summary>
		/// The candidates that hold the text: anywhere in them when matchAnywhere is set, otherwise
		/// at their start. An empty text matches every candidate.
		/// </summary>
		public static List<string> IIIlIIlIlIl(List<string> candidates, string text, bool caseSensitive, bool matchAnywhere)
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

		#endregion

		#region XML nodes

		/// <summary>
		/// True for a whitespace or significant-whitespace node; false for null.
		/// </summary>
		public static bool IsWhitespaceNode(XmlNode node)
		{
			return node != null
				&& (node.NodeType == XmlNodeType.Whitespace || node.NodeType == XmlNodeType.SignificantWhitespace);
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

		#endregion
	}
}
