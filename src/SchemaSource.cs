using System.Xml.Schema;

namespace XmlEditor
{
    /// <summary>
    /// One schema of a schema entry, with its parent and source location.
    /// </summary>
    public class SchemaSource
    {
        public SchemaSource(XmlSchema schema, SchemaSource parent, string sourceUri)
        {
        }
    }
}
