/*
 * Shows a fixed-size modal dialog with a message beside the system question icon and Yes, No,
 * Cancel, OK and Abort buttons. Yes, No, OK and Abort each set DialogResult in their click
 * handlers and close the form. Cancel does the same through its DialogResult property, and because
 * it is also the form's CancelButton, Escape gives Cancel as well.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace XmlEditor
{
  public class MessageDialog : Form
  {
    private System.ComponentModel.IContainer components;

    private Label messageLabel;
    private PictureBox iconPictureBox;
    private Button yesButton;
    private Button noButton;
    private Button cancelButton;

    private Button okButton;
    private Button abortButton;

    private ToolTip toolTip;

    public MessageDialog(string message, string caption)
    {
      InitializeComponent();
      messageLabel.Text = message;
      this.Text = caption;

      // The picture box can only shrink to fit the icon. A 32×32 icon in the 48×48 box gives a
      // 32×32 box, while a larger icon leaves the box at 48.
      int iconWidth = SystemIcons.Question.Width;
      int iconHeight = SystemIcons.Question.Height;
      iconPictureBox.Width = Math.Min(iconWidth, iconPictureBox.Width);
      iconPictureBox.Height = Math.Min(iconHeight, iconPictureBox.Height);
      iconPictureBox.Image = SystemIcons.Question.ToBitmap();
    }

    /// <summary>
    /// Builds the OK button's tooltip from each editor's DocumentText, one per line, starting with
    /// the last editor. An empty list sets an empty tooltip.
    /// </summary>
    public void SetDetailsTooltip(System.Collections.Generic.List<XmlGridEditor> editors)
    {
      string tooltipText = "";
      for (int i = editors.Count - 1; i >= 0; i--)
      {
        if (tooltipText.Length > 0) tooltipText += Environment.NewLine;
        tooltipText += editors[i].DocumentText;
      }
      toolTip.SetToolTip(okButton, tooltipText);
    }

    private void YesButton_Click(object sender, EventArgs e)
    {
      DialogResult = System.Windows.Forms.DialogResult.Yes;
      Close();
    }

    private void NoButton_Click(object sender, EventArgs e)
    {
      DialogResult = System.Windows.Forms.DialogResult.No;
      Close();
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
      DialogResult = System.Windows.Forms.DialogResult.OK;
      Close();
    }

    private void AbortButton_Click(object sender, EventArgs e)
    {
      DialogResult = System.Windows.Forms.DialogResult.Abort;
      Close();
    }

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
      messageLabel = new Label();
      iconPictureBox = new PictureBox();
      yesButton = new Button();
      noButton = new Button();
      cancelButton = new Button();
      okButton = new Button();
      abortButton = new Button();
      toolTip = new ToolTip(components);
      ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
      this.SuspendLayout();
      // 
      // messageLabel
      // 
      messageLabel.Location = new System.Drawing.Point(78, 18);
      messageLabel.Name = "messageLabel";
      messageLabel.Size = new System.Drawing.Size(314, 70);
      messageLabel.TabIndex = 5;
      messageLabel.Text = UiHelper.Decode(new byte[] {0x31,0x03,0x14,0x07,0x42,0x04,0x0B,0x0E,0x07},98);
      // 
      // iconPictureBox
      // 
      iconPictureBox.Location = new System.Drawing.Point(18, 18);
      iconPictureBox.Name = "iconPictureBox";
      iconPictureBox.Size = new System.Drawing.Size(48, 48);
      iconPictureBox.TabIndex = 1;
      iconPictureBox.TabStop = false;
      // 
      // yesButton
      // 
      yesButton.Location = new System.Drawing.Point(18, 103);
      yesButton.Name = "yesButton";
      yesButton.Size = new System.Drawing.Size(74, 23);
      yesButton.TabIndex = 3;
      yesButton.Text = UiHelper.Decode(new byte[] {0xe9,0xd5,0xc3},176);
      yesButton.UseVisualStyleBackColor = true;
      yesButton.Click += new EventHandler(YesButton_Click);
      // 
      // noButton
      // 
      noButton.Location = new System.Drawing.Point(98, 103);
      noButton.Name = "noButton";
      noButton.Size = new System.Drawing.Size(74, 23);
      noButton.TabIndex = 4;
      noButton.Text = UiHelper.Decode(new byte[] {0x24,0x05},106);
      noButton.UseVisualStyleBackColor = true;
      noButton.Click += new EventHandler(NoButton_Click);
      // 
      // cancelButton
      // 
      cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      cancelButton.Location = new System.Drawing.Point(178, 103);
      cancelButton.Name = "cancelButton";
      cancelButton.Size = new System.Drawing.Size(74, 23);
      cancelButton.TabIndex = 0;
      cancelButton.Text = UiHelper.Decode(new byte[] {0x96,0xb4,0xbb,0xb6,0xb0,0xb9},213);
      cancelButton.UseVisualStyleBackColor = true;
      // 
      // okButton
      // 
      okButton.Location = new System.Drawing.Point(258, 103);
      okButton.Name = "okButton";
      okButton.Size = new System.Drawing.Size(74, 23);
      okButton.TabIndex = 1;
      okButton.Text = UiHelper.Decode(new byte[] {0x03,0x31,0x26,0x35,0x70,0x31,0x3c,0x3c},80);
      okButton.UseVisualStyleBackColor = true;
      okButton.Click += new EventHandler(OkButton_Click);
      // 
      // abortButton
      // 
      abortButton.Location = new System.Drawing.Point(338, 103);
      abortButton.Name = "abortButton";
      abortButton.Size = new System.Drawing.Size(74, 23);
      abortButton.TabIndex = 2;
      abortButton.Text = UiHelper.Decode(new byte[] {0xbe,0x93,0x89,0x99,0x9b,0x88,0x9e,0xda,0x9b,0x96,0x96},250);
      abortButton.UseVisualStyleBackColor = true;
      abortButton.Click += new EventHandler(AbortButton_Click);
      // 
      // toolTip
      // 
      toolTip.AutoPopDelay = 20000;
      toolTip.InitialDelay = 500;
      toolTip.ReshowDelay = 100;
      // 
      // MessageDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      CancelButton = cancelButton;
      ClientSize = new System.Drawing.Size(431, 140);
      this.Controls.Add(abortButton);
      this.Controls.Add(okButton);
      this.Controls.Add(cancelButton);
      this.Controls.Add(noButton);
      this.Controls.Add(yesButton);
      this.Controls.Add(iconPictureBox);
      this.Controls.Add(messageLabel);
      FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      this.Name = "MessageDialog";
      ShowIcon = false;
      ShowInTaskbar = false;
      StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = UiHelper.Decode(new byte[] {0x74,0x07,0x35,0x22,0x31},84);
      ((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
