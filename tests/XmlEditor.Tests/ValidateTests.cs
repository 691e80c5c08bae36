using System.IO;
using System.Windows.Forms;
using XmlEditor;
using Xunit;

public class ValidateTests
{
	const string Schema =
		"<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">\n" +
		"\t<xs:element name=\"r\"><xs:complexType><xs:sequence>\n" +
		"\t\t<xs:element name=\"n\" type=\"xs:int\" maxOccurs=\"unbounded\"/>\n" +
		"\t</xs:sequence></xs:complexType></xs:element>\n" +
		"</xs:schema>";

	[Fact]
	public void DocumentIsValidatedAgainstTheSchemaItNames()
	{
		string folder = MainWindow.Folder();
		File.WriteAllText(Path.Combine(folder, "s.xsd"), Schema);
		string path = Path.Combine(folder, "a.xml");
		// The document names s.xsd itself. The second n holds abc, which is no xs:int.
		File.WriteAllText(path, "<r xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"s.xsd\">\n\t<n>1</n>\n\t<n>abc</n>\n</r>");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.Model.ValidateSchema(false, false, false);
			Assert.True(editor.Model.HasErrors);
			Assert.Equal(1, editor.Model.ErrorCount);
			int line, position;
			Assert.Equal("n", editor.Model.GetErrorPath(0, out line, out position));
			// abc sits on the third line, so a line of 2 shows that lines are counted from zero.
			Assert.Equal(2, line);
		}
	}

	[Fact]
	public void SchemaAddedToTheListValidatesTheDocumentUntilDisabled()
	{
		string xsd = MainWindow.Write("s.xsd", Schema);
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<n>1</n>\n\t<n>abc</n>\n</r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			form.LoadFiles(new[] { xsd });
			// LoadFiles works in the background. Messages are pumped until it ends, so the schema
			// is in the list before validation runs.
			while (editor.IsWorkerRunning)
			{
				Application.DoEvents();
			}
			editor.Model.ValidateSchema(false, editor.IsLocked, false);
			Assert.Equal(1, editor.Model.ErrorCount);
			form.LeftPane.FillTree(editor, form);
			// The added schema is the first child of the first tree node. Toggling it off takes it
			// out of validation.
			form.ToggleNodeChecked(form.LeftPane.Nodes[0].Nodes[0]);
			editor.Model.ValidateSchema(false, editor.IsLocked, false);
			Assert.False(editor.Model.HasErrors);
		}
	}

	[Fact]
	public void SchemaAddedWithNoDocumentOpenJoinsTheList()
	{
		using (MainForm form = MainWindow.Start())
		{
			form.LoadFiles(new[] { MainWindow.Write("s.xsd", Schema) });
			// Even with no document open, the schema still gets exactly one entry.
			Assert.Single(form.StatusBarModel.Entries);
		}
	}

	[Fact]
	public void GoingToAnUnexpectedElementSelectsItsCell()
	{
		string folder = MainWindow.Folder();
		// Here each n must hold exactly one v, so the w in the second n is the single error.
		File.WriteAllText(Path.Combine(folder, "s.xsd"), Schema.Replace("type=\"xs:int\" maxOccurs=\"unbounded\"/>",
			"maxOccurs=\"unbounded\"><xs:complexType><xs:sequence><xs:element name=\"v\"/></xs:sequence></xs:complexType></xs:element>"));
		string path = Path.Combine(folder, "a.xml");
		File.WriteAllText(path, "<r xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"s.xsd\">\n\t<n><v>1</v></n>\n\t<n><v>2</v><w>3</w></n>\n</r>");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.Model.ValidateSchema(false, false, false);
			Assert.Equal(1, editor.Model.ErrorCount);
			form.GoToErrorLocation(editor.Model, editor, 0);
			XmlTreeNode cell = editor.Info.GetNode(editor.Info.CurrentRow, editor.Info.CurrentColumn);
			Assert.NotNull(cell);
			// A value cell is a node named by its text, placed under its element's node, so 3 sits
			// under w.
			Assert.Equal("w", cell.Parent.Name);
			Assert.Equal("3", cell.Name);
		}
	}

	[Fact]
	public void GoingToAnErrorAfterAWarningOfTheSchemaSelectsItsCell()
	{
		string folder = MainWindow.Folder();
		// The include names a file that does not exist.
		File.WriteAllText(Path.Combine(folder, "s.xsd"), Schema.Replace("<xs:element name=\"r\">", "<xs:include schemaLocation=\"none.xsd\"/><xs:element name=\"r\">"));
		string path = Path.Combine(folder, "a.xml");
		File.WriteAllText(path, "<r xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"s.xsd\">\n\t<n>1</n>\n\t<m>2</m>\n</r>");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// With the last argument true, the missing include is counted as well, which makes two
			// entries. The error on m is entry 1.
			editor.Model.ValidateSchema(false, false, true);
			Assert.Equal(2, editor.Model.ErrorCount);
			form.GoToErrorLocation(editor.Model, editor, 1);
			Assert.Equal("m", editor.Info.GetNode(editor.Info.CurrentRow, editor.Info.CurrentColumn).Name);
		}
	}

	[Fact]
	public void GoingToAnErrorInTheTextViewPutsTheCaretOnItsLine()
	{
		string folder = MainWindow.Folder();
		File.WriteAllText(Path.Combine(folder, "s.xsd"), Schema);
		string path = Path.Combine(folder, "a.xml");
		File.WriteAllText(path, "<r xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"s.xsd\">\n\t<n>x</n>\n\t<n>1</n>\n\t<n>abc</n>\n</r>");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// Tab 0 shows the text, so going to the error moves the caret instead of a grid cell.
			editor.TabHost.SelectedIndex = 0;
			editor.Model.ValidateSchema(false, false, false);
			Assert.Equal(2, editor.Model.ErrorCount);
			form.GoToErrorLocation(editor.Model, editor, 1);
			int fromLine, toLine, fromColumn, toColumn;
			editor.Buffer.GetSelectionBounds(out fromLine, out toLine, out fromColumn, out toColumn);
			// Entry 1 is abc on the fourth line. Counted from zero, that line is 3.
			Assert.Equal(3, fromLine);
		}
	}

	[Fact]
	public void GoingToAValueErrorOfATableRowSelectsACellInThatRow()
	{
		string folder = MainWindow.Folder();
		File.WriteAllText(Path.Combine(folder, "s.xsd"), Schema.Replace("type=\"xs:int\" maxOccurs=\"unbounded\"/>",
			"maxOccurs=\"unbounded\"><xs:complexType><xs:sequence><xs:element name=\"v\"/></xs:sequence><xs:attribute name=\"id\" type=\"xs:int\"/></xs:complexType></xs:element>"));
		string path = Path.Combine(folder, "a.xml");
		File.WriteAllText(path, "<r xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"s.xsd\">\n\t<n id=\"y\"><v>1</v></n>\n\t<n id=\"x\"><v>2</v></n>\n</r>");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.Model.ValidateSchema(false, false, false);
			Assert.Equal(2, editor.Model.ErrorCount);
			// The loop walks from the last error to the first, so the selection has to move back
			// to an earlier row, not only forward.
			for (int i = 1; i >= 0; i--)
			{
				form.GoToErrorLocation(editor.Model, editor, i);
				// Both id values are no xs:int. The selected cell must hold the bad value of its
				// own row.
				Assert.Equal(i == 0 ? "y" : "x", editor.Info.GetNode(editor.Info.CurrentRow, editor.Info.CurrentColumn).Name);
			}
		}
	}
}
