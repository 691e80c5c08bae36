namespace XmlEditor
{
    /// <summary>
    /// Parameters of an insert (table) request.
    /// </summary>
    public class InsertRequest
    {
        public string TableName;
        public int TableCount;
        public int AttributeCount;
        public string AttributeName;
        public string ElementName;
        /// <summary>Columns found on the first line of the clipboard text; 0 for XML or no text.</summary>
        public int ColumnCount;

        /// <summary>
        /// Copies every field, ColumnCount included, so the copy keeps the clipboard column count.
        /// </summary>
        public InsertRequest(InsertRequest source)
        {
            TableName = source.TableName;
            TableCount = source.TableCount;
            AttributeCount = source.AttributeCount;
            AttributeName = source.AttributeName;
            ElementName = source.ElementName;
            ColumnCount = source.ColumnCount;
        }

        /// <summary>
        /// Uses "Attribute" and "Element" as the default attribute and element names.
        /// </summary>
        public InsertRequest(string tableName, int tableCount, int attributeCount)
            : this(tableName, tableCount, attributeCount, "Attribute", "Element")
        {
        }

        public InsertRequest(string tableName, int tableCount, int attributeCount, string attributeName, string elementName)
        {
            TableName = tableName;
            TableCount = tableCount;
            AttributeCount = attributeCount;
            AttributeName = attributeName;
            ElementName = elementName;
            // Starts at 0, the value for XML or no text, until a caller sets it.
            ColumnCount = 0;
        }
    }
}
