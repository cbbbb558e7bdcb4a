/*
 * Builds a fixed e-mail form in code and returns the user's entries through the internal text
 * boxes. The caller reads txtFrom, txtTo, txtSubject and txtMessage after ShowDialog returns
 * DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The e-mail dialog of the chart's and the grids' "Email Image": from, to, subject and
	/// message; the caller sends on OK.
	/// </summary>
	public class MailTo : Form
	{
		internal TextBox	txtFrom;
		internal TextBox	txtTo;
		internal TextBox	txtSubject;
		internal TextBox	txtMessage;
		private Button		btnOk;
		private Button		btnCancel;

		public MailTo()
		{
			txtFrom		= new TextBox();
			txtTo		= new TextBox();
			txtSubject	= new TextBox();
			txtMessage	= new TextBox();
			btnOk		= new Button();
			btnCancel	= new Button();
			// Layout is held off while the controls are added and placed, until ResumeLayout runs
			// at the end.
			SuspendLayout();

			string[]	labels	= new string[] { "From", "To", "Subject" };
			TextBox[]	boxes	= new TextBox[] { txtFrom, txtTo, txtSubject };
			// Rows are 28 pixels apart and each label sits 3 pixels lower than its box so the
			// texts line up: row 2 puts the label at y 67 and the box at y 64.
			for (int i = 0; i < labels.Length; i++)
			{
				Label label		= new Label();
				label.Text		= labels[i];
				label.Location	= new Point(8, 11 + 28 * i);
				label.Size		= new Size(60, 20);
				boxes[i].Location	= new Point(72, 8 + 28 * i);
				boxes[i].Size		= new Size(320, 20);
				Controls.Add(label);
				Controls.Add(boxes[i]);
			}
			txtMessage.Multiline	= true;
			txtMessage.ScrollBars	= ScrollBars.Vertical;
			txtMessage.Location		= new Point(8, 92);
			txtMessage.Size			= new Size(384, 150);
			btnOk.Text				= "Send";
			btnOk.Location			= new Point(236, 252);
			// Send has no DialogResult of its own, so the dialog closes with OK only when OnOk
			// accepts the input.
			btnOk.Click				+= new EventHandler(OnOk);
			btnCancel.Text			= "Cancel";
			btnCancel.DialogResult	= DialogResult.Cancel;
			btnCancel.Location		= new Point(317, 252);
			Controls.AddRange(new Control[] { txtMessage, btnOk, btnCancel });

			// Enter goes to OnOk and Escape to Cancel.
			AcceptButton		= btnOk;
			CancelButton		= btnCancel;
			ClientSize			= new Size(400, 284);
			FormBorderStyle		= FormBorderStyle.FixedDialog;
			MaximizeBox			= false;
			MinimizeBox			= false;
			ShowInTaskbar		= false;
			StartPosition		= FormStartPosition.CenterParent;
			Text				= "Email";
			ResumeLayout(false);
		}

		/// <summary>A mail needs a sender and a recipient.</summary>
		private void OnOk(object sender, EventArgs e)
		{
			// Only emptiness after trimming is checked here, so an entry of spaces alone counts as
			// blank and keeps the dialog open.
			if (txtFrom.Text.Trim().Length == 0 || txtTo.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please enter a sender and a recipient e-mail address.", "Email", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
