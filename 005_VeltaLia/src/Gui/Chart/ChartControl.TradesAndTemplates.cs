/*
 * Adds trades to the chart as execution markers joined by trade lines, appends chart panels,
 * applies saved chart defaults and templates, and rebuilds indicators and strategies in place. Add
 * matches each trade to a bars series by instrument full name and gives every execution a chart
 * bar index. It then creates or reuses ChartExecution objects and links each entry to its exit
 * with one ChartLine. ApplyIndicatorsStrategies snapshots series-to-panel links, drawing objects
 * and panel heights, removes everything, and then rebuilds it. The scale properties at the end all
 * read and write the PanelData at contextMenuOnPanelIdx.
 */
#region Using declarations
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading;
using System.Xml;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTree;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The main object for represenitng a Charts window.
	/// </summary>
	public partial class ChartControl : UserControl, ICloneable, IChartData, IHotKeyProcessor
	{
		/// <summary>
		/// Trades whose entry instrument matches no series in BarsArray are skipped. When
		/// useBarIndex is true, an execution with a non-negative BarIndex keeps that index. Every
		/// other execution is placed by its time against the first series of its instrument.
		/// </summary>
		internal void Add(TradeCollection tradesCollection, bool useBarIndex)
		{
			Bars mainBars = GetPrimarySeries();
			// With no series or no primary series there is nothing to place the executions on, so
			// the method returns before taking the lock.
			if(BarsArray.Length == 0 || mainBars == null)
				return;

			// The whole build runs under the chartObjects lock. chartObjectBaskets is locked
			// separately, inside it, only while marker text is updated.
			lock(chartObjects)
			{
				// only add executions to the start up list with (correct instrument and) visible ones
				ArrayList executions = new ArrayList();

				ArrayList validTrades	= new ArrayList();
				// For each trade, the first series with the entry instrument's full name becomes
				// its series, and every series with that name is counted.
				foreach(Trade trade in tradesCollection)
				{
					Bars objectBarsSeries = null;
					int matches = 0;
					foreach (Bars b in BarsArray)
					{
						if (trade.EntryExecution.Instrument.FullName == b.Instrument.FullName)
						{
							if (objectBarsSeries == null)
								objectBarsSeries = b;
							
							matches++;
						}
					}

					if (objectBarsSeries != null)
					{
						// When two or more series share the instrument, a stored BarIndex cannot
						// say which series it belongs to. Both indexes are set to -1 so the
						// executions are placed by time below. Example: two series of the same
						// instrument give matches = 2, so both executions are queued.
						if (matches > 1) // fallback if SeriesDef's are equal (e.g. SVOP charts with *.*), for now we simply lose BarIndex
						{
							trade.EntryExecution.BarIndex = -1;
							trade.ExitExecution.BarIndex = -1;
						}

						// An execution is queued for placement by time when bar indexes are not
						// used or its stored index is negative.
						if (!useBarIndex || trade.EntryExecution.BarIndex < 0)
							executions.Add(trade.EntryExecution);
						
						if (!useBarIndex || trade.ExitExecution.BarIndex < 0)
							executions.Add(trade.ExitExecution);

						// init startup value
						trade.EntryExecution.chartBarIndex = trade.EntryExecution.BarIndex;
						// Seeding chartBarIndex from BarIndex lets executions that were not queued
						// keep their stored position. The sweep below overwrites this value for
						// queued executions.
						trade.ExitExecution.chartBarIndex = trade.ExitExecution.BarIndex;

						validTrades.Add(trade);
					}
				}

				// The sweep below only moves barIdx forward, so it depends on the executions
				// arriving in the order this comparer produces.
				executions.Sort(new Execution.CompareTimeCounterId());

				// names of all instruments for bars (distinct)
				ArrayList barInstruments = new ArrayList();

				// Distinct instrument names, so each instrument is swept once even when several
				// series share it.
				foreach (Bars b in BarsArray)
					if (!barInstruments.Contains(b.Instrument.FullName))
						barInstruments.Add(b.Instrument.FullName);

				foreach(string instrument in barInstruments)
				{
					Bars barsToProcess = null;

					// The first series of the instrument is the time reference, matching the
					// series chosen for the trade above.
					foreach(Bars b in BarsArray)
						if (b.Instrument.FullName == instrument)
						{
							barsToProcess = b;
							break;
						}

					if (barsToProcess != null)
					{
						// barIdx restarts at 0 for each instrument and never moves back, so one
						// pass over the sorted executions is linear in bars plus executions.
						int barIdx = 0;

						foreach (Execution e in executions)
						{
							if (e.Instrument.FullName != instrument)
								continue;

							// don't crash if the execution comes later than the last bar
							while (barIdx < barsToProcess.Count - 1 && e.Time.AddMilliseconds(-1) > barsToProcess.GetTimeEnd(barIdx))
								barIdx++;	// no executions belonging to that bar

							// The while loop stops at Count - 1, so this branch is only taken when
							// Count is 0. In that case barIdx becomes -1. Example of the loop: bar
							// end times 09:59, 10:00, 10:01 and an execution at 10:00:00.000 give
							// 09:59:59.999, which passes bar 0 and stops at bar 1. An execution
							// exactly at a bar's end time therefore stays on that bar, and a later
							// execution lands on the last bar.
							if (barIdx == barsToProcess.Count)
								barIdx--;

							e.chartBarIndex = barIdx;
						}
					}
				}

				// startExecutions holds one entry marker per valid trade, in validTrades order.
				// The exit loop below reads it by position, so both loops must walk validTrades in
				// the same order.
				ArrayList startExecutions = new ArrayList();
				foreach(Trade t in validTrades)
				{
					// does a correspondig ChartObject exist already (does it get repainted)?
					ChartExecution chartExecutionEntry = null;

					// The entry's basket is searched for a marker that already wraps this
					// execution. If one is found it is reused, so adding the same trades again
					// does not create a duplicate. If the basket index is past the end, a new
					// marker is created.
					int basketIdx = GetFirstBasketIdx(t.EntryExecution.Time);
					if (chartObjectBaskets.Count > basketIdx)
						foreach(ChartObject o in (ArrayList)chartObjectBaskets[basketIdx])
						{
							if (o is ChartExecution && ((o as ChartExecution).Execution == t.EntryExecution))
							{
								chartExecutionEntry = o as ChartExecution;
								break;
							}
						}

					// The first series of the entry instrument, the same choice as in the first
					// pass, supplies the marker's panel and scale.
					Bars objectBarsSeries = null;
					foreach (Bars b in BarsArray)
					{
						if (t.EntryExecution.Instrument.FullName == b.Instrument.FullName)
						{
							objectBarsSeries = b;
							break;
						}
					}

					// add the executions on the list
					if (chartExecutionEntry == null)
					{
						// The new marker starts at the bar index computed above. Both the
						// constructor argument and startBarIntern hold that index.
						chartExecutionEntry = new ChartExecution(t.EntryExecution, t.EntryExecution.chartBarIndex);
						chartExecutionEntry.Panel = objectBarsSeries.Panel;
						chartExecutionEntry.ScaleJustification = objectBarsSeries.ScaleJustification;
						chartExecutionEntry.globalObjectBarSeries = objectBarsSeries;
						chartExecutionEntry.startBarIntern = t.EntryExecution.chartBarIndex;
						chartObjects.Add(chartExecutionEntry);
					}

					// update text if there are multiple executions on the same bar
					basketIdx = GetFirstBasketIdx(t.EntryExecution.Time);
					// The basket index is looked up again after the marker is added, so the text
					// update sees the current basket contents.
					if (chartObjectBaskets.Count > basketIdx)
						lock(chartObjectBaskets)
							ChartExecution.UpdateTextOnSameBar((ArrayList)chartObjectBaskets[basketIdx], objectBarsSeries, t.EntryExecution.chartBarIndex);

					startExecutions.Add(chartExecutionEntry);
				}

				// startCount pairs each trade's exit marker with the entry marker that was stored
				// for the same trade.
				int startCount = 0;
				foreach(Trade t in validTrades)
				{
					// does a correspondig ChartObject exist already (does it get repainted)?
					ChartExecution chartExecutionExit = null;

					// Exit markers are found or created the same way as entry markers, but they
					// are looked up by the exit instrument and the exit time.
					int basketIdx = GetFirstBasketIdx(t.ExitExecution.Time);
					if (chartObjectBaskets.Count > basketIdx)
						foreach(ChartObject o in (ArrayList)chartObjectBaskets[basketIdx])
						{
							if (o is ChartExecution && ((o as ChartExecution).Execution == t.ExitExecution))
							{
								chartExecutionExit = o as ChartExecution;
								break;
							}
						}

					Bars objectBarsSeries = null;
					foreach (Bars b in BarsArray)
					{
						if (t.ExitExecution.Instrument.FullName == b.Instrument.FullName)
						{
							objectBarsSeries = b;
							break;
						}
					}

					// add the executions on the list
					if (chartExecutionExit == null)
					{
						chartExecutionExit = new ChartExecution(t.ExitExecution, t.ExitExecution.chartBarIndex);
						chartExecutionExit.Panel = objectBarsSeries.Panel;
						chartExecutionExit.ScaleJustification = objectBarsSeries.ScaleJustification;
						chartExecutionExit.globalObjectBarSeries = objectBarsSeries;
						chartExecutionExit.startBarIntern = t.ExitExecution.chartBarIndex;
						chartObjects.Add(chartExecutionExit);
					}

					// update text if there are multiple executions on the same bar
					basketIdx = GetFirstBasketIdx(t.ExitExecution.Time);
					if (chartObjectBaskets.Count > basketIdx)
						lock (chartObjectBaskets)
							ChartExecution.UpdateTextOnSameBar((ArrayList)chartObjectBaskets[basketIdx], objectBarsSeries, t.ExitExecution.chartBarIndex);

					ChartExecution chartExecutionStart = (ChartExecution)startExecutions[startCount];
					startCount++;

					// Pens come from the entry series' bars data. profitPercent >= 0 picks the
					// winner pen, so a break-even trade is drawn as a winner.
					Pen winPen	= chartExecutionStart.globalObjectBarSeries.barsData.PositionPenWinner;
					Pen losPen	= chartExecutionStart.globalObjectBarSeries.barsData.PositionPenLoser;

					// The line runs from the entry marker's startBarDouble, truncated to int, at
					// the entry price to the exit marker's startBarIntern at the exit price. It
					// lies on the exit series' panel.
					ChartLine cl = new ChartLine(objectBarsSeries.Panel, false, 
						t.profitPercent >= 0 ? winPen : losPen, 
						(int)chartExecutionStart.startBarDouble,
						t.EntryExecution.Price,
						(int)chartExecutionExit.startBarIntern,
						t.ExitExecution.Price);
					cl.isWinningTradeLine	= t.profitPercent >= 0;
					cl.UpdateBarTime(this, objectBarsSeries);
					cl.Selectable	= false;

					// Both markers hold the same ChartLine instance, so the one line is reachable
					// from either end of the trade.
					chartExecutionStart.tradeLines.Add(cl);
					chartExecutionExit.tradeLines.Add(cl);
				}
			}

			// The repaint request is made after the chartObjects lock is released.
			Arrange();
		}

		#region CUSTOM PROPERTIES

		/// <summary>
		/// Appends one ChartPanel by copying panels into an array one element longer. A PanelData
		/// entry is added only when there are fewer entries than panels, so saved entries for
		/// panels that already exist are kept. Height ratios are readjusted and the size is
		/// recomputed after the panel is appended.
		/// </summary>
		internal void AddPanel(bool forceLastPanelLarger, ArrayList newBarsData)
		{
			ChartPanel newCP	= new ChartPanel();
			newCP.chartControl	= this;

			newCP.horizontalGridLines = HorizontalGridLines;
			
			// The index is taken from Panels.Length before the new array is assigned. Example:
			// with 2 panels the new panel gets index 2 and is stored at position 2.
			newCP.panel			= Panels.Length;
			// the barsArray stays empty!
			newCP.verticalGridLines = VerticalGridLines;
			
			ChartPanel[] result = new ChartPanel[panels.Length + 1];
			panels.CopyTo(result, 0);
			result[result.Length-1] = newCP;
			panels = result;

			// NEW CHART PANELS DO NOT NECESSARILY NEED THEIR OWN PANEL ENTRIES AND IS NOT PANEL COUNT DEPENDEND
			if (chartData.panelData.Count < Panels.Length)
				chartData.panelData.Add(new PanelData());

			ReadjustPanelHeightRatios(forceLastPanelLarger, newBarsData);		// try to adjust y-size to fit in...
			DoSizeChanged();
		}

		/// <summary>
		/// The setter writes one value to both the chart data and the chart trader's entry
		/// parameters, so the two stay equal.
		/// </summary>
		public bool			AdvancedOptions			{
			get {return chartData.AdvancedOptions;} 
			set
			{
				ctrChartTraderControl.chartEntryParameters.Advanced	= chartData.AdvancedOptions	= value;									
			}
		}
		/// <summary>
		/// Handlers are stored in the afterPaint delegate field.
		/// </summary>
		public event PaintEventHandler AfterPaint
		{
			add 
			{
				afterPaint += value;
			}
			remove 
			{
				afterPaint -= value;
			}
		}
		/// <summary>
		/// Setting the value does nothing when the executable path contains devenv.exe, compared in
		/// lower case. Otherwise the menu check, the chart data and the parent Form's TopMost are
		/// brought into line, with TopMost written only when it differs. When the parent is not a
		/// Form, the value is only stored.
		/// </summary>
		[Browsable(false)]
		public bool			AlwaysOnTop
		{
			set 
			{ 
				if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) // disallow these settings inside visual studio
					return;

				alwaysOnTop.Checked = chartData.AlwaysOnTop = value; 
				if (this.Parent is Form && (this.Parent as Form).TopMost != alwaysOnTop.Checked)
					(this.Parent as Form).TopMost = alwaysOnTop.Checked;
			}
			get { return chartData.AlwaysOnTop; }
		}

		[Category("\tGeneral")]
		[Gui.Design.DisplayName("ATM Strategy selection mode")]
		[Description("Sets the Chart Trader to only display orders related to a selected ATM Strategy or, determines the behavior of the ATM Strategy control list upon order submission.")]
		public	SuperDom.AtmStrategySelectionMode AtmStrategySelectionMode
		{
			set 
			{
				// The old value is compared before it is assigned, so the chart trader display is
				// reset only on a real change.
				bool reset = chartData.AtmStrategySelectionMode != value;
				ctrChartTraderControl.EntryParameters.AtmStrategySelectionMode = chartData.AtmStrategySelectionMode = value;

				if (reset)
					chartTrader.ResetDisplay();
			}
			get {return chartData.AtmStrategySelectionMode;}
		}

		#endregion

		/// <summary>
		/// Reads the ChartControl node under the product node of Globals.UIFile and copies the
		/// deserialized ChartData into this chart. A failure while deserializing or copying is
		/// swallowed, so the chart keeps its current settings.
		/// </summary>
		internal void ApplyChartDefaults()
		{
			XmlDocument xml						= Globals.UIFile;

			if (xml[VeltaLia.Cbi.Globals.ProductName] != null && xml[VeltaLia.Cbi.Globals.ProductName]["ChartControl"] != null)
			{
				ChartData newChartData				= null;
				Deserializer dt = new Deserializer(xml, new string[] {"ChartControl"}, typeof(ChartData));
				dt.Root = xml[VeltaLia.Cbi.Globals.ProductName];

				try
				{
					newChartData = (ChartData)dt.Deserialize();
					ChartData.Copy(newChartData, this);
				}
				catch
				{
					// default file seems to be corrupted, not exactly worth writing an error out
				}
			}

			// This license check runs whether or not defaults were found, so it overrides a
			// ChartTraderSupported value the defaults may have set.
			if (VeltaLia.Cbi.License.IsDirect && !VeltaLia.Cbi.License.IsDirectLegacy)
				ChartTraderSupported	= false;
		}

		/// <summary>
		/// The template path is UserDataDir plus templates\Chart\&lt;name&gt;.xml. If the file is
		/// missing nothing happens, and any exception while loading or applying it is swallowed.
		/// </summary>
		internal void ApplyChartTemplate(string chartTemplateName, bool ignoreSessionTemplate)
		{
			try
			{
				if (System.IO.File.Exists(VeltaLia.Cbi.Core.UserDataDir+@"templates\Chart\"+chartTemplateName+".xml"))
				{
					XmlDocument xmlDocument = new XmlDocument();
					XmlTextReader xr = new XmlTextReader(VeltaLia.Cbi.Core.UserDataDir+@"templates\Chart\"+chartTemplateName+".xml");
					// With the resolver set to null, the reader does not fetch external resources
					// that the document references.
					xr.XmlResolver = null;
					xmlDocument.Load(xr);
					xr.Close();

					// keep setting for charttrader support
					bool chartTraderSupported	= ChartTraderSupported;

					// Chart settings are restored from the product node first, then the bars data
					// is loaded from the same node.
					RestoreFromXml(xmlDocument, xmlDocument[VeltaLia.Cbi.Globals.ProductName], true);
					LoadBarsDataFromXml(xmlDocument, xmlDocument[VeltaLia.Cbi.Globals.ProductName], ignoreSessionTemplate);

					// restore setting for charttrader support
					ChartTraderSupported		= chartTraderSupported;
				}
			}
			catch
			{
			}
		}

        // arrange management
        internal void ApplyIndicatorsStrategies()
        {
            // The control is disabled for the rebuild, so Arrange does not repaint a half-built
            // chart. The finally block restores the previous Enabled state even if a step throws
            // or returns early.
            bool enabled = Enabled;
            Enabled = false;

			try
			{
				ArrayList framework			= new ArrayList(); // a data collection that holds reattach informations
				ArrayList newIndicators		= new ArrayList(); // a data collection that stores newly created indicators
				ArrayList newStrategies		= new ArrayList(); // a data collection that stores newly created strategies
				ArrayList indicatorsToReader= new ArrayList(); // a data collection that holds old indicators until being recreated by a reader

				// store framework information before recreation for reattaching
				// this has to be done before object removal!
				foreach (Bars barsSeries in BarsArray)
				{
					// Each series is paired with the index of its panel, and the pairs are kept in
					// BarsArray order. The reattach step below uses this order.
					object[] frameworkSeries = new object[2];
					frameworkSeries[0] = barsSeries;
					frameworkSeries[1] = barsSeries.Panel;
					framework.Add(frameworkSeries);
				}

				// store for later execution
				lock(chartObjects)
					foreach(ChartObject o in chartObjects)
						if (o.GetType() != typeof(ChartExecution) && !o.IsDrawnByScript && o.AttachedTo is IndicatorBase)
						{
							// Only user-drawn objects attached to an indicator are kept: markers
							// and objects drawn by scripts are excluded. Each is saved with its
							// panel so it can be pointed at the replacement indicator.
							object[] framesObject = new object[2];
							framesObject[0] = o;
							framesObject[1] = o.Panel;
							indicatorsToReader.Add(framesObject);
						}

				// get strategy list and priority list
				foreach(StrategyBase s in Strategies)
					newStrategies.Add(s);

				// reader indicators that are no longer in any strategy
				// save collection before, because strategies can also have indicators
				foreach(IndicatorBase indicator in Indicators)
				{
					// An indicator held by any strategy is not cloned here. The strategies
					// themselves are re-added after the rebuild.
					bool found = false;
					foreach(StrategyBase strategy in Strategies)
						foreach(IndicatorBase aka in strategy.Indicators)
							if(indicator == aka)
								found = true;

					if(!found)
					{
						// The first clone takes over the original's Input. Drawing objects are
						// pointed at it now, and at its own clone in the second stage below. A
						// null clone drops the indicator.
						IndicatorBase newIndicator = (IndicatorBase)indicator.Clone();

						if (newIndicator != null)
						{
							newIndicator.Input = indicator.Input;
							newIndicators.Add(newIndicator);
							
							// remap object pointers to the to be new indicators
							foreach(object[] framesObject in indicatorsToReader)
							{
								ChartObject o = (ChartObject)framesObject[0];
								if (o.AttachedTo == indicator)
								{
									// VisibleOnInstrument is saved and written back around the
									// AttachedTo change, so the object keeps its instrument
									// visibility.
									String temp = o.VisibleOnInstrument;
									o.AttachedTo = newIndicator;
									o.VisibleOnInstrument = temp;
								}
							}
						}
					}
				}

				// backup panel heights
				ArrayList panelDataSaves = new ArrayList();
				// Panel data is cloned before removal, so the heights can be put back afterwards.
				foreach(PanelData pd in chartData.panelData)
					panelDataSaves.Add(pd.Clone());

				// reset all in the chart
				while(Strategies.Length > 0)
					Remove(Strategies[0]);
				
				// These loops remove element 0 until the array is empty, so they depend on Remove
				// shrinking Strategies and Indicators.
				while(Indicators.Length > 0)
					Remove(Indicators[0]);

				// panelsNeeded is the highest saved panel index. Example: series on panels 0 and 2
				// give 2, so panels are added until there are 3.
				if (framework.Count > 0)
				{
					// get number of panels there must be initially
					int panelsNeeded = -1;
					foreach(object[] frameworkSeries in framework)
					{
						int panelSeries = (int)frameworkSeries[1];
						if (panelSeries > panelsNeeded)
							panelsNeeded = panelSeries;
					}

					while (Panels.Length <= panelsNeeded)
						AddPanel(false, null);

					// The copied array holds the same ChartPanel objects, so clearing barsArray
					// empties the live panels. Each series is then appended back to its saved
					// panel in its original order.
					ChartPanel[] panelsNew = new ChartPanel[panels.Length];
					panels.CopyTo(panelsNew, 0);

					foreach (ChartPanel chartPanel in panelsNew)
						chartPanel.barsArray = new Bars[0];
					
					// reattach
					foreach(object[] frameworkSeries in framework)
					{
						Bars barsSeries	= (Bars)frameworkSeries[0];
						int panelSeries	= (int)frameworkSeries[1];

						Bars [] newBarsArray = new Bars[panelsNew[panelSeries].barsArray.Length + 1];
						panelsNew[panelSeries].barsArray.CopyTo(newBarsArray, 0);
						newBarsArray[newBarsArray.Length - 1] = barsSeries;
						panelsNew[panelSeries].barsArray = newBarsArray;
					}

					panels = panelsNew;
				}

				// initialize indicators previously removed
				foreach(IndicatorBase oldIndicator in newIndicators)
				{
					// Each first clone is cloned again, and that second clone is what gets added
					// to the chart. A null clone returns from the method, and the finally block
					// still re-enables and refreshes the control.
					IndicatorBase newIndicator = (IndicatorBase)oldIndicator.Clone();
					if (newIndicator == null)
						return;	// means that re-instantiation after change brock, just stop here			

					// chartBarsSeriesIdx must be non-negative because it indexes BarsArray on the
					// next lines.
					Trace.Assert(newIndicator.chartBarsSeriesIdx >= 0, "indicator='"+newIndicator.ToString()+"'");

					// seems a bit silly, but necessary due to the framework organisation that doesn't have the barsSeries attached if removed indicators
					newIndicator.SetBarsPeriodInstrument(BarsArray[newIndicator.chartBarsSeriesIdx].Period, BarsArray[newIndicator.chartBarsSeriesIdx].Instrument);

					// note: pricetype applys to indy itself and only to indicator input when its an indicator
					// if the inout is a bars object, it is the chart's series the indicator is on (loaded anew), with the pricetype
					if ((newIndicator.Inputs[0] as DataSeriesHelper).DataSeries is IndicatorBase)
						((newIndicator.Inputs[0] as DataSeriesHelper).DataSeries as IndicatorBase).PriceType = (oldIndicator.Inputs[0] as DataSeriesHelper).PriceType;
					else
						newIndicator.Input = new DataSeriesHelper(BarsArray[newIndicator.chartBarsSeriesIdx], (oldIndicator.Inputs[0] as DataSeriesHelper).PriceType);

					// The order is chart, SetUp, add to chart, initialize input, enable. Each step
					// runs once the indicator has its bars and input from the lines above.
					newIndicator.ChartControl = this;
					newIndicator.SetUp();
					AddNow(newIndicator);
					newIndicator.InputInitialize();
					newIndicator.Enabled = true;

					//attach to door it has
					foreach(object[] framesObject in indicatorsToReader)
					{
						// Drawing objects moved to the first clone now move to the indicator that
						// is actually on the chart.
						ChartObject o = (ChartObject)framesObject[0];
						if (o.AttachedTo == oldIndicator)
						{
							String temp = o.VisibleOnInstrument;
							o.AttachedTo = newIndicator;
							o.VisibleOnInstrument = temp;
						}
					}

					try
					{
						// The first clone is disposed once it is replaced. A failure is logged as
						// an error and does not stop the rebuild.
						oldIndicator.Dispose();
					}
					catch (Exception e)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for indicator '"+oldIndicator.GetType().Name+"': "+e.Message, LogLevel.Error));
					}
				}

				// copy back informations
				CopyDelayedPropertiesFromIndicators();

				// Strategies are re-added only after the plain indicators are back on the chart.
				foreach (StrategyBase strategy in newStrategies)
					Add(strategy);

				// apply panel heights, fail saver
				if (chartData.panelData.Count == panelDataSaves.Count)
					chartData.panelData = panelDataSaves;
				else
				{
					// When the number of entries changed, only the overlapping entries are
					// restored and the ratios are rescaled to sum to 1. Example: 0.5, 0.3, 0.2 and
					// a new 0.25 total 1.25 and become 0.4, 0.24, 0.16, 0.2.
					for (int i = 0; i < Math.Min(chartData.panelData.Count, panelDataSaves.Count); i++)
						chartData.panelData[i] = panelDataSaves[i];

					double totalHeightRatios = 0;
					foreach(PanelData pd in chartData.panelData)
						totalHeightRatios += pd.HeightRatio;

					if (totalHeightRatios > 0)
						for (int i = 0; i < chartData.panelData.Count; i++)
							((PanelData)chartData.panelData[i]).HeightRatio = ((PanelData)chartData.panelData[i]).HeightRatio / totalHeightRatios;
				}

				// reset bar color caches
				foreach (ChartPanel cp in Panels)
					cp.sortedBackColorSeries.Clear();
	
				// Color caches are built against the old indicators, so they are cleared for every
				// panel and series.
				foreach (Bars b in BarsArray)
					b.sortedBarColorSeries.Clear();

				ResetIndicatorPanelCache();
			}
			finally
			{
				// The size is always recomputed. The data box is refreshed and a repaint requested
				// only if the control ends up enabled.
				DoSizeChanged();
				Enabled = enabled;

				if (Enabled)
				{
					InitDataBox();
					Arrange();
				}
			}
        }

        /// <summary>
        /// The repaint request invalidates pnlChart without its child controls. It happens only
        /// while the control is enabled, visible and the UI is not disabled. Focus is set only when
        /// running on the SynchronizeInvoke target thread.
        /// </summary>
        internal void Arrange()
        {
			if (Enabled && !Globals.UIDisabled && Visible)
			{
				pnlChart.Invalidate(false);

				if (Thread.CurrentThread  == VeltaLia.Cbi.Globals.SynchronizeInvoke.TargetThread)
					SetFocus();
			}
		}



        #region PREFERRED NAMING
        /// <summary>
        /// Each scale property reads and writes the PanelData at contextMenuOnPanelIdx, so it acts
        /// on the panel where the context menu was opened. That index must be within
        /// chartData.panelData.
        /// </summary>
        [Category("\t\t\rLeft scale")]
		[VeltaLia.Gui.Design.DisplayName("\rBased on")]
		[Description("Indicates if the vertical scale range is based on visible data on the screen or the entire series date range.")]
		public AutoScaleDateRangeType	AutoScaleDateRangeTypeLeft		{get {return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleDateRangeTypeLeft;} set {((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleDateRangeTypeLeft	= value;}}
		[Category("\t\tOverlay scale")]
		[VeltaLia.Gui.Design.DisplayName("\rBased on")]
		[Description("Indicates if the vertical scale range is based on visible data on the screen or the entire series date range.")]
		public AutoScaleDateRangeType	AutoScaleDateRangeTypeOver		{get {return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleDateRangeTypeOver;} set {((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleDateRangeTypeOver	= value;}}
		[Category("\t\t\rRight scale")]
		[VeltaLia.Gui.Design.DisplayName("\rBased on")]
		[Description("Indicates if the vertical scale range is based on visible data on the screen or the entire series date range.")]
		public AutoScaleDateRangeType	AutoScaleDateRangeTypeRight		{get {return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleDateRangeTypeRight;} set {((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleDateRangeTypeRight	= value;}}


		/// <summary>
		/// The lower margin of the left, overlay and right scales is a separate stored value for
		/// each of the three scales.
		/// </summary>
		[Category("\t\t\rLeft scale")]
		[VeltaLia.Gui.Design.DisplayName("Margin lower")]
		[Description("The size of the lower margin of the chart panel.")]
		public double					AutoScaleMarginLowerLeft		{get {return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginLowerLeft;} set {((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginLowerLeft = value;}}
		[Category("\t\tOverlay scale")]
		[VeltaLia.Gui.Design.DisplayName("Margin lower")]
		[Description("The size of the lower margin of the chart panel.")]
		public double					AutoScaleMarginLowerOver		{get {return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginLowerOver;} set {((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginLowerOver = value;}}
		[Category("\t\t\rRight scale")]
		[VeltaLia.Gui.Design.DisplayName("Margin lower")]
		[Description("The size of the lower margin of the chart panel.")]
		public double					AutoScaleMarginLowerRight		{get {return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginLowerRight;} set {((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginLowerRight =	value; }}

		/// <summary>
		/// The margin type is stored separately for each of the three scales of the context menu's
		/// panel.
		/// </summary>
		[Category("\t\t\rLeft scale")]
		[VeltaLia.Gui.Design.DisplayName("\rMargin type")]
		[Description("AutoScaleMarginTypeLeft.")]
		public AutoScaleMarginType		AutoScaleMarginTypeLeft			{get {return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginTypeLeft;} set {((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginTypeLeft = value;}}
		[Category("\t\tOverlay scale")]
		[VeltaLia.Gui.Design.DisplayName("\rMargin type")]
		[Description("AutoScaleMarginTypeOver.")]
		public AutoScaleMarginType		AutoScaleMarginTypeOver			{get {return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginTypeOver;} set {((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginTypeOver = value;}}
		[Category("\t\t\rRight scale")]
		[VeltaLia.Gui.Design.DisplayName("\rMargin type")]
		[Description("Set the calculation mode for determining the upper and lower panel margins.")]
		public AutoScaleMarginType		AutoScaleMarginTypeRight		{get {return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginTypeRight;} set {((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginTypeRight = value;}}

		/// <summary>
		/// The upper margin mirrors the lower margin, again one stored value per scale.
		/// </summary>
		[Category("\t\t\rLeft scale")]
		[VeltaLia.Gui.Design.DisplayName("Margin upper")]
		[Description("The size of the upper margin of the chart panel.")]
		public double					AutoScaleMarginUpperLeft		{get {return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginUpperLeft;} set {((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginUpperLeft = value;}}
		[Category("\t\tOverlay scale")]
		[VeltaLia.Gui.Design.DisplayName("Margin upper")]
		[Description("The size of the upper margin of the chart panel.")]
		public double					AutoScaleMarginUpperOver		{get {return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginUpperOver;} set {((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginUpperOver = value;}}
		[Category("\t\t\rRight scale")]
		[VeltaLia.Gui.Design.DisplayName("Margin upper")]
		[Description("The size of the upper margin of the chart panel.")]
		public double					AutoScaleMarginUpperRight		{get {return ((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginUpperRight;} set {((PanelData)chartData.panelData[contextMenuOnPanelIdx]).AutoScaleMarginUpperRight = value;}}

		#endregion
	}
}
