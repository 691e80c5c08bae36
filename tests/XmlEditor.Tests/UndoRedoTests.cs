using System.Windows.Forms;
using XmlEditor;
using Xunit;

public class UndoRedoTests
{
	[Fact]
	public void UndoTakesBackAnEditAndRedoMakesItAgain()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<a>old</a>\n</r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// This selects the text node of a. F2 opens the edit box and Return commits it as one
			// step. RunHostAction undoes that step and RunHostAlternateAction redoes it.
			editor.CountMatches("/r/a/text()", false);
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2));
			editor.Editor.PlainText = "new";
			editor.OnEditBoxKeyDown(editor.Editor, new KeyEventArgs(Keys.Return));
			form.RunHostAction(form.MainPanel);
			Assert.Equal("old", editor.Document.SelectSingleNode("/r/a").InnerText);
			form.RunHostAlternateAction(form.MainPanel);
			Assert.Equal("new", editor.Document.SelectSingleNode("/r/a").InnerText);
		}
	}

	/// <summary>
	/// Sorted as text, column n runs 100, 20, 9. Sorted as numbers, it runs 9, 20, 100. Column v
	/// runs a, b, c.
	/// </summary>
	const string Table = "<r>\n\t<i><v>b</v><n>9</n></i>\n\t<i><v>c</v><n>100</n></i>\n\t<i><v>a</v><n>20</n></i>\n</r>";

	// Opens the table of the repeated elements and goes up from the first row onto a column head.
	static XmlGridEditor SelectColumn(MainForm form, string name)
	{
		XmlGridEditor editor = form.GetActiveTab();
		editor.CountMatches("/r/i[1]/" + name + "/text()", false);
		editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.Up));
		return editor;
	}

	[Fact]
	public void RenamingAColumnHeadAfterUndoingASortIsUndoneToo()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Table)))
		{
			XmlGridEditor editor = SelectColumn(form, "v");
			editor.SortLines(-1);
			form.RunHostAction(form.MainPanel);
			// After the undo the selection must still be on the column head, so that F2 renames
			// the head.
			Assert.True(editor.Info.CurrentNode.IsFirstChildOfGroup);
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2));
			editor.Editor.PlainText = "w";
			editor.OnEditBoxKeyDown(editor.Editor, new KeyEventArgs(Keys.Return));
			form.RunHostAction(form.MainPanel);
			// The document has to match Table exactly, so the rename is undone and the sort stays
			// undone.
			Assert.Equal(Table, editor.Document.OuterXml);
		}
	}

	[Fact]
	public void UndoingASortAfterAnUndoneSortBringsBackEveryRow()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Table)))
		{
			XmlGridEditor editor = SelectColumn(form, "n");
			editor.SortLines(1);
			form.RunHostAction(form.MainPanel);
			editor.SortLines(2);
			form.RunHostAction(form.MainPanel);
			// Undoing both sorts must restore the text and also clear the modified flag.
			Assert.Equal(Table, editor.Document.OuterXml);
			Assert.False(editor.IsModified);
		}
	}
}
