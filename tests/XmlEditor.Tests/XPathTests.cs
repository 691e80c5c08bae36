using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using XmlEditor;
using Xunit;

public class XPathTests
{
	const string Xml = "<r>\n\t<b>1</b>\n\t<b>2</b>\n</r>";

	[Fact]
	public void PathBoxSelectsTheNodeOfTheXPath()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.SetPathAndEvaluate("/r/b[2]", false);
			// XPath indexes from one, so [2] is the second b, which is index 1 of the node list.
			Assert.Same(editor.Document.SelectNodes("/r/b")[1], Assert.Single(editor.GetSelectedNodes()).XmlNode);
		}
	}

	[Fact]
	public void QueriesSkipFormattingAndReportInvalidPaths()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// The whitespace between the elements is no match of node().
			Assert.Equal(2, editor.QueryNodes("/r/node()").Count);
			// A path that does not parse gives null, not an empty list.
			Assert.Null(editor.QueryNodes("/r/["));
			// An index past the last match lands on the last node.
			Assert.Equal(1, editor.CountMatches("/r/b[5]", false));
			Assert.Same(editor.Document.SelectNodes("/r/b")[1], Assert.Single(editor.GetSelectedNodes()).XmlNode);
		}
	}

	[Fact]
	public void PathBarLiesOnTheTablePageBelowTheGrid()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// The path bar must lie wholly inside its page, and the grid must end above it.
			Assert.True(editor.PathTextBox.Bottom <= editor.PathTextBox.Parent.ClientSize.Height);
			Assert.True(editor.Grid.Bottom <= editor.PathTextBox.Top);
		}
	}

	[Fact]
	public void PathBarFollowsTheWindowWhenItShrinks()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", Xml)))
		{
			XmlGridEditor editor = form.GetActiveTab();
			// The window grows first and then shrinks, so the layout has to shrink from a larger
			// size. Mapped into the form's client area, the box must still end inside it.
			form.Size = new Size(1300, 850);
			form.Size = new Size(900, 420);
			Rectangle box = form.RectangleToClient(editor.PathTextBox.RectangleToScreen(editor.PathTextBox.ClientRectangle));
			Assert.True(box.Bottom <= form.ClientSize.Height);
		}
	}

	[Fact]
	public void StructureOfAPathThatFindsNoNodeListsNothingToCopy()
	{
		string folder = MainWindow.Folder();
		File.WriteAllText(Path.Combine(folder, "s.xsd"), "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"r\"><xs:complexType><xs:sequence><xs:element name=\"b\" maxOccurs=\"unbounded\"/></xs:sequence></xs:complexType></xs:element></xs:schema>");
		string path = Path.Combine(folder, "a.xml");
		File.WriteAllText(path, Xml.Replace("<r>", "<r xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"s.xsd\">"));
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.Model.ValidateSchema(false, false, false);
			form.HandleViewChange(form.MainPanel, MainForm.ControlKind.Split);
			editor.PathTextBox.Text = "/r";
			editor.ShowReplacePanel();
			TreeView tree = (TreeView)form.tabCollection.Controls["structureTree"];
			// A node is selected while the path is /r. Once the path changes to one with no match,
			// copying must run without failing and leave the tree empty.
			tree.SelectedNode = tree.Nodes[0];
			editor.PathTextBox.Text = "/r/none";
			editor.ShowReplacePanel();
			tree.ContextMenuStrip.Items["copyStructureMenuItem"].PerformClick();
			Assert.Empty(tree.Nodes);
		}
	}
}
