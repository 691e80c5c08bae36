using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using XmlEditor;
using Xunit;

public class MainFormTests
{
	[Fact]
	public void SlotSwitchOnTheCommandLineIsNoFile()
	{
		string path = MainWindow.Write("a.xml", "<r/>");
		MainForm form = null;
		// "/S3=abc" is a switch, so no "not found" dialog may open and only the file's tab is
		// shown.
		string dialog = Answer("", () => form = MainWindow.Start(path, "/S3=abc"));
		using (form)
		{
			Assert.Null(dialog);
			Assert.Equal(1, form.MainPanel.LeftTabs.TabPages.Count);
		}
	}

	[Fact]
	public void EditMenuGoToLineMovesToTheLineInTheTextView()
	{
		string path = MainWindow.Write("c.txt", "one\ntwo\nthree\nfour\n");
		using (MainForm form = MainWindow.Start(path))
		{
			// The menu item is a private field read by reflection, so this name must change with
			// the field.
			ToolStripMenuItem item = (ToolStripMenuItem)typeof(MainForm).GetField("EditMenuItem12", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			Assert.Equal("Go To Line", Answer("3", item.PerformClick));
			Assert.Equal(1, form.MainPanel.LeftTabs.TabPages.Count);
			int fromLine, toLine, fromColumn, toColumn;
			form.MainPanel.LeftTabs.ActiveEditor.Buffer.GetSelectionBounds(out fromLine, out toLine, out fromColumn, out toColumn);
			Assert.Equal(2, fromLine);
		}
	}

	[Fact]
	public void NoToolStripHoldsTheKeysAfterTheStartOrTheSuggestionList()
	{
		string path = MainWindow.Write("a.xml", "<r/>");
		using (MainForm form = MainWindow.Start(path))
		{
			// Mono's message loop drops every key message, shortcuts included, while a tool strip
			// holds its keyboard capture.
			FieldInfo capture = typeof(Application).GetField("keyboard_capture", BindingFlags.NonPublic | BindingFlags.Static);
			Assert.Null(capture.GetValue(null));
			XmlGridEditor editor = form.GetActiveTab();
			form.ItemsSecondary.Items.Add("Oslo");
			editor.AutoComplete.ShowAt(editor, editor.Editor, 0, 0);
			// Showing the suggestion list must not take the capture either.
			Assert.Null(capture.GetValue(null));
			editor.AutoComplete.DismissList(true);
		}
	}

	[Fact]
	public void CtrlBTwiceTakesThePathOutOfTheHistoryAndAHistoryPathIsBold()
	{
		string path = MainWindow.Write("a.xml", "<catalog><note/></catalog>");
		using (MainForm form = MainWindow.Start(path))
		{
			XmlGridEditor editor = form.GetActiveTab();
			editor.PathTextBox.Text = "/catalog/note";
			editor.AddToHistory(editor.PathTextBox.Text.Trim());
			// Bold marks a path that is in the history.
			Assert.True(editor.PathTextBox.Font.Bold);
			// Adding a path that is already listed takes it out again.
			editor.AddToHistory(editor.PathTextBox.Text.Trim());
			Assert.Equal(0, editor.HistoryBox.Items.Count);
			Assert.False(editor.PathTextBox.Font.Bold);
		}
	}

	[Fact]
	public void ClosingTheSelectedTabShowsThePageOfTheTabSelectedAfter()
	{
		string[] paths = { MainWindow.Write("a.xml", "<a/>"), MainWindow.Write("b.xml", "<b/>"), MainWindow.Write("c.xml", "<c/>"), MainWindow.Write("d.xml", "<d/>") };
		using (MainForm form = MainWindow.Start(paths))
		{
			TabContainer tabs = form.MainPanel.LeftTabs;
			tabs.SelectedIndex = 1;
			Assert.True(form.CloseTab(tabs.SelectedTab));
			Application.DoEvents();
			Assert.Equal(3, tabs.TabCount);
			Assert.True(tabs.SelectedTab.Visible);
		}
	}

	// Runs the action and answers the first window other than the main one that it opens: fills in
	// its text box and presses its accept button, or closes it. Returns the window's title, or null.
	// Windows left open by earlier tests are passed over.
	static string Answer(string text, Action action)
	{
		string title = null;
		// Forms that are open before the action starts are remembered so the timer never answers
		// them.
		List<Form> earlier = new List<Form>(Application.OpenForms.Cast<Form>());
		// A Windows Forms timer ticks on the UI thread, so it also fires inside the modal loop of
		// a dialog the action shows.
		Timer timer = new Timer { Interval = 100 };
		timer.Tick += delegate
		{
			foreach (Form open in Application.OpenForms)
			{
				if (!(open is MainForm) && open.Visible && !earlier.Contains(open))
				{
					// Stopped first so that a later tick cannot answer a second window while this
					// one closes.
					timer.Stop();
					title = open.Text;
					foreach (Control control in open.Controls)
					{
						if (control is TextBox)
						{
							control.Text = text;
						}
					}
					if (open.AcceptButton != null)
					{
						open.AcceptButton.PerformClick();
					}
					else
					{
						open.Close();
					}
					return;
				}
			}
		};
		timer.Start();
		action();
		// If the action opened no window, the timer is still running; disposing of it stops it.
		timer.Dispose();
		return title;
	}
}
