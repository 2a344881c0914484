/*
 * Adapts the licensing library's evaluation dialog. Its layout setup moves the inherited buttons
 * and message label and hides the evaluation-days label. OnLoad adds a clickable label whose text
 * is opened with Process.Start when it is clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VentityGlobals;

namespace VentityGlobals
{
    public class VentityEvaluationDialog : Infralution.Licensing.Forms.EvaluationDialog
    {
        /// <summary>
        /// Created only in OnLoad, so it is null until the form loads.
        /// </summary>
        private Label urlLabel;

        public VentityEvaluationDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each repositioned control is moved to child index 0, which puts it at the front of the
        /// z-order. Layout is suspended during the changes and performed once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // continueButton
            // 
            this.continueButton.Location = new System.Drawing.Point(228, 162);
            // 
            // installLicenseButton
            // 
            this.installLicenseButton.Location = new System.Drawing.Point(53, 162);
            // 
            // exitButton
            // 
            this.exitButton.Location = new System.Drawing.Point(403, 162);
            // 
            // evaluationDaysLabel
            // 
            this.evaluationDaysLabel.Location = new System.Drawing.Point(16, 129);
            this.evaluationDaysLabel.Visible = false;
            // 
            // messageLabel
            // 
            this.messageLabel.Size = new System.Drawing.Size(527, 77);

            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.ClientSize = new System.Drawing.Size(608, 214);
            this.Name = "VentityEvaluationDialog";
            this.Controls.SetChildIndex(this.continueButton, 0);
            this.Controls.SetChildIndex(this.installLicenseButton, 0);
            this.Controls.SetChildIndex(this.exitButton, 0);
            this.Controls.SetChildIndex(this.evaluationDaysLabel, 0);
            this.Controls.SetChildIndex(this.messageLabel, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private void urlLabel_Click(object sender, System.EventArgs e)
        {
            // The label's text is the target, so changing the text changes what is opened.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(urlLabel.Text));
        }
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            this.urlLabel = new System.Windows.Forms.Label();
            this.urlLabel.AutoSize = true;
            this.urlLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.urlLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.urlLabel.ForeColor = System.Drawing.Color.MediumBlue;
            this.urlLabel.Location = new System.Drawing.Point(249, 99);
            this.urlLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.urlLabel.Name = "urlLabel";
            this.urlLabel.Size = new System.Drawing.Size(111, 17);
            this.urlLabel.TabIndex = 8;
            this.urlLabel.Text = "https://vendor.example/";
            // This second Location replaces the one set above, so the label ends at (187, 120).
            this.urlLabel.Location = new System.Drawing.Point(187, 120);
            this.urlLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.urlLabel.Click += new System.EventHandler(this.urlLabel_Click);
            this.Controls.Add(this.urlLabel);
            this.Controls.SetChildIndex(this.urlLabel, 0);
        }
    }
}
