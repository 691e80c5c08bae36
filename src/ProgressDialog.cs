/*
 * Shows a progress bar with elapsed and estimated total time, plus a Cancel button that only
 * raises a flag. The static lastLeft and lastTop remember where any instance was last moved, so
 * later dialogs reopen there instead of centred on the owner. Callers start timing with
 * RestartTimer and then report progress on a 0–100 scale through UpdateProgress. UpdateProgress
 * limits how often the estimate is recalculated and shown.
 */
namespace XmlEditor {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows.Forms;

    public class ProgressDialog : Form {
        /// <summary>
        /// int.MinValue means no instance has been moved yet in this process.
        /// </summary>
        private static int lastLeft = int.MinValue;
        private static int lastTop = int.MinValue;
        private double lastEstimate;
        private int lastProgress;
        private bool cancelled;
        public Stopwatch ElapsedTimer;
        private IContainer components;
        private ProgressBar progressBar;
        private Button cancelButton;
        private Label elapsedTimeLabel;
        private Label elapsedCaptionLabel;
        private Label estimatedCaptionLabel;
        private Label estimatedTimeLabel;

        public ProgressDialog(Form owner, string title, bool visible) {
            InitializeComponent();
            // On first use the dialog is centred on its owner. For example, an owner with Left 100
            // and Width 800, and a dialog Width of 450, gives 100 + 400 − 225 = 275.
            int _value = ((ProgressDialog.lastLeft == int.MinValue)
                        ? ((owner.Left + (owner.Width / 2)) - (Width / 2))
                        : ProgressDialog.lastLeft);
            int top = ((ProgressDialog.lastTop == int.MinValue)
                        ? ((owner.Top + (owner.Height / 2)) - (Height / 2))
                        : ProgressDialog.lastTop);
            this.Owner = owner;
            this.Text = title;
            this.cancelled = false;
            elapsedTimeLabel.Text = "";
            estimatedTimeLabel.Text = "";
            // This far-off starting value guarantees that the first computed estimate differs by
            // at least 1000 ms and is displayed.
            lastEstimate = -100000.0;
            lastProgress = 0;
            this.Visible = visible;
            this.Left = _value;
            this.Top = top;
            this.Visible = false;
            // The handler is attached only after the initial placement, so setting Left and Top
            // above does not overwrite the remembered position.
            this.Move += ProgressDialog_Move;
            this.ElapsedTimer = new Stopwatch();
        }

        private void ProgressDialog_Move(object sender, EventArgs e) {
            ProgressDialog.lastLeft = this.Left;
            ProgressDialog.lastTop = this.Top;
        }

        public void SetStep(int step) {
            progressBar.Step = step;
        }

        public void UpdateProgress(int progress) {
            double elapsedMs;
            int oldMaximum = progressBar.Maximum;
            // Going briefly to progress + 1 and back makes the final change a decrease. The
            // visual-styles bar draws a decrease at once instead of animating the fill. progress
            // must lie within 0..Maximum, or setting Value throws.
            progressBar.Maximum = (oldMaximum + 1);
            progressBar.Value = (progress + 1);
            progressBar.Maximum = oldMaximum;
            progressBar.Value = progress;
            progressBar.Invalidate();
            elapsedMs = ElapsedTimer.ElapsedMilliseconds;
            elapsedTimeLabel.Text = (UiHelper.FormatTimeSpan(TimeSpan.FromMilliseconds(elapsedMs)) + " s");
            int delta = Math.Abs((lastProgress - progress));
            // The estimate is recalculated only after a change of at least 5 points, or 2 points
            // once progress is 50 or more. For example, 50 to 52 updates, but 10 to 13 does not.
            // lastProgress is left unchanged when skipped, so small steps add up.
            if ((((progress >= 50) 
                        && (delta >= 2)) || (delta >= 5))) {
                // estimate = elapsed × 100 / progress; for example, 30000 ms at 25 gives 120000
                // ms. At 0 the factor is 0, so the estimate is 0.
                double factor = (progress == 0) ? (0) : (100d / progress);
                double estimate = (elapsedMs * factor);
                // The label changes only when the new estimate is at least one second away from
                // the last one shown.
                if ((Math.Abs((lastEstimate - estimate)) >= 1000.0)) {
                    estimatedTimeLabel.Text = (UiHelper.FormatTimeSpan(TimeSpan.FromMilliseconds(estimate)) + " s");
                    lastEstimate = estimate;
                }
                lastProgress = progress;
            }
        }

        public bool Cancelled {
            get {
                return this.cancelled;
            }
            internal set {
                this.cancelled = value;
            }
        }

        /// <summary>
        /// Resets the estimate state so the next UpdateProgress behaves like the first.
        /// </summary>
        public void RestartTimer() {
            this.ElapsedTimer.Reset();
            this.ElapsedTimer.Start();
            lastEstimate = -100000.0;
            lastProgress = 0;
        }

        /// <summary>
        /// Does not close the dialog; the running work has to poll Cancelled and stop on its own.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e) {
            cancelled = true;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.cancelButton = new System.Windows.Forms.Button();
            this.elapsedTimeLabel = new System.Windows.Forms.Label();
            this.elapsedCaptionLabel = new System.Windows.Forms.Label();
            this.estimatedCaptionLabel = new System.Windows.Forms.Label();
            this.estimatedTimeLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(37, 58);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(386, 23);
            this.progressBar.TabIndex = 0;
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(182, 90);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(97, 27);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = UiHelper.Decode(new byte[] {207, 237, 226, 239, 233, 224}, 140);
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // elapsedTimeLabel
            // 
            this.elapsedTimeLabel.AutoSize = true;
            this.elapsedTimeLabel.Location = new System.Drawing.Point(201, 35);
            this.elapsedTimeLabel.Name = "elapsedTimeLabel";
            this.elapsedTimeLabel.Size = new System.Drawing.Size(13, 13);
            this.elapsedTimeLabel.TabIndex = 2;
            this.elapsedTimeLabel.Text = UiHelper.Decode(new byte[] {64}, 112);
            // 
            // elapsedCaptionLabel
            // 
            this.elapsedCaptionLabel.AutoSize = true;
            this.elapsedCaptionLabel.Location = new System.Drawing.Point(111, 35);
            this.elapsedCaptionLabel.Name = "elapsedCaptionLabel";
            this.elapsedCaptionLabel.Size = new System.Drawing.Size(70, 13);
            this.elapsedCaptionLabel.TabIndex = 2;
            this.elapsedCaptionLabel.Text = UiHelper.Decode(new byte[] {182, 159, 146, 131, 128, 150, 151, 211, 135, 154, 158, 150, 201}, 243);
            // 
            // estimatedCaptionLabel
            // 
            this.estimatedCaptionLabel.AutoSize = true;
            this.estimatedCaptionLabel.Location = new System.Drawing.Point(111, 12);
            this.estimatedCaptionLabel.Name = "estimatedCaptionLabel";
            this.estimatedCaptionLabel.Size = new System.Drawing.Size(78, 13);
            this.estimatedCaptionLabel.TabIndex = 2;
            this.estimatedCaptionLabel.Text = UiHelper.Decode(new byte[] {203, 253, 250, 231, 227, 239, 250, 235, 234, 174, 250, 231, 227, 235, 180}, 142);
            // 
            // estimatedTimeLabel
            // 
            this.estimatedTimeLabel.AutoSize = true;
            this.estimatedTimeLabel.Location = new System.Drawing.Point(201, 12);
            this.estimatedTimeLabel.Name = "estimatedTimeLabel";
            this.estimatedTimeLabel.Size = new System.Drawing.Size(13, 13);
            this.estimatedTimeLabel.TabIndex = 2;
            this.estimatedTimeLabel.Text = UiHelper.Decode(new byte[] {198}, 246);
            // 
            // ProgressDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(437, 128);
            this.ControlBox = false;
            this.Controls.Add(this.estimatedCaptionLabel);
            this.Controls.Add(this.elapsedCaptionLabel);
            this.Controls.Add(this.estimatedTimeLabel);
            this.Controls.Add(this.elapsedTimeLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.progressBar);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ProgressDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = UiHelper.Decode(new byte[] {153}, 198);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
