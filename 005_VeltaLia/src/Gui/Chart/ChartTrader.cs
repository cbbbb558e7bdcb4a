/*
 * Draws the trader's working orders and current position on the chart's price panel, and lets the
 * user cancel, resize and drag those orders with the mouse. Orders that pass DisplayOrder are
 * grouped by price into PriceLevel entries in the sorted priceLevels list. OnOrderStatus keeps
 * that list current by calling RemoveOrder and then AddOrder, and each PriceLevel.Update rebuilds
 * its labels, pens and totals from its orders. DoPaint draws each level with topMost last, and
 * DoPaintOrder stores the rectangles that OnMouseMove, GetPriceLevel and OnMouseDown later
 * hit-test. Quantity edits and stop-limit offsets share one quantitySelector, whose VisibleChanged
 * handler is attached just before it is shown and detaches itself when it hides. Most access to
 * priceLevels happens under a lock on the list itself.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.SuperDom;
using VeltaLia.Strategy;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Per-chart order overlay. It reads geometry, pens, the selection mode and the trader
	/// control's account and strategy from the ChartControl passed in. Dispose releases its pens
	/// and brushes and those of every level.
	/// </summary>
	internal class ChartTrader : IDisposable
	{
		/// <summary>
		/// All displayed orders resting at one price, plus the geometry of their last paint. Slot 0
		/// holds the sell side when both sides exist, and otherwise holds the only side. Slot 1 is
		/// used only when Both is true, and then holds the buy side.
		/// </summary>
		internal class PriceLevel
		{
			/// <summary>
			/// True only when the level has outstanding buy and sell quantity. It switches on the
			/// second label, the second quantity box and the second cancel button in painting and
			/// in hit tests.
			/// </summary>
			public bool					Both;
			/// <summary>
			/// Pen of the last buy-side order seen by Update, or null when there is none.
			/// DoPaintOrder prefers this pen over SellPen.
			/// </summary>
			public Pen					BuyPen;
			/// <summary>
			/// Sum of Quantity minus Filled over Buy and BuyToCover orders. For example, a 5-lot
			/// with 2 filled adds 3.
			/// </summary>
			public int					BuyQuantity;
			public Rectangle			CancelRectangle0;
			public Rectangle			CancelRectangle1;
			/// <summary>
			/// Sentinel at (-1, -1) with zero size. Because the hit tests include both edges, it
			/// can match only the point (-1, -1). Hide assigns it, and DoPaintOrder compares
			/// CancelRectangle0 with it so that it hides a level only once.
			/// </summary>
			internal static Rectangle	outOfPanel = new Rectangle(-1, -1, 0, 0);
			public Rectangle			LabelRectangle0;
			public Rectangle			LabelRectangle1;
			/// <summary>
			/// Hit area around the price line: the pen width plus 5 pixels above and 5 below. It
			/// stops short of the cancel buttons.
			/// </summary>
			public Rectangle			LineRectangle;
			public string				OrderLabel0;
			public string				OrderLabel1;
			public double				Price;
			public string				QuantityLabel0;
			public string				QuantityLabel1;
			public Rectangle			QuantityRectangle0;
			public Rectangle			QuantityRectangle1;
			/// <summary>
			/// Set by clicking a level's label or line. The next left click in the panel moves the
			/// level's orders to the clicked price and clears the flag.
			/// </summary>
			public bool					Selected;
			public Pen					SellPen;
			public int					SellQuantity;

			/// <summary>
			/// Buy-side subset rebuilt by Update. Orders is the master list that AddOrder and
			/// RemoveOrder maintain.
			/// </summary>
			public OrderCollection		BuyOrders	= new OrderCollection();
			private Pen					DefaultPen	= new Pen(Color.Black);
			public SolidBrush			LabelBrush0 = new SolidBrush(Color.Empty);
			public SolidBrush			LabelBrush1	= new SolidBrush(Color.Empty);
			/// <summary>
			/// Five corners of the arrow-shaped first label. The second label is a plain box and
			/// needs only four.
			/// </summary>
			public Point[]				LabelPoints0 = new Point[5];
			public Point[]				LabelPoints1 = new Point[4];
			public OrderCollection		Orders		= new OrderCollection();
			public OrderCollection		SellOrders	= new OrderCollection();

			private SolidBrush yellowBrush		= new SolidBrush(Color.Yellow);
			private SolidBrush orangeBrush		= new SolidBrush(Color.Orange);
			private SolidBrush lightBlueBrush	= new SolidBrush(Color.LightBlue);
			private SolidBrush limeBrush		= new SolidBrush(Color.Lime);
			private SolidBrush redBrush			= new SolidBrush(Color.Red);
			private SolidBrush whiteBrush		= new SolidBrush(Color.White);

			/// <summary>
			/// Price is also the key under which ChartTrader stores this level in priceLevels.
			/// </summary>
			public PriceLevel(double price)
			{
				Price = price;
				for (int i = 0; i < LabelPoints0.Length; i++)
					LabelPoints0[i] = new Point();
				for (int i = 0; i < LabelPoints1.Length; i++)
					LabelPoints1[i] = new Point();
			}

			/// <summary>
			/// Releases the brushes and the default pen this level creates. Pens borrowed from the
			/// chart control are not touched.
			/// </summary>
			public void Dispose()
			{
				yellowBrush.Dispose();
				orangeBrush.Dispose();
				lightBlueBrush.Dispose();
				limeBrush.Dispose();
				redBrush.Dispose();
				whiteBrush.Dispose();
				DefaultPen.Dispose();
			}

			/// <summary>
			/// Moves every hit area to the sentinel, so a level that has scrolled out of the
			/// visible price range stops catching hovers and clicks at its last painted position.
			/// </summary>
			internal void Hide()
			{
				CancelRectangle0	= outOfPanel;
				CancelRectangle1	= outOfPanel;
				LabelRectangle0		= outOfPanel;
				LabelRectangle1		= outOfPanel;
				LineRectangle		= outOfPanel;
				QuantityRectangle0		= outOfPanel;
				QuantityRectangle1		= outOfPanel;
			}

			/// <summary>
			/// Tests the point with inclusive bounds against the first label, the first quantity
			/// box, the second label and quantity box (only when Both is true) and the line. Cancel
			/// buttons are not tested here; GetPriceLevel and OnMouseDown check them.
			/// </summary>
			public bool HitTest(int x, int y)
			{
				return LabelRectangle0.X <= x && x <= LabelRectangle0.X + LabelRectangle0.Width && LabelRectangle0.Y <= y && y <= LabelRectangle0.Y + LabelRectangle0.Height
					|| QuantityRectangle0.X <= x && x <= QuantityRectangle0.X + QuantityRectangle0.Width && QuantityRectangle0.Y <= y && y <= QuantityRectangle0.Y + QuantityRectangle0.Height
					|| Both && LabelRectangle1.X <= x && x <= LabelRectangle1.X + LabelRectangle1.Width && LabelRectangle1.Y <= y && y <= LabelRectangle1.Y + LabelRectangle1.Height
					|| Both && QuantityRectangle1.X <= x && x <= QuantityRectangle1.X + QuantityRectangle1.Width && QuantityRectangle1.Y <= y && y <= QuantityRectangle1.Y + QuantityRectangle1.Height
					|| LineRectangle.X <= x && x <= LineRectangle.X + LineRectangle.Width && LineRectangle.Y <= y && y <= LineRectangle.Y + LineRectangle.Height;
			}

			/// <summary>
			/// Rebuilds per-side totals, order lists, pens, label text and label colours from
			/// Orders. With no orders, the previous values are left as they were. The last order on
			/// each side decides that side's label suffix and pen, and also the colour of the
			/// label.
			/// </summary>
			public void Update(ChartControl chartControl)
			{
				if (Orders.Count == 0)
					return;

				BuyPen = SellPen = null;
				SellQuantity = BuyQuantity = 0;
				BuyOrders.Clear();
				SellOrders.Clear();

				string lastSellLabel = string.Empty;
				string lastBuyLabel = string.Empty;
				foreach (Order order in Orders)
				{
					string label = string.Empty;
					// ATM targets and stops are labelled T or S followed by the number left after
					// stripping letters from LegacyName. For example, a target whose stripped name
					// is "2" shows "T2". If the remainder does not convert, the number stays 0.
					if (AtmStrategy.IsTarget(order) || AtmStrategy.IsStop(order) || AtmStrategy.IsSimStop(order))
					{
						// Extract Target/Stop & Contract# from order name
						int contract = 0;
						try
						{
							contract = Convert.ToInt32(System.Text.RegularExpressions.Regex.Replace(order.LegacyName, "[a-zA-Z]*", ""));
						}
						catch { }
						label = (AtmStrategy.IsTarget(order) ? "T" : "S") + contract.ToString();
					}
					else if (order.OrderState == OrderState.Initialized && order.OrderType == OrderType.Market && order.SubmitIfTouched)
						label = "STP";
					else if (order.OrderState == OrderState.Initialized && order.OrderType == OrderType.Limit && order.SubmitIfTouched)
						label = "SLM";
					else if (order.OrderType == OrderType.Limit)
						label = "LMT";
					else if (order.OrderType == OrderType.Stop)
						label = "STP";
					else if (order.OrderType == OrderType.StopLimit)
						label = "SLM";

					// Uses the same precedence as the label choice, except that stops are tested
					// before targets. Unmatched types keep DefaultPen.
					Pen pen = DefaultPen;
					if (AtmStrategy.IsStop(order) || AtmStrategy.IsSimStop(order))
						pen = chartControl.StopLossPen;
					else if (AtmStrategy.IsTarget(order))
						pen = chartControl.ProfitTargetPen;
					else if (order.OrderState == OrderState.Initialized && order.OrderType == OrderType.Market && order.SubmitIfTouched)
						pen = chartControl.StopMarketOrderPen;
					else if (order.OrderState == OrderState.Initialized && order.OrderType == OrderType.Limit && order.SubmitIfTouched)
						pen = chartControl.StopLimitOrderPen;
					else if (order.OrderType == OrderType.Limit)
						pen = chartControl.LimitOrderPen;
					else if (order.OrderType == OrderType.Stop)
						pen = chartControl.StopMarketOrderPen;
					else if (order.OrderType == OrderType.StopLimit)
						pen = chartControl.StopLimitOrderPen;

					// Buy and BuyToCover count as the buy side, and every other action counts as
					// the sell side. The label and pen are overwritten on each pass, so the last
					// order of each side wins.
					if (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover)
					{
						BuyQuantity += order.Quantity - order.Filled;
						lastBuyLabel = label;
						BuyOrders.Add(order);
						BuyPen = pen;
					}
					else
					{
						SellQuantity += order.Quantity - order.Filled;
						lastSellLabel = label;
						SellOrders.Add(order);
						SellPen = pen;
					}
				}

				// Resets the layout before choosing one. When both totals are zero, all labels
				// stay empty and the brushes keep their previous colours.
				Both			= false;
				OrderLabel0		= string.Empty;
				OrderLabel1		= string.Empty;
				QuantityLabel0		= string.Empty;
				QuantityLabel1		= string.Empty;

				// Both sides are present: sell goes in slot 0 and buy in slot 1. The text is the
				// first order's action plus the last order's suffix, for example "Sell LMT". An
				// "s" is appended to the quantity when the side has more than one order, so two
				// sell orders with 3 outstanding show the formatted 3 followed by "s".
				if (BuyQuantity > 0 && SellQuantity > 0)
				{
					Both = true;
					OrderLabel0 = SellOrders[0].OrderAction + " " + lastSellLabel;
					QuantityLabel0 = Globals.FormatQuantity(SellQuantity, false) + ((SellOrders.Count > 1) ? "s" : string.Empty);
					Order order = SellOrders[SellOrders.Count - 1];

					// Colour follows the state of the side's last order: yellow for an untouched
					// submit-if-touched order, orange for pending submit or change, light blue for
					// accepted, lime for working or part filled, red for pending cancel, and white
					// otherwise.
					if (order.OrderState == OrderState.Initialized && order.SubmitIfTouched)
						LabelBrush0 = new SolidBrush(Color.Yellow);
					else if (order.OrderState == OrderState.PendingChange || order.OrderState == OrderState.PendingSubmit)
						LabelBrush0 = new SolidBrush(Color.Orange);
					else if (order.OrderState == OrderState.Accepted)
						LabelBrush0 = new SolidBrush(Color.LightBlue);
					else if (order.OrderState == OrderState.Working || order.OrderState == OrderState.PartFilled)
						LabelBrush0 = new SolidBrush(Color.Lime);
					else if (order.OrderState == OrderState.PendingCancel)
						LabelBrush0 = new SolidBrush(Color.Red);
					else
						LabelBrush0 = new SolidBrush(Color.White);

					OrderLabel1 = BuyOrders[0].OrderAction + " " + lastBuyLabel;
					QuantityLabel1 = Globals.FormatQuantity(BuyQuantity, false) + ((BuyOrders.Count > 1) ? "s" : string.Empty);
					order = BuyOrders[BuyOrders.Count - 1];

					if (order.OrderState == OrderState.Initialized && order.SubmitIfTouched)
						LabelBrush1 = new SolidBrush(Color.Yellow);
					else if (order.OrderState == OrderState.PendingChange || order.OrderState == OrderState.PendingSubmit)
						LabelBrush1 = new SolidBrush(Color.Orange);
					else if (order.OrderState == OrderState.Accepted)
						LabelBrush1 = new SolidBrush(Color.LightBlue);
					else if (order.OrderState == OrderState.Working || order.OrderState == OrderState.PartFilled)
						LabelBrush1 = new SolidBrush(Color.Lime);
					else if (order.OrderState == OrderState.PendingCancel)
						LabelBrush1 = new SolidBrush(Color.Red);
					else
						LabelBrush1 = new SolidBrush(Color.White);
				}
				else if (BuyQuantity > 0)
				{
					// Buy side only: the buy side takes slot 0 and slot 1 is cleared.
					Both = false;
					OrderLabel0 = BuyOrders[0].OrderAction + " " + lastBuyLabel;
					QuantityLabel0 = Globals.FormatQuantity(BuyQuantity, false) + ((BuyOrders.Count > 1) ? "s" : string.Empty);
					Order order = BuyOrders[BuyOrders.Count - 1];

					if (order.OrderState == OrderState.Initialized && order.SubmitIfTouched)
						LabelBrush0 = new SolidBrush(Color.Yellow);
					else if (order.OrderState == OrderState.PendingChange || order.OrderState == OrderState.PendingSubmit)
						LabelBrush0 = new SolidBrush(Color.Orange);
					else if (order.OrderState == OrderState.Accepted)
						LabelBrush0 = new SolidBrush(Color.LightBlue);
					else if (order.OrderState == OrderState.Working || order.OrderState == OrderState.PartFilled)
						LabelBrush0 = new SolidBrush(Color.Lime);
					else if (order.OrderState == OrderState.PendingCancel)
						LabelBrush0 = new SolidBrush(Color.Red);
					else
						LabelBrush0 = new SolidBrush(Color.White);

					OrderLabel1 = QuantityLabel1 = string.Empty;
				}
				else if (SellQuantity > 0)
				{
					// Sell side only: the sell side takes slot 0 and slot 1 is cleared.
					Both = false;
					OrderLabel0 = SellOrders[0].OrderAction + " " + lastSellLabel;
					QuantityLabel0 = Globals.FormatQuantity(SellQuantity, false) + ((SellOrders.Count > 1) ? "s" : string.Empty);
					Order order = SellOrders[SellOrders.Count - 1];

					if (order.OrderState == OrderState.Initialized && order.SubmitIfTouched)
						LabelBrush0 = new SolidBrush(Color.Yellow);
					else if (order.OrderState == OrderState.PendingChange || order.OrderState == OrderState.PendingSubmit)
						LabelBrush0 = new SolidBrush(Color.Orange);
					else if (order.OrderState == OrderState.Accepted)
						LabelBrush0 = new SolidBrush(Color.LightBlue);
					else if (order.OrderState == OrderState.Working || order.OrderState == OrderState.PartFilled)
						LabelBrush0 = new SolidBrush(Color.Lime);
					else if (order.OrderState == OrderState.PendingCancel)
						LabelBrush0 = new SolidBrush(Color.Red);
					else
						LabelBrush0 = new SolidBrush(Color.White);

					OrderLabel1 = QuantityLabel1 = string.Empty;
				}
			}
		}

		/// <summary>
		/// Side of topMost that the open quantity selector edits. OnQuantitySelectorVisibleChanged
		/// reads it when the selector closes.
		/// </summary>
		private bool				changeSellQuantity;
		private ChartControl		chartControl;
		private Pen					cancelPen		= new Pen(Color.Red, 2);
		private Pen					defaultPen		= new Pen(Color.Black, 2);
		private Instrument			instrument;
		/// <summary>
		/// Records that this class switched the chart cursor to Order, so ResetCursor restores
		/// oldChartCursor only after its own change.
		/// </summary>
		private bool				isChartTraderCursorSet;
		private SolidBrush			longBrush		= new SolidBrush(Color.Lime);

		private ChartCursor			oldChartCursor	= ChartCursor.Pointer;
		/// <summary>
		/// Position of the background saved in orderImage by the previous MovedOrderSet call. The
		/// next call draws it back to erase the old drag preview.
		/// </summary>
		private int					orderX			= -1;
		private int					orderY			= -1;
		internal Image				orderImage;
		/// <summary>
		/// Keyed by the exact double price, with PriceLevel values. Code that reads or changes it
		/// locks on this object.
		/// </summary>
		internal SortedList			priceLevels		= new SortedList();
		/// <summary>
		/// Position whose average-price line and P&amp;L are drawn. totalPosition is the account
		/// position shown next to it when a strategy position is drawn instead.
		/// </summary>
		internal Position			position;
		private SolidBrush			profitBrush		= new SolidBrush(Color.Lime);
		private SolidBrush			profitLossBrush = new SolidBrush(Color.Black);
		internal QuantitySelector	quantitySelector;
		private SolidBrush			lossBrush		= new SolidBrush(Color.Red);
		private SolidBrush			shortBrush		= new SolidBrush(Color.Red);
		/// <summary>
		/// Stop price captured by QueryLimitOffset and used for the stop-limit order submitted when
		/// the selector closes.
		/// </summary>
		private double				stopPrice;
		/// <summary>
		/// The level most recently under the mouse. It is painted last and hit-tested first. It is
		/// cleared when its level empties or its orders are cancelled from it.
		/// </summary>
		internal PriceLevel			topMost;
		internal Position			totalPosition;

		/// <summary>
		/// The selector starts hidden. OnLoad must add it to the chart panel before it can appear.
		/// </summary>
		public ChartTrader(ChartControl chartControl)
		{
			this.chartControl = chartControl;

			quantitySelector		= new QuantitySelector();
			quantitySelector.LimitOffset = false;
			quantitySelector.ReverseLayout = true;
			quantitySelector.TabIndex = 1;
			quantitySelector.Visible = false;
		}

		public Instrument Instrument
		{
			get { return instrument; }
			set { instrument = value; }
		}

		/// <summary>
		/// Collects the account's orders first and removes them afterwards, because RemoveOrder
		/// changes the collections being enumerated. Clears topMost if it was left with no orders.
		/// </summary>
		internal void AccountReset(Account account)
		{
			if (!chartControl.ChartTraderEnabled)
				return;

			ArrayList arList = new ArrayList();

			lock (priceLevels)
				 {
				foreach (PriceLevel priceLevel in priceLevels.Values)
					foreach (Order order in priceLevel.Orders)
						if (account.Id == order.Account.Id)
							arList.Add(order);
			}

			foreach (Order order in arList)
				RemoveOrder(order);

			if (topMost != null && topMost.Orders.Count == 0)
				topMost = null;
		}

		/// <summary>
		/// Key price is the limit price, except for stop and stop-limit orders and for Initialized
		/// submit-if-touched orders, which use the stop price. A zero price means the order has no
		/// key and is skipped. A terminated order is not added, but an existing level at its price
		/// still reruns Update. Because keys are exact doubles, prices differing in the last bits
		/// form separate levels.
		/// </summary>
		private void AddOrder(Order order)
		{
			double price = order.LimitPrice;
			if (order.OrderType == OrderType.Stop || order.OrderType == OrderType.StopLimit || (order.SubmitIfTouched && order.OrderState == OrderState.Initialized))
				price = order.StopPrice;

			if (price == 0)
				return;

			lock (priceLevels)
				 {
				PriceLevel priceLevel = (PriceLevel) priceLevels[price];

				if (!order.TerminatedState)
				{
					if (priceLevel == null)
						priceLevels.Add(price, priceLevel = new PriceLevel(price));

					priceLevel.Orders.Add(order);
				}

				if (priceLevel != null)
					priceLevel.Update(chartControl);
			}
		}

		/// <summary>
		/// Decides whether an order belongs on this chart. When no account is selected it only logs
		/// an alert and then accepts orders from any account. Orders already shown are accepted at
		/// once. When no exit strategy is chosen, or the mode is not per-submission ATM selection,
		/// every order for the instrument and account passes. Otherwise only the selected
		/// strategy's orders, its R/r-prefixed child strategies' orders, and close orders pass.
		/// </summary>
		private bool DisplayOrder(Order order)
		{
			if(chartControl.ChartTraderEnabled && chartControl.ctrChartTraderControl.Account == null)
				VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Chart Trader: There is no account selected. Please select an account to avoid unexpected behavior. Please also email support@platform.example and inform us of this error message. Thank you.", VeltaLia.Cbi.LogLevel.Alert));


			if (!chartControl.ChartTraderEnabled
				|| instrument == null
				|| instrument.FullName != order.Instrument.FullName
				|| (chartControl.ctrChartTraderControl.Account != null && chartControl.ctrChartTraderControl.Account.Id != order.Account.Id))
				return false;

			lock (priceLevels)
				 {
				foreach (PriceLevel priceLevel in priceLevels.Values)
					if (priceLevel.Orders.Contains(order))
						return true;
			}

			if (chartControl.ctrChartTraderControl.EntryParameters.cboExitStrategy.Text == "<None>" || chartControl.AtmStrategySelectionMode != AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission)
				return true;

			if (chartControl.ctrChartTraderControl.Strategy == null)
				return false;

			bool contains = false;
			lock (chartControl.ctrChartTraderControl.Strategy.Strategies)
				 {
				foreach (StrategyBase strategy in chartControl.ctrChartTraderControl.Strategy.Strategies)
				{
					// Searches child strategies whose name is the selected strategy's name
					// prefixed with "R" or "r". The first one that holds the order ends the search
					// with true.
					if (strategy.Name == "R" + chartControl.ctrChartTraderControl.Strategy.Name
					    || strategy.Name == "r" + chartControl.ctrChartTraderControl.Strategy.Name)
						contains = strategy.Orders.Contains(order);
					if (contains)
						return true;
				}
			}

			return AtmStrategy.IsClose(order) || chartControl.ctrChartTraderControl.Strategy.Orders.Contains(order);
		}

		/// <summary>
		/// Releases this class's own pens and brushes, then each level's resources.
		/// </summary>
		public void Dispose()
		{
			longBrush.Dispose();
			profitBrush.Dispose();
			profitLossBrush.Dispose();
			lossBrush.Dispose();
			shortBrush.Dispose();
			cancelPen.Dispose();
			defaultPen.Dispose();

			foreach (PriceLevel priceLevel in priceLevels.Values)
				priceLevel.Dispose();
		}

		/// <summary>
		/// The position line is drawn first so order labels sit over it. topMost is skipped in the
		/// loop and drawn afterwards so its labels overlap the others.
		/// </summary>
		internal void DoPaint(Graphics graphics, Rectangle bounds, double min, double max)
		{
			if (!chartControl.ChartTraderEnabled)
				return;

			DoPaintPosition(graphics, bounds, min, max);

			lock (priceLevels)
				 {
				foreach (PriceLevel priceLevel in priceLevels.Values)
					if (topMost == null || priceLevel != topMost)
						DoPaintOrder(graphics, bounds, min, max, priceLevel);

				if (topMost != null)
					DoPaintOrder(graphics, bounds, min, max, topMost);
			}
		}

		/// <summary>
		/// Paints one level and records its hit rectangles for the mouse handlers. A level outside
		/// [min, max] is hidden instead, which clears stale hit areas.
		/// </summary>
		internal void DoPaintOrder(Graphics graphics, Rectangle bounds, double min, double max, PriceLevel priceLevel)
		{
			if (priceLevel.Price < min || priceLevel.Price > max)
			{
				if (priceLevel.CancelRectangle0 != PriceLevel.outOfPanel)
					priceLevel.Hide();
				return;
			}

			// Paint
			Bars bars = chartControl.GetPrimarySeries();
			if (bars == null)
				return;

			SmoothingMode smoothingMode = graphics.SmoothingMode;

			Size labelMeasurement			= graphics.MeasureString(priceLevel.OrderLabel0, chartControl.Font).ToSize();
			Size label2Measurement			= new Size();
			Size quantityMeasurement = graphics.MeasureString(priceLevel.QuantityLabel0, chartControl.Font).ToSize();
			Size quantity2Measurement = new Size();

			Pen pen = (priceLevel.BuyPen != null) ? priceLevel.BuyPen : ((priceLevel.SellPen != null) ? priceLevel.SellPen : defaultPen);
			// The line starts OrderPercent percent from the right end of the bar area. For
			// example, with the bar area from 50 to 850 and OrderPercent 25: 50 + 800 * 75 / 100 =
			// 650. Multiplying before dividing keeps integer precision.
			int x1  = chartControl.CanvasLeft + chartControl.BarMarginLeft + (chartControl.CanvasRight - chartControl.BarMarginRight - (chartControl.CanvasLeft + chartControl.BarMarginLeft)) * (100 - chartControl.OrderPercent) / 100;
			int x2  = chartControl.CanvasRight - chartControl.BarMarginRight;
			int y   = chartControl.Panels[bars.Panel].GetYByValue(priceLevel.Price, ScaleJustification.Right);

			// The measured label height doubles as the side of the square cancel button. The line
			// stops just short of that button.
			graphics.DrawLine(pen, x1, y, chartControl.CanvasRight - labelMeasurement.Height - 1 - 1, y);

			priceLevel.LineRectangle = new Rectangle(x1,
			                                         y - (int) (pen.Width / 2) - 5,
			                                         chartControl.CanvasRight - x1 - labelMeasurement.Height - 1 - 1 - (priceLevel.Both ? labelMeasurement.Height : 0),
			                                         (int) pen.Width + 10);

			// Shifts the origin so the label box is centred vertically on the price and its arrow
			// tip touches the line start.
			x1 -= labelMeasurement.Height / 2 - 1;
			y  -= labelMeasurement.Height / 2;

			// First order label and trend
			priceLevel.LabelPoints0[0].X = x1;
			priceLevel.LabelPoints0[0].Y = y;
			priceLevel.LabelPoints0[1].X = x1 + labelMeasurement.Height / 2;
			priceLevel.LabelPoints0[1].Y = y + labelMeasurement.Height / 2;
			priceLevel.LabelPoints0[2].X = x1;
			priceLevel.LabelPoints0[2].Y = y + labelMeasurement.Height;
			priceLevel.LabelPoints0[3].X = x1 - labelMeasurement.Width - quantityMeasurement.Width - 10;
			priceLevel.LabelPoints0[3].Y = y + labelMeasurement.Height;
			priceLevel.LabelPoints0[4].X = x1 - labelMeasurement.Width - quantityMeasurement.Width - 10;
			priceLevel.LabelPoints0[4].Y = y;

			// Covers the order text and the arrow tip. QuantityRectangle0 is the leftmost part,
			// padded by 10.
			priceLevel.LabelRectangle0 = new Rectangle(priceLevel.LabelPoints0[0].X - labelMeasurement.Width,
			                                           priceLevel.LabelPoints0[0].Y,
			                                           labelMeasurement.Width + labelMeasurement.Height / 2,
			                                           labelMeasurement.Height);

			priceLevel.QuantityRectangle0 = new Rectangle(priceLevel.LabelPoints0[4].X,
			                                              priceLevel.LabelPoints0[4].Y,
			                                              quantityMeasurement.Width + 10,
			                                              quantityMeasurement.Height);

			graphics.FillPolygon(priceLevel.LabelBrush0, priceLevel.LabelPoints0);
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			// Outlines are anti-aliased, then the caller's smoothing mode is restored so other
			// drawing is unaffected.
			graphics.DrawPolygon(chartControl.axisPen, priceLevel.LabelPoints0);
			graphics.SmoothingMode = smoothingMode;

			// Divider between the quantity and the order text.
			graphics.DrawLine(chartControl.axisPen,
			                  priceLevel.LabelPoints0[0].X - labelMeasurement.Width, y,
			                  priceLevel.LabelPoints0[0].X - labelMeasurement.Width, y + labelMeasurement.Height);

			// Text colour is picked by GetAxisBrush from the label's fill colour. The quantity is
			// inset 5 pixels.
			graphics.DrawString(priceLevel.OrderLabel0, chartControl.Font, chartControl.GetAxisBrush(priceLevel.LabelBrush0.Color), priceLevel.LabelRectangle0.X, priceLevel.LabelRectangle0.Y, chartControl.stringFormatAxisYRight);
			graphics.DrawString(priceLevel.QuantityLabel0, chartControl.Font, chartControl.GetAxisBrush(priceLevel.LabelBrush0.Color), priceLevel.QuantityRectangle0.X + 5, (float)priceLevel.QuantityRectangle0.Y, chartControl.stringFormatAxisYRight);

			// The second label sits directly left of the first on the same row. Its first corner
			// equals corner 4 of the first label, and it has no arrow tip.
			if (priceLevel.Both)
			{
				label2Measurement	= graphics.MeasureString(priceLevel.OrderLabel1, chartControl.Font).ToSize();
				quantity2Measurement = graphics.MeasureString(priceLevel.QuantityLabel1, chartControl.Font).ToSize();

				// Second order label
				priceLevel.LabelPoints1[0].X = priceLevel.LabelPoints0[4].X;
				priceLevel.LabelPoints1[0].Y = priceLevel.LabelPoints0[4].Y;
				priceLevel.LabelPoints1[1].X = priceLevel.LabelPoints0[4].X;
				priceLevel.LabelPoints1[1].Y = priceLevel.LabelPoints0[4].Y + label2Measurement.Height;
				priceLevel.LabelPoints1[2].X = priceLevel.LabelPoints0[4].X - label2Measurement.Width - quantity2Measurement.Width - 10;
				priceLevel.LabelPoints1[2].Y = priceLevel.LabelPoints0[4].Y + label2Measurement.Height;
				priceLevel.LabelPoints1[3].X = priceLevel.LabelPoints0[4].X - label2Measurement.Width - quantity2Measurement.Width - 10;
				priceLevel.LabelPoints1[3].Y = priceLevel.LabelPoints0[4].Y;

				priceLevel.LabelRectangle1		= new Rectangle(priceLevel.LabelPoints1[0].X - label2Measurement.Width, priceLevel.LabelPoints1[0].Y, label2Measurement.Width, label2Measurement.Height);
				priceLevel.QuantityRectangle1	= new Rectangle(priceLevel.LabelPoints1[3].X, priceLevel.LabelPoints1[3].Y, quantity2Measurement.Width, quantity2Measurement.Height);

				graphics.FillPolygon(priceLevel.LabelBrush1, priceLevel.LabelPoints1);
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.DrawPolygon(chartControl.axisPen, priceLevel.LabelPoints1);
				graphics.SmoothingMode = smoothingMode;

				graphics.DrawLine(chartControl.axisPen,
				                  priceLevel.LabelPoints1[0].X - label2Measurement.Width, y,
				                  priceLevel.LabelPoints1[0].X - label2Measurement.Width, y + label2Measurement.Height);

				graphics.DrawString(priceLevel.OrderLabel1, chartControl.Font, chartControl.GetAxisBrush(priceLevel.LabelBrush1.Color), priceLevel.LabelRectangle1.X, priceLevel.LabelRectangle1.Y, chartControl.stringFormatAxisYRight);
				graphics.DrawString(priceLevel.QuantityLabel1, chartControl.Font, chartControl.GetAxisBrush(priceLevel.LabelBrush1.Color), (float) priceLevel.QuantityRectangle1.X + 5, (float) priceLevel.QuantityRectangle1.Y, chartControl.stringFormatAxisYRight);
			}

			// Selection Markers
			if (priceLevel.Selected)
			{
				graphics.FillRectangle(chartControl.axisBrush, x1 - 3, y -  3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, x1 - 3, y + labelMeasurement.Height - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, x1 + labelMeasurement.Height / 2 - 1 - 3, y + labelMeasurement.Height / 2 - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, x2 - 3 - labelMeasurement.Height, y + labelMeasurement.Height / 2 - 3, 6, 6);
				graphics.FillRectangle(chartControl.axisBrush, x2 - 3, y + labelMeasurement.Height / 2 - 3, 6, 6);
			}

			// Cancel button
			priceLevel.CancelRectangle0 = new Rectangle(chartControl.CanvasRight - labelMeasurement.Height - 1 - 1, y - 1, labelMeasurement.Height, labelMeasurement.Height);

			graphics.FillRectangle(chartControl.backBrush, priceLevel.CancelRectangle0);
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			graphics.DrawLine(cancelPen, priceLevel.CancelRectangle0.X + priceLevel.CancelRectangle0.Width - 2, priceLevel.CancelRectangle0.Y + 2, priceLevel.CancelRectangle0.X + priceLevel.CancelRectangle0.Width - labelMeasurement.Height + 2, priceLevel.CancelRectangle0.Y + labelMeasurement.Height - 2);
			graphics.DrawLine(cancelPen, priceLevel.CancelRectangle0.X + priceLevel.CancelRectangle0.Width - labelMeasurement.Height + 2, priceLevel.CancelRectangle0.Y + 2, priceLevel.CancelRectangle0.X + priceLevel.CancelRectangle0.Width - 2, priceLevel.CancelRectangle0.Y + labelMeasurement.Height - 2);
			graphics.SmoothingMode = smoothingMode;
			graphics.DrawRectangle(chartControl.axisPen, priceLevel.CancelRectangle0);

			if (priceLevel.Both)
			{
				// The second cancel button sits one square further left.
				priceLevel.CancelRectangle1 = new Rectangle(chartControl.CanvasRight - labelMeasurement.Height - labelMeasurement.Height - 1 - 1, y - 1, labelMeasurement.Height, labelMeasurement.Height);

				graphics.FillRectangle(chartControl.backBrush, priceLevel.CancelRectangle1);
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				graphics.DrawLine(cancelPen, priceLevel.CancelRectangle1.X + priceLevel.CancelRectangle1.Width - 2, priceLevel.CancelRectangle1.Y + 2, priceLevel.CancelRectangle1.X + priceLevel.CancelRectangle1.Width - labelMeasurement.Height + 2, priceLevel.CancelRectangle1.Y + labelMeasurement.Height - 2);
				graphics.DrawLine(cancelPen, priceLevel.CancelRectangle1.X + priceLevel.CancelRectangle1.Width - labelMeasurement.Height + 2, priceLevel.CancelRectangle1.Y + 2, priceLevel.CancelRectangle1.X + priceLevel.CancelRectangle1.Width - 2, priceLevel.CancelRectangle1.Y + labelMeasurement.Height - 2);
				graphics.SmoothingMode = smoothingMode;
				graphics.DrawRectangle(chartControl.axisPen, priceLevel.CancelRectangle1);
			}

			// Selection Markers
			if (priceLevel.Selected)
			{
				if (priceLevel.Both)
				{
					graphics.FillRectangle(chartControl.axisBrush, priceLevel.LabelPoints1[3].X - 3, priceLevel.LabelPoints1[3].Y - 3, 6, 6);
					graphics.FillRectangle(chartControl.axisBrush, priceLevel.LabelPoints1[3].X - 3, priceLevel.LabelPoints1[3].Y + label2Measurement.Height - 3, 6, 6);
				}
				else
				{
					graphics.FillRectangle(chartControl.axisBrush, priceLevel.LabelPoints0[4].X - 3, priceLevel.LabelPoints0[4].Y - 3, 6, 6);
					graphics.FillRectangle(chartControl.axisBrush, priceLevel.LabelPoints0[4].X - 3, priceLevel.LabelPoints0[4].Y + labelMeasurement.Height - 3, 6, 6);
				}
			}
		}

		/// <summary>
		/// Draws the average-price line, a quantity box (lime for long, red for short) and a
		/// P&amp;L box to its left. Nothing is drawn without a position or when the average price
		/// is outside [min, max].
		/// </summary>
		internal void DoPaintPosition(Graphics graphics, Rectangle bounds, double min, double max)
		{
			if (position == null || position.AvgPrice < min || position.AvgPrice > max)
				return;

			// Paint
			Bars bars = chartControl.GetPrimarySeries();
			if (bars == null)
				return;

			SolidBrush brush = ((position.MarketPosition == MarketPosition.Long) ? longBrush : shortBrush);

			// contract size/type indicator
			string s1 = (Globals.FormatQuantity(position.Quantity, false)
			             + (chartControl.AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission && chartControl.ctrChartTraderControl.Strategy != null && chartControl.ctrChartTraderControl.Strategy.Position.Quantity != 0
			                ? (totalPosition == null
			                   ? " - FLAT"
			                   : " - " + Globals.FormatQuantity(totalPosition.Quantity, false) + ((totalPosition.MarketPosition == MarketPosition.Long) ? "L" : "S"))
			                : string.Empty));

			Size measurement = graphics.MeasureString(s1, chartControl.Font).ToSize();

			int x1 = chartControl.CanvasLeft + chartControl.BarMarginLeft + (chartControl.CanvasRight - chartControl.BarMarginRight - (chartControl.CanvasLeft + chartControl.BarMarginLeft)) * (100 - chartControl.OrderPercent) / 100;
			int x2 = chartControl.CanvasRight;
			int y  = chartControl.Panels[bars.Panel].GetYByValue(position.AvgPrice, ScaleJustification.Right);
			graphics.DrawLine(chartControl.EntryPricePen, x1, y, x2, y);

			// Moves left so the box ends one pixel to the right of where the line begins.
			x1 -= measurement.Width + 10 - 1;
			y  -= measurement.Height / 2;

			graphics.FillRectangle(brush, x1, y, measurement.Width + 10, measurement.Height);
			graphics.DrawRectangle(chartControl.axisPen, x1, y, measurement.Width + 10, measurement.Height);
			graphics.DrawString(s1, chartControl.Font, chartControl.GetAxisBrush(brush.Color), x1 + 5, y, chartControl.stringFormatAxisYRight);

			// P&L
			double profitLoss = 0;
			if (bars.MarketData != null)
			{
				if ((position.MarketPosition == MarketPosition.Long && bars.MarketData.Bid != null && (Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency || !Position.UseLastPrice4PL)))
					profitLoss = position.GetProfitLoss(bars.MarketData.Bid.Price, chartControl.PerformanceUnit);
				else if ((position.MarketPosition == MarketPosition.Short && bars.MarketData.Ask != null && (Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency || !Position.UseLastPrice4PL)))
					profitLoss = position.GetProfitLoss(bars.MarketData.Ask.Price, chartControl.PerformanceUnit);
				else if (Position.UseLastPrice4PL && bars.MarketData.Last != null)
					profitLoss = position.GetProfitLoss(bars.MarketData.Last.Price, chartControl.PerformanceUnit);
			}

			// Points use the instrument's price format, percent uses the "P" format, and anything
			// else is formatted as currency.
			if (chartControl.PerformanceUnit == PerformanceUnit.Points)
				s1 = Instrument.MasterInstrument.FormatPrice(profitLoss);
			else if (chartControl.PerformanceUnit == PerformanceUnit.Percent)
				s1 = profitLoss.ToString("P", VeltaLia.Cbi.Globals.CurrentCulture);
			else
				s1 = Globals.FormatCurrency(profitLoss, position.Instrument.MasterInstrument.Currency);

			measurement = graphics.MeasureString(s1, chartControl.Font).ToSize();
			// The P&L box sits left of the quantity box on a black fill. Text is lime when
			// positive and red otherwise, including zero.
			x1 -= measurement.Width + 10;

			graphics.FillRectangle(profitLossBrush, x1, y, measurement.Width + 10, measurement.Height + chartControl.axisPen.Width);
			graphics.DrawString(s1, chartControl.Font, profitLoss > 0 ? profitBrush : lossBrush, x1 + 5, y, chartControl.stringFormatAxisYRight);
		}

		/// <summary>
		/// Like HitTest but also includes the cancel buttons. It checks topMost before the rest so
		/// an overlapping top level wins, and returns null when nothing is hit.
		/// </summary>
		internal PriceLevel GetPriceLevel(int x, int y)
		{
			if (topMost != null
				&& ((topMost.CancelRectangle0.X <= x
					&& x <= topMost.CancelRectangle0.X + topMost.CancelRectangle0.Width
					&& topMost.CancelRectangle0.Y <= y
					&& y <= topMost.CancelRectangle0.Y + topMost.CancelRectangle0.Height)
				|| (topMost.Both
					&& topMost.CancelRectangle1.X <= x
					&& x <= topMost.CancelRectangle1.X + topMost.CancelRectangle1.Width
					&& topMost.CancelRectangle1.Y <= y
					&& y <= topMost.CancelRectangle1.Y + topMost.CancelRectangle1.Height)
				|| (topMost.QuantityRectangle0.X <= x
					&& x <= topMost.QuantityRectangle0.X + topMost.QuantityRectangle0.Width
					&& topMost.QuantityRectangle0.Y <= y
					&& y <= topMost.QuantityRectangle0.Y + topMost.QuantityRectangle0.Height)
				|| (topMost.Both
					&& topMost.QuantityRectangle1.X <= x
					&& x <= topMost.QuantityRectangle1.X + topMost.QuantityRectangle1.Width
					&& topMost.QuantityRectangle1.Y <= y
					&& y <= topMost.QuantityRectangle1.Y + topMost.QuantityRectangle1.Height)
				|| (topMost.LabelRectangle0.X <= x
					&& x <= topMost.LabelRectangle0.X + topMost.LabelRectangle0.Width
					&& topMost.LabelRectangle0.Y <= y
					&& y <= topMost.LabelRectangle0.Y + topMost.LabelRectangle0.Height)
				|| (topMost.Both
					&& topMost.LabelRectangle1.X <= x
					&& x <= topMost.LabelRectangle1.X + topMost.LabelRectangle1.Width
					&& topMost.LabelRectangle1.Y <= y
					&& y <= topMost.LabelRectangle1.Y + topMost.LabelRectangle1.Height)
				|| (topMost.LineRectangle.X <= x
					&& x <= topMost.LineRectangle.X + topMost.LineRectangle.Width
					&& topMost.LineRectangle.Y <= y
					&& y <= topMost.LineRectangle.Y + topMost.LineRectangle.Height)))
				return topMost;

			lock (priceLevels)
				 {
				foreach (PriceLevel level in priceLevels.Values)
					if (level != topMost
					    && ((level.CancelRectangle0.X <= x && x <= level.CancelRectangle0.X + level.CancelRectangle0.Width && level.CancelRectangle0.Y <= y && y <= level.CancelRectangle0.Y + level.CancelRectangle0.Height)
					        || (level.Both && level.CancelRectangle1.X <= x && x <= level.CancelRectangle1.X + level.CancelRectangle1.Width && level.CancelRectangle1.Y <= y && y <= level.CancelRectangle1.Y + level.CancelRectangle1.Height)
					        || (level.QuantityRectangle0.X <= x && x <= level.QuantityRectangle0.X + level.QuantityRectangle0.Width && level.QuantityRectangle0.Y <= y && y <= level.QuantityRectangle0.Y + level.QuantityRectangle0.Height)
					        || (level.Both && level.QuantityRectangle1.X <= x && x <= level.QuantityRectangle1.X + level.QuantityRectangle1.Width && level.QuantityRectangle1.Y <= y && y <= level.QuantityRectangle1.Y + level.QuantityRectangle1.Height)
					        || (level.LabelRectangle0.X <= x && x <= level.LabelRectangle0.X + level.LabelRectangle0.Width && level.LabelRectangle0.Y <= y && y <= level.LabelRectangle0.Y + level.LabelRectangle0.Height)
					        || (level.Both && level.LabelRectangle1.X <= x && x <= level.LabelRectangle1.X + level.LabelRectangle1.Width && level.LabelRectangle1.Y <= y && y <= level.LabelRectangle1.Y + level.LabelRectangle1.Height)
					        || (level.LineRectangle.X <= x && x <= level.LineRectangle.X + level.LineRectangle.Width && level.LineRectangle.Y <= y && y <= level.LineRectangle.Y + level.LineRectangle.Height)))
						return level;
			}

			return null;
		}

		/// <summary>
		/// Runs when the selector hides and detaches itself, so it acts once per showing. It
		/// applies the new quantity only if the user confirmed, topMost still exists, and the
		/// quantity is nonzero and differs from the outstanding amount.
		/// </summary>
		private void OnQuantitySelectorVisibleChanged(object sender, EventArgs e)
		{
			if (quantitySelector.Visible)
				return;

			chartControl.Arrange();
			quantitySelector.VisibleChanged -= new EventHandler(OnQuantitySelectorVisibleChanged);

			if (quantitySelector.Ok && topMost != null)
			{
				OrderCollection orderCollection = changeSellQuantity ? topMost.SellOrders : topMost.BuyOrders;
				Trace.Assert(orderCollection.Count > 0);

				if (orderCollection.OutstandingQuantity != quantitySelector.Quantity && quantitySelector.Quantity != 0)
				{
					// When an ATM strategy owns the first order, the strategy sets the new entry
					// or exit quantity at this price and nothing else is done here.
					StrategyCollection strategies = orderCollection[0].Account.Strategies.FindByOrder(orderCollection[0]);
					if (strategies != null)
					{
						foreach (StrategyBase strategy in strategies)
						{
							if (strategy is AtmStrategy)
							{
								if (AtmStrategy.IsEntry(orderCollection[0]))
									((AtmStrategy) strategy).SetOutstandingEntryQuantity(topMost.Price, quantitySelector.Quantity);
								else
									((AtmStrategy) strategy).SetOutstandingExitQuantity(topMost.Price, quantitySelector.Quantity);
								return;
							}
						}
					}

					// Otherwise the difference is applied directly. For example, with 5
					// outstanding, choosing 3 decreases by 2, and choosing 8 creates a new order
					// for 3 copying the first order's instrument, action, type, time in force,
					// prices and OCO.
					int outstanding = orderCollection.OutstandingQuantity;
					if (VeltaLia.Cbi.Globals.TraceSwitch.Order)
					{
						string orderIds = string.Empty;
						lock (orderCollection)
							 {
							foreach (Order o in orderCollection)
							{
								if (orderIds.Length > 0)
									orderIds += "|";
								orderIds += o.OrderId;
							}
						}
						Trace.WriteLine("(" + (chartControl.ctrChartTraderControl.Account != null ? chartControl.ctrChartTraderControl.Account.Connection.Name : "null") +
											  ") Chart.CharTrader.OnQuantitySelectorVisibleChanged: price=" + topMost.Price +
											  " outstanding=" + outstanding + " orderIds='" + orderIds + "'");
					}

					if (quantitySelector.Quantity < outstanding)
						orderCollection.DecreaseQuantity(outstanding - quantitySelector.Quantity);
					else
					{
						Order order = orderCollection[0].Account.CreateOrder(orderCollection[0].Instrument, orderCollection[0].OrderAction,
						                                                     orderCollection[0].OrderType,  orderCollection[0].TimeInForce,
						                                                     quantitySelector.Quantity - outstanding,
						                                                     orderCollection[0].LimitPrice, orderCollection[0].StopPrice,
						                                                     orderCollection[0].Oco,  string.Empty, OrderEntry.Manual);


						// For a submit-if-touched order, the new order is handed to a clone of the
						// first order's submit-if-touched strategy, which is then started, instead
						// of being submitted directly.
						if (orderCollection[0].SubmitIfTouched)
						{
							SubmitIfTouched simStop = (SubmitIfTouched) orderCollection[0].SubmitIfTouchedStrategy.Clone();
							if (simStop != null)
							{
								simStop.Orders.Add(order);
								simStop.Running = true;
							}
						}
						else
							order.Submit();
					}
				}
			}
		}

		/// <summary>
		/// Runs when the selector hides after QueryLimitOffset. In that mode the chosen quantity is
		/// the tick offset between stop and limit.
		/// </summary>
		private void OnQuantitySelectorVisibleChanged2(object sender, EventArgs e)
		{
			if (quantitySelector.Visible)
				return;

			Bars bars = chartControl.GetPrimarySeries();
			if (bars == null)
				return;

			chartControl.Arrange();
			quantitySelector.VisibleChanged -= new EventHandler(OnQuantitySelectorVisibleChanged2);
			if (!quantitySelector.Ok)
				return;

			int quantity = Convert.ToInt32(quantitySelector.Quantity);
			// In dynamic mode the limit goes away from the last price. For example, stop 100.00,
			// last 99.50, 2 ticks of 0.25 gives a limit of 100.50. Buy mode always puts the limit
			// above the stop and sell mode always below.
			if (chartControl.OrderEntryMode ==  ChartControl.OrderEntryModeType.Dynamic)
				chartControl.ctrChartTraderControl.SubmitOrder(chartControl.orderAction, stopPrice + (stopPrice > bars.MarketData.Last.Price ? 1 : -1) * quantity * bars.Instrument.MasterInstrument.TickSize, stopPrice, OrderType.StopLimit, true);
			else if (chartControl.OrderEntryMode ==  ChartControl.OrderEntryModeType.Buy)
				chartControl.ctrChartTraderControl.SubmitOrder(OrderAction.Buy, stopPrice + quantity * bars.Instrument.MasterInstrument.TickSize, stopPrice, OrderType.StopLimit, true);
			else if (chartControl.OrderEntryMode ==  ChartControl.OrderEntryModeType.Sell)
				chartControl.ctrChartTraderControl.SubmitOrder(OrderAction.Sell, stopPrice - quantity * bars.Instrument.MasterInstrument.TickSize, stopPrice, OrderType.StopLimit, true);
		}

		/// <summary>
		/// Adds the selector to the chart panel; this must happen before it can be shown.
		/// </summary>
		internal void OnLoad()
		{
			chartControl.pnlChart.Controls.Add(quantitySelector);
		}

		/// <summary>
		/// Returns true when the click is consumed. Checks run in this order: topMost cancel
		/// buttons, topMost quantity boxes, cancel buttons of any level, moving a selected level,
		/// and finally selecting a level by label or line. Any open selector is hidden first.
		/// </summary>
		internal bool OnMouseDown(MouseEventArgs e)
		{
			if (!chartControl.ChartTraderEnabled || chartControl.BarsArray.Length == 0)
				return false;

			if (e.Button != MouseButtons.Left)
				return false;

			Bars bars = chartControl.GetPrimarySeries();
			if (bars == null)
				return false;

			if (chartControl.GetPanel(e.Y) != chartControl.Panels[bars.Panel])
				return false;

			quantitySelector.Visible = false;

			// When Both is true, slot 0 is the sell side, so only short orders are cancelled;
			// otherwise all of the level's orders are. Orders are gathered into a list before
			// Cancel is called so Orders is not enumerated during the cancels.
			if (e.Button == MouseButtons.Left
				&& topMost != null
				&& topMost.CancelRectangle0.X <= e.X && e.X <= topMost.CancelRectangle0.X + topMost.CancelRectangle0.Width
				&& topMost.CancelRectangle0.Y <= e.Y && e.Y <= topMost.CancelRectangle0.Y + topMost.CancelRectangle0.Height)
			{
				ResetSelected();
				ArrayList arList = new ArrayList();
				foreach (Order o in topMost.Orders)
				{
					if(topMost.Both && o.Short == false)
						continue;
					else	
						arList.Add(o);
				}
				foreach (Order o in arList)
				{
					o.Cancel();
					topMost = null;
				}
				return true;
			}
			// The second cancel button belongs to the buy side and cancels long orders.
			if (topMost != null
				&& topMost.Both
				&& e.Button == MouseButtons.Left
				&& topMost.CancelRectangle1.X <= e.X && e.X <= topMost.CancelRectangle1.X + topMost.CancelRectangle1.Width
				&& topMost.CancelRectangle1.Y <= e.Y && e.Y <= topMost.CancelRectangle1.Y + topMost.CancelRectangle1.Height)
			{
				ResetSelected();
				ArrayList arList = new ArrayList();
				foreach (Order o in topMost.Orders)
				{
					if(o.Long == true)
						arList.Add(o);
				}
				foreach (Order o in arList)
				{
					o.Cancel();
					topMost = null;
				}
				return true;
			}
			// Opens the selector centred on the box, starting at the side's quantity plus one
			// increment and at least 1. For example, sell quantity 3 with increment 1 starts at 4.
			// changeSellQuantity follows slot 0, which is the sell side whenever sells exist.
			if (e.Button == MouseButtons.Left
			    && topMost != null
			    && topMost.QuantityRectangle0.X <= e.X && e.X <= topMost.QuantityRectangle0.X + topMost.QuantityRectangle0.Width
			    && topMost.QuantityRectangle0.Y <= e.Y && e.Y <= topMost.QuantityRectangle0.Y + topMost.QuantityRectangle0.Height)
			{
				Trace.Assert(topMost.Orders.Count > 0);

				ResetSelected();

				if (Instrument != null && chartControl.ctrChartTraderControl.Account != null)
					quantitySelector.SetInstrumentProvider(Instrument, chartControl.ctrChartTraderControl.Account.Connection.Options);

				quantitySelector.LimitOffset = false;
				quantitySelector.Location = new Point(topMost.QuantityRectangle0.X + topMost.QuantityRectangle0.Width / 2 - quantitySelector.Width / 2, topMost.QuantityRectangle0.Y + topMost.QuantityRectangle0.Height / 2 - quantitySelector.Height / 2);
				quantitySelector.Quantity = Math.Max(1, (topMost.SellQuantity != 0 ? topMost.SellQuantity : topMost.BuyQuantity) + (e.Button == MouseButtons.Left ? 1 : -1) * quantitySelector.Increment);
				quantitySelector.VisibleChanged += new EventHandler(OnQuantitySelectorVisibleChanged);
				quantitySelector.Visible = true;
				changeSellQuantity = topMost.SellOrders.Count > 0;
				return true;
			}
			// The second quantity box always edits the buy side.
			if (topMost != null
			    && topMost.Both
			    && e.Button == MouseButtons.Left
			    && topMost.QuantityRectangle1.X <= e.X && e.X <= topMost.QuantityRectangle1.X + topMost.QuantityRectangle1.Width
			    && topMost.QuantityRectangle1.Y <= e.Y && e.Y <= topMost.QuantityRectangle1.Y + topMost.QuantityRectangle1.Height)
			{
				Trace.Assert(topMost.Orders.Count > 0);

				ResetSelected();

				if (Instrument != null && chartControl.ctrChartTraderControl.Account != null)
					quantitySelector.SetInstrumentProvider(Instrument, chartControl.ctrChartTraderControl.Account.Connection.Options);

				quantitySelector.LimitOffset = false;
				quantitySelector.Location = new Point(topMost.QuantityRectangle1.X + topMost.QuantityRectangle1.Width / 2 - quantitySelector.Width / 2, topMost.QuantityRectangle1.Y + topMost.QuantityRectangle1.Height / 2 - quantitySelector.Height / 2);
				quantitySelector.Quantity = Math.Max(1, topMost.BuyQuantity + (e.Button == MouseButtons.Left ? 1 : -1) * quantitySelector.Increment);
				quantitySelector.VisibleChanged += new EventHandler(OnQuantitySelectorVisibleChanged);
				quantitySelector.Visible = true;
				changeSellQuantity = false;
				return true;
			}
			if (e.Button == MouseButtons.Left)
			{
				lock (priceLevels)
					 {
					foreach (PriceLevel priceLevel in priceLevels.Values)
					{
						// Cancel buttons of levels other than topMost, using the same side rules
						// as above.
						if (priceLevel.CancelRectangle0.X <= e.X && e.X <= priceLevel.CancelRectangle0.X + priceLevel.CancelRectangle0.Width
							&& priceLevel.CancelRectangle0.Y <= e.Y && e.Y <= priceLevel.CancelRectangle0.Y + priceLevel.CancelRectangle0.Height)
						{
							ResetSelected();
							ArrayList arList = new ArrayList();
							lock (priceLevel.Orders)
								 {
								foreach (Order o in priceLevel.Orders)
								{
									if(priceLevel.Both != true)
										arList.Add(o);
									else if(priceLevel.Both == true && o.Short == true)
										arList.Add(o);
								}
							}
							foreach (Order order in arList)
								order.Cancel();
							return true;
						}
						if (priceLevel.Both == true && priceLevel.CancelRectangle1.X <= e.X && e.X <= priceLevel.CancelRectangle1.X + priceLevel.CancelRectangle1.Width
							 && priceLevel.CancelRectangle1.Y <= e.Y && e.Y <= priceLevel.CancelRectangle1.Y + priceLevel.CancelRectangle1.Height)
						{
							ResetSelected();
							ArrayList arList = new ArrayList();
							lock (priceLevel.Orders)
								 foreach (Order o in priceLevel.Orders)
									if (o.Long == true)
										arList.Add(o);
							foreach (Order order in arList)
								order.Cancel();
							return true;
						}
					}

					Trace.Assert(chartControl.Panels.Length > 0, "chartControl.Panels.Count = " + chartControl.Panels.Length);
					Trace.Assert(chartControl.BarsArray.Length > 0, "chartControl.Bars.Length = " + chartControl.BarsArray.Length);

					ChartPanel panel	= chartControl.Panels[bars.Panel];

					// A previously selected level moves to the clicked price, rounded to tick
					// size. Stop-type orders shift their stop price, and a stop-limit shifts its
					// limit by the same amount to keep the gap: stop 100, limit 100.5, click 101
					// gives 101 and 101.5. Limit orders move their limit. Change is sent only when
					// something moved.
					foreach (PriceLevel priceLevel in priceLevels.Values)
					{
						if (priceLevel.Selected)
						{
							ResetSelected();
							ArrayList arList		= new ArrayList();
							double value			= bars.Instrument.MasterInstrument.Round2TickSize(panel.GetValueByY(e.Y));

							lock (priceLevel.Orders)
								 foreach (Order order in priceLevel.Orders)
									arList.Add(order);

							foreach (Order order in arList)
							{
								double diff = 0;

								if (order.OrderType == OrderType.Stop || order.OrderType == OrderType.StopLimit || order.SubmitIfTouched)
								{
									order.StopPrice += diff = value - order.StopPrice;
									if (order.OrderType == OrderType.StopLimit || order.OrderType == OrderType.Limit)
										order.LimitPrice += diff;
								}
								else if(order.OrderType == OrderType.Limit)
										order.LimitPrice += diff = value - order.LimitPrice;

								if (Math.Abs(diff) >= double.Epsilon)
									order.Change();
							}

							ResetCursor();
							return true;
						}
					}

					// Clicking a label or the line (not the quantity box) selects the level and
					// swaps the cursor to Order, saving the old cursor for ResetCursor.
					foreach (PriceLevel priceLevel in priceLevels.Values)
					{
						if (priceLevel.LabelRectangle0.X <= e.X
						    && e.X <= priceLevel.LabelRectangle0.X + priceLevel.LabelRectangle0.Width
						    && priceLevel.LabelRectangle0.Y <= e.Y
						    && e.Y <= priceLevel.LabelRectangle0.Y + priceLevel.LabelRectangle0.Height
						    || priceLevel.Both
						    && priceLevel.LabelRectangle1.X <= e.X
						    && e.X <= priceLevel.LabelRectangle1.X + priceLevel.LabelRectangle1.Width
						    && priceLevel.LabelRectangle1.Y <= e.Y
						    && e.Y <= priceLevel.LabelRectangle1.Y + priceLevel.LabelRectangle1.Height
						    || priceLevel.LineRectangle.X <= e.X
						    && e.X <= priceLevel.LineRectangle.X + priceLevel.LineRectangle.Width
						    && priceLevel.LineRectangle.Y <= e.Y
						    && e.Y <= priceLevel.LineRectangle.Y + priceLevel.LineRectangle.Height)
						{
							priceLevel.Selected = true;
							oldChartCursor = chartControl.ChartCursor;
							chartControl.ChartCursor = ChartCursor.Order;
							isChartTraderCursorSet = true;
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// If a filled order belongs to the selected level while the Order cursor is active, the
		/// cursor is restored. The order is then removed and re-added so it is keyed by its current
		/// price and state, or dropped if terminated. Finally the chart is marked for repaint and
		/// uiUpdateNext is reset to the minimum date.
		/// </summary>
		internal void OnOrderStatus(object sender, OrderStatusEventArgs e)
		{
			if (chartControl.disposed || !DisplayOrder(e.Order))
				return;

			if (e.OrderState == OrderState.Filled && chartControl.ChartCursor == ChartCursor.Order)
			{
				foreach (PriceLevel priceLevel in priceLevels.Values)
				{
					if (priceLevel.Selected)
					{
						lock (priceLevel.Orders)
							 {
							foreach (Order order in priceLevel.Orders)
							{
								if (order == e.Order)
								{
									ResetCursor();
									break;
								}
							}
						}
						if (chartControl.ChartCursor != ChartCursor.Order)
							break;
					}
				}
			}

			RemoveOrder(e.Order);
			AddOrder(e.Order);
			chartControl.needsRepaint = true;
			chartControl.uiUpdateNext = VeltaLia.Cbi.Globals.MinDate;
		}

		/// <summary>
		/// Ignores other instruments and accounts. On removal both positions are cleared. In
		/// per-submission ATM mode with a nonzero strategy position, the strategy position is drawn
		/// and the event's position becomes totalPosition. Otherwise the event's position is drawn
		/// alone.
		/// </summary>
		internal void OnPositionUpdate(object sender, PositionUpdateEventArgs e)
		{
			if (chartControl.disposed
			    || !chartControl.ChartTraderEnabled
			    || instrument == null
			    || instrument.FullName != e.Position.Instrument.FullName
			    || (chartControl.ctrChartTraderControl.Account != null && chartControl.ctrChartTraderControl.Account.Id != e.Position.Account.Id))
				return;

			if (e.Operation == Operation.Remove)
				totalPosition = position = null;
			else if (chartControl.AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission && chartControl.ctrChartTraderControl.Strategy != null && chartControl.ctrChartTraderControl.Strategy.Position.Quantity != 0)
			{
				position		= chartControl.ctrChartTraderControl.Strategy.Position;
				totalPosition	= e.position;
			}
			else
			{
				position		= e.Position;
				totalPosition	= null;
			}

			chartControl.needsRepaint   = true;
			chartControl.uiUpdateNext   = VeltaLia.Cbi.Globals.MinDate;
		}

		/// <summary>
		/// Skipped while the selector is open, so hovering cannot change topMost under it. topMost
		/// is tested first so it keeps focus where levels overlap. A new hit becomes topMost and
		/// triggers Arrange.
		/// </summary>
		internal bool OnMouseMove(int x, int y)
		{
			if (!chartControl.ChartTraderEnabled || quantitySelector.Visible)
				return false;

			if (topMost != null && topMost.HitTest(x, y))
				return true;

			lock (priceLevels)
				 {
				foreach (PriceLevel level in priceLevels.Values)
					if (level.HitTest(x, y))
					{
						topMost = level;
						chartControl.Arrange();
						return true;
					}
			}

			return false;
		}

		/// <summary>
		/// Draws the drag preview of the first selected level at the mouse's tick-rounded price.
		/// First it draws back the background saved last time. It does nothing when the mouse is
		/// outside the canvas or the panel margins.
		/// </summary>
		internal void MovedOrderSet(Graphics graphics)
		{
			if (graphics == null || !chartControl.ChartTraderEnabled)
				return;

			// Paint
			Bars bars = chartControl.GetPrimarySeries();
			if (bars == null)
				return;

			if (orderImage != null)
			{
				graphics.DrawImage(orderImage, orderX, orderY);
				orderImage.Dispose();
				orderImage = null;
			}

			Bars primarySeries	= bars;
			ChartPanel panel	= chartControl.Panels[primarySeries.Panel];

			lock (priceLevels)
				 {
				foreach (PriceLevel priceLevel in priceLevels.Values)
				{
					if (!priceLevel.Selected)
						continue;

					Trace.Assert(chartControl.Panels.Length > 0, "chartControl.Panels.Count = " + chartControl.Panels.Length);
					Trace.Assert(chartControl.BarsArray.Length > 0, "chartControl.Bars.Length = " + chartControl.BarsArray.Length);

					if (chartControl.CanvasLeft <= chartControl.actualMouseX && chartControl.actualMouseX <= chartControl.CanvasRight && panel.Y + chartControl.MarginTop <= chartControl.actualMouseY && chartControl.actualMouseY <= panel.Y + panel.Height - chartControl.MarginBottom)
					{
						double newPrice = primarySeries.Instrument.MasterInstrument.Round2TickSize(panel.GetValueByY(chartControl.mouseY));

						// Vertical shift from the current label top to the new one. For example,
						// label top 200, label height 16 and new price at y 250 give 250 - 8 - 200
						// = 42, and newY = 200 + 42 - 2 = 240.
						int diffY = panel.GetYByValue(newPrice, ScaleJustification.Right) - (priceLevel.LabelPoints0[2].Y - priceLevel.LabelPoints0[0].Y) / 2 - priceLevel.LabelPoints0[4].Y;

						int newY  = (priceLevel.LabelPoints0[4].Y + diffY) - 2;
						if (panel.Y + chartControl.MarginTop <= newY && newY <= panel.Y + panel.Height - chartControl.MarginBottom)
						{
							// Create clean background image
							IntPtr toHdc = graphics.GetHdc();
							orderX = priceLevel.Both ? priceLevel.LabelPoints1[3].X : priceLevel.LabelPoints0[4].X;
							orderY = newY;
							orderImage = new Bitmap(chartControl.ClientSize.Width - orderX + 1, priceLevel.LabelPoints0[2].Y - priceLevel.LabelPoints0[4].Y + 1 + 4);
							Graphics orderGraphics = Graphics.FromImage(orderImage);
							IntPtr fromHdc = orderGraphics.GetHdc();
							ChartControl.BitBlt(fromHdc, 0, 0, orderImage.Width, orderImage.Height, toHdc, orderX, orderY, 0xCC0020);
							orderGraphics.ReleaseHdc(fromHdc);
							orderGraphics.Dispose();
							graphics.ReleaseHdc(toHdc);

							// Line
							Pen pen = new Pen(chartControl.axisPen.Color, defaultPen.Width);
							graphics.DrawLine(pen, priceLevel.LineRectangle.X, priceLevel.LabelPoints0[1].Y + diffY, priceLevel.LineRectangle.X + priceLevel.LineRectangle.Width, priceLevel.LabelPoints0[1].Y + diffY);

							// Cancel button(s)
							graphics.DrawRectangle(chartControl.axisPen, priceLevel.CancelRectangle0.X, priceLevel.CancelRectangle0.Y + diffY, priceLevel.CancelRectangle0.Width, priceLevel.CancelRectangle0.Height);
							pen.Dispose();

							if (priceLevel.Both)
								graphics.DrawRectangle(chartControl.axisPen, priceLevel.CancelRectangle1.X, priceLevel.CancelRectangle1.Y + diffY, priceLevel.CancelRectangle1.Width, priceLevel.CancelRectangle1.Height);

							Point[] newPoints0 = new Point[priceLevel.LabelPoints0.Length];
							Point[] newPoints1 = null;

							priceLevel.LabelPoints0.CopyTo(newPoints0,  0);

							for (int i = 0; i < newPoints0.Length; i++)
								newPoints0[i].Y += diffY;

							// Preview labels are filled with the chart background and outlined,
							// moved by diffY from the painted ones.
							SolidBrush brush = new SolidBrush(chartControl.BackColor);
							graphics.FillPolygon(brush, newPoints0);
							brush.Dispose();

							SmoothingMode oldSmoothingMode = graphics.SmoothingMode;
							graphics.SmoothingMode = SmoothingMode.AntiAlias;
							graphics.DrawPolygon(chartControl.axisPen, newPoints0);
							graphics.SmoothingMode = oldSmoothingMode;

							if (priceLevel.Both)
							{
								newPoints1 = new Point[priceLevel.LabelPoints1.Length];
								priceLevel.LabelPoints1.CopyTo(newPoints1, 0);

								for (int i = 0; i < newPoints1.Length; i++)
									newPoints1[i].Y += diffY;

								brush = new SolidBrush(chartControl.BackColor);
								graphics.FillPolygon(brush, newPoints1);
								brush.Dispose();

								oldSmoothingMode = graphics.SmoothingMode;
								graphics.SmoothingMode = SmoothingMode.AntiAlias;
								graphics.DrawPolygon(chartControl.axisPen, newPoints1);
								graphics.SmoothingMode = oldSmoothingMode;
							}

							if (bars.MarketData != null)
							{
								// Text in the preview: "@Ask" or "@Bid" when the price equals that
								// quote, "+n" ticks above the ask, "-n" ticks below the bid,
								// otherwise the spread in ticks.
								string diff = string.Empty;
								if (bars.MarketData.Ask != null && Math.Abs(newPrice - bars.MarketData.Ask.Price) <= double.Epsilon)
									diff = "@Ask";
								else if (bars.MarketData.Bid != null && Math.Abs(newPrice - bars.MarketData.Bid.Price) <= double.Epsilon)
									diff = "@Bid";
								else if (bars.MarketData.Ask != null && newPrice > bars.MarketData.Ask.Price)
									diff = "+" + bars.Instrument.MasterInstrument.GetTicks(newPrice - bars.MarketData.Ask.Price);
								else if (bars.MarketData.Bid != null && newPrice < bars.MarketData.Bid.Price)
									diff = "-" + bars.Instrument.MasterInstrument.GetTicks(bars.MarketData.Bid.Price - newPrice);
								else if (bars.MarketData.Ask != null && bars.MarketData.Bid != null)
									diff = bars.Instrument.MasterInstrument.GetTicks(bars.MarketData.Ask.Price - bars.MarketData.Bid.Price).ToString();

								Size diffMeasurement = graphics.MeasureString(diff, chartControl.Font).ToSize();
								graphics.DrawString(diff, chartControl.Font, chartControl.GetAxisBrush(chartControl.BackColor), newPoints0[4].X + (newPoints0[0].X - newPoints0[4].X) / 2 - diffMeasurement.Width / 2, newPoints0[4].Y + (newPoints0[3].Y - newPoints0[4].Y) / 2 - diffMeasurement.Height / 2);

								if (priceLevel.Both)
									graphics.DrawString(diff, chartControl.Font, chartControl.GetAxisBrush(chartControl.BackColor), newPoints1[3].X + (newPoints1[0].X - newPoints1[3].X) / 2 - diffMeasurement.Width / 2,  newPoints1[3].Y + (newPoints1[2].Y - newPoints1[3].Y) / 2 - diffMeasurement.Height / 2);
							}

							// Marks the preview price on the axis.
							panel.DoPaintOrderPrice(graphics, newPrice, chartControl.BackColor);
						}
					}

					return;
				}
			}
		}

		/// <summary>
		/// Stores the stop price and shows the selector in limit-offset mode centred on the point.
		/// The call is ignored while the selector is already open.
		/// </summary>
		internal void QueryLimitOffset(double price, Point point)
		{
			if (quantitySelector.Visible)
				return;

			stopPrice														= price;
			quantitySelector.LimitOffset = true;
			quantitySelector.Location   = new Point(point.X - quantitySelector.Width / 2, point.Y - quantitySelector.Height / 2);
			quantitySelector.ReverseLayout = false;
			quantitySelector.VisibleChanged += new EventHandler(OnQuantitySelectorVisibleChanged2);
			quantitySelector.Visible = true;
		}

		/// <summary>
		/// Finds the order by searching every level rather than by price, because its price may
		/// have changed since it was added. A level left empty is dropped and clears topMost if it
		/// was topMost; otherwise it is rebuilt. The search stops at the first level that contains
		/// the order.
		/// </summary>
		private void RemoveOrder(Order order)
		{
			lock (priceLevels)
				 {
				foreach (PriceLevel priceLevel in priceLevels.Values)
				{
					if (priceLevel.Orders.Contains(order))
					{
						priceLevel.Orders.Remove(order);

						if (priceLevel.Orders.Count == 0)
						{
							priceLevels.RemoveAt(priceLevels.IndexOfValue(priceLevel));

							if (priceLevel == topMost)
								topMost = null;
						}
						else
							priceLevel.Update(chartControl);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Restores the cursor only if this class set it, then clears the flag so repeated calls do
		/// nothing.
		/// </summary>
		internal void ResetCursor()
		{
			if (isChartTraderCursorSet)
			{
				chartControl.ChartCursor = oldChartCursor;
				isChartTraderCursorSet   = false;
			}
		}

		/// <summary>
		/// Rebuilds everything from scratch under the priceLevels lock, taking the connection,
		/// account and order locks in that nesting order. It adds non-terminated, displayable
		/// orders from connections that are connected or have lost their connection.
		/// </summary>
		public void ResetDisplay()
		{
			lock (priceLevels)
				 {
				priceLevels.Clear();
				position		= null;
				topMost			= null;
				totalPosition	= null;

				if (instrument == null)
					return;

				if (!chartControl.ChartTraderEnabled)
					return;

				chartControl.ctrChartTraderControl.ResetDisplay();

				bool foundOrders = false;
				lock (VeltaLia.Cbi.Globals.Connections)
					 {
					foreach (Connection connection in VeltaLia.Cbi.Globals.Connections)
					{
						if (connection.Status != ConnectionStatus.Connected
						    && connection.Status != ConnectionStatus.ConnectionLost)
							continue;
						// Set when any usable connection is found, whether or not it holds orders.
						foundOrders = true;
						lock (connection.Accounts)
							 {
							foreach (Account account in connection.Accounts)
								lock (account.Orders)
									 {
									foreach (Order order in account.Orders)
									{
										if (!order.TerminatedState && DisplayOrder(order))
											AddOrder(order);
									}
								}
						}
					}
				}

				// In per-submission ATM mode with a nonzero strategy position, that position is
				// drawn and the account position found below becomes totalPosition.
				if (foundOrders && chartControl.AtmStrategySelectionMode == AtmStrategySelectionMode.SelectActiveAtmStrategyOnOrderSubmission && chartControl.ctrChartTraderControl.Strategy != null && chartControl.ctrChartTraderControl.Strategy.Position.Quantity != 0)
					position = chartControl.ctrChartTraderControl.Strategy.Position;

				lock (VeltaLia.Cbi.Globals.Connections)
					 {
					foreach (Connection connection in VeltaLia.Cbi.Globals.Connections)
					{
						if (connection.Status != ConnectionStatus.Connected
						    && connection.Status != ConnectionStatus.ConnectionLost)
							continue;
						lock (connection.Accounts)
							 {
							foreach (Account account in connection.Accounts)
							{
								lock (account.Positions)
									 {
									foreach (Position p in account.Positions)
									{
										// Takes the first matching position in each account. The
										// first match fills position if it is still empty; later
										// matches go to totalPosition, each overwriting the last.
										if (p.Instrument.FullName == instrument.FullName
										    && (chartControl.ctrChartTraderControl.Account == null
										        || chartControl.ctrChartTraderControl.Account.Id == p.Account.Id))
										{
											if (position == null)
												position		= p;
											else
												totalPosition	= p;
											break;
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears selection on every level; it is called before any cancel, quantity edit or move.
		/// </summary>
		internal void ResetSelected()
		{
			lock (priceLevels)
				 {
				foreach (PriceLevel priceLevel in priceLevels.Values)
					priceLevel.Selected = false;
			}
		}
	}
}
