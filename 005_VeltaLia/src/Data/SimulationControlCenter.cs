using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Data
{
	/// <summary>
	/// Window of the simulated data feed: the trend slider SimulationAdapter reads (Value 0..100;
	/// 50 moves prices up and down alike, 100 only up, 0 only down).
	/// </summary>
	public class SimulationControlCenter : Form
	{
		private TrackBar	trkTrend;
		private int			value			= 50;

		public SimulationControlCenter()
		{
			Label label			= new Label();
			label.AutoSize		= true;
			label.Location		= new Point(10, 12);
			label.Text			= "Trend";

			trkTrend			= new TrackBar();
			trkTrend.Location	= new Point(60, 8);
			trkTrend.Width		= 220;
			trkTrend.Minimum	= 0;
			trkTrend.Maximum	= 100;
			trkTrend.TickFrequency = 10;
			trkTrend.Value		= value;
			trkTrend.ValueChanged += new EventHandler(OnTrendChanged);

			ClientSize			= new Size(290, 60);
			Controls.Add(label);
			Controls.Add(trkTrend);
			FormBorderStyle		= FormBorderStyle.FixedToolWindow;
			Name				= "SimulationControlCenter";
			ShowInTaskbar		= false;
			Text				= "Simulated Data Feed";
			FormClosing			+= new FormClosingEventHandler(OnFormClosing);
		}

		/// <summary>
		/// Closing only hides the window; the feed keeps it while connected.
		/// </summary>
		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}

		private void OnTrendChanged(object sender, EventArgs e)
		{
			value = trkTrend.Value;
		}

		/// <summary>Trend 0..100, read by the feed's timer thread</summary>
		public int Value
		{
			get { return value; }
			set { trkTrend.Value = Math.Max(0, Math.Min(100, value)); }
		}
	}
}
