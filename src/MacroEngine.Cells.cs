/*
 * Built-in macro functions that read and change cells of grouped XML rows, manage list and text
 * variables, convert values and drive the active grid editor. Each function takes its arguments as
 * unevaluated ExpressionNode items. It evaluates them against Context with Evaluate, or with
 * GetStorage when it must change the variable itself rather than a copy of its value. Values move
 * between the engine's types (long, double, string, bool, XmlTreeNode and lists of these) through
 * ConvertTo. Truth and success are returned as long 1 or 0 rather than bool. Several functions
 * move through grid state in order: expand and rebuild the grid, refresh the table view, clear the
 * current cell, then select or set bounds.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;

namespace XmlEditor
{
    internal partial class MacroEngine
    {
        private XmlTreeNode ResolveCell(List<ExpressionNode> args)
        {
            if (HasArguments(args, 3))
            {
                ExpressionNode expression1 = args[0];
                Object expression1_Value = expression1.Evaluate(Context);

                XmlTreeNode RowOrParagraph = expression1_Value as XmlTreeNode;
                if ((RowOrParagraph != null) && RowOrParagraph.IsInGroup && (RowOrParagraph.Group != null))
                {
                    Object expression_I_Value = args[1].Evaluate(Context);
                    // Starts at -1 so that an unconvertible index still fails the range check
                    // below.
                    long I = -1;
                    if (expression_I_Value is long)
                    {
                        I = (long)expression_I_Value;
                    }
                    else
                    {
                        // Non-long values go through ConvertTo, so a double 2.9 becomes 2 and the
                        // string "abc" becomes 0.
                        I = (long)ConvertTo(Defaults.Long, expression_I_Value);
                    }

                    Object expression_J_Value = args[2].Evaluate(Context);
                    string ix = "";
                    long J = -1;
                    if (expression_J_Value is string)
                    {
                        ix = expression_J_Value as string;
                        // A leading "@" is removed, and its presence is passed to IndexOf as the
                        // second argument.
                        bool lxiLowerStr = ix.StartsWith("@");
                        if (lxiLowerStr)
                        {
                            ix = ix.Remove(0, 1);
                        }

                        J = RowOrParagraph.Group.IndexOf(ix, lxiLowerStr);
                    }
                    else
                    {
                        J = (long)ConvertTo(Defaults.Long, expression_J_Value);
                    }

                    // Row indices are checked against the member count and column indices against
                    // ColumnCount, so an unknown column name (a negative IndexOf result) gives
                    // null instead of an indexing error.
                    if ((I < 0) || (I >= RowOrParagraph.Group.Count))
                    {
                        return null;
                    }
                    if ((J < 0) || (J >= RowOrParagraph.Group.ColumnCount))
                    {
                        return null;
                    }

                    XmlTreeNode RowOrParagraphItem = RowOrParagraph.Group.Members[(int)I];
                    return RowOrParagraphItem.FindChildByValue((int)J);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the content of a row item's first unwrapped child. When that child is a text
        /// marker, the text marker's first child is returned instead, so callers get the text node
        /// rather than its wrapper. Returns null for non-nodes and for items with no child.
        /// </summary>
        private object ReadCell(List<ExpressionNode> args)
        {
            if (HasArguments(args, 1))
            {
                ExpressionNode expression1 = args[0];
                Object expression1_Value = expression1.Evaluate(Context);

                XmlTreeNode RowOrParagraphItem = expression1_Value as XmlTreeNode;
                if ((RowOrParagraphItem != null) && (RowOrParagraphItem.FirstChildUnwrapped != null))
                {
                    if (RowOrParagraphItem.FirstChildUnwrapped.IsTextMarker)
                    {
                        return RowOrParagraphItem.FirstChildUnwrapped.ChildrenOrEmpty[0];
                    }
                    else
                    {
                        return RowOrParagraphItem.FirstChildUnwrapped;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes and returns the last item of a list variable. GetStorage is used so that the
        /// removal changes the stored list itself. An empty list returns its type's empty value: 0
        /// for long lists, null for node lists and "" for string lists. Any other storage type
        /// gives null.
        /// </summary>
        private object PopLast(List<ExpressionNode> args)
        {
            if (HasArguments(args, 1))
            {
                ExpressionNode expression1 = args[0];
                if (expression1 != null)
                {
                    Object expression_Value = expression1.GetStorage(Context);
                    if (expression_Value is List<long>)
                    {
                        List<long> ValueAsList = expression_Value as List<long>;
                        int ValueAsListCount = ValueAsList.Count;
                        if (ValueAsListCount > 0)
                        {
                            long ValueAsListRemovedItem = ValueAsList[ValueAsListCount - 1];
                            ValueAsList.RemoveAt(ValueAsListCount - 1);

                            return ValueAsListRemovedItem;
                        }

                        return (long)0;
                    }
                    else if (expression_Value is List<XmlTreeNode>)
                    {
                        List<XmlTreeNode> ValueAsList = expression_Value as List<XmlTreeNode>;
                        int ValueAsListCount = ValueAsList.Count;
                        if (ValueAsListCount > 0)
                        {
                            XmlTreeNode ValueAsListRemovedItem = ValueAsList[ValueAsListCount - 1];
                            ValueAsList.RemoveRange(ValueAsListCount - 1, 1);

                            return ValueAsListRemovedItem;
                        }

                        return null;
                    }
                    else if (expression_Value is List<string>)
                    {
                        List<string> ValueAsList = expression_Value as List<string>;
                        int ValueAsListCount = ValueAsList.Count;
                        if (ValueAsListCount > 0)
                        {
                            string ValueAsListRemovedItem = ValueAsList[ValueAsListCount - 1];
                            ValueAsList.RemoveAt(ValueAsListCount - 1);

                            return ValueAsListRemovedItem;
                        }

                        return "";
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the node's position in its group as a long. Returns null when the node is not in
        /// a group or its Index is negative, so scripts can tell "not a cell" apart from position
        /// 0.
        /// </summary>
        private object GetCellIndex(List<ExpressionNode> args)
        {
            if (HasArguments(args, 1))
            {
                XmlTreeNode RowOrParagraph = GetArgument(args, 1, Defaults.Node, null) as XmlTreeNode;
                if ((RowOrParagraph != null) && RowOrParagraph.IsInGroup && (RowOrParagraph.Group != null) && (RowOrParagraph.Index >= 0))
                {
                    return (long)RowOrParagraph.Index;
                }
            }

            return null;
        }

        /// <summary>
        /// A node that is in a group is returned as is; otherwise its parent element is returned.
        /// Scripts can therefore pass either a row or something inside it and get the row-level
        /// node.
        /// </summary>
        private object ResolveTableOf(List<ExpressionNode> args)
        {
            if (HasArguments(args, 1))
            {
                ExpressionNode expression1 = args[0];
                Object expression1_Value = expression1.Evaluate(Context);

                XmlTreeNode RowOrParagraphItem = expression1_Value as XmlTreeNode;
                if (RowOrParagraphItem != null)
                {
                    if (RowOrParagraphItem.IsInGroup)
                    {
                        return RowOrParagraphItem;
                    }
                    return RowOrParagraphItem.ParentElement();
                }
            }

            return null;
        }

        private object IsItemSelected(List<ExpressionNode> args)
        {
            // Works only with a visible table view. In headless mode it returns 0 without calling
            // SortLines.
            XmlGridEditor xi = ActivePage;

            if (!IsHeadless && HasArguments(args, 1) && (xi != null) && xi.IsTableView)
            {
                // The column number defaults to 1 when the argument is missing and is narrowed to
                // int for SortLines.
                long I = (long)GetArgument(args, 1, Defaults.Long, (long)1);
                if (xi.SortLines((int)I))
                {
                    return (long)1;
                }
            }

            return (long)0;
        }

        /// <summary>
        /// Writes the text collected in a StringBuilder variable to disk and returns 1 on success
        /// and 0 otherwise. The builder is read through GetStorage because text variables are
        /// StringBuilder instances in storage.
        /// </summary>
        private object SaveTextFile(List<ExpressionNode> args)
        {
            if (HasArguments(args, 2))
            {
                ExpressionNode expression1 = args[0];
                Object expression1_Value = expression1.GetStorage(Context);

                if (expression1_Value is StringBuilder)
                {
                    StringBuilder sbFile = expression1_Value as StringBuilder;
                    if (sbFile != null)
                    {
                        string FilePath = GetArgument(args, 2, Defaults.String, "") as string;
                        // Relative paths are resolved against the macro's working folder, not the
                        // process's current directory. For example, "out.txt" with working folder
                        // C:\data becomes C:\data\out.txt.
                        if (!UiHelper.IsAbsolutePath(FilePath))
                        {
                            FilePath = CombinePath(Context.WorkingFolder, FilePath);
                        }

                        Encoding FileEncoding = null;
                        // The optional third argument is converted to a long and mapped to an
                        // Encoding by ToEncoding. When it is absent, File.WriteAllText uses its
                        // default UTF-8 without a byte order mark.
                        if (args.Count >= 3)
                        {
                            Object expression3_Value = args[2].Evaluate(Context);
                            FileEncoding = ToEncoding((long)ConvertTo(Defaults.Long, expression3_Value));
                        }

                        try
                        {
                            if (FileEncoding != null)
                            {
                                File.WriteAllText(FilePath, sbFile.ToString(), FileEncoding);
                            }
                            else
                            {
                                File.WriteAllText(FilePath, sbFile.ToString());
                            }
                        }
                        catch
                        {
                            return (long)0;
                        }

                        return (long)1;
                    }
                }
            }

            return (long)0;
        }

        [SuppressMessage("ReSharper", "CompareNonConstrainedGenericWithNull")]
        private object ConvertTo(Defaults kind, Object value)
        {
            switch (kind)
            {
                case Defaults.Bool:
                    // Numbers are true when non-zero. A string is true when it parses as a
                    // non-zero number, so "0.0" is false and "abc" is false.
                    if (value is long)
                    {
                        return (long)value != (long)0;
                    }
                    if (value is bool)
                    {
                        return (bool)value;
                    }
                    if (value is double)
                    {
                        return !value.Equals((double)0.0);
                    }
                    if (value is string)
                    {
                        double dValue;
                        // double.TryParse uses the current culture, so whether "1,5" parses
                        // depends on the machine settings.
                        if (double.TryParse(value as string, out dValue))
                        {
                            return dValue != 0.0;
                        }
                    }

                    return false;

                case Defaults.Long:
                    long I = 0;
                    if (value is bool)
                    {
                        I = ((bool)value) ? (long)1 : (long)0;
                    }
                    else if (value is long)
                    {
                        I = (long)value;
                    }
                    else if (value is double)
                    {
                        double dValue = (double)value;
                        // Truncates toward zero: 3.9 becomes 3 and -2.5 becomes -2. Doubles
                        // outside the long range do not raise an error here.
                        I = (long)dValue;
                    }
                    else if (value is string)
                    {
                        double dValue;
                        // Strings go through double parsing first, so "3.9" gives 3 and not a
                        // parse failure. An unparseable string stays 0.
                        if (double.TryParse(value as string, out dValue))
                        {
                            I = (long)dValue;
                        }
                    }

                    return I;

                case Defaults.Double:
                    double D = 0;
                    if (value is bool)
                    {
                        D = ((bool)value) ? (double)1 : (double)0;
                    }
                    else if (value is long)
                    {
                        D = (long)value;
                    }
                    else if (value is double)
                    {
                        D = (double)value;
                    }
                    else if (value is string)
                    {
                        double dValue;
                        if (double.TryParse(value as string, out dValue))
                        {
                            D = dValue;
                        }
                    }

                    return D;

                case Defaults.String:
                    // KeyValidator.ToInvariantString does the formatting, which keeps number text
                    // independent of the user's culture.
                    string S = KeyValidator.ToInvariantString(value);
                    return S;

                case Defaults.Node:
                    if (value is XmlTreeNode)
                    {
                        return value as XmlTreeNode;
                    }
                    break;

                case Defaults.LongList:
                    if (value is List<long>)
                    {
                        return value as List<long>;
                    }
                    break;

                case Defaults.StringList:
                    if (value is List<string>)
                    {
                        return value as List<string>;
                    }
                    break;

                case Defaults.NodeList:
                    if (value is List<XmlTreeNode>)
                    {
                        return value as List<XmlTreeNode>;
                    }
                    break;
            }

            return null;
        }

        [SuppressMessage("ReSharper", "CompareNonConstrainedGenericWithNull")]
        internal object AssignValue(List<ExpressionNode> args)
        {
            if (HasArguments(args, 2))
            {
                ExpressionNode expression1 = args[0];
                ExpressionNode expression2 = args[1];
                if ((expression1 != null) && (expression2 != null))
                {
                    Object expression_value = expression2.Evaluate(Context);
                    List<ExpressionNode> expression_index_expressions = expression1.IndexExpressions;
                    // The index comes from the node's fixed Index unless index expressions are
                    // present. In that case the first one is evaluated at run time and its long
                    // result is narrowed to int.
                    int expression_index_value = expression1.Index;
                    if ((expression_index_expressions != null) && (expression_index_expressions.Count > 0))
                    {
                        expression_index_value = (int)(long)expression_index_expressions[0].Evaluate(Context);
                    }

                    Object expression1_Value = expression1.GetStorage(Context);
                    if (expression1_Value is List<long>)
                    {
                        List<long> ValueAsList = expression1_Value as List<long>;
                        if (expression_value is List<long>)
                        {
                            // The incoming list is copied before the clear, so assigning a list to
                            // itself keeps its items.
                            List<long> NewItems = new List<long>(expression_value as List<long>);
                            ValueAsList.Clear();
                            ValueAsList.AddRange(NewItems);
                            return (long)ValueAsList.Count;
                        }

                        // Out-of-range indices, including -1 for a variable without an index,
                        // write nothing and return 0.
                        if ((expression_index_value >= 0) && (expression_index_value < ValueAsList.Count))
                        {
                            if (!(expression_value is long))
                            {
                                expression_value = ConvertTo(Defaults.Long, expression_value);
                            }

                            // Anything that isn't zero is 1
                            if (expression1.Kind == Defaults.Bool)
                            {
                                // For example, assigning 5 to a Bool-kind variable stores 1, and
                                // assigning 0 stores 0.
                                if ((long)expression_value != 0)
                                    expression_value = (long)1;
                            }

                            ValueAsList[expression_index_value] = (long)expression_value;
                            return (long)1;
                        }

                        return (long)0;

                    }
                    else if (expression1_Value is List<double>)
                    {
                        List<double> ValueAsList = expression1_Value as List<double>;
                        if (expression_value is List<double>)
                        {
                            // As in the long branch, the source list is copied before Clear so
                            // that self-assignment is kept.
                            List<double> NewItems = new List<double>(expression_value as List<double>);
                            ValueAsList.Clear();
                            ValueAsList.AddRange(NewItems);
                            return (long)ValueAsList.Count;
                        }

                        if ((expression_index_value >= 0) && (expression_index_value < ValueAsList.Count))
                        {
                            if (!(expression_value is double))
                            {
                                expression_value = ConvertTo(Defaults.Double, expression_value);
                            }

                            ValueAsList[expression_index_value] = (double)expression_value;
                            return (long)1;
                        }

                        return (long)0;
                    }
                    else if (expression1_Value is List<string>)
                    {
                        List<string> ValueAsList = expression1_Value as List<string>;
                        if (expression_value is List<string>)
                        {
                            List<string> NewItems = new List<string>(expression_value as List<string>);
                            ValueAsList.Clear();
                            ValueAsList.AddRange(NewItems);
                            return (long)ValueAsList.Count;
                        }

                        if ((expression_index_value >= 0) && (expression_index_value < ValueAsList.Count))
                        {
                            if (!(expression_value is string))
                            {
                                expression_value = ConvertTo(Defaults.String, expression_value);
                            }

                            ValueAsList[expression_index_value] = expression_value as string;
                            return (long)1;
                        }

                        return (long)0;
                    }
                    else if (expression1_Value is List<XmlTreeNode>)
                    {
                        List<XmlTreeNode> ValueAsList = expression1_Value as List<XmlTreeNode>;
                        // A selection assigned to a single-node variable keeps only its first
                        // node. An empty selection becomes null, which then falls through to the
                        // indexed store below.
                        if (expression_value is List<XmlTreeNode> && (expression2.Kind == Defaults.Selection) && (expression1.Kind == Defaults.Node))
                        {
                            List<XmlTreeNode> ValueAsListValue = expression_value as List<XmlTreeNode>;
                            if (ValueAsListValue.Count > 0)
                            {
                                expression_value = ValueAsListValue[0];
                            }
                            else
                            {
                                expression_value = null;
                            }
                        }

                        // This branch can still run after the selection step above, when the
                        // selection was not collapsed to one node because the kinds did not match.
                        if (expression_value is List<XmlTreeNode>)
                        {
                            List<XmlTreeNode> NewItems = new List<XmlTreeNode>(expression_value as List<XmlTreeNode>);
                            ValueAsList.Clear();
                            ValueAsList.AddRange(NewItems);
                            return (long)ValueAsList.Count;
                        }

                        if ((expression_index_value >= 0) && (expression_index_value < ValueAsList.Count))
                        {
                            // A value that is not a node is stored as null here, because the
                            // as-cast yields null.
                            ValueAsList[expression_index_value] = expression_value as XmlTreeNode;
                            return (long)1;
                        }

                        return (long)0;
                    }
                }
            }
            return (long)0;
        }

        /// <summary>
        /// Tests whether the first argument starts or ends with the second, depending on atEnd,
        /// using ordinal comparison. The optional third argument switches to case-insensitive
        /// ordinal comparison.
        /// </summary>
        private object MatchText(List<ExpressionNode> args, bool atEnd)
        {
            if (HasArguments(args, 2))
            {
                string Subject = EvaluateString(args[0]);
                string Sub = GetArgument(args, 2, Defaults.String, "") as string;
                bool IgnoreCase = (bool)GetArgument(args, 3, Defaults.Bool, false);

                // An empty search text matches anything, including an empty subject, and returns 1
                // before the subject is checked.
                if (string.IsNullOrEmpty(Sub))
                {
                    return (long)1;
                }

                // A null or empty subject never matches a non-empty search text.
                if (!string.IsNullOrEmpty(Subject))
                {
                    if (atEnd)
                    {
                        if (Subject.EndsWith(Sub, (IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)))
                        {
                            return (long)1;
                        }
                    }
                    else
                    {
                        if (Subject.StartsWith(Sub, (IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)))
                        {
                            return (long)1;
                        }
                    }
                }
            }

            return (long)0;
        }

        /// <summary>
        /// Appends the invariant text form of a value to a StringBuilder variable found through
        /// GetStorage. A null value appends nothing and returns 0, as does a target that is not a
        /// text builder.
        /// </summary>
        private object AppendText(List<ExpressionNode> args)
        {
            if (HasArguments(args, 2))
            {
                ExpressionNode expression1 = args[0];
                ExpressionNode expression2 = args[1];
                Object expression_storageLocation = expression1.GetStorage(Context);
                if (expression_storageLocation is StringBuilder)
                {
                    Object expression2_Value = expression2.Evaluate(Context);
                    if (expression2_Value != null)
                    {
                        (expression_storageLocation as StringBuilder).Append(KeyValidator.ToInvariantString(expression2_Value));
                        return (long)1;
                    }
                }
            }

            return (long)0;
        }

        /// <summary>
        /// Selects a block of grid cells in the row's group. The block spans from a start column to
        /// an optional current column and covers every column between the two. It returns how many
        /// columns lie between them, both included. The grid must show the row, so it is expanded
        /// and rebuilt first when needed.
        /// </summary>
        private object MoveRange(List<ExpressionNode> args)
        {
            if (HasArguments(args, 2))
            {
                XmlGridEditor xi = ActivePage;
                ExpressionNode expression1 = args[0];
                Object expression1_Value = expression1.Evaluate(Context);

                XmlTreeNode RowOrParagraph = expression1_Value as XmlTreeNode;
                if ((RowOrParagraph != null) && RowOrParagraph.IsInGroup && (RowOrParagraph.Group != null) && (xi != null))
                {
                    // Rows outside the editor's current root cannot be shown, so they are rejected
                    // before any grid changes.
                    if (!RowOrParagraph.IsDescendantOf(xi.RootNode, false))
                    {
                        return (long)0;
                    }

                    // The rebuild runs only when the row is not the last in the document or its
                    // group header is collapsed, which avoids a costly rebuild when the row is
                    // already laid out.
                    if (!RowOrParagraph.IsLastInDocument || RowOrParagraph.Group.Header.IsCollapsed)
                    {
                        RowOrParagraph.ExpandAncestors();
                        xi.RebuildGrid(false, true);
                    }

                    xi.RefreshTableView(false);
                    xi.CurrentCell2 = null;

                    NodeGroup RecordCollection = RowOrParagraph.Group;
                    Object expression_index_Value = args[1].Evaluate(Context);
                    // Accepts a column number or a column name, as in ResolveIndex.
                    long InitialVersion = ResolveIndex(RecordCollection, expression_index_Value);

                    if ((InitialVersion >= 0) && (InitialVersion < RecordCollection.ColumnCount))
                    {
                        long CurVersion = InitialVersion;
                        if (args.Count > 2)
                        {
                            Object expression_curver_Value = args[2].Evaluate(Context);
                            CurVersion = ResolveIndex(RecordCollection, expression_curver_Value);

                            // An unresolved current column means 0 when it was given as a number
                            // and the start column when it was given as a name. For example, -3
                            // becomes 0 and an unknown "@X" becomes InitialVersion.
                            if (CurVersion < 0)
                            {
                                if (expression_curver_Value is long)
                                {
                                    CurVersion = 0;
                                }
                                else
                                {
                                    CurVersion = InitialVersion;
                                }
                            }

                            // Values past the end are clamped to the last column: with 4 columns,
                            // 9 becomes 3.
                            if (CurVersion >= RecordCollection.ColumnCount)
                            {
                                CurVersion = RecordCollection.ColumnCount - 1;
                            }
                        }

                        TextLayout VersionParent = RecordCollection.Header.LayoutSource;
                        // A null LayoutSource means the header has not been laid out yet, so one
                        // more expand and rebuild creates it before RowSpan is read.
                        if (VersionParent == null)
                        {
                            RowOrParagraph.ExpandAncestors();
                            xi.RebuildGrid(false, true);

                            VersionParent = RecordCollection.Header.LayoutSource;
                        }

                        XmlTreeNode Ver1 = RecordCollection.GetColumnNode((int)InitialVersion);
                        XmlTreeNode Ver2 = RecordCollection.GetColumnNode((int)CurVersion);

                        // The two column nodes may lie in either order, so their ranges are merged
                        // with Min and Max. For example, Ver1 at column 2 with span 1 gives 2 to
                        // 3, and Ver2 at column 5 with span 2 gives 5 to 7, so the selection
                        // starts at 2 and is 5 wide.
                        int mt1 = Ver1.Column;
                        int mt2 = Ver1.Column + Ver1.ColumnSpan;
                        int ml1 = Ver2.Column;
                        int ml2 = Ver2.Column + Ver2.ColumnSpan;

                        mt1 = Math.Min(mt1, ml1);
                        mt2 = Math.Max(mt2, ml2);

                        // ActiveGroup is set before ApplyCellBounds so that the bounds apply to
                        // this group.
                        xi.Info.ActiveGroup = RecordCollection;
                        xi.ApplyCellBounds(Ver1.Row, mt1, VersionParent.RowSpan - 1, mt2 - mt1, true, false, false, false);

                        // For example, start 1 and current 4 give 4, and start 4 and current 1
                        // also give 4.
                        return Math.Abs(CurVersion - InitialVersion) + 1;
                    }
                }
            }

            return (long)0;
        }

        [SuppressMessage("ReSharper", "CoVariantArrayConversion")]
        private long ResolveIndex(NodeGroup group, Object value)
        {
            long i_Value = -1;
            if (value is string)
            {
                string i_lxiLowerStr = value as string;
                bool i_lxiIgnoreCaseWhere = i_lxiLowerStr.StartsWith("@");
                if (i_lxiIgnoreCaseWhere)
                {
                    i_lxiLowerStr = i_lxiLowerStr.Substring(1);
                }

                i_Value = group.IndexOf(i_lxiLowerStr, i_lxiIgnoreCaseWhere);
            }
            else if (value is long)
            {
                i_Value = (long)value;
            }
            else
            {
                i_Value = (long)ConvertTo(Defaults.Long, value);
            }

            return i_Value;
        }

        /// <summary>
        /// Stores four numbering values in one of four slots of the find settings. parameters[p]
        /// takes args[p + 1], so with args[1..5] = 2, 10, 1, 5, 3, slot 1 gets numFix 10, numInc 1,
        /// numNum 5 and numDig 3.
        /// </summary>
        private object SetFormat(List<ExpressionNode> args)
        {
            int ParamCount = args.Count;

            if (HasArguments(args, 3))
            {
                long[] parameters = new long[5];
                for (int p = 0; p < 5; p++)
                {
                    parameters[p] = 0;
                }

                for (int p = 0; p < 5; p++)
                {
                    if ((p + 1 < ParamCount) && (args[p + 1] != null))
                    {
                        Object expression_value = args[p + 1].Evaluate(Context);
                        if (expression_value != null)
                        {
                            // Non-numeric values convert through ConvertTo, so text that does not
                            // parse becomes 0.
                            parameters[p] = (long)ConvertTo(Defaults.Long, expression_value);
                        }
                    }
                }

                // The first argument is a 1-based number slot, so only 1 to 4 are accepted;
                // missing or null arguments stay 0.
                long BorderIndex = parameters[0] - 1;
                if ((BorderIndex >= 0) && (BorderIndex <= 3))
                {
                    Context.FindSettings.numFix[BorderIndex] = parameters[1];
                    Context.FindSettings.numInc[BorderIndex] = parameters[2];
                    Context.FindSettings.numNum[BorderIndex] = parameters[3];
                    // The digits are narrowed to short, so values outside the short range wrap.
                    Context.FindSettings.numDig[BorderIndex] = (short)parameters[4];

                    return (long)1;
                }
            }

            return (long)0;
        }

        /// <summary>
        /// Runs a duplicate-line command on the table view. Command 0 counts duplicates, command 1
        /// calls RemoveDuplicatesCore and command 2 calls RemoveDuplicateRangeCore. The second
        /// argument, which defaults to true, is passed on as the bookmarks-only flag. The result is
        /// -1 when there is no table view, when the command number is unknown, or when the headless
        /// check below fails.
        /// </summary>
        private object SelectByMode(List<ExpressionNode> args)
        {
            int Result = -1;
            XmlGridEditor xi = ActivePage;
            if ((xi != null) && xi.IsTableView)
            {
                long CommandNumber = (long)GetArgument(args, 1, Defaults.Long, (long)0);
                bool OnlyBookmarks = (bool)GetArgument(args, 2, Defaults.Bool, true);

                if (CommandNumber == 0)
                {
                    Result = xi.CountDuplicateLines(OnlyBookmarks);
                }
                else
                {
                    bool gotoAllowed = true;
                    // In headless mode commands 1 and 2 run only when the current node is the
                    // first child of a group whose header has a parent element. Otherwise nothing
                    // is removed.
                    if (IsHeadless)
                    {
                        gotoAllowed = false;
                        XmlTreeNode iiCurrentComplexField = xi.Info.CurrentNode;
                        if ((iiCurrentComplexField != null) && iiCurrentComplexField.IsFirstChildOfGroup && (iiCurrentComplexField.Group != null) && (iiCurrentComplexField.Group.Header != null) && (iiCurrentComplexField.Group.Header.ParentElement() != null))
                        {
                            gotoAllowed = true;
                        }
                    }

                    if (gotoAllowed)
                    {
                        if (CommandNumber == 1)
                        {
                            Result = xi.RemoveDuplicatesCore(OnlyBookmarks);
                        }

                        if (CommandNumber == 2)
                        {
                            Result = xi.RemoveDuplicateRangeCore(OnlyBookmarks);
                        }
                    }
                }
            }

            return (long)Result;
        }

        private object GetCellTag(List<ExpressionNode> args)
        {
            if (HasArguments(args, 1))
            {
                ExpressionNode expression1 = args[0];
                Object expression1_Value = expression1.Evaluate(Context);

                XmlTreeNode RowOrParagraph = expression1_Value as XmlTreeNode;
                if (RowOrParagraph != null)
                {
                    // Returns the node's Name for any node, grouped or not, and null for values
                    // that are not nodes.
                    return RowOrParagraph.Name;
                }
            }

            return null;
        }

        private object IsReadOnlyCell(List<ExpressionNode> args)
        {
            if (HasArguments(args, 1))
            {
                ExpressionNode expression1 = args[0];
                if (expression1 != null)
                {
                    Object expression1_Value = expression1.Evaluate(Context);

                    XmlTreeNode RowOrParagraph = expression1_Value as XmlTreeNode;
                    // Only attribute nodes give 1; element and text nodes give 0.
                    if ((RowOrParagraph != null) && RowOrParagraph.IsAttribute)
                    {
                        return (long)1;
                    }
                }
            }

            return (long)0;
        }

        /// <summary>
        /// Sets Context.WorkingFolder when a non-empty argument is given and returns the folder
        /// either way. With an empty argument it works as a plain read of the current folder.
        /// </summary>
        private object SheetName(List<ExpressionNode> args)
        {
            if (HasArguments(args, 1))
            {
                string CurrentWorkingFolder = GetArgument(args, 1, Defaults.String, "") as string;
                if (!string.IsNullOrEmpty(CurrentWorkingFolder))
                {
                    Context.WorkingFolder = CurrentWorkingFolder;
                }
            }

            return Context.WorkingFolder;
        }
        private object GetMainFormState(List<ExpressionNode> args)
        {
            // The pane flags are widened to long because scripts handle numbers as long.
            return (long)mainForm.MainPanel.OpenPaneFlags;
        }
        /// <summary>
        /// Applies Not, And or Or to two values. Doubles are first truncated to long, so 0.5 counts
        /// as 0 and 2.7 counts as 2. For example, And(2.7, 1) gives 1 and Not(0.5) gives 1. If
        /// either operand is still not a long after this step, such as a string or a node, the
        /// result is 0.
        /// </summary>
        private object ApplyLogic(Object left, LogicOp op, Object right)
        {
            Object ResultObject = (long)0;

            double ValueOne = (left is double) ? (double)left : 0.0;
            double ValueTwo = (right is double) ? (double)right : 0.0;

            Object T_ValueOne = (left is double) ? (long)ValueOne : left;
            Object T_ValueTwo = (right is double) ? (long)ValueTwo : right;

            if ((T_ValueOne is long) && (T_ValueTwo is long))
            {

                // Not looks only at the left operand; EvaluateNot passes the same value on both
                // sides so that the both-long check passes.
                if (op == LogicOp.Not)
                {
                    ResultObject = ((long)T_ValueOne == (long)0) ? (long)1 : (long)0;
                    return ResultObject;
                }

                if (op == LogicOp.And)
                {
                    ResultObject = ((long)T_ValueOne != (long)0) && ((long)T_ValueTwo != (long)0) ? (long)1 : (long)0;
                    return ResultObject;
                }

                if (op == LogicOp.Or)
                {
                    ResultObject = ((long)T_ValueOne != (long)0) || ((long)T_ValueTwo != (long)0) ? (long)1 : (long)0;
                    return ResultObject;
                }
            }

            return ResultObject;
        }

        internal object EvaluateNot(List<ExpressionNode> args)
        {
            if (HasArguments(args, 1))
            {
                ExpressionNode xAnd = args[0];
                if (xAnd != null)
                {
                    Object xAndResult = xAnd.Evaluate(Context);
                    return ApplyLogic(xAndResult, LogicOp.Not, xAndResult);
                }
            }

            return (long)0;
        }

        internal object EvaluateAnd(List<ExpressionNode> args)
        {
            if (HasArguments(args, 2))
            {
                ExpressionNode xAnd = args[0];
                ExpressionNode yAnd = args[1];

                if ((xAnd != null) && (yAnd != null))
                {
                    // Both operands are evaluated before ApplyLogic, so there is no short-circuit:
                    // side effects in the second expression always run.
                    Object xAndResult = xAnd.Evaluate(Context);
                    Object yAndResult = yAnd.Evaluate(Context);
                    return ApplyLogic(xAndResult, LogicOp.And, yAndResult);
                }
            }

            return (long)0;
        }

        internal object EvaluateOr(List<ExpressionNode> args)
        {
            if (HasArguments(args, 2))
            {
                ExpressionNode xOr = args[0];
                ExpressionNode yOr = args[1];

                if ((xOr != null) && (yOr != null))
                {
                    Object xOrResult = xOr.Evaluate(Context);
                    Object yOrResult = yOr.Evaluate(Context);
                    return ApplyLogic(xOrResult, LogicOp.Or, yOrResult);
                }
            }
            return (long)0;
        }

        /// <summary>
        /// Delegates to FindIndex with true as the second argument.
        /// </summary>
        private object TextEndsWith(List<ExpressionNode> args)
        {
            return FindIndex(args, true);
        }

        /// <summary>
        /// Delegates to MatchText in prefix mode.
        /// </summary>
        private object TextStartsWith(List<ExpressionNode> args)
        {
            return MatchText(args, false);
        }

        private object IsElementNode(List<ExpressionNode> args)
        {
            if (HasArguments(args, 1))
            {
                ExpressionNode expression1 = args[0];
                if (expression1 != null)
                {
                    Object expression1_Value = expression1.Evaluate(Context);

                    XmlTreeNode RowOrParagraph = expression1_Value as XmlTreeNode;
                    if ((RowOrParagraph != null) && !RowOrParagraph.IsAttribute)
                    {
                        // XmlNodeType.None is accepted with Element, so nodes without an XML type
                        // also count as elements. Attributes are excluded before this check.
                        if ((RowOrParagraph.NodeType == XmlNodeType.None) || (RowOrParagraph.NodeType == XmlNodeType.Element))
                        {
                            return (long)1;
                        }
                    }
                }
            }

            return (long)0;
        }

        private object GetCellText(List<ExpressionNode> args)
        {
            // Uses the same row, column and name arguments as ResolveCell. A cell that cannot be
            // resolved gives "" instead of null, so string code can use the result directly.
            XmlTreeNode ParserObj = ResolveCell(args);
            if (ParserObj != null)
            {
                return (string)ParserObj.Label();
            }

            return "";
        }

        private object IsIndexSelected(List<ExpressionNode> args)
        {
            if (HasArguments(args, 1))
            {
                XmlGridEditor xi = ActivePage;
                if ((xi != null) && xi.IsTableView)
                {
                    // The index defaults to 0 and is narrowed to int for TryExpandAt. The result
                    // is 1 only when TryExpandAt reports success.
                    long i = (long)GetArgument(args, 1, Defaults.Long, (long)0);
                    if (xi.TryExpandAt((int)i))
                    {
                        return (long)1;
                    }
                }
            }

            return (long)0;
        }

        /// <summary>
        /// Shows the evaluated value in a message box and then restores the editor. Strings, longs
        /// and doubles are shown as text; any other value shows an empty message.
        /// </summary>
        private object ShowMessage(List<ExpressionNode> args)
        {
            if (HasArguments(args, 1))
            {
                ExpressionNode xMessageBox = args[0];
                if (xMessageBox != null)
                {
                    Object xMessageBoxText = xMessageBox.Evaluate(Context);

                    string MessageText = "";

                    if ((xMessageBoxText is string) || (xMessageBoxText is long) || (xMessageBoxText is double))
                    {
                        MessageText = (xMessageBoxText is string) ? (string)xMessageBoxText : ((xMessageBoxText is long) ? ((long)xMessageBoxText).ToString() : ((double)xMessageBoxText).ToString());
                    }

                    // The cursor is reset so that the dialog is not shown with a busy cursor. The
                    // previous cursor is put back afterwards.
                    Cursor DefCursor = UiHelper.SetCursor(Cursors.Default);

                    // The selection rectangle is captured before the dialog so that cell editing
                    // can be resumed by FocusRect once it closes.
                    Rectangle SelectionRect = GetSelectionRect();

                    UiHelper.ShowMessage(0, TableConstants.SecondDecodedText + UiHelper.Decode(new byte[] { 72, 27, 11, 26, 1, 24, 28 }, 104), MessageText, MessageBoxButtons.OK);


                    FocusRect(SelectionRect);

                    UiHelper.SetCursor(DefCursor);

                    // Refresh redraws the main form after the modal dialog.
                    mainForm.Refresh();

                    return (long)1;
                }
            }

            return (long)0;
        }

        /// <summary>
        /// Brings the row's group header into view and selects it. The grid is expanded and rebuilt
        /// first when the row is not the last in the document. When the second argument is true,
        /// the header is selected through SelectNode; otherwise ApplyCell is used.
        /// </summary>
        private object SetCellRange(List<ExpressionNode> args)
        {
            if (HasArguments(args, 1))
            {
                XmlGridEditor xi = ActivePage;
                ExpressionNode expression1 = args[0];
                Object expression1_Value = expression1.Evaluate(Context);

                XmlTreeNode RowOrParagraph = expression1_Value as XmlTreeNode;
                if ((RowOrParagraph != null) && RowOrParagraph.IsInGroup && (RowOrParagraph.Group != null) && (xi != null))
                {
                    if (!RowOrParagraph.IsDescendantOf(xi.RootNode, false))
                    {
                        return (long)0;
                    }

                    bool IgnoreFormFieldEntry = (bool)GetArgument(args, 2, Defaults.Bool, false);

                    if (!RowOrParagraph.IsLastInDocument)
                    {
                        // Expansion starts from the parent, so the ancestors that hide the row are
                        // opened.
                        RowOrParagraph.Parent.ExpandAncestors();

                        xi.RebuildGrid(false, true);
                    }

                    xi.RefreshTableView(false);
                    xi.CurrentCell2 = null;
                    XmlTreeNode RecordCollectionGotoParent = RowOrParagraph.Group.Header;
                    if (IgnoreFormFieldEntry)
                    {
                        xi.Info.SelectNode(RecordCollectionGotoParent, true);
                    }
                    else
                    {
                        xi.ApplyCell(RecordCollectionGotoParent, true, true, true, false);
                    }

                    // Clearing the grid's current cell after the selection leaves no grid cell
                    // active.
                    xi.Grid.CurrentCell = null;

                    return (long)1;
                }
            }

            return (long)0;
        }

        private Rectangle GetSelectionRect()
        {
            // The -1 rectangle means "no selection to restore"; FocusRect tests X against 0 to
            // detect it.
            Rectangle RectResult = new Rectangle(-1, -1, -1, -1);

            XmlGridEditor xi = ActivePage;
            if ((xi != null) && xi.IsTableView && xi.HasSelection)
            {
                RectResult = xi.Editor.ContentRectangle;
            }

            return RectResult;
        }

        /// <summary>
        /// Returns keyboard focus after a dialog: to the table editor when a table view is shown,
        /// to the text buffer in other views, and to the main form when no page is active. Cell
        /// editing restarts only when the rectangle is a real one taken from GetSelectionRect.
        /// </summary>
        private void FocusRect(Rectangle rect)
        {
            XmlGridEditor xi = ActivePage;
            if (xi != null)
            {
                if (xi.IsTableView)
                {
                    xi.FocusEditor();

                    if (rect.X >= 0)
                    {
                        xi.BeginCellEdit(rect);
                    }
                }
                else
                {
                    xi.Buffer.Focus();
                }
            }
            else
            {
                mainForm.Focus();
            }
        }

        /// <summary>
        /// Appends a line to the output pane, prefixed with "&gt; ". Strings, longs and doubles are
        /// shown as text and any other value as an empty line.
        /// </summary>
        private object WriteLog(List<ExpressionNode> args)
        {
            if (HasArguments(args, 1))
            {
                ExpressionNode xAppendToOutput = args[0];
                if (xAppendToOutput != null)
                {
                    Object xAppendToOutput_Value = xAppendToOutput.Evaluate(Context);

                    string OutputString = "";

                    if ((xAppendToOutput_Value is string) || (xAppendToOutput_Value is long) || (xAppendToOutput_Value is double))
                    {
                        OutputString = (xAppendToOutput_Value is string) ? (string)xAppendToOutput_Value : ((xAppendToOutput_Value is long) ? ((long)xAppendToOutput_Value).ToString() : ((double)xAppendToOutput_Value).ToString());
                    }

                    // Timestamp mode 1 adds the long time ("T") and mode 2 the general date and
                    // time ("G"), both in the current culture. Any other value adds no timestamp.
                    long whichTimeStamp = (long)GetArgument(args, 2, Defaults.Long, (long)0);
                    if (whichTimeStamp == 1)
                    {
                        DateTime tmpTimeStamp = DateTime.Now;
                        OutputString = tmpTimeStamp.ToString("T") + " " + OutputString;
                    }

                    if (whichTimeStamp == 2)
                    {
                        OutputString = DateTime.Now.ToString("G") + " " + OutputString;
                    }

                    OutputString = "> " + OutputString;

                    mainForm.AppendOutput(OutputString);

                    return (long)1;
                }
            }

            return (long)0;
        }
    }
}
