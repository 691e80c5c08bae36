/*
 * Pairs a tree node key with the lines that replace that node's lines when blocks are merged.
 */
using System.Collections.Generic;

namespace XmlEditor
{
    public class MergeBlock
    {
        public XmlTreeNode Key;
        public List<Line> Lines;
        public MergeBlock(XmlTreeNode key, List<Line> lines)
        {
            Key = key;
            Lines = lines;
        }
    }
}
