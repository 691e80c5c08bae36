/*
 * A modal dialog prefilled from an InsertRequest, whose edited values are read back through
 * read-only properties. The constructor builds the controls, copies the request's names and counts
 * into them, and shows its ColumnCount as text. The name getters trim the box text, fall back to a
 * fixed default when nothing is left, and pass the result through UiHelper.ToValidName. The count
 * getters cast the up-down values to int. Every getter reads the live controls, so values must be
 * taken before the form is disposed.
 */
using System;
using System.Windows.Forms;

namespace XmlEditor
{
    public class NameInputForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        public NameInputForm(InsertRequest request)
        {
            // Must run first, because it creates the controls that the following lines assign to.
            InitializeComponent();
            tableNameTextBox.Text = request.TableName;
            attributeNameTextBox.Text = request.AttributeName;
            elementNameTextBox.Text = request.ElementName;
            // Assigning a value outside the up-down's 0 to 1024 range throws
            // ArgumentOutOfRangeException, so the request's counts must lie in that range.
            tableCountUpDown.Value = request.TableCount;
            attributeCountUpDown.Value = request.AttributeCount;
            targetLabel.Text = request.ColumnCount.ToString();
        }

        public string TableName
        {
            get
            {
                // Trimming first makes whitespace-only input count as empty, so "   " becomes ""
                // and then "Table" before it is passed to ToValidName.
                string e = this.tableNameTextBox.Text.Trim();

                if (e.Length == 0)
                {
                    e = "Table";
                }

                e = UiHelper.ToValidName(e);
                
                return e;
            }
        }

        public string AttributeName
        {
            get
            {
                string e = this.attributeNameTextBox.Text.Trim();

                if (e.Length == 0)
                {
                    e = "Attribute";
                }

                e = UiHelper.ToValidName(e);

                return e;
            }
        }

        public string ElementName
        {
            get
            {
                string e = this.elementNameTextBox.Text.Trim();

                if (e.Length == 0)
                {
                    e = "Element";
                }

                e = UiHelper.ToValidName(e);

                return e;
            }
        }

        public int TableCount
        {
            get
            {
                // The up-down holds whole numbers from 0 to 1024, so the decimal-to-int cast loses
                // nothing.
                return (int)this.tableCountUpDown.Value;
            }
        }

        public int AttributeCount
        {
            get
            {
                return (int)this.attributeCountUpDown.Value;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components stays null unless the designer adds non-control components; the child
            // controls are disposed by base.Dispose through the Controls collection.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableCountLabel = new System.Windows.Forms.Label();
            this.attributeCountLabel = new System.Windows.Forms.Label();
            this.tableNameLabel = new System.Windows.Forms.Label();
            this.tableNameTextBox = new System.Windows.Forms.TextBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.tableCountUpDown = new System.Windows.Forms.NumericUpDown();
            this.attributeCountUpDown = new System.Windows.Forms.NumericUpDown();
            this.leftHeaderLabel = new System.Windows.Forms.Label();
            this.rightHeaderLabel = new System.Windows.Forms.Label();
            this.attributeNameLabel = new System.Windows.Forms.Label();
            this.attributeNameTextBox = new System.Windows.Forms.TextBox();
            this.elementNameLabel = new System.Windows.Forms.Label();
            this.elementNameTextBox = new System.Windows.Forms.TextBox();
            this.targetCaptionLabel = new System.Windows.Forms.Label();
            this.targetLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.tableCountUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.attributeCountUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // tableCountLabel
            // 
            this.tableCountLabel.AutoSize = true;
            this.tableCountLabel.Location = new System.Drawing.Point(9, 84);
            this.tableCountLabel.Name = "tableCountLabel";
            this.tableCountLabel.Size = new System.Drawing.Size(101, 13);
            this.tableCountLabel.TabIndex = 9;
            this.tableCountLabel.Text = UiHelper.Decode(new byte[] {
            36,
            31,
            7,
            8,
            15,
            24,
            74,
            5,
            12,
            74,
            9,
            5,
            6,
            31,
            7,
            4,
            25,
            80}, 106);
            // 
            // attributeCountLabel
            // 
            this.attributeCountLabel.AutoSize = true;
            this.attributeCountLabel.Location = new System.Drawing.Point(124, 84);
            this.attributeCountLabel.Name = "attributeCountLabel";
            this.attributeCountLabel.Size = new System.Drawing.Size(101, 13);
            this.attributeCountLabel.TabIndex = 14;
            this.attributeCountLabel.Text = UiHelper.Decode(new byte[] {
            115,
            72,
            80,
            95,
            88,
            79,
            29,
            82,
            91,
            29,
            94,
            82,
            81,
            72,
            80,
            83,
            78,
            7}, 61);
            // 
            // tableNameLabel
            // 
            this.tableNameLabel.AutoSize = true;
            this.tableNameLabel.Location = new System.Drawing.Point(9, 14);
            this.tableNameLabel.Name = "tableNameLabel";
            this.tableNameLabel.Size = new System.Drawing.Size(66, 13);
            this.tableNameLabel.TabIndex = 7;
            this.tableNameLabel.Text = UiHelper.Decode(new byte[] {
            34,
            23,
            20,
            26,
            19,
            86,
            24,
            23,
            27,
            19,
            76}, 118);
            // 
            // tableNameTextBox
            // 
            this.tableNameTextBox.Location = new System.Drawing.Point(12, 30);
            this.tableNameTextBox.Name = "tableNameTextBox";
            this.tableNameTextBox.Size = new System.Drawing.Size(98, 20);
            this.tableNameTextBox.TabIndex = 1;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(127, 195);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = UiHelper.Decode(new byte[] {
            52,
            22,
            25,
            20,
            18,
            27}, 119);
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(35, 195);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = UiHelper.Decode(new byte[] {
            115,
            66,
            85,
            81,
            68,
            85}, 48);
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // tableCountUpDown
            // 
            this.tableCountUpDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.tableCountUpDown.Location = new System.Drawing.Point(12, 100);
            this.tableCountUpDown.Maximum = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this.tableCountUpDown.Name = "tableCountUpDown";
            this.tableCountUpDown.Size = new System.Drawing.Size(98, 20);
            this.tableCountUpDown.TabIndex = 2;
            // 
            // attributeCountUpDown
            // 
            this.attributeCountUpDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.attributeCountUpDown.Location = new System.Drawing.Point(127, 100);
            this.attributeCountUpDown.Maximum = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this.attributeCountUpDown.Name = "attributeCountUpDown";
            this.attributeCountUpDown.Size = new System.Drawing.Size(98, 20);
            this.attributeCountUpDown.TabIndex = 3;
            // 
            // leftHeaderLabel
            // 
            this.leftHeaderLabel.AutoSize = true;
            this.leftHeaderLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.leftHeaderLabel.Location = new System.Drawing.Point(9, 65);
            this.leftHeaderLabel.Name = "leftHeaderLabel";
            this.leftHeaderLabel.Size = new System.Drawing.Size(54, 13);
            this.leftHeaderLabel.TabIndex = 8;
            this.leftHeaderLabel.Text = UiHelper.Decode(new byte[] {
            206,
            251,
            251,
            253,
            230,
            237,
            250,
            251,
            234,
            252,
            181}, 143);
            // 
            // rightHeaderLabel
            // 
            this.rightHeaderLabel.AutoSize = true;
            this.rightHeaderLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rightHeaderLabel.Location = new System.Drawing.Point(124, 65);
            this.rightHeaderLabel.Name = "rightHeaderLabel";
            this.rightHeaderLabel.Size = new System.Drawing.Size(53, 13);
            this.rightHeaderLabel.TabIndex = 13;
            this.rightHeaderLabel.Text = UiHelper.Decode(new byte[] {
            107,
            66,
            75,
            67,
            75,
            64,
            90,
            93,
            20}, 46);
            // 
            // attributeNameLabel
            // 
            this.attributeNameLabel.AutoSize = true;
            this.attributeNameLabel.Location = new System.Drawing.Point(9, 137);
            this.attributeNameLabel.Name = "attributeNameLabel";
            this.attributeNameLabel.Size = new System.Drawing.Size(63, 13);
            this.attributeNameLabel.TabIndex = 10;
            this.attributeNameLabel.Text = UiHelper.Decode(new byte[] {
            55,
            20,
            6,
            16,
            85,
            27,
            20,
            24,
            16,
            79}, 117);
            // 
            // attributeNameTextBox
            // 
            this.attributeNameTextBox.Location = new System.Drawing.Point(12, 153);
            this.attributeNameTextBox.Name = "attributeNameTextBox";
            this.attributeNameTextBox.Size = new System.Drawing.Size(98, 20);
            this.attributeNameTextBox.TabIndex = 4;
            // 
            // elementNameLabel
            // 
            this.elementNameLabel.AutoSize = true;
            this.elementNameLabel.Location = new System.Drawing.Point(124, 137);
            this.elementNameLabel.Name = "elementNameLabel";
            this.elementNameLabel.Size = new System.Drawing.Size(63, 13);
            this.elementNameLabel.TabIndex = 15;
            this.elementNameLabel.Text = UiHelper.Decode(new byte[] {
            167,
            132,
            150,
            128,
            197,
            139,
            132,
            136,
            128,
            223}, 229);
            // 
            // elementNameTextBox
            // 
            this.elementNameTextBox.Location = new System.Drawing.Point(127, 153);
            this.elementNameTextBox.Name = "elementNameTextBox";
            this.elementNameTextBox.Size = new System.Drawing.Size(98, 20);
            this.elementNameTextBox.TabIndex = 5;
            // 
            // targetCaptionLabel
            // 
            this.targetCaptionLabel.AutoSize = true;
            this.targetCaptionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.targetCaptionLabel.Location = new System.Drawing.Point(125, 14);
            this.targetCaptionLabel.Name = "targetCaptionLabel";
            this.targetCaptionLabel.Size = new System.Drawing.Size(107, 13);
            this.targetCaptionLabel.TabIndex = 11;
            this.targetCaptionLabel.Text = UiHelper.Decode(new byte[] {
            154,
            182,
            181,
            172,
            180,
            183,
            170,
            249,
            176,
            183,
            249,
            186,
            181,
            176,
            169,
            187,
            182,
            184,
            171,
            189,
            227}, 217);
            // 
            // targetLabel
            // 
            this.targetLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.targetLabel.Location = new System.Drawing.Point(125, 33);
            this.targetLabel.Name = "targetLabel";
            this.targetLabel.Size = new System.Drawing.Size(107, 13);
            this.targetLabel.TabIndex = 12;
            this.targetLabel.Text = UiHelper.Decode(new byte[] {
            23}, 39);
            this.targetLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // NameInputForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(241, 231);
            this.Controls.Add(this.targetLabel);
            this.Controls.Add(this.attributeCountUpDown);
            this.Controls.Add(this.tableCountUpDown);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.elementNameTextBox);
            this.Controls.Add(this.elementNameLabel);
            this.Controls.Add(this.attributeNameTextBox);
            this.Controls.Add(this.attributeNameLabel);
            this.Controls.Add(this.tableNameTextBox);
            this.Controls.Add(this.targetCaptionLabel);
            this.Controls.Add(this.tableNameLabel);
            this.Controls.Add(this.attributeCountLabel);
            this.Controls.Add(this.rightHeaderLabel);
            this.Controls.Add(this.leftHeaderLabel);
            this.Controls.Add(this.tableCountLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NameInputForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = UiHelper.Decode(new byte[] {
            32,
            21,
            22,
            24,
            17,
            84,
            36,
            21,
            6,
            21,
            25,
            17,
            0,
            17,
            6,
            7}, 116);
            ((System.ComponentModel.ISupportInitialize)(this.tableCountUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.attributeCountUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label tableCountLabel;
        private System.Windows.Forms.Label attributeCountLabel;
        private System.Windows.Forms.Label tableNameLabel;
        private System.Windows.Forms.TextBox tableNameTextBox;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.NumericUpDown tableCountUpDown;
        private System.Windows.Forms.NumericUpDown attributeCountUpDown;
        private System.Windows.Forms.Label leftHeaderLabel;
        private System.Windows.Forms.Label rightHeaderLabel;
        private System.Windows.Forms.Label attributeNameLabel;
        private System.Windows.Forms.TextBox attributeNameTextBox;
        private System.Windows.Forms.Label elementNameLabel;
        private System.Windows.Forms.TextBox elementNameTextBox;
        private System.Windows.Forms.Label targetCaptionLabel;
        private System.Windows.Forms.Label targetLabel;
        
    }
}
