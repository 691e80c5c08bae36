/*
 * Checks that AppSettings and EditorSettings survive a save and a load through fresh temp folders,
 * and that a broken settings file leaves the defaults in place. It also drives the compare
 * settings window, opened through its menu item and handled by a timer, and checks the schema list
 * after its changes are saved.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using XmlEditor;
using Xunit;

public class SettingsTests
{
	[Fact]
	public void SavedSettingsAreLoadedBack()
	{
		string folder = MainWindow.Folder();
		string recent = Path.Combine(folder, "a.xml");
		AppSettings saved = new AppSettings();
		saved.SettingsFolder = folder;
		saved.TabWidth = 4;
		saved.CompareModeStartUp = 1;
		saved.OverwriteReadOnly = true;
		saved.DisplayElementsAsTable = true;
		saved.SeparatorCopyText = " ; ";
		// The recent file also gets an XPath and is made a favourite, so each of these lists is
		// checked after loading.
		saved.AddRecentFile(recent);
		saved.SetRecentFileXPath(recent, "/r/b[2]", false);
		saved.AddRecentSearch("needle");
		saved.AddFavouriteFile(recent);
		saved.SaveSettings(new Rectangle(10, 20, 300, 200));

		AppSettings loaded = new AppSettings();
		loaded.SettingsFolder = folder;
		// LoadSettingsFile returns the window bounds that SaveSettings was given.
		Assert.Equal(new Rectangle(10, 20, 300, 200), loaded.LoadSettingsFile());
		Assert.Equal(4, loaded.TabWidth);
		Assert.Equal(1, loaded.CompareModeStartUp);
		Assert.True(loaded.OverwriteReadOnly);
		// The table display is never restored at start.
		Assert.False(loaded.DisplayElementsAsTable);
		// Brackets keep the spaces of a separator through the trimming on load.
		Assert.Equal(" ; ", loaded.SeparatorCopyText);
		Assert.Equal(recent, loaded.RecentFileList[0]);
		Assert.Equal("/r/b[2]", loaded.GetRecentFileXPath(recent));
		// Although only one file was added, the loaded recent list has 15 entries, with the added
		// file first.
		Assert.Equal(15, loaded.RecentFileList.Count);
		Assert.Equal(new[] { "needle" }, loaded.RecentSearchList);
		Assert.Equal(new[] { recent }, loaded.FavouriteFileList);
	}

	[Fact]
	public void RemovedFavouritesStayRemoved()
	{
		string folder = MainWindow.Folder();
		AppSettings settings = new AppSettings();
		settings.SettingsFolder = folder;
		settings.AddFavouriteFile(Path.Combine(folder, "a.xml"));
		settings.SaveSettings(new Rectangle(10, 20, 300, 200));
		// The second save has no favourites, so an entry kept in the file from the first save must
		// not come back.
		settings.FavouriteFileList.Clear();
		settings.SaveSettings(new Rectangle(10, 20, 300, 200));

		AppSettings loaded = new AppSettings();
		loaded.SettingsFolder = folder;
		loaded.LoadSettingsFile();
		Assert.Empty(loaded.FavouriteFileList);
	}

	[Fact]
	public void BrokenSettingsFileLeavesTheDefaults()
	{
		string folder = MainWindow.Folder();
		File.WriteAllText(Path.Combine(folder, "Settings.xml"), "<broken>");
		AppSettings settings = new AppSettings();
		settings.SettingsFolder = folder;
		Assert.Equal(Rectangle.Empty, settings.LoadSettingsFile());
		// A new AppSettings has 2 here; the broken file changed nothing.
		Assert.Equal(2, settings.CompareModeStartUp);
		Assert.False(settings.TryLoadStartupSettings());
	}

	[Fact]
	public void DisplaySchemeIsSavedAndLoadedByName()
	{
		// The path is Settings.xml in a new empty folder, and both schemes are written into the
		// returned document.
		XmlDocument document = UiHelper.LoadXmlDocument(Path.Combine(MainWindow.Folder(), "Settings.xml"));
		EditorSettings saved = new EditorSettings("Dark", 96f, new AppContext());
		saved.TextColor = Color.FromArgb(255, 10, 20, 30);
		saved.IndentSpaceCount = 3;
		saved.IndentText = "  ";
		// Flipped so the value that is read back differs from what a new EditorSettings holds.
		saved.WrapCellText = !saved.WrapCellText;
		saved.SaveSchema(document, "Dark");
		// A second scheme in the same document, so Load must choose "Dark" by its name.
		new EditorSettings("General", 96f, new AppContext()).SaveSchema(document, "General");

		EditorSettings loaded = new EditorSettings("", 96f, new AppContext());
		loaded.Load(document, "Dark");
		Assert.Equal("Dark", loaded.Name);
		Assert.Equal(saved.TextColor.ToArgb(), loaded.TextColor.ToArgb());
		Assert.Equal(3, loaded.IndentSpaceCount);
		Assert.Equal("  ", loaded.IndentText);
		Assert.Equal(saved.WrapCellText, loaded.WrapCellText);
	}

	// Opens the compare settings from the menu, runs the step on them and closes them, answering
	// Yes to saving the changes.
	static void ChangeCompareSettings(MainForm form, Action<Form> step)
	{
		form.DocumentSettingsValue.SettingsFolder = MainWindow.Folder();
		// The private field TrayMenuSeparator holds the menu item that opens the compare settings.
		ToolStripMenuItem item = (ToolStripMenuItem)typeof(MainForm).GetField("TrayMenuSeparator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		bool changed = false;
		Timer timer = new Timer { Interval = 100 };
		timer.Tick += delegate
		{
			foreach (Form open in Application.OpenForms)
			{
				// The changed flag makes the step run only once, on the first tick that finds the
				// settings window.
				if (open is MainForm2 && !changed)
				{
					changed = true;
					step(open);
					// Close is posted rather than called, so it runs after the tick handler has
					// returned.
					open.BeginInvoke((MethodInvoker)open.Close);
					return;
				}
				if (open.Modal && open.GetType().Name.Contains("MessageBox"))
				{
					open.DialogResult = DialogResult.Yes;
					return;
				}
			}
		};
		timer.Start();
		// The ticks run while PerformClick is still in progress, so the timer is disposed only
		// after the window and its prompt have gone.
		item.PerformClick();
		timer.Dispose();
	}

	static CheckBox Box(Form settings, string name)
	{
		// Searches nested controls as well; if nothing matches, the [0] index throws.
		return (CheckBox)settings.Controls.Find(name, true)[0];
	}

	[Fact]
	public void SavingTheCompareSettingsLeavesTheToolbarAndStatusBarOn()
	{
		using (MainForm form = MainWindow.Start())
		{
			// Toggling the box guarantees there is a change to save.
			ChangeCompareSettings(form, settings => Box(settings, "textIgnoreLeadingCheckBox").Checked ^= true);
			Assert.True(form.SchemaList.ShowToolbar);
			Assert.True(form.SchemaList.ShowStatusBar);
		}
	}

	[Fact]
	public void IgnoringTrailingSpacesInTheZoomTicksAndLocksItsLineFeedBox()
	{
		using (MainForm form = MainWindow.Start())
		{
			bool lineFeedChecked = false, lineFeedEnabled = true;
			ChangeCompareSettings(form, settings =>
			{
				// Both boxes are cleared first, so the later readings show what ticking the
				// trailing box alone did.
				Box(settings, "zoomIgnoreTrailingCheckBox").Checked = false;
				Box(settings, "zoomIgnoreLineFeedCheckBox").Checked = false;
				Box(settings, "zoomIgnoreTrailingCheckBox").Checked = true;
				lineFeedChecked = Box(settings, "zoomIgnoreLineFeedCheckBox").Checked;
				lineFeedEnabled = Box(settings, "zoomIgnoreLineFeedCheckBox").Enabled;
			});
			Assert.True(lineFeedChecked);
			Assert.False(lineFeedEnabled);
			Assert.True(form.SchemaList.ZoomIgnoreLineFeed);
		}
	}
}
