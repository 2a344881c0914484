// Stand-in for the licensing library's trial dialog (Infralution.Licensing.Forms.EvaluationDialog),
// which no package registry serves. It holds only the controls that VentityEvaluationDialog lays out.
// It shows a short reminder of its own wording. Continue closes with OK and Exit with Cancel;
// Install License installs nothing.
using System;
using System.Windows.Forms;

namespace Infralution.Licensing.Forms
{
    public class EvaluationDialog : Form
    {
        protected Button continueButton = new Button { Text = "Continue", DialogResult = DialogResult.OK };
        protected Button installLicenseButton = new Button { Text = "Install License", AutoSize = true };
        protected Button exitButton = new Button { Text = "Exit", DialogResult = DialogResult.Cancel };
        protected Label evaluationDaysLabel = new Label { AutoSize = true };
        protected Label messageLabel = new Label
        {
            Location = new System.Drawing.Point(16, 16),
            Text = "This product is in its evaluation period, and a license is needed to go on using it after that period ends."
        };

        public EvaluationDialog()
        {
            Text = "Evaluation Reminder";
            Controls.AddRange(new Control[] { continueButton, installLicenseButton, exitButton, evaluationDaysLabel, messageLabel });
            AcceptButton = continueButton;
            CancelButton = exitButton;
        }
    }
}
