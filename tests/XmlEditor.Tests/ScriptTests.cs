using System.Collections.Generic;
using XmlEditor;
using Xunit;

public class ScriptTests
{
	[Fact]
	public void ScriptFileRunsWithItsArgumentsAndKeepsTheResultsInRegisters()
	{
		// The lines mix "\r\n" and "\n" ends. 2 + 3 * 4 is 14 because multiplication binds first;
		// S0 is the first argument, "hi".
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
			// I1 <> 5 is true, and a true comparison is stored as 1 in an integer register.
			Assert.Equal(1L, context.Registers[2]);
			// Each type keeps its registers in one list, and index 1 is S1.
			Assert.Equal("hi!", ((List<string>)context.GetStorage(context.GetAddress(Defaults.String, 0)))[1]);
			// 14 > 10 AND NOT FALSE is true, stored as 1.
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
			// LineNumber counts from 1; the unclosed parenthesis is on the second line.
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
			// Two whole operands give whole division, 7 / 2 = 3, even though the result goes into
			// a double register.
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
			// The next load must read the file again instead of reusing the compiled script, and
			// that read fails.
			form.Compiler.MarkAllDirty();
			Assert.Null(form.Compiler.LoadFile(path, null, out result));
			Assert.False(result.Success);
		}
	}
}
