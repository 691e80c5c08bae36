/*
 * Runs small script files through form.Compiler. LoadFile compiles a file and reports success,
 * message and line number in a NodeBuilder, and returns null on failure. RunScript takes the
 * arguments and Execute then runs the script. The results are read back from the ScriptContext's
 * registers and from its typed storage lists.
 */
using System.Collections.Generic;
using XmlEditor;
using Xunit;

public class ScriptTests
{
	[Fact]
	public void ScriptFileRunsWithItsArgumentsAndKeepsTheResultsInRegisters()
	{
		// Mixed \r\n and \n line ends. Expected values: 2 + 3 * 4 = 14; 14 <> 5 is true, stored as
		// 1; S0 holds the argument "hi", so S1 is "hi!"; 14 > 10 AND NOT FALSE gives 1.
		string path = MainWindow.Write("calc.txt", "I1 = 2 + 3 * 4\r\nI2 = I1 <> 5\nS1 = S0 + \"!\"\nB1 = I1 > 10 AND NOT FALSE\n");
		using (MainForm form = MainWindow.Start())
		{
			NodeBuilder result;
			ScriptFile script = form.Compiler.LoadFile(path, null, out result);
			Assert.True(result.Success, result.Message);
			script.RunScript(new[] { "hi" });
			script.Execute();
			ScriptContext context = script.context;
			Assert.Equal(14L, context.Registers[1]);
			Assert.Equal(1L, context.Registers[2]);
			// Index 1 of each storage list is slot 1 of that type, just as Registers[1] holds I1.
			Assert.Equal("hi!", ((List<string>)context.GetStorage(context.GetAddress(Defaults.String, 0)))[1]);
			Assert.Equal(1L, ((List<long>)context.GetStorage(context.GetAddress(Defaults.Boolean, 0)))[1]);
		}
	}

	[Fact]
	public void SyntaxErrorIsReportedAtItsLineAndNothingRuns()
	{
		string path = MainWindow.Write("bad.txt", "I1 = 1\nI2 = (2 + 3\n");
		using (MainForm form = MainWindow.Start())
		{
			NodeBuilder result;
			Assert.Null(form.Compiler.LoadFile(path, null, out result));
			Assert.False(result.Success);
			// The unclosed bracket sits on the second line of the file, so that line is reported.
			Assert.Equal(2, result.LineNumber);
		}
	}

	[Fact]
	public void DividingTwoWholeNumbersGivesAWholeNumber()
	{
		string path = MainWindow.Write("div.txt", "D1 = 7 / 2\n");
		using (MainForm form = MainWindow.Start())
		{
			NodeBuilder result;
			ScriptFile script = form.Compiler.LoadFile(path, null, out result);
			Assert.True(result.Success, result.Message);
			script.RunScript(null);
			script.Execute();
			ScriptContext context = script.context;
			// 7 / 2 of two whole numbers gives 3, which D1 then holds as 3.0.
			Assert.Equal(3.0, ((List<double>)context.GetStorage(context.GetAddress(Defaults.Double, 0)))[1]);
		}
	}

	[Fact]
	public void AScriptDeletedSinceItsLastRunIsReportedMissing()
	{
		string path = MainWindow.Write("gone.txt", "I1 = 1\n");
		using (MainForm form = MainWindow.Start())
		{
			NodeBuilder result;
			Assert.NotNull(form.Compiler.LoadFile(path, null, out result));
			System.IO.File.Delete(path);
			// The test expects the deletion to be noticed only once MarkAllDirty has been called,
			// after which LoadFile fails.
			form.Compiler.MarkAllDirty();
			Assert.Null(form.Compiler.LoadFile(path, null, out result));
			Assert.False(result.Success);
		}
	}

	[Fact]
	public void RecordingAFindWritesTheFourthNumberChangedSinceTheLastFind()
	{
		using (MainForm form = MainWindow.Start(MainWindow.Write("a.xml", "<r>\n\t<a>cat</a>\n\t<b>cat</b>\n</r>")))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.Grid.Focus();
			editor.ShowPrimaryWindow();
			form.ToggleStatusPanel();
			ControlFrame options = new ControlFrame();
			options.FindText = "^cat$";
			options.ReplaceText = "#-#-#-#";
			options.UseRegex = true;
			options.SearchValues = true;
			options.HasNums = true;
			form.documentTabs.LoadOptions(options);
			form.SelectionController.LoadSpinValues(options);
			form.documentTabs.FindNextMatch(false, false, true);
			// Only the fourth numbering value changes between the two finds.
			options.numFix[3] = 7;
			form.SelectionController.LoadSpinValues(options);
			form.documentTabs.FindNextMatch(false, false, true);
			// The line the recorder writes for one numbering slot: four on the first find, then
			// one for the fourth slot alone.
			string slotLine = UiHelper.Decode(new byte[] { 112, 24, 101, 83, 66, 123, 89, 82, 95, 80, 95, 83, 68, 69, 30, 77, 6, 75, 26, 22, 77, 7, 75, 26, 22, 77, 4, 75, 26, 22, 77, 5, 75, 26, 22, 77, 2, 75, 31 }, 54);
			// The recorded script is split on the platform line break so that whole lines can be
			// compared with slotLine.
			string[] lines = form.Dispatcher.GetScript().Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None);
			Assert.Equal(5, System.Array.FindAll(lines, line => line == slotLine).Length);
		}
	}
}
