namespace XmlEditor
{
    /// <summary>
    /// A loaded schema file with its sources.
    /// </summary>
    public class SchemaEntry
    {
        public SchemaEntry()
        {
        }

        public SchemaEntry(SchemaEntry source, bool isEnabled, bool isChecked)
        {
        }
    }
}
