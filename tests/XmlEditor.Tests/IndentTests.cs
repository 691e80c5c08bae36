using System.IO;
using System.Reflection;
using System.Windows.Forms;
using XmlEditor;
using Xunit;

public class IndentTests
{
	[Fact]
	public void IndentPutsEachElementOnItsOwnLine()
	{
		string path = MainWindow.Write("a.xml", "<r><a><b>1</b></a><c/></r>");
		string copy = Path.Combine(MainWindow.Folder(), "b.xml");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// Two spaces per level and \n between lines; an empty element is written as "<c />".
			editor.ApplyIndent(' ', 2, "\n");
			Assert.True(editor.IsModified);
			Assert.True(form.ReplaceDocumentFile(editor, copy));
		}
		Assert.Equal("<r>\n  <a>\n    <b>1</b>\n  </a>\n  <c />\n</r>", File.ReadAllText(copy));
	}

	[Fact]
	public void IndentLeavesNoPlaceholderOnEmptyElements()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r><a><b>1</b><b>2</b></a><c/></r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.ApplyIndent(' ', 4, "\n");
			Assert.Equal("<r>\n    <a>\n        <b>1</b>\n        <b>2</b>\n    </a>\n    <c />\n</r>", editor.Document.OuterXml);
		}
	}

	[Fact]
	public void MainWindowTakesInputAgainAfterTheIndentDialogApplied()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r><a/></r>")))
		{
			ToolStripMenuItem item = (ToolStripMenuItem)typeof(MainForm).GetField("EditMenuItem18", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			// The menu click opens a modal dialog and does not return until it closes. The timer
			// clicks Apply from inside the dialog's loop.
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += delegate
			{
				timer.Stop();
				((Button)form.IndentOptions.Controls["applyButton"]).PerformClick();
			};
			timer.Start();
			item.PerformClick();
			timer.Dispose();
			// The default indent is one tab. \r is removed, so the line ending plays no part.
			Assert.Equal("<r>\n\t<a />\n</r>", form.GetActiveTab().Document.OuterXml.Replace("\r", ""));
			// The main window must be enabled again once the modal dialog has closed.
			Assert.True(form.Enabled);
		}
	}
}
