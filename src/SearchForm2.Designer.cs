using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace XmlEditor
{
    public partial class SearchForm2
    {
        private IContainer components = null;

        private DataGridView dataGridView1 = null;
        private Button applyButton = null;
        private TextBox textBoxX1 = null;
        private TextBox textBoxX2 = null;
        private GroupBox groupBox1 = null;
        internal ActionButton checkBoxX1 = null;
        private ToolTip ToolTip1 = null;
        private TextBox textBox5 = null;
        private TextBox textBox6 = null;
        private Label label3 = null;
        private Label label2 = null;
        private ContextMenuStrip contextMenuStrip1 = null;
        private ToolStripMenuItem selectAllToolStripMenuItem = null;
        private ToolStripMenuItem unselectAllToolStripMenuItem = null;
        private Label helpLabel = null;
        private DataGridViewButtonColumn dataGridViewButtonColumn1 = null;
        private DataGridViewTextBoxColumn findDataGridViewTextBoxColumn = null;
        private DataGridViewTextBoxColumn xpathDataGridViewTextBoxColumn = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.unselectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.applyButton = new System.Windows.Forms.Button();
            this.textBoxX1 = new System.Windows.Forms.TextBox();
            this.textBoxX2 = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkBoxX1 = new ActionButton();
            this.ToolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.textBox5 = new System.Windows.Forms.TextBox();
            this.textBox6 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.helpLabel = new System.Windows.Forms.Label();
            this.dataGridViewButtonColumn1 = new System.Windows.Forms.DataGridViewButtonColumn();
            this.findDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.xpathDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewButtonColumn1,
            this.findDataGridViewTextBoxColumn,
            this.xpathDataGridViewTextBoxColumn});
            this.dataGridView1.ContextMenuStrip = this.contextMenuStrip1;
            this.dataGridView1.Location = new System.Drawing.Point(12, 120);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new System.Drawing.Size(385, 325);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.VirtualMode = true;
            this.dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            this.dataGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
            this.dataGridView1.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellMouseEnter);
            this.dataGridView1.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridView1_CellPainting);
            this.dataGridView1.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.dataGridView1_CellValueNeeded);
            this.dataGridView1.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            this.dataGridView1.RowPrePaint += new System.Windows.Forms.DataGridViewRowPrePaintEventHandler(this.dataGridView1_RowPrePaint);
            this.dataGridView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView1_KeyDown);
            this.dataGridView1.Resize += new System.EventHandler(this.dataGridView1_Resize);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectAllToolStripMenuItem,
            this.unselectAllToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(135, 48);
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            this.selectAllToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.selectAllToolStripMenuItem.Text = UiHelper.Decode(new byte[] { 58, 95, 115, 112, 112, 125, 108, 111, 121, 60, 125, 112, 112 }, 28);
            this.selectAllToolStripMenuItem.Click += new System.EventHandler(this.selectAllToolStripMenuItem_Click);
            // 
            // unselectAllToolStripMenuItem
            // 
            this.unselectAllToolStripMenuItem.Name = "unselectAllToolStripMenuItem";
            this.unselectAllToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.unselectAllToolStripMenuItem.Text = UiHelper.Decode(new byte[] { 6, 101, 88, 80, 65, 78, 68, 0, 65, 76, 76 }, 32);
            this.unselectAllToolStripMenuItem.Click += new System.EventHandler(this.unselectAllToolStripMenuItem_Click);
            // 
            // applyButton
            // 
            this.applyButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.applyButton.Location = new System.Drawing.Point(134, 455);
            this.applyButton.Name = "applyButton";
            this.applyButton.Size = new System.Drawing.Size(141, 23);
            this.applyButton.TabIndex = 1;
            this.applyButton.Text = UiHelper.Decode(new byte[] { 226, 150, 161, 180, 168, 165, 167, 161, 228, 183, 161, 168, 161, 167, 176, 161, 160 }, 196);
            this.applyButton.UseVisualStyleBackColor = true;
            this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
            // 
            // textBoxX1
            // 
            this.textBoxX1.Location = new System.Drawing.Point(55, 23);
            this.textBoxX1.Name = "textBoxX1";
            this.textBoxX1.Size = new System.Drawing.Size(140, 20);
            this.textBoxX1.TabIndex = 1;
            this.textBoxX1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxX1_KeyPress);
            this.textBoxX1.Leave += new System.EventHandler(this.textBoxX1_Leave);
            // 
            // textBoxX2
            // 
            this.textBoxX2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxX2.Location = new System.Drawing.Point(225, 23);
            this.textBoxX2.Name = "textBoxX2";
            this.textBoxX2.Size = new System.Drawing.Size(140, 20);
            this.textBoxX2.TabIndex = 2;
            this.textBoxX2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxX1_KeyPress);
            this.textBoxX2.Leave += new System.EventHandler(this.textBoxX1_Leave);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.checkBoxX1);
            this.groupBox1.Controls.Add(this.textBoxX2);
            this.groupBox1.Controls.Add(this.textBoxX1);
            this.groupBox1.Location = new System.Drawing.Point(12, 61);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(385, 52);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = UiHelper.Decode(new byte[] { 252, 211, 214, 206, 223, 200, 201 }, 186);
            // 
            // checkBoxX1
            // 
            this.checkBoxX1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.checkBoxX1.IsToggle = true;
            this.checkBoxX1.FlatAppearance.BorderSize = 0;
            this.checkBoxX1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.checkBoxX1.Location = new System.Drawing.Point(10, 22);
            this.checkBoxX1.Margin = new System.Windows.Forms.Padding(0);
            this.checkBoxX1.Name = "checkBoxX1";
            this.checkBoxX1.Size = new System.Drawing.Size(20, 20);
            this.checkBoxX1.TabIndex = 0;
            this.checkBoxX1.Tag = "0";
            this.ToolTip1.SetToolTip(this.checkBoxX1, "Filter is not active");
            this.checkBoxX1.UseVisualStyleBackColor = false;
            this.checkBoxX1.Click += new System.EventHandler(this.checkBoxX1_Click);
            // 
            // ToolTip1
            // 
            this.ToolTip1.AutoPopDelay = 10000;
            this.ToolTip1.InitialDelay = 250;
            this.ToolTip1.ReshowDelay = 100;
            // 
            // textBox5
            // 
            this.textBox5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox5.Location = new System.Drawing.Point(117, 32);
            this.textBox5.Name = "textBox5";
            this.textBox5.Size = new System.Drawing.Size(260, 20);
            this.textBox5.TabIndex = 5;
            // 
            // textBox6
            // 
            this.textBox6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox6.Enabled = false;
            this.textBox6.Location = new System.Drawing.Point(117, 6);
            this.textBox6.Name = "textBox6";
            this.textBox6.Size = new System.Drawing.Size(260, 20);
            this.textBox6.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(19, 35);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = UiHelper.Decode(new byte[] { 207, 248, 237, 241, 252, 254, 248, 189, 234, 244, 233, 245, 167 }, 157);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = UiHelper.Decode(new byte[] { 220, 243, 244, 254, 186, 237, 242, 251, 238, 160 }, 154);
            // 
            // helpLabel
            // 
            this.helpLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.helpLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.helpLabel.Location = new System.Drawing.Point(383, 6);
            this.helpLabel.Name = "helpLabel";
            this.helpLabel.Size = new System.Drawing.Size(19, 19);
            this.helpLabel.TabIndex = 7;
            this.helpLabel.Text = UiHelper.Decode(new byte[] { 221 }, 226);
            this.helpLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.helpLabel.Click += new System.EventHandler(this.helpLabel_Hover);
            this.helpLabel.MouseEnter += new System.EventHandler(this.helpLabel_Hover);
            // 
            // dataGridViewButtonColumn1
            // 
            this.dataGridViewButtonColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.dataGridViewButtonColumn1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.dataGridViewButtonColumn1.HeaderText = "";
            this.dataGridViewButtonColumn1.MinimumWidth = 20;
            this.dataGridViewButtonColumn1.Name = "dataGridViewButtonColumn1";
            this.dataGridViewButtonColumn1.ReadOnly = true;
            this.dataGridViewButtonColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewButtonColumn1.Text = UiHelper.Decode(new byte[] { 21 }, 56);
            this.dataGridViewButtonColumn1.Width = 20;
            // 
            // findDataGridViewTextBoxColumn
            // 
            this.findDataGridViewTextBoxColumn.HeaderText = "Found";
            this.findDataGridViewTextBoxColumn.MinimumWidth = 50;
            this.findDataGridViewTextBoxColumn.Name = "findDataGridViewTextBoxColumn";
            this.findDataGridViewTextBoxColumn.ReadOnly = true;
            this.findDataGridViewTextBoxColumn.Width = 170;
            // 
            // xpathDataGridViewTextBoxColumn
            // 
            this.xpathDataGridViewTextBoxColumn.HeaderText = "XPath";
            this.xpathDataGridViewTextBoxColumn.MinimumWidth = 50;
            this.xpathDataGridViewTextBoxColumn.Name = "xpathDataGridViewTextBoxColumn";
            this.xpathDataGridViewTextBoxColumn.ReadOnly = true;
            this.xpathDataGridViewTextBoxColumn.Width = 170;
            // 
            // SearchForm2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(409, 486);
            this.Controls.Add(this.helpLabel);
            this.Controls.Add(this.textBox5);
            this.Controls.Add(this.textBox6);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.applyButton);
            this.Controls.Add(this.dataGridView1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SearchForm2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = UiHelper.Decode(new byte[] { 130, 173, 170, 160, 228, 133, 168, 168 }, 196);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HideOnClose);
            this.ResizeBegin += new System.EventHandler(this.SearchForm2_ResizeBegin);
            this.VisibleChanged += new System.EventHandler(this.SearchForm2_VisibleChanged);
            this.Resize += new System.EventHandler(this.SearchForm2_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
