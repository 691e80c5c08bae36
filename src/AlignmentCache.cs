using System.Collections.Generic;
using System.Windows.Forms;
using System.CodeDom.Compiler;

namespace XmlEditor
{
    /// <summary>
    /// Cache of diffs
    /// </summary>
    public class AlignmentCache
    {
        /// <summary>
        /// The DiffView whose editors and snapshots every lookup reads; GetMatch dereferences it,
        /// so a cache built with the parameterless constructor throws there.
        /// </summary>
        private DiffView diffView;

        /// <summary>
        /// Keyed by (left line id, right line id); holds results where both lines are under 1000
        /// characters, and is emptied whenever it passes 1000 entries before an add.
        /// </summary>
        public Dictionary<KeyValuePair<ulong, ulong>, DiffView> ShortMatches;
        /// <summary>
        /// Results for pairs where either line reaches 1000 characters; never emptied here, so
        /// entries stay for the life of the cache.
        /// </summary>
        public Dictionary<KeyValuePair<ulong, ulong>, DiffView> LongMatches;

        public AlignmentCache()
        {
            diffView = null;
            ShortMatches = new Dictionary<KeyValuePair<ulong, ulong>, DiffView>();
            LongMatches = new Dictionary<KeyValuePair<ulong, ulong>, DiffView>();
        }

        public AlignmentCache(DiffView owner)
            : this()
        {
            diffView = owner;
        }

        ~AlignmentCache()
        {
            diffView = null;
            if (ShortMatches != null)
            {
                ShortMatches.Clear();
                ShortMatches = null;
            }
            if (LongMatches != null)
            {
                LongMatches.Clear();
                LongMatches = null;
            }
        }

        /// <summary>
        /// Get existing or create a new diff beween the 2 editors for the 2 lines
        /// </summary>
        /// <param name="editor">The editor the request comes from</param>
        /// <param name="leftLine">The Line in the first editor we want to get the diff of</param>
        /// <param name="rightLine">The Line in the 2nd editor we want to get the diff of</param>
        /// <returns></returns>
        public DiffView GetMatch(TextEditor.EditorBox editor, int leftLine, int rightLine)
        {
            DiffView xMResult;
            int index;

            //switch order so that the hashkey is unique from which side the compare was done (and not computed again since the keyword will be the same)
            if (editor == diffView.RightEditor)
            {
                index = leftLine;
                leftLine = rightLine;
                rightLine = index;
            }

            //do not attempt to do a compare for a wrong index
            if (leftLine < 0 || rightLine < 0
                || leftLine >= diffView.LeftSnapshot.Length
                || rightLine >= diffView.RightSnapshot.Length)
            {
                return null;
            }

            ulong id = diffView.LeftSnapshot.LeftKeys[leftLine];
            ulong id2 = diffView.RightSnapshot.LeftKeys[rightLine];

            //create a unique hashkey from the 2 ids, so we can reuse an existing diff later on, rather than re-creating them all the time (thus gaining efficiency)
            KeyValuePair<ulong, ulong> hash = new KeyValuePair<ulong, ulong>(id, id2);
            // The reversed key finds a result stored when the ids were in the opposite order, so
            // the same pair of lines is not compared twice.
            KeyValuePair<ulong, ulong> hashinv = new KeyValuePair<ulong, ulong>(id2, id);

            bool exists = false;
            if (ShortMatches.TryGetValue(hash, out xMResult))
            {
                exists = true;
            }
            else
                if (ShortMatches.TryGetValue(hashinv, out xMResult))
                {
                    exists = true;
                }
                else
                    if (LongMatches.TryGetValue(hash, out xMResult))
                    {
                        exists = true;
                    }
                    else
                        if (LongMatches.TryGetValue(hashinv, out xMResult))
                        {
                            exists = true;
                        }

            // A reused result may have been built for another pair of line indexes with the same
            // ids, so its cursor lines are reset to the current request.
            if (exists)
            {
                //switch needed if the diff was generated the other way around and reused from the cache
                xMResult.LeftCursorLine = leftLine;
                xMResult.RightCursorLine = rightLine;
                return xMResult;
            }

            if (leftLine >= 0 && rightLine >= 0)
            {
                //create a new result, since we have 2 valid indexes left
                xMResult = new DiffView(diffView.LeftEditor, diffView.RightEditor, null, true);

                // Lengths are taken from the live line buffers while the ids come from the
                // snapshots; the indexes were checked only against the snapshot line counts.
                long delta = diffView.LeftEditor.LineBuffer.GetLineLength(leftLine, true);
                long delta2 = diffView.RightEditor.LineBuffer.GetLineLength(rightLine, true);
                // Example: lengths 999 and 50 give a short entry; 1000 and 5 give a long entry
                // with the wait cursor.
                bool cacheit = delta < 1000 && delta2 < 1000;

                //if calculation takes a long time do an Wait cursor.
                Cursor CrsrSetNormalScope = Cursors.Default;
                if (!cacheit)
                {
                    CrsrSetNormalScope = UiHelper.SetCursor(Cursors.WaitCursor);
                    diffView.LeftEditor.Context.SplitPanel.SetCompareIcon(true);
                    diffView.LeftEditor.Context.SplitPanel.TabsPanel.Refresh();
                }

                // If SetCursorLines throws, the cursor and busy state set above are not restored, since
                // there is no finally block.
                xMResult.SetCursorLines(leftLine, rightLine);

                //restore mouse
                if (!cacheit)
                {
                    UiHelper.SetCursor(CrsrSetNormalScope);
                    diffView.LeftEditor.Context.SplitPanel.SetCompareIcon(false);
                    diffView.LeftEditor.Context.SplitPanel.TabsPanel.Refresh();
                }

                //add it to the matching dict ... empty the short list first, if it exceeds 1000
                if (cacheit)
                {
                    // Clearing happens only when the count is already over 1000, so the store can
                    // hold 1002 entries at most.
                    if (ShortMatches.Count > 1000)
                    {
                        ShortMatches.Clear();
                    }
                    // Add throws if the key is present; the lookups above found no entry under it.
                    ShortMatches.Add(hash, xMResult);
                    return xMResult;
                }
                else
                {
                    LongMatches.Add(hash, xMResult);
                    return xMResult;
                }
            }
            return null;
        }
    }
}
