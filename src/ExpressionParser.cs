/*
 * Turns one line of macro source into an expression tree, reporting problems to a NodeBuilder.
 * Tokenize handles block-comment state across lines, protects strings and two-character operators,
 * spaces out separators and splits the line into tokens. It then brackets comparison operands and
 * passes a FormulaTokens to ParseRange. ParseRange repeatedly picks a token to split on, builds a
 * node for it and collapses consumed tokens into node slots, so FormulaTokens is state that every
 * helper mutates. CreateOperator, CreateKeyNode and ParseArguments call back into ParseRange for
 * operands, list indexes and arguments, and the Check methods assign result kinds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace XmlEditor
{
    /// <summary>
    /// Apart from the engine and the message strings, an instance keeps no parse state: each
    /// Tokenize call builds its own FormulaTokens and NodeBuilder.
    /// </summary>
    class ExpressionParser
    {
        /// <summary>
        /// Supplies the evaluator methods bound as operator delegates, the argument metadata from
        /// ExecuteOpcode, key addresses through Context, and the precedence table handed to
        /// FormulaTokens.
        /// </summary>
        MacroEngine engine;
        /// <summary>
        /// Each message field is produced once per instance by UiHelper.Decode from a byte table
        /// and a key. This one is reported by CreateOperator when the operand left of a binary
        /// operator cannot be parsed.
        /// </summary>
        readonly string leftOperandError = UiHelper.Decode(new byte[] { 171, 143, 149, 149, 143, 136, 129, 198, 128, 143, 148, 149, 146, 198, 137, 150, 131, 148, 135, 136, 130 }, 230);
        /// <summary>
        /// Reported when the right operand of an operator fails to parse and the parse was not
        /// stopping at a separator.
        /// </summary>
        readonly string rightOperandError = UiHelper.Decode(new byte[] { 83, 119, 109, 109, 119, 112, 121, 62, 109, 123, 125, 113, 112, 122, 62, 113, 110, 123, 108, 127, 112, 122 }, 30);
        /// <summary>
        /// Used in place of rightOperandError when the operand was parsed in stop-at-separator
        /// mode.
        /// </summary>
        readonly string operandError = UiHelper.Decode(new byte[] { 124, 79, 90, 72, 80, 88, 83, 73, 29, 84, 78, 29, 80, 84, 78, 78, 84, 83, 90 }, 61);
        /// <summary>
        /// Reported alone when a sub-parse fails, and with a quoted parenthesis appended when a
        /// bracket has no partner.
        /// </summary>
        readonly string syntaxError = UiHelper.Decode(new byte[] { 126, 90, 64, 64, 90, 93, 84, 19, 81, 65, 82, 80, 88, 86, 71 }, 51);
        /// <summary>
        /// Prefixed to the quoted original token when no branch of ParseRange can handle it.
        /// </summary>
        readonly string unknownTokenError = UiHelper.Decode(new byte[] { 120, 89, 66, 22, 68, 83, 85, 89, 81, 88, 95, 76, 83, 82, 22, 85, 89, 91, 91, 87, 88, 82 }, 54);
        /// <summary>
        /// Raised by CheckLogical for an operand whose IsBoolean is false.
        /// </summary>
        readonly string booleanExpectedError = UiHelper.Decode(new byte[] { 239, 210, 218, 207, 201, 222, 207, 206, 138, 200, 197, 197, 198, 207, 203, 196, 138, 197, 216, 138, 195, 196, 222, 207, 205, 207, 216 }, 170);
        /// <summary>
        /// Raised by CheckArithmetic for a non-numeric operand.
        /// </summary>
        readonly string numberExpectedError = UiHelper.Decode(new byte[] { 57, 4, 12, 25, 31, 8, 25, 24, 92, 18, 9, 17, 30, 25, 14 }, 124);
        /// <summary>
        /// Raised by CheckAddition when an operand is neither numeric nor a string.
        /// </summary>
        readonly string addOperandError = UiHelper.Decode(new byte[] { 47, 18, 26, 15, 9, 30, 15, 14, 74, 4, 31, 7, 8, 15, 24, 74, 5, 24, 74, 30, 15, 18, 30 }, 106);
        /// <summary>
        /// Raised by CheckComparison when an operand is not numeric, string or char.
        /// </summary>
        readonly string compareOperandError = UiHelper.Decode(new byte[] { 27, 38, 46, 59, 61, 42, 59, 58, 126, 48, 43, 51, 60, 59, 44, 114, 126, 42, 59, 38, 42, 126, 49, 44, 126, 61, 59, 50, 50 }, 94);
        /// <summary>
        /// Raised by CreateKeyNode when the bracketed index after a list key does not parse.
        /// </summary>
        readonly string indexExpressionError = UiHelper.Decode(new byte[] { 68, 121, 113, 100, 98, 117, 100, 101, 33, 104, 111, 101, 100, 121 }, 1);
        /// <summary>
        /// Raised by CreateKeyNode when the index parses but its ResultKind is not Integer.
        /// </summary>
        readonly string indexTypeError = UiHelper.Decode(new byte[] { 116, 83, 89, 88, 69, 29, 80, 72, 78, 73, 29, 95, 88, 29, 84, 83, 73, 88, 90, 88, 79 }, 61);
        /// <summary>
        /// Raised by CheckAssignment when the left side fails IsAssignable for the engine context.
        /// </summary>
        readonly string notAssignableError = UiHelper.Decode(new byte[] { 8, 53, 61, 40, 46, 57, 40, 41, 109, 59, 44, 63, 36, 44, 47, 33, 40, 109, 43, 34, 63, 109, 44, 62, 62, 36, 42, 35, 32, 40, 35, 57 }, 77);
        /// <summary>
        /// Raised by CheckAssignment when IsCompatibleWith rejects the right side.
        /// </summary>
        readonly string assignTypeError = UiHelper.Decode(new byte[] { 204, 234, 252, 247, 191, 233, 254, 243, 234, 250, 191, 252, 254, 241, 184, 235, 191, 253, 250, 191, 254, 236, 236, 246, 248, 241, 250, 251, 191, 235, 240, 191, 235, 247, 246, 236, 191, 235, 230, 239, 250, 191, 240, 249, 191, 233, 254, 237, 246, 254, 253, 243, 250 }, 159);
        /// <summary>
        /// Raised by CheckAssignment when the assignment target has the SxKey kind.
        /// </summary>
        readonly string readOnlyTargetError = UiHelper.Decode(new byte[] { 65, 108, 119, 96, 102, 113, 37, 100, 118, 118, 108, 98, 107, 104, 96, 107, 113, 37, 108, 118, 37, 107, 106, 113, 37, 100, 105, 105, 106, 114, 96, 97, 43, 37, 80, 118, 96, 37, 104, 96, 113, 109, 106, 97, 37, 68, 117, 117, 96, 107, 97, 37, 106, 119, 37, 70, 105, 96, 100, 119, 37, 108, 107, 118, 113, 96, 100, 97 }, 5);

        /// <summary>
        /// The engine is dereferenced by every operator, function, key and Tokenize path, so it
        /// must be set before parsing.
        /// </summary>
        public ExpressionParser(MacroEngine macroEngine)
        {
            engine = macroEngine;
        }

        /// <summary>
        /// Recognises key names: "F" and "T" with no index, "SX", a type letter plus one digit, or
        /// "L" plus an element letter plus one digit. For example, "I3" gives Integer with index 3,
        /// "LS0" gives StringList with index 0, and "LX1" fails.
        /// </summary>
        bool TryParseKey(string text, out Defaults kind, out int keyIndex)
        {
            // Both outputs are reset first, so any false return leaves kind None and keyIndex -1.
            kind = Defaults.None;
            keyIndex = -1;
            if (string.IsNullOrEmpty(text))
                return false;
            // The single-letter keys carry no index, so keyIndex stays -1 for them.
            if (text == "F")
            {
                kind = Defaults.FKey;
                return true;
            }
            if (text == "T")
            {
                kind = Defaults.TKey;
                return true;
            }
            var length = text.Length;
            // Only two- or three-character names can be indexed keys; anything else has already
            // been ruled out.
            if (length < 2 || length > 3)
                return false;
            // "SX" is tested before the digit check because it has no trailing digit and would
            // otherwise be rejected.
            if (text == "SX")
            {
                kind = Defaults.SxKey;
                return true;
            }
            // The index is the single final digit, so keys cover indexes 0 through 9 only; "I3"
            // yields 3.
            if (char.IsDigit(text, length - 1))
            {
                keyIndex = text[length - 1] - '0';
                // Three characters means a list key, and the first character must be "L".
                if (length == 3)
                {
                    if (text[0] != 'L')
                        return false;
                    var listType = text[1];
                    switch (listType)
                    {
                        case 'I':
                            kind = Defaults.IntegerList;
                            return true;
                        case 'S':
                            kind = Defaults.StringList;
                            return true;
                        case 'C':
                            kind = Defaults.CharList;
                            return true;
                        // Resetting keyIndex means callers never see a digit paired with a failed
                        // kind.
                        default:
                            keyIndex = -1;
                            return false;
                    }
                }
                else
                {
                    // Two characters means a scalar key; for example "D2" is a Double with index
                    // 2.
                    var type = text[0];
                    switch (type)
                    {
                        case 'B':
                            kind = Defaults.Boolean;
                            return true;
                        case 'I':
                            kind = Defaults.Integer;
                            return true;
                        case 'D':
                            kind = Defaults.Double;
                            return true;
                        case 'S':
                            kind = Defaults.String;
                            return true;
                        case 'C':
                            kind = Defaults.Char;
                            return true;
                        default:
                            keyIndex = -1;
                            return false;
                    }
                }
            }
            // This is reached by names with no trailing digit, such as "IX".
            return false;
        }

        /// <summary>
        /// Parses tokens start..end inclusive into one node and returns it, or returns null after
        /// adding an error. searchOperator asks FindSplitOperator where to split; without it the
        /// edge token is the operand, taken from the right end when fromRight is set. clear lets
        /// the consumed positions be cleared. stopAtSeparator halts at a comma and records it in
        /// builder.SeparatorIndex.
        /// </summary>
        ExpressionNode ParseRange(FormulaTokens formula, int start, int end, bool fromRight, bool searchOperator, bool clear, bool stopAtSeparator,
            NodeBuilder builder)
        {
            ExpressionNode node;
            bool reparse;
            // start and end shrink as edges are consumed. The original bounds are kept for the
            // collapsed-range check and for the rangeStart/rangeEnd fallbacks.
            int originalStart = start, originalEnd = end;
            int operatorIndex = -1;
            string originalToken = null;
            // Reset so a separator left by an earlier call is not mistaken for one in this range.
            builder.SeparatorIndex = -1;
            // Each pass trims consumed edges, then handles a bracket group or dispatches one
            // token. In search mode a handled token does not return, so the loop runs again until
            // the range has collapsed to a single node.
            while (true)
            {
                node = null;
                reparse = false;
                int first;
                // An empty token marks a consumed position whose slot may hold a node built
                // earlier. Scanning left to right in operand mode, the first such node is the
                // operand itself.
                for (first = start; first <= end; first++)
                {
                    if (!string.IsNullOrEmpty(formula.tokens[first]))
                        break;
                    if (!fromRight && formula.slots[first] != null)
                    {
                        if (!searchOperator)
                        {
                            node = formula.slots[first];
                            if (clear)
                                formula.ClearRange(start, first);
                            return node;
                        }
                        else
                        {
                            // In search mode the first node met is kept, to be returned if the
                            // whole range turns out to be collapsed.
                            if (node == null)
                                node = formula.slots[first];
                        }
                    }
                }
                int last;
                // Mirrors the left scan for right-to-left operand parsing, taking the trailing
                // node.
                for (last = end; last >= start; last--)
                {
                    if (!string.IsNullOrEmpty(formula.tokens[last]))
                        break;
                    if (fromRight && formula.slots[last] != null)
                    {
                        if (!searchOperator)
                        {
                            node = formula.slots[last];
                            if (clear)
                                formula.ClearRange(last, end);
                            return node;
                        }
                        else
                        {
                            if (node == null)
                                node = formula.slots[last];
                        }
                    }
                }
                start = first;
                end = last;
                // No tokens remain, only nodes. Exactly one node is the finished result; a second
                // node means two operands stand side by side with nothing joining them.
                if (start > end)
                {
                    int nodeCount = 0;
                    for (int index = originalStart; index <= originalEnd; index++)
                    {
                        if (formula.slots[index] != null)
                        {
                            nodeCount++;
                            if (nodeCount > 1)
                            {
                                // The error is placed just before the second node.
                                builder.AddError(formula.placeholderText, index - 1);
                                return null;
                            }
                        }
                    }
                    // The whole original span is cleared, not just the narrowed one, so the caller
                    // sees it as consumed.
                    if (clear)
                        formula.ClearRange(originalStart, originalEnd);
                    return node;
                }
                // For a leading "(", the inside is parsed in search mode and the result is stored
                // at the "(" position. The tokens through the matching ")" are then cleared.
                if (!fromRight && formula.tokens[start] == "(")
                {
                    // A missing ")" is reported at the end of the range.
                    last = formula.FindMatchingParen(start, end, false);
                    if (last < 0)
                    {
                        builder.AddError(syntaxError + @" ')'", end);
                        return null;
                    }
                    node = ParseRange(formula, start + 1, last - 1, false, true, true, stopAtSeparator, builder);
                    if (node == null)
                    {
                        builder.AddError(syntaxError, last - 1);
                        return null;
                    }
                    // When the inner parse stopped at a comma, the node goes just after "(" and
                    // only the tokens up to the comma are cleared, leaving the rest for the
                    // caller.
                    if (stopAtSeparator && builder.SeparatorIndex >= 0)
                    {
                        formula.ReplaceWithNode(start + 1, node, builder);
                        formula.ClearRange(start + 1, builder.SeparatorIndex);
                        return node;
                    }
                    formula.ReplaceWithNode(start, node, builder);
                    formula.ClearRange(start + 1, last);
                    // The group is done if it fills the range or only an operand was wanted.
                    // Otherwise scanning resumes after ")". For example, in "( A + B ) * C" the
                    // group node sits at 0, start becomes 5, and the operator at 5 reaches back to
                    // 0 through rangeStart.
                    if (!searchOperator || last + 1 > end)
                    {
                        if (clear)
                            formula.ClearRange(start, start);
                        return node;
                    }
                    else
                    {
                        start = last + 1;
                        reparse = true;
                    }
                }
                else if (fromRight && formula.tokens[end] == ")")
                {
                    first = formula.FindMatchingParen(start, end, true);
                    if (first < 0)
                    {
                        builder.AddError(syntaxError + @" '('", start);
                        return null;
                    }
                    node = ParseRange(formula, first + 1, end - 1, false, true, true, stopAtSeparator, builder);
                    if (node == null)
                    {
                        builder.AddError(syntaxError, first + 1);
                        return null;
                    }
                    if (stopAtSeparator && builder.SeparatorIndex >= 0)
                    {
                        formula.ReplaceWithNode(first + 1, node, builder);
                        formula.ClearRange(builder.SeparatorIndex, first + 1);
                        return node;
                    }
                    formula.ReplaceWithNode(first, node, builder);
                    formula.ClearRange(first + 1, end);
                    // Otherwise the range is narrowed to end before "(", and the group's node
                    // stays reachable through the rangeEnd fallback.
                    if (!searchOperator || first - 1 > start)
                    {
                        if (clear)
                            formula.ClearRange(first, first);
                        return node;
                    }
                    else
                    {
                        end = first - 1;
                        reparse = true;
                    }
                }
                if (!reparse)
                {
                    // In operand mode the edge token itself is dispatched, so an operand is always
                    // one token, a bracket group or a node already built.
                    operatorIndex = searchOperator ? formula.FindSplitOperator(start, end) : fromRight ? end : start;
                    if (operatorIndex < 0)
                    {
                        // FindSplitOperator found nothing to split on in this range.
                        builder.AddError(syntaxError, fromRight ? end : start);
                        return null;
                    }
                    string token = formula.tokens[operatorIndex];
                    // The original spelling is kept only for the unknown-token message at the end.
                    originalToken = formula.originalTokens[operatorIndex];
                    bool handled = false;
                    // In search mode the operator's own slot is left in place, so the next pass
                    // finds the new node there and detects the collapse.
                    bool clearOperator = searchOperator ? false : clear;
                    // When the operator is at the narrowed edge, operands are searched over the
                    // original bounds, reaching nodes left outside by bracket handling.
                    int rangeStart = start > operatorIndex - 1 ? originalStart : start;
                    int rangeEnd = operatorIndex + 1 > end ? originalEnd : end;
                    // Names starting with "." are properties that need an owner, so only plain
                    // names are treated as function calls here.
                    if (!token.StartsWith(@".") && MacroEngine.KnownNames.Contains(token))
                    {
                        int functionIndex;
                        if ((functionIndex = MacroEngine.FunctionNames.IndexOf(token)) >= 0)
                        {
                            handled = true;
                            var function = new ExpressionNode();
                            // The function node takes the name's position. ExecuteOpcode returns
                            // one kind mask per argument, which ParseArguments uses to check what
                            // follows.
                            formula.ReplaceWithNode(operatorIndex, function, builder);
                            var argumentKinds = engine.ExecuteOpcode(function, functionIndex);
                            if (!ParseArguments(function, formula, operatorIndex, rangeEnd, argumentKinds, builder))
                                return null;
                            if (!searchOperator)
                            {
                                if (clear)
                                    formula.ClearRange(operatorIndex, operatorIndex);
                                return function;
                            }
                        }
                    }
                    // In stop-at-separator mode a comma ends the parse; its index is recorded and
                    // the node collected so far is returned, which may be null.
                    if (stopAtSeparator && token == @",")
                    {
                        builder.SeparatorIndex = operatorIndex;
                        return node;
                    }
                    // NOT is unary: leftStart -1 tells CreateOperator to parse only the right side
                    // and to check that operand against itself.
                    if (token == @"NOT")
                    {
                        handled = true;
                        node = CreateOperator(new OperatorDelegate(engine.EvaluateNot), formula, operatorIndex, -1, rangeEnd, builder, OperatorKind.Logical, ResultMode.FromOperands, clearOperator);
                        if (node == null)
                            return null;
                        if (!searchOperator)
                            return node;
                    }
                    // All comparisons share CheckComparison. ResultMode.Boolean then types the
                    // node Boolean whatever kind the check returned. "!=" and "<>" both map to
                    // EvaluateNotEqual.
                    if (token == @"==" || token == @"!=" || token == @"<>" || token == @"<=" || token == @">=" || token == @"<" || token == @">")
                    {
                        handled = true;
                        OperatorDelegate comparison = null;
                        switch (token)
                        {
                            case @"==": comparison = new OperatorDelegate(engine.EvaluateEqual); break;
                            case @"!=":
                            case @"<>": comparison = new OperatorDelegate(engine.EvaluateNotEqual); break;
                            case @"<=": comparison = new OperatorDelegate(engine.EvaluateLessOrEqual); break;
                            case @">=": comparison = new OperatorDelegate(engine.EvaluateGreaterOrEqual); break;
                            case @"<": comparison = new OperatorDelegate(engine.EvaluateLess); break;
                            case @">": comparison = new OperatorDelegate(engine.EvaluateGreater); break;
                        }
                        node = CreateOperator(comparison, formula, operatorIndex, rangeStart, rangeEnd, builder, OperatorKind.Comparison, ResultMode.Boolean, clearOperator);
                        if (node == null)
                            return null;
                        if (!searchOperator)
                            return node;
                    }
                    // AND and OR are typed by CheckLogical, so their result is Boolean or Integer
                    // depending on the operands.
                    if (token == @"AND")
                    {
                        handled = true;
                        node = CreateOperator(new OperatorDelegate(engine.EvaluateAnd), formula, operatorIndex, rangeStart, rangeEnd, builder, OperatorKind.Logical, ResultMode.FromOperands, clearOperator);
                        if (node == null)
                            return null;
                        if (!searchOperator)
                            return node;
                    }
                    if (token == @"OR")
                    {
                        handled = true;
                        node = CreateOperator(new OperatorDelegate(engine.EvaluateOr), formula, operatorIndex, rangeStart, rangeEnd, builder, OperatorKind.Logical, ResultMode.FromOperands, clearOperator);
                        if (node == null)
                            return null;
                        if (!searchOperator)
                            return node;
                    }
                    // "*", "/" and "-" are typed by CheckArithmetic. "+" uses the Addition kind,
                    // which also accepts strings.
                    if (token == @"*")
                    {
                        handled = true;
                        node = CreateOperator(new OperatorDelegate(engine.Multiply), formula, operatorIndex, rangeStart, rangeEnd, builder, OperatorKind.Arithmetic, ResultMode.FromOperands, clearOperator);
                        if (node == null)
                            return null;
                        if (!searchOperator)
                            return node;
                    }
                    if (token == @"/")
                    {
                        handled = true;
                        node = CreateOperator(new OperatorDelegate(engine.Divide), formula, operatorIndex, rangeStart, rangeEnd, builder, OperatorKind.Arithmetic, ResultMode.FromOperands, clearOperator);
                        if (node == null)
                            return null;
                        if (!searchOperator)
                            return node;
                    }
                    if (token == @"+")
                    {
                        handled = true;
                        node = CreateOperator(new OperatorDelegate(engine.Add2), formula, operatorIndex, rangeStart, rangeEnd, builder, OperatorKind.Addition, ResultMode.FromOperands, clearOperator);
                        if (node == null)
                            return null;
                        if (!searchOperator)
                            return node;
                    }
                    if (token == @"-")
                    {
                        handled = true;
                        node = CreateOperator(new OperatorDelegate(engine.Subtract), formula, operatorIndex, rangeStart, rangeEnd, builder, OperatorKind.Arithmetic, ResultMode.FromOperands, clearOperator);
                        if (node == null)
                            return null;
                        if (!searchOperator)
                            return node;
                    }
                    // An assignment is typed as its left side's kind once CheckAssignment accepts
                    // it.
                    if (token == @"=")
                    {
                        handled = true;
                        node = CreateOperator(new OperatorDelegate(engine.AssignValue), formula, operatorIndex, rangeStart, rangeEnd, builder, OperatorKind.Assignment, ResultMode.FromOperands, clearOperator);
                        if (node == null)
                            return null;
                        if (!searchOperator)
                            return node;
                    }
                    Defaults keyKind;
                    int keyIndex;
                    // Keys are tried only when no operator matched. A list key followed by "("
                    // also consumes its bracketed index inside CreateKeyNode.
                    if (!handled && TryParseKey(token, out keyKind, out keyIndex))
                    {
                        handled = true;
                        node = CreateKeyNode(formula, operatorIndex, originalEnd, keyKind, keyIndex, builder, false);
                        if (node == null)
                            return null;
                        formula.ReplaceWithNode(operatorIndex, node, builder);
                        if (!searchOperator)
                        {
                            if (clear)
                                formula.ClearRange(operatorIndex, operatorIndex);
                            return node;
                        }
                    }
                    // A dotted name is split at the first dot into an owner and a rest that keeps
                    // the dot. For example, "I1.X.Y" gives owner "I1" and rest ".X.Y".
                    if (!handled)
                    {
                        int dotIndex = token.IndexOf('.');
                        if (dotIndex >= 0)
                        {
                            var owner = token.Substring(0, dotIndex);
                            var rest = token.Substring(dotIndex);
                            bool done = false;
                            int ownerIndex = -1;
                            ExpressionNode chain = null;
                            while (!done)
                            {
                                // Finds the longest known leading property. For ".X.Y", if ".X.Y"
                                // is unknown, the search backs up to the dot at 2 and tries ".X";
                                // if that is known, the rest becomes ".Y" for the next link.
                                string property = rest;
                                int position = rest.Length;
                                if (!MacroEngine.KnownNames.Contains(property))
                                {
                                    while ((position = rest.LastIndexOf('.', position - 1)) > 0)
                                    {
                                        property = rest.Substring(0, position);
                                        if (MacroEngine.KnownNames.Contains(property))
                                        {
                                            rest = rest.Substring(property.Length);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // The whole rest is a known name, so this is the last link.
                                    rest = "";
                                }
                                done = string.IsNullOrEmpty(rest);
                                if (!string.IsNullOrEmpty(property) && MacroEngine.KnownNames.Contains(property))
                                {
                                    int propertyIndex;
                                    if ((propertyIndex = MacroEngine.FunctionNames.IndexOf(property)) >= 0)
                                    {
                                        bool isKey = false;
                                        ExpressionNode target = null;
                                        keyKind = Defaults.None;
                                        keyIndex = -1;
                                        // The first link needs an owner: a key name, or, for an
                                        // empty owner just after ")", the node found before the
                                        // matching "(", with start widened to include it.
                                        if (chain == null)
                                        {
                                            isKey = TryParseKey(owner, out keyKind, out keyIndex);
                                            if (string.IsNullOrEmpty(owner) && operatorIndex > 0 && formula.originalTokens[operatorIndex - 1] == @")")
                                            {
                                                var openIndex = formula.FindMatchingParen(0, operatorIndex - 1, true);
                                                if (target == null && openIndex > 0)
                                                {
                                                    ownerIndex = openIndex - 1;
                                                    target = formula.slots[ownerIndex];
                                                    if (start > ownerIndex)
                                                        start = ownerIndex;
                                                }
                                            }
                                        }
                                        // Later links use the previous chain as their source.
                                        // Without a key, a target or a chain the property has
                                        // nothing to apply to, which is an error.
                                        if (isKey || target != null || chain != null)
                                        {
                                            // Key owners are built with noIndex, so no bracket
                                            // after the owner is consumed as a list index.
                                            var source = chain != null ? chain : isKey ? CreateKeyNode(formula, operatorIndex,
                                                originalEnd, keyKind, keyIndex, builder, true) : new ExpressionNode((object)target);
                                            if (source == null)
                                                return null;
                                            handled = true;
                                            // Each link wraps the previous one, so "I1.X.Y"
                                            // becomes Y applied to X applied to key I1.
                                            chain = new ExpressionNode();
                                            var supportedKinds = source.ResultKind;
                                            var argumentKinds = engine.ExecuteOpcode(chain, propertyIndex, ref supportedKinds);
                                            // ExecuteOpcode narrows supportedKinds to the value
                                            // kinds the property accepts; a source of any other
                                            // kind is rejected.
                                            if ((source.ResultKind & supportedKinds) == 0)
                                            {
                                                builder.AddError(@"Not supported property", operatorIndex);
                                                return null;
                                            }
                                            chain.Child = source;
                                            // When the owner is a node before a bracket group, the
                                            // link replaces that owner's slot and the property
                                            // token is cleared.
                                            if (ownerIndex >= 0)
                                            {
                                                formula.ClearRange(operatorIndex, operatorIndex);
                                                formula.ReplaceWithNode(ownerIndex, chain, builder);
                                            }
                                            else
                                            {
                                                formula.ReplaceWithNode(operatorIndex, chain, builder);
                                            }
                                            // Each property link may take its own bracketed
                                            // arguments, checked against ExecuteOpcode's masks.
                                            if (!ParseArguments(chain, formula, operatorIndex, rangeEnd, argumentKinds, builder))
                                                return null;
                                            if (!searchOperator && done)
                                            {
                                                if (clear)
                                                    formula.ClearRange(operatorIndex, operatorIndex);
                                                return chain;
                                            }
                                            // The next link is resolved from the remaining rest.
                                            continue;
                                        }
                                        else
                                        {
                                            builder.AddError(@"Property can't be used for an expression", operatorIndex);
                                            return null;
                                        }
                                    }
                                }
                                // A property that could not be resolved leaves the token
                                // unhandled; it then fails the literal checks and is reported as
                                // unknown.
                                if (!string.IsNullOrEmpty(property))
                                    handled = false;
                                done = true;
                            }
                        }
                    }
                    if (!handled)
                    {
                        object literal = null;
                        double number;
                        // String contents come from originalTokens without the surrounding quotes.
                        // Spaces inside were already restored by Tokenize.
                        if (token.StartsWith(@"""") && token.EndsWith(@""""))
                        {
                            handled = true;
                            literal = formula.originalTokens[operatorIndex].Substring(1, token.Length - 2);
                        }
                        else if (token == @"TRUE" || token == @"FALSE")
                        {
                            handled = true;
                            literal = token == @"TRUE";
                        }
                        else if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        {
                            handled = true;
                            if (token.IndexOf('.') >= 0)
                                literal = number;
                            else
                                literal = (long)Math.Round(number);
                        }
                        if (handled)
                        {
                            // The literal node takes the token's position, like any other operand.
                            node = new ExpressionNode(literal);
                            formula.ReplaceWithNode(operatorIndex, node, builder);
                            if (!searchOperator)
                            {
                                if (clear)
                                    formula.ClearRange(operatorIndex, operatorIndex);
                                return node;
                            }
                        }
                    }
                    // Nothing recognised the token, so the loop exits and the unknown-token error
                    // below is reported.
                    if (!handled)
                        break;
                }
            }
            builder.AddError(unknownTokenError + @" '" + originalToken + "'", operatorIndex);
            return null;
        }

        /// <summary>
        /// Builds the node for a key. List keys followed by "(" take an Integer index expression,
        /// and the node is then typed by the element kind. noIndex skips index parsing, which is
        /// used for property owners.
        /// </summary>
        ExpressionNode CreateKeyNode(FormulaTokens formula, int index, int end, Defaults kind, int keyIndex, NodeBuilder builder,
            bool noIndex)
        {
            Defaults resultKind;
            ExpressionNode indexNode = null;
            resultKind = kind;
            if (!noIndex)
            {
                // A list key without a following "(" keeps its list kind and refers to the whole
                // list.
                if (kind == Defaults.CharList || kind == Defaults.IntegerList || kind == Defaults.StringList)
                {
                    if (index + 1 < formula.originalTokens.Length && formula.originalTokens[index + 1] == @"(")
                    {
                        int closeIndex = formula.FindMatchingParen(index + 1, end, false);
                        if (closeIndex < 0)
                        {
                            builder.AddError(syntaxError + @" ')'", index);
                            return null;
                        }
                        // The range includes both brackets, so the recursive call handles them
                        // through its bracket-group branch.
                        indexNode = ParseRange(formula, index + 1, closeIndex, false, true, true, false, builder);
                        if (indexNode == null)
                        {
                            builder.AddError(indexExpressionError, index + 1);
                            return null;
                        }
                        // The index must be exactly Integer; a Double index such as 1.5 is
                        // rejected.
                        if (indexNode.ResultKind != Defaults.Integer)
                        {
                            builder.AddError(indexTypeError, index + 1);
                            return null;
                        }
                        // The index node takes the key's position and the bracket tokens are
                        // cleared. ParseRange then replaces that position again with the key node.
                        formula.ReplaceWithNode(index, indexNode, builder);
                        formula.ClearRange(index + 1, closeIndex);
                        // The element kind replaces the list kind, so "LI0(2)" is typed Integer.
                        if (kind == Defaults.CharList)
                            resultKind = Defaults.Char;
                        if (kind == Defaults.IntegerList)
                            resultKind = Defaults.Integer;
                        if (kind == Defaults.StringList)
                            resultKind = Defaults.String;
                    }
                }
            }
            // The address is looked up with the original kind, the list kind for indexed lists,
            // rather than the element kind.
            ExpressionNode keyNode = new ExpressionNode((object)resultKind);
            keyNode.Index = keyIndex;
            keyNode.Address = (int)engine.Context.GetAddress(kind, keyIndex);
            // The index expression is wrapped in another node before being attached as the key
            // node's child.
            if (indexNode != null)
                keyNode.Child = new ExpressionNode((object)indexNode);
            return keyNode;
        }

        /// <summary>
        /// Parses the bracketed arguments after a function or property at index, stopping at end.
        /// Each entry of argumentKinds is a kind mask for one argument, and entries with the lowest
        /// bit set count as required. Parsed arguments are attached to function, and the brackets
        /// and commas are cleared.
        /// </summary>
        bool ParseArguments(ExpressionNode function, FormulaTokens formula, int index, int end, System.Collections.Generic.List<int> argumentKinds,
            NodeBuilder builder)
        {
            int openIndex = -1, closeIndex = -1;
            int requiredCount = System.Linq.Enumerable.Count(argumentKinds, x => ((x & 1) != 0));
            int argumentCount = argumentKinds.Count;
            // The name is the last token, but arguments are required.
            if (index + 1 >= formula.TokenCount && requiredCount > 0)
            {
                builder.AddError(UiHelper.Decode(new byte[] { 39, 26, 18, 7, 1, 22, 7, 6, 66, 14, 7, 4, 22, 66, 0, 16, 3, 1, 9, 7, 22 }, 98),
                    index);
                return false;
            }
            if (index + 1 < formula.TokenCount && formula.originalTokens[index + 1] == @"(")
            {
                // A function that takes no arguments must be followed directly by "()", and both
                // tokens are consumed.
                if (argumentCount == 0)
                {
                    if (index + 2 >= formula.TokenCount || formula.originalTokens[index + 2] != @")")
                    {
                        builder.AddError(UiHelper.Decode(new byte[] { 191, 158, 209, 129, 144, 131, 144, 156, 148, 133, 148, 131, 209, 148, 137, 129, 148, 146, 133, 148, 149 }, 241),
                            index + 1);
                        return false;
                    }
                    formula.ClearRange(index + 1, index + 2);
                }
                else
                {
                    // openIndex and closeIndex stay -1 unless a bracketed list with arguments
                    // follows.
                    openIndex = (index + 1);
                    closeIndex = formula.FindMatchingParen(index + 1, end, false);
                    if (closeIndex < 0)
                    {
                        builder.AddError(UiHelper.Decode(new byte[] { 41, 30, 10, 14, 18, 9, 30, 31, 91, 9, 18, 28, 19, 15, 91, 25, 9, 26, 24, 16, 30, 15 }, 123),
                            end);
                        return false;
                    }
                }
            }
            else
            {
                // Without brackets, call forms are allowed only when every argument is optional,
                // and then none are parsed.
                if (requiredCount > 0)
                {
                    builder.AddError(UiHelper.Decode(new byte[] { 241, 198, 210, 214, 202, 209, 198, 199, 131, 207, 198, 197, 215, 131, 193, 209, 194, 192, 200, 198, 215 }, 163),
                        index);
                    return false;
                }
                argumentCount = 0;
            }
            int argumentStart = openIndex + 1;
            for (int argument = 0; argument < argumentCount; argument++)
            {
                // separator ends one before the value FindArgumentSeparator returns; adding one
                // back later gives the comma to clear. A negative value means the argument runs up
                // to the closing bracket.
                int separator = formula.FindArgumentSeparator(argumentStart, closeIndex) - 1;
                // A comma directly after the previous one leaves an empty argument.
                if (separator >= 0 && argumentStart > separator)
                {
                    builder.AddError(UiHelper.Decode(new byte[] { 115, 64, 85, 71, 95, 87, 92, 70, 18, 91, 65, 18, 95, 91, 65, 65, 91, 92, 85 }, 50),
                        index);
                    return false;
                }
                var argumentNode = ParseRange(formula, argumentStart, separator < 0 ? closeIndex - 1 : separator, false, true, true, false, builder);
                if (!builder.Success || argumentNode == null)
                {
                    // A failed optional argument (index at or past requiredCount) ends the list; a
                    // failed required argument is an error.
                    if (argument >= requiredCount) break;
                    builder.AddError(UiHelper.Decode(new byte[] { 142, 189, 168, 186, 162, 170, 161, 187, 239, 166, 188, 239, 162, 166, 188, 188, 166, 161, 168 }, 207),
                        openIndex);
                    return false;
                }
                // The argument's ResultKind bits must overlap its mask, so a kind outside the mask
                // is rejected.
                if (((int)argumentNode.ResultKind & argumentKinds[argument]) == 0)
                {
                    builder.AddError(UiHelper.Decode(new byte[] { 170, 143, 146, 147, 154, 221, 137, 132, 141, 152, 221, 146, 155, 221, 156, 143, 154, 136, 144, 152, 147, 137 }, 253),
                        argumentStart);
                    return false;
                }
                function.Child = argumentNode;
                // The comma is cleared and the next argument starts just after it.
                if (separator >= 0)
                {
                    separator++;
                    formula.ClearRange(separator, separator);
                    argumentStart = separator + 1;
                }
                else
                {
                    // The last argument ran to the closing bracket, so nothing remains to scan.
                    argumentStart = closeIndex;
                }
            }
            // After skipping the run of ")" tokens ending at closeIndex, any unconsumed token
            // before them is an extra argument.
            if (argumentCount > 0)
            {
                int lastIndex;
                for (lastIndex = closeIndex; lastIndex >= 0 && formula.originalTokens[lastIndex] == @")"; lastIndex--)
                    ;
                if (argumentStart < lastIndex)
                {
                    builder.AddError(@"Not recognized extra argument", argumentStart - 1);
                    return false;
                }
                formula.ClearRange(openIndex, closeIndex);
            }
            return true;
        }

        /// <summary>
        /// Convenience overload that never stops at a separator.
        /// </summary>
        ExpressionNode CreateOperator(OperatorDelegate function, FormulaTokens formula, int operatorIndex, int leftStart, int rightEnd, NodeBuilder builder,
            OperatorKind kind, ResultMode mode, bool clear)
        {
            return CreateOperator(function, formula, operatorIndex, leftStart, rightEnd, false, builder, kind, mode, clear);
        }

        /// <summary>
        /// Builds a node for the operator at operatorIndex. Its children are set in order: the
        /// bound delegate, then the left operand, then the right. The left operand is parsed from
        /// leftStart (when not negative) and the right up to rightEnd. The node is then typed by
        /// the check matching kind; null means an error was added.
        /// </summary>
        ExpressionNode CreateOperator(OperatorDelegate function, FormulaTokens formula, int operatorIndex, int leftStart, int rightEnd,
            bool stopAtSeparator, NodeBuilder builder, OperatorKind kind, ResultMode mode, bool clear)
        {
            if (function == null)
                return null;
            ExpressionNode operatorNode = new ExpressionNode();
            // A fresh delegate bound to function.Invoke is stored as the node's first child.
            operatorNode.Child = new OperatorDelegate(function.Invoke);
            formula.ReplaceWithNode(operatorIndex, operatorNode, builder);
            ExpressionNode left = null;
            ExpressionNode right = null;
            if (leftStart >= 0 && !stopAtSeparator)
            {
                // The left operand is taken from the right end of its range, so it is the token,
                // group or node directly before the operator.
                left = ParseRange(formula, leftStart, operatorIndex - 1, true, false, true, stopAtSeparator, builder);
                if (left == null)
                {
                    builder.AddError(leftOperandError, operatorIndex - 1);
                    return null;
                }
                operatorNode.Child = left;
            }
            // The right operand is parsed left to right in operand mode, taking only what directly
            // follows the operator.
            right = ParseRange(formula, stopAtSeparator ? operatorIndex : operatorIndex + 1, rightEnd, false, false, true, stopAtSeparator, builder);
            if (right == null)
            {
                builder.AddError(stopAtSeparator ? operandError : rightOperandError, operatorIndex + (stopAtSeparator ? 0 : 1));
                return null;
            }
            if (stopAtSeparator)
                formula.ReplaceWithNode(operatorIndex, right, builder);
            operatorNode.Child = right;
            int leftIndex = operatorIndex - 1, rightIndex = stopAtSeparator ? operatorIndex : operatorIndex + 1;
            // For unary operators the single operand stands in for both sides, so the checks apply
            // to it alone.
            if (leftStart < 0)
            {
                left = right;
                leftIndex = rightIndex;
            }
            var resultKind = Defaults.Undefined;
            switch (kind)
            {
                case OperatorKind.Logical:
                    resultKind = CheckLogical(left, right, leftIndex, rightIndex, builder);
                    break;
                case OperatorKind.Arithmetic:
                    resultKind = CheckArithmetic(left, right, leftIndex, rightIndex, builder);
                    break;
                case OperatorKind.Addition:
                    resultKind = CheckAddition(left, right, leftIndex, rightIndex, builder);
                    break;
                case OperatorKind.Comparison:
                    resultKind = CheckComparison(left, right, leftIndex, rightIndex, builder);
                    break;
                case OperatorKind.Assignment:
                    resultKind = CheckAssignment(left, right, leftIndex, rightIndex, builder);
                    break;
            }
            // Comparisons are always typed Boolean, whatever kind their check returned.
            if (mode == ResultMode.Boolean)
                resultKind = Defaults.Boolean;
            // A zero kind leaves the node's ResultKind as it was.
            if (resultKind != 0)
                operatorNode.ResultKind = resultKind;
            // A check that added an error makes the whole operator fail, even though the node was
            // built.
            if (!builder.Success)
                return null;
            if (clear)
                formula.ClearRange(operatorIndex, operatorIndex);
            return operatorNode;
        }

        /// <summary>
        /// Both operands must pass IsBoolean. The result is Boolean if either operand's kind is
        /// Boolean; otherwise it is Integer.
        /// </summary>
        Defaults CheckLogical(ExpressionNode left, ExpressionNode right, int leftIndex, int rightIndex, NodeBuilder builder)
        {
            if (!left.IsBoolean)
            {
                builder.AddError(booleanExpectedError, leftIndex);
                return Defaults.None;
            }
            if (!right.IsBoolean)
            {
                builder.AddError(booleanExpectedError, rightIndex);
                return Defaults.None;
            }
            if (left.ResultKind == Defaults.Boolean || right.ResultKind == Defaults.Boolean)
                return Defaults.Boolean;
            return Defaults.Integer;
        }

        /// <summary>
        /// Double wins over Integer: Integer * Double gives Double. Two numeric operands that are
        /// neither Double nor Integer give Boolean.
        /// </summary>
        Defaults CheckArithmetic(ExpressionNode left, ExpressionNode right, int leftIndex, int rightIndex, NodeBuilder builder)
        {
            if (!left.IsNumeric)
            {
                builder.AddError(numberExpectedError, leftIndex);
                return Defaults.None;
            }
            if (!right.IsNumeric)
            {
                builder.AddError(numberExpectedError, rightIndex);
                return Defaults.None;
            }
            if (left.ResultKind == Defaults.Double || right.ResultKind == Defaults.Double)
                return Defaults.Double;
            if (left.ResultKind == Defaults.Integer || right.ResultKind == Defaults.Integer)
                return Defaults.Integer;
            return Defaults.Boolean;
        }

        /// <summary>
        /// Any string operand makes the result String, so "A" + 1 is a String; otherwise the
        /// arithmetic rules apply.
        /// </summary>
        Defaults CheckAddition(ExpressionNode left, ExpressionNode right, int leftIndex, int rightIndex, NodeBuilder builder)
        {
            if (!left.IsNumeric && !left.IsString)
            {
                builder.AddError(addOperandError, leftIndex);
                return Defaults.None;
            }
            if (!right.IsNumeric && !right.IsString)
            {
                builder.AddError(addOperandError, rightIndex);
                return Defaults.None;
            }
            if (left.IsString || right.IsString)
                return Defaults.String;
            return CheckArithmetic(left, right, leftIndex, rightIndex, builder);
        }

        /// <summary>
        /// A char on either side types the check as Char, then strings and numbers follow the
        /// addition rules. CreateOperator overrides the result with Boolean anyway.
        /// </summary>
        Defaults CheckComparison(ExpressionNode left, ExpressionNode right, int leftIndex, int rightIndex, NodeBuilder builder)
        {
            if (!left.IsNumeric && !left.IsString && !left.IsChar)
            {
                builder.AddError(compareOperandError, leftIndex);
                return Defaults.None;
            }
            if (!right.IsNumeric && !right.IsString && !right.IsChar)
            {
                builder.AddError(compareOperandError, rightIndex);
                return Defaults.None;
            }
            if (left.IsChar || right.IsChar)
                return Defaults.Char;
            return CheckAddition(left, right, leftIndex, rightIndex, builder);
        }

        /// <summary>
        /// The left side must be assignable and not an SxKey, and must accept the right side; the
        /// result takes the left's kind.
        /// </summary>
        Defaults CheckAssignment(ExpressionNode left, ExpressionNode right, int leftIndex, int rightIndex, NodeBuilder builder)
        {
            if (!left.IsAssignable(engine.Context))
            {
                builder.AddError(notAssignableError, leftIndex);
                return Defaults.None;
            }
            if (left.ResultKind == Defaults.SxKey)
            {
                builder.AddError(readOnlyTargetError, leftIndex);
                return Defaults.None;
            }
            if (!left.IsCompatibleWith(right))
            {
                builder.AddError(assignTypeError, leftIndex);
                return Defaults.None;
            }
            return left.ResultKind;
        }

        /// <summary>
        /// Parses one source line. inComment carries an unclosed block comment across calls.
        /// Returns the root node, or null with errors in builder. An empty or comment-only line
        /// ends in ParseRange's empty-range branch and also yields null.
        /// </summary>
        public ExpressionNode Tokenize(string name, string text, int lineNumber, out NodeBuilder builder, ref bool inComment)
        {
            // inString tracks an open quote, verbatim marks a string opened by @", and
            // pendingQuote makes the next pass emit a quote at the same index.
            bool inString = false, pendingQuote = false, verbatim = false;
            // spaced feeds token splitting; plain keeps the line without the added spaces for
            // display.
            string displayText = @"";
            if (text.Length > 0)
            {
                var spaced = new System.Text.StringBuilder();
                var plain = new System.Text.StringBuilder();
                char previous = ' ';
                if (inComment)
                {
                    int commentEnd;
                    if ((commentEnd = text.IndexOf(@"*/", System.StringComparison.Ordinal)) >= 0)
                    {
                        text = text.Substring(commentEnd + 2);
                        inComment = false;
                    }
                    else
                    {
                        text = @"";
                    }
                }
                // Two-character operators and the escapes \\ and \" become single control
                // characters. The scan can then treat each as one character, and they are restored
                // after the loop.
                text = text.Replace(@"==", "\u0002");
                text = text.Replace(@"!=", "\u0003");
                text = text.Replace(@"<>", "\u0004");
                text = text.Replace(@"<=", "\u0005");
                text = text.Replace(@">=", "\u0006");
                text = text.Replace(@"\\", "\u0007");
                text = text.Replace(@"\""", "\u0008");
                // Escape sequences become real control characters everywhere. Outside strings a
                // tab is later turned into a space; inside verbatim strings all three are turned
                // back into their escapes.
                text = text.Replace(@"\t", "\t");
                text = text.Replace(@"\r", "\r");
                text = text.Replace(@"\n", "\n");
                for (int index = 0; index < text.Length; ++index)
                {
                    bool separate = false;
                    char ch = text[index];
                    // Set by the verbatim \" case below; the quote is emitted on the repeated pass
                    // over the same index.
                    if (pendingQuote)
                    {
                        ch = '"';
                        pendingQuote = false;
                    }
                    if (ch == '"')
                    {
                        inString = !inString;
                        // A string is verbatim only when "@" directly precedes its opening quote.
                        if (inString && index > 0 && text[index - 1] == '@')
                            verbatim = true;
                        else
                            verbatim = false;
                    }
                    else
                    {
                        if (!inString)
                        {
                            if (ch == '\'' ||
                                ch == '/' && index + 1 < text.Length && (text[index + 1] == '/' || text[index + 1] == '*'))
                            {
                                if (ch != '/' || text[index + 1] != '*')
                                    break; // Rest of the line is comment.
                                int commentEnd;
                                if ((commentEnd = text.IndexOf(@"*/", index + 1, System.StringComparison.Ordinal)) >= 0)
                                {
                                    // A block comment closed on this line is removed, and index is
                                    // stepped back so the character that moved into its place is
                                    // read next.
                                    text = text.Remove(index, commentEnd + 2 - index);
                                    index--;
                                    continue;
                                }
                                else
                                {
                                    // The comment runs past the line end, so the next call starts
                                    // in comment mode.
                                    inComment = true;
                                    break;
                                }
                            }
                            // The comparison placeholders 2–6 and single-character operators,
                            // brackets and commas get spaces around them so they split into their
                            // own tokens.
                            separate = (ch >= 2 && ch <= 6) || (ch == '=' || ch == '<' || ch == '>' || ch == '(' || ch == ')' || ch == '*' || ch == '/') || ch == ',';
                            // A sign stays attached only after a separator or comparison, so
                            // "A=-5" gives the tokens "A", "=" and "-5". A sign at line start,
                            // where previous is still a space, is split off.
                            if (ch == '+' || ch == '-')
                            {
                                if (previous < 2 || previous > 6)
                                {
                                    switch (previous)
                                    {
                                        case ',':
                                        case '=':
                                        case '<':
                                        case '>':
                                        case '(':
                                        case '*':
                                        case '/':
                                            break;
                                        default:
                                            separate = true; break;
                                    }
                                }
                            }
                            if (separate)
                                spaced.Append(' ');
                            // Tabs and non-breaking spaces become plain spaces, so they split
                            // tokens.
                            if (ch == '\t' || ch == '\xA0')
                                ch = ' ';
                            // The "@" of a verbatim string goes only to the display text, so the
                            // token starts with the quote.
                            if (ch == '@' && index + 1 < text.Length && text[index + 1] == '"')
                            {
                                plain.Append(@"@");
                                continue;
                            }
                        }
                        else
                        {
                            // Spaces inside strings become \x1, so the split on spaces keeps a
                            // string in one token; they are turned back after splitting.
                            if (ch == ' ')
                                ch = '\x1'; // Spaces inside literal strings must not be changed.
                            // An escaped backslash becomes one backslash; in a verbatim string an
                            // extra one is added, keeping both characters.
                            if (ch == '\x7') // '\'
                            {
                                if (verbatim)
                                {
                                    spaced.Append(@"\");
                                    plain.Append(@"\");
                                }
                                ch = '\\';
                            }
                            if (ch == '\x8') // '"'
                            {
                                // In a verbatim string a backslash does not escape, so \" becomes
                                // a backslash, and the re-read index then produces a quote that
                                // closes the string.
                                if (verbatim)
                                {
                                    ch = '\\';
                                    pendingQuote = true;
                                    index--;
                                }
                                else
                                {
                                    ch = '"';
                                }
                            }
                            // Verbatim strings keep their escape sequences as written, so real
                            // tab, CR and LF are turned back into backslash forms.
                            if (verbatim)
                            {
                                if (ch == '\t')
                                {
                                    spaced.Append(@"\");
                                    plain.Append(@"\");
                                    ch = 't';
                                }
                                if (ch == '\r')
                                {
                                    spaced.Append(@"\");
                                    plain.Append(@"\");
                                    ch = 'r';
                                }
                                if (ch == '\n')
                                {
                                    spaced.Append(@"\");
                                    plain.Append(@"\");
                                    ch = 'n';
                                }
                            }
                        }
                    }
                    // Separators have a space added before and after them in spaced; plain gets
                    // the character alone.
                    spaced.Append(ch);
                    plain.Append(ch);
                    if (separate)
                        spaced.Append(' ');
                    // previous skips whitespace, so "= -5" still keeps the sign attached.
                    if (!char.IsWhiteSpace(text, index))
                        previous = ch;
                }
                // The control placeholders are turned back into their two-character forms in both
                // outputs.
                text = spaced.ToString();
                text = text.Replace("\u0002", @"==");
                text = text.Replace("\u0003", @"!=");
                text = text.Replace("\u0004", @"<>");
                text = text.Replace("\u0005", @"<=");
                text = text.Replace("\u0006", @">=");
                text = text.Replace("\u0007", @"\\");
                text = text.Replace("\u0008", @"\""");
                displayText = plain.ToString();
                displayText = displayText.Replace("\u0002", @"==");
                displayText = displayText.Replace("\u0003", @"!=");
                displayText = displayText.Replace("\u0004", @"<>");
                displayText = displayText.Replace("\u0005", @"<=");
                displayText = displayText.Replace("\u0006", @">=");
                displayText = displayText.Replace("\u0007", @"\\");
                displayText = displayText.Replace("\u0008", @"\""");
            }
            // Splitting drops empty entries, so runs of spaces do not create tokens.
            string[] tokens = text.Split(new char[] { ' ' },
            System.StringSplitOptions.RemoveEmptyEntries);
            int tokenIndex;
            for (tokenIndex = 0; tokenIndex < tokens.Length; tokenIndex++)
                tokens[tokenIndex] = tokens[tokenIndex].Replace('\x1', ' ').Trim();
            var tokenList = tokens.ToList();
            int position;
            string token;
            // Each comparison gets its operands bracketed, right side first. A bracketed left side
            // moves the operator two places right, hence the skip: "A + 1 == B" becomes "( A + 1 )
            // == B", and position moves from 3 to 5.
            for (position = 0; position < tokenList.Count; position++)
            {
                token = tokenList[position];
                if (token == @"==" || token == @"!=" || token == @"<>" || token == @">=" || token == @"<=" || token == @">" || token == @"<")
                {
                    WrapOperand(tokenList, position, true);
                    if (WrapOperand(tokenList, position, false))
                        position += 2;
                }
            }
            if (tokenList.Count != tokens.Length)
                tokens = tokenList.ToArray();
            // The token list, now final, is what both FormulaTokens and the builder see, so error
            // indexes refer to these tokens.
            FormulaTokens formula = new FormulaTokens(tokens, engine.mainForm.precedenceTable);
            displayText = displayText.Replace('\x1', ' ');
            builder = new NodeBuilder(name, displayText, lineNumber, tokens);
            // An unclosed quote is reported at the last token, and no parse is attempted.
            if (inString)
            {
                builder.AddError(UiHelper.Decode(new byte[] { 181, 142, 148, 133, 146, 141, 137, 142, 129, 148, 133, 132, 192, 145, 149, 143, 148, 133, 132, 192, 147, 148, 146, 137, 142, 135 }, 224),
                    tokens.Length - 1);
                return null;
            }
            ExpressionNode root = ParseRange(formula, 0, tokens.Length - 1, false, true, true, false, builder);
            return root;
        }

        /// <summary>
        /// Brackets the operand on one side of a comparison, walking forward or backward from the
        /// operator. The walk stops at an assignment, a comma, IF, ELSEIF, LOOP or ENDLOOP, or an
        /// unmatched bracket. It gives up if it meets a logical or comparison operator. Returns
        /// true only when "(" was inserted before the operator, which shifts the operator two
        /// places.
        /// </summary>
        private bool WrapOperand(System.Collections.Generic.List<string> tokens, int operatorIndex, bool forward)
        {
            int count = tokens.Count, depth = 0;
            int step = forward ? 1 : -1;
            int first = operatorIndex + step;
            int position = first;
            int last = position;
            string open = forward ? @"(" : @")";
            string close = forward ? @")" : @"(";
            while (position >= 0 && position < count)
            {
                // Keywords are compared in upper case, so "and" stops the walk like "AND".
                string token = tokens[position].ToUpper();
                if (token == open)
                {
                    depth++;
                }
                else if (token == close)
                {
                    // A closing bracket with no partner inside the walk ends the operand.
                    if (--depth < 0)
                        break;
                }
                else
                {
                    // These tokens end the walk at any bracket depth.
                    if (token == @"=" || token == @"," || token == @"IF" || token == @"ELSEIF" || token == @"LOOP" || token == @"ENDLOOP")
                        break;
                    // An operand already holding logical or comparison operators is left for the
                    // parser's own precedence handling.
                    if (token == @"AND" || token == @"OR" || token == @"NOT" ||
                        token == @"==" || token == @"!=" || token == @"<>" || token == @">=" || token == @"<=" || token == @">" || token == @"<")
                        return false;
                }
                last = position;
                position += step;
            }
            // A single-token operand needs no brackets.
            if (first != last)
            {
                // Brackets are added unless the span already starts and ends with
                // matching-direction brackets.
                if (tokens[first] != open || tokens[last] != close)
                {
                    int low = (first < last ? first : last);
                    int high = (first >= last ? first : last);
                    // ")" is inserted first, so inserting "(" at low does not shift the high
                    // position.
                    if (high + 1 >= count)
                        tokens.Add(@")");
                    else
                        tokens.Insert(high + 1, @")");
                    tokens.Insert(low, @"(");
                    return true;
                }
            }
            return false;
        }
    }
}
