/*
 * A fixed-size modal dialog that asks for the first contract month and the number of months of
 * futures to record. The form stores nothing itself: the caller reads dtpFirstExpiry and
 * nudMonthsRecorded after the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Server
{
	/// <summary>
	/// Recorder: first contract month and number of months of the futures to record.
	/// </summary>
	internal class RollInstruments : Form
	{
		/// <summary>
		/// The picker shows only month and year, in the MM-yyyy format. Its Value is still a full
		/// DateTime, so the day part it carries is simply not shown.
		/// </summary>
		internal DateTimePicker	dtpFirstExpiry;
		internal NumericUpDown	nudMonthsRecorded;

		internal RollInstruments()
		{
			Label lblExpiry				= new Label();
			lblExpiry.AutoSize			= true;
			lblExpiry.Location			= new Point(10, 14);
			lblExpiry.Text				= "First expiry";
			dtpFirstExpiry				= new DateTimePicker();
			dtpFirstExpiry.Format		= DateTimePickerFormat.Custom;
			dtpFirstExpiry.CustomFormat	= "MM-yyyy";
			dtpFirstExpiry.Location		= new Point(130, 10);
			dtpFirstExpiry.Width		= 100;

			Label lblMonths				= new Label();
			lblMonths.AutoSize			= true;
			lblMonths.Location			= new Point(10, 46);
			lblMonths.Text				= "Months recorded";
			nudMonthsRecorded			= new NumericUpDown();
			nudMonthsRecorded.Location	= new Point(130, 42);
			// The allowed range is 1 to 12 months, with a default of 3.
			nudMonthsRecorded.Minimum	= 1;
			nudMonthsRecorded.Maximum	= 12;
			nudMonthsRecorded.Value		= 3;

			Button btnOk				= new Button();
			// Because DialogResult is set on both buttons, either one closes the modal dialog with
			// that result without needing a Click handler. AcceptButton and CancelButton below map
			// Enter and Esc to these buttons.
			btnOk.DialogResult			= DialogResult.OK;
			btnOk.Location				= new Point(10, 80);
			btnOk.Text					= "OK";
			Button btnCancel			= new Button();
			btnCancel.DialogResult		= DialogResult.Cancel;
			btnCancel.Location			= new Point(100, 80);
			btnCancel.Text				= "Cancel";

			ClientSize					= new Size(250, 116);
			Controls.AddRange(new Control[] { lblExpiry, dtpFirstExpiry, lblMonths, nudMonthsRecorded, btnOk, btnCancel });
			AcceptButton				= btnOk;
			CancelButton				= btnCancel;
			FormBorderStyle				= FormBorderStyle.FixedDialog;
			MaximizeBox					= MinimizeBox = false;
			StartPosition				= FormStartPosition.CenterParent;
			Text						= "Roll Instruments";
		}
	}
}
