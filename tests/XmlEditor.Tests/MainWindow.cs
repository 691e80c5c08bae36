using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using XmlEditor;

/// <summary>
/// Starts the main window the way Program.Main does, and writes the small files the tests open.
/// </summary>
static class MainWindow
{
	public static MainForm Start(params string[] files)
	{
		MainForm form = new MainForm(files);
		form.Show();
		Application.DoEvents();
		return form;
	}

	public static string Folder()
	{
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(folder);
		return folder;
	}

	public static string Write(string name, string text)
	{
		return Write(name, text, new UTF8Encoding(false));
	}

	public static string Write(string name, string text, Encoding encoding)
	{
		string path = Path.Combine(Folder(), name);
		File.WriteAllText(path, text, encoding);
		return path;
	}

	/// <summary>
	/// Presses and releases the left button at a point of the grid, as Mono's message loop hands it.
	/// </summary>
	public static void Click(DataGridView grid, int x, int y)
	{
		foreach (int kind in new int[] { 0x201, 0x202 })
		{
			Message message = Message.Create(grid.Handle, kind, (IntPtr)(kind == 0x201 ? 1 : 0), (IntPtr)((y << 16) | x));
			grid.WindowTarget.OnMessage(ref message);
		}
	}

	/// <summary>
	/// Closes each modal dialog soon after it opens, until the timer returned is disposed.
	/// </summary>
	public static Timer CloseDialogs()
	{
		Timer timer = new Timer { Interval = 100 };
		timer.Tick += delegate
		{
			foreach (Form open in Application.OpenForms)
			{
				if (open.Modal)
				{
					open.Close();
					return;
				}
			}
		};
		timer.Start();
		return timer;
	}
}
