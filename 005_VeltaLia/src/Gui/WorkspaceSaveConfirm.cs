using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Asks on exit whether to save a workspace (lblText names it): Yes saves it, Yes to all
	/// (OK) saves it and every one after, No skips it, No to all (Abort) skips it and every one
	/// after, Cancel stops the exit.
	/// </summary>
	public class WorkspaceSaveConfirm : Form
	{
		private System.ComponentModel.Container	components	= null;
		private Button							btnCancel;
		private Button							btnNo;
		private Button							btnNoToAll;
		private Button							btnYes;
		private Button							btnYesToAll;
		internal Label							lblText;

		public WorkspaceSaveConfirm()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblText		= new Label();
			this.btnYes			= new Button();
			this.btnYesToAll	= new Button();
			this.btnNo			= new Button();
			this.btnNoToAll		= new Button();
			this.btnCancel		= new Button();
			this.SuspendLayout();

			this.lblText.Location	= new Point(12, 12);
			this.lblText.Size		= new Size(416, 40);
			this.lblText.TextAlign	= ContentAlignment.MiddleLeft;
			Button[]		buttons	= new Button[]		{ btnYes, btnYesToAll, btnNo, btnNoToAll, btnCancel };
			string[]		texts	= new string[]		{ "&Yes", "Yes to &all", "&No", "N&o to all", "Cancel" };
			DialogResult[]	results	= new DialogResult[]	{ DialogResult.Yes, DialogResult.OK, DialogResult.No, DialogResult.Abort, DialogResult.Cancel };
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].DialogResult	= results[i];
				buttons[i].Location		= new Point(12 + i * 84, 60);
				buttons[i].Size			= new Size(80, 24);
				buttons[i].TabIndex		= i;
				buttons[i].Text			= texts[i];
			}

			this.AcceptButton		= this.btnYes;
			this.CancelButton		= this.btnCancel;
			this.ClientSize			= new Size(440, 92);
			this.Controls.Add(this.lblText);
			this.Controls.AddRange(buttons);
			this.FormBorderStyle	= FormBorderStyle.FixedDialog;
			this.MaximizeBox		= false;
			this.MinimizeBox		= false;
			this.Name				= "WorkspaceSaveConfirm";
			this.ShowInTaskbar		= false;
			this.StartPosition		= FormStartPosition.CenterScreen;
			this.Text				= "Save Workspace";
			this.ResumeLayout(false);
		}
	}
}
