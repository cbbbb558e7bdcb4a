/*
 * Shows Time & Sales for a simulated instrument and checks, through the form's private pointer and
 * row array, that the newest listed row is a trade near the start price.
 */
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using TimeAndSales = VeltaLia.Gui.TimeAndSales.TimeAndSales;
using Xunit;

namespace VeltaLia.Tests.Gui
{
	public class MarketDataScreenTests
	{
		/// <summary>
		/// Prices the instrument before connecting, so the feed starts it at priceLevel.
		/// </summary>
		private static Instrument Simulated(string name, double priceLevel)
		{
			Instrument instrument = Instrument.GetObject(name);
			instrument.MasterInstrument.PriceLevel = priceLevel;
			Ui.ConnectSimulator();
			return instrument;
		}

		/// <summary>Time &amp; Sales lists the simulated feed's trades as they print.</summary>
		[Fact]
		public void TimeAndSalesListsTrades()
		{
			Ui.Run(() =>
			{
				Instrument instrument = Simulated("ES 03-27", 5000);
				TimeAndSales form = new TimeAndSales();
				form.Show();
				form.Instrument = instrument;
				// At least two trades must have been listed within 8 seconds; the row at pointer
				// is the one checked.
				Assert.True(Ui.Until(() => Ui.Field<int>(form, "pointer") >= 2, 8000), "trades");
				System.Array rows = Ui.Field<System.Array>(form, "rows");
				MarketDataEventArgs trade = Ui.Field<MarketDataEventArgs>(rows.GetValue(Ui.Field<int>(form, "pointer")), "Evt");
				Assert.Equal(MarketDataType.Last, trade.MarketDataType);
				Assert.InRange(trade.Price, 4900, 5100);
				Ui.Capture("timeandsales");
				form.Close();
			});
		}
	}
}
