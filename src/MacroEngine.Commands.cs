/*
 * Implements a batch of macro built-in commands; most take the unevaluated argument expressions
 * and return a boxed long, string, node, list or null. Arguments are read either by evaluating an
 * ExpressionNode against Context directly or through GetArgument with a type default and a
 * fallback. GetArgument is called with positions starting at 1 where direct indexing starts at 0,
 * so GetArgument(arguments, 2, ...) and arguments[1] refer to the same argument. Document commands
 * go through ActivePage and mainForm and usually require table or text view first. Search commands
 * stage options in Context.FindSettings, load them into a form, run the search and read the
 * editor's AnchorMatch; long waits poll ConfirmAbort and set Context.Aborted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace XmlEditor
{
	internal partial class MacroEngine
	{
		/// <summary>
		/// Removes the inclusive index range [start, end] from a list in place and returns how many
		/// items went, as a long. With no third argument, end equals start, so a single item is
		/// deleted. Only List&lt;long&gt;, List&lt;XmlTreeNode&gt; and List&lt;string&gt; storage
		/// is handled; anything else, or non-long indices, returns 0.
		/// </summary>
		private object DeleteItems(List<ExpressionNode> arguments)
		{
			object result;
			if (HasArguments(arguments, 2))
			{
				ExpressionNode listNode = arguments[0];
				ExpressionNode startNode = arguments[1];
				if (listNode == null || startNode == null)
				{
					result = 0L;
					return result;
				}
				object obj = startNode.Evaluate(Context);
				object obj2;
				if (arguments.Count > 2)
				{
					obj2 = arguments[2].Evaluate(Context);
				}
				else
				{
					obj2 = obj;
				}
				// Both indices must evaluate to long; a double or string index falls through to
				// the final 0.
				if (obj is long && obj2 is long)
				{
					int num = (int)(long)obj;
					int num2 = (int)(long)obj2;
					// Only start is clamped at zero. A negative end stays negative, start is then
					// greater than end, and nothing is removed.
					if (num < 0)
					{
						num = 0;
					}
					// The list comes from GetStorage rather than Evaluate, and RemoveRange changes
					// that object.
					object obj3 = listNode.GetStorage(Context);
					if (obj3 is List<long>)
					{
						List<long> list = obj3 as List<long>;
						int count = list.Count;
						// End is clamped to the last index. With count 5, start 3 and end 10, end
						// becomes 4 and 2 items go. With start 7, 7 > 4, so the result is 0. An
						// empty list gives end -1, so nothing is removed.
						if (num2 >= count)
						{
							num2 = count - 1;
						}
						int num3 = 0;
						if (num <= num2)
						{
							num3 = num2 - num + 1;
							list.RemoveRange(num, num3);
						}
						result = (long)num3;
						return result;
					}
					if (obj3 is List<XmlTreeNode>)
					{
						List<XmlTreeNode> list2 = obj3 as List<XmlTreeNode>;
						int count2 = list2.Count;
						if (num2 >= count2)
						{
							num2 = count2 - 1;
						}
						int num4 = 0;
						if (num <= num2)
						{
							num4 = num2 - num + 1;
							list2.RemoveRange(num, num4);
						}
						result = (long)num4;
						return result;
					}
					if (obj3 is List<string>)
					{
						List<string> list3 = obj3 as List<string>;
						int count3 = list3.Count;
						if (num2 >= count3)
						{
							num2 = count3 - 1;
						}
						int num5 = 0;
						if (num <= num2)
						{
							num5 = num2 - num + 1;
							list3.RemoveRange(num, num5);
						}
						result = (long)num5;
						return result;
					}
				}
			}
			result = 0L;
			return result;
		}

		/// <summary>
		/// Forwards the arguments to FindIndex with its flag set to false and returns that result
		/// unchanged.
		/// </summary>
		private object PressKey(List<ExpressionNode> arguments)
		{
			return FindIndex(arguments, false);
		}

		/// <summary>
		/// Parses argument 1 as a Keys name, ignoring case, and adds shift, control and alt from
		/// arguments 2 to 4. It first offers the key to the editor, then falls back to SendKeys.
		/// The result is 1 whenever at least one argument exists, even if the key is None or no one
		/// handled it. It is 0 only with no arguments or an unparsable name.
		/// </summary>
		private object SendKeyCombo(List<ExpressionNode> arguments)
		{
			object result;
			if (HasArguments(arguments, 1))
			{
				XmlGridEditor editor = ActivePage;
				string text = GetArgument(arguments, 1, Defaults.Text, "") as string;
				bool flag = (bool)GetArgument(arguments, 2, Defaults.Boolean, false);
				bool flag2 = (bool)GetArgument(arguments, 3, Defaults.Boolean, false);
				bool flag3 = (bool)GetArgument(arguments, 4, Defaults.Boolean, false);
				Keys keys;
				try
				{
					// Enum.Parse also accepts numeric strings and comma-separated names; any parse
					// failure returns 0.
					keys = (Keys)Enum.Parse(typeof(Keys), text, true);
				}
				catch (Exception)
				{
					result = 0L;
					return result;
				}
				if (keys != Keys.None)
				{
					// flag is shift, flag2 is control and flag3 is alt; they are combined with the
					// key code into one KeyData value.
					KeyEventArgs keyEventArgs = new KeyEventArgs((flag2 ? Keys.Control : Keys.None) | (flag ? Keys.Shift : Keys.None) | (flag3 ? Keys.Alt : Keys.None) | keys);
					bool flag5 = false;
					if (editor != null)
					{
						// In table view with a selection, the edit box handler gets the key and it
						// counts as handled; otherwise HandleKeyDown reports whether it consumed
						// it. Other views go to Buffer.ProcessKeyCommand.
						bool isTableView = editor.IsTableView;
						if (isTableView)
						{
							bool hasSelection = editor.HasSelection;
							if (hasSelection)
							{
								bool flag7 = true;
								flag5 = flag7;
								editor.OnEditBoxKeyDown(this, keyEventArgs);
							}
							if (!flag5)
							{
								flag5 = editor.HandleKeyDown(this, keyEventArgs);
							}
						}
						else
						{
							flag5 = editor.Buffer.ProcessKeyCommand(this, keyEventArgs);
						}
					}
					if (!flag5)
					{
						try
						{
							// SendKeys syntax: "+" shift, "^" control, "%" alt, key name in
							// braces. Example: F5 with shift and control gives "+^{F5}".
							// Exceptions are swallowed, so names SendKeys rejects are dropped
							// without changing the result.
							string text2 = (flag ? "+" : "") + (flag2 ? "^" : "") + (flag3 ? "%" : "") + "{" + text + "}";
							SendKeys.SendWait(text2);
						}
						catch (Exception)
						{
						}
					}
				}
				result = 1L;
			}
			else
			{
				result = 0L;
			}
			return result;
		}

		/// <summary>
		/// Silent is set before any check, so it stays true on every early exit. It needs two
		/// arguments: the find text is argument 2 and an optional replacement is argument 3. A
		/// present replacement, even an empty string, turns on the replace flag. The search runs
		/// only in table view; the result is AnchorMatch.Node, otherwise null.
		/// </summary>
		private object LoadFile(List<ExpressionNode> arguments)
		{
			Context.FindSettings.Silent = true;
			if (HasArguments(arguments, 2))
			{
				string text = GetArgument(arguments, 2, Defaults.Text, "") as string;
				string text2 = GetArgument(arguments, 3, Defaults.Text, null) as string;
				bool flag2 = text2 != null;
				if (!string.IsNullOrEmpty(text))
				{
					Context.FindSettings.FindText = text;
					if (flag2)
					{
						Context.FindSettings.ReplaceText = text2;
					}
					XmlGridEditor editor = ActivePage;
					XmlTreeNode found = null;
					if (editor != null)
					{
						bool isTableView = editor.IsTableView;
						if (isTableView)
						{
							Context.FindSettings.Silent = false;
							if (editor.IsTableView)
							{
								editor.EnsurePropertiesPanel(mainForm);
								if (mainForm.documentTabs != null)
								{
									mainForm.documentTabs.LoadOptions(Context.FindSettings);
									mainForm.SelectionController.LoadSpinValues(Context.FindSettings);
									mainForm.ViewController.LoadSettings(Context.GlobalFrame);
									// When the first FindNextMatch call, which carries the replace
									// flag, returns true, a second call is made with Silent on and
									// replace off before the match node is read.
									if (mainForm.documentTabs.FindNextMatch(flag2, false, true))
									{
										Context.FindSettings.Silent = true;
										mainForm.documentTabs.FindNextMatch(false, false, true);
									}
									// The node is read whether or not the search succeeded, so
									// callers get whatever AnchorMatch.Node holds at that point.
									found = editor.AnchorMatch.Node;
								}
							}
						}
					}
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Does nothing in headless mode or without an active page. The table view is refreshed
		/// before writing. An empty argument 1 saves to the editor's own DocumentText path. Returns
		/// 1 only when ReplaceDocumentFile reports success.
		/// </summary>
		private object SaveFile(List<ExpressionNode> arguments)
		{
			XmlGridEditor editor = ActivePage;
			if (!IsHeadless && editor != null)
			{
				editor.RefreshTableView(false);
				string text = GetArgument(arguments, 1, Defaults.Text, "") as string;
				if (!string.IsNullOrEmpty(text))
				{
					if (!UiHelper.IsAbsolutePath(text))
					{
						// A relative target is resolved against the folder of the current
						// document. For example, with DocumentText C:\data\a.xml, "b.xml" is
						// combined with C:\data.
						text = CombinePath(Path.GetDirectoryName(editor.DocumentText), text);
					}
					if (mainForm.ReplaceDocumentFile(editor, text))
					{
						return 1L;
					}
				}
				else
				{
					if (mainForm.ReplaceDocumentFile(editor, editor.DocumentText))
					{
						return 1L;
					}
				}
			}
			return 0L;
		}

		/// <summary>
		/// Sleeps for argument 1 milliseconds in 16 ms slices, checking for abort between slices. A
		/// missing, zero or negative value returns 0 at once. A completed wait returns 1 and an
		/// aborted one returns 0.
		/// </summary>
		private object Pause(List<ExpressionNode> arguments)
		{
			object result;
			if (HasArguments(arguments, 1))
			{
				long num = (long)GetArgument(arguments, 1, Defaults.Integer, 0L);
				if (num > 0L)
				{
					// The value is split into 16 ms slices and a remainder. For 100 ms, 100 >> 4
					// gives 6 slices (96 ms) and 100 % 16 gives 4 ms. The remainder is slept first
					// and cannot be aborted.
					int num2 = (int)(num >> 4);
					int num3 = (int)(num % 16L);
					if (num3 > 0)
					{
						Thread.Sleep(num3);
					}
					int num4 = 0;
					while (num4 < num2)
					{
						if (ConfirmAbort(Frame.Path))
						{
							Context.Aborted = true;
							result = 0L;
							return result;
						}
						Thread.Sleep(16);
						num4++;
					}
					result = 1L;
					return result;
				}
			}
			result = 0L;
			return result;
		}

		/// <summary>
		/// Returns 1 only when argument 1 evaluates to an XmlTreeNode whose IsTextNode is true; any
		/// other value, including null, gives 0.
		/// </summary>
		private object IsSelected(List<ExpressionNode> arguments)
		{
			object result;
			if (HasArguments(arguments, 1))
			{
				ExpressionNode node = arguments[0];
				if (node != null)
				{
					object obj = node.Evaluate(Context);
					XmlTreeNode treeNode = obj as XmlTreeNode;
					if (treeNode != null && treeNode.IsTextNode)
					{
						result = 1L;
						return result;
					}
				}
			}
			result = 0L;
			return result;
		}

		/// <summary>
		/// Always returns 1 and never evaluates its arguments, so side effects inside them do not
		/// run.
		/// </summary>
		private object Noop(List<ExpressionNode> arguments)
		{
			return 1L;
		}

		/// <summary>
		/// Returns the file length in bytes. It returns -1 with no argument, when File.Exists is
		/// false (which includes directories), or when FileInfo throws.
		/// </summary>
		private object GetFileSize(List<ExpressionNode> arguments)
		{
			long num = -1L;
			if (HasArguments(arguments, 1))
			{
				string text = GetArgument(arguments, 1, Defaults.Text, "") as string;
				if (!UiHelper.IsAbsolutePath(text))
				{
					// Relative paths resolve against Context.BaseDirectory, not the
					// Context.BasePath that RunProgram uses.
					text = CombinePath(Context.BaseDirectory, text);
				}
				if (File.Exists(text))
				{
					try
					{
						num = new FileInfo(text).Length;
					}
					catch (Exception)
					{
					}
				}
			}
			return num;
		}

		/// <summary>
		/// Shows a Yes/No box whose message is argument 1. Strings are shown as-is, long and double
		/// use ToString in the current culture, and other types show an empty message. The
		/// DialogResult is returned as a long, so Yes is 6 and No is 7.
		/// </summary>
		private object ConfirmMessage(List<ExpressionNode> arguments)
		{
			object result;
			if (HasArguments(arguments, 1))
			{
				ExpressionNode node = arguments[0];
				if (node != null)
				{
					object obj = node.Evaluate(Context);
					string text = "";
					if (obj is string || obj is long || obj is double)
					{
						text = ((obj is string) ? ((string)obj) : ((obj is long) ? ((long)obj).ToString() : ((double)obj).ToString()));
					}
					// The cursor and selection rectangle are saved before the modal box and
					// restored after it, then the main form is repainted.
					Cursor cursor = UiHelper.SetCursor(Cursors.Default);
					Rectangle rectangle = GetSelectionRect();
					DialogResult dialogResult = UiHelper.ShowMessage(16, TableConstants.SecondDecodedText + UiHelper.Decode(new byte[]
					{
						48,
						99,
						115,
						98,
						121,
						96,
						100
					}, 16), text, MessageBoxButtons.YesNo);
					FocusRect(rectangle);
					UiHelper.SetCursor(cursor);
					mainForm.Refresh();
					result = (long)((int)dialogResult);
					return result;
				}
			}
			result = 0L;
			return result;
		}

		/// <summary>
		/// Ignores its arguments; it returns the table's Info.Caption, or null outside table view.
		/// </summary>
		private object GetCaption(List<ExpressionNode> arguments)
		{
			XmlGridEditor editor = ActivePage;
			bool flag = editor != null && editor.IsTableView;
			object result;
			if (flag)
			{
				result = editor.Info.Caption;
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Passes two numbers to editor.NumberCells; each is optional and defaults to 1.0. flag2
		/// stays true only while every given argument evaluates to long. For example, (5, 2) calls
		/// NumberCells(5.0, 2.0, true) and (5, 0.5) calls it with false. The count it returns comes
		/// back as a long, or 0 outside table view.
		/// </summary>
		private object Calculate(List<ExpressionNode> arguments)
		{
			int num = 0;
			XmlGridEditor editor = ActivePage;
			if (editor != null && editor.IsTableView)
			{
				double num2 = 1.0;
				double num3 = 1.0;
				bool flag2 = true;
				if (arguments.Count >= 1)
				{
					object obj = arguments[0].Evaluate(Context);
					if (obj is long)
					{
						num2 = (long)ConvertTo(Defaults.Integer, obj);
					}
					else
					{
						num2 = (double)ConvertTo(Defaults.Double, obj);
						flag2 = false;
					}
				}
				if (arguments.Count >= 2)
				{
					object obj2 = arguments[1].Evaluate(Context);
					if (obj2 is long)
					{
						num3 = (long)ConvertTo(Defaults.Integer, obj2);
					}
					else
					{
						num3 = (double)ConvertTo(Defaults.Double, obj2);
						flag2 = false;
					}
				}
				num = editor.NumberCells(num2, num3, flag2);
			}
			return (long)num;
		}

		/// <summary>
		/// Renames a column of the node's group from argument 2 to argument 3. Both names must be
		/// non-empty. The node must have children and lie under the editor's root node. Returns 1
		/// after a successful rename and grid rebuild, otherwise 0.
		/// </summary>
		private object FindAndSelect(List<ExpressionNode> arguments)
		{
			object result;
			if (HasArguments(arguments, 3))
			{
				XmlTreeNode treeNode = GetArgument(arguments, 1, Defaults.Node, null) as XmlTreeNode;
				if (treeNode != null && treeNode.Children != null)
				{
					string text = GetArgument(arguments, 2, Defaults.Text, "") as string;
					string text2 = GetArgument(arguments, 3, Defaults.Text, "") as string;
					bool flag2 = (bool)GetArgument(arguments, 4, Defaults.Boolean, false);
					if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(text2))
					{
						bool flag4 = false;
						// A leading "@" on the old name selects the attribute-flagged lookup in
						// IndexOf, the same flag FindNode passes as IsAttribute. On the new name
						// the "@" is only stripped.
						if (text.StartsWith("@", StringComparison.Ordinal))
						{
							flag4 = true;
							text = text.Substring(1);
						}
						if (text2.StartsWith("@", StringComparison.Ordinal))
						{
							text2 = text2.Substring(1);
						}
						XmlGridEditor editor = ActivePage;
						if (editor != null && editor.IsTableView)
						{
							if (!treeNode.IsDescendantOf(editor.RootNode, false))
							{
								result = 0L;
								return result;
							}
							int num = treeNode.Group.IndexOf(text, flag4);
							if (num >= 0)
							{
								treeNode = treeNode.Group.GetColumnNode(num);
								if (treeNode != null && editor.CanRenameNode(treeNode, text2) && treeNode.Name != text2)
								{
									// IsModified is set before RenameNode runs, so it stays true
									// even when the rename returns false.
									editor.IsModified = true;
									if (editor.RenameNode(treeNode, text2))
									{
										// After a rename, the root is re-applied, the grid rebuilt
										// and the current cell scrolled into view before reporting
										// success.
										editor.ReplaceRootNode(editor.RootNode, false);
										editor.RebuildGrid(false, true);
										editor.ShowCell(false);
										result = 1L;
										return result;
									}
								}
							}
						}
					}
				}
			}
			result = 0L;
			return result;
		}

		/// <summary>
		/// Returns editor.GetNodePath for a node under the current table root. It returns an empty
		/// string outside table view, for non-nodes and for nodes outside that root.
		/// </summary>
		private object GetText(List<ExpressionNode> arguments)
		{
			object result;
			if (HasArguments(arguments, 1))
			{
				ExpressionNode node = arguments[0];
				object obj = node.Evaluate(Context);
				XmlTreeNode treeNode = obj as XmlTreeNode;
				if (treeNode != null)
				{
					XmlGridEditor editor = ActivePage;
					if (editor != null && editor.IsTableView)
					{
						if (!treeNode.IsDescendantOf(editor.RootNode, false))
						{
							result = "";
							return result;
						}
						result = editor.GetNodePath(treeNode, false);
						return result;
					}
				}
			}
			result = "";
			return result;
		}

		/// <summary>
		/// Sets Context.BasePath only for a non-empty argument and always returns the current
		/// value, so calling it with no arguments just reads it.
		/// </summary>
		private object SetBasePath(List<ExpressionNode> arguments)
		{
			bool flag = HasArguments(arguments, 1);
			object result;
			if (flag)
			{
				string text = GetArgument(arguments, 1, Defaults.Text, "") as string;
				if (!string.IsNullOrEmpty(text))
				{
					Context.BasePath = text;
				}
			}
			result = Context.BasePath;
			return result;
		}

		/// <summary>
		/// Splits argument 1 on the whole string in argument 2, not on its characters. A true
		/// argument 3 drops empty entries. For example, "a,,b" on "," gives ["a","","b"], or
		/// ["a","b"] with the flag. The result is always a new List&lt;string&gt;.
		/// </summary>
		private object SplitText(List<ExpressionNode> arguments)
		{
			bool flag = HasArguments(arguments, 2);
			object result;
			if (flag)
			{
				string text = EvaluateString(arguments[0]);
				string text2 = GetArgument(arguments, 2, Defaults.Text, "") as string;
				bool flag2 = (bool)GetArgument(arguments, 3, Defaults.Boolean, false);
				result = (from r in text.Split(new string[]
				{
					text2
				}, flag2 ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None)
				select r).ToList<string>();
			}
			else
			{
				result = new List<string>();
			}
			return result;
		}

		/// <summary>
		/// Runs a table-view search and returns AnchorMatch.Node, or null when any precondition
		/// fails. A missing or zero argument 3 means mode 1 searching forward. Any other value
		/// becomes the mode and also sets SearchBackward.
		/// </summary>
		private object SetSelection(List<ExpressionNode> arguments)
		{
			Context.FindSettings.Silent = true;
			XmlGridEditor editor = ActivePage;
			if (editor != null && editor.IsTableView && HasArguments(arguments, 2))
			{
				string text = GetArgument(arguments, 2, Defaults.Text, "") as string;
				long num = (long)GetArgument(arguments, 3, Defaults.Integer, 0L);
				bool flag2 = num != 0L;
				bool useDefault = !flag2;
				if (useDefault)
				{
					num = 1L;
				}
				// The mode must end up in 1..10. For example, 3 gives mode 3 searching backward,
				// while 11 or -2 returns null.
				if (!string.IsNullOrEmpty(text) && num > 0L && num <= 10L)
				{
					string text2 = GetArgument(arguments, 4, Defaults.Text, "") as string;
					string text3 = GetArgument(arguments, 5, Defaults.Text, "") as string;
					editor.EnsureGridPanel(mainForm);
					if (mainForm.tabWatcher != null)
					{
						// If there is no second current cell yet, it is seeded from the last match
						// before searching.
						if (editor.CurrentCell2 == null)
						{
							editor.CurrentCell2 = editor.AnchorMatch.Node;
						}
						Context.FindSettings.FindText = text;
						Context.FindSettings.NameText = text2;
						Context.FindSettings.ValueText = text3;
						Context.FindSettings.Mode = (int)num;
						Context.FindSettings.SearchBackward = flag2;
						Context.FindSettings.Silent = false;
						mainForm.tabWatcher.LoadOptions(Context.FindSettings);
						// Same two-step pattern as LoadFile: a true first result triggers a second
						// silent call with the direction flag off.
						if (mainForm.tabWatcher.FindWithDirection(flag2, false, true))
						{
							Context.FindSettings.Silent = true;
							mainForm.tabWatcher.FindWithDirection(false, false, true);
						}
						return editor.AnchorMatch.Node;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Shows an input box centred on the main form, with argument 1 as the prompt. Argument 2
		/// is passed by reference and argument 3 as the last parameter. The string the box returns
		/// is the result; it is an empty string when argument 1 is missing. The cursor and
		/// selection are restored afterwards as in ConfirmMessage.
		/// </summary>
		private object PromptInput(List<ExpressionNode> arguments)
		{
			bool flag = HasArguments(arguments, 1);
			object result;
			if (flag)
			{
				ExpressionNode node = arguments[0];
				if (node != null)
				{
					object obj = node.Evaluate(Context);
					string text = "";
					if (obj is string || obj is long || obj is double)
					{
						text = ((obj is string) ? ((string)obj) : ((obj is long) ? ((long)obj).ToString() : ((double)obj).ToString()));
					}
					string text2 = (string)GetArgument(arguments, 2, Defaults.Text, "");
					string text3 = (string)GetArgument(arguments, 3, Defaults.Text, "");
					Point point = new Point(mainForm.Left + mainForm.Width / 2, mainForm.Top + mainForm.Height / 2);
					int x = point.X;
					int y = point.Y;
					Cursor cursor = UiHelper.SetCursor(Cursors.Default);
					Rectangle rectangle = GetSelectionRect();
					string text4 = UiHelper.InputBox(ref x, ref y, true, text, UiHelper.Decode(new byte[]
					{
						92,
						108,
						125,
						102,
						127,
						123,
						47,
						102,
						97,
						127,
						122,
						123,
						47,
						109,
						96,
						119
					}, 15), ref text2, text3);
					FocusRect(rectangle);
					UiHelper.SetCursor(cursor);
					mainForm.Refresh();
					result = text4;
					return result;
				}
			}
			result = "";
			return result;
		}

		/// <summary>
		/// The text-view counterpart of LoadFile. It searches only when the page is in text view
		/// and not table view, and returns AnchorMatch.Text when a match was found, otherwise an
		/// empty string. Silent stays true on every early exit.
		/// </summary>
		private object RunSearch(List<ExpressionNode> arguments)
		{
			Context.FindSettings.Silent = true;
			if (HasArguments(arguments, 2))
			{
				string text = GetArgument(arguments, 2, Defaults.Text, "") as string;
				string text2 = GetArgument(arguments, 3, Defaults.Text, null) as string;
				bool flag2 = text2 != null;
				if (!string.IsNullOrEmpty(text))
				{
					Context.FindSettings.FindText = text;
					if (flag2)
					{
						Context.FindSettings.ReplaceText = text2;
					}
					XmlGridEditor editor = ActivePage;
					if (editor != null && editor.IsTextView)
					{
						Context.FindSettings.Silent = false;
						if (!editor.IsTableView)
						{
							editor.EnsureTextPanel(mainForm);
							if (mainForm.searchForm != null)
							{
								mainForm.searchForm.LoadSettings(Context.FindSettings);
								mainForm.SelectionController.LoadSpinValues(Context.FindSettings);
								mainForm.ViewController.LoadSettings(Context.GlobalFrame);
								if (mainForm.searchForm.RunSearch(flag2, false, true))
								{
									Context.FindSettings.Silent = true;
									mainForm.searchForm.RunSearch(false, false, true);
								}
								if (editor.AnchorMatch.Found)
								{
									return editor.AnchorMatch.Text;
								}
							}
						}
					}
				}
			}
			return "";
		}

		/// <summary>
		/// Replaces every ordinal occurrence of argument 2 with argument 3 in argument 1. An empty
		/// source or search string returns the source unchanged; String.Replace would throw on an
		/// empty search string. Fewer than three arguments give an empty string.
		/// </summary>
		private object ReplaceText(List<ExpressionNode> arguments)
		{
			bool flag = HasArguments(arguments, 3);
			object result;
			if (flag)
			{
				string text = EvaluateString(arguments[0]);
				string text2 = GetArgument(arguments, 2, Defaults.Text, "") as string;
				string text3 = GetArgument(arguments, 3, Defaults.Text, "") as string;
				if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(text2))
				{
					result = text.Replace(text2, text3);
				}
				else
				{
					result = text;
				}
			}
			else
			{
				result = "";
			}
			return result;
		}

		/// <summary>
		/// Starts a program with optional command-line arguments (argument 2) and working folder
		/// (argument 4). Argument 3, default true, makes it wait for exit and return the exit code.
		/// Without waiting, or when Process.Start returns null, the result is 1. A start failure
		/// shows a message and returns 0.
		/// </summary>
		private object RunProgram(List<ExpressionNode> arguments)
		{
			long num = 0L;
			if (HasArguments(arguments, 1))
			{
				string text = GetArgument(arguments, 1, Defaults.Text, "") as string;
				// A relative name is tried under Context.BasePath and used only if the file exists
				// there; otherwise the name goes to Process.Start as written.
				if (!UiHelper.IsAbsolutePath(text))
				{
					string text2 = CombinePath(Context.BasePath, text);
					if (File.Exists(text2))
					{
						text = text2;
					}
				}
				string text3 = GetArgument(arguments, 2, Defaults.Text, "") as string;
				bool flag4 = (bool)GetArgument(arguments, 3, Defaults.Boolean, true);
				string text4 = GetArgument(arguments, 4, Defaults.Text, "") as string;
				ProcessStartInfo processStartInfo = new ProcessStartInfo();
				processStartInfo.FileName = text;
				if (!string.IsNullOrEmpty(text3))
				{
					processStartInfo.Arguments = text3;
				}
				if (!string.IsNullOrEmpty(text4))
				{
					processStartInfo.WorkingDirectory = text4;
				}
				Process process;
				try
				{
					process = Process.Start(processStartInfo);
				}
				catch (Exception ex)
				{
					UiHelper.ShowMessage(8, "Error in RunProgram", ex.Message + Environment.NewLine + Environment.NewLine + text, MessageBoxButtons.OK);
					return 0L;
				}
				if (flag4 && process != null)
				{
					try
					{
						// WaitForInputIdle throws for processes without a message loop. That
						// exception is swallowed, so those processes go straight to the exit wait.
						while (!process.WaitForInputIdle(100))
						{
							if (ConfirmAbort(text))
							{
								Context.Aborted = true;
								return 0L;
							}
						}
					}
					catch (Exception)
					{
					}
					// Polls every 100 ms so the user can abort. Aborting sets Context.Aborted and
					// returns 0 without stopping the started process.
					while (!process.HasExited)
					{
						process.WaitForExit(100);
						if (ConfirmAbort(text))
						{
							Context.Aborted = true;
							return 0L;
						}
					}
					num = (long)process.ExitCode;
				}
				else
				{
					num = 1L;
				}
			}
			return num;
		}

		/// <summary>
		/// Maps 0 to UTF-8, 1 to UTF-16 little-endian, 2 to UTF-32, 3 to ASCII and 4 to UTF-7; any
		/// other value gives null.
		/// </summary>
		private Encoding ToEncoding(long kind)
		{
			long num = kind;
			bool flag = num <= 4L && num >= 0L;
			Encoding result;
			if (flag)
			{
				long num2 = num;
				switch (num2)
				{
				case 0L:
					result = Encoding.UTF8;
					return result;
				case 1L:
					result = Encoding.Unicode;
					return result;
				case 2L:
					result = Encoding.UTF32;
					return result;
				case 3L:
					result = Encoding.ASCII;
					return result;
				case 4L:
					result = Encoding.UTF7;
					return result;
				}
			}
			result = null;
			return result;
		}

		/// <summary>
		/// Returns the node's parent. When that parent is a text marker, the grandparent is
		/// returned instead. Non-nodes and parentless nodes give null.
		/// </summary>
		private object GetValue(List<ExpressionNode> arguments)
		{
			bool flag = HasArguments(arguments, 1);
			object result;
			if (flag)
			{
				ExpressionNode node = arguments[0];
				object obj = node.Evaluate(Context);
				XmlTreeNode treeNode = obj as XmlTreeNode;
				if (treeNode != null)
				{
					if (treeNode.Parent != null && treeNode.Parent.IsTextMarker)
					{
						result = treeNode.Parent.Parent;
						return result;
					}
					result = treeNode.Parent;
					return result;
				}
			}
			result = null;
			return result;
		}

		/// <summary>
		/// Returns 1 or 0 from the table's IsModified flag, or from the text buffer's flag in other
		/// views; 0 with no active page.
		/// </summary>
		private object GetModified(List<ExpressionNode> arguments)
		{
			XmlGridEditor editor = ActivePage;
			bool flag = editor == null;
			object result;
			if (flag)
			{
				result = 0L;
			}
			else
			{
				bool isTableView = editor.IsTableView;
				if (isTableView)
				{
					result = (long)(editor.IsModified ? 1 : 0);
				}
				else
				{
					result = (long)(editor.Buffer.IsModified ? 1 : 0);
				}
			}
			return result;
		}

		/// <summary>
		/// The non-destructive counterpart of DeleteItems. It returns a new list copying the
		/// inclusive range [start, end] through GetRange, using the same clamping. All three
		/// arguments are required. For example, [10,20,30] sliced (1,5) clamps end to 2 and gives
		/// [20,30]. An empty range gives an empty list of the same element type. Unsupported
		/// storage or non-long indices give null.
		/// </summary>
		private object SliceList(List<ExpressionNode> arguments)
		{
			bool flag = HasArguments(arguments, 3);
			object result;
			if (flag)
			{
				ExpressionNode listNode = arguments[0];
				ExpressionNode startNode = arguments[1];
				ExpressionNode endNode = arguments[2];
				if (listNode != null && startNode != null && endNode != null)
				{
					object obj = startNode.Evaluate(Context);
					object obj2 = endNode.Evaluate(Context);
					if (obj is long && obj2 is long)
					{
						int num = (int)(long)obj;
						int num2 = (int)(long)obj2;
						if (num < 0)
						{
							num = 0;
						}
						object obj3 = listNode.GetStorage(Context);
						if (obj3 is List<long>)
						{
							List<long> list = obj3 as List<long>;
							int count = list.Count;
							if (num2 >= count)
							{
								num2 = count - 1;
							}
							if (num <= num2)
							{
								result = list.GetRange(num, num2 - num + 1);
								return result;
							}
							result = new List<long>();
							return result;
						}
						else
						{
							if (obj3 is List<XmlTreeNode>)
							{
								List<XmlTreeNode> list2 = obj3 as List<XmlTreeNode>;
								int count2 = list2.Count;
								if (num2 >= count2)
								{
									num2 = count2 - 1;
								}
								if (num <= num2)
								{
									result = list2.GetRange(num, num2 - num + 1);
									return result;
								}
								result = new List<XmlTreeNode>();
								return result;
							}
							else
							{
								if (obj3 is List<string>)
								{
									List<string> list3 = obj3 as List<string>;
									int count3 = list3.Count;
									if (num2 >= count3)
									{
										num2 = count3 - 1;
									}
									if (num <= num2)
									{
										result = list3.GetRange(num, num2 - num + 1);
										return result;
									}
									result = new List<string>();
									return result;
								}
							}
						}
					}
				}
			}
			result = null;
			return result;
		}

		/// <summary>
		/// Returns argument 1's value unchanged, or 1 when there are no arguments.
		/// </summary>
		private object Evaluate(List<ExpressionNode> arguments)
		{
			bool flag = HasArguments(arguments, 1);
			object result;
			if (flag)
			{
				ExpressionNode node = arguments[0];
				if (node != null)
				{
					result = node.Evaluate(Context);
					return result;
				}
			}
			result = 1L;
			return result;
		}

		/// <summary>
		/// Returns Group.Names for a non-text node that has a group, otherwise a new empty list.
		/// </summary>
		private object GetItems(List<ExpressionNode> arguments)
		{
			bool flag = HasArguments(arguments, 1);
			object result;
			if (flag)
			{
				ExpressionNode node = arguments[0];
				if (node != null)
				{
					object obj = node.Evaluate(Context);
					XmlTreeNode treeNode = obj as XmlTreeNode;
					if (treeNode != null && !treeNode.IsTextNode && treeNode.Group != null)
					{
						result = treeNode.Group.Names;
						return result;
					}
				}
			}
			result = new List<string>();
			return result;
		}

		/// <summary>
		/// Works only in table view. Argument 1 is passed as the before flag. Argument 2 equal to 2
		/// calls AddComment and uses the node it returns. Any other value calls GetSelectedNode,
		/// scrolling when the value is non-zero.
		/// </summary>
		private object FindNode(List<ExpressionNode> arguments)
		{
			XmlTreeNode treeNode = null;
			XmlGridEditor editor = ActivePage;
			if (editor != null && editor.IsTableView)
			{
				bool isBefore = (bool)GetArgument(arguments, 1, Defaults.Boolean, false);
				long num = (long)GetArgument(arguments, 2, Defaults.Integer, 0L);
				if (num == 2L)
				{
					treeNode = editor.AddComment(isBefore);
				}
				else
				{
					bool isScroll = num != 0L;
					treeNode = editor.GetSelectedNode(isScroll, isBefore);
				}
				// An attribute result is swapped for the cell at row 0 of its column in the
				// parent's group. It becomes null when the parent has no group.
				if (treeNode != null && treeNode.IsAttribute)
				{
					NodeGroup group = treeNode.Parent.Group;
					if (group != null)
					{
						int num2 = group.IndexOf(treeNode.Name, treeNode.IsAttribute);
						treeNode = group.GetCell(0, num2);
					}
					else
					{
						treeNode = null;
					}
				}
			}
			return treeNode;
		}

		/// <summary>
		/// Skipped in headless mode. Argument 1 values 1 to 4 pick specific main-form handlers. Any
		/// other value, including a missing argument (0), runs OnInsertXmlUtf8Click. ActivePage is
		/// read again after the handler, and its DocumentText is returned, or an empty string.
		/// </summary>
		private object ExecuteMenu(List<ExpressionNode> arguments)
		{
			if (!IsHeadless)
			{
				long num = (long)GetArgument(arguments, 1, Defaults.Integer, 0L);
				switch (num)
				{
				case 1L:
					mainForm.OnInsertXmlUtf16Click(this, EventArgs.Empty);
					break;
				case 2L:
					mainForm.LoadOpenDocuments(this, EventArgs.Empty);
					break;
				case 3L:
					mainForm.OnInsertJsonClick(this, EventArgs.Empty);
					break;
				case 4L:
					mainForm.OnInsertTextClick(this, EventArgs.Empty);
					break;
				default:
					mainForm.OnInsertXmlUtf8Click(this, EventArgs.Empty);
					break;
				}
				XmlGridEditor editor = ActivePage;
				if (editor != null)
				{
					return editor.DocumentText;
				}
			}
			return "";
		}

		/// <summary>
		/// Returns the inclusive substring [start, end] of argument 1; end defaults to the last
		/// index. Both bounds are clamped into the string. For "hello": (1,3) gives "ell", (3)
		/// gives "lo", (-2,99) gives "hello" and (10) gives "o". An empty string or start &gt; end
		/// gives an empty string.
		/// </summary>
		private object SubstringOf(List<ExpressionNode> arguments)
		{
			bool flag = HasArguments(arguments, 2);
			object result;
			if (flag)
			{
				string text = EvaluateString(arguments[0]);
				long num = (long)GetArgument(arguments, 2, Defaults.Integer, 0L);
				long num2 = (long)GetArgument(arguments, 3, Defaults.Integer, (long)(text.Length - 1));
				if (num < 0L)
				{
					num = 0L;
				}
				if (num2 < 0L)
				{
					num2 = 0L;
				}
				if (num >= (long)text.Length)
				{
					num = (long)(text.Length - 1);
				}
				if (num2 >= (long)text.Length)
				{
					num2 = (long)(text.Length - 1);
				}
				if (num <= num2 && text.Length > 0)
				{
					result = text.Substring((int)num, (int)(num2 - num + 1L));
					return result;
				}
			}
			result = "";
			return result;
		}
	}
}
