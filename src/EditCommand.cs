namespace XmlEditor
{
    /// <summary>
    /// Commands the ScriptRecorder records. EditFinished is EndEdit, InsertTable is AddRangeLine,
    /// Outline is AddCallLine (a negated order with optional nodes) and KeyStroke is AddSwitchLine
    /// (a name and three numbers), under the names their callers use. The other commands after
    /// AddIndexedLine reach no branch of RecordAction, so nothing is recorded for them.
    /// </summary>
    public enum EditCommand
    {
        None2,
        EndEdit,
        AddSetSizeLine,
        AddLoadLine,
        AddMoveLine,
        AddTypeLine,
        AddClearLine,
        AddReturnLine,
        AddSwitchLine,
        AddCallLine,
        AddPendingLines,
        AddTextLine,
        AddRowLine,
        MoveNode,
        AddRangeLine,
        AddColumnLine,
        AddLevelLine,
        AddModeLine,
        AddEndLine,
        AddSortLine,
        AddNestedLine,
        AddIdLine,
        AddPairLine,
        AddKeyLine,
        AddPointLine,
        AddRefreshLine,
        AddResetLine,
        AddHandleLine,
        ClickAction,
        RenameAction,
        RemoveAction,
        AddCountLine,
        AddTrackedLine,
        AddTrackedDataLine,
        AddTrackedSelectLine,
        AddNamedLine,
        AddSkippedLine,
        AddIndexedLine,
        MoveLines,
        MoveCells,
        CopyText,
        CopySelection,
        Cut,
        DeleteCells,
        DeleteSelection,
        Format,
        InsertText,
        OpenToolWindow,
        EditFinished = EndEdit,
        InsertTable = AddRangeLine,
        Outline = AddCallLine,
        KeyStroke = AddSwitchLine
    }
}
