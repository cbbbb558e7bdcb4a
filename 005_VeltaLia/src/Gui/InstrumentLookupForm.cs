/*
 * Wraps InstrumentLookup with OK and Cancel. OK and a double click share one handler, which closes
 * the dialog only when an instrument is selected. Any close other than OK clears the selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Gui
{
	/// <summary>
	/// The instrument lookup as a dialog: after OK (or a double click in the list)
	/// InstrumentLookup.MasterInstrument is the one chosen; after Cancel it is null.
	/// </summary>
	public class InstrumentLookupForm : Form
	{
		private System.ComponentModel.Container	components	= null;
		private Button							btnCancel;
		private Button							btnOk;
		private InstrumentLookup				instrumentLookup;

		public InstrumentLookupForm()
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
			this.instrumentLookup	= new InstrumentLookup();
			this.btnOk				= new Button();
			this.btnCancel			= new Button();
			this.SuspendLayout();

			this.instrumentLookup.Location	= new Point(8, 8);
			this.instrumentLookup.TabIndex	= 0;
			this.instrumentLookup.MasterInstrumentActivated += new EventHandler(OnOkClick);
			this.btnOk.Location				= new Point(192, 244);
			this.btnOk.Size					= new Size(75, 24);
			this.btnOk.TabIndex				= 1;
			this.btnOk.Text					= "OK";
			this.btnOk.Click				+= new EventHandler(OnOkClick);
			this.btnCancel.DialogResult		= DialogResult.Cancel;
			this.btnCancel.Location			= new Point(273, 244);
			this.btnCancel.Size				= new Size(75, 24);
			this.btnCancel.TabIndex			= 2;
			this.btnCancel.Text				= "Cancel";

			this.CancelButton		= this.btnCancel;
			this.ClientSize			= new Size(356, 276);
			this.Controls.Add(this.instrumentLookup);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle	= FormBorderStyle.FixedDialog;
			this.MaximizeBox		= false;
			this.MinimizeBox		= false;
			this.Name				= "InstrumentLookupForm";
			this.ShowInTaskbar		= false;
			this.StartPosition		= FormStartPosition.CenterParent;
			this.Text				= "Instrument Lookup";
			this.ResumeLayout(false);
		}

		public InstrumentLookup InstrumentLookup
		{
			get { return instrumentLookup; }
		}

		public void RemoveOptionInstrumentType()
		{
			instrumentLookup.RemoveOptionInstrumentType();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Clearing the selection on every other result makes MasterInstrument null after
			// Cancel or the close box.
			if (DialogResult != DialogResult.OK)
				instrumentLookup.ClearSelection();
			base.OnFormClosed(e);
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			if (instrumentLookup.MasterInstrument != null)
				DialogResult = DialogResult.OK;
		}
	}
}
