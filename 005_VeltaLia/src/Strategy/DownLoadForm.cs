/*
 * Lets the user pick a period type (day, minute or tick) and a date range, then calls Bars.GetBars
 * for each entry in instruments, one after another on the UI thread. The returned bars are only
 * disposed, not kept. lblStatus shows progress during the run and the count of successes at the
 * end. An instrument that throws is logged and skipped, and the loop moves on to the next one.
 */
#region Using declarations
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// Downloads historical data for the instruments given: for each, the bars of the chosen
	/// period type between the dates are requested again from the provider and stored.
	/// </summary>
	public class DownLoadForm : Form
	{
		private Button			btnCancel;
		private Button			btnStart;
		private ComboBox		cboPeriodType;
		private DateTimePicker	dtpFrom;
		private DateTimePicker	dtpTo;
		private Label			lblStatus;
		/// <summary>
		/// The caller fills this list before Start is clicked, and every item must be an
		/// Instrument, because OnStart casts each one.
		/// </summary>
		internal IList			instruments		= new ArrayList();

		public DownLoadForm()
		{
			cboPeriodType	= new ComboBox();
			dtpFrom			= new DateTimePicker();
			dtpTo			= new DateTimePicker();
			lblStatus		= new Label();
			btnStart		= new Button();
			btnCancel		= new Button();

			cboPeriodType.DropDownStyle = ComboBoxStyle.DropDownList;
			cboPeriodType.Items.AddRange(new object[] { PeriodType.Day, PeriodType.Minute, PeriodType.Tick });
			cboPeriodType.SelectedIndex = 0;
			cboPeriodType.Location	= new Point(100, 10);
			dtpFrom.Location		= new Point(100, 40);
			// The default range is the last 30 days up to today, with both ends at midnight.
			dtpFrom.Value			= DateTime.Now.Date.AddDays(-30);
			dtpTo.Location			= new Point(100, 70);
			dtpTo.Value				= DateTime.Now.Date;
			lblStatus.Location		= new Point(10, 104);
			lblStatus.Size			= new Size(300, 40);
			btnStart.Text			= "Start";
			btnStart.Location		= new Point(150, 150);
			btnStart.Click			+= new EventHandler(OnStart);
			btnCancel.Text			= "Close";
			btnCancel.Location		= new Point(230, 150);
			btnCancel.DialogResult	= DialogResult.Cancel;

			Label lblType = new Label();
			lblType.Text = "Data type";
			lblType.Location = new Point(10, 13);
			Label lblFrom = new Label();
			lblFrom.Text = "From";
			lblFrom.Location = new Point(10, 43);
			Label lblTo = new Label();
			lblTo.Text = "To";
			lblTo.Location = new Point(10, 73);

			Controls.AddRange(new Control[] { lblType, cboPeriodType, lblFrom, dtpFrom, lblTo, dtpTo, lblStatus, btnStart, btnCancel });
			CancelButton	= btnCancel;
			ClientSize		= new Size(320, 184);
			FormBorderStyle	= FormBorderStyle.FixedToolWindow;
			StartPosition	= FormStartPosition.CenterParent;
			Text			= "Download Historical Data";
		}

		private void OnStart(object sender, EventArgs e)
		{
			// Only the date parts are compared, so a range of a single day passes this check.
			if (dtpFrom.Value.Date > dtpTo.Value.Date)
			{
				MessageBox.Show("The start date must not be after the end date.", "Download", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Start stays disabled during the loop because the DoEvents call below lets clicks
			// through, and a second click could otherwise begin another run.
			btnStart.Enabled = false;
			// One period of the selected type, with value 1, on Last market data; the same period
			// is used for every instrument.
			Period	period	= new Period((PeriodType) cboPeriodType.SelectedItem, 1, MarketDataType.Last);
			int		done	= 0;
			foreach (Instrument instrument in instruments)
			{
				lblStatus.Text = "Downloading " + instrument.FullName + " (" + (done + 1) + "/" + instruments.Count + ")...";
				// Repaints the status text before the blocking GetBars call, so the user sees
				// which instrument is being fetched.
				Application.DoEvents();
				try
				{
					Bars bars = Bars.GetBars(instrument, period, dtpFrom.Value.Date, dtpTo.Value.Date, Bars.GetSession(instrument, string.Empty), Bars.SplitAdjust, Bars.DividendAdjust, true, false);
					if (bars != null)
						bars.Dispose();
					// done counts only successes. For example, with 5 instruments and one failure,
					// the final text reads "Downloaded 4 of 5 instruments."
					done++;
				}
				catch (Exception ex)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Download of '" + instrument.FullName + "' failed: " + ex.Message, LogLevel.Error));
				}
			}
			lblStatus.Text = "Downloaded " + done + " of " + instruments.Count + " instruments.";
			btnStart.Enabled = true;
		}
	}
}
