/*
 * Shows, for one node of the document open in an XmlGridEditor, the attributes and child elements
 * that the editor's choice context allows there, and lets the user jump to or add them. ShowSource
 * and LoadSource bind an editor and node, ask BuildChoiceContext for a particle, and fill
 * structureTree with one top-level TreeNode per particle index. Each TreeNode is tagged with a
 * style flag and a key, and the key gets an "@" prefix where IsChoice is true. A single click or
 * Return goes to SelectStructureNode, which highlights an existing child. A double click or Space
 * goes to ApplyStructureNode, which unmarks a marked child or asks the editor to insert a new one
 * at a computed position. The editor, currentNode and particle fields are shared by every handler,
 * and each action first rechecks IsShowingActiveFile.
 */
namespace XmlEditor {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    
    public class XPathForm : Form {
        private MainForm host;
        private XmlGridEditor editor;
        /// <summary>
        /// Node whose allowed structure is listed; set by LoadSource and cleared only by
        /// ClearIfCurrent.
        /// </summary>
        private XmlTreeNode currentNode;
        /// <summary>
        /// Result of resolving the text box contents on every TextChanged, or null; Return in the
        /// text box loads this node.
        /// </summary>
        private XmlTreeNode parsedNode;
        private AppSettings settings;
        /// <summary>
        /// Parallel lists indexed by tree-node position: Names, IsChoice, MinOccurs, Descriptions
        /// and Choices share index i with structureTree.Nodes[i].
        /// </summary>
        private ParticleInfo particle;
        /// <summary>
        /// Appended, after a space, to the text of entries whose key is already present under
        /// currentNode; ApplyStructureNode tests EndsWith on it to avoid adding it twice.
        /// </summary>
        private string checkMark;
        /// <summary>
        /// Set to true just before editor.Refresh in ApplyStructureNode; nothing in this form sets
        /// it back to false, so only the setter can.
        /// </summary>
        private bool suppressRefresh;
        private IContainer components;
        private TextBox xpathTextBox;
        private ToolTip toolTip;
        private Button getXPathButton;
        private NodeTreeView structureTree;
        private ToolStripMenuItem copyStructureMenuItem;
        private ToolStripMenuItem applyMenuItem;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem copyWithAnnotationsMenuItem;
        private ToolStripMenuItem resetMenuItem;
        
        public XPathForm(MainForm host, AppSettings settings) {
            this.host = host;
            this.settings = settings;
            this.InitializeComponent();
            this.Icon = UiHelper.GetAppIcon();
            if ((this.host != null)) {
                int top;
                int left;
                // StartPosition is Manual in InitializeComponent, so these computed Left and Top
                // values are the ones used when the form is shown.
                UiHelper.GetCenteredPosition(this.host, this.Height, Width, out top, out left);
                Left = left;
                Top = top;
            }
            checkMark = "√";
            this.editor = null;
            this.currentNode = null;
            this.parsedNode = null;
            this.particle = null;
        }
        
        /// <summary>
        /// Exposes the flag that ApplyStructureNode raises around its own editor.Refresh call.
        /// </summary>
        internal bool SuppressRefresh {
            get {
                return this.suppressRefresh;
            }
            set {
                this.suppressRefresh = value;
            }
        }
        
        public void SetEditorHost(MainForm host) {
            this.host = host;
        }
        
        /// <summary>
        /// Comparison is by reference, so closing any other editor leaves this form's state and
        /// tree untouched.
        /// </summary>
        internal void ClearIfCurrent(XmlGridEditor closedEditor) {
            if ((this.editor == closedEditor)) {
                this.editor = null;
                this.currentNode = null;
                this.parsedNode = null;
                this.particle = null;
                structureTree.Nodes.Clear();
                xpathTextBox.Text = "";
            }
        }
        
        /// <summary>
        /// True only while the bound editor's tab can still be found, its bottom panel is open, it
        /// is not embedded and its tab host has a table selected; handlers that read or change the
        /// document check this first.
        /// </summary>
        private bool IsShowingActiveFile {
            get {
                if ((this.editor != null)) {
                    TabPage tabPage = this.host.MainPanel.FindTab(this.editor.DocumentText, this.editor.TableName);
                    if (((tabPage != null) 
                                && (this.editor.IsBottomPanelOpen 
                                && (!this.editor.IsEmbedded 
                                && this.editor.TabHost.IsTableSelected)))) {
                        return true;
                    }
                }
                return false;
            }
        }
        
        #region Event Handlers
        private void XPathForm_KeyDown(object sender, KeyEventArgs e) {
            // Escape to close this window
            if ((e.KeyCode == Keys.Escape)) {
                // Hide rather than Close keeps the form, its bound editor and its tree alive for
                // the next time it is shown.
                Hide();
                if ((this.host != null)) {
                    this.host.BringToFront();
                    this.host.Focus();
                    this.host.BringToFront();
                }
            }
        }
        
        private void XPathTextBox_KeyDown(object sender, KeyEventArgs e) {
            // Escape to close this window
            if ((e.KeyCode == Keys.Escape)) {
                this.XPathForm_KeyDown(sender, e);
            }
            else {
                // Return to load the structure for the typed XPath
                if (((e.KeyCode == Keys.Return) 
                            && (this.IsShowingActiveFile == true))) {
                    // parsedNode comes from the last TextChanged; when it is null, LoadSource
                    // replaces the typed text with the editor's PathTextBox text and resolves that
                    // instead.
                    this.ShowSource(this.editor, this.parsedNode);
                }
            }
        }
        
        private void XPathTextBox_TextChanged(object sender, EventArgs e) {
            bool isValid = false;
            string xpath = xpathTextBox.Text;
            // Reset first so a path that no longer resolves never leaves an earlier node behind
            // for the Return key.
            parsedNode = null;
            // If this window is showing the current host file, attempt to parse the current XPath as it is
            if (IsShowingActiveFile) {
                // Runs on every keystroke, and also when LoadSource or RefreshNodeTexts assign the
                // text; the background colour is the only validity signal.
                parsedNode = editor.FindRequiredNode(xpath, true);
                if ((this.parsedNode != null)) {
                    isValid = true;
                }
            }
            if ((isValid == true)) {
                xpathTextBox.BackColor = SystemColors.Window;
            }
            else {
                xpathTextBox.BackColor = SystemColors.ControlLight;
            }
        }
        
        private void XPathForm_FormClosing(object sender, FormClosingEventArgs e) {
            // Only user and unspecified closes are turned into a hide; other reasons such as
            // application shutdown let the form close.
            if (((e.CloseReason == CloseReason.None) 
                        || (e.CloseReason == CloseReason.UserClosing))) {
                Hide();
                if ((this.host != null)) {
                    // We use BeginInvoke to allow the Hide() operation to complete; else it doesn't work
                    this.BeginInvoke(new Action(() => {
                                host.BringToFront();
                                host.Focus();
                                host.BringToFront();
                            }));
                }
                // Cancelling keeps the form alive so SetEditorHost and ShowSource can reuse it.
                e.Cancel = true;
            }
        }
        
        private void GetXPathButton_Click(object sender, EventArgs e) {
            // Get the XPath for the node currently being viewed
            XmlGridEditor activeEditor = host.GetActiveTab();
            if (((activeEditor != null) 
                        && (activeEditor.TabHost.IsTableSelected 
                        && activeEditor.IsBottomPanelOpen))) {
                // No node is passed, so LoadSource takes the path from that editor's PathTextBox.
                this.ShowSource(activeEditor);
            }
        }
        #endregion
        
        public void ApplyFont(Font newFont) {
            Font currentFont = structureTree.Font;
            // Does nothing when the fonts already match, so repeated calls with the same font do
            // not rebuild node fonts.
            if ((UiHelper.FontsEqual(currentFont, newFont) == false)) {
                // The tree gets its own clone, and per-node fonts below are derived from that
                // clone rather than from newFont.
                Font clonedFont = (newFont.Clone() as Font);
                if ((clonedFont != null)) {
                    structureTree.Font = clonedFont;
                    structureTree.BeginUpdate();
                    // Only top-level nodes are visited, which covers everything LoadSource adds.
                    foreach (TreeNode treeNode in structureTree.Nodes) {
                        if (((treeNode.Tag != null) 
                                    && (treeNode.Tag is KeyValuePair<int, string>))) {
                            KeyValuePair<int, string> tag = ((KeyValuePair<int, string>)(treeNode.Tag));
                            // Tag key bits: 1 means bold, 2 means italic; key 0 keeps the tree's
                            // font. For example key 1 gives Bold and key 3 gives Bold | Italic.
                            // LoadSource itself only writes 0 or 1.
                            if ((tag.Key != 0)) {
                                bool bold = ((tag.Key & 1) == 1);
                                bool italic = ((tag.Key & 2) == 2);
                                FontStyle style = (((bold ? FontStyle.Bold : FontStyle.Regular) 
                                                | (italic ? FontStyle.Italic : FontStyle.Regular)));
                                treeNode.NodeFont = this.host.ConfigStore.CreateFont(clonedFont, style);
                            }
                        }
                    }
                    structureTree.EndUpdate();
                }
            }
        }
        
        internal void ShowSource(XmlGridEditor sourceEditor, XmlTreeNode node = null) {
            // The previous cursor is restored after loading finishes.
            Cursor previousCursor = UiHelper.SetCursor(Cursors.WaitCursor);
            this.LoadSource(sourceEditor, node);
            UiHelper.SetCursor(previousCursor);
        }
        
        private void LoadSource(XmlGridEditor sourceEditor, XmlTreeNode node = null) {
            // State is replaced before any check, so an inactive editor still leaves the form
            // bound to it with an empty tree.
            this.editor = sourceEditor;
            this.currentNode = node;
            this.particle = null;
            structureTree.Nodes.Clear();
            if ((this.IsShowingActiveFile == true)) {
                // The title is a fixed prefix followed by only the file-name part of DocumentText.
                Text = (UiHelper.Decode(new byte[] {78, 107, 113, 118, 34, 47, 34}, 2) + System.IO.Path.GetFileName(this.editor.DocumentText));
                if ((this.currentNode == null)) {
                    // With no node supplied, the path is copied from the editor's own path box and
                    // resolved here; a path that does not resolve leaves the tree empty.
                    xpathTextBox.Text = this.editor.PathTextBox.Text;
                    this.currentNode = this.editor.FindRequiredNode(xpathTextBox.Text, true);
                }
                XmlTreeNode targetNode = this.currentNode;
                if ((targetNode != null)) {
                    string choiceName;
                    string choicePath;
                    List<KeyValuePair<int, string>> attributeChoices;
                    List<KeyValuePair<int, string>> elementChoices;
                    // Only the particle output is kept; the choice name, path and the two choice
                    // lists are discarded.
                    this.particle = this.editor.BuildChoiceContext(targetNode, null, out choiceName, out choicePath, out attributeChoices, out elementChoices);
                    // Membership is tested with the "@"-prefixed key, so a check mark appears only
                    // when GetChildNames returns that exact string.
                    HashSet<string> presentNames = new HashSet<string>(targetNode.GetChildNames(true));
                    structureTree.BeginUpdate();
                    structureTree.Nodes.Clear();
                    int count = this.particle.NameCount;
                    for (int i = 0; (i < count); i++) {
                        // An entry counts as required when its MinOccurs is above zero. For
                        // example MinOccurs[i] = 1, IsChoice[i] = true and Names[i] = "id" gives a
                        // bold node tagged (1, "@id").
                        bool isRequired = (this.particle.MinOccurs[i] > new decimal(0));
                        string key = ((this.particle.IsChoice[i] ? "@" : "") 
                                    + this.particle.Names[i]);
                        TreeNode treeNode = new TreeNode();
                        // Nodes are added in particle order, which keeps tree index i and particle
                        // index i in step; RefreshNodeTexts and both copy handlers depend on this.
                        treeNode.Text = this.GetNodeText(i, presentNames);
                        treeNode.ToolTipText = this.particle.Descriptions[i];
                        if ((isRequired == true)) {
                            FontStyle style = FontStyle.Bold;
                            treeNode.NodeFont = this.host.ConfigStore.CreateFont(structureTree.Font, style);
                            treeNode.Tag = new KeyValuePair<int, string>(1, key);
                        }
                        else {
                            treeNode.Tag = new KeyValuePair<int, string>(0, key);
                        }
                        structureTree.Nodes.Add(treeNode);
                    }
                    structureTree.EndUpdate();
                }
            }
            else {
                Text = UiHelper.Decode(new byte[] {164, 129, 155, 156}, 232);
            }
        }
        
        private string GetNodeText(int index, HashSet<string> presentNames) {
            string text = "";
            if (((this.particle != null) 
                        && ((index >= 0) 
                        && (index < this.particle.NameCount)))) {
                bool hasChoices = !(this.particle.Choices[index] == null);
                string key = ((this.particle.IsChoice[index] ? "@" : "") 
                            + this.particle.Names[index]);
                text = (((hasChoices ? "• " : "") 
                            + (key + (presentNames.Contains(key) ? (" " + checkMark) : ""))));
            }
            return text;
        }
        
        /// <summary>
        /// Updates check marks and the path text after the document changes, without rebuilding the
        /// tree or the particle.
        /// </summary>
        internal void RefreshNodeTexts() {
            // Nothing has been loaded yet, or ClearIfCurrent has reset the state.
            if (((this.currentNode == null) 
                        || ((this.particle == null) 
                        || (this.editor == null)))) {
                return;
            }
            if ((this.IsShowingActiveFile == false)) {
                xpathTextBox.Text = "";
                structureTree.Nodes.Clear();
                return;
            }
            // If this node contains valid structure, built a list of "observed" attributes/elements
            if ((this.currentNode.IsDescendantOf(this.editor.RootNode, true) == true)) {
                HashSet<string> presentNames = new HashSet<string>(this.currentNode.GetChildNames(true));
                int count = structureTree.Nodes.Count;
                for (int i = 0; (i < count); i++) {
                    TreeNode treeNode = structureTree.Nodes[i];
                    treeNode.Text = this.GetNodeText(i, presentNames);
                }
                // Writing the path back fires TextChanged, which re-resolves it into parsedNode.
                xpathTextBox.Text = this.editor.GetNodePath(this.currentNode, false);
            }
            else {
                structureTree.Nodes.Clear();
            }
        }
        
        private void StructureTree_KeyDown(object sender, KeyEventArgs e) {
            // Space applies and Return navigates; marking the key handled keeps the tree view from
            // acting on it as well.
            if ((e.KeyCode == Keys.Space)) {
                this.ApplyStructureNode(sender);
                e.Handled = true;
            }
            else {
                if ((e.KeyCode == Keys.Return)) {
                    this.SelectStructureNode(sender);
                    e.Handled = true;
                }
            }
        }
        
        private void ContextMenu_Opening(object sender, CancelEventArgs e) {
            // Some UI "smarts" for context menu behavior
            
            // If the XPath text box is focused, hide context menu items that apply to tree control
            if ((this.ActiveControl == xpathTextBox)) {
                applyMenuItem.Visible = false;
                copyStructureMenuItem.Visible = false;
                copyWithAnnotationsMenuItem.Visible = false;
            }
            else {
                // Visibility reflects the selection from before this opening, because the node
                // under the mouse is selected afterwards.
                bool hasSelection = (structureTree.SelectedNode != null);
                applyMenuItem.Visible = hasSelection;
                copyStructureMenuItem.Visible = hasSelection;
                copyWithAnnotationsMenuItem.Visible = hasSelection;
                // Select node to context menu is tied to
                TreeNode treeNode = structureTree.GetNodeAt(structureTree.PointToClient(Control.MousePosition));
                if ((treeNode != null)) {
                    structureTree.SelectedNode = treeNode;
                }
            }
        }
        
        private void ApplyMenuItem_Click(object sender, EventArgs e) {
            this.ApplyStructureNode(sender);
        }
        
        private void CopyStructureMenuItem_Click(object sender, EventArgs e) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Writes keys from the particle rather than the tree text, so bullets and check marks
            // are left out; an empty tree copies nothing.
            int count = structureTree.Nodes.Count;
            for (int i = 0; (i < count); i++) {
                string key = ((this.particle.IsChoice[i] ? "@" : "") 
                            + this.particle.Names[i]);
                builder.Append((key + Environment.NewLine));
            }
            if ((builder.Length > 0)) {
                UiHelper.CopyToClipboard(builder.ToString(), false, false);
            }
        }
        
        private void CopyWithAnnotationsMenuItem_Click(object sender, EventArgs e) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            int count = structureTree.Nodes.Count;
            for (int i = 0; (i < count); i++) {
                string key = ((this.particle.IsChoice[i] ? "@" : "") 
                            + this.particle.Names[i]);
                builder.Append((key + Environment.NewLine));
                // Each key is followed by a blank line, "Annotation: ", the node's tooltip (the
                // particle description) and another blank line.
                builder.Append((((Environment.NewLine + "Annotation: ") 
                                + (structureTree.Nodes[i].ToolTipText + Environment.NewLine))
                                + Environment.NewLine));
            }
            if ((builder.Length > 0)) {
                UiHelper.CopyToClipboard(builder.ToString(), false, false);
            }
        }
        
        private void ResetMenuItem_Click(object sender, EventArgs e) {
            // Handle "reset structure from input field" behavior
            if ((this.IsShowingActiveFile == true)) {
                // Rebuilds the listing from whatever path is typed now; an unresolvable path only
                // clears the tree and keeps the previous node and particle.
                XmlTreeNode node = this.editor.FindRequiredNode(xpathTextBox.Text, true);
                if ((node == null)) {
                    structureTree.Nodes.Clear();
                }
                else {
                    this.LoadSource(this.editor, node);
                }
            }
            else {
                xpathTextBox.Text = "";
                structureTree.Nodes.Clear();
            }
        }
        
        private void SelectStructureNode(object sender) {
            // Handle navigation behavior
            TreeNodeMouseClickEventArgs e = new TreeNodeMouseClickEventArgs(structureTree.SelectedNode, MouseButtons.Left, 1, 0, 0);
            this.SelectStructureNode(sender, e);
        }
        
        private void SelectStructureNode(object sender, TreeNodeMouseClickEventArgs e) {
            TreeNode treeNode = e.Node;
            if (((((treeNode != null) 
                        && (this.IsShowingActiveFile 
                        && (this.particle != null))) 
                        && (this.currentNode != null)) 
                        && (this.currentNode.IsDescendantOf(this.editor.RootNode, false) 
                        && ((treeNode.Tag != null) 
                        && (treeNode.Tag is KeyValuePair<int, string>))))) {
                KeyValuePair<int, string> tag = ((KeyValuePair<int, string>)(treeNode.Tag));
                string key = tag.Value;
                bool isAttribute = key.StartsWith("@", StringComparison.Ordinal);
                string name = (isAttribute ? key.Substring(1) : key);
                // The "@" prefix selects attribute lookup. NavigateToNode ignores a null result,
                // so an allowed but absent entry does nothing.
                XmlTreeNode target = this.currentNode.FindChildByNameAndFlag(name, isAttribute);
                this.NavigateToNode(target);
            }
        }
        
        private void NavigateToNode(XmlTreeNode node) {
            if ((node != null)) {
                // A placeholder that belongs to a group is replaced by that group's last row, so
                // the visible row is highlighted.
                if (((node.IsPlaceholder 
                            == true) 
                            && (node.Group != null))) {
                    node = node.Group.LastRowNode;
                }
                // Drawing is suspended on the grid around the highlight and resumed afterwards.
                UiHelper.SuspendDrawing(this.editor.Grid);
                this.editor.HighlightNode(node, false);
                UiHelper.ResumeDrawing(this.editor.Grid);
                // Switches the host to the editor's tab when it is not already selected.
                TabPage tabPage = this.host.MainPanel.FindTab(this.editor.DocumentText, this.editor.TableName);
                if ((tabPage != null)) {
                    if ((this.host.MainPanel.ActiveTabs.SelectedTab != tabPage)) {
                        this.host.MainPanel.ActiveTabs.SelectedTab = tabPage;
                    }
                }
            }
        }
        
        private void ApplyStructureNode(object sender) {
            // Handle "apply selected structure" behavior
            TreeNodeMouseClickEventArgs e = new TreeNodeMouseClickEventArgs(structureTree.SelectedNode, MouseButtons.Left, 2, 0, 0);
            this.ApplyStructureNode(sender, e);
        }
        
        /// <summary>
        /// Adds the chosen entry under currentNode, or unmarks it if it already exists in marked
        /// state. Additions need the editor in table view.
        /// </summary>
        private void ApplyStructureNode(object sender, TreeNodeMouseClickEventArgs e) {
            TreeNode treeNode = e.Node;
            if ((((((treeNode != null) 
                        && (this.IsShowingActiveFile 
                        && (this.particle != null))) 
                        && (this.editor.IsTableView 
                        && (this.currentNode != null))) 
                        && (this.currentNode.IsDescendantOf(this.editor.RootNode, false) 
                        && ((treeNode.Tag != null) 
                        && (treeNode.Tag is KeyValuePair<int, string>)))))) {
                KeyValuePair<int, string> tag = ((KeyValuePair<int, string>)(treeNode.Tag));
                string key = tag.Value;
                bool isAttribute = key.StartsWith("@", StringComparison.Ordinal);
                string name = (isAttribute ? key.Substring(1) : key);
                List<string> childNames = this.currentNode.GetChildNames(false);
                HashSet<string> presentNames = new HashSet<string>(childNames);
                // Attribute entries are taken to be those before the first element entry. If no
                // entry has IsChoice false, every entry counts as an attribute.
                int firstElement = this.particle.IsChoice.IndexOf(false);
                if ((firstElement < 0)) {
                    firstElement = this.particle.IsChoice.Count;
                }
                int nameIndex;
                // Names are searched only within their own section, so an attribute and an element
                // with the same name do not collide. A name that is not found gives -1, the loop
                // below is skipped, and insertIndex stays 0.
                if (isAttribute) {
                    nameIndex = this.particle.Names.IndexOf(name, 0, firstElement);
                }
                else {
                    nameIndex = this.particle.Names.IndexOf(name, firstElement);
                }
                int insertIndex = 0;
                // Walks back from the entry to the nearest present entry at or before it in
                // particle order and inserts just after that child. For example, with names [a, b,
                // x, y], IsChoice [true, true, false, false] and only @a present, adding y stops
                // at a.
                for (int i = nameIndex; (i >= 0); i--) {
                    bool siblingIsAttribute = this.particle.IsChoice[i];
                    string siblingName = this.particle.Names[i];
                    string siblingKey = ((siblingIsAttribute ? "@" : "") 
                                + siblingName);
                    if (presentNames.Contains(siblingKey)) {
                        XmlTreeNode sibling = this.currentNode.FindChildByNameAndFlag(siblingName, siblingIsAttribute);
                        if (((sibling.IsPlaceholder == true) 
                                    && (sibling.Group != null))) {
                            // A grouped placeholder sibling places the new child after the group's
                            // last row instead of after the placeholder.
                            insertIndex = (sibling.Group.LastRowNode.IndexInParent + 1);
                            break;
                        }
                        else {
                            // For an element, this skips the run of attribute siblings that
                            // follows, so the new child lands after them rather than between
                            // them and their predecessor.
                            if (((sibling.IsAttribute == true) 
                                        && (isAttribute == false))) {
                                while (((sibling.NextSibling != null) 
                                            && (sibling.NextSibling.IsAttribute == true))) {
                                    sibling = sibling.NextSibling;
                                }
                            }
                        }
                        // Insertion goes one past the chosen sibling; with nothing present before
                        // the entry it stays at 0, the first position.
                        insertIndex = (sibling.IndexInParent + 1);
                        break;
                    }
                }
                bool handled = false;
                if (presentNames.Contains(key)) {
                    // If a present child is marked, applying it clears the mark instead of adding
                    // a duplicate. For a non-text child, a marked parent is unmarked and
                    // revalidated too.
                    XmlTreeNode existing = this.currentNode.FindChildByNameAndFlag(name, isAttribute);
                    if (((existing != null) 
                                && (existing.IsMarked == true))) {
                        this.editor.SaveEditPosition();
                        existing.SetMarkedState(false);
                        if ((existing.IsTextNode == false)) {
                            XmlTreeNode parent = existing.Parent;
                            if (((parent != null) 
                                        && (parent.IsMarked == true))) {
                                parent.SetMarkedState(false);
                                this.editor.ValidateNodes(parent);
                            }
                        }
                        if ((existing.IsModified == true)) {
                            this.editor.ValidateNodes(existing);
                        }
                        // Closes any open cell editor after SaveEditPosition, once the mark
                        // changes have been applied.
                        this.editor.CloseEditor(false);
                        handled = true;
                    }
                    // A present attribute is never added a second time. A present element that is
                    // not marked falls through and gets another occurrence.
                    if ((isAttribute == true)) {
                        handled = true;
                    }
                    if ((existing != null)) {
                        this.NavigateToNode(existing);
                    }
                }
                if ((handled == false)) {
                    // One addition is passed as (insertIndex, key), using the same "@" key form as
                    // the tree tags.
                    List<KeyValuePair<int, string>> additions = new List<KeyValuePair<int, string>>();
                    additions.Add(new KeyValuePair<int, string>(insertIndex, key));
                    this.suppressRefresh = true;
                    this.editor.Refresh(this.currentNode, additions);
                    // Marks the entry as present right away instead of waiting for
                    // RefreshNodeTexts.
                    if ((treeNode.Text.EndsWith(this.checkMark) 
                                == false)) {
                        treeNode.Text = (treeNode.Text + (" " + this.checkMark));
                    }
                    // Looks the child up by name and flag after the refresh and moves the grid to
                    // it.
                    XmlTreeNode added = this.currentNode.FindChildByNameAndFlag(name, isAttribute);
                    this.NavigateToNode(added);
                }
            }
        }
        
        private void GetXPathButton_Resize(object sender, EventArgs e) {
            // Keeps the button one pixel taller than the text box whenever its size changes.
            getXPathButton.Height = (xpathTextBox.Height + 1);
        }
        
        #region Windows Form Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // The context menu and tool tip were created with this container, so disposing it
            // releases both.
            if ((disposing && (components != null))) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.xpathTextBox = new TextBox();
            this.contextMenu = new ContextMenuStrip(components);
            this.applyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyStructureMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyWithAnnotationsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip = new ToolTip(components);
            this.getXPathButton = new Button();
            this.structureTree = new NodeTreeView();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // xpathTextBox
            // 
            this.xpathTextBox.Anchor = (AnchorStyles.Top | (AnchorStyles.Left | AnchorStyles.Right));
            this.xpathTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.xpathTextBox.ContextMenuStrip = this.contextMenu;
            this.xpathTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.xpathTextBox.HideSelection = false;
            this.xpathTextBox.Location = new System.Drawing.Point(10, 10);
            this.xpathTextBox.Name = "xpathTextBox";
            this.xpathTextBox.Size = new System.Drawing.Size(306, 21);
            this.xpathTextBox.TabIndex = 0;
            this.xpathTextBox.TextChanged += new System.EventHandler(this.XPathTextBox_TextChanged);
            this.xpathTextBox.KeyDown += new KeyEventHandler(this.XPathTextBox_KeyDown);
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new ToolStripItem[] {
                        this.applyMenuItem,
                        this.copyStructureMenuItem,
                        this.copyWithAnnotationsMenuItem,
                        this.resetMenuItem});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(246, 92);
            this.contextMenu.Opening += new CancelEventHandler(this.ContextMenu_Opening);
            // 
            // applyMenuItem
            // 
            this.applyMenuItem.Name = "applyMenuItem";
            this.applyMenuItem.ShortcutKeyDisplayString = "(Double click / Space)";
            this.applyMenuItem.Size = new System.Drawing.Size(245, 22);
            this.applyMenuItem.Text = UiHelper.Decode(new byte[] {54, 81, 116, 116, 48, 121, 100, 117, 125}, 16);
            this.applyMenuItem.ToolTipText = "Add an attribute/element to the structure";
            this.applyMenuItem.Click += new System.EventHandler(this.ApplyMenuItem_Click);
            // 
            // copyStructureMenuItem
            // 
            this.copyStructureMenuItem.Name = "copyStructureMenuItem";
            this.copyStructureMenuItem.Size = new System.Drawing.Size(245, 22);
            this.copyStructureMenuItem.Text = UiHelper.Decode(new byte[] {136, 237, 193, 222, 215, 142, 194, 199, 221, 218}, 174);
            this.copyStructureMenuItem.Click += new System.EventHandler(this.CopyStructureMenuItem_Click);
            // 
            // copyWithAnnotationsMenuItem
            // 
            this.copyWithAnnotationsMenuItem.Name = "copyWithAnnotationsMenuItem";
            this.copyWithAnnotationsMenuItem.Size = new System.Drawing.Size(245, 22);
            this.copyWithAnnotationsMenuItem.Text = UiHelper.Decode(new byte[] {213, 249, 230, 239, 182, 176, 250, 255, 229, 226, 182, 247, 248, 242, 182, 226, 249, 249, 250, 226, 255, 230, 229}, 150);
            this.copyWithAnnotationsMenuItem.Click += new System.EventHandler(this.CopyWithAnnotationsMenuItem_Click);
            // 
            // resetMenuItem
            // 
            this.resetMenuItem.Name = "resetMenuItem";
            this.resetMenuItem.Size = new System.Drawing.Size(245, 22);
            this.resetMenuItem.Text = UiHelper.Decode(new byte[] {56, 75, 110, 122, 127, 106, 123, 62, 114, 119, 109, 106}, 30);
            this.resetMenuItem.Click += new System.EventHandler(this.ResetMenuItem_Click);
            // 
            // getXPathButton
            // 
            this.getXPathButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            this.getXPathButton.Location = new System.Drawing.Point(316, 9);
            this.getXPathButton.Name = "getXPathButton";
            this.getXPathButton.Size = new System.Drawing.Size(23, 23);
            this.getXPathButton.TabIndex = 3;
            this.getXPathButton.Text = UiHelper.Decode(new byte[] {173, 255}, 103);
            this.toolTip.SetToolTip(this.getXPathButton, "Get current XPath from the active file");
            this.getXPathButton.UseVisualStyleBackColor = true;
            this.getXPathButton.Click += new System.EventHandler(this.GetXPathButton_Click);
            this.getXPathButton.Resize += new System.EventHandler(this.GetXPathButton_Resize);
            // 
            // structureTree
            // 
            this.structureTree.Anchor = (AnchorStyles.Top | (AnchorStyles.Bottom 
                        | (AnchorStyles.Left | AnchorStyles.Right)));
            this.structureTree.ContextMenuStrip = this.contextMenu;
            this.structureTree.HideSelection = false;
            this.structureTree.Location = new System.Drawing.Point(10, 40);
            this.structureTree.Name = "structureTree";
            this.structureTree.ShowNodeToolTips = true;
            this.structureTree.ShowRootLines = false;
            this.structureTree.Size = new System.Drawing.Size(326, 363);
            this.structureTree.TabIndex = 4;
            this.structureTree.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.SelectStructureNode);
            this.structureTree.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.ApplyStructureNode);
            this.structureTree.KeyDown += new KeyEventHandler(this.StructureTree_KeyDown);
            // 
            // XPathForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(348, 414);
            this.Controls.Add(this.structureTree);
            this.Controls.Add(this.getXPathButton);
            this.Controls.Add(this.xpathTextBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(250, 250);
            this.Name = "XPathForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = UiHelper.Decode(new byte[] {216, 253, 231, 224}, 148);
            this.FormClosing += new FormClosingEventHandler(this.XPathForm_FormClosing);
            this.KeyDown += new KeyEventHandler(this.XPathForm_KeyDown);
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
