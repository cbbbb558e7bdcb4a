/*
 * Drives market replay from a small topmost form. A date range picked by the user is scanned for
 * per-day tick (.ntm) and depth (.nt2) recordings, and the spans found are stored per file name,
 * giving the local-time window minTimeAvailable..maxTimeAvailable. The trackbar position is whole
 * seconds after minTimeAvailable, and a one-second timer copies connection.Now into TimeLocal so
 * the caption and thumb follow playback. Buttons set ReplaySpeed. Changing the range or dragging
 * the thumb updates the replay connection's ReplayOptions, reloads bars and calls GoTo, which
 * stops strategies, resets simulated accounts, restarts running streams and rebuilds chart
 * indicators.
 */
#region Using directives
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Runtime;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32; 
using VeltaLia.Cbi;
using VeltaLia.Indicator;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.Strategy;
#endregion
namespace VeltaLia.Data
{
	internal class ReplayControlCenter : System.Windows.Forms.Form
	{
		// # private/protected vars
		private System.Collections.SortedList										instrument2ReplayFiles			= new System.Collections.SortedList();
		private System.Windows.Forms.Panel											panel1;
		private System.Windows.Forms.Button										btnStartStop;
		private System.Windows.Forms.Button										btnPause;
		private System.Windows.Forms.Button										btnFast;
		private System.Windows.Forms.TrackBar										trkTime;
		private System.Windows.Forms.ToolTip										toolTip1;
		private System.Windows.Forms.Label										label1;
		private System.Windows.Forms.DateTimePicker								dtpFrom;
		private System.Windows.Forms.DateTimePicker								dtpTo;
		private System.Windows.Forms.Label										label2;
		private System.ComponentModel.IContainer									components;

		private VeltaLia.Cbi.Connection											connection;
		/// <summary>
		/// True while a picker's calendar is open, so OnDateChanged ignores intermediate values
		/// until CloseUp.
		/// </summary>
		private bool																	inDropDown							= false;
		/// <summary>
		/// Starts true so the picker assignments in the constructor and any DoReloadBars call do
		/// nothing until OnLoad clears it.
		/// </summary>
		private bool																	loading								= true;
		/// <summary>
		/// Est-zone calendar dates of the available window, set at the end of UpdateAvailableData;
		/// SetFromToDate only writes ReplayOptions From/To inside them.
		/// </summary>
		private DateTime															maxDateAvailable			= DateTime.MinValue;
		private DateTime															minDateAvailable			= DateTime.MaxValue;
		/// <summary>
		/// Local-time bounds of the recorded data. Both start inverted (Min/Max) so the first file
		/// found replaces them; if they are still inverted after a scan, a fallback window is used.
		/// </summary>
		private DateTime															maxTimeAvailable			= DateTime.MinValue;
		internal DateTime															minTimeAvailable			= DateTime.MaxValue;
		private int																		oldReplaySpeed					= 0;
		private int																		replaySpeed							= 0;
		/// <summary>
		/// ReplayOptions.FromTime for which bars were last reloaded; SetFromToDate reloads only
		/// when it changes.
		/// </summary>
		private DateTime															saveFromTime					= VeltaLia.Cbi.Globals.MinDate;
		/// <summary>
		/// Picker date range for which bars were last reloaded; the play, fast and trackbar
		/// handlers compare the pickers against saveFrom and saveTo to decide whether a reload is
		/// due.
		/// </summary>
		private DateTime															saveFrom							= VeltaLia.Cbi.Globals.MinDate;
		private DateTime															saveTo								= VeltaLia.Cbi.Globals.MinDate;
		/// <summary>
		/// Set by the trackbar Scroll event. While true, the TimeLocal setter ignores updates, so
		/// timer ticks do not move the thumb during a drag. Mouse down and GoTo clear it.
		/// </summary>
		private bool																	scrolling							= false;
		/// <summary>
		/// UI-thread timer, not part of components, so Dispose releases it separately.
		/// </summary>
		private System.Windows.Forms.Timer										timer									= new System.Windows.Forms.Timer();
		private DateTime															timeLocal							= VeltaLia.Cbi.Globals.MinDate;
		/// <summary>
		/// Set by TimeLocal when a time past maxTimeAvailable arrives; other code reads it through
		/// ThrowPendingEvents.
		/// </summary>
		private bool																	throwPendingEvents		= false;
		// Constructor / Finalizer
		public ReplayControlCenter()
		{
			InitializeComponent();
			VeltaLia.Gui.Globals.SetAutoScale(this);
			Icon	= VeltaLia.Gui.Globals.Icon;
			
			dtpFrom.Format				= DateTimePickerFormat.Custom;
			dtpFrom.CustomFormat	= VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern;
			// Both pickers default to yesterday; loading is still true, so their ValueChanged
			// handlers return at once.
			dtpFrom.Value					= DateTime.Now.AddDays(-1).Date;
			
			dtpTo.Format					= DateTimePickerFormat.Custom;
			dtpTo.CustomFormat		= VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern;
			dtpTo.Value						= DateTime.Now.AddDays(-1).Date;

			trkTime.Value					= trkTime.Minimum;
			
			HelpRequested					+= new HelpEventHandler(OnHelpRequested);
			
			// Ticks every second whatever the speed; OnTimerTick returns early while paused or
			// disconnected.
			timer.Interval				= 1000;
			timer.Tick						+= new EventHandler(OnTimerTick);
			timer.Start();
		}
		protected override void Dispose(bool disposing)
		{
			timer.Dispose();			
			// Clean up any resources used.
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}
		/// <summary>
		/// Designer layout. Both pickers share the OnDateChanged, OnDropDown and OnCloseUp
		/// handlers, and OnDateChanged tells them apart by sender. The trackbar moves one second
		/// per large change.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReplayControlCenter));
			this.btnStartStop = new System.Windows.Forms.Button();
			this.btnPause = new System.Windows.Forms.Button();
			this.btnFast = new System.Windows.Forms.Button();
			this.trkTime = new System.Windows.Forms.TrackBar();
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.dtpFrom = new System.Windows.Forms.DateTimePicker();
			this.dtpTo = new System.Windows.Forms.DateTimePicker();
			this.label2 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.trkTime)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnStartStop
			// 
			this.btnStartStop.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnStartStop.BackgroundImage")));
			this.btnStartStop.Location = new System.Drawing.Point(3, 0);
			this.btnStartStop.Name = "btnStartStop";
			this.btnStartStop.Size = new System.Drawing.Size(40, 40);
			this.btnStartStop.TabIndex = 10;
			this.toolTip1.SetToolTip(this.btnStartStop, "Play at 1x speed");
			this.btnStartStop.Click += new System.EventHandler(this.OnStartStopClick);
			// 
			// btnPause
			// 
			this.btnPause.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnPause.BackgroundImage")));
			this.btnPause.Location = new System.Drawing.Point(40, 0);
			this.btnPause.Name = "btnPause";
			this.btnPause.Size = new System.Drawing.Size(40, 40);
			this.btnPause.TabIndex = 11;
			this.toolTip1.SetToolTip(this.btnPause, "Pause market replay");
			this.btnPause.Click += new System.EventHandler(this.OnPauseClick);
			// 
			// btnFast
			// 
			this.btnFast.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnFast.BackgroundImage")));
			this.btnFast.Location = new System.Drawing.Point(80, 0);
			this.btnFast.Name = "btnFast";
			this.btnFast.Size = new System.Drawing.Size(40, 40);
			this.btnFast.TabIndex = 12;
			this.toolTip1.SetToolTip(this.btnFast, "Increase playback speed");
			this.btnFast.Click += new System.EventHandler(this.OnFastClick);
			// 
			// trkTime
			// 
			this.trkTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
			this.trkTime.LargeChange = 1;
			this.trkTime.Location = new System.Drawing.Point(119, 5);
			this.trkTime.Name = "trkTime";
			this.trkTime.Size = new System.Drawing.Size(190, 56);
			this.trkTime.TabIndex = 13;
			this.trkTime.TickStyle = System.Windows.Forms.TickStyle.None;
			this.toolTip1.SetToolTip(this.trkTime, "Fast forward/Rewind");
			this.trkTime.Value = 1;
			this.trkTime.Scroll += new System.EventHandler(this.OnScroll);
			this.trkTime.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTrackBarMouseDown);
			this.trkTime.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnTrackBarMouseUp);
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.btnStartStop);
			this.panel1.Controls.Add(this.trkTime);
			this.panel1.Controls.Add(this.btnPause);
			this.panel1.Controls.Add(this.btnFast);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 30);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(313, 44);
			this.panel1.TabIndex = 4;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(10, 3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(51, 25);
			this.label1.TabIndex = 5;
			this.label1.Text = "From:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// dtpFrom
			// 
			this.dtpFrom.Location = new System.Drawing.Point(58, 3);
			this.dtpFrom.Name = "dtpFrom";
			this.dtpFrom.Size = new System.Drawing.Size(100, 22);
			this.dtpFrom.TabIndex = 1;
			this.dtpFrom.ValueChanged += new System.EventHandler(this.OnDateChanged);
			this.dtpFrom.DropDown += new System.EventHandler(this.OnDropDown);
			this.dtpFrom.CloseUp += new System.EventHandler(this.OnCloseUp);
			// 
			// dtpTo
			// 
			this.dtpTo.Location = new System.Drawing.Point(202, 3);
			this.dtpTo.Name = "dtpTo";
			this.dtpTo.Size = new System.Drawing.Size(100, 22);
			this.dtpTo.TabIndex = 2;
			this.dtpTo.ValueChanged += new System.EventHandler(this.OnDateChanged);
			this.dtpTo.DropDown += new System.EventHandler(this.OnDropDown);
			this.dtpTo.CloseUp += new System.EventHandler(this.OnCloseUp);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(170, 3);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(37, 25);
			this.label2.TabIndex = 7;
			this.label2.Text = "To:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ReplayControlCenter
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(313, 74);
			this.ControlBox = false;
			this.Controls.Add(this.dtpTo);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.dtpFrom);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ReplayControlCenter";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Replay";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.OnLoad);
			this.VisibleChanged += new System.EventHandler(this.OnReplayControlCenterVisibleChanged);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			((System.ComponentModel.ISupportInitialize)(this.trkTime)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
		}

		// # public properties
		internal VeltaLia.Cbi.Connection Connection
		{
			get { return connection; }
			set { connection = value; }
		}
		/// <summary>
		/// Asks Bars to reload pooled bars for the replay connection over its ReplayOptions
		/// From..To range. The cast expects Options to be a ReplayOptions.
		/// </summary>
		internal void DoReloadBars()
		{
			if (loading)
				return;
			
			if (VeltaLia.Cbi.Globals.ReplayConnection != null)
				Bars.DoReloadPoolBars(VeltaLia.Cbi.Globals.ReplayConnection, (VeltaLia.Cbi.Globals.ReplayConnection.Options as ReplayOptions).From, (VeltaLia.Cbi.Globals.ReplayConnection.Options as ReplayOptions).To, true);
		}
		/// <summary>
		/// Moves the replay to newDate, in steps that depend on each other. Strategies are stopped,
		/// accounts reset once background jobs finish, the clock set, streams restarted, and bar
		/// loads awaited. Only then are strategies redeployed, later drawings trimmed and
		/// indicators rebuilt.
		/// </summary>
		internal void GoTo(DateTime newDate)
		{
			// Maps each running top-level script strategy to its chart control, null when it has
			// none; that null decides below whether it is cloned or re-added.
			Hashtable	account2Chartcontrol	= new Hashtable();
			
			foreach (Account account in connection.Accounts)
				lock (account.Strategies)
					foreach (StrategyBase strategy in account.Strategies)
					{
						// Only those strategies are remembered, but every strategy on every
						// account is stopped, and a current-generation strategy is detached from
						// its chart.
						if(strategy.Running && strategy.TopLevel && strategy.IsNinjaScript)
							account2Chartcontrol.Add(strategy, strategy.chartControl); // put strategy in basket and remembers chart attachment determine later which strategies need to be deployed
						
						strategy.afterSimAccountReset = true;
						strategy.Running = false;
						if (strategy.chartControl != null && strategy.newGeneration == strategy)
							strategy.chartControl.Remove(strategy);
					}

			// Sleeping 10 ms with Application.DoEvents keeps the UI pumping messages while jobs
			// drain, so other handlers can run re-entrantly here. The simulation reset of every
			// account happens only once PendingJobs reaches zero.
			lock (Db.Globals.syncNewJobs) // wait for all jobs to be done
			{
				while(Db.Globals.PendingJobs > 0)
				{
					Thread.Sleep(10);
					Application.DoEvents();
				}	
				foreach (Account account in connection.Accounts)
					account.SimulationReset(true);
			}
			
			scrolling					= false;
			// scrolling is cleared first because the TimeLocal setter ignores values while it is
			// set; the same time also becomes the connection's Now.
			TimeLocal 				= connection.Now = newDate;
			// When newDate's Est date differs from ReplayOptions.From, the range and FromTime are
			// re-derived from the trackbar, which may reload bars.
			if (TimeZoneInfo.ConvertTime(newDate, TimeZoneInfo.Local, VeltaLia.Cbi.Globals.Est).Date != (VeltaLia.Cbi.Globals.ReplayConnection.Options as ReplayOptions).From)
				SetFromToDate();

			// Cancels and restarts every running market data and depth stream with the speed held
			// at zero.
			Reset();

			// Strategies and indicators are reattached only after no chart has bar loads pending.
			foreach (ChartForm chartForm in WorkspaceOptions.ChartForms)
				if (chartForm.ChartControl != null)
					while (chartForm.ChartControl.pendingBarsToLoad > 0)
					{
						Thread.Sleep(10);
						Application.DoEvents();
					}
						
			// A strategy without a chart is cloned, linked to the old one through NewGeneration,
			// stripped of orders and executions, given the same bars period and instrument, and
			// started. A chart-attached one is cleared and re-added to its remembered chart
			// control.
			foreach (StrategyBase strategy in account2Chartcontrol.Keys)
			{
				if (account2Chartcontrol[strategy] == null) // this strategy needs to deployed
				{
					StrategyBase newStrategy	= (StrategyBase) strategy.Clone();
					if (newStrategy == null)
						continue;
					newStrategy.NewGeneration(strategy);
					newStrategy.Executions.Clear();
					newStrategy.Orders.Clear();
					newStrategy.SetBarsPeriodInstrument(strategy.BarsPeriod, strategy.Instrument);
					newStrategy.Running		= true;					
				}
				else
				{
					strategy.Executions.Clear();
					strategy.Orders.Clear();
					(account2Chartcontrol[strategy] as ChartControl).Add(strategy);
				}
			}
				
			// Each chart's session is reset and drawings past the end are removed. Equidistant
			// charts cut after the last bar of the first series, and only if a series exists.
			// Time-based charts cut after the session's BarsMaxTime.
			foreach (Component component in WorkspaceOptions.GetComponentsInCurrentWorkspace())
				if (component is ChartForm)
				{
					ChartControl	chartControl	= (component as ChartForm).ChartControl;
					chartControl.commonSession.Reset();
					if (chartControl.EquidistantBars && chartControl.BarsArray.Length > 0)
						chartControl.RemoveDrawingObjectsAfterBar(chartControl.BarsArray[0].Count - 1);
					else if(!chartControl.EquidistantBars)
						chartControl.RemoveDrawingObjectsAfterTime(chartControl.commonSession.BarsMaxTime);
				}

			//indicator update replay
			foreach (ChartForm chartForm in WorkspaceOptions.ChartForms)
			{
				// newI2Config maps a first clone to the chart, first bars period and first
				// instrument of the indicator it came from. indicatorsToRemove takes every
				// non-strategy indicator, so one that had an exception is removed but not
				// recreated.
				Hashtable newI2Config = new Hashtable();
				ArrayList indicatorsToRemove = new ArrayList();

				foreach ( IndicatorBase oldI in chartForm.ChartControl.Indicators)
				{
					if (oldI.Strategy != null) continue; //ignore strategyindicators, they belong to the strategy

					if (!oldI.hadException)
					{
						// because the same indicator object can be used for different instruments / bar periods, we only clone once
						IndicatorBase newI = (IndicatorBase) oldI.Clone();
						if (newI == null)
							continue;

						// cloned new indicators is still connected to last confgurtution until we clone it, get the same configuration from a not connected indicator
						newI.Input = oldI.Inputs[0];
						newI2Config.Add(newI,new object[]{oldI.ChartControl, oldI.BarsPeriods[0], oldI.Instruments[0]});
					}
					indicatorsToRemove.Add(oldI); // remember old indicator in list which needs to be removed later
				}

				//copy chart panel configuration (sizes, etc.)
				ArrayList oldPanelConfig = new ArrayList();
				foreach(PanelData p in chartForm.ChartControl.chartData.panelData)
					oldPanelConfig.Add(p.Clone());

				ArrayList oldBarsAssignements = new ArrayList();
				foreach (Bars b in chartForm.ChartControl.BarsArray)
					oldBarsAssignements.Add(chartForm.ChartControl.GetPanelIdx(b));				


				//remove all old NJ indicators
				foreach(IndicatorBase i in indicatorsToRemove)
					chartForm.ChartControl.Remove(i);

				//recreate all indicators
				foreach (IndicatorBase k in newI2Config.Keys)
				{
					// The first clone k only carries configuration; the indicator placed on the
					// chart is a clone of k, set to the saved chart, period and instrument and to
					// k's input.
					IndicatorBase newIndicator =  (IndicatorBase) k.Clone();
					if(newIndicator==null) continue; 		//clone is null if assembly compilation failed -> ignore this indicator this time

					newIndicator.SetBarsPeriodInstrument(((newI2Config[k] as object[])[1] as Period),((newI2Config[k] as object[])[2] as Instrument)); //assign new bar & instrument, this will disconnect indicator from last config again
					newIndicator.ChartControl		= (newI2Config[k] as object[])[0] as ChartControl;
					newIndicator.Input				= k.Inputs[0];					// restore user defined indicator settings
					newIndicator.SetUp();

					newIndicator.ChartControl.AddNow(newIndicator); // adds indicator to chart, does not wait for drawing update, bar messages etc has to get through before

					newIndicator.InputInitialize();

					//reset indicator, new bars will be recalculated after GoTo(); PER-31263 changed from SetUp() to InputInitialize() to force new array size
					if (!newIndicator.Disposed)
					{
						// Only when the recreated indicator survived setup is it enabled and the
						// configuration clone k disposed; a Dispose failure is logged and the loop
						// continues.
						newIndicator.Enabled		= true;					// force OnMarketData(), SetUp() is called automatically if disposed state is changed
						try
						{
							k.Dispose();
						}
						catch (Exception dispEx)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for indicator '"+k.GetType().Name+"': "+dispEx.Message, LogLevel.Error));
						}
					}
				}

				//check that chartpanels are identical before replay and after creating new indicator
				int maxreplayChartPanel = 0;
				// Adds panels until the highest panel index any Bars uses exists; with bars in
				// panels 0 and 2 and two panels present, one panel is added, giving three.
				foreach(Bars b in chartForm.ChartControl.BarsArray)
					if(b.Panel>maxreplayChartPanel) maxreplayChartPanel = b.Panel;
				while(chartForm.ChartControl.Panels.Length <= maxreplayChartPanel) 
					chartForm.ChartControl.AddPanel(false, null);

				// reassign barsarrays to panels in case new indicator barsarray is allocated in wrong panel
				for(int i=0; i<oldBarsAssignements.Count; i++)
				{
					// Bars are matched to their recorded panel indices by position in BarsArray,
					// so a chart that now has fewer series stops at the shorter length.
					if(i>=chartForm.ChartControl.BarsArray.Length) break;
					int panelIdxToBeRestored = (int)oldBarsAssignements[i];
					Bars barsToReassign = chartForm.ChartControl.BarsArray[i];
					if(panelIdxToBeRestored != chartForm.ChartControl.GetPanelIdx(barsToReassign))
						chartForm.ChartControl.RelocateBarsToPanel(barsToReassign, panelIdxToBeRestored); 
				}

				//restore old lower (non equidistant) panel user settings its available again (same number of panels)
				if (chartForm.ChartControl.chartData.panelData.Count == oldPanelConfig.Count)
				{
					// The saved panel settings are reused only when the panel count still matches;
					// a size recalculation runs only if some indicator was removed.
					chartForm.ChartControl.chartData.panelData = oldPanelConfig;
					if(indicatorsToRemove.Count>0)
						chartForm.ChartControl.DoSizeChanged();
				}

			}

		}


		/// <summary>
		/// Returns the live list that UpdateAvailableData refills, not a copy.
		/// </summary>
		internal SortedList Instrument2ReplayFiles
		{
			get { return instrument2ReplayFiles; }
		}
		/// <summary>
		/// Clears the flag first so the change handler runs once with the value finally picked.
		/// </summary>
		private void OnCloseUp(object sender, EventArgs e)
		{
			inDropDown = false;
			OnDateChanged(sender, e);
		}
		/// <summary>
		/// Pauses the replay, keeps From no later than To, then rescans. When the order is broken,
		/// the other picker takes the changed picker's value: From set past To pulls To forward.
		/// </summary>
		private void OnDateChanged(object sender, EventArgs e)
		{
			if (loading || inDropDown)
				return;
			ReplaySpeed = 0;
			
			if (sender != null)
			{
				DateTime from = dtpFrom.Value;
				// Assigning the other picker's Value raises its ValueChanged, so this handler
				// re-enters with ordered dates and rescans before the outer call continues.
				if (from.Date > dtpTo.Value.Date)
				{
					if (sender == dtpFrom)
						dtpTo.Value					= dtpFrom.Value;
					else
						dtpFrom.Value	= dtpTo.Value;
				}
			}
			// Each rescan ends in GoTo(minTimeAvailable), so any accepted date change rewinds to
			// the start of the new window.
			UpdateAvailableData();
		}
		private void OnDropDown(object sender, EventArgs e)
		{
			inDropDown = true;
		}
		/// <summary>
		/// If the pickers differ from the last loaded range, bars are reloaded and the replay jumps
		/// to From before speeding up.
		/// </summary>
		private void OnFastClick(object sender, EventArgs e)
		{
			if (saveFrom != dtpFrom.Value.Date || saveTo != dtpTo.Value.Date)
			{
				DoReloadBars();
				GoTo(dtpFrom.Value);
				
				saveFrom				= dtpFrom.Value.Date;
				saveTo					= dtpTo.Value.Date;
			}

			// Steps through 1, 2, 3, 4, 6, 8, 10, 15, 20, 30, 50, 100, 200, 300, 500; at 500 or
			// any unlisted speed nothing matches and the speed stays, while 8 becomes 10.
			oldReplaySpeed = 0;
			switch (ReplaySpeed)
			{
				case 0:		ReplaySpeed =  1;	break;
				case 1:		ReplaySpeed =  2;	break;
				case 2:		ReplaySpeed =  3; break;
				case 3:		ReplaySpeed =  4;	break;
				case 4:		ReplaySpeed =  6;	break;
				case 6:		ReplaySpeed =  8;	break;
				case 8:		ReplaySpeed = 10;	break;
				case 10:	ReplaySpeed = 15;	break;
				case 15:	ReplaySpeed = 20;	break;
				case 20:	ReplaySpeed = 30;	break;
				case 30:	ReplaySpeed = 50;	break;
				case 50:	ReplaySpeed = 100;break;
				case 100:	ReplaySpeed = 200;break;
				case 200:	ReplaySpeed = 300;break;
				case 300:	ReplaySpeed = 500;break;
			}
			UpdateCaption(timeLocal);
		}
		/// <summary>
		/// Unless the application is exiting, closing just hides the form, which raises
		/// VisibleChanged and saves its location.
		/// </summary>
		private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (!VeltaLia.Gui.Globals.ApplicationExiting)
			{
				Visible	= false;
				e.Cancel = true;
			}
		}
		private void OnHelpRequested(object sender, HelpEventArgs e)
		{
			Help.ShowHelp(VeltaLia.Gui.Globals.DummyHelpForm, VeltaLia.Gui.Globals.HelpNameSpace, "Market_Replay.htm");
			e.Handled = true;
		}
		/// <summary>
		/// loading is cleared first, so the picker assignments below already run OnDateChanged.
		/// </summary>
		private void OnLoad(object sender, System.EventArgs e)
		{
			loading										= false;
			ArrayList dataDirs				= new ArrayList();
			// Folder names are sorted as strings and reversed, so index 0 is the newest and the
			// last entry the oldest, each parsed as yyyyMMdd. Both names are parsed before any
			// assignment, so a name that fails to parse leaves the options and pickers unchanged.
			foreach (string dataDir in Directory.GetDirectories(VeltaLia.Cbi.Core.DbDir + "data"))
				dataDirs.Add(dataDir);
			dataDirs.Sort();
			dataDirs.Reverse();
			if (dataDirs.Count > 0)
				try
				{
					DateTime from = DateTime.ParseExact(System.IO.Path.GetFileNameWithoutExtension((String)dataDirs[dataDirs.Count - 1]), "yyyyMMdd", CultureInfo.InvariantCulture);
					DateTime to = DateTime.ParseExact(System.IO.Path.GetFileNameWithoutExtension((String)dataDirs[0]), "yyyyMMdd", CultureInfo.InvariantCulture);
					
					(VeltaLia.Cbi.Globals.ReplayConnection.Options as ReplayOptions).From = from;
					(VeltaLia.Cbi.Globals.ReplayConnection.Options as ReplayOptions).To = to;
					
					dtpFrom.Value				= from;
					dtpTo.Value					= to;
				 }
				 catch{}
			// Passing this as sender, not null, makes OnDateChanged run its From/To ordering
			// check.
			trkTime.Value					= trkTime.Minimum;
			OnDateChanged(this, new EventArgs());
		}
		/// <summary>
		/// Dispatches on the menu item's text. Go To pauses, offers a time bounded by the window
		/// with the current time clamped into it, jumps on OK, and then restores the previous speed
		/// either way.
		/// </summary>
		private void OnMenuItem(object sender, EventArgs e)
		{
			if ((sender as MenuItem).Text == "Available Data...")
			{
				AvailableInstruments availableInstruments		= new AvailableInstruments();
				availableInstruments.ShowDialog(this);
			}
			else if ((sender as MenuItem).Text == "Go To...")
			{
				int		speedOld														= ReplaySpeed;
				ReplaySpeed																= 0;
				
				GoToTime goToTime															= new GoToTime(minTimeAvailable, maxTimeAvailable);
				DateTime localTime														= TimeLocal;
				if (localTime > maxTimeAvailable)
					localTime																= maxTimeAvailable;
				if (localTime < minTimeAvailable)
					localTime																= minTimeAvailable;
				goToTime.dtpGoTo.Value										= localTime;
				if (goToTime.ShowDialog(this) == DialogResult.OK)
				{
					// The thumb is set to whole seconds after minTimeAvailable, clamped to its
					// range; a time 90 seconds into the window gives 90.
					trkTime.Value														= Math.Max(trkTime.Minimum, Math.Min(trkTime.Maximum, (int) goToTime.dtpGoTo.Value.Subtract(minTimeAvailable).TotalSeconds));
					GoTo(goToTime.dtpGoTo.Value);
				}
				ReplaySpeed																= speedOld;
			}
		}
		/// <summary>
		/// The caption shows the connection's clock, and the charts are arranged at once so the
		/// paused state is drawn.
		/// </summary>
		private void OnPauseClick(object sender, System.EventArgs e)
		{
			oldReplaySpeed					= 0;
			ReplaySpeed							= 0;
			UpdateCaption(connection.Now);
			UpdateCharts();
		}
		/// <summary>
		/// Keeps the form's location in the workspace XML under ProductName, SingletonForms, the
		/// type name and Location, as invariant "X;Y", creating missing elements. Showing reads the
		/// location and hiding writes it; any exception is swallowed, which also skips the speed
		/// and trackbar reset.
		/// </summary>
		private void OnReplayControlCenterVisibleChanged(object sender, System.EventArgs e)
		{
			try
			{
				XmlDocument document	= WorkspaceOptions.GetWorkspacesDocument();
				
				if (document[VeltaLia.Cbi.Globals.ProductName] == null)
					document.AppendChild(document.CreateElement(VeltaLia.Cbi.Globals.ProductName));
				if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"] == null)
					document[VeltaLia.Cbi.Globals.ProductName].AppendChild(document.CreateElement("SingletonForms"));
				if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][GetType().Name] == null)
					document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"].AppendChild(document.CreateElement(GetType().Name));
				if (document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][GetType().Name]["Location"] == null)
					document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][GetType().Name].AppendChild(document.CreateElement("Location"));

				if (Visible)
				{
					string[] location										= document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][GetType().Name]["Location"].InnerText.Split(';');
					Location														= new Point(Convert.ToInt32(location[0], CultureInfo.InvariantCulture), Convert.ToInt32(location[1], CultureInfo.InvariantCulture));
				}
				else
					document[VeltaLia.Cbi.Globals.ProductName]["SingletonForms"][GetType().Name]["Location"].InnerText = Location.X.ToString(CultureInfo.InvariantCulture) + ";" + Location.Y.ToString(CultureInfo.InvariantCulture);
				
				ReplaySpeed														= 0;
				trkTime.Value													= trkTime.Minimum;
			}
			catch{}
			
			if (Visible)
			{
				ArrayList dataDirs									= new ArrayList();
				
				// check which dirs are available
				foreach (string dataDir in Directory.GetDirectories(VeltaLia.Cbi.Core.DbDir + "data"))
					dataDirs.Add(dataDir);
				dataDirs.Sort();
				dataDirs.Reverse();
				
				// A fresh context menu is attached on each show, with both items routed to
				// OnMenuItem.
				ContextMenu															= new ContextMenu();
				ContextMenu.MenuItems.Add("Available Data...", new EventHandler(OnMenuItem));
				ContextMenu.MenuItems.Add("Go To...", new EventHandler(OnMenuItem));
			}
		}
		/// <summary>
		/// Only previews the time under the thumb in the caption; the replay moves on mouse up.
		/// </summary>
		private void OnScroll(object sender, System.EventArgs e)
		{
			scrolling																	= true;
			UpdateCaption(minTimeAvailable.AddSeconds(trkTime.Value));
		}
		/// <summary>
		/// Reloads and jumps to From only when the picked range changed since the last load, then
		/// plays at 1x.
		/// </summary>
		private void OnStartStopClick(object sender, System.EventArgs e)
		{
			if (saveFrom != dtpFrom.Value.Date || saveTo != dtpTo.Value.Date)
			{
				DoReloadBars();
				GoTo(dtpFrom.Value);
				
				saveFrom				= dtpFrom.Value.Date;
				saveTo					= dtpTo.Value.Date;
			}

			oldReplaySpeed					= 0;
			ReplaySpeed							= 1;
			UpdateCaption(timeLocal);
		}
		/// <summary>
		/// Updates TimeLocal only while playing on a connected connection.
		/// </summary>
		private void OnTimerTick(object sender, System.EventArgs e)
		{
			if (ReplaySpeed == 0 || connection == null || connection.Status != VeltaLia.Cbi.ConnectionStatus.Connected)
				return;
			TimeLocal						= connection.Now;
		}
		/// <summary>
		/// After a range change, bars are reloaded without a jump; a jump happens only if the thumb
		/// was dragged.
		/// </summary>
		private void OnTrackBarMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (saveFrom != dtpFrom.Value.Date || saveTo != dtpTo.Value.Date)
			{
				DoReloadBars();
				saveFrom				= dtpFrom.Value.Date;
				saveTo					= dtpTo.Value.Date;
			}
			
			if (scrolling)
				GoTo(minTimeAvailable.AddSeconds(trkTime.Value));
			
			if (oldReplaySpeed != 0)
			{
				ReplaySpeed					= oldReplaySpeed;
				oldReplaySpeed			= 0;
			}
		}
		/// <summary>
		/// Pushes the range derived from the current thumb into ReplayOptions before a drag;
		/// clearing scrolling means a click with no drag causes no jump on mouse up.
		/// </summary>
		private void OnTrackBarMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			SetFromToDate();
			scrolling						= false;
		}

		/// <summary>
		/// Negative values clamp to 0, which means paused.
		/// </summary>
		public int ReplaySpeed
		{
			get { return replaySpeed; }
			set { replaySpeed = Math.Max(0, value); }
		}
		// # public functions
		internal void Reset()
		{
			// The speed is held at zero while each running stream is cancelled and restarted under
			// the lock of its collection, then restored.
			int savedReplaySpeed					= ReplaySpeed;
			ReplaySpeed										= 0;
			
			lock (connection.MarketDataStreams)
				foreach (MarketData marketData in connection.MarketDataStreams.Values)
					if (marketData.Running)
					{
						marketData.Cancel();
						marketData.Start();
					}

			
			lock (connection.MarketDepthStreams)
				foreach (MarketDepth marketDepth in connection.MarketDepthStreams.Values)
					if (marketDepth.Running)
					{
						marketDepth.Cancel();
						marketDepth.Start();
					}
			
			ReplaySpeed										= savedReplaySpeed;
		}
		/// <summary>
		/// Converts the thumb's time from local to Est and takes the later of that date and the
		/// From picker's date. With From on day D and the thumb on Est day D+1, From becomes D+1
		/// and FromTime is D+1's Est midnight in local time. From is applied only if not before
		/// minDateAvailable, and To only if changed and not after maxDateAvailable.
		/// </summary>
		private void SetFromToDate()
		{
			DateTime newFromTime				= TimeZoneInfo.ConvertTime(minTimeAvailable.AddSeconds(trkTime.Value), TimeZoneInfo.Local, VeltaLia.Cbi.Globals.Est);
			DateTime from								= new DateTime(Math.Max(dtpFrom.Value.Date.Ticks, newFromTime.Date.Ticks));
			DateTime to										= dtpTo.Value.Date;
			DateTime newLocalFromTime		= TimeZoneInfo.ConvertTime(from, VeltaLia.Cbi.Globals.Est, TimeZoneInfo.Local);
			
			if (from >= minDateAvailable)
				(VeltaLia.Cbi.Globals.ReplayConnection.Options as ReplayOptions).From	= from;
			if (to != (VeltaLia.Cbi.Globals.ReplayConnection.Options as ReplayOptions).To && to <= maxDateAvailable)
				(VeltaLia.Cbi.Globals.ReplayConnection.Options as ReplayOptions).To	= to;
				
			(VeltaLia.Cbi.Globals.ReplayConnection.Options as ReplayOptions).FromTime = newLocalFromTime;
			if ((VeltaLia.Cbi.Globals.ReplayConnection.Options as ReplayOptions).FromTime != saveFromTime)
			{
				saveFromTime			= (VeltaLia.Cbi.Globals.ReplayConnection.Options as ReplayOptions).FromTime;
				DoReloadBars();
			}
		}
		internal bool ThrowPendingEvents
		{
			get { return throwPendingEvents; }
			set { throwPendingEvents = value; }
		}
		/// <summary>
		/// Setting the replay clock clamps it into the window and moves the caption and thumb to
		/// match.
		/// </summary>
		public System.DateTime TimeLocal
		{
			get { return timeLocal; }
			set
			{
				if (scrolling)
					return;

				if (value > maxTimeAvailable)	// Handle situation where the replay FROM specified in Clock Settings is LATER than the available time in the file.
				{
					throwPendingEvents		= true;
					ReplaySpeed						= 0;
					UpdateCharts();
				}
				
				// A value past the window has already paused the replay above; here it is held at
				// maxTimeAvailable.
				timeLocal							= new DateTime(Math.Min(maxTimeAvailable.Ticks, value.Ticks));
				UpdateCaption(timeLocal); 
				
				// With minTimeAvailable 09:30:00 and a value of 09:31:40 this gives 100; a
				// negative offset leaves the thumb alone, and a large one is capped at Maximum.
				int trkTimeValue			= (int) timeLocal.Subtract(minTimeAvailable).TotalSeconds;
				if (trkTimeValue >= trkTime.Minimum)
					trkTime.Value					= Math.Min(trkTime.Maximum, trkTimeValue);
			}
		}
		/// <summary>
		/// Pauses, rebuilds the instrument-to-file map and the time window from the recordings of
		/// each picked day, then rewinds the replay to the start of that window.
		/// </summary>
		internal void UpdateAvailableData()
		{
			ReplaySpeed																							= 0;
			instrument2ReplayFiles.Clear();
			maxTimeAvailable																				= DateTime.MinValue;
			minTimeAvailable																				= DateTime.MaxValue;
			Cursor cursorSave																				= Cursor.Current;
			Cursor.Current																					= Cursors.WaitCursor;
			// The picked dates name the recording folders, Eastern dates: each day runs from its
			// Eastern midnight in local time.
			DateTime fromLocal																				= TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dtpFrom.Value.Date, DateTimeKind.Unspecified), VeltaLia.Cbi.Globals.Est, TimeZoneInfo.Local);
			DateTime toLocal																					= TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dtpTo.Value.Date.AddDays(1), DateTimeKind.Unspecified), VeltaLia.Cbi.Globals.Est, TimeZoneInfo.Local);
			
			// Tick
			// header not checked for existance and version - we assume a .ntm file lives in the latest version (created in _adm driver)
			for (DateTime date = dtpFrom.Value.Date; date <= dtpTo.Value.Date; date = date.AddDays(1))
				if (Directory.Exists(VeltaLia.Cbi.Core.DbDir + @"data\" + date.ToString("yyyyMMdd")))
					foreach (string replayFileName in Directory.GetFiles(VeltaLia.Cbi.Core.DbDir + @"data\" + date.ToString("yyyyMMdd"), "*.ntm"))
					{
						// One folder per picked day from From to To inclusive; days without a
						// folder are skipped.
						FileInfo replayInfo														= new FileInfo(replayFileName);
						string replayName															= replayInfo.Name.Substring(0, replayInfo.Name.Length - replayInfo.Extension.Length);
						DateTime timeFromLocal												= VeltaLia.Cbi.Globals.MinDate;
						DateTime timeToLocal													= VeltaLia.Cbi.Globals.MaxDate;
						
						try
						{
							// Over headers with a nonzero count, timeFromLocal ends as the latest
							// timeLast and timeToLocal as the earliest timeFirst, both in local
							// time.
							foreach (DataFileHeader header in MarketDataBuf.ReadHeaders(replayFileName))
								if (header.count > 0)
								{
									timeFromLocal											= new DateTime(Math.Max(timeFromLocal.Ticks, header.timeLast.ToLocalTime().Ticks));
									timeToLocal												= new DateTime(Math.Min(timeToLocal.Ticks, header.timeFirst.ToLocalTime().Ticks));
								}
						}
						catch (Exception ex)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Replay file '"+replayFileName+"' is corrupted and will be skipped: " + ex.Message, LogLevel.Error));
							continue;	
						}
							
						// Files whose data lies wholly outside the picked days are skipped. The end is
						// allowed through the next Eastern midnight.
						if (timeFromLocal < fromLocal || timeToLocal > toLocal)
							continue;
						// The window widens to the latest end and earliest start over all accepted
						// tick and depth files.
						if (timeFromLocal > maxTimeAvailable)
							maxTimeAvailable										= timeFromLocal;
						if (timeToLocal < minTimeAvailable)
							minTimeAvailable										= timeToLocal;
	
						SortedList replayFiles										= (SortedList) instrument2ReplayFiles[replayName];
						if (replayFiles == null)
							instrument2ReplayFiles.Add(replayName, replayFiles = new SortedList());
	
						// The entry takes the tick span, earliest time then latest, with the depth
						// span left at MinValue.
						replayFiles.Add(date, new ReplayFile(timeToLocal, timeFromLocal, DateTime.MinValue, DateTime.MinValue));
					}
						
			// L2
			// header not checked for existance and version - we assume a .nt2 file lives in the latest version (created in _adm driver)
			for (DateTime date = dtpFrom.Value.Date; date <= dtpTo.Value.Date; date = date.AddDays(1))
				if (Directory.Exists(VeltaLia.Cbi.Core.DbDir + @"data\" + date.ToString("yyyyMMdd")))
					foreach (string replayFileName in Directory.GetFiles(VeltaLia.Cbi.Core.DbDir + @"data\" + date.ToString("yyyyMMdd"), "*.nt2"))
					{
						// Depth files go through the same scan as tick files.
						FileInfo replayInfo														= new FileInfo(replayFileName);
						string replayName															= replayInfo.Name.Substring(0, replayInfo.Name.Length - replayInfo.Extension.Length);
						DateTime timeFromLocal												= VeltaLia.Cbi.Globals.MinDate;
						DateTime timeToLocal													= VeltaLia.Cbi.Globals.MaxDate;
						
						try
						{
							foreach (DataFileHeader header in MarketDepthBuf.ReadHeaders(replayFileName))
								if (header.count > 0)
								{
									timeFromLocal											= new DateTime(Math.Max(timeFromLocal.Ticks, header.timeLast.ToLocalTime().Ticks));
									timeToLocal												= new DateTime(Math.Min(timeToLocal.Ticks, header.timeFirst.ToLocalTime().Ticks));
								}
						}
						catch (Exception ex)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Replay file '"+replayFileName+"' is corrupted and will be skipped: " + ex.Message, LogLevel.Error));
							continue;	
						}
							
						if (timeFromLocal < fromLocal || timeToLocal > toLocal)
							continue;
						if (timeFromLocal > maxTimeAvailable)
							maxTimeAvailable										= timeFromLocal;
						if (timeToLocal < minTimeAvailable)
							minTimeAvailable										= timeToLocal;
	
						SortedList replayFiles										= (SortedList) instrument2ReplayFiles[replayName];
						if (replayFiles == null)
							instrument2ReplayFiles.Add(replayName, replayFiles = new SortedList());
						
						// A depth file adds its span to the tick entry of the same name and day
						// when one exists, or starts a new entry with an empty tick span.
						ReplayFile replayFile											= (ReplayFile) replayFiles[date];
						if (replayFile == null)
							replayFiles.Add(date, replayFile = new ReplayFile(DateTime.MinValue, DateTime.MinValue, timeToLocal, timeFromLocal));
						else
						{
							replayFile.L2FromLocal								= timeToLocal;
							replayFile.L2ToLocal									= timeFromLocal;
						}
					}
						
			Cursor.Current																					= cursorSave;
			// With no usable file, the window runs from the From picker to one second before the
			// day after the To picker, so a midnight To gives 23:59:59 that day.
			if (maxTimeAvailable == DateTime.MinValue && minTimeAvailable == DateTime.MaxValue)
			{
				maxTimeAvailable																			= dtpTo.Value.AddDays(1).AddSeconds(-1);
				minTimeAvailable																			= dtpFrom.Value;
			}
			
			// Maximum is whole seconds in the window minus one; a one-hour window gives 3599.
			trkTime.Maximum																					= (int) maxTimeAvailable.Subtract(minTimeAvailable).TotalSeconds - 1;
			trkTime.Value																						= trkTime.Minimum;
			// Est dates of the window bounds, used by SetFromToDate to limit From and To.
			minDateAvailable																				= TimeZoneInfo.ConvertTime(minTimeAvailable, TimeZoneInfo.Local, VeltaLia.Cbi.Globals.Est).Date;
			maxDateAvailable																				= TimeZoneInfo.ConvertTime(maxTimeAvailable, TimeZoneInfo.Local, VeltaLia.Cbi.Globals.Est).Date;

			// Bars are reloaded only for a new range; then the options follow the trackbar, now at
			// its minimum, and the replay jumps to the window's start.
			if (saveFrom != dtpFrom.Value.Date || saveTo != dtpTo.Value.Date)
			{
				DoReloadBars();
				saveFrom																							= dtpFrom.Value.Date;
				saveTo																								= dtpTo.Value.Date;
			}
			SetFromToDate();
			GoTo(minTimeAvailable);
		}
		private void UpdateCaption(DateTime currentTime)
		{
			// Shows oldReplaySpeed when nonzero, else ReplaySpeed; zero prints "(paused)", and 10
			// prints "Replay (10x) " followed by the date and long time.
			double replaySpeedTemp																			= oldReplaySpeed != 0 ? oldReplaySpeed : ReplaySpeed;
			Text																												= "Replay "+ (replaySpeedTemp == 0 ? "(paused) " : "(" + replaySpeedTemp +"x) ") + currentTime.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + " " + currentTime.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.LongTimePattern);
		}
		/// <summary>
		/// Forces an immediate arrange on every chart form and strategy analyzer in the current
		/// workspace; other components are skipped.
		/// </summary>
		private static void UpdateCharts()
		{
			ArrayList indicators				= WorkspaceOptions.GetComponentsInCurrentWorkspace();
			foreach (Component o in indicators)
				if (o is ChartForm)
					(o as ChartForm).ChartControl.Arrange();	// immediate arrange as opposed to slow arrange
				else if (o is StrategyAnalyzer)
					(o as StrategyAnalyzer).ArrangeChartControl();	// immediate arrange as opposed to slow arrange
		}
	}
}
