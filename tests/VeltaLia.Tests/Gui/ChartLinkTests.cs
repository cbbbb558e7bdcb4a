using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Tests.Start;
using Xunit;
using Level2 = VeltaLia.Gui.Level2.Level2;
using Level2Control = VeltaLia.Gui.Level2.Level2Control;

namespace VeltaLia.Tests.Gui
{
	public class ChartLinkTests
	{
		/// <summary>
		/// A chart and a Level II window linked red by their link buttons: an instrument chosen in
		/// Level II's Instruments menu switches the chart's series to it, and one typed on the chart
		/// switches Level II.
		/// </summary>
		[Fact]
		public void LinkedChartFollowsLevel2()
		{
			ProgramStart.Run(() =>
			{
				ChartForm form = ChartTests.Open("ES 03-27", 5000, new Period(PeriodType.Tick, 1, MarketDataType.Last), 3);
				Level2 level2 = new Level2();
				level2.Show();
				level2.Instrument = form.Instrument;
				// each window's link button, its palette's red
				foreach (Form window in new Form[] { form, level2 })
				{
					LinkButton link = Ui.Field<LinkButton>(window, "linkButton");
					link.PanelVisible = true;
					((Button) Ui.Field<LinkButtonForm>(link, "panelForm").Controls[1]).PerformClick();
				}
				Level2Control control = Ui.Field<Level2Control>(level2, "level2Control1");
				ToolStripMenuItem item = null;
				foreach (DictionaryEntry entry in Ui.Field<Hashtable>(control, "menu2Instrument"))
					if (((Instrument) entry.Value).FullName != "ES 03-27")
						item = (ToolStripMenuItem) entry.Key;
				Assert.NotNull(item);
				item.PerformClick();
				ChartControl chart = form.ChartControl;
				Assert.True(Ui.Until(() => chart.BarsArray.Length == 1 && chart.BarsArray[0].Instrument.FullName == item.Text, 20000), "chart on " + chart.BarsArray[0].Instrument.FullName + ", not " + item.Text);
				Assert.Equal("Chart - " + item.Text, form.Text);
				// and back: an instrument typed on the chart reaches Level II
				MiniInstrumentSelector box = new MiniInstrumentSelector(chart, "ES 03-27");
				typeof(MiniInstrumentSelector).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(object), typeof(KeyEventArgs) }, null).Invoke(box, new object[] { Ui.Field<TextBox>(box, "txtInstrument"), new KeyEventArgs(Keys.Enter) });
				Assert.True(Ui.Until(() => level2.Instrument.FullName == "ES 03-27", 20000), "Level II on " + level2.Instrument.FullName);
				level2.Close();
				form.Close();
			});
		}
	}
}
