namespace XmlEditor
{
    /// <summary>
    /// Options of a merge or format of pasted content.
    /// </summary>
    public class MergeOptions
    {
        public MergeOptions()
        {
        }

        public MergeOptions(MergeOptions source)
        {
        }
    }
}
