namespace XmlEditor
{
    /// <summary>
    /// Value kinds of the script language. The value kinds are single bits, so that an argument code
    /// (bit 0 required, the other bits the accepted kinds, see MacroEngine.ExecuteOpcode and
    /// ExpressionParser.ParseArguments) can be tested with an AND; a list kind is its element kind
    /// shifted left by 5, and the Array kinds accept an element or a list. The kinds an
    /// ExecuteOpcode case reports as its output are the owner kinds a property accepts (the parser
    /// tests them against the owner with an AND): Inherited takes the lists, Variadic both search
    /// frames F and T, Array the script's own frame F, Range and the global argument the shared
    /// frame T, Sequence the selection SX. The script files name the kinds each their own way:
    /// those names stand below as aliases.
    /// </summary>
    public enum Defaults
    {
        None = 0,
        Double = 4,
        Integer = 8,
        Boolean = 16,
        String = 32,
        Node = 64,
        Date = 128,
        IntegerList = Integer << 5,
        StringList = String << 5,
        NodeList = Node << 5,
        NumberArray = Integer | IntegerList,
        TextArray = String | StringList,
        AnyArray = Node | NodeList,
        FKey = 1 << 12,
        TKey = 1 << 13,
        SxKey = 1 << 14,
        Operator = 1 << 15,
        Statement = 1 << 17,
        Array = FKey,
        Inherited = IntegerList | StringList | NodeList,
        Variadic = FKey | TKey,
        Range = TKey,
        ItemList = 1 << 22,
        Collection = 1 << 23,
        Sequence = SxKey,

        Undefined = None,
        Unknown = None,
        Bool = Boolean,
        BoolArg = Boolean,
        Long = Integer,
        LongArg = Integer,
        Number = Integer,
        Text = String,
        StringArg = String,
        Char = Node,
        Any = Node,
        NodeArg = Node,
        CharList = NodeList,
        LongList = IntegerList,
        NumberList = IntegerList,
        Numeric = IntegerList,
        TextList = StringList,
        Flag = StringList,
        Mixed = NodeList,
        Selection = SxKey,
        Omitted = TKey,
        GlobalArg = TKey
    }
}
