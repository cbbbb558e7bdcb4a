/*
 * Writes recorded market replay data to text files from a small date-range dialog. OnExport picks
 * the first configured connection and asks for a target folder. It then calls Dump on the
 * connection's market data stream for each instrument passed to the constructor, writing one file
 * per instrument named after its full name.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Server
{
	/// <summary>
	/// Recorder: exports the recorded market replay data (level 1) of the instruments for a range
	/// of days to text files, one "&lt;instrument&gt;.txt" a folder (MarketData.Dump).
	/// </summary>
	internal class ExportForm : Form
	{
		private DateTimePicker	dtpFrom;
		private DateTimePicker	dtpTo;
		private ArrayList		instruments;

		internal ExportForm(ArrayList instruments)
		{
			this.instruments		= instruments;

			Label lblFrom			= new Label();
			lblFrom.AutoSize		= true;
			lblFrom.Location		= new Point(10, 14);
			lblFrom.Text			= "From";
			dtpFrom					= new DateTimePicker();
			dtpFrom.Format			= DateTimePickerFormat.Short;
			dtpFrom.Location		= new Point(60, 10);
			dtpFrom.Width			= 110;
			// From starts at yesterday's date. To keeps the picker's own default, the current date
			// and time, whose time part OnExport drops.
			dtpFrom.Value			= DateTime.Now.Date.AddDays(-1);

			Label lblTo				= new Label();
			lblTo.AutoSize			= true;
			lblTo.Location			= new Point(180, 14);
			lblTo.Text				= "To";
			dtpTo					= new DateTimePicker();
			dtpTo.Format			= DateTimePickerFormat.Short;
			dtpTo.Location			= new Point(210, 10);
			dtpTo.Width				= 110;

			Button btnExport		= new Button();
			btnExport.Location		= new Point(10, 46);
			btnExport.Text			= "Export...";
			btnExport.Click			+= new EventHandler(OnExport);
			Button btnClose			= new Button();
			btnClose.DialogResult	= DialogResult.Cancel;
			btnClose.Location		= new Point(100, 46);
			btnClose.Text			= "Close";

			ClientSize				= new Size(330, 82);
			Controls.AddRange(new Control[] { lblFrom, dtpFrom, lblTo, dtpTo, btnExport, btnClose });
			CancelButton			= btnClose;
			FormBorderStyle			= FormBorderStyle.FixedDialog;
			MaximizeBox				= MinimizeBox = false;
			StartPosition			= FormStartPosition.CenterParent;
			Text					= "Export Replay Data";
		}

		private void OnExport(object sender, EventArgs e)
		{
			Connection connection = null;
			// Reads the shared connection list under its lock. Only the first connection is used,
			// whatever the instrument.
			lock (Cbi.Globals.Connections)
				if (Cbi.Globals.Connections.Count > 0)
					connection = Cbi.Globals.Connections[0];
			if (connection == null)
			{
				MessageBox.Show("No connection is configured.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			FolderBrowserDialog folder = new FolderBrowserDialog();
			if (folder.ShowDialog(this) != DialogResult.OK)
				return;

			try
			{
				foreach (Instrument instrument in instruments)
					connection.MarketDataStreams[instrument].Dump(dtpFrom.Value.Date, dtpTo.Value.Date, Path.Combine(folder.SelectedPath, instrument.FullName + ".txt"));
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error on exporting data: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// Closes only after every instrument was dumped. After an error the dialog stays open.
			Close();
		}
	}
}
