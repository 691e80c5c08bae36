namespace XmlEditor
{
    using System.Collections.Generic;

    /// <summary>
    /// Base of the batch file jobs (XmlFileChecker, XmlFragmentMerger, XmlSplitJob): log, progress,
    /// cancel and finish.
    /// </summary>
    public class FileCheckerBase
    {
        /// <summary>
        /// The messages of the current run, in the order they were added.
        /// </summary>
        public List<string> Messages = new List<string>();

        /// <summary>
        /// The last message that was not an info line, so a job can avoid repeating it.
        /// </summary>
        protected string lastError = "";

        /// <summary>
        /// Set when a message reports a failure, or when the job could not write its output.
        /// </summary>
        public bool IsOkBad;

        /// <summary>
        /// Percentage of the run done, 0 to 100.
        /// </summary>
        public int Progress;

        /// <summary>
        /// Set from outside to stop the run at the job's next check.
        /// </summary>
        public bool CancelRequested;

        /// <summary>
        /// Set by the job when the run has ended, cancelled or not.
        /// </summary>
        public bool Finished;

        protected void Initialize()
        {
            this.Messages = new List<string>();
            this.ResetState();
        }

        /// <summary>
        /// Clears the log, the error state, the progress and the flags before a run.
        /// </summary>
        protected void ResetState()
        {
            this.Messages.Clear();
            this.lastError = "";
            this.IsOkBad = false;
            this.Progress = 0;
            this.CancelRequested = false;
            this.Finished = false;
        }

        /// <summary>
        /// Adds a line to the log. isError marks the run as failed; an info line does not become
        /// lastError.
        /// </summary>
        public void AddMessage(string message, bool isError, bool isInfo)
        {
            this.Messages.Add(message);
            if (!isInfo)
            {
                this.lastError = message;
            }
            if (isError)
            {
                this.IsOkBad = true;
            }
        }
    }
}
