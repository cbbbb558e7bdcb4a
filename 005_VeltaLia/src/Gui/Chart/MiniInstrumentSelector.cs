using System;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Typing on a chart opens this box with the typed character; Enter hands the typed text to
	/// the chart, which changes to that instrument (or period), Escape closes it.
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
				// the chart takes the typed text as its instrument selectors give it (an instrument,
				// a period or both, "+" for a new series) and tells of a name that is none
				chartControl.OnInstrumentSelect(txtInstrument, EventArgs.Empty);
				Close();
			}
		}
	}
}
