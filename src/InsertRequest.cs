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

        public InsertRequest(string name, int first, int second, string firstKind, string secondKind)
        {
        }
    }
}
