using System.Collections;
using System.Collections.Generic;

namespace XmlEditor
{
    /// <summary>
    /// A node of a parsed script expression. A node is one of four things: an operator or built-in
    /// (Handler set, applied to the child nodes), a key such as I3, LS0(2), F or SX (Address set,
    /// read from the run state), a literal value, or a reference to another parsed node.
    /// </summary>
    public class ExpressionNode
    {
        private List<ExpressionNode> children;
        private ExpressionNode target;
        private object value;

        public ExpressionNode()
        {
            children = new List<ExpressionNode>();
            Kind = Defaults.None;
            ResultKind = Defaults.None;
            Statement = StatementKind.Empty;
            Index = -1;
            Address = -1;
            JumpTarget = -1;
            SkipTarget = -1;
            BlockEnd = -1;
        }

        /// <summary>
        /// A value kind makes a key node of that kind (the parser then sets Index and Address),
        /// another node makes a reference to it, and anything else is a literal. A literal truth
        /// value is kept as 1 or 0, the form every Boolean takes in the engine.
        /// </summary>
        public ExpressionNode(object value)
            : this()
        {
            if (value is Defaults)
            {
                Kind = (Defaults)value;
                ResultKind = Kind;
            }
            else if (value is ExpressionNode)
            {
                target = (ExpressionNode)value;
                Kind = target.Kind;
                ResultKind = target.ResultKind;
            }
            else
            {
                if (value is bool)
                {
                    value = (bool)value ? 1L : 0L;
                    ResultKind = Defaults.Boolean;
                }
                else if (value is long)
                {
                    ResultKind = Defaults.Integer;
                }
                else if (value is double)
                {
                    ResultKind = Defaults.Double;
                }
                else if (value is string)
                {
                    ResultKind = Defaults.String;
                }
                this.value = value;
            }
        }

        /// <summary>
        /// The operator or built-in applied to the child nodes when the node is evaluated.
        /// </summary>
        public OperatorDelegate Handler { get; set; }

        /// <summary>
        /// The kind of value the node yields; the parser checks operand and argument types by it.
        /// </summary>
        public Defaults ResultKind { get; set; }

        /// <summary>
        /// What the node is: the key kind of a key node, Operator for an operator node.
        /// </summary>
        public Defaults Kind { get; private set; }

        /// <summary>
        /// The control-flow role of a statement node.
        /// </summary>
        public StatementKind Statement { get; set; }

        /// <summary>
        /// The key number of a key node (3 for I3), the element a register key stands for.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Where the run state keeps a key node's value, from ScriptContext.GetAddress.
        /// </summary>
        public int Address { get; set; }

        public int JumpTarget { get; set; }

        public int SkipTarget { get; set; }

        public int BlockEnd { get; set; }

        /// <summary>
        /// Adds a child: an operator delegate becomes the node's handler and makes it an operator
        /// node, and a node is added after the children already there (the arguments of a
        /// built-in, the operands of an operator, the index of a list element).
        /// </summary>
        public object Child
        {
            set
            {
                if (value is OperatorDelegate)
                {
                    Handler = (OperatorDelegate)value;
                    Kind = Defaults.Operator;
                }
                else
                {
                    children.Add(value as ExpressionNode);
                }
            }
        }

        /// <summary>
        /// The child nodes; for a list element the first one gives the element's index.
        /// </summary>
        public List<ExpressionNode> IndexExpressions
        {
            get { return children; }
        }

        public bool IsString
        {
            get { return ResultKind == Defaults.String; }
        }

        /// <summary>
        /// Arithmetic takes doubles, integers and truth values.
        /// </summary>
        public bool IsNumeric
        {
            get { return ResultKind == Defaults.Double || ResultKind == Defaults.Integer || ResultKind == Defaults.Boolean; }
        }

        /// <summary>
        /// Logical operators take truth values, and integers bit by bit.
        /// </summary>
        public bool IsBoolean
        {
            get { return ResultKind == Defaults.Boolean || ResultKind == Defaults.Integer; }
        }

        public bool IsChar
        {
            get { return ResultKind == Defaults.Char; }
        }

        public bool IsList
        {
            get { return ResultKind == Defaults.IntegerList || ResultKind == Defaults.StringList || ResultKind == Defaults.NodeList; }
        }

        /// <summary>
        /// A single value kind: the node stands for one element of its storage list.
        /// </summary>
        private bool IsRegister
        {
            get { return IsNumeric || IsString || IsChar; }
        }

        /// <summary>
        /// Only a key node can take an assignment.
        /// </summary>
        public bool IsAssignable(ScriptContext context)
        {
            return Handler == null && target == null && context.HasAddress(Address);
        }

        /// <summary>
        /// Whether a value of the other node's kind can be stored in this node: the same kind,
        /// numbers and truth values into each other, a number into text, and the selection into a
        /// node or a node list.
        /// </summary>
        public bool IsCompatibleWith(ExpressionNode other)
        {
            if (ResultKind == other.ResultKind)
            {
                return true;
            }
            if (IsNumeric && other.IsNumeric)
            {
                return true;
            }
            if (IsString && other.IsNumeric)
            {
                return true;
            }
            if (other.ResultKind == Defaults.SxKey)
            {
                return ResultKind == Defaults.Node || ResultKind == Defaults.NodeList;
            }
            return false;
        }

        /// <summary>
        /// The node's value in the given run state. A register key gives its own element of the
        /// register list, a list element the item its index names (null outside the list), and a
        /// list key the list itself.
        /// </summary>
        public object Evaluate(ScriptContext context)
        {
            if (Handler != null)
            {
                return Handler(children);
            }
            if (target != null)
            {
                return target.Evaluate(context);
            }
            if (Address < 0)
            {
                return value;
            }
            object storage = GetStorage(context);
            IList list = storage as IList;
            if (list != null && IsRegister)
            {
                int index = Index;
                if (children.Count > 0)
                {
                    object position = children[0].Evaluate(context);
                    if (!(position is long))
                    {
                        return null;
                    }
                    index = (int)(long)position;
                }
                if (index < 0 || index >= list.Count)
                {
                    return null;
                }
                return list[index];
            }
            return storage;
        }

        /// <summary>
        /// Where a key node's value lives (the register list of a register key, the list of a
        /// list key), so that built-ins change the variable itself; any other node gives its
        /// value.
        /// </summary>
        public object GetStorage(ScriptContext context)
        {
            if (Handler == null && target == null && Address >= 0)
            {
                return context.GetStorage(Address);
            }
            return Evaluate(context);
        }
    }
}
