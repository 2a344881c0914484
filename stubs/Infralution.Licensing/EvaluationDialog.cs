// Stand-in for the licensing library's trial dialog (Infralution.Licensing.Forms.EvaluationDialog),
// which no package registry serves. It holds only the controls that VentityEvaluationDialog lays out.
// Continue closes with OK and Exit with Cancel; Install License installs nothing.
using System;
using System.Windows.Forms;

namespace Infralution.Licensing.Forms
{
    public class EvaluationDialog : Form
    {
        protected Button continueButton = new Button { Text = "Continue", DialogResult = DialogResult.OK };
        protected Button installLicenseButton = new Button { Text = "Install License" };
        protected Button exitButton = new Button { Text = "Exit", DialogResult = DialogResult.Cancel };
        protected Label evaluationDaysLabel = new Label { AutoSize = true };
        protected Label messageLabel = new Label();

        public EvaluationDialog()
        {
            Controls.AddRange(new Control[] { continueButton, installLicenseButton, exitButton, evaluationDaysLabel, messageLabel });
            AcceptButton = continueButton;
            CancelButton = exitButton;
        }
    }
}
