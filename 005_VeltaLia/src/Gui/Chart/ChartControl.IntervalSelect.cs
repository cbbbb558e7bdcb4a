/*
 * Changes the bar interval of chart series when the user picks an interval menu item, and keeps
 * per-series copies of global drawing objects in step with their shared owner. The interval change
 * runs in three steps. The UI-thread handler builds a new BarsData for each affected series and
 * queues a thread-pool job. The worker loads the bars and marshals back through
 * Globals.SynchronizeInvoke. The main-thread step then swaps the old series out in its panel. The
 * pendingBarsToLoad counter, the barsReloadInProgress and displayLoadingMessage flags, and each
 * Bars' clientBarsRequestKey link these steps.
 */
#region Using declarations
using System;
using System.Xml.Serialization;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Collections;
using System.Threading;
using System.Timers;
using System.CodeDom.Compiler;
using System.Resources;

using ICSharpCode.SharpZipLib.Zip;
using Infragistics.Win;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinGrid.ExcelExport;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinTree;

using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Gui.Chart
{
    #region ChartControl
	/// <summary>
	/// The chart control that is used to provide functionality for charts
	/// </summary>
	public partial class ChartControl : UserControl, ICloneable, IChartData, IHotKeyProcessor
	{			
		/// <summary>
		/// Handles user interval selection
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnIntervalSelect(object sender, System.EventArgs e)
		{
			// With no series on the chart there is nothing to change.
			if (BarsArray.Length == 0) return;
	
			// While any load queued here is still pending, a new selection only shows the loading
			// message and is dropped.
			if (pendingBarsToLoad > 0)
			{
				ShowLoadingDataMessage();
				return;
			}

			ArrayList barsList = new ArrayList();

			// A selected series container is changed alone. Otherwise every series sharing both
			// the primary series' period value and id is changed: with a 5 Min primary and series
			// at 5 Min and 60 Min, only the 5 Min series are affected.
			if (selectedObject is ChartSeriesContainer && (selectedObject as ChartSeriesContainer).barsArray != null)
			{
				barsList.Add((selectedObject as ChartSeriesContainer).barsArray);
			}
			else
			{
				Bars primarySeries = GetPrimarySeries();
				if (primarySeries != null)
					foreach (Bars b in BarsArray)
						if (b.Period.Value == primarySeries.Period.Value && b.Period.Id == primarySeries.Period.Id)
							barsList.Add(b);
			}
			
			if (barsList.Count == 0)
				return;

			chartTrader.ResetCursor();
			chartTrader.ResetSelected();

			// The menu text picks the interval, with the mnemonic ampersand removed so that
			// "&Daily" compares as "Daily".
			string dispName = (sender is ToolStripItem ? (sender as ToolStripItem).Text : (sender as MenuItem).Text).Replace("&", string.Empty);

			Period period = null;

			ArrayList alreadySeen = new ArrayList();
			bool dummy = false;
			allowPanelHeighRecalculate = false;
			foreach (Bars bars in barsList)
			{
				MarketDataType data = bars.Period.MarketDataType;
				// Each new period keeps the market data type of the series being changed. Text
				// that matches no entry leaves period null, so no series is changed.
				if (dispName == "1 Min")
					period = new Period(PeriodType.Minute, 1, data);
				else if (dispName == "2 Min")
					period = new Period(PeriodType.Minute, 2, data);
				else if (dispName == "3 Min")
					period = new Period(PeriodType.Minute, 3, data);
				else if (dispName == "5 Min")
					period = new Period(PeriodType.Minute, 5, data);
				else if (dispName == "10 Min")
					period = new Period(PeriodType.Minute, 10, data);
				else if (dispName == "15 Min")
					period = new Period(PeriodType.Minute, 15, data);
				else if (dispName == "30 Min")
					period = new Period(PeriodType.Minute, 30, data);
				else if (dispName == "60 Min")
					period = new Period(PeriodType.Minute, 60, data);
				else if (dispName == "Daily")
					period = new Period(PeriodType.Day, 1, data);
				else if (dispName == "Monthly")
					period = new Period(PeriodType.Month, 1, data);
				else if (dispName == "Weekly")
					period = new Period(PeriodType.Week, 1, data);
				else if (dispName == "Yearly")
					period = new Period(PeriodType.Year, 1, data);
				
				// A series is skipped when the chart already shows this instrument at the chosen
				// period.
				if (period != null && null == GetBarSeriesOnChart(bars.Instrument, period, out dummy))
				{
					bool found = false;
					// alreadySeen stops two loads from being queued for the same instrument and
					// period in one selection.
					foreach (object[] pair in alreadySeen) if (bars.Instrument.FullName == (string) pair[0] && period.Equals(pair[1])) { found = true; break; }
					if (found)
						continue;
					
					ChangeBarsPeriodInstrument(bars, period, bars.Instrument);

					// A fresh key is stamped on the old series and passed to the worker, which
					// stamps the same key on the loaded bars.
					string barsKey = Guid.NewGuid().ToString("N");
					bars.clientBarsRequestKey = barsKey;
					
					lastPeriodType = period.Id;

					DateTime to, from;
					// In replay, the end date is one day before the replay start. The from value
					// set here is overwritten below.
					if (Globals.ReplayConnection != null)
					{
						from = ((ReplayOptions) Globals.ReplayConnection.Options).From;
						to = from.AddDays(-1);
					}
					else
					{
						// For non-intraday series, the pool source's end date is used when it is
						// set and earlier than the series' own end date.
						if (bars.BarsType.IsIntraday)
							to = bars.To;
						else
							to = bars.poolSource != null && bars.poolSource.To != Globals.MinDate && bars.poolSource.To < bars.To ? bars.poolSource.To : bars.To;					
					}

					Instrument instrument = bars.Instrument;

					from = GetChartFromTimeIntervalSelected(bars, period, to);

					BarsData bd = (BarsData) bars.barsData.Clone();
					
					// This compares against the old period id, so it must run before bd.Period is
					// replaced.
					bool isPeriodTypeDifferent = period.Id != bd.Period.Id;
							
					bd.Period = period;
					if (isPeriodTypeDifferent)
					{
						ChartStyle chartStyle = (ChartStyle) bd.ChartStyle.Clone();
						// This reads the newly chosen value, for example 15 for "15 Min", so it
						// can be put back after ApplyDefaultSettings runs.
						int oldPeriodValue = bd.Period.Value;
						BarsData.ApplyDefaultSettings(bd, true);
						// If the default style has the same display name, the old style is kept
						// when the bars type supports it. Otherwise CandleStick is used if
						// supported, or else the first supported type, keeping the old bar width.
						if (chartStyle.DisplayName == bd.ChartStyle.DisplayName)
						{
							if (Array.IndexOf(BarsType.GetInstance(bd.Period).ChartStyleTypesSupported, bd.ChartStyleType) >= 0)
								bd.ChartStyle = chartStyle;
							else if (Array.IndexOf(BarsType.GetInstance(bd.Period).ChartStyleTypesSupported, bd.ChartStyleType) < 0 && Array.IndexOf(BarsType.GetInstance(bd.Period).ChartStyleTypesSupported, VeltaLia.Gui.Chart.ChartStyleType.CandleStick) >= 0)
								bd.ChartStyleType = VeltaLia.Gui.Chart.ChartStyleType.CandleStick;							
							else
							{
								double barWidth = bd.ChartStyle.BarWidth;
								bd.ChartStyleType = BarsType.GetInstance(bd.Period).ChartStyleTypesSupported[0];
								bd.ChartStyle.BarWidth = barWidth;
							}
								
						}
						bd.Period.Value = oldPeriodValue;
					}
					bd.From = from;
					bd.To = to;
					// DaysBack counts whole days only: a span of 10.6 days gives 10.
					bd.DaysBack = (int) Math.Floor(to.Subtract(from).TotalDays);

					alreadySeen.Add(new object[] { bd.InstrumentFullName, bd.Period });
					
					// One pending load is added per queued request, and the reload flag is set.
					pendingBarsToLoad ++;
					barsReloadInProgress = true;
					ThreadPool.QueueUserWorkItem(new WaitCallback(OnIntervalSelectInWorkerThread),new object[] {bd, instrument, bars.SplitAdjusted, bars.DividendAdjusted, barsKey});
				}				
			}
		}
		
		private void OnIntervalSelectInWorkerThread(object state)
		{			
			// The loading message is shown before the fetch, which may take time.
			displayLoadingMessage = true;
			Arrange();		  
		    
			BarsData barsData = (BarsData) ((object[]) state)[0];
			Instrument instrument = (Instrument) ((object[]) state)[1];
			bool splitAdjusted = (bool) ((object[]) state)[2];
			bool dividendAdjusted = (bool) ((object[]) state)[3];
			string barsKey = (string) ((object[]) state)[4];
	
			Bars bars;
			// A Days range counts BarsBack back from To. Any other range loads the From to To
			// window.
			if (barsData.RangeType == RangeType.Days)
				bars = VeltaLia.Data.Bars.GetBarsAgo(instrument, barsData.Period, barsData.BarsBack, barsData.To, VeltaLia.Data.Bars.GetSession(instrument, barsData.SessionData), splitAdjusted, dividendAdjusted, false);
			else
				bars = VeltaLia.Data.Bars.GetBars(instrument, barsData.Period, barsData.From, barsData.To, VeltaLia.Data.Bars.GetSession(instrument, barsData.SessionData), splitAdjusted, dividendAdjusted);

			// The request key and the prepared BarsData go with the loaded bars to the main
			// thread.
			bars.clientBarsRequestKey = barsKey;
			bars.barsData = barsData;
		
			// We need to fill bars in the main thread
			Globals.SynchronizeInvoke.Invoke(new Connection.WorkerArgs1(OnIntervalSelectInMainThread), new object[] {bars});
		}

		/// <summary>
		/// Replaces the previous bars series on the chart with the newly loaded bars
		/// </summary>
		/// <param name="state"></param>
		private void OnIntervalSelectInMainThread(object state)
		{
			Bars bars = (Bars) state;

			// The control stays disabled while the old series is swapped for the new one.
			Enabled = false;

			// save prev bars panel
			Bars prev = null;
			// The old series is found by its barSeriesPosition. Its panel and scale justification
			// carry over to the new series. With no match, the first series' values are used, or
			// panel 0 and Right if the chart is empty.
			foreach (Bars t in BarsArray)
			{
				if (t.BarsData.barSeriesPosition == bars.BarsData.barSeriesPosition)
				{
					prev = t;
					break;
				}
			}
			int prevPanel = prev != null ? prev.Panel : BarsArray.Length > 0 ? BarsArray[0].Panel : 0;
			ScaleJustification prevSJ = prev != null ? prev.ScaleJustification : BarsArray.Length > 0 ? BarsArray[0].ScaleJustification : ScaleJustification.Right;		

			// The panel is listed in barsPanelsToKeep for the Remove and AddBarsInMainThread calls
			// below, and the list is cleared after them.
			barsPanelsToKeep.Add(Panels[prevPanel]);
			
			// Chart objects are updated from the old series before it is removed.
			if (prev != null) UpdateChartObjectsLastSeen(prev);
			if (prev != null) Remove(prev, true);
			
			bars.BarsData.Panel = prevPanel;
			bars.ScaleJustification = prevSJ;
			// Panel height recalculation is off only while the new series is added.
			allowPanelHeighRecalculate = false;
			AddBarsInMainThread(bars);
			allowPanelHeighRecalculate = true;
			// The request key is cleared once the bars are on the chart.
			bars.clientBarsRequestKey = null;		
			
			barsPanelsToKeep.Clear();
			
			NetTimePainted = TimeSpan.Zero;
			
			// case where bars added was primary series
			if (bars.barsData.IsPrimarySeries)
			{
				btnPeriod.Text = bars.Period.ToString();
				btnInstrument.Text = bars.Instrument.FullName;
			}
		
			Enabled = true;
			displayLoadingMessage = false;
			// The new series is subscribed to bar updates only after it has been added.
			bars.Bar += new BarUpdateEventHandler(OnBar);

			InitDataBox();
			Arrange();					
		}

		#region OnChartObjectChanged
		private void OnGlobalChartObjectChanged(object sender, GlobalChartObjectChangedEventArgs e)
		{
			// Events for instruments not shown on this chart are ignored.
			if (BarsArray.Length == 0 || !GetBarsArrayInstruments().Contains(e.Instrument.FullName))
				return;

			bool rearrange = false;
			ChartObject changedChart = e.ChartObject;
			ChartObject changedChartsOwner = e.ChartObject.globalObject;
			
			if (e.ChangedAction == ChangedAction.Added)
			{
				ArrayList validBars = new ArrayList();
				foreach (Bars b in BarsArray)
				{
					// Copies go to each series that shows global drawing objects and has the same
					// instrument, except the series that carries the changed object.
					if (!b.BarsData.ShowGlobalDrawObjects || b.Instrument.FullName != e.Instrument.FullName || b == changedChart.globalObjectBarSeries)
						continue;
					validBars.Add(b);
				}
				
				foreach (Bars bars in validBars)
				{
					ChartObject cObj = (ChartObject) changedChartsOwner.Clone();
					changedChartsOwner.CopyGlobalPropertiesTo(cObj);
					
					cObj.Panel = bars.Panel;
					
					cObj.ResetBar();
					cObj.globalObjectBarSeries = bars;
					cObj.UpdateBarTime(this, bars);
					cObj.globalObject = changedChartsOwner;

					// Each copy gets an "@"-prefixed auto tag and a new z-order.
					cObj.Tag = "@" + GetNewAutoTag();
					cObj.ZOrder = GetNewZOrder((int)ZOrdersDefaults.DrawObjects);
					
					lock (chartObjects) chartObjects.Add(cObj);
				}
				
				rearrange = true;
			}
			else if (e.ChangedAction == ChangedAction.Removed)
			{
				// All copies sharing the owner are removed and disposed, except the object in the
				// event. The selection is cleared if it was one of them.
				ArrayList removeList = new ArrayList();
				
				lock (chartObjects)
				{
					foreach (ChartObject checking in chartObjects)
						if (checking.globalObject == changedChartsOwner && checking != changedChart)
							removeList.Add(checking);
					
					foreach (ChartObject remove in removeList)
					{
						if (remove == selectedObject)
							selectedObject = null;

						sortedChartObjectsForDrawing.Remove(remove);
						chartObjects.Remove(remove);
						remove.Dispose();
						
						rearrange = true;
					}
				}
			}
			else if (e.ChangedAction == ChangedAction.Moved)
			{
				lock (chartObjects)
				{
					ArrayList validList = new ArrayList();
					foreach (ChartObject checking in chartObjects)
						if (checking.globalObject == changedChartsOwner && checking != changedChart)
							validList.Add(checking);
					
					// Each copy is taken out of ChartObjects and re-added after the owner's global
					// properties and its own bar time are refreshed.
					foreach (ChartObject update in validList)
					{
						ChartObjects.Remove(update);
						changedChartsOwner.CopyGlobalPropertiesTo(update);
						update.UpdateBarTime(this, update.globalObjectBarSeries);
						ChartObjects.Add(update);

						rearrange = true;
					}
				}
			}

			// The drawing order is always flagged for refresh, but Arrange runs only when a copy
			// was added, removed or moved.
			doRefreshDrawingOrder = true;
			if (rearrange)
				Arrange();
		}
		#endregion
	}
	#endregion
}
