/*
 * Loads script files, turns each source line into an expression node, links their control-flow
 * jumps and then runs them against the editor's main form. SourceFileCache keeps compiled files
 * keyed by lower-cased path and last write time, and hands out copies that share the cached nodes.
 * A ScriptFile is built by tokenizing its lines, then Compile must run before Execute. Compile
 * first pairs If, ElseIf, Else, EndIf, Loop, EndLoop, ExitLoop and ContinueLoop statements into
 * JumpTarget chains, then uses those chains to set SkipTarget on the last statement of each
 * branch. A child file shares its parent's ScriptContext and MacroEngine, so titles, flags and
 * results belong to the whole run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// Compiled files are stored by position across four parallel lists, so index i in paths,
    /// timestamps, dirtyFlags and files describes one entry, and every add or remove must touch all
    /// four lists together.
    /// </summary>
    internal class SourceFileCache
    {
        private MainForm form;
        private List<string> paths;
        private List<DateTime> timestamps;
        private List<bool> dirtyFlags;
        private List<ScriptFile> files;

        public SourceFileCache(MainForm mainForm)
        {
            form = mainForm;
            paths = new List<string>();
            timestamps = new List<DateTime>();
            dirtyFlags = new List<bool>();
            files = new List<ScriptFile>();
        }
        ~SourceFileCache()
        {
            paths = null;
            timestamps = null;
            dirtyFlags = null;
            files = null;
        }
        /// <summary>
        /// Flags every entry for a fresh disk check on its next load and clears each file's macro
        /// cache, then has the form rebuild its tree. Entries are kept, so a file whose write time
        /// has not changed is still served from the cache.
        /// </summary>
        public void MarkAllDirty()
        {
            for (int index = 0; index < dirtyFlags.Count; index++)
            {
                dirtyFlags[index] = true;
                files[index].scope.ClearCache();
            }
            form.PopulateTree();
        }
        /// <summary>
        /// Compiles text that is not read from disk and does not store it in the cache. It returns
        /// null with the failing result when tokenizing or compiling fails.
        /// </summary>
        public ScriptFile LoadFromText(string path, string text, ScriptFile parent, out NodeBuilder result)
        {
            ScriptFile file = new ScriptFile(form, parent, path, text, out result);
            if (!result.Success)
            {
                return null;
            }
            result = file.Compile();
            if (!result.Success)
            {
                return null;
            }
            return file;
        }
        /// <summary>
        /// Returns a compiled file for the path, reusing a cached one when the entry is clean or
        /// its write time is unchanged. Otherwise it reads the file from disk, compiles it and
        /// appends a new cache entry. On failure it returns null and result holds the errors.
        /// </summary>
        public ScriptFile LoadFile(string path, ScriptFile parent, out NodeBuilder result)
        {
            // Lookups ignore case, so "Main.TXT" and "main.txt" share one cache entry.
            string key = path.ToLowerInvariant();
            int index = paths.IndexOf(key);
            // A clean cached path skips the existence check. A file deleted after caching is
            // still served from the cache until it is marked dirty.
            if ((index < 0 || dirtyFlags[index]) && !File.Exists(path))
            {
                result = new NodeBuilder(path);
                result.AddError("File " + path + " not found");
                return null;
            }
            // A clean entry reuses its stored time, so the comparison below can only fail for a
            // missing or dirty entry. A dirty entry has its flag cleared here, before the times
            // are compared.
            DateTime lastWrite;
            if (index < 0 || dirtyFlags[index])
            {
                lastWrite = File.GetLastWriteTimeUtc(path);
                if (index >= 0)
                {
                    dirtyFlags[index] = false;
                }
            }
            else
            {
                lastWrite = timestamps[index];
            }
            if (index >= 0)
            {
                // The file changed on disk since it was cached, so its entry is dropped from all
                // four lists and the path is treated as uncached.
                if (lastWrite != timestamps[index])
                {
                    paths.RemoveAt(index);
                    files.RemoveAt(index);
                    timestamps.RemoveAt(index);
                    dirtyFlags.RemoveAt(index);
                    index = -1;
                }
            }
            ScriptFile file;
            // A cache hit returns a copy that shares the cached nodes, context and macro engine.
            // The result is a fresh NodeBuilder for the path.
            if (index >= 0)
            {
                result = new NodeBuilder(path);
                file = new ScriptFile(files[index]);
                if (parent != null)
                {
                    // A file included from another script runs in the caller's context, so the
                    // copy and the shared macro engine are pointed at the parent's context.
                    if (parent.context != file.context)
                    {
                        file.context = parent.context;
                        file.scope.Context = parent.context;
                    }
                }
                return file;
            }
            // Passing null text makes the constructor read the lines from disk.
            file = new ScriptFile(form, parent, path, null, out result);
            if (!result.Success)
            {
                return null;
            }
            result = file.Compile();
            if (!result.Success)
            {
                return null;
            }
            // Only a file that tokenizes and compiles without errors is cached. The write time
            // read above is stored with it.
            paths.Add(key);
            files.Add(file);
            timestamps.Add(lastWrite);
            dirtyFlags.Add(false);
            return file;
        }
    }
    /// <summary>
    /// Holds one script as a list of parsed statements, one per source line, and runs them with a
    /// program counter that follows JumpTarget and SkipTarget links.
    /// </summary>
    internal class ScriptFile
    {
        private string filePath;
        private MainForm form;
        /// <summary>
        /// Shared with the parent file when there is one, so flags such as Aborted or Returning,
        /// the result and the title are seen by every file in the run.
        /// </summary>
        internal ScriptContext context;
        private ScriptFile parent;
        /// <summary>
        /// The macro engine is shared the same way as the context. Its Frame field is set to
        /// whichever ScriptFile was constructed or copied most recently.
        /// </summary>
        internal MacroEngine scope;
        private ExpressionParser parser;
        /// <summary>
        /// nodes[i] holds line i + 1, and an entry may be null. Error line numbers are therefore
        /// the node index plus one.
        /// </summary>
        private List<ExpressionNode> nodes;

        /// <summary>
        /// Tokenizes the given text, or the file's lines from disk when text is null, into one node
        /// per line. result reports the first tokenizer error, or an unfinished continuation at the
        /// end. On error the node list stays partial, and Compile must not be called.
        /// </summary>
        public ScriptFile(MainForm mainForm, ScriptFile parentFile, string path, string text, out NodeBuilder result) 
        {
            form = mainForm;
            parent = parentFile;
            filePath = path;
            // A root file starts a new context titled with its file name and based in its
            // directory. A child reuses the parent's context and engine and becomes the engine's
            // current frame.
            if (parentFile == null)
            {
                context = new ScriptContext();
                context.Title = System.IO.Path.GetFileName(filePath);
                context.BaseDirectory = System.IO.Path.GetDirectoryName(filePath);
                scope = new MacroEngine(context, form, this);
            }
            else
            {
                context = parentFile.context;
                scope = parentFile.scope;
                scope.Frame = this;
            }
            parser = new ExpressionParser(scope);
            nodes = new List<ExpressionNode>();
            result = new NodeBuilder(filePath);
            List<string> lines = new List<string>();
            if (text == null)
            {
                lines.AddRange(File.ReadAllLines(filePath));
            }
            else
            {
                // "\r\n" is listed first, so a Windows line break splits once and does not leave
                // an empty line behind.
                lines.AddRange(text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None));
            }
            int lineNumber = 1;
            int continuationStart = -1;
            bool continued = false;
            foreach (string line in lines)
            {
                ExpressionNode node = parser.Tokenize(filePath, line, lineNumber, out result, ref continued);
                if (!result.Success)
                {
                    // Stops at the first line the tokenizer rejects, returning that line's error
                    // result.
                    return;
                }
                if (!continued)
                {
                    continuationStart = -1;
                }
                else if (continuationStart < 0)
                {
                    continuationStart = lineNumber;
                }
                nodes.Add(node);
                lineNumber++;
            }
            // The last line still expects a continuation, so an error is reported at the line
            // where that run began.
            if (continued)
            {
                result.AddLineError(UiHelper.Decode(new byte[] { 135, 188, 166, 183, 160, 191, 187, 188, 179, 166, 183, 182, 242, 177, 189, 191,191, 183, 188, 166, 242, 255, 242, 191, 187, 161, 161, 187, 188, 181, 242, 248, 253,242, 180, 189, 160, 242, 253, 248, 242, 189, 188, 242, 190, 187, 188, 183, 242 }, 210), continuationStart);
            }
        }
        /// <summary>
        /// Makes a runnable copy of a cached file. The new list holds the same node objects, so
        /// jump links set by Compile are shared with the cached file. The parser is left null, so
        /// this copy is only for running and cannot tokenize.
        /// </summary>
        public ScriptFile(ScriptFile source)
        {
            form = source.form;
            parent = source.parent;
            filePath = source.filePath;
            context = source.context;
            context.Title = source.context.Title;
            context.BaseDirectory = source.context.BaseDirectory;
            scope = source.scope;
            parser = null;
            scope.Frame = this;
            nodes = new List<ExpressionNode>(source.nodes);
        }
        ~ScriptFile()
        {
            context = null;
            scope = null;
            parser = null;
        }
        public int StatementCount
        {
            get
            {
                return nodes.Count;
            }
        }
        /// <summary>
        /// Comes from the shared context, so a child file reports its root file's name.
        /// </summary>
        public string Title
        {
            get
            {
                return context.Title;
            }
        }
        public string Path
        {
            get
            {
                return filePath;
            }
        }
        /// <summary>
        /// Makes one pass with a stack per statement kind and reports the first unbalanced or
        /// misplaced block statement. Each If is linked to its first ElseIf, Else or EndIf, each
        /// branch to the next one, and the last branch to EndIf. EndIf points back to its If. Loop
        /// and EndLoop point at each other. ExitLoop targets the line after EndLoop, and
        /// ContinueLoop targets EndLoop.
        /// </summary>
        private NodeBuilder CheckBlocks()
        {
            int count = StatementCount;
            Stack<int> ifStack = new Stack<int>();
            Stack<int> elseIfStack = new Stack<int>();
            Stack<int> elseStack = new Stack<int>();
            Stack<int> loopStack = new Stack<int>();
            Stack<int> exitStack = new Stack<int>();
            Stack<int> continueStack = new Stack<int>();
            NodeBuilder result = new NodeBuilder(filePath);
            for (int index = 0; index < count; index++)
            {
                // Null entries take part in no block, but they keep their slots so indexes still
                // match line numbers.
                if (nodes[index] != null)
                {
                    StatementKind kind = nodes[index].Statement;
                    switch (kind)
                    {
                        case StatementKind.Empty:
                            {
                                break;
                            }
                        case StatementKind.If:
                            {
                                ifStack.Push(index);
                                break;
                            }
                        // Inner blocks have already popped their own ElseIf and Else entries, so
                        // any entry still above ifIndex belongs to this If. For example, with If
                        // 0, ElseIf 2, ElseIf 4, Else 6 and EndIf 8, the result is the chain
                        // 0→2→4→6→8.
                        case StatementKind.EndIf:
                            {
                                if (ifStack.Count <= 0)
                                {
                                    result.AddLineError(UiHelper.Decode(new byte[] { 53, 30, 20, 57, 22, 80, 7, 25, 4, 24, 31, 5, 4, 80, 25, 22,80, 31, 30, 80, 28, 25, 30, 21, 80 }, 112), index + 1);
                                    return result;
                                }
                                int ifIndex = ifStack.Pop();
                                int endIndex = index;
                                nodes[ifIndex].JumpTarget = endIndex;
                                nodes[ifIndex].BlockEnd = endIndex;
                                nodes[endIndex].JumpTarget = ifIndex;
                                int nextBranch = endIndex;
                                int lastElseIf = -1;
                                // ElseIfs pop from last to first. Each one points to the branch
                                // after it, and the If keeps being overwritten until it points at
                                // the first ElseIf. lastElseIf keeps the first one popped, which
                                // is the last ElseIf in the source.
                                while (elseIfStack.Count > 0 && elseIfStack.Peek() > ifIndex)
                                {
                                    int elseIfIndex = elseIfStack.Pop();
                                    nodes[ifIndex].JumpTarget = elseIfIndex;
                                    nodes[elseIfIndex].JumpTarget = nextBranch;
                                    nodes[elseIfIndex].BlockEnd = endIndex;
                                    nextBranch = elseIfIndex;
                                    if (lastElseIf < 0)
                                    {
                                        lastElseIf = elseIfIndex;
                                    }
                                }
                                // An Else lying between this If and its EndIf becomes the final
                                // branch. The If or the last ElseIf is redirected to it, and the
                                // Else itself jumps to EndIf.
                                if (elseStack.Count > 0)
                                {
                                    int elseIndex = elseStack.Peek();
                                    if (ifIndex < elseIndex && elseIndex < endIndex)
                                    {
                                        elseStack.Pop();
                                        if (nodes[ifIndex].JumpTarget == endIndex)
                                        {
                                            nodes[ifIndex].JumpTarget = elseIndex;
                                        }
                                        if (lastElseIf >= 0)
                                        {
                                            nodes[lastElseIf].JumpTarget = elseIndex;
                                        }
                                        nodes[elseIndex].JumpTarget = endIndex;
                                        nodes[elseIndex].BlockEnd = endIndex;
                                    }
                                    // A second Else inside the same If is still on the stack after
                                    // the first has been popped, and it is reported at its own
                                    // line.
                                    if (elseStack.Count > 0)
                                    {
                                        elseIndex = elseStack.Peek();
                                        if (ifIndex < elseIndex && elseIndex < endIndex)
                                        {
                                            result.AddLineError(UiHelper.Decode(new byte[] { 129, 176, 181, 169, 172, 166, 164, 177, 160, 161, 229, 160, 169, 182, 160, 229,170, 171, 229, 169, 172, 171, 160, 229 }, 197), elseIndex + 1);
                                            return result;
                                        }
                                    }
                                }
                                break;
                            }
                        case StatementKind.Else:
                            {
                                // Else and ElseIf are only accepted while some If is open. Which
                                // If they belong to is decided later, at its EndIf.
                                if (ifStack.Count <= 0)
                                {
                                    result.AddLineError(UiHelper.Decode(new byte[] { 46, 7, 24, 14, 75, 28, 2, 31, 3, 4, 30, 31, 75, 2, 13, 75,4, 5, 75, 7, 2, 5, 14, 75 }, 107), index + 1);
                                    return result;
                                }
                                elseStack.Push(index);
                                break;
                            }
                        case StatementKind.ElseIf:
                            {
                                if (ifStack.Count <= 0)
                                {
                                    result.AddLineError(UiHelper.Decode(new byte[] { 132, 173, 178, 164, 136, 167, 225, 182, 168, 181, 169, 174, 180, 181, 225,168, 167, 225, 174, 175, 225, 173, 168, 175, 164, 225 }, 193), index + 1);
                                    return result;
                                }
                                elseIfStack.Push(index);
                                break;
                            }
                        case StatementKind.Loop:
                            {
                                loopStack.Push(index);
                                break;
                            }
                        // Any ExitLoop or ContinueLoop above loopStart on its stack belongs to
                        // this loop, because inner loops have already popped theirs.
                        case StatementKind.EndLoop:
                            {
                                if (loopStack.Count <= 0)
                                {
                                    result.AddLineError(UiHelper.Decode(new byte[] { 6, 45, 39, 15, 44, 44, 51, 99, 52, 42, 55, 43, 44, 54, 55, 99,47, 44, 44, 51, 99, 44, 45, 99, 47, 42, 45, 38, 99 }, 67), index + 1);
                                    return result;
                                }
                                int loopStart = loopStack.Pop();
                                int loopEnd = index;
                                nodes[loopStart].JumpTarget = loopEnd;
                                nodes[loopEnd].JumpTarget = loopStart;
                                while (exitStack.Count > 0 && exitStack.Peek() > loopStart)
                                {
                                    int exitIndex = exitStack.Pop();
                                    // Exit resumes at the statement after EndLoop, so the loop's
                                    // repeat test is not evaluated.
                                    nodes[exitIndex].JumpTarget = loopEnd + 1;
                                }
                                while (continueStack.Count > 0 && continueStack.Peek() > loopStart)
                                {
                                    int continueIndex = continueStack.Pop();
                                    // Continue lands on EndLoop, so the repeat test decides
                                    // whether to go back to Loop.
                                    nodes[continueIndex].JumpTarget = loopEnd;
                                }
                                break;
                            }
                        case StatementKind.ExitLoop:
                            {
                                if (loopStack.Count <= 0)
                                {
                                    result.AddLineError(UiHelper.Decode(new byte[] { 232, 216, 207, 203, 193, 138, 221, 195, 222, 194, 197, 223, 222, 138,198, 197, 197, 218, 138, 197, 196, 138, 198, 195, 196, 207, 138 }, 170), index + 1);
                                    return result;
                                }
                                exitStack.Push(index);
                                break;
                            }
                        case StatementKind.ContinueLoop:
                            {
                                if (loopStack.Count <= 0)
                                {
                                    result.AddLineError(UiHelper.Decode(new byte[] { 43, 7, 6, 28, 1, 6, 29, 13, 72, 31, 1, 28, 0, 7, 29, 28,72, 4, 7, 7, 24, 72, 7, 6, 72, 4, 1, 6, 13, 72 }, 104), index + 1);
                                    return result;
                                }
                                continueStack.Push(index);
                                break;
                            }
                    }
                }
            }
            // Statements still open after the pass are reported in this order of kinds. Within a
            // kind, the latest unclosed one is reported.
            if (ifStack.Count > 0)
            {
                result.AddLineError(UiHelper.Decode(new byte[] { 7, 40, 110, 57, 39, 58, 38, 33, 59, 58, 110, 11, 32, 42, 7, 40, 110,33, 32, 110, 34, 39, 32, 43, 110 }, 78), ifStack.Peek() + 1);
                return result;
            }
            if (elseStack.Count > 0)
            {
                result.AddLineError(UiHelper.Decode(new byte[] { 114, 91, 68, 82, 23, 64, 94, 67, 95, 88, 66, 67, 23, 94, 81, 26, 82, 89, 83, 94, 81,23, 88, 89, 23, 91, 94, 89, 82, 23 }, 55), elseStack.Peek() + 1);
                return result;
            }
            if (elseIfStack.Count > 0)
            {
                result.AddLineError(UiHelper.Decode(new byte[] { 167, 142, 145, 135, 171, 132, 194, 149, 139, 150, 138, 141, 151, 150, 194,139, 132, 207, 135, 140, 134, 139, 132, 194, 141, 140, 194, 142, 139, 140, 135, 194 }, 226), elseIfStack.Peek() + 1);
                return result;
            }
            if (loopStack.Count > 0)
            {
                result.AddLineError(UiHelper.Decode(new byte[] { 202, 233, 233, 246, 166, 241, 239, 242, 238, 233, 243, 242, 166,195, 232, 226, 202, 233, 233, 246, 166, 233, 232, 166, 234, 239, 232, 227, 166 }, 134), loopStack.Peek() + 1);
                return result;
            }
            if (exitStack.Count > 0)
            {
                result.AddLineError(UiHelper.Decode(new byte[] { 29, 45, 58, 62, 52, 127, 40, 54, 43, 55, 48, 42, 43, 127, 51, 48,48, 47, 114, 58, 49, 59, 51, 48, 48, 47, 127, 48, 49, 127, 51, 54, 49, 58, 127 }, 95), exitStack.Peek() + 1);
                return result;
            }
            if (continueStack.Count > 0)
            {
                result.AddLineError(UiHelper.Decode(new byte[] { 177, 157, 156, 134, 155, 156, 135, 151, 210, 133, 155, 134, 154, 157, 135, 134,210, 158, 157, 157, 130, 223, 151, 156, 150, 158, 157, 157, 130, 210, 157, 156, 210, 158, 155, 156, 151, 210 }, 242), continueStack.Peek() + 1);
                return result;
            }
            return result;
        }
        /// <summary>
        /// Follows the If→ElseIf→Else→EndIf chain built by CheckBlocks until it reaches the EndIf.
        /// It depends on CheckBlocks having succeeded, or the walk may not end.
        /// </summary>
        private int FindEndIf(int ifIndex)
        {
            int current = nodes[ifIndex].JumpTarget;
            for (; nodes[current].Statement != StatementKind.EndIf; current = nodes[current].JumpTarget)
            {
            }
            return current;
        }
        /// <summary>
        /// Walks the statements strictly between start and end at one nesting level and recurses
        /// into nested If and Loop blocks. Before each Else or ElseIf, it sets SkipTarget = end on
        /// the last statement of the branch before it. It returns the index of the first statement
        /// that breaks nesting, or -1.
        /// </summary>
        private int LinkBlocks(int start, int end)
        {
            // previous is the last statement handled at this level. After a nested block it is
            // that block's EndIf or EndLoop, and when a branch is empty it is start itself. For
            // example, with If 0 and Else 1, the If gets SkipTarget = end, so a true test jumps
            // straight past the Else.
            int previous = start;
            bool elseSeen = false;
            for (int index = start + 1; index < end; index++)
            {
                ExpressionNode node = nodes[index];
                if (node != null)
                {
                    StatementKind kind = node.Statement;
                    switch (kind)
                    {
                        case StatementKind.Else:
                            {
                                nodes[previous].SkipTarget = end;
                                elseSeen = true;
                                break;
                            }
                        case StatementKind.ElseIf:
                            {
                                // An ElseIf after an Else in the same block is reported at the
                                // ElseIf's line.
                                if (elseSeen)
                                {
                                    return index;
                                }
                                nodes[previous].SkipTarget = end;
                                break;
                            }
                        case StatementKind.If:
                            {
                                // A nested If whose EndIf lies past this block's end crosses a
                                // block boundary, and the If is reported.
                                int endIf = FindEndIf(index);
                                if (endIf > end)
                                {
                                    return index;
                                }
                                int nestedError = LinkBlocks(index, endIf);
                                if (nestedError >= 0)
                                {
                                    return nestedError;
                                }
                                // Resumes after the nested block, and previous becomes the EndIf.
                                index = endIf;
                                break;
                            }
                        case StatementKind.Loop:
                            {
                                // The Loop's JumpTarget is its EndLoop. A nested loop that ends
                                // outside this block is reported at the Loop line.
                                int loopEnd = nodes[index].JumpTarget;
                                if (loopEnd > end)
                                {
                                    return index;
                                }
                                int nestedError = LinkBlocks(index, loopEnd);
                                if (nestedError >= 0)
                                {
                                    return nestedError;
                                }
                                index = loopEnd;
                                break;
                            }
                    }
                    previous = index;
                }
            }
            return -1;
        }
        /// <summary>
        /// Runs LinkBlocks over the whole file, using -1 and StatementCount as bounds so the outer
        /// level needs no enclosing statement. It then picks the message from the kind of statement
        /// that broke nesting: If, ElseIf, or anything else, which in practice is a Loop.
        /// </summary>
        private NodeBuilder CheckNesting()
        {
            NodeBuilder result = new NodeBuilder(filePath);
            int errorIndex = LinkBlocks(-1, StatementCount);
            if (errorIndex >= 0)
            {
                if (nodes[errorIndex].Statement == StatementKind.If)
                {
                    result.AddLineError(UiHelper.Decode(new byte[] { 141, 227, 204, 141, 138, 197, 196, 138, 198, 195, 196, 207, 138 }, 170), errorIndex + 1, UiHelper.Decode(new byte[] { 180, 249, 225, 231, 224, 180, 246, 241, 180, 241, 250, 240, 241, 240, 180, 253,250, 231, 253, 240, 241, 180, 248, 251, 251, 228, 185, 241, 250, 240, 248, 251, 251, 228 }, 148));
                    return result;
                }
                if (nodes[errorIndex].Statement == StatementKind.ElseIf)
                {
                    result.AddLineError(UiHelper.Decode(new byte[] { 87, 53, 28, 3, 21, 57, 22, 87, 80, 17, 22, 4, 21, 2, 80, 87,21, 28, 3, 21, 87, 80, 31, 30, 80, 28, 25, 30, 21, 80 }, 112), errorIndex + 1);
                    return result;
                }
                result.AddLineError(UiHelper.Decode(new byte[] { 41, 66, 97, 97, 126, 41, 46, 97, 96, 46, 98, 103, 96, 107, 46 }, 14), errorIndex + 1, UiHelper.Decode(new byte[] { 115, 62, 38, 32, 39, 115, 49,54, 115, 54, 61, 55, 54, 55, 115, 58, 61, 32, 58, 55, 54, 115, 58, 53, 126, 54, 61, 55, 58,53 }, 83));
                return result;
            }
            return result;
        }
        /// <summary>
        /// Runs the two checks in this order, because LinkBlocks follows JumpTargets that only
        /// CheckBlocks sets. It returns the first failing result, or the nesting result when both
        /// pass.
        /// </summary>
        public NodeBuilder Compile()
        {
            NodeBuilder result = CheckBlocks();
            if (!result.Success)
            {
                return result;
            }
            result = CheckNesting();
            if (!result.Success)
            {
                return result;
            }
            return result;
        }
        /// <summary>
        /// Resets the shared run flags and stores the arguments, but does not run anything.
        /// Execute's loop clears only Returning itself, so a flag left over from a previous run
        /// would end the next run after its first statement unless it is reset here.
        /// </summary>
        public void RunScript(string[] arguments)
        {
            context.Aborted = false;
            context.Exited = false;
            context.Returning = false;
            context.Stopped = false;
            context.Suspended = false;
            context.Result = null;
            context.CloseRequested = false;
            context.Silent = false;
            context.SetArguments(arguments);
        }
        /// <summary>
        /// Runs the statements from the first line until the index leaves the list or a context
        /// flag ends the run, then returns the context result. Only the root file, which has no
        /// parent, changes the form's state for the run and restores it afterwards.
        /// </summary>
        public NodeBuilder Execute()
        {
            int statementCounter = 0;
            int count = StatementCount;
            int index = 0;
            bool evaluate = true;
            bool maximizeBox = true;
            string formText = "";
            Cursor previousCursor = null;
            // The undo settings are saved here and written back after the loop, whether or not
            // this file is the root.
            bool undoEnabled = form.DocumentSettingsValue.UseUndo;
            bool trackChanges = form.DocumentSettingsValue.UseUndoText;
            // A root run disables undo and maximizing, clears focus, adds text to the window
            // title, starts the refresh timer, shows a wait cursor and clears any earlier cancel
            // request before the context begins the run.
            if (parent == null)
            {
                form.IsAborted = true;
                form.DocumentSettingsValue.UseUndo = false;
                maximizeBox = form.MaximizeBox;
                form.MaximizeBox = false;
                form.ActiveControl = null;
                formText = form.Text;
                form.Text += UiHelper.Decode(new byte[] { 119, 122, 119 }, 87) + TableConstants.SixthDecodedText;
                form.RefreshTimer.Start();
                previousCursor = UiHelper.SetCursor(System.Windows.Forms.Cursors.WaitCursor);
                form.CancelRequested = false;
                UiHelper.GetAsyncKeyState(27);
                context.BeginRun();
            }
            while (index >= 0 && index < count)
            {
                ExpressionNode node = nodes[index];
                // An empty slot moves on to the next line and turns evaluation back on.
                if (node == null)
                {
                    index++;
                    evaluate = true;
                    continue;
                }
                // When evaluate is false the node is not run, and its value is 0L, which reads as
                // false. A loop whose Loop test fails therefore lands on EndLoop without
                // evaluating it and leaves at once.
                object value = evaluate ? node.Evaluate(context) : 0L;
                // Unhooks the save prompt and closes the form, returning at once and skipping the
                // restore steps below.
                if (context.CloseRequested)
                {
                    form.FormClosing -= form.ConfirmSaveOnClose;
                    form.Close();
                    return context.Result;
                }
                statementCounter++;
                // Every tenth statement counted, the engine is asked whether to abort, with the
                // file name and the one-based line. A yes marks the run aborted.
                if (statementCounter == 10)
                {
                    if (scope.ConfirmAbort(System.IO.Path.GetFileName(filePath), index + 1))
                    {
                        context.Aborted = true;
                    }
                    statementCounter = 0;
                }
                // Only the root file shows the abort message. In every case, setting index to
                // count ends this loop.
                if (context.Aborted)
                {
                    if (parent == null)
                    {
                        UiHelper.ShowMessage(UiHelper.Decode(new byte[] { 127, 79, 94, 69, 92, 88, 12, 68, 77, 95, 12, 78, 73, 73, 66, 12, 79, 77, 66, 79, 73, 64, 64, 73, 72,12, 78, 85, 12, 88, 68, 73, 12, 89, 95, 73, 94 }, 44));
                    }
                    index = count;
                }
                else if (context.Exited)
                {
                    index = count;
                }
                else if (context.Stopped)
                {
                    index = count;
                }
                else if (context.Returning)
                {
                    context.Returning = false;
                    index = count;
                }
                else
                {
                    evaluate = true;
                    // A statement with SkipTarget is the last one in a branch that has just run.
                    // It jumps to the block end unless it is an If or ElseIf whose test failed, an
                    // EndLoop that repeats, or an ExitLoop or ContinueLoop; those still need their
                    // normal jump.
                    if (node.SkipTarget >= 0)
                    {
                        bool skip = node.Statement != StatementKind.ExitLoop && node.Statement != StatementKind.ContinueLoop;
                        // Only a non-zero long counts as true. An int 1, a string or null all
                        // count as false.
                        bool isTrue = value is long && (long)value != 0L;
                        if (isTrue)
                        {
                            if (node.Statement == StatementKind.EndLoop)
                            {
                                skip = false;
                            }
                        }
                        else if (node.Statement == StatementKind.If || node.Statement == StatementKind.ElseIf)
                        {
                            skip = false;
                        }
                        if (skip)
                        {
                            index = node.SkipTarget;
                            continue;
                        }
                    }
                    StatementKind kind = node.Statement;
                    switch (kind)
                    {
                        // ExitLoop goes past its EndLoop, and ContinueLoop goes to its EndLoop,
                        // using targets set by CheckBlocks.
                        case StatementKind.ExitLoop:
                        case StatementKind.ContinueLoop:
                            {
                                index = node.JumpTarget;
                                break;
                            }
                        // A false Loop test jumps to EndLoop with evaluation turned off. EndLoop
                        // then sees 0L and falls through, or follows its SkipTarget.
                        case StatementKind.Loop:
                            {
                                bool loopCondition = value is long && (long)value != 0L;
                                if (!loopCondition)
                                {
                                    index = node.JumpTarget;
                                    evaluate = false;
                                }
                                else
                                {
                                    index++;
                                }
                                break;
                            }
                        // A false test moves on to the next ElseIf, Else or EndIf in the chain. A
                        // true test enters the branch.
                        case StatementKind.If:
                            {
                                bool ifCondition = value is long && (long)value != 0L;
                                if (!ifCondition)
                                {
                                    index = node.JumpTarget;
                                }
                                else
                                {
                                    index++;
                                }
                                break;
                            }
                        // A true EndLoop value goes back to the Loop statement, which evaluates
                        // its own test again before the body repeats.
                        case StatementKind.EndLoop:
                            {
                                bool repeat = value is long && (long)value != 0L;
                                if (repeat)
                                {
                                    index = node.JumpTarget;
                                }
                                else
                                {
                                    index++;
                                }
                                break;
                            }
                        case StatementKind.ElseIf:
                            {
                                bool elseIfCondition = value is long && (long)value != 0L;
                                if (!elseIfCondition)
                                {
                                    index = node.JumpTarget;
                                }
                                else
                                {
                                    index++;
                                }
                                break;
                            }
                        // Else and EndIf also land here and simply step forward. Else is reached
                        // only through a failed test, because a finished branch skips to EndIf
                        // first.
                        default:
                            {
                                index++;
                                break;
                            }
                    }
                }
            }
            // Puts back the cursor, timer, maximize box, undo settings, title and abort state that
            // the root run changed before the loop.
            if (parent == null)
            {
                if (previousCursor != null)
                {
                    UiHelper.SetCursor(previousCursor);
                }
                form.RefreshTimer.Stop();
                form.MaximizeBox = maximizeBox;
                form.DocumentSettingsValue.UseUndo = undoEnabled;
                form.DocumentSettingsValue.UseUndoText = trackChanges;
                form.Text = formText;
                form.IsAborted = false;
            }
            return context.Result;
        }
    }
}
