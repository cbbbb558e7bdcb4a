/*
 * Builds the header text lines of a chart panel from its indicators and from those strategies
 * whose bars display text matches one of the panel's bars, falling back to the type name once a
 * ToString call has thrown. It also records the first bars series' count, last bar time and last
 * volume when a reload wait begins, and works out the height reserved for the x axis.
 */
#region Using declarations
using System;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui.Chart
{
	#region ChartPanel
	/// <summary>
	/// The ChartPanel control. Contains a panel of a ChartControl object.
	/// </summary>
	internal partial class ChartPanel
	{
		// used for building header
		internal void UpdateHeaders()
		{
			// for each indicator, update the header
			indicatorHeaders.Clear();
			foreach (IndicatorBase indicator in indicators)
			{				
				// A flagged indicator gets its type name, and ToString is not called again here.
				if (indicator.hadException)
					indicatorHeaders.Add(indicator.GetType().Name);
				else
				{
					try 
					{
						// An indicator with an empty Name still adds an empty entry, so every
						// indicator adds exactly one header line.
						indicatorHeaders.Add(indicator.Name.Length > 0 ? indicator.ToString() : string.Empty);
					}
					catch (Exception ex)
					{
						indicator.hadException = true;
						indicatorHeaders.Add(indicator.GetType().Name);
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on building panel header for indicator '"+indicator.GetType().Name+"'. Please check the 'ToString' method: " + ex.Message, LogLevel.Error));
					}
				}
			}

			// for each strategy, update the header
			strategyHeaders.Clear();
			foreach (StrategyBase strategy in chartControl.Strategies)
			{
				// Only strategies on one of this panel's bars series, matched by display text, get
				// a header here.
				bool found = false;
				foreach (Bars bars in barsArray)
					if (bars.DisplayText == strategy.BarsDisplayText)
						found = true;
				if (!found) 
					continue;
				if (strategy.hadException)
					strategyHeaders.Add("(D) " + strategy.GetType().Name);
				else
				{
					try
					{
						string strategyDescription = strategy.ToString();
						// Blank descriptions and ones starting with '(' add no line, so
						// strategyHeaders can be shorter than the matched strategies; disabled
						// ones get a "(D) " prefix.
						if (strategyDescription.Trim().Length > 0 && strategyDescription.Trim()[0] != '(')
							strategyHeaders.Add((strategy.Enabled ? string.Empty : "(D) ") + strategyDescription);
					}
					catch (Exception ex)
					{
						strategy.hadException = true;
						strategyHeaders.Add(strategy.GetType().Name);
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on building panel header for strategy '" + strategy.GetType().Name + "'. Please check the 'ToString' method: " + ex.Message, LogLevel.Error));
					}										
				}
			}
		}
		
		// waitForReloadComplete
		public bool WaitingForReloadComplete
		{
			set 
			{ 
				// With no bars loaded nothing is recorded, but the counter and flag below still
				// change.
				if (barsArray.Length > 0)
				{
					// historical data is being loaded
					// remember amount of bars
					if (value == true)
					{
						Bars bars = barsArray[0];
   						oldBarsCount = bars.Count;
						if (bars.Count > 0)
						{
							// remember also the last bar timestamp and volume
							// could be that historic reload brought us the same amount of bars back because of low maxbarsback
							oldLastBarTimestamp = bars.GetTime(bars.Count-1);
							oldLastBarVolume = bars.GetVolume(bars.Count-1);
						}
					}
				}
				Globals.LoadingUICounter++;
				waitingForReloadComplete = value;
			}
		}
		
        internal int XAxisOffset
        {
            get
            {
                // A panel with bars reserves tickLength plus one and a half text heights, e.g. 5
                // and 12 give (int)(5 + 18) = 23 pixels; an indicator-only panel gets the same
                // only if it is the last panel or is maximized, otherwise 0.
                if (this.chartControl != null && this.barsArray.Length > 0)
                    return (int)(chartControl.tickLength + 1.5 * chartControl.textHeight);
                else if (this.chartControl != null && this.indicators.Length > 0)
                    if (chartControl.GetPanelIdx(indicators[0]) == chartControl.Panels.Length - 1 || chartControl.GetPanelIdx(indicators[0]) < chartControl.Panels.Length && chartControl.Panels[chartControl.GetPanelIdx(indicators[0])].PanelData.Maximized)
                        return (int)(chartControl.tickLength + 1.5 * chartControl.textHeight);
                return 0;
            }
        }    
    }
	#endregion
}
