using System.Collections.Generic;

namespace XmlEditor
{
    /// <summary>
    /// An operator or function of the script engine, applied to its argument nodes.
    /// </summary>
    public delegate object OperatorDelegate(List<ExpressionNode> arguments);
}
