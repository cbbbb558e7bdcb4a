/*
 * A fixed dialog wraps an EntryParameters control with OK and Cancel buttons; OK records the
 * internal ok flag as well as setting DialogResult.OK, and Advanced reads and writes the embedded
 * control's own setting directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Gui
{
	/// <summary>
	/// The chart trader's entry parameters dialog: its EntryParameters with OK and Cancel. The
	/// chart trader keeps one instance and shows it again each time; ok tells whether OK closed it.
	/// </summary>
	public class ChartEntryParameters : Form
	{
		private System.ComponentModel.Container	components	= null;
		private Button							btnCancel;
		private Button							btnOk;
		internal EntryParameters				ctrEntryParameters;
		internal Chart.ChartControl				chartControl;
		internal bool							ok;

		public ChartEntryParameters()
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
			this.ctrEntryParameters	= new EntryParameters();
			this.btnOk				= new Button();
			this.btnCancel			= new Button();
			this.SuspendLayout();

			this.ctrEntryParameters.Location	= new Point(8, 8);
			this.ctrEntryParameters.Name		= "ctrEntryParameters";
			this.ctrEntryParameters.TabIndex	= 0;
			this.btnOk.Location					= new Point(50, 156);
			this.btnOk.Size						= new Size(75, 24);
			this.btnOk.TabIndex					= 1;
			this.btnOk.Text						= "OK";
			this.btnOk.Click					+= new EventHandler(OnOkClick);
			this.btnCancel.DialogResult			= DialogResult.Cancel;
			this.btnCancel.Location				= new Point(137, 156);
			this.btnCancel.Size					= new Size(75, 24);
			this.btnCancel.TabIndex				= 2;
			this.btnCancel.Text					= "Cancel";

			this.AcceptButton		= this.btnOk;
			this.CancelButton		= this.btnCancel;
			this.ClientSize			= new Size(220, 188);
			this.Controls.Add(this.ctrEntryParameters);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle	= FormBorderStyle.FixedDialog;
			this.MaximizeBox		= false;
			this.MinimizeBox		= false;
			this.Name				= "ChartEntryParameters";
			this.ShowInTaskbar		= false;
			this.StartPosition		= FormStartPosition.CenterParent;
			this.Text				= "Entry Parameters";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Shows the advanced entry settings (OCO, simulated stop orders).
		/// </summary>
		public bool Advanced
		{
			get { return ctrEntryParameters.Advanced; }
			set { ctrEntryParameters.Advanced = value; }
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			// Nothing in this class sets ok back to false, so when the same instance is shown
			// again it stays true after one OK until the caller resets it.
			ok				= true;
			DialogResult	= DialogResult.OK;
		}
	}
}
