using VeltaLia.Cbi;
using VeltaLia.Data;
using Xunit;
using Level2 = VeltaLia.Gui.Level2.Level2;
using Level2Control = VeltaLia.Gui.Level2.Level2Control;

namespace VeltaLia.Tests.Gui
{
	public class Level2Tests
	{
		/// <summary>
		/// Level II subscribes to the simulated feed's depth once an instrument is set, and its
		/// book fills with the feed's ten ask rows above ten bid rows, one tick apart, while the
		/// window keeps responding.
		/// </summary>
		[Fact]
		public void ShowsTheDepthRows()
		{
			Ui.Run(() =>
			{
				Instrument instrument = Instrument.GetObject("ES 03-27");
				instrument.MasterInstrument.PriceLevel = 5000;
				Ui.ConnectSimulator();
				Level2 form = new Level2();
				form.Show();
				try
				{
					form.Instrument = instrument;
					MarketDepth depth = Ui.Field<MarketDepth>(Ui.Field<Level2Control>(form, "level2Control1"), "marketDepth");
					Assert.NotNull(depth);
					// several ticks of the feed pass, each replacing the book
					Assert.True(Ui.Until(() => depth.Ask.Count == 10 && depth.Bid.Count == 10, 8000), "depth " + depth.Ask.Count + "/" + depth.Bid.Count);
					lock (depth.Ask)
						lock (depth.Bid)
						{
							Assert.Equal(10, depth.Ask.Count);
							Assert.Equal(10, depth.Bid.Count);
							Assert.True(depth.Ask[0].Price > depth.Bid[0].Price);
							Assert.Equal(0.25, depth.Ask[1].Price - depth.Ask[0].Price, 6);
							Assert.Equal(0.25, depth.Bid[0].Price - depth.Bid[1].Price, 6);
						}
					Assert.Equal("Level II - ES 03-27", form.Text);
					Ui.Capture("level2");
				}
				finally { form.Close(); }
			});
		}
	}
}
