/*
 * Numbered list of merge blocks; IsEmpty is set only in the constructor and is true exactly when
 * the list passed in is null.
 */
using System;
using System.Collections.Generic;

namespace XmlEditor
{
    public class Revision
    {
        public bool IsEmpty;
        public int Index;
        public List<MergeBlock> Blocks;
        public Revision(int index, List<MergeBlock> blocks)
        {
            IsEmpty = blocks == null;
            Index = index;
            Blocks = blocks;
        }
    }
}
