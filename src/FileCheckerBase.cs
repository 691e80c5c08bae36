namespace XmlEditor
{
    /// <summary>
    /// Base of the batch file jobs (XmlFileChecker, XmlFragmentMerger, XmlSplitJob): log, progress,
    /// cancel and finish.
    /// </summary>
    public class FileCheckerBase
    {
    }
}
