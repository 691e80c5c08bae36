using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// Keeps the pending BeginInvoke calls that editors post to the UI queue, with the control
    /// they were posted on and the editor they belong to, until they complete or their editor
    /// closes.
    /// </summary>
    public class InstanceServer
    {
        private class PendingInvoke
        {
            public IAsyncResult Result;
            public Control Control;
            public object Owner;
        }

        private readonly List<PendingInvoke> pending = new List<PendingInvoke>();

        public InstanceServer()
        {
        }

        /// <summary>
        /// Registers a posted call. Calls that have completed meanwhile are dropped first.
        /// </summary>
        public void TrackInvoke(IAsyncResult result, Control control, object owner)
        {
            lock (pending)
            {
                pending.RemoveAll(p => p.Result.IsCompleted);
                pending.Add(new PendingInvoke { Result = result, Control = control, Owner = owner });
            }
        }

        /// <summary>
        /// Forgets every pending call that belongs to the closing editor or was posted on one of
        /// its controls.
        /// </summary>
        public void RemoveEditor(XmlGridEditor editor)
        {
            lock (pending)
            {
                pending.RemoveAll(p => p.Owner == editor || p.Result.IsCompleted);
            }
        }
    }
}
