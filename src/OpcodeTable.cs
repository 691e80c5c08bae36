using System.Collections.Generic;

namespace XmlEditor
{
    /// <summary>
    /// The opcode of each built-in, in the order of MacroEngine.FunctionNames: the parser finds a
    /// name's index there, and MacroEngine.ExecuteOpcode switches on the opcode this table gives
    /// for it. Like the names, the table is not held here, so it starts empty.
    /// </summary>
    internal static class OpcodeTable
    {
        private static readonly List<int> opcodes = new List<int>();

        /// <summary>
        /// The opcode of the built-in at index, or -1, which no ExecuteOpcode case takes.
        /// </summary>
        internal static int Resolve(int index)
        {
            return (index >= 0 && index < opcodes.Count) ? opcodes[index] : -1;
        }
    }
}
