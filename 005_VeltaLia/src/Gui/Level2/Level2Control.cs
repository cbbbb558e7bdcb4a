/*
 * Shows a Level II market-depth view for one instrument in three stacked parts: a one-row quote
 * grid, a summary pane, and side-by-side bid and ask detail panes. The summary pane groups depth
 * rows by price and draws a bar graph of them, while the detail panes list every depth row. The
 * Instrument setter picks a connection and subscribes to its market data and depth streams. Depth
 * events only set dirty flags; the shared real-time update event, throttled to
 * uiUpdateMilliSeconds, then repaints the canvases and refreshes changed grid cells. Painting
 * reads the depth collections under their locks. Settings persist through SaveToXml/RestoreFromXml
 * and pass between instances through Copy/Clone, and Dispose unhooks every subscription.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Design;
using VeltaLia.Gui.Grid;
using VeltaLia.Gui.TimeAndSales;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;

namespace VeltaLia.Gui.Level2
{
	/// <summary>
	/// Level 2 user control.
	/// </summary>
	[TypeConverter(typeof(Level2ControlConverter))]
	public class Level2Control : UserControl, ICloneable
	{
		/// <summary>
		/// Dirty flags set by OnMarketDepth and cleared by OnRealTimeDataUpdated when it
		/// invalidates the matching canvas, so a burst of depth events costs at most one repaint
		/// per throttle interval.
		/// </summary>
		private		bool						askNeedsUpdate;	
		private		bool						bidNeedsUpdate;
		private		IContainer					components;
		/// <summary>
		/// Connection whose streams feed this control; the Instrument setter chooses it and leaves
		/// it null when no connection qualifies.
		/// </summary>
		private		Connection					connection;
		private		ContextMenuStrip			contextMenuStrip;
		/// <summary>
		/// Ten back colours, one per price level. Both canvases pick brushes[level %
		/// brushes.Length], so level 12 reuses the colour of level 2. The array length also drives
		/// the Color0..Color9 loops in SaveToXml and RestoreFromXml.
		/// </summary>
		private		SolidBrush[]				brushes						= {	new SolidBrush(Color.Yellow),
																				new SolidBrush(Color.Orange),
																				new SolidBrush(Color.Red),
																				new SolidBrush(Color.LimeGreen),
																				new SolidBrush(Color.Blue),
																				new SolidBrush(Color.LemonChiffon),
																				new SolidBrush(Color.Bisque),
																				new SolidBrush(Color.LightSalmon),
																				new SolidBrush(Color.LightSeaGreen),
																				new SolidBrush(Color.LightSteelBlue) };
		/// <summary>
		/// Cap on how many distinct price levels a detail canvas paints; the DetailLevels property
		/// keeps it at 5 or more.
		/// </summary>
		private		int							detailLevels				= 10;
		private		InstrumentList 				defaultInstrumentList;
		private		bool						doubleClickEnabled			= true;
		private		NTGrid2						grdQuotes;
		private		Instrument					instrument;
		/// <summary>
		/// Static, so the licence log in OnLoad runs once per process rather than once per control;
		/// OnLoad reads and writes it under a lock on the type.
		/// </summary>
		private		static bool					logged;
		private		MarketData					marketData;
		private		MarketDepth					marketDepth;
		private		PriceSelectedEventHandler	priceSelectedEventHandler;
		/// <summary>
		/// Pixel height of one painted row. Zero means not yet measured: the paint handlers measure
		/// it on first use, OnFontChanged and OnLoad reset it, and the mouse handlers do nothing
		/// while it is zero.
		/// </summary>
		private		int							rowHeight;
		/// <summary>
		/// Shared by both detail canvases; OnDetailPaint, OnDetailMouseDoubleClick and OnMouseDown
		/// all offset the depth row index by its Value.
		/// </summary>
		internal	VScrollBar					scrDetail;
		// the scroll bar's own setting: its Visible reads false until the form is shown
		internal	bool						scrollBarVisible			= true;
		private		Panel						pnlAsk;
		private		Level2Canvas 				pnlAskRows;
		private		Panel						pnlBid;
		private		Level2Canvas 				pnlBidRows;
		private		SplitContainer 				splBid1;
		private		Label						lblBidID;
		private		SplitContainer 				splBid2;
		private		Label						lblBidPrice;
		private		SplitContainer 				splBid3;
		private		Label						lblBidSize;
		private		Label						label4;
		private		SplitContainer 				splAsk1;
		private		Label						lblAskID;
		internal	SplitContainer 				splAsk2;
		private		Label						lblAskPrice;
		private		SplitContainer 				splAsk3;
		private		Label						lblAskSize;
		private		Label						lblAskTime;
		private		Label						lblBidTime;
		private		StringFormat				formatDetailID				= new StringFormat();
		private		StringFormat				formatDetailPrice			= new StringFormat();
		private		StringFormat				formatDetailSize			= new StringFormat();
		private		StringFormat				formatDetailTime			= new StringFormat();
		private		StringFormat				formatSummaryDepth			= new StringFormat();
		private		StringFormat				formatSummaryPrice			= new StringFormat();
		private		StringFormat				formatSummarySize			= new StringFormat();
		private		StringFormat				formatSummarySpread			= new StringFormat();
		private		ToolStripSeparator			sepShow;
		private		ToolStripMenuItem			mnuResetColumnWidths;
		/// <summary>
		/// Per summary level, the value drawn as a bar: total volume or order count, depending on
		/// SummaryGraph. SummaryLevels reallocates both arrays to its own length.
		/// </summary>
		private		long[]						graphAsk					= new long[10];
		private		long[]						graphBid					= new long[10];
		private		Pen							graphPen					= new Pen(Color.Black);
		private		ToolStripMenuItem			mnuInstruments;
		/// <summary>
		/// Maps each instrument menu item to its Instrument so OnInstrument can resolve the clicked
		/// item.
		/// </summary>
		private		Hashtable					menu2Instrument				= new Hashtable();
		/// <summary>
		/// Market-maker name of each depth row as last painted, indexed by depth row.
		/// OnDetailMouseDoubleClick reads it to learn which name a click hit. Only the first 256
		/// rows are recorded.
		/// </summary>
		private		string[]					mmAsk						= new string[256];
		private		string[]					mmBid						= new string[256];
		private		bool						mmEnabled					= true;
		private		ToolStripMenuItem			mnuCustom					= new ToolStripMenuItem("Select...");
		private		Panel						pnlQuotes;
		private		bool						quotesEnabled				= true;
		private		SplitContainer 				splitContainer;
		private		Panel						panel1;
		private		bool						showDetails					= true;
		private		bool						showQuotes					= true;
		private		bool						showSummary					= true;
		private		SplitContainer 				splSummary1;
		private		Label						lblPrice;
		private		SplitContainer 				splSummary2;
		private		Label						lblDepth;
		private		Level2Canvas 				pnlSummary;
		private		SplitContainer 				splSummary3;
		private		Label						lblSize;
		private		SplitContainer 				splSummary4;
		private		Label						lblSpread;
		private		Label						lblGraph;
		/// <summary>
		/// Matches the SplitterWidth of the header split containers, so the x offsets built from
		/// label widths plus this gap line painted text up under the header labels.
		/// </summary>
		private		int							splitterWidth				= 2;
		private		ToolStripMenuItem			propertiesToolStripMenuItem;
		private		ToolStripMenuItem			mnuQuotes;
		private		ToolStripMenuItem			mnuSummary;
		private		ToolStripMenuItem			mnuDetails;
		private		ToolStripSeparator			toolStripSeparator2;
		/// <summary>
		/// Read only at paint time and only for stock instruments; the depth data itself is never
		/// changed.
		/// </summary>
		private		bool						sizeDividedBy100			= false;
		private		VScrollBar					scrSummary;
		private		bool						summaryEnabled				= true;
		/// <summary>
		/// Chooses whether summary bars show summed volume or order count.
		/// </summary>
		private		SummaryGraph				summaryGraph				= SummaryGraph.Size;
		private		int							summaryLevels				= 10;
		private		SolidBrush					textBrush					= new SolidBrush(Color.Black);
		private		bool						timerRefresh				= true;
		private		SolidBrush					trackBackBrush				= new SolidBrush(Color.Black);
		private		SolidBrush					trackForeBrush				= new SolidBrush(Color.White);
		/// <summary>
		/// Market-maker names painted with the track colours. A double-click toggles a name, Enter
		/// in the menu text box adds one, and the tracked-makers menu removes one. SaveToXml stores
		/// the list joined with '|'.
		/// </summary>
		private		StringCollection			trackedMM					= new StringCollection();
		private		ToolStripMenuItem 			mnuTrackedMarketMakers;
		private		ToolStripTextBox			mnuTrackMarketMaker;
		private		ToolStripMenuItem			mnuAlwaysOnTop;
		/// <summary>
		/// Minimum gap between UI refreshes. uiUpdateNext is the earliest time the next refresh may
		/// run; it starts at the minimum date so the first event always passes.
		/// </summary>
		private		int							uiUpdateMilliSeconds		= 250;
		private		DateTime					uiUpdateNext				= VeltaLia.Cbi.Globals.MinDate;

		/// <summary>
		/// Last values written to the quote grid. A cell is rewritten only when its feed value
		/// differs. Starting at MinValue makes the first real value differ and count as a rise. The
		/// Instrument setter resets only the ask, bid and last prices, to 0.
		/// </summary>
		double oldAskPrice = double.MinValue;
		long oldAskVolume = long.MinValue;
		double oldBidPrice = double.MinValue;
		long oldBidVolume = long.MinValue;
		double oldDailyHighPrice = double.MinValue;
		double oldDailyLowPrice = double.MinValue;
		long oldDailyVolume = long.MinValue;
		double oldLastClosePrice = double.MinValue;
		double oldLastPrice = double.MinValue;
		long oldLastVolume = long.MinValue;
		double oldOpeningPrice = double.MinValue;

		public Level2Control()
		{
			// Builds the designer layout first, because everything below uses the controls it
			// creates.
			InitializeComponent();
			// Custom double-buffered painting of the control itself; the canvases paint through
			// their own Paint handlers.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			// When the executable path contains devenv.exe, only the bare layout is built: no grid
			// columns, list or connection subscriptions.
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;
			
			#region Grid Stuff
			InitQuotesGrid();
			#endregion

			formatDetailID.Alignment		= StringAlignment.Near;
			formatDetailPrice.Alignment		= StringAlignment.Near;
			formatDetailSize.Alignment		= StringAlignment.Far;
			formatDetailTime.Alignment		= StringAlignment.Near;
			formatSummaryDepth.Alignment	= StringAlignment.Far;
			formatSummaryPrice.Alignment	= StringAlignment.Near;
			formatSummarySize.Alignment		= StringAlignment.Far;
			formatSummarySpread.Alignment	= StringAlignment.Far;

			// A missing "Default" list leaves the instruments menu empty and skips the list-update
			// subscription; Dispose checks the same field before unsubscribing.
			defaultInstrumentList = InstrumentList.GetObject("Default");
			if (defaultInstrumentList != null)
			{
				InstrumentList.Updated += new EventHandler(OnInstrumentListUpdated);
				// Called directly once so the menu is filled before any update event arrives.
				OnInstrumentListUpdated(defaultInstrumentList, new EventArgs());
			}

			// Static and global subscriptions; Dispose removes them, otherwise the publishers keep
			// this control alive.
			Connection.RealTimeDataUpdated += new EventHandler(OnRealTimeDataUpdated);
			VeltaLia.Cbi.Globals.Connections.ConnectionStatus += new ConnectionStatusEventHandler(OnConnectionStatus);
			mnuCustom.Click += new EventHandler(OnCustom);

			// Sets the initial header column widths from the current canvas widths.
			OnResetColumnWidths(this, new EventArgs());
		}

		/// <summary>
		/// Splits the width of the detail half between the bid and ask panels, leaving room for the
		/// scroll bar when scrollBarVisible is set. Example: width 617 with a 24-pixel bar leaves
		/// 593, so bid gets 296 and ask gets 297. Because ask takes the remainder, the odd pixel
		/// always goes to ask.
		/// </summary>
		internal void Arrange()
		{
             pnlBid.Size = new Size((splitContainer.Panel2.ClientSize.Width - (scrollBarVisible ? scrDetail.Width : 0)) / 2, splitContainer.Panel2.ClientSize.Height);
			pnlAsk.Location = new Point(pnlBid.Location.X + pnlBid.Width, pnlAsk.Location.Y);
			pnlAsk.Size = new Size(splitContainer.Panel2.ClientSize.Width - (scrollBarVisible ? scrDetail.Width : 0) - pnlBid.Width, splitContainer.Panel2.ClientSize.Height);
		}

		/// <summary>
		/// The clone is a fresh control with this one's display settings. Copy does not carry
		/// Instrument or the tracked market makers, so the clone starts with neither.
		/// </summary>
		public object Clone()
		{
			Level2Control control = new Level2Control();
			Copy(this, control);
			return control;
		}

		/// <summary>
		/// Gets or sets a value indicating the back color for the 1st price level.
		/// </summary>
		[Category("Color")]
		[Description("Gets or sets a value indicating the back color for the 1st price level.")]
		[VeltaLia.Gui.Design.DisplayName("\t\tColor for price level 1")]
		public Color Color0
		{
			// The brush colour is changed in place; nothing is invalidated here, so the new colour
			// appears at the next repaint.
			get { return brushes[0].Color; }
			set{ brushes[0].Color = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating the back color for the 2ndt price level.
		/// </summary>
		[Category("Color")]
		[Description("Gets or sets a value indicating the back color for the 2ndt price level.")]
		[VeltaLia.Gui.Design.DisplayName("\t\tColor for price level 2")]
		public Color Color1
		{
			get { return brushes[1].Color; }
			set{ brushes[1].Color = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating the back color for the 3rd price level.
		/// </summary>
		[Category("Color")]
		[Description("Gets or sets a value indicating the back color for the 3rd price level.")]
		[VeltaLia.Gui.Design.DisplayName("\t\tColor for price level 3")]
		public Color Color2
		{
			get { return brushes[2].Color; }
			set{ brushes[2].Color = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating the back color for the 4th price level.
		/// </summary>
		[Category("Color")]
		[Description("Gets or sets a value indicating the back color for the 4th price level.")]
		[VeltaLia.Gui.Design.DisplayName("\t\tColor for price level 4")]
		public Color Color3
		{
			get { return brushes[3].Color; }
			set{ brushes[3].Color = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating the back color for the 5th price level.
		/// </summary>
		[Category("Color")]
		[Description("Gets or sets a value indicating the back color for the 5th price level.")]
		[VeltaLia.Gui.Design.DisplayName("\t\tColor for price level 5")]
		public Color Color4
		{
			get { return brushes[4].Color; }
			set{ brushes[4].Color = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating the back color for the 6th price level.
		/// </summary>
		[Category("Color")]
		[Description("Gets or sets a value indicating the back color for the 6th price level.")]
		[VeltaLia.Gui.Design.DisplayName("\t\tColor for price level 6")]
		public Color Color5
		{
			get { return brushes[5].Color; }
			set{ brushes[5].Color = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating the back color for the 7th price level.
		/// </summary>
		[Category("Color")]
		[Description("Gets or sets a value indicating the back color for the 7th price level.")]
		[VeltaLia.Gui.Design.DisplayName("\t\tColor for price level 7")]
		public Color Color6
		{
			get { return brushes[6].Color; }
			set{ brushes[6].Color = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating the back color for the 8th price level.
		/// </summary>
		[Category("Color")]
		[Description("Gets or sets a value indicating the back color for the 8th price level.")]
		[VeltaLia.Gui.Design.DisplayName("\t\tColor for price level 8")]
		public Color Color7
		{
			get { return brushes[7].Color; }
			set{ brushes[7].Color = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating the back color for the 9th price level.
		/// </summary>
		[Category("Color")]
		[Description("Gets or sets a value indicating the back color for the 9th price level.")]
		[VeltaLia.Gui.Design.DisplayName("\t\tColor for price level 9")]
		public Color Color8
		{
			get { return brushes[8].Color; }
			set{ brushes[8].Color = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating the back color for the 10th price level.
		/// </summary>
		[Category("Color")]
		[Description("Gets or sets a value indicating the back color for the 10th price level.")]
		[VeltaLia.Gui.Design.DisplayName("\tColor for price level 10")]
		public Color Color9
		{
			get { return brushes[9].Color; }
			set{ brushes[9].Color = value; }
		}

		/// <summary>
		/// The private contextMenuStrip field keeps the menu while it is detached, so setting true
		/// reattaches the same strip.
		/// </summary>
		public bool ContextMenuVisible
		{
			get { return ContextMenuStrip != null; }
			set { ContextMenuStrip = value ? contextMenuStrip : null; }
		}

		/// <summary>
		/// Copies display settings from one control to another. Font failures are logged, and
		/// splitter distances are copied inside empty catches because SplitterDistance throws when
		/// the value does not fit the target's current size. Header splitters are copied only for
		/// sections the target currently shows.
		/// </summary>
		internal static void Copy(Level2Control from, Level2Control to)
		{
			to.Color0 = from.Color0;
			to.Color1 = from.Color1;
			to.Color2 = from.Color2;
			to.Color3 = from.Color3;
			to.Color4 = from.Color4;
			to.Color5 = from.Color5;
			to.Color6 = from.Color6;
			to.Color7 = from.Color7;
			to.Color8 = from.Color8;
			to.Color9 = from.Color9;

			to.DetailLevels = from.DetailLevels;

			try
			{
				to.Font = from.Font;
			}
			catch (Exception ex)
			{ LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to set font '" + from.Font + "': " + ex.Message, LogLevel.Error)); }

			to.MMEnabled = from.MMEnabled;
			to.SizeDividedBy100 = from.SizeDividedBy100;

			// Checks the target's own ShowDetails and ShowSummary, not the source's, because a
			// collapsed pane's splitters may reject the distance.
			if (to.ShowDetails)
			{
				try { to.splAsk1.SplitterDistance = from.splAsk1.SplitterDistance; } catch {}
				try { to.splAsk2.SplitterDistance = from.splAsk2.SplitterDistance; } catch {}
				try { to.splAsk3.SplitterDistance = from.splAsk3.SplitterDistance; } catch {}
				try { to.splBid1.SplitterDistance = from.splBid1.SplitterDistance; } catch {}
				try { to.splBid2.SplitterDistance = from.splBid2.SplitterDistance; } catch {}
				try { to.splBid3.SplitterDistance = from.splBid3.SplitterDistance; } catch {}
			}

			try { to.splitContainer.SplitterDistance = from.splitContainer.SplitterDistance; } catch {}

			if (to.ShowSummary)
			{
				try { to.splSummary1.SplitterDistance = from.splSummary1.SplitterDistance; } catch {}
				try { to.splSummary2.SplitterDistance = from.splSummary2.SplitterDistance; } catch {}
				try { to.splSummary3.SplitterDistance = from.splSummary3.SplitterDistance; } catch {}
				try { to.splSummary4.SplitterDistance = from.splSummary4.SplitterDistance; } catch {}
			}

			to.SummaryGraph = from.SummaryGraph;
			to.SummaryLevels = from.SummaryLevels;
			to.TimerRefresh = from.TimerRefresh;
			to.TrackBackColor = from.TrackBackColor;
			to.TrackForeColor = from.TrackForeColor;
		}

		/// <summary>
		/// Number of price levels displayed in Details view
		/// </summary>
		[Category("\tGeneral")]
		[Description("Number of price levels displayed in Details view")]
		[VeltaLia.Gui.Design.DisplayName("# of price levels (Details)")]
		public int DetailLevels
		{
			get { return detailLevels; }
			// Clamped to at least 5; setting 3 stores 5.
			set { detailLevels = Math.Max(value, 5); }
		}

		public bool DoubleClickEnabled
		{
			get { return doubleClickEnabled; }
			set { doubleClickEnabled = value; }
		}
		
		/// <summary>
		/// Default font to draw all text items.
		/// </summary>
		[TypeConverter(typeof(NTFontConverter))]
		[Category("\tGeneral")]
		[Description("Default font to draw all text items.")]
		[VeltaLia.Gui.Design.DisplayName("Font")]
		public override Font Font
		{
			get { return base.Font; }
			set { base.Font = value; }
		}

		#region Grid Stuff
		
		///Create the columns and add a row
		private void InitQuotesGrid()
		{
			grdQuotes.DataTable.Band.Columns.Add("Instrument", typeof(String));
			grdQuotes.DataTable.Band.Columns.Add("Ask", typeof(String));
			grdQuotes.DataTable.Band.Columns.Add("Ask Size", typeof(String));

			grdQuotes.DataTable.Band.Columns.Add("Bid", typeof(String));
			grdQuotes.DataTable.Band.Columns.Add("Bid Size", typeof(String));
			grdQuotes.DataTable.Band.Columns.Add("Last", typeof(String));
			
			grdQuotes.DataTable.Band.Columns.Add("Last Size", typeof(String));
			grdQuotes.DataTable.Band.Columns.Add("Close", typeof(String));
			grdQuotes.DataTable.Band.Columns.Add("Open", typeof(String));

			grdQuotes.DataTable.Band.Columns.Add("High", typeof(String));
			grdQuotes.DataTable.Band.Columns.Add("Low", typeof(String));
			grdQuotes.DataTable.Band.Columns.Add("Net Chg", typeof(String));
			
			grdQuotes.DataTable.Band.Columns.Add("% Net Chg", typeof(Double));
			grdQuotes.DataTable.Band.Columns.Add("Tot Vol", typeof(String));
			grdQuotes.DataTable.Band.Columns.Add("Bid Tick", typeof(String));
			
			if (Instrument != null)
				grdQuotes.DataTable.Rows.Add(true, new object[] { instrument.FullName, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty });
			else
			{
				grdQuotes.DataTable.Rows.Add(true);
				grdQuotes.UpdateData();
			}
		}
		
		/// <summary>
		/// Turns off row and cell selection and the active-row highlight so the single quote row
		/// looks static. It hides the columns not shown, and formats "% Net Chg" as a percentage,
		/// so a stored 0.01 reads as 1%.
		/// </summary>
		private void OnAfterInitializeLayout(object sender, EventArgs e)
		{
			grdQuotes.DisplayLayout.Override.CellClickAction = CellClickAction.RowSelect;
			grdQuotes.DisplayLayout.Override.SelectTypeRow = SelectType.None;
			grdQuotes.DisplayLayout.Override.SelectTypeCell = SelectType.None;
			grdQuotes.DisplayLayout.Override.ResetActiveRowAppearance();
			grdQuotes.DisplayLayout.Override.ResetActiveCellAppearance();

			grdQuotes.DisplayLayout.Bands[0].Columns["Instrument"].Hidden = true;
			grdQuotes.DisplayLayout.Bands[0].Columns["Ask Size"].Hidden = true;
			grdQuotes.DisplayLayout.Bands[0].Columns["Bid Size"].Hidden = true;
			grdQuotes.DisplayLayout.Bands[0].Columns["Last Size"].Hidden = true;
			grdQuotes.DisplayLayout.Bands[0].Columns["% Net Chg"].Hidden = true;
			grdQuotes.DisplayLayout.Bands[0].Columns["Bid Tick"].Hidden = true;
			
			grdQuotes.DisplayLayout.Bands[0].Columns["% Net Chg"].Format = "p";
		}
		#endregion Grid Stuff
		
		public Instrument Instrument
		{
			get { return instrument; }
			set
			{
				// Unhooks and drops the old streams before anything else, so events for the
				// previous instrument stop reaching this control.
				if (marketData != null)
					marketData.MarketDataItem -= new MarketDataItemEventHandler(OnMarketData);
				marketData = null;

				if (marketDepth != null)
					marketDepth.MarketDepthItem -= new MarketDepthItemEventHandler(OnMarketDepth);
				marketDepth = null;

				instrument = value;
				connection = null;

				// Zeroing these makes the next feed price differ from the stored value, so the
				// first update after a switch is written to the grid.
				oldAskPrice = 0;
				oldBidPrice = 0;
				oldLastPrice = 0;

				// Repaints straight away; with marketDepth now null the canvases paint nothing
				// until a new stream is attached.
				pnlAskRows.Invalidate();
				pnlBidRows.Invalidate();
				pnlSummary.Invalidate();

				if (grdQuotes.ActiveRow != null)
					grdQuotes.ActiveRow.Activated = false;
				
				// A null instrument leaves the control blank and unsubscribed.
				if (instrument == null)
					return;
				
				//highlight instrument on grid
				this.grdQuotes.Rows[0].Appearance.BackColor = Color.White;
				// Writes the name to the hidden Instrument column of the single quote row.
				this.grdQuotes.Rows[0].Cells["Instrument"].Value = instrument.FullName;

				// Takes the first connection in the shared list that offers market depth, supports
				// this instrument type, and has price status Connected or ConnectionLost. It holds
				// the list's lock while enumerating.
				lock (VeltaLia.Cbi.Globals.Connections)
				{
					foreach(Connection tempConnection in VeltaLia.Cbi.Globals.Connections)
						if (Array.IndexOf(tempConnection.Features, Feature.MarketDepth) >= 0 && 
							Array.IndexOf(tempConnection.InstrumentTypes, instrument.MasterInstrument.InstrumentType) >= 0 && 
							(tempConnection.PriceStatus == ConnectionStatus.Connected || 
							 tempConnection.PriceStatus == ConnectionStatus.ConnectionLost))
						{	connection = tempConnection;		break;	}
				}

				if (connection != null)
				{
					// Both streams come from the chosen connection's stream collections, indexed
					// by the instrument.
					marketData = connection.MarketDataStreams[value];
					marketData.MarketDataItem += new MarketDataItemEventHandler(OnMarketData);
					
					marketDepth = connection.MarketDepthStreams[value];
					marketDepth.MarketDepthItem += new MarketDepthItemEventHandler(OnMarketDepth);
				}
			
				// update title of parent form with instrument full name
				if (this.Parent is Level2)
					(this.Parent as Level2).Text = "Level II - " + Instrument.FullName;
			}
		}

		public bool MMEnabled
		{
			get { return mmEnabled; }
			// Collapses or restores the ID column in both header rows together. OnDetailPaint
			// skips the name and shifts the other columns left by lblID.Width when this is false.
			set
			{
				if (mmEnabled == value)
					return;
				mmEnabled = value;
				splBid1.Panel1Collapsed = splAsk1.Panel1Collapsed = !value;
				splBid1.SplitterDistance = splAsk1.SplitterDistance = value ? 50 : 0;
			}
		}

		/// <summary>
		/// Two cases re-run the Instrument setter with the current instrument. First, no stream is
		/// held and some connection has just finished connecting, so subscribing may now succeed.
		/// Second, the connection in use has disconnected, so its streams are released and another
		/// qualifying connection is sought. With a null Instrument the setter returns early.
		/// </summary>
		private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
		{
			if (marketData == null && e.Status == ConnectionStatus.Connected && e.OldStatus == ConnectionStatus.Connecting)
				Instrument = Instrument;
			else if (marketData != null && e.Connection.Equals(connection) && e.Status == ConnectionStatus.Disconnected)
			{
				marketData.MarketDataItem -= new MarketDataItemEventHandler(OnMarketData);
				marketDepth.MarketDepthItem -= new MarketDepthItemEventHandler(OnMarketDepth);
				marketData = null;
				marketDepth = null;
				connection = null;
				Instrument = Instrument;
			}
		}

		/// <summary>
		/// Toggles the parent form's TopMost; OnContextMenuOpening shows the current state as the
		/// menu item's check.
		/// </summary>
		private void OnAlwaysOnTop(object sender, EventArgs e)
		{
			if (this.Parent is Form)
				(this.Parent as Form).TopMost = !(this.Parent as Form).TopMost;
		}

		private void OnAskSizeChanged(object sender, EventArgs e)
		{
			pnlAskRows.Invalidate();
		}
	
		private void OnBidSizeChanged(object sender, EventArgs e)
		{
			pnlBidRows.Invalidate();
		}

		private void OnContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.Parent is Form)
				mnuAlwaysOnTop.Checked = (this.Parent as Form).TopMost;
		}

		/// <summary>
		/// Opens the instrument selector set to stocks. It is prefilled with the current name only
		/// when the current instrument is a stock, with the name fully selected. A chosen
		/// instrument becomes current and is sent to the parent Level2's link button under a new
		/// global link generation.
		/// </summary>
		private void OnCustom(object sender, EventArgs e)
		{
			// prefill the instrument selector with existing instrument
			InstrumentSelector sel = new InstrumentSelector();
			sel.instrumentSelector.cbxInstrumentType.SelectedItem = InstrumentType.Stock.ToString();
			sel.instrumentSelector.txtInstrumentName.Text = (instrument != null ? ((instrument.MasterInstrument.InstrumentType == InstrumentType.Stock) ? instrument.FullName : string.Empty ) : string.Empty);
			sel.instrumentSelector.txtInstrumentName.SelectionLength = sel.instrumentSelector.txtInstrumentName.Text.Length;
			sel.instrumentSelector.txtInstrumentName.SelectionStart = 0;
			sel.instrumentSelector.InstantInstrumentValidation = false;

			sel.ShowDialog(this);
			if (sel.Instrument != null)
			{
				Instrument = sel.Instrument;
				if (this.Parent is Level2)
				{
					(this.Parent as Level2).linkButton.Generation = ++VeltaLia.Cbi.Globals.linkGenerationGlobal;
					(this.Parent as Level2).linkButton.OnInstrumentSelected(new  InstrumentNotifyEventArgs(Instrument, VeltaLia.Cbi.Globals.linkGenerationGlobal));
				}
			}
		}

		/// <summary>
		/// Hit-tests a double-click against the rows painted from the mm array, starting at the
		/// scroll offset. For example, with rowHeight 16 and scroll value 3, a click at Y=40 falls
		/// in visible row 2 (32..47), which is depth row 5. That row's name is toggled in trackedMM
		/// and both canvases repaint. Empty names are ignored.
		/// </summary>
		private void OnDetailMouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (DoubleClickEnabled && marketDepth != null && !splitContainer.Panel2Collapsed && rowHeight != 0)
			{
				Panel panel = (Panel)sender;
				int row = 0;
				int maxVisibleRows = 1 + panel.Height / rowHeight;
				string[] mm = (panel == pnlBidRows ? mmBid : mmAsk);
				for (int i = 0, y = 0; i < mm.Length; i++)
				{
					if (row >= DetailLevels)
						return;

					if (i < scrDetail.Value)
						continue;

					if (i - scrDetail.Value + 1 > maxVisibleRows)
						return;
					
					if (y * rowHeight <= e.Y && e.Y <= (y + 1) * rowHeight - 1)
					{
						if (mm[i] != null && mm[i].Length > 0)
						{	
							if (trackedMM.Contains(mm[i]))
								trackedMM.Remove(mm[i]);
							else 
								trackedMM.Add(mm[i]);
							pnlAskRows.Invalidate();
							pnlBidRows.Invalidate();
						}
						return;
					}
					y++;
				}
			}
		}

		/// <summary>
		/// Paints one side's depth rows, one line each: market maker, price, size and time. Rows
		/// above the scroll offset are skipped, and painting stops when the canvas is full or
		/// DetailLevels price levels have been drawn. Does nothing without a stream or while the
		/// detail pane is collapsed.
		/// </summary>
		private void OnDetailPaint(object sender, PaintEventArgs e)
		{
			if (marketDepth != null && !splitContainer.Panel2Collapsed)
			{
				// Measured from a sample with tall and descending letters so a full line fits;
				// kept until the font changes.
				if (rowHeight == 0)
					rowHeight = e.Graphics.MeasureString("WSjg", Font).ToSize().Height;

				Panel panel							= (Panel)sender;
				int row								= -1;
				double price						= double.MinValue;
				Label lblID							= (panel == pnlBidRows ? lblBidID : lblAskID);
				Label lblPrice						= (panel == pnlBidRows ? lblBidPrice : lblAskPrice);
				Label lblSize						= (panel == pnlBidRows ? lblBidSize : lblAskSize);
				// Counts a partly visible last row: height 300 with rowHeight 16 gives 1 + 18 =
				// 19.
				int maxVisibleRows					= 1 + panel.Height / rowHeight;
				MarketDepthRowCollection depth		= (panel == pnlBidRows ? marketDepth.Bid : marketDepth.Ask);
				string[] mm							= (panel == pnlBidRows ? mmBid : mmAsk);

				// One page of the scroll bar equals one canvas height of rows.
				if (scrDetail.LargeChange != maxVisibleRows)
					scrDetail.LargeChange = maxVisibleRows;

				// Holds the collection's lock while indexing it, as OnMouseDown and OnSummaryPaint
				// do, so rows do not change mid-paint.
				lock (depth)
				{
					double tempPrice			= 0;
					int rows					= 0;
					// i indexes depth rows and y counts painted rows. row numbers price levels
					// from the top; it starts at -1 so the first level is 0. It advances even for
					// rows scrolled out of view, so a level keeps its colour while scrolling. rows
					// counts level changes among painted rows only and ends the loop at
					// DetailLevels.
					for (int i = 0, y = 0; i < depth.Count; i++)
					{
						if (rows >= DetailLevels)
							break;

						if (price != depth[i].Price)
						{
							row++;
							price = depth[i].Price;
						}

						if (i < scrDetail.Value)
							continue;

						if (i - scrDetail.Value + 1 > maxVisibleRows)
							break;
						
						string s					= depth[i].MarketMaker;
						
						if (marketDepth.Connection.Options.Provider == Provider.MBTrading &&
							(marketDepth.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency ||
							marketDepth.Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock))
						{
							// For the provider and instrument types checked here, the market-maker
							// id is cut at its first ':', so "ABCD:1" paints as "ABCD".
							int index		= s.IndexOf(':');
							if (index >= 0)
								s = s.Substring(0, index);
						}

						// Patsystems Level II data is shaded on BBRG instruments, but Time and Sales data shows CAX
						if (marketDepth.Connection.Options.Provider == Provider.Patsystems && 
							marketDepth.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
							s = "CAX";

						// Records the painted name for the double-click hit test; rows past the
						// 256-slot array are painted but not recorded.
						if (i < mm.Length)
							mm[i]					= s;
	
						// The tracked-maker check below may replace these defaults with the track
						// colours.
						SolidBrush backBrush		= brushes[row % brushes.Length];
						SolidBrush foreBrush		= textBrush;
						
						if (trackedMM.Contains(s))
						{
							backBrush				= trackBackBrush;
							foreBrush				= trackForeBrush;
						}

						long size					= depth[i].Volume;
						// Integer division, so 250 shows as 2 and 99 shows as 0.
						if (this.SizeDividedBy100 && this.Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
							size					/= 100;

						// Fills the whole row width before drawing text. Text x positions add
						// label widths and gaps: with the ID column shown and 70-pixel labels,
						// price starts at 2+70+2=74. Size is right-aligned ending at
						// 74+70+2+70=216, and time starts 2 pixels further.
						e.Graphics.FillRectangle(backBrush, 0, y * rowHeight, panel.Width, rowHeight);
						if (MMEnabled)
							e.Graphics.DrawString(s, Font, foreBrush, splitterWidth, y * rowHeight, formatDetailID);
						e.Graphics.DrawString(Instrument.MasterInstrument.FormatPrice(depth[i].Price), Font, foreBrush, (MMEnabled ? splitterWidth + lblID.Width : 0) + splitterWidth, y * rowHeight, formatDetailPrice);
						e.Graphics.DrawString(Globals.FormatQuantity(size, true), Font, foreBrush, (MMEnabled ? splitterWidth + lblID.Width : 0) + splitterWidth + lblPrice.Width + splitterWidth + lblSize.Width, y * rowHeight, formatDetailSize);
						// Formats the time with the application culture's long time pattern, not
						// the system's.
						e.Graphics.DrawString(depth[i].Time.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.LongTimePattern), Font, foreBrush, (MMEnabled ? splitterWidth + lblID.Width : 0) + splitterWidth + lblPrice.Width + splitterWidth + lblSize.Width + splitterWidth, y * rowHeight, formatDetailTime);
						
						if (depth[i].Price != tempPrice)
							rows++;
						tempPrice					= depth[i].Price;

						y++;
					}
				}
			}
		}
		
		/// <summary>
		/// Both canvases share scrDetail, so both repaint.
		/// </summary>
		private void OnDetailScroll(object sender, ScrollEventArgs e)
		{
			pnlAskRows.Invalidate();
			pnlBidRows.Invalidate();
		}
		
		/// <summary>
		/// Forces re-measurement at the next paint, since row height depends on the font.
		/// </summary>
		private void OnFontChanged(object sender, EventArgs e)
		{
			rowHeight = 0;
		}

	  	private void OnInstrument(object sender, EventArgs e)
		{
			// The sender is the menu item, registered as a key in menu2Instrument.
			Instrument = (Instrument)menu2Instrument[sender];
			if (this.Parent is Level2)
			{
				(this.Parent as Level2).linkButton.Generation = ++VeltaLia.Cbi.Globals.linkGenerationGlobal;
				(this.Parent as Level2).linkButton.OnInstrumentSelected(new  InstrumentNotifyEventArgs(Instrument, VeltaLia.Cbi.Globals.linkGenerationGlobal));
			}
		}

		private void OnInstrumentListUpdated(object sender, EventArgs e)
		{
			if (!(sender is InstrumentList) && (sender as InstrumentList).Name != "Default")
				return;

			// Clears the menu and the map together so they stay in step. mnuCustom is removed by
			// Clear and re-appended at the end each time.
			mnuInstruments.DropDownItems.Clear();
			menu2Instrument.Clear();

			ArrayList list = new ArrayList();
			foreach (Instrument instrument in defaultInstrumentList.Instruments)
				list.Add(instrument);
			// Sorts a copy so the list's own order is left untouched.
			list.Sort(new Instrument.Comparer());

			ToolStripMenuItem item;
			foreach (Instrument instrument in list)
			{
				item = new ToolStripMenuItem(instrument.FullName);
				item.Click += new EventHandler(OnInstrument);
				mnuInstruments.DropDownItems.Add(item);
				menu2Instrument.Add(item, instrument);
			}

			mnuInstruments.DropDownItems.Add(new ToolStripSeparator());
			mnuInstruments.DropDownItems.Add(mnuCustom);
		}

		private void OnLoad(object sender, EventArgs e)
		{
			// Same design-time guard as the constructor.
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;

			lock (typeof(Level2Control))
			{
				if (!logged)
				{
					VeltaLia.Cbi.License.Log("Level2");
					logged = true;
				}
			}

			// Stops here if the grid is already being torn down.
			if (grdQuotes.Disposing)
				return;

			XmlDocument document = Globals.UIFile;
			// Restores saved settings only when the UI file has a Level2Control element under the
			// product's node.
			if (document[VeltaLia.Cbi.Globals.ProductName]["Level2Control"] != null)
				RestoreFromXml(document, document[VeltaLia.Cbi.Globals.ProductName]["Level2Control"]);
			grdQuotes.WorkspaceOptions = new WorkspaceOptions("Grid-82EABFF8-50AC-4F25-B1C1-9B2A85CFDE23");
			// The restore may have changed the font, so the row height is measured again.
			rowHeight = 0;
			
			// Sizes the quote panel to the grid header plus all rows plus 3 pixels: a 20-pixel
			// header and one 18-pixel row give 41.
			if (grdQuotes.Rows.Count > 0)
				pnlQuotes.Height = grdQuotes.DisplayLayout.Bands[0].Header.Height + grdQuotes.Rows.Count * grdQuotes.Rows[0].Height + 3; 
			else
				pnlQuotes.Height = grdQuotes.DisplayLayout.Bands[0].Header.Height + 3; 
			Arrange();
		}

		/// <summary>
		/// Does nothing; the quote grid is refreshed by polling marketData in
		/// OnRealTimeDataUpdated.
		/// </summary>
		private void OnMarketData(object sender, MarketDataEventArgs e)
		{}

		/// <summary>
		/// Only marks a side dirty; the repaint happens in the throttled OnRealTimeDataUpdated.
		/// Errors and events arriving while hidden are ignored, and every type other than Ask marks
		/// the bid side.
		/// </summary>
		private void OnMarketDepth(object sender, MarketDepthEventArgs e)
		{
			if (e.Error == ErrorCode.NoError && Visible)
			{
				if (e.MarketDataType == MarketDataType.Ask)
					askNeedsUpdate = true;
				else
                    bidNeedsUpdate = true;
			}
		}

		/// <summary>
		/// Items in the tracked-makers menu are all checked, so a click only removes a name. The
		/// menu is rebuilt at its next opening.
		/// </summary>
		private void OnMarketMakerClick(object sender, EventArgs e)
		{
			string s = (sender as ToolStripMenuItem).Text;
			if (trackedMM.Contains(s))
			{
				trackedMM.Remove(s);
				pnlAskRows.Invalidate();
				pnlBidRows.Invalidate();
			}
		}
		
		/// <summary>
		/// Enter adds the typed name if not already tracked, clears the box and closes the menu.
		/// </summary>
		private void OnMarketMakerKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				contextMenuStrip.Hide();
				if (!trackedMM.Contains(mnuTrackMarketMaker.Text))
					trackedMM.Add(mnuTrackMarketMaker.Text);
				mnuTrackMarketMaker.Text = string.Empty;

				pnlAskRows.Invalidate();
				pnlBidRows.Invalidate();
			}
		}

		/// <summary>
		/// Raises PriceSelected with the side and the price of the clicked depth row, only when a
		/// handler is attached and the row height is known. The row is Y / rowHeight plus the
		/// scroll offset: Y=35, rowHeight 16 and scroll 4 give 2 + 4 = 6. Clicks below the last row
		/// raise nothing.
		/// </summary>
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			if (marketDepth != null && !splitContainer.Panel2Collapsed && rowHeight != 0 && priceSelectedEventHandler != null)
			{
				MarketDepthRowCollection depth		= (sender == pnlBidRows ? marketDepth.Bid : marketDepth.Ask);

				lock (depth)
				{
					int row							= e.Y / rowHeight + scrDetail.Value;					
					if (row <= depth.Count - 1)
						priceSelectedEventHandler(this, new PriceSelectedEventArgs(sender == pnlBidRows ? MarketDataType.Bid : MarketDataType.Ask, depth[row].Price));
				}
			}
		}

		/// <summary>
		/// Lowers the parent Level2's TopMost while the properties dialog is open and restores it
		/// afterwards only if it was set.
		/// </summary>
		private void OnProperties(object sender, EventArgs e)
		{
			bool restoreTopMost = false;
			
			if (this.Parent is Level2)
			{
				restoreTopMost = (this.Parent as Level2).TopMost;
				(this.Parent as Level2).TopMost = false;
			}
			
			new Properties() { Level2Control = this }.ShowDialog();
			
			if (restoreTopMost)
				(this.Parent as Level2).TopMost = true;
		}

		/// <summary>
		/// Throttled refresh driven by the shared real-time event. With a 250 ms interval, events
		/// at 0, 100 and 260 ms refresh only at 0 and 260. Each pass sizes the detail scroll bar,
		/// repaints dirty canvases and rewrites changed quote cells.
		/// </summary>
		private void OnRealTimeDataUpdated(object sender, EventArgs e)
		{
			if (this.Visible == false)
				return;

			
			if (DateTime.Now < uiUpdateNext)
				return;
			// The next allowed time is counted from now, not from the previous slot.
			uiUpdateNext = DateTime.Now.AddMilliseconds(uiUpdateMilliSeconds);
			
			// update scroll bar of pnlAskRows and pnlBidRows
			if (marketDepth != null && scrDetail.Maximum != Math.Max(marketDepth.Bid.Count, marketDepth.Ask.Count))
				scrDetail.Maximum = Math.Max(marketDepth.Bid.Count, marketDepth.Ask.Count);
			
			// The summary combines both sides, so it repaints when either one changed.
			bool needsUpdate = false;

			if (askNeedsUpdate)
			{
				pnlAskRows.Invalidate();
				askNeedsUpdate = false;
				needsUpdate = true;
			}
			if (bidNeedsUpdate)
			{
				pnlBidRows.Invalidate();
				bidNeedsUpdate = false;
				needsUpdate = true;
			}
			if (needsUpdate)
				pnlSummary.Invalidate();

			//make sure we are still visible
			if (this.Visible == false)
				return;
			// update ui
			if (pnlQuotes.Visible && grdQuotes != null && grdQuotes.Rows.Count >= 1 && marketData != null)
			{
				if (marketData.Ask != null)
				{
					if (marketData.Ask.Price != oldAskPrice)
					{
						// Green-tinted on a rise, pink-tinted on a fall; a change from MinValue
						// counts as a rise.
						grdQuotes.Rows[0].Cells["Ask"].Appearance.BackColor = (marketData.Ask.Price > oldAskPrice) ? Color.Honeydew : Color.LavenderBlush;
						grdQuotes.Rows[0].Cells["Ask"].Value = marketData.Instrument.MasterInstrument.FormatPrice(marketData.Ask.Price, VeltaLia.Cbi.Globals.CurrentCulture);
						oldAskPrice = marketData.Ask.Price;
					}

					if (marketData.Ask.Volume != oldAskVolume)
					{
						grdQuotes.Rows[0].Cells["Ask Size"].Value = Globals.FormatQuantity(marketData.Ask.Volume, true);
						oldAskVolume = marketData.Ask.Volume;
					}
				}

				if (marketData.Bid != null)
				{
					if (marketData.Bid.Price != oldBidPrice)
					{
						grdQuotes.Rows[0].Cells["Bid"].Appearance.BackColor = (marketData.Bid.Price > oldBidPrice) ? Color.Honeydew : Color.LavenderBlush;
						grdQuotes.Rows[0].Cells["Bid"].Value = marketData.Instrument.MasterInstrument.FormatPrice(marketData.Bid.Price, VeltaLia.Cbi.Globals.CurrentCulture);
						// Marks the bid's direction against the previous bid price.
						grdQuotes.Rows[0].Cells["Bid Tick"].Value = ((marketData.Bid.Price > oldBidPrice) ? "+" : "-");

						oldBidPrice = marketData.Bid.Price;
					}
					if (marketData.Bid.Volume != oldBidVolume)
					{
						grdQuotes.Rows[0].Cells["Bid Size"].Value = Globals.FormatQuantity(marketData.Bid.Volume, true);
						oldBidVolume = marketData.Bid.Volume;
					}
				}

				if (marketData.Last != null)
				{
					if (marketData.Last.Price != oldLastPrice)
					{
						grdQuotes.Rows[0].Cells["Last"].Appearance.BackColor = (marketData.Last.Price > oldLastPrice) ? Color.Honeydew : Color.LavenderBlush;
						grdQuotes.Rows[0].Cells["Last"].Value = marketData.Instrument.MasterInstrument.FormatPrice(marketData.Last.Price, VeltaLia.Cbi.Globals.CurrentCulture);

						if (marketData.LastClose != null)
						{
							// Net change is last minus previous close. Last 101 and close 100
							// store 1 here and 0.01 in "% Net Chg", which the "p" format shows as
							// 1%. Both cells tint by the sign of the change, and a zero change
							// gets the fall colour.
							grdQuotes.Rows[0].Cells["Net Chg"].Value = (marketData.Instrument.MasterInstrument.FormatPrice(marketData.Last.Price - marketData.LastClose.Price, VeltaLia.Cbi.Globals.CurrentCulture));
							grdQuotes.Rows[0].Cells["% Net Chg"].Value = ((marketData.Last.Price - marketData.LastClose.Price) / marketData.LastClose.Price);
							grdQuotes.Rows[0].Cells["Net Chg"].Appearance.BackColor = ((marketData.Last.Price - marketData.LastClose.Price) > 0) ? Color.Honeydew : Color.LavenderBlush;
							grdQuotes.Rows[0].Cells["% Net Chg"].Appearance.BackColor = ((marketData.Last.Price - marketData.LastClose.Price) > 0) ? Color.Honeydew : Color.LavenderBlush;
						}
						
						oldLastPrice = marketData.Last.Price;
					}
					if (marketData.Last.Volume != oldLastVolume)
					{
						grdQuotes.Rows[0].Cells["Last Size"].Value = Globals.FormatQuantity(marketData.Last.Volume, true);
						oldLastVolume = marketData.Last.Volume;
					}
				}

				if (marketData.DailyHigh != null && marketData.DailyHigh.Price != oldDailyHighPrice)
				{	
					grdQuotes.Rows[0].Cells["High"].Value = marketData.Instrument.MasterInstrument.FormatPrice(marketData.DailyHigh.Price, VeltaLia.Cbi.Globals.CurrentCulture);
					oldDailyHighPrice = marketData.DailyHigh.Price;
				}

				if (marketData.DailyLow != null && marketData.DailyLow.Price != oldDailyLowPrice)
				{	
					grdQuotes.Rows[0].Cells["Low"].Value = marketData.Instrument.MasterInstrument.FormatPrice(marketData.DailyLow.Price, VeltaLia.Cbi.Globals.CurrentCulture);
					oldDailyLowPrice = marketData.DailyLow.Price;
				}

				if (marketData.Opening != null && marketData.Opening.Price != oldOpeningPrice)
				{	
					grdQuotes.Rows[0].Cells["Open"].Value = marketData.Instrument.MasterInstrument.FormatPrice(marketData.Opening.Price, VeltaLia.Cbi.Globals.CurrentCulture);
					oldOpeningPrice = marketData.Opening.Price;
				}

				if (marketData.LastClose != null && marketData.LastClose.Price != oldLastClosePrice)
				{	
					grdQuotes.Rows[0].Cells["Close"].Value = marketData.Instrument.MasterInstrument.FormatPrice(marketData.LastClose.Price, VeltaLia.Cbi.Globals.CurrentCulture);
					oldLastClosePrice = marketData.LastClose.Price;
				}
			
				if (marketData.DailyVolume != null && marketData.DailyVolume.Volume != oldDailyVolume)
				{	
					grdQuotes.Rows[0].Cells["Tot Vol"].Value = Globals.FormatQuantity(marketData.DailyVolume.Volume, true);
					oldDailyVolume = marketData.DailyVolume.Volume;
				}

				// Clears any active row so the highlight does not appear on the quote row.
				if (grdQuotes.ActiveRow != null)
					grdQuotes.ActiveRow.Activated = false;
			}
		}
		
		#region ResetColumnWidths
		
		/// <summary>
		/// Each detail header column gets a fifth of its canvas width and each summary column a
		/// sixth: a 292-pixel canvas gives 58. Hidden split containers are skipped.
		/// </summary>
		private void OnResetColumnWidths(object sender, EventArgs e)
		{
			if (splAsk1.Visible)
				splAsk1.SplitterDistance = pnlAskRows.Width / 5;
			if (splAsk2.Visible)
				splAsk2.SplitterDistance = pnlAskRows.Width / 5;
			if (splAsk3.Visible)
				splAsk3.SplitterDistance = pnlAskRows.Width / 5;
			if (splBid1.Visible)
				splBid1.SplitterDistance = pnlBidRows.Width / 5;
			if (splBid2.Visible)
				splBid2.SplitterDistance = pnlBidRows.Width / 5;
			if (splBid3.Visible)
				splBid3.SplitterDistance = pnlBidRows.Width / 5;
			if (splSummary1.Visible)
				splSummary1.SplitterDistance = pnlSummary.Width / 6;
			if (splSummary2.Visible)
				splSummary2.SplitterDistance = pnlSummary.Width / 6;
			if (splSummary3.Visible)
				splSummary3.SplitterDistance = pnlSummary.Width / 6;
			if (splSummary4.Visible)
				splSummary4.SplitterDistance = pnlSummary.Width / 6;
			pnlAskRows.Invalidate();
			pnlBidRows.Invalidate();
			pnlSummary.Invalidate();
		}
		
		#endregion ResetColumnWidths

		private void OnShowDetails(object sender, EventArgs e)
		{
			// The property setters do the layout; these handlers only flip the current value.
			ShowDetails = !ShowDetails;
		}

		private void OnShowQuotes(object sender, EventArgs e)
		{
			ShowQuotes = !ShowQuotes;
		}

		private void OnShowSummary(object sender, EventArgs e)
		{
			ShowSummary = !ShowSummary;
		}

		private void OnSizeChanged(object sender, EventArgs e)
		{
			// Wired to the detail half's SizeChanged, so the bid and ask panels re-split whenever
			// that area resizes.
			Arrange();
		}

		/// <summary>
		/// Painted columns take their x positions from label widths, so moving any header splitter
		/// needs a repaint.
		/// </summary>
		private void OnSplitterMoved(object sender, SplitterEventArgs e)
		{
			pnlAskRows.Invalidate();
			pnlBidRows.Invalidate();
			pnlSummary.Invalidate();
		}

		/// <summary>
		/// Groups consecutive depth rows of equal price into levels, summing their volumes and
		/// counting their orders. It paints one line per level, "bid * ask" for price, orders and
		/// size, plus the spread. It then draws bid bars to the left and ask bars to the right of
		/// the graph column's centre.
		/// </summary>
		private void OnSummaryPaint(object sender, PaintEventArgs e)
		{
			if (marketDepth != null && !splitContainer.Panel1Collapsed)
			{
				if (rowHeight == 0)
					rowHeight = e.Graphics.MeasureString("WSjg", Font).ToSize().Height;

				// Takes Ask then Bid; any other code locking both should use the same order to
				// avoid deadlock.
				lock (marketDepth.Ask)
				{
					lock (marketDepth.Bid)
					{
						// Paints nothing unless both sides have at least one row.
						if (marketDepth.Ask.Count != 0 && marketDepth.Bid.Count != 0)
						{
							int ask				= 0;
							int bid				= 0;
							long maxAsk			= 0;
							long maxBid			= 0;
							int maxVisibleRows	= 1 + pnlSummary.Height / rowHeight;
							int row				= 0;

							if (scrSummary.LargeChange != maxVisibleRows)
								scrSummary.LargeChange = maxVisibleRows;
							
							// Clears the values left over from the previous paint.
							for (int i = 0; i < graphAsk.Length; i++)
							{
								graphAsk[i] = 0;
								graphBid[i] = 0;
							}

							for (int i = 0; i < SummaryLevels; i++)
							{
								// Stops at the first level where either side has run out, so both
								// sides always show the same number of levels.
								if (ask >= marketDepth.Ask.Count || bid >= marketDepth.Bid.Count)
									break;
								
								int orders		= 0;
								double priceA	= marketDepth.Ask[ask].Price;
								long size		= 0;
								int ordersB		= 0;
								double priceB	= marketDepth.Bid[bid].Price;
								long sizeB		= 0;
								double tempPrice	= 0;
								double tempPriceB	= 0;

								// Zero marks "no price yet". Example: asks 10.01x100, 10.01x200,
								// 10.02x50 give level 0 two orders and size 300, and leave ask at
								// index 2 for the next level.
								while (tempPrice == 0 || tempPrice == marketDepth.Ask[ask].Price)
								{
									tempPrice		= marketDepth.Ask[ask].Price;
									orders++;
									size			+= marketDepth.Ask[ask].Volume;
									if (++ask >= marketDepth.Ask.Count)
										break;
								}
								graphAsk[i]		= SummaryGraph == SummaryGraph.Size ? size : orders;
								// The maxima include levels scrolled out of view, so bar scale
								// stays fixed while scrolling.
								maxAsk			= Math.Max(maxAsk, graphAsk[i]);

								while (tempPriceB == 0 || tempPriceB == marketDepth.Bid[bid].Price)
								{
									tempPriceB		= marketDepth.Bid[bid].Price;
									ordersB++;
									sizeB			+= marketDepth.Bid[bid].Volume;
									if (++bid >= marketDepth.Bid.Count)
										break;
								}
								graphBid[i]		= SummaryGraph == SummaryGraph.Size ? sizeB : ordersB;
								maxBid			= Math.Max(maxBid, graphBid[i]);
								
								// The scroll skip comes after accumulation so hidden levels still
								// consume their rows and later levels start at the right index.
								if (i < scrSummary.Value)
									continue;

								if (i - scrSummary.Value + 1 > maxVisibleRows)
									break;
								
								// Division happens after the graph values are stored, so bars use
								// undivided volume while the text shows divided size.
								if (SizeDividedBy100 && this.Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
								{	size /= 100;	sizeB /= 100;	}
								e.Graphics.FillRectangle(brushes[i % brushes.Length], 0, row * rowHeight, splitterWidth + lblPrice.Width + splitterWidth + lblDepth.Width + splitterWidth + lblSize.Width + splitterWidth + lblSpread.Width + graphPen.Width, rowHeight);
								e.Graphics.DrawString(Instrument.MasterInstrument.FormatPrice(priceB) + " * " + Instrument.MasterInstrument.FormatPrice(priceA), Font, textBrush, splitterWidth, row * rowHeight, formatSummaryPrice);
								e.Graphics.DrawString(ordersB + " * " + orders, Font, textBrush, splitterWidth + lblPrice.Width + splitterWidth + lblDepth.Width, row * rowHeight, formatSummaryDepth);
								e.Graphics.DrawString(Globals.FormatQuantity(sizeB, true) + " * " + Globals.FormatQuantity(size, true), Font, textBrush, splitterWidth + lblPrice.Width + splitterWidth + lblDepth.Width + splitterWidth + lblSize.Width, row * rowHeight, formatSummarySize);
								// Spread is ask minus bid at this level: 10.02 - 10.00 shows as
								// 0.02.
								e.Graphics.DrawString(Instrument.MasterInstrument.FormatPrice(priceA - priceB), Font, textBrush, splitterWidth + lblPrice.Width + splitterWidth + lblDepth.Width + splitterWidth + lblSize.Width + splitterWidth + lblSpread.Width, row * rowHeight, formatSummarySpread);
								row++;
							}

							row							= 0;
							// x is the centre of the graph column, the zero line shared by both
							// bars.
							int x						= splitterWidth + lblPrice.Width + splitterWidth + lblDepth.Width + splitterWidth + lblSize.Width + splitterWidth + lblSpread.Width + splitterWidth + lblGraph.Width / 2;
							for (int i = 0; i < SummaryLevels; i++)
							{
								if (i < scrSummary.Value)
									continue;
								
								if (i - scrSummary.Value + 1 > maxVisibleRows)
									break;

								// Bar width is graph width times value over twice the larger
								// maximum. With width 200, value 300 and maximum 600 the bar is 50
								// pixels, so the largest value fills half the column. Levels never
								// filled keep 0 and draw no bar.
								int width				= (int)((double)lblGraph.Width * graphBid[i] / (Math.Max(maxBid, maxAsk) * 2));
								e.Graphics.FillRectangle(brushes[i % brushes.Length], x - width, row * rowHeight, width, rowHeight);
								width					= (int)((double)lblGraph.Width * graphAsk[i] / (Math.Max(maxBid, maxAsk) * 2));
								e.Graphics.FillRectangle(brushes[i % brushes.Length], x, row * rowHeight, width, rowHeight);
								row++;
							}

							// Centre line plus a border around the graph column.
							e.Graphics.DrawLine(graphPen, x, 0, x, pnlSummary.Height);
							e.Graphics.DrawRectangle(graphPen, splitterWidth + lblPrice.Width + splitterWidth + lblDepth.Width + splitterWidth + lblSize.Width + splitterWidth + lblSpread.Width + splitterWidth - graphPen.Width, 0, lblGraph.Width - graphPen.Width - graphPen.Width, pnlSummary.Height - graphPen.Width);
						}
					}
				}
			}
		}

		private void OnSummaryScroll(object sender, ScrollEventArgs e)
		{
			pnlSummary.Invalidate();
		}

		private void OnSummarySizeChanged(object sender, EventArgs e)
		{
			pnlSummary.Invalidate();
		}

		/// <summary>
		/// Rebuilds the menu as sorted, checked items at each opening, then re-adds the entry text
		/// box last, because Clear also removes it.
		/// </summary>
		private void OnTrackedMarketMakersOpening(object sender, EventArgs e)
		{
			mnuTrackedMarketMakers.DropDownItems.Clear();

			ArrayList list = new ArrayList();
			foreach (string s in trackedMM)
				list.Add(s);
			list.Sort();

			ToolStripMenuItem item;
			foreach (string s in list)
			{
				item = new ToolStripMenuItem();
				item.Checked = true;
				item.Text = s;
				item.Click += new EventHandler(OnMarketMakerClick);
				mnuTrackedMarketMakers.DropDownItems.Add(item);
			}
			mnuTrackedMarketMakers.DropDownItems.Add(mnuTrackMarketMaker);
		}

		public bool QuotesEnabled
		{
			get { return quotesEnabled; }
			// Hides the menu item and forces the quote panel closed when disabled. The separator
			// and the Details item show only while quotes or summary remain enabled.
			set
			{
				mnuQuotes.Visible = quotesEnabled = value;
				if (!QuotesEnabled)
					ShowQuotes = false;
				sepShow.Visible = mnuDetails.Visible = (QuotesEnabled || SummaryEnabled);
			}
		}

		/// <summary>
		/// Raised by OnMouseDown when a depth row is clicked.
		/// </summary>
		public event PriceSelectedEventHandler PriceSelected
		{
			add { priceSelectedEventHandler += value; }
			remove { priceSelectedEventHandler -= value; }
		}

		/// <summary>
		/// Applies settings in the order SaveToXml writes them. The single try means a missing
		/// element stops the restore there, keeping the values already applied, and the error is
		/// traced. Pane visibility comes before splitter distances, whose valid range depends on
		/// it. Saved tracked makers are added to the current list, which is not cleared first.
		/// </summary>
		internal void RestoreFromXml(XmlDocument document, XmlElement element)
		{
			try
			{
				ContextMenuVisible = Convert.ToBoolean(element["ContextMenuVisible"].InnerText);
				DetailLevels = Convert.ToInt32(element["DetailLevels"].InnerText);
				DoubleClickEnabled = Convert.ToBoolean(element["DoubleClickEnabled"].InnerText);
				Font = SerializableFont.FromString(element["Font"].InnerText);
				MMEnabled = Convert.ToBoolean(element["MMEnabled"].InnerText);
				QuotesEnabled = Convert.ToBoolean(element["QuotesEnabled"].InnerText);
				// Sets the bar's Visible and the layout flag together, since Arrange relies on the
				// flag.
				scrDetail.Visible = scrollBarVisible = Convert.ToBoolean(element["ScrollBarVisible"].InnerText);
				ShowDetails = Convert.ToBoolean(element["ShowDetails"].InnerText);
				ShowQuotes = Convert.ToBoolean(element["ShowQuotes"].InnerText);
				ShowSummary = Convert.ToBoolean(element["ShowSummary"].InnerText);
				SizeDividedBy100 = Convert.ToBoolean(element["SizeDividedBy100"].InnerText);
				SummaryEnabled = Convert.ToBoolean(element["SummaryEnabled"].InnerText);
				SummaryGraph = (SummaryGraph)Enum.Parse(typeof(SummaryGraph), element["SummaryGraph"].InnerText);
				SummaryLevels = Convert.ToInt32(element["SummaryLevels"].InnerText);
				TimerRefresh = Convert.ToBoolean(element["TimerRefresh"].InnerText);
				TrackBackColor = SerializableColor.FromString(element["TrackBackColor"].InnerText);
				TrackForeColor = SerializableColor.FromString(element["TrackForeColor"].InnerText);

				splAsk1.SplitterDistance = Convert.ToInt32(element["Ask1SplitterDistance"].InnerText);
				splAsk2.SplitterDistance = Convert.ToInt32(element["Ask2SplitterDistance"].InnerText);
				splAsk3.SplitterDistance = Convert.ToInt32(element["Ask3SplitterDistance"].InnerText);
				splBid1.SplitterDistance = Convert.ToInt32(element["Bid1SplitterDistance"].InnerText);
				splBid2.SplitterDistance = Convert.ToInt32(element["Bid2SplitterDistance"].InnerText);
				splBid3.SplitterDistance = Convert.ToInt32(element["Bid3SplitterDistance"].InnerText);
				splitContainer.SplitterDistance = Convert.ToInt32(element["SplitterDistance"].InnerText);
				splSummary1.SplitterDistance = Convert.ToInt32(element["Summary1SplitterDistance"].InnerText);
				splSummary2.SplitterDistance = Convert.ToInt32(element["Summary2SplitterDistance"].InnerText);
				splSummary3.SplitterDistance = Convert.ToInt32(element["Summary3SplitterDistance"].InnerText);
				splSummary4.SplitterDistance = Convert.ToInt32(element["Summary4SplitterDistance"].InnerText);
				
				if (element["Instrument"].InnerText.Length > 0)
					Instrument = Instrument.GetObject(element["Instrument"].InnerText);

				for (int i = 0; i < brushes.Length; i++)
					this.brushes[i].Color = SerializableColor.FromString(element["Color" + i].InnerText);

				string[] mms = element["TrackedMarketMakers"].InnerText.Split('|');
				foreach (string s in mms)
				{
					if (s.Length > 0)
						trackedMM.Add(s);
				}

				if (this.Parent is Form)
					(this.Parent as Form).TopMost = Convert.ToBoolean(element["AlwaysOnTop"].InnerText);
			}
			catch (Exception ex)
			{ Trace.WriteLine("ERROR: Gui.Level2Control.RestoreFromXml: " + ex); }
		}

		/// <summary>
		/// Creates any missing child element before writing, so saving works on a new element and
		/// overwrites on later saves. The element names must match those read by RestoreFromXml.
		/// </summary>
		internal void SaveToXml(XmlDocument document, XmlElement element)
		{
			if (element["Ask1SplitterDistance"] == null)
				element.AppendChild(document.CreateElement("Ask1SplitterDistance"));
			if (element["Ask2SplitterDistance"] == null)
				element.AppendChild(document.CreateElement("Ask2SplitterDistance"));
			if (element["Ask3SplitterDistance"] == null)
				element.AppendChild(document.CreateElement("Ask3SplitterDistance"));
			if (element["Bid1SplitterDistance"] == null)
				element.AppendChild(document.CreateElement("Bid1SplitterDistance"));
			if (element["Bid2SplitterDistance"] == null)
				element.AppendChild(document.CreateElement("Bid2SplitterDistance"));
			if (element["Bid3SplitterDistance"] == null)
				element.AppendChild(document.CreateElement("Bid3SplitterDistance"));
			if (element["SplitterDistance"] == null)
				element.AppendChild(document.CreateElement("SplitterDistance"));
			if (element["Summary1SplitterDistance"] == null)
				element.AppendChild(document.CreateElement("Summary1SplitterDistance"));
			if (element["Summary2SplitterDistance"] == null)
				element.AppendChild(document.CreateElement("Summary2SplitterDistance"));
			if (element["Summary3SplitterDistance"] == null)
				element.AppendChild(document.CreateElement("Summary3SplitterDistance"));
			if (element["Summary4SplitterDistance"] == null)
				element.AppendChild(document.CreateElement("Summary4SplitterDistance"));

			if (element["AlwaysOnTop"] == null)
				element.AppendChild(document.CreateElement("AlwaysOnTop"));
			if (element["ContextMenuVisible"] == null)
				element.AppendChild(document.CreateElement("ContextMenuVisible"));
			if (element["Instrument"] == null)
				element.AppendChild(document.CreateElement("Instrument"));
			if (element["DetailLevels"] == null)
				element.AppendChild(document.CreateElement("DetailLevels"));
			if (element["DoubleClickEnabled"] == null)
				element.AppendChild(document.CreateElement("DoubleClickEnabled"));
			if (element["Font"] == null)
				element.AppendChild(document.CreateElement("Font"));
			if (element["MMEnabled"] == null)
				element.AppendChild(document.CreateElement("MMEnabled"));
			if (element["QuotesEnabled"] == null)
				element.AppendChild(document.CreateElement("QuotesEnabled"));
			if (element["ScrollBarVisible"] == null)
				element.AppendChild(document.CreateElement("ScrollBarVisible"));
			if (element["ShowDetails"] == null)
				element.AppendChild(document.CreateElement("ShowDetails"));
			if (element["ShowQuotes"] == null)
				element.AppendChild(document.CreateElement("ShowQuotes"));
			if (element["ShowSummary"] == null)
				element.AppendChild(document.CreateElement("ShowSummary"));
			if (element["SizeDividedBy100"] == null)
				element.AppendChild(document.CreateElement("SizeDividedBy100"));
			if (element["SummaryEnabled"] == null)
				element.AppendChild(document.CreateElement("SummaryEnabled"));
			if (element["SummaryGraph"] == null)
				element.AppendChild(document.CreateElement("SummaryGraph"));
			if (element["SummaryLevels"] == null)
				element.AppendChild(document.CreateElement("SummaryLevels"));
			if (element["TimerRefresh"] == null)
				element.AppendChild(document.CreateElement("TimerRefresh"));
			if (element["TrackBackColor"] == null)
				element.AppendChild(document.CreateElement("TrackBackColor"));
			if (element["TrackForeColor"] == null)
				element.AppendChild(document.CreateElement("TrackForeColor"));
			if (element["TrackedMarketMakers"] == null)
				element.AppendChild(document.CreateElement("TrackedMarketMakers"));

			element["Ask1SplitterDistance"].InnerText = splAsk1.SplitterDistance.ToString();
			element["Ask2SplitterDistance"].InnerText = splAsk2.SplitterDistance.ToString();
			element["Ask3SplitterDistance"].InnerText = splAsk3.SplitterDistance.ToString();
			element["Bid1SplitterDistance"].InnerText = splBid1.SplitterDistance.ToString();
			element["Bid2SplitterDistance"].InnerText = splBid2.SplitterDistance.ToString();
			element["Bid3SplitterDistance"].InnerText = splBid3.SplitterDistance.ToString();
			element["SplitterDistance"].InnerText = splitContainer.SplitterDistance.ToString();
			element["Summary1SplitterDistance"].InnerText = splSummary1.SplitterDistance.ToString();
			element["Summary2SplitterDistance"].InnerText = splSummary2.SplitterDistance.ToString();
			element["Summary3SplitterDistance"].InnerText = splSummary3.SplitterDistance.ToString();
			element["Summary4SplitterDistance"].InnerText = splSummary4.SplitterDistance.ToString();

			// Saves false when the parent is not a Form.
			element["AlwaysOnTop"].InnerText = ((this.Parent is Form) ? (this.Parent as Form).TopMost : false).ToString();
			element["ContextMenuVisible"].InnerText = ContextMenuVisible.ToString();
			element["Instrument"].InnerText = Instrument == null ? string.Empty : Instrument.ToString();
			element["DetailLevels"].InnerText = DetailLevels.ToString();
			element["DoubleClickEnabled"].InnerText = DoubleClickEnabled.ToString();
			element["Font"].InnerText = SerializableFont.ToString(Font);
			element["MMEnabled"].InnerText = MMEnabled.ToString();
			element["QuotesEnabled"].InnerText = QuotesEnabled.ToString();
			element["ScrollBarVisible"].InnerText = scrollBarVisible.ToString();
			element["ShowDetails"].InnerText = ShowDetails.ToString();
			element["ShowQuotes"].InnerText = ShowQuotes.ToString();
			element["ShowSummary"].InnerText = ShowSummary.ToString();
			element["SizeDividedBy100"].InnerText = SizeDividedBy100.ToString();
			element["SummaryEnabled"].InnerText = SummaryEnabled.ToString();
			element["SummaryGraph"].InnerText = SummaryGraph.ToString();
			element["SummaryLevels"].InnerText = SummaryLevels.ToString();
			element["TimerRefresh"].InnerText = TimerRefresh.ToString();
			element["TrackBackColor"].InnerText = SerializableColor.ToString(TrackBackColor);
			element["TrackForeColor"].InnerText = SerializableColor.ToString(TrackForeColor);
			for (int i = 0; i < brushes.Length; i++)
			{
				if (element["Color" + i] == null)
					element.AppendChild(document.CreateElement("Color" + i));
				element["Color" + i].InnerText = SerializableColor.ToString(brushes[i].Color);
            }

			// Joins names with '|', so ["AAA", "BBB"] becomes "AAA|BBB"; RestoreFromXml splits on
			// the same character and skips empty parts.
			string mms = string.Empty;
			for (int i = 0; i < trackedMM.Count; i++)
				mms += (mms.Length > 0 ? "|" : string.Empty) + trackedMM[i];
			element["TrackedMarketMakers"].InnerText = mms;
		}

		/// <summary>
		/// Hiding details forces the summary on, so at least one pane is always shown. Showing
		/// details while the summary is visible resets the splitter to a third of the height: 451
		/// gives 150.
		/// </summary>
		public bool ShowDetails
		{
			get { return showDetails; }
			set
			{
				if (showDetails == value)
					return;
				mnuDetails.Checked = showDetails = value;
				splitContainer.Panel2Collapsed = !ShowDetails;
				if (ShowDetails)
				{
					if (ShowSummary)
						splitContainer.SplitterDistance = splitContainer.Height / 3;
				}
				else
					ShowSummary = true;
				Arrange();
			}
		}

		public bool ShowQuotes
		{
			get { return showQuotes; }
			set
			{
				if (showQuotes == value)
					return;
				// Also syncs the menu check and the panel's visibility.
				mnuQuotes.Checked = pnlQuotes.Visible = showQuotes = value;
				Arrange();
			}
		}

		/// <summary>
		/// Mirror of ShowDetails: hiding the summary forces details on. The nested call does not
		/// recurse back, because the other setter then receives true.
		/// </summary>
		public bool ShowSummary
		{
			get { return showSummary; }
			set
			{
				if (showSummary == value)
					return;
				mnuSummary.Checked = showSummary = value;
				splitContainer.Panel1Collapsed = !ShowSummary;
				
				if (ShowSummary)
				{
					if (ShowDetails)
						splitContainer.SplitterDistance = splitContainer.Height / 3;
				}
				else
					ShowDetails = true;
				Arrange();
			}
		}

		/// <summary>
		/// Size divided by 100 (stocks only)
		/// </summary>
		[Category("\tGeneral")]
		[Description("Size divided by 100 (stocks only)")]
		[VeltaLia.Gui.Design.DisplayName("Size divided by 100 (stocks only)")]
		public bool SizeDividedBy100
		{
			get { return sizeDividedBy100; }
			set { sizeDividedBy100 = value; }
		}

		public bool SummaryEnabled
		{
			get { return summaryEnabled; }
			set
			{
				// Same pattern as QuotesEnabled: disabling hides the menu item and closes the
				// summary pane.
				mnuSummary.Visible = summaryEnabled = value;
				if (!SummaryEnabled)
					ShowSummary = false;
				sepShow.Visible = mnuDetails.Visible = (QuotesEnabled || SummaryEnabled);
			}
		}
	
		/// <summary>
		/// Graph
		/// </summary>
		[Category("\tGeneral")]
		[Description("Graph")]
		[VeltaLia.Gui.Design.DisplayName("Graph")]
		public SummaryGraph SummaryGraph
		{
			get { return summaryGraph; }
			set
			{	
				summaryGraph = value;
			}
		}

		/// <summary>
		/// Number of price levels displayed in Summary view
		/// </summary>
		[VeltaLia.Gui.Design.DisplayName("# of price levels (Summary)")]
		[Description("Number of price levels displayed in Summary view")]
		[Category("\tGeneral")]
		public int SummaryLevels
		{
			get { return summaryLevels; }
			set
			{
				// Clamped to at least 1, so 0 becomes 1. The summary scroll bar's maximum follows
				// the level count, and both graph arrays are reallocated to match.
				scrSummary.Maximum = summaryLevels = Math.Max(value, 1);
				graphAsk = new long[SummaryLevels];
				graphBid = new long[SummaryLevels];
			}
		}

		/// <summary>
		/// Hidden from the property grid; Copy, SaveToXml and RestoreFromXml carry it.
		/// </summary>
		[Browsable(false)]
		public bool TimerRefresh
		{
			get { return timerRefresh; }
			set { timerRefresh = value; }
		}

		/// <summary>
		/// Back color for tracked market makers.
		/// </summary>
		[Category("Color")]
		[Description("Back color for tracked market makers.")]
		[VeltaLia.Gui.Design.DisplayName("Back color for tracked market makers")]
		public Color TrackBackColor
		{
			// Changes the shared brush in place; the new colour shows at the next repaint.
			get { return trackBackBrush.Color; }
			set { trackBackBrush.Color = value; }
		}

		/// <summary>
		/// Fore color for tracked market makers.
		/// </summary>
		[Category("Color")]
		[Description("Fore color for tracked market makers.")]
		[VeltaLia.Gui.Design.DisplayName("Fore color for tracked market makers")]
		public Color TrackForeColor
		{
			get { return trackForeBrush.Color; }
			set { trackForeBrush.Color = value; }
		}

		/// <summary>
		/// Disposes the brushes, pen and string formats whatever the disposing flag. Unsubscribing
		/// with a new delegate works because delegates match by target and method. This drops the
		/// references that the streams, connection list, instrument list and real-time event hold
		/// to this control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			textBrush.Dispose();
			trackBackBrush.Dispose();
			trackForeBrush.Dispose();
			
			foreach	(SolidBrush p in brushes)
				p.Dispose();

			graphPen.Dispose();
			
			formatDetailID.Dispose();
			formatDetailPrice.Dispose();
			formatDetailSize.Dispose();
			formatDetailTime.Dispose();
			formatSummaryDepth.Dispose();
			formatSummaryPrice.Dispose();
			formatSummarySize.Dispose();
			formatSummarySpread.Dispose();

			if (disposing && components != null)
				components.Dispose();
			
			base.Dispose(disposing);

			if (marketData != null)
				marketData.MarketDataItem -= new MarketDataItemEventHandler(OnMarketData);
			marketData = null;
			
			if (marketDepth != null)
				marketDepth.MarketDepthItem -= new MarketDepthItemEventHandler(OnMarketDepth);
			marketDepth = null;
			
			VeltaLia.Cbi.Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(OnConnectionStatus);
			if (defaultInstrumentList != null)
				InstrumentList.Updated -= new EventHandler(OnInstrumentListUpdated);
			Connection.RealTimeDataUpdated -= new EventHandler(OnRealTimeDataUpdated);
		}
		
		/// <summary>
		/// Lays out a top-docked quote panel above a horizontal split: summary above, bid and ask
		/// detail panels below. Each header row is a chain of nested SplitContainers whose label
		/// widths serve as the painted column widths. Canvas paint, mouse and size events and the
		/// menu items are wired to the handlers above.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			Infragistics.Win.Appearance Appearance = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance Appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance Appearance3 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance Appearance4 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance Appearance5 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance Appearance6 = new Infragistics.Win.Appearance();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mnuInstruments = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuTrackedMarketMakers = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuTrackMarketMaker = new System.Windows.Forms.ToolStripTextBox();
			this.sepShow = new System.Windows.Forms.ToolStripSeparator();
			this.mnuQuotes = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuSummary = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuDetails = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.mnuAlwaysOnTop = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuResetColumnWidths = new System.Windows.Forms.ToolStripMenuItem();
			this.propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.scrDetail = new System.Windows.Forms.VScrollBar();
			this.pnlAsk = new System.Windows.Forms.Panel();
			this.pnlAskRows = new VeltaLia.Gui.Level2.Level2Canvas();
			this.splAsk1 = new System.Windows.Forms.SplitContainer();
			this.lblAskID = new System.Windows.Forms.Label();
			this.splAsk2 = new System.Windows.Forms.SplitContainer();
			this.lblAskPrice = new System.Windows.Forms.Label();
			this.splAsk3 = new System.Windows.Forms.SplitContainer();
			this.lblAskSize = new System.Windows.Forms.Label();
			this.lblAskTime = new System.Windows.Forms.Label();
			this.pnlBid = new System.Windows.Forms.Panel();
			this.pnlBidRows = new VeltaLia.Gui.Level2.Level2Canvas();
			this.splBid1 = new System.Windows.Forms.SplitContainer();
			this.lblBidID = new System.Windows.Forms.Label();
			this.splBid2 = new System.Windows.Forms.SplitContainer();
			this.lblBidPrice = new System.Windows.Forms.Label();
			this.splBid3 = new System.Windows.Forms.SplitContainer();
			this.lblBidSize = new System.Windows.Forms.Label();
			this.lblBidTime = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.pnlQuotes = new System.Windows.Forms.Panel();
			this.grdQuotes = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pnlSummary = new VeltaLia.Gui.Level2.Level2Canvas();
			this.splSummary1 = new System.Windows.Forms.SplitContainer();
			this.lblPrice = new System.Windows.Forms.Label();
			this.splSummary2 = new System.Windows.Forms.SplitContainer();
			this.lblDepth = new System.Windows.Forms.Label();
			this.splSummary3 = new System.Windows.Forms.SplitContainer();
			this.lblSize = new System.Windows.Forms.Label();
			this.splSummary4 = new System.Windows.Forms.SplitContainer();
			this.lblSpread = new System.Windows.Forms.Label();
			this.lblGraph = new System.Windows.Forms.Label();
			this.scrSummary = new System.Windows.Forms.VScrollBar();
			this.contextMenuStrip.SuspendLayout();
			this.pnlAsk.SuspendLayout();
			this.splAsk1.Panel1.SuspendLayout();
			this.splAsk1.Panel2.SuspendLayout();
			this.splAsk1.SuspendLayout();
			this.splAsk2.Panel1.SuspendLayout();
			this.splAsk2.Panel2.SuspendLayout();
			this.splAsk2.SuspendLayout();
			this.splAsk3.Panel1.SuspendLayout();
			this.splAsk3.Panel2.SuspendLayout();
			this.splAsk3.SuspendLayout();
			this.pnlBid.SuspendLayout();
			this.splBid1.Panel1.SuspendLayout();
			this.splBid1.Panel2.SuspendLayout();
			this.splBid1.SuspendLayout();
			this.splBid2.Panel1.SuspendLayout();
			this.splBid2.Panel2.SuspendLayout();
			this.splBid2.SuspendLayout();
			this.splBid3.Panel1.SuspendLayout();
			this.splBid3.Panel2.SuspendLayout();
			this.splBid3.SuspendLayout();
			this.pnlQuotes.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdQuotes)).BeginInit();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.panel1.SuspendLayout();
			this.splSummary1.Panel1.SuspendLayout();
			this.splSummary1.Panel2.SuspendLayout();
			this.splSummary1.SuspendLayout();
			this.splSummary2.Panel1.SuspendLayout();
			this.splSummary2.Panel2.SuspendLayout();
			this.splSummary2.SuspendLayout();
			this.splSummary3.Panel1.SuspendLayout();
			this.splSummary3.Panel2.SuspendLayout();
			this.splSummary3.SuspendLayout();
			this.splSummary4.Panel1.SuspendLayout();
			this.splSummary4.Panel2.SuspendLayout();
			this.splSummary4.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuInstruments,
            this.mnuTrackedMarketMakers,
            this.sepShow,
            this.mnuQuotes,
            this.mnuSummary,
            this.mnuDetails,
            this.toolStripSeparator2,
            this.mnuAlwaysOnTop,
            this.mnuResetColumnWidths,
            this.propertiesToolStripMenuItem});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(215, 192);
			this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
			// 
			// mnuInstruments
			// 
			this.mnuInstruments.Name = "mnuInstruments";
			this.mnuInstruments.Size = new System.Drawing.Size(214, 22);
			this.mnuInstruments.Text = "&Instruments";
			// 
			// mnuTrackedMarketMakers
			// 
			this.mnuTrackedMarketMakers.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuTrackMarketMaker});
			this.mnuTrackedMarketMakers.Name = "mnuTrackedMarketMakers";
			this.mnuTrackedMarketMakers.Size = new System.Drawing.Size(214, 22);
			this.mnuTrackedMarketMakers.Text = "Tracked &Market Makers";
			this.mnuTrackedMarketMakers.DropDownOpening += new System.EventHandler(this.OnTrackedMarketMakersOpening);
			// 
			// mnuTrackMarketMaker
			// 
			this.mnuTrackMarketMaker.Name = "mnuTrackMarketMaker";
			this.mnuTrackMarketMaker.Size = new System.Drawing.Size(100, 23);
			this.mnuTrackMarketMaker.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnMarketMakerKeyDown);
			// 
			// sepShow
			// 
			this.sepShow.Name = "sepShow";
			this.sepShow.Size = new System.Drawing.Size(211, 6);
			// 
			// mnuQuotes
			// 
			this.mnuQuotes.Checked = true;
			this.mnuQuotes.CheckState = System.Windows.Forms.CheckState.Checked;
			this.mnuQuotes.Name = "mnuQuotes";
			this.mnuQuotes.Size = new System.Drawing.Size(214, 22);
			this.mnuQuotes.Text = "Show &Quotes";
			this.mnuQuotes.Click += new System.EventHandler(this.OnShowQuotes);
			// 
			// mnuSummary
			// 
			this.mnuSummary.Checked = true;
			this.mnuSummary.CheckState = System.Windows.Forms.CheckState.Checked;
			this.mnuSummary.Name = "mnuSummary";
			this.mnuSummary.Size = new System.Drawing.Size(214, 22);
			this.mnuSummary.Text = "Show &Summary";
			this.mnuSummary.Click += new System.EventHandler(this.OnShowSummary);
			// 
			// mnuDetails
			// 
			this.mnuDetails.Checked = true;
			this.mnuDetails.CheckState = System.Windows.Forms.CheckState.Checked;
			this.mnuDetails.Name = "mnuDetails";
			this.mnuDetails.Size = new System.Drawing.Size(214, 22);
			this.mnuDetails.Text = "Show &Details";
			this.mnuDetails.Click += new System.EventHandler(this.OnShowDetails);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(211, 6);
			// 
			// mnuAlwaysOnTop
			// 
			this.mnuAlwaysOnTop.Name = "mnuAlwaysOnTop";
			this.mnuAlwaysOnTop.Size = new System.Drawing.Size(214, 22);
			this.mnuAlwaysOnTop.Text = "Always On Top";
			this.mnuAlwaysOnTop.Click += new System.EventHandler(this.OnAlwaysOnTop);
			// 
			// mnuResetColumnWidths
			// 
			this.mnuResetColumnWidths.Name = "mnuResetColumnWidths";
			this.mnuResetColumnWidths.Size = new System.Drawing.Size(214, 22);
			this.mnuResetColumnWidths.Text = "&Reset Column Widths";
			this.mnuResetColumnWidths.Click += new System.EventHandler(this.OnResetColumnWidths);
			// 
			// propertiesToolStripMenuItem
			// 
			this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
			this.propertiesToolStripMenuItem.Size = new System.Drawing.Size(214, 22);
			this.propertiesToolStripMenuItem.Text = "&Properties...";
			this.propertiesToolStripMenuItem.Click += new System.EventHandler(this.OnProperties);
			// 
			// scrDetail
			// 
			this.scrDetail.Dock = System.Windows.Forms.DockStyle.Right;
			this.scrDetail.Location = new System.Drawing.Point(593, 0);
			this.scrDetail.Name = "scrDetail";
			this.scrDetail.Size = new System.Drawing.Size(24, 329);
			this.scrDetail.TabIndex = 5;
			this.scrDetail.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnDetailScroll);
			// 
			// pnlAsk
			// 
			this.pnlAsk.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlAsk.Controls.Add(this.pnlAskRows);
			this.pnlAsk.Controls.Add(this.splAsk1);
			this.pnlAsk.Location = new System.Drawing.Point(296, 0);
			this.pnlAsk.Name = "pnlAsk";
			this.pnlAsk.Size = new System.Drawing.Size(296, 328);
			this.pnlAsk.TabIndex = 4;
			// 
			// pnlAskRows
			// 
			this.pnlAskRows.BackColor = System.Drawing.Color.White;
			this.pnlAskRows.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlAskRows.Location = new System.Drawing.Point(0, 24);
			this.pnlAskRows.Name = "pnlAskRows";
			this.pnlAskRows.Size = new System.Drawing.Size(292, 300);
			this.pnlAskRows.TabIndex = 3;
			this.pnlAskRows.Paint += new System.Windows.Forms.PaintEventHandler(this.OnDetailPaint);
			this.pnlAskRows.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnDetailMouseDoubleClick);
			this.pnlAskRows.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.pnlAskRows.SizeChanged += new System.EventHandler(this.OnBidSizeChanged);
			// 
			// splAsk1
			// 
			this.splAsk1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splAsk1.Location = new System.Drawing.Point(0, 0);
			this.splAsk1.Name = "splAsk1";
			// 
			// splAsk1.Panel1
			// 
			this.splAsk1.Panel1.Controls.Add(this.lblAskID);
			this.splAsk1.Panel1MinSize = 0;
			// 
			// splAsk1.Panel2
			// 
			this.splAsk1.Panel2.Controls.Add(this.splAsk2);
			this.splAsk1.Panel2MinSize = 0;
			this.splAsk1.Size = new System.Drawing.Size(292, 24);
			this.splAsk1.SplitterDistance = 70;
			this.splAsk1.SplitterWidth = 2;
			this.splAsk1.TabIndex = 6;
			this.splAsk1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// lblAskID
			// 
			this.lblAskID.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblAskID.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblAskID.Location = new System.Drawing.Point(0, 0);
			this.lblAskID.Name = "lblAskID";
			this.lblAskID.Size = new System.Drawing.Size(70, 24);
			this.lblAskID.TabIndex = 1;
			this.lblAskID.Text = "ID";
			this.lblAskID.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// splAsk2
			// 
			this.splAsk2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splAsk2.Location = new System.Drawing.Point(0, 0);
			this.splAsk2.Name = "splAsk2";
			// 
			// splAsk2.Panel1
			// 
			this.splAsk2.Panel1.Controls.Add(this.lblAskPrice);
			this.splAsk2.Panel1MinSize = 0;
			// 
			// splAsk2.Panel2
			// 
			this.splAsk2.Panel2.Controls.Add(this.splAsk3);
			this.splAsk2.Panel2MinSize = 0;
			this.splAsk2.Size = new System.Drawing.Size(220, 24);
			this.splAsk2.SplitterDistance = 70;
			this.splAsk2.SplitterWidth = 2;
			this.splAsk2.TabIndex = 0;
			this.splAsk2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// lblAskPrice
			// 
			this.lblAskPrice.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblAskPrice.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblAskPrice.Location = new System.Drawing.Point(0, 0);
			this.lblAskPrice.Name = "lblAskPrice";
			this.lblAskPrice.Size = new System.Drawing.Size(70, 24);
			this.lblAskPrice.TabIndex = 1;
			this.lblAskPrice.Text = "Price";
			this.lblAskPrice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// splAsk3
			// 
			this.splAsk3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splAsk3.Location = new System.Drawing.Point(0, 0);
			this.splAsk3.Name = "splAsk3";
			// 
			// splAsk3.Panel1
			// 
			this.splAsk3.Panel1.Controls.Add(this.lblAskSize);
			this.splAsk3.Panel1MinSize = 0;
			// 
			// splAsk3.Panel2
			// 
			this.splAsk3.Panel2.Controls.Add(this.lblAskTime);
			this.splAsk3.Panel2MinSize = 0;
			this.splAsk3.Size = new System.Drawing.Size(148, 24);
			this.splAsk3.SplitterDistance = 70;
			this.splAsk3.SplitterWidth = 2;
			this.splAsk3.TabIndex = 0;
			this.splAsk3.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// lblAskSize
			// 
			this.lblAskSize.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblAskSize.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblAskSize.Location = new System.Drawing.Point(0, 0);
			this.lblAskSize.Name = "lblAskSize";
			this.lblAskSize.Size = new System.Drawing.Size(70, 24);
			this.lblAskSize.TabIndex = 1;
			this.lblAskSize.Text = "Size";
			this.lblAskSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblAskTime
			// 
			this.lblAskTime.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblAskTime.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblAskTime.Location = new System.Drawing.Point(0, 0);
			this.lblAskTime.Name = "lblAskTime";
			this.lblAskTime.Size = new System.Drawing.Size(76, 24);
			this.lblAskTime.TabIndex = 1;
			this.lblAskTime.Text = "Time";
			this.lblAskTime.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pnlBid
			// 
			this.pnlBid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlBid.Controls.Add(this.pnlBidRows);
			this.pnlBid.Controls.Add(this.splBid1);
			this.pnlBid.Location = new System.Drawing.Point(0, 0);
			this.pnlBid.Name = "pnlBid";
			this.pnlBid.Size = new System.Drawing.Size(296, 328);
			this.pnlBid.TabIndex = 3;
			// 
			// pnlBidRows
			// 
			this.pnlBidRows.BackColor = System.Drawing.Color.White;
			this.pnlBidRows.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlBidRows.Location = new System.Drawing.Point(0, 24);
			this.pnlBidRows.Name = "pnlBidRows";
			this.pnlBidRows.Size = new System.Drawing.Size(292, 300);
			this.pnlBidRows.TabIndex = 2;
			this.pnlBidRows.Paint += new System.Windows.Forms.PaintEventHandler(this.OnDetailPaint);
			this.pnlBidRows.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnDetailMouseDoubleClick);
			this.pnlBidRows.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.pnlBidRows.SizeChanged += new System.EventHandler(this.OnAskSizeChanged);
			// 
			// splBid1
			// 
			this.splBid1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splBid1.Location = new System.Drawing.Point(0, 0);
			this.splBid1.Name = "splBid1";
			// 
			// splBid1.Panel1
			// 
			this.splBid1.Panel1.Controls.Add(this.lblBidID);
			this.splBid1.Panel1MinSize = 0;
			// 
			// splBid1.Panel2
			// 
			this.splBid1.Panel2.Controls.Add(this.splBid2);
			this.splBid1.Panel2MinSize = 0;
			this.splBid1.Size = new System.Drawing.Size(292, 24);
			this.splBid1.SplitterDistance = 70;
			this.splBid1.SplitterWidth = 2;
			this.splBid1.TabIndex = 6;
			this.splBid1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// lblBidID
			// 
			this.lblBidID.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblBidID.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblBidID.Location = new System.Drawing.Point(0, 0);
			this.lblBidID.Name = "lblBidID";
			this.lblBidID.Size = new System.Drawing.Size(70, 24);
			this.lblBidID.TabIndex = 0;
			this.lblBidID.Text = "ID";
			this.lblBidID.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// splBid2
			// 
			this.splBid2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splBid2.Location = new System.Drawing.Point(0, 0);
			this.splBid2.Name = "splBid2";
			// 
			// splBid2.Panel1
			// 
			this.splBid2.Panel1.Controls.Add(this.lblBidPrice);
			this.splBid2.Panel1MinSize = 0;
			// 
			// splBid2.Panel2
			// 
			this.splBid2.Panel2.Controls.Add(this.splBid3);
			this.splBid2.Panel2MinSize = 0;
			this.splBid2.Size = new System.Drawing.Size(220, 24);
			this.splBid2.SplitterDistance = 70;
			this.splBid2.SplitterWidth = 2;
			this.splBid2.TabIndex = 0;
			this.splBid2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// lblBidPrice
			// 
			this.lblBidPrice.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblBidPrice.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblBidPrice.Location = new System.Drawing.Point(0, 0);
			this.lblBidPrice.Name = "lblBidPrice";
			this.lblBidPrice.Size = new System.Drawing.Size(70, 24);
			this.lblBidPrice.TabIndex = 0;
			this.lblBidPrice.Text = "Price";
			this.lblBidPrice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// splBid3
			// 
			this.splBid3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splBid3.Location = new System.Drawing.Point(0, 0);
			this.splBid3.Name = "splBid3";
			// 
			// splBid3.Panel1
			// 
			this.splBid3.Panel1.Controls.Add(this.lblBidSize);
			this.splBid3.Panel1MinSize = 0;
			// 
			// splBid3.Panel2
			// 
			this.splBid3.Panel2.Controls.Add(this.lblBidTime);
			this.splBid3.Panel2.Controls.Add(this.label4);
			this.splBid3.Panel2MinSize = 0;
			this.splBid3.Size = new System.Drawing.Size(148, 24);
			this.splBid3.SplitterDistance = 70;
			this.splBid3.SplitterWidth = 2;
			this.splBid3.TabIndex = 0;
			this.splBid3.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// lblBidSize
			// 
			this.lblBidSize.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblBidSize.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblBidSize.Location = new System.Drawing.Point(0, 0);
			this.lblBidSize.Name = "lblBidSize";
			this.lblBidSize.Size = new System.Drawing.Size(70, 24);
			this.lblBidSize.TabIndex = 0;
			this.lblBidSize.Text = "Size";
			this.lblBidSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblBidTime
			// 
			this.lblBidTime.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblBidTime.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblBidTime.Location = new System.Drawing.Point(0, 0);
			this.lblBidTime.Name = "lblBidTime";
			this.lblBidTime.Size = new System.Drawing.Size(76, 24);
			this.lblBidTime.TabIndex = 1;
			this.lblBidTime.Text = "Time";
			this.lblBidTime.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label4
			// 
			this.label4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label4.Location = new System.Drawing.Point(0, 0);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(76, 24);
			this.label4.TabIndex = 0;
			this.label4.Text = "Time";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pnlQuotes
			// 
			this.pnlQuotes.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlQuotes.Controls.Add(this.grdQuotes);
			this.pnlQuotes.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlQuotes.Location = new System.Drawing.Point(0, 0);
			this.pnlQuotes.Name = "pnlQuotes";
			this.pnlQuotes.Size = new System.Drawing.Size(617, 56);
			this.pnlQuotes.TabIndex = 6;
			// 
			// grdQuotes
			// 
			Appearance.BackColor = System.Drawing.Color.DarkGray;
			this.grdQuotes.DisplayLayout.Appearance = Appearance;
			this.grdQuotes.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
			this.grdQuotes.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			this.grdQuotes.DisplayLayout.MaxColScrollRegions = 1;
			this.grdQuotes.DisplayLayout.MaxRowScrollRegions = 1;
			Appearance2.BackColor = System.Drawing.Color.White;
			Appearance2.ForeColor = System.Drawing.Color.Black;
			this.grdQuotes.DisplayLayout.Override.ActiveCellAppearance = Appearance2;
			Appearance3.BackColor = System.Drawing.Color.LightBlue;
			Appearance3.ForeColor = System.Drawing.Color.Black;
			this.grdQuotes.DisplayLayout.Override.ActiveRowAppearance = Appearance3;
			this.grdQuotes.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
			this.grdQuotes.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.grdQuotes.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
			this.grdQuotes.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
			Appearance4.TextVAlignAsString = "Middle";
			this.grdQuotes.DisplayLayout.Override.CellAppearance = Appearance4;
			this.grdQuotes.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
			this.grdQuotes.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
			Appearance5.TextVAlignAsString = "Middle";
			this.grdQuotes.DisplayLayout.Override.EditCellAppearance = Appearance5;
			Appearance6.TextHAlignAsString = "Left";
			Appearance6.TextVAlignAsString = "Middle";
			this.grdQuotes.DisplayLayout.Override.HeaderAppearance = Appearance6;
			this.grdQuotes.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
			this.grdQuotes.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			this.grdQuotes.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
			this.grdQuotes.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdQuotes.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdQuotes.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Deferred;
			this.grdQuotes.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.grdQuotes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdQuotes.FilterColumn = "Instrument";
			this.grdQuotes.Location = new System.Drawing.Point(0, 0);
			this.grdQuotes.Name = "grdQuotes";
			this.grdQuotes.RowFilter = "";
			this.grdQuotes.Size = new System.Drawing.Size(613, 52);
			this.grdQuotes.TabIndex = 6;
			this.grdQuotes.Text = "ntGrid21";
			this.grdQuotes.WorkspaceOptions = null;
			this.grdQuotes.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
			// 
			// splitContainer
			// 
			this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer.Location = new System.Drawing.Point(0, 56);
			this.splitContainer.Name = "splitContainer";
			this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.Controls.Add(this.panel1);
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.scrDetail);
			this.splitContainer.Panel2.Controls.Add(this.pnlBid);
			this.splitContainer.Panel2.Controls.Add(this.pnlAsk);
			this.splitContainer.Panel2.SizeChanged += new System.EventHandler(this.OnSizeChanged);
			this.splitContainer.Size = new System.Drawing.Size(617, 451);
			this.splitContainer.SplitterDistance = 118;
			this.splitContainer.TabIndex = 7;
			this.splitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.pnlSummary);
			this.panel1.Controls.Add(this.splSummary1);
			this.panel1.Controls.Add(this.scrSummary);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(617, 118);
			this.panel1.TabIndex = 0;
			// 
			// pnlSummary
			// 
			this.pnlSummary.BackColor = System.Drawing.Color.White;
			this.pnlSummary.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlSummary.Location = new System.Drawing.Point(0, 24);
			this.pnlSummary.Name = "pnlSummary";
			this.pnlSummary.Size = new System.Drawing.Size(593, 94);
			this.pnlSummary.TabIndex = 3;
			this.pnlSummary.Paint += new System.Windows.Forms.PaintEventHandler(this.OnSummaryPaint);
			this.pnlSummary.SizeChanged += new System.EventHandler(this.OnSummarySizeChanged);
			// 
			// splSummary1
			// 
			this.splSummary1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splSummary1.Location = new System.Drawing.Point(0, 0);
			this.splSummary1.Name = "splSummary1";
			// 
			// splSummary1.Panel1
			// 
			this.splSummary1.Panel1.Controls.Add(this.lblPrice);
			// 
			// splSummary1.Panel2
			// 
			this.splSummary1.Panel2.Controls.Add(this.splSummary2);
			this.splSummary1.Size = new System.Drawing.Size(593, 24);
			this.splSummary1.SplitterDistance = 96;
			this.splSummary1.SplitterWidth = 2;
			this.splSummary1.TabIndex = 0;
			this.splSummary1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// lblPrice
			// 
			this.lblPrice.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblPrice.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblPrice.Location = new System.Drawing.Point(0, 0);
			this.lblPrice.Name = "lblPrice";
			this.lblPrice.Size = new System.Drawing.Size(96, 24);
			this.lblPrice.TabIndex = 0;
			this.lblPrice.Text = "Price";
			this.lblPrice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// splSummary2
			// 
			this.splSummary2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splSummary2.Location = new System.Drawing.Point(0, 0);
			this.splSummary2.Name = "splSummary2";
			// 
			// splSummary2.Panel1
			// 
			this.splSummary2.Panel1.Controls.Add(this.lblDepth);
			// 
			// splSummary2.Panel2
			// 
			this.splSummary2.Panel2.Controls.Add(this.splSummary3);
			this.splSummary2.Size = new System.Drawing.Size(495, 24);
			this.splSummary2.SplitterDistance = 95;
			this.splSummary2.SplitterWidth = 2;
			this.splSummary2.TabIndex = 0;
			this.splSummary2.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// lblDepth
			// 
			this.lblDepth.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblDepth.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblDepth.Location = new System.Drawing.Point(0, 0);
			this.lblDepth.Name = "lblDepth";
			this.lblDepth.Size = new System.Drawing.Size(95, 24);
			this.lblDepth.TabIndex = 0;
			this.lblDepth.Text = "Depth";
			this.lblDepth.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// splSummary3
			// 
			this.splSummary3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splSummary3.Location = new System.Drawing.Point(0, 0);
			this.splSummary3.Name = "splSummary3";
			// 
			// splSummary3.Panel1
			// 
			this.splSummary3.Panel1.Controls.Add(this.lblSize);
			// 
			// splSummary3.Panel2
			// 
			this.splSummary3.Panel2.Controls.Add(this.splSummary4);
			this.splSummary3.Size = new System.Drawing.Size(398, 24);
			this.splSummary3.SplitterDistance = 96;
			this.splSummary3.SplitterWidth = 2;
			this.splSummary3.TabIndex = 0;
			this.splSummary3.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// lblSize
			// 
			this.lblSize.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblSize.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblSize.Location = new System.Drawing.Point(0, 0);
			this.lblSize.Name = "lblSize";
			this.lblSize.Size = new System.Drawing.Size(96, 24);
			this.lblSize.TabIndex = 0;
			this.lblSize.Text = "Size";
			this.lblSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// splSummary4
			// 
			this.splSummary4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splSummary4.Location = new System.Drawing.Point(0, 0);
			this.splSummary4.Name = "splSummary4";
			// 
			// splSummary4.Panel1
			// 
			this.splSummary4.Panel1.Controls.Add(this.lblSpread);
			// 
			// splSummary4.Panel2
			// 
			this.splSummary4.Panel2.Controls.Add(this.lblGraph);
			this.splSummary4.Size = new System.Drawing.Size(300, 24);
			this.splSummary4.SplitterDistance = 99;
			this.splSummary4.SplitterWidth = 2;
			this.splSummary4.TabIndex = 0;
			this.splSummary4.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.OnSplitterMoved);
			// 
			// lblSpread
			// 
			this.lblSpread.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblSpread.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblSpread.Location = new System.Drawing.Point(0, 0);
			this.lblSpread.Name = "lblSpread";
			this.lblSpread.Size = new System.Drawing.Size(99, 24);
			this.lblSpread.TabIndex = 0;
			this.lblSpread.Text = "Spread";
			this.lblSpread.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblGraph
			// 
			this.lblGraph.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblGraph.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblGraph.Location = new System.Drawing.Point(0, 0);
			this.lblGraph.Name = "lblGraph";
			this.lblGraph.Size = new System.Drawing.Size(199, 24);
			this.lblGraph.TabIndex = 0;
			this.lblGraph.Text = "Graph";
			this.lblGraph.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// scrSummary
			// 
			this.scrSummary.Dock = System.Windows.Forms.DockStyle.Right;
			this.scrSummary.LargeChange = 1;
			this.scrSummary.Location = new System.Drawing.Point(593, 0);
			this.scrSummary.Maximum = 10;
			this.scrSummary.Name = "scrSummary";
			this.scrSummary.Size = new System.Drawing.Size(24, 118);
			this.scrSummary.TabIndex = 6;
			this.scrSummary.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnSummaryScroll);
			// 
			// Level2Control
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ContextMenuStrip = this.contextMenuStrip;
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.pnlQuotes);
			this.Name = "Level2Control";
			this.Size = new System.Drawing.Size(617, 507);
			this.Load += new System.EventHandler(this.OnLoad);
			this.FontChanged += new System.EventHandler(this.OnFontChanged);
			this.contextMenuStrip.ResumeLayout(false);
			this.pnlAsk.ResumeLayout(false);
			this.splAsk1.Panel1.ResumeLayout(false);
			this.splAsk1.Panel2.ResumeLayout(false);
			this.splAsk1.ResumeLayout(false);
			this.splAsk2.Panel1.ResumeLayout(false);
			this.splAsk2.Panel2.ResumeLayout(false);
			this.splAsk2.ResumeLayout(false);
			this.splAsk3.Panel1.ResumeLayout(false);
			this.splAsk3.Panel2.ResumeLayout(false);
			this.splAsk3.ResumeLayout(false);
			this.pnlBid.ResumeLayout(false);
			this.splBid1.Panel1.ResumeLayout(false);
			this.splBid1.Panel2.ResumeLayout(false);
			this.splBid1.ResumeLayout(false);
			this.splBid2.Panel1.ResumeLayout(false);
			this.splBid2.Panel2.ResumeLayout(false);
			this.splBid2.ResumeLayout(false);
			this.splBid3.Panel1.ResumeLayout(false);
			this.splBid3.Panel2.ResumeLayout(false);
			this.splBid3.ResumeLayout(false);
			this.pnlQuotes.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grdQuotes)).EndInit();
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.splSummary1.Panel1.ResumeLayout(false);
			this.splSummary1.Panel2.ResumeLayout(false);
			this.splSummary1.ResumeLayout(false);
			this.splSummary2.Panel1.ResumeLayout(false);
			this.splSummary2.Panel2.ResumeLayout(false);
			this.splSummary2.ResumeLayout(false);
			this.splSummary3.Panel1.ResumeLayout(false);
			this.splSummary3.Panel2.ResumeLayout(false);
			this.splSummary3.ResumeLayout(false);
			this.splSummary4.Panel1.ResumeLayout(false);
			this.splSummary4.Panel2.ResumeLayout(false);
			this.splSummary4.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
