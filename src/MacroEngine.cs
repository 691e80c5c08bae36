using System;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;

namespace XmlEditor
{
	internal partial class MacroEngine
	{
		/// <summary>
		/// The built-in names the parser knows: FunctionNames lists them in the order of
		/// OpcodeTable (a property's name starts with a dot), KnownNames holds every name the parser
		/// accepts, and KnownObjects the names that take an object's priority. The names are
		/// script text the program hides, and no list of them is held here, so the lists
		/// start empty and the parser reports a built-in name as unknown.
		/// </summary>
		internal static readonly List<string> FunctionNames = new List<string>();
		internal static readonly HashSet<string> KnownNames = new HashSet<string>();
		internal static readonly HashSet<string> KnownObjects = new HashSet<string>();

		internal ScriptContext Context;
		internal MainForm mainForm;
		private Stack<ScriptFile> frames;

		public MacroEngine(ScriptContext context, MainForm form, ScriptFile frame)
		{
			Context = context;
			mainForm = form;
			context.Form = form;
			frames = new Stack<ScriptFile>();
			Frame = frame;
		}

		/// <summary>
		/// The script file running now. A file sharing this engine (an included one) makes itself
		/// the frame when it is loaded, and Release hands the frame back to the file that loaded it.
		/// </summary>
		internal ScriptFile Frame
		{
			get
			{
				return (frames.Count > 0) ? frames.Peek() : null;
			}
			set
			{
				frames.Push(value);
			}
		}

		/// <summary>
		/// Ends the current frame after an included file has run.
		/// </summary>
		internal void Release()
		{
			if (frames.Count > 1)
			{
				frames.Pop();
			}
		}

		/// <summary>
		/// Drops every frame but the engine's own file, before a new run.
		/// </summary>
		internal void ClearCache()
		{
			while (frames.Count > 1)
			{
				frames.Pop();
			}
		}

		private XmlGridEditor ActivePage
		{
			get
			{
				return mainForm.GetActiveTab();
			}
		}

		/// <summary>
		/// The editor of the sub-table window opened last, or null.
		/// </summary>
		private XmlGridEditor PeerDocument
		{
			get
			{
				return (mainForm.BackStack.Count > 0) ? mainForm.BackStack.Peek() : null;
			}
		}

		/// <summary>
		/// The sub-table window opened last, or null.
		/// </summary>
		private System.Windows.Forms.Form HostWindow
		{
			get
			{
				return (mainForm.ForwardStack.Count > 0) ? mainForm.ForwardStack.Peek() : null;
			}
		}

		/// <summary>
		/// A run without the main window on screen, where nothing may wait for the user.
		/// </summary>
		private bool IsHeadless
		{
			get
			{
				return !mainForm.Visible;
			}
		}

		private bool HasArguments(List<ExpressionNode> args, int count)
		{
			return (args != null) && (args.Count >= count);
		}

		/// <summary>
		/// Argument number index (1-based, so a property's owner is argument 1) converted to the
		/// given kind, or defaultValue when the call has fewer arguments.
		/// </summary>
		private object GetArgument(List<ExpressionNode> args, int index, Defaults kind, object defaultValue)
		{
			if (HasArguments(args, index) && (args[index - 1] != null))
			{
				return ConvertTo(kind, args[index - 1].Evaluate(Context));
			}
			return defaultValue;
		}

		private string EvaluateString(ExpressionNode node)
		{
			return ConvertTo(Defaults.String, node.Evaluate(Context)) as string;
		}

		private string CombinePath(string folder, string name)
		{
			return System.IO.Path.Combine(folder, name);
		}

		/// <summary>
		/// ExecuteOpcode for a plain call, where no owner kind comes in or goes out.
		/// </summary>
		public List<int> ExecuteOpcode(ExpressionNode node, int opcode)
		{
			Defaults outputKind = Defaults.None;
			return ExecuteOpcode(node, opcode, ref outputKind);
		}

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

		// =======================================================================
		// BUILT-INS BOUND ABOVE WHOSE BODIES THE OTHER FILES DO NOT HOLD. Each does what its
		// name says with the arguments, owner and result kind its case above gives it.
		// =======================================================================

		/// <summary>
		/// Puts argument 4 into the active page's text view at line argument 1 and column
		/// argument 2 (both 0-based; left out, the text goes to the caret), replacing the
		/// selection when argument 3 is true, and returns the node selected afterwards.
		/// </summary>
		private object InsertText(List<ExpressionNode> args)
		{
			XmlGridEditor editor = ActivePage;
			if ((editor != null) && (editor.Buffer != null))
			{
				long line = (long)GetArgument(args, 1, Defaults.Integer, -1L);
				long column = (long)GetArgument(args, 2, Defaults.Integer, -1L);
				bool replace = (bool)GetArgument(args, 3, Defaults.Boolean, false);
				string text = GetArgument(args, 4, Defaults.Text, "") as string;
				if ((line >= 0) && (column >= 0))
				{
					editor.TryApplyText("", (int)line, (int)column, 0);
				}
				editor.Buffer.ReplaceSelectionWith(ref text, replace);
				return editor.SelectedNode;
			}
			return null;
		}

		/// <summary>
		/// The date and time a text gives, read with the current culture, or null.
		/// </summary>
		private object ParseDate(List<ExpressionNode> args)
		{
			DateTime date;
			if (HasArguments(args, 1) && DateTime.TryParse(EvaluateString(args[0]), out date))
			{
				return date;
			}
			return null;
		}

		/// <summary>
		/// Counts the matches of argument 2 in the active document with the script's search
		/// settings, limited like SetSelection to column argument 3 (1 to 10, 0 for any) and to
		/// between the texts of arguments 4 and 5.
		/// </summary>
		private object MakeArray(List<ExpressionNode> args)
		{
			XmlGridEditor editor = ActivePage;
			if ((editor != null) && HasArguments(args, 3))
			{
				string text = GetArgument(args, 2, Defaults.Text, "") as string;
				long column = (long)GetArgument(args, 3, Defaults.Integer, 0L);
				if (!string.IsNullOrEmpty(text) && (column >= 0L) && (column <= 10L))
				{
					Context.FindSettings.FindText = text;
					Context.FindSettings.NameText = GetArgument(args, 4, Defaults.Text, "") as string;
					Context.FindSettings.ValueText = GetArgument(args, 5, Defaults.Text, "") as string;
					Context.FindSettings.Mode = (column == 0L) ? 1 : (int)column;
					Context.FindSettings.SearchBackward = column != 0L;
					return (long)editor.CollectMatches(editor.RootNode, Context.FindSettings, false).Count;
				}
			}
			return 0L;
		}

		/// <summary>
		/// The nodes of the active document that match argument 2 with the script's search
		/// settings.
		/// </summary>
		private object ToArray(List<ExpressionNode> args)
		{
			List<XmlTreeNode> nodes = new List<XmlTreeNode>();
			XmlGridEditor editor = ActivePage;
			if ((editor != null) && HasArguments(args, 2))
			{
				string text = GetArgument(args, 2, Defaults.Text, "") as string;
				if (!string.IsNullOrEmpty(text))
				{
					Context.FindSettings.FindText = text;
					foreach (Line match in editor.CollectMatches(editor.RootNode, Context.FindSettings, false))
					{
						nodes.Add(match.Node);
					}
				}
			}
			return nodes;
		}

		/// <summary>
		/// Replaces every match of argument 2 by argument 3 in the active page's text view with
		/// the script's search settings, and returns how many were replaced.
		/// </summary>
		private object ZipArrays(List<ExpressionNode> args)
		{
			XmlGridEditor editor = ActivePage;
			if ((editor != null) && (editor.Buffer != null) && HasArguments(args, 3))
			{
				string text = GetArgument(args, 2, Defaults.Text, "") as string;
				if (!string.IsNullOrEmpty(text))
				{
					Context.FindSettings.FindText = text;
					Context.FindSettings.ReplaceText = GetArgument(args, 3, Defaults.Text, "") as string;
					return (long)editor.Buffer.ComputeVisibleRows(Context.FindSettings);
				}
			}
			return 0L;
		}

		private object ClearLog(List<ExpressionNode> args)
		{
			mainForm.OutputList.Items.Clear();
			return null;
		}

		/// <summary>
		/// The number of rows of a table node's group, or 0 for any other node.
		/// </summary>
		private object GetLineCount(List<ExpressionNode> args)
		{
			XmlTreeNode node = GetArgument(args, 1, Defaults.Node, null) as XmlTreeNode;
			if ((node != null) && node.IsInGroup && (node.Group != null))
			{
				return (long)node.Group.Count;
			}
			return 0L;
		}

		/// <summary>
		/// The number of columns of a table node's group, or 0 for any other node.
		/// </summary>
		private object GetTabNames(List<ExpressionNode> args)
		{
			XmlTreeNode node = GetArgument(args, 1, Defaults.Node, null) as XmlTreeNode;
			if ((node != null) && node.IsInGroup && (node.Group != null))
			{
				return (long)node.Group.ColumnCount;
			}
			return 0L;
		}

		/// <summary>
		/// 1 when the node belongs to the document of the active page, otherwise 0.
		/// </summary>
		private object GetActiveWindow(List<ExpressionNode> args)
		{
			XmlTreeNode node = GetArgument(args, 1, Defaults.Node, null) as XmlTreeNode;
			XmlGridEditor editor = ActivePage;
			if ((node != null) && (editor != null) && node.IsDescendantOf(editor.RootNode, false))
			{
				return 1L;
			}
			return 0L;
		}

		/// <summary>
		/// Replaces every match of argument 1 by argument 4 in the active page's text view,
		/// matching case when argument 2 is true and only in column argument 3 (1 to 10, 0 for
		/// any); returns how many were replaced.
		/// </summary>
		private object ReplaceRange(List<ExpressionNode> args)
		{
			XmlGridEditor editor = ActivePage;
			if ((editor != null) && (editor.Buffer != null) && HasArguments(args, 1))
			{
				string text = GetArgument(args, 1, Defaults.Text, "") as string;
				long column = (long)GetArgument(args, 3, Defaults.Integer, 0L);
				if (!string.IsNullOrEmpty(text) && (column >= 0L) && (column <= 10L))
				{
					Context.FindSettings.FindText = text;
					Context.FindSettings.MatchCase = (bool)GetArgument(args, 2, Defaults.Boolean, false);
					Context.FindSettings.Mode = (column == 0L) ? 1 : (int)column;
					Context.FindSettings.SearchBackward = column != 0L;
					Context.FindSettings.ReplaceText = GetArgument(args, 4, Defaults.Text, "") as string;
					return (long)editor.Buffer.ComputeVisibleRows(Context.FindSettings);
				}
			}
			return 0L;
		}

		/// <summary>
		/// Sets how many milliseconds pass between the moments a running script lets the window
		/// handle its input (see ConfirmAbort). Returns 1, or 0 for a value below 1.
		/// </summary>
		private object SetTimeout(List<ExpressionNode> args)
		{
			long interval = (long)GetArgument(args, 1, Defaults.Integer, 0L);
			if (interval >= 1L)
			{
				mainForm.RefreshTimer.Interval = interval;
				return 1L;
			}
			return 0L;
		}

		/// <summary>
		/// The length of a text buffer, or the number of items of a list.
		/// </summary>
		private object GetCollection(List<ExpressionNode> args)
		{
			if (HasArguments(args, 1))
			{
				object storage = args[0].GetStorage(Context);
				if (storage is StringBuilder)
				{
					return (long)(storage as StringBuilder).Length;
				}
				if (storage is System.Collections.IList)
				{
					return (long)(storage as System.Collections.IList).Count;
				}
			}
			return 0L;
		}

		/// <summary>
		/// Marks the active document as changed (true) or unchanged (false), the state GetModified
		/// reads.
		/// </summary>
		private object SetStatus(List<ExpressionNode> args)
		{
			XmlGridEditor editor = ActivePage;
			if ((editor != null) && HasArguments(args, 1))
			{
				bool modified = (bool)GetArgument(args, 1, Defaults.Boolean, false);
				if (editor.IsTableView)
				{
					editor.IsModified = modified;
				}
				else
				{
					editor.Buffer.IsModified = modified;
				}
			}
			return null;
		}

		/// <summary>
		/// Removes every occurrence of argument 2 from a text buffer, from position argument 3
		/// on (0 when left out), and returns how many were removed.
		/// </summary>
		private object RemoveItem(List<ExpressionNode> args)
		{
			long count = 0L;
			if (HasArguments(args, 2))
			{
				StringBuilder buffer = args[0].GetStorage(Context) as StringBuilder;
				string text = GetArgument(args, 2, Defaults.Text, "") as string;
				long start = (long)GetArgument(args, 3, Defaults.Integer, 0L);
				if ((buffer != null) && !string.IsNullOrEmpty(text) && (start >= 0L))
				{
					int position = (int)Math.Min(start, (long)buffer.Length);
					while ((position = buffer.ToString().IndexOf(text, position, StringComparison.Ordinal)) >= 0)
					{
						buffer.Remove(position, text.Length);
						count++;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// The lines of argument 1, each with argument 2 in front and argument 4 after it; with
		/// argument 3 true, empty lines are left out.
		/// </summary>
		private object FormatText(List<ExpressionNode> args)
		{
			List<string> lines = new List<string>();
			string text = GetArgument(args, 1, Defaults.Text, "") as string;
			string prefix = GetArgument(args, 2, Defaults.Text, "") as string;
			bool skipEmpty = (bool)GetArgument(args, 3, Defaults.Boolean, false);
			string suffix = GetArgument(args, 4, Defaults.Text, "") as string;
			foreach (string line in text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
			{
				if (!skipEmpty || (line.Length > 0))
				{
					lines.Add(prefix + line + suffix);
				}
			}
			return lines;
		}

		private object ToNumber(List<ExpressionNode> args)
		{
			return GetArgument(args, 1, Defaults.Integer, 0L);
		}

		/// <summary>
		/// The folder part of a path, or "".
		/// </summary>
		private object GetFolderName(List<ExpressionNode> args)
		{
			if (HasArguments(args, 1))
			{
				string text = EvaluateString(args[0]);
				try
				{
					return System.IO.Path.GetDirectoryName(text) ?? "";
				}
				catch (ArgumentException)
				{
				}
			}
			return "";
		}

		/// <summary>
		/// The node after the given one under the same parent, the next item when walking a
		/// node's children; null after the last.
		/// </summary>
		private object GetCurrentItem(List<ExpressionNode> args)
		{
			XmlTreeNode node = GetArgument(args, 1, Defaults.Node, null) as XmlTreeNode;
			return (node != null) ? node.NextSibling : null;
		}

		/// <summary>
		/// Types argument 1 into the focused window, with Shift, Control and Alt (arguments 2 to
		/// 4) held as in SendKeyCombo. Returns 1, or 0 when the keys cannot be sent.
		/// </summary>
		private object ComposeText(List<ExpressionNode> args)
		{
			string text = GetArgument(args, 1, Defaults.Text, "") as string;
			bool shift = (bool)GetArgument(args, 2, Defaults.Boolean, false);
			bool control = (bool)GetArgument(args, 3, Defaults.Boolean, false);
			bool alt = (bool)GetArgument(args, 4, Defaults.Boolean, false);
			if (string.IsNullOrEmpty(text))
			{
				return 0L;
			}
			// Characters SendKeys reads as commands are put in braces, so the text is typed as
			// it stands.
			StringBuilder keys = new StringBuilder();
			foreach (char ch in text)
			{
				if ("+^%~(){}[]".IndexOf(ch) >= 0)
				{
					keys.Append("{" + ch + "}");
				}
				else
				{
					keys.Append(ch);
				}
			}
			string modifiers = (shift ? "+" : "") + (control ? "^" : "") + (alt ? "%" : "");
			try
			{
				System.Windows.Forms.SendKeys.SendWait((modifiers.Length > 0) ? modifiers + "(" + keys.ToString() + ")" : keys.ToString());
			}
			catch (Exception)
			{
				return 0L;
			}
			return 1L;
		}

		/// <summary>
		/// Puts argument 2 on the clipboard for the given node's document; 1 when done.
		/// </summary>
		private object SetClipboardText(List<ExpressionNode> args)
		{
			XmlTreeNode node = GetArgument(args, 1, Defaults.Node, null) as XmlTreeNode;
			if ((node != null) && HasArguments(args, 2))
			{
				UiHelper.CopyToClipboard(GetArgument(args, 2, Defaults.Text, "") as string, true, mainForm.IsSyntaxHighlighted);
				return 1L;
			}
			return 0L;
		}

		/// <summary>
		/// The number of nodes selected in the active document (the owner is SX).
		/// </summary>
		private object GetSelection(List<ExpressionNode> args)
		{
			List<XmlTreeNode> nodes = HasArguments(args, 1) ? args[0].Evaluate(Context) as List<XmlTreeNode> : null;
			return (nodes != null) ? (long)nodes.Count : 0L;
		}

		/// <summary>
		/// The number of items of a list.
		/// </summary>
		private object GetSelectedItems(List<ExpressionNode> args)
		{
			System.Collections.IList list = HasArguments(args, 1) ? args[0].GetStorage(Context) as System.Collections.IList : null;
			return (list != null) ? (long)list.Count : 0L;
		}

		/// <summary>
		/// The cell of a table node at row argument 2 and column argument 3 (a number or a
		/// column name), as GetCellText reads it.
		/// </summary>
		private object SetCellText(List<ExpressionNode> args)
		{
			return ResolveCell(args);
		}

		/// <summary>
		/// The child of a node at index argument 2, or null.
		/// </summary>
		private object FindItem(List<ExpressionNode> args)
		{
			XmlTreeNode node = GetArgument(args, 1, Defaults.Node, null) as XmlTreeNode;
			long index = (long)GetArgument(args, 2, Defaults.Integer, -1L);
			if ((node != null) && (index >= 0L) && (index < node.ChildrenOrEmpty.Count))
			{
				return node.ChildrenOrEmpty[(int)index];
			}
			return null;
		}

		/// <summary>
		/// 1 when the text ends with argument 2 (argument 3 true ignores case), otherwise 0.
		/// </summary>
		private object TextIndexOf(List<ExpressionNode> args)
		{
			return MatchText(args, true);
		}

		/// <summary>
		/// The forward search of FindText, for a call without a direction.
		/// </summary>
		private object FindText(List<ExpressionNode> arguments)
		{
			return FindText(arguments, false);
		}

		/// <summary>
		/// Selects line argument 1 (0-based) of the active page's text view; 1 when done.
		/// </summary>
		private object GetLineText(List<ExpressionNode> args)
		{
			XmlGridEditor editor = ActivePage;
			long line = (long)GetArgument(args, 1, Defaults.Integer, -1L);
			if ((editor != null) && (line >= 0L) && editor.TryApplyText("", (int)line, 0, 0))
			{
				return 1L;
			}
			return 0L;
		}

		/// <summary>
		/// 1 when the node is one of the nodes selected in the active document, otherwise 0.
		/// </summary>
		private object GetSelectedText(List<ExpressionNode> args)
		{
			XmlTreeNode node = GetArgument(args, 1, Defaults.Node, null) as XmlTreeNode;
			XmlGridEditor editor = ActivePage;
			if ((node != null) && (editor != null) && editor.GetSelectedNodes().Contains(node))
			{
				return 1L;
			}
			return 0L;
		}

		/// <summary>
		/// The file name part of a path, or "".
		/// </summary>
		private object GetFileName(List<ExpressionNode> args)
		{
			if (HasArguments(args, 1))
			{
				string text = EvaluateString(args[0]);
				try
				{
					return System.IO.Path.GetFileName(text);
				}
				catch (ArgumentException)
				{
				}
			}
			return "";
		}

		/// <summary>
		/// The node selected in the active page, or null.
		/// </summary>
		private object GetActiveItem(List<ExpressionNode> args)
		{
			XmlGridEditor editor = ActivePage;
			return (editor != null) ? editor.SelectedNode : null;
		}

		/// <summary>
		/// Sets the widths of the columns of the active table view named in argument 1 (a name,
		/// or a list of names; "@" in front matches the name ignoring case, as in GetCellText) to
		/// the numbers of argument 2, taken from position argument 3 on. Returns how many
		/// columns were set.
		/// </summary>
		private object SetOption(List<ExpressionNode> args)
		{
			long count = 0L;
			XmlGridEditor editor = ActivePage;
			if ((editor != null) && editor.IsTableView && HasArguments(args, 2) && (editor.Info.ActiveGroup != null))
			{
				object names = args[0].Evaluate(Context);
				List<string> columns = (names is List<string>) ? names as List<string> : new List<string> { ConvertTo(Defaults.String, names) as string };
				List<long> widths = GetArgument(args, 2, Defaults.IntegerList, null) as List<long>;
				long start = (long)GetArgument(args, 3, Defaults.Integer, 0L);
				NodeGroup group = editor.Info.ActiveGroup;
				for (int index = 0; (widths != null) && (index < columns.Count) && (start + index >= 0L) && (start + index < widths.Count); index++)
				{
					long column = ResolveIndex(group, columns[index]);
					if ((column >= 0L) && (column < group.ColumnCount) && (widths[(int)start + index] > 0L))
					{
						editor.Grid.Columns[group.GetColumnNode((int)column).Column].Width = (int)widths[(int)start + index];
						count++;
					}
				}
			}
			return count;
		}
	}
}
