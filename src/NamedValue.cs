namespace XmlEditor
{
    /// <summary>
    /// A name and a value, as list controls show them.
    /// </summary>
    public class NamedValue<TName, TValue>
    {
        public NamedValue(TName name, TValue value)
        {
            Text = name;
            Value = value;
        }

        // Bound by name: DisplayMember "Text", ValueMember "Value".
        public TName Text { get; private set; }

        public TValue Value { get; private set; }
    }
}
