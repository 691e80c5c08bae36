namespace XmlEditor
{
    /// <summary>
    /// A name and a value, as list controls show them.
    /// </summary>
    public class NamedValue<TName, TValue>
    {
        public NamedValue(TName name, TValue value)
        {
        }
    }
}
