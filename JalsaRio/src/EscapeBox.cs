/*
 * Shows a modal prompt for one line of text. The static SDEscapeBox builds a new EscapeBox, adds a
 * label, a text box filled from value, and OK/Cancel buttons. Enter and Escape map to those
 * buttons. It shows the form modally, writes the text back through the ref parameter, and returns
 * the button's result. The text is copied back whatever the result, so callers should check the
 * DialogResult before using value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JalsaRio
{
	// Variation on 'InputBox' - Allows the user to input text
	// SEE: http://www.codeproject.com/cs/miscctrl/Inputbox.asp
	public class EscapeBox : Form
	{
		public EscapeBox()
		{
			InitializeComponent();
		}
		public static DialogResult SDEscapeBox(string title, string promptText, ref string value)
		{
			Form form = new EscapeBox();
			Label lblPrompt = new Label();
			TextBox txtBox = new TextBox();
			Button btnOK = new Button();
			Button btnCancel = new Button();

			form.Text = title;
			lblPrompt.Text = promptText;
			txtBox.Text = value;
			btnOK.Text = "OK";
			btnCancel.Text = "Cancel";
			btnOK.DialogResult = DialogResult.OK;
			btnCancel.DialogResult = DialogResult.Cancel;

			lblPrompt.SetBounds(9, 20, 372, 13);
			txtBox.SetBounds(12, 36, 372, 20);
			btnOK.SetBounds(228, 72, 75, 23);
			btnCancel.SetBounds(309, 72, 75, 23);
			lblPrompt.AutoSize = true;
			txtBox.Anchor = txtBox.Anchor | AnchorStyles.Right;
			btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			form.ClientSize = new System.Drawing.Size(396, 107);
			form.Controls.AddRange(new Control[] { lblPrompt, txtBox, btnOK, btnCancel });
			// Widens the form to fit a long prompt, for example a label ending at x=450 gives a
			// width of 460, with 300 as the floor.
			form.ClientSize = new System.Drawing.Size(Math.Max(300, lblPrompt.Right + 10), form.ClientSize.Height);
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.StartPosition = FormStartPosition.CenterScreen;
			form.MinimizeBox = false;
			form.MaximizeBox = false;
			form.AcceptButton = btnOK;
			form.CancelButton = btnCancel;

			DialogResult dialogResult = form.ShowDialog();
			// Read before Dispose, since disposing the form disposes the text box too. On Cancel
			// this still copies back any edits.
			value = txtBox.Text;
			form.Dispose();
			return dialogResult;
		}
		
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// EscapeBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(300, 107);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EscapeBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "EscapeBox";
			this.ResumeLayout(false);

		}
	}
}
