namespace XmlEditor
{
    /// <summary>
    /// Options of a merge or format of pasted content.
    /// </summary>
    public class MergeOptions
    {
        /// <summary>The column values are matched against; "" when none was chosen yet.</summary>
        public string TargetColumn;
        /// <summary>Whether TargetColumn names an attribute column.</summary>
        public bool IsAttribute;
        public bool CaseSensitive;
        /// <summary>Whether values with no match are added, rather than only existing ones matched.</summary>
        public bool AllowNewValues;

        /// <summary>
        /// No column chosen; case sensitive, new values allowed (the dialog's defaults).
        /// </summary>
        public MergeOptions()
        {
            TargetColumn = "";
            IsAttribute = false;
            CaseSensitive = true;
            AllowNewValues = true;
        }

        public MergeOptions(MergeOptions source)
        {
            TargetColumn = source.TargetColumn;
            IsAttribute = source.IsAttribute;
            CaseSensitive = source.CaseSensitive;
            AllowNewValues = source.AllowNewValues;
        }
    }
}
