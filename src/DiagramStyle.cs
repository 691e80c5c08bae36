using System.Drawing;
using System.Xml;

namespace XmlEditor
{
    /// <summary>
    /// Compare settings and colours: those of the text and XML compare edited in MainForm2 and saved
    /// in the settings file, and the colours and switches the compare views draw with.
    /// </summary>
    public class DiagramStyle : XmlSettingsReader
    {
        /// <summary>
        /// name of the node of the settings file that holds the compare settings
        /// </summary>
        const string SettingsNodeName = "CompareSettings";
        public Color TextFormatColor;
        public Color TextNewLineColor;
        public Color TextInsertedColor;
        public Color TextCursorColor;
        public Color TextFormatModifiedColor;
        public Color TextNewLineModifiedColor;
        public Color TextInsertedModifiedColor;
        public Color TextCursorModifiedColor;
        public Color XmlFormatColor;
        public Color XmlNodeColor;
        public Color XmlInsertedNodeColor;
        public Color XmlValueColor;
        public Color XmlChildCountColor;
        public Color XmlDeletedLineColor;
        public Color XmlSameValueColor;
        public Color XmlPositionColor;
        public Color XmlFormatModifiedColor;
        public Color XmlNodeModifiedColor;
        public Color XmlInsertedNodeModifiedColor;
        public Color XmlValueModifiedColor;
        public Color XmlChildCountModifiedColor;
        public Color XmlDeletedLineModifiedColor;
        public Color XmlSameValueModifiedColor;
        public bool TextIgnoreLeadingSpaces;
        public bool TextIgnoreTrailingSpaces;
        public bool TextIgnoreLineFeed;
        public bool ZoomIgnoreLeadingSpaces;
        public bool ZoomIgnoreTrailingSpaces;
        public bool ZoomIgnoreLineFeed;
        public bool XmlIgnorePrefixes;
        public bool XmlIgnorePrefixValues;
        /// <summary>
        /// should the compare views show their tool bar?
        /// </summary>
        public bool ShowToolbar;
        /// <summary>
        /// should the compare views show their status bar?
        /// </summary>
        public bool ShowStatusBar;
        /// <summary>
        /// do both panes scroll together?
        /// </summary>
        public bool LinkPanes;
        /// <summary>
        /// is the cursor put at the last edit when a document is reloaded?
        /// </summary>
        public bool CursorAtLastEdit;
        /// <summary>
        /// is the bar between the panes shown?
        /// </summary>
        public bool ShowBar;
        /// <summary>
        /// is a compare started when nodes are selected?
        /// </summary>
        public bool CompareOnSelect;
        /// <summary>
        /// are selections always compared as text?
        /// </summary>
        public bool AlwaysUseTextEditors;
        /// <summary>
        /// can documents be compared?
        /// </summary>
        public bool CompareEnabled;
        /// <summary>
        /// does the XML compare ignore the order of elements?
        /// </summary>
        public bool IgnoreOrder;
        /// <summary>
        /// are blocks matched although they are at different offsets?
        /// </summary>
        public bool OffsetMatching;
        /// <summary>
        /// can changes be copied from one side to the other?
        /// </summary>
        public bool AllowTransfer;
        /// <summary>
        /// are the differences shown in the text views?
        /// </summary>
        public bool Enabled;
        /// <summary>
        /// are the changed characters inside a line marked?
        /// </summary>
        public bool ShowInlineChanges;
        /// <summary>
        /// colour of changed characters inside a line
        /// </summary>
        public Color ChangedColor;
        /// <summary>
        /// colour of characters only on this side
        /// </summary>
        public Color RemovedColor;
        /// <summary>
        /// colour of a line without a counterpart
        /// </summary>
        public Color MissingLineBack;
        /// <summary>
        /// colour of the line end of a line without a counterpart
        /// </summary>
        public Color MissingLineBorder;
        /// <summary>
        /// colour of a line facing other lines of the other side
        /// </summary>
        public Color GapLineBack;
        /// <summary>
        /// colour of the line end of such a line
        /// </summary>
        public Color GapLineBorder;
        /// <summary>
        /// colour of marks of the left side in the overview
        /// </summary>
        public Color LeftDiffColor;
        /// <summary>
        /// colour of marks of the right side in the overview
        /// </summary>
        public Color RightDiffColor;
        /// <summary>
        /// colour of marks of both sides in the overview
        /// </summary>
        public Color FilledColor;
        /// <summary>
        /// colour of bar of an inserted block between the text panes
        /// </summary>
        public Color InsertedBarColor;
        /// <summary>
        /// colour of bar of a changed block between the text panes
        /// </summary>
        public Color ChangedBarColor;
        /// <summary>
        /// colour of link line of an inserted block between the text panes
        /// </summary>
        public Color InsertedLineColor;
        /// <summary>
        /// colour of link line of a changed block between the text panes
        /// </summary>
        public Color ChangedLineColor;
        /// <summary>
        /// colour of bar of a modified pair between the XML panes
        /// </summary>
        public Color ModifiedBarColor;
        /// <summary>
        /// colour of bar of a block border between the XML panes
        /// </summary>
        public Color BorderBarColor;
        /// <summary>
        /// colour of link line of a modified pair between the XML panes
        /// </summary>
        public Color ModifiedLinkColor;
        /// <summary>
        /// colour of link line of a block border between the XML panes
        /// </summary>
        public Color BorderLinkColor;
        /// <summary>
        /// colour of a read attribute cell, selected
        /// </summary>
        public Color ReadAttributeColor;
        /// <summary>
        /// colour of a read attribute cell
        /// </summary>
        public Color ReadAttributeColorInactive;
        /// <summary>
        /// colour of a defined attribute cell, selected
        /// </summary>
        public Color DefinedAttributeColor;
        /// <summary>
        /// colour of a defined attribute cell
        /// </summary>
        public Color DefinedAttributeColorInactive;
        /// <summary>
        /// colour of a highlighted expander
        /// </summary>
        public Color HighlightBackColor;
        /// <summary>
        /// colour of a marked expander
        /// </summary>
        public Color MarkedBackColor;
        /// <summary>
        /// colour of the frame of highlighted cells
        /// </summary>
        public Color HighlightBorderColor;
        /// <summary>
        /// colour of nodes of the compare view
        /// </summary>
        public Color NodeColor;
        /// <summary>
        /// colour of text of the compare view
        /// </summary>
        public Color TextColor;
        /// <summary>
        /// colour of lines of the compare view
        /// </summary>
        public Color LineColor;
        /// <summary>
        /// colour of nodes of a selection compare
        /// </summary>
        public Color CompareNodeColor;
        /// <summary>
        /// colour of text of a selection compare
        /// </summary>
        public Color CompareTextColor;
        /// <summary>
        /// colour of lines of a selection compare
        /// </summary>
        public Color CompareLineColor;
        /// <summary>
        /// is this the copy edited in the compare settings dialog?
        /// </summary>
        public bool IsPreview;
        /// <summary>
        /// set while one pane moves the other, so that the move is not mirrored back
        /// </summary>
        public bool SyncLocked;
        /// <summary>
        /// position of the splitter of the selection compare window (-1: the middle)
        /// </summary>
        public int SplitPosition;
        /// <summary>
        /// zoom steps of the selection compare window
        /// </summary>
        public int ZoomLevel;

        public DiagramStyle()
        {
            ResetTextSettings();
            ResetXmlSettings();
            ResetViewSettings();
        }

        public DiagramStyle(DiagramStyle source)
        {
            CopyFrom(source);
        }

        /// <summary>
        /// copy all values
        /// </summary>
        public void CopyFrom(DiagramStyle source)
        {
            TextFormatColor = source.TextFormatColor;
            TextNewLineColor = source.TextNewLineColor;
            TextInsertedColor = source.TextInsertedColor;
            TextCursorColor = source.TextCursorColor;
            TextFormatModifiedColor = source.TextFormatModifiedColor;
            TextNewLineModifiedColor = source.TextNewLineModifiedColor;
            TextInsertedModifiedColor = source.TextInsertedModifiedColor;
            TextCursorModifiedColor = source.TextCursorModifiedColor;
            XmlFormatColor = source.XmlFormatColor;
            XmlNodeColor = source.XmlNodeColor;
            XmlInsertedNodeColor = source.XmlInsertedNodeColor;
            XmlValueColor = source.XmlValueColor;
            XmlChildCountColor = source.XmlChildCountColor;
            XmlDeletedLineColor = source.XmlDeletedLineColor;
            XmlSameValueColor = source.XmlSameValueColor;
            XmlPositionColor = source.XmlPositionColor;
            XmlFormatModifiedColor = source.XmlFormatModifiedColor;
            XmlNodeModifiedColor = source.XmlNodeModifiedColor;
            XmlInsertedNodeModifiedColor = source.XmlInsertedNodeModifiedColor;
            XmlValueModifiedColor = source.XmlValueModifiedColor;
            XmlChildCountModifiedColor = source.XmlChildCountModifiedColor;
            XmlDeletedLineModifiedColor = source.XmlDeletedLineModifiedColor;
            XmlSameValueModifiedColor = source.XmlSameValueModifiedColor;
            TextIgnoreLeadingSpaces = source.TextIgnoreLeadingSpaces;
            TextIgnoreTrailingSpaces = source.TextIgnoreTrailingSpaces;
            TextIgnoreLineFeed = source.TextIgnoreLineFeed;
            ZoomIgnoreLeadingSpaces = source.ZoomIgnoreLeadingSpaces;
            ZoomIgnoreTrailingSpaces = source.ZoomIgnoreTrailingSpaces;
            ZoomIgnoreLineFeed = source.ZoomIgnoreLineFeed;
            XmlIgnorePrefixes = source.XmlIgnorePrefixes;
            XmlIgnorePrefixValues = source.XmlIgnorePrefixValues;
            ShowToolbar = source.ShowToolbar;
            ShowStatusBar = source.ShowStatusBar;
            LinkPanes = source.LinkPanes;
            CursorAtLastEdit = source.CursorAtLastEdit;
            ShowBar = source.ShowBar;
            CompareOnSelect = source.CompareOnSelect;
            AlwaysUseTextEditors = source.AlwaysUseTextEditors;
            CompareEnabled = source.CompareEnabled;
            IgnoreOrder = source.IgnoreOrder;
            OffsetMatching = source.OffsetMatching;
            AllowTransfer = source.AllowTransfer;
            Enabled = source.Enabled;
            ShowInlineChanges = source.ShowInlineChanges;
            ChangedColor = source.ChangedColor;
            RemovedColor = source.RemovedColor;
            MissingLineBack = source.MissingLineBack;
            MissingLineBorder = source.MissingLineBorder;
            GapLineBack = source.GapLineBack;
            GapLineBorder = source.GapLineBorder;
            LeftDiffColor = source.LeftDiffColor;
            RightDiffColor = source.RightDiffColor;
            FilledColor = source.FilledColor;
            InsertedBarColor = source.InsertedBarColor;
            ChangedBarColor = source.ChangedBarColor;
            InsertedLineColor = source.InsertedLineColor;
            ChangedLineColor = source.ChangedLineColor;
            ModifiedBarColor = source.ModifiedBarColor;
            BorderBarColor = source.BorderBarColor;
            ModifiedLinkColor = source.ModifiedLinkColor;
            BorderLinkColor = source.BorderLinkColor;
            ReadAttributeColor = source.ReadAttributeColor;
            ReadAttributeColorInactive = source.ReadAttributeColorInactive;
            DefinedAttributeColor = source.DefinedAttributeColor;
            DefinedAttributeColorInactive = source.DefinedAttributeColorInactive;
            HighlightBackColor = source.HighlightBackColor;
            MarkedBackColor = source.MarkedBackColor;
            HighlightBorderColor = source.HighlightBorderColor;
            NodeColor = source.NodeColor;
            TextColor = source.TextColor;
            LineColor = source.LineColor;
            CompareNodeColor = source.CompareNodeColor;
            CompareTextColor = source.CompareTextColor;
            CompareLineColor = source.CompareLineColor;
            IsPreview = source.IsPreview;
            SyncLocked = source.SyncLocked;
            SplitPosition = source.SplitPosition;
            ZoomLevel = source.ZoomLevel;
        }

        /// <summary>
        /// default values of the text compare
        /// </summary>
        public void ResetTextSettings()
        {
            TextFormatColor = Color.FromArgb(255, 255, 200);
            TextNewLineColor = Color.FromArgb(220, 220, 255);
            TextInsertedColor = Color.FromArgb(200, 255, 200);
            TextCursorColor = Color.FromArgb(230, 230, 230);
            TextFormatModifiedColor = Color.FromArgb(255, 230, 120);
            TextNewLineModifiedColor = Color.FromArgb(170, 170, 255);
            TextInsertedModifiedColor = Color.FromArgb(140, 230, 140);
            TextCursorModifiedColor = Color.FromArgb(200, 200, 200);
            TextIgnoreLeadingSpaces = false;
            TextIgnoreTrailingSpaces = false;
            TextIgnoreLineFeed = false;
            ZoomIgnoreLeadingSpaces = true;
            ZoomIgnoreTrailingSpaces = true;
            ZoomIgnoreLineFeed = true;
        }

        /// <summary>
        /// default values of the XML compare
        /// </summary>
        public void ResetXmlSettings()
        {
            XmlFormatColor = Color.FromArgb(255, 255, 200);
            XmlNodeColor = Color.FromArgb(255, 220, 220);
            XmlInsertedNodeColor = Color.FromArgb(200, 255, 200);
            XmlValueColor = Color.FromArgb(255, 235, 200);
            XmlChildCountColor = Color.FromArgb(220, 220, 255);
            XmlDeletedLineColor = Color.FromArgb(230, 230, 230);
            XmlSameValueColor = Color.FromArgb(235, 255, 255);
            XmlPositionColor = Color.FromArgb(255, 200, 255);
            XmlFormatModifiedColor = Color.FromArgb(255, 230, 120);
            XmlNodeModifiedColor = Color.FromArgb(255, 160, 160);
            XmlInsertedNodeModifiedColor = Color.FromArgb(140, 230, 140);
            XmlValueModifiedColor = Color.FromArgb(255, 200, 120);
            XmlChildCountModifiedColor = Color.FromArgb(170, 170, 255);
            XmlDeletedLineModifiedColor = Color.FromArgb(190, 190, 190);
            XmlSameValueModifiedColor = Color.FromArgb(180, 240, 240);
            XmlIgnorePrefixes = false;
            XmlIgnorePrefixValues = false;
        }

        /// <summary>
        /// default values of the compare views, which are not saved
        /// </summary>
        void ResetViewSettings()
        {
            ShowToolbar = true;
            ShowStatusBar = true;
            LinkPanes = true;
            CursorAtLastEdit = false;
            ShowBar = true;
            CompareOnSelect = false;
            AlwaysUseTextEditors = false;
            CompareEnabled = true;
            IgnoreOrder = false;
            OffsetMatching = true;
            AllowTransfer = true;
            Enabled = true;
            ShowInlineChanges = true;
            ChangedColor = Color.FromArgb(255, 190, 120);
            RemovedColor = Color.FromArgb(255, 150, 150);
            MissingLineBack = Color.FromArgb(200, 255, 200);
            MissingLineBorder = Color.FromArgb(90, 180, 90);
            GapLineBack = Color.FromArgb(255, 240, 190);
            GapLineBorder = Color.FromArgb(210, 170, 60);
            LeftDiffColor = Color.FromArgb(90, 180, 90);
            RightDiffColor = Color.FromArgb(210, 90, 90);
            FilledColor = Color.FromArgb(150, 150, 150);
            InsertedBarColor = Color.FromArgb(90, 180, 90);
            ChangedBarColor = Color.FromArgb(210, 170, 60);
            InsertedLineColor = Color.FromArgb(90, 180, 90);
            ChangedLineColor = Color.FromArgb(210, 170, 60);
            ModifiedBarColor = Color.FromArgb(210, 170, 60);
            BorderBarColor = Color.FromArgb(90, 140, 210);
            ModifiedLinkColor = Color.FromArgb(210, 170, 60);
            BorderLinkColor = Color.FromArgb(90, 140, 210);
            ReadAttributeColor = Color.FromArgb(240, 190, 140);
            ReadAttributeColorInactive = Color.FromArgb(250, 215, 180);
            DefinedAttributeColor = Color.FromArgb(160, 215, 160);
            DefinedAttributeColorInactive = Color.FromArgb(195, 235, 195);
            HighlightBackColor = Color.FromArgb(255, 255, 150);
            MarkedBackColor = Color.FromArgb(255, 200, 200);
            HighlightBorderColor = Color.FromArgb(230, 140, 0);
            NodeColor = Color.FromArgb(255, 220, 220);
            TextColor = Color.FromArgb(255, 255, 200);
            LineColor = Color.FromArgb(150, 150, 150);
            CompareNodeColor = Color.FromArgb(255, 200, 200);
            CompareTextColor = Color.FromArgb(255, 245, 180);
            CompareLineColor = Color.FromArgb(120, 120, 120);
            IsPreview = false;
            SyncLocked = false;
            SplitPosition = -1;
            ZoomLevel = 0;
        }

        /// <summary>
        /// true when a setting of the text compare differs from the one of other
        /// </summary>
        public bool TextSettingsDiffer(DiagramStyle other)
        {
            return TextFormatColor != other.TextFormatColor
                || TextNewLineColor != other.TextNewLineColor
                || TextInsertedColor != other.TextInsertedColor
                || TextCursorColor != other.TextCursorColor
                || TextFormatModifiedColor != other.TextFormatModifiedColor
                || TextNewLineModifiedColor != other.TextNewLineModifiedColor
                || TextInsertedModifiedColor != other.TextInsertedModifiedColor
                || TextCursorModifiedColor != other.TextCursorModifiedColor
                || TextIgnoreLeadingSpaces != other.TextIgnoreLeadingSpaces
                || TextIgnoreTrailingSpaces != other.TextIgnoreTrailingSpaces
                || TextIgnoreLineFeed != other.TextIgnoreLineFeed
                || ZoomIgnoreLeadingSpaces != other.ZoomIgnoreLeadingSpaces
                || ZoomIgnoreTrailingSpaces != other.ZoomIgnoreTrailingSpaces
                || ZoomIgnoreLineFeed != other.ZoomIgnoreLineFeed;
        }

        /// <summary>
        /// true when a setting of the XML compare differs from the one of other
        /// </summary>
        public bool XmlSettingsDiffer(DiagramStyle other)
        {
            return XmlFormatColor != other.XmlFormatColor
                || XmlNodeColor != other.XmlNodeColor
                || XmlInsertedNodeColor != other.XmlInsertedNodeColor
                || XmlValueColor != other.XmlValueColor
                || XmlChildCountColor != other.XmlChildCountColor
                || XmlDeletedLineColor != other.XmlDeletedLineColor
                || XmlSameValueColor != other.XmlSameValueColor
                || XmlPositionColor != other.XmlPositionColor
                || XmlFormatModifiedColor != other.XmlFormatModifiedColor
                || XmlNodeModifiedColor != other.XmlNodeModifiedColor
                || XmlInsertedNodeModifiedColor != other.XmlInsertedNodeModifiedColor
                || XmlValueModifiedColor != other.XmlValueModifiedColor
                || XmlChildCountModifiedColor != other.XmlChildCountModifiedColor
                || XmlDeletedLineModifiedColor != other.XmlDeletedLineModifiedColor
                || XmlSameValueModifiedColor != other.XmlSameValueModifiedColor
                || XmlIgnorePrefixes != other.XmlIgnorePrefixes
                || XmlIgnorePrefixValues != other.XmlIgnorePrefixValues;
        }

        /// <summary>
        /// load the compare settings from the settings file; values it lacks keep their defaults
        /// </summary>
        public void ApplySettings(AppSettings settings)
        {
            XmlDocument document = UiHelper.LoadXmlDocument(settings.SettingsFilePath);
            if (document.DocumentElement == null)
                return;
            XmlNode node = document.DocumentElement.SelectSingleNode(SettingsNodeName);
            if (node == null)
                return;
            TextFormatColor = GetColorValue(node, "TextFormatColor", TextFormatColor);
            TextNewLineColor = GetColorValue(node, "TextNewLineColor", TextNewLineColor);
            TextInsertedColor = GetColorValue(node, "TextInsertedColor", TextInsertedColor);
            TextCursorColor = GetColorValue(node, "TextCursorColor", TextCursorColor);
            TextFormatModifiedColor = GetColorValue(node, "TextFormatModifiedColor", TextFormatModifiedColor);
            TextNewLineModifiedColor = GetColorValue(node, "TextNewLineModifiedColor", TextNewLineModifiedColor);
            TextInsertedModifiedColor = GetColorValue(node, "TextInsertedModifiedColor", TextInsertedModifiedColor);
            TextCursorModifiedColor = GetColorValue(node, "TextCursorModifiedColor", TextCursorModifiedColor);
            XmlFormatColor = GetColorValue(node, "XmlFormatColor", XmlFormatColor);
            XmlNodeColor = GetColorValue(node, "XmlNodeColor", XmlNodeColor);
            XmlInsertedNodeColor = GetColorValue(node, "XmlInsertedNodeColor", XmlInsertedNodeColor);
            XmlValueColor = GetColorValue(node, "XmlValueColor", XmlValueColor);
            XmlChildCountColor = GetColorValue(node, "XmlChildCountColor", XmlChildCountColor);
            XmlDeletedLineColor = GetColorValue(node, "XmlDeletedLineColor", XmlDeletedLineColor);
            XmlSameValueColor = GetColorValue(node, "XmlSameValueColor", XmlSameValueColor);
            XmlPositionColor = GetColorValue(node, "XmlPositionColor", XmlPositionColor);
            XmlFormatModifiedColor = GetColorValue(node, "XmlFormatModifiedColor", XmlFormatModifiedColor);
            XmlNodeModifiedColor = GetColorValue(node, "XmlNodeModifiedColor", XmlNodeModifiedColor);
            XmlInsertedNodeModifiedColor = GetColorValue(node, "XmlInsertedNodeModifiedColor", XmlInsertedNodeModifiedColor);
            XmlValueModifiedColor = GetColorValue(node, "XmlValueModifiedColor", XmlValueModifiedColor);
            XmlChildCountModifiedColor = GetColorValue(node, "XmlChildCountModifiedColor", XmlChildCountModifiedColor);
            XmlDeletedLineModifiedColor = GetColorValue(node, "XmlDeletedLineModifiedColor", XmlDeletedLineModifiedColor);
            XmlSameValueModifiedColor = GetColorValue(node, "XmlSameValueModifiedColor", XmlSameValueModifiedColor);
            TextIgnoreLeadingSpaces = GetBoolValue(node, "TextIgnoreLeadingSpaces", TextIgnoreLeadingSpaces);
            TextIgnoreTrailingSpaces = GetBoolValue(node, "TextIgnoreTrailingSpaces", TextIgnoreTrailingSpaces);
            TextIgnoreLineFeed = GetBoolValue(node, "TextIgnoreLineFeed", TextIgnoreLineFeed);
            ZoomIgnoreLeadingSpaces = GetBoolValue(node, "ZoomIgnoreLeadingSpaces", ZoomIgnoreLeadingSpaces);
            ZoomIgnoreTrailingSpaces = GetBoolValue(node, "ZoomIgnoreTrailingSpaces", ZoomIgnoreTrailingSpaces);
            ZoomIgnoreLineFeed = GetBoolValue(node, "ZoomIgnoreLineFeed", ZoomIgnoreLineFeed);
            XmlIgnorePrefixes = GetBoolValue(node, "XmlIgnorePrefixes", XmlIgnorePrefixes);
            XmlIgnorePrefixValues = GetBoolValue(node, "XmlIgnorePrefixValues", XmlIgnorePrefixValues);
        }

        /// <summary>
        /// write the compare settings into the settings document, below its root
        /// </summary>
        public void WriteSettings(XmlDocument document)
        {
            XmlNode node = GetOrCreateNode(document.DocumentElement, SettingsNodeName);
            GetOrCreateNode(node, "TextFormatColor").InnerText = TextFormatColor.ToArgb().ToString();
            GetOrCreateNode(node, "TextNewLineColor").InnerText = TextNewLineColor.ToArgb().ToString();
            GetOrCreateNode(node, "TextInsertedColor").InnerText = TextInsertedColor.ToArgb().ToString();
            GetOrCreateNode(node, "TextCursorColor").InnerText = TextCursorColor.ToArgb().ToString();
            GetOrCreateNode(node, "TextFormatModifiedColor").InnerText = TextFormatModifiedColor.ToArgb().ToString();
            GetOrCreateNode(node, "TextNewLineModifiedColor").InnerText = TextNewLineModifiedColor.ToArgb().ToString();
            GetOrCreateNode(node, "TextInsertedModifiedColor").InnerText = TextInsertedModifiedColor.ToArgb().ToString();
            GetOrCreateNode(node, "TextCursorModifiedColor").InnerText = TextCursorModifiedColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlFormatColor").InnerText = XmlFormatColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlNodeColor").InnerText = XmlNodeColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlInsertedNodeColor").InnerText = XmlInsertedNodeColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlValueColor").InnerText = XmlValueColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlChildCountColor").InnerText = XmlChildCountColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlDeletedLineColor").InnerText = XmlDeletedLineColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlSameValueColor").InnerText = XmlSameValueColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlPositionColor").InnerText = XmlPositionColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlFormatModifiedColor").InnerText = XmlFormatModifiedColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlNodeModifiedColor").InnerText = XmlNodeModifiedColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlInsertedNodeModifiedColor").InnerText = XmlInsertedNodeModifiedColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlValueModifiedColor").InnerText = XmlValueModifiedColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlChildCountModifiedColor").InnerText = XmlChildCountModifiedColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlDeletedLineModifiedColor").InnerText = XmlDeletedLineModifiedColor.ToArgb().ToString();
            GetOrCreateNode(node, "XmlSameValueModifiedColor").InnerText = XmlSameValueModifiedColor.ToArgb().ToString();
            GetOrCreateNode(node, "TextIgnoreLeadingSpaces").InnerText = System.Convert.ToInt32(TextIgnoreLeadingSpaces).ToString();
            GetOrCreateNode(node, "TextIgnoreTrailingSpaces").InnerText = System.Convert.ToInt32(TextIgnoreTrailingSpaces).ToString();
            GetOrCreateNode(node, "TextIgnoreLineFeed").InnerText = System.Convert.ToInt32(TextIgnoreLineFeed).ToString();
            GetOrCreateNode(node, "ZoomIgnoreLeadingSpaces").InnerText = System.Convert.ToInt32(ZoomIgnoreLeadingSpaces).ToString();
            GetOrCreateNode(node, "ZoomIgnoreTrailingSpaces").InnerText = System.Convert.ToInt32(ZoomIgnoreTrailingSpaces).ToString();
            GetOrCreateNode(node, "ZoomIgnoreLineFeed").InnerText = System.Convert.ToInt32(ZoomIgnoreLineFeed).ToString();
            GetOrCreateNode(node, "XmlIgnorePrefixes").InnerText = System.Convert.ToInt32(XmlIgnorePrefixes).ToString();
            GetOrCreateNode(node, "XmlIgnorePrefixValues").InnerText = System.Convert.ToInt32(XmlIgnorePrefixValues).ToString();
        }
    }
}
