using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using XmlEditor;
using Xunit;

public class SchemaGenerationTests
{
	[Fact]
	public void SchemaIsInferredFromTheDocumentWithoutItsDocumentType()
	{
		string path = MainWindow.Write("a.xml", "<!DOCTYPE r [<!ENTITY e \"E\">]>\n<r>\n\t<n>1</n>\n\t<t>x &e;</t>\n</r>");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			Exception error;
			string xml = "";
			// XmlReader.Create with default settings refuses a DTD, so the schema can only be
			// inferred once the DOCTYPE is gone.
			editor.SaveStripped(out error, ref xml, true);
			Assert.Null(error);
			Assert.DoesNotContain("DOCTYPE", xml);
			XmlSchemaSet schemas = new XmlSchemaInference().InferSchema(XmlReader.Create(new StringReader(xml)));
			schemas.Compile();
			XmlSchemaElement root = (XmlSchemaElement)schemas.GlobalElements[new XmlQualifiedName("r")];
			Assert.NotNull(root);
			// The root r gets one sequence holding its two children, n and t.
			Assert.Equal(2, ((XmlSchemaSequence)((XmlSchemaComplexType)root.ElementSchemaType).Particle).Items.Count);
		}
	}
}
