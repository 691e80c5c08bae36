namespace XmlEditor
{
    /// <summary>
    /// Parameters of an insert (table) request.
    /// </summary>
    public class InsertRequest
    {
        public InsertRequest(InsertRequest source)
        {
        }

        public InsertRequest(string tableName, int tableCount, int attributeCount)
        {
        }

        public InsertRequest(string tableName, int tableCount, int attributeCount, string attributeName, string elementName)
        {
        }
    }
}
