using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Management;
using System.Windows.Forms;
using System.Xml;

namespace XmlEditor
{
    /// <summary>
    /// user settings
    /// </summary>
    public class AppSettings : XmlSettingsReader
    {
        /// <summary>
        /// should document be collapsed after loading?
        /// </summary>
        public bool CollapseAfterLoad;
        /// <summary>
        /// should pasted text be collapsed
        /// </summary>
        public bool PasteCollapsed;
        /// <summary>
        /// should the data be adapted after a collapse/expand?
        /// </summary>
        public bool AdaptAfterExpandCollapse;
        /// <summary>
        /// is the table continuous?
        /// </summary>
        public bool TableContinuous;
        /// <summary>
        /// should the text tab be hidden by default?
        /// </summary>
        public bool HideTextTab;
        /// <summary>
        /// should a running instance be reused?
        /// </summary>
        public bool InstanceReuse;
        /// <summary>
        /// should XiMpLe check for a newer version?
        /// </summary>
        public bool CheckNewerVersion;
        /// <summary>
        /// last version reported
        /// </summary>
        public string LastVersionReported;
        /// <summary>
        /// last day a report for a newer version was shown
        /// </summary>
        public int LastReportDay;
        /// <summary>
        /// should the last cell selection be preserved?
        /// </summary>
        public bool RememberLastCell;
        /// <summary>
        /// should the cursor jump to the last selected cell in any case?
        /// </summary>
        public bool JumpAnyLastCell;
        /// <summary>
        /// can readonly files be overwritten or saved in a differnet location?
        /// </summary>
        public bool OverwriteReadOnly;
        /// <summary>
        /// Has the copy separator tobe used when copying cell contents
        /// </summary>
        public bool UseSeparatorCopy;
        /// <summary>
        /// should the paste separator be applied when doing a paste
        /// </summary>
        public bool UseSeparatorPaste;
        /// <summary>
        /// should undo/redo be used?
        /// </summary>
        public bool UseUndo;
        /// <summary>
        /// should undo/redo be used for text?
        /// </summary>
        public bool UseUndoText;
        /// <summary>
        /// is the window maximized?
        /// </summary>
        public bool WindowIsMaximized;
        /// <summary>
        /// should the elements be shown as table rows or as a tree?
        /// </summary>
        public bool DisplayElementsAsTable;
        /// <summary>
        /// should both files be compared automatically when left is modified?
        /// </summary>
        public bool CompareAutomatically;
        /// <summary>
        /// Compare mode at start up
        /// </summary>
        public int CompareModeStartUp;
        /// <summary>
        /// validation mode at start up
        /// </summary>
        public bool ValidationModeStartUp;
        /// <summary>
        /// tab replaced by (a number of) spaces?
        /// </summary>
        public bool TabReplacedBySpaces;
        /// <summary>
        /// number of spaces displayed by a tab
        /// </summary>
        public int TabWidth;
        /// <summary>
        /// list of most recent files
        /// </summary>
        public List<string> RecentFileList;
        /// <summary>
        /// list of XPath queries related to most recent files
        /// </summary>
        public List<string> RecentXPathList;
        /// <summary>
        /// list of favourite file
        /// </summary>
        public List<string> FavouriteFileList;
        /// <summary>
        /// index of recently used files
        /// </summary>
        int recentFileIndex;
        /// <summary>
        /// separator text used when copying cell contents
        /// </summary>
        public string SeparatorCopyText;
        /// <summary>
        /// separator text used when pasting
        /// </summary>
        public string SeparatorPasteText;
        /// <summary>
        /// recently typed strings to look for
        /// </summary>
        public string RecentSearchText;
        /// <summary>
        /// recently typed strings as replacements
        /// </summary>
        public string RecentReplaceText;
        /// <summary>
        /// recently typed XPath query strings
        /// </summary>
        public string RecentXPathText;
        /// <summary>
        /// list of recent strings to search for
        /// </summary>
        public List<string> RecentSearchList;
        /// <summary>
        /// list of recent replace strings
        /// </summary>
        public List<string> RecentReplaceList;
        /// <summary>
        /// list of recent XPath queries
        /// </summary>
        public List<string> RecentXPathHistoryList;
        /// <summary>
        /// index of recently used search strings
        /// </summary>
        int recentSearchIndex;
        /// <summary>
        /// index of recently used replace strings
        /// </summary>
        int recentReplaceIndex;
        /// <summary>
        /// index of recently used XPath queries
        /// </summary>
        int recentXPathIndex;
        /// <summary>
        /// should XPath results be displayed as XPath or as XML/text
        /// </summary>
        public bool XPathResultsAsXPath;
        /// <summary>
        /// should the XPath query be evaluated while typing
        /// </summary>
        public bool XPathQueryWhileTyping;
        /// <summary>
        /// number of undo steps
        /// </summary>
        public int UndoSteps;
        /// <summary>
        /// folder of settings file
        /// </summary>
        public string SettingsFolder;
        /// <summary>
        /// number of days left for a warning
        /// </summary>
        public int WarningDaysLeft;
        /// <summary>
        /// major version stored in the settings file
        /// </summary>
        public int StoredMajorVersion;
        /// <summary>
        /// minor version stored in the settings file
        /// </summary>
        public int StoredMinorVersion;
        /// <summary>
        /// major version of the running program
        /// </summary>
        public int CurrentMajorVersion;
        /// <summary>
        /// minor version of the running program
        /// </summary>
        public int CurrentMinorVersion;
        /// <summary>
        /// should stop recording goto go into script mode
        /// </summary>
        public bool StopRecordingGoToScriptMode;
        /// <summary>
        /// script for Shift+F6 key
        /// </summary>
        public string ScriptShiftF6;
        /// <summary>
        /// script for Shift+F7 key
        /// </summary>
        public string ScriptShiftF7;
        /// <summary>
        /// script for Shift+F8 key
        /// </summary>
        public string ScriptShiftF8;
        /// <summary>
        /// script for Shift+F9 key
        /// </summary>
        public string ScriptShiftF9;
        /// <summary>
        /// script for Shift+F10 key
        /// </summary>
        public string ScriptShiftF10;
        /// <summary>
        /// last time the settings file has been written (to find out, if the file has been modified by a different instance)
        /// </summary>
        DateTime lastSettingsWriteTime;
        /// <summary>
        /// name of the node that holds the favourite files; SaveSettings writes it and
        /// LoadSettingsFromXml reads it
        /// </summary>
        static readonly string FavouritesNodeName = UiHelper.Decode(new byte[] { 66, 101, 114, 107, 113, 118, 109, 112, 97, 66, 109, 104, 97, 119 }, 4);
        /// <summary>
        /// name of each favourite file node below FavouritesNodeName
        /// </summary>
        static readonly string FavouriteNodeName = UiHelper.Decode(new byte[] { 125, 90, 77, 84, 78, 73, 82, 79, 94, 125, 82, 87, 94 }, 59);

        public AppSettings()
        {
            ResetToDefaults(true);
            InitScriptDefaults();
        }
        /// <summary>
        /// Used to snapshot another instance's settings. CopyFrom clones the lists, so merging into
        /// the copy does not change the source.
        /// </summary>
        public AppSettings(AppSettings source)
        {
            CopyFrom(source);
        }
        /// <summary>
        /// copy property values
        /// </summary>
        /// <param name="source"></param>
        public void CopyFrom(AppSettings source)
        {
            CollapseAfterLoad = source.CollapseAfterLoad;
            PasteCollapsed = source.PasteCollapsed;
            AdaptAfterExpandCollapse = source.AdaptAfterExpandCollapse;
            TableContinuous = source.TableContinuous;
            HideTextTab = source.HideTextTab;
            InstanceReuse = source.InstanceReuse;
            CheckNewerVersion = source.CheckNewerVersion;
            LastVersionReported = source.LastVersionReported;
            LastReportDay = source.LastReportDay;
            RememberLastCell = source.RememberLastCell;
            JumpAnyLastCell = source.JumpAnyLastCell;
            OverwriteReadOnly = source.OverwriteReadOnly;
            UseSeparatorCopy = source.UseSeparatorCopy;
            UseSeparatorPaste = source.UseSeparatorPaste;
            UseUndo = source.UseUndo;
            UseUndoText = source.UseUndoText;
            WindowIsMaximized = source.WindowIsMaximized;
            DisplayElementsAsTable = source.DisplayElementsAsTable;
            CompareAutomatically = source.CompareAutomatically;
            CompareModeStartUp = source.CompareModeStartUp;
            ValidationModeStartUp = source.ValidationModeStartUp;
            TabReplacedBySpaces = source.TabReplacedBySpaces;
            TabWidth = source.TabWidth;
            UndoSteps = source.UndoSteps;
            SeparatorCopyText = source.SeparatorCopyText;
            SeparatorPasteText = source.SeparatorPasteText;
            RecentSearchText = source.RecentSearchText;
            RecentReplaceText = source.RecentReplaceText;
            RecentXPathText = source.RecentXPathText;
            recentSearchIndex = source.recentSearchIndex;
            recentReplaceIndex = source.recentReplaceIndex;
            recentXPathIndex = source.recentXPathIndex;
            XPathResultsAsXPath = source.XPathResultsAsXPath;
            XPathQueryWhileTyping = source.XPathQueryWhileTyping;
            SettingsFolder = source.SettingsFolder;
            WarningDaysLeft = source.WarningDaysLeft;
            // clone the lists
            RecentFileList = new List<string>(source.RecentFileList);
            RecentXPathList = new List<string>(source.RecentXPathList);
            FavouriteFileList = new List<string>(source.FavouriteFileList);
            RecentSearchList = new List<string>(source.RecentSearchList);
            RecentReplaceList = new List<string>(source.RecentReplaceList);
            RecentXPathHistoryList = new List<string>(source.RecentXPathHistoryList);
            recentFileIndex = source.recentFileIndex;
            StoredMajorVersion = source.StoredMajorVersion;
            StoredMinorVersion = source.StoredMinorVersion;
            CurrentMajorVersion = source.CurrentMajorVersion;
            CurrentMinorVersion = source.CurrentMinorVersion;
            lastSettingsWriteTime = source.lastSettingsWriteTime;
            StopRecordingGoToScriptMode = source.StopRecordingGoToScriptMode;
            ScriptShiftF6 = source.ScriptShiftF6;
            ScriptShiftF7 = source.ScriptShiftF7;
            ScriptShiftF8 = source.ScriptShiftF8;
            ScriptShiftF9 = source.ScriptShiftF9;
            ScriptShiftF10 = source.ScriptShiftF10;
        }

        private void InitScriptDefaults()
        {
            StopRecordingGoToScriptMode = true;
            ScriptShiftF6 = "";
            ScriptShiftF7 = "";
            ScriptShiftF8 = "";
            ScriptShiftF9 = "";
            ScriptShiftF10 = "";
        }

        /// <summary>
        /// init some default values
        /// </summary>
        /// <param name="createLists">If true the lists are created, too</param>
        public void ResetToDefaults(bool createLists)
        {
            CollapseAfterLoad = true;
            PasteCollapsed = false;
            AdaptAfterExpandCollapse = true;
            TableContinuous = true;
            HideTextTab = false;
            InstanceReuse = true;
            CheckNewerVersion = false;
            LastVersionReported = "";
            LastReportDay = -1;
            RememberLastCell = true;
            JumpAnyLastCell = true;
            OverwriteReadOnly = false;
            UseSeparatorCopy = false;
            UseSeparatorPaste = false;
            UseUndo = true;
            UseUndoText = true;
            WindowIsMaximized = false;
            DisplayElementsAsTable = false;
            CompareAutomatically = true;
            CompareModeStartUp = 2;
            ValidationModeStartUp = false;
            TabReplacedBySpaces = false;
            TabWidth = 0;
            SeparatorCopyText = "";
            SeparatorPasteText = "";
            RecentSearchText = "";
            RecentReplaceText = "";
            RecentXPathText = "";
            XPathResultsAsXPath = true;
            XPathQueryWhileTyping = false;
            UndoSteps = 0;
            SettingsFolder = SettingsDirectory;
            WarningDaysLeft = -1;
            //
            if (createLists)
            {
                // init those lists only once. They will stay alive across settings reload
                RecentFileList = new List<string>();
                RecentXPathList = new List<string>();
                FavouriteFileList = new List<string>();
                recentFileIndex = -1;
                // 15 empty slots keep RecentFileList and RecentXPathList aligned and match the 15
                // slots written by SaveSettings.
                for (int i = 0; i < 15; i++)
                {
                    RecentFileList.Add("");
                    RecentXPathList.Add("");
                }
                RecentSearchList = new List<string>();
                RecentReplaceList = new List<string>();
                RecentXPathHistoryList = new List<string>();
                recentSearchIndex = -1;
                recentReplaceIndex = -1;
                recentXPathIndex = -1;
                //
                StoredMajorVersion = 0;
                StoredMinorVersion = 0;
                ParseVersion(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), out CurrentMajorVersion, out CurrentMinorVersion);
            }
            string settingsPath = SettingsFilePath;
            if (File.Exists(settingsPath))
                lastSettingsWriteTime = File.GetLastWriteTimeUtc(settingsPath);
            else
                lastSettingsWriteTime = new DateTime(1, 1, 1);
        }

        private void ParseVersion(string version, out int major, out int minor)
        {
            // Fewer than two numeric parts make the index or parse fail, and both values become 0.
            string[] parts = version.Split((new char[] { '.' }), StringSplitOptions.RemoveEmptyEntries);
            try
            {
                major = int.Parse(parts[0]);
                minor = int.Parse(parts[1]);
            }
            catch
            {
                major = 0;
                minor = 0;
            }
        }
        /// <summary>
        /// returns the folder, where the save the settings file
        /// </summary>
        public string SettingsDirectory
        {
            // Reading this property can show a message box, copy a file and create a folder, so
            // every read has side effects; ResetToDefaults reads it on each reset.
            get
            {
                string directory = AppDomain.CurrentDomain.BaseDirectory;
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string applicationUpdateRoamingPath = Path.Combine(localAppData, TableConstants.SecondDecodedText);
                // The folder next to the executable is preferred whenever it is writable.
                if (UiHelper.IsFolderWritable(directory))
                {
                    //
                    // --- migrating case
                    if ((!File.Exists(Path.Combine(directory, "Settings.xml"))) && File.Exists(Path.Combine(applicationUpdateRoamingPath, "Settings.xml")))
                    {
                        DialogResult result = UiHelper.ShowMessage(16,
                            UiHelper.Decode(new byte[] { 182, 144, 138, 141, 132, 195, 151, 139, 134, 195, 144, 134, 151, 151, 138, 141, 132, 195, 133, 138, 143, 134, 220 }, 227),
                            UiHelper.Decode(new byte[] { 184, 132, 137, 158, 137, 204, 132, 141, 159, 204, 142, 137, 137, 130, 204, 138, 131, 153, 130, 136, 204, 141, 204, 159, 137, 152, 152, 133, 130, 139, 204, 138, 133, 128, 137, 204, 133, 130, 204, 141, 204, 138, 131, 128, 136, 137, 158, 214, 204 }, 236)
                            + applicationUpdateRoamingPath + Environment.NewLine
                            + UiHelper.Decode(new byte[] { 58, 17, 94, 7, 17, 11, 94, 9, 31, 16, 10, 94, 10, 17, 94, 11, 13, 27, 94, 10, 22, 23, 13, 94, 24, 23, 18, 27, 65 }, 126),
                            MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            try
                            {
                                // Copy does not overwrite, and any failure is ignored. The
                                // existence check below decides which folder is used.
                                File.Copy(Path.Combine(applicationUpdateRoamingPath, "Settings.xml"), Path.Combine(directory, "Settings.xml"));
                            }
                            catch { }
                            // If the copy did not succeed, the settings stay in the application
                            // data folder, so the user's existing settings are still found.
                            if (!File.Exists(Path.Combine(directory, "Settings.xml")))
                                directory = applicationUpdateRoamingPath;
                        }
                    }
                }
                else
                {
                    // --- default case when the folder next to XiMpLe.exe is write protected
                    try
                    {
                        // create the folder if it does not already exist
                        if (!Directory.Exists(applicationUpdateRoamingPath))
                        {
                            Directory.CreateDirectory(applicationUpdateRoamingPath);
                        }
                        directory = applicationUpdateRoamingPath;
                    }
                    catch { }
                }
                //
                return directory;
            }
        }
        /// <summary>
        /// path to the Settings.xml file
        /// </summary>
        public string SettingsFilePath
        {
            get
            {
                return Path.Combine(SettingsFolder, "Settings.xml");
            }
        }

        /// <summary>
        /// adds the string to a list of search strings previously typed by the user
        /// </summary>
        public void AddRecentSearch(string searchText)
        {
            // A repeated string is moved to the front, never duplicated. The index grows even
            // then, because it counts additions for MergeFrom rather than list positions.
            int index = RecentSearchList.IndexOf(searchText);
            if (index >= 0)
                RecentSearchList.RemoveAt(index);
            RecentSearchList.Insert(0, searchText);
            recentSearchIndex++;
        }

        /// <summary>
        /// adds the string to a list of replace strings previously typed by the user
        /// </summary>
        public void AddRecentReplace(string replaceText)
        {
            int index = RecentReplaceList.IndexOf(replaceText);
            if (index >= 0)
                RecentReplaceList.RemoveAt(index);
            RecentReplaceList.Insert(0, replaceText);
            recentReplaceIndex++;
        }
        /// <summary>
        /// adds the string to a list of XPath queries previously typed by the user
        /// </summary>
        public void AddRecentXPath(string xpath)
        {
            int index = RecentXPathHistoryList.IndexOf(xpath);
            if (index >= 0)
                RecentXPathHistoryList.RemoveAt(index);
            RecentXPathHistoryList.Insert(0, xpath);
            recentXPathIndex++;
        }
        /// <summary>
        /// Join lines to a string, each followed by \r (stops after 21 non-empty lines)
        /// </summary>
        string JoinLines(List<string> lines)
        {
            int count = 0;
            string result = "";
            foreach (string line in lines)
            {
                // ignore empty lines
                if (line.Trim().Length > 0)
                {
                    result += line + '\r';
                    count++;
                }
                if (count > 20)
                    break;
            }
            return result;
        }

        /// <summary>
        /// returns a list of strings that are separated by \r without empty lines
        /// </summary>
        List<string> SplitLines(string text)
        {
            List<string> lines = new List<string>();
            // Entries made only of whitespace are dropped as well, matching JoinLines, which never
            // writes them.
            string[] parts = text.Split((new char[] { '\r' }), StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in parts)
            {
                if (line.Trim().Length > 0)
                    lines.Add(line);
            }
            return lines;
        }
        /// <summary>
        /// moves the file to the front of the list of recent files, keeping its XPath query
        /// </summary>
        public void AddRecentFile(string filePath)
        {
            // The XPath list is kept the same length and order as the file list, so a file keeps
            // its query when it moves to the front. A new file gets "". The lists grow by one for
            // each new file; only the first 15 entries are saved.
            int index = -1;
            string xpath = "";
            // get XPath (an index)
            index = RecentFileList.IndexOf(filePath);
            if (index >= 0)
            {
                xpath = RecentXPathList[index];
                // remove the item
                RecentFileList.RemoveAt(index);
                RecentXPathList.RemoveAt(index);
            }
            // insert at item at front
            RecentFileList.Insert(0, filePath);
            RecentXPathList.Insert(0, xpath);
            recentFileIndex++;
        }
        /// <summary>
        /// adds a file to the favourites
        /// </summary>
        public void AddFavouriteFile(string filePath)
        {
            // New favourites go to the front; a duplicate is ignored and keeps its position.
            if (!FavouriteFileList.Contains(filePath))
                FavouriteFileList.Insert(0, filePath);
        }

        /// <summary>
        /// set the XPath query for the requested file path
        /// if the file path is not in the list of recent files and addIfMissing is set, the file is added in front
        /// </summary>
        public void SetRecentFileXPath(string filePath, string xpath, bool addIfMissing)
        {
            int index = -1;
            // XPath in list
            index = RecentFileList.IndexOf(filePath);
            if (index >= 0)
                RecentXPathList[index] = xpath;
            else
            {
                // AddRecentFile inserts at position 0, so slot 0 is the file just added.
                if (addIfMissing)
                {
                    this.AddRecentFile(filePath);
                    RecentXPathList[0] = xpath;
                }
            }
        }
        /// <summary>
        /// get the XPath query that goes with the requested file
        /// </summary>
        public string GetRecentFileXPath(string filePath)
        {
            // get XPath (an index)
            int index = RecentFileList.IndexOf(filePath);
            // "" for a file that is not in the list.
            if (index >= 0)
                return RecentXPathList[index];
            else
                return "";
        }

        /// <summary>
        /// True when the settings file exists and its UTC write time differs from the one seen at
        /// the last load or reset, e.g. after another instance saved it. A missing file never
        /// counts as changed.
        /// </summary>
        public bool SettingsFileChanged()
        {
            string settingsPath = SettingsFilePath;
            if (File.Exists(settingsPath) && lastSettingsWriteTime != File.GetLastWriteTimeUtc(settingsPath))
                return true;
            return false;
        }
        /// <summary>
        /// save the current settings to the settings file
        /// </summary>
        /// <remarks>the value of width or height can be 0 when this function is called while e.g. the window is collapsed, and will be ignored then</remarks>
        public void SaveSettings(Rectangle windowBounds, DiagramStyle diagramStyle)
        {
            string settingsPath = SettingsFilePath;
            // Loads the existing file so that nodes written elsewhere, such as the diagram style,
            // are kept. Save errors are swallowed, so a read-only file leaves the settings unsaved
            // without notice.
            XmlDocument document = UiHelper.LoadXmlDocument(settingsPath);
            SaveSettings(document, windowBounds);
            if (diagramStyle != null)
                diagramStyle.WriteSettings(document);
            try
            {
                document.Save(settingsPath);
            }
            catch { }
        }

        /// <summary>
        /// save the current settings
        /// </summary>
        public void SaveSettings(Rectangle windowBounds)
        {
            SaveSettings(windowBounds, null);
        }
        /// <summary>
        /// Writes all settings into the given document under its root element. Nodes that are not
        /// touched here are left as they are, so other content in the file survives a save.
        /// </summary>
        public void SaveSettings(XmlDocument document, Rectangle windowBounds)
        {
            XmlNode root = document.DocumentElement;
            XmlNode settingsNode, node, xmlVersionNode;
            // store installed version in xml file
            xmlVersionNode = GetOrCreateNode(root, "Version", false);
            // The version is only raised, never lowered. An older instance saving the file keeps
            // the newer version number written by a newer one. A current version of 0, meaning it
            // could not be parsed, is never written.
            if (CurrentMajorVersion > 0)
            {
                if (CurrentMajorVersion > StoredMajorVersion || (CurrentMajorVersion == StoredMajorVersion && CurrentMinorVersion > StoredMinorVersion))
                    xmlVersionNode.InnerText = CurrentMajorVersion + "." + CurrentMinorVersion;
            }
            // The history lists are stored as single strings joined with '\r', limited to 21
            // entries each.
            RecentSearchText = JoinLines(RecentSearchList);
            RecentReplaceText = JoinLines(RecentReplaceList);
            RecentXPathText = JoinLines(RecentXPathHistoryList);
            settingsNode = GetOrCreateNode(root, "GeneralSettings");
            if (settingsNode != null)
            {
                // width and height only, when the window hasn't been collapsed
                if (windowBounds.Width > 0 && windowBounds.Height > 0)
                {
                    node = GetOrCreateNode(settingsNode, "WinPosLeft");
                    node.InnerText = Convert.ToInt32(windowBounds.Left).ToString();
                    node = GetOrCreateNode(settingsNode, "WinPosTop");
                    node.InnerText = Convert.ToInt32(windowBounds.Top).ToString();
                    node = GetOrCreateNode(settingsNode, "WinPosWidth");
                    node.InnerText = Convert.ToInt32(windowBounds.Width).ToString();
                    node = GetOrCreateNode(settingsNode, "WinPosHeight");
                    node.InnerText = Convert.ToInt32(windowBounds.Height).ToString();
                }
                node = GetOrCreateNode(settingsNode, "CollapseAfterLoad");
                node.InnerText = Convert.ToInt32(CollapseAfterLoad).ToString();
                node = GetOrCreateNode(settingsNode, "PasteCollapsed");
                node.InnerText = Convert.ToInt32(PasteCollapsed).ToString();
                node = GetOrCreateNode(settingsNode, "AdaptAfterExpandCollapse");
                node.InnerText = Convert.ToInt32(AdaptAfterExpandCollapse).ToString();
                node = GetOrCreateNode(settingsNode, "TableContinuous");
                node.InnerText = Convert.ToInt32(TableContinuous).ToString();
                node = GetOrCreateNode(settingsNode, "HideTextTab");
                node.InnerText = Convert.ToInt32(HideTextTab).ToString();
                node = GetOrCreateNode(settingsNode, "InstanceReuse");
                node.InnerText = Convert.ToInt32(InstanceReuse).ToString();
                node = GetOrCreateNode(settingsNode, "CheckNewerVersion");
                node.InnerText = Convert.ToInt32(CheckNewerVersion).ToString();
                node = GetOrCreateNode(settingsNode, "LastVersionReported");
                node.InnerText = LastVersionReported;
                node = GetOrCreateNode(settingsNode, "LastReportDay");
                node.InnerText = Convert.ToInt32(LastReportDay).ToString();
                node = GetOrCreateNode(settingsNode, "RememberLastCell");
                node.InnerText = Convert.ToInt32(RememberLastCell).ToString();
                node = GetOrCreateNode(settingsNode, "JumpAnyLastCell");
                node.InnerText = Convert.ToInt32(JumpAnyLastCell).ToString();
                node = GetOrCreateNode(settingsNode, "OverwriteReadOnly");
                node.InnerText = Convert.ToInt32(OverwriteReadOnly).ToString();
                node = GetOrCreateNode(settingsNode, "UseUndo");
                node.InnerText = Convert.ToInt32(UseUndo).ToString();
                node = GetOrCreateNode(settingsNode, "UseUndoText");
                node.InnerText = Convert.ToInt32(UseUndoText).ToString();
                node = GetOrCreateNode(settingsNode, "WindowIsMaximized");
                node.InnerText = Convert.ToInt32(WindowIsMaximized).ToString();
                node = GetOrCreateNode(settingsNode, "DisplayElementsAsTable");
                node.InnerText = Convert.ToInt32(DisplayElementsAsTable).ToString();
                node = GetOrCreateNode(settingsNode, "CompareAutomatically");
                node.InnerText = Convert.ToInt32(CompareAutomatically).ToString();
                node = GetOrCreateNode(settingsNode, "CompareModeStartUp");
                node.InnerText = Convert.ToString(CompareModeStartUp);
                node = GetOrCreateNode(settingsNode, "ValidationModeStartUp");
                node.InnerText = Convert.ToInt32(ValidationModeStartUp).ToString();
                node = GetOrCreateNode(settingsNode, "TabReplacedBySpaces");
                node.InnerText = Convert.ToInt32(TabReplacedBySpaces).ToString();
                node = GetOrCreateNode(settingsNode, "TabWidth");
                node.InnerText = TabWidth.ToString();
                node = GetOrCreateNode(settingsNode, "UndoSteps");
                node.InnerText = UndoSteps.ToString();
                node = GetOrCreateNode(settingsNode, "UseSeparatorCopy");
                node.InnerText = Convert.ToInt32(UseSeparatorCopy).ToString();
                node = GetOrCreateNode(settingsNode, "SeparatorCopyText");
                // The separators are wrapped in brackets because loading trims every value; this
                // keeps leading and trailing blanks. Example: " ; " is stored as "[ ; ]" and read
                // back as " ; ".
                node.InnerText = "[" + SeparatorCopyText + "]";
                node = GetOrCreateNode(settingsNode, "UseSeparatorPaste");
                node.InnerText = Convert.ToInt32(UseSeparatorPaste).ToString();
                node = GetOrCreateNode(settingsNode, "SeparatorPasteText");
                node.InnerText = "[" + SeparatorPasteText + "]";
                node = GetOrCreateNode(settingsNode, "RecentSearch");
                node.InnerText = RecentSearchText;
                node = GetOrCreateNode(settingsNode, "RecentReplace");
                node.InnerText = RecentReplaceText;
                node = GetOrCreateNode(settingsNode, "RecentXPathes");
                node.InnerText = RecentXPathText;
                // XPath
                node = GetOrCreateNode(settingsNode, "XPathResultsAsXPath");
                node.InnerText = Convert.ToInt32(XPathResultsAsXPath).ToString();
                node = GetOrCreateNode(settingsNode, "XPathQueryWhileTyping");
                node.InnerText = Convert.ToInt32(XPathQueryWhileTyping).ToString();
                node = GetOrCreateNode(settingsNode, "StopRecordingGoToScriptMode");
                node.InnerText = Convert.ToInt32(StopRecordingGoToScriptMode).ToString();
                node = GetOrCreateNode(settingsNode, "ScriptShiftF6");
                node.InnerText = ScriptShiftF6;
                node = GetOrCreateNode(settingsNode, "ScriptShiftF7");
                node.InnerText = ScriptShiftF7;
                node = GetOrCreateNode(settingsNode, "ScriptShiftF8");
                node.InnerText = ScriptShiftF8;
                node = GetOrCreateNode(settingsNode, "ScriptShiftF9");
                node.InnerText = ScriptShiftF9;
                node = GetOrCreateNode(settingsNode, "ScriptShiftF10");
                node.InnerText = ScriptShiftF10;
                //
                node = GetOrCreateNode(settingsNode, "WarningDaysLeft");
                node.InnerText = Convert.ToString(WarningDaysLeft);
                // write recently used files
                XmlNode favouriteNode;
                string nodeName, favouriteName;
                int fileIndex, xpathIndex, favouriteIndex;
                // Always writes 15 slots, so RecentFileList must hold at least 15 entries. Entries
                // past 15 that AddRecentFile has pushed back are not saved.
                for (fileIndex = 0; fileIndex < 15; fileIndex++)
                {
                    nodeName = "RecentFile" + (fileIndex + 1).ToString();
                    node = GetOrCreateNode(settingsNode, nodeName);
                    // An existing node has its first child's value replaced, and an empty entry
                    // clears the node. A new node gets text only for a non-empty entry.
                    if (node.ChildNodes.Count > 0)
                    {
                        if (RecentFileList[fileIndex].Length > 0)
                            node.ChildNodes[0].Value = RecentFileList[fileIndex];
                        else
                            node.RemoveAll();
                    }
                    else if (RecentFileList[fileIndex].Length > 0)
                        node.InnerText = RecentFileList[fileIndex];
                }
                // write recently used XPath queries. Write always, disadvantage: index doesn't change in case a MRU entry moves to the back of the list
                for (xpathIndex = 0; xpathIndex < 15; xpathIndex++)
                {
                    nodeName = "RecentXPath" + (xpathIndex + 1).ToString();
                    node = GetOrCreateNode(settingsNode, nodeName);
                    // just overwrite the internal value, which might already exist or could be different entirely
                    if (RecentXPathList[xpathIndex].Length > 0)
                        node.InnerText = RecentXPathList[xpathIndex];
                    else
                        node.InnerText = "";
                }
                // Each pass rebuilds the whole favourites node from the full list, so the result
                // is the same whatever the count. When the list is empty the loop body still runs
                // once, so favourites already in the file are removed.
                for (favouriteIndex = 0; favouriteIndex < Math.Max(1, FavouriteFileList.Count); favouriteIndex++)
                {
                    nodeName = FavouritesNodeName;
                    node = GetOrCreateNode(settingsNode, nodeName);
                    // rewrite all
                    node.RemoveAll();
                    favouriteName = FavouriteNodeName;
                    foreach (string groupInfo in FavouriteFileList)
                    {
                        // create a new XML node
                        favouriteNode = node.OwnerDocument.CreateElement(favouriteName);
                        favouriteNode.InnerText = groupInfo;
                        node.AppendChild(favouriteNode);
                    }
                }
            }
        }
        /// <summary>
        /// load the settings needed at start up from the settings XML file
        /// </summary>
        public bool TryLoadStartupSettings()
        {
            // Reads only the values needed before the main window exists: the compare mode and
            // whether to reuse a running instance. Returns false only when the file exists but
            // cannot be read; a missing file counts as success, and the defaults stay.
            string settingsPath = SettingsFilePath;
            if (File.Exists(settingsPath))
            {
                XmlNode root, settingsNode;
                PreservingXmlDocument document = new PreservingXmlDocument();
                try
                {
                    document.Load(settingsPath);
                    root = document.DocumentElement;
                    settingsNode = GetOrCreateNode(root, "GeneralSettings");
                    if (settingsNode != null)
                    {
                        CompareModeStartUp = GetIntValue(settingsNode, "CompareModeStartUp", CompareModeStartUp);
                        InstanceReuse = GetBoolValue(settingsNode, "InstanceReuse", InstanceReuse);
                    }
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// function loads application settings from a file
        /// </summary>
        public Rectangle LoadSettingsFile()
        {
            // Returns an all-zero rectangle when the file is missing or is not valid XML, and
            // callers treat zero size as no stored position. Only XmlException is caught; other
            // I/O errors reach the caller.
            string settingsPath = SettingsFilePath;
            Rectangle windowBounds = new Rectangle(0, 0, 0, 0);
            if (File.Exists(settingsPath))
            {
                // The write time is taken before loading, so SettingsFileChanged compares against
                // the version of the file that was read.
                lastSettingsWriteTime = File.GetLastWriteTimeUtc(settingsPath);
                PreservingXmlDocument document = new PreservingXmlDocument();
                try
                {
                    document.Load(settingsPath);
                    windowBounds = LoadSettingsFromXml(document);
                }
                catch (XmlException)
                {
                    return windowBounds;
                }
            }
            return windowBounds;
        }
        /// <summary>
        /// used when the Settings.xml file should be imported from a different location
        /// </summary>
        public Rectangle LoadSettingsFromXml(XmlDocument document)
        {
            Rectangle windowBounds = new Rectangle(0, 0, 0, 0);
            XmlNode root = document.DocumentElement;
            XmlNode settingsNode, favouritesNode, xmlVersionNode;
            // read version of xml file (if it exists)
            xmlVersionNode = GetOrCreateNode(root, "Version", false);
            // Parses the stored version; a missing or unparsable value gives 0.0, which is lower
            // than any real version.
            ParseVersion(xmlVersionNode.InnerText, out StoredMajorVersion, out StoredMinorVersion);
            settingsNode = GetOrCreateNode(root, "GeneralSettings");
            if (settingsNode != null)
            {
                windowBounds.X = GetIntValue(settingsNode, "WinPosLeft", 0);
                windowBounds.Y = GetIntValue(settingsNode, "WinPosTop", 0);
                windowBounds.Width = GetIntValue(settingsNode, "WinPosWidth", 0);
                windowBounds.Height = GetIntValue(settingsNode, "WinPosHeight", 0);
                // Missing or invalid values fall back to the current field value, so the defaults
                // from ResetToDefaults survive a partial file.
                CollapseAfterLoad = GetBoolValue(settingsNode, "CollapseAfterLoad", CollapseAfterLoad);
                PasteCollapsed = GetBoolValue(settingsNode, "PasteCollapsed", PasteCollapsed);
                AdaptAfterExpandCollapse = GetBoolValue(settingsNode, "AdaptAfterExpandCollapse", AdaptAfterExpandCollapse);
                TableContinuous = GetBoolValue(settingsNode, "TableContinuous", TableContinuous);
                HideTextTab = GetBoolValue(settingsNode, "HideTextTab", HideTextTab);
                InstanceReuse = GetBoolValue(settingsNode, "InstanceReuse", InstanceReuse);
                CheckNewerVersion = GetBoolValue(settingsNode, "CheckNewerVersion", CheckNewerVersion);
                LastVersionReported = GetStringValue(settingsNode, "LastVersionReported", LastVersionReported).Trim();
                LastReportDay = GetIntValue(settingsNode, "LastReportDay", LastReportDay);
                RememberLastCell = GetBoolValue(settingsNode, "RememberLastCell", RememberLastCell);
                JumpAnyLastCell = GetBoolValue(settingsNode, "JumpAnyLastCell", JumpAnyLastCell);
                OverwriteReadOnly = GetBoolValue(settingsNode, "OverwriteReadOnly", OverwriteReadOnly);
                UseUndo = GetBoolValue(settingsNode, "UseUndo", UseUndo);
                UseUndoText = GetBoolValue(settingsNode, "UseUndoText", UseUndoText);
                WindowIsMaximized = GetBoolValue(settingsNode, "WindowIsMaximized", WindowIsMaximized);
                DisplayElementsAsTable = GetBoolValue(settingsNode, "DisplayElementsAsTable", DisplayElementsAsTable);
                // The stored value is read but then overridden: the table display is never
                // restored at start.
                DisplayElementsAsTable = false; // always start without table display
                CompareAutomatically = GetBoolValue(settingsNode, "CompareAutomatically", CompareAutomatically);
                CompareModeStartUp = GetIntValue(settingsNode, "CompareModeStartUp", CompareModeStartUp);
                ValidationModeStartUp = GetBoolValue(settingsNode, "ValidationModeStartUp", ValidationModeStartUp);
                TabReplacedBySpaces = GetBoolValue(settingsNode, "TabReplacedBySpaces", TabReplacedBySpaces);
                TabWidth = GetIntValue(settingsNode, "TabWidth", TabWidth);
                UndoSteps = GetIntValue(settingsNode, "UndoSteps", UndoSteps);
                UseSeparatorCopy = GetBoolValue(settingsNode, "UseSeparatorCopy", UseSeparatorCopy);
                UseSeparatorPaste = GetBoolValue(settingsNode, "UseSeparatorPaste", UseSeparatorPaste);
                SeparatorCopyText = GetStringValue(settingsNode, "SeparatorCopyText", SeparatorCopyText).Trim();
                SeparatorPasteText = GetStringValue(settingsNode, "SeparatorPasteText", SeparatorPasteText).Trim();
                RecentSearchText = GetStringValue(settingsNode, "RecentSearch", RecentSearchText).Trim();
                RecentReplaceText = GetStringValue(settingsNode, "RecentReplace", RecentReplaceText).Trim();
                RecentXPathText = GetStringValue(settingsNode, "RecentXPathes", RecentXPathText).Trim();
                // XPath
                XPathResultsAsXPath = GetBoolValue(settingsNode, "XPathResultsAsXPath", XPathResultsAsXPath);
                XPathQueryWhileTyping = GetBoolValue(settingsNode, "XPathQueryWhileTyping", XPathQueryWhileTyping);
                // read script settings
                StopRecordingGoToScriptMode = GetBoolValue(settingsNode, "StopRecordingGoToScriptMode", true);
                ScriptShiftF6 = GetStringValue(settingsNode, "ScriptShiftF6", "");
                ScriptShiftF7 = GetStringValue(settingsNode, "ScriptShiftF7", "");
                ScriptShiftF8 = GetStringValue(settingsNode, "ScriptShiftF8", "");
                ScriptShiftF9 = GetStringValue(settingsNode, "ScriptShiftF9", "");
                ScriptShiftF10 = GetStringValue(settingsNode, "ScriptShiftF10", "");
                //
                WarningDaysLeft = GetIntValue(settingsNode, "WarningDaysLeft", WarningDaysLeft);
                // Removes the brackets added when saving. A value written without brackets is kept
                // as it is after trimming.
                if (SeparatorCopyText.Length > 0 && SeparatorCopyText[0] == '[' && SeparatorCopyText[SeparatorCopyText.Length - 1] == ']')
                    SeparatorCopyText = SeparatorCopyText.Substring(1, SeparatorCopyText.Length - 2);
                if (SeparatorPasteText.Length > 0 && SeparatorPasteText[0] == '[' && SeparatorPasteText[SeparatorPasteText.Length - 1] == ']')
                    SeparatorPasteText = SeparatorPasteText.Substring(1, SeparatorPasteText.Length - 2);
                // The favourites are replaced, not merged, by the ones in the file.
                FavouriteFileList.Clear();
                // read favourite files
                favouritesNode = GetOrCreateNode(settingsNode, FavouritesNodeName);
                if (favouritesNode != null)
                {
                    foreach (XmlNode xnList in favouritesNode.ChildNodes)
                    {
                        if (xnList.NodeType == XmlNodeType.Element && xnList.Name == FavouriteNodeName && !string.IsNullOrEmpty(xnList.InnerText))
                            FavouriteFileList.Add(xnList.InnerText);
                    }
                }
                //
                RecentFileList.Clear();
                RecentXPathList.Clear();
                //
                // read recently used files
                int fileIndex;
                // Always rebuilds exactly 15 aligned slots, padding with "" for missing nodes,
                // which SaveSettings relies on.
                for (fileIndex = 0; fileIndex < 15; fileIndex++)
                {
                    RecentFileList.Add(GetStringValue(settingsNode, "RecentFile" + (fileIndex + 1).ToString(), "").Trim());
                    RecentXPathList.Add(GetStringValue(settingsNode, "RecentXPath" + (fileIndex + 1).ToString(), "").Trim());
                }
                // The history lists are replaced by new instances, so any reference to the old
                // lists held elsewhere no longer sees changes.
                RecentSearchList = new List<string>(SplitLines(RecentSearchText));
                RecentReplaceList = new List<string>(SplitLines(RecentReplaceText));
                RecentXPathHistoryList = new List<string>(SplitLines(RecentXPathText));
            }
            return windowBounds;
        }

        /// <summary>
        /// Merges the entries another instance holds into this list. index is the number of entries
        /// this instance added at the front since the lists were loaded; those stay first, the
        /// other instance's entries come next, and the older local entries follow. Example: target
        /// [a,b,c,d] with index 1 and source [b,x]: b is not among the first 1 target entries, so
        /// the source stays [b,x]; b is dropped from the target tail, giving [a,c,d]; the insert
        /// then gives [a,b,x,c,d]. The sub lists get the same removals and insert, so a file keeps
        /// its XPath query.
        /// </summary>
        void MergeLists(ref List<string> targetList, ref List<string> targetSubList, int index,
           ref List<string> sourceList, ref List<string> sourceSubList)
        {
            int foundIndex;
            int searchCount = Math.Min(index, targetList.Count);
            // A negative index means nothing to merge. searchCount is computed above but only used
            // after this return, so it is never negative when passed to IndexOf.
            if (index < 0)
                return;
            // get element that are in the other list, too
            for (int i = sourceList.Count - 1; i >= 0; i--)
            {
                foundIndex = targetList.IndexOf(sourceList[i], 0, searchCount);
                if (foundIndex >= 0)
                {
                    sourceList.RemoveAt(i);
                    if (sourceSubList != null && i < sourceSubList.Count)
                        sourceSubList.RemoveAt(i);
                }
            }
            // get element that are in the other list, too
            for (int i = targetList.Count - 1; i >= index; i--)
            {
                foundIndex = sourceList.IndexOf(targetList[i]);
                if (foundIndex >= 0)
                {
                    targetList.RemoveAt(i);
                    if (targetSubList != null && i < targetSubList.Count)
                        targetSubList.RemoveAt(i);
                }
            }
            // insert the merge list at the index position
            if (index > targetList.Count)
                targetList.AddRange(sourceList);
            else
                targetList.InsertRange(index, sourceList);
            // both lists should have equal amount of entries
            if (targetSubList != null && sourceSubList != null)
            {
                if (index > targetSubList.Count)
                    targetSubList.AddRange(sourceSubList);
                else
                    targetSubList.InsertRange(index, sourceSubList);
            }
        }

        /// <summary>
        /// merge list of most recent files, XPath queries, favourite files
        /// </summary>
        public void MergeFrom(AppSettings other)
        {
            List<string> noList = null;
            // remove leading empty entries
            int i = 0;
            for (int j = 0; j < other.RecentFileList.Count; j++)
            {
                if (other.RecentFileList[j].Length > 0)
                    break;
                i++;
            }
            other.RecentFileList.RemoveRange(0, i);
            // The same count is removed from the XPath list so both lists stay aligned.
            other.RecentXPathList.RemoveRange(0, i);
            // Each recent*Index starts at -1 and grows by one per Add call, so index + 1 is the
            // number of entries added by this instance since the lists were created.
            MergeLists(ref RecentFileList, ref RecentXPathList, recentFileIndex + 1, ref other.RecentFileList, ref other.RecentXPathList);
            MergeLists(ref RecentSearchList, ref noList, recentSearchIndex + 1, ref other.RecentSearchList, ref noList);
            MergeLists(ref RecentReplaceList, ref noList, recentReplaceIndex + 1, ref other.RecentReplaceList, ref noList);
            MergeLists(ref RecentXPathHistoryList, ref noList, recentXPathIndex + 1, ref other.RecentXPathHistoryList, ref noList);
            // Favourites pass their full count as index, so the other instance's favourites are
            // appended after the local ones and only those not already present are kept.
            MergeLists(ref FavouriteFileList, ref noList, FavouriteFileList.Count, ref other.FavouriteFileList, ref noList);
        }
    }

}
