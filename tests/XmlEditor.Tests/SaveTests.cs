/*
 * Checks saving through MainForm. An opened UTF-16 file written to a new path must match the
 * original byte for byte. Cancelling the Save As that is asked for when a changed new document is
 * closed must leave the window open with the edit kept. The dialogs shown during Close are
 * answered from a timer, whose ticks run inside the dialogs' own modal loops.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using XmlEditor;
using Xunit;

public class SaveTests
{
	[Fact]
	public void SavedDocumentKeepsItsEncodingAndText()
	{
		string text = "<?xml version=\"1.0\" encoding=\"UTF-16\"?>\n<r>\n\t<a x=\"1\">é &amp; ü</a>\n\t<!-- note -->\n</r>";
		// Little-endian UTF-16 with a byte order mark; the byte comparison at the end covers the
		// mark, the entity, the comment, the tabs and the \n line ends.
		string path = MainWindow.Write("a.xml", text, new UnicodeEncoding(false, true));
		string copy = Path.Combine(MainWindow.Folder(), "b.xml");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Assert.True(form.ReplaceDocumentFile(editor, copy));
			Assert.Equal(copy, editor.DocumentText);
		}
		Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(copy));
	}

	[Fact]
	public void CancellingTheSaveAsOfANewDocumentOnClosingKeepsTheWindowOpen()
	{
		using (MainForm form = MainWindow.Start())
		{
			form.DocumentSettingsValue.SettingsFolder = MainWindow.Folder();
			form.OnInsertXmlUtf16Click(null, EventArgs.Empty);
			XmlGridEditor editor = form.GetActiveTab();
			editor.CountMatches("/Root/Element/text()", false);
			editor.HandleKeyDown(editor.Grid, new KeyEventArgs(Keys.F2));
			editor.Editor.PlainText = "new";
			editor.OnEditBoxKeyDown(editor.Editor, new KeyEventArgs(Keys.Return));
			// Yes to saving the document, then the Save As dialog is dismissed.
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += delegate
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open.Modal)
					{
						if (open.GetType().Name.Contains("MessageBox"))
						{
							open.DialogResult = DialogResult.Yes;
						}
						else
						{
							open.Close();
						}
						return;
					}
				}
			};
			timer.Start();
			// The window staying open shows that the dismissed Save As stopped the close, even
			// though the save itself was answered Yes.
			form.Close();
			timer.Dispose();
			Assert.False(form.IsDisposed);
			Assert.Equal("new", editor.Document.SelectSingleNode("/Root/Element").InnerText);
		}
	}
}
