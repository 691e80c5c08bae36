namespace XmlEditor
{
    /// <summary>
    /// The list of schema entries of the status bar and the validator.
    /// </summary>
    public class SchemaEntryList
    {
        public SchemaEntryList()
        {
        }
    }
}
