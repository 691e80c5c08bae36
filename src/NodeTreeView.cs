using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace XmlEditor
{
    /// <summary>
    /// The tree views of the main window: in validation mode the schemas used for the validated
    /// document, each node tagged with its SchemaSource; in script mode the script names.
    /// </summary>
    public class NodeTreeView : TreeView
    {
        private XmlGridEditor activeEditor;
        private bool validating;

        /// <summary>
        /// Makes the fonts of the tree.
        /// </summary>
        public AppContext Context;

        /// <summary>
        /// The document whose schemas the tree shows, or null.
        /// </summary>
        public XmlGridEditor ActiveEditor
        {
            get
            {
                return activeEditor;
            }
        }

        /// <summary>
        /// Schema files may be dropped on the tree except while a validation runs.
        /// </summary>
        public bool AcceptsFiles
        {
            get
            {
                return !validating;
            }
        }

        /// <summary>
        /// Shows the schemas of editor: first a root with the schemas added by the user, then a
        /// root for the document with the schemas found in it.
        /// </summary>
        public void FillTree(XmlGridEditor editor, MainForm form)
        {
            BeginUpdate();
            Nodes.Clear();
            activeEditor = editor;
            TreeNode customRoot = AddRoot("Schemas");
            AddEntries(customRoot, form.StatusBarModel.Entries, false);
            if (editor != null && editor.Model != null)
            {
                TreeNode documentRoot = AddRoot(UiHelper.GetFileName(editor.DocumentText));
                AddEntries(documentRoot, editor.Model.SchemaEntries.Entries, true);
            }
            EndUpdate();
        }

        private TreeNode AddRoot(string text)
        {
            TreeNode root = Nodes.Add(text);
            if (Context != null)
            {
                root.NodeFont = Context.CreateFont(Font, FontStyle.Bold);
            }
            root.Expand();
            return root;
        }

        /// <summary>
        /// Adds the sources of the entries below root, each below the schema that includes it. A
        /// node stays collapsed when its source was collapsed before.
        /// </summary>
        private void AddEntries(TreeNode root, List<SchemaEntry> entries, bool detectedOnly)
        {
            foreach (SchemaEntry entry in entries)
            {
                if (detectedOnly && entry.IsAutoDetected)
                {
                    continue;
                }
                Dictionary<SchemaSource, TreeNode> sourceNodes = new Dictionary<SchemaSource, TreeNode>();
                foreach (SchemaSource source in entry.Sources)
                {
                    TreeNode parentNode;
                    if (source.Parent == null || !sourceNodes.TryGetValue(source.Parent, out parentNode))
                    {
                        parentNode = root;
                    }
                    TreeNode node = parentNode.Nodes.Add(source.DisplayText);
                    node.ToolTipText = source.ToolTip;
                    node.Tag = source;
                    sourceNodes[source] = node;
                }
                foreach (KeyValuePair<SchemaSource, TreeNode> pair in sourceNodes)
                {
                    if (!pair.Key.IsBusy)
                    {
                        pair.Value.Expand();
                    }
                }
            }
        }

        /// <summary>
        /// Empties the tree before editor is validated.
        /// </summary>
        public void ClearTree(XmlGridEditor editor)
        {
            Nodes.Clear();
            activeEditor = editor;
        }

        /// <summary>
        /// Selects the node of the schema read from path.
        /// </summary>
        public void SelectPath(string path)
        {
            TreeNode node = FindSourceNode(Nodes, path);
            if (node != null)
            {
                SelectedNode = node;
                node.EnsureVisible();
            }
        }

        private TreeNode FindSourceNode(TreeNodeCollection nodes, string path)
        {
            foreach (TreeNode node in nodes)
            {
                SchemaSource source = node.Tag as SchemaSource;
                if (source != null && string.Equals(source.SourceUri, path, StringComparison.OrdinalIgnoreCase))
                {
                    return node;
                }
                TreeNode found = FindSourceNode(node.Nodes, path);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Selects the top-level node named key.
        /// </summary>
        public void SelectSchema(string key)
        {
            TreeNode[] found = Nodes.Find(key, false);
            if (found.Length > 0)
            {
                SelectedNode = found[0];
            }
        }

        /// <summary>
        /// A closed document is no longer shown.
        /// </summary>
        public void DocumentClosed(XmlGridEditor editor)
        {
            if (editor == activeEditor)
            {
                Nodes.Clear();
                activeEditor = null;
            }
        }

        /// <summary>
        /// Copies the text of the selected node.
        /// </summary>
        public void CopyNodeText()
        {
            if (SelectedNode != null && SelectedNode.Text.Length > 0)
            {
                Clipboard.SetText(SelectedNode.Text);
            }
        }

        /// <summary>
        /// While editor is validated, dropped files are refused and the tree shows the wait
        /// cursor.
        /// </summary>
        public void BeginValidation(XmlGridEditor editor)
        {
            validating = true;
            UseWaitCursor = true;
        }

        /// <summary>
        /// Shows the schemas the validation of editor used.
        /// </summary>
        public void EndValidation(XmlGridEditor editor, MainForm form)
        {
            validating = false;
            UseWaitCursor = false;
            FillTree(editor, form);
        }
    }
}
