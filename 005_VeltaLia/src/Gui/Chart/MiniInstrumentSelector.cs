using System;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Typing on a chart opens this box with the typed character; Enter changes the chart's
	/// primary series to the instrument of that name, Escape closes it.
	/// </summary>
	public class MiniInstrumentSelector : Form
	{
		private ChartControl	chartControl;
		private TextBox			txtInstrument;

		public MiniInstrumentSelector(ChartControl chartControl, string initialText)
		{
			this.chartControl			= chartControl;
			txtInstrument				= new TextBox();
			txtInstrument.CharacterCasing = CharacterCasing.Upper;
			txtInstrument.Dock			= DockStyle.Fill;
			txtInstrument.Text			= initialText;
			txtInstrument.KeyDown		+= new KeyEventHandler(OnKeyDown);
			Controls.Add(txtInstrument);

			ClientSize					= new Size(160, txtInstrument.PreferredHeight);
			FormBorderStyle				= FormBorderStyle.FixedToolWindow;
			ShowInTaskbar				= false;
			StartPosition				= FormStartPosition.Manual;
			Location					= Cursor.Position;
			Text						= "Instrument";
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			txtInstrument.Focus();
			txtInstrument.SelectionStart = txtInstrument.Text.Length;
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				Close();
			else if (e.KeyCode == Keys.Enter)
			{
				e.Handled = true;
				Instrument instrument = Instrument.GetObject(txtInstrument.Text.Trim());
				if (instrument == null)
				{
					MessageBox.Show("'" + txtInstrument.Text + "' is not a valid instrument.", "Instrument", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				Bars bars = chartControl.GetPrimarySeries();
				if (bars != null && !bars.Instrument.IsEqual(instrument))
					chartControl.ChangeBarsPeriodInstrument(bars, bars.Period, instrument);
				Close();
			}
		}
	}
}
