/*
 * Detaches a chart control from every event source it listens to and releases its resources,
 * alongside two settings that pass through to chartData and a loading message. Dispose first sets
 * the disposed flag, then removes handlers from each account of each connection and from static,
 * trader-control and canvas events. It then disposes indicators that no strategy owns, and removes
 * or unhooks bar series and stops strategies unless the application is exiting. Last it releases
 * panels, drawing objects, timers, chart objects and the hit-test bitmap before calling the base
 * Dispose.
 */
namespace VeltaLia.Gui.Chart
{
	using System;
	using System.Web;
	using System.Drawing;
	using System.Threading;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing.Drawing2D;
	using System.Drawing.Printing;
	using System.Data.SqlClient;
	using System.Timers;

	using VeltaLia;
	using Infragistics.Win;
	using VeltaLia.Cbi;
	using VeltaLia.Data;
	using VeltaLia.Indicator;
	using VeltaLia.Strategy;

	#region ChartControl
	// --------- Core
	[TypeConverter(typeof(ChartControlConverter)), CLSCompliant(true)]
	public partial class ChartControl : UserControl, ICloneable, IChartData, IHotKeyProcessor {
		internal ChartTraderControl			ctrChartTraderControl;
		internal ChartCanvas				pnlChart;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer miniDataBoxTimer;
		[NonSerialized]
		internal ChartTrader				chartTrader;
		/// <summary>
		/// Set to true at the very start of Dispose, so it already reads true while every later
		/// teardown step runs.
		/// </summary>
		[NonSerialized]
		internal bool						disposed;
		private MiniDataBox					miniDataBox;
		[NonSerialized]
		internal Bitmap						seriesHitTestBitmap;
		private System.Windows.Forms.Timer	updateDataBoxTimer;
		
		#region Element Accessors
		/// <summary>
		/// Holds no value of its own: both accessors read and write chartData, so the setting lives
		/// with chartData.
		/// </summary>
		[VeltaLia.Gui.Design.DisplayName("Allow the selection or drag/drop of chart series"), Description("Sets whether or not data series and indicators can be selected via mouse click."), Category("Window")]
		public bool		ChartObjectSelection { 
			set { chartData.ChartObjectSelection = value; }
			get { return chartData.ChartObjectSelection; }
		}
		[Browsable(false)]
		public bool		ChartOpenedInMR { 
			set { chartData.ChartOpenedInMR = value; }
			get { return chartData.ChartOpenedInMR; }
		}
		#endregion			

		/// <summary>
		/// Text starts at x = 10, shifted right by CanvasLeft when there is a left Y axis
		/// (CanvasLeft 50 gives x = 60), and at y = 20. The brush comes from
		/// GetAxisBrush(BackColor), and the using block disposes the StringFormat after the draw.
		/// </summary>
		internal void DisplayLoadingMessage(Graphics graphics)
		{
			using (StringFormat stringFormat = new StringFormat())
			graphics.DrawString("Loading data...", Font, GetAxisBrush(BackColor), 10 + (HasLeftYAxis ? CanvasLeft : 0), 20, stringFormat );
		}
		
		protected override void Dispose(bool disposing)
		{				
			disposed = true;			
			//
			// remove IConnection event handlers
			//
			lock (Globals.Connections)
				foreach (Connection connection in Globals.Connections)
					lock(connection.Accounts)
						foreach (Account account in connection.Accounts) {
							// Both the connection list and each account list are locked while they
							// are walked. These handlers are bound to chartTrader, which must
							// still exist here because it is disposed only further down.
							account.Execution -= new ExecutionUpdateEventHandler(OnExecutionUpdate);
							account.OrderStatus -= new OrderStatusEventHandler(chartTrader.OnOrderStatus);
							account.PositionUpdate -= new PositionUpdateEventHandler(chartTrader.OnPositionUpdate);
						}

			Account.Reset -= new EventHandler(OnAccountReset);
			VeltaLia.Cbi.License.LicenseChanged -= new EventHandler(OnLicenseChanged);
			Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(OnConnectionStatusChanged);
			HotKeyManager.Updated -= new EventHandler(OnHotKeysUpdated);
			InstrumentList.Updated -= new EventHandler(InstrumentListUpdated);
			VeltaLia.Gui.Globals.ChartDataBox.VisibleChanged -= new EventHandler(OnChartDataBoxVisibleChanged);
			VeltaLia.Gui.Globals.CrossHairChanged -= new CrossHairChangedEventHandler(OnCrossHairChanged);
			VeltaLia.Data.Bars.BarsReload -= new BarsReloadEventHandler(OnBarsReload);
			GlobalChartObjectChanged -= new GlobalChartObjectChangedEventHandler(OnGlobalChartObjectChanged);
			Connection.RealTimeDataUpdated -= new EventHandler(OnRealTimeDataUpdate);
			
			// Unregistering from the chart data box and later clearing its lastChartControl drops
			// the data box's references to this control.
			VeltaLia.Gui.Globals.ChartDataBox.Unregister(this);
			
			ctrChartTraderControl.ChartControl = null;
			ctrChartTraderControl.cboAccount.SelectionChangeCommitted -= new EventHandler(OnAccountChanged);
			ctrChartTraderControl.VisibleChanged -= new EventHandler(OnChartTraderVisibleChanged);

			Load -= new EventHandler(OnLoad);
			pnlChart.DoubleClick -= new EventHandler(OnDoubleClick);
			pnlChart.MouseLeave -= new EventHandler(OnMouseLeave);
			pnlChart.Paint -= new PaintEventHandler(OnPaint);
			pnlChart.PreviewKeyDown -= new PreviewKeyDownEventHandler(OnKeyPreview);
			pnlChart.MouseMove -= new MouseEventHandler(OnMouseMove);
			pnlChart.MouseDown -= new MouseEventHandler(OnMouseDown);
			pnlChart.MouseUp -= new MouseEventHandler(OnMouseUp);
			pnlChart.SizeChanged -= new EventHandler(OnSizeChanged);
			pnlChart.MouseEnter -= new EventHandler(OnMouseEnter);
			
			VeltaLia.Gui.Globals.ChartDataBox.lastChartControl = null;
			chartTrader.Dispose();
			if (ctrChartTraderControl != null)
				ctrChartTraderControl.EntryParameters.Close();

			// Indicators owned by a strategy are skipped. Each dispose sits in its own try, so one
			// failure does not stop the others.
			foreach (IndicatorBase indicator in Indicators)
				try { if (indicator != null && indicator.Strategy == null) indicator.Dispose(); }
				catch { }		

			if (!VeltaLia.Gui.Globals.ApplicationExiting) 
			{
				// With no strategies, every bar series is removed. Each series is tried once from
				// a copy of BarsArray, so a removal that throws cannot stop the rest.
				if (Strategies.Length == 0)
				{
					foreach (Bars bars in (Bars[]) BarsArray.Clone())
						try { Remove(bars, true); }
						catch { }
				}
				else
				{				
					// With strategies present the bar series are kept, and only the OnBar handler
					// on the first series is removed.
					try { if (BarsArray.Length > 0) BarsArray[0].Bar -= new BarUpdateEventHandler(OnBar); }
					catch { }
				}

				// Strategies are stopped only when the application is not exiting, like the bar
				// cleanup above.
				foreach (StrategyBase strategy in Strategies) strategy.Running = false;
			}
			
			foreach (ChartPanel panel in panels)
				panel.Dispose();

			// These brushes, pens and string formats are disposed with no null check, so each must
			// already exist when Dispose runs.
			axisBrush.Dispose();
			axisBrushBlack.Dispose();
			axisBrushWhite.Dispose();
			backBrush.Dispose();
			crossHairLabelBrush.Dispose();
			axisPen.Dispose();
			crossHairPenBlack.Dispose();
			crossHairPenWhite.Dispose();
			zoomFramePenBlack.Dispose();
			zoomFramePenWhite.Dispose();
			stringFormatAxisX.Dispose();
			stringFormatAxisYRight.Dispose();
			stringFormatAxisYLeft.Dispose();
			executionStringFormat.Dispose();
			headerStringFormat.Dispose();
			defaultPlot.Dispose();

			chartData.Dispose();			

			// Each timer is stopped before it is disposed and its field is set to null, so a later
			// pass finds null and skips it.
			if (updateDataBoxTimer != null)
			{
				updateDataBoxTimer.Stop();
				updateDataBoxTimer.Dispose();
				updateDataBoxTimer = null;
			}
			
			if (miniDataBoxTimer != null)
			{
				miniDataBoxTimer.Stop();
				miniDataBoxTimer.Dispose();
				miniDataBoxTimer = null;
			}

			if (miniDataBox != null)
			{
				miniDataBox.Dispose();
				miniDataBox = null;
			}

			// The chartObjects list is locked while each object is disposed, but the list itself
			// is not cleared.
			lock (chartObjects) 
				foreach (ChartObject item in chartObjects) 
					item.Dispose();

			if (seriesHitTestBitmap != null)
			{
				seriesHitTestBitmap.Dispose();
				seriesHitTestBitmap = null;
			}
						
			// The designer container is disposed only on an explicit dispose, and base.Dispose
			// comes last, after all of the chart's own cleanup.
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}
	}
	#endregion
}
