using System;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.CompilerServices;

namespace XmlEditor
{
	internal partial class MacroEngine
	{
		/// <summary>
		/// Binds the handler for one macro instruction to the node and sets the node's result kind.
		/// It returns the expected argument kind codes in argument order, so the order of the Add
		/// calls matters. The returned list is new on every call and never null. outputKind works
		/// both ways. On entry it holds the kind left by the preceding step. On exit it holds the
		/// kind this instruction produces, or None if the case sets nothing.
		/// </summary>
		public List<int> ExecuteOpcode(ExpressionNode node, int opcode, ref Defaults outputKind)
		{
			// Keep the incoming kind before the next line overwrites it. Opcodes 126, 174, 75, 238
			// and 121 derive their kinds from this saved value.
			Defaults previousKind = outputKind;
			List<int> result = new List<int>();
			// Reset first so that every case which does not set an output kind reports None, not
			// the caller's old value.
			outputKind = Defaults.None;
			// The case labels below match the value returned by Resolve, not the raw code passed
			// in.
			opcode = OpcodeTable.Resolve(opcode);
			// An opcode with no case leaves the node's handler, result kind and statement
			// unchanged. It returns an empty list with outputKind None.
			switch (opcode)
			{
			case 2:
				node.Handler = InsertText;
				node.ResultKind = Defaults.Any;
				result.Add(8);
				result.Add(8);
				result.Add(24);
				result.Add(32);
				break;
			case 136:
				node.Handler = Pause;
				node.ResultKind = Defaults.Number;
				result.Add(9);
				break;
			case 46:
				node.Handler = ParseDate;
				node.ResultKind = Defaults.Date;
				result.Add(1057);
				break;
			case 204:
				node.Handler = SplitText;
				node.ResultKind = Defaults.Flag;
				result.Add(33);
				result.Add(24);
				outputKind = Defaults.Text;
				break;
			case 126:
			{
				node.Handler = PopLast;
				Defaults resultKind = Defaults.Unknown;
				// Only Numeric, Flag and Mixed are mapped. Any other incoming kind leaves the
				// result kind Unknown.
				switch (previousKind)
				{
				case Defaults.Numeric:
					resultKind = Defaults.Number;
					break;
				case Defaults.Flag:
					resultKind = Defaults.Text;
					break;
				case Defaults.Mixed:
					resultKind = Defaults.Any;
					break;
				}
				node.ResultKind = resultKind;
				// Inherited tells the caller that the output follows the incoming kind rather than
				// a fixed kind.
				outputKind = Defaults.Inherited;
				break;
			}
			case 45:
				node.Handler = MakeArray;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Array;
				result.Add(1057);
				result.Add(9);
				result.Add(1056);
				result.Add(1056);
				break;
			case 138:
				node.Handler = BindObject;
				node.ResultKind = Defaults.Any;
				result.Add(24);
				outputKind = Defaults.Any;
				break;
			case 227:
				node.Handler = Calculate;
				node.ResultKind = Defaults.Number;
				result.Add(12);
				result.Add(12);
				break;
			case 27:
				node.Handler = InsertIndentation;
				node.ResultKind = Defaults.Number;
				result.Add(9);
				result.Add(8);
				result.Add(8);
				break;
			case 174:
			{
				node.Handler = AppendToList;
				node.ResultKind = Defaults.Number;
				// The element kind of the single argument depends on the incoming kind. For
				// example, Numeric becomes NumberArray and Flag becomes TextArray. Anything
				// outside the three mapped kinds stays Unknown.
				Defaults argumentKind = Defaults.Unknown;
				switch (previousKind)
				{
				case Defaults.Numeric:
					argumentKind = Defaults.NumberArray;
					break;
				case Defaults.Flag:
					argumentKind = Defaults.TextArray;
					break;
				case Defaults.Mixed:
					argumentKind = Defaults.AnyArray;
					break;
				}
				// Bit 0 is forced on in the derived kind. With Numeric incoming, the entry is
				// (int)NumberArray with bit 0 set. If nothing matched, the entry is (int)Unknown
				// with bit 0 set.
				result.Add(1 | (int)argumentKind);
				outputKind = Defaults.Inherited;
				break;
			}
			case 99:
				node.Handler = GetSessionText;
				node.ResultKind = Defaults.Text;
				result.Add(8);
				break;
			case 89:
				node.Handler = ToArray;
				node.ResultKind = Defaults.Mixed;
				outputKind = Defaults.Array;
				result.Add(1057);
				break;
			case 114:
				node.Handler = SetFormat;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Array;
				result.Add(9);
				result.Add(9);
				result.Add(8);
				result.Add(8);
				result.Add(8);
				break;
			case 100:
				node.Handler = FindLastIndex;
				node.ResultKind = Defaults.Number;
				result.Add(41);
				result.Add(8);
				result.Add(8);
				result.Add(24);
				outputKind = Defaults.Text;
				break;
			case 162:
				node.Handler = SetAutoIndent;
				node.ResultKind = Defaults.Number;
				result.Add(24);
				break;
			case 103:
				// No result kind is assigned here, so the node keeps whatever ResultKind it
				// already had. The same holds for 81, 219, 30, 29 and 115.
				node.Handler = RequestBreak;
				break;
			case 130:
				// Break, Wend, Else and EndIf are structural markers only. They take no arguments
				// and run Noop, so the statement kind alone drives control flow.
				node.Statement = StatementKind.Break;
				node.Handler = Noop;
				break;
			case 178:
				node.Statement = StatementKind.Wend;
				node.Handler = Noop;
				break;
			case 13:
				node.Handler = TextStartsWith;
				node.ResultKind = Defaults.Number;
				result.Add(41);
				result.Add(24);
				outputKind = Defaults.Text;
				break;
			case 213:
				node.Handler = ReadCell;
				node.ResultKind = Defaults.Any;
				outputKind = Defaults.Any;
				break;
			case 104:
				node.Handler = IsElementNode;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Any;
				break;
			case 206:
				node.Handler = IsItemSelected;
				node.ResultKind = Defaults.Number;
				result.Add(9);
				break;
			case 192:
				node.Handler = IsSelected;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Any;
				break;
			case 123:
				node.Handler = ExecuteMenu;
				node.ResultKind = Defaults.Text;
				result.Add(8);
				break;
			case 20:
				node.Handler = GetCaretLine;
				node.ResultKind = Defaults.Number;
				result.Add(8);
				break;
			case 16:
				node.Handler = GetCellIndex;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Any;
				break;
			case 154:
				node.Handler = StopRecording;
				node.ResultKind = Defaults.Number;
				result.Add(24);
				break;
			case 10:
				node.Handler = InsertItem;
				node.ResultKind = Defaults.Number;
				result.Add(65);
				result.Add(24);
				result.Add(24);
				result.Add(24);
				break;
			case 247:
				node.Handler = ApplyOptions;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Variadic;
				result.Add(24);
				result.Add(24);
				result.Add(24);
				result.Add(24);
				result.Add(24);
				result.Add(24);
				break;
			case 43:
				node.Handler = MoveRange;
				node.ResultKind = Defaults.Number;
				result.Add(41);
				result.Add(40);
				outputKind = Defaults.Any;
				break;
			case 202:
				node.Handler = DeleteItems;
				node.ResultKind = Defaults.Number;
				result.Add(9);
				result.Add(8);
				outputKind = Defaults.Inherited;
				break;
			case 161:
				node.Handler = OpenFrame;
				node.ResultKind = Defaults.Number;
				result.Add(1057);
				break;
			case 81:
				node.Handler = ClearLog;
				break;
			case 78:
				node.Handler = WaitForResult;
				node.ResultKind = Defaults.Any;
				break;
			case 240:
				node.Handler = GetPosition;
				node.ResultKind = Defaults.Number;
				break;
			case 79:
				node.Handler = GetLineCount;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Any;
				break;
			case 62:
				node.Handler = GetActiveWindow;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Any;
				break;
			case 242:
				node.Handler = ReplaceRange;
				node.ResultKind = Defaults.Number;
				result.Add(1057);
				result.Add(24);
				result.Add(12);
				result.Add(32);
				break;
			case 188:
				node.Handler = ConfirmMessage;
				result.Add(1085);
				node.ResultKind = Defaults.Number;
				break;
			case 160:
				node.Handler = SubstringOf;
				node.ResultKind = Defaults.Text;
				result.Add(9);
				result.Add(8);
				outputKind = Defaults.Text;
				break;
			case 4:
				node.Handler = CloseHostWindow;
				node.ResultKind = Defaults.Number;
				break;
			case 121:
				node.Handler = SliceList;
				// The result kind is the kind that arrived on entry, passed straight through. It
				// can therefore be None or any other kind the previous step left.
				node.ResultKind = previousKind;
				result.Add(9);
				result.Add(9);
				outputKind = Defaults.Inherited;
				break;
			case 58:
				node.Handler = StringContains;
				node.ResultKind = Defaults.Number;
				result.Add(41);
				result.Add(24);
				outputKind = Defaults.Text;
				break;
			case 250:
				node.Handler = SetFormat2;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Range;
				result.Add(33);
				result.Add(33);
				result.Add(33);
				result.Add(32);
				break;
			case 82:
				node.Handler = SetTimeout;
				node.ResultKind = Defaults.Number;
				result.Add(25);
				break;
			case 51:
				node.Handler = SetSelectionMode;
				node.ResultKind = Defaults.Number;
				result.Add(8);
				break;
			case 77:
				node.Handler = OpenFile;
				node.ResultKind = Defaults.Number;
				result.Add(1057);
				result.Add(8);
				result.Add(8);
				break;
			case 168:
				node.Handler = ZipArrays;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Array;
				result.Add(1057);
				result.Add(1057);
				break;
			case 101:
				node.Handler = SaveFile;
				node.ResultKind = Defaults.Number;
				result.Add(1056);
				break;
			case 212:
				node.Handler = LoadFile2;
				node.ResultKind = Defaults.Text;
				result.Add(1057);
				result.Add(24);
				result.Add(32);
				break;
			case 118:
				node.Handler = GetCollection;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.ItemList;
				break;
			case 201:
				node.Handler = GetFileSize;
				node.ResultKind = Defaults.Number;
				result.Add(1057);
				break;
			case 30:
				node.Handler = SetStatus;
				result.Add(25);
				break;
			case 139:
				node.Handler = WriteLog;
				node.ResultKind = Defaults.Number;
				result.Add(1085);
				result.Add(8);
				break;
			case 64:
				node.Handler = GetClipboardText;
				node.ResultKind = Defaults.Text;
				break;
			case 228:
				node.Handler = FindNode;
				node.ResultKind = Defaults.Any;
				result.Add(24);
				result.Add(8);
				break;
			case 55:
				node.Handler = FindMatch;
				node.ResultKind = Defaults.Any;
				result.Add(61);
				outputKind = Defaults.Any;
				break;
			case 57:
				node.Handler = ApplyFormatting;
				node.ResultKind = Defaults.Number;
				result.Add(9);
				result.Add(64);
				break;
			case 29:
				node.Handler = SendKeyCombo;
				result.Add(33);
				result.Add(24);
				result.Add(24);
				result.Add(24);
				break;
			case 163:
				node.Handler = GetFrameStatus;
				node.ResultKind = Defaults.Text;
				break;
			case 49:
				node.Handler = GetModified;
				node.ResultKind = Defaults.Number;
				break;
			case 9:
				node.Handler = ReadFileLines;
				node.ResultKind = Defaults.Flag;
				result.Add(1057);
				result.Add(8);
				break;
			case 132:
				node.Handler = SaveTextFile;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Collection;
				result.Add(1057);
				result.Add(8);
				break;
			case 69:
				node.Handler = ApplyStyle;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Variadic;
				result.Add(25);
				result.Add(24);
				result.Add(24);
				result.Add(24);
				result.Add(24);
				result.Add(24);
				result.Add(24);
				break;
			case 98:
				node.Handler = RemoveItem;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Collection;
				result.Add(1057);
				result.Add(8);
				break;
			case 96:
				node.Handler = GetTabNames;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Any;
				break;
			case 85:
				node.Handler = SetTextStyle;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Variadic;
				result.Add(32);
				result.Add(32);
				result.Add(32);
				break;
			case 219:
				node.Handler = RequestExit;
				break;
			case 21:
				node.Handler = FormatText;
				node.ResultKind = Defaults.Flag;
				result.Add(32);
				result.Add(32);
				result.Add(24);
				result.Add(32);
				break;
			case 24:
				node.Handler = ReplaceText;
				node.ResultKind = Defaults.Text;
				result.Add(33);
				result.Add(33);
				outputKind = Defaults.Text;
				break;
			case 75:
			case 238:
			{
				// Opcodes 75 and 238 share the argument layout and kind derivation. Only the bound
				// handler differs.
				bool pressKey = opcode == 238;
				if (pressKey)
				{
					node.Handler = PressKey;
				}
				else
				{
					node.Handler = TextEndsWith;
				}
				node.ResultKind = Defaults.Number;
				// Mixed maps to Any here, where 174 maps it to AnyArray. Numeric and Flag map to
				// the list kinds, not the array kinds.
				Defaults argumentKind = Defaults.Unknown;
				switch (previousKind)
				{
				case Defaults.Numeric:
					argumentKind = Defaults.NumberList;
					break;
				case Defaults.Flag:
					argumentKind = Defaults.TextList;
					break;
				case Defaults.Mixed:
					argumentKind = Defaults.Any;
					break;
				}
				// The derived first argument is followed by two fixed arguments. The list always
				// has three entries, even when the kind stayed Unknown.
				result.Add(1 | (int)argumentKind);
				result.Add(8);
				result.Add(8);
				outputKind = Defaults.Inherited;
				break;
			}
			case 124:
				node.Handler = IsReadOnlyCell;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Any;
				break;
			case 153:
				node.Handler = SelectByMode;
				node.ResultKind = Defaults.Number;
				result.Add(8);
				result.Add(24);
				break;
			case 190:
				node.Handler = LoadFile;
				node.ResultKind = Defaults.Any;
				outputKind = Defaults.Array;
				result.Add(1057);
				result.Add(1056);
				break;
			case 6:
				node.Handler = ToNumber;
				node.ResultKind = Defaults.Number;
				result.Add(1069);
				break;
			case 193:
				node.Handler = SetViewMode;
				node.ResultKind = Defaults.Number;
				result.Add(8);
				break;
			case 76:
				node.Handler = GetLength;
				node.ResultKind = Defaults.Number;
				break;
			case 147:
				node.Handler = GetFolderName;
				node.ResultKind = Defaults.Text;
				outputKind = Defaults.Text;
				break;
			case 187:
				node.Handler = ToggleTabVisibility;
				node.ResultKind = Defaults.Number;
				result.Add(1057);
				result.Add(8);
				break;
			case 35:
				node.Handler = GetItems;
				node.ResultKind = Defaults.Flag;
				outputKind = Defaults.Any;
				break;
			// Else binds no result kind and no arguments. It relies on a preceding If or ElseIf
			// node for its meaning.
			case 86:
				node.Statement = StatementKind.Else;
				node.Handler = Noop;
				break;
			case 42:
				node.Handler = GetCellTag;
				node.ResultKind = Defaults.Text;
				outputKind = Defaults.Any;
				break;
			case 152:
				node.Handler = GetCurrentItem;
				node.ResultKind = Defaults.Any;
				outputKind = Defaults.Any;
				break;
			case 218:
				node.Handler = PromptInput;
				result.Add(1085);
				result.Add(60);
				result.Add(60);
				node.ResultKind = Defaults.Text;
				break;
			case 66:
				node.Handler = ComposeText;
				node.ResultKind = Defaults.Number;
				result.Add(33);
				result.Add(24);
				result.Add(24);
				result.Add(24);
				break;
			case 234:
				node.Handler = GetFiles;
				node.ResultKind = Defaults.Flag;
				result.Add(1057);
				result.Add(32);
				result.Add(24);
				break;
			case 68:
				node.Handler = GetCellText;
				node.ResultKind = Defaults.Text;
				result.Add(9);
				result.Add(41);
				outputKind = Defaults.Any;
				break;
			case 229:
				node.Handler = SetClipboardText;
				node.ResultKind = Defaults.Number;
				result.Add(33);
				outputKind = Defaults.Any;
				break;
			case 83:
				node.Handler = GetSelection;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Sequence;
				break;
			case 215:
				node.Handler = SetCellRange;
				outputKind = Defaults.Any;
				result.Add(24);
				node.ResultKind = Defaults.Number;
				break;
			case 151:
				node.Handler = ShowMessage2;
				result.Add(1085);
				node.ResultKind = Defaults.Number;
				break;
			case 224:
				node.Handler = GetSelectedItems;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Inherited;
				break;
			case 252:
				node.Handler = ActivateTab;
				node.ResultKind = Defaults.Number;
				result.Add(32);
				break;
			case 209:
				node.Statement = StatementKind.EndIf;
				node.Handler = Noop;
				break;
			case 23:
				node.Handler = GetChildren;
				node.ResultKind = Defaults.Mixed;
				outputKind = Defaults.Any;
				break;
			case 110:
				node.Handler = FindText;
				node.ResultKind = Defaults.Number;
				result.Add(41);
				result.Add(8);
				result.Add(8);
				result.Add(24);
				outputKind = Defaults.Text;
				break;
			case 159:
				node.Handler = ResolveTableOf;
				node.ResultKind = Defaults.Any;
				outputKind = Defaults.Any;
				break;
			case 241:
				node.Handler = SetCellText;
				node.ResultKind = Defaults.Any;
				result.Add(9);
				result.Add(41);
				outputKind = Defaults.Any;
				break;
			case 61:
				node.Handler = SetSelection;
				node.ResultKind = Defaults.Any;
				outputKind = Defaults.Array;
				result.Add(1057);
				result.Add(8);
				result.Add(1056);
				result.Add(1056);
				break;
			case 239:
				node.Handler = GetDirectories;
				node.ResultKind = Defaults.Flag;
				result.Add(1057);
				result.Add(32);
				result.Add(24);
				break;
			case 205:
				node.Handler = FindItem;
				node.ResultKind = Defaults.Any;
				result.Add(9);
				outputKind = Defaults.Any;
				break;
			case 253:
				// If and ElseIf both evaluate one condition argument through Evaluate. Their
				// result kind is Statement, which marks the node as a control statement rather
				// than a value.
				node.Statement = StatementKind.If;
				node.Handler = Evaluate;
				node.ResultKind = Defaults.Statement;
				result.Add(24);
				break;
			case 199:
				node.Statement = StatementKind.ElseIf;
				node.Handler = Evaluate;
				node.ResultKind = Defaults.Statement;
				result.Add(24);
				break;
			case 129:
				node.Handler = FindAndSelect;
				node.ResultKind = Defaults.Number;
				result.Add(33);
				result.Add(33);
				result.Add(24);
				outputKind = Defaults.Any;
				break;
			case 8:
				node.Handler = GetText;
				node.ResultKind = Defaults.Text;
				outputKind = Defaults.Any;
				break;
			case 56:
				node.Handler = TextIndexOf;
				node.ResultKind = Defaults.Number;
				result.Add(41);
				result.Add(24);
				outputKind = Defaults.Text;
				break;
			case 251:
				// While and Until use EvaluateFirst instead of Evaluate, each with a single
				// condition argument.
				node.Statement = StatementKind.While;
				node.Handler = EvaluateFirst;
				node.ResultKind = Defaults.Statement;
				result.Add(25);
				break;
			case 119:
				node.Handler = GetLineText;
				node.ResultKind = Defaults.Number;
				result.Add(9);
				break;
			case 60:
				node.Handler = IsIndexSelected;
				node.ResultKind = Defaults.Number;
				result.Add(9);
				break;
			case 97:
				// Until shares its handler and argument code with While. Only the statement kind
				// tells them apart.
				node.Statement = StatementKind.Until;
				node.Handler = EvaluateFirst;
				node.ResultKind = Defaults.Statement;
				result.Add(25);
				break;
			case 117:
				node.Handler = RunSearch;
				node.ResultKind = Defaults.Text;
				outputKind = Defaults.Array;
				result.Add(1057);
				result.Add(1056);
				break;
			case 115:
				node.Handler = AppendText;
				result.Add(1085);
				outputKind = Defaults.Collection;
				break;
			case 230:
				node.Handler = GetSelectedText;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Any;
				break;
			case 166:
				node.Handler = GetCaption;
				node.ResultKind = Defaults.Any;
				break;
			case 133:
				node.Handler = GetFileName;
				// Result and output kind are both Text here, so a following step that reads the
				// incoming kind sees Text.
				node.ResultKind = Defaults.Text;
				outputKind = Defaults.Text;
				break;
			case 254:
				node.Handler = GetFirstItem;
				node.ResultKind = Defaults.Any;
				outputKind = Defaults.Any;
				break;
			case 235:
				node.Handler = SheetName;
				result.Add(1056);
				node.ResultKind = Defaults.Number;
				break;
			case 208:
				node.Handler = ShowMessage;
				result.Add(1085);
				node.ResultKind = Defaults.Number;
				break;
			case 107:
				node.Handler = SetBasePath;
				result.Add(1056);
				node.ResultKind = Defaults.Number;
				break;
			case 47:
				node.Handler = GetValue;
				node.ResultKind = Defaults.Any;
				outputKind = Defaults.Any;
				break;
			case 116:
				node.Handler = GetActiveItem;
				node.ResultKind = Defaults.Any;
				break;
			case 71:
				node.Handler = BrowseFolder;
				node.ResultKind = Defaults.Text;
				result.Add(32);
				result.Add(32);
				break;
			case 122:
				node.Handler = RunProgram;
				node.ResultKind = Defaults.Text;
				result.Add(33);
				result.Add(32);
				result.Add(24);
				result.Add(32);
				break;
			case 34:
				node.Handler = SetReadOnly;
				node.ResultKind = Defaults.Number;
				result.Add(8);
				break;
			case 180:
				node.Handler = SetOption;
				node.ResultKind = Defaults.Number;
				result.Add(1057);
				// This is the only case that lists 257 as an argument code.
				result.Add(257);
				result.Add(8);
				break;
			case 41:
				node.Handler = GetMainFormState;
				node.ResultKind = Defaults.Flag;
				break;
			case 164:
				node.Handler = IsDocumentModified;
				node.ResultKind = Defaults.Number;
				outputKind = Defaults.Array;
				break;
			}
			return result;
		}
	}
}
