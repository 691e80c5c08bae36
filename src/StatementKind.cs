namespace XmlEditor
{
    /// <summary>
    /// Control-flow role of a script line. MacroEngine names the loop kinds after its keywords:
    /// While starts a loop, Until and Wend end one, Break leaves it.
    /// </summary>
    public enum StatementKind
    {
        Empty,
        If,
        ElseIf,
        Else,
        EndIf,
        Loop,
        EndLoop,
        ExitLoop,
        ContinueLoop,
        While = Loop,
        Until = EndLoop,
        Wend = EndLoop,
        Break = ExitLoop
    }
}
