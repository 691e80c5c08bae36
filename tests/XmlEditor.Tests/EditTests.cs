using System;
using System.IO;
using System.Windows.Forms;
using XmlEditor;
using Xunit;

public class EditTests
{
	const string Xml = "<r>\n\t<a>old</a>\n\t<b>x</b>\n</r>";

	static void TypeIntoValueOfA(XmlGridEditor editor, string text, Keys finish)
	{
		Assert.Equal(1, editor.CountMatches("/r/a/text()", false));
		Assert.True(editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2)));
		editor.Editor.PlainText = text;
		editor.OnEditBoxKeyDown(editor.Editor, new KeyEventArgs(finish));
	}

	[Fact]
	public void ValueTypedIntoACellGoesIntoTheDocument()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			TypeIntoValueOfA(editor, "new", Keys.Return);
			Assert.Equal("new", editor.Document.SelectSingleNode("/r/a").InnerText);
			Assert.Equal("x", editor.Document.SelectSingleNode("/r/b").InnerText);
			Assert.True(editor.IsModified);
		}
	}

	[Fact]
	public void EscapeLeavesTheValueAsItWas()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			TypeIntoValueOfA(editor, "new", Keys.Escape);
			Assert.Equal("old", editor.Document.SelectSingleNode("/r/a").InnerText);
			Assert.False(editor.IsModified);
		}
	}

	[Fact]
	public void CommentedOutElementIsSavedInTheComment()
	{
		string path = MainWindow.Write("a.xml", "<root><title>t</title><note>n1</note></root>");
		string copy = Path.Combine(MainWindow.Folder(), "b.xml");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.Equal(1, editor.CountMatches("/root/note", false));
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Control | Keys.K));
			Assert.True(form.ReplaceDocumentFile(editor, copy));
		}
		Assert.Equal("<root><title>t</title><!--<note>n1</note>--></root>", File.ReadAllText(copy));
	}

	// Ctrl+S as the message loop under Mono hands it to the grid: the key down goes to the
	// shortcuts (it saves), the key up to the grid, which begins an edit of its current cell.
	static void PressCtrlS(Control grid)
	{
		foreach (int kind in new int[] { 0x100, 0x101 })
		{
			Message message = Message.Create(grid.Handle, kind, (IntPtr)(int)(Keys.Control | Keys.S), IntPtr.Zero);
			if (grid.PreProcessControlMessage(ref message) != PreProcessControlState.MessageProcessed)
			{
				grid.WindowTarget.OnMessage(ref message);
			}
		}
	}

	[Fact]
	public void CtrlSOnAColumnHeadKeepsItsNameWhileALetterStartsANewOne()
	{
		const string table = "<r>\n\t<i><v>b</v><n>1</n></i>\n\t<i><v>c</v><n>2</n></i>\n</r>";
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", table)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.Equal(1, editor.CountMatches("/r/i[1]/n", false));
			XmlTreeNode head = editor.Info.GetNode(editor.Info.CurrentRow - 1, editor.Info.CurrentColumn);
			Assert.True(head.IsFirstChildOfGroup);
			editor.ApplyCell(head, true, true, true, false);
			// the grid's own click on the head makes it the current cell
			editor.Grid.CurrentCell = editor.Grid.Rows[head.Row - editor.RowOffset].Cells[head.Column];
			PressCtrlS(editor.Grid);
			Assert.Equal("n", editor.Editor.PlainText);
			editor.OnEditBoxKeyDown(editor.Editor, new KeyEventArgs(Keys.Escape));
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.X));
			Assert.Equal("x", editor.Editor.PlainText);
		}
	}
}
