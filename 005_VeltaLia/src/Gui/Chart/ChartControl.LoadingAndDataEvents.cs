/*
 * Connects the chart to live data and saved settings. The IsRealtime setter subscribes to the
 * global bar-reload, connection-status and real-time-update events, and OnConnectionStatusChanged
 * attaches or detaches each account's execution, order and position events as connections come up
 * or drop. Saved bar templates are applied from XML: bars are moved to new panels, and bars whose
 * session data changed are reloaded on worker threads. Executions are queried from the database
 * for each instrument and added as chart objects, and account changes clear and reload them. Panel
 * and indicator moves keep the panel indexes of panels, panel data, indicators and chart objects
 * in step, and most setters end with Arrange to lay out again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
using Wilson.ORMapper;
using License = VeltaLia.Cbi.License;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Charting control.
	/// </summary>
	/// <exclude />
	public partial class ChartControl : System.Windows.Forms.UserControl, ICloneable, IChartData, Data.IHotKeyProcessor
	{
		/// <summary>
		/// Handlers are added only on a false-to-true change and removed only on a true-to-false
		/// change, so setting the same value twice neither doubles nor drops subscriptions. Turning
		/// it on also attaches account handlers for connections that are already connected; turning
		/// it off removes only the three global handlers.
		/// </summary>
		internal bool IsRealtime
		{
			get { return isRealtime; }
			set
			{
				if (!isRealtime && value == true)
				{
					Data.Bars.BarsReload += new BarsReloadEventHandler(OnBarsReload);
					Cbi.Globals.Connections.ConnectionStatus += new ConnectionStatusEventHandler(OnConnectionStatusChanged); //should be added just once
					// the accounts of connections connected before this chart: their events as on connecting
					lock (Cbi.Globals.Connections)
						foreach (Connection connection in Cbi.Globals.Connections)
							if (connection.Status == ConnectionStatus.Connected)
								lock (connection.Accounts)
									foreach (Account account in connection.Accounts)
									{
										account.Execution		+= new ExecutionUpdateEventHandler(OnExecutionUpdate);
										account.OrderStatus		+= new OrderStatusEventHandler(chartTrader.OnOrderStatus);
										account.PositionUpdate	+= new PositionUpdateEventHandler(chartTrader.OnPositionUpdate);
									}
					Connection.RealTimeDataUpdated += new EventHandler(OnRealTimeDataUpdate);
				}
				else if (isRealtime && !value)
				{
					Data.Bars.BarsReload -= new BarsReloadEventHandler(OnBarsReload);
					Cbi.Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(OnConnectionStatusChanged);
					Connection.RealTimeDataUpdated -= new EventHandler(OnRealTimeDataUpdate);
				}
				isRealtime = value;
			}
		}
		/// <summary>
		/// True only when the object is a FibonacciCircle that is both the selected object and
		/// being edited in FibonacciCircle mode; any other object or state returns false.
		/// </summary>
		internal bool IsRescaleSuppressed(ChartObject chartObject)
		{
			if (!(chartObject is FibonacciCircle))
				return false;
			if (selectedObject != chartObject)
				return false;
			if (editMode != DrawType.FibonacciCircle)
				return false;

			return true;
		}

		/// <summary>
		/// </summary>
		[Gui.Design.DisplayName("Date label format for daily bars")]
		[CategoryAttribute("Axis")]
		[Description("Date label format for daily bars.")]
		public string LabelFormatDay
		{
			get { return chartData.LabelFormatDay; }
			// Like the other label formats, the value is stored in chartData rather than in a
			// field of the control, and Arrange lays out the axis again with it.
			set { chartData.LabelFormatDay = value; Arrange(); }
		}

		/// <summary>
		/// </summary>
		[Browsable(false)]
		public string LabelFormatMinute
		{
			get { return chartData.LabelFormatMinute; }
			set { chartData.LabelFormatMinute = value; Arrange(); }
		}

		/// <summary>
		/// </summary>
		[Gui.Design.DisplayName("Date label format for monthly bars")]
		[CategoryAttribute("Axis")]
		[Description("Date label format for monthly bars.")]
		public string LabelFormatMonth
		{
			get { return chartData.LabelFormatMonth; }
			set { chartData.LabelFormatMonth = value; Arrange(); }
		}

		/// <summary>
		/// </summary>
		[Browsable(false)]
		public string LabelFormatSecond
		{
			get { return chartData.LabelFormatSecond; }
			set { chartData.LabelFormatSecond = value; Arrange(); }
		}

		/// <summary>
		/// </summary>
		[Browsable(false)]
		public string LabelFormatTick
		{
			get { return chartData.LabelFormatTick; }
			set { chartData.LabelFormatTick = value; Arrange(); }
		}

		/// <summary>
		/// </summary>
		[Gui.Design.DisplayName("Date label format for yearly bars")]
		[CategoryAttribute("Axis")]
		[Description("Date label format for yearly bars.")]
		public string LabelFormatYear
		{
			get { return chartData.LabelFormatYear; }
			set { chartData.LabelFormatYear = value; Arrange(); }
		}

		/// <summary>
		/// Index of the most recent bar painted on chart.
		/// </summary>
		[Browsable(false)]
		public int LastBarPainted
		{
			get { return lastBarPainted; }
			set { lastBarPainted = value; }
		}

		/// <summary>
		/// Time of the most recent bar painted on chart.
		/// </summary>
		[Browsable(false)]
		public DateTime LastBarTimePainted
		{
			get { return lastBarTimePainted; }
			internal set { lastBarTimePainted = value; }
		}

		/// <summary>
		/// </summary>
		[Editor(typeof(PenEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(PenConverter))]
		[Gui.Design.DisplayName("Limit orders")]
		[CategoryAttribute("\tColor / Display")]
		[Description("Pen for limit orders.")]
		public Pen LimitOrderPen
		{
			get { return chartData.LimitOrderPen; }
			// The pen is kept in chartData, and Arrange repaints the order lines with it.
			set { chartData.LimitOrderPen = value; Arrange(); }
		}

		/// <summary>
		/// Does nothing without a Bars element. Each bars' panel and session data are recorded
		/// before the templates are copied, so later steps can detect which bars changed panel or
		/// session. XML children are matched to BarsArray by position.
		/// </summary>
		internal void LoadBarsDataFromXml(XmlDocument document, XmlElement element, bool ignoreSessionTemplate)
		{
			if (element["Bars"] == null)
				return;

			Hashtable oldBarsPanels = new Hashtable();
			Hashtable oldBarsSessionData = new Hashtable();
			foreach(Bars bs in BarsArray)
			{
				oldBarsPanels.Add(bs, bs.BarsData.Panel);
				oldBarsSessionData.Add(bs, bs.BarsData.SessionData);
			}

			int i = 0;
			foreach (XmlElement element1 in element["Bars"])
			{
				string[] name = new string[0];
				BarsData bd = new BarsData();
				Deserializer d = new Deserializer(document, name, typeof(BarsData));
				// If Deserialize throws, the exception is swallowed and the default BarsData built
				// above is copied instead.
				d.Root = element1["Bars"];
				try
				{
					bd = (BarsData)d.Deserialize();
				}
				catch { }

				// A HeikenAshi period is turned into Minute and given default settings before it
				// is copied onto the live bars.
				if (bd.Period.Id == PeriodType.HeikenAshi)
				{
					bd.Period.Id = PeriodType.Minute;
					BarsData.ApplyDefaultSettings(bd, false);
				}
				// i++ advances after indexing, so BarsArray[i - 1] is the same element; for the
				// first child both refer to BarsArray[0].
				BarsData.CopyTemplate(bd, BarsArray[i++].BarsData, BarsArray[i - 1].Period);
			}

			int oldChartPanelsCount = Panels.Length;
			// Uses the panel values after the copy. For example, panels 0 and 2 give a maximum of
			// 2, so a chart with one panel gets two more until Panels.Length is 3.
			int maxBarsPanel = -1;
			foreach (Bars key in oldBarsPanels.Keys)
			{
				if (key.BarsData.Panel > maxBarsPanel)
					maxBarsPanel = key.BarsData.Panel;
			}

			while (Panels.Length <= maxBarsPanel)
				AddPanel(false, null);

			// Only bars whose panel number differs from the recorded one are relocated.
			foreach (Bars bs in oldBarsPanels.Keys)
			{
				int oldPanelIdx = (int)oldBarsPanels[bs];
				if (oldPanelIdx != bs.BarsData.Panel)
					RelocateBarsToPanel(bs, bs.BarsData.Panel);
			}

			// Height ratios are recomputed only when panels were added, so an unchanged layout
			// keeps its heights.
			if (Panels.Length > oldChartPanelsCount)
				ReadjustPanelHeightRatios(false, null);

			if (!ignoreSessionTemplate)
			{
				// Only bars whose session data string changed are queued, each with a cloned
				// BarsData snapshot for the worker thread.
				ArrayList al = new ArrayList();
				foreach (Bars bs in oldBarsSessionData.Keys)
				{
					string sessionData = (string)oldBarsSessionData[bs];
					if (!sessionData.Equals(bs.BarsData.SessionData))
						al.Add(new object[] { bs, (BarsData)bs.BarsData.Clone() });
				}

				// The pending count is assigned before any work item is queued, so it is already
				// set when a worker starts.
				pendingBarsToLoad = al.Count;
				foreach (object[] o in al)
					ThreadPool.QueueUserWorkItem(new WaitCallback(AddBarsInWorkerThreadBarsData), new object[]{ o[0], o[1] });
			}
		}

		[Browsable(false)]
		public bool LoadExecutions
		{
			get { return loadExecutions; }
			set { loadExecutions = value; }
		}

		/// <summary>
		/// Returns without loading when the chart has no bars or any strategy is on it. Each bars
		/// series for the instrument queries its own time range and puts its executions on its own
		/// panel.
		/// </summary>
		internal void LoadExecutionsByAccount(Account account, Instrument instrumentToLoad)
		{
			if (BarsArray.Length == 0)
				return;

			// don't load executions if strategies are running
			if (Strategies.Length > 0)
				return;

			foreach (Bars bars in BarsArray)
			{
				if (bars.Instrument != instrumentToLoad)
					continue;

				#region cached
				// A first index of 0 with a last index of -1 marks an unfilled cache;
				// GetBarIndexesPainted overwrites both starting values through its out parameters.
				if (bars.cacheFirstIdxPainted == 0 && bars.cacheLastIdxPainted == -1)
				{
					int oldestBarPainted			= bars.Count - 1;
					int mostRecentBarPainted		= 0;
					GetBarIndexesPainted(bars, out oldestBarPainted, out mostRecentBarPainted);
					bars.cacheFirstIdxPainted		= oldestBarPainted;
					bars.cacheLastIdxPainted		= mostRecentBarPainted;
				}
				#endregion

				// Joins execution to instrument to master instrument. Instrument type and option
				// right are inlined as integers; name, strike, expiry, account and times are
				// parameters. The account filter is added only for a non-null account, so null
				// loads executions of all accounts.
				SelectProcedure select = new SelectProcedure
				(
					typeof(Execution),
						"select nt_execution.executionid, "
					+	"nt_execution.account, "
					+	"nt_execution.barindex, "
					+	"nt_execution.commission, "
					+	"nt_execution.counterid, "
					+	"nt_execution.entry, "
					+	"nt_execution.exchange, "
					+	"nt_execution.executiontime, "
					+	"nt_execution.instrument, "
					+	"nt_execution.ext, "
					+	"nt_execution.marketposition, "
					+	"nt_execution.maxprice, "
					+	"nt_execution.minprice, "
					+	"nt_execution.multiplier, "
					+	"nt_execution.name, "
					+	"nt_execution.orderid, "
					+	"nt_execution.ordertime, "
					+	"nt_execution.pos, "
					+	"nt_execution.provider, "
					+	"nt_execution.quantity, "
					+	"nt_execution.price, "
					+	"nt_execution.rate, "
					+	"nt_execution.token "
					+	"from nt_execution, nt_instrument, nt_masterinstrument "
					+	"where nt_execution.instrument = nt_instrument.id "
					+	"and nt_instrument.masterinstrument = nt_masterinstrument.id "
					+	"and nt_masterinstrument.name = @name "
					+	"and nt_masterinstrument.type = " + (int)instrumentToLoad.MasterInstrument.InstrumentType + " "
					+	"and nt_instrument.optionright = " + (int)instrumentToLoad.Right + " "
					+	"and nt_instrument.strikeprice = @strikeprice "
					+	"and nt_instrument.expiry = @expiry "
					+	(account != null ? "and nt_execution.account = @account " : String.Empty)
					+	"and executiontime >= @mintime and executiontime <= @maxtime "
					+	"order by executiontime, counterid"
				);
				select.AddParameter("@name",					 instrumentToLoad.MasterInstrument.Name);
				select.AddParameter("@expiry",					 instrumentToLoad.Expiry);
				select.AddParameter("@strikeprice",				 instrumentToLoad.StrikePrice);
				if (account != null)
					select.AddParameter("@account",					 account.Id);

				// note that we add a day in order to cover the full range of data Time below
				DateTime cutoff = (bars.Count > 0 && bars.GetTime(bars.Count - 1).Date > bars.To.Date
					? bars.GetTime(bars.Count - 1).Date
					: bars.To.Date).AddDays(1);
				// The upper bound is the later of the last bar's date and the To date, plus one
				// day: with To on day 5 and a last bar on day 6, the query runs to the start of
				// day 7 so all of day 6 is covered. Both bounds are raised to at least
				// Cbi.Globals.MinDate.
				select.AddParameter("@mintime",					 new DateTime(Math.Max(Cbi.Globals.MinDate.Ticks, bars.From.Date.Ticks)));
				select.AddParameter("@maxtime",					 new DateTime(Math.Max(Cbi.Globals.MinDate.Ticks, cutoff.Ticks)));

				// Computed once per bars series, so every execution loaded for it goes on the same
				// panel.
				int newPanelIdx = GetPanelIdx(bars);
				// The engine stays locked for the whole enumeration of results.
				lock (VeltaLia.Db.Globals.Engine)
				{
					foreach (Execution ex in VeltaLia.Db.Globals.Engine.GetObjectSet(select))
					{
						// Executions named "Virtual Entry Execution" are skipped, and each
						// result's instrument is checked again against the requested one.
						if (ex.Name == "Virtual Entry Execution")
							continue;

						// only add executions for same instrument
						if (!ex.Instrument.IsEqual(instrumentToLoad))
							continue;

						// this executions line up with this bars
						int barIdx				= bars.GetBar(ex.Time, true);
						// GetBar(ex.Time, true) gives the bar index that ties the marker to a bar
						// of this series.
						ChartExecution scex		= new ChartExecution(ex, barIdx);
						scex.Panel					= newPanelIdx;
						scex.ScaleJustification		= bars.ScaleJustification;
						scex.globalObjectBarSeries	= bars;

						lock (ChartObjects)
						{
							ChartObjects.Add(scex);
						}

						// Text of executions on the same bar is updated only when the basket index
						// found for the time lies inside the basket list.
						int idxb		 = GetFirstBasketIdx(scex.Time);
						if (chartObjectBaskets.Count > idxb)
						lock (chartObjectBaskets)
						{
							ChartExecution.UpdateTextOnSameBar((ArrayList)chartObjectBaskets[idxb], bars, barIdx);
						}

					} // foreach
				} // lock
			}

		}

		/// <summary>
		/// </summary>
		[Browsable(false)]
		public int MarginBottom
		{
			get { return marginBottom; }
			// Negative values are clamped to 0, so -5 stores 0.
			set { marginBottom = Math.Max(0, value); Arrange(); }
		}
		/// <summary>
		/// </summary>
		[Browsable(false)]
		public int MarginLeft
		{
			get { return marginLeft; }
			set { marginLeft = Math.Max(0, value); Arrange(); }
		}
		/// <summary>
		/// </summary>
		[Browsable(false)]
		public int MarginTop
		{
			get { return marginTop; }
			set { marginTop = Math.Max(0, value); Arrange(); }
		}

		/// <summary>
		/// Absolute value of max minus min.
		/// </summary>
		public static double MaxMinusMin(double max, double min)
		{
			// Never below 0.00001, so a flat range still gives a nonzero divisor: max = min = 10
			// returns 0.00001, and max 9 with min 10 returns 1.
			return Math.Max(Math.Abs(max - min), 0.00001);
		}

		/// <summary>
		/// Swaps the panel at index with the one below it; a negative index or the last panel is
		/// ignored.
		/// </summary>
		internal void MoveDownPanel(int index)
		{
			if (index < 0 || index >= panels.Length - 1)
				return;

			#region swap stuff
			// The panel number fields are swapped before the array slots, so if each panel's
			// number matched its position before the move, it still does afterwards.
			int i									= panels[index + 1].panel;
			panels[index + 1].panel					= panels[index].panel;
			panels[index].panel						= i;

			ChartPanel[] arr						= new ChartPanel[panels.Length];
			for (int idx = 0; idx < panels.Length; idx++)
				if (idx != index && idx != index + 1)
					arr[idx]						= panels[idx];

			arr[index]								= panels[index + 1];
			arr[index + 1]							= panels[index];
			panels									= arr;
			#endregion

			// The panel data list is cloned, swapped and reassigned rather than edited in place.
			ArrayList arrayList						= (ArrayList)chartData.panelData.Clone();
			PanelData panelData						= (PanelData)arrayList[index + 1];
			arrayList[index + 1]					= arrayList[index];
			arrayList[index]						= panelData;
			chartData.panelData						= arrayList;

			ReindexBarsPanels();

			#region rebind indicators
			// Indicators with an explicit panel follow their panel to its new position.
			foreach(IndicatorBase indicatorBase in indicators)
				if (indicatorBase.Panel == index)
					indicatorBase.Panel				= index + 1;
				else if (indicatorBase.Panel == index + 1)
					indicatorBase.Panel				= index;

			foreach(IndicatorBase indicatorBase in indicators)
			{
				// A negative Panel means the panel comes from the indicator's input; for those on
				// the two swapped panels, both cache fields are set to -1 and GetPanelIdx is
				// called again at once, its return value discarded.
				if (indicatorBase.Panel < 0)
					if (GetPanelIdx(indicatorBase) == index || GetPanelIdx(indicatorBase) == index + 1)
					{
						// raise dirty flag
						indicatorBase.cacheInputBarsPanel				= -1;
						indicatorBase.cacheInputIndicatorPanel			= -1;

						int dummy										= GetPanelIdx(indicatorBase);
					}
			}
			ResetIndicatorPanelCache();
			#endregion

			#region rebind objects
			// Chart objects are swapped under the collection's lock, like the indicators above.
			lock (chartObjects)
				foreach(ChartObject chartObject in chartObjects)
					if (chartObject.Panel == index)
						chartObject.Panel				= index + 1;
					else if (chartObject.Panel == index + 1)
						chartObject.Panel				= index;
			#endregion

			// The data box is rebuilt and sizes recomputed for the new panel order.
			InitDataBox();
			DoSizeChanged();
		}

		/// <summary>
		/// Rebuilds the old panel's indicator array without the dragged indicator and appends it at
		/// the end of the drop panel's array, updating both headers. The indicator's own Panel
		/// changes only when it holds a valid explicit index, so an indicator whose panel comes
		/// from its input keeps its negative value.
		/// </summary>
		internal void MoveIndicator(IndicatorBase draggedIndicator, int oldPanelIdx, int newPanelIdx)
		{
			ChartPanel dropPanel					= Panels[newPanelIdx];

			ArrayList newIndicatorList				= new ArrayList();
			foreach (IndicatorBase indicator in Panels[oldPanelIdx].indicators)
				if (indicator != draggedIndicator)
					newIndicatorList.Add(indicator);
			IndicatorBase[] arr = new IndicatorBase[newIndicatorList.Count];
			newIndicatorList.CopyTo(arr);
			Panels[oldPanelIdx].indicators			= arr;
			Panels[oldPanelIdx].UpdateHeaders();

			IndicatorBase[] brr						= new IndicatorBase[dropPanel.indicators.Length + 1];
			dropPanel.indicators.CopyTo(brr, 0);
			brr[brr.Length - 1]						= draggedIndicator;
			dropPanel.indicators					= brr;
			dropPanel.UpdateHeaders();

			if (draggedIndicator.Panel >= 0 && draggedIndicator.Panel < Panels.Length)
				draggedIndicator.Panel				= newPanelIdx;
		}

		/// <summary>
		/// </summary>
		internal TimeSpan NetTimePainted
		{
			get { return netTimePainted; }
			set { netTimePainted = value; }
		}

		/// <summary>
		/// Raised only when there are subscribers and the parent is a ChartForm, whose link button
		/// generation goes into the event arguments.
		/// </summary>
		internal void NotifyInstrumentSelectedEventHandler(Instrument instrument)
		{
			if (instrumentSelected != null && Parent is ChartForm)
				 instrumentSelected(this, new InstrumentNotifyEventArgs(instrument, (Parent as ChartForm).LinkButton.Generation));
		}

		/// <summary>
		/// A nested call made while this handler runs returns at once; the flag is cleared on both
		/// normal exits.
		/// </summary>
		internal void OnAccountChanged(object sender, EventArgs e)
		{
			if (inOnAccountChanged)
				return;
			inOnAccountChanged = true;

			#region HACK... BTW CANNOT CHANGE ACCOUNT DURING LOADING
			// While accounts are still loading, the trader's account selection is set back to the
			// entry parameters' selection and nothing is reloaded.
			if (ctrChartTraderControl.EntryParameters.accountsLoading)
			{
				// HACK
				ctrChartTraderControl.cboAccount.SelectedItem = ctrChartTraderControl.EntryParameters.cboAccount.SelectedItem;
				inOnAccountChanged = false;
				return;
			}
			#endregion

			// Executions are cleared and reloaded only when there is no color series and no
			// strategy on the chart.
			if (saColorSeries == null && Strategies.Length == 0)
				RemoveExecutionsByAccount(null);

			// in the non trader chart trader just displays a record of the account selected
			ctrChartTraderControl.EntryParameters.cboAccount.SelectedItem				 = ctrChartTraderControl.cboAccount.SelectedItem;

			// reload executions for each instrument on the chart
			if (saColorSeries == null && Strategies.Length == 0)
			{
				// Distinct instruments are collected so each is queried once; with the chart
				// trader disabled the account is null, which loads executions of all accounts.
				ArrayList instruments				= new ArrayList();
				foreach(Bars bars in BarsArray)
					if (!instruments.Contains(bars.Instrument))
						instruments.Add(bars.Instrument);

				foreach (Instrument instrument in instruments)
					LoadExecutionsByAccount(
						(ChartTraderEnabled ?
						ctrChartTraderControl.Account
						: null),
						instrument);
			}

			// The trader's display, cursor and selection are reset before the layout is
			// recomputed.
			chartTrader.ResetDisplay();
			chartTrader.ResetCursor();
			chartTrader.ResetSelected();
			Arrange();

			inOnAccountChanged = false;
		}

		private void OnAccountReset(object sender, EventArgs e)
		{
			// Removes that account's executions and drops the current execution when its account
			// Id matches, then passes the reset on to the chart trader.
			RemoveExecutionsByAccount((Account)sender);

			// if we have any outstandinfg orders it's time to forget about them
			if (currentExecution != null && currentExecution.Execution.Account.Id == ((Account)sender).Id)
				currentExecution = null;

			chartTrader.AccountReset((Account)sender);

			Arrange();
		}

		private void OnActivated(object sender, EventArgs e)
		{
			// Focus goes to the chart panel when the mouse is over the chart, otherwise to the
			// quantity selector.
			activated = true;
			Arrange();
			if (isMouseOnChart)
				pnlChart.Focus();
			else
				chartTrader.quantitySelector.Focus();
		}

		/// <summary>
		/// Updates for bars not on this chart, matched by reference, are ignored. The common
		/// session is advanced only when the bars hold data and e.Last is not negative. Painting
		/// waits for the needsRepaint flag instead of happening here.
		/// </summary>
		private void OnBar(object sender, BarUpdateEventArgs e)
		{
			if (BarsArray.Length == 0)
				return;

			Bars bars					= null;
			foreach (Bars bs in BarsArray)
				if (bs == e.Bars)
                {
					bars = bs;
                }

			if (bars == null)
				return;

			if (e.Bars.Count > 0 && e.Last >= 0)
				commonSession.Update(e.Bars.GetTimeEnd(e.Last));

			RecalculateLastBarPainted();

			needsRepaint		= true;
		}

		/// <summary>
		/// Returns when reloads are disabled or a color series exists. Bars whose instrument string
		/// and built-from period match the event are removed and added again from a clone of their
		/// BarsData; their z-order is recorded and indicators reading them are disabled first.
		/// </summary>
		private void OnBarsReload(object sender, BarsReloadEventArgs e)
		{
			if (!BarsReloadEnabled)
				return;

			// a colorSeries just asks for data
			if (saColorSeries != null && saColorSeries.Length > 0)
				return;

			// single out bars that would suffer
			ArrayList barsToReload						= new ArrayList();
			foreach (Bars bars in BarsArray)
				if (bars.Instrument.ToString() == e.Instrument.ToString()
				&&	bars.BarsType.BuiltFrom == e.BuildFromPeriodType)
					barsToReload.Add(bars);

			// The pending count is increased rather than set, since other loads may still be
			// pending; scale reset and panel height recalculation are turned off because the
			// charts are adjusted by hand.
			pendingBarsToLoad								+= barsToReload.Count;
			omitScaleReset									= true;									// as we manually are going to adjust charts
			allowPanelHeighRecalculate						= false;								// as we manually are going to adjust charts

			#region reload bars based on the old BarsData-templates with new timespan...
			foreach (Bars bars in barsToReload)
			{
				barsToReloadZOrder.Add(bars.ZOrder);

				#region disable associated indicators
				ArrayList indicatorList = new ArrayList();
				foreach (IndicatorBase associatedIndicator in Indicators)
				{
					bool isAssociated = false;
					foreach (Bars bs in associatedIndicator.BarsArray)
						if (bs == bars)
						{
							isAssociated = true;
							break;
						}
					if (isAssociated)
						indicatorList.Add(associatedIndicator);
				}

				foreach (IndicatorBase indicator in indicatorList)
					indicator.Enabled						= false;
				#endregion

				BarsData bd									= (BarsData)bars.barsData.Clone();

				// The bars' panel is kept while the bars are removed and added again, when that
				// panel still exists.
				if (bars.Panel < Panels.Length)					// Restore priority if charts are open
					barsPanelsToKeep.Add(Panels[bars.Panel]);	// Restore priority if charts are open

				// Revalue datetimes of ChartObject.Time
				UpdateChartObjectsLastSeen(bars);

				Remove(bars, true);

				#region MyRegion
				if (Cbi.Globals.ReplayConnection != null)
				{
					if (bd.RangeType == RangeType.CustomRange)
					{
						// During replay the range ends the day before the replay start; a custom
						// range keeps its length in whole days, so a 30-day range ends the day
						// before the replay start and begins 30 days earlier.
						int days					= (int)bd.To.Subtract(bd.From).TotalDays;
						bd.To						= ((ReplayOptions)Cbi.Globals.ReplayConnection.Options).From.AddDays(-1);

						bd.From						= bd.To.AddDays(-days);
					}
					else
						bd.To						= ((ReplayOptions)Cbi.Globals.ReplayConnection.Options).From.AddDays(-1);

					AddBars(bd,
							bars.SplitAdjusted,
							bars.DividendAdjusted,
							bars.forceReloadFromProvider,
							null);
				}
				else
				{
					// When ChartOpenedInMR is set, a custom range is moved to end now with the
					// same day count, and any other range ends today; otherwise the cloned range
					// is reused unchanged.
					if (ChartOpenedInMR)
						if (bd.RangeType == RangeType.CustomRange)
						{
							int days				= ((int)bd.To.Subtract(bd.From).TotalDays);
							bd.To					= DateTime.Now;

							bd.From					= bd.To.AddDays(-days);
						}
						else
							bd.To					= DateTime.Now.Date;

					AddBars(bd,
							bars.SplitAdjusted,
							bars.DividendAdjusted,
							bars.forceReloadFromProvider,
							null);
				}
				#endregion

				// Cleared after each bars series so the list holds only the panel of the series
				// being reloaded.
				barsPanelsToKeep.Clear();
			}
			// Outside replay, the flag is cleared only after at least one bars series was actually
			// reloaded.
			if (Cbi.Globals.ReplayConnection == null && ChartOpenedInMR)
			{
				if (barsToReload.Count > 0)
					ChartOpenedInMR = false;
			}
			#endregion
		}

		private void OnChartDataBoxVisibleChanged(object sender, EventArgs e)
		{
			// Both the menu item and the toolbar button follow the shared data box's visibility.
			dataWindowMenuItem.Checked = Gui.Globals.ChartDataBox.Visible;
			btnDataBox.Checked = Gui.Globals.ChartDataBox.Visible;
		}

		private void OnConnectionStatusChanged(object sender, ConnectionStatusEventArgs e)
		{
			// Account handlers are attached only on a change from Connecting to Connected; the
			// IsRealtime setter covers connections already connected when the chart went real
			// time.
			if (e.Status == ConnectionStatus.Connected && e.OldStatus == ConnectionStatus.Connecting)
			{
				lock (e.Connection.Accounts)
				foreach (Account account in e.Connection.Accounts)
				{
					account.Execution       += new ExecutionUpdateEventHandler(OnExecutionUpdate);
					account.OrderStatus     += new OrderStatusEventHandler(chartTrader.OnOrderStatus);
					account.PositionUpdate  += new PositionUpdateEventHandler(chartTrader.OnPositionUpdate);
				}

				// A feed without history reloads no bars on connect, and the accounts' recovered orders
				// and positions came before this status: the trader gets its instrument (the new
				// connection's quotes) and its display as after a reload.
				Bars primary = GetPrimarySeries();
				// The trader gets the primary series' instrument only when a primary series
				// exists.
				if (primary != null)
					ctrChartTraderControl.Instrument = primary.Instrument;
				chartTrader.ResetDisplay();
			}
			else if (e.Status == ConnectionStatus.Disconnected)
			{
				lock (e.Connection.Accounts)
				{
					foreach (Account account in e.Connection.Accounts)
					{
						account.Execution       -= new ExecutionUpdateEventHandler(OnExecutionUpdate);
						account.OrderStatus     -= new OrderStatusEventHandler(chartTrader.OnOrderStatus);
						account.PositionUpdate  -= new PositionUpdateEventHandler(chartTrader.OnPositionUpdate);


						// reset connected strategy state flags
						lock (account.Strategies)
							foreach (StrategyBase strategyBase in account.Strategies)
								if (Remove(strategyBase))
								{
									strategyBase.Enabled = false;
									Add(strategyBase);
								}
					}
				}
				chartTrader.ResetDisplay();
			}

			// Any connection that comes up while a replay connection exists sets both flags, so
			// the next bar reload shifts its ranges as in OnBarsReload.
			if (e.Status == ConnectionStatus.Connected && Cbi.Globals.ReplayConnection != null)
			{
				#region refresh on close next
				ChartOpenedInMR = true;
				delayedChartOpenedInMR = true;
				#endregion
			}

			// Strategies are offered only with the chart trader off, at least one account, and no
			// direct license; the performance item also needs a strategy on the chart.
			strategiesMenuItem.Enabled = btnStrategies.Enabled =
			!ChartTraderEnabled && Cbi.Globals.Accounts.Count > 0
			&&	!License.IsDirect;
			strategyPerformanceMenuItem.Enabled = strategiesMenuItem.Enabled && Strategies.Length > 0;

			btnStrategies.ToolTipText = License.IsDirect
			? strategyDisabledTextDirect
			: strategiesMenuItem.Enabled ? "Strategies" : strategyDisabledText;

			#region Feedback
			// The first panel is marked as waiting for a reload only for a chart hosted directly
			// in a ChartForm that has at least one panel.
			if (e.Status == ConnectionStatus.Connected 			// is activating a connection
			&&	this.Parent != null									// is embedded somewhere
			&&	this.Parent.GetType() == typeof(ChartForm)			// embedded into a chart window
			&&  Panels.Length > 0)									// a Place to display must exist in the control
				Panels[0].WaitingForReloadComplete = true;
			#endregion

			Arrange();
		}
	}
}
